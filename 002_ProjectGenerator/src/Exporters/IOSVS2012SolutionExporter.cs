/*
 * Supplies the Visual Studio 2012 version string and solution file header to the shared
 * IOSVSVsSlnExporter.
 */
using ProjectGenerator.Independent;
using RSG.Base.Logging.Universal;
using System;
using System.IO;

namespace ProjectGenerator.Exporters
{
    // Visual Studio 2012 Solution Exporter
    public sealed class IOSVS2012SolutionExporter : IOSVSVsSlnExporter, IProjectExporter
    {
        private static readonly string VS_VERSION = "2012";

        public IOSVS2012SolutionExporter(IUniversalLog log, String mangle, bool unity)
            : base(log, mangle, unity)
        {
        }

        public override Exporter ExporterType
        {
            get
            {
                return Exporter.IOS_VS2012_SLN;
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
            // Format Version 12.00 with the "# Visual Studio 11" line marks a Visual Studio 2012
            // solution, whose internal version is 11. Unlike the 2015 header, no
            // VisualStudioVersion lines follow.
            tw.WriteLine("Microsoft Visual Studio Solution File, Format Version 12.00");
            tw.WriteLine("# Visual Studio 11");
        }
    }
}
