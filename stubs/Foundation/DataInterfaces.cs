// Stand-in for the maker's data kernel: the interfaces of objects, accessors, transactions and
// the program state that the library, the kernel stand-in and the host stand-ins share.
using System.Collections;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;

namespace TorneTec.Hbc.Data
{
    /// <summary>An object of the model (or a node that only lives in a view, such as a group).</summary>
    public interface IObjectBase
    {
    }

    /// <summary>A relation of the model as a forest of objects.</summary>
    public interface IRelationAccessor : IForest<IObjectBase>
    {
    }

    /// <summary>A data value of the model's objects by name.</summary>
    public interface IDataAccessor<T> : IProperty<IObjectBase, T>
    {
        T GetValue(IObjectBase obj);
    }

    public interface IGenerator<T>
    {
    }

    public interface IAccessTransaction
    {
    }

    public interface IDataAspect
    {
        IRelationAccessor GetRelationAccessor(string name, params object[] args);
        IRelationAccessor GetRelationAccessor1(string name, IList args);
        IDataAccessor<T> GetDataAccessor<T>(string name, params object[] args);
        IDataAccessor<T> GetDataAccessor1<T>(string name, IList args);
        IGenerator<T> GetGenerator1<T>(string name, IList args);
    }

    public interface ITransactionAspect
    {
        IAccessTransaction StartReadTransaction();
        void EndReadTransaction(IAccessTransaction transaction);
        /// <summary>Starts a write transaction; its end raises the change events and is recorded in the undo history.</summary>
        IAccessTransaction StartWriteTransaction(bool recorded, bool raiseEvents);
        IAccessTransaction StartWriteTransaction(string name);
        void EndWriteTransaction(IAccessTransaction transaction);
    }

    public interface IMetaInfoAspect
    {
        string Name { get; set; }
        Access GetRelatedAccess(string name);
    }

    /// <summary>
    /// An access to a data model (a kernel access holds the data, a management access the
    /// transactions); the rest of this class lives with the kernel stand-in.
    /// </summary>
    public partial class Access : System.IDisposable
    {
        public IDataAspect DataAspect { get; protected set; }
        public ITransactionAspect TransactionAspect { get; protected set; }
        public IMetaInfoAspect MetaInfoAspect { get; protected set; }
        /// <summary>Set by the program; Create hands its arguments to it.</summary>
        public static Functor<object, Access> AccessCreationFunctor;
        public static Access Create(object args) { return AccessCreationFunctor(args); }
    }

    /// <summary>Which access is current, and which are loaded.</summary>
    public interface IProgramState : ITransaction
    {
        Access CurrentAccessInstance { get; set; }
        IProperty<Access, bool> CurrentAccessInstanceProperty { get; }
        void AddLoadedAccessInstance(Access access);
        void RemoveLoadedAccessInstance(Access access);
    }
}
