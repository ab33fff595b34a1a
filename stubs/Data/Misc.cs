// Stand-in for the maker's data kernel helpers: objects qualified by their access, grouping nodes,
// the drag and drop conversion set and the write transaction scope.
using System;
using System.Collections.Generic;
using System.Linq;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.FundamentalTypes;
using TorneTec.Hbc.Data.Helpers.DataAccessor;

namespace TorneTec.Hbc.Data.Helpers.Misc
{
    /// <summary>An object together with the access it belongs to.</summary>
    public class QualifiedInstance
    {
        public QualifiedInstance(Access access, IObjectBase objectBase)
        {
            Access = access;
            ObjectBase = objectBase;
        }

        public Access Access { get; private set; }
        public IObjectBase ObjectBase { get; private set; }

        public override bool Equals(object obj)
        {
            var q = obj as QualifiedInstance;
            return q != null && q.Access == Access && Equals(q.ObjectBase, ObjectBase);
        }

        public override int GetHashCode()
        {
            return (Access == null ? 0 : Access.GetHashCode()) * 31 + (ObjectBase == null ? 0 : ObjectBase.GetHashCode());
        }
    }

    public static class QualifiedInstanceHelper
    {
        /// <summary>A property of qualified instances through the data accessor the functor gives for their access.</summary>
        public static IProperty<QualifiedInstance, T> GetProperty<T>(Functor<Access, IDataAccessor<T>> accessorFunctor)
        {
            var p = new FunctorProperty<QualifiedInstance, T>();
            var accessors = new Dictionary<Access, IDataAccessor<T>>();
            Functor<Access, IDataAccessor<T>> accessor = a =>
            {
                IDataAccessor<T> d;
                if (!accessors.TryGetValue(a, out d))
                {
                    accessors[a] = d = accessorFunctor(a);
                    d.Changed += (s, e) => p.Raise(e.Changed.PreSet == null ? null : e.Changed.PreSet.Select(o => new QualifiedInstance(a, o)).ToList());
                }
                return d;
            };
            p.Get = q => accessor(q.Access).GetValue(q.ObjectBase);
            p.Set = (q, v) => accessor(q.Access).SetterFunction.Apply(new Pair<IObjectBase, T>(q.ObjectBase, v));
            p.CanSet = q => (bool)accessor(q.Access).SettableFunction.Apply(q.ObjectBase);
            return p;
        }
    }

    public interface IGroup
    {
        /// <summary>True for another group with the same parent, id and name.</summary>
        bool Equals1(IObjectBase other);
        int GetHashCode1();
    }

    /// <summary>A grouping node of a view (not a model object): a named group of children under a parent.</summary>
    public class Group<T> : IObjectBase, IGroup
    {
        private readonly IObjectBase parent;
        private readonly T id;

        public Group(IRelationAccessor relation, IObjectBase parent, IEnumerable<IObjectBase> children, string name, T id)
        {
            this.parent = parent;
            this.id = id;
            Children = children.ToList();
            Name = name;
        }

        public IEnumerable<IObjectBase> Children { get; private set; }
        public string Name { get; private set; }

        public bool Equals1(IObjectBase other)
        {
            var g = other as Group<T>;
            var pg = parent as IGroup;
            return g != null && (pg != null ? pg.Equals1(g.parent) : Equals(parent, g.parent)) && Equals(id, g.id) && Name == g.Name;
        }

        public int GetHashCode1()
        {
            var pg = parent as IGroup;
            int ph = pg != null ? pg.GetHashCode1() : parent == null ? 0 : parent.GetHashCode();
            return (ph * 31 + (id == null ? 0 : id.GetHashCode())) * 31 + (Name == null ? 0 : Name.GetHashCode());
        }
    }

    /// <summary>A set of objects together with their access (drag and drop data).</summary>
    public class QualifiedInstanceIObjectBaseConversionReadSet<T>
    {
        public QualifiedInstanceIObjectBaseConversionReadSet(Access access, IReadSet<IObjectBase> baseSet)
        {
            Access = access;
            BaseSet = baseSet;
        }

        public Access Access { get; private set; }
        public IReadSet<IObjectBase> BaseSet { get; private set; }
    }

    /// <summary>Begins a write transaction on creation and ends it on Dispose.</summary>
    public class WriteTransactionScope : IDisposable
    {
        private ITransaction transaction;

        public WriteTransactionScope(ITransaction transaction)
        {
            this.transaction = transaction;
            transaction.BeginTransaction(false);
        }

        public void Dispose()
        {
            if (transaction != null) transaction.EndTransaction();
            transaction = null;
        }
    }
}
