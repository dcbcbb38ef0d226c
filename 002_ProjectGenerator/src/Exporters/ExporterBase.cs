/*
 * Shared base for project and solution exporters. It holds the Project or Solution being written,
 * resolves output and filter paths relative to it, and produces stable GUIDs for the generated
 * files. GUIDs come either from a sidecar ".guid" file beside the project, created on first use,
 * or from a SHA-1 hash of a lower-cased file name checked against a per-instance map. Unity builds
 * run in two steps: DesignateUnity assigns project files to compilation units by regex, then
 * UnityTransform writes one "_unity_<project>_<unit>.cpp" per unit into a "_Unity" folder and adds
 * it to the project tree. A static, locked set ensures each unity file path is written at most
 * once across all exporter instances.
 */
using ProjectGenerator.Independent;
using ProjectGenerator.Utils;
using RSG.Base.Logging;
using RSG.Base.Logging.Universal;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace ProjectGenerator.Exporters
{
    public class ExporterBase
    {
        /// <summary>
        /// Backing value for outputDirectory. Empty means "not yet resolved", so the getter keeps
        /// retrying until Project or Solution becomes valid.
        /// </summary>
        private string _outputDirectory = "";
        /// <summary>
        /// Extension of the sidecar file that ProjectGuid reads and writes to keep a project's GUID
        /// the same between runs.
        /// </summary>
        public static readonly string GUID_FILETYPE = ".guid";
        /// <summary>
        /// Appended to project and solution names when the Unity switch is on, e.g. "core" becomes
        /// "core_unity".
        /// </summary>
        protected static readonly string UNITY = "_unity";
        /// <summary>
        /// Prefix of generated unity source files; with project "core" and unit key "0" the file is
        /// "_unity_core_0.cpp".
        /// </summary>
        protected static readonly string UNITY_PREFIX = "_unity_";
        protected static readonly string PARCODEGEN_EXECUTABLE = "$(RS_TOOLSROOT)\\bin\\coding\\python\\parCodeGen.exe";
        protected static readonly string PARCODEGEN_DEPENDENCY = "$(RS_TOOLSROOT)\\bin\\coding\\python\\parCodeGen.zip";
        protected static readonly string PARSER_HDR = "_parser.h";
        protected static readonly string PARSER_XSD = "_parser.xsd";

        /// <summary>
        /// Preprocessor symbol that each generated unity file defines if it is not already defined.
        /// </summary>
        private static readonly string UNITY_DEFINE = "__UNITYBUILD";
        /// <summary>
        /// Header included before every source file in a unity file; the epilogue below is included
        /// after it.
        /// </summary>
        private static readonly string UNITY_PROLOGUE = "forceinclude/_unity_prologue.h";
        private static readonly string UNITY_EPILOGUE = "forceinclude/_unity_epilogue.h";
        protected static readonly string UNITY_CONFIG_FILETYPE = ".unity";
        protected static readonly string UNITY_FOLDERNAME = "_Unity";
        protected static readonly string PROJGEN_FOLDER = "_projgen";
        /// <summary>
        /// Full paths of unity files already written, compared case-insensitively. It is static, so
        /// it is shared by every exporter instance, and MakeUnityFiles guards it with a lock.
        /// </summary>
        private static HashSet<String> createdUnityFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Language starts as None, so ProjectGuid only warns about unexpected project names once a
        /// subclass sets it to Cpp.
        /// </summary>
        public ExporterBase(IUniversalLog log, String mangle, bool unity, bool exportsProjects, bool exportsSolutions)
        {
            Log = log;
            GuidsUsed = new Dictionary<String, String>();
            Mangler = mangle;
            Unity = unity;
            ExportsProjects = exportsProjects;
            ExportsSolutions = exportsSolutions;
            Language = Language.None;
        }

        public Project Project { get; set; }

        public Solution Solution { get; set; }

        public bool ExportsProjects { get; set; }

        public bool ExportsSolutions { get; set; }

        public Language Language { get; set; }

        /// <summary>
        /// Lazily resolves to the folder of the project file, or of the solution file when no valid
        /// project is set. Once a non-empty value is stored it is kept, so later changes to Project
        /// or Solution do not move it; an explicit set replaces it.
        /// </summary>
        protected string outputDirectory
        {
            get
            {
                // If path not set, try to set it up
                if (String.IsNullOrEmpty(_outputDirectory))
                {
                    if (Project != null && Project.IsValid())
                    {
                        _outputDirectory = Path.GetDirectoryName(Project.Path);
                    }
                    else if (Solution != null && Solution.IsValid())
                    {
                        _outputDirectory = Path.GetDirectoryName(Solution.Path);
                    }
                }

                return _outputDirectory;
            }
            set
            {
                _outputDirectory = value;
            }
        }

        // GUID to filename map
        protected Dictionary<string, string> GuidsUsed { get; set; }

        // Path mangler for patching "hybrid" paths on client machines.
        protected string Mangler { get; set; }

        // GenUnity switch.
        protected bool Unity { get; set; }

        protected IUniversalLog Log { get; set; }

        /// <summary>
        /// For example, project "core" gives "core.unity".
        /// </summary>
        private string UnityConfigFilename
        {
            get
            {
                return Project.Name + ExporterBase.UNITY_CONFIG_FILETYPE;
            }
        }

        // Solution Valid check.
        public bool IsSolutionValid()
        {
            return (Solution != null && Solution.IsValid());
        }

        // Project Valid check.
        public bool IsProjectValid()
        {
            return (Project != null && Project.IsValid());
        }

        /// <summary>
        /// Lists the unity files MakeUnityFiles would produce, using the same
        /// "_unity_&lt;name&gt;_&lt;key&gt;.cpp" naming under "&lt;project folder&gt;\_Unity",
        /// without creating them or touching the project tree. It adds nothing unless the project
        /// is valid, the Unity switch is on and the project's Unity settings are enabled.
        /// </summary>
        public void PreDetermineExportedUnityFiles(ICollection<ExportedFile> filenames)
        {
            if (IsProjectValid() && Unity && Project.Unity.Enabled)
            {
                if (Project.Unity.CompilationUnits.Count > 0)
                {
                    var projectDir = System.IO.Path.GetDirectoryName(Project.Path);
                    var currDir = System.IO.Path.Combine(projectDir, ExporterBase.UNITY_FOLDERNAME);

                    foreach (var kvp in Project.Unity.CompilationUnits)
                    {
                        var fileName = String.Format("{0}{1}_{2}.cpp", ExporterBase.UNITY_PREFIX, Project.Name, kvp.Key);
                        var filePath = Path.Combine(currDir, fileName);
                        var fileToExport = new ExportedFile(filePath);

                        filenames.Add(fileToExport);
                    }
                }
            }
        }

        // Helper method to return the first target for the specified platform.
        protected Target GetFirstTargetForPlatform(Platform _platform)
        {
            // Returns null when no target has that platform.
            return Project.Targets.FirstOrDefault(t => t.Platform == _platform);
        }

        /// <summary>
        /// Only the first target decides; with no targets, or a null first entry, the result is
        /// Invalid.
        /// </summary>
        protected ProjectType.StandardValues GetProjectType()
        {
            if (Project.Targets.Any())
            {
                Target target = Project.Targets.First();
                if (target != null)
                {
                    return target.ProjectType.Standard;
                }
            }
            return ProjectType.StandardValues.Invalid;
        }

        // Helper method to return the solution name.
        protected String GetSolutionName()
        {
            return Solution.Name + (Unity ? ExporterBase.UNITY : String.Empty);
        }

        // Helper method to return the project name.
        protected String GetProjectName()
        {
            return Project.Name + (Unity ? ExporterBase.UNITY : "");
        }

        /// <summary>
        /// Depth-first, pre-order search that returns the first match. A directory matches when its
        /// path equals the requested one ignoring case. Asking for "_Unity" instead matches any
        /// directory whose path contains "_Unity", checked case-sensitively.
        /// </summary>
        private ProjectDirectory GetProjectDirectoryByNameRecursive(string directory, ProjectDirectory dir)
        {
            if (string.Equals(dir.Path, directory, StringComparison.OrdinalIgnoreCase) ||
                (string.Equals(directory, ExporterBase.UNITY_FOLDERNAME, StringComparison.OrdinalIgnoreCase) && dir.Path.Contains(ExporterBase.UNITY_FOLDERNAME)))
            {
                return dir;
            }

            foreach (var subdir in dir.Directories)
            {
                var retval = GetProjectDirectoryByNameRecursive(directory, subdir);
                if (retval != null)
                {
                    return retval;
                }
            }
            return null;
        }

        /// <summary>
        /// Searches each top-level directory in order and returns null if none matches.
        /// </summary>
        protected ProjectDirectory GetProjectDirectoryByName(string _directory)
        {
            foreach (var dir in Project.Directories)
            {
                var retval = GetProjectDirectoryByNameRecursive(_directory, dir);
                if (retval != null)
                {
                    return retval;
                }
            }
            return null;
        }

        protected virtual bool IsTargetToBeExported(Target _target)
        {
            // The base exports no targets; subclasses override this.
            return false;
        }

        // Helper method to return the guid of an existing project file.
        protected virtual String ExtractExistingProjectGuid(string libraryPath)
        {
            // The base returns an empty string, which makes ProjectGuid fall back to a new random
            // GUID.
            return "";
        }

        // Helper method to return the project guid.
        protected String ProjectGuid(String libraryPath, String vs_version, ICollection<ExportedFile> filenamesExported = null)
        {
            String directory = Path.GetDirectoryName(libraryPath);
            // get the project name from the library path, as the library name can be not match the project name
            String projectName = Path.GetFileNameWithoutExtension(libraryPath);
            // The "_<version>" suffix is cut so every Visual Studio version of a project shares
            // one GUID file. For example, "C:\src\core_2012.vcxproj" with vs_version "2012" gives
            // "C:\src\core.guid". A suffix found at index 0 is not cut.
            int index = projectName.LastIndexOf("_" + vs_version);
            if (index > 0)
            {
                projectName = projectName.Substring(0, index);
            }
            else if (Language == Language.Cpp)
            {
                // Only warn about this for C++ projects.  This is expected to happen for all .NET projects
                Log.Warning("An unexpected projectName {0} is in use, this can lead to hard to track down GUID issues.", projectName);
            }

            String projectFile = Path.Combine(directory, projectName + ExporterBase.GUID_FILETYPE);

            String guid = "";

            ExportedFile fileToExport = new ExportedFile(projectFile);

            // An existing .guid file wins. Otherwise the GUID is taken from the existing project
            // file via ExtractExistingProjectGuid, or newly generated, and then written to the
            // .guid file. Only a newly written file is reported in filenamesExported.
            if (File.Exists(projectFile))
            {
                guid = GuidUtils.ReadFile(projectFile);
            }
            else
            {
                if (File.Exists(libraryPath))
                {
                    guid = ExtractExistingProjectGuid(libraryPath);
                }

                if (String.IsNullOrEmpty(guid))
                {
                    guid = System.Guid.NewGuid().ToString().ToUpper();
                }

                String directorypath = Path.GetDirectoryName(projectFile);

                // Ensure Directory Exists!
                if (!Directory.Exists(directorypath))
                {
                    Directory.CreateDirectory(directorypath);
                }

                Log.Message("Creating new guid in {0}", projectFile);
                // Create Project File
                File.WriteAllText(projectFile, guid);

                if (filenamesExported != null)
                {
                    filenamesExported.Add(fileToExport);
                }
            }

            // Upper-cased on return as well, so a GUID read from the .guid file or the existing
            // project file comes back in the same case as a generated one.
            return guid.ToUpper();
        }

        /// <summary>
        /// Only writes files for units already present in Project.Unity.CompilationUnits. In this
        /// class, DesignateUnity is what assigns files to units, so it runs before this.
        /// </summary>
        protected void UnityTransform(ICollection<ExportedFile> filenamesExported)
        {
            MakeUnityFiles(filenamesExported);
        }


        // Path helpers

        // Filenames to relative
        protected String FilenameToRelFilterPath(String path)
        {
            // Relative to outputDirectory. With outputDirectory "C:\src\core", the path
            // "C:\src\core\a\b.cpp" becomes ".\a\b.cpp" and then "a\b.cpp". Paths outside that
            // folder keep their "..\" parts, and a path on another drive stays absolute.
            String destPath = EvaluateRelativePath(outputDirectory, Path.GetFullPath(path));

            string remove = "." + Path.DirectorySeparatorChar;
            if (destPath.StartsWith(remove))
                destPath = destPath.Substring(remove.Length);

            return destPath;
        }

        // Filenames to relative
        protected String PathToFilterPath2(String path, String remove = null)
        {
            // Relative to the project folder; unlike PathToFilterPath, any "..\" parts are kept.
            // The remove argument deletes every occurrence of that substring.
            String relativePath = EvaluateRelativePath(Path.GetDirectoryName(Project.Path), Path.GetFullPath(path));
            if (remove != null)
                relativePath = relativePath.Replace(remove, string.Empty);

            return relativePath;
        }

        // Filenames to relative
        protected string PathToFilterPath(String path, String remove = null)
        {
            // First option is to use the folder containing the project as the root
            var projFile = Path.GetDirectoryName(Project.Path);
            // Path.Combine returns path unchanged when it is already absolute, so option1 is the
            // path relative to the project folder.
            string option1 = MakeRelativeFilterPath(Path.Combine(outputDirectory, path), remove, projFile);

            // No use trying to use the root dir if it isn't set
            if (Project.RootDirectory == string.Empty || Project.RootDirectory == null)
            {
                return option1;
            }
            // Second option is to use the root dir as the root for relative paths, but then
            // the filter path will be the full path from the root, so will include upper dirs when
            // viewed in Visual Studio, cluttering things up.
            var rootPath = Project.RootDirectory;
            // MakeRelativeFilterPath drops every "..\" and ".\" in its result, so both options are
            // plain downward paths. Comparing lengths picks the shallower filter, and a tie goes
            // to option1.
            string option2 = MakeRelativeFilterPath(path, remove, rootPath);

            // Just pick the one that gives a shorter filter path.
            if (option1.Length <= option2.Length)
                return option1;
            return option2;
        }

        // Basic GUID generator (pseudo)
        protected String PseudoGuid(String uniqueFileName)
        {
            // Lower-casing first makes the GUID independent of path case, so "A\B.cpp" and
            // "a\b.cpp" share one GUID; the map also stores the lower-cased name.
            uniqueFileName = uniqueFileName.ToLower();
            byte[] fileHash = Encoding.UTF8.GetBytes(uniqueFileName.ToLower());

            // SHA1 the hash, this allows larger paths to be used when generating the GUID
            SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider();
            // SHA-1 yields 20 bytes; the resize below keeps the first 16, which is the length
            // Guid's byte-array constructor requires.
            var sha1FileHash = sha1.ComputeHash(fileHash);

            // Guids are 16 bytes so resize us accordingly
            Array.Resize(ref sha1FileHash, 16);

            // Now use that as the basis for our pseudo guid.
            System.Guid guid = new System.Guid(sha1FileHash);

            // Make sure we haven't hit a collision before returning.
            if (GuidsUsed.ContainsKey(guid.ToString()))
            {
                // A different name that hashes to the same GUID is only logged, and the GUID is
                // still returned. The same name seen again is accepted silently. GuidsUsed belongs
                // to this instance, so matches across exporters are not checked.
                if (GuidsUsed[guid.ToString()] != uniqueFileName)
                {
                    Log.Error("Guid collision!!!!!");
                }
            }
            else
            {
                GuidsUsed.Add(guid.ToString(), uniqueFileName);
            }


            // Guid.ToString gives lower-case hex, so keys in GuidsUsed are lower-case while the
            // caller gets upper-case.
            return guid.ToString().ToUpper();
        }

        // Path to relative assets filter path
        protected String PathToRelPath(String path, String remove = null)
        {
            // Works like PathToFilterPath2 but strips every "..\" and ".\" and returns only the
            // directory part, e.g. "..\lib\x.cpp" gives "lib".
            String relativePath = EvaluateRelativePath(Path.GetDirectoryName(Project.Path), Path.GetFullPath(path));
            if (remove != null)
                relativePath = relativePath.Replace(remove, string.Empty);

            relativePath = relativePath.Replace(".." + Path.DirectorySeparatorChar, string.Empty);
            relativePath = relativePath.Replace("." + Path.DirectorySeparatorChar, string.Empty);

            return Path.GetDirectoryName(relativePath);
        }

        /// <summary>
        /// Converts a path to a relative path based on the project root directory. 
        /// The project RootDirectory path can only be used at runtime to evaluate the relative project include path. 
        /// </summary>
        protected string RelativeExpandedProjectPath(string path)
        {
            // Environment variables are expanded first because Uri needs an absolute path;
            // constructing a Uri from a relative string throws.
            string expanded = Environment.ExpandEnvironmentVariables(path);
            // The trailing backslash makes Uri treat RootDirectory as a folder; without it, the
            // last folder name would be dropped when computing the relative path.
            Uri baseUri = new Uri(Project.RootDirectory + "\\");
            Uri currUri = new Uri(expanded);
            string relative = baseUri.MakeRelativeUri(currUri).ToString();

            // Replace '/' seperators with '\'
            return relative.Replace("/", "\\");
        }

        private void MakeUnityFiles(ICollection<ExportedFile> filenamesExported)
        {
            // Nothing is created when there are no compilation units.
            if (Project.Unity.CompilationUnits.Count > 0)
            {
                String unityFolder;
                ProjectDirectory unityFilesDir;

                CreateUnityFilesFolder(out unityFolder, out unityFilesDir);

                foreach (var kvp in Project.Unity.CompilationUnits)
                {
                    var fileName = string.Format("{0}{1}_{2}.cpp", ExporterBase.UNITY_PREFIX, Project.Name, kvp.Key);
                    // Uses the same naming as PreDetermineExportedUnityFiles, but is made absolute
                    // with GetFullPath so entries in createdUnityFiles compare consistently.
                    String filePath = Path.GetFullPath(Path.Combine(unityFolder, fileName));
                    var projFile = new ProjectFile(filePath, "");
                    projFile.Unity = true;
                    // A unit is LTCG-suitable only if every file in it is; a unit with no files
                    // counts as suitable.
                    projFile.SuitableForLtcg = kvp.Value.All(f => f.SuitableForLtcg);
                    // The project entry is added on every call, even when another exporter already
                    // wrote the file, so each project still lists its unity files.
                    unityFilesDir.Add(projFile);

                    lock (createdUnityFiles)
                    {
                        // A path already written by any exporter is skipped, so it is neither
                        // rewritten nor reported again in filenamesExported.
                        if (createdUnityFiles.Contains(filePath))
                        {
                            continue;
                        }

                        WarnReadOnlyUnityFile(filePath);

                        ExportedFile fileToExport = new ExportedFile(filePath);
                        fileToExport.updated = CreateUnityFile(kvp, filePath);
                        filenamesExported.Add(fileToExport);

                        // Recorded even if CreateUnityFile logged an error, so later calls do not
                        // retry that file.
                        createdUnityFiles.Add(filePath);
                    }
                }
            }
        }

        public bool IsUnity()
        {
            return Unity;
        }

        public void DesignateUnity()
        {
            // Does nothing unless the Unity switch, a valid project and the project's Unity
            // setting all hold.
            if (Unity && IsProjectValid() && Project.Unity.Enabled)
            {
                // For each directory / file in the project - convert to a CU
                foreach (var dir in Project.Directories)
                {
                    RecurseDirectoryUnity(dir);
                }
            }
        }

        public Exporter GetExporterType
        {
            get
            {
                // Exporters that do not implement IProjectExporter report INVALID; the others map
                // their ExporterType using the Unity switch.
                var exporterBase = (this as IProjectExporter);
                if (exporterBase == null) return Exporter.INVALID;
                return exporterBase.ExporterType.GetExporterType(IsUnity());
            }
        }

        private void RecurseDirectoryUnity(ProjectDirectory directory)
        {
            // Files flagged Parse, Custom or Unity are never grouped, so generated unity files are
            // not pulled into another unit.
            foreach (var file in directory.Files.Where(f => !f.Parse && !f.Custom && !f.Unity))
            {
                string filename = Path.GetFileName(file.Path);
                // Exclusions match on the bare file name, ignoring case, so an entry excludes that
                // name in every folder.
                if (!Project.Unity.Exclusions.Contains(filename, StringComparer.OrdinalIgnoreCase))
                {
                    // The regexes see the path relative to outputDirectory with forward slashes,
                    // e.g. "a/b.cpp".
                    var relativefilename = FilenameToRelFilterPath(file.Path).Replace('\\', '/');
                    foreach (var kvp in Project.Unity.CompilationUnitSetup)
                    {
                        // The first setup whose regex matches takes the file, so the order of
                        // CompilationUnitSetup decides overlaps. A file that matches none is left
                        // out of every unit.
                        if (kvp.Value.Regex.IsMatch(relativefilename))
                        {
                            Project.Unity.AddFileToCompilationUnit(file, kvp.Key);
                            break;
                        }
                    }
                }
            }
            foreach (var dir in directory.Directories)
            {
                RecurseDirectoryUnity(dir);
            }
        }

        private bool CreateUnityFile(KeyValuePair<String, List<ProjectFile>> compilationUnit, String unityPath)
        {
            bool fileWasUpdated = false;
            var unityFileDir = System.IO.Path.GetDirectoryName(unityPath);

            try
            {
                // Creates the unity folder if needed; an existing folder is accepted.
                Directory.CreateDirectory(unityFileDir);
                using (TemporaryStream stream = new TemporaryStream(unityPath))
                {
                    stream.WriteLine(String.Empty);

                    // Environment check for multiple includes.
                    stream.WriteLine("#ifndef {0}", ExporterBase.UNITY_DEFINE);
                    stream.WriteLine("# define {0}", ExporterBase.UNITY_DEFINE);
                    stream.WriteLine("#endif //",ExporterBase.UNITY_DEFINE);
                    // Add includes
                    foreach (var projFile in compilationUnit.Value)
                    {
                        // Each member is wrapped by the prologue and epilogue includes. Its path
                        // is given relative to the unity file's folder, with forward slashes.
                        string includePath = FileUtils.GetRelativePath(projFile.Path, unityFileDir);
                        includePath = includePath.Replace("\\", "/");
                        stream.WriteLine("#include \"{0}\"", ExporterBase.UNITY_PROLOGUE);
                        stream.WriteLine("#include \"{0}\"", includePath);
                        stream.WriteLine("#include \"{0}\"", ExporterBase.UNITY_EPILOGUE);
                    }
                    stream.Close();
                    // The result is whatever the stream reports after Close. On any exception the
                    // error is logged and false is returned, so the caller carries on.
                    fileWasUpdated = stream.FileWasUpdated();
                }
            }
            catch (Exception e)
            {
                Log.ToolException(e, "Unity compilation unit error :  {0}", unityPath);
            }
            return fileWasUpdated;
        }



        private void CreateUnityFilesFolder(out String unityFolder, out ProjectDirectory unityDir)
        {
            // The unity node always hangs off the first top-level project directory. An existing
            // child with the same path, ignoring case, is reused, so repeated exports do not add
            // duplicates.
            ProjectDirectory rootDirectory = Project.Directories[0];
            String folder = Path.GetDirectoryName(Project.Path);
            folder = Path.Combine(folder, ExporterBase.UNITY_FOLDERNAME);
            ProjectDirectory unityFilesDir = rootDirectory.Directories.FirstOrDefault(a => (string.Compare(a.Path, folder, true) == 0));
            if (unityFilesDir == null)
            {
                unityDir = new ProjectDirectory(folder);
                rootDirectory.Directories.Add(unityDir);
            }
            else
            {
                unityDir = unityFilesDir;
            }
            unityFolder = folder;
        }

        // Evaluate a relative path filename based on a main directory path.
        protected static String EvaluateRelativePath(String mainDirPath, String absoluteFilePath)
        {
            // Both paths are trimmed of outer separators and split; then the common leading parts
            // are counted, ignoring case.
            string[] firstPathParts = mainDirPath.
                Trim(Path.DirectorySeparatorChar).Split(Path.DirectorySeparatorChar);
            string[] secondPathParts = absoluteFilePath.
                Trim(Path.DirectorySeparatorChar).Split(Path.DirectorySeparatorChar);

            int sameCounter = 0;
            for (int i = 0; i < Math.Min(firstPathParts.Length, secondPathParts.Length); i++)
            {
                if (!firstPathParts[i].Equals(secondPathParts[i], StringComparison.OrdinalIgnoreCase))
                    break;
                sameCounter++;
            }
            // With no shared leading part, such as a different drive, the absolute path is
            // returned unchanged.
            if (sameCounter == 0)
            {
                return absoluteFilePath;
            }

            String newPath = string.Empty;
            // Emits one ".." per remaining part of mainDirPath, or "." if none remain, then the
            // rest of the file path. For example, "C:\src\core" and "C:\src\lib\x.cpp" share 2
            // parts, giving "..\lib\x.cpp"; "C:\src\core\a.cpp" gives ".\a.cpp".
            for (int i = sameCounter; i < firstPathParts.Length; i++)
            {
                if (i > sameCounter)
                    newPath += Path.DirectorySeparatorChar;
                newPath += "..";
            }
            if (newPath.Length == 0)
                newPath = ".";
            for (int i = sameCounter; i < secondPathParts.Length; i++)
            {
                newPath += Path.DirectorySeparatorChar;
                newPath += secondPathParts[i];
            }
            return newPath;
        }

        // Convert a GUID to a fully formed string for project xml files.
        protected static string GuidToXmlString(String guid)
        {
            // For example, "ABC" becomes "{ABC}"; the value is not checked.
            return "{" + guid + "}";
        }

        // Filenames to relative
        private static string MakeRelativeFilterPath(String path, String remove, String relativeToPath)
        {
            // The remove substring is deleted before the "..\" and ".\" parts are stripped.
            String destPath = EvaluateRelativePath(relativeToPath, Path.GetFullPath(path));
            if (remove != null)
                destPath = destPath.Replace(remove, string.Empty);

            destPath = destPath.Replace(".." + Path.DirectorySeparatorChar, string.Empty);
            destPath = destPath.Replace("." + Path.DirectorySeparatorChar, string.Empty);
            return destPath;
        }

        private void WarnReadOnlyUnityFile(String unityPath)
        {
            // Only warns; the write is still attempted.
            if (File.Exists(unityPath) && ((File.GetAttributes(unityPath) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly))
            {
                Log.Warning("Readonly File {0} should be writable.", unityPath);
            }
        }
    }
}
