/*
 * Writes a makefile that builds one iOS target through an external build script, and can also
 * return the same build command with every value written inline. Each Add method reads settings
 * from the Target and stores a list of values in the shared _entries dictionary, keyed by a make
 * variable name. Export fills that dictionary, writes one "KEY = values" line per entry, then
 * writes a phony all rule whose recipe calls the script with $(KEY) references.
 * GetExpandedBuildCmd fills the same dictionary with literal flags, joins each list into the
 * command, then empties it. Dictionary.Add throws on a repeated key, so _entries must be empty
 * whenever a fill begins.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ProjectGenerator.Independent;
using RSG.Base.Logging.Universal;
using System.IO;
using ProjectGenerator.Utils;

namespace ProjectGenerator.Exporters
{
    class IOSVSMakeFileExporter : BaseFileExporter
    {
        /// <summary>
        /// Keys looked up in _target.Scratch: the minimum OS version and the two architecture
        /// switches that AddCPUSets compares against "true".
        /// </summary>
        private static readonly String SCRATCH_MIN_VERSION_KEY = "IOSVSMinOSVersion";
        private static readonly String SCRATCH_ARCHITECTURE_32BIT_SUPPORT_KEY = "IOSSupport32Bit";
        private static readonly String SCRATCH_ARCHITECTURE_64BIT_SUPPORT_KEY = "IOSSupport64Bit";

        /// <summary>
        /// The plist name always heads the RESOURCES list. The linker-flags key is read from
        /// _target.ScratchList, and each value under it is copied as-is into LDFLAGS.
        /// </summary>
        public static readonly String XCODE_PLIST_FILENAME = "Info.plist";
        public static readonly String XCODE_IOS_ADDITIONAL_LINKER_FLAGS = "IOSAdditionalLinkerFlags";

        
        /// <summary>
        /// Added to RESOURCES only when the target is an App.
        /// </summary>
        private static readonly String IOSVS_APP_ICON_FILENAME = "RageMobile_Icon_57x57.png";
        /// <summary>
        /// Prepended by AddPCH to a precompiled-header path that it resolved to a relative path.
        /// </summary>
        private static readonly String IOSVS_PROJECT_DIRECTORY_RELATIVE_PATH_MODIFIER = "../../";

        /// <summary>
        /// Names of the make variables. Export writes them as "KEY = ...", WriteBuildCmd refers to
        /// them as $(KEY), and GetExpandedBuildCmd passes them to AddEntryValues, so every place
        /// takes its name from these constants.
        /// </summary>
        private static readonly String MAKEFILE_DEPLOY_KEY = "DEPLOY";
        private static readonly String MAKEFILE_MIN_VERSION_KEY = "IOSMINVER";
        private static readonly String MAKEFILE_CPUSETS_KEY = "CPUSETS";
        private static readonly String MAKEFILE_RESOURCES_KEY = "RESOURCES";
        private static readonly String MAKEFILE_CFLAGS_KEY = "CFLAGS";
        private static readonly String MAKEFILE_CPPFLAGS_KEY = "CPPFLAGS";
        private static readonly String MAKEFILE_CXXFLAGS_KEY = "CXXFLAGS";
        private static readonly String MAKEFILE_LDFLAGS_KEY = "LDFLAGS";
        private static readonly String MAKEFILE_PCH_KEY = "PCH";
        private static readonly String MAKEFILE_TYPE_KEY = "TYPE";

        /// <summary>
        /// Used only as prefixes. A zero-based index is appended, giving HEADERINC0, HEADERINC1,
        /// LIBINC0 and so on.
        /// </summary>
        private static readonly String MAKEFILE_HEADER_PATH_KEY = "HEADERINC";
        private static readonly String MAKEFILE_LIB_PATH_KEY = "LIBINC";

        /// <summary>
        /// Written to IOSMINVER when the scratch value is null or empty.
        /// </summary>
        private static readonly String DEFAULT_IOS_MIN_VERSION = "7";

        /// <summary>
        /// The TYPE value: "lib" for Lib projects and "crt" for App projects.
        /// </summary>
        private static readonly String TYPE_LIB = "lib";
        private static readonly String TYPE_APP = "crt";

        private Target _target;
        private String _projectName;
        private String _rootDirectory;
        /// <summary>
        /// _visualStudioVersionString is the year derived from this value in the constructor. It
        /// goes into the output name and into each linked library's file name.
        /// </summary>
        private Exporter _visualStudioVersion;
        private String _visualStudioVersionString;
        private String _libExportDirectory;
        private IUniversalLog _log;

        /// <summary>
        /// When true, "_unity" is appended after the year in both the output name and the linked
        /// library names.
        /// </summary>
        private bool _unity;

        /// <summary>
        /// Maps each make variable name to its values, in the order they were added. It is filled
        /// by the Add methods and read by WriteAll and AddEntryValues. GetExpandedBuildCmd empties
        /// it when it finishes.
        /// </summary>
        private Dictionary<String, List<String>> _entries = new Dictionary<string, List<string>>();

        /// <summary>
        /// Only stores its arguments and derives the version year. No file is touched until Export
        /// or GetMakeCommandStrings runs.
        /// </summary>
        public IOSVSMakeFileExporter(IUniversalLog log, Target target, bool unity, String rootDirectory, String projectName, String libExportDirectory, Exporter visualStudioVersion, String filePath)
             : base(filePath)
         {
            _log = log;
            _rootDirectory = rootDirectory;
            _target = target;
            _projectName = projectName;            
            _visualStudioVersion = visualStudioVersion;
            _unity = unity;
            _libExportDirectory = libExportDirectory;

             // Each of the four iOS Visual Studio exporters maps to its year. For any other
             // Exporter value, _visualStudioVersionString stays null, so names built from it end
             // just after the underscore: "game_" instead of "game_2017".
             switch (_visualStudioVersion)
             {
                 case Exporter.IOS_VS2012:
                     _visualStudioVersionString = "2012";
                     break;
                 case Exporter.IOS_VS2015:
                     _visualStudioVersionString = "2015";
                     break;
                 case Exporter.IOS_VS2017:
                     _visualStudioVersionString = "2017";
                     break;
                 case Exporter.IOS_VS2019:
                     _visualStudioVersionString = "2019";
                     break;
             }
         }        

        /// <summary>
        /// Returns command strings instead of writing a file. It fills _entries and then empties it
        /// again, so it can be called before Export without causing duplicate keys.
        /// </summary>
        public void GetMakeCommandStrings(ref string buildCommand, ref string rebuildCommand, ref string cleanCommand)
        {
            buildCommand = String.Empty;
            rebuildCommand = String.Empty;
            cleanCommand = String.Empty;

            // The build command has every flag, path and value written inline. Only the $(...)
            // references to the build environment, certificates and provisioning profile remain
            // for the caller's environment to resolve.
            buildCommand = GetExpandedBuildCmd();
            // The rebuild command is the build command with the script's -rebuild switch added.
            // cleanCommand stays empty.
            rebuildCommand = buildCommand + " -rebuild";
        }

        public override bool Export(String filePath)
        {
            // Opens the file named by GetFilePath() with append set to false, so any existing
            // makefile is replaced. The using block closes _document once the build line is
            // written.
            using (_document = new StreamWriter(GetFilePath(), false))  
            {                
                // Fixed banner.
                WriteLine("#############################################################################");
                WriteLine("# IOS VS PG3 MakeFile");
                WriteLine("#############################################################################");
                // These identity lines are written as make comments only. CERTIFICATES,
                // PRIVATE_KEY, PASSPHRASE and PROVISION are not defined in this makefile, so the
                // build line's $(...) references to them expand to whatever make is given from
                // outside.
                WriteLine("# CERTIFICATES = your_certificate_here.cer:AppleIncRootCertificate.cer:AppleWWDRCA.cer");
                WriteLine("# PRIVATE_KEY  = your_private_key_here.key");
                WriteLine("# PASSPHRASE   = YourSecretPassPhrase");
                WriteLine("# PROVISION    = full/path/to/a/provisioning_profile.mobileprovision");
                WriteLine("#############################################################################");

                // Every Add call requires an empty _entries, since Dictionary.Add throws
                // ArgumentException on a key that is already present. Export therefore cannot
                // follow another Export on the same instance without the dictionary being emptied
                // first. The flag methods run with _expanded left false, so their include and
                // library paths are written as $(HEADERINCn) and $(LIBINCn) references to the
                // variables added here.
                AddHeaderIncludePaths();
                AddLibraryIncludePaths();
                AddDeploy();
                AddIOSVersion();               
                AddCPUSets();
                AddResources();
                AddCFlags();
                AddCPPFlags();
                AddCXXFlags();
                AddLDFlags();
                AddPCH();
                AddType();
                // Variable assignments come first, then the all rule. The build line is written
                // last so it lands under all: as that rule's recipe.
                WriteAll();                
                WriteDefaultRule();

                // The build line refers to the variables by name, so make substitutes the values
                // written above.
                WriteBuildCmd();                
            }

            return true;
        }

        /// <summary>
        /// The script receives "no" for -deploy in both the makefile and the expanded command.
        /// </summary>
        private void AddDeploy()
        {
            List<String> lines = new List<String>();
            lines.Add("no");

            _entries.Add(MAKEFILE_DEPLOY_KEY, lines);
        }

        private void AddIOSVersion()
        {
            List<String> lines = new List<String>();

            // A null or empty scratch value falls back to DEFAULT_IOS_MIN_VERSION. Any other
            // string is used unchanged, for example "9.0" gives "IOSMINVER = 9.0".
            String minVersion = _target.Scratch.Get(SCRATCH_MIN_VERSION_KEY);
            if(!String.IsNullOrEmpty(minVersion))
            {
                lines.Add(minVersion);
            }
            else
            {
                lines.Add(DEFAULT_IOS_MIN_VERSION);
            }

            _entries.Add(MAKEFILE_MIN_VERSION_KEY, lines);
        }

        private void AddCPUSets()
        {
            List<String> lines = new List<String>();
            // Both scratch strings are compared against "true" ignoring case.
            String _32bit = _target.Scratch.Get(SCRATCH_ARCHITECTURE_32BIT_SUPPORT_KEY);
            String _64bit = _target.Scratch.Get(SCRATCH_ARCHITECTURE_64BIT_SUPPORT_KEY);

            // Both set gives "armv7 arm64", only 64-bit gives "arm64", and only 32-bit gives
            // "armv7". For example, "True" and "false" select "armv7" alone. When neither is
            // "true", the last branch builds both architectures.
            if (_32bit.Equals("true", StringComparison.OrdinalIgnoreCase) &&
                _64bit.Equals("true", StringComparison.OrdinalIgnoreCase))
            {
                lines.Add("armv7");
                lines.Add("arm64");
            }
            else if (_64bit.Equals("true", StringComparison.OrdinalIgnoreCase))
            {
                lines.Add("arm64");
            }
            else if (_32bit.Equals("true", StringComparison.OrdinalIgnoreCase))
            {
                lines.Add("armv7");
            }
            else
            {
                lines.Add("armv7");
                lines.Add("arm64");
            }

            _entries.Add(MAKEFILE_CPUSETS_KEY, lines);
        }

        //Sets up make file entries for the include and header paths
        private void AddHeaderIncludePaths()
        {
            // The index continues across both loops, and the flag methods repeat the same
            // counting. Two general include paths and one additional directory give HEADERINC0,
            // HEADERINC1 and HEADERINC2, and the third -I flag refers to $(HEADERINC2).
            Int32 headIncIndex = 0;

            if (_target.Settings.General.IncludePath.Any())
            {
                for (Int32 i = 0; i < _target.Settings.General.IncludePath.Count(); i++)
                {
                    String include = _target.Settings.General.IncludePath[i];

                    List<String> lines = new List<String>();
                    lines.Add(include);

                    // Each path gets its own variable with a single value, written exactly as
                    // stored.
                    _entries.Add(MAKEFILE_HEADER_PATH_KEY + headIncIndex.ToString(), lines);
                    headIncIndex++;
                }
            }

            // Additional directories are numbered after the general include paths. If the two
            // sources are reordered here, the flag methods must be reordered to match.
            if (_target.Settings.Compiler.AdditionalIncludeDirectories.Any())
            {
                for (Int32 i = 0; i < _target.Settings.Compiler.AdditionalIncludeDirectories.Count(); i++)
                {
                    String include = _target.Settings.Compiler.AdditionalIncludeDirectories[i];

                    List<String> lines = new List<String>();
                    lines.Add(include);

                    _entries.Add(MAKEFILE_HEADER_PATH_KEY + headIncIndex.ToString(), lines);
                    headIncIndex++;
                }
            }
        }

        //Sets up make file entries for the library paths
        private void AddLibraryIncludePaths()
        {
            if (_target.Settings.Linker.AdditionalLibraryDirectories.Any())
            {
                for (Int32 i = 0; i < _target.Settings.Linker.AdditionalLibraryDirectories.Count(); i++)
                {
                    String lib = _target.Settings.Linker.AdditionalLibraryDirectories[i];
                    // Backslashes become forward slashes in the LIBINCn variables. The expanded -L
                    // flags in AddLDFlags take the directory string as stored.
                    lib = lib.Replace('\\', '/');

                    List<String> lines = new List<String>();
                    lines.Add(lib);

                    _entries.Add(MAKEFILE_LIB_PATH_KEY + i.ToString(), lines);
                }
            }
        }

        private void AddResources()
        {
            List<String> lines = new List<String>();

            String plist = XCODE_PLIST_FILENAME;

            lines.Add(plist);        

            // Only App targets also bundle the icon. Libraries carry just the plist.
            if (_target.ProjectType.Standard == ProjectType.StandardValues.App)
            {
                lines.Add(IOSVS_APP_ICON_FILENAME);
            }

            _entries.Add(MAKEFILE_RESOURCES_KEY, lines);       
        }

        /// <summary>
        /// Flags for C sources. With _expanded false, include paths are written as $(HEADERINCn)
        /// references, which require AddHeaderIncludePaths to have defined them. With _expanded
        /// true, the paths are written literally for the inline command.
        /// </summary>
        private void AddCFlags(bool _expanded=false)
        {
            List<String> lines = new List<String>();
            lines.Add("-std=gnu99");
            lines.Add("-Wno-modules-import-nested-redundant");
            lines.Add("-Wno-c++11-extensions");
            lines.Add("-Wno-conversion");
            lines.Add("-Wno-sign-conversion");
            lines.Add("-Wno-trigraphs");
            lines.Add("-Wno-missing-field-initializers");
            lines.Add("-Wno-missing-prototypes");
            lines.Add("-Wno-non-virtual-dtor");
            lines.Add("-Wno-overloaded-virtual");
            lines.Add("-Wno-exit-time-destructors");
            lines.Add("-Wno-missing-braces");
            lines.Add("-Wno-unused-label");
            lines.Add("-Wno-unused-parameter");
            lines.Add("-Wno-unknown-pragmas");
            lines.Add("-Wno-shadow");
            lines.Add("-Wno-four-char-constants");
            lines.Add("-Wno-newline-eof");
            lines.Add("-Wnon-modular-include-in-framework-module");
            lines.Add("-Werror=non-modular-include-in-framework-module");
            lines.Add("-Werror");
            lines.Add("-Werror=return-type");
            lines.Add("-Wunreachable-code");
            lines.Add("-Werror=deprecated-objc-isa-usage");
            lines.Add("-Werror=objc-root-class");
            lines.Add("-Wparentheses");
            lines.Add("-Wswitch");
            lines.Add("-Wunused-function");
            lines.Add("-Wunused-variable");
            lines.Add("-Wunused-value");
            lines.Add("-Wempty-body");
            lines.Add("-Wconditional-uninitialized");
            lines.Add("-Wconstant-conversion");
            lines.Add("-Wint-conversion");
            lines.Add("-Wbool-conversion");
            lines.Add("-Wenum-conversion");
            lines.Add("-Wshorten-64-to-32");
            lines.Add("-Wdeprecated-declarations");
            lines.Add("-Winvalid-offsetof");
            lines.Add("-fmodules");
            lines.Add("-fmodules-prune-interval=86400");
            lines.Add("-fmodules-prune-after=345600");
            lines.Add("-fpascal-strings");
            lines.Add("-fmessage-length=0");
            lines.Add("-fdiagnostics-show-note-include-stack");
            lines.Add("-fmacro-backtrace-limit=0");
            lines.Add("-fstrict-aliasing");
            lines.Add("-fshort-wchar");
            lines.Add("-fno-common");

            // Lib projects also get _LIB defined, ahead of the project's own definitions.
            if (_target.ProjectType.Standard == ProjectType.StandardValues.Lib)
            {
                lines.Add("-D_LIB");
            }

            #region Preprocessors

            // Each definition becomes a -D flag, copied as written. "DEBUG=1" becomes "-DDEBUG=1".
            if (_target.Settings.Compiler.PreprocessorDefinitions.Any())
            {
                foreach (String pDef in _target.Settings.Compiler.PreprocessorDefinitions)
                {
                    lines.Add("-D" + pDef);
                }
            }

            // This counter must follow the same order as AddHeaderIncludePaths, general paths
            // first and then additional directories, so each -I reference matches the variable
            // holding that path.
            Int32 headIncIndex = 0;

            if (_target.Settings.General.IncludePath.Any())
            {
                for (Int32 i = 0; i < _target.Settings.General.IncludePath.Count(); i++)
                {
                    String include = _target.Settings.General.IncludePath[i];                    
                    // The path itself is used only in the expanded form. The makefile form refers
                    // to the variable by index.
                    if (!_expanded)
                    {
                        lines.Add("-I$(" + MAKEFILE_HEADER_PATH_KEY + headIncIndex.ToString() + ")");
                    }
                    else
                    {
                        lines.Add("-I" + include);
                    }
                    headIncIndex++;
                }
            }

            // Continues the index from the general include paths.
            if (_target.Settings.Compiler.AdditionalIncludeDirectories.Any())
            {
                for (Int32 i = 0; i < _target.Settings.Compiler.AdditionalIncludeDirectories.Count(); i++)
                {
                    String include = _target.Settings.Compiler.AdditionalIncludeDirectories[i];                    
                    if (!_expanded)
                    {
                        lines.Add("-I$(" + MAKEFILE_HEADER_PATH_KEY + headIncIndex.ToString() + ")");
                    }
                    else
                    {
                        lines.Add("-I" + include);
                    }
                    headIncIndex++;
                }
            }
            #endregion
            

            _entries.Add(MAKEFILE_CFLAGS_KEY, lines);
        }

        /// <summary>
        /// Same construction as AddCFlags, with a C++11 GNU dialect and libc++ replacing the C
        /// dialect. The result is stored under CPPFLAGS.
        /// </summary>
        private void AddCPPFlags(bool _expanded=false)
        {
            List<String> lines = new List<String>();

            lines.Add("-std=gnu++11");
            lines.Add("-stdlib=libc++");
            lines.Add("-Wno-modules-import-nested-redundant");
            lines.Add("-Wno-c++11-extensions");
            lines.Add("-Wno-conversion");
            lines.Add("-Wno-sign-conversion");
            lines.Add("-Wno-trigraphs");
            lines.Add("-Wno-missing-field-initializers");
            lines.Add("-Wno-missing-prototypes");
            lines.Add("-Wno-non-virtual-dtor");
            lines.Add("-Wno-overloaded-virtual");
            lines.Add("-Wno-exit-time-destructors");
            lines.Add("-Wno-missing-braces");
            lines.Add("-Wno-unused-label");
            lines.Add("-Wno-unused-parameter");
            lines.Add("-Wno-unknown-pragmas");
            lines.Add("-Wno-shadow");
            lines.Add("-Wno-four-char-constants");
            lines.Add("-Wno-newline-eof");
            lines.Add("-Wnon-modular-include-in-framework-module");
            lines.Add("-Werror=non-modular-include-in-framework-module");
            lines.Add("-Werror");
            lines.Add("-Werror=return-type");
            lines.Add("-Wunreachable-code");
            lines.Add("-Werror=deprecated-objc-isa-usage");
            lines.Add("-Werror=objc-root-class");
            lines.Add("-Wparentheses");
            lines.Add("-Wswitch");
            lines.Add("-Wunused-function");
            lines.Add("-Wunused-variable");
            lines.Add("-Wunused-value");
            lines.Add("-Wempty-body");
            lines.Add("-Wconditional-uninitialized");
            lines.Add("-Wconstant-conversion");
            lines.Add("-Wint-conversion");
            lines.Add("-Wbool-conversion");
            lines.Add("-Wenum-conversion");
            lines.Add("-Wshorten-64-to-32");
            lines.Add("-Wdeprecated-declarations");
            lines.Add("-Winvalid-offsetof");
            lines.Add("-fmodules");
            lines.Add("-fmodules-prune-interval=86400");
            lines.Add("-fmodules-prune-after=345600");
            lines.Add("-fpascal-strings");
            lines.Add("-fmessage-length=0");
            lines.Add("-fdiagnostics-show-note-include-stack");
            lines.Add("-fmacro-backtrace-limit=0");
            lines.Add("-fstrict-aliasing");
            lines.Add("-fshort-wchar");
            lines.Add("-fno-common");

            if (_target.ProjectType.Standard == ProjectType.StandardValues.Lib)
            {
                lines.Add("-D_LIB");
            }

            #region Preprocessors

            if (_target.Settings.Compiler.PreprocessorDefinitions.Any())
            {
                foreach (String pDef in _target.Settings.Compiler.PreprocessorDefinitions)
                {
                    lines.Add("-D" + pDef);
                }
            }

            Int32 headIncIndex = 0;

            if (_target.Settings.General.IncludePath.Any())
            {
                for (Int32 i = 0; i < _target.Settings.General.IncludePath.Count(); i++)
                {
                    String include = _target.Settings.General.IncludePath[i];
                    if (!_expanded)
                    {
                        lines.Add("-I$(" + MAKEFILE_HEADER_PATH_KEY + headIncIndex.ToString() + ")");
                    }
                    else
                    {
                        lines.Add("-I" + include);
                    }
                    headIncIndex++;
                }
            }

            if (_target.Settings.Compiler.AdditionalIncludeDirectories.Any())
            {
                for (Int32 i = 0; i < _target.Settings.Compiler.AdditionalIncludeDirectories.Count(); i++)
                {
                    String include = _target.Settings.Compiler.AdditionalIncludeDirectories[i];
                    if (!_expanded)
                    {
                        lines.Add("-I$(" + MAKEFILE_HEADER_PATH_KEY + headIncIndex.ToString() + ")");
                    }
                    else
                    {
                        lines.Add("-I" + include);
                    }
                    headIncIndex++;
                }
            }
            #endregion

            _entries.Add(MAKEFILE_CPPFLAGS_KEY, lines);
        }

        /// <summary>
        /// Builds the same list as AddCPPFlags, stored under CXXFLAGS. Both are passed to the
        /// script separately.
        /// </summary>
        private void AddCXXFlags(bool _expanded=false)
        {
            List<String> lines = new List<String>();

            lines.Add("-std=gnu++11"); 
            lines.Add("-stdlib=libc++"); 
            lines.Add("-Wno-modules-import-nested-redundant"); 
            lines.Add("-Wno-c++11-extensions"); 
            lines.Add("-Wno-conversion"); 
            lines.Add("-Wno-sign-conversion"); 
            lines.Add("-Wno-trigraphs"); 
            lines.Add("-Wno-missing-field-initializers"); 
            lines.Add("-Wno-missing-prototypes"); 
            lines.Add("-Wno-non-virtual-dtor"); 
            lines.Add("-Wno-overloaded-virtual"); 
            lines.Add("-Wno-exit-time-destructors"); 
            lines.Add("-Wno-missing-braces"); 
            lines.Add("-Wno-unused-label"); 
            lines.Add("-Wno-unused-parameter"); 
            lines.Add("-Wno-unknown-pragmas"); 
            lines.Add("-Wno-shadow"); 
            lines.Add("-Wno-four-char-constants"); 
            lines.Add("-Wno-newline-eof"); 
            lines.Add("-Wnon-modular-include-in-framework-module"); 
            lines.Add("-Werror=non-modular-include-in-framework-module"); 
            lines.Add("-Werror"); 
            lines.Add("-Werror=return-type"); 
            lines.Add("-Wunreachable-code"); 
            lines.Add("-Werror=deprecated-objc-isa-usage"); 
            lines.Add("-Werror=objc-root-class"); 
            lines.Add("-Wparentheses"); 
            lines.Add("-Wswitch"); 
            lines.Add("-Wunused-function"); 
            lines.Add("-Wunused-variable"); 
            lines.Add("-Wunused-value"); 
            lines.Add("-Wempty-body"); 
            lines.Add("-Wconditional-uninitialized"); 
            lines.Add("-Wconstant-conversion"); 
            lines.Add("-Wint-conversion"); 
            lines.Add("-Wbool-conversion"); 
            lines.Add("-Wenum-conversion"); 
            lines.Add("-Wshorten-64-to-32"); 
            lines.Add("-Wdeprecated-declarations"); 
            lines.Add("-Winvalid-offsetof"); 
            lines.Add("-fmodules"); 
            lines.Add("-fmodules-prune-interval=86400"); 
            lines.Add("-fmodules-prune-after=345600"); 
            lines.Add("-fpascal-strings"); 
            lines.Add("-fmessage-length=0"); 
            lines.Add("-fdiagnostics-show-note-include-stack"); 
            lines.Add("-fmacro-backtrace-limit=0"); 
            lines.Add("-fstrict-aliasing"); 
            lines.Add("-fshort-wchar"); 
            lines.Add("-fno-common");

            if (_target.ProjectType.Standard == ProjectType.StandardValues.Lib)
            {
                lines.Add("-D_LIB");
            }

            #region Preprocessors

            if (_target.Settings.Compiler.PreprocessorDefinitions.Any())
            {
                foreach (String pDef in _target.Settings.Compiler.PreprocessorDefinitions)
                {
                    lines.Add("-D" + pDef);
                }
            }

            Int32 headIncIndex = 0;

            if (_target.Settings.General.IncludePath.Any())
            {
                for (Int32 i = 0; i < _target.Settings.General.IncludePath.Count(); i++)
                {
                    String include = _target.Settings.General.IncludePath[i];
                    if (!_expanded)
                    {
                        lines.Add("-I$(" + MAKEFILE_HEADER_PATH_KEY + headIncIndex.ToString() + ")");
                    }
                    else
                    {
                        lines.Add("-I" + include);
                    }
                    headIncIndex++;
                }
            }

            if (_target.Settings.Compiler.AdditionalIncludeDirectories.Any())
            {
                for (Int32 i = 0; i < _target.Settings.Compiler.AdditionalIncludeDirectories.Count(); i++)
                {
                    String include = _target.Settings.Compiler.AdditionalIncludeDirectories[i];
                    if (!_expanded)
                    {
                        lines.Add("-I$(" + MAKEFILE_HEADER_PATH_KEY + headIncIndex.ToString() + ")");
                    }
                    else
                    {
                        lines.Add("-I" + include);
                    }
                    headIncIndex++;
                }
            }
            #endregion

            _entries.Add(MAKEFILE_CXXFLAGS_KEY, lines);
        }

        /// <summary>
        /// Linker flags are built in a fixed order: dead stripping, then the extra flags from
        /// scratch, then library search paths, and finally, for App targets only, frameworks and
        /// the static libraries to link.
        /// </summary>
        private void AddLDFlags(bool _expanded=false)
        {
            List<String> lines = new List<String>();
            lines.Add("-dead_strip");

            #region Native Flags
            // Extra linker flags are used only when the scratch list has the key, and each one is
            // copied unchanged.
            if(_target.ScratchList.Contains(XCODE_IOS_ADDITIONAL_LINKER_FLAGS))
            {
                var entries = _target.ScratchList.Get(XCODE_IOS_ADDITIONAL_LINKER_FLAGS);
                foreach(String flag in entries)
                {
                    lines.Add(flag);
                }
            }
            #endregion

            #region Library Paths


            // These -L entries use the same index i as AddLibraryIncludePaths, so $(LIBINCi)
            // refers to the directory at position i.
            if (_target.Settings.Linker.AdditionalLibraryDirectories.Any())
            {
                for (Int32 i = 0; i < _target.Settings.Linker.AdditionalLibraryDirectories.Count(); i++)
                {
                    if (!_expanded)
                    {
                        lines.Add("-L$(" + MAKEFILE_LIB_PATH_KEY + i.ToString() + ")");
                    }
                    else
                    {
                        // The expanded form writes the directory exactly as stored.
                        lines.Add("-L" + _target.Settings.Linker.AdditionalLibraryDirectories [i]);
                    }
                }
            }
            #endregion

            #region Native Libraries
            // Libraries link nothing here. An App links the listed system frameworks and the
            // static archives built from each entry in Linker.Libraries.
            if (_target.ProjectType.Standard == ProjectType.StandardValues.App)
            {
                lines.Add("-framework QuartzCore");
                lines.Add("-framework Foundation");
                lines.Add("-framework UIKit");
                lines.Add("-framework OpenGLES");
                lines.Add("-framework CoreMotion");

                foreach (String exportedLib in _target.Settings.Linker.Libraries)
                {
                    // Splits on both slash kinds and keeps the last segment, so "libs\core" and
                    // "libs/core" both give "core".
                    String join = exportedLib.Split('\\', '/').Last();

                    //Skip the psc libraries
                    if (!join.ToLower().Contains("_psc"))
                    {
                        // Builds the archive path by plain concatenation, so _libExportDirectory
                        // must end with a separator. For example, "core" with 2017 and unity set
                        // gives _libExportDirectory + "core_2017_unity.a". Entries whose last
                        // segment contains "_psc" in any case are left out.
                        String combined = _libExportDirectory + join + "_" + _visualStudioVersionString + ((_unity) ? "_unity" : String.Empty) + ".a";
                        lines.Add(combined);
                    }                    
                }
            }
            #endregion

            _entries.Add(MAKEFILE_LDFLAGS_KEY, lines);
        }

        /// <summary>
        /// One PCH value is stored per force-include. A path that can be found on disk through a
        /// fallback is rewritten as a "../../"-prefixed relative path. Otherwise the original
        /// string is kept.
        /// </summary>
        private void AddPCH()
        {
            List<String> lines = new List<String>();            
            foreach (String item in _target.Settings.Compiler.ForceIncludes)
            {                
                String pch = item;
                // Turns "$(NAME)" macros into "%NAME%" so Environment.ExpandEnvironmentVariables
                // can fill them in. "$(FOO)/pch.h" becomes "%FOO%/pch.h". Variables that are not
                // set are left unexpanded.
                pch = pch.Replace("$(", "%");
                pch = pch.Replace(")", "%");

                // Path.GetFullPath resolves a relative result against the current directory.
                String fulldir = Path.GetFullPath(Environment.ExpandEnvironmentVariables(pch)).Replace('\\', '/');

                bool relative = false;
                // A header found at its expanded location keeps its original string, macros
                // included.
                if (!File.Exists(fulldir))
                {                  
                    // The first fallback joins the macro-converted path onto _rootDirectory.
                    String newPath = (_rootDirectory + @"\" + pch);
                    if (File.Exists(newPath))
                    {
                        // The found file's path is made relative with FileUtils.GetRelativePath
                        // and the current directory. The "../../" prefix and the forward slashes
                        // are then applied to that result.
                        String relativePath = FileUtils.GetRelativePath(newPath, Directory.GetCurrentDirectory());                        
                        pch = IOSVS_PROJECT_DIRECTORY_RELATIVE_PATH_MODIFIER + relativePath;
                        pch = pch.Replace('\\', '/');
                        relative = true;
                    }
                    else if (pch.StartsWith(@"../"))
                    {
                        // The second fallback applies only to paths starting with "../". It tries
                        // one more directory level up, resolved against the current directory.
                        String fullModifiedDir = Path.GetFullPath(Environment.ExpandEnvironmentVariables(@"../" + pch));
                        if (File.Exists(fullModifiedDir))
                        {
                            String relativePath = FileUtils.GetRelativePath(fullModifiedDir, Directory.GetCurrentDirectory());                            
                            pch = IOSVS_PROJECT_DIRECTORY_RELATIVE_PATH_MODIFIER + relativePath;
                            pch = pch.Replace('\\', '/');
                            relative = true;
                        }
                    }

                    // If neither fallback found a file, the unmodified original item is kept.
                    if (relative)
                    {
                        lines.Add(pch);
                    }
                    else
                    {
                        lines.Add(item);
                    }
                    
                }
                else
                {
                    // Found directly: the entry keeps the string as written in the settings.
                    lines.Add(item);
                }
            }

            _entries.Add(MAKEFILE_PCH_KEY, lines);
        }

        /// <summary>
        /// If the project is neither Lib nor App, the list stays empty, so the makefile gets "TYPE
        /// =" and the expanded command gets -type "".
        /// </summary>
        private void AddType()
        {
            List<String> lines = new List<String>();
         
            // Lib maps to "lib" and App maps to "crt".
            if (_target.ProjectType.Standard == ProjectType.StandardValues.Lib)
            {
                lines.Add(TYPE_LIB);
            }
            else if (_target.ProjectType.Standard == ProjectType.StandardValues.App)
            {
                lines.Add(TYPE_APP);
            }

            _entries.Add(MAKEFILE_TYPE_KEY, lines);
        }

        /// <summary>
        /// Writes one assignment per dictionary entry, with values separated by single spaces.
        /// {"CPUSETS": ["armv7","arm64"]} becomes "CPUSETS = armv7 arm64". An empty list gives
        /// "CPUSETS =".
        /// </summary>
        private void WriteAll()
        {
            foreach (KeyValuePair<String, List<String>> entry in _entries)
            {
                // The key and " =" are written even when the list is empty, so every variable the
                // build line refers to is defined.
                String line = entry.Key + " =";
                foreach (String value in entry.Value)
                {
                    line += " ";
                    line += value;
                }

                WriteLine(line);
            }
        }

        /// <summary>
        /// all is declared phony, so make runs its recipe every time, whether or not a file named
        /// all exists.
        /// </summary>
        private void WriteDefaultRule()
        {
            WriteLine(".PHONY: all");
            WriteLine("all:");
        }

        /// <summary>
        /// Builds the single recipe line for all:. The script receives $(KEY) references for each
        /// stored variable, plus $(IOSBUILDENV_PATH), $(RS_CODEBRANCH) and the identity variables,
        /// which this file never assigns.
        /// </summary>
        private void WriteBuildCmd()
        {
            String output = String.Empty;
            output += "@$(RS_CODEBRANCH)/projgen/ios_vs_build.cmd . ";

            String name = _projectName + "_" + _visualStudioVersionString + ((_unity) ? "_unity" : String.Empty);
            output += "-name " + name;
            output += " ";

            output += "-config " + _target.Config;
            output += " ";

            // The quotes keep a multi-value variable such as "armv7 arm64" together as one script
            // argument.
            output += "-archs \"$(" + MAKEFILE_CPUSETS_KEY + ")\"";
            output += " ";

            output += "-sdk \"$(IOSBUILDENV_PATH)/SDK\"";
            output += " ";

            output += "-toolchain \"$(IOSBUILDENV_PATH)/Toolchain\"";
            output += " ";

            output += "-miniosver \"$(" + MAKEFILE_MIN_VERSION_KEY + ")\"";
            output += " ";

            output += "-cflags \"$(" + MAKEFILE_CFLAGS_KEY + ")\"";
            output += " ";

            output += "-cppflags \"$(" + MAKEFILE_CPPFLAGS_KEY + ")\"";
            output += " ";

            output += "-cxxflags \"$(" + MAKEFILE_CXXFLAGS_KEY + ")\"";
            output += " ";

            output += "-pch \"$(" + MAKEFILE_PCH_KEY + ")\"";
            output += " ";

            output += "-ldflags \"$(" + MAKEFILE_LDFLAGS_KEY + ")\"";
            output += " ";

            output += "-type \"$(" + MAKEFILE_TYPE_KEY + ")\"";
            output += " ";

            output += "-res \"$(" + MAKEFILE_RESOURCES_KEY + ")\"";
            output += " ";

            output += "-deploy \"$(" + MAKEFILE_DEPLOY_KEY + ")\"";
            output += " ";

            output += "-identity \"$(CERTIFICATES):$(PRIVATE_KEY):$(PASSPHRASE)\"";
            output += " ";

            output += "-provision \"$(PROVISION)\"";
            output += " ";

            // In this makefile form, only App targets receive an output directory.
            if (_target.ProjectType.Standard == ProjectType.StandardValues.App)
            {
                output += "-outputDirectory \"";
                output += _libExportDirectory;
                output += "\"";
                output += " ";
            }

            // -rebuild is always passed from the makefile.
            output += "-rebuild";
            output += " ";

            if (_target.ProjectType.Standard == ProjectType.StandardValues.App)
            {
                output += "-ipa";
                output += " ";
            }

            // The PushTableture(1)/PopTableture pair surrounds only this write, so only the recipe
            // line gets that setting.
            PushTableture(1);
            WriteLine(output);
            PopTableture();
        }

        /// <summary>
        /// Produces the command inline instead of through make variables. It fills _entries with
        /// the expanded flag forms, reads each list back through AddEntryValues, and then empties
        /// the dictionary. Like Export, it requires _entries to be empty on entry, because the Add
        /// calls would otherwise throw on duplicate keys.
        /// </summary>
        private String GetExpandedBuildCmd()
        {
            // The HEADERINC and LIBINC entries are added but never read in this method, since the
            // expanded flags already contain the literal paths. They are still cleared with the
            // rest at the end.
            AddHeaderIncludePaths();
            AddLibraryIncludePaths();
            AddDeploy();
            AddIOSVersion();
            AddCPUSets();
            AddResources();
            AddCFlags(true);
            AddCPPFlags(true);
            AddCXXFlags(true);
            AddLDFlags(true);
            AddPCH();
            AddType();

            String output = string.Empty;
            output += "@$(RS_CODEBRANCH)/projgen/ios_vs_build.cmd . ";

            String name = _projectName + "_" + _visualStudioVersionString + ((_unity) ? "_unity" : String.Empty);
            output += "-name " + name;
           
            output += " ";
            output += "-config " + _target.Config;
            output += " ";

            // Each list is joined with spaces and wrapped in quotes. CPUSETS gives -archs "armv7
            // arm64".
            output += "-archs \"";
            output += AddEntryValues(MAKEFILE_CPUSETS_KEY);
            output += "\"";
            output += " ";

            output += "-sdk \"$(IOSBUILDENV_PATH)/SDK\"";
            output += " ";
            output += "-toolchain \"$(IOSBUILDENV_PATH)/Toolchain\"";
            output += " ";

            output += "-miniosver \"";
            output += AddEntryValues(MAKEFILE_MIN_VERSION_KEY);
            output += "\"";           
            output += " ";

            output += "-cflags \"";
            output += AddEntryValues(MAKEFILE_CFLAGS_KEY);
            output += "\"";
            output += " ";


            output += "-cppflags \"";
            output += AddEntryValues(MAKEFILE_CPPFLAGS_KEY);
            output += "\"";
            output += " ";
            
            output += "-cxxflags \"";
            output += AddEntryValues(MAKEFILE_CXXFLAGS_KEY);
            output += "\"";
            output += " ";


            output += "-pch \"";
            output += AddEntryValues(MAKEFILE_PCH_KEY);
            output += "\"";
            output += " ";


            output += "-ldflags \"";
            output += AddEntryValues(MAKEFILE_LDFLAGS_KEY);
            output += "\"";
            output += " ";

            output += "-type \"";
            output += AddEntryValues(MAKEFILE_TYPE_KEY);
            output += "\"";
            output += " ";

            output += "-res \"";
            output += AddEntryValues(MAKEFILE_RESOURCES_KEY);
            output += "\"";
            output += " ";

            output += "-deploy \"";
            output += AddEntryValues(MAKEFILE_DEPLOY_KEY);
            output += "\"";
            output += " ";

            output += "-identity \"$(CERTIFICATES):$(PRIVATE_KEY):$(PASSPHRASE)\"";
            output += " ";
            output += "-provision \"$(PROVISION)\"";
            output += " ";


            // In this form, App targets add -ipa, and only Lib targets receive -outputDirectory.
            // The string ends without a trailing space only in the Lib case.
            if (_target.ProjectType.Standard == ProjectType.StandardValues.App)
            {
                output += "-ipa";
                output += " ";
            }

            if(_target.ProjectType.Standard == ProjectType.StandardValues.Lib)
            {
                output += "-outputDirectory \"";
                output += _libExportDirectory;
                output += "\"";
            }

            //Clean up, don't need these entries anymore
            foreach (KeyValuePair<String, List<String>> entry in _entries)
            {
                // Each list is emptied before the dictionary. This leaves _entries empty, which
                // the Add calls in a later Export depend on.
                entry.Value.Clear();
            }

            _entries.Clear();

            return output;
        }

        /// <summary>
        /// Joins the stored values for one key with single spaces and no padding.
        /// ["-dead_strip","-framework UIKit"] gives "-dead_strip -framework UIKit", and an empty
        /// list gives "".
        /// </summary>
        private String AddEntryValues(String entryKey)
        {
            String output =string.Empty;
            // The key must already be in _entries, or the indexer throws KeyNotFoundException.
            // That is why every Add call runs before any lookup.
            for(Int32 i = 0; i < _entries[entryKey].Count(); i++)
            {
                if(i != 0)
                {
                    output += " ";
                }
                output += _entries[entryKey][i];
            }

            return output;
        }
    }
}
