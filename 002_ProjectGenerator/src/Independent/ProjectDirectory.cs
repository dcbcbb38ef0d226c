using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using LitJson;
using System.Diagnostics;

namespace ProjectGenerator.Independent
{
    [Serializable, DebuggerDisplay("{Path}")]
    public class ProjectDirectory
    {
        #region Properties
        public String Path
        {
            get;
            set;
        }

        public List<ProjectFile> Files
        {
            get;
            set;
        }

        public List<ProjectDirectory> Directories
        {
            get;
            set;
        }

        /// <summary>
        /// Whether or not the directory virtual or not. This is specifically for
        /// the visual studio solution file generation where it needs to be able
        /// to include files not located in the project directory structure.
        /// </summary>
        public Boolean IsVirtual
        {
            get;
            set;
        }
        #endregion // Properties

        /// <summary>
        /// The parameterless constructor leaves Files and Directories null; it is there for
        /// deserialisation and cloning.
        /// </summary>
        public ProjectDirectory()
        {
        }

        public ProjectDirectory(String workingDirectory)
            : this(workingDirectory, false)
        { }

        public ProjectDirectory(String workingDirectory, Boolean isVirtual)
        {
            this.Path = workingDirectory;
            this.Files = new List<ProjectFile>();
            this.Directories = new List<ProjectDirectory>();
            this.IsVirtual = isVirtual;
        }

        public override String ToString()
        {
            return Path;
        }

        public Boolean Add(ProjectDirectory dir)
        {
            // Path is compared without regard to case. Only an existing entry whose IsVirtual
            // matches the added directory's counts as a duplicate, so the same path can appear once
            // virtual and once not.
            if (this.Directories.Exists((a) => PathComparer.IgnoreCase.Equals(a.Path, dir.Path) && a.IsVirtual == dir.IsVirtual))
            {
                return false;
            }

            this.Directories.Add(dir);

            return true;
        }

        /// <summary>
        /// Returns false and adds nothing if a file with the same path, ignoring case, is already
        /// present.
        /// </summary>
        public Boolean Add(ProjectFile file)
        {
            if (this.Files.Exists((a) => PathComparer.IgnoreCase.Equals(a.Path, file.Path)))
            {
                return false;
            }

            this.Files.Add(file);

            return true;
        }

        public Boolean AddParserFile(ProjectFile file)
        {
            file.Parse = true;

            return Add(file);
        }

        public Boolean AddCustomFile(ProjectFile file)
        {
            file.Custom = true;

            return Add(file);
        }
    }
}
