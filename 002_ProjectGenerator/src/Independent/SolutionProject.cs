using RSG.Base.Logging.Universal;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;

namespace ProjectGenerator.Independent
{

    /// <summary>
    /// One project entry in a solution. Its name may hold "(Unity)", "(NonUnity)" or "(exporter)"
    /// tags, which the constructor removes.
    /// </summary>
    [Serializable]
    public class SolutionProject
    {
        #region Static Members
        private static readonly String UNITY_ONLY_SOLUTION_PROJECT_TOKEN = "(Unity)";
        private static readonly String NONUNITY_ONLY_SOLUTION_PROJECT_TOKEN = "(NonUnity)";
        #endregion // Static Members

        #region Member Data

        public String directory { get; set; }

        public String Name { get; set; }

        public String UnSuffixedPath { get; set; }

        public String Guid { get; set; }

        public List<String> DependencyNames { get; set; } // names of the project that this one depends on

        public List<SolutionProject> Dependencies { get; set; } // actual references to the project itself -- established after loading

        public Dictionary<String, SolutionProjectSetting> SolutionProjectSettingDict { get; set; }

        public bool? Unity { get; private set; }

        public ICollection<Exporter> Exporters { get; private set; }

        public String Folder { get; set; }

        /// <summary>
        /// The log is static, so every new SolutionProject replaces the logger that all instances
        /// use.
        /// </summary>
        private static IUniversalLog Log { get; set; }

        #endregion // Member Data

        /// <summary>
        /// Initialize a new instance of the <see cref="SolutionProject"/> class.
        /// </summary>
        /// <param name="log"> the progress logger </param>
        /// <param name="name"> the name of this solution project. This will have appropriate (and flagged) exporter prefixes and suffixes stripped out; e.g. rage_file (Shiny). </param>
        /// <param name="path"> the full path to where the project file is located on disk. </param>
        public SolutionProject(IUniversalLog log, String name = "", String path = "")
        {
            Folder = null;
            SolutionProject.Log = log;
            this.Exporters = new List<Exporter>();
            // ALL stays only when no tag matches an exporter; the first tag that matches removes
            // it.
            Exporters.Add(Exporter.ALL); // base check

            UnSuffixedPath = path;
            Name = name;
            this.Unity = null; // Tristate; null means always include in the solution; true means the inverse applies, and false means the inverse applies!

            if (!String.IsNullOrEmpty(path))
            {
                string fullDirName = Path.GetDirectoryName(path);
                if (Directory.Exists(fullDirName))
                {
                    directory = fullDirName;
                    UnSuffixedPath = System.IO.Path.Combine(directory, System.IO.Path.GetFileName(path));
                }
            }

            // A named project whose directory does not exist throws, but a project with no name or
            // no path is allowed.
            if (!String.IsNullOrEmpty(name) && !String.IsNullOrEmpty(path) && String.IsNullOrEmpty(directory)) {
                throw new Exception("Failed to setup directory for " + name + " in " + path);
            }

            // If both tags are present, the error is logged and the second check below leaves
            // Unity false.
            if (Name.Contains(UNITY_ONLY_SOLUTION_PROJECT_TOKEN))
            {
                if (Name.Contains(NONUNITY_ONLY_SOLUTION_PROJECT_TOKEN))
                    Log.Error("Do not mark projects as {0} *AND* {1}, this is a tristate boolean", UNITY_ONLY_SOLUTION_PROJECT_TOKEN, NONUNITY_ONLY_SOLUTION_PROJECT_TOKEN);
                this.Unity = true;
                Name = Name.Replace(UNITY_ONLY_SOLUTION_PROJECT_TOKEN, String.Empty); // chop out the token
            }
            if (Name.Contains(NONUNITY_ONLY_SOLUTION_PROJECT_TOKEN))
            {
                this.Unity = false;
                Name = Name.Replace(NONUNITY_ONLY_SOLUTION_PROJECT_TOKEN, String.Empty); // chop out the token
            }

            // collect exporters and strip them from the project name

            String[] exporters = Enum.GetNames(typeof(Exporter));

            // Look for string / tag in brackets; eg: Rage_File (Shiny)
            Match match = Regex.Match(Name, @"^.*\((.*)\).*$", RegexOptions.IgnoreCase);
            if (match.Success)
            {
                // Found solution marked for inclusion into particular solution tagged (suffixed) with "(value)"
                String val = match.Groups[1].Value.Trim();


                // Step through each exporter and see if the regex matches against our tag.
                foreach (String expString in exporters)
                {
                    // The tag is used as a regex against each exporter name, so one tag can match,
                    // and add, several exporters.
                    Match expression = Regex.Match(expString, val, RegexOptions.IgnoreCase);
                    if (expression.Success)
                    {
                        // We found if there is an exporter specific override, if so, strip it on the way through.
                        String tag = String.Format("({0})", val);
                        // Every matching exporter repeats this removal; only the first one
                        // actually changes the name.
                        Name = Name.Replace(tag, String.Empty);

                        // if "All", replace key
                        Exporter item = this.Exporters.First();
                        if (item == Exporter.ALL)
                        {
                            this.Exporters.Remove(item);
                        }
                        this.Exporters.Add(ExporterExtensions.Create(Log, expString));
                    }
                }
            }

            // These are reset after tagging, so whatever called the constructor sets them
            // afterwards.
            Guid = String.Empty;
            DependencyNames = new List<String>();
            Dependencies = new List<SolutionProject>();
            SolutionProjectSettingDict = new Dictionary<String, SolutionProjectSetting>();
        }

        public Boolean HasValidMapping()
        {
            foreach (var kvp in SolutionProjectSettingDict)
            {
                // True when at least one config|platform has a non-empty project config from the
                // transform rules.
                if (kvp.Value.ProjectConfig != null && kvp.Value.ProjectConfig.Length > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// variable Expansion. 
        /// </summary>
        /// <param name="project">project (class) that stores the current value of the variables for expansion.</param>
        public void ExpandVariables(Project project)
        {
            // Handle Solution.Name per default generation
            if (String.Compare(this.Name, Solution.PROJECT_NAME, /*ignorecase:*/ true) == 0)
            {
                // This check ignores case, but the path replace below is case-sensitive.
                this.Name = project.Name;
            }

            // Be sure to expand the defaulted project name
            this.UnSuffixedPath = this.UnSuffixedPath.Replace(Solution.PROJECT_NAME, project.Name);

            this.Name = System.Environment.ExpandEnvironmentVariables(this.Name);
            this.UnSuffixedPath = System.Environment.ExpandEnvironmentVariables(this.UnSuffixedPath);
        }
    }    
} // end namespace ProjectGenerator.Independent
