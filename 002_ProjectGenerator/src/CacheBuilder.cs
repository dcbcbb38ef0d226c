/*
 * Finds solution definitions (.slndef) and project makefiles, resolves the nearest projgen.config
 * above each one to a build file, and regenerates a file's outputs only when its cache says it is
 * out of date. Scanning happens on the calling thread, while checks and exports are queued on a
 * Tasker as long-running tasks. A solution's export task is made to depend on the check tasks of
 * the projects it uses, and a project whose dependent libraries are still loading is re-issued as
 * a task that waits for them. The projgen lookups, queued-project set, per-project status map and
 * error lists are shared between tasks and guarded by locks. A caller runs FindSln or
 * CheckForMakefileChanges, each of which calls the tasker's WaitAll before returning, and then
 * calls ReportErrors to log and test what was collected.
 */
using RSG.Base.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ProjectGenerator.Utils;
using System.Reflection;
using RSG.Base.Logging.Universal;
using System.Diagnostics.CodeAnalysis;

namespace ProjectGenerator
{
    class CacheBuilder
    {
        /// <summary>
        /// The three paths needed to process one file: the projgen.config found at or above it, the
        /// build file that config names, and the solution or project file itself.
        /// </summary>
        private class FoundFileInfo
        {
            public string projgen;
            public string buildFile;
            public string fileName;
        }

        /// <summary>
        /// Load state of one project makefile, held in projectStatus by path. Solution scans set an
        /// entry to Loading, ExportProjectMakefile sets ReIssue when the project must wait for
        /// libraries, and OnComplete callbacks or the re-issue task set Loaded. loaderTask is the
        /// task whose completion finishes the load, or null when there is nothing to wait on.
        /// </summary>
        private class ProjectStatus
        {
            public enum Status { None, Loading, ReIssue, Loaded, Failed };

            public Task loaderTask;
            public Status status;
        }

        private static readonly string LOG_CTX = "FastBuild";

        /// <summary>
        /// The public FindSln passes BuildSln only. CheckForMakefileChanges passes both flags for a
        /// directory, so standalone .makefile files under it are regenerated as well.
        /// </summary>
        [Flags]
        private enum BuildType
        {
            BuildMakefiles = 0x01,
            BuildSln = 0x02
        }

        private IUniversalLog log;
        /// <summary>
        /// Passed to ProjGenCache.LoadCache for every file checked. A clean run turns it on too, so
        /// clean and forced runs go through the same dirty path into ExportMakefile.
        /// </summary>
        private bool forceDirty;
        private bool verify;
        private bool jsonDebug;
        private string mangle;
        private bool clean;

        /// <summary>
        /// Counters are bumped with Interlocked from concurrent tasks and only read by FindSln
        /// after WaitAll.
        /// </summary>
        private int checkedSln = 0;
        private int checkedMakefiles = 0;
        /// <summary>
        /// Generated files grouped by the writable file they came from. In clean mode, the deleted
        /// cache files are collected here instead, and FindSln empties the list after counting
        /// them.
        /// </summary>
        public List<ExportedInfo> exportedFiles = new List<ExportedInfo>();

        /// <summary>
        /// Every dependency, build file and projgen path of each exported makefile, appended under
        /// a lock. The same path can appear many times.
        /// </summary>
        public List<string> importedFiles = new List<string>();

        private int builtSln = 0;
        private int builtMakefiles = 0;

        /// <summary>
        /// Maps a projgen.config path to its build file path, compared without case, so each config
        /// is read once. A config with no usable line is never stored, so it is read again on every
        /// lookup.
        /// </summary>
        private Dictionary<string, string> projgens = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Names already queued for checking. Both used-project paths from solutions and standalone
        /// makefile paths go into this set, so a project reached from several solutions, or also
        /// found by a directory scan, is queued once.
        /// </summary>
        private HashSet<string> addedProjects = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private List<string> missingProjgen = new List<string>();
        private List<string> missingProjects = new List<string>();
        private List<string> missingBuildFiles = new List<string>();
        private List<string> failedMakefiles = new List<string>();
        /// <summary>
        /// Maps a referencing makefile to the files its loader could not find. It is filled under a
        /// lock by concurrent LoadMakefile calls.
        /// </summary>
        private Dictionary<string, List<string>> missingFiles = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Exceptions caught while exporting dirty projects. ReportErrors logs them along with
        /// their message.
        /// </summary>
        private List<ExceptionInfo> exceptions = new List<ExceptionInfo>();

        /// <summary>
        /// Keyed by makefile path with PathComparer.IgnoreCase, so the same file spelled
        /// differently by a solution and by a scan maps to one entry.
        /// </summary>
        private Dictionary<string, ProjectStatus> projectStatus = new Dictionary<string, ProjectStatus>(PathComparer.IgnoreCase);

        public CacheBuilder(IUniversalLog inLog, bool forceBuild, bool _verify, bool _jsonDebug, string _mangle, bool _clean)
        {
            log = inLog;
            // Cleaning implies forcing, because the clean branch in ExportMakefile is reached only
            // for dirty caches.
            forceDirty = forceBuild || _clean;
            verify = _verify;
            jsonDebug = _jsonDebug;
            mangle = _mangle;
            clean = _clean;
        }

