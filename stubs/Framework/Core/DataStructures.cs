// Stand-in for the maker's framework: basic data structures (sets with change events, dictionaries
// with default values, properties, transactions, tuples, forests, comparers, enumerable helpers).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructures.Containers
{
    /// <summary>A set whose Changed event is raised at once, or at the end of the outermost transaction.</summary>
    public class Set<T> : IChangeSet<T>, ITransaction
    {
        private readonly HashSet<T> items = new HashSet<T>();
        private int depth;
        private bool changed;
        public event VoidFunctor<object, EventArgs> Changed;

        public int Count { get { return items.Count; } }
        public bool IsIn(T t) { return items.Contains(t); }
        public void Add(T t) { Done(items.Add(t)); }
        public void Remove(T t) { Done(items.Remove(t)); }
        public void Clear() { Done(items.RemoveWhere(t => true) > 0); }
        public void BeginTransaction(bool readOnly) { depth++; }
        public void EndTransaction() { depth--; Done(false); }
        public IEnumerator<T> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }

        public void Add(IEnumerable<T> ts)
        {
            BeginTransaction(false);
            foreach (T t in ts)
            {
                Add(t);
            }
            EndTransaction();
        }

        private void Done(bool c)
        {
            changed |= c;
            if (depth == 0 && changed)
            {
                changed = false;
                Changed?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>A dictionary whose missing values come from a default function (and are kept if CacheCaculatedValue).</summary>
    public class ExtendedDictionary<K, V>
    {
        private readonly Dictionary<K, V> values;
        private Functor<K, V> defaultFunction;
        public bool CacheCaculatedValue;

        public ExtendedDictionary(IEqualityComparer<K> comparer = null) { values = new Dictionary<K, V>(comparer); }
        public void SetDefaultFunction(Functor<K, V> f) { defaultFunction = f; }
        public V this[K key] { get { return Apply(key); } }

        public static ExtendedDictionary<K, V> Create(IEqualityComparer<K> comparer, Functor<K, V> defaultFunction, bool cache)
        {
            return new ExtendedDictionary<K, V>(comparer) { defaultFunction = defaultFunction, CacheCaculatedValue = cache };
        }

        public V Apply(K key)
        {
            V v;
            if (!values.TryGetValue(key, out v))
            {
                v = defaultFunction(key);
                if (CacheCaculatedValue)
                {
                    values[key] = v;
                }
            }
            return v;
        }
    }
}

namespace torneTec.Common.Foundation.BasicDataStructures.Property
{
    /// <summary>Connects a property's change sources at its first listener, disconnects them after its last.</summary>
    public class EventConnector
    {
        public VoidFunctor<object> ConnectFunctor, UnConnectFunctor;
    }

    /// <summary>A property made of functions, with named extra information (e.g. "Caption") and a change event.</summary>
    public class SimpleProperty<K, V> : IProperty<K, V>
    {
        private Dictionary<string, object> information = new Dictionary<string, object>();
        private VoidFunctor<object, PropertyChangedEventArgs<K, V>> changed;
        public readonly EventConnector ChangedWrapper = new EventConnector();
        public IFunction<K, V> GetterFunction { get; set; }
        public IFunction<Pair<K, V>, bool> SetterFunction { get; set; }
        public IFunction<K, Bool3> SettableFunction { get; set; }

        /// <summary>Reads default values, cannot be set.</summary>
        public SimpleProperty()
        {
            GetterFunction = new Function<K, V>(k => default(V));
            SetterFunction = new Function<Pair<K, V>, bool>(p => false);
            SettableFunction = new Function<K, Bool3>(k => false);
        }

        /// <summary>Works through prop, with its own information (a copy of prop's, if it has any).</summary>
        public static SimpleProperty<K, V> CreateWithDictionary(IProperty<K, V> prop)
        {
            var p = new SimpleProperty<K, V>();
            var sp = prop as SimpleProperty<K, V>;
            if (sp != null)
            {
                p.information = new Dictionary<string, object>(sp.information);
            }
            p.SetFunctionsFromProperty(prop);
            return p;
        }

        /// <summary>Reads, writes and reports changes through prop.</summary>
        public void SetFunctionsFromProperty(IProperty<K, V> prop)
        {
            if (changed != null)
            {
                ChangedWrapper.UnConnectFunctor?.Invoke(this);
            }
            GetterFunction = prop.GetterFunction;
            SetterFunction = prop.SetterFunction;
            SettableFunction = prop.SettableFunction;
            VoidFunctor<object, PropertyChangedEventArgs<K, V>> forward = (s, e) => RaiseEvent(e);
            ChangedWrapper.ConnectFunctor = o => prop.Changed += forward;
            ChangedWrapper.UnConnectFunctor = o => prop.Changed -= forward;
            if (changed != null)
            {
                prop.Changed += forward;
            }
        }

        public void SetGetterFunction(Functor<K, V> getter) { GetterFunction = new Function<K, V>(getter); }
        public void SetAdditionalInformation(string name, object value) { information[name] = value; }
        public void RaiseEvent(PropertyChangedEventArgs<K, V> e) { changed?.Invoke(this, e); }

        public object GetAdditionalInformation(string name)
        {
            object v;
            information.TryGetValue(name, out v);
            return v;
        }

        public event VoidFunctor<object, PropertyChangedEventArgs<K, V>> Changed
        {
            add
            {
                bool first = changed == null;
                changed += value;
                if (first)
                {
                    ChangedWrapper.ConnectFunctor?.Invoke(this);
                }
            }
            remove
            {
                bool had = changed != null;
                changed -= value;
                if (had && changed == null)
                {
                    ChangedWrapper.UnConnectFunctor?.Invoke(this);
                }
            }
        }
    }
}

namespace torneTec.Common.Foundation.BasicDataStructures.Transaction
{
    /// <summary>A transaction that only counts its nesting; ending one that was not begun is an error.</summary>
    public class SimpleTransaction : ITransaction
    {
        private int depth;
        public void BeginTransaction(bool readOnly) { depth++; }

        public void EndTransaction()
        {
            if (--depth < 0)
            {
                depth = 0;
                throw new InvalidOperationException("EndTransaction without BeginTransaction");
            }
        }
    }
}

namespace torneTec.Common.Foundation.FundamentalTypes
{
    /// <summary>A tuple of any length, equal by its values, shown as the values joined by dots.</summary>
    public class NTuple<T>
    {
        private readonly T[] values;
        private NTuple(T[] values) { this.values = values; }
        public static NTuple<T> Create(IEnumerable<T> values) { return new NTuple<T>(values.ToArray()); }
        public IList<T> ValueList { get { return Array.AsReadOnly(values); } }
        public T Value(int index) { return values[index]; }
        public override bool Equals(object o) { var t = o as NTuple<T>; return t != null && values.SequenceEqual(t.values); }
        public override int GetHashCode() { return values.Aggregate(17, (h, v) => h * 31 + (v == null ? 0 : v.GetHashCode())); }
        public override string ToString() { return string.Join(".", values); }
    }
}

namespace torneTec.Common.Foundation.BasicDataStructures.Forest
{
    /// <summary>A forest of the given top nodes only, e.g. a list of columns.</summary>
    public class StoreTopNodesEnumerableForestBase<T> : IForest<T>
    {
        private readonly List<T> topNodes;
        public StoreTopNodesEnumerableForestBase(IEnumerable<T> topNodes) { this.topNodes = topNodes.ToList(); }
        public IEnumerable<T> TopNodes { get { return topNodes; } }
        public IEnumerable<T> Children(T node) { return new T[0]; }
        public event VoidFunctor<object, EventArgs> Changed;
    }
}

namespace torneTec.Common.Foundation.BasicDataStructures.Misc
{
    public class FunctorBasedEqualityComparer<T> : IEqualityComparer<T>
    {
        private readonly Functor<T, T, bool> equals;
        private readonly Functor<T, int> hash;
        public FunctorBasedEqualityComparer(Functor<T, T, bool> equals, Functor<T, int> hash) { this.equals = equals; this.hash = hash; }
        public bool Equals(T a, T b) { return equals(a, b); }
        public int GetHashCode(T t) { return hash(t); }
    }
}

namespace torneTec.Common.Foundation.BasicDataStructures.Enumerable
{
    public class EmptyEnumerable<T> : ReadOnlyCollection<T>
    {
        public EmptyEnumerable() : base(new T[0]) { }
    }

    public static class CompareEnumerables
    {
        /// <summary>The element at index, or the default value when there is none.</summary>
        public static T AccessIndex<T>(IEnumerable<T> values, int index) { return values.ElementAtOrDefault(index); }
    }
}
