using System.Collections.Generic;

namespace ProjectGenerator.Independent
{
    /// <summary>
    /// This enum defines which type of project can be added to the solution. Each ModulePlatform
    /// has its own way of creating a project and it's better with this enum to define the
    /// projects type generic and not platform specific.
    /// </summary>
    [System.Serializable]
    public class ProjectType : ICustomEnum, IEnum
    {
        /// <summary>
        /// When reading a project type from configuration file, if the enum value itself
        /// is written instead of a TypeCustomName, this allows a match to happen.
        /// </summary>
        [System.AttributeUsage(System.AttributeTargets.Field, AllowMultiple = true)]
        public sealed class StandardValueNameAttribute : System.Attribute
        {
            public string Name;
            public StandardValueNameAttribute(string name)
            {
                this.Name = name;
            }
        }

        ProjectType.StandardValues m_Standard;
        string m_Custom;
        /// <summary>
        /// The cache is static, so every ProjectType instance shares it. Invalid is passed in as
        /// its fallback value.
        /// </summary>
        static CacheEnum<StandardValues> cache = new CacheEnum<StandardValues>(StandardValues.Invalid);

        /// <summary>
        /// Standard project types.
        /// </summary>
        public enum StandardValues
        {
            Exe,
            /// <summary>
            /// Both aliases let configuration files write "library" or "StaticLibrary" instead of
            /// "Lib". Matching is case-insensitive.
            /// </summary>
            [StandardValueNameAttribute("library")]
            [StandardValueNameAttribute("StaticLibrary")]
            Lib,
            Dll,
            Util,
            Make,
            /// <summary>
            /// Invalid is the state set by the log-only constructor until a real type is assigned.
            /// </summary>
            Invalid,
            /// <summary>
            /// Custom is reached only through the Custom property, which carries the actual name in
            /// m_Custom.
            /// </summary>
            Custom,
            App,
            Application,
            Tool,
            Unknown
        }

        /// <summary>
        /// Constructor used for initializing this with invalid state or from IoC parser.
        /// </summary>
        public ProjectType(RSG.Base.Logging.Universal.IUniversalLog log)
        {
            this.Log = log;
            this.Standard = StandardValues.Invalid;
        }

        /// <summary>
        /// Constructor by string
        /// </summary>
        /// <param name="log"></param>
        /// <param name="projectType"></param>
        /// <param name="isCustom"></param>
        public ProjectType(RSG.Base.Logging.Universal.IUniversalLog log, string projectType, bool isCustom = false)
        {
            this.Log = log;
            StandardValues parsedType;
            // The isCustom flag skips enum-name parsing, so a name that matches a StandardValues
            // member becomes a Custom string. The attribute aliases below are still checked first.
            // Enum.TryParse also accepts numeric strings, so "2" parses to a member here.
            if (!isCustom && System.Enum.TryParse(projectType, true, out parsedType))
            {
                this.Standard = parsedType;
            }
            else
            {
                // This fallback matches the StandardValueNameAttribute aliases, compared
                // case-insensitively. With two aliases on Lib, either "library" or "StaticLibrary"
                // maps to StandardValues.Lib.
                var standardValuesType = typeof(ProjectType.StandardValues);
                foreach(object i_EnumValue in System.Enum.GetValues(standardValuesType))
                {
                    // Most members carry no aliases and yield an empty array, so the inner loop
                    // just does nothing for them. The field is looked up by the value's ToString
                    // name, so this relies on every enum value having a distinct named field.
                    var standardValueNameAttributes = standardValuesType.GetField(i_EnumValue.ToString()).GetCustomAttributes(typeof(ProjectType.StandardValueNameAttribute), false) as ProjectType.StandardValueNameAttribute[];
                    for (int i = 0; i < standardValueNameAttributes.Length; i++)
                    {
                        if (standardValueNameAttributes[i].Name.Equals(projectType, System.StringComparison.OrdinalIgnoreCase))
                        {
                            this.Standard = (ProjectType.StandardValues)i_EnumValue;
                            // The first alias match wins and returns before the custom branch, so
                            // no custom message is logged for it.
                            return;
                        }
                    }
                }
                // Anything that is not an enum name or an alias ends up here, and this includes
                // null and empty strings. The Custom setter then forces Standard to
                // StandardValues.Custom.
                this.Log.Message("Using custom type " + projectType);
                this.Custom = projectType;
            }
        }

