using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;


namespace ProjectGenerator
{
	/// <summary>
	/// Helper function for cloning arbitrary objects.
	/// </summary>
	class FastCloner<T>
	{
		T source;

		public FastCloner(T src)
		{
			source = src;
		}

		// This caches some reflection info on class T to speed up future clones.
		public static CachedTypeInfo CacheType(Type t)
		{
			CachedTypeInfo cached;
			// The lock guards both the lookup and the insert, so two threads cloning the same type
			// build its field list once and never write the shared dictionary at the same time.
			lock (CachedFieldType)
			{
				if (CachedFieldType.TryGetValue(t, out cached))
				{
					return cached;
				}

				// At time of writing you need to walk up the type hierarchy to get all the fields
				// for a class.
				var fields = new List<CachedFieldInfo>();
				// GetFields with Instance only returns fields declared on the current type for
				// private members, so each base type is visited in turn up to, but not including,
				// object.
				for (var current = t; current != typeof(object); current = current.BaseType)
				{
					foreach (var fieldInfo in current.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
					{
						var cfld = new CachedFieldInfo() { fieldInfo = fieldInfo };
						// Fields marked CopyNotClone keep the same reference in the clone, which
						// suits shared services such as a log.
						cfld.copyNotClone = fieldInfo.GetCustomAttribute<CopyNotCloneAttribute>() != null;
						cfld.weakReference = fieldInfo.FieldType == typeof(WeakReference);
						fields.Add(cfld);
					}
				}
				cached = new CachedTypeInfo();
				cached.fields = fields;
				CachedFieldType[t] = cached;
			}
			return cached;
		}

		public T Clone()
		{
			// The clone is created without running any constructor; every field is then filled
			// from the source by Apply.
			var clone = (T)FormatterServices.GetUninitializedObject(source.GetType());
			Apply(source, clone);
			return clone;
		}

		[DebuggerDisplay("{fieldInfo.Name}")]
		public class CachedFieldInfo
		{
			public FieldInfo fieldInfo;
			public bool copyNotClone;
			public bool weakReference;
		}

		public class CachedTypeInfo
		{
			public List<CachedFieldInfo> fields;
		}

		public static Dictionary<Type, CachedTypeInfo> CachedFieldType = new Dictionary<Type, CachedTypeInfo>();

		private object CloneValue(object val)
		{
			if (val == null)
			{
				return val;
			}

			// Use reflection to instantiate a new object.
			var valType = val.GetType();
			object newVal = val;

			// if the object is immutable, just return that object.
			if (valType.IsValueType || valType == typeof(string))
			{
				// A constructed generic value type such as KeyValuePair<K,V> is rebuilt field by
				// field so that the reference values it holds are cloned too.
				if (valType.IsConstructedGenericType)
				{
					newVal = FormatterServices.GetUninitializedObject(valType);
					Apply(val, newVal, constructCollection: false);
				}
				else
				{
					// For string or value type, the only thing to do is return the value object.
					newVal = val;
				}
			}
			else if (valType.IsClass)
			{
				// handle arrays here, because handling them as a collection later doesn't work at all.
				if (valType.IsArray)
				{
					// Arrays are cloned element by element into a new array of the same element
					// type and length, with each element passed through CloneValue.
					var elemType = valType.GetElementType();
					var arrayLength = (val as Array).Length;
					// Time to make an array!
					Array newArr;
					try
					{
						newArr = Array.CreateInstance(elemType, arrayLength);
					}
					catch (Exception)
					{
						newArr = null;
					}
					var val_array = val as Array;
					for (int n = 0; n < arrayLength; n++)
					{
						newArr.SetValue(CloneValue(val_array.GetValue(n)), n);
					}
					return newArr;
				}

				// another workaround for yet another .NET limitation.
				// i.e. that exceptions are thrown if you try and clone certain common classes used in multithreading.
				try
				{
					// If no uninitialized instance can be made, newVal stays the source object and
					// is returned as it is.
					newVal = FormatterServices.GetUninitializedObject(valType);
				}
				catch (Exception)
				{
					// no instance can be created, so default to reference copy
					return newVal;
				}

				Apply(val, newVal, constructCollection: true);
			}
			else if (val is ICollection)
			{
				// This branch is reached only for values that are neither value types, strings nor
				// classes.
				newVal = FormatterServices.GetUninitializedObject(valType);
				Apply(val, newVal, constructCollection: true);
			}
			return newVal;
		}

		private void Apply(object from, object to, bool constructCollection = true)
		{
			var fromType = from.GetType();
			var fromCollection = from as ICollection;

			// if it's not a collection, iterate the fields, and clone by value.
			if (fromCollection == null)
			{
				// Plain objects are copied field by field, using the cached field list for their
				// runtime type.
				var cachedInfo = CacheType(fromType);
				foreach (var field in cachedInfo.fields)
				{
					if (field.weakReference)
					{
						// Horrible hax to clone a weak reference - crossing fingers, hope for the best.
						var fromWeakRef = (WeakReference)field.fieldInfo.GetValue(from);
						var weakRef = fromWeakRef == null ? null : new WeakReference(fromWeakRef.Target);
						field.fieldInfo.SetValue(to, weakRef);
					}
					else if (field.copyNotClone)
					{
						field.fieldInfo.SetValue(to, field.fieldInfo.GetValue(from));
					}
					else
					{
						var newVal = CloneValue(field.fieldInfo.GetValue(from));
						field.fieldInfo.SetValue(to, newVal);
					}
				}
				return;
			}

			// handle collection specific cloning:
			var toCollection = (ICollection)to;

			// attempt to make a constructor for the destination.
			if (constructCollection)
			{
				// The destination was created uninitialized, so a constructor is run on it here to
				// set up its internal storage before items are added.
				ConstructorInfo constructor = toCollection.GetType().GetConstructor(new Type[] { typeof(int) });
				var comparerProp = toCollection.GetType().GetProperty("Comparer");
				ConstructorInfo comparerConstructor = comparerProp == null ? null : toCollection.GetType().GetConstructor(new Type[] { typeof(int), comparerProp.PropertyType });
				if (comparerConstructor != null)
				{
					// keep the source's comparer so lookups behave the same in the clone.
					comparerConstructor.Invoke(toCollection, new object[] { fromCollection.Count, comparerProp.GetValue(fromCollection) });
				}
				else if (constructor != null)
				{
					// if the to collection has a constructor with an int initializer, it should represent capacity.
					// use it, since it will be significantly faster.

					// Doesn't always work, getting an exception in .NET 4.0 Dictionary<ScriptValue, ScriptValue> clone
					constructor.Invoke(toCollection, new object[] { fromCollection.Count });
				}
				else
				{
					// default to simple constructor if load factor initializer is not available.
					constructor = toCollection.GetType().GetConstructor(new Type[0]);
					if (constructor != null)
					{
						constructor.Invoke(toCollection, new object[0]);
					}
				}
			}

			// An empty source needs nothing more once the destination is constructed.
			if (fromCollection.Count == 0)
			{
				return;
			}

			// clone collections here.
			var fromIter = fromCollection.GetEnumerator();

			var i = 0;
			MethodInfo addMethod = null;
			IDictionary toDictionary = to as IDictionary;

			if (toDictionary == null)
			{
				addMethod = to.GetType().GetMethod("Add") ?? to.GetType().GetMethod("Enqueue");
				if (addMethod == null)
				{
					// A stack enumerates from the top, so its items are pushed back in reverse order.
					addMethod = to.GetType().GetMethod("Push");
					fromIter = fromCollection.Cast<object>().Reverse().GetEnumerator();
				}
			}
			Type keyValueType = null;
			PropertyInfo prop_Key = null;
			PropertyInfo prop_Value = null;
			while (fromIter.MoveNext())
			{
				var fromValue = fromIter.Current;

				object toValue = null;
				if (fromValue != null)
				{
					toValue = CloneValue(fromValue);
				}

				if (toDictionary != null)
				{
					// do some reflection tricks here.
					// We have some [key, value] pairs in our fromValue at this point that we want processed.
					if (keyValueType == null)
					{
						// The pair type is read from the first element and reused for the rest,
						// since every entry of one dictionary has the same KeyValuePair type.
						keyValueType = fromIter.Current.GetType();

						prop_Key = keyValueType.GetProperty("Key");
						prop_Value = keyValueType.GetProperty("Value");
					}
					// Key and value are read from the cloned pair, so both are deep copies;
					// assigning by indexer means a duplicate key overwrites the earlier entry.
					var key_val = prop_Key.GetValue(toValue);
					var value_val = prop_Value.GetValue(toValue, null);
					toDictionary[key_val] = value_val;
				}
				else
				{
					// For non dictionaries, just call the Add method (.NET collections consistently have this)
					addMethod.Invoke(to, new object[] { toValue });
				}
				i++;
			}
		}
	}

	public static class SimpleObjectCloner
	{
		/// <summary>
		/// Serialises once so the same stream can be passed to Clone many times without paying for
		/// serialisation again.
		/// </summary>
		public static MemoryStream PreSerialise<T>( T objectToClone )
		{
			BinaryFormatter formatter = new BinaryFormatter();
			MemoryStream stream = new MemoryStream();
			formatter.Serialize( stream, objectToClone );
			return stream;
		}
		/// <summary>
		/// Deep copy through BinaryFormatter; the object graph must be [Serializable]. A given
		/// stream is rewound to the start before every read.
		/// </summary>
		public static T Clone<T>( T objectToClone, MemoryStream preSerialisedStream = null )
		{
			BinaryFormatter formatter = new BinaryFormatter();

			if ( preSerialisedStream == null )
			{ 
				using ( Stream cloneStream = new MemoryStream() )
				{
					formatter.Serialize( cloneStream, objectToClone );
					cloneStream.Seek( 0, SeekOrigin.Begin );

					return (T)formatter.Deserialize( cloneStream );
				}
			}
			else
			{
				preSerialisedStream.Seek( 0, SeekOrigin.Begin );
				return (T)formatter.Deserialize( preSerialisedStream );
			}
        }
	}
}
