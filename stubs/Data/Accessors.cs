// Stand-in for the maker's data kernel helpers: data accessors (functor based, no-op, read-only,
// transactioned), the no-op relation accessor and the transaction helpers.
using System;
using System.Collections.Generic;
using System.Linq;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.FundamentalTypes;
using TorneTec.Hbc.Data.Helpers.DataAccessor;
using TorneTec.Hbc.Data.Kernel;

namespace TorneTec.Hbc.Data.Helpers.DataAccessor
{
    /// <summary>Applies a functor to one value or to many, inside one scope (a transaction) if given.</summary>
    internal sealed class ScopedFunction<A, R> : IFunction<A, R>
    {
        private readonly Functor<A, R> f;
        private readonly Functor<IDisposable> scope;

        internal ScopedFunction(Functor<A, R> f, Functor<IDisposable> scope)
        {
            this.f = f;
            this.scope = scope;
        }

        public R Apply(A a)
        {
            using (scope == null ? null : scope()) return f(a);
        }

        public IEnumerable<R> Apply(IEnumerable<A> a)
        {
            using (scope == null ? null : scope()) return a.Select(x => f(x)).ToList();
        }
    }

    /// <summary>A property from functors; without Set it is not settable; its events come from Source if set.</summary>
    public class FunctorProperty<K, V> : IProperty<K, V>
    {
        internal Functor<K, V> Get;
        internal Functor<K, V, bool> Set;
        internal Functor<K, bool> CanSet;
        internal Functor<IDisposable> ReadScope, WriteScope;
        internal IProperty<K, V> Source;
        private VoidFunctor<object, PropertyChangedEventArgs<K, V>> changed;

        protected internal FunctorProperty() { }

        public IFunction<K, V> GetterFunction { get { return new ScopedFunction<K, V>(Get, ReadScope); } }

        public IFunction<Pair<K, V>, bool> SetterFunction
        {
            get { return new ScopedFunction<Pair<K, V>, bool>(p => Settable(p.First) && Set(p.First, p.Second), WriteScope); }
        }

        public IFunction<K, Bool3> SettableFunction { get { return new ScopedFunction<K, Bool3>(k => Settable(k), ReadScope); } }

        public event VoidFunctor<object, PropertyChangedEventArgs<K, V>> Changed
        {
            add { if (Source != null) Source.Changed += value; else changed += value; }
            remove { if (Source != null) Source.Changed -= value; else changed -= value; }
        }

        private bool Settable(K k)
        {
            return Set != null && (CanSet == null || CanSet(k));
        }

        internal void Raise(IEnumerable<K> keys)
        {
            var c = changed;
            if (c != null) c(this, new PropertyChangedEventArgs<K, V>(keys));
        }
    }

    public class FunctorDataAccessor<T> : FunctorProperty<IObjectBase, T>, IDataAccessor<T>
    {
        protected internal FunctorDataAccessor() { }
        public T GetValue(IObjectBase obj) { return GetterFunction.Apply(obj); }
    }

    /// <summary>Reads default values, never settable, never changes.</summary>
    public class NoOpDataAccessor<T> : FunctorDataAccessor<T>
    {
        public NoOpDataAccessor() { Get = o => default(T); }
    }

    /// <summary>Reads and raises events through the given accessor, but is not settable.</summary>
    public class ReadOnlyDecoratorDataAccessor<T> : FunctorDataAccessor<T>
    {
        public ReadOnlyDecoratorDataAccessor(IDataAccessor<T> inner)
        {
            Get = inner.GetValue;
            Source = inner;
        }
    }

    public static class DataAccessorHelper
    {
        /// <summary>Reads inside a read transaction and writes inside a write transaction with the given name.</summary>
        public static IDataAccessor<T> CreateTransactioned<T>(IDataAccessor<T> inner, Functor<Access> access, Functor<string> name)
        {
            return TorneTec.Hbc.Data.Helpers.Helpers.TransactionHelper.Wrap(new FunctorDataAccessor<T>(), inner, access, name);
        }
    }
}

namespace TorneTec.Hbc.Data.Helpers.RelationAccessor
{
    /// <summary>An empty forest that never changes.</summary>
    public class NoOpRelationAccessor : IRelationAccessor
    {
        public IEnumerable<IObjectBase> TopNodes { get { return new IObjectBase[0]; } }
        public IEnumerable<IObjectBase> Children(IObjectBase node) { return new IObjectBase[0]; }
        public event VoidFunctor<object, EventArgs> Changed;
    }
}

namespace TorneTec.Hbc.Data.Helpers.Helpers
{
    /// <summary>A read (null name) or write transaction on an access from creation to Dispose; none for a null access.</summary>
    internal sealed class TransactionScope : IDisposable
    {
        private ITransactionAspect aspect;
        private readonly IAccessTransaction transaction;
        private readonly bool write;

        internal TransactionScope(Access access, string writeName)
        {
            if (access == null) return;
            aspect = access.TransactionAspect;
            write = writeName != null;
            transaction = write ? aspect.StartWriteTransaction(writeName) : aspect.StartReadTransaction();
        }

        public void Dispose()
        {
            if (aspect == null) return;
            if (write) aspect.EndWriteTransaction(transaction);
            else aspect.EndReadTransaction(transaction);
            aspect = null;
        }
    }

    public static class TransactionHelper
    {
        public static IDisposable CreateReadTransaction(Access access)
        {
            return new TransactionScope(access, null);
        }

        /// <summary>Reads inside a read transaction and writes inside a write transaction with the given name.</summary>
        public static IProperty<K, V> CreateTransactionedProperty<K, V>(IProperty<K, V> inner, Functor<Access> access, Functor<string> name)
        {
            return Wrap(new FunctorProperty<K, V>(), inner, access, name);
        }

        public static IRelationAccessor CreateTransactionedRelationAccessor(IRelationAccessor inner, Functor<Access> access, Functor<string> name)
        {
            return new Forest(
                () => { using (CreateReadTransaction(access())) return inner.TopNodes.ToList(); },
                n => { using (CreateReadTransaction(access())) return inner.Children(n).ToList(); },
                inner);
        }

        internal static P Wrap<K, V, P>(P p, IProperty<K, V> inner, Functor<Access> access, Functor<string> name) where P : FunctorProperty<K, V>
        {
            var get = inner.GetterFunction;
            var set = inner.SetterFunction;
            var settable = inner.SettableFunction;
            p.Get = get.Apply;
            p.Set = (k, v) => set.Apply(new Pair<K, V>(k, v));
            p.CanSet = k => (bool)settable.Apply(k);
            p.ReadScope = () => CreateReadTransaction(access());
            p.WriteScope = () => new TransactionScope(access(), (name == null ? null : name()) ?? "Write");
            p.Source = inner;
            return p;
        }
    }

    /// <summary>Transactions on an access: a write transaction ("Edit") or, for readOnly, a read transaction.</summary>
    public class TransactionOnAccess : ITransaction
    {
        private readonly Access access;
        private readonly Stack<IDisposable> open = new Stack<IDisposable>();

        public TransactionOnAccess(Access access)
        {
            this.access = access;
        }

        public void BeginTransaction(bool readOnly)
        {
            open.Push(new TransactionScope(access, readOnly ? null : "Edit"));
        }

        public void EndTransaction()
        {
            if (open.Count > 0) open.Pop().Dispose();
        }
    }
}
