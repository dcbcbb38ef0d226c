using ProjectGenerator.Independent;
using RSG.Base.Logging.Universal;
using System.Xml;

namespace ProjectGenerator.Exporters
{
    /// <summary>
    /// Exporter for VS2012 project files; it writes the VS2013 layout and overrides only the
    /// version-specific elements.
    /// </summary>
    public sealed class VS2012ProjectExporter : VS2013ProjectExporter, IProjectExporter
    {
        /// <summary>
        /// The VS version string for this exporter.
        /// </summary>
        public static new readonly string VS_VERSION;

        static VS2012ProjectExporter()
        {
            // Set once per type; VsVersion returns this value for every instance.
            VS_VERSION = "2012";
        }

        /// <summary>
        /// Gets the default platform toolset that will be used for project generation.
        /// </summary>
        public static new string DefaultPlatformToolset
        {
            get
            {
                // v110 is the VS2012 platform toolset used when a target does not name one.
                return "v110";
            }
        }

        public VS2012ProjectExporter(IUniversalLog log, string mangle, bool unity)
            : base(log, mangle, unity)
        {
        }

        /// <summary>
        /// The exporter.
        /// </summary>
        public override Exporter ExporterType
        {
            // Tells the caller this instance writes VS2012 project files rather than solution
            // files.
            get { return (Exporter.VS2012); }
        }

        /// <summary>
        /// The vs version.
        /// </summary>
        protected override string VsVersion
        {
            get { return VS_VERSION; }
        }

        /// <summary>
        /// VS2012 specific.
        /// </summary>
        protected override void CreateMinimalVisualStudioVersion(XmlDocument doc, XmlElement element, Target target)
        {
            if (IsExecutableProject())
            {
                // Written only for executables; library projects carry no minimum version.
                MSBuildExporter.AppendElementWithTextNode(doc, element, "MinimumVisualStudioVersion", "11.0");
            }
        }
    }
} // ProjectGenerator.Exporters namespace
