/*
 * Builds name and number tables in the static constructor for every Exporter member. It also adds
 * synthesized variants for members that carry all the attribute types listed in
 * autoCreateExporters, such as a "_UNITY" variant for members marked with UnityAttribute. Variants
 * are numbered from 25 upward and cast to Exporter, although no declared member has those values.
 * The extension methods use these tables to translate between names, numbers and base exporters.
 * Construct reads the stored attributes to pick an IProjectExporter class and invokes one of its
 * public constructors by reflection.
 */
namespace ProjectGenerator
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using ProjectGenerator.Independent;
    using RSG.Base.Logging.Universal;

    public static class ExporterExtensions
    {
        private static CacheEnum<Exporter, MakeFileAttribute> cache = new CacheEnum<Exporter, MakeFileAttribute>(Exporter.INVALID);
        /// <summary>
        /// Maps a name, whether declared or a suffixed variant, to its numeric value and the
        /// attributes that apply to it; names are matched case-sensitively.
        /// </summary>
        private static Dictionary<string, Tuple<int, Object[]>> allExporters = new Dictionary<string, Tuple<int, Object[]>>();
        /// <summary>
        /// Reverse table keyed by numeric value, giving the name, the declared member the entry
        /// derives from, and its attributes; each entry in allExporters has a matching entry here.
        /// </summary>
        private static Dictionary<int, Tuple<string, Exporter, Object[]>> allExportersLookup = new Dictionary<int, Tuple<string, Exporter, Object[]>>();
        /// <summary>
        /// For each declared member, maps a set of trigger attribute types to the value of the
        /// variant built for it; the empty array maps to the member itself.
        /// </summary>
        private static Dictionary<Exporter, Dictionary<Type[], int>> exporterLookup = new Dictionary<Exporter, Dictionary<Type[], int>>();

        /// <summary>
        /// Each suffix is appended to a member's name, and the listed attribute types are the ones
        /// a member must carry for that suffixed variant to be created.
        /// </summary>
        private static Dictionary<string, Type[]> autoCreateExporters = new Dictionary<string, Type[]>()
        {
            { "_UNITY", new Type[] { typeof(UnityAttribute) } }
        };

        /// <summary>
        /// Compares Type arrays element by element, so a freshly built array finds a key stored
        /// under a different array instance; the default comparer would compare the arrays by
        /// reference.
        /// </summary>
        private class TypeComparer : IEqualityComparer<Type[]>
        {
            public static TypeComparer Comparer = new TypeComparer();

            public bool Equals(Type[] a, Type[] b)
            {
                if (a.Length != b.Length)
                {
                    return false;
                }
                for (int i = 0; i < a.Length; i++)
                {
                    if (a[i] != b[i])
                    {
                        return false;
                    }
                }
                return true;
            }

            /// <summary>
            /// Multiplies h1 by 33 through shift-and-add and XORs in h2, so order matters: for
            /// hashes 2 then 3 the result is (64+2)^3 = 65.
            /// </summary>
            internal static int CombineHashCodes(int h1, int h2)
            {
                return (((h1 << 5) + h1) ^ h2);
            }

            /// <summary>
            /// Folds each element's hash starting from 0, so an empty array hashes to 0; that empty
            /// array is the key under which each member's lookup stores its base value.
            /// </summary>
            public int GetHashCode(Type[] obj)
            {
                int h = 0;
                foreach (var t in obj)
                {
                    h = TypeComparer.CombineHashCodes(h, t.GetHashCode());
                }
                return h;
            }
        }

        static ExporterExtensions()
        {
            // finalEnum is pre-incremented before each use, so the first synthesized variant gets
            // 25, the next 26, and so on.
            const int startingEnumChange = 24;
            int finalEnum = startingEnumChange;

            // These are all the attribute types that trigger a variant; they are stripped from
            // base entries, so a base member never carries UnityAttribute in the tables.
            IEnumerable<Type> autoAttributeTypes = autoCreateExporters.SelectMany(a => a.Value).Distinct();

            foreach (Exporter exp in Enum.GetValues(typeof(Exporter)))
            {
                var name = string.Format("{0}", exp);
                // Reads the attributes declared on the enum member itself, found by reflecting on
                // the field with the member's name.
                var attributes = exp.GetType().GetMember(exp.ToString())[0].GetCustomAttributes(false);

                var finalAttributes = attributes.Where(a => !autoAttributeTypes.Contains(a.GetType())).ToArray();

                allExporters[exp.ToString()] = new Tuple<int, object[]>((int)exp, finalAttributes);
                allExportersLookup[((int)exp)] = new Tuple<string, Exporter, object[]>(name, exp, finalAttributes);

                Dictionary<Type[], int> lookup = new Dictionary<Type[], int>(TypeComparer.Comparer);
                // The empty type set maps to the declared value, so a lookup that requests no
                // variant returns the member unchanged.
                lookup[new Type[0]] = (int)exp;

                foreach (var pair in autoCreateExporters)
                {
                    // Counts how many of the required attribute types appear on the member; the
                    // variant is created only when all of them do.
                    int found = 0;
                    foreach (var dec in pair.Value)
                    {
                        if (attributes.Any(a => a.GetType() == dec))
                        {
                            found++;
                        }
                    }

                    if (found == pair.Value.Length)
                    {
                        // create name and store it
                        var useName = name + pair.Key;
                        // The variant's attributes are the base attributes plus the stripped
                        // trigger attributes. Example: member X with ExportAttribute and
                        // UnityAttribute yields base X with [Export] and X_UNITY with [Export,
                        // Unity] at 25 if it is the first variant built.
                        var attInst = finalAttributes.Concat(attributes.Where(a => pair.Value.Contains(a.GetType()))).ToArray();
                        allExporters[useName] = new Tuple<int, object[]>(++finalEnum, attInst);
                        allExportersLookup[finalEnum] = new Tuple<string, Exporter, object[]>(useName, exp, attInst);
                        // Stores the variant under the array instance taken from
                        // autoCreateExporters; GetExporterType later finds it with a new array
                        // through TypeComparer.
                        lookup[pair.Value] = finalEnum;
                    }
                }

                exporterLookup[exp] = lookup;
            }
        }

        /// <summary>
        /// Accepts declared names and suffixed variant names alike, matched exactly; an unknown
        /// name gives Exporter.INVALID.
        /// </summary>
        public static Exporter Create(IUniversalLog log, string exporterName)
        {
            Tuple<int, Object[]> exp;
            if (allExporters.TryGetValue(exporterName, out exp))
            {
                return (Exporter)exp.Item1;
            }
            return Exporter.INVALID;
        }

        /// <summary>
        /// Returns the registered name, including the suffix for a variant; the value must be one
        /// registered by the static constructor.
        /// </summary>
        public static string EnumToString(this Exporter exporter)
        {
            int val = (int)exporter;
            Tuple<string, Exporter, object[]> nameExple;
            allExportersLookup.TryGetValue(val, out nameExple);
            return nameExple.Item1;
        }

        /// <summary>
        /// Compares the registered name with val ignoring case, so "x_unity" matches a variant
        /// named X_UNITY; the value must be registered.
        /// </summary>
        public static bool Match(this Exporter exporter, string val)
        {
            Tuple<string, Exporter, object[]> nameExple;
            allExportersLookup.TryGetValue((int)exporter, out nameExple);
            var objAsString = nameExple.Item1;

            return string.Compare(objAsString, val, true) == 0;
        }

        /// <summary>
        /// Returns null when the value is unregistered, carries no ExportAttribute, or names an
        /// exporter type without a public static DefaultPlatformToolset property; otherwise returns
        /// that property's value as a string.
        /// </summary>
        public static string PlatformToolset(this Exporter exporter)
        {
            string toolset = null;
            Tuple<string, Exporter, object[]> nameExple;

            Type exporterType = null;
            if (allExportersLookup.TryGetValue((int)exporter, out nameExple))
            {
                foreach (var attribute in nameExple.Item3)
                {
                    ExportAttribute exp = attribute as ExportAttribute;
                    if (exp != null)
                    {
                        exporterType = exp.exporter;
                        break;
                    }
                }
            }

            if (exporterType == null)
            {
                return toolset;
            }

            var field = exporterType.GetProperty("DefaultPlatformToolset", BindingFlags.Public | BindingFlags.Static);
            if (field == null)
            {
                return toolset;
            }
            toolset = (string)field.GetValue(null);
            return toolset;
        }

        /// <summary>
        /// Convert an exporter to it's base exporter type (such as visual studion 2013 rather than visual studio 2013 unity)
        /// </summary>
        /// <param name="exporter"></param>
        /// <returns></returns>
        public static Exporter GetBaseExporter(this Exporter exporter)
        {
            // For a declared member Item2 is the member itself, and for a variant it is the member
            // the variant was built from; an unregistered value gives INVALID.
            Exporter exp = Exporter.INVALID;
            Tuple<string, Exporter, object[]> nameExple;
            if (allExportersLookup.TryGetValue((int)exporter, out nameExple))
            {
                exp = nameExple.Item2;
            }
            return exp;
        }

        /// <summary>
        /// Returns the exporter unchanged when unity is false. Otherwise it finds the Unity variant
        /// of the base exporter: if X_UNITY is 25, both X and X_UNITY give 25. A base without a
        /// variant gives 24, and an unregistered value gives INVALID.
        /// </summary>
        public static Exporter GetExporterType(this Exporter exporter, bool unity)
        {
            if (!unity)
            {
                return exporter;
            }

            List<Type> types = new List<Type>(3);

            if (unity)
            {
                types.Add(typeof(UnityAttribute));
            }

            Dictionary<Type[], int> lookup;
            if (!exporterLookup.TryGetValue(exporter.GetBaseExporter(), out lookup))
            {
                return Exporter.INVALID;
            }

            int finalType;
            if (!lookup.TryGetValue(types.ToArray(), out finalType))
            {
                finalType = 24;
            }
            return (Exporter)finalType;
        }

        public static IProjectExporter Construct(this Exporter exporter, IUniversalLog log, string mangle)
        {
            IProjectExporter instanced = null;

            // Unpack attributes
            ExportAttribute exporterType = null;

            // Only variants keep UnityAttribute, so unity becomes true just for synthesized Unity
            // values; the first ExportAttribute found names the class to build.
            bool unity = false;
            {
                Tuple<string, Exporter, object[]> nameExple;
                if (allExportersLookup.TryGetValue((int)exporter, out nameExple))
                {
                    foreach (var att in nameExple.Item3)
                    {
                        unity |= att is UnityAttribute;

                        if (exporterType == null)
                        {
                            exporterType = att as ExportAttribute;
                        }
                    }
                }
            }
            if (exporterType == null)
            {
                // When no ExportAttribute is found, or the value is unregistered, there is nothing
                // to construct, so the method returns null instead of throwing.
                return null;
            }
            List<Object> parameters = new List<Object>();
            // Now construct with the parameters listed
            foreach (var constructor in exporterType.exporter.GetConstructors(BindingFlags.Public | BindingFlags.Instance))
            {
                parameters.Clear();
                foreach (var p in constructor.GetParameters())
                {
                    if (p.ParameterType == typeof(IUniversalLog))
                    {
                        parameters.Add(log);
                        continue;
                    }
                    else if (p.ParameterType == typeof(string) && p.Name == "mangle")
                    {
                        parameters.Add(mangle);
                        continue;
                    }
                    else if (p.ParameterType == typeof(bool))
                    {
                        if (p.Name == "unity")
                        {
                            parameters.Add(unity);
                            continue;
                        }
                        else
                        {
                            throw new Exception(string.Format("Unhandled exporter parameter {0} of type {1} for {2}", p.Name, p.ParameterType, exporter));
                        }
                    }
                    else if (p.ParameterType == typeof(Platform) && p.Name == "_platform")
                    {
                        parameters.Add(exporterType.targetsPlatform);
                        continue;
                    }
                    else if (p.ParameterType == typeof(Exporter) && p.Name == "visualStudioExporterType")
                    {
                        // Passes the value as given, so a Unity variant reaches the exporter
                        // instead of its base.
                        parameters.Add(exporter);
                        continue;
                    }
                    else
                    {
                        // A parameter that fits none of the known patterns throws at once, outside
                        // the try below, so later constructors are not tried.
                        throw new Exception(string.Format("Unhandled exporter parameter {0} of type {1} for {2}", p.Name, p.ParameterType, exporter));
                    }
                }

                // A constructor that throws while running is skipped and the next one is tried;
                // the first one that succeeds ends the loop.
                try
                {
                    instanced = (IProjectExporter)constructor.Invoke(parameters.ToArray());
                }
                catch (Exception)
                {
                    continue;
                }
                break;
            }

            // Still null here when every constructor threw or the type has no public instance
            // constructors.
            if (instanced == null)
            {
                throw new Exception(string.Format("Failed to create the exporter {0}", exporter));
            }
            return instanced;
        }
    }
}
