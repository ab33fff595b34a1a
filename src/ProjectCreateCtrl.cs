/*
 * Provides one wizard step in which the user types a project name and picks or adds a root
 * directory. Focus Enter handlers record the current name and root in oldSelectedProject and
 * oldSelectedRoot. Leave, Enter-key and selection handlers re-check a changed value and put the
 * recorded one back if it is rejected. Every change to the root list is saved through
 * GuiConfiguration.SaveRootDirectories. GetValidatedParams runs the final checks and returns the
 * name and root text in a dictionary keyed by control Name. The control starts hidden, and every
 * change handler does nothing while it is hidden.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Drawing;
using torneTec.EIF.GUI.Definitions.Interfaces;
using System.Linq;
using System.IO;

namespace torneTec.EIF.GUI.Library
{
    /// <summary>
    /// Represents the first step of the project wizard for configuring a project.
    /// </summary>
    public partial class ProjectCreateCtrl : UserControl, IFWizChildControls
    {
        /// <summary>
        /// Caption used for every message box this control shows.
        /// </summary>
        private string dlgTitle = "Project Manager";

        // Regular expression for invalid file name characters
        private static Regex invalidFileNameChars = new Regex(string.Concat("[", Regex.Escape("\\/:*?\"<>|"), "]"), RegexOptions.Compiled);

        #region Constructor(s) / Destructor

        /// <summary>
        /// Constructor
        /// </summary>
        public ProjectCreateCtrl(List<string> projectsPaths)
        {
            this.projectsPaths = projectsPaths;
            InitializeComponent();
            // The designer gives this button no Text, so this image is all it shows.
            buttonManageRootFolders.Image = Properties.Resources.ManageRootFolders.ToBitmap();

            // set tool tips
            ToolTip toolTips = new ToolTip();
            // Delays are in milliseconds: a tip appears after 1 s, stays 5 s, and reappears after
            // 0.5 s when the pointer moves to another control. ShowAlways also shows tips when the
            // form is not active.
            toolTips.AutoPopDelay = 5000;
            toolTips.InitialDelay = 1000;
            toolTips.ReshowDelay = 500;
            toolTips.ShowAlways = true;
            toolTips.SetToolTip(this.buttonProjectOpen, "Browse for an existing project.");
            toolTips.SetToolTip(this.buttonManageRootFolders, "Open another root directory or create a new one.");
            toolTips.SetToolTip(this.textBoxProjectName,
                "The name must comply with the restrictions for file names,\ni.e: the characters \\ / : * ? \" < > | are not allowed.");
            toolTips.SetToolTip(this.comboBoxRootFolders, "Select one of the predefined root directories.");
            
            // Starting hidden means VisibleChanged fires when the wizard shows the page, which
            // sets focus. Until then the Visible guards in the combo and text box handlers skip
            // validation while values are being filled in.
            this.Visible = false;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ProjectCreateCtrl(object baseObject)
        {
            this.baseObject = baseObject;
            // The stored root directories, as the wizard hands them to the other constructor.
            this.projectsPaths = GuiConfiguration.GetRootDirectories();
            InitializeComponent();
            buttonManageRootFolders.Image = Properties.Resources.ManageRootFolders.ToBitmap();
            this.Visible = false;
        }
        #endregion

        #region interface IFWizChildControls

        /// <summary>
        /// Returns the controls and its defaut values for this wizard.
        /// Both are returned in a sorted(0-n) array.
        /// </summary>
        public void GetControls(out Control[] controls, out object[] defValues)
        {
            // The order here must match defValues below, since the two arrays are paired by index.
            controls = new Control[] { this.textBoxProjectName, this.comboBoxRootFolders };

            // Needs at least one entry in projectsPaths, because element 0 is the root the default
            // name is derived from, with an empty current name. The second value is the full root
            // list as an array.
            defValues = new object[] { GuiConfiguration.GetDefaultProjectName(projectsPaths[0], ""), projectsPaths.ToArray() };
        }

        /// <summary>
        /// Get the headline for this step.
        /// </summary>
        /// <param name="text">Default headline text from iWiz.</param>
        /// <returns>Custom step headline.</returns>
        public string GetStepName(string text)
        {
            // The default text is ignored; this step always shows the same fixed headline.
            return "Define a Project";
        }

        /// <summary>
        /// Validates the current input data.
        /// </summary>
        /// <param name="pageParams">Returned parameters if succeeded.</param>
        /// <param name="invalidCtrl">Control causing an error if failed.</param>
        /// <param name="showMessages">Show a message box?</param>
        /// <returns>true if succeeded, false if failed, null if cancelled.</returns>
        public bool? GetValidatedParams(out object pageParams, out Control invalidCtrl, bool showMessages)
        {
            // Both outputs are set first so every return path leaves them defined; on failure or
            // cancel pageParams stays null.
            invalidCtrl = null;
            pageParams = null;

            // validate project name
            string text;
            if (!this.ValidateProjectName(textBoxProjectName.Text, out text))
            {
                if (showMessages)
                {
                    MessageBox.Show(text, this.dlgTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                invalidCtrl = this.textBoxProjectName;
                return false;
            }

            // validate root folder
            string selectedRootFolder = comboBoxRootFolders.Text;
            // Rejects root text that is relative or rooted only at the current drive. For example,
            // ".\data" and "\data" fail, but the UNC form "\\server\share" passes because it
            // starts with two backslashes.
            if (selectedRootFolder.StartsWith(".") || (selectedRootFolder.StartsWith("\\") && !selectedRootFolder.StartsWith("\\\\")))
            {
                if (showMessages)
                {
                    MessageBox.Show("The path '" + selectedRootFolder + "' is not a valid absolute directory path. Relative path is not allowed.", this.dlgTitle,
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                invalidCtrl = this.comboBoxRootFolders;
                return false;
            }

            // check if project with same name exists already
            if (Directory.Exists(selectedRootFolder + this.textBoxProjectName.Text))
            {
                // The folder named by root plus name already exists. It is accepted as an existing
                // project if it holds eifproject.cfg and the user agrees, or as an empty folder.
                // Any other case is rejected.
                bool bUserWantsTakeExistingProject = false;
                if (File.Exists(selectedRootFolder + this.textBoxProjectName.Text + "\\eifproject.cfg"))
                {
                    // This question is asked even when showMessages is false. Cancel returns null,
                    // which callers treat as cancelled rather than invalid.
                    if (MessageBox.Show("A project with the name '" + this.textBoxProjectName.Text + "' already exists in the selected directory. If you continue, the existing project will be used instead of creating a new one.",
                        this.dlgTitle, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK)
                    {
                        invalidCtrl = this.textBoxProjectName;
                        return null;
                    }
                    else
                    {
                        bUserWantsTakeExistingProject = true;
                    }
                }

                // check if directory is empty
                bool bProjectFolderIsInvalid = false;
                // Root text and name are joined directly, with no separator added here, matching
                // the Directory.Exists and File.Exists checks above.
                string selectedProjectFolder = selectedRootFolder + this.textBoxProjectName.Text;
                FileInfo[] files = null;
                DirectoryInfo[] dirs = null;
                try
                {
                    var di = new DirectoryInfo(selectedProjectFolder);
                    // Any exception while listing the folder, not only a permission error, ends in
                    // the permission message below.
                    files = di.GetFiles();
                    dirs = di.GetDirectories();
                }
                catch (Exception)
                {
                    bProjectFolderIsInvalid = true;
                }

                if (bProjectFolderIsInvalid || files == null || dirs == null)
                {
                    if (showMessages)
                    {
                        MessageBox.Show("You don't have the required permission to save the project as '" + selectedProjectFolder + "'. Please select a different Root directory and/or project name.",
                            this.dlgTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    invalidCtrl = this.textBoxProjectName;
                    return false;
                }

                // The emptiness check is skipped when an existing project is reused. Otherwise a
                // folder with even one file or subfolder is refused.
                if (!bUserWantsTakeExistingProject)
                {
                    // take empty project folder?
                    if (files.Length != 0 || dirs.Length != 0)
                    {
                        string msg = "The folder you want to open is not a project folder and is not empty. Please select an existing project folder or an empty one with write permission.\n\nNote: The name of the empty folder will be used as project name.";
                        if (showMessages)
                        {
                            MessageBox.Show(msg, dlgTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        invalidCtrl = this.textBoxProjectName;
                        return false;
                    }
                }
                // collect parameters
                Dictionary<string, object> existingProjectParams = new Dictionary<string, object>();
                // Keys are the control Names ("textBoxProjectName", "comboBoxRootFolders"), so
                // renaming a control changes the keys that consumers read. This branch returns
                // without calling GuiConfiguration.ValidatePath.
                existingProjectParams.Add(this.textBoxProjectName.Name, this.textBoxProjectName.Text);
                existingProjectParams.Add(this.comboBoxRootFolders.Name, this.comboBoxRootFolders.Text);
                pageParams = existingProjectParams;
                return true;
            }

            // check if root folder valid
            string fixedPath;
            // Reached only when the project folder does not exist yet. fixedPath is computed, but
            // the raw combo text is what gets returned below.
            if (!GuiConfiguration.ValidatePath(selectedRootFolder, out text, out fixedPath)) // not valid?
            {
                if (showMessages)
                {
                    MessageBox.Show(text, this.dlgTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                invalidCtrl = this.comboBoxRootFolders;
                return false;
            }

            // collect parameters
            Dictionary<string, object> newProjectParams = new Dictionary<string, object>();
            // Same key layout as the existing-project branch, so callers read one shape whichever
            // branch succeeded.
            newProjectParams.Add(this.textBoxProjectName.Name, this.textBoxProjectName.Text);
            newProjectParams.Add(this.comboBoxRootFolders.Name, this.comboBoxRootFolders.Text);
            pageParams = newProjectParams;

            return true;
        }

        /// <summary>
        /// Returns the context help id for this step.
        /// </summary>
        /// <returns>Help Id of the current default page.</returns>
        public string GetHelpID()
        {
            // The help id is the GUID of the control's type, so every instance of this class
            // reports the same id.
            return this.GetType().GUID.ToString();
        }
        #endregion
        #region private methods

        /// <summary>
        /// Rejects a name that is empty or only whitespace (for example "   "), or that contains
        /// any of the nine characters in invalidFileNameChars (for example "a:b"). A name that is
        /// valid but has leading or trailing spaces is accepted as typed. projectName must not be
        /// null.
        /// </summary>
        private bool ValidateProjectName(string projectName, out string error)
        {
            error = "";
            if (string.IsNullOrEmpty(projectName.Trim()))
            {
                error = "The project name is empty. Please set a valid name for the project.";
                return false;
            }

            // Is string valid for a file name?
            if (invalidFileNameChars.IsMatch(projectName))
            {
                error = "The name '" + projectName + "' contains characters that are not allowed for project names." +
                    " A project name must not contain one of the following characters: \\ / : * ? \" < > |.";
                return false;
            }

            return true;
        }

        private void ProjectCreateCtrl_VisibleChanged(object sender, EventArgs e)
        {
            if (this.Visible)
            {
                // Focusing the name and selecting all of it lets the user overwrite the default
                // name by just typing.
                this.ActiveControl = this.textBoxProjectName;
                this.textBoxProjectName.SelectAll();
            }
        }

        private void buttonProjectOpen_Click(object sender, EventArgs e)
        {
            // The dialog is given the current root text. Setting Text below does not raise Leave,
            // so the chosen name is checked only later by GetValidatedParams.
            SelectProject selectProjectDlg = new SelectProject(this.comboBoxRootFolders.Text, false);
            if (selectProjectDlg.ShowDialog(this) == DialogResult.OK)
            {
                this.textBoxProjectName.Text = selectProjectDlg.selectedProject;
            }
            // A form shown with ShowDialog is not disposed when it closes, so it is released here.
            selectProjectDlg.Dispose();
        }

        /// <summary>
        /// Returns the index of the first entry equal to path ignoring case, or -1. Every item must
        /// be a string, or the cast fails.
        /// </summary>
        private int FindItem(string path)
        {
            for (int i = 0; i < comboBoxRootFolders.Items.Count; i++)
            {
                if (((string)comboBoxRootFolders.Items[i]).ToLower() == path.ToLower()) // paths are not case sensitive
                    return i;
            }
            return -1;
        }

        private void comboBoxRootFolders_SelectedValueChanged(object sender, EventArgs e)
        {
            // The Visible guard skips changes made while the page is hidden. Recording Text
            // afterwards stores the value ValidateChangedCombo left behind, whether reverted or
            // replaced by the fixed path, so a later Leave does not check it again.
            if (this.Visible == true && comboBoxRootFolders.Text != oldSelectedRoot)
            {
                ValidateChangedCombo(comboBoxRootFolders.Text);
                oldSelectedRoot = comboBoxRootFolders.Text;
            }
            
        }

        private void comboBoxRootFolders_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                // Enter runs the same check as leaving the box, so a typed path is accepted
                // without moving focus.
                comboBoxRootFolders_Leave(null, null);
            }
        }

        private void comboBoxRootFolders_Enter(object sender, EventArgs e)
        {
            // Records the root on focus so Leave and SelectedValueChanged can tell whether it
            // changed.
            oldSelectedRoot = comboBoxRootFolders.Text;
        }

        private void comboBoxRootFolders_Leave(object sender, EventArgs e)
        {
            // oldSelectedRoot is not updated here; it keeps the value from Enter or from the last
            // SelectedValueChanged.
            if (this.Visible == true && comboBoxRootFolders.Text != oldSelectedRoot)
            {
                ValidateChangedCombo(comboBoxRootFolders.Text);
            }
        }

        /// <summary>
        /// Rejected root: if the text matches a list entry, that entry is removed and the shortened
        /// list is saved with the old root as current, then the text is put back. Accepted root:
        /// the text becomes the fixed path, which is added at the top or selected, the list is
        /// saved, and the project name is derived again.
        /// </summary>
        private void ValidateChangedCombo(string newRoot)
        {
            int index = FindItem(newRoot);
            string error;
            string fixedPath;
            if (!GuiConfiguration.ValidatePath(newRoot, out error, out fixedPath))
            {
                MessageBox.Show(error, dlgTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                if (index >= 0)
                {
                    comboBoxRootFolders.Items.RemoveAt(index);
                    // The list saved here no longer holds the rejected entry, and oldSelectedRoot
                    // is passed as the current root.
                    GuiConfiguration.SaveRootDirectories(comboBoxRootFolders.Items.Cast<string>().ToList(), oldSelectedRoot);
                }
                comboBoxRootFolders.Text = oldSelectedRoot;
                return;
            }

            // if path is not the same, set to fixed path
            if (newRoot != fixedPath)
            {
                comboBoxRootFolders.Text = fixedPath;
            }

            // find matching path in control list
            index = FindItem(fixedPath);
            if (index < 0) // no matching item found; add it
            {
                comboBoxRootFolders.Items.Insert(0, fixedPath);
            }
            else // matching item found
            {
                // Changing SelectedIndex can raise SelectedValueChanged, which runs the handler
                // above while the page is visible.
                comboBoxRootFolders.SelectedIndex = index;
            }
            GuiConfiguration.SaveRootDirectories(comboBoxRootFolders.Items.Cast<string>().ToList(), fixedPath);
            
            // Assigned in code, so this does not raise the text box's Leave and does not update
            // oldSelectedProject.
            this.textBoxProjectName.Text = GuiConfiguration.GetDefaultProjectName(fixedPath, this.textBoxProjectName.Text);
        }

        /// <summary>
        /// The chosen folder is passed only through GuiConfiguration.FixPath here, not
        /// ValidatePath. It always ends up first in the list. For example, with ["D:\X", "C:\Y"],
        /// choosing C:\Y gives ["C:\Y", "D:\X"].
        /// </summary>
        private void buttonManageRootFolders_Click(object sender, EventArgs e)
        {
            var dlg = new FolderBrowserDialog();
            dlg.SelectedPath = this.comboBoxRootFolders.Text;
            dlg.RootFolder = Environment.SpecialFolder.Desktop; // required to set the path (also above) correctly
            dlg.ShowNewFolderButton = true;
            dlg.Description = "Select an existing Root directory.\nUse the \"Make New Folder\" button to create a new one.";

            if (dlg.ShowDialog(this) == DialogResult.OK)
            {
                String fixedPath = GuiConfiguration.FixPath(dlg.SelectedPath);

                // Find if selected directory is already in the list.
                int index = FindItem(fixedPath);
                if (index < 0) // Directory is not in the list, add it.
                {
                    this.comboBoxRootFolders.Items.Insert(0, fixedPath);
                    index = 0;
                }
                else // bring existing root directory to top of the list
                {
                    // Removing and reinserting also replaces an entry that matched with different
                    // letter case by the fixed spelling.
                    this.comboBoxRootFolders.Items.RemoveAt(index);
                    this.comboBoxRootFolders.Items.Insert(0, fixedPath);
                    index = 0;
                }
                GuiConfiguration.SaveRootDirectories(comboBoxRootFolders.Items.Cast<string>().ToList(), fixedPath);
                // The list is saved before the selection changes, and Text is set afterwards so
                // the box shows the fixed path.
                this.comboBoxRootFolders.SelectedIndex = index;
                this.comboBoxRootFolders.Text = fixedPath;
            }
            // Released here because FolderBrowserDialog is not disposed by ShowDialog.
            dlg.Dispose();
        }

        private void textBoxProjectName_Enter(object sender, EventArgs e)
        {
            // Records the name on focus so Leave can tell whether the user changed it.
            oldSelectedProject = this.textBoxProjectName.Text;
        }

        private void textBoxProjectName_Leave(object sender, EventArgs e)
        {
            if (this.Visible == true && textBoxProjectName.Text != oldSelectedProject)
            {
                ValidateChangedTextBox(this.textBoxProjectName.Text);
            }
        }

        /// <summary>
        /// Applies the same rules as ValidateProjectName but shows the error at once and puts the
        /// last accepted name back. For example, with "Proj1" accepted, typing "a/b" and leaving
        /// shows the error and restores "Proj1".
        /// </summary>
        private void ValidateChangedTextBox(string projectNameNew)
        {
            // validate project name
            if (string.IsNullOrEmpty(projectNameNew.Trim()))
            {
                MessageBox.Show("The project name is empty. Please set a valid name for the project.", dlgTitle, MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                this.textBoxProjectName.Text = oldSelectedProject;
                return;
            }
            // Is string valid for a file name?
            if (invalidFileNameChars.IsMatch(projectNameNew))
            {
                MessageBox.Show("The name '" + projectNameNew + "' contains characters that are not allowed for project names. A project name must not contain one of the following characters: \\ / : * ? \" < > |.", dlgTitle, MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                this.textBoxProjectName.Text = oldSelectedProject;
                return;
            }
            // Only a name that passes both checks becomes the new value to restore.
            oldSelectedProject = projectNameNew;
        }
        #endregion

        /// <summary>
        /// Last root text accepted or recorded on focus; empty until the combo is first entered or
        /// changed.
        /// </summary>
        string oldSelectedRoot = "";
        /// <summary>
        /// Last project name accepted or recorded on focus; invalid edits to the name box are
        /// reverted to it.
        /// </summary>
        string oldSelectedProject = "";
        /// <summary>
        /// Root directories given at construction. Element 0 seeds the default project name, and
        /// the whole list fills the combo's default values.
        /// </summary>
        List<string> projectsPaths;
    }
}
