/*
 * Holds the Visual Studio 2019 iOS exporters. The project exporter overrides hooks of its base
 * class to write Project root attributes and property elements. Several of these elements are
 * added only for executable projects, which IsExecutableProject judges from the first target's
 * project type. The solution exporter reports its exporter kind and version and writes the header
 * lines of the .sln text.
 */
using RSG.Base.Logging.Universal;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace ProjectGenerator.Exporters
{
    public sealed class IOSVS2019ProjectExporter : IOSVSMSProjExporter, Independent.IProjectExporter
    {
        public static readonly String VS_VERSION = "2019";
        public static String DefaultPlatformToolset { get { return "v142"; } }
        
        // Constructor
        public IOSVS2019ProjectExporter(IUniversalLog log, string mangle, bool unity)
            : base(log, mangle, unity)
        {
        }

        public override Exporter ExporterType
        {
            get { return Exporter.IOS_VS2019; }
        }

        /// <summary>
        /// This root leaves out ToolsVersion and carries only DefaultTargets and the MSBuild
        /// namespace.
        /// </summary>
        protected override XmlElement CreateXmlRoot(XmlDocument doc)
        {
            // Xml root
            XmlElement root = doc.CreateElement("Project");
            doc.AppendChild(root);
            AppendAttributes(doc, root, new Dictionary<string, string>
								{
									{"DefaultTargets", "Build"},
									{
										"xmlns", "http://schemas.microsoft.com/developer/msbuild/2003"
									}
								});
            return root;
        }

        protected override String VsVersion
        {
            get { return VS_VERSION; }
        }

        protected override void CreateItemGroupManifests(XmlDocument doc, XmlElement root)
        {
            // No manifest files for iOS/XBoxOne...
            if (IsExecutableProject())
            {
            }
        }

        protected override void CreateRootNamespace(XmlDocument doc, XmlElement element)
        {
            if (IsExecutableProject())
            {
                // $(SolutionName) is written as literal text, so MSBuild expands it at build time
                // rather than here.
                AppendElementWithTextNode(doc, element, "RootNamespace", "$(SolutionName)");
            }
        }

        protected override void CreateDefaultLanguage(XmlDocument doc, XmlElement element)
        {
            AppendElementWithTextNode(doc, element, "DefaultLanguage", "en-US");
        }

        protected override void CreateKeyword(XmlDocument doc, XmlElement element, Independent.Target target)
        {
            // Falls back to "Win32Proj" when the target's Keyword is null or empty; any other
            // value is written as given.
            String keyword = String.IsNullOrEmpty(target.Settings.General.Keyword) ? "Win32Proj" : target.Settings.General.Keyword;
            AppendElementWithTextNode(doc, element, "Keyword", keyword);
        }

        protected override void CreateMinimalVisualStudioVersion(XmlDocument doc, XmlElement element, Independent.Target target)
        {
            if (IsExecutableProject())
            {
                // Library projects get no MinimumVisualStudioVersion element, because this element
                // is written only for executables.
                AppendElementWithTextNode(doc, element, "MinimumVisualStudioVersion", "15.0");
            }
        }

        protected override void CreateApplicationEnvironment(XmlDocument doc, XmlElement element, Independent.Target target)
        {
            // Uses the target's PreferredToolArchitecture when it is set, and "title" when it is
            // null or empty.
            String environment = String.IsNullOrEmpty(target.Settings.General.PreferredToolArchitecture) ? "title" : target.Settings.General.PreferredToolArchitecture;
            AppendElementWithTextNode(doc, element, "ApplicationEnvironment", environment);
        }

        protected override void CreateEmbedManifest(XmlDocument doc, XmlElement element)
        {
            if (IsExecutableProject())
            {
                AppendElementWithTextNode(doc, element, "EmbedManifest", "false");
            }
        }

        protected override void CreateGenerateManifest(XmlDocument doc, XmlElement element)
        {
            if (IsExecutableProject())
            {
                AppendElementWithTextNode(doc, element, "GenerateManifest", "false");
            }
        }

        protected override void CreateMetadataPath(XmlDocument doc, XmlElement element, Independent.Target target)
        {
            // The value is built by MSProjExporter.Join from the target's MetadataPath and the
            // literal $(LibraryWPath), and it is written whether or not the project is executable.
            AppendElementWithTextNode(doc, element, "LibraryWPath", MSProjExporter.Join(target.Settings.General.MetadataPath, "$(LibraryWPath)"));
        }

        protected override Boolean IsExecutableProject()
        {
            // Only the first target decides. With targets [Exe, Lib] this returns true, and with
            // no targets it returns false, so every executable-only element is skipped.
            return (Project.Targets.FirstOrDefault() != null && Project.Targets.FirstOrDefault().ProjectType.Standard == Independent.ProjectType.StandardValues.Exe);
        }
    }

    public sealed class IOSVS2019SolutionExporter : IOSVSVsSlnExporter, Independent.IProjectExporter
    {
        /// <summary>
        /// Unlike the project exporter's VS_VERSION, this one is private and is reached only
        /// through VsVersion.
        /// </summary>
        private static readonly String VS_VERSION = "2019";
        
        // Constructor
        public IOSVS2019SolutionExporter(IUniversalLog log, string mangle, bool unity)
            : base(log, mangle, unity)
        {
        }


        public override Exporter ExporterType
        {
            get { return Exporter.IOS_VS2019_SLN; }
        }

        protected override String VsVersion
        {
            get { return VS_VERSION; }
        }

        /// <summary>
        /// The header starts with an empty line, then the format 12.00 line and the Visual Studio
        /// 16 version lines.
        /// </summary>
        protected override void WriteHeader(System.IO.TextWriter tw)
        {
            tw.WriteLine("");
            tw.WriteLine("Microsoft Visual Studio Solution File, Format Version 12.00");
            tw.WriteLine("# Visual Studio Version 16");
            tw.WriteLine("VisualStudioVersion = 16.0.31911.196");
            tw.WriteLine("MinimumVisualStudioVersion = 10.0.40219.1");
        }

    }
}
