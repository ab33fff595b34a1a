// Stand-in for the maker's framework: the GUI configuration manager, which hands the views their
// forests, columns, properties and view controllers by name, from code or from configuration XML.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Column;
using torneTec.Common.Foundation.BasicDataStructures.Forest;
using torneTec.Common.Foundation.BasicDataStructures.SimpleInterpreter;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.Common.Foundation.GUIInterfaces;
using Args = torneTec.Common.Foundation.BasicDataStructureInterfaces.IFunction<string, object>;

namespace torneTec.Common.Foundation.GUIInterfaces
{
    /// <summary>The type of a piece of control data: the values it may take, computed when read.</summary>
    public class ITypeServicePoint
    {
        public static readonly ITypeServicePoint boolType = new ITypeServicePoint(() => new object[] { false, true });
        private readonly Functor<IEnumerable<object>> values;
        public ITypeServicePoint(Functor<IEnumerable<object>> values) { this.values = values; }
        public IEnumerable<object> Values { get { return values(); } }
    }

    /// <summary>Forests, columns, properties and view controllers by name tuple, made for the given Args.</summary>
    public interface IGUIConfigurationManager
    {
        /// <summary>Values: the keys (NTuple&lt;string&gt;) of the relation that go on with names after its first element.</summary>
        ITypeServicePoint GetOneOfRelatedType1(string relationName, Functor<IEnumerable<string>> names);
        IForest<T> GetForest1<T>(IEnumerable<string> names, Args args);
        IForest<IColumn<T>> GetColumns1<T>(IEnumerable<string> names, Args args);
        IProperty<K, V> GetProperty1<K, V>(IEnumerable<string> names, Args args);
        /// <summary>Puts the context menu fillers of the view controllers related to the hierarchy names into vis.</summary>
        void SetViewControllers1(IViewControllerVisualization vis, IEnumerable<string> names, Args args);
    }
}

namespace torneTec.Common.Foundation.GUIDataStructures.GUIConfigurationManager
{
    using SimpleInterpreter = BasicDataStructures.SimpleInterpreter.SimpleInterpreter;

    /// <summary>
    /// Entries under name tuples: functors of the Args from code, or configuration elements (e.g.
    /// &lt;AddForest Key="Hierarchy.Browser.Main"&gt;&lt;RelationAccessor .../&gt;&lt;/AddForest&gt;) interpreted
    /// when asked for, with Args in scope; a result that is a functor of the Args is applied to them.
    /// </summary>
    public class SimpleGUIConfigurationManager : IGUIConfigurationManager
    {
        private readonly List<Pair<NTuple<string>, object>> entries = new List<Pair<NTuple<string>, object>>();
        private readonly Dictionary<Type, Delegate> columnForProperty = new Dictionary<Type, Delegate>();
        private readonly ConditionalWeakTable<object, List<VoidFunctor<object, object>>> fillers = new ConditionalWeakTable<object, List<VoidFunctor<object, object>>>();
        private SimpleInterpreter interpreter;

        public void AddForestFunctor<T>(IEnumerable<string> key, Functor<Args, IForest<T>> forest) { Add(key, forest); }
        public void AddColumnsFunctor<T>(IEnumerable<string> key, Functor<Args, IForest<IColumn<T>>> columns) { Add(key, columns); }
        /// <summary>Makes the column of each property an AddColumns element lists.</summary>
        public void AddColumnForPropertyFunctor<T>(Functor<Args, object, IColumn<T>> column) { columnForProperty[typeof(T)] = column; }
        public IForest<T> GetForest1<T>(IEnumerable<string> names, Args args) { return (IForest<T>)Get(names, args); }
        public IProperty<K, V> GetProperty1<K, V>(IEnumerable<string> names, Args args) { return (IProperty<K, V>)Get(names, args); }

        /// <summary>Registers AddViewController: its child commands fill a context menu, with sender, menu and Args in scope.</summary>
        public void RegisterStandardInterpreterCommands(SimpleInterpreter sI) { Register(sI, "AddViewController"); }

