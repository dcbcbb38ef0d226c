/*
 * Builds the MSBuild project XML for the iOS Visual Studio 2017 export by overriding
 * element-writing hooks of the base project exporter. It writes a Project root with tools version
 * 15.0, plus single property elements whose text is either fixed or taken from the target's
 * general settings. Empty settings fall back to fixed defaults. Several hooks write their element
 * only when IsExecutableProject finds that the project's first target is an executable. Otherwise
 * those hooks add nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using ProjectGenerator.Independent;
using RSG.Base.Logging.Universal;

namespace ProjectGenerator.Exporters
{
    public sealed class IOSVS2017ProjectExporter : IOSVSMSProjExporter, IProjectExporter
    {
        /// <summary>
        /// Version string returned by VsVersion. It is public and static, so it can be read without
        /// an instance.
        /// </summary>
        public static readonly string VS_VERSION = "2017";

        public override Exporter ExporterType
        {
            get { return Exporter.IOS_VS2017; }
        }

        protected override XmlElement CreateXmlRoot(XmlDocument doc)
        {
            // The root is attached to the document before attributes are added. An XmlDocument
            // accepts only one document element, so this should run once per document.
            XmlElement root = doc.CreateElement("Project");
            doc.AppendChild(root);
            // The namespace is written as a plain "xmlns" attribute through the shared helper,
            // together with DefaultTargets and ToolsVersion 15.0.
            MSBuildExporter.AppendAttributes(doc, root,
                new Dictionary<string, string>()
                    {
                        { "DefaultTargets", "Build" }, { "ToolsVersion", "15.0" }, {
                            "xmlns", "http://schemas.microsoft.com/developer/msbuild/2003"
                        }
                    });
            return (root);
        }

        protected override string VsVersion
        {
            get { return (VS_VERSION); }
        }

        protected override void CreateItemGroupManifests(XmlDocument doc, XmlElement root)
        {
            if (IsExecutableProject())
            {
            }
        }

        protected override void CreateRootNamespace(XmlDocument doc, XmlElement element)
        {
            // RootNamespace is written only for executables. Its value is the "$(SolutionName)"
            // property reference rather than a literal name.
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
            // A null or empty Keyword becomes "Win32Proj". Any other value, such as "MyKeyword",
            // is written unchanged.
            string keyword = (String.IsNullOrEmpty(target.Settings.General.Keyword) ? "Win32Proj" : target.Settings.General.Keyword);
            MSBuildExporter.AppendElementWithTextNode(doc, element, "Keyword", keyword);
        }

        protected override void CreateMinimalVisualStudioVersion(XmlDocument doc, XmlElement element, Target target)
        {
            if (IsExecutableProject())
            {
                MSBuildExporter.AppendElementWithTextNode(doc, element, "MinimumVisualStudioVersion", "15.0");
            }
        }

        protected override void CreateApplicationEnvironment(XmlDocument doc, XmlElement element, Target target)
        {
            // A null or empty PreferredToolArchitecture setting yields the literal "title".
            // Otherwise the setting's value becomes the ApplicationEnvironment text.
            string applicationEnv = (String.IsNullOrEmpty(target.Settings.General.PreferredToolArchitecture)
                ? "title"
                : target.Settings.General.PreferredToolArchitecture);
            MSBuildExporter.AppendElementWithTextNode(doc, element, "ApplicationEnvironment", applicationEnv);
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
            // Combines the target's MetadataPath with the "$(LibraryWPath)" reference and writes
            // the result as the LibraryWPath element.
            MSBuildExporter.AppendElementWithTextNode(doc, element, "LibraryWPath",
                MSProjExporter.Join(target.Settings.General.MetadataPath, new string[] { "$(LibraryWPath)" }));
        }

        protected override bool IsExecutableProject()
        {
            // Only the first target is checked. With no targets the result is false, so every
            // executable-only element is skipped.
            return (Project.Targets.FirstOrDefault() != null
                && Project.Targets.FirstOrDefault().ProjectType.Standard == Independent.ProjectType.StandardValues.Exe);
        }

        public static string DefaultPlatformToolset
        {
            // Fixed platform toolset name for this exporter, exposed statically.
            get { return "v141"; }
        }

        public IOSVS2017ProjectExporter(IUniversalLog log, string mangle, bool unity)
            : base(log, mangle, unity)
        {
        }
    }
}
