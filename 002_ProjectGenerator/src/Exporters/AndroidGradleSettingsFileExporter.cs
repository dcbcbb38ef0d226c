/*
 * Writes a Gradle settings file holding one include line for the module named at construction.
 */
#region

using System.IO;

#endregion

namespace ProjectGenerator.Exporters
{
    public class AndroidGradleSettingsFileExporter : BaseFileExporter
    {
        private readonly string _moduleName;

        public AndroidGradleSettingsFileExporter( string moduleName, string filePath )
            : base( filePath )
        {
            _moduleName = moduleName;
        }

        #region BaseFileExporter Functions

        public override bool Export( string filePath )
        {
            using ( _document = new StreamWriter( GetFilePath(), false ) )
            {
                // For module app this gives include ':app'; the colon makes the name a project
                // path under the root project.
                WriteLine( "include ':" + _moduleName + "'" );
            }

            return true;
        }

        #endregion // BaseFileExporter Functions
    }
} // ProjectGenerator.Exporters
