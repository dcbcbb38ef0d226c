using System;
using ProjectGenerator.Independent;
using RSG.Base.Logging.Universal;
using System.Linq;
using System.Xml;
using RSG.SourceControl.Perforce;

namespace ProjectGenerator.Exporters
{
    /// <summary>
    /// Exporter for VS2013 project files; it overrides only the version-specific elements and
    /// leaves the rest of the layout to MSProjExporter.
    /// </summary>
    public class VS2013ProjectExporter : MSProjExporter, IProjectExporter
    {
        /// <summary>
        /// The VS version string for this exporter.
        /// </summary>
        public static readonly string VS_VERSION;

        static VS2013ProjectExporter()
        {
            // Set once per type; VsVersion returns this value for every instance.
            VS_VERSION = "2013";
        }

        /// <summary>
        /// Gets the default platform toolset that will be used for project generation.
        /// </summary>
        public static string DefaultPlatformToolset
        {
            get
            {
                // The XP-compatible toolset is the default, so generated projects can still target
                // Windows XP.
                return "v120_xp";
            }
        }

        public VS2013ProjectExporter(IUniversalLog log, string mangle, bool unity)
            : base(log, mangle, unity)
        {
        }

        /// <summary>
        /// The exporter.
        /// </summary>
        public override Exporter ExporterType
        {
            // Tells the caller this instance writes VS2013 project files rather than solution
            // files.
            get { return (Exporter.VS2013); }
        }

        /// <summary>
        /// Gets or sets the directory build props support flag.
        /// </summary>
        protected override bool SupportsDirectoryBuildProps { get; set; }

        /// <summary>
        /// The vs version.
        /// </summary>
        protected override string VsVersion
        {
            get { return VS_VERSION; }
        }

        /// <summary>
        /// The VS2013 version of this function just uses the appended element.
        /// </summary>
        protected override XmlElement CreateVCTargetsPath(XmlDocument doc, XmlElement element)
        {
            // The text is an MSBuild property reference, so it is expanded when MSBuild loads the
            // project, not here.
            XmlElement child = MSBuildExporter.AppendElementWithTextNode(doc, element, "VCTargetsPath", @"$(VCTargetsPath11)");
            // The element applies only when VCTargetsPath11 is set and neither VSVersion nor
            // VisualStudioVersion is set, so a build started by a newer Visual Studio keeps its
            // own targets path.
            MSBuildExporter.AppendAttribute(doc, child, "Condition", "'$(VCTargetsPath11)' != '' and '$(VSVersion)' == '' and $(VisualStudioVersion) == ''");
            return child;
        }

        /// <summary>
        /// No manifest item group is written; the default windows manifest is not used.
        /// </summary>
        protected override void CreateItemGroupManifests(XmlDocument doc, XmlElement root)
        {
            // The result is discarded, so no manifest element is written for executables or
            // libraries.
            IsExecutableProject();
        }

        /// <summary>
        /// VS2013 specific.
        /// </summary>
        protected override void CreateRootNamespace(XmlDocument doc, XmlElement element)
        {
            // Only executables get a RootNamespace; library projects leave the element out.
            if (IsExecutableProject())
            {
                MSBuildExporter.AppendElementWithTextNode(doc, element, "RootNamespace", "$(SolutionName)");
            }
        }

        /// <summary>
        /// VS2013 needs to include language.
        /// </summary>
        protected override void CreateDefaultLanguage(XmlDocument doc, XmlElement element)
        {
            MSBuildExporter.AppendElementWithTextNode(doc, element, "DefaultLanguage", "en-US");
        }

        /// <summary>
        /// VS2013 needs custom keyword.
        /// </summary>
        protected override void CreateKeyword(XmlDocument doc, XmlElement element, Target target)
        {
            // An empty or null keyword falls back to Win32Proj, so the element is always written.
            string keyword = String.IsNullOrEmpty(target.Settings.General.Keyword) ? "Win32Proj" : target.Settings.General.Keyword;
            MSBuildExporter.AppendElementWithTextNode(doc, element, "Keyword", keyword);
        }

        /// <summary>
        /// VS2013 specific.
        /// </summary>
        protected override void CreateMinimalVisualStudioVersion(XmlDocument doc, XmlElement element, Target target)
        {
            if (IsExecutableProject())
            {
                // Written only for executables; library projects carry no minimum version.
                MSBuildExporter.AppendElementWithTextNode(doc, element, "MinimumVisualStudioVersion", "12.0");
            }
        }

        /// <summary>
        /// VS2013 specific.
        /// </summary>
        protected override void CreateApplicationEnvironment(XmlDocument doc, XmlElement element, Target target)
        {
            // An empty or null setting falls back to "title", so the element is always written.
            string applicationEnvironment = String.IsNullOrEmpty(target.Settings.General.ApplicationEnvironment) ? "title" : target.Settings.General.ApplicationEnvironment;
            MSBuildExporter.AppendElementWithTextNode(doc, element, "ApplicationEnvironment", applicationEnvironment);
        }

        /// <summary>
        /// VS2013 specific.
        /// </summary>
        protected override void CreateEmbedManifest(XmlDocument doc, XmlElement element)
        {
            if (IsExecutableProject())
            {
                // Executables get EmbedManifest false, matching the choice to write no manifest
                // item group.
                MSBuildExporter.AppendElementWithTextNode(doc, element, "EmbedManifest", "false");
            }
        }

        /// <summary>
        /// VS2013 specific.
        /// </summary>
        protected override void CreateGenerateManifest(XmlDocument doc, XmlElement element)
        {
            if (IsExecutableProject())
            {
                // Executables get GenerateManifest false, so the linker produces no manifest
                // either.
                MSBuildExporter.AppendElementWithTextNode(doc, element, "GenerateManifest", "false");
            }
        }

        /// <summary>
        /// VS2013 specific.
        /// </summary>
        protected override void CreateMetadataPath(XmlDocument doc, XmlElement element, Target target)
        {
            // The target's metadata path is joined with the inherited $(LibraryWPath), so earlier
            // entries are extended rather than replaced.
            MSBuildExporter.AppendElementWithTextNode(doc, element, "LibraryWPath", Join(target.Settings.General.MetadataPath, "$(LibraryWPath)"));
        }

        protected override bool IsExecutableProject()
        {
            // Only the first target decides; a project with no targets counts as not executable,
            // and any later target is ignored.
            return (Project.Targets.FirstOrDefault() != null && Project.Targets.FirstOrDefault().ProjectType.Standard == Independent.ProjectType.StandardValues.Exe);
        }
    }
} // ProjectGenerator.Exporters namespace
