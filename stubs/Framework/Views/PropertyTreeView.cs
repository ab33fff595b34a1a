// Stand-in for the maker's property tree view: shows the properties of the displayed objects as
// "caption: value" nodes and edits them through their columns; the property manager picks the properties.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Column;
using torneTec.Common.Foundation.BasicDataStructures.Property;
using torneTec.Common.Foundation.BasicDataStructures.SimpleInterpreter;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.Common.Foundation.GUIDataStructures.Column;
using torneTec.Common.Foundation.GUIInterfaces;

namespace torneTec.Common.PropertyTreeView
{
    public class PropertyTreeView<T> : System.Windows.Forms.TreeView
    {
        private IReadSet<T> displayedObjects;
        private IProperty<T, IForest<IProperty<T, object>>> relevantPropertyProperty;
        private IProperty<string, object> settings;
        private readonly Functor<IProperty<T, object>, string> nodeNameFunctor;
        private readonly bool expandByDefault;
        private bool initialized;
        private HashSet<IProperty<T, object>> watched = new HashSet<IProperty<T, object>>();
        private readonly VoidFunctor<object, EventArgs> changed;
        private readonly VoidFunctor<object, PropertyChangedEventArgs<T, object>> valueChanged;
        private readonly VoidFunctor<object, PropertyChangedEventArgs<T, IForest<IProperty<T, object>>>> relevantChanged;
        private readonly VoidFunctor<object, PropertyChangedEventArgs<string, object>> settingsChanged;
        private readonly SimpleProperty<IGenericObject, object> rowProperty = new SimpleProperty<IGenericObject, object>();

        public Functor<IProperty<IGenericObject, object>, string, IColumn<IGenericObject>> ColumnCreationFunctor { get; set; }
        /// <summary>Whether a node starts expanded (First: its level); null: the constructor's choice.</summary>
        public Functor<Pair<int, IGenericObject>, bool> TreeInitiallyExpandedFunctor { get; set; }

        /// <param name="nodeNameFunctor">The caption of a property; null: its "Caption" information.</param>
        public PropertyTreeView(IProperty<T, IForest<IProperty<T, object>>> relevantPropertyProperty, bool expandByDefault,
            Functor<IProperty<T, object>, string> nodeNameFunctor)
        {
            this.expandByDefault = expandByDefault;
            this.nodeNameFunctor = nodeNameFunctor;
            changed = (s, e) => Refill();
            valueChanged = (s, e) => Refill();
            relevantChanged = (s, e) => Refill();
            settingsChanged = (s, e) => Refill();
            Functor<IGenericObject, Row> r = g => (Row) g;
            rowProperty.GetterFunction = new Function<IGenericObject, object>(g => r(g).Property.GetterFunction.Apply(r(g).Object));
            rowProperty.SettableFunction = new Function<IGenericObject, Bool3>(g => r(g).Property.SettableFunction.Apply(r(g).Object));
            rowProperty.SetterFunction = new Function<Pair<IGenericObject, object>, bool>(p =>
                r(p.First).Property.SetterFunction.Apply(new Pair<T, object>(r(p.First).Object, p.Second)));
            RelevantPropertyProperty = relevantPropertyProperty;
            LabelEdit = true;
            HideSelection = false;
        }

        private class Row : IGenericObject
        {
            public T Object;
            public IProperty<T, object> Property;
            public IColumn<IGenericObject> Column;
            public string Name { get; set; }
        }

        public IReadSet<T> DisplayedObjects
        {
            get { return displayedObjects; }
            set { if (displayedObjects != null) displayedObjects.Changed -= changed; if ((displayedObjects = value) != null) value.Changed += changed; Refill(); }
        }

        public IProperty<T, IForest<IProperty<T, object>>> RelevantPropertyProperty
        {
            get { return relevantPropertyProperty; }
            set { if (relevantPropertyProperty != null) relevantPropertyProperty.Changed -= relevantChanged; if ((relevantPropertyProperty = value) != null) value.Changed += relevantChanged; Refill(); }
        }

        public IProperty<string, object> VisualizationModifierSettings
        {
            get { return settings; }
            set { if (settings != null) settings.Changed -= settingsChanged; if ((settings = value) != null) value.Changed += settingsChanged; Refill(); }
        }

