// Tests of the View, Export and Help menus, the filters and the name search, as the example host joins the library.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using torneTec.Common.TreeView;
using torneTec.EIF;
using torneTec.EIF.Datamanager.Palladion;
using torneTec.EIF.Dataobject.Definitions.SWModule;
using torneTec.EIF.GUI.Definitions;
using torneTec.EIF.GUI.Library;
using TorneTec.Hbc.Data;
using TorneTec.Hbc.Data.Kernel;
using Xunit;

namespace Tests
{
    /// <summary>Each test gets its own example window; what the host stand-ins print is captured.</summary>
    public class MenuTests : IDisposable
    {
        /// <summary>
        /// Every filter option at once. It is used as the allowed set of filters that may take any
        /// of the three options.
        /// </summary>
        private const FilterOptions All = FilterOptions.SHOW | FilterOptions.HIDE | FilterOptions.HIDE_WITH_CHILDREN;
        /// <summary>
        /// A fresh random folder under the temp path for each test. Dispose deletes it with
        /// everything in it.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly StringWriter printed = new StringWriter();
        private readonly TextWriter console = Console.Out;
        private Host host;

        /// <summary>
        /// The console is redirected before any host is started, so the very first lines printed
        /// are already captured.
        /// </summary>
        public MenuTests()
        {
            Directory.CreateDirectory(dir);
            Console.SetOut(printed);
        }

        /// <summary>
        /// Puts the original console writer back, disposes the host only if the test started one,
        /// and removes the temp folder recursively.
        /// </summary>
        public void Dispose()
        {
            Console.SetOut(console);
            if (host != null) host.Dispose();
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Uses a new HostTool unless the test passes its own. The optional filters go to the Host
        /// unchanged. The returned Gui is also kept on host for the helpers below.
        /// </summary>
        private GuiConfiguration Start(HostTool tool = null, Dictionary<object, object> filters = null)
        {
            host = new Host(tool ?? new HostTool(), filters);
            return host.Gui;
        }

        /// <summary>A project folder that holds no project file yet: opening it loads the host's default library.</summary>
        private void OpenProject()
        {
            // The folder name P is what the main window title shows. For example, the export test
            // expects "Project: P" in it.
            host.Gui.OpenProject(dir + "\\P\\Project.EIFP");
        }

        /// <summary>The item of a main menu, its drop-down built afresh as when it opens.</summary>
        private ToolStripItem Item(string menu, string text)
        {
            // Single throws when the menu is missing or duplicated, so a renamed menu fails the
            // test at once.
            var m = (ToolStripMenuItem)host.Form.MainMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == menu);
            // Showing and hiding the drop-down makes it rebuild its items. Without this, Enabled
            // and Text could still reflect the state from before the last action.
            m.ShowDropDown();
            m.HideDropDown();
            // A prefix match, so callers can pass "Filter", "Configure" or "About" without the
            // full item text. More than one match makes Single throw.
            return m.DropDownItems.Cast<ToolStripItem>().Single(i => i.Text.StartsWith(text));
        }

        private ToolStripItem Indicator()
        {
            // The filter indicator is the third item of the only tool strip that is not the menu
            // strip. Tests read its Text ("Filter: on" or "Filter: off") and its ToolTipText.
            return host.Form.Controls.OfType<ToolStrip>().Single(s => !(s is MenuStrip)).Items[2];
        }

        private object Field(string name)
        {
            // Reads a private instance field of the library's GuiConfiguration by reflection, so
            // the tests can inspect caches. GetField returns null for a name that does not exist,
            // and the call then fails with a NullReferenceException rather than a clear message.
            return typeof(GuiConfiguration).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(host.Gui);
        }

        /// <summary>What the name-search relation holds, as name paths from its top nodes.</summary>
        private List<string> Found()
        {
            // The "as" cast gives null when no search is active, and Found then fails. It is only
            // called while a name search relation exists.
            var relation = host.Gui.GetFilterRelation() as IRelationAccessor;
            IDataAccessor<string> name = ((Access)host.Gui.GetManagementAccess()).DataAspect.GetDataAccessor<string>("Name");
            var paths = new List<string>();
            // The delegate is declared as null first so the lambda can call itself recursively.
            Action<IObjectBase, string> add = null;
            add = (o, path) =>
            {
                // Depth-first and parents first. A node's path is its ancestors' names joined by
                // "/", so a child of Main gives "Main/Cycle.10ms[1]".
                paths.Add(path + name.GetValue(o));
                foreach (IObjectBase c in relation.Children(o)) add(c, path + name.GetValue(o) + "/");
            };
            foreach (IObjectBase top in relation.TopNodes) add(top, "");
            return paths;
        }

