using ProjectGenerator.Exporters;
using RSG.Base.Logging.Universal;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace ProjectGenerator.Independent
{

    /// <summary>
    /// Holds one solution's projects, configs, platforms and folders, and applies the rule passes
    /// that decide each project's config mapping and its build and deploy flags.
    /// </summary>
    [Serializable]
    public class Solution : PropertySetter
    {
        public Solution(IUniversalLog log)
            : base(log)
        {
            Name = String.Empty;
            Path = String.Empty;
            // Starts as the well-known Visual C++ project type GUID that .sln files use; Name and
            // Path start empty, so IsValid fails until a name is set.
            Guid = DEFAULT_CPP_GUID;
            Configs = new List<string>();
            SolutionItems = new List<string>();
            Platforms = new List<string>();
            Projects = new Dictionary<String, SolutionProject>();
            Log = log;
            Folders = new Dictionary<String, Guid>();
        }

        /// <summary>
        /// ProjectGen Json format -> Solution
        /// </summary>
        /// <param name="filename"> ProjectGen Json filepath </param>
        /// <returns> a Solution </returns>
        static public Solution DeserialiseJSON(String filename)
        {
            String json = File.ReadAllText(filename);
            // LitJson fills the object through its public setters, so every member that should be
            // read from the file needs a public get and set.
            Solution solution = LitJson.JsonMapper.ToObject<Solution>(json);
            return solution;
        }

        /// <summary>
        /// Validate that this Solution is sufficient to be built.
        /// </summary>
        public bool IsValid()
        {
            // Only the name is checked; a solution with no projects, configs or platforms still
            // counts as valid.
            if (Name != null && Name != String.Empty)
                return true;
            return false;
        }

        public static readonly string PROJECT_NAME = "Project.Name";

        private static readonly string DEFAULT_CPP_GUID = "8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942";

        private static readonly char SEPERATOR = ':';

        /// <summary>
        /// Expands the variables, i.e. the PROJECT_NAME token.
        /// </summary>
        /// <param name="project"></param>
        public void ExpandVariables(Project project)
        {
            // For debugging purpose, we want to display the Project name of the generated Solution. i.e. test1x64.sln instead of Projet.Name_x64.sln 
            if (Name == PROJECT_NAME)
            {
                // This swap is exact and case-sensitive, unlike the case-insensitive check in
                // SolutionProject.ExpandVariables; environment variables are expanded after it
                // either way.
                Name = project.Name;
            }
            Name = System.Environment.ExpandEnvironmentVariables(Name);
        }

        /// <summary>
        /// Processes the rules. 
        /// </summary>
        /// <param name="rules"></param>
        public void ProcessRules(SolutionRules rules)
        {
            // Convert our list of dependency names to actual dependencies
            EstablishDependencyReferencesFromNames(rules);

            // Load project guids for each of the projects in our solution, bails hard if any missing
            // (Give users an easy fix)
            ReadProjectGuids(false);

            // Build SolutionProjectSetting dictionary for every project : we do this here, because we've creatd the deps.
            BuildProjectSettingDictionary();

            // We're a multi-platform project, process the project-configuration parsing rules 
            ProcessProjectConfigTransformRules(rules);

            // Build mode
            ProcessBuildRules(rules);

            // Deploy mode
            ProcessDeployRules(rules);
        }

        /// <summary>
        /// Redo this projects processing, while considering the exporter-specific overrides.
        /// Yuck.
        /// </summary>
        /// <param name="rules"> solution rules </param>
        /// <param name="exporter"> the specific exporter </param>
        public void ProcessExporterRules(SolutionRules rules, Exporter exporter)
        {
            // The exporter name goes on the end of every match string, so rules written for one
            // exporter can override the first, exporter-free pass.
            String suffix = ExporterExtensions.EnumToString(exporter);
            // Just redo... this is stateless, so it should just re-apply what we did in the first pass, modified by the exporter.
            ProcessProjectConfigTransformRules(rules, suffix);

            // Build mode
            ProcessBuildRules(rules, suffix);

            // Deploy mode
            ProcessDeployRules(rules, suffix);
        }

        /// <summary>
        /// Solution -> ProjectGen Json format
        /// </summary>
        /// <param name="filename"> ProjectGen Json filepath </param>
        public void SerialiseJSON(String filename)
        {
            String json = LitJson.JsonMapper.ToJson(this);
            File.WriteAllText(filename, json);
        }

        /// <summary>
        /// Read our .guid files, populating our project's Guid variables.
        /// </summary>
        /// <param name="_ignoreLocalGuidFiles"></param>
        public void ReadProjectGuids(bool _ignoreLocalGuidFiles = false)
        {
            // The key is not used; the GUID file is found from the project's own name and
            // directory.
            foreach (KeyValuePair<String, SolutionProject> solutionProjectKVP in Projects)
            {
                String solutionProjectName = solutionProjectKVP.Key;
                SolutionProject slnProj = solutionProjectKVP.Value;
                ReadProjectGuid(slnProj, _ignoreLocalGuidFiles);
            }
        }

        public void ReadProjectGuid(SolutionProject slnProj, bool _ignoreLocalGuidFiles = false)
        {
            // An existing GUID is kept, so calling this again never rereads the files.
            if (!String.IsNullOrEmpty(slnProj.Guid))
            {
                return;
            }

            // The generated file sits next to the project (for example "<dir>/<Name>" plus the
            // GUID extension). The local file is only a bare file name, so it resolves against the
            // process working directory.
            String generatedFilenameAbs = System.IO.Path.GetFullPath(System.IO.Path.Combine(slnProj.directory, Environment.ExpandEnvironmentVariables(slnProj.Name + ExporterBase.GUID_FILETYPE)));
            String localFilenameAbs = System.IO.Path.GetFileName(Environment.ExpandEnvironmentVariables(slnProj.UnSuffixedPath + ExporterBase.GUID_FILETYPE));
            // A local file wins over the generated one unless the flag is set; in a debug build
            // the assert also requires the generated file to exist.
            if (!_ignoreLocalGuidFiles && File.Exists(localFilenameAbs))
            {
                bool exists = File.Exists(generatedFilenameAbs);
                System.Diagnostics.Debug.Assert(exists);
                slnProj.Guid = GuidUtils.ReadFile(localFilenameAbs);
            }
            else if (File.Exists(generatedFilenameAbs))
            {
                slnProj.Guid = GuidUtils.ReadFile(generatedFilenameAbs);
            }
            else
            {
                // A missing file is only logged, so the project keeps an empty GUID and processing
                // carries on.
                Log.Error("No local or remote Guid file found for solution: {0} : 2 courses of action; 1) create this guid file. 2) create this guid file locally.", generatedFilenameAbs);
            }
        }

        /// <summary>
        /// Process the Deploy Rules associated with this solution.
        /// i.e. sets the deploy booleans accordingly.
        /// </summary>
        /// <param name="rules">Deployment rules definition.</param>
        private void ProcessDeployRules(SolutionRules rules, String exporter = null)
        {
            // The rules run in the order the collection gives them, and every match overwrites the
            // flag, so a later matching rule wins over an earlier one.
            foreach (KeyValuePair<bool, Regex> kvp in rules.Deploy)
            {
                Regex regex = kvp.Value;
                bool toggle = kvp.Key;
                // 1. For each project in solution ... |\
                foreach (KeyValuePair<String, SolutionProject> entry in this.Projects)
                {
                    String solutionProjectName = entry.Key;
                    SolutionProject slnProj = entry.Value;
                    // 2. For each Project Configuration in project ... |\
                    foreach (KeyValuePair<String, SolutionProjectSetting> setting in slnProj.SolutionProjectSettingDict)
                    {
                        // Generate the solution project configuration string
                        String fullConfigProject = this.FullProjectString(exporter, slnProj, setting);

                        // 3. For each rule, check the solution-config name to see if it matches..., if so, apply the appropriate Deploy & Build rule...
                        Match m = regex.Match(fullConfigProject);
                        // A setting no rule matches keeps whatever Deploy value it already had,
                        // including the value from an earlier pass.
                        if (m.Success)
                        {
                            setting.Value.Deploy = toggle;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Process the Build Rules associated with this solution.
        /// i.e. sets the build booleans accordingly.
        /// </summary>
        /// <param name="rules">Build rules definition.</param>
        private void ProcessBuildRules(SolutionRules rules, String exporter = null)
        {
            // As with deploy, the last matching rule decides; a match string looks like
            // "Name:Config:Platform", with ":Exporter" added in exporter passes.
            foreach (KeyValuePair<bool, Regex> kvp in rules.Build)
            {
                Regex regex = kvp.Value;
                bool toggle = kvp.Key;
                // 1. For each project in solution ... |\
                foreach (KeyValuePair<String, SolutionProject> entry in this.Projects)
                {
                    String solutionProjectName = entry.Key;
                    SolutionProject slnProj = entry.Value;
                    // 2. For each Project Configuration in project ... |\
                    foreach (KeyValuePair<String, SolutionProjectSetting> setting in slnProj.SolutionProjectSettingDict)
                    {
                        // Generate the solution project configuration string
                        String fullConfigProject = this.FullProjectString(exporter, slnProj, setting);

                        // 3. For each rule, check the solution-config name to see if it matches..., if so, apply the appropriate Deploy & Build rule...
                        Match m = regex.Match(fullConfigProject);
                        // A setting no rule matches keeps its previous Build value.
                        if (m.Success)
                        {
                            setting.Value.Build = toggle;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Process the Project Configuration transform rules, which are applied depending upon the name of the solution-project-configuration.  e.g. 'Game_Release_x64:Win64_Release_x64' matches foo(\w*)_(\w*)_(\w*):(\w*)_(\w*)_(\w*) and (1)_(2)_(3):(4)_(5)_(6) would transform it to the values we see.
        /// </summary>
        /// <param name="rules"> the solution rule set </param>
        void ProcessProjectConfigTransformRules(SolutionRules rules, String exporter = null)
        {
            // 1. For each project in solution ... |\
            foreach (KeyValuePair<String, SolutionProject> entry in this.Projects)
            {
                String solutionProjectName = entry.Key;
                SolutionProject slnProj = entry.Value;

                // 2. For each Project Configuration in project ... |\
                foreach (KeyValuePair<String, SolutionProjectSetting> setting in slnProj.SolutionProjectSettingDict)
                {
                    // Generate the solution project configuration string
                    String fullConfigProject = this.FullProjectString(exporter, slnProj, setting);

                    // 3. For each rule, check the solution-config name to see if it matches..., if so, assign the appropriate project-config
                    foreach (KeyValuePair<String, Regex> transform in rules.ProjectConfig)
                    {
                        Regex regex = transform.Value;
                        String replacePattern = transform.Key;

                        // The key is a replacement template; "(0)" is the whole match and "(n)" is
                        // capture group n. Every matching rule overwrites ProjectConfig, so the
                        // last match wins.
                        String projectConfig = replacePattern;
                        Match m = regex.Match(fullConfigProject);
                        if (m.Success)
                        {
                            int i = 0;
                            // Groups are numbered in order, so with groups "A" and "B", "(1)_(2)"
                            // becomes "A_B"; group 0 also fills any "(0)" in the template.
                            foreach (var v in m.Groups)
                            {
                                String sub = v.ToString().Trim();
                                // A template that holds "(1)" and "(10)" can clash, because "(1)"
                                // is replaced before "(10)" is reached.
                                projectConfig = projectConfig.Replace("(" + i + ")", sub);
                                i++;
                            }
                            setting.Value.ProjectConfig = projectConfig;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the Projects' SolutionProjectSettingDict dictionary
        /// </summary>
        private void BuildProjectSettingDictionary()
        {
            // Note that we expand Projects' dependencies settings too !!!
            foreach (KeyValuePair<String, SolutionProject> entry in this.Projects)
            {
                foreach (String config in this.Configs)
                {
                    foreach (String platform in this.Platforms)
                    {
                        // The key "config|platform" must match the format FullProjectString splits
                        // on '|'. Any earlier entries are overwritten with fresh, default
                        // settings.
                        entry.Value.SolutionProjectSettingDict[config + "|" + platform] = new SolutionProjectSetting();
                    }
                }
            }
        }

        /// <summary>
        /// Establishes the dependency references from names.  i.e. this function turns our parsed SolutionProject dependencies (which are currently just string names) and creates actual dependencies used on the solution sln, and vcxproj generation which look like what you'd expect from parsing a Solution.
        /// </summary>
        /// <param name="rules"> the solution rule set </param>
        private void EstablishDependencyReferencesFromNames(SolutionRules rules)
        {
            // Auto-deps are gathered first and added afterwards, because Projects cannot be
            // changed while it is being enumerated.
            ICollection<Tuple<String, String, SolutionProject>> autodeppedlist = new List<Tuple<String, String, SolutionProject>>();

            // 1. For each project in solution ... |\
            foreach (KeyValuePair<String, SolutionProject> entry in Projects)
            {
                String solutionProjectName = entry.Key;
                SolutionProject slnProj = entry.Value;
                foreach (String depName in slnProj.DependencyNames)
                {
                    // Unknown names are only logged, so a missing dependency does not stop
                    // generation.
                    if (Projects.ContainsKey(depName))
                        slnProj.Dependencies.Add(Projects[depName]);
                    else
                        Log.Error("Missing dependency ({1}) in solution project {0}", solutionProjectName, depName);
                }
                foreach (KeyValuePair<String, String> entry2 in rules.AutoDepsRules)
                {
                    // The rule is matched against the project's key in the dictionary, not against
                    // its Name.
                    Regex rule = new Regex(entry2.Key, RegexOptions.IgnoreCase);
                    String depName = entry2.Value;

                    if (rule.IsMatch(solutionProjectName)
                        && (depName != slnProj.Name)                           // can't have self-dependency
                        && !Projects.ContainsKey(depName)                      // already-added by solution / user
                        )
                    {
                        // If no AutoDeps entry has this name, FirstOrDefault gives a default pair
                        // and the file name is null.
                        KeyValuePair<String, String> val = rules.AutoDeps.FirstOrDefault(d => d.Key.Equals(depName, StringComparison.OrdinalIgnoreCase));
                        String projectFilename = val.Value;
                        if (projectFilename == null)
                        {
                            Log.Error("Missing auto dependency file ({1}) for solution project {0}", solutionProjectName, depName);
                            continue;
                        }
                        autodeppedlist.Add(new Tuple<String, String, SolutionProject>(depName, projectFilename, slnProj));
                    }
                }
                // Do file-matched dependencies.
                foreach (KeyValuePair<String, String> entry2 in rules.AutoDepsPathRules)
                {
                    Regex rule = new Regex(entry2.Key, RegexOptions.IgnoreCase);
                    String depName = entry2.Value;

                    // We need to transform the project into an absolute 
                    String solutionProjectRelativePathName = slnProj.UnSuffixedPath;
                    if (!System.IO.Path.IsPathRooted(solutionProjectRelativePathName))
                    {
                        // A relative project path is resolved against the solution file's
                        // directory before matching, so path rules can rely on absolute paths.
                        solutionProjectRelativePathName = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Path), solutionProjectRelativePathName);
                        solutionProjectRelativePathName = System.IO.Path.GetFullPath(solutionProjectRelativePathName);
                    }
                    Match m = rule.Match(solutionProjectRelativePathName);
                    if (m.Success
                        && (depName != slnProj.Name)                           // can't have self-dependency
                        && !Projects.ContainsKey(depName)                      // already-added by solution / user
                        )
                    {
                        KeyValuePair<String, String> val = rules.AutoDeps.FirstOrDefault(d => d.Key.Equals(depName, StringComparison.OrdinalIgnoreCase));
                        String projectFilename = val.Value;
                        if (projectFilename == null)
                        {
                            Log.Error("Missing auto dependency file ({1}) for solution project {0}", solutionProjectName, depName);
                            continue;
                        }
                        // Count >= 2 means the regex has at least one capture group; only group 1
                        // is substituted, for "$(1)".
                        if (m.Groups.Count >= 2) // if we have groups specified by the regex, add them to the propject filename for consumption post match.
                        {
                            projectFilename = projectFilename.Replace(@"$(1)", m.Groups[1].Value);
                        }
                        // Handle non-rooted projects via this directory.
                        String absProjectDir = System.IO.Path.GetDirectoryName(Path);
                        if (!System.IO.Path.IsPathRooted(projectFilename))
                        {
                            projectFilename = System.IO.Path.Combine(absProjectDir, projectFilename);
                        }
                        autodeppedlist.Add(new Tuple<String, String, SolutionProject>(depName, System.IO.Path.GetFullPath(projectFilename), slnProj));
                    }
                }

            }

            // Enhance our solutionprojects with auto-deps as a result of the rule/matching
            Dictionary<String, SolutionProject> newDict = new Dictionary<String, SolutionProject>();
            // This throws if Projects is empty. The first project is kept first, and the auto-deps
            // come next, ahead of every other original project.
            newDict.Add(Projects.First().Key, Projects.First().Value);
            foreach (Tuple<String, String, SolutionProject> tuple in autodeppedlist)
            {
                String dependencyName = tuple.Item1;
                String dependencypath = tuple.Item2;
                // Rules with no AutoDeps entry were skipped above, so the path is never null here.
                dependencypath = System.IO.Path.GetFullPath(dependencypath);
                String sourceProjectDir = System.IO.Path.GetFullPath(System.IO.Path.GetDirectoryName(Path));
                SolutionProject sourceProj = tuple.Item3;
                if (!newDict.ContainsKey(dependencyName))
                {
                    Log.Debug("Adding auto dep project : {0} {1}", dependencyName, dependencypath);
                    // A path entry may be "path folder", with whitespace between the two; the
                    // second token becomes the solution folder.
                    String[] pathParts = Regex.Split(dependencypath, "\\s+");
                    dependencypath = pathParts[0];
                    SolutionProject dep = new SolutionProject(Log, dependencyName, dependencypath);
                    if (pathParts.Length > 1)
                        dep.Folder = pathParts[1];
                    AddFolder(dep.Folder);
                    newDict.Add(dependencyName, dep);
                }
                Log.Debug("Adding auto dep {0} to {1}", dependencyName, sourceProj.Name);
                // Each auto-dep project is created once and shared by every source project that
                // asked for it; the same source can get the same dependency added twice.
                sourceProj.Dependencies.Add(newDict[dependencyName]);
            }
            // Duplicate the projects that were there before :)
            foreach (KeyValuePair<String, SolutionProject> kvp in Projects.Where(kvp => !newDict.ContainsKey(kvp.Key)))
            {
                newDict.Add(kvp.Key, kvp.Value);
            }
            Projects = newDict;
        }

        /// <summary>
        /// Generates the specifically formatted string to ease matching against.
        /// </summary>
        /// <param name="exporter">the specific exporter.</param>
        /// <param name="slnProj">the solution project.</param>
        /// <param name="setting">the project setting key-value-pair.</param>
        /// <returns>Fully formatted string that defines the solution project configuration, including exporter specificity.</returns>
        private String FullProjectString(String exporter, SolutionProject slnProj, KeyValuePair<string, SolutionProjectSetting> setting)
        {
            // For example "Debug|x64" on project "Game" gives "Game:Debug:x64", or
            // "Game:Debug:x64:IOS_VS2019" in an exporter pass.
            String config_platform = setting.Key.Replace('|', SEPERATOR);
            String fullConfigProject;
            if (exporter != null)
            {
                fullConfigProject = slnProj.Name + SEPERATOR + config_platform + SEPERATOR + exporter;
            }
            else
            {
                fullConfigProject = slnProj.Name + SEPERATOR + config_platform;
            }
            return fullConfigProject;
        }

        public void AddFolder(string folder)
        {
            // Null, empty and repeated folders are skipped, so each folder gets one GUID.
            if (String.IsNullOrEmpty(folder) || Folders.ContainsKey(folder))
                return;
            using (var md5 = new MD5CryptoServiceProvider()) 
            {
                // The GUID is the MD5 of the folder name, so the same name gives the same GUID on
                // every run. It depends on the machine's default encoding, and its 16 bytes fill
                // the Guid exactly.
                var data = Encoding.Default.GetBytes(folder);
                var hash = md5.ComputeHash(data);
                Guid guid = new Guid(hash);
                Folders.Add(folder, guid);
            }
        }

        #region Member Data

        public String Name { get; set; }
        public String Path { get; set; }
        public String Guid { get; set; }

        /// <summary>
        /// Our solution-configs,
        ///     e.g. Debug, Release, etc.
        /// </summary>
        public List<String> Configs { get; set; }
        public List<String> Platforms { get; set; }

        public List<String> SolutionItems { get; set; }

        /// <summary>
        /// Our solution projects.
        /// Key: name.
        /// Value: the solution project.
        /// </summary>
        public Dictionary<String, SolutionProject> Projects { get; set; }

        public IDictionary<String, Guid> Folders { get; set; }


        /// <summary>
        /// This member is left out of copies made through CopyNotClone.
        /// </summary>
        [field: CopyNotClone]
        private IUniversalLog Log { get; set; }
        #endregion // Member Data

    }

} // ProjectGenerator.Independent namespace
