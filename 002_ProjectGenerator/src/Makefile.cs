/*
 * Turns a text makefile, together with every makefile it includes or finds under its Directory
 * blocks, into an in-memory Project and Solution, then drives the configured exporters to clean or
 * write the generated files. Import runs PreProcess, which flattens all makefiles into one list of
 * lines wrapped in generated Makefile and Directory scopes. It then runs ParseEachLine, which
 * walks that list with a scope stack to build targets, directories, files, settings and rule
 * lists. Import must run first, because ProcessRules, PostProcessRules, RunExporterRules, DoClean
 * and DoExport all work on what it fills. Throughout, dirStack stands in for the current directory
 * and makefileStack names the makefile being parsed.
 */
using RSG.Base.Logging;
using RSG.Base.Extensions;
using RSG.Base.Logging.Universal;
using RSG.SourceControl.Perforce;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ProjectGenerator.Independent;
using ProjectGenerator.Utils;

#pragma warning disable 219, 219

namespace ProjectGenerator
{
    internal partial class Makefile : IProjectImporter
    {
        #region Static config

        /// <summary>
        /// Static, so each constructor call replaces it, and every Makefile instance logs through
        /// the logger passed to the most recent constructor.
        /// </summary>
        private static IUniversalLog Log { get; set; }

        #endregion Static config

        #region Constructors

        /// <summary>
        /// Every collection is created here, so the parse methods can add to them without null
        /// checks. The mangle string is kept for the exporters that ParseExporterScope constructs,
        /// and Solution shares the same logger.
        /// </summary>
        public Makefile(IUniversalLog log, String mangle)
        {
            Log = log;
            Project = new Project();
            Rules = new List<MakeRule>();
            Properties = new List<MakeRule>();
            ExporterRules = new List<MakeRule>();
            Exporters = new List<IProjectExporter>();
            MakefilesDiscovered = new List<string>();
            Mangle = mangle; // For mangling the generated project file
            Solution = new Solution(Log);
            SolutionRules = new SolutionRules();
            // A set, so a makefile reached through several Include lines is listed once. Parse
            // later adds each entry to the _projgen folder and, when the solution is valid, to its
            // solution items.
            IncludedFiles = new HashSet<string>(PathComparer.IgnoreCase);
        }

        #endregion Constructors

        #region Fields

        /// <summary>
        /// Incremented once per line in both passes of ParseEachLine, the RootDirectory scan and
        /// the main loop, so a line can be counted twice. PrintStats reports it.
        /// </summary>
        private int _linesParsed;
        /// <summary>
        /// Incremented by the Match and MatchRegex helpers and by the MatchX methods that run a
        /// compiled regex themselves. Regex calls made elsewhere, such as in
        /// MatchSolutionProjectScope, are not counted.
        /// </summary>
        private int _regexesProcessed;
        /// <summary>
        /// Stands in for the process current directory. PushCurrentDirectory and
        /// PopCurrentDirectory bracket each makefile, SetCurrentDirectory replaces the top entry,
        /// and GetCurrentDirectory reads it. Relative Include, library and solution project paths
        /// are resolved against its top.
        /// </summary>
        private Stack<String> dirStack = new Stack<String>();
        /// <summary>
        /// Pushed with the path from each generated Makefile scope header and popped when that
        /// MakefileScope closes in ParseEachLine. Peek supplies the makefile named in
        /// duplicate-file warnings and the key under which missing files are recorded. Stack.Peek
        /// throws on an empty stack; file lines always follow the Makefile header that PreProcess
        /// writes around every makefile.
        /// </summary>
        private Stack<String> makefileStack = new Stack<String>();
        /// <summary>
        /// Maps a makefile path to the file paths CheckMissing could not find for it.
        /// AddMissingFile fills it, and keys compare ordinally without case.
        /// </summary>
        public Dictionary<string, List<string>> missingFiles = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

        #endregion Fields

        #region Properties

        /// <summary>
        /// Filled by the parse; its Targets list decides which targets the setting lines reach, and
        /// its Directories list holds the file tree.
        /// </summary>
        public Project Project { get; set; }
        public Solution Solution { get; set; }
        /// <summary>
        /// Rules from Rules, Condition and Action scopes that have no exporter condition.
        /// ProcessRules hands them to Project.ProcessRules, and ParseActionScope and
        /// AddIncludePathRuled also append here.
        /// </summary>
        private List<MakeRule> Rules { get; set; }
        /// <summary>
        /// Rules declared inside an ExporterRules scope. ProcessExporterRules applies them to each
        /// exporter's project after stamping that exporter's type and language on its targets.
        /// </summary>
        private List<MakeRule> ExporterRules { get; set; }
        /// <summary>
        /// Regex rule lists collected from the solution sub-scopes. ProcessRules applies them to
        /// the solution, and ProcessSolutionExporterRules applies them again with each exporter's
        /// type.
        /// </summary>
        private SolutionRules SolutionRules { get; set; }
        /// <summary>
        /// Rules found directly inside a Properties scope. ProcessRules runs them against the
        /// Solution, not the Project.
        /// </summary>
        private List<MakeRule> Properties { get; set; }

        /// <summary>
        /// Filled from the lines of an Exporters scope. The ExportsProjects and ExportsSolutions
        /// flags decide which of the two export passes an exporter joins; an exporter with both
        /// joins both.
        /// </summary>
        public List<IProjectExporter> Exporters { get; set; }

        /// <summary>
        /// Makefiles already inlined by PreProcessDirSearch, so a directory tree searched from
        /// several places contributes each makefile once.
        /// </summary>
        private List<String> MakefilesDiscovered { get; set; }

        // These are the line numbers, etc. of the currently parsed makefile and it's INCLUDEs.
        private ICollection<String> IncludedFiles { get; set; }

        /// <summary>
        /// Maps each library path added by ParseLibrariesScope to the full path of a makefile found
        /// beside it. Libraries without such a makefile get no entry.
        /// </summary>
        public Dictionary<string, string> dependentLibraries { get; set; } = new Dictionary<string, string>(PathComparer.IgnoreCase);

        /// <summary>
        /// Passed unchanged to ExporterExtensions.Construct for every exporter created from the
        /// Exporters scope.
        /// </summary>
        private String Mangle
        {
            get;
            set;
        }

        #endregion Properties

        #region Helper methods

        /// <summary>
        /// Master trace switch taken from ProjectGeneratorHelper.TRACE. Trace() logs only when it
        /// is set, and the flags below derive from it.
        /// </summary>
        private static readonly bool TRACE_MAKE = ProjectGeneratorHelper.TRACE;
        private static readonly bool TRACE_MAKEFILENAMES = TRACE_MAKE;
        /// <summary>
        /// Combined with the literal false, so this flag and the next three stay off whatever
        /// TRACE_MAKE is; changing the literal switches each one on.
        /// </summary>
        private static readonly bool TRACE_MAKELINES = TRACE_MAKE && false;
        private static readonly bool TRACE_PREPROCESS_MAKELINES = TRACE_MAKE && false;
        private static readonly bool TRACE_SOURCE_FILENAMES = TRACE_MAKE && false;
        private static readonly bool TRACE_SCOPESTACK = TRACE_MAKE && false; // This is for debugging scope creation and desruction.
        /// <summary>
        /// Spaces of indent per nesting level in preprocessed lines. The indent does not affect
        /// parsing, because every pattern allows leading whitespace.
        /// </summary>
        private static readonly int PREPROCESS_INDENT = 2;
        /// <summary>
        /// Spaces of indent per depth in IndentString, which is used only for trace output.
        /// </summary>
        private static readonly int TRACE_INDENT = 2;
        /// <summary>
        /// Gates WarnOnNonExistentFile; while this is false, that method does nothing.
        /// </summary>
        private static readonly bool WARN_IF_SRC_FILES_DONT_EXIST = false;
        /// <summary>
        /// When true, Parse writes the flattened lines next to the root makefile under its name
        /// plus the .preprocessed suffix.
        /// </summary>
        private static readonly bool WRITE_PREPROCESSED_FILES = false;

        /// <summary>
        /// Name of the virtual folder that PopulateParserFileArtefacts adds under each second-level
        /// directory to hold generated parser headers.
        /// </summary>
        private static readonly String PARSER_DIR = "[Parser Files]";
        /// <summary>
        /// Suffix appended to a parsed file's path to name its generated header.
        /// WarnOnNonExistentFile also uses it to excuse missing headers.
        /// </summary>
        private static readonly String PARSER_HDR = "_parser.h";
        /// <summary>
        /// A force include whose path contains this fragment is moved to the front of the list by
        /// OrderForceIncludes.
        /// </summary>
        private static readonly String PRIORITY_FORCEINCLUDE = @"\forceinclude\";
        /// <summary>
        /// Legacy makefile name searched for by PreProcessDirSearch; it is used only when no
        /// *.makefile file exists in the same folder.
        /// </summary>
        private static readonly String DEPRECATED_MEGA_PROJECT_MAKEFILE = @"makefile.txt";
        /// <summary>
        /// Pattern that PreProcessDirSearch tries first in each searched folder; only the first
        /// file returned is inlined.
        /// </summary>
        private static readonly String MEGA_PROJECT_MAKEFILE_PATTERN = @"*.makefile";
        /// <summary>
        /// Starts a comment in makefile lines. The generated scope strings also end with it, so any
        /// text written after them is stripped as a comment.
        /// </summary>
        public static readonly char MAKEFILE_COMMENT_CHAR = '#';

        // .preprocessed is ignored by perforce !!!
        private static readonly String PREPROCESSED_FILETYPE = ".preprocessed";

        /// <summary>
        /// Platform key that AddEmbeddedLibPlatform treats as matching every target.
        /// </summary>
        private static readonly String PLATFORM_ALL = "All";

        /// <summary>
        /// LoadUnityConfig returns early for any project path whose lower-cased extension contains
        /// this text.
        /// </summary>
        private static readonly String BUILD_FILE_EXTENSION = "build";
        /// <summary>
        /// Replaces the makefile's own extension to find its unity configuration, so a.makefile
        /// gives a.unity.
        /// </summary>
        private static readonly String UNITY_CFG_FILE_EXTENSION = ".unity";

        /// <summary>
        /// The keys below are put into MAKEFILE_KEYVAL_REGEX by MatchKeyVal, which matches them
        /// case-sensitively and needs whitespace after the key. Because of that whitespace, Include
        /// never matches an IncludePath line and Project never matches a ProjectType line.
        /// </summary>
        private static readonly String MAKEFILE_INCLUDE = "Include";
        private static readonly String MAKEFILE_ROOT_DIRECTORY = "RootDirectory";
        private static readonly String MAKEFILE_INCLUDE_PATH = "IncludePath";
        private static readonly String MAKEFILE_RESOURCE_INCLUDE_PATH = "ResourceIncludePath";
        private static readonly String MAKEFILE_FORCE_INCLUDE = "ForceInclude";
        private static readonly String MAKEFILE_PROJECT = "Project";
        private static readonly String MAKEFILE_MAKEFILE = "Makefile";
        private static readonly String MAKEFILE_PROJECTTYPE = "ProjectType";
        private static readonly String MAKEFILE_CONFIGURATIONTYPE = "ConfigurationType";
        private static readonly String MAKEFILE_TITLEID = "TitleId";
        private static readonly String MAKEFILE_ADDITIONAL_SECTIONS = "AdditionalSections";
        private static readonly String MAKEFILE_FRAMEWORK_VERSION = "FrameworkVersion";
        private static readonly String MAKEFILE_OUTPUT_PATH = "OutputPath";
        private static readonly String MAKEFILE_OUTPUT_FILENAME = "OutputFilename";
        private static readonly String MAKEFILE_TARGET_EXT = "TargetExt";
        private static readonly String MAKEFILE_TARGET_NAME = "TargetName";
        private static readonly String MAKEFILE_OVERRIDE_OUTPUT_FILENAME = "OverrideOutputFilename";
        private static readonly String MAKEFILE_PLATFORM_TOOLSET = "PlatformToolset";
        private static readonly String MAKEFILE_TEMPLATE = "Template";
        public static readonly String MAKEFILE_BUILD_TEMPLATE = "BuildTemplate";
        /// <summary>
        /// ParserExtract and ParserIgnore are matched by MatchRegex as unanchored, case-insensitive
        /// patterns, so any line that contains the word anywhere counts.
        /// </summary>
        private static readonly String MAKEFILE_PARSER_EXTRACT = "ParserExtract";
        private static readonly String MAKEFILE_PARSER_IGNORE = "ParserIgnore";
        private static readonly String MAKEFILE_LANGUAGE = "ForceLanguage";
        private static readonly String MAKEFILE_IOS_PRODUCT_NAME = "IOSProductName";
        private static readonly String MAKEFILE_IOS_DEPLOYMENT_TARGET = "IOSDeploymentTarget";
        private static readonly String MAKEFILE_IOS_APPSTORELANGUAGES = "IOSAppStorelanguages";
        private static readonly String MAKEFILE_IOS_APPICONFOLDER = "IOSAppIconFolder";
        private static readonly String MAKEFILE_IOS_LAUNCHIMAGEFOLDER = "IOSLaunchImageFolder";
        private static readonly String MAKEFILE_IOS_ORIENTATIONS_IPHONE = "IOSSupportedOrientationsIPhone";
        private static readonly String MAKEFILE_IOS_ORIENTATIONS_IPAD = "IOSSupportedOrientationsIPad";

        /// <summary>
        /// Keys for makefile-project command lines. Each value is copied to Settings.Make on every
        /// target that exists when the line is parsed.
        /// </summary>
        private static readonly String MAKEFILE_MAKE_BUILD_COMMAND_LINE = "MakeBuildCommandLine";
        private static readonly String MAKEFILE_MAKE_REBUILD_COMMAND_LINE = "MakeReBuildCommandLine";
        private static readonly String MAKEFILE_MAKE_CLEAN_COMMAND_LINE = "MakeCleanCommandLine";
        private static readonly String MAKEFILE_MAKE_OUTPUT = "MakeOutput";
        private static readonly String MAKEFILE_MAKE_PREPROCESSOR_DEFINITIONS = "MakePreprocessorDefinitions";
        private static readonly String MAKEFILE_MAKE_INCLUDE_SEARCH_PATH = "MakeIncludeSearchPath";
        private static readonly String MAKEFILE_MALE_FORCED_INCLUDES = "MakeForcedIncludes";
        private static readonly String MAKEFILE_MAKE_ASSEMBLY_SEARCH_PATH = "MakeAssemblySearchPath";
        private static readonly String MAKEFILE_MAKE_FORCED_USING_ASSEMBLIES = "MakeForcedUsingAssemblies";
        private static readonly String MAKEFILE_MAKE_ADDITIONAL_OPTIONS = "MakeAdditionalOptions";

        /// <summary>
        /// Keys whose values are copied to Settings.General on every existing target.
        /// PlatformTargetsFound is the only one parsed, as a Boolean.
        /// </summary>
        private static readonly String MAKEFILE_WINDOWS_TARGET_PLATFORM_VERSION = "WindowsTargetPlatformVersion";
        private static readonly String MAKEFILE_DISABLE_FAST_UP_TO_DATE_CHECK = "DisableFastUpToDateCheck";
        private static readonly String MAKEFILE_PREFERRED_TOOL_ACHITECTURE = "PreferredToolArchitecture";
        private static readonly String MAKEFILE_VC_TOOLS_VERSION = "VCToolsVersion";
        private static readonly String MAKEFILE_APPLICATION_ENVIRONMENT = "ApplicationEnvironment";
        private static readonly String MAKEFILE_PLATFORM_TARGETS_FOUND = "PlatformTargetsFound";
        private static readonly String MAKEFILE_KEYWORD = "Keyword";

        /// <summary>
        /// Shared options for the compiled patterns below. Matching ignores case, unlike the string
        /// patterns built by MatchKeyVal.
        /// </summary>
        public static readonly RegexOptions REGEX_OPTIONS = (RegexOptions.IgnoreCase | RegexOptions.Compiled);
        // This is for parsing out <anything> <<anything>> <anything> lines which are used to
        // override build configuration mega project settings (same as if we were patching an INI file)
        public static readonly Regex BRACKETS_REGEX = new Regex(@"^\s*([^<^>]*)<([^<^>]*)>(.*)$", REGEX_OPTIONS);

        // These are unity-specific, and parse unity files as if they were makefiles.
        private static readonly Regex UNITY_REGEX_ENABLED = new Regex(@"^\s*set\s*enabled\s*(.*)$", REGEX_OPTIONS);
        /// <summary>
        /// Matches 'set exclude' followed by a space-separated list of names, which LoadUnityConfig
        /// lower-cases and adds to the unity exclusions.
        /// </summary>
        private static readonly Regex UNITY_REGEX_EXCLUDE = new Regex(@"^\s*set\s*exclude\s*(.*)$", REGEX_OPTIONS);
        /// <summary>
        /// Splits a unity line into a directory token, an optional regex token, a third token that
        /// LoadUnityConfig does not read, and the remainder, which is searched for LTCG_DISABLE.
        /// </summary>
        private static readonly Regex UNITY_REGEX_COMPILATION_UNIT = new Regex(@"^\s*(\S*)\s*(\S*)\s*(\S*)\s*(.*)$", REGEX_OPTIONS);
        /// <summary>
        /// Placeholder in UNITY_EMPTY_REGEXP that LoadUnityConfig replaces with the line's
        /// directory token.
        /// </summary>
        private static readonly String UNITY_FOLDER_TOKEN = "FOLDER_TOKEN";
        /// <summary>
        /// Default pattern used when a unity line gives no regex. It accepts .cpp or .c paths under
        /// the named folder, optionally behind segments made of dots or a drive letter. With
        /// directory core it matches ../core/a.cpp and core/x/b.c but not src/core/a.cpp.
        /// </summary>
        private static readonly String UNITY_EMPTY_REGEXP = @"^(((\.*|\w:)\/)*)(FOLDER_TOKEN)\/(.*)(\.)(cpp|c)$";

        // This is for parsing out "build <SLN_FILE>" lines which are used to create unified solution files.
        public static readonly Regex BUILD_SUITE_REGEX = new Regex(@"\s*build (.+)\s*", REGEX_OPTIONS);

        // This is for parsing out notFile.cpp:[LTCG_DISABLE] or maybe [..] in the future
        public static readonly Regex FILENAME_REGEX = new Regex(@"\[!([^\]]*)\]", REGEX_OPTIONS);
        /// <summary>
        /// Has no groups, so a successful match always reports a Groups.Count of 1, which the
        /// checks in LoadUnityConfig depend on.
        /// </summary>
        private static readonly Regex LTCG_REGEX_DISABLE = new Regex(@"LTCG_DISABLE", REGEX_OPTIONS);

        /// <summary>
        /// Opens an Action scope written as 'Action &lt;property path&gt; {'. The captured path
        /// becomes the property that the scope's bare assignment lines set.
        /// </summary>
        private static readonly Regex MAKEFILE_ACTION_REGEX = new Regex(@"^\s*Action\s+(.*){\s*$", REGEX_OPTIONS);
        /// <summary>
        /// A line inside an Action scope that carries its own condition, written '[cond] op value'.
        /// The quotes are optional and the value stops at the first quote.
        /// </summary>
        private static readonly Regex MAKEFILE_ACTIONLESS_RULE_REGEX = new Regex(@"^\s*\[([^\]]*)\]\s*(\+=|\<\<|\>\>|=)\s*'*([^']*)'*.*$", REGEX_OPTIONS);
        /// <summary>
        /// A line inside an Action scope with no condition, written 'op value', for example += 'x'.
        /// </summary>
        private static readonly Regex MAKEFILE_ASSIGNMENT_RULE_REGEX = new Regex(@"^\s*(\+=|\<\<|\>\>|=)\s*'*([^']*)'*.*$", REGEX_OPTIONS);
        private static readonly Regex MAKEFILE_BLANK_LINE = new Regex(@"^\s*$", REGEX_OPTIONS);
        private static readonly Regex MAKEFILE_BUILD_CONFIG_REGEX = new Regex(@"^\s*(.*)\s*$", REGEX_OPTIONS);
        /// <summary>
        /// Opens a Condition scope written 'Condition [expr] {'; the bracket text becomes part of
        /// the condition of every rule inside.
        /// </summary>
        public static readonly Regex MAKEFILE_CONDITION_REGEX = new Regex(@"^\s*Condition\s+\[([^\]]*)\]\s*{\s*$", REGEX_OPTIONS);
        /// <summary>
        /// Opens an ExporterRules scope; its bracket text is added as a condition to every rule
        /// inside it.
        /// </summary>
        private static readonly Regex MAKEFILE_EXPORTER_RULES_REGEX = new Regex(@"^\s*ExporterRules\s*\[([^\]]*)\]\s*{\s*$", REGEX_OPTIONS);
        /// <summary>
        /// 'Config &lt;name&gt;' creates one Target for that name under the current NewPlatform
        /// name.
        /// </summary>
        private static readonly Regex MAKEFILE_CONFIG_REGEX = new Regex(@"^\s*Config\s+(.*)$", REGEX_OPTIONS);
        /// <summary>
        /// Each of these four captures everything after its keyword, quotes included, for the
        /// current custom command.
        /// </summary>
        private static readonly Regex MAKEFILE_CUSTOM_FILE_COMMAND_REGEX = new Regex(@"^\s*Command(.*)\s*$", REGEX_OPTIONS);
        private static readonly Regex MAKEFILE_CUSTOM_FILE_DEPS_REGEX = new Regex(@"^\s*Dependencies(.*)\s*$", REGEX_OPTIONS);
        private static readonly Regex MAKEFILE_CUSTOM_FILE_DESC_REGEX = new Regex(@"^\s*Description(.*)\s*$", REGEX_OPTIONS);
        private static readonly Regex MAKEFILE_CUSTOM_FILE_OUTPUTS_REGEX = new Regex(@"^\s*Outputs(.*)\s*$", REGEX_OPTIONS);
        /// <summary>
        /// The same pattern as MAKEFILE_CUSTOM_FILENAME_SCOPE_REGEX: a single token followed by
        /// '{'.
        /// </summary>
        private static readonly Regex MAKEFILE_CUSTOM_FILENAME_PLATFORM_SCOPE_REGEX = new Regex(@"^\s*(\S*)\s+{\s*$", REGEX_OPTIONS);
        /// <summary>
        /// Catch-all inside a Custom scope: any line not taken by an earlier test is treated as a
        /// custom file name.
        /// </summary>
        private static readonly Regex MAKEFILE_CUSTOM_FILENAME_REGEX = new Regex(@"^\s*(.*)\s*$", REGEX_OPTIONS);
        /// <summary>
        /// Custom file header inside a Custom scope, one token then '{'. A 'Platform X {' line has
        /// two tokens, so it does not match.
        /// </summary>
        private static readonly Regex MAKEFILE_CUSTOM_FILENAME_SCOPE_REGEX = new Regex(@"^\s*(\S*)\s+{\s*$", REGEX_OPTIONS);
        /// <summary>
        /// Opens a Custom scope with the literal 'Custom {'.
        /// </summary>
        private static readonly Regex MAKEFILE_CUSTOM_REGEX = new Regex(@"^\s*Custom\s+{\s*$", REGEX_OPTIONS);
        /// <summary>
        /// Also matches the 'Define NAME = VALUE' form, which is why MatchDefine tries the value
        /// pattern first.
        /// </summary>
        private static readonly Regex MAKEFILE_DEFINE_REGEX = new Regex(@"^\s*Define\s+(.*)\s*$", REGEX_OPTIONS);
        /// <summary>
        /// Greedy on the name, so 'Define A=B=C' gives the name A=B and the value C.
        /// </summary>
        private static readonly Regex MAKEFILE_DEFINE_VAL_REGEX = new Regex(@"^\s*Define\s+(.*)\s*=\s*(.*)\s*$", REGEX_OPTIONS);
        private static readonly Regex MAKEFILE_RESOURCE_DEFINE_REGEX = new Regex(@"^\s*ResourceDefine\s+(.*)\s*$", REGEX_OPTIONS);
        private static readonly Regex MAKEFILE_RESOURCE_DEFINE_VAL_REGEX = new Regex(@"^\s*ResourceDefine\s+(.*)\s*=\s*(.*)\s*$", REGEX_OPTIONS);
        /// <summary>
        /// The 'Directory {' block, handled only by PreProcess, which expands each listed directory
        /// into the makefiles found under it.
        /// </summary>
        private static readonly Regex MAKEFILE_DIRECTORIES_REGEX = new Regex(@"^\s*Directory\s*\{\s*$", REGEX_OPTIONS);
        private static readonly Regex MAKEFILE_DIRECTORY_DIR_REGEX = new Regex(@"^\s*(.*)\s*$", REGEX_OPTIONS);
        /// <summary>
        /// 'Directory &lt;path&gt; ...' with the path in group 2. It would also match 'Directory {'
        /// with '{' as the path, so ParseNewScopes tests the block form before this one.
        /// </summary>
        private static readonly Regex MAKEFILE_DIRECTORY_REGEX = new Regex(@"^\s*(Directory)\s+(\S+)(.*)$", REGEX_OPTIONS);
        private static readonly Regex MAKEFILE_EMBEDDED_LIB_PLATFORM_REGEX = new Regex(@"^\s*EmbeddedLib(\S*)\s*(.*)\s*$", REGEX_OPTIONS);
        /// <summary>
        /// Scope form ending in '{'. Each line inside names a config for which the library is
        /// added.
        /// </summary>
        private static readonly Regex MAKEFILE_EMBEDDED_LIB_PLATFORM_SCOPE_REGEX = new Regex(@"^\s*EmbeddedLib(\S*)\s*(.*)\s*\{\s*$", REGEX_OPTIONS);
        /// <summary>
        /// A line holding only '}' closes the innermost scope; what closing does depends on that
        /// scope's type.
        /// </summary>
        private static readonly Regex MAKEFILE_ENDSCOPE_REGEX = new Regex(@"^\s*\}\s*$", REGEX_OPTIONS);
        private static readonly Regex MAKEFILE_EXPORTER_REGEX = new Regex(@"^\s*(.*)\s*$", REGEX_OPTIONS);
        private static readonly Regex MAKEFILE_EXPORTERS_REGEX = new Regex(@"^\s*Exporters\s+(.*){\s*$", REGEX_OPTIONS);
        /// <summary>
        /// 'Files' with optional braces opens a FileScope. Lines inside it fall through to the
        /// generic file match.
        /// </summary>
        private static readonly Regex MAKEFILE_FILE_REGEX = new Regex(@"^\s*Files\s*\{*\s*$", REGEX_OPTIONS);
        private static readonly Regex MAKEFILE_REFERENCES_REGEX = new Regex(@"^\s*References\s*\{*\s*$", REGEX_OPTIONS);
        private static readonly Regex MAKEFILE_PROJECTREFERENCES_REGEX = new Regex(@"^\s*ProjectReferences\s*\{*\s*$", REGEX_OPTIONS);
        /// <summary>
        /// A file line must be a single token with no spaces; anything else is reported as not
        /// parsed.
        /// </summary>
        private static readonly Regex MAKEFILE_FILENAME_REGEX = new Regex(@"^\s*(\S*)\s*$", REGEX_OPTIONS);
        /// <summary>
        /// A reference with optional surrounding double quotes; quotes inside the name are excluded
        /// from the capture.
        /// </summary>
        private static readonly Regex MAKEFILE_REFERENCE_REGEX = new Regex(@"^\s*""?([^""]*)""?\s*$", REGEX_OPTIONS);
        private static readonly Regex MAKEFILE_PROJECTREFERENCE_REGEX = new Regex(@"^\s*""?([^""]*)""?\s*$", REGEX_OPTIONS);
        /// <summary>
        /// Checked before the plain project-reference pattern, which would otherwise keep the
        /// NOCOPYLOCAL suffix as part of the path.
        /// </summary>
        private static readonly Regex MAKEFILE_PROJECTREFERENCE_NOCOPYLOCAL_REGEX = new Regex(@"^\s*""?([^""]*)""?\s*NOCOPYLOCAL\s*$", REGEX_OPTIONS);
        /// <summary>
        /// 'Folder &lt;name&gt;' opens a virtual folder; the name is group 2.
        /// </summary>
        private static readonly Regex MAKEFILE_FOLDER_REGEX = new Regex(@"^\s*(Folder)\s+(\S+)(.*)$", REGEX_OPTIONS);
        private static readonly Regex MAKEFILE_INCLUDEFILE_REGEX = new Regex(@"^\s*Include\s+(.*)\s*$", REGEX_OPTIONS);
        /// <summary>
        /// 'IncludePath[&lt;cond&gt;] &lt;path&gt;' adds an include path only where the condition
        /// holds, through AddIncludePathRuled.
        /// </summary>
        private static readonly Regex MAKEFILE_INCLUDEPATH_RULED_REGEX = new Regex(@"^\s*IncludePath\[(\S*)\]\s*(.*)\s*$", REGEX_OPTIONS);
        /// <summary>
        /// Format template for MatchKeyVal. The key is inserted as raw regex text, and the value is
        /// the rest of the line.
        /// </summary>
        private static readonly String MAKEFILE_KEYVAL_REGEX = @"^\s*{0}\s+(.*)$";
        private static readonly Regex MAKEFILE_LIBRARIES_REGEX = new Regex(@"^\s*Libraries\s*{\s*$", REGEX_OPTIONS);
        private static readonly Regex MAKEFILE_LIBRARY_REGEX = new Regex(@"^\s*(.*)\s*$", REGEX_OPTIONS);
        /// <summary>
        /// Matches the 'Makefile &lt;path&gt; {' line written by PreProcess. The named group is the
        /// pattern's only group, so it is group 1, and its greedy capture runs up to the last '{'.
        /// </summary>
        private static readonly Regex MAKEFILE_MAKEFILE_REGEX = new Regex(@"^\s*Makefile\s*(?<file>[\s\S]+)?\s*\{.*$", REGEX_OPTIONS);
        private static readonly Regex MAKEFILE_NEW_PLATFORM_REGEX = new Regex(@"^\s*NewPlatform\s+(.*){\s*$", REGEX_OPTIONS);
        /// <summary>
        /// A bare '{' is skipped by ParseEachLine. Scopes are opened by their header lines, so a
        /// brace on its own line carries no meaning.
        /// </summary>
        private static readonly Regex MAKEFILE_OPEN_SCOPE = new Regex(@"^\s*{\s*$", REGEX_OPTIONS);
        private static readonly Regex MAKEFILE_PARSE_REGEX = new Regex(@"^\s*Parse\s*\{*\s*$", REGEX_OPTIONS);
        /// <summary>
        /// 'Parse &lt;dir&gt; {' opens a ParserDirScope, whose files carry &lt;dir&gt; as their
        /// parser directory.
        /// </summary>
        private static readonly Regex MAKEFILE_PARSE_DIR_REGEX = new Regex(@"^\s*Parse\s+([^\{]+)\s*\{*\s*$", REGEX_OPTIONS);
        /// <summary>
        /// 'Platform &lt;name&gt; {' inside a Custom scope starts a per-platform custom command.
        /// </summary>
        private static readonly Regex MAKEFILE_PLATFORM_REGEX = new Regex(@"^\s*Platform\s+(.*){\s*$", REGEX_OPTIONS);
        private static readonly Regex MAKEFILE_PROJECT_SCOPE_REGEX = new Regex(@"^\s*Project\s+(.*){\s*$", REGEX_OPTIONS);
        /// <summary>
        /// Condition expression of the form lhs op 'rhs', with ==, !=, =~ or !~ as the operator.
        /// </summary>
        public static readonly Regex MAKEFILE_INTERNAL_CONDITION_REGEX = new Regex(@"^\s*(.*)\s*(==|!=|=~|!~)\s*'*([^']*)'*\s*$", REGEX_OPTIONS);
        
