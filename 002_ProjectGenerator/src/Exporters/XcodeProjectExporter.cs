using ProjectGenerator.Independent;
using RSG.Base.Logging.Universal;

namespace ProjectGenerator.Exporters
{
    /// <summary>
    /// Exporter for Xcode projects; AppleProjExporter does the work for the platform it is made
    /// for, IOS or OSX.
    /// </summary>
    public sealed class XcodeProjectExporter : AppleProjExporter, IProjectExporter
    {
        public XcodeProjectExporter(IUniversalLog log, string mangle, bool unity, Platform _platform)
            : base(log, mangle, unity, _platform)
        {
        }

        /// <summary>
        /// XCODE_IOS or XCODE_OSX, after the platform the exporter was made for.
        /// </summary>
        public override Exporter ExporterType
        {
            get { return (TargetPlatform == Platform.OSX ? Exporter.XCODE_OSX : Exporter.XCODE_IOS); }
        }
    }
}