        public void FinishInitialization()
        {
            initialized = true;
            Refill();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisplayedObjects = null;
                RelevantPropertyProperty = null;
                VisualizationModifierSettings = null;
                watched.ToList().ForEach(p => p.Changed -= valueChanged);
            }
            base.Dispose(disposing);
        }

        /// <summary>Shows each object's properties; several objects each get a node named by their first row.</summary>
        private void Refill()
        {
            if (!initialized || IsDisposed)
            {
                return;
            }
            var now = new HashSet<IProperty<T, object>>();
            var objects = displayedObjects == null ? new List<T>() : displayedObjects.ToList();
            BeginUpdate();
            Nodes.Clear();
            foreach (var o in objects)
            {
                var forest = relevantPropertyProperty == null ? null : relevantPropertyProperty.GetterFunction.Apply(o);
                var into = objects.Count > 1 ? Nodes.Add("").Nodes : Nodes;
                if (forest != null)
                {
                    Add(into, o, forest, forest.TopNodes, 0, now);
                }
                if (objects.Count > 1 && into.Count > 0)
                {
                    Nodes[Nodes.Count - 1].Text = into[0].Text;
                    Nodes[Nodes.Count - 1].Expand();
                }
            }
            EndUpdate();
            // only the properties no longer or newly shown (un)subscribe, so a value change does not
            watched.Except(now).ToList().ForEach(p => p.Changed -= valueChanged);
            now.Except(watched).ToList().ForEach(p => p.Changed += valueChanged);
            watched = now;
        }

        private void Add(TreeNodeCollection into, T o, IForest<IProperty<T, object>> forest, IEnumerable<IProperty<T, object>> props,
            int level, HashSet<IProperty<T, object>> now)
        {
            foreach (var p in props)
            {
                var sp = p as SimpleProperty<T, object>;
                var row = new Row { Object = o, Property = p };
                row.Name = nodeNameFunctor != null ? nodeNameFunctor(p) : sp == null ? "" : Convert.ToString(sp.GetAdditionalInformation("Caption"));
                row.Column = ColumnCreationFunctor == null ? new PropertyColumn<IGenericObject>(rowProperty) : ColumnCreationFunctor(rowProperty, row.Name);
                string value;
                try
                {
                    value = Convert.ToString(row.Column.GetValue(row));
                }
                catch (Exception)
                {
                    value = ""; // the object has no such value
                }
                var node = into.Add(row.Column.Caption + ": " + value);
                node.Tag = row;
                now.Add(p);
                Add(node.Nodes, o, forest, forest.Children(p), level + 1, now);
                if (TreeInitiallyExpandedFunctor == null ? expandByDefault : TreeInitiallyExpandedFunctor(new Pair<int, IGenericObject>(level, row)))
                {
                    node.Expand();
                }
            }
        }

        protected override void OnBeforeLabelEdit(NodeLabelEditEventArgs e)
        {
            base.OnBeforeLabelEdit(e);
            var row = e.Node.Tag as Row;
            try
            {
                e.CancelEdit |= row == null || !row.Column.CanSet(row);
            }
            catch (Exception)
            {
                e.CancelEdit = true;
            }
        }

