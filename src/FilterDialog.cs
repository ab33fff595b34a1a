/*
 * Builds a modal dialog with one grid row per filter in filterList, showing a combined icon, the
 * display name and a combo box of the options that filter allows. Each combo change is committed
 * at once and written straight back into that filter's Show field. A row is tied to a filter only
 * by its position in filterList.Values, so the dictionary must not change while the dialog is
 * open. The function-call row is the one special case: choosing "Hide and show children" there
 * starts a short timer whose tick asks for confirmation and restores the previous choice on
 * Cancel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using torneTec.EIF.GUI.Definitions;
using torneTec.EIF.GUI.Library.Properties;
using torneTec.EIF.Tools;
using torneTec.EIF.Dataobject.Definitions.SWModule;

namespace torneTec.EIF.GUI.Library
{
    // The help id (GetType().GUID) .NET derives from the type and assembly name; Mono gives an empty one.
    [System.Runtime.InteropServices.Guid("7e3865b2-328a-32dc-9b66-c3a0c3b80acc")]
    public class FilterDialog : Form
    {
        /// <summary>
        /// These display texts are both the combo items and the keys that CellValueChanged switches
        /// on, so they must stay distinct. Inline and static filters get the short hide text; all
        /// others get HIDE_NAME.
        /// </summary>
        private const string SHOW_NAME = "Show";
        private const string HIDE_NAME = "Hide including children";
        private const string HIDE_NAME_SHORT = "Hide";
        private const string SHOW_CHILDREN_NAME = "Hide and show children";
        /// <summary>
        /// Every value must be a FilterObj, because the constructor and CellValueChanged cast them.
        /// Row n edits the value at position n of Values.
        /// </summary>
        public Dictionary<object, object> filterList;
        private GuiConfiguration guiconfig;
        /// <summary>
        /// A single-shot timer that moves the function-call warning out of the grid's event handler
        /// and into a later tick.
        /// </summary>
        private Timer timerUndo;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label labelViewElements;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.DataGridView dataGridViewFilters;
        private System.Windows.Forms.Button buttonHelp;
        private System.Windows.Forms.DataGridViewImageColumn IconColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn ItemsColumn;
        private System.Windows.Forms.DataGridViewComboBoxColumn FilterColumn;
        /// <summary>
        /// This stays -1 when no function-call filter exists. If several exist, the last row found
        /// wins.
        /// </summary>
        private int functionCallRowIndex = -1;
        /// <summary>
        /// Holds the last accepted combo text of the function-call row, which the warning restores
        /// when the user cancels.
        /// </summary>
        private string oldPopupValue = "";
        /// <summary>
        /// Setting combo values in the constructor raises CellValueChanged. This flag keeps those
        /// initial assignments from starting the warning.
        /// </summary>
        private bool skipInitialCheck = true;

        /// <summary>
        /// Builds only the controls. No rows are added, and guiconfig and timerUndo stay null.
        /// </summary>
        public FilterDialog()
        {
            InitializeComponent();
            this.Icon = Resources.ApplIco;
        }

        public FilterDialog(Dictionary<object, object> filterList, GuiConfiguration config)
        {
            this.filterList = filterList;
            this.guiconfig = config;
            InitializeComponent();
            this.Icon = Resources.ApplIco;

            timerUndo = new Timer();
            timerUndo.Interval = 100;
            timerUndo.Tick += new EventHandler(timerUndo_Tick);
            skipInitialCheck = true;
            // ElementAt(i) walks Values from the start, so the order of rows matches the
            // dictionary's enumeration order.
            for (int i = 0; i < filterList.Count; i++)
            {
                FilterObj filterObj = (FilterObj)filterList.Values.ElementAt(i);
                Bitmap icon = GetImageForEntities(filterObj.Name);
                string displayName = filterObj.DisplayName;
                List<string> popup = GetPopupEntries(filterObj);
                int index = this.dataGridViewFilters.Rows.Add();
                dataGridViewFilters.Rows[index].Cells[IconColumn.Index].Value = icon;
                dataGridViewFilters.Rows[index].Cells[ItemsColumn.Index].Value = displayName;
                DataGridViewComboBoxCell combo = (DataGridViewComboBoxCell)dataGridViewFilters.Rows[index].Cells[FilterColumn.Index];
                combo.Items.AddRange(popup.ToArray());                
                // Setting the value fires CellValueChanged, which writes the chosen option back
                // into filterObj.Show. If Show was not offered, the fallback text chosen by
                // GetSetValue is written back instead.
                combo.Value = GetSetValue(filterObj, popup);
                if (filterObj.Name == Occurrence.Flags.FUNCTION_CALL)
                {
                    oldPopupValue = (string)combo.Value;
                    functionCallRowIndex = index;
                }
            }
            skipInitialCheck = false;
        }

        private void timerUndo_Tick(object sender, EventArgs e)
        {
            // The timer is stopped first so the warning appears only once per start.
            timerUndo.Stop();
            string message = "This filter option is recommended for projects with few nested functions and hierarchy levels only.\n" +
                "Applying this filter option may result in severe performance issues, otherwise.\nDo you want to continue?";
            // MessageBoxDefaultButton.Button2 makes Cancel the default choice. Writing
            // oldPopupValue back raises CellValueChanged again, which resets filterObj.Show to
            // match.
            if (MessageBox.Show(this, message, "ECU Interface Manager Warning", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.Cancel)
            {
                dataGridViewFilters.Rows[functionCallRowIndex].Cells[FilterColumn.Index].Value = oldPopupValue;
                // Moves the current cell to the read-only name cell of the same row, off the combo
                // box.
                dataGridViewFilters.CurrentCell = dataGridViewFilters.Rows[functionCallRowIndex].Cells[ItemsColumn.Index];
            }
            else
            {
                oldPopupValue = (string)dataGridViewFilters.Rows[functionCallRowIndex].Cells[FilterColumn.Index].Value;
            }
        }

        /// <summary>
        /// Lists the options a filter allows, in Enum.GetValues order. A value is added only when
        /// all of its bits are set in Allowed, and values without a case here are skipped. For
        /// example, an inline filter with Allowed = SHOW | HIDE gives ["Show", "Hide"].
        /// </summary>
        private List<string> GetPopupEntries(FilterObj filterObj)
        {
            FilterOptions options = filterObj.Allowed;
            List<FilterOptions> enumValues = new List<FilterOptions>(Enum.GetValues(typeof(FilterOptions)) as FilterOptions[]);
            List<string> values = new List<string>();
            foreach (FilterOptions enumValue in enumValues)
            {
                if ((enumValue & options) == enumValue)
                {
                    switch (enumValue)
                    {
                        case FilterOptions.SHOW:
                            values.Add(SHOW_NAME);
                            continue;
                        case FilterOptions.HIDE:
                            if (filterObj.Name == Occurrence.Flags.INLINE || filterObj.Name == Occurrence.Flags.STATIC)
                            {
                                values.Add(HIDE_NAME_SHORT);
                            }
                            else
                            {
                                values.Add(HIDE_NAME);
                            }
                            continue;
                        case FilterOptions.HIDE_WITH_CHILDREN:
                            values.Add(SHOW_CHILDREN_NAME);
                            continue;
                    }

                }
            }
            return values;
        }

        /// <summary>
        /// Turns the filter's current Show value into its combo text. A value with no case falls
        /// back to HIDE_NAME. If the chosen text is not among the offered entries, the hide text
        /// for this filter is used instead, whether or not hide is offered.
        /// </summary>
        private string GetSetValue(FilterObj filter, List<string> filterPopup)
        {
            FilterOptions filterOption = filter.Show;
            string option = HIDE_NAME;
            switch (filterOption)
            {
                case FilterOptions.SHOW:
                    option = SHOW_NAME;
                    break;
                case FilterOptions.HIDE:
                    if (filter.Name == Occurrence.Flags.INLINE || filter.Name == Occurrence.Flags.STATIC)
                    {
                        option = HIDE_NAME_SHORT;
                    }
                    else
                    {
                        option = HIDE_NAME;
                    }

                    break;
                case FilterOptions.HIDE_WITH_CHILDREN:
                    option = SHOW_CHILDREN_NAME;
                    break;
            }

            if (!filterPopup.Contains(option))
            {
                if (filter.Name == Occurrence.Flags.INLINE || filter.Name == Occurrence.Flags.STATIC)
                {
                    option = HIDE_NAME_SHORT;
                }
                else
                {
                    option = HIDE_NAME;
                }
            }
            return option;
        }

        /// <summary>
        /// Committing on every dirty change makes a combo selection raise CellValueChanged
        /// immediately, instead of only when the cell loses focus.
        /// </summary>
        private void dataGridViewFilters_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            if (dataGridViewFilters.IsCurrentCellDirty)
            {
                dataGridViewFilters.CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
        }

        private void dataGridViewFilters_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // Negative row indexes are header cells and have no filter behind them.
            if (e.RowIndex < 0)
            {
                return;
            }

            if (e.ColumnIndex == FilterColumn.Index)
            {
                // The row index doubles as the position in filterList.Values.
                FilterObj filterObj = (FilterObj)filterList.Values.ElementAt(e.RowIndex);
                switch ((string)this.dataGridViewFilters.Rows[e.RowIndex].Cells[e.ColumnIndex].Value)
                {
                    case SHOW_NAME:
                        filterObj.Show = FilterOptions.SHOW;
                        if (filterObj.Name == Occurrence.Flags.FUNCTION_CALL)
                        {
                            oldPopupValue = (string)this.dataGridViewFilters.Rows[e.RowIndex].Cells[e.ColumnIndex].Value;
                        }
                        break;
                    case HIDE_NAME_SHORT:
                    case HIDE_NAME:
                        filterObj.Show = FilterOptions.HIDE;
                        if (filterObj.Name == Occurrence.Flags.FUNCTION_CALL)
                        {
                            oldPopupValue = (string)this.dataGridViewFilters.Rows[e.RowIndex].Cells[e.ColumnIndex].Value;
                        }
                        break;
                    case SHOW_CHILDREN_NAME:
                        filterObj.Show = FilterOptions.HIDE_WITH_CHILDREN;
                        // The warning is raised only for the function-call row, only after
                        // construction, and only for this option. Other choices simply record
                        // themselves in oldPopupValue.
                        if (filterObj.Name == Occurrence.Flags.FUNCTION_CALL && !skipInitialCheck)
                        {
                            timerUndo.Start();                            
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Fetches the icons for the given flags and builds a display image from them. Several
        /// icons are placed side by side in one strip, sized from the first icon's height. The
        /// result is then scaled to 16 px high and 16 px wide per icon. For example, three 20x20
        /// icons make a 60x20 strip, which is drawn into 48x16. When no icons are found, null is
        /// returned.
        /// </summary>
        private Bitmap GetImageForEntities(Occurrence.Flags flags)
        {
            List<Bitmap> filterImages = this.guiconfig.GetIconsFromDictionary("tornetec_eif_swmodule_occurrence", flags, 0);
            Bitmap filterIcon = null;
            Bitmap displayIcon = null;
            if (filterImages.Count == 1)
            {
                filterIcon = filterImages[0];
            }
            if (filterImages.Count > 1)
            {
                int height = filterImages[0].Height;
                int width = filterImages[0].Width * filterImages.Count;
                filterIcon = new Bitmap(width, height);
                using (Graphics graph = Graphics.FromImage(filterIcon))
                {
                    graph.Clear(Color.Transparent);
                    int counter = 0;
                    foreach (Bitmap bitmap in filterImages)
                    {
                        graph.DrawImage(bitmap, new Rectangle(counter, 0, bitmap.Width, bitmap.Height));
                        counter = counter + bitmap.Width;
                    }
                }
            }
            if (filterImages.Count > 0)
            {
                int rawSize = 16;
                int rawWidth = rawSize * filterImages.Count;
                // create a Bitmap 16 px high and 16 px wide per icon and a Graphics object for it
                displayIcon = new Bitmap(rawWidth, rawSize);
                using (Graphics gra = Graphics.FromImage(displayIcon))
                {
                    // draw the whole image on this bitmap scaled to its size (--> will automatically resize the image)
                    gra.DrawImage(filterIcon, 0, 0, rawWidth, rawSize);
                }
                // Only a strip built above is this method's own; a single icon stays the library's.
                if (filterImages.Count > 1)
                {
                    filterIcon.Dispose();
                }
            }
            return displayIcon;
        }

        /// <summary>
        /// Opens online help using the type's GUID, which the Guid attribute on the class fixes.
        /// </summary>
        private void buttonHelp_Click(object sender, EventArgs e)
        {
            torneTec.EIF.Tools.OnlineHelp.OpenHelpID(this, this.GetType().GUID.ToString());
        }

        /// <summary>
        /// Disposes the designer container when disposing. Then the base form releases the
        /// controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. OK and Cancel close the dialog through their DialogResult values. The
        /// two grid handlers are attached here, before the constructor adds any rows, so filling
        /// the rows already triggers them.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            this.labelViewElements = new System.Windows.Forms.Label();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.dataGridViewFilters = new System.Windows.Forms.DataGridView();
            this.IconColumn = new System.Windows.Forms.DataGridViewImageColumn();
            this.ItemsColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.FilterColumn = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.buttonHelp = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewFilters)).BeginInit();
            this.SuspendLayout();
            // 
            // labelViewElements
            // 
            this.labelViewElements.AutoSize = true;
            this.labelViewElements.Location = new System.Drawing.Point(9, 9);
            this.labelViewElements.Name = "labelViewElements";
            this.labelViewElements.Size = new System.Drawing.Size(201, 13);
            this.labelViewElements.TabIndex = 3;
            this.labelViewElements.Text = "Select items to show in the Configuration:";
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(231, 181);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 22);
            this.buttonOK.TabIndex = 2;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(312, 181);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 22);
            this.buttonCancel.TabIndex = 3;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // dataGridViewFilters
            // 
            this.dataGridViewFilters.AllowUserToAddRows = false;
            this.dataGridViewFilters.AllowUserToDeleteRows = false;
            this.dataGridViewFilters.AllowUserToResizeColumns = false;
            this.dataGridViewFilters.AllowUserToResizeRows = false;
            this.dataGridViewFilters.BackgroundColor = System.Drawing.SystemColors.Window;
            this.dataGridViewFilters.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.dataGridViewFilters.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridViewFilters.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.IconColumn,
            this.ItemsColumn,
            this.FilterColumn});
            this.dataGridViewFilters.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
            this.dataGridViewFilters.GridColor = System.Drawing.SystemColors.ControlLight;
            this.dataGridViewFilters.Location = new System.Drawing.Point(12, 25);
            this.dataGridViewFilters.MultiSelect = false;
            this.dataGridViewFilters.Name = "dataGridViewFilters";
            this.dataGridViewFilters.RowHeadersVisible = false;
            this.dataGridViewFilters.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.dataGridViewFilters.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridViewFilters.ShowCellErrors = false;
            this.dataGridViewFilters.ShowCellToolTips = false;
            this.dataGridViewFilters.ShowEditingIcon = false;
            this.dataGridViewFilters.ShowRowErrors = false;
            this.dataGridViewFilters.Size = new System.Drawing.Size(456, 150);
            this.dataGridViewFilters.TabIndex = 0;
            this.dataGridViewFilters.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridViewFilters_CellValueChanged);
            this.dataGridViewFilters.CurrentCellDirtyStateChanged += new System.EventHandler(this.dataGridViewFilters_CurrentCellDirtyStateChanged);
            // 
            // IconColumn
            // 
            this.IconColumn.HeaderText = "";
            this.IconColumn.Name = "IconColumn";
            this.IconColumn.ReadOnly = true;
            this.IconColumn.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.IconColumn.Width = 50;
            // 
            // ItemsColumn
            // 
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            this.ItemsColumn.DefaultCellStyle = dataGridViewCellStyle2;
            this.ItemsColumn.HeaderText = "Item";
            this.ItemsColumn.MinimumWidth = 190;
            this.ItemsColumn.Name = "ItemsColumn";
            this.ItemsColumn.ReadOnly = true;
            this.ItemsColumn.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.ItemsColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.ItemsColumn.Width = 190;
            // 
            // FilterColumn
            // 
            this.FilterColumn.HeaderText = "Filter";
            this.FilterColumn.MinimumWidth = 210;
            this.FilterColumn.Name = "FilterColumn";
            this.FilterColumn.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.FilterColumn.Width = 210;
            // 
            // buttonHelp
            // 
            this.buttonHelp.Location = new System.Drawing.Point(393, 181);
            this.buttonHelp.Name = "buttonHelp";
            this.buttonHelp.Size = new System.Drawing.Size(75, 22);
            this.buttonHelp.TabIndex = 1;
            this.buttonHelp.Text = "Help";
            this.buttonHelp.UseVisualStyleBackColor = true;
            this.buttonHelp.Click += new System.EventHandler(this.buttonHelp_Click);
            // 
            // FilterDialog
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(480, 207);
            this.Controls.Add(this.buttonHelp);
            this.Controls.Add(this.dataGridViewFilters);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.labelViewElements);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FilterDialog";
            this.ShowIcon = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Filter ...";
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewFilters)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
