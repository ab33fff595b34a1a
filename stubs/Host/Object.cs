// Stand-in for the host's component model: named objects made by registered factories, handle and
// flag containers, session flags and file locations (OpenCryptStream is a plain, unencrypted file stream).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;

namespace torneTec.EIF
{
    /// <summary>A host object: wraps what the factory registered under a name returns.</summary>
    public class Object
    {
        private static readonly Dictionary<string, Functor<object>> factories = new Dictionary<string, Functor<object>>();
        public readonly object Instance;

        public Object(object instance) { Instance = instance; }

        public static void Register(string name, Functor<object> factory) { factories[name] = factory; }

        public static T CreateObject<T>(string name) where T : Object
        {
            Functor<object> factory;
            if (!factories.TryGetValue(name, out factory))
            {
                throw new ArgumentException("No component registered under '" + name + "'.");
            }
            return (T)new Object(factory());
        }

        /// <summary>The wrapped object (or obj itself when it is a plain object) as I.</summary>
        public static I GetInterface<I>(object obj)
        {
            var o = obj as Object;
            return (I)(o != null ? o.Instance : obj);
        }
    }

    public enum SessionFlags
    {
        NoReference,
        AccessTransactionInstance
    }

    /// <summary>A bag of keyed entries and unkeyed items (values, flags); Dispose runs the dispose action.</summary>
    public class Container : IDisposable
    {
        private readonly Dictionary<object, object> entries = new Dictionary<object, object>();
        private readonly List<object> items = new List<object>();
        /// <summary>Run once by Dispose (e.g. ends the write transaction the handle was given in).</summary>
        public Action DisposeAction;

        /// <summary>name and type are not needed here.</summary>
        public Container(string name, string type) { }

        public void Add(object key, object value) { entries[key] = value; }
        public void Add(object item) { items.Add(item); }
        public bool Contains(object item) { return items.Contains(item); }

        public T Get<T>(object key)
        {
            object value;
            return entries.TryGetValue(key, out value) ? (T)value : default(T);
        }

        /// <summary>The first unkeyed item of type T, else the first keyed value of type T.</summary>
        public T Get<T>()
        {
            return items.Concat(entries.Values).OfType<T>().FirstOrDefault();
        }

        public Container Clone()
        {
            var c = new Container(null, null);
            foreach (var e in entries) c.entries.Add(e.Key, e.Value);
            c.items.AddRange(items);
            return c;
        }

        public void Dispose()
        {
            Action a = DisposeAction;
            DisposeAction = null;
            if (a != null) a();
        }
    }

    /// <summary>A "file://" location (paths are kept as given; MONO_IOMAP=all maps backslashes).</summary>
    public class Location
    {
        private const string Scheme = "file://";
        private readonly string location;

        public Location(string location) { this.location = location; }

        public string GetLocation() { return location; }

        public string GetFilePathAndName()
        {
            return location.StartsWith(Scheme) ? location.Substring(Scheme.Length) : location;
        }

        /// <summary>The files of the folder, sorted by name; none when the folder does not exist.</summary>
        public List<Location> GetSubLocations()
        {
            string dir = GetFilePathAndName();
            if (!Directory.Exists(dir)) return new List<Location>();
            return Directory.GetFiles(dir).OrderBy(f => f).Select(f => new Location(Scheme + f)).ToList();
        }

        public Stream OpenStream(FileMode mode)
        {
            return new FileStream(GetFilePathAndName(), mode, mode == FileMode.Open ? FileAccess.Read : FileAccess.Write);
        }

        /// <summary>A plain file stream: the stand-in does not encrypt.</summary>
        public Stream OpenCryptStream(FileMode mode, FileAccess access, FileShare share)
        {
            return new FileStream(GetFilePathAndName(), mode, access, share);
        }
    }
}
