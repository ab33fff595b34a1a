// Stand-in for the maker's extended tree view: a TreeView<T> with regular-expression filters per column.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Column;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.Common.Foundation.GUIDataStructures.ControlSelector;
using torneTec.Common.Foundation.GUIInterfaces;
using torneTec.Common.TreeView;

namespace torneTec.Common.ExtendedTreeView
{
    public class ExtendedTreeView<T> : UserControl, ISelectionVisualization<T>, IColumnVisualization<T>,
        IHierarchyVisualization<T>, IViewControllerVisualization
    {
        public TreeView<T> TreeView { get; private set; }

        public ExtendedTreeView()
        {
            TreeView = new TreeView<T>(null) { Dock = DockStyle.Fill, BorderStyle = BorderStyle.None };
            Controls.Add(TreeView);
        }

        /// <summary>A new view; the library names no settings, so it shows no selectors for them.</summary>
        public static ExtendedTreeView<T> Create(IProperty<string, object> settings,
            Functor<IProperty<string, object>, string, IControlSelector> selectorFunctor, IEnumerable<string> names)
        {
            return new ExtendedTreeView<T>();
        }

        public void AddInheritControl(Control ctrl) { ctrl.Controls.Add(this); }

        public IEqualityComparer<T> ElementEqualityComparer { get { return TreeView.ElementEqualityComparer; } set { TreeView.ElementEqualityComparer = value; } }
        public bool ColumnAutoWidth { get { return TreeView.ColumnAutoWidth; } set { TreeView.ColumnAutoWidth = value; } }
        public Functor<Pair<int, T>, bool> InitiallyExpanded { get { return TreeView.InitiallyExpanded; } set { TreeView.InitiallyExpanded = value; } }
        public IForest<IColumn<T>> Columns { get { return TreeView.Columns; } set { TreeView.Columns = value; } }
        public IForest<T> LevelledForest { get { return TreeView.Forest; } set { TreeView.Forest = value; } }
        IForest<T> IHierarchyVisualization<T>.Forest { get { return TreeView.Forest; } set { TreeView.Forest = value; } }
        public void SetTypeIconProperty(IProperty<T, object> p) { TreeView.SetTypeIconProperty(p); }
        public IReadSet<T> SelectionReadSet { get { return TreeView.SelectionReadSet; } set { TreeView.SelectionReadSet = value; } }
        public IChangeSet<T> SelectionChangeSet { get { return TreeView.SelectionChangeSet; } set { TreeView.SelectionChangeSet = value; } }
        public List<VoidFunctor<object, object>> ContextMenuFillers { get { return TreeView.ContextMenuFillers; } }
    }

    /// <summary>
    /// Filter texts per column caption (the library sets none); a tree view shows only the rows passing the
    /// filter that GetColumnFilterPropertyFunctor (forest, column, text) makes for each of them.
    /// </summary>
    public class IndependentColumnFilters<T>
    {
        private readonly Dictionary<string, string> filters = new Dictionary<string, string>();
        private TreeView<T> view;
        public Functor<IForest<T>, IColumn<T>, string, Functor<T, bool>> GetColumnFilterPropertyFunctor;

        public IndependentColumnFilters() { GetColumnFilterPropertyFunctor = GetFilterByRegularExpressionProperty; }

        public Functor<T, bool> GetFilterByRegularExpressionProperty(IForest<T> forest, IColumn<T> column, string text)
        {
            var r = new Regex(text, RegexOptions.IgnoreCase);
            return t => r.IsMatch(Convert.ToString(column.GetValue(t)));
        }

        public Functor<IForest<T>, IColumn<T>, string, Functor<T, bool>> GetInheritFilterProperty(
            Functor<IForest<T>, IColumn<T>, string, Functor<T, bool>> filter)
        {
            return (forest, column, text) =>
            {
                var own = filter(forest, column, text);
                Functor<T, bool> f = null;
                f = t => own(t) || forest.Children(t).Any(c => f(c));
                return f;
            };
        }

        public void ApplyToTreeView(ExtendedTreeView<T> v)
        {
            view = v.TreeView;
            view.NodeFilter = t => view.Columns == null || view.Columns.TopNodes.All(c =>
                !filters.ContainsKey(c.Caption) || GetColumnFilterPropertyFunctor(view.Forest, c, filters[c.Caption])(t));
        }
    }
}
