using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Reflection;
using RSG.Base.Logging.Universal;

namespace ProjectGenerator.Independent
{
    /// <summary>
    /// Sets or reads values on itself by dotted name, such as "Scratch.foo" or "Deploy.RemoteRoot".
    /// </summary>
    [Serializable]
    public class PropertySetter
    {
        public Scratch Scratch { get; set; }
        public ScratchList ScratchList { get; set; }

        [CopyNotCloneAttribute]
        private IUniversalLog Log;
        static readonly string SCRATCH = "Scratch";
        static readonly string SCRATCHLIST = "ScratchList";
        static readonly string ENVIRONMENT = "Environment";

        public PropertySetter(IUniversalLog log)
        {
            this.Log = log;
        }

        /// <summary>
        /// Walks the dotted name one property at a time and sets the last one on its parent object.
        /// An unknown segment goes to Scratch, ScratchList or a SettingExtender bucket, or else is
        /// logged as an error.
        /// </summary>
        public void SetPropertyValue(string fullname, object value)
        {
            object parent = this; // this is assumed to be a PropertySetter object, and when we finally ferret through the required object, parent becomes the parent object containing the actual property information

            object child = null;
            IList<string> properties = fullname.Split('.').ToList();
            int numChildren = properties.Count;
            int i = 0;

            foreach (string propName in properties)
            {
                PropertyInfo prop = parent.GetType().GetProperty(propName);
                // if the name wasn't found, need to switch.
                if (prop == null)
                {
                    // Everything after "Scratch." becomes the key, dots included, so "Scratch.a.b"
                    // stores under "a.b". The value must be a string.
                    if (properties[0] == SCRATCH)
                    {
                        string[] strippedNames = properties.Skip(1).ToArray();
                        string name = string.Join(".", strippedNames);
                        Scratch.Add(name, ((string)value));
                        return;
                    }

                    if (properties[0] == SCRATCHLIST)
                    {
                        string[] strippedNames = properties.Skip(1).ToArray();
                        string name = string.Join(".", strippedNames);
                        ScratchList.Add(name, ((string)value));
                        return;
                    }

                    // If it is a extender, allow custom buckets to be specified without having to parse the .NET reflection type system.
                    if (parent is SettingExtender)
                    {
                        ((SettingExtender)parent).SetBucket(propName, (string)value);
                        return;
                    }

                    Log.Error("Get MakeRule property value couldn't resolve {0} in {1}", propName, fullname);
                    return;
                }
                child = parent;
                parent = prop.GetValue(parent, null);
                // A null part of the path is logged, and the next GetProperty call on null will
                // then throw.
                if (i == numChildren - 1)
                {
                    prop.SetValue(child, value, null);
                }
                else if (parent == null)
                {
                    Log.Error("Get MakeRule property didn't manage to retrieve an object for {0} in {1}", propName, fullname);
                }
                i++;
            }
        }

        /// <summary>
        /// Resolves a dotted name the same way SetPropertyValue does. An Environment name reads the
        /// process environment variable named by the second segment.
        /// </summary>
        public object GetProperty(string fullname)
        {
            object parent = this; // this is assumed to be a PropertySetter object, and when we finally ferret through the required object, parent becomes the parent object containing the actual property information
            IList<string> properties = fullname.Split('.').ToList();
            foreach (string propName in properties)
            {
                PropertyInfo prop = parent.GetType().GetProperty(propName);
                // if the name wasn't found, need to switch.
                if (prop == null)
                {
                    if ((properties.First()) == SCRATCH)
                    {
                        string[] strippedNames = properties.Skip(1).ToArray();
                        string name = string.Join(".", strippedNames);
                        return this.Scratch.Get(name);
                    }

                    if (properties[0] == SCRATCHLIST)
                    {
                        // Lists are not returned as values here; a ScratchList name always reads
                        // as an empty string.
                        return String.Empty;
                    }

                    // for certain MSBuild environmnent variables to be set, it's important to query the environment first.
                    if (properties[0] == ENVIRONMENT)
                    {
                        return System.Environment.GetEnvironmentVariable(properties[1]);
                    }

                    // If it is a extender, allow custom buckets to be specified without having to parse the .NET reflection type system.
                    if (parent is SettingExtender)
                    {
                        return ((SettingExtender)parent).GetBucket(propName);
                    }

                    Log.Error("Get MakeRule property value couldn't resolve {0} in {1}", propName, fullname);
                    return null;
                }

                parent = prop.GetValue(parent, null);
                if (parent == null)
                {
                    Log.Error("Get MakeRule property didn't manage to retrieve an object for {0} in {1} (it was null)", propName, fullname);
                    return null;
                }
            }
            return parent;
        }
    }

    /// <summary>
    /// String values stored by key; adding an existing key overwrites it.
    /// </summary>
    [Serializable]
    public class Scratch
    {
        public Scratch()
        {
            Dict = new Dictionary<String, String>();
        }
        public void Add(String key, String value)
        {
            Dict[key] = value;
        }
        /// <summary>
        /// A missing key is stored as an empty string and returned, so later calls find the key.
        /// </summary>
        public String Get(String key)
        {
            String value;
            if (Dict.TryGetValue(key, out value))
            {
                return value;
            }
            value = string.Empty;
            Dict.Add(key, value);
            return value;
        }
        public Dictionary<String, String> Dict { get; set; }
    }

    /// <summary>
    /// Lists of strings by key; Add appends to the list and creates it on first use.
    /// </summary>
    [Serializable]
    public class ScratchList
    {
        public ScratchList()
        {
            Dict = new Dictionary<String, ICollection<String>>();
        }
        public void Add(String key, String value)
        {
            if (Dict.ContainsKey(key))
            {
                Dict[key].Add(value);
                return;
            }
            Dict.Add(key, new List<String>());
            Dict[key].Add(value);
        }
        public ICollection<String> Get(String key)
        {
            if (Dict.ContainsKey(key))
            {
                return Dict[key];
            }
            // A missing key gives null, not an empty list.
            return null;
        }

        public int GetNumEntries(String key)
        {
            if (Contains(key))
            {
                return Dict[key].Count();
            }
            return 0;
        }

        public bool Contains(String key)
        {
            return Dict.ContainsKey(key);
        }
        public Dictionary<String, ICollection<String>> Dict { get; set; }
    }
}