        /// <summary>Registers AddForest (its child gives the forest) and AddColumns (a column per child property).</summary>
        public void RegisterTypedStandardInterpreterCommands<T>(SimpleInterpreter sI, Functor<string, string> name)
        {
            Register(sI, name("AddForest"));
            Register(sI, name("AddColumns"));
        }

        /// <summary>Registers AddProperty: its child gives the property.</summary>
        public void RegisterTypedStandardInterpreterCommands<K, V>(SimpleInterpreter sI, Functor<string, string> name) { Register(sI, name("AddProperty")); }

        private void Register(SimpleInterpreter sI, string name)
        {
            var cmd = new DocumentedCommand(name + " under a Key");
            cmd.AddAttribute<string>("Key", "Name tuple, dot separated, e.g. Hierarchy.Browser.Main", null);
            cmd.CommandFunctor = node =>
            {
                Add(sI.GetStringAttribute(node, "Key").Split('.'), node);
                return null;
            };
            sI.AddInterpreterFunctor(name, cmd);
            interpreter = sI;
        }

        private void Add(IEnumerable<string> key, object value)
        {
            var k = NTuple<string>.Create(key);
            entries.RemoveAll(e => e.First.Equals(k));
            entries.Add(new Pair<NTuple<string>, object>(k, value));
        }

        private object Find(IEnumerable<string> names)
        {
            var k = NTuple<string>.Create(names);
            return entries.FirstOrDefault(e => e.First.Equals(k)).Second;
        }

        private IEnumerable<Pair<NTuple<string>, object>> Related(string relationName, IEnumerable<string> names)
        {
            var rest = names.Skip(1).ToList();
            return entries.Where(e => e.First.Value(0) == relationName && e.First.ValueList.Skip(1).Take(rest.Count).SequenceEqual(rest)).ToList();
        }

        private static IEnumerable<XmlNode> Elements(object node) { return ((XmlNode)node).ChildNodes.OfType<XmlElement>(); }

        private object Evaluate(XmlNode node, Args args)
        {
            return SimpleInterpreter.ApplyToArgs(interpreter.Interpret(node, new Dictionary<string, object> { { "Args", args } }), args);
        }

        private object Get(IEnumerable<string> names, Args args)
        {
            object e = Find(names);
            return e is XmlNode ? Evaluate(Elements(e).First(), args) : SimpleInterpreter.ApplyToArgs(e, args);
        }

        public ITypeServicePoint GetOneOfRelatedType1(string relationName, Functor<IEnumerable<string>> names)
        {
            return new ITypeServicePoint(() => Related(relationName, names()).Select(e => (object)e.First));
        }

        public IForest<IColumn<T>> GetColumns1<T>(IEnumerable<string> names, Args args)
        {
            object e = Find(names);
            if (!(e is XmlNode))
            {
                return (IForest<IColumn<T>>)SimpleInterpreter.ApplyToArgs(e, args);
            }
            var column = (Functor<Args, object, IColumn<T>>)columnForProperty[typeof(T)];
            return new StoreTopNodesEnumerableForestBase<IColumn<T>>(Elements(e).Select(n => column(args, Evaluate(n, args))));
        }

        public void SetViewControllers1(IViewControllerVisualization vis, IEnumerable<string> names, Args args)
        {
            List<VoidFunctor<object, object>> old;
            if (vis == null)
            {
                return;
            }
            if (fillers.TryGetValue(vis, out old))
            {
                vis.ContextMenuFillers.RemoveAll(old.Contains);
                fillers.Remove(vis);
            }
            var added = Related("ViewController", names).Select(e => new VoidFunctor<object, object>((sender, menu) =>
            {
                var variables = new Dictionary<string, object> { { "Args", args }, { "sender", sender }, { "menu", menu } };
                foreach (XmlNode n in Elements(e.Second))
                {
                    interpreter.Interpret(n, variables);
                }
            })).ToList();
            vis.ContextMenuFillers.AddRange(added);
            fillers.Add(vis, added);
        }
    }
}
