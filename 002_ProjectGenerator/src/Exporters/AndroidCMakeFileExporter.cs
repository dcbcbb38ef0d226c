/*
 * Generates a CMake script that builds one Android library from a project description, writing it
 * to the path given at construction. Export first derives the lower-cased target name and fills
 * three instance lists (compiled sources, excluded sources, parse-marked schema files) by walking
 * the project's directories. All paths are made relative to the URI built from Export's filePath
 * argument. Linker libraries become module directories and include names; then module paths,
 * per-configuration flag variables, the library, include directories, compile and link settings,
 * build-order dependencies and code-generation commands are written, in that order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using ProjectGenerator.Independent;
using RSG.Base.Extensions;
using RSG.Base.Logging;
using RSG.Base.Logging.Universal;

namespace ProjectGenerator.Exporters
{
    public class AndroidCMakeFileExporter : BaseFileExporter
    {
        /// <summary>
        /// The tool run by each generated custom command; $ENV{RAGE_DIR} is left for CMake to
        /// expand when it processes the script.
        /// </summary>
        private static readonly String PARCODEGEN_BINARY_PATH = "$ENV{RAGE_DIR}/../tools/bin/parCodeGen/parCodeGen.exe";

        /// <summary>
        /// The unity flag changes three things: the project name and each linker library get a
        /// "_unity" suffix, and source paths containing "_unity" are kept only when it is set.
        /// </summary>
        public AndroidCMakeFileExporter(String filePath, Boolean unity, Project project, IUniversalLog log)
            : base(filePath)
        {
            this._project = project;
            this._isUnityBuild = unity;
            this._log = log;
        }

        #region Methods

        public override Boolean Export(String filePath)
        {
            // Must be set before anything is written, since every variable and target name below
            // is built from it.
            this._projectName = this.GetProjectName();
            // First() throws if the project has no Android target; only the first one decides
            // project type and libraries, while all of them are visited for per-configuration
            // settings.
            IEnumerable<Target> targets = this._project.Targets.Where(t => (t.Platform == Platform.Android));

            Target androidTarget = targets.First();
            // Relative paths below are computed against this URI, while the file itself is written
            // to GetFilePath(); MakeRelativeUri works from the directory part, so the file name in
            // this URI does not affect results.
            this._makefileUri = new Uri(filePath);

            // Fills _sourceFiles, _sourceFilesExcluded and _pscFiles, which the writing steps
            // below read.
            this.GenerateListsFromProject(this._project, this._makefileUri);

            ICollection<String> requiredNonPscModules = new List<String>();
            ICollection<String> requiredPscModules = new List<String>();
            ICollection<String> includeList = new List<String>();
            foreach (String library in androidTarget.Settings.Linker.Libraries)
            {
                // Example: library "..\core\core" in a unity build becomes "..\core\core_unity";
                // with current directory C:\work\game the file name is "core_unity" and the module
                // directory C:\work\core\Android\.
                String likelyCMakeFileToInclude = library + (this._isUnityBuild ? "_unity" : String.Empty);

                String absoluteCMakeFileToInclude = Path.GetFullPath(likelyCMakeFileToInclude);
                string fileName = Path.GetFileName(likelyCMakeFileToInclude);
                string directory = absoluteCMakeFileToInclude.Substring(0, absoluteCMakeFileToInclude.Length - fileName.Length);
                directory = directory + "Android\\";

                // Needed because GetFullPath keeps %VAR% text and prefixes the current directory;
                // e.g. C:\work\%RAGE_DIR%\base\Android\ with RAGE_DIR=D:\rage becomes
                // C:\work\D:\rage\base\Android\, which is then cut back to D:\rage\base\Android\.
                directory = ReplaceEnvironmentVariblesWithValues(directory);

                Uri absoluteDependencyPath = new Uri(directory);
                // The trailing backslash added above makes this a directory URI, so the relative
                // result ends in "/" and names a folder for the CMake module path.
                Uri relativeDependencyPath = this._makefileUri.MakeRelativeUri(absoluteDependencyPath);

                // The lower-cased file name serves both as the include() name and as a link and
                // dependency target name; a "_psc" ending (plus "_unity" in unity builds) puts it
                // in the PSC group.
                String normalisedFileName = fileName.ToLower();
                if (normalisedFileName.EndsWith("_psc" + (this._isUnityBuild ? "_unity" : String.Empty)))
                {
                    requiredPscModules.Add(normalisedFileName);
                }
                else
                {
                    requiredNonPscModules.Add(normalisedFileName);
                }

                includeList.Add(relativeDependencyPath.ToString());
            }

            // The file is overwritten; the base WriteLine writes only while _document is set, so
            // all output has to happen inside this block.
            using (this._document = new StreamWriter(this.GetFilePath(), false))
            {
                this.WriteLine("cmake_minimum_required(VERSION 3.4.1)");
                this.WriteLine("");
                // Static libraries get no module path; for other types each module directory is
                // listed so the include() calls below can find their scripts.
                if (androidTarget.ProjectType.Standard != ProjectType.StandardValues.Lib && includeList.Any())
                {
                    this.WriteLine("LIST(APPEND CMAKE_MODULE_PATH ");
                    this.PushTableture(1);
                    foreach (String module in includeList)
                    {
                        this.WriteLineEnvSubst(this._project.Environment, "\"" + module + "\"");
                    }
                    this.PopTableture();
                    this.WriteLine(")");
                    this.WriteLine("");
                }

                if (androidTarget.ProjectType.Standard == ProjectType.StandardValues.Dll ||
                    androidTarget.ProjectType.Standard == ProjectType.StandardValues.Unknown)
                {
                    // Includes are written only for Dll and Unknown projects, and only when at
                    // least one non-PSC module exists; with PSC modules alone, none are included.
                    if (requiredNonPscModules.Any())
                    {
                        // generate requires for the PSC modules, we really want these modules to be first in the list to make sure they get handled correctly..
                        foreach (String module in requiredPscModules)
                        {
                            this.WriteLineEnvSubst(this._project.Environment, "include(" + module + ")");
                        }
                        foreach (String module in requiredNonPscModules)
                        {
                            this.WriteLineEnvSubst(this._project.Environment, "include(" + module + ")");
                        }

                        this.WriteLine("");
                    }
                }

                this.WriteLine("project(" + this._projectName + " LANGUAGES C CXX)");
                this.WriteLine("");

                // Each file is written as ${CMAKE_CURRENT_LIST_DIR}/<relative path> so it resolves
                // from the script's own directory; with no sources the variable is never set and
                // expands to nothing in CMake.
                String projectSourceFilesVar = this._projectName + "_src_files";
                if (this._sourceFiles.Any())
                {
                    this.WriteLineEnvSubst(this._project.Environment, "set(" + projectSourceFilesVar);
                    this.PushTableture(1);
                    foreach (String sourcePath in this._sourceFiles)
                    {
                        this.WriteLineEnvSubst(this._project.Environment, "${CMAKE_CURRENT_LIST_DIR}/" + sourcePath);
                    }
                    this.PopTableture();
                    this.WriteLine(")");
                    this.WriteLine("");
                }

                // Excluded files are still listed so they belong to the library's sources;
                // set_source_files_properties further down marks them header-only so they are not
                // compiled.
                String projectSourceFilesExcludedVar = projectSourceFilesVar + "_excluded";
                if (this._sourceFilesExcluded.Any())
                {
                    this.WriteLineEnvSubst(this._project.Environment, "set(" + projectSourceFilesExcludedVar);
                    this.PushTableture(1);
                    foreach (String sourcePath in this._sourceFilesExcluded)
                    {
                        this.WriteLineEnvSubst(this._project.Environment, "${CMAKE_CURRENT_LIST_DIR}/" + sourcePath);
                    }
                    this.PopTableture();
                    this.WriteLine(")");
                    this.WriteLine("");
                }

                // Util projects get no library target, so flags, include directories and link
                // settings are all skipped for them; only the code-generation target below can
                // still be emitted.
                if (androidTarget.ProjectType.Standard != ProjectType.StandardValues.Util)
                {
                    String forceincludesVar = this._projectName + "_forceincludes";
                    String defineVar = this._projectName + "_defines";
                    String additionLibrariesVar = this._projectName + "_libraries";
                    ICollection<String> configsFound = new List<String>();
                    // Several Android targets may share a configuration; only the first target
                    // seen for each config name writes a block.
                    foreach (Target target in targets)
                    {
                        if (!configsFound.Contains(target.Config))
                        {
                            configsFound.Add(target.Config);

                            ICollection<String> preprocessorDefinitions = new List<String>();
                            // Duplicates are dropped; e.g. defines [A, B, A] produce "-DA -DB".
                            foreach (String define in target.Settings.Compiler.PreprocessorDefinitions.Distinct().ToList())
                            {
                                preprocessorDefinitions.Add("-D" + define);
                            }
                            String definitions = String.Join(" ", preprocessorDefinitions);
                            ICollection<String> forceIncludes = new List<String>();
                            foreach (String include in target.Settings.Compiler.ForceIncludes)
                            {
                                String fixedInclude = GetRelativePathForForceInclude(this._makefileUri, include);
                                forceIncludes.Add("-include " + fixedInclude);
                            }
                            String forceIncludesStr = String.Join(" ", forceIncludes);

                            IList<String> additionalLibraries = new List<String>();
                            // Each entry may hold a ';'-separated list; e.g. entries "m;z" and
                            // "c++_shared" give "m z c++_shared".
                            foreach (String libSet in target.Settings.Linker.AdditionalDependencies)
                            {
                                foreach (String lib in libSet.Split(';'))
                                {
                                    additionalLibraries.Add(lib);
                                }
                            }
                            String additionalLibrariesStr = String.Join(" ", additionalLibraries);

                            // PROJECT_BUILD_TYPE is not set by this script; if it matches no
                            // config name, the three variables stay undefined and expand to
                            // nothing.
                            this.WriteLine("if(PROJECT_BUILD_TYPE STREQUAL \"" + target.Config + "\")");
                            this.PushTableture(1);
                            this.WriteLineEnvSubst(this._project.Environment, "set(" + forceincludesVar + " \"" + forceIncludesStr + "\")");
                            this.WriteLineEnvSubst(this._project.Environment, "set(" + defineVar + " \"" + definitions + "\")");
                            // Libraries go in unquoted so CMake sees separate items; defines and
                            // force includes are quoted as one string because they are pasted into
                            // COMPILE_FLAGS.
                            this.WriteLineEnvSubst(this._project.Environment, "set(" + additionLibrariesVar + " " + additionalLibrariesStr + ")");
                            this.PopTableture();
                            this.WriteLine("endif()");
                        }
                    }
                    this.WriteLine("");

                    // Lib projects become STATIC; every other type that reaches here, Dll and
                    // Unknown included, becomes SHARED.
                    String libType = androidTarget.ProjectType.Standard == ProjectType.StandardValues.Lib ? "STATIC" : "SHARED";
                    if (this._sourceFilesExcluded.Any())
                    {
                        this.WriteLineEnvSubst(this._project.Environment, "set_source_files_properties(${" + projectSourceFilesExcludedVar + "} PROPERTIES HEADER_FILE_ONLY TRUE)");
                        this.WriteLineEnvSubst(this._project.Environment, "add_library(" + this._projectName + " " + libType + " ${" + projectSourceFilesVar + "} ${" + projectSourceFilesExcludedVar + "})");
                    }
                    else
                    {
                        this.WriteLineEnvSubst(this._project.Environment, "add_library(" + this._projectName + " " + libType + " ${" + projectSourceFilesVar + "})");
                    }

                    this.WriteLine("");

                    this.WriteOutIncludeDirectories(androidTarget, this._makefileUri);

                    String androidCompileFlags = "-flax-vector-conversions -fsigned-char -fshort-wchar";
                    // The per-config variables set in the if() blocks above are expanded here, so
                    // those blocks must come earlier in the script.
                    this.WriteLineEnvSubst(this._project.Environment, "set_target_properties(" + this._projectName + " PROPERTIES COMPILE_FLAGS \"-frtti ${" + defineVar + "} ${" + forceincludesVar + "} " + androidCompileFlags + "\")");
                    this.WriteLineEnvSubst(this._project.Environment, "set_property(TARGET " + this._projectName + " PROPERTY CXX_STANDARD 11)");

                    this.WriteLine("");

                    // Only non-PSC modules are linked; the PSC modules are used only for build
                    // ordering.
                    this.GenerateTargetDependencies(androidTarget, requiredNonPscModules, requiredPscModules, additionLibrariesVar);
                }

                // Runs for every project type with schema files, Util included; for Util the
                // custom target takes the project's name.
                if (this._pscFiles.Any())
                {
                    this.GenerateCustomTargetForPSCFiles(androidTarget, this._pscFiles);
                }
            }
            // Returns true whenever it completes; problems surface as exceptions, e.g. from
            // First() or the Uri constructor.
            return true;
        }

        /// <summary>
        /// Only Dll and Unknown projects are linked here. Each library directory becomes
        /// "-L${CMAKE_CURRENT_LIST_DIR}/&lt;relative&gt; " with a trailing space, all concatenated
        /// into one string.
        /// </summary>
        private void GenerateTargetDependencies(Target target, ICollection<String> modules, ICollection<String> psc_modules, String additionalLibraryVar)
        {
            if (target.ProjectType.Standard == ProjectType.StandardValues.Dll ||
                target.ProjectType.Standard == ProjectType.StandardValues.Unknown)
            {
                String lib_directorys = "";
                foreach (String lib_directory in target.Settings.Linker.AdditionalLibraryDirectories)
                {
                    String fixed_lib_directory = GetRelativePathFromPathString(this._makefileUri, lib_directory, this._project.Environment);
                    lib_directorys = lib_directorys + "-L${CMAKE_CURRENT_LIST_DIR}/" + fixed_lib_directory + " ";
                }

                String link_flags = "-fuse-ld=gold";

                // On a Windows host the linker is named with ".exe", giving "-fuse-ld=gold.exe";
                // elsewhere "-fuse-ld=gold".
                this.WriteLine("if (${CMAKE_HOST_SYSTEM_NAME} MATCHES \"Windows\")");
                this.PushTableture(1);
                this.WriteLineEnvSubst(this._project.Environment, "set_target_properties(" + this._projectName + " PROPERTIES LINK_FLAGS \"" + link_flags + ".exe " + lib_directorys + "\")");
                this.PopTableture();
                this.WriteLine("else ()");
                this.PushTableture(1);
                this.WriteLineEnvSubst(this._project.Environment, "set_target_properties(" + this._projectName + " PROPERTIES LINK_FLAGS \"" + link_flags + " " + lib_directorys + "\")");
                this.PopTableture();
                this.WriteLine("endif()");
                this.WriteLine("");

                String module_list = String.Join(" ", modules);

                // Wrapping the modules in --start-group/--end-group makes the GNU linker rescan
                // them, so circular references among these static libraries resolve.
                this.WriteLineEnvSubst(this._project.Environment, "target_link_libraries(" + this._projectName + " log android EGL GLESv2 -Wl,--start-group " + module_list + " ${" + additionalLibraryVar + "} -Wl,--end-group)");
                this.WriteLine("");

                // Builds a chain of build-order dependencies. Example: project "game", modules
                // [core, net], PSC modules [a_psc, b_psc]: a psc_wrapper target depending on both
                // is written, then add_dependencies(game core), (core net), (net psc_wrapper), so
                // the PSC modules build first.
                if (modules.Any() && psc_modules.Any())
                {
                    String dependencyPscModule = psc_modules.First();

                    // With a single PSC module it is chained directly and no wrapper target is
                    // written.
                    if (psc_modules.Count > 1)
                    {
                        dependencyPscModule = "psc_wrapper";

                        this.WriteLineEnvSubst(this._project.Environment, "add_custom_target(" + dependencyPscModule);
                        this.PushTableture(1);
                        this.WriteLineEnvSubst(this._project.Environment, "DEPENDS " + String.Join(" ", psc_modules));
                        this.PopTableture();
                        this.WriteLine(")");

                        this.WriteLine("");
                    }

                    List<String> dependencies = new List<String>();
                    dependencies.Add(this._projectName);
                    dependencies.AddRange(modules);
                    dependencies.Add(dependencyPscModule);

                    for (int i = 0; i < (dependencies.Count - 1); i++)
                    {
                        this.WriteLineEnvSubst(this._project.Environment, "add_dependencies(" + dependencies[i] + " " + dependencies[i + 1] + ")");
                    }
                }
            }
        }

        /// <summary>
        /// Example: project "Game" gives "game", or "game_unity" in a unity build.
        /// </summary>
        private String GetProjectName()
        {
            String name = this._project.Name;
            // There is an issue here as unity and non-unity makefiles for a certain projects can include each other,
            // thus overwriting the targets in each others file, for now we keep the same naming structure as building
            // non-unity projects (the default build) and create a seperate project for unity builds.
            return (name + (this._isUnityBuild ? "_unity" : String.Empty)).ToLower();
        }

        /// <summary>
        /// List order follows the project's directory and file order.
        /// </summary>
        private void GenerateListsFromProject(Project project, Uri makefileUri)
        {
            foreach (ProjectDirectory directory in project.Directories)
            {
                this.GatherSourceFilesFrom(directory, makefileUri);
            }
        }

        /// <summary>
        /// Depth-first: a directory's own files are added before those of its subdirectories.
        /// </summary>
        private void GatherSourceFilesFrom(ProjectDirectory dir, Uri makefileUri)
        {
            FileType[] validFileTypes = { FileType.C, FileType.Cpp, FileType.Psc };
            foreach (ProjectFile file in dir.Files)
            {
                Boolean isPscFile = false;

                String extension = System.IO.Path.GetExtension(file.Path);
                FileType fileType = FileTypeExtensions.Create(this._log, extension, true);

                // Outside unity builds any file whose path contains "_unity", in any case, is
                // skipped; unity builds keep every file.
                if (this._isUnityBuild || !file.Path.Contains("_unity", StringComparison.OrdinalIgnoreCase))
                {
                    // C, C++ and PSC-typed files are taken as they are; a file of type None is
                    // taken only when marked for parsing, and only that case is routed to the
                    // schema list.
                    if (validFileTypes.Contains(fileType) || (fileType == FileType.None && file.Parse))
                    {
                        String path = Path.GetFullPath(file.Path);

                        if (fileType == FileType.None && file.Parse)
                        {
                            // add the psc extension, this stops file lock issues when running PARCodegen multiple times
                            path += ".psc";
                            isPscFile = true;
                        }

                        Uri absoluteSourcePath = new Uri(path);
                        // Example: C:\work\src\a.cpp against C:\work\Android\game.cmake gives
                        // "../src/a.cpp".
                        Uri relativeDependencyPath = makefileUri.MakeRelativeUri(absoluteSourcePath);
                        if (!file.Excluded)
                        {
                            // only include files in the project that are intended to be compiled
                            if (isPscFile)
                            {
                                this._pscFiles.Add(relativeDependencyPath.ToString());
                            }
                            else
                            {
                                this._sourceFiles.Add(relativeDependencyPath.ToString());
                            }
                        }
                        else
                        {
                            // Excluded files, parse-marked ones included, all go to the excluded
                            // list, so no code-generation command is written for them.
                            this._sourceFilesExcluded.Add(relativeDependencyPath.ToString());
                        }
                    }
                }
            }

            foreach (ProjectDirectory subDir in dir.Directories)
            {
                this.GatherSourceFilesFrom(subDir, makefileUri);
            }
        }

        /// <summary>
        /// Handles only the first %NAME% token: it is replaced by the process environment value, or
        /// removed if the variable is unset, since String.Replace with a null value deletes the
        /// match. Then, if more than one "&lt;char&gt;:" pair appears, everything before the last
        /// one is dropped, stripping a current-directory prefix that GetFullPath put in front of an
        /// expanded absolute path.
        /// </summary>
        private String ReplaceEnvironmentVariblesWithValues(string input)
        {
            Regex rx = new Regex("%(\\S*)%");
            String output = input;
            Match m = rx.Match(output);
            if (m.Success && m.Groups.Count >= 2)
            {
                String value = Environment.GetEnvironmentVariable(m.Groups[1].ToString());
                output = output.Replace(m.ToString(), value);
            }

            Regex rx2 = new Regex("\\S:");
            MatchCollection m2 = rx2.Matches(output);
            if (m2.Count > 1)
            {
                output = output.Substring(m2[m2.Count - 1].Index);
            }

            return output;
        }

        /// <summary>
        /// Writes one target_include_directories block listing the general include path and then
        /// the compiler's extra include directories, each entry split on ';'.
        /// </summary>
        private void WriteOutIncludeDirectories(Target target, Uri makeFileUri)
        {
            if (target.ProjectType.Standard != ProjectType.StandardValues.Util)
            {
                this.WriteLineEnvSubst(this._project.Environment, "target_include_directories(" + this._projectName + " PUBLIC ");
                this.PushTableture(1);

                IEnumerable<String> includes = target.Settings.General.IncludePath.Concat(target.Settings.Compiler.AdditionalIncludeDirectories);
                Regex rxEnv = new Regex("\\$\\((\\S*)\\)");
                foreach (String include in includes)
                {
                    foreach (String path in include.Split(';'))
                    {
                        String fixedInclude = SubstPathWithEnvironment(path);
                        Match mEnv = rxEnv.Match(fixedInclude);
                        // Only a $(VAR) at the very start becomes a CMake environment reference;
                        // any other path is taken from the makefile's directory and made relative
                        // to this file.
                        if (mEnv.Success && mEnv.Groups.Count >= 2 && mEnv.Index == 0)
                        {
                            // Example: "$(RAGE_DIR)\base\src" becomes "$ENV{RAGE_DIR}\base\src",
                            // then "$ENV{RAGE_DIR}/base/src" after the slash swap below.
                            fixedInclude = fixedInclude.Replace(mEnv.ToString(), "$ENV{" + mEnv.Groups[1].ToString() + "}");
                        }
                        else
                        {
                            // Example: RootDirectory C:\proj, entry "..\inc", makefile
                            // C:\proj\Android\game.cmake gives
                            // "${CMAKE_CURRENT_LIST_DIR}/../../inc".
                            fixedInclude = "${CMAKE_CURRENT_LIST_DIR}/" + makeFileUri.MakeRelativeUri(new Uri(Path.GetFullPath(Path.Combine(this._project.RootDirectory, fixedInclude))));
                        }
                        fixedInclude = fixedInclude.Replace('\\', '/');
                        // Plain WriteLine is enough because $(ProjectDir) was already stripped by
                        // SubstPathWithEnvironment.
                        this.WriteLine(fixedInclude);
                    }
                }

                this.PopTableture();
                this.WriteLine(")");
                this.WriteLine("");
            }
        }

        /// <summary>
        /// Reads only up to the first ParserSchema element: true when its generate attribute
        /// contains "class" in any case, false when the attribute is missing or no such element
        /// exists. A missing file or malformed XML throws, which the caller catches.
        /// </summary>
        private bool PscFileGeneratesClass(string path)
        {
            using (XmlReader reader = XmlReader.Create(path))
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("ParserSchema"))
                    {
                        string type = reader.GetAttribute("generate");
                        if (type == null)
                            break;
                        return type.Contains("class", StringComparison.OrdinalIgnoreCase);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// For each schema file writes a custom command that runs the code generator to produce
        /// &lt;name&gt;_parser.h, collecting every expected output; then marks generated sources,
        /// defines depends_list, and adds an ALL custom target over it.
        /// </summary>
        private void GenerateCustomTargetForPSCFiles(Target androidTarget, ICollection<String> pscFiles)
        {
            ICollection<String> generatedFiles = new List<String>();
            ICollection<String> generatedContent = new List<String>();
            foreach (String file in pscFiles)
            {
                string fileName = GetFilePath().Replace('\\', '/');
                int lastIndexOfForwardSlash = fileName.LastIndexOf('/');
                // Schema paths are relative to the output script, so they are resolved from its
                // directory, found by cutting the script path at its last '/'.
                string path = System.IO.Path.Combine(fileName.Substring(0, lastIndexOfForwardSlash), file);

                try
                {
                    int lastIndexOfDot = file.LastIndexOf('.');
                    // Every entry ends in the ".psc" added during gathering, so this removes
                    // exactly that: "../src/data.psc" gives "../src/data", and outputs become
                    // data_parser.h plus, for class schemas, data.cpp and data.h.
                    string filenameWithoutExtension = file.Substring(0, lastIndexOfDot);

                    // The path opened is the ".psc"-suffixed one; if it cannot be read or parsed,
                    // the exception is swallowed below before anything is added or written for
                    // this file.
                    bool generateClasses = PscFileGeneratesClass(path);
                    if (generateClasses)
                    {
                        generatedFiles.Add("${CMAKE_CURRENT_LIST_DIR}/" + filenameWithoutExtension + ".cpp");
                        generatedFiles.Add("${CMAKE_CURRENT_LIST_DIR}/" + filenameWithoutExtension + ".h");
                        generatedContent.Add(filenameWithoutExtension);
                    }
                    // The schema file and the parser header always go into depends_list, whether
                    // or not classes are generated.
                    generatedFiles.Add("${CMAKE_CURRENT_LIST_DIR}/" + file);
                    generatedFiles.Add("${CMAKE_CURRENT_LIST_DIR}/" + filenameWithoutExtension + "_parser.h");

                    this.WriteLine("add_custom_command(");
                    this.PushTableture(1);
                    this.WriteLineEnvSubst(this._project.Environment, "OUTPUT \"${CMAKE_CURRENT_LIST_DIR}/" + filenameWithoutExtension + "_parser.h\"");
                    this.WriteLineEnvSubst(this._project.Environment, "COMMAND " + PARCODEGEN_BINARY_PATH + " \"${CMAKE_CURRENT_LIST_DIR}/" + file + "\"");
                    this.WriteLineEnvSubst(this._project.Environment, "DEPENDS \"${CMAKE_CURRENT_LIST_DIR}/" + file + "\"");
                    if (generateClasses)
                    {
                        // The .cpp and .h are declared as byproducts, the second on a continuation
                        // line indented two tabs, so CMake knows the command creates them.
                        this.WriteLineEnvSubst(this._project.Environment, "BYPRODUCTS \"${CMAKE_CURRENT_LIST_DIR}/" + filenameWithoutExtension + ".cpp\"");
                        this.PushTableture(2);
                        this.WriteLineEnvSubst(this._project.Environment, "\"${CMAKE_CURRENT_LIST_DIR}/" + filenameWithoutExtension + ".h\"");
                        this.PopTableture();
                    }
                    this.PopTableture();
                    this.WriteLine(")");
                    this.WriteLine("");
                }
                catch (Exception)
                {
                }
            }

            if (generatedContent.Any())
            {
                foreach (String content in generatedContent)
                {
                    // GENERATED TRUE tells CMake these files appear at build time, so their
                    // absence when CMake first processes the script is not an error.
                    this.WriteLineEnvSubst(this._project.Environment, "set_source_files_properties(\"${CMAKE_CURRENT_LIST_DIR}/" + content + ".cpp\" PROPERTIES GENERATED TRUE)");
                    this.WriteLineEnvSubst(this._project.Environment, "set_source_files_properties(\"${CMAKE_CURRENT_LIST_DIR}/" + content + ".h\" PROPERTIES GENERATED TRUE)");
                }

                this.WriteLine("");
            }

            if (generatedFiles.Any())
            {
                this.WriteLine("set(depends_list ");
                this.PushTableture(1);
                foreach (String dep in generatedFiles)
                {
                    this.WriteLineEnvSubst(this._project.Environment, dep);
                }
                this.PopTableture();
                this.WriteLine(")");
                this.WriteLine("");
            }

            // The ALL target with the collected outputs is what drives every code-generation
            // command in a normal build.
            // Projects that already declare a library target give the code-generation target its
            // own name, and the library waits for it.
            Boolean hasLibraryTarget = androidTarget.ProjectType.Standard != ProjectType.StandardValues.Util;
            String customTargetName = hasLibraryTarget ? this._projectName + "_parcodegen" : this._projectName;
            // Example: project "game" of type Dll gives "game_parcodegen" plus
            // add_dependencies(game game_parcodegen); a Util project "tools" names the target
            // "tools". With no collected outputs the target has no DEPENDS.
            this.WriteLineEnvSubst(this._project.Environment, "add_custom_target(" + customTargetName + " ALL");
            this.PushTableture(1);
            if (generatedFiles.Any())
            {
                this.WriteLineEnvSubst(this._project.Environment, "DEPENDS \"${depends_list}\"");
            }
            this.PopTableture();
            this.WriteLine(")");
            this.WriteLine("");
            if (hasLibraryTarget)
            {
                this.WriteLineEnvSubst(this._project.Environment, "add_dependencies(" + this._projectName + " " + customTargetName + ")");
                this.WriteLine("");
            }
        }

        /// <summary>
        /// A leading $(VAR) becomes $ENV{VAR} and is returned with no directory prefix. Otherwise
        /// the file is looked for relative to the current directory, then under the project root,
        /// then, for "../" paths only, one level further up; if none exists the root-based path is
        /// kept. The result is made relative to currentPath and prefixed with
        /// ${CMAKE_CURRENT_LIST_DIR}/.
        /// </summary>
        private String GetRelativePathForForceInclude(Uri currentPath, String filePath)
        {
            String fixedPath = SubstPathWithEnvironment(filePath);

            // check if it is an environment variable, if so, re-write it to be in a cmake friendly way
            Regex rxEnv = new Regex("\\$\\((\\S*)\\)");
            Match mEnv = rxEnv.Match(fixedPath);
            if (mEnv.Success && mEnv.Groups.Count == 2 && mEnv.Index == 0)
            {
                fixedPath = fixedPath.Replace(mEnv.ToString(), "$ENV{" + mEnv.Groups[1].ToString() + "}");
                fixedPath = fixedPath.Replace('\\', '/');
                return fixedPath;
            }

            String absoluteSourcePath = Path.GetFullPath(fixedPath);

            absoluteSourcePath = absoluteSourcePath.Replace('\\', '/');

            // sometimes force includes are relative to the project, attempt to resolve this here..
            if (!File.Exists(absoluteSourcePath))
            {
                // Example: root C:\proj and "inc/pch.h" give "C:/proj/inc/pch.h".
                absoluteSourcePath = (this._project.RootDirectory + "\\" + fixedPath).Replace('\\', '/');
                if (!File.Exists(absoluteSourcePath) && fixedPath.StartsWith("../"))
                {
                    // try one directory further up for includes that are relative to the parent directory
                    String hardCodedCorePath = Path.GetFullPath("../" + fixedPath);
                    hardCodedCorePath = hardCodedCorePath.Replace('\\', '/');
                    if (File.Exists(hardCodedCorePath))
                    {
                        absoluteSourcePath = hardCodedCorePath;
                    }
                }
            }

            Uri absoluteDependencyPath = new Uri(absoluteSourcePath);

            String relativeDependencyPathStr = currentPath.MakeRelativeUri(absoluteDependencyPath).ToString();

            return ("${CMAKE_CURRENT_LIST_DIR}/" + relativeDependencyPathStr);
        }

        /// <summary>
        /// Turns $(VAR) into %VAR% so Environment.ExpandEnvironmentVariables can expand it; names
        /// not in the environment stay as %VAR%. Example: "$(RAGE_DIR)\lib" with RAGE_DIR=D:\rage
        /// gives D:\rage\lib, then a path relative to the makefile URI.
        /// </summary>
        private String GetRelativePathFromPathString(Uri currentPath, String filePath, IDictionary<String, String> env)
        {
            filePath = filePath.Replace("$(", "%");
            filePath = filePath.Replace(")", "%");

            String absoluteSourcePath = Path.GetFullPath(Environment.ExpandEnvironmentVariables(filePath));

            Uri absoluteDependencyPath = new Uri(absoluteSourcePath);
            return this._makefileUri.MakeRelativeUri(absoluteDependencyPath).ToString().Replace('\\', '/');
        }

        /// <summary>
        /// Relative paths filled by GatherSourceFilesFrom; Export reads them only after
        /// GenerateListsFromProject has run.
        /// </summary>
        private ICollection<String> _sourceFiles = new List<String>();
        private ICollection<String> _sourceFilesExcluded = new List<String>();
        /// <summary>
        /// Entries here carry the added ".psc" suffix.
        /// </summary>
        private ICollection<String> _pscFiles = new List<String>();

        private Project _project;
        private IUniversalLog _log;
        private String _projectName;
        private Boolean _isUnityBuild;
        /// <summary>
        /// Set at the start of Export; every relative path in the output is computed against it.
        /// </summary>
        private Uri _makefileUri;

        #endregion // Methods
    } // AndroidCMakeFileExporter
} // ProjectGenerator.Exporters
