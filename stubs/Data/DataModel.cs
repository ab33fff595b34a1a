// Stand-in for the maker's data kernel: a small in-memory data model (objects with an entity type and
// named values, stored relations, read/write transactions) behind a kernel and a management Access.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.FundamentalTypes;
using TorneTec.Hbc.Data.Helpers.DataAccessor;
using TorneTec.Hbc.Data.Helpers.Misc;
using TorneTec.Hbc.Data.Kernel;

namespace TorneTec.Hbc.Data
{
    public partial class Access
    {
        internal readonly DataModel Model;

        internal Access(DataModel model, string name)
        {
            Model = model;
            DataAspect = model;
            TransactionAspect = model;
            MetaInfoAspect = new MetaInfo { Name = name, Model = model };
        }

        public bool IsDisposed { get; private set; }

        /// <summary>Only marks the access: the library keeps using an access after removing it.</summary>
        public void Dispose() { IsDisposed = true; }
    }
}

namespace TorneTec.Hbc.Data.Kernel
{
    internal sealed class ModelObject : IObjectBase
    {
        internal readonly string Type;
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        internal ModelObject(string type) { Type = string.Intern(type); }
    }

    /// <summary>A stored relation: top nodes and parent to children edges.</summary>
    internal sealed class Relation
    {
        internal readonly List<IObjectBase> Top = new List<IObjectBase>();
        internal readonly Dictionary<IObjectBase, List<IObjectBase>> Kids = new Dictionary<IObjectBase, List<IObjectBase>>();

        internal IEnumerable<IObjectBase> Children(IObjectBase node)
        {
            List<IObjectBase> l;
            return node != null && Kids.TryGetValue(node, out l) ? l.ToList() : new List<IObjectBase>();
        }
    }

    /// <summary>A forest from functors; its events come from the source forest if one is given.</summary>
    internal sealed class Forest : IRelationAccessor
    {
        private readonly Functor<IEnumerable<IObjectBase>> top;
        private readonly Functor<IObjectBase, IEnumerable<IObjectBase>> children;
        private readonly IForest<IObjectBase> source;
        private VoidFunctor<object, EventArgs> changed;

        internal Forest(Functor<IEnumerable<IObjectBase>> top, Functor<IObjectBase, IEnumerable<IObjectBase>> children, IForest<IObjectBase> source)
        {
            this.top = top;
            this.children = children;
            this.source = source;
        }

        public IEnumerable<IObjectBase> TopNodes { get { return top(); } }
        public IEnumerable<IObjectBase> Children(IObjectBase node) { return children(node); }

        public event VoidFunctor<object, EventArgs> Changed
        {
            add { if (source != null) source.Changed += value; else changed += value; }
            remove { if (source != null) source.Changed -= value; else changed -= value; }
        }

        internal void Raise()
        {
            var c = changed;
            if (c != null) c(this, EventArgs.Empty);
        }
    }

    internal sealed class MetaInfo : IMetaInfoAspect
    {
        internal DataModel Model;
        public string Name { get; set; }
        public Access GetRelatedAccess(string name) { return name == "Serialization" ? Model.Kernel : null; }
    }

    internal sealed class Tx : IAccessTransaction { }

    internal sealed class Generator<T> : IGenerator<T> { }

    /// <summary>
    /// The model both accesses share. Changes made inside a write transaction raise their events when the
    /// outermost one ends (at once outside any), and a recorded one is then reported through Recorded.
    /// </summary>
    public class DataModel : IDataAspect, ITransactionAspect
    {
        private static int transactionCount;
        internal readonly List<ModelObject> Objects = new List<ModelObject>();
        internal readonly Dictionary<string, Relation> Relations = new Dictionary<string, Relation>();
        private readonly HashSet<string> types = new HashSet<string>();
        private readonly Dictionary<Tuple<string, Type>, Pair<object, VoidFunctor<List<IObjectBase>>>> accessors =
            new Dictionary<Tuple<string, Type>, Pair<object, VoidFunctor<List<IObjectBase>>>>();
        private readonly Dictionary<string, Forest> forests = new Dictionary<string, Forest>();
        private Dictionary<string, HashSet<IObjectBase>> changedValues = new Dictionary<string, HashSet<IObjectBase>>();
        private readonly ModelObject modelPart;
        private bool changed, recorded;
        private int writes, stamp;
        private string writeName;

        /// <summary>Raised with the unique name of each ended recorded write transaction that changed something.</summary>
        internal event VoidFunctor<string> Recorded;

