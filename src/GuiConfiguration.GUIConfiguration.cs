/*
 * Manages icons, virtual groups, the application lifecycle and the recent-projects list. The
 * constructor runs LoadIcons and LoadVirtualGroups, which fill iconsLibrary and
 * virtualGroupsLibrary from XML files. The two Get…FromDictionary methods read iconsLibrary, keyed
 * by lowercased type name, then a flags mask, then a status index. CreateApplication,
 * AddApplication, SetApplication and RemoveApplication register and activate Access instances
 * through ProgramState. A change of the current instance is raised as CurrentApplicationChanged,
 * which resets the controls bound to it. The static helpers rewrite the LastUsedProjects section
 * of the shared settings XML and pick a free default project name.
 */
using System;
using System.IO;
using System.Linq;
using torneTec.Common.Foundation.BasicDataStructures.SimpleInterpreter;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using TorneTec.Hbc.Data;
using Sd = System.Drawing;
using torneTec.Common.Foundation.GUIDataStructures.Misc;
using System.Windows.Forms;
using torneTec.Common.Foundation.GUIDataStructures.GUIConfigurationManager;
using torneTec.Common.Foundation.GUIInterfaces;
using torneTec.Common.Foundation.GUIDataStructures.GUISimpleInterpreter;
using torneTec.Common.Foundation.GraphAlgorithms.SimpleInterpreter;
using torneTec.Common.Foundation.GUIDataStructures.ViewController;
using torneTec.Common.TreeView;
using TorneTec.Hbc.Data.Helpers.SimpleInterpreter;
using torneTec.Common.Foundation.BasicDataStructures.Transaction;
using TorneTec.Hbc.Data.Helpers.Misc;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.Common.Foundation.BasicDataStructures.Column;
using System.Collections.Generic;
using torneTec.Common.Foundation.GUIDataStructures.Column;
using torneTec.Common.Foundation.BasicDataStructures.Property;
using System.Windows.Forms.VisualStyles;
using System.Collections;
using System.Xml;
using torneTec.EIF.Datamanager;

namespace torneTec.EIF.GUI.Library
{
    /// <summary>
    /// Main class that implements the GUI functionalities
    /// </summary>
    public partial class GuiConfiguration
    {

        #region GUIConfiguration

