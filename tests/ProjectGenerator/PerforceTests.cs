/*
 * Checks how a generation run opens its output files on a version-control server whose whole state
 * is the server.xml file under ws.Server. Most tests start from SubmitLibrary, which leaves one
 * changed, one unchanged and several not-yet-generated outputs, all read-only. Opened reads the
 * Open elements back after a run. Other tests write server.xml by hand to seed pending changes or
 * head revisions, or drop P4ROOT so no server is reached.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Tests.ProjectGenerator
{
    /// <summary>
    /// The generated files are opened in the Perforce replacement.
    /// </summary>
    public class PerforceTests
    {
        /// <summary>
        /// Opened files of the server's state: depot path to "action change".
        /// </summary>
        private static System.Collections.Generic.Dictionary<string, string> Opened(Workspace ws)
        {
            // Builds one entry per Open element, keyed by its depot attribute, so a depot path
            // listed twice makes ToDictionary throw. The value joins action and change, so action
            // Edit in change 0 reads "Edit 0".
            return XDocument.Load(Path.Combine(ws.Server, "server.xml")).Root.Elements("Open")
                .ToDictionary(e => (string)e.Attribute("depot"), e => (string)e.Attribute("action") + " " + (string)e.Attribute("change"));
        }

        /// <summary>
        /// The sample generated once, with the library's outputs then submitted (the project file
        /// with older content) and the rest of the server's state forgotten.
        /// </summary>
        private static void SubmitLibrary(Workspace ws)
        {
            Samples.Write(ws, Samples.Suite("VS2019"));
            // Only the library makefile is built here, so the executable's outputs do not exist
            // yet and count as new on the next run.
            Assert.Equal(0, ws.Run("suite.build", "lib/mylib.makefile").ExitCode);
            // Dropping the state forgets whatever this first run recorded, so the server holds
            // only the submits below.
            File.Delete(Path.Combine(ws.Server, "server.xml"));
            ws.Submit("lib/mylib_2019.vcxproj.filters");
            ws.Submit("lib/mylib.makefile");
            // Bare content differs from what generation writes, so the next run finds the project
            // file changed. The filters file keeps its generated content and counts as unchanged.
            ws.Write("lib/mylib_2019.vcxproj", "<Project />");
            ws.Submit("lib/mylib_2019.vcxproj");
            foreach (string file in new[] { "lib/mylib_2019.vcxproj", "lib/mylib_2019.vcxproj.filters", "lib/mylib.makefile" })
            {
                // Read-only files match a synced, unopened workspace; the first test checks that
                // the reverted filters file keeps this attribute.
                File.SetAttributes(ws.Full(file), FileAttributes.ReadOnly);
            }
        }

        [Fact]
        public void NewFilesAreAddedChangedOnesEditedAndUnchangedOnesReverted()
        {
            using (var ws = new Workspace())
            {
                SubmitLibrary(ws);
                var run = ws.Run("suite.build", "lib/mylib.makefile", "exe/myexe.makefile");
                Assert.True(run.ExitCode == 0, run.ToString());
                // The three files submitted in SubmitLibrary are found on their head revision.
                Assert.Contains("3 files on head.", run.Output);

                var opened = Opened(ws);
                // With no changelist option, files are opened in change 0.
                Assert.Equal("Edit 0", opened["//depot/lib/mylib_2019.vcxproj"]);
                Assert.Equal("Add 0", opened["//depot/exe/myexe_2019.vcxproj"]);
                Assert.Equal("Add 0", opened["//depot/exe/myexe_2019.vcxproj.filters"]);
                // The unchanged filters file is reverted, so it is not open afterwards.
                Assert.False(opened.ContainsKey("//depot/lib/mylib_2019.vcxproj.filters"));
                Assert.True(File.GetAttributes(ws.Full("lib/mylib_2019.vcxproj.filters")).HasFlag(FileAttributes.ReadOnly));
                Assert.Contains("<ProjectName>mylib</ProjectName>", ws.Read("lib/mylib_2019.vcxproj"));
            }
        }

        [Fact]
        public void OptionsChangeTheCommandsNotTheFilesOpened()
        {
            using (var ws = new Workspace())
            {
                SubmitLibrary(ws);
                // With unchanged files not reverted, the filters file stays open for edit even
                // though its content matches.
                var run = ws.Run("-scm_disable_batch", "-norevertunchanged", "suite.build", "lib/mylib.makefile");
                Assert.True(run.ExitCode == 0, run.ToString());
                Assert.Equal("Edit 0", Opened(ws)["//depot/lib/mylib_2019.vcxproj.filters"]);

                // Resets the state and the project file for a second run with a changed project
                // file. Clearing read-only first lets the write succeed whatever the first run
                // left.
                File.Delete(Path.Combine(ws.Server, "server.xml"));
                File.SetAttributes(ws.Full("lib/mylib_2019.vcxproj"), FileAttributes.Normal);
                ws.Write("lib/mylib_2019.vcxproj", "<Project />");
                // With pre-edit and batching off, the changed project file is still opened for
                // edit and the unchanged filters file is reverted.
                run = ws.Run("-scm_disable_preedit", "-scm_disable_batch", "suite.build", "lib/mylib.makefile");
                Assert.True(run.ExitCode == 0, run.ToString());
                Assert.Equal("Edit 0", Opened(ws)["//depot/lib/mylib_2019.vcxproj"]);
                Assert.False(Opened(ws).ContainsKey("//depot/lib/mylib_2019.vcxproj.filters"));
            }
        }

        [Fact]
        public void FilesGoIntoTheChosenChangelist()
        {
            using (var ws = new Workspace())
            {
                SubmitLibrary(ws);
                // -changelist creates a pending change; on this fresh server it gets number 1.
                var created = ws.Run("-changelist", "suite.build", "lib/mylib.makefile");
                Assert.True(created.ExitCode == 0, created.ToString());
                Assert.Contains("a changelist has been created: 1", created.Output);
                Assert.Equal("Edit 1", Opened(ws)["//depot/lib/mylib_2019.vcxproj"]);

                // The second run finds pending change 1 and reuses it.
                var found = ws.Run("-changelist", "suite.build", "exe/myexe.makefile");
                Assert.Contains("Changelist 1 will be used.", found.Output);
                Assert.Equal("Add 1", Opened(ws)["//depot/exe/myexe_2019.vcxproj"]);

                string state = File.ReadAllText(Path.Combine(ws.Server, "server.xml"));
                // Seeds pending change 7 by inserting a Change element just before the closing
                // Server tag.
                File.WriteAllText(Path.Combine(ws.Server, "server.xml"), state.Replace("</Server>", "<Change number=\"7\" user=\"tester\" client=\"tester_ws\" desc=\"mine\" status=\"Pending\" /></Server>"));
                var numbered = ws.Run("-changelist_num", "7", "suite.build", "lib/mylib.makefile");
                Assert.True(numbered.ExitCode == 0, numbered.ToString());
                Assert.Equal("Edit 7", Opened(ws)["//depot/lib/mylib_2019.vcxproj"]);

                // changelist_num set in the run's environment acts like the option and moves the
                // file back to change 1.
                ws.Environment["changelist_num"] = "1";
                ws.Run("suite.build", "lib/mylib.makefile");
                Assert.Equal("Edit 1", Opened(ws)["//depot/lib/mylib_2019.vcxproj"]);
            }
        }

        [Fact]
        public void FastBuildPutsFilesInTheChangelistOfTheirMakefile()
        {
            using (var ws = new Workspace())
            {
                FastBuildTests.WriteTree(ws);
                ws.Submit("lib/mylib.makefile");
                foreach (string file in Directory.GetFiles(ws.Root, "*", SearchOption.AllDirectories))
                {
                    File.SetAttributes(file, FileAttributes.ReadOnly);
                }
                File.SetAttributes(ws.Full("lib/mylib.makefile"), FileAttributes.Normal);
                // The library makefile is open in pending change 5 and nextChange is 6. So the
                // library's project joins change 5, and the executable's, whose makefile is not
                // open, goes into a new change 6.
                File.WriteAllText(Path.Combine(ws.Server, "server.xml"), "<Server nextChange=\"6\">" +
                    "<Open depot=\"//depot/lib/mylib.makefile\" client=\"tester_ws\" user=\"tester\" action=\"Edit\" change=\"5\" />" +
                    "<Change number=\"5\" user=\"tester\" client=\"tester_ws\" desc=\"my work\" status=\"Pending\" /></Server>");

                var run = ws.Run("-fastbuild", "-changelist");
                Assert.True(run.ExitCode == 0, run.ToString());
                var opened = Opened(ws);
                Assert.Equal("Add 5", opened["//depot/lib/mylib_2019.vcxproj"]);
                Assert.Equal("Add 6", opened["//depot/exe/myexe_2019.vcxproj"]);
            }
        }

        [Fact]
        public void HeadRevisionsAreCheckedAndAMissingServerFailsTheRun()
        {
            using (var ws = new Workspace())
            {
                SubmitLibrary(ws);
                // The client has revision 1 of the makefile while head is 2, so the run reports it
                // as behind.
                File.WriteAllText(Path.Combine(ws.Server, "server.xml"), "<Server><File depot=\"//depot/lib/mylib.makefile\" headRev=\"2\" headAction=\"Edit\" />" +
                    "<Have client=\"tester_ws\" depot=\"//depot/lib/mylib.makefile\" rev=\"1\" /></Server>");
                var behind = ws.Run("suite.build", "lib/mylib.makefile");
                Assert.Contains("File " + ws.Full("lib/mylib.makefile") + " is not on head revision have# 1 head# 2", behind.Output);

                // Without P4ROOT no server is reached, and the run exits with 1.
                ws.Environment.Remove("P4ROOT");
                var noServer = ws.Run("suite.build", "lib/mylib.makefile");
                Assert.Equal(1, noServer.ExitCode);
                Assert.Contains("Connect to server failed", noServer.Output);
            }
        }
    }
}
