/*
 * Maps Platform values to and from strings through three cached lookups: plain member name,
 * MakeFileAttribute text and makefile suffix text. It also exposes per-platform flags read from
 * each member's PlatformAttribute or Win32PlatformAttribute. Parsing prefers the suffix form and
 * falls back to the other lookups.
 */
namespace ProjectGenerator
{
    using System;
    using System.Reflection;
    using RSG.Base.Extensions;
    using RSG.Base.Logging;
    using RSG.Base.Logging.Universal;

    /// <summary>
    /// The make file platform suffix attribute class
    /// </summary>
    public class MakefilePlatformSuffixAttribute : Attribute
    {
        public string Text
        {
            get;
            set;
        }

        public MakefilePlatformSuffixAttribute(string text)
        {
            this.Text = text;
        }
    }

    public static class PlatformExtensions
    {
        /// <summary>
        /// Create and StringToEnum consult these caches in a fixed order; EnumToString returns the
        /// MakeFileAttribute text and MakefilePlatformSuffix returns the suffix text.
        /// </summary>
        private static CacheEnum<Platform> cache = new CacheEnum<Platform>(Platform.Invalid);
        private static CacheEnum<Platform, MakeFileAttribute> attributeCache = new CacheEnum<Platform, MakeFileAttribute>(Platform.Invalid);
        private static CacheEnum<Platform, MakefilePlatformSuffixAttribute> suffixCache = new CacheEnum<Platform, MakefilePlatformSuffixAttribute>(Platform.Invalid);

        public static Platform Create(IUniversalLog log, string platformName)
        {
            Platform platform;
            // A suffix match is used directly; otherwise the member-name lookup decides, and an
            // Invalid result from it is logged as an error and still returned.
            if (!suffixCache.TryGetValue(platformName, out platform))
            {
                platform = cache[platformName];
            }

            if (platform == Platform.Invalid)
            {
                log.Error("Invalid platform {0}", platformName);
            }
            return platform;
        }

        public static string MakefilePlatformSuffix(this Platform platform)
        {
            return suffixCache[platform];
        }

        public static string EnumToString(this Platform platform)
        {
            return attributeCache[platform];
        }

        /// <summary>
        /// Tries suffix text, then member name, then MakeFileAttribute text, and returns the first
        /// hit; nothing is logged, and if all three miss it returns whatever the last TryGetValue
        /// leaves in o.
        /// </summary>
        public static Platform StringToEnum(this string platformName)
        {
            Platform o;
            if (suffixCache.TryGetValue(platformName, out o))
                return o;
            if (cache.TryGetValue(platformName, out o))
                return o;
            attributeCache.TryGetValue(platformName, out o);
            return o;
        }

        public static bool Match(this Platform obj, string val)
        {
            string objAsString = obj.EnumToString();
            return string.Compare(objAsString, val, true) == 0;
        }

        /// <summary>
        /// Every platform reports precompiled-header support; the argument is not consulted.
        /// </summary>
        public static bool SupportsPch(this Platform obj)
        {
            return true;
        }

        /// <summary>
        /// This reader and the three after it each return false for a platform with no
        /// PlatformAttribute instead of throwing.
        /// </summary>
        public static bool Deployable(this Platform obj)
        {
            var platform = obj.GetAttributeOfType<PlatformAttribute>();
            return (platform != null) && platform.deployable;
        }

        public static bool ShouldSkipCopyingSymbols(this Platform obj)
        {
            var platform = obj.GetAttributeOfType<PlatformAttribute>();
            return (platform != null) && platform.skipCopyingSymbolsToOutputDirectory;
        }

        public static bool ExportsVcxproj(this Platform obj)
        {
            var platform = obj.GetAttributeOfType<PlatformAttribute>();
            return (platform != null) && platform.exportsVcxproj;
        }

        public static bool HasLayoutDirectory(this Platform obj)
        {
            var platform = obj.GetAttributeOfType<PlatformAttribute>();
            bool ret = false;
            if (platform != null)
            {
                ret = platform.hasLayoutFolder;
            }
            return ret;
        }

        public static bool MSPlatform(this Platform obj)
        {
            return obj.GetAttributeOfType<Win32PlatformAttribute>() != null;
        }

        /// <summary>
        /// Reads the attribute directly from the enum member and accepts it only when its exact
        /// type is Win32PlatformAttribute, so a platform marked with a subclass of it gives false
        /// here.
        /// </summary>
        public static bool WindowsPlatform(this Platform obj)
        {
            var attributes = obj.GetType().GetMember(obj.ToString());
            var attribute = attributes[0].GetCustomAttribute<Win32PlatformAttribute>();
            return attribute != null && attribute.GetType() == typeof(Win32PlatformAttribute);
        }
    }
}
