/*
 * Writes the app's Java entry activity: an empty MainActivity that inherits all its behaviour from
 * the generated RageActivity class, in a package built as com.domain.project from the constructor
 * arguments.
 */
#region

using System.IO;

#endregion

namespace ProjectGenerator.Exporters
{
    public class AndroidMainActivityJavaFileExporter : BaseFileExporter
    {
        private readonly string _domainName;
        private readonly string _projectName;

        public AndroidMainActivityJavaFileExporter( string domainName, string projectName, string filePath )
            : base( filePath )
        {
            _domainName = domainName;
            _projectName = projectName;
        }

        #region BaseFileExporter Functions

        public override bool Export( string filePath )
        {
            using ( _document = new StreamWriter( GetFilePath(), false ) )
            {
                // With domain studio and project demo this gives package com.studio.demo. It has
                // to equal the package written into the manifest so that the manifest's
                // .MainActivity resolves to this class.
                WriteLine( "package com." + _domainName + "." + _projectName + ";" );
                WriteLine( "" );
                WriteLine( "import com.dalmerex.rage.RageActivity;" );
                WriteLine( "" );
                WriteLine( "public class MainActivity extends RageActivity {" );
                WriteLine( "" );
                WriteLine( "}" );
            }
            return true;
        }

        #endregion // BaseFileExporter Functions
    }
} // ProjectGenerator.Exporters
