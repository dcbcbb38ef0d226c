/*
 * Writes the fixed Java source of RageActivity, an Android activity that hosts a native library.
 * The activity loads the library, hands the window's surface and input queue to native code, and
 * forwards lifecycle, focus and configuration events to native methods. Export takes no project
 * data, so every generated app gets the same class in the same fixed package, which the generated
 * MainActivity imports and extends. The source is held in one string field and written in a single
 * call, so the file's contents are exactly that string.
 */
#region

using System.IO;

#endregion

namespace ProjectGenerator.Exporters
{
    /// <summary>
    /// The emitted class declares native methods with no Java body, so each needs a matching
    /// function in the library that onCreate loads, and none can be called before that load. Each
    /// lifecycle override, and the focus and configuration handlers, call the Activity superclass
    /// first and then the native counterpart. onCreate instead calls super.onCreate last, and
    /// onInputQueueDestroyed tells native code before clearing mInputQueue. Launch arguments come
    /// from the intent extra named arguments, split on single spaces, so "-w 800" reaches
    /// sendActivityArguments as two strings. onNewIntent only stores a new intent and does not
    /// re-parse it.
    /// </summary>
    public class AndroidRageActivityJavaFileExporter : BaseFileExporter
    {
        /// <summary>
        /// Only the output path is stored; the content is fixed.
        /// </summary>
        public AndroidRageActivityJavaFileExporter( string filePath )
            : base( filePath )
        {
        }

        #region BaseFileExporter Functions

        /// <summary>
        /// Always returns true. The written text does not depend on the arguments or on any project
        /// settings, so exporting again reproduces the same file.
        /// </summary>
        public override bool Export( string filePath )
        {
            // Passing false replaces an existing file rather than appending to it.
            using ( _document = new StreamWriter( GetFilePath(), false ) )
            {
                // StreamWriter.Write sends the string as stored, with its CRLF line ends and tab
                // indentation and no added newline. Because the text never varies, every generated
                // app gets the same startup wait. On the first library load in a process, while
                // the static dbgOnce is false, it sleeps one second at a time up to five times,
                // stopping early once isNativeDebuggerAttached returns true, then sets dbgOnce so
                // later creations skip the wait. On gaining window focus it also ORs
                // hide-navigation (API 14+), fullscreen (16+) and immersive-sticky (18+) into the
                // current system UI flags.
                _document.Write( javaRageActivityFileContents );
            }
            // true is returned only after the using block has closed the file.
            return true;
        }

        #endregion // BaseFileExporter Functions

