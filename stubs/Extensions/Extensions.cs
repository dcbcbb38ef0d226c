// Stand-in for the in-house base library (RSG.Base.Extensions): the extension methods that the
// program calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace RSG.Base.Extensions
{
    public static class StringExtensions
    {
        public static bool Contains(this String s, String value, StringComparison comparisonType)
        {
            return s.IndexOf(value, comparisonType) >= 0;
        }
    }

    public static class EnumerableExtensions
    {
        /// <summary>
        /// True when the sequence holds no element.
        /// </summary>
        public static bool None<T>(this IEnumerable<T> source)
        {
            return !source.Any();
        }

        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                collection.Add(item);
            }
        }

        /// <summary>
        /// Keeps the first element for each key, in order.
        /// </summary>
        public static IEnumerable<T> Distinct<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector)
        {
            HashSet<TKey> seen = new HashSet<TKey>();
            foreach (T item in source)
            {
                if (seen.Add(keySelector(item)))
                {
                    yield return item;
                }
            }
        }
    }

    public static class EnumExtensions
    {
        /// <summary>
        /// The attribute of type T, or of a type derived from it, on the enum member; null when
        /// there is none.
        /// </summary>
        public static T GetAttributeOfType<T>(this Enum value) where T : Attribute
        {
            var member = value.GetType().GetField(value.ToString());
            return member == null ? null : member.GetCustomAttributes(typeof(T), false).OfType<T>().FirstOrDefault();
        }
    }
}
