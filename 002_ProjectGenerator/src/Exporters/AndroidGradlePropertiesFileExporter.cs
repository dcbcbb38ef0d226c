/*
 * Writes a fixed gradle.properties file. Every line but the last starts with #, which makes it a
 * properties comment, so the only setting that takes effect is the daemon JVM argument.
 */
#region

using System.IO;

#endregion

namespace ProjectGenerator.Exporters
{
    public class AndroidGradlePropertiesFileExporter : BaseFileExporter
    {
        public AndroidGradlePropertiesFileExporter( string filePath )
            : base( filePath )
        {
        }

        #region BaseFileExporter Functions

        /// <summary>
        /// The content does not depend on the project; the same text is written on every call.
        /// </summary>
        public override bool Export( string filePath )
        {
            // Passing false overwrites any existing file, and leaving the using block closes it
            // before true is returned.
            using ( _document = new StreamWriter( GetFilePath(), false ) )
            {
                WriteLine( "# Project-wide Gradle settings." );
                WriteLine( "" );
                WriteLine( "# IDE (e.g. Android Studio) users:" );
                WriteLine( "# Gradle settings configured through the IDE *will override*" );
                WriteLine( "# any settings specified in this file." );
                WriteLine( "" );
                WriteLine( "# For more details on how to configure your build environment visit" );
                WriteLine( "# http://www.gradle.org/docs/current/userguide/build_environment.html" );
                WriteLine( "" );
                WriteLine( "# Specifies the JVM arguments used for the daemon process." );
                WriteLine( "# The setting is particularly useful for tweaking memory settings." );
                WriteLine( "# Default value: -Xmx10248m -XX:MaxPermSize=256m" );
                // This suggested jvmargs line stays commented out; the active value is the one
                // written last.
                WriteLine( "# org.gradle.jvmargs=-Xmx2048m -XX:MaxPermSize=512m -XX:+HeapDumpOnOutOfMemoryError -Dfile.encoding=UTF-8" );
                WriteLine( "" );
                WriteLine( "# When configured, Gradle will run in incubating parallel mode." );
                WriteLine( "# This option should only be used with decoupled projects. More details, visit" );
                WriteLine( "# http://www.gradle.org/docs/current/userguide/multi_project_builds.html#sec:decoupled_projects" );
                WriteLine( "# org.gradle.parallel=true" );
                WriteLine( "" );
                // -Xmx1536M caps the Gradle daemon's Java heap at 1536 MB.
                WriteLine( "org.gradle.jvmargs=-Xmx1536M" );
            }

            return true;
        }

        #endregion // BaseFileExporter Functions
    }
} // ProjectGenerator.Exporters