        // Once complete will return true if there were errors
        public bool ReportErrors()
        {
            // Each non-empty collection sets the result to true and logs its entries. Only missing
            // files are deduplicated at print time, so the other lists may print repeats.
            bool errored = false;

            if (missingFiles.Count > 0)
            {
                errored = true;
                foreach (var missing in missingFiles)
                {
                    log.ErrorCtx(LOG_CTX, "Makefile " + missing.Key + " references these missing/badly referenced files");
                    foreach (var f in missing.Value.Distinct())
                    {
                        log.ErrorCtx(LOG_CTX, "\t" + f);
                    }
                }
            }

            if (missingProjgen.Count > 0)
            {
                errored = true;
                foreach (string fileName in missingProjgen)
                {
                    log.ErrorCtx(LOG_CTX, "No projgen.config found for {0}", fileName);
                }
            }

            if (missingBuildFiles.Count > 0)
            {
                errored = true;
                foreach (string projgen in missingBuildFiles)
                {
                    log.ErrorCtx(LOG_CTX, "No build file found for {0}", projgen);
                }
            }

            if (missingProjects.Count > 0)
            {
                errored = true;
                foreach (string project in missingProjects)
                {
                    log.ErrorCtx(LOG_CTX, "No makefiles for {0} found", project);
                }
            }

            if (failedMakefiles.Count > 0)
            {
                errored = true;
                foreach (string fileName in failedMakefiles)
                {
                    log.ErrorCtx(LOG_CTX, "Failed to load {0}", fileName);
                }
            }

            if (exceptions.Count > 0)
            {
                errored = true;
                foreach (ExceptionInfo exception in exceptions)
                {
                    // The null-conditional lets an entry with no exception still be logged without
                    // throwing while its type is formatted.
                    log.ToolExceptionCtx(LOG_CTX, exception.exception, "Exception {0}: {1}", exception.exception?.GetType(), exception.message);
                }
            }

            return errored;
        }

        /// <summary>
        /// Scans path for .slndef files only, while respecting prune markers. The console title is
        /// read before the tasks run and written back after WaitAll, so a change made by the tasks
        /// does not outlast the run.
        /// </summary>
        public void FindSln(string path)
        {
            Tasker tasker = new Tasker(log);

            String consoleTitle = Console.Title;

            log.MessageCtx(LOG_CTX, "Finding solutions");

            FindSln(path, tasker, BuildType.BuildSln, false);

            tasker.WaitAll();
            Console.Title = consoleTitle;

            log.MessageCtx(LOG_CTX, "Checked {0} slndef{1} and {2} makefile{3}", checkedSln, checkedSln == 1 ? "" : "s", checkedMakefiles, checkedMakefiles == 1 ? "" : "s");
            // In clean mode, every ExportedInfo holds only deleted cache files. For example,
            // entries with 3 and 2 files log 5 files deleted, and the list is then replaced so
            // callers see no exports.
            if (clean)
            {
                int fileCount = 0;
                foreach (var e in exportedFiles)
                {
                    fileCount += e.files.Count;
                }
                exportedFiles = new List<ExportedInfo>();
                log.MessageCtx(LOG_CTX, "Cleaned {0} slndef{1} and {2} makefile{3}, {4} files deleted", builtSln, builtSln == 1 ? "" : "s", builtMakefiles, builtMakefiles == 1 ? "" : "s", fileCount);
            }
            else
            {
                log.MessageCtx(LOG_CTX, "Built {0} slndef{1} and {2} makefile{3}", builtSln, builtSln == 1 ? "" : "s", builtMakefiles, builtMakefiles == 1 ? "" : "s");
            }
        }

        /// <summary>
        /// Each entry that is a file goes straight to ProcessMakefile with ignorePrune true, so a
        /// named file is built even under a projgen.prune. A directory is scanned for both kinds of
        /// file, and prune markers are honoured there.
        /// </summary>
        public void CheckForMakefileChanges(IList<string> makefiles)
        {
            Tasker tasker = new Tasker(log);
            String consoleTitle = Console.Title;

            foreach (var file in makefiles)
            {
                if (File.Exists(file))
                {
                    ProcessMakefile(file, tasker, true);
                }
                else if (Directory.Exists(file))
                {
                    FindSln(file, tasker, BuildType.BuildMakefiles | BuildType.BuildSln, false);
                }
                else
                {
                    // A missing path is only logged and is not added to any error list, so
                    // ReportErrors does not count it.
                    log.Error("Makefile " + file + " does not exist");
                }
            }

            tasker.WaitAll();
            Console.Title = consoleTitle;
        }

