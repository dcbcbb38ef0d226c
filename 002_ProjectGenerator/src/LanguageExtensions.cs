/*
 * Converts between Language values and their names through a cached lookup, and works out a
 * project's language. InferLanguage checks four things in order: an iOS first target, the first
 * target's General.Language setting, a depth-first scan of the project's directories for a
 * recognised source extension, and finally the project's own Language.
 */
namespace ProjectGenerator
{
    using System;
    using System.Linq;
    using RSG.Base.Logging;
    using RSG.Base.Logging.Universal;

    public static class LanguageExtensions
    {
        private static CacheEnum<Language, MakeFileAttribute> cache = new CacheEnum<Language, MakeFileAttribute>(Language.None);

        /// <summary>
        /// An unrecognised name is logged as an error, but Invalid is still returned for the caller
        /// to handle.
        /// </summary>
        public static Language Create(IUniversalLog log, string languageName)
        {
            Language language = cache[languageName];

            if (language == Language.Invalid)
            {
                log.Error("Invalid language {0}", languageName);
            }

            return language;
        }

        public static string EnumToString(this Language language)
        {
            return cache[language];
        }

        public static bool Match(this Language obj, string val)
        {
            string objAsString = obj.EnumToString();
            return string.Compare(objAsString, val, true) == 0;
        }

        public static Language InferLanguage(IUniversalLog log, ProjectGenerator.Independent.Project project)
        {
            Language language = project.Language;
            ProjectGenerator.Independent.Target target = project.Targets.FirstOrDefault();
            // Only the first target is checked; an iOS target forces ObjC before any setting or
            // file is examined.
            if (target != null && target.Platform == Platform.IOS)
            {
                return Language.ObjC;
            }

            if (target != null && !string.IsNullOrWhiteSpace(target.Settings.General.Language))
            {
                // Parsed against enum member names ignoring case; a setting that fails to parse
                // falls through to the directory scan.
                if (Enum.TryParse(target.Settings.General.Language, true, out language))
                {
                    return language;
                }
            }

            // The first directory whose scan finds a language wins, and later directories are not
            // searched.
            foreach (var dir in project.Directories)
            {
                language = RecurseDirectoryForLanguage(log, dir);
                if (language != Language.None)
                {
                    break;
                }
            }

            if (language == Language.None)
            {
                language = project.Language;
            }
            return language;
        }

        private static Language RecurseDirectoryForLanguage(IUniversalLog log, ProjectGenerator.Independent.ProjectDirectory directory)
        {
            // Subdirectories are searched before this directory's own files, so a root holding
            // a.cs with a subfolder holding b.mm yields ObjC.
            foreach (var dir in directory.Directories)
            {
                Language language = RecurseDirectoryForLanguage(log, dir);
                if (language != Language.None)
                {
                    return language;
                }
            }

            foreach (var file in directory.Files)
            {
                string ext = System.IO.Path.GetExtension(file.Path);
                // FileTypeExtensions.Create logs an unrecognised extension as an error, and the
                // switch skips it; a file without an extension gives FileType.None with no error.
                var type = FileTypeExtensions.Create(log, ext);
                switch (type)
                {
                    case FileType.M:
                    case FileType.MM:
                        return Language.ObjC;

                    case FileType.Cpp:
                    case FileType.C:
                    case FileType.CC:
                        return Language.Cpp;

                    case FileType.Cs:
                        return Language.Cs;

                    case FileType.Fx:
                        return Language.Fx;
                }
            }

            return Language.None;
        }
    }
}
