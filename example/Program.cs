// The host's part of the example: the main window the library plugs into (menu strip, search box, filter
// indicator) and the configuration browser and property tree it hands out, side by side.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using torneTec.Common.TreeView;
using torneTec.EIF;
using torneTec.EIF.Dataobject.Definitions.SWModule;
using torneTec.EIF.GUI.Definitions;
using torneTec.EIF.GUI.Definitions.Interfaces;
using torneTec.EIF.GUI.Library;
using TorneTec.Hbc.Data;
using TorneTec.Hbc.Data.Helpers.Misc;
using Object = torneTec.EIF.Object;

namespace ExampleHost
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Form form = new Form();
            Start(form, new HostTool(), args);
            Application.Run(form);
        }

        /// <summary>
        /// Registers the components, builds the window and joins the library to it with the given filters (by default
        /// one per occurrence flag, all shown); a project path given as the first argument is opened.
        /// </summary>
        public static GuiConfiguration Start(Form form, HostTool tool, string[] args, Dictionary<object, object> filters = null)
        {
            tool.Register();
            ExtendedTreeViewHelper treeHelper = new ExtendedTreeViewHelper(null);
            PropertyTreeViewHelper propertyHelper = new PropertyTreeViewHelper(null);
            Object.Register("torneTec.EIF.ExtendedTreeViewHelper", () => treeHelper);
            Object.Register("torneTec.EIF.PropertyTreeViewHelper", () => propertyHelper);

            form.Text = "Example Host";
            form.Width = 900;
            form.Height = 600;
            MenuStrip menu = new MenuStrip();
            ToolStrip bar = new ToolStrip();
            ToolStripTextBox search = new ToolStripTextBox("Search") { ToolTipText = "Search by name (* matches anything)" };
            search.TextBox.MinimumSize = new System.Drawing.Size(160, 0); // Mono sizes the box to its text otherwise
            ToolStripLabel filterLabel = new ToolStripLabel("Filter: off");
            bar.Items.Add(new ToolStripLabel("Search:"));
            bar.Items.Add(search);
            bar.Items.Add(filterLabel);
            SplitContainer split = new SplitContainer { Dock = DockStyle.Fill };
            form.Controls.Add(split);
            split.SplitterDistance = 500; // once docked, so that it is not scaled with the split's first size
            form.Controls.Add(bar);
            form.Controls.Add(menu);
            form.MainMenuStrip = menu;

            GuiConfiguration gui = new GuiConfiguration(null);
            Container handle = new Container("Handle", "EIF");
            handle.Add("Tool", Object.CreateObject<Object>("torneTec.EIF.ApplRoot"));
            gui.Init(handle, new Container("Flags", "EIF"));
            gui.SetParentObject(form);
            gui.SetMenuFile(menu);
            if (filters == null)
            {
                filters = new Dictionary<object, object>();
                foreach (Occurrence.Flags flag in Enum.GetValues(typeof(Occurrence.Flags)))
                {
                    FilterOptions allowed = FilterOptions.SHOW | FilterOptions.HIDE;
                    if (flag == Occurrence.Flags.FUNCTION_CALL)
                    {
                        allowed |= FilterOptions.HIDE_WITH_CHILDREN;
                    }
                    filters.Add(flag, new FilterObj(flag, flag.ToString(), FilterOptions.SHOW, allowed));
                }
            }
            gui.SetFilters(filters);
            gui.SetMenuView(menu);
            gui.SetMenuExport(menu);
            gui.SetMenuHelp(menu);

            object interpreter;
            Control tree = ((IFGUIExtendedTreeCreateControl)treeHelper).Create("Configuration", "EIF",
                new List<string> { "BrowserConfiguration.xml" }, null, 2, out interpreter, 120);
            tree.Dock = DockStyle.Fill;
            split.Panel1.Controls.Add(tree);
            gui.SetConfigurationVisibleTreeCtrl(tree);
            // Each fill shows what the filters let through (and the column filter): no occurrence with a flag whose
            // option is not SHOW, and while a name search is on only what its relation holds, and the group rows.
            TreeView<IObjectBase> view = (TreeView<IObjectBase>)tree;
            var columnFilter = view.NodeFilter;
            view.NodeFilter = o =>
            {
                Occurrence.Flags flags = ((Access)gui.GetManagementAccess()).DataAspect.GetDataAccessor<Occurrence.Flags>("Flags").GetValue(o);
                IRelationAccessor relation = gui.GetFilterRelation() as IRelationAccessor;
                Func<IEnumerable<IObjectBase>, bool> holds = null;
                holds = nodes => nodes.Any(n => n == o || holds(relation.Children(n)));
                return (columnFilter == null || columnFilter(o))
                    && ((Dictionary<Occurrence.Flags, FilterOptions>)gui.GetFilters()).All(f => (flags & f.Key) == 0 || f.Value == FilterOptions.SHOW)
                    && (relation == null || o is IGroup || holds(relation.TopNodes));
            };
            ((IFGUIPropertyTreeCreateControl)propertyHelper).Create(split.Panel2, "Properties",
                new List<string> { "PropertyConfiguration.xml" });

            tool.FilterIconChanged += (filtered, text) =>
            {
                filterLabel.Text = filtered ? "Filter: on" : "Filter: off";
                filterLabel.ToolTipText = text;
            };
            tool.FilterCleared += () => search.Text = "";
            search.TextChanged += (s, e) => gui.SetFilters(search.Text, false);
            form.FormClosing += (s, e) => e.Cancel = !gui.ApplicationExit();

            // An empty application is current from the start, so the views are configured through their Reset.
            gui.CreateApplication(true);
            gui.MainGUIVisible();
            if (args.Length > 0)
            {
                // Once the window shows: a message box of the load must not run the menu update before.
                form.Shown += (s, e) => gui.OpenProject(args[0]);
            }
            return gui;
        }
    }
}
