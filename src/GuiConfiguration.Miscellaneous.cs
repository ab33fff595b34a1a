/*
 * Handles the project lifecycle behind the File, Help and Export menus, plus filter entry points
 * for the host. New, Open, Close, Save, Save As, Import and exit each first ask through
 * SaveCurrentProject whether unsaved changes should be saved. A changed undo transaction name or
 * an import counts as unsaved. Close and open run PerformClose, which swaps in a fresh empty
 * application, and then OpenExistingProject. A lock file marks the open project folder.
 * blockOperations is set for the duration of each long operation, and t_menuUpdate is restarted at
 * the end so the File menu is rebuilt from the new state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using TorneTec.Hbc.Data;
using TorneTec.Hbc.Data.Helpers;
using torneTec.Common.Foundation.GUIInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.SimpleInterpreter;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using Dsi = torneTec.Common.Foundation.BasicDataStructureInterfaces;
using Sc = System.Collections;
using Scg = System.Collections.Generic;
using Sd = System.Drawing;
using Swf = System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;
using TorneTec.Hbc.Data.Kernel.Serialization;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructures.Transaction;
using TorneTec.Hbc.Data.Helpers.DataAccessor;
using TorneTec.Hbc.Data.Helpers.Misc;
using torneTec.Common.Foundation.GUIDataStructures.ViewController;
using torneTec.Common.Foundation.GUIDataStructures.Menus;
using System.Windows.Forms;
using torneTec.Common.Foundation.BasicDataStructures.Property;
using torneTec.Common.Foundation.BasicDataStructures.Forest;
using TorneTec.Hbc.Data.Helpers.Helpers;
using torneTec.Common.Foundation.GraphAlgorithms.SimpleInterpreter;
using TorneTec.Hbc.Data.Helpers.RelationAccessor;
using torneTec.EIF.Messages.Definitions;
using torneTec.EIF.GUI.Definitions.Interfaces;
using torneTec.EIF.Datamanager;
using torneTec.EIF.Datamanager.Palladion;
using torneTec.EIF.Importer.Definitions;
using torneTec.EIF.Tools;

namespace torneTec.EIF.GUI.Library
{
    public partial class GuiConfiguration
    {

        #region Build Functor

        private void InitAccessors()
        {
        }

      #endregion

        #region OpenProject
        /// <summary>
        /// Opens a project given the path of its project file, without asking to save and without
        /// closing the current project first. MainGUIVisible must have run, because t_menuUpdate is
        /// started at the end.
        /// </summary>
        public void OpenProject(string projectPath)
        {
            // Activate Wait dialog
            blockOperations = true;

            // A Unix path has slashes; FixPath gives the backslashes split on below.
            projectPath = FixPath(projectPath).TrimEnd('\\');
            // For example, "D:/Projects/Alpha/Project.EIFP" becomes
            // "D:\Projects\Alpha\Project.EIFP" after FixPath and TrimEnd. This gives projectFolder
            // "D:\Projects\Alpha", then rootPath "D:\Projects\" and projectName "Alpha".
            string projectFolder = projectPath.Substring(0, projectPath.LastIndexOf("\\"));
            int idx = projectFolder.LastIndexOf("\\") + 1;

            string rootPath = projectFolder.Substring(0, idx);
            string projectName = projectFolder.Substring(idx);

            int messageHandle = IFWait.GetProgressHandle(moduleStr, 0);

            OpenExistingProject(rootPath, projectName, messageHandle);

            // Undo steps from before the load would refer to the replaced data, so the history is
            // cleared.
            ifundoRedoHelper.ClearUndo();
            // Forces collection so that replaced application objects are finalized now.
            GC.Collect();

            // Close Wait dialog
            IFWait.ReleaseProgressHandle(messageHandle);

            blockOperations = false;
            t_menuUpdate.Start();
        }
        #endregion

        public object GetMainForm()
        {
            return mainForm;
        }


        #region Filter

        /// <summary>
        /// Merges filter objects into filterList. Keys already present keep their old value, and
        /// null values are skipped. The relation list and toolbar icon are refreshed only when the
        /// argument has entries.
        /// </summary>
        public void SetFilters(Dictionary<object, object> filters)
        {
            if(filters.Count > 0)
            {
                foreach (object key in filters.Keys)
                {
                    if (!filterList.ContainsKey(key))
                    {
                        object value = null;

                        filters.TryGetValue(key, out value);
                        if (value != null)
                        {
                            // Values must be FilterObj instances, because UpdateListForRelations
                            // and the filter dialog cast them.
                            filterList.Add(key, value);
                        }
                    }
                }
                UpdateListForRelations();
            }
            
        }

        /// <summary>
        /// Applies a new name-search text or case mode. Nothing happens when both are unchanged, so
        /// repeated calls with the same values do not repopulate the tree.
        /// </summary>
        public void SetFilters(string filterBuffer, bool caseSensitive)
        {
            if (filterBufferForRelations != filterBuffer || filterBufferForRelationsCaseSensitive != caseSensitive)
            {
                filterBufferForRelations = filterBuffer;
                filterBufferForRelationsCaseSensitive = caseSensitive;

                // Builds the Regex and its relation accessor now, so RefillConfigTrees finds them
                // cached.
                GetFromRegexRelationCache();
                UpdateListForRelations();
                RefillConfigTrees();
            }
        }

        /// <summary>
        /// The control must be a TreeView&lt;IObjectBase&gt;, since PerformClose and
        /// RefillConfigTrees cast it.
        /// </summary>
        public void SetConfigurationVisibleTreeCtrl(System.Windows.Forms.Control tv)
        {
            configTreeViewCtrl = tv;
        }

        public object GetFilters()
        {
            return filterListForRelations;
        }

        public object GetFilterRelation()
        {
            // Returns null when the search text is empty. Otherwise it returns the cached
            // named-children relation for the current text and case mode.
            return GetFromRegexRelationCache();
        }

        #endregion

        #region Management/Kernel

        public object GetManagementAccess()
        {
            return dataManagement;
        }

        public object GetKernelAccess()
        {
            return dataKernel;
        }

        #endregion

        /// <summary>
        /// Gets the path to the currently loaded project
        /// </summary>
        /// <returns>A string containing the path to the loaded project</returns>
        public string GetProjectFolder()
        {
            // Concatenation works because savedProjectPath ends with a backslash. The result is
            // empty when no project is open.
            return savedProjectPath + savedProjectName;
        }

        /// <summary>
        /// Opens the filter dialog
        /// </summary>
        public void OpenFilterDialog()
        {
            FilterToolStripMenuItem_Click(null, null);
        }

        /// <summary>
        /// Called by the host before closing. It returns false when the user cancels the save
        /// prompt, so the exit can be aborted. Otherwise it removes the lock file and closes the
        /// wait dialog.
        /// </summary>
        public bool ApplicationExit()
        {
            IFWait.Hide(true);
            // If project contains unsaved changes, save them
            if (!SaveCurrentProject())
            {
                // The wait dialog hidden at the start is shown again, since the application keeps
                // running.
                IFWait.Hide(false);
                return false;
            }

            LockProject(false);

            IFWait.CloseDialog(); //SaveCurrentProject and Close DB could take long

            return true;
        }

        /// <summary>
        /// Dispatch update of the menu after all other initialization is finished 
        /// </summary>
        public void MainGUIVisible()
        {
            // A 10 ms one-shot timer: the Tick handler stops it, so each Start triggers exactly
            // one menu update.
            t_menuUpdate = new System.Windows.Forms.Timer();
            t_menuUpdate.Tick += t_menuUpdate_Tick;
            t_menuUpdate.Interval = 10;
            t_menuUpdate.Start();
        }


        /// <summary>
        /// Runs the File menu update on the UI thread after the operation that started the timer
        /// has returned.
        /// </summary>
        private void t_menuUpdate_Tick(object sender, EventArgs e)
        {
            t_menuUpdate.Stop();
            UpdateMenu(fileMenu);
        }

        /// <summary>
        /// Create new macro project
        /// </summary>
        /// <param name="sender">Object initiating this event handler</param>
        /// <param name="e">Arguments telling some more</param>
        private void NewProjectToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Activate Wait dialog
            blockOperations = true;

            // When there is an open project and it contains unsaved changes, save them
            if (!SaveCurrentProject())
            {
                blockOperations = false;
                return;
            }

            // Form dictionary for wizard
            Dictionary<string, object> wizardForms = new Dictionary<string, object>();

            // Form controls of form
            ProjectCreateCtrl projectCreateCtrl = new ProjectCreateCtrl(GetRootDirectories());
            IFWizChildControls iFProjectCreateCtrl = Object.GetInterface<IFWizChildControls>(projectCreateCtrl);
            List<string> formNames = new List<string>() { iFProjectCreateCtrl.GetStepName("")};
            List<Swf.Control> formControls = new List<Swf.Control>() { projectCreateCtrl };

            // Prepare dictionary for the first step of wizard
            Dictionary<string, object> dictionary = new Dictionary<string, object>();
            Swf.Control[] controls;
            object[] controlValues;
            // The control order returned here fixes the value positions read after the dialog:
            // index 0 is the project name, index 1 the root path.
            iFProjectCreateCtrl.GetControls(out controls, out controlValues);
            for (int i = 0; i < controls.Length; i++)
            {
                dictionary.Add(controls[i].Name, controlValues[i]);
            }
            wizardForms.Add(formNames[0], dictionary);

            // Try to open the wizard for project creation
            MainWizardDialog macroProjectWizard = new MainWizardDialog(wizardForms, formNames, formControls);
            // The wizard reports its values through the same wizardForms entry that was filled
            // here.
            if (macroProjectWizard.ShowDialog() == DialogResult.OK)
            {
                object wizardResult;
                wizardForms.TryGetValue(formNames[0], out wizardResult);

                // nothing bad happend, so close the open project to free the DLLs
                if (wizardResult != null)
                {
                    int messageHandle = IFWait.GetProgressHandle(moduleStr, 0);

                    // PerformClose clears savedProjectName and savedProjectPath, so it has to run
                    // before they are set from the wizard values.
                    PerformClose(messageHandle);

                    object value;
                    (wizardResult as Dictionary<string, object>).TryGetValue(controls[0].Name, out value);
                    savedProjectName = (string)value;

                    (wizardResult as Dictionary<string, object>).TryGetValue(controls[1].Name, out value);
                    savedProjectPath = (string)value;

                    // eifproject.cfg is the marker file that CreateProjectStructure writes into
                    // every project folder.
                    if (Directory.Exists(savedProjectPath + savedProjectName) && File.Exists(savedProjectPath + savedProjectName + "\\eifproject.cfg"))
                    {
                        OpenExistingProject(savedProjectPath, savedProjectName, messageHandle);
                    }
                    else
                    {
                        IFWait.AddMessage(messageHandle, 0, moduleStr, "Creating new project '{0}' ...", savedProjectName);

                        LoadSavedLibrary(true);
                        IFMsg.AddMessage(MessageType.INFORMATION, moduleStr, null, "Saving project '{0}' started ...", savedProjectName);
                        CreateProjectStructure();
                        PerformSave();
                        // Empties lastTransactionName after creation; the save just made has
                        // already recorded the undo position.
                        lastTransactionName = "";

                        AddToLastUsedProjects(savedProjectPath + savedProjectName);
                    }

                    UpdateMainFrameTitle();
                    ifundoRedoHelper.ClearUndo();
                    GC.Collect(); // During finalization old GUIApplications and their Access instances are disposed, old DataKernel too.   

                    IFWait.ReleaseProgressHandle(messageHandle);
                }
            }
            blockOperations = false;
            t_menuUpdate.Start();
        }

        /// <summary>
        /// Unregisters the current application and activates a fresh empty one, removes the project
        /// lock, and clears search, filter and tree selection. It then forgets the project path and
        /// name. The progress handle belongs to the caller, which releases it.
        /// </summary>
        private void PerformClose(int messageHandle)
        {
            Access currentApp = ProgramState.CurrentAccessInstance;
            if (savedProjectName != "")
            {
                IFMsg.AddMessage(MessageType.INFORMATION, moduleStr, null, "Closing project '{0}' started ...", savedProjectName);
                IFWait.AddMessage(messageHandle, 0, moduleStr, "Closing current project ...");
            }
            if (currentApp != null)
            {
                RemoveApplication(currentApp); //Dispose Access and then GUIAccess
            }

            // A new empty application becomes current, so the tree and views always have an
            // instance to show after a close.
            dataManagement = CreateApplication(true);
            // The cached name-search relations belong to the closed application.
            regexRelCache.Clear();

            if (savedProjectName != "")
            {
                IFMsg.AddMessage(MessageType.INFORMATION, moduleStr, null, "Closing project '{0}' finished.", savedProjectName);
            }

            // Runs while savedProjectName still names the closed project, so its lock file is
            // deleted before the names are cleared below.
            LockProject(false);
            
            ifmainGUI.ClearSearchBuffer();
            ifmainGUI.ClearFilter();
            // Reset object selection
            torneTec.Common.TreeView.TreeView<IObjectBase> tv = (torneTec.Common.TreeView.TreeView<IObjectBase>)configTreeViewCtrl;

            ((ITransaction)tv.SelectionChangeSet).BeginTransaction(false);
            tv.SelectionChangeSet.Clear();
            ((ITransaction)tv.SelectionChangeSet).EndTransaction();

            savedProjectPath = "";
            savedProjectName = "";

            UpdateMainFrameTitle();
        }

        // lock locks current project; unlock unlocks the old project
        private void LockProject(bool lockIt)
        {
            if (string.IsNullOrEmpty(savedProjectName))
            {
                return;
            }            
            string projectLockFilePath = savedProjectPath + savedProjectName + "\\" + "lock";
            try
            {
                if (lockIt)
                {
                    using (File.Create(projectLockFilePath)) { } //we save path with backslash
                }
                else
                {
                    File.Delete(projectLockFilePath);
                }
            }
            catch (Exception)
            {
                //nothing happens? this can happen if, e.g. We locks a project which was opened with FIL (a linux app)
            }
          
        }

        /// <summary>
        /// Rebuilds the title from the text saved in SetParentObject, so repeated calls do not pile
        /// up project names.
        /// </summary>
        private void UpdateMainFrameTitle()
        {
            mainForm.Text = oldTitle;
            if (!string.IsNullOrEmpty(savedProjectName))
            {
                mainForm.Text += "    Project: " + savedProjectName;
            }
        }

        /// <summary>
        /// Creates the project folder and an empty eifproject.cfg marker, then locks the project.
        /// Directory.CreateDirectory also succeeds for an existing folder. Failures are reported as
        /// an error message and not rethrown.
        /// </summary>
        private void CreateProjectStructure()
        {
            
            string fullPath = savedProjectPath + savedProjectName;
            try
            {  
                Directory.CreateDirectory(fullPath);
                using (File.Create(fullPath + "\\eifproject.cfg")) { } //we save path with backslash
                LockProject(true);
            }
            catch (Exception exp)
            {
                IFMsg.AddMessage(MessageType.ERROR, moduleStr, null, "The project '{0}' could not be created. {1}", savedProjectName, exp.Message);
            }
        }

        /// <summary>
        /// Loads "&lt;path&gt;&lt;name&gt;\Project.EIFP" into the current application. If that file
        /// is missing, the default library is loaded as a new project in that folder with a
        /// warning. path must end with a backslash.
        /// </summary>
        private void OpenExistingProject(string path, string name, int messageHandle)
        {
            string projectFile = path + name + @"\Project" + extProject;

            if (File.Exists(projectFile))
            {
                IFMsg.AddMessage(MessageType.INFORMATION, moduleStr, null, "Loading project '{0}' started ...", name);
                IFWait.AddMessage(messageHandle, 0, moduleStr, "Loading project '{0}' ...", name);

                // If loading fails, the method returns before recording the project, so path and
                // name stay as PerformClose left them and no lock or recent entry is written.
                if (!GUIApplication.Load(projectFile, messageHandle))
                {
                    return;
                }
            }
            else
            {
                IFWait.AddMessage(messageHandle, 0, moduleStr, "Creating new project '{0}' ...", name);
                LoadSavedLibrary(true);
                IFMsg.AddMessage(MessageType.WARNING, moduleStr, null, "The project file was not found. A new project was created in the same directory.");

            }

            savedProjectPath = path;
            savedProjectName = name;

            lastTransactionName = "";

            UpdateMainFrameTitle();
            // Moves this project to the top of the recent list in the settings file.
            AddToLastUsedProjects(savedProjectPath + savedProjectName);

            LockProject(true);
        }

        private void SaveOpenProject()
        {
            SaveProjectToolStripMenuItem_Click(null, null);
        }

        /// <summary>
        /// Serves both the Open Project item and the entries of the Recent Projects submenu. Recent
        /// entries carry their folder path in Tag, while the Open Project item shows the selection
        /// dialog.
        /// </summary>
        private void OpenProjectToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Activate Wait dialog
            blockOperations = true;

            // When there are unsaved changes, ask the user to save them
            if (!SaveCurrentProject())
            {
                blockOperations = false;
                return;
            }

            GeneralMenuItem menuItem = sender as GeneralMenuItem;
            // Recent entries are created with "MainGUI.RecentProjects" as their second argument,
            // while the Open Project item uses "MainGUI.OpenProject", so only recent entries take
            // this branch.
            if (menuItem.StaticEnv.Contains("RecentProjects"))
            {
                string projectFolder = (string)menuItem.Tag;

                // Splits the stored folder. For example, "C:\P\Alpha" gives rootPath "C:\P\" and
                // projectName "Alpha".
                int idx = projectFolder.LastIndexOf("\\") + 1;

                string rootPath = projectFolder.Substring(0, idx);
                string projectName = projectFolder.Substring(idx);

                int messageHandle = IFWait.GetProgressHandle(moduleStr, 0);

                PerformClose(messageHandle);

                OpenExistingProject(rootPath, projectName, messageHandle);

                ifundoRedoHelper.ClearUndo();
                GC.Collect();

                IFWait.ReleaseProgressHandle(messageHandle);
            }
            else
            {
                // Show open dialog
                SelectProject selectProjectDlg = new SelectProject(savedProjectPath, true);

                if (selectProjectDlg.ShowDialog(mainForm) == DialogResult.OK)
                {


                    int messageHandle = IFWait.GetProgressHandle(moduleStr, 0);

                    PerformClose(messageHandle);

                    OpenExistingProject(selectProjectDlg.selectedRoot, selectProjectDlg.selectedProject, messageHandle);

                    ifundoRedoHelper.ClearUndo();
                    GC.Collect();

                    IFWait.ReleaseProgressHandle(messageHandle);
                }
            }

            // Close Wait dialog
            blockOperations = false;
            t_menuUpdate.Start();
        }

        /// <summary>
        /// Closes the open project after the save prompt; Cancel leaves it open.
        /// </summary>
        private void CloseProjectToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Activate Wait dialog
            blockOperations = true;

            // When there are unsaved changes, ask the user to save them
            if (!SaveCurrentProject())
            {
                blockOperations = false;
                return;
            }

            // Close the currently open project

            int messageHandle = IFWait.GetProgressHandle(moduleStr, 0);

            PerformClose(messageHandle);

            GC.Collect();

            IFWait.ReleaseProgressHandle(messageHandle);
            blockOperations = false;
            t_menuUpdate.Start();
        }

        private void ClearRecentProjectsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // An empty path makes AddToLastUsedProjects write an empty list.
            AddToLastUsedProjects("");
        }


        /// <summary>
        /// Save existing project to another location
        /// </summary>
        /// <param name="sender">Object initiating this event handler</param>
        /// <param name="e">Arguments telling some more</param>
        private void SaveProjectAsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Create dialog to enter a new project name
            SaveAsProject saveAsProjectDlg = new SaveAsProject(savedProjectPath, savedProjectName);
            if (DialogResult.OK == saveAsProjectDlg.ShowDialog(mainForm))
            {
                string selectedPath = saveAsProjectDlg.SelectedPath;
                // Copy all files in directory of currenty project and save all new changes
                string oldSavedProjectPath = savedProjectPath + savedProjectName;

                // The old lock is removed while the names still point to the old folder, so the
                // lock file is not among the files copied below.
                LockProject(false);
                // For example, "D:\Work\Beta" gives savedProjectPath "D:\Work\" and
                // savedProjectName "Beta".
                int idx = selectedPath.LastIndexOf("\\") + 1;
                savedProjectPath = selectedPath.Substring(0, idx);
                savedProjectName = selectedPath.Substring(idx);
                IFMsg.AddMessage(MessageType.INFORMATION, moduleStr, null, "Saving project '{0}' started ...", savedProjectName);

                CreateProjectStructure();
                // The comparison ignores case, so saving onto the same folder spelled differently
                // skips the copy.
                if (oldSavedProjectPath.ToLower() != selectedPath.ToLower())
                {
                    if (Directory.Exists(oldSavedProjectPath))
                    {
                        foreach (String dirPath in Directory.GetDirectories(oldSavedProjectPath, "*", SearchOption.AllDirectories))
                        {
                            // Target paths are formed by replacing the old folder prefix with the
                            // selected path in each file and directory path.
                            Directory.CreateDirectory(dirPath.Replace(oldSavedProjectPath, selectedPath));
                        }
                        foreach (string filePath in Directory.GetFiles(oldSavedProjectPath, "*.*", SearchOption.AllDirectories))
                        {
                            string newPath = filePath.Replace(oldSavedProjectPath, selectedPath);
                            File.Copy(filePath, newPath, true);
                            // Copies get normal attributes, so a read-only source file does not
                            // block later saves into the new folder.
                            File.SetAttributes(newPath, FileAttributes.Normal);
                        }
                    }
                    AddToLastUsedProjects(savedProjectPath + savedProjectName);
                }

                bool isSaved = PerformSave();

                UpdateMainFrameTitle();

                LockProject(true);

                if (forceSaveAsAfterMigrate)
                {
                    // The migration prompt is dropped only after a successful save to the new
                    // location.
                    if (isSaved)
                    {
                        forceSaveAsAfterMigrate = false;
                    }
                }
            }
            // Mono keeps the owner after ShowDialog; left to the finalizer, the dialog would touch the main form at exit.
            saveAsProjectDlg.Dispose();
        }

        /// <summary>
        /// With no open project this becomes Save As. After a migration the user chooses: Yes
        /// overwrites, No switches to Save As, and Cancel does nothing. The default button is No.
        /// </summary>
        private void SaveProjectToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // If there is no open project, save as the project with a specified name, location... else only save all unsaved changes
            if (string.IsNullOrEmpty(savedProjectName))
            {
                SaveProjectAsToolStripMenuItem_Click(sender,e);
                return;
            }

            if (forceSaveAsAfterMigrate)
            {
                System.Windows.Forms.DialogResult dlg =
                    MessageBox.Show("The project '" + savedProjectName + "' was migrated during load. Do you want to overwrite the old project?\n" +
                                    "Press 'Yes' to overwrite it. The project will no longer load in previous versions of ECU Interface Manager.\n" +
                                    "Press 'No' to save the project in a different location.", moduleStr, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);

                if (dlg == DialogResult.No)
                {
                    SaveProjectAsToolStripMenuItem_Click(sender, e);
                    return;
                }
                else if (dlg == DialogResult.Cancel)
                {
                    return;
                }
            }

            IFMsg.AddMessage(MessageType.INFORMATION, moduleStr, null, "Saving project '{0}' started ...", savedProjectName);
            CreateProjectStructure();
            if (PerformSave())
            {
                forceSaveAsAfterMigrate = false;
            }
        }

        /// <summary>
        /// Writes the project file through GUIApplication.Save with its own wait dialog and returns
        /// whether it succeeded.
        /// </summary>
        private bool PerformSave()
        {


            bool isSaved = false;
            // Create Wait dialog
            int messageHandle = IFWait.GetProgressHandle(moduleStr, 0);
            IFWait.AddMessage(messageHandle, 0, moduleStr, "Saving project '{0}' ...", savedProjectName);

            string projectFile = savedProjectPath + savedProjectName + "\\Project" + extProject;



            isSaved = GUIApplication.Save(projectFile, messageHandle);

            // Close Wait dialog
            IFWait.ReleaseProgressHandle(messageHandle);

            // Once saved, records the undo position that is now saved; SaveCurrentProject compares
            // against it to detect unsaved changes.
            if (isSaved)
            {
                lastTransactionName = ifundoRedoHelper.GetLastTransactionName();
                importPerformed = false;
            }
            return isSaved;
        }

        /// <summary>
        /// Imports one or more package or XML files into the open project. Each file gets its own
        /// data-manager handle built from the flags plus AccessTransactionInstance. One wait-dialog
        /// step is shown per file.
        /// </summary>
        private void ImportToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Activate Wait dialog
            blockOperations = true;

            // Show file open dialog
            OpenFileDialog openPackageDlg = new OpenFileDialog();

            openPackageDlg.RestoreDirectory = true;
            openPackageDlg.CheckPathExists = true;
            openPackageDlg.DefaultExt = ".EIFPKG";
            openPackageDlg.Filter = "Package|*.DPKG; *.EIFPKG|XML File|*.XML";
            openPackageDlg.Multiselect = true;
            openPackageDlg.Title = "Import Package";

            // If the user opens the file, import the file
            if (DialogResult.OK == openPackageDlg.ShowDialog(mainForm))
            {
                IFDataManager iFDataManager = Object.GetInterface<IFDataManager>(Tool);
                Container container = flags.Clone();
                // The extra flag is added to a clone, leaving the flags field unchanged.
                container.Add(SessionFlags.AccessTransactionInstance);

                IFImporter iFImporter = Object.GetInterface<IFImporter>(Tool);

                // Create Wait dialog

                int messageHandle = CreateWaitDialog("GUI.Library.Import", openPackageDlg.FileNames.Length);
                int index = 0;
                string sMessage = null;
                foreach (string fileName in openPackageDlg.FileNames)
                {
                    sMessage = "Importing " + (new FileInfo(fileName)).Name + " ...";
                    IFMsg.AddDebugMessage(new string[] { "GUI.Library.Import" }, MessageType.INFORMATION, "GUI.Library", null, "Importing started!");
                    UpdateWaitDialog(messageHandle, index, null, sMessage, null);
                    index++;

                    using (Container containerLoc = iFDataManager.GetHandle(Handle, container))
                    {
                        iFImporter.Import(containerLoc, new Location("file://" + fileName), container);
                    }

                    IFMsg.AddDebugMessage(new string[] { "GUI.Library.Import" }, MessageType.INFORMATION, "GUI.Library", null, "Importing finished!");

                    // Pauses 300 ms after each file.
                    System.Threading.Thread.Sleep(300);
                }

                // Set last message before closing Wait dialog
                if (!String.IsNullOrEmpty(sMessage))
                {
                    UpdateWaitDialog(messageHandle, index, null, sMessage, null);
                }

                // Close Wait dialog
                CloseWaitDialog(messageHandle);
                
                // Set only when the dialog was confirmed, so a cancelled import does not trigger
                // the save prompt.
                importPerformed = true;
            }
            GC.Collect();
            blockOperations = false;
        }

        private void ExploreProjectToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!String.IsNullOrEmpty(savedProjectName))
            {
                string projectDir = savedProjectPath + savedProjectName;
                // The folder is passed to explorer.exe and nothing happens when no project is
                // open.
                System.Diagnostics.Process.Start("explorer.exe", "\"" + projectDir + "\""); // quoted: Mono passes it through a shell
            }
        }

        private void ExitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            mainForm.Close();
        }

        /// <summary>
        /// Returns false only when the user answers Cancel. No changes, a confirmed save, or No all
        /// return true. The prompt appears only when the project folder still exists and either the
        /// undo position moved since the last save or an import happened.
        /// </summary>
        private bool SaveCurrentProject()
        {
            string currentTransactionName = ifundoRedoHelper.GetLastTransactionName();
            if (!String.IsNullOrEmpty(savedProjectName) && Directory.Exists(savedProjectPath+ savedProjectName))
            {

                // @derived_data Attention: Some derived data may also be modified for example if we unite two equal types.

                if (lastTransactionName != currentTransactionName || importPerformed)
                {
                    DialogResult result = MessageBox.Show("Do you want to save the changes made to the project '" + savedProjectName + "'?",
                                                          moduleStr, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                    if (result == DialogResult.Yes)
                    {
                        // Saving goes through the Save menu handler, so a migrated project can
                        // still branch into Save As from here.
                        SaveOpenProject();
                    }
                    else if(result == DialogResult.Cancel)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        private void FilterToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The dialog sets Show of the filter objects as the user picks; Cancel puts the old values back.
            List<GUI.Definitions.FilterOptions> shown = filterList.Values.Select(f => ((GUI.Definitions.FilterObj)f).Show).ToList();
            FilterDialog dlg = new FilterDialog(filterList,this);
            if (dlg.ShowDialog(mainForm) == DialogResult.OK)
            {
                UpdateListForRelations();
                RefillConfigTrees();
            }
            else
            {
                // Restores by position, pairing each saved value with the entry at the same index
                // of filterList.Values.
                for (int i = 0; i < shown.Count; i++)
                {
                    ((GUI.Definitions.FilterObj)filterList.Values.ElementAt(i)).Show = shown[i];
                }
            }
        }

        private void ExportConfigToolStripMenuItem_Click(object sender, EventArgs e)
        {
            IFExporter.Config(Tool, mainForm);
        }

        private void ExportPerformToolStripMenuItem_Click(object sender, EventArgs e)
        {
            IFExporter.Perform(Tool, mainForm);
        }

        private void SetDebugFlagsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Get both debug flags
            List<string> debugFlags = IFMsg.GetDebugFlags();
            List<string> debugFlagsNew;

            // Ask for new debug flags
            if (ifmainGUI.OpenSetDebugFlagsDlg(debugFlags, out debugFlagsNew))
            {
                // Set new debug flags
                IFMsg.SetDebugFlags(debugFlagsNew);
            }
        }

        private void EnableDisclaimerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The menu item toggles the setting. If the dialog is currently shown, it is switched
            // off, and the other way round.
            bool disclaimer = EIFMGR.DisclaimerDialog.GetShowDisclaimer();
            if (disclaimer)
            {
                EIFMGR.DisclaimerDialog.ChangeSettingsFile(false);
                MessageBox.Show("The Disclaimer dialog will not be shown next time you start the application.", "Show Disclaimer Disabled",
                                System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
            }
            else
            {
                EIFMGR.DisclaimerDialog.ChangeSettingsFile(true);
                MessageBox.Show("The Disclaimer dialog will be shown next time you start the application.", "Show Disclaimer Enabled",
                                System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
            }
        }

        private void AboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            IFMainGUI iFMainGUI = Object.GetInterface<IFMainGUI>(Tool);
            iFMainGUI.OpenAboutDlg();
        }

        private void ContentsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OnlineHelp.OpenContentsHelp(mainForm);
        }

        private void SearchToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OnlineHelp.OpenSearchHelp(mainForm);
        }

        private void UsingHelpToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OnlineHelp.OpenUsingHelp(mainForm);
        }

        #region Wait dialog operations


        /// <summary>
        /// Thin wrappers over the progress interface. The returned handle must be passed to
        /// CloseWaitDialog when the work is done.
        /// </summary>
        private int CreateWaitDialog(string sender, int stepCount)
        {
            return IFWait.GetProgressHandle(sender, stepCount);
        }

        private void UpdateWaitDialog(int progressHandle, int stepNo, string textId, string text, params object[] args)
        {
            IFWait.AddMessage(progressHandle, stepNo, textId, text, args);
        }

        private void CloseWaitDialog(int progressHandle)
        {
            IFWait.ReleaseProgressHandle(progressHandle);
        }

        #endregion



    }
}
