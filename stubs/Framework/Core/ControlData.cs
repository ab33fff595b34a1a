// Stand-in for the maker's framework: data, types and methods attached to controls, the window
// manager, menu items built when opened, and the copy/paste and drag/drop set-up.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructures.Property;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.Common.Foundation.GUIInterfaces;
using Method = torneTec.Common.Foundation.BasicDataStructureInterfaces.Functor<System.Windows.Forms.Control, torneTec.Common.Foundation.BasicDataStructureInterfaces.IFunction<string, object>, object>;

namespace torneTec.Common.Foundation.GUIDataStructures.Misc
{
    /// <summary>
    /// Named data, data types and methods per control. A key with a modifier reads as the first value
    /// of its type while its value is unset or not among them. Properties over a control's data raise
    /// Changed with the keys whose values changed.
    /// </summary>
    public static class AdditionalControlData
    {
        private class Data
        {
            public readonly Dictionary<string, object> Values = new Dictionary<string, object>();
            public readonly Dictionary<string, ITypeServicePoint> Types = new Dictionary<string, ITypeServicePoint>();
            public readonly HashSet<string> Modified = new HashSet<string>();
            public readonly Dictionary<string, Method> Methods = new Dictionary<string, Method>();
            public readonly List<Pair<Set<string>, SimpleProperty<string, object>>> Listeners = new List<Pair<Set<string>, SimpleProperty<string, object>>>();
        }

        private static readonly ConditionalWeakTable<Control, Data> table = new ConditionalWeakTable<Control, Data>();

        private static Data Of(Control ctrl) { return table.GetOrCreateValue(ctrl); }
        public static void SetAdditionalDataType(Control ctrl, string key, ITypeServicePoint type) { Of(ctrl).Types[key] = type; }
        /// <summary>Makes key read as a value of its type (the priority is not needed here).</summary>
        public static void AddDataModifierSimple1(Control ctrl, float priority, string key) { Of(ctrl).Modified.Add(key); }
        public static void AddMethod(Control ctrl, string name, Method method) { Of(ctrl).Methods[name] = method; }

        public static void SetAdditionalData(Control ctrl, string key, object value)
        {
            Data d = Of(ctrl);
            var keys = d.Modified.Concat(new[] { key }).Distinct().ToList();
            var before = keys.Select(k => GetAdditionalData(ctrl, k)).ToList();
            d.Values[key] = value;
            keys = keys.Where((k, i) => !Equals(before[i], GetAdditionalData(ctrl, k))).ToList();
            foreach (var l in d.Listeners.ToList())
            {
                var changed = keys.Where(l.First.IsIn).ToList();
                if (changed.Count > 0)
                {
                    l.Second.RaiseEvent(new PropertyChangedEventArgs<string, object>(changed));
                }
            }
        }

        /// <summary>The data of ctrl under key; with searchParents, of the nearest parent that has it.</summary>
        public static object GetAdditionalData(Control ctrl, string key, bool searchParents = false)
        {
            for (Control c = ctrl; c != null; c = searchParents ? c.Parent : null)
            {
                Data d;
                object v;
                ITypeServicePoint type;
                if (!table.TryGetValue(c, out d))
                {
                    continue;
                }
                bool found = d.Values.TryGetValue(key, out v);
                if (d.Modified.Contains(key) && d.Types.TryGetValue(key, out type))
                {
                    var values = type.Values.ToList();
                    return values.Contains(v) ? v : values.FirstOrDefault();
                }
                if (found)
                {
                    return v;
                }
            }
            return null;
        }

        /// <summary>The data of the given keys as a property (settable for those keys) that reports their changes.</summary>
        public static IProperty<string, object> GetAdditionalDataAsProperty(Control ctrl, Set<string> keys)
        {
            var p = new SimpleProperty<string, object>();
            var listener = new Pair<Set<string>, SimpleProperty<string, object>>(keys, p);
            p.SetGetterFunction(k => GetAdditionalData(ctrl, k));
            p.SettableFunction = new Function<string, Bool3>(k => keys.IsIn(k));
            p.SetterFunction = new Function<Pair<string, object>, bool>(kv =>
            {
                if (keys.IsIn(kv.First))
                {
                    SetAdditionalData(ctrl, kv.First, kv.Second);
                }
                return keys.IsIn(kv.First);
            });
            p.ChangedWrapper.ConnectFunctor = o => Of(ctrl).Listeners.Add(listener);
            p.ChangedWrapper.UnConnectFunctor = o => Of(ctrl).Listeners.Remove(listener);
            return p;
        }