        public DataModel(int version, IEnumerable<string> entityTypeNames)
        {
            Kernel = new Access(this, "Kernel");
            Management = new Access(this, "Management");
            EnsureType("EntityType");
            modelPart = (ModelObject)CreateObject("ModelPart");
            SetValue(modelPart, "Version", version);
            foreach (string name in entityTypeNames)
            {
                EnsureType(name);
            }
        }

        public Access Kernel { get; private set; }
        public Access Management { get; private set; }
        internal int Version { get { return Convert.ToInt32(modelPart.Values["Version"], CultureInfo.InvariantCulture); } }

        public IObjectBase CreateObject(string entityTypeName)
        {
            EnsureType(entityTypeName);
            return Add(new ModelObject(entityTypeName));
        }

        public void SetValue(IObjectBase obj, string name, object value)
        {
            var o = (ModelObject)obj;
            object old;
            o.Values.TryGetValue(name, out old);
            if (Equals(old, value)) return;
            if (value == null) o.Values.Remove(name);
            else o.Values[name] = value;
            Touch(o, name);
        }

        /// <summary>Adds an edge to a stored relation; a null parent makes the child a top node.</summary>
        public void AddEdge(string relationName, IObjectBase parent, IObjectBase child)
        {
            Relation r = GetRelation(relationName);
            List<IObjectBase> l;
            if (parent == null) l = r.Top;
            else if (!r.Kids.TryGetValue(parent, out l)) r.Kids[parent] = l = new List<IObjectBase>();
            if (l.Contains(child)) return;
            l.Add(child);
            Touch(null, null);
        }

        internal static object ConvertTo(object v, Type t)
        {
            t = Nullable.GetUnderlyingType(t) ?? t;
            if (v == null || t.IsInstanceOfType(v)) return v;
            if (t.IsEnum) return v is string ? Enum.Parse(t, (string)v) : Enum.ToObject(t, v);
            return Convert.ChangeType(v, t, CultureInfo.InvariantCulture);
        }

        private void EnsureType(string name)
        {
            if (types.Add(name)) SetValue(Add(new ModelObject("EntityType")), "Name", name);
        }

        private ModelObject Add(ModelObject o)
        {
            Objects.Add(o);
            Touch(null, null);
            return o;
        }

        private Relation GetRelation(string name)
        {
            Relation r;
            if (!Relations.TryGetValue(name, out r)) Relations[name] = r = new Relation();
            return r;
        }

        private void Touch(ModelObject o, string name)
        {
            changed = true;
            stamp++;
            if (name != null)
            {
                HashSet<IObjectBase> s;
                if (!changedValues.TryGetValue(name, out s)) changedValues[name] = s = new HashSet<IObjectBase>();
                s.Add(o);
            }
            if (writes == 0) Flush(null);
        }

        private void Flush(string record)
        {
            if (!changed) return;
            var values = changedValues;
            changedValues = new Dictionary<string, HashSet<IObjectBase>>();
            changed = false;
            foreach (var a in accessors.ToList())
            {
                HashSet<IObjectBase> objs;
                if (values.TryGetValue(a.Key.Item1, out objs)) a.Value.Second(objs.ToList());
            }
            foreach (Forest f in forests.Values.ToList()) f.Raise();
            var rec = Recorded;
            if (record != null && rec != null) rec(record + " #" + ++transactionCount);
        }

        private static object Read(IObjectBase obj, string name)
        {
            var o = obj as ModelObject;
            if (o == null)
            {
                var g = obj as Group<object>;
                return g != null && name == "Name" ? g.Name : null;
            }
            if (name == "EntityTypeName") return o.Type;
            object v;
            o.Values.TryGetValue(name, out v);
            return v;
        }

        private FunctorDataAccessor<T> Accessor<T>(string name)
        {
            var key = Tuple.Create(name, typeof(T));
            Pair<object, VoidFunctor<List<IObjectBase>>> a;
            if (accessors.TryGetValue(key, out a)) return (FunctorDataAccessor<T>)a.First;
            var d = new FunctorDataAccessor<T>();
            d.Get = o => (T)(ConvertTo(Read(o, name), typeof(T)) ?? default(T));
            d.CanSet = o => o is ModelObject && name != "EntityTypeName";
            d.Set = (o, v) =>
            {
                object old, value = v;
                ((ModelObject)o).Values.TryGetValue(name, out old);
                try
                {
                    if (old != null && value != null) value = ConvertTo(value, old.GetType());
                }
                catch (Exception)
                {
                    return false;
                }
                SetValue(o, name, value);
                return true;
            };
            accessors[key] = new Pair<object, VoidFunctor<List<IObjectBase>>>(d, objs => d.Raise(objs));
            return d;
        }

