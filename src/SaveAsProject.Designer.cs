namespace torneTec.EIF.GUI.Library
{
    partial class SaveAsProject
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SaveAsProject));
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.comboBoxRootFolders = new System.Windows.Forms.ComboBox();
            this.buttonManageRootFolders = new System.Windows.Forms.Button();
            this.labelRootDirectory = new System.Windows.Forms.Label();
            this.labelProjectName = new System.Windows.Forms.Label();
            this.buttonHelp = new System.Windows.Forms.Button();
            this.textBoxProjectName = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList.Images.SetKeyName(0, "ApplIco.ico");
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.None));
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(187, 97);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(70, 25);
            this.buttonOK.TabIndex = 5;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.None));
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(263, 97);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(70, 25);
            this.buttonCancel.TabIndex = 6;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // comboBoxRootFolders
            // 
            this.comboBoxRootFolders.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
            this.comboBoxRootFolders.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.FileSystemDirectories;
            this.comboBoxRootFolders.FormattingEnabled = true;
            this.comboBoxRootFolders.Location = new System.Drawing.Point(12, 26);
            this.comboBoxRootFolders.Name = "comboBoxRootFolders";
            this.comboBoxRootFolders.Size = new System.Drawing.Size(357, 21);
            this.comboBoxRootFolders.TabIndex = 0;
            this.comboBoxRootFolders.SelectedValueChanged += new System.EventHandler(this.comboBoxRootFolders_SelectedValueChanged);
            this.comboBoxRootFolders.Enter += new System.EventHandler(this.comboBoxRootFolders_Enter);
            this.comboBoxRootFolders.KeyUp += new System.Windows.Forms.KeyEventHandler(this.comboBoxRootFolders_KeyUp);
            this.comboBoxRootFolders.Leave += new System.EventHandler(this.comboBoxRootFolders_Leave);
            // 
            // buttonManageRootFolders
            // 
            this.buttonManageRootFolders.BackColor = System.Drawing.SystemColors.Control;
            this.buttonManageRootFolders.Location = new System.Drawing.Point(379, 25);
            this.buttonManageRootFolders.Margin = new System.Windows.Forms.Padding(0);
            this.buttonManageRootFolders.Name = "buttonManageRootFolders";
            this.buttonManageRootFolders.Size = new System.Drawing.Size(30, 22);
            this.buttonManageRootFolders.TabIndex = 1;
            this.buttonManageRootFolders.UseVisualStyleBackColor = false;
            this.buttonManageRootFolders.Click += new System.EventHandler(this.buttonManageRootFolders_Click);
            // 
            // labelRootDirectory
            // 
            this.labelRootDirectory.AutoSize = true;
            this.labelRootDirectory.Location = new System.Drawing.Point(9, 8);
            this.labelRootDirectory.Name = "labelRootDirectory";
            this.labelRootDirectory.Size = new System.Drawing.Size(76, 13);
            this.labelRootDirectory.TabIndex = 8;
            this.labelRootDirectory.Text = "Root directory:";
            // 
            // labelProjectName
            // 
            this.labelProjectName.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.None));
            this.labelProjectName.AutoSize = true;
            this.labelProjectName.Location = new System.Drawing.Point(9, 52);
            this.labelProjectName.Name = "labelProjectName";
            this.labelProjectName.Size = new System.Drawing.Size(72, 13);
            this.labelProjectName.TabIndex = 10;
            this.labelProjectName.Text = "Project name:";
            // 
            // buttonHelp
            // 
            this.buttonHelp.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.None));
            this.buttonHelp.Location = new System.Drawing.Point(339, 97);
            this.buttonHelp.Name = "buttonHelp";
            this.buttonHelp.Size = new System.Drawing.Size(70, 25);
            this.buttonHelp.TabIndex = 11;
            this.buttonHelp.Text = "Help";
            this.buttonHelp.UseVisualStyleBackColor = true;
            this.buttonHelp.Click += new System.EventHandler(this.buttonHelp_Click);
            // 
            // textBoxProjectName
            // 
            this.textBoxProjectName.Location = new System.Drawing.Point(12, 70);
            this.textBoxProjectName.Name = "textBoxProjectName";
            this.textBoxProjectName.Size = new System.Drawing.Size(397, 20);
            this.textBoxProjectName.TabIndex = 12;
            this.textBoxProjectName.Enter += new System.EventHandler(this.textBoxProjectName_Enter);
            this.textBoxProjectName.KeyUp += new System.Windows.Forms.KeyEventHandler(this.textBoxProjectName_KeyUp);
            this.textBoxProjectName.Leave += new System.EventHandler(this.textBoxProjectName_Leave);
            // 
            // SaveAsProject
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(421, 128);
            this.Controls.Add(this.textBoxProjectName);
            this.Controls.Add(this.comboBoxRootFolders);
            this.Controls.Add(this.buttonManageRootFolders);
            this.Controls.Add(this.labelRootDirectory);
            this.Controls.Add(this.buttonHelp);
            this.Controls.Add(this.labelProjectName);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SaveAsProject";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Save Project As";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private System.Windows.Forms.ImageList imageList;

        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.ComboBox comboBoxRootFolders;
        private System.Windows.Forms.Button buttonManageRootFolders;

        private System.Windows.Forms.Label labelRootDirectory;
        private System.Windows.Forms.Label labelProjectName;
        private System.Windows.Forms.Button buttonHelp;
        private System.Windows.Forms.TextBox textBoxProjectName;
    }
}
