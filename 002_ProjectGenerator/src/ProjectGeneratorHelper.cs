/*
 * Drives a generation run over one or more Makefile objects. LoadMakefiles imports every listed
 * file into one new Makefile through a single Perforce connection. It rejects the result if
 * neither project nor solution is valid or if duplicate .cpp names exist, and only then processes
 * rules. The export, clean and unity methods loop over Makefiles and gather ExportedFile records
 * into ExportedFilenames. A static list of files, shared by all instances, is filled during
 * loading and drained by CheckFilesOnHead.
 */
using ProjectGenerator.Independent;
using RSG.Base.Logging.Universal;
using RSG.SourceControl.Perforce;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace ProjectGenerator
{
    class ProjectGeneratorHelper
    {
        /// <summary>
        /// With this false, Trace logs nothing; set it to true to send trace messages to
        /// Log.Message.
        /// </summary>
        public readonly static bool TRACE = false;

        private static readonly string JSON_FILETYPE = @".json";

        /// <summary>
        /// Leaves all properties, including the privately set log, null or false.
        /// </summary>
        public ProjectGeneratorHelper()
        {
        }

        public ProjectGeneratorHelper(IUniversalLog log, bool verify, bool doJsonDebug, string mangle, IList<string> makefileFilenames)
        {
            Log               = log;
            MakefileFilenames = makefileFilenames;
            Verify            = verify;
            DoJsonDebug       = doJsonDebug;
            Makefiles         = new List<Makefile>();
            ExportedFilenames = new List<ExportedFile>();
            Mangle            = mangle;
        }

        public IList<string> MakefileFilenames { get; set; }
        public ICollection<Makefile> Makefiles { get; set; }
        public ICollection<ExportedFile> ExportedFilenames { get; set; }
        public bool DoJsonDebug { get; set; }
        public bool Verify { get; set; }
        public string Mangle { get; set; }

        private IUniversalLog Log { get; set; }
        /// <summary>
        /// Static and shared across instances; all access goes under a lock on the list itself.
        /// </summary>
        static List<string> filesToCheckOnHead = new List<string>();

        /// <summary>
        /// Each call adds one new Makefile and imports every file name into it in order. A failed
        /// import is logged and the remaining imports still run. Validity and the duplicate check
        /// run regardless, and rule processing runs only if every check passed. Stats are printed
        /// and the combined result returned in every case.
        /// </summary>
        public bool LoadMakefiles()
        {
            Trace("Project Generator Run @ {0}", DateTime.Now);
            Makefile makefile = new Makefile(Log, Mangle);
            Makefiles.Add(makefile);
            {
                int totalFilenames = MakefileFilenames.Count;
                Trace("LoadMakefiles {0} ({1})", MakefileFilenames, totalFilenames);
                bool importedOk = true;

                int importedCounter = 1;
                using (var p = new P4())
                {
                    foreach (string makefileFilename in MakefileFilenames)
                    {
                        // Recorded before importing, so a file whose import fails is still checked
                        // for head revision later.
                        AddFileToCheckOnHead(makefileFilename, Log);
                        if (makefile.Import(makefileFilename, p))
                        {
                            Trace("Makefile ({0}/{1}) {2}: Imported OK.", importedCounter, totalFilenames, makefileFilename);
                        }
                        else
                        {
                            importedOk = false;
                            Log.Warning("Makefile {0}: Import failed.", makefileFilename);
                        }
                        ++importedCounter;
                    }
                }

                // Loading fails here only when neither a valid project nor a valid solution came
                // out of the imports.
                if (!makefile.Project.IsValid() && !makefile.Solution.IsValid())
                {
                    Log.Warning("This is not a Project or Solution ( invalid makefile ) no files will be generated.");
                    importedOk = false;
                }

                if(!CheckForDupes(makefile))
                {
                    Log.Warning("This is Project will not generate until the issues with dupes are resolved.");
                    importedOk = false;
                }

                if (importedOk)
                {
                    makefile.PopulateParserFileArtefacts();
                    makefile.InferLanguagesOfTargets();
                    Trace("Project Generator : Process makerules @ {0}", DateTime.Now);

                    makefile.ProcessRules();
                    makefile.PostProcessRules();

                    Trace("Project Generator : Process makerules completed @ {0}", DateTime.Now);
                    
                    if (DoJsonDebug)
                    {
                        // The JSON is named after the last makefile in the list.
                        JsonDebug(MakefileFilenames.Last(), makefile);
                    }
                }
                makefile.PrintStats();
                return importedOk;
            }
        }

        /// <summary>
        /// Groups source paths by file name, case-sensitively, and keeps names that are shared by
        /// more than one path and have a .cpp extension in any case. Each flagged file is then
        /// compared with every later path, so each pair is logged once; for a/x.cpp and b/x.cpp,
        /// one pair error is logged and false is returned. Both sequences are deferred queries and
        /// are re-run by each Count, Contains and ElementAt.
        /// </summary>
        private bool CheckForDupes(Makefile makefile)
        {
            bool noDupes = true;
            var fullFileNames = makefile.Project.AllSourceFiles().Select(f => f.Path);
            int fullFileCount = fullFileNames.Count();
            var violatingList = fullFileNames.GroupBy(x => Path.GetFileName(x)).Where(g => g.Count() > 1).Select(g => g.Key).Where(f=>Path.GetExtension(f).Equals(".cpp", StringComparison.OrdinalIgnoreCase));
            if (violatingList.Any())
            {
                Log.Error("Duplicate filenames can lead to object file collisions : {0}", String.Join(",", violatingList));

                int count = 0;
                foreach (var fullFilename in fullFileNames)
                {
                    var pathlessFile = Path.GetFileName(fullFilename);
                    if (violatingList.Contains(pathlessFile, StringComparer.OrdinalIgnoreCase))
                    {
                        for (int i = count + 1; i < fullFileCount; i++)
                        {
                            var nextfullFilename = fullFileNames.ElementAt(i);
                            var nextpathlessFile = Path.GetFileName(nextfullFilename);
                            if (pathlessFile.Equals(nextpathlessFile, StringComparison.OrdinalIgnoreCase))
                            {
                                Log.Error("Duplicate filenames can lead to object file collisions : {0}, {1}", fullFilename, nextfullFilename);
                                noDupes = false;
                            }
                        }
                    }
                    count++;
                }
            }

            return noDupes;
        }

        public void RunExporterRules()
        {
            foreach (Makefile makefile in Makefiles)
            {
                makefile.RunExporterRules();
            }
        }

        public void DesignateUnity()
        {
            foreach (Makefile makefile in Makefiles)
            {
                makefile.DesignateUnity();
            }
        }

        /// <summary>
        /// Returns a new list on each call; nothing is added to ExportedFilenames.
        /// </summary>
        public ICollection<ExportedFile> PreDetermineExportedFiles()
        {
            ICollection<ExportedFile> exportedFilenames = new List<ExportedFile>();
            foreach (Makefile makefile in Makefiles)
            {
                makefile.PreDetermineExportedFiles(exportedFilenames);
            }
            return exportedFilenames;
        }
        /// <summary>
        /// Wraps Export with start and finish trace messages.
        /// </summary>
        public bool RunExport()
        {
            Trace("Project Generator : Export {0}", DateTime.Now);
            bool exportedOk = Export();
            Trace("Exporting finished with result {0} @ {1}", exportedOk, DateTime.Now);
            return exportedOk;
        }

        /// <summary>
        /// Records are gathered into a local list first, then added to ExportedFilenames while
        /// holding its lock.
        /// </summary>
        public void DoClean()
        {
            List<ExportedFile> exportedFilesTmp = new List<ExportedFile>();
            foreach (Makefile makefile in Makefiles)
            {
                makefile.DoClean(exportedFilesTmp);
            }
            lock (ExportedFilenames)
            {
                foreach (ExportedFile f in exportedFilesTmp)
                {
                    Trace("Cleaned OK as {0}", f.fileName);
                    ExportedFilenames.Add(f);
                }
            }
        }

        /// <summary>
        /// Using &amp;= keeps exporting the remaining makefiles after one fails; the result is true
        /// only if all succeeded.
        /// </summary>
        public bool DoExport()
        {
            bool exportedOk = true;
            List<ExportedFile> exportedFilesTmp = new List<ExportedFile>();
            foreach (Makefile makefile in Makefiles)
            {
                exportedOk &= makefile.DoExport(Verify, exportedFilesTmp);
            }
            lock (ExportedFilenames)
            {
                foreach (ExportedFile f in exportedFilesTmp)
                {
                    Trace("Exporting OK as {0}", f.fileName);
                    ExportedFilenames.Add(f);
                }
            }
            return exportedOk;
        }

        /// <summary>
        /// Output appears only when TRACE is set.
        /// </summary>
        public void DisplayExportedFiles()
        {
            foreach (ExportedFile filename in ExportedFilenames)
            {
                Trace("Exported file: {0}", filename.fileName);
            }
        }

        /// <summary>
        /// Relative names are resolved against the current directory, and a name already listed,
        /// compared ignoring case, is not added again. Failures are logged rather than thrown.
        /// </summary>
        public static void AddFileToCheckOnHead(string filename, IUniversalLog log)
        {
            try
            {
                if (!Path.IsPathRooted(filename))
                {
                    filename = Path.Combine(Directory.GetCurrentDirectory(), filename);
                }
                
                lock (filesToCheckOnHead)
                {
                    if (!filesToCheckOnHead.Exists((a) => { return String.Compare(filename, a, true) == 0; }))
                    {
                        filesToCheckOnHead.Add(filename);
                    }
                }
            }
            catch (Exception e)
            {
                log.ToolException(e, "Exception in checkFileOnHead for filename {0}", filename);
            }
        }

        /// <summary>
        /// An empty list returns true without asking the server. Otherwise every listed file's have
        /// revision is compared with its head revision, and any file behind, or any exception,
        /// makes the result false. The list is then cleared, so a later call only sees files added
        /// since.
        /// </summary>
        public static bool CheckFilesOnHead(P4 p4, IUniversalLog log)
        {
            bool allOnHead = true;
            lock (filesToCheckOnHead)
            {
                if (filesToCheckOnHead.Count == 0)
                {
                    return true;
                }

                try
                {
                    foreach (FileState fileState in FileState.Create(p4, filesToCheckOnHead.ToArray()))
                    {
                        if (fileState.HaveRevision < fileState.HeadRevision)
                        {
                            allOnHead = false;
                            log.Warning("File {0} is not on head revision have# {1} head# {2}", fileState.ClientFilename, fileState.HaveRevision, fileState.HeadRevision);
                        }
                    }
                }
                catch (Exception e)
                {
                    log.ToolException(e, "Exception in checkFileOnHead for {0} filenames - it might not be on head revision.", filesToCheckOnHead.Count);
                    allOnHead = false;
                }

                if (allOnHead)
                {
                    log.Message("{0} files on head.", filesToCheckOnHead.Count);
                }
                filesToCheckOnHead.Clear();
            }
            return allOnHead;
        }

        /// <summary>
        /// Writes the project as JSON next to the last makefile, so build.mk becomes build.mk.json,
        /// opens it, and reads it back; the reloaded project itself is not used.
        /// </summary>
        private void JsonDebug(string makefileFilename, Makefile makefile)
        {
            Trace("Saving JSON");

            string thisJsonMakefilename = makefileFilename + JSON_FILETYPE;
            makefile.Project.SerialiseJSON(thisJsonMakefilename);
            // Opens the JSON file with its associated shell application; on Unix that is the
            // desktop's opener, xdg-open, as Mono does not open documents itself.
            Process.Start(Path.DirectorySeparatorChar == '/' ? new ProcessStartInfo("xdg-open", "\"" + thisJsonMakefilename + "\"") { UseShellExecute = false } : new ProcessStartInfo(thisJsonMakefilename));

            // Sanity check that what we wrote is valid
            Project jsonProject = Project.DeserialiseJSON(thisJsonMakefilename);
            Trace("Reloaded JSON");
        }

        /// <summary>
        /// Only makefiles that export successfully have their files added; a failure is logged and
        /// the loop continues with the next makefile.
        /// </summary>
        private bool Export()
        {
            bool exportedOk = true;
            foreach (Makefile makefile in Makefiles)
            {
                ICollection<ExportedFile> exportedFilenames = new List<ExportedFile>();
                if (makefile.Export(exportedFilenames, Verify))
                {
                    foreach (ExportedFile f in exportedFilenames)
                    {
                        Trace("Exporting OK as {0}", f.fileName);
                        ExportedFilenames.Add(f);
                    }
                }
                else
                {
                    Log.Error("Error: Exporting {0} failed", makefile.Project.Name);
                    exportedOk = false;
                }
            }
            return exportedOk;
        }

        /// <summary>
        /// Formats through Log.Message only when TRACE is set.
        /// </summary>
        private void Trace(string message, params object[] args)
        {
            if (TRACE)
            {
                Log.Message(message, args);
            }
        }
    }
}
