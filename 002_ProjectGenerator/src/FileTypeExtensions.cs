namespace ProjectGenerator
{
    using System;
    using RSG.Base.Logging.Universal;

    public static class FileTypeExtensions
    {
        private static CacheEnum<FileType, FileTypeExtensionAttribute> cache = new CacheEnum<FileType, FileTypeExtensionAttribute>(FileType.None);

        /// <summary>
        /// An empty name or one made only of dots gives None; other names are matched with a
        /// leading dot added, so "cpp" and ".cpp" find the same entry.
        /// </summary>
        public static FileType Create(IUniversalLog log, string fileTypeName, bool errorOnFailure = true)
        {
            // If someone does something similar to what path.GetExtension() does which returns an empty string if there is no extension.
            if (fileTypeName.TrimStart('.') == string.Empty)
            {
                return FileType.None;
            }

            // Make sure we have a dot at the front
            if (fileTypeName[0] != '.')
            {
                fileTypeName = "." + fileTypeName;
            }

            FileType fileType = cache[fileTypeName];

            // Pass errorOnFailure as false to probe names that may legitimately be unknown without
            // logging an error.
            if (fileType == FileType.Invalid && errorOnFailure)
            {
                log.Error("Invalid FileType {0}", fileTypeName);
            }

            return fileType;
        }

        public static string EnumToString(this FileType fileType)
        {
            return cache[fileType];
        }

        /// <summary>
        /// Any recognised extension counts as a source file; only None and Invalid are excluded.
        /// </summary>
        public static bool IsSourceFile(this FileType fileType)
        {
            return fileType != FileType.None && fileType != FileType.Invalid;
        }
    }
}