        /// <summary>
        /// For reading a project type back from JSON.
        /// </summary>
        public ProjectType()
            : this(StandardValues.Invalid)
        {
        }

        /// <summary>
        /// Constructor by standard value
        /// </summary>
        /// <param name="projectType"></param>
        public ProjectType(StandardValues projectType)
        {
            // This constructor never assigns Log. Passing StandardValues.Custom here makes the
            // Standard setter call Log.Error on a null Log, which throws NullReferenceException.
            Standard = projectType;
        }

        /// <summary>
        /// Property to change Standard type, custom type will automatically be reset
        /// </summary>
        public StandardValues Standard
        {
            get { return m_Standard; }
            set
            {
                // Any non-Custom assignment clears the custom name, so Standard and Custom can
                // never both describe the type. Setting Custom through this setter only logs an
                // error. It still stores the value and leaves m_Custom as it was.
                if (value != StandardValues.Custom)
                {
                    m_Custom = null;
                }
                else
                {
                    this.Log.Error("Error: A custom ProjectType should only be set via the Custom property or constructor");
                }
                m_Standard = value;
            }
        }

        /// <summary>
        /// Property to get/set Custom string, Standard will automatically be reset
        /// </summary>
        public string Custom
        {
            get { return m_Custom; }
            set
            {
                // The setter writes the backing field directly and bypasses the Standard setter.
                // Going through that setter would log the Custom error and clear the name that is
                // about to be stored.
                m_Standard = StandardValues.Custom;
                m_Custom = value;
            }
        }

        /// <summary>
        /// Retrieves this type as a string. No matter how we define this type (Standard or
        /// Custom), we treat the string always equally.
        /// </summary>
        /// <returns></returns>
        public string EnumToString()
        {
            // A custom type returns its name unchanged, and that name may be null. A standard type
            // is resolved through the shared static cache, which is built with
            // StandardValues.Invalid as its fallback.
            if (m_Standard == StandardValues.Custom)
                return m_Custom;

            return cache[Standard];
        }

        /// <summary>
        /// Compares this enum to a string
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public bool Match(string val)
        {
            // This compares only the enum member name, never the custom string or the aliases. A
            // custom type matches "Custom", and a Lib type does not match "library".
            var my_type = Standard.ToString();
            return (string.Compare(my_type, val, /*ignoreCase*/true) == 0);
        }

        #region IUniversalLog
        /// <summary>
        /// CopyNotClone marks the log for copying by reference when settings are duplicated.
        /// </summary>
        [field: CopyNotClone]
        private RSG.Base.Logging.Universal.IUniversalLog Log { get; set; }
        #endregion
    }


    /// <summary>
    /// This struct holds all the configuration's options related to "Make" tool.
    /// </summary>
    [System.Serializable]
    public class Make
    {
        public string BuildCommandLine { get; set; }
        public string ReBuildCommandLine { get; set; }
        public string CleanCommandLine { get; set; }
        public string PreprocessorDefinitions { get; set; }
        public string IncludeSearchPath { get; set; }
        public string ForcedIncludes { get; set; }
        public string Output { get; set; }
        public string AssemblySearchPath { get; set; }
        public string ForcedUsingAssemblies { get; set; }
        public string AdditionalOptions { get; set; }

        public Make()
        {
            BuildCommandLine = string.Empty;
            ReBuildCommandLine = string.Empty;
            CleanCommandLine = string.Empty;
            PreprocessorDefinitions = string.Empty;
            IncludeSearchPath = string.Empty;
            ForcedIncludes = string.Empty;
            Output = string.Empty;
            AssemblySearchPath = string.Empty;
            ForcedUsingAssemblies = string.Empty;
            AdditionalOptions = string.Empty;
        }
    }

    /// <summary>
    /// This struct holds all the configuration's options related to "Sony" tool.
    /// </summary>
    /// <remarks>Because we need a more generic implementation for the other settings extenders,
    /// this is the pioneer to setup a dictionary of settings inside an existing settings struct.
    /// When this is consolidated OK, we will have to change all settings extenders in order to
    /// inherit from a common <see cref="SettingExtender"/> class, this way we can easily expand
    /// or deflate settings without having to write new classes.
    /// </remarks>
    [System.Serializable]
    public class SCE : SettingExtender
    {
        public string LocalDebuggerWorkspace { get; set; }
        public string LocalDebuggerSystemLibraryVerification { get; set; }
        public string LocalWorkingDirectoryApp0 { get; set; }
        public string LocalGP5File { get; set; }