        /// <summary>
        /// The first tree view found anywhere in the main form is taken as the object browser.
        /// </summary>
        private TreeView<IObjectBase> Browser { get { return Dialog.Find<TreeView<IObjectBase>>(host.Form).First(); } }

        /// <summary>The names of the rows the browser holds, in their order.</summary>
        private List<string> Rows()
        {
            return ViewTests.Nodes(Browser.Nodes).Select(n => ViewTests.Cells(n)[0]).ToList();
        }

        [Fact]
        public void FilterDialogListsEachFilterWithItsIconStripAndTheOptionsItAllows()
        {
            Start();
            // Calls covers two flags, so its icon strip in the grid is 32 pixels wide, against 16
            // pixels for the single-flag filters below.
            var calls = new FilterObj(Occurrence.Flags.FUNCTION_CALL | Occurrence.Flags.STATIC, "Calls", FilterOptions.SHOW, All);
            var inline = new FilterObj(Occurrence.Flags.INLINE, "Inline", FilterOptions.HIDE, FilterOptions.SHOW | FilterOptions.HIDE);
            var external = new FilterObj(Occurrence.Flags.EXTERN, "Extern", FilterOptions.HIDE_WITH_CHILDREN, FilterOptions.SHOW | FilterOptions.HIDE);
            var filters = new Dictionary<object, object> { { 1, calls }, { 2, inline }, { 3, external } };
            using (var dialog = new FilterDialog(filters, host.Gui))
            {
                DataGridView grid = dialog.Controls.OfType<DataGridView>().Single();
                DataGridViewRow[] rows = grid.Rows.Cast<DataGridViewRow>().ToArray();
                // Column 0 holds the icon strip, column 1 the filter name and column 2 the option
                // combo box.
                Assert.Equal(new[] { "Calls", "Inline", "Extern" }, rows.Select(r => r.Cells[1].Value));
                Assert.Equal(new[] { 32, 16, 16 }, rows.Select(r => ((System.Drawing.Bitmap)r.Cells[0].Value).Width));
                // A filter that allows all options offers three texts. One that allows only SHOW
                // and HIDE offers just "Show" and "Hide".
                Assert.Equal(new[] { "Show", "Hide including children", "Hide and show children" },
                             ((DataGridViewComboBoxCell)rows[0].Cells[2]).Items.Cast<string>());
                Assert.Equal(new[] { "Show", "Hide" }, ((DataGridViewComboBoxCell)rows[1].Cells[2]).Items.Cast<string>());
                // An option the filter does not allow is shown as its hide option.
                Assert.Equal(new[] { "Show", "Hide", "Hide including children" }, rows.Select(r => r.Cells[2].Value));

                // Editing a cell writes straight into the FilterObj, with no OK needed. In the
                // three-option list, "Hide including children" stands for HIDE.
                rows[0].Cells[2].Value = "Hide including children";
                rows[1].Cells[2].Value = "Show";
                Assert.Equal(FilterOptions.HIDE, calls.Show);
                Assert.Equal(FilterOptions.SHOW, inline.Show);
            }
        }

