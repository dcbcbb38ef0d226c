/*
 * Runs the generator against the sample workspace to check how the suite and makefiles are named:
 * a .makefiles list, the -buildsuite option, a BuildTemplate line inside a makefile, or the suite
 * as first argument. It also covers -mangle, -verify, -jsondebug, -verbose and -nopopups, and
 * command lines that must fail with exit code 1 and a message.
 */
using Xunit;

namespace Tests.ProjectGenerator
{
    /// <summary>
    /// How the build suite and makefiles are given, and the run options.
    /// </summary>
    public class OptionTests
    {
        [Fact]
        public void AMakefilesListNamesTheSuiteAndTheMakefiles()
        {
            using (var ws = new Workspace())
            {
                Samples.Write(ws, Samples.Suite("VS2019"));
                // The variable is set only for the run, and paths written as %PG_SAMPLES% must be
                // expanded from it.
                ws.Environment["PG_SAMPLES"] = ws.Root;
                // The list allows # comments, both whole-line and trailing, blank lines, and a
                // build line naming the suite.
                ws.Write("all.makefiles", "# the samples\nbuild %PG_SAMPLES%/suite.build\n\n%PG_SAMPLES%/lib/mylib.makefile # the library\n%PG_SAMPLES%/exe/myexe.makefile\n");
                var run = ws.Run("all.makefiles");
                Assert.True(run.ExitCode == 0, run.ToString());
                Assert.True(ws.Exists("lib/mylib_2019.vcxproj"));
                Assert.True(ws.Exists("exe/myexe_2019.vcxproj"));
            }
        }

        [Fact]
        public void TheBuildSuiteComesFromTheOptionTheBuildTemplateOrTheFirstInput()
        {
            using (var ws = new Workspace())
            {
                Samples.Write(ws, Samples.Suite("VS2019"));
                ws.Environment["PG_SAMPLES"] = ws.Root;
                // One argument can hold several makefiles separated by semicolons, mixing relative
                // paths and %var% paths.
                var option = ws.Run("-buildsuite", ws.Full("suite.build"), "lib/mylib.makefile;%PG_SAMPLES%/exe/myexe.makefile");
                Assert.True(option.ExitCode == 0, option.ToString());
                Assert.True(ws.Exists("exe/myexe_2019.vcxproj"));

                // A makefile can name its own suite through BuildTemplate; this pair checks that
                // CRLF and LF endings both work.
                ws.Write("t/crlf.makefile", "BuildTemplate %PG_SAMPLES%/suite.build\r\nProject crlf\r\nFiles {\r\n    t.cpp\r\n}\r\n");
                ws.Write("t/lf.makefile", "BuildTemplate %PG_SAMPLES%/suite.build\nProject lf\nFiles {\n    t.cpp\n}\n");
                ws.Write("t/t.cpp", "");
                Assert.Equal(0, ws.Run("t/crlf.makefile").ExitCode);
                Assert.Equal(0, ws.Run("t/lf.makefile").ExitCode);
                Assert.True(ws.Exists("t/crlf_2019.vcxproj"));
                Assert.True(ws.Exists("t/lf_2019.vcxproj"));

                var onlySuite = ws.Run("suite.build");
                // The text must match the program's message exactly; this case checks output only,
                // not the exit code.
                Assert.Contains("No makefiles specfied = no work to do.", onlySuite.Output);
            }
        }

        [Fact]
        public void MangleVerifyJsonAndVerboseOptions()
        {
            using (var ws = new Workspace())
            {
                Samples.Write(ws, Samples.Suite("VS2019 VS2019_SLN"));
                Assert.Equal(0, ws.Run("suite.build", "lib/mylib.makefile").ExitCode);
                // Only the unmangled library project exists at this point, so the mangled exe
                // falls back to it and says so.
                var fallback = ws.Run("-mangle", "_x", "suite.build", "exe/myexe.makefile");
                Assert.Contains("Using non mangled library path " + ws.Full("lib/mylib_2019.vcxproj"), fallback.Output);
                Assert.Contains("../lib/mylib_2019.vcxproj", ws.Read("exe/myexe_2019_x.vcxproj"));

                // Once the library is generated with the same mangle, the exe and solution refer
                // to the _x names.
                var run = ws.Run("-mangle", "_x", "-verify", "-jsondebug", "-verbose", "-nopopups", "suite.build", "lib/mylib.makefile", "exe/myexe.makefile", "mysln.slndef");
                Assert.True(run.ExitCode == 0, run.ToString());
                Assert.True(ws.Exists("lib/mylib_2019_x.vcxproj"));
                Assert.Contains("../lib/mylib_2019_x.vcxproj", ws.Read("exe/myexe_2019_x.vcxproj"));
                Assert.Contains("\"exe/myexe_2019_x.vcxproj\"", ws.Read("mysln_2019_x.sln"));
                Assert.Contains("\"Name\":\"myexe\"", ws.Read("exe/myexe.makefile.json"));
                // -verbose adds debug lines to the output, which carry the [PG3] prefix.
                Assert.Contains("[PG3] Debug: P4 Finalise", run.Output);
            }
        }

        [Fact]
        public void VerifyFailsAnExportWhoseOutputIsMissing()
        {
            using (var ws = new Workspace())
            {
                // An Android application with no icon set lists launcher icons that are never written.
                Samples.Write(ws, Samples.Suite("ANDROID", "NewPlatform Android {\n    Config Debug\n}\n"));
                ws.Write("exe/myexe.makefile", ws.Read("exe/myexe.makefile").Replace("ProjectType Exe", "ProjectType Application"));
                // Without -verify, the missing icons pass unreported.
                Assert.DoesNotContain("Generation Failed", ws.Run("suite.build", "exe/myexe.makefile").Output);
                var verified = ws.Run("-verify", "suite.build", "exe/myexe.makefile");
                Assert.Equal(1, verified.ExitCode);
                // The error names the makefile's full path in the "path : ERROR" form.
                Assert.Contains(ws.Full("exe/myexe.makefile") + " : ERROR Generation Failed", verified.Output);
            }
        }

        [Fact]
        public void MistakesInTheCommandLineFailTheRun()
        {
            using (var ws = new Workspace())
            {
                Samples.Write(ws, Samples.Suite("VS2019"));
                var list = ws.Run("nothere.makefiles");
                Assert.Equal(1, list.ExitCode);
                Assert.Contains("Makefiles file " + ws.Full("nothere.makefiles") + " doesn't exist", list.Output);

                // A changelist number that does not parse as a number fails the run before any
                // generation.
                var number = ws.Run("-changelist_num", "abc", "suite.build", "lib/mylib.makefile");
                Assert.Equal(1, number.ExitCode);
                Assert.Contains("option changelist_num is not a CL num : abc", number.Output);

                ws.Environment["RS_PROJECT"] = ws.Root;
                // Under -wipetoolsenv, %RS_PROJECT% is left unexpanded although it is set for the
                // run, and the failure message names it.
                var wiped = ws.Run("-wipetoolsenv", "suite.build", "%RS_PROJECT%/lib/mylib.makefile");
                Assert.Equal(1, wiped.ExitCode);
                Assert.Contains("%RS_PROJECT%", wiped.Output);
            }
        }
    }
}