        /// <summary>
        /// 'Environment &lt;name&gt; {' opens a scope of KEY = 'value' lines.
        /// </summary>
        private static readonly Regex MAKEFILE_ENVIRONMENT_REGEX = new Regex(@"^\s*Environment\s+(.*){\s*$", REGEX_OPTIONS);
        private static readonly Regex MAKEFILE_IOS_TARGET_REGEX = new Regex(@"^\s*""?([^""]*)""?\s*$", REGEX_OPTIONS);
        private static readonly Regex MAKEFILE_IOS_FRAMEWORK_REGEX = new Regex(@"^\s*""?([^""]*)""?\s*$", REGEX_OPTIONS);
        private static readonly Regex MAKEFILE_IOS_DEPLOYMENT_TARGET_REGEX = new Regex(@"^\s*""?([^""]*)""?\s*$", REGEX_OPTIONS);
        private static readonly Regex MAKEFILE_IOS_LANGUAGE_REGEX = new Regex(@"^\s*""?([^""]*)""?\s*$", REGEX_OPTIONS);
        /// <summary>
        /// Only these four orientation words are accepted; REGEX_OPTIONS makes the comparison
        /// ignore case.
        /// </summary>
        private static readonly Regex MAKEFILE_IOS_ORIENTATIONS_REGEX = new Regex(@"^\s*(Portrait|LandscapeLeft|LandscapeRight|PortraitUpsideDown)\s*$", REGEX_OPTIONS);

        /// <summary>
        /// Conditional rule written path[cond] op 'value'. A.B[X] += 'v' gives the path A.B, the
        /// condition X, the operator += and the value v, which MatchRule turns into a MakeRule.
        /// </summary>
        private static readonly Regex MAKEFILE_RULE_REGEX = new Regex(@"^\s*([^\[]+)\[([^\]]*)\]\s*(\+=|\<\<|\>\>|=)\s*'([\s\S]*)'\s*$", REGEX_OPTIONS);
        /// <summary>
        /// 'Solution &lt;name&gt; {' names the solution and opens a SolutionScope.
        /// </summary>
        private static readonly Regex MAKEFILE_SOLUTION_SCOPE_REGEX = new Regex(@"^\s*Solution\s+(.*)\s*\{\s*$", REGEX_OPTIONS);
        private static readonly Regex MAKEFILE_SOLUTION_PROJECTS_SCOPE_REGEX = new Regex(@"^\s*Projects\s+(.*)\s*(.*)\s*\{\s*$", REGEX_OPTIONS);
        private static readonly Regex MAKEFILE_SOLUTION_PROJECT_DEPS_SCOPE_REGEX = new Regex(@"^\s*Dependencies\s+\{\s*$", REGEX_OPTIONS);
        /// <summary>
        /// '&lt;name&gt; &lt;path&gt; {' inside a Projects scope opens a project whose Dependencies
        /// follow.
        /// </summary>
        private static readonly Regex MAKEFILE_SOLUTION_PROJECT_SCOPE_REGEX = new Regex(@"^\s*(\S+)\s+(.+)\s*\{\s*$", REGEX_OPTIONS);
        /// <summary>
        /// '&lt;name&gt; &lt;path&gt; &lt;folder&gt;' places the project in a solution folder. The
        /// character class excludes '{', '|', '^' and whitespace from the path and folder.
        /// </summary>
        private static readonly Regex MAKEFILE_SOLUTION_PROJECT_FOLDER_REGEX = new Regex(@"^\s*(\S*)\s+([^\{|^\s]*)\s*([^\{|^\s]*)$", REGEX_OPTIONS);
        /// <summary>
        /// '&lt;name&gt; &lt;path&gt;' adds a solution project without a folder.
        /// </summary>
        private static readonly Regex MAKEFILE_SOLUTION_PROJECT_REGEX = new Regex(@"^\s*(\S*)\s+([^\{|^\s]*)\s*$", REGEX_OPTIONS);
        private static readonly Regex MAKEFILE_SOLUTION_PROJECT_DEP_REGEX = new Regex(@"^\s*(.*)\s*$", REGEX_OPTIONS);
        private static readonly Regex MAKEFILE_SOLUTION_CONFIGS_SCOPE_REGEX = new Regex(@"^\s*Solution_Configs\s+\{\s*$", REGEX_OPTIONS);
        private static readonly Regex MAKEFILE_SOLUTION_CONFIG_REGEX = new Regex(@"^\s*(.*)\s*$", REGEX_OPTIONS);
        private static readonly Regex MAKEFILE_SOLUTION_PLATFORMS_SCOPE_REGEX = new Regex(@"^\s*Solution_Platforms\s+\{\s*$", REGEX_OPTIONS);
        private static readonly Regex MAKEFILE_SOLUTION_ITEMS_SCOPE_REGEX = new Regex(@"^\s*SolutionItems\s+\{\s*$", REGEX_OPTIONS);
        private static readonly Regex MAKEFILE_SOLUTION_PLATFORM_REGEX = new Regex(@"^\s*(.*)\s*$", REGEX_OPTIONS);
        private static readonly Regex MAKEFILE_SOLUTION_PROJECT_CONFIG_RULES_SCOPE_REGEX = new Regex(@"^\s*Project_Config_Rules\s+\{\s*$", REGEX_OPTIONS);
        private static readonly Regex MAKEFILE_SOLUTION_BUILD_RULES_SCOPE_REGEX = new Regex(@"^\s*Build_Rules\s+\{\s*$", REGEX_OPTIONS);
        private static readonly Regex MAKEFILE_SOLUTION_DEPLOY_RULES_SCOPE_REGEX = new Regex(@"^\s*Deploy_Rules\s+\{\s*$", REGEX_OPTIONS);
        private static readonly Regex MAKEFILE_SOLUTION_DEPS_RULES_SCOPE_REGEX = new Regex(@"^\s*Deps_Rules\s+\{\s*$", REGEX_OPTIONS);
        private static readonly Regex MAKEFILE_SOLUTION_DEPS_PATH_RULES_SCOPE_REGEX = new Regex(@"^\s*Deps_Path_Rules\s+\{\s*$", REGEX_OPTIONS);
        private static readonly Regex MAKEFILE_SOLUTION_DEPS_SCOPE_REGEX = new Regex(@"^\s*Deps\s+\{\s*$", REGEX_OPTIONS);
        /// <summary>
        /// The '&lt;lhs&gt; = '&lt;rhs&gt;'' form shared by all solution rule scopes; what each
        /// side means depends on the scope.
        /// </summary>
        private static readonly Regex MAKEFILE_SOLUTION_REGEX_RULE_REGEX = new Regex(@"^\s*(.*)\s*=\s*'(.*)'\s*$", REGEX_OPTIONS);
        private static readonly Regex MAKEFILE_ENVIRONMENT_REGEX_RULE_REGEX = new Regex(@"^\s*(.*)\s*=\s*'(.*)'\s*$", REGEX_OPTIONS);
        /// <summary>
        /// Rule without a condition, written path op 'value'. The path may not contain '+', which
        /// keeps '+=' from being swallowed into it.
        /// </summary>
        private static readonly Regex MAKEFILE_RULE_REGEX_UNCONDITIONAL = new Regex(@"^\s*([^\+]*)\s*(\+=|=|\<\<|\>\>)\s*'(.*)'\s*$", REGEX_OPTIONS);
        private static readonly Regex MAKEFILE_RULES_REGEX = new Regex(@"^\s*Rules\s+(.*){\s*$", REGEX_OPTIONS);

        private static readonly Regex MAKEFILE_PROPERTIES_REGEX = new Regex(@"^\s*Properties\s+(.*){\s*$", REGEX_OPTIONS);

        private static readonly Regex MAKEFILE_RESOURCE_INHERIT_DEFINE = new Regex(@"^\s*ResourceInheritSourceDefine\s*$", REGEX_OPTIONS);

        private static readonly Regex MAKEFILE_RESOURCE_INHERIT_ADDITIONAL_INCLUDE = new Regex(@"^\s*ResourceInheritSourceAdditionnalInclude\s*$", REGEX_OPTIONS);

        private static readonly String PCH_FILENAME = "pch";
        private static readonly String PCH_FILETYPE = ".cpp";
        public static readonly String PCH_CREATE = @"Create";
        public static readonly String PCH_USE = @"Use";
        private static readonly String PROJGEN_FOLDER = "_projgen";

        public static readonly Regex MAKEFILE_COMMENT_REGEX = new Regex(@"^(.*)#(.*)$", REGEX_OPTIONS);

        /// <summary>
        /// ProjectType and ConfigurationType lines are dropped by PreProcess in nested makefiles,
        /// so only the root makefile sets them.
        /// </summary>
        private static readonly String[] megaProjectIgnoreList = new String[] { MAKEFILE_CONFIGURATIONTYPE, MAKEFILE_PROJECTTYPE };
        /// <summary>
        /// Makefile extensions. They decide whether the file from a Makefile header goes into the
        /// current directory or into the _projgen folder.
        /// </summary>
        private static readonly string[] makeFileTypes = new string[] 
        { 
            FileTypeExtensions.EnumToString(FileType.Makefile),
            FileTypeExtensions.EnumToString(FileType.Txt)
        };

        #endregion Helper methods

        #region Helper Classes

        /// <summary>
        /// Marker types pushed on the scope stack. ParseEachLine routes each line by the type of
        /// the innermost scope and, on '}', uses that type to decide what else to reset. Types
        /// without their own branch are popped through ExitScope because they implement
        /// IPoppableScope.
        /// </summary>
        private class ParserScope : IPoppableScope
        {
        }
        private class ParserDirScope : IPoppableScope
        {
        }
        private class FileScope : IPoppableScope
        {
        }
        /// <summary>
        /// Keeps the Makefile header line, so scope-stack traces show which makefile a scope
        /// belongs to.
        /// </summary>
        private class MakefileScope : IPoppableScope
        {
            private String _s;

            public MakefileScope(String s)
            {
                _s = s;
            }

            public override String ToString()
            {
                return _s;
            }
        }
        private class PlatformScope : IPoppableScope
        {
        }
        private class NewPlatformScope : IPoppableScope
        {
        }
        private class RulesScope : IPoppableScope
        {
        }
        private class PropertiesScope : IPoppableScope
        {
        }
        /// <summary>
        /// Popping this scope clears exporterConditions entirely; it does not restore an outer
        /// value.
        /// </summary>
        private class ExporterRulesScope : IPoppableScope
        {
        }
        private class ActionScope : IPoppableScope
        {
        }
        /// <summary>
        /// Holds the condition text that applied outside this scope, so '}' can restore it. Nesting
        /// Condition [A] then Condition [B] gives A &amp;&amp; B inside, and A again after the
        /// inner '}'.
        /// </summary>
        private class ConditionScope : IPoppableScope
        {
            public String EnclosingConditions;
        }
        private class ExportersScope : IPoppableScope
        {
        }
        private class CustomScope : IPoppableScope
        {
        }
        private class CustomFileScope : IPoppableScope
        {
        }
        private class CustomFilePlatformScope : IPoppableScope
        {
        }
        private class DirectoriesScope : IPoppableScope
        {
        }
        private class LibrariesScope : IPoppableScope
        {
        }
        private class ProjectScope : IPoppableScope
        {
        }
        private class SolutionScope : IPoppableScope
        {
        }
        private class SolutionProjectsScope : IPoppableScope
        {
        }
        private class SolutionProjectScope : IPoppableScope
        {
        }
        private class SolutionProjectDepsScope : IPoppableScope
        {
        }
        private class SolutionItemsScope : IPoppableScope
        {
        }
        private class SolutionPlatformsScope : IPoppableScope
        {
        }
        private class SolutionConfigsScope : IPoppableScope
        {
        }
        private class SolutionProjectConfigRulesScope : IPoppableScope
        {
        }
        private class SolutionBuildRulesScope : IPoppableScope
        {
        }
        private class SolutionDeployRulesScope : IPoppableScope
        {
        }
        private class SolutionDepsRulesScope : IPoppableScope
        {
        }
        private class SolutionDepsPathRulesScope : IPoppableScope
        {
        }
        private class SolutionDepsScope : IPoppableScope
        {
        }
        private class ReferencesScope : IPoppableScope
        {
        }
        private class ProjectReferencesScope : IPoppableScope
        {
        }
        private class EnvironmentScope : IPoppableScope
        {
        }
        private class IOSTargetsScope : IPoppableScope
        {
        }
        private class IOSAppStoreLanguagesScope : IPoppableScope
        {
        }
        private class IOSOrientationsIPhoneScope : IPoppableScope
        {
        }
        private class IOSOrientationsIPadScope : IPoppableScope
        {
        }

        #endregion Helper Classes

        #region Public Methods

        /// <summary>
        /// Logs the counters kept by the parse and match helpers.
        /// </summary>
        public void PrintStats()
        {
            Log.Debug("NumLinesParsed: {0} NumRegexesMatched {1}", _linesParsed, _regexesProcessed);
        }

        /// <summary>
        /// Resolves the makefile's folder, fills the paths that LoadUnityConfig and the parser
        /// read, then runs the whole preprocess and parse. It returns false when the file is
        /// missing or preprocessing reported a fault.
        /// </summary>
        public Boolean Import(String makefileFilename, RSG.SourceControl.Perforce.P4 p4)
        {
            String fileOnly = Path.GetFileName(makefileFilename);
            String directoryOnly = Path.GetDirectoryName(makefileFilename);

            if (String.IsNullOrEmpty(directoryOnly))
            {
                // A bare file name is resolved against the top of dirStack.
                directoryOnly = Path.GetDirectoryName(Path.Combine(GetCurrentDirectory(), makefileFilename));
            }

            String makefilePath = Path.Combine(directoryOnly, makefileFilename);
            if (!File.Exists(makefilePath))
            {
                Log.Error("Makefile {0} does not exist", makefilePath);
                return false;
            }

            Trace("Working Directory {0}", directoryOnly);

            // Path only
            Solution.Path = makefilePath;

            // Path only
            Project.Path = makefilePath;

            // Path only
            Project.RootDirectory = directoryOnly;

            // Runs after Project.Path is set, because the unity file name is derived from it.
            LoadUnityConfig(p4);

            // Parse takes the bare file name and its folder separately and pushes the folder onto
            // dirStack.
            return Parse(fileOnly, directoryOnly, p4);
        }

        /// <summary>
        /// Sets each target's language once parsing is done. iOS targets always get ObjC, others
        /// get the language inferred for the whole project, and an Invalid result is logged with
        /// the project name.
        /// </summary>
        public void InferLanguagesOfTargets()
        {
            foreach (Target target in Project.Targets)
            {
                if (Project.IsValid())
                {
                    if(target.Platform == Platform.IOS)
                    {
                        // For iOS, Objc is fixed.
                        target.Language = Language.ObjC;
                    }
                    else
                    {
                        target.Language = LanguageExtensions.InferLanguage(Log, Project);
                    }

                    if (target.Language == Language.Invalid)
                    {
                        Log.Error("Could not infer the language for a target. Project name = {0}", Project.Name);
                    }
                }
            }
        }

        /// <summary>
        /// Applies the rules collected while parsing: project rules to the project, solution rules
        /// to the solution, then each Properties rule with one condition dictionary shared by all
        /// of them.
        /// </summary>
        public void ProcessRules()
        {
            if (Project.IsValid())
            {
                Project.ProcessRules(this.Rules);
            }
            if (Solution.IsValid())
            {
                Solution.ProcessRules(this.SolutionRules);

                Dictionary<String, Boolean> conditionDictionary = new Dictionary<String, Boolean>();
                foreach (MakeRule rule in Properties)
                {
                    // Properties rules act on the Solution object, so they only run when the
                    // solution is valid.
                    rule.Process(conditionDictionary, Solution);
                }
            }
        }

        /// <summary>
        /// Duplicates are removed before the priority force include is moved to the front, so the
        /// entry that moves is its only copy.
        /// </summary>
        public void PostProcessRules()
        {
            RemoveDuplicates();
            OrderForceIncludes();
        }

        /// <summary>
        /// Gives each exporter its own copy of the project or solution, rebuilt from a single
        /// serialisation, so exporter rules applied to one copy cannot leak into another.
        /// </summary>
        public void RunExporterRules()
        {
            if (Project.IsValid())
            {
                // PreSerialise captures the project once; Clone then rebuilds an independent copy
                // from that stream for each exporter.
                MemoryStream ms = SimpleObjectCloner.PreSerialise<Project>(this.Project);

                // Only exporters that export projects receive a project copy; solution exporters
                // are handled in the block below.
                foreach (IProjectExporter exporter in Exporters.Where(n => n.ExportsProjects))
                {
                    exporter.Project = SimpleObjectCloner.Clone<Project>(this.Project, ms);

                    ProcessExporterRules(exporter);
                }
            }
            
            if (Solution.IsValid())
            {
                MemoryStream ms = SimpleObjectCloner.PreSerialise<Solution>(this.Solution); 
                
                foreach (IProjectExporter exporter in Exporters.Where(n => n.ExportsSolutions))
                {
                    exporter.Solution = SimpleObjectCloner.Clone<Solution>(this.Solution, ms);

                    ProcessSolutionExporterRules(exporter);
                }
            }
        }

        /// <summary>
        /// Clears the read-only attribute on files that exist, so the delete or overwrite that
        /// follows does not fail. Missing files are skipped, and attributes other than ReadOnly are
        /// kept.
        /// </summary>
        private void MakeWritable(IList<String> files)
        {
            foreach (String filename in files)
            {
                if (File.Exists(filename))
                {
                    FileAttributes attributes = File.GetAttributes(filename);

                    if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                    {
                        File.SetAttributes(filename, attributes & ~FileAttributes.ReadOnly);
                    }
                }
            }
        }

