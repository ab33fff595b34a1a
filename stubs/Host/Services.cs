// Stand-ins for the host services: undo/redo helper, exporter, online help, the disclaimer setting
// and the icon-file reader.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using TorneTec.Hbc.Data;
using TorneTec.Hbc.Data.Helpers.ProgramState;
using torneTec.EIF.GUI.Definitions.Interfaces;

namespace torneTec.EIF
{
    /// <summary>Undo information from the program state's history of its current access.</summary>
    public class UndoRedoHelper : IFUndoRedo
    {
        private ProgramState programState;

        public void SetParentObject(IProgramState programState) { this.programState = (ProgramState)programState; }

        /// <summary>The history of the current access; null when there is none.</summary>
        private IForwardBackward<IUndoRedo> History() { return programState.GetHistory(programState.CurrentAccessInstance); }

        public string GetLastTransactionName()
        {
            IForwardBackward<IUndoRedo> history = History();
            return history == null || history.Current == null ? "" : history.Current.Name;
        }

        public void ClearUndo()
        {
            IForwardBackward<IUndoRedo> history = History();
            if (history != null) history.Clear();
        }
    }

    /// <summary>Prints what it is asked; an export can be performed once it was configured for that tool.</summary>
    public class Exporter : IFExport, IFExportValidateMenu
    {
        private readonly HashSet<object> configured = new HashSet<object>();

        public void Config(object tool, Form owner)
        {
            configured.Add(Object.GetInterface<object>(tool));
            Console.WriteLine("[EXPORT] configured with {0} for '{1}'", Object.GetInterface<object>(tool).GetType().Name, owner.Text);
        }

        public void Perform(object tool, Form owner)
        {
            Console.WriteLine(PerformIsAllowed(tool) ? "[EXPORT] performed with {0} for '{1}'" : "[EXPORT] not configured with {0} for '{1}'",
                Object.GetInterface<object>(tool).GetType().Name, owner.Text);
        }

        public bool ConfigureIsAllowed(object tool) { return Object.GetInterface<object>(tool) is Datamanager.IFDataManager; }

        public bool PerformIsAllowed(object tool) { return configured.Contains(Object.GetInterface<object>(tool)); }
    }
}

namespace torneTec.EIF.Tools
{
    public static class OnlineHelp
    {
        private static void Open(Control owner, string topic)
        {
            Console.WriteLine("[HELP] {0} (from '{1}')", topic, owner == null ? "" : owner.Text);
        }

        public static void OpenContentsHelp(Control owner) { Open(owner, "Contents"); }
        public static void OpenSearchHelp(Control owner) { Open(owner, "Search"); }
        public static void OpenUsingHelp(Control owner) { Open(owner, "Using torneTec HelpDesk"); }
        public static void OpenHelpID(Control owner, string id) { Open(owner, "Topic " + id); }
    }

    /// <summary>Every image of an .ico file, each as an icon of its own.</summary>
    public class IconInfo
    {
        public readonly List<Icon> Images = new List<Icon>();

        public IconInfo(string path)
        {
            byte[] data = File.ReadAllBytes(path);
            int count = BitConverter.ToUInt16(data, 4);
            for (int i = 0; i < count; i++)
            {
                int entry = 6 + 16 * i;
                int size = BitConverter.ToInt32(data, entry + 8);
                int offset = BitConverter.ToInt32(data, entry + 12);
                var one = new byte[22 + size];
                Array.Copy(data, 0, one, 0, 4);
                one[4] = 1;
                Array.Copy(data, entry, one, 6, 12);
                BitConverter.GetBytes(22).CopyTo(one, 18);
                Array.Copy(data, offset, one, 22, size);
                Images.Add(new Icon(new MemoryStream(one)));
            }
        }
    }
}

namespace EIFMGR
{
    /// <summary>The General/ShowDisclaimer setting in the library's settings file (true when missing).</summary>
    public static class DisclaimerDialog
    {
        private static string SettingsFile()
        {
            AssemblyName n = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName();
            return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\torneTec\\" + n.Name + "\\"
                + n.Version.Major + "." + n.Version.Minor + "." + n.Version.Build + "\\ECUIFManagerSettings.xml";
        }

        private static XmlDocument Load()
        {
            var doc = new XmlDocument { XmlResolver = null };
            try
            {
                doc.Load(SettingsFile());
            }
            catch (Exception)
            {
                doc = new XmlDocument { XmlResolver = null };
            }
            return doc;
        }

        public static bool GetShowDisclaimer()
        {
            XmlNode node = Load().SelectSingleNode("/torneTec/General/ShowDisclaimer");
            bool show;
            return node == null || !bool.TryParse(node.InnerText, out show) || show;
        }

        public static void ChangeSettingsFile(bool show)
        {
            XmlDocument doc = Load();
            XmlNode root = doc.SelectSingleNode("/torneTec");
            if (root == null)
            {
                doc = new XmlDocument { XmlResolver = null };
                doc.AppendChild(doc.CreateXmlDeclaration("1.0", "", ""));
                root = doc.AppendChild(doc.CreateElement("torneTec"));
            }
            XmlNode general = root.SelectSingleNode("General") ?? root.AppendChild(doc.CreateElement("General"));
            XmlNode node = general.SelectSingleNode("ShowDisclaimer") ?? general.AppendChild(doc.CreateElement("ShowDisclaimer"));
            node.InnerText = show.ToString();
            string file = SettingsFile();
            Directory.CreateDirectory(file.Substring(0, file.LastIndexOf('\\')));
            doc.Save(file);
        }
    }
}
