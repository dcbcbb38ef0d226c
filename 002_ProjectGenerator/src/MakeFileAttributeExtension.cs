/*
 * Builds two-way lookups between enum values and strings. The EnumExtensions helpers fill a
 * value-to-text map by reflection, either from an attribute's Text property or from member names.
 * Each CacheEnum inverts that map into a case-insensitive text-to-value map when constructed. The
 * indexers fall back to the default value given to the constructor, or to an empty string, when a
 * lookup misses.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace ProjectGenerator
{
    static class EnumExtensions
    {
        /// <summary>
        /// A must have a readable Text property. Each member takes the first non-null text among
        /// its A attributes, trimmed; members without one are left out of the map.
        /// </summary>
        public static void Cache<T,A>(this Enum e, Dictionary<T, string> cache)
        {
            Type enumType = e.GetType();
            foreach (T value in Enum.GetValues(enumType))
            {
                FieldInfo fieldInfo = enumType.GetField(value.ToString());
                var attributes = fieldInfo.GetCustomAttributes(typeof(A), false);
                foreach(var a in attributes)
                {
                    var property = typeof(A).GetProperty("Text");
                    string desc = property.GetValue(a) as string;

                    if (desc != null)
                    {
                        cache.Add(value, desc.Trim());
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Maps each value to its member name, so lookups go by name.
        /// </summary>
        public static void Cache<T>(this Enum e, Dictionary<T, string> cache)
        {
            Type enumType = e.GetType();
            foreach (T value in Enum.GetValues(enumType))
            {
                cache.Add(value, value.ToString());
            }
        }
    }

    class CacheEnum<T, A>
    {
        Dictionary<T, string> CachedAttribute = new Dictionary<T, string>();
        /// <summary>
        /// Text lookups ignore case, so when two values share a text this way only one of them
        /// keeps it.
        /// </summary>
        Dictionary<string, T> CachedName = new Dictionary<string, T>(StringComparer.OrdinalIgnoreCase);

        T enumDefault;

        /// <summary>
        /// Unlike the string indexer, this does not trim the name.
        /// </summary>
        public bool TryGetValue(string name, out T ret)
        {
            return CachedName.TryGetValue(name, out ret);
        }

        public bool TryGetValue(T value, out string ret)
        {
            return CachedAttribute.TryGetValue(value, out ret);
        }

        public CacheEnum(T defaultValue)
        {
            this.enumDefault = defaultValue;
            // Only the type of this default enum instance matters, since it gives Cache an Enum to
            // extend. A T that is not an enum fails this cast.
            Enum a = (Enum)Activator.CreateInstance(typeof(T));
            EnumExtensions.Cache<T, A>(a, CachedAttribute);

            foreach (var pair in CachedAttribute)
            {
                CachedName[pair.Value] = pair.Key;
            }
        }

        /// <summary>
        /// The name is trimmed first, so surrounding spaces don't matter; a miss returns the
        /// constructor's default rather than throwing.
        /// </summary>
        public T this[string name]
        {
            get
            {
                T res;
                if (CachedName.TryGetValue(name.Trim(), out res) == false)
                    return enumDefault;
                return res;
            }
            private set { }
        }
        public string this[T op]
        {
            get
            {
                string res;
                if (CachedAttribute.TryGetValue(op, out res) == false)
                    return "";
                return res;
            }
            private set { }
        }
    }

    /// <summary>
    /// Same as the attribute version but keyed on member names.
    /// </summary>
    class CacheEnum<T>
    {
        Dictionary<T, string> CachedAttribute = new Dictionary<T, string>();
        Dictionary<string, T> CachedName = new Dictionary<string, T>(StringComparer.OrdinalIgnoreCase);

        T enumDefault;

        public bool TryGetValue(string name, out T ret)
        {
            return CachedName.TryGetValue(name, out ret);
        }

        public bool TryGetValue(T value, out string ret)
        {
            return CachedAttribute.TryGetValue(value, out ret);
        }

        public CacheEnum(T defaultValue)
        {
            this.enumDefault = defaultValue;
            Enum a = (Enum)Activator.CreateInstance(typeof(T));
            EnumExtensions.Cache<T>(a, CachedAttribute);

            foreach (var pair in CachedAttribute)
            {
                CachedName[pair.Value] = pair.Key;
            }
        }

        public T this[string name]
        {
            get
            {
                T res;
                if (CachedName.TryGetValue(name.Trim(), out res) == false)
                    return enumDefault;
                return res;
            }
            private set { }
        }
        public string this[T op]
        {
            get
            {
                string res;
                if (CachedAttribute.TryGetValue(op, out res) == false)
                    return "";
                return res;
            }
            private set { }
        }
    }
}
