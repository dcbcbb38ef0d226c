/*
 * Writes a minimal Android string resource file with a single app_name entry set to the project
 * name given at construction. The file at GetFilePath() is overwritten each time, and the name is
 * inserted as-is, without XML escaping.
 */
using System.IO;

namespace ProjectGenerator.Exporters
{
    public class AndroidStringsFileExporter : BaseFileExporter
    {
        private string _projectName;

        public AndroidStringsFileExporter(string filePath, string projName)
            : base(filePath)
        {
            _projectName = projName;
        }

        public override bool Export(string filePath)
        {
            using (_document = new StreamWriter(GetFilePath(), false))
            {
                WriteLine("<resources>");
                // The project name is concatenated directly into the element text.
                WriteLine("<string name = \"app_name\">" + _projectName + "</string>");
                WriteLine("</resources>");
            }

            return true;
        }
    }
}
