/*
 * Tests the GetOutOfDateProjects and UpdateProjectTLogs tasks and the ProjGenCache rules behind
 * them, all inside a fresh temporary code root. The constructor creates that folder and points
 * both RS_CODEBRANCH and the cache's code root at it. Dispose restores the variable and deletes
 * the folder. Write back-dates every file it creates, and SaveCache stores a cache as the program
 * would. A test can then make a makefile stale by moving one file's write time forward or by
 * leaving an output unwritten.
 */
using System;
using System.IO;
using System.Linq;
using BuildTasks;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;
using Xunit;

namespace Tests.BuildTasks
{
    /// <summary>
    /// The two MSBuild tasks and the cache rules they rest on. ProjGenCache keeps its code root in
    /// static fields, so these run one at a time.
    /// </summary>
    [Collection("ProjGenCache")]
    public class TaskTests : IDisposable
    {
        private readonly string root;
        /// <summary>
        /// Kept so Dispose can put back the caller's value; a null here makes Dispose remove the
        /// variable again.
        /// </summary>
        private readonly string codeBranch = Environment.GetEnvironmentVariable("RS_CODEBRANCH");

        public TaskTests()
        {
            // The "N" format gives 32 hex digits with no hyphens, so each test gets its own folder
            // and tests never see each other's caches.
            root = Path.Combine(Path.GetTempPath(), "pgtasks_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(root);
            // The tasks' host sets the code branch before the cache's static constructor reads it.
            Environment.SetEnvironmentVariable("RS_CODEBRANCH", root);
            ProjGenCache.SetCodeRoot(root);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("RS_CODEBRANCH", codeBranch);
            Directory.Delete(root, true);
        }

        /// <summary>
        /// Files default to one minute old, so a cache saved afterwards is newer than them; a test
        /// makes one newer by moving its time an hour ahead.
        /// </summary>
        private string Write(string relative, string text = "x", int ageSeconds = 60)
        {
            string path = Path.Combine(root, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            File.SetLastWriteTime(path, DateTime.Now.AddSeconds(-ageSeconds));
            return path;
        }

        /// <summary>
        /// A cache as the program saves it after generating the makefile's outputs.
        /// </summary>
        private void SaveCache(string makefile, string output, string dependency = null, string input = null)
        {
            var cache = ProjGenCache.LoadCache(makefile, false);
            // Both projgen inputs are two minutes old, older than any makefile; projgen.config is
            // the entry that follows each makefile in the read tlog checked below.
            cache.UpdateProjgen(Write("projgen.config", "suite.build", 120), Write("suite.build", "", 120));
            cache.AddOutput(output);
            if (dependency != null)
            {
                cache.AddDependency(dependency);
            }
            if (input != null)
            {
                cache.AddInput(input);
            }
            ProjGenCache.SaveCache(makefile, cache);
        }

        /// <summary>
        /// Five makefiles: one with no cache, one whose recorded output was never written, one
        /// whose dependency became newer than its cache, and two up to date. Only the last two may
        /// reach the tlogs.
        /// </summary>
        [Fact]
        public void GetOutOfDateProjectsListsStaleMakefilesAndRewritesTheTLogsOfTheRest()
        {
            string noCache = Write(@"a/nocache.makefile");
            string missingOutput = Write(@"b/missing.makefile");
            // The output path is recorded but never written, so this makefile is stale for a
            // missing output.
            SaveCache(missingOutput, Path.Combine(root, "b/missing_2019.vcxproj"));
            string newerDependency = Write(@"c/dep.makefile");
            string include = Write(@"c/common.inc");
            SaveCache(newerDependency, Write("c/dep_2019.vcxproj"), include);
            // Moved forward only after SaveCache, so the dependency, not the cache, is the newer
            // file.
            File.SetLastWriteTime(include, DateTime.Now.AddHours(1));
            string upToDate1 = Write(@"d/ok.makefile");
            SaveCache(upToDate1, Write("d/ok_2019.vcxproj"));
            string upToDate2 = Write(@"e/ok2.makefile");
            SaveCache(upToDate2, Write("e/ok2_2019.vcxproj"));

            string readTLog = Path.Combine(root, "obj/ProjGenCompile.read.1.tlog");
            var task = new GetOutOfDateProjects
            {
                BuildEngine = new BuildEngine(),
                CodeBranch = root,
                SlnDir = root,
                TLogFileRead = readTLog,
                Projects = new[] { noCache, missingOutput, newerDependency, upToDate1, upToDate2 }.Select(p => (ITaskItem)new TaskItem(p)).ToArray(),
            };
            Assert.True(task.Execute());

            // Stale makefiles come back in the order they were given, each carrying its own path
            // as MakefilePath metadata.
            Assert.Equal(new[] { noCache, missingOutput, newerDependency }, task.OutOfDateSources.Select(i => i.GetMetadata("MakefilePath")));
            string read = File.ReadAllText(readTLog);
            Assert.Contains("^" + upToDate1, read);
            Assert.Contains("^" + upToDate2, read);
            Assert.DoesNotContain(noCache, read);
            // The write tlog is not passed to the task; it is expected beside the read tlog, with
            // write in place of read.
            string write = File.ReadAllText(Path.Combine(root, "obj/ProjGenCompile.write.1.tlog"));
            Assert.Contains("^" + upToDate1, write);
            Assert.Contains("^" + upToDate2, write);
        }

        [Fact]
        public void UpdateProjectTLogsWritesEveryMakefileOfItsOutputs()
        {
            string first = Write(@"a/first.makefile");
            string firstInc = Write(@"a/first.inc");
            string psc = Write(@"a/types.psc");
            SaveCache(first, Write("a/first_2019.vcxproj"), firstInc, psc);
            string second = Write(@"b/second.makefile");
            SaveCache(second, Write("b/second_2019.vcxproj"));
            string customBuild = Path.Combine(root, "obj/CustomBuild.read.1.tlog");
            // An existing custom-build tlog holding an upper-cased .psc path under the project
            // directory; the task is expected to report this file as an old parser file.
            Write("obj/CustomBuild.read.1.tlog", "^" + Path.Combine(root, "a/OLD.PSC").ToUpper() + "\r\nparser\r\n");

            var firstItem = new TaskItem(first);
            firstItem.SetMetadata("MakefilePath", first);
            firstItem.SetMetadata("Outputs", "out1.vcxproj;out2.vcxproj.filters");
            var secondItem = new TaskItem(second);
            secondItem.SetMetadata("MakefilePath", second);
            var task = new UpdateProjectTLogs
            {
                BuildEngine = new BuildEngine(),
                CodeBranch = root,
                ProjectDirectory = Path.Combine(root, "a"),
                TLogFileRead = Path.Combine(root, "obj/ProjGenCompile.read.1.tlog"),
                TLogFileWrite = Path.Combine(root, "obj/ProjGenCompile.write.1.tlog"),
                CustomBuild = customBuild,
                Outputs = new ITaskItem[] { firstItem, secondItem },
            };
            Assert.True(task.Execute());

            var read = File.ReadAllLines(task.TLogFileRead);
            // The .psc input is missing here: parser files go to the custom-build tlog instead,
            // while the dependency follows projgen.config.
            Assert.Equal(new[] { "^" + first, Path.Combine(root, "projgen.config"), firstInc, "^" + second, Path.Combine(root, "projgen.config") }, read);
            var write = File.ReadAllLines(task.TLogFileWrite);
            // With no Outputs metadata, the second makefile's write entry is its own cache file.
            Assert.Equal(new[] { "^" + first, "out1.vcxproj", "out2.vcxproj.filters", "^" + second, ProjGenCache.GetCacheName(second) }, write);
            Assert.StartsWith("^" + psc.ToUpper() + "\r\n", File.ReadAllText(customBuild));
            Assert.Equal(new[] { psc }, task.NewParserFiles);
            // Old parser files are given by file name only, in the case read from the tlog.
            Assert.Equal(new[] { "OLD.PSC" }, task.OldParserFiles);
        }

        [Fact]
        public void CheckOutOfDateTakesForceThenMissingOutputsThenNewerFiles()
        {
            string makefile = Write(@"a/order.makefile");
            SaveCache(makefile, Path.Combine(root, "a/gone.vcxproj"));
            // projgen.config is made newer from the start, so the first two checks show their
            // reasons winning before the newer-file check.
            File.SetLastWriteTime(Path.Combine(root, "projgen.config"), DateTime.Now.AddHours(1));

            var forced = ProjGenCache.LoadCache(makefile, true);
            Assert.True(forced.CheckOutOfDate());
            // outOfDate is set only by the newer-file check; force and a missing output return
            // true but leave it false.
            Assert.False(forced.outOfDate);

            var missing = ProjGenCache.LoadCache(makefile, false);
            Assert.True(missing.CheckOutOfDate());
            Assert.False(missing.outOfDate);

            Write("a/gone.vcxproj");
            var newer = ProjGenCache.LoadCache(makefile, false);
            Assert.True(newer.CheckOutOfDate());
            Assert.True(newer.outOfDate);

            // With projgen.config back to an hour old and the output now present, none of the
            // three reasons applies.
            File.SetLastWriteTime(Path.Combine(root, "projgen.config"), DateTime.Now.AddHours(-1));
            Assert.False(ProjGenCache.LoadCache(makefile, false).CheckOutOfDate());
        }

        [Fact]
        public void CacheBelowTheCompatibleVersionIsDiscarded()
        {
            string makefile = Write(@"a/old.makefile");
            SaveCache(makefile, Write("a/old_2019.vcxproj"));
            string cacheName = ProjGenCache.GetCacheName(makefile);
            // Lowers the saved version from 1 to 0. This relies on the saved cache holding that
            // exact element text.
            File.WriteAllText(cacheName, File.ReadAllText(cacheName).Replace("<version>1</version>", "<version>0</version>"));

            var cache = ProjGenCache.LoadCache(makefile, false);
            // A cache below the compatible version loads as empty, the same as having no cache at
            // all.
            Assert.Null(cache.buildFile);
            Assert.Empty(cache.outputs);
        }

        [Fact]
        public void CacheNameIsThePathUnderTheCodeRootFlattened()
        {
            // root/lib/sub/mylib.makefile becomes lib_sub_mylib.makefile.cache: separators turn
            // into underscores, and the file sits under root/objects/cache.
            Assert.Equal(Path.Combine(root, "objects", "cache", "lib_sub_mylib.makefile.cache"),
                ProjGenCache.GetCacheName(Path.Combine(root, "lib", "sub", "mylib.makefile")));
        }
    }
}
