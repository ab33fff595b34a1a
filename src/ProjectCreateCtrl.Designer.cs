namespace torneTec.EIF.GUI.Library
{
    partial class ProjectCreateCtrl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Label labelProjectName;
        private System.Windows.Forms.TextBox textBoxProjectName;
        private System.Windows.Forms.Button buttonProjectOpen;
        private System.Windows.Forms.Label labelProjectFolder;
        private System.Windows.Forms.Button buttonManageRootFolders;
        private System.Windows.Forms.Label labelDescription;
        private System.Windows.Forms.ComboBox comboBoxRootFolders;

        private object baseObject;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose( bool disposing )
        {
            if ( disposing && (components != null) )
            {
                components.Dispose( );
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelProjectName = new System.Windows.Forms.Label();
            this.textBoxProjectName = new System.Windows.Forms.TextBox();
            this.buttonProjectOpen = new System.Windows.Forms.Button();
            this.labelProjectFolder = new System.Windows.Forms.Label();
            this.labelDescription = new System.Windows.Forms.Label();
            this.comboBoxRootFolders = new System.Windows.Forms.ComboBox();
            this.buttonManageRootFolders = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelProjectName
            // 
            this.labelProjectName.AutoSize = true;
            this.labelProjectName.Location = new System.Drawing.Point(-3, 0);
            this.labelProjectName.Name = "labelProjectName";
            this.labelProjectName.Size = new System.Drawing.Size(72, 13);
            this.labelProjectName.TabIndex = 0;
            this.labelProjectName.Text = "Project name:";
            // 
            // textBoxProjectName
            // 
            this.textBoxProjectName.Location = new System.Drawing.Point(0, 16);
            this.textBoxProjectName.Name = "textBoxProjectName";
            this.textBoxProjectName.Size = new System.Drawing.Size(439, 20);
            this.textBoxProjectName.TabIndex = 1;
            this.textBoxProjectName.Enter += new System.EventHandler(this.textBoxProjectName_Enter);
            this.textBoxProjectName.Leave += new System.EventHandler(this.textBoxProjectName_Leave);
            // 
            // buttonProjectOpen
            // 
            this.buttonProjectOpen.Location = new System.Drawing.Point(445, 16);
            this.buttonProjectOpen.Name = "buttonProjectOpen";
            this.buttonProjectOpen.Size = new System.Drawing.Size(32, 20);
            this.buttonProjectOpen.TabIndex = 2;
            this.buttonProjectOpen.Text = "...";
            this.buttonProjectOpen.UseVisualStyleBackColor = true;
            this.buttonProjectOpen.Click += new System.EventHandler(this.buttonProjectOpen_Click);
            // 
            // labelProjectFolder
            // 
            this.labelProjectFolder.AutoSize = true;
            this.labelProjectFolder.Location = new System.Drawing.Point(-3, 39);
            this.labelProjectFolder.Name = "labelProjectFolder";
            this.labelProjectFolder.Size = new System.Drawing.Size(76, 13);
            this.labelProjectFolder.TabIndex = 3;
            this.labelProjectFolder.Text = "Root directory:";
            // 
            // labelDescription
            // 
            this.labelDescription.AutoSize = true;
            this.labelDescription.Location = new System.Drawing.Point(-3, 254);
            this.labelDescription.Name = "labelDescription";
            this.labelDescription.Size = new System.Drawing.Size(263, 13);
            this.labelDescription.TabIndex = 6;
            this.labelDescription.Text = "You can create a new project or open an existing one.";
            // 
            // comboBoxRootFolders
            // 
            this.comboBoxRootFolders.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
            this.comboBoxRootFolders.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.FileSystemDirectories;
            this.comboBoxRootFolders.FormattingEnabled = true;
            this.comboBoxRootFolders.Location = new System.Drawing.Point(0, 55);
            this.comboBoxRootFolders.Name = "comboBoxRootFolders";
            this.comboBoxRootFolders.Size = new System.Drawing.Size(439, 21);
            this.comboBoxRootFolders.TabIndex = 4;
            this.comboBoxRootFolders.SelectedValueChanged += new System.EventHandler(this.comboBoxRootFolders_SelectedValueChanged);
            this.comboBoxRootFolders.Enter += new System.EventHandler(this.comboBoxRootFolders_Enter);
            this.comboBoxRootFolders.KeyUp += new System.Windows.Forms.KeyEventHandler(this.comboBoxRootFolders_KeyUp);
            this.comboBoxRootFolders.Leave += new System.EventHandler(this.comboBoxRootFolders_Leave);
            // 
            // buttonManageRootFolders
            // 
            this.buttonManageRootFolders.BackColor = System.Drawing.SystemColors.Control;
            this.buttonManageRootFolders.Location = new System.Drawing.Point(445, 54);
            this.buttonManageRootFolders.Margin = new System.Windows.Forms.Padding(0);
            this.buttonManageRootFolders.Name = "buttonManageRootFolders";
            this.buttonManageRootFolders.Size = new System.Drawing.Size(32, 22);
            this.buttonManageRootFolders.TabIndex = 5;
            this.buttonManageRootFolders.UseVisualStyleBackColor = false;
            this.buttonManageRootFolders.Click += new System.EventHandler(this.buttonManageRootFolders_Click);
            // 
            // ProjectCreateCtrl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.comboBoxRootFolders);
            this.Controls.Add(this.labelDescription);
            this.Controls.Add(this.buttonManageRootFolders);
            this.Controls.Add(this.labelProjectFolder);
            this.Controls.Add(this.buttonProjectOpen);
            this.Controls.Add(this.textBoxProjectName);
            this.Controls.Add(this.labelProjectName);
            this.Name = "ProjectCreateCtrl";
            this.Size = new System.Drawing.Size(480, 267);
            this.VisibleChanged += new System.EventHandler(this.ProjectCreateCtrl_VisibleChanged);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

    }
}
