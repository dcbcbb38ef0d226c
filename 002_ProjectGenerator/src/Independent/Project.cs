/*
 * Models one project: its name, paths, directory tree, targets, platforms, unity settings,
 * language and environment. LitJson reads and writes the project as a whole, and source files are
 * gathered by walking the directory tree depth first. ProcessRules applies every MakeRule to each
 * target in turn, with a debounce dictionary shared only within that target.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using LitJson;

namespace ProjectGenerator.Independent
{
    [Serializable]
    public class Project
    {
        #region Properties

        public String Name
        {
            get;
            set;
        }

        public String Path
        {
            get;
            set;
        }

        public String RootDirectory
        {
            get;
            set;
        }

        public List<ProjectDirectory> Directories
        {
            get;
            set;
        }

        public List<Target> Targets
        {
            get;
            set;
        }

        public List<Platform> Platforms
        {
            get;
            set;
        }

        public UnityConfig Unity
        {
            get;
            set;
        }
                
        public Boolean ParserExtract
        {
            get;
            set;
        }

        public Boolean ParserIgnore
        {
            get;
            set;
        }

        public Language Language
        {
            get;
            set;
        }

        public Dictionary<String, String> Environment
        {
            get;
            set;
        }

        #endregion // Properties

		/// <summary>
		/// Internal caches that this class neither fills nor reads; they start null.
		/// </summary>
		internal IEnumerable<IGrouping<string, Target>> cachedFilenamePatternOverrideGroup;
		internal IEnumerable<IGrouping<FileType, ProjectFile>> groupedTypes;

        #region Constructor

        /// <summary>
        /// Lists start empty while Name and RootDirectory stay null, so a new project fails IsValid
        /// until it is named.
        /// </summary>
        public Project()
        {
            this.Directories = new List<ProjectDirectory>();
            this.Targets = new List<Target>();
            this.Platforms = new List<Platform>();
            this.Unity = new UnityConfig();
            this.ParserExtract = false;
            this.ParserIgnore = false;
            this.Language = Language.None;
            this.RootDirectory = null;
            this.Name = null;
            this.Environment = new Dictionary<String, String>();
        }

        #endregion // Constructor

        #region Serialisation

        /// <summary>
        /// Reads the whole file and maps it onto a Project with LitJson; File.ReadAllText throws if
        /// the file is missing.
        /// </summary>
        public static Project DeserialiseJSON(String filename)
        {
            String jsonData = File.ReadAllText(filename);
            Project p = LitJson.JsonMapper.ToObject<Project>(jsonData);
            return p;
        }

        public void SerialiseJSON(String filename)
        {
            String jsonData = LitJson.JsonMapper.ToJson(this);
            File.WriteAllText(filename, jsonData);
        }

        #endregion // Serialisation

        #region Control methods

        /// <summary>
        /// Returns a new list in directory order; its entries are the same ProjectFile objects held
        /// in the tree.
        /// </summary>
        public ICollection<ProjectFile> AllSourceFiles()
        {
            List<ProjectFile> sourceFiles = new List<ProjectFile>();

            foreach (ProjectDirectory directory in Directories)
            {
                ICollection<ProjectFile> files = AllSourceFilesRecurse(directory);
                sourceFiles.AddRange(files);
            }

            return sourceFiles;
        }

        /// <summary>
        /// Child directories come first, depth first, then the directory's own files; duplicates
        /// are kept. Example: a root holding a.cpp with a child sub holding b.cpp yields b.cpp,
        /// then a.cpp.
        /// </summary>
        public List<ProjectFile> AllSourceFilesRecurse(ProjectDirectory directory)
        {
            List<ProjectFile> sourceFiles = new List<ProjectFile>();

            foreach (ProjectDirectory childDir in directory.Directories)
            {
                List<ProjectFile> childFiles = AllSourceFilesRecurse(childDir);
                sourceFiles.AddRange(childFiles);
            }
            foreach (ProjectFile file in directory.Files)
            {
                sourceFiles.Add(file);
            }

            return sourceFiles;
        }

        /// <summary>
        /// Only a null or empty Name fails; a whitespace-only name passes.
        /// </summary>
        public Boolean IsValid()
        {
            return (Name != null && Name != String.Empty);
        }

        public void ProcessRules(List<MakeRule> rules)
        {
            foreach (Target t in Targets)
            {
                // A new dictionary per target keeps what the rules record for one target from
                // carrying into the next; rules run in list order.
                Dictionary<String, bool> debounceDictionary = new Dictionary<string, bool>();
                foreach (MakeRule r in rules)
                {
                    r.Process(debounceDictionary, t);
                }
            }
        }
        #endregion // Control methods
    }
}