        /// <summary>
        /// Resolves the projgen and build file for one named file. A missing config or build file
        /// is recorded in the matching list and the file is skipped.
        /// </summary>
        private void ProcessMakefile(string fileName, Tasker tasker, bool ignorePrune)
        {
            var projgen = FindProjgen(fileName);
            string buildFile = null;

            if (string.IsNullOrEmpty(projgen))
            {
                missingProjgen.Add(fileName);
                return; // Can't continue without a projgen file
            }

            buildFile = LoadProjGen(projgen);
            // LoadProjGen returns null when the config has no usable line, and the build file it
            // names must also exist on disk.
            if (string.IsNullOrEmpty(buildFile) || !File.Exists(buildFile))
            {
                missingBuildFiles.Add(projgen);
                return; // Can't continue without a build file
            }

            var fileInfo = new FoundFileInfo { 
                projgen = projgen,
                buildFile = buildFile,
                fileName = fileName
            };

            ProcessMakefile(fileInfo, tasker, ignorePrune);
        }

        /// <summary>
        /// The extension test ignores case, so .SLNDEF is handled as a solution. Every other
        /// extension is treated as a project makefile.
        /// </summary>
        private void ProcessMakefile(FoundFileInfo fileInfo, Tasker tasker, bool ignorePrune)
        {
            if (String.Compare(Path.GetExtension(fileInfo.fileName), ".slndef", true) == 0)
            {
                HandleSln(fileInfo, tasker, ignorePrune);
            }
            else
            {
                HandleProject(fileInfo, tasker, ignorePrune);
            }
        }

        /// <summary>
        /// When the cache is dirty, the solution makefile is loaded on this thread and an unstarted
        /// export task is built. Each used project is then queued for checking, at most once across
        /// all solutions. Finally the export task is handed to the tasker with the list of project
        /// tasks it must wait for, so the solution is written after the projects it uses have been
        /// checked.
        /// </summary>
        private void HandleSln(FoundFileInfo fileInfo, Tasker tasker, bool ignorePrune)
        {
            List<Task> projectTasks;
            try
            {
                Task exportTask = null;

                log.DebugCtx(LOG_CTX, "Check {0}", fileInfo.fileName);
                Interlocked.Increment(ref checkedSln);
                var cache = LoadCache(fileInfo);
                if (cache.dirty)
                {
                    cache.Reset(); // We want to keep the builds capability of being based on file dates inc imports
                    Interlocked.Increment(ref builtSln);
                    // ExportSolutionMakefile loads the makefile right away, which clears and
                    // refills cache.uses after the Reset. A clean cache keeps the uses it was
                    // loaded with.
                    exportTask = ExportSolutionMakefile(cache);
                }

                // Collect these tasks together so we can make the export task dependent on them if required
                projectTasks = new List<Task>();

                // Every used project gets a status entry before any task is queued. OnComplete and
                // other solutions' tasks index projectStatus by these names and would throw on a
                // missing key.
                foreach (var use in cache.uses)
                {
                    lock (projectStatus)
                    {
                        if (!projectStatus.ContainsKey(use.name))
                        {
                            projectStatus[use.name] = new ProjectStatus();
                        }
                    }
                }

                foreach (var use in cache.uses)
                {
                    // Runs when a project's check task finishes. It removes the task from this
                    // solution's wait list, and moves the status from Loading to Loaded. A ReIssue
                    // status is left for the re-issue task to clear.
                    BuildTask.OnCompelteDelegate OnComplete = t =>
                    {
                        lock (projectTasks)
                        {
                            projectTasks.Remove(t.task);
                        }
                        lock (projectStatus)
                        {
                            var status = projectStatus[use.name];
                            if (status.status == ProjectStatus.Status.Loading)
                            {
                                status.loaderTask = null;
                                status.status = ProjectStatus.Status.Loaded;
                            }
                        }
                    };

                    // Under the addedProjects lock, the first solution to see a project queues it.
                    // Later solutions look up the existing task, so they still wait on it and
                    // attach their own completion callback.
                    bool doingProject = false;
                    lock (addedProjects)
                    {
                        if (!addedProjects.Contains(use.name))
                        {
                            addedProjects.Add(use.name);
                            doingProject = true;
                        }
                        else
                        {
                            tasker.FindTask(use.name, (BuildTask task) =>
                            {
                                lock (projectTasks)
                                {
                                    projectTasks.Add(task.task);
                                    task.OnComplete += OnComplete;
                                }
                            });
                        }
                    }

                    if (doingProject)
                    {
                        // Each task names its thread, and a thread is named only once, so every
                        // task here runs on a thread of its own (LongRunning).
                        var task = new Task(() =>
                        {
                            Thread.CurrentThread.Name = "CheckProjectMakefile " + use.name;
                            log.DebugCtx(LOG_CTX, "Check {0}", use.name);
                            
                            // The returned BuildTask is non-null only when the project was
                            // re-issued to wait for libraries. That task must then also finish
                            // before the solution is exported.
                            var dependTask = CheckProjectMakefile(use.name, tasker, ignorePrune);

                            // Make the solution depend on the project if required
                            if (dependTask != null)
                            {
                                // The solution's own queued task is found by its file name, and
                                // the re-issued project task is added to its dependencies under
                                // that task's lock.
                                tasker.FindTask(fileInfo.fileName, (BuildTask slnTask) =>
                                {
                                    lock (slnTask.dependencies)
                                    {
                                        slnTask.dependencies.Add(dependTask);
                                    }
                                });
                            }
                        }, TaskCreationOptions.LongRunning);

                        // The task is recorded before it is handed to the tasker, so the export
                        // task's wait list includes it and OnComplete can later remove it.
                        lock (projectTasks)
                        {
                            projectTasks.Add(task);
                        }

                        // Storing the loader task with a Loading status lets ExportProjectMakefile
                        // in other projects find this task and wait on it.
                        lock (projectStatus)
                        {
                            var status = projectStatus[use.name];
                            status.loaderTask = task;
                            status.status = ProjectStatus.Status.Loading;
                        }

                        tasker.AddTask(task, use.name, OnComplete);
                    }
                }

                // Only a dirty solution queues an export. The lock keeps completions from removing
                // entries while the list is passed in as its dependencies.
                if (exportTask != null)
                {
                    lock (projectTasks)
                    {
                        log.DebugCtx(LOG_CTX, "Add {0} with {1} dependents", fileInfo.fileName, projectTasks.Count);
                        tasker.AddTask(exportTask, fileInfo.fileName, projectTasks);
                    }
                }

            }
            catch (Exception e)
            {
                // A failure here is logged only and is not added to exceptions, so ReportErrors
                // does not count it.
                log.ToolExceptionCtx(LOG_CTX, e, "Task failed");
            }
        }

