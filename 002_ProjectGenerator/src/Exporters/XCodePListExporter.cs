/*
 * Writes an Info.plist as XML with Apple's plist doctype, one key element and one value element at
 * a time, using a fixed order of bundle keys. Empty values in PListConfig or XCodeSettings fall
 * back to fixed defaults. The project type decides the package type and the icon keys. The
 * platform decides whether the iOS keys (minimum OS, iPhone requirement, orientations) or the
 * macOS minimum system version key are written. The two private writers produce every key/string
 * pair and key/array pair.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

using ProjectGenerator.Independent;

namespace ProjectGenerator.Exporters
{
    /// <summary>
    /// Writes the Info.plist of an Xcode or VS-for-iOS target from its PList configuration (the
    /// IOSPList_* scratch values) and its Xcode settings.
    /// </summary>
    public static class XCodePListExporter
    {
        /// <summary>
        /// The bundle values of the plist; an empty value takes the Xcode default.
        /// </summary>
        public class PListConfig
        {
            /// <summary>
            /// A null or empty value here does not leave its key out; Export writes that key's
            /// default instead.
            /// </summary>
            public PListConfig(String cfBundleDevelopmentRegion, String cfBundleExecutable, String cfBundleIdentifier,
                String cfBundleInfoDictionaryVersion, String cfBundlePackageType, String cfBundleShortVersionString,
                String cfBundleSignature, String cfBundleVersion, String cfBundleName, String cfBundleTypeRole,
                String cfBundleURLName, ICollection<String> cfBundleURLSchemes)
            {
                CFBundleDevelopmentRegion = cfBundleDevelopmentRegion;
                CFBundleExecutable = cfBundleExecutable;
                CFBundleIdentifier = cfBundleIdentifier;
                CFBundleInfoDictionaryVersion = cfBundleInfoDictionaryVersion;
                CFBundlePackageType = cfBundlePackageType;
                CFBundleShortVersionString = cfBundleShortVersionString;
                CFBundleSignature = cfBundleSignature;
                CFBundleVersion = cfBundleVersion;
                CFBundleName = cfBundleName;
                CFBundleTypeRole = cfBundleTypeRole;
                CFBundleURLName = cfBundleURLName;
                CFBundleURLSchemes = cfBundleURLSchemes;
            }

            public String CFBundleDevelopmentRegion;
            public String CFBundleExecutable;
            public String CFBundleIdentifier;
            public String CFBundleInfoDictionaryVersion;
            public String CFBundlePackageType;
            public String CFBundleShortVersionString;
            public String CFBundleSignature;
            public String CFBundleVersion;
            public String CFBundleName;
            public String CFBundleTypeRole;
            public String CFBundleURLName;
            /// <summary>
            /// May be null; Export then writes an empty schemes array, but only if a URL name is
            /// set.
            /// </summary>
            public ICollection<String> CFBundleURLSchemes;
        }

        /// <summary>
        /// Maps orientation setting names to the UIKit constants the plist needs; names missing
        /// from this table are dropped, not written.
        /// </summary>
        private static readonly Dictionary<String, String> ORIENTATIONS = new Dictionary<String, String>
        {
            { "Portrait", "UIInterfaceOrientationPortrait" },
            { "PortraitUpsideDown", "UIInterfaceOrientationPortraitUpsideDown" },
            { "LandscapeLeft", "UIInterfaceOrientationLandscapeLeft" },
            { "LandscapeRight", "UIInterfaceOrientationLandscapeRight" },
        };

        /// <summary>
        /// Writes the plist to targetFilePath and records that path in filenamesExported; with
        /// verify the path is recorded only if the file is there afterwards.
        /// </summary>
        public static bool Export(XCodeSettings settings, ProjectType.StandardValues projectType, Platform platform, String targetFilePath,
            PListConfig config, ICollection<ExportedFile> filenamesExported, bool verify)
        {
            // Only Exe and App projects get the APPL package type and the icon keys.
            bool app = projectType == ProjectType.StandardValues.Exe || projectType == ProjectType.StandardValues.App;
            bool ios = platform == Platform.IOS;

            // Tab indentation and UTF-8 without a byte order mark.
            XmlWriterSettings writerSettings = new XmlWriterSettings { Indent = true, IndentChars = "\t", Encoding = new UTF8Encoding(false) };
            // The file is created or overwritten here and closed when the using block ends, before
            // the existence check below.
            using (XmlWriter writer = XmlWriter.Create(targetFilePath, writerSettings))
            {
                writer.WriteStartDocument();
                writer.WriteDocType("plist", "-//Apple//DTD PLIST 1.0//EN", "http://www.apple.com/DTDs/PropertyList-1.0.dtd", null);
                writer.WriteStartElement("plist");
                writer.WriteAttributeString("version", "1.0");
                writer.WriteStartElement("dict");

                // Each call writes a key and a string; for example, an empty CFBundleVersion is
                // written as "1".
                WriteString(writer, "CFBundleDevelopmentRegion", config.CFBundleDevelopmentRegion, "en");
                // The display name comes from the Xcode settings, not from PListConfig.
                WriteString(writer, "CFBundleDisplayName", settings.IOSProductName, "$(PRODUCT_NAME)");
                WriteString(writer, "CFBundleExecutable", config.CFBundleExecutable, "$(EXECUTABLE_NAME)");
                WriteString(writer, "CFBundleIdentifier", config.CFBundleIdentifier, "$(PRODUCT_BUNDLE_IDENTIFIER)");
                WriteString(writer, "CFBundleInfoDictionaryVersion", config.CFBundleInfoDictionaryVersion, "6.0");
                WriteString(writer, "CFBundleName", config.CFBundleName, "$(PRODUCT_NAME)");
                // Any project type other than Exe or App is written as FMWK unless the config
                // names a type.
                WriteString(writer, "CFBundlePackageType", config.CFBundlePackageType, app ? "APPL" : "FMWK");
                WriteString(writer, "CFBundleShortVersionString", config.CFBundleShortVersionString, "1.0");
                WriteString(writer, "CFBundleSignature", config.CFBundleSignature, "????");
                WriteString(writer, "CFBundleVersion", config.CFBundleVersion, "1");

                // The URL types block is written only when a URL name or at least one scheme is
                // given, and the role and name then get their own defaults.
                if (!String.IsNullOrEmpty(config.CFBundleURLName) || (config.CFBundleURLSchemes != null && config.CFBundleURLSchemes.Any()))
                {
                    writer.WriteElementString("key", "CFBundleURLTypes");
                    writer.WriteStartElement("array");
                    writer.WriteStartElement("dict");
                    WriteString(writer, "CFBundleTypeRole", config.CFBundleTypeRole, "Editor");
                    WriteString(writer, "CFBundleURLName", config.CFBundleURLName, "$(PRODUCT_BUNDLE_IDENTIFIER)");
                    WriteArray(writer, "CFBundleURLSchemes", config.CFBundleURLSchemes ?? new String[0]);
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }

                // LanguageCodes must not be null; an empty list writes no localizations key.
                if (settings.LanguageCodes.Any())
                {
                    WriteArray(writer, "CFBundleLocalizations", settings.LanguageCodes);
                }

                if (ios)
                {
                    WriteString(writer, "MinimumOSVersion", settings.IOSDeploymentTarget, "7.0");
                    writer.WriteElementString("key", "LSRequiresIPhoneOS");
                    // The plist boolean is an empty true element.
                    writer.WriteStartElement("true");
                    writer.WriteEndElement();
                }
                else
                {
                    WriteString(writer, "LSMinimumSystemVersion", settings.OSXDeploymentTarget, "10.10");
                }

                if (app)
                {
                    // These values are literal, so the null defaults are never used.
                    WriteString(writer, "CFBundleIconName", "AppIcon", null);
                    // Uses the same folder setting that XCodeLaunchImageExporter reads.
                    if (ios && !String.IsNullOrEmpty(settings.IOSLaunchImageFolder))
                    {
                        WriteString(writer, "UILaunchImageFile", "LaunchImage", null);
                    }
                }

                if (ios)
                {
                    // e.g. ["LandscapeLeft", "Sideways"] writes only
                    // UIInterfaceOrientationLandscapeLeft; the iPad list is filtered the same way.
                    WriteArray(writer, "UISupportedInterfaceOrientations", settings.OrientationsIPhone.Where(o => ORIENTATIONS.ContainsKey(o)).Select(o => ORIENTATIONS[o]));
                    WriteArray(writer, "UISupportedInterfaceOrientations~ipad", settings.OrientationsIPad.Where(o => ORIENTATIONS.ContainsKey(o)).Select(o => ORIENTATIONS[o]));
                }

                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }

            // With verify, a missing file returns false without recording the path; without verify
            // the path is always recorded.
            if (verify && !File.Exists(targetFilePath))
            {
                return false;
            }
            filenamesExported.Add(new ExportedFile(targetFilePath));
            return true;
        }

        private static void WriteString(XmlWriter writer, String key, String value, String defaultValue)
        {
            writer.WriteElementString("key", key);
            // Null or empty values take the default, and a null default gives an empty string
            // element.
            writer.WriteElementString("string", String.IsNullOrEmpty(value) ? defaultValue : value);
        }

        private static void WriteArray(XmlWriter writer, String key, IEnumerable<String> values)
        {
            writer.WriteElementString("key", key);
            writer.WriteStartElement("array");
            // An empty sequence still writes the key, followed by an empty array.
            foreach (String value in values)
            {
                writer.WriteElementString("string", value);
            }
            writer.WriteEndElement();
        }
    }
}
