/*
 * Smoke test of the command line. A run with no inputs exits with 1. A minimal suite plus a
 * two-source makefile yields a VS2019 project without errors.
 */
using Xunit;

namespace Tests.ProjectGenerator
{
    public class StartTests
    {
        [Fact]
        public void StartsWithoutInputAndWithABuildSuiteAndALibrary()
        {
            using (var ws = new Workspace())
            {
                var none = ws.Run();
                Assert.True(none.ExitCode == 1, none.ToString());
                Assert.Contains("No makefiles specified.", none.Output);

                ws.Write("suite.build", Samples.Suite("VS2019"));
                // The makefile has no ProjectType line, only a name and its files.
                ws.Write("lib/mylib.makefile", "Project mylib\nFiles {\n    a.cpp\n    b.cpp\n}\n");
                ws.Write("lib/a.cpp", "");
                ws.Write("lib/b.cpp", "");
                var run = ws.Run("suite.build", "lib/mylib.makefile");
                Assert.True(run.ExitCode == 0, run.ToString());
                Assert.DoesNotContain("Error", run.Output);
                Assert.Contains("<ClCompile Include=\"a.cpp\" />", ws.Read("lib/mylib_2019.vcxproj"));
            }
        }
    }
}
