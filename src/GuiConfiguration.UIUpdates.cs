/*
 * Maps the filter and search state to the toolbar and the configuration tree, and builds the
 * menus. UpdateListForRelations derives the per-bit filter table and the toolbar text from
 * filterList. The name search text is turned into a cached anchored Regex and, through it, a
 * cached relation accessor on the management access. The menu section registers the top-level
 * menus with drop-down builders. The item builders read blockOperations and savedProjectPath to
 * enable or disable each entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

using torneTec.EIF.GUI.Definitions;
using torneTec.EIF.GUI.Definitions.Interfaces;
using torneTec.EIF.Messages.Definitions;
using torneTec.EIF.Datamanager;
using torneTec.EIF.Importer.Definitions;

using torneTec.EIF.Datamanager.Palladion;
using torneTec.EIF.Tools;

using torneTec.Common.Foundation.GUIDataStructures.ViewController;
using torneTec.Common.Foundation.GUIDataStructures.Menus;
using torneTec.Common.Foundation.GUIInterfaces;

using TorneTec.Hbc.Data;
using TorneTec.Hbc.Data.Kernel;
using TorneTec.Hbc.Data.Kernel.Serialization;
using System.Runtime.InteropServices;

namespace torneTec.EIF.GUI.Library
{
    public partial class GuiConfiguration
    {

        /// <summary>
        /// Display all currently filtered entity types in the ToolStrip
        /// </summary>
        private void UpdateListForRelations()
        {
            // Rebuilds filterListForRelations from filterList and sets the toolbar filter icon and
            // tooltip. For filters A shown, B hidden, C shown, the text is "Standard Filter: A,
            // C". When all are hidden, it reports that all objects are filtered out. When none are
            // hidden, the text is empty.
            bool somethings_filtered = false;
            string filter_text = "";

            filterListForRelations.Clear();
            object value = null;
            foreach (var key in filterList.Keys)
            {
                if (filterList.TryGetValue(key, out value))
                {
                    FilterObj filterObj = (FilterObj)value;
                    if (filterObj.Show != FilterOptions.SHOW)
                    {
                        // Filtering is activated -> change filter icon
                        somethings_filtered = true;
                    }
                    else
                    {
                        // Append entity type name
                        filter_text += filterObj.DisplayName + ", ";
                    }
                    AddToListForRelations(filterObj.Name, filterObj.Show);
                }
            }

            // If nothing is filtered, remove entities, ...
            if (!somethings_filtered)
            {
                // Names are listed only when something is hidden; with every filter shown, the
                // tooltip stays empty.
                filter_text = "";
            }

            // ... truncate ", " at end and add go for ToolTip
            if (!String.IsNullOrEmpty(filter_text))
            {
                // Removes the trailing ", " left by the loop.
                filter_text = defaultStandardFilterText + filter_text.Substring(0, filter_text.Length - 2);
            }
            else if (somethings_filtered)
            {
                // If all entities are filtered out, inform the user
                filter_text = defaultStandardFilterText + "All objects are filtered out!";
            }

            // Check if filterBufferForRelations is not empty
            if (!String.IsNullOrEmpty(filterBufferForRelations))
            {
                // A non-empty search text also turns the icon on, even though the tooltip text may
                // be empty.
                somethings_filtered = true;
            }
            ifmainGUI.SetToolStripFilterIcon(somethings_filtered, filter_text);
            
        }

        /// <summary>
        /// Adds/updates new/changed key-values-pair to an inverse dictionary of the main filter dictionary
        /// </summary>
        /// <param name="filterType">The hidden/shown entity type</param>
        /// <param name="show">The showing property</param>
        private void AddToListForRelations(Dataobject.Definitions.SWModule.Occurrence.Flags filterType, FilterOptions show)
        {

            // Splits a filter's flags into the named non-zero enum values it contains, each stored
            // with the filter's show option. Add throws if an earlier filter already stored the
            // same value, so no two filters may share a value.
            List <Dataobject.Definitions.SWModule.Occurrence.Flags> flagsEnum = new List<Dataobject.Definitions.SWModule.Occurrence.Flags>(
                Enum.GetValues(typeof(Dataobject.Definitions.SWModule.Occurrence.Flags)) as Dataobject.Definitions.SWModule.Occurrence.Flags[]);

            flagsEnum.Remove((Dataobject.Definitions.SWModule.Occurrence.Flags)0);
            foreach (var flag in flagsEnum)
            {
                if ((flag & filterType) == flag)
                {
                    filterListForRelations.Add(flag, show);
                }
            }
        }

        
        /// <summary>
        /// Returns the named-children relation for the current search text, or null when the text
        /// is empty. The relation is created once per Regex instance on the management access, with
        /// Handle and the Regex as arguments.
        /// </summary>
        private IRelationAccessor GetFromRegexRelationCache()
        {
            System.Text.RegularExpressions.Regex regex = GetFromRegexCache();
            if (regex == null)
            {
                return null;
            }
            IRelationAccessor result = null;
            if (!regexRelCache.TryGetValue(regex, out result))
            {
                result = dataManagement.DataAspect.GetRelationAccessor(
                                    "torneTec_EIF_Datahandler_ACM_HasNamedChildren",
                                    Handle, regex);
                regexRelCache.Add(regex, result);
            }
            return result;
        }


        /// <summary>
        /// Returns the Regex for the current search text, building it on first use. A cached Regex
        /// whose case mode no longer matches is replaced. Its relation stays in regexRelCache under
        /// the old instance until the caches are cleared.
        /// </summary>
        private System.Text.RegularExpressions.Regex GetFromRegexCache()
        {
            System.Text.RegularExpressions.Regex result = null;
            if (String.IsNullOrEmpty(filterBufferForRelations))
            {
                return null;
            }
            if (!regexCache.TryGetValue(filterBufferForRelations, out result))
            {
                result = AddToRegexCache(); // create new regex and store in dictionary
            }
            else if (!((result.Options & System.Text.RegularExpressions.RegexOptions.IgnoreCase) == System.Text.RegularExpressions.RegexOptions.IgnoreCase) != filterBufferForRelationsCaseSensitive)
            {
                regexCache.Remove(filterBufferForRelations);
                result = AddToRegexCache();
            }
            return result;
        }

        private System.Text.RegularExpressions.Regex AddToRegexCache()
        {
            // Once more than 30 patterns are cached, both caches are emptied together, because
            // regexRelCache is keyed by these Regex instances.
            if (regexCache.Count > 30)
            {
                regexCache.Clear();
                regexRelCache.Clear();
            }
            System.Text.RegularExpressions.Regex result = null;

            // Set compiled to true, because we cache this regex. In this case we pay the higher cost of compilation
            // for one time only and use the faster execution for all usages of the regex.
            string pattern = System.Text.RegularExpressions.Regex.Escape(filterBufferForRelations);
            // Turns a wildcard pattern into an anchored regex: "a*.b" becomes "^a.*\.b". Only the
            // start is anchored, so this is a prefix match; every other character matches itself.
            pattern = pattern.Replace("\\*", ".*");
            pattern = "^" + pattern;

            if (filterBufferForRelationsCaseSensitive)
            {
                result = new System.Text.RegularExpressions.Regex(pattern, System.Text.RegularExpressions.RegexOptions.Compiled);
            }
            else
            {
                // it's much faster to do the regex compare than do this ToLower perform
                result = new System.Text.RegularExpressions.Regex(pattern, System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            }

            // Keyed only by the text; the case mode is checked on lookup in GetFromRegexCache.
            regexCache.Add(filterBufferForRelations, result);
            return result;
        }

        /// <summary>
        /// Repopulates the configuration tree under a wait cursor after clearing the main GUI
        /// search buffer. It does nothing until SetConfigurationVisibleTreeCtrl has supplied a
        /// tree.
        /// </summary>
        private void RefillConfigTrees()
        {
            if (configTreeViewCtrl != null)
            {
                ifmainGUI.ClearSearchBuffer();
                torneTec.Common.TreeView.TreeView<IObjectBase> tree = (torneTec.Common.TreeView.TreeView<IObjectBase>)configTreeViewCtrl;
                mainForm.Cursor = Cursors.WaitCursor;
                tree.Repopulate();
                mainForm.Cursor = Cursors.Default;
            }
        }

        #region Menu events

        private void UpdateMenu(GeneralMenuItem menuItem)
        {
            // Opens and immediately closes the drop-down of the given item; the timer calls it
            // with the File menu.
            menuItem.ShowDropDown();
            menuItem.HideDropDown();
        }

        public void AddFileMenu(object menu)
        {
            GeneralMenuItem fileMenuItem = new GeneralMenuItem("File", ApplName, "AddFileMenu");
            fileMenuItem.DropDownItemsFunctor = InitializeFileMenu;
            MenuHelper.AddMenuItem(menu, fileMenuItem);
            // Kept for t_menuUpdate_Tick, which updates the File menu after project operations.
            fileMenu = fileMenuItem;
        }

        public void AddViewMenu(object menu)
        {
            GeneralMenuItem viewMenuItem = new GeneralMenuItem("View", ApplName, "AddViewMenu");
            viewMenuItem.DropDownItemsFunctor = InitializeViewMenu;
            MenuHelper.AddMenuItem(menu, viewMenuItem);
        }

        public void AddExportMenu(object menu)
        {
            GeneralMenuItem exportMenuItem = new GeneralMenuItem("Export", ApplName, "AddExportMenu");
            exportMenuItem.DropDownItemsFunctor = InitializeExportMenu;
            MenuHelper.AddMenuItem(menu, exportMenuItem);
        }

        public void AddHelpMenu(object menu)
        {
            GeneralMenuItem helpMenuItem = new GeneralMenuItem("Help", ApplName, "AddHelpMenu");
            helpMenuItem.DropDownItemsFunctor = InitializeHelpMenu;
            MenuHelper.AddMenuItem(menu, helpMenuItem);
        }

        /// <summary>
        /// The order of calls fixes the order of items and separators in the File drop-down.
        /// </summary>
        private void InitializeFileMenu(object menu)
        {
            AddDefaultMenuItems(menu, ApplName);
            MenuHelper.AddSeparatorItem(menu);
            AddImportMenuItem(menu, ApplName);
            MenuHelper.AddSeparatorItem(menu);
            AddExploreProjectMenuItem(menu, ApplName);
            MenuHelper.AddSeparatorItem(menu);
            AddRecentProjectsMenuItem(menu, ApplName);
            MenuHelper.AddSeparatorItem(menu);
            AddExitMenuItem(menu, ApplName);
        }

        private void InitializeViewMenu(object menu)
        {
            AddFilterMenuItem(menu, ApplName);
        }

        private void InitializeExportMenu(object menu)
        {
            AddExportConfigMenuItem(menu, ApplName);
            AddExportPerformMenuItem(menu, ApplName);
        }

        private void InitializeHelpMenu(object menu)
        {
            AddContentsMenuItem(menu, ApplName);
            AddSearchMenuItem(menu, ApplName);
            AddUsingTornetecMenuItem(menu, ApplName);
            MenuHelper.AddSeparatorItem(menu);
            AddSetDebugFlagsMenuItem(menu, ApplName);
            MenuHelper.AddSeparatorItem(menu);
            AddEnableDisclaimerMenuItem(menu, ApplName);
            MenuHelper.AddSeparatorItem(menu);
            AddAboutMenuItem(menu, ApplName);
        }

        public void AddDefaultMenuItems(object menu, string dynEnv)
        {
            AddNewProjectMenuItem(menu, dynEnv);
            MenuHelper.AddSeparatorItem(menu);
            AddOpenProjectMenuItem(menu, dynEnv);
            AddCloseProjectMenuItem(menu, dynEnv);
            AddSaveProjectMenuItem(menu, dynEnv);
            AddSaveProjectAsMenuItem(menu, dynEnv);
        }

        private void AddNewProjectMenuItem(object menu, string dynEnv)
        {
            GeneralMenuItem item = new GeneralMenuItem("New Project ...", "MainGUI.NewProject", dynEnv);
            item.Click += NewProjectToolStripMenuItem_Click;
            // New and Open only depend on blockOperations, since they are usable without an open
            // project.
            item.Enabled = !blockOperations;
            item.ShortcutKeys = Keys.Control | Keys.N;
            MenuHelper.AddMenuItem(menu, item);
        }

        private void AddOpenProjectMenuItem(object menu, string dynEnv)
        {
            GeneralMenuItem item = new GeneralMenuItem("Open Project ...", "MainGUI.OpenProject", dynEnv);
            item.Click += OpenProjectToolStripMenuItem_Click;
            item.Enabled = !blockOperations;
            item.ShortcutKeys = Keys.Control | Keys.O;
            MenuHelper.AddMenuItem(menu, item);
        }

        private void AddCloseProjectMenuItem(object menu, string dynEnv)
        {
            GeneralMenuItem item = new GeneralMenuItem("Close Project ...", "MainGUI.OpenProject", dynEnv);
            // Items that act on an open project are disabled while savedProjectPath is empty, and
            // otherwise follow blockOperations.
            if (string.IsNullOrEmpty(savedProjectPath))
            {
                item.Enabled = false;
            }
            else
            {
                item.Enabled = !blockOperations;
            }
            item.Click += CloseProjectToolStripMenuItem_Click;
            MenuHelper.AddMenuItem(menu, item);
        }

        private void AddSaveProjectMenuItem(object menu, string dynEnv)
        {
            GeneralMenuItem item = new GeneralMenuItem("Save Project", "MainGUI.SaveProject", dynEnv);
            if (string.IsNullOrEmpty(savedProjectPath))
            {
                item.Enabled = false;
            }
            else
            {
                item.Enabled = !blockOperations;
            }
            item.Click += SaveProjectToolStripMenuItem_Click;
            item.ShortcutKeys = Keys.Control | Keys.S;
            MenuHelper.AddMenuItem(menu, item);
        }

        private void AddSaveProjectAsMenuItem(object menu, string dynEnv)
        {
            GeneralMenuItem item = new GeneralMenuItem("Save Project As ...", "MainGUI.SaveProjectAs", dynEnv);
            if (string.IsNullOrEmpty(savedProjectPath))
            {
                item.Enabled = false;
            }
            else
            {
                item.Enabled = !blockOperations;
            }
            item.Click += SaveProjectAsToolStripMenuItem_Click;
            MenuHelper.AddMenuItem(menu, item);
        }

        private void AddImportMenuItem(object menu, string dynEnv)
        {
            GeneralMenuItem item = new GeneralMenuItem("Import Package ...", "MainGUI.Import", dynEnv);
            if (string.IsNullOrEmpty(savedProjectPath))
            {
                item.Enabled = false;
            }
            else
            {
                item.Enabled = !blockOperations;
            }
            item.Click += ImportToolStripMenuItem_Click;
            item.ShortcutKeys = Keys.Control | Keys.I;
            MenuHelper.AddMenuItem(menu, item);
        }

        private void AddRecentProjectsMenuItem(object menu, string dynEnv)
        {
            GeneralMenuItem item = new GeneralMenuItem("Recent Projects", "MainGUI.RecentProjects", dynEnv);
            item.Enabled = !blockOperations;
            MenuHelper.AddMenuItem(menu, item);
            // The drop-down entries themselves are built by InitializeRecentProjectsMenu.
            GetLastUsedProjects();
            item.DropDownItemsFunctor = InitializeRecentProjectsMenu;
        }

        /// <summary>
        /// Lists up to 10 recent projects from the settings file as numbered entries starting at 1,
        /// followed by a clear command. When the list is empty, a single disabled "No entries" item
        /// is shown.
        /// </summary>
        private void InitializeRecentProjectsMenu(object menu)
        {
            List<string> lastUsedProjects = GetLastUsedProjects();
            if (lastUsedProjects.Count == 0)
            {
                GeneralMenuItem noEntriesItem = new GeneralMenuItem("No entries", "MainGUI.RecentProjects", ApplName);
                noEntriesItem.Enabled = false;
                MenuHelper.AddMenuItem(menu, noEntriesItem);
                return;
            }

            int number = 1;
            foreach (string projectPath in lastUsedProjects)
            {
                int idx = projectPath.LastIndexOf("\\");
                // projectName keeps its leading backslash. For example, "C:\Work\Alpha" gives
                // parent "C:\Work" and name "\Alpha", shown as "C:\Work\Alpha".
                string projectName = projectPath.Substring(idx);
                string parentPath = projectPath.Substring(0, idx);
                // A parent path over 50 characters is cut to its first 47 plus " ...", so the
                // shown prefix is at most 51 characters.
                if (parentPath.Length > 50)
                {
                    parentPath = parentPath.Substring(0, 47) + " ...";
                }
                string displayPath = parentPath + projectName;

                GeneralMenuItem projectItem = new GeneralMenuItem(number.ToString() + " " + displayPath, "MainGUI.RecentProjects", ApplName);
                // The full path in Tag is what OpenProjectToolStripMenuItem_Click splits into root
                // and name.
                projectItem.Tag = projectPath;
                // Inserts a line break after every 50 characters of the tooltip.
                projectItem.ToolTipText = System.Text.RegularExpressions.Regex.Replace(projectPath, "(.{50})", "$1\n");
                projectItem.Click += OpenProjectToolStripMenuItem_Click;
                MenuHelper.AddMenuItem(menu, projectItem);
                number++;
            }

            MenuHelper.AddSeparatorItem(menu);

            GeneralMenuItem clearItem = new GeneralMenuItem("Clear Recent Projects List", "MainGUI.RecentProjects", ApplName);
            clearItem.Click += ClearRecentProjectsToolStripMenuItem_Click;
            MenuHelper.AddMenuItem(menu, clearItem);
        }

        private void AddExploreProjectMenuItem(object menu, string dynEnv)
        {
            GeneralMenuItem item = new GeneralMenuItem("Explore Project Directory", "MainGUI.Import", dynEnv);
            if (string.IsNullOrEmpty(savedProjectPath))
            {
                item.Enabled = false;
            }
            else
            {
                item.Enabled = !blockOperations;
            }
            item.Click += ExploreProjectToolStripMenuItem_Click;
            item.ShortcutKeys = Keys.Control | Keys.E;
            MenuHelper.AddMenuItem(menu, item);
        }

        private void AddExitMenuItem(object menu, string dynEnv)
        {
            GeneralMenuItem item = new GeneralMenuItem("Exit", "MainGUI.Exit", dynEnv);
            item.Click += ExitToolStripMenuItem_Click;
            item.ShortcutKeys = Keys.Alt | Keys.F4;
            MenuHelper.AddMenuItem(menu, item);
        }

        private void AddFilterMenuItem(object menu, string dynEnv)
        {
            GeneralMenuItem item = new GeneralMenuItem("Filter ...", "MainGUI.Filter", dynEnv);
            item.Click += FilterToolStripMenuItem_Click;
            item.Enabled = !blockOperations;
            MenuHelper.AddMenuItem(menu, item);
        }

        private void AddExportConfigMenuItem(object menu, string dynEnv)
        {
            GeneralMenuItem item = new GeneralMenuItem("Configure Application Export ...", "MainGUI.ExportConfigure", dynEnv);
            if (string.IsNullOrEmpty(savedProjectPath))
            {
                item.Enabled = false;
            }
            else
            {
                // Configuring the export requires an open project, the exporter's permission, and
                // no running operation.
                item.Enabled = IFExporterValidateMenu.ConfigureIsAllowed(Tool);
                if (item.Enabled)
                {
                    item.Enabled = !blockOperations;
                }
            }
            item.Click += ExportConfigToolStripMenuItem_Click;
            MenuHelper.AddMenuItem(menu, item);
        }

        private void AddExportPerformMenuItem(object menu, string dynEnv)
        {
            GeneralMenuItem item = new GeneralMenuItem("Perform Application Export", "MainGUI.ExportPerform", dynEnv);
            // Unlike configuring, performing the export does not check for an open project; only
            // the exporter and blockOperations decide.
            item.Enabled = IFExporterValidateMenu.PerformIsAllowed(Tool);
            if (item.Enabled)
            {
                item.Enabled = !blockOperations;
            }
            item.Click += ExportPerformToolStripMenuItem_Click;
            MenuHelper.AddMenuItem(menu, item);
        }

        private void AddContentsMenuItem(object menu, string dynEnv)
        {
            GeneralMenuItem item = new GeneralMenuItem("Contents", "MainGUI.Contents", dynEnv);
            item.Click += ContentsToolStripMenuItem_Click;
            item.Enabled = !blockOperations;
            MenuHelper.AddMenuItem(menu, item);
        }

        private void AddSearchMenuItem(object menu, string dynEnv)
        {
            GeneralMenuItem item = new GeneralMenuItem("Search", "MainGUI.Search", dynEnv);
            item.Click += SearchToolStripMenuItem_Click;
            item.Enabled = !blockOperations;
            MenuHelper.AddMenuItem(menu, item);
        }

        private void AddUsingTornetecMenuItem(object menu, string dynEnv)
        {
            GeneralMenuItem item = new GeneralMenuItem("Using torneTec HelpDesk", "MainGUI.Using", dynEnv);
            item.Click += UsingHelpToolStripMenuItem_Click;
            item.Enabled = !blockOperations;
            MenuHelper.AddMenuItem(menu, item);
        }

        private void AddSetDebugFlagsMenuItem(object menu, string dynEnv)
        {
            GeneralMenuItem item = new GeneralMenuItem("Set Debug Flags ...", "MainGUI.SetDebugFlags", dynEnv);
            item.Click += SetDebugFlagsToolStripMenuItem_Click;
            item.Enabled = !blockOperations;
            MenuHelper.AddMenuItem(menu, item);
        }

        private void AddEnableDisclaimerMenuItem(object menu, string dynEnv)
        {
            string text = "Enable Show Disclaimer Dialog";
            // The label names the action: it offers to disable the dialog while it is currently
            // shown, and to enable it otherwise.
            if (EIFMGR.DisclaimerDialog.GetShowDisclaimer())
            {
                text = "Disable Show Disclaimer Dialog";
            }
            GeneralMenuItem item = new GeneralMenuItem(text, "MainGUI.ShowDisclaimer", dynEnv);
            item.Click += EnableDisclaimerToolStripMenuItem_Click;
            item.Enabled = !blockOperations;
            MenuHelper.AddMenuItem(menu, item);
        }

        private void AddAboutMenuItem(object menu, string dynEnv)
        {
            GeneralMenuItem item = new GeneralMenuItem("About " + ApplName, "MainGUI.About", dynEnv);
            item.Click += AboutToolStripMenuItem_Click;
            item.Enabled = !blockOperations;
            MenuHelper.AddMenuItem(menu, item);
        }

        #endregion


    }


}
