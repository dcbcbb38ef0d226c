/*
 * Pulls a native target ID out of an Xcode project directory by scanning its project.pbxproj as
 * plain text. The first line containing "targets = (" marks the list, and the method returns the
 * first word of the line after it, with tabs removed. A missing directory, a missing file or no
 * matching line all yield "INVALID".
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace ProjectGenerator.Exporters
{
    class XCodeProjectParser
    {
        static public string GetNativeTargetIDForProject(string _projectDirectory)
        {
            if (Directory.Exists(_projectDirectory))
            {
                // The path is joined with a backslash; for example, "Game.xcodeproj" becomes
                // "Game.xcodeproj\project.pbxproj".
                string filename = _projectDirectory + "\\project.pbxproj";
                if (File.Exists(filename))
                {
                    using (StreamReader reader = new StreamReader(filename))
                    {
                        if (reader != null)
                        {
                            string line = string.Empty;
                            while (line != null)
                            {
                                line = reader.ReadLine();
                                if (line != null)
                                {
                                    if (line.Contains("targets = ("))
                                    {
                                        line = reader.ReadLine();
                                        // Only tabs are stripped before splitting on spaces, so
                                        // the next line must be indented with tabs for the ID to
                                        // land in words[0].
                                        line = line.Replace("\t", "");
                                        string[] words = line.Split(' ');
                                        if (words.Count() > 0)
                                        {
                                            //the first word will contain the NativeTargetID
                                            return words[0];
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Callers get the string "INVALID" rather than null when nothing is found.
            return "INVALID";
        }
    }
}