        public SCE()
        {
            LocalDebuggerWorkspace = string.Empty;
            LocalDebuggerSystemLibraryVerification = string.Empty;
            LocalWorkingDirectoryApp0 = string.Empty;
            LocalGP5File = string.Empty;
        }
    }

    /// <summary>
    /// This struct holds all the configuration's options related to "Xbox" tool.
    /// </summary>
    /// <remarks>Because we need a more generic implementation for the other settings extenders,
    /// this is the pioneer to setup a dictionary of settings inside an existing settings struct.
    /// When this is consolidated OK, we will have to change all settings extenders in order to
    /// inherit from a common <see cref="SettingExtender"/> class, this way we can easily expand
    /// or deflate settings without having to write new classes.
    /// </remarks>
    [System.Serializable]
    public class Xbox : SettingExtender
    {
        public string LayoutDir { get; set; }
        public string LayoutExtensionFilter { get; set; }

        public Xbox()
        {
            LayoutDir = string.Empty;
            LayoutExtensionFilter = string.Empty;
        }
    }

    [System.Serializable]
    public class XCodeSettings
    {
        public string IOSProductName;
        public string IOSDeploymentTarget;
        public string OSXDeploymentTarget;
        public string IOSAppIconFolder;
        public string IOSLaunchImageFolder;
        public List<string> OrientationsIPhone = new List<string>();
        public List<string> OrientationsIPad = new List<string>();
        public List<string> Targets = new List<string>();
        public List<string> LanguageCodes = new List<string>();

        public XCodeSettings()
        {
            // The default product name is the Xcode build variable itself, left unexpanded so that
            // Xcode resolves it per target.
            IOSProductName = "$(TARGET_NAME)";
            // Deployment targets are kept as version strings, not numbers, so they are written out
            // exactly as given.
            IOSDeploymentTarget = "7.0";
            OSXDeploymentTarget = "10.10";
            IOSAppIconFolder = string.Empty;
            IOSLaunchImageFolder = string.Empty;
        }

        /// <summary>
        /// The finalizer only empties the four lists. It does not own any unmanaged resource.
        /// </summary>
        ~XCodeSettings()
        {
            Targets.Clear();
            LanguageCodes.Clear();
            OrientationsIPhone.Clear();
            OrientationsIPad.Clear();
        }
    }

    [System.Serializable]
    public class SettingExtender
    {
        /// <summary>
        /// The bucket holds named settings that have no dedicated property. Keys use the default
        /// case-sensitive string comparer.
        /// </summary>
        public Dictionary<string, string> Bucket { get; set; }
        public SettingExtender()
        {
            Bucket = new Dictionary<string, string>();
        }

        /// <summary>
        /// Sets a property setting.
        /// </summary>
        /// <param name="name">The name of the setting.</param>
        /// <param name="value">The value of the setting.</param>
        public void SetBucket(string name, string value)
        {
            // This uses the indexer, so setting an existing name overwrites it and never throws on
            // duplicates. A null name throws ArgumentNullException.
            Bucket[name] = value;
        }
        /// <summary>
        /// Retreives a property setting by name. Return string empty if not found.
        /// </summary>
        /// <param name="name">The name of the setting.</param>
        /// <returns>The value of the setting.</returns>
        public string GetBucket(string name)
        {
            // A missing key and a key stored with an empty value both return string.Empty, so
            // callers cannot tell them apart. A null name throws ArgumentNullException.
            string value;
            if (Bucket.TryGetValue(name, out value))
            {
                return value;
            }
            return string.Empty;
        }
    }

    /// <summary>
    /// This is the struct that encapsulates all the project settings.
    /// </summary>
    [System.Serializable]
    public class Settings
    {
        #region Properties
        public General General { get; set; }
        public Debugger Debugger { get; set; }
        public Compiler Compiler { get; set; }
        public Linker Linker { get; set; }
        public Librarian Librarian { get; set; }
        public BuildEvents BuildEvents { get; set; }
        public Deploy Deploy { get; set; }
        public Image Image { get; set; }
        public Fx Fx { get; set; }
        public Make Make { get; set; }
        public Xbox Xbox { get; set; }
        public SCE SCE { get; set; }
        #endregion

