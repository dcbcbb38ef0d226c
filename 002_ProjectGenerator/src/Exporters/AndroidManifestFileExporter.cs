/*
 * Writes AndroidManifest.xml for a single-activity app. The package is com.domain.project from the
 * constructor arguments, the INTERNET permission is requested, and .MainActivity is declared as
 * the launcher activity in fullscreen landscape. The project name also goes into the activity's
 * lib_name meta-data, which ties the manifest to the native library loaded at startup.
 */
#region

using System.IO;

#endregion

namespace ProjectGenerator.Exporters
{
    public class AndroidManifestFileExporter : BaseFileExporter
    {
        private readonly string _projectName;
        private readonly string _domainName;
        /// <summary>
        /// Export reads the domain from _domainName, not from this constant.
        /// </summary>
        public static readonly string ANDROID_COMPANY_DOMAIN = "dalmerex";

        public AndroidManifestFileExporter( string domainName, string projectName, string filePath )
            : base( filePath )
        {
            _projectName = projectName;
            _domainName = domainName;
        }

        #region BaseFileExporter Functions

        public override bool Export( string filePath )
        {
            using ( _document = new StreamWriter( GetFilePath(), false ) )
            {
                WriteLine( "<?xml version=\"1.0\" encoding=\"utf-8\"?>" );
                // The package attribute must match MainActivity's Java package, because
                // .MainActivity is resolved relative to it.
                WriteLine( "<manifest xmlns:android=\"http://schemas.android.com/apk/res/android\" package=\"com." +
                           _domainName + "." + _projectName + "\" > " );
                WriteLine( "" );

                PushTableture( 1 );

                WriteLine( "<uses-permission android:name=\"android.permission.INTERNET\" />" );
                WriteLine( "" );

                WriteLine( "<application android:allowBackup=\"true\" android:icon=\"@mipmap/ic_launcher\" android:label=\"@string/app_name\" > " );

                PushTableture( 2 );
                {
                    WriteLine( "<activity android:name=\".MainActivity\"" );
                    PushTableture( 3 );
                    {
                        WriteLine( "android:theme=\"@android:style/Theme.NoTitleBar.Fullscreen\"" );
                        WriteLine( "android:label=\"@string/app_name\"" );
                        WriteLine( "android:screenOrientation=\"sensorLandscape\"" );
                        // Listing orientation and keyboardHidden makes Android call
                        // onConfigurationChanged for those changes instead of recreating the
                        // activity.
                        WriteLine( "android:configChanges=\"orientation|keyboardHidden\" >" );
                    }
                    PopTableture();

                    PushTableture( 3 );
                    {
                        // RageActivity.onCreate reads this value to find its native library.
                        // Project demo maps through System.mapLibraryName to libdemo.so in the
                        // app's native library directory; without this entry the name falls back
                        // to applib.
                        WriteLine( "<meta-data android:name=\"android.app.lib_name\" android:value=\"" + _projectName + "\" />" );
                        WriteLine( "<intent-filter>" );

                        PushTableture( 4 );
                        {
                            // MAIN together with LAUNCHER makes this activity the app's launcher
                            // entry point.
                            WriteLine( "<action android:name=\"android.intent.action.MAIN\" />" );
                            WriteLine( "<category android:name=\"android.intent.category.LAUNCHER\" />" );
                        }
                        PopTableture();
                        WriteLine( "</intent-filter>" );
                    }
                    PopTableture();
                    WriteLine( "</activity>" );
                }
                PopTableture();

                WriteLine( "</application>" );

                PopTableture();
                WriteLine( "</manifest>" );
            }
            return true;
        }

        #endregion // BaseFileExporter Functions
    }
} // ProjectGenerator.Exporters