        /// <summary>
        /// Wires shared GUI services: the default Access functor always returns the current
        /// instance at call time, not at setup time. A fresh window manager and drag-drop
        /// conversions are installed, and the interpreter initializer list is created with
        /// AddCommands as its first entry.
        /// </summary>
        public void SetGuiConfiguration()
        {
            defaultAccessInstanceFunctor = (() => ProgramState.CurrentAccessInstance);

            windowManager = new torneTec.Common.Foundation.GUIDataStructures.WindowManager.WindowManager(null);

            torneTec.Common.Foundation.GUIDataStructures.ViewController.DragDropFunctors.StandardConversions = new Conversion();

            // The list is created here, and the constructor calls this method before it appends
            // the property grid helper's initializer, so both initializers end up registered in
            // that order.
            simpleInterpreterInitializers = new List<torneTec.Common.Foundation.BasicDataStructureInterfaces.VoidFunctor<torneTec.Common.Foundation.BasicDataStructures.SimpleInterpreter.SimpleInterpreter>>();
            AddSimpleInterpreterInitializer(AddCommands);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Rebuilds iconsLibrary from every XML location given. Each IObjectBase element names a
        /// type and gives either one default icon file or a set of Flags entries whose flag values
        /// and icon files are paired by position. A type that mixes both forms is skipped entirely.
        /// </summary>
        private void LoadIcons(List<Location> locations)
        {
            // Replaced on each call, so icons from an earlier load are dropped rather than merged.
            iconsLibrary = new Dictionary<string, Dictionary<uint, Dictionary<uint, System.Drawing.Bitmap>>>();

            foreach (Location loc in locations)
            {
                // The ".xml" check is a case-insensitive substring test on the location, so other
                // files in the icons folder are ignored.
                if (loc.GetLocation().ToLower().Contains(".xml"))
                {
                    using (var stream = loc.OpenStream(System.IO.FileMode.Open))
                    {
                        XmlDocument xDoc = new XmlDocument();
                        // With no resolver, the loader does not fetch any external DTD or entity
                        // that the file references.
                        xDoc.XmlResolver = null;
                        xDoc.Load(stream);

                        // The leading // matches torneTec/EIF/IObjectBase at any depth in the
                        // document.
                        XmlNodeList typeNodes = xDoc.SelectNodes("//torneTec/EIF/IObjectBase");

                        foreach (XmlNode typeNode in typeNodes)
                        {
                            // Per-type state. Despite its name, useDefault marks a conflict
                            // between a default icon and flag icons, and makes the loop store
                            // nothing for the type.
                            bool useDefault = false;
                            string objectType = "";
                            string iconOrDefaultLocation = "";
                            List<uint> flags = new List<uint>();
                            List<string> iconLocations = new List<string>();

                            foreach (XmlNode childNode in typeNode.ChildNodes)
                            {
                                switch (childNode.Name)
                                {
                                    case "Name":
                                        // Lowercased here, so callers of GetIconFromDictionary and
                                        // GetIconsFromDictionary must pass the type name in
                                        // lowercase to get a match.
                                        objectType = childNode.InnerText.ToLower();
                                        break;
                                    case "Flags":
                                        // Flags are read only while no DefaultIconsLocation has
                                        // been seen for this type. Otherwise the else branch flags
                                        // a conflict.
                                        if (iconOrDefaultLocation == "")
                                        {
                                            string enumType = null;
                                            string AssemblyName = null;
                                            // The enum attributes are read only when the element
                                            // has exactly two attributes. If either name is
                                            // missing, the indexer yields null, the property
                                            // access throws, and both values fall back to null,
                                            // which selects hex mode.
                                            if (childNode.Attributes.Count == 2)
                                            {
                                                try
                                                {
                                                    enumType = childNode.Attributes["EnumType"].InnerText;
                                                    AssemblyName = childNode.Attributes["AssemblyName"].InnerText;
                                                }
                                                catch (Exception)
                                                {
                                                    enumType = null;
                                                    AssemblyName = null;
                                                }
                                            }
                                            foreach (XmlNode flagsNode in childNode.ChildNodes)
                                            {
                                                switch (flagsNode.Name)
                                                {
                                                    case "ValueHex":
                                                        // When an enum type is declared, hex values are
                                                        // skipped. This continue moves to the next child of
                                                        // Flags, not the next type.
                                                        if (!String.IsNullOrEmpty(enumType)) continue;
                                                        flags.Add(Convert.ToUInt32(flagsNode.InnerText, 16));
                                                        break;
                                                    case "ValueEnum":
                                                        {
                                                            if (String.IsNullOrEmpty(enumType) || String.IsNullOrEmpty(AssemblyName)) continue;
                                                            // The assembly is looked up only among those already
                                                            // loaded in the AppDomain by simple name. If it is
                                                            // not loaded yet, the ValueEnum entry is silently
                                                            // skipped.
                                                            System.Reflection.Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
                                                            System.Reflection.Assembly assembly = assemblies.Where(x => x.GetName().Name == AssemblyName).FirstOrDefault<System.Reflection.Assembly>();
                                                            if (assembly == null) continue;
                                                            Type fixedEnumType = assembly.GetType(enumType);
                                                            if (fixedEnumType == null) continue;

                                                            // Enum.Parse accepts a single name or a
                                                            // comma-separated list of names, so "A, B" yields
                                                            // the OR of both values. The (int) unboxing requires
                                                            // the enum's underlying type to be int.
                                                            flags.Add((uint)(int)Enum.Parse(fixedEnumType, flagsNode.InnerText));
                                                            break;
                                                        }
                                                    case "IconsLocation":
                                                        // Each IconsLocation adds one file path. Its
                                                        // position in iconLocations must match the position
                                                        // of its flag value in flags for the pairing below.
                                                        Location iconLocation = new Location(flagsNode.InnerText);
                                                        iconLocations.Add(iconLocation.GetFilePathAndName());
                                                        break;
                                                    default:
                                                        continue;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // A Flags element that comes after
                                            // DefaultIconsLocation is the conflict case.
                                            useDefault = true;
                                        }
                                        break;
                                    case "DefaultIconsLocation":
                                        // A default location that comes after flag icons is also a
                                        // conflict.
                                        if (iconLocations.Count > 0)
                                        {
                                            useDefault = true;
                                            break;
                                        }
                                        Location defaultLoc = new Location(childNode.InnerText);
                                        iconOrDefaultLocation = defaultLoc.GetFilePathAndName();
                                        break;
                                    default:
                                        break;
                                }

                                // On conflict, the remaining children are not read and nothing is
                                // stored for this type.
                                if (useDefault)
                                {
                                    break;
                                }

                            }

                            if (!useDefault)
                            {
                                if (iconOrDefaultLocation != "")
                                {
                                    // The default icon set is stored under flag key 0.
                                    // GetIconFromDictionary falls back to that key when no
                                    // non-zero key covers the requested flags.
                                    AddToLibrary(objectType, 0, iconOrDefaultLocation);

                                }

                                else
                                {
                                    // Pairs entries by index. For example, flags [0x1, 0x4] with
                                    // icon files [a, b] stores a under 0x1 and b under 0x4 for the
                                    // same type.
                                    for (int i = 0; i < iconLocations.Count; i++)
                                    {
                                        string location = iconLocations.GetRange(i, 1).FirstOrDefault<string>();
                                        uint flag = flags.GetRange(i, 1).FirstOrDefault();
                                        bool added = AddToLibrary(objectType, flag, location);
                                        // AddToLibrary returns false only when the type name is
                                        // empty, and then no later pair could be stored either.
                                        if (!added)
                                        {
                                            break;
                                        }
                                    }

                                }
                            }
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Rebuilds virtualGroupsLibrary from every XML location. Each Group element maps a
        /// lowercased IObjectBase type name to its group name; GetGroupName reads this map.
        /// </summary>
        private void LoadVirtualGroups(List<Location> locations)
        {
            virtualGroupsLibrary = new Dictionary<string, string>();

            foreach (Location loc in locations)
            {
                if (loc.GetLocation().ToLower().Contains(".xml"))
                {
                    using (var stream = loc.OpenStream(System.IO.FileMode.Open))
                    {
                        XmlDocument xDoc = new XmlDocument();
                        xDoc.XmlResolver = null;
                        xDoc.Load(stream);

                        XmlNodeList typeNodes = xDoc.SelectNodes("//torneTec/EIF/Group");

                        foreach (XmlNode groupNode in typeNodes)
                        {

                            string name = "";
                            string objectType = "";

                            foreach (XmlNode childNode in groupNode.ChildNodes)
                            {
                                switch (childNode.Name)
                                {
                                    case "Name":
                                        // Name keeps its case, while the type key is lowercased
                                        // below.
                                        name = childNode.InnerText;
                                        break;
                                    case "IObjectBase":
                                        objectType = childNode.InnerText.ToLower();
                                        break;
                                    default:
                                        break;
                                }

                            }

                            // The first group found for a type wins, and later ones are ignored. A
                            // Group without an IObjectBase child is stored under the empty key.
                            if (!virtualGroupsLibrary.ContainsKey(objectType))
                            {
                                virtualGroupsLibrary.Add(objectType, name);
                            }

                        }
                    }

                }
            }
        }


        /// <summary>
        /// Loads every image of one icon file and stores them as bitmaps for the type under the
        /// given flags key. Returns false, storing nothing, when the type name is empty.
        /// </summary>
        private bool AddToLibrary(string objectType, uint flags, string location)
        {
            Dictionary<uint, System.Drawing.Bitmap> iconsByStatus = new Dictionary<uint, System.Drawing.Bitmap>();
            torneTec.EIF.Tools.IconInfo iconsOfType = new torneTec.EIF.Tools.IconInfo(location);
            List<System.Drawing.Icon> iconsOrdered = iconsOfType.Images;

            // make all icons bitmaps
            for (uint i = 0; i < iconsOrdered.Count; i++)
            {
                // The key is the image's position in the file, which is the StatusValue callers
                // pass later. For example, a file with three images gives statuses 0, 1 and 2.
                iconsByStatus.Add(i, (iconsOrdered.GetRange((int)i, 1).FirstOrDefault<System.Drawing.Icon>()).ToBitmap());
            }

            if (objectType != "")
            {
                Dictionary<uint, Dictionary<uint, System.Drawing.Bitmap>> iconsOfTypeDict;
                if (iconsLibrary.TryGetValue(objectType, out iconsOfTypeDict))
                {

                    // Dictionary.Add throws ArgumentException if this type already has an entry
                    // for the same flags value, for example when two Flags entries resolve to the
                    // same value.
                    iconsOfTypeDict.Add(flags, iconsByStatus);
                }
                else
                {
                    Dictionary<uint, Dictionary<uint, System.Drawing.Bitmap>> newIconsOfTypeDict = new Dictionary<uint, Dictionary<uint, System.Drawing.Bitmap>>();
                    newIconsOfTypeDict.Add(flags, iconsByStatus);
                    iconsLibrary.Add(objectType, newIconsOfTypeDict);
                }
                return true;
            }
            return false;
        }


        /// <summary>
        /// Get icons from icon dictionary for given object
        /// </summary>
        /// <param name="objectType">Type of the object</param>
        /// <param name="flags">Object flags</param>
        /// <param name="StatusValue">Status value</param>
        /// <returns>Bitmap representing the object</returns>
        public System.Drawing.Bitmap GetIconFromDictionary(string objectType, uint flags, uint StatusValue)
        {
            // Finds the icon set for a type and flags, then picks the bitmap for the status.
            // Returns null when the type is unknown, no set matches, or the status index is beyond
            // the images in the file.
            Dictionary<uint, Dictionary<uint, System.Drawing.Bitmap>> iconsOfTypeDict;
            if (iconsLibrary.TryGetValue(objectType, out iconsOfTypeDict))
            {                       
                uint icon_flags = 0;
                // Picks the first non-zero key, in dictionary enumeration order, that contains
                // every bit of flags. For keys {0, 0x3, 0x4}, flags 0x1 matches 0x3. Flags 0x5
                // matches neither, so icon_flags stays 0 and the default set is used. Flags 0
                // matches the first non-zero key.
                foreach (uint icon in iconsOfTypeDict.Keys.Where(k => k != 0))
                {
                    if ((icon & flags) == flags)
                    {
                        icon_flags = icon;
                        break;
                    }
                }
                Dictionary<uint, System.Drawing.Bitmap> valueDict;
                System.Drawing.Bitmap result;
                if(iconsOfTypeDict.TryGetValue(icon_flags, out valueDict) && valueDict.TryGetValue(StatusValue, out result))
                {
                    return result;
                }
                else
                {
                    return null;
                }
                
            }
            return null;
        }


        /// <summary>
        /// Gets all icons for given object flags. If one icon overlays another one, icon will be returned twice. In terms
        /// of overlay direction.
        /// </summary>
        /// <param name="objectType">Type of the object</param>
        /// <param name="flags">Object flags</param>
        /// <param name="StatusValue">Status value</param>
        /// <returns>List of bitmaps representing the object</returns>
        public List<System.Drawing.Bitmap> GetIconsFromDictionary(string objectType, Dataobject.Definitions.SWModule.Occurrence.Flags flags, uint StatusValue)
        {
            // Returns one entry per named non-zero enum value whose bits are all set in flags, in
            // enum value order. If the enum defines a combined value, it matches too, so an icon
            // can appear more than once. Entries are null where no icon matches.
            System.Collections.Generic.List<System.Drawing.Bitmap> icons = new System.Collections.Generic.List<System.Drawing.Bitmap>();

            List <Dataobject.Definitions.SWModule.Occurrence.Flags> flagsEnum = new List<Dataobject.Definitions.SWModule.Occurrence.Flags>(
                Enum.GetValues(typeof(Dataobject.Definitions.SWModule.Occurrence.Flags)) as Dataobject.Definitions.SWModule.Occurrence.Flags[]);
            
            // No icon for no_flag
            flagsEnum.Remove((Dataobject.Definitions.SWModule.Occurrence.Flags)0);
            foreach (var flag in flagsEnum)
            {
                // is the flag set in iobjectbase.Flags?
                if ((flag & flags) == flag)
                {
                    icons.Add(GetIconFromDictionary(objectType, (uint)flag, StatusValue));
                }
            }

            return icons;
        }

        /// <summary>
        /// Calls Reset on every control whose associated data is "CurrentAccessInstance", so views
        /// bound to the current application rebuild for the new one.
        /// </summary>
        private void CurrentApplicationChangedEventHandler(object sender, CurrentApplicationChangedEventArgs args)
        {
            System.Collections.Generic.IEnumerable<System.Windows.Forms.Control> cs = WindowManager.GetControlsByAssociatedData("CurrentAccessInstance");
            foreach (var c in cs)
            {
                AdditionalControlData.CallMethod(c, "Reset", null);
            }            
        }

        /// <summary>
        /// Turns a change of the current Access into a CurrentApplicationChanged event carrying the
        /// previous and new instances. accessWithRegisteredEventHandler remembers the instance last
        /// reported.
        /// </summary>
        private void CurrentAccessInstanceProperty_Changed(object sender, torneTec.Common.Foundation.BasicDataStructureInterfaces.PropertyChangedEventArgs<TorneTec.Hbc.Data.Access, bool> e)
        {
            Access access = ProgramState.CurrentAccessInstance;
            // A change back to the instance already reported raises no event.
            if (access == accessWithRegisteredEventHandler)
            {
                return;
            }
            Access oldAccessWithRegisteredEventHandler=null;
            Access newAccessWithRegisteredEventHandler = null;
            if (accessWithRegisteredEventHandler != null)
            {   
                oldAccessWithRegisteredEventHandler = accessWithRegisteredEventHandler;
                accessWithRegisteredEventHandler = null;
            }
            accessWithRegisteredEventHandler = access;
            if (access != null)
            {
                newAccessWithRegisteredEventHandler = accessWithRegisteredEventHandler;
            }
            // OldAccess is null when no instance was reported before, and NewAccess is null when
            // the current instance was cleared.
            OnCurrentApplicationChanged(new CurrentApplicationChangedEventArgs(oldAccessWithRegisteredEventHandler, newAccessWithRegisteredEventHandler));            
        }

        protected void OnCurrentApplicationChanged(CurrentApplicationChangedEventArgs args)
        {
            // Raised only when at least one handler is attached; the constructor attaches
            // CurrentApplicationChangedEventHandler.
            if (CurrentApplicationChanged != null)
            {
                CurrentApplicationChanged(this, args);
            }
        }

        /// <summary>
        /// Method to create and register the base application.
        /// </summary>
        /// <param name="activate">If true, the created application becomes the current access instance</param>
        /// <returns>The base application</returns>
        public Access CreateApplication(bool activate)
        {

            // Prepare DataKernel, DataManagement and GUIApplication
            IFDataManager iFDataManager = Object.GetInterface<IFDataManager>(Tool);
            // The handle container is disposed at the end of the using block. The two Access
            // objects taken from it stay in the dataKernel and dataManagement fields.
            using (Container container = iFDataManager.GetHandle(Handle, flags.Clone()))
            {
                dataKernel = container.Get<Access>("DataKernel");
                dataManagement = container.Get<Access>();
            }



            // Access.Create receives the kernel, the management access and this object as its
            // arguments, in that order.
            object[] GUIArgs = new object[3] { dataKernel, dataManagement, this };
            var ancillaryTransaction = dataManagement.TransactionAspect.StartWriteTransaction(true,true); //otherwise guiapplication is created in Setting transaction


            // manifests in setting the current application and thus loading the library to the management
            Access retval = Access.Create(GUIArgs);
            
            // The write transaction ends before the new application is registered and possibly
            // activated.
            dataManagement.TransactionAspect.EndWriteTransaction(ancillaryTransaction);
            AddApplication(retval);
            if (activate)
            {
                // Activating goes through SetApplication, which changes
                // ProgramState.CurrentAccessInstance inside a write transaction.
                SetApplication(retval);
            }
            return retval;


        }


        /// <summary>
        /// Makes the instance known to ProgramState as loaded; this does not make it current.
        /// </summary>
        private void AddApplication(Access applAccess)
        {
            ProgramState.AddLoadedAccessInstance(applAccess);
        }


        /// <summary>
        /// Unregisters the instance from ProgramState, then opens and immediately disposes a
        /// data-manager handle flagged NoReference.
        /// </summary>
        private void RemoveApplication(Access applAccess)
        {

            ProgramState.RemoveLoadedAccessInstance(applAccess);

            // Dispose Management and DataKernel
            IFDataManager iFDataManager = Object.GetInterface<IFDataManager>(Tool);
            // NoReference is added to a clone, so the flags field used by CreateApplication and
            // the import keeps its original content.
            Container container = flags.Clone();
            container.Add(SessionFlags.NoReference);

            using (iFDataManager.GetHandle(Handle, container))
            {
            }

        }

        /// <summary>
        /// Setting CurrentAccessInstance inside a WriteTransactionScope, which ends when the using
        /// block closes.
        /// </summary>
        private void SetApplication(Access applAccess)
        {
            using (new WriteTransactionScope(ProgramState))
            {
                ProgramState.CurrentAccessInstance = applAccess;
            }
        }

        /// <summary>
        /// Rewrites the settings file so that its LastUsedProjects list starts with
        /// CurrentProjectPath, followed by earlier entries that still exist on disk. An empty
        /// argument leaves the list empty, which is how Clear Recent Projects works. Other sections
        /// of the file are kept.
        /// </summary>
        public static void AddToLastUsedProjects(string CurrentProjectPath)
        {
            // The settings path depends on ApplicationName, which Init sets, so it is recomputed
            // on every call.
            SetCfgFilePath();
            List<string> projPaths = new List<string>();
            string filePath = settingsPath + settingsFile;
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            XmlNode rootNode = null;

            if (File.Exists(filePath))
            {
                using (StreamReader sr = new StreamReader(File.OpenRead(filePath)))
                {
                    try
                    {
                        // A file that fails to parse leaves the document empty. No torneTec node
                        // is then found, and the file is rebuilt from scratch below.
                        doc.Load(sr);
                    }
                    catch (Exception)
                    {
                    }

                }

                var nodeset = doc.SelectNodes("//torneTec");
                if (nodeset.Count == 0)
                {
                    doc = new XmlDocument();
                    doc.AppendChild(doc.CreateXmlDeclaration("1.0", "", ""));
                    rootNode = doc.CreateNode(XmlNodeType.Element, "torneTec", "");
                    doc.AppendChild(rootNode);
                }
                else
                {
                    rootNode = nodeset[0];
                }

                // Every LastUsedProjects node is read and then removed, so the file ends up with
                // exactly one such node, appended below.
                var lastProjectsSet = rootNode.SelectNodes("LastUsedProjects");
                foreach (XmlNode lastProjects in lastProjectsSet)
                {

                    var projects = lastProjects.SelectNodes("Project");
                    
                    foreach (XmlNode projectPath in projects)
                    {                        
                        string path = FixPath(projectPath.InnerText.Trim());

                        // Entries whose directory no longer exists are dropped. The rest are made
                        // absolute and deduplicated with pathComparer.
                        if (System.IO.Directory.Exists(path))
                        {
                            path = System.IO.Path.GetFullPath(path);

                            if (!projPaths.Contains(path, pathComparer))
                            {
                                projPaths.Add(path);
                            }
                        }
                    }

                    rootNode.RemoveChild(lastProjects);
                }


            }
            else
            {
                // A new settings file also gets General/ShowDisclaimer set to "True", the same as
                // SaveRootDirectories writes.
                doc.AppendChild(doc.CreateXmlDeclaration("1.0", "", ""));
                rootNode = doc.CreateNode(XmlNodeType.Element, "torneTec", "");
                doc.AppendChild(rootNode);

                XmlNode generalNode = doc.CreateNode(XmlNodeType.Element, "General", "");
                rootNode.AppendChild(generalNode);

                XmlNode showDisclaimerNode = doc.CreateNode(XmlNodeType.Element, "ShowDisclaimer", "");
                showDisclaimerNode.InnerText = true.ToString();
                generalNode.AppendChild(showDisclaimerNode);
            }

            XmlNode lastUsedProjectsNode = doc.CreateNode(XmlNodeType.Element, "LastUsedProjects", "");
            rootNode.AppendChild(lastUsedProjectsNode);

            if (!string.IsNullOrEmpty(CurrentProjectPath))
            {
                XmlNode projectNode = doc.CreateNode(XmlNodeType.Element, "Project", "");
                string fixedCurrentPath = FixPath(CurrentProjectPath);
                projectNode.InnerText = fixedCurrentPath;
                lastUsedProjectsNode.AppendChild(projectNode);

                // Counts the slots left after the current project. With noOfFiles at 9 and the
                // current path first, at most 10 projects are written. Entries equal to the
                // current path are skipped and do not use a slot.
                int noOfFiles = 10 - 1;

                foreach (string projectPath in projPaths)
                {
                    
                    string fixedPath = FixPath(projectPath);
                    if (fixedPath != fixedCurrentPath)
                    {
                        projectNode = doc.CreateNode(XmlNodeType.Element, "Project", "");
                        projectNode.InnerText = fixedPath;
                        lastUsedProjectsNode.AppendChild(projectNode);

                        noOfFiles -= 1;
                    }
                    if (noOfFiles == 0)
                    {
                        break;
                    }
                }
            }

            // If the settings folder cannot be created, an error box is shown and nothing is
            // written.
            if (!Directory.Exists(settingsPath))
            {
                try
                {
                    Directory.CreateDirectory(settingsPath);
                }
                catch (Exception)
                {
                    System.Windows.Forms.MessageBox.Show("Could not save the application settings!", "Application Manager", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    return;
                }
            }
            // File.Create truncates any existing file, so the document written here replaces the
            // whole previous content.
            using (StreamWriter sw = new StreamWriter(File.Create(filePath)))
            {
                doc.Save(sw);
            }

        }

        /// <summary>
        /// Reads up to 10 recent project folders that still exist on disk, in the order stored,
        /// each returned without a trailing backslash. An empty list is returned when the file is
        /// missing, unreadable or has no torneTec node.
        /// </summary>
        public static List<string> GetLastUsedProjects()
        {
            SetCfgFilePath();
            List<string> projPaths = new List<string>();

            string filePath = settingsPath + settingsFile;
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            XmlNode rootNode = null;

            if (File.Exists(filePath))
            {
                using (StreamReader sr = new StreamReader(File.OpenRead(filePath)))
                {
                    try
                    {
                        doc.Load(sr);
                    }
                    catch (Exception)
                    {
                    }

                }

                var nodeset = doc.SelectNodes("//torneTec");
                if (nodeset.Count == 0)
                {
                    return projPaths;
                }
                else
                {
                    rootNode = nodeset[0];
                    var lastProjectsSet = rootNode.SelectNodes("LastUsedProjects");
                    foreach (XmlNode lastProjects in lastProjectsSet)
                    {
                        var projects = lastProjects.SelectNodes("Project");
                        foreach (XmlNode projectPath in projects)
                        {                            
                            string path = FixPath(projectPath.InnerText.Trim());

                            if (System.IO.Directory.Exists(path))
                            {
                                // FixPath again, since Mono's GetFullPath turns backslashes into slashes.
                                path = FixPath(System.IO.Path.GetFullPath(path));

                                if (!projPaths.Contains(path, pathComparer))
                                {
                                    // FixPath leaves a trailing backslash, which is cut off here.
                                    // For example, "C:/P/Alpha" becomes "C:\P\Alpha\" after
                                    // FixPath and is returned as "C:\P\Alpha".
                                    projPaths.Add(path.Substring(0,path.Length-1));
                                    // Stops reading as soon as 10 entries have been collected.
                                    if (projPaths.Count == 10)
                                    {
                                        return projPaths;
                                    }
                                }
                            }
                        }
                    }
                    
                }
            }
            return projPaths;
        }

        /// <summary>
        /// Returns projectNameOld, or "Project_001" when it is empty, if no folder of that name
        /// exists under path. Otherwise it counts up from Project_002. For example, with
        /// Project_001 and Project_002 present it returns "Project_003". path must end with a
        /// separator because the name is appended directly.
        /// </summary>
        public static string GetDefaultProjectName(string path, string projectNameOld)
        {
            int cnt = 2;
            string projectName = "Project_001";
            if (!string.IsNullOrEmpty(projectNameOld))
            {
                projectName = projectNameOld;
            }
            string currentPath = path + projectName;
            while (System.IO.Directory.Exists(currentPath))
            {
                projectName = "Project_" + cnt.ToString("D3");
                currentPath = path + projectName;

                cnt++;
            }
            return projectName;
        }

        #endregion

    }
}
