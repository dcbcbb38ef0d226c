using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Security.Cryptography;
using RSG.Base.Extensions;
using RSG.Base.Logging;
using RSG.Base.Logging.Universal;
using ProjectGenerator.Independent;
using ProjectGenerator.Utils;

namespace ProjectGenerator.Exporters
{
    /// <summary>
    /// Abstract base for exporters that differ by VsVersion: a subclass supplies VsVersion and
    /// ExporterType and can fill the empty virtual hooks, while Project, Log, Language, Unity,
    /// Mangler and outputDirectory are inherited from MSBuildExporter.
    /// </summary>
    public abstract class MSProjExporter : MSBuildExporter
    {
        #region Constants

        /// <summary>
        /// Bare C# project extension; generated csproj names put MangledSuffixNoExtension in front
        /// of it, as MangledSuffixCsProj shows.
        /// </summary>
        public static readonly String VS_FILETYPE_CSPROJ = ".csproj";
        /// <summary>
        /// These three values are written verbatim into the base PropertyGroup of every generated
        /// csproj as ProductVersion, SchemaVersion and FileAlignment.
        /// </summary>
        public static readonly String CSPROJ_PRODUCT_VERSION = "8.0.30703";
        public static readonly String CSPROJ_SCHEMA_VERSION = "2.0";
        public static readonly String CSPROJ_FILE_ALIGNMENT = "512";

        /// <summary>
        /// A static readonly copy taken when the type is initialized, so later changes to the
        /// helper's field are not seen here.
        /// </summary>
        protected static readonly bool TRACE = ProjectGeneratorHelper.TRACE;
        /// <summary>
        /// With the value true, CreateItemGroupProjectReferences tries an unmangled vcxproj name
        /// when the mangled reference file does not exist.
        /// </summary>
        protected static readonly bool MANGLE_SUFFIXES = true; // If true the project & library suffixes are mangled, to differentiate libs from non lib projects

        /// <summary>
        /// Extension of the per-project property sheet that CreatePropertySheets writes and that
        /// the PropertySheets import group looks for.
        /// </summary>
        protected static readonly String VS_FILETYPE_PROPS = ".props";
        /// <summary>
        /// Also tested as a substring in ExtractExistingProjectGuid and
        /// CreateItemGroupProjectReferences to spot library paths that already name a project file.
        /// </summary>
        public static readonly String VS_FILETYPE_VCXPROJ = ".vcxproj";
        /// <summary>
        /// Captures the tail of a path from its first "..\" onward, provided no dot appears before
        /// it; BackPath uses group 1. Example: "src\..\lib\x" gives "..\lib\x", while "a.b\..\c"
        /// does not match because of the dot in "a.b".
        /// </summary>
        protected static Regex BackpathRegex = new Regex(@"^[^\.]*(\.\.\\.*)$", RegexOptions.IgnoreCase);
        /// <summary>
        /// Fallback for _ProjectFileVersion when the first target leaves ProjectFileVersion blank,
        /// used by CreatePropertyGroupProjectFileVersion.
        /// </summary>
        protected static readonly String PROJECT_FILE_VERSION = "10.0.30319.1";
        /// <summary>
        /// Appended after the full vcxproj suffix, so project core with suffix _2019.vcxproj gets
        /// core_2019.vcxproj.filters.
        /// </summary>
        protected static readonly String FILTERS_FILETYPE = ".filters";
        /// <summary>
        /// Item name for SDK references that CreateItemSDKReference writes, one element per entry
        /// in a target's SDKReference list.
        /// </summary>
        protected static readonly String SDK_REF = "SDKReference";

        #endregion // Constants

        #region Variables/Member Data 

        protected FileType FileType = FileType.None;
        protected string LastGroupKeyFileOverride = null;
        protected Regex RegexFileOverride = null;
        protected string LastExt;

        /// <summary>
        /// Supplied by each subclass; it goes into every generated file suffix, the
        /// __VS&lt;version&gt; preprocessor define and the ProjectGuid calls.
        /// </summary>
        protected abstract String VsVersion { get; }

        /// <summary>
        /// Static, so the folder found by the first successful CreatePlatformPropsImport search is
        /// reused for every later project handled in the same process, whatever that project's
        /// directory.
        /// </summary>
        private static string branchPropsLocation = null;

        #endregion // Variables/Member Data

        #region Constructor

        protected MSProjExporter(IUniversalLog log, string mangle, bool unity)
            : base(log, mangle, unity, true, false)
        {
        }

        #endregion // Constructor

        #region Properties

        /// <summary>
        /// Suffix shared by the mangled csproj, vcxproj and filters names. Example: VsVersion
        /// "2019", Mangler "_x" and Unity off give "_2019_x"; with Unity on, UNITY sits between the
        /// version and Mangler.
        /// </summary>
        protected string MangledSuffixNoExtension
        {
            get
            {
                return Unity ? "_" + VsVersion + UNITY + Mangler : "_" + VsVersion + Mangler;
            }
        }

        public abstract Exporter ExporterType { get; }

        /// <summary>
        /// Plain extension with no version or mangler part.
        /// </summary>
        private string SuffixCsProj
        {
            get
            {
                return VS_FILETYPE_CSPROJ;
            }
        }

        /// <summary>
        /// Version plus extension with no leading underscore and no Unity or mangler part, unlike
        /// the vcxproj suffix properties.
        /// </summary>
        private string StandardSuffixCsProj
        {
            get
            {
                return VsVersion + VS_FILETYPE_CSPROJ;
            }
        }

        /// <summary>
        /// Suffix GetCsProjOutputFilename appends to the project name. Example: "_2019" + ".csproj"
        /// gives Tools_2019.csproj for project Tools with an empty Mangler and Unity off.
        /// </summary>
        private string MangledSuffixCsProj
        {
            get
            {
                return MangledSuffixNoExtension + VS_FILETYPE_CSPROJ;
            }
        }

        #endregion // Properties

        #region Controller Functions

        /// <summary>
        /// Infers the language when the project leaves it as None. Cs builds a csproj, while Cpp,
        /// ObjC (the iOS projects) and Fx build a vcxproj. An invalid project is skipped and still reports success.
        /// </summary>
        public bool Export(ICollection<ExportedFile> filenamesExported, bool verify = false)
        {
            // Starts true, so an invalid project and the unknown-language branch both report
            // success; only an uninferable language or a failed csproj or vcxproj write returns
            // false.
            bool result = true;
            // IsProjectValid comes from the base; when it fails nothing is written and Language
            // keeps its previous value.
            if (IsProjectValid())
            {
                // A missing root directory is only warned about; the export carries on with
                // whatever paths the project holds.
                if (Project.RootDirectory == null)
                {
                    Log.Warning("Project does not have a root Directory!, fix the makefile.");
                }

                // Language is stored on the exporter rather than in a local, so
                // PreDetermineExportedFiles called afterwards routes by the same value.
                Language = Project.Language == Language.None ? LanguageExtensions.InferLanguage(Log, Project) : Project.Language;
                // InferLanguage returning Invalid is the one early false return.
                if (Language == Language.Invalid)
                {
                    Log.Error("Could not infer the language.");
                    return false;
                }

                // Cs projects get one csproj; every other handled language goes through the same
                // vcxproj path with filters and optional property sheet.
                if (Language == Language.Cs)
                {
                    result = ExportCsProj(filenamesExported, verify);
                }
                else if (Language == Language.Cpp || Language == Language.ObjC)
                {
                    result = ExportVcxProj(filenamesExported, verify);
                }
                else if (Language == Language.Fx)
                {
                    result = ExportVcxProj(filenamesExported, verify);
                }
                else
                {
                    // Any other language value logs an error but leaves result true.
                    Log.Error("Unknown language");
                }

                
            }
            return result;
        }

