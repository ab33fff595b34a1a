// Tests of the two views the library hands to the example host (configuration browser, property tree) and of the
// configuration commands their XML configurations are written with.
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructures.SimpleInterpreter;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.Common.Foundation.GUIDataStructures.Misc;
using torneTec.Common.Foundation.GUIInterfaces;
using torneTec.Common.Foundation.GUIDataStructures.ViewController;
using torneTec.Common.PropertyTreeView;
using torneTec.Common.TreeView;
using torneTec.EIF.Datamanager.Palladion;
using torneTec.EIF.GUI.Library;
using TorneTec.Hbc.Data;
using TorneTec.Hbc.Data.Helpers.DataAccessor;
using TorneTec.Hbc.Data.Helpers.Misc;
using TorneTec.Hbc.Data.Helpers.ProgramState;
using TorneTec.Hbc.Data.Kernel;
using Xunit;

namespace Tests
{
    /// <summary>
    /// One Host is shared by all tests of the class. The constructor gives each test a new current
    /// application, so the views show only that test's objects.
    /// </summary>
    public class ViewTests : IClassFixture<Host>
    {
        /// <summary>
        /// The relation from an occurrence to its status objects. AddFunction links the failing
        /// occurrence's status through it.
        /// </summary>
        private const string StatusRelation = "torneTec_EIF_ConfigurationEntitiesTodSPACE_EIF_Cfg_Status";
        private readonly Host host;
        private DataModel model;

        /// <summary>Each test gets a new empty application, made current as New Project does it.</summary>
        public ViewTests(Host host)
        {
            this.host = host;
            // Replaced again by ANewCurrentApplicationResetsBothViews, so the field is not
            // readonly.
            model = NewApplication();
        }

        private GuiConfiguration Gui { get { return host.Gui; } }
        private Access Access { get { return model.Management; } }

        private DataModel NewApplication()
        {
            var m = new DataModel(DefaultModel.Version, DefaultModel.EntityTypes);
            // The new model is first registered as loaded, then made current inside a write
            // transaction scope. The browser and property tree then rebuild for it.
            Gui.ProgramState.AddLoadedAccessInstance(m.Management);
            using (new WriteTransactionScope(Gui.ProgramState))
            {
                Gui.ProgramState.CurrentAccessInstance = m.Management;
            }
            return m;
        }

        /// <summary>
        /// Sets the values the views read: Name as the first column, Flags as the second,
        /// IsDisabled, and IsValid, whose false value turns the row yellow. A null parent makes the
        /// object a top node of the hierarchy.
        /// </summary>
        private IObjectBase Add(string type, string name, uint flags, IObjectBase parent, bool valid = true)
        {
            IObjectBase o = model.CreateObject(type);
            model.SetValue(o, "Name", name);
            model.SetValue(o, "Flags", flags);
            model.SetValue(o, "IsDisabled", false);
            model.SetValue(o, "IsValid", valid);
            model.AddEdge(DefaultModel.HierarchyRelation, parent, o);
            return o;
        }

        /// <summary>A function with two occurrences: a moveable one and one with a status child of status 1.</summary>
        private IObjectBase[] AddFunction(string name)
        {
            IObjectBase f = Add(DefaultModel.FunctionType, name, 0, null);
            // Flags 2 together with IsMoveable true is what gives this row the 2 | 16 icon.
            IObjectBase moving = Add(DefaultModel.OccurrenceType, "Move", 2, f);
            // Flags 1, invalid, and with a status child of status 1. This gives the status-1 icon
            // and the yellow row.
            IObjectBase failing = Add(DefaultModel.OccurrenceType, "Fail", 1, f, false);
            model.SetValue(moving, "IsMoveable", true);
            IObjectBase status = model.CreateObject(DefaultModel.StatusType);
            model.SetValue(status, "Status", 1u);
            model.AddEdge(StatusRelation, failing, status);
            return new[] { f, moving, failing };
        }

        private TreeView<IObjectBase> Browser { get { return Dialog.Find<TreeView<IObjectBase>>(host.Form).FirstOrDefault(); } }
        private PropertyTreeView<QualifiedInstance> Properties { get { return Dialog.Find<PropertyTreeView<QualifiedInstance>>(host.Form).FirstOrDefault(); } }