        /// <summary>
        /// Queues one check task per makefile path. Because the set is shared with solution uses, a
        /// makefile already queued by a solution is not queued again.
        /// </summary>
        private void HandleProject(FoundFileInfo fileInfo, Tasker tasker, bool ignorePrune)
        {
            try
            {
                bool doingSln = false;
                lock (addedProjects)
                {
                    if (!addedProjects.Contains(fileInfo.fileName))
                    {
                        addedProjects.Add(fileInfo.fileName);
                        doingSln = true;
                    }
                }

                if (doingSln)
                {
                    var checkTask = new Task(() =>
                    {
                        Thread.CurrentThread.Name = "HandleProject " + fileInfo.fileName;
                        log.DebugCtx(LOG_CTX, "Check {0}", fileInfo.fileName);
                        
                        CheckProjectMakefile(fileInfo, tasker, ignorePrune);
                    }, TaskCreationOptions.LongRunning);

                    tasker.AddTask(checkTask, fileInfo.fileName); // We don't need to do anything after this one so just run it
                }
            }
            catch (Exception e)
            {
                log.ToolExceptionCtx(LOG_CTX, e, "Task failed");
            }
        }

        /// <summary>
        /// Walks the tree depth first, recursing into subdirectories before handling this
        /// directory's own files. A hidden or system directory, or one holding a projgen.prune file
        /// directly, is skipped together with its whole subtree.
        /// </summary>
        private void FindSln(string path, Tasker tasker, BuildType types, bool ignorePrune)
        {
            bool hidden = (File.GetAttributes(path) & (FileAttributes.System | FileAttributes.Hidden)) != 0;
            bool pruned = IsThisDirPruned(path); // FindProjgen looks at the parents too which we don't want

            if (hidden || pruned)
            {
                if (pruned)
                {
                    log.MessageCtx(LOG_CTX, "Pruned {0}", path);
                }
                return;
            }

            foreach (var dir in Directory.EnumerateDirectories(path))
            {
                FindSln(dir, tasker, types, ignorePrune);
            }

            // Process any slndef or .makefile files we find.
            string projgen = null;
            string buildFile = null;
            bool lookedForProjgen = false;
            bool foundProjgen = false;

            // All files in one directory share the same projgen, so the lookup runs once and its
            // result is kept in the captured locals. When no config exists, only the first file
            // asked about is added to missingProjgen. For example, a directory holding a.slndef
            // and b.makefile with no config reports a.slndef only.
            bool CheckProjgen(string fileName)
            {
                if (lookedForProjgen)
                {
                    return foundProjgen;
                }
                lookedForProjgen = true;

                projgen = FindProjgen(path);
                if (!string.IsNullOrEmpty(projgen))
                {
                    buildFile = LoadProjGen(projgen);
                    if (string.IsNullOrEmpty(buildFile) || !File.Exists(buildFile))
                    {
                        missingBuildFiles.Add(projgen);
                    }
                    else
                    {
                        foundProjgen = true;
                    }
                }
                else
                {
                    missingProjgen.Add(fileName);
                }

                return foundProjgen;
            }

            if ((types & BuildType.BuildSln) != 0)
            {
                // Each solution is handled directly on the scanning thread. HandleSln itself
                // queues the project and export tasks.
                foreach (var file in Directory.EnumerateFiles(path, "*.slndef"))
                {
                    if (CheckProjgen(file))
                    {
                        HandleSln(new FoundFileInfo { projgen = projgen, buildFile = buildFile, fileName = file }, tasker, ignorePrune);
                    }
                }
            }

            if ((types & BuildType.BuildMakefiles) != 0)
            {
                foreach (var file in Directory.EnumerateFiles(path))
                {
                    // The .makefile test ignores case.
                    if (String.Compare(Path.GetExtension(file), ".makefile", true) == 0)
                    {
                        // A Loading entry with no loader task is created unless a solution already
                        // registered this path. Waiters filter out null loader tasks, but the
                        // entry still counts as not Loaded while it is in this state.
                        lock (projectStatus)
                        {
                            if (!projectStatus.ContainsKey(file))
                            {
                                var status = new ProjectStatus();
                                status.loaderTask = null;
                                status.status = ProjectStatus.Status.Loading;
                                projectStatus[file] = status;
                            }
                        }

                        if (CheckProjgen(file))
                        {
                            HandleProject(new FoundFileInfo { projgen = projgen, buildFile = buildFile, fileName = file }, tasker, ignorePrune);
                        }                            
                    }
                }
            }
        }
  
