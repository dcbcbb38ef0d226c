/*
 * Declares an importer that reads a makefile into Project and Solution, returning a bool.
 */
namespace ProjectGenerator.Independent {
    interface IProjectImporter {
		#region Methods
		bool Import( string makefileFilename, RSG.SourceControl.Perforce.P4 p4 );
		#endregion // Methods

		#region Properties

		Project Project { get; set; }

		Solution Solution { get; set; }

		#endregion // Properties
	}
}
