// Stand-in for the host tool object (application root and main GUI): messages, progress, data manager,
// importer and main-window services; results are written to standard output.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TorneTec.Hbc.Data;
using TorneTec.Hbc.Data.Kernel;
using TorneTec.Hbc.Data.Kernel.Serialization;
using torneTec.EIF.Datamanager;
using torneTec.EIF.Datamanager.Palladion;
using torneTec.EIF.GUI.Definitions.Interfaces;
using torneTec.EIF.Importer.Definitions;
using torneTec.EIF.Messages.Definitions;
using torneTec.EIF.Messages.Definitions.Interfaces;

namespace torneTec.EIF
{
    public class HostTool : IFMessages, IFMessagesProgress, IDatamodel, IFDataManager, IFImporter, IFMainGUI
    {
        private static readonly string[] typeNames = { "INFORMATION", "WARNING", "ERROR" };
        private List<string> debugFlags = new List<string>();
        private readonly HashSet<int> progressHandles = new HashSet<int>();
        private int lastProgressHandle;
        private DataModel current;
        private bool libraryGiven;

        /// <summary>Raised by SetToolStripFilterIcon with the filter state and its tooltip.</summary>
        public event Action<bool, string> FilterIconChanged;
        public event Action FilterCleared;

        /// <summary>Registers this tool as ApplRoot and MainGUI, and the UndoRedoHelper and exporter components.</summary>
        public void Register()
        {
            Object.Register("torneTec.EIF.ApplRoot", () => this);
            Object.Register("torneTec.EIF.MainGUI", () => this);
            Object.Register("torneTec.EIF.UndoRedoHelper", () => new UndoRedoHelper());
            Object.Register("torneTec.EIF.GUI.Exporter.Base", () => new Exporter());
        }

        private static string Format(string format, object[] args)
        {
            return args == null || args.Length == 0 ? format : string.Format(format, args);
        }

        public void AddMessage(MessageType type, string module, object source, string format, params object[] args)
        {
            Console.WriteLine("[{0}] {1}: {2}", typeNames[(int)type], module, Format(format, args));
        }

        public void AddDebugMessage(string[] flags, MessageType type, string module, object source, string format, params object[] args)
        {
            if (flags.Any(debugFlags.Contains))
            {
                AddMessage(type, module, source, format, args);
            }
        }

        public List<string> GetDebugFlags() { return new List<string>(debugFlags); }

        public void SetDebugFlags(List<string> flags)
        {
            debugFlags = new List<string>(flags);
            Console.WriteLine("[DEBUG FLAGS] " + string.Join(", ", debugFlags));
        }

        public int GetProgressHandle(string sender, int stepCount)
        {
            progressHandles.Add(++lastProgressHandle);
            Console.WriteLine("[PROGRESS {0}] {1}: started, {2} steps", lastProgressHandle, sender, stepCount);
            return lastProgressHandle;
        }

        public void AddMessage(int handle, int step, string textId, string format, params object[] args)
        {
            Console.WriteLine("[PROGRESS {0}] step {1}: {2}", handle, step, Format(format, args));
        }

        public void ReleaseProgressHandle(int handle)
        {
            if (progressHandles.Remove(handle)) Console.WriteLine("[PROGRESS {0}] finished", handle);
        }

        public void Hide(bool hide) { Console.WriteLine("[PROGRESS] " + (hide ? "hidden" : "shown")); }

        public void CloseDialog()
        {
            foreach (int h in progressHandles.ToList()) ReleaseProgressHandle(h);
        }

        public void GetNewDataModelInstance(out Access kernel, out Access management)
        {
            DataModel m = DefaultModel.Create(false);
            kernel = m.Kernel;
            management = m.Management;
        }

        /// <summary>
        /// The current kernel/management pair, made when there is none or it was disposed (the first one holds
        /// the host's default library, which the GUI library saves and loads into new projects). NoReference
        /// disposes and forgets it; AccessTransactionInstance hands it inside a write transaction that the
        /// container's Dispose ends.
        /// </summary>
        public Container GetHandle(Container handle, Container flags)
        {
            var c = new Container("DataManager", "Handle");
            if (flags.Contains(SessionFlags.NoReference))
            {
                if (current != null)
                {
                    current.Management.Dispose();
                    current.Kernel.Dispose();
                    current = null;
                }
                return c;
            }
            if (current == null || current.Kernel.IsDisposed || current.Management.IsDisposed)
            {
                current = DefaultModel.Create(!libraryGiven);
                libraryGiven = true;
            }
            Access management = current.Management;
            c.Add(management);
            c.Add("DataKernel", current.Kernel);
            if (flags.Contains(SessionFlags.AccessTransactionInstance))
            {
                IAccessTransaction t = management.TransactionAspect.StartWriteTransaction(true, true);
                c.DisposeAction = () => management.TransactionAspect.EndWriteTransaction(t);
            }
            return c;
        }

