// Stand-in for the maker's tree view control: a WinForms TreeView showing a forest, node text from
// its columns, type icons, row colours, a selection set and context menus from view controllers.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Column;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.Common.Foundation.GUIDataStructures.Column;
using torneTec.Common.Foundation.GUIInterfaces;

namespace torneTec.Common.TreeView
{
    public class TreeView<T> : System.Windows.Forms.TreeView, ISelectionVisualization<T>, IColumnVisualization<T>,
        IHierarchyVisualization<T>, IViewControllerVisualization
    {
        private IForest<T> forest;
        private IForest<IColumn<T>> columns;
        private IProperty<T, object> iconProperty;
        private IProperty<Pair<int, T>, VoidFunctor<IAppearance>> rowAppearance;
        private IReadSet<T> selectionReadSet;
        private Functor<TreeView<T>, IDisposable> forestTransactionFunctor;
        private List<IProperty<T, object>> watched = new List<IProperty<T, object>>();
        private readonly Dictionary<object, int> imageIndex = new Dictionary<object, int>();
        private readonly VoidFunctor<object, EventArgs> changed, columnsChanged, recolour;
        private readonly VoidFunctor<object, PropertyChangedEventArgs<T, object>> propertyChanged;
        private readonly VoidFunctor<object, PropertyChangedEventArgs<Pair<int, T>, VoidFunctor<IAppearance>>> appearanceChanged;
        private HashSet<T> known, expanded; // while filling: the items shown before, and the expanded ones
        private List<IColumn<T>> cols;
        private Dictionary<TreeNode, string[]> cells;

        public IEqualityComparer<T> ElementEqualityComparer { get; set; }
        /// <summary>Whether a new node starts expanded (First: its level); nodes shown before keep their state.</summary>
        public Functor<Pair<int, T>, bool> InitiallyExpanded { get; set; }
        public Functor<T, bool> NodeFilter { get; set; }
        /// <summary>Least width in pixels of each column but the last; given widths line the columns up.</summary>
        public int ColumnMinWidth { get; set; }
        /// <summary>Widens each column but the last to its widest text, lining the columns up.</summary>
        public bool ColumnAutoWidth { get; set; }
        public IChangeSet<T> SelectionChangeSet { get; set; }
        public List<VoidFunctor<object, object>> ContextMenuFillers { get; private set; }
        /// <summary>Raised before a label edit (which edits the first column); Cancel stops it.</summary>
        public event CancelEventHandler ShowingEditor;

        public TreeView(IEqualityComparer<T> comparer)
        {
            ElementEqualityComparer = comparer ?? EqualityComparer<T>.Default;
            ContextMenuFillers = new List<VoidFunctor<object, object>>();
            changed = (s, e) => Repopulate();
            columnsChanged = (s, e) => Change(() => { });
            propertyChanged = (s, e) => Repopulate();
            recolour = (s, e) => Recolour();
            appearanceChanged = (s, e) => Recolour();
            HideSelection = false;
            DrawMode = TreeViewDrawMode.OwnerDrawText; // rows in their own colours: the selection set's, not the native mark
            LabelEdit = true;
            ImageList = new ImageList { ColorDepth = ColorDepth.Depth32Bit };
            ImageList.Images.Add(new Bitmap(16, 16)); // index 0: no icon
        }

        public IForest<T> Forest { get { return forest; } set { Change(() => forest = value); } }
        public IForest<IColumn<T>> Columns { get { return columns; } set { Change(() => columns = value); } }
        public IReadSet<T> SelectionReadSet { get { return selectionReadSet; } set { Change(() => selectionReadSet = value); } }

        public IProperty<Pair<int, T>, VoidFunctor<IAppearance>> RowAppearance { get { return rowAppearance; } set { Change(() => rowAppearance = value); } }

        public void SetTypeIconProperty(IProperty<T, object> p) { Change(() => iconProperty = p); }

        /// <summary>The forest, columns, icons and colours are read inside the IDisposable f returns (may be null).</summary>
        public void SetForestTransactionFunctor(Functor<TreeView<T>, IDisposable> f) { forestTransactionFunctor = f; }

        private IDisposable Transaction() { return forestTransactionFunctor == null ? null : forestTransactionFunctor(this); }

        private void Change(VoidFunctor set)
        {
            Watch(false);
            set();
            Watch(true);
            Repopulate();
        }

        private void Watch(bool on)
        {
            if (on)
            {
                watched = (columns == null ? new List<IColumn<T>>() : columns.TopNodes)
                    .OfType<PropertyColumn<T>>().Select(c => c.Property).ToList();
                if (iconProperty != null)
                {
                    watched.Add(iconProperty);
                }
            }
            foreach (var p in watched)
            {
                if (on) p.Changed += propertyChanged; else p.Changed -= propertyChanged;
            }
            if (forest != null) { if (on) forest.Changed += changed; else forest.Changed -= changed; }
            if (columns != null) { if (on) columns.Changed += columnsChanged; else columns.Changed -= columnsChanged; }
            if (rowAppearance != null) { if (on) rowAppearance.Changed += appearanceChanged; else rowAppearance.Changed -= appearanceChanged; }
            if (selectionReadSet != null) { if (on) selectionReadSet.Changed += recolour; else selectionReadSet.Changed -= recolour; }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Watch(false);
            }
            base.Dispose(disposing);
        }

