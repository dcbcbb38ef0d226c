using ProjectGenerator.Independent;
using RSG.Base.Logging.Universal;
using System.Xml;

namespace ProjectGenerator.Exporters
{
    /// <summary>
    /// Exporter for VS2010 project files; it writes the VS2013 layout and overrides only the
    /// version-specific elements.
    /// </summary>
    public sealed class VS2010ProjectExporter : VS2013ProjectExporter, IProjectExporter
    {
        /// <summary>
        /// The VS version string for this exporter.
        /// </summary>
        public static new readonly string VS_VERSION;

        static VS2010ProjectExporter()
        {
            // Set once per type; VsVersion returns this value for every instance.
            VS_VERSION = "2010";
        }

        /// <summary>
        /// Gets the default platform toolset that will be used for project generation.
        /// </summary>
        public static new string DefaultPlatformToolset
        {
            get
            {
                // v100 is the VS2010 platform toolset used when a target does not name one.
                return "v100";
            }
        }

        public VS2010ProjectExporter(IUniversalLog log, string mangle, bool unity)
            : base(log, mangle, unity)
        {
        }

        /// <summary>
        /// The exporter.
        /// </summary>
        public override Exporter ExporterType
        {
            // Tells the caller this instance writes VS2010 project files rather than solution
            // files.
            get { return (Exporter.VS2010); }
        }

        /// <summary>
        /// The vs version.
        /// </summary>
        protected override string VsVersion
        {
            get { return VS_VERSION; }
        }

        /// <summary>
        /// VS2010 writes no VCTargetsPath.
        /// </summary>
        protected override XmlElement CreateVCTargetsPath(XmlDocument doc, XmlElement element)
        {
            return null;
        }

        /// <summary>
        /// VS2010 specific.
        /// </summary>
        protected override void CreateMinimalVisualStudioVersion(XmlDocument doc, XmlElement element, Target target)
        {
            if (IsExecutableProject())
            {
                // Written only for executables; library projects carry no minimum version.
                MSBuildExporter.AppendElementWithTextNode(doc, element, "MinimumVisualStudioVersion", "10.0");
            }
        }
    }
} // ProjectGenerator.Exporters namespace
