/*
 * Builds the launch image set of an iOS app: it picks source images by pixel size, copies them and
 * writes the asset catalog's contents JSON. The constructor fills the entry list only for
 * Platform.IOS, and each entry's source file is looked up straight away by scanning
 * IOSLaunchImageFolder for an image of that exact width and height. PreDetermineExportedFiles can
 * then report the destination paths before anything is written. Export copies the found images
 * into LaunchImageDirectory, writes the JSON to LaunchImageContentsFilePath and empties the entry
 * list, so each object supports one export.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;
using RSG.Base.Logging.Universal;

using LitJson;
using ProjectGenerator.Independent;

namespace ProjectGenerator.Exporters
{
    /// <summary>
    /// The launch image set of an iOS app, the sibling of XCodeAppIconSetExporter: entries are
    /// resolved to the images of the target's IOSLaunchImageFolder when the object is built. Export
    /// then copies those images and writes the contents JSON.
    /// </summary>
    public class XCodeLaunchImageExporter
    {
        private IUniversalLog Log;
        private Platform TargetPlatform;
        private string LaunchImageDirectory;
        private string LaunchImageContentsFilePath;

        /// <summary>
        /// Source folder searched for images, taken from the target's Xcode settings;
        /// LaunchImageDirectory is where the copies go.
        /// </summary>
        private string LaunchImageResourceDirectory;

        /// <summary>
        /// Holds ten entries for iOS and none for any other platform; Export clears it.
        /// </summary>
        private List<ImageEntry> entries = new List<ImageEntry>();

        private static readonly string IPHONE_IDENTIFIER = "iphone";
        private static readonly string IPAD_IDENTIFIER = "ipad";
        private static readonly string PORTRAIT = "portrait";
        private static readonly string LANDSCAPE = "landscape";

        /// <summary>
        /// One slot of the contents JSON; filePath is the matched source image, or empty when none
        /// was found.
        /// </summary>
        private class ImageEntry
        {
            public ImageEntry(string _idiom, string _orientation, string _subtype, string _minimumSystemVersion, int _mag, int _width, int _height, string _filePath)
            {
                idiom = _idiom;
                orientation = _orientation;
                subtype = _subtype;
                minimumSystemVersion = _minimumSystemVersion;
                mag = _mag;
                width = _width;
                height = _height;
                filePath = _filePath;
            }
            public string idiom;
            public string orientation;
            public string subtype;
            public string minimumSystemVersion;
            public string filePath;
            public int mag;
            public int width;
            public int height;
        }

        public XCodeLaunchImageExporter(IUniversalLog _Log, Target _target, Platform _platform, string _launchImageDirectory, string _launchImageContentsFilePath)
        {
            Log = _Log;
            TargetPlatform = _platform;
            LaunchImageDirectory = _launchImageDirectory;
            LaunchImageContentsFilePath = _launchImageContentsFilePath;

            // Read before the platform check, so the target's XCodeSettings must be set even for
            // non-iOS platforms.
            LaunchImageResourceDirectory = _target.XCodeSettings.IOSLaunchImageFolder;

            // Launch images are an iOS thing; other platforms get an empty set.
            if (_platform == Platform.IOS)
            {
                // Each entry triggers its own folder scan, so building an iOS exporter scans the
                // folder ten times; landscape entries swap the sizes, e.g. 1242x2208 portrait and
                // 2208x1242 landscape.
                entries.Add(new ImageEntry(IPHONE_IDENTIFIER, PORTRAIT, "2436h", "11.0", 3, 1125, 2436, GetFilePathForSize(1125, 2436)));
                entries.Add(new ImageEntry(IPHONE_IDENTIFIER, PORTRAIT, "736h", "8.0", 3, 1242, 2208, GetFilePathForSize(1242, 2208)));
                entries.Add(new ImageEntry(IPHONE_IDENTIFIER, LANDSCAPE, "736h", "8.0", 3, 2208, 1242, GetFilePathForSize(2208, 1242)));
                entries.Add(new ImageEntry(IPHONE_IDENTIFIER, PORTRAIT, "667h", "8.0", 2, 750, 1334, GetFilePathForSize(750, 1334)));
                entries.Add(new ImageEntry(IPHONE_IDENTIFIER, PORTRAIT, null, "7.0", 2, 640, 960, GetFilePathForSize(640, 960)));
                entries.Add(new ImageEntry(IPHONE_IDENTIFIER, PORTRAIT, "retina4", "7.0", 2, 640, 1136, GetFilePathForSize(640, 1136)));
                entries.Add(new ImageEntry(IPAD_IDENTIFIER, PORTRAIT, null, "7.0", 1, 768, 1024, GetFilePathForSize(768, 1024)));
                entries.Add(new ImageEntry(IPAD_IDENTIFIER, LANDSCAPE, null, "7.0", 1, 1024, 768, GetFilePathForSize(1024, 768)));
                entries.Add(new ImageEntry(IPAD_IDENTIFIER, PORTRAIT, null, "7.0", 2, 1536, 2048, GetFilePathForSize(1536, 2048)));
                entries.Add(new ImageEntry(IPAD_IDENTIFIER, LANDSCAPE, null, "7.0", 2, 2048, 1536, GetFilePathForSize(2048, 1536)));
            }
        }

        /// <summary>
        /// Entries with no source image add no file; destination paths are deduplicated.
        /// </summary>
        public void PreDetermineExportedFiles(ICollection<ExportedFile> o_filenames)
        {
            foreach (ImageEntry entry in entries)
            {
                // An empty path means no source image matched, so nothing will be copied for this
                // slot.
                if (entry.filePath != string.Empty)
                {
                    string destFilePath = Path.Combine(this.LaunchImageDirectory, Path.GetFileName(entry.filePath));
                    // Skips a destination already in the collection, whether this loop or another
                    // caller added it.
                    if (!o_filenames.Any(a => a.fileName == destFilePath))
                    {
                        o_filenames.Add(new ExportedFile(destFilePath));
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first file in the directory whose image is _width by _height pixels, or
        /// empty when no folder is set or nothing matches; the missing-size message is logged only
        /// when the folder exists.
        /// </summary>
        private string GetFilePathForSize(int _width, int _height)
        {
            if (string.IsNullOrEmpty(LaunchImageResourceDirectory))
            {
                return string.Empty;
            }

            if (Directory.Exists(LaunchImageResourceDirectory))
            {
                // When two files have the same size, the order Directory.GetFiles returns decides
                // which one wins.
                foreach (string fileName in Directory.GetFiles(LaunchImageResourceDirectory))
                {
                    // Every file in the folder is opened as an image; a file that is not a
                    // readable image makes FromStream throw out of the constructor.
                    using (var filestream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                    using (var image = System.Drawing.Image.FromStream(filestream, false, false))
                    {
                        // Sizes are truncated to int before comparing, so only an exact match
                        // counts.
                        if (((int)image.PhysicalDimension.Width == _width) && ((int)image.PhysicalDimension.Height == _height))
                        {
                            return fileName;
                        }
                    }
                }

                // Only reached when the folder exists but no file matched; an unset folder returns
                // empty at 699 without any message.
                Log.Message("XCodeLaunchImageExporter : Missing image asset for {0}x{1} launch image?!", _width, _height);
            }

            return string.Empty;
        }

        public void Export(IUniversalLog Log, Target _target, ICollection<ExportedFile> o_filenamesExported)
        {
            var writer = new JsonWriter();
            writer.PrettyPrint = true;

            writer.WriteObjectStart();

            writer.WritePropertyName("images");
            writer.WriteArrayStart();
            foreach (ImageEntry entry in entries)
            {
                writer.WriteObjectStart();
                writer.WritePropertyName("orientation");
                writer.Write(entry.orientation);
                writer.WritePropertyName("idiom");
                writer.Write(entry.idiom);
                writer.WritePropertyName("extent");
                // Every entry is written as full-screen.
                writer.Write("full-screen");
                writer.WritePropertyName("minimum-system-version");
                writer.Write(entry.minimumSystemVersion);
                // A null subtype leaves out the key instead of writing a null value.
                if (entry.subtype != null)
                {
                    writer.WritePropertyName("subtype");
                    writer.Write(entry.subtype);
                }
                writer.WritePropertyName("scale");
                // The magnification becomes the scale string, e.g. 3 gives "3x".
                writer.Write(entry.mag.ToString() + "x");

                // Slots without a source image still appear in the JSON, just with no filename
                // key.
                if (entry.filePath != string.Empty)
                {
                    string fileName = Path.GetFileName(entry.filePath);
                    writer.WritePropertyName("filename");
                    writer.Write(fileName);

                    string destFilePath = Path.Combine(this.LaunchImageDirectory, fileName);
                    // Overwrites any earlier copy at the same destination.
                    File.Copy(entry.filePath, destFilePath, true);
                    // Clears the read-only flag on the copy so a later run can overwrite it.
                    File.SetAttributes(destFilePath, File.GetAttributes(destFilePath) & ~FileAttributes.ReadOnly);

                    if (!o_filenamesExported.Any(a => a.fileName == destFilePath))
                    {
                        o_filenamesExported.Add(new ExportedFile(destFilePath));
                    }
                }

                writer.WriteObjectEnd();
            }
            writer.WriteArrayEnd();

            writer.WritePropertyName("info");
            writer.WriteObjectStart();
            writer.WritePropertyName("version");
            writer.Write(1);
            writer.WritePropertyName("author");
            writer.Write("xcode");
            writer.WriteObjectEnd();
            writer.WriteObjectEnd();

            // The JSON text is written with a trailing newline.
            File.WriteAllText(LaunchImageContentsFilePath, writer.ToString() + System.Environment.NewLine);

            // After this, a second Export on the same object writes an empty images array and
            // copies nothing.
            entries.Clear();
            // The contents file is added without the duplicate check the images get.
            o_filenamesExported.Add(new ExportedFile(LaunchImageContentsFilePath));
        }
    }
}
