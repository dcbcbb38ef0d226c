/*
 * Supplies the Visual Studio 2017 details of a generated MSBuild C++ project by overriding hooks
 * of MSProjExporter: the root attributes of the project and filters files, elements with fixed
 * fallbacks such as Keyword, PreferredToolArchitecture and ApplicationEnvironment, and elements
 * written only for executables. Per-target values come from target.Settings.General. A null or
 * empty setting either falls back to a fixed default or, for VCToolsVersion, leaves the element
 * out. IsExecutableProject judges the whole project by its first target, so RootNamespace,
 * MinimumVisualStudioVersion, EmbedManifest and GenerateManifest appear only when that target is
 * an Exe. Each hook only appends to the element it is given.
 */
using System;
using System.Collections.Generic;
using ProjectGenerator.Independent;
using RSG.Base.Logging.Universal;
using System.Xml;
using System.Linq;

namespace ProjectGenerator.Exporters
{
    public sealed class VS2017ProjectExporter : MSProjExporter, IProjectExporter
    {
        /// <summary>
        /// The VS version string for this exporter.
        /// </summary>
        public static readonly string VS_VERSION;

        /// <summary>
        /// Runs once before the type is first used, so VS_VERSION is already set when VsVersion
        /// reads it.
        /// </summary>
        static VS2017ProjectExporter()
        {
            VS_VERSION = "2017";
        }

        /// <summary>
        /// Gets the default platform toolset that will be used for project generation.
        /// </summary>
        public static string DefaultPlatformToolset
        {
            get
            {
                // Static, so callers can read the toolset without building an exporter.
                return "v141";
            }
        }

        public VS2017ProjectExporter(IUniversalLog log, string mangle, bool unity)
            : base(log, mangle, unity)
        {
        }

        /// <summary>
        /// The exporter.
        /// </summary>
        public override Exporter ExporterType
        {
            get { return (Exporter.VS2017); }
        }

        /// <summary>
        /// VS2013 and onwards allows specification of the schema version, whereas VS2012 and lower use particulair ones.
        /// </summary>
        protected override XmlElement CreateXmlRoot(XmlDocument doc)
        {
            // XmlDocument allows a single document element, so this must run on a document with no
            // root yet; a second call on the same doc throws.
            XmlElement root = doc.CreateElement("Project");
            doc.AppendChild(root);

            Dictionary<string, string> p = new Dictionary<string, string>();
            p.Add("DefaultTargets", "Build");
            // The project file gets ToolsVersion 15.0 and DefaultTargets, while the filters root
            // below uses 4.0 and has no DefaultTargets.
            p.Add("ToolsVersion", "15.0");
            p.Add("xmlns", "http://schemas.microsoft.com/developer/msbuild/2003");
            AppendAttributes(doc, root, p);
            return (root);
        }

        /// <summary>
        /// Creates the xml root node of the filters file.
        /// </summary>
        protected override XmlElement CreateFiltersXmlRoot(XmlDocument doc)
        {
            XmlElement root = doc.CreateElement("Project");
            doc.AppendChild(root);

            Dictionary<string, string> p = new Dictionary<string, string>();
            p.Add("ToolsVersion", "4.0");
            p.Add("xmlns", "http://schemas.microsoft.com/developer/msbuild/2003");
            AppendAttributes(doc, root, p);
            return (root);
        }

        /// <summary>
        /// The vs version.
        /// </summary>
        protected override string VsVersion
        {
            get { return VS_VERSION; }
        }

        /// <summary>
        /// No manifest item group is written; the default windows manifest is not used.
        /// </summary>
        protected override void CreateItemGroupManifests(XmlDocument doc, XmlElement root)
        {
            // The result is discarded and nothing is appended to root, so no manifest item group
            // is written whatever the project type.
            IsExecutableProject();
        }

        /// <summary>
        /// VS2017 specific.
        /// </summary>
        protected override void CreateRootNamespace(XmlDocument doc, XmlElement element)
        {
            // RootNamespace is written only for executables, as the MSBuild $(SolutionName)
            // reference, which is expanded at build time rather than written as a literal name.
            if (IsExecutableProject())
            {
                MSBuildExporter.AppendElementWithTextNode(doc, element, "RootNamespace", "$(SolutionName)");
            }
        }

