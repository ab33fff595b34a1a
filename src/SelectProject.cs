// The library's Open Project dialog.
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace torneTec.EIF.GUI.Library
{
    /// <summary>
    /// Lets the user pick a project, i.e. a folder holding eifproject.cfg, in one of the root
    /// directories.
    /// </summary>
    public partial class SelectProject : Form
    {
        /// <summary>
        /// Root directory of the chosen project, ending with a backslash.
        /// </summary>
        public string selectedRoot = "";
        /// <summary>
        /// Folder name of the chosen project.
        /// </summary>
        public string selectedProject = "";

        /// <summary>
        /// Shows the projects of root (or of the first root directory when root is not one of
        /// them); the root can be changed only when rootChangeable is true.
        /// </summary>
        public SelectProject(string root, bool rootChangeable)
        {
            InitializeComponent();
            this.Icon = Properties.Resources.ApplIco;

            var rootDirs = GuiConfiguration.GetRootDirectories();
            comboBoxRootFolders.Items.AddRange(rootDirs.ToArray());
            comboBoxRootFolders.Enabled = rootChangeable;
            string wanted = (root ?? "").TrimEnd('\\', '/');
            int index = rootDirs.FindIndex(d => string.Equals(d.TrimEnd('\\', '/'), wanted, StringComparison.OrdinalIgnoreCase));
            if (rootDirs.Count > 0)
                comboBoxRootFolders.SelectedIndex = Math.Max(index, 0);
        }

        private void comboBoxRootFolders_SelectedIndexChanged(object sender, EventArgs e)
        {
            selectedRoot = comboBoxRootFolders.Text;
            if (!selectedRoot.EndsWith("\\"))
                selectedRoot += "\\";
            listViewProjects.Items.Clear();
            try
            {
                // Names are taken after the last separator, whichever kind the file system returns.
                var names = Directory.GetDirectories(selectedRoot)
                    .Select(d => d.Substring(d.LastIndexOfAny(new[] { '\\', '/' }) + 1))
                    .Where(n => File.Exists(selectedRoot + n + "\\eifproject.cfg"))
                    .OrderBy(n => n, StringComparer.OrdinalIgnoreCase);
                foreach (string name in names)
                    listViewProjects.Items.Add(name);
            }
            catch (Exception)
            {
                // A root that cannot be read simply shows no projects.
            }
            listViewProjects_SelectedIndexChanged(null, null);
        }

        private void listViewProjects_SelectedIndexChanged(object sender, EventArgs e)
        {
            buttonOK.Enabled = listViewProjects.SelectedItems.Count > 0;
        }

        private void listViewProjects_ItemActivate(object sender, EventArgs e)
        {
            if (buttonOK.Enabled)
            {
                buttonOK_Click(null, null);
                DialogResult = DialogResult.OK;
            }
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            selectedProject = listViewProjects.SelectedItems[0].Text;
        }
    }
}