        /// Default constructor.
        public Settings()
        {
            // Every section is created up front so that callers can reach nested options without
            // null checks. Debugger is the exception: its strings stay null.
            this.General = new General();
            this.Debugger = new Debugger();
            this.Compiler = new Compiler();
            this.Linker = new Linker();
            this.Librarian = new Librarian();
            this.BuildEvents = new BuildEvents();
            this.Deploy = new Deploy();
            this.Image = new Image();
            this.Fx = new Fx();
            this.Make = new Make();
            this.Xbox = new Xbox();
            this.SCE = new SCE();
        }
    }

    /// <summary>
    /// This struct holds all the configuration's options related to "Build Events".
    /// </summary>
    [System.Serializable]
    public class BuildEvents
    {
        public ProjectBuildEvent PreBuild { get; set; }
        public ProjectBuildEvent PreLink { get; set; }
        public ProjectBuildEvent PostBuild { get; set; }

        public BuildEvents()
        {
            // Each build event gets its own instance, so editing one event never changes the
            // others.
            PreBuild = new ProjectBuildEvent();
            PreLink = new ProjectBuildEvent();
            PostBuild = new ProjectBuildEvent();
        }
    }

    /// <summary>
    /// This class holds all the configuration's options related to "Compiler".
    /// </summary>
    [System.Serializable]
    public class Compiler : SettingExtender
    {
        public List<string> AdditionalIncludeDirectories { get; set; }
        public List<string> AdditionalUsingDirectories { get; set; }
        public List<string> PreprocessorDefinitions { get; set; }
        public List<string> ForceIncludes { get; set; }
        public List<string> ForcedUsingFiles { get; set; }
        public List<string> DisableSpecificWarnings { get; set; }
        public List<string> WarningsNotAsErrors { get; set; }
        public List<string> AdditionalOptions { get; set; }

        /// <summary>
        /// This is a public field rather than a property, unlike the options around it.
        /// </summary>
        public string ProgramDatabaseFilename;

        public string GenerateDebugInformation { get; set; }
        public bool FunctionLevelLink { get; set; }
        public bool FavourSize { get; set; }
        public bool FavourSpeed { get; set; }
        public bool StringPooling { get; set; }
        public bool IntrinsicFunctions { get; set; }
        public string InlinedScopes { get; set; }
        public bool TreatWarningsAsErrors { get; set; }
        public bool CppExceptions { get; set; }
        //Resource
        public bool Resources_InheritSourceAdditionnalInclude { get; set; }
        public bool Resources_InheritSourceDefines { get; set; }
        // Fx File override
        public string FilenamePatternOverride { get; set; }
        public List<string> FileOverride_AdditionalIncludeDirectories { get; set; }
        public bool FileOverride_CompileAsWinRt { get; set; }
        public string FileOverride_ExceptionHandling { get; set; }

        public string DebugSymbols { get; set; }
        public string DebugType { get; set; }
        public string Optimization { get; set; }
        public string ErrorReport { get; set; }
        public string WarningLevel { get; set; }

        public string ResolveAssemblyWarnOrErrorOnTargetArchitectureMismatch { get; set; }

        public List<string> Resource_AdditionalIncludeDirectories { get; set; }
        public List<string> Resource_PreprocessorDefinitions { get; set; }

        public Compiler()
        {
            AdditionalIncludeDirectories = new List<string>();
            PreprocessorDefinitions = new List<string>();
            DisableSpecificWarnings = new List<string>();
            WarningsNotAsErrors = new List<string>();
            ForceIncludes = new List<string>();
            ForcedUsingFiles = new List<string>();
            AdditionalUsingDirectories = new List<string>();
            AdditionalOptions = new List<string>();
            // Each list and string starts out empty rather than null, so callers can append or
            // concatenate without null checks.
            ProgramDatabaseFilename = string.Empty;
            // Several tri-state style options are strings, for example "false", so that values
            // other than true and false can be written out verbatim.
            GenerateDebugInformation = "false";
            FunctionLevelLink = false;
            FavourSize = false;
            FavourSpeed = false;
            IntrinsicFunctions = false;
            InlinedScopes = string.Empty;
            StringPooling = false;
            TreatWarningsAsErrors = false;
            CppExceptions = false;

            FilenamePatternOverride = string.Empty;
            FileOverride_AdditionalIncludeDirectories = new List<string>();
            FileOverride_CompileAsWinRt = false;
            FileOverride_ExceptionHandling = string.Empty;

            Resource_AdditionalIncludeDirectories = new List<string>();
            Resource_PreprocessorDefinitions = new List<string>();
            Resources_InheritSourceAdditionnalInclude = false;
            Resources_InheritSourceDefines = false;

            DebugSymbols = string.Empty;
            DebugType = string.Empty;
            Optimization = string.Empty;
            ErrorReport = string.Empty;
            WarningLevel = string.Empty;
            ResolveAssemblyWarnOrErrorOnTargetArchitectureMismatch = string.Empty;
        }
    }

