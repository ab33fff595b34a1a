// Tests of the library as the example host starts it: menus, the default library written by Init, the icon
// library and the group names read from the working directory.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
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

        /// <summary>With another host tool or other filters than the example's own.</summary>
        internal Host(HostTool tool, Dictionary<object, object> filters)
        {
            Tool = tool;
            Gui = ExampleHost.Program.Start(Form, Tool, new string[0], filters);
        }

        public void Dispose()
        {
            Form.Dispose();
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
