/*
 * Writes Visual Studio 2017 solution files for the iOS export. It reports its exporter type and
 * version "2017" and replaces the solution header with four fixed lines. The rest of the solution
 * output is left to the base solution exporter.
 */
using System;
using System.IO;
using ProjectGenerator.Independent;
using RSG.Base.Logging.Universal;

namespace ProjectGenerator.Exporters
{
    public sealed class IOSVS2017SolutionExporter : IOSVSVsSlnExporter, IProjectExporter
    {
        private static readonly string VS_VERSION = "2017";

        public override Exporter ExporterType
        {
            get { return Exporter.IOS_VS2017_SLN; }
        }

        protected override string VsVersion
        {
            get { return (VS_VERSION); }
        }

        /// <summary>
        /// Writes the format line, the version comment, VisualStudioVersion and
        /// MinimumVisualStudioVersion, one per line and in that order.
        /// </summary>
        protected override void WriteHeader(TextWriter tw)
        {
            tw.WriteLine("Microsoft Visual Studio Solution File, Format Version 12.00");
            tw.WriteLine("# Visual Studio 15");
            tw.WriteLine("VisualStudioVersion = 15.0.27004.2006");
            tw.WriteLine("MinimumVisualStudioVersion = 10.0.40219.1");
        }

        public IOSVS2017SolutionExporter(IUniversalLog log, string mangle, bool unity)
            : base(log, mangle, unity)
        {
        }
    }
}
