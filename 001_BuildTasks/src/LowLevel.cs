/*
 * Stores per-makefile Projgen state as XML cache files in a folder below the code root, and uses
 * file timestamps to decide whether a makefile must be regenerated. CacheFileInfo pairs a path
 * with its last write time. ProjGenCache records the projgen file, the build file and lists of
 * dependencies, uses, inputs and outputs. Callers set the code root, load a cache, check or update
 * it, then save it. The cache file's own write time is the reference the staleness checks compare
 * against. The loggers are static, so whichever task set them last receives all messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using System.Diagnostics;
using RSG.Base.Logging;
using RSG.Base.Logging.Universal;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;

namespace BuildTasks
{
    /// <summary>
    /// Path plus the write time read when the object was built; the parameterless constructor lets
    /// XmlSerializer recreate it.
    /// </summary>
    [DebuggerDisplay("{name} {modified}")]
    public class CacheFileInfo
    {
        public string name { get; set; }
        public DateTime modified;
        public CacheFileInfo()
        {

        }
        public CacheFileInfo(string inName)
        {
            name = inName;
            // The time is captured once; later changes to the file show up only when the checks
            // read the time again.
            modified = File.GetLastWriteTime(name);
        }
    }

    /// <summary>
    /// Only the version, the four file records and the four lists are serialized. The XmlIgnore
    /// flags always start false after a load and are set by the update and check methods.
    /// </summary>
    [DebuggerDisplay("{makefile}")]
    public class ProjGenCache
    {
        // version
        public int version;

        // projgen
        public CacheFileInfo projgen = null;

        // build file
        public CacheFileInfo buildFile = null;

        // makefile
        public CacheFileInfo makefile = null;

        // cacheFilename
        public CacheFileInfo cacheFilename = null;

        // projgen changed
        [XmlIgnore]
        public bool dirtyProjgen;

        // dependencies changed
        [XmlIgnore]
        public bool dirtyDependencies;

        // uses changed
        [XmlIgnore]
        public bool dirtyUses;

        // inputs changed
        [XmlIgnore]
        public bool dirtyInputs;

        // build file changed
        [XmlIgnore]
        public bool dirtyBuildFile;

        // out of date ? 
        [XmlIgnore]
        public bool outOfDate;

        // forced dirty
        [XmlIgnore]
        public bool force;

        // outputs are missing
        [XmlIgnore]
        private bool outputsMissing;

        /// <summary>
        /// Set by each task before it loads caches; static, so every cache shares one sink.
        /// </summary>
        public static TaskLoggingHelper taskLog = null;

        // first version
        public static int currentVersion = 1;
        /// <summary>
        /// A loaded cache with a version below this is discarded and replaced by a new one.
        /// </summary>
        public static int minCompatibleVersion = 1;


        /// <summary>
        /// The default root is an unexpanded environment variable; FixPath expands it, so a cache
        /// folder exists even before a task sets the root.
        /// </summary>
        static ProjGenCache()
        {
            SetCodeRoot("%RS_CODEBRANCH%" + Path.DirectorySeparatorChar);
        }

        private static string cacheFolder = "";
        private static string cacheRoot = "";
        /// <summary>
        /// Adds a trailing separator, resolves the root through FixPath, and creates objects\cache
        /// beneath it; errors from the creation are ignored. An empty root throws from Last().
        /// </summary>
        public static void SetCodeRoot(string root)
        {
            if(root.Last() != Path.DirectorySeparatorChar && root.Last() != Path.AltDirectorySeparatorChar)
            {
                root += Path.DirectorySeparatorChar;
            }
            cacheRoot = FixPath(root);
            cacheFolder = Path.Combine(cacheRoot, "objects", "cache") + Path.DirectorySeparatorChar;
            try
            {
                Directory.CreateDirectory(cacheFolder);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Only dependencies feed the timestamp checks. Outputs are checked only for existence,
        /// inputs are read by UpdateProjectTLogs, and uses are only recorded.
        /// </summary>
        public List<CacheFileInfo> dependencies { get; set; } = new List<CacheFileInfo>();
        public List<CacheFileInfo> uses = new List<CacheFileInfo>();
        public List<CacheFileInfo> inputs = new List<CacheFileInfo>();
        public List<CacheFileInfo> outputs = new List<CacheFileInfo>();

        public static IUniversalLog log = null;
        /// <summary>
        /// Each message goes to whichever of the two sinks is set; either may be null.
        /// </summary>
        private static void LogMessage(String msg)
        {
            if(taskLog != null)
            {
                taskLog.LogMessage(msg);
            }
            log?.Message(msg);
        }
        private static void LogMessage(MessageImportance importance, String msg)
        {
            if (taskLog != null)
            {
                taskLog.LogMessage(importance, msg);
            }
            log?.Message(msg);
        }
        private static void LogException( Exception ex, String msg)
        {
            if (taskLog != null)
            {
                taskLog.LogError(msg);
                taskLog.LogErrorFromException(ex);
            }
            log?.ToolException(ex, msg);
        }

        public ProjGenCache(string file)
        {
            // knowing the name of the file isn't useful unless we know the makefile project file 
            makefile = new CacheFileInfo(file);
        }

        public ProjGenCache()
        {
        }

        /// <summary>
        /// Expands environment variables, turns '/' into the platform separator and returns the
        /// full path with the casing found on disk.
        /// </summary>
        public static string FixPath(string path)
        {
            path = Environment.ExpandEnvironmentVariables(path).Replace('/', Path.DirectorySeparatorChar);
            return FileUtils.GetNameOnDisk(path);
        }
        public static string FixPath(string root, string local)
        {
            root = Environment.ExpandEnvironmentVariables(root).Replace('/', Path.DirectorySeparatorChar);
            local = Environment.ExpandEnvironmentVariables(local).Replace('/', Path.DirectorySeparatorChar);
            return FileUtils.GetNameOnDisk(Path.Combine(root, local));
        }

        /// <summary>
        /// Reads the XML cache for a makefile. A read or parse failure is logged and treated like a
        /// missing file, and a version below minCompatibleVersion is thrown away. In either case a
        /// fresh cache is created. The makefile and cache file records are refreshed on every load,
        /// and force is taken from the argument.
        /// </summary>
        public static ProjGenCache LoadCache(string fileName, bool forceDirty)
        {
            ProjGenCache cache = null;
            string cacheName = GetCacheName(fileName);
            if (File.Exists(cacheName))
            {
                try
                {
                    XmlSerializer xs = new XmlSerializer(typeof(ProjGenCache));
                    using (TextReader reader = new StreamReader(cacheName))
                    {
                        cache = (ProjGenCache)xs.Deserialize(reader);
                        reader.Close();
                    }

                    if (cache != null && cache.version < ProjGenCache.minCompatibleVersion)
                    {
                        LogMessage(String.Format("{0} : version mismatch: {1} / {2}", fileName, cache.version, ProjGenCache.minCompatibleVersion));
                        cache = null;
                    }
                }
                catch (Exception ex)
                {
                    LogException(ex, "Cache load of " + cacheName + " failed");
                }
                if(cache == null)
                {
                    LogMessage(fileName + " : no cache " + cacheName );
                }
                else if(cache.buildFile == null)
                {
                    LogMessage(fileName + " : build: EMPTY");
                }
            }
            if (cache == null)
            {
                LogMessage("Creating new cache " + cacheName + " ");
                cache = new ProjGenCache(fileName);
            }
            // After each load this holds the cache file's last save time. For a fresh cache with
            // no file on disk, GetLastWriteTime returns a fixed sentinel time far in the past, so
            // every existing file counts as newer.
            cache.cacheFilename = new CacheFileInfo(cacheName);
            cache.makefile = new CacheFileInfo(fileName);
            cache.force = forceDirty;
            return cache;
        }

        /// <summary>
        /// Stamps the current version before writing; a failure is logged and not thrown.
        /// </summary>
        public static void SaveCache(string fileName, ProjGenCache cache)
        {
            string cacheName = GetCacheName(fileName);
            try
            {
                cache.version = currentVersion;
                XmlSerializer xs = new XmlSerializer(typeof(ProjGenCache));
                using (TextWriter writer = new StreamWriter(cacheName))
                {
                    xs.Serialize(writer, cache);
                    writer.Close();
                }
            }
            catch (Exception ex)
            {
                LogException(ex, "Cache save of " + cacheName + " failed");
            }
        }

        /// <summary>
        /// Get the name of the cache file for this filename
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static string GetCacheName(string fileName)
        {
            // E.g. C:\code\src\a.vcxproj with root C:\code\ becomes C:\code\src\a.vcxproj.cache.
            // Made relative, that is .\src\a.vcxproj.cache, which turns into
            // ._src_a.vcxproj.cache. Substring(2) drops "._", leaving src_a.vcxproj.cache inside
            // the cache folder.
            string cacheName = fileName;
            if(!cacheName.EndsWith(".cache", StringComparison.OrdinalIgnoreCase))
            {
                cacheName += ".cache";
            }
            cacheName = FileUtils.GetRelativePath(cacheName, cacheRoot).Replace(Path.DirectorySeparatorChar, '_').Substring(2);
            cacheName = Path.Combine(ProjGenCache.cacheFolder, cacheName);
            return cacheName;
        }

        /// <summary>
        /// Paths are compared case-insensitively. A first value or a changed path records a new
        /// file record and sets the matching dirty flag; an unchanged path keeps the old record and
        /// its old time.
        /// </summary>
        public void UpdateProjgen(string newProjgen, string newBuildFile)
        {
            if (projgen == null || String.Compare(projgen.name, newProjgen, true) != 0)
            {
                projgen = new CacheFileInfo(newProjgen);
                dirtyProjgen = true;
            }

            if (buildFile == null || String.Compare(buildFile.name, newBuildFile, true) != 0)
            {
                buildFile = new CacheFileInfo(newBuildFile);
                dirtyBuildFile = true;
            }
        }

        /// <summary>
        /// Null, unnamed, missing, or newer-than-cache files all count as newer and set outOfDate.
        /// The log line tolerates a null or unnamed info.
        /// </summary>
        private bool CheckNewerFile(CacheFileInfo info)
        {
            if( info == null || String.IsNullOrEmpty(info.name) || !File.Exists(info.name) || File.GetLastWriteTime(info.name) > cacheFilename.modified)
            {
                LogMessage(MessageImportance.Low, "ProjGen: " + info?.name + " NEWER THAN " + cacheFilename.name + " " + (String.IsNullOrEmpty(info?.name) ? "" : File.GetLastWriteTime(info.name).ToString()) + " > " + cacheFilename.modified.ToString());
                // outOfDate is only ever set here. CheckOutOfDate clears it before checking, but
                // GetOutOfDateFiles does not.
                outOfDate = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks in order: force, missing outputs, the projgen file, the build file, then
        /// dependencies, and stops at the first hit. A null projgen fails the check, so a fresh
        /// cache is always out of date. The force branch returns without clearing any flags.
        /// </summary>
        public bool CheckOutOfDate()
        {
            if (force)
            {
                LogMessage(MessageImportance.Low, "ProjGen: forced");
                return true;
            }

            // check that each output exists
            outOfDate = false;
            outputsMissing = false;
            foreach (var outFile in outputs)
            {
                if (!File.Exists(outFile.name))
                {
                    LogMessage(MessageImportance.Low, "ProjGen: " + outFile.name + " MISSING");
                    outputsMissing = true;
                    return true;
                }
            }
            
            // check project file (makefile proj)
            if (CheckNewerFile(projgen))
            {
                return true;
            }

            // 2nd chance, rule files
            if (CheckNewerFile(buildFile))
            {
                return true;
            }

            // 3rd chance, dependencies
            foreach (var cacheInfo in dependencies)
            {
                if (CheckNewerFile(cacheInfo))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Unlike CheckOutOfDate, it checks every recorded file instead of stopping early, ignores
        /// force and outputs, and returns all stale names.
        /// </summary>
        public List<string> GetOutOfDateFiles()
        {
            List<string> outOfDateFiles = new List<string>();
            if (CheckNewerFile(projgen))
            {
                outOfDateFiles.Add(projgen.name);
            }

            if (CheckNewerFile(buildFile))
            {
                outOfDateFiles.Add(buildFile.name);
            }

            foreach (var cacheInfo in dependencies)
            {
                if (CheckNewerFile(cacheInfo))
                {
                    outOfDateFiles.Add(cacheInfo.name);
                }
            }

            return outOfDateFiles;
        }

        /// <summary>
        /// Each Add method stores the full path and skips names already present under a
        /// case-insensitive match, so duplicates never set a dirty flag.
        /// </summary>
        public void AddDependency(string file)
        {
            file = Path.GetFullPath(file);
            if (!dependencies.Exists(a => String.Compare(a.name, file, true) == 0))
            {
                dependencies.Add(new CacheFileInfo(file));
                dirtyDependencies = true;
            }
        }

        public void AddUses(string file)
        {
            file = Path.GetFullPath(file);
            if (!uses.Exists(a => String.Compare(a.name, file, true) == 0))
            {
                uses.Add(new CacheFileInfo(file));
                dirtyUses = true;
            }
        }

        public void AddInput(string file)
        {
            file = Path.GetFullPath(file);
            if (!inputs.Exists(a => String.Compare(a.name, file, true) == 0))
            {
                inputs.Add(new CacheFileInfo(file));
                dirtyInputs = true;
            }
        }

        /// <summary>
        /// Adding an output sets no dirty flag; missing outputs are caught only by CheckOutOfDate.
        /// </summary>
        public void AddOutput(string file)
        {
            file = Path.GetFullPath(file);
            if (!outputs.Exists(a => String.Compare(a.name, file, true) == 0))
            {
                outputs.Add(new CacheFileInfo(file));
            }
        }

        /// <summary>
        /// Clears the four lists but keeps the file records and the dirty flags.
        /// </summary>
        public void Reset()
        {
            dependencies.Clear();
            uses.Clear();
            inputs.Clear();
            outputs.Clear();
        }

        /// <summary>
        /// Computed from every flag and never serialized; assigned values are discarded.
        /// </summary>
        [XmlIgnore]
        public bool dirty
        {
            get
            {
                return dirtyProjgen || dirtyDependencies || dirtyUses || dirtyInputs || dirtyBuildFile || outOfDate || force || outputsMissing;
            }
            set { }
        }
    }
}
