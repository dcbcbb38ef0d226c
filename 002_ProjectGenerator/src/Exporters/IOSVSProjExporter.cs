/*
 * Writes the files that let Visual Studio build an iOS project: one make file per configuration,
 * an Info.plist, a copy of the app icon, and a .vcxproj with its filters, all under
 * outputDirectory/IOS_VS/<project name>/. PreDetermineExportedFiles predicts that file list using
 * the same kind of gates Export uses. Both return early for DLL projects, and for Lib or Util
 * projects under a solution exporter. Export first rewrites the shared Project in place, then
 * creates directories, make files, the plist and the icon, and finally hands the Project to a
 * version-specific project writer. Every written path goes into the caller's collection, which can
 * then be checked for existence.
 */
using ProjectGenerator.Independent;
using RSG.Base.Logging.Universal;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.Compression;
using System.Collections;
using RSG.Base.Logging;

namespace ProjectGenerator.Exporters
{
    /// <summary>
    /// Exports IOS targets only, as IsTargetToBeExported decides. The stored exporter type sets
    /// both the Visual Studio year in file names and which version-specific project writer is used.
    /// </summary>
    internal class IOSVSProjExporter : IOSVSBuildExporter, IProjectExporter
    {
        /// <summary>
        /// visualStudioExporterType is stored unchanged; the later version and solution checks call
        /// GetBaseExporter on it.
        /// </summary>
        public IOSVSProjExporter(IUniversalLog log, String mangle, Boolean unity, Exporter visualStudioExporterType) : base(log, mangle, unity, true, false)
        {
            _visualStudioExporterType = visualStudioExporterType;

            Exporter baseExporter = _visualStudioExporterType.GetBaseExporter();
        }

        #region ExporterBase
        public Exporter ExporterType
        {
            get { return _visualStudioExporterType; }
        }
        #endregion ExporterBase

        #region IProjectExporter
        /// <summary>
        /// Returns false only when there is no IOS target or when the project write or verification
        /// fails. An invalid project, a DLL project, or a Lib/Util project under a solution base
        /// exporter returns true with nothing written.
        /// </summary>
        public Boolean Export(ICollection<ExportedFile> filenamesExported, bool verify = false)
        {
            Boolean result = true;

            if (IsProjectValid())
            {
                // A missing root directory is only logged, and export goes on.
                if (Project.RootDirectory == null)
                {
                    Log.Warning("Project does not have a root Directory!, fix the makefile.");
                }

                // The first IOS target decides the Lib/Util gate below. The DLL gate uses
                // GetProjectType instead.
                Target target = GetFirstTargetForPlatform(Platform.IOS);
                if (target == null)
                {
                    Log.Error("XcodeExporter : No IOS targets found!?");
                    return false;
                }

                if (GetProjectType() == ProjectType.StandardValues.Dll)
                {
                    Log.Warning("XcodeExporter : No support for DLL projects! Are you using the right .build for this project?");
                    return true;
                }

                // Lib and Util projects stop here only when the base exporter is one of the four
                // solution types. With a non-solution base they get a full export.
                if (target.ProjectType.Standard == ProjectType.StandardValues.Lib || target.ProjectType.Standard == ProjectType.StandardValues.Util)
                {
                    Exporter baseExporter = _visualStudioExporterType.GetBaseExporter();
                    switch (baseExporter)
                    {
                        case Exporter.IOS_VS2012_SLN:
                        case Exporter.IOS_VS2015_SLN:
                        case Exporter.IOS_VS2017_SLN:
                        case Exporter.IOS_VS2019_SLN:
                            // These project types are cropping up when generating the solution, but we dont actually want to build them as projects.
                            // Returning here generates the solution file but skips building of the projects.
                            return true;
                    }
                }

                result = ExportIOSVSProject(filenamesExported, verify);
            }

            return result;
        }

