using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using LitJson;
using System.Text.RegularExpressions;
using System.Diagnostics;

namespace ProjectGenerator.Independent
{
    [Serializable, DebuggerDisplay("{Path}")]
    public class ProjectFile
    {
        #region Fields
        /// <summary>
        /// Matches a trailing "(key=value)" group, as in "foo.cpp(noltcg=true)", capturing the rest
        /// of the name, the key and the value.
        /// </summary>
        private static readonly Regex FilenameWithSettingsRegex = new Regex(@"^(.*)\(([^\)]*)=([^\)]*)\)$");
        #endregion // Fields

        #region Constructor

        public ProjectFile() : this(String.Empty)
        {
        }

        public ProjectFile(String fullPath, String pch = "", IEnumerable<String> exclusions = null, String parserDir = null)
        {
            this.CustomCommand = new Dictionary<Platform, CustomCommand>();
            this.ExcludedPlatforms = new List<Platform>();
            this.ExcludedConfigurations = new List<String>();
            this.ChildNodes = new List<KeyValuePair<String, String>>();

            String workingPath = fullPath;

            if (exclusions != null)
            {
                // An underscore in an exclusion reads as a space. A name that parses as a
                // Platform, ignoring case, excludes that platform; any other name is taken as an
                // excluded configuration.
                IEnumerable<String> replacedExclusions = exclusions.Select(
                    ( e ) => { return e.Replace( '_', ' ' ); } );
                foreach (String rawExclusion in replacedExclusions)
                {
                    Platform parsedValue;
                    if (Enum.TryParse(rawExclusion, true, out parsedValue))
                    {
                        this.ExcludedPlatforms.Add(parsedValue);
                    }
                    else
                    {
                        this.ExcludedConfigurations.Add(rawExclusion);
                    }
                }
            }
            
            // Suitable for LTCG unless we say otherwise!
            this.SuitableForLtcg = true;

            // Parse the filename for per-file options...
            Boolean searchingForOptions = false;
            // Options are stripped from the end one at a time, so "a.cpp(x=1)(y=2)" records y
            // before x and leaves the path "a.cpp".
            do
            {
                Match m = FilenameWithSettingsRegex.Match(workingPath);
                searchingForOptions = m.Success && m.Groups.Count == 4;
                if (searchingForOptions)
                {
                    workingPath = m.Groups[1].Value;
                    String command = m.Groups[2].Value;
                    String arg = m.Groups[3].Value;
                    // noltcg is applied as a flag and is never stored in ChildNodes; any value
                    // other than "true" leaves the file suitable for LTCG.
                    if (command.Equals("noltcg", StringComparison.OrdinalIgnoreCase))
                    {
                        if (arg.Equals("true", StringComparison.OrdinalIgnoreCase))
                        {
                            // Not suitable for LTCG
                            this.SuitableForLtcg = false;
                        }
                        // If something else gets put after the no LTCG we do nothing
                        // with it. For possible future expansion and compatibility.
                    }
                    else
                    {
                        // Now that we know it's a valid thing, we can store it in nodes.
                        KeyValuePair<String, String> node = new KeyValuePair<string, string>(command, arg);
                        this.ChildNodes.Add(node);
                    }
                }

            } while (searchingForOptions == true);

            // Put the modified filename back into the file.
            this.Path = workingPath;

            this.Excluded = false;
            this.Parse = false;
            this.Custom = false;
            this.UnityDesignation = null;
            this.Unity = false;
            this.ParserDir = parserDir;

            // Set the precompiled header status
            // Generally these are overwritten at certain points
            // except when they are specified at the file level
            // but they are left blank or non-set for all other setting
            // types.
            if (pch == Makefile.PCH_CREATE)
            {
                // By default when the PCH is being created we want this
                // to be cleared but explicitly set.
                this.ForcedIncludeFiles = String.Empty;
                // Creating the PCH sets these to empty strings, which means set and cleared, while
                // null means leave the setting as it is.
                this.AdditionalIncludeDirectories = String.Empty;
                this.PrecompiledHeader = pch;
            }
            else if (pch == Makefile.PCH_USE)
            {
                // By default when the PCH is being used we want this
                // not to be changed.
                this.ForcedIncludeFiles = null;
                this.AdditionalIncludeDirectories = null;
                this.PrecompiledHeader = pch;
            }
            else
            {
                // The default PCH state is that the setting isn't to be changed.
                this.ForcedIncludeFiles = null;
                this.AdditionalIncludeDirectories = null;
                this.PrecompiledHeader = null;
            }
        }
        #endregion // Constructor

        #region Properties
        public String Path
        {
            get;
            set;
        }

        public String UnityDesignation
        {
            get;
            set;
        }

        public Boolean Unity
        {
            get;
            set;
        }

        public Boolean Excluded
        {
            get;
            set;
        }

        public Boolean Parse
        {
            get;
            set;
        }

        public String ParserDir
        {
            get;
            set;
        }

        public Boolean Custom
        {
            get;
            set;
        }

        public Boolean SuitableForLtcg
        {
            get;
            set;
        }

        public Dictionary<Platform, CustomCommand> CustomCommand
        {
            get;
            set;
        }

        public String ForcedIncludeFiles
        {
            get;
            set;
        }

        public String AdditionalIncludeDirectories
        {
            get;
            set;
        }

        public String PrecompiledHeader
        {
            get;
            set;
        }

        public List<KeyValuePair<String, String>> ChildNodes
        {
            get;
            set;
        }

        public List<Platform> ExcludedPlatforms
        {
            get;
            set;
        }

        public List<String> ExcludedConfigurations
        {
            get;
            set;
        }

        /// <summary>
        /// Do we consider this project file as part of part
        /// of our implicit makefile setup? For determining how to build this file.
        /// </summary>
        public Boolean IsMakefile
        {
            get;
            set;
        }

        /// <summary>
        /// Whether or not this file has been marked as missing
        /// </summary>
        public Boolean IsMissing
        {
            get;
            set;
        }
        #endregion // Properties
    }
}
