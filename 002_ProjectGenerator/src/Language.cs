namespace ProjectGenerator
{
    /// <summary>
    /// Languages that can be generated and what they are equivalent 
    /// to in MSBuild.
    /// </summary>
    public enum Language
    {
        /// <summary>
        /// None leaves the choice to project properties, as described on IProjectExporter.Language.
        /// </summary>
        [MakeFile("None")]
        None,

        [MakeFile("Cpp")]
        Cpp,

        [MakeFile("Cs")]
        Cs,

        [MakeFile("FX")]
        Fx,

        [MakeFile("ObjC")]
        ObjC,

        [MakeFile("All")]
        All,

        // Only used for passing to exporters.
        Invalid
    }
}