        /// <summary>The rows of a tree, each before its children.</summary>
        internal static List<TreeNode> Nodes(TreeNodeCollection c)
        {
            // Pre-order: each node comes before its descendants, so Row finds a name at any depth.
            return c.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(Nodes(n.Nodes))).ToList();
        }

        /// <summary>The column texts of a row.</summary>
        internal static string[] Cells(TreeNode n) { return Regex.Split(n.Text.Trim(), @"\s{2,}"); }

        private TreeNode Row(string name) { return Nodes(Browser.Nodes).First(n => Cells(n)[0] == name); }

        /// <summary>
        /// Icons are compared by the colour of the pixel at (8, 8).
        /// </summary>
        private Color Pixel(Image image) { return ((Bitmap)image).GetPixel(8, 8); }

        private Color IconOf(TreeNode n) { return Pixel(Browser.ImageList.Images[n.ImageIndex]); }

        private void Select(params IObjectBase[] objects)
        {
            // The selection is the default change set of the current access; it is emptied, then
            // filled with the given objects.
            var set = (Set<IObjectBase>)Gui.GetDefaultChangeSet(Access);
            set.Clear();
            set.Add(objects);
        }

        private ContextMenuStrip ContextMenu()
        {
            var menu = new ContextMenuStrip();
            // Each filler adds its items to a new menu, as happens when the context menu opens.
            Browser.ContextMenuFillers.ForEach(f => f(Browser, menu));
            return menu;
        }

        private SimpleInterpreter Interpreter(params string[] configurations)
        {
            object sI;
            // The interpreter comes back through the out argument; the manager is not used here.
            Gui.CreateGUIConfigurationManager(configurations.ToList(), out sI);
            return (SimpleInterpreter)sI;
        }

        private static IFunction<string, object> Args(Access access)
        {
            // Args answer only the key "Access", with the given access, and null for any other
            // key.
            return new Function<string, object>(k => k == "Access" ? access : null);
        }

        private static void AddValueCommand(SimpleInterpreter sI, string name, object value)
        {
            // Registers a command that returns a fixed value, so XML can name that value as a
            // child element with a Role.
            sI.AddInterpreterFunctor(name, new DocumentedCommand(name) { CommandFunctor = node => value });
        }

        [Fact]
        public void BrowserShowsTheModelGroupedWithColumnsIconsAndTheAskedExpansion()
        {
            AddFunction("Gateway");
            // The browser has a single top row, "All Functions", with the functions below it.
            TreeNode top = Browser.Nodes.Cast<TreeNode>().Single();
            Assert.Equal("All Functions", Cells(top)[0]);
            TreeNode gateway = Row("Gateway"), occurrences = Row("Occurrences");
            Assert.Equal(new[] { "Gateway", "0" }, Cells(gateway));
            // Occurrences are gathered under an "Occurrences" group row inside their function. The
            // second column shows Flags.
            Assert.Equal(new[] { "Move", "2" }, Cells(occurrences.Nodes[0]));
            // The top row and the function rows are expanded; group rows stay collapsed.
            Assert.True(top.IsExpanded && gateway.IsExpanded);
            Assert.False(occurrences.IsExpanded);
            Assert.Equal(Pixel(Gui.GetIconFromDictionary("tornetec_eif_swmodule_function", 0, 0)), IconOf(gateway));
            // A group row takes the icon of its child type with the "group_" prefix.
            Assert.Equal(Pixel(Gui.GetIconFromDictionary("group_tornetec_eif_swmodule_occurrence", 0, 0)), IconOf(occurrences));

            // A function with no hierarchy edge never appears, while Router, once linked, is
            // listed after Gateway.
            model.SetValue(model.CreateObject(DefaultModel.FunctionType), "Name", "Unlinked");
            Add(DefaultModel.FunctionType, "Router", 0, null);
            Assert.Equal(new[] { "Gateway", "Router" }, Browser.Nodes[0].Nodes.Cast<TreeNode>().Select(n => Cells(n)[0]));
        }

