// Stand-in for the maker's GUI framework: the property column, the translated read set and the
// default control selector functor (which makes none).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Column;
using torneTec.Common.Foundation.BasicDataStructures.Property;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.GUIDataStructures.Column
{
    /// <summary>A column showing a property; reads run inside LocalTransaction, writes inside both transactions.</summary>
    public class PropertyColumn<T> : IColumn<T>
    {
        public readonly IProperty<T, object> Property;
        private string caption;
        public int Width { get; private set; }
        public ITransaction LocalTransaction { get; set; }
        public ITransaction ExplicitTransaction { get; set; }

        public PropertyColumn(IProperty<T, object> property) { Property = property; }

        public string Caption
        {
            get
            {
                var sp = Property as SimpleProperty<T, object>;
                return caption ?? (sp == null ? "" : Convert.ToString(sp.GetAdditionalInformation("Caption")));
            }
        }

        public void SetLocalCaption(string c) { caption = c; }
        public void SetLocalWidth(int w) { Width = w; }

        /// <summary>Kept for the callers: values always go through the column's transactions.</summary>
        public void SetStandardITypeTransactionFunctor()
        {
        }

        public object GetValue(T row) { return In(true, () => Property.GetterFunction.Apply(row)); }
        public bool CanSet(T row) { return In(true, () => (bool) Property.SettableFunction.Apply(row)); }
        public void SetValue(T row, object value) { In(false, () => Property.SetterFunction.Apply(new Pair<T, object>(row, value))); }

        private R In<R>(bool readOnly, Functor<R> f)
        {
            var ts = (readOnly ? new[] { LocalTransaction } : new[] { ExplicitTransaction, LocalTransaction }).Where(t => t != null).ToList();
            ts.ForEach(t => t.BeginTransaction(readOnly));
            try
            {
                return f();
            }
            finally
            {
                Enumerable.Reverse(ts).ToList().ForEach(t => t.EndTransaction());
            }
        }
    }
}

namespace torneTec.Common.Foundation.BasicDataStructures.Collections
{
    /// <summary>A read set showing another through a translation (forth) and its partial inverse (back).</summary>
    public class TranslatedSet<A, B> : IReadSet<A>
    {
        private readonly TryFunctor<A, B> back;
        private readonly Functor<B, A> forth;
        private readonly IReadSet<B> baseSet;
        private readonly IEqualityComparer<B> comparer;

        public TranslatedSet(TryFunctor<A, B> back, Functor<B, A> forth, IReadSet<B> baseSet, IEqualityComparer<B> comparer)
        {
            this.back = back;
            this.forth = forth;
            this.baseSet = baseSet;
            this.comparer = comparer;
        }

        public int Count { get { return baseSet.Count; } }
        public IEnumerator<A> GetEnumerator() { return baseSet.Select(b => forth(b)).GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        public event VoidFunctor<object, EventArgs> Changed { add { baseSet.Changed += value; } remove { baseSet.Changed -= value; } }

        public bool IsIn(A a)
        {
            B b;
            return back(out b, a) && (comparer == null ? baseSet.IsIn(b) : baseSet.Any(x => comparer.Equals(x, b)));
        }
    }
}

namespace torneTec.Common.Foundation.GUIDataStructures.ControlSelector
{
    public static class ControlSelectorHelper
    {
        /// <summary>Makes no selectors: the library names no settings to show them for (see ExtendedTreeView.Create).</summary>
        public static Functor<IProperty<string, object>, string, IControlSelector> GetDefaultControlSelectorFunctor(
            VoidFunctor<IProperty<string, object>, string, object> changed = null)
        {
            return (prop, name) => null;
        }
    }
}
