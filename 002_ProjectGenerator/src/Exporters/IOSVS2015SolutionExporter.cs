/*
 * Supplies the Visual Studio 2015 version string and solution file header to the shared
 * IOSVSVsSlnExporter.
 */
using ProjectGenerator.Independent;
using RSG.Base.Logging.Universal;
using System;
using System.IO;

namespace ProjectGenerator.Exporters
{
    public sealed class IOSVS2015SolutionExporter : IOSVSVsSlnExporter, IProjectExporter
    {
        private static readonly string VS_VERSION = "2015";

        public IOSVS2015SolutionExporter(IUniversalLog log, String mangle, bool unity)
            : base(log, mangle, unity)
        {
        }

        public override Exporter ExporterType
        {
            get
            {
                return Exporter.IOS_VS2015_SLN;
            }
        }

        protected override string VsVersion
        {
            get
            {
                return VS_VERSION;
            }
        }

        protected override void WriteHeader(TextWriter tw)
        {
            // Keeps the same Format Version 12.00 as 2012 but adds the VisualStudioVersion and
            // MinimumVisualStudioVersion lines, which name the 14.0 build that wrote the file and
            // the oldest version expected to open it.
            tw.WriteLine("Microsoft Visual Studio Solution File, Format Version 12.00");
            tw.WriteLine("# Visual Studio 14");
            tw.WriteLine("VisualStudioVersion = 14.0.23107.0");
            tw.WriteLine("MinimumVisualStudioVersion = 10.0.40219.1");
        }
    }
}
