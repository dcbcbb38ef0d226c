/*
 * MSBuild task that sorts Projgen makefile projects into out-of-date ones, returned in
 * OutOfDateSources, and up-to-date ones. Each makefile's cache is loaded through ProjGenCache. A
 * missing build file record, a stale timestamp or a dirty flag sends the project to the
 * out-of-date list. When the tracking logs are absent, all up-to-date projects go to a single
 * UpdateProjectTLogs run, which rebuilds the logs without regenerating anything.
 */
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BuildTasks
{
    public class GetOutOfDateProjects : CacheBuildTask
    {
        [Required]
        public string TLogFileRead { get; set; }

        [Required]
        public string CodeBranch { get; set; }

        [Required]
        public string SlnDir { get; set; }

        [Required]
        public ITaskItem[] Projects { get; set; }

        // output
        [Output]
        public ITaskItem[] OutOfDateSources { get; set; }
        


        public override bool Execute()
        {
            // setup
            Environment.SetEnvironmentVariable("RS_CODEBRANCH", CodeBranch);
            // This is set before any cache is loaded, because GetCacheName builds cache paths
            // relative to this root.
            ProjGenCache.SetCodeRoot(CodeBranch);

            bool result = true;
            // From here on ProjGenCache messages go to this task's log; the field is static and
            // shared.
            ProjGenCache.taskLog = this.Log;

            // forceDirty is never set to true here, so LoadCache never forces a rebuild.
            bool forceDirty = false;
            bool updateTLogs = false;
            // How do we determine that we need to re-do the build...
            // if the outputs are missing, or badly formed...            
            if(!String.IsNullOrEmpty(TLogFileRead))
            {
                // The logs count as missing when the read log or its .write. sibling is absent;
                // e.g. a.read.1.tlog needs a.write.1.tlog.
                if(!File.Exists(TLogFileRead) || !File.Exists(TLogFileRead.Replace(".read.", ".write.")))
                {
                    updateTLogs = true;
                }
            }

            // collect the makefiles
            List<string> makefiles = new List<string>();
            if (Projects != null)
            {
                foreach (var p in Projects)
                {
                    makefiles.Add(p.GetMetadata("FullPath"));
                }
            }
            else
            {
                // Execution goes on with no makefiles, and Execute still returns true.
                Log.LogError("Projgen: No projects, that is a disaster");
            }

            List<ITaskItem> result_OutOfDate = new List<ITaskItem>();
            List<ITaskItem> result_UpToDate = new List<ITaskItem>();

            // cache all of the items
            foreach (var m in makefiles)
            {
                Log.LogMessage(MessageImportance.Low, "Projgen: Load " + m);
                var taskItem = new TaskItem(m);
                var cache = ProjGenCache.LoadCache(m, forceDirty);
                // A cache with no build file record, such as a newly created one, marks the
                // project out of date and gets no Outputs metadata.
                if (cache.buildFile == null)
                {
                    Log.LogMessage(MessageImportance.High, "Projgen: {0} is missing cache, ({1})", m, ProjGenCache.GetCacheName(m));
                    taskItem.SetMetadata("MakefilePath", m);
                    result_OutOfDate.Add(taskItem);
                    continue;
                }
                taskItem.SetMetadata("MakefilePath", m);
                // Outputs holds the cache file path, which UpdateProjectTLogs writes into the
                // write log.
                taskItem.SetMetadata("Outputs", cache.cacheFilename.name);    
                // CheckOutOfDate runs first because it sets outOfDate, which is one of the flags
                // dirty combines.
                if (cache.CheckOutOfDate() || cache.dirty)
                {
                    Log.LogMessage(MessageImportance.High, "Projgen: " + m + " is dirty");
                    result_OutOfDate.Add(taskItem);
                    continue;
                }

                // Up-to-date projects are collected only when the tracking logs need rebuilding.
                if (updateTLogs)
                {
                    Log.LogMessage(MessageImportance.High, "Projgen: Updating tlogs for " + m);
                    result_UpToDate.Add(taskItem);
                }
            }

            // One update for all of them, since each run rewrites the tlogs whole.
            if (result_UpToDate.Count > 0)
            {
                UpdateProjectTLogs task = new UpdateProjectTLogs();
                task.doLog = false;
                task.CodeBranch = this.CodeBranch;
                // The project directory is taken from the first up-to-date item only.
                task.ProjectDirectory = Path.GetDirectoryName(result_UpToDate[0].ItemSpec);
                // TLogFileRead is non-empty here, because updateTLogs is set only when it was
                // given.
                task.CustomBuild = TLogFileRead.Replace("ProjGenCompile", "CustomBuild");
                task.TLogFileRead = TLogFileRead;
                task.TLogFileWrite = TLogFileRead.Replace(".read.", ".write.");
                task.Outputs = result_UpToDate.ToArray();
                // The return value of the update is not checked.
                task.Execute();
            }

            OutOfDateSources = result_OutOfDate.ToArray();

            return result;
        }

    }
}