        /// <summary>Once the edit has ended, writes the text after "caption: " (converted to the old value's type) and refills.</summary>
        protected override void OnAfterLabelEdit(NodeLabelEditEventArgs e)
        {
            base.OnAfterLabelEdit(e);
            var row = (Row) e.Node.Tag;
            string prefix = row.Column.Caption + ": ", text = e.Label;
            if (text == null)
            {
                return;
            }
            BeginInvoke(new MethodInvoker(() =>
            {
                try
                {
                    text = text.StartsWith(prefix) ? text.Substring(prefix.Length) : text;
                    object old = row.Column.GetValue(row);
                    row.Column.SetValue(row, old == null || old is string ? text : Convert.ChangeType(text, old.GetType(), CultureInfo.InvariantCulture));
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, ex.Message, row.Name);
                }
                Refill();
            }));
        }
    }

    /// <summary>
    /// Property views by name; per type a forest of properties, configured through the interpreter:
    /// &lt;PropertyView Name="All"&gt;&lt;Type Name="AllType"&gt;&lt;Property Name="Name"/&gt;...&lt;/Type&gt;&lt;/PropertyView&gt;
    /// (a Property element may hold Property elements).
    /// </summary>
    public class PropertyManager<T>
    {
        private readonly Functor<T, object> typeFunctor;
        private readonly SimpleInterpreter interpreter;
        private readonly Dictionary<string, Dictionary<object, XmlElement>> views = new Dictionary<string, Dictionary<object, XmlElement>>();
        private readonly Dictionary<XmlElement, PropertyForest> forests = new Dictionary<XmlElement, PropertyForest>();

        /// <summary>The type of a Type element's name, as compared with the type functor's result.</summary>
        public Functor<string, object> FindTypeFunctor { get; set; }
        public Functor<string, IProperty<T, object>> FindPropertyFunctor { get; set; }
        public string DefaultView { get; set; }

        public PropertyManager(Functor<T, object> typeFunctor, SimpleInterpreter interpreter)
        {
            this.typeFunctor = typeFunctor;
            this.interpreter = interpreter = interpreter ?? new SimpleInterpreter();
            FindTypeFunctor = s => s;
            var cmd = new DocumentedCommand("Property view: Type elements, each with a tree of Property elements");
            cmd.AddAttribute<string>("Name", "Name of the view", null);
            cmd.CommandFunctor = node =>
            {
                var name = interpreter.GetNameAttribute(node);
                if (!views.ContainsKey(name))
                {
                    views[name] = new Dictionary<object, XmlElement>();
                }
                foreach (var t in node.ChildNodes.OfType<XmlElement>().Where(t => t.Name == "Type"))
                {
                    views[name][FindTypeFunctor(t.GetAttribute("Name"))] = t;
                }
                return null;
            };
            interpreter.AddInterpreterFunctor("PropertyView", cmd);
        }

        public SimpleInterpreter GetDefaultInterpreter() { return interpreter; }

        public bool IsRegisteredType(object type) { return views.Values.Any(t => t.ContainsKey(FindTypeFunctor(Convert.ToString(type)))); }

        public ITypeServicePoint GetViewType() { return new ITypeServicePoint(() => views.Keys.Cast<object>().ToList()); }

        /// <summary>The IForest&lt;IProperty&lt;T, object&gt;&gt; of the view for the object's type, or null.</summary>
        public object Apply(string view, T obj)
        {
            Dictionary<object, XmlElement> types;
            XmlElement type;
            if (view == null || !views.TryGetValue(view, out types))
            {
                views.TryGetValue(DefaultView ?? "", out types);
            }
            if (types == null || !types.TryGetValue(typeFunctor(obj), out type))
            {
                return null;
            }
            if (!forests.ContainsKey(type))
            {
                forests[type] = new PropertyForest();
                forests[type].Top = forests[type].Build(type, FindPropertyFunctor);
            }
            return forests[type];
        }

        private class PropertyForest : IForest<IProperty<T, object>>
        {
            public List<IProperty<T, object>> Top;
            private readonly Dictionary<IProperty<T, object>, List<IProperty<T, object>>> children = new Dictionary<IProperty<T, object>, List<IProperty<T, object>>>();
            public IEnumerable<IProperty<T, object>> TopNodes { get { return Top; } }
            public event VoidFunctor<object, EventArgs> Changed;

            public List<IProperty<T, object>> Build(XmlElement e, Functor<string, IProperty<T, object>> find)
            {
                var list = new List<IProperty<T, object>>();
                foreach (var p in e.ChildNodes.OfType<XmlElement>().Where(p => p.Name == "Property"))
                {
                    list.Add(find(p.GetAttribute("Name")));
                    children[list.Last()] = Build(p, find);
                }
                return list;
            }

            public IEnumerable<IProperty<T, object>> Children(IProperty<T, object> p)
            {
                List<IProperty<T, object>> l;
                return children.TryGetValue(p, out l) ? l : new List<IProperty<T, object>>();
            }
        }
    }
}
