/*
 * Prepares a solution for an iOS Visual Studio export by rewriting each project's path to sit
 * under an IOS_VS platform folder, then hands the solution to a version-specific solution
 * exporter. Export first rewrites the paths and creates the platform and solution folders, and
 * only then chooses the exporter from the base exporter type. PreDetermineExportedFiles predicts
 * the same .sln path that GetIOSVSSolutionFilePath builds. A second, small exporter writes a list
 * of source file names in lower case, one per line.
 */
using ProjectGenerator.Independent;
using RSG.Base.Logging.Universal;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace ProjectGenerator.Exporters
{
    class IOSVSSolutionExporter : ExporterBase, IProjectExporter
    {
        #region Fields
        private static readonly string IOSVS_PLATFORM_DIRECTORY = "IOS_VS";
        private static readonly string IOSVS_SLN_NAME_PREFIX = "IOS_VS";
        private static readonly string IOSVS_VSSLN_EXTENSION = ".sln";

        private static readonly string VS_VERSION_2012 = "2012";
        private static readonly string VS_VERSION_2015 = "2015";
        private static readonly string VS_VERSION_2017 = "2017";
        private static readonly string VS_VERSION_2019 = "2019";

        /// <summary>
        /// The requested exporter type; ExporterType returns it unchanged, while Export switches on
        /// its base exporter.
        /// </summary>
        private Exporter _visualStudioExporterType;
        #endregion // Fields

        #region Constructor(s)
        public IOSVSSolutionExporter(IUniversalLog log, string mangle, bool unity, Exporter visualStudioExporterType)
            : base(log, mangle, unity, false, true)
        {
            _visualStudioExporterType = visualStudioExporterType;

            Exporter baseExporter = _visualStudioExporterType.GetBaseExporter();
        }
        #endregion // Constructor(s)

        #region IProjectExporter Implementation
        public void PreDetermineExportedFiles(ICollection<ExportedFile> filenames)
        {
            if (IsSolutionValid())
            {
                string ios_sln_filepath = GetIOSVSSolutionFilePath();

                filenames.Add(new ExportedFile(ios_sln_filepath));
            }
        }

        /// <summary>
        /// Convert the default solution to a project for IOS_VS export then export it
        /// </summary>
        public bool Export(ICollection<ExportedFile> o_filenamesExported, bool verify)
        {
            // If the solution is invalid, or no case below matches, nothing is written and true is
            // still returned.
            if (IsSolutionValid())
            {
                // This rewrites project paths in place on the shared Solution, so it is meant to
                // run once per solution; a second run would nest the other projects' paths under
                // another IOS_VS folder.
                ConvertSolutionForIOSVSExport();
                CreatePlatformDirectory();
                CreateSolutionDirectory();

                IProjectExporter solutionExporter = null;
                Exporter sln_exporter_type = _visualStudioExporterType.GetBaseExporter();
                switch (sln_exporter_type)
                {
                    case Exporter.IOS_VS2012_SLN:
                        solutionExporter = new IOSVS2012SolutionExporter(Log, Mangler, Unity);
                        break;
                    case Exporter.IOS_VS2015_SLN:
                        solutionExporter = new IOSVS2015SolutionExporter(Log, Mangler, Unity);
                        break;
                    case Exporter.IOS_VS2017_SLN:
                        solutionExporter = new IOSVS2017SolutionExporter(Log, Mangler, Unity);
                        break;
                    case Exporter.IOS_VS2019_SLN:
                        solutionExporter = new IOSVS2019SolutionExporter(Log, Mangler, Unity);
                        break;
                }

                if (null != solutionExporter)
                {
                    // The delegate exporter receives the solution whose paths were already
                    // converted above.
                    solutionExporter.Solution = Solution;
                    return solutionExporter.Export(o_filenamesExported, verify);
                }
            }

            return true;
        }

        public Exporter ExporterType
        {
            get { return _visualStudioExporterType; }
        }
        #endregion // IProjectExporter Implementation

        #region Private Methods
        private string GetPlatformDirectory()
        {
            return IOSVS_PLATFORM_DIRECTORY;
        }

        private string GetVSVersionString()
        {
            if (_visualStudioExporterType == Exporter.IOS_VS2012_SLN)
            {
                return VS_VERSION_2012;
            }
            else if (_visualStudioExporterType == Exporter.IOS_VS2015_SLN)
            {
                return VS_VERSION_2015;
            }
            else if (_visualStudioExporterType == Exporter.IOS_VS2017_SLN)
            {
                return VS_VERSION_2017;
            }
            else if (_visualStudioExporterType == Exporter.IOS_VS2019_SLN)
            {
                return VS_VERSION_2019;
            }

            // The comparison is against the exporter type itself rather than its base, so any
            // other value gives an empty version, which yields a name such as "IOS_VS_Game_.sln".
            return String.Empty;
        }

        private string GetIOSVSSolutionFilePath()
        {
            // For example, solution name "Game", Visual Studio 2015 and no Unity give
            // "IOS_VS\<solution name>\IOS_VS_Game_2015.sln"; the backslashes are swapped for the
            // platform separator below before the string is joined to outputDirectory.
            string projectFilename = string.Format("{0}\\{1}\\{2}_{3}_{4}{5}{6}",
                GetPlatformDirectory(),
                GetSolutionName(),
                IOSVS_SLN_NAME_PREFIX,
                Solution.Name,
                GetVSVersionString(),
                Unity ? UNITY : "",
                IOSVS_VSSLN_EXTENSION);

            return Path.Combine(outputDirectory, projectFilename.Replace('\\', Path.DirectorySeparatorChar));
        }

        private void ConvertSolutionForIOSVSExport()
        {
            Debug.Assert(this.Solution != null);

            // First() throws on a solution with no projects. The first project gets a fresh
            // absolute path built from its Name; its old path is not used.
            var baseSolutionProject = Solution.Projects.First();
            var baseProject = baseSolutionProject.Value;
            string baseUnSuffixedPath = baseProject.UnSuffixedPath;
            // Here the Unity suffix is appended to the last segment, whereas
            // ConvertProjectUnsuffixedPath puts it on the folder.
            string baseProjectPath = Path.Combine(outputDirectory, IOSVS_PLATFORM_DIRECTORY, baseProject.Name, baseProject.Name + (Unity ? UNITY : ""));
            baseProject.UnSuffixedPath = baseProjectPath;

            // Every project after the first keeps its own parent folders and gains an IOS_VS
            // level.
            foreach (var solutionProject in Solution.Projects.Skip(1))
            {
                var project = solutionProject.Value;
                var unSuffixedPath = project.UnSuffixedPath;

                var convertedUnsuffixedPath = ConvertProjectUnsuffixedPath(unSuffixedPath);
                project.UnSuffixedPath = convertedUnsuffixedPath;
            }

            // This runs only after every path has been rewritten.
            Solution.ReadProjectGuids(true);
        }

        private string ConvertProjectUnsuffixedPath(string _path)
        {
            string convertedPath = _path;

            // Splits on the platform separator, so the path must already use it.
            string[] splitPath = convertedPath.Split(Path.DirectorySeparatorChar);
            convertedPath = String.Empty;
            // All segments except the last are rebuilt with a trailing separator. For example,
            // with '/' and no Unity, "a/b/Proj" becomes "a/b/" and then "a/b/IOS_VS/Proj/Proj".
            foreach (var stringSection in splitPath.Take(splitPath.Count() - 1))
            {
                convertedPath += stringSection;
                convertedPath += Path.DirectorySeparatorChar;
            }

            // With Unity, the same input gives "a/b/IOS_VS/Proj" followed by the UNITY suffix,
            // then "/Proj". A path with no separator, such as "Proj", becomes the relative
            // "IOS_VS/Proj/Proj".
            convertedPath += IOSVS_PLATFORM_DIRECTORY + Path.DirectorySeparatorChar + splitPath.Last() + (Unity ? UNITY : "") + Path.DirectorySeparatorChar + splitPath.Last();

            return convertedPath;
        }

        private void CreatePlatformDirectory()
        {
            string platformDirectoryPath = Path.Combine(outputDirectory, GetPlatformDirectory());
            if (!Directory.Exists(platformDirectoryPath))
            {
                Directory.CreateDirectory(platformDirectoryPath);
            }
        }

        private void CreateSolutionDirectory()
        {
            // The same platform and solution folders appear in the path GetIOSVSSolutionFilePath
            // builds, so the .sln lands inside the folder created here.
            string platformDirectoryPath = GetPlatformDirectory()+"\\"+GetSolutionName();
            string solutionDirectoryPath = Path.Combine(outputDirectory, platformDirectoryPath);
            if (!Directory.Exists(solutionDirectoryPath))
            {
                Directory.CreateDirectory(solutionDirectoryPath);
            }
        }
        #endregion // Private Methods

    } // ProjectGenerator.Exporters.IOSVSSolutionExporter {Class}

    class IOSVSSrcListFileExporter : BaseFileExporter
    {
        #region Fields
        private List<string> _sourceFiles;
        #endregion // Fields

        #region Constructor(s)
        public IOSVSSrcListFileExporter(string filePath, List<String> sourceFiles)
            : base(filePath)
        {
            _sourceFiles = sourceFiles;
        }
        #endregion // Constructor(s)

        #region BaseFileExporter Overrides
        /// <summary>
        /// Export out all of the source project files into a single file with names that are lowercased.
        /// </summary>
        public override bool Export(string filePath)
        {
            // The file at GetFilePath() is overwritten (append is false), and the filePath
            // argument is not read. The using block closes the writer even if a write throws.
            using (_document = new StreamWriter(GetFilePath(), false))
            {
                foreach (var filename in _sourceFiles)
                {
                    // ToLower follows the current culture's casing rules. The list's order and any
                    // duplicates are written exactly as given.
                    string lower_filename = filename.ToLower();
                    WriteLine(lower_filename);
                }
            }

            // Returns true whenever no exception escapes, including for an empty list, which
            // leaves an empty file.
            return true;
        }
        #endregion // BaseFileExporter Overrides
    } // ProjectGenerator.Exporters.IOSVSSrcListFileExporter {Class}
} // ProjectGenerator.Exporters {Namespace}
