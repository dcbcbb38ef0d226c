/*
 * Sets up the shared sample with an Android platform and Scratch rules, turns the executable into
 * an application and gives it launcher icons, then runs the generator and checks what it writes.
 * The library gets a single .cmake file listing its sources and defines. Once a Parse block is
 * added, that file also gets a code generation target the library depends on. The application gets
 * a gradle project whose module build file and CMakeLists.txt carry the rule values and point back
 * at the library's Android folder. The second test drops the Rules block to check the warning and
 * the default gradle plugin version.
 */
using Xunit;

namespace Tests.ProjectGenerator
{
    /// <summary>
    /// Android Studio projects: a .cmake file for a library, a gradle project for an application.
    /// </summary>
    public class AndroidTests
    {
        /// <summary>
        /// Both tests call this first. The Rules block supplies every value the application's
        /// gradle files are later checked against, from SDK versions to the gradle plugin version.
        /// </summary>
        private static void WriteAndroid(Workspace ws)
        {
            Samples.Write(ws, Samples.Suite("ANDROID", "NewPlatform Android {\n    Config Debug\n    Config Release\n}\n",
                "Rules {\n    Scratch.AndroidIconResourceSet = '../icons'\n    Scratch.AndroidMinSdkVersion = '21'\n    Scratch.AndroidCompileSdkVersion = '28'\n" +
                "    Scratch.AndroidApplicationId = 'com.example.myexe'\n    Scratch.AndroidVersionCode = '3'\n    Scratch.AndroidVersionName = '1.2'\n    Scratch.AndroidGradleVersion = '3.2.1'\n}\n"));
            // The executable becomes an Application, so the gradle assertions below apply to it.
            // The library keeps its type and is checked to get no build.gradle.
            ws.Write("exe/myexe.makefile", ws.Read("exe/myexe.makefile").Replace("ProjectType Exe", "ProjectType Application"));
            // Each of the four density folders gets a 48x48 launcher icon. The test later looks
            // for the xxhdpi one copied into the app's res tree.
            foreach (string density in new[] { "hdpi", "mdpi", "xhdpi", "xxhdpi" })
            {
                Samples.Png(ws, "icons/mipmap-" + density + "/ic_launcher.png", 48, 48);
            }
            // Only the hdpi folder gets a round icon as well.
            Samples.Png(ws, "icons/mipmap-hdpi/ic_launcher_round.png", 48, 48);
        }

        [Fact]
        public void LibraryGivesACMakeFileAndApplicationAGradleProject()
        {
            using (var ws = new Workspace())
            {
                WriteAndroid(ws);
                // Generation runs twice over the same tree, so the second run checks that writing
                // over existing output still exits with 0. Passing run.ToString() as the message
                // puts the generator's output into any failure.
                var run = ws.Run("suite.build", "lib/mylib.makefile", "exe/myexe.makefile");
                Assert.True(run.ExitCode == 0, run.ToString());
                var again = ws.Run("suite.build", "lib/mylib.makefile", "exe/myexe.makefile");
                Assert.True(again.ExitCode == 0, again.ToString());

                string cmake = ws.Read("lib/Android/mylib.cmake");
                Assert.Contains("add_library(mylib STATIC ${mylib_src_files})", cmake);
                Assert.Contains("${CMAKE_CURRENT_LIST_DIR}/../util.cpp", cmake);
                Assert.Contains("set(mylib_defines \"-DMYLIB_STATIC\")", cmake);
                Assert.False(ws.Exists("lib/Android/mylib/build.gradle"));

                // Replace acts on every "}\n" in the makefile, so a Parse block naming data goes
                // in before each closing brace line.
                ws.Write("lib/mylib.makefile", ws.Read("lib/mylib.makefile").Replace("}\n", "    Parse {\n        data\n    }\n}\n"));
                // The schema file's name matches the data entry in the Parse block, and its one
                // structdef asks for a generated class.
                ws.Write("lib/data.psc", "<ParserSchema>\n<structdef type=\"Data\" generate=\"class\">\n</structdef>\n</ParserSchema>\n");
                // Only the library is generated again, and its .cmake file is then checked for the
                // code generation target and the dependency on it.
                var parse = ws.Run("suite.build", "lib/mylib.makefile");
                Assert.True(parse.ExitCode == 0, parse.ToString());
                string parsed = ws.Read("lib/Android/mylib.cmake");
                Assert.Contains("add_custom_target(mylib_parcodegen ALL", parsed);
                Assert.Contains("add_dependencies(mylib mylib_parcodegen)", parsed);

                // CMakeLists.txt sits in exe/Android/myexe/app. Going up four levels from there
                // reaches the workspace root, which is why the paths below use ../../../../lib.
                string app = "exe/Android/myexe/";
                string lists = ws.Read(app + "app/CMakeLists.txt");
                Assert.Contains("add_library(myexe SHARED ${myexe_src_files})", lists);
                Assert.Contains("\"../../../../lib/Android/\"", lists);
                // Carriage returns are stripped so the check holds whichever line endings the file
                // was written with.
                Assert.Contains("target_include_directories(myexe PUBLIC \n\t${CMAKE_CURRENT_LIST_DIR}/../../../../lib\n", lists.Replace("\r", ""));
                Assert.Contains("include ':app'", ws.Read(app + "settings.gradle"));
                Assert.Contains("classpath 'com.android.tools.build:gradle:3.2.1'", ws.Read(app + "build.gradle"));
                Assert.Contains("package=\"com.dalmerex.myexe\"", ws.Read(app + "app/src/main/AndroidManifest.xml"));
                Assert.True(ws.Exists(app + "app/src/main/res/mipmap-xxhdpi/ic_launcher.png"));
                Assert.True(ws.Exists(app + "app/src/main/java/com/dalmerex/myexe/MainActivity.java"));
                string module = ws.Read(app + "app/build.gradle");
                Assert.Contains("compileSdkVersion 28", module);
                Assert.Contains("applicationId \"com.example.myexe\"", module);
                Assert.Contains("minSdkVersion 21", module);
                Assert.Contains("versionCode 3", module);
                Assert.Contains("versionName \"1.2\"", module);
                // The debug build type is checked as one block, with tab indentation and newlines,
                // after removing carriage returns.
                Assert.Contains("debug {\n\t\t\tdebuggable true\n\t\t\tminifyEnabled false\n\t\t\texternalNativeBuild {", module.Replace("\r", ""));
            }
        }

        [Fact]
        public void WithoutScratchRulesTheDefaultsApply()
        {
            using (var ws = new Workspace())
            {
                WriteAndroid(ws);
                // Overwrites suite.build with a single Debug config and no Rules block, so no
                // Scratch values are set.
                ws.Write("suite.build", Samples.Suite("ANDROID", "NewPlatform Android {\n    Config Debug\n}\n"));
                var run = ws.Run("suite.build", "exe/myexe.makefile");
                // A missing icon set gives only a warning. The run still writes build.gradle with
                // plugin 2.2.0 and copies no icons.
                Assert.Contains("App Icon Set Not Set In Rules!", run.Output);
                Assert.Contains("classpath 'com.android.tools.build:gradle:2.2.0'", ws.Read("exe/Android/myexe/build.gradle"));
                Assert.False(ws.Exists("exe/Android/myexe/app/src/main/res/mipmap-hdpi/ic_launcher.png"));
            }
        }
    }
}