        private static T Item(TreeNode n) { return ((Pair<int, T>) n.Tag).Second; }

        private IEnumerable<TreeNode> AllNodes(TreeNodeCollection c = null)
        {
            return (c ?? Nodes).Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(AllNodes(n.Nodes)));
        }

        public void Repopulate()
        {
            if (IsDisposed)
            {
                return;
            }
            var all = AllNodes().ToList();
            known = new HashSet<T>(all.Select(Item), ElementEqualityComparer);
            // a row shown without children keeps its state from the fill before: Mono leaves IsExpanded false for such a top row
            expanded = new HashSet<T>(all.Where(n => n.IsExpanded || n.Nodes.Count == 0 && expanded != null && expanded.Contains(Item(n))).Select(Item), ElementEqualityComparer);
            cells = new Dictionary<TreeNode, string[]>();
            BeginUpdate();
            try
            {
                Nodes.Clear();
                using (Transaction())
                {
                    cols = columns == null ? new List<IColumn<T>>() : columns.TopNodes.ToList();
                    if (forest != null)
                    {
                        Fill(Nodes, forest.TopNodes, 0);
                    }
                    SetTexts();
                    ApplyColours();
                }
            }
            finally
            {
                EndUpdate();
            }
        }

        private void Fill(TreeNodeCollection into, IEnumerable<T> items, int level)
        {
            foreach (var item in items.Where(i => NodeFilter == null || NodeFilter(i)))
            {
                var key = new Pair<int, T>(level, item);
                var node = new TreeNode { Tag = key };
                node.ImageIndex = node.SelectedImageIndex = Icon(item);
                cells[node] = cols.Select(c => Cell(c, item)).ToArray();
                into.Add(node);
                if (level < 100)
                {
                    Fill(node.Nodes, forest.Children(item), level + 1);
                }
                if (known.Contains(item) ? expanded.Contains(item) : InitiallyExpanded != null && InitiallyExpanded(key))
                {
                    node.Expand();
                }
            }
        }

        private static string Cell(IColumn<T> c, T item)
        {
            try
            {
                return Convert.ToString(c.GetValue(item));
            }
            catch (Exception)
            {
                return ""; // a row without this value (e.g. a group node)
            }
        }

        private int Icon(T item)
        {
            var v = iconProperty == null ? null : iconProperty.GetterFunction.Apply(item);
            int i;
            if (v == null || !(v is Image || v is Icon))
            {
                return 0;
            }
            if (!imageIndex.TryGetValue(v, out i))
            {
                if (v is Icon) ImageList.Images.Add((Icon) v); else ImageList.Images.Add((Image) v);
                imageIndex[v] = i = ImageList.Images.Count - 1;
            }
            return i;
        }

        /// <summary>Joins the cells with (at least) two spaces, padded so that the columns line up when widths are given.</summary>
        private void SetTexts()
        {
            int n = cols.Count;
            var widths = cols.Select(c => Math.Max(ColumnMinWidth, c.Width)).ToArray();
            bool align = ColumnAutoWidth || widths.Any(w => w > 0);
            Functor<string, int> measure = s => align && s.Length > 0 ? TextRenderer.MeasureText(s, Font).Width : 0;
            float space = align ? Math.Max(1, (measure("a          a") - measure("aa")) / 10f) : 1;
            var sizes = cells.ToDictionary(p => p.Key, p => p.Value.Select(s => measure(s)).ToArray());
            for (int j = 0; ColumnAutoWidth && cells.Count > 0 && j < n; j++)
            {
                widths[j] = Math.Max(widths[j], sizes.Max(p => p.Value[j] + (j == 0 ? p.Key.Level * Indent : 0)));
            }
            foreach (var p in cells)
            {
                string text = n > 0 ? p.Value[0] : "";
                float x = p.Key.Level * Indent + (n > 0 ? sizes[p.Key][0] : 0), start = 0;
                for (int j = 1; j < n; j++)
                {
                    start += widths[j - 1] + 2 * space;
                    int k = Math.Max(2, (int) Math.Ceiling((start - x) / space));
                    text += new string(' ', k) + p.Value[j];
                    x += k * space + sizes[p.Key][j];
                }
                p.Key.Text = text;
            }
        }

        private void Recolour()
        {
            using (Transaction()) ApplyColours();
        }

        private void ApplyColours()
        {
            foreach (var n in AllNodes())
            {
                var key = (Pair<int, T>) n.Tag;
                n.BackColor = n.ForeColor = Color.Empty;
                var f = rowAppearance == null ? null : rowAppearance.GetterFunction.Apply(key);
                if (f != null)
                {
                    f(new NodeAppearance { Node = n });
                }
                if (selectionReadSet != null && selectionReadSet.IsIn(key.Second))
                {
                    n.BackColor = SystemColors.Highlight;
                    n.ForeColor = SystemColors.HighlightText;
                }
            }
        }

        protected override void OnDrawNode(DrawTreeNodeEventArgs e)
        {
            base.OnDrawNode(e);
            var n = e.Node;
            using (var back = new SolidBrush(n.BackColor.IsEmpty ? BackColor : n.BackColor))
            {
                e.Graphics.FillRectangle(back, e.Bounds);
            }
            TextRenderer.DrawText(e.Graphics, n.Text, Font, e.Bounds, n.ForeColor.IsEmpty ? ForeColor : n.ForeColor,
                TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix);
        }

        private class NodeAppearance : IAppearance
        {
            public TreeNode Node;
            public Color BackColor { get { return Node.BackColor; } set { Node.BackColor = value; } }
        }

        private void Select(T item, bool add)
        {
            var set = SelectionChangeSet;
            var tr = set as ITransaction;
            if (set == null)
            {
                return;
            }
            if (tr != null)
            {
                tr.BeginTransaction(false);
            }
            bool remove = add && set.IsIn(item);
            if (!add)
            {
                set.Clear();
            }
            if (remove) set.Remove(item); else set.Add(item);
            if (tr != null)
            {
                tr.EndTransaction();
            }
        }

        /// <summary>Left click (not on the plus/minus) selects (Ctrl: toggles); right click selects the node if needed and shows the context menu.</summary>
        protected override void OnNodeMouseClick(TreeNodeMouseClickEventArgs e)
        {
            base.OnNodeMouseClick(e);
            var item = Item(e.Node);
            if (HitTest(e.Location).Location == TreeViewHitTestLocations.PlusMinus)
            {
                return; // only expands or collapses
            }
            if (e.Button == MouseButtons.Left)
            {
                Select(item, (ModifierKeys & Keys.Control) != 0);
            }
            else if (e.Button == MouseButtons.Right)
            {
                if (selectionReadSet == null || !selectionReadSet.IsIn(item))
                {
                    Select(item, false);
                }
                SelectedNode = e.Node;
                var menu = new ContextMenuStrip();
                ContextMenuFillers.ToList().ForEach(f => f(this, menu));
                if (menu.Items.Count > 0)
                {
                    menu.Show(this, e.Location);
                }
            }
        }

        protected override void OnAfterSelect(TreeViewEventArgs e)
        {
            base.OnAfterSelect(e);
            if (e.Action == TreeViewAction.ByKeyboard)
            {
                Select(Item(e.Node), false);
            }
        }

        private IColumn<T> FirstColumn() { return columns == null ? null : columns.TopNodes.FirstOrDefault(); }

        protected override void OnBeforeLabelEdit(NodeLabelEditEventArgs e)
        {
            base.OnBeforeLabelEdit(e);
            var c = FirstColumn();
            using (Transaction())
            {
                var a = new CancelEventArgs(c == null || !c.CanSet(Item(e.Node)));
                if (ShowingEditor != null)
                {
                    ShowingEditor(this, a);
                }
                e.CancelEdit |= a.Cancel;
            }
        }

        /// <summary>Once the edit has ended, writes the text (up to two spaces) into the first column and fills the tree again.</summary>
        protected override void OnAfterLabelEdit(NodeLabelEditEventArgs e)
        {
            base.OnAfterLabelEdit(e);
            var c = FirstColumn();
            var item = Item(e.Node);
            if (e.Label != null && c != null)
            {
                BeginInvoke(new MethodInvoker(() =>
                {
                    c.SetValue(item, e.Label.Split(new[] { "  " }, StringSplitOptions.None)[0]);
                    Repopulate();
                }));
            }
        }
    }
}
