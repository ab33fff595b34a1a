// Stand-in for the host's wizard dialog, for the one page the library passes: filled from the defaults in
// forms[name]; the page's validated parameters (IFWizChildControls) are stored back under its name on Finish.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using torneTec.EIF.GUI.Definitions.Interfaces;

namespace torneTec.EIF.Tools
{
    public class MainWizardDialog : Form
    {
        private readonly Dictionary<string, object> forms;
        private readonly string name;
        private readonly Control page;
        private readonly Button finish = new Button { Text = "Finish" }, cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };

        public MainWizardDialog(Dictionary<string, object> forms, List<string> names, List<Control> controls)
        {
            this.forms = forms;
            name = names[0];
            page = controls[0];
            Text = "Wizard - step 1 of 1";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            var title = new Label { Dock = DockStyle.Top, Height = 36, Padding = new Padding(12, 10, 0, 0), Text = name };
            title.Font = new Font(Font, FontStyle.Bold);
            var body = new Panel { Dock = DockStyle.Fill };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 40, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(8) };
            buttons.Controls.AddRange(new Control[] { cancel, finish });
            Controls.AddRange(new Control[] { body, buttons, title });
            AcceptButton = finish;
            CancelButton = cancel;
            finish.Click += (s, e) => { if (StorePage()) DialogResult = DialogResult.OK; };
            ClientSize = new Size(page.Width + 24, page.Height + 24 + title.Height + buttons.Height);
            object defaults;
            forms.TryGetValue(name, out defaults);
            foreach (var d in (defaults as Dictionary<string, object>) ?? new Dictionary<string, object>())
            {
                foreach (Control c in page.Controls.Find(d.Key, true)) Fill(c, d.Value);
            }
            page.Location = new Point(12, 12);
            body.Controls.Add(page);
            page.Visible = true;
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

        /// <summary>
        /// Enter is Finish's click with the focus left where it is: Mono would first move it to the button, and the
        /// page's Leave check would put the last accepted name back before the click reads it.
        /// </summary>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            if (keyData == Keys.Enter && !(ActiveControl is IButtonControl))
            {
                finish.PerformClick();
                return true;
            }
            return base.ProcessDialogKey(keyData);
        }

        /// <summary>Validates the page: stores its parameters, or focuses the invalid control and stays.</summary>
        private bool StorePage()
        {
            var wizardPage = page as IFWizChildControls;
            if (wizardPage == null) return true;
            object pageParams;
            Control invalid;
            bool? valid = wizardPage.GetValidatedParams(out pageParams, out invalid, true);
            if (valid == true)
            {
                forms[name] = pageParams;
                return true;
            }
            if (valid == false && invalid != null) invalid.Focus();
            return false;
        }
    }
}
