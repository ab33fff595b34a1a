// Stand-in for the host's definitions: the interfaces between host, GUI library and services,
// and the message, filter and occurrence-flag types.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using TorneTec.Hbc.Data;
using torneTec.EIF.Messages.Definitions;

namespace torneTec.EIF.GUI.Definitions.Interfaces
{
    /// <summary>What the host calls on the GUI library.</summary>
    public interface IFGUILibrary
    {
        void Init(Container handle, Container flags);
        void SetFilters(Dictionary<object, object> filters);
        void SetFilters(string filterBuffer, bool caseSensitive);
        void SetConfigurationVisibleTreeCtrl(Control tv);
        void MainGUIVisible();
        void OpenProject(string projectPath);
        bool ApplicationExit();
    }

    public interface IFGUILibrarySetGetObject
    {
        object GetObject();
        void SetParentObject(object parent);
    }

    public interface IFGUILibrarySetMenu
    {
        void SetMenuFile(object menuStrip);
        void SetMenuView(object menuStrip);
        void SetMenuExport(object menuStrip);
        void SetMenuHelp(object menuStrip);
    }

    public interface IFGUILibraryGetGroupName
    {
        string GetGroupName(string name);
    }

    public interface IFGUIExtendedTreeCreateControl
    {
        Control Create(string name, string dynEnv, List<string> guiConfigXMLs, Func<object, string> methodGetGroupIconName,
            int expandedLevel, out object sI, int initialWidth);
    }

    public interface IFGUIPropertyTreeCreateControl
    {
        Control Create(Control parent, string viewName, List<string> guiConfigXMLs);
    }

    /// <summary>A page of the wizard.</summary>
    public interface IFWizChildControls
    {
        void GetControls(out Control[] controls, out object[] defValues);
        string GetStepName(string text);
        /// <summary>true: valid (pageParams set); false: invalidCtrl is wrong; null: cancelled.</summary>
        bool? GetValidatedParams(out object pageParams, out Control invalidCtrl, bool showMessages);
    }

    public interface IFMainGUI
    {
        void SetToolStripFilterIcon(bool filtered, string toolTip);
        void ClearSearchBuffer();
        void ClearFilter();
        bool OpenSetDebugFlagsDlg(List<string> current, out List<string> newFlags);
        void OpenAboutDlg();
        void AddNewControl(Control parent, string name, Control control);
        void RemoveControl(Control parent, Control control);
    }

    public interface IFUndoRedo
    {
        void SetParentObject(IProgramState programState);
        string GetLastTransactionName();
        void ClearUndo();
    }

    public interface IFExport
    {
        void Config(object tool, Form owner);
        void Perform(object tool, Form owner);
    }

    public interface IFExportValidateMenu
    {
        bool ConfigureIsAllowed(object tool);
        bool PerformIsAllowed(object tool);
    }
}

namespace torneTec.EIF.GUI.Definitions
{
    using torneTec.EIF.Dataobject.Definitions.SWModule;

    [Flags]
    public enum FilterOptions
    {
        SHOW = 0x1,
        HIDE = 0x2,
        HIDE_WITH_CHILDREN = 0x4
    }

    /// <summary>A filter of the View menu: which occurrences it covers, how they are shown, what may be chosen.</summary>
    public class FilterObj
    {
        public Occurrence.Flags Name;
        public string DisplayName;
        public FilterOptions Show;
        public FilterOptions Allowed;

        public FilterObj(Occurrence.Flags name, string displayName, FilterOptions show, FilterOptions allowed)
        {
            Name = name;
            DisplayName = displayName;
            Show = show;
            Allowed = allowed;
        }
    }
}

namespace torneTec.EIF.Dataobject.Definitions.SWModule
{
    public static class Occurrence
    {
        /// <summary>0 means no flag.</summary>
        [Flags]
        public enum Flags
        {
            FUNCTION_CALL = 0x1,
            INLINE = 0x2,
            STATIC = 0x4,
            EXTERN = 0x8
        }
    }
}

namespace torneTec.EIF.Messages.Definitions
{
    /// <summary>Message kinds; Info and Error are other spellings of INFORMATION and ERROR.</summary>
    public enum MessageType
    {
        INFORMATION = 0,
        WARNING = 1,
        ERROR = 2,
        Info = INFORMATION,
        Error = ERROR
    }
}

namespace torneTec.EIF.Messages.Definitions.Interfaces
{
    public interface IFMessages
    {
        void AddMessage(MessageType type, string module, object source, string format, params object[] args);
        /// <summary>Shown only when one of the flags is set.</summary>
        void AddDebugMessage(string[] flags, MessageType type, string module, object source, string format, params object[] args);
        List<string> GetDebugFlags();
        void SetDebugFlags(List<string> flags);
    }

    public interface IFMessagesProgress
    {
        int GetProgressHandle(string sender, int stepCount);
        void AddMessage(int handle, int step, string textId, string format, params object[] args);
        void ReleaseProgressHandle(int handle);
        void Hide(bool hide);
        void CloseDialog();
    }
}

namespace torneTec.EIF.Datamanager
{
    public interface IFDataManager
    {
        /// <summary>A container with "DataKernel" (kernel Access) and, unkeyed, the management Access.</summary>
        Container GetHandle(Container handle, Container flags);
    }
}

namespace torneTec.EIF.Datamanager.Palladion
{
    public interface IDatamodel
    {
        /// <summary>A new, empty model of the current version.</summary>
        void GetNewDataModelInstance(out Access kernel, out Access management);
    }
}

namespace torneTec.EIF.Importer.Definitions
{
    public interface IFImporter
    {
        void Import(Container handle, Location file, Container flags);
    }
}