        /// <summary>"this" gives ctrl, other keys the data searched up the parents, else fallback's value.</summary>
        public static IFunction<string, object> GetAdditionalDataAsFunction(Control ctrl, IFunction<string, object> fallback)
        {
            return new Function<string, object>(k => k == "this" ? ctrl : GetAdditionalData(ctrl, k, true) ?? fallback?.Apply(k));
        }

        /// <summary>Calls ctrl's method of that name; null if it has none.</summary>
        public static object CallMethod(Control ctrl, string name, IFunction<string, object> args)
        {
            Method method;
            return Of(ctrl).Methods.TryGetValue(name, out method) ? method(ctrl, args) : null;
        }
    }
}

namespace torneTec.Common.Foundation.GUIInterfaces
{
    public interface IWindowManager
    {
        void AssociateData(Control ctrl, string data);
        IEnumerable<Control> GetControlsByAssociatedData(string data);
        void RemoveControl(Control ctrl);
    }
}

namespace torneTec.Common.Foundation.GUIDataStructures.WindowManager
{
    /// <summary>Finds controls by the data they were associated with (e.g. "CurrentAccessInstance"); disposed controls drop out.</summary>
    public class WindowManager : IWindowManager
    {
        private readonly List<Pair<Control, string>> associations = new List<Pair<Control, string>>();

        /// <summary>owner: the main window (not needed here).</summary>
        public WindowManager(Form owner) { }
        public void RemoveControl(Control ctrl) { associations.RemoveAll(a => a.First == ctrl); }

        public void AssociateData(Control ctrl, string data)
        {
            associations.Add(new Pair<Control, string>(ctrl, data));
            ctrl.Disposed += (s, e) => RemoveControl(ctrl);
        }

        /// <summary>A copy, so that the controls may be replaced while it is walked.</summary>
        public IEnumerable<Control> GetControlsByAssociatedData(string data)
        {
            return associations.Where(a => a.Second == data).Select(a => a.First).ToList();
        }
    }
}

namespace torneTec.Common.Foundation.GUIDataStructures.Menus
{
    /// <summary>A menu item whose drop-down items DropDownItemsFunctor builds anew each time it opens (also through ShowDropDown).</summary>
    public class GeneralMenuItem : ToolStripMenuItem
    {
        private VoidFunctor<object> dropDownItemsFunctor;
        /// <summary>Where the item belongs, e.g. "MainGUI.RecentProjects".</summary>
        public string StaticEnv { get; private set; }

        /// <summary>dynEnv: the environment the item is made in (not needed here).</summary>
        public GeneralMenuItem(string text, string staticEnv, string dynEnv) : base(text) { StaticEnv = staticEnv; }

        /// <summary>Called with this item to add its drop-down items.</summary>
        public VoidFunctor<object> DropDownItemsFunctor
        {
            get { return dropDownItemsFunctor; }
            set
            {
                dropDownItemsFunctor = value;
                if (DropDownItems.Count == 0)
                {
                    // A placeholder, so that the item opens (and builds its items) at all.
                    DropDownItems.Add(new ToolStripMenuItem());
                }
            }
        }

        protected override void OnDropDownShow(EventArgs e)
        {
            if (dropDownItemsFunctor != null)
            {
                DropDownItems.Clear();
                dropDownItemsFunctor(this);
            }
            base.OnDropDownShow(e);
        }
    }

    public static class MenuHelper
    {
        /// <summary>Adds item to a ToolStrip (MenuStrip, ContextMenuStrip) or to a menu item's drop-down.</summary>
        public static void AddMenuItem(object menu, ToolStripItem item)
        {
            var strip = menu as ToolStrip;
            (strip != null ? strip.Items : ((ToolStripDropDownItem)menu).DropDownItems).Add(item);
        }

        public static void AddSeparatorItem(object menu) { AddMenuItem(menu, new ToolStripSeparator()); }
    }
}

namespace torneTec.Common.Foundation.GUIDataStructures.CopyPasteHelper
{
    /// <summary>The views here have no copy and paste, so there is no default to set up.</summary>
    public static class CopyPasteHelper
    {
        public static void InitCopyPasteDefault() { }
    }
}

namespace torneTec.Common.Foundation.GUIDataStructures.ViewController
{
    using SimpleInterpreter = BasicDataStructures.SimpleInterpreter.SimpleInterpreter;

    /// <summary>Drag and drop: the program sets how dragged sets convert; the configurations here use no drag and drop commands.</summary>
    public static class DragDropFunctors
    {
        public interface IConversion
        {
            object ConvertTo<T>(object sender, IReadSet<T> elems);
            IReadSet<T> ConvertFrom<T>(object sender, object v);
        }

        public static IConversion StandardConversions;
        public static void AddCommands(SimpleInterpreter sI) { }
        public static void AddCommands<T>(SimpleInterpreter sI, Functor<string, string> name) { }
    }
}
