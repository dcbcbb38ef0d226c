/*
 * Plain data holders: a source string with a file list that the constructor leaves null, and for
 * each file a name and an updated flag starting true.
 */
namespace ProjectGenerator
{
    using System.Collections.Generic;

    public class ExportedFile
    {
        public string fileName;
        public bool updated = true;

        public ExportedFile()
        {
        }

        public ExportedFile(string name)
        {
            fileName = name;
        }
    }

    public class ExportedInfo
    {
        public string source;
        public List<ExportedFile> files;

        public ExportedInfo()
        {
        }
    }
}