        [Fact]
        public void FilterDialogOkAppliesThePickedOptionToTheIndicatorTheOptionsPerFlagAndTheBrowserCancelChangesNothing()
        {
            var calls = new FilterObj(Occurrence.Flags.FUNCTION_CALL | Occurrence.Flags.STATIC, "Calls", FilterOptions.SHOW, All);
            var inline = new FilterObj(Occurrence.Flags.INLINE, "Inline", FilterOptions.SHOW, FilterOptions.SHOW | FilterOptions.HIDE);
            var external = new FilterObj(Occurrence.Flags.EXTERN, "Extern", FilterOptions.SHOW, All);
            var filters = new Dictionary<object, object> { { 1, calls }, { 2, inline }, { 3, external } };
            Start(null, filters);
            OpenProject();
            // Opens View > Filter, which is modal, and answers it. The Inline row (row 1) gets the
            // given option, then the given button is pressed.
            Action<string, string> pickForInline = (option, button) => Dialog.Answer(Item("View", "Filter").PerformClick, d =>
            {
                Dialog.Find<DataGridView>(d).Single().Rows[1].Cells[2].Value = option;
                Dialog.Press(d, button);
            });
            pickForInline("Hide", "OK");
            // Cancel must leave the Hide chosen by the earlier OK in force. The asserts below
            // check that ReadInputs, the inline occurrence, stays out of the browser.
            pickForInline("Show", "Cancel");
            // The two "Cycle" rows are the occurrence under Scheduler and the Cycle function
            // itself. CanSend is listed although its IsValid is false.
            Assert.Equal(new[] { "All Functions", "Scheduler", "Occurrences", "Init", "Cycle", "Cycle", "Occurrences", "CanSend" }, Rows());
            Assert.Equal("Filter: on", Indicator().Text);
            // The tooltip names the filters that still show objects. Inline, now hidden, is left
            // out.
            Assert.Equal("Standard Filter: Calls, Extern", Indicator().ToolTipText);
            // Filters are keyed per single flag: the two-flag Calls filter contributes both
            // FUNCTION_CALL and STATIC, so there are four entries.
            var perFlag = (Dictionary<Occurrence.Flags, FilterOptions>)host.Gui.GetFilters();
            Assert.Equal(FilterOptions.SHOW, perFlag[Occurrence.Flags.STATIC]);
            Assert.Equal(FilterOptions.HIDE, perFlag[Occurrence.Flags.INLINE]);
            Assert.Equal(4, perFlag.Count);

            // SetFilters applies the filter objects directly, without the dialog.
            calls.Show = external.Show = FilterOptions.HIDE_WITH_CHILDREN;
            host.Gui.SetFilters(filters);
            // With every filter hiding, the tooltip switches to this message instead of naming
            // filters.
            Assert.Equal("Standard Filter: All objects are filtered out!", Indicator().ToolTipText);
            // perFlag is the dictionary fetched before SetFilters. This assert passes only because
            // SetFilters updates that same dictionary in place.
            Assert.Equal(FilterOptions.HIDE_WITH_CHILDREN, perFlag[Occurrence.Flags.FUNCTION_CALL]);

            calls.Show = external.Show = FilterOptions.SHOW;
            // Once all filters show again, the indicator goes off with an empty tooltip and the
            // inline occurrence returns.
            pickForInline("Show", "OK");
            Assert.Equal("Filter: off", Indicator().Text);
            Assert.Equal("", Indicator().ToolTipText);
            Assert.Contains("ReadInputs", Rows());
        }

        [Fact]
        public void NameSearchHoldsTheNamesMatchingFromTheStartWithTheirAncestors()
        {
            GuiConfiguration gui = Start();
            var model = (DataModel)((Access)gui.GetManagementAccess()).DataAspect;
            // Objects are added straight to the management model with no project open. The search
            // works on whatever the model holds.
            Func<string, IObjectBase, IObjectBase> add = (name, parent) =>
            {
                IObjectBase o = model.CreateObject(DefaultModel.FunctionType);
                model.SetValue(o, "Name", name);
                model.AddEdge(DefaultModel.HierarchyRelation, parent, o);
                return o;
            };
            IObjectBase main = add("Main", null);
            add("Cycle.10ms[1]", main);
            add("Cycle_10ms[1]", main);
            add("ACycle.10ms[1]", null);
            add("Idle", main);
            add("Idle(2)", main);

            // False means case-insensitive, so "cycle" matches "Cycle". The "." is literal and "*"
            // matches any run. Cycle_10ms[1] fails on the underscore, and ACycle.10ms[1] fails
            // because the pattern must match from the start of the name.
            gui.SetFilters("cycle.10*[1]", false);
            // Main is included only as the ancestor of the hit, not as a match itself.
            Assert.Equal(new[] { "Main", "Main/Cycle.10ms[1]" }, Found());
            Assert.Equal(new[] { "All Functions", "Main", "Cycle.10ms[1]" }, Rows());
            Assert.Equal("Filter: on", Indicator().Text);
            // An empty pattern removes the search altogether: the relation becomes null and the
            // indicator goes off.
            gui.SetFilters("", false);
            // Unfiltered rows keep insertion order: Main's children first, then the second
            // top-level object, ACycle.10ms[1].
            Assert.Equal(new[] { "All Functions", "Main", "Cycle.10ms[1]", "Cycle_10ms[1]", "Idle", "Idle(2)", "ACycle.10ms[1]" }, Rows());
            Assert.Null(gui.GetFilterRelation());
            Assert.Equal("Filter: off", Indicator().Text);
            // "10ms" appears only inside names, never at their start, so only the root row is
            // left.
            gui.SetFilters("10ms", false);
            Assert.Equal(new[] { "All Functions" }, Rows());
            gui.SetFilters("idle", false);
            Assert.Equal(new[] { "All Functions", "Main", "Idle", "Idle(2)" }, Rows());
            // A search result is shown expanded from the root.
            Assert.True(Browser.Nodes[0].IsExpanded);
            // "(" is taken literally, so "idle(" matches Idle(2) but not Idle.
            gui.SetFilters("idle(", false);
            Assert.Equal(new[] { "All Functions", "Main", "Idle(2)" }, Rows());
        }

