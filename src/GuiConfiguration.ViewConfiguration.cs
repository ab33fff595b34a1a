/*
 * Connects the GUI configuration to data access. It finds the Access for a request, first from an
 * Args function, then from the interpreter scope or the sender control. With that Access it hands
 * out relation accessors, data accessors, generators, columns and selection sets. A null Access
 * yields no-op accessors or a shared empty set rather than an error. CreateGUIConfigurationManager
 * builds a SimpleGUIConfigurationManager and a SimpleInterpreter, registers the library commands
 * and this class's own commands, and only then interprets the configuration files. The nested
 * classes wrap drag-and-drop sets with their Access, build an Enable/Disable menu item, and
 * compare group keys for grouping views.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.SimpleInterpreter;
using torneTec.Common.Foundation.GUIDataStructures.GUIConfigurationManager;
using torneTec.Common.Foundation.GUIDataStructures.GUISimpleInterpreter;
using torneTec.Common.Foundation.GUIDataStructures.Menus;
using torneTec.Common.Foundation.GUIDataStructures.ViewController;
using torneTec.Common.Foundation.GUIInterfaces;
using TorneTec.Hbc.Data;
using TorneTec.Hbc.Data.Helpers;
using TorneTec.Hbc.Data.Helpers.DataAccessor;
using TorneTec.Hbc.Data.Helpers.Helpers;
using TorneTec.Hbc.Data.Helpers.Misc;
using TorneTec.Hbc.Data.Kernel;
using TorneTec.Hbc.Data.Kernel.Serialization;

using System.Collections;
using torneTec.Common.Foundation.GUIDataStructures.Column;
using torneTec.Common.Foundation.BasicDataStructures.Property;
using System.Windows.Forms.VisualStyles;
using System.Xml;

using Sd = System.Drawing;
using Dsi = torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.GUIDataStructures.Misc;
using torneTec.Common.Foundation.BasicDataStructures.Transaction;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.Common.Foundation.BasicDataStructures.Column;
using torneTec.Common.TreeView;
using TorneTec.Hbc.Data.Helpers.SimpleInterpreter;
using torneTec.Common.Foundation.BasicDataStructures.Forest;
using TorneTec.Hbc.Data.Helpers.RelationAccessor;
using TorneTec.Hbc.Data.GUIHelpers.SimpleInterpreter;
using torneTec.Common.Foundation.GUIDataStructures.CopyPasteHelper;
using torneTec.Common.ExtendedTreeView;
using torneTec.Common.PropertyTreeView;





namespace torneTec.EIF.GUI.Library
{
    public partial class GuiConfiguration
    {

        /// <summary>
        /// Read-only view of the windowManager field; this part of the class offers no setter, so
        /// callers cannot replace it through this property.
        /// </summary>
        public torneTec.Common.Foundation.GUIInterfaces.IWindowManager WindowManager
        {
            get
            {
                return windowManager;
            }
        }

        /// <summary>
        /// Read-only view of the programState field, exposed in the same way as WindowManager.
        /// </summary>
        public TorneTec.Hbc.Data.IProgramState ProgramState
        {
            get
            {
                return programState;
            }
        }

        /// <summary>
        /// A null access maps to one shared empty set; every other access gets its own set, created
        /// on first use.
        /// </summary>
        public Dsi.IReadSet<IObjectBase> GetDefaultReadSet(Access access)
        {
            if (access == null)
            {
                return nullSelectionSet;
            }
            return selectionSets[access];
        }

        /// <summary>
        /// Uses the same null check and the same selectionSets lookup as GetDefaultReadSet, so for
        /// a given access the read view and the change view come from one entry. A null access gets
        /// the shared nullSelectionSet here too.
        /// </summary>
        public Dsi.IChangeSet<IObjectBase> GetDefaultChangeSet(Access access)
        {
            if (access == null)
            {
                return nullSelectionSet;
            }
            return selectionSets[access];
        }

        /// <summary>
        /// Access instance as defined by global Program State
        /// </summary>
        public Access DefaultAccessInstance { get { return defaultAccessInstanceFunctor(); } }


        #region AccessFunctors

        /// <summary>
        /// Extracts the Access from the standard GUIConfiguration arguments.
        /// </summary>
        public Access GetAccess(Dsi.IFunction<string, object> args)
        {
            // Null args give a null Access rather than an exception, so the other overloads can
            // test for null and fall back to the scope or the sender control.
            if (args == null)
            {
                return null;
            }
            // The value stored under "Access" is cast directly: a null value gives null, but a
            // value of any other type makes the cast throw InvalidCastException.
            return (Access)args.Apply("Access");

        }


        /// <summary>
        /// Extracts the Access from the standard GUIConfiguration arguments taken from the current scope. If this is not
        /// present, try to extract the access from the sender of an event as registered in the current scope.
        /// </summary>
        public Access GetAccess(SimpleInterpreter sI)
        {
            // Looks in the "Args" variable first; if there is none, the Access attached to the
            // event sender control is used.
            Scope sc = sI.CurrentScope;
            // The Args variable is cast to the argument function type on the next line, so Args of
            // some other type throws there; a missing or null Args passes through as null and
            // leads to the sender fallback.
            object args = sI.VariableContents("Args");
            Access access = GetAccess((Dsi.IFunction<string, object>)args);
            if (access == null)
            {
                // The sender is read from the current scope, not through VariableContents, and is
                // cast to Control; a non-Control sender throws InvalidCastException.
                object sender = sc.Contents("sender");
                access = GetAccess((Control)sender);
            }
            return access;
        }

        /// <summary>
        /// Extracts the Access from the standard GUIConfiguration arguments taken from the given argument list. If this is not
        /// present, try to extract the access from the current scope.
        /// </summary>
        public Access GetAccess(Dsi.IFunction<string, object> args, SimpleInterpreter sI)
        {
            // Explicit args are tried first and the scope only when they give no Access. For
            // example, args without an Access entry lead to the scope's Args and then to the
            // scope's sender control.
            Access access = GetAccess(args);
            if (access == null)
            {
                access = GetAccess(sI);
            }
            return access;
        }

        /// <summary>
        /// Extracts the Access instance from the given control.
        /// </summary>
        public Access GetAccess(Control ctrl)
        {
            // The control's additional data is cast to Access without a type check, so an entry of
            // another type throws; whatever GetAdditionalData returns for a missing entry is
            // passed on unchanged.
            return (Access)AdditionalControlData.GetAdditionalData(ctrl, "Access", true);
        }

        #endregion


        #region RelationAccessors

        /// <summary>
        /// Gets the <see cref="IRelationAccessor"/> with the specified name and args from the given <see cref="Access"/>.
        /// </summary>
        public IRelationAccessor GetRelationAccessor(Access access, string name, params object[] args)
        {
            // A params array implements IList, so this overload only forwards to
            // GetRelationAccessor1 without copying the arguments.
            return GetRelationAccessor1(access, name, args);
        }


        /// <summary>
        /// Gets the <see cref="IRelationAccessor"/> with the specified name and args from the Access retrieved from the 
        /// given args vArgs.
        /// </summary>
        public IRelationAccessor GetRelationAccessor(Dsi.IFunction<string, object> vArgs, string name, params object[] args)
        {
            // Null vArgs or vArgs without an Access entry give a null access, which
            // GetRelationAccessor1 turns into a NoOpRelationAccessor.
            Access access = GetAccess(vArgs);
            return GetRelationAccessor1(access, name, args);
        }


        /// <summary>
        /// Gets the default <see cref="IRelationAccessor"/> with the specified name and args of current Access instance.
        /// </summary>
        public IRelationAccessor GetRelationAccessor(SimpleInterpreter sI, string name, params object[] args)
        {
            // The Access comes from the interpreter's Args or, failing that, from the sender
            // control; when neither has one, the result is a no-op accessor.
            Access access = GetAccess(sI);
            return GetRelationAccessor1(access, name, args);
        }

        /// <summary>
        /// A null access yields a no-op accessor instead of throwing, so views built without an
        /// application stay empty.
        /// </summary>
        public IRelationAccessor GetRelationAccessor1(Access access, string name, IList args)
        {
            if (access == null)
            {
                return new NoOpRelationAccessor();
            }
            // The lookup of the named accessor and the meaning of args are left entirely to the
            // Access's DataAspect.
            return access.DataAspect.GetRelationAccessor1(name, args);
            
        }

        #endregion



        #region DataAccessors

        /// <summary>
        /// Forwards the params array as the IList argument of GetDataAccessor1.
        /// </summary>
        public IDataAccessor<T> GetDataAccessor<T>(Access access, string name, params object[] args)
        {
            return GetDataAccessor1<T>(access, name, args);
        }

        /// <summary>
        /// Mirrors GetRelationAccessor1: a null access yields a NoOpDataAccessor of the requested
        /// type instead of an exception, and any other access delegates to its DataAspect.
        /// </summary>
        public IDataAccessor<T> GetDataAccessor1<T>(Access access, string name, IList args)
        {
            if (access == null)
            {
                return new NoOpDataAccessor<T>();
            }
            return access.DataAspect.GetDataAccessor1<T>(name, args);
        }

        /// <summary>
        /// Resolves the Access from the interpreter scope first, so the same accessor name can give
        /// different accessors in different scopes.
        /// </summary>
        public IDataAccessor<T> GetDataAccessor1<T>(SimpleInterpreter sI, string name, IList args)
        {
            Access access = GetAccess(sI);
            return GetDataAccessor1<T>(access, name, args);
        }

        /// <summary>
        /// Takes the Access from vArgs only; unlike the SimpleInterpreter overloads, there is no
        /// fallback to a sender control.
        /// </summary>
        public IDataAccessor<T> GetDataAccessor<T>(Dsi.IFunction<string, object> vArgs, string name, params object[] args)
        {
            Access access = GetAccess(vArgs);
            return GetDataAccessor1<T>(access, name, args);
        }

        /// <summary>
        /// Gets the default <see cref="IDataAccessor{T}"/> with the specified name and args of current Access instance.
        /// </summary>
        public IDataAccessor<T> GetDataAccessor<T>(SimpleInterpreter sI, string name, params object[] args)
        {
            Access access = GetAccess(sI);
            return GetDataAccessor1<T>(access, name, args);
        }

        #endregion

        #region Generator


        /// <summary>
        /// Forwards the params array as the IList argument of GetGenerator1.
        /// </summary>
        public IGenerator<T> GetGenerator<T>(Access access, string name, params object[] args)
        {
            return GetGenerator1<T>(access, name, args);
        }

        public IGenerator<T> GetGenerator1<T>(Access access, string name, IList args)
        {
            // Unlike the relation and data accessors, a null access is not handled here and
            // throws.
            return access.DataAspect.GetGenerator1<T>(name, args);
        }



        #endregion


        //--------------------- Column and Forest Functionality

        /// <summary>
        /// Create a column that get its arguments Args from the GUIConfiguration
        /// </summary>
        public IColumn<IObjectBase> CreateColumn(IFunction<string, object> args, IProperty<IObjectBase, object> prop, string caption, int width)
        {
            // The column works on a new SimpleProperty built from prop, and AllowSort is set on
            // that new property only, not on the prop passed in.
            SimpleProperty<IObjectBase, object> newProp = SimpleProperty<IObjectBase, object>.CreateWithDictionary(prop);
            newProp.SetFunctionsFromProperty(prop);
            newProp.SetAdditionalInformation("AllowSort", false);
            PropertyColumn<IObjectBase> column = new PropertyColumn<IObjectBase>(newProp);

            Access access = GetAccess(args);
            // Without an Access, the column gets no local or explicit transaction and no standard
            // transaction functor; it is still returned and usable.
            if (access != null)
            {
                column.LocalTransaction = new TransactionOnAccess(access);
                column.ExplicitTransaction = new SimpleTransaction();
                column.SetStandardITypeTransactionFunctor();
            }

            // A null caption leaves the column's default caption in place.
            if (caption != null)
            {
                column.SetLocalCaption(caption);
            }

            // -2 means "keep the default width"; AddColumns and the column-for-property functor
            // pass it. Any other value, including 0 or -1, is applied: width 120 calls
            // SetLocalWidth(120), while -2 leaves the width unchanged.
            if (width != -2)
            {
                column.SetLocalWidth(width);
            }

            return column;
        }


        /// <summary>
        /// Add a forest to the GUIConfigurationManager to be retrieved if Hierachy.[name] is asked.
        /// </summary>
        public void AddForest(SimpleGUIConfigurationManager sCM, string name)
        {
            // Registers under the key ("Hierarchy", name). The functor runs on each request and
            // resolves the relation accessor named name from the Access in that request's args, so
            // different args can give different forests.
            sCM.AddForestFunctor<IObjectBase>(NTuple<string>.Create(new string[] { "Hierarchy", name }).ValueList,
                                              (args => GetRelationAccessor(args, name)));
        }


        public void AddColumns(SimpleGUIConfigurationManager sCM, string name, params string[] colNames)
        {
            // The column list is built again on every request, so each view gets fresh columns
            // tied to its own Access. For example, AddColumns(sCM, "Main", "A", "B") registers
            // ("Columns", "Main"), and each request yields two columns backed by the data
            // accessors "A" and "B".
            Functor<IFunction<string, object>, IForest<IColumn<IObjectBase>>> colFunctor = (args => {
                               List<IColumn<IObjectBase>> l = new List<IColumn<IObjectBase>>();
                               foreach (string col in colNames)
                               {
                                   // The data accessor doubles as the column's property; a null
                                   // caption and width -2 keep the column defaults.
                                   l.Add(CreateColumn(args, GetDataAccessor<object>(args, col), null, -2));
                               }

                               StoreTopNodesEnumerableForestBase <IColumn<IObjectBase>> f = new StoreTopNodesEnumerableForestBase<IColumn<IObjectBase>>(l);

                               return f;
                           }
            );
            // The key is ("Columns", name), parallel to the ("Hierarchy", name) key used by
            // AddForest.
            sCM.AddColumnsFunctor<IObjectBase>(NTuple<string>.Create(new string[] { "Columns", name }).ValueList, colFunctor);
        }

        /// <summary>
        /// Create a GUIConfigurationManager that is initialized by the default ColumnForPropertyFunctor, by the standard
        /// SimpleInterpreter Commands plus the commands specific to EIF, and by the configuration files listed in the
        /// given List of file names
        /// </summary>
        public IGUIConfigurationManager CreateGUIConfigurationManager(List<string> configFiles, out object simpleInterpr)
        {
            // The manager and the interpreter are built together, and the interpreter is returned
            // through the out parameter so callers can interpret more input against the same
            // command set.
            SimpleGUIConfigurationManager sCM = new SimpleGUIConfigurationManager();

            // Any property that has no column of its own becomes a column with default caption and
            // width, using the Access from the request's args.
            sCM.AddColumnForPropertyFunctor<IObjectBase>(
                               (args, v) => CreateColumn(args, (IProperty<IObjectBase, object>)v, null, -2)
            );

            SimpleInterpreter sI = new SimpleInterpreter();

            // The name functors keep typed variants apart: for a command base name N, the
            // IObjectBase set keeps N, while the QualifiedInstance set registers NQualified and
            // the object set registers NObject.
            sCM.RegisterStandardInterpreterCommands(sI);
            sCM.RegisterTypedStandardInterpreterCommands<IObjectBase>(sI, name => name);
            sCM.RegisterTypedStandardInterpreterCommands<QualifiedInstance>(sI, name => name + "Qualified");
            sCM.RegisterTypedStandardInterpreterCommands<object>(sI, name => name + "Object");
            sCM.RegisterTypedStandardInterpreterCommands<IObjectBase, object>(sI, name => name);
            sCM.RegisterTypedStandardInterpreterCommands<IObjectBase, Bool3>(sI, name => name + "IObjectBaseBool3");
            // The IObjectBaseIAppearanceFunctor suffix matches the IProperty<Pair<int,
            // IObjectBase>, VoidFunctor<IAppearance>> that the GetIAppearanceFunctorProperty
            // command returns.
            sCM.RegisterTypedStandardInterpreterCommands<Pair<int,IObjectBase>, VoidFunctor<IAppearance>>(sI, name => name + "IObjectBaseIAppearanceFunctor");

            // All commands, including the registered initializers, must exist before any
            // configuration file is interpreted, which is why this runs before the file loop.
            AddSimpleInterpreterCommands(sI);

            // A null or empty list interprets nothing, and null or empty names inside the list are
            // skipped rather than passed to the interpreter.
            if (configFiles != null && configFiles.Count != 0)
            {
                foreach (string fileName in configFiles)
                {
                    if (!string.IsNullOrEmpty(fileName))
                    {
                        // Files are interpreted one after another in list order, all on the same
                        // interpreter.
                        sI.Interpret(fileName);
                    }
                }
            }
            // The interpreter is handed out as object, so callers cast it back to
            // SimpleInterpreter to use it.
            simpleInterpr = sI;
            return sCM;
        }

        /// <summary>
        /// Registers the library command sets for the types this GUI uses. Variants whose names
        /// would clash get suffixes such as Object, ToBool or Bool, so that one interpreter can
        /// hold several typed copies of the same command.
        /// </summary>
        private void AddSimpleInterpreterCommands(SimpleInterpreter sI)
        {
            torneTec.Common.Foundation.GUIDataStructures.GUISimpleInterpreter.AddCommands.AddBasicCommands(sI);
            torneTec.Common.Foundation.GUIDataStructures.GUISimpleInterpreter.AddCommands.AddBasicCommands<IObjectBase>(sI, name => name);
            ForestCommands.AddCommands<IObjectBase>(sI, name => name);
            ForestCommands.AddCommands<IObjectBase, object>(sI, name => name);
            FunctorCommands.AddCommands(sI, name => name);
            FunctorCommands.AddCommands<IObjectBase>(sI, name => name);
            PropertyCommands.AddCommands(sI, name => name);
            PropertyCommands.AddCommands<IObjectBase>(sI, name => name);
            // The Object suffix keeps the object-typed property commands from overwriting the
            // IObjectBase ones registered just above under the same base names.
            PropertyCommands.AddCommands<Object>(sI, name => name + "Object");
            PropertyCommands.AddCommands<IObjectBase, object>(sI, name => name);
            PropertyCommands.AddCommands<IObjectBase, object, object>(sI, name => name);
            PropertyCommands.AddCommands<object, object, object>(sI, name => name + "Object");
            SignalChainCommands.AddCommands<IObjectBase>(sI, name => name);
            PropertyCommands.AddCommands<object>(sI, name => name + "Object");
            // The ToBool suffix separates the bool-valued property commands from the object-valued
            // variant registered with the same type arguments.
            PropertyCommands.AddCommands<IObjectBase, object, bool>(sI, name => name + "ToBool");


            // The set and graph commands are registered with the "GUIConfiguration" argument, the
            // same value GUICommands receives as its dynEnv.
            torneTec.Common.Foundation.BasicDataStructures.SimpleInterpreter.SetCommands<IObjectBase>.AddCommands("GUIConfiguration", sI, name => name);

            torneTec.Common.Foundation.GraphAlgorithms.SimpleInterpreter.BasicCommands<IObjectBase>.AddCommands("GUIConfiguration", sI, name => name);

            torneTec.Common.Foundation.GUIDataStructures.ViewController.DragDropFunctors.AddCommands(sI);
            torneTec.Common.Foundation.GUIDataStructures.ViewController.DragDropFunctors.AddCommands<IObjectBase>(sI, name => name);

            // Registers the IObjectBase-specific command set of the data layer on the same
            // interpreter.
            var exb = new SimpleInterpreterCommands<TorneTec.Hbc.Data.IObjectBase>(sI);
            exb.AddCommands();

            // Commands find their Access through an Access entry in the current scope's Args; they
            // get null when none is present.
            Commands.DefaultAccessFunctor = ((sI1, node) => {
                // Unlike GetAccess(SimpleInterpreter), this looks only at Args and never at the
                // sender control.
                object vArgs = sI1.CurrentScope.Contents("Args");
                Dsi.IFunction<string, object> args = vArgs as Dsi.IFunction<string, object>;
                if (args == null)
                {
                    return null;
                }
                // Uses as instead of a cast, so an Access entry of another type gives null here,
                // whereas GetAccess(args) would throw.
                return args.Apply("Access") as Access;

            });


            // Registered after DefaultAccessFunctor has been assigned, so these commands can use
            // it as soon as they run. The Bool prefix separates the bool variants from the object
            // ones.
            Commands.AddCommands(sI); 
            Commands.AddCommands<object>(sI, name => name);
            Commands.AddCommands<bool>(sI, name => "Bool" + name);
            Commands.AddCommands<object, object>(sI, name=>name);


            // These names are registered after the library sets, so if a library set uses the same
            // name, these definitions replace it.
            sI.AddInterpreterFunctor("SelectionSet", InterpretSelectionSet(sI));
            


            sI.AddInterpreterFunctor("RelationAccessor", InterpretRelationAccessor(sI));

            // The same command builder serves two names, typed as object for DataAccessor and as
            // bool for BoolDataAccessor.
            sI.AddInterpreterFunctor("DataAccessor", InterpretDataAccessor<object>(sI));
            sI.AddInterpreterFunctor("BoolDataAccessor", InterpretDataAccessor<bool>(sI));


            sI.AddInterpreterFunctor("GetIAppearanceFunctorProperty", InterpretGetIAppearanceFunctorProperty<IObjectBase>(sI));

            // Initializers run last, so they can replace commands registered above.
            foreach (var simpleInterpreterInitializer in simpleInterpreterInitializers)
            {
                simpleInterpreterInitializer(sI);
            }
        }

        /// <summary>
        /// Builds the SelectionSet command. The attribute and role declarations describe the
        /// command; the functor reads the actual values.
        /// </summary>
        private DocumentedCommand InterpretSelectionSet(SimpleInterpreter sI)
        {
            DocumentedCommand selectionSetCmd = new DocumentedCommand("Get relevant selection set");
            selectionSetCmd.AddAttribute<string>("SetType", "Can be either 'ChangeSet' or 'ReadSet' (which is the default)",null);
            selectionSetCmd.AddRole<Access>("Access", "Access instance to get the set for (by default the current access instance)",null);
            selectionSetCmd.AddIndex("Selection");

            selectionSetCmd.CommandFunctor = node =>
            {
                Access access = null;
                // Every child is interpreted, in document order, but only a child with the Access
                // role is used; if several are given, the last one wins.
                foreach (XmlNode childNode in node.ChildNodes)
                {
                    object val = sI.Interpret(childNode);
                    string role = sI.GetRoleAttribute(childNode);
                    switch (role)
                    {
                        case "Access":
                            access = val as Access;
                            break;
                    }
                }

                // Without an explicit Access child, the default access is used, and if that is
                // null too, the shared nullSelectionSet comes back.
                if (access == null)
                {
                    access = DefaultAccessInstance;
                }

                // Any value other than "ChangeSet" returns the read set.
                string setType = sI.GetStringAttribute(node, "SetType", "ReadSet");
                // The comparison is exact and case-sensitive, so "changeset" or a missing
                // attribute returns the read set.
                if (setType == "ChangeSet")
                {
                    return GetDefaultChangeSet(access);
                }
                else
                {
                    return GetDefaultReadSet(access);
                }



            };

            return selectionSetCmd;
        }


        /// <summary>
        /// Builds the RelationAccessor command. The As attribute chooses whether the accessor is
        /// returned now or wrapped in a functor that looks it up on each later call with the Args
        /// given at that time.
        /// </summary>
        private DocumentedCommand InterpretRelationAccessor(SimpleInterpreter sI)
        {
            DocumentedCommand gRelAccCmd = new DocumentedCommand("Get IRelationAccessor");
            gRelAccCmd.AddAttribute<string>("As", "Determine as what .NET type the IRelationAccessor is returned (by default as IRelationAccessor)",
                                          "'ForestFunctor': Functor<Args, IForest<IObjectBase>>; "
                                        + "'RelationAccessorFunctor': Functor<Args, IRelationAccessor>; ");
            gRelAccCmd.AddAttribute<bool>("Transactioned", "If true reading and writing automatically opens a transaction (default false)", null);
            gRelAccCmd.AddAttribute<string>("TransactionedShortDescription", "Description of write transaction (default null)", null);
            gRelAccCmd.AddRole<Access>("Access", "Access instance to use for IRelationAccessor", null);
            gRelAccCmd.AddRole<Dsi.IFunction<string, object>>("Args", "Args passed when really calculating the returned IDataAccessor", null);
            gRelAccCmd.AddMultiRole<object>("AddArg", "Additional argument passed", null);
            gRelAccCmd.AddIndex("Application", "Access");


            gRelAccCmd.CommandFunctor = node =>
            {
                // The name attribute is the name of the accessor requested from the DataAspect.
                string name = sI.GetNameAttribute(node);
                string @as = sI.GetStringAttribute(node, "As");

                // The Args in scope are only a starting value: an Args child can replace them, and
                // they are used only when no As attribute is given.
                Dsi.IFunction<string, object> vArgs = sI.VariableContents("Args") as Dsi.IFunction<string, object>;

                // The method group binds to GetAccess(args, sI): explicit args first, then the
                // scope's Args, then the sender control.
                Functor<Dsi.IFunction<string, object>, SimpleInterpreter, Access> accessFunctor = GetAccess;

                // Resolved when called, not when the command runs, so the Access comes from the
                // Args given at that moment.
                Functor<Dsi.IFunction<string, object>, string, IList, IRelationAccessor> getAccessorFunctor =
                   (vArgs1, name1, args1) => {
                       // The lambda captures the variable accessFunctor, not its current value, so
                       // an Access child met later in the loop still changes which Access this
                       // uses.
                       Access access = accessFunctor(vArgs1, sI);
                       return GetRelationAccessor1(access, name1, args1);
                   };

                if (sI.GetBoolAttribute(node, "Transactioned", false))
                {
                    string transactionShortDescription = sI.GetStringAttribute(node, "TransactionedShortDescription");
                    // The description is read once when the command runs; every transaction opened
                    // by the accessor reuses that text.
                    Functor<string> transactionShortDescFunctor = (() => transactionShortDescription);

                    getAccessorFunctor = (vArgs1, name1, args1) => {
                        Access access = accessFunctor(vArgs1, sI);
                        // The wrapper gets the same Access that produced the accessor, so its
                        // transactions are opened on that Access.
                        return TransactionHelper.CreateTransactionedRelationAccessor(
                                                 GetRelationAccessor1(access, name1, args1),
                                                 () => access,
                                                 transactionShortDescFunctor);
                    };
                }

                // Every child without the Args or Access role becomes a positional argument, in
                // document order. For example, two AddArg children valued 1 and "x" produce the
                // list [1, "x"].
                List<object> args = new List<object>();

                foreach (XmlNode childNode in node.ChildNodes)
                {
                    object val = sI.Interpret(childNode);
                    string role = sI.GetRoleAttribute(childNode);
                    switch (role)
                    {
                        case "Args":
                            // A child Args replaces the scope's Args for the immediate result
                            // only; the functor variants get their Args when they are called.
                            vArgs = sI.ConvertToIFunction<string, object>(childNode, val);
                            break;
                        case "Access":
                            Access access = val as Access;
                            // An explicit Access child overrides every other lookup, even one made
                            // later by a functor.
                            accessFunctor = (e, f) => access;
                            break;
                        default:
                            args.Add(val);
                            break;

                    }
                }
                // accessFunctor starts as GetAccess and is only ever given non-null lambdas, so
                // this fallback never takes effect.
                if (accessFunctor == null)
                {
                    accessFunctor = (e, f) => DefaultAccessInstance;
                }

                // Without "As", the accessor is returned at once using the Args in scope now; the
                // functor variants defer that until called.
                switch (@as)
                {
                    // An IRelationAccessor is assigned to IForest<IObjectBase>, so each call of
                    // this functor returns the accessor itself used as a forest. The name and the
                    // collected args are captured for every call.
                    case "ForestFunctor":
                        {
                            Functor<Dsi.IFunction<string, object>, IForest<IObjectBase>> forestFunctor =
                                vArgs1 => {
                                    IForest<IObjectBase> forest = getAccessorFunctor(vArgs1, name, args);
                                    return forest;
                                };

                            return forestFunctor;
                        }
                    case "RelationAccessorFunctor":
                        {
                            Functor<Dsi.IFunction<string, object>, IRelationAccessor> relAccFunctor =
                                vArgs1 => {
                                    IRelationAccessor relAcc = getAccessorFunctor(vArgs1, name, args);
                                    return relAcc;
                                };

                            return relAccFunctor;
                        }
                    default:
                        // Covers a missing As attribute as well as any unknown value: the accessor
                        // is resolved now, with the current vArgs.
                        return getAccessorFunctor(vArgs, name, args);
                }
            };
            return gRelAccCmd;
        }


        /// <summary>
        /// Builds the data accessor commands, mirroring InterpretRelationAccessor but typed by T.
        /// The As values here are PropertyFunctor and DataAccessorFunctor.
        /// </summary>
        private DocumentedCommand InterpretDataAccessor<T>(SimpleInterpreter sI)
        {
            DocumentedCommand gDatAccCmd = new DocumentedCommand("Get IRelationAccessor");
            // typeof(T).ToString() gives the full type name, for example "System.Boolean" for the
            // BoolDataAccessor registration.
            gDatAccCmd.AddAttribute<string>("As", "Determine as what .NET type the IDataAccessor is returned (by default as IDataAccessor<" + typeof(T).ToString() + ">)",
                                          "'PropertyFunctor': Functor<Args, IProperty<IObjectBase, " + typeof(T).ToString() + ">>; "
                                        + "'DataAccessorFunctor': Functor<Args, IDataAccessor<" + typeof(T).ToString() + ">>; ");
            gDatAccCmd.AddAttribute<bool>("Transactioned", "If true reading and writing automaticalls opens a transaction (default false)", null);
            gDatAccCmd.AddAttribute<string>("TransactionedShortDescription", "Description of write transaction (default null)", null);
            gDatAccCmd.AddRole<Access>("Access", "Access instance to use for IRelationAccessor", null);
            gDatAccCmd.AddRole<Dsi.IFunction<string, object>>("Args", "Args passed when really calculating the returned IDataAccessor", null);
            gDatAccCmd.AddMultiRole<object>("AddArg", "Additional argument passed", null);
            gDatAccCmd.AddIndex("Application", "Access");


            gDatAccCmd.CommandFunctor = node =>
            {
                string name = sI.GetNameAttribute(node);
                string @as = sI.GetStringAttribute(node, "As");

                Dsi.IFunction<string, object> vArgs = sI.VariableContents("Args") as Dsi.IFunction<string, object>;

                // As in the relation accessor command, the getter lambdas below read accessFunctor
                // when they run, so an Access child set later in the loop still takes effect.
                Functor<Dsi.IFunction<string, object>, SimpleInterpreter, Access> accessFunctor = GetAccess;

                Functor<Dsi.IFunction<string, object>, string, IList, IDataAccessor<T>> getAccessorFunctor =
                   (vArgs1, name1, args1) => {
                       Access access = accessFunctor(vArgs1, sI);
                       return GetDataAccessor1<T>(access, name1, args1);
                   };

                if (sI.GetBoolAttribute(node, "Transactioned", false))
                {
                    // Like the relation variant, the transaction description is read once, and
                    // each wrapped accessor gets the same Access that produced it.
                    string transactionShortDescription = sI.GetStringAttribute(node, "TransactionedShortDescription");
                    Functor<string> transactionShortDescFunctor = (() => transactionShortDescription);

                    getAccessorFunctor = (vArgs1, name1, args1) => {
                        Access access = accessFunctor(vArgs1, sI);
                        return DataAccessorHelper.CreateTransactioned<T>(GetDataAccessor1<T>(access, name1, args1),
                                                                         () => access,
                                                                         transactionShortDescFunctor);
                    };
                }

                // Children without the Args or Access role become positional arguments in document
                // order.
                List<object> args = new List<object>();

                foreach (XmlNode childNode in node.ChildNodes)
                {
                    object val = sI.Interpret(childNode);
                    string role = sI.GetRoleAttribute(childNode);
                    switch (role)
                    {
                        case "Args":
                            vArgs = sI.ConvertToIFunction<string, object>(childNode, val);
                            break;
                        case "Access":
                            Access access = val as Access;
                            accessFunctor = (e, f) => access;
                            break;
                        default:
                            args.Add(val);
                            break;

                    }
                }

                switch (@as)
                {
                    // IDataAccessor<T> is assigned to IProperty<IObjectBase, T>, so each call
                    // yields the accessor itself as a property, resolved with the Args given to
                    // that call.
                    case "PropertyFunctor":
                        {
                            Functor<Dsi.IFunction<string, object>, IProperty<IObjectBase, T>> propFunctor =
                                vArgs1 => {
                                    IProperty<IObjectBase, T> prop = getAccessorFunctor(vArgs1, name, args);
                                    return prop;
                                };

                            return propFunctor;
                        }
                    case "DataAccessorFunctor":
                        {
                            Functor<Dsi.IFunction<string, object>, IDataAccessor<T>> datFunctor =
                                vArgs1 => {
                                    IDataAccessor<T> dat = getAccessorFunctor(vArgs1, name, args);
                                    return dat;
                                };

                            return datFunctor;
                        }
                    default:
                        // A missing or unknown As value resolves the accessor now, using the Args
                        // in scope or those from an Args child.
                        return getAccessorFunctor(vArgs, name, args);
                }
            };
            return gDatAccCmd;
        }


        /// <summary>
        /// Builds a command whose result tells a grid row how to change its appearance. The row key
        /// is a Pair whose Second is the object, and the result is null when no change is wanted.
        /// </summary>
        private DocumentedCommand InterpretGetIAppearanceFunctorProperty<T>(SimpleInterpreter sI)
        {
            DocumentedCommand appearanceCmd = new DocumentedCommand("Create IProperty calculating IAppearance functor");
            appearanceCmd.SetReturn<IProperty<Pair<int,T>, VoidFunctor<IAppearance>>>("IProperty calculating functor to change IAppearance",null);

            appearanceCmd.CommandFunctor = node =>
            {
                // This functor paints the background yellow; it is the colour applied when a
                // BoolProperty reads false.
                VoidFunctor<IAppearance> changeColourFunctor = (appearance => appearance.BackColor = Sd.Color.Yellow);

                Control sender;

                {
                    // Identify sender;

                    var args = sI.CurrentScope.Contents("Args") as Dsi.IFunction<string, object>;

                    // Throws if Args is missing, since args is then null.
                    sender = (Control)args.Apply("this");

                    // An Args entry "this" that is null ends the command with a null result
                    // instead of building a property.
                    if (sender == null)
                    {
                        return null;
                    }

                }

                // The sender must provide a selection, because selected rows are exempt from
                // colouring; any other control gives null.
                ISelectionProvider<T> selectionProvider = sender as ISelectionProvider<T>;

                if (selectionProvider == null)
                {
                    return null;
                }


                // The set object is taken once here, and the getter asks it IsIn each time a row
                // is evaluated.
                IReadSet<T> selectionSet = selectionProvider.SelectionReadSet;


                // The default colours every row, and applies whenever no BoolProperty child is
                // given.
                Functor<T, VoidFunctor<IAppearance>> colorFunctor =
                    (R => {
                        VoidFunctor<IAppearance> iC =
                            (appearance => appearance.BackColor = Sd.Color.Yellow);
                        return iC;
                    });



                // The property is created before the loop so that the BoolProperty change handler
                // can raise its event.
                SimpleProperty<Pair<int, T>, VoidFunctor<IAppearance>> appearanceProperty = new SimpleProperty<Pair<int, T>, VoidFunctor<IAppearance>>();


                foreach (XmlNode childNode in node.ChildNodes)
                {
                    object val = sI.Interpret(childNode);
                    string role = sI.GetRoleAttribute(childNode);
                    switch (role)
                    {
                        case "BoolProperty":
                            var prop = sI.ConvertToIProperty<T, bool>(childNode, val);
                            // If the BoolProperty child cannot be turned into an IProperty<T,
                            // bool>, colorFunctor becomes null and the command returns null. With
                            // several BoolProperty children, the last one decides.
                            if (prop != null)
                            {
                                var getter = prop.GetterFunction;

                                // With a BoolProperty given, only rows whose property is false get
                                // the yellow colour.
                                colorFunctor = (t => getter.Apply(t) ? null : changeColourFunctor);


                                // Any change of the bool property raises the appearance property's
                                // event with null, so listeners recompute all rows rather than a
                                // single one.
                                VoidFunctor<object, PropertyChangedEventArgs<T, bool>> colorPropertyChanged =
                                     (sender1, e1) => {
                                         appearanceProperty.RaiseEvent(null);
                                     };

                                // Subscribing to prop.Changed is left to the wrapper's connect and
                                // unconnect functors, so the link to prop follows the wrapper's
                                // connection state.
                                appearanceProperty.ChangedWrapper.ConnectFunctor = (e => prop.Changed += colorPropertyChanged);
                                appearanceProperty.ChangedWrapper.UnConnectFunctor = (e => prop.Changed -= colorPropertyChanged);
                            }
                            else
                            {
                                colorFunctor = null;
                            }
                            break;
                    }
                }

                if (colorFunctor == null)
                {
                    return null;
                }

                // Selected rows are never coloured; other rows are coloured yellow when
                // BoolProperty is false, or always when there is none.
                appearanceProperty.SetGetterFunction(p => selectionSet.IsIn(p.Second) ? null : colorFunctor(p.Second));

                // The returned property has only a getter set here.
                return appearanceProperty;
            };

            return appearanceCmd;
        }


        /// <summary>
        /// Initializers are stored and run at the end of AddSimpleInterpreterCommands, so they
        /// affect only interpreters built after they are added.
        /// </summary>
        public void AddSimpleInterpreterInitializer(VoidFunctor<SimpleInterpreter> initializer)
        {
            simpleInterpreterInitializers.Add(initializer);
        }

        //-----------------------


        private Functor<Access> GetAccessFunctorFromControl(object ctrl)
        {
            // A non-Control argument throws here. The Access is read once, so the returned functor
            // keeps returning that Access even if the control's data changes later.
            Control c = (Control)ctrl;
            Access access = GetAccess(c);

            return () => access;
        }

        //----- Commands

        private void AddCommands(SimpleInterpreter sI)
        {
            // The GUICommands helper is tied to this configuration so that its menu commands can
            // fetch data accessors and the control's Access.
            GUICommands guiCommands = new GUICommands("GUIConfiguration", sI, this);
            sI.AddInterpreterFunctor("EnableDisableSelectedMenuItem", guiCommands.GetAddEnableDisableMenuItemsDocumentedCommand());
            // The grouping commands below build functors that decide the group key of a child,
            // compare group keys, and create the group node.
            sI.AddInterpreterFunctor("CreateGroupFirstLevelOnly", InterpretCreateGroupFirstLevelOnlyCommand(sI));
            sI.AddInterpreterFunctor("CreateGroupDepOnChildEntityName", InterpretCreateGroupDepOnChildEntityNameCommand(sI));
            sI.AddInterpreterFunctor("CompareGroupChildrenInConfigurationView", InterpretCompareGroupChildrenInConfigurationViewCommand(sI));
            sI.AddInterpreterFunctor("CreateGroupInConfigurationView", InterpretCreateGroupInConfigurationViewCommand(sI));
            // Finishes by handing the interpreter to the data layer's GUI helper initialization.
            TorneTec.Hbc.Data.GUIHelpers.SimpleInterpreter.Initialize.Init(sI);
        }

        private DocumentedCommand InterpretCreateGroupFirstLevelOnlyCommand(SimpleInterpreter sI)
        {
            DocumentedCommand groupCmd = new DocumentedCommand("Return Functor<IObjectBase, IObjectBase, object> that determines the grouping of children");
            groupCmd.AddArgument<Object>("ExcludeFromGrouping", "multiple StringNTuple specifying the EntityTypeNames that must not be grouped", null);
            groupCmd.SetReturn<Functor<IObjectBase, IObjectBase, object>>("Functor that determines the group", null);

            groupCmd.CommandFunctor = node =>
            {
                // The EntityTypeName accessor is resolved once, when the command runs, from the
                // scope's Access; without an Access, it is a no-op accessor.
                IDataAccessor<string> datEntityTypeName = GetDataAccessor<string>(GetAccess(sI), "EntityTypeName");
                List<string> ignoreEntities = new List<string>();

                foreach (XmlNode childNode in node.ChildNodes)
                {
                    object val = sI.Interpret(childNode);
                    string role = sI.GetRoleAttribute(childNode);
                    switch (role)
                    {
                        case "ExcludeFromGrouping":
                            NTuple<string> excluded = val as NTuple<string>;
                            // A child that is not an NTuple<string> makes excluded null, and
                            // reading ValueList then throws NullReferenceException.
                            ignoreEntities.AddRange(excluded.ValueList);
                            break;
                    }
                }

                // Children are grouped by their entity type name unless excluded, and only when
                // the parent has a different type, so objects nested under their own type are not
                // grouped again.
                Functor<IObjectBase, IObjectBase, object> groupFunctor = (parent, child) =>
                {
                    // Example: a parent of type "Folder" with a child "Item" gives the key "Item";
                    // a parent "Item" with a child "Item" gives null; no parent gives the child's
                    // own type; an excluded type always gives null.
                    string entityTypeName = datEntityTypeName.GetValue(child);
                    if (!ignoreEntities.Contains(entityTypeName))
                    {
                        if (parent != null)
                        {
                            // Both values are typed string, so != compares their contents, not
                            // their references.
                            if (datEntityTypeName.GetValue(parent) != entityTypeName)
                            {
                                return entityTypeName;
                            }
                        }
                        else
                        {
                            return entityTypeName;
                        }
                    }
                    return null;
                };
                return groupFunctor;
            };

            return groupCmd;
        }

        private DocumentedCommand InterpretCompareGroupChildrenInConfigurationViewCommand(SimpleInterpreter sI)
        {
            DocumentedCommand compareCmd = new DocumentedCommand("Return IEqualityComparer<R> that compares the elements of a group");
            compareCmd.AddArgument<Object>("ExcludeFromGrouping", "multiple StringNTuple specifying the EntityTypeNames that must not be grouped", null);
            compareCmd.SetReturn<IEqualityComparer<object>>("Comparer for the elements of the group", null);

            compareCmd.CommandFunctor = node =>
            {
                // Collects the excluded type names the same way as the first-level grouping
                // command.
                List<string> ignoreEntities = new List<string>();

                foreach (XmlNode childNode in node.ChildNodes)
                {
                    object val = sI.Interpret(childNode);
                    string role = sI.GetRoleAttribute(childNode);
                    switch (role)
                    {
                        case "ExcludeFromGrouping":
                            NTuple<string> excluded = val as NTuple<string>;
                            ignoreEntities.AddRange(excluded.ValueList);
                            break;
                    }
                }
                // The comparer keeps this list and this configuration, and asks GetGroupName
                // whenever it compares keys.
                return new MyEqComp(ignoreEntities, this);
            };

            return compareCmd;
        }

        private DocumentedCommand InterpretCreateGroupInConfigurationViewCommand(SimpleInterpreter sI)
        {
            DocumentedCommand groupCmd = new DocumentedCommand("Return Functor<IRelationAccessor, IObjectBase, IEnumerable<IObjectBase>, object, IObjectBase> that creates the group");
            groupCmd.AddArgument<Object>("GroupIdentifier", "Identifier for group", null);
            groupCmd.AddArgument<Object>("GroupName", "multiple StringNTuple specifying the pairs EntityTypeName - Group name to be used for entities of this type", null);
            groupCmd.SetReturn<Functor<IRelationAccessor, IObjectBase, IEnumerable<IObjectBase>, object, IObjectBase>>("Functor that creates the group", null);

            groupCmd.CommandFunctor = node =>
            {
                IDataAccessor<string> datEntityTypeName = GetDataAccessor<string>(GetAccess(sI), "EntityTypeName");
                // The GroupIdentifier attribute is the starting value; a GroupIdentifier child
                // replaces it with the interpreted object, which need not be a string.
                object groupIdentifier = sI.GetStringAttribute(node, "GroupIdentifier", null);
                Dictionary<string, string> groupsNames = new Dictionary<string, string>();

                foreach (XmlNode childNode in node.ChildNodes)
                {
                    object val = sI.Interpret(childNode);
                    string role = sI.GetRoleAttribute(childNode);
                    switch (role)
                    {
                        case "GroupIdentifier":
                            groupIdentifier = val;
                            break;
                        case "GroupName":
                            NTuple<string> groupNamePair = val as NTuple<string>;
                            // Value(0) is the entity type name and Value(1) the group name, for
                            // example ("Item", "Items"). Repeating a type name makes
                            // Dictionary.Add throw ArgumentException.
                            groupsNames.Add(groupNamePair.Value(0), groupNamePair.Value(1));
                            break;
                    }
                }

                Functor<IRelationAccessor, IObjectBase, IEnumerable<IObjectBase>, object, IObjectBase> createGroupFunctor = (rel, parent, children, groupName) =>
                {
                    // TryGetValue resets name to null when the type has no mapping, which leads to
                    // the GetGroupName fallback below.
                    string name = "";
                    IObjectBase firstChild = children.FirstOrDefault();
                    // An explicit GroupName mapping wins; otherwise the name comes from the
                    // virtual groups library. An empty children list makes GetValue receive null.
                    groupsNames.TryGetValue(datEntityTypeName.GetValue(firstChild), out name);
                    if (string.IsNullOrEmpty(name))
                    {
                        // The type name is lower-cased before the lookup. For example, the type
                        // "Item" without a mapping becomes GetGroupName("item").
                        name = GetGroupName(datEntityTypeName.GetValue(firstChild).ToLower());
                    }
                    return new TorneTec.Hbc.Data.Helpers.Misc.Group<object>(rel, parent, children, name, groupIdentifier);
                };
                return createGroupFunctor;
            };

            return groupCmd;
        }

        private DocumentedCommand InterpretCreateGroupDepOnChildEntityNameCommand(SimpleInterpreter sI)
        {
            DocumentedCommand groupCmd = new DocumentedCommand("Return Functor<IRelationAccessor, IObjectBase, IEnumerable<IObjectBase>, object, IObjectBase> that creates the group");
            groupCmd.AddArgument<Object>("GroupIdentifier", "Identifier for group", null);
            groupCmd.SetReturn<Functor<IRelationAccessor, IObjectBase, IEnumerable<IObjectBase>, object, IObjectBase>>("Functor that creates the group", null);

            groupCmd.CommandFunctor = node =>
            {
                IDataAccessor<string> datEntityTypeName = GetDataAccessor<string>(GetAccess(sI), "EntityTypeName");
                // Reads the identifier the same way as the configuration view group command: the
                // attribute first, then an optional child that replaces it.
                object groupIdentifier = sI.GetStringAttribute(node, "GroupIdentifier", null);

                foreach (XmlNode childNode in node.ChildNodes)
                {
                    object val = sI.Interpret(childNode);
                    string role = sI.GetRoleAttribute(childNode);
                    switch (role)
                    {
                        case "GroupIdentifier":
                            groupIdentifier = val;
                            break;
                    }
                }

                Functor<IRelationAccessor, IObjectBase, IEnumerable<IObjectBase>, object, IObjectBase> createGroupFunctor = (rel, parent, children, groupName) =>
                {
                    // Falls back to the supplied group name only when there are no children.
                    string name = (string)groupName;
                    IObjectBase firstChild = children.FirstOrDefault();
                    if (firstChild != null)
                    {
                        // When there is a first child, its lower-cased entity type name always
                        // decides the name, even if a group name was passed in.
                        name = GetGroupName(datEntityTypeName.GetValue(firstChild).ToLower());
                    }
                    // Groups created by one command all share the same groupIdentifier object.
                    return new TorneTec.Hbc.Data.Helpers.Misc.Group<object>(rel, parent, children, name, groupIdentifier);
                };
                return createGroupFunctor;
            };

            return groupCmd;
        }


        /// <summary>
        /// Converts sets for drag and drop. IObjectBase sets leave the control wrapped together
        /// with the control's Access, and are unwrapped again on the target control.
        /// </summary>
        private class Conversion : DragDropFunctors.IConversion
        {
            /// <summary>
            /// IObjectBase sets are wrapped together with their Access so that a drop target can
            /// tell which application they came from.
            /// </summary>
            public object ConvertTo<T>(object sender, IReadSet<T> elems)
            {
                // Sets of any other element type are passed through unchanged.
                if (typeof(T) == typeof(IObjectBase))
                {
                    Control ctrl = sender as Control;
                    if (ctrl == null)
                    {
                        return null;
                    }
                    // A sender that is not a control or has no Access gives a null result, so the
                    // drag carries no data.
                    Access access = AdditionalControlData.GetAdditionalData(ctrl, "Access", true) as Access;
                    if (access == null)
                    {
                        return null;
                    }
                    // The double cast through object is needed because T is only known at run time
                    // to be IObjectBase.
                    IReadSet<IObjectBase> objects = (IReadSet<IObjectBase>)(object)elems;
                    return new QualifiedInstanceIObjectBaseConversionReadSet<object>(access, objects);
                }
                return elems;
            }

            public IReadSet<T> ConvertFrom<T>(object sender, object v)
            {
                // Values that are not the wrapper skip the Access check and are simply cast to
                // IReadSet<T>.
                QualifiedInstanceIObjectBaseConversionReadSet<object> converted = v as QualifiedInstanceIObjectBaseConversionReadSet<object>;
                if (converted != null)
                {
                    Control ctrl = sender as Control;
                    if (ctrl == null)
                    {
                        // A target that is not a control or has no Access rejects the drop with
                        // null.
                        return null;
                    }
                    Access access = AdditionalControlData.GetAdditionalData(ctrl, "Access", true) as Access;
                    if (access == null)
                    {
                        return null;
                    }
                    // The original set is returned only within the same application; drops from
                    // another Access come back as the wrapper cast, which is usually null.
                    if (converted.Access == access)
                    {
                        return converted.BaseSet as IReadSet<T>;
                    }
                }
                // Returns the value as IReadSet<T> when it already is one, and null otherwise.
                return v as IReadSet<T>;
            }
        }


        /// <summary>
        /// Builds context-menu commands for controls that provide an IObjectBase selection, with
        /// the configuration kept for data and Access lookups.
        /// </summary>
        private class GUICommands : SimpleInterpreterGUICommandsBase<ISelectionProvider<IObjectBase>>
        {
            private GuiConfiguration guiConfiguration;

            public GUICommands(string dynEnv, SimpleInterpreter sI, GuiConfiguration guiConfiguration) :
                base(dynEnv, sI)
            {
                this.guiConfiguration = guiConfiguration;
            }


            public DocumentedCommand GetAddEnableDisableMenuItemsDocumentedCommand()
            {
                DocumentedCommand addEnaDisMenuItems = new DocumentedCommand("Add Enable/Disable menu items");
                addEnaDisMenuItems.CommandFunctor = (node => {
                    // Only a sender that provides an IObjectBase selection gets the item; any
                    // other sender gives null.
                    ISelectionProvider<IObjectBase> sender = GetSender(node) as ISelectionProvider<IObjectBase>;
                    if (sender == null)
                    {
                        return null;
                    }

                    IReadSet<IObjectBase> selectedObjects = sender.SelectionReadSet;

                    // The sender is cast to Control to find its Access, so a selection provider
                    // that is not a control throws here. Writes run in a transaction labelled
                    // "Enable/Disable Elements".
                    IProperty<IObjectBase, bool> isDisabledProperty = TorneTec.Hbc.Data.Helpers.Helpers.TransactionHelper.CreateTransactionedProperty<IObjectBase, bool>(
                                             guiConfiguration.GetDataAccessor<bool>(guiConfiguration.GetAccess((Control)sender), "IsDisabled"),
                                             guiConfiguration.GetAccessFunctorFromControl(sender),
                                             (() => "Enable/Disable Elements"));


                    // No item is added for an empty selection or when IsDisabled cannot be set.
                    if (selectedObjects.Count == 0 || !(bool)isDisabledProperty.SettableFunction.Apply(selectedObjects).FirstOrDefault<Bool3>())
                    {
                        return null;
                    }

                    // The menu comes from the command node, and the new item is appended to it.
                    object objMenu = GetMenu(node);
                    string enablePropString = "Disable";
                    // The label follows the first selected object only: if it is disabled, the
                    // item reads "Enable", otherwise "Disable". With [disabled, enabled] selected,
                    // the label is "Enable" and a click sets both to false.
                    bool currentStateIsDisabled = isDisabledProperty.GetterFunction.Apply(selectedObjects).FirstOrDefault<bool>();

                    if (currentStateIsDisabled)
                    {
                        enablePropString = "Enable";
                    }
                    // The command name and DynamicEnv are passed to the item along with its label.
                    GeneralMenuItem enableDisableItem = new GeneralMenuItem(enablePropString, "GetAddEnableDisableMenuItemsDocumentedCommand", DynamicEnv);
                    enableDisableItem.Click += delegate (object sender1, EventArgs e1) {
                        // Sets every selected object to the opposite of the first object's state
                        // as it was when the menu was built.
                        isDisabledProperty.SetterFunction.Apply(selectedObjects.Select(oB => new Pair<IObjectBase, bool>(oB, !currentStateIsDisabled)));
                    };
                    MenuHelper.AddMenuItem(objMenu, enableDisableItem);
                    // Returns the same menu object, now with the item added.
                    return objMenu;
                });

                return addEnaDisMenuItems;
            }

        }


        /// <summary>
        /// Compares the group keys made by the configuration view grouping, using the excluded type
        /// names and the group names of the configuration.
        /// </summary>
        internal class MyEqComp : IEqualityComparer<object>
        {
            private List<string> ignoreEntities;
            private GuiConfiguration guiConfig;
            public MyEqComp(List<string> ignoreEntities, GuiConfiguration guiConfig) { this.ignoreEntities = ignoreEntities; this.guiConfig = guiConfig; }

            /// <summary>
            /// Types that are excluded or have no virtual group only match a null key; all others
            /// need reference equality, which for strings only holds for the same instance, e.g.
            /// literals that are interned.
            /// </summary>
            public bool Equals(object x, object y)
            {
                // A non-string x gives null here, which matches only if null is in the list.
                if(ignoreEntities.Contains(x as string))
                {
                    if(y == null)
                    {
                        return true;
                    }
                    return false;
                }

                // A non-string or null x makes ToLower throw NullReferenceException.
                string groupName = guiConfig.GetGroupName((x as string).ToLower());

                // defaultGroupName is what GetGroupName returns for a type without a virtual
                // group; such keys then match only a null key.
                if(groupName == guiConfig.defaultGroupName)
                {
                    if (y == null)
                    {
                        return true;
                    }
                    return false;
                }

                // Both operands are typed object, so == compares references, not string contents.
                if (x == y)
                {
                    return true;
                }

                return false;

            }

            public int GetHashCode(object obj)
            {
                // Returns the comparer's own hash and ignores the argument, so every key gets the
                // same hash and only Equals tells them apart.
                return base.GetHashCode();
            }                     
        }

    }

}
