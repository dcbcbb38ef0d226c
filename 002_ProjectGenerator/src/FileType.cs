/*
 * Lists the file kinds the generator recognises and ties each kind to one extension string through
 * FileTypeExtension. Every extension is written in lowercase with its leading dot, and no two
 * members share one. None maps to the empty string. Invalid has no attribute, so it has no
 * extension at all.
 */
namespace ProjectGenerator
{
    /// <summary>
    /// Inserting a member shifts the integer value of every member after it.
    /// </summary>
    public enum FileType
    {
        // C#
        [FileTypeExtension(".cs")]
        Cs,


        // C/C++
        [FileTypeExtension(".h")]
        H,

        /// <summary>
        /// .cpp, .c and .cc each have their own member, as do .h and .inl, so C and C++ sources are
        /// not folded into one kind.
        /// </summary>
        [FileTypeExtension(".cpp")]
        Cpp,

        [FileTypeExtension(".c")]
        C,

        [FileTypeExtension(".cc")]
        CC,


        // Others
        [FileTypeExtension(".def")]
        Def,

        [FileTypeExtension(".frag")]
        Frag,

        [FileTypeExtension(".job")]
        Job,

        [FileTypeExtension(".txt")]
        Txt,

        [FileTypeExtension(".build")]
        Build,

        [FileTypeExtension(".makefile")]
        Makefile,

        [FileTypeExtension(".pmjob")]
        PmJob,

        [FileTypeExtension(".task")]
        Task,

        [FileTypeExtension(".inl")]
        Inl,

        [FileTypeExtension(".sch")]
        Sch,

        [FileTypeExtension(".psc")]
        Psc,

        [FileTypeExtension(".dtx")]
        Dtx,

        [FileTypeExtension(".spa")]
        Spa, // scaleform action script

        [FileTypeExtension(".inc")]
        Inc,

		[FileTypeExtension(".fxh")]
		Fxh,

		[FileTypeExtension(".fx")]
		Fx,

        [FileTypeExtension(".rc")]
        Rc,

        [FileTypeExtension(".rc2")]
        Rc2,

        /// <summary>
        /// Binary and image extensions such as .png, .ico, .exe and .pdb sit in the same list as
        /// the source types.
        /// </summary>
        [FileTypeExtension(".png")]
        Png,

        [FileTypeExtension(".appxmanifest")]
        Appxmanifest,

        [FileTypeExtension(".bat")]
        Bat,

        [FileTypeExtension(".ico")]
        Ico,

        [FileTypeExtension(".config")]
        Config,

        [FileTypeExtension(".xsd")]
        Xsd,

        [FileTypeExtension(".datasource")]
        Datasource,

        [FileTypeExtension(".resx")]
        Resx,

        [FileTypeExtension(".xaml")]
        Xaml,

        [FileTypeExtension(".xml")]
        Xml,

        [FileTypeExtension(".y")]
        Y,

        /// <summary>
        /// M and MM keep .m and .mm apart as separate kinds.
        /// </summary>
        [FileTypeExtension(".m")]
        M,

        [FileTypeExtension(".mm")]
        MM,

        [FileTypeExtension(".plist")]
        PList,

        [FileTypeExtension(".exe")]
        Exe,

        [FileTypeExtension(".pdb")]
        Pdb,

        [FileTypeExtension(".map")]
        Map,

        [FileTypeExtension(".cmp")]
        Cmp, //Ymakefiles.

        [FileTypeExtension(".gradle")]
        Gradle,

        [FileTypeExtension(".properties")]
        Properties,

        [FileTypeExtension(".pro")]
        Pro,

        [FileTypeExtension(".java")]
        Java,
        
        [FileTypeExtension(".cmake")]
        CMake,

        [FileTypeExtension(".bundle")]
        Bundle,

        [FileTypeExtension(".json")]
        JSON,

        [FileTypeExtension(".natvis")]
        Natvis,

        /// <summary>
        /// The only entry whose extension string is empty.
        /// </summary>
        [FileTypeExtension("")]
        None,

        /// <summary>
        /// Invalid is the only member without a FileTypeExtension attribute.
        /// </summary>
        Invalid,
    }
}