        [Fact]
        public void NameSearchKeepsOneRegexPerPatternRebuildsItOnACaseSwitchAndClearsBothCachesPastThirty()
        {
            GuiConfiguration gui = Start();
            // regexCache maps each pattern to its compiled Regex. regexRelCache holds the
            // relations built for them.
            var regexes = (Dictionary<string, Regex>)Field("regexCache");
            var relations = (IDictionary)Field("regexRelCache");
            gui.SetFilters("a.b*[1]", false);
            Regex first = regexes["a.b*[1]"];
            // The pattern becomes a regex anchored only at its start. For example, "a.b*[1]"
            // becomes ^a\.b.*\[1]: the dot and bracket are escaped and "*" becomes ".*".
            Assert.Equal("^a\\.b.*\\[1]", first.ToString());
            Assert.Equal(RegexOptions.IgnoreCase, first.Options & RegexOptions.IgnoreCase);
            object relation = gui.GetFilterRelation();
            gui.SetFilters("x", false);
            gui.SetFilters("a.b*[1]", false);
            // Returning to an earlier pattern reuses both the cached Regex and the relation built
            // for it, not new ones.
            Assert.Same(first, regexes["a.b*[1]"]);
            Assert.Same(relation, gui.GetFilterRelation());

            // True makes the search case-sensitive. The cached Regex for the same pattern is
            // replaced by one without IgnoreCase.
            gui.SetFilters("a.b*[1]", true);
            Assert.Equal(RegexOptions.None, regexes["a.b*[1]"].Options & RegexOptions.IgnoreCase);

            // Stops at 31 cached regexes: "a.b*[1]" plus p0 to p29.
            for (int i = 0; regexes.Count <= 30; i++) gui.SetFilters("p" + i, false);
            // The relation of the regex the case switch replaced stays until the caches are cleared.
            Assert.Equal(32, relations.Count);
            // A new pattern arriving while more than 30 regexes are cached clears both caches
            // first. Only "last" and its relation remain.
            gui.SetFilters("last", false);
            Assert.Equal(new[] { "last" }, regexes.Keys);
            Assert.Equal(1, relations.Count);
        }

        [Fact]
        public void AfterClosingTheProjectTheSameSearchLooksAtTheNewModel()
        {
            GuiConfiguration gui = Start();
            // Opening the project loads the default library, which contains a Scheduler function.
            OpenProject();
            gui.SetFilters("sched", false);
            Assert.Contains("Scheduler", Found());
            gui.SetFilters("", false);
            Item("File", "Close Project").PerformClick();
            // The same pattern after Close Project must not return results from the closed model.
            // The empty result shows the search ran against the new model.
            gui.SetFilters("sched", false);
            Assert.Empty(Found());
        }

