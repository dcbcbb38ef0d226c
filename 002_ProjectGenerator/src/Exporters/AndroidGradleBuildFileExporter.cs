/*
 * Generates the two build.gradle files of an Android Gradle project from a Project's targets. One
 * is the top-level file with buildscript and allprojects repositories; the other is an application
 * module file with android, repositories and dependencies blocks. Export picks which one to write
 * from the name of the output file's parent directory. Module settings come from the Scratch and
 * ScratchList of the first Android target, while buildTypes gets one block per Android target.
 * Each block opens with a line, pushes indentation, writes its body, pops and closes, so every
 * PushTableture is matched by one PopTableture.
 */
#region

using System.Collections.Generic;
using System.IO;
using System.Linq;
using ProjectGenerator.Independent;

#endregion

namespace ProjectGenerator.Exporters
{
    public class AndroidGradleBuildFileExporter : BaseFileExporter
    {
        /// <summary>
        /// Source of all targets; only those whose Platform is Android are read.
        /// </summary>
        private readonly Project _project;
        /// <summary>
        /// Only Application gets a module build file; for other types ExportModuleGradleBuildFile
        /// writes nothing.
        /// </summary>
        private readonly ProjectType.StandardValues _projectType;
        /// <summary>
        /// Matched, ignoring case, against the output file's parent directory to choose the
        /// top-level build file.
        /// </summary>
        private readonly string _projectName;
        /// <summary>
        /// Matched the same way to choose the module build file; it is checked after _projectName,
        /// so if both names are equal the top-level file is written.
        /// </summary>
        private readonly string _moduleName;

        public AndroidGradleBuildFileExporter( Project project, ProjectType.StandardValues projectType,
            string projectName, string moduleName, string filePath )
            : base( filePath )
        {
            _project = project;
            _projectType = projectType;
            _projectName = projectName;
            _moduleName = moduleName;
        }

        #region Keys

        /// <summary>
        /// Keys looked up in the first Android target's Scratch as single strings. Product
        /// flavours, module dependencies and flat-dir repositories are the exception and are read
        /// from its ScratchList.
        /// </summary>
        public static readonly string ANDROID_GRADLE_VERSION = "AndroidGradleVersion";
        public static readonly string ANDROID_COMPILE_SDK_VERSION = "AndroidCompileSdkVersion";
        public static readonly string ANDROID_APPLICATION_ID = "AndroidApplicationId";
        public static readonly string ANDROID_VERSION_CODE = "AndroidVersionCode";
        public static readonly string ANDROID_VERSION_NAME = "AndroidVersionName";
        public static readonly string ANDROID_MIN_SDK_VERSION = "AndroidMinSdkVersion";
        public static readonly string ANDROID_PRODUCT_FLAVOURS = "AndroidProductFlavours";
        public static readonly string ANDROID_MODULE_DEPENDENCIES = "AndroidModuleDependencies";
        public static readonly string ANDROID_MODULE_FLAT_DIR_REPOSITORIES = "AndroidModuleFlatDirRepositories";
        public static readonly string ANDROID_MAIN_OBB_VERSION = "AndroidMainOBBVersion";
        public static readonly string ANDROID_PATCH_OBB_VERSION = "AndroidPatchOBBVersion";

        /// <summary>
        /// Architecture names accepted in the product-flavour list; GetProductFlavours maps each to
        /// an Android ABI name, for example arm8 to arm64-v8a.
        /// </summary>
        public static readonly string ANDROID_ARM7_ARCHITECTURE = "arm7";
        public static readonly string ANDROID_ARM8_ARCHITECTURE = "arm8";
        public static readonly string ANDROID_X86_ARCHITECTURE = "x86";
        public static readonly string ANDROID_X64_ARCHITECTURE = "x86-64";

        public static readonly string ANDROID_FAT_BINARY = "fat";

        #endregion // Keys

        #region BaseFileExporter Functions

        /// <summary>
        /// Chooses the file from the second-to-last path segment, which is the parent directory.
        /// For MyGame/app/build.gradle with module app, the split gives three segments, index 1 is
        /// app, and the module file is written. A directory that matches neither name writes
        /// nothing and returns false.
        /// </summary>
        public override bool Export( string filePath )
        {
            string fullPath = GetFilePath();
            string[] splitPath = fullPath.Split( new char[] { '\\', '/' } );
            int count = splitPath.Count();
            // A path with no directory part has one segment, which makes this index -1 and throws
            // IndexOutOfRangeException.
            string directory = splitPath[count - 2];
            if ( directory.Equals( _projectName, System.StringComparison.OrdinalIgnoreCase ) )
            {
                // Export project gradle file
                return ExportProjectGradleBuildFile();
            }
            else if ( directory.Equals( _moduleName, System.StringComparison.OrdinalIgnoreCase ) )
            {
                return ExportModuleGradleBuildFile();
            }
            return false;
        }

