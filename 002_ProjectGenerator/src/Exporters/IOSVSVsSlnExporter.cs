using System;
using System.IO;
using ProjectGenerator.Independent;
using RSG.Base.Logging.Universal;

namespace ProjectGenerator.Exporters
{
    /// <summary>
    /// Base of the iOS Visual Studio solution writers: the VsSlnExporter solution, written where
    /// IOSVSSolutionExporter expects it, IOS_VS\&lt;solution&gt;\IOS_VS_&lt;solution&gt;_&lt;version&gt;.sln.
    /// </summary>
    public abstract class IOSVSVsSlnExporter : VsSlnExporter
    {
        private static readonly string IOSVS_PLATFORM_DIRECTORY = "IOS_VS";
        private static readonly string IOSVS_SLN_NAME_PREFIX = "IOS_VS";
        private static readonly string IOSVS_VSSLN_EXTENSION = ".sln";

        protected IOSVSVsSlnExporter(IUniversalLog log, String mangle, bool unity)
            : base(log, mangle, unity)
        {
        }

        /// <summary>
        /// The same path as IOSVSSolutionExporter's, with UNITY before the extension when Unity is
        /// set.
        /// </summary>
        protected override String GetSlnOutputFilename(Solution solution)
        {
            string solutionFilename = string.Format("{0}_{1}_{2}{3}{4}", IOSVS_SLN_NAME_PREFIX, solution.Name, VsVersion, Unity ? UNITY : "", IOSVS_VSSLN_EXTENSION);
            return Path.Combine(outputDirectory, IOSVS_PLATFORM_DIRECTORY, GetSolutionName(), solutionFilename);
        }
    }
}