        /// <summary>
        /// Lists the paths Export would write, without writing any file. It does change the
        /// project, because AddDefaultTarget runs here. It adds nothing for invalid, target-less or
        /// DLL projects.
        /// </summary>
        public void PreDetermineExportedFiles(ICollection<ExportedFile> fileNames)
        {
            if (!IsProjectValid())
            {
                return;
            }

            Target target = GetFirstTargetForPlatform(Platform.IOS);
            if (target == null)
            {
                return;
            }

            if (GetProjectType() == ProjectType.StandardValues.Dll)
            {
                return;
            }

            if (target.ProjectType.Standard == ProjectType.StandardValues.Lib || target.ProjectType.Standard == ProjectType.StandardValues.Util)
            {
                // Unlike Export, this uses the base exporter only when Unity is set. Without
                // Unity, the raw type is compared with the four solution values.
                Exporter exporterType = (Unity == true ? _visualStudioExporterType.GetBaseExporter() : _visualStudioExporterType);

                switch (exporterType)
                {
                    case Exporter.IOS_VS2012_SLN:
                    case Exporter.IOS_VS2015_SLN:
                    case Exporter.IOS_VS2017_SLN:
                    case Exporter.IOS_VS2019_SLN:
                        // These project types are cropping up when generating the solution, but we dont actually want to build them as projects.
                        // Returning here generates the solution file but skips building of the projects.
                        return;
                }
            }

            // Util projects get no plist or make files, matching the Util check in
            // CreateIOSVSProject.
            if (target.ProjectType.Standard != ProjectType.StandardValues.Util)
            {
                // Each IOS target that has no Xcode target names gets the project name as its
                // single entry.
                AddDefaultTarget();

                // Same path that CreateIOSVSPLists builds, made absolute so it matches the entry
                // the plist export records.
                String plistFilename = Path.Combine(outputDirectory, GetPlatformDirectory(), GetProjectName(), XCODE_PLIST_FILENAME);
                string targetFilePath = Path.GetFullPath(plistFilename);

                fileNames.Add(new ExportedFile(targetFilePath));

                // One make file per IOS target, named by its config. For example, config Release,
                // a 2017 base exporter and project name Foo give
                // outputDirectory/IOS_VS/Foo/IOS_VS2017_Release.txt.
                foreach (Target makeTarget in Project.Targets.Where(t => IsTargetToBeExported(t)))
                {
                    fileNames.Add(new ExportedFile(GetIOSVSMakeFilePath(makeTarget.Config)));
                }
            }

            // The icon is listed only for Exe/App with a non-empty icon folder, the same condition
            // under which CreateIOSVSProject records it.
            if ((target.ProjectType.Standard == ProjectType.StandardValues.Exe || target.ProjectType.Standard == ProjectType.StandardValues.App) && target.XCodeSettings.IOSAppIconFolder != String.Empty)
            {
                fileNames.Add(new ExportedFile(GetIOSVSProjIconPath()));
            }

            // The .vcxproj and .vcxproj.filters are listed for every project that reaches this
            // point, Util included.
            fileNames.Add(new ExportedFile(GetIOSVSProjFilePath()));

            fileNames.Add(new ExportedFile(GetIOSVSProjFilterFilePath()));

            // The .props file is predicted only when the project has environment entries. Its name
            // carries no Visual Studio year.
            if (Project.Environment.Any())
            {
                fileNames.Add(new ExportedFile(GetIOSVSProjPropertyFilePath()));
            }

            // Adds the files the Unity transform produces, through the base class.
            PreDetermineExportedUnityFiles(fileNames);
        }

        /// <summary>
        /// Every target filter in this class goes through here. So only IOS targets get make files,
        /// include-path rewrites and default Xcode targets.
        /// </summary>
        protected override Boolean IsTargetToBeExported(Target _target)
        {
            return (_target.Platform == Platform.IOS);
        }
        #endregion // IProjectExporter

