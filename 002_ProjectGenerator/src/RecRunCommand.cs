/*
 * Compares two object graphs member by member through reflection and prints where they differ.
 * FastCompare walks each instance field not marked compiler-generated and each readable instance
 * property, recursing into class values and walking collections element by element. Each mismatch
 * becomes a Diff node attached under the node on top of the current stack, so nested differences
 * form a tree. Compare prints that tree to the console, indented by tabs, only when something
 * differs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace ProjectGenerator
{
    /// <summary>
    /// One node of the difference tree, holding a line of text, the value's type, and the child
    /// differences found beneath it.
    /// </summary>
    [DebuggerDisplay("Line: {line}")]
    class Diff
    {
        public List<Diff> children = new List<Diff>();
        public String line;
        public Type type;

        public Diff(Type t)
        {
            type = t;
        }
    };

    class FastCompare<T>
    {
        public FastCompare(T src, T dst)
        {
            source = src;
            other = dst;
        }

        /// <summary>
        /// Prints depth-first; level counts the tabs for the current depth and is restored after
        /// each subtree.
        /// </summary>
        void Dump(Diff d)
        {
            for (int i = 0; i < level; i++)
            {
                Console.Write("\t");
            }
            Console.WriteLine(d.line);
            ++level;
            foreach (Diff n in d.children)
            {
                Dump(n);
            }
            --level;
        }

        /// <summary>
        /// Starts a fresh tree rooted at the source type name and clears it afterwards, so each
        /// call reports only its own differences.
        /// </summary>
        public bool Compare()
        {
            global = new Diff(source.GetType());
            global.line = source.GetType().Name;
            current = new Stack<Diff>();
            current.Push(global);
            bool res = Compare(source, other);
            if(res==false)
                Dump(global);
            global = null;
            current = null;

            return res;
        }

        /// <summary>
        /// Two nulls are equal and one null is not. Strings and value types use object.Equals;
        /// other classes are equal when they are the same reference, and otherwise they are
        /// compared recursively.
        /// </summary>
        bool CompareValue(object from, object to)
        {
            if (from == null || to == null)
                return (from == to)?true:false;

            Type t = from.GetType();


            if (t == typeof(string))
                return object.Equals(from, to);
            else if (t.IsClass == true)
            {
                if (from == to)
                    return true;
                else
                    return Compare(from, to);
            }
            else if (t.IsAbstract == true)
            {
                return Compare(from, to);
            }
            else
                return object.Equals(from, to);
        }
        /// <summary>
        /// An exception outside a property read stops the walk and returns what was found so far.
        /// The local current is the parent node: differences found here are added to it, while
        /// recursive calls attach theirs to the node pushed for the member being compared.
        /// </summary>
        bool Compare(object from, object to)
        {
            bool req = true;

            if (from == null || to == null)
                return (from == to) ? true : false;

            Type t = from.GetType();
            Diff current = this.current.Peek();
            if (t == typeof(string))
            {
                return object.Equals(from, to);
            }
            else
            {
                try
                {
                    ICollection fromc = from as ICollection;
                    if (fromc == null)
                    {
                        {
                            FieldInfo[] fields = t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

                            foreach (FieldInfo ff in fields)
                            {
                                // Auto-property backing fields carry CompilerGeneratedAttribute,
                                // so they are skipped here and their values are compared through
                                // the property loop instead.
                                if (ff.GetCustomAttribute<System.Runtime.CompilerServices.CompilerGeneratedAttribute>() == null)
                                {
                                    object value = ff.GetValue(from);
                                    Diff dif = new Diff((value != null) ? value.GetType() : ff.FieldType);
                                    this.current.Push(dif);
                                    if (CompareValue(value, ff.GetValue(to)) == false)
                                    {
                                        dif.line = string.Format("{0}: {1} != {2}", ff.Name, ff.GetValue(from), ff.GetValue(to));
                                        req = false;
                                        current.children.Add(dif);
                                    }
                                    this.current.Pop();
                                }
                            }
                        }

                        {
                            PropertyInfo[] props = t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

                            foreach (PropertyInfo pp in props)
                            {
                                if (pp.CanRead == true)
                                {
                                    // Properties that throw when read, such as indexers read
                                    // without an index, are skipped by the empty catch.
                                    try
                                    {
                                        object value = pp.GetValue(from);
                                        Diff dif = new Diff((value != null) ? value.GetType() : pp.PropertyType);
                                        this.current.Push(dif);
                                        if (CompareValue(value, pp.GetValue(to)) == false)
                                        {
                                            dif.line = string.Format("{0}: {1} != {2}", pp.Name, pp.GetValue(from), pp.GetValue(to));
                                            req = false;
                                            current.children.Add(dif);
                                        }
                                        this.current.Pop();
                                    }
                                    catch (Exception)
                                    {

                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        try
                        {
                            ICollection toc = to as ICollection;

                            // A collection never equals a non-collection.
                            if (toc == null)
                                return false;

                            var fe = fromc.GetEnumerator();
                            var te = toc.GetEnumerator();
                            Diff dif = new Diff(fromc.GetType());
                            this.current.Push(dif);

                            bool fm, tm;
                            // The single & makes both enumerators advance on every step even when
                            // one ends, so fm and tm show which sequence ran out. For [1,2]
                            // against [1,2,3], the third step gives false and true, and the length
                            // check marks a difference. Elements are paired by enumeration order.
                            while ((fm = fe.MoveNext()) == true & (tm = te.MoveNext()) == true)
                            {
                                if (Compare(fe.Current, te.Current) == false)
                                {
                                    req = false;
                                }
                            }

                            // The length test applies only when all paired elements matched.
                            if (req == true)
                            {
                                if (fm != tm)
                                {
                                    req = false;
                                }
                            }

                            if (req==false)
                            {
                                dif.line = (from.ToString() + " != " + to.ToString());
                                current.children.Add(dif);
                            }

                            this.current.Pop();
                        }
                        catch (Exception)
                        {

                        }
                        return req;
                    }
                }
                catch (Exception)
                {

                }
                return req;
            }
        }
        T source;
        T other;
        int level = 0;
        Diff global;
        Stack<Diff> current;
    }
}
