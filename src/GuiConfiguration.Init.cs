/*
 * Holds the state shared by all parts of GuiConfiguration and sets the class up in two stages. The
 * constructor builds the program state, loads icons and groups, creates the helper objects by type
 * name and subscribes to current-instance changes. Init then receives the host handle, derives
 * per-version storage paths and writes the default library file from a temporary application,
 * which it removes again. The host wires the main form and the menus through SetParentObject and
 * the SetMenu… calls. GetGroupName and the menu accessors serve the host afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using torneTec.EIF.GUI.Definitions.Interfaces;
using torneTec.EIF.Messages.Definitions;
using torneTec.EIF.Messages.Definitions.Interfaces;
using torneTec.EIF.Datamanager;
using torneTec.EIF.Importer.Definitions;

using torneTec.EIF.Datamanager.Palladion;
using torneTec.EIF.Tools;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.GUIDataStructures.ViewController;
using torneTec.Common.Foundation.GUIDataStructures.Menus;

using TorneTec.Hbc.Data;
using TorneTec.Hbc.Data.Kernel;
using TorneTec.Hbc.Data.Kernel.Serialization;


namespace torneTec.EIF.GUI.Library
{
    /**
     * Implementation of the dynamic EIF library interface with a library containing of a combination of the interface
     * <a href="..\..\..\..\..\GUI.definitions\html\T_torneTec_EIF_GUI_Definitions_Interfaces_IFGUILibrary.htm">IFGUILibrarySetParentObject</a>
     * and the interface <a href="..\..\..\..\..\GUI.definitions\html\T_torneTec_EIF_GUI_Definitions_Interfaces_IFGUILibrarySetMenu.htm">IFGUILibrarySetMenu</a>
     * member functionality. For the interface member functionality please refer to the appropriate interface along
     * the inheritance tree.
     */
    public partial class GuiConfiguration : IFGUILibrary, IFGUILibrarySetGetObject, IFGUILibrarySetMenu, IFGUILibraryGetGroupName
    {
        /// <summary>
        /// The object given to the constructor, stored only.
        /// </summary>
        private object baseObject;
        /// <summary>
        /// Handle and flags come from Init and are passed to the data manager each time a handle is
        /// opened.
        /// </summary>
        private Container Handle;
        private Container flags;
        /// <summary>
        /// The host tool object, taken from the Handle's "Tool" entry. Every interface lookup for
        /// messages, data manager, importer and main GUI goes through it.
        /// </summary>
        private Object Tool;

        private IFMessages IFMsg;
        private IFMessagesProgress IFWait;
        private IFExport IFExporter;
        private IFExportValidateMenu IFExporterValidateMenu;
        
        /// <summary>
        /// Project file extension. Projects are stored as "&lt;root&gt;&lt;name&gt;\Project.EIFP".
        /// </summary>
        private readonly string extProject = ".EIFP";
        /// <summary>
        /// Extension of the default library file that Init writes under the per-version data
        /// folder.
        /// </summary>
        private readonly string extLibrary = ".dpkg";

        // Initial implementation parameters
        private Dictionary<object, object> filterList = new Dictionary<object, object>();

        /// <summary>
        /// One entry per single flag bit, derived from filterList by UpdateListForRelations and
        /// returned by GetFilters.
        /// </summary>
        private Dictionary<Dataobject.Definitions.SWModule.Occurrence.Flags, GUI.Definitions.FilterOptions> filterListForRelations = new Dictionary<Dataobject.Definitions.SWModule.Occurrence.Flags, GUI.Definitions.FilterOptions>();
        /// <summary>
        /// The current name-search text. An empty value means no name filter.
        /// </summary>
        private string filterBufferForRelations = "";
        /// <summary>
        /// Regex per search text; AddToRegexCache clears it once it holds more than 30 entries.
        /// </summary>
        private Dictionary<string, System.Text.RegularExpressions.Regex> regexCache = new Dictionary<string, System.Text.RegularExpressions.Regex>();
        /// <summary>
        /// Relation accessor per Regex instance. It is cleared together with regexCache and when a
        /// project is closed.
        /// </summary>
        private Dictionary<System.Text.RegularExpressions.Regex, IRelationAccessor> regexRelCache = new Dictionary<System.Text.RegularExpressions.Regex, IRelationAccessor>();
        private bool filterBufferForRelationsCaseSensitive = false;
        /// <summary>
        /// These static paths are set by Init and shared by every instance.
        /// </summary>
        private static string libraryPath;
        private static Location libraryFileDir;
        private static Location libraryFile;
        private System.Windows.Forms.Control configTreeViewCtrl;

        /// <summary>
        /// Keyed by lowercased type name, then by flags value (0 for the default set), then by
        /// image index within the icon file.
        /// </summary>
        public Dictionary<string, Dictionary<uint, Dictionary<uint, System.Drawing.Bitmap>>> iconsLibrary;
        /// <summary>
        /// Lowercased type name to group name, filled by LoadVirtualGroups.
        /// </summary>
        public Dictionary<string, string> virtualGroupsLibrary;
        /// <summary>
        /// savedProjectPath ends with a backslash and savedProjectName is the folder name, so their
        /// concatenation is the project folder. Both are empty while no project is open, and the
        /// menus use that to disable project items.
        /// </summary>
        private string savedProjectName = "";
        private string savedProjectPath = "";

        private System.Windows.Forms.Form mainForm;
        private IFMainGUI ifmainGUI;
        private string oldTitle;

        private object menuStrip;

        private Access dataKernel;
        private Access dataManagement;

        private IFUndoRedo ifundoRedoHelper;
        private int maxNoUndoSteps = 1000;

        private PropertyTreeViewHelper propertyGridHelper;

        private static string settingsPath = "";
        private static string settingsFile = "ECUIFManagerSettings.xml";
        private static PathComparer pathComparer = new PathComparer();
        /// <summary>
        /// Undo transaction name at the last save. SaveCurrentProject compares it with the current
        /// one to detect unsaved changes.
        /// </summary>
        private string lastTransactionName = "";

        private Access accessWithRegisteredEventHandler;

        /// <summary>
        /// True while a long project operation runs. Menu items built meanwhile are disabled.
        /// </summary>
        private bool blockOperations = false;

        /// <summary>
        /// While set, Save asks before overwriting the project. It is cleared after a successful
        /// save.
        /// </summary>
        public bool forceSaveAsAfterMigrate = false;

        private System.Windows.Forms.Timer t_menuUpdate;

        private GeneralMenuItem fileMenu;
        /// <summary>
        /// Set after an import so the next close or exit asks to save, even when the undo history
        /// did not change.
        /// </summary>
        private bool importPerformed;

        private readonly string ApplName = "ECU Interface Manager";
        private readonly string moduleStr = "Project Manager";

        public event System.EventHandler<CurrentApplicationChangedEventArgs> CurrentApplicationChanged;

        /// <summary>
        /// Carries the previously reported and the newly current Access; either may be null.
        /// </summary>
        public class CurrentApplicationChangedEventArgs : System.EventArgs
        {
            private readonly Access oldAccess;
            private readonly Access newAccess;
            public CurrentApplicationChangedEventArgs(Access oldAccess, Access newAccess)
            {
                this.oldAccess = oldAccess;
                this.newAccess = newAccess;
            }

            public Access OldAccess
            {
                get
                {
                    return oldAccess;
                }
            }

            public Access NewAccess
            {
                get
                {
                    return newAccess;
                }
            }

        }

        private torneTec.Common.Foundation.GUIInterfaces.IWindowManager windowManager;
        private IProgramState programState;
        /// <summary>
        /// Initializers for the simple interpreter; SetGuiConfiguration creates the list.
        /// </summary>
        private List<torneTec.Common.Foundation.BasicDataStructureInterfaces.VoidFunctor<torneTec.Common.Foundation.BasicDataStructures.SimpleInterpreter.SimpleInterpreter>> simpleInterpreterInitializers;
        /// <summary>
        /// Assigned in SetGuiConfiguration to read ProgramState.CurrentAccessInstance each time it
        /// is invoked.
        /// </summary>
        private torneTec.Common.Foundation.BasicDataStructureInterfaces.Functor<Access> defaultAccessInstanceFunctor;
        private bool CommandDocumentationGenerated = false;

        private static string ApplicationName = "";

        /// <summary>
        /// Meta-model entity types that SaveLibraryInFile leaves out of the default library.
        /// </summary>
        public readonly HashSet<string> MetaModelEntityTypeNames = new HashSet<string> { "EntityType", "Property", "Relation", "EntityTypeSet", "ModelPart", "CustomProperty" };

        private string defaultStandardFilterText = "Standard Filter: ";
        
        private torneTec.Common.Foundation.BasicDataStructures.Containers.Set<IObjectBase> nullSelectionSet = new torneTec.Common.Foundation.BasicDataStructures.Containers.Set<IObjectBase>();
        private torneTec.Common.Foundation.BasicDataStructures.Containers.ExtendedDictionary<Access, torneTec.Common.Foundation.BasicDataStructures.Containers.Set<IObjectBase>>
            selectionSets = torneTec.Common.Foundation.BasicDataStructures.Containers.ExtendedDictionary<Access, torneTec.Common.Foundation.BasicDataStructures.Containers.Set<IObjectBase>>
             .Create(null, (access => new torneTec.Common.Foundation.BasicDataStructures.Containers.Set<IObjectBase>()), true);

        /// <summary>
        /// Returned by GetGroupName for a type with no configured group.
        /// </summary>
        public readonly string defaultGroupName = "<group name not set>";

        /// <summary>
        /// The steps run in order. Icons and groups load before SetGuiConfiguration, and
        /// SetGuiConfiguration creates the initializer list that the property helper's commands are
        /// added to at the end. The undo history is capped at maxNoUndoSteps entries via the
        /// forward/backward functor.
        /// </summary>
        public GuiConfiguration(object baseObject)
        {
            this.baseObject = baseObject;
            torneTec.Common.Foundation.GUIDataStructures.CopyPasteHelper.CopyPasteHelper.InitCopyPasteDefault();

            Functor<IForwardBackward<IUndoRedo>> forwardBackwardFunctor = (() => new ForwardBackwardExt<IUndoRedo>(maxNoUndoSteps));
            programState = new TorneTec.Hbc.Data.Helpers.ProgramState.ProgramState(forwardBackwardFunctor);

            Location iconsLocation = new Location("file://.\\Icons\\");
            LoadIcons(iconsLocation.GetSubLocations());
            Location groupsLocation = new Location("file://.\\Groups\\");
            LoadVirtualGroups(groupsLocation.GetSubLocations());

            SetGuiConfiguration();

            // The helper objects are created by type name and linked back to this instance or to
            // the program state through their SetParentObject calls.
            Object extendedTreeViewHelper = Object.CreateObject<Object>("torneTec.EIF.ExtendedTreeViewHelper");
            IFGUILibrarySetGetObject setGetObject = Object.GetInterface<IFGUILibrarySetGetObject>(extendedTreeViewHelper);
            setGetObject.SetParentObject(this);

            Object undoRedoHelper = Object.CreateObject<Object>("torneTec.EIF.UndoRedoHelper");
            ifundoRedoHelper = Object.GetInterface<IFUndoRedo>(undoRedoHelper);
            ifundoRedoHelper.SetParentObject(programState);

            Object propertyTreeViewHelper = Object.CreateObject<Object>("torneTec.EIF.PropertyTreeViewHelper");
            setGetObject = Object.GetInterface<IFGUILibrarySetGetObject>(propertyTreeViewHelper);
            setGetObject.SetParentObject(this);
            // propertyGridHelper is taken from the helper's GetObject and must be non-null for the
            // initializer registration below.
            propertyGridHelper = setGetObject.GetObject() as PropertyTreeViewHelper;

            programState.CurrentAccessInstanceProperty.Changed += CurrentAccessInstanceProperty_Changed;
            CurrentApplicationChanged += CurrentApplicationChangedEventHandler;
            AddSimpleInterpreterInitializer(propertyGridHelper.AddStandardSimpleInterpreterCommands);
            // Installed last, so any Access created from here on, including the one in Init, is
            // built through GUIApplication.Create.
            Access.AccessCreationFunctor = GUIApplication.Create;
        }

        /// <summary>
        /// Must be called before any project operation: it provides Handle and flags, the Tool, and
        /// the interfaces for messages, export and waiting. It writes the default library and then
        /// unregisters the temporary application again.
        /// </summary>
        public void Init(Container Handle, Container flags)
        {
            this.Handle = Handle;
            this.flags = flags;
            Tool = Handle.Get<Object>("Tool");

            System.Reflection.Assembly entryAssembly = System.Reflection.Assembly.GetEntryAssembly();
            string version = entryAssembly.GetName().Version.ToString();
            string shortVersion = version.Substring(0, version.LastIndexOf("."));
            ApplicationName = entryAssembly.GetName().Name + "\\" + shortVersion + "\\";

            libraryPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\torneTec\\" + ApplicationName;
            libraryFileDir = new Location("file://" + libraryPath);
            libraryFile = new Location(libraryFileDir.GetLocation() + "DefaultLibrary" + extLibrary);

            // CreateApplication also stores the management access in dataManagement; the activated
            // application it returns overwrites that field here.
            dataManagement = CreateApplication(true);

            IFMsg = Object.GetInterface<IFMessages>(Tool);
            Object exporter = Object.CreateObject<Object>("torneTec.EIF.GUI.Exporter.Base");
            IFExporter = Object.GetInterface<IFExport>(exporter);
            IFExporterValidateMenu = Object.GetInterface<IFExportValidateMenu>(exporter);
            IFWait = Object.GetInterface<IFMessagesProgress>(Tool);

            // The library is rewritten only when its folder exists or could be created and the old
            // file could be deleted. Otherwise an error message names the folder.
            if (CreateAndClean(true))
            {
                InitAccessors();
                SaveLibraryInFile();
            }
            else
            {
                IFMsg.AddMessage(MessageType.ERROR, "GUI.Library", null, "Could not save the library! Write permission denied to folder: " + libraryFileDir.GetFilePathAndName());
            }

            if (dataManagement != null)
            {
                // The temporary application only served to build the library and is unregistered
                // again.
                RemoveApplication(dataManagement);
            }

            ifmainGUI = Object.GetInterface<IFMainGUI>(Tool);
        }

        /// <summary>
        /// Serializes, inside a read transaction, the entity forest "&lt;Name&gt;Entities" of every
        /// top-level entity type whose name is not in MetaModelEntityTypeNames. The result goes to
        /// the library file through the stream from OpenCryptStream. LoadSavedLibrary reads this
        /// file back into a new project.
        /// </summary>
        private void SaveLibraryInFile()
        {
            IRelationAccessor entityTypeEntities = dataKernel.DataAspect.GetRelationAccessor("EntityTypeEntities");
            IDataAccessor<string> entityTypeName = dataKernel.DataAspect.GetDataAccessor<string>("Name", "EntityType");

            IAccessTransaction readTransaction = dataManagement.TransactionAspect.StartReadTransaction();
            using (ISerializer serializer = Serializer.Create(dataKernel, libraryFile.OpenCryptStream(FileMode.Create, FileAccess.Write, FileShare.Write)))
            {
                foreach (IObjectBase entityType in entityTypeEntities.TopNodes)
                {
                    if (!MetaModelEntityTypeNames.Contains(entityTypeName.GetValue(entityType)))
                    {
                        string name = entityTypeName.GetValue(entityType);
                        // The relation name is built from the type name. For example, a type
                        // "Signal" is written through "SignalEntities".
                        IRelationAccessor entities = dataKernel.DataAspect.GetRelationAccessor(name + "Entities");
                        serializer.Serialize(new IForest<IObjectBase>[] { entities });
                    }
                }
            }
            dataManagement.TransactionAspect.EndReadTransaction(readTransaction);
        }

        /// <summary>
        /// Ensures the library folder exists and, when clean is true, deletes the existing library
        /// file. Returns false when either step throws. File.Delete does not throw for a missing
        /// file.
        /// </summary>
        private bool CreateAndClean(bool clean)
        {
            if (!Directory.Exists(libraryFileDir.GetFilePathAndName()))
            {
                try
                {
                    Directory.CreateDirectory(libraryFileDir.GetFilePathAndName());
                }
                catch (Exception)
                {
                    return false;
                }
            }

            if (clean)
            {
                try
                {
                    File.Delete(libraryFile.GetFilePathAndName());
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Deserializes the saved library into the current management access inside a write
        /// transaction, with a wait cursor on the main form. It does nothing when loadLib is false
        /// or the file is missing. SetParentObject must have run, since mainForm is used.
        /// </summary>
        private void LoadSavedLibrary(bool loadLib)
        {
            mainForm.UseWaitCursor = true;
            if (loadLib && File.Exists(libraryFile.GetFilePathAndName()))
            {
                IAccessTransaction writeTransaction = dataManagement.TransactionAspect.StartWriteTransaction(true, true);
                using (IDeserializer deserializer = Deserializer.Create(dataManagement.MetaInfoAspect.GetRelatedAccess("Serialization"),
                                                                        libraryFile.OpenCryptStream(FileMode.Open, FileAccess.Read, FileShare.Read)))
                {
                    deserializer.Deserialize();
                }
                dataManagement.TransactionAspect.EndWriteTransaction(writeTransaction);
            }
            mainForm.UseWaitCursor = false;
        }

        public object GetObject()
        {
            return this;
        }

        public void SetParentObject(object parent)
        {
            // A parent that is not a Form makes mainForm null, and reading Text then throws
            // NullReferenceException.
            mainForm = parent as System.Windows.Forms.Form;
            // The original title is kept so UpdateMainFrameTitle can rebuild it with the project
            // name.
            oldTitle = mainForm.Text;
        }

        public void SetMenuFile(object menuStrip)
        {
            AddFileMenu(menuStrip);
            this.menuStrip = menuStrip;
        }

        /// <summary>
        /// The View menu is added only if SetFilters registered at least one filter before this
        /// call.
        /// </summary>
        public void SetMenuView(object menuStrip)
        {
            if (filterList.Count > 0)
            {
                AddViewMenu(menuStrip);
            }
        }

        public void SetMenuExport(object menuStrip)
        {
            AddExportMenu(menuStrip);
        }

        public void SetMenuHelp(object menuStrip)
        {
            AddHelpMenu(menuStrip);
        }

        public object GetMenuStrip()
        {
            return menuStrip;
        }

        /// <summary>
        /// Looks up the group for a type name and returns defaultGroupName when none is configured.
        /// Keys were lowercased on load, so name must be lowercase to match.
        /// </summary>
        public string GetGroupName(string name)
        {
            string groupName = "";
            if (virtualGroupsLibrary.TryGetValue(name, out groupName))
            {
                return groupName;
            }
            return defaultGroupName;
        }
    }
}