        [Fact]
        public void IconsTakeTheMoveableBitAndTheStatusOfTheFirstStatusChild()
        {
            AddFunction("Gateway");
            string occurrence = "tornetec_eif_swmodule_occurrence";
            // IsMoveable adds 16 to the flags used for the icon, so Move shows the 2 | 16 icon and
            // not the plain flags-2 icon.
            Assert.Equal(Pixel(Gui.GetIconFromDictionary(occurrence, 2 | 16u, 0)), IconOf(Row("Move")));
            Assert.NotEqual(Pixel(Gui.GetIconFromDictionary(occurrence, 2, 0)), IconOf(Row("Move")));
            // The third icon argument comes from the status of the first status child, here 1.
            Assert.Equal(Pixel(Gui.GetIconFromDictionary(occurrence, 1, 1)), IconOf(Row("Fail")));
            Assert.NotEqual(Pixel(Gui.GetIconFromDictionary(occurrence, 1, 0)), IconOf(Row("Fail")));
        }

        [Fact]
        public void RowsWithAFalseBoolPropertyAreYellowUnlessSelectedAndFollowTheirValue()
        {
            IObjectBase[] f = AddFunction("Gateway");
            Assert.Equal(Color.Yellow, Row("Fail").BackColor);
            Assert.NotEqual(Color.Yellow, Row("Move").BackColor);
            int raised = 0;
            // Counts the Changed events of the row appearance, so the test can check that one
            // value change raises exactly one.
            VoidFunctor<object, PropertyChangedEventArgs<Pair<int, IObjectBase>, VoidFunctor<IAppearance>>> count = (s, e) => raised++;
            Browser.RowAppearance.Changed += count;
            model.SetValue(f[1], "IsValid", false);
            Browser.RowAppearance.Changed -= count;
            Assert.Equal(1, raised);
            Assert.Equal(Color.Yellow, Row("Move").BackColor);
            // Once Move is selected, its appearance getter returns null, so no yellow is painted,
            // while the unselected Fail still gets an appearance.
            Select(f[1]);
            Assert.Null(Browser.RowAppearance.GetterFunction.Apply(new Pair<int, IObjectBase>(2, f[1])));
            Assert.NotNull(Browser.RowAppearance.GetterFunction.Apply(new Pair<int, IObjectBase>(2, f[2])));
            model.SetValue(f[2], "IsValid", true);
            // Setting IsValid back to true removes the yellow from the row.
            Assert.NotEqual(Color.Yellow, Row("Fail").BackColor);
        }

        [Fact]
        public void DisableSetsIsDisabledOfTheSelectionInOneNamedTransactionThenEnableIsOffered()
        {
            IObjectBase[] f = AddFunction("Gateway");
            // With nothing selected, the context menu has no items.
            Assert.Empty(ContextMenu().Items);
            Select(f[1], f[2]);
            ToolStripItem item = ContextMenu().Items.Cast<ToolStripItem>().Single();
            Assert.Equal("Disable", item.Text);
            var history = ((ProgramState)Gui.ProgramState).GetHistory(Access);
            int before = history.Count;
            // The click disables both selected objects in a single history entry whose name starts
            // with the given text.
            item.PerformClick();
            Assert.Equal(before + 1, history.Count);
            Assert.StartsWith("Enable/Disable Elements", history.Current.Name);
            Assert.All(f.Skip(1), o => Assert.True(model.Management.DataAspect.GetDataAccessor<bool>("IsDisabled").GetValue(o)));
            // After disabling, the same menu offers Enable instead, and the property tree shows
            // the new value.
            Assert.Equal("Enable", ContextMenu().Items[0].Text);
            Assert.Contains("IsDisabled: True", Nodes(Properties.Nodes).Select(n => n.Text));
        }

        private TreeNode PropertyRow(string caption)
        {
            // Property rows read "Caption: value"; Single fails if the caption is missing or
            // appears twice.
            return Nodes(Properties.Nodes).Single(n => n.Text.StartsWith(caption + ": "));
        }

