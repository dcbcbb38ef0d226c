/*
 * Fills in the Visual Studio 2012 details of iOS project files for the shared IOSVSMSProjExporter,
 * which calls these overrides while it builds the XML. Most element writers add their element only
 * when IsExecutableProject finds that the first target is an Exe. As a result, library projects
 * omit RootNamespace, MinimumVisualStudioVersion and the manifest settings.
 */
using ProjectGenerator.Independent;
using RSG.Base.Logging.Universal;
using System;
using System.Linq;
using System.Xml;

namespace ProjectGenerator.Exporters
{
    // VS 2012 implementation of IOS specific project exporter.
    public sealed class IOSVS2012ProjectExporter : IOSVSMSProjExporter, IProjectExporter
    {
        public static readonly string VS_VERSION = "2012";

        public static string DefaultPlatformToolset
        {
            get
            {
                return "v110_xp";
            }
        }

        public IOSVS2012ProjectExporter(IUniversalLog log, String mangle, bool unity)
            : base(log, mangle, unity)
        {
        }

        public override Exporter ExporterType
        {
            get
            {
                return Exporter.IOS_VS2012;
            }
        }

        protected override string VsVersion
        {
            get
            {
                return VS_VERSION;
            }
        }

        // Create the XML node in the project file for VCTargetsPath
        protected override XmlElement CreateVCTargetsPath(XmlDocument doc, XmlElement element)
        {
            // The element takes $(VCTargetsPath11). The Condition below sets it only when that
            // property is non-empty and both VSVersion and VisualStudioVersion are empty.
            XmlElement vcTargetsPath = MSBuildExporter.AppendElementWithTextNode(doc, element, "VCTargetsPath", "$(VCTargetsPath11)");
            MSBuildExporter.AppendAttribute(doc, vcTargetsPath, "Condition", "'$(VCTargetsPath11)' != '' and '$(VSVersion)' == '' and $(VisualStudioVersion) == ''");
            return vcTargetsPath;
        }

        // Create the XML node in the project file for Whole Program Optimization
        protected override void SetFileLtcg(XmlDocument doc, ProjectFile file, XmlElement clCompileElement)
        {
            // Only unsuitable files get an explicit false; suitable ones carry no element and keep
            // the project-level setting. A unity file is unsuitable as soon as any of its member
            // files is.
            if (!file.SuitableForLtcg)
            {
                MSBuildExporter.AppendElementWithTextNode(doc, clCompileElement, "WholeProgramOptimization", "false");
            }
        }

        protected override void CreateItemGroupManifests(XmlDocument doc, XmlElement root)
        {
            IsExecutableProject();
        }

        protected override void CreateRootNamespace(XmlDocument doc, XmlElement element)
        {
            // RootNamespace follows the solution name through $(SolutionName) and, like the other
            // executable-only elements here, is omitted for libraries.
            if (IsExecutableProject())
            {
                MSBuildExporter.AppendElementWithTextNode(doc, element, "RootNamespace", "$(SolutionName)");
            }
        }

        protected override void CreateDefaultLanguage(XmlDocument doc, XmlElement element)
        {
            MSBuildExporter.AppendElementWithTextNode(doc, element, "DefaultLanguage", "en-US");
        }

        protected override void CreateKeyword(XmlDocument doc, XmlElement element, Target target)
        {
            // An empty or null Keyword falls back to "Win32Proj".
            string keyword = String.IsNullOrEmpty(target.Settings.General.Keyword) ? "Win32Proj" : target.Settings.General.Keyword;
            MSBuildExporter.AppendElementWithTextNode(doc, element, "Keyword", keyword);
        }


        protected override void CreateMinimalVisualStudioVersion(XmlDocument doc, XmlElement element, Target target)
        {
            if (IsExecutableProject())
            {
                MSBuildExporter.AppendElementWithTextNode(doc, element, "MinimumVisualStudioVersion", "11.0");
            }
        }

        protected override void CreateApplicationEnvironment(XmlDocument doc, XmlElement element, Target target)
        {
            // The target's PreferredToolArchitecture becomes the ApplicationEnvironment value,
            // with "title" used when it is empty.
            String prefferedToolArchitecture = String.IsNullOrEmpty(target.Settings.General.PreferredToolArchitecture) ? "title" : target.Settings.General.PreferredToolArchitecture;
            MSBuildExporter.AppendElementWithTextNode(doc, element, "ApplicationEnvironment", prefferedToolArchitecture);
        }

        protected override void CreateEmbedManifest(XmlDocument doc, XmlElement element)
        {
            if (IsExecutableProject())
            {
                MSBuildExporter.AppendElementWithTextNode(doc, element, "EmbedManifest", "false");
            }
        }

        protected override void CreateGenerateManifest(XmlDocument doc, XmlElement element)
        {
            if (IsExecutableProject())
            {
                MSBuildExporter.AppendElementWithTextNode(doc, element, "GenerateManifest", "false");
            }
        }

        protected override void CreateMetadataPath(XmlDocument doc, XmlElement element, Target target)
        {
            // The target's MetadataPath is joined with the inherited $(LibraryWPath), so the
            // existing value is kept alongside it rather than replaced.
            MSBuildExporter.AppendElementWithTextNode(doc, element, "LibraryWPath", MSProjExporter.Join(target.Settings.General.MetadataPath, "$(LibraryWPath)"));
        }

        //Determines whether this project is an executable
        protected override bool IsExecutableProject()
        {
            // Only the first target counts; a project with no targets is treated as not
            // executable.
            return Project.Targets.FirstOrDefault() != null && Project.Targets.FirstOrDefault().ProjectType.Standard == Independent.ProjectType.StandardValues.Exe;
        }
    }
}
