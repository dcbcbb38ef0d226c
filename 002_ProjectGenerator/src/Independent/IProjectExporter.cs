using System.Collections.Generic;

namespace ProjectGenerator.Independent
{
    /// <summary>
    /// Interface for exporting a combined solution with the make file 
    /// parser to various IDEs. The Design and Editor projects export to
    /// separate projects in most cases. This is why we must parse the 
    /// makefile for ALL build targets BEFORE exporting.
    /// </summary>
    public interface IProjectExporter
    {
        Exporter ExporterType { get; }
        Exporter GetExporterType { get; }

        bool IsUnity();
        void DesignateUnity();

        /// <summary>
        /// Per the summary above, Project and Solution are filled from a makefile parsed for all
        /// build targets before Export runs.
        /// </summary>
        Project Project { get; set; }
        Solution Solution { get; set; }

        // The language to be generated. If set to none, will be determined
        // by project properties.
        Language Language { get; set; }

        /// <summary>
        /// PreDetermineExportedFiles and Export both take a collection of ExportedFile entries.
        /// </summary>
        void PreDetermineExportedFiles(System.Collections.Generic.ICollection<ExportedFile> filenames);
        bool Export(ICollection<ExportedFile> filenames, bool verify);

        // Whether or not to actually export projects and solutions
        // Useful in the case where we want to export solutions only
        bool ExportsProjects { get; set; }
        /// <summary>
        /// Clearing ExportsProjects while leaving ExportsSolutions set gives a solution-only
        /// export.
        /// </summary>
        bool ExportsSolutions { get; set; }
    }
}