        /// <summary>
        /// The generated onCreate runs in this order: it requests a titleless fullscreen RGB_565
        /// window, takes over the window's surface and input queue so the window does not handle
        /// them itself, and saves the configuration. It then reads the lib_name meta-data, resolves
        /// the library file in nativeLibraryDir and throws IllegalArgumentException if it is
        /// absent. After that it loads the library, installs and focuses an empty RageContentView,
        /// and calls onNativeCreate with the package name, library path, APK path and the files,
        /// OBB and external cache directories. It then parses arguments and calls super.onCreate.
        /// getAbsolutePath passes null for a directory that is unavailable.
        /// </summary>
        private string javaRageActivityFileContents =
            "package com.dalmerex.rage;\r\n" +
            "import java.io.File;\r\n" +
            "import android.annotation.TargetApi;\r\n" +
            "import android.app.Activity;\r\n" +
            "import android.content.Context;\r\n" +
            "import android.content.Intent;\r\n" +
            "import android.content.pm.ActivityInfo;\r\n" +
            "import android.content.pm.PackageManager;\r\n" +
            "import android.content.res.Configuration;\r\n" +
            "import android.graphics.PixelFormat;\r\n" +
            "import android.os.Build;\r\n" +
            "import android.os.Bundle;\r\n" +
            "import android.util.AttributeSet;\r\n" +
            "import android.util.Log;\r\n" +
            "import android.view.Surface;\r\n" +
            "import android.view.SurfaceHolder;\r\n" +
            "import android.view.InputQueue;\r\n" +
            "import android.view.View;\r\n" +
            "import android.view.Window;\r\n" +
            "import android.view.WindowManager;\r\n" +
            "\r\n" +
            "public class RageActivity extends Activity implements SurfaceHolder.Callback2, InputQueue.Callback {\r\n" +
            "\t\r\n" +
            "\tprivate static final String\tMETA_DATA_LIB_NAME = \"android.app.lib_name\";\r\n" +
            "\t\r\n" +
            "\tprivate RageContentView \tmContentView;\r\n" +
            "\tprivate InputQueue\t\t\tmInputQueue;\r\n" +
            "\tprivate SurfaceHolder \t\tmCurrentSurfaceHolder;\r\n" +
            "\tprivate Configuration\t\tmConfiguration;\r\n" +
            "\t\r\n" +
            "\tprivate native void onNativeCreate(String packageName, String soPath, String apkPath, String dataPath, String obbPath, String externalDataPath);\r\n" +
            "\tprivate native void onNativeDestroy();\r\n" +
            "\tprivate native void onNativeStart();\r\n" +
            "\tprivate native void onNativeStop();\r\n" +
            "\tprivate native void onNativePause();\r\n" +
            "\tprivate native void onNativeResume();\r\n" +
            "\tprivate native void onNativeFocusChanged(boolean hasFocus);\r\n" +
            "\tprivate native void onNativeConfigChanged(int flags);\r\n" +
            "\tprivate native void onNativeSurfaceCreated(Surface surface);\r\n" +
            "\tprivate native void onNativeSurfaceChanged(Surface surface, int format, int width, int height);\r\n" +
            "\tprivate native void onNativeSurfaceDestroyed(Surface surface);\r\n" +
            "\tprivate native void onNativeInputQueueCreated(InputQueue queue);\r\n" +
            "\tprivate native void onNativeInputQueueDestroyed(InputQueue queue);\r\n" +
            "\tprivate native boolean isNativeDebuggerAttached();\r\n" +
            "    private native void sendActivityArguments(String[] args);\r\n" +
            "\t\r\n" +
            "\tstatic class RageContentView extends View {\r\n" +
            "\t\tRageActivity mActivity;\r\n" +
            "\t\t\r\n" +
            "\t\tpublic RageContentView(Context context) {\r\n" +
            "\t\t\tsuper(context);\r\n" +
            "\t\t}\r\n" +
            "\t\tpublic RageContentView(Context context, AttributeSet attrs) {\r\n" +
            "\t\t\tsuper(context, attrs);\r\n" +
            "\t\t}\r\n" +
            "\t}\r\n" +
            "\t\r\n" +
            "\t@Override\r\n" +
            "\tprotected void onCreate(Bundle savedInstanceState) {\r\n" +
            "\t\tActivityInfo ai;\r\n" +
            "\t\tString libName = \"applib\";\r\n" +
            "\t\t\r\n" +
            "\t\t// Set window properties\r\n" +
            "\t\trequestWindowFeature(Window.FEATURE_NO_TITLE);\r\n" +
            "\t\tgetWindow().takeSurface(this);\r\n" +
            "\t\tgetWindow().takeInputQueue(this);\t// skip handling of events in the window, we 'll handle them in a rage created thread\r\n" +
            "\t\tgetWindow().setFormat(PixelFormat.RGB_565);\r\n" +
            "\t\tgetWindow().setSoftInputMode(WindowManager.LayoutParams.SOFT_INPUT_STATE_UNSPECIFIED \r\n" +
            "\t\t\t\t| WindowManager.LayoutParams.SOFT_INPUT_ADJUST_RESIZE);\r\n" +
            "\t\tgetWindow().setFlags(WindowManager.LayoutParams.FLAG_FULLSCREEN, \r\n" +
            "\t\t\t\tWindowManager.LayoutParams.FLAG_FULLSCREEN);\r\n" +
            "\t\t\r\n" +
            "\t\t// Save the current configuration\r\n" +
            "\t\tmConfiguration = this.getResources().getConfiguration();\r\n" +
            "\t\t\r\n" +
            "\t\ttry {\r\n" +
            "            ai = getPackageManager().getActivityInfo(getIntent().getComponent(), PackageManager.GET_META_DATA);\r\n" +
            "            if (ai.metaData != null) {\r\n" +
            "                String ln = ai.metaData.getString(META_DATA_LIB_NAME);\r\n" +
            "                if (ln != null) libName = ln;\r\n" +
            "            }\r\n" +
            "        } catch (PackageManager.NameNotFoundException e) {\r\n" +
            "            throw new RuntimeException(\"Error getting activity info\", e);\r\n" +
            "        }\r\n" +
            "\t\t\r\n" +
            "\t\tString path = null;\r\n" +
            "\t\tFile libraryFile = new File(ai.applicationInfo.nativeLibraryDir, System.mapLibraryName(libName));\r\n" +
            "\t\tif (libraryFile.exists()) {\r\n" +
            "\t\t\tpath = libraryFile.getPath();\r\n" +
            "\t\t}\r\n" +
            "\t\t\r\n" +
            "\t\tString name = ai.applicationInfo.packageName;\r\n" +
            "\t\tString apkDir = ai.applicationInfo.sourceDir;\r\n" +
            "\t\t\r\n" +
            "\t\tif (path == null) {\r\n" +
            "\t\t\tthrow new IllegalArgumentException(\"Unable to find native library: \" + libName);\r\n" +
            "\t\t}\r\n" +
            "\t\t\r\n" +
            "\t\tloadNativeLibrary(path);\r\n" +
            "\t\t\r\n" +
            "\t\t// Set window content view\r\n" +
            "\t\tmContentView = new RageContentView(this);\r\n" +
            "\t\tmContentView.mActivity = this;\r\n" +
            "\t\tsetContentView(mContentView);\r\n" +
            "\t\tmContentView.requestFocus();\r\n" +
            "\t\t\r\n" +
            "\t\tonNativeCreate(name, path, apkDir,\r\n" +
            "\t\t\t\tgetAbsolutePath(getFilesDir()),\r\n" +
            "\t\t\t\tgetAbsolutePath(getObbDir()),\r\n" +
            "\t\t\t\tgetAbsolutePath(getExternalCacheDir()));\r\n" +
            "        parseCmdLineArguments();\r\n" +
            "\t\tsuper.onCreate(savedInstanceState);\r\n" +
            "\t}\r\n" +
            "\t\r\n" +
            "\tprivate static String getAbsolutePath(File file) {\r\n" +
            "        return (file != null) ? file.getAbsolutePath() : null;\r\n" +
            "    }\r\n" +
            "\t\r\n" +
            "\tprivate static final int \tNUMBER_OF_SECONDS_TO_WAIT_FOR_NDK_DEBUGGER = 5;\r\n" +
            "\tprivate static boolean \t\tdbgOnce = false; // change to false to wait for the ndk debugger\r\n" +
            "\r\n" +
            "    private void parseCmdLineArguments() {\r\n" +
            "\t\tString arguments = this.getIntent().getStringExtra(\"arguments\");\r\n" +
            "\t\tif (arguments != null && arguments.length() > 0) {\r\n" +
            "\t\t\tString args[] = arguments.split(\" \");\r\n" +
            "\r\n" +
            "            sendActivityArguments(args);\r\n" +
            "        }\r\n" +
            "    }\r\n" +
            "\r\n" +
            "    private void loadNativeLibrary(String path)\r\n" +
            "\t{\r\n" +
            "\t\tSystem.load(path);\r\n" +
            "\t\t\r\n" +
            "\t\t// GDB takes a few seconds to attach to the application\r\n" +
            "\t\t// If you wish to debug on early initialization calls this code waits for GDB\r\n" +
            "\t\t// to attach (or 5 seconds, whichever comes first).\r\n" +
            "\t\t// - This should be optional, but eclipse doesn't allow you to pass parameters on\r\n" +
            "\t\t// activity start like Android Studio.\r\n" +
            "\t\t// - This code needs to be disabled for FINAL releases\r\n" +
            "\t\tif (dbgOnce == false) {\r\n" +
            "\t\t\t\r\n" +
            "\t\t\tfor (int i=0; i<NUMBER_OF_SECONDS_TO_WAIT_FOR_NDK_DEBUGGER; ++i) {\r\n" +
            "\t\t\t\ttry {\r\n" +
            "\t\t\t\t\t\r\n" +
            "\t\t\t\t\tLog.v(\"rage\", \"Sleeping for a second, waiting for debugger...\");\r\n" +
            "\t\t\t\t\tThread.sleep(1000);\r\n" +
            "\t\t\t\t\tif (isNativeDebuggerAttached())  {\r\n" +
            "\t\t\t\t\t\t// Debugger attached on the native side!\r\n" +
            "\t\t\t\t\t\tbreak;\r\n" +
            "\t\t\t\t\t}\r\n" +
            "\t\t\t\t} catch (InterruptedException e) {\r\n" +
            "\t\t\t\t\t\r\n" +
            "\t\t\t\t\te.printStackTrace();\r\n" +
            "\t\t\t\t}\r\n" +
            "\t\t\t}\r\n" +
            "\t\t\tdbgOnce = true;\r\n" +
            "\t\t}\r\n" +
            "\t}\r\n" +
            "\r\n" +
            "    @Override\r\n" +
            "\tprotected void onNewIntent(Intent intent) {\r\n" +
            "\t\tsuper.onNewIntent(intent);\r\n" +
            "\t\tsetIntent(intent);\r\n" +
            "\t}\r\n" +
            "\t\r\n" +
            "\t@Override\r\n" +
            "\tprotected void onDestroy() {\r\n" +
            "\t\tsuper.onDestroy();\r\n" +
            "\t\tonNativeDestroy();\r\n" +
            "\t}\r\n" +
            "\t\r\n" +
            "\t@Override\r\n" +
            "\tprotected void onStart() {\r\n" +
            "\t\tsuper.onStart();\r\n" +
            "\t\tonNativeStart();\r\n" +
            "\t}\r\n" +
            "\t\r\n" +
            "\t@Override\r\n" +
            "\tprotected void onStop() {\r\n" +
            "\t\tsuper.onStop();\r\n" +
            "\t\tonNativeStop();\r\n" +
            "\t}\r\n" +
            "\t\r\n" +
            "\t@Override\r\n" +
            "\tprotected void onPause() {\r\n" +
            "\t\tsuper.onPause();\r\n" +
            "\t\tonNativePause();\r\n" +
            "\t}\r\n" +
            "\t\r\n" +
            "\t@Override \r\n" +
            "\tprotected void onResume() {\r\n" +
            "\t\tsuper.onResume();\r\n" +
            "\t\tonNativeResume();\r\n" +
            "\t}\r\n" +
            "\t\r\n" +
            "\t@Override \r\n" +
            "\tpublic void onWindowFocusChanged(boolean hasFocus) {\r\n" +
            "\t\tsuper.onWindowFocusChanged(hasFocus);\r\n" +
            "\t\tonNativeFocusChanged(hasFocus);\r\n" +
            "\t\tif (hasFocus) {\r\n" +
            "\t\t\tSetImmersiveFullscreen();\r\n" +
            "\t\t}\r\n" +
            "\t};\r\n" +
            "\t\r\n" +
            "\t@Override\r\n" +
            "\tpublic void onConfigurationChanged(Configuration newConfig) {\r\n" +
            "\t\tint flags = 0;\r\n" +
            "\t\t\r\n" +
            "\t\tsuper.onConfigurationChanged(newConfig);\r\n" +
            "\t\tonNativeConfigChanged(flags);\r\n" +
            "\t};\r\n" +
            "\r\n" +
            "\t@Override\r\n" +
            "\tpublic void surfaceCreated(SurfaceHolder holder) {\r\n" +
            "\t\tmCurrentSurfaceHolder = holder;\t\t\r\n" +
            "\t\tonNativeSurfaceCreated(holder.getSurface());\r\n" +
            "\t}\r\n" +
            "\t\r\n" +
            "\t@Override\r\n" +
            "\tpublic void surfaceChanged(SurfaceHolder holder, int format, int width, int height) {\r\n" +
            "\t\tmCurrentSurfaceHolder = holder;\r\n" +
            "\t\tonNativeSurfaceChanged(holder.getSurface(), format, width, height);\r\n" +
            "\t}\r\n" +
            "\r\n" +
            "\t@Override\r\n" +
            "\tpublic void surfaceDestroyed(SurfaceHolder holder) {\r\n" +
            "\t\tmCurrentSurfaceHolder = holder;\t\t\r\n" +
            "\t\tonNativeSurfaceDestroyed(holder.getSurface());\r\n" +
            "\t}\r\n" +
            "\r\n" +
            "\t@Override\r\n" +
            "\tpublic void surfaceRedrawNeeded(SurfaceHolder holder) {\r\n" +
            "\t\tmCurrentSurfaceHolder = holder;\r\n" +
            "\t}\r\n" +
            "\t\r\n" +
            "\tfinal String TAG = \"rage\";\r\n" +
            "\t@TargetApi(Build.VERSION_CODES.KITKAT)\r\n" +
            "\tpublic void SetImmersiveFullscreen() {\r\n" +
            "\t\t \r\n" +
            "        // The UI options currently enabled are represented by a bitfield.\r\n" +
            "        // getSystemUiVisibility() gives us that bitfield.\r\n" +
            "        int uiOptions = getWindow().getDecorView().getSystemUiVisibility();\r\n" +
            "        int newUiOptions = uiOptions;\r\n" +
            "        //boolean isImmersiveModeEnabled = ((uiOptions | View.SYSTEM_UI_FLAG_IMMERSIVE_STICKY) == uiOptions);\r\n" +
            " \r\n" +
            "        // Navigation bar hiding:  Backwards compatible to ICS.\r\n" +
            "        if (Build.VERSION.SDK_INT >= 14) {\r\n" +
            "            newUiOptions |= View.SYSTEM_UI_FLAG_HIDE_NAVIGATION;\r\n" +
            "        }\r\n" +
            " \r\n" +
            "        // Status bar hiding: Backwards compatible to Jellybean\r\n" +
            "        if (Build.VERSION.SDK_INT >= 16) {\r\n" +
            "            newUiOptions |= View.SYSTEM_UI_FLAG_FULLSCREEN;\r\n" +
            "        }\r\n" +
            " \r\n" +
            "        // Immersive mode: Backward compatible to KitKat.\r\n" +
            "        // Note that this flag doesn't do anything by itself, it only augments the behavior\r\n" +
            "        // of HIDE_NAVIGATION and FLAG_FULLSCREEN.  For the purposes of this sample\r\n" +
            "        // all three flags are being toggled together.\r\n" +
            "        // Note that there are two immersive mode UI flags, one of which is referred to as \"sticky\".\r\n" +
            "        // Sticky immersive mode differs in that it makes the navigation and status bars\r\n" +
            "        // semi-transparent, and the UI flag does not get cleared when the user interacts with\r\n" +
            "        // the screen.\r\n" +
            "        if (Build.VERSION.SDK_INT >= 18) {\r\n" +
            "            newUiOptions |= View.SYSTEM_UI_FLAG_IMMERSIVE_STICKY;\r\n" +
            "        }\r\n" +
            " \r\n" +
            "        getWindow().getDecorView().setSystemUiVisibility(newUiOptions);\r\n" +
            "    }\r\n" +
            "\t\r\n" +
            "\t@Override\r\n" +
            "\tpublic void onInputQueueCreated(InputQueue queue) {\r\n" +
            "\t\tmInputQueue = queue;\r\n" +
            "\t\tonNativeInputQueueCreated(queue);\r\n" +
            "\t}\r\n" +
            "\t\r\n" +
            "\t@Override\r\n" +
            "\tpublic void onInputQueueDestroyed(InputQueue queue) {\r\n" +
            "\t\tonNativeInputQueueDestroyed(queue);\r\n" +
            "\t\tmInputQueue = null;\r\n" +
            "\t}\r\n" +
            "}";
    }
} // ProjectGenerator.Exporters
