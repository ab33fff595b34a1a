/*
 * A modal dialog that asks for a root directory and a new project name and, on OK, puts their
 * concatenation in SelectedPath. The root combo is filled from
 * GuiConfiguration.GetRootDirectories. Each accepted root is normalized by ValidatePath, and the
 * list is written back with the chosen root through SaveRootDirectories. Both inputs are checked
 * when focus leaves them or Return is pressed, and a rejected value is replaced by the one kept
 * when the control was entered. initDone keeps the handlers idle while the constructor fills the
 * controls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.IO;
using torneTec.EIF.Tools;

namespace torneTec.EIF.GUI.Library
{
    // The help id (GetType().GUID) .NET derives from the type and assembly name; Mono gives an empty one.
    [System.Runtime.InteropServices.Guid("d5c5245a-c534-3b71-aaa2-e3ae26cf0b04")]
    public partial class SaveAsProject : Form
    {
        #region Fields
        /// <summary>
        /// Values captured when the textbox or combo is entered, and restored when the new value is
        /// rejected.
        /// </summary>
        string oldProjectName = "";
        string oldSelectedRoot = "";
        string dlgTitle = "Project Manager";
        /// <summary>
        /// Stays empty unless OK passes validation; it is then the root text followed directly by
        /// the project name, with no separator inserted.
        /// </summary>
        public string SelectedPath = "";
        /// <summary>
        /// Base for default names such as its value plus _001, and for the name label.
        /// </summary>
        private String currentProjectName = "";
        private bool initDone;

        /// <summary>
        /// Matches any single one of the characters \ / : * ? " &lt; &gt; |, the same set listed in
        /// the tooltip and the error message.
        /// </summary>
        private static Regex invalidFileNameChars = new Regex(string.Format("[{0}]", Regex.Escape(@"\/:*?" + "\"" + @"<>|")), RegexOptions.Compiled);

        #endregion
        #region constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public SaveAsProject(String rootFolder, String currProjectName)
        {
            this.initDone = false;
            currentProjectName = currProjectName;

            ToolTip toolTips = new ToolTip();
            InitializeComponent();

            buttonManageRootFolders.Image = torneTec.EIF.GUI.Library.Properties.Resources.ManageRootFolders.ToBitmap();
            this.Icon = torneTec.EIF.GUI.Library.Properties.Resources.ApplIco;
            toolTips.SetToolTip(buttonManageRootFolders, "Browse for another root directory.");
            toolTips.SetToolTip(comboBoxRootFolders, "Select one of the predefined root directories.");
            toolTips.SetToolTip(textBoxProjectName, "The name must comply with the restrictions for file names,\ni.e: the characters \\ / : * ? \" < > | are not allowed.");

            // GetRootDirectories must return at least one entry, since rootDirs[0] is read
            // unconditionally.
            var rootDirs = GuiConfiguration.GetRootDirectories().ToArray();
            comboBoxRootFolders.Items.AddRange(rootDirs);
            comboBoxRootFolders.Text = rootDirs[0];
            // The lookup ignores case, and a rootFolder not in the list falls back to the first
            // root. Setting SelectedIndex here does not validate because initDone is still false.
            if (this.FindItem(rootFolder) < 0)
               comboBoxRootFolders.SelectedIndex = 0;
            else
                comboBoxRootFolders.SelectedIndex = this.FindItem(rootFolder);
            this.labelProjectName.Text = "Enter a new name for " + currentProjectName;
            // With an empty old name the default is currProjectName_001, or the next free number
            // under the root.
            this.textBoxProjectName.Text = this.GetDefaultProjectName(this.comboBoxRootFolders.Text, "");
            this.textBoxProjectName.Focus();

            this.initDone = true;
        }
        #endregion

        #region methods
        /// <summary>
        /// Linear, case-insensitive match on the whole string, without FixPath normalization; -1
        /// when absent.
        /// </summary>
        private int FindItem(string path)
        {
            for (int i = 0; i < this.comboBoxRootFolders.Items.Count; i++)
            {
                if (((string)this.comboBoxRootFolders.Items[i]).ToLower() == path.ToLower())
                    return i;
            }
            return -1;
        }

        private void comboBoxRootFolders_SelectedValueChanged(object sender, EventArgs e)
        {
            // After construction a new selection is validated first and only then recorded as the
            // fallback root.
            if (this.initDone)
            {
                this.ValidateChangedCombo(this.comboBoxRootFolders.Text);
                oldSelectedRoot = this.comboBoxRootFolders.Text;
            }
        }

        private void comboBoxRootFolders_KeyUp(object sender, KeyEventArgs e)
        {
            // Return validates at once, the same as leaving the combo; the handler ignores its
            // arguments, so nulls are passed.
            if (e.KeyCode == Keys.Return)
                this.comboBoxRootFolders_Leave(null, null); 
        }

        private void comboBoxRootFolders_Enter(object sender, EventArgs e)
        {
            this.oldSelectedRoot = this.comboBoxRootFolders.Text;
        }

        private void comboBoxRootFolders_Leave(object sender, EventArgs e)
        {
            if (!this.initDone)
                return;
            this.ValidateChangedCombo(this.comboBoxRootFolders.Text);
        }

        /// <summary>
        /// A rejected root is shown in an error box and dropped from the list if present; the
        /// shortened list is saved with the previous root, and the text reverts to oldSelectedRoot.
        /// An accepted root is replaced by ValidatePath's converted form and inserted at the top if
        /// new. The list is then saved, and the project name is rechecked against the new root.
        /// </summary>
        private void ValidateChangedCombo(string newRoot)
        {
            int index = this.FindItem(newRoot);
            string errorStr = "";
            string convPath = "";
            if (!GuiConfiguration.ValidatePath(newRoot, out errorStr, out convPath))
            {
                MessageBox.Show(errorStr, this.dlgTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                if (index >= 0)
                {
                    this.comboBoxRootFolders.Items.Remove(newRoot);
                    GuiConfiguration.SaveRootDirectories(this.comboBoxRootFolders.Items.Cast<string>().ToList<string>(), this.oldSelectedRoot);
                }
                this.comboBoxRootFolders.Text = this.oldSelectedRoot;
                return;
            }
            else
            {
                if (newRoot != convPath)
                    this.comboBoxRootFolders.Text = convPath;
            }
            int foundIndex = this.FindItem(convPath);
            if (foundIndex < 0)
            {
                this.comboBoxRootFolders.Items.Insert(0, convPath);
            }
            else
            {
                this.comboBoxRootFolders.SelectedIndex = foundIndex;
            }
            GuiConfiguration.SaveRootDirectories(this.comboBoxRootFolders.Items.Cast<string>().ToList<string>(), convPath);
            // Keeps the current name unless a folder of that name exists under the new root; see
            // GetDefaultProjectName.
            this.textBoxProjectName.Text = this.GetDefaultProjectName(convPath, this.textBoxProjectName.Text);
        }

        private void buttonManageRootFolders_Click(object sender, EventArgs e)
        {
            var folderBrowserDlg = new FolderBrowserDialog();
            folderBrowserDlg.SelectedPath = this.comboBoxRootFolders.Text;
            folderBrowserDlg.RootFolder = Environment.SpecialFolder.Desktop;
            folderBrowserDlg.ShowNewFolderButton = false;
            folderBrowserDlg.Description = "\nSelect an existing Root directory.";
            if (DialogResult.OK == folderBrowserDlg.ShowDialog(this))
            {
                // The chosen folder is normalized with FixPath before the lookup. A match is
                // replaced in place so the list holds the normalized spelling, and a new folder
                // goes to the top.
                string pathFolder = GuiConfiguration.FixPath(folderBrowserDlg.SelectedPath);
                int index = this.FindItem(pathFolder);
                if (index < 0)
                {
                    this.comboBoxRootFolders.Items.Insert(0, pathFolder);
                    index = 0;
                }
                else
                {
                    this.comboBoxRootFolders.Items.RemoveAt(index);
                    this.comboBoxRootFolders.Items.Insert(index, pathFolder);
                }
                // The browser result is saved without passing through ValidatePath.
                GuiConfiguration.SaveRootDirectories(this.comboBoxRootFolders.Items.Cast<string>().ToList<string>(), pathFolder);
                comboBoxRootFolders.SelectedIndex = index;
                comboBoxRootFolders.Text = pathFolder;
            }
            folderBrowserDlg.Dispose();
        }

        private void textBoxProjectName_Enter(object sender, EventArgs e)
        {
            this.oldProjectName = this.textBoxProjectName.Text;
        }

        private void textBoxProjectName_Leave(object sender, EventArgs e)
        {
            // On failure the previous name comes back and focus returns to the textbox.
            if (this.initDone && !this.ValidateChangedTextBox(this.textBoxProjectName.Text))
            {
                this.textBoxProjectName.Text = this.oldProjectName;
                this.textBoxProjectName.Focus();
            }
        }

        private void textBoxProjectName_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
                this.textBoxProjectName_Leave(null, null);
        }

        /// <summary>
        /// Checks run in order: blank after trimming, forbidden characters, then an existing folder
        /// at root text plus name. Only on success does the name become the new fallback. Example:
        /// root C:\Projects\ with name Alpha fails when C:\Projects\Alpha exists.
        /// </summary>
        bool ValidateChangedTextBox(string projectNameNew)
        {
            if (string.IsNullOrEmpty(projectNameNew.Trim()))
            {
                var msgTxt = "The project name is empty. Please set a valid name for the project.";
                MessageBox.Show(msgTxt, this.dlgTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            // disallow names containing invalid characters
            if (invalidFileNameChars.IsMatch(projectNameNew))
            {
                var msgTxt = "The name '" + projectNameNew + "' contains characters that are not allowed for project names. " +
                    "A project name must not contain one of the following characters: \\ / : * ? \" < > |.";
                MessageBox.Show(msgTxt, this.dlgTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);

                return false;
            }
            string projectPath = this.comboBoxRootFolders.Text + this.textBoxProjectName.Text;
            if (Directory.Exists(projectPath))
            {
                string msgTxt = "Naming the project '" + this.textBoxProjectName.Text + "' would lead to a conflict with an existing folder in the selected root directory."
                    + " You have to give the project a new name to resolve this conflict.";
                MessageBox.Show(msgTxt, this.dlgTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            oldProjectName = projectNameNew;
            return true;
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            if (!this.ValidateChangedTextBox(this.textBoxProjectName.Text))
            {
                this.textBoxProjectName.Text = this.oldProjectName;
                this.textBoxProjectName.Focus();
                // buttonOK carries DialogResult.OK from the designer; resetting it to None keeps
                // the dialog open after a rejected name.
                DialogResult = DialogResult.None;
                return;
            }
            SelectedPath = this.comboBoxRootFolders.Text + this.textBoxProjectName.Text;
        }

        private void buttonHelp_Click(object sender, EventArgs e)
        {
            // GetType().GUID returns the value of the Guid attribute declared on the class, so the
            // help id does not depend on the runtime.
            OnlineHelp.OpenHelpID(this, this.GetType().GUID.ToString());
        }

        /// <summary>
        /// Starts from projectNameOld, or currentProjectName_001 when that is empty. While a folder
        /// path plus name exists, it tries currentProjectName_002, _003 and so on. Example: with
        /// Alpha_001 taken, Alpha_002 is returned. With an old name MyProj taken, the result is
        /// also Alpha_002, since the counter starts at 2.
        /// </summary>
        public string GetDefaultProjectName(string path, string projectNameOld)
        {
            int i = 2;
            string projectName = currentProjectName + "_001";
            if (!string.IsNullOrEmpty(projectNameOld))
                projectName = projectNameOld;

            string projectPath = path + projectName;
            while (Directory.Exists(projectPath))
            {
                projectName = currentProjectName + "_" + i.ToString("D3");
                projectPath = path + projectName;
                i++;
            }
            return projectName;
        }
        #endregion
    }
}
