/*
 * Builds a sample tree with a Directory.Build.props and a projgen.config, then runs the generator
 * with -fastbuild. The tests check that it generates again only the makefiles changed since their
 * output, that -force with a folder regenerates just that folder, and that -clean removes outputs
 * and caches. They also check that it fails with a message when a source file, projgen.config or
 * Directory.Build.props is missing. The last test drives the same work through MSBuild, using the
 * UsingTask snippet from the repository's README.md with the task dll and generator exe built in
 * the same configuration, and checks the tlog files it writes. XcodeTests reuses WriteTree and
 * WriteConfig.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests.ProjectGenerator
{
    /// <summary>
    /// Incremental generation: -fastbuild, -force, -clean, and the MSBuild tasks around it.
    /// </summary>
    public class FastBuildTests
    {
        /// <summary>
        /// The sample under a Directory.Build.props naming the code branch and a projgen.config
        /// naming the build suite, with the projects' guid files in place.
        /// </summary>
        internal static void WriteTree(Workspace ws)
        {
            // Fixed guid files put the projects' guids in place before any run. The clean test
            // shows they survive -clean and are created again when deleted.
            Samples.Write(ws, Samples.Suite("VS2019 VS2019_SLN"));
            WriteConfig(ws);
            ws.Write("lib/mylib.guid", "11111111-2222-3333-4444-555555555555");
            ws.Write("exe/myexe.guid", "66666666-7777-8888-9999-AAAAAAAAAAAA");
        }

        /// <summary>
        /// A Directory.Build.props naming the code branch and a projgen.config naming suite.build.
        /// </summary>
        internal static void WriteConfig(Workspace ws)
        {
            // Since the props file is written at the workspace root, $(MSBuildThisFileDirectory)
            // makes RS_CODEBRANCH that root.
            ws.Write("Directory.Build.props", "<Project xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\">\n  <PropertyGroup>\n" +
                "    <RS_CODEBRANCH>$(MSBuildThisFileDirectory)</RS_CODEBRANCH>\n  </PropertyGroup>\n</Project>\n");
            // The first line starts with '#'. The second names suite.build, the build file written
            // by WriteTree.
            ws.Write("projgen.config", "# the build file\nsuite.build\n");
        }

        /// <summary>
        /// Every file in the workspace is set ten minutes into the past. Outputs written by the
        /// next run are then newer than every input, which is what lets the second run find nothing
        /// to do.
        /// </summary>
        private static void Age(Workspace ws)
        {
            foreach (string file in Directory.GetFiles(ws.Root, "*", SearchOption.AllDirectories))
            {
                File.SetLastWriteTime(file, DateTime.Now.AddMinutes(-10));
            }
        }

        [Fact]
        public void OnlyWhatChangedIsGeneratedAgain()
        {
            using (var ws = new Workspace())
            {
                WriteTree(ws);
                // The projgen.prune file in pruned/ keeps other.slndef out of the scan. The first
                // run therefore counts one slndef and writes no other_2019.sln.
                ws.Write("pruned/projgen.prune", "");
                ws.Write("pruned/other.slndef", "Solution other {\n}\n");
                Age(ws);
                var first = ws.Run("-fastbuild");
                Assert.True(first.ExitCode == 0, first.ToString());
                // The count wording follows the number: "1 slndef" here, but "0 slndefs" below.
                Assert.Contains("Built 1 slndef and 2 makefiles", first.Output);
                Assert.Contains("\"myexe\", \"exe/myexe_2019.vcxproj\"", ws.Read("mysln_2019.sln"));
                // The cache name flattens the makefile's relative path: lib/mylib.makefile becomes
                // lib_mylib.makefile.cache under objects/cache.
                Assert.True(ws.Exists("objects/cache/lib_mylib.makefile.cache"));
                Assert.False(ws.Exists("pruned/other_2019.sln"));

                var second = ws.Run("-fastbuild");
                Assert.Contains("Built 0 slndefs and 0 makefiles", second.Output);

                // Only the exe makefile is moved a minute into the future, making it newer than
                // its outputs. The third run regenerates it and leaves the library alone.
                File.SetLastWriteTime(ws.Full("exe/myexe.makefile"), DateTime.Now.AddMinutes(1));
                var third = ws.Run("-fastbuild");
                Assert.Contains("Generated " + ws.Full("exe/myexe.makefile"), third.Output);
                Assert.DoesNotContain("Generated " + ws.Full("lib/mylib.makefile"), third.Output);
            }
        }

        [Fact]
        public void ForceRebuildsCleanDeletesAndMistakesFail()
        {
            using (var ws = new Workspace())
            {
                WriteTree(ws);
                var first = ws.Run("-fastbuild");
                Assert.True(first.ExitCode == 0, first.ToString());
                // -force with the lib folder regenerates the makefiles under lib even though
                // nothing changed. The exe makefile, outside lib, is skipped.
                var forced = ws.Run("-fastbuild", "-force", "lib");
                Assert.Contains("Generated " + ws.Full("lib/mylib.makefile"), forced.Output);
                Assert.DoesNotContain("Generated " + ws.Full("exe/myexe.makefile"), forced.Output);

                // -clean removes the generated projects, the solution and the caches, but the guid
                // files stay.
                var clean = ws.Run("-fastbuild", "-clean");
                Assert.Contains("Cleaned 1 slndef and 2 makefiles", clean.Output);
                Assert.False(ws.Exists("lib/mylib_2019.vcxproj"), clean.ToString());
                Assert.False(ws.Exists("mysln_2019.sln"), clean.ToString());
                Assert.False(ws.Exists("objects/cache/lib_mylib.makefile.cache"), clean.ToString());
                Assert.True(ws.Exists("lib/mylib.guid"));

                // With no guid files yet, the solution loads before the projects create them.
                File.Delete(ws.Full("lib/mylib.guid"));
                File.Delete(ws.Full("exe/myexe.guid"));
                // With the guid files gone, this run writes new ones, and the solution's
                // configuration lines use the new library guid on both sides of "=".
                ws.Run("-fastbuild");
                string libGuid = ws.Read("lib/mylib.guid").Trim();
                Assert.Contains("\t\t{" + libGuid + "} = {" + libGuid + "}", ws.Read("mysln_2019.sln"));

                // The makefile names a source file that does not exist. The run exits with 1 and
                // reports the file's full path, resolved next to the makefile.
                ws.Write("lib/missing.makefile", "Project missing\nFiles {\n    nothere.cpp\n}\n");
                var missing = ws.Run("-fastbuild", "lib/missing.makefile");
                Assert.Equal(1, missing.ExitCode);
                Assert.Contains(ws.Full("lib/nothere.cpp"), missing.Output);

                // The deletions build on each other. projgen.config goes first, so a makefile run
                // fails to find it; then Directory.Build.props goes, and a plain -fastbuild run
                // fails on that instead.
                File.Delete(ws.Full("projgen.config"));
                var noProjgen = ws.Run("-fastbuild", "lib/mylib.makefile");
                Assert.Equal(1, noProjgen.ExitCode);
                Assert.Contains("No projgen.config found for " + ws.Full("lib/mylib.makefile"), noProjgen.Output);

                File.Delete(ws.Full("Directory.Build.props"));
                var noProps = ws.Run("-fastbuild");
                Assert.Equal(1, noProps.ExitCode);
                Assert.Contains("Failed to find Directory.Build.props", noProps.Output);
            }
        }

        [Fact]
        public void MSBuildTasksRegenerateWhatIsOutOfDateAndWriteTheTLogs()
        {
            using (var ws = new Workspace())
            {
                WriteTree(ws);
                // The test assembly's folder is taken as bin/<config>/<framework>, so its parent's
                // name is the build configuration. Four levels up from it is the repository root,
                // which holds README.md and the task and generator projects.
                string bin = Path.GetDirectoryName(new Uri(typeof(FastBuildTests).Assembly.CodeBase).LocalPath);
                string config = new DirectoryInfo(bin).Parent.Name;
                string root = Path.GetFullPath(Path.Combine(bin, "..", "..", "..", ".."));
                // Splits README.md at each "```xml" fence, takes the first block containing
                // <UsingTask, and cuts it at the closing fence to make tasks.proj.
                ws.Write("tasks.proj", File.ReadAllText(Path.Combine(root, "README.md")).Split(new[] { "```xml\n" }, StringSplitOptions.None)
                    .First(block => block.Contains("<UsingTask")).Split(new[] { "```" }, StringSplitOptions.None)[0]);

                // Runs dotnet msbuild on tasks.proj in the workspace, passing the task dll and
                // generator exe from the same configuration as properties. It asserts exit code 0
                // and returns the output.
                Func<string> msbuild = () =>
                {
                    var start = new ProcessStartInfo("dotnet", "msbuild tasks.proj -nologo -p:BuildTasksDll=" + Path.Combine(root, "001_BuildTasks", "bin", config, "netstandard2.0", "BuildTasks.dll") +
                        " -p:ProjectGenerator=" + Path.Combine(root, "002_ProjectGenerator", "bin", config, "net48", "ProjectGenerator.exe"))
                    { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = ws.Root };
                    // Without these removals, the child process would inherit the MSBuild location
                    // variables present in the test process's environment.
                    start.EnvironmentVariables.Remove("MSBuildExtensionsPath");
                    start.EnvironmentVariables.Remove("MSBuildSDKsPath");
                    start.EnvironmentVariables.Remove("MSBUILD_EXE_PATH");
                    using (var process = Process.Start(start))
                    {
                        // Reading the redirected output to the end before WaitForExit keeps the
                        // child from blocking on a full output pipe.
                        string output = process.StandardOutput.ReadToEnd();
                        process.WaitForExit();
                        Assert.True(process.ExitCode == 0, output);
                        return output;
                    }
                };
                string first = msbuild();
                Assert.Contains("is missing cache", first);
                Assert.Contains("Generated " + ws.Full("exe/myexe.makefile"), first);
                // The read tlog starts with a "^" line naming the library makefile. The write tlog
                // holds a "^" line naming the exe makefile.
                Assert.StartsWith("^" + ws.Full("lib/mylib.makefile"), ws.Read("obj/ProjGenCompile.read.1.tlog"));
                Assert.Contains("^" + ws.Full("exe/myexe.makefile"), ws.Read("obj/ProjGenCompile.write.1.tlog"));

                // A second build right after the first finds nothing out of date, so no Generated
                // line appears.
                string second = msbuild();
                Assert.DoesNotContain("Generated", second);
            }
        }
    }
}
