/*
 * Generates an Xcode project bundle for one Apple platform from the generator's
 * platform-independent Project model; the subclass picks IOS or OSX through TargetPlatform. Export
 * first rewrites the project's paths and library names into Xcode form, then CreateXcodeProject
 * makes the output folders, asset catalogs, Info.plist files, the project.pbxproj document and the
 * shared schemes. The document is built in two passes over shared instance state: the Add* methods
 * compute object IDs into dictionaries and Group trees, then the Write* methods read the same
 * collections and print the sections, so each Write* relies on its matching Add* having run. IDs
 * are MD5 hashes of readable keys plus per-kind counters, and Reset zeroes the counters before and
 * after each export so the same input gives the same IDs. PreDetermineExportedFiles lists the same
 * output files without writing them and also creates the icon and launch image exporters that the
 * export later calls.
 */
using RSG.Base.Extensions;
using Project = ProjectGenerator.Independent.Project;
using Target = ProjectGenerator.Independent.Target;
using ProjectDirectory = ProjectGenerator.Independent.ProjectDirectory;
using ProjectType = ProjectGenerator.Independent.ProjectType;

using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace ProjectGenerator.Exporters
{
    /// <summary>
    /// Abstract base: a subclass supplies ExporterType and passes the platform to the constructor.
    /// The platform then decides the output folder name, which targets are exported and which
    /// target GetFirstTargetForPlatform returns for the many settings read from a single target.
    /// </summary>
    public abstract class AppleProjExporter : AppleBuildExporter
    {
        /// <summary>
        /// Platform subfolders of the output directory; GetPlatformDirectory picks one of them and
        /// every generated path, from plists to the .xcodeproj folder, is built underneath it.
        /// </summary>
        public static readonly string XCODEPROJ_IOS_DIRECTORY = "IOS";
        public static readonly string XCODEPROJ_OSX_DIRECTORY = "OSX";

        /// <summary>
        /// Asset catalog folder created under the platform folder for Exe projects; it holds the
        /// icon set and the launch image set below, and is rebuilt from scratch on each export.
        /// </summary>
        public static readonly string XCODEPROJ_IMAGES_ASSETS_DIRECTORY = "Images.xcassets";

        /// <summary>
        /// Each image set folder holds a Contents.json that XCodeAppIconSetExporter or
        /// XCodeLaunchImageExporter writes; the paths are assembled by the GetXCodeXCImages*
        /// helpers.
        /// </summary>
        public static readonly string XCODEPROJ_APPICONSET_DIRECTORY = "AppIcon.appiconset";
        public static readonly string XCODEPROJ_APPICONSET_CONTENTS_FILENAME = "Contents.json";

        public static readonly string XCODEPROJ_APPLAUNCHIMAGES_DIRECTORY = "LaunchImage.launchimage";
        public static readonly string XCODEPROJ_APPLAUNCHIMAGES_CONTENTS_FILENAME = "Contents.json";

        /// <summary>
        /// Shared scheme files go in &lt;project&gt;.xcodeproj/xcshareddata/xcschemes, named after
        /// the configuration and, when a variant has several Xcode targets, after the target as
        /// well.
        /// </summary>
        public static readonly string XCODEPROJ_SHAREDDATA_DIRECTORY = "xcshareddata";
        public static readonly string XCODEPROJ_XCSCHEMES_DIRECTORY = "xcschemes";
        public static readonly string XCODE_SCHEME_EXTENSION = ".xcscheme";

        /// <summary>
        /// The project document path is &lt;platform&gt;/&lt;project&gt;.xcodeproj/project.pbxproj,
        /// assembled by GetXCodeProjectOutputFilename from these three parts.
        /// </summary>
        public static readonly string XCODEPROJ_DIRECTORY_EXTENSION = ".xcodeproj";
        public static readonly string XCODEPROJ_PROJECT_FILENAME = "project";
        public static readonly string XCODEPROJ_PROJECT_EXTENSION = ".pbxproj";

        public static readonly string XCODE_PLIST_EXTENSION = ".plist";

        /// <summary>
        /// Compared without regard to case against the text after a resource file's last dot;
        /// matching resources are written with the plug-in wrapper type instead of the plain file
        /// type.
        /// </summary>
        public static readonly string XCODE_BUNDLE_EXTENSION = "bundle";

        /// <summary>
        /// Prefix for frameworks given by bare name; those references are written with sourceTree
        /// SDKROOT so the path is read inside the active SDK, and '.framework' is appended when
        /// written.
        /// </summary>
        public static readonly string FRAMEWORKS_SYSTEM_PATH = "System/Library/Frameworks/";

        /// <summary>
        /// Written as productType on each native target: the static library type for Lib and Util
        /// projects, the application type for Exe projects.
        /// </summary>
        public static readonly string XCODE_PRODUCTTYPE_STATICLIB = "com.apple.product-type.library.static";
        public static readonly string XCODE_PRODUCTTYPE_EXECUTABLE = "com.apple.product-type.application";

        /// <summary>
        /// Keys from here on are looked up in the first platform target's Scratch (one string) or
        /// ScratchList (string collection) settings. The two architecture keys turn an architecture
        /// on when their value is 'true' in any letter case.
        /// </summary>
        public static readonly string XCODE_IOS_ARCHITECTURE_32BIT_SUPPORT_KEY = "IOSSupport32Bit";

        public static readonly string XCODE_IOS_ARCHITECTURE_64BIT_SUPPORT_KEY = "IOSSupport64Bit";

        /// <summary>
        /// Written as LastUpgradeCheck in the project attributes when its value is non-empty.
        /// </summary>
        public static readonly string XCODE_IOS_LASTUPDATECHECK_KEY = "IOSXCodeVersion";

        /// <summary>
        /// When non-empty, written as DevelopmentTeam for every target ID in the project
        /// attributes.
        /// </summary>
        public static readonly string XCODE_IOS_DEVELOPMENT_TEAM = "IOSXCodeDevelopmentTeam";

        /// <summary>
        /// Resource keys: listed files are added one by one, listed folders are scanned recursively
        /// minus the three exclude lists, and folder references become single folder entries. The
        /// presence of folder references also makes AddAssetsTargetIfNeeded add the extra _assets
        /// target.
        /// </summary>
        public static readonly string XCODE_IOS_RESOURCE_FILES_KEY = "IOSResourceFiles";
        public static readonly string XCODE_IOS_RESOURCE_FOLDERS_KEY = "IOSResourceFolders";
        public static readonly string XCODE_IOS_RESOURCE_FOLDER_REFERENCES_KEY = "IOSResourceFolderReferences";
        public static readonly string XCODE_IOS_RESOURCE_EXCLUDE_FOLDERS_KEY = "IOSResourceExcludeFolders";
        public static readonly string XCODE_IOS_RESOURCE_EXCLUDE_EXTENSIONS_KEY = "IOSResourceExcludeExtensions";
        public static readonly string XCODE_IOS_RESOURCE_EXCLUDE_FILES_KEY = "IOSResourceExcludeFiles";

        /// <summary>
        /// Framework names, framework search paths and extra linker flags. A framework given with a
        /// path separator is referenced relative to the platform folder, otherwise it is taken from
        /// the SDK frameworks path.
        /// </summary>
        public static readonly string XCODE_IOS_ADDITIONAL_FRAMEWORKS_KEY = "IOSAdditionalFrameworks";
        public static readonly string XCODE_IOS_ADDITIONAL_FRAMEWORK_SEARCH_PATHS_KEY = "IOSAdditionalFrameworkSearchPaths";
        public static readonly string XCODE_IOS_ADDITIONAL_LINKER_FLAGS = "IOSAdditionalLinkerFlags";

        /// <summary>
        /// An empty value or 'no' in any case writes ENABLE_BITCODE = NO into each target
        /// configuration; any other value leaves the setting out.
        /// </summary>
        public static readonly string XCODE_IOS_ENABLE_BIT_CODE = "IOSEnableBitCode";

        /// <summary>
        /// Values copied into XCodePListExporter.PListConfig when a target's Info.plist is first
        /// generated; the URL schemes key is a ScratchList entry and read only when present, the
        /// rest are single strings.
        /// </summary>
        public static readonly string XCODE_IOS_PLIST_CONFIG_CFBUNDLEDEVELOPMENTREGION_KEY = "IOSPList_CFBundleDevelopmentRegion";
        public static readonly string XCODE_IOS_PLIST_CONFIG_CFBUNDLEEXECUTABLE_KEY = "IOSPList_CFBundleExecutable";
        public static readonly string XCODE_IOS_PLIST_CONFIG_CFBUNDLEIDENTIFER_KEY = "IOSPList_CFBundleIdentifier";
        public static readonly string XCODE_IOS_PLIST_CONFIG_CFBUNDLEINFODICTIONARYVERSION_KEY = "IOSPList_CFBundleInfoDictionaryVersion";
        public static readonly string XCODE_IOS_PLIST_CONFIG_CFBUNDLEPACKAGETYPE_KEY = "IOSPList_CFBundlePackageType";
        public static readonly string XCODE_IOS_PLIST_CONFIG_CFBUNDLESHORTVERSIONSTRING_KEY = "IOSPList_CFBundleShortVersionString";
        public static readonly string XCODE_IOS_PLIST_CONFIG_CFBUNDLESIGNITURE_KEY = "IOSPList_CFBundleSignature";
        public static readonly string XCODE_IOS_PLIST_CONFIG_CFBUNDLEVERSION_KEY = "IOSPList_CFBundleVersion";
        public static readonly string XCODE_IOS_PLIST_CONFIG_CFBUNDLENAME_KEY = "IOSPList_CFBundleName";
        public static readonly string XCODE_IOS_PLIST_CONFIG_CFBUNDLETYPEROLE_KEY = "IOSPList_CFBundleTypeRole";
        public static readonly string XCODE_IOS_PLIST_CONFIG_CFBUNDLEURLNAME_KEY = "IOSPList_CFBundleURLName";
        public static readonly string XCODE_IOS_PLIST_CONFIG_CFBUNDLEURLSCHEMES_KEY = "IOSPList_CFBundleURLSchemes";

        /// <summary>
        /// Sentinel for unset identifiers and failed lookups. Reset puts the string IDs back to it,
        /// GetId returns it when nothing matches, and code tests for it, for example to skip the
        /// copy-files phase when no header build file was made.
        /// </summary>
        public static readonly string INVALID = "INVALID";

        /// <summary>
        /// Wraps a string map so per-target maps can be stored in another dictionary as one object;
        /// key and value mean different things per field, such as config name to ID in one place
        /// and ID to config name in another.
        /// </summary>
        private class idDictionaryContainer
        {
            public Dictionary<string, string> m_Ids = new Dictionary<string, string>();
        }

        /// <summary>
        /// List form of the pair collection, so the same key may appear more than once and
        /// insertion order is kept.
        /// </summary>
        private class idListContainer
        {
            public List<KeyValuePair<string, string>> m_Ids = new List<KeyValuePair<string, string>>();
        }

        /// <summary>
        /// Per-file record stored in Group trees. In the file reference trees fileReferenceID is
        /// the PBXFileReference ID and fileName the bare name; in the per-target build file trees
        /// fileReferenceID holds the PBXBuildFile ID and fileName the lower-cased full path used to
        /// find the reference again.
        /// </summary>
        private class FileDetails
        {
            /// <summary>
            /// Used while scanning, before any ID exists; real IDs are made only when
            /// AddFileReferenceSourceFile or AddFileReferenceResourceFile copies the scanned keys
            /// into a new tree.
            /// </summary>
            public FileDetails(string _fileRefID)
            {
                fileReferenceID = _fileRefID;
                fileName = string.Empty;
                lastKnownFileType = string.Empty;
                relativePathFinal = string.Empty;
            }

            /// <summary>
            /// Used by the build file trees, where the first argument is a build file ID and the
            /// second the lower-cased source path.
            /// </summary>
            public FileDetails(string _fileRefID, string _filename)
            {
                fileReferenceID = _fileRefID;
                fileName = _filename;
                lastKnownFileType = string.Empty;
                relativePathFinal = string.Empty;
            }

            /// <summary>
            /// Full form used once a file's type and relative path are known;
            /// WriteFileReferenceForFile and WriteFileReferencesResourceFiles print all four
            /// fields.
            /// </summary>
            public FileDetails(string _fileRefID, string _filename, string _fileType, string _relativePath)
            {
                fileReferenceID = _fileRefID;
                fileName = _filename;
                lastKnownFileType = _fileType;
                relativePathFinal = _relativePath;
            }

            public string fileReferenceID;
            public string fileName;
            public string lastKnownFileType;
            public string relativePathFinal;
        }

        /// <summary>
        /// Folder tree of files: Files is keyed by path (or by lower-cased bare name in build file
        /// trees) and Groups by sub folder name. The same shape is used for the source tree, the
        /// resource tree and each target's build file trees, which lets the writers walk them side
        /// by side.
        /// </summary>
        private class Group
        {
            ~Group()
            {
                Files.Clear();
                Groups.Clear();
            }

            public void Clear()
            {
                Groups.Clear();
                Files.Clear();
            }

            /// <summary>
            /// Returning true from the callback stops the whole walk; the two callbacks in this
            /// class always return false, so each file is visited.
            /// </summary>
            public delegate bool Callback(String _fileKey, String _fileValue, FileType[] _extensions);

            /// <summary>
            /// Depth-first walk of a sub tree: the group's own files first, then each sub group in
            /// dictionary order; the first true from the callback is passed straight back up and
            /// ends the walk.
            /// </summary>
            private bool EnumerateRecurssive(AppleProjExporter.Group.Callback _callback, AppleProjExporter.Group _group, FileType[] _extensions)
            {
                foreach (KeyValuePair<string, AppleProjExporter.FileDetails> fileKeyValue in _group.Files)
                {
                    if (_callback(fileKeyValue.Key, fileKeyValue.Value.fileReferenceID, _extensions) == true)
                    {
                        return true;
                    }
                }

                foreach (KeyValuePair<string, AppleProjExporter.Group> groupKeyValue in _group.Groups)
                {
                    if (EnumerateRecurssive(_callback, groupKeyValue.Value, _extensions) == true)
                    {
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// Same order as EnumerateRecurssive, starting at this group. WriteSourcesBuildPhase
            /// calls it twice with different type lists so .psc entries come ahead of the compiled
            /// sources.
            /// </summary>
            public bool Enumerate(AppleProjExporter.Group.Callback _callback, FileType[] _extensions)
            {
                // Enumerate all the files for this group
                foreach (KeyValuePair<String, AppleProjExporter.FileDetails> fileKeyValue in Files)
                {
                    if (_callback(fileKeyValue.Key, fileKeyValue.Value.fileReferenceID, _extensions) == true)
                    {
                        return true;
                    }
                }

                // Enummerate all the sub groups
                foreach (KeyValuePair<String, AppleProjExporter.Group> groupKeyValue in Groups)
                {
                    if (EnumerateRecurssive(_callback, groupKeyValue.Value, _extensions) == true)
                    {
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// Finds a file by key anywhere in the tree, comparing without regard to case so a
            /// lower-cased path from a build file tree still matches the original key. Returns the
            /// first match in depth-first order, or INVALID when nothing matches.
            /// </summary>
            public String GetId(String _filename)
            {
                foreach (KeyValuePair<string, AppleProjExporter.FileDetails> fileKeyValue in Files)
                {
                    int i = String.Compare(fileKeyValue.Key, _filename, StringComparison.OrdinalIgnoreCase);
                    if (i == 0)
                    {
                        return fileKeyValue.Value.fileReferenceID;
                    }
                }

                foreach (KeyValuePair<string, AppleProjExporter.Group> groupKeyValue in Groups)
                {
                    String id = GetIdRecurssive(_filename, groupKeyValue.Value);
                    if (id != AppleProjExporter.INVALID)
                    {
                        return id;
                    }
                }

                return AppleProjExporter.INVALID;
            }

            /// <summary>
            /// Recursive half of GetId; an INVALID result from a sub tree means the search goes on
            /// with the next sibling.
            /// </summary>
            private String GetIdRecurssive(String _filename, AppleProjExporter.Group _group)
            {
                foreach (KeyValuePair<string, AppleProjExporter.FileDetails> fileKeyValue in _group.Files)
                {
                    int i = String.Compare(fileKeyValue.Key, _filename, StringComparison.OrdinalIgnoreCase);
                    if (i == 0)
                    {
                        return fileKeyValue.Value.fileReferenceID;
                    }
                }

                foreach (KeyValuePair<string, AppleProjExporter.Group> groupKeyValue in _group.Groups)
                {
                    String id = GetIdRecurssive(_filename, groupKeyValue.Value);
                    if (id != AppleProjExporter.INVALID)
                    {
                        return id;
                    }
                }

                return AppleProjExporter.INVALID;
            }

            /// <summary>
            /// Both dictionaries throw on a repeated key, which is why the scanners check
            /// ContainsKey and log before adding.
            /// </summary>
            public Dictionary<string, AppleProjExporter.FileDetails> Files = new Dictionary<String, AppleProjExporter.FileDetails>();
            public Dictionary<string, AppleProjExporter.Group> Groups = new Dictionary<String, AppleProjExporter.Group>();
        }

        /// <summary>
        /// Framework reference: targetID is the PBXFileReference ID, path is written with
        /// '.framework' appended, and sourceTree is SDKROOT for bare names or SOURCE_ROOT for
        /// paths.
        /// </summary>
        private class FrameWorkDetails
        {
            public FrameWorkDetails(String _targetID, String _path, String _sourceTree)
            {
                targetID = _targetID;
                path = _path;
                sourceTree = _sourceTree;
            }

            public String targetID;
            public String path;
            public String sourceTree;
        }

        /// <summary>
        /// Takes a lower-cased path and its file reference ID and returns a new build file ID;
        /// AddBuildFileSourceFile and AddBuildFileResourceFile have this shape.
        /// </summary>
        public delegate string AddBuildFileCallback(String _fileKey, String _fileRef);

        /// <summary>
        /// Receives the build file ID, the build tree key and the file reference ID, in that order,
        /// and prints one PBXBuildFile line.
        /// </summary>
        public delegate void WriteBuildFileCallback(String _buildKey, String _fileKey, String fileRef);

        // Main entry Point:
        protected AppleProjExporter(RSG.Base.Logging.Universal.IUniversalLog log, string mangle, bool unity, Platform _platform)
            : base(log, mangle, unity, true, false)
        {
            // The platform stored here decides GetPlatformDirectory, IsTargetToBeExported and
            // which target GetFirstTargetForPlatform returns; anything other than IOS or OSX makes
            // GetPlatformDirectory return INVALID, which then becomes the folder name.
            TargetPlatform = _platform;
        }

        /// <summary>
        /// Read only in the warning logged when merging two clashing directories fails.
        /// </summary>
        public abstract Exporter ExporterType
        {
            get;
        }

        /// <summary>
        /// Rewrites each exported target's settings in place into the form the project writer
        /// expects. It mutates the shared Project, so it must run once per export: a second run
        /// would prefix include paths and library names again, turning 'libnet.a' into
        /// 'liblibnet.a.a'.
        /// </summary>
        private void ConvertProjectInfoToXCodeFormat()
        {
            // Convert from GCC to OS X
            {
                // First pass: split entries that pack several directories with ';'. Example:
                // 'a;b;;c' at index 0 becomes 'a', and 'b' and 'c' are appended to the end of the
                // list, the empty piece being dropped.
                foreach (Target buildVariant in Project.Targets.Where(t => this.IsTargetToBeExported(t)))
                {
                    if (buildVariant.Settings.Compiler.AdditionalIncludeDirectories.Count() > 0)
                    {
                        // The loop bound is refreshed after each append, so appended entries are
                        // also visited; they contain no ';' and pass through unchanged.
                        var additionalIncludeDirCount = buildVariant.Settings.Compiler.AdditionalIncludeDirectories.Count();
                        for (int additionalIncludeDirIndex = 0; additionalIncludeDirIndex < additionalIncludeDirCount; additionalIncludeDirIndex++)
                        {
                            String additionalIncludeDir = buildVariant.Settings.Compiler.AdditionalIncludeDirectories[additionalIncludeDirIndex];

                            //Fix for multi -I rows.
                            if (additionalIncludeDir.Contains(";"))
                            {
                                String[] sourceDirs = additionalIncludeDir.Split(';');
                                buildVariant.Settings.Compiler.AdditionalIncludeDirectories[additionalIncludeDirIndex] = sourceDirs[0];
                                for (int sourceDirIndex = 1; sourceDirIndex < sourceDirs.Count(); sourceDirIndex++)
                                {
                                    if (sourceDirs[sourceDirIndex].Length > 0)
                                    {
                                        buildVariant.Settings.Compiler.AdditionalIncludeDirectories.Add(sourceDirs[sourceDirIndex]);
                                        additionalIncludeDirCount = buildVariant.Settings.Compiler.AdditionalIncludeDirectories.Count();
                                    }
                                }
                            }
                        }
                    }
                }
                // Second pass, after all splitting is done, so every single directory gets the
                // path fix-ups below.
                foreach (Target buildVariant in Project.Targets.Where(t => this.IsTargetToBeExported(t)))
                {
                    if (buildVariant.Settings.General.IncludePath.Count() > 0)
                    {
                        for (int includePathIndex = 0; includePathIndex < buildVariant.Settings.General.IncludePath.Count(); includePathIndex++)
                        {
                            String includePath = buildVariant.Settings.General.IncludePath[includePathIndex];
                            //need to remove "\\", and use "/" instead
                            buildVariant.Settings.General.IncludePath[includePathIndex] = includePath.Replace('\\', '/');
                        }
                    }

                    if (buildVariant.Settings.Compiler.AdditionalIncludeDirectories.Count() > 0)
                    {
                        for (int includeDirIndex = 0; includeDirIndex < buildVariant.Settings.Compiler.AdditionalIncludeDirectories.Count(); includeDirIndex++)
                        {
                            String includeDir = buildVariant.Settings.Compiler.AdditionalIncludeDirectories[includeDirIndex];
                            // Example: '$(ProjectDir)..' becomes '$(PROJECT_DIR)/../../' and stays
                            // macro-based; 'src\inc' does not start with '$', so it becomes
                            // '../src/inc'. Each entry is read at index 0, so entries must be
                            // non-empty.
                            if (includeDir == @"$(ProjectDir)..")
                            {
                                includeDir = "$(PROJECT_DIR)/../../";
                            }

                            // If it doesn't start with a $(something), then add a ../ to the front of it, because it's within the projgen folder up a level.
                            if (includeDir[0] != '$')
                            {
                                includeDir = "../" + includeDir;
                            }

                            buildVariant.Settings.Compiler.AdditionalIncludeDirectories[includeDirIndex] = includeDir.Replace('\\', '/');
                        }
                    }

                    // Force Includes convert to OSX paths
                    {
                        // The count is taken once; this list is only rewritten, never grown.
                        int numForceIncludes = buildVariant.Settings.Compiler.ForceIncludes.Count();
                        for (int forceIncludeIndex = 0; forceIncludeIndex < numForceIncludes; forceIncludeIndex++)
                        {
                            String forceinclude = buildVariant.Settings.Compiler.ForceIncludes[forceIncludeIndex];
                            //need to remove "\\", and use "/" instead
                            buildVariant.Settings.Compiler.ForceIncludes[forceIncludeIndex] = forceinclude.Replace('\\', '/');
                        }
                    }

                    // Link Includes convert to OSX paths
                    {
                        int numLinkIncludes = buildVariant.Settings.Linker.AdditionalLibraryDirectories.Count();
                        for (int linkIncludeIndex = 0; linkIncludeIndex < numLinkIncludes; linkIncludeIndex++)
                        {
                            String linkInclude = buildVariant.Settings.Linker.AdditionalLibraryDirectories[linkIncludeIndex];
                            //need to remove "\\", and use "/" instead
                            buildVariant.Settings.Linker.AdditionalLibraryDirectories[linkIncludeIndex] = linkInclude.Replace('\\', '/');
                        }
                    }

                    // Rebuilds the library list: each entry may hold several names separated by
                    // ';', and each name becomes a static archive file name. Example: 'core;net'
                    // gives 'libcore.a' and 'libnet.a'. AddFileReferencesArchives later searches
                    // the library folders for these names.
                    List<String> newList = new List<string>();
                    foreach (String libraryString in buildVariant.Settings.Linker.AdditionalDependencies)
                    {
                        String[] libraries = libraryString.Split(';');
                        foreach (String library in libraries)
                        {
                            newList.Add("lib" + library + ".a");
                        }
                    }
                    buildVariant.Settings.Linker.AdditionalDependencies = newList;
                }
            }
        }

        /// <summary>
        /// Returns false only when no target exists for the platform or verification finds a listed
        /// output missing. An invalid project is skipped and counts as success, and a Dll project
        /// is skipped with a warning and also returns true.
        /// </summary>
        public bool Export(ICollection<ExportedFile> filenamesExported, bool verify = false)
        {
            bool bSuccess = true;

            if (IsProjectValid())
            {
                if (Project.RootDirectory == null)
                {
                    Log.Warning("Project does not have a root Directory!, fix the makefile.");
                }

                // The first target for the platform drives most single-target settings throughout
                // the export: plists, resources, frameworks, archives, build rules and project
                // attributes.
                Target targetForIOS = this.GetFirstTargetForPlatform(TargetPlatform);
                if (targetForIOS == null)
                {
                    Log.Error("XcodeExporter : No " + (TargetPlatform == Platform.IOS ? "IOS" : "OSX") + " targets found!?");
                    return false;
                }

                if (this.GetProjectType() == ProjectType.StandardValues.Dll)
                {
                    Log.Warning("XcodeExporter : No support for DLL projects! Are you using the right .build for this project?");
                    return true; //we don't actually support this, so don't fail the build on it.
                }
            
                bSuccess = this.ExportXcodeProject(filenamesExported, verify);
            }

            return bSuccess;
        }

        /// <summary>
        /// Fills o_filenames with each file an export would produce, without writing the project.
        /// It runs the same target preparation as the export, so it adds the default and _assets
        /// target names to the project, and it lazily creates the icon and launch image exporters.
        /// CreateXCodeAppIconSet and CreateXCodeLaunchImageSet call those exporters without
        /// creating them, so for Exe projects this method must run before Export.
        /// </summary>
        public void PreDetermineExportedFiles(ICollection<ExportedFile> o_filenames)
        {
            if (this.IsProjectValid() == false)
            {
                return;
            }

            Target bvIOS = this.GetFirstTargetForPlatform(TargetPlatform);
            if (bvIOS == null)
            {
                return;
            }

            if (this.GetProjectType() == ProjectType.StandardValues.Dll)
            {
                return;
            }

            // Pre determine generated unity files
            this.PreDetermineExportedUnityFiles(o_filenames);

            // Pre determine generated xCode project master file
            ExportedFile xcodeProjectDocument = new ExportedFile(this.GetXCodeProjectOutputFilename(Project));
            o_filenames.Add(xcodeProjectDocument);

            // Pre determine generated Info.plist file and generated scheme file(s)
            if (this.GetProjectType() == ProjectType.StandardValues.Exe)
            {
                o_filenames.Add(new ExportedFile(this.GetXCodeXCImagesAppIconContentsFilename()));
                // Created once and reused on later calls; the exporter stays bound to the first
                // platform target found at creation time.
                if (m_appIconSetExporter == null)
                {
                    m_appIconSetExporter = new XCodeAppIconSetExporter(
                        this.Log,
                        bvIOS,
                        this.TargetPlatform,
                        this.GetXCodeXCImagesAppIconSetDirectoryPath(),
                        this.GetXCodeXCImagesAppIconContentsFilename()
                    );
                }
                m_appIconSetExporter.PreDetermineExportedFiles(o_filenames);

                o_filenames.Add(new ExportedFile(this.GetXCodeXCImagesLaunchImagesContentsFilename()));
                if (m_appLaunchImageExporter == null)
                {
                    m_appLaunchImageExporter = new XCodeLaunchImageExporter(
                        this.Log,
                        bvIOS,
                        this.TargetPlatform,
                        this.GetXCodeXCImagesLaunchImagesDirectoryPath(),
                        this.GetXCodeXCImagesLaunchImagesContentsFilename()
                    );
                }
                m_appLaunchImageExporter.PreDetermineExportedFiles(o_filenames);
            }

            // Util projects get a generated placeholder source; this path matches the one
            // CreateXcodePSCLinkHelperFile writes.
            if (this.GetProjectType() == ProjectType.StandardValues.Util)
            {
                // We don't support utility projects so generate a dummy cpp file to fool compile.
                string act_path = System.IO.Path.Combine(GetPlatformDirectory(), "link_helper.cpp");
                ExportedFile currentFile = new ExportedFile(System.IO.Path.Combine(outputDirectory, act_path));
                o_filenames.Add(currentFile);
            }

            {
                // Pre determine generated Info.plist file and generated scheme file(s)
                this.AddDefaultTarget();
                // Adding targets here mutates the project, so the plist and scheme lists below
                // already include the default and _assets targets that the real export will use.
                if (this.GetProjectType() == ProjectType.StandardValues.Exe)
                {
                    this.AddAssetsTargetIfNeeded();
                }
                if (bvIOS != null)
                {
                    foreach (String targetName in bvIOS.XCodeSettings.Targets)
                    {
                        String plistFileName = this.GetXCodePListPath(targetName);
                        // Checked against the collection so a name already listed is not repeated.
                        if (o_filenames.Any(a => a.fileName == plistFileName) == false)
                        {
                            o_filenames.Add(new ExportedFile(plistFileName));
                        }
                    }
                }

                // Pre determine generated scheme file(s)
                if (this.GetProjectType() == ProjectType.StandardValues.Exe)
                {
                    foreach (ProjectGenerator.Independent.Target buildVariant in this.Project.Targets.Where(t => this.IsTargetToBeExported(t)))
                    {
                        foreach (string targetName in buildVariant.XCodeSettings.Targets)
                        {
                            // Scheme naming: with one target the file is '<Config>.xcscheme'; with
                            // several it is '<Config> <Target>.xcscheme'. Example: config Debug
                            // with targets Game and Game_assets gives 'Debug Game' and 'Debug
                            // Game_assets'. The plain 'Debug' file is listed only when it already
                            // exists, since CreateXCodeProjSchemes deletes it in that case.
                            String baseBuildVariant = buildVariant.Config;
                            if (buildVariant.XCodeSettings.Targets.Count > 1)
                            {
                                String originalSchemeFilename = this.GetXCodeSchemeFilename(baseBuildVariant);
                                if (System.IO.File.Exists(originalSchemeFilename) == true && o_filenames.Any(a => a.fileName == originalSchemeFilename) == false)
                                {
                                    o_filenames.Add(new ExportedFile(originalSchemeFilename));
                                }

                                baseBuildVariant += " " + targetName;
                            }

                            string schemeFileName = this.GetXCodeSchemeFilename(baseBuildVariant);
                            if (o_filenames.Any(a => a.fileName == schemeFileName) == false)
                            {
                                o_filenames.Add(new ExportedFile(schemeFileName));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Existence check only; the file contents are not inspected.
        /// </summary>
        public bool Verify(String filename)
        {
            if (File.Exists(filename) == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The settings conversion must finish before unity files are produced and before any build
        /// setting is written, since both read the converted paths.
        /// </summary>
        private bool ExportXcodeProject(ICollection<ExportedFile> filenamesExported, bool verify)
        {
            bool bSuccess = true;
            this.ConvertProjectInfoToXCodeFormat();

            // Unity files are made only when the exporter was created with unity on and the
            // project also enables it.
            if (Unity && Project.Unity.Enabled)
            {
                this.UnityTransform(filenamesExported);
            }

            if (this.CreateXcodeProject(Project, filenamesExported, verify) == false)
            {
                bSuccess = false;
            }

            return bSuccess;
        }

        /// <summary>
        /// Top-level sequence: Reset clears ID state, the target lists are completed, output
        /// folders are recreated, assets and plists are written, then the project document and
        /// finally the schemes. Schemes come last because they iterate the target IDs gathered
        /// while the document was built. With _verify, the result is false if any listed output
        /// file is missing; the closing Reset leaves no IDs behind for the next project.
        /// </summary>
        private Boolean CreateXcodeProject(Project _project, ICollection<ExportedFile> o_filenamesExported, bool _verify)
        {
            this.Reset();
            this.AddDefaultTarget();
            if (this.GetProjectType() == ProjectType.StandardValues.Exe)
            {
                this.AddAssetsTargetIfNeeded();
            }

            this.CreatePlatformDirectory();
            this.CreateXCodeProjDirectory();

            if (this.GetProjectType() == ProjectType.StandardValues.Exe)
            {
                this.CreateXCodeProjImagesXCAssets(o_filenamesExported);
            }
            else if (this.GetProjectType() == ProjectType.StandardValues.Util)
            {
                this.CreateXcodePSCLinkHelperFile(o_filenamesExported);
            }

            this.CreateXCodeProjTargetPLists(o_filenamesExported);

            this.CreateXCodeProjDoc(_project, o_filenamesExported);
            if (this.GetProjectType() == ProjectType.StandardValues.Exe)
            {
                this.CreateXCodeProjSchemes(o_filenamesExported);
            }

            bool allValid = true;

            if (_verify == true)
            {
                foreach (ExportedFile file in o_filenamesExported)
                {
                    allValid &= this.Verify(file.fileName);
                }
            }

            this.Reset();

            return allValid;
        }

        /// <summary>
        /// Ensures each exported target names at least the project itself as its Xcode target;
        /// targets that already list names are left alone, so the project name is not added to
        /// them.
        /// </summary>
        private void AddDefaultTarget()
        {
            // Make sure that all Native targets have at least on target in the list; for their default project target.
            foreach (Target buildVariant in this.Project.Targets)
            {
                if (IsTargetToBeExported(buildVariant) && buildVariant.XCodeSettings.Targets.Any() == false)
                {
                    buildVariant.XCodeSettings.Targets.Add(this.GetProjectName());
                }
            }
        }

        /// <summary>
        /// Only the first platform target's ScratchList is checked, but the
        /// '&lt;project&gt;_assets' name is added to every platform target, without duplicates. The
        /// name is kept in m_sTargetWithAssetsName so WriteResourcesBuildPhase lists the resource
        /// files only in that target's phase.
        /// </summary>
        private void AddAssetsTargetIfNeeded()
        {
            // Need to make sure that there is a second target which has asset files.
            var targetsForPlatform = this.Project.Targets.Where(t => (t.Platform == this.TargetPlatform));
            if (targetsForPlatform.Count() > 0 && targetsForPlatform.First().ScratchList.Contains(AppleProjExporter.XCODE_IOS_RESOURCE_FOLDER_REFERENCES_KEY) == true)
            {
                m_sTargetWithAssetsName = this.GetProjectName() + "_assets";

                foreach (Target targetForPlatform in targetsForPlatform)
                {
                    //ideally this assets target should only be added to the first target, considering the resource files aren't target specific
                    if (targetForPlatform.XCodeSettings.Targets.Contains(m_sTargetWithAssetsName) == false)
                    {
                        targetForPlatform.XCodeSettings.Targets.Add(m_sTargetWithAssetsName);
                    }
                }
            }
        }

        /// <summary>
        /// Recreates &lt;platform&gt;/Images.xcassets from scratch on each export; if the old
        /// folder cannot be deleted the exception is logged and no image sets are produced this
        /// time.
        /// </summary>
        private void CreateXCodeProjImagesXCAssets(ICollection<ExportedFile> o_filenamesExported)
        {
            if (this.GetProjectType() == ProjectType.StandardValues.Lib ||
                this.GetProjectType() == ProjectType.StandardValues.Util)
            {
                return;
            }

            // Joined with a backslash and then combined with the output folder; the icon and
            // launch image set folders sit inside this one.
            String act_path = GetPlatformDirectory() + "\\" + AppleProjExporter.XCODEPROJ_IMAGES_ASSETS_DIRECTORY;
            String combined_path = System.IO.Path.Combine(outputDirectory, act_path);

            try
            {
                if (System.IO.Directory.Exists(combined_path) == true)
                {
                    System.IO.Directory.Delete(combined_path, true);
                }
            }
            catch (System.Exception e)
            {
                Log.ToolException(e, "Unable to delete directory: {0}", combined_path);
                return;
            }

            System.IO.Directory.CreateDirectory(combined_path);

            this.CreateXCodeAppIconSet(combined_path, o_filenamesExported);
            this.CreateXCodeLaunchImageSet(combined_path, o_filenamesExported);
        }

        /// <summary>
        /// Writes a stub C++ file so a Util project always has at least one compilable source; an
        /// existing file is left as it is but still listed. The file is then grafted into the
        /// project's directory model under a platform folder, so the source scan in
        /// AddFileReferencesSourceFiles, which runs later, picks it up. Nothing is grafted when the
        /// root directory is not found.
        /// </summary>
        private void CreateXcodePSCLinkHelperFile(ICollection<ExportedFile> o_filenamesExported)
        {
            //only add link_helper if this is a util project
            if (this.GetProjectType() != ProjectType.StandardValues.Util)
            {
                return;
            }

            var assetFolderPath = System.IO.Path.Combine(outputDirectory, GetPlatformDirectory());
            var linkHelperFilename = System.IO.Path.Combine(assetFolderPath, "link_helper.cpp");

            ExportedFile file = new ExportedFile(linkHelperFilename);

            if (System.IO.File.Exists(linkHelperFilename) == false)
            {
                using (System.IO.StreamWriter fileStream = new System.IO.StreamWriter(linkHelperFilename, false))
                {
                    fileStream.WriteLine("// This is an auto-generated file from ProjGen thats meant to add at least a single build-able for for PSC projects.");
                    fileStream.WriteLine("// Otherwise when archiving those project, they will fail at the end, just a dummy variable is enough.");
                    fileStream.WriteLine("\r\n");
                    fileStream.WriteLine("void dummy_func() {");
                    fileStream.WriteLine("\t//Does nothing");
                    fileStream.WriteLine("}");
                    fileStream.WriteLine("\r\n");
                    fileStream.Close();
                }
            }

            o_filenamesExported.Add(file);

            ProjectGenerator.Independent.ProjectFile projectFile = new ProjectGenerator.Independent.ProjectFile(linkHelperFilename, "", null, null);
            ProjectDirectory platformDir = new ProjectDirectory(assetFolderPath);
            platformDir.Add(projectFile);

            String src_folder = this.GetSourceRootDirectory();
            ProjectDirectory projDir = this.GetProjectDirectoryByName(src_folder);
            if (projDir != null)
            {
                projDir.Add(platformDir);
            }
        }

        /// <summary>
        /// The icon set folder is deleted and recreated, then the image export is handed to the
        /// exporter made in PreDetermineExportedFiles, using the first platform target.
        /// </summary>
        private void CreateXCodeAppIconSet(String _xcassetsDirectoryPath, ICollection<ExportedFile> o_filenamesExported)
        {
            if (this.GetProjectType() == ProjectType.StandardValues.Lib ||
                this.GetProjectType() == ProjectType.StandardValues.Util)
            {
                return;
            }

            String appiconset_xcassets = this.GetXCodeXCImagesAppIconSetDirectoryPath();
            String appiconset_contents = this.GetXCodeXCImagesAppIconContentsFilename();

            if (System.IO.Directory.Exists(appiconset_xcassets) == true)
            {
                System.IO.Directory.Delete(appiconset_xcassets, true);
            }
            System.IO.Directory.CreateDirectory(appiconset_xcassets);

            m_appIconSetExporter.Export(Log, this.GetFirstTargetForPlatform(this.TargetPlatform), o_filenamesExported);
        }

        /// <summary>
        /// Same steps as the icon set, for the launch image set and its own exporter.
        /// </summary>
        private void CreateXCodeLaunchImageSet(String _xcassetsDirectoryPath, ICollection<ExportedFile> o_filenamesExported)
        {
            if (this.GetProjectType() == ProjectType.StandardValues.Lib ||
                this.GetProjectType() == ProjectType.StandardValues.Util)
            {
                return;
            }

            String launchimage_xcassets = this.GetXCodeXCImagesLaunchImagesDirectoryPath();
            String launchimage_contents = this.GetXCodeXCImagesLaunchImagesContentsFilename();

            if (System.IO.Directory.Exists(launchimage_xcassets) == true)
            {
                System.IO.Directory.Delete(launchimage_xcassets, true);
            }
            System.IO.Directory.CreateDirectory(launchimage_xcassets);

            m_appLaunchImageExporter.Export(Log, this.GetFirstTargetForPlatform(this.TargetPlatform), o_filenamesExported);
        }

        /// <summary>
        /// Created only when missing; unlike the .xcodeproj folder, existing content here such as
        /// plists and the link helper is kept.
        /// </summary>
        private void CreatePlatformDirectory()
        {
            String combined_path = System.IO.Path.Combine(outputDirectory, GetPlatformDirectory());

            if (System.IO.Directory.Exists(combined_path) == false)
            {
                System.IO.Directory.CreateDirectory(combined_path);
            }
        }

        /// <summary>
        /// Removes any existing .xcodeproj folder before recreating it, first clearing read-only
        /// flags on each file under it, since a recursive Directory.Delete fails on read-only
        /// files.
        /// </summary>
        private void CreateXCodeProjDirectory()
        {
            String act_path = GetPlatformDirectory() + "\\" + GetXCodeProjectDirectoryName();
            String combined_path = System.IO.Path.Combine(outputDirectory, act_path);

            if (System.IO.Directory.Exists(combined_path) == true)
            {
                foreach (var file in System.IO.Directory.EnumerateFiles(combined_path, "*.*", SearchOption.AllDirectories))
                {
                    FileAttributes fAttrib = File.GetAttributes(file);
                    if((fAttrib & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                    {
                        File.SetAttributes(file, fAttrib & ~FileAttributes.ReadOnly);
                    }
                }

                System.IO.Directory.Delete(combined_path, true);
            }

            System.IO.Directory.CreateDirectory(combined_path);
        }

        /// <summary>
        /// Called by CreateXCodeProjSchemes after CreateXCodeProjDirectory has already recreated
        /// the .xcodeproj folder.
        /// </summary>
        private void CreateXCodeProjSchemeDirectory()
        {
            String act_path = GetPlatformDirectory() + "\\" + GetXCodeProjectDirectoryName() + "\\" + AppleProjExporter.XCODEPROJ_SHAREDDATA_DIRECTORY + "\\" + AppleProjExporter.XCODEPROJ_XCSCHEMES_DIRECTORY;
            String combined_path = System.IO.Path.Combine(outputDirectory, act_path);
            if (System.IO.Directory.Exists(combined_path) == true)
            {
                System.IO.Directory.Delete(combined_path);
            }

            System.IO.Directory.CreateDirectory(combined_path);
        }

        /// <summary>
        /// Any platform other than IOS or OSX yields INVALID, which then becomes the folder name in
        /// every path built from it.
        /// </summary>
        private String GetPlatformDirectory()
        {
            if(TargetPlatform == Platform.IOS)
            {
                return AppleProjExporter.XCODEPROJ_IOS_DIRECTORY;
            }
            else if( TargetPlatform == Platform.OSX)
            {
                return AppleProjExporter.XCODEPROJ_OSX_DIRECTORY;
            }
            else
            {
                return AppleProjExporter.INVALID;
            }
        }

        private String GetXCodeProjectDirectoryName()
        {
            return GetProjectName() + AppleProjExporter.XCODEPROJ_DIRECTORY_EXTENSION;
        }

        /// <summary>
        /// Same location that CreateXCodeProjTargetPLists writes to:
        /// &lt;output&gt;/&lt;platform&gt;/&lt;target&gt;.plist.
        /// </summary>
        private String GetXCodePListPath(String _targetName)
        {
            String act_path = string.Format("{0}\\{1}{2}", GetPlatformDirectory(), _targetName, AppleProjExporter.XCODE_PLIST_EXTENSION);
            return System.IO.Path.Combine(outputDirectory, act_path);
        }

        private String GetXCodeXCImagesLaunchImagesDirectoryPath()
        {
            String act_path = string.Format("{0}\\{1}\\{2}", GetPlatformDirectory(), AppleProjExporter.XCODEPROJ_IMAGES_ASSETS_DIRECTORY, AppleProjExporter.XCODEPROJ_APPLAUNCHIMAGES_DIRECTORY);
            return System.IO.Path.Combine(outputDirectory, act_path);
        }

        private String GetXCodeXCImagesLaunchImagesContentsFilename()
        {
            String act_path = string.Format("{0}\\{1}\\{2}\\{3}", GetPlatformDirectory(), AppleProjExporter.XCODEPROJ_IMAGES_ASSETS_DIRECTORY, AppleProjExporter.XCODEPROJ_APPLAUNCHIMAGES_DIRECTORY, AppleProjExporter.XCODEPROJ_APPLAUNCHIMAGES_CONTENTS_FILENAME);
            return System.IO.Path.Combine(outputDirectory, act_path);
        }

        private String GetXCodeXCImagesAppIconSetDirectoryPath()
        {
            String act_path = string.Format("{0}\\{1}\\{2}", GetPlatformDirectory(), AppleProjExporter.XCODEPROJ_IMAGES_ASSETS_DIRECTORY, AppleProjExporter.XCODEPROJ_APPICONSET_DIRECTORY);
            return System.IO.Path.Combine(outputDirectory, act_path);
        }

        private String GetXCodeXCImagesAppIconContentsFilename()
        {
            String act_path = string.Format("{0}\\{1}\\{2}\\{3}", GetPlatformDirectory(), AppleProjExporter.XCODEPROJ_IMAGES_ASSETS_DIRECTORY, AppleProjExporter.XCODEPROJ_APPICONSET_DIRECTORY, AppleProjExporter.XCODEPROJ_APPICONSET_CONTENTS_FILENAME);
            return System.IO.Path.Combine(outputDirectory, act_path);
        }

        /// <summary>
        /// The project argument plays no part in the path; only the platform folder and the project
        /// name from GetProjectName do.
        /// </summary>
        private String GetXCodeProjectOutputFilename(Project project)
        {
            String act_path = string.Format("{0}\\{1}\\{2}{3}", GetPlatformDirectory(), this.GetXCodeProjectDirectoryName(), AppleProjExporter.XCODEPROJ_PROJECT_FILENAME, AppleProjExporter.XCODEPROJ_PROJECT_EXTENSION);
            return System.IO.Path.Combine(this.outputDirectory, act_path);
        }

        /// <summary>
        /// Example: for config 'Release' on IOS it returns
        /// &lt;output&gt;\IOS\&lt;project&gt;.xcodeproj\xcshareddata\xcschemes\Release.xcscheme.
        /// The output folder is joined with a plain backslash, not Path.Combine, and both scheme
        /// methods compare names built by this same method.
        /// </summary>
        private String GetXCodeSchemeFilename(String _config)
        {
            String act_path = string.Format("{0}\\{1}\\{2}\\{3}\\{4}{5}", GetPlatformDirectory(), GetXCodeProjectDirectoryName(), XCODEPROJ_SHAREDDATA_DIRECTORY, XCODEPROJ_XCSCHEMES_DIRECTORY, _config, XCODE_SCHEME_EXTENSION);
            return outputDirectory + "\\" + act_path;
        }

        /// <summary>
        /// One Info.plist per Xcode target name of the first platform target; the file name matches
        /// the INFOPLIST_FILE value written into that target's build configuration.
        /// </summary>
        private void CreateXCodeProjTargetPLists(ICollection<ExportedFile> o_filenamesExported)
        {
            Target bvIOS = this.GetFirstTargetForPlatform(TargetPlatform);
            if (bvIOS != null)
            {
                foreach (String targetName in bvIOS.XCodeSettings.Targets)
                {
                    String outputFilePath = GetPlatformDirectory() + "\\" + targetName + XCODE_PLIST_EXTENSION;

                    this.CreateXcodeProjTargetPList(outputFilePath, o_filenamesExported);
                }
            }
        }

        /// <summary>
        /// All plist values come from the first platform target's settings, whichever target file
        /// is being written. An existing plist is listed but not regenerated; only newly written
        /// files are recorded in m_generatedPlistFiles.
        /// </summary>
        private void CreateXcodeProjTargetPList(String _targetFileName, ICollection<ExportedFile> o_filenamesExported)
        {
            Target bvIOS = this.GetFirstTargetForPlatform(TargetPlatform);

            String preferenceConfigCFBundleDevelopmentRegion = bvIOS.Scratch.Get(AppleProjExporter.XCODE_IOS_PLIST_CONFIG_CFBUNDLEDEVELOPMENTREGION_KEY);
            String preferenceConfigCFBundleExecutableConfigKey = bvIOS.Scratch.Get(AppleProjExporter.XCODE_IOS_PLIST_CONFIG_CFBUNDLEEXECUTABLE_KEY);
            String preferenceConfigCFBundleIdentiferKey = bvIOS.Scratch.Get(AppleProjExporter.XCODE_IOS_PLIST_CONFIG_CFBUNDLEIDENTIFER_KEY);
            String preferenceConfigCFBundelInfoDictionaryVersionKey = bvIOS.Scratch.Get(AppleProjExporter.XCODE_IOS_PLIST_CONFIG_CFBUNDLEINFODICTIONARYVERSION_KEY);
            String preferenceConfigCFBundlePackageTypeKey = bvIOS.Scratch.Get(AppleProjExporter.XCODE_IOS_PLIST_CONFIG_CFBUNDLEPACKAGETYPE_KEY);
            String preferenceConfigCFBundleShortVersionStringKey = bvIOS.Scratch.Get(AppleProjExporter.XCODE_IOS_PLIST_CONFIG_CFBUNDLESHORTVERSIONSTRING_KEY);
            String preferenceConfigCFBundleSigniture = bvIOS.Scratch.Get(AppleProjExporter.XCODE_IOS_PLIST_CONFIG_CFBUNDLESIGNITURE_KEY);
            String preferenceConfigCFBundleVersionKey = bvIOS.Scratch.Get(AppleProjExporter.XCODE_IOS_PLIST_CONFIG_CFBUNDLEVERSION_KEY);
            String preferenceConfigCFBundleNameKey = bvIOS.Scratch.Get(AppleProjExporter.XCODE_IOS_PLIST_CONFIG_CFBUNDLENAME_KEY);

            String preferenceConfigCFBundleTypeRoleKey = bvIOS.Scratch.Get(AppleProjExporter.XCODE_IOS_PLIST_CONFIG_CFBUNDLETYPEROLE_KEY);
            String preferenceConfigCFBundleURLNameKey = bvIOS.Scratch.Get(AppleProjExporter.XCODE_IOS_PLIST_CONFIG_CFBUNDLEURLNAME_KEY);
            ICollection<String> preferenceConfigCFBundleURLSchemes = null;
            if (bvIOS.ScratchList.Contains(AppleProjExporter.XCODE_IOS_PLIST_CONFIG_CFBUNDLEURLSCHEMES_KEY))
            {
                preferenceConfigCFBundleURLSchemes = bvIOS.ScratchList.Get(AppleProjExporter.XCODE_IOS_PLIST_CONFIG_CFBUNDLEURLSCHEMES_KEY);
            }

            XCodePListExporter.PListConfig plistConfig = new XCodePListExporter.PListConfig(
                preferenceConfigCFBundleDevelopmentRegion,
                preferenceConfigCFBundleExecutableConfigKey,
                preferenceConfigCFBundleIdentiferKey,
                preferenceConfigCFBundelInfoDictionaryVersionKey,
                preferenceConfigCFBundlePackageTypeKey,
                preferenceConfigCFBundleShortVersionStringKey,
                preferenceConfigCFBundleSigniture,
                preferenceConfigCFBundleVersionKey,
                preferenceConfigCFBundleNameKey,
                preferenceConfigCFBundleTypeRoleKey,
                preferenceConfigCFBundleURLNameKey,
                preferenceConfigCFBundleURLSchemes);

            string fullFilename = System.IO.Path.Combine(outputDirectory, _targetFileName);
            if (System.IO.File.Exists(fullFilename))
            {
                // Don't generate or verify this plist as IOS descendents modify the contents of the file, causing it to be left modified in perforce workflows.
                o_filenamesExported.Add(new ExportedFile(fullFilename));
            }
            else
            {
                // The path is combined with the output folder again here, giving the same value as
                // fullFilename.
                XCodePListExporter.Export(bvIOS.XCodeSettings, this.GetProjectType(), TargetPlatform, System.IO.Path.Combine(outputDirectory, _targetFileName), plistConfig, o_filenamesExported, false);
                m_generatedPlistFiles.Add(_targetFileName);
            }
        }

        /// <summary>
        /// m_projectDocument is assigned inside the using, so each WriteLine made by
        /// AddUTFIdentifier and AddRootElement lands in this file. GenerateFileGlobals must run
        /// first: the main group ID takes the group counter's first value before AddObjects makes
        /// any other group ID.
        /// </summary>
        private void CreateXCodeProjDoc(Project _project, ICollection<ExportedFile> o_filenamesExported)
        {
            // Create stream to write project document to

            String act_path = this.GetXCodeProjectOutputFilename(_project);
            ExportedFile xcodeProjectDocument = new ExportedFile(act_path);

            using (System.IO.StreamWriter fileStream = m_projectDocument = new StreamWriter(act_path, false))
            {
                this.GenerateFileGlobals();

                this.AddUTFIdentifier();
                this.AddRootElement();
            }

            // add it to our list of generated files
            o_filenamesExported.Add(xcodeProjectDocument);
        }

        /// <summary>
        /// For each exported build variant and each entry of m_TargetIDs, one scheme is written.
        /// With several targets the plain per-config scheme from a single-target run is deleted and
        /// the target name is appended, matching the names listed in PreDetermineExportedFiles;
        /// productName is the target name plus '.app'.
        /// </summary>
        private void CreateXCodeProjSchemes(ICollection<ExportedFile> o_filenamesExported)
        {
            if (this.GetProjectType() == ProjectType.StandardValues.Lib ||
                this.GetProjectType() == ProjectType.StandardValues.Util)
            {
                return;
            }

            this.CreateXCodeProjSchemeDirectory();
            String xcodeProjectDirectoryName = GetXCodeProjectDirectoryName();
            foreach (Target buildVariant in this.Project.Targets)
            {
                if (IsTargetToBeExported(buildVariant))
                {
                    foreach (KeyValuePair<String, String> target in m_TargetIDs)
                    {
                        string targetName = target.Key;
                        string productName = targetName + ".app";
                        string active_target_id = target.Value;
                        string baseBuildVariant = buildVariant.Config;
                        if (m_TargetIDs.Count > 1)
                        {
                            String originalSchemeFilename = this.GetXCodeSchemeFilename(baseBuildVariant);
                            if (System.IO.File.Exists(originalSchemeFilename) == true)
                            {
                                System.IO.File.Delete(originalSchemeFilename);
                            }

                            baseBuildVariant += " " + targetName;
                        }

                        String fileName = this.GetXCodeSchemeFilename(baseBuildVariant);
                        XCodeSchemeExporter.SchemeInfo schemeInfo = new XCodeSchemeExporter.SchemeInfo(fileName, buildVariant.Config, productName, targetName, xcodeProjectDirectoryName, active_target_id);
                        XCodeSchemeExporter.Export(schemeInfo, o_filenamesExported);

                        m_generatedSchemeFiles.Add(fileName);
                    }
                }
            }
        }

        private void GenerateFileGlobals()
        {
            // This ID is written as the project's mainGroup by WriteProject and heads the main
            // group written by WriteGroupsMain.
            m_sProjectMainGroupIdentifier = this.GenerateGroupID("Main");
        }

        private void AddUTFIdentifier()
        {
            // Header line a pbxproj file begins with, marking its text encoding.
            WriteLine("// !$*UTF8*$!");
        }

        /// <summary>
        /// AddObjects computes all IDs before anything but the header is written, because sections
        /// reference IDs of sections printed later in the file. The rootObject line points at the
        /// project object ID made in AddProject.
        /// </summary>
        private void AddRootElement()
        {
            this.AddObjects();
            WriteLine("{");
            PushTableture(1);
            WriteLine("archiveVersion = 1;");
            WriteLine("classes = {");
            WriteLine("};");
            WriteLine("objectVersion = 46;");
            WriteLine("objects = {");
            WriteObjectsXcodeStyle();
            WriteLine("};");
            WriteLine("rootObject = " + m_sRootObjectIdentifier + ";");
            PopTableture();
            WriteLine("}");
        }

        /// <summary>
        /// Call order is fixed by data flow and by the ID counters. AddFileReferences fills
        /// m_projectFileReferences, which the proxy, dependency and reference proxy steps iterate;
        /// AddProject fills m_TargetIDs, which configurations and build phases iterate;
        /// AddBuildFiles sets the header build file ID that AddCopyFilesBuildPhase tests.
        /// Reordering also changes the counter values hashed into each ID.
        /// </summary>
        private void AddObjects()
        {
            this.AddFileReferences();
            this.AddContainerItemProxies();
            this.AddTargetDependencies();
            this.AddReferenceProxies();
            this.AddProject();
            this.AddGroups();
            this.AddBuildConfigurations();
            this.AddConfigurationLists();
            this.AddBuildFiles();
            if (this.GetProjectType() == ProjectType.StandardValues.Lib ||
                this.GetProjectType() == ProjectType.StandardValues.Util)
            {
                this.AddCopyFilesBuildPhase();
            }

            this.AddSourcesBuildPhase();
            this.AddResourcesBuildPhase();
            this.AddFrameworksBuildPhase();
            this.AddBuildRules();
        }

        /// <summary>
        /// One reference proxy per referenced project, standing for that project's static library.
        /// Example: key 'engine.xcodeproj' gives projName 'engine' and lib 'libengine.a'. Keys
        /// match m_projectFileReferences so the writers can look both up by the same key.
        /// </summary>
        private void AddReferenceProxies()
        {
            foreach (KeyValuePair<String, String> keyValue in m_projectFileReferences)
            {
                String projectFileReferenceKey = keyValue.Key;

                String[] splits = projectFileReferenceKey.Split('.');
                String projName = splits[0];

                String lib = "lib" + projName + ".a";

                String referenceProxyID = this.GenerateReferenceProxyID(lib);
                m_projectReferenceProxies.Add(projectFileReferenceKey, referenceProxyID);
            }
        }

        /// <summary>
        /// For each target, one PBXTargetDependency ID per type-1 container proxy, keyed by the
        /// same project file name so WriteTargetDependencies and WriteNativeTargets can pair each
        /// dependency with its proxy.
        /// </summary>
        private void AddTargetDependencies()
        {
            foreach (KeyValuePair<String, AppleProjExporter.idDictionaryContainer> targetKeyValue in m_containerItemProxyTargetDependencyIds)
            {
                AppleProjExporter.idDictionaryContainer targetDependancyContainer = new idDictionaryContainer();
                foreach (KeyValuePair<String, String> idKeyValue in targetKeyValue.Value.m_Ids)
                {
                    String projName = idKeyValue.Key.Split('.').First();
                    String targetDependancyID = this.GenerateTargetDependancyID(projName);
                    targetDependancyContainer.m_Ids.Add(idKeyValue.Key, targetDependancyID);
                }
                m_targetDependencyIds.Add(targetKeyValue.Key, targetDependancyContainer);
            }
        }

        /// <summary>
        /// Adds one proxy ID for a referenced project into o_container, hashed from the name before
        /// its first dot. Type 1 (target dependency) also checks now that the referenced project's
        /// native target ID can be read, logging an error when it cannot; the proxy is recorded
        /// either way, and WriteContainerItemProxies reads the ID again when writing.
        /// </summary>
        private void AddContainerItemProxy(String _name, int _type, ref AppleProjExporter.idDictionaryContainer o_container)
        {
            String projName = _name.Split('.').First();
            String containerItemProxyID = this.GenerateContainerItemProxyID(projName);
            if (_type == 1)
            {
                // Xcode may regenerate some of the IDs generated from the makefiles when the project is opened,
                // so the native target ID is parsed from the referenced .pbxproj file instead.
                String targetGuid = XCodeProjectParser.GetNativeTargetIDForProject(m_projectFilePaths[_name]);

                if (targetGuid == AppleProjExporter.INVALID)
                {
                    Log.Error("Apple Exporter : Couldn't Find Project {0} so not added to target dependencies", m_projectFilePaths[_name]);
                }
            }

            o_container.m_Ids.Add(_name, containerItemProxyID);
        }

        /// <summary>
        /// Two passes over the first platform target's Xcode targets: the first gives each target a
        /// type-2 proxy per referenced project, used by the library reference proxies; the second a
        /// type-1 proxy per project, used by target dependencies. Only the type-1 set is turned
        /// into target dependencies.
        /// </summary>
        private void AddContainerItemProxies()
        {
            Target bvIOS = this.GetFirstTargetForPlatform(TargetPlatform);
            if (bvIOS != null)
            {
                ProjectGenerator.Independent.XCodeSettings xcodeSettings = bvIOS.XCodeSettings;

                foreach (String targetName in xcodeSettings.Targets)
                {
                    AppleProjExporter.idDictionaryContainer containerItemProxyContainer = new idDictionaryContainer();

                    foreach (KeyValuePair<String, String> fileRefKeyValue in m_projectFileReferences)
                    {
                        int type = 2;
                        this.AddContainerItemProxy(fileRefKeyValue.Key, type, ref containerItemProxyContainer);
                    }

                    m_containerItemProxyIds.Add(targetName, containerItemProxyContainer);
                }

                foreach (String targetName in xcodeSettings.Targets)
                {
                    AppleProjExporter.idDictionaryContainer containerItemProxyTargetContainer = new idDictionaryContainer();

                    foreach (KeyValuePair<String, String> fileRefKeyValue in m_projectFileReferences)
                    {
                        int type = 1;
                        this.AddContainerItemProxy(fileRefKeyValue.Key, type, ref containerItemProxyTargetContainer);
                    }

                    m_containerItemProxyTargetDependencyIds.Add(targetName, containerItemProxyTargetContainer);
                }
            }
        }

        /// <summary>
        /// Project object, project configuration list and product group IDs come first, then the
        /// per-project product groups and the target IDs, each from its own counter.
        /// </summary>
        private void AddProject()
        {
            m_sRootObjectIdentifier = this.GenerateProjectID("ProjectObject");
            m_sProjectBuildConfigurationListIdentifier = this.GenerateBuildConfigurationListID("ProjectBuildConfiguration");
            m_sProjectProductRefGroupIdentifier = this.GenerateGeneralID();

            this.AddProjectReferences();
            this.AddProjectTargets();
        }

        /// <summary>
        /// Fills m_TargetIDs, whose order later decides the order of targets in every per-target
        /// section. The target named after the project takes its ID from the GUID file beside the
        /// project output when one exists, so that ID does not depend on generation order; other
        /// targets get counter-based IDs.
        /// </summary>
        private void AddProjectTargets()
        {
            Target buildVariantIOS = this.GetFirstTargetForPlatform(TargetPlatform);
            if (buildVariantIOS != null)
            {
                foreach (String targetName in buildVariantIOS.XCodeSettings.Targets)
                {
                    String active_target_id = AppleProjExporter.INVALID;

                    if (targetName == this.GetProjectName())
                    {
                        // Look for GUID
                        String guidFile = outputDirectory + "\\" + Project.Name + ExporterBase.GUID_FILETYPE;

                        String guid = GuidUtils.UNKNOWN_GUID;
                        if (System.IO.File.Exists(guidFile) == true)
                        {
                            guid = GuidUtils.ReadFile(guidFile);
                            active_target_id = ConvertGUIDTo96BitIdentifierAsHexString(guid);
                        }
                        else
                        {
                            active_target_id = this.GenerateProjectTargetID(targetName);
                        }
                    }
                    else
                    {
                        active_target_id = this.GenerateProjectTargetID(targetName);
                    }
                    m_TargetIDs.Add(targetName, active_target_id);
                }
            }
        }

        /// <summary>
        /// One product group ID per referenced project, keyed by the project file name;
        /// WriteProjectReferences and WriteGroupsProjectReferences look these up.
        /// </summary>
        private void AddProjectReferences()
        {
            // Generate the ProductGroup ID
            foreach (KeyValuePair<String, String> fileRefKeyValue in m_projectFileReferences)
            {
                String productGroupRefID = this.GenerateProductReferenceID(fileRefKeyValue.Key);
                m_productGroupReferenceIds.Add(fileRefKeyValue.Key, productGroupRefID);
            }
        }

        /// <summary>
        /// Section markers are written with no indent by pushing 0 and then popping back to the
        /// level in force before.
        /// </summary>
        private void WriteComment(String _line)
        {
            PushTableture(0);
            WriteLine(_line);
            PopTableture();
        }

        /// <summary>
        /// Default groups are made first, then the per-project entries, so the group counter gives
        /// the same IDs on every run with the same input.
        /// </summary>
        private void AddGroups()
        {
            this.AddGroupsDefault();
            this.AddGroupsProjectReferences();
        }

        private void AddGroupsDefault()
        {
            this.AddGroupSrc();
            this.AddGroupFrameworks();
            this.AddGroupResources();
            this.AddGroupProducts();
            if (this.GetProjectType() == ProjectType.StandardValues.Exe)
            {
                this.AddGroupAssets();
            }
        }

        /// <summary>
        /// Returns a fresh group ID for the name; the group's contents are written later by
        /// WriteGroup from the same tree.
        /// </summary>
        private String AddGroup(String _groupName, Dictionary<string, AppleProjExporter.FileDetails> _groupFiles, Dictionary<string, String> _groupChildren)
        {
            // Generate the Src ID
            String groupId = this.GenerateGroupID(_groupName);
            return groupId;
        }

        /// <summary>
        /// Builds IDs children first. Sub group names are the parent's name joined with '$', for
        /// example 'Src$Game$ui', and each is stored in m_srcGroupReferenceIds under that compound
        /// name. WriteGroupRecursive rebuilds the same names to find the IDs, so both must join
        /// names the same way.
        /// </summary>
        private String AddGroupRecursive(String _groupName, AppleProjExporter.Group _group)
        {
            Dictionary<string, String> subGroupIds = new Dictionary<String, String>();

            // Iterate over any sub groups
            foreach (KeyValuePair<String, AppleProjExporter.Group> subGroupKeyValue in _group.Groups)
            {
                String subGroupName = _groupName + "$" + subGroupKeyValue.Key;
                String subGroupId = this.AddGroupRecursive(subGroupName, subGroupKeyValue.Value);

                subGroupIds.Add(subGroupKeyValue.Key, subGroupId);
                m_srcGroupReferenceIds.Add(subGroupName, subGroupId);
            }

            // Generate this group as well
            String groupId = this.AddGroup(_groupName, _group.Files, subGroupIds);
            subGroupIds.Clear();

            return groupId;
        }

        private void AddGroupSrc()
        {
            // The root 'Src' group is stored in both maps: m_srcGroupReferenceIds for WriteGroup's
            // lookup and m_defaultGroupIds so it appears in the main group.
            String groupReferenceId = this.AddGroupRecursive("Src", m_sourceFileReferences);
            m_srcGroupReferenceIds.Add("Src", groupReferenceId);
            m_defaultGroupIds.Add("Src", groupReferenceId);
        }

        private void AddGroupFrameworks()
        {
            // Generate the Frameworks ID
            String groupId = this.GenerateGroupID("Frameworks");
            m_defaultGroupIds.Add("Frameworks", groupId);
        }

        private void AddGroupResources()
        {
            // Generate the Resources ID
            String groupId = this.GenerateGroupID("Resources");
            m_defaultGroupIds.Add("Resources", groupId);
        }

        /// <summary>
        /// The Assets group exists only when resources were collected; WriteGroupAssets applies the
        /// same test, so the ID is present whenever the group is written.
        /// </summary>
        private void AddGroupAssets()
        {
            if (this.GetProjectType() == ProjectType.StandardValues.Lib ||
                this.GetProjectType() == ProjectType.StandardValues.Util)
            {
                return;
            }

            if (m_resourceFileReferences.Files.Any() || m_resourceFileReferences.Groups.Any())
            {
                String groupReferenceId = this.AddGroupRecursive("Assets", m_resourceFileReferences);
                m_srcGroupReferenceIds.Add("Assets", groupReferenceId);
                m_defaultGroupIds.Add("Assets", groupReferenceId);
            }
        }

        private void AddGroupProducts()        
        {
            // Generate the Products ID
            String groupId = this.GenerateGroupID("Products");
            m_defaultGroupIds.Add("Products", groupId);
        }

        /// <summary>
        /// Pairs each library name with the product group of its project; the list keeps repeats
        /// and insertion order.
        /// </summary>
        private void AddGroupsProjectReferences()
        {
            foreach (KeyValuePair<String, String> projectFileReferenceKeyValue in m_projectReferenceProxies)
            {
                String projectFileReference = projectFileReferenceKeyValue.Key;
                String[] splits = projectFileReference.Split('.');
                String projName = splits[0];
                String lib = "lib" + projName + ".a";

                String groupReferenceID = m_productGroupReferenceIds[projectFileReference];

                m_projectGroupIds.m_Ids.Add(new KeyValuePair<String,String>(lib, groupReferenceID));
            }
        }

        /// <summary>
        /// Lib and Util projects get a single static library product reference; Exe projects get
        /// app products, default frameworks, resources and prebuilt archives, in that order. Every
        /// type then gets rule-file frameworks, sources and referenced projects, and Exe projects
        /// finally the asset catalog.
        /// </summary>
        private void AddFileReferences()
        {
            ProjectType.StandardValues projectType = this.GetProjectType();
            if (projectType == ProjectType.StandardValues.Lib ||
                projectType == ProjectType.StandardValues.Util)
            {
                this.AddFileReferencesTargetLib();
            }
            else if (projectType == ProjectType.StandardValues.Exe)
            {
                this.AddFileReferencesTargetApps();
                this.AddFileReferencesDefaultFrameworks();
                this.AddFileReferencesResources();
                this.AddFileReferencesArchives();
            }

            this.AddFileReferencesRulesFileFrameworks();
            this.AddFileReferencesSourceFiles();
            this.AddFileReferencesProjectReferences();
            if (projectType == ProjectType.StandardValues.Exe)
            {
                this.AddFileReferencesImagesXCAssets();
            }                
        }

        private void AddFileReferencesTargetLib()
        {
            // Example: project 'engine.core' gives 'libengine.a', the part before the first dot
            // wrapped as an archive name.
            m_sProjectLibFileReference = this.GenerateFileReferenceID(GetProjectLibName());
        }

        /// <summary>
        /// One .app product reference per Xcode target, keyed by target name; WriteGroupProducts
        /// and WriteNativeTargets look them up by that name.
        /// </summary>
        private void AddFileReferencesTargetApps()
        {
            Target targetForIOS = this.GetFirstTargetForPlatform(this.TargetPlatform);
            if (targetForIOS != null)
            {
                foreach (String target in targetForIOS.XCodeSettings.Targets)
                {
                    String targetID = this.GenerateFileReferenceID(target);
                    m_targetAppFileReferences.Add(target, targetID);
                }
            }
        }

        private void AddFileReferencesImagesXCAssets()
        {
            if (this.GetProjectType() == ProjectType.StandardValues.Exe)
            {
                m_imagesXCAssetsFileReference = this.GenerateFileReferenceID("images.xcassets");
            }
        }

        /// <summary>
        /// Resolves each name from the converted dependency list against the library folders.
        /// Example: folder '$(SDK)/lib/' becomes '%SDK%/lib' so ExpandEnvironmentVariables
        /// substitutes the environment variable SDK, then 'libnet.a' is looked for inside it. A
        /// found archive is recorded with its path relative to the platform folder; a name found in
        /// no folder only raises a warning.
        /// </summary>
        private void AddFileReferencesArchives()
        {
            Target bvIOS = this.GetFirstTargetForPlatform(TargetPlatform);

            foreach (String additionalDependency in bvIOS.Settings.Linker.AdditionalDependencies)
            {
                String fileRefId = this.GenerateFileReferenceID(additionalDependency);

                bool found = false;
                foreach(String additionalLibDir in bvIOS.Settings.Linker.AdditionalLibraryDirectories)
                {
                    String mybase = additionalLibDir;

                    if(mybase.Last() == '/')
                    {
                        mybase = mybase.Remove(mybase.Length - 1);
                    }

                    if (mybase.EndsWith("\\"))
                    {
                        mybase = mybase.Remove(mybase.Length - 2);
                    }

                    mybase = mybase.Replace("$(", "%");
                    mybase = mybase.Replace(")", "%");

                    String fullPath = String.Format("{0}\\{1}", System.IO.Path.GetFullPath(System.Environment.ExpandEnvironmentVariables(mybase)), additionalDependency);
                    if (System.IO.File.Exists(fullPath))
                    {
                        string relativePath = ExporterBase.EvaluateRelativePath(Path.Combine(outputDirectory, this.GetPlatformDirectory()), fullPath);
                        relativePath = relativePath.Replace('\\', '/');
                        
                        m_archiveFileReferences.Add(additionalDependency, Tuple.Create<String, String>(fileRefId, relativePath));
                        found = true;
                    }
                }

                if (!found)
                {
                    Log.Warning("Error : XCodeExporter : Couldn't find " + additionalDependency + "? Have you specifed the additional lib include directory in target.Settings.Linker.AdditionalLibraryDirectories?");
                }
            }
        }

        /// <summary>
        /// Turns each library entry into a reference to that project's generated .xcodeproj.
        /// Example: '..\core\engine' on IOS gives the key 'engine.xcodeproj' and the folder
        /// '..\core\IOS\engine.xcodeproj'; with unity on, the unity suffix goes before the
        /// extension. GetFullPath resolves the folder against the current working directory;
        /// missing projects are logged and skipped.
        /// </summary>
        private void AddFileReferencesProjectReferences()
        {
            Target target = this.GetFirstTargetForPlatform(TargetPlatform);

            foreach (String dependency in target.Settings.Linker.Libraries)
            {
                String[] splits = dependency.Split('\\', '/');
                String projectName = splits.Last() + (Unity ? ExporterBase.UNITY : "") + AppleProjExporter.XCODEPROJ_DIRECTORY_EXTENSION;
                String filePath = this.GetPlatformDirectory() + "\\" + splits.Last();
                splits = splits.Take(splits.Count() - 1).ToArray();
                String buildPath = "";

                foreach (String split in splits)
                {
                    buildPath += split;
                    buildPath += @"\";
                }

                buildPath += filePath;

                if (Unity)
                {
                    buildPath += ExporterBase.UNITY;
                }

                String fullPath = Path.GetFullPath(System.Environment.ExpandEnvironmentVariables(buildPath));
                fullPath += AppleProjExporter.XCODEPROJ_DIRECTORY_EXTENSION;
                if (!Directory.Exists(fullPath))
                {
                    Log.Error("Xcode Exporter : AddFileReferences : Libraries : Cannot find lib referenced in makefile?! {0}", fullPath);
                    continue;
                }

                String fixedbase = ExporterBase.EvaluateRelativePath(Path.Combine(outputDirectory, this.GetPlatformDirectory()), fullPath);
                fixedbase = fixedbase.Replace('\\', '/');

                String projectFileReferenceID = this.GenerateFileReferenceID(projectName);
                // Both maps share the key, so later steps can go from a project reference to the
                // folder path that XCodeProjectParser reads for its native target ID.
                m_projectFileReferences.Add(projectName, projectFileReferenceID);

                // Also keep the fixed base so we can add the target ID from it.
                m_projectFilePaths.Add(projectName, fullPath);
            }
        }

        /// <summary>
        /// Creates the PBXFileReference for one source path and adds it to o_outputGroup under the
        /// full path. The type comes from the file extension through the switch below; unknown
        /// types are logged and written with an empty type. The ID is a hash of the final relative
        /// path, so the same file gets the same ID on every run.
        /// </summary>
        private String AddFileReferenceSourceFile(String _path, ref AppleProjExporter.Group o_outputGroup)
        {
            String[] splits = _path.Split('\\', '/');
            String filename = splits.Last();

            String[] splitsExt = filename.Split('.');
            String ext = splitsExt.Last();

            FileType fileType = FileTypeExtensions.Create(this.Log, ext, true);
            String lastKnownFileType = "";

            switch(fileType)
            {
                case FileType.Inl:
                {
                    lastKnownFileType = "sourcecode.c.inl";
                    break;
                }

                case FileType.H:
                {
                    lastKnownFileType = "sourcecode.c.h";
                    break;
                }

                case FileType.Cpp:
                {
                    lastKnownFileType = "sourcecode.cpp.cpp";
                    break;
                }

                case FileType.M:
                {
                    lastKnownFileType = "sourcecode.c.objc";
                    break;
                }

                case FileType.MM:
                {
                    lastKnownFileType = "sourcecode.c.objcpp";
                    break;
                }

                case FileType.C:
                {
                    lastKnownFileType = "sourcecode.c.c";
                    break;
                }

                case FileType.Psc:
                {
                    lastKnownFileType = "text.xml";
                    break;
                }

                case FileType.PList:
                {
                    lastKnownFileType = "text.plist.xml";
                    break;
                }

                case FileType.Txt:
                {
                    lastKnownFileType = "text";
                    break;
                }

                case FileType.Build:
                {
                    lastKnownFileType = "text";
                    break;
                }

                default:
                {
                    this.Log.Error("XCode::AddFileReferences - Unexpected File Type In Source Files!");
                    break;
                }	
            }

            // Paths are relative to the folder of Project.Path and gain a '../' prefix, while
            // plists keep the plain relative path. Example: 'src\main.cpp' becomes
            // '../src/main.cpp'.
            String relativePath = ExporterBase.EvaluateRelativePath(Path.GetDirectoryName(Project.Path), _path);

            String relativePathFinal = "../" + relativePath;

            //plist paths shouldn't be prepended with ../
            if(fileType == FileType.PList)
            {
                relativePathFinal = relativePath;
            }
            relativePathFinal = relativePathFinal.Replace('\\', '/');

            String fileReferenceId = this.GenerateFileReferenceID(relativePathFinal);
            o_outputGroup.Files.Add(_path, new AppleProjExporter.FileDetails(fileReferenceId, filename, lastKnownFileType, relativePathFinal));

            return fileReferenceId;
        }

        /// <summary>
        /// Copies a scanned tree into a new tree with IDs, keeping the same folder structure; only
        /// the keys of the scanned tree are read, and its own FileDetails are replaced.
        /// </summary>
        private void AddFileReferenceSourceFilesForGroup(AppleProjExporter.Group _group, ref AppleProjExporter.Group o_outputGroup)
        {
            // Create the file references
            foreach (KeyValuePair<string, AppleProjExporter.FileDetails> fileKeyValue in _group.Files)
            {
                this.AddFileReferenceSourceFile(fileKeyValue.Key, ref o_outputGroup);
            }

            // Iterate over any sub groups
            foreach (KeyValuePair<string, AppleProjExporter.Group> groupKeyValue in _group.Groups)
            {
                AppleProjExporter.Group subGroup = new AppleProjExporter.Group();
                this.AddFileReferenceSourceFilesForGroup(groupKeyValue.Value, ref subGroup);
                o_outputGroup.Groups.Add(groupKeyValue.Key, subGroup);
            }
        }

        /// <summary>
        /// Builds m_sourceFileReferences from the project's directory model: the source root, the
        /// unity folder when unity is on, the _projGen folder limited to text and build files, and
        /// one group per Xcode target holding '&lt;target&gt;.plist'. If the root directory is not
        /// found nothing is added and later steps see an empty source tree.
        /// </summary>
        private void AddFileReferencesSourceFiles()
        {
            FileType[] extensions =
            {
                FileType.C,
                FileType.Cpp,
                FileType.H,
                FileType.M,
                FileType.MM,
                FileType.Psc,
                FileType.Inl
            };

            String rootDirectoryName = this.GetSourceRootDirectory();
            if (string.IsNullOrEmpty(rootDirectoryName) || rootDirectoryName == AppleProjExporter.INVALID)
            {
                rootDirectoryName = Project.RootDirectory;
            }
            ProjectDirectory projectDirectory = this.GetProjectDirectoryByName(rootDirectoryName);
            if (projectDirectory == null)
            {
                this.Log.Error("XcodeExporter : AddFileReferencesSourceFiles : Unable to find project directory!");
                return;
            }

            Group sourceFilesGroup = new Group();
            this.ScanProjectDirectoryFiles(projectDirectory, extensions, ref sourceFilesGroup);

            // Scan Unity
            if (this.IsUnityBuild())
            {
                Group unityFilesGroup = new Group();
                ProjectDirectory unityDirectory = this.GetProjectDirectoryByName(ExporterBase.UNITY_FOLDERNAME);

                if (unityDirectory != null)
                {
                    this.ScanProjectDirectoryFiles(unityDirectory, extensions, ref unityFilesGroup);
                    sourceFilesGroup.Groups.Add(ExporterBase.UNITY_FOLDERNAME, unityFilesGroup);
                }
            }
            // Scan _projGen files
            ProjectDirectory projGenDirectory = this.GetProjectDirectoryByName(ExporterBase.PROJGEN_FOLDER);
            if (projGenDirectory != null)
            {
                FileType[] projGenFileTypes =
                {
                    FileType.Txt,
                    FileType.Build
                };
                Group projGenGroup = new Group();
                this.ScanProjectDirectoryFiles(projGenDirectory, projGenFileTypes, ref projGenGroup);
                sourceFilesGroup.Groups.Add(ExporterBase.PROJGEN_FOLDER, projGenGroup);
            }
            else
            {
                this.Log.Error("XcodeExporter : AddFileReferencesSourceFiles : Unable to find _projGen directory!");
            }

            // Scan Config Files
            Target targetForIOS = this.GetFirstTargetForPlatform(TargetPlatform);
            if (targetForIOS != null)
            {
                foreach (String target in targetForIOS.XCodeSettings.Targets)
                {
                    Group configGroup = new Group();
                    // The plist is keyed by its bare name; if a scanned folder already carries the
                    // target's name, the plist is merged into that folder, and ToDictionary throws
                    // if it already holds the same key.
                    configGroup.Files.Add(target + AppleProjExporter.XCODE_PLIST_EXTENSION, new AppleProjExporter.FileDetails(""));

                    if (sourceFilesGroup.Groups.ContainsKey(target))
                    {
                        sourceFilesGroup.Groups[target].Files = sourceFilesGroup.Groups[target].Files.Concat(configGroup.Files).ToDictionary(x => x.Key, x => x.Value);
                        sourceFilesGroup.Groups[target].Groups = sourceFilesGroup.Groups[target].Groups.Concat(configGroup.Groups).ToDictionary(x => x.Key, x => x.Value);
                    }
                    else
                    {
                        // Merge this target config group in
                        sourceFilesGroup.Groups.Add(target, configGroup);
                    }
                }
            }

            // Create the data in such a way that the file references are in the correct format
            this.AddFileReferenceSourceFilesForGroup(sourceFilesGroup, ref m_sourceFileReferences);
        }

        /// <summary>
        /// Adds frameworks listed in the first platform target's settings. It runs after the
        /// default frameworks, so a default name repeated here is skipped. A bare name points under
        /// the SDK frameworks path; a name with a separator is made relative to the platform folder
        /// and marked SOURCE_ROOT. The map is keyed by the last path part.
        /// </summary>
        private void AddFileReferencesRulesFileFrameworks()
        {
            Target bvIOS = this.GetFirstTargetForPlatform(TargetPlatform);
            if (bvIOS != null && bvIOS.ScratchList.Contains(AppleProjExporter.XCODE_IOS_ADDITIONAL_FRAMEWORKS_KEY))
            {
                ICollection<String> frameworks = bvIOS.ScratchList.Get(AppleProjExporter.XCODE_IOS_ADDITIONAL_FRAMEWORKS_KEY);
                foreach (String framework in frameworks)
                {
                    if (m_frameworkFileReferences.ContainsKey(framework) == false)
                    {
                        String targetId = this.GenerateFileReferenceID(framework);

                        var splits = framework.Split('\\', '/');
                        var filename = splits.Last();
                        String act_path = AppleProjExporter.FRAMEWORKS_SYSTEM_PATH + filename;
                        String sourceTree = "SDKROOT";

                        if(splits.Count() > 1)
                        {
                            String absval = System.IO.Path.GetFullPath(System.Environment.ExpandEnvironmentVariables(framework));
                            act_path = ExporterBase.EvaluateRelativePath(Path.Combine(outputDirectory, this.GetPlatformDirectory()), absval);
                            act_path = act_path.Replace('\\', '/');

                            sourceTree = "SOURCE_ROOT";
                        }

                        m_frameworkFileReferences.Add(filename, new AppleProjExporter.FrameWorkDetails(targetId, act_path, sourceTree));
                    }
                }
            }
        }

        /// <summary>
        /// A folder reference keeps the folder's own name and a '../'-prefixed relative path; the
        /// ID is hashed from the path as given. Example: 'data\audio\' yields the name 'audio' once
        /// the trailing backslash is trimmed.
        /// </summary>
        private String AddFileReferenceResourceDirectoryReference(String _path)
        {
            String path = _path;
            if (path.EndsWith("\\"))
            {
                path = path.TrimEnd('\\');
            }
            String[] splits = path.Split('\\', '/');
            String filename = splits.Last();

            String act_path = System.IO.Path.Combine(outputDirectory, this.GetPlatformDirectory());
            String relativePath = ExporterBase.EvaluateRelativePath(Path.GetDirectoryName(Project.Path), _path);
            String relativePathFinal = "../" + relativePath;
            relativePathFinal = relativePathFinal.Replace('\\', '/');

            String fileReferenceId = this.GenerateFileReferenceID(_path);
            m_resourceFileReferencesDirectoryReferences.Add(_path, Tuple.Create<String, String, String>(fileReferenceId, filename, relativePathFinal));

            return fileReferenceId;
        }

        /// <summary>
        /// Resource references use the plain file type except bundles; the name and path are built
        /// as for sources, and the ID is hashed from the original path.
        /// </summary>
        private String AddFileReferenceResourceFile(String _path, ref AppleProjExporter.Group o_outputGroup)
        {
            String[] splits = _path.Split('\\', '/');
            String filename = splits.Last();

            String[] splitsExt = filename.Split('.');
            String ext = splitsExt.Last();
            String lastKnownFileType = "file";

            if (ext.Equals(AppleProjExporter.XCODE_BUNDLE_EXTENSION, StringComparison.OrdinalIgnoreCase) == true)
            {
                lastKnownFileType = "wrapper.plug-in";
            }

            String act_path = System.IO.Path.Combine(outputDirectory, this.GetPlatformDirectory());
            String relativePath = ExporterBase.EvaluateRelativePath(Path.GetDirectoryName(Project.Path), _path);
            String relativePathFinal = "../" + relativePath;
            relativePathFinal = relativePathFinal.Replace('\\', '/');

            String fileReferenceId = this.GenerateFileReferenceID(_path);
            o_outputGroup.Files.Add(_path, new AppleProjExporter.FileDetails(fileReferenceId, filename, lastKnownFileType, relativePathFinal));

            return fileReferenceId;
        }

        private void AddFileReferenceResourceFilesForGroup(AppleProjExporter.Group _group, ref AppleProjExporter.Group o_outputGroup)
        {
            // Create the file references
            foreach (KeyValuePair<string, AppleProjExporter.FileDetails> fileKeyValue in _group.Files)
            {
                this.AddFileReferenceResourceFile(fileKeyValue.Key, ref o_outputGroup);
            }

            // Iterate over any sub groups
            foreach (KeyValuePair<string, AppleProjExporter.Group> groupKeyValue in _group.Groups)
            {
                AppleProjExporter.Group subGroup = new AppleProjExporter.Group();
                this.AddFileReferenceResourceFilesForGroup(groupKeyValue.Value, ref subGroup);
                o_outputGroup.Groups.Add(groupKeyValue.Key, subGroup);
            }
        }

        /// <summary>
        /// Builds m_resourceFileReferences from the three resource settings, then adds each folder
        /// reference to the root of that tree keyed by its path and carrying only its ID; the
        /// writers use that key to tell these entries apart. ScanResourceDirectoryFiles checks each
        /// exclude list for null.
        /// </summary>
        private void AddFileReferencesResources()
        {
            if (this.GetProjectType() == ProjectType.StandardValues.Lib ||
                this.GetProjectType() == ProjectType.StandardValues.Util)
            {
                return;
            }

            Target bvIOS = this.GetFirstTargetForPlatform(TargetPlatform);
            if (bvIOS != null)
            {
                Group resourceFilesGroup = new Group();

                // Get any resource files
                if (bvIOS.ScratchList.Contains(AppleProjExporter.XCODE_IOS_RESOURCE_FILES_KEY) == true)
                {
                    ICollection<String> resourceFiles = bvIOS.ScratchList.Get(AppleProjExporter.XCODE_IOS_RESOURCE_FILES_KEY);
                    foreach (String path in resourceFiles)
                    {
                        resourceFilesGroup.Files.Add(path, new AppleProjExporter.FileDetails(string.Empty));
                    }
                }

                // Search for any directories pointing to ini sub folders
                if (bvIOS.ScratchList.Contains(AppleProjExporter.XCODE_IOS_RESOURCE_FOLDERS_KEY) == true)
                {
                    ICollection<String> resourceDirectories = bvIOS.ScratchList.Get(AppleProjExporter.XCODE_IOS_RESOURCE_FOLDERS_KEY);

                    ICollection<String> resourceExcludeExtensions = bvIOS.ScratchList.Get(AppleProjExporter.XCODE_IOS_RESOURCE_EXCLUDE_EXTENSIONS_KEY);
                    ICollection<String> resourceExcludeDirectories = bvIOS.ScratchList.Get(AppleProjExporter.XCODE_IOS_RESOURCE_EXCLUDE_FOLDERS_KEY);
                    ICollection<String> resourceExcludeFiles = bvIOS.ScratchList.Get(AppleProjExporter.XCODE_IOS_RESOURCE_EXCLUDE_FILES_KEY);

                    foreach (String dir in resourceDirectories)
                    {
                        this.ScanResourceDirectoryFiles(dir, resourceExcludeDirectories, resourceExcludeFiles, resourceExcludeExtensions, ref resourceFilesGroup);
                    }
                }

                // Work out any referenced resources that go towards the game.
                if (bvIOS.ScratchList.Contains(AppleProjExporter.XCODE_IOS_RESOURCE_FOLDER_REFERENCES_KEY) == true)
                {
                    ICollection<String> resourceDirectories = bvIOS.ScratchList.Get(AppleProjExporter.XCODE_IOS_RESOURCE_FOLDER_REFERENCES_KEY);
                    foreach (String directory in resourceDirectories)
                    {
                        String path = directory;
                        if (path.EndsWith("\\"))
                        {
                            path = path.Remove(directory.Length - 1);
                        }

                        String[] splits = directory.Split('\\', '/');
                        String dirname = splits.Last();

                        // Create an FileReference to a folder
                        this.AddFileReferenceResourceDirectoryReference(directory);
                    }
                }

                this.AddFileReferenceResourceFilesForGroup(resourceFilesGroup, ref m_resourceFileReferences);

                // We need to also add the directory references to the starndard groups.
                foreach(KeyValuePair<String, Tuple<String, String, String>> dirReferenceKeyValue in m_resourceFileReferencesDirectoryReferences)
                {
                    m_resourceFileReferences.Files.Add(dirReferenceKeyValue.Key, new AppleProjExporter.FileDetails(dirReferenceKeyValue.Value.Item1));
                }
            }
        }

        /// <summary>
        /// Frameworks every app links: two on both platforms and three more on IOS, all pointing
        /// into the SDK frameworks path.
        /// </summary>
        private void AddFileReferencesDefaultFrameworks()
        {
            if (this.GetProjectType() == ProjectType.StandardValues.Lib ||
                this.GetProjectType() == ProjectType.StandardValues.Util)
            {
                return;
            }

            List<String> defaultFrameworkReferences = new List<String>();
            defaultFrameworkReferences.Add("QuartzCore");
            defaultFrameworkReferences.Add("Foundation");
            if (this.TargetPlatform == Platform.IOS)
            {
                defaultFrameworkReferences.Add("UIKit");
                defaultFrameworkReferences.Add("OpenGLES");
                defaultFrameworkReferences.Add("CoreMotion");
            }
            foreach(String defaultFramework in defaultFrameworkReferences)
            {
                String exampleID = this.GenerateFileReferenceID(defaultFramework);
                m_frameworkFileReferences.Add(defaultFramework, new AppleProjExporter.FrameWorkDetails(exampleID, AppleProjExporter.FRAMEWORKS_SYSTEM_PATH + defaultFramework, "SDKROOT"));
            }
            defaultFrameworkReferences.Clear();
        }

        /// <summary>
        /// Sources and frameworks get build file IDs for every project type; Exe projects then get
        /// assets, resources, project libraries and archives. AddBuildFileLibReferences must run
        /// before AddBuildFileArchives, because the latter merges into the per-target map the
        /// former creates.
        /// </summary>
        private void AddBuildFiles()
        {
            this.AddBuildFileFiles();
            this.AddBuildFileFrameworks();

            if (this.GetProjectType() == ProjectType.StandardValues.Exe)
            {
                this.AddBuildFileImagesXCAssets();
                this.AddBuildFileResources();
                this.AddBuildFileLibReferences();
                this.AddBuildFileArchives();
            }

            if (this.GetProjectType() == ProjectType.StandardValues.Lib ||
                this.GetProjectType() == ProjectType.StandardValues.Util)
            {
                m_sBuildFileProjectLibId = this.GenerateBuildFileID(GetProjectLibName());

                this.AddBuildFileProjectLibHeaderReference();
            }
        }

        /// <summary>
        /// The header build file ID is made only when '&lt;project&gt;.h' sits beside Project.Path;
        /// otherwise it stays INVALID and the copy-files phase is skipped.
        /// </summary>
        private void AddBuildFileProjectLibHeaderReference()
        {
            String headerName = GetProjectName() + ".h";

            if (System.IO.File.Exists(System.IO.Path.GetDirectoryName(Project.Path) + "\\" + headerName) == false)
            {
                return;
            }

            m_sBuildFileProjectLibHeaderId = this.GenerateBuildFileID(GetProjectName());
        }

        /// <summary>
        /// Per target, one build file ID per archive, merged into the library map when the target
        /// already has one so the frameworks phase lists libraries and archives together.
        /// </summary>
        private void AddBuildFileArchives()
        {
            Target bvIOS = this.GetFirstTargetForPlatform(TargetPlatform);
            if (bvIOS != null)
            {
                foreach (String targetName in bvIOS.XCodeSettings.Targets)
                {
                    Dictionary<string, string> archiveIds = new Dictionary<String, String>();
                    foreach(KeyValuePair<String, Tuple<String, String>> archiveKeyValue in m_archiveFileReferences)
                    {
                        String archiveFileRef = archiveKeyValue.Key;
                        String buildFileId = this.GenerateBuildFileID(archiveFileRef);
                        archiveIds.Add(archiveFileRef, buildFileId);
                    }

                    if (m_buildFileLibIds.ContainsKey(targetName))
                    {
                        foreach (KeyValuePair<String, String> archiveIdKeyValue in archiveIds)
                        {
                            m_buildFileLibIds[targetName].Add(archiveIdKeyValue.Key, archiveIdKeyValue.Value);
                        }
                    }
                    else
                    {
                        m_buildFileLibIds.Add(targetName, archiveIds);
                    }
                }
            }
        }

        /// <summary>
        /// Per target, one build file ID per referenced project library, except libraries whose
        /// lower-cased name contains '_psc'; WriteBuildFileLibReferences applies the same filter
        /// when writing.
        /// </summary>
        private void AddBuildFileLibReferences()
        {
            Target bvIOS = this.GetFirstTargetForPlatform(TargetPlatform);
            if (bvIOS != null)
            {
                foreach (String targetName in bvIOS.XCodeSettings.Targets)
                {
                    Dictionary<string, string> libraryIds = new Dictionary<String, String>();
                    foreach (KeyValuePair<String, String> fileRefKeyValue in m_projectReferenceProxies)
                    {
                        String[] splits = fileRefKeyValue.Key.Split('.');
                        String projName = splits[0];
                        String lib = "lib" + projName + ".a";
                        if (lib.ToLower().Contains("_psc") == false)
                        {
                            String buildFileId = this.GenerateBuildFileID(lib);
                            libraryIds.Add(lib, buildFileId);
                        }
                    }
                    m_buildFileLibIds.Add(targetName, libraryIds);
                }
            }
        }

        private void AddBuildFileImagesXCAssets()
        {
            if (this.GetProjectType() == ProjectType.StandardValues.Exe)
            {
                Target bvIOS = this.GetFirstTargetForPlatform(TargetPlatform);
                if (bvIOS != null)
                {
                    foreach (String targetName in bvIOS.XCodeSettings.Targets)
                    {
                        // A separate asset catalog build file per target, keyed by target name and
                        // used by both the build file and resources phase writers.
                        String imagesXCAssetsBuildFileID = this.GenerateBuildFileID("images.xcassets");
                        m_imagesXCAssetsBuildFileReferences.Add(targetName, imagesXCAssetsBuildFileID);
                    }
                }
            }
        }

        /// <summary>
        /// Only the path feeds the ID; the reference ID argument is there to match
        /// AddBuildFileCallback.
        /// </summary>
        private String AddBuildFileSourceFile(String _filePath, String _fileRef)
        {
            String buildFileId = this.GenerateBuildFileID(_filePath);

            return buildFileId;
        }

        private String AddBuildFileResourceFile(String _resourcePath, String _resourceRef)
        {
            String[] splits = _resourcePath.Split('\\', '/');
            String filename = splits.Last();

            String buildFileId = this.GenerateBuildFileID(_resourcePath);

            return buildFileId;
        }

        /// <summary>
        /// Builds a target's build file tree from a reference tree. Each file is keyed by its
        /// lower-cased bare name and stores the new build file ID plus the lower-cased path. With a
        /// non-empty type list only listed types are kept; an empty list keeps everything.
        /// </summary>
        private void AddBuildFileFilesForGroup(String _groupName, AppleProjExporter.Group _group, ref AppleProjExporter.Group o_outputGroup, FileType[] _extensions, AppleProjExporter.AddBuildFileCallback _callback)
        {
            // Create the file references
            foreach (KeyValuePair<string, AppleProjExporter.FileDetails> fileKeyValue in _group.Files)
            {
                String path = fileKeyValue.Key;
                path = path.ToLower();
                String[] splits = path.Split('\\', '/');                
                String filename = splits.Last();
                // A path ending in a separator leaves an empty last part, so the folder name
                // before it is used. Example: 'data\audio\' gives 'audio'.
                if (filename.Length == 0)
                {
                    filename = splits[splits.Length - 2];
                }

                String[] splitsExt = filename.Split('.');
                String ext = splitsExt.Last();
                FileType fileType = FileTypeExtensions.Create(this.Log, ext, false);

                // Determine if this file belongs in a unity file - i.e. it matched on the file block
                // in which case we do not want to include it in the normal source parse
                bool bShouldAddFile = true;
                // In unity builds a compiled source outside the unity group gets a build entry
                // only when it matches a project file whose Excluded flag is false; unmatched
                // compiled files get none. Files directly in the group named after the unity
                // folder and .psc files are always kept.
                if (IsUnityBuild())
                {
                    if (fileType == FileType.Cpp || fileType == FileType.C || fileType == FileType.MM || fileType == FileType.M)
                    {
                        var projectFile = Project.AllSourceFiles().Where(n => (n.Path.ToLower() == path));
                        if (projectFile.Count() > 0)
                        {
                            bShouldAddFile = projectFile.First().Excluded;
                        }
                    }
                }

                if(_extensions.Count() > 0)
                {
                    if(_extensions.Contains(fileType) == true)
                    {
                        if(!IsUnityBuild() || _groupName == ExporterBase.UNITY_FOLDERNAME || fileType == FileType.Psc || (IsUnityBuild() && bShouldAddFile == false))
                        {
                            String buildFileId = _callback(path, _group.GetId(fileKeyValue.Key));
                            o_outputGroup.Files.Add(filename, new AppleProjExporter.FileDetails(buildFileId, path));
                        }
                    }
                }
                else
                {
                    String buildFileId = _callback(path, _group.GetId(fileKeyValue.Key));
                    o_outputGroup.Files.Add(filename, new AppleProjExporter.FileDetails(buildFileId, path));
                }
            }

            // Iterate over any sub groups
            foreach (KeyValuePair<string, AppleProjExporter.Group> groupKeyValue in _group.Groups)
            {
                // A sub group of the same name already in the output tree is filled further;
                // otherwise a new one is made and added.
                bool newgroup = false;
                AppleProjExporter.Group subGroup;
                if (o_outputGroup.Groups.ContainsKey(groupKeyValue.Key))
                {
                    subGroup = o_outputGroup.Groups[groupKeyValue.Key];
                    newgroup = true;
                }
                else
                {
                    subGroup = new AppleProjExporter.Group();
                }

                this.AddBuildFileFilesForGroup(groupKeyValue.Key, groupKeyValue.Value, ref subGroup, _extensions, _callback);
                if (!newgroup)
                {
                    o_outputGroup.Groups.Add(groupKeyValue.Key, subGroup);
                }
                else
                {
                    o_outputGroup.Groups[groupKeyValue.Key] = subGroup;
                }                
            }
        }

        /// <summary>
        /// Resources use an empty type list, so every resource entry, folder references included,
        /// gets a build file in each target's tree.
        /// </summary>
        private void AddBuildFileResources()
        {
            if (this.GetProjectType() == ProjectType.StandardValues.Exe)
            {
                FileType[] extensions = { };
                Target bvIOS = this.GetFirstTargetForPlatform(TargetPlatform);
                if (bvIOS != null)
                {
                    foreach (String targetName in bvIOS.XCodeSettings.Targets)
                    {
                        Group resourceFilesIds = new Group();
                        this.AddBuildFileFilesForGroup("", m_resourceFileReferences, ref resourceFilesIds, extensions, this.AddBuildFileResourceFile);
                        m_buildFileResourceIds.Add(targetName, resourceFilesIds);
                    }
                }
            }
        }

        private void AddBuildFileFiles()
        {
            // Headers and inline files are not in this list, so they get file references but no
            // build files.
            FileType[] extensions =
            {
                FileType.Psc,
                FileType.C,
                FileType.Cpp,
                FileType.M,
                FileType.MM
            };
            
            Target bvIOS = this.GetFirstTargetForPlatform(TargetPlatform);
            if (bvIOS != null)
            {
                foreach (String targetName in bvIOS.XCodeSettings.Targets)
                {
                    Group sourceFilesIds = new Group();
                    this.AddBuildFileFilesForGroup("", m_sourceFileReferences, ref sourceFilesIds, extensions, this.AddBuildFileSourceFile);
                    m_buildFileSourceIds.Add(targetName, sourceFilesIds);
                }
            }
        }

       /// <summary>
       /// One build file per framework per target, keyed by framework name.
       /// </summary>
       private void AddBuildFileFrameworks()
       {
            Target bvIOS = this.GetFirstTargetForPlatform(TargetPlatform);
            if (bvIOS != null)
            {
                foreach (String targetName in bvIOS.XCodeSettings.Targets)
                {
                    AppleProjExporter.idDictionaryContainer frameworkIds = new idDictionaryContainer();
                    foreach (KeyValuePair<String, AppleProjExporter.FrameWorkDetails> frameworKeyValue in m_frameworkFileReferences)
                    {
                        String frameworkId = this.GenerateBuildFileID(frameworKeyValue.Key);
                        frameworkIds.m_Ids.Add(frameworKeyValue.Key, frameworkId);
                    }
                    m_buildFileFrameworkIds.Add(targetName, frameworkIds);
                }                
            }
        }

        private void AddCopyFilesBuildPhase()
        {
            // Only required when we are copying headers for lib's
            if (m_sBuildFileProjectLibHeaderId == AppleProjExporter.INVALID)
            {
                return;
            }

            m_sCopyFileBuildPhaseID = this.GenerateBuildPhaseID("CopyFiles");
        }

        /// <summary>
        /// Path.GetExtension keeps the dot, for example '.cpp'. Only IDs of listed types are
        /// printed, so the caller sets the order of the phase's list by making several passes.
        /// </summary>
        private bool SourceBuildPhaseCallback(String _fileName, String _fileId, FileType[] _extensions)
        {
            // Find the file
            String ext = Path.GetExtension(_fileName);
            FileType fileType = FileTypeExtensions.Create(this.Log, ext, true);
            if (_extensions.Contains(fileType) == true)
            {
                this.WriteLine(_fileId + " /* " + _fileName + " in Sources */,");
            }

            // Continue Iteration
            return false;
        }

        /// <summary>
        /// Build phase IDs are made per target in m_TargetIDs order from one shared counter, so the
        /// values also depend on how many phases were made before.
        /// </summary>
        private void AddSourcesBuildPhase()
        {
            foreach (KeyValuePair<String, String> targetKeyValue in m_TargetIDs)
            {
                String ID = this.GenerateBuildPhaseID("Sources");

                m_sourcesBuildPhaseIds.Add(targetKeyValue.Key, ID);
            }
        }

        private bool ResourceBuildPhaseCallback(String _fileName, String _fileId, FileType[] _extensions)
        {
            // Just dump out the data as I can't being to think how to write sane code for finding the refs and ids 
            // for certain extensions within this function.
            this.WriteLine(_fileId + " /* " + _fileName + " in Resources */,");

            // Continue Iteration
            return false;
        }

        private void AddResourcesBuildPhase()
        {
            if (this.GetProjectType() == ProjectType.StandardValues.Lib ||
                this.GetProjectType() == ProjectType.StandardValues.Util)
            {
                // Nothing Required
                return;
            }

            // Lib and Util projects return earlier and have no resources phase, which
            // WriteNativeTargets matches by listing it only for Exe.
            foreach (KeyValuePair<String, String> targetKeyValue in m_TargetIDs)
            {
                String ID = this.GenerateBuildPhaseID("Resources");

                m_resourcesBuildPhaseIds.Add(targetKeyValue.Key, ID);
            }
        }

        private void AddFrameworksBuildPhase()
        {
            foreach (KeyValuePair<String, String> targetKeyValue in m_TargetIDs)
            {
                String ID = this.GenerateBuildPhaseID("Frameworks");

                m_frameworkBuildPhaseIds.Add(targetKeyValue.Key, ID);
            }
        }

        /// <summary>
        /// Project-level configurations first, then target ones; both draw from the same counter.
        /// </summary>
        private void AddBuildConfigurations()
        {
            this.AddBuildConfigurationsProjectConfigurations();
            this.AddBuildConfigurationsTargetConfigurations();
        }

        /// <summary>
        /// Each target gets its own configuration IDs for every exported variant, stored as ID to
        /// config name; WriteBuildConfigurationsTargetConfigurations searches by value to find the
        /// ID again.
        /// </summary>
        private void AddBuildConfigurationsTargetConfigurations()
        {
            // Iterate over the targets
            foreach (KeyValuePair<String, String> targetKeyValue in m_TargetIDs)
            {
                // Generate a config for each build variant
                AppleProjExporter.idDictionaryContainer targetContainer = new idDictionaryContainer();
                foreach (ProjectGenerator.Independent.Target buildVariant in this.Project.Targets)
                {
                    if (IsTargetToBeExported(buildVariant))
                    {
                        String configurationID = this.GenerateBuildConfigID(buildVariant.Config);
                        targetContainer.m_Ids.Add(configurationID, buildVariant.Config);
                    }
                }
                m_targetBuildConfigIds.Add(targetKeyValue.Key, targetContainer);
            }
        }

        /// <summary>
        /// The project-level map is config name to ID; a config name repeated among the platform's
        /// targets would make Add throw.
        /// </summary>
        private void AddBuildConfigurationsProjectConfigurations()
        {
            AppleProjExporter.idDictionaryContainer container = new idDictionaryContainer();
            foreach (ProjectGenerator.Independent.Target buildVariant in this.Project.Targets)
            {
                if (IsTargetToBeExported(buildVariant))
                {
                    String configurationID = this.GenerateBuildConfigID(buildVariant.Config);
                    m_projectBuildConfigIds.m_Ids.Add(buildVariant.Config, configurationID);
                }
            }
        }

        private void AddConfigurationLists()
        {
            this.AddConfigurationListTargets();
        }

        /// <summary>
        /// One configuration list per target, keyed by target name and read by WriteNativeTargets
        /// and WriteConfigurationListTargets.
        /// </summary>
        private void AddConfigurationListTargets()
        {
            foreach (KeyValuePair<String, AppleProjExporter.idDictionaryContainer> targetKeyValue in m_targetBuildConfigIds)
            {
                String configID = this.GenerateBuildConfigurationListID(targetKeyValue.Key);
                m_configurationListIDs.Add(targetKeyValue.Key, configID);
            }
        }

        /// <summary>
        /// Each target gets its own build rule ID for .psc processing, keyed by target name.
        /// </summary>
        private void AddBuildRules()
        {
            Target bvIOS = this.GetFirstTargetForPlatform(this.TargetPlatform);
            if (bvIOS != null)
            {
                foreach (String targetName in bvIOS.XCodeSettings.Targets)
                {
                    String pscID = this.GenerateBuildRuleID("PSC");
                    m_buildRules.Add(targetName, pscID);
                }
            }
        }

        /// <summary>
        /// Sections are printed in this fixed order, separated by blank lines; the copy-files
        /// section is added only for Lib and Util projects.
        /// </summary>
        private void WriteObjectsXcodeStyle()
        {
            WriteLine("");

            this.WriteBuildFiles();

            WriteLine("");

            this.WriteBuildRules();

            WriteLine("");

            this.WriteContainerItemProxies();

            WriteLine("");

            this.WriteFileReferences();
            WriteLine("");

            this.WriteFrameworksBuildPhase();
            WriteLine("");

            this.WriteGroups();
            WriteLine("");

            this.WriteNativeTargets();
            WriteLine("");

            this.WriteProject();
            WriteLine("");

            this.WriteReferenceProxies();
            WriteLine("");

            this.WriteResourcesBuildPhase();
            WriteLine("");

            this.WriteSourcesBuildPhase();
            WriteLine("");

            this.WriteTargetDependencies();
            WriteLine("");

            this.WriteBuildConfigurations();
            WriteLine("");

            this.WriteConfigurationLists();
            WriteLine("");

            if (this.GetProjectType() == ProjectType.StandardValues.Lib ||
                this.GetProjectType() == ProjectType.StandardValues.Util)
            {
                this.WriteCopyFilesBuildPhase();
                WriteLine("");
            }
        }

        /// <summary>
        /// Writes each PBXFileReference: the product (library or apps), then for Exe the
        /// frameworks, resources and archives, then sources, referenced projects and, for Exe, the
        /// asset catalog.
        /// </summary>
        private void WriteFileReferences()
        {
            this.WriteComment("/* Begin PBXFileReference section */");
            this.PushTableture(2);
            ProjectType.StandardValues projectType = this.GetProjectType();
            if (projectType == ProjectType.StandardValues.Lib ||
                projectType == ProjectType.StandardValues.Util)
            {
                this.PushTableture(2);
                WriteLine(m_sProjectLibFileReference + " /* " + GetProjectLibName() + " */ = {isa = PBXFileReference; explicitFileType = archive.ar; includeInIndex = 0; path = " + GetProjectLibName() + "; sourceTree = BUILT_PRODUCTS_DIR; };");
                this.PopTableture();
            }
            else if (projectType == ProjectType.StandardValues.Exe)
            {
                foreach (KeyValuePair<String, String> targetFileReferenceKeyValue in m_targetAppFileReferences)
                {
                    WriteLine(targetFileReferenceKeyValue.Value + " /* " + targetFileReferenceKeyValue.Key + ".app */ = {isa = PBXFileReference; explicitFileType = wrapper.application; includeInIndex = 0; path = " + targetFileReferenceKeyValue.Key + ".app; sourceTree = BUILT_PRODUCTS_DIR; };");
                }

                foreach (KeyValuePair<String, AppleProjExporter.FrameWorkDetails> frameworkKeyValue in m_frameworkFileReferences)
                {
                    AppleProjExporter.FrameWorkDetails details = frameworkKeyValue.Value;
                    WriteLine(details.targetID + " /* " + frameworkKeyValue.Key + ".framework */ = {isa = PBXFileReference; lastKnownFileType = wrapper.framework; name = " + frameworkKeyValue.Key + ".framework; path = " + details.path + ".framework; sourceTree = " + details.sourceTree + "; };");
                }

                this.WriteFileReferencesResources();

                foreach (KeyValuePair<string, Tuple<string, string>> archiveKeyValue in m_archiveFileReferences)
                {
                    Tuple<string, string> details = archiveKeyValue.Value;
                    WriteLine(details.Item1 + " /* " + archiveKeyValue.Key + " */ = {isa = PBXFileReference; lastKnownFileType = archive.ar; name = " + archiveKeyValue.Key + "; path = " + details.Item2 + "; sourceTree = \"<group>\"; };");
                }                
            }

            this.WriteFileReferenceSourceFiles();
            this.WriteFileReferencesProjectReferences();
            if (projectType == ProjectType.StandardValues.Exe && this.GetProjectType() == ProjectType.StandardValues.Exe)
            {
                WriteLine(m_imagesXCAssetsFileReference + " /* Images.xcassets */ = {isa = PBXFileReference; lastKnownFileType = folder.assetcatalog; path = Images.xcassets; sourceTree = \"<group>\"; };");
            }
            this.PopTableture();
            WriteComment("/* End PBXFileReference section */");
        }

        /// <summary>
        /// Folder references first, then each plain resource file in the tree.
        /// </summary>
        private void WriteFileReferencesResources()
        {
            foreach (KeyValuePair<string, Tuple<string, string, string>> directoryKeyValue in m_resourceFileReferencesDirectoryReferences)
            {
                var details = directoryKeyValue.Value;
                WriteLine(details.Item1 + " /* " + details.Item2 + " */ = {isa = PBXFileReference; lastKnownFileType = folder; name = " + details.Item2 + "; path = " + details.Item3 + "; sourceTree = \"<group>\"; };");
            }

            this.WriteFileReferencesResourceFiles(m_resourceFileReferences);
        }

        private void WriteFileReferencesResourceFiles(AppleProjExporter.Group _group)
        {
            // The folder references in the tree carry only their ID; their lines are written above.
            foreach (KeyValuePair<string, AppleProjExporter.FileDetails> fileKeyValue in _group.Files)
            {
                if (m_resourceFileReferencesDirectoryReferences.ContainsKey(fileKeyValue.Key) == false)
                {
                    AppleProjExporter.FileDetails details = fileKeyValue.Value;
                    WriteLine(details.fileReferenceID + " /* " + details.fileName + " */ = {isa = PBXFileReference; lastKnownFileType = " + details.lastKnownFileType + "; name = " + details.fileName + "; path = " + details.relativePathFinal + "; sourceTree = \"<group>\"; };");
                }
            }

            // Iterate over any sub groups
            foreach (KeyValuePair<string, AppleProjExporter.Group> groupKeyValue in _group.Groups)
            {
                this.WriteFileReferencesResourceFiles(groupKeyValue.Value);
            }
        }

        /// <summary>
        /// Char.IsSymbol covers math, currency and modifier symbols such as '+', '$' or '^'; values
        /// containing one are written in quotes.
        /// </summary>
        private bool StringHasSymbols(string entry)
        {
            return entry.Any(ch => Char.IsSymbol(ch));
        }

        /// <summary>
        /// Example: 'a+b.cpp' contains '+', so its name is written in quotes; plain names and paths
        /// are written bare.
        /// </summary>
        private void WriteFileReferenceForFile(AppleProjExporter.FileDetails details)
        {
            String nameToWrite = StringHasSymbols(details.fileName) ? "\"" + details.fileName + "\"" : details.fileName;
            String pathToWrite = StringHasSymbols(details.relativePathFinal) ? "\"" + details.relativePathFinal + "\"" : details.relativePathFinal;

            WriteLine(details.fileReferenceID + " /* " + details.fileName + " */ = {isa = PBXFileReference; fileEncoding = 4; lastKnownFileType = " + details.lastKnownFileType + "; name = " + nameToWrite + "; path = " + pathToWrite + "; sourceTree = \"<group>\"; };");
        }

        private void WriteFileReferenceForFileGroups(AppleProjExporter.Group _group)
        {
            // Create the file references
            foreach (KeyValuePair<string, AppleProjExporter.FileDetails> fileKeyValue in _group.Files)
            {
                this.WriteFileReferenceForFile(fileKeyValue.Value);
            }

            // Iterate over any sub groups
            foreach (KeyValuePair<string, AppleProjExporter.Group> groupKeyValue in _group.Groups)
            {
                this.WriteFileReferenceForFileGroups(groupKeyValue.Value);
            }
        }

        /// <summary>
        /// Walks the whole source tree; WriteFileReferenceForFileGroups does the recursive part.
        /// </summary>
        private void WriteFileReferenceSourceFiles()
        {
            // Create the file references
            foreach (KeyValuePair<string, AppleProjExporter.FileDetails> fileKeyValue in m_sourceFileReferences.Files)
            {
                this.WriteFileReferenceForFile(fileKeyValue.Value);
            }

            // Iterate over any sub groups
            foreach(KeyValuePair<string, AppleProjExporter.Group> groupKeyValue in m_sourceFileReferences.Groups)
            {
                this.WriteFileReferenceForFileGroups(groupKeyValue.Value);
            }
        }

        /// <summary>
        /// Paths are written relative to the platform folder, from the full folder path kept in
        /// m_projectFilePaths.
        /// </summary>
        private void WriteFileReferencesProjectReferences()
        {
            foreach (KeyValuePair<String, String> projectFileReferenceKeyValue in m_projectFileReferences)
            {
                String fullPath = m_projectFilePaths[projectFileReferenceKeyValue.Key];

                String fullyQualifiedRelativePath = ExporterBase.EvaluateRelativePath(Path.Combine(outputDirectory, this.GetPlatformDirectory()), fullPath);
                fullyQualifiedRelativePath = fullyQualifiedRelativePath.Replace('\\', '/');

                WriteLine(projectFileReferenceKeyValue.Value + " /* " + projectFileReferenceKeyValue.Key + " */ = {isa = PBXFileReference; lastKnownFileType = \"wrapper.pb-project\"; name = " + projectFileReferenceKeyValue.Key + "; path = " + fullyQualifiedRelativePath + "; sourceTree = \"<group>\"; };");
            }
        }

        /// <summary>
        /// Type-2 proxies point at each referenced project's library product and are written only
        /// for Exe projects, from the set made for the target named after the project, so that name
        /// must be among the targets. Type-1 proxies point at the native target inside each
        /// referenced project; remoteGlobalIDString is left out when that ID cannot be read.
        /// </summary>
        private void WriteContainerItemProxies()
        {
            this.WriteComment("/* Begin PBXContainerItemProxy section */");
            this.PushTableture(2);

            if (GetProjectType() == ProjectType.StandardValues.Exe)
            {
                String projID = GetProjectName();
                foreach (KeyValuePair<String, String> proxyKeyValue in m_containerItemProxyIds[projID].m_Ids)
                {
                    String projName = proxyKeyValue.Key.Split('.').First();
                    WriteLine(proxyKeyValue.Value + " /* PBXContainerItemProxy */ = {");
                        PushTableture(3);
                        WriteLine("isa = PBXContainerItemProxy;");
                        WriteLine("containerPortal = " + m_projectFileReferences[proxyKeyValue.Key] + " /* " + proxyKeyValue.Key + " */;"); 
                        WriteLine("proxyType = 2;");
                        // The first app product reference in insertion order is used as the remote
                        // ID for every type-2 proxy.
                        WriteLine("remoteGlobalIDString = " + m_targetAppFileReferences.First().Value + ";");
                        WriteLine("remoteInfo = " + projName + ";");
                        PopTableture();
                    WriteLine("};");
                }
            }

            foreach (KeyValuePair<String, AppleProjExporter.idDictionaryContainer> targetKeyValue in this.m_containerItemProxyTargetDependencyIds)
            {
                foreach (KeyValuePair<String, String> proxyKeyValue in targetKeyValue.Value.m_Ids)
                {
                    String projName = proxyKeyValue.Key.Split('.').First();
                    WriteLine(proxyKeyValue.Value + " /* PBXContainerItemProxy */ = {");
                        PushTableture(3);
                        WriteLine("isa = PBXContainerItemProxy;");
                        WriteLine("containerPortal = " + m_projectFileReferences[proxyKeyValue.Key] + " /* " + proxyKeyValue.Key + " */;"); 
                        WriteLine("proxyType = 1;");
                        String targetId = XCodeProjectParser.GetNativeTargetIDForProject(m_projectFilePaths[proxyKeyValue.Key]);
                        if (targetId != AppleProjExporter.INVALID)
                        {
                            WriteLine("remoteGlobalIDString = " + targetId + ";");
                        }
                        WriteLine("remoteInfo = " + projName + ";");
                        PopTableture();
                    WriteLine("};");
                }
            }

            this.PopTableture();
            this.WriteComment("/* End PBXContainerItemProxy section */");
        }

        /// <summary>
        /// Each dependency refers to the type-1 proxy made for the same target and project key.
        /// </summary>
        private void WriteTargetDependencies()
        {
            this.WriteComment("/* Begin PBXTargetDependency section */");
            this.PushTableture(2);

            foreach (KeyValuePair<String, AppleProjExporter.idDictionaryContainer> targetKeyValue in m_containerItemProxyTargetDependencyIds)
            {
                AppleProjExporter.idDictionaryContainer container = new idDictionaryContainer();
                foreach (KeyValuePair<String, String> proxyKeyValue in targetKeyValue.Value.m_Ids)
                {
                    this.PushTableture(2);
                    String projName = proxyKeyValue.Key.Split('.').First();
                    String targetDependencyID = this.m_targetDependencyIds[targetKeyValue.Key].m_Ids[proxyKeyValue.Key];
                    WriteLine(targetDependencyID + " /* PBXTargetDependency */ = {");
                    PushTableture(3);
                        WriteLine("isa = PBXTargetDependency;");
                        WriteLine("name = " + projName + ";");
                        WriteLine("targetProxy = " + proxyKeyValue.Value + " /* PBXContainerItemProxy */;");
                        PopTableture();
                    WriteLine("};");
                    PopTableture();
                }
            }

            this.PopTableture();
            this.WriteComment("/* End PBXTargetDependency section */");
        }

        /// <summary>
        /// Each library proxy points at the type-2 proxy of the target named after the project and
        /// is placed under the built products directory.
        /// </summary>
        private void WriteReferenceProxies()
        {
            this.WriteComment("/* Begin PBXReferenceProxy section */");
            this.PushTableture(2);

            if (this.GetProjectType() == ProjectType.StandardValues.Exe)
            {
                String projectID = GetProjectName();

                foreach (KeyValuePair<String, String> projectFileReferenceKeyValue in m_projectFileReferences)
                {
                    String projectFileReferenceKey = projectFileReferenceKeyValue.Key;

                    String[] splits = projectFileReferenceKey.Split('.');
                    String projName = splits[0];

                    String lib = "lib" + projName + ".a";

                    String referenceProxyID = this.m_projectReferenceProxies[projectFileReferenceKeyValue.Key];

                    WriteLine(referenceProxyID + " /* " + lib + " */ = {");
                    PushTableture(3);
                    WriteLine("isa = PBXReferenceProxy;");
                    WriteLine("fileType = archive.ar;");
                    WriteLine("path = " + lib + ";");
                    WriteLine("remoteRef = " + m_containerItemProxyIds[projectID].m_Ids[projectFileReferenceKey] + " /* PBXContainerItemProxy */;");
                    WriteLine("sourceTree = BUILT_PRODUCTS_DIR;");
                    PopTableture();
                    WriteLine("};");
                }
            }
            this.PopTableture();
            this.WriteComment("/* End PBXReferenceProxy section */");
        }

        /// <summary>
        /// The project object links the configuration list, main group, Products group, referenced
        /// projects and targets, all using IDs made in AddProject and AddGroups.
        /// </summary>
        private void WriteProject()
        {
            this.WriteComment("/* Begin PBXProject section */");
            this.PushTableture(2);
            WriteLine(this.m_sRootObjectIdentifier + " /* Project object */ = {");
            PushTableture(3);
            WriteLine("isa = PBXProject;");
            this.WriteProjectAttributes();
            WriteLine("buildConfigurationList = " + this.m_sProjectBuildConfigurationListIdentifier + " /* Build configuration list for PBXProject \"" + this.GetProjectName() + "\" */;");
            WriteLine("compatibilityVersion = \"Xcode 3.2\";");
            WriteLine("developmentRegion = English;");
            WriteLine("hasScannedForEncodings = 0;");
            WriteLine("knownRegions = (");
            PushTableture(4);
            WriteLine("en,");
            WriteLine("Base,");
            PopTableture();
            WriteLine(");");
            WriteLine("mainGroup = " + m_sProjectMainGroupIdentifier + ";");
            WriteLine("productRefGroup = " + m_defaultGroupIds["Products"] + " /* Products */;");
            WriteLine("projectDirPath = \"\";");
            this.WriteProjectReferences();
            WriteLine("projectRoot = \"\";");
            PopTableture();
            this.WriteProjectTargets();
            WriteLine("};");
            this.WriteComment("/* End PBXProject section */");
            PopTableture();
        }

        /// <summary>
        /// Attributes are read from the first platform target; nothing is written when there is
        /// none.
        /// </summary>
        private void WriteProjectAttributes()
        {
            Target targetForIOS = this.GetFirstTargetForPlatform(this.TargetPlatform);
            if (targetForIOS == null)
            {
                return;
            }

            PushTableture(3);
            WriteLine("attributes = {");
            PushTableture(4);
            if (targetForIOS.Scratch.Get(AppleProjExporter.XCODE_IOS_LASTUPDATECHECK_KEY) != String.Empty)
            {
                WriteLine("LastUpgradeCheck = " + targetForIOS.Scratch.Get(AppleProjExporter.XCODE_IOS_LASTUPDATECHECK_KEY) + ";");
            }
            PopTableture();
            PushTableture(4);
            WriteLine("TargetAttributes = {");
            String developmentTeamKey = targetForIOS.Scratch.Get(AppleProjExporter.XCODE_IOS_DEVELOPMENT_TEAM);
            if (developmentTeamKey.Length > 0)
            {
                PushTableture(5);
                foreach (KeyValuePair<String, String> targetKeyValue in m_TargetIDs)
                {
                    WriteLine(targetKeyValue.Value + " = {");
                    PushTableture(6);
                    WriteLine("DevelopmentTeam = " + developmentTeamKey + ";");
                    PopTableture();
                    WriteLine("};");
                }
                PopTableture();
            }
                WriteLine("};");
                PopTableture();
            WriteLine("};");
            PopTableture();
        }

        /// <summary>
        /// One entry per referenced project, pairing its product group with its project file
        /// reference.
        /// </summary>
        private void WriteProjectReferences()
        {
            PushTableture(3);
            WriteLine("projectReferences = (");
                PushTableture(4);
                foreach (KeyValuePair<String, String> projectRefKeyValue in m_projectFileReferences)
                {
                    WriteLine("{");
                    PushTableture(5);
                        String productID = m_productGroupReferenceIds[projectRefKeyValue.Key];
                        WriteLine("ProductGroup = " + productID + " /* Products */;");
                        WriteLine("ProjectRef = " + projectRefKeyValue.Value + " /* " + projectRefKeyValue.Key + " */;");
                        PopTableture();
                    WriteLine("},");
                }
                PopTableture();
            WriteLine(");");
            PopTableture();                        
        }

        /// <summary>
        /// Targets are listed in m_TargetIDs order.
        /// </summary>
        private void WriteProjectTargets()
        {
            PushTableture(3);
            WriteLine("targets = (");
                PushTableture(4);
                foreach (KeyValuePair<String, String> targetKeyValue in m_TargetIDs)
                {
                    WriteLine(targetKeyValue.Value + " /* " + targetKeyValue.Key + " */,");
                }
                PopTableture();
            WriteLine(");");
            PopTableture();            
        }

        private void WriteGroups()
        {
            this.WriteComment("/* Begin PBXGroup section */");
            this.WriteGroupsDefault();
            this.WriteGroupsMain();
            this.WriteGroupsProjectReferences();
            this.WriteComment("/* End PBXGroup section */");
        }

        private void WriteGroupsDefault()
        {
            this.WriteGroupSrc();
            this.WriteGroupFrameworks();
            this.WriteGroupResources();
            if (this.GetProjectType() == ProjectType.StandardValues.Exe)
            {
                this.WriteGroupAssets();
            }
            this.WriteGroupProducts();
        }

        /// <summary>
        /// Writes one PBXGroup. The display name is the part after the last '$' of the compound
        /// name, so 'Src$Game$ui' shows as 'ui'; the ID is looked up by the full compound name,
        /// which must have been registered by AddGroupRecursive or AddGroupSrc. Sub groups are
        /// listed before files, and files show their bare names.
        /// </summary>
        private String WriteGroup(String _groupName, Dictionary<string, AppleProjExporter.FileDetails> _groupFiles, Dictionary<string, String> _groupChildren)
        {
            String actualGroupName = _groupName;

            String[] splits = _groupName.Split('$');
            if (splits.Count() > 0)
            {
                actualGroupName = splits.Last();
            }
            // Generate the Src ID
            String groupId = m_srcGroupReferenceIds[_groupName];
            this.PushTableture(2);
            if (actualGroupName.Length > 0)
            {
                WriteLine(groupId + " /* " + actualGroupName + " */ = {");
            }
            else
            {
                WriteLine(groupId + " = {");
            }
            PushTableture(3);
                WriteLine("isa = PBXGroup;");
                WriteLine("children = (");
                PushTableture(4);
                foreach (KeyValuePair<String, String> childKeyValue in _groupChildren)
                {
                    String childKey = childKeyValue.Key;

                    String[] split = childKey.Split('$');
                    // Only the display part of a child's compound name goes into the trailing
                    // comment.
                    if (childKey.Length > 0)
                    {
                        childKey = split.Last();
                    }

                    WriteLine(childKeyValue.Value + " /* " + childKey + " */,");
                }

                foreach (KeyValuePair<string, AppleProjExporter.FileDetails> fileKeyValue in _groupFiles)
                {
                    String[] splits2 = fileKeyValue.Key.Split('\\', '/');
                    String filename = splits2.Last();

                    WriteLine(fileKeyValue.Value.fileReferenceID + " /* " + filename + " */,");
                }
                PopTableture();
            WriteLine(");");
            if(actualGroupName.Length > 0)
            {
                WriteLine("name = \"" + actualGroupName + "\";");
            }
            WriteLine("sourceTree = \"<group>\";");
            PopTableture();
            WriteLine("};");
            PopTableture();

            return groupId;
        }

        /// <summary>
        /// Mirrors AddGroupRecursive: children are written before their parent, with the same
        /// '$'-joined names.
        /// </summary>
        private String WriteGroupRecursive(String _groupName, AppleProjExporter.Group _group)
        {
            Dictionary<string, String> subGroupIds = new Dictionary<String, String>();

            // Iterate over any sub groups
            foreach (KeyValuePair<string, AppleProjExporter.Group> subGroupKeyValue in _group.Groups)
            {
                String subGroupName = _groupName + "$" + subGroupKeyValue.Key;
                String subGroupId = this.WriteGroupRecursive(subGroupName, subGroupKeyValue.Value);

                subGroupIds.Add(subGroupName, subGroupId);
            }

            // Generate this group as well
            String groupId = this.WriteGroup(_groupName, _group.Files, subGroupIds);
            subGroupIds.Clear();

            return groupId;
        }

        private void WriteGroupSrc()
        {
            this.WriteGroupRecursive("Src", m_sourceFileReferences);
        }

        /// <summary>
        /// Lists the framework references and the archive references together under one group.
        /// </summary>
        private void WriteGroupFrameworks()
        {
            String frameworkId = m_defaultGroupIds["Frameworks"];
            this.PushTableture(2);
            WriteLine(frameworkId + " /* Frameworks */ = {");
            PushTableture(3);
                WriteLine("isa = PBXGroup;");
                WriteLine("children = (");
                PushTableture(4);
                foreach (KeyValuePair<String, AppleProjExporter.FrameWorkDetails> frameworkKeyValue in m_frameworkFileReferences)
                {
                    WriteLine(frameworkKeyValue.Value.targetID + " /* " + frameworkKeyValue.Key + " */,");
                }
                foreach (KeyValuePair<string, Tuple<string, string>> archiveKeyValue in m_archiveFileReferences)
                {
                    WriteLine(archiveKeyValue.Value.Item1 + " /* " + archiveKeyValue.Key + " */,");
                }
                PopTableture();
            WriteLine(");");
            WriteLine("name = Frameworks;");
            WriteLine("sourceTree = \"<group>\";");
            PopTableture();
            WriteLine("};");
            PopTableture();
        }

        /// <summary>
        /// The Resources group holds only the asset catalog; the other resources live in the Assets
        /// group.
        /// </summary>
        private void WriteGroupResources()
        {
            String resourcesID = m_defaultGroupIds["Resources"];
            this.PushTableture(2);
            WriteLine(resourcesID + " /* Resources */ = {");
            PushTableture(3);
            WriteLine("isa = PBXGroup;");
            WriteLine("children = (");
                PushTableture(4);
                if (this.GetProjectType() == ProjectType.StandardValues.Exe)
                {
                    WriteLine(m_imagesXCAssetsFileReference + " /* Images.xcassets */,");
                }
                PopTableture();
            WriteLine(");");
            WriteLine("name = Resources;");
            WriteLine("sourceTree = \"<group>\";");
            PopTableture();
            WriteLine("};");
            PopTableture();
        }

        private void WriteGroupProducts()
        {
            String productsID = m_defaultGroupIds["Products"];
            this.PushTableture(2);
            WriteLine(productsID + " /* Products */ = {");
            PushTableture(3);
            WriteLine("isa = PBXGroup;");
            WriteLine("children = (");
                PushTableture(4);
                if (this.GetProjectType() == ProjectType.StandardValues.Lib ||
                    this.GetProjectType() == ProjectType.StandardValues.Util)
                {
                    WriteLine(m_sProjectLibFileReference + " /* " + GetProjectLibName() + " */,");
                }
                else if (this.GetProjectType() == ProjectType.StandardValues.Exe)
                {
                    foreach (KeyValuePair<String, String> targetKeyValue in m_TargetIDs)
                    {
                        WriteLine(m_targetAppFileReferences[targetKeyValue.Key] + " /* " + targetKeyValue.Key + ".app */,");
                    }
                }
                PopTableture();
            WriteLine(");");
            WriteLine("name = Products;");
            WriteLine("sourceTree = \"<group>\";");
            PopTableture();
            WriteLine("};");
            PopTableture();
        }

        private void WriteGroupAssets()
        {
            if (this.GetProjectType() == ProjectType.StandardValues.Lib ||
                this.GetProjectType() == ProjectType.StandardValues.Util)
            {
                return;
            }

            if (m_resourceFileReferences.Files.Any() || m_resourceFileReferences.Groups.Any())
            {
                this.WriteGroupRecursive("Assets", m_resourceFileReferences);
            }
        }

        /// <summary>
        /// The main group lists the default groups in the order they were added (Src, Frameworks,
        /// Resources, Products, then Assets when present), followed by referenced project files
        /// sorted by name and then by ID.
        /// </summary>
        private void WriteGroupsMain()
        {
            this.PushTableture(2);
            WriteLine(this.m_sProjectMainGroupIdentifier + " = {");
            PushTableture(3);
            WriteLine("isa = PBXGroup;");
            WriteLine("children = (");
                PushTableture(4);
                foreach (KeyValuePair<String, String> groupKeyValue in m_defaultGroupIds)
                {
                    WriteLine(groupKeyValue.Value + " /* " + groupKeyValue.Key + " */,");
                }
                foreach (Tuple<String, String> kvPair in m_projectFileReferences.Select(kv => Tuple.Create(kv.Key, kv.Value)).OrderBy(x => x).ToList())
                {
                    WriteLine(kvPair.Item2 + " /* " + kvPair.Item1 + " */,");
                }
                PopTableture();
            WriteLine(");");
            WriteLine("sourceTree = \"<group>\";");
            PopTableture();
            WriteLine("};");
            PopTableture();
        }

        /// <summary>
        /// Each referenced project gets a Products group whose only child is its library reference
        /// proxy.
        /// </summary>
        private void WriteGroupsProjectReferences()
        {
            foreach (KeyValuePair<String, String> projectFileReferenceKeyValue in m_projectReferenceProxies)
            {
                String projectFileReference = projectFileReferenceKeyValue.Key;

                String[] splits = projectFileReference.Split('.');
                String projName = splits[0];

                String lib = "lib" + projName + ".a";

                String groupReferenceID = m_productGroupReferenceIds[projectFileReference];

                // Products group
                {
                    this.PushTableture(2);
                    WriteLine(groupReferenceID + " /* Products */ = {");
                    PushTableture(3);
                    WriteLine("isa = PBXGroup;");
                    WriteLine("children = (");
                    PushTableture(4);
                    WriteLine(projectFileReferenceKeyValue.Value + " /* " + lib + " */,");
                    PopTableture();
                    WriteLine(");");
                    WriteLine("name = Products;");
                    WriteLine("sourceTree = \"<group>\";");
                    PopTableture();
                    WriteLine("};");
                    PopTableture();
                }
            }
        }

        private void WriteBuildConfigurations()
        {
            this.WriteComment("/* Begin XCBuildConfiguration section */");

            this.WriteBuildConfigurationsProjectConfigurations();
            this.WriteBuildConfigurationsTargetConfigurations();

            this.WriteComment("/* End XCBuildConfiguration section */");
        }

        private void WriteBuildConfigurationsProjectConfigurations()
        {
            // Iterate over the build variants
            foreach(ProjectGenerator.Independent.Target build_variant in this.Project.Targets)
            {
                if (IsTargetToBeExported(build_variant))
                {
                    this.PushTableture(2);
                    String configID = m_projectBuildConfigIds.m_Ids[build_variant.Config];
                    WriteLine(configID + " /* " + build_variant.Config + " */ = {");
                    this.WriteBuildConfigurationProjectBuildSettings("\"$(TARGET_NAME)\"", build_variant);
                        WriteLine("};");
                    this.PopTableture();
                }
            }
        }

        /// <summary>
        /// For each target and variant, the config ID is found by searching that target's
        /// ID-to-config map for the variant's config name; the first match wins.
        /// </summary>
        private void WriteBuildConfigurationsTargetConfigurations()
        {
            // Iterate over the targets
            foreach (KeyValuePair<String, String> target in m_TargetIDs)
            {
                AppleProjExporter.idDictionaryContainer container = m_targetBuildConfigIds[target.Key];

                // Iterate over the build variants.
                foreach(ProjectGenerator.Independent.Target buildVariant in Project.Targets)
                {
                    if (IsTargetToBeExported(buildVariant))
                    {
                        this.PushTableture(2);

                        String configID = "";
                        foreach (KeyValuePair<string, String> containerKeyValue in container.m_Ids)
                        {
                            if (containerKeyValue.Value == buildVariant.Config)
                            {
                                configID = containerKeyValue.Key;
                                break;
                            }
                        }
                        WriteLine(configID + " /* " + buildVariant.Config + " */ = {");
                        this.WriteBuildConfigurationTargetBuildSettings(target.Key, buildVariant);
                        WriteLine("};");
                        this.PopTableture();
                    }
                }
            }
        }

        /// <summary>
        /// Writes the project-level buildSettings for one variant. The architecture flags and extra
        /// linker flags come from the first platform target, while product name, deployment target,
        /// include and library paths, force includes and compiler options come from the variant
        /// itself.
        /// </summary>
        private void WriteBuildConfigurationProjectBuildSettings(String _product_name, Target _target)
        {
            PushTableture(3);
            WriteLine("isa = XCBuildConfiguration;");
            WriteLine("buildSettings = {");
            PushTableture(4);
            Target targetForIOS = this.GetFirstTargetForPlatform(TargetPlatform);

            // ARCHS
            if (TargetPlatform == Platform.IOS)
            {
                // Both flags true give armv7 and arm64; one true gives that architecture alone;
                // neither gives the standard set.
                String armv7 = targetForIOS.Scratch.Get(AppleProjExporter.XCODE_IOS_ARCHITECTURE_32BIT_SUPPORT_KEY);
                String arm64 = targetForIOS.Scratch.Get(AppleProjExporter.XCODE_IOS_ARCHITECTURE_64BIT_SUPPORT_KEY);
                if (armv7.Equals("true", StringComparison.OrdinalIgnoreCase) && arm64.Equals("true", StringComparison.OrdinalIgnoreCase))
                {
                    //both supported so this is correct.
                    WriteLine("ARCHS = (");
                    PushTableture(5);
                    WriteLine("armv7,");
                    WriteLine("arm64,");
                    PopTableture();
                    WriteLine(");");
                }
                else if (arm64.Equals("true", StringComparison.OrdinalIgnoreCase))
                {
                    //just arm64 so set for arm64 only.
                    WriteLine("ARCHS = arm64;");
                }
                else if (armv7.Equals("true", StringComparison.OrdinalIgnoreCase))
                {
                    //just armv7 so set for armv7 only.
                    WriteLine("ARCHS = armv7;");
                }
                else
                {
                    //fill in the gap with default arch set.
                    WriteLine("ARCHS = \"$(ARCHS_STANDARD)\";");
                }
            }

            // IMAGES.XCASSETS FIELDS
            if (this.GetProjectType() == ProjectType.StandardValues.Exe)
            {
                WriteLine("ASSETCATALOG_COMPILER_APPICON_NAME = AppIcon;");
                WriteLine("ASSETCATALOG_COMPILER_LAUNCHIMAGE_NAME = LaunchImage;");
            }
            if (this.GetProjectType() == ProjectType.StandardValues.Lib ||
                this.GetProjectType() == ProjectType.StandardValues.Util)
            {
                WriteLine("SKIP_INSTALL = YES;");
            }

            // REQUIRED FIELDS
            WriteLine("ALWAYS_SEARCH_USER_PATHS = NO;");
            WriteLine("PRODUCT_NAME = \"" + _target.XCodeSettings.IOSProductName + "\";");
            if (TargetPlatform == Platform.IOS)
            {
                WriteLine("\"CODE_SIGN_IDENTITY[sdk=iphoneos*]\" = \"iPhone Developer\";");
                WriteLine("IPHONEOS_DEPLOYMENT_TARGET = " + _target.XCodeSettings.IOSDeploymentTarget + ";");
                WriteLine("SDKROOT = iphoneos;");
                WriteLine("TARGETED_DEVICE_FAMILY = \"1,2\";");
            }
            else if (TargetPlatform == Platform.OSX)
            {
                WriteLine("CODE_SIGN_IDENTITY = \"-\";");
                WriteLine("MACOSX_DEPLOYMENT_TARGET  = " + _target.XCodeSettings.OSXDeploymentTarget + ";");
                WriteLine("SDKROOT = macosx;");
            }

            WriteLine("VALIDATE_PRODUCT = YES;");

            // COMMON FLAGS
            WriteLine("OTHER_LDFLAGS = (");
            WriteLine("\"-dead_strip\",");
            if (targetForIOS.ScratchList.Contains(AppleProjExporter.XCODE_IOS_ADDITIONAL_LINKER_FLAGS))
            {
                var linkerFlags = targetForIOS.ScratchList.Get(AppleProjExporter.XCODE_IOS_ADDITIONAL_LINKER_FLAGS);
                foreach (String linkerFlag in linkerFlags)
                {
                    WriteLine("\"" + linkerFlag + "\",");
                }
            }
            WriteLine(");");

            // Each force include becomes a '-include' flag followed by its path; the C++ flags
            // reuse the C flags.
            WriteLine("OTHER_CFLAGS = (");
            PushTableture(5);
            WriteLine("\"-fshort-wchar\",");
            foreach (String include in _target.Settings.Compiler.ForceIncludes)
            {
                WriteLine("\"-include\",");
                WriteLine("\"" + include + "\",");
            }
            PopTableture();
            WriteLine(");");
            WriteLine("OTHER_CPLUSPLUSFLAGS = (");
            PushTableture(5);
            WriteLine("\"$(OTHER_CFLAGS)\",");
            PopTableture();
            WriteLine(");");
            WriteLine("HEADER_SEARCH_PATHS = (");    
            PushTableture(5);
            WriteLine("\"$(inherited)\",");
            WriteLine("/Applications/Xcode.app/Contents/Developer/Toolchains/XcodeDefault.xctoolchain/usr/include,");
            foreach(String includePath in _target.Settings.General.IncludePath)
            {
                WriteLine("\"" + includePath + "\",");
            }
            foreach (String includeDir in _target.Settings.Compiler.AdditionalIncludeDirectories)
            {
                WriteLine("\"" + includeDir + "\",");
            }
            PopTableture();
            WriteLine(");");
            WriteLine("LIBRARY_SEARCH_PATHS = (");
            PushTableture(5);
            WriteLine("\"$(inherited)\",");
            foreach (String libraryDir in _target.Settings.Linker.AdditionalLibraryDirectories)
            {
                WriteLine("\"" + libraryDir + "\",");
            }
            PopTableture();
            WriteLine(");");

            // COMPILER OPTIONS
            WriteBuildConfigurationBuildSettingsClangSettings();
            WriteBuildConfigurationBuildSettingsClangWarnings();
            WriteBuildConfigurationBuildSettingsGCCSettings(_target);
            WriteBuildConfigurationBuildSettingsGCCWarnings();

            PopTableture();
            WriteLine("};");
            WriteLine("name = " + _target.Config + ";");
            PopTableture();
        }

        private void WriteBuildConfigurationBuildSettingsClangSettings()
        {
            WriteLine("CLANG_CXX_LANGUAGE_STANDARD = \"gnu++0x\";");
            WriteLine("CLANG_CXX_LIBRARY = \"libc++\";");
            WriteLine("CLANG_ENABLE_MODULES = YES;");
            WriteLine("CLANG_ENABLE_OBJC_ARC = YES;");
        }

        private void WriteBuildConfigurationBuildSettingsClangWarnings()
        {
            PushTableture(4);
            WriteLine("CLANG_WARN_BOOL_CONVERSION = YES;");
            WriteLine("CLANG_WARN_CONSTANT_CONVERSION = YES;");
            WriteLine("CLANG_WARN_DIRECT_OBJC_ISA_USAGE = YES_ERROR;");
            WriteLine("CLANG_WARN_EMPTY_BODY = YES;");
            WriteLine("CLANG_WARN_ENUM_CONVERSION = YES;");
            WriteLine("CLANG_WARN_INT_CONVERSION = YES;");
            WriteLine("CLANG_WARN_OBJC_ROOT_CLASS = YES_ERROR;");
            WriteLine("CLANG_WARN_UNREACHABLE_CODE = YES;");
            WriteLine("CLANG_WARN__DUPLICATE_METHOD_MATCH = YES;");
            PopTableture();
        }

        /// <summary>
        /// Maps the optimisation setting: 'Full' gives 3, 'MaxSpeed' gives s, anything else
        /// including an empty value gives 0, compared without regard to case.
        /// </summary>
        private String GetOptmizationLevelFromTarget(ProjectGenerator.Independent.Target _target)
        {
            // Grab Optimisation from XML.
            String opt = _target.Settings.Compiler.Optimization;
            if (!String.IsNullOrEmpty(opt))
            {
                // Convert to OSX Equiv
                if (opt.Equals("Full", StringComparison.OrdinalIgnoreCase))
                {
                    return "3";
                }
                else if (opt.Equals("MaxSpeed", StringComparison.OrdinalIgnoreCase))
                {
                    return "s";
                }
            }

            return "0";
        }

        /// <summary>
        /// Warnings-as-errors follows the variant's compiler setting; each preprocessor definition
        /// is quoted, and '$(inherited)' comes last.
        /// </summary>
        private void WriteBuildConfigurationBuildSettingsGCCSettings(Target _target)
        {
            PushTableture(4);
            WriteLine("GCC_C_LANGUAGE_STANDARD = gnu99;");
            WriteLine("GCC_DYNAMIC_NO_PIC = NO;");
            WriteLine("GCC_NO_COMMON_BLOCKS = YES;");
            WriteLine("GCC_OPTIMIZATION_LEVEL = " + GetOptmizationLevelFromTarget(_target) + ";");
            WriteLine("GCC_SYMBOLS_PRIVATE_EXTERN = NO;");
            // Set Warnings As Errors...
            WriteLine("GCC_TREAT_WARNINGS_AS_ERRORS = " + ((_target.Settings.Compiler.TreatWarningsAsErrors) ? "YES;" : "NO;"));
            // Hardcoding this off because it screws with breakpoints when using shared libs in debug. [Not publically available parameter]
            WriteLine("GCC_INLINES_ARE_PRIVATE_EXTERN = NO;");
            WriteLine("GCC_PREPROCESSOR_DEFINITIONS = (");
            PushTableture(5);

            foreach (String definition in _target.Settings.Compiler.PreprocessorDefinitions)
            {
                WriteLine("\"" + definition + "\"" + ",");
            }
            WriteLine("\t\"$(inherited)\",");
            PopTableture();
            WriteLine(");");
            PopTableture();
        }

        private void WriteBuildConfigurationBuildSettingsGCCWarnings()
        {
            PushTableture(4);
            WriteLine("GCC_WARN_64_TO_32_BIT_CONVERSION = YES;");
            WriteLine("GCC_WARN_ABOUT_RETURN_TYPE = YES_ERROR;");
            WriteLine("GCC_WARN_UNDECLARED_SELECTOR = YES;");
            WriteLine("GCC_WARN_UNINITIALIZED_AUTOS = YES_AGGRESSIVE;");
            WriteLine("GCC_WARN_UNUSED_FUNCTION = YES;");
            WriteLine("GCC_WARN_UNUSED_VARIABLE = YES;");
            PopTableture();
        }

        /// <summary>
        /// _product_name receives the target name, so INFOPLIST_FILE names the
        /// '&lt;target&gt;.plist' written by CreateXCodeProjTargetPLists. Framework search paths
        /// appear only when the variant's settings list them.
        /// </summary>
        private void WriteBuildConfigurationTargetBuildSettings(String _product_name, Target _target)
        {
            PushTableture(3);
            WriteLine("isa = XCBuildConfiguration;");
            WriteLine("buildSettings = {");
            PushTableture(4);
            WriteLine("ALWAYS_SEARCH_USER_PATHS = NO;");
            WriteLine("ASSETCATALOG_COMPILER_APPICON_NAME = AppIcon;");
            WriteLine("INFOPLIST_FILE = " + _product_name + ".plist;");
            if (TargetPlatform == Platform.IOS)
            {
                WriteLine("LD_RUNPATH_SEARCH_PATHS = \"$(inherited) @executable_path/Frameworks\";");
                WriteLine("\"CODE_SIGN_IDENTITY[sdk=iphoneos*]\" = \"iPhone Developer\";");
            }
            else if (TargetPlatform == Platform.OSX)
            {
                WriteLine("LD_RUNPATH_SEARCH_PATHS = \"$(inherited) @executable_path/../Frameworks @loader_path/../Frameworks\";");
                WriteLine("CODE_SIGN_IDENTITY = \"-\";");
                WriteLine("COMBINE_HIDPI_IMAGES = YES;");
            }
            WriteLine("PRODUCT_NAME = \"" + _target.XCodeSettings.IOSProductName + "\";");
            WriteLine("PRODUCT_BUNDLE_IDENTIFIER = \"com.dalmerex.$(PRODUCT_NAME:rfc1034identifier)\";");
            String enableBitCodeKey = _target.Scratch.Get(AppleProjExporter.XCODE_IOS_ENABLE_BIT_CODE);
            if (enableBitCodeKey == String.Empty || enableBitCodeKey.Equals("no", StringComparison.OrdinalIgnoreCase))
            {
                WriteLine("ENABLE_BITCODE = NO;");
            }
            WriteLine("HEADER_SEARCH_PATHS = (");
            PushTableture(5);
            WriteLine("\"$(inherited)\",");
            WriteLine("/Applications/Xcode.app/Contents/Developer/Toolchains/XcodeDefault.xctoolchain/usr/include,");
            foreach(String includePath in _target.Settings.General.IncludePath)
            {
                WriteLine("\"" + includePath + "\",");
            }
            foreach (String includeDir in _target.Settings.Compiler.AdditionalIncludeDirectories)
            {
                WriteLine("\"" + includeDir + "\",");
            }
            PopTableture();
            WriteLine(");");

            if (_target.ScratchList.Contains(AppleProjExporter.XCODE_IOS_ADDITIONAL_FRAMEWORK_SEARCH_PATHS_KEY))
            {
                ICollection<String> frameworkSearchPaths = _target.ScratchList.Get(AppleProjExporter.XCODE_IOS_ADDITIONAL_FRAMEWORK_SEARCH_PATHS_KEY);
                WriteLine("FRAMEWORK_SEARCH_PATHS = (");
                PushTableture(5);
                WriteLine("\"$(inherited)\",");
                foreach (String searchPath in frameworkSearchPaths)
                {
                    WriteLine("\"" + searchPath + "\",");
                }
                PopTableture();
                WriteLine(");");
            }

            WriteLine("LIBRARY_SEARCH_PATHS = (");
            PushTableture(5);
            WriteLine("\"$(inherited)\",");
            foreach (String libraryDir in _target.Settings.Linker.AdditionalLibraryDirectories)
            {
                WriteLine("\"" + libraryDir + "\",");
            }
            PopTableture();
            WriteLine(");");
            PopTableture();
            WriteLine("};");
            WriteLine("name = " + _target.Config + ";");
            PopTableture();

        }

        private void WriteConfigurationLists()
        {
            this.WriteComment("/* Begin XCConfigurationList section */");

            this.WriteConfigurationListProject();
            this.WriteConfigurationListTargets();

            this.WriteComment("/* End XCConfigurationList section */");
        }

        /// <summary>
        /// Lists project configuration IDs in the order the variants were added.
        /// </summary>
        private void WriteConfigurationListProject()
        {
            PushTableture(2);
            WriteLine(this.m_sProjectBuildConfigurationListIdentifier + " /* Build configuration list for PBXProject \"" + this.GetProjectName() + "\" */ = {");
            PushTableture(3);
            WriteLine("isa = XCConfigurationList;");
            WriteLine("buildConfigurations = (");
            PushTableture(4);
            foreach (KeyValuePair<String, String> configKeyValue in m_projectBuildConfigIds.m_Ids)
            {
                WriteLine(configKeyValue.Value + " /* " + configKeyValue.Key + " */,");
            }
            PopTableture();
            WriteLine(");");
            PopTableture();
            WriteLine("};");
            PopTableture();
        }

        /// <summary>
        /// Keys of each target map are IDs and values config names, which is why the key is written
        /// first here.
        /// </summary>
        private void WriteConfigurationListTargets()
        {
            foreach (KeyValuePair<String, AppleProjExporter.idDictionaryContainer> targetConfigKeyValue in m_targetBuildConfigIds)
            {
                PushTableture(2);
                String configID = m_configurationListIDs[targetConfigKeyValue.Key];

                WriteLine(configID + " /* Build configuration list for PBXNativeTarget \"" + targetConfigKeyValue.Key + "\" */ = {");
                PushTableture(3);
                WriteLine("isa = XCConfigurationList;");
                WriteLine("buildConfigurations = (");
                PushTableture(4);
                foreach (KeyValuePair<String, String> configKeyValue in targetConfigKeyValue.Value.m_Ids)
                {
                    WriteLine(configKeyValue.Key + " /* " + configKeyValue.Value + " */,");
                }
                PopTableture();
                WriteLine(");");
                PopTableture();
                WriteLine("};");
                PopTableture();
            }
        }

        /// <summary>
        /// For each target of the first platform target, writes its source and framework build
        /// files, plus assets, resources, libraries and archives for Exe, or the library and header
        /// build files for Lib and Util.
        /// </summary>
        private void WriteBuildFiles()
        {
            this.WriteComment("/* Begin PBXBuildFile section */");
            Target bvIOS = this.GetFirstTargetForPlatform(TargetPlatform);
            if (bvIOS != null)
            {
                foreach (String targetName in bvIOS.XCodeSettings.Targets)
                {
                    this.WriteBuildFileFiles(targetName);
                    this.WriteBuildFileFrameworks(targetName);
                    if (this.GetProjectType() == ProjectType.StandardValues.Exe)
                    {
                        this.WriteBuildFileImagesXCAssets(targetName);
                        this.WriteBuildFileResources(targetName);
                        this.WriteBuildFileLibReferences(targetName);
                        this.WriteBuildFileArchives(targetName);
                    }
                    if (this.GetProjectType() == ProjectType.StandardValues.Lib ||
                        this.GetProjectType() == ProjectType.StandardValues.Util)
                    {
                        this.WriteBuildFileProjectLibReference();
                        this.WriteBuildFileProjectLibHeaderReference();
                    }
                }
            }
            this.WriteComment("/* End PBXBuildFile section */");
        }

        private void WriteBuildFileSourceFile(String _buildKey, String _filename, String _fileRef)
        {
            this.WriteLine(_buildKey + " /* " + _filename + " in Sources */ = {isa = PBXBuildFile; fileRef = " + _fileRef + " /* " + _filename + " */; };");
        }

        private void WriteBuildFileResourceFile(String _buildKey, String _filename, String _fileRef)
        {
            this.WriteLine(_buildKey + " /* " + _filename + " in Resources */ = {isa = PBXBuildFile; fileRef = " + _fileRef + " /* " + _filename + " */; };");
        }

        private void WriteBuildFileFilesForGroup(AppleProjExporter.Group srcGroup, AppleProjExporter.Group dstGroup, AppleProjExporter.WriteBuildFileCallback _callback)
        {
            // Create the file references
            foreach (KeyValuePair<string, AppleProjExporter.FileDetails> fileKeyValue in dstGroup.Files)
            {
                String buildKey = srcGroup.GetId(fileKeyValue.Value.fileName);
                _callback(fileKeyValue.Value.fileReferenceID, fileKeyValue.Key, buildKey);
            }

            // Iterate over any sub groups
            foreach (KeyValuePair<string, AppleProjExporter.Group> groupKeyValue in dstGroup.Groups)
            {
                this.WriteBuildFileFilesForGroup(srcGroup, groupKeyValue.Value, _callback);
            }
        }

        private void WriteBuildFileFiles(String targetName)
        {
            this.PushTableture(1);
            this.WriteBuildFileFilesForGroup(m_sourceFileReferences, m_buildFileSourceIds[targetName], this.WriteBuildFileSourceFile);
            this.PopTableture();
        }

        private void WriteBuildFileFrameworks(String targetName)
        {
            this.PushTableture(1);

            AppleProjExporter.idDictionaryContainer frameworkIds = m_buildFileFrameworkIds[targetName];
            foreach (KeyValuePair<String, AppleProjExporter.FrameWorkDetails> frameworkKeyValue in m_frameworkFileReferences)
            {
                String frameworkId = frameworkIds.m_Ids[frameworkKeyValue.Key];
                WriteLine(frameworkId + " /* " + frameworkKeyValue.Key + ".framework in Frameworks */ = {isa = PBXBuildFile; fileRef = " + frameworkKeyValue.Value.targetID + " /* " + frameworkKeyValue.Key + ".framework */; };");
            }

            this.PopTableture();
        }

        private void WriteBuildFileImagesXCAssets(String targetName)
        {
            if (this.GetProjectType() == ProjectType.StandardValues.Exe)
            {
                this.PushTableture(1);
                String imagesXCAssetsBuildFileReference = m_imagesXCAssetsBuildFileReferences[targetName];
                WriteLine(imagesXCAssetsBuildFileReference + " /* Images.xcassets in Resources */ = {isa = PBXBuildFile; fileRef = " + m_imagesXCAssetsFileReference + " /* Images.xcassets */; };");
                this.PopTableture();
            }
        }

        private void WriteBuildFileResources(String targetName)
        {
            if (this.GetProjectType() == ProjectType.StandardValues.Exe)
            {
                this.PushTableture(1);
                this.WriteBuildFileFilesForGroup(m_resourceFileReferences, m_buildFileResourceIds[targetName], this.WriteBuildFileResourceFile);
                this.PopTableture();
            }
        }

        /// <summary>
        /// Same '_psc' filter as AddBuildFileLibReferences; the fileRef written is the library's
        /// reference proxy ID.
        /// </summary>
        private void WriteBuildFileLibReferences(String targetName)
        {
            PushTableture(1);

            foreach (KeyValuePair<String, String> fileRefKeyValue in m_projectReferenceProxies)
            {
                String[] splits = fileRefKeyValue.Key.Split('.');
                String projName = splits[0];

                String lib = "lib" + projName + ".a";
                if (lib.ToLower().Contains("_psc") == false)
                {
                    String libBuildId = m_buildFileLibIds[targetName][lib];
                    WriteLine(libBuildId + " /* " + lib + " in Frameworks */ = {isa = PBXBuildFile; fileRef = " + fileRefKeyValue.Value + " /* " + lib + " */; };");
                }
            }

            PopTableture();
        }

        private void WriteBuildFileArchives(String targetName)
        {
            PushTableture(1);

            foreach (KeyValuePair<String, Tuple<String, String>> archiveKeyValue in m_archiveFileReferences)
            {
                String archiveRef = archiveKeyValue.Key;
                String archiveBuildId = m_buildFileLibIds[targetName][archiveRef];
                WriteLine(archiveBuildId + " /* " + archiveRef + " in Frameworks */ = {isa = PBXBuildFile; fileRef = " + archiveKeyValue.Value.Item1 + " /* " + archiveRef + " */; };");
            }

            PopTableture();
        }

        private void WriteBuildFileProjectLibReference()
        {
            PushTableture(1);
            WriteLine(m_sBuildFileProjectLibId + " /* " + GetProjectLibName() + " in Frameworks */ = {isa = PBXBuildFile; fileRef = " + m_sProjectLibFileReference + " /* " + GetProjectLibName() + " */; };");
            PopTableture();
        }

        /// <summary>
        /// The header test is repeated so nothing is written when the ID was never made; the
        /// header's reference is found in the source tree by its full path.
        /// </summary>
        private void WriteBuildFileProjectLibHeaderReference()
        {
            String headerName = GetProjectName() + ".h";

            // Check to see if it exists first
            if (System.IO.File.Exists(System.IO.Path.GetDirectoryName(Project.Path) + "\\" + headerName) == false)
            {
                return;
            }

            PushTableture(1);
            WriteLine(m_sBuildFileProjectLibHeaderId + " /* " + headerName + " in CopyFiles */ = {isa = PBXBuildFile; fileRef = " + m_sourceFileReferences.GetId(Path.Combine(Path.GetDirectoryName(Project.Path), headerName)) + " /* " + headerName + " */; };");
            PopTableture();
        }

        /// <summary>
        /// Copies the project header into include/&lt;product name&gt; at build time; skipped when
        /// no header build file was made.
        /// </summary>
        private void WriteCopyFilesBuildPhase()
        {
            if (m_sBuildFileProjectLibHeaderId == AppleProjExporter.INVALID)
            {
                return;
            }

            this.WriteComment("/* Begin PBXCopyFilesBuildPhase section */");
            PushTableture(2);
            WriteLine(m_sCopyFileBuildPhaseID + " /* CopyFiles */ = {");
            PushTableture(3);
            WriteLine("isa = PBXCopyFilesBuildPhase;");
            WriteLine("buildActionMask = 2147483647;");
            WriteLine("dstPath = \"include/$(PRODUCT_NAME)\";");
            WriteLine("dstSubfolderSpec = 16;");
            WriteLine("files=  (");
                PushTableture(4);

                String header = GetProjectName() + ".h";
                WriteLine(m_sBuildFileProjectLibHeaderId + " /* " + header + " in CopyFiles */,");

                PopTableture();
            WriteLine(");");
            WriteLine("runOnlyForDeploymentPostprocessing = 0;");
            PopTableture();
                WriteLine("};");
            PopTableture();
            this.WriteComment("/* End PBXCopyFilesBuildPhase section */");
        }

        /// <summary>
        /// Each target's phase lists .psc build files first, then C, C++, Objective-C and
        /// Objective-C++ ones, by two passes over that target's build file tree.
        /// </summary>
        private void WriteSourcesBuildPhase()
        {
            this.WriteComment("/* Begin PBXSourcesBuildPhase section */");
            this.PushTableture(2);
            foreach (KeyValuePair<String, String> targetKeyValue in m_TargetIDs)
            {
                String targetID = m_sourcesBuildPhaseIds[targetKeyValue.Key];
                WriteLine(targetID + " /* Sources */ = {");
                PushTableture(3);
                WriteLine("isa = PBXSourcesBuildPhase;");
                WriteLine("buildActionMask = 2147483647;");
                WriteLine("files = (");
                PushTableture(4);

                FileType[] extensions = { FileType.Psc };
                m_buildFileSourceIds[targetKeyValue.Key].Enumerate(this.SourceBuildPhaseCallback, extensions);

                FileType[] extensions2 = { FileType.C, FileType.Cpp, FileType.M, FileType.MM};
                m_buildFileSourceIds[targetKeyValue.Key].Enumerate(this.SourceBuildPhaseCallback, extensions2);

                PopTableture();
                WriteLine(");");
                WriteLine("runOnlyForDeploymentPostprocessing = 0;");
                PopTableture();
                WriteLine("};");
            }

            this.PopTableture();
            this.WriteComment("/* End PBXSourcesBuildPhase section */");
        }

        /// <summary>
        /// Every target lists the asset catalog; only the _assets target also lists the resource
        /// build files. When no _assets target exists its name is INVALID and no target matches.
        /// </summary>
        private void WriteResourcesBuildPhase()
        {
            if (this.GetProjectType() == ProjectType.StandardValues.Lib ||
                this.GetProjectType() == ProjectType.StandardValues.Util)
            {
                return;
            }

            this.WriteComment("/* Begin PBXResourcesBuildPhase section */");
            this.PushTableture(2);
            foreach (KeyValuePair<String, String> targetKeyValue in m_TargetIDs)
            {
                String targetID = m_resourcesBuildPhaseIds[targetKeyValue.Key];
                WriteLine(targetID + " /* Resources */ = {");
                PushTableture(3);
                WriteLine("isa = PBXResourcesBuildPhase;");
                WriteLine("buildActionMask = 2147483647;");
                WriteLine("files = (");
                PushTableture(4);
                String imagesXCAssetsReference = m_imagesXCAssetsBuildFileReferences[targetKeyValue.Key];
                WriteLine(imagesXCAssetsReference + " /* Images.xcassets in Resources */,");

                if(targetKeyValue.Key == m_sTargetWithAssetsName)
                {
                    FileType[] extensions = { };
                    m_buildFileResourceIds[targetKeyValue.Key].Enumerate(this.ResourceBuildPhaseCallback, extensions);
                }
                
                PopTableture();
                WriteLine(");");
                WriteLine("runOnlyForDeploymentPostprocessing = 0;");
                PopTableture();
                WriteLine("};");
            }

            this.PopTableture();
            this.WriteComment("/* End PBXResourcesBuildPhase section */");
        }

        /// <summary>
        /// Frameworks come first, then libraries and archives; the library map is read only when it
        /// has entries, which it does only for Exe projects.
        /// </summary>
        private void WriteFrameworksBuildPhase()
        {
            this.WriteComment("/* Begin PBXFrameworksBuildPhase section */");
            this.PushTableture(2);
            foreach (KeyValuePair<String, String> targetKeyValue in m_TargetIDs)
            {
                String targetID = m_frameworkBuildPhaseIds[targetKeyValue.Key];
                WriteLine(targetID + " /* Frameworks */ = {");
                PushTableture(3);
                WriteLine("isa = PBXFrameworksBuildPhase;");
                WriteLine("buildActionMask = 2147483647;");
                WriteLine("files = (");
                PushTableture(4);
                AppleProjExporter.idDictionaryContainer frameworkIds = m_buildFileFrameworkIds[targetKeyValue.Key];
                foreach (KeyValuePair<String, String> frameworkKeyValue in frameworkIds.m_Ids)
                {
                    WriteLine(frameworkKeyValue.Value + " /* " + frameworkKeyValue.Key + ".framework in Frameworks */,");
                }

                if (m_buildFileLibIds.Count() > 0)
                {
                    foreach(KeyValuePair<String, String> libBuildFileKeyValue in m_buildFileLibIds[targetKeyValue.Key])
                    {
                        WriteLine(libBuildFileKeyValue.Value + " /* " + libBuildFileKeyValue.Key + " in Frameworks */,");
                    }
                }
                PopTableture();
                WriteLine(");");
                WriteLine("runOnlyForDeploymentPostprocessing = 0;");
                PopTableture();
                WriteLine("};");
            }

            this.PopTableture();
            this.WriteComment("/* End PBXFrameworksBuildPhase section */");
        }

        private void WriteBuildRules()
        {
            this.WriteComment("/* Begin PBXBuildRule section */");
            this.WriteBuildRulePSCRule();
            this.WriteComment("/* End PBXBuildRule section */");
        }

        /// <summary>
        /// One rule per target that runs a code generator script over each .psc file from that
        /// file's folder and declares '&lt;name&gt;_parser.h' as its output.
        /// </summary>
        private void WriteBuildRulePSCRule()
        {
            PushTableture(2);
            Target targetForIOS = this.GetFirstTargetForPlatform(this.TargetPlatform);
            if (targetForIOS != null)
            {
                foreach (String targetName in targetForIOS.XCodeSettings.Targets)
                {
                    String pscID = m_buildRules[targetName];
                    WriteLine(pscID + " /* PBXBuildRule */ = {");
                        PushTableture(3);
                        WriteLine("isa = PBXBuildRule;");
                        WriteLine("compilerSpec = com.apple.compilers.proxy.script;");
                        WriteLine("filePatterns = \"*.psc\";");
                        WriteLine("fileType = pattern.proxy;");
                        WriteLine("isEditable = 1;");
                        WriteLine("outputFiles = (");
                        {
                            PushTableture(4);
                            WriteLine("\"$(INPUT_FILE_DIR)/$(INPUT_FILE_BASE)_parser.h\",");
                            PopTableture();
                        }
                        WriteLine(");");
                        WriteLine("script = \"pushd ${INPUT_FILE_DIR}\\n${RAGE_DIR}/../tools/bin/parCodeGen/parCodeGen ${INPUT_FILE_NAME}\\npopd\";");
                        PopTableture();
                    WriteLine("};");
                }
            }
            PopTableture();
        }

        /// <summary>
        /// Each native target links its configuration list, its build phases (Sources, Frameworks
        /// and, for Exe, Resources), its build rule, its dependencies and its product reference;
        /// the product type follows the project type.
        /// </summary>
        private void WriteNativeTargets()
        {
            this.WriteComment("/* Begin PBXNativeTarget section */");
            ProjectType.StandardValues projectType = this.GetProjectType();
            foreach (KeyValuePair<String, String> targetKeyValue in m_TargetIDs)
            {
                this.PushTableture(2);
                WriteLine(targetKeyValue.Value + " /* " + targetKeyValue.Key + " */ = {");
                PushTableture(3);
                    WriteLine("isa = PBXNativeTarget;");
                    WriteLine("buildConfigurationList = " + m_configurationListIDs[targetKeyValue.Key] + " /* Build configuration list for PBXNativeTarget \"" + targetKeyValue.Key + "\" */;");
                    WriteLine("buildPhases = (");
                    {
                        PushTableture(4);
                        WriteLine(m_sourcesBuildPhaseIds[targetKeyValue.Key] + " /* Sources */,");
                        WriteLine(m_frameworkBuildPhaseIds[targetKeyValue.Key] + " /* Frameworks */,");
                        if (this.GetProjectType() == ProjectType.StandardValues.Exe)
                        {
                            WriteLine(m_resourcesBuildPhaseIds[targetKeyValue.Key] + " /* Resources */,");
                        }
                        PopTableture();
                    }
                    WriteLine(");");
                    WriteLine("buildRules = (");
                    {
                        PushTableture(4);
                        WriteLine(m_buildRules[targetKeyValue.Key] + " /* PBXBuildRule */,");
                        PopTableture();
                    }
                    WriteLine(");");
                    WriteLine("dependencies = (");
                    {
                        PushTableture(4);
                        foreach (KeyValuePair<String, String> dependancyIdKeyValue in m_targetDependencyIds[targetKeyValue.Key].m_Ids)
                        {
                            WriteLine(dependancyIdKeyValue.Value + " /* PBXTargetDependency */,");
                        }
                        PopTableture();
                    }
                    WriteLine(");");
                    WriteLine("name = " + targetKeyValue.Key + ";");
                    WriteLine("productName = " + GetProjectName() + ";"); 
                    if( projectType == ProjectType.StandardValues.Exe)
                    {
                        WriteLine("productReference = " + m_targetAppFileReferences[targetKeyValue.Key] + " /* " + targetKeyValue.Key + " */;");
                    }
                    else if (projectType == ProjectType.StandardValues.Lib ||
                             projectType == ProjectType.StandardValues.Util)
                    {
                        WriteLine("productReference = " + m_sProjectLibFileReference + " /* " + GetProjectLibName() + " */;");
                    }

                    switch (projectType)
                    {
                        case ProjectType.StandardValues.Exe:
                        {
                            WriteLine("productType = " + AppleProjExporter.XCODE_PRODUCTTYPE_EXECUTABLE + ";"); 
                            break;
                        }

                        case ProjectType.StandardValues.Lib:
                        case ProjectType.StandardValues.Util:
                        {
                            WriteLine("productType = " + AppleProjExporter.XCODE_PRODUCTTYPE_STATICLIB + ";");                            
                            break;
                        }
                    }
                    PopTableture();
                WriteLine("};");
                this.PopTableture();
            }
            WriteComment("/* End PBXNativeTarget section */");
        }

        /// <summary>
        /// Adds every file in the folder and, recursively, each sub folder that ends up non-empty;
        /// a repeated folder name is logged and the second folder is dropped.
        /// </summary>
        private void ScanPhysicalDirectoryFiles(String _directory, FileType[] _extensions, ref AppleProjExporter.Group o_group)
        {
            // Check the directory exists
            if (System.IO.Directory.Exists(_directory) == false)
            {
                return;
            }

            // Create files in reference
            foreach (String file in System.IO.Directory.EnumerateFiles(_directory, "*.*"))
            {
                o_group.Files.Add(file, new AppleProjExporter.FileDetails(""));
            }

            // Iterate over any sub directories recursivly
            foreach (String subDirectory in System.IO.Directory.EnumerateDirectories(_directory))
            {
                String[] splits = subDirectory.Split('\\', '/');
                String subDirname = splits.Last();

                AppleProjExporter.Group subGroup = new AppleProjExporter.Group();
                this.ScanPhysicalDirectoryFiles(subDirectory, _extensions, ref subGroup);
                if (subGroup.Files.Count > 0 || subGroup.Groups.Count > 0)
                {
                    if (o_group.Groups.ContainsKey(subDirname))
                    {
                        // Problem. Already added!
                        Log.Error("XcodeExporter : ScanProjectDirectoryFiles : Directory already added?! : {0}", subDirname);
                    }
                    else
                    {
                        o_group.Groups.Add(subDirname, subGroup);
                    }
                }
            }
        }

        /// <summary>
        /// Copies a ProjectDirectory into a Group, keeping files whose type is in _extensions, or
        /// all files when the list is empty. Repeated file keys are logged and skipped, and sub
        /// folders with the same last name are merged.
        /// </summary>
        private void ScanProjectDirectoryFiles(ProjectDirectory _directory, FileType[] _extensions, ref AppleProjExporter.Group o_group)
        {
            if (_directory.Files.Count > 0)
            {
                String[] splits = _directory.Path.Split('\\', '/');
                String dirname = splits.Last();

                foreach (ProjectGenerator.Independent.ProjectFile file in _directory.Files)
                {
                    if (_extensions.Count() > 0)
                    {
                        String ext = Path.GetExtension(file.Path);
                        FileType fileType = FileTypeExtensions.Create(this.Log, ext, true);

                        //special casing for PSC files as they (Parcodegen files) may not be recognised unless the file actually exists and the file actual extension is .psc.build.xml
                        if ((_extensions.Contains(FileType.Psc)) && (fileType == FileType.None) && (file.Parse == true))
                        {
                            //check to see if that file actually exists before adding
                            var psc_file = file.Path + ".psc";
                            if (File.Exists(psc_file))
                            {
                                if (o_group.Files.ContainsKey(psc_file))
                                {
                                    // Problem. Already added!
                                    Log.Error("XcodeExporter : ScanProjectDirectoryFiles : File already added?! : {0}", psc_file);
                                }
                                else
                                {
                                    o_group.Files.Add(psc_file, new AppleProjExporter.FileDetails(""));
                                }
                            }
                        }

                        //add normal files.
                        if (_extensions.Contains(fileType) == true)
                        {
                            if (o_group.Files.ContainsKey(file.Path))
                            {
                                // Problem. Already added!
                                Log.Error("XcodeExporter : ScanProjectDirectoryFiles : File already added?! : {0}", file.Path);
                            }
                            else
                            {
                                o_group.Files.Add(file.Path, new AppleProjExporter.FileDetails(""));
                            }
                        }
                    }
                    else
                    {
                        if (o_group.Files.ContainsKey(file.Path))
                        {
                            // Problem. Already added!
                            Log.Error("XcodeExporter : ScanProjectDirectoryFiles : File already added?! : {0}", file.Path);
                        }
                        else
                        {
                            o_group.Files.Add(file.Path, new AppleProjExporter.FileDetails(""));
                        }
                    }
                }
            }

            // Iterate over any sub directories recursivly
            foreach (ProjectDirectory subDirectory in _directory.Directories)
            {
                // Empty folders are skipped, and a folder whose files were all filtered out is not
                // added.
                if (subDirectory.Directories.Count > 0 || subDirectory.Files.Count > 0)
                {
                    String[] splits = subDirectory.Path.Split('\\', '/');
                    String subDirname = splits.Last();
                    AppleProjExporter.Group subGroup = new AppleProjExporter.Group();
                    this.ScanProjectDirectoryFiles(subDirectory, _extensions, ref subGroup);

                    if (subGroup.Files.Count > 0 || subGroup.Groups.Count > 0)
                    {
                        if (o_group.Groups.ContainsKey(subDirname))
                        {
							// Problem. Already added!
							// Merge the directories; a failed merge is logged as a warning and the existing entries are kept.
							try
							{
								o_group.Groups[subDirname].Files = o_group.Groups[subDirname].Files.Concat(subGroup.Files).ToDictionary(x => x.Key, x => x.Value);
								o_group.Groups[subDirname].Groups = o_group.Groups[subDirname].Groups.Concat(subGroup.Groups).ToDictionary(x => x.Key, x => x.Value);
							}
							catch (Exception e)
							{
								// Log a warning.
								Log.Warning("Exporter {0} failed {1}", this.ExporterType, e.Message);
							}
							Log.Warning("XcodeExporter : ScanProjectDirectoryFiles : Directory already added?! : Merging multiple instances of {0} together - check your generated projects", subDirname);
                        }
                        else
                        {
                            o_group.Groups.Add(subDirname, subGroup);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recursively gathers resource files under _directory. Folder, file and extension
        /// exclusions are exact string matches against the full folder path, the full file path and
        /// the text after the path's last dot. Example: 'data\tex.png' has extension 'png'. On a
        /// folder name clash the folder is scanned again straight into the existing group.
        /// </summary>
        private void ScanResourceDirectoryFiles(String _directory, ICollection<String> _ignoreDirectories, ICollection<String> _ignoreFiles, ICollection<String> _ignoreExtensions, ref AppleProjExporter.Group o_group)
        {
            if (_ignoreDirectories != null)
            {
                if (_ignoreDirectories.Contains(_directory) == true)
                {
                    return;
                }
            }

            // Create files in reference            
            String[] directoryFiles = System.IO.Directory.GetFiles(_directory);
            if (directoryFiles.Any() == true)
            {
                foreach (String file in directoryFiles)
                {
                    String[] splits = file.Split('.');
                    String ext = splits.Last();

                    if (_ignoreExtensions != null)
                    {
                        if (_ignoreExtensions.Contains(ext) == true)
                        {
                            continue;
                        }
                    }

                    if (_ignoreFiles != null)
                    {
                        if (_ignoreFiles.Contains(file) == true)
                        {
                            continue;
                        }
                    }

                    if (o_group.Files.ContainsKey(file))
                    {
                        // Problem. Already added!
                        Log.Error("XcodeExporter : ScanResourceDirectoryFiles : File already added?! : {0}", file);
                    }
                    else
                    {
                        o_group.Files.Add(file, new AppleProjExporter.FileDetails(""));
                    }
                }                
            }

            String[] directories = System.IO.Directory.GetDirectories(_directory);
            foreach (string subDirectory in directories)
            {
                String[] splits = subDirectory.Split('\\', '/');
                String subDirname = splits.Last();
                AppleProjExporter.Group subGroup = new AppleProjExporter.Group();
                this.ScanResourceDirectoryFiles(subDirectory, _ignoreDirectories, _ignoreFiles, _ignoreExtensions, ref subGroup);

                if (subGroup.Files.Count > 0 || subGroup.Groups.Count > 0)
                {
                    if (o_group.Groups.ContainsKey(subDirname) == true)
                    {
                        AppleProjExporter.Group existingGroup = o_group.Groups[subDirname];
                        this.ScanResourceDirectoryFiles(subDirectory, _ignoreDirectories, _ignoreFiles, _ignoreExtensions, ref existingGroup);

						Log.Warning("XcodeExporter : ScanResourceDirectoryFiles : Directory already added?! : Merging multiple instances of {0} together - check your generated projects", subDirectory);
                    }
                    else
                    {
                        o_group.Groups.Add(subDirname, subGroup);
                    }
                }
            }
        }

        /// <summary>
        /// Each Generate*ID method hashes a readable key built from a kind prefix, the name and
        /// that kind's counter, then bumps the counter. Example: the first
        /// GenerateProductReferenceID('engine.xcodeproj') hashes
        /// 'ProductReference_engine.xcodeproj_0'. Because Reset zeroes the counters, the same call
        /// sequence gives the same IDs on each run.
        /// </summary>
        private String GenerateProductReferenceID(String _name)
        {
            String unique = "ProductReference_" + _name + "_" + m_productReferenceIdCount.ToString();
            ++m_productReferenceIdCount;
            return this.GetHashForString(unique);
        }

        private String GenerateBuildRuleID(String _name)
        {
            String unique = "BuildRule_" + _name + "_" + m_buildRuleIdCount.ToString();
            ++m_buildRuleIdCount;
            return this.GetHashForString(unique);
        }

        private String GenerateBuildConfigID(String _name)
        {
            String unique = "BuildConfig_" + _name + "_" + m_buildConfigIdCount.ToString();
            ++m_buildConfigIdCount;
            return this.GetHashForString(unique);
        }

        private String GenerateBuildPhaseID(String _name)
        {
            String unique = "BuildPhase_" + _name + "_" + m_buildPhaseIdCount.ToString();
            ++m_buildPhaseIdCount;
            return this.GetHashForString(unique);
        }

        private String GenerateBuildFileID(String _name)
        {
            String unique = "BuildFile_" + _name + "_" + m_buildFileIdCount.ToString();
            ++m_buildFileIdCount;
            return this.GetHashForString(unique);
        }

        /// <summary>
        /// File reference keys leave out the counter, so a given name always maps to the same ID;
        /// the counter still counts calls.
        /// </summary>
        private String GenerateFileReferenceID(String _name)
        {
            String unique = "FileReference_" + _name;
            ++m_fileReferenceIdCount;

            return this.GetHashForString(unique);
        }

        private String GenerateGroupID(String _name)
        {
            String unique = "Group_" + _name + "_" + m_groupIdCount.ToString();
            ++ m_groupIdCount;
            return this.GetHashForString(unique);
        }

        private String GenerateReferenceProxyID(String _name)
        {
            String unique = "ReferenceProxy_" + _name + "_" + m_referenceProxyIdCount.ToString();
            ++m_referenceProxyIdCount;
            return this.GetHashForString(unique);
        }

        private String GenerateTargetDependancyID(String _name)
        {
            String unique = "TargetDependency_" + _name + "_" + m_targetDependencyIdCount.ToString();
            ++m_targetDependencyIdCount;
            return this.GetHashForString(unique);
        }

        private String GenerateContainerItemProxyID(String _name)
        {
            String unique = "ContainerItemProxy_" + _name + "_" + m_containerItemProxyIdCount.ToString();
            ++ m_containerItemProxyIdCount;
            return this.GetHashForString(unique);
        }

        private String GenerateProjectID(String _name)
        {
            String unique = "Project_" + _name + "_" + m_projectIdCount.ToString();
            ++m_projectIdCount;
            return this.GetHashForString(unique);
        }

        private String GenerateBuildConfigurationListID(String _name)
        {
            String unique = "BuildConfigurationList_" + _name + "_" + m_buildConfigurationListIdCount.ToString();
            ++m_buildConfigurationListIdCount;
            return this.GetHashForString(unique);
        }

        private String GenerateProjectTargetID(String _name)
        {
            String unique = "ProjectTarget_" + _name + "_" + m_projectTargetIdCount.ToString();
            ++m_projectTargetIdCount;
            return this.GetHashForString(unique);
        }

        /// <summary>
        /// Keys use only the running element counter, with no name.
        /// </summary>
        private String GenerateGeneralID()
        {
            String unique = "General_" + m_iElementIdentfierVal.ToString();
            ++m_iElementIdentfierVal;
            return this.GetHashForString(unique);
        }

        /// <summary>
        /// MD5 of the UTF-8 key; the first 12 of its 16 bytes are printed as 24 upper-case hex
        /// digits, the ID width used throughout the project document. Each ID is remembered, and a
        /// repeat is logged as an error but still returned.
        /// </summary>
        private String GetHashForString(String _string)
        {
            byte[] unique = m_EncoderUtf8.GetBytes(_string);
            byte[] hash = m_Hasher.ComputeHash(unique);

            String hash_string = String.Format("{0:X2}{1:X2}{2:X2}{3:X2}{4:X2}{5:X2}{6:X2}{7:X2}{8:X2}{9:X2}{10:X2}{11:X2}",
                hash[0], hash[1], hash[2], hash[3],
                hash[4], hash[5], hash[6], hash[7],
                hash[8], hash[9], hash[10], hash[11]);
            
            if(m_debugGeneratedIDs.Contains(hash_string) == true)
            {
                this.Log.Error("ERROR : XCode Exporter : GetHashForString : {0} == {1} : Hash already registered!", _string, hash_string);
            }

            m_debugGeneratedIDs.Add(hash_string);

            return hash_string;
        }

        /// <summary>
        /// Takes the first 24 characters of the GUID with its dashes removed. Example: groups of 8,
        /// 4, 4, 4 and 12 digits give 8+4+4+4 = 20 characters from the first four groups and 4 from
        /// the last, keeping their case. Input with fewer than 24 characters returns INVALID.
        /// </summary>
        private string ConvertGUIDTo96BitIdentifierAsHexString(string _guid)
        {
            // As stated on the docs, strip out the 5 dashes, rejig it to the
            // required bit length and return a string that's suitable for being used
            // as a PBX identifier.
            String[] splits = _guid.Split('-');
            String output = String.Empty;

            int charCount = 0;
            foreach (String bit in splits)
            {
                for (int i = 0; i < bit.Length; ++i)
                {
                    char c = bit[i];
                    output = output + c;
                    ++charCount;

                    if (charCount == 24)
                    {
                        return output;
                    }
                }
            }

            return AppleProjExporter.INVALID;
        }

        /// <summary>
        /// Returns the ID state and counters to their starting values; the indent stack gets a base
        /// entry of 0 so PopTableture can Peek after popping the last pushed level.
        /// </summary>
        private void Reset()
        {
            this.SetTableture(0);

            m_tabletureStack.Clear();
            m_tabletureStack.Push(0);

            m_sRootObjectIdentifier = AppleProjExporter.INVALID;
            m_sProjectBuildConfigurationListIdentifier = AppleProjExporter.INVALID;
            m_sProjectMainGroupIdentifier = AppleProjExporter.INVALID;
            m_sProjectProductRefGroupIdentifier = AppleProjExporter.INVALID;
            m_sTargetWithAssetsName = AppleProjExporter.INVALID;
            m_sProjectLibFileReference = AppleProjExporter.INVALID;
            m_sBuildFileProjectLibHeaderId = AppleProjExporter.INVALID;
            m_sBuildFileProjectLibId = AppleProjExporter.INVALID;
            m_sCopyFileBuildPhaseID = AppleProjExporter.INVALID;
            m_imagesXCAssetsFileReference = AppleProjExporter.INVALID;

            m_imagesXCAssetsBuildFileReferences.Clear();
            m_resourceFileReferences.Clear();
            m_resourcesBuildFileReferences.Clear();
            m_TargetIDs.Clear();
            m_targetBuildConfigIds.Clear();
            m_projectBuildConfigIds.m_Ids.Clear();
            m_buildFileIds.Clear();

            m_frameworkFileReferences.Clear();
            m_buildFileFrameworkIds.Clear();
            m_buildFileLibIds.Clear();
            m_configurationListIDs.Clear();
            m_targetAppFileReferences.Clear();
            m_sourceFileReferences.Clear();
            m_resourceFileReferencesDirectoryReferences.Clear();

            m_buildFileSourceIds.Clear();
            m_frameworkBuildPhaseIds.Clear();
            m_sourcesBuildPhaseIds.Clear();
            m_resourcesBuildPhaseIds.Clear();

            m_generatedPlistFiles.Clear();
            m_generatedSchemeFiles.Clear();

            m_defaultGroupIds.Clear();
            m_targetGroupIds.Clear();
            m_projectGroupIds.m_Ids.Clear();
            m_srcGroupIds.Clear();
            m_srcGroupReferenceIds.Clear();

            m_containerItemProxyIds.Clear();
            m_containerItemProxyTargetDependencyIds.Clear();
            m_targetDependencyIds.Clear();
            m_productGroupReferenceIds.Clear();
            m_projectReferenceProxies.Clear();
            m_buildRules.Clear();

            m_projectFilePaths.Clear();

            m_iElementIdentfierVal = 0;
            m_containerItemProxyIdCount = 0;
            m_referenceProxyIdCount = 0;
            m_targetDependencyIdCount = 0;
            m_groupIdCount = 0;

            m_projectIdCount = 0;
            m_buildConfigurationListIdCount = 0;
            m_projectTargetIdCount = 0;
            m_fileReferenceIdCount = 0;
            m_buildFileIdCount = 0;
            m_buildPhaseIdCount = 0;
            m_buildConfigIdCount = 0;
            m_buildRuleIdCount = 0;
            m_productReferenceIdCount = 0;

            m_debugGeneratedIDs.Clear();
        }

        /// <summary>
        /// Prefixes the current indent; lines are dropped while no document stream is assigned.
        /// </summary>
        private void WriteLine(String _line)
        {
            if (m_projectDocument != null)
            {
                m_projectDocument.WriteLine(m_tableture + _line);
            }
        }

        /// <summary>
        /// Indent levels are absolute tab counts, not increments. Example: Push(2) then Push(3)
        /// writes 3 tabs, and one Pop returns to 2.
        /// </summary>
        private void PushTableture(int _numTabs)
        {
            m_tabletureStack.Push(_numTabs);
            this.SetTableture(_numTabs);
        }

        /// <summary>
        /// Each Pop must follow a matching Push; the base entry left by Reset is what remains after
        /// the last one.
        /// </summary>
        private void PopTableture()
        {
            m_tabletureStack.Pop();
            this.SetTableture(m_tabletureStack.Peek());
        }

        private void SetTableture(int _numTabs)
        {
            m_tableture = "";

            for (int i = 0; i < _numTabs; ++i)
            {
                m_tableture += "\t";
            }
        }

        /// <summary>
        /// Example: 'engine.core' gives 'libengine.a', the part before the first dot.
        /// </summary>
        private String GetProjectLibName()
        {
            String[] splits = this.GetProjectName().Split('.');
            String projName = splits[0];
            return "lib" + projName + ".a";
        }

        /// <summary>
        /// Gathers the paths of files whose type is in _extensions, optionally skipping any path
        /// containing the unity folder name, and recurses into non-empty sub folders.
        /// </summary>
        private void GetSourceFilesFromDirectory(ProjectDirectory _directory, FileType[] _extensions, bool _ignoreUnityFolder, ref List<String> o_sourceFiles)
        {
            if (_directory.Files.Count > 0)
            {
                String[] splits = _directory.Path.Split('\\', '/');
                String dirname = splits.Last();

                foreach (ProjectGenerator.Independent.ProjectFile file in _directory.Files)
                {
                    String ext = Path.GetExtension(file.Path);
                    FileType fileType = FileTypeExtensions.Create(this.Log, ext, true);
                    if (_extensions.Contains(fileType) == true)
                    {
                        if (!_ignoreUnityFolder || !file.Path.Contains(ExporterBase.UNITY_FOLDERNAME))
                        {
                            o_sourceFiles.Add(file.Path);
                        }
                    }
                }                
            }

            // Iterate over any sub directories recursivly
            foreach (ProjectDirectory subDirectory in _directory.Directories)
            {
                if (subDirectory.Directories.Count > 0 || subDirectory.Files.Count > 0)
                {
                    String[] splits = subDirectory.Path.Split('\\', '/');
                    String subDirname = splits.Last();
                    this.GetSourceFilesFromDirectory(subDirectory, _extensions, _ignoreUnityFolder, ref o_sourceFiles);
                }
            }
        }

        private String GetSourceRootDirectory()
        {
            return Project.RootDirectory;
        }

        /// <summary>
        /// Depth-first search for the directory whose path equals the folder of Project.Path,
        /// matched as exact strings.
        /// </summary>
        private ProjectDirectory GetProjectDirectoryRecurssive(ProjectDirectory _dir)
        {
            String projDirPath = System.IO.Path.GetDirectoryName(Project.Path);

            if (_dir.Path == projDirPath)
            {
                return _dir;
            }

            // Iterate over sub dirs
            foreach (ProjectDirectory subDir in _dir.Directories)
            {
                ProjectDirectory foundDir = this.GetProjectDirectoryRecurssive(subDir);
                if (foundDir != null)
                {
                    return foundDir;
                }
            }

            return null;
        }

        private ProjectDirectory GetProjectDirectory()
        {
            // Iterate over the project dirs
            foreach (ProjectDirectory dir in Project.Directories)
            {
                ProjectDirectory foundDir = this.GetProjectDirectoryRecurssive(dir);
                if (foundDir != null)
                {
                    return foundDir;
                }
            }

            return null;
        }

        /// <summary>
        /// True only when the exporter was made with unity on, the project enables unity, and the
        /// directory model contains the unity folder.
        /// </summary>
        protected bool IsUnityBuild()
        {
            ProjectDirectory unityDir = this.GetProjectDirectoryByName(ExporterBase.UNITY_FOLDERNAME);
            return this.Unity && Project.Unity.Enabled && unityDir != null;
        }

        /// <summary>
        /// Targets are chosen by platform alone, so every target of the platform is exported.
        /// </summary>
        protected override bool IsTargetToBeExported(ProjectGenerator.Independent.Target _target)
        {
            return _target.Platform == TargetPlatform;
        }
        /// <summary>
        /// Stays Invalid until the constructor sets it.
        /// </summary>
        protected Platform TargetPlatform = Platform.Invalid;
        private String m_sRootObjectIdentifier = AppleProjExporter.INVALID;
        private String m_sProjectBuildConfigurationListIdentifier = AppleProjExporter.INVALID;
        private String m_sProjectMainGroupIdentifier = AppleProjExporter.INVALID;
        private String m_sProjectProductRefGroupIdentifier = AppleProjExporter.INVALID;

        private String m_sProjectLibFileReference = AppleProjExporter.INVALID;
        private String m_sBuildFileProjectLibId = AppleProjExporter.INVALID;
        private String m_sBuildFileProjectLibHeaderId = AppleProjExporter.INVALID;
        private String m_sCopyFileBuildPhaseID = AppleProjExporter.INVALID;

        private String m_sTargetWithAssetsName = AppleProjExporter.INVALID;

        /// <summary>
        /// Created in PreDetermineExportedFiles and reused by later exports from this instance.
        /// </summary>
        private XCodeAppIconSetExporter m_appIconSetExporter;
        private XCodeLaunchImageExporter m_appLaunchImageExporter;

        /// <summary>
        /// Set while CreateXCodeProjDoc writes the document; WriteLine writes nowhere when it is
        /// null.
        /// </summary>
        private StreamWriter m_projectDocument;

        // Root Node Data Structs
        private idDictionaryContainer m_projectBuildConfigIds = new idDictionaryContainer();
        /// <summary>
        /// Per target name: configuration ID to config name.
        /// </summary>
        private Dictionary<String, idDictionaryContainer> m_targetBuildConfigIds = new Dictionary<String, idDictionaryContainer>();
        /// <summary>
        /// Per target name: framework name to build file ID.
        /// </summary>
        private Dictionary<String, idDictionaryContainer> m_buildFileFrameworkIds = new Dictionary<String, idDictionaryContainer>();
        
        // File Stuff!
        private Dictionary<String, Group> m_buildFileSourceIds = new Dictionary<String, Group>();
        /// <summary>
        /// Per target name: resource build file tree, built with an empty type list.
        /// </summary>
        private Dictionary<String, Group> m_buildFileResourceIds = new Dictionary<String, Group>();
        /// <summary>
        /// Counter for GenerateGeneralID.
        /// </summary>
        private int m_iElementIdentfierVal;
        /// <summary>
        /// Per target name: library or archive file name to build file ID.
        /// </summary>
        private Dictionary<String, Dictionary<String, String>> m_buildFileLibIds = new Dictionary<String, Dictionary<String, String>>();

        // target dependancies
        private Dictionary<String, idDictionaryContainer> m_containerItemProxyIds = new Dictionary<String, idDictionaryContainer>();
        /// <summary>
        /// Per target name: referenced project file name to type-1 proxy ID.
        /// </summary>
        private Dictionary<String, idDictionaryContainer> m_containerItemProxyTargetDependencyIds = new Dictionary<String, idDictionaryContainer>();
    
        // Targets
        private Dictionary<String, idDictionaryContainer> m_targetDependencyIds = new Dictionary<String, idDictionaryContainer>();
        /// <summary>
        /// Xcode target name to native target ID, in creation order; most per-target loops follow
        /// this order.
        /// </summary>
        private Dictionary<String, String> m_TargetIDs = new Dictionary<String, String>();

        private Dictionary<String, String> m_buildFileIds = new Dictionary<String, String>();
        private Dictionary<String, String> m_targetAppFileReferences = new Dictionary<String, String>();
        /// <summary>
        /// Framework name without extension to its reference details.
        /// </summary>
        private Dictionary<String, FrameWorkDetails> m_frameworkFileReferences = new Dictionary<String, FrameWorkDetails>();
        private Group m_resourceFileReferences = new Group();
        private Group m_sourceFileReferences = new Group();
        /// <summary>
        /// Referenced project file name, such as 'engine.xcodeproj', to its file reference ID.
        /// </summary>
        private Dictionary<String, String> m_projectFileReferences = new Dictionary<String, String>();
        /// <summary>
        /// Same keys, mapped to the full path of the referenced .xcodeproj folder.
        /// </summary>
        private Dictionary<String, String> m_projectFilePaths = new Dictionary<String, String>();
        /// <summary>
        /// Folder reference path to its ID, folder name and relative path.
        /// </summary>
        private Dictionary<String, Tuple<String, String, String>> m_resourceFileReferencesDirectoryReferences = new Dictionary<String, Tuple<String, String, String>>();
        /// <summary>
        /// Archive file name to its file reference ID and path relative to the platform folder.
        /// </summary>
        private Dictionary<String, Tuple<String, String>> m_archiveFileReferences = new Dictionary<String, Tuple<String, String>>();

        private String m_imagesXCAssetsFileReference = AppleProjExporter.INVALID;
        private Dictionary<String, String> m_imagesXCAssetsBuildFileReferences = new Dictionary<String, String>();
        private Dictionary<String, String> m_resourcesBuildFileReferences = new Dictionary<String, String>();

        private Dictionary<String, String> m_configurationListIDs = new Dictionary<String, String>();

        private int m_containerItemProxyIdCount = 0;
        private int m_referenceProxyIdCount = 0;
        private int m_groupIdCount = 0;
        private int m_targetDependencyIdCount = 0;
        private int m_projectIdCount = 0;
        private int m_buildConfigurationListIdCount = 0;
        private int m_projectTargetIdCount = 0;
        private int m_fileReferenceIdCount = 0;
        private int m_buildFileIdCount = 0;
        private int m_buildPhaseIdCount = 0;
        private int m_buildConfigIdCount = 0;
        private int m_buildRuleIdCount = 0;
        private int m_productReferenceIdCount = 0;

        private Dictionary<String, String> m_frameworkBuildPhaseIds = new Dictionary<String, string>();
        private Dictionary<String, String> m_sourcesBuildPhaseIds = new Dictionary<String, string>();
        private Dictionary<String, String> m_resourcesBuildPhaseIds = new Dictionary<String, string>();
        private Dictionary<String, String> m_buildRules = new Dictionary<String, String>();

        private List<String> m_generatedPlistFiles = new List<String>();
        private List<String> m_generatedSchemeFiles = new List<String>();

        private idListContainer m_projectGroupIds = new idListContainer();
        private Dictionary<String, String> m_defaultGroupIds = new Dictionary<String, String>();
        private Dictionary<String, String> m_srcGroupIds = new Dictionary<String, String>();
        private Dictionary<String, String> m_targetGroupIds = new Dictionary<String, String>();
        private Dictionary<String, String> m_productGroupReferenceIds = new Dictionary<String, String>();
        /// <summary>
        /// Compound '$'-joined group name to group ID.
        /// </summary>
        private Dictionary<String, String> m_srcGroupReferenceIds = new Dictionary<String, String>();

        /// <summary>
        /// Referenced project file name to its library reference proxy ID.
        /// </summary>
        private Dictionary<String, String> m_projectReferenceProxies = new Dictionary<String, String>();

        /// <summary>
        /// IDs made since the last Reset, used to detect repeats.
        /// </summary>
        private List<String> m_debugGeneratedIDs = new List<String>();

        // Output formatting
        private Stack<int> m_tabletureStack = new Stack<int>();
        /// <summary>
        /// Tab prefix for the current indent level.
        /// </summary>
        private String m_tableture = "";

        // ID hashing
        private System.Security.Cryptography.HashAlgorithm m_Hasher = (System.Security.Cryptography.HashAlgorithm)System.Security.Cryptography.CryptoConfig.CreateFromName("MD5");
        private System.Text.UTF8Encoding m_EncoderUtf8 = new System.Text.UTF8Encoding();
    }
} // ProjectGenerator namespace
