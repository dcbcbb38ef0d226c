/*
 * MSBuild task that rebuilds the tracking logs of Projgen makefile projects from their caches. For
 * each item it loads the cache and adds the makefile with its outputs to the write log, and the
 * makefile, projgen file and dependencies to the read log. It rewrites the CustomBuild file so
 * that it lists every cache input, each followed by the parser path. Comparing those inputs with
 * the ones CustomBuild listed before gives NewParserFiles and OldParserFiles; the old ones are
 * made relative to ProjectDirectory.
 */
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace BuildTasks
{
    public class UpdateProjectTLogs : CacheBuildTask
    {
        [Required]
        public string TLogFileRead { get; set; }
        
        [Required]
        public string TLogFileWrite { get; set; }
        
        [Required]
        public string CodeBranch { get; set; }

        [Required]
        public string CustomBuild { get; set; }

        [Required]
        public string ProjectDirectory { get; set; }
        
        [Required]
        public ITaskItem[] Outputs { get; set; }

        // output
        [Output]
        public string[] NewParserFiles { get; set; }

        // output
        [Output]
        public string[] OldParserFiles { get; set; }

        /// <summary>
        /// GetOutOfDateProjects turns this off to run the update quietly.
        /// </summary>
        public bool doLog = true;

        public override bool Execute()
        {
            // The trailing separator makes the Uri built later treat the path as a directory;
            // otherwise MakeRelativeUri would resolve from its parent.
            if(!ProjectDirectory.EndsWith(@"\") && !ProjectDirectory.EndsWith(@"/"))
            {
                ProjectDirectory = ProjectDirectory + Path.DirectorySeparatorChar;
            }

            // setup
            Environment.SetEnvironmentVariable("RS_CODEBRANCH", CodeBranch);
            ProjGenCache.SetCodeRoot(CodeBranch);

            if (doLog)
            {
                Log.LogMessage(MessageImportance.Low, "Projgen: Update " + TLogFileWrite);
            }

            // CreateDirectoryFor skips empty paths, so an unset write log is allowed here.
            CreateDirectoryFor(TLogFileRead);
            CreateDirectoryFor(TLogFileWrite);

            StringBuilder sw = new StringBuilder(4096);
            List<String> removeParserFiles = new List<string>();
            List<String> newParserFiles = new List<string>();
            List<ProjGenCache> caches = new List<ProjGenCache>(Outputs.Length);

            //RULE: determine if we need to parse files
            StringBuilder sw3 = new StringBuilder(4096);
            HashSet<string> customBuild = new HashSet<string>();
            // Only lines starting with '^' are kept; these are the input entries, and the parser
            // lines between them are skipped.
            if (File.Exists(CustomBuild))
            {
                var lines = File.ReadAllLines(CustomBuild);
                foreach (var line in lines)
                {
                    if (!String.IsNullOrEmpty(line) && line[0] == '^')
                    {
                        customBuild.Add(line);
                    }
                }

            }
            HashSet<string> usedInputs = new HashSet<string>();
            // Uppercased once and written after each input in CustomBuild.
            String parser = Environment.ExpandEnvironmentVariables(@"%RS_TOOLSROOT%\bin\coding\python\parCodeGen.zip").ToUpper();
            foreach (var t in Outputs)
            {
                String makefile = t.GetMetadata("MakefilePath");
                // Each makefile opens a '^' block in the write log, followed by the files it
                // produces.
                sw.AppendLine("^" + makefile);
                String outputs = t.GetMetadata("Outputs");

                var cache = ProjGenCache.LoadCache(makefile, false);

                // update tlogs
                if (String.IsNullOrEmpty(outputs))
                {
                    if (doLog)
                    {
                        Log.LogMessage(MessageImportance.High, "Projgen: " + makefile + " has no outputs, checking cache");
                    }
                    sw.AppendLine(cache.cacheFilename.name);
                }
                else
                {
                    // Outputs is a ';'-separated list; empty entries are dropped.
                    var outFiles = outputs.Split(new Char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

                    foreach (var o in outFiles)
                    {
                        // writing the real files that we write out, that way if any of these files go missing, or our target to write ProjgenCompile (which uses .cache files? ) we will
                        // in turn cause our tlogs to reset so we'll be up to date
                        // Anything missing from this level we don't care about since they are not used in the file generation
                        sw.AppendLine(o);
                    }
                }

                caches.Add(cache);
                foreach (var cacheInfo in cache.inputs)
                {
                    // Uppercased with a '^' prefix to match the lines this task writes into
                    // CustomBuild, e.g. C:\src\a.psc becomes ^C:\SRC\A.PSC; the comparison is
                    // exact.
                    var local = "^" + cacheInfo.name.ToUpper();
                    if (!customBuild.Any(a => a == local))
                    {
                        newParserFiles.Add(cacheInfo.name);
                        // file not present in build description, we should remove it from the tlog
                        // BUT we won't do that since all of our inputs are specified in the makefiles themselves, so even when they are removed from the build they 
                        // will be an initial dependency for rebuilds
                    }
                    // New inputs are also recorded as used, so the removal pass reports only
                    // inputs that no makefile lists any more.
                    usedInputs.Add(local);
                    sw3.Append(local + "\r\n" + parser + "\r\n");
                }
            }
            // E.g. directory C:\proj\ and line ^C:\PROJ\GEN\A.PSC: the '^' is cut off and the
            // relative URI GEN/A.PSC becomes GEN\A.PSC.
            Uri projUri = new Uri(ProjectDirectory.ToUpper());
            // detect any inputs that are no longer needed
            foreach (var line in customBuild)
            {
                if (!usedInputs.Contains(line))
                {
                    Uri uriB = new Uri(line.Substring(1));
                    removeParserFiles.Add(projUri.MakeRelativeUri(uriB).ToString().Replace('/', Path.DirectorySeparatorChar));
                }
            }

            // Written once, with the inputs of every makefile.
            File.WriteAllText(CustomBuild, sw3.ToString());

            // UpdateReadTLog reads each cache's projgen name. Items coming from
            // GetOutOfDateProjects passed CheckOutOfDate, which fails whenever projgen is null.
            UpdateReadTLog(TLogFileRead, caches);

            // The write log is written only when a path is given; errors from creating its
            // directory are ignored.
            if (!String.IsNullOrEmpty(TLogFileWrite))
            {
                try
                {
                    string path = Path.GetDirectoryName(TLogFileWrite);
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }

                }
                catch (Exception)
                {
                    ;
                }

                File.WriteAllText(TLogFileWrite, sw.ToString());
            }

            NewParserFiles = newParserFiles.ToArray();
            OldParserFiles = removeParserFiles.ToArray();

            return true;
        }
        /// <summary>
        /// Loads each makefile's cache and keeps only those with a build file record before
        /// building the read log.
        /// </summary>
        private void UpdateReadTLog(string readTLog, List<String> makefiles, bool forceDirty)
        {
            List<ProjGenCache> cacheMakefiles = new List<ProjGenCache>(makefiles.Count);
            foreach (var makefile in makefiles)
            {
                var cacheMake = ProjGenCache.LoadCache(makefile, forceDirty);
                if (cacheMake.buildFile != null)
                {
                    cacheMakefiles.Add(cacheMake);
                }
            }
            UpdateReadTLog(readTLog, cacheMakefiles);
        }

        private void CreateDirectoryFor(string file)
        {
            if (!String.IsNullOrEmpty(file))
            {
                String path = Path.GetDirectoryName(file);
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
            }
        }

        /// <summary>
        /// Each cache adds a block made of '^' and the makefile, then the projgen file, then every
        /// dependency. The file is rewritten after each block with all the text so far, so its
        /// final content holds every block. With no caches, or an empty path, nothing is written.
        /// </summary>
        private void UpdateReadTLog(string readTLog, List<ProjGenCache> caches)
        {
            StringBuilder sw = new StringBuilder(4096);
            foreach (var make in caches)
            {
                sw.AppendLine("^" + make.makefile.name);
                sw.AppendLine(make.projgen.name);
                foreach (var dependency in make.dependencies)
                {
                    sw.AppendLine(dependency.name);
                }

                if (!String.IsNullOrEmpty(readTLog))
                {
                    File.WriteAllText(readTLog, sw.ToString());
                }
            }
        }
        

    }

}
