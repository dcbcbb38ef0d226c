/*
 * Fills in the Visual Studio 2015 details of iOS project files for the shared IOSVSMSProjExporter.
 * Unlike the 2012 exporter, it writes its own Project root with ToolsVersion 14.0, states 14.0 as
 * the minimum Visual Studio version, and does not override VCTargetsPath or per-file LTCG. As in
 * 2012, the executable-only elements depend on the first target being an Exe.
 */
using ProjectGenerator.Independent;
using RSG.Base.Logging.Universal;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace ProjectGenerator.Exporters
{
    public sealed class IOSVS2015ProjectExporter : IOSVSMSProjExporter, IProjectExporter
    {
        public static readonly string VS_VERSION = "2015";

        public static string DefaultPlatformToolset
        {
            get
            {
                return "v140";
            }
        }

        public IOSVS2015ProjectExporter(IUniversalLog log, String mangle, bool unity)
            : base(log, mangle, unity)
        {
        }

        public override Exporter ExporterType
        {
            get
            {
                return Exporter.IOS_VS2015;
            }
        }

        protected override XmlElement CreateXmlRoot(XmlDocument doc)
        {
            // The root is appended to the document here, so callers receive it already attached.
            // ToolsVersion 14.0 selects the MSBuild 14 toolset, and the xmlns is the standard
            // MSBuild project namespace.
            XmlElement root = doc.CreateElement("Project");
            doc.AppendChild(root);
            MSBuildExporter.AppendAttributes(doc, root, new Dictionary<string, string>
                    {
                        { "DefaultTargets", "Build" },
                        { "ToolsVersion", "14.0" },
                        { "xmlns", "http://schemas.microsoft.com/developer/msbuild/2003" }
                    });
            return root;
        }

        protected override string VsVersion
        {
            get
            {
                return VS_VERSION;
            }
        }

        protected override void CreateItemGroupManifests(XmlDocument doc, XmlElement root)
        {
            IsExecutableProject();
        }

        protected override void CreateRootNamespace(XmlDocument doc, XmlElement element)
        {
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
                // Written only for Exe projects, so library projects carry no minimum version.
                MSBuildExporter.AppendElementWithTextNode(doc, element, "MinimumVisualStudioVersion", "14.0");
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
            // The target's MetadataPath is joined with the inherited $(LibraryWPath) instead of
            // replacing it.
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
