// Stand-in for the maker's framework: the basic data structure interfaces (functors, functions,
// properties, forests, sets, transactions) that the library and every other stand-in share.
using System;
using System.Collections.Generic;
using System.Linq;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
    using torneTec.Common.Foundation.FundamentalTypes;

    public delegate R Functor<R>();
    public delegate R Functor<A, R>(A a);
    public delegate R Functor<A, B, R>(A a, B b);
    public delegate R Functor<A, B, C, R>(A a, B b, C c);
    public delegate R Functor<A, B, C, D, R>(A a, B b, C c, D d);
    public delegate void VoidFunctor();
    public delegate void VoidFunctor<A>(A a);
    public delegate void VoidFunctor<A, B>(A a, B b);
    public delegate void VoidFunctor<A, B, C>(A a, B b, C c);
    /// <summary>Maps back: true and the source value when the value belongs to the source.</summary>
    public delegate bool TryFunctor<A, B>(out B b, A a);

    /// <summary>A function, applied to one value or to each of many.</summary>
    public interface IFunction<A, R>
    {
        R Apply(A a);
        IEnumerable<R> Apply(IEnumerable<A> a);
    }

    /// <summary>A function from a functor; the enumerable form applies it to each value at once.</summary>
    public class Function<A, R> : IFunction<A, R>
    {
        private readonly Functor<A, R> functor;
        public Function(Functor<A, R> functor) { this.functor = functor; }
        public R Apply(A a) { return functor(a); }
        public IEnumerable<R> Apply(IEnumerable<A> a) { return a.Select(x => functor(x)).ToList(); }
    }

    /// <summary>The keys whose values changed; null means every key.</summary>
    public class ChangedKeys<K>
    {
        public IEnumerable<K> PreSet;
        public ChangedKeys(IEnumerable<K> preSet) { PreSet = preSet; }
    }

    public class PropertyChangedEventArgs<K, V> : EventArgs
    {
        public ChangedKeys<K> Changed;
        public PropertyChangedEventArgs(IEnumerable<K> changedKeys) { Changed = new ChangedKeys<K>(changedKeys); }
    }

    /// <summary>Values per key: read, write (pairs of key and value) and whether a key is writable.</summary>
    public interface IProperty<K, V>
    {
        IFunction<K, V> GetterFunction { get; }
        IFunction<Pair<K, V>, bool> SetterFunction { get; }
        IFunction<K, Bool3> SettableFunction { get; }
        event VoidFunctor<object, PropertyChangedEventArgs<K, V>> Changed;
    }

    /// <summary>Top nodes and children; Changed is raised when the structure may have changed.</summary>
    public interface IForest<T>
    {
        IEnumerable<T> TopNodes { get; }
        IEnumerable<T> Children(T node);
        event VoidFunctor<object, EventArgs> Changed;
    }

    public interface IReadSet<T> : IEnumerable<T>
    {
        int Count { get; }
        bool IsIn(T t);
        event VoidFunctor<object, EventArgs> Changed;
    }

    public interface IChangeSet<T> : IReadSet<T>
    {
        void Add(T t);
        void Remove(T t);
        void Clear();
    }

    /// <summary>Groups changes; events are raised once at the end of the outermost transaction.</summary>
    public interface ITransaction
    {
        void BeginTransaction(bool readOnly);
        void EndTransaction();
    }

    /// <summary>A node of a property tree: a value of some object.</summary>
    public interface IGenericObject
    {
    }
}

namespace torneTec.Common.Foundation.FundamentalTypes
{
    public struct Pair<A, B>
    {
        public A First;
        public B Second;
        public Pair(A first, B second) { First = first; Second = second; }
    }

    /// <summary>The truth type of settable functions, converted to and from bool.</summary>
    public struct Bool3
    {
        private readonly int value;
        public Bool3(bool b) { value = b ? 1 : 0; }
        public static explicit operator bool(Bool3 b) { return b.value == 1; }
        public static implicit operator Bool3(bool b) { return new Bool3(b); }
    }
}
