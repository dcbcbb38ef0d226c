/*
 * Keeps unity-build settings: an enabled flag, exclusion strings, named compilation-unit setups
 * that each pair a regex with an LTCG flag, and the files grouped under each unit designation.
 * Setups are keyed by name, and the last one added wins. Files join a unit at most once.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace ProjectGenerator.Independent
{
    [Serializable]
    public class UnityConfig
    {
        public UnityConfig()
        {
            this.Enabled = true;
            this.Exclusions = new List<String>();
            this.CompilationUnitSetup = new Dictionary<string, UnityCompilationUnitDescriptor>();
            this.CompilationUnits = new Dictionary<string, List<ProjectFile>>();
        }

        public void AddCompilationUnitSetup(String key, Regex regex, Boolean ltcg=true)
        {
            UnityCompilationUnitDescriptor desc = new UnityCompilationUnitDescriptor(regex, ltcg);
            // Adding an existing key again replaces its descriptor, so only the last regex and
            // LTCG flag stay.
            if (this.CompilationUnitSetup.ContainsKey(key))
            {
                this.CompilationUnitSetup[key] = desc;
            }
            else 
            {
                this.CompilationUnitSetup.Add(key, desc);
            }
        }

        public void AddFileToCompilationUnit(ProjectFile file, String designation)
        {
            // Only accept files into a given compilation unit once.
            if (file.UnityDesignation != null)
            {
                return;
            }

            file.UnityDesignation = designation;
            // The same call that assigns the designation also flags the file as Excluded.
            file.Excluded = true;
            // The first file for a designation creates that unit's list, and later files are
            // appended to it. For example, two files sent to "unitA" end up in one list of two.
            if (!this.CompilationUnits.ContainsKey(designation))
            {
                List<ProjectFile> pflist = new List<ProjectFile>() { file };
                this.CompilationUnits[designation] = pflist;

            }
            else
            {
                this.CompilationUnits[designation].Add(file);
            }
        }

        #region Member Data
        public List<String> Exclusions
        {
            get;
            set;
        }

        public Dictionary<String, UnityCompilationUnitDescriptor> CompilationUnitSetup
        {
            get;
            set;
        }


        public Boolean Enabled
        {
            get;
            set;
        }

        public Dictionary<String, List<ProjectFile>> CompilationUnits
        {
            get;
            set;
        }
        #endregion // Member Data
    }
}