        /// <summary>
        /// The first line that is not empty and does not start with # after trimming is the build
        /// file path. FixPath resolves it against the config's directory. For example, lines "# x",
        /// "", "  build/a.build  " yield build/a.build under that directory. The whole read happens
        /// under the lock, so concurrent lookups of different configs also wait.
        /// </summary>
        private string LoadProjGen(string projgen)
        {
            // TryGetValue overwrites this with null on a miss, so a config with no usable line
            // returns null rather than "".
            string buildDir = "";
            lock (projgens)
            {
                if (!projgens.TryGetValue(projgen, out buildDir))
                {
                    var lines = File.ReadAllLines(projgen);
                    foreach (var line in lines)
                    {
                        var trimmedLine = line.Trim();
                        if (!String.IsNullOrEmpty(trimmedLine) && !trimmedLine.StartsWith("#"))
                        {
                            buildDir = BuildTasks.ProjGenCache.FixPath(Path.GetDirectoryName(projgen), trimmedLine);
                            projgens[projgen] = buildDir;
                            break;
                        }
                    }
                }
            }
            return buildDir;
        }

        /// <summary>
        /// Starts from the file's own directory, or from the path itself when it is a directory,
        /// and climbs to the root. For example, C:\a\b\x.makefile checks C:\a\b, C:\a and then C:\.
        /// GetDirectoryName returns null above the root, which ends the search with "".
        /// </summary>
        private string FindProjgen(string path)
        {
            if (File.Exists(path))
            {
                path = Path.GetDirectoryName(path);
            }
            string projgen = Path.Combine(path, "projgen.config");
            while (!File.Exists(projgen))
            {
                path = Path.GetDirectoryName(path);
                if (path == null)
                {
                    return "";
                }
                projgen = Path.Combine(path, "projgen.config");
            }

            return BuildTasks.ProjGenCache.FixPath(projgen);
        }

        /// <summary>
        /// Uses the same climb as FindProjgen but for projgen.prune, so a marker in any ancestor
        /// directory prunes the file.
        /// </summary>
        private bool IsPruned(string path)
        {
            if (File.Exists(path))
            {
                path = Path.GetDirectoryName(path);
            }
            string prune = Path.Combine(path, "projgen.prune");
            while (!File.Exists(prune))
            {
                path = Path.GetDirectoryName(path);
                if (path == null)
                {
                    return false;
                }
                prune = Path.Combine(path, "projgen.prune");
            }

            return true;
        }

        /// <summary>
        /// Checks only the given directory (or the file's directory). The recursive scan already
        /// stopped at any pruned ancestor before reaching it.
        /// </summary>
        private bool IsThisDirPruned(string slndef)
        {
            string path;
            if (File.Exists(slndef))
            {
                path = Path.GetDirectoryName(slndef);
            }
            else
            {
                path = slndef;
            }

            return File.Exists(Path.Combine(path, "projgen.prune"));
        }

        /// <summary>
        /// Used for project names taken from a solution's uses. It resolves the projgen and build
        /// file the same way ProcessMakefile does, returns the re-issue task if there is one, and
        /// returns null on any lookup failure.
        /// </summary>
        private BuildTask CheckProjectMakefile(string fileName, Tasker tasker, bool ignorePrune)
        {
            var fileInfo = new FoundFileInfo();
            BuildTask task = null;

            // Find projgen and location/build
            fileInfo.fileName = fileName;
            fileInfo.projgen = FindProjgen(fileName);
            if (string.IsNullOrEmpty(fileInfo.projgen))
            {
                missingProjgen.Add(fileInfo.fileName);
            }
            else
            {
                fileInfo.buildFile = LoadProjGen(fileInfo.projgen);
                
                if (string.IsNullOrEmpty(fileInfo.buildFile) || !File.Exists(fileInfo.buildFile))
                {
                    missingBuildFiles.Add(fileInfo.projgen);
                }
                else
                {
                    task = CheckProjectMakefile(fileInfo, tasker, ignorePrune);
                }
            }

            return task;
        }