        /// <summary>
        /// "&lt;Type&gt;Entities": all objects of that type; with a Regex among the args: the objects of the
        /// stored relations whose Name matches, with their ancestors; any other name: a stored relation.
        /// </summary>
        private IRelationAccessor GetForest(string name, IList args)
        {
            Regex regex = args == null ? null : args.OfType<Regex>().FirstOrDefault();
            string key = regex == null ? name : name + "\n" + regex + "\n" + regex.Options;
            Forest f;
            if (forests.TryGetValue(key, out f)) return f;
            if (regex != null)
            {
                f = SearchForest(regex);
            }
            else if (name.EndsWith("Entities"))
            {
                string type = name.Substring(0, name.Length - "Entities".Length);
                f = new Forest(() => Objects.Where(o => o.Type == type).ToList<IObjectBase>(), n => new List<IObjectBase>(), null);
            }
            else
            {
                Relation r = GetRelation(name);
                f = new Forest(() => r.Top.ToList(), r.Children, null);
            }
            forests[key] = f;
            return f;
        }

        private Forest SearchForest(Regex regex)
        {
            int at = -1;
            HashSet<IObjectBase> keep = null;
            List<IObjectBase> tops = null;
            VoidFunctor update = () =>
            {
                if (at == stamp) return;
                at = stamp;
                var parents = new Dictionary<IObjectBase, List<IObjectBase>>();
                var inRelation = new HashSet<IObjectBase>();
                foreach (Relation r in Relations.Values)
                {
                    inRelation.UnionWith(r.Top);
                    foreach (var kv in r.Kids)
                    {
                        inRelation.Add(kv.Key);
                        foreach (IObjectBase c in kv.Value)
                        {
                            inRelation.Add(c);
                            List<IObjectBase> l;
                            if (!parents.TryGetValue(c, out l)) parents[c] = l = new List<IObjectBase>();
                            l.Add(kv.Key);
                        }
                    }
                }
                keep = new HashSet<IObjectBase>();
                var todo = new Stack<IObjectBase>(Objects.Where(o =>
                {
                    object n;
                    return inRelation.Contains(o) && o.Values.TryGetValue("Name", out n) && n != null && regex.IsMatch(n.ToString());
                }));
                while (todo.Count > 0)
                {
                    IObjectBase o = todo.Pop();
                    List<IObjectBase> ps;
                    if (keep.Add(o) && parents.TryGetValue(o, out ps))
                    {
                        foreach (IObjectBase p in ps) todo.Push(p);
                    }
                }
                tops = Objects.Where(o =>
                {
                    List<IObjectBase> ps;
                    return keep.Contains(o) && !(parents.TryGetValue(o, out ps) && ps.Any(keep.Contains));
                }).ToList<IObjectBase>();
            };
            return new Forest(
                () => { update(); return tops; },
                n => { update(); return Relations.Values.SelectMany(r => r.Children(n)).Where(keep.Contains).Distinct().ToList(); },
                null);
        }

        IRelationAccessor IDataAspect.GetRelationAccessor(string name, params object[] args) { return GetForest(name, args); }
        IRelationAccessor IDataAspect.GetRelationAccessor1(string name, IList args) { return GetForest(name, args); }
        IDataAccessor<T> IDataAspect.GetDataAccessor<T>(string name, params object[] args) { return Accessor<T>(name); }
        IDataAccessor<T> IDataAspect.GetDataAccessor1<T>(string name, IList args) { return Accessor<T>(name); }

        IGenerator<T> IDataAspect.GetGenerator1<T>(string name, IList args) { return new Generator<T>(); }

        IAccessTransaction ITransactionAspect.StartReadTransaction() { return new Tx(); }
        void ITransactionAspect.EndReadTransaction(IAccessTransaction transaction) { }
        IAccessTransaction ITransactionAspect.StartWriteTransaction(bool recorded, bool raiseEvents) { return StartWrite("Write", recorded); }
        IAccessTransaction ITransactionAspect.StartWriteTransaction(string name) { return StartWrite(name ?? "Write", true); }

        private IAccessTransaction StartWrite(string name, bool record)
        {
            if (writes++ == 0)
            {
                writeName = name;
                recorded = record;
            }
            return new Tx();
        }

        void ITransactionAspect.EndWriteTransaction(IAccessTransaction transaction)
        {
            if (writes == 0 || --writes > 0) return;
            Flush(recorded ? writeName : null);
        }
    }
}
