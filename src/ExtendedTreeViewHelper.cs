/*
 * Builds tree-view controls for browsing data objects and keeps them in step with four per-control
 * settings: hierarchy, columns, flatten flag and error status. The settings live in
 * AdditionalControlData, and a configuration manager held in a static map keyed by control
 * supplies their allowed values, columns, forests and row appearance. SetParentObject must run
 * first, because most members read guiConfiguration. A typical path is CreateTreeViewBrowser,
 * which registers a manager and a "Reset" method; Reset runs
 * InitializeAdditionalDataForExtendedTreeView and then ConfigureTreeView, which attaches the
 * handler from GetTreeViewVisualizationModifierEventHandler1 and runs it once through "Refill".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using torneTec.Common.ExtendedTreeView;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.BasicDataStructures.Property;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.Common.Foundation.GUIDataStructures.ControlSelector;
using torneTec.Common.Foundation.GUIDataStructures.Misc;
using torneTec.Common.Foundation.GUIInterfaces;
using torneTec.Common.TreeView;
using torneTec.EIF.GUI.Definitions.Interfaces;
using TorneTec.Hbc.Data;
using TorneTec.Hbc.Data.Helpers.Helpers;
using TorneTec.Hbc.Data.Helpers.Misc;

namespace torneTec.EIF.GUI.Library
{
    /// <summary>
    /// Acts as a library object that a GuiConfiguration parent plugs in, and as a factory for
    /// extended tree controls.
    /// </summary>
    public class ExtendedTreeViewHelper : IFGUILibrarySetGetObject, IFGUIExtendedTreeCreateControl
    {
        /// <summary>
        /// Taken from the parent in SetParentObject; no shown member reads it.
        /// </summary>
        private IProgramState programState;
        /// <summary>
        /// Parent configuration that supplies the default Access, icons, read and change sets, the
        /// window manager and new configuration managers; it is null until SetParentObject runs.
        /// </summary>
        private GuiConfiguration guiConfiguration;

        /// <summary>
        /// Settings keys stored on each control; the change handler compares changed key names
        /// against these same strings.
        /// </summary>
        public readonly string HierarchyRelationName = "Hierarchy";
        public readonly string ColumnsRelationName = "Columns";
        public readonly string FlattenHierarchyName = "FlattenHierarchy";
        public readonly string ErrorStatusName = "ErrorStatus";
        /// <summary>
        /// Default name list used to resolve the setting types when the caller gives no names of
        /// its own.
        /// </summary>
        public readonly IEnumerable<string> ExtendedTreeViewId = new[] {"ExtendedTreeView"};
        /// <summary>
        /// Shared by all instances and keyed by control; entries are added in CreateTreeViewBrowser
        /// and removed when that control is disposed, so settings lookups work only for a
        /// registered control.
        /// </summary>
        private static Dictionary<Control, IGUIConfigurationManager> GUIConfManagerLib;
        /// <summary>
        /// Stored by the constructor; no shown member reads it.
        /// </summary>
        private object baseObject;

        public object GetObject()
        {
            return this;
        }

        public void SetParentObject(object parent)
        {
            // The parent is expected to be a GuiConfiguration; with any other object the `as` cast
            // yields null and the next line throws a NullReferenceException.
            var guiConfig = parent as GuiConfiguration;
            programState = guiConfig.ProgramState;
            guiConfiguration = guiConfig;
        }

        /// <summary>
        /// Passes every argument unchanged to CreateTreeViewBrowser, including the out parameter
        /// that receives the manager's extra output.
        /// </summary>
        public Control Create(string name, string dynEnv, List<string> guiConfigXMLs,
            Func<object, string> methodGetGroupIconName, int expandedLevel, out object sI, int initialWidth)
        {
            return CreateTreeViewBrowser(name, dynEnv, guiConfigXMLs, methodGetGroupIconName, expandedLevel, out sI,
                initialWidth);
        }

        public ExtendedTreeViewHelper(object baseObject)
        {
            this.baseObject = baseObject;
            // The map is static and shared by all helpers, so the first one creates it.
            if (GUIConfManagerLib == null)
                GUIConfManagerLib = new Dictionary<Control, IGUIConfigurationManager>();
        }

        /// <summary>
        /// Stores the Access, resolves the setting types through the control's registered manager,
        /// and sets defaults: the first hierarchy value, no flattening, and the first error status.
        /// It returns a property that exposes only the four named settings, so a caller who sets
        /// one of them raises the change event that the visualization handler reacts to.
        /// </summary>
        public IProperty<string, object> InitializeAdditionalDataForExtendedTreeView(Control ctrl, Access access,
            IEnumerable<string> name)
        {
            AdditionalControlData.SetAdditionalData(ctrl, "Access", access);
            IGUIConfigurationManager confManager;
            GUIConfManagerLib.TryGetValue(ctrl, out confManager);
            // The hierarchy type depends only on the given names, for example Hierarchy, Browser
            // and the browser name.
            var hierarchyType = confManager.GetOneOfRelatedType1(HierarchyRelationName, () => name);
            AdditionalControlData.SetAdditionalDataType(ctrl, HierarchyRelationName, hierarchyType);

            // Reads the stored hierarchy tuple on each call and yields an empty sequence while
            // none is stored, so lookups that depend on it see whatever hierarchy is current when
            // they run.
            Functor<IEnumerable<string>> hierarchyNamesFunctor =
                () =>
                {
                    var t = (NTuple<string>) AdditionalControlData.GetAdditionalData(ctrl, HierarchyRelationName);
                    if (t == null)
                    {
                        return new EmptyEnumerable<string>();
                    }
                    return t.ValueList;
                };
            var columnsType = confManager.GetOneOfRelatedType1(ColumnsRelationName, hierarchyNamesFunctor);
            AdditionalControlData.SetAdditionalDataType(ctrl, ColumnsRelationName, columnsType);
            AdditionalControlData.AddDataModifierSimple1(ctrl, 0f, ColumnsRelationName);
            IEnumerable<object> values = hierarchyType.Values;
            // The first allowed hierarchy value becomes the default; this is set after the columns
            // type so hierarchyNamesFunctor sees no hierarchy during that earlier lookup.
            AdditionalControlData.SetAdditionalData(ctrl, HierarchyRelationName,
                CompareEnumerables.AccessIndex(values, 0));
            AdditionalControlData.SetAdditionalDataType(ctrl, FlattenHierarchyName, ITypeServicePoint.boolType);
            AdditionalControlData.SetAdditionalData(ctrl, FlattenHierarchyName, false);
            // Unlike the columns lookup, this one runs after the default hierarchy is stored, so
            // the functor already yields that hierarchy here.
            var statusType = confManager.GetOneOfRelatedType1(ErrorStatusName, hierarchyNamesFunctor);
            values = statusType.Values;
            AdditionalControlData.SetAdditionalDataType(ctrl, ErrorStatusName, statusType);
            AdditionalControlData.SetAdditionalData(ctrl, ErrorStatusName, CompareEnumerables.AccessIndex(values, 0));
            // "Access" is stored on the control but left out of this set, so the returned property
            // does not expose it.
            var set = new Set<string>();
            set.Add(HierarchyRelationName);
            set.Add(ColumnsRelationName);
            set.Add(FlattenHierarchyName);
            set.Add(ErrorStatusName);
            return AdditionalControlData.GetAdditionalDataAsProperty(ctrl, set);
        }

        /// <summary>
        /// A null object gives an empty sequence; a non-null object that is not an
        /// NTuple&lt;string&gt; makes the explicit cast throw InvalidCastException.
        /// </summary>
        private IEnumerable<string> GetObjectAsIEnumerable(object obj)
        {
            var t = (NTuple<string>) obj;
            if (t != null)
            {
                return t.ValueList;
            }

            return new EmptyEnumerable<string>();
        }

        /// <summary>
        /// Returns a handler for settings-change events that rebuilds only the parts affected by
        /// the changed keys: row appearance, columns with type icons, and the forest. It refreshes
        /// the view controllers on every call.
        /// </summary>
        public VoidFunctor<object, PropertyChangedEventArgs<string, object>>
            GetTreeViewVisualizationModifierEventHandler1<T>(Control vis, IFunction<string, object> generalSettings,
                Func<object, string> methodGetGroupIconName)
        {
            VoidFunctor<object, PropertyChangedEventArgs<string, object>> result =
                delegate(object sender, PropertyChangedEventArgs<string, object> eA)
                {
                    IGUIConfigurationManager subConfMgr;
                    GUIConfManagerLib.TryGetValue(vis, out subConfMgr);
                    var prop = sender as IProperty<string, object>;
                    IFunction<string, object> settings = prop.GetterFunction;
                    bool hasHierarchyChanged = false, hasColumnChanged = false, hasErrorStatusChanged = false;
                    // A null argument, which Refill passes, counts as a change to every setting,
                    // so all parts are rebuilt.
                    if (eA == null || eA.Changed == null || eA.Changed.PreSet == null)
                    {
                        hasHierarchyChanged = true;
                        hasColumnChanged = true;
                        hasErrorStatusChanged = true;
                    }
                    else
                    {
                        // The changed key names are gathered into a set. FlattenHierarchy counts
                        // as a hierarchy change, so switching it rebuilds the forest. Example: a
                        // change to Columns alone rebuilds only the columns and icons, plus the
                        // view controllers.
                        var changedInTuple = new Set<string>();
                        changedInTuple.Add(eA.Changed.PreSet);
                        hasHierarchyChanged = changedInTuple.IsIn(HierarchyRelationName) ||
                                              changedInTuple.IsIn(FlattenHierarchyName);
                        hasColumnChanged = changedInTuple.IsIn(ColumnsRelationName);
                        hasErrorStatusChanged = changedInTuple.IsIn(ErrorStatusName);
                    }

                    if (hasErrorStatusChanged)
                    {
                        // For an ExtendedTreeView the inner TreeView carries the rows, so the row
                        // appearance is applied there, using the manager registered under that
                        // inner control.
                        var tv = vis as TreeView<IObjectBase>;
                        if (tv == null && vis is ExtendedTreeView<IObjectBase>)
                        {
                            tv = ((ExtendedTreeView<IObjectBase>) vis).TreeView;
                        }

                        if (tv != null)
                        {
                            GUIConfManagerLib.TryGetValue(tv, out subConfMgr);
                            var rowApp =
                                subConfMgr.GetProperty1<Pair<int, IObjectBase>, VoidFunctor<IAppearance>>(
                                    GetObjectAsIEnumerable(settings.Apply(ErrorStatusName)),
                                    generalSettings);
                            tv.RowAppearance = rowApp;
                        }
                    }

                    if (hasColumnChanged)
                    {
                        // The control must implement IColumnVisualization<T> here, because the
                        // result of the `as` cast is used without a null check.
                        var columnVisualization = vis as IColumnVisualization<T>;
                        var columnNames = GetObjectAsIEnumerable(settings.Apply(ColumnsRelationName));
                        columnVisualization.Columns = subConfMgr.GetColumns1<T>(columnNames, generalSettings);
                        var access = AdditionalControlData.GetAdditionalData(vis, "Access", true) as Access;
                        // Passes the Access to the relation accessor lookup so the status relation
                        // resolves against the same data.
                        var cont = new Container("", "");
                        cont.Add(typeof (Access), access);
                        var datEntityTypeName =
                            access.DataAspect.GetDataAccessor<string>("EntityTypeName");
                        var datFlags = access.DataAspect.GetDataAccessor<uint>("Flags");
                        var datIsMoveable = access.DataAspect.GetDataAccessor<bool>("IsMoveable");
                        var datStatus = access.DataAspect.GetDataAccessor<uint>("Status");
                        var relStatus =
                            access.DataAspect.GetRelationAccessor(
                                "torneTec_EIF_ConfigurationEntitiesTodSPACE_EIF_Cfg_Status", cont);
                        // Computes a node's type icon from its entity type name, flags and first
                        // status child. Both reads happen inside a read transaction started for
                        // that node.
                        Functor<T, object> iconFunctor = delegate(T node)
                        {
                            {
                                Functor<IObjectBase, object> getIcon = delegate(IObjectBase obj)
                                {
                                    IAccessTransaction readTransaction = access.TransactionAspect.StartReadTransaction();
                                    uint flags = 0;
                                    uint statusValueOfFirstChild = 0;
                                    // A failure while reading Flags leaves flags at 0. A failure
                                    // while reading IsMoveable keeps the flags value already read
                                    // and adds no bit.
                                    try
                                    {
                                        flags = datFlags.GetValue(obj);
                                        // Moveable objects get bit 16 added; for example, flags 3
                                        // on a moveable object become 19.
                                        if (datIsMoveable.GetValue(obj))
                                        {
                                            flags |= 16u;
                                        }
                                    }
                                    catch (Exception)
                                    {
                                    }

                                    // Only the first child of the status relation counts; without
                                    // one, the status passed to the icon lookup stays 0.
                                    if (relStatus != null)
                                    {
                                        var firstStatus = relStatus.Children(obj).FirstOrDefault();
                                        if (firstStatus != null)
                                        {
                                            statusValueOfFirstChild = datStatus.GetValue(firstStatus);
                                        }
                                    }

                                    string etName = datEntityTypeName.GetValue(obj);
                                    access.TransactionAspect.EndReadTransaction(readTransaction);
                                    // Objects with an entity type name use its lower-case form as
                                    // the icon key. Objects without one fall through to the group
                                    // rules below, and any case those rules do not match returns
                                    // null.
                                    if (etName != null)
                                    {
                                        return
                                            guiConfiguration.GetIconFromDictionary(etName.ToLower(), flags,
                                                statusValueOfFirstChild);
                                    }
                                    else
                                    {
                                        // When a callback is given, only it names the icon for
                                        // objects without a type name; a null or empty name gives
                                        // no icon, and the type-name check below is then skipped.
                                        if (methodGetGroupIconName != null)
                                        {
                                            String iconName = methodGetGroupIconName(obj);
                                            if (!string.IsNullOrEmpty(iconName))
                                            {
                                                return guiConfiguration.GetIconFromDictionary(iconName, flags,
                                                    statusValueOfFirstChild);
                                            }
                                        }
                                        else if (obj.GetType().Name.StartsWith("Group"))
                                        {
                                            // A group takes its icon from its first child's type
                                            // name with a "group_" prefix; a null child type name
                                            // gives the key "group_".
                                            var groupObj = obj as Group<object>;
                                            IObjectBase firstChild = groupObj.Children.FirstOrDefault();
                                            if (firstChild != null)
                                            {
                                                readTransaction = access.TransactionAspect.StartReadTransaction();
                                                etName = datEntityTypeName.GetValue(firstChild);
                                                access.TransactionAspect.EndReadTransaction(readTransaction);
                                                return
                                                    guiConfiguration.GetIconFromDictionary("group_" + etName?.ToLower(),
                                                        flags, statusValueOfFirstChild);
                                            }
                                        }
                                    }

                                    return null;
                                };
                                return getIcon(node as IObjectBase);
                            }
                        };
                        // The icon property has no stored values; each read calls iconFunctor for
                        // the node.
                        SimpleProperty<T, object> iconProp = new SimpleProperty<T, object>();
                        iconProp.SetGetterFunction(iconFunctor);
                        VoidFunctor<object, PropertyChangedEventArgs<IObjectBase, uint>> statPropChanged =
                            delegate(object e, PropertyChangedEventArgs<IObjectBase, uint> x)
                            {
                                iconProp.RaiseEvent(null);
                            };
                        // Through the wrapper's connect and unconnect hooks, the property
                        // subscribes to and unsubscribes from Status changes. Any status change
                        // then raises the icon property with null arguments, so listeners re-read
                        // icons.
                        iconProp.ChangedWrapper.ConnectFunctor = e => datStatus.Changed += statPropChanged;
                        iconProp.ChangedWrapper.UnConnectFunctor = e => datStatus.Changed -= statPropChanged;
                        columnVisualization.SetTypeIconProperty(iconProp);
                    }

                    if (hasHierarchyChanged)
                    {
                        // Only controls that implement IHierarchyVisualization get a forest. The
                        // forest is also stored as "MainForest" so that other code can read it
                        // from the control.
                        var hierarchyVisualization = vis as IHierarchyVisualization<T>;
                        if (hierarchyVisualization != null)
                        {
                            var hierarchyNames = GetObjectAsIEnumerable(settings.Apply(HierarchyRelationName));
                            IForest<T> forest = subConfMgr.GetForest1<T>(hierarchyNames, generalSettings);
                            AdditionalControlData.SetAdditionalData(vis, "MainForest", forest);
                            hierarchyVisualization.Forest = forest;
                        }
                    }

                    // Runs whatever changed, using the current hierarchy names.
                    subConfMgr.SetViewControllers1(vis as IViewControllerVisualization,
                        GetObjectAsIEnumerable(settings.Apply(HierarchyRelationName)),
                        generalSettings);
                };
            return result;
        }

        /// <summary>
        /// Order matters: the control is reset and its selection sets are filled first, then the
        /// handler is attached to the settings, and finally "Refill" runs it with null arguments to
        /// build everything once.
        /// </summary>
        public void ConfigureTreeView(Control tV, IProperty<string, object> visModSettings, bool registerEvent,
            Func<object, string> methodGetIcon)
        {
            tV.Dock = DockStyle.Fill;
            AdditionalControlData.CallMethod(tV, "ConfigureTreeViewInternalReset", null);
            InitializeSelectionVisualization(tV as ISelectionVisualization<IObjectBase>);
            var visMod = GetTreeViewVisualizationModifierEventHandler1<IObjectBase>(tV,
                AdditionalControlData.GetAdditionalDataAsFunction(tV,
                    null),
                methodGetIcon);
            visModSettings.Changed += visMod;
            // Detaches the handler on dispose so the settings property stops calling into a
            // disposed control.
            tV.Disposed += (e, k) => { visModSettings.Changed -= visMod; };
            // Registers "Refill" so that other code, such as the Reset methods, can force a full
            // rebuild by calling it by name.
            AdditionalControlData.AddMethod(tV, "Refill",
                new Functor<Control, IFunction<string, object>, object>(
                    (e, k) =>
                    {
                        visMod(visModSettings, null);
                        return null;
                    }));
            AdditionalControlData.CallMethod(tV, "Refill", null);
        }

        /// <summary>
        /// Builds a plain tree that uses the group-aware comparer and leaves room for no border,
        /// then configures it and hosts it in ctrl.
        /// </summary>
        public void AddTreeView(Control ctrl, IProperty<string, object> visModSettings,
            Func<object, string> methodGetIcon)
        {
            var tV = new TreeView<IObjectBase>(GetTreeValueComparer());

            tV.ColumnAutoWidth = true;
            // Only nodes whose pair's First value is below 1 start expanded.
            tV.InitiallyExpanded = (p) => p.First < 1;

            tV.BorderStyle = BorderStyle.None;
            ConfigureTreeView(tV, visModSettings, true, methodGetIcon);
            // The tree opens the transaction this functor returns before it reads the forest.
            tV.SetForestTransactionFunctor(GetTreeViewForestTransaction);
            ctrl.Controls.Add(tV);
        }

        /// <summary>
        /// Builds an extended tree with the group-aware comparer and per-column regular-expression
        /// filters, then configures it and adds it to ctrl. The filter object is stored on both the
        /// outer and the inner tree, so it can be found from either.
        /// </summary>
        public Control AddExtendedTreeView(Control ctrl, IProperty<string, object> visModSettings,
            Func<object, string> methodGetIcon)
        {
            var treeView =
                ExtendedTreeView<IObjectBase>.Create(visModSettings,
                    (prop, name) =>
                        torneTec.Common.Foundation.GUIDataStructures.ControlSelector.ControlSelectorHelper
                            .GetDefaultControlSelectorFunctor()(prop, name), null);
            treeView.ElementEqualityComparer = GetTreeValueComparer();
            treeView.AddInheritControl(ctrl);
            treeView.TreeView.SetForestTransactionFunctor(GetTreeViewForestTransaction);
            var independentColumnFilters = new IndependentColumnFilters<IObjectBase>();
            independentColumnFilters.GetColumnFilterPropertyFunctor =
                independentColumnFilters.GetInheritFilterProperty(independentColumnFilters.GetFilterByRegularExpressionProperty);
            independentColumnFilters.ApplyToTreeView(treeView);
            AdditionalControlData.SetAdditionalData(treeView, "IndependentColumnFilters", independentColumnFilters);
            AdditionalControlData.SetAdditionalData(treeView.TreeView, "IndependentColumnFilters",
                independentColumnFilters);
            treeView.ColumnAutoWidth = true;
            treeView.InitiallyExpanded = (p) => p.First < 1;

            treeView.BorderStyle = BorderStyle.None;
            ConfigureTreeView(treeView, visModSettings, true, methodGetIcon);
            ctrl.Controls.Add(treeView);
            return treeView;
        }

        /// <summary>
        /// Uses the given Access together with the default names ExtendedTreeViewId.
        /// </summary>
        public void AddExtendedTreeView(Control ctrl, Access access, Func<object, string> methodGetIcon)
        {
            var settings = InitializeAdditionalDataForExtendedTreeView(ctrl, access, ExtendedTreeViewId);
            AddExtendedTreeView(ctrl, settings, methodGetIcon);
        }

        public void AddExtendedTreeView(Control ctrl, Func<object, string> methodGetIcon)
        {
            AddExtendedTreeView(ctrl, ExtendedTreeViewId, methodGetIcon);
        }

        /// <summary>
        /// Uses the configuration's default Access, then adds a "Reset" method and links the tree
        /// to the window manager's "CurrentAccessInstance" data.
        /// </summary>
        public void AddExtendedTreeView(Control ctrl, IEnumerable<string> names, Func<object, string> methodGetIcon)
        {
            var settings =
                InitializeAdditionalDataForExtendedTreeView(ctrl, guiConfiguration.DefaultAccessInstance, names);
            var tv = AddExtendedTreeView(ctrl, settings, methodGetIcon);
            var eTV = (ExtendedTreeView<IObjectBase>) tv;
            // Clears the columns and forest and restores the default Access and the selection
            // sets; the following Refill then rebuilds everything from the current settings.
            Functor<Control, IFunction<string, object>, object> reset =
                delegate(Control ctrl1, IFunction<string, object> args)
                {
                    eTV.Columns = null;
                    eTV.LevelledForest = null;
                    AdditionalControlData.SetAdditionalData(tv, "Access", guiConfiguration.DefaultAccessInstance);
                    InitializeSelectionVisualization(tv as ISelectionVisualization<IObjectBase>);
                    AdditionalControlData.CallMethod(ctrl1, "Refill", null);
                    return null;
                };
            AdditionalControlData.AddMethod(tv, "Reset", reset);
            guiConfiguration.WindowManager.AssociateData(tv, "CurrentAccessInstance");
        }

        /// <summary>
        /// Only this method registers a configuration manager. The settings are not built here;
        /// they are built each time the registered "Reset" method runs, which recreates them for
        /// the default Access and reconfigures the tree.
        /// </summary>
        public Control CreateTreeViewBrowser(string name, string dynEnv, List<String> guiConfigXMLs,
            Func<object, string> methodGetIcon, int expandedLevel, out object sI, int initialWidth)
        {
            IEnumerable<string> names = new[] {"Hierarchy", "Browser", name};
            var tV = new TreeView<IObjectBase>(GetTreeValueComparer());
            // With expandedLevel 0 the predicate is cleared, which turns off initial expansion.
            // With expandedLevel 2, nodes whose First value is 0 or 1 start expanded.
            if (expandedLevel == 0)
            {
                tV.InitiallyExpanded = null;
            }
            else
            {
                tV.InitiallyExpanded = (p) => p.First < expandedLevel;
            }

            tV.ColumnMinWidth = initialWidth;
            Functor<Control, IFunction<string, object>, object> reset =
                delegate(Control ctrl, IFunction<string, object> args)
                {
                    tV.Columns = null;
                    tV.Forest = null;
                    var settings =
                        InitializeAdditionalDataForExtendedTreeView(tV, guiConfiguration.DefaultAccessInstance, names);
                    ConfigureTreeView(tV, settings, true, methodGetIcon);
                    return null;
                };
            // Every edit request is cancelled, so cells cannot be edited in the browser.
            tV.ShowingEditor += (sender, args) => { args.Cancel = true; };

            // The manager is keyed by this new tree and removed again when the tree is disposed.
            GUIConfManagerLib.Add(tV, guiConfiguration.CreateGUIConfigurationManager(guiConfigXMLs, out sI));
            tV.Disposed += (e, k) => { GUIConfManagerLib.Remove(tV); };
            AdditionalControlData.AddMethod(tV, "Reset", reset);
            guiConfiguration.WindowManager.AssociateData(tV, "CurrentAccessInstance");
            tV.SetForestTransactionFunctor(GetTreeViewForestTransaction);
            return tV;
        }

        /// <summary>
        /// Groups compare and hash through Equals1 and GetHashCode1, and all other objects use
        /// their ordinary equality and hash. If only the second object is a group, ordinary
        /// equality decides.
        /// </summary>
        public static IEqualityComparer<IObjectBase> GetTreeValueComparer()
        {
            Functor<IObjectBase, IObjectBase, bool> eqFun =
                (oB1, oB2) =>
                {
                    var g1 = oB1 as IGroup;
                    if (g1 != null)
                    {
                        return g1.Equals1(oB2);
                    }
                    else
                    {
                        return Equals(oB1, oB2);
                    }
                };
            Functor<IObjectBase, int> oBHashC = oB =>
            {
                var o = oB as IGroup;
                if (o != null)
                {
                    return o.GetHashCode1();
                }
                return oB.GetHashCode();
            };
            return new
                FunctorBasedEqualityComparer<IObjectBase>(eqFun, oBHashC);
        }

        /// <summary>
        /// Does nothing unless sV is a Control. The read and change sets come from the Access
        /// stored on the control, which may be null if none has been stored yet.
        /// </summary>
        public void InitializeSelectionVisualization(ISelectionVisualization<IObjectBase> sV)
        {
            var c = sV as Control;
            if (c != null)
            {
                var acc = AdditionalControlData.GetAdditionalData(c, "Access") as Access;
                sV.SelectionReadSet = guiConfiguration.GetDefaultReadSet(acc);
                sV.SelectionChangeSet = guiConfiguration.GetDefaultChangeSet(acc);
            }
        }

        /// <summary>
        /// Returns the default control selector for the given property and name, as the lambda in
        /// AddExtendedTreeView also does.
        /// </summary>
        private IControlSelector GetControlSelector1(IProperty<string, object> prop, string name)
        {
            return ControlSelectorHelper.GetDefaultControlSelectorFunctor()(prop, name);
        }

        /// <summary>
        /// Returns null when the tree has no stored Access. Otherwise it returns a read transaction
        /// on that Access, which the caller ends by disposing it.
        /// </summary>
        public static IDisposable GetTreeViewForestTransaction<T>(TreeView<T> tV)
        {
            var acc = (Access) AdditionalControlData.GetAdditionalData(tV, "Access", true);
            if (acc == null)
            {
                return null;
            }

            return TransactionHelper.CreateReadTransaction(acc);
        }
    }
}
