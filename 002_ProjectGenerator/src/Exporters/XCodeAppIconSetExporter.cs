/*
 * Builds an Xcode app icon set. The constructor fixes a list of icon slots (idiom, point size,
 * scale) for iOS, or mac slots for any other platform. For each slot it searches the configured
 * icon folder for an image whose pixel width and height equal size times scale.
 * PreDetermineExportedFiles reports the copy destinations without touching the disk. Export writes
 * Contents.json for every slot, copies each matched image into the icon set directory, clears its
 * read-only flag and records the copies and the contents file. It then empties the slot list, so
 * later calls on the same instance see no slots.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Drawing;
using RSG.Base.Logging.Universal;
using RSG.Base.Logging;  

using LitJson;
using ProjectGenerator.Independent;  

    namespace ProjectGenerator.Exporters
{
    public class XCodeAppIconSetExporter
    {
        private IUniversalLog Log;
        private Platform TargetPlatform;
        private string AppIconSetDirectory;
        private string AppIconSetContentsFilePath; 

        /// <summary>
        /// Folder searched for source images; an empty string leaves every slot without a file.
        /// </summary>
        private string AppIconResourceDirectory;

        /// <summary>
        /// Filled by the constructor in the order the slots appear in Contents.json; Export clears
        /// it at the end.
        /// </summary>
        private List<ImageEntry> entries = new List<ImageEntry>();

        private static readonly string IPHONE_IDENTIFIER = "iphone";
        private static readonly string IPAD_IDENTIFIER = "ipad";
        private static readonly string MAC_IDENTIFIER = "mac";
        private static readonly string IOS_MARKETING_IDENTIFIER = "ios-marketing";


        /// <summary>
        /// One slot: pixels is the point size written as "size" (possibly fractional), mag is the
        /// scale and filePath is the matched source image, or empty when none matched.
        /// </summary>
        private class ImageEntry
        {
            public ImageEntry(string _idiom, float _pixels, int _mag, string _filePath)
            {
                idiom = _idiom;
                pixels = _pixels;
                mag = _mag;
                filePath = _filePath;
            }
            public string idiom;
            public string filePath;
            public float pixels;
            public int mag;
        }

        public XCodeAppIconSetExporter(IUniversalLog _Log, Target _target, Platform _platform, string _appIconSetDirectory, string _appIconSetContentsFilePath)
        {
            XCodeSettings xCodeSettings = _target.XCodeSettings;
            Log=_Log;
            TargetPlatform = _platform;
            AppIconSetDirectory = _appIconSetDirectory;
            AppIconSetContentsFilePath = _appIconSetContentsFilePath;
            
            // Must be set before the entries are built, because every GetFilePathForSize call
            // below reads it. Each lookup reopens every file in the folder.
            AppIconResourceDirectory = xCodeSettings.IOSAppIconFolder;

            if (_platform == Platform.IOS)
            {
                entries.Add(new ImageEntry(IPHONE_IDENTIFIER, 29.0f, 1, GetFilePathForSize(29, 1)));
                entries.Add(new ImageEntry(IPHONE_IDENTIFIER, 29.0f, 2, GetFilePathForSize(29, 2)));
                entries.Add(new ImageEntry(IPHONE_IDENTIFIER, 29.0f, 3, GetFilePathForSize(29, 3)));
                entries.Add(new ImageEntry(IPHONE_IDENTIFIER, 40.0f, 2, GetFilePathForSize(40, 2)));
                entries.Add(new ImageEntry(IPHONE_IDENTIFIER, 40.0f, 3, GetFilePathForSize(40, 3)));
                entries.Add(new ImageEntry(IPHONE_IDENTIFIER, 60.0f, 2, GetFilePathForSize(60, 2)));
                entries.Add(new ImageEntry(IPHONE_IDENTIFIER, 60.0f, 3, GetFilePathForSize(60, 3)));
                
                entries.Add(new ImageEntry(IPAD_IDENTIFIER, 29.0f, 1, GetFilePathForSize(29, 1)));
                entries.Add(new ImageEntry(IPAD_IDENTIFIER, 29.0f, 2, GetFilePathForSize(29, 2)));
                entries.Add(new ImageEntry(IPAD_IDENTIFIER, 40.0f, 1, GetFilePathForSize(40, 1)));
                entries.Add(new ImageEntry(IPAD_IDENTIFIER, 40.0f, 2, GetFilePathForSize(40, 2)));
                entries.Add(new ImageEntry(IPAD_IDENTIFIER, 76.0f, 1, GetFilePathForSize(76, 1)));
                entries.Add(new ImageEntry(IPAD_IDENTIFIER, 76.0f, 2, GetFilePathForSize(76, 2)));
                // 83.5 points at 2x is 167 pixels; the integer lookup cannot take 83.5, so it asks
                // for 167 at scale 1.
                entries.Add(new ImageEntry(IPAD_IDENTIFIER, 83.5f, 2, GetFilePathForSize(167, 1)));
                entries.Add(new ImageEntry(IOS_MARKETING_IDENTIFIER, 1024.0f, 1, GetFilePathForSize(1024, 1)));
            }
            else
            {
                // Every platform other than IOS gets only these five mac slots.
                entries.Add(new ImageEntry(MAC_IDENTIFIER, 128.0f, 2, GetFilePathForSize(128, 2)));
                entries.Add(new ImageEntry(MAC_IDENTIFIER, 256.0f, 1, GetFilePathForSize(256, 1)));
                entries.Add(new ImageEntry(MAC_IDENTIFIER, 256.0f, 2, GetFilePathForSize(256, 2)));
                entries.Add(new ImageEntry(MAC_IDENTIFIER, 512.0f, 1, GetFilePathForSize(512, 1)));
                entries.Add(new ImageEntry(MAC_IDENTIFIER, 512.0f, 2, GetFilePathForSize(512, 2)));
            }  
        }

        /// <summary>
        /// Uses the same destination rule as Export, the icon set directory + "\" + file name, and
        /// skips unmatched slots. Paths are compared exactly so a shared image is listed once; for
        /// example, iPhone and iPad 29 at 2x both need 58 px.
        /// </summary>
        public void PreDetermineExportedFiles(ICollection<ExportedFile> o_filenames)
        {
            foreach(ImageEntry entry in entries)
            {
                if (entry.filePath != string.Empty)
                {
                    string fileName = Path.GetFileName(entry.filePath);
                    string destFilePath = this.AppIconSetDirectory + @"\" + fileName;
                        
                    if (!o_filenames.Any((a) =>
                                {
                                    return a.fileName == destFilePath;
                                }))
                    {
                        o_filenames.Add(new ExportedFile(destFilePath));
                    }                                
                }
            }
        }

        /// <summary>
        /// Example: 40 at 2x targets 80 by 80. The first file in Directory.GetFiles order whose
        /// truncated width and height both equal the target wins. A missing match logs a message; a
        /// missing folder returns empty silently.
        /// </summary>
        private string GetFilePathForSize(int _pixels, int _mag)
        {
            if (AppIconResourceDirectory == string.Empty)
            {
                return string.Empty;
            }

            if (Directory.Exists(AppIconResourceDirectory))
            {
                string[] fileEntries = Directory.GetFiles(AppIconResourceDirectory);
                int pixelTarget = _pixels*_mag;
                foreach(string fileName in fileEntries)
                {
                    using(var filestream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                    {
                        using (var image = System.Drawing.Image.FromStream(filestream, false, false))
                        {
                            float width = image.PhysicalDimension.Width;
                            float height = image.PhysicalDimension.Height;
                            float horRes = image.HorizontalResolution;
                            float vertRes = image.VerticalResolution;
                        
                            if (((int)width == pixelTarget)&&((int)height == pixelTarget)) 
                            {
                                return fileName;
                            }                        
                        }
                    }
                }

                Log.Message("XCodeAppIconSetExporter : Missing image asset for {0}x{1} {2}x icon size?!", _pixels, _pixels, _mag );
            }

            return string.Empty;
        }

        public void Export(IUniversalLog Log, Target _target, ICollection<ExportedFile> o_filenamesExported)
        {
            string appIconFolder = _target.XCodeSettings.IOSAppIconFolder;
            
            var writer = new JsonWriter();
            writer.PrettyPrint = true;

            writer.WriteObjectStart();

            // Each slot becomes an object with idiom, size and scale, and filename only when an
            // image matched; unmatched slots are still listed.
            writer.WritePropertyName("images");
            writer.WriteArrayStart();
            foreach(ImageEntry entry in entries)
            {
                writer.WriteObjectStart();
                writer.WritePropertyName("idiom");
                writer.Write(entry.idiom);

                writer.WritePropertyName("size");
                // Invariant culture keeps the decimal point in values like "83.5x83.5" regardless
                // of machine locale.
                writer.Write(entry.pixels.ToString(System.Globalization.CultureInfo.InvariantCulture)+"x"+entry.pixels.ToString(System.Globalization.CultureInfo.InvariantCulture));
                
                writer.WritePropertyName("scale");
                // Scale is written as, for example, "2x".
                writer.Write(entry.mag.ToString()+"x");

                if (entry.filePath != string.Empty)
                {
                    string fileName = Path.GetFileName(entry.filePath);
                    
                    writer.WritePropertyName("filename");
                    writer.Write(fileName);
            
                                        
                    string destFilePath = this.AppIconSetDirectory + @"\" + fileName;
                        
                    ExportedFile file = new ExportedFile(destFilePath);
                    
                    // Overwrite is on, so an existing copy from an earlier run is replaced.
                    File.Copy(entry.filePath, destFilePath, true);  

                    // Warning! Make file writable! This means that essentially we will always overwrite the destination file in the above statement!
                    FileAttributes fa = File.GetAttributes(destFilePath);
                    fa &= ~FileAttributes.ReadOnly;
                    File.SetAttributes(destFilePath, fa);
                    
                    // Same exact-path check as PreDetermineExportedFiles, so an image shared by
                    // several slots is recorded once.
                    if (!o_filenamesExported.Any((a) =>
                                {
                                    return a.fileName == destFilePath;
                                }))
                    {
                        o_filenamesExported.Add(file);
                    }                                
                }
                
                writer.WriteObjectEnd();
            }
            writer.WriteArrayEnd();
            
            // Closing "info" object with version 1 and author "xcode".
            writer.WritePropertyName("info");
            writer.WriteObjectStart();
            writer.WritePropertyName("version");
            writer.Write(1);
            writer.WritePropertyName("author");
            writer.Write("xcode");
            
            writer.WriteObjectEnd();
            writer.WriteObjectEnd();

            
            string output = writer.ToString();

            ExportedFile outputFile = new ExportedFile(AppIconSetContentsFilePath);

            // FileMode.Create replaces any existing Contents.json, and FileShare.Read lets others
            // read it while it is being written.
            using (var file = new FileStream(AppIconSetContentsFilePath, FileMode.Create, FileAccess.Write, FileShare.Read))
            {
                StreamWriter filewriter = new StreamWriter(file);
                filewriter.WriteLine(output);
                filewriter.Close(); 
                file.Close(); 
            }   
            
            // After this, Export and PreDetermineExportedFiles on this instance have no slots to
            // process.
            entries.Clear();
            // The contents file is added without the duplicate check used for images.
            o_filenamesExported.Add(outputFile);
        }        
    }
}
