// Stand-in for the maker's program state: the current access, the loaded accesses and, per loaded
// access, a bounded history of its recorded write transactions.
using System.Collections.Generic;
using System.Linq;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using TorneTec.Hbc.Data.Helpers.DataAccessor;

namespace TorneTec.Hbc.Data
{
    /// <summary>A recorded write transaction (its unique name).</summary>
    public interface IUndoRedo
    {
        string Name { get; }
    }

    public interface IForwardBackward<T>
    {
        void Add(T t);
        /// <summary>The last added entry, default when empty.</summary>
        T Current { get; }
        int Count { get; }
        void Clear();
    }

    /// <summary>A history that keeps at most max entries (the oldest are dropped).</summary>
    public class ForwardBackwardExt<T> : IForwardBackward<T>
    {
        private readonly int max;
        private readonly List<T> items = new List<T>();

        public ForwardBackwardExt(int max) { this.max = max; }

        public void Add(T t)
        {
            items.Add(t);
            if (items.Count > max) items.RemoveAt(0);
        }

        public T Current { get { return items.Count == 0 ? default(T) : items[items.Count - 1]; } }
        public int Count { get { return items.Count; } }
        public void Clear() { items.Clear(); }
    }
}

namespace TorneTec.Hbc.Data.Helpers.ProgramState
{
    /// <summary>
    /// Setting CurrentAccessInstance inside a transaction raises CurrentAccessInstanceProperty.Changed
    /// when the outermost one ends, outside any at once.
    /// </summary>
    public class ProgramState : IProgramState
    {
        private readonly Functor<IForwardBackward<IUndoRedo>> historyFunctor;
        private readonly Dictionary<Access, IForwardBackward<IUndoRedo>> histories = new Dictionary<Access, IForwardBackward<IUndoRedo>>();
        private readonly Dictionary<Access, VoidFunctor<string>> recorders = new Dictionary<Access, VoidFunctor<string>>();
        private readonly FunctorProperty<Access, bool> currentProperty = new FunctorProperty<Access, bool>();
        private Access current, announced;
        private int depth;

        public ProgramState(Functor<IForwardBackward<IUndoRedo>> historyFunctor)
        {
            this.historyFunctor = historyFunctor;
            currentProperty.Get = a => a != null && a == current;
        }

        public Access CurrentAccessInstance
        {
            get { return current; }
            set
            {
                current = value;
                if (depth == 0) Announce();
            }
        }

        public IProperty<Access, bool> CurrentAccessInstanceProperty { get { return currentProperty; } }

        public void BeginTransaction(bool readOnly) { depth++; }

        public void EndTransaction()
        {
            if (depth > 0 && --depth == 0) Announce();
        }

        private void Announce()
        {
            if (announced == current) return;
            var keys = new[] { announced, current }.Where(a => a != null).ToList();
            announced = current;
            currentProperty.Raise(keys);
        }

        public void AddLoadedAccessInstance(Access access)
        {
            if (histories.ContainsKey(access)) return;
            IForwardBackward<IUndoRedo> history = historyFunctor();
            VoidFunctor<string> record = name => history.Add(new Step { Name = name });
            histories[access] = history;
            recorders[access] = record;
            access.Model.Recorded += record;
        }

        public void RemoveLoadedAccessInstance(Access access)
        {
            VoidFunctor<string> record;
            if (!recorders.TryGetValue(access, out record)) return;
            access.Model.Recorded -= record;
            recorders.Remove(access);
            histories.Remove(access);
        }

        /// <summary>The history of a loaded access, null if it is not loaded.</summary>
        public IForwardBackward<IUndoRedo> GetHistory(Access access)
        {
            IForwardBackward<IUndoRedo> history;
            return access != null && histories.TryGetValue(access, out history) ? history : null;
        }

        private sealed class Step : IUndoRedo
        {
            public string Name { get; set; }
        }
    }
}
