/*
 * Builds a five-source library with the unity exporters and checks three outputs: the combined
 * sources under lib/_Unity, the unity project that compiles them, and the unity solution.
 * WriteUnityLibrary writes the suite, sources and solution and takes the .unity text as its
 * argument. Each test therefore varies only the unit layout: enabled or disabled, which file is
 * excluded, and how sources are matched to units.
 */
using System.IO;
using System.Xml.Linq;
using System.Linq;
using Xunit;

namespace Tests.ProjectGenerator
{
    /// <summary>
    /// Unity builds: a makefile's .unity file groups its sources into combined compilation units.
    /// </summary>
    public class UnityTests
    {
        /// <summary>
        /// XML namespace of generated projects, needed to look up their elements by name.
        /// </summary>
        private static readonly XNamespace MSBuild = "http://schemas.microsoft.com/developer/msbuild/2003";

        private static void WriteUnityLibrary(Workspace ws, string unity)
        {
            ws.Write("suite.build", Samples.Suite("VS2019_UNITY VS2019_SLN_UNITY"));
            ws.Write("lib/mylib.makefile", "Project mylib\nFiles {\n    core/a.cpp\n    core/b.cpp\n    gfx/c.cpp\n    gfx/skip.cpp\n    other/e.cpp\n}\n");
            foreach (string file in new[] { "core/a", "core/b", "gfx/c", "gfx/skip", "other/e" })
            {
                ws.Write("lib/" + file + ".cpp", "// " + file + "\n");
            }
            ws.Write("lib/mylib.unity", unity);
            ws.Write("mysln.slndef", "Solution mysln {\n    Solution_Configs {\n        Debug\n    }\n    Solution_Platforms {\n        x64\n    }\n    Projects {\n        mylib lib/mylib\n    }\n" +
                "    Project_Config_Rules {\n        ^([^:]+):([^:]+):([^:]+) = '(2)|(3)'\n    }\n}\n");
        }

        [Fact]
        public void UnitsIncludeTheirSourcesAndTheUnityProjectBuildsThem()
        {
            using (var ws = new Workspace())
            {
                // Enables unity and excludes skip.cpp. It defines a core unit by name alone, which
                // the asserts show gathers the core folder's sources, and a gfx unit by regex with
                // a trailing LTCG_DISABLE word.
                WriteUnityLibrary(ws, "set enabled true\nset exclude skip.cpp\ncore\ngfx ^gfx/.*\\.cpp$ LTCG_DISABLE\n");
                var run = ws.Run("suite.build", "lib/mylib.makefile", "mysln.slndef");
                Assert.True(run.ExitCode == 0, run.ToString());

                string core = ws.Read("lib/_Unity/_unity_mylib_core.cpp");
                Assert.Contains("#include \"../core/a.cpp\"", core);
                Assert.Contains("#include \"../core/b.cpp\"", core);
                // The core unit holds only core sources, with nothing from gfx.
                Assert.DoesNotContain("gfx", core);
                Assert.Contains("#include \"../gfx/c.cpp\"", ws.Read("lib/_Unity/_unity_mylib_gfx.cpp"));

                var project = XDocument.Load(ws.Full("lib/mylib_2019_unity.vcxproj"));
                var compiled = project.Descendants(MSBuild + "ClCompile").Select(e => (string)e.Attribute("Include")).Where(i => i != null).ToList();
                // Sorted, the compiled items are the two units plus the excluded skip.cpp and
                // other/e.cpp. Neither of those two is in any unit, so each compiles on its own.
                Assert.Equal(new[] { "_Unity/_unity_mylib_core.cpp", "_Unity/_unity_mylib_gfx.cpp", "gfx/skip.cpp", "other/e.cpp" }, compiled.OrderBy(i => i));
                // Each source inside a unit stays listed as a SingleClCompile whose Unity child
                // names the unit that includes it.
                Assert.Equal("_Unity/_unity_mylib_core.cpp", project.Descendants(MSBuild + "SingleClCompile").Single(e => (string)e.Attribute("Include") == "core/a.cpp").Element(MSBuild + "Unity").Value);
                Assert.Contains("\"lib/mylib_2019_unity.vcxproj\"", ws.Read("mysln_2019_unity.sln"));
            }
        }

        [Fact]
        public void FastBuildWritesTheSameUnits()
        {
            using (var ws = new Workspace())
            {
                WriteUnityLibrary(ws, "set enabled true\nset exclude skip.cpp\ncore\ngfx ^gfx/.*\\.cpp$\n");
                // This run names no inputs on its command line. projgen.config lists the suite,
                // and a fixed guid file is given for the library.
                ws.Write("Directory.Build.props", "<Project><PropertyGroup><RS_CODEBRANCH>$(MSBuildThisFileDirectory)</RS_CODEBRANCH></PropertyGroup></Project>");
                ws.Write("projgen.config", "suite.build\n");
                ws.Write("lib/mylib.guid", "11111111-2222-3333-4444-555555555555");
                var run = ws.Run("-fastbuild");
                Assert.True(run.ExitCode == 0, run.ToString());
                Assert.Contains("#include \"../gfx/c.cpp\"", ws.Read("lib/_Unity/_unity_mylib_gfx.cpp"));
                // The cache written for the library makefile lists the full path of its .unity
                // file.
                Assert.Contains(ws.Full("lib/mylib.unity"), ws.Read("objects/cache/lib_mylib.makefile.cache"));
            }
        }

        [Fact]
        public void DisabledUnityCompilesEachSource()
        {
            using (var ws = new Workspace())
            {
                WriteUnityLibrary(ws, "set enabled false\ncore\n");
                var run = ws.Run("suite.build", "lib/mylib.makefile");
                Assert.True(run.ExitCode == 0, run.ToString());
                // With enabled false no unit files are written, and the unity project compiles
                // each source directly.
                Assert.False(Directory.Exists(ws.Full("lib/_Unity")));
                Assert.Contains("<ClCompile Include=\"core/a.cpp\" />", ws.Read("lib/mylib_2019_unity.vcxproj"));
            }
        }
    }
}
