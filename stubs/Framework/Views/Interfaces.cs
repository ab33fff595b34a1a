// Stand-in for the maker's GUI framework: the interfaces of columns, row appearance, the views'
// selection, columns, hierarchy and context menus, and control selectors.
using System.Collections.Generic;
using System.Drawing;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;

namespace torneTec.Common.Foundation.BasicDataStructures.Column
{
    /// <summary>A column of a view: caption, width (0 = none given) and the value per row.</summary>
    public interface IColumn<T>
    {
        string Caption { get; }
        int Width { get; }
        object GetValue(T row);
        bool CanSet(T row);
        void SetValue(T row, object value);
    }
}

namespace torneTec.Common.Foundation.GUIInterfaces
{
    using torneTec.Common.Foundation.BasicDataStructures.Column;

    public interface IAppearance
    {
        Color BackColor { get; set; }
    }

    public interface IViewControllerVisualization
    {
        /// <summary>Called with (sender control, ContextMenuStrip) to fill the context menu.</summary>
        List<VoidFunctor<object, object>> ContextMenuFillers { get; }
    }

    public interface ISelectionProvider<T>
    {
        IReadSet<T> SelectionReadSet { get; }
    }

    public interface ISelectionVisualization<T> : ISelectionProvider<T>
    {
        new IReadSet<T> SelectionReadSet { get; set; }
        IChangeSet<T> SelectionChangeSet { get; set; }
    }

    public interface IColumnVisualization<T>
    {
        IForest<IColumn<T>> Columns { get; set; }
        void SetTypeIconProperty(IProperty<T, object> p);
    }

    public interface IHierarchyVisualization<T>
    {
        IForest<T> Forest { get; set; }
    }
}

namespace torneTec.Common.Foundation.GUIDataStructures.ControlSelector
{
    /// <summary>A control that shows and changes one setting (the library only passes them on).</summary>
    public interface IControlSelector
    {
    }
}
