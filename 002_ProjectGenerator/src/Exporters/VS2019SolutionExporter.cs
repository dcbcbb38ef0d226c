using System;
using ProjectGenerator.Independent;
using RSG.Base.Logging.Universal;
using System.IO;

namespace ProjectGenerator.Exporters
{
    /// <summary>
    /// Writes VS2019 solution files; only the header differs from the shared VsSlnExporter output.
    /// </summary>
    public sealed class VS2019SolutionExporter : VsSlnExporter, IProjectExporter
    {

        /// <summary>
        /// VS version.
        /// </summary>
        private static readonly string VS_VERSION;

        /// <summary>
        /// Constructor. Sets the VS version.
        /// </summary>
        static VS2019SolutionExporter()
        {
            // Fixed per type and returned by VsVersion for every instance.
            VS_VERSION = "2019";
        }

        public VS2019SolutionExporter(IUniversalLog log, string mangle, bool unity)
            : base(log, mangle, unity)
        {
        }

        /// <summary>
        /// Getter returning the exporter type.
        /// </summary>
        public override Exporter ExporterType
        {
            get { return (Exporter.VS2019_SLN); }
        }

        /// <summary>
        /// VS version getter.
        /// </summary>
        protected override string VsVersion
        {
            get { return VS_VERSION; }
        }

        /// <summary>
        /// Header writer for VS2019.
        /// </summary>
        protected override void WriteHeader(TextWriter tw)
        {
            tw.WriteLine("Microsoft Visual Studio Solution File, Format Version 12.00");
            // The line reads "Version 16", unlike the bare number in the 2015 and 2017 headers.
            tw.WriteLine("# Visual Studio Version 16");
            // VisualStudioVersion is a fixed build number; it does not depend on the installed
            // Visual Studio.
            tw.WriteLine("VisualStudioVersion = 16.0.28729.10");
            // The minimum is 16, the same major version as this header, unlike the lower minimum
            // in the 2015 and 2017 headers.
            tw.WriteLine("MinimumVisualStudioVersion = 16");
        }
    }
} // ProjectGenerator.Exporters namespace
