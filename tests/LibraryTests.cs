// Tests of the library as the example host starts it: menus, the default library written by Init, the icon
// library and the group names read from the working directory.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using torneTec.EIF;
using torneTec.EIF.GUI.Library;
using Xunit;

namespace Tests
{
    /// <summary>The example window with the library joined to it, started once for a test class.</summary>
    public class Host : IDisposable
    {
        public readonly Form Form = new Form();
        public readonly HostTool Tool;
        public readonly GuiConfiguration Gui;

        public Host() : this(new HostTool(), null) { }

        /// <summary>With another host tool, other filters than the example's own or a command line.</summary>
        internal Host(HostTool tool, Dictionary<object, object> filters, params string[] args)
        {
            Tool = tool;
            Gui = ExampleHost.Program.Start(Form, Tool, args, filters);
            Form.Show(); // as Application.Run shows it
        }

        public void Dispose()
        {
            // The library's pending menu update would otherwise tick on this disposed window in a later dialog's loop.
            ((Timer)typeof(GuiConfiguration).GetField("t_menuUpdate", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Gui)).Stop();
            Form.Dispose();
        }
    }

    /// <summary>Answers the modal dialogs a click opens, as a user would.</summary>
    public static class Dialog
    {
        /// <summary>
        /// Runs click while a timer (it ticks in the dialog's message loop) hands the first modal form opened in
        /// the meantime to answer, which fills its boxes and presses a button; what answer throws is thrown here.
        /// </summary>
        public static void Answer(Action click, Action<Form> answer)
        {
            Form[] open = Application.OpenForms.Cast<Form>().ToArray();
            Exception failed = null;
            using (var timer = new Timer { Interval = 20 })
            {
                timer.Tick += (s, e) =>
                {
                    Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && !open.Contains(f));
                    if (dialog == null) return;
                    timer.Stop();
                    try
                    {
                        answer(dialog);
                    }
                    catch (Exception x)
                    {
                        failed = x;
                        dialog.Close();
                    }
                };
                timer.Start();
                click();
            }
            if (failed != null) throw failed;
        }

        /// <summary>Presses the button of the given text (a message box's too).</summary>
        public static void Answer(Action click, string button)
        {
            Answer(click, d => Press(d, button));
        }

        public static void Press(Form dialog, string button)
        {
            Find<Button>(dialog).First(b => b.Text.Replace("&", "") == button).PerformClick();
        }

        /// <summary>The controls of a type in a dialog or window, however deep, each before those it holds.</summary>
        public static IEnumerable<T> Find<T>(Control c) where T : Control
        {
            return c.Controls.Cast<Control>().SelectMany(x => (x is T ? new[] { (T)x } : new T[0]).Concat(Find<T>(x)));
        }
    }

    public class LibraryTests : IClassFixture<Host>
    {
        private const string Occurrence = "tornetec_eif_swmodule_occurrence";
        private readonly Host host;

        public LibraryTests(Host host)
        {
            this.host = host;
        }

        [Fact]
        public void StartAddsTheMenusAndWritesTheDefaultLibrary()
        {
            Assert.Equal(new[] { "File", "View", "Export", "Help" },
                         host.Form.MainMenuStrip.Items.Cast<ToolStripItem>().Select(i => i.Text));
            string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            Assert.NotEmpty(Directory.GetFiles(local, "DefaultLibrary.dpkg", SearchOption.AllDirectories));
        }

        private Color IconColour(string type, uint flags, uint status)
        {
            return host.Gui.GetIconFromDictionary(type, flags, status).GetPixel(8, 8);
        }

        [Fact]
        public void IconLookupTakesTheFirstFlagsKeyHoldingAllFlagsElseKeyZero()
        {
            Assert.Equal(Color.FromArgb(0, 120, 255), IconColour(Occurrence, 0x2, 0));
            Assert.Equal(Color.FromArgb(120, 120, 120), IconColour(Occurrence, 0x5, 0));
            Assert.Equal(Color.FromArgb(60, 60, 60), IconColour(Occurrence, 0x15, 1));
            Assert.Null(host.Gui.GetIconFromDictionary(Occurrence, 0x20, 0));
            Assert.Equal(Color.FromArgb(220, 0, 0), IconColour("tornetec_eif_swmodule_function", 0x12, 0));
            Assert.Null(host.Gui.GetIconFromDictionary("unknown", 0, 0));
        }

        [Fact]
        public void GroupNamesComeFromTheGroupLibrary()
        {
            Assert.Equal("Occurrences", host.Gui.GetGroupName(Occurrence));
            Assert.Equal(host.Gui.defaultGroupName, host.Gui.GetGroupName("tornetec_eif_cfg_status"));
        }
    }
}
