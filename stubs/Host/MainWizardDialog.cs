// Stand-in for the host's wizard dialog: one page per control, filled from the defaults in forms[name];
// each page's validated parameters (IFWizChildControls) are stored back under its name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using torneTec.EIF.GUI.Definitions.Interfaces;

namespace torneTec.EIF.Tools
{
    public class MainWizardDialog : Form
    {
        private readonly Dictionary<string, object> forms;
        private readonly List<string> names;
        private readonly List<Control> pages;
        private readonly Label title = new Label { Dock = DockStyle.Top, Height = 36, Padding = new Padding(12, 10, 0, 0) };
        private readonly Panel body = new Panel { Dock = DockStyle.Fill };
        private readonly Button back = new Button { Text = "< Back" }, next = new Button { Text = "Next >" };
        private readonly Button finish = new Button { Text = "Finish" }, cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
        private int index;

        public MainWizardDialog(Dictionary<string, object> forms, List<string> names, List<Control> controls)
        {
            this.forms = forms;
            this.names = names;
            pages = controls;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            title.Font = new Font(Font, FontStyle.Bold);
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 40, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(8) };
            buttons.Controls.AddRange(new Control[] { cancel, finish, next, back });
            Controls.AddRange(new Control[] { body, buttons, title });
            CancelButton = cancel;
            back.Click += (s, e) => ShowPage(index - 1);
            next.Click += (s, e) => { if (StorePage()) ShowPage(index + 1); };
            finish.Click += (s, e) => { if (StorePage()) DialogResult = DialogResult.OK; };
            ClientSize = new Size(pages.Max(p => p.Width) + 24, pages.Max(p => p.Height) + 24 + title.Height + buttons.Height);
            for (int i = 0; i < pages.Count; i++)
            {
                object defaults;
                forms.TryGetValue(names[i], out defaults);
                foreach (var d in (defaults as Dictionary<string, object>) ?? new Dictionary<string, object>())
                {
                    foreach (Control c in pages[i].Controls.Find(d.Key, true)) Fill(c, d.Value);
                }
            }
            ShowPage(0);
        }

        /// <summary>Text boxes get the string; combo boxes the items, the first one selected.</summary>
        private static void Fill(Control c, object value)
        {
            var combo = c as ComboBox;
            if (combo != null && value is IEnumerable && !(value is string))
            {
                combo.Items.Clear();
                foreach (object item in (IEnumerable)value) combo.Items.Add(item);
                if (combo.Items.Count > 0) combo.SelectedIndex = 0;
            }
            else
            {
                c.Text = Convert.ToString(value);
            }
        }

        private void ShowPage(int i)
        {
            body.Controls.Clear();
            index = i;
            pages[i].Location = new Point(12, 12);
            body.Controls.Add(pages[i]);
            pages[i].Visible = true;
            title.Text = names[i];
            Text = "Wizard - step " + (i + 1) + " of " + pages.Count;
            back.Enabled = i > 0;
            next.Enabled = i < pages.Count - 1;
            finish.Enabled = !next.Enabled;
            AcceptButton = next.Enabled ? next : finish;
        }

        /// <summary>Validates the current page: stores its parameters, or focuses the invalid control and stays.</summary>
        private bool StorePage()
        {
            var page = pages[index] as IFWizChildControls;
            if (page == null) return true;
            object pageParams;
            Control invalid;
            bool? valid = page.GetValidatedParams(out pageParams, out invalid, true);
            if (valid == true)
            {
                forms[names[index]] = pageParams;
                return true;
            }
            if (valid == false && invalid != null) invalid.Focus();
            return false;
        }
    }
}