    /// <summary>
    /// This class holds all the configuration's options related to "Debugger".
    /// </summary>
    [System.Serializable]
    public class Debugger
    {
        /// <summary>
        /// There is no constructor, so all three strings default to null, unlike the string.Empty
        /// defaults in the other sections.
        /// </summary>
        public string Command { get; set; }
        public string CommandArguments { get; set; }
        public string WorkingDirectory { get; set; }
    }

    /// <summary>
    /// This class holds all the configuration's options releated to "General" group.
    /// </summary>
    [System.Serializable]
    public class General
    {
        public string OutputDirectoryName { get; set; }
        public string IntermediateDirectoryName { get; set; }
        public string TargetName { get; set; }
        public List<string> ExtensionsToDeleteOnClean { get; set; }
        public List<string> IncludePath { get; set; }
        public List<string> LibraryPath { get; set; }
        public List<string> ReferencePath { get; set; }
        public List<string> ExecutablePath { get; set; }
        public List<string> MetadataPath { get; set; }
        /// <summary>
        /// A Xbox and Ps4 (sony/Orbis) specific setting, which contain all the Sdk path.
        /// </summary>
        public List<string> SDKReference { get; set; }

        public string BuildLogFilename { get; set; }

        public string CharacterSet { get; set; }
        public string WholeProgramOptimization { get; set; }
        public string Exceptions { get; set; }
        public bool Rtti { get; set; }
        public bool IsolateConfigurationsOnDeploy { get; set; }
        public string PlatformToolset { get; set; }

        public string TargetExt { get; set; }

        public string UseOfAtl { get; set; }
        public bool Fx { get; set; }

        /// <summary>
        /// Enable puts us in "edit and continue" mode.
        /// </summary>
        public bool LinkIncremental { get; set; }

        /// <summary>
        /// Links libraries that this project links against.
        /// </summary>
        public bool UseLibraryDependencyInputs { get; set; }
        public bool UseDebugLibraries { get; set; }
        public bool EnableAddressSanitizer { get; set; }

        public bool EnableASAN { get; set; }

        public string GGPRootPath { get; set; }
        public string GGPGameletEnvironmentVariables { get; set; }
        public string GGPDeployOnLaunch { get; set; }
        public string GGPCustomDeployOnLaunch { get; set; }
        public string GGPApplication { get; set; }
        public string GGPToolchainPath { get; set; }
        public string GGPHeaderPath { get; set; }

        #region Static Environment Properties
        /// <summary>
        /// Supply the compiler with collection of metadata to import (C# /r)
        /// </summary>
        public List<string> References { get; set; }

        /// <summary>
        /// Projects referenced by this project.
        /// </summary>
        public List<ProjectReference> ProjectReferences { get; set; }

        /// <summary>
        /// C# and other .NET projects. For managed core, we use per solution setting the .NET Framework Version.
        /// </summary>
        public string DotNetFrameworkVersion { get; set; }
        #endregion
        #region EnvironmentProperties
        /// <summary>
        /// The list of extension import settings files to place in .vcxproj file, which is used
        /// for UE4/Fortnite project extensions
        /// </summary>
        public List<string> ExtensionSettingsImport { get; set; }

        /// <summary>
        /// The list of extension import targets file to place in .vcxproj file, which is used for UE4/Fortnite project extensions
        /// </summary>
        public List<string> ExtensionTargetsImport { get; set; }

        /// <summary>
        /// Specific property setting for UE4/Fortnite project files
        /// Contains a list of property files the project should include
        /// It's the list of "property_sheets.prop" entries in a ".&lt;platform&gt;.proj_options"
        /// </summary>
        public List<string> PropertySheets { get; set; }

