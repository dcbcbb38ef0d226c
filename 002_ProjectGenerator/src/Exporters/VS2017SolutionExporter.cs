using System;
using ProjectGenerator.Independent;
using RSG.Base.Logging.Universal;
using System.IO;

namespace ProjectGenerator.Exporters
{
    /// <summary>
    /// Writes VS2017 solution files; only the header differs from the shared VsSlnExporter output.
    /// </summary>
    public sealed class VS2017SolutionExporter : VsSlnExporter, IProjectExporter
    {

        /// <summary>
        /// VS version.
        /// </summary>
        private static readonly string VS_VERSION;

        /// <summary>
        /// Constructor. Sets the VS version.
        /// </summary>
        static VS2017SolutionExporter()
        {
            // Fixed per type and returned by VsVersion for every instance.
            VS_VERSION = "2017";
        }

        public VS2017SolutionExporter(IUniversalLog log, string mangle, bool unity)
            : base(log, mangle, unity)
        {
        }

        /// <summary>
        /// Getter returning the exporter type.
        /// </summary>
        public override Exporter ExporterType
        {
            get { return (Exporter.VS2017_SLN); }
        }

        /// <summary>
        /// VS version getter.
        /// </summary>
        protected override string VsVersion
        {
            get { return VS_VERSION; }
        }

        /// <summary>
        /// Header writer for VS2017.
        /// </summary>
        protected override void WriteHeader(TextWriter tw)
        {
            tw.WriteLine("Microsoft Visual Studio Solution File, Format Version 12.00");
            // Major version 15 is written here, not the product year.
            tw.WriteLine("# Visual Studio 15");
            // VisualStudioVersion is a fixed build number; it does not depend on the installed
            // Visual Studio.
            tw.WriteLine("VisualStudioVersion = 15.0.27004.2006");
            // The same minimum as the VS2015 header, so older installations may also open the
            // solution.
            tw.WriteLine("MinimumVisualStudioVersion = 10.0.40219.1");
        }
    }
} // ProjectGenerator.Exporters namespace
