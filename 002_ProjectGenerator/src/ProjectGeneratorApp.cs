/*
 * Generates build project and solution files from makefiles and a build suite, then opens the
 * written files in Perforce. ConsoleMain reads options, collects makefile paths through
 * GetMakefiles and ParseMakefilesFile, and takes one of two paths. The fastbuild path hands the
 * work to CacheBuilder and checks its outputs in, grouped by changelist. The other path resolves a
 * build suite, runs a ProjectGeneratorHelper per makefile, pre-editing expected outputs before
 * export and comparing them afterwards. All Perforce opening ends in ScmFinalise, which sorts
 * files into adds and edits and can revert unchanged ones.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;

namespace ProjectGenerator
{
    using P4API;
    using P4API.Exceptions;
    using RSG.Base.Extensions;
    using RSG.Base.Logging;
    using RSG.Base.OS;
    using RSG.Editor.Controls;
    using RSG.SourceControl.Perforce;
    using RSG.Base.Logging.Universal;

    /// <summary>
    /// Project Generator Main Entry Point
    /// </summary>
    /// Commandline Options:
    ///     -changelist             ... (bool) use non-default changelist for changelist generation
    ///     -changelist_num         ... (int) an existing changelist number to use ( used when passing the CL num to another makefile and want to re-use the existing CL )
    ///     -nopopups               ... dummy option to allow coders builder to not popup - it is not implemented
    ///     -buildsuite             ... the build suite filename that these makefiles are being built under
    ///     -jsondebug              ... (bool) export the data as a json serialised entity / file for easy debugging of contents
    ///     -mangle                 ... suffix used to mangle the destination files
    ///     -scm_disable_preedit    ... (bool) used to disable a per makefile edit behaviour leaving it up to the user to ensure the files are checked out in perforce.  Can improve performance in the project generator.
    ///     -scm_disable_batch      ... (bool) used to disable the batching of p4 commands for checkout / adds / reverts
    ///     -verbose                ... (bool) output more console output
    ///     
    /// Notes:
    ///     scm_disable_preedit : this may cause odd soluitons when a file is not checked out in p4 as project generator won't add the required file.
    public class ProjectGeneratorApp : RsConsoleApplication
    {
        #region Constants
        /// <summary>
        /// Option names double as the keys for CommandOptions.ContainsOption and indexing;
        /// OPTION_CHANGELIST_NUM is also read as an environment variable name in ConsoleMain.
        /// </summary>
        private static readonly String OPTION_NOPOPUPS = "nopopups";
        private static readonly String OPTION_WIPE_TOOLSENV = "wipetoolsenv";
        private static readonly String OPTION_BUILDSUITE = "buildsuite";
        private static readonly String OPTION_JSONDEBUG = "jsondebug";
        private static readonly String OPTION_VERIFY = "verify";
        private static readonly String OPTION_CHANGELIST = "changelist";
        private static readonly String OPTION_CHANGELIST_NUM = "changelist_num";
        private static readonly String OPTION_MANGLE = "mangle";
        private static readonly String OPTION_SCM_DISABLE_PREEDIT = "scm_disable_preedit";
        private static readonly String OPTION_SCM_DISABLE_BATCH = "scm_disable_batch";
        private static readonly String OPTION_NO_REVERT_UNCHANGED = "norevertunchanged";
        private static readonly String OPTION_FASTBUILD = "fastbuild";
        private static readonly String OPTION_FORCE = "force";
        private static readonly String OPTION_CLEAN = "clean";

        /// <summary>
        /// Log decorator string (use the application name since we want to override the PG2 Progress Dialog).
        /// </summary>
        private static readonly String LOG_CTX = "PG3";

        /// <summary>
        /// Suggested Regular Expression Cache Size ( main cause of perf issues for export is by generating the solutions and using a high percentage of time in Regex.Compile() )
        /// Analyse.fastbuild.bat shows roughly 30k with all projects, replicate on code alias, slndef, cs, fastbuild, make & data build projects to have a broad coverage.
        /// If is set at 5000 and most entries appear to be 18k so there is some thrashing.
        /// </summary>
        private static readonly Int32 REGEX_CACHE_SIZE = 30000;
        #endregion // Constants

        #region Static Controller Methods
        /// <summary>
        /// Every entry is registered by the constructor. Entries with ArgType.Required carry a
        /// value that ConsoleMain reads as options[name] as string; ArgType.None entries are plain
        /// flags tested only with ContainsOption.
        /// </summary>
        internal static LongOption[] OPTIONS = {
            new LongOption(OPTION_BUILDSUITE, LongOption.ArgType.Required, 
                "Specify the 'build suite' filename."),
            new LongOption(OPTION_JSONDEBUG, LongOption.ArgType.None, 
                "Export independent representation to a .json format for offline inspection."),
            new LongOption(OPTION_VERIFY, LongOption.ArgType.None, 
                "Verify generated files."),
            new LongOption(OPTION_CHANGELIST, LongOption.ArgType.None, 
                "Construct a changelist with all generated files ( if not specified default CL is used )"),
            new LongOption(OPTION_CHANGELIST_NUM, LongOption.ArgType.Required, 
                "Changelist number ( used by integrations )."),
            new LongOption(OPTION_MANGLE, LongOption.ArgType.Required, 
                "Mangle the destination files with this suffix."),
            new LongOption(OPTION_SCM_DISABLE_PREEDIT, LongOption.ArgType.None, 
                "Disable pre edit files, if used the files generated must be writable, " + 
                "this prevents having to SCM edit files for each makefile, instead they are " + 
                "batch edited once created."),
            new LongOption(OPTION_SCM_DISABLE_BATCH, LongOption.ArgType.None, 
                "Disable batching of p4 commands."),
            new LongOption(OPTION_NO_REVERT_UNCHANGED, LongOption.ArgType.None, 
                "Prevents revert unchanged ( used by integrations )."),
            new LongOption(OPTION_WIPE_TOOLSENV, LongOption.ArgType.None, 
                "Wipes out tools environment variables."),
			new LongOption(OPTION_NOPOPUPS, LongOption.ArgType.None,
				"Dummy command to hand no popups - not implemented"),
            new LongOption(OPTION_FASTBUILD, LongOption.ArgType.None,
                "Auto generate, with caching, all slndef and dependencies"),
            new LongOption(OPTION_FORCE, LongOption.ArgType.None,
                "Force a build of all cache files and if necessary, exported files"),
            new LongOption(OPTION_CLEAN, LongOption.ArgType.None,
                "Clean all output files"),
        };

        /// <summary>
        /// Set once from the verbose option in ConsoleMain and read by VerboseMsg, VerboseWarning
        /// and VerboseProfile; while false those helpers log nothing, including the section
        /// separator lines.
        /// </summary>
        private static bool Verbose
        {
            get;
            set;
        }

        /// <summary>
        /// Main entrypoint for the Project Generator application.
        /// </summary>
        [STAThread]
        private static int Main(string[] args)
        {
            // The resolver below is attached after construction but before Run, so assembly loads
            // triggered while running go through it.
            ProjectGeneratorApp app = new ProjectGeneratorApp();

            // 2016-08-02
            // This fixes a null reference exception that gets thrown when a resource dll is loaded ( e.g. uicommands.resources.dll )
            // The code then attempts to load uicommands.resources.XmlSerializers.Exe which triggers this assemblyresolve.  Ignore this.
            // We do not implement resource support for this application so this is an easy way to kill pointless work that throws an exception in Fusion.
            AppDomain.CurrentDomain.AssemblyResolve += (sender, ev) =>
                {
                    // Satellite resource and serializer assembly requests get null straight away,
                    // which tells the runtime the assembly could not be resolved, without probing
                    // the disk.
                    if (ev.Name.Contains(".resources", StringComparison.OrdinalIgnoreCase) ||
                        ev.Name.Contains(".XmlSerializers.exe", StringComparison.OrdinalIgnoreCase))
                    {
                        return null;
                    }
                    // An already loaded assembly only matches when its full display name equals
                    // the requested name exactly, so a request differing in version or culture
                    // falls through to the disk probe.
                    Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.FullName == ev.Name);
                    if (assembly != null)
                    {
                        return assembly;
                    }
                    var asmName = ev.Name.Split(',')[0] + ".exe".ToLower();
                    var path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "..\\", asmName);

                    // Any load failure is swallowed so the handler returns null instead of
                    // throwing out of the resolve event.
                    try
                    {
                        if (File.Exists(path))
                        {
                            return Assembly.LoadFrom(path);
                        }
                    }
                    catch (System.Exception) { }
                    return null;
                };
            return (app.Run());
        }
        #endregion // Controller Methods
        public ProjectGeneratorApp()
        {
            // Register all of the known command line options for the program
            foreach ( LongOption opt in OPTIONS )
            {
                // Registration happens before any command line parsing, so every option in OPTIONS
                // is known to the base application.
                RegisterCommandlineArg(opt);
            }
        }
        /// <summary>
        /// Main entrypoint for the application.
        /// </summary>
        /// <returns>0 on success; non-zero on error.</returns>
        protected override int ConsoleMain()
        {
            Thread.CurrentThread.Name = "ProjectGeneratorAppMainThread";
            // Regex.CacheSize governs the cache used by the static Regex methods, such as the
            // Regex.Match call further down; it is raised before any makefile work so patterns are
            // reused instead of rebuilt.
            Regex.CacheSize = REGEX_CACHE_SIZE;
            String appName = Assembly.GetExecutingAssembly().GetName().Name;
            String versionNumber = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            String progDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            int exitCode = 0;

            CommandOptions options = this.CommandOptions;

            try
            {
                // Sets the console title before any option handling, so the title is in place even
                // if a later step fails.
                InitialiseConsole();
                bool propagateToChangelist = options.ContainsOption(OPTION_CHANGELIST);
                bool exportJsonFile = options.ContainsOption(OPTION_JSONDEBUG);
                // Pre-edit, batching and revert-unchanged are inverted here, so each behaviour is
                // on by default and its option switches it off.
                bool makeFileCheckouts = !options.ContainsOption(OPTION_SCM_DISABLE_PREEDIT);
                bool scmBatching = !options.ContainsOption(OPTION_SCM_DISABLE_BATCH);
                bool verifyOutputPerMakefile = options.ContainsOption(OPTION_VERIFY);
                bool revertUnchanged = !options.ContainsOption(OPTION_NO_REVERT_UNCHANGED);
                // Without -mangle the extension is empty; without -buildsuite the suite stays null
                // and is later taken from a makefiles list file or from the inputs themselves.
                string extension = options.ContainsOption(OPTION_MANGLE) ? options[OPTION_MANGLE] as string : String.Empty;
                string buildSuite = options.ContainsOption(OPTION_BUILDSUITE) ? options[OPTION_BUILDSUITE] as string : null;
                var wipeToolsEnv = options.ContainsOption(OPTION_WIPE_TOOLSENV);
                var force = options.ContainsOption(OPTION_FORCE);
                var fastbuild = options.ContainsOption(OPTION_FASTBUILD);
                var clean = options.ContainsOption(OPTION_CLEAN);

                // Clearing happens before any path is expanded, so later
                // ExpandEnvironmentVariables calls leave a reference such as %RAGE_DIR% as written
                // unless something sets it again.
                if (wipeToolsEnv)
                {
                    Environment.SetEnvironmentVariable("RAGE_3RDPARTY", null);
                    Environment.SetEnvironmentVariable("RAGE_DIR", null);
                    Environment.SetEnvironmentVariable("RS_BUILDBRANCH", null);
                    Environment.SetEnvironmentVariable("RS_CODEBRANCH", null);
                    Environment.SetEnvironmentVariable("RS_PROJECT", null);
                    Environment.SetEnvironmentVariable("RS_PROJROOT", null);
                    Environment.SetEnvironmentVariable("RS_SCRIPTBRANCH", null);
                    Environment.SetEnvironmentVariable("RS_TOOLSROOT", null);
                }
                Verbose = options.ContainsOption("verbose");
                Log.MessageCtx(LOG_CTX, "Working directory {0}", Directory.GetCurrentDirectory());
                // The number is read first from an environment variable named like the option; a
                // missing or non-numeric value leaves TryParse yielding 0.
                string changelistNumberStr = Environment.GetEnvironmentVariable(OPTION_CHANGELIST_NUM);
                uint changelistNumber = 0;
                uint.TryParse(changelistNumberStr, out changelistNumber);
                
                // Override from command line if available ( command line takes preference over env for local testing and integration systems are preferred )
                if (0 == changelistNumber && options.ContainsOption(OPTION_CHANGELIST_NUM) && !(uint.TryParse(options[OPTION_CHANGELIST_NUM] as string, out changelistNumber)))
                {
                    Log.ErrorCtx(LOG_CTX, "option {0} is not a CL num : {1}", OPTION_CHANGELIST_NUM, options[OPTION_CHANGELIST_NUM]);
                }

                // Any explicit changelist number turns on changelist mode, even without
                // -changelist.
                if (changelistNumber > 0)
                {
                    propagateToChangelist = true;
                }
                // This name-and-version string is passed to FindExistingChangelist and is the
                // description of any changelist ScmFinalise creates.
                string appAndVersion = appName + " v" + versionNumber;

                // buildSuite goes by reference because a makefiles list file may contain a
                // build-suite line, which then overrides the -buildsuite value.
                IList<string> unparsedMakefileInput = GetMakefiles(Log, options, ref buildSuite);
                // The fastbuild path always returns inside this block and never reaches the
                // per-makefile loop below.
                if (fastbuild)
                {
                    var dir = Directory.GetCurrentDirectory();
                    // Directory.Build.props is looked up from the current directory; without it
                    // the run fails with exit code 1 before any generation.
                    var properties = PropertySheetViewer.MSProperties.AutoLoad(dir, "Directory.Build.props");
                    if (properties == null)
                    {
                        Log.ErrorCtx(LOG_CTX, "Failed to find Directory.Build.props for {0}", dir);
                        return 1;
                    }
                    // The properties go into the process environment before CacheBuilder is
                    // created, so environment lookups made after this point see them.
                    properties.AddToEnvironment();
                    // CacheBuilder receives force, verify, JSON export, the mangle extension and
                    // clean; its exportedFiles and importedFiles are read once one of the two
                    // calls below has run.
                    var cb = new CacheBuilder(Log, force, verifyOutputPerMakefile, exportJsonFile, extension, clean);
                    // With makefile inputs CacheBuilder checks those for changes; with none it
                    // searches the current directory through FindSln.
                    if (unparsedMakefileInput.Count > 0)
                    {
                        cb.CheckForMakefileChanges(unparsedMakefileInput);
                    }
                    else
                    {
                        cb.FindSln(dir);
                    }


                    var generatedCode = 0;

                    // A copy of the exported list is taken; the Perforce step below runs only in
                    // changelist mode and only when something was exported.
                    var exportedFilenames = new List<ExportedInfo>(cb.exportedFiles);


                    if (propagateToChangelist && exportedFilenames.Count > 0)
                    {
                        using (P4 p4 = new P4())
                        {
                            p4.CallingProgram = Assembly.GetExecutingAssembly().FullName;
                            // Perforce logging is muted only while connecting, then restored to
                            // its earlier setting; the same pattern repeats in each connecting
                            // method.
                            bool oldLogValue = P4.Log.Enabled;
                            P4.Log.Enabled = false;
                            p4.Connect();
                            P4.Log.Enabled = oldLogValue;
                            try
                            {
                                Log.DebugCtx(LOG_CTX, "P4 edit {0} files", cb.exportedFiles.Count);
                                // Imported input files are deduplicated before being considered
                                // for Perforce.
                                var inputFiles = cb.importedFiles.Distinct();
                                if (inputFiles.Count() > 0)
                                {
                                    var inputs = new ExportedInfo()
                                    {
                                        files = new List<ExportedFile>(cb.importedFiles.Count),
                                    };
                                    foreach (var file in inputFiles)
                                    {
                                        // Inputs carrying the read-only attribute are skipped, so
                                        // only writable inputs are sent on; of three distinct
                                        // inputs where two are read-only, one ExportedFile is
                                        // added.
                                        var attributes = File.GetAttributes(file);
                                        if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                                        {
                                            continue;
                                        }
                                        inputs.files.Add(new ExportedFile(file));
                                    }
                                    if (inputs.files.Count > 0)
                                    {
                                        Log.MessageCtx(LOG_CTX, $"Ensure {inputs.files.Count} input files are in p4");
                                        // Inputs go with revertUnchanged and reopen both false, so
                                        // they are added or edited without moving files already
                                        // open in another changelist and without an
                                        // unchanged-revert.
                                        if (!ScmCheckin(propagateToChangelist, changelistNumber, scmBatching, Log, appAndVersion,
                                                new List<ExportedInfo>(1)
                                                { inputs }, false, false))
                                        {
                                            generatedCode = 1;
                                        }
                                    }
                                }

                                // Generated outputs follow the inputs, with revertUnchanged and
                                // reopen both true, so outputs open elsewhere are moved into the
                                // chosen changelist and identical rewrites are reverted.
                                if (!ScmCheckin(propagateToChangelist, changelistNumber, scmBatching, Log, appAndVersion,
                                                exportedFilenames, true, true))
                                {
                                    generatedCode = 1;
                                }
                                Log.DebugCtx(LOG_CTX, "..P4 edited");
                                // Head checks run after the Perforce opening, over the files
                                // registered earlier, such as makefiles list files.
                                ProjectGeneratorHelper.CheckFilesOnHead(p4, Log);
                            }
                            catch (P4APIExceptions e)
                            {
                                Log.ToolExceptionCtx(LOG_CTX, e, "Unhandled p4 exception ({0} [{1}]).", p4.Port, p4.User);
                            }
                            catch (Exception e)
                            {
                                Log.ToolExceptionCtx(LOG_CTX, e, "Unhandled exception");
                            }
                        }
                    }
                    // The exit code is 1 when CacheBuilder reports errors, a checkin returned
                    // false, or any error was logged during the run.
                    if (cb.ReportErrors() || generatedCode != 0 || Log.HasErrors)
                    {
                        return 1;
                    }
                    return 0;
                }
                // Changelist mode without a number looks for an existing changelist matching the
                // name-and-version string; a 0 result makes ScmFinalise create a new pending
                // changelist later.
                if (propagateToChangelist && changelistNumber == 0)
                {
                    using (P4 p4 = new P4())
                    {
                        changelistNumber = Perforce.FindExistingChangelist(p4, appAndVersion);
                    }
                }

                // An empty input list is an error, checked before the build suite can be taken
                // from that list.
                if (unparsedMakefileInput.None())
                {
                    Log.ErrorCtx(LOG_CTX, "No makefiles specified.");
                    return (1);
                }
                if (buildSuite == null)
                {
                    // Not specified on the commandline, vet our first makefile build template specification.
                    if ((1 == unparsedMakefileInput.Count()))
                    {
                        String fileToScan = Environment.ExpandEnvironmentVariables(unparsedMakefileInput[0]);
                        if (File.Exists(fileToScan))
                        {
                            // Only the first match is used; the line may end in CRLF or LF.
                            Match m = Regex.Match(File.ReadAllText(fileToScan), @"^\s*" + Makefile.MAKEFILE_BUILD_TEMPLATE + @"\s*(.*?)\r?$", RegexOptions.Multiline | RegexOptions.Compiled);
                            if (m.Success && (2 == m.Groups.Count))
                            {
                                buildSuite = m.Groups[1].Value;
                            }
                        }
                    }
                    // Otherwise the first input becomes the build suite and leaves the list: a
                    // single makefile without a template line becomes the suite, emptying the list
                    // and triggering the warning below.
                    if (null == buildSuite)
                    {
                        // First entry must be the build template.
                        buildSuite = unparsedMakefileInput[0];
                        unparsedMakefileInput.RemoveAt(0);
                    }
                }
                if (unparsedMakefileInput.None())
                {
                    Log.WarningCtx(LOG_CTX, "Warning: No makefiles specfied = no work to do.");
                }
                else
                {
                    int count = 1;
                    int num = unparsedMakefileInput.Count;
                    // OrderBy on a bool puts false before true and is stable, so slndef inputs
                    // move to the end and others keep their order: [a.slndef, b.makefile,
                    // c.makefile] becomes [b.makefile, c.makefile, a.slndef].
                    unparsedMakefileInput = unparsedMakefileInput.OrderBy(m => Path.GetExtension(m).Contains("slndef", StringComparison.OrdinalIgnoreCase)).ToList();

                    List<ExportedFile> totalExportedFilenames = new List<ExportedFile>();
                    // The suite path is expanded once and shared by every makefile in the loop.
                    String buildSuiteExpanded = Environment.ExpandEnvironmentVariables(buildSuite);
                    if (ProjectGeneratorHelper.TRACE)
                    {
                        Log.MessageCtx(LOG_CTX, "buildSuiteExpanded {0}", buildSuiteExpanded);
                        Log.MessageCtx(LOG_CTX, "makefiles {0}", string.Join(",", unparsedMakefileInput));
                    }
                    Log.MessageCtx(LOG_CTX, " ");
                    foreach (String rawMakefile in unparsedMakefileInput)
                    {
                        String makefileExpanded = Environment.ExpandEnvironmentVariables(rawMakefile);
                        // Each helper gets the build suite first and the makefile second.
                        IList<String> files = new List<String>(2)
                        {
                            buildSuiteExpanded,
                            makefileExpanded,
                        };
                        // The current directory moves to each makefile's folder and is not
                        // restored, so it stays changed for the steps after the loop.
                        String workingDir = Path.GetDirectoryName(makefileExpanded);
                        if (string.IsNullOrEmpty(workingDir))
                        {
                            Log.ErrorCtx(LOG_CTX, "No working directory");
                        }
                        Directory.SetCurrentDirectory(workingDir);
                        VerboseSectionStart(Log);
                        // The counter is left-padded to two characters, giving output such as (
                        // 3/12).
                        Log.MessageCtx(LOG_CTX, "    ({0}/{1}) {2}",
                            count.ToString().PadLeft(2, ' '), num, makefileExpanded);

                        // A fresh helper per makefile means no export state carries between
                        // makefiles other than totalExportedFilenames.
                        ProjectGeneratorHelper projGen = new ProjectGeneratorHelper(Log, verifyOutputPerMakefile, exportJsonFile, extension,
                            files);
                        // Pre-checkout runs after the exporter rules and unity designation and
                        // before RunExport, so depot files among the predicted outputs are already
                        // opened for edit when the export writes them.
                        if (projGen.LoadMakefiles())
                        {
                            projGen.RunExporterRules();
                            projGen.DesignateUnity();
                            ICollection<ExportedFile> precheckoutExportFilenames = PreCheckoutExportedFiles(
                                true, makeFileCheckouts, scmBatching, Log, projGen);

                            if (projGen.RunExport())
                            {
                                if (ProjectGeneratorHelper.TRACE)
                                {
                                    Log.MessageCtx(LOG_CTX, "--- {0} ({1}/{2}) : Generated OK. ---", makefileExpanded, count, num);
                                }
                            }
                            else
                            {
                                // A failed export stops the loop before this makefile's exports
                                // are collected, but outputs of earlier makefiles still reach the
                                // checkin after the loop.
                                exitCode = 1;
                                Log.ErrorCtx(LOG_CTX, "*** ({1}/{2}) {0} : ERROR Generation Failed - no further makefiles are processed. ***", makefileExpanded, count, num);
                                break;
                            }
                            // Missing expected files are logged as errors, which later make the
                            // exit code 1; unexpected extra files are only warnings.
                            CompareExportedVsExpected(Log, projGen, precheckoutExportFilenames);
                        }
                        // Runs whether or not LoadMakefiles succeeded.
                        totalExportedFilenames.AddRange(projGen.ExportedFilenames);
                        projGen.DisplayExportedFiles();
                        VerboseSectionEnd(Log);
                        ++count;
                    }

                    using (P4 p4 = new P4())
                    {
                        ProjectGeneratorHelper.CheckFilesOnHead(p4, Log);
                    }
                    // All makefiles' outputs go to one ScmFinalise call through the ExportedFile
                    // overload, using the number resolved above, or a new changelist when that is
                    // 0 in changelist mode.
                    ScmCheckin(propagateToChangelist, changelistNumber, scmBatching, Log, appAndVersion, totalExportedFilenames, revertUnchanged);

                    if (Log.HasWarnings)
                    {
                        // The summary lines are logged only in verbose mode; the error check still
                        // sets exit code 1 either way.
                        VerboseWarning(Log, "*** {0} : Warnings encountered - please review logs & console output. ***", appName);
                    }
                    if (Log.HasErrors)
                    {
                        VerboseWarning(Log, "*** {0} : Errors encountered - please review logs & console output. ***", appName);
                        exitCode = 1;
                    }

                    VerboseProfile(Log,
                            "=== {1} Finished @ {0} with exit code {2} ===",
                            DateTime.Now, appName, exitCode);
                }

                // Errors logged anywhere, including when no makefiles remained, force exit code 1.
                if (Log.HasErrors)
                {
                    exitCode = 1;
                }

                // The code is stored in Environment.ExitCode as well as being returned.
                Environment.ExitCode = exitCode;
                VerboseMsg(Log, "Exiting with {0}", exitCode);
            }
            catch (Exception ex)
            {
                // Any exception escaping the steps above is logged with its message and stack
                // trace and becomes exit code 1 instead of leaving ConsoleMain.
                Log.ToolExceptionCtx(LOG_CTX, ex,
                    "*** Top Level Exception in {0} ***\n===Msg===\n{1}\n===Stack trace===\n{2}", appName, ex.Message, ex.StackTrace);
                exitCode = 1;
            }
            return exitCode;
        }

        private void InitialiseConsole()
        {
            // The entry assembly's description attribute, when present, becomes the console title;
            // without one the title is left as it was.
            AssemblyDescriptionAttribute assemblyDescriptionAttribute = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(System.Reflection.AssemblyDescriptionAttribute), false)
                .OfType<AssemblyDescriptionAttribute>().FirstOrDefault();
            if (assemblyDescriptionAttribute != null)
            {
                Console.Title = $"PG3 : {assemblyDescriptionAttribute.Description}";
            }
        }

        /// <summary>
        /// Add or edit all exported files in p4, optionally in a non-default changelist.
        /// </summary>
        /// <param name="totalExportedFilenames"></param>
        /// <param name="revertUnchanged"></param>
        private static void ScmCheckin(bool changelist, uint changelistNum, bool batchScm, IUniversalLog log, string appAndVersion,
            List<ExportedFile> totalExportedFilenames, bool revertUnchanged, string cause = "")
        {

            // Opens its own connection and hands all file names to a single ScmFinalise call, so
            // every file gets the same changelist: the given number, or a new one when it is 0 in
            // changelist mode. Only Perforce API exceptions are caught here.
            using (P4 p4 = new P4())
            {
                try
                {
                    p4.CallingProgram = Assembly.GetExecutingAssembly().FullName;
                    bool oldLogValue = P4.Log.Enabled;
                    P4.Log.Enabled = false;
                    p4.Connect();
                    P4.Log.Enabled = oldLogValue;
                    VerboseSectionStart(log);
                    VerboseMsg(log, "=== SCM add or edit files");
                    log.DebugCtx(LOG_CTX, "P4 Finalise");
                    ScmFinalise(log, revertUnchanged, totalExportedFilenames.Select(a => a.fileName), p4, changelist,
                        changelistNum, batchScm, changelistDescription: appAndVersion, cause: cause);
                    log.DebugCtx(LOG_CTX, "..P4 Finalised");
                    VerboseSectionEnd(log);
                }
                catch (P4APIExceptions e)
                {
                    log.ToolException(e, "Unhandled p4 exception ({0} [{1}]).", p4.Port, p4.User);
                }
            }
        }

        /// <summary>
        /// Add or edit all exported files in p4, grouped by the changelists they are in or need to be in.
        /// </summary>
        /// <param name="totalExportedFilenames"></param>
        /// <param name="revertUnchanged"></param>
        private static bool ScmCheckin(bool changelist, uint changelistNum, bool batchScm, IUniversalLog log, string appAndVersion,
            List<ExportedInfo> totalExportedFilenames, bool revertUnchanged, bool reopen = true)
        {
            var ret = true;
            using (P4 p4 = new P4())
            {
                try
                {
                    p4.CallingProgram = Assembly.GetExecutingAssembly().FullName;
                    // An explicit changelist number forces every group into that changelist and
                    // suppresses the cause text; without one, files follow the changelist their
                    // source is already open in.
                    var forceChange = changelistNum != 0;
                    bool oldLogValue = P4.Log.Enabled;
                    P4.Log.Enabled = false;
                    p4.Connect();
                    P4.Log.Enabled = oldLogValue;
                    VerboseSectionStart(log);
                    VerboseMsg(log, "=== SCM add or edit files");
                    log.DebugCtx(LOG_CTX, "P4 Finalise");
                    // Without an explicit number, an existing changelist is looked up by the
                    // name-and-version string, and that result becomes the default group key.
                    var num = changelistNum == 0 ? Perforce.FindExistingChangelist(p4, appAndVersion) : changelistNum;
                    // Outside changelist mode every file goes into one ScmFinalise call, which
                    // ignores the number.
                    if (!changelist)
                    {
                        ScmFinalise(log, revertUnchanged, totalExportedFilenames.SelectMany(a => a.files.Select(b => b.fileName)), p4, changelist,
                            num, batchScm, changelistDescription: appAndVersion, cause: "", reopen: reopen);
                    }
                    else
                    {
                        // Lsit of filenames to check p4 state on
                        IEnumerable<String> allExportedFilenames = totalExportedFilenames.Select(a => a.source).Where(a => !string.IsNullOrEmpty(a));
                        // Tracking dictionary of all generated file changes to the unique changelists they are in or need to be in
                        var changes = new Dictionary<uint, ExportedInfo>();
                        FileState[] allExportedFileStates = null;
                        // States are fetched in one call for all non-empty sources; with no
                        // sources every info falls to the default key.
                        if (allExportedFilenames.Count() > 0)
                        {
                            allExportedFileStates = FileState.Create(p4, allExportedFilenames.ToArray());
                        }
                        foreach (var info in totalExportedFilenames)
                        {
                            // Sources are matched against client file names ignoring case.
                            var exportedFileState = allExportedFileStates == null ? null : allExportedFileStates.FirstOrDefault(a => string.Compare(a.ClientFilename, info.source, true) == 0);
                            var name = num;
                            var files = info.files;
                            // A source already open in Perforce pulls its outputs into that
                            // changelist. Changelist 0, the default, maps to uint.MaxValue so it
                            // is not read as 0, which ScmFinalise treats as create a new one;
                            // ScmFinalise maps uint.MaxValue back to 0. a.vcxproj open in CL 123
                            // groups under 123; b.vcxproj open in default groups under
                            // uint.MaxValue.
                            if (!forceChange && exportedFileState != null && exportedFileState.OpenAction != FileAction.None)
                            {
                                name = exportedFileState.Changelist;
                                if (name == 0)
                                {
                                    name = uint.MaxValue;
                                }
                            }
                            var key = name;

                            ExportedInfo exists;
                            // Infos sharing a key merge: non-blank sources join with ", " and
                            // files are appended, so one group may carry the source "a.vcxproj,
                            // c.vcxproj".
                            if (changes.TryGetValue(key, out exists))
                            {
                                if (!string.IsNullOrWhiteSpace(info.source))
                                {
                                    if (!string.IsNullOrWhiteSpace(exists.source))
                                    {
                                        exists.source += ", ";
                                    }
                                    exists.source += info.source;
                                }
                                exists.files.AddRange(files);
                            }
                            else
                            {
                                changes[key] = new ExportedInfo() { source = info.source, files = new List<ExportedFile>(files) };
                            }
                        }

                        // One ScmFinalise call per changelist group; the merged source text is
                        // logged as the reason for that changelist unless a number was forced.
                        foreach (var remap in changes)
                        {
                            // Body handling checkout for each changelist
                            ScmFinalise(log, revertUnchanged, remap.Value.files.Select(a => a.fileName), p4, changelist,
                                remap.Key, batchScm, changelistDescription: appAndVersion, cause: forceChange ? "" : remap.Value.source, reopen: reopen);
                        }
                    }
                    log.DebugCtx(LOG_CTX, "..P4 Finalised");
                    VerboseSectionEnd(log);
                }
                catch (P4APIExceptions e)
                {
                    log.ToolException(e, "Unhandled p4 exception ({0} [{1}]).", p4.Port, p4.User);
                }
            }
            return ret;
        }
        /// <summary>
        /// Generate a list of all filenames we expect to be exported.
        /// </summary>
        /// <param name="projGen"></param>
        private static ICollection<ExportedFile> PreCheckoutExportedFiles(bool scm, bool scmPreEdit, bool batchScm, IUniversalLog log,
            ProjectGeneratorHelper projGen)
        {
            // The expected output list is returned in all cases, even when no Perforce work
            // happens, so CompareExportedVsExpected can check it after export.
            ICollection<ExportedFile> filePreExportList = projGen.PreDetermineExportedFiles();
            // A connection is opened only when scm is set and something is expected; with
            // scmPreEdit off the connection is still made but no file is opened.
            if (scm && filePreExportList.Count > 0)
            {
                using (P4 p4 = new P4())
                {
                    p4.CallingProgram = Assembly.GetExecutingAssembly().FullName;
                    bool oldLogValue = P4.Log.Enabled;
                    P4.Log.Enabled = false;
                    p4.Connect();
                    P4.Log.Enabled = oldLogValue;
                    try
                    {
                        log.DebugCtx(LOG_CTX, "P4 pre-edit {0} files", filePreExportList.Count);
                        if (scmPreEdit)
                        {
                            ScmCheckout(log, filePreExportList, p4, batchScm);
                        }
                        log.DebugCtx(LOG_CTX, "..P4 pre-edited");
                    }
                    catch (P4APIExceptions e)
                    {
                        log.ToolExceptionCtx(LOG_CTX, e, "Unhandled p4 exception ({0} [{1}]).", p4.Port, p4.User);
                    }
                }
            }
            return filePreExportList;
        }
        #region Private Methods
        /// <summary>
        /// The Verbose helpers forward to the log under LOG_CTX only when Verbose is set.
        /// </summary>
        private static void VerboseMsg(IUniversalLog log, String message, params Object[] args)
        {
            if (Verbose)
            {
                log.MessageCtx(LOG_CTX, message, args);
            }
        }

        private static void VerboseWarning(IUniversalLog log, String message, params Object[] args)
        {
            if (Verbose)
            {
                log.WarningCtx(LOG_CTX, message, args);
            }
        }

        private static void VerboseProfile(IUniversalLog log, String message, params Object[] args)
        {
            if (Verbose)
            {
                log.ProfileCtx(LOG_CTX, message, args);
            }
        }

        /// <summary>
        /// A section start is a blank line then a rule, and a section end is the reverse, both
        /// shown only in verbose mode.
        /// </summary>
        private static void VerboseSectionStart(IUniversalLog log)
        {
            VerboseMsg(log, " ");
            VerboseMsg(log, "--------------------------------------------------------------------------------");
        }

        private static void VerboseSectionEnd(IUniversalLog log)
        {
            VerboseMsg(log, "--------------------------------------------------------------------------------");
            VerboseMsg(log, " ");
        }

        /// <param name="filename"></param>
        /// <param name="makefiles"></param>
        private static void ParseMakefilesFile(IUniversalLog log, String filename, ICollection<String> makefiles, ref string buildSuite)
        {
            // The list file path is expanded and made absolute against the current directory; a
            // nonexistent file is logged as an error and adds nothing.
            filename = Path.GetFullPath(Environment.ExpandEnvironmentVariables(filename));
            if (!File.Exists(filename))
            {
                log.ErrorCtx(LOG_CTX, "Makefiles file {0} doesn't exist", filename);
                return;
            }
            // The list file itself is registered for the later head check.
            ProjectGeneratorHelper.AddFileToCheckOnHead(filename, log);

            // Blank lines and lines starting with the makefile comment character are skipped. A
            // build-suite line sets buildSuite, later lines overriding earlier ones and the
            // -buildsuite value. A line matching the comment regex contributes its trimmed first
            // group; any other line is added trimmed.
            foreach (String rawLine in File.ReadAllLines(filename))
            {
                String line = rawLine.Trim();
                if (line.Length == 0)
                {
                    continue;
                }
                if (line.StartsWith(Makefile.MAKEFILE_COMMENT_CHAR.ToString()))
                {
                    continue;
                }
                Match buildSuiteMatch = Makefile.BUILD_SUITE_REGEX.Match(line);
                if (buildSuiteMatch.Success && (buildSuiteMatch.Groups.Count > 1))
                {
                    buildSuite = buildSuiteMatch.Groups[1].Value;
                    continue;
                }
                Match m = Makefile.MAKEFILE_COMMENT_REGEX.Match(line);
                if (m.Success && (m.Groups.Count > 1))
                {
                    makefiles.Add(m.Groups[1].Value.Trim());
                    continue;
                }
                // Entries are added without expansion or path resolution here; ConsoleMain expands
                // environment variables when it processes each one.
                makefiles.Add(line);
            }
        }

        /// <param name="allExportedFilenames"></param>
        private static void ScmFinalise(IUniversalLog log, bool revertUnchanged, IEnumerable<String> allExportedFilenames,
            P4 p4, bool useNonDefaultChangelist, uint changelistNum, bool batch = true,
            String changelistDescription = "Project Generated files.", ILogTarget consoleLog = null, String cause = "", bool reopen = true)
        {
            // forceVerbose stays false; it is passed as the second argument to every p4.Run call
            // and gates the per-file success messages.
            bool forceVerbose = false;
            try
            {
                ICollection<String> allFiles = new List<String>();
                // An empty input is an error and returns before any Perforce call.
                if (allExportedFilenames.None())
                {
                    log.ErrorCtx(LOG_CTX, "No exported files");
                    return;
                }
                foreach (String generatedFile in allExportedFilenames)
                {
                    // Names not on disk are logged and dropped; if none remain the method returns.
                    if (!File.Exists(generatedFile))
                    {
                        log.ErrorCtx(LOG_CTX, "A filename could not be found {0}... yet was supposedly exported?!", generatedFile);
                        continue;
                    }
                    allFiles.Add(generatedFile);
                }

                if (allFiles.None())
                {
                    log.ErrorCtx(LOG_CTX, "No exported files exist");
                    return;
                }
                // Local names are mapped through the client view; unmapped files are dropped
                // without a message, and only the depot names drive the rest of the method.
                FileMapping[] allMapped = FileMapping.Create(p4, allFiles.ToArray());
                String[] p4Filenames = allMapped.Where(map => map.Mapped).Select(m => m.DepotFilename).ToArray();

                //Find everything being changed to see if it needs to be checkout/added to p4
                FileState[] allDepotStates = FileState.Create(p4, p4Filenames);
                ICollection<String> addNewFiles = new List<String>();
                ICollection<String> editFiles = new List<String>();
                ICollection<String> revertFiles = new List<String>();

                Changelist changelist = null;
                // In changelist mode a positive number opens that changelist, uint.MaxValue
                // meaning the default one, and 0 creates a new pending changelist with the given
                // description. Outside changelist mode changelist stays null and commands carry no
                // -c.
                if (useNonDefaultChangelist)
                {
                    if (changelistNum > 0)
                    {
                        if (changelistNum == uint.MaxValue)
                        {
                            changelistNum = 0;
                        }

                        changelist = new Changelist(p4, (int)changelistNum);
                        // Only the log message depends on the status; the changelist object is
                        // used below either way.
                        if (changelist.Status == ChangelistState.Pending)
                        {
                            if (!string.IsNullOrEmpty(cause))
                            {
                                log.MessageCtx(LOG_CTX, $"Changelist {changelist.Number} will be used due to {cause}.");
                            }
                            else if (reopen)
                            {
                                log.MessageCtx(LOG_CTX, $"Changelist {changelist.Number} will be used.");
                            }
                            else
                            {
                                log.MessageCtx(LOG_CTX, $"Changelist {changelist.Number} will be used for any new input files.");
                            }
                        }
                        else
                        {
                            log.MessageCtx(LOG_CTX, $"Changelist {changelist.Number} cannot be used because it is not pending.  Current state: {changelist.Status}");
                        }
                    }
                    else
                    {
                        // The new changelist's number feeds the -c arguments of the commands
                        // below.
                        P4PendingChangelist pendingChangelist = p4.CreatePendingChangelist(changelistDescription);
                        changelist = new Changelist(p4, pendingChangelist.Number);
                        log.MessageCtx(LOG_CTX, $"As requested, a changelist has been created: {changelist.Number}");
                    }
                }
                // A depot file is an edit when a matching state, compared ignoring case, has a
                // head action other than none or delete; otherwise it is an add, covering files
                // never submitted or deleted at head. Edits are queued for both batch lists here.
                foreach (String depotFilename in p4Filenames)
                {
                    String action = "add";
                    foreach (FileState fileState in allDepotStates)
                    {
                        if (0 == String.Compare(fileState.DepotFilename, depotFilename, true))
                        {
                            if ((FileAction.None == fileState.HeadAction) ||
                                (FileAction.Delete == fileState.HeadAction))
                            {
                                break;
                            }
                            else
                            {
                                editFiles.Add(depotFilename);
                                revertFiles.Add(depotFilename);
                                action = "edit";
                                break;
                            }
                        }
                    }
                    // In batch mode only adds still need queuing; the commands run once after the
                    // loop.
                    if (batch)
                    {
                        // Store in check state for batched command
                        if (action == "add")
                        {
                            addNewFiles.Add(depotFilename);
                            revertFiles.Add(depotFilename);
                        }
                        continue;
                    }
                    P4RecordSet ret = null;
                    if (changelist != null)
                    {
                        log.MessageCtx(LOG_CTX, "Reopening {0} in CL {1}", depotFilename, changelist.Number);
                        // Reopen moves a file already open elsewhere into the target changelist
                        // before the add or edit runs with -c.
                        if (reopen)
                        {
                            p4.Run("reopen", forceVerbose, new string[] { "-c", changelist.Number.ToString(), depotFilename });
                        }
                        ret = p4.Run(action, forceVerbose, new string[] { "-c", changelist.Number.ToString(), depotFilename });
                    }
                    else
                    {
                        ret = p4.Run(action, forceVerbose, depotFilename);
                    }
                    if (null != ret && ret.Errors.Length > 0)
                    {
                        log.ErrorCtx(LOG_CTX, "An error occurred during p4 {0} {1} ", action, depotFilename);
                        foreach (string err in ret.Errors)
                        {
                            log.ErrorCtx(LOG_CTX, err);
                        }
                    }
                    else
                    {
                        if (forceVerbose)
                        {
                            log.MessageCtx(LOG_CTX, "p4 {0} {1} ok", action, depotFilename);
                        }
                    }

                    // revert -a reverts the file only if it is open and unchanged, so identical
                    // regenerations do not stay open.
                    if (revertUnchanged)
                    {
                        p4.Run("revert", forceVerbose, "-a", depotFilename);
                    }
                }
                // Batch commands are prefixed with -c and the changelist number, or -c default
                // when the number is 0.
                if (batch)
                {
                    P4RecordSet ret = null;
                    if (changelist != null)
                    {
                        if (addNewFiles.Count > 0)
                        {
                            string[] files;
                            
                            if (changelist.Number > 0)
                            {
                                files = new string[] { "-c", changelist.Number.ToString() }.Concat(addNewFiles).ToArray();
                            }
                            else
                            {
                                files = new string[] { "-c", "default" }.Concat(addNewFiles).ToArray();
                            }
                            log.DebugCtx(LOG_CTX, "P4 Reopen & Add {0}", string.Join(",", files));
                            if (reopen)
                            {
                                p4.Run("reopen", forceVerbose, files);
                            }

                            ret = p4.Run("add", forceVerbose, files);
                        }
                        if (editFiles.Count > 0)
                        {
                            string[] files;
                            if (changelist.Number > 0)
                            {
                                files = new string[] { "-c", changelist.Number.ToString() }.Concat(editFiles).ToArray();
                            }
                            else
                            {
                                files = new string[] { "-c", "default" }.Concat(editFiles).ToArray();
                            }
                            log.DebugCtx(LOG_CTX, "P4 Reopen & Edit {0}", string.Join(",", files));
                            if (reopen)
                            {
                                p4.Run("reopen", forceVerbose, files);
                            }

                            ret = p4.Run("edit", forceVerbose, files);
                        }
                    }
                    else
                    {
                        // Without a changelist, add and edit errors are merged into one record set
                        // for the report below.
                        if (addNewFiles.Count > 0)
                        {
                            log.DebugCtx(LOG_CTX, "P4 add {0}", string.Join(",", addNewFiles));
                            ret = p4.Run("add", forceVerbose, addNewFiles.ToArray());
                        }
                        if (editFiles.Count > 0)
                        {
                            log.DebugCtx(LOG_CTX, "P4 edit {0}", string.Join(",", editFiles));
                            P4RecordSet ret2 = p4.Run("edit", forceVerbose, editFiles.ToArray());
                            if (null == ret)
                            {
                                ret = ret2;
                            }
                            else
                            {
                                ret.Errors.AddRange(ret2.Errors);
                            }
                        }
                    }
                    if (null != ret && ret.Errors.Length > 0)
                    {
                        // The error message lists every queued file, not only the ones that
                        // failed.
                        log.ErrorCtx(LOG_CTX, "An error occurred during p4 {0} ", String.Join(",", revertFiles));
                        foreach (string err in ret.Errors)
                        {
                            log.ErrorCtx(LOG_CTX, err);
                        }
                    }
                    else
                    {
                        if (forceVerbose)
                        {
                            log.MessageCtx(LOG_CTX, "p4 {0} ok", String.Join(",", revertFiles));
                        }
                    }
                    // One revert -a covers all queued adds and edits.
                    if (revertFiles.Count > 0 & revertUnchanged)
                    {
                        string[] files = new string[] { "-a" }.Concat(revertFiles).ToArray();
                        log.DebugCtx(LOG_CTX, "P4 Revert unchanged {0}", string.Join(",", files));
                        p4.Run("revert", forceVerbose, files);
                    }
                }
            }
            catch (P4APIExceptions p4Ex)
            {
                log.ToolExceptionCtx(LOG_CTX, p4Ex, "Unhandled p4 exception during ScmFinalise ({0} [{1}]) {2}.", p4.Port, p4.User, p4Ex.Message);
            }
        }

        /// <param name="filenamesKnownPreExport"></param>
        /// <param name="p4"></param>
        private static void ScmCheckout(IUniversalLog log, ICollection<ExportedFile> filenamesKnownPreExport, P4 p4, bool batch = true)
        {
            // Before export only files already at depot head, with a head action other than none
            // or delete, are opened for edit; new files are left for ScmFinalise to add after
            // export, and paths outside the client view are dropped by the mapping.
            ICollection<String> batchNames = new List<String>();
            try
            {
                //Find everything being checked out to see if it needs to be checkout out/added to p4
                var mapping = FileMapping.Create(p4, filenamesKnownPreExport.Select(a => a.fileName).ToArray()).Where(map => map.Mapped).Select(map => map.DepotFilename);
                FileState[] allDepotStates = FileState.Create(p4, mapping.ToArray());

                // Batch mode gathers names for a single edit command; otherwise each file is
                // edited at once and its errors logged separately.
                foreach (String preFile in mapping)
                {
                    foreach (FileState fileState in allDepotStates)
                    {
                        if (0 == String.Compare(fileState.DepotFilename, preFile, true))
                        {
                            if ((FileAction.None == fileState.HeadAction) ||
                            (FileAction.Delete == fileState.HeadAction))
                            {
                                break;
                            }
                            else
                            {
                                if (batch)
                                    batchNames.Add(preFile);
                                else
                                {
                                    if (ProjectGeneratorHelper.TRACE)
                                    {
                                        log.MessageCtx(LOG_CTX, "Edit {0}", preFile);
                                    }
                                    P4RecordSet ret = p4.Run("edit", false, preFile);
                                    if (null != ret && ret.Errors.Length > 0)
                                    {
                                        log.ErrorCtx(LOG_CTX, "An error occurred during p4 {0} ", preFile);
                                        foreach (string err in ret.Errors)
                                        {
                                            log.ErrorCtx(LOG_CTX, err);
                                        }
                                    }
                                }
                                break;
                            }
                        }
                    }
                }
                if (batch && batchNames.Count > 0)
                {
                    if (ProjectGeneratorHelper.TRACE)
                    {
                        log.DebugCtx(LOG_CTX, "Edit {0}", string.Join(",", batchNames));
                    }
                    P4RecordSet ret = p4.Run("edit", false, batchNames.ToArray());
                    if (null != ret && ret.Errors.Length > 0)
                    {
                        log.ErrorCtx(LOG_CTX, "An error occurred during p4 edit {0} ", string.Join(",", batchNames));
                        foreach (string err in ret.Errors)
                        {
                            log.ErrorCtx(LOG_CTX, err);
                        }
                    }
                }
            }
            catch (P4APIExceptions p4Ex)
            {
                log.ToolExceptionCtx(LOG_CTX, p4Ex, "Unhandled p4 exception during ScmCheckout ({0} [{1}]) {2}.", p4.Port, p4.User, p4Ex.Message);
            }
        }

        private static IList<String> GetMakefiles(IUniversalLog log,  CommandOptions commandLineArgumentProvider, ref string buildSuite)
        {
            // Trailing arguments may hold several paths separated by ';', empty pieces ignored;
            // "a.makefiles;b.makefile" parses a.makefiles as a list and adds the full path of
            // b.makefile.
            IList<String> unparsedMakefileInput = new List<String>();

            Char[] delims = new Char[] { ';' };
            foreach (String unparsedInput in commandLineArgumentProvider.TrailingArguments)
            {
                String[] files = unparsedInput.Split(delims, StringSplitOptions.RemoveEmptyEntries);
                foreach (String file in files)
                {
                    // Each piece is expanded and made absolute against the current directory.
                    string unparsedInputFilenameExpanded = Path.GetFullPath(Environment.ExpandEnvironmentVariables(file));
                    string makefile = Path.IsPathRooted(unparsedInputFilenameExpanded) ? unparsedInputFilenameExpanded : Path.Combine(Directory.GetCurrentDirectory(), unparsedInputFilenameExpanded);

                    // The extension test uses the raw piece, ignoring case, so any extension
                    // containing "makefiles" marks a list file.
                    if (Path.GetExtension(file).ToLower().Contains("makefiles"))
                    {
                        ParseMakefilesFile(log, makefile, unparsedMakefileInput, ref buildSuite);
                    }
                    else
                    {
                        unparsedMakefileInput.Add(makefile);
                    }
                }
            }
            return unparsedMakefileInput;
        }

        /// <summary>
        /// Both passes compare names case-sensitively, checking each list against the other.
        /// </summary>
        private static void CompareExportedVsExpected(IUniversalLog log, ProjectGeneratorHelper projGen, IEnumerable<ExportedFile> exportFilenamesKnownPreExport)
        {
            // An expected file that was not exported is an error, which later gives exit code 1.
            foreach (ExportedFile preFile in exportFilenamesKnownPreExport)
            {
                bool found = false;
                foreach (ExportedFile postFile in projGen.ExportedFilenames)
                {
                    if (0 == String.Compare(preFile.fileName, postFile.fileName, false))
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    log.ErrorCtx(LOG_CTX, "Filename {0} was expected to be exported but was not.", preFile.fileName);
                }
            }
            // An unexpected export only warns, and not at all when its name contains "guid" in any
            // case.
            foreach (ExportedFile postFile in projGen.ExportedFilenames)
            {
                bool found = false;
                foreach (ExportedFile preFile in exportFilenamesKnownPreExport)
                {
                    if (0 == String.Compare(preFile.fileName, postFile.fileName, false))
                    {
                        found = true;
                        break;
                    }
                }
                if ((!found) && !postFile.fileName.ToLower().Contains("guid"))
                {
                    log.WarningCtx(LOG_CTX, "Filename {0} was exported but was not expected.", postFile.fileName);
                }
            }
        }
        #endregion // Private Methods
    }

}