        /// <summary>
        /// VS2017 needs to include language.
        /// </summary>
        protected override void CreateDefaultLanguage(XmlDocument doc, XmlElement element)
        {
            MSBuildExporter.AppendElementWithTextNode(doc, element, "DefaultLanguage", "en-US");
        }

        /// <summary>
        /// VS2017 needs custom keyword.
        /// </summary>
        protected override void CreateKeyword(XmlDocument doc, XmlElement element, Target target)
        {
            // A null or empty Keyword falls back to Win32Proj; for example, an unset setting
            // yields <Keyword>Win32Proj</Keyword>.
            string keyword = String.IsNullOrEmpty(target.Settings.General.Keyword) ? "Win32Proj" : target.Settings.General.Keyword;
            MSBuildExporter.AppendElementWithTextNode(doc, element, "Keyword", keyword);
        }

        /// <summary>
        /// VS2017 specific.
        /// </summary>
        protected override void CreatePreferredToolArchitecture(XmlDocument doc, XmlElement element, Target target)
        {
            // With the x64 fallback this element is written for every target.
            string preferredToolArchitecture = String.IsNullOrEmpty(target.Settings.General.PreferredToolArchitecture) ? "x64" : target.Settings.General.PreferredToolArchitecture;
            MSBuildExporter.AppendElementWithTextNode(doc, element, "PreferredToolArchitecture", preferredToolArchitecture);
        }

        /// <summary>
        /// VS2017 specific.
        /// </summary>
        protected override void CreateVCToolsVersion(XmlDocument doc, XmlElement element, Target target)
        {
            // Unlike its neighbours this has no default: when VCToolsVersion is null or empty the
            // element is left out entirely.
            if (!String.IsNullOrEmpty(target.Settings.General.VCToolsVersion))
            { 
                MSBuildExporter.AppendElementWithTextNode(doc, element, "VCToolsVersion", target.Settings.General.VCToolsVersion);
            }
        }

        /// <summary>
        /// VS2017 specific.
        /// </summary>
        protected override void CreateMinimalVisualStudioVersion(XmlDocument doc, XmlElement element, Target target)
        {
            if (IsExecutableProject())
            {
                MSBuildExporter.AppendElementWithTextNode(doc, element, "MinimumVisualStudioVersion", "15.0");
            }
        }

        /// <summary>
        /// VS2017 specific.
        /// </summary>
        protected override void CreateApplicationEnvironment(XmlDocument doc, XmlElement element, Target target)
        {
            string applicationEnvironment = String.IsNullOrEmpty(target.Settings.General.ApplicationEnvironment) ? "title" : target.Settings.General.ApplicationEnvironment;
            MSBuildExporter.AppendElementWithTextNode(doc, element, "ApplicationEnvironment", applicationEnvironment);
        }

        /// <summary>
        /// VS2017 specific.
        /// </summary>
        protected override void CreateEmbedManifest(XmlDocument doc, XmlElement element)
        {
            // Only executables get EmbedManifest and GenerateManifest set to false; other project
            // types get neither element.
            if (IsExecutableProject())
            {
                MSBuildExporter.AppendElementWithTextNode(doc, element, "EmbedManifest", "false");
            }
        }

        /// <summary>
        /// VS2017 specific.
        /// </summary>
        protected override void CreateGenerateManifest(XmlDocument doc, XmlElement element)
        {
            if (IsExecutableProject())
            {
                MSBuildExporter.AppendElementWithTextNode(doc, element, "GenerateManifest", "false");
            }
        }

        /// <summary>
        /// VS2017 specific.
        /// </summary>
        protected override void CreateMetadataPath(XmlDocument doc, XmlElement element, Target target)
        {
            // The metadata path is passed to Join along with a $(LibraryWPath) reference, which
            // MSBuild expands to the property's value from before this element.
            MSBuildExporter.AppendElementWithTextNode(doc, element, "LibraryWPath", Join(target.Settings.General.MetadataPath, "$(LibraryWPath)"));
        }

        protected override bool IsExecutableProject()
        {
            // Only the first target is checked: no targets gives false, and if the first target is
            // not an Exe the project counts as non-executable even when later targets are.
            return (Project.Targets.FirstOrDefault() != null && Project.Targets.FirstOrDefault().ProjectType.Standard == Independent.ProjectType.StandardValues.Exe);
        }
    }
} // ProjectGenerator.Exporters namespace
