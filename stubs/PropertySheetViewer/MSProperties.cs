// Stand-in for the in-house PropertySheetViewer library: reads the properties of an MSBuild
// property file such as Directory.Build.props and puts them into the environment.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace PropertySheetViewer
{
    public class MSProperties
    {
        private static readonly Regex PROPERTY_REFERENCE = new Regex(@"\$\(([A-Za-z_][A-Za-z0-9_\-]*)\)");

        private readonly List<KeyValuePair<String, String>> m_properties = new List<KeyValuePair<String, String>>();

        /// <summary>
        /// Finds fileName in directory or its nearest parent, as MSBuild finds Directory.Build.props,
        /// and reads the properties of its PropertyGroups in order. $(Name) is replaced by a
        /// property read before it, by MSBuildThisFileDirectory (with its trailing separator) or
        /// by the environment variable of that name. Null when there is no such file.
        /// </summary>
        public static MSProperties AutoLoad(String directory, String fileName)
        {
            for (DirectoryInfo dir = new DirectoryInfo(directory); dir != null; dir = dir.Parent)
            {
                String path = Path.Combine(dir.FullName, fileName);
                if (File.Exists(path))
                {
                    return Load(path);
                }
            }
            return null;
        }

        private static MSProperties Load(String path)
        {
            MSProperties result = new MSProperties();
            Dictionary<String, String> values = new Dictionary<String, String>(StringComparer.OrdinalIgnoreCase)
            {
                { "MSBuildThisFileDirectory", Path.GetDirectoryName(path) + Path.DirectorySeparatorChar },
                { "MSBuildThisFile", Path.GetFileName(path) },
                { "MSBuildThisFileFullPath", path },
            };
            XDocument doc = XDocument.Load(path);
            foreach (XElement property in doc.Root.Elements().Where(e => e.Name.LocalName == "PropertyGroup").SelectMany(g => g.Elements()))
            {
                String value = PROPERTY_REFERENCE.Replace(property.Value.Trim(), m =>
                {
                    String known;
                    return values.TryGetValue(m.Groups[1].Value, out known) ? known : (Environment.GetEnvironmentVariable(m.Groups[1].Value) ?? String.Empty);
                });
                values[property.Name.LocalName] = value;
                result.m_properties.Add(new KeyValuePair<String, String>(property.Name.LocalName, value));
            }
            return result;
        }

        /// <summary>
        /// Sets every property as an environment variable of this process.
        /// </summary>
        public void AddToEnvironment()
        {
            foreach (KeyValuePair<String, String> property in m_properties)
            {
                Environment.SetEnvironmentVariable(property.Key, property.Value);
            }
        }
    }
}
