using System;
using ProjectGenerator.Independent;
using RSG.Base.Logging.Universal;
using System.IO;

namespace ProjectGenerator.Exporters
{
    /// <summary>
    /// Writes VS2015 solution files; only the header differs from the shared VsSlnExporter output.
    /// </summary>
    public sealed class VS2015SolutionExporter : VsSlnExporter, IProjectExporter
    {

        /// <summary>
        /// VS version.
        /// </summary>
        private static readonly string VS_VERSION;

        /// <summary>
        /// Constructor. Sets the VS version.
        /// </summary>
        static VS2015SolutionExporter()
        {
            // Fixed per type and returned by VsVersion for every instance.
            VS_VERSION = "2015";
        }

        public VS2015SolutionExporter(IUniversalLog log, string mangle, bool unity)
            : base(log, mangle, unity)
        {
        }

        /// <summary>
        /// Getter returning the exporter type.
        /// </summary>
        public override Exporter ExporterType
        {
            get { return (Exporter.VS2015_SLN); }
        }

        /// <summary>
        /// VS version getter.
        /// </summary>
        protected override string VsVersion
        {
            get { return VS_VERSION; }
        }

        /// <summary>
        /// Header writer for VS2015.
        /// </summary>
        protected override void WriteHeader(TextWriter tw)
        {
            tw.WriteLine("Microsoft Visual Studio Solution File, Format Version 12.00");
            // Major version 14 is written here, not the product year.
            tw.WriteLine("# Visual Studio 14");
            // VisualStudioVersion is a fixed build number; it does not depend on the installed
            // Visual Studio.
            tw.WriteLine("VisualStudioVersion = 14.0.23107.0");
            // The minimum version written here is lower than the 2015 release, so older
            // installations may also open the solution.
            tw.WriteLine("MinimumVisualStudioVersion = 10.0.40219.1");
        }
    }
} // ProjectGenerator.Exporters namespace