        /// <summary>
        /// Reads a public field of the row's Tag by reflection.
        /// </summary>
        private static object RowPart(TreeNode n, string field) { return n.Tag.GetType().GetField(field).GetValue(n.Tag); }

        [Fact]
        public void PropertyTreeShowsTheSelectionAndEditsInsideTheColumnTransactionButNotTheAtProperty()
        {
            IObjectBase[] f = AddFunction("Gateway");
            new PropertyTreeViewHelper(null); // another host's helper leaves the property tree its manager
            Select(f[1]);
            // The selected object's values are listed in the order they were set, followed by the
            // read-only @EntityTypeName row.
            Assert.Equal(new[] { "Name: Move", "Flags: 2", "IsDisabled: False", "IsValid: True",
                                 "@EntityTypeName: " + DefaultModel.OccurrenceType }, Properties.Nodes.Cast<TreeNode>().Select(n => n.Text));
            TreeNode name = PropertyRow("Name"), type = PropertyRow("@EntityTypeName");
            var column = (torneTec.Common.Foundation.BasicDataStructures.Column.IColumn<IGenericObject>)RowPart(name, "Column");
            var history = ((ProgramState)Gui.ProgramState).GetHistory(Access);
            int before = history.Count;
            // A write through the row's column adds one history entry and renames the row in the
            // browser too.
            column.SetValue((IGenericObject)name.Tag, "Moved");
            Assert.Equal(before + 1, history.Count);
            Assert.Equal("Name: Moved", PropertyRow("Name").Text);
            Assert.NotNull(Row("Moved"));
            var typeColumn = (torneTec.Common.Foundation.BasicDataStructures.Column.IColumn<IGenericObject>)RowPart(type, "Column");
            // The @ property refuses to be set, and SetValue leaves its value as it was.
            Assert.False(typeColumn.CanSet((IGenericObject)type.Tag));
            typeColumn.SetValue((IGenericObject)type.Tag, "Other");
            Assert.Equal("@EntityTypeName: " + DefaultModel.OccurrenceType, PropertyRow("@EntityTypeName").Text);
        }

        [Fact]
        public void ANewCurrentApplicationResetsBothViews()
        {
            AddFunction("Gateway");
            PropertyTreeView<QualifiedInstance> old = Properties;
            new ExtendedTreeViewHelper(null); // another host's helper leaves the browser its manager
            // Making a new application current empties the browser and replaces the property tree
            // control. Both then follow the new model.
            model = NewApplication();
            Assert.Empty(Browser.Nodes);
            Assert.NotSame(old, Properties);
            IObjectBase router = Add(DefaultModel.FunctionType, "Router", 0, null);
            Assert.NotNull(Row("Router"));
            Select(router);
            Assert.Equal("Name: Router", Properties.Nodes[0].Text);
        }

        [Fact]
        public void GroupsCompareByParentIdentifierAndNameOtherObjectsByThemselves()
        {
            IObjectBase[] f = AddFunction("Gateway");
            var comparer = ExtendedTreeViewHelper.GetTreeValueComparer();
            var a = new Group<object>(null, f[0], f.Skip(1), "Occurrences", "G");
            var b = new Group<object>(null, f[0], new IObjectBase[0], "Occurrences", "G");
            // Groups match on parent and name alone; their children do not count, and equal groups
            // hash alike.
            Assert.True(comparer.Equals(a, b));
            Assert.Equal(comparer.GetHashCode(a), comparer.GetHashCode(b));
            Assert.False(comparer.Equals(a, new Group<object>(null, f[0], f.Skip(1), "Other", "G")));
            Assert.False(comparer.Equals(a, new Group<object>(null, f[1], f.Skip(1), "Occurrences", "G")));
            // Objects that are not groups are equal only to themselves.
            Assert.True(comparer.Equals(f[1], f[1]));
            Assert.False(comparer.Equals(f[1], f[2]));
        }

