/*
 * Writes Visual Studio 2019 MSBuild project and filters content for iOS targets by overriding
 * hooks of MSProjExporter. Only active targets that pass IsTargetToBeExported get configurations,
 * property groups, item definition groups and resource entries, and each of them is presented to
 * Visual Studio as a Win64 configuration. Exe, App and Lib targets are built through NMake command
 * lines, so source files go in as None items rather than compiled ones. Output goes to an
 * IOS_VS\<project> subfolder, and relative paths, environment values and library references are
 * shifted to match that depth. Source trees are walked recursively: RecurseDirectory fills the
 * project item groups and FiltersRecurseDirectoryByExtentionFilters writes the filter entries,
 * both choosing an element by each file's FileType.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using ProjectGenerator;
using ProjectGenerator.Independent;
using ProjectGenerator.Utils;
using RSG.Base.Logging;
using RSG.Base.Logging.Universal;

namespace ProjectGenerator.Exporters
{
    /// <summary>
    /// Specialises MSProjExporter through overrides. Several of them read inherited state such as
    /// Project, Unity, Log and the file-type cursor members FileType, LastExt, RegexFileOverride
    /// and LastGroupKeyFileOverride, so calls on the same instance see each other's updates to
    /// those members.
    /// </summary>
    public class IOSVSMSProjExporter : MSProjExporter
    {
        #region Constants
        /// <summary>
        /// Two parent-directory steps that ResolveEnvironmentValue appends. They match the two
        /// folders, IOS_VS and the project name, that GetVcxProjOutputFilename inserts below the
        /// output directory.
        /// </summary>
        private static readonly string IOS_VS_PROJECT_DIRECTORY_RELATIVE_PATH_MODIFIER = "..\\..\\";
        /// <summary>
        /// Folder name used in the project output path, in the rooted-path rewrites for property
        /// sheets and in library reference paths. All of these read this constant, so changing it
        /// moves them together.
        /// </summary>
        private static readonly string IOS_VS_EXPORT_DIRECTORY = "IOS_VS";
        #endregion

        #region Protected Properties
        /// <summary>
        /// Identifies this exporter as the VS2019 iOS variant. PlatformToolset compares a target's
        /// base exporter against this same family of values.
        /// </summary>
        public override Exporter ExporterType { get { return (Exporter.IOS_VS2019); } }

        /// <summary>
        /// Version string handed to ProjectGuid when CreateItemGroupProjectReferences resolves the
        /// GUIDs of referenced projects.
        /// </summary>
        protected override String VsVersion { get { return ("2019"); } }
        #endregion Protected Properties

        #region Protected Constructor(s)
        /// <summary>
        /// Forwards the log, the mangle suffix and the unity flag unchanged to MSProjExporter.
        /// Unity later adds the UNITY suffix to output and reference folder names.
        /// </summary>
        protected IOSVSMSProjExporter(IUniversalLog log, string mangle, bool unity)
            : base(log, mangle, unity)
        {
        }
        #endregion Protected Constructor(s)

        #region Protected Methods
        /// <summary>
        /// Decides which targets are exported. In parser-extract mode Win64 targets are taken
        /// instead of iOS ones, so a project with only IOS targets exports none of them in that
        /// mode.
        /// </summary>
        protected override Boolean IsTargetToBeExported(Target _target)
        {
            if (Project.ParserExtract)
            {
                return (_target.Platform == Platform.Win64);
            }
            return (_target.Platform == Platform.IOS);
        }

        /// <summary>
        /// Builds the project file path as
        /// &lt;outputDirectory&gt;\IOS_VS\&lt;name&gt;[UNITY]\&lt;name&gt;&lt;MangledSuffixVcxProj&gt;.
        /// The combined folder is also stored back into the outputDirectory field, so later reads
        /// of that field see the subfolder. Example: output directory X, project Foo, unity off
        /// gives X\IOS_VS\Foo\Foo followed by the mangled suffix.
        /// </summary>
        protected override string GetVcxProjOutputFilename(Project project)
        {
            string projectName = project.Name + MangledSuffixVcxProj;

            outputDirectory = System.IO.Path.Combine(outputDirectory, (IOS_VS_EXPORT_DIRECTORY + System.IO.Path.DirectorySeparatorChar + project.Name + ((this.Unity) ? ExporterBase.UNITY : System.String.Empty)));
            return outputDirectory + System.IO.Path.DirectorySeparatorChar + projectName;
        }

        /// <summary>
        /// Returns a bare file name with no directory: the project name, the mangled vcxproj suffix
        /// and then the filters file type.
        /// </summary>
        protected override String GetFiltersFilename(Project project)
        {
            return (project.Name + MangledSuffixVcxProj + MSProjExporter.FILTERS_FILETYPE);
        }

        /// <summary>
        /// The property sheet file name and the reference to it (below) are the same bare name, the
        /// project name plus the props file type. Unlike the project and filters names, it carries
        /// no mangle suffix.
        /// </summary>
        protected override String GetPropertySheetFilename(Project project)
        {
            return (project.Name + VS_FILETYPE_PROPS);
        }

        protected override String GetPropertySheetProjectReference(Project project)
        {
            return (project.Name + VS_FILETYPE_PROPS);
        }

        /// <summary>
        /// Only values ending in a backslash parent step are changed. Example: C:\root\.. becomes
        /// C:\root\..\..\..\, which adds the two extra steps. Any other value, including one that
        /// ends in a forward-slash parent step, is returned unchanged.
        /// </summary>
        protected override String ResolveEnvironmentValue(String value)
        {
            if (value.EndsWith("\\.."))
            {
                return (value + "\\" + IOS_VS_PROJECT_DIRECTORY_RELATIVE_PATH_MODIFIER);
            }
            return (value);
        }

        /// <summary>
        /// Appends one filter entry per file in this directory whose type matches the requested
        /// extension; FileType.None accepts every type. It then recurses into child directories
        /// with depth plus one. Returns true when this directory or any descendant produced at
        /// least one entry.
        /// </summary>
        protected override Boolean FiltersRecurseDirectoryByExtentionFilters(XmlDocument doc, XmlElement element,
            ProjectDirectory directory, FileType extension, Int32 depth, String remove = null)
        {
            bool added = false;

            FileType lastextension = FileType.None;
            String lastext = null;

            foreach (ProjectFile file in directory.Files)
            {
                XmlElement fileentry = null;
                String ext = Path.GetExtension(file.Path);

                // Resolves lastextension from the file's extension. The branches below compare it
                // with the requested extension, so a pass for one FileType emits only files of
                // that type.
                if (lastext == null || !String.Equals(lastext, ext))
                    lastextension = FileTypeExtensions.Create(Log, ext, true);

                // Only virtual directories get a filter name, built by PathToFilterPath from the
                // directory path with the remove prefix. For real directories filtername stays
                // null and is passed on as null to AddFilterForFileExtension.
                String filtername = ((directory.IsVirtual) ? (PathToFilterPath(directory.Path, remove)) : (null));
                // In the Psc pass a parsed file is listed under its path plus the Psc extension
                // string. That path is made relative, prefixed with two parent steps and
                // lower-cased before it becomes the CustomBuild Include.
                if (file.Parse && extension == FileType.Psc)
                {
                    String relfilterpath = FilenameToRelFilterPath(file.Path + FileTypeExtensions.EnumToString(extension));
                    relfilterpath = "..\\..\\" + relfilterpath;
                    relfilterpath = relfilterpath.ToLower();
                    fileentry = AppendElementWithAttribute(doc, element, "CustomBuild", "Include", relfilterpath);
                }
                else if (file.Custom)
                {
                    // Custom files are listed only in a pass whose extension is None or equals the
                    // file's type. A file with at least one custom command becomes CustomBuild;
                    // one whose command set is null or empty becomes None.
                    if (extension == FileType.None || extension == lastextension)
                    {
                        //Add completly custom cases here!
                        if (file.CustomCommand != null && file.CustomCommand.Count() > 0)
                        {
                            fileentry = AppendElementWithAttribute(doc, element, "CustomBuild", "Include", FilenameToRelFilterPath(file.Path));
                        }
                        else
                        {
                            fileentry = AppendElementWithAttribute(doc, element, "None", "Include", FilenameToRelFilterPath(file.Path));
                        }
                    }
                }
                else if (extension == FileType.None || extension == lastextension)
                {
                    // Chooses the element by type. C, C++ and Objective-C sources are filed as
                    // None, which is consistent with the Makefile configuration type, and headers
                    // are filed as ClInclude. Several asset types use their own item names. An
                    // unlisted type logs an error and gets no entry, so it never counts toward
                    // added.
                    switch (lastextension)
                    {
                        case FileType.Cpp:
                        case FileType.C:
                        case FileType.CC:
                        case FileType.M:
                        case FileType.MM:
                            String cpppath = FilenameToRelFilterPath(file.Path).ToLower();
                            fileentry = AppendElementWithAttribute(doc, element, "None", "Include", cpppath);
                            break;

                        case FileType.Rc:
                            fileentry = AppendElementWithAttribute(doc, element, "ResourceCompile", "Include", FilenameToRelFilterPath(file.Path));
                            break;
                        case FileType.H:
                        case FileType.Inl:
                            String hpath = FilenameToRelFilterPath(file.Path).ToLower();
                            fileentry = AppendElementWithAttribute(doc, element, "ClInclude", "Include", hpath);
                            break;
                        case FileType.PList:
                            fileentry = AppendElementWithAttribute(doc, element, "None", "Include", FilenameToRelFilterPath(file.Path));
                            break;
                        case FileType.Def:
                        case FileType.Frag:
                        case FileType.Job:
                        case FileType.Txt:
                        case FileType.Build:
                        case FileType.Makefile:
                        case FileType.Task:
                        case FileType.Sch:
                        case FileType.Dtx:
                        case FileType.Spa:
                        case FileType.Inc:
                        case FileType.Fxh:
                        case FileType.Rc2:
                        case FileType.Bat:
                        case FileType.Config:
                        case FileType.Xsd:
                            fileentry = AppendElementWithAttribute(doc, element, "None", "Include", FilenameToRelFilterPath(file.Path));
                            break;
                        case FileType.Appxmanifest:
                            fileentry = AppendElementWithAttribute(doc, element, "AppxManifest", "Include", FilenameToRelFilterPath(file.Path));
                            break;
                        case FileType.Png:
                            fileentry = AppendElementWithAttribute(doc, element, "Image", "Include", FilenameToRelFilterPath(file.Path));
                            break;
                        case FileType.Fx:
                            fileentry = AppendElementWithAttribute(doc, element, "FX", "Include", FilenameToRelFilterPath(file.Path));
                            break;
                        case FileType.Xml:
                            fileentry = AppendElementWithAttribute(doc, element, "Xml", "Include", FilenameToRelFilterPath(file.Path));
                            // Xml entries also get a SubType child set to Designer under the same
                            // file entry.
                            AppendElementWithTextNode(doc, fileentry, "SubType", "Designer");
                            break;
                        default:
                            Log.Error("Filters File Extension {0} is unhandled @ {1}", ext, file.Path);
                            break;
                    }
                }

                // Only files that produced an entry are attached to a filter and counted; skipped
                // files leave added unchanged.
                if (fileentry != null)
                {
                    AddFilterForFileExtension(doc, depth, remove, file, filtername, fileentry);
                    added = true;
                }
            }

            // When the caller passed no remove prefix, each child computes one from the back path
            // of its parent directory and passes it down. In deeper calls remove is already set,
            // so the prefix chosen at the first level is reused for the whole subtree below it.
            Boolean burnremove = (remove == null);
            foreach (ProjectDirectory childDirectory in directory.Directories)
            {
                if (burnremove)
                    remove = BackPath(Path.GetDirectoryName(childDirectory.Path));

                // A child's result can only turn added on. A false from one child never clears a
                // true from an earlier file or child.
                Boolean success = FiltersRecurseDirectoryByExtentionFilters(doc, element, childDirectory, extension, depth + 1, remove);
                if (success)
                    added = true;
            }

            return (added);
        }

        /// <summary>
        /// Writes one ProjectConfiguration per active exported target. Its Include is the target
        /// name with every IOS substring replaced by the Win64 platform string, and its Platform
        /// child is always that Win64 string. Example: a target named Debug|IOS becomes Debug|
        /// followed by the Win64 string, with Configuration taken from target.Config.
        /// </summary>
        protected override XmlElement CreateProjectConfigurations(XmlDocument doc,
            XmlElement root)
        {
            XmlElement projectConfigurationsElement = AppendElementWithAttribute(doc, root,
                MSBuildExporter.MSBUILD_ITEMGROUP, "Label", "ProjectConfigurations");

            IEnumerable<Target> targets = Project.Targets.Where(n => n.Active);
            foreach (Target target in targets)
            {
                if (IsTargetToBeExported(target) == false)
                    continue;

                String name = target.Name;
                name = name.Replace("IOS", Platform.Win64.EnumToString());
                XmlElement configurationElement = AppendElementWithAttribute(doc, projectConfigurationsElement,
                    "ProjectConfiguration", "Include", name);
                
                String configuration = target.Config;
                AppendElementWithTextNode(doc, configurationElement, "Configuration", configuration);
                AppendElementWithTextNode(doc, configurationElement, "Platform", Platform.Win64.EnumToString());
            }

            return (projectConfigurationsElement);
        }

        /// <summary>
        /// Maps the target's standard project type to the ConfigurationType property: Util becomes
        /// Utility. The explicitly listed unsupported types and any unlisted value log an error and
        /// return the key paired with null.
        /// </summary>
        protected override KeyValuePair<String, String> ProjectType(Target target)
        {
            String cfgTypeKeyElem = "ConfigurationType";
            switch (target.ProjectType.Standard)
            {
                case (ProjectGenerator.Independent.ProjectType.StandardValues.Util):
                    return (new KeyValuePair<String, String>(cfgTypeKeyElem, "Utility"));
                case (ProjectGenerator.Independent.ProjectType.StandardValues.Exe):
                case (ProjectGenerator.Independent.ProjectType.StandardValues.App):
                case (ProjectGenerator.Independent.ProjectType.StandardValues.Lib):
                    // Exe, App and Lib are all emitted as Makefile projects, matching the NMake
                    // command lines written per target. Other types log an error and give a null
                    // value.
                    return (new KeyValuePair<String, String>(cfgTypeKeyElem, "Makefile"));
                case (ProjectGenerator.Independent.ProjectType.StandardValues.Dll):
                case (ProjectGenerator.Independent.ProjectType.StandardValues.Make):
                case (ProjectGenerator.Independent.ProjectType.StandardValues.Invalid):
                case (ProjectGenerator.Independent.ProjectType.StandardValues.Custom):
                    Log.Error("Error: an invalid ProjectType was encountered");
                    return (new KeyValuePair<String, String>(cfgTypeKeyElem, null));
                default:
                    Log.Error("Error: an unknown/unsupported ProjectType was encountered");
                    return (new KeyValuePair<String, String>(cfgTypeKeyElem, null));
            }
        }

        /// <summary>
        /// A PlatformToolset set explicitly in the target's general settings is used as is.
        /// Otherwise the toolset follows the base exporter: VS2012 gives v110_xp, VS2015 gives
        /// v140, VS2017 gives v141 and VS2019 gives v142. Any other base exporter returns the key
        /// paired with null.
        /// </summary>
        protected override KeyValuePair<String, String> PlatformToolset(Target target)
        {
            String toolsetKey = "PlatformToolset";
            if (String.IsNullOrEmpty(target.Settings.General.PlatformToolset))
            {
                Exporter baseExporter = target.Exporter.GetBaseExporter();

                if (baseExporter == Exporter.IOS_VS2012)
                {
                    return (new KeyValuePair<String, String>(toolsetKey, "v110_xp")); // Use XP build support for generic VS builds
                }
                if (baseExporter == Exporter.IOS_VS2015)
                {
                    return (new KeyValuePair<String, String>(toolsetKey, "v140"));
                }
                else if (baseExporter == Exporter.IOS_VS2017)
                {
                    return (new KeyValuePair<String, String>(toolsetKey, "v141"));
                }
                else if (baseExporter == Exporter.IOS_VS2019)
                {
                    return (new KeyValuePair<String, String>(toolsetKey, "v142"));
                }

                return (new KeyValuePair<String, String>(toolsetKey, null));
            }

            return (new KeyValuePair<String, String>(toolsetKey, target.Settings.General.PlatformToolset));
        }

        /// <summary>
        /// Reads the edit-and-continue setting from the first target only. It expects exactly three
        /// comma-separated parts: condition property, condition value and sheet path. A blank
        /// setting or any other part count writes nothing. Example: the setting A,B,sheet.props
        /// yields an Import whose Condition is 'A'=='B' and whose Project is sheet.props.
        /// </summary>
        protected override void CreateImportPropertySheetEditAndContinue(XmlDocument doc,
            XmlElement root)
        {
            String editAndContinueProp = Project.Targets.First().Settings.General.EditAndContinuePropertySheet;
            if (String.IsNullOrWhiteSpace(editAndContinueProp))
                return;

            String[] editAndContinueSplit = editAndContinueProp.Split(new Char[]{','});
            if (editAndContinueSplit.Length != 3)
                return;

            String pscConditionType = editAndContinueSplit[0];
            String pscConditionState = editAndContinueSplit[1];
            String editAndContinuePath = editAndContinueSplit[2];

            // A rooted path is made absolute, then rewritten by FileUtils.GetRelativePath against
            // <project folder>\IOS_VS\<project name>. A relative path is written unchanged.
            if (System.IO.Path.IsPathRooted(editAndContinuePath) == true)
            {
                editAndContinuePath = System.IO.Path.GetFullPath(editAndContinuePath);
                String projectOutputDirectory = System.IO.Path.GetDirectoryName(this.Project.Path);
                projectOutputDirectory += ("\\" + IOS_VS_EXPORT_DIRECTORY + "\\" + this.Project.Name);
                String projectFullOutputDirectory = System.IO.Path.GetFullPath(projectOutputDirectory);

                editAndContinuePath = FileUtils.GetRelativePath(editAndContinuePath, projectFullOutputDirectory);
            }

            Dictionary<String, String> dict = new Dictionary<String, String>()
            {
                {"Condition", String.Format("'{0}'=='{1}'", pscConditionType, pscConditionState)},
                {"Project", editAndContinuePath}
            };
            AppendElementWithAttributes(doc, root,
                MSBuildExporter.MSBUILD_IMPORT, dict);
        }

        /// <summary>
        /// Emits one Import per non-blank entry in the first target's PropertySheets2 list, in list
        /// order. Each gets the same rooted-path rewrite as the edit-and-continue sheet, but these
        /// imports carry no Condition.
        /// </summary>
        protected override void CreateImportPropertySheets2(XmlDocument doc, XmlElement root)
        {
            IEnumerable<String> propSheets = Project.Targets.First().Settings.General.PropertySheets2
                .Where(s => !String.IsNullOrWhiteSpace(s));
            foreach (String propSheet in propSheets)
            {
                String outputPropSheet = propSheet;
                if (System.IO.Path.IsPathRooted(outputPropSheet) == true)
                {
                    outputPropSheet = System.IO.Path.GetFullPath(outputPropSheet);
                    String projectOutputDirectory = System.IO.Path.GetDirectoryName(this.Project.Path);
                    projectOutputDirectory += ("\\" + IOS_VS_EXPORT_DIRECTORY + "\\" + this.Project.Name);
                    String projectFullOutputDirectory = System.IO.Path.GetFullPath(projectOutputDirectory);

                    outputPropSheet = FileUtils.GetRelativePath(outputPropSheet, projectFullOutputDirectory);
                }

                Dictionary<String, String> dict = new Dictionary<String, String>()
                {
                    {"Project", outputPropSheet}
                };
                AppendElementWithAttributes(doc, root,
                    MSBuildExporter.MSBUILD_IMPORT, dict);
            }
        }

        /// <summary>
        /// Adds one ItemDefinitionGroup per active exported target, passing the target to
        /// AppendElement. The build log, pre-build event and post-build event are appended into it
        /// in that order.
        /// </summary>
        protected override void CreateItemDefinitionGroupEmptyLabelForEachTarget(XmlDocument doc,
            XmlElement root)
        {
            IEnumerable<Target> targets = Project.Targets.Where(n => n.Active);
            foreach (Target target in targets)
            {
                if (IsTargetToBeExported(target) == false)
                    continue;

                XmlElement elem = AppendElement(doc, root,
                    MSBuildExporter.MSBUILD_ITEMDEFINITIONGROUP, target);

                // Build Logging Stuff
                AddBuildLog(doc, target, elem);

                // Additional command to execute on build step
                AddPreBuildEvent(doc, target, elem);

                // Additional command to execute after build step
                AddPostBuildEvent(doc, target, elem);
            }   
        }

        /// <summary>
        /// Adds one ProjectReference per library in the first target's linker settings. Each path
        /// is moved into its IOS_VS folder, has environment variables expanded and is made absolute
        /// before lookup. A reference is still written when no file is found, after a warning has
        /// been logged.
        /// </summary>
        protected override void CreateItemGroupProjectReferences(XmlDocument doc, XmlElement root,
            ICollection<ExportedFile> filenamesExported)
        {
            // Add project references
            XmlElement libContainer = AppendElement(doc, root,
                MSBuildExporter.MSBUILD_ITEMGROUP, null);

            // Note: we are assuming that all libs are the same across all target builds
            foreach (String library in Project.Targets[0].Settings.Linker.Libraries)
            {
                string f_w_path = library;
                // Example: ..\libs\foo becomes ..\libs\IOS_VS\foo\foo, with the UNITY suffix after
                // the folder name when unity is on. The mangled vcxproj suffix is then appended to
                // form the first candidate path.
                f_w_path = AddIOSVSDirectoryToPath(f_w_path);
                String fullPath = System.IO.Path.GetFullPath(Environment.ExpandEnvironmentVariables(f_w_path + MangledSuffixVcxProj));
                
                // A library path that already contains the vcxproj file type is used as given,
                // with no suffix added. If that file is missing, only a warning is logged.
                if (f_w_path.Contains(MSProjExporter.VS_FILETYPE_VCXPROJ))
                {
                    // try no mangle vcxproj first
                    fullPath = System.IO.Path.GetFullPath(Environment.ExpandEnvironmentVariables(f_w_path));
                    if (!System.IO.File.Exists(fullPath))
                    {
                        Log.Warning("\t\tLibrary with no mangling {0} could not be found", fullPath);
                    }
                }
                else if (!System.IO.File.Exists(fullPath))
                {
                    // When the mangled path is missing and mangling is on, the standard-suffix
                    // path is tried and used if it exists. If neither exists, fullPath stays on
                    // the mangled path. The warning names one path when both candidates are equal
                    // ignoring case, and both paths when they differ.
                    if (MSProjExporter.MANGLE_SUFFIXES)
                    {
                        String nonMangledFullPath = System.IO.Path.GetFullPath(Environment.ExpandEnvironmentVariables(f_w_path + StandardSuffixVcxProj));
                        if (System.IO.File.Exists(nonMangledFullPath))
                        {
                            Log.Message("\t\tUsing non mangled library path {0}", nonMangledFullPath);
                            fullPath = nonMangledFullPath;
                        }
                        else
                        {
                            if (fullPath.Equals(nonMangledFullPath, StringComparison.OrdinalIgnoreCase))
                            {
                                Log.Warning("\t\tLibrary path {0} could not be found", fullPath);
                            }
                            else
                            {
                                Log.Warning("\t\tNeither library path {0} or {1} could be found", fullPath, nonMangledFullPath);
                            }
                        }
                    }
                    else
                    {
                        Log.Warning("\t\tLibrary path {0} could not be found", fullPath);
                    }
                }

                // Convert against filter directory...
                var relfilepath = FilenameToRelFilterPath(fullPath);
                // The Include is the path made relative by FilenameToRelFilterPath. The Project
                // GUID comes from ProjectGuid, using this exporter's VsVersion and the list of
                // files already exported. ReferenceOutputAssembly false keeps the build ordering
                // without referencing the other project's output.
                var projectReference = AppendElementWithAttribute(doc, libContainer,
                    "ProjectReference", "Include", relfilepath);

                var guid = ProjectGuid(fullPath, VsVersion, filenamesExported);
                AppendElementWithTextNode(doc, projectReference, "Project",
                    GuidToXmlString(guid));

                AppendElementWithTextNode(doc, projectReference, "ReferenceOutputAssembly", "false");
            }
        }

        /// <summary>
        /// Walks child directories first, so their items come before this directory's files in the
        /// element. Each file's type is resolved into the shared FileType member. The file then
        /// takes one of three paths: the Psc pass for parsed files, custom handling, or ordinary
        /// handling filtered by the requested extension, where None accepts all types.
        /// </summary>
        protected override void RecurseDirectory(XmlDocument doc, XmlElement element,
            ProjectDirectory directory, FileType extension = FileType.None)
        {
            foreach (var childDirectory in directory.Directories)
            {
                RecurseDirectory(doc, element, childDirectory, extension);
            }

            foreach (ProjectFile file in directory.Files)
            {
                String ext = Path.GetExtension(file.Path);
                // Re-resolves the shared FileType member unless LastExt already equals this file's
                // extension.
                if ((LastExt == null) || (String.Equals(LastExt, ext) == false))
                {
                    this.FileType = FileTypeExtensions.Create(Log, ext, true);
                }

                // In the Psc pass a parsed file is added only when its path plus the Psc extension
                // exists on disk; otherwise nothing is written for it in this pass.
                if (file.Parse && (extension == FileType.Psc))
                {
                    String fullPath = file.Path + FileTypeExtensions.EnumToString(extension);

                    if (System.IO.File.Exists(fullPath))
                    {
                        String relFullPath = FilenameToRelFilterPath(fullPath);
                        relFullPath = "..\\..\\" + relFullPath;
                        var pscXmlElement =
                            AppendElementWithAttribute(doc, element, "CustomBuild", "Include", relFullPath);

                        String commandLine;
                        List<String> output = new List<String>();
                        String filenameOnly;

                        // With a ParserDir, trailing separators are trimmed, the folder is
                        // resolved against the psc file's directory, re-expressed relative to the
                        // project's directory and given a trailing forward slash. That folder is
                        // passed as --outputdir, and both outputs are named from %(Filename)
                        // inside it. Without a ParserDir, the outputs sit beside the source, built
                        // from its RootDir, Directory and Filename metadata.
                        if (!String.IsNullOrWhiteSpace(file.ParserDir))
                        {
                            String outputDir = file.ParserDir.TrimEnd(Path.DirectorySeparatorChar)
                                .TrimEnd(Path.AltDirectorySeparatorChar);
                            String outputFullDir = System.IO.Path.GetFullPath(Path.Combine(Path.GetDirectoryName(fullPath), outputDir));
                            String configRelativeOutputDir = ExporterBase.EvaluateRelativePath(Path.GetDirectoryName(this.Project.Path), outputFullDir);
                            outputDir = string.Format("{0}{1}", configRelativeOutputDir, Path.AltDirectorySeparatorChar);
                            commandLine = String.Format("{0} --outputdir={1} %(RootDir)%(Directory)%(filename)%(extension)",
                                ExporterBase.PARCODEGEN_EXECUTABLE, outputDir);

                            filenameOnly = "%(Filename)";
                            output.Add(Path.Combine(outputDir, filenameOnly + ExporterBase.PARSER_HDR));
                            output.Add(Path.Combine(outputDir, filenameOnly + ExporterBase.PARSER_XSD));
                        }
                        else
                        {
                            commandLine = String.Format("{0} %(RootDir)%(Directory)%(filename)%(extension)",
                                ExporterBase.PARCODEGEN_EXECUTABLE);

                            filenameOnly = "%(RootDir)%(Directory)%(Filename)";
                            output.Add(filenameOnly + ExporterBase.PARSER_HDR);
                            output.Add(filenameOnly + ExporterBase.PARSER_XSD);
                        }

                        // ParsePscForClassGeneration receives the file name pattern and the output
                        // list, and may add to that list. When it returns false, the error is
                        // logged and the loop moves to the next file before Command, Outputs,
                        // AdditionalInputs or Message are written.
                        if (!ParsePscForClassGeneration(fullPath, filenameOnly, output))
                        {
                            Log.ToolError(
                                "There was an error processing {0} in directory {1} it will not be added to project",
                                fullPath, directory.Path);
                            continue;
                        }

                        // Expose Output property for dependency checking
                        output.Add("%(Outputs)");

                        // Join with ; for stiring in command line
                        String outputString = Join(output);
                        AppendElementWithTextNode(doc, pscXmlElement, "Command", commandLine);
                        AppendElementWithTextNode(doc, pscXmlElement, "Outputs", outputString);

                        // Setup dependency rule between tool and our header (static dependency)
                        AppendElementWithTextNode(doc, pscXmlElement, "AdditionalInputs",
                            ExporterBase.PARCODEGEN_DEPENDENCY + ";%(AdditionalInputs)");
                        // The message replaces each && with a space so that a chained command
                        // reads as one line in the build output.
                        AppendElementWithTextNode(doc, pscXmlElement, "Message",
                            String.Format("Generating parser code... Command {0}",
                                commandLine.Replace("&&", " ")));
                    }
                }
                else if (file.Custom && (extension == FileType.None || extension == this.FileType))
                {
                    // A custom file with commands gets one CustomBuild element per platform entry,
                    // and every property is written with that platform passed as the condition
                    // argument. Elements are written only when the file itself exists. Either way
                    // the continue skips the type switch, so such a file is never also added as a
                    // plain item.
                    if (file.CustomCommand != null && (file.CustomCommand.Count() > 0))
                    {
                        if (System.IO.File.Exists(file.Path))
                        {
                            foreach (KeyValuePair<Platform, CustomCommand> kvp in file.CustomCommand)
                            {
                                Platform platform = kvp.Key;
                                CustomCommand command = kvp.Value;

                                var customBuildElement = AppendElementWithAttribute(doc, element, "CustomBuild", "Include", FilenameToRelFilterPath(file.Path));

                                if (customBuildElement != null)
                                {
                                    AppendElementWithTextNode(doc, customBuildElement, "Command", FixVcxProjMacros(command.Command), platform);

                                    var outputs = new List<String>();
                                    outputs.Add(FixVcxProjMacros(command.Outputs));
                                    outputs.Add("%(Outputs)");
                                    AppendElementWithTextNode(doc, customBuildElement, "Outputs", Join(outputs), platform);

                                    var dependencies = new List<String>();
                                    // Spaces are removed from the dependency list before
                                    // FixVcxProjMacros runs. Inherited inputs are kept by the
                                    // trailing %(AdditionalInputs).
                                    dependencies.Add(FixVcxProjMacros(command.Dependencies.Replace(" ", String.Empty)));
                                    dependencies.Add("%(AdditionalInputs)");
                                    AppendElementWithTextNode(doc, customBuildElement, "AdditionalInputs", Join(dependencies), platform);

                                    AppendElementWithTextNode(doc, customBuildElement, "Message", String.Format("Custom build... {0}", FixVcxProjMacros(command.Description)), platform);
                                }
                                else
                                {
                                    Log.Error("A custombuild could not identify which platform it should be added to.");
                                }
                            }
                        }
                        continue;
                    }

                    if (extension != FileType.None && extension != this.FileType)
                        continue;

                    // A custom file without commands is listed by type. Sources and resource
                    // scripts log a warning and fall back to a lower-cased None item. Fx only
                    // warns and adds nothing, and unknown types log an error and add nothing.
                    switch (this.FileType)
                    {
                        case FileType.Cpp:
                        case FileType.C:
                        case FileType.CC:
                        case FileType.PmJob:
                        case FileType.Rc:
                        case FileType.Rc2:
                        case FileType.M:
                        case FileType.MM:
                            Log.Warning("I dont know how to handle this extension yet... {0} is unhandled @ {1}", ext, file.Path);
                            var relFilePath = FilenameToRelFilterPath(file.Path);
                            AppendElementWithAttribute(doc, element, "None", "Include", relFilePath.ToLower());
                            break;

                        case FileType.PList:
                            AppendElementWithAttribute(doc, element, "None", "Include", FilenameToRelFilterPath(file.Path).ToLower());
                            break;
                        case FileType.H:
                        case FileType.Def:
                        case FileType.Makefile:
                        case FileType.Dtx:
                        case FileType.Spa:
                        case FileType.Fxh:
                        case FileType.Bat:
                        case FileType.Config:
                        case FileType.Xsd:
                            AppendElementWithAttribute(doc, element, "None", "Include", FilenameToRelFilterPath(file.Path).ToLower());
                            break;

                        case FileType.Y:
                        {
                            // Bison grammar. Example: grammar.y gives the command invoke_bison
                            // grammar and the outputs grammar.tab.cpp;grammar.tab.h, registered
                            // through CustomBuild for Platform.All.
                            String baseFilename = Path.GetFileNameWithoutExtension(file.Path);
                            String commandLine = String.Format("$(RS_TOOLSROOT)\\script\\coding\\custom_steps\\invoke_bison {0}", baseFilename);
                            String outputFilename = String.Format("{0}.tab.cpp;{0}.tab.h", baseFilename);
                            CustomBuild(doc, element, file, Platform.All, commandLine, outputFilename);
                        }
                            break;

                        case FileType.Job:
                        {
                            // For a PS3 project built as unity (both the exporter flag and
                            // Project.Unity.Enabled are set), continue leaves the switch and skips
                            // the file entirely. A PS3 project without unity runs the
                            // make_spurs_job_pb step. Any other project lists the file as None.
                            if (Project.Platforms.Contains(Platform.Ps3) && (Unity && Project.Unity.Enabled))
                            {
                                continue;
                            }
                            else if (Project.Platforms.Contains(Platform.Ps3))
                            {
                                CustomBuild(doc, element, file, Platform.Ps3,
                                    CustomStepCommand("make_spurs_job_pb"), CustomStepOutput("job"));
                            }
                            else
                            {
                                AppendElementWithAttribute(doc, element, "None", "Include", FilenameToRelFilterPath(file.Path));
                            }
                        }
                            break;

                        case FileType.Frag:
                        {
                            // Same three-way choice as Job, except that the unity PS3 case still
                            // writes a PS3 CustomBuild with an empty command and empty outputs
                            // instead of skipping the file.
                            if (Project.Platforms.Contains(Platform.Ps3) && (Unity && Project.Unity.Enabled))
                            {
                                CustomBuild(doc, element, file, Platform.Ps3, String.Empty, String.Empty);
                            }
                            else if (Project.Platforms.Contains(Platform.Ps3))
                            {
                                CustomBuild(doc, element, file, Platform.Ps3,
                                    CustomStepCommand("make_spu_frag_pb"), CustomStepOutput("frag"));
                            }
                            else
                            {
                                AppendElementWithAttribute(doc, element, "None", "Include", FilenameToRelFilterPath(file.Path));
                            }
                        }
                            break;

                        case FileType.Task:
                        {
                            // Mirrors the Frag case, using the make_spurs_task_pb step and the
                            // task output.
                            if (Project.Platforms.Contains(Platform.Ps3) && (Unity && Project.Unity.Enabled))
                            {
                                CustomBuild(doc, element, file, Platform.Ps3, String.Empty, String.Empty);
                            }
                            else if (Project.Platforms.Contains(Platform.Ps3))
                            {
                                CustomBuild(doc, element, file, Platform.Ps3,
                                    CustomStepCommand("make_spurs_task_pb"), CustomStepOutput("task"));
                            }
                            else
                            {
                                AppendElementWithAttribute(doc, element, "None", "Include", FilenameToRelFilterPath(file.Path));
                            }
                        }
                            break;

                        case FileType.Png:
                            AppendElementWithAttribute(doc, element, "Image", "Include", FilenameToRelFilterPath(file.Path));
                            break;
                        case FileType.Appxmanifest:
                            AppendElementWithAttribute(doc, element, "AppxManifest", "Include", FilenameToRelFilterPath(file.Path));
                            break;

                        case FileType.Fx:
                            Log.Warning("Custom File Extension {0} is not supported @ {1}", ext, file.Path);
                            break;

                        case FileType.Ico:
                            // Icons are listed as Content only on this custom-file path; the
                            // ordinary-file switch below has no Ico case.
                            AppendElementWithAttribute(doc, element, "Content", "Include", FilenameToRelFilterPath(file.Path));
                            break;

                        default:
                            Log.Error("Error: Custom File Extension {0} is unhandled @ {1}", ext, file.Path);
                            break;
                    }
                }
                else if (extension == FileType.None || extension == this.FileType)
                {
                    // Ordinary files of the requested type. Sources go in as None items, then may
                    // gain ExcludedFromBuild, per-file Ltcg settings, per-platform options and
                    // per-target regex overrides.
                    switch (this.FileType)
                    {
                        case FileType.Cpp:
                        case FileType.C:
                        case FileType.CC:
                        case FileType.M:
                        case FileType.MM:
                        {
                            XmlElement cppEntry = null;
                            String cppPath = FilenameToRelFilterPath(file.Path).ToLower();
                            cppEntry = AppendElementWithAttribute(doc, element, "None", "Include", cppPath);
                            if (file.Excluded)
                            {
                                AppendElementWithTextNode(doc, cppEntry, "ExcludedFromBuild", "true");
                            }

                            // Per-file overrides for Ltcg
                            SetFileLtcg(doc, file, cppEntry);

                            // Forced includes, extra include directories and the precompiled
                            // header are written once per project platform that supports PCH. Each
                            // is conditioned on that platform and written only when the file sets
                            // it.
                            foreach (Platform platform in this.Project.Platforms)
                            {
                                if (platform.SupportsPch())
                                {
                                    if (!String.IsNullOrEmpty(file.ForcedIncludeFiles))
                                    {
                                        AppendElementWithTextNode(doc, cppEntry, "ForcedIncludeFiles",
                                            file.ForcedIncludeFiles, platform);
                                    }

                                    if (!String.IsNullOrEmpty(file.AdditionalIncludeDirectories))
                                    {
                                        AppendElementWithTextNode(doc, cppEntry, "AdditionalIncludeDirectories",
                                            file.AdditionalIncludeDirectories, platform);
                                    }

                                    if (!String.IsNullOrEmpty(file.PrecompiledHeader))
                                    {
                                        AppendElementWithTextNode(doc, cppEntry, "PrecompiledHeader",
                                            file.PrecompiledHeader, platform);
                                    }
                                }
                            }

                            // Targets are grouped by their FilenamePatternOverride regex, and
                            // blank patterns are ignored. The compiled Regex is cached on the
                            // instance together with its pattern, so it is rebuilt only when the
                            // pattern changes, across files as well as across groups. A matching
                            // file gets each of that group's targets' override include
                            // directories, WinRT flag and exception handling, conditioned on that
                            // target.
                            foreach (IGrouping<String, Target> group in Project.Targets.GroupBy(t => t.Settings.Compiler.FilenamePatternOverride).Where(g => !String.IsNullOrWhiteSpace(g.Key)))
                            {
                                if (!String.Equals(this.LastGroupKeyFileOverride, group.Key))
                                {
                                    this.RegexFileOverride = new Regex(group.Key, RegexOptions.IgnoreCase);
                                    this.LastGroupKeyFileOverride = group.Key;
                                }

                                if (this.RegexFileOverride.IsMatch(file.Path))
                                {
                                    foreach (Target target in group)
                                    {
                                        AppendElementWithTextNode(doc, cppEntry, "AdditionalIncludeDirectories", Join(target.Settings.Compiler.FileOverride_AdditionalIncludeDirectories), target);
                                        AppendElementWithTextNode(doc, cppEntry, "CompileAsWinRT", target.Settings.Compiler.FileOverride_CompileAsWinRt.ToString(), target);
                                        AppendElementWithTextNode(doc, cppEntry, "ExceptionHandling", target.Settings.Compiler.FileOverride_ExceptionHandling, target);
                                    }
                                }
                            }
                        }
                            break;
                        case FileType.Rc:
                        {
                            IEnumerable<Target> targets = Project.Targets.Where(n => n.Active);
                            // Writes one ResourceCompile entry per active exported target, not one
                            // per file. The entry is excluded for any platform other than Win32,
                            // Win64 or x86. Example: in a normal export the target platform is
                            // IOS, so ExcludedFromBuild true is written; in parser-extract mode
                            // the Win64 target gets no exclusion.
                            foreach (Target target in targets)
                            {
                                if (IsTargetToBeExported(target) == false)
                                    continue;

                                Platform platform = target.Platform;
                                XmlElement resourceEntry = AppendElementWithAttribute(doc, element,
                                    "ResourceCompile", "Include", FilenameToRelFilterPath(file.Path));

                                if ((platform != Platform.Win32) && (platform != Platform.Win64) &&
                                    (platform != Platform.x86))
                                {
                                    AppendElementWithTextNode(doc, resourceEntry, "ExcludedFromBuild", "true");
                                }
                            }
                        }
                            break;

                        case FileType.H:
                        case FileType.Inl:
                        {
                            // Headers and inline files become ClInclude items with the relative
                            // path lower-cased.
                            String relFilePath = FilenameToRelFilterPath(file.Path).ToLower();
                            AppendElementWithAttribute(doc, element, "ClInclude", "Include", relFilePath);
                        }
                            break;
                        case FileType.PList:
                            AppendElementWithAttribute(doc, element, "None", "Include", FilenameToRelFilterPath(file.Path).ToLower());
                            break;
                        case FileType.Def:
                        case FileType.Txt:
                        case FileType.Build:
                        case FileType.Makefile:
                        case FileType.Sch:
                        case FileType.Dtx:
                        case FileType.Spa:
                        case FileType.Inc:
                        case FileType.Fxh:
                        case FileType.Rc2:
                        case FileType.Bat:
                        case FileType.Config:
                        case FileType.Xsd:
                            AppendElementWithAttribute(doc, element, "None", "Include", FilenameToRelFilterPath(file.Path));
                            break;
                        case FileType.Appxmanifest:
                            AppendElementWithAttribute(doc, element, "Appxmanifest", "Include", FilenameToRelFilterPath(file.Path));
                            break;
                        case FileType.Png:
                            AppendElementWithAttribute(doc, element, "Image", "Include", FilenameToRelFilterPath(file.Path));
                            break;
                        case FileType.Fx:
                        {
                            // An Fx entry is excluded as a whole when the file is excluded, and
                            // then once per platform in ExcludedPlatforms.
                            XmlElement shaderEntry = null;
                            shaderEntry = AppendElementWithAttribute(doc, element, "FX", "Include",
                                FilenameToRelFilterPath(file.Path));
                            if (file.Excluded)
                            {
                                AppendElementWithTextNode(doc, shaderEntry, "ExcludedFromBuild", "true");
                            }

                            foreach (Platform excplat in file.ExcludedPlatforms)
                            {
                                AppendElementWithTextNode(doc, shaderEntry, "ExcludedFromBuild", "true", excplat);
                            }

                            // Each excluded-configuration pattern is matched case-insensitively as
                            // a regex against every target's Config, and one exclusion is written
                            // per match. If no pattern matched any config, every pattern string is
                            // written as a configuration condition as it stands. Example: pattern
                            // Release with configs Debug and Release writes a single exclusion,
                            // for Release.
                            Boolean foundConfig = false;
                            IEnumerable<String> targetConfigs = this.Project.Targets.Select(t => t.Config);
                            foreach (String config in targetConfigs)
                            {
                                foreach (String exclConfig in file.ExcludedConfigurations
                                    .Where(ec => Regex.IsMatch(config, ec, RegexOptions.IgnoreCase)))
                                {
                                    AppendElementWithTextNode(doc, shaderEntry, "ExcludedFromBuild", "true", config);
                                    foundConfig = true;
                                }
                            }

                            if (!foundConfig)
                            {
                                foreach (String config in file.ExcludedConfigurations)
                                {
                                    AppendElementWithTextNode(doc, shaderEntry, "ExcludedFromBuild", "true", config);
                                }
                            }
                        }
                            break;

                        case FileType.Xml:
                        {
                            // Xml files become Xml items with SubType Designer, the same shape the
                            // filters pass writes for them.
                            XmlElement customBuildEntry = AppendElementWithAttribute(doc, element, "Xml", "Include", FilenameToRelFilterPath(file.Path));
                            AppendElementWithTextNode(doc, customBuildEntry, "SubType", "Designer");
                        }
                            break;

                        default:
                            // Unknown types are reported only for files not marked Parse; parsed
                            // files get their entries in the Psc pass.
                            if (!file.Parse)
                                Log.Error("File Extension {0} is unhandled @ {1}", ext, file.Path);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Writes one PropertyGroup per active exported target. Util targets get general settings,
        /// each only when it is set. Lib, Exe and App targets get the NMake properties instead, and
        /// any other project type gets an empty group.
        /// </summary>
        protected override void CreatePropertyGroupEmptyLabelForEachTarget(XmlDocument doc,
            XmlElement root)
        {
            IEnumerable<Target> targets = Project.Targets.Where(n => n.Active);
            foreach (Target target in targets)
            {
                if (IsTargetToBeExported(target) == false)
                    continue;

                XmlElement elem = AppendElement(doc, root, MSBuildExporter.MSBUILD_PROPERTYGROUP, target);

                // add target specific Application Settings before all other properties
                if (target.ProjectType.Standard == ProjectGenerator.Independent.ProjectType.StandardValues.Util)
                {
                    if (!String.IsNullOrWhiteSpace(target.Settings.General.TargetExt))
                        AppendElementWithTextNode(doc, elem, "TargetExt", target.Settings.General.TargetExt);

                    if (target.Settings.General.ExtensionsToDeleteOnClean != null &&
                        target.Settings.General.ExtensionsToDeleteOnClean.Count > 0)
                    {
                        AppendElementWithTextNode(doc, elem, "ExtensionsToDeleteOnClean",
                            Join(target.Settings.General.ExtensionsToDeleteOnClean));
                    }

                    if (target.Settings.General.OutputDirectoryName != null &&
                        target.Settings.General.OutputDirectoryName.Length > 0)
                        AppendElementWithTextNode(doc, elem, "OutDir", target.Settings.General.OutputDirectoryName);
                    if (target.Settings.General.IntermediateDirectoryName != null &&
                        target.Settings.General.IntermediateDirectoryName.Length > 0)
                        AppendElementWithTextNode(doc, elem, "IntDir",
                            target.Settings.General.IntermediateDirectoryName);

                    // Path lists are joined with the matching inherited macro, such as
                    // $(IncludePath), added as an extra item, so the default paths stay in effect
                    // alongside the configured ones.
                    if (target.Settings.General.IncludePath.Count > 0)
                        AppendElementWithTextNode(doc, elem, "IncludePath",
                            Join(target.Settings.General.IncludePath, "$(IncludePath)"));
                    if (target.Settings.General.LibraryPath.Count > 0)
                        AppendElementWithTextNode(doc, elem, "LibraryPath",
                            Join(target.Settings.General.LibraryPath, "$(LibraryPath)"));
                    if (target.Settings.General.ReferencePath.Count > 0)
                        AppendElementWithTextNode(doc, elem, "ReferencePath",
                            Join(target.Settings.General.ReferencePath, "$(ReferencePath)"));
                    if (target.Settings.General.ExecutablePath.Count > 0)
                        AppendElementWithTextNode(doc, elem, "ExecutablePath",
                            Join(target.Settings.General.ExecutablePath, "$(ExecutablePath)"));
                    if (target.Settings.General.MetadataPath.Count > 0)
                        CreateMetadataPath(doc, elem, target);

                    // Fx targets skip the target name, output file and incremental-link settings.
                    // OutputFile prefers the override filename, then the linker output filename,
                    // and falls back to $(OutDir)$(TargetName)$(TargetExt).
                    if (!target.Settings.General.Fx)
                    {
                        if (target.Settings.General.TargetName != null && target.Settings.General.TargetName.Length > 0)
                            AppendElementWithTextNode(doc, elem, "TargetName", target.Settings.General.TargetName);

                        if (!String.IsNullOrWhiteSpace(target.Settings.Linker.OverrideOutputFilename))
                        {
                            AppendElementWithTextNode(doc, elem, "OutputFile",
                                target.Settings.Linker.OverrideOutputFilename);
                        }
                        else if (!String.IsNullOrWhiteSpace(target.Settings.Linker.OutputFilename))
                        {
                            AppendElementWithTextNode(doc, elem, "OutputFile",
                                target.Settings.Linker.OutputFilename);
                        }
                        else
                        {
                            AppendElementWithTextNode(doc, elem, "OutputFile", "$(OutDir)$(TargetName)$(TargetExt)");
                        }

                        AppendElementWithTextNode(doc, elem, "LinkIncremental",
                            target.Settings.General.LinkIncremental.ToString());

                        // Xbox 360 targets also get the image output file name and the deploy
                        // remote root from their settings.
                        if (target.Platform == Platform.Xbox360)
                        {
                            AppendElementWithTextNode(doc, elem, "ImageXexOutput",
                                target.Settings.Image.OutputFilename);
                            AppendElementWithTextNode(doc, elem, "RemoteRoot",
                                target.Settings.Deploy.RemoteRoot);
                        }

                        // Durango app composition extras
                        if (target.Platform == Platform.Durango)
                        {
                            AppendElementWithTextNode(doc, elem, "LayoutDir", "$(Platform)\\Layout\\$(TargetName)");
                            AppendElementWithTextNode(doc, elem, "LayoutExtensionFilter", "*.pdb;*.ilk;*.exp;*.lib;*.winmd;*.appxrecipe;*.map");
                        }
                    }
                }
                else if (target.ProjectType.Standard == ProjectGenerator.Independent.ProjectType.StandardValues.Lib ||
                         target.ProjectType.Standard == ProjectGenerator.Independent.ProjectType.StandardValues.Exe ||
                         target.ProjectType.Standard == ProjectGenerator.Independent.ProjectType.StandardValues.App)
                {
                    // Each NMake property is written only when its setting differs from the empty
                    // string. An empty setting leaves the property out of the group.
                    if (target.Settings.Make.BuildCommandLine != String.Empty)
                        AppendElementWithTextNode(doc, elem, "NMakeBuildCommandLine",
                            target.Settings.Make.BuildCommandLine.ToString());
                    if (target.Settings.Make.ReBuildCommandLine != String.Empty)
                        AppendElementWithTextNode(doc, elem, "NMakeReBuildCommandLine",
                            target.Settings.Make.ReBuildCommandLine.ToString());
                    if (target.Settings.Make.CleanCommandLine != String.Empty)
                        AppendElementWithTextNode(doc, elem, "NMakeCleanCommandLine",
                            target.Settings.Make.CleanCommandLine.ToString());
                    if (target.Settings.Make.PreprocessorDefinitions != String.Empty)
                        AppendElementWithTextNode(doc, elem, "NMakePreprocessorDefinitions",
                            target.Settings.Make.PreprocessorDefinitions.ToString());

                    if (target.Settings.Make.IncludeSearchPath != String.Empty)
                        AppendElementWithTextNode(doc, elem, "NMakeIncludeSearchPath",
                            target.Settings.Make.IncludeSearchPath.ToString());
                    if (target.Settings.Make.ForcedIncludes != String.Empty)
                        AppendElementWithTextNode(doc, elem, "NMakeForcedIncludes",
                            target.Settings.Make.ForcedIncludes.ToString());
                    if (target.Settings.Make.Output != String.Empty)
                        AppendElementWithTextNode(doc, elem, "NMakeOutput",
                            target.Settings.Make.Output.ToString());
                    if (target.Settings.Make.AssemblySearchPath != String.Empty)
                        AppendElementWithTextNode(doc, elem, "NMakeAssemblySearchPath",
                            target.Settings.Make.AssemblySearchPath.ToString());
                    if (target.Settings.Make.ForcedUsingAssemblies != String.Empty)
                        AppendElementWithTextNode(doc, elem, "NMakeForcedUsingAssemblies",
                            target.Settings.Make.ForcedUsingAssemblies.ToString());
                    if (target.Settings.Make.AdditionalOptions != String.Empty)
                        AppendElementWithTextNode(doc, elem, "NMakeAdditionalOptions",
                            target.Settings.Make.AdditionalOptions.ToString());
                }
            }
        }

        /// <summary>
        /// Inserts the IOS_VS folder before the last path segment and repeats that segment as the
        /// file name. Example: ..\libs\foo gives ..\libs\IOS_VS\foo\foo, with the UNITY suffix
        /// after the folder name when unity is on. A path with no separator, such as foo, gives
        /// IOS_VS\foo\foo. The split uses the platform directory separator, so any other separator
        /// stays inside a segment.
        /// </summary>
        private string AddIOSVSDirectoryToPath(string _path)
        {
            String path = _path;
            String[] dirs = path.Split(System.IO.Path.DirectorySeparatorChar);
            path = String.Empty;
            foreach (String dir in dirs.Take(dirs.Count() - 1))
            {
                path += dir;
                path += System.IO.Path.DirectorySeparatorChar;
            }

            path += (IOS_VS_EXPORT_DIRECTORY + System.IO.Path.DirectorySeparatorChar
                + dirs.Last() + ((Unity) ? ExporterBase.UNITY : "")
                + System.IO.Path.DirectorySeparatorChar + dirs.Last());

            return (path);
        }
        #endregion // Protected Methods
    }
}
