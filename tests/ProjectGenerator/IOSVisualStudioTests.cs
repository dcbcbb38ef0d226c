/*
 * Runs the generator on a small iOS workspace (a library, an app with an icon, and a solution) and
 * reads back what it writes under IOS_VS folders. The checked outputs are Visual Studio makefile
 * projects, per-configuration make files and solutions. WriteApp builds the inputs for whichever
 * exporters a test names. The second test repeats the checks for each supported Visual Studio
 * version.
 */
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Tests.ProjectGenerator
{
    /// <summary>
    /// Visual Studio projects for iOS: makefile projects driven by the generated make files.
    /// </summary>
    public class IOSVisualStudioTests
    {
        /// <summary>
        /// vcxproj elements sit in this namespace; unqualified names would match nothing in the
        /// Descendants queries.
        /// </summary>
        private static readonly XNamespace MSBuild = "http://schemas.microsoft.com/developer/msbuild/2003";

        /// <summary>
        /// The library and an app linking it, with the solution beside the app, which it lists
        /// first.
        /// </summary>
        private static void WriteApp(Workspace ws, string exporters)
        {
            // Besides the exporters, the suite gets an IOS platform with Debug and Release
            // configurations.
            Samples.Write(ws, Samples.Suite(exporters, "NewPlatform IOS {\n    Config Debug\n    Config Release\n}\n"));
            ws.Write("app/myapp.makefile", "Project myapp\nProjectType App\nIOSAppIconFolder icons/\nFiles {\n    main.cpp\n}\nLibraries {\n    ../lib/mylib\n}\n");
            ws.Write("app/main.cpp", "int main() { return 0; }\n");
            // A 57 by 57 icon in the app's icon folder; the test expects it copied beside the
            // project and listed in RESOURCES.
            Samples.Png(ws, "app/icons/RageMobile_Icon_57x57.png", 57, 57);
            // The config rule uses the second captured part followed by |x64, so solution Debug
            // maps to project Debug|x64. The build rule marks every entry for building.
            ws.Write("app/mysln.slndef", "Solution mysln {\n    Solution_Configs {\n        Debug\n        Release\n    }\n    Solution_Platforms {\n        x64\n    }\n" +
                "    Projects {\n        myapp myapp {\n            Dependencies {\n                mylib ../lib/mylib\n            }\n        }\n    }\n" +
                "    Project_Config_Rules {\n        ^([^:]+):([^:]+):([^:]+) = '(2)|x64'\n    }\n    Build_Rules {\n        .* = 'true'\n    }\n}\n");
            ws.Write("lib/mylib.guid", "11111111-2222-3333-4444-555555555555");
            ws.Write("app/myapp.guid", "66666666-7777-8888-9999-AAAAAAAAAAAA");
        }

        [Fact]
        public void AppProjectMakeFileAndSolutionAreWritten()
        {
            using (var ws = new Workspace())
            {
                WriteApp(ws, "IOS_VS2019 IOS_VS2019_SLN");
                // The suite comes first, followed by the makefiles and the solution definition.
                var run = ws.Run("suite.build", "lib/mylib.makefile", "app/myapp.makefile", "app/mysln.slndef");
                // Passing run.ToString() as the message shows the run's details when it fails.
                Assert.True(run.ExitCode == 0, run.ToString());

                var project = XDocument.Load(ws.Full("app/IOS_VS/myapp/myapp_2019.vcxproj"));
                Assert.Equal(new[] { "Debug|x64", "Release|x64" }, project.Descendants(MSBuild + "ProjectConfiguration").Select(e => (string)e.Attribute("Include")));
                Assert.Equal("Makefile", project.Descendants(MSBuild + "ConfigurationType").First().Value);
                // The Label == null test skips the labelled group that shares this condition and
                // finds the Debug group that holds the NMake settings.
                var debug = project.Root.Elements(MSBuild + "PropertyGroup").Single(e => (string)e.Attribute("Condition") == "'$(Configuration)|$(Platform)'=='Debug|x64'" && e.Attribute("Label") == null);
                // $(RS_CODEBRANCH) is left for Visual Studio to expand at build time.
                Assert.StartsWith("@$(RS_CODEBRANCH)/projgen/ios_vs_build.cmd . -name myapp_2019 -config Debug", debug.Element(MSBuild + "NMakeBuildCommandLine").Value);
                // Relative to app/IOS_VS/myapp, three levels up lead to the root and then to the
                // library's project.
                Assert.Contains(project.Descendants(MSBuild + "ProjectReference"), e => (string)e.Attribute("Include") == "../../../lib/IOS_VS/mylib/mylib_2019.vcxproj");
                Assert.True(ws.Exists("app/IOS_VS/myapp/Info.plist"));
                Assert.True(ws.Exists("app/IOS_VS/myapp/RageMobile_Icon_57x57.png"));

                string make = ws.Read("app/IOS_VS/myapp/IOS_VS2019_Debug.txt");
                Assert.Contains("RESOURCES = Info.plist RageMobile_Icon_57x57.png", make);
                Assert.Contains("mylib_2019.a", make);
                // The make recipe line is tab-indented, as make requires, and runs the same
                // command as the project.
                Assert.Contains("\n\t@$(RS_CODEBRANCH)/projgen/ios_vs_build.cmd . -name myapp_2019 -config Debug", make);

                // The solution goes in its own IOS_VS folder, so project paths inside it are
                // relative to that folder.
                string sln = ws.Read("app/IOS_VS/mysln/IOS_VS_mysln_2019.sln");
                Assert.Contains("\"myapp\", \"../myapp/myapp_2019.vcxproj\"", sln);
                Assert.Contains("\"mylib\", \"../../../lib/IOS_VS/mylib/mylib_2019.vcxproj\"", sln);
                Assert.Contains(".Debug|x64.Build.0 = Debug|x64", sln);
            }
        }

        [Fact]
        public void EachVersionHasItsToolsetSchemaAndSolutionHeader()
        {
            using (var ws = new Workspace())
            {
                WriteApp(ws, "IOS_VS2012 IOS_VS2012_SLN IOS_VS2015 IOS_VS2015_SLN IOS_VS2017 IOS_VS2017_SLN IOS_VS2019 IOS_VS2019_SLN");
                var run = ws.Run("suite.build", "lib/mylib.makefile", "app/myapp.makefile", "app/mysln.slndef");
                Assert.True(run.ExitCode == 0, run.ToString());
                var expected = new[]
                {
                    new { Version = "2012", Toolset = "v110_xp", ToolsVersion = "4.0", Header = "# Visual Studio 11" },
                    new { Version = "2015", Toolset = "v140", ToolsVersion = "14.0", Header = "# Visual Studio 14" },
                    new { Version = "2017", Toolset = "v141", ToolsVersion = "15.0", Header = "# Visual Studio 15" },
                    new { Version = "2019", Toolset = "v142", ToolsVersion = (string)null, Header = "# Visual Studio Version 16" },
                };
                foreach (var version in expected)
                {
                    var project = XDocument.Load(ws.Full("app/IOS_VS/myapp/myapp_" + version.Version + ".vcxproj"));
                    Assert.Equal(version.Toolset, project.Descendants(MSBuild + "PlatformToolset").First().Value);
                    Assert.Equal(version.ToolsVersion, (string)project.Root.Attribute("ToolsVersion"));
                    // The trailing space keeps myapp_2012 from matching a longer name.
                    Assert.Contains("-name myapp_" + version.Version + " ", project.Descendants(MSBuild + "NMakeBuildCommandLine").First().Value);
                    Assert.True(ws.Exists("app/IOS_VS/myapp/IOS_VS" + version.Version + "_Release.txt"));
                    Assert.Contains(version.Header, ws.Read("app/IOS_VS/mysln/IOS_VS_mysln_" + version.Version + ".sln"));
                }
            }
        }
    }
}