        /// <summary>
        /// Specific property setting for UE4/Fortnite project files
        /// Contains a list of property sheets included automatically, to avoid superfluous line, they should be filtered out
        /// It's the list of "property_sheets"/"unlockable_property_sheets.prop" entries in a ".&lt;platform&gt;.proj_options"
        /// </summary>
        public List<string> PropertySheets2 { get; set; }

        /// <summary>
        /// Specific property setting for Visual Studio "vcxproj" files
        /// It must always be included (e.g. Visual Studio 2013)
        /// </summary>
        public string ProjectFileVersion { get; set; }

        /// <summary>
        /// Specific property for Mono/MonoGame projects
        /// The name of the project or a unique value based on namespace + name used in generated solution.
        /// This is separate from the Visual Studio property referencing the full path to produce the namespace.
        /// </summary>
        public string ProjectName { get; set; }

        /// <summary>
        /// Specific property for Mono/MonoGame projects.
        /// This property allows us to integrate Visual Studio UI drop down feature in our solution configurations combo box.
        /// (e.g., iPhone, Android, WindowsPhone8, MAC OS X, etc.)
        /// </summary>
        public string Language { get; set; }
        #endregion
        /// <summary>
        /// Disable FastUpToDateCheck to avoid exception throw by PostBuildEvent: during script deployment, some
        /// tasks modify input files, which need to uptodateCheck again. Read
        /// http://msdn.microsoft.com/en-us/library/microsoft.visualstudio.shell.interop.ifastuptodatecheck_members.aspx
        /// </summary>
        public string DisableFastUpToDateCheck { get; set; }

        /// <summary>
        /// Property sheet used to enable the EditAndContinue library.
        /// </summary>
        public string EditAndContinuePropertySheet { get; set; }
        public bool PlatformTargetsFound { get; set; }
        public string WindowsTargetPlatformVersion { get; set; }
        public string PreferredToolArchitecture { get; set; }
        public string VCToolsVersion { get; set; }
        public string ApplicationEnvironment { get; set; }
        public string Keyword { get; set; }
        public string GDKExtLibNames { get; set; }

        #region LocalDebugger Extensions

        public string LocalDebuggerWorkingDirectory { get; set; }
        public string LocalDebuggerCommandArguments { get; set; }
        public string LocalMappingFile { get; set; }

        #endregion

        #region YetiDebugger Extensions

        public string YetiRootPath { get; set; }
        public string YetiGameletEnvironmentVariables { get; set; }
        public string YetiDeployOnLaunch { get; set; }
        public string YetiCustomDeployOnLaunch { get; set; }
        public string YetiApplication { get; set; }
        public string YetiToolchainPath { get; set; }

        #endregion

        public General()
        {
            UseLibraryDependencyInputs = false;
            // This is the only General flag that defaults to true. Debug libraries are used unless
            // a configuration turns them off.
            UseDebugLibraries = true;
            LinkIncremental = false;
            PlatformToolset = string.Empty;
            IsolateConfigurationsOnDeploy = false;
            ExtensionsToDeleteOnClean = new List<string>();
            OutputDirectoryName = string.Empty;
            TargetName = string.Empty;
            IntermediateDirectoryName = string.Empty;
            CharacterSet = string.Empty;
            WholeProgramOptimization = string.Empty;
            TargetExt = string.Empty;
            UseOfAtl = string.Empty;
            // Exceptions is a string that defaults to "false", in the same way as the compiler's
            // GenerateDebugInformation.
            Exceptions = "false";
            Rtti = false;
            IncludePath = new List<string>();
            LibraryPath = new List<string>();
            ExecutablePath = new List<string>();
            ReferencePath = new List<string>();
            MetadataPath = new List<string>();
            SDKReference = new List<string>();
            References = new List<string>();
            ProjectReferences = new List<ProjectReference>();
            DotNetFrameworkVersion = string.Empty;
            Fx = false;

            // These are declared as ICollection but start out as List instances. Callers that need
            // list semantics should not assume the concrete type.
            ExtensionSettingsImport = new List<string>();
            ExtensionTargetsImport = new List<string>();
            PropertySheets = new List<string>();
            PropertySheets2 = new List<string>();

            ProjectFileVersion = string.Empty;

            ProjectName = string.Empty;
            Language = string.Empty;

            BuildLogFilename = string.Empty;
            EditAndContinuePropertySheet = string.Empty;

            LocalDebuggerWorkingDirectory = string.Empty;
            LocalDebuggerCommandArguments = string.Empty;
            LocalMappingFile = string.Empty;

            YetiRootPath = string.Empty;
            YetiGameletEnvironmentVariables = string.Empty;
            YetiDeployOnLaunch = string.Empty;
            YetiCustomDeployOnLaunch = string.Empty;
            YetiApplication = string.Empty;
            YetiToolchainPath = string.Empty;

            GGPRootPath = string.Empty;
            GGPGameletEnvironmentVariables = string.Empty;
            GGPDeployOnLaunch = string.Empty;
            GGPCustomDeployOnLaunch = string.Empty;
            GGPApplication = string.Empty;
            GGPToolchainPath = string.Empty;
            GGPHeaderPath = string.Empty;

            DisableFastUpToDateCheck = string.Empty;
            WindowsTargetPlatformVersion = string.Empty;
            PreferredToolArchitecture = string.Empty;
            VCToolsVersion = string.Empty;
            ApplicationEnvironment = string.Empty;
            Keyword = string.Empty;
            GDKExtLibNames = string.Empty;

            // EnableAddressSanitizer and EnableASAN are separate flags, and both default to false.
            EnableAddressSanitizer = false;
            EnableASAN = false;

            PlatformTargetsFound = false;
        }
    }

