/*
 * Generates a Gradle/CMake Android project on disk for the first Android target of the project.
 * Lib, Dll and Util targets get a single lower-cased .cmake file in the Android folder. Other
 * targets get a tree of Group nodes that lists every folder and file, built lazily once into
 * projectGroup and then walked in two ways. PreDetermineExportedFiles walks it to list the
 * expected paths and caches that list in _exportedFiles. Export later deletes those cached files
 * (except manifest and MainActivity), rewrites the tree file by file through per-type exporters,
 * copies the icon set into res and resets the indent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using RSG.Base.Logging;
using RSG.Base.Logging.Universal;

using ProjectGenerator.Independent;

namespace ProjectGenerator.Exporters
{
    public class AndroidProjExporter : AndroidBuildExporter, IProjectExporter
    {
        #region Constants
        /// <summary>
        /// Used as the folder under java/com that holds both activity packages, and passed to the
        /// manifest and MainActivity exporters.
        /// </summary>
        public static readonly string ANDROID_COMPANY_DOMAIN = "dalmerex";
        /// <summary>
        /// Every generated path lives under outputDirectory joined with this folder;
        /// GetPlatformDirectory returns it.
        /// </summary>
        public static readonly string ANDROIDSTUDIO_PROJ_ANDROID_DIRECTORY = "Android";

        public static readonly string ANDROIDSTUDIO_PROJ_MODULE_NAME = "app";
        public static readonly string ANDROIDSTUDIO_PROJ_MODULE_SRC_DIR_NAME = "src";
        public static readonly string ANDROIDSTUDIO_PROJ_MODULE_LIBS_DIR_NAME = "libs";
        public static readonly string ANDROIDSTUDIO_PROJ_MODULE_BUILD_DIR_NAME = "build";
        public static readonly string ANDROIDSTUDIO_PROJ_MODULE_MAIN_DIR_NAME = "main";
        public static readonly string ANDROIDSTUDIO_PROJ_MODULE_JAVA_DIR_NAME = "java";
        public static readonly string ANDROIDSTUDIO_PROJ_MODULE_RES_DIR_NAME = "res";
        public static readonly string ANDROIDSTUDIO_PROJ_MODULE_COM_DIR_NAME = "com";

        public static readonly string ANDROIDSTUDIO_GRADLE_NAME = "gradle";
        public static readonly string ANDROIDSTUDIO_GRADLE_WRAPPER_DIR_NAME = "wrapper";

        public static readonly string ANDROIDSTUDIO_CMAKE_NAME = "cmake";

        public static readonly string ANDROIDSTUDIO_PROJ_MODULE_MIPMAP_HDPI_DIR_NAME = "mipmap-hdpi";
        public static readonly string ANDROIDSTUDIO_PROJ_MODULE_MIPMAP_MDPI_DIR_NAME = "mipmap-mdpi";
        public static readonly string ANDROIDSTUDIO_PROJ_MODULE_MIPMAP_XHDPI_DIR_NAME = "mipmap-xhdpi";
        public static readonly string ANDROIDSTUDIO_PROJ_MODULE_MIPMAP_XXHDPI_DIR_NAME = "mipmap-xxhdpi";
        public static readonly string ANDROIDSTUDIO_PROJ_MODULE_VALUES_DIR_NAME = "values";
        public static readonly string ANDROIDSTUDIO_PROJ_MODULE_VALUES_W820DP_DIR_NAME = "values-w820dp";

        /// <summary>
        /// These base names are joined with the .gradle extension for file names, and matched later
        /// against the text before the first dot to tell build.gradle from settings.gradle.
        /// </summary>
        public static readonly string ANDROIDSTUDIO_PROJ_BUILD_GRADLE_FILENAME = "build";
        public static readonly string ANDROIDSTUDIO_PROJ_SETTINGS_GRADLE_FILENAME = "settings";
        public static readonly string ANDROIDSTUDIO_PROJ_GRADLE_EXTENSION = ".gradle";

        public static readonly string ANDROIDSTUDIO_PROJ_CMAKELISTS_FILENAME = "CMakeLists.txt";
        public static readonly string ANDROIDSTUDIO_PROJ_PROGUARD_RULES_FILENAME = "proguard-rules.pro";
        /// <summary>
        /// Besides naming the manifest, this is matched as a case-insensitive substring of paths to
        /// keep the manifest from being deleted before regeneration.
        /// </summary>
        public static readonly string ANDROIDSTUDIO_PROJ_MANIFEST_FILENAME = "AndroidManifest";
        public static readonly string ANDROIDSTUDIO_PROJ_GRADLE_PROPERTIES_FILENAME = "gradle.properties";
        /// <summary>
        /// Also matched case-insensitively as a substring so that MainActivity.java survives
        /// DeleteProjectFilesToBeGenerated.
        /// </summary>
        public static readonly string ANDROIDSTUDIO_PROJ_MAIN_ACTIVITY_FILENAME = "MainActivity";
        public static readonly string ANDROIDSTUDIO_PROJ_RAGE_ACTIVITY_FILENAME = "RageActivity";
        /// <summary>
        /// Key read from the Android target's Scratch settings; its value is a folder, relative to
        /// outputDirectory, whose contents are copied into main/res.
        /// </summary>
        public static readonly string ANDROIDSTUDIO_SCRATCH_ICON_RESOURCE_SET_KEY = "AndroidIconResourceSet";
        /// <summary>
        /// Placed in every mipmap group as a name only: no exporter writes PNGs, but these entries
        /// still count as exported whether or not the icon copy supplied them.
        /// </summary>
        public static readonly string ANDROIDSTUDIO_PROJ_DEFAULT_ICON_PNG = "ic_launcher.png";

        public static readonly string ANDROIDSTUDIO_PROJ_JAVA_EXTENSION = ".java";
        public static readonly string ANDROIDSTUDIO_PROJ_C_EXTENSION = ".c";

        public static readonly string ANDROIDSTUDIO_PROJ_STRINGS_FILENAME = "strings";
        public static readonly string ANDROIDSTUDIO_PROJ_XML_EXTENSION = ".xml";

        public static readonly string INVALID = "INVALID";

        #endregion
        #region Fields

        private StreamWriter _projectDocument = null;
        /// <summary>
        /// Root of the folder tree, built on first use and then reused. Its names, including
        /// GetProjectName() for the MainActivity package, are fixed at the time it is built.
        /// </summary>
        private Group projectGroup = null;

        /// <summary>
        /// One node per folder. Files maps file names (every value added here is string.Empty) to
        /// nothing in particular. Groups maps a child folder name to one or more nodes, and each of
        /// those nodes is written into that same folder.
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
            /// Several groups may share one key, and each is visited under the same folder name,
            /// which lets the "dalmerex" folder be built from two separate subtrees.
            /// </summary>
            public void AddToGroups(string key, Group value)
            {
                List<Group> grp;
                // TryGetValue leaves grp null when the key is new, which selects the branch that
                // creates the list.
                Groups.TryGetValue(key, out grp);

                if (grp == null)
                {
                    grp = new List<Group>();
                    grp.Add(value);
                    Groups.Add(key, grp);
                }
                else
                {
                    grp.Add(value);
                }
            }

            /// <summary>
            /// Dictionary.Add throws on a repeated name, so a file name may appear only once per
            /// group.
            /// </summary>
            public Dictionary<string, string> Files = new Dictionary<string, string>();
            public Dictionary<string, List<Group>> Groups = new Dictionary<string, List<Group>>();
        }

        #endregion
        #region Private Fields
        /// <summary>
        /// Indent levels pushed by PushTableture; the top of the stack is the current level.
        /// </summary>
        private Stack<int> _tabletureStack = new Stack<int>();
        /// <summary>
        /// The prefix of tab characters that WriteLine puts in front of each line, rebuilt by
        /// SetTableture.
        /// </summary>
        private string _tableture = string.Empty;
        /// <summary>
        /// Paths predicted by the last PreDetermineExportedFiles call. Export deletes these before
        /// regenerating, so with no prior prediction nothing is deleted.
        /// </summary>
        private List<ExportedFile> _exportedFiles = new List<ExportedFile>();
        #endregion

        #region Constructors

        public AndroidProjExporter(IUniversalLog log, string mangle, bool unity)
            : base(log, mangle, unity, true, false)
        {
        }

        #endregion
        #region IProjectExporter Implementation

        public Exporter ExporterType
        {
            get { return Exporter.ANDROID; }
        }

        /// <summary>
        /// Export the project.
        /// </summary>
        /// <returns>True iff the project exported successfully.</returns>
        public bool Export(ICollection<ExportedFile> filenamesExported, bool verify = false)
        {
            bool result = true;
            // An invalid project is not treated as an error: result stays true and nothing is
            // written.
            if (IsProjectValid())
            {
                // A missing root directory is only logged; the export still continues.
                if (Project.RootDirectory == null)
                {
                    Log.Warning("Project does not have a root Directory!, fix the makefile.");
                }

                // The target is only checked for presence here; CreateAndroidProject fetches it
                // again and relies on this check having passed.
                Target buildTarget = GetFirstTargetForPlatform(Platform.Android);
                if (buildTarget == null)
                {
                    Log.Error("AndroidExporter : No android targets found!?");
                    return false;
                }

                result = ExportAndroidProject(filenamesExported, verify);
            }
            return result;
        }
        /// <summary>
        /// Adds all of the exported files to output param (subProject, altConfig already added in).
        /// </summary>
        /// <param name="o_filenames"></param>
        public void PreDetermineExportedFiles(ICollection<ExportedFile> o_filenames)
        {
            if (IsProjectValid())
            {
                Target buildTarget = GetFirstTargetForPlatform(Platform.Android);

                if (buildTarget == null)
                {
                    return;
                }

                // The cache is replaced, not appended to, so the later deletion pass matches only
                // the latest prediction.
                _exportedFiles = new List<ExportedFile>();

                if (buildTarget.ProjectType.Standard == ProjectType.StandardValues.Lib ||
                    buildTarget.ProjectType.Standard == ProjectType.StandardValues.Dll ||
                    buildTarget.ProjectType.Standard == ProjectType.StandardValues.Util)
                {
                    // With project name Foo, the path is outputDirectory joined with Android and
                    // foo.cmake, matching the file CreateAndroidProject writes for these target
                    // types.
                    string altConfigTarFilename = Path.Combine(Path.Combine(this.outputDirectory, this.GetPlatformDirectory()), this.GetProjectName().ToLower() + ".cmake");
                    _exportedFiles.Add(new ExportedFile(altConfigTarFilename));
                }
                else
                {
                    if (projectGroup == null)
                    {
                        projectGroup = new Group();
                        CreateAndroidProjectHierarchy(projectGroup);
                    }

                    // The walk starts at the project name, so every file sits under
                    // Android\<project>. It also creates the directories as it goes, even though
                    // this pass only lists files.
                    this.GetExportedFileListFromGroup(this.GetProjectName(), projectGroup, _exportedFiles);
                }

                List<ExportedFile> unityFiles = new List<ExportedFile>();
                // The Unity file list is collected separately and appended after the project's own
                // files. It is not stored in _exportedFiles, so the deletion pass never touches
                // those files.
                this.PreDetermineExportedUnityFiles(unityFiles);

                foreach (ExportedFile outFile in _exportedFiles)
                {
                    o_filenames.Add(outFile);
                }

                foreach (ExportedFile outFile in unityFiles)
                {
                    o_filenames.Add(outFile);
                }
            }
        }

        protected override bool IsTargetToBeExported(Target _target)
        {
            // Restricts export to targets whose platform is Android.
            return (_target.Platform == Platform.Android);
        }

        /// <summary>
        /// Verification is only an existence check; file contents are not inspected.
        /// </summary>
        public bool Verify(string filename)
        {
            bool result = true;

            if (!File.Exists(filename))
            {
                return false;
            }

            return result;
        }

        #endregion
        #region AndroidBuildExporter Methods

        private bool ExportAndroidProject(ICollection<ExportedFile> filenamesExported, bool verify)
        {
            bool result = true;

            // The Unity transform runs before project creation and only when both the exporter's
            // Unity flag and the project's Unity setting are on. The result depends only on
            // CreateAndroidProject.
            if (Unity && Project.Unity.Enabled)
            {
                this.UnityTransform(filenamesExported);
            }

            if (!this.CreateAndroidProject(this.Project, filenamesExported, verify))
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Create Android-StudioProject project.
        /// </summary>
        /// <param name="_project"></param>
        /// <param name="o_filenamesExported"></param>
        /// <param name="_verify"></param>
        /// <returns>True iff the project exported successfully, otherwise false.</returns>
        private bool CreateAndroidProject(Project _project, ICollection<ExportedFile> o_filenamesExported, bool _verify)
        {
            // Created first so the single .cmake file in the library branch has a folder to be
            // written into.
            this.CreatePlatformDirectory();

            bool result = true;

            Target buildTarget = GetFirstTargetForPlatform(Platform.Android);
            // Lib, Dll and Util targets produce only the CMake file; any other type produces the
            // full project tree.
            if (buildTarget.ProjectType.Standard == ProjectType.StandardValues.Lib ||
                buildTarget.ProjectType.Standard == ProjectType.StandardValues.Dll ||
                buildTarget.ProjectType.Standard == ProjectType.StandardValues.Util)
            {
                string outputFile = Path.Combine(Path.Combine(this.outputDirectory, this.GetPlatformDirectory()), this.GetProjectName().ToLower() + ".cmake");
                Uri relativeUri = new Uri(outputFile);
                AndroidCMakeFileExporter cmakeFileExporter = new AndroidCMakeFileExporter(outputFile, this.Unity, _project, this.Log);
                ExportedFile e = new ExportedFile(outputFile);
                // The .cmake path is reported as exported only when its exporter returns true;
                // otherwise the whole export fails.
                if (cmakeFileExporter.Export(outputFile))
                {
                    o_filenamesExported.Add(e);
                }
                else
                {
                    result = false;
                }
            }
            else
            {
                // Clears the files cached by PreDetermineExportedFiles so that files no longer
                // generated do not linger, while keeping the manifest and MainActivity.
                this.DeleteProjectFilesToBeGenerated();

                this.CreateAndroidProjectDirectoriesAndFiles(ref o_filenamesExported);
             
                // Verification covers every entry in the collection, including any the caller or
                // UnityTransform added before this point. It runs only for the project-tree
                // branch.
                if (_verify)
                {
                    foreach (ExportedFile expFile in o_filenamesExported)
                    {
                        result &= this.Verify(expFile.fileName);
                    }
                }
            }
            
            // Runs on both branches and returns the indent to zero.
            this.Reset();

            return result;
        }

        private void CreatePlatformDirectory()
        {
            string directory = Path.Combine(this.outputDirectory, GetPlatformDirectory());
            if (!Directory.Exists(directory))
                Directory.CreateDirectory(directory);
        }

        private void DeleteProjectFilesToBeGenerated()
        {
            // The manifest and MainActivity check is a case-insensitive substring match on the
            // full path. If a project's own folder name contains "mainactivity", every path under
            // it matches, so nothing there is deleted.
            foreach (string expFile in _exportedFiles.Select(a => a.fileName))
            {
                // Keep the default manifest and java activity once created, don't delete them on subsequent project exports.
                if (!expFile.ToLower().Contains(ANDROIDSTUDIO_PROJ_MANIFEST_FILENAME.ToLower()) && 
                    !expFile.ToLower().Contains(ANDROIDSTUDIO_PROJ_MAIN_ACTIVITY_FILENAME.ToLower()))
                {
                    // Paths that do not exist are skipped silently.
                    if (File.Exists(expFile))
                    {
                        try
                        {
                            File.Delete(expFile);
                        }
                        catch (System.IO.IOException ioEx)
                        {
                            // Only IOException is caught and logged; other exceptions, such as
                            // UnauthorizedAccessException, propagate out of Export.
                            Log.Warning("Failed to delete generated file " + expFile + " with exception: " + ioEx.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds Foo/app with build.gradle, CMakeLists.txt, proguard-rules.pro, an empty libs
        /// folder and src/main. Inside src/main it places AndroidManifest.xml, res (four mipmap
        /// folders with the icon, values/strings.xml and an empty values-w820dp) and
        /// java/com/&lt;domain&gt;, which holds two activity packages. Foo itself also gets
        /// build.gradle, settings.gradle and gradle.properties.
        /// </summary>
        private void CreateAndroidProjectHierarchy(Group o_projectGroup)
        {
            Group projectGroup = o_projectGroup;
            // Clearing first lets a rebuild replace the tree instead of throwing on duplicate
            // keys.
            projectGroup.Groups.Clear();
            projectGroup.Files.Clear();
            {
                #region Module Hierarchy build.gradle
                // appGroup holds the contents of main/res, not the app module; the module folder
                // is appGroupDir below.
                Group appGroup = new Group();
                {
                    Group mipmapHdpiGroup = new Group();
                    mipmapHdpiGroup.Files.Add(ANDROIDSTUDIO_PROJ_DEFAULT_ICON_PNG, string.Empty);

                    Group mipmapMdpiGroup = new Group();
                    mipmapMdpiGroup.Files.Add(ANDROIDSTUDIO_PROJ_DEFAULT_ICON_PNG, string.Empty);

                    Group mipmapXhdpiGroup = new Group();
                    mipmapXhdpiGroup.Files.Add(ANDROIDSTUDIO_PROJ_DEFAULT_ICON_PNG, string.Empty);

                    Group mipmapXxhdpiGroup = new Group();
                    mipmapXxhdpiGroup.Files.Add(ANDROIDSTUDIO_PROJ_DEFAULT_ICON_PNG, string.Empty);

                    appGroup.AddToGroups(ANDROIDSTUDIO_PROJ_MODULE_MIPMAP_HDPI_DIR_NAME, mipmapHdpiGroup);
                    appGroup.AddToGroups(ANDROIDSTUDIO_PROJ_MODULE_MIPMAP_MDPI_DIR_NAME, mipmapMdpiGroup);
                    appGroup.AddToGroups(ANDROIDSTUDIO_PROJ_MODULE_MIPMAP_XHDPI_DIR_NAME, mipmapXhdpiGroup);
                    appGroup.AddToGroups(ANDROIDSTUDIO_PROJ_MODULE_MIPMAP_XXHDPI_DIR_NAME, mipmapXxhdpiGroup);

                    Group valuesGroup = new Group();
                    valuesGroup.Files.Add(ANDROIDSTUDIO_PROJ_STRINGS_FILENAME + ANDROIDSTUDIO_PROJ_XML_EXTENSION, string.Empty);
                    appGroup.AddToGroups(ANDROIDSTUDIO_PROJ_MODULE_VALUES_DIR_NAME, valuesGroup);

                    Group value820Group = new Group();
                    // An empty group still produces its folder, because both walks create a
                    // directory for every group they visit.
                    appGroup.AddToGroups(ANDROIDSTUDIO_PROJ_MODULE_VALUES_W820DP_DIR_NAME, value820Group);
                }

                Group rageActivityGroup = new Group();
                rageActivityGroup.Files.Add(ANDROIDSTUDIO_PROJ_RAGE_ACTIVITY_FILENAME + ANDROIDSTUDIO_PROJ_JAVA_EXTENSION, string.Empty);

                Group rageExportGroup = new Group();
                // This activity package folder name is a literal, unlike the project-named package
                // beside it.
                rageExportGroup.AddToGroups("Rage", rageActivityGroup);

                Group appJavaGroup = new Group();
                appJavaGroup.Files.Add(ANDROIDSTUDIO_PROJ_MAIN_ACTIVITY_FILENAME + ANDROIDSTUDIO_PROJ_JAVA_EXTENSION, string.Empty);

                Group projNameExportGroup = new Group();
                projNameExportGroup.AddToGroups(GetProjectName(), appJavaGroup);

                Group domainGroup = new Group();
                domainGroup.AddToGroups(ANDROID_COMPANY_DOMAIN, rageExportGroup);
                domainGroup.AddToGroups(ANDROID_COMPANY_DOMAIN, projNameExportGroup);

                Group comGroup = new Group();
                comGroup.AddToGroups(ANDROIDSTUDIO_PROJ_MODULE_COM_DIR_NAME, domainGroup);

                Group appMainGroup = new Group();
                appMainGroup.AddToGroups(ANDROIDSTUDIO_PROJ_MODULE_RES_DIR_NAME, appGroup);
                appMainGroup.AddToGroups(ANDROIDSTUDIO_PROJ_MODULE_JAVA_DIR_NAME, comGroup);
                // The manifest sits directly in src/main, next to the res and java folders.
                appMainGroup.Files.Add(ANDROIDSTUDIO_PROJ_MANIFEST_FILENAME + ANDROIDSTUDIO_PROJ_XML_EXTENSION, string.Empty);

                Group appSrcGroup = new Group();
                appSrcGroup.AddToGroups(ANDROIDSTUDIO_PROJ_MODULE_MAIN_DIR_NAME, appMainGroup);
               
                // Has no files, so the walk only creates the libs directory.
                Group appLibsGroup = new Group();

                Group appGroupDir = new Group();
                appGroupDir.AddToGroups(ANDROIDSTUDIO_PROJ_MODULE_SRC_DIR_NAME, appSrcGroup);
                appGroupDir.AddToGroups(ANDROIDSTUDIO_PROJ_MODULE_LIBS_DIR_NAME, appLibsGroup);
                appGroupDir.Files.Add(ANDROIDSTUDIO_PROJ_BUILD_GRADLE_FILENAME + ANDROIDSTUDIO_PROJ_GRADLE_EXTENSION, string.Empty);
                appGroupDir.Files.Add(ANDROIDSTUDIO_PROJ_CMAKELISTS_FILENAME, string.Empty);
                appGroupDir.Files.Add(ANDROIDSTUDIO_PROJ_PROGUARD_RULES_FILENAME, string.Empty);

                projectGroup.AddToGroups(ANDROIDSTUDIO_PROJ_MODULE_NAME, appGroupDir);
                #endregion
                #region Root Hierarchy
                // These three files sit at the project root, above the app module folder.
                projectGroup.Files.Add(ANDROIDSTUDIO_PROJ_BUILD_GRADLE_FILENAME + ANDROIDSTUDIO_PROJ_GRADLE_EXTENSION, string.Empty);
                projectGroup.Files.Add(ANDROIDSTUDIO_PROJ_SETTINGS_GRADLE_FILENAME + ANDROIDSTUDIO_PROJ_GRADLE_EXTENSION, string.Empty);
                projectGroup.Files.Add(ANDROIDSTUDIO_PROJ_GRADLE_PROPERTIES_FILENAME, string.Empty);
                #endregion
            }
        }
        
        private void CreateAndroidProjectDirectoriesAndFiles(ref ICollection<ExportedFile> o_filenamesExported)
        {
            if (this.projectGroup == null)
            {
                this.projectGroup = new Group();
                CreateAndroidProjectHierarchy(this.projectGroup);
            }

            // The walk starts at the project name, matching the paths PreDetermineExportedFiles
            // listed.
            CreateGroupDirectoryAndFiles(GetProjectName(), this.projectGroup, o_filenamesExported);

            // Runs after the tree walk and fills main/res with the configured icon set.
            this.CopyModuleIconResources();
        }

        private void CopyModuleIconResources()
        {
            string directory = GetFirstTargetForPlatform(Platform.Android).Scratch.Get(ANDROIDSTUDIO_SCRATCH_ICON_RESOURCE_SET_KEY);

            // An empty setting only warns; the export still succeeds without icons.
            if (directory == string.Empty)
            {
                Log.Warning("AndroidExporter : Warning : App Icon Set Not Set In Rules!");
                return;
            }

            // The source folder's layout, such as mipmap-hdpi/ic_launcher.png, is mirrored into
            // main/res, overwriting files of the same name.
            string iconResourceDirectory = GetIconResourcesDirectory();

            // Icons already at the destination are overwritten; a missing source folder throws.
            AndroidProjExporter.DirectoryCopy(Path.GetFullPath(Path.Combine(this.outputDirectory, directory)), iconResourceDirectory, true);
        }

        /// <summary>
        /// Lists the paths in depth-first order: first a group's own files, then each child group
        /// in dictionary order. For example, the relative path Foo\app\src maps to
        /// outputDirectory\Android\Foo\app\src.
        /// </summary>
        private void GetExportedFileListFromGroup(string _groupRelativePath, Group _group, ICollection<ExportedFile> o_filenamesExported)
        {
            // Separators are hard-coded backslashes, matching CreateGroupDirectoryAndFiles so that
            // both passes yield identical path strings.
            string pathToGroup = this.GetPlatformDirectory() + "\\" + _groupRelativePath;
            string directoryWhereFilesExported = Path.Combine(this.outputDirectory, pathToGroup);

            // Create the directory for this group, including all its parent directories - this will fail benignly if it already exists.
            System.IO.Directory.CreateDirectory(directoryWhereFilesExported);

            foreach (KeyValuePair<string, string> filePair in _group.Files)
            {
                string filename = filePair.Key;
                string exportedFile = directoryWhereFilesExported + "\\" + filename;
                o_filenamesExported.Add(new ExportedFile(exportedFile));
            }

            foreach (var groupPair in _group.Groups)
            {
                foreach (Group groupValue in groupPair.Value)
                {
                    GetExportedFileListFromGroup(_groupRelativePath + "\\" + groupPair.Key, groupValue, o_filenamesExported);
                }
            }
        }

        /// <summary>
        /// Walks the same tree as GetExportedFileListFromGroup, with the same path building. It
        /// creates each folder, runs the matching exporter for each file, and records only the
        /// files that exist afterwards.
        /// </summary>
        private void CreateGroupDirectoryAndFiles(string _groupRelativePath, Group _group, ICollection<ExportedFile> o_filenamesExported)
        {
            string pathToGroup = this.GetPlatformDirectory() + "\\" + _groupRelativePath;
            string relativeDirectoryPath = Path.Combine(this.outputDirectory, pathToGroup);

            // Create the directory for this group, including all its parent directories - this will fail benignly if it already exists.
            System.IO.Directory.CreateDirectory(relativeDirectoryPath);

            // The Files and Groups collections are copied with ToList, so the walk iterates over
            // snapshots.
            foreach (KeyValuePair<string, string> filePair in _group.Files.ToList())
            {
                string filename = filePair.Key;
                // ext is the text after the last dot, and parts[0] is the text before the first
                // dot. For example, proguard-rules.pro gives ext pro and base proguard-rules, and
                // CMakeLists.txt gives ext txt.
                string[] parts = filename.Split('.');
                string ext = parts.Last();

                FileType fileType = FileTypeExtensions.Create(this.Log, ext, true);

                string exportedFile = relativeDirectoryPath + "\\" + filename;
                
                BaseFileExporter fileExporter = null;
                switch (fileType)
                {
                    case FileType.Gradle:
                        // Ordinal comparison is case-sensitive, so only build or settings exactly
                        // select a Gradle exporter; any other .gradle file gets no exporter.
                        if (parts[0].Equals(ANDROIDSTUDIO_PROJ_BUILD_GRADLE_FILENAME, StringComparison.Ordinal))
                        {
                            fileExporter = new AndroidGradleBuildFileExporter(this.Project, this.GetProjectType(), this.GetProjectName(), AndroidProjExporter.ANDROIDSTUDIO_PROJ_MODULE_NAME, exportedFile);
                        }
                        else if (parts[0].Equals(ANDROIDSTUDIO_PROJ_SETTINGS_GRADLE_FILENAME, StringComparison.Ordinal))
                        {
                            fileExporter = new AndroidGradleSettingsFileExporter(ANDROIDSTUDIO_PROJ_MODULE_NAME, exportedFile);
                        }
                        break;

                    case FileType.Pro:
                        fileExporter = new AndroidProguardFileExporter(exportedFile);
                        break;

                    case FileType.Xml:
                        if (parts[0].Equals(ANDROIDSTUDIO_PROJ_STRINGS_FILENAME, StringComparison.Ordinal))
                        {
                            fileExporter = new AndroidStringsFileExporter(exportedFile, this.GetProjectName());
                        }
                        else if (parts[0].Equals(ANDROIDSTUDIO_PROJ_MANIFEST_FILENAME, StringComparison.Ordinal) && !System.IO.File.Exists(exportedFile))
                        {
                            fileExporter = new AndroidManifestFileExporter(AndroidProjExporter.ANDROID_COMPANY_DOMAIN, this.GetProjectName(), exportedFile);
                        }
                        break;

                    // Any .txt file is given CMake content; in this tree, CMakeLists.txt is the
                    // only one.
                    case FileType.Txt:
                        fileExporter = new AndroidCMakeFileExporter(exportedFile, this.Unity, this.Project, this.Log);
                        break;

                    case FileType.Properties:
                        fileExporter = new AndroidGradlePropertiesFileExporter(exportedFile);
                        break;

                    case FileType.Java:
                        // MainActivity is written only when it is absent, while RageActivity is
                        // regenerated on every export.
                        if (filename.Equals("MainActivity.java") && !System.IO.File.Exists(exportedFile))
                        {
                            fileExporter = new AndroidMainActivityJavaFileExporter(AndroidProjExporter.ANDROID_COMPANY_DOMAIN, this.GetProjectName(), exportedFile);
                        }
                        else if (filename.Equals("RageActivity.java"))
                        {
                            fileExporter = new AndroidRageActivityJavaFileExporter(exportedFile);
                        }
                        break;

                    // No exporter for icons; they come from CopyModuleIconResources.
                    case FileType.Png:
                        break;

                    default:
                        break;
                }

                ExportedFile expFile = new ExportedFile(exportedFile);
                if (fileExporter != null)
                {
                    // The exporter's return value is ignored; success is judged only by whether
                    // the file exists afterwards.
                    fileExporter.Export(exportedFile);                    
                }

                // A file that was skipped because it already existed still counts as exported. PNG
                // entries count even when no icon has been copied in.
                if (System.IO.File.Exists(exportedFile) || fileType == FileType.Png)
                {
                    o_filenamesExported.Add(expFile);
                }
                else
                {
                    // A missing file is only logged; it neither fails the export nor reaches the
                    // list that Verify checks.
                    this.Log.Warning("ANDROID WARNING : File Did Not Export : " + exportedFile);
                }
            }

            // Process any child groups (hmm, recursion).
            foreach (var groupPair in _group.Groups.ToList())
            {
                foreach (Group groupValue in groupPair.Value.ToList())
                {
                    this.CreateGroupDirectoryAndFiles(_groupRelativePath + "\\" + groupPair.Key, groupValue, o_filenamesExported);
                }
            }
        }

        private string GetPlatformDirectory()
        {
            return ANDROIDSTUDIO_PROJ_ANDROID_DIRECTORY;
        }

        private string GetIconResourcesDirectory()
        {
            // Builds the full path of Android\<project>\app\src\main\res, which is the same res
            // folder the tree walk created. For example, this gives <full
            // outputDirectory>\Android\Foo\app\src\main\res.
            return Path.GetFullPath(Path.Combine(this.outputDirectory, GetPlatformDirectory())) + "\\" + GetProjectName() + "\\" + ANDROIDSTUDIO_PROJ_MODULE_NAME +
                "\\" + ANDROIDSTUDIO_PROJ_MODULE_SRC_DIR_NAME + "\\" + ANDROIDSTUDIO_PROJ_MODULE_MAIN_DIR_NAME + "\\" + ANDROIDSTUDIO_PROJ_MODULE_RES_DIR_NAME;
        }

        /// <summary>
        /// http://msdn.microsoft.com/en-gb/library/bb762914.aspx
        /// </summary>
        /// <param name="sourceDirName"></param>
        /// <param name="destDirName"></param>
        /// <param name="copySubDirs"></param>
        private static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            // Get the subdirectories for the specified directory.
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);

            // A missing icon source folder throws out of CopyModuleIconResources and Export
            // instead of being logged.
            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + sourceDirName);
            }

            // The subdirectory list is captured before any copying starts.
            DirectoryInfo[] dirs = dir.GetDirectories();
            // If the destination directory doesn't exist, create it.
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            // Get the files in the directory and copy them to the new location.
            FileInfo[] files = dir.GetFiles();

            foreach (FileInfo file in files)
            {
                string temppath = Path.Combine(destDirName, file.Name);
                // Existing destination files are overwritten.
                FileInfo destInfo = file.CopyTo(temppath, true);

                // If the copied file is read only, remove the read only attribute.
                if ((destInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    // The read-only flag is cleared so that later exports can overwrite or delete
                    // the copied file.
                    FileAttributes fileAttributes = destInfo.Attributes & ~FileAttributes.ReadOnly;
                    File.SetAttributes(temppath, fileAttributes);
                }
            }

            // If copying subdirectories, copy them and their contents to new location.
            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string temppath = Path.Combine(destDirName, subdir.Name);
                    // Recurses with the same flag, so the whole subtree is copied.
                    DirectoryCopy(subdir.FullName, temppath, copySubDirs);
                }
            }
        }

        #endregion
        #region Misc

        private void Reset()
        {
            // Only the indent is reset; projectGroup and _exportedFiles are kept for the next
            // export.
            SetTableture(0);
        }

        #region Utility Methods

        protected void WriteLine(string line)
        {
            // Writes only when _projectDocument is set, prefixing the current tab indent.
            if (_projectDocument != null)
            {
                _projectDocument.WriteLine(_tableture + line);
            }
        }

        protected void PushTableture(int numTabs)
        {
            // Each push must be matched by a PopTableture; pushing 2 makes every line start with
            // two tabs.
            _tabletureStack.Push(numTabs);
            SetTableture(numTabs);
        }

        protected void PopTableture()
        {
            // When the stack becomes empty the indent returns to zero.
            _tabletureStack.Pop();
            // Pop on an empty stack throws InvalidOperationException, so calls must pair with
            // PushTableture.
            SetTableture(_tabletureStack.Count > 0 ? _tabletureStack.Peek() : 0);
        }

        protected void SetTableture(int numTabs)
        {
            // Rebuilds the prefix from scratch: 3 gives three tabs, and 0 or a negative value
            // gives an empty prefix.
            _tableture = "";

            for (int i = 0; i < numTabs; i++)
            {
                _tableture += "\t";
            }
        }

        #endregion
        #endregion
    }
}
