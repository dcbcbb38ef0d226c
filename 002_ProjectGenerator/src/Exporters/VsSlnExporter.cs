/*
 * Writes a Visual Studio solution file for the current Solution. The file is named from the
 * solution name plus a suffix built from VsVersion, an optional unity marker and the mangle
 * string, and it is placed in the output directory. Export checks IsSolutionValid, then ExportSln
 * writes through a TemporaryStream in a fixed order: the subclass header, a "Solution Items"
 * folder, one Project block per project that suits this exporter, and the folder entries. The
 * Global block follows, with the configuration list, the per-project configuration mapping,
 * properties, folder nesting and a solution GUID. Two GUIDs come from an MD5 of a lowercase
 * string, so the same input string gives the same GUID each run. Subclasses supply VsVersion,
 * ExporterType and WriteHeader.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using ProjectGenerator.Independent;
using ProjectGenerator.Utils;
using RSG.Base.Logging.Universal;

namespace ProjectGenerator.Exporters
{
    public abstract class VsSlnExporter : ExporterBase
    {
        #region Constants
        /// <summary>
        /// Extension placed after the version, unity and mangle parts in every solution suffix.
        /// </summary>
        private static readonly String VS_FILETYPE = ".sln";
        /// <summary>
        /// Type GUID written on every folder entry, including "Solution Items"; real projects use
        /// Solution.Guid instead.
        /// </summary>
        private static readonly String FOLDER_GUID = "2150E333-8FDC-42A3-9474-1A3956D46DE8";
        #endregion // Constants

        #region Properties
        /// <summary>
        /// Text placed right after the leading underscore in every solution and project suffix
        /// built below.
        /// </summary>
        protected abstract String VsVersion { get; }
        /// <summary>
        /// Compared against each SolutionProject's exporter list to decide whether that project is
        /// written into this solution.
        /// </summary>
        public abstract Exporter ExporterType { get; }
        #endregion // Properties

        #region Constructor
        /// <summary>
        /// The unity argument becomes the Unity property, which chooses between the plain and unity
        /// forms of every suffix below.
        /// </summary>
        public VsSlnExporter(IUniversalLog log, String mangle, bool unity)
            : base(log, mangle, unity, false, true)
        {
        }
        #endregion // Constructor

        #region Properties

        private String StandardSuffix
        {
            get
            {
                if (Unity == false)
                    return "_" + VsVersion + VsSlnExporter.VS_FILETYPE;

                return "_" + VsVersion + ExporterBase.UNITY + VsSlnExporter.VS_FILETYPE;
            }
        }

        /// <summary>
        /// Suffix of the solution file: "_" + version, then UNITY when Unity is on, then Mangler,
        /// then ".sln". For example, version "2019", mangler "_x" and Unity off give "_2019_x.sln".
        /// </summary>
        private String MangledSuffix
        {
            get
            {
                if (Unity == false)
                    return "_" + VsVersion + Mangler + VsSlnExporter.VS_FILETYPE;

                return "_" + VsVersion + ExporterBase.UNITY + Mangler + VsSlnExporter.VS_FILETYPE;
            }
        }

        /// <summary>
        /// Same pattern ending in the vcxproj extension; it is used to find C++ project files and
        /// to order projects inside folders.
        /// </summary>
        private String MangledProjectSuffixVcxProj
        {
            get
            {
                if (Unity == false)
                    return "_" + VsVersion + Mangler + MSProjExporter.VS_FILETYPE_VCXPROJ;

                return "_" + VsVersion + ExporterBase.UNITY + Mangler + MSProjExporter.VS_FILETYPE_VCXPROJ;
            }
        }

        /// <summary>
        /// C# form of the project suffix; WriteProjects tries it only after no vcxproj file was
        /// found.
        /// </summary>
        private String MangledProjectSuffixCsProj
        {
            get
            {
                if (Unity == false)
                    return "_" + VsVersion + Mangler + MSProjExporter.VS_FILETYPE_CSPROJ;

                return "_" + VsVersion + ExporterBase.UNITY + Mangler + MSProjExporter.VS_FILETYPE_CSPROJ;
            }
        }

        #endregion // Properties

        #region IExport Methods
        
        /// <summary>
        /// Reports the one solution path Export would write, without writing anything; nothing is
        /// added when IsSolutionValid is false.
        /// </summary>
        public void PreDetermineExportedFiles(ICollection<ExportedFile> filenames)
        {
            String filename = null;
            if (IsSolutionValid() == true)
            {
                filename = GetSlnOutputFilename(Solution);

                filenames.Add(new ExportedFile(filename));
            }
        }

        /// <summary>
        /// An invalid solution returns true, so it counts as nothing to export rather than as a
        /// failure.
        /// </summary>
        public bool Export(ICollection<ExportedFile> filenamesExported, bool verify = false)
        {
            if (IsSolutionValid() == true)
            {

                if (ExportSln(Solution, filenamesExported, verify) == false)
                    return false;

            }

            return true;
        }

        /// <summary>
        /// Only checks that the file exists, not what it contains.
        /// </summary>
        public bool Verify(String filename)
        {
            if (!File.Exists(filename))
                return false;

            return true;
        }

        #endregion // IExport Methods

        #region Solution Methods

        /// <summary>
        /// Any exception thrown by a writer step is logged and makes the result false. With verify
        /// set, a missing file also fails. The ExportedFile is added to filenamesExported only when
        /// the result stays true.
        /// </summary>
        private bool ExportSln(Solution solution, ICollection<ExportedFile> filenamesExported, bool verify)
        {
            String filename = GetSlnOutputFilename(solution);
            bool result = true;

            ExportedFile file = new ExportedFile(filename);
            try
            {
                // FileWasUpdated is queried only after Close, and its result is stored in
                // file.updated.
                using (TemporaryStream tw = new TemporaryStream(filename))
                {
                    WriteHeader(tw);
                    WriteSolutionItems(solution, tw);
                    WriteProjects(solution, tw);
                    WriteFolderProjects(solution, tw);

                    // Every section written from here up to EndGlobal belongs to the Global block,
                    // after all Project blocks.
                    tw.WriteLine("Global");
                    WriteAllConfigs(solution, tw);
                    WriteSolutionProjectMappingBuildDeployToProject(solution, tw);
                    WritePreSolutionSection(tw);
                    WritePreSolutionNestedProjectsSection(solution, tw);
                    WriteSolutionGuid(solution, tw);

                    
                    tw.WriteLine("EndGlobal");

                    tw.Close();
                    file.updated = tw.FileWasUpdated();
                }
            }
            catch (Exception e)
            {
                Log.ToolException(e, "Solution Export Exception {0}", filename);
                result = false;
            }

            if (verify == true)
            {
                result &= Verify(filename);
            }

            if (result == true)
                filenamesExported.Add(file);

            return result;
        }
        
        /// <summary>
        /// Subclasses write the version-specific header lines; they run first, before any Project
        /// block.
        /// </summary>
        protected abstract void WriteHeader(TextWriter tw);

        /// <summary>
        /// A project is rejected when it sets a Unity value different from this exporter's; a null
        /// Unity matches either mode. It is accepted if any listed exporter is ALL, INVALID or
        /// equal to ExporterType. An empty exporter list rejects it.
        /// </summary>
        private bool IsSolutionProjectValid(SolutionProject slnProj)
        {
            if (null != slnProj.Unity &&
                Unity != slnProj.Unity)
            {
                return false;
            }

            foreach (Exporter exporter in slnProj.Exporters)
            {
                if (exporter == Exporter.ALL ||
                    exporter == Exporter.INVALID)
                    return true;

                if (exporter == ExporterType)
                    return true;
            }

            // Couldn't find the exporter.
            return false;
        }

        /// <summary>
        /// One entry per key of solution.Folders, with the folder name used as both name and path
        /// and its GUID in upper case. These GUIDs are what the NestedProjects section refers to.
        /// </summary>
        private void WriteFolderProjects(Solution solution, TextWriter tw)
        {
            foreach(KeyValuePair<String, Guid> kvp in solution.Folders)
            {
                String folderName = kvp.Key;
                Guid guid = kvp.Value;

                tw.WriteLine("Project(\"{" + VsSlnExporter.FOLDER_GUID + "}\") = \"" + folderName +
                    "\", \"" + folderName + "\", \"{" + guid.ToString().ToUpper() + "}\"");
                tw.WriteLine("EndProject");
            }
        }

        /// <summary>
        /// Makes path absolute. A path that exists as given is kept, otherwise it is combined with
        /// the solution's directory. MakeRelativeUri then makes it relative to the solution,
        /// unescaping turns sequences like %20 back into characters, and slashes become the
        /// platform separator. Example: solution C:\out\a.sln and path C:\src\p.vcxproj give
        /// ..\src\p.vcxproj.
        /// </summary>
        private String PathRelativeToSolution(Solution solution, String path)
        {
            String slnDir = Path.GetFullPath(GetSlnOutputFilename(solution));
            if (File.Exists(path) == false)
            {
                String combine = Path.Combine(Path.GetDirectoryName(slnDir), path);
                path = Path.GetFullPath(combine);
            }
            else
            {
                path = Path.GetFullPath(path);
            }

            // slnDir holds the solution file path, not its directory; MakeRelativeUri resolves
            // against the folder containing that file.
            Uri slnUri = new Uri(slnDir);
            Uri relativeUri = new Uri(path);
            return Uri.UnescapeDataString(slnUri.MakeRelativeUri(relativeUri).ToString()).Replace('/', Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// MD5 yields exactly 16 bytes, the length Guid(byte[]) needs, so equal strings map to
        /// equal GUIDs. The bytes come from Encoding.Default, which follows the system code page.
        /// </summary>
        private static Guid GuidFromString(String str)
        {
            MD5CryptoServiceProvider md5Provider = new MD5CryptoServiceProvider();
            Byte[] strBytes = System.Text.Encoding.Default.GetBytes(str);

            Byte[] md5Hash = md5Provider.ComputeHash(strBytes);

            return new Guid(md5Hash);
        }

        private void WriteSolutionItems(Solution solution, TextWriter tw)
        {
            // Nothing at all is written when the solution has no items.
            if (0 < solution.SolutionItems.Count)
            {
                // Get the absolute path of the solution
                String slnDir = Path.GetFullPath(GetSlnOutputFilename(solution));
                
                // Hashing fixed text gives the Solution Items folder the same GUID in every
                // generated solution.
                Guid guid = VsSlnExporter.GuidFromString("Solution Items".ToLower());
                tw.WriteLine("Project(\"{" + VsSlnExporter.FOLDER_GUID + "}\") = \"Solution Items\", \"Solution Items\", \"{" + guid.ToString().ToUpper() + "}\"");
                tw.WriteLine("\tProjectSection(SolutionItems) = preProject");

                slnDir = Path.GetDirectoryName(slnDir);
                List<String> solutionItems = new List<String>(solution.SolutionItems.Count);

                // Add all Solution Items
                foreach (String item in solution.SolutionItems)
                {
                    // Environment variables are expanded before the path is resolved; an item that
                    // still does not exist is logged and left out.
                    String parsedItem = Environment.ExpandEnvironmentVariables(item);
                    String relPath = PathRelativeToSolution(solution, parsedItem);
                    // relPath is relative to the solution directory, so combining the two recovers
                    // the absolute file for the existence check.
                    if (File.Exists(Path.Combine(slnDir, relPath)))
                    {
                        solutionItems.Add(relPath);
                    }
                    else
                    {
                        Log.Warning("Didn't add " + parsedItem + " to SolutionItems as it doesn't appear to exist.");
                    }
                } // foreach

                // Sort solution items.
                solutionItems.Sort(delegate(String a, String b)
                {
                    // Orders by lowercased file name only, so items with the same name in
                    // different folders end up next to each other. Distinct then drops exact
                    // repeats of a relative path and keeps the first one.
                    return String.CompareOrdinal(Path.GetFileName(a).ToLower(), Path.GetFileName(b).ToLower());
                });

                foreach (String item in solutionItems.Distinct())
                {
                    // Each item is written as "path = path".
                    tw.WriteLine("\t\t" + item + " = " + item);
                }

                tw.WriteLine("\tEndProjectSection");
                tw.WriteLine("EndProject");
            } // if (0 < solution.SolutionItems.Count)
        }

        /// <summary>
        /// A project is written only if it has a valid mapping, passes IsSolutionProjectValid and
        /// has a project file on disk. Projects whose file is not found are logged and skipped.
        /// </summary>
        private void WriteProjects(Solution solution, TextWriter tw)
        {
            // Write all the projects.
            foreach (KeyValuePair<String, SolutionProject> kvp in solution.Projects.Where(n => n.Value.HasValidMapping()))
            {
                SolutionProject slnProj = kvp.Value;

                // Check if the solutionProject contains a valid exporter for our solution.
                if (IsSolutionProjectValid(slnProj) == false)
                    continue;

                // Correct that project reference in the solution file to be a .vcxproj or .csproj.
                IEnumerable<String> vcxprojSearches;
                // The .vcxproj form is tried first; the paths it searched are kept for the warning
                // below.
                String projectFilename = GetSolutionProjectFilename(slnProj, this.MangledProjectSuffixVcxProj, out vcxprojSearches);

                // Starts empty so the warning's Join still works when the csproj search never ran.
                IEnumerable<String> csprojSearches = new List<String>();
                if (String.IsNullOrEmpty(projectFilename))
                {
                    projectFilename = GetSolutionProjectFilename(slnProj, this.MangledProjectSuffixCsProj, out csprojSearches);
                }

                if (String.IsNullOrEmpty(projectFilename))
                {
                    Log.Warning("A filename in the solution cannot be found : {0} : {1}, {2}", slnProj.Name, String.Join(" ", vcxprojSearches), String.Join(" ", csprojSearches));
                    continue;
                }

                // The Project line stores the path relative to the solution file.
                projectFilename = PathRelativeToSolution(solution, projectFilename);

                // A missing GUID is read through the solution before it is needed in the Project
                // line.
                if (String.IsNullOrEmpty(slnProj.Guid))
                {
                    solution.ReadProjectGuid(slnProj);
                }

                // Doubled braces in the format produce literal braces. Every project gets
                // Solution.Guid as its type GUID, followed by its own GUID.
                String projectLine = String.Format("Project(\"{{{0}}}\") = \"{1}\", \"{2}\", \"{{{3}}}\"", Solution.Guid, slnProj.Name, projectFilename, slnProj.Guid);
                tw.WriteLine(projectLine);

                // Write dependacies.
                if (slnProj.Dependencies.Count > 0)
                {
                    // This header is written whenever Dependencies is non-empty, even if no
                    // dependency has a valid mapping.
                    tw.WriteLine("\tProjectSection(ProjectDependencies) = postProject");
                    foreach (SolutionProject depProj in slnProj.Dependencies.Where(n=>n.HasValidMapping()))
                    {
                        if (String.IsNullOrEmpty(depProj.Guid))
                        {
                            solution.ReadProjectGuid(depProj);
                        }
                        string dependentProjectGuid = depProj.Guid;
                        // Each dependency line repeats the dependency's GUID on both sides of the
                        // equals sign.
                        string depProjectLine = String.Format("\t\t{{{0}}} = {{{1}}}", dependentProjectGuid, dependentProjectGuid);
                        tw.WriteLine(depProjectLine);
                    }
                    tw.WriteLine("\tEndProjectSection");
                }

                tw.WriteLine("EndProject");
            }
        }

        /// <summary>
        /// Tries UnSuffixedPath + suffix first. If it is missing, removes each of five fragments
        /// (UNITY, Mangler, UNITY+Mangler, version+UNITY, version+UNITY+Mangler) from the whole
        /// path and returns the first result that exists. Null or empty fragments are skipped.
        /// Example: "src/game_2019_x.vcxproj" with Mangler "_x" next tries "src/game_2019.vcxproj".
        /// Returns null if nothing is found; returnSearches holds the variants tried.
        /// </summary>
        private String GetSolutionProjectFilename(SolutionProject slnProj, string suffix, out IEnumerable<string> returnSearches)
        {
            String mangledPath = slnProj.UnSuffixedPath + suffix;
            var searches = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            returnSearches = searches;

            // Try and remove the unity / mangle suffix from the filename, in case that's what is in the solution.
            if (!File.Exists(mangledPath))
            {
                foreach (String str in new String[] { ExporterBase.UNITY, Mangler, ExporterBase.UNITY + Mangler, VsVersion + ExporterBase.UNITY, VsVersion + ExporterBase.UNITY + Mangler })
                {
                    if (str != null && str.Length > 0)
                    {
                        // Replace removes every occurrence of the fragment, including any in
                        // directory names.
                        string test = mangledPath.Replace(str, String.Empty);
                        searches.Add(test);
                        if (File.Exists(test))
                        {
                            mangledPath = test;
                            return mangledPath;
                        }
                    }
                }
            }
            else
            {
                return mangledPath;
            }

            return null;
        }

        /// <summary>
        /// Default location is outputDirectory combined with Name + MangledSuffix; the path is also
        /// hashed for the solution GUID, so overriding it changes that GUID.
        /// </summary>
        protected virtual String GetSlnOutputFilename(Solution solution)
        {
            String solutionFilename = solution.Name + MangledSuffix;
            return Path.Combine(outputDirectory, solutionFilename);
        }

        /// <summary>
        /// Fixed SolutionProperties section that keeps the solution node visible.
        /// </summary>
        private static void WritePreSolutionSection(TextWriter tw)
        {
            tw.WriteLine("\tGlobalSection(SolutionProperties) = preSolution");
            tw.WriteLine("\t\tHideSolutionNode = FALSE");
            tw.WriteLine("\tEndGlobalSection");
        }
        
        /// <summary>
        /// Maps each project whose Folder is a key of solution.Folders to that folder's GUID.
        /// Projects that name an unknown folder get no line. Within each folder, projects are
        /// ordered by their lowercased relative vcxproj path. The section is written only if at
        /// least one line was produced.
        /// </summary>
        private void WritePreSolutionNestedProjectsSection(Solution solution, TextWriter tw)
        {
            StringBuilder nestedProjects = new StringBuilder();

            // Determine the projects inside folders
            var projectsInFolders = solution.Projects.Where(p => !string.IsNullOrWhiteSpace(p.Value.Folder)).ToList();

            // Pre-initialize the dictionary of folders with an empty list.
            // This is to ensure that even the empty folders are added to the globals section and thus
            // visible and recreatable in the generated solution.
            var folders = new Dictionary<string, List<SolutionProject>>(solution.Folders.Count);
            foreach (string folder in solution.Folders.Keys)
            {
                folders[folder] = new List<SolutionProject>();
            }

            // Fill it with the actual data
            foreach (var project in projectsInFolders)
            {
                string folder = project.Value.Folder;
                List<SolutionProject> existingProjectsInFolder;
                if (folders.TryGetValue(folder, out existingProjectsInFolder))
                {
                    existingProjectsInFolder.Add(project.Value);
                }
            }

            // Sort them alphabetically (based on the project path)
            foreach (var pair in folders)
            {
                pair.Value.Sort((a, b) =>
                {
                    string aProject = a.UnSuffixedPath + this.MangledProjectSuffixVcxProj;
                    aProject = PathRelativeToSolution(solution, aProject);

                    string bProject = b.UnSuffixedPath + this.MangledProjectSuffixVcxProj;
                    bProject = PathRelativeToSolution(solution, bProject);

                    return string.CompareOrdinal(aProject.ToLower(), bProject.ToLower());
                });

                foreach (var project in pair.Value)
                {
                    // Both GUIDs are uppercased to match the Project blocks, and lines end in an
                    // explicit "\n" because they are collected in a StringBuilder.
                    nestedProjects.Append("\t\t{" + project.Guid.ToUpper() + "} = {" + solution.Folders[pair.Key].ToString().ToUpper() + "}\n");
                }
            }

            if (nestedProjects.Length > 0)
            {
                tw.WriteLine("\tGlobalSection(NestedProjects) = preSolution");
                tw.Write(nestedProjects.ToString());
                tw.WriteLine("\tEndGlobalSection");
            }
        }

        /// <summary>
        /// GUID from the MD5 of the lowercased full solution path, so regenerating at the same
        /// location keeps the GUID and a different output path changes it.
        /// </summary>
        public void WriteSolutionGuid(Solution solution, TextWriter tw)
        {
            Guid guid = GuidFromString(Path.GetFullPath(GetSlnOutputFilename(solution)).ToLower());
            tw.WriteLine("\tGlobalSection(ExtensibilityGlobals) = postSolution");
            tw.WriteLine("\t\tSolutionGuid = {" + guid.ToString().ToUpper() + "}");
            tw.WriteLine("\tEndGlobalSection");
        }

        /// <summary>
        /// For every project, configuration and platform, looks up the key "Config|Platform"; a
        /// missing key logs an error. A setting with a non-empty ProjectConfig writes ActiveCfg,
        /// plus Build.0 and Deploy.0 when flagged. Example: Debug and x64 give
        /// "{GUID}.Debug|x64.ActiveCfg = &lt;ProjectConfig&gt;".
        /// </summary>
        private void WriteSolutionProjectMappingBuildDeployToProject(Solution solution, TextWriter tw)
        {
            tw.WriteLine("\tGlobalSection(ProjectConfigurationPlatforms) = postSolution");

            foreach (KeyValuePair<String, SolutionProject> kvp in solution.Projects)
            {
                SolutionProject slnProj = kvp.Value;

                foreach (string projCfg in solution.Configs)
                {
                    foreach (string projPlat in solution.Platforms)
                    {
                        string projCfgPlat = string.Format("{0}|{1}", projCfg, projPlat);

                        if (slnProj.SolutionProjectSettingDict.ContainsKey(projCfgPlat))
                        {
                            SolutionProjectSetting setting = slnProj.SolutionProjectSettingDict[projCfgPlat];
                            if (setting.ProjectConfig != null && setting.ProjectConfig.Length > 0)
                            {
                                string configLine = string.Format("\t\t{{{0}}}.{1}.ActiveCfg = {2}", slnProj.Guid, projCfgPlat, setting.ProjectConfig);
                                tw.WriteLine(configLine);
                                if (setting.Build)
                                {
                                    string buildLine = string.Format("\t\t{{{0}}}.{1}.Build.0 = {2}", slnProj.Guid, projCfgPlat, setting.ProjectConfig);
                                    tw.WriteLine(buildLine);
                                }
                                if (setting.Deploy)
                                {
                                    string deployLine = string.Format("\t\t{{{0}}}.{1}.Deploy.0 = {2}", slnProj.Guid, projCfgPlat, setting.ProjectConfig);
                                    tw.WriteLine(deployLine);
                                }
                            }
                        }
                        else
                        {
                            Log.Error("{0} is not setup for project {1}", projCfgPlat, slnProj.Name);
                        }
                    }
                }
            }

            tw.WriteLine("\tEndGlobalSection");
        }

        /// <summary>
        /// Lists each Config|Platform pair once, only if at least one project maps it to a
        /// non-empty ProjectConfig. The order follows Configs, then Platforms.
        /// </summary>
        private static void WriteAllConfigs(Solution solution, TextWriter tw)
        {
            List<string> writtenConfigs = new List<string>();
                        
            tw.WriteLine("\tGlobalSection(SolutionConfigurationPlatforms) = preSolution");

            foreach (string configName in solution.Configs)
            {
                foreach (string platName in solution.Platforms)
                {
                    foreach (KeyValuePair<String, SolutionProject> projKvp in solution.Projects)
                    {
                        string cfg = string.Format("{0}|{1}", configName, platName);
                        SolutionProject slnProj = projKvp.Value;
                        
                        if (slnProj.SolutionProjectSettingDict.ContainsKey(cfg))
                        {
                            SolutionProjectSetting setting = slnProj.SolutionProjectSettingDict[cfg];
                            if (setting.ProjectConfig != null && setting.ProjectConfig.Length > 0)
                            {
                                string cfgLine = configName + "|" + platName;
                                if (!writtenConfigs.Contains(cfgLine))
                                {
                                    writtenConfigs.Add(cfgLine);
                                    string cfgOut = string.Format("\t\t{0} = {0}", cfgLine);
                                    tw.WriteLine(cfgOut);
                                }
                            }
                        }
                    }
                }
            }

            tw.WriteLine("\tEndGlobalSection");
            
        }
        
        #endregion // Solution Methods

    } // VsSlnExporter
} // ProjectGenerator.Exporters namespace