    /// <summary>
    /// This class holds all the configuration's options related to "Librarian".
    /// </summary>
    [System.Serializable]
    public class Librarian : SettingExtender
    {
        public string OutputFilename { get; set; }
        public List<string> AdditionalDependencies { get; set; }
        public List<string> AdditionalOptions { get; set; }
        public List<string> AdditionalLibraryDirectories { get; set; }
        public bool LinkLibraryDependencies { get; set; }

        public Librarian()
        {
            OutputFilename = string.Empty;
            AdditionalDependencies = new List<string>();
            AdditionalOptions = new List<string>();
            AdditionalLibraryDirectories = new List<string>();
            // Library dependencies are not linked unless a configuration enables this.
            LinkLibraryDependencies = false;
        }
    }

    /// <summary>
    /// This class holds all the configuration's options related to "Linker" group.
    /// </summary>
    [System.Serializable]
    public class Linker : SettingExtender
    {
        public List<string> AdditionalLibraryDirectories { get; set; }
        public List<string> AdditionalDependencies { get; set; }
        public string ModuleDefinitionFile { get; set; }
        public List<string> Libraries { get; set; }
        public List<string> AdditionalOptions { get; set; }
        public List<string> IgnoreLibraries { get; set; }
        public string GenerateDebugInfo { get; set; }
        public string GenerateMapFile { get; set; }
        /// <summary>
        /// ProgramDatabaseFilename is not set in the constructor, so it stays null, unlike the
        /// other linker strings.
        /// </summary>
        public string ProgramDatabaseFilename { get; set; }
        public string MapFilename { get; set; }
        public string OutputFilename { get; set; }
        public string OverrideOutputFilename { get; set; }
        public bool RemoveUnrefed { get; set; }
        public bool LTCG { get; set; }
        public bool LinkIncremental { get; set; }
        public string InfoStripping { get; set; }

        public Linker()
        {
            AdditionalLibraryDirectories = new List<string>();
            AdditionalDependencies = new List<string>();
            ModuleDefinitionFile = string.Empty;
            Libraries = new List<string>();
            AdditionalOptions = new List<string>();
            IgnoreLibraries = new List<string>();
            OutputFilename = string.Empty;
            OverrideOutputFilename = string.Empty;
            MapFilename = string.Empty;
            GenerateMapFile = "false";
            GenerateDebugInfo = "false"; // Default to false
            RemoveUnrefed = false;
            LTCG = false;
            LinkIncremental = false;
            // InfoStripping defaults to the literal "None" rather than an empty string, so a value
            // is always emitted.
            InfoStripping = "None";
        }
    }

    /// <summary>
    /// This class holds all settings releated to a solution's project,
    /// like if it must build and/or deploy.
    /// </summary>
    [System.Serializable]
    public class SolutionProjectSetting
    {
        public string ProjectConfig { get; set; }
        public bool Build { get; set; }
        public bool Deploy { get; set; }

        public SolutionProjectSetting()
        {
            // Both flags are false by default, so a project is neither built nor deployed until a
            // configuration enables it.
            ProjectConfig = string.Empty;
            Build = false;
            Deploy = false;
        }
    }
}