        public void Import(Container handle, Location file, Container flags)
        {
            Console.WriteLine("[IMPORT] reading " + file.GetFilePathAndName());
            using (IDeserializer deserializer = Deserializer.Create(handle.Get<Access>("DataKernel"),
                file.OpenCryptStream(FileMode.Open, FileAccess.Read, FileShare.Read)))
            {
                deserializer.Deserialize();
            }
            Console.WriteLine("[IMPORT] finished " + file.GetFilePathAndName());
        }

        public void SetToolStripFilterIcon(bool filtered, string toolTip)
        {
            Console.WriteLine("[FILTER] {0} {1}", filtered ? "on" : "off", toolTip);
            if (FilterIconChanged != null) FilterIconChanged(filtered, toolTip);
        }

        public void ClearSearchBuffer()
        {
            Console.WriteLine("[SEARCH] cleared");
        }

        public void ClearFilter()
        {
            Console.WriteLine("[FILTER] cleared");
            if (FilterCleared != null) FilterCleared();
        }

        /// <summary>A text box of comma-separated flags with OK/Cancel.</summary>
        public bool OpenSetDebugFlagsDlg(List<string> current, out List<string> newFlags)
        {
            newFlags = null;
            var box = new TextBox { Text = string.Join(", ", current), Width = 336 };
            using (Form f = Dialog("Set Debug Flags", box, true))
            {
                if (f.ShowDialog() != DialogResult.OK) return false;
            }
            newFlags = box.Text.Split(',').Select(s => s.Trim()).Where(s => s != "").ToList();
            return true;
        }

        public void OpenAboutDlg()
        {
            AssemblyName n = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName();
            var text = new Label { Text = n.Name + "\nVersion " + n.Version + "\n\nHost stand-in for the GUI library.", Size = new Size(336, 60) };
            using (Form f = Dialog("About " + n.Name, text, false))
            {
                f.ShowDialog();
            }
        }

        private static Form Dialog(string title, Control content, bool withCancel)
        {
            var f = new Form
            {
                Text = title, FormBorderStyle = FormBorderStyle.FixedDialog, MaximizeBox = false, MinimizeBox = false,
                ShowInTaskbar = false, StartPosition = FormStartPosition.CenterParent, ClientSize = new Size(360, 118)
            };
            content.Location = new Point(12, 12);
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(withCancel ? 192 : 273, 84) };
            f.Controls.AddRange(new Control[] { content, ok });
            f.AcceptButton = ok;
            if (withCancel)
            {
                var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(273, 84) };
                f.Controls.Add(cancel);
                f.CancelButton = cancel;
            }
            return f;
        }

        public void AddNewControl(Control parent, string name, Control control)
        {
            control.Dock = DockStyle.Fill;
            parent.Controls.Add(control);
        }

        public void RemoveControl(Control parent, Control control) { parent.Controls.Remove(control); }
    }
}

namespace torneTec.EIF.Datamanager.Palladion
{
    using torneTec.EIF.Dataobject.Definitions.SWModule;

    /// <summary>The data manager's model: version, entity types, stored hierarchy and the host's default library (IsValid: false marks an error).</summary>
    public static class DefaultModel
    {
        public const int Version = 2;
        public const string FunctionType = "torneTec_EIF_SWModule_Function";
        public const string OccurrenceType = "torneTec_EIF_SWModule_Occurrence";
        public const string StatusType = "torneTec_EIF_Cfg_Status";
        public const string HierarchyRelation = "ConfigurationHierarchy";
        public static readonly string[] EntityTypes = { FunctionType, OccurrenceType, StatusType };

        public static DataModel Create(bool withLibrary)
        {
            var m = new DataModel(Version, EntityTypes);
            if (withLibrary)
            {
                IObjectBase scheduler = Add(m, FunctionType, "Scheduler", 0, null);
                Add(m, OccurrenceType, "Init", Occurrence.Flags.FUNCTION_CALL, scheduler);
                Add(m, OccurrenceType, "Cycle", Occurrence.Flags.FUNCTION_CALL | Occurrence.Flags.STATIC, scheduler);
                IObjectBase cycle = Add(m, FunctionType, "Cycle", 0, null);
                Add(m, OccurrenceType, "ReadInputs", Occurrence.Flags.INLINE, cycle);
                m.SetValue(Add(m, OccurrenceType, "CanSend", Occurrence.Flags.EXTERN, cycle), "IsValid", false);
                m.SetValue(m.CreateObject(StatusType), "Name", "OK");
            }
            return m;
        }

        private static IObjectBase Add(DataModel m, string type, string name, Occurrence.Flags flags, IObjectBase parent)
        {
            IObjectBase o = m.CreateObject(type);
            m.SetValue(o, "Name", name);
            m.SetValue(o, "Flags", (uint)flags);
            m.SetValue(o, "IsDisabled", false);
            m.SetValue(o, "IsValid", true);
            m.AddEdge(HierarchyRelation, parent, o);
            return o;
        }
    }
}