        /// <summary>
        /// For each exporter, repeats the set-up that DoExport performs, asks it which files it
        /// would write, and deletes those that exist, reporting each one. Always returns true.
        /// </summary>
        public Boolean DoClean(ICollection<ExportedFile> filenamesCleaned)
        {
            if (Project.IsValid())
            {
                IEnumerable<IProjectExporter> projectExporters = Exporters.Where(n => n.ExportsProjects);
                // First() throws when the project has no targets, so a valid project needs at
                // least one Config line here. The language is read once, before any exporter rules
                // can change it.
                Language parentTargetLanguage = Project.Targets.First().Language;
                // Snapshots taken before the loop, so each exporter starts from the same targets,
                // directories and unity data. Other Project members are the same object for every
                // exporter.
                FastCloner<List<Target>> targetsClone = new FastCloner<List<Target>>(Project.Targets);
                FastCloner<List<ProjectDirectory>> directoriesClone = new FastCloner<List<ProjectDirectory>>(Project.Directories);
                FastCloner<UnityConfig> unityClone = new FastCloner<UnityConfig>(Project.Unity);

                foreach (IProjectExporter exporter in projectExporters)
                {
                    exporter.Project = Project;

                    // Set the target language before trying to resolve any project generator files.
                    exporter.Project.Targets = targetsClone.Clone();
                    exporter.Project.Directories = directoriesClone.Clone();
                    exporter.Project.Unity = unityClone.Clone();
                    // Puts back the language captured before the loop, overriding whatever an
                    // earlier exporter's rules set on the shared project.
                    exporter.Language = parentTargetLanguage;

                    // Exporter rules are applied before DesignateUnity and the file prediction run
                    // on this exporter's project.
                    ProcessExporterRules(exporter);
                    exporter.DesignateUnity();

                    List<ExportedFile> filenamesToClean = new List<ExportedFile>();
                    exporter.PreDetermineExportedFiles(filenamesToClean);

                    // Predicted files are made writable first, because File.Delete fails on
                    // read-only files.
                    MakeWritable(filenamesToClean.Select(a => a.fileName).ToList());

                    // Only files that existed on disk are deleted and reported as cleaned.
                    foreach (ExportedFile filename in filenamesToClean)
                    {
                        if (File.Exists(filename.fileName))
                        {
                            Trace("File.Delete( " + filename.fileName + " )");
                            File.Delete(filename.fileName);
                            filenamesCleaned.Add(filename);
                        }
                    }
                }
            }
            
            if (Solution.IsValid())
            {
                // One snapshot of the solution, cloned afresh for each solution exporter.
                FastCloner<Solution> solutionClone = new FastCloner<Solution>(Solution);

                foreach (IProjectExporter exporter in Exporters.Where(n => n.ExportsSolutions))
                {
                    exporter.Solution = solutionClone.Clone();

                    ProcessSolutionExporterRules(exporter);
                    exporter.DesignateUnity();

                    List<ExportedFile> filenamesToClean = new List<ExportedFile>();
                    exporter.PreDetermineExportedFiles(filenamesToClean);

                    MakeWritable(filenamesToClean.Select(a => a.fileName).ToList());

                    foreach (ExportedFile filename in filenamesToClean)
                    {
                        if (File.Exists(filename.fileName))
                        {
                            Trace("File.Delete( " + filename.fileName + " )");
                            File.Delete(filename.fileName);
                            filenamesCleaned.Add(filename);
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Performs the same per-exporter set-up as DoClean, then Export. Predicted files are made
        /// writable and recorded in filenamesExported before Export runs. A failing exporter sets
        /// the result to false, but the remaining exporters still run.
        /// </summary>
        public Boolean DoExport(Boolean Verify, ICollection<ExportedFile> filenamesExported)
        {
            Boolean exportsSucceeded = true;

            if (Project.IsValid())
            {
                IEnumerable<IProjectExporter> projectExporters = Exporters.Where(n => n.ExportsProjects);
                Language parentTargetLanguage = Project.Targets.First().Language;
                FastCloner<List<Target>> targetsClone = new FastCloner<List<Target>>(Project.Targets);
                FastCloner<List<ProjectDirectory>> directoriesClone = new FastCloner<List<ProjectDirectory>>(Project.Directories);
                FastCloner<UnityConfig> unityClone = new FastCloner<UnityConfig>(Project.Unity);

                // Loop through all the project exporters (vcproj/vcxproj etc. etc.)
                foreach (IProjectExporter exporter in projectExporters)
                {
                    // Set the target language before trying to resolve any project generator files.
                    exporter.Project = Project;
                    exporter.Project.Targets = targetsClone.Clone();
                    exporter.Project.Directories = directoriesClone.Clone();
                    exporter.Project.Unity = unityClone.Clone();
                    exporter.Language = parentTargetLanguage;
                                        
                    ProcessExporterRules(exporter);
                    exporter.DesignateUnity();
                    List<ExportedFile> patternsExpectedToBeOverwritten = new List<ExportedFile>();

                    exporter.PreDetermineExportedFiles(patternsExpectedToBeOverwritten);

                    MakeWritable(patternsExpectedToBeOverwritten.Select(a => a.fileName).ToList());

                    // The predicted names are recorded even if Export then fails.
                    filenamesExported.AddRange(patternsExpectedToBeOverwritten);

                    // Export receives the same collection, so it can add the names it actually
                    // wrote.
                    if (exporter.Export(filenamesExported, Verify))
                    {
                        Trace("exporter {0} exported ok", ExporterExtensions.EnumToString(exporter.GetExporterType));
                    }
                    else
                    {
                        Log.Error("exporter {0} export failed", ExporterExtensions.EnumToString(exporter.GetExporterType));
                        exportsSucceeded = false;
                    }
                }
            }
            if (Solution.IsValid())
            {
                // Solutions are cloned whole, while projects have only their targets, directories
                // and unity data replaced.
                FastCloner<Solution> solutionClone = new FastCloner<Solution>(Solution);

                // Loop through all the solution exporters (sln)
                foreach (IProjectExporter exporter in Exporters.Where(n => n.ExportsSolutions))
                {
                    exporter.Solution = solutionClone.Clone();

                    ProcessSolutionExporterRules(exporter);
                    exporter.DesignateUnity();

                    List<ExportedFile> patternsExpectedToBeOverwritten = new List<ExportedFile>();
                    exporter.PreDetermineExportedFiles(patternsExpectedToBeOverwritten);

                    MakeWritable(patternsExpectedToBeOverwritten.Select(a => a.fileName).ToList());

                    filenamesExported.AddRange(patternsExpectedToBeOverwritten);

                    if (exporter.Export(filenamesExported, Verify))
                    {
                        Trace("exporter {0} exported ok", ExporterExtensions.EnumToString(exporter.GetExporterType));
                    }
                    else
                    {
                        Log.Error("exporter {0} export failed", ExporterExtensions.EnumToString(exporter.GetExporterType));
                        exportsSucceeded = false;
                    }
                }
            }
            return exportsSucceeded;
        }

        /// <summary>
        /// Runs DesignateUnity on every exporter as it stands, without the rule processing that
        /// DoExport performs.
        /// </summary>
        public void DesignateUnity()
        {
            // Loop through all the exporters (vcproj/vcxproj) and the one 'MegaSolutionExporter'
            foreach (IProjectExporter exporter in Exporters)
            {
                exporter.DesignateUnity();
            }
        }

        /// <summary>
        /// Exports with whatever Project or Solution each exporter holds at that moment. Failures
        /// are logged and make the result false without stopping the loop.
        /// </summary>
        public Boolean Export(ICollection<ExportedFile> exportedFilenames, Boolean verify)
        {
            Boolean result = true;

            // Loop through all the exporters (vcproj/vcxproj) and the one 'MegaSolutionExporter'
            foreach (IProjectExporter exporter in Exporters)
            {
                if (exporter.Export(exportedFilenames, verify))
                {
                    Trace("exporter {0} exported ok", ExporterExtensions.EnumToString(exporter.GetExporterType));
                }
                else
                {
                    Error("exporter {0} export failed", ExporterExtensions.EnumToString(exporter.GetExporterType));
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Every exporter gets the first target's language before predicting its files; First()
        /// needs at least one target.
        /// </summary>
        public void PreDetermineExportedFiles(ICollection<ExportedFile> filenames)
        {
            foreach (IProjectExporter exporter in Exporters)
            {
                exporter.Language = Project.Targets.First().Language;
                exporter.PreDetermineExportedFiles(filenames);
            }
        }

        /// <summary>
        /// Adds a '[Parser Files]' folder to each second-level directory, holding a _parser.h entry
        /// for every Parse file in that directory and in all directories below it. The folder is
        /// attached only when at least one entry was made.
        /// </summary>
        public void PopulateParserFileArtefacts()
        {
            foreach (ProjectDirectory dir1 in Project.Directories)
            {
                foreach (ProjectDirectory dir2 in dir1.Directories)
                {
                    // The folder is virtual, and its path is the second-level directory's path
                    // plus the folder name.
                    ProjectDirectory createDir = new ProjectDirectory(Path.Combine(dir2.Path, PARSER_DIR), true);

                    if (CreateParserArtefacts(createDir, dir2) > 0)
                    {
                        dir2.Add(createDir);
                    }
                }
            }
        }

        #endregion Public Methods

        #region Private Methods


        /// <summary>
        /// Pairs groups 1 and 2, both trimmed.
        /// </summary>
        private static KeyValuePair<string, string> KeyVal(Match match)
        {
            return new KeyValuePair<String, String>(match.Groups[1].Value.Trim(), match.Groups[2].Value.Trim());
        }

        /// <summary>
        /// Warns about a listed source file that is missing, unless a .psc with the same base name
        /// exists or the path names a generated parser header. Headers get an extra note.
        /// </summary>
        private void WarnOnNonExistentFile(ProjectFile file)
        {
            if (WARN_IF_SRC_FILES_DONT_EXIST)
            {
                if (!File.Exists(file.Path) &&
                    !File.Exists(Path.ChangeExtension(file.Path, FileTypeExtensions.EnumToString(FileType.Psc))) &&
                     !file.Path.Contains(PARSER_HDR))
                {
                    String msg = String.Format("Src file {0} doesn't exist ( Is this a parCodeGen created file? )", Path.GetFullPath(file.Path));

                    FileType fileType = FileTypeExtensions.Create(Log, Path.GetExtension(file.Path), true);

                    if (fileType == FileType.Sch || fileType == FileType.H)
                    {
                        Warning(msg + "[Hdrs are lazily maintained]");
                    }
                    else
                    {
                        Warning(msg);
                    }
                }
            }
        }

        /// <summary>
        /// Removes repeated files using ProjectFile's own equality, keeping first occurrences, then
        /// recurses into every subdirectory.
        /// </summary>
        private static void RemoveDuplicatesFilenames(ProjectDirectory dir)
        {
            dir.Files = dir.Files.Distinct().ToList();

            foreach (ProjectDirectory subDir in dir.Directories)
            {
                RemoveDuplicatesFilenames(subDir);
            }
        }


        /// <summary>
        /// Writes val only on success, so callers can pass a variable holding an earlier value and
        /// keep it when this match fails. matchIdx picks the group to capture.
        /// </summary>
        private Boolean Match(String s, ref String val, Regex regex, int matchIdx = 1)
        {
            ++_regexesProcessed;
            Match m = regex.Match(s);

            if (m.Success)
            {
                val = m.Groups[matchIdx].Value.Trim();
            }

            return m.Success;
        }

        /// <summary>
        /// Matches the string pattern without options, so these string patterns are case-sensitive,
        /// unlike the compiled ones.
        /// </summary>
        private Boolean Match(String s, ref String val, String regex, int matchIdx = 1)
        {
            ++_regexesProcessed;
            Match m = Regex.Match(s, regex);

            if (m.Success)
            {
                val = m.Groups[matchIdx].Value.Trim();
            }

            return m.Success;
        }

        /// <summary>
        /// With the key TitleId, the line '  TitleId ABC' returns true and sets result to ABC;
        /// 'titleid ABC' does not match.
        /// </summary>
        private Boolean MatchKeyVal(String s, String key, ref String result)
        {
            String pattern = String.Format(MAKEFILE_KEYVAL_REGEX, key);
            return Match(s, ref result, pattern, 1);
        }

        /// <summary>
        /// Same as MatchKeyVal, but result is always assigned, starting from an empty string.
        /// </summary>
        private Boolean MatchKeyValOut(String s, String key, out String result)
        {
            result = String.Empty;
            return MatchKeyVal(s, key, ref result);
        }

        /// <summary>
        /// Ignores case and is unanchored unless the pattern anchors itself.
        /// </summary>
        private Boolean MatchRegex(String s, String regex)
        {
            ++_regexesProcessed;
            return Regex.IsMatch(s, regex, REGEX_OPTIONS);
        }

        private Boolean MatchRegex(String s, Regex regex)
        {
            ++_regexesProcessed;
            return regex.IsMatch(s);
        }

        // These MatchX methods return a boolean and set the perameters to
        // the sub-match result if the provided string contains the expected
        // key/val/scope.

        private Boolean MatchSolutionScope(String s, ref String solutionName)
        {
            // These wrappers differ only in the pattern they use and in whether they capture a
            // value.
            return this.Match(s, ref solutionName, MAKEFILE_SOLUTION_SCOPE_REGEX, 1);
        }
        private Boolean MatchSolutionProjectsScope(String s)
        {
            return this.MatchRegex(s, MAKEFILE_SOLUTION_PROJECTS_SCOPE_REGEX);
        }
        private Boolean MatchSolutionProjectDepsScope(String s)
        {
            return this.MatchRegex(s, MAKEFILE_SOLUTION_PROJECT_DEPS_SCOPE_REGEX);
        }
        private Boolean MatchSolutionProjectDep(String s, ref String dependencyProjectId)
        {
            return this.Match(s, ref dependencyProjectId, MAKEFILE_SOLUTION_PROJECT_DEP_REGEX, 1);
        }
        private Boolean MatchSolutionConfigsScope(String s)
        {
            return this.MatchRegex(s, MAKEFILE_SOLUTION_CONFIGS_SCOPE_REGEX);
        }
        private Boolean MatchSolutionConfig(String s, ref String configName)
        {
            return this.Match(s, ref configName, MAKEFILE_SOLUTION_CONFIG_REGEX, 1);
        }
        private Boolean MatchSolutionPlatformsScope(String s)
        {
            return this.MatchRegex(s, MAKEFILE_SOLUTION_PLATFORMS_SCOPE_REGEX);
        }

        private Boolean MatchSolutionItemsScope(String s)
        {
            return this.MatchRegex(s, MAKEFILE_SOLUTION_ITEMS_SCOPE_REGEX);
        }

        private Boolean MatchSolutionPlatform(String s, ref String platformName)
        {
            return this.Match(s, ref platformName, MAKEFILE_SOLUTION_PLATFORM_REGEX, 1);
        }
        private Boolean MatchSolutionProjectConfigRulesScope(String s)
        {
            return this.MatchRegex(s, MAKEFILE_SOLUTION_PROJECT_CONFIG_RULES_SCOPE_REGEX);
        }
        private Boolean MatchSolutionBuildRulesScope(String s)
        {
            return this.MatchRegex(s, MAKEFILE_SOLUTION_BUILD_RULES_SCOPE_REGEX);
        }
        private Boolean MatchSolutionDeployRulesScope(String s)
        {
            return this.MatchRegex(s, MAKEFILE_SOLUTION_DEPLOY_RULES_SCOPE_REGEX);
        }
        private Boolean MatchSolutionDepsRulesScope(String s)
        {
            return this.MatchRegex(s, MAKEFILE_SOLUTION_DEPS_RULES_SCOPE_REGEX);
        }
        private Boolean MatchSolutionDepsPathRulesScope(String s)
        {
            return this.MatchRegex(s, MAKEFILE_SOLUTION_DEPS_PATH_RULES_SCOPE_REGEX);
        }
        private Boolean MatchSolutionDepsScope(String s)
        {
            return this.MatchRegex(s, MAKEFILE_SOLUTION_DEPS_SCOPE_REGEX);
        }
        private Boolean MatchExporters(String s)
        {
            return this.MatchRegex(s, MAKEFILE_EXPORTERS_REGEX);
        }
        private Boolean MatchRules(String s)
        {
            return this.MatchRegex(s, MAKEFILE_RULES_REGEX);
        }
        private Boolean MatchProperties(String s)
        {
            return this.MatchRegex(s, MAKEFILE_PROPERTIES_REGEX);
        }
        private Boolean MatchFiles(String s)
        {
            return this.MatchRegex(s, MAKEFILE_FILE_REGEX);
        }
        private Boolean MatchReferences(String s)
        {
            return this.MatchRegex(s, MAKEFILE_REFERENCES_REGEX);
        }
        private Boolean MatchProjectReferences(String s)
        {
            return this.MatchRegex(s, MAKEFILE_PROJECTREFERENCES_REGEX);
        }
        private Boolean MatchParse(String s)
        {
            return this.MatchRegex(s, MAKEFILE_PARSE_REGEX);
        }
        private Boolean MatchParseDir(String s, ref String parserDir)
        {
            return this.Match(s, ref parserDir, MAKEFILE_PARSE_DIR_REGEX, 1);
        }

        private Boolean MatchMakefile(String s, ref String filename)
        {
            return this.Match(s, ref filename, MAKEFILE_MAKEFILE_REGEX, 1);
        }

        private Boolean MatchEndScope(String s)
        {
            return this.MatchRegex(s, MAKEFILE_ENDSCOPE_REGEX);
        }

        private Boolean MatchBlankLine(String s)
        {
            return this.MatchRegex(s, MAKEFILE_BLANK_LINE);
        }

        private Boolean MatchCustom(String s)
        {
            return this.MatchRegex(s, MAKEFILE_CUSTOM_REGEX);
        }

        private Boolean MatchDirectories(String s)
        {
            return this.MatchRegex(s, MAKEFILE_DIRECTORIES_REGEX);
        }

        private Boolean MatchLibraries(String s)
        {
            return this.MatchRegex(s, MAKEFILE_LIBRARIES_REGEX);
        }

        private Boolean MatchEnvironment(String s)
        {
            return this.MatchRegex(s, MAKEFILE_ENVIRONMENT_REGEX);
        }

        private Boolean MatchBuildConfig(String s, ref String config)
        {
            return this.Match(s, ref config, MAKEFILE_BUILD_CONFIG_REGEX, 1);
        }
        private Boolean MatchDirectoriesDir(String s, ref String dir)
        {
            return this.Match(s, ref dir, MAKEFILE_DIRECTORY_DIR_REGEX, 1);
        }
        private Boolean MatchIncludeFile(String s, ref String includefile)
        {
            return this.Match(s, ref includefile, MAKEFILE_INCLUDEFILE_REGEX, 1);
        }
        private Boolean MatchExporter(String s, ref String exporter)
        {
            return this.Match(s, ref exporter, MAKEFILE_EXPORTER_REGEX, 1);
        }
        private Boolean MatchLibrary(String s, ref String library)
        {
            return this.Match(s, ref library, MAKEFILE_LIBRARY_REGEX, 1);
        }
        private Boolean MatchFilename(String s, ref String filename)
        {
            return this.Match(s, ref filename, MAKEFILE_FILENAME_REGEX, 1);
        }
        private Boolean MatchReference(String s, ref String reference)
        {
            return this.Match(s, ref reference, MAKEFILE_REFERENCE_REGEX, 1);
        }

        private Boolean MatchProjectReference(String s, ref String projReference)
        {
            return this.Match(s, ref projReference, MAKEFILE_PROJECTREFERENCE_REGEX, 1);
        }

        private Boolean MatchProjectReferenceNoCopyLocal(String s, ref String projReference)
        {
            return this.Match(s, ref projReference, MAKEFILE_PROJECTREFERENCE_NOCOPYLOCAL_REGEX, 1);
        }

        private Boolean MatchIOSTarget(String s, ref String targetName)
        {
            return this.Match(s, ref targetName, MAKEFILE_IOS_TARGET_REGEX, 1);
        }

        private Boolean MatchIOSFramework(String s, ref String targetName)
        {
            return this.Match(s, ref targetName, MAKEFILE_IOS_FRAMEWORK_REGEX, 1);
        }

        private Boolean MatchIOSDeploymentTarget(String s, ref String deploymentTarget)
        {
            return this.Match(s, ref deploymentTarget, MAKEFILE_IOS_DEPLOYMENT_TARGET_REGEX, 1);
        }
        private Boolean MatchIOSAppStoreLanguage(String s, ref String language)
        {
            return this.Match(s, ref language, MAKEFILE_IOS_LANGUAGE_REGEX, 1);
        }
        private Boolean MatchIOSOrientation(String s, ref String resources)
        {
            return this.Match(s, ref resources, MAKEFILE_IOS_ORIENTATIONS_REGEX, 1);
        }

        private Boolean MatchNewPlatform(String s, ref String platformName)
        {
            return this.Match(s, ref platformName, MAKEFILE_NEW_PLATFORM_REGEX, 1);
        }

        private Boolean MatchPlatform(String s, ref String platformName)
        {
            return this.Match(s, ref platformName, MAKEFILE_PLATFORM_REGEX, 1);
        }

        private Boolean MatchCustomFilename(String s, ref String customFileName)
        {
            return this.Match(s, ref customFileName, MAKEFILE_CUSTOM_FILENAME_REGEX, 1);
        }
        private Boolean MatchCustomFilenameScope(String s, ref String customFileName)
        {
            return this.Match(s, ref customFileName, MAKEFILE_CUSTOM_FILENAME_SCOPE_REGEX, 1);
        }
        private Boolean MatchCustomFilenamePlatformScope(String s, ref String customFileName)
        {
            return this.Match(s, ref customFileName, MAKEFILE_CUSTOM_FILENAME_PLATFORM_SCOPE_REGEX, 1);
        }
        private Boolean MatchConfig(String s, ref String config)
        {
            return this.Match(s, ref config, MAKEFILE_CONFIG_REGEX, 1);
        }
        private Boolean MatchDirectory(String s, ref String directory)
        {
            // Takes group 2 because group 1 is the literal keyword Directory.
            return this.Match(s, ref directory, MAKEFILE_DIRECTORY_REGEX, 2);
        }
        private Boolean MatchFolder(String s, ref String folder)
        {
            // Takes group 2 for the same reason: group 1 is the word Folder.
            return this.Match(s, ref folder, MAKEFILE_FOLDER_REGEX, 2);
        }
        private Boolean MatchAction(String s, ref String action)
        {
            return this.Match(s, ref action, MAKEFILE_ACTION_REGEX, 1);
        }

        private Boolean MatchCustomFileCommand(String s, ref String command)
        {
            return this.Match(s, ref command, MAKEFILE_CUSTOM_FILE_COMMAND_REGEX, 1);
        }
        private Boolean MatchCustomFileDescription(String s, ref String desc)
        {
            return this.Match(s, ref desc, MAKEFILE_CUSTOM_FILE_DESC_REGEX, 1);
        }
        private Boolean MatchCustomFileDependencies(String s, ref String deps)
        {
            return this.Match(s, ref deps, MAKEFILE_CUSTOM_FILE_DEPS_REGEX, 1);
        }
        private Boolean MatchCustomFileOutputs(String s, ref String outputs)
        {
            return this.Match(s, ref outputs, MAKEFILE_CUSTOM_FILE_OUTPUTS_REGEX, 1);
        }
        private Boolean MatchInclude(String s, ref String include)
        {
            return this.MatchKeyVal(s, MAKEFILE_INCLUDE, ref include);
        }
        private Boolean MatchRootDirectory(String s, ref String rootdir)
        {
            return this.MatchKeyVal(s, MAKEFILE_ROOT_DIRECTORY, ref rootdir);
        }
        private Boolean MatchTemplate(String s, ref String templateName)
        {
            return this.MatchKeyVal(s, MAKEFILE_TEMPLATE, ref templateName);
        }
        private Boolean MatchBuildTemplate(String s, ref String buildTemplateName)
        {
            return this.MatchKeyVal(s, MAKEFILE_BUILD_TEMPLATE, ref buildTemplateName);
        }
        private Boolean MatchParserExtract(String s)
        {
            // Matches the word anywhere in the line, ignoring case.
            return this.MatchRegex(s, MAKEFILE_PARSER_EXTRACT);
        }
        private Boolean MatchParserIgnore(String s)
        {
            return this.MatchRegex(s, MAKEFILE_PARSER_IGNORE);
        }
        private Boolean MatchLangauge(String s, ref String language)
        {
            return this.MatchKeyVal(s, MAKEFILE_LANGUAGE, ref language);
        }

        /// <summary>
        /// Builds a SolutionProject from '&lt;name&gt; &lt;path&gt; {', resolving the path after
        /// %VAR% expansion against the top of dirStack. The ref argument is replaced only on
        /// success.
        /// </summary>
        private Boolean MatchSolutionProjectScope(String s, ref SolutionProject project)
        {
            Match m = MAKEFILE_SOLUTION_PROJECT_SCOPE_REGEX.Match(s);
            if (m.Success && m.Groups.Count >= 3)
            {
                String name = m.Groups[1].Value.Trim();
                String path = m.Groups[2].Value.Trim();

                project = new SolutionProject(Log, name, Path.GetFullPath(Path.Combine(GetCurrentDirectory(),
                    System.Environment.ExpandEnvironmentVariables(path))));
            }
            return m.Success;
        }

        /// <summary>
        /// Same resolution for a '&lt;name&gt; &lt;path&gt;' line with no brace.
        /// </summary>
        private Boolean MatchSolutionProject(String s, ref SolutionProject project)
        {
            Match m = MAKEFILE_SOLUTION_PROJECT_REGEX.Match(s);
            if (m.Success && m.Groups.Count >= 3)
            {
                String name = m.Groups[1].Value.Trim();
                String path = m.Groups[2].Value.Trim();

                project = new SolutionProject(Log, name, Path.GetFullPath(Path.Combine(GetCurrentDirectory(),
                    System.Environment.ExpandEnvironmentVariables(path))));
            }
            return m.Success;
        }

        /// <summary>
        /// Like MatchSolutionProject, with a third token stored as the project's solution folder.
        /// </summary>
        private Boolean MatchSolutionProjectAndFolder(String s, ref SolutionProject project)
        {
            Match m = MAKEFILE_SOLUTION_PROJECT_FOLDER_REGEX.Match(s);
            if (m.Success && m.Groups.Count >= 4)
            {
                String name = m.Groups[1].Value.Trim();
                String path = m.Groups[2].Value.Trim();

                project = new SolutionProject(Log, name, Path.GetFullPath(Path.Combine(GetCurrentDirectory(),
                    System.Environment.ExpandEnvironmentVariables(path))));

                String folder = m.Groups[3].Value.Trim();
                project.Folder = folder;
            }
            return m.Success;
        }

        /// <summary>
        /// The right-hand value becomes the key, and the left side is compiled as a Regex: ^Game.*
        /// = 'Release' gives ('Release', ^Game.*). An invalid pattern makes the Regex constructor
        /// throw, and ParseEachLine rethrows that with the line text.
        /// </summary>
        private Boolean MatchSolutionRegexRule(String s, out KeyValuePair<String, Regex> projectsToMatch)
        {
            Match m = MAKEFILE_SOLUTION_REGEX_RULE_REGEX.Match(s);
            if (m.Success && m.Groups.Count >= 3)
            {
                String configRuleValue = m.Groups[2].Value.Trim();
                String regexString = m.Groups[1].Value.Trim();

                Regex regex = new Regex(regexString);
                projectsToMatch = new KeyValuePair<string, Regex>(configRuleValue, regex);
            }
            else
            {
                projectsToMatch = new KeyValuePair<string, Regex>("", null);
                Log.Error("Invalid Solution Regex Rule");
            }
            return m.Success;
        }

        /// <summary>
        /// The left side is the project regex, and the right side must parse as a Boolean, as in
        /// Tools.* = 'false'. bool.Parse throws on any other text.
        /// </summary>
        private Boolean MatchSolutionBoolRegexRule(String s, out KeyValuePair<bool, Regex> projectsToMatch)
        {
            Match m = MAKEFILE_SOLUTION_REGEX_RULE_REGEX.Match(s);
            if (m.Success && m.Groups.Count >= 3)
            {
                String regexString = m.Groups[1].Value.Trim();
                String boolText = m.Groups[2].Value.Trim();

                Regex regex = new Regex(regexString);
                bool boolVal = bool.Parse(boolText);
                projectsToMatch = new KeyValuePair<bool, Regex>(boolVal, regex);
            }
            else
            {
                projectsToMatch = new KeyValuePair<bool, Regex>(false, null);
                Log.Error("Invalid Solution Boolean Regex Rule");
            }
            return m.Success;
        }

        /// <summary>
        /// Keeps both sides as strings, the name regex first and the path regex second. A failed
        /// match logs an error and gives empty strings.
        /// </summary>
        private Boolean MatchSolutionDepsRulesRegexRule(String s, out KeyValuePair<String, String> depsKvp)
        {
            Match m = MAKEFILE_SOLUTION_REGEX_RULE_REGEX.Match(s);
            if (m.Success && m.Groups.Count >= 3)
            {
                String nameRegex = m.Groups[1].Value.Trim();
                String pathRegex = m.Groups[2].Value.Trim();

                depsKvp = new KeyValuePair<string, string>(nameRegex, pathRegex);
            }
            else
            {
                depsKvp = new KeyValuePair<string, string>(string.Empty, string.Empty);
                Log.Error("Invalid Solution Boolean Regex Rule");
            }
            return m.Success;
        }

        private Boolean MatchSolutionDepsPathRulesRegexRule(String s, out KeyValuePair<String, String> depsKvp)
        {
            Match m = MAKEFILE_SOLUTION_REGEX_RULE_REGEX.Match(s);
            if (m.Success && m.Groups.Count >= 3)
            {
                String nameRegex = m.Groups[1].Value.Trim();
                String pathRegex = m.Groups[2].Value.Trim();

                depsKvp = new KeyValuePair<string, string>(nameRegex, pathRegex);
            }
            else
            {
                depsKvp = new KeyValuePair<string, string>(string.Empty, string.Empty);
                Log.Error("Invalid Solution Boolean Regex Rule");
            }
            return m.Success;
        }

        private Boolean MatchSolutionDepsRegexRule(String s, out KeyValuePair<String, String> depsKvp)
        {
            Match m = MAKEFILE_SOLUTION_REGEX_RULE_REGEX.Match(s);
            if (m.Success && m.Groups.Count >= 3)
            {
                String nameRegex = m.Groups[1].Value.Trim();
                String pathRegex = m.Groups[2].Value.Trim();

                depsKvp = new KeyValuePair<string, string>(nameRegex, pathRegex);
            }
            else
            {
                depsKvp = new KeyValuePair<string, string>(string.Empty, string.Empty);
                Log.Error("Invalid Solution Boolean Regex Rule");
            }
            return m.Success;
        }


        /// <summary>
        /// Splits KEY = 'value' into a key and a value for an Environment scope. Unlike the
        /// overload without an out parameter, it does not open a scope.
        /// </summary>
        private Boolean MatchEnvironment(String s, out KeyValuePair<String, String> envKvp)
        {
            ++_regexesProcessed;
            Match m = MAKEFILE_ENVIRONMENT_REGEX_RULE_REGEX.Match(s);
            if (m.Success && m.Groups.Count >= 3)
            {
                String env = m.Groups[1].Value.Trim();
                String val = m.Groups[2].Value.Trim();

                envKvp = new KeyValuePair<string, string>(env, val);
             }
            else
            {
                envKvp = new KeyValuePair<string, string>(string.Empty, string.Empty);
                Log.Error("Invalid Solution Boolean Regex Rule");
            }
            return m.Success;
        }

        /// <summary>
        /// The platform is the text attached to EmbeddedLib and the file is the rest of the line;
        /// the default pair is returned on failure.
        /// </summary>
        private Boolean MatchEmbeddedLibPlatform(String s, out KeyValuePair<String, String> lib)
        {
            ++_regexesProcessed;
            Match m = MAKEFILE_EMBEDDED_LIB_PLATFORM_REGEX.Match(s);
            if (m.Success && m.Groups.Count >= 3)
            {
                lib = KeyVal(m);
                return true;
            }
            else
            {
                lib = default(KeyValuePair<string, string>);
                return false;
            }
        }

        /// <summary>
        /// IncludePath[Win64] inc\x gives (Win64, inc\x).
        /// </summary>
        private Boolean MatchIncludePathRuled(String s, out KeyValuePair<String, String> includePath)
        {
            ++_regexesProcessed;
            Match m = MAKEFILE_INCLUDEPATH_RULED_REGEX.Match(s);
            if (m.Success && m.Groups.Count >= 3)
            {
                includePath = KeyVal(m);
                return true;
            }
            else
            {
                includePath = default(KeyValuePair<string, string>);
                return false;
            }
        }

        /// <summary>
        /// Returns a fresh scope even on failure, so callers must test the result rather than the
        /// scope.
        /// </summary>
        private Boolean MatchEmbeddedLibPlatformScope(String s, out EmbeddedLibPlatformScope scope)
        {
            ++_regexesProcessed;
            Match m = MAKEFILE_EMBEDDED_LIB_PLATFORM_SCOPE_REGEX.Match(s);

            if (m.Success && m.Groups.Count >= 3)
            {
                scope = new EmbeddedLibPlatformScope();
                scope.EmbeddedLibPlatform = KeyVal(m);
                return true;
            }
            else
            {
                scope = new EmbeddedLibPlatformScope();
                return false;
            }
        }

        /// <summary>
        /// Tries regexVal first so a value is never lost: 'Define FOO = 1' gives (FOO, 1) and
        /// 'Define FOO' gives (FOO, null). The null value tells AddDefine to emit the name alone.
        /// </summary>
        private Boolean MatchDefine(String s, out KeyValuePair<String, String> define, Regex regex, Regex regexVal)
        {
            ++_regexesProcessed;
            Match m = regexVal.Match(s);

            if (m.Success && m.Groups.Count >= 3)
            {
                define = KeyVal(m);
                return true;
            }
            else
            {
                m = regex.Match(s);

                if (m.Success && m.Groups.Count >= 2)
                {
                    define = new KeyValuePair<string, string>(m.Groups[1].Value.Trim(), null);
                    return true;
                }
            }
            define = default(KeyValuePair<string, string>);
            return false;
        }

        /// <summary>
        /// Returns the bracket condition, or null when the line is not a Condition header. An empty
        /// bracket gives an empty string, which still opens a condition scope.
        /// </summary>
        private String MatchCondition(String s)
        {
            ++_regexesProcessed;
            Match m = MAKEFILE_CONDITION_REGEX.Match(s);

            if (!m.Success)
            {
                return null;
            }

            return m.Groups[1].Value.Trim();
        }

        private String MatchExporterRules(String s)
        {
            ++_regexesProcessed;
            Match m = MAKEFILE_EXPORTER_RULES_REGEX.Match(s);

            if (!m.Success)
            {
                return null;
            }

            return m.Groups[1].Value.Trim();
        }

        /// <summary>
        /// Builds a rule with one action made from the path, operator and value, and with the
        /// bracket text as its condition.
        /// </summary>
        private MakeRule MatchRule(String s)
        {
            ++_regexesProcessed;
            Match m = MAKEFILE_RULE_REGEX.Match(s);
            if (m.Success && m.Groups.Count >= 5)
            {
                // The action uses groups 1, 3 and 4; group 2 is the condition.
                MakeAction action = new MakeAction(Log, m.Groups[1].Value.Trim(), m.Groups[3].Value.Trim(), m.Groups[4].Value.Trim());
                MakeRule rule = new MakeRule(Log);
                rule.Actions.Add(action);
                rule.ConditionGroup.AddConditions(m.Groups[2].Value.Trim(), false);
                return rule;
            }

            return null;
        }

        /// <summary>
        /// The path may include brackets here, which is why MatchRule is tried first.
        /// </summary>
        private MakeRule MatchUnconditionalRule(String s)
        {
            ++_regexesProcessed;
            Match m = MAKEFILE_RULE_REGEX_UNCONDITIONAL.Match(s);
            if (m.Success && m.Groups.Count >= 4)
            {
                MakeAction action = new MakeAction(Log, m.Groups[1].Value.Trim(), m.Groups[2].Value.Trim(), m.Groups[3].Value.Trim());
                MakeRule rule = new MakeRule(Log, action, (MakeCondition)null);
                return rule;
            }

            return null;
        }

        /// <summary>
        /// The property path comes from the enclosing Action header: inside 'Action A.B {', the
        /// line += 'x' gives an action on A.B with += and x.
        /// </summary>
        private MakeRule MatchAssignmentRule(String s, String actionSetting)
        {
            ++_regexesProcessed;
            Match m = MAKEFILE_ASSIGNMENT_RULE_REGEX.Match(s);
            if (m.Success && m.Groups.Count >= 3)
            {
                MakeAction action = new MakeAction(Log, actionSetting, m.Groups[1].Value.Trim(), m.Groups[2].Value.Trim());
                MakeRule rule = new MakeRule(Log, action, (MakeCondition)null);
                return rule;
            }

            return null;
        }

        /// <summary>
        /// Same as MatchAssignmentRule, but a leading [cond] becomes the rule's condition.
        /// </summary>
        private MakeRule MatchActionlessRule(String s, String actionSetting)
        {
            ++_regexesProcessed;
            Match m = MAKEFILE_ACTIONLESS_RULE_REGEX.Match(s);
            if (m.Success && m.Groups.Count >= 4)
            {
                string condition = m.Groups[1].Value.Trim();
                MakeAction action = new MakeAction(Log, actionSetting, m.Groups[2].Value.Trim(), m.Groups[3].Value.Trim());
                MakeRule rule = new MakeRule(Log);
                rule.Actions.Add(action);
                rule.ConditionGroup.AddConditions(condition, false);

                return rule;
            }

            return null;
        }

        /// <summary>
        /// Logs only when TRACE_MAKE is on.
        /// </summary>
        private void Trace(String message, params Object[] args)
        {
            if (TRACE_MAKE)
            {
                Log.Message(message, args);
            }
        }

        private void Error(String message, params Object[] args)
        {
            Log.Error(message, args);
        }

        private void Warning(String message, params Object[] args)
        {
            Log.Warning(message, args);
        }

        private static String OpenScope(String str)
        {
            // 'Makefile C:\p\a.makefile' becomes 'Makefile C:\p\a.makefile { # '. The doubled
            // braces produce a single brace, and the trailing comment character turns whatever is
            // appended into a comment.
            return String.Format("{0} {{ {1} ", str, MAKEFILE_COMMENT_CHAR);
        }

        /**
        * \brief Creates a close scope string for a data item being printed to a file. 
        * \return Returns the scope with close tags a string.
        */
        private static String CloseScope()
        {
            // Gives '} # END ', so after RemoveComment only '}' is left and the parser closes the
            // scope.
            return String.Format("}} {0} END ", MAKEFILE_COMMENT_CHAR);
        }

        /**
        * \brief Creates a directory scope string for a directory path.
        * \param dir The path to the directory.
        * \return Returns the scope enclosed string.
        */
        private static String DirectoryOpenScope(String newWorkingDirectory)
        {
            // Ends with the brace and no comment character; callers that add a note append their
            // own '#'.
            return String.Format("Directory {0} {{", newWorkingDirectory);
        }

        /**
        * \brief Creates a close scope string for a directory path.
        * \param dir The name of the directory.
        * \return Returns the scope enclosed string.
        */
        private static String DirectoryCloseScope(String dir)
        {
            // The directory name after the comment character is only for readers of the
            // preprocessed output.
            return String.Format("}} {0} END Directory {1}", MAKEFILE_COMMENT_CHAR, dir);
        }

        /// <summary>
        /// Checks the whole stack, not just its top, and compares exact types. A line anywhere
        /// inside a Custom or Solution scope is therefore routed there, however deeply it is
        /// nested.
        /// </summary>
        private static Boolean IsInScope(LinkedList<Object> scope, Type search)
        {
            foreach (Object o in scope)
            {
                if (o.GetType() == search)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True for any marker scope type; used as the fallback pop for types without their own
        /// branch.
        /// </summary>
        private static Boolean ExitScope(Object last)
        {
            return last is IPoppableScope;
        }

        private static String IndentString(String s, int depth)
        {
            // Braces are doubled because the result is passed to Log.Message as a format string:
            // 'a {' at depth 2 becomes four spaces then 'a {{'.
            return "".PadLeft(depth * TRACE_INDENT) + s.Replace("{", "{{").Replace("}", "}}");
        }

        /**
        * \brief Adds a string, indented with the current depth of scoping dictionaryies etc.
        * \param str The string to be added.
        * \param depth The indent depth.
        * \param lines
        */
        private String AddPreprocessedLine(String s, int depth, List<String> lines)
        {
            // The indent only makes the preprocessed text readable; every later pattern skips
            // leading whitespace.
            s = "".PadLeft(depth * PREPROCESS_INDENT) + s;

            lines.Add(s);

            if (TRACE_PREPROCESS_MAKELINES)
            {
                Log.Message(IndentString(s, depth));
            }
            return s;
        }

        /// <summary>
        /// The greedy capture keeps everything before the last '#', so 'a # b # c' becomes 'a # b
        /// '; callers then check for a leading '#'. A '#' inside a quoted value also starts a
        /// comment.
        /// </summary>
        private static String RemoveComment(String s)
        {
            Match m = MAKEFILE_COMMENT_REGEX.Match(s);
            if (!m.Success)
            {
                return s;
            }

            return m.Groups[1].Value;
        }

        private void ProcessSolutionExporterRules(IProjectExporter exporter)
        {
            // Applies the same SolutionRules a second time, now passing the exporter's type.
            exporter.Solution.ProcessExporterRules(this.SolutionRules, exporter.GetExporterType);
        }

        /// <summary>
        /// Targets are stamped with the exporter's type and language first, so exporter rules whose
        /// conditions test them apply to this exporter.
        /// </summary>
        private void ProcessExporterRules(IProjectExporter exporter)
        {
            foreach (Target target in exporter.Project.Targets)
            {
                target.Exporter = exporter.GetExporterType;
                target.Language = exporter.Language;
            }
            exporter.Project.ProcessRules(this.ExporterRules);
        }

        /// <summary>
        /// Reads the unity file next to the makefile, if there is one. 'set exclude' lines add
        /// exclusions, 'set enabled' lines switch unity on or off, and any other line adds a
        /// compilation unit for a directory.
        /// </summary>
        private void LoadUnityConfig(RSG.SourceControl.Perforce.P4 p4)
        {
            // Exit early things like "c:/somesuite.build" we don't need to find associated unity build info.
            if (Path.GetExtension(Project.Path).ToLower().Contains(BUILD_FILE_EXTENSION))
            {
                return;
            }

            // For example, C:\p\game.makefile looks for C:\p\game.unity.
            String unityFilename = Path.ChangeExtension(Project.Path, UNITY_CFG_FILE_EXTENSION);
            if (File.Exists(unityFilename))
            {
                // Registers the unity file, then records it among the preprocessed files with the
                // next order number and no lines. A later PreProcess of the same path would find
                // that entry and add nothing.
                ProjectGeneratorHelper.AddFileToCheckOnHead(unityFilename, Log);

                // I should really rejig this so the action of loading is done elsewhere and it's just pushed
                // in as a makefile extra like things above, but as it's empty when its used [around a slnSelect()]
                // it would be an extra pass or complex to do.
                this.preprocessed[unityFilename] = new Tuple<uint, List<string>>(preprocessedOrder++, new List<string>());

                foreach (String str in File.ReadAllLines(unityFilename))
                {
                    // Comments are stripped before trimming, so a line holding only a comment
                    // becomes empty.
                    String line = RemoveComment(str).Trim();

                    if (line.Length == 0 || line[0] == MAKEFILE_COMMENT_CHAR)
                    {
                        continue;
                    }

                    // Tested in a fixed order: exclude, then enabled, then compilation unit.
                    Match m = UNITY_REGEX_EXCLUDE.Match(line);

                    if (m.Success)
                    {
                        // Lower-cased and split on single spaces, so two spaces in a row give an
                        // empty entry: 'Foo  Bar' gives foo, an empty string and bar.
                        String excludes = m.Groups[1].Value.Trim().ToLower();

                        if (excludes.Length > 0)
                        {
                            String[] splitExcludes = excludes.Split(new char[] { ' ' });
                            Project.Unity.Exclusions.AddRange(splitExcludes);
                        }
                    }
                    else
                    {
                        m = UNITY_REGEX_ENABLED.Match(line);

                        if (m.Success)
                        {
                            String enabled = m.Groups[1].Value.Trim();

                            // Tested with Contains after lower-casing. A value containing neither
                            // word leaves Enabled unchanged, and false wins if both appear.
                            if (enabled.ToLower().Contains("false"))
                            {
                                Project.Unity.Enabled = false;
                            }
                            else if (enabled.ToLower().Contains("true"))
                            {
                                Project.Unity.Enabled = true;
                            }
                        }
                        else
                        {
                            m = UNITY_REGEX_COMPILATION_UNIT.Match(line);

                            if (m.Success)
                            {
                                // Tokens are the directory, the regex, an unread third token, and
                                // the remainder.
                                String directory = m.Groups[1].Value.Trim();
                                String regExp = m.Groups[2].Value.Trim();
                                String remainder = m.Groups[4].Value;
                                Match _m = LTCG_REGEX_DISABLE.Match(remainder);

                                Boolean canBeOptimised = true;
                                // LTCG_DISABLE in the remainder turns optimisation off but keeps
                                // the regex. When it appears as the regex token itself, the regex
                                // is discarded too, so 'core LTCG_DISABLE' gives the default
                                // pattern for core with optimisation off.
                                if (_m.Success && _m.Groups.Count == 1)
                                {
                                    canBeOptimised = false;
                                }
                                else
                                {
                                    _m = LTCG_REGEX_DISABLE.Match(m.Groups[2].Value.Trim());
                                    if (_m.Success && _m.Groups.Count == 1)
                                    {
                                        canBeOptimised = false;
                                        regExp = null;
                                    }
                                }

                                if (regExp == null || regExp.Length == 0)
                                {
                                    // Fills in the default folder pattern with the directory
                                    // token, inserted as unescaped regex text.
                                    regExp = UNITY_EMPTY_REGEXP;
                                    regExp = regExp.Replace(UNITY_FOLDER_TOKEN, directory);
                                }

                                Boolean caseInsensitive = true;
                                // Always case-insensitive, because caseInsensitive is fixed to
                                // true.
                                Regex compiledRegex = new Regex(regExp, caseInsensitive ? RegexOptions.IgnoreCase : RegexOptions.None);
                                Project.Unity.AddCompilationUnitSetup(directory, compiledRegex, canBeOptimised);
                            }
                            else
                            {
                                Log.Warning("Unprocessed line {0} in unity file {1}", line, unityFilename);
                            }
                        }
                    }
                }
            }
        }

        private void OrderForceIncludes()
        {
            foreach (Target target in Project.Targets)
            {
                OrderForceIncludes(target.Settings.Compiler);
            }
        }

        /// <summary>
        /// Moves the first force include containing \forceinclude\ to index 0: [a,
        /// b\forceinclude\x.h, c] becomes [b\forceinclude\x.h, a, c]. When none matches,
        /// IndexOf(null) returns -1 and nothing moves; an entry already first stays where it is.
        /// </summary>
        private void OrderForceIncludes(Compiler compiler)
        {
            String temp = compiler.ForceIncludes.FirstOrDefault(s => s.Contains(PRIORITY_FORCEINCLUDE));
            int index = compiler.ForceIncludes.IndexOf(temp);

            if (index > 0)
            {
                compiler.ForceIncludes.RemoveAt(index);
                compiler.ForceIncludes.Insert(0, temp);
            }
        }

        /// <summary>
        /// Distinct keeps the first of each repeated value, so the list order is otherwise kept.
        /// </summary>
        private void RemoveDuplicates()
        {
            foreach (ProjectDirectory dir in this.Project.Directories)
            {
                RemoveDuplicatesFilenames(dir);
            }

            foreach (Target target in Project.Targets)
            {
                target.Settings.Compiler.ForceIncludes = target.Settings.Compiler.ForceIncludes.Distinct().ToList();
                target.Settings.Compiler.AdditionalIncludeDirectories = target.Settings.Compiler.AdditionalIncludeDirectories.Distinct().ToList();
            }
        }

        /// <summary>
        /// Creates the list for a makefile on first use.
        /// </summary>
        private void AddMissingFile(string makefile, string file)
        {
            List<string> tuple;
            if (!this.missingFiles.TryGetValue(makefile, out tuple))
            {
                tuple = new List<string>();
                this.missingFiles[makefile] = tuple;
            }

            tuple.Add(file);
        }

        /// <summary>
        /// Flags a missing file and records it under the makefile. Parse files are checked through
        /// their .psc; other files only when they are .cpp or .h, and then not if they are .tab
        /// outputs or a matching .psc exists. A missing x_parser.h is excused by x.psc, a missing
        /// y.cpp by y.psc, and a missing z.hpp is never reported.
        /// </summary>
        private void CheckMissing(string makefile, ProjectFile file)
        {
            // For a Parse entry, the source on disk is the path with .psc appended.
            if (file.Parse)
            {
                string pscFile = Path.GetFullPath(file.Path + ".psc");

                // If you get this message then perhaps a filename had a file parsed, but wasn't added to
                // the makefile.
                // Where do the filenames come from?
                // makefile lines: to be parsed declarations are like: !{ aParseFilename.h }!
                // parentheses like: aNonParseFilename.h() just become a project files

                // With multiple branches in the same workspace it wouldn't be unusual for a real
                // source filename to be missing, as a source filename added in one branch
                // isn't available in another.
                if (!File.Exists(pscFile))
                {
                    this.AddMissingFile(makefile, pscFile);
                    file.IsMissing = true;
                }
            }
            else
            {
                string filePath = Path.GetFullPath(file.Path);

                if (!File.Exists(filePath))
                {
                    //special case pre-build .tab files
                    if (filePath.EndsWith(".cpp", StringComparison.OrdinalIgnoreCase) ||
                        filePath.EndsWith(".h", StringComparison.OrdinalIgnoreCase))
                    {
                        if (!filePath.EndsWith(".tab.cpp", StringComparison.OrdinalIgnoreCase) &&
                            !filePath.EndsWith(".tab.h", StringComparison.OrdinalIgnoreCase))
                        {
                            // This comparison is case-sensitive, unlike the extension checks above
                            // it.
                            if (filePath.EndsWith("_parser.h"))
                            {
                                if (!File.Exists(filePath.Replace("_parser.h", ".psc")))
                                {
                                    this.AddMissingFile(makefile, filePath);
                                    file.IsMissing = true;
                                }
                            }
                            else if (!File.Exists(Path.ChangeExtension(filePath, ".psc")))
                            {
                                this.AddMissingFile(makefile, filePath);
                                file.IsMissing = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns how many headers were added from searchDir and all its descendants. Every header
        /// goes into the one addDir, however deep its source is.
        /// </summary>
        private int CreateParserArtefacts(ProjectDirectory addDir, ProjectDirectory searchDir)
        {
            int newFilesAdded = 0;

            foreach (ProjectFile file in searchDir.Files)
            {
                if (file.Parse)
                {
                    // A Parse file at a\foo gives a\foo_parser.h.
                    ProjectFile parserFile = new ProjectFile(file.Path + PARSER_HDR, String.Empty, null, null);
                    addDir.Add(parserFile);
                    ++newFilesAdded;
                }
            }

            foreach (ProjectDirectory searchDirSubDir in searchDir.Directories)
            {
                newFilesAdded += CreateParserArtefacts(addDir, searchDirSubDir);
            }

            return newFilesAdded;
        }

        /// <summary>
        /// Inlines the makefile of dir, then that of each subdirectory in turn, with depth growing
        /// by one per level. Any exception, such as one from a directory that does not exist, is
        /// logged and ends only the search of that subtree.
        /// </summary>
        private void PreProcessDirSearch(string dir, List<string> lines, int depth, RSG.SourceControl.Perforce.P4 p4)
        {
            try
            {
                string makeFile = Directory.GetFiles(dir, MEGA_PROJECT_MAKEFILE_PATTERN).FirstOrDefault();
                string deprecatedMakeFile = Directory.GetFiles(dir, DEPRECATED_MEGA_PROJECT_MAKEFILE).FirstOrDefault();

                // When both kinds exist, the *.makefile file wins and the legacy file is ignored.
                if (makeFile != null && deprecatedMakeFile != null)
                {
                    this.Warning("\t\tThere should not be both a .makefile and a makefile.txt in the same folder. The makefile.txt will be ignored in {0}", dir);
                }

                // Falls back to makefile.txt only when no *.makefile file was found.
                if (string.IsNullOrEmpty(makeFile))
                {
                    makeFile = deprecatedMakeFile;
                }

                if (!String.IsNullOrEmpty(makeFile))
                {
                    Trace("Preprocessing {0}", makeFile);

                    // Only do the pre-process if we've not done it before as recursion might have done it
                    // or the file/directory is referenced from several places.
                    if (!MakefilesDiscovered.Contains(makeFile))
                    {
                        // Marked before recursing, so a later reference to the same path is
                        // skipped.
                        MakefilesDiscovered.Add(makeFile);
                        if (!PreProcess(Path.GetFileName(makeFile), dir, lines, p4, depth + 1))
                        {
                            Error("Error PreProcessing {0}", makeFile);
                        }
                    }
                }

                // Every subdirectory is searched, whether or not this folder had a makefile.
                foreach (string subDir in Directory.GetDirectories(dir))
                {
                    this.PreProcessDirSearch(subDir, lines, depth + 1, p4);
                }
            }
            catch (Exception e)
            {
                Log.ToolException(e, "Error recursing directory {0}", dir);
            }
        }

        /// <summary>
        /// Preprocessed output based on the simple design I wanted, its not well designed and could do with work.
        /// </summary>
        /// <param name="makefileFilename"></param>
        /// <param name="workingDirectory"></param>
        /// <param name="allLines"></param>
        /// <param name="depth"></param>
        /// <returns></returns>
        public Dictionary<string, Tuple<uint, List<String>>> preprocessed = new Dictionary<string, Tuple<uint, List<String>>>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Order number given to each makefile when its preprocessing starts; LoadUnityConfig's
        /// entry takes a number from the same counter.
        /// </summary>
        private uint preprocessedOrder = 0;
        /// <summary>
        /// Appends the lines of makefileFilename to allLines with comments removed. Include lines
        /// are replaced by the included file's lines inside a Directory scope, Directory blocks by
        /// the makefiles found under each listed folder, and a few keys are consumed or dropped.
        /// The whole output is wrapped in a generated Makefile scope, and the result is false when
        /// any nested include failed.
        /// </summary>
        private Boolean PreProcess(String makefileFilename, String workingDirectory, List<String> allLines, RSG.SourceControl.Perforce.P4 p4, int depth = 0)
        {
            string currentMakefile = Path.Combine(workingDirectory, makefileFilename);
            Tuple<uint, List<String>> alreadyPreprocessed;
            // A file already preprocessed successfully contributes its cached lines again without
            // being read a second time.
            if (preprocessed.TryGetValue(currentMakefile, out alreadyPreprocessed))
            {
                allLines.AddRange(alreadyPreprocessed.Item2);
                return true;
            }

            // The order number is taken now, before any nested file, even though the entry is
            // stored only on success.
            alreadyPreprocessed = new Tuple<uint, List<string>>(preprocessedOrder++, new List<string>());
            List<String> lines = alreadyPreprocessed.Item2;

            // Returns the previous top, which Directory blocks use as their base folder. This
            // file's folder becomes the current directory for its relative paths.
            String oldWorkingDirectory = PushCurrentDirectory(workingDirectory);
            Boolean result = true;

            Boolean bInDirScope = false;

            makefileFilename = Path.Combine(workingDirectory, makefileFilename);
            
            // A missing file is logged but still produces an empty Makefile scope, and the result
            // stays true.
            if (!File.Exists(makefileFilename))
            {
                Log.Error("File not found during makefile preprocess {0}", makefileFilename);
            }

            ProjectGeneratorHelper.AddFileToCheckOnHead(makefileFilename, Log);

            IEnumerable<String> fileLines = File.Exists(makefileFilename) ? File.ReadLines(makefileFilename) : new List<string>();

            // Parse turns this header into a MakefileScope and a makefileStack entry, and the
            // closing line written at the end pops both.
            AddPreprocessedLine(OpenScope(MAKEFILE_MAKEFILE + " " + makefileFilename), depth, lines);
            ++depth;
            
            foreach (String l in fileLines)
            {
                String line = RemoveComment(l).Trim();

                if (line.Length == 0 || line[0] == MAKEFILE_COMMENT_CHAR)
                {
                    // Always remove comments
                    continue;
                }
                String line2 = null;

                // Template and BuildTemplate lines are dropped here and never reach the parser.
                if (MatchTemplate(line, ref line2))
                {
                    continue;
                }

                String buildTemplateLine = null;

                if (MatchBuildTemplate(line, ref buildTemplateLine))
                {
                    continue;
                }

                String valueString = null;

                if (MatchLangauge(line, ref valueString))
                {
                    Language language;
                    // Enum.TryParse is case-sensitive; an unknown name is logged and leaves
                    // Project.Language as it was.
                    if (Enum.TryParse<Language>(valueString, out language))
                    {
                        Project.Language = language;
                    }
                    else
                    {
                        Log.Error("Unknown language: {0}", line);
                    }
                    continue;
                }

                if (MatchParserExtract(line))
                {
                    // Switches on parser-extract mode, which also stops later RootDirectory lines
                    // from being applied or passed on.
                    Project.ParserExtract = true;
                    continue;
                }

                if (MatchParserIgnore(line))
                {
                    // ParserIgnore is set only if ParserExtract was not seen earlier in the
                    // flattened input.
                    if (!Project.ParserExtract)
                    {
                        Project.ParserIgnore = true;
                    }
                    continue;
                }

                String rootDirectory = String.Empty;

                // Sets Project.RootDirectory relative to this makefile's folder and keeps the line
                // for the parser. A later RootDirectory line in any makefile overwrites the value.
                if (MatchRootDirectory(line, ref rootDirectory))
                {
                    if (!Project.ParserExtract)
                    {
                        Project.RootDirectory = Path.GetFullPath(Path.Combine(workingDirectory, rootDirectory));
                        AddPreprocessedLine(line, depth, lines);
                    }
                    continue;
                }

                if (MatchDirectories(line))
                {
                    // Change cwd to the workingDirectory, we want a fresh start processing directories to ensure relative to the workingDirectory dir.
                    bInDirScope = true;
                    // The directory list is resolved from the previous current directory. For the
                    // root makefile that is its own folder; for an included one it is the
                    // includer's current folder.
                    workingDirectory = Path.GetFullPath(oldWorkingDirectory);
                    SetCurrentDirectory(workingDirectory);
                    // The '#' turns the note into a comment, so the parser reads a plain
                    // 'Directory <path> {' and pushes that directory.
                    AddPreprocessedLine(DirectoryOpenScope(workingDirectory) + "# mega project directory - not relative to root directory!", depth, lines);
                    continue;
                }
                else if (bInDirScope)
                {
                    // The first '}' in the block ends it; afterwards the current directory becomes
                    // RootDirectory when one was set.
                    if (MatchEndScope(line))
                    {
                        bInDirScope = false;
                        AddPreprocessedLine(DirectoryCloseScope(Path.GetFullPath(oldWorkingDirectory)) + " - mega project directory", depth, lines);
                        
                        if (Project.RootDirectory != null)
                        {
                            workingDirectory = Project.RootDirectory;
                            SetCurrentDirectory(workingDirectory);
                        }
                        else
                        {
                            Log.Warning("A root directory was not found for this makefile, please review the makefile");
                        }
                        continue;
                    }

                    String currentDirectory = null;

                    // Always delve into any directories from here in as far as potential to correct #line
                    if (MatchDirectoriesDir(line, ref currentDirectory))
                    {
                        // ExpandEnvironmentVariables replaces %NAME% references; the unexpanded
                        // text is what goes into the generated Directory line.
                        String expandedLine = Environment.ExpandEnvironmentVariables(currentDirectory);

                        String dir = Path.GetFullPath(Path.Combine(workingDirectory, expandedLine));

                        if (!Directory.Exists(dir))
                        {
                            Warning("Directory {0} doesn't exist.", dir);
                        }

                        // The generated scope is written even when the folder is missing; the
                        // search below then logs the failure.
                        AddPreprocessedLine(DirectoryOpenScope(currentDirectory), depth, lines);

                        if (!Directory.Exists(dir))
                        {
                            Warning("Directory {0} doesn't exist.", dir);
                        }

                        // Makes dir the current directory while its tree is searched, so nested
                        // makefiles resolve against it, then restores the previous one.
                        String prevWorkingDirectory = GetCurrentDirectory();
                        SetCurrentDirectory(dir);
                        PreProcessDirSearch(dir, lines, depth + 1, p4);
                        // Restore back to the makefile directrory for this scope ...
                        SetCurrentDirectory(prevWorkingDirectory);

                        AddPreprocessedLine(DirectoryCloseScope(currentDirectory), depth, lines);
                        continue;
                    }
                }

                String includefile = String.Empty;
                if (MatchIncludeFile(line, ref includefile))
                {
                    // LINE DIRECTIVE s
                    // includefile:
                    // BUILD\GAME\Build\common\Parsers\PropertyExport.psc
                    // BUILD/GAME/Build/common/Parsers/PropertyExport.psc
                    // UP LEVELS:
                    // ../Build/common/Parsers/Anim.psc
                    // .\statics.psc
                    // ..\MetaData\Databases\GeometryExport.psc
                    // PSC ref:
                    // Include 	 		networkParserSchemas.psc
                    // ENV VAR:
                    // Include $(BUILD_BRANCH)/common/Parsers/Anim.psc
                    //
                    // Syntactic Sugar for Include: pre-pending RootDirectory if set.
                    // needed to affect the '#line'
                    //
                    String includeFilename = Path.GetFileName(includefile);
                    // Possible fix for INI files
                    String includeFileFolder = Path.GetDirectoryName(Environment.ExpandEnvironmentVariables(includefile));
                    // Candidate folders are tried in order: current/RootDirectory/includeFolder
                    // (or just the current folder when there is no RootDirectory), then
                    // current/includeFolder. If neither holds the file, the first candidate is
                    // kept so that PreProcess reports it missing. RootDirectory is absolute, so
                    // Path.Combine drops the current folder: with root C:\r and 'Include
                    // sub\x.txt', C:\r\sub is tried first.
                    String currentDirectory = GetCurrentDirectory();
                    String fileFolder = String.IsNullOrEmpty(Project.RootDirectory) ?
                        currentDirectory : Path.Combine(currentDirectory, Project.RootDirectory, includeFileFolder);

                    if (!File.Exists(Path.Combine(fileFolder, includeFilename)))
                    {
                        fileFolder = Path.Combine(currentDirectory, includeFileFolder);
                        if (!File.Exists(Path.Combine(fileFolder, includeFilename)))
                        {
                            fileFolder = String.IsNullOrEmpty(Project.RootDirectory) ?
                                currentDirectory : Path.Combine(currentDirectory, Project.RootDirectory, includeFileFolder);
                        }
                    }

                    fileFolder = Path.GetFullPath(fileFolder);
                    // Recorded so Parse later lists it in _projgen and in the solution items.
                    IncludedFiles.Add(Path.Combine(fileFolder, includeFilename));
                    // The Directory scope around the included lines makes their relative paths
                    // resolve in the include's folder during the parse.
                    AddPreprocessedLine(DirectoryOpenScope(fileFolder), depth, lines);

                    // A failed include marks this file as failed, which also keeps it out of the
                    // cache, but processing continues.
                    if (!PreProcess(includeFilename, fileFolder, lines, p4, depth + 1))
                    {
                        result = false;
                    }
                    AddPreprocessedLine(DirectoryCloseScope(fileFolder), depth, lines);
                    continue;
                }

                String projectName = String.Empty;
                if (MatchKeyValOut(line, MAKEFILE_PROJECT, out projectName))
                {
                    // At root depth 1, so only the root makefile's Project line is kept. Each
                    // Project line then raises depth for the rest of the file, which indents later
                    // lines and feeds the ignore test below.
                    if (depth <= 1)
                    {
                        AddPreprocessedLine(line, depth, lines);
                    }
                    ++depth;
                    continue;
                }

                Boolean megaProjectIgnore = false;
                foreach (String megaProjectIgnoreString in megaProjectIgnoreList)
                {
                    String dummyVal = String.Empty;
                    // Nested makefiles start at depth 2 or more and add one on entry, so their
                    // ProjectType and ConfigurationType lines are always above 2 and dropped. The
                    // root makefile stays at 2 or below until a second Project line, so it keeps
                    // its own.
                    if (MatchKeyValOut(line, megaProjectIgnoreString, out dummyVal) && depth > 2)
                    {
                        megaProjectIgnore = true;
                    }
                }

                if (!megaProjectIgnore)
                {
                    AddPreprocessedLine(line, depth, lines);
                }
            }

            // Pops this file's dirStack entry, which Directory blocks may have replaced. depth is
            // decremented once, which affects only the indent of the closing line.
            PopCurrentDirectory();
            --depth;

            // The appended path follows the comment character, so the parser sees only '}'.
            AddPreprocessedLine(CloseScope() + Path.Combine(workingDirectory, makefileFilename), depth, lines);
                       
            // Once all the parsing is done, makefile Language overwrites target language. 
            // We want one language per makefile, so it overwrites it for all targets.
            if (Project.Language != Language.Invalid)
            {
                foreach (Target target in Project.Targets)
                {
                    target.Language = Project.Language;
                }
            }
            
            // Only successful results are cached and passed to the caller. A failed file's lines
            // are dropped, and the file is read again if it is referenced later.
            if (result == true)
            {
                allLines.AddRange(lines);
                this.preprocessed[currentMakefile] = alreadyPreprocessed;
            }
            return result;
        }

        /// <summary>
        /// Replaces the top of dirStack instead of pushing, so a later PopCurrentDirectory still
        /// removes exactly one entry per makefile. With an empty stack it just pushes, and an empty
        /// path is logged but stored anyway.
        /// </summary>
        private void SetCurrentDirectory(String workingDirectory)
        {
            try
            {
                if (String.IsNullOrEmpty(workingDirectory))
                {
                    Log.Error("No working directory set!");
                }

                if (dirStack.Count > 0)
                {
                    dirStack.Pop();
                }

                dirStack.Push(workingDirectory);
            }
            catch (Exception e)
            {
                Log.ToolException(e, "Set Current directory failed : '{0}'", workingDirectory);
            }
        }

        /// <summary>
        /// Stores the full path and returns the previous top, or an empty string when the stack was
        /// empty.
        /// </summary>
        private String PushCurrentDirectory(String directory)
        {
            String previousDirectory = "";

            if (dirStack.Count > 0)
            {
                previousDirectory = dirStack.Peek();
            }

            dirStack.Push(Path.GetFullPath(directory));
            return previousDirectory;
        }

        /// <summary>
        /// Returns false when there was nothing to pop.
        /// </summary>
        private Boolean PopCurrentDirectory()
        {
            if (dirStack.Count > 0)
            {
                dirStack.Pop();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Logs and returns an empty string when the stack is empty; later Path.Combine and
        /// GetFullPath calls then resolve against the process folder.
        /// </summary>
        private String GetCurrentDirectory()
        {
            if (dirStack.Count > 0)
            {
                return dirStack.Peek();
            }
            Log.Error("Makefile dirStack is empty, Push/Pop error occured");
            return "";
        }

        /// <summary>
        /// Pushes the folder, preprocesses the root makefile into one list of lines, registers the
        /// makefiles it read, parses the lines into the project and solution, substitutes
        /// environment values, and unwinds. It returns the preprocess result; errors during the
        /// line parse throw instead.
        /// </summary>
        private Boolean Parse(String makefileFilename, String workingDirectory, RSG.SourceControl.Perforce.P4 p4)
        {
            Int32 depth = 0;
            // When dirStack was empty, the previous top is empty, so the root directory falls back
            // to the makefile's folder.
            String oldWorkingDirectory = PushCurrentDirectory(workingDirectory);
            if (String.IsNullOrEmpty(oldWorkingDirectory))
            {
                oldWorkingDirectory = workingDirectory;
            }

            // The root makefile joins the included ones, so it too goes into _projgen and the
            // solution items.
            IncludedFiles.Add(Path.Combine(workingDirectory, makefileFilename));
            List<String> lines = new List<string>();

            // Bottom entry of the scope stack; every directory and scope opened while parsing sits
            // above it.
            ProjectDirectory rootDir = new ProjectDirectory(oldWorkingDirectory);
            LinkedList<Object> scopeStack = new LinkedList<Object>();
            PushScope(rootDir, scopeStack);

            if (TRACE_MAKEFILENAMES)
            {
                Log.Message(String.Empty.PadLeft(depth) + "Makefile: Parse {0}/{1}", workingDirectory, makefileFilename);
            }

            Boolean preprocessed = PreProcess(makefileFilename, workingDirectory, lines, p4);

            // No lines means nothing to parse; the directory pushed above is undone and the call
            // counts as a success.
            if (lines.None())
            {
                PopCurrentDirectory();
                return true;
            }

            if (preprocessed)
            {
                if (WRITE_PREPROCESSED_FILES)
                {
                    File.WriteAllText(makefileFilename + PREPROCESSED_FILETYPE, String.Join("\n", lines.ToArray()));
                }
            }
            else
            {
                // The parse still goes ahead on whatever lines were produced.
                Error("Makefile: Preprocess indicated there was a fault.");
            }

            // self-alize!
            foreach (String filename in IncludedFiles)
            {
                // Runs before the parse, so entries are added only if the project already has a
                // top-level directory; AddProjectGeneratorFiles returns early otherwise.
                AddProjectGeneratorFiles(filename, workingDirectory);
            }

            ParseEachLine(makefileFilename, workingDirectory, scopeStack, rootDir, depth, lines);
            // Runs after all lines, so every Environment value is known when %KEY% references in
            // settings are replaced.
            ApplyEnvironment();

            if (Solution.IsValid())
            {
                // The root makefile and all included ones become solution items.
                Solution.SolutionItems.Add(makefileFilename);

                foreach (String filename in IncludedFiles)
                {
                    Solution.SolutionItems.Add(filename);
                }
            }

            PopCurrentDirectory();
            // Removes rootDir; anything left means a scope was opened without its closing '}'.
            // Parser-extract mode skips the warning.
            PopScope(scopeStack);

            if (scopeStack.Count > 0 && !Project.ParserExtract)
            {
                Log.Warning("ScopeStack depth is {0} - there must be unbalanced scope in your makefiles.", scopeStack.Count);
            }

            return preprocessed;
        }

        /// <summary>
        /// Replaces %KEY% in the references, libraries, include directories and force includes of
        /// every target with the Environment value minus its $(ProjectDir) prefix. FOO =
        /// '$(ProjectDir)lib' turns %FOO%\x.lib into lib\x.lib.
        /// </summary>
        private void ApplyEnvironment()
        {
            foreach (KeyValuePair<string, string> environmentVariable in Project.Environment)
            {
                String key = "%" + environmentVariable.Key + "%";
                String replacement = environmentVariable.Value.Replace("$(ProjectDir)", String.Empty);

                foreach (Target target in Project.Targets)
                {
                    target.Settings.General.References = target.Settings.General.References
                        .Select(r => r.Replace(key, replacement)).ToList();
                    target.Settings.Linker.Libraries = target.Settings.Linker.Libraries
                        .Select(r => r.Replace(key, replacement)).ToList();
                    target.Settings.Compiler.AdditionalIncludeDirectories = target.Settings.Compiler.AdditionalIncludeDirectories
                        .Select(r => r.Replace(key, replacement)).ToList();
                    target.Settings.Compiler.ForceIncludes = target.Settings.Compiler.ForceIncludes
                        .Select(r => r.Replace(key, replacement)).ToList();
                }
            }
        }

        /// <summary>
        /// Appends to the end of the linked list, which serves as the top of the stack.
        /// </summary>
        private void PushScope(Object obj, LinkedList<Object> scopeStack)
        {
            if (TRACE_SCOPESTACK)
            {
                String s = String.Format("Push {0} {1} : {2}", obj.GetHashCode(), obj.GetType(), obj);
                s = s.PadLeft(scopeStack.Count + s.Length, ' ');
                Log.Message(s);
            }
            scopeStack.AddLast(obj);
        }

        /// <summary>
        /// The stack must not be empty: Last is null then, and reading its Value throws.
        /// </summary>
        private void PopScope(LinkedList<Object> scopeStack)
        {
            Object obj = scopeStack.Last.Value;
            scopeStack.RemoveLast();
            if (TRACE_SCOPESTACK)
            {
                String s = String.Format("Pop {0} {1}: {2}", obj.GetHashCode(), obj.GetType(), obj);
                s = s.PadLeft(scopeStack.Count + s.Length, ' ');
                Log.Message(s);
            }
        }

        /*       
          Here are the different line types with comments where written:

          + Makefile <filepath> ( use double-quotes if path has spaces )
              + note: sub-Makefiles are relative as these by design live in their project folder )
          + [x]Project <NAME>
          + Config <CONFIG>   ***\Therefore the old %(DirToModuleMacro)\%(Filename)%(Extension) syntax is no longer valid
          + RootDirectory <DIR> ( to target suite location )
          + Include <SUITE_DIR>\makefile.txt ( SUITE_DIR can be an env var with no trailing slash )
          + [x]Directories { <SUITE_DIR> }
              + Directory <DIR> ( relative to root )

              IF USING REGULAR EXPRESSIONS IN MAKEFILE FILENAMES
              + !e.g Files (Goes through the dir of _this_ makefile, with this pattern, and does not recurse directories)
                + !*.cpp
              + !e.g Files (Goes through the dir of _this_ makefile, with this pattern, and does not recurse directories)
                + !*.cpp
                + !*.*pp
            + Files (Goes through the dir of _this_ makefile, with no pattern, and does not recurse directories)
              + [x]Files { <FILE>+ } ( as above )
            + Parse
              + [x]Parse { <FILE>+ } 'Files to have a _parser.h artifical by-product'
            + [x]Custom
              + Custom { <FILE>+ }
              + Custom <FILE> { Command '' Description '' Dependencies '' Outputs '' }
            + [x]Solution <SLN_PATH> { ProjectReferences/References/Solution_Config_Rules/Build_Rules etc. }
              + [x]Solution <SLN_PATH> { ProjectReferences/References/Solution_Config_Rules/Build_Rules etc. }
            + [x]Property '<PROPERTY_PATH>\<VALUE>'

            + Exporters { <EXPORTER>+ }
            + Libraries { <LIBRARY>+ }

            + Rules { [x] <CONDITION> <VARIABLE_PATH> ( <OPERATOR> '<VALUE>' )+ }
            + Rules { <VARIABLE_PATH> ( <OPERATOR> '<VALUE>' )+ }
            + Condition [x]<CONDITION> { <RULE>+ }
            + Action Set { [x]<VARIABLE_PATH> = '<VALUE>' }
            + [x]IncludePath <PATH>

            + ForceInclude <FILE>

            + <PATH\VARIABLE> = <VALUE>
            + Keyword = <ATL_PROJECT>

            [x]ProjectType <TYPE> ( cannot be in a Condition scope ) ( outputs <PROJECTTYPE> )
          + FrameworkVersion <VERSION> ( outputs <FRAMEWORKVERSION> )

          + TitleId <TITLEID>
          + AdditionalSections <GEN_XEX_ADD_SEC>

            + [x]Define <PREPROCESSOR_DEFINITION>[ '=' <VALUE> ]]

            + UsePrecompiledHeader <TYPE> ( Create> Use ) ( cannot be in a Condition scope ) ( outputs <PCH> and <FORCEINCLUDES> )
            + PrecompiledHeaderFile <FILENAME>
            + PrecompiledHeaderThrough <FILENAME>

          + WarningLevel
            + WarningLevel_1
            + WarningLevel_2
            + WarningLevel_3
            + WarningLevel_4

            TreatWarningAsError
            + TreatWarningAsError_True
            + TreatWarningAsError_False

            + VarStringCheck
            + VarStringCheck_True
            + VarStringCheck_False

            + LanguageStandard

          + HardwareBufferStripping
          + HardwareBufferStripping_True
          + HardwareBufferStripping_False

          + Platform <PLATFORM>    ( outputs <PLATFORM> )

          + NewPlatform <PLATFORM>

          + Template <TEMPLATE>
        */

        private void ParseEachLine(String makefileFilename, String workingDirectory, LinkedList<Object> scopeStack,
            ProjectDirectory curDir, Int32 depth, List<String> lines)
        {
            // Reused as the capture for most matches below, so it may hold a config, a path or a
            // file name depending on the branch.
            String config = String.Empty;
            // Platform of the custom command being filled; reset to Invalid when its scope closes.
            Platform customFilePlatform = Platform.Invalid;
            // Receives Command, Description, Dependencies and Outputs until a Platform line inside
            // a custom file starts a fresh command.
            CustomCommand tmpCustomCommand = new CustomCommand();
            // Property path from the latest Action header, used by the assignment lines in that
            // scope.
            String action = String.Empty;
            // Conditions of the Condition scopes open at this point, joined with ' && '.
            String conditions = String.Empty;
            // Text of the open ExporterRules brackets; a non-empty value sends new rules to
            // ExporterRules.
            String exporterConditions = String.Empty;
            // Set by NewPlatform headers through ParseNewScopes and passed as the platform name
            // when Config lines create targets.
            String scope = String.Empty;
            String scope2 = String.Empty;
            // Replaced through ParseNewScopes by each '<name> <path> {' project inside a Solution
            // Projects scope; Dependencies lines then add names to it.
            SolutionProject currSolutionProject = new SolutionProject(Log,string.Empty,string.Empty);
            currSolutionProject.directory = workingDirectory; // This is a guess, but I don't think it's the root!
            // The custom file that Platform and command lines inside a Custom scope attach to.
            ProjectFile tmpCustomFile = null;
            // Set by 'Parse <dir> {' and not cleared when that scope closes, so later plain files
            // also carry it.
            String parserDir = String.Empty;
            // Becomes true once the first RootDirectory line has pushed a directory; later '.'
            // roots are then skipped.
            Boolean bInDirScope = false;
            // Switched on when pch.cpp is listed, so every later file is marked to use the
            // precompiled header.
            Boolean usesPch = false;

            // Check for root directory; if none is declared one is inserted before the parse.
            EmbeddedLibPlatformScope tempEmbeddedLibPlatform;
            bool bRootDirFound = false;
            string rootdir = string.Empty;
            // The first pass only checks whether any RootDirectory line exists.
            foreach (String l in lines)
            {
                ++_linesParsed;
                String line = RemoveComment(l).Trim();
                if (MatchRootDirectory(line, ref rootdir))
                {
                    bRootDirFound = true;
                    break;
                }
            }
            // With no RootDirectory line, 'RootDirectory .' is inserted at the start of the
            // caller's list, so a directory is always pushed and registered before any file line.
            if (!bRootDirFound)
            {
                // Makefile doesn't declare it's root directory, therefore it's relative to the workingDirectory.
                // (This is probably incorrect as it really should be relative to the processingDirectory)
                // For now we preserve this behaviour by inserting a rulename into the array of lines before the parse.
                lines.Insert(0, "RootDirectory .");
            }

            foreach (String l in lines)
            {
                ++_linesParsed;
                // Comments are removed but the line is not trimmed; every pattern allows
                // surrounding whitespace.
                String line = RemoveComment(l);

                try
                {
                    if (TRACE_MAKELINES)
                    {
                        Log.Message(IndentString(line, depth));
                    }

                    if (MatchBlankLine(line))
                    {
                        // Blank Line? Nothing to do ...
                        continue;
                    }
                    // A bare '{' line is skipped; its scope was already opened by the header above
                    // it.
                    if (MatchRegex(line, MAKEFILE_OPEN_SCOPE))
                    {
                        continue;
                    }

                    // Each ExporterRules header appends its bracket text directly to
                    // exporterConditions, with no separator.
                    String exporterRuleName = MatchExporterRules(line);
                    if (exporterRuleName != null)
                    {
                        PushScope(new ExporterRulesScope(), scopeStack);
                        exporterConditions += exporterRuleName;
                        continue;
                    }

                    // The key/value setters below write to each target that exists at this moment.
                    // A setting placed before the Config lines that create the targets reaches
                    // none of them.
                    if (this.MatchProjectType(line))
                    {
                        continue;
                    }

                    // ConfigurationType sets the same project type as ProjectType.
                    if (this.MatchConfigurationType(line))
                    {
                        continue;
                    }

                    if (this.MatchFrameworkVersion(line))
                    {
                        continue;
                    }

                    if (this.MatchPlatformToolset(line))
                    {
                        continue;
                    }

                    if (this.MatchOutputPath(line))
                    {
                        continue;
                    }

                    if (this.MatchOutputFilename(line))
                    {
                        continue;
                    }

                    if (this.MatchTargetExt(line))
                    {
                        continue;
                    }

                    if (this.MatchTargetName(line))
                    {
                        continue;
                    }

                    if (this.MatchOverrideOutputFilename(line))
                    {
                        continue;
                    }

                    if (this.MatchTitleId(line))
                    {
                        continue;
                    }

                    if (this.MatchAdditionalSections(line))
                    {
                        continue;
                    }

                    if (MatchForceInclude(line))
                    {
                        continue;
                    }

                    // The plain form needs whitespace after IncludePath, so IncludePath[cond]
                    // lines fall through to MatchIncludePathRuled below.
                    if (MatchIncludePath(line))
                    {
                        continue;
                    }

                    if (MatchResourceIncludePath(line))
                    {
                        continue;
                    }

                    if (MatchDefine(line))
                    {
                        continue;
                    }

                    if (MatchResourceDefine(line))
                    {
                        continue;
                    }

                    // These two lines have no value; their presence alone switches the resource
                    // inheritance flag on for every existing target.
                    if (MatchResourceInheritDefine(line))
                    {
                        continue;
                    }

                    if (MatchResourceInheritAdditionnalInclude(line))
                    {
                        continue;
                    }

                    // The scope form is tried before the plain EmbeddedLib form, which would also
                    // match it.
                    if (MatchEmbeddedLibPlatformScope(scopeStack, line, out tempEmbeddedLibPlatform))
                    {
                        continue;
                    }

                    if (MatchEmbeddedLibPlatform(line))
                    {
                        continue;
                    }

                    if (MatchWindowsTargetPlatformVersion(line))
                    {
                        continue;
                    }

                    if (MatchDisableFastUpToDateCheck(line))
                    {
                        continue;
                    }

                    if (MatchPreferredToolArchitecture(line))
                    {
                        continue;
                    }

                    if (MatchVCToolsVersion(line))
                    {
                        continue;
                    }

                    if (MatchApplicationEnvironment(line))
                    {
                        continue;
                    }

                    if (MatchPlatformTargetsFound(line))
                    {
                        continue;
                    }

                    if (MatchKeyword(line))
                    {
                        continue;
                    }

                    // Conditional include paths become rules in Rules rather than direct settings,
                    // so they take effect when ProcessRules runs.
                    if (MatchIncludePathRuled(line))
                    {
                        continue;
                    }

                    if (MatchMakeBuildCommandLine(line))
                    {
                        continue;
                    }

                    if (MatchMakeReBuildCommandLine(line))
                    {
                        continue;
                    }

                    if (MatchMakeCleanCommandLine(line))
                    {
                        continue;
                    }

                    if (MatchMakePreprocessorDefinitions(line))
                    {
                        continue;
                    }

                    if (MatchMakeIncludeSearchPath(line))
                    {
                        continue;
                    }

                    if (MatchMakeForcedIncludes(line))
                    {
                        continue;
                    }

                    if (MatchMakeOutput(line))
                    {
                        continue;
                    }

                    if (MatchMakeAssemblySearchPath(line))
                    {
                        continue;
                    }

                    if (MatchMakeForcedUsingAssemblies(line))
                    {
                        continue;
                    }

                    if (MatchMakeAdditionalOptions(line))
                    {
                        continue;
                    }

                    if (MatchIOSAppIconFolder(line))
                    {
                        continue;
                    }

                    if (MatchIOSLaunchImageFolder(line))
                    {
                        continue;
                    }

                    // iOS App Store Specific Views
                    if (MatchIOSAppStoreLanguages(line))
                    {
                        // The header's value is not used; the languages come from the lines inside
                        // the scope.
                        PushScope(new IOSAppStoreLanguagesScope(), scopeStack);
                        continue;
                    }

                    if (MatchIOSProductName(line))
                    {
                        continue;
                    }

                    if (MatchIOSOrientationsIPhone(line))
                    {
                        PushScope(new IOSOrientationsIPhoneScope(), scopeStack);
                        continue;
                    }
                    if (MatchIOSOrientationsIPad(line))
                    {
                        PushScope(new IOSOrientationsIPadScope(), scopeStack);
                        continue;
                    }
                    if (MatchIOSDeploymentTarget(line))
                    {
                        continue;
                    }

                    String root = String.Empty;
                    // Resolved against the nearest real directory on the scope stack, which for an
                    // included makefile is the Directory scope PreProcess wrapped around it. The
                    // directory is pushed and added as a top-level project directory, but it has
                    // no closing '}'; the pop after the loop removes the last entry on the stack.
                    if (MatchRootDirectory(line, ref root))
                    {
                        if (bInDirScope)
                        {
                            // A RootDirectory after the first is warned about; a '.' root is then
                            // ignored, while any other root pushes a further directory.
                            Warning("\t\tToo many 'root directories' specified '" + root + "'- this can led to scope closure imbalances which are hard to track down. Don't add the root directory unless you need to.");

                            // Additional makefiles declared as Include can have a root directory that
                            // makes sense for their sub-directories, but not if the makefile to which
                            // we shouldn't (and don't always) apply it.
                            if (root.Equals("."))
                            {
                                continue;
                            }
                        }

                        workingDirectory = Path.GetFullPath(Path.Combine(GetCurrentDirectory(scopeStack), root));
                        curDir = NewDirectory(workingDirectory, scopeStack, curDir);

                        // Only add the workingDirectory
                        Project.Directories.Add(curDir);
                        bInDirScope = true;
                        continue;
                    }

                    // Sets the project name; only the root makefile's Project line survives
                    // preprocessing.
                    if (MatchProject(line))
                    {
                        continue;
                    }

                    // Scope headers are tried before Config and '}' handling; ParseNewScopes
                    // returns true when it pushed a scope.
                    if (this.ParseNewScopes(scopeStack, ref scope, ref scope2, ref currSolutionProject, ref parserDir, line, curDir))
                    {
                        continue;
                    }

                    if (MatchConfig(line, ref config))
                    {
                        // The target takes the current NewPlatform name and this config. The
                        // project's platform list stays sorted and free of repeats.
                        Target target = new Target(Log, scope, config);
                        Project.Targets.Add(target);

                        if (!Project.Platforms.Contains(target.Platform))
                        {
                            Project.Platforms.Add(target.Platform);
                            Project.Platforms.Sort();
                        }

                        continue;
                    }

                    // Innermost scope; rootDir at the bottom keeps the stack non-empty here.
                    Object lastScope = scopeStack.Last();

                    // Closing depends on the innermost scope. Directories restore the working
                    // directory from the next directory down, Condition restores its enclosing
                    // conditions, and ExporterRules clears the exporter conditions. Makefile also
                    // pops makefileStack, and other marker scopes just pop.
                    if (MatchEndScope(line))
                    {
                        if (lastScope is ParserScope)
                        {
                            PopScope(scopeStack);
                        }
                        else if (lastScope is ParserDirScope)
                        {
                            PopScope(scopeStack);
                        }
                        else if (lastScope is IOSOrientationsIPhoneScope)
                        {
                            PopScope(scopeStack);
                        }
                        else if (lastScope is IOSOrientationsIPadScope)
                        {
                            PopScope(scopeStack);
                        }
                        else if (lastScope is IOSTargetsScope)
                        {
                            PopScope(scopeStack);
                        }
                        else if (lastScope is IOSAppStoreLanguagesScope)
                        {
                            PopScope(scopeStack);
                        }
                        else if (lastScope is ProjectDirectory)
                        {
                            // PopDirectory returns the nearest directory still on the stack, which
                            // may be virtual; only a real one changes workingDirectory.
                            curDir = PopDirectory(scopeStack);

                            // No need to update the workingDirectory like original version ( new path like above ).
                            // PopCurrentDirectory() might also be a problem, depends how it gets MSBuildProjectFullPath.
                            if (curDir != null && !curDir.IsVirtual)
                            {
                                workingDirectory = curDir.Path;
                            }
                        }
                        else if (lastScope is ConditionScope)
                        {
                            conditions = ((ConditionScope)lastScope).EnclosingConditions;
                            PopScope(scopeStack);
                        }
                        else if (lastScope is ExporterRulesScope)
                        {
                            exporterConditions = string.Empty;
                            PopScope(scopeStack);
                        }
                        else if (lastScope is CustomFilePlatformScope)
                        {
                            customFilePlatform = Platform.Invalid;
                            PopScope(scopeStack);
                        }
                        else if (lastScope is ProjectScope)
                        {
                            PopScope(scopeStack);
                        }
                        else if (lastScope is EmbeddedLibPlatformScope)
                        {
                            PopScope(scopeStack);
                        }
                        else if (lastScope is ReferencesScope)
                        {
                            PopScope(scopeStack);
                        }
                        else if (lastScope is ProjectReferencesScope)
                        {
                            PopScope(scopeStack);
                        }
                        else if (lastScope is EnvironmentScope)
                        {
                            PopScope(scopeStack);
                        }
                        else if (lastScope is MakefileScope)
                        {
                            // Keeps makefileStack in step with the scope stack, so warnings after
                            // this point name the enclosing makefile.
                            makefileStack.Pop();
                            PopScope(scopeStack);
                        }
                        else if (ExitScope(lastScope))
                        {
                            PopScope(scopeStack);
                        }
                        else
                        {
                            Error("Makefile: Exiting unknown scope");
                        }
                        continue;
                    }

                    // We always need this ...
                    if (MatchDirectory(line, ref config))
                    {
                        //config is resulting path, not "config"
                        if (Path.IsPathRooted(config))
                        {
                            // Directory paths are combined but not normalised, so parent-directory
                            // segments stay in the text that NewDirectory compares.
                            workingDirectory = config;
                        }
                        else
                        {
                            workingDirectory = Path.Combine(workingDirectory, config);
                        }

                        curDir = NewDirectory(workingDirectory, scopeStack, curDir);
                        continue;
                    }
                    else if (MatchFolder(line, ref config))
                    {
                        // Inside a virtual folder the name is appended to that folder's path, so
                        // nested folders chain their names; otherwise it is appended to the
                        // working directory.
                        String path = curDir.IsVirtual ? Path.Combine(curDir.Path, config) : Path.Combine(workingDirectory, config);
                        curDir = NewFolder(path, scopeStack, curDir);
                        continue;
                    }
                    else if (lastScope is RulesScope || lastScope is ExporterRulesScope || lastScope is ConditionScope || lastScope is PropertiesScope)
                    {
                        // Rule-like lines only count when the innermost scope is a rules,
                        // exporter-rules, condition or properties scope.
                        if (ParseRulesAndConditionScope(scopeStack, ref action, ref conditions, ref exporterConditions, line))
                        {
                            continue;
                        }
                    }
                    else if (lastScope is ActionScope)
                    {
                        if (ParseActionScope(action, line))
                        {
                            continue;
                        }
                    }
                    else if (IsInScope(scopeStack, typeof(CustomScope)))
                    {
                        if (this.MatchFolder(line, ref config))
                        {
                            String path = Path.Combine(workingDirectory, config);
                            curDir = NewFolder(path, scopeStack, curDir);
                            continue;
                        }
                        if (MatchCustomFilenameScope(line, ref config))
                        {
                            PushScope(new CustomFileScope(), scopeStack);
                            // Parser-extract mode skips registering the file but still makes it
                            // the current file for the command lines that follow.
                            tmpCustomFile = new ProjectFile(Path.GetFullPath(Path.Combine(workingDirectory, config)), String.Empty, null, null);

                            if (Project.ParserExtract)
                            {
                                continue;
                            }

                            if (!curDir.AddCustomFile(tmpCustomFile))
                            {
                                Warning("File " + tmpCustomFile.Path + " is referenced more than once in " + makefileStack.Peek());
                            }

                            this.CheckMissing(makefileStack.Peek(), tmpCustomFile);

                            continue;
                        }
                        if (MatchPlatform(line, ref config))
                        {
                            // Each Platform scope attaches a new command to the current custom
                            // file under that platform.
                            customFilePlatform = PlatformExtensions.Create(Log, config);
                            tmpCustomCommand = new CustomCommand();
                            tmpCustomFile.CustomCommand.Add(customFilePlatform, tmpCustomCommand);
                            PushScope(new CustomFilePlatformScope(), scopeStack);
                            continue;
                        }
                        if (MatchCustomFileCommand(line, ref config))
                        {
                            tmpCustomCommand.Command = config;
                            continue;
                        }
                        if (MatchCustomFileDescription(line, ref config))
                        {
                            tmpCustomCommand.Description = config;
                            continue;
                        }
                        if (MatchCustomFileDependencies(line, ref config))
                        {
                            tmpCustomCommand.Dependencies = config;
                            continue;
                        }
                        if (MatchCustomFileOutputs(line, ref config))
                        {
                            tmpCustomCommand.Outputs = config;
                            continue;
                        }
                        if (MatchCustomFilename(line, ref config))
                        {
                            tmpCustomFile = new ProjectFile(Path.GetFullPath(Path.Combine(workingDirectory, config)), String.Empty, null, null);

                            if (Project.ParserExtract)
                            {
                                continue;
                            }

                            if (!curDir.AddCustomFile(tmpCustomFile))
                            {
                                Warning("File " + tmpCustomFile.Path + " is referenced more than once in " + makefileStack.Peek());
                            }

                            this.CheckMissing(makefileStack.Peek(), tmpCustomFile);
                            continue;
                        }

                        Error("Error : During the CustomScope a line was not parsed.");

                        continue;
                    }
                    else if (lastScope is IOSOrientationsIPhoneScope)
                    {
                        if (ParseIOSOrientationScope(makefileFilename, line, scopeStack))
                        {
                            continue;
                        }
                    }
                    else if (lastScope is IOSOrientationsIPadScope)
                    {
                        if (ParseIOSOrientationScope(makefileFilename, line, scopeStack))
                        {
                            continue;
                        }
                    }
                    else if (lastScope is IOSTargetsScope)
                    {
                        if (ParseIOSTargetsScope(makefileFilename, line))
                        {
                            continue;
                        }
                    }
                    else if (lastScope is IOSAppStoreLanguagesScope)
                    {
                        if (ParseIOSAppStoreLanguagesScope(makefileFilename, line))
                        {
                            continue;
                        }
                    }
                    else if (lastScope is ExportersScope)
                    {
                        if (ParseExporterScope(makefileFilename, line))
                        {
                            continue;
                        }
                    }
                    else if (lastScope is LibrariesScope)
                    {
                        if (ParseLibrariesScope(makefileFilename, line))
                        {
                            continue;
                        }
                    }
                    else if (lastScope is ParserScope)
                    {
                        // Files listed in a Parse scope are added as parser files unless
                        // ParserIgnore is set.
                        if (this.MatchFilename(line, ref config))
                        {
                            ProjectFile parseFile = new ProjectFile(Path.GetFullPath(Path.Combine(workingDirectory, config)), String.Empty, null, null);

                            if (Project.ParserIgnore)
                            {
                                continue;
                            }

                            if (!curDir.AddParserFile(parseFile))
                            {
                                Warning("File " + parseFile.Path + " is referenced more than once in " + makefileStack.Peek());
                            }

                            this.CheckMissing(makefileStack.Peek(), parseFile);
                            continue;
                        }
                    }
                    else if (lastScope is ParserDirScope)
                    {
                        if (this.MatchFilename(line, ref config))
                        {
                            // Files in a 'Parse <dir>' scope also carry that directory.
                            ProjectFile parseFile = new ProjectFile(Path.GetFullPath(Path.Combine(workingDirectory, config)), String.Empty, null, parserDir);

                            if (Project.ParserIgnore)
                            {
                                continue;
                            }

                            if (!curDir.AddParserFile(parseFile))
                            {
                                Warning("File " + parseFile.Path + " is referenced more than once in " + makefileStack.Peek());
                            }

                            this.CheckMissing(makefileStack.Peek(), parseFile);
                            continue;
                        }
                    }
                    else if (lastScope is EmbeddedLibPlatformScope)
                    {
                        // Each line in an EmbeddedLib scope names a config; the scope's library is
                        // added to targets of that config on its platform.
                        if (this.MatchBuildConfig(line, ref config))
                        {
                            this.AddEmbeddedLibPlatform(lastScope as EmbeddedLibPlatformScope, config);
                            continue;
                        }
                    }

                    else if (lastScope is ReferencesScope)
                    {
                        // Each reference line is added to every existing target.
                        if (this.MatchReference(line, ref config))
                        {
                            this.AddReference(config);
                            continue;
                        }
                    }
                    else if (lastScope is ProjectReferencesScope)
                    {
                        // NOCOPYLOCAL is tested first so the plain form does not keep the suffix
                        // in the path.
                        if (this.MatchProjectReferenceNoCopyLocal(line, ref config))
                        {
                            this.AddProjectReference(config, false);
                            continue;
                        }
                        else if (this.MatchProjectReference(line, ref config))
                        {
                            this.AddProjectReference(config);
                            continue;
                        }
                    }
                    else if (lastScope is EnvironmentScope)
                    {
                        KeyValuePair<string, string> environmentKvp;
                        if (this.MatchEnvironment(line, out environmentKvp))
                        {
                            string value = environmentKvp.Value;

                            // A value starting with '.' is taken as relative to the current
                            // directory. It is made absolute, then made relative to the project
                            // file's folder, and prefixed with $(ProjectDir) unless it is still
                            // rooted. Other values are stored as written.
                            if (!Path.IsPathRooted(environmentKvp.Value) && environmentKvp.Value.StartsWith("."))
                            {
                                value = Path.GetFullPath(Path.Combine(Path.GetFullPath(curDir.Path), value));
                                string dirOnly = Path.GetDirectoryName(Project.Path);

                                value = FileUtils.GetRelativePath(value, dirOnly);

                                // Only assign the environment variable if it's not been previously declared.
                                if (System.Environment.GetEnvironmentVariable(environmentKvp.Key) == null)
                                {
                                    // Only assign the absolute path of any environment variable if it's an ABSOLUTE path.
                                    String dirValue = Path.IsPathRooted(environmentKvp.Value) ? value : Path.GetFullPath(Path.Combine(dirOnly, environmentKvp.Value));
                                    // %NAME% expansions later in this parse, such as in Libraries
                                    // or solution project paths, see the value set here.
                                    System.Environment.SetEnvironmentVariable(environmentKvp.Key, dirValue);
                                }

                                if (!Path.IsPathRooted(value))
                                {
                                    value = "$(ProjectDir)" + value;
                                }
                            }

                            environmentKvp = new KeyValuePair<string, string>(environmentKvp.Key, value);

                            // A repeated key keeps the later value; an earlier value that differs
                            // is logged as an error first.
                            if (Project.Environment.ContainsKey(environmentKvp.Key))
                            {
                                if (!Project.Environment[environmentKvp.Key].Equals(environmentKvp.Value, StringComparison.OrdinalIgnoreCase))
                                {
                                    Log.Error("Values for environment (" + environmentKvp.Key + ") differ " + 
                                        Project.Environment[environmentKvp.Key] + ", " + 
                                        environmentKvp.Value + " (the later will be used) : this can be caused by using a 'RootDirectory' in a makefile you are converting.");
                                }

                                Project.Environment.Remove(environmentKvp.Key);
                            }

                            Project.Environment.Add(environmentKvp.Key, environmentKvp.Value);

                            continue;
                        }
                    }
                    else if (IsInScope(scopeStack, typeof(SolutionScope)))
                    {
                        // Lines anywhere inside a Solution scope: Directory lines are ignored,
                        // project lines are handled inside Projects, and the remaining scopes each
                        // collect one kind of rule.
                        String path = String.Empty;
                        if (MatchDirectory(line, ref path))
                        {
                            continue;
                        }
                        else if (IsInScope(scopeStack, typeof(SolutionProjectsScope)))
                        {
                            if (IsInScope(scopeStack, typeof(SolutionProjectScope)))
                            {
                                // A project or project-and-folder line inside Dependencies
                                // registers that project in the solution if it is new, and records
                                // it once as a dependency of the current project.
                                if (lastScope is SolutionProjectDepsScope)
                                {
                                    SolutionProject slnDepProject = new SolutionProject(Log, string.Empty, string.Empty);
                                    slnDepProject.directory = currSolutionProject.directory;

                                    if (MatchSolutionProject(line, ref slnDepProject) || MatchSolutionProjectAndFolder(line, ref slnDepProject))
                                    {
                                        slnDepProject.ExpandVariables(this.Project);
                                        Log.Debug("{0} Dep: {1}", currSolutionProject.Name, slnDepProject.Name);
                                        if (!currSolutionProject.DependencyNames.Exists(a => a == slnDepProject.Name))
                                        {
                                            currSolutionProject.DependencyNames.Add(slnDepProject.Name);
                                        }
                                        if (!String.IsNullOrEmpty(slnDepProject.Folder) && !Solution.Folders.ContainsKey(slnDepProject.Folder))
                                        {
                                            Solution.AddFolder(slnDepProject.Folder);
                                        }
                                        if (!Solution.Projects.ContainsKey(slnDepProject.Name))
                                        {
                                            Solution.Projects.Add(slnDepProject.Name, slnDepProject);
                                        }
                                        continue;
                                    }
                                    else
                                    {
                                        // Any other line is taken as a dependency name exactly as
                                        // written.
                                        if (MatchSolutionProjectDep(line, ref config))
                                        {
                                            currSolutionProject.DependencyNames.Add(config);
                                            continue;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                SolutionProject slnProject = new SolutionProject(Log, string.Empty, string.Empty);

                                // A repeated project name is logged, and the line then falls
                                // through to the checks below.
                                if (MatchSolutionProject(line, ref slnProject) || MatchSolutionProjectAndFolder(line, ref slnProject))
                                {
                                    slnProject.ExpandVariables(this.Project);

                                    if (!Solution.Projects.ContainsKey(slnProject.Name))
                                    {
                                        Solution.Projects.Add(slnProject.Name, slnProject);
                                        continue;
                                    }
                                    else
                                    {
                                        Log.Error("Solution Project added twice");
                                    }
                                }
                            }
                        }
                        if (lastScope is SolutionConfigsScope)
                        {
                            if (MatchSolutionConfig(line, ref config))
                            {
                                // Sorted after every add; repeated names are kept.
                                Solution.Configs.Add(config);
                                Solution.Configs.Sort();
                                continue;
                            }
                        }
                        else if (lastScope is SolutionItemsScope)
                        {
                            // Solution items take the whole trimmed line, without a pattern.
                            Solution.SolutionItems.Add(line.Trim());
                            continue;
                        }
                        else if (lastScope is SolutionPlatformsScope)
                        {
                            if (MatchSolutionPlatform(line, ref config))
                            {
                                Solution.Platforms.Add(config);
                                Solution.Platforms.Sort();
                                continue;
                            }
                        }
                        else if (lastScope is SolutionProjectConfigRulesScope)
                        {
                            KeyValuePair<String, Regex> projectsToMatch;
                            if (MatchSolutionRegexRule(line, out projectsToMatch))
                            {
                                // Later rules are appended after earlier ones, keeping the
                                // makefile's order.
                                this.SolutionRules.ProjectConfig.Add(projectsToMatch);
                                continue;
                            }
                        }

                        else if (lastScope is SolutionBuildRulesScope)
                        {
                            KeyValuePair<Boolean, Regex> projectsToMatch;

                            // Have to parse as <regex>=<bool> as the <bool> part is part of this rule set
                            if (MatchSolutionBoolRegexRule(line, out projectsToMatch))
                            {
                                this.SolutionRules.Build.Add(projectsToMatch);
                                continue;
                            }
                        }
                        else if (lastScope is SolutionDeployRulesScope)
                        {
                            KeyValuePair<Boolean, Regex> projectsToMatch;

                            if (MatchSolutionBoolRegexRule(line, out projectsToMatch))
                            {
                                this.SolutionRules.Deploy.Add(projectsToMatch);
                                continue;
                            }
                        }
                        else if (lastScope is SolutionDepsRulesScope)
                        {
                            KeyValuePair<String, String> depsKvp;

                            if (MatchSolutionDepsRulesRegexRule(line, out depsKvp))
                            {
                                this.SolutionRules.AutoDepsRules.Add(depsKvp);
                                continue;
                            }
                        }
                        else if (lastScope is SolutionDepsPathRulesScope)
                        {
                            KeyValuePair<String, String> depsKvp;

                            if (MatchSolutionDepsPathRulesRegexRule(line, out depsKvp))
                            {
                                this.SolutionRules.AutoDepsPathRules.Add(depsKvp);
                                continue;
                            }
                        }

                        else if (lastScope is SolutionDepsScope)
                        {
                            KeyValuePair<String, String> depsKvp;

                            if (MatchSolutionDepsRegexRule(line, out depsKvp))
                            {
                                this.SolutionRules.AutoDeps.Add(depsKvp);
                                continue;
                            }
                        }
                    }

                    // A single-token line is a source file. '[!NAME]' tags are cut out and become
                    // per-file preprocessor definitions, so 'a.cpp[!FOO]' gives the file a.cpp
                    // with the definition FOO.
                    if (MatchFilename(line, ref config))
                    {
                        String preProc = String.Empty;
                        IEnumerable<String> msbuildPreprocessorDefinitions = new List<String>();

                        foreach (Match match in FILENAME_REGEX.Matches(config))
                        {
                            if (match.Groups.Count == 2)
                            {
                                String preProcDefine = match.Groups[1].Value;
                                ((List<String>)msbuildPreprocessorDefinitions).Add(preProcDefine);
                                // Removes each tag from the name, so the file path no longer
                                // contains it.
                                config = config.Replace(String.Format("[!{0}]", preProcDefine), String.Empty);
                            }
                        }

                        // An exact, case-sensitive test for pch.cpp. It is marked Create and turns
                        // on usesPch, so files after it get Use and files before it get neither:
                        // with a.cpp, pch.cpp and b.h listed in that order, the marks are none,
                        // Create and Use.
                        if (Path.GetFileNameWithoutExtension(config) == PCH_FILENAME &&
                            Path.GetExtension(config) == PCH_FILETYPE)
                        {
                            // For some reason the use and create properties are singular...?'''
                            preProc = PCH_CREATE;
                            usesPch = true;
                        }
                        else if (usesPch)
                        {
                            preProc = PCH_USE;
                        }
                        // Resolved against the nearest real directory on the scope stack rather
                        // than workingDirectory.
                        ProjectFile file = new ProjectFile(Path.GetFullPath(Path.Combine(GetCurrentDirectory(scopeStack), config)), preProc, msbuildPreprocessorDefinitions, parserDir);

                        if (Path.GetExtension(file.Path) == null || Path.GetExtension(file.Path) == "")
                        {
                            Warning("Filename with no extension {0}", config);
                        }
                        else if (TRACE_SOURCE_FILENAMES)
                        {
                            Log.Message("Filename {0}", file.Path);
                        }

                        WarnOnNonExistentFile(file);

                        // In parser-extract mode a file is kept only if its extension equals
                        // FileType.Psc.ToString() or its name is makefile.txt, ignoring case.
                        if (Project.ParserExtract)
                        {
                            if (!Path.GetExtension(file.Path).Equals(FileType.Psc.ToString()))
                            {
                                //add ONLY if it's the designated 'root' makefile (relative ??)
                                if (String.Compare(Path.GetFileName(file.Path), @"makefile.txt", true) != 0)
                                {
                                    continue;
                                }
                            }
                        }

                        // In parser-ignore mode, files whose extension equals
                        // FileType.Psc.ToString() are skipped.
                        if (Project.ParserIgnore)
                        {
                            if (Path.GetExtension(file.Path).Equals(FileType.Psc.ToString()))
                            {
                                continue;
                            }
                        }

                        // A file seen before any directory was registered makes the current
                        // directory the first top-level one.
                        if (Project.Directories.Count() == 0)
                        {
                            Project.Directories.Add(curDir);
                        }

                        // A repeated file is reported but is still checked for being missing.
                        if (!curDir.Add(file))
                        {
                            Warning("File " + file.Path + " is referenced more than once in " + makefileStack.Peek());
                        }

                        this.CheckMissing(makefileStack.Peek(), file);

                        continue;
                    }

                    if (line.Contains("\""))
                    {
                        Warning("Makefile: {0} : Not parsed it contains a quote - did you mean for this, the makefile format only supports single quotes.", line);
                    }
                    else
                    {
                        Warning("Makefile: '{0}' : Not parsed", line);
                    }
                }
                catch (Exception e)
                {
                    // Any exception stops the parse; it is rethrown with the failing line's text,
                    // and the original becomes the inner exception.
                    throw new ArgumentException("Line with the exception: '" + line + "'", e);
                }
            }

            // Removes the last entry on the stack, the directory pushed by RootDirectory, which
            // has no closing brace of its own.
            if (bInDirScope)
            {
                PopScope(scopeStack);
            }

            string ext = Path.GetExtension(makefileFilename);
            // When the root makefile has a makefile extension, its entry moves from the current
            // directory into _projgen and is flagged as a makefile; an entry is created if it was
            // not listed.
            if (makeFileTypes.Any(a => String.Compare(a, ext, true) == 0))
            {
                string full = Path.Combine(workingDirectory, makefileFilename);
                ProjectFile makeFile = curDir.Files.FirstOrDefault(a => String.Compare(a.Path, full, true) == 0);

                if (makeFile == null)
                {
                    makeFile = new ProjectFile(full, string.Empty, null, null);
                }

                GetProjgenDirectory().Add(makeFile);
                makeFile.IsMakefile = true;
                curDir.Files.Remove(makeFile);
            }
        }

        /// <summary>
        /// Handles a '}' line the way ParseEachLine does inline, returning true for any '}' and
        /// false for other lines. A MakefileScope is popped here by the ExitScope branch, and
        /// makefileStack is left as it is.
        /// </summary>
        private Boolean ProcessPopScope(ref String workingDirectory, LinkedList<Object> scopeStack,
                ref ProjectDirectory curDir, String s, out Object lastScope, ref String conditions,
                ref String exporterConditions, ref Platform customFilePlatform)
        {
            lastScope = scopeStack.Last();

            if (MatchEndScope(s))
            {
                if (lastScope is ParserScope)
                {
                    PopScope(scopeStack);
                    return true;
                }
                else if (lastScope is ParserDirScope)
                {
                    PopScope(scopeStack);
                    return true;
                }
                else if (lastScope is IOSOrientationsIPhoneScope)
                {
                    PopScope(scopeStack);
                    return true;
                }
                else if (lastScope is IOSOrientationsIPadScope)
                {
                    PopScope(scopeStack);
                    return true;
                }
                else if (lastScope is IOSTargetsScope)
                {
                    PopScope(scopeStack);
                }
                else if (lastScope is IOSAppStoreLanguagesScope)
                {
                    PopScope(scopeStack);
                }
                else if (lastScope is ProjectDirectory)
                {
                    curDir = PopDirectory(scopeStack);

                    // No need to update the workingDirectory like original version ( new path like above ).
                    // PopCurrentDirectory() might also be a problem, depends how it gets MSBuildProjectFullPath.
                    if (curDir != null && !curDir.IsVirtual)
                    {
                        workingDirectory = curDir.Path;
                    }
                }
                else if (lastScope is ConditionScope)
                {
                    conditions = ((ConditionScope)lastScope).EnclosingConditions;
                    PopScope(scopeStack);
                }
                else if (lastScope is ExporterRulesScope)
                {
                    exporterConditions = String.Empty;
                    PopScope(scopeStack);
                }
                else if (lastScope is CustomFilePlatformScope)
                {
                    customFilePlatform = Platform.Invalid;
                    PopScope(scopeStack);
                }
                else if (lastScope is ProjectScope)
                {
                    PopScope(scopeStack);
                }
                else if (lastScope is EmbeddedLibPlatformScope)
                {
                    PopScope(scopeStack);
                }
                else if (lastScope is ReferencesScope)
                {
                    PopScope(scopeStack);
                }
                else if (lastScope is ProjectReferencesScope)
                {
                    PopScope(scopeStack);
                }
                else if (lastScope is EnvironmentScope)
                {
                    PopScope(scopeStack);
                }
                else if (ExitScope(lastScope))
                {
                    PopScope(scopeStack);
                }
                else
                {
                    Error("Makefile: Exiting unknown scope");
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Routes one line by the innermost scope, as the inline chain in ParseEachLine does, and
        /// returns true when the line was used. It differs in a few details: Environment values
        /// never set process variables, dependencies are added without a repeat check, and
        /// SolutionItems lines are not handled.
        /// </summary>
        private Boolean ScopedMatch(String makefileFilename, String workingDirectory, LinkedList<Object> scopeStack, ref ProjectDirectory curDir,
            Object lastScope, String s, String parserDir, SolutionProject currSolutionProject, ref String action, ref String conditions,
            ref String exporterConditions, ref String str, ref ProjectFile customFile, ref CustomCommand customCommand, ref Platform customFilePlatform)
        {
            if (lastScope is RulesScope || lastScope is ExporterRulesScope || lastScope is ConditionScope || lastScope is PropertiesScope)
            {
                if (ParseRulesAndConditionScope(scopeStack, ref action, ref conditions, ref exporterConditions, s))
                {
                    return true;
                }
            }
            else if (lastScope is ActionScope)
            {
                if (ParseActionScope(action, s))
                {
                    return true;
                }
            }
            else if (IsInScope(scopeStack, typeof(CustomScope)))
            {
                if (this.MatchFolder(s, ref str))
                {
                    String path = Path.Combine(workingDirectory, str);
                    curDir = NewFolder(path, scopeStack, curDir);
                    return true;
                }
                if (MatchCustomFilenameScope(s, ref str))
                {
                    PushScope(new CustomFileScope(), scopeStack);
                    customFile = new ProjectFile(Path.GetFullPath(Path.Combine(workingDirectory, str)), String.Empty, null, null);

                    if (Project.ParserExtract)
                    {
                        return true;
                    }

                    if (!curDir.AddCustomFile(customFile))
                    {
                        Warning("File " + customFile.Path + " is referenced more than once in " + makefileStack.Peek());
                    }

                    this.CheckMissing(makefileStack.Peek(), customFile);

                    return true;
                }
                if (MatchPlatform(s, ref str))
                {
                    customFilePlatform = PlatformExtensions.Create(Log, str);
                    customCommand = new CustomCommand();
                    customFile.CustomCommand.Add(customFilePlatform, customCommand);
                    PushScope(new CustomFilePlatformScope(), scopeStack);
                    return true;
                }
                if (MatchCustomFileCommand(s, ref str))
                {
                    customCommand.Command = str;
                    return true;
                }
                if (MatchCustomFileDescription(s, ref str))
                {
                    customCommand.Description = str;
                    return true;
                }
                if (MatchCustomFileDependencies(s, ref str))
                {
                    customCommand.Dependencies = str;
                    return true;
                }
                if (MatchCustomFileOutputs(s, ref str))
                {
                    customCommand.Outputs = str;
                    return true;
                }
                if (MatchCustomFilename(s, ref str))
                {
                    customFile = new ProjectFile(Path.GetFullPath(Path.Combine(workingDirectory, str)), String.Empty, null, null);

                    if (Project.ParserExtract)
                    {
                        return true;
                    }

                    if (!curDir.AddCustomFile(customFile))
                    {
                        Warning("File " + customFile.Path + " is referenced more than once in " + makefileStack.Peek());
                    }

                    this.CheckMissing(makefileStack.Peek(), customFile);
                    return true;
                }

                Error("Error : During the CustomScope a line was not parsed.");

                return true;
            }
            else if (lastScope is IOSOrientationsIPhoneScope)
            {
                if (ParseIOSOrientationScope(makefileFilename, s, scopeStack))
                {
                    return true;
                }
            }
            else if (lastScope is IOSOrientationsIPadScope)
            {
                if (ParseIOSOrientationScope(makefileFilename, s, scopeStack))
                {
                    return true;
                }
            }
            else if (lastScope is IOSTargetsScope)
            {
                if (ParseIOSTargetsScope(makefileFilename, s))
                {
                    return true;
                }
            }
            else if (lastScope is IOSAppStoreLanguagesScope)
            {
                if (ParseIOSAppStoreLanguagesScope(makefileFilename, s))
                {
                    return true;
                }
            }
            else if (lastScope is ExportersScope)
            {
                if (ParseExporterScope(makefileFilename, s))
                {
                    return true;
                }
            }
            else if (lastScope is LibrariesScope)
            {
                if (ParseLibrariesScope(makefileFilename, s))
                {
                    return true;
                }
            }
            else if (lastScope is ParserScope)
            {
                if (this.MatchFilename(s, ref str))
                {
                    ProjectFile parseFile = new ProjectFile(Path.GetFullPath(Path.Combine(workingDirectory, str)), String.Empty, null, null);

                    if (Project.ParserIgnore)
                    {
                        return true;
                    }

                    if (!curDir.AddParserFile(parseFile))
                    {
                        Warning("File " + parseFile.Path + " is referenced more than once in " + makefileStack.Peek());
                    }

                    this.CheckMissing(makefileStack.Peek(), parseFile);
                    return true;
                }
            }
            else if (lastScope is ParserDirScope)
            {
                if (this.MatchFilename(s, ref str))
                {
                    ProjectFile parseFile = new ProjectFile(Path.GetFullPath(Path.Combine(workingDirectory, str)), String.Empty, null, parserDir);

                    if (Project.ParserIgnore)
                    {
                        return true;
                    }

                    if (!curDir.AddParserFile(parseFile))
                    {
                        Warning("File " + parseFile.Path + " is referenced more than once in " + makefileStack.Peek());
                    }

                    this.CheckMissing(makefileStack.Peek(), parseFile);
                    return true;
                }
            }
            else if (lastScope is EmbeddedLibPlatformScope)
            {
                if (this.MatchBuildConfig(s, ref str))
                {
                    this.AddEmbeddedLibPlatform(lastScope as EmbeddedLibPlatformScope, str);
                    return true;
                }
            }
            else if (lastScope is ReferencesScope)
            {
                if (this.MatchReference(s, ref str))
                {
                    this.AddReference(str);
                    return true;
                }
            }
            else if (lastScope is ProjectReferencesScope)
            {
                if (this.MatchProjectReferenceNoCopyLocal(s, ref str))
                {
                    this.AddProjectReference(str, false);
                    return true;
                }
                else if (this.MatchProjectReference(s, ref str))
                {
                    this.AddProjectReference(str, true);
                    return true;
                }
            }
            else if (lastScope is EnvironmentScope)
            {
                KeyValuePair<string, string> environmentKvp;
                if (this.MatchEnvironment(s, out environmentKvp))
                {
                    string value = environmentKvp.Value;

                    if (!Path.IsPathRooted(environmentKvp.Value) && environmentKvp.Value.StartsWith("."))
                    {
                        value = Path.GetFullPath(Path.Combine(Path.GetFullPath(curDir.Path), value));
                        string dirOnly = Path.GetDirectoryName(Project.Path);

                        value = FileUtils.GetRelativePath(value, dirOnly);

                        if (!Path.IsPathRooted(value))
                        {
                            value = "$(ProjectDir)" + value;
                        }
                    }

                    environmentKvp = new KeyValuePair<string, string>(environmentKvp.Key, value);

                    if (Project.Environment.ContainsKey(environmentKvp.Key))
                    {
                        if (!Project.Environment[environmentKvp.Key].Equals(environmentKvp.Value, StringComparison.OrdinalIgnoreCase))
                        {
                            Log.Error("Values for environment (" + environmentKvp.Key + ") differ " +
                                Project.Environment[environmentKvp.Key] + ", " +
                                environmentKvp.Value + " (the later will be used) : this can be caused by using a 'RootDirectory' in a makefile you are converting.");
                        }

                        Project.Environment.Remove(environmentKvp.Key);
                    }

                    Project.Environment.Add(environmentKvp.Key, environmentKvp.Value);
                    return true;
                }
            }
            else if (IsInScope(scopeStack, typeof(SolutionScope)))
            {
                String path = String.Empty;
                if (MatchDirectory(s, ref path))
                {
                    return true;
                }
                else if (IsInScope(scopeStack, typeof(SolutionProjectsScope)))
                {
                    if (IsInScope(scopeStack, typeof(SolutionProjectScope)))
                    {
                        if (lastScope is SolutionProjectDepsScope)
                        {
                            SolutionProject slnDepProject = new SolutionProject(Log, string.Empty, string.Empty);

                            if (MatchSolutionProject(s, ref slnDepProject) || MatchSolutionProjectAndFolder(s, ref slnDepProject))
                            {
                                slnDepProject.ExpandVariables(this.Project);
                                Log.Debug("{0} Dep: {1}", currSolutionProject.Name, slnDepProject.Name);
                                currSolutionProject.DependencyNames.Add(slnDepProject.Name);
                                if (!String.IsNullOrEmpty(slnDepProject.Folder) && !Solution.Folders.ContainsKey(slnDepProject.Folder))
                                {
                                    Solution.AddFolder(slnDepProject.Folder);
                                }
                                if (!Solution.Projects.ContainsKey(slnDepProject.Name))
                                {
                                    Solution.Projects.Add(slnDepProject.Name, slnDepProject);
                                    return true;
                                }
                                else
                                {
                                    return true;
                                }
                            }
                            else
                            {
                                if (MatchSolutionProjectDep(s, ref str))
                                {
                                    currSolutionProject.DependencyNames.Add(str);
                                    return true;
                                }
                            }
                        }
                    }
                    else
                    {
                        SolutionProject slnProject = new SolutionProject(Log, string.Empty, string.Empty);

                        if (MatchSolutionProject(s, ref slnProject) || MatchSolutionProjectAndFolder(s, ref slnProject))
                        {
                            slnProject.ExpandVariables(this.Project);

                            if (!Solution.Projects.ContainsKey(slnProject.Name))
                            {
                                Solution.Projects.Add(slnProject.Name, slnProject);
                                return true;
                            }
                            else
                            {
                                Log.Error("Solution Project added twice");
                            }
                        }
                    }
                }
                if (lastScope is SolutionConfigsScope)
                {
                    if (MatchSolutionConfig(s, ref str))
                    {
                        Solution.Configs.Add(str);
                        Solution.Configs.Sort();
                        return true;
                    }
                }
                else if (lastScope is SolutionPlatformsScope)
                {
                    if (MatchSolutionPlatform(s, ref str))
                    {
                        Solution.Platforms.Add(str);
                        Solution.Platforms.Sort();
                        return true;
                    }
                }
                else if (lastScope is SolutionProjectConfigRulesScope)
                {
                    KeyValuePair<String, Regex> projectsToMatch;
                    if (MatchSolutionRegexRule(s, out projectsToMatch))
                    {
                        this.SolutionRules.ProjectConfig.Add(projectsToMatch);
                        return true;
                    }
                }

                else if (lastScope is SolutionBuildRulesScope)
                {
                    KeyValuePair<Boolean, Regex> projectsToMatch;

                    // Have to parse as <regex>=<bool> as the <bool> part is part of this rule set
                    if (MatchSolutionBoolRegexRule(s, out projectsToMatch))
                    {
                        this.SolutionRules.Build.Add(projectsToMatch);
                        return true;
                    }
                }
                else if (lastScope is SolutionDeployRulesScope)
                {
                    KeyValuePair<Boolean, Regex> projectsToMatch;

                    if (MatchSolutionBoolRegexRule(s, out projectsToMatch))
                    {
                        this.SolutionRules.Deploy.Add(projectsToMatch);
                        return true;
                    }
                }
                else if (lastScope is SolutionDepsRulesScope)
                {
                    KeyValuePair<String, String> depsKvp;

                    if (MatchSolutionDepsRulesRegexRule(s, out depsKvp))
                    {
                        this.SolutionRules.AutoDepsRules.Add(depsKvp);
                        return true;
                    }
                }
                else if (lastScope is SolutionDepsPathRulesScope)
                {
                    KeyValuePair<String, String> depsKvp;

                    if (MatchSolutionDepsPathRulesRegexRule(s, out depsKvp))
                    {
                        this.SolutionRules.AutoDepsPathRules.Add(depsKvp);
                        return true;
                    }
                }

                else if (lastScope is SolutionDepsScope)
                {
                    KeyValuePair<String, String> depsKvp;

                    if (MatchSolutionDepsRegexRule(s, out depsKvp))
                    {
                        this.SolutionRules.AutoDeps.Add(depsKvp);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Finds or creates the virtual _projgen folder under the first top-level directory,
        /// matching by exact path; Project.Directories must not be empty.
        /// </summary>
        private ProjectDirectory GetProjgenDirectory()
        {
            ProjectDirectory projgenDir = Project.Directories[0].Directories.Where(d => d.Path == PROJGEN_FOLDER).FirstOrDefault();

            if (projgenDir == null)
            {
                projgenDir = new ProjectDirectory(PROJGEN_FOLDER, true);
                Project.Directories[0].Directories.Add(projgenDir);
            }

            return projgenDir;
        }

        /// <summary>
        /// Adds one makefile to _projgen under its on-disk name. Txt and makefile names are used as
        /// given, build, config and extension-less names are combined with the working directory,
        /// and any other type is logged. Combining again with the working directory leaves rooted
        /// paths unchanged, because Path.Combine keeps a rooted second argument.
        /// </summary>
        private void AddProjectGeneratorFiles(String makefileFilename, String workingDirectory)
        {
            if (Project.Directories.None())
            {
                return; //pointless here though
            }

            ProjectDirectory projgenDir = GetProjgenDirectory();

            FileType parsedMakefileType = FileTypeExtensions.Create(Log, Path.GetExtension(makefileFilename), true);

            string fileOnDisk = String.Empty;

            if (parsedMakefileType == FileType.Txt || parsedMakefileType == FileType.Makefile)
            {
                // makefileFilename is relative, so we use as is.
                fileOnDisk = makefileFilename;
            }
            else if (parsedMakefileType == FileType.Build ||
                     parsedMakefileType == FileType.Config ||
                     parsedMakefileType == FileType.None)
            {
                fileOnDisk = Path.Combine(workingDirectory, makefileFilename);
            }
            else
            {
                fileOnDisk = makefileFilename;
                Log.Error("Usual makefile filename {0}", makefileFilename);
            }

            fileOnDisk = FileUtils.GetNameOnDisk(Path.Combine(workingDirectory, fileOnDisk));
            projgenDir.Add(new ProjectFile(fileOnDisk, string.Empty, null, null));
        } 

        /// <summary>
        /// Add a Mega Project (or solution) to this one as a dependency.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="copyLocal"></param>
        private void AddProjectReference(String path, Boolean copyLocal = true)
        {
            // Each target gets its own ProjectReference object.
            foreach (Target target in Project.Targets)
            {
                ProjectReference reference = new ProjectReference();
                reference.Path = path;
                reference.CopyLocal = copyLocal;
                target.Settings.General.ProjectReferences.Add(reference);
            }
        }

        private void AddReference(String str)
        {
            foreach (Target target in Project.Targets)
            {
                target.Settings.General.References.Add(str);
            }
        }

        private bool MatchProject(String s)
        {
            String projName = String.Empty;
            if (MatchKeyVal(s, MAKEFILE_PROJECT, ref projName))
            {
                Project.Name = projName;
                return true;
            }
            return false;
        }

        private bool MatchEmbeddedLibPlatformScope(LinkedList<Object> scopeStack, String s, out EmbeddedLibPlatformScope embeddedLibPlatformScope)
        {
            if (MatchEmbeddedLibPlatformScope(s, out embeddedLibPlatformScope))
            {
                // The scope is pushed only on a match; the out value is then the scope now on top.
                PushScope(embeddedLibPlatformScope, scopeStack);
                return true;
            }
            return false;
        }

        private bool MatchIncludePath(String s)
        {
            String includePath = String.Empty;
            if (MatchKeyVal(s, MAKEFILE_INCLUDE_PATH, ref includePath))
            {
                AddIncludePath(includePath);
                return true;
            }
            return false;
        }

        private bool MatchResourceIncludePath(String s)
        {
            String resourceIncludePath = String.Empty;
            if (MatchKeyVal(s, MAKEFILE_RESOURCE_INCLUDE_PATH, ref resourceIncludePath))
            {
                AddResourceIncludePath(resourceIncludePath);
                return true;
            }
            return false;
        }

        private Boolean MatchForceInclude(String s)
        {
            String forceInclude = String.Empty;
            if (MatchKeyVal(s, MAKEFILE_FORCE_INCLUDE, ref forceInclude))
            {
                AddForceInclude(forceInclude);
                return true;
            }
            return false;
        }

        private Boolean MatchAdditionalSections(String s)
        {
            String sections = String.Empty;
            if (this.MatchKeyVal(s, MAKEFILE_ADDITIONAL_SECTIONS, ref sections))
            {
                this.SetAdditionalSections(sections);
                return true;
            }
            return false;
        }

        private Boolean MatchTitleId(String s)
        {
            String titleId = String.Empty;
            if (this.MatchKeyVal(s, MAKEFILE_TITLEID, ref titleId))
            {
                this.SetTitleId(titleId);
                return true;
            }
            return false;
        }

        private Boolean MatchProjectType(String s)
        {
            String subSystem = String.Empty;
            if (this.MatchKeyVal(s, MAKEFILE_PROJECTTYPE, ref subSystem))
            {
                this.SetProjectType(subSystem);
                return true;
            }
            return false;
        }

        private Boolean MatchConfigurationType(String s)
        {
            String subSystem = String.Empty;
            if (this.MatchKeyVal(s, MAKEFILE_CONFIGURATIONTYPE, ref subSystem))
            {
                this.SetProjectType(subSystem);
                return true;
            }
            return false;
        }

        private Boolean MatchFrameworkVersion(String s)
        {
            String frameworkVersion = String.Empty;
            if (this.MatchKeyVal(s, MAKEFILE_FRAMEWORK_VERSION, ref frameworkVersion))
            {
                this.SetFrameworkVersion(frameworkVersion);
                return true;
            }
            return false;
        }

        private Boolean MatchPlatformToolset(String s)
        {
            String platformToolset = String.Empty;
            if (this.MatchKeyVal(s, MAKEFILE_PLATFORM_TOOLSET, ref platformToolset))
            {
                this.SetPlatformToolset(platformToolset);
                return true;
            }
            return false;
        }

        private Boolean MatchOutputPath(String s)
        {
            String outputPath = String.Empty;
            if (this.MatchKeyVal(s, MAKEFILE_OUTPUT_PATH, ref outputPath))
            {
                this.SetOutputPath(outputPath);
                return true;
            }
            return false;
        }

        private Boolean MatchOutputFilename(String s)
        {
            String outputFilename = String.Empty;
            if (this.MatchKeyVal(s, MAKEFILE_OUTPUT_FILENAME, ref outputFilename))
            {
                this.SetOutputFilename(outputFilename);
                return true;
            }
            return false;
        }

        private Boolean MatchTargetExt(String s)
        {
            String targetExt = String.Empty;
            if (this.MatchKeyVal(s, MAKEFILE_TARGET_EXT, ref targetExt))
            {
                this.SetTargetExtension(targetExt);
                return true;
            }
            return false;
        }

        private Boolean MatchTargetName(String s)
        {
            String targetName = String.Empty;
            if (this.MatchKeyVal(s, MAKEFILE_TARGET_NAME, ref targetName))
            {
                this.SetTargetName(targetName);
                return true;
            }
            return false;
        }

        private Boolean MatchOverrideOutputFilename(String s)
        {
            String outputFilename = String.Empty;
            if (this.MatchKeyVal(s, MAKEFILE_OVERRIDE_OUTPUT_FILENAME, ref outputFilename))
            {
                this.SetOverrideOutputFilename(outputFilename);
                return true;
            }
            return false;
        }

        private Boolean MatchDefine(String s)
        {
            KeyValuePair<String, String> define;
            if (this.MatchDefine(s, out define, MAKEFILE_DEFINE_REGEX, MAKEFILE_DEFINE_VAL_REGEX))
            {
                AddDefine(define);
                return true;
            }
            return false;
        }

        private Boolean MatchResourceDefine(String s)
        {
            KeyValuePair<String, String> define;
            if (this.MatchDefine(s, out define, MAKEFILE_RESOURCE_DEFINE_REGEX, MAKEFILE_RESOURCE_DEFINE_VAL_REGEX))
            {
                AddResourceDefine(define);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The flag can only be switched on, since a match always passes true.
        /// </summary>
        private Boolean MatchResourceInheritDefine(String s)
        {
            bool match = MatchRegex(s, MAKEFILE_RESOURCE_INHERIT_DEFINE);
            if (match)
            {
                AddResourceInheritDefine(match);
            }
            return match;
        }

        private Boolean MatchResourceInheritAdditionnalInclude(String s)
        {
            bool match = MatchRegex(s, MAKEFILE_RESOURCE_INHERIT_ADDITIONAL_INCLUDE);
            if (match)
            {
                AddResourceInheritAdditionnalInclude(match);
            }
            return match;
        }

        private Boolean MatchEmbeddedLibPlatform(String s)
        {
            KeyValuePair<String, String> lib;
            if (this.MatchEmbeddedLibPlatform(s, out lib))
            {
                // The plain form applies to all configs, so the config argument is null.
                AddEmbeddedLibPlatform(lib, null);
                return true;
            }
            return false;
        }

        private Boolean MatchWindowsTargetPlatformVersion(String s)
        {
            String version = String.Empty;
            if (this.MatchKeyVal(s, MAKEFILE_WINDOWS_TARGET_PLATFORM_VERSION, ref version))
            {
                this.SetWindowsTargetPlatformVersion(version);
                return true;
            }
            return false;
        }

        private Boolean MatchDisableFastUpToDateCheck(String s)
        {
            String version = String.Empty;
            if (this.MatchKeyVal(s, MAKEFILE_DISABLE_FAST_UP_TO_DATE_CHECK, ref version))
            {
                this.SetDisableFastUpToDateCheck(version);
                return true;
            }
            return false;
        }

        private Boolean MatchPreferredToolArchitecture(String s)
        {
            String version = String.Empty;
            if (this.MatchKeyVal(s, MAKEFILE_PREFERRED_TOOL_ACHITECTURE, ref version))
            {
                this.SetPreferredToolArchitecture(version);
                return true;
            }
            return false;
        }

        private Boolean MatchVCToolsVersion(String s)
        {
            String version = String.Empty;
            if (this.MatchKeyVal(s, MAKEFILE_VC_TOOLS_VERSION, ref version))
            {
                this.SetVCToolsVersion(version);
                return true;
            }
            return false;
        }

        private Boolean MatchApplicationEnvironment(String s)
        {
            String version = String.Empty;
            if (this.MatchKeyVal(s, MAKEFILE_APPLICATION_ENVIRONMENT, ref version))
            {
                this.SetApplicationEnvironment(version);
                return true;
            }
            return false;
        }

        private Boolean MatchPlatformTargetsFound(String s)
        {
            String version = String.Empty;
            if (this.MatchKeyVal(s, MAKEFILE_PLATFORM_TARGETS_FOUND, ref version))
            {
                this.SetPlatformTargetsFound(version);
                return true;
            }
            return false;
        }

        private Boolean MatchKeyword(String s)
        {
            String value = String.Empty;
            if (this.MatchKeyVal(s, MAKEFILE_KEYWORD, ref value))
            {
                this.SetKeyword(value);
                return true;
            }
            return false;
        }

        private Boolean MatchIncludePathRuled(String s)
        {
            KeyValuePair<String, String> includePath;
            if (MatchIncludePathRuled(s, out includePath))
            {
                // The plain IncludePath[cond] form has no config either.
                AddIncludePathRuled(includePath, null);
                return true;
            }
            return false;
        }
        private Boolean MatchMakeBuildCommandLine(String s)
        {
            String makeBuildCommandLine = String.Empty;
            if (this.MatchKeyVal(s, MAKEFILE_MAKE_BUILD_COMMAND_LINE, ref makeBuildCommandLine))
            {
                this.SetMakeBuildCommandLine(makeBuildCommandLine);
                return true;
            }
            return false;
        }
        private Boolean MatchMakeReBuildCommandLine(String s)
        {
            String makeReBuildCommandLine = String.Empty;
            if (this.MatchKeyVal(s, MAKEFILE_MAKE_REBUILD_COMMAND_LINE, ref makeReBuildCommandLine))
            {
                this.SetMakeReBuildCommandLine(makeReBuildCommandLine);
                return true;
            }
            return false;
        }
        private Boolean MatchMakeCleanCommandLine(String s)
        {
            String makeCleanCommandLine = String.Empty;
            if (this.MatchKeyVal(s, MAKEFILE_MAKE_CLEAN_COMMAND_LINE, ref makeCleanCommandLine))
            {
                this.SetMakeCleanCommandLine(makeCleanCommandLine);
                return true;
            }
            return false;
        }
        private Boolean MatchMakePreprocessorDefinitions(String s)
        {
            String makePreprocessorDefinitions = String.Empty;
            if (this.MatchKeyVal(s, MAKEFILE_MAKE_PREPROCESSOR_DEFINITIONS, ref makePreprocessorDefinitions))
            {
                this.SetMakePreprocessorDefinitions(makePreprocessorDefinitions);
                return true;
            }
            return false;
        }
        private Boolean MatchMakeIncludeSearchPath(String s)
        {
            String makeIncludeSearchPaths= String.Empty;
            if (this.MatchKeyVal(s, MAKEFILE_MAKE_INCLUDE_SEARCH_PATH, ref makeIncludeSearchPaths))
            {
                this.SetMakeIncludeSearchPaths(makeIncludeSearchPaths);
                return true;
            }
            return false;
        }
        private Boolean MatchMakeForcedIncludes(String s)
        {
            String makeForcedIncludes = String.Empty;
            if (this.MatchKeyVal(s, MAKEFILE_MALE_FORCED_INCLUDES, ref makeForcedIncludes))
            {
                this.SetMakeForcedIncludes(makeForcedIncludes);
                return true;
            }
            return false;
        }
        private Boolean MatchMakeOutput(String s)
        {
            String makeOutput = String.Empty;
            if (this.MatchKeyVal(s, MAKEFILE_MAKE_OUTPUT, ref makeOutput))
            {
                this.SetMakeOutput(makeOutput);
                return true;
            }
            return false;
        }
        private Boolean MatchMakeAssemblySearchPath(String s)
        {
            String makeAssemblySearchPath = String.Empty;
            if (this.MatchKeyVal(s, MAKEFILE_MAKE_ASSEMBLY_SEARCH_PATH, ref makeAssemblySearchPath))
            {
                this.SetMakeAssemblySearchPath(makeAssemblySearchPath);
                return true;
            }
            return false;
        }
        private Boolean MatchMakeForcedUsingAssemblies(String s)
        {
            String makeForcedUsingAssemblies = String.Empty;
            if (this.MatchKeyVal(s, MAKEFILE_MAKE_FORCED_USING_ASSEMBLIES, ref makeForcedUsingAssemblies))
            {
                this.SetMakeForcedUsingAssemblies(makeForcedUsingAssemblies);
                return true;
            }
            return false;
        }
        private Boolean MatchMakeAdditionalOptions(String s)
        {
            String makeAdditionalOptions = String.Empty;
            if (this.MatchKeyVal(s, MAKEFILE_MAKE_ADDITIONAL_OPTIONS, ref makeAdditionalOptions))
            {
                this.SetMakeAdditionalOptions(makeAdditionalOptions);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The value is ignored; the line only opens the languages scope.
        /// </summary>
        private bool MatchIOSAppStoreLanguages(String s)
        {
            String deploymentTarget = String.Empty;
            if (MatchKeyVal(s, MAKEFILE_IOS_APPSTORELANGUAGES, ref deploymentTarget))
            {
                return true;
            }
            return false;
        }
        private Boolean MatchIOSAppIconFolder(String s)
        {
            String deploymentTarget = String.Empty;
            if (MatchKeyVal(s, MAKEFILE_IOS_APPICONFOLDER, ref deploymentTarget))
            {
                // Like the other iOS setters, this writes to targets that exist when the line is
                // read.
                foreach (Target target in Project.Targets)
                {
                    target.XCodeSettings.IOSAppIconFolder = deploymentTarget;
                }
                return true;
            }
            return false;
        }
        private Boolean MatchIOSLaunchImageFolder(String s)
        {
            String deploymentTarget = String.Empty;
            if (MatchKeyVal(s, MAKEFILE_IOS_LAUNCHIMAGEFOLDER, ref deploymentTarget))
            {
                foreach (Target target in Project.Targets)
                {
                    target.XCodeSettings.IOSLaunchImageFolder = deploymentTarget;
                }
                return true;
            }
            return false;
        }

        private Boolean MatchIOSProductName(String s)
        {
            String deploymentTarget = String.Empty;
            if (MatchKeyVal(s, MAKEFILE_IOS_PRODUCT_NAME, ref deploymentTarget))
            {
                foreach (Target target in Project.Targets)
                {
                    target.XCodeSettings.IOSProductName = deploymentTarget;
                }
                return true;
            }
            return false;
        }
        private Boolean MatchIOSDeploymentTarget(String s)
        {
            String deploymentTarget = String.Empty;
            if (MatchKeyVal(s, MAKEFILE_IOS_DEPLOYMENT_TARGET, ref deploymentTarget))
            {
                foreach (Target target in Project.Targets)
                {
                    target.XCodeSettings.IOSDeploymentTarget = deploymentTarget;
                }
                return true;
            }
            return false;
        }
        private bool MatchIOSOrientationsIPhone(String s)
        {
            String deploymentTarget = String.Empty;
            if (MatchKeyVal(s, MAKEFILE_IOS_ORIENTATIONS_IPHONE, ref deploymentTarget))
            {
                return true;
            }
            return false;
        }
        private bool MatchIOSOrientationsIPad(String s)
        {
            String deploymentTarget = String.Empty;
            if (MatchKeyVal(s, MAKEFILE_IOS_ORIENTATIONS_IPAD, ref deploymentTarget))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the nearest non-virtual directory on the scope stack, falling back to dirStack
        /// with an error when there is none.
        /// </summary>
        private String GetCurrentDirectory(LinkedList<Object> scopeStack)
        {
            if (scopeStack.Count > 0)
            {
                foreach (Object o in scopeStack.Reverse())
                {
                    if (o is ProjectDirectory && !((ProjectDirectory)o).IsVirtual)
                    {
                        return ((ProjectDirectory)o).Path;
                    }
                }
            }
            Error("The currenty directory is not known");
            return GetCurrentDirectory();
        }

        private void SetProjectType(String projectType)
        {
            // One ProjectType value is built and assigned to every existing target.
            ProjectType value = new ProjectType(Log, projectType, false);
            foreach (Target target in Project.Targets)
            {
                target.ProjectType = value;
            }
        }

        private void SetFrameworkVersion(String frameworkVersion)
        {
            foreach (Target target in Project.Targets)
            {
                target.Settings.General.DotNetFrameworkVersion = frameworkVersion;
            }
        }

        private void SetOutputPath(String outputDirectory)
        {
            foreach (Target target in Project.Targets)
            {
                target.Settings.General.OutputDirectoryName = outputDirectory;
            }
        }

        private void SetOutputFilename(String outputFilename)
        {
            foreach (Target target in Project.Targets)
            {
                target.Settings.Linker.OutputFilename = outputFilename;
            }
        }

        private void SetTargetExtension(String targetExt)
        {
            foreach (Target target in Project.Targets)
            {
                target.Settings.General.TargetExt = targetExt;
            }
        }

        private void SetTargetName(String targetName)
        {
            foreach (Target target in Project.Targets)
            {
                target.Settings.General.TargetName = targetName;
            }
        }

        private void SetOverrideOutputFilename(String outputFilename)
        {
            foreach (Target target in Project.Targets)
            {
                target.Settings.Linker.OverrideOutputFilename = outputFilename;
            }
        }

        private void SetPlatformToolset(String platformToolset)
        {
            foreach (Target target in Project.Targets)
            {
                target.Settings.General.PlatformToolset = platformToolset;
            }
        }

        private void SetTitleId(String titleId)
        {
            foreach (Target target in Project.Targets)
            {
                // Only Xbox360 targets take a title id; the others are left unchanged.
                if (target.Platform == Platform.Xbox360)
                {
                    target.Settings.Image.TitleId = titleId;
                }
            }
        }

        private void SetAdditionalSections(String additionalSections)
        {
            foreach (Target target in Project.Targets)
            {
                if (target.Platform == Platform.Xbox360)
                {
                    target.Settings.Image.AdditionalSections = additionalSections;
                }
            }
        }

        private void SetWindowsTargetPlatformVersion(String version)
        {
            foreach (Target target in Project.Targets)
            {
                target.Settings.General.WindowsTargetPlatformVersion = version;
            }
        }

        private void SetDisableFastUpToDateCheck(String value)
        {
            foreach (Target target in Project.Targets)
            {
                target.Settings.General.DisableFastUpToDateCheck = value;
            }
        }

        private void SetPreferredToolArchitecture(String value)
        {
            foreach (Target target in Project.Targets)
            {
                target.Settings.General.PreferredToolArchitecture = value;
            }
        }

        private void SetVCToolsVersion(String value)
        {
            foreach (Target target in Project.Targets)
            {
                target.Settings.General.VCToolsVersion = value;
            }
        }

        private void SetApplicationEnvironment(String value)
        {
            foreach (Target target in Project.Targets)
            {
                target.Settings.General.ApplicationEnvironment = value;
            }
        }

        private void SetPlatformTargetsFound(String value)
        {
            Boolean outValue;
            // Values other than true or false are ignored without a message.
            if (Boolean.TryParse(value, out outValue))
            {
                foreach (Target target in Project.Targets)
                {
                    target.Settings.General.PlatformTargetsFound = outValue;
                }
            }
        }

        private void SetKeyword(String value)
        {
            foreach (Target target in Project.Targets)
            {
                target.Settings.General.Keyword = value;
            }
        }

        private void AddForceInclude(String forceInclude)
        {
            foreach (Target target in Project.Targets)
            {
                // Inserted at the front, so force includes end up in reverse order of declaration
                // until OrderForceIncludes moves the priority one first.
                target.Settings.Compiler.ForceIncludes.Insert(0, forceInclude);
            }
        }

        private void AddIncludePath(String includePath)
        {
            foreach (Target target in Project.Targets)
            {
                // Also inserted at the front, so the last IncludePath line comes first in the
                // list.
                target.Settings.Compiler.AdditionalIncludeDirectories.Insert(0, includePath);
            }
        }

        private void AddResourceIncludePath(String includePath)
        {
            foreach (Target target in Project.Targets)
            {
                target.Settings.Compiler.Resource_AdditionalIncludeDirectories.Insert(0, includePath);
            }
        }

        private void AddDefine(KeyValuePair<String, String> define)
        {
            foreach (Target target in Project.Targets)
            {
                // A null value emits the name alone, such as FOO; otherwise the result is FOO=1.
                if (define.Value != null)
                {
                    target.Settings.Compiler.PreprocessorDefinitions.Add(define.Key + "=" + define.Value);
                }
                else
                {
                    target.Settings.Compiler.PreprocessorDefinitions.Add(define.Key);
                }
            }
        }

        private void AddResourceDefine(KeyValuePair<String, String> define)
        {
            foreach (Target target in Project.Targets)
            {
                if (define.Value != null)
                {
                    target.Settings.Compiler.Resource_PreprocessorDefinitions.Add(define.Key + "=" + define.Value);
                }
                else
                {
                    target.Settings.Compiler.Resource_PreprocessorDefinitions.Add(define.Key);
                }
            }
        }

        private void AddResourceInheritDefine(bool value)
        {
            foreach (Target target in Project.Targets)
            {
                target.Settings.Compiler.Resources_InheritSourceDefines = value;
            }
        }

        private void AddResourceInheritAdditionnalInclude(bool value)
        {
            foreach (Target target in Project.Targets)
            {
                target.Settings.Compiler.Resources_InheritSourceAdditionnalInclude = value;
            }
        }

        /// <summary>
        /// Adds the library to targets whose platform suffix matches, or to all targets for the All
        /// key, limited to config when one is given. App and Dll targets link it, other targets
        /// pass it to the librarian, and a warning is logged when no target took it.
        /// </summary>
        private void AddEmbeddedLibPlatform(KeyValuePair<String, String> embeddedLibPlatform, String config = null)
        {
            String platform = embeddedLibPlatform.Key;
            String filename = embeddedLibPlatform.Value;
            Boolean found = false;

            foreach (Target target in Project.Targets)
            {
                if (platform == PLATFORM_ALL || PlatformExtensions.MakefilePlatformSuffix(target.Platform) == platform)
                {
                    // The config comparison ignores case using the current culture.
                    if (config == null || String.Equals(config, target.Config, StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (target.ProjectType.Standard == ProjectType.StandardValues.App || target.ProjectType.Standard == ProjectType.StandardValues.Dll)
                        {
                            target.Settings.Linker.AdditionalDependencies.Add(filename);
                        }
                        else
                        {
                            target.Settings.Librarian.AdditionalDependencies.Add(filename);
                        }

                        found = true;
                    }
                }
            }

            if (!found)
            {
                Warning("\t\tEmbedded Lib platform did not get used in any target : {0} : {1} (tidy the makefile)", config, embeddedLibPlatform);
            }
        }
        private void AddIncludePathRuled(KeyValuePair<String, String> includePath, String config = null)
        {
            // Use the checked, well-tested parser that MSBuild uses to stop bugs in places that don't expect it.
            //"Settings.General.IncludePath[Win64] e='includeThis;%(AdditionalIncludeDirectories)'"
            String processServerStatement1 = String.Format("[{0}]+='{1}'", includePath.Key, includePath.Value);

            // Turns IncludePath[Win64] path into the statement [Win64]+='path' and parses it as
            // though it were inside 'Action Settings.General.IncludePath {', so it becomes a
            // conditional rule in Rules.
            if (!ParseActionScope("Settings.General.IncludePath", processServerStatement1))
            {
                Warning("\t\tInclude Path (with rule) issue? : \n\t{0} : {1} {2} ", config, includePath.Key, includePath.Value);
            }
        }

        private void AddEmbeddedLibPlatform(EmbeddedLibPlatformScope scope, String config)
        {
            this.AddEmbeddedLibPlatform(scope.EmbeddedLibPlatform, config);
        }

        private void SetMakeBuildCommandLine(String _makeBuildCommandLine)
        {
            foreach (Target target in Project.Targets)
            {
                target.Settings.Make.BuildCommandLine = _makeBuildCommandLine;
            }
        }
        private void SetMakeReBuildCommandLine(String _makeReBuildCommandLine)
        {
            foreach (Target target in Project.Targets)
            {
                target.Settings.Make.ReBuildCommandLine = _makeReBuildCommandLine;
            }
        }
        private void SetMakeCleanCommandLine(String _makeCleanCommandLine)
        {
            foreach (Target target in Project.Targets)
            {
                target.Settings.Make.CleanCommandLine = _makeCleanCommandLine;
            }
        }
        private void SetMakePreprocessorDefinitions(String _makePreprocessorDefinitions)
        {
            foreach (Target target in Project.Targets)
            {
                target.Settings.Make.PreprocessorDefinitions = _makePreprocessorDefinitions;
            }
        }
        private void SetMakeIncludeSearchPaths(String _makeIncludeSearchPaths)
        {
            foreach (Target target in Project.Targets)
            {
                target.Settings.Make.IncludeSearchPath = _makeIncludeSearchPaths;
            }
        }
        private void SetMakeForcedIncludes(String _makeForcedIncludes)
        {
            foreach (Target target in Project.Targets)
            {
                target.Settings.Make.ForcedIncludes = _makeForcedIncludes;
            }
        }
        private void SetMakeOutput(String _makeOutput)
        {
            foreach (Target target in Project.Targets)
            {
                target.Settings.Make.Output = _makeOutput;
            }
        }
        private void SetMakeAssemblySearchPath(String _makeAssemblySearchPath)
        {
            foreach (Target target in Project.Targets)
            {
                target.Settings.Make.AssemblySearchPath = _makeAssemblySearchPath;
            }
        }
        private void SetMakeForcedUsingAssemblies(String _makeForcedUsingAssemblies)
        {
            foreach (Target target in Project.Targets)
            {
                target.Settings.Make.ForcedUsingAssemblies = _makeForcedUsingAssemblies;
            }
        }
        private void SetMakeAdditionalOptions(String _makeAdditionalOptions)
        {
            foreach (Target target in Project.Targets)
            {
                target.Settings.Make.AdditionalOptions = _makeAdditionalOptions;
            }
        }

        /// <summary>
        /// Pushes the scope named by a header line and returns true; returns false when the line
        /// opens no scope. Solution sub-scopes are recognised only inside a SolutionScope.
        /// </summary>
        private Boolean ParseNewScopes(LinkedList<Object> scopeStack, ref String newPlatform, ref String platform,
            ref SolutionProject solutionProject, ref String parserDir, String s, ProjectDirectory curDir)
        {
            String platformName = String.Empty;
            String solutionName = String.Empty;
            String dir = String.Empty;
            String currentMakefile = String.Empty;
            if (MatchFiles(s))
            {
                PushScope(new FileScope(), scopeStack);
            }
            else if (MatchReferences(s))
            {
                PushScope(new ReferencesScope(), scopeStack);
            }
            else if (MatchProjectReferences(s))
            {
                PushScope(new ProjectReferencesScope(), scopeStack);
            }
            else if (MatchParseDir(s, ref dir))
            {
                PushScope(new ParserDirScope(), scopeStack);
                // parserDir keeps this value after the scope closes.
                parserDir = dir;
            }
            else if (MatchParse(s))
            {
                PushScope(new ParserScope(), scopeStack);
            }
            else if (MatchMakefile(s, ref currentMakefile))
            {
                // Later file lines report duplicates and missing files under this makefile.
                makefileStack.Push(currentMakefile);

                // Makefile's need to be added to the perforce depot because Visual Studio reloads a project
                // when makefiles it references are changed, but a new Makefile file will not. Because of
                // this we will add all makefiles to the same virtual folder so we can quickly determine
                // if we need to add a project to the perforce depot.
                ProjectDirectory directoryToAddTo;
                ProjectFile existingFile = null;

                // An entry already in _projgen is moved rather than duplicated;
                // Project.Directories must have an entry at this point.
                ProjectDirectory projgenFolder = Project.Directories[0].Directories.Where(d => d.Path == PROJGEN_FOLDER).FirstOrDefault();
                if (projgenFolder != null)
                {
                    existingFile = projgenFolder.Files.Where(a => a.Path == currentMakefile).FirstOrDefault();
                    if (existingFile != null)
                    {
                        projgenFolder.Files.Remove(existingFile);
                    }
                }

                string ext = Path.GetExtension(currentMakefile);
                // Makefile-type files go into the current directory, and any other file goes into
                // _projgen.
                if (makeFileTypes.Any(a => String.Compare(a, ext, true) == 0))
                {
                    directoryToAddTo = curDir;
                }
                else
                {
                    directoryToAddTo = GetProjgenDirectory();
                }

                // If the project doesn't yet have the file in it then create a new one and add it
                // to the makefile virtual folder
                if (existingFile == null)
                {
                    directoryToAddTo.Add(new ProjectFile(currentMakefile, String.Empty, null, null));
                }
                else
                {
                    // Otherwise we will use the same file as we don't want to overwrite things from
                    // previous sln generations otherwise we would need to add it to p4 again.
                    directoryToAddTo.Add(existingFile);
                }

                // The header line is kept with the scope for traces; its '}' pops makefileStack as
                // well.
                PushScope(new MakefileScope(s), scopeStack);
            }
            else if (MatchExporters(s))
            {
                PushScope(new ExportersScope(), scopeStack);
            }
            else if (MatchNewPlatform(s, ref platformName))
            {
                PushScope(new NewPlatformScope(), scopeStack);
                // The name reaches ParseEachLine through the ref parameter and is used by the
                // Config lines that follow.
                newPlatform = platformName;
            }
            else if (MatchCustom(s))
            {
                PushScope(new CustomScope(), scopeStack);
            }
            else if (MatchRules(s))
            {
                PushScope(new RulesScope(), scopeStack);
            }
            else if (MatchProperties(s))
            {
                PushScope(new PropertiesScope(), scopeStack);
            }
            else if (MatchDirectories(s))
            {
                PushScope(new DirectoriesScope(), scopeStack);
                scopeStack.AddLast(new DirectoriesScope());
            }
            else if (MatchLibraries(s))
            {
                PushScope(new LibrariesScope(), scopeStack);
            }
            else if (MatchSolutionScope(s, ref solutionName))
            {
                // Project variables are expanded in the solution name.
                Solution.Name = solutionName;
                Solution.ExpandVariables(this.Project);
                PushScope(new SolutionScope(), scopeStack);
            }
            else if (MatchEnvironment(s))
            {
                PushScope(new EnvironmentScope(), scopeStack);
            }
            else if (IsInScope(scopeStack, typeof(SolutionScope)))
            {
                String path = String.Empty;
                if (MatchDirectory(s, ref path))
                {
                    PushScope(new DirectoriesScope(), scopeStack);
                }
                else if (MatchSolutionProjectsScope(s))
                {
                    PushScope(new SolutionProjectsScope(), scopeStack);
                }
                else if (MatchSolutionProjectScope(s, ref solutionProject))
                {
                    // The new project becomes currSolutionProject through the ref argument, so its
                    // Dependencies scope adds to it.
                    solutionProject.ExpandVariables(this.Project);

                    if (!Solution.Projects.ContainsKey(solutionProject.Name))
                    {
                        Solution.Projects.Add(solutionProject.Name, solutionProject);
                    }
                    else
                    {
                        Log.Error("Solution Project added twice {0}", solutionProject.Name);
                    }

                    PushScope(new SolutionProjectScope(), scopeStack);
                }
                else if (MatchSolutionProjectDepsScope(s))
                {
                    PushScope(new SolutionProjectDepsScope(), scopeStack);
                }
                else if (MatchSolutionItemsScope(s))
                {
                    PushScope(new SolutionItemsScope(), scopeStack);
                }
                else if (MatchSolutionPlatformsScope(s))
                {
                    PushScope(new SolutionPlatformsScope(), scopeStack);
                }
                else if (MatchSolutionConfigsScope(s))
                {
                    PushScope(new SolutionConfigsScope(), scopeStack);
                }
                else if (MatchSolutionProjectConfigRulesScope(s))
                {
                    PushScope(new SolutionProjectConfigRulesScope(), scopeStack);
                }

                else if (MatchSolutionBuildRulesScope(s))
                {
                    PushScope(new SolutionBuildRulesScope(), scopeStack);
                }
                else if (MatchSolutionDeployRulesScope(s))
                {
                    PushScope(new SolutionDeployRulesScope(), scopeStack);
                }
                else if (MatchSolutionDepsRulesScope(s))
                {
                    PushScope(new SolutionDepsRulesScope(), scopeStack);
                }
                else if (MatchSolutionDepsPathRulesScope(s))
                {
                    PushScope(new SolutionDepsPathRulesScope(), scopeStack);
                }

                else if (MatchSolutionDepsScope(s))
                {
                    PushScope(new SolutionDepsScope(), scopeStack);
                }

                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Tries, in order, a conditional rule, an unconditional rule, an Action header and a
        /// Condition header. MatchRule goes first because the unconditional pattern would accept a
        /// bracketed path as part of the name.
        /// </summary>
        private Boolean ParseRulesAndConditionScope(LinkedList<Object> scopeStack, ref String action, ref String conditions,
            ref String exporterConditions, String s)
        {
            MakeRule rule = MatchRule(s);
            if (rule == null)
            {
                rule = MatchUnconditionalRule(s);
                if (rule == null)
                {
                    if (MatchAction(s, ref action))
                    {
                        PushScope(new ActionScope(), scopeStack);
                        return true;
                    }

                    String tempcondition = MatchCondition(s);

                    if (tempcondition != null)
                    {
                        PushScope(new ConditionScope() { EnclosingConditions = conditions }, scopeStack);
                        // Conditions nest by joining, so an outer A with an inner B gives 'A &&
                        // B'.
                        conditions = (conditions == String.Empty) ? tempcondition : conditions + " && " + tempcondition;
                        return true;
                    }
                }
            }

            if (rule != null)
            {
                // A rule receives the open conditions and exporter conditions. It then goes to
                // ExporterRules if any exporter condition is open, to Properties only when the
                // innermost scope is a Properties scope, and to Rules otherwise.
                rule.ConditionGroup.AddConditions(conditions, false);
                rule.ConditionGroup.AddConditions(exporterConditions, false);

                if (exporterConditions != String.Empty)
                {
                    this.ExporterRules.Add(rule);
                }
                else if (scopeStack.Last() is PropertiesScope)
                {
                    Properties.Add(rule);
                }
                else
                {
                    this.Rules.Add(rule);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Every line counts as handled. A name that the CultureInfo constructor rejects is logged
        /// and skipped, and valid names are added to each existing target.
        /// </summary>
        private bool ParseIOSAppStoreLanguagesScope(String makefileFilename, String s)
        {
            String language = String.Empty;
            if (MatchIOSAppStoreLanguage(s, ref language))
            {
                /** Check the input is a known culture code */
                // Used for IOS App store only. iPhone projects are built with resources per-language.
                try
                {
                    new CultureInfo(language);
                }
                catch (CultureNotFoundException)
                {
                    Log.Message("Invalid language code specified for IOS App Store Supported Languages : {0}", language);
                    return true;
                }
                foreach (Target target in this.Project.Targets)
                {
                    target.XCodeSettings.LanguageCodes.Add(language);
                }
            }
            return true;
        }

        /// <summary>
        /// Adds each target name to every existing target; always returns true.
        /// </summary>
        private bool ParseIOSTargetsScope(String makefileFilename, String s)
        {
            String deploymentTarget = String.Empty;
            if (MatchIOSTarget(s, ref deploymentTarget))
            {
                foreach (Target target in Project.Targets)
                {
                    target.XCodeSettings.Targets.Add(deploymentTarget);
                }
            }
            return true;
        }

        /// <summary>
        /// Adds the orientation to the iPhone or iPad list according to the innermost scope,
        /// skipping repeats. Unknown words are logged, and the line still counts as handled.
        /// </summary>
        private bool ParseIOSOrientationScope(String makefileFilename, String s, LinkedList<Object> _scopeStack)
        {
            Object lastScope = _scopeStack.Last();

            String orientation = String.Empty;
            if (MatchIOSOrientation(s, ref orientation))
            {
                foreach (Target target in this.Project.Targets)
                {
                    if (lastScope is IOSOrientationsIPhoneScope)
                    {
                        if (!target.XCodeSettings.OrientationsIPhone.Contains(orientation))
                        {
                            target.XCodeSettings.OrientationsIPhone.Add(orientation);
                        }
                    }
                    else if (lastScope is IOSOrientationsIPadScope)
                    {
                        if (!target.XCodeSettings.OrientationsIPad.Contains(orientation))
                        {
                            target.XCodeSettings.OrientationsIPad.Add(orientation);
                        }
                    }
                }
            }
            else
            {
                Log.Message("Invalid IOS orientation string in makefile?! Acceptable case sensitive keywords are Portrait LandscapeLeft LandscapeRight PortraitUpsideDown : {0}", s);
            }

            return true;
        }

        /// <summary>
        /// Unknown exporter names are reported and skipped; a line that the catch-all pattern
        /// accepts counts as handled.
        /// </summary>
        private bool ParseExporterScope(String makefileFilename, String s)
        {
            String exporter = String.Empty;
            if (MatchExporter(s, ref exporter))
            {
                IProjectExporter newExporter = ExporterExtensions.Construct(ExporterExtensions.Create(Log, exporter), Log, this.Mangle);

                if (newExporter == null)
                {
                    Error("Error: Exporter name {0} is not recognised in file {1}", exporter, makefileFilename);
                }
                else
                {
                    this.Exporters.Add(newExporter);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Resolves the library against the current directory after %VAR% expansion, skips one that
        /// names this makefile's own output, adds it once to each target, and records a makefile
        /// found beside it.
        /// </summary>
        private bool ParseLibrariesScope(String makefileFilename, String s)
        {
            String libraryName = String.Empty;
            if (MatchLibrary(s, ref libraryName))
            {
                // Expand any obvious environment variables, we don't want the environment variable expanded at build time.
                libraryName = Path.GetFullPath(Path.Combine(GetCurrentDirectory(), Environment.ExpandEnvironmentVariables(libraryName)));

                // These if's guard against files we might want to build twice
                if (String.Compare(Path.Combine(GetCurrentDirectory(), Path.GetFileNameWithoutExtension(makefileFilename)), libraryName) != 0)
                {
                    // Reached only when the library is not this makefile's own output. In C:\p
                    // with game.makefile, the library 'game' resolves to C:\p\game and is skipped
                    // by the case-sensitive comparison above.
                    foreach (Target target in this.Project.Targets)
                    {
                        // The repeat check ignores case, so a library listed twice with different
                        // case is linked once.
                        if (!target.Settings.Linker.Libraries.Exists(a => String.Compare(a, libraryName, true) == 0))
                        {
                            target.Settings.Linker.Libraries.Add(libraryName);

                            if (!dependentLibraries.ContainsKey(libraryName))
                            {
                                string filename = libraryName;

                                // Lookup order is <lib>.makefile, <lib>.txt, then makefile.txt in
                                // the library's folder. When none exists, the library is linked
                                // but not recorded.
                                if (File.Exists(filename + ".makefile"))
                                {
                                    filename += ".makefile";
                                }
                                else if (File.Exists(filename + ".txt"))
                                {
                                    filename += ".txt";
                                }
                                else if (File.Exists(Path.Combine(Path.GetDirectoryName(filename),  @"makefile.txt")))
                                {
                                    filename = Path.Combine(Path.GetDirectoryName(filename), @"makefile.txt");
                                }
                                else
                                {
                                    continue;
                                }

                                dependentLibraries[libraryName] = Path.GetFullPath(filename);
                            }
                        }
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Tries the [cond] form before the bare assignment; both take the property path from
        /// action and add the rule to Rules.
        /// </summary>
        private Boolean ParseActionScope(String action, String s)
        {
            MakeRule rule = MatchActionlessRule(s, action);
            if (rule == null)
            {
                rule = MatchAssignmentRule(s, action);
            }
            if (rule != null)
            {
                this.Rules.Add(rule);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Looks for the nearest ProjectDirectory on the stack, never checking the bottom entry. If
        /// it has the same path and kind, it is pushed again; otherwise a new directory is created
        /// and pushed.
        /// </summary>
        private ProjectDirectory PushDirectory(LinkedList<Object> scopeStack, String directoryPath, Boolean isFolder = false)
        {
            ProjectDirectory existingDir = null;

            if (scopeStack.Count > 0)
            {
                for (LinkedListNode<Object> node = scopeStack.Last; node != scopeStack.First; node = node.Previous)
                {
                    if (node.Value is ProjectDirectory)
                    {
                        ProjectDirectory dir = node.Value as ProjectDirectory;
                        if (dir.IsVirtual != isFolder || dir.Path != directoryPath)
                        {
                            break;
                        }
                        else
                        {
                            existingDir = dir;
                            break;
                        }
                    }
                }
            }

            if (existingDir == null)
            {
                existingDir = new ProjectDirectory(directoryPath, isFolder);
            }

            PushScope(existingDir, scopeStack);
            return existingDir;
        }

        /// <summary>
        /// Pops the top entry and returns the nearest ProjectDirectory still on the stack, virtual
        /// or not, or null.
        /// </summary>
        private ProjectDirectory PopDirectory(LinkedList<Object> scope)
        {
            PopScope(scope);

            if (scope.Count > 0)
            {
                foreach (Object o in scope.Reverse())
                {
                    if (o is ProjectDirectory)
                    {
                        return o as ProjectDirectory;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Reuses a real child of curDir with the same path, ignoring case, without adding it
        /// again. Otherwise the pushed directory is added as a child unless its path equals
        /// curDir's, so 'RootDirectory .' at the root does not nest the root inside itself.
        /// </summary>
        private ProjectDirectory NewDirectory(String dir, LinkedList<Object> scope, ProjectDirectory curDir)
        {
            ProjectDirectory existingDir = curDir.Directories.FirstOrDefault(a => string.Compare(a.Path, dir, true) == 0 && !a.IsVirtual);
            if (existingDir != null)
            {
                PushScope(existingDir, scope);
                return existingDir;
            }

            ProjectDirectory pushedDir = PushDirectory(scope, dir);
            if (curDir != null && !curDir.Path.Equals(dir, StringComparison.OrdinalIgnoreCase))
            {
                curDir.Add(pushedDir);
            }
            return pushedDir;
        }

        private ProjectDirectory NewFolder(String folder, LinkedList<Object> scope, ProjectDirectory curDir)
        {
            // A virtual folder is always added to curDir when curDir exists.
            ProjectDirectory virtualDir = PushDirectory(scope, folder, true);
            if (curDir != null)
            {
                curDir.Add(virtualDir);
            }
            return virtualDir;
        }

        #endregion Private Methods
    }

}