        #endregion // BaseFileExporter Functions

        #region ProjectGradle Functions

        /// <summary>
        /// Writes the fixed top-level file; only the Android Gradle plugin version in the classpath
        /// line varies.
        /// </summary>
        private bool ExportProjectGradleBuildFile()
        {
            Target target = GetFirstTarget();

            // An empty Scratch value falls back to 2.2.0, so the classpath line always names a
            // plugin version.
            string GradleVersion = target.Scratch.Get( ANDROID_GRADLE_VERSION );
            if ( GradleVersion.Length == 0 )
            {
                GradleVersion = "2.2.0";
            }

            // Passing false overwrites any existing file instead of appending, and the using block
            // disposes the writer, closing the file, before true is returned.
            using ( _document = new StreamWriter( GetFilePath(), false ) )
            {
                WriteLine( "// Top-level build file where you can add configuration options common to all sub-projects/modules." );
                WriteLine( "" );

                WriteLine( "buildscript {" );
                PushTableture( 1 );

                WriteLine( "repositories {" );
                PushTableture( 2 );
                WriteLine( "jcenter()" );
                WriteLine( "google()" );
                PopTableture();
                WriteLine( "}" );

                WriteLine( "dependencies {" );
                PushTableture( 2 );

                WriteLine( "classpath 'com.android.tools.build:gradle:" + GradleVersion + "'" );
                WriteLine( "" );
                WriteLine( "// NOTE: Do not place your application dependencies here; they belong" );
                WriteLine( "// in the individual module build.gradle files" );

                PopTableture();
                WriteLine( "}" );
                PopTableture();

                WriteLine( "}" );
                WriteLine( "" );

                // allprojects repeats the repositories so that module dependencies resolve from
                // the same sources as the buildscript classpath.
                WriteLine( "allprojects {" );
                PushTableture( 1 );

                WriteLine( "repositories {" );
                PushTableture( 2 );
                WriteLine( "jcenter()" );
                WriteLine( "google()" );
                PopTableture();
                WriteLine( "}" );

                PopTableture();
                WriteLine( "}" );
            }
            return true;
        }

        #endregion // ProjectGradle Functions

        #region ModuleGradle Functions

        /// <summary>
        /// Dispatches on project type: only Application writes a file, and the method returns true
        /// in every case.
        /// </summary>
        private bool ExportModuleGradleBuildFile()
        {
            switch ( _projectType )
            {
                case ProjectType.StandardValues.Application:
                    ExportAppModuleGradleBuildFile();
                    break;
                case ProjectType.StandardValues.Tool:
                    break;
                default:
                    break;
            }
            return true;
        }

