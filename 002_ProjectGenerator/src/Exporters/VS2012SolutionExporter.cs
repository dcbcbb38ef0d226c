using System;
using ProjectGenerator.Independent;
using RSG.Base.Logging.Universal;
using System.IO;

namespace ProjectGenerator.Exporters
{
    /// <summary>
    /// Writes VS2012 solution files; only the header differs from the shared VsSlnExporter output.
    /// </summary>
    public sealed class VS2012SolutionExporter : VsSlnExporter, IProjectExporter
    {

        /// <summary>
        /// VS version.
        /// </summary>
        private static readonly string VS_VERSION;

        /// <summary>
        /// Constructor. Sets the VS version.
        /// </summary>
        static VS2012SolutionExporter()
        {
            // Fixed per type and returned by VsVersion for every instance.
            VS_VERSION = "2012";
        }

        public VS2012SolutionExporter(IUniversalLog log, string mangle, bool unity)
            : base(log, mangle, unity)
        {
        }

        /// <summary>
        /// Getter returning the exporter type.
        /// </summary>
        public override Exporter ExporterType
        {
            get { return (Exporter.VS2012_SLN); }
        }

        /// <summary>
        /// VS version getter.
        /// </summary>
        protected override string VsVersion
        {
            get { return VS_VERSION; }
        }

        /// <summary>
        /// Header writer for VS2012.
        /// </summary>
        protected override void WriteHeader(TextWriter tw)
        {
            // Solution format 12.00 is shared by VS2012 and later; the comment line names the release.
            tw.WriteLine("Microsoft Visual Studio Solution File, Format Version 12.00");
            tw.WriteLine("# Visual Studio 2012");
        }
    }
} // ProjectGenerator.Exporters namespace
