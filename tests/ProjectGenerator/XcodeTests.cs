/*
 * Writes an app whose makefile sets iOS product settings, icons, a launch image, orientations and
 * languages, with Scratch rules adding a bundle id, resource files and folders. It then generates
 * Xcode projects for iOS or macOS, linking the sample library. AssertConsistent checks that the
 * object ids in each project.pbxproj are defined. The iOS test also checks the plist, the schemes
 * and the asset catalogue, and that an edited plist survives a forced -fastbuild. The macOS test
 * checks the mac settings and what a library or Util project does not get.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests.ProjectGenerator
{
    /// <summary>
    /// Xcode projects for iOS and macOS.
    /// </summary>
    public class XcodeTests
    {
        /// <summary>
        /// The exporter and platform name vary per test. Resource paths in the rules are absolute,
        /// and the second IOSResourceFolders line uses += to add resB to the list.
        /// </summary>
        private static void WriteApp(Workspace ws, string exporter, string platform)
        {
            Samples.Write(ws, Samples.Suite(exporter, "NewPlatform " + platform + " {\n    Config Debug\n    Config Release\n}\n",
                "Rules {\n    Scratch.IOSPList_CFBundleIdentifier = 'com.example.myapp'\n    ScratchList.IOSResourceFiles = '" + ws.Full("app/res/readme.txt") + "'\n" +
                "    ScratchList.IOSResourceFolders = '" + ws.Full("app/resA") + "'\n    ScratchList.IOSResourceFolders += '" + ws.Full("app/resB") + "'\n}\n"));
            ws.Write("app/res/readme.txt", "");
            ws.Write("app/resA/sub/x/a.dat", "");
            ws.Write("app/resB/sub/x/b.dat", "");
            // The product name contains a space, so it appears quoted in the pbxproj's
            // PRODUCT_NAME setting.
            ws.Write("app/myapp.makefile", "Project myapp\nProjectType Exe\nIOSProductName My App\nIOSDeploymentTarget 9.0\nIOSAppIconFolder icons\nIOSLaunchImageFolder launch\n" +
                "IOSSupportedOrientationsIPhone phone {\n    Portrait\n    LandscapeLeft\n}\nIOSAppStorelanguages langs {\n    en\n    fr\n}\n" +
                "Files {\n    main.cpp\n}\nLibraries {\n    ../lib/mylib\n}\n");
            ws.Write("app/main.cpp", "int main() { return 0; }\n");
            // Ten square icons are written at these sizes. None is 1024x1024, so the run warns
            // about that size.
            foreach (int size in new[] { 29, 58, 87, 80, 120, 180, 40, 76, 152, 167 })
            {
                Samples.Png(ws, "app/icons/icon" + size + ".png", size, size);
            }
            Samples.Png(ws, "app/launch/launch.png", 640, 960);
        }

        /// <summary>
        /// Every object id the project file refers to, other than the target ids of the projects it
        /// references, is defined in it.
        /// </summary>
        private static void AssertConsistent(string pbxproj)
        {
            // Defined ids are 24-digit uppercase hex tokens at the start of a line that also has
            // "= {".
            var defined = Regex.Matches(pbxproj, @"^\s*([0-9A-F]{24})\b[^\n]*= \{", RegexOptions.Multiline).Cast<Match>().Select(m => m.Groups[1].Value);
            // Ids after remoteGlobalIDString are target ids inside referenced projects, so they
            // are allowed to be undefined here.
            var remote = Regex.Matches(pbxproj, @"remoteGlobalIDString = ([0-9A-F]{24})").Cast<Match>().Select(m => m.Groups[1].Value);
            var referenced = Regex.Matches(pbxproj, @"\b[0-9A-F]{24}\b").Cast<Match>().Select(m => m.Value);
            // Every 24-digit hex token in the file counts as a reference, definitions included.
            // Once defined and remote ids are taken out, any leftover fails the test.
            Assert.Empty(referenced.Except(defined).Except(remote));
        }

        [Fact]
        public void AppGetsProjectPlistSchemesAndAssetCatalogue()
        {
            using (var ws = new Workspace())
            {
                WriteApp(ws, "XCODE_IOS", "IOS");
                // LANG is set to a German locale, whose decimal separator is a comma. The
                // "83.5x83.5" check below then shows the icon sizes still use a point.
                ws.Environment["LANG"] = "de_DE.UTF-8";
                var run = ws.Run("suite.build", "lib/mylib.makefile", "app/myapp.makefile");
                Assert.True(run.ExitCode == 0, run.ToString());
                Assert.Contains("XCodeAppIconSetExporter : Missing image asset for 1024x1024 1x icon size?!", run.Output);

                string pbxproj = ws.Read("app/IOS/myapp.xcodeproj/project.pbxproj");
                AssertConsistent(pbxproj);
                // The file must begin with the UTF8 marker line followed directly by the opening
                // brace, once carriage returns are removed.
                Assert.StartsWith("// !$*UTF8*$!\n{", pbxproj.Replace("\r", ""));
                Assert.Contains("/* readme.txt */ = {isa = PBXFileReference; lastKnownFileType = file; name = readme.txt;", pbxproj);
                Assert.Contains("/* b.dat */ = {isa = PBXFileReference; lastKnownFileType = file; name = b.dat;", pbxproj);
                AssertConsistent(ws.Read("lib/IOS/mylib.xcodeproj/project.pbxproj"));
                Assert.DoesNotContain("INVALID", ws.Read("lib/IOS/mylib.xcodeproj/project.pbxproj"));
                // The app refers to the library's project by a path relative to app/IOS.
                Assert.Contains("path = ../../lib/IOS/mylib.xcodeproj;", pbxproj);
                Assert.Contains("isa = PBXNativeTarget;", pbxproj);
                Assert.Contains("/* main.cpp in Sources */", pbxproj);
                Assert.Contains("/* libmylib.a in Frameworks */", pbxproj);
                Assert.Contains("IPHONEOS_DEPLOYMENT_TARGET = 9.0;", pbxproj);
                Assert.Contains("PRODUCT_NAME = \"My App\";", pbxproj);
                Assert.True(ws.Exists("app/IOS/myapp.xcodeproj/xcshareddata/xcschemes/Debug.xcscheme"));

                string plist = ws.Read("app/IOS/myapp.plist");
                Assert.Contains("<key>CFBundleIdentifier</key>\n\t\t<string>com.example.myapp</string>", plist.Replace("\r", ""));
                Assert.Contains("<string>UIInterfaceOrientationLandscapeLeft</string>", plist);
                Assert.Contains("<key>MinimumOSVersion</key>\n\t\t<string>9.0</string>", plist.Replace("\r", ""));
                Assert.Contains("<string>fr</string>", plist);

                string icons = ws.Read("app/IOS/Images.xcassets/AppIcon.appiconset/Contents.json");
                Assert.Contains("\"filename\" : \"icon87.png\"", icons);
                Assert.Contains("\"83.5x83.5\"", icons);
                Assert.True(ws.Exists("app/IOS/Images.xcassets/AppIcon.appiconset/icon167.png"));
                Assert.Matches("\"filename\" +: \"launch.png\"", ws.Read("app/IOS/Images.xcassets/LaunchImage.launchimage/Contents.json"));

                // An edited plist is kept when -fastbuild, which starts in the root, generates again.
                FastBuildTests.WriteConfig(ws);
                ws.Write("app/IOS/myapp.plist", plist + "<!-- edited -->");
                var fast = ws.Run("-fastbuild", "-force", "app/myapp.makefile");
                Assert.True(fast.ExitCode == 0, fast.ToString());
                // The appended marker is still at the end of the plist after a forced
                // regeneration.
                Assert.EndsWith("<!-- edited -->", ws.Read("app/IOS/myapp.plist"));
            }
        }

        [Fact]
        public void MacAppsAndUtilityProjectsDifferFromIosApps()
        {
            using (var ws = new Workspace())
            {
                WriteApp(ws, "XCODE_OSX", "OSX");
                // A Util project with one source file, generated alongside the library and the
                // app.
                ws.Write("util/myutil.makefile", "Project myutil\nProjectType Util\nFiles {\n    u.cpp\n}\n");
                ws.Write("util/u.cpp", "");
                var run = ws.Run("suite.build", "lib/mylib.makefile", "app/myapp.makefile", "util/myutil.makefile");
                Assert.True(run.ExitCode == 0, run.ToString());

                string pbxproj = ws.Read("app/OSX/myapp.xcodeproj/project.pbxproj");
                AssertConsistent(pbxproj);
                Assert.Contains("SDKROOT = macosx;", pbxproj);
                Assert.DoesNotContain("IPHONEOS_DEPLOYMENT_TARGET", pbxproj);
                Assert.Contains("<key>LSMinimumSystemVersion</key>", ws.Read("app/OSX/myapp.plist"));
                Assert.Contains("\"idiom\" : \"mac\"", ws.Read("app/OSX/Images.xcassets/AppIcon.appiconset/Contents.json"));
                // The Util project gets a link_helper.cpp. The library gets neither an asset
                // catalogue nor a Debug scheme.
                Assert.True(ws.Exists("util/OSX/link_helper.cpp"));
                Assert.False(ws.Exists("lib/OSX/Images.xcassets/AppIcon.appiconset/Contents.json"));
                Assert.False(ws.Exists("lib/OSX/mylib.xcodeproj/xcshareddata/xcschemes/Debug.xcscheme"));
            }
        }
    }
}