        private bool ExportAppModuleGradleBuildFile()
        {
            if ( _projectType == ProjectType.StandardValues.Application )
            {
                // The module file is opened only after the type check, so other project types
                // leave any existing file untouched.
                using ( _document = new StreamWriter( GetFilePath(), false ) )
                {
                    // Output order: the android block, a blank line, the repositories block when
                    // there is one, then dependencies.
                    WriteAndroid();
                    WriteLine( "" );
                    WriteModuleRepositories();
                    WriteDependencies();
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes the plugin line and the android block, whose body is defaultConfig, the
        /// CMakeLists path block and buildTypes, in that order.
        /// </summary>
        private void WriteAndroid()
        {
            string CompileSdkVersion = GetFirstTarget().Scratch.Get( ANDROID_COMPILE_SDK_VERSION );

            WriteLine( "apply plugin: 'com.android.application'" );
            WriteLine( "" );

            WriteLine( "android {" );
            PushTableture( 1 );

            // Written without quotes, so a stored 28 gives compileSdkVersion 28.
            WriteLine( "compileSdkVersion " + CompileSdkVersion );

            WriteLine( "" );

            WriteDefaultConfig();
            WriteExternalNativeBuild();
            WriteBuildTypes();

            PopTableture();
            WriteLine( "}" );
        }

        /// <summary>
        /// Reads every defaultConfig value from the first Android target before writing anything.
        /// applicationId and versionName are quoted; minSdkVersion and versionCode are written
        /// bare. The externalNativeBuild written here is closed before defaultConfig is, so its
        /// CMake arguments and abiFilters sit inside defaultConfig.
        /// </summary>
        private void WriteDefaultConfig()
        {
            Target target = GetFirstTarget();

            string ApplicationId = target.Scratch.Get( ANDROID_APPLICATION_ID );

            string VersionCode = target.Scratch.Get( ANDROID_VERSION_CODE );
            string VersionName = target.Scratch.Get( ANDROID_VERSION_NAME );

            string MinSdkVersion = target.Scratch.Get( ANDROID_MIN_SDK_VERSION );

            string MainObbVersion = target.Scratch.Get( ANDROID_MAIN_OBB_VERSION );
            string PatchObbVersion = target.Scratch.Get( ANDROID_PATCH_OBB_VERSION );

            string ProductFlavours = GetProductFlavours();

            WriteLine( "defaultConfig {" );
            PushTableture( 2 );
            {
                WriteLine( "applicationId \"" + ApplicationId + "\"" );
                WriteLine( "minSdkVersion " + MinSdkVersion );

                WriteLine( "versionCode " + VersionCode );
                WriteLine( "versionName \"" + VersionName + "\"" );

                // The OBB fields are emitted only when set. A stored 3 yields buildConfigField
                // "int", "MAIN_OBB_VERSION", "3", which exposes the value as an int constant in
                // the generated BuildConfig class.
                if ( MainObbVersion.Length > 0 )
                {
                    WriteLine( "buildConfigField \"int\", \"MAIN_OBB_VERSION\", \"" + MainObbVersion + "\"" );
                }

                if ( PatchObbVersion.Length > 0 )
                {
                    WriteLine( "buildConfigField \"int\", \"PATCH_OBB_VERSION\", \"" + PatchObbVersion + "\"" );
                }
            }
            WriteLine( "externalNativeBuild {" );
            PushTableture( 3 );
            {
                WriteLine( "cmake {" );
                PushTableture( 4 );
                {
                    WriteLine( "arguments \"-DANDROID_TOOLCHAIN=clang\", \"-DANDROID_STL=c++_static\"" );
                    // With flavours arm7 and x86 this becomes abiFilters "armeabi-v7a", "x86"; an
                    // empty list leaves nothing after abiFilters.
                    WriteLine( "abiFilters " + ProductFlavours );
                }
                PopTableture();
                WriteLine( "}" );
            }
            PopTableture();
            WriteLine( "}" );
            PopTableture();
            WriteLine( "}" );
        }

        /// <summary>
        /// Points the android block's externalNativeBuild at a CMakeLists.txt relative to the
        /// module directory.
        /// </summary>
        private void WriteExternalNativeBuild()
        {
            WriteLine( "externalNativeBuild {" );
            PushTableture( 2 );
            {
                WriteLine( "cmake {" );
                PushTableture( 3 );
                {
                    WriteLine( "path \"CMakeLists.txt\"" );
                }
                PopTableture();
                WriteLine( "}" );
            }
            PopTableture();
            WriteLine( "}" );
        }

        /// <summary>
        /// Writes one block per Android target, in project order, each holding that target's
        /// compile flags.
        /// </summary>
        private void WriteBuildTypes()
        {
            Target target = GetFirstTarget();

            WriteLine( "buildTypes {" );
            PushTableture( 2 );
            {
                IEnumerable<Target> allTargets = _project.Targets.Where( t => t.Platform == Platform.Android );
                foreach ( Target currTarget in allTargets )
                {
                    string configName = currTarget.Config;
                    // Lowercasing first makes the emitted block name lowercase even when the
                    // stored config is not.
                    configName = configName.ToLower();

                    // The Android plugin already defines debug and release, so those are
                    // configured by name. Any other config, such as Final, is added with
                    // create("final").
                    if ( configName.Equals( "debug", System.StringComparison.OrdinalIgnoreCase ) ||
                         configName.Equals( "release", System.StringComparison.OrdinalIgnoreCase ) )
                    {
                        WriteLine( configName + " {" );
                    }
                    else
                    {
                        WriteLine( "create(\"" + (configName.ToLower()) + "\") {" );
                    }
                    PushTableture( 3 );
                    {
                        WriteCompileFlagsForConfig( currTarget );
                    }
                    PopTableture();
                    WriteLine( "}" );
                }
            }
            PopTableture();
            WriteLine( "}" );
        }

        /// <summary>
        /// A list missing for the key comes back as a new empty list, so callers can iterate it or
        /// read Count without a null test.
        /// </summary>
        private ICollection<string> GetScratchList( string scratchListName )
        {
            ICollection<string> getVal = GetFirstTarget().ScratchList.Get( scratchListName );
            if ( getVal != null )
            {
                return getVal;
            }
            return new List<string>();
        }

        /// <summary>
        /// Builds the comma-separated ABI list for abiFilters. Duplicates are removed before
        /// mapping and order follows first appearance, so arm8, arm7, arm8 gives "arm64-v8a",
        /// "armeabi-v7a".
        /// </summary>
        private string GetProductFlavours()
        {
            List<string> arguments = new List<string>();

            foreach ( string productFlavour in GetScratchList( ANDROID_PRODUCT_FLAVOURS ).Distinct().ToList() )
            {
                // Matching is ordinal and case-sensitive, so a value such as ARM7, or any unknown
                // name, adds nothing.
                if ( productFlavour.Equals( ANDROID_ARM7_ARCHITECTURE, System.StringComparison.Ordinal ) )
                {
                    arguments.Add( "\"armeabi-v7a\"" );
                }

                if ( productFlavour.Equals( ANDROID_ARM8_ARCHITECTURE, System.StringComparison.Ordinal ) )
                {
                    arguments.Add( "\"arm64-v8a\"" );
                }

                if ( productFlavour.Equals( ANDROID_X86_ARCHITECTURE, System.StringComparison.Ordinal ) )
                {
                    arguments.Add( "\"x86\"" );
                }

                if ( productFlavour.Equals( ANDROID_X64_ARCHITECTURE, System.StringComparison.Ordinal ) )
                {
                    arguments.Add( "\"x86_64\"" );
                }
            }
            return string.Join( ", ", arguments.ToArray() );
        }

        /// <summary>
        /// Writes a repositories block with one flatDir dirs line per entry, each quoted as stored.
        /// With no entries nothing is written, not even the trailing blank line.
        /// </summary>
        private void WriteModuleRepositories()
        {
            ICollection<string> flatDirRepositories = GetScratchList( ANDROID_MODULE_FLAT_DIR_REPOSITORIES );
            if ( flatDirRepositories.Count > 0 )
            {
                WriteLine( "repositories {" );
                PushTableture( 1 );
                WriteLine( "flatDir {" );
                PushTableture( 2 );
                foreach ( string uri in flatDirRepositories )
                {
                    WriteLine( "dirs \"" + uri + "\"" );
                }
                PopTableture();
                WriteLine( "}" );
                PopTableture();
                WriteLine( "}" );
                WriteLine( "" );
            }
        }

        /// <summary>
        /// Always includes every jar under libs, then writes one implementation line per
        /// ScratchList entry inside single quotes, for example a stored group:name:version
        /// coordinate.
        /// </summary>
        private void WriteDependencies()
        {
            WriteLine( "dependencies {" );
            PushTableture( 1 );
            WriteLine( "implementation fileTree(include: ['*.jar'], dir: 'libs')" );
            ICollection<string> dependencies = GetScratchList( ANDROID_MODULE_DEPENDENCIES );
            foreach ( string dependency in dependencies )
            {
                WriteLine( "implementation '" + dependency + "'" );
            }
            PopTableture();
            WriteLine( "}" );
        }

        #endregion // ModuleGradle Functions

        #region Utility Functions

        /// <summary>
        /// Returns the first target whose Platform is Android, in the order of _project.Targets, or
        /// null when there is none.
        /// </summary>
        protected Target GetFirstTarget()
        {
            IEnumerable<Target> targetsInConfig = _project.Targets.Where( t => t.Platform == Platform.Android );
            if ( targetsInConfig.Any() )
            {
                return targetsInConfig.First();
            }
            return null;
        }

        /// <summary>
        /// Writes the body of one buildTypes block. Only a config named final, in any case, enables
        /// minification and omits the debuggable line; every other config is debuggable and
        /// unminified. For a target config Final the CMake arguments are -DPROJECT_BUILD_TYPE=Final
        /// and -DCMAKE_BUILD_TYPE=release.
        /// </summary>
        private void WriteCompileFlagsForConfig( Target target )
        {
            string configName = target.Config.ToLower();

            string cFlags = "";
            string cppFlags = "";

            if ( configName.Equals( "final", System.StringComparison.OrdinalIgnoreCase ) )
            {
                WriteLine( "minifyEnabled true" );
            }
            else
            {
                WriteLine( "debuggable true" );
                WriteLine( "minifyEnabled false" );
            }

            WriteLine( "externalNativeBuild {" );
            PushTableture( 4 );
            {
                WriteLine( "cmake {" );
                PushTableture( 5 );
                {
                    // CMake gets only two build types: debug for a config named debug, and release
                    // for all others, including final.
                    string cmakeConfigName = "release";
                    if ( configName.Equals( "debug", System.StringComparison.OrdinalIgnoreCase ) )
                    {
                        cmakeConfigName = "debug";
                    }

                    if ( cFlags.Length > 0 )
                    {
                        WriteLine( "cFlags " + cFlags );
                    }

                    if ( cppFlags.Length > 0 )
                    {
                        WriteLine( "cppFlags " + cppFlags );
                    }

                    // PROJECT_BUILD_TYPE keeps the config's original casing, unlike the lowercased
                    // block name.
                    WriteLine( "arguments \"-DPROJECT_BUILD_TYPE=" + target.Config + "\", \"-DCMAKE_BUILD_TYPE=" +
                               cmakeConfigName + "\"" );
                }
                PopTableture();
                WriteLine( "}" );
            }
            PopTableture();
            WriteLine( "}" );
        }

        #endregion // Utility Functions
    }
} // ProjectGenerator.Exporters