        /// <summary>
        /// Conversion runs before the Unity transform and the project write, so both see the
        /// rewritten paths and the added IOS_VS folder.
        /// </summary>
        private Boolean ExportIOSVSProject(ICollection<ExportedFile> filenamesExported, bool verify)
        {
            Boolean result = true;

            ConvertProjectInfoToXCodeFormat();

            // Both the constructor's Unity flag and the project's own Unity setting must be on.
            if (Unity == true && Project.Unity.Enabled == true)
            {
                UnityTransform(filenamesExported);
            }

            if (CreateIOSVSProject(Project, filenamesExported, verify) == false)
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Changes the shared Project in place, so later exporters read the changed data. For
        /// non-Util projects it adds an IOS_VS folder holding the plist (and, for Exe/App, the
        /// icon) to the project tree. It then splits ';'-joined include directories and makes
        /// include, force-include and library paths use '/'.
        /// </summary>
        private void ConvertProjectInfoToXCodeFormat()
        {
            Target target = GetFirstTargetForPlatform(Platform.IOS);
            // True for every project type except Util.
            Boolean nonPublicBuild = target.ProjectType.Standard != ProjectType.StandardValues.Util;

            if (nonPublicBuild)
            {
                // we need to add a folder for the info plist file if it doesn't exist
                String absParent = Path.GetDirectoryName(Project.Path);
                String name = absParent;

                // The folder is looked up by the project file's directory first, then by the root
                // directory. If neither is found, no IOS_VS folder is added.
                ProjectDirectory folder = GetProjectDirectoryByName(name);
                if (folder == null)
                {
                    folder = GetProjectDirectoryByName(Project.RootDirectory);
                }

                if (folder != null)
                {
                    // The new folder holds Info.plist, plus the icon file for Exe/App, so both
                    // appear in the generated project.
                    ProjectDirectory platformFolder = new ProjectDirectory(IOSVS_PLATFORM_DIRECTORY, true);

                    if (target.ProjectType.Standard == ProjectType.StandardValues.Exe || target.ProjectType.Standard == ProjectType.StandardValues.App)
                    {
                        platformFolder.Files.Add(new ProjectFile(IOSVS_APP_ICON_FILENAME));
                    }

                    ProjectFile plistFileProject = new ProjectFile(XCODE_PLIST_FILENAME);
                    platformFolder.Files.Add(plistFileProject);

                    folder.Add(platformFolder);
                }
            }

            // convert all additionalIncludeDirectories that contain ';' into multiple entries
            foreach (Target t in Project.Targets.Where(t => IsTargetToBeExported(t)))
            {
                // Example: the entry "a;b;;c" at index j becomes "a", and "b" and "c" are appended
                // to the end of the list. The empty piece between them is dropped.
                if (t.Settings.Compiler.AdditionalIncludeDirectories.Count() > 0)
                {
                    for (int j = 0, k = t.Settings.Compiler.AdditionalIncludeDirectories.Count(); j < k; j++)
                    {
                        String dir = t.Settings.Compiler.AdditionalIncludeDirectories[j];

                        if (dir.Contains(";"))
                        {
                            String[] splitDirs = dir.Split(';');
                            // An empty first piece, from an entry starting with ';', is still kept
                            // here. Later empty pieces are skipped.
                            t.Settings.Compiler.AdditionalIncludeDirectories[j] = splitDirs[0]; // set the current index (j) to be the first split element
                            for (int i = 1; i < splitDirs.Count(); i++)
                            {
                                if (splitDirs[i].Length > 0)
                                {
                                    t.Settings.Compiler.AdditionalIncludeDirectories.Add(splitDirs[i]);
                                    // k is refreshed after each append, so the loop also visits
                                    // the new entries. Those entries contain no ';' and are left
                                    // unchanged.
                                    k = t.Settings.Compiler.AdditionalIncludeDirectories.Count();
                                }
                            }
                        }
                    }
                }
            }

            // convert all $(ProjectDir)..\ paths to $(PROJECT_DIR)/../../ paths
            foreach (Target t in Project.Targets.Where(t => IsTargetToBeExported(t)))
            {
                if (t.Settings.Compiler.AdditionalIncludeDirectories.Count() > 0)
                {
                    for (int j = 0, k = t.Settings.Compiler.AdditionalIncludeDirectories.Count(); j < k; j++)
                    {
                        String dir = t.Settings.Compiler.AdditionalIncludeDirectories[j];

                        // Visual Studio will expand the ProjectDir to include the existing trailing '\\', need to preserve it as otherwise we will end up with '$(PROJECT_DIRE)/../'
                        if (dir == "$(ProjectDir)..")
                        {
                            // This gives "$(PROJECT_DIR)/../../../". The result does not start
                            // with "..", so the check below does not add the prefix a second time.
                            dir = "$(PROJECT_DIR)/../" + IOSVS_PROJECT_DIRECTORY_RELATIVE_PATH_MODIFIER;
                        }

                        // Relative paths get two more levels up, matching the depth of
                        // IOS_VS/<project name> below outputDirectory. For example, "..\inc"
                        // becomes "../../..\inc", and after the replace below, "../../../inc".
                        if (dir.StartsWith("..\\") || dir.StartsWith("../"))
                        {
                            dir = IOSVS_PROJECT_DIRECTORY_RELATIVE_PATH_MODIFIER + dir;
                        }

                        // Every entry gets '/' separators, including absolute Windows paths, which
                        // keep their drive letter.
                        t.Settings.Compiler.AdditionalIncludeDirectories[j] = dir.Replace('\\', '/');
                    }
                }

                {
                    // Force includes and library directories only get '/' separators. They are
                    // neither split on ';' nor given the relative prefix.
                    for (int j = 0, k = t.Settings.Compiler.ForceIncludes.Count(); j < k; j++)
                    {
                        String file = t.Settings.Compiler.ForceIncludes[j];
                        t.Settings.Compiler.ForceIncludes[j] = file.Replace('\\', '/');
                    }
                }

                for (int j = 0, k = t.Settings.Linker.AdditionalLibraryDirectories.Count(); j < k; j++)
                {
                    String dir = t.Settings.Linker.AdditionalLibraryDirectories[j];
                    t.Settings.Linker.AdditionalLibraryDirectories[j] = dir.Replace('\\', '/');
                }
            }
        }

        /// <summary>
        /// Order matters here. Directories come first, so the make files, plist and icon copy have
        /// somewhere to go. The make commands are stored on the targets before the same Project
        /// reaches the Visual Studio writer. Verification runs last, over the whole collection,
        /// including entries added before this call.
        /// </summary>
        private Boolean CreateIOSVSProject(Project _project, ICollection<ExportedFile> o_filenamesExported, bool _verify)
        {
            // The default target is added again here, after PreDetermineExportedFiles may already
            // have added it. It is only added when the list is still empty.
            AddDefaultTarget();

            // Create platform directory
            CreatePlatformDirectory();

            // Build project directory = platform/name/
            CreateProjectDirectory();

            // Build project directory = platform/name/build
            CreateBuildDirectory();

            Target target = GetFirstTargetForPlatform(Platform.IOS);
            // Util projects skip the make files and the plist, as PreDetermineExportedFiles
            // expects.
            if (target.ProjectType.Standard != ProjectType.StandardValues.Util)
            {
                GenerateIOSVSMakeCommands(o_filenamesExported);

                CreateIOSVSPLists(o_filenamesExported);
            }

            if (target.ProjectType.Standard == ProjectType.StandardValues.Exe || target.ProjectType.Standard == ProjectType.StandardValues.App)
            {
                String iconFolder = target.XCodeSettings.IOSAppIconFolder;

                if (iconFolder != String.Empty)
                {
                    // The file name is appended directly to the folder, so the configured folder
                    // must end with a path separator.
                    String iconSource = iconFolder + IOSVS_APP_ICON_FILENAME;
                    String iconTarget = GetIOSVSProjIconPath();

                    ExportedFile file = new ExportedFile(iconTarget);
                    // An icon already at the target is never overwritten, and a missing source is
                    // skipped without a message. The path is recorded either way, so verification
                    // fails if neither file exists.
                    if (System.IO.File.Exists(iconSource) && !System.IO.File.Exists(iconTarget))
                    {
                        File.Copy(iconSource, iconTarget);
                    }

                    o_filenamesExported.Add(file);
                }
            }

            // The boolean result of the project write is kept, and the file checks below are
            // added to it when verify is on.
            Boolean result = CreateIOSVSVCXProj(o_filenamesExported, _verify);

            // Verify everything that has been exported
            if (_verify == true)
            {
                // Verification only checks that each file exists, so a file left over from an
                // earlier run also passes.
                foreach (ExportedFile fileExported in o_filenamesExported)
                {
                    result &= Verify(fileExported.fileName);
                }
            }

            return result;
        }

        #region Helper Functions

        // Paths
        private String GetPlatformDirectory()
        {
            return IOSVS_PLATFORM_DIRECTORY;
        }

        /// <summary>
        /// Built with '\' and then converted to the platform separator. If the base exporter
        /// matches no year, the version is empty, giving for example IOS_VS_Debug.txt.
        /// </summary>
        private String GetIOSVSMakeFilePath(String _config)
        {
            String makeFilename = String.Format("{0}\\{1}\\{2}{3}_{4}{5}", GetPlatformDirectory(), GetProjectName(), GetPlatformDirectory(), GetVSVersionString(), _config, XCODE_MAKEFILE_EXTENSION);
            return Path.Combine(outputDirectory, makeFilename.Replace('\\', Path.DirectorySeparatorChar));
        }

        private String GetIOSVSProjIconPath()
        {
            String filename = String.Format("{0}\\{1}\\{2}", GetPlatformDirectory(), GetProjectName(), IOSVS_APP_ICON_FILENAME);
            return Path.Combine(outputDirectory, filename.Replace('\\', Path.DirectorySeparatorChar));
        }

        /// <summary>
        /// Only the four plain IOS_VS base values map to a year. Anything else returns an empty
        /// string, which leaves the year out of file names.
        /// </summary>
        private String GetVSVersionString()
        {
            Exporter baseType = _visualStudioExporterType.GetBaseExporter();

            // convert the visual studio exporter into a string we will use for the filename
            if (baseType == Exporter.IOS_VS2012)
            {
                return VS_VERSION_2012;
            }
            else if (baseType == Exporter.IOS_VS2015)
            {
                return VS_VERSION_2015;
            }
            else if (baseType == Exporter.IOS_VS2017)
            {
                return VS_VERSION_2017;
            }
            else if (baseType == Exporter.IOS_VS2019)
            {
                return VS_VERSION_2019;
            }

            return String.Empty;
        }

        /// <summary>
        /// The file name uses Project.Name, while the folder uses GetProjectName. For example, Name
        /// Foo with base 2019 and Unity on gives IOS_VS/&lt;project name&gt;/Foo_2019, then the
        /// UNITY suffix, then .vcxproj.
        /// </summary>
        private String GetIOSVSProjFilePath()
        {
            String project_filename = String.Format("{0}\\{1}\\{2}_{3}{4}{5}", GetPlatformDirectory(), GetProjectName(), Project.Name, GetVSVersionString(), (Unity == true ? UNITY : String.Empty), IOSVS_VSXPROJ_EXTENSION);
            return Path.Combine(outputDirectory, project_filename.Replace('\\', Path.DirectorySeparatorChar));
        }

        /// <summary>
        /// Same name as the project file but with .vcxproj.filters, so the two stay paired.
        /// </summary>
        private String GetIOSVSProjFilterFilePath()
        {
            String filterProjectFilename = String.Format("{0}\\{1}\\{2}_{3}{4}{5}", GetPlatformDirectory(), GetProjectName(), Project.Name, GetVSVersionString(), (Unity == true ? UNITY : String.Empty), IOSVS_VSXPROJ_FILTERS_EXTENSION);
            return Path.Combine(outputDirectory, filterProjectFilename.Replace('\\', Path.DirectorySeparatorChar));
        }

        /// <summary>
        /// No year or Unity suffix, so every Visual Studio version shares the same .props name.
        /// </summary>
        private String GetIOSVSProjPropertyFilePath()
        {
            string propertyFilename = String.Format("{0}\\{1}\\{2}", GetPlatformDirectory(), GetProjectName(), Project.Name + IOSVS_VSXPROJ_PROPERTIES_EXTENSION);

            return Path.Combine(outputDirectory, propertyFilename.Replace('\\', Path.DirectorySeparatorChar));
        }

        private void CreatePlatformDirectory()
        {
            String platformPath = Path.Combine(outputDirectory, GetPlatformDirectory());
            if (!Directory.Exists(platformPath))
            {
                Directory.CreateDirectory(platformPath);
            }
        }

        private void CreateProjectDirectory()
        {
            String projectPath = GetPlatformDirectory() + @"\" + GetProjectName();
            String buildProjectPath = Path.Combine(outputDirectory, projectPath);

            if (!Directory.Exists(buildProjectPath))
            {
                Directory.CreateDirectory(buildProjectPath);
            }
        }

        /// <summary>
        /// Directory.CreateDirectory also creates missing parent folders and does nothing when the
        /// folder already exists.
        /// </summary>
        private void CreateBuildDirectory()
        {
            String buildPath = GetPlatformDirectory() + @"\" + GetProjectName() + @"\" + IOSVS_BUILD_DIRECTORY;
            String buildLocation = Path.Combine(outputDirectory, buildPath);
            Directory.CreateDirectory(buildLocation);
        }

        /// <summary>
        /// Collects C, Cpp, M and MM files from the whole project tree, then checks the first IOS
        /// target's scratch data. It returns false with a warning only when neither architecture
        /// flag equals "true", ignoring case. For example, "TRUE" for 64-bit alone passes.
        /// </summary>
        private Boolean CreateIOSVSSrcLists(ICollection<ExportedFile> o_filenamesExported)
        {
            List<String> sourceFiles = new List<string>();

            FileType[] extensions =  new FileType[] { FileType.C, FileType.Cpp, FileType.M, FileType.MM };
            foreach (ProjectDirectory subDir in Project.Directories)
            {
                GetSourceFilesFromDirectory(subDir, extensions, false, ref sourceFiles);
            }

            // get supported architectures
            Target target = GetFirstTargetForPlatform(Platform.IOS);
            String support32Bit = target.Scratch.Get(SCRATCH_ARCHITECTURE_32BIT_SUPPORT_KEY);
            String support64Bit = target.Scratch.Get(SCRATCH_ARCHITECTURE_64BIT_SUPPORT_KEY);
            if (!support32Bit.Equals("true", StringComparison.OrdinalIgnoreCase) &&
                !support64Bit.Equals("true", StringComparison.OrdinalIgnoreCase))
            {
                Log.Warning("Error : CreateIOSVSSrcLists : No supported architecture?! Check rules files");

                return false;
            }

            return true;
        }

        /// <summary>
        /// Each Visual Studio version has its own project writer. It gets this exporter's log,
        /// mangler and Unity flag, plus the Project that was just rewritten. Any other base type
        /// creates no writer and returns false.
        /// </summary>
        private Boolean CreateIOSVSVCXProj(ICollection<ExportedFile> o_filenamesExported, bool verify)
        {
            Independent.IProjectExporter visualStudioExporter = null;
            switch (_visualStudioExporterType.GetBaseExporter()) // Note: The platform doesn't actually change between v11, v14 and v15, hence GetBaseExporter().
            {
                case Exporter.IOS_VS2012:
                    visualStudioExporter = new IOSVS2012ProjectExporter(Log, Mangler, Unity);
                    break;
                case Exporter.IOS_VS2015:
                    visualStudioExporter = new IOSVS2015ProjectExporter(Log, Mangler, Unity);
                    break;
                case Exporter.IOS_VS2017:
                    visualStudioExporter = new IOSVS2017ProjectExporter(Log, Mangler, Unity);
                    break;
                case Exporter.IOS_VS2019:
                    visualStudioExporter = new IOSVS2019ProjectExporter(Log, Mangler, Unity);
                    break;
            }
            if (visualStudioExporter != null)
            {
                visualStudioExporter.Project = Project;
                // Passes the same collection on, so the writer's files join this exporter's list
                // for verification.
                return visualStudioExporter.Export(o_filenamesExported, verify);
            }

            return false;
        }

        /// <summary>
        /// For each IOS target: gets build, rebuild and clean command lines from a make-file
        /// exporter, stores them on the target's make settings, writes the make file and records
        /// its path.
        /// </summary>
        private void GenerateIOSVSMakeCommands(ICollection<ExportedFile> o_filenamesExported)
        {
            foreach (Target target in Project.Targets.Where(t => IsTargetToBeExported(t)))
            {
                String iosvsMakeFile = GetIOSVSMakeFilePath(target.Config);

                // export directories
                String iosvsLibOutputDirectory = target.Scratch.Get(SCRATCH_LIB_EXPORT_DIRECTORY);

                // Build makefile exporter for IOS VS
                IOSVSMakeFileExporter iosvsMakeFileExporter = new IOSVSMakeFileExporter(Log, target, Unity, Project.RootDirectory, Project.Name, iosvsLibOutputDirectory, _visualStudioExporterType, iosvsMakeFile);

                String buildCommand = String.Empty;
                String rebuildCommand = String.Empty;
                String cleanCommand = String.Empty;
                // One make-file exporter per target: its three command strings overwrite the
                // target's make settings, then it writes the make file.
                iosvsMakeFileExporter.GetMakeCommandStrings(ref buildCommand, ref rebuildCommand, ref cleanCommand);
                target.Settings.Make.BuildCommandLine = buildCommand;
                target.Settings.Make.ReBuildCommandLine = rebuildCommand;
                target.Settings.Make.CleanCommandLine = cleanCommand;

                iosvsMakeFileExporter.Export(iosvsMakeFile);
                o_filenamesExported.Add(new ExportedFile(iosvsMakeFile));
            }
        }

        /// <summary>
        /// Returns true only when the full plist path is in the collection, compared as an exact
        /// string. That is why the path is made absolute first.
        /// </summary>
        private Boolean CreateIOSVSPLists(ICollection<ExportedFile> o_filenamesExported)
        {
            String f = Path.Combine(outputDirectory, GetPlatformDirectory(), GetProjectName(), XCODE_PLIST_FILENAME);
            String targetFilePath = Path.GetFullPath(f);

            CreateIOSVSPList(targetFilePath, o_filenamesExported);

            if (o_filenamesExported.Any(a => (String)(a.fileName) == targetFilePath) == false) // Only skip created targets in the Project
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads the plist values from the first IOS target's scratch data using the public keys
        /// below. URL schemes stay null when the scratch list has no entry for them. Returns
        /// whether the target path is in the collection afterwards.
        /// </summary>
        private Boolean CreateIOSVSPList(String _targetFileName, ICollection<ExportedFile> o_filenamesExported)
        {
            Target target = GetFirstTargetForPlatform(Platform.IOS);

            String CFBundleDevelopmentRegion = target.Scratch.Get(XCODE_IOS_PLIST_CONFIG_CFBUNDLEDEVELOPMENTREGION_KEY);
            String CFBundleExecutable = target.Scratch.Get(XCODE_IOS_PLIST_CONFIG_CFBUNDLEEXECUTABLE_KEY);
            String CFBundleIdentifier = target.Scratch.Get(XCODE_IOS_PLIST_CONFIG_CFBUNDLEIDENTIFER_KEY);
            String CFBundleInfoDictionaryVersion = target.Scratch.Get(XCODE_IOS_PLIST_CONFIG_CFBUNDLEINFODICTIONARYVERSION_KEY);
            String CFBundlePackageType = target.Scratch.Get(XCODE_IOS_PLIST_CONFIG_CFBUNDLEPACKAGETYPE_KEY);
            String CFBundleShortVersionString = target.Scratch.Get(XCODE_IOS_PLIST_CONFIG_CFBUNDLESHORTVERSIONSTRING_KEY);
            String CFBundleSigniture = target.Scratch.Get(XCODE_IOS_PLIST_CONFIG_CFBUNDLESIGNITURE_KEY);
            String CFBundleVersion = target.Scratch.Get(XCODE_IOS_PLIST_CONFIG_CFBUNDLEVERSION_KEY);
            String CFBundleName = target.Scratch.Get(XCODE_IOS_PLIST_CONFIG_CFBUNDLENAME_KEY);
            String CFBundleTypeRole = target.Scratch.Get(XCODE_IOS_PLIST_CONFIG_CFBUNDLETYPEROLE_KEY);
            String CFBundleURLName = target.Scratch.Get(XCODE_IOS_PLIST_CONFIG_CFBUNDLEURLNAME_KEY);

            ICollection<String> CFBundleURLSchemes = null;
            if (target.ScratchList.Contains(XCODE_IOS_PLIST_CONFIG_CFBUNDLEURLSCHEMES_KEY))
            {
                CFBundleURLSchemes = target.ScratchList.Get(XCODE_IOS_PLIST_CONFIG_CFBUNDLEURLSCHEMES_KEY);
            }

            XCodePListExporter.PListConfig plistConfig = new XCodePListExporter.PListConfig(CFBundleDevelopmentRegion, CFBundleExecutable, CFBundleIdentifier, CFBundleInfoDictionaryVersion, CFBundlePackageType, CFBundleShortVersionString, CFBundleSigniture, CFBundleVersion, GetProjectName(), CFBundleTypeRole, CFBundleURLName, CFBundleURLSchemes);
            XCodePListExporter.Export(target.XCodeSettings, GetProjectType(), Platform.IOS, _targetFileName, plistConfig, o_filenamesExported, true);

            return o_filenamesExported.Any(a => (String)(a.fileName) == _targetFileName);
        }

        /// <summary>
        /// Checks only that the file exists; its content is not inspected.
        /// </summary>
        public Boolean Verify(String filename)
        {
            // check resulting file exists, based on result
            if (!File.Exists(filename))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Goes over every target, but only IOS targets are changed.
        /// </summary>
        private void AddDefaultTarget()
        {
            foreach (Target target in Project.Targets)
            {
                // A project name is only appended when the target names no Xcode targets yet, so
                // repeated calls add no duplicates.
                if (IsTargetToBeExported(target) && !target.XCodeSettings.Targets.Any())
                {
                    target.XCodeSettings.Targets.Add(GetProjectName());
                }
            }
        }

        /// <summary>
        /// Depth-first: a directory's files are added before those of its subdirectories. In a
        /// Unity build, a file counts if its path contains the Unity folder name or it is not
        /// excluded. Otherwise, any file whose path contains that name is dropped, excluded or not.
        /// </summary>
        private void GetSourceFilesFromDirectory(
            ProjectDirectory _directory,
            FileType[] _extensions,
            Boolean _ignoreUnityFolder,
            ref List<String> o_sourceFiles)
        {
            // add all source from this dir path
            if (_directory.Files.Any())
            {
                String dirName = _directory.Path.Split(new char[] { '\\','/' }).Last();

                foreach (ProjectFile file in _directory.Files)
                {
                    String fileExtension = Path.GetExtension(file.Path);

                    // The file type comes from the extension alone. Only types listed in
                    // _extensions are kept.
                    FileType fileType = FileTypeExtensions.Create(Log, fileExtension, true);
                    // be sure the file type is of applicable type
                    if (_extensions.Contains(fileType))
                    {
                        if (IsUnityBuild())
                        {
                            if (file.Path.Contains(ExporterBase.UNITY_FOLDERNAME) ||
                                file.Excluded == false)
                            {
                                // Paths are stored absolute; a relative path is resolved against
                                // the current directory.
                                o_sourceFiles.Add(Path.GetFullPath(file.Path));
                            }
                        }
                        else
                        {
                            if (file.Path.Contains(ExporterBase.UNITY_FOLDERNAME) == false)
                            {
                                o_sourceFiles.Add(Path.GetFullPath(file.Path));
                            }
                        }
                    }
                }
            }

            // be sure we iterate subdirectories before the caller continues
            foreach (ProjectDirectory subDir in _directory.Directories)
            {
                // ignore any intermediate folders that are created for platforms that have no content
                if (subDir.Directories.Count > 0 || subDir.Files.Count > 0)
                {
                    String subDirName = subDir.Path.Split(new char[] { '\\', '/' }).Last();
                    GetSourceFilesFromDirectory(subDir, _extensions, _ignoreUnityFolder, ref o_sourceFiles);
                }
            }
        }

        /// <summary>
        /// True only when the constructor's Unity flag, the project's Unity setting and a project
        /// directory named after the Unity folder are all present.
        /// </summary>
        protected Boolean IsUnityBuild()
        {
            ProjectDirectory dir = GetProjectDirectoryByName(UNITY_FOLDERNAME);
            return (Unity && Project.Unity.Enabled && dir != null);
        }
        #endregion

        /// <summary>
        /// Fixed folder and file names. outputDirectory/IOS_VS/&lt;project name&gt;/ holds
        /// everything this exporter writes, with build/ inside it.
        /// </summary>
        private static readonly String IOSVS_PLATFORM_DIRECTORY = "IOS_VS";
        private static readonly String IOSVS_BUILD_DIRECTORY = "build";
        private static readonly String XCODE_MAKEFILE_EXTENSION = ".txt";
        private static readonly String XCODE_PLIST_FILENAME = "Info.plist";
        private static readonly String IOSVS_VSXPROJ_EXTENSION = ".vcxproj";
        private static readonly String IOSVS_VSXPROJ_FILTERS_EXTENSION = ".vcxproj.filters";
        private static readonly String IOSVS_VSXPROJ_PROPERTIES_EXTENSION = ".props";
        private static readonly String IOSVS_APP_ICON_FILENAME = "RageMobile_Icon_57x57.png";
        /// <summary>
        /// Two levels up, matching the depth of IOS_VS/&lt;project name&gt; below outputDirectory.
        /// It is prefixed to relative include paths.
        /// </summary>
        private static readonly String IOSVS_PROJECT_DIRECTORY_RELATIVE_PATH_MODIFIER = "../../";

        /// <summary>
        /// Tree of groups, each mapping file names to id strings. Searches look at a group's own
        /// files before its nested groups, depth first.
        /// </summary>
        private class Group
        {
            /// <summary>
            /// A callback that returns true stops the enumeration at once.
            /// </summary>
            public delegate Boolean Callback(String _fileKey, String _fileValue, FileType[] _extensions);

            public Dictionary<String, String> Files = new Dictionary<String, String>();
            public Dictionary<String, Group> Groups = new Dictionary<String, Group>();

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

            private Boolean EnumerateRecurssive(Callback _callback, Group _group, FileType[] _extensions)
            {
                foreach (KeyValuePair<String, String> item in _group.Files)
                {
                    if (_callback(item.Key, item.Value, _extensions))
                    {
                        return true;
                    }
                }

                foreach (KeyValuePair<String, Group> item in _group.Groups)
                {
                    if (EnumerateRecurssive(_callback, item.Value, _extensions))
                    {
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// Visits this group's files, then each nested group recursively. Returns true at the
            /// first callback that returns true, and false when none does.
            /// </summary>
            public Boolean Enumerate(Callback _callback, FileType[] _extensions)
            {
                foreach (KeyValuePair<String, String> item in Files)
                {
                    if (_callback(item.Key, item.Value, _extensions))
                    {
                        return true;
                    }
                }

                foreach (KeyValuePair<String, Group> item in Groups)
                {
                    if (EnumerateRecurssive(_callback, item.Value, _extensions))
                    {
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// Returns the id of the first file name that matches, searching this level and then
            /// nested groups. Returns INVALID when nothing matches. Names are compared one by one
            /// with exact, case-sensitive equality.
            /// </summary>
            public String GetId(String _filename)
            {
                // exists in current scope?
                foreach (KeyValuePair<String, String> item in Files)
                {
                    if (item.Key == _filename)
                    {
                        return item.Value;
                    }
                }

                // recurse?
                foreach (KeyValuePair<String, Group> item in Groups)
                {
                    String uuid = GetIdRecurssive(_filename, item.Value);
                    if (uuid != INVALID)
                    {
                        return uuid;
                    }
                }

                return INVALID;
            }

            private String GetIdRecurssive(String _filename, Group _group)
            {
                foreach (KeyValuePair<String, String> item in _group.Files)
                {
                    if (item.Key == _filename)
                    {
                        return item.Value;
                    }
                }

                foreach (KeyValuePair<String, Group> item in _group.Groups)
                {
                    String uuid = GetIdRecurssive(_filename, item.Value);
                    if (uuid != INVALID)
                    {
                        return uuid;
                    }
                }

                return INVALID;
            }
        }
        
        /// <summary>
        /// Public scratch keys under which plist values are stored on a target. CreateIOSVSPList
        /// reads each of them.
        /// </summary>
        public static readonly String XCODE_IOS_PLIST_CONFIG_CFBUNDLEDEVELOPMENTREGION_KEY = "IOSPList_CFBundleDevelopmentRegion";
        public static readonly String XCODE_IOS_PLIST_CONFIG_CFBUNDLEEXECUTABLE_KEY = "IOSPList_CFBundleExecutable";
        public static readonly String XCODE_IOS_PLIST_CONFIG_CFBUNDLEIDENTIFER_KEY = "IOSPList_CFBundleIdentifier";
        public static readonly String XCODE_IOS_PLIST_CONFIG_CFBUNDLEINFODICTIONARYVERSION_KEY = "IOSPList_CFBundleInfoDictionaryVersion";
        public static readonly String XCODE_IOS_PLIST_CONFIG_CFBUNDLEPACKAGETYPE_KEY = "IOSPList_CFBundlePackageType";
        public static readonly String XCODE_IOS_PLIST_CONFIG_CFBUNDLESHORTVERSIONSTRING_KEY = "IOSPList_CFBundleShortVersionString";
        public static readonly String XCODE_IOS_PLIST_CONFIG_CFBUNDLESIGNITURE_KEY = "IOSPList_CFBundleSignature";
        public static readonly String XCODE_IOS_PLIST_CONFIG_CFBUNDLEVERSION_KEY = "IOSPList_CFBundleVersion";
        public static readonly String XCODE_IOS_PLIST_CONFIG_CFBUNDLENAME_KEY = "IOSPList_CFBundleName";
        public static readonly String XCODE_IOS_PLIST_CONFIG_CFBUNDLETYPEROLE_KEY = "IOSPList_CFBundleTypeRole";
        public static readonly String XCODE_IOS_PLIST_CONFIG_CFBUNDLEURLNAME_KEY = "IOSPList_CFBundleURLName";
        public static readonly String XCODE_IOS_PLIST_CONFIG_CFBUNDLEURLSCHEMES_KEY = "IOSPList_CFBundleURLSchemes";
        /// <summary>
        /// Scratch keys checked by CreateIOSVSSrcLists. A value of "true", in any case, turns that
        /// architecture on.
        /// </summary>
        private static readonly String SCRATCH_ARCHITECTURE_32BIT_SUPPORT_KEY = "IOSSupport32Bit";
        private static readonly String SCRATCH_ARCHITECTURE_64BIT_SUPPORT_KEY = "IOSSupport64Bit";

        private static readonly String SCRATCH_LIB_EXPORT_DIRECTORY = "IOSVSLibOutputDirectory";
        /// <summary>
        /// Year strings placed in make, project and filter file names.
        /// </summary>
        private static readonly String VS_VERSION_2012 = "2012";
        private static readonly String VS_VERSION_2015 = "2015";
        private static readonly String VS_VERSION_2017 = "2017";
        private static readonly String VS_VERSION_2019 = "2019";

        /// <summary>
        /// Value returned by Group.GetId when no file name matches.
        /// </summary>
        public static readonly String INVALID = "INVALID";

        /// <summary>
        /// Exporter type as given to the constructor. ExporterType returns it unchanged, and the
        /// version lookups apply GetBaseExporter to it.
        /// </summary>
        private Exporter _visualStudioExporterType;
    }
}