        /// <summary>
        /// Unless ignorePrune is set, a projgen.prune in any ancestor skips the file, and
        /// checkedMakefiles counts only unpruned files. An export failure is logged and recorded in
        /// exceptions without stopping other tasks.
        /// </summary>
        private BuildTask CheckProjectMakefile(FoundFileInfo fileInfo, Tasker tasker, bool ignorePrune)
        {            
            BuildTask dependTask = null;
            if (ignorePrune || !IsPruned(fileInfo.fileName))
            {
                var cache = LoadCache(fileInfo);

                Interlocked.Increment(ref checkedMakefiles);
                if (cache.dirty)
                {
                    cache.Reset(); // We want to keep the builds capability of being based on file dates inc imports
                    Interlocked.Increment(ref builtMakefiles);
                    log.DebugCtx(LOG_CTX, fileInfo.fileName + " is dirty");

                    try
                    {
                        dependTask = ExportProjectMakefile(cache, tasker);
                    }
                    catch (Exception e)
                    {
                        log.ErrorCtx(LOG_CTX, "Failed loading {0}", fileInfo.fileName);
                        exceptions.Add(new ExceptionInfo { exception = e, message = "Failed loading " + fileInfo.fileName });
                    }
                }
                else
                {
                    log.DebugCtx(LOG_CTX, "No changes for " + fileInfo.fileName);
                }
            }
            else
            {
                log.DebugCtx(LOG_CTX, fileInfo.fileName + " is pruned");
            }

            return dependTask;
        }

        private BuildTasks.ProjGenCache LoadCache(FoundFileInfo fileInfo)
        {
            // The cache is loaded, then given the current projgen and build file, then checked for
            // staleness. The tool's own executable is compared against the cache file last, and
            // the result is OR-ed in so it cannot be reset by CheckOutOfDate. This means
            // rebuilding the generator marks every cache out of date.
            var result = BuildTasks.ProjGenCache.LoadCache(fileInfo.fileName, forceDirty);
            result.UpdateProjgen(fileInfo.projgen, fileInfo.buildFile);
            result.CheckOutOfDate();

            // See if assembly has changed since it was built
            result.outOfDate |= File.GetLastWriteTime(Assembly.GetEntryAssembly().Location) > File.GetLastWriteTime(result.cacheFilename.name);

            return result;
        }

        private ProjectGeneratorHelper LoadMakefile(BuildTasks.ProjGenCache cache)
        {
            // The build file is passed ahead of the makefile. Dependencies and uses are cleared
            // because they are rebuilt from what this load finds.
            var files = new List<string>(2) { cache.buildFile.name, cache.makefile.name };
            cache.dependencies.Clear();
            cache.uses.Clear();

            var projGen = new ProjectGeneratorHelper(log, verify, jsonDebug, mangle, files);
            string startDir = Directory.GetCurrentDirectory();

            // On success, the cache records every loaded makefile, each import, the parser inputs,
            // each used project and the dependency chains of those projects. On failure, the
            // makefile is recorded in failedMakefiles and null is returned.
            if (projGen.LoadMakefiles())
            {
                foreach (string makefile in projGen.MakefileFilenames)
                {
                    cache.AddDependency(makefile);
                }

                foreach (var makefile in projGen.Makefiles)
                {
                    // Extract imports sorted in reverse order of opening so we can tell if updated files get overridden or not
                    var sortedImports = makefile.preprocessed.OrderBy(a => a.Value.Item1);
                    lock (missingFiles)
                    {
                        foreach (var m in makefile.missingFiles)
                        {
                            List<string> list;
                            // The first report for a makefile is stored as a deduplicated copy.
                            // Later reports for the same makefile are appended to the stored list,
                            // and ReportErrors removes repeats when printing.
                            if (!missingFiles.TryGetValue(m.Key, out list))
                            {
                                missingFiles[m.Key] = m.Value.Distinct().ToList();
                            }
                            else
                            {
                                list.AddRange(m.Value);
                                list = list.Distinct().ToList();
                            }
                        }
                    }
                    // For example, imports opened in order 1, 2, 3 are added as dependencies in
                    // the order 3, 2, 1.
                    foreach (var import in sortedImports.Reverse())
                    {
                        cache.AddDependency(import.Key);
                    }

                    foreach (var dir in makefile.Project.Directories)
                    {
                        AddInputs(cache, dir, makefile.Project.ParserExtract);
                    }

                    // Each solution project is resolved to a file on disk by trying path.makefile,
                    // then path.txt, then makefile.txt in the same directory. For example,
                    // lib/core tries lib/core.makefile, lib/core.txt and lib/makefile.txt. A
                    // project that matches none of these is skipped without being recorded
                    // anywhere.
                    foreach (var project in makefile.Solution.Projects)
                    {
                        Independent.SolutionProject reference = project.Value;
                        string fileName = BuildTasks.ProjGenCache.FixPath(reference.UnSuffixedPath);
                        if (File.Exists(fileName + ".makefile"))
                        {
                            fileName += ".makefile";
                        }
                        else if (File.Exists(fileName + ".txt"))
                        {
                            fileName += ".txt";
                        }
                        else if (File.Exists(Path.Combine(Path.GetDirectoryName(fileName), "makefile.txt")))
                        {
                            fileName = Path.Combine(Path.GetDirectoryName(fileName), "makefile.txt");
                        }
                        else
                        {
                            continue;
                        }

                        cache.AddUses(fileName);

                        // The project's dependency chain is added to this cache's dependencies, so
                        // the files it reaches are tracked too.
                        GetDependencies(cache, reference.Dependencies);
                    }
                }

                return projGen;
            }

            failedMakefiles.Add(cache.makefile.name);
            return null;
        }