        /// <summary>
        /// Only checks that the file exists; it runs after Unescape has written the file, so it
        /// catches a write that produced no file, not bad content.
        /// </summary>
        public bool Verify(String filename)
        {
            if (!File.Exists(filename))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Predicts output file names before export using the Language field that Export assigns.
        /// Only None, Cpp, Fx and Cs are routed; any other value logs an error and adds nothing.
        /// </summary>
        public void PreDetermineExportedFiles(ICollection<ExportedFile> filenames)
        {
            // With Language still None nothing is predicted and no error is logged.
            if (this.Language == Language.None)
            {
                return;
            }
            else if (this.Language == Language.Cpp || this.Language == Language.Fx)
            {
                PreDetermineExportedFilesVcxProj(filenames);
            }
            else if (this.Language == Language.Cs)
            {
                PreDetermineExportedFilesCsProj(filenames);
            }
            else
            {
                Log.Error("Unhandled Language.");
            }
        }

        #endregion

        #region Csproj Exporter

        #region Csproj Property Group Creation Functions

        /// <summary>
        /// Writes the unconditioned PropertyGroup that opens every csproj from the first active
        /// target. LINQ First throws InvalidOperationException when no target is active, so a
        /// csproj export needs at least one.
        /// </summary>
        private void CreatePropertyGroupForBaseConfigurationCs(XmlDocument doc, XmlElement root, String outputFilename, ICollection<ExportedFile> filenamesExported)
        {
            /* Because Cs projects can only have 1 config we just iterate over the targets until we find one 
             * that is active instead of iterating over them all.
             */
            Target target = Project.Targets.First(n => n.Active); 

            XmlElement properyGroup = AppendElement(doc, root, MSBUILD_PROPERTYGROUP, null);
            root.AppendChild(properyGroup);

            // Properties
            // <Configuration Condition=" '$(Configuration)' == '' ">Debug</Configuration>
            // Reminder Config/Platform can never be null because the default is selected in the base target class if they havent been assigned
            XmlElement configCondition = AppendElementWithTextNode(doc, properyGroup, "Configuration", target.Config);
            // The condition makes this the default only when the build does not pass a
            // Configuration, so solution or command-line values still win.
            AppendAttribute(doc, configCondition, "Condition", @" '$(Configuration)' == '' ");

            // <Platform Condition=" '$(Platform)' == '' ">AnyCPU</Platform>
            XmlElement platformCondition = AppendElementWithTextNode(doc, properyGroup, "Platform", PlatformExtensions.EnumToString(target.Platform));
            // Same pattern for Platform; the text is the enum name as mapped by
            // PlatformExtensions.EnumToString.
            AppendAttribute(doc, platformCondition, "Condition", @" '$(Platform)' == '' ");

            // <ProductVersion>8.0.30703</ProductVersion>
            AppendElementWithTextNode(doc, properyGroup, "ProductVersion", CSPROJ_PRODUCT_VERSION);

            // <SchemaVersion>2.0</SchemaVersion>
            AppendElementWithTextNode(doc, properyGroup, "SchemaVersion", CSPROJ_SCHEMA_VERSION);

            // <ProjectGuid></ProjectGuid> 
            AppendElementWithTextNode(doc, properyGroup, "ProjectGuid", GuidToXmlString(ProjectGuid(outputFilename, VsVersion, filenamesExported)));

            // <OutputType>Library</OutputType>
            AppendElementWithTextNode(doc, properyGroup, OutputTypeCs(target));
            // AppDesignerFolder is fixed to Properties for every generated csproj.
            AppendElementWithTextNode(doc, properyGroup, "AppDesignerFolder", "Properties");
            // <RootNamespace>MSIL</RootNamespace>
            string systemName = Path.GetFileNameWithoutExtension(outputFilename);
            // Namespace and assembly name both come from the output file name, so they include the
            // version and mangler suffix: Tools_2019.csproj yields Tools_2019.
            AppendElementWithTextNode(doc, properyGroup, "RootNamespace", systemName);

            // <AssemblyName>MSIL</AssemblyName>
            AppendElementWithTextNode(doc, properyGroup, "AssemblyName", systemName);

            // <TargetFrameworkVersion>v4.0</TargetFrameworkVersion>
            if (String.IsNullOrEmpty(target.Settings.General.DotNetFrameworkVersion))
            {
                // A blank DotNetFrameworkVersion falls back to v4.0; a set value such as "4.5" is
                // written with a leading v as v4.5.
                AppendElementWithTextNode(doc, properyGroup, "TargetFrameworkVersion", "v4.0");
            }
            else
            {
                AppendElementWithTextNode(
                    doc,
                    properyGroup,
                    "TargetFrameworkVersion",
                    String.Format("v{0}", target.Settings.General.DotNetFrameworkVersion)
                );
            }

            // <FileAlignment>512</FileAlignment>
            AppendElementWithTextNode(doc, properyGroup, "FileAlignment", CSPROJ_FILE_ALIGNMENT);
        }

        /// <summary>
        /// Adds one PropertyGroup per active target that IsTargetToBeExported accepts; that
        /// override tests whether the platform exports a vcxproj, so csproj targets are filtered by
        /// the same platform rule.
        /// </summary>
        private void CreatePropertyGroupForEachConfigurationCs(XmlDocument doc, XmlElement root)
        {
            foreach (Target target in Project.Targets.Where(n => n.Active))
            {
                if (IsTargetToBeExported(target))
                {
                    XmlElement properyGroup = AppendElement(doc, root, MSBUILD_PROPERTYGROUP, target, false);

                    // PlatformTarget is written for each exported target; the compiler settings
                    // below are skipped when empty so MSBuild defaults apply.
                    AppendElementWithTextNode(doc, properyGroup, "PlatformTarget", PlatformExtensions.EnumToString(target.Platform));

                    if (!String.IsNullOrEmpty(target.Settings.Compiler.DebugSymbols))
                    {
                        AppendElementWithTextNode(doc, properyGroup, "DebugSymbols", target.Settings.Compiler.DebugSymbols);
                    }

                    if (!String.IsNullOrEmpty(target.Settings.Compiler.DebugType))
                    {
                        AppendElementWithTextNode(doc, properyGroup, "DebugType", target.Settings.Compiler.DebugType);
                    }

                    if (!String.IsNullOrEmpty(target.Settings.Compiler.Optimization))
                    {
                        AppendElementWithTextNode(doc, properyGroup, "Optimize", target.Settings.Compiler.Optimization);
                    }

                    if (!String.IsNullOrEmpty(target.Settings.General.OutputDirectoryName))
                    {
                        // Starts as the raw setting and is only replaced if expansion succeeds.
                        string outDirPath = target.Settings.General.OutputDirectoryName;
                        // B* - 2274417: the output directory part of the exported project is specified as an unexpanded path.
                        // we attempt to resolve an existing path and correct the path settings if we can-
                        try
                        {   
                            // only expand environment variables if the path does not start with "."
                            if(!target.Settings.General.OutputDirectoryName.StartsWith("."))                             
                            {                                  
                                // Any exception from RelativeExpandedProjectPath is swallowed by
                                // the empty catch, leaving the unexpanded value; paths starting
                                // with "." such as ".\bin" are written unchanged.
                                outDirPath = RelativeExpandedProjectPath(target.Settings.General.OutputDirectoryName);                                
                            }    
                        }
                        catch
                        { }
                        AppendElementWithTextNode(doc, properyGroup, "OutputPath", outDirPath);
                    }

                    // The VS define is appended after the project defines and joined with
                    // semicolons: ["DEBUG","TRACE"] with VsVersion 2019 gives
                    // "DEBUG;TRACE;__VS2019".
                    AppendElementWithTextNode(doc, properyGroup, "DefineConstants", Join(target.Settings.Compiler.PreprocessorDefinitions, "__VS" + VsVersion));

                    if (!String.IsNullOrEmpty(target.Settings.Compiler.ErrorReport))
                    {
                        AppendElementWithTextNode(doc, properyGroup, "ErrorReport", target.Settings.Compiler.ErrorReport);
                    }

                    if (!String.IsNullOrEmpty(target.Settings.Compiler.WarningLevel))
                    {
                        AppendElementWithTextNode(doc, properyGroup, "WarningLevel", target.Settings.Compiler.WarningLevel);
                    }
                    // Null and empty lists are both skipped. Entries are comma-joined, so
                    // ["1591","0618"] becomes "1591,0618".
                    if (target.Settings.Compiler.WarningsNotAsErrors != null && target.Settings.Compiler.WarningsNotAsErrors.Any())
                    {
                        AppendElementWithTextNode(doc, properyGroup, "WarningsNotAsErrors", Join(target.Settings.Compiler.WarningsNotAsErrors.ToArray(), ","));
                    }
                    // Only a true value is written; bool ToString gives "True", which MSBuild
                    // reads case-insensitively.
                    if (target.Settings.Compiler.TreatWarningsAsErrors)
                    {
                        AppendElementWithTextNode(doc, properyGroup, "TreatWarningsAsErrors", target.Settings.Compiler.TreatWarningsAsErrors.ToString());
                    }
                    if (!String.IsNullOrEmpty(target.Settings.Compiler.ResolveAssemblyWarnOrErrorOnTargetArchitectureMismatch))
                    {
                        AppendElementWithTextNode(doc, properyGroup, "ResolveAssemblyWarnOrErrorOnTargetArchitectureMismatch", target.Settings.Compiler.ResolveAssemblyWarnOrErrorOnTargetArchitectureMismatch);
                    }
                }
            }
        }

        /// <summary>
        /// Adds an ApplicationIcon property for each icon file
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="root"></param>
        private void CreatePropertyGroupAppIconCs(XmlDocument doc, XmlElement root)
        {
            ICollection<ProjectFile> files = Project.AllSourceFiles();
            // Compared against the enum name "Ico" after the dot is stripped, ignoring case, so
            // "App.ICO" matches.
            string ico = FileType.Ico.ToString();
            foreach (ProjectFile f in files)
            {
                string ext = Path.GetExtension(f.Path).Replace(".", "");
                if (String.Compare(ext, ico, true) == 0)
                {
                    // Each icon gets its own PropertyGroup; with several icons MSBuild keeps the
                    // value evaluated last, i.e. the last icon in file order.
                    XmlElement properyGroup = AppendElement(doc, root, MSBUILD_PROPERTYGROUP, null);
                    AppendElementWithTextNode(doc, properyGroup, "ApplicationIcon", Path.GetFileName(f.Path));
                }
            }
        }

        #endregion

        #region Csproj Item Group Creation Functions

        /// <summary>
        /// Adds one ItemGroup per .resx file from AllSourceFiles, each holding an EmbeddedResource
        /// whose child elements are copied from the file's ChildNodes.
        /// </summary>
        private void CreateItemGroupResx(XmlDocument doc, XmlElement root)
        {
            ICollection<ProjectFile> files = Project.AllSourceFiles();
            // Matched the same way as icons: extension without its dot against the enum name,
            // ignoring case.
            string resx = FileType.Resx.ToString();
            foreach (ProjectFile f in files)
            {
                string ext = Path.GetExtension(f.Path).Replace(".", "");
                if (String.Compare(ext, resx, true) == 0)
                {
                    XmlElement itemGroup = AppendElement(doc, root, MSBUILD_ITEMGROUP, null);
                    XmlElement emdResourceElem = AppendElementWithAttribute(doc, itemGroup, "EmbeddedResource", "Include", FilenameToRelFilterPath(f.Path));
                    foreach (KeyValuePair<String, String> child in f.ChildNodes)
                    {
                        AppendElementWithTextNode(doc, emdResourceElem, child.Key, child.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Reads only the first active target, so references set on other configurations are not
        /// written.
        /// </summary>
        private void CreateItemGroupReferencesCs(XmlDocument doc, XmlElement root)
        {
            Target target = Project.Targets.First(n => n.Active);

            // An empty list returns before any ItemGroup is created, so no empty group appears.
            if (target.Settings.General.References.None())
            {
                return; // nothing todo
            }

            // <ItemGroup>
            XmlElement itemGroup = AppendElement(doc, root, MSBUILD_ITEMGROUP, null);
            // Each reference string becomes the Include attribute verbatim.
            foreach (String reference in target.Settings.General.References)
            {
                AppendElementWithAttribute(doc, itemGroup, "Reference", "Include", reference);
            }
        }

        /// <summary>
        /// Called once per FileType by CreateCsProjXmlDoc. An ItemGroup is appended whenever the
        /// project has directories, even if no file of the requested type turns up.
        /// </summary>
        private void CreateItemGroupSourceFilesCs(XmlDocument doc, XmlElement root, FileType fileType)
        {
            if (Project.Directories.None())
            {
                return; // nothing todo
            }

            // All matching files across every top-level directory share this single group.
            XmlElement itemGroupAll = AppendElement(doc, root, MSBUILD_ITEMGROUP, null);
            foreach (ProjectDirectory dir in Project.Directories)
            {
                RecurseDirectoryCs(doc, itemGroupAll, dir, fileType);
            }
        }

        /// <summary>
        /// Xaml counterpart of CreateItemGroupSourceFilesCs, differing only in the recursion it
        /// uses.
        /// </summary>
        private void CreateItemGroupSourceFilesXaml(XmlDocument doc, XmlElement root, FileType fileType)
        {
            if (Project.Directories.None())
            {
                return; // nothing todo
            }

            XmlElement itemGroupAll = AppendElement(doc, root, MSBUILD_ITEMGROUP, null);
            foreach (ProjectDirectory dir in Project.Directories)
            {
                RecurseDirectoryXaml(doc, itemGroupAll, dir, fileType);
            }
        }

        /// <summary>
        /// Emits a ProjectReference for each reference on the first active target; the ItemGroup is
        /// created even when that list is empty.
        /// </summary>
        private void CreateItemGroupProjectReferencesCs(XmlDocument doc, XmlElement root)
        {
            Target target = Project.Targets.First(n => n.Active);

            XmlElement itemGroup = AppendElement(doc, root, MSBUILD_ITEMGROUP, null);
            foreach (ProjectReference reference in target.Settings.General.ProjectReferences)
            {
                // A missing referenced project is logged and still written.
                if (!File.Exists(reference.Path))
                {
                    Log.Error("Error: Project reference does not exist {0}", reference.Path);
                }
                // <ProjectReference Include="..\..\..\lib\rage_toolslib_Util_1_0_2010.csproj">
                XmlElement projectReference = AppendElementWithAttribute(doc, itemGroup, "ProjectReference", "Include", reference.Path);

                // <Project>{279D374E-6F59-409F-9364-19008E44D5C4}</Project>
                string referenceGuid = Path.GetFullPath(Path.ChangeExtension(reference.Path, "guid"));
                // The GUID comes from a sidecar file next to the referenced project:
                // ..\lib\Util.csproj is looked up as the full path of ..\lib\Util.guid, with
                // GetFullPath resolving a relative path against the process working directory.
                // Without that file GuidUtils.UNKNOWN_GUID is written after an error is logged.
                String referenceGuidStr = GuidUtils.UNKNOWN_GUID;
                if (File.Exists(referenceGuid))
                {
                    referenceGuidStr = GuidUtils.ReadFile(referenceGuid);
                }
                else
                {
                    Log.Error("Error: no Guid file found at {0}", referenceGuid);
                }
                AppendElementWithTextNode(doc, projectReference, "Project", GuidToXmlString(referenceGuidStr));

                // <Name>Util_1_0_2010</Name>
                string referenceName = Path.GetFileNameWithoutExtension(reference.Path);
                AppendElementWithTextNode(doc, projectReference, "Name", referenceName);

                // Private=False is written only when CopyLocal is off; otherwise MSBuild's default
                // copy behaviour applies.
                if (!reference.CopyLocal)
                {
                    AppendElementWithTextNode(doc, projectReference, "Private", "False");
                }
            }
        }

        /// <summary>
        /// Imports the standard C# targets; CreateCsProjXmlDoc calls it after all properties and
        /// items so they are defined before the targets are evaluated.
        /// </summary>
        private void CreateImportProjectTargetCs(XmlDocument doc, XmlElement root)
        {
            // <Import Project="$(MSBuildToolsPath)\Microsoft.CSharp.targets" />
            AppendElementWithAttribute(doc, root, MSBUILD_IMPORT, "Project", @"$(MSBuildToolsPath)\Microsoft.CSharp.targets", null, false);
        }

        #endregion

        #region Csproj Misc Functions

        /// <summary>
        /// Writes the first active target's post-build command. Unlike AddPostBuildEvent there is
        /// no null or blank check, so a PostBuildEvent element is written for every csproj and
        /// PostBuild itself must not be null.
        /// </summary>
        private void CreatePropertyGroupPostBuildEventCs(XmlDocument doc, XmlElement root)
        {
            Target target = Project.Targets.First(n => n.Active);

            XmlElement itemGroup = AppendElement(doc, root, MSBUILD_PROPERTYGROUP, null);

            ProjectBuildEvent postBuild = target.Settings.BuildEvents.PostBuild;
            AppendElementWithTextNode(doc, itemGroup, "PostBuildEvent", postBuild.Command);
        }

        private void CreateStandardProjectTaskCommentCs(XmlDocument doc, XmlElement root)
        {
        }

        #endregion

        #region Csproj Helpers

        private bool ExportCsProj(ICollection<ExportedFile> filenamesExported, bool verify)
        {
            return CreateCsProj(Project, filenamesExported, verify);
        }

        /// <summary>
        /// Builds the document, has Unescape write it and records it. The ExportedFile is added
        /// only when verification passes or was not asked for; its updated flag carries the
        /// TemporaryStream result.
        /// </summary>
        private bool CreateCsProj(Project project, ICollection<ExportedFile> filenamesExported, bool verify)
        {
            String outputFilename = GetCsProjOutputFilename(project);
            XmlDocument doc = CreateCsProjXmlDoc(outputFilename, filenamesExported);
            ExportedFile exportedFile = new ExportedFile(outputFilename);
            using (MemoryStream stream = new MemoryStream())
            {
                // Saved to memory first because the text still has to pass through Unescape before
                // it reaches disk.
                doc.Save(stream);
                // Unescape writes the file itself and returns the FileWasUpdated result of its
                // TemporaryStream.
                exportedFile.updated = Unescape(outputFilename, stream);
                stream.Close();
            }
            bool result = true;

            // Verification runs after the write, so it sees the file just produced.
            if (verify)
            {
                result = Verify(outputFilename);
            }

            if (result)
            {
                filenamesExported.Add(exportedFile);
            }
            return result;
        }

        /// <summary>
        /// The call order fixes the element order in the csproj: base properties first, then the
        /// icon and per-configuration properties, the items, the CSharp targets import and the
        /// post-build group last.
        /// </summary>
        private XmlDocument CreateCsProjXmlDoc(String outputFilename, ICollection<ExportedFile> filenamesExported)
        {
            XmlDocument doc = new XmlDocument();
            CreateXmlDeclaration(doc);
            XmlElement root = CreateXmlRoot(doc);
            // The comment node is inserted before the root element, so it sits right after the XML
            // declaration.
            doc.InsertBefore(doc.CreateComment("PG3 generated (at some point in time - it *may* have been handedited since)."),root);
            CreatePropertyGroupForBaseConfigurationCs(doc, root, outputFilename, filenamesExported);
            CreatePropertyGroupAppIconCs(doc, root);
            CreatePropertyGroupForEachConfigurationCs(doc, root);
            CreateItemGroupReferencesCs(doc, root);
            // Each file type gets its own ItemGroup, in the order listed here; Xaml files use a
            // separate recursion that writes Page items.
            CreateItemGroupSourceFilesCs(doc, root, FileType.Cs);
            CreateItemGroupSourceFilesXaml(doc, root, FileType.Xaml);
            CreateItemGroupSourceFilesCs(doc, root, FileType.Datasource);
            CreateItemGroupProjectReferencesCs(doc, root);
            CreateItemGroupSourceFilesCs(doc, root, FileType.Config);
            CreateItemGroupSourceFilesCs(doc, root, FileType.Ico);
            CreateItemGroupSourceFilesCs(doc, root, FileType.Png);
            CreateItemGroupSourceFilesCs(doc, root, FileType.Txt);
            CreateItemGroupSourceFilesCs(doc, root, FileType.Makefile);
            // Resx files are collected separately because they become EmbeddedResource items with
            // metadata from ChildNodes.
            CreateItemGroupResx(doc, root);
            CreateImportProjectTargetCs(doc, root);
            CreatePropertyGroupPostBuildEventCs(doc, root);
            CreateStandardProjectTaskCommentCs(doc, root);

            return doc;
        }

        /// <summary>
        /// Example: project Tools, MangledSuffixCsProj "_2019.csproj" and outputDirectory out give
        /// out\Tools_2019.csproj.
        /// </summary>
        private string GetCsProjOutputFilename(Project project)
        {
            String outputFilename = project.Name + MangledSuffixCsProj;
            return Path.Combine(outputDirectory, outputFilename);
        }

        /// <summary>
        /// Produces the same path as CreateCsProj because both call GetCsProjOutputFilename; an
        /// invalid project predicts nothing.
        /// </summary>
        public void PreDetermineExportedFilesCsProj(ICollection<ExportedFile> filenames)
        {
            if (IsProjectValid())
            {
                String outputFilename = GetCsProjOutputFilename(Project);
                filenames.Add(new ExportedFile(outputFilename));
            }
        }

        /// <summary>
        /// Maps the target's standard project type to the csproj OutputType property as a key and
        /// value pair.
        /// </summary>
        private KeyValuePair<String, String> OutputTypeCs(Target target)
        {
            String outputTypeKey = "OutputType";

            switch (target.ProjectType.Standard)
            {
                case Independent.ProjectType.StandardValues.Lib:
                    return new KeyValuePair<String, String>(outputTypeKey, "Library");
                case Independent.ProjectType.StandardValues.Exe:
                    return new KeyValuePair<String, String>(outputTypeKey, "Exe");
                case Independent.ProjectType.StandardValues.Dll:
                    {
                        return new KeyValuePair<String, String>(outputTypeKey, "????");
                    }
                // Custom passes the target's own custom string through unchanged.
                case Independent.ProjectType.StandardValues.Custom:
                    {
                        return new KeyValuePair<string, string>(outputTypeKey, target.ProjectType.Custom);
                    }
                // Invalid and unknown types log an error and return a null value; the caller still
                // appends the element.
                case Independent.ProjectType.StandardValues.Invalid:
                    {
                        Log.Error("Error: an invalid ProjectType was encountered");
                        return new KeyValuePair<String, String>(outputTypeKey, null);
                    }
                default:
                    {
                        Log.Error("Error: an unknown/unsupported ProjectType was encountered");
                        return new KeyValuePair<String, String>(outputTypeKey, null);
                    }
            }
        }

        /// <summary>
        /// Walks a directory depth first, visiting subdirectories before the directory's own files,
        /// so items from deeper folders come first within the group.
        /// </summary>
        private void RecurseDirectoryCs(XmlDocument doc, XmlElement element, ProjectDirectory directory, FileType extension = FileType.None)
        {
            foreach (ProjectDirectory newDir in directory.Directories)
            {
                RecurseDirectoryCs(doc, element, newDir, extension);
            }

            
            foreach (ProjectFile file in directory.Files)
            {
                String ext = Path.GetExtension(file.Path);
                // Each file's type comes from its extension, and a file is emitted only if that
                // type equals the requested one; with the default None only files whose extension
                // maps to None are written.
                FileType filetype = FileTypeExtensions.Create(Log, ext, true);
                // A ChildNodes entry keyed "type" in any case overrides the item element name;
                // when absent, FirstOrDefault yields a default pair whose Value is null.
                String overrideFileType = file.ChildNodes.Where(cn => cn.Key.Equals("type", StringComparison.OrdinalIgnoreCase)).FirstOrDefault().Value; ;
                if (extension == filetype) // If we are looking for particular ext then require a match
                {
                    String nativePath = file.Path;                    
                    XmlElement element2 = null;
                    switch (filetype)
                    {
                        case FileType.None:
                        case FileType.Config:
                        case FileType.Datasource:
                            // Example: a .config file carrying type="Content" becomes a Content
                            // item instead of a None item.
                            element2 = AppendElementWithAttribute(doc, element, (overrideFileType == null) ? "None" : overrideFileType, "Include", FilenameToRelFilterPath(nativePath));
                            break;
                        case FileType.Cs:
                            // Cs files become Compile items unless a type override names another
                            // element.
                            element2 = AppendElementWithAttribute(doc, element, (overrideFileType == null) ? "Compile" : overrideFileType, "Include", FilenameToRelFilterPath(nativePath));
                            // Child Elements - Override
                            if (!file.ChildNodes.Any())
                            {
                                String fnp = FilenameToRelFilterPath(nativePath);
                                // Only files with no ChildNodes at all get the automatic
                                // DependentUpon; any child node, even just type, turns it off.
                                if (fnp.EndsWith(".xaml.cs",StringComparison.OrdinalIgnoreCase) )
                                {
                                    // Example: Views\Main.xaml.cs loses ".xaml.cs" to give
                                    // Views\Main, then ChangeExtension adds the enum name, giving
                                    // Views\Main.Xaml.
                                    String dependentUpon = Path.ChangeExtension( fnp.Replace(".xaml.cs", String.Empty), FileType.Xaml.ToString());
                                    AppendElementWithTextNode(doc, element2, "DependentUpon",dependentUpon);
                                }
                            }
                            break;
                        case FileType.Ico:
                            element2 = AppendElementWithAttribute(doc, element, (overrideFileType == null) ? "Content" : overrideFileType, "Include", FilenameToRelFilterPath(nativePath));
                            break;
                        case FileType.Png:
                            element2 = AppendElementWithAttribute(doc, element, (overrideFileType == null) ? "Resource" : overrideFileType, "Include", FilenameToRelFilterPath(nativePath));
                            break;
                        default:
                            {
                                // The warning is skipped when a type override names the element
                                // explicitly.
                                if (overrideFileType == null)
                                {
                                    Log.Warning("File Extension {0} is not explicity handled @ {1} ( it is assumed to be a 'None' )", ext, nativePath);
                                }

                                element2 = AppendElementWithAttribute(doc, element, (overrideFileType == null) ? "None" : overrideFileType, "Include", FilenameToRelFilterPath(nativePath));
                                break;
                            }
                    }

                    if (element2 != null)
                    {
                        // The type entry was used as the element name, so it is filtered out of
                        // the metadata copied here.
                        foreach (KeyValuePair<String, String> childNode in file.ChildNodes.Where(cn => !cn.Key.Equals("type",StringComparison.OrdinalIgnoreCase)))
                        {
                            AppendElementWithTextNode(doc, element2, childNode.Key, childNode.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same walk as RecurseDirectoryCs for Xaml pages, but with no type override: every
        /// ChildNodes entry, type included, becomes metadata.
        /// </summary>
        private void RecurseDirectoryXaml(XmlDocument doc, XmlElement element, ProjectDirectory directory, FileType extension = FileType.None)
        {
            foreach (ProjectDirectory newDir in directory.Directories)
            {
                RecurseDirectoryXaml(doc, element, newDir, extension);
            }

            foreach (ProjectFile file in directory.Files)
            {
                String ext = Path.GetExtension(file.Path);
                FileType filetype = FileTypeExtensions.Create(Log, ext, true);
                if (extension == filetype) // If we are looking for particular ext then require a match
                {
                    String nativePath = file.Path;
                    XmlElement element2 = null;

                    switch (filetype)
                    {
                        // Xaml files become Page items.
                        case FileType.Xaml:
                            {
                                element2 = AppendElementWithAttribute(doc, element, "Page", "Include", FilenameToRelFilterPath(nativePath));
                                // The Designer SubType and MSBuild:Compile generator are added
                                // only when the file has no ChildNodes; otherwise the child nodes
                                // alone describe it.
                                if (!file.ChildNodes.Any())
                                {
                                    AppendElementWithTextNode(doc, element2, "SubType", "Designer");
                                    AppendElementWithTextNode(doc, element2, "Generator", "MSBuild:Compile");
                                }
                                break;
                            }
                        // Reached only when a type other than Xaml is requested and matches the
                        // file.
                        default:
                            {
                                Log.Warning("File Extension {0} is not explicity handled @ {1} ( it is assumed to be a 'None'", ext, nativePath);
                                element2 = AppendElementWithAttribute(doc, element, "None", "Include", FilenameToRelFilterPath(nativePath));
                                break;
                            }
                    }

                    if (element2 != null)
                    {
                        // Child Elements - Override
                        foreach (KeyValuePair<String, String> childNode in file.ChildNodes)
                        {
                            AppendElementWithTextNode(doc, element2, childNode.Key, childNode.Value);
                        }
                    }
                }
            }
        }

        #endregion
        #endregion // Csproj Exporter

        #region Vcxproj Exporter

        #region Variables/Member Data

        /// <summary>
        /// Version suffix with neither Unity nor mangler, e.g. "_2019.vcxproj"; it is the last
        /// fallback tried for Unity library references.
        /// </summary>
        protected string NormalSuffixVcxProj
        {
            get
            {
                return "_" + VsVersion + VS_FILETYPE_VCXPROJ;
            }
        }

        /// <summary>
        /// Adds UNITY when the exporter is in Unity mode but leaves out the mangler; this is the
        /// unmangled candidate tried for library references.
        /// </summary>
        protected string StandardSuffixVcxProj
        {
            get
            {
                return Unity ? "_" + VsVersion + UNITY + VS_FILETYPE_VCXPROJ : "_" + VsVersion + VS_FILETYPE_VCXPROJ;
            }
        }
        
        /// <summary>
        /// Full suffix used for this project's own vcxproj and filters names and for the first
        /// guess at each library reference.
        /// </summary>
        protected string MangledSuffixVcxProj
        {
            get
            {             
                return MangledSuffixNoExtension + VS_FILETYPE_VCXPROJ;
            }
        }

        #endregion // Variables/Member Data

        /// <summary>
        /// Mirrors ExportVcxProj: Unity files as predicted by the base, the vcxproj, the filters
        /// file, and the property sheet only when Project.Environment has entries. A new output
        /// file on the export path needs a matching entry here.
        /// </summary>
        public void PreDetermineExportedFilesVcxProj(ICollection<ExportedFile> filenames)
        {
            if (IsProjectValid())
            {
                PreDetermineExportedUnityFiles(filenames);
                String outputFilename = GetVcxProjOutputFilename(Project);
                filenames.Add(new ExportedFile(outputFilename));
                String filtersFilename = GetFiltersFilenameFullPath(GetFiltersFilename(Project));
                filenames.Add(new ExportedFile(filtersFilename));
                if (Project.Environment.Any())
                {
                    String propertySheetFilename = GetPropertySheetFilenameFullPath(GetPropertySheetFilename(Project));
                    filenames.Add(new ExportedFile(propertySheetFilename));
                }
            }
        }

        /// <summary>
        /// Hook for per-file link-time code generation settings; HandleFile calls it on each C and
        /// C++ item element it creates, including Missing and SingleClCompile items. Empty here.
        /// </summary>
        protected virtual void SetFileLtcg(XmlDocument doc, ProjectFile file, XmlElement clCompileElement)
        {
        }

        /// <summary>
        /// Reads the GUID of an existing vcxproj. Paths not containing ".vcxproj" (a case-sensitive
        /// substring test) return an empty string without reading the disk.
        /// </summary>
        protected override String ExtractExistingProjectGuid(String libraryPath)
        {
            String guid = "";
            if (libraryPath.Contains(VS_FILETYPE_VCXPROJ))
            {
                String contents = File.ReadAllText(libraryPath);
                // Example: a line <ProjectGuid>{ABC}</ProjectGuid> yields ABC without the braces;
                // the match cannot cross a line break because . does not match a newline.
                Regex guidRegex = new Regex("<ProjectGuid>{(?<guid>.*)}</ProjectGuid>");
                Match match = guidRegex.Match(contents);
                if (match.Success)
                {
                    // No match leaves the result empty.
                    guid = match.Groups["guid"].Value;
                }
            }
            return guid;
        }

        private IEnumerable<Target> GetActiveTargets()
        {
            return GetActiveTargets(Project.Targets);
        }

        /// <summary>
        /// With ParserExtract set, only targets whose Config is exactly "Release" on Win64 are
        /// used, whether or not they are marked Active; otherwise the Active flag alone decides.
        /// </summary>
        private IEnumerable<Target> GetActiveTargets(IEnumerable<Target> allTargets)
        {
            if (Project.ParserExtract)
            {
                // Return Only IA Config (this is used to generate parsers ++rocks)
                return allTargets.Where(n => n.Config == "Release" && n.Platform == Platform.Win64);
            }
            else
            {
                return allTargets.Where(n => n.Active);
            }
        }
        /// <summary>
        /// B*2050211 - Create a directory.build.props to allow RAG to override the solution variables.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="root"></param>
        protected void CreateDirectoryBuildProps(XmlDocument doc, XmlElement root)
        {
            // When the base reports Directory.Build.props support nothing is added; otherwise the
            // groups below reproduce the lookup by hand at the top of the vcxproj.
            if (SupportsDirectoryBuildProps == true)
            {
                 return;
            }
            // These properties only fill values the build has not already set:
            // ImportDirectoryBuildProps defaults to true, and the file name and base path are
            // computed only when empty, so command-line overrides still apply.
            XmlElement properyGroup = AppendElementWithAttribute(doc, root, MSBUILD_PROPERTYGROUP, "Condition", "('$(ImportDirectoryBuildProps)' == 'true' or '$(ImportDirectoryBuildProps)' == '') and '$(DirectoryBuildPropsPath)' == ''");
            AppendElementWithTextNode(doc, properyGroup, "ImportDirectoryBuildProps", "true", Platform.All, false);
            XmlElement dirBuildFile=AppendElementWithTextNode(doc, properyGroup, "_DirectoryBuildPropsFile", "Directory.Build.props", Platform.All, false);
            AppendAttribute(doc, dirBuildFile, "Condition", "'$(_DirectoryBuildPropsFile)' == ''");
            // GetDirectoryNameOfFileAbove searches from the project directory upward for the first
            // folder holding the file and returns an empty string when there is none, which leaves
            // DirectoryBuildPropsPath unset.
            XmlElement dirBuildPath=AppendElementWithTextNode(doc, properyGroup, "_DirectoryBuildPropsBasePath", "$([MSBuild]::GetDirectoryNameOfFileAbove($(MSBuildProjectDirectory), '$(_DirectoryBuildPropsFile)'))", Platform.All, false);
            AppendAttribute(doc, dirBuildPath, "Condition", "'$(_DirectoryBuildPropsBasePath)' == ''");
            // Combines the found folder and file name into the full path imported below.
            XmlElement dirBuildPropsPath=AppendElementWithTextNode(doc, properyGroup, "DirectoryBuildPropsPath", "$([System.IO.Path]::Combine('$(_DirectoryBuildPropsBasePath)', '$(_DirectoryBuildPropsFile)'))", Platform.All, false);
            AppendAttribute(doc, dirBuildPropsPath, "Condition", "'$(_DirectoryBuildPropsBasePath)' != '' and '$(_DirectoryBuildPropsFile)' != ''");

            // Adding the file to MSBuildAllProjects makes edits to it mark the project out of
            // date.
            properyGroup = AppendElementWithAttribute(doc, root, MSBUILD_PROPERTYGROUP, "Condition", "'$(ImportDirectoryBuildProps)' == 'true' and exists('$(DirectoryBuildPropsPath)')");
            AppendElementWithTextNode(doc, properyGroup, "MSBuildAllProjects", "$(MSBuildAllProjects);$(DirectoryBuildPropsPath)", Platform.All, false);
            // The actual import, guarded by the same flag and existence test.
            properyGroup = AppendElementWithAttributes(doc, root, MSBUILD_IMPORT, new Dictionary<String, String>
                                                                                {
                                                                                    { "Project", "$(DirectoryBuildPropsPath)" },
                                                                                    { "Condition", "'$(ImportDirectoryBuildProps)' == 'true' and exists('$(DirectoryBuildPropsPath)')" }
                                                                                }, null);
            // Set to false after the manual import so that any later standard import keyed on
            // ImportDirectoryBuildProps being true does not load the file a second time.
            properyGroup = AppendElement(doc, root, MSBUILD_PROPERTYGROUP, null);
            AppendElementWithTextNode(doc, properyGroup, "ImportDirectoryBuildProps", "false", Platform.All, false);
        }

        /// <summary>
        /// Writes the ProjectConfigurations ItemGroup that Visual Studio reads for its
        /// configuration and platform lists: one ProjectConfiguration per exported active target,
        /// named by target.Name.
        /// </summary>
        protected virtual XmlElement CreateProjectConfigurations(XmlDocument doc, XmlElement root)
        {
            XmlElement itemGroup = AppendElementWithAttribute(doc, root, MSBUILD_ITEMGROUP, "Label", "ProjectConfigurations", null, false);

            IEnumerable<Target> targets = GetActiveTargets();
            foreach (Target target in targets)
            {
                if (IsTargetToBeExported(target))
                {
                    XmlElement projectConfiguration = AppendElementWithAttribute(doc, itemGroup, "ProjectConfiguration", "Include", target.Name);
                    AppendElementWithTextNode(doc, projectConfiguration, "Configuration", target.Config);
                    AppendElementWithTextNode(doc, projectConfiguration, "Platform", PlatformExtensions.EnumToString(target.Platform));
                }
            }

            return itemGroup;
        }

        /// <summary>
        /// Imports Microsoft.Cpp.default.props; CreateVcxprojXmlDoc places it after the Globals
        /// groups and before the Configuration groups, the order the VC build files expect.
        /// </summary>
        private XmlElement CreateImportPropertySheet(XmlDocument doc, XmlElement root)
        {
            return AppendElementWithAttribute(doc, root, MSBUILD_IMPORT, "Project", @"$(VCTargetsPath)\Microsoft.Cpp.default.props", null, false);
        }

        /// <summary>
        /// Writes SkipCopyingSymbolsToOutputDirectory=true only when all three hold:
        /// ShouldSkipCopyingSymbols accepts the platform, the config is exactly Debug, Beta or
        /// Release, and the target's project type is Exe.
        /// </summary>
        private void CreateSkipCopyingSymbolsToOutputDirectory(XmlDocument doc, XmlElement element, Target target)
        {
            if (PlatformExtensions.ShouldSkipCopyingSymbols(target.Platform))
            {
                if (target.Config == "Debug" || target.Config == "Beta" || target.Config == "Release")
                {
                    if (target.ProjectType.Standard == Independent.ProjectType.StandardValues.Exe)
                    {
                        // Set to true because we are copying debug symbols ourselves per-target
                        AppendElementWithTextNode(doc, element, "SkipCopyingSymbolsToOutputDirectory", "true");
                    }
                }
            }
        }

        /// <summary>
        /// Writes one Configuration-labelled PropertyGroup per exported active target.
        /// ConfigurationType is always written; most other values are skipped when blank so
        /// Microsoft.Cpp.props supplies its defaults.
        /// </summary>
        private void CreatePropertyGroupForEachTarget(XmlDocument doc, XmlElement root)
        {
            foreach (Target target in GetActiveTargets())
            {
                if (IsTargetToBeExported(target))
                {
                    XmlElement configType = AppendElementWithAttribute(doc, root, MSBUILD_PROPERTYGROUP, "Label", "Configuration", target, false);

                    // ProjectType maps the standard type to ConfigurationType, e.g. Lib to
                    // StaticLibrary.
                    AppendElementWithTextNode(doc, configType, ProjectType(target));

                    KeyValuePair<String, String> charSet = CharacterSet(target);
                    if (!String.IsNullOrWhiteSpace(charSet.Value))
                    {
                        AppendElementWithTextNode(doc, configType, charSet);
                    }

                    KeyValuePair<String, String> toolset = PlatformToolset(target);
                    if (!String.IsNullOrWhiteSpace(toolset.Value))
                    {
                        AppendElementWithTextNode(doc, configType, toolset);
                    }

                    KeyValuePair<String, String> wpOpt;
                    // Toolchain paths are platform specific: Yeti targets get YetiToolchainPath,
                    // GGP targets GGPToolchainPath and GGPHeaderPath, each only when set.
                    if (target.Platform == Platform.Yeti)
                    {
                        KeyValuePair<String, String> toolchain = YetiToolchainPath(target);
                        if (!String.IsNullOrWhiteSpace(toolchain.Value))
                        {
                            AppendElementWithTextNode(doc, configType, toolchain);
                        }
                    }

                    if (target.Platform == Platform.GGP)
                    {
                        KeyValuePair<String, String> toolchain = GGPToolchainPath(target);
                        if (!String.IsNullOrWhiteSpace(toolchain.Value))
                        {
                            AppendElementWithTextNode(doc, configType, toolchain);
                        }

                        if (!String.IsNullOrWhiteSpace(GGPHeaderPath(target).Value))
                        {
                            AppendElementWithTextNode(doc, configType, GGPHeaderPath(target));
                        }
                    }

                    KeyValuePair<String, String> atl = UseOfAtl(target);
                    if (!String.IsNullOrWhiteSpace(atl.Value))
                    {
                        AppendElementWithTextNode(doc, configType, atl);
                    }

                    // ExceptionsAndRtti is written only for Win64 targets.
                    if (target.Platform == Platform.Win64)
                    {
                        AppendElementWithTextNode(doc, configType, ExceptionsAndRtti(target));
                    }

                    // UseDebugLibraries is written only for executable projects; the two manifest
                    // hooks that follow add nothing unless a subclass fills them.
                    CreateUseDebugLibraries(doc, configType, target);

                    CreateEmbedManifest(doc, configType);

                    CreateGenerateManifest(doc, configType);

                    // Appended even when the setting is absent; WholeProgramOptimization() first
                    // turns an empty string into null.
                    wpOpt = WholeProgramOptimization(target);
                    AppendElementWithTextNode(doc, configType, wpOpt);

                    // EnableASAN is written only when true; AddLink also adds the x64 VC library
                    // path for the same flag.
                    if (target.Settings.General.EnableASAN)
                    {
                        AppendElementWithTextNode(doc, configType, "EnableASAN", target.Settings.General.EnableASAN.ToString());
                    }

                    CreateSkipCopyingSymbolsToOutputDirectory(doc, configType, target);
                }
            }
        }

        /// <summary>
        /// Imports Microsoft.Cpp.props, which comes after the Configuration groups so it sees their
        /// values.
        /// </summary>
        private XmlElement CreateImportPropertySheetTools(XmlDocument doc, XmlElement root)
        {
            return AppendElementWithAttribute(doc, root, MSBUILD_IMPORT, "Project", @"$(VCTargetsPath)\Microsoft.Cpp.props", null, false);
        }

        /// <summary>
        /// Optionally imports one conditioned property sheet from the first target's
        /// EditAndContinuePropertySheet, written as variable,value,path. First() throws on an empty
        /// target list; blank settings and anything not splitting into exactly three parts are
        /// ignored without a message.
        /// </summary>
        protected virtual void CreateImportPropertySheetEditAndContinue(XmlDocument doc, XmlElement root)
        {
            String setting = Project.Targets.First().Settings.General.EditAndContinuePropertySheet;
            if (String.IsNullOrWhiteSpace(setting))
            {
                return;
            }

            String[] parts = setting.Split(',');
            if (parts.Length != 3)
            {
                return;
            }

            // Example: "$(Configuration),Debug,enc.props" gives Condition
            // "'$(Configuration)'=='Debug'"; the first part is quoted literally, so it must carry
            // the $( ) itself.
            String conditionVariable = parts[0];
            String conditionValue = parts[1];
            String propertySheet = parts[2];
            // Rooted paths are rewritten relative to the directory of Project.Path via
            // FileUtils.GetRelativePath; relative paths are used as given.
            if (Path.IsPathRooted(propertySheet))
            {
                propertySheet = Path.GetFullPath(propertySheet);
                String projectDirectory = Path.GetFullPath(Path.GetDirectoryName(Project.Path));
                propertySheet = Utils.FileUtils.GetRelativePath(propertySheet, projectDirectory);
            }

            // Lands after Microsoft.Cpp.targets in the document because CreateVcxprojXmlDoc calls
            // this after CreateImportTargets.
            AppendElementWithAttributes(doc, root, MSBUILD_IMPORT,
                new Dictionary<String, String>()
                {
                    { "Condition", String.Format("'{0}'=='{1}'", conditionVariable, conditionValue) },
                    { "Project", propertySheet }
                },
                null
            );
        }

        /// <summary>
        /// Unconditioned imports from the first target's PropertySheets2, placed after
        /// Microsoft.Cpp.targets; blank entries are skipped and rooted paths are made relative the
        /// same way as the edit-and-continue sheet.
        /// </summary>
        protected virtual void CreateImportPropertySheets2(XmlDocument doc, XmlElement root)
        {
            foreach (String sheet in Project.Targets.First().Settings.General.PropertySheets2.Where(s => !String.IsNullOrWhiteSpace(s)))
            {
                String propertySheet = sheet;
                if (Path.IsPathRooted(propertySheet))
                {
                    propertySheet = Path.GetFullPath(propertySheet);
                    String projectDirectory = Path.GetFullPath(Path.GetDirectoryName(Project.Path));
                    propertySheet = Utils.FileUtils.GetRelativePath(propertySheet, projectDirectory);
                }

                AppendElementWithAttributes(doc, root, MSBUILD_IMPORT,
                    new Dictionary<String, String>() { { "Project", propertySheet } }, null
                );
            }
        }

        /// <summary>
        /// Writes the ExtensionSettings ImportGroup even when it ends up empty, then one
        /// existence-guarded import per entry of the first target's ExtensionSettingsImport.
        /// </summary>
        private XmlElement CreateImportGroupExtensionSettings(XmlDocument doc, XmlElement root)
        {
            XmlElement importGroup = AppendElementWithAttribute(doc, root, MSBUILD_IMPORTGROUP, "Label", "ExtensionSettings", null, false);

            Target target = Project.Targets.First();
            if (target != null && target.Settings.General.ExtensionSettingsImport.Any())
            {
                // Example: entry X.props gives an import of X.props with Condition
                // exists('X.props'), so a missing extension file is skipped by MSBuild.
                foreach (String projectExtSetting in target.Settings.General.ExtensionSettingsImport)
                {
                    AppendElementWithAttributes(
                        doc,
                        importGroup,
                        MSBUILD_IMPORT,
                        new Dictionary<String, String>()
                        {
                            { "Project", projectExtSetting },
                            { "Condition", "exists('" + projectExtSetting + "')" }
                        },
                        null
                    );
                }
            }

            return importGroup;
        }

        /// <summary>
        /// Writes one PropertySheets ImportGroup per platform. Distinct keeps one target per
        /// platform before the active filter runs, so a platform gets a group only if the target
        /// kept for it is active and exportable.
        /// </summary>
        private void CreateImportGroupPropertySheetsForEachTarget(XmlDocument doc, XmlElement root)
        {
            foreach (Target target in GetActiveTargets(Project.Targets.Distinct(a => a.Platform)))
            {
                if (IsTargetToBeExported(target))
                {
                    XmlElement importGroup = AppendElementWithAttribute(doc, root, MSBUILD_IMPORTGROUP, "Label", "PropertySheets", target.Platform, false);

                    // Standard per-user platform props, imported only when present.
                    AppendElementWithAttributes(doc, importGroup, MSBUILD_IMPORT,
                        new Dictionary<String, String>()
                        {
                            { "Label", "LocalAppDataPlatform" },
                            { "Project", @"$(UserRootDir)\Microsoft.Cpp.$(Platform).user.props" },
                            { "Condition", @"exists('$(UserRootDir)\Microsoft.Cpp.$(Platform).user.props')" }
                        },
                        null
                    );
                    // Imports the project's own property sheet under the default
                    // CreatePropertySheets name, Project.Name + ".props", guarded by an existence
                    // test.
                    AppendElementWithAttributes(doc, importGroup, MSBUILD_IMPORT,
                        new Dictionary<String, String>()
                        {
                            { "Project", Project.Name + ".props" },
                            { "Condition", "exists('" + Project.Name + ".props')" }
                        },
                        null
                    );

                    // Then the target's own property sheets in list order, each guarded by exists.
                    foreach (String propertySheet in target.Settings.General.PropertySheets)
                    {
                        AppendElementWithAttributes(doc, importGroup, MSBUILD_IMPORT,
                            new Dictionary<String, String>()
                            {
                                { "Project", propertySheet },
                                { "Condition", "exists('" + propertySheet + "')" }
                            },
                            null
                        );
                    }
                }
            }
        }

        /// <summary>
        /// Checks the configuration and platform matrix, runs the Unity transform, then writes the
        /// vcxproj, filters and optional property sheet. Only the vcxproj result affects the return
        /// value; the filters and property sheet are written and recorded regardless.
        /// </summary>
        private bool ExportVcxProj(ICollection<ExportedFile> filenamesExported, bool verify)
        {
            bool result = true;

            // Verify the configuration/platform matrix is symmetrical.
            // Display warning if it is not, but don't fail.
            HashSet<String> configSet = new HashSet<String>(Project.Targets.Select(t => t.Config));
            ISet<Platform> platformSet = new HashSet<Platform>(Project.Targets.Select(t => t.Platform));
            Dictionary<Platform, bool> imbalanced = new Dictionary<Platform, bool>();
                        
            // Example: configs Debug and Release, platforms Win64 and X, targets Debug|Win64,
            // Release|Win64 and Debug|X: the pair Release|X is missing and warned about. IOS, OSX
            // and Android are left out of the check.
            foreach (String config in configSet)
            {
                foreach (Platform platform in platformSet.Where(p => p != Platform.IOS && p != Platform.OSX && p != Platform.Android))
                {
                    if (!Project.Targets.Any(t => (t.Platform == platform) && (t.Config.Equals(config))))
                    {
                        bool value = false;

                        // Once a platform is marked, value reads back true, so every missing pair
                        // for it is warned about, not just the first.
                        if (!imbalanced.TryGetValue(platform, out value) || value)
                        {
                            imbalanced[platform] = true;
                            Log.Warning("Imbalanced platform & build config matrix : '{0}|{1}' is missing", config, platform);
                        }
                        value = true;
                    }
                }
            }

            // Needs both the exporter's Unity mode and the project's Unity.Enabled; it runs before
            // CreateVcxProj and receives the export list.
            if (Unity && Project.Unity.Enabled)
            {
                UnityTransform(filenamesExported);
            }

            if (!CreateVcxProj(Project, filenamesExported, verify))
            {
                result = false;
            }
            CreateFilters(Project, filenamesExported);

            // The property sheet is written only for projects with Environment entries, matching
            // PreDetermineExportedFilesVcxProj.
            if (Project.Environment.Any())
            {
                CreatePropertySheets(Project, filenamesExported);
            }

            return result;
        }

        /// <summary>
        /// The call order is the element order in the vcxproj, which MSBuild evaluates top to
        /// bottom: configurations and Globals, default props, per-configuration properties, Cpp
        /// props and property sheets, item definitions, items, Cpp targets and extension targets.
        /// Moving a call changes which values each import sees.
        /// </summary>
        private XmlDocument CreateVcxprojXmlDoc(Project project, String outputFilename, ICollection<ExportedFile> filenamesExported)
        {
            XmlDocument doc = new XmlDocument();
            CreateXmlDeclaration(doc);
            XmlElement root = CreateXmlRoot(doc);
            // First, so the hand-written Directory.Build.props import precedes every Microsoft
            // props file.
            CreateDirectoryBuildProps(doc, root);
            CreateProjectConfigurations(doc, root);
            CreateGlobals(doc, root, outputFilename, filenamesExported);
            CreateWindowsGlobals(doc, root, outputFilename, filenamesExported);
            CreateImportPropertySheet(doc, root);
            CreatePropertyGroupForEachTarget(doc, root);
            CreateImportPropertySheetTools(doc, root);
            CreateImportProjectPropertySheetTools(doc, root);
            CreateImportGroupExtensionSettings(doc, root);
            CreateImportGroupPropertySheetsForEachTarget(doc, root);
            CreatePropertyGroupUserMacros(doc, root);
            CreatePropertyGroupProjectFileVersion(doc, root, project);
            CreatePropertyGroupEmptyLabelForEachTarget(doc, root);
            CreateItemDefinitionGroupEmptyLabelForEachTarget(doc, root);
            CreateItemGroupManifests(doc, root);
            // SDK references are written only for projects whose first target is an Exe.
            if (IsExecutableProject(project))
            {
                CreateItemSDKReference(doc, root);
            }
            CreateItemGroupSourceFiles(doc, root);
            CreateImportTargets(doc, root);
            CreateImportPropertySheetEditAndContinue(doc, root);
            CreateImportPropertySheets2(doc, root);
            CreateItemGroupProjectReferences(doc, root, filenamesExported);
            CreateImportGroupExtensionTargets(doc, root);
            return doc;
        }

        /// <summary>
        /// Looks only at the first target, so a project whose first target is an Exe counts as
        /// executable whatever the others are; an empty target list gives false.
        /// </summary>
        private bool IsExecutableProject(Project project)
        {
            return project.Targets.FirstOrDefault() != null && project.Targets.FirstOrDefault().ProjectType.Standard == Independent.ProjectType.StandardValues.Exe;
        }

        /// <summary>
        /// Writes the filters file straight through a TemporaryFileStream; unlike the vcxproj it
        /// gets no Unescape pass and no verification, and it is added to the export list
        /// unconditionally.
        /// </summary>
        private void CreateFilters(Project project, ICollection<ExportedFile> filenamesExported)
        {
            XmlDocument doc = CreateFiltersXmlDoc();
            String filtersFilename = GetFiltersFilename(project);
            String filtersFullPath = GetFiltersFilenameFullPath(filtersFilename);
            ExportedFile exportedFile = new ExportedFile(filtersFullPath);
            using (TemporaryFileStream stream = new TemporaryFileStream(filtersFullPath, FileMode.Create, FileAccess.Write, FileShare.Read))
            {
                doc.Save(stream);
                stream.Close();
                exportedFile.updated = stream.FileWasUpdated();
                filenamesExported.Add(exportedFile);
            }
        }

        /// <summary>
        /// Same write pattern as CreateFilters, for the property sheet built from
        /// Project.Environment.
        /// </summary>
        private void CreatePropertySheets(Project project, ICollection<ExportedFile> filenamesExported)
        {
            XmlDocument doc = CreatePropertySheetXmlDoc();
            String propertySheetFilename = GetPropertySheetFilename(project);
            String propertySheetFullPath = GetPropertySheetFilenameFullPath(propertySheetFilename);
            ExportedFile exportedFile = new ExportedFile(propertySheetFullPath);
            using (TemporaryFileStream stream = new TemporaryFileStream(propertySheetFullPath, FileMode.Create, FileAccess.Write, FileShare.Read))
            {
                doc.Save(stream);
                stream.Close();
                exportedFile.updated = stream.FileWasUpdated();
                filenamesExported.Add(exportedFile);
            }
        }

        /// <summary>
        /// Virtual depth-first walk that hands each file, subdirectories first, to HandleFile with
        /// the requested type.
        /// </summary>
        protected virtual void RecurseDirectory(XmlDocument doc, XmlElement element, ProjectDirectory directory, FileType extension = FileType.None)
        {
            foreach (ProjectDirectory newDir in directory.Directories)
            {
                RecurseDirectory(doc, element, newDir, extension);
            }

            foreach (ProjectFile file in directory.Files)
            {
                HandleFile(doc, element, file, extension);
            }
        }

        /// <summary>
        /// Emits the vcxproj item for one file by three routes: parse files when Psc is requested,
        /// Custom files whose type matches, and ordinary files when the requested type is None or
        /// matches. Each route picks the item name and metadata from the file type.
        /// </summary>
        private void HandleFile(XmlDocument doc, XmlElement element, ProjectFile file, FileType extension = FileType.None)
        {
            String ext = Path.GetExtension(file.Path);
            FileType filetype = FileTypeExtensions.Create(Log, ext, true);

            // If we are pscing, we need to insert the custom build step, when the extension is None
            // This means if we set the extension to PSC for the RecurseDirectory search, we will also
            // find psc files, but they will not be parsed, so no SubType will be generated.
            if (file.Parse && extension == FileType.Psc)
            {
                // The psc file sits at the source path with the Psc extension appended; if it is
                // not on disk nothing is written for this file.
                String nativePath = file.Path + FileTypeExtensions.EnumToString(extension);
                if (File.Exists(nativePath))
                {
                    XmlElement fileType = AppendElementWithAttribute(doc, element, "CustomBuild", "Include", FilenameToRelFilterPath(nativePath));
                    // The command changes into the psc file's folder, runs PARCODEGEN_EXECUTABLE
                    // on the psc file name and changes back; the % tokens are MSBuild metadata of
                    // the CustomBuild item.
                    string command = string.Format("pushd %(RootDir)%(Directory) && {0} %(filename)%(extension) && popd", PARCODEGEN_EXECUTABLE);
                    string noExtension = @"%(RootDir)%(Directory)%(Filename)";
                    List<string> outputs = new List<string>();

                    // Outputs include the parser header and XSD beside the psc;
                    // ParsePscForClassGeneration adds .cpp and .h outputs when the schema requests
                    // class generation.
                    outputs.Add(noExtension + PARSER_HDR);
                    outputs.Add(noExtension + PARSER_XSD);
                    ParsePscForClassGeneration(nativePath, noExtension, outputs);

                    // %(Outputs) keeps any outputs defined elsewhere for the item.
                    outputs.Add(@"%(Outputs)");

                    // Join with no extra strings gives a plain semicolon list.
                    String copyFileToFolders = Join(outputs);

                    AppendElementWithTextNode(doc, fileType, "Command", command);
                    AppendElementWithTextNode(doc, fileType, "Outputs", copyFileToFolders);
                    // PARCODEGEN_DEPENDENCY is an extra input, so a change to it reruns the step.
                    AppendElementWithTextNode(doc, fileType, "AdditionalInputs", PARCODEGEN_DEPENDENCY + ";%(AdditionalInputs)");

                    // The && separators become spaces in the message text only; the command keeps
                    // them.
                    String message = String.Format("Generating parser code... Command {0}",command.Replace("&&"," "));
                    AppendElementWithTextNode(doc, fileType, "Message", message);
                }
            }
            else
            {
                // With the requested type None only Custom files that map to None enter here;
                // other Custom files then fall through to the ordinary route below.
                if (file.Custom && extension == filetype) // If we are looking for particular ext then require a match
                {
                    // A file with per-platform commands gets one CustomBuild element per platform
                    // entry, each with Command, Outputs, AdditionalInputs and Message scoped to
                    // that platform.
                    if (file.CustomCommand != null && file.CustomCommand.Count() > 0)
                    {
                        String nativePath = file.Path;
                        // If the source file is missing the whole file is skipped with no message.
                        if (!File.Exists(nativePath))
                        {
                            return;
                        }
                        foreach (KeyValuePair<Platform, CustomCommand> command in file.CustomCommand)
                        {
                            Platform commandPlatform = command.Key;
                            CustomCommand customCommand = command.Value;

                            XmlElement element2 = AppendElementWithAttribute(doc, element, "CustomBuild", "Include", FilenameToRelFilterPath(nativePath));

                            if (element2 != null)
                            {
                                // FixVcxProjMacros escapes the text and rewrites $(InputDir) and
                                // $(InputName) into item metadata before it is stored.
                                AppendElementWithTextNode(doc, element2, "Command", FixVcxProjMacros(customCommand.Command), commandPlatform);

                                // Build list of outputs
                                List<String> commandOutputs = new List<string>();
                                commandOutputs.Add(FixVcxProjMacros(customCommand.Outputs));
                                commandOutputs.Add("%(Outputs)");
                                AppendElementWithTextNode(doc, element2, "Outputs", Join(commandOutputs), commandPlatform);

                                // Build list of dependencies
                                List<String> commandDependencies = new List<String>();
                                // All spaces are removed from the dependency list first, so "a.h;
                                // b.h" becomes "a.h;b.h".
                                commandDependencies.Add(FixVcxProjMacros(customCommand.Dependencies.Replace(" ", string.Empty)));
                                commandDependencies.Add("%(AdditionalInputs)");
                                AppendElementWithTextNode(doc, element2, "AdditionalInputs", Join(commandDependencies), commandPlatform);

                                String message = String.Format("Custom build... {0}", FixVcxProjMacros(customCommand.Description));
                                AppendElementWithTextNode(doc, element2, "Message", message, commandPlatform);
                            }
                            else
                            {
                                Log.Error("A custombuild could not identify which platform it should be added to.");
                            }
                        }
                    }
                    else
                    {
                        // Custom files without commands fall back to a mapping by type.
                        switch (filetype)
                        {
                            // M, MM and PList files produce no item on this route.
                            case FileType.M: break;
                            case FileType.MM: break;
                            case FileType.PList: break;
                            case FileType.Cpp:
                            case FileType.C:
                            case FileType.CC:
                            case FileType.PmJob:
                            case FileType.Rc:
                            case FileType.Rc2:
                                {
                                    // C and C++ sources, job files and resource scripts marked
                                    // Custom are listed as None items after a warning, so they are
                                    // not compiled.
                                    Log.Warning("I dont know how to handle this extension yet... {0} is unhandled @ {1}", ext, file.Path);
                                    AppendElementWithAttribute(doc, element, "None", "Include", FilenameToRelFilterPath(file.Path));
                                    break;
                                }
                            case FileType.Txt:
                            case FileType.Makefile:
                                {
                                    // Makefiles flagged IsMakefile become ProjGenCompile items;
                                    // other text files are plain None items.
                                    if (file.IsMakefile)
                                    {
                                        AppendElementWithAttribute(doc, element, "ProjGenCompile", "Include", FilenameToRelFilterPath(file.Path));
                                    }
                                    else
                                    {
                                        AppendElementWithAttribute(doc, element, "None", "Include", FilenameToRelFilterPath(file.Path));
                                    }
                                    break;
                                }
                            case FileType.H:
                            case FileType.Def:
                            case FileType.Build:
                            case FileType.Dtx:
                            case FileType.Spa:
                            case FileType.Fxh:
                            case FileType.Bat:
                            case FileType.Xsd:
                            case FileType.JSON:
                            case FileType.Natvis:
                                {
                                    AppendElementWithAttribute(doc, element, "None", "Include", FilenameToRelFilterPath(file.Path));
                                    break;
                                }
                            // FileType.Y: parser.y runs invoke_bison with the argument "parser"
                            // and declares parser.tab.cpp and parser.tab.h as outputs on all
                            // platforms.
                            case FileType.Y:
                                {
                                    String filenameNoExtension = Path.GetFileNameWithoutExtension(file.Path);
                                    String command = String.Format("$(RS_TOOLSROOT)\\script\\coding\\custom_steps\\invoke_bison {0}", filenameNoExtension);
                                    String output = String.Format("{0}.tab.cpp;{0}.tab.h", filenameNoExtension);
                                    CustomBuild(doc, element, file, Platform.All, command, output);
                                    break;
                                }
                            // Job files get a Ps3 custom step only when the project has a Ps3
                            // platform and Unity mode is off; with Unity on they produce no item
                            // at all, and without Ps3 they are None items.
                            case FileType.Job:
                                {
                                    if (Project.Platforms.Contains(Platform.Ps3))
                                    {
                                        if (!(Unity && Project.Unity.Enabled))
                                        {
                                            CustomBuild(doc, element, file, Platform.Ps3, CustomStepCommand("make_spurs_job_pb"), CustomStepOutput("job"));
                                        }
                                    }
                                    else
                                    {
                                        AppendElementWithAttribute(doc, element, "None", "Include", FilenameToRelFilterPath(file.Path));
                                    }
                                    break;
                                }
                            // Frag and Task files differ from Job under Unity: they still get a
                            // Ps3 CustomBuild element, with empty command and output.
                            case FileType.Frag:
                                {
                                    if (Project.Platforms.Contains(Platform.Ps3))
                                    {
                                        if (Unity && Project.Unity.Enabled)
                                        {
                                            CustomBuild(doc, element, file, Platform.Ps3, String.Empty, String.Empty);
                                        }
                                        else
                                        {
                                            CustomBuild(doc, element, file, Platform.Ps3, CustomStepCommand("make_spu_frag_pb"), CustomStepOutput("frag"));
                                        }
                                    }
                                    else
                                    {
                                        AppendElementWithAttribute(doc, element, "None", "Include", FilenameToRelFilterPath(file.Path));
                                    }
                                    break;
                                }
                            case FileType.Task:
                                {
                                    if (Project.Platforms.Contains(Platform.Ps3))
                                    {
                                        if (Unity && Project.Unity.Enabled)
                                        {
                                            CustomBuild(doc, element, file, Platform.Ps3, String.Empty, String.Empty);
                                        }
                                        else
                                        {
                                            CustomBuild(doc, element, file, Platform.Ps3, CustomStepCommand("make_spurs_task_pb"), CustomStepOutput("task"));
                                        }
                                    }
                                    else
                                    {
                                        AppendElementWithAttribute(doc, element, "None", "Include", FilenameToRelFilterPath(file.Path));
                                    }
                                    break;
                                }
                            // Png becomes Image, Appxmanifest AppxManifest and Ico Content, while
                            // Custom Fx files only log a warning and produce nothing.
                            case FileType.Png:
                                {
                                    AppendElementWithAttribute(doc, element, "Image", "Include", FilenameToRelFilterPath(file.Path));
                                    break;
                                }
                            case FileType.Appxmanifest:
                                {
                                    AppendElementWithAttribute(doc, element, "AppxManifest", "Include", FilenameToRelFilterPath(file.Path));
                                    break;
                                }
                            case FileType.Fx:
                                {
                                    Log.Warning("Custom File Extension {0} is not supported @ {1}", ext, file.Path);
                                    break;
                                }
                            case FileType.Ico:
                                {
                                    AppendElementWithAttribute(doc, element, "Content", "Include", FilenameToRelFilterPath(file.Path));
                                    break;
                                }
                            // Other Custom types log an error and produce nothing.
                            default:
                                {
                                    Log.Error("Error: Custom File Extension {0} is unhandled @ {1}", ext, file.Path);
                                    break;
                                }
                        }
                    }
                }
                else if (extension == FileType.None || extension == filetype)
                {
                    // Ordinary files: a requested type of None takes every file, otherwise the
                    // file's type must equal it.
                    switch (filetype)
                    {
                        case FileType.M: break;
                        case FileType.MM: break;
                        case FileType.PList: break;
                        case FileType.Cpp:
                        case FileType.C:
                            {
                                XmlElement element2;
                                // Missing files are listed as Missing items marked
                                // ExcludedFromBuild.
                                if (file.IsMissing)
                                {
                                    element2 = AppendElementWithAttribute(doc, element, "Missing", "Include", FilenameToRelFilterPath(file.Path));
                                    AppendElementWithTextNode(doc, element2, "ExcludedFromBuild", "true");
                                }
                                else if (Unity && file.Excluded && !String.IsNullOrEmpty(file.UnityDesignation))
                                {
                                    // Unity mode: an excluded file with a UnityDesignation becomes
                                    // a SingleClCompile item pointing at its generated unity file.
                                    // Example: project core with designation a gives UNITY_PREFIX
                                    // + "core_a.cpp" inside the UNITY_FOLDERNAME folder beside the
                                    // project file.
                                    String dirname = Path.Combine(Path.GetDirectoryName(Project.Path), UNITY_FOLDERNAME);
                                    String unityFilename = String.Format("{0}{1}_{2}.cpp", UNITY_PREFIX, Project.Name, file.UnityDesignation);
                                    string unityPath = Path.GetFullPath(Path.Combine(dirname, unityFilename));
                                    String unityRel = FilenameToRelFilterPath(unityPath);

                                    element2 = AppendElementWithAttribute(doc, element, "SingleClCompile", "Include", FilenameToRelFilterPath(file.Path)); // to Unity
                                    AppendElementWithTextNode(doc, element2, "Unity", unityRel);
                                }
                                else
                                {
                                    // Otherwise an ordinary ClCompile item: a fully excluded file
                                    // gets one unconditioned ExcludedFromBuild, and only a
                                    // non-excluded file gets per-platform exclusions.
                                    element2 = AppendElementWithAttribute(doc, element, "ClCompile", "Include", FilenameToRelFilterPath(file.Path));
                                    if (file.Excluded)
                                    {
                                        AppendElementWithTextNode(doc, element2, "ExcludedFromBuild", "true");
                                    }
                                    else
                                    {
                                        foreach (Platform platform in file.ExcludedPlatforms)
                                        {
                                            AppendElementWithTextNode(doc, element2, "ExcludedFromBuild", "true", platform);
                                        }
                                    }
                                }

                                // The LTCG hook runs on whichever element was chosen above.
                                SetFileLtcg(doc, file, element2);

                                // Per-file forced includes, include directories and precompiled
                                // header settings are repeated, scoped per platform, for each
                                // project platform that supports precompiled headers.
                                foreach (Platform platform in Project.Platforms)
                                {
                                    if (PlatformExtensions.SupportsPch(platform))
                                    {
                                        if (!String.IsNullOrEmpty(file.ForcedIncludeFiles))
                                        {
                                            AppendElementWithTextNode(doc, element2, "ForcedIncludeFiles", file.ForcedIncludeFiles, platform);
                                        }
                                        if (!String.IsNullOrEmpty(file.AdditionalIncludeDirectories))
                                        {
                                            AppendElementWithTextNode(doc, element2, "AdditionalIncludeDirectories", file.AdditionalIncludeDirectories, platform);
                                        }
                                        if (!String.IsNullOrEmpty(file.PrecompiledHeader))
                                        {
                                            AppendElementWithTextNode(doc, element2, "PrecompiledHeader", file.PrecompiledHeader, platform);
                                        }
                                    }
                                }


                                // cachedFilenamePatternOverrideGroup is filled by
                                // CreateItemGroupSourceFiles before it calls HandleFile; each key
                                // is a regex, and a matching file gets the overrides of every
                                // target in that group. Null means no overrides.
                                if (Project.cachedFilenamePatternOverrideGroup != null)
                                {
                                    foreach (IGrouping<string, Target> groupPatern in Project.cachedFilenamePatternOverrideGroup)
                                    {
                                        // The regex is rebuilt for each file and group, ignores
                                        // case, and matches anywhere in the path unless the
                                        // pattern anchors itself.
                                        Regex regex = new Regex(groupPatern.Key, RegexOptions.IgnoreCase);
                                        if (regex.IsMatch(file.Path))
                                        {
                                            foreach (Target target in groupPatern)
                                            {
                                                AddCompileFileOverride(doc, target, element2, file);
                                            }
                                        }
                                    }
                                }
                                break;
                            }
                        // Only a file named MicrosoftGame.Config, compared ignoring case, becomes
                        // an MGCCompile item; other .config files are None items.
                        case FileType.Config:
                            {
                                // http://aka.ms/VCWorkloadsConfig
                                if (String.Compare(Path.GetFileName(file.Path), "MicrosoftGame.Config", true) == 0)
                                {
                                    AppendElementWithAttribute(doc, element, "MGCCompile", "Include", FilenameToRelFilterPath(file.Path));
                                }
                                else
                                {
                                    AppendElementWithAttribute(doc, element, "None", "Include", FilenameToRelFilterPath(file.Path));
                                }
                                break;
                            }
                        case FileType.Rc:
                            {
                                // The resource script is excluded, one ExcludedFromBuild per
                                // target, for each active target whose platform is not a Windows
                                // platform.
                                XmlElement resourceCompile = AppendElementWithAttribute(doc, element, "ResourceCompile", "Include", FilenameToRelFilterPath(file.Path));
                                // Exclude targets which are not Windows Desktop
                                // platforms as these can't handle resource files
                                // ideally we would write this once at the project
                                // level, but we only want to write it out for
                                // .rc files, as not all file types can handle it.
                                
                                foreach (Target target in GetActiveTargets())
                                {
                                    if (!PlatformExtensions.WindowsPlatform(target.Platform))
                                    {
                                        AppendElementWithTextNode(doc, resourceCompile, "ExcludedFromBuild", "true", target);
                                    }
                                }
                                
                                break;
                            }
                        // Headers and inline files are ClInclude items, listed without being
                        // compiled.
                        case FileType.H:
                        case FileType.Inl:
                            {
                                AppendElementWithAttribute(doc, element, "ClInclude", "Include", FilenameToRelFilterPath(file.Path));
                                break;
                            }
                        case FileType.Txt:
                        case FileType.Makefile:
                            {
                                if (file.IsMakefile)
                                {
                                    AppendElementWithAttribute(doc, element, "ProjGenCompile", "Include", FilenameToRelFilterPath(file.Path));
                                }
                                else
                                {
                                    AppendElementWithAttribute(doc, element, "None", "Include", FilenameToRelFilterPath(file.Path));
                                }
                                break;
                            }
                        // FX items; the per-target FX settings for them are written by AddFx.
                        case FileType.Fx:
                            {
                                AppendElementWithAttribute(doc, element, "FX", "Include", FilenameToRelFilterPath(file.Path));
                                break;
                            }
                        case FileType.Def:
                        case FileType.Build:
                        case FileType.Sch:
                        case FileType.Dtx:
                        case FileType.Spa:
                        case FileType.Inc:
                        case FileType.Fxh:
                        case FileType.Rc2:
                        case FileType.Bat:
                        case FileType.Xsd:
                        case FileType.JSON:
                        case FileType.Natvis:
                        // This group also covers files whose extension maps to FileType.None.
                        case FileType.None:
                            {
                                AppendElementWithAttribute(doc, element, "None", "Include", FilenameToRelFilterPath(file.Path));
                                break;
                            }
                        case FileType.Appxmanifest:
                            {
                                AppendElementWithAttribute(doc, element, "Appxmanifest", "Include", FilenameToRelFilterPath(file.Path));
                                break;
                            }
                        case FileType.Png:
                            {
                                AppendElementWithAttribute(doc, element, "Image", "Include", FilenameToRelFilterPath(file.Path));
                                break;
                            }
                        // Unlisted types log an error unless the file is a parse file, whose build
                        // step comes from the Psc route.
                        default:
                            if (!file.Parse)
                            {
                                Log.Error("File Extension {0} is unhandled @ {1}", ext, file.Path);
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Writes three per-file overrides from one target, each scoped to that target: include
        /// directories joined with semicolons, CompileAsWinRT as True or False, and
        /// ExceptionHandling verbatim.
        /// </summary>
        private void AddCompileFileOverride(XmlDocument doc, Target target, XmlElement clCompile, ProjectFile file)
        {
            AppendElementWithTextNode(doc, clCompile, "AdditionalIncludeDirectories"
                , Join(target.Settings.Compiler.FileOverride_AdditionalIncludeDirectories), target);
            AppendElementWithTextNode(doc, clCompile, "CompileAsWinRT"
                , target.Settings.Compiler.FileOverride_CompileAsWinRt.ToString(), target);
            AppendElementWithTextNode(doc, clCompile, "ExceptionHandling"
                , target.Settings.Compiler.FileOverride_ExceptionHandling, target);
        }

        /// <summary>
        /// Shared helper for a CustomBuild item scoped to one platform.
        /// </summary>
        protected void CustomBuild(XmlDocument doc, XmlElement element, ProjectFile file, Platform platform, String command, String output)
        {
            XmlElement element2 = AppendElementWithAttribute(doc, element, "CustomBuild", "Include", FilenameToRelFilterPath(file.Path));
            AppendElementWithTextNode(doc, element2, "Command", command, platform);
            // Example: output "$(IntDir)%(Filename).job.obj" becomes
            // "$(IntDir)%(Filename).job.obj;%(Outputs)"; an empty command and output give Outputs
            // ";%(Outputs)".
            AppendElementWithTextNode(doc, element2, "Outputs", (output + ";%(Outputs)"), platform);
            // The message repeats the command and outputs, as in "cmd [Outputs: out ]".
            AppendElementWithTextNode(doc, element2, "Message", String.Format("{0} [Outputs: {1} ]", command, output), platform);
        }

        /// <summary>
        /// Imports Microsoft.Cpp.targets; whatever CreateVcxprojXmlDoc appends after this call
        /// comes after the targets in the file.
        /// </summary>
        private XmlElement CreateImportTargets(XmlDocument doc, XmlElement root)
        {
            return AppendElementWithAttribute(doc, root, MSBUILD_IMPORT, "Project", @"$(VCTargetsPath)\Microsoft.Cpp.targets", null, false);
        }

        /// <summary>
        /// ExtensionTargets ImportGroup, written even when empty, with one existence-guarded import
        /// per entry of the first target's ExtensionTargetsImport.
        /// </summary>
        private XmlElement CreateImportGroupExtensionTargets(XmlDocument doc, XmlElement root)
        {
            XmlElement import2 = AppendElementWithAttribute(doc, root, MSBUILD_IMPORTGROUP, "Label", "ExtensionTargets", null, false);

            Target target = Project.Targets.First();
            if (target != null && target.Settings.General.ExtensionTargetsImport.Any())
            {
                foreach (String projectExtTarget in target.Settings.General.ExtensionTargetsImport)
                {
                    AppendElementWithAttributes(
                        doc,
                        import2,
                        MSBUILD_IMPORT,
                        new Dictionary<String, String>()
                        {
                            { "Project", projectExtTarget },
                            { "Condition", "exists('" + projectExtTarget + "')" }
                        },
                        null
                    );
                }
            }

            return import2;
        }

        /// <summary>
        /// Builds the .filters document: first the Filter folder list, then one ItemGroup per
        /// source FileType in enum order, each listing that type's files with their folder.
        /// </summary>
        private XmlDocument CreateFiltersXmlDoc()
        {
            XmlDocument doc = new XmlDocument();
            CreateXmlDeclaration(doc);
            CreateComment(doc);
            XmlElement root = CreateFiltersXmlRoot(doc);
            CreateFiltersItemGroupFilters(doc, root);
            // Every FileType value for which IsSourceFile is true gets a pass; types with no
            // matching files leave no ItemGroup behind.
            foreach (FileType filetype in Enum.GetValues(typeof(FileType)).Cast<FileType>().ToList())
            {
                if (filetype.IsSourceFile())
                {
                    CreateFiltersItemGroupByExtensionFilters(doc, root, filetype);
                }
            }
            return doc;
        }

        /// <summary>
        /// Builds the property sheet from Project.Environment: each entry appears twice, as a
        /// UserMacros property and as a BuildMacro item exported as an environment variable.
        /// Example: TOOLS=bin gives &lt;TOOLS&gt;bin&lt;/TOOLS&gt; and a BuildMacro TOOLS whose
        /// Value is $(TOOLS).
        /// </summary>
        private XmlDocument CreatePropertySheetXmlDoc()
        {
            XmlDocument doc = new XmlDocument();
            CreateXmlDeclaration(doc);
            CreateComment(doc);

            XmlElement root = CreateBaseXmlRoot(doc);
            AppendElementWithAttribute(doc, root, MSBUILD_IMPORTGROUP, "Label", "PropertySheets");

            XmlElement propertyGroup = AppendElementWithAttribute(doc, root, MSBUILD_PROPERTYGROUP, "Label", "UserMacros");
            foreach (KeyValuePair<String, String> entry in Project.Environment)
            {
                String envKey = entry.Key;
                // Values pass through ResolveEnvironmentValue, which returns them unchanged here
                // and can be overridden.
                String envValue = ResolveEnvironmentValue(entry.Value);
                AppendElementWithTextNode(doc, propertyGroup, envKey, envValue);
            }

            AppendElement(doc, root, MSBUILD_PROPERTYGROUP, null);
            AppendElement(doc, root, MSBUILD_ITEMDEFINITIONGROUP, null);
            XmlElement itemGroup = AppendElement(doc, root, MSBUILD_ITEMGROUP, null);
            foreach (KeyValuePair<String, String> entry in Project.Environment)
            {
                String envKey = entry.Key;

                XmlElement envElement = AppendElementWithAttribute(doc, itemGroup, "BuildMacro", "Include", envKey);
                // The item value refers back to the macro property defined above, so both carry
                // the same resolved value.
                AppendElementWithTextNode(doc, envElement, "Value", ("$(" + envKey + ")"));
                AppendElementWithTextNode(doc, envElement, "EnvironmentVariable", "true");
            }
            
            return doc;
        }

        /// <summary>
        /// Identity hook; overrides may rewrite an environment value before it lands in the
        /// property sheet.
        /// </summary>
        protected virtual String ResolveEnvironmentValue(String value)
        {
            return value;
        }

        #region Xml Helper Functions

        /// <summary>
        /// Same flow as CreateCsProj: build, save to memory, let Unescape write the file,
        /// optionally verify, and record it only on success.
        /// </summary>
        private bool CreateVcxProj(Project project, ICollection<ExportedFile> filenamesExported, bool verify)
        {
            String outputFilename = GetVcxProjOutputFilename(project);
            XmlDocument doc = CreateVcxprojXmlDoc(project, outputFilename, filenamesExported);
            ExportedFile exportedFile = new ExportedFile(outputFilename);
            using (MemoryStream stream = new MemoryStream())
            {
                doc.Save(stream);
                exportedFile.updated = Unescape(outputFilename, stream);
                stream.Close();
            }
            bool result = true;

            if (verify)
            {
                result = Verify(outputFilename);
            }

            if (result)
            {
                filenamesExported.Add(exportedFile);
            }
            return result;
        }

        /// <summary>
        /// Example: project core with MangledSuffixVcxProj "_2019.vcxproj" and outputDirectory out
        /// gives out\core_2019.vcxproj; PreDetermineExportedFilesVcxProj calls the same method.
        /// </summary>
        protected virtual string GetVcxProjOutputFilename(Project project)
        {
            string outputFilename = (project.Name + MangledSuffixVcxProj);
            return (Path.Combine(outputDirectory, outputFilename));
        }

        /// <summary>
        /// Writes the Globals PropertyGroup: ProjectName, ProjectGuid, then a fixed sequence of
        /// hooks that subclasses fill, most of them empty here.
        /// </summary>
        protected virtual XmlElement CreateGlobals(XmlDocument doc, XmlElement root, String outputFilename, ICollection<ExportedFile> filenamesExported)
        {
            XmlElement propertyGroup = AppendElementWithAttribute(doc, root, MSBUILD_PROPERTYGROUP, "Label", "Globals", null, false);

            // FirstOrDefault, so an empty target list still gets ProjectName from Project.Name and
            // passes null to the hooks, which must handle it.
            Target reference = Project.Targets.FirstOrDefault();
            if (reference != null && !String.IsNullOrWhiteSpace(reference.Settings.General.ProjectName))
            {
                AppendElementWithTextNode(doc, propertyGroup, "ProjectName", reference.Settings.General.ProjectName);
            }
            else
            {
                AppendElementWithTextNode(doc, propertyGroup, "ProjectName", Project.Name);
            }
            // The GUID is derived by the base ProjectGuid from the output file name, the version
            // and the files exported so far.
            AppendElementWithTextNode(doc, propertyGroup, "ProjectGuid", GuidToXmlString(ProjectGuid(outputFilename, VsVersion, filenamesExported)));

            CreateVCTargetsPath(doc, propertyGroup);
            CreateRootNamespace(doc, propertyGroup);
            CreateDefaultLanguage(doc, propertyGroup);
            CreateKeyword(doc, propertyGroup, reference);
            CreateMinimalVisualStudioVersion(doc, propertyGroup, reference);
            CreateApplicationEnvironment(doc, propertyGroup, reference);
            CreateDisableFastUpToDateCheck(doc, propertyGroup, reference);
            CreatePlatformTargetsFound(doc, propertyGroup, reference);
            CreatePreferredToolArchitecture(doc, propertyGroup, reference);
            CreateVCToolsVersion(doc, propertyGroup, reference);

            return propertyGroup;
        }

        /// <summary>
        /// Imports branch props found by walking up from projectDirectory: for each platform of the
        /// targets it looks for branch.&lt;MakeFile text&gt;.props in that folder and its parents
        /// and stops at the first hit.
        /// </summary>
        protected void CreatePlatformPropsImport(XmlDocument doc, XmlElement root, Project project, String projectDirectory)
        {
            String relativeBranchPath = "";
            bool foundDirectory = false;
            // The search runs only while the static cache is empty; once a folder is cached, later
            // calls skip it and compute the relative path from the cached folder.
            if (String.IsNullOrEmpty(branchPropsLocation))
            {
                // Platforms are taken per target, so a platform can repeat and simply repeats the
                // search.
                var targets = project.Targets.Select(a => a.Platform);
                foreach (Platform p in targets)
                {
                    String branchPropsName = "branch." + p.GetAttributeOfType<MakeFileAttribute>().Text + ".props";

                    String searchDir = projectDirectory;
                    while (!foundDirectory)
                    {
                        if (File.Exists(Path.Combine(searchDir, branchPropsName)))
                        {
                            branchPropsLocation = searchDir;
                            foundDirectory = true;
                            break;
                        }
                        // Path.GetDirectoryName returns null at the root, which ends the walk for
                        // this platform.
                        searchDir = Path.GetDirectoryName(searchDir);
                        if (String.IsNullOrEmpty(searchDir))
                        {
                            break;
                        }
                    }

                    if (foundDirectory)
                    {
                        break;
                    }
                }
            }
            else
            {
                foundDirectory = true;
            }

            if (foundDirectory)
            {
                // Example: if GetRelativePath gives "..\.." the import base becomes
                // "..\..\branch".
                relativeBranchPath = Utils.FileUtils.GetRelativePath(branchPropsLocation, projectDirectory) + "\\branch";
            }
            else
            {
                Log.Error("Failed to find platform props for " + projectDirectory);
                // Fallback when nothing is found: one "..\" per path segment of Project.Path
                // beyond the fifth, so a path splitting into 7 segments gives "..\..\branch".
                String[] directories = Project.Path.Split('\\');
                relativeBranchPath = "branch";
                for (int i = 5; i < directories.Count(); i++)
                {
                    relativeBranchPath = "..\\" + relativeBranchPath;
                }
            }

            // Unconditioned import of the branch props with RSG_BRANCH_PROPS_SUFFIX inserted
            // before .props; the second import adds a per-platform file only when it exists.
            AppendElementWithAttributes(doc, root, MSBUILD_IMPORT, 
                new Dictionary<String, String>() { { "Project", relativeBranchPath + "$(RSG_BRANCH_PROPS_SUFFIX).props" } }, null
            );
            AppendElementWithAttributes(doc, root, MSBUILD_IMPORT,
                new Dictionary<String, String>() { { "Project", relativeBranchPath + ".$(Platform).props" }, { "Condition", "exists('" + relativeBranchPath + ".$(Platform).props')" } }, null
            );
        }

        /// <summary>
        /// Collects WindowsTargetPlatformVersion and GDKExtLibNames per platform from one target
        /// each, then writes a platform-scoped Globals group for each platform that set at least
        /// one of them.
        /// </summary>
        protected virtual void CreateWindowsGlobals(XmlDocument doc, XmlElement root, String outputFilename, ICollection<ExportedFile> filenamesExported)
        {
            Dictionary<Platform, Dictionary<string, string>> pTargetGlobalMap = new Dictionary<Platform, Dictionary<string, string>>();

            foreach (Target target in Project.Targets.Distinct(target => target.Platform))
            {
                pTargetGlobalMap[target.Platform] = new Dictionary<string, string>();
                if (!String.IsNullOrEmpty(target.Settings.General.WindowsTargetPlatformVersion))
                {
                    pTargetGlobalMap[target.Platform]["WindowsTargetPlatformVersion"] = target.Settings.General.WindowsTargetPlatformVersion;
                }

                if (!String.IsNullOrEmpty(target.Settings.General.GDKExtLibNames))
                {
                    pTargetGlobalMap[target.Platform]["GDKExtLibNames"] = target.Settings.General.GDKExtLibNames;
                }
            }


            foreach (KeyValuePair<Platform, Dictionary<string, string>> kv in pTargetGlobalMap)
            {
                // Platforms with neither setting get no group.
                if (kv.Value.Count > 0)
                {
                    XmlElement propertyGroup = CreateElement(doc, MSBUILD_PROPERTYGROUP, kv.Key);
                    Dictionary<String, String> attributes = new Dictionary<String, String>
                    {
                        {"Label", "Globals" }
                    };
                    AppendAttributes(doc, propertyGroup, attributes);

                    foreach (KeyValuePair<String, String> entry in kv.Value)
                    {
                        AppendElementWithTextNode(doc, propertyGroup, entry.Key, entry.Value);
                        AppendChild(root, propertyGroup, false);
                    }
                }
            }


        }

        /// <summary>
        /// Globals hooks that CreateGlobals calls in order; here they add nothing, so a subclass
        /// overrides only the properties its platform needs.
        /// </summary>
        protected virtual XmlElement CreateVCTargetsPath(XmlDocument doc, XmlElement element)
        {
            return null;
        }

        protected virtual void CreateRootNamespace(XmlDocument doc, XmlElement element)
        {
        }

        protected virtual void CreateDefaultLanguage(XmlDocument doc, XmlElement element)
        {
        }

        protected virtual void CreateKeyword(XmlDocument doc, XmlElement element, Target target)
        {
        }

        protected virtual void CreatePreferredToolArchitecture(XmlDocument doc, XmlElement element, Target target)
        {
        }

        protected virtual void CreateVCToolsVersion(XmlDocument doc, XmlElement element, Target target)
        {
        }

        protected virtual void CreateMinimalVisualStudioVersion(XmlDocument doc, XmlElement element, Target target)
        {
        }

        protected virtual void CreateApplicationEnvironment(XmlDocument doc, XmlElement element, Target target)
        {
        }

        /// <summary>
        /// Written only when true, as True.
        /// </summary>
        protected virtual void CreatePlatformTargetsFound(XmlDocument doc, XmlElement element, Target target)
        {
            if (target != null && target.Settings.General.PlatformTargetsFound)
            {
                AppendElementWithTextNode(doc, element, "PlatformTargetsFound", target.Settings.General.PlatformTargetsFound.ToString());
            }
        }

        /// <summary>
        /// Any non-empty DisableFastUpToDateCheck text is written verbatim.
        /// </summary>
        protected virtual void CreateDisableFastUpToDateCheck(XmlDocument doc, XmlElement element, Target target)
        {
            if (target != null && !String.IsNullOrEmpty(target.Settings.General.DisableFastUpToDateCheck))
            {
                AppendElementWithTextNode(doc, element, "DisableFastUpToDateCheck", target.Settings.General.DisableFastUpToDateCheck);
            }
        }

        /// <summary>
        /// Written only for executable projects, in lower case as true or false.
        /// </summary>
        protected virtual void CreateUseDebugLibraries(XmlDocument doc, XmlElement element, Target target)
        {
            if (IsExecutableProject() && target != null)
            {
                AppendElementWithTextNode(doc, element, "UseDebugLibraries", target.Settings.General.UseDebugLibraries.ToString().ToLower());
            }
        }

        protected virtual void CreateEmbedManifest(XmlDocument doc, XmlElement element)
        {
        }

        protected virtual void CreateGenerateManifest(XmlDocument doc, XmlElement element)
        {
        }

        #region  "Directory.Build.Props - support"

        protected virtual void CreateMetadataPath(XmlDocument doc, XmlElement element, Target target)
        {
        }

        #endregion // "Directory.Build.Props" - support


        /// <summary>
        /// Imports $(SolutionDir)Game.props, only if that file exists, in a PropertySheets group
        /// created with Platform.All.
        /// </summary>
        protected virtual void CreateImportProjectPropertySheetTools(XmlDocument doc, XmlElement root)
        {
            XmlElement importGroup = AppendElementWithAttribute(doc, root, MSBUILD_IMPORTGROUP, "Label", "PropertySheets", Platform.All, false);

            AppendElementWithAttributes(
                doc,
                importGroup,
                MSBUILD_IMPORT,
                new Dictionary<String, String>()
                {
                    { "Project", "$(SolutionDir)Game.props" },
                    { "Label", "RS_SETUP" },
                    { "Condition", "exists('$(SolutionDir)Game.props')" }
                },
                null
            );
        }

        /// <summary>
        /// Decides by platform alone; the per-target loops that check it, including the csproj
        /// configuration loop, all share this rule.
        /// </summary>
        protected override bool IsTargetToBeExported(Target _target)
        {
            return PlatformExtensions.ExportsVcxproj(_target.Platform);
        }

        #endregion

        #region Generate Filters
        
        /// <summary>
        /// Must match what PreDetermineExportedFilesVcxProj predicts, which it does by calling the
        /// same method; example core_2019.vcxproj.filters.
        /// </summary>
        protected virtual String GetFiltersFilename(Project project)
        {
            return (project.Name + MangledSuffixVcxProj + FILTERS_FILETYPE);
        }

        /// <summary>
        /// Example: project core gives core.props.
        /// </summary>
        protected virtual String GetPropertySheetFilename(Project project)
        {
            return (project.Name + VS_FILETYPE_PROPS);
        }

        /// <summary>
        /// Defaults to the property sheet file name.
        /// </summary>
        protected virtual String GetPropertySheetProjectReference(Project project)
        {
            return GetPropertySheetFilename(project);
        }

        /// <summary>
        /// Adds a Filter entry for every folder that holds files directly or below it, and returns
        /// whether anything under this directory holds files. Subfolders are handled before their
        /// parent's own entry, so deeper filters are written first.
        /// </summary>
        private bool RecurseDirectoryFilter(XmlDocument doc, XmlElement element, ProjectDirectory directory, List<String> filtersAdded, String remove = null)
        {
            bool result = false;

            // At the top call remove is null, so it is recomputed for each child from BackPath of
            // the child's parent folder; deeper calls inherit that value and pass it to
            // PathToFilterPath.
            bool setRemove = remove == null; // Add filter for virtual directory
            foreach (ProjectDirectory newDir in directory.Directories)
            {
                if (setRemove)
                {
                    remove = BackPath(Path.GetDirectoryName(newDir.Path));
                }

                bool recurse = RecurseDirectoryFilter(doc, element, newDir, filtersAdded, remove);
                // Files of any type count, not only source files.
                recurse |= newDir.Files.Count() > 0;
                // We do not need to filter directories that do not contain any cpp files.
                String filter = PathToFilterPath(newDir.Path, remove);
                // Duplicate filter names are skipped through filtersAdded, which
                // CreateFiltersItemGroupFilters shares across all top-level directories; "." is
                // never added.
                if (recurse && !filtersAdded.Contains(filter) && filter != ".")
                {
                    XmlElement filterElement = AppendElementWithAttribute(doc, element, "Filter", "Include", filter);
                    // The identifier is derived from the folder name alone via PseudoGuid.
                    String uniqueid = PseudoGuid(Path.GetFileName(newDir.Path));
                    AppendElementWithTextNode(doc, filterElement, "UniqueIdentifier", GuidToXmlString(uniqueid));
                    filtersAdded.Add(filter);
                }
                result |= recurse;
            }
            return result;
        }

        /// <summary>
        /// The ItemGroup is created detached and attached to root once, when the first top-level
        /// directory yields an entry; if none does, it is dropped.
        /// </summary>
        protected void CreateFiltersItemGroupByExtensionFilters(XmlDocument doc, XmlElement root, FileType extension)
        {
            XmlElement itemGroup = CreateElement(doc, "ItemGroup", null);
            bool added = false;

            // depth starts at 0, so files directly in a top-level directory get no Filter element.
            int depth = 0;
            foreach (ProjectDirectory directory in Project.Directories)
            {
                if (FiltersRecurseDirectoryByExtentionFilters(doc, itemGroup, directory, extension, depth, null))
                {
                    if (!added)
                    {
                        added = true;
                        root.AppendChild(itemGroup);
                    }
                }
            }
        }

        /// <summary>
        /// Lists the files of the requested type under the same item names HandleFile uses, so
        /// Visual Studio can pair filter entries with project items, and assigns each a filter
        /// folder. Returns true if this directory or any subdirectory produced an entry.
        /// </summary>
        protected virtual bool FiltersRecurseDirectoryByExtentionFilters(XmlDocument doc, XmlElement element, ProjectDirectory directory, FileType extension, int depth, String remove = null)
        {
            bool result = false;

            FileType fileType = FileType.None;
            string previousFileExt = null;

            foreach (ProjectFile file in directory.Files)
            {
                String ext = Path.GetExtension(file.Path);
                if (previousFileExt == null || !String.Equals(previousFileExt, ext))
                {
                    fileType = FileTypeExtensions.Create(Log, ext, true);
                }
                // For a virtual directory every file takes the directory's own filter path;
                // otherwise AddFilterForFileExtension derives the folder from the file path.
                String virtDir = directory.IsVirtual ? PathToFilterPath(directory.Path, remove) : null;

                XmlElement clCompileElement = null;

                // Parse files are listed under their psc name when Psc is requested.
                if (file.Parse && extension == FileType.Psc)
                {
                    clCompileElement = AppendElementWithAttribute(doc, element, "CustomBuild", "Include", FilenameToRelFilterPath(file.Path + FileTypeExtensions.EnumToString(extension)));
                }
                else if (file.Custom)
                {
                    // Custom files with commands are CustomBuild items, other Custom files None
                    // items.
                    if (extension == FileType.None || extension == fileType)
                    {
                        if (file.CustomCommand != null && file.CustomCommand.Count() > 0)
                        {
                            clCompileElement = AppendElementWithAttribute(doc, element, "CustomBuild", "Include", FilenameToRelFilterPath(file.Path));
                        }
                        else
                        {
                            clCompileElement = AppendElementWithAttribute(doc, element, "None", "Include", FilenameToRelFilterPath(file.Path));
                        }
                    }
                }
                else if (extension == FileType.None || extension == fileType)
                {
                    // Ordinary files take the element names HandleFile uses: ClCompile,
                    // SingleClCompile or Missing for C and C++, ClInclude or Missing for headers,
                    // and so on.
                    switch (fileType)
                    {
                        case FileType.M: break;
                        case FileType.MM: break;
                        case FileType.PList: break;
                        case FileType.Cpp:
                        case FileType.C:
                        case FileType.CC:
                            {
                                if (file.IsMissing)
                                {
                                    clCompileElement = AppendElementWithAttribute(doc, element, "Missing", "Include", FilenameToRelFilterPath(file.Path));
                                }
                                else if (Unity && file.Excluded && !String.IsNullOrEmpty(file.UnityDesignation))
                                {
                                    clCompileElement = AppendElementWithAttribute(doc, element, "SingleClCompile", "Include", FilenameToRelFilterPath(file.Path));
                                }
                                else
                                {
                                    clCompileElement = AppendElementWithAttribute(doc, element, "ClCompile", "Include", FilenameToRelFilterPath(file.Path));
                                }

                                break;
                            }
                        case FileType.Rc:
                            {
                                clCompileElement = AppendElementWithAttribute(doc, element, "ResourceCompile", "Include", FilenameToRelFilterPath(file.Path));
                                break;
                            }
                        case FileType.H:
                        case FileType.Inl:
                            {
                                if (file.IsMissing)
                                {
                                    clCompileElement = AppendElementWithAttribute(doc, element, "Missing", "Include", FilenameToRelFilterPath(file.Path));
                                }
                                else
                                {
                                    clCompileElement = AppendElementWithAttribute(doc, element, "ClInclude", "Include", FilenameToRelFilterPath(file.Path));
                                }
                                break;
                            }
                        case FileType.Txt:
                        case FileType.Makefile:
                            {
                                if (file.IsMakefile)
                                {
                                    clCompileElement = AppendElementWithAttribute(doc, element, "ProjGenCompile", "Include", FilenameToRelFilterPath(file.Path));
                                }
                                else
                                {
                                    clCompileElement = AppendElementWithAttribute(doc, element, "None", "Include", FilenameToRelFilterPath(file.Path));
                                }
                                break;
                            }
                        case FileType.Def:
                        case FileType.Frag:
                        case FileType.Job:
                        case FileType.Build:
                        case FileType.Task:
                        case FileType.Sch:
                        case FileType.Dtx:
                        case FileType.Spa:
                        case FileType.Inc:
                        case FileType.Fxh:
                        case FileType.Rc2:
                        case FileType.Bat:
                        case FileType.Xsd:
                        case FileType.JSON:
                        case FileType.Natvis:
                            {
                                clCompileElement = AppendElementWithAttribute(doc, element, "None", "Include", FilenameToRelFilterPath(file.Path));
                                break;
                            }
                        case FileType.Appxmanifest:
                            {
                                clCompileElement = AppendElementWithAttribute(doc, element, "AppxManifest", "Include", FilenameToRelFilterPath(file.Path));
                                break;
                            }
                        case FileType.Config:
                            {
                                if (String.Compare(Path.GetFileName(file.Path), "MicrosoftGame.Config", true) == 0)
                                {
                                    clCompileElement = AppendElementWithAttribute(doc, element, "MGCCompile", "Include", FilenameToRelFilterPath(file.Path));
                                }
                                else
                                {
                                    clCompileElement = AppendElementWithAttribute(doc, element, "None", "Include", FilenameToRelFilterPath(file.Path));
                                }
                                break;
                            }
                        case FileType.Png:
                            {
                                clCompileElement = AppendElementWithAttribute(doc, element, "Image", "Include", FilenameToRelFilterPath(file.Path));
                                break;
                            }
                        case FileType.Fx:
                            {
                                clCompileElement = AppendElementWithAttribute(doc, element, "FX", "Include", FilenameToRelFilterPath(file.Path));
                                break;
                            }
                        // Xml files are listed with a Designer SubType.
                        case FileType.Xml:
                            {
                                clCompileElement = AppendElementWithAttribute(doc, element, "Xml", "Include", FilenameToRelFilterPath(file.Path));
                                AppendElementWithTextNode(doc, clCompileElement, "SubType", "Designer");
                                break;
                            }
                        // Unknown types log an error and add nothing.
                        default:
                            {
                                Log.Error("Filters File Extension {0} is unhandled @ {1}", ext, file.Path);
                                break;
                            }
                    }
                }

                // Only files that produced an element get a filter and count toward the result.
                if (clCompileElement != null)
                {
                    AddFilterForFileExtension(doc, depth, remove, file, virtDir, clCompileElement);
                    result = true;
                }
            }

            // Same remove handling as RecurseDirectoryFilter, with depth growing by one per level.
            bool setRemove = remove == null; // Add filter for virtual directory
            foreach (ProjectDirectory newDir in directory.Directories)
            {
                if (setRemove)
                {
                    remove = BackPath(Path.GetDirectoryName(newDir.Path));
                }
                if (FiltersRecurseDirectoryByExtentionFilters(doc, element, newDir, extension, depth + 1, remove))
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Files at depth 0 stay at the root of the filter tree; deeper files get a Filter element
        /// naming their folder.
        /// </summary>
        protected void AddFilterForFileExtension(XmlDocument doc, int depth, String remove, ProjectFile file, String virtDir, XmlElement clCompileElement)
        {
            if (depth != 0)
            {
                AppendElementWithTextNode(doc, clCompileElement, "Filter", virtDir != null ? virtDir : PathToFilterPath(Path.GetDirectoryName(file.Path), remove));
            }
        }

        #endregion // Generate Filters

        #region Document Root Functions

        /// <summary>
        /// Creates the ItemGroup holding the filter folders
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="root"></param>
        private void CreateFiltersItemGroupFilters(XmlDocument doc, XmlElement root)
        {
            // The list of added filter names is shared by all top-level directories, so a folder
            // reached twice is listed once.
            List<String> added = new List<String>();

            if (Project.Directories.None())
            {
                return; // nothing todo
            }

            // One ItemGroup holds every Filter entry.
            XmlElement itemGroup = AppendElement(doc, root, MSBUILD_ITEMGROUP, null);

            foreach (ProjectDirectory dir in Project.Directories)
            {
                RecurseDirectoryFilter(doc, itemGroup, dir, added, null);
            }
        }

        /// <summary>
        /// Writes one PropertyGroup per exported active target with paths, debugger settings and
        /// output names; each optional value is skipped when empty.
        /// </summary>
        protected virtual void CreatePropertyGroupEmptyLabelForEachTarget(XmlDocument doc, XmlElement root)
        {
            foreach (Target target in GetActiveTargets())
            {
                if (IsTargetToBeExported(target))
                {
                    XmlElement element = AppendElement(doc, root, MSBUILD_PROPERTYGROUP, target, false);

                    if (!String.IsNullOrWhiteSpace(target.Settings.General.TargetExt))
                    {
                        AppendElementWithTextNode(doc, element, "TargetExt", target.Settings.General.TargetExt);
                    }

                    // ExtensionsToDeleteOnClean is semicolon-joined with nothing appended.
                    if (target.Settings.General.ExtensionsToDeleteOnClean != null &&
                        target.Settings.General.ExtensionsToDeleteOnClean.Count > 0)
                    {
                        AppendElementWithTextNode(doc, element, "ExtensionsToDeleteOnClean", Join(target.Settings.General.ExtensionsToDeleteOnClean));
                    }

                    if (target.Settings.General.OutputDirectoryName != null &&
                        target.Settings.General.OutputDirectoryName.Length > 0)
                    {
                        AppendElementWithTextNode(doc, element, "OutDir", target.Settings.General.OutputDirectoryName);
                    }

                    if (target.Settings.General.IntermediateDirectoryName != null &&
                        target.Settings.General.IntermediateDirectoryName.Length > 0)
                    {
                        AppendElementWithTextNode(doc, element, "IntDir", target.Settings.General.IntermediateDirectoryName);
                    }

                    if (target.Settings.General.IncludePath.Count > 0)
                    {
                        // Path lists end with the inherited value: ["inc","ext"] gives
                        // "inc;ext;$(IncludePath)", and library, reference and executable paths
                        // follow the same pattern.
                        AppendElementWithTextNode(doc, element, "IncludePath", Join(target.Settings.General.IncludePath, "$(IncludePath)"));
                    }

                    if (target.Settings.General.LibraryPath.Count > 0)
                    {
                        AppendElementWithTextNode(doc, element, "LibraryPath", Join(target.Settings.General.LibraryPath, "$(LibraryPath)"));
                    }

                    if (target.Settings.General.ReferencePath.Count > 0)
                    {
                        AppendElementWithTextNode(doc, element, "ReferencePath", Join(target.Settings.General.ReferencePath, "$(ReferencePath)"));
                    }

                    if (target.Settings.General.ExecutablePath.Count > 0)
                    {
                        AppendElementWithTextNode(doc, element, "ExecutablePath", Join(target.Settings.General.ExecutablePath, "$(ExecutablePath)"));
                    }

                    // A non-empty MetadataPath only triggers the CreateMetadataPath hook, which is
                    // empty here.
                    if (target.Settings.General.MetadataPath.Count > 0)
                    {
                        CreateMetadataPath(doc, element, target);
                    }

                    // AddressSanitizer is written only when true.
                    if (target.Settings.General.EnableAddressSanitizer)
                    {
                        AppendElementWithTextNode(doc, element, "AddressSanitizer", target.Settings.General.EnableAddressSanitizer.ToString());
                    }

                    if (!String.IsNullOrWhiteSpace(target.Settings.General.LocalDebuggerWorkingDirectory))
                    {
                        AppendElementWithTextNode(doc, element, "LocalDebuggerWorkingDirectory", target.Settings.General.LocalDebuggerWorkingDirectory.ToString());
                    }

                    if (!String.IsNullOrWhiteSpace(target.Settings.General.LocalDebuggerCommandArguments))
                    {
                        AppendElementWithTextNode(doc, element, "LocalDebuggerCommandArguments", target.Settings.General.LocalDebuggerCommandArguments.ToString());
                    }

                    if (!String.IsNullOrWhiteSpace(target.Settings.General.LocalMappingFile))
                    {
                        AppendElementWithTextNode(doc, element, "LocalMappingFile", target.Settings.General.LocalMappingFile.ToString());
                    }

                    if (!String.IsNullOrWhiteSpace(target.Settings.General.YetiRootPath))
                    {
                        AppendElementWithTextNode(doc, element, "YetiRootPath", target.Settings.General.YetiRootPath.ToString());
                    }

                    if (!String.IsNullOrWhiteSpace(target.Settings.General.YetiDeployOnLaunch))
                    {
                        AppendElementWithTextNode(doc, element, "YetiDeployOnLaunch", target.Settings.General.YetiDeployOnLaunch.ToString());
                    }

                    if (!String.IsNullOrWhiteSpace(target.Settings.General.YetiCustomDeployOnLaunch))
                    {
                        AppendElementWithTextNode(doc, element, "YetiCustomDeployOnLaunch", target.Settings.General.YetiCustomDeployOnLaunch.ToString());
                    }

                    if (!String.IsNullOrWhiteSpace(target.Settings.General.YetiApplication))
                    {
                        AppendElementWithTextNode(doc, element, "YetiApplication", target.Settings.General.YetiApplication.ToString());
                    }

                    if (!String.IsNullOrWhiteSpace(target.Settings.General.YetiGameletEnvironmentVariables))
                    {
                        AppendElementWithTextNode(doc, element, "YetiGameletEnvironmentVariables", target.Settings.General.YetiGameletEnvironmentVariables.ToString());
                    }

                    if (!String.IsNullOrWhiteSpace(target.Settings.General.GGPRootPath))
                    {
                        AppendElementWithTextNode(doc, element, "GGPRootPath", target.Settings.General.GGPRootPath.ToString());
                    }

                    if (!String.IsNullOrWhiteSpace(target.Settings.General.GGPDeployOnLaunch))
                    {
                        AppendElementWithTextNode(doc, element, "GGPDeployOnLaunch", target.Settings.General.GGPDeployOnLaunch.ToString());
                    }

                    if (!String.IsNullOrWhiteSpace(target.Settings.General.GGPCustomDeployOnLaunch))
                    {
                        AppendElementWithTextNode(doc, element, "GGPCustomDeployOnLaunch", target.Settings.General.GGPCustomDeployOnLaunch.ToString());
                    }

                    if (!String.IsNullOrWhiteSpace(target.Settings.General.GGPApplication))
                    {
                        AppendElementWithTextNode(doc, element, "GGPApplication", target.Settings.General.GGPApplication.ToString());
                    }

                    if (!String.IsNullOrWhiteSpace(target.Settings.General.GGPGameletEnvironmentVariables))
                    {
                        AppendElementWithTextNode(doc, element, "GGPGameletEnvironmentVariables", target.Settings.General.GGPGameletEnvironmentVariables.ToString());
                    }

                    // Fx targets skip TargetName, OutputFile, LinkIncremental and the platform and
                    // SCE settings below.
                    if (!target.Settings.General.Fx)
                    {
                        if (target.Settings.General.TargetName != null &&
                            target.Settings.General.TargetName.Length > 0)
                        {
                            AppendElementWithTextNode(doc, element, "TargetName", target.Settings.General.TargetName);
                        }

                        // OutputFile precedence is OverrideOutputFilename, then OutputFilename,
                        // then $(OutDir)$(TargetName)$(TargetExt).
                        if (!String.IsNullOrWhiteSpace(target.Settings.Linker.OverrideOutputFilename))
                        {
                            // Hold Override if specified
                            AppendElementWithTextNode(doc, element, "OutputFile", target.Settings.Linker.OverrideOutputFilename);
                        }
                        else if (!String.IsNullOrWhiteSpace(target.Settings.Linker.OutputFilename))
                        {
                            AppendElementWithTextNode(doc, element, "OutputFile", target.Settings.Linker.OutputFilename);
                        }
                        else
                        {
                            AppendElementWithTextNode(doc, element, "OutputFile", @"$(OutDir)$(TargetName)$(TargetExt)");
                        }

                        // Written in lower case, true rather than True.
                        AppendElementWithTextNode(doc, element, "LinkIncremental",
                            target.Settings.General.LinkIncremental.ToString().ToLower());

                        // Xbox360 targets also get the image output name and deploy root.
                        if (target.Platform == Platform.Xbox360)
                        {
                            AppendElementWithTextNode(doc, element, "ImageXexOutput", target.Settings.Image.OutputFilename);
                            AppendElementWithTextNode(doc, element, "RemoteRoot", target.Settings.Deploy.RemoteRoot);
                        }

                        // Layout settings for executable projects on platforms with a layout
                        // directory; the defaults are $(Platform)\Layout\$(TargetName) and the
                        // listed extension filter.
                        if (PlatformExtensions.HasLayoutDirectory(target.Platform) && IsExecutableProject())
                        {
                            if (!String.IsNullOrEmpty(target.Settings.Xbox.LayoutDir))
                            {
                                AppendElementWithTextNode(doc, element, "LayoutDir", target.Settings.Xbox.LayoutDir);
                            }
                            else
                            {
                                AppendElementWithTextNode(doc, element, "LayoutDir", @"$(Platform)\Layout\$(TargetName)");
                            }

                            if (String.IsNullOrWhiteSpace(target.Settings.Xbox.LayoutExtensionFilter))
                            {
                                AppendElementWithTextNode(doc, element, "LayoutExtensionFilter", @"*.pdb;*.ilk;*.exp;*.lib;*.winmd;*.appxrecipe;*.map");
                            }
                            else
                            {
                                AppendElementWithTextNode(doc, element, "LayoutExtensionFilter", target.Settings.Xbox.LayoutExtensionFilter);
                            }
                        }

                        if (!String.IsNullOrEmpty(target.Settings.SCE.LocalDebuggerWorkspace))
                        {
                            AppendElementWithTextNode(doc, element, "LocalDebuggerWorkspace", target.Settings.SCE.LocalDebuggerWorkspace);
                        }
                        if (!String.IsNullOrEmpty(target.Settings.SCE.LocalWorkingDirectoryApp0))
                        {
                            AppendElementWithTextNode(doc, element, "LocalWorkingDirectoryApp0", target.Settings.SCE.LocalWorkingDirectoryApp0);
                        }
                        if (!String.IsNullOrEmpty(target.Settings.SCE.LocalGP5File))
                        {
                            AppendElementWithTextNode(doc, element, "LocalGP5File", target.Settings.SCE.LocalGP5File);
                        }

                        // Only Abort and Warn are written; Off is accepted without output and any
                        // other value logs an error.
                        if (!String.IsNullOrEmpty(target.Settings.SCE.LocalDebuggerSystemLibraryVerification))
                        {
                            switch (target.Settings.SCE.LocalDebuggerSystemLibraryVerification)
                            {
                                case "":
                                case "Off":
                                    {
                                        break;
                                    }
                                case "Abort":
                                case "Warn":
                                    {
                                        AppendElementWithTextNode(doc, element, "LocalDebuggerSystemLibraryVerification", target.Settings.SCE.LocalDebuggerSystemLibraryVerification);
                                        break;
                                    }
                                default:
                                    {
                                        Log.Error("Unknown value for LocalDebuggerSystemLibraryVerification \"{0}\"", target.Settings.SCE.LocalDebuggerSystemLibraryVerification);
                                        break;
                                    }
                            }
                        }
                    }

                    // Make projects get NMake properties, each written when its setting differs
                    // from the empty string.
                    if (target.ProjectType.Standard == Independent.ProjectType.StandardValues.Make)
                    {
                        if (target.Settings.Make.BuildCommandLine != String.Empty) 
                        { AppendElementWithTextNode(doc, element, "NMakeBuildCommandLine", target.Settings.Make.BuildCommandLine.ToString()); }
                        if (target.Settings.Make.ReBuildCommandLine != String.Empty) 
                        { AppendElementWithTextNode(doc, element, "NMakeReBuildCommandLine", target.Settings.Make.ReBuildCommandLine.ToString()); }
                        if (target.Settings.Make.CleanCommandLine != String.Empty) 
                        { AppendElementWithTextNode(doc, element, "NMakeCleanCommandLine", target.Settings.Make.CleanCommandLine.ToString()); }
                        if (target.Settings.Make.PreprocessorDefinitions != String.Empty) 
                        { AppendElementWithTextNode(doc, element, "NMakePreprocessorDefinitions", target.Settings.Make.PreprocessorDefinitions.ToString()); }
                        if (target.Settings.Make.IncludeSearchPath != String.Empty) 
                        { AppendElementWithTextNode(doc, element, "NMakeIncludeSearchPath", target.Settings.Make.IncludeSearchPath.ToString()); }
                        if (target.Settings.Make.ForcedIncludes != String.Empty) 
                        { AppendElementWithTextNode(doc, element, "NMakeForcedIncludes", target.Settings.Make.ForcedIncludes.ToString()); }
                        if (target.Settings.Make.Output != String.Empty) 
                        { AppendElementWithTextNode(doc, element, "NMakeOutput", target.Settings.Make.Output.ToString()); }
                        if (target.Settings.Make.AssemblySearchPath != String.Empty) 
                        { AppendElementWithTextNode(doc, element, "NMakeAssemblySearchPath", target.Settings.Make.AssemblySearchPath.ToString()); }
                        if (target.Settings.Make.ForcedUsingAssemblies != String.Empty) 
                        { AppendElementWithTextNode(doc, element, "NMakeForcedUsingAssemblies", target.Settings.Make.ForcedUsingAssemblies.ToString()); }
                        if (target.Settings.Make.AdditionalOptions != String.Empty) 
                        { AppendElementWithTextNode(doc, element, "NMakeAdditionalOptions", target.Settings.Make.AdditionalOptions.ToString()); }
                    }
                }
            }
        }

        /// <summary>
        /// Appends parser commands for one directory to prebuildString, then recurses. A parse file
        /// counts when its psc file is absent on disk, and commands run in the nearest non-virtual
        /// ancestor, tracked through the recursion.
        /// </summary>
        private void BuildPrebuildCommand(ProjectDirectory dir, ProjectDirectory lastNonVirtualDir, ref String prebuildString)
        {
            // Only logged; the walk continues with the given directory.
            if (lastNonVirtualDir.IsVirtual)
            {
                Log.Error("A Virtual Directory is thought of as non virtual.");
            }

            List<ProjectFile> outofdatePscs = new List<ProjectFile>();
            foreach (ProjectFile file in dir.Files.Where(n => n.Parse))
            {
                if (!File.Exists(file.Path + FileTypeExtensions.EnumToString(FileType.Psc)))
                {
                    outofdatePscs.Add(file);
                }
            }

            // Example: absent psc files for a and b in folder src give "\npushd " + src filter
            // path + "\n" + executable + " --depends " + dependency + " a b\npopd".
            if (outofdatePscs.Count() > 0)
            {
                String pathNoTrail = PathToFilterPath2(lastNonVirtualDir.Path, null);
                // A missing directory is logged, but the command is still written.
                if (!Directory.Exists(lastNonVirtualDir.Path))
                {
                    Log.Error("A directory {0} doesnt exists for which we are using this for parcodegen prebuild", lastNonVirtualDir.Path);
                }

                prebuildString += ("\npushd " + pathNoTrail + "\n");
                prebuildString += PARCODEGEN_EXECUTABLE;
                prebuildString += " --depends " + PARCODEGEN_DEPENDENCY;

                foreach (ProjectFile file in outofdatePscs)
                {
                    prebuildString += (" " + Path.GetFileNameWithoutExtension(file.Path));
                }
                prebuildString += ("\npopd");
            }

            foreach (ProjectDirectory newDir in dir.Directories)
            {
                // Virtual subdirectories keep the parent's real folder for their commands.
                if (!newDir.IsVirtual)
                {
                    lastNonVirtualDir = newDir;
                }
                BuildPrebuildCommand(newDir, lastNonVirtualDir, ref prebuildString);
            }
        }

        /// <summary>
        /// Writes a global CustomBuild item definition enabling BuildInParallel and sets
        /// CustomBuildAfterTargets, then one ItemDefinitionGroup per exported active target holding
        /// its tool settings.
        /// </summary>
        protected virtual void CreateItemDefinitionGroupEmptyLabelForEachTarget(XmlDocument doc, XmlElement root)
        {
            // Custom BuildStep Parallelize mechanism.
            XmlElement itemGroup = AppendElement(doc, root, MSBUILD_ITEMDEFINITIONGROUP, null);
            // itemGroup is reused: first for the CustomBuild definition inside the
            // ItemDefinitionGroup, then for a new PropertyGroup on root.
            itemGroup = AppendElement(doc, itemGroup, "CustomBuild", null);
            AppendElementWithTextNode(doc, itemGroup, "BuildInParallel", "true");
            itemGroup = AppendElement(doc, root, MSBUILD_PROPERTYGROUP, null);
            // Custom build steps are scheduled after the OldParserFiles target.
            AppendElementWithTextNode(doc, itemGroup, "CustomBuildAfterTargets", "OldParserFiles");

            foreach (Target target in GetActiveTargets())
            {
                if (IsTargetToBeExported(target))
                {
                    // Created detached and attached at the end only if something was added, so
                    // targets with no settings leave no empty group.
                    XmlElement element = CreateElement(doc, MSBUILD_ITEMDEFINITIONGROUP, target);

                    if (!target.Settings.General.Fx)
                    {
                        // Util projects get both AddPreBuildEvent and AddPreBuildEventUtil, which
                        // read the same PreBuild setting.
                        if (target.ProjectType.Standard == Independent.ProjectType.StandardValues.Util)
                        {
                            // Some util projects require a entire command match to function (RAG Restarter). Eg A PreBuild to copy depends on a Post Build (which we do not want to add)
                            {
                                AddPreBuildEvent(doc, target, element);
                            }
                            AddPreBuildEventUtil(doc, target, element);
                        }
                        else
                        {
                            AddPreBuildEvent(doc, target, element);
                        }

                        // ParserExtract projects get only the post-build event; every other tool
                        // group is skipped.
                        if (!Project.ParserExtract)
                        {
                        AddPreLinkEvent(doc, target, element);

                        AddLink(doc, target, element);

                        AddLibrarian(doc, target, element);

                        AddCompile(doc, target, element);

                        AddResourceCompile(doc, target, element);

                        AddImage(doc, target, element);

                        AddDeploy(doc, target, element);

                        AddPostBuildEvent(doc, target, element);

                        AddLibraryDependencyInputs(doc, target, element);
                        }
                        else
                        {
                            // Add Postbuild for ParserExtract
                            AddPostBuildEvent(doc, target, element);
                        }
                    }
                    else
                    {
                        // Fx targets get only the FX prebuild, the FX settings, the build log and
                        // the post-build event.
                        AddFXPreBuildEvent(doc, target, element);

                        AddFx(doc, target, element);

                        AddBuildLog(doc, target, element);

                        AddPostBuildEvent(doc, target, element);
                    }
                    if (element.FirstChild != null)
                    {
                        AppendChild(root, element, false);
                    }
                }
            }
        }

        /// <summary>
        /// Xbox360 only: an ImageXex group with output name, extra sections, title ID and any
        /// bucket entries.
        /// </summary>
        private void AddImage(XmlDocument doc, Target target, XmlElement element)
        {
            if (target.Platform == Platform.Xbox360)
            {
                XmlElement imageXex = AppendElement(doc, element, "ImageXex", null);
                Image image = target.Settings.Image;

                AppendElementWithTextNode(doc, imageXex, "OutputFileName", image.OutputFilename);
                AppendElementWithTextNode(doc, imageXex, "AdditionalSections", image.AdditionalSections);
                AppendElementWithTextNode(doc, imageXex, "TitleID", image.TitleId);
                AppendBuckets(doc, imageXex, image);
            }
        }
        private void AddDeploy(XmlDocument doc, Target target, XmlElement element)
        {
            // Deploy settings are written only on deployable platforms and only when RemoteRoot,
            // DeployFiles or DeployType is set.
            if (target.Platform.Deployable())
            {
                Deploy deploy = target.Settings.Deploy;
                if (!String.IsNullOrEmpty(deploy.RemoteRoot) || 
                    deploy.DeployFiles.Any() ||
                   !String.IsNullOrEmpty(deploy.DeployType))
                {
                    // String.Format with no placeholders returns the text unchanged; the condition
                    // lets a build skip deployment by setting XBECOPY_SUPPRESS_COPY to 1.
                    XmlElement deployElement = AppendElementWithAttribute(doc, element, "Deploy", "Condition", String.Format(@"'$(XBECOPY_SUPPRESS_COPY)'!='1'", new object[0]));
                    AppendElementWithTextNode(doc, deployElement, "RemoteRoot", deploy.RemoteRoot);
                    AppendElementWithTextNode(doc, deployElement, "DeploymentFiles", Join(deploy.DeployFiles));
                    AppendElementWithTextNode(doc, deployElement, "DeploymentType", deploy.DeployType);

                    AppendBuckets(doc, deployElement, deploy);
                }
            }
        }
        /// <summary>
        /// FX group holding only the bucket entries of the target's Fx settings.
        /// </summary>
        private void AddFx(XmlDocument doc, Target target, XmlElement element)
        {
            if (target.Settings.General.Fx)
            {
                XmlElement fxElement = AppendElement(doc, element, "FX", null);
                Fx fx = target.Settings.Fx;
                AppendBuckets(doc, fxElement, fx);
            }
        }

        /// <summary>
        /// BuildLog Path is written only when a file name is set.
        /// </summary>
        protected void AddBuildLog(XmlDocument doc, Target target, XmlElement element)
        {
            if (!String.IsNullOrEmpty(target.Settings.General.BuildLogFilename))
            {
                XmlElement buildLogElement = AppendElement(doc, element, "BuildLog", null, true);
                String path = target.Settings.General.BuildLogFilename;
                AppendElementWithTextNode(doc, buildLogElement, "Path", path);
            }
        }

        /// <summary>
        /// ClCompile item definitions for one target; list values end with the inherited %(...)
        /// value so earlier definitions are kept.
        /// </summary>
        private void AddCompile(XmlDocument doc, Target target, XmlElement element)
        {
            XmlElement clCompile = AppendElement(doc, element, "ClCompile", null);
            Compiler compiler = target.Settings.Compiler;
            // AdditionalOptions is space-joined: ["/a","/b"] gives "/a /b %(AdditionalOptions)".
            AppendElementWithTextNode(doc, clCompile, "AdditionalOptions", JoinSpace(compiler.AdditionalOptions, "%(AdditionalOptions)"));
            AppendElementWithTextNode(doc, clCompile, "AdditionalIncludeDirectories", Join(compiler.AdditionalIncludeDirectories, "%(AdditionalIncludeDirectories)"));
            AppendElementWithTextNode(doc, clCompile, "AdditionalUsingDirectories", Join(compiler.AdditionalUsingDirectories, "%(AdditionalUsingDirectories)"));
            if (compiler.DisableSpecificWarnings.Count > 0)
            {
                AppendElementWithTextNode(doc, clCompile, "DisableSpecificWarnings", Join(compiler.DisableSpecificWarnings, "%(DisableSpecificWarnings)"));
            }
            // Any non-empty Exceptions text is written as ExceptionHandling.
            if (target.Settings.General.Exceptions.Length > 0)
            {
                AppendElementWithTextNode(doc, clCompile, "ExceptionHandling", target.Settings.General.Exceptions.ToString());
            }
            AppendFavourSizeOrSpeed(doc, clCompile, compiler);
            if (compiler.ForceIncludes.Count > 0)
            {
                AppendElementWithTextNode(doc, clCompile, "ForcedIncludeFiles", Join(compiler.ForceIncludes, "%(ForcedIncludeFiles)"));
            }
            if (compiler.ForcedUsingFiles.Count > 0)
            {
                AppendElementWithTextNode(doc, clCompile, "ForcedUsingFiles", Join(compiler.ForcedUsingFiles));
            }

            AppendElementWithTextNode(doc, clCompile, "FunctionLevelLinking", compiler.FunctionLevelLink.ToString());
            AppendElementWithTextNode(doc, clCompile, "IntrinsicFunctions", compiler.IntrinsicFunctions.ToString());
            // Example: ["A","B"] with VsVersion 2019 gives
            // "A;B;__VS2019;%(PreprocessorDefinitions)".
            AppendElementWithTextNode(doc, clCompile, "PreprocessorDefinitions", Join(compiler.PreprocessorDefinitions, "__VS" + VsVersion, "%(PreprocessorDefinitions)"));
            AppendElementWithTextNode(doc, clCompile, "RuntimeTypeInfo", target.Settings.General.Rtti.ToString());
            AppendElementWithTextNode(doc, clCompile, "StringPooling", compiler.StringPooling.ToString());
            if (!String.IsNullOrEmpty(target.Settings.Compiler.Optimization))
            {
                AppendElementWithTextNode(doc, clCompile, "Optimization", target.Settings.Compiler.Optimization);
            }

            // Bucket entries land after Optimization and before WarningLevel in element order.
            AppendBuckets(doc, clCompile, compiler);

            if (!String.IsNullOrEmpty(target.Settings.Compiler.WarningLevel))
            {
                AppendElementWithTextNode(doc, clCompile, "WarningLevel", target.Settings.Compiler.WarningLevel);
            }

            // Warnings-as-errors uses a different element per platform: Win64 writes
            // TreatMessagesAsErrors only when enabled plus GenerateDebugInformation; Orbis and
            // Prospero write WarningsAsErrors with debug, inlined-scope and exception flags; all
            // others TreatWarningAsError.
            if (target.Platform == Platform.Win64)
            {
                if (compiler.TreatWarningsAsErrors)
                {
                    AppendElementWithTextNode(doc, clCompile, "TreatMessagesAsErrors", "WarningsAsErrors");
                }
                AppendElementWithTextNode(doc, clCompile, "GenerateDebugInformation", compiler.GenerateDebugInformation.ToString());
            }
            else if (target.Platform == Platform.Orbis ||
                     target.Platform == Platform.Prospero)
            {
                AppendElementWithTextNode(doc, clCompile, "WarningsAsErrors", compiler.TreatWarningsAsErrors.ToString());
                AppendElementWithTextNode(doc, clCompile, "GenerateDebugInformation", compiler.GenerateDebugInformation.ToString());
                AppendElementWithTextNode(doc, clCompile, "InlinedScopes", compiler.InlinedScopes.ToString());
                AppendElementWithTextNode(doc, clCompile, "CppExceptions", compiler.CppExceptions.ToString());
            }
            else
            {
                AppendElementWithTextNode(doc, clCompile, "TreatWarningAsError", compiler.TreatWarningsAsErrors.ToString());
            }
        }

        /// <summary>
        /// ResourceCompile is written only when it would have content. &amp;&amp; binds tighter
        /// than ||, so each inherit flag counts only together with a non-empty source list.
        /// </summary>
        private void AddResourceCompile(XmlDocument doc, Target target, XmlElement element)
        {
            Compiler compiler = target.Settings.Compiler;
            if (compiler.Resource_AdditionalIncludeDirectories.Any()
                || compiler.Resource_PreprocessorDefinitions.Any()
                || compiler.Resources_InheritSourceAdditionnalInclude && compiler.AdditionalIncludeDirectories.Any()
                || compiler.Resources_InheritSourceDefines && compiler.PreprocessorDefinitions.Any())
            {
                XmlElement resourceCompile = AppendElement(doc, element, "ResourceCompile", null);
                SetResourceCompileValue(doc, resourceCompile, "AdditionalIncludeDirectories", "%(AdditionalIncludeDirectories)", compiler.Resources_InheritSourceAdditionnalInclude, compiler.AdditionalIncludeDirectories, compiler.Resource_AdditionalIncludeDirectories);
                SetResourceCompileValue(doc, resourceCompile, "PreprocessorDefinitions", "%(PreprocessorDefinitions)", compiler.Resources_InheritSourceDefines, compiler.PreprocessorDefinitions, compiler.Resource_PreprocessorDefinitions);
            }
        }

        /// <summary>
        /// Inherited source values come first, then resource values, then the default. Example:
        /// inherit on, source ["inc"], resource ["res"] give
        /// "inc;res;%(AdditionalIncludeDirectories)"; an empty combined list writes nothing.
        /// </summary>
        private static void SetResourceCompileValue(XmlDocument doc, XmlElement clCompile, String tag, String defaultValue, Boolean inherit, IEnumerable<String> sourceValue, IEnumerable<String> resourceValue)
        {
            List<string> values = new List<string>();
            if (inherit)
            {
                values.AddRange(sourceValue);
            }
            values.AddRange(resourceValue);

            if (values.Any())
            {
                AppendElementWithTextNode(doc, clCompile, tag, Join(values, defaultValue));
            }
        }

        /// <summary>
        /// Lib settings for static library targets only; options are always written, dependencies
        /// and directories only when non-empty.
        /// </summary>
        private void AddLibrarian(XmlDocument doc, Target target, XmlElement element)
        {
            if (target.ProjectType.Standard == Independent.ProjectType.StandardValues.Lib)
            {
                Librarian librarian = target.Settings.Librarian;
                XmlElement library = AppendElement(doc, element, "Lib", null);

                if (!String.IsNullOrWhiteSpace(librarian.OutputFilename))
                {
                    AppendElementWithTextNode(doc, library, "OutputFile", librarian.OutputFilename);
                }

                if (librarian.AdditionalDependencies.Count > 0)
                {
                    AppendElementWithTextNode(doc, library, "AdditionalDependencies", Join(librarian.AdditionalDependencies, "%(AdditionalDependencies)"));
                }
                AppendElementWithTextNode(doc, library, "AdditionalOptions", JoinSpace(librarian.AdditionalOptions, "%(AdditionalOptions)"));
                if (librarian.AdditionalLibraryDirectories.Count > 0)
                {
                    AppendElementWithTextNode(doc, library, "AdditionalLibraryDirectories", Join(librarian.AdditionalLibraryDirectories, "%(AdditionalLibraryDirectories)"));
                }
                AppendBuckets(doc, library, librarian);
            }
        }

        /// <summary>
        /// Link settings for Exe and Dll targets only.
        /// </summary>
        private void AddLink(XmlDocument doc, Target target, XmlElement element)
        {
            if (target.ProjectType.Standard == Independent.ProjectType.StandardValues.Exe || target.ProjectType.Standard == Independent.ProjectType.StandardValues.Dll)
            {
                Linker linker = target.Settings.Linker;
                XmlElement link = AppendElement(doc, element, "Link", null);
                // Durango writes AdditionalDependencies every time and without
                // %(AdditionalDependencies), so it replaces inherited values; other platforms
                // append the inherited value and skip empty lists.
                if (target.Platform == Platform.Durango)
                {
                    AppendElementWithTextNode(doc, link, "AdditionalDependencies", Join(linker.AdditionalDependencies));
                }
                else if (linker.AdditionalDependencies.Count > 0)
                {
                    AppendElementWithTextNode(doc, link, "AdditionalDependencies", Join(linker.AdditionalDependencies, "%(AdditionalDependencies)"));
                }
                AppendElementWithTextNode(doc, link, "AdditionalOptions", JoinSpace(linker.AdditionalOptions, "%(AdditionalOptions)"));
                if (linker.AdditionalLibraryDirectories.Count > 0)
                {
                    String joined = Join(linker.AdditionalLibraryDirectories, "%(AdditionalLibraryDirectories)");
                    // With EnableASAN the x64 VC library path is appended, but only when other
                    // library directories are present.
                    if (target.Settings.General.EnableASAN)
                    {
                        joined += ";$(VC_LibraryPath_VC_x64)";
                    }

                    AppendElementWithTextNode(doc, link, "AdditionalLibraryDirectories", joined);
                }

                AppendElementWithTextNode(doc, link, "GenerateDebugInformation", linker.GenerateDebugInfo.ToString());
                CreateGenerateMapFileElement(doc, target, linker, link);
                AppendElementWithTextNode(doc, link, "IgnoreSpecificDefaultLibraries", Join(linker.IgnoreLibraries, "%(IgnoreSpecificDefaultLibraries)"));
                AppendElementWithTextNode(doc, link, "ModuleDefinitionFile", linker.ModuleDefinitionFile);
                AppendElementWithTextNode(doc, link, "LinkIncremental", linker.LinkIncremental.ToString());
                AppendElementWithTextNode(doc, link, "MapFilename", linker.MapFilename);
                AppendElementWithTextNode(doc, link, "InfoStripping", linker.InfoStripping);

                // OutputFile prefers the override; otherwise OutputFilename is written.
                if (!String.IsNullOrWhiteSpace(linker.OverrideOutputFilename))
                {
                    // Hold Override if specified
                    AppendElementWithTextNode(doc, link, "OutputFile", linker.OverrideOutputFilename);
                }
                else
                {
                    AppendElementWithTextNode(doc, link, "OutputFile", linker.OutputFilename);
                }
                AppendBuckets(doc, link, linker);
            }
        }

        /// <summary>
        /// The map file setting is written for every platform except Win64.
        /// </summary>
        private static void CreateGenerateMapFileElement(XmlDocument doc, Target target, Linker linker, XmlElement link)
        {
            if (target.Platform != Platform.Win64)
            {
                AppendElementWithTextNode(doc, link, "GenerateMapFile", linker.GenerateMapFile.ToString());
            }
        }

        /// <summary>
        /// Writes the parser prebuild script from CreatePreBuildCommand as a PreBuildEvent with the
        /// given message; nothing is added when the script is blank.
        /// </summary>
        [Obsolete("This method is obsolete; use class B instead")]
        private void AddOldPreBuildEvent(XmlDocument doc, XmlElement element, String msg)
        {
            String prebuild = CreatePreBuildCommand();
            if (prebuild != null && !String.IsNullOrWhiteSpace(prebuild))
            {
                XmlElement preBuildEvent = AppendElement(doc, element, "PreBuildEvent", null);
                AppendElementWithTextNode(doc, preBuildEvent, "Command", (prebuild + "\n"));
                AppendElementWithTextNode(doc, preBuildEvent, "Message", msg);
            }
        }

        /// <summary>
        /// PreBuildEvent with command and description; a null event or blank command adds nothing.
        /// The post-build, Util and FX variants below follow the same rule.
        /// </summary>
        protected void AddPreBuildEvent(XmlDocument doc, Target target, XmlElement element)
        {
            ProjectBuildEvent preBuild = target.Settings.BuildEvents.PreBuild;
            if (preBuild != null && !String.IsNullOrWhiteSpace(preBuild.Command))
            {
                XmlElement preBuildEvent = AppendElement(doc, element, "PreBuildEvent", null);
                AppendElementWithTextNode(doc, preBuildEvent, "Command", preBuild.Command);
                AppendElementWithTextNode(doc, preBuildEvent, "Message", preBuild.Description);
            }
        }

        private void AddPreBuildEventUtil(XmlDocument doc, Target target, XmlElement element)
        {
            ProjectBuildEvent preBuild = target.Settings.BuildEvents.PreBuild;
            if (preBuild != null && !String.IsNullOrWhiteSpace(preBuild.Command))
            {
                XmlElement preBuildEvent = AppendElement(doc, element, "PreBuildEvent", null);
                AppendElementWithTextNode(doc, preBuildEvent, "Command", preBuild.Command);
                AppendElementWithTextNode(doc, preBuildEvent, "Message", preBuild.Description);
            }
        }

        private void AddPreLinkEvent(XmlDocument doc, Target target, XmlElement element)
        {
            ProjectBuildEvent preLink = target.Settings.BuildEvents.PreLink;
            // Uses IsNullOrEmpty, so a whitespace-only PreLink command is still written, unlike
            // the pre- and post-build events.
            if (preLink != null && !String.IsNullOrEmpty(preLink.Command))
            {
                XmlElement preLinkEvent = AppendElement(doc, element, "PreLinkEvent", null);
                AppendElementWithTextNode(doc, preLinkEvent, "Command", preLink.Command);
                AppendElementWithTextNode(doc, preLinkEvent, "Message", preLink.Description);
            }
        }

        private void AddFXPreBuildEvent(XmlDocument doc, Target target, XmlElement element)
        {
            ProjectBuildEvent preBuild = target.Settings.BuildEvents.PreBuild;
            if (preBuild != null && !String.IsNullOrWhiteSpace(preBuild.Command))
            {
                XmlElement preBuildEvent = AppendElement(doc, element, "PreBuildEvent", null);
                AppendElementWithTextNode(doc, preBuildEvent, "Command", preBuild.Command);
                AppendElementWithTextNode(doc, preBuildEvent, "Message", preBuild.Description);
            }
        }

        protected void AddPostBuildEvent(XmlDocument doc, Target target, XmlElement element)
        {
            ProjectBuildEvent postBuild = target.Settings.BuildEvents.PostBuild;
            if (postBuild != null && !String.IsNullOrWhiteSpace(postBuild.Command))
            {
                XmlElement postBuildEvent = AppendElement(doc, element, "PostBuildEvent", null);
                AppendElementWithTextNode(doc, postBuildEvent, "Command", postBuild.Command);
                AppendElementWithTextNode(doc, postBuildEvent, "Message", postBuild.Description);
            }
        }

        private void AddLibraryDependencyInputs(XmlDocument doc, Target target, XmlElement element)
        {
            // need to emit this for explicit project dependencies, so writing it here unconditionally,
            // and allowing it to control through a bool with a default initialization
            // anything smaller gets very confusing.
            String libraryDependencyInputs = target.Settings.General.UseLibraryDependencyInputs.ToString();
            // For a bool setting the text is True or False, never blank, so this ProjectReference
            // definition is written for every target that reaches here.
            if (libraryDependencyInputs != null && !String.IsNullOrWhiteSpace(libraryDependencyInputs))
            {
                XmlElement projectReference = AppendElement(doc, element, "ProjectReference", null);
                AppendElementWithTextNode(doc, projectReference, "UseLibraryDependencyInputs", libraryDependencyInputs);
            }
        }

        /// <summary>
        /// Builds the parser script for the whole project by walking each top-level directory.
        /// </summary>
        private String CreatePreBuildCommand()
        {
            String parserCommand = "";

            foreach (ProjectDirectory dir in Project.Directories)
            {
                ProjectDirectory lastNonVirtualDir = dir;
                if (lastNonVirtualDir.IsVirtual)
                {
                    // This changes the project's own directory object: a virtual top-level
                    // directory becomes non-virtual with its path moved to the parent folder, and
                    // stays so for anything that reads Project.Directories afterwards.
                    lastNonVirtualDir.IsVirtual = false;
                    lastNonVirtualDir.Path = Path.GetDirectoryName(lastNonVirtualDir.Path);
                }
                BuildPrebuildCommand(dir, lastNonVirtualDir, ref parserCommand);
            }

            return parserCommand;
        }

        /// <summary>
        /// Writes the source ItemGroups: files are grouped by type, and each group that yields
        /// items becomes one ItemGroup, in FileType enum order.
        /// </summary>
        private void CreateItemGroupSourceFiles(XmlDocument doc, XmlElement root)
        {
            if (Project.Directories.None())
            {
                return; // nothing todo
            }
            
            // The filename-override groups and type groups are stored on the Project object, so
            // these writes are made under a lock on it.
            lock (Project)
            {          
                // Only active targets with a FilenamePatternOverride take part; targets sharing a
                // pattern are grouped so HandleFile tests each pattern once per file.
                IEnumerable<Target> targetOverrideFilenamePattern = Project.Targets.Where(a => !String.IsNullOrEmpty(a.Settings.Compiler.FilenamePatternOverride) && a.Active == true);
                Project.cachedFilenamePatternOverrideGroup = targetOverrideFilenamePattern.GroupBy(a => a.Settings.Compiler.FilenamePatternOverride);

                // Add an ItemGroup containing the CPP/H etc (source files).
                ICollection<ProjectFile> files = Project.AllSourceFiles();
                // Both stored values are LINQ queries, which run when enumerated rather than at
                // assignment.
                Project.groupedTypes = files.GroupBy(a => FileTypeExtensions.Create(Log, Path.GetExtension(a.Path), true)).OrderBy(a => a.Key);
            }

            foreach(IGrouping<FileType,ProjectFile> group in Project.groupedTypes)
            {
                XmlElement itemGroup = CreateElement(doc, MSBUILD_ITEMGROUP, null);
                foreach(ProjectFile file in group)
                {
                    // Parse files whose extension maps to None take the Psc route of HandleFile so
                    // their custom build step is emitted.
                    if (file.Parse && group.Key == FileType.None)
                    {
                        // We need to do something a little different, because PSC files require a custom build step, and by the time we get to this function the 
                        // file is no longer a PSC file. But because the parser extension needed to generate the custom build step we need to regenerate it based on
                        // the file extension.
                        // its necessary to update the project file afterwards to reflect which files actually have parser output.
                        HandleFile(doc, itemGroup, file, FileType.Psc);
                    }
                    else
                    {
                        // Handle other file types with the generic method
                        HandleFile(doc, itemGroup, file, group.Key);
                    }
                }

                // Groups where HandleFile added nothing are dropped.
                if (itemGroup.HasAttributes || itemGroup.HasChildNodes)
                {
                    root.AppendChild(itemGroup);
                }
            }
        }

        /// <summary>
        /// One ItemGroup per active target with SDK references; IsTargetToBeExported is not checked
        /// here.
        /// </summary>
        private void CreateItemSDKReference(XmlDocument doc, XmlElement root)
        {         
            IEnumerable<Target> targets = Project.Targets.Where(a => a.Active);
            foreach (Target target in targets)
            {
                if (target.Settings.General.SDKReference.Any())
                {
                    XmlElement group = CreateElement(doc, MSBUILD_ITEMGROUP, target);
                    foreach (String sdkReference in target.Settings.General.SDKReference)
                    {
                        AppendElementWithAttribute(doc, group, SDK_REF, "Include", sdkReference);
                    }
                    AppendChild(root, group, true);
                }
            }
        }

        /// <summary>
        /// Hook for manifest items; empty here.
        /// </summary>
        protected virtual void CreateItemGroupManifests(XmlDocument doc, XmlElement root)
        {
           
        }

        /// <summary>
        /// Writes ProjectReference items for the libraries the targets link, resolving each library
        /// name to a vcxproj and its GUID.
        /// </summary>
        protected virtual void CreateItemGroupProjectReferences(XmlDocument doc, XmlElement root, ICollection<ExportedFile> filenamesExported)
        {
            // Avoid emitting multiple <ProjectReference> blocks with empty inner ItemGroup (no references to include).                   
            XmlElement itemGroup = AppendElement(doc, root, MSBUILD_ITEMGROUP, null, false);
            ISet<string> libraryHashes = new HashSet<string>();
            // Hashes each target's sorted library list; the hash only serves to compare lists
            // between targets.
            foreach( Target t in Project.Targets)
            {
                using (MD5 md5Hash = MD5.Create())
                {
                    byte[] asciiLibraries = Encoding.ASCII.GetBytes(
                        String.Join(String.Empty, t.Settings.Linker.Libraries.OrderBy(l => l)));
                    byte[] hash = md5Hash.ComputeHash(asciiLibraries);
                    // API mismatch within supported versions of VS for GetString(byte[].Length)
                    libraryHashes.Add(Encoding.UTF8.GetString(hash));             
                }
            }
            // If every target links the same libraries, only the first target is read and
            // references are unconditioned; otherwise each target is read and each reference is
            // tied to its target. With no targets the count is 0, all targets are read, and
            // nothing is written.
            IEnumerable<Target> runtimeTargetsToCheck = libraryHashes.Count() == 1 ? new List<Target>() { Project.Targets.First() } : Project.Targets;

            foreach (Target target in runtimeTargetsToCheck)
            {
                foreach (String libraryPath in target.Settings.Linker.Libraries)
                {
                    // Remove ourself from linked libraries...
                    string outputDirectoryPath = Path.Combine(Path.GetDirectoryName(Project.Path), Path.GetFileNameWithoutExtension(Project.Path));
                    // A library whose expanded path equals the project path without extension is
                    // the project itself and is skipped.
                    if (String.Equals(Environment.ExpandEnvironmentVariables(libraryPath), outputDirectoryPath, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    // See if the library has a path (which we are searching for)
                    string reference = Path.GetFullPath(Path.Combine(outputDirectory, Environment.ExpandEnvironmentVariables(libraryPath + MangledSuffixVcxProj)));
                    // The first guess is outputDirectory plus the library name plus the mangled
                    // suffix; a name already containing .vcxproj is used as its expanded full path
                    // instead.
                    if (libraryPath.Contains(VS_FILETYPE_VCXPROJ))
                    {
                        reference = Path.GetFullPath(Environment.ExpandEnvironmentVariables(libraryPath));
                        if (!File.Exists(reference))
                        {
                            Log.Warning("\t\tLibrary with no mangling {0} could not be found", reference);
                        }
                    }
                    else if (!File.Exists(reference) && MANGLE_SUFFIXES ) // Support missing mangle for legacy projects.
                    {
                        // Fallback to the Unity-aware unmangled suffix; GetFullPath resolves a
                        // relative name against the process working directory, not
                        // outputDirectory.
                        String referenceNoMangle = Path.GetFullPath(Environment.ExpandEnvironmentVariables(libraryPath + StandardSuffixVcxProj));
                        if (File.Exists(referenceNoMangle))
                        {
                            Log.Message("\t\tUsing non mangled library path {0}", referenceNoMangle);
                            reference = referenceNoMangle;
                        }
                        else if (reference.Equals(referenceNoMangle, StringComparison.OrdinalIgnoreCase))
                        {
                            // Reached when both candidates are the same path, e.g. a rooted
                            // library name with an empty Mangler; in Unity mode the non-Unity
                            // suffix is then tried, resolved against the working directory.
                            if (Unity)
                            {
                                String unityReference = libraryPath + NormalSuffixVcxProj;
                                if (File.Exists(unityReference))
                                {
                                    Log.Warning("\t\tUnity Library path {0} could not be found, using non-unity", reference);
                                    reference = unityReference;
                                }
                            }
                        }
                        else
                        {
                            // Both candidates missing: a warning is logged and the mangled path is
                            // still written.
                            Log.Warning("\t\tNeither library path {0} or {1} could be found", reference, referenceNoMangle);
                        }
                    }

                    // A single target to check means no per-target scoping.
                    XmlElement projectReference = runtimeTargetsToCheck.Count() == 1 ?
                        AppendElementWithAttribute(doc, itemGroup, "ProjectReference", "Include", FilenameToRelFilterPath(reference)) :
                        AppendElementWithAttribute(doc, itemGroup, "ProjectReference", "Include", FilenameToRelFilterPath(reference), target);

                    // Get its Guid..
                    string guidRef = ProjectGuid(reference, VsVersion, filenamesExported);
                    // The GUID comes from the base ProjectGuid using the files exported so far.
                    AppendElementWithTextNode(doc, projectReference, "Project", GuidToXmlString(guidRef));
                    // ReferenceOutputAssembly false keeps the build dependency without referencing
                    // the output as an assembly.
                    AppendElementWithTextNode(doc, projectReference, "ReferenceOutputAssembly", "false");
                }
            }
        }
        #endregion  // Document Root Functions       

        #region // Static XML Info        

        /// <summary>
        /// ""User Macros" Label Functionality
        /// REMARK: While there should *only* ever be one 
        /// instance of this, you never know ...
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="root"></param>
        /// <returns></returns>
        private XmlElement CreatePropertyGroupUserMacros(XmlDocument doc, XmlElement root)
        {
            // Empty UserMacros group, written once per vcxproj by CreateVcxprojXmlDoc.
            return AppendElementWithAttribute(doc, root, MSBUILD_PROPERTYGROUP, "Label", "UserMacros", null, false);
        }

        /// <summary>
        /// Reads the first target; First() throws when the project has no targets.
        /// </summary>
        private XmlElement CreatePropertyGroupProjectFileVersion(XmlDocument doc, XmlElement root, Project project)
        {
            XmlElement propertyGroup = AppendElement(doc, root, MSBUILD_PROPERTYGROUP, null, false);

            Target reference = project.Targets.First();
            // A blank ProjectFileVersion falls back to PROJECT_FILE_VERSION.
            if (!String.IsNullOrWhiteSpace(reference.Settings.General.ProjectFileVersion))
            {
                AppendElementWithTextNode(doc, propertyGroup, "_ProjectFileVersion", reference.Settings.General.ProjectFileVersion);
            }
            else
            {
                AppendElementWithTextNode(doc, propertyGroup, "_ProjectFileVersion", PROJECT_FILE_VERSION);
            }

            // Isolate Configurations On Deploy option
            if ((reference != null) && (reference.Settings.General.IsolateConfigurationsOnDeploy) && IsExecutableProject(project))
            {
                // IsolateConfigurationsOnDeploy is written only when true and the project is
                // executable.
                AppendElementWithTextNode(doc, propertyGroup, "IsolateConfigurationsOnDeploy", reference.Settings.General.IsolateConfigurationsOnDeploy.ToString());
            }

            return propertyGroup;
        }

        #endregion // Static XML Info

        #region Static, Overrideable XML|String Generation Functions

        /// <summary>
        /// Maps Util, Lib, Exe, Dll and Make to Utility, StaticLibrary, Application, DynamicLibrary
        /// and Makefile; Custom passes its own text; invalid or unknown types log an error and
        /// return a null value.
        /// </summary>
        protected virtual KeyValuePair<String, String> ProjectType(Target target)
        {
            String ret = "ConfigurationType";
            switch (target.ProjectType.Standard)
            {
                case Independent.ProjectType.StandardValues.Util:
                    return new KeyValuePair<String, String>(ret, "Utility");
                case Independent.ProjectType.StandardValues.Lib:
                    return new KeyValuePair<String, String>(ret, "StaticLibrary");
                case Independent.ProjectType.StandardValues.Exe:
                    return new KeyValuePair<String, String>(ret, "Application");
                case Independent.ProjectType.StandardValues.Dll:
                    return new KeyValuePair<String, String>(ret, "DynamicLibrary");
                case Independent.ProjectType.StandardValues.Make:
                    return new KeyValuePair<String, String>(ret, "Makefile");
                case Independent.ProjectType.StandardValues.Custom:
                    return new KeyValuePair<string, string>(ret, target.ProjectType.Custom);
                case Independent.ProjectType.StandardValues.Invalid:
                    {
                        Log.Error("Error: an invalid ProjectType was encountered"); return new KeyValuePair<String, String>(ret, null);
                    }
                default:
                    {
                        Log.Error("Error: an unknown/unsupported ProjectType was encountered"); return new KeyValuePair<String, String>(ret, null);
                    }
            }
        }

        /// <summary>
        /// An explicit PlatformToolset wins. Otherwise Ps3 gets SNC, Durango and IOS get v110,
        /// platforms for which MSPlatform() is true ask the target's exporter, and anything else
        /// returns null so the caller writes no element.
        /// </summary>
        protected virtual KeyValuePair<String, String> PlatformToolset(Target target)
        {
            String ret = "PlatformToolset";

            if ( String.IsNullOrEmpty(target.Settings.General.PlatformToolset ) )
            {
                switch (target.Platform)
                {
                    case Platform.Ps3:
                        return new KeyValuePair<String, String>(ret, "SNC");
                    case Platform.Durango:
                        return new KeyValuePair<String, String>(ret, "v110");
                    case Platform.IOS:
                        return new KeyValuePair<String, String>(ret, "v110");

                    default:
                        if (target.Platform.MSPlatform())
                        {
                            String platformToolset = target.Exporter.PlatformToolset();
                            if (!String.IsNullOrEmpty(platformToolset))
                            {
                                return new KeyValuePair<String, String>(ret, platformToolset);
                            }
                        }

                        // Don't need to set anything (if we can't determine what is needed).
                        return new KeyValuePair<String, String>(ret, null);
                }
            }
            else
            {
                return new KeyValuePair<String, String>(ret, target.Settings.General.PlatformToolset);
            }
        }

        /// <summary>
        /// These pairs carry raw settings; CreatePropertyGroupForEachTarget skips blank values.
        /// </summary>
        private KeyValuePair<String, String> YetiToolchainPath(Target target)
        {
            String ret = "YetiToolchainPath";
            return new KeyValuePair<String, String>(ret, target.Settings.General.YetiToolchainPath);
        }

        private KeyValuePair<String, String> GGPToolchainPath(Target target)
        {
            String ret = "GGPToolchainPath";
            return new KeyValuePair<String, String>(ret, target.Settings.General.GGPToolchainPath);
        }

        private KeyValuePair<String, String> GGPHeaderPath(Target target)
        {
            String ret = "GGPHeaderPath";
            return new KeyValuePair<String, String>(ret, target.Settings.General.GGPHeaderPath);
        }

        private KeyValuePair<String, String> CharacterSet(Target target)
        {
            String ret = "CharacterSet";
            return new KeyValuePair<String, String>(ret, target.Settings.General.CharacterSet);
        }

        /// <summary>
        /// An empty string becomes null; null and non-empty values pass through.
        /// </summary>
        private KeyValuePair<String, String> WholeProgramOptimization(Target target)
        {
            String t = target.Settings.General.WholeProgramOptimization;

            if (t != null && t.Length == 0 )
            {
                t = null;
            }
            return new KeyValuePair<String, String>("WholeProgramOptimization", t);
        }

        /// <summary>
        /// Exceptions counts as off only when it equals "false" ignoring case. Example: Exceptions
        /// "Sync" with Rtti off gives WithExceptsNoRtti.
        /// </summary>
        private KeyValuePair<String, String> ExceptionsAndRtti(Target target)
        {
            String ret = "ExceptionsAndRtti";

            if (target.Settings.General.Exceptions.ToLower() != "false")
            {
                if (target.Settings.General.Rtti)
                {
                    return new KeyValuePair<String, String>(ret, "WithExceptsWithRtti");
                }
                else
                {
                    return new KeyValuePair<String, String>(ret, "WithExceptsNoRtti");
                }
            }
            else
            {
                if (target.Settings.General.Rtti)
                {
                    return new KeyValuePair<String, String>(ret, "NoExceptsWithRtti");
                }
                else
                {
                    return new KeyValuePair<String, String>(ret, "NoExceptsNoRtti");
                }
            }
        }

        /// <summary>
        /// Blank settings return an empty value, which CreatePropertyGroupForEachTarget skips.
        /// </summary>
        private KeyValuePair<String, String> UseOfAtl(Target target)
        {
            if (!String.IsNullOrWhiteSpace(target.Settings.General.UseOfAtl))
            {
                return new KeyValuePair<String, String>("UseOfAtl", target.Settings.General.UseOfAtl);
            }

            return new KeyValuePair<String, String>("UseOfAtl", String.Empty);
        }

        /// <summary>
        /// Both or neither set gives Neither; otherwise whichever one is set.
        /// </summary>
        private static void AppendFavourSizeOrSpeed(XmlDocument doc, XmlElement clCompile, Compiler compiler)
        {
            bool favourSize = compiler.FavourSize;
            bool favourSpeed = compiler.FavourSpeed;
            if (favourSize == favourSpeed)
            {
                AppendElementWithTextNode(doc, clCompile, "FavorSizeOrSpeed", "Neither");
            }
            else if (favourSize)
            {
                AppendElementWithTextNode(doc, clCompile, "FavorSizeOrSpeed", "Size");
            }
            else if (favourSpeed)
            {
                AppendElementWithTextNode(doc, clCompile, "FavorSizeOrSpeed", "Speed");
            }
        }        

        protected static void CreateComment(XmlDocument doc)
        {
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            String versionString = version.ToString();
            String generated = String.Format("{0} v{1}", Assembly.GetExecutingAssembly().GetName(), versionString);
        }

        /// <summary>
        /// Copies the list, appends the extra strings and joins with spaces, leaving the input list
        /// unchanged.
        /// </summary>
        private static String JoinSpace(List<String> list, params String[] strings) 
        {
            List<String> joined = new List<String>(list);
            joined.AddRange(strings);
            return Join(joined.ToArray(), " ");
        }
        /// <summary>
        /// Semicolon version: Join(["a","b"], "$(X)") gives "a;b;$(X)", and an empty list with one
        /// extra gives just the extra.
        /// </summary>
        protected static String Join(List<String> list, params String[] strings)
        {
            List<String> joined = new List<String>(list);
            joined.AddRange(strings);
            return Join(joined.ToArray(), ";");
        }

        private static String Join(String[] list, String seperator)
        {
            return String.Join(seperator, list);
        }

        /// <summary>
        /// Returns the "..\" tail of a path with a trailing backslash, or null when BackpathRegex
        /// does not match. Example: "src\..\lib" gives "..\lib\".
        /// </summary>
        protected static String BackPath(String path)
        {
            Match m = BackpathRegex.Match(path);
            if (!m.Success)
            {
                return null;
            }
            return m.Groups[1].Value.Trim() + @"\";
        }

        /// <summary>
        /// Escapes XML special characters, then maps the old VC macros to item metadata. Example:
        /// "copy $(InputDir)a.txt &gt; $(InputName).out" becomes "copy %(RootDir)%(Directory)a.txt
        /// &amp;gt; %(Filename).out"; saving turns &amp;gt; into &amp;amp;gt;, which Unescape turns
        /// back into &gt;.
        /// </summary>
        protected static String FixVcxProjMacros(String str)
        {
            str = SecurityElement.Escape(str);
            str = str.Replace("$(InputDir)", @"%(RootDir)%(Directory)");
            str = str.Replace("$(InputName)", @"%(Filename)");
            return str;
        }

        /// <summary>
        /// Example: "make_spurs_job_pb" expands to a call of that script under $(RS_TOOLSROOT) with
        /// the file's folder, IntDir, file name and quoted configuration name.
        /// </summary>
        protected static String CustomStepCommand(String command)
        {
            // The quotes are pre-escaped as "&quot;" so that Unescape later turns them back into
            // real quotes in the saved file.
            return String.Format(@"call $(RS_TOOLSROOT)\script\coding\custom_steps\{0} %(RootDir)%(Directory) $(IntDir) %(Filename)  &quot;$(ConfigurationName)&quot;", command);
        }

        /// <summary>
        /// Example: "job" gives "$(IntDir)%(Filename).job.obj".
        /// </summary>
        protected static String CustomStepOutput(string type)
        {
            return String.Format(@"$(IntDir)%(Filename).{0}.obj", type);
        }
        #endregion // Static Functions

        #region Overridable Utility Functions

        /// <summary>
        /// Overridable counterpart of IsExecutableProject(Project), applied to the current Project.
        /// </summary>
        protected virtual Boolean IsExecutableProject()
        {
            return Project.Targets.FirstOrDefault() != null && Project.Targets.FirstOrDefault().ProjectType.Standard == Independent.ProjectType.StandardValues.Exe;
        }

        #endregion // Overridable Utility Functions

        #region Misc Functions
        
        /// <summary>
        /// Copies each Bucket entry of a settings object as a child element, so settings without a
        /// dedicated method still reach the file.
        /// </summary>
        private static void AppendBuckets(XmlDocument doc, XmlElement element, SettingExtender settingExtender)
        {
            foreach (KeyValuePair<string, string> entry in settingExtender.Bucket)
            {
                AppendElementWithTextNode(doc, element, entry.Key, entry.Value);
            }
        }       

        /// <summary>
        /// Reads a psc file to decide whether class code is generated and adds .cpp and .h outputs
        /// if so. Returns false only when reading or parsing throws.
        /// </summary>
        protected bool ParsePscForClassGeneration(String pscFilename, String filenameNoExtension, List<String> outputs )
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                using (XmlTextReader _reader = new XmlTextReader(pscFilename))
                {
                    // Namespace processing is off and there is no XmlResolver, so external
                    // resources such as DTDs are not fetched while loading.
                    _reader.Namespaces = false;
                    _reader.XmlResolver = null;
                    xmlDoc.Load(_reader);
                }

                // Select the root node: <ParserSchema>
                XmlNode parserSchemaNode = xmlDoc.SelectSingleNode("//ParserSchema");
                // The first ParserSchema element anywhere in the document is used; its absence is
                // logged but still returns true.
                if (parserSchemaNode != null)
                {
                    XmlAttribute genAttr = parserSchemaNode.Attributes["generate"];
                    // A case-sensitive substring test: generate="class" or any value containing
                    // class adds the outputs.
                    if (genAttr != null && genAttr.InnerText.Contains("class"))
                    {
                        outputs.Add(filenameNoExtension + ".cpp");
                        outputs.Add(filenameNoExtension + ".h");
                    }
                }
                else
                {
                    Log.Error("Invalid PSC filename {0}", pscFilename);
                }
            }
            catch (Exception e)
            {
                // The exception is logged and outputs gains nothing from this file.
                Log.ToolException(e, "Error parsing {0}", pscFilename);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Path.Combine returns outputFilename unchanged when it is rooted.
        /// </summary>
        protected String GetFiltersFilenameFullPath(String outputFilename)
        {
            return Path.Combine(outputDirectory, outputFilename);
        }

        protected String GetPropertySheetFilenameFullPath(String outputFilename)
        {
            return Path.Combine(outputDirectory, outputFilename);
        }


        /// <summary>
        /// Post-processes the saved XML text and writes it to outputFilename through
        /// TemporaryStream, returning its FileWasUpdated result.
        /// </summary>
        private static bool Unescape(String outputFilename, Stream stream)
        {
            // doc.Save left the stream at its end, so it is rewound before reading.
            stream.Position = 0;
            bool updated = false;
            // Read as UTF-8 with byte order mark detection enabled.
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8, true))
            {
                String text = reader.ReadToEnd();
                reader.Close();

                // Plain "&quot;" is replaced first. This is safe because "&amp;quot;" does not
                // contain the substring "&quot;" (its '&' is followed by "amp;"), so it is left
                // for the next line.
                text = text.Replace(@"&quot;", @"""");
                text = text.Replace(@"&amp;quot;", @"""");
                // Only one level of double escaping is removed. A literal "&amp;" in the source
                // text stays escaped, so the output is still well-formed XML.
                text = text.Replace(@"&amp;amp;", @"&amp;");
                // &amp;#13; becomes the character reference &#13;, which an XML reader reads as a
                // carriage return.
                text = text.Replace(@"&amp;#13;", @"&#13;");
                text = text.Replace(@"&amp;gt;", @">");
                text = text.Replace(@"&gt;", @">");
                // The marker tokens _CARRIAGE_RETURN_ and _NEWLINE_ both become CRLF in the
                // written file.
                text = text.Replace(@"_CARRIAGE_RETURN_", "\r\n");
                text = text.Replace(@"_NEWLINE_", "\r\n");

                using (TemporaryStream tempstream = new TemporaryStream(outputFilename))
                {
                    tempstream.Write(text);
                    tempstream.Close();
                    updated = tempstream.FileWasUpdated();
                }
            }
            return updated;
        }
        
        #endregion
        #endregion // Vcxproj Exporter
    }
}
