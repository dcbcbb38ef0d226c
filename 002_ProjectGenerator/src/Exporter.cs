/*
 * Enumerates the outputs the generator can be asked to produce and attaches all of each member's
 * data as attributes. MakeFile gives the token that names the value in makefile text. Export names
 * the exporter class that writes the output, and Unity is a marker carried alongside. Most IDE
 * versions come in pairs: a project member and a matching _SLN member whose Export names a
 * solution exporter class. The enum holds no logic of its own, so everything about a member lives
 * in its attributes.
 */
namespace ProjectGenerator {
    /// <summary>
    /// Members get implicit integer values in declaration order, so inserting a member above
    /// another renumbers every member after it.
    /// </summary>
    public enum Exporter {
        [MakeFile("VS2010")]
        [Export( typeof(Exporters.VS2010ProjectExporter) )]
        [Unity]
        VS2010,

        [MakeFile("VS2010_SLN")]
        [Export( typeof(Exporters.VS2010SolutionExporter) )]
        [Unity]
        VS2010_SLN, // A solution file for the vs2010 solution

        [MakeFile("VS2012")]
        [Export( typeof(Exporters.VS2012ProjectExporter) )]
        [Unity]
        VS2012,

        [MakeFile("VS2012_SLN")]
        [Export( typeof(Exporters.VS2012SolutionExporter) )]
        [Unity]
        VS2012_SLN,

        [MakeFile("VS2013")]
        [Export( typeof(Exporters.VS2013ProjectExporter) )]
        [Unity]
        VS2013,

        [MakeFile("VS2013_SLN")]
        [Export( typeof(Exporters.VS2013SolutionExporter) )]
        [Unity]
        VS2013_SLN,

        /// <summary>
        /// XCODE_IOS and XCODE_OSX share one exporter class. The targetsPlatform value given to
        /// Export, IOS or OSX, is the only thing that separates them.
        /// </summary>
        [MakeFile("XCODE_IOS")]
        [Export( typeof(Exporters.XcodeProjectExporter), targetsPlatform=Platform.IOS )]
        [Unity]
        XCODE_IOS,

        [MakeFile("XCODE_OSX")]
        [Export(typeof(Exporters.XcodeProjectExporter), targetsPlatform = Platform.OSX)]
        [Unity]
        XCODE_OSX,

        /// <summary>
        /// IOS_VS2012 through IOS_VS2019 all point at the same two exporter classes,
        /// IOSVSProjExporter and IOSVSSolutionExporter, so the member itself is the only version
        /// marker here.
        /// </summary>
        [MakeFile("IOS_VS2012")]
        [Export(typeof(Exporters.IOSVSProjExporter))]
        [Unity]
        IOS_VS2012,

        [MakeFile("IOS_VS2012_SLN")]
        [Export( typeof(Exporters.IOSVSSolutionExporter) )]
        [Unity]
        IOS_VS2012_SLN,

        [MakeFile("IOS_VS2015")]
        [Export(typeof(Exporters.IOSVSProjExporter))]
        [Unity]
        IOS_VS2015,

        [MakeFile("IOS_VS2015_SLN")]
        [Export(typeof(Exporters.IOSVSSolutionExporter))]
        [Unity]
        IOS_VS2015_SLN,

        [MakeFile("IOS_VS2017")]
        [Export(typeof(Exporters.IOSVSProjExporter))]
        [Unity]
        IOS_VS2017,

        [MakeFile("IOS_VS2017_SLN")]
        [Export(typeof(Exporters.IOSVSSolutionExporter))]
        [Unity]
        IOS_VS2017_SLN,

        [MakeFile("IOS_VS2019")]
        [Export(typeof(Exporters.IOSVSProjExporter))]
        [Unity]
        IOS_VS2019,

        [MakeFile("IOS_VS2019_SLN")]
        [Export(typeof(Exporters.IOSVSSolutionExporter))]
        [Unity]
        IOS_VS2019_SLN,

        /// <summary>
        /// ANDROID has a project exporter but no _SLN companion.
        /// </summary>
        [MakeFile("ANDROID")]
        [Export( typeof(Exporters.AndroidProjExporter) )]
        [Unity]
        ANDROID, // VS settings for android (gradle) 

        /// <summary>
        /// VS2015 and the later Visual Studio pairs are declared after ANDROID, so their integer
        /// values do not follow version order.
        /// </summary>
        [MakeFile("VS2015")]
        [Export(typeof(Exporters.VS2015ProjectExporter))]
        [Unity]
        VS2015,

        [MakeFile("VS2015_SLN")]
        [Export(typeof(Exporters.VS2015SolutionExporter))]
        [Unity]
        VS2015_SLN,

        [MakeFile("VS2017")]
        [Export(typeof(Exporters.VS2017ProjectExporter))]
        [Unity]
        VS2017,

        [MakeFile("VS2017_SLN")]
        [Export(typeof(Exporters.VS2017SolutionExporter))]
        [Unity]
        VS2017_SLN,

        [MakeFile("VS2019")]
        [Export(typeof(Exporters.VS2019ProjectExporter))]
        [Unity]
        VS2019,

        [MakeFile("VS2019_SLN")]
        [Export(typeof(Exporters.VS2019SolutionExporter))]
        [Unity]
        VS2019_SLN,

        #region single use

        /// <summary>
        /// ALL and INVALID carry only a MakeFile token, with no Export or Unity attribute, so
        /// neither names an exporter class.
        /// </summary>
        [MakeFile("ALL")]
        ALL,
        [MakeFile("INVALID")]
        INVALID,
        #endregion
    }
}