        /// <summary>
        /// When parser extraction is on, each file flagged Parse adds its .psc sibling, as a full
        /// path, as a cache input. Child directories are handled recursively. When the flag is off,
        /// nothing is added but the tree is still walked.
        /// </summary>
        private void AddInputs(BuildTasks.ProjGenCache cache, Independent.ProjectDirectory dir, bool parser)
        {
            foreach (var file in dir.Files)
            {
                if (parser && file.Parse)
                {
                    var parserFilename = Path.GetFullPath(file.Path + ".psc");
                    cache.AddInput(parserFilename);
                }
            }

            foreach (var childDir in dir.Directories)
            {
                AddInputs(cache, childDir, parser);
            }
        }

        /// <summary>
        /// In clean mode, the helper cleans and the cache file is deleted. Otherwise the helper
        /// exports, the cache outputs are replaced, a writable source file is picked and the cache
        /// is saved. Generated files are then grouped in exportedFiles by that source.
        /// </summary>
        private void ExportMakefile(BuildTasks.ProjGenCache cache, ProjectGeneratorHelper projGen)
        {
            var sw = new Stopwatch();
            sw.Start();

            ExportedInfo exported = new ExportedInfo();
            if (clean)
            {
                projGen.DoClean();
                // Just delete the cache
                string cachedFileName = cache.cacheFilename.name;
                if (File.Exists(cachedFileName))
                {
                    FileAttributes attribs = File.GetAttributes(cachedFileName);
                    // The read-only flag is cleared first, because File.Delete throws on a
                    // read-only file.
                    if ((attribs & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                    {
                        File.SetAttributes(cachedFileName, attribs & ~FileAttributes.ReadOnly);
                    }
                    File.Delete(cachedFileName);
                    lock (exportedFiles)
                    {
                        // All deleted cache paths are collected in the first entry of
                        // exportedFiles, creating it when the list is empty.
                        if (exportedFiles.Count == 0)
                        {
                            exported.files = new List<ExportedFile>(1) { new ExportedFile(cachedFileName) };
                            exportedFiles.Add(exported);
                        }
                        else
                        {
                            exportedFiles[0].files.Add(new ExportedFile(cachedFileName));
                        }
                    }
                }
            }
            else if (projGen.DoExport())
            {
                sw.Stop();
                log.MessageCtx(LOG_CTX, "Generated {0}, exported in:{1}", cache.makefile.name, sw.Elapsed);
                cache.outputs.Clear();
                foreach (var file in projGen.ExportedFilenames)
                {
                    cache.AddOutput(file.fileName);
                }

                // The makefile name at index 1 becomes the source when it is writable. If it is
                // not, the first writable import that is not a .unity file is used instead.
                if ((File.GetAttributes(projGen.MakefileFilenames[1]) & FileAttributes.ReadOnly) == 0)
                {
                    exported.source = projGen.MakefileFilenames[1];
                }

                var imports = new List<string>();
                imports.AddRange(cache.dependencies.Select(a => a.name));
                imports.Add(cache.buildFile.name);
                imports.Add(cache.projgen.name);
                lock (importedFiles)
                {
                    importedFiles.AddRange(imports);
                }

                foreach (var import in imports.Where(a => String.Compare(Path.GetExtension(a), ".unity", true) != 0))
                {
                    if (exported.source == null && (File.GetAttributes(import) & FileAttributes.ReadOnly) == 0)
                    {
                        exported.source = import;
                        break;
                    }
                }

                // The cache is saved after its outputs and dependencies are updated, so the next
                // run compares against this export.
                BuildTasks.ProjGenCache.SaveCache(cache.makefile.name, cache);
            }
            else
            {
                // Nothing is saved or recorded when the export fails, so the previous cache file
                // is left as it was.
                return;
            }

            lock (exportedFiles)
            {
                // Entries are matched by source path. All exports with no writable source share
                // the entry whose source is null.
                var match = exportedFiles.FirstOrDefault(a => a.source == exported.source);
                if (match != null)
                {
                    match.files.AddRange(projGen.ExportedFilenames);
                }
                else
                {
                    exported.files = projGen.ExportedFilenames.ToList();
                    exportedFiles.Add(exported);
                }
            }
        }

        /// <summary>
        /// The makefile is loaded on the caller's thread. Outside clean mode, its dependent
        /// libraries that have a status entry not yet Loaded become dependents. With no dependents,
        /// it exports immediately and returns null. Otherwise it returns a queued task that waits
        /// for them and then exports.
        /// </summary>
        private BuildTask ExportProjectMakefile(BuildTasks.ProjGenCache proj, Tasker tasker)
        {
            var projGen = LoadMakefile(proj);

            BuildTask dependTask = null;
            if (projGen != null)
            {
                // See if the loaded projects reference any other projects that we are loading
                var dependents = new Dictionary<string, ProjectStatus>(PathComparer.IgnoreCase);
                if (!clean)
                {
                    foreach (var makefile in projGen.Makefiles)
                    {
                        lock (projectStatus)
                        {
                            foreach (var library in makefile.dependentLibraries)
                            {
                                ProjectStatus status;
                                if (projectStatus.TryGetValue(library.Value, out status))
                                {
                                    if (status.status != ProjectStatus.Status.Loaded)
                                    {
                                        dependents[library.Value] = status;
                                    }
                                }
                            }
                        }
                    }
                }

                if (dependents.Count > 0)
                {
                    // This is a snapshot of the loader tasks known now. The tasker starts the
                    // re-issue task after these finish.
                    var dependentTasks = dependents.Values.Select(a => a.loaderTask).Where(a => a != null).ToArray();

                    Task reIssueTask = new Task(() =>
                    {
                        Thread.CurrentThread.Name = "Depends Wait " + proj.makefile.name;
                        bool wait = false;
                        // The statuses are re-read on each pass because a library can move from
                        // Loading to ReIssue with a new loader task while this task waits. The
                        // loop ends only when no pending library has a task left to wait on.
                        do
                        {
                            var waitOn = dependents.Values.Where(a => a.status != ProjectStatus.Status.Loaded).Select(a => a.loaderTask).Where(a => a != null).ToArray();
                            wait = waitOn.Length > 0;
                            if (wait)
                            {
                                Task.WaitAll(waitOn);
                            }
                        } while (wait);

                        ExportMakefile(proj, projGen);
                        // Marking itself Loaded releases any other re-issue tasks that are waiting
                        // on this project.
                        lock (projectStatus)
                        {
                            ProjectStatus status;
                            if (projectStatus.TryGetValue(proj.makefile.name, out status))
                            {
                                status.loaderTask = null;
                                status.status = ProjectStatus.Status.Loaded;
                            }
                        }
                    }, TaskCreationOptions.LongRunning);

                    // Setting ReIssue here means the original check task's OnComplete, which only
                    // changes Loading, leaves this project pending until the re-issue task
                    // finishes.
                    lock (projectStatus)
                    {
                        ProjectStatus status;
                        if (projectStatus.TryGetValue(proj.makefile.name, out status))
                        {
                            status.status = ProjectStatus.Status.ReIssue;
                            status.loaderTask = reIssueTask;
                        }
                    }

                    dependTask = tasker.AddTaskAfter(dependentTasks, reIssueTask, proj.makefile.name, null);
                }
                else
                {
                    ExportMakefile(proj, projGen);
                }
            }

            return dependTask;
        }

        /// <summary>
        /// The makefile is loaded now, and an unstarted task is returned that calls IsValid on each
        /// solution and then exports. When the load fails, null is returned and HandleSln queues no
        /// export.
        /// </summary>
        private Task ExportSolutionMakefile(BuildTasks.ProjGenCache sln)
        {
            Task exportTask = null;

            var projGen = LoadMakefile(sln);
            if (projGen != null)
            {
                exportTask = new Task(() =>
                {
                    Thread.CurrentThread.Name = "ExportSln " + sln.makefile.name;

                    foreach (var m in projGen.Makefiles)
                    {
                        m.Solution.IsValid();
                    }

                    ExportMakefile(sln, projGen);
                }, TaskCreationOptions.LongRunning);
            }

            return exportTask;
        }

        /// <summary>
        /// Walks the dependency tree recursively. For each reference it tries the exact path, then
        /// .makefile, then .txt, with no makefile.txt fallback. Each file found is normalised with
        /// GetNameOnDisk and added as a dependency. The walk recurses into a reference's children
        /// even when the reference itself was not found.
        /// </summary>
        void GetDependencies(BuildTasks.ProjGenCache cache, List<Independent.SolutionProject> dependencies)
        {
            // See if the loaded solution references any other projects that we are loading
            foreach (var reference in dependencies)
            {
                var fileName = BuildTasks.ProjGenCache.FixPath(reference.UnSuffixedPath);
                if (!File.Exists(fileName))
                {
                    if (File.Exists(fileName + ".makefile"))
                    {
                        fileName += ".makefile";
                    }
                    else if (File.Exists(fileName + ".txt"))
                    {
                        fileName += ".txt";
                    }
                }
                    
                if (File.Exists(fileName))
                {
                    fileName = FileUtils.GetNameOnDisk(fileName);
                    cache.AddDependency(fileName);
                }

                GetDependencies(cache, reference.Dependencies);
            }
        }
    }
}