        [Fact]
        public void ExportMenuFollowsTheOpenProjectTheExporterAndBlockedOperations()
        {
            Start();
            // With no project open, both export items are disabled.
            Assert.False(Item("Export", "Configure").Enabled);
            Assert.False(Item("Export", "Perform").Enabled);
            OpenProject();
            // Perform stays disabled after opening until Configure has been run for this tool.
            Assert.False(Item("Export", "Perform").Enabled);
            Item("Export", "Configure").PerformClick();
            // The owner's title reads "Example Host" followed by the project folder name P.
            Assert.Contains("[EXPORT] configured with HostTool for 'Example Host    Project: P'", printed.ToString());
            Item("Export", "Perform").PerformClick();
            Assert.Contains("[EXPORT] performed with HostTool", printed.ToString());

            // Sets the library's private blockOperations flag by reflection. While it is set, both
            // export items are disabled even though a project is open and configured.
            typeof(GuiConfiguration).GetField("blockOperations", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(host.Gui, true);
            Assert.False(Item("Export", "Configure").Enabled);
            Assert.False(Item("Export", "Perform").Enabled);
        }

        [Fact]
        public void HelpMenuItemsAskTheHelpForTheirTopic()
        {
            Start();
            foreach (string item in new[] { "Contents", "Search", "Using torneTec HelpDesk" })
            {
                Item("Help", item).PerformClick();
                // With no project open, the main window title is just "Example Host", and that is
                // what the help call reports as its owner.
                Assert.Contains("[HELP] " + item + " (from 'Example Host')", printed.ToString());
            }
        }

        [Fact]
        public void HelpButtonsOfTheFilterAndSaveAsDialogsGiveTheFormsHelpId()
        {
            Start();
            // Both dialogs are created by the test itself, and "using" disposes each after its
            // round.
            foreach (Form dialog in new Form[] { new FilterDialog(new Dictionary<object, object>(), host.Gui), new SaveAsProject(dir, "P") })
            {
                using (dialog)
                {
                    // Shown non-modally, so the Help click and the title check can run without a
                    // dialog answerer.
                    dialog.Show();
                    dialog.Controls.OfType<Button>().Single(b => b.Text == "Help").PerformClick();
                    // The help id each dialog passes is the GUID of its own form type.
                    Assert.Contains("[HELP] Topic " + dialog.GetType().GUID + " (from '" + dialog.Text + "')", printed.ToString());
                    Assert.NotEqual(Guid.Empty, dialog.GetType().GUID);
                }
            }
        }

        [Fact]
        public void SetDebugFlagsShowsTheCurrentFlagsAndSetsTheTypedOnesUnlessCancelled()
        {
            Start();
            host.Tool.SetDebugFlags(new List<string> { "Old" });
            string shown = null;
            // Two rounds on the same menu item: the first is confirmed with OK, the second
            // cancelled.
            foreach (string button in new[] { "OK", "Cancel" })
            {
                Dialog.Answer(Item("Help", "Set Debug Flags").PerformClick, d =>
                {
                    TextBox box = Dialog.Find<TextBox>(d).Single();
                    // Keeps only the text of the first round, before any flags were changed. The
                    // second round would show the flags the first one set.
                    shown = shown ?? box.Text;
                    // After OK, the text is split at commas and trimmed into two flags. "Dropped"
                    // is typed only in the cancelled round and must never appear.
                    box.Text = button == "OK" ? "GUI.Library.Import, Other" : "Dropped";
                    Dialog.Press(d, button);
                });
            }
            Assert.Equal("Old", shown);
            Assert.Equal(new[] { "GUI.Library.Import", "Other" }, host.Tool.GetDebugFlags());
        }

        [Fact]
        public void DisclaimerItemFlipsTheSettingInTheLibrarysSettingsFileAndItsText()
        {
            Start();
            // Writes the library's settings file under the local application data folder. That
            // file is then found by its content, since its exact location comes from the library.
            GuiConfiguration.SaveRootDirectories(new List<string> { dir }, dir);
            string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // Single requires exactly one settings file holding the test's folder, as written by
            // FixPath, as element text.
            string file = Directory.GetFiles(local, "ECUIFManagerSettings.xml", SearchOption.AllDirectories)
                .Single(f => File.ReadAllText(f).Contains(">" + GuiConfiguration.FixPath(dir) + "<"));
            foreach (string now in new[] { "Disable", "Enable" })
            {
                // Each click is answered by pressing OK in the dialog that opens. The item text
                // alternates with the current setting.
                Dialog.Answer(Item("Help", now + " Show Disclaimer Dialog").PerformClick, "OK");
                var settings = new XmlDocument();
                settings.Load(file);
                // bool.ToString gives "False" after Disable and "True" after Enable.
                Assert.Equal((now == "Enable").ToString(), settings.SelectSingleNode("/torneTec/General/ShowDisclaimer").InnerText);
            }
            // After Enable, the menu offers Disable again, so the item text follows the stored
            // setting.
            Assert.NotNull(Item("Help", "Disable Show Disclaimer Dialog"));
        }

        [Fact]
        public void AboutOpensTheHostsAboutBox()
        {
            Start();
            string title = null;
            // The About box comes from HostTool. Its title is "About " followed by the running
            // assembly's name.
            Dialog.Answer(Item("Help", "About").PerformClick, d =>
            {
                title = d.Text;
                Dialog.Press(d, "OK");
            });
            Assert.StartsWith("About ", title);
        }
    }
}
