/*
 * Writes a fixed ProGuard rules template of comment lines only, so it adds no keep rules, to the
 * path returned by GetFilePath(). The StreamWriter is opened with append false, so any existing
 * file is overwritten on every export. Each WriteLine goes through the base class into _document,
 * and the using block flushes and closes the file before the method returns true. An I/O failure
 * throws rather than returning false.
 */
using System.IO;

namespace ProjectGenerator.Exporters
{
    public class AndroidProguardFileExporter : BaseFileExporter
    {
        public AndroidProguardFileExporter(string filePath)
            : base(filePath)
        {
        }

        public override bool Export(string filePath)
        {
            // The output path comes from GetFilePath(), not from the Export argument. Assigning
            // _document inside the using makes the base WriteLine target this writer, and the
            // writer is disposed when the block ends.
            using (_document = new StreamWriter(GetFilePath(), false))
            {
                WriteLine("# Add project specific ProGuard rules here.");
                WriteLine("# By default, the flags in this file are appended to flags specified");
                WriteLine("# in D:\\Android\\sdk/tools/proguard/proguard-android.txt");
                WriteLine("# You can edit the include path and order by changing the proguardFiles");
                WriteLine("# directive in build.gradle.");
                WriteLine("#");
                WriteLine("# For more details, see");
                WriteLine("# http://developer.android.com/guide/developing/tools/proguard.html");
                WriteLine("");
                WriteLine("# Add any project specific keep options here:");
                WriteLine("");
                WriteLine("# If your project uses WebView with JS, uncomment the following");
                WriteLine("# and specify the fully qualified class name to the JavaScript interface");
                WriteLine("# class:");
                WriteLine("#-keepclassmembers class fqcn.of.javascript.interface.for.webview {");
                WriteLine("# public *;");
                WriteLine("#}");
            }

            // Success is reported unconditionally; an I/O failure surfaces as an exception from
            // the StreamWriter instead.
            return true;
        }
    }
}