        [Fact]
        public void GroupComparerKeepsExcludedAndLibrarylessTypesUngrouped()
        {
            var comparer = (IEqualityComparer<object>)Interpreter().Interpret(
                "<CompareGroupChildrenInConfigurationView><StringNTuple Role='ExcludeFromGrouping' Values='"
                + DefaultModel.FunctionType + "'/></CompareGroupChildrenInConfigurationView>");
            // For the excluded type and for the status type, the comparer reports equal to null.
            // The excluded type is not equal even to itself, whereas the occurrence type equals
            // itself but not null.
            Assert.True(comparer.Equals(DefaultModel.FunctionType, null));
            Assert.False(comparer.Equals(DefaultModel.FunctionType, DefaultModel.FunctionType));
            Assert.True(comparer.Equals(DefaultModel.StatusType, null));
            Assert.False(comparer.Equals(DefaultModel.OccurrenceType, null));
            Assert.True(comparer.Equals(DefaultModel.OccurrenceType, DefaultModel.OccurrenceType));
        }

        [Fact]
        public void GroupsNamedAfterTheirChildrenThroughTheGroupLibrary()
        {
            AddFunction("Gateway");
            object sI;
            // Builds a forest under the key Hierarchy.Test from the configuration hierarchy. Only
            // the first level is grouped, and each group is named after its children's entity
            // type.
            var manager = Gui.CreateGUIConfigurationManager(new List<string> { @"<AddForest Key='Hierarchy.Test'><GroupedForest>
                <RelationAccessor Role='Forest' Name='ConfigurationHierarchy' As='ForestFunctor'/>
                <CreateGroupFirstLevelOnly Role='GroupFunctor'/>
                <CreateGroupDepOnChildEntityName Role='CreateGroup' GroupIdentifier='Id'/></GroupedForest></AddForest>" }, out sI);
            // The key is looked up part by part, and the forest reads the access found in the
            // args.
            IForest<IObjectBase> forest = manager.GetForest1<IObjectBase>(new[] { "Hierarchy", "Test" }, Args(Access));
            var functions = (Group<object>)forest.TopNodes.Single();
            Assert.Equal("Functions", functions.Name);
            var occurrences = (Group<object>)forest.Children(forest.Children(functions).Single()).Single();
            Assert.Equal("Occurrences", occurrences.Name);
            // The group's parent is the Gateway function, and it equals a fresh group with the
            // same parent and name even without children.
            Assert.True(occurrences.Equals1(new Group<object>(null, functions.Children.Single(), new IObjectBase[0], "Occurrences", "Id")));
        }

        [Fact]
        public void SelectionSetGivesTheReadSetUnlessChangeSetIsAskedOfTheCurrentOrGivenAccess()
        {
            SimpleInterpreter sI = Interpreter();
            Access other = new DataModel(1, new string[0]).Management;
            AddValueCommand(sI, "Other", other);
            // With no attributes, SelectionSet gives the read set of the current access.
            // SetType='ChangeSet' gives the change set, and an Access child picks the read set of
            // that other access.
            Assert.Same(Gui.GetDefaultReadSet(Access), sI.Interpret("<SelectionSet/>"));
            Assert.Same(Gui.GetDefaultChangeSet(Access), sI.Interpret("<SelectionSet SetType='ChangeSet'/>"));
            Assert.Same(Gui.GetDefaultReadSet(other), sI.Interpret("<SelectionSet><Other Role='Access'/></SelectionSet>"));
            Assert.NotSame(Gui.GetDefaultReadSet(Access), Gui.GetDefaultReadSet(other));
        }

        [Fact]
        public void DataAccessorFormsFindTheirAccessFromArgsOrAnExplicitAccessChild()
        {
            IObjectBase[] f = AddFunction("Gateway");
            SimpleInterpreter sI = Interpreter();
            Access other = new DataModel(1, new string[0]).Management;
            AddValueCommand(sI, "This", Access);
            AddValueCommand(sI, "ItsArgs", Args(Access));
            var property = (Functor<IFunction<string, object>, IProperty<IObjectBase, object>>)sI.Interpret(
                "<DataAccessor Name='Name' As='PropertyFunctor' Transactioned='true' TransactionedShortDescription='Rename'/>");
            var history = ((ProgramState)Gui.ProgramState).GetHistory(Access);
            property(Args(Access)).SetterFunction.Apply(new Pair<IObjectBase, object>(f[0], "Router"));
            Assert.StartsWith("Rename", history.Current.Name);
            var accessor = (Functor<IFunction<string, object>, IDataAccessor<object>>)sI.Interpret("<DataAccessor Name='Name' As='DataAccessorFunctor'/>");
            Assert.Equal("Router", accessor(Args(Access)).GetValue(f[0]));
            // Without args, or with no As and no Args child, the result is a no-op accessor.
            Assert.IsType<NoOpDataAccessor<object>>(accessor(null));
            Assert.IsType<NoOpDataAccessor<object>>(sI.Interpret("<DataAccessor Name='Name'/>"));
            // An Args child resolves the access at once and gives a plain accessor.
            Assert.Equal("Router", ((IDataAccessor<object>)sI.Interpret("<DataAccessor Name='Name'><ItsArgs Role='Args'/></DataAccessor>")).GetValue(f[0]));
            var fixedAccess = (Functor<IFunction<string, object>, IDataAccessor<bool>>)sI.Interpret(
                "<BoolDataAccessor Name='IsValid' As='DataAccessorFunctor'><This Role='Access'/></BoolDataAccessor>");
            // An explicit Access child wins over the args given later, so the reads come from this
            // model even with other's args.
            Assert.False(fixedAccess(Args(other)).GetValue(f[2]));
            Assert.True(fixedAccess(Args(other)).GetValue(f[1]));
        }

        [Fact]
        public void RelationAccessorFormsFindTheirAccessFromArgsOrAnExplicitAccessChild()
        {
            IObjectBase[] f = AddFunction("Gateway");
            SimpleInterpreter sI = Interpreter();
            Access other = new DataModel(1, new string[0]).Management;
            AddValueCommand(sI, "This", Access);
            AddValueCommand(sI, "ItsArgs", Args(Access));
            var forest = (Functor<IFunction<string, object>, IForest<IObjectBase>>)sI.Interpret(
                "<RelationAccessor Name='ConfigurationHierarchy' As='ForestFunctor' Transactioned='true'/>");
            // The ForestFunctor reads from whichever access the args give; the other model is
            // empty.
            Assert.Equal(new[] { f[0] }, forest(Args(Access)).TopNodes);
            Assert.Empty(forest(Args(other)).TopNodes);
            var relation = (Functor<IFunction<string, object>, IRelationAccessor>)sI.Interpret(
                "<RelationAccessor Name='ConfigurationHierarchy' As='RelationAccessorFunctor'><This Role='Access'/></RelationAccessor>");
            // An Access child fixes the model, so the children of Gateway come from this model
            // despite other's args.
            Assert.Equal(f.Skip(1), relation(Args(other)).Children(f[0]));
            var now = (IRelationAccessor)sI.Interpret("<RelationAccessor Name='ConfigurationHierarchy'><ItsArgs Role='Args'/></RelationAccessor>");
            Assert.Equal(new[] { f[0] }, now.TopNodes);
        }

        [Fact]
        public void ConversionGivesBackTheSetOnlyWithinTheSameAccess()
        {
            var conversion = DragDropFunctors.StandardConversions;
            var set = new Set<IObjectBase>();
            var same = new Panel();
            var other = new Panel();
            AdditionalControlData.SetAdditionalData(same, "Access", Access);
            AdditionalControlData.SetAdditionalData(other, "Access", new DataModel(1, new string[0]).Management);
            // The set is wrapped for dragging with the access of the source control.
            object dragged = conversion.ConvertTo(same, set);
            Assert.Same(set, conversion.ConvertFrom<IObjectBase>(same, dragged));
            // Unwrapping gives the set back only on a control carrying the same access, and null
            // on a control with another access.
            Assert.Null(conversion.ConvertFrom<IObjectBase>(other, dragged));
            // A control with no access cannot start a conversion.
            Assert.Null(conversion.ConvertTo(new Panel(), set));
            // A set passed directly, not wrapped, is returned as it is, whatever the control's
            // access.
            Assert.Same(set, conversion.ConvertFrom<IObjectBase>(other, set));
        }
    }
}
