// Tests of the project jobs (new, open, recent, close, save, save as, migrate, import, explore, exit, command
// line) as the example host joins the library, and of the rules they rest on; modal dialogs are answered.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.Common.Foundation.GUIDataStructures.Menus;
using torneTec.EIF;
using torneTec.EIF.Datamanager.Palladion;
using torneTec.EIF.GUI.Library;
using TorneTec.Hbc.Data;
using Xunit;

namespace Tests
{
    public class ProjectTests : IDisposable
    {
        /// <summary>
        /// FixPath leaves the path ending in a backslash, so the helpers build folders and files
        /// under it as root + name without a separator.
        /// </summary>
        private readonly string root = GuiConfiguration.FixPath(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
        private readonly Host host = new Host();
        private readonly StringWriter output = new StringWriter();
        /// <summary>
        /// Kept so Dispose can put the real console back after the constructor redirects it.
        /// </summary>
        private readonly TextWriter stdout = Console.Out;

        public ProjectTests()
        {
            Directory.CreateDirectory(root);
            // Saves the temporary root as the only stored root and as the one last used, so the
            // project dialogs and the default names of these tests work in a folder of their own.
            GuiConfiguration.SaveRootDirectories(new List<string> { root }, root);
            // From here on, text the library writes to the console lands in output, which the
            // migration, missing-file and failed-load tests search for their messages.
            Console.SetOut(output);
        }

        public void Dispose()
        {
            Console.SetOut(stdout);
            host.Dispose();
            // The recursive delete also removes the project folders, lock files and copies that
            // the tests leave behind.
            Directory.Delete(root, true);
        }

        /// <summary>A project folder (eifproject.cfg) with a project file holding the given functions, if any.</summary>
        private string Project(string name, int version, params string[] functions)
        {
            // A folder counts as a project only if it holds eifproject.cfg, so the open test can
            // show that a plain folder is not listed.
            Directory.CreateDirectory(root + name);
            File.WriteAllText(root + name + "\\eifproject.cfg", "");
            string file = root + name + "\\Project.EIFP";
            // With no functions, no project file is written, and the missing-file test relies on
            // that.
            if (functions.Length > 0)
            {
                // For Project("P", V, "F1") this writes a DataModelPart of version V, then one
                // Object with id 0 of the function type whose Name value is F1, then an Edge of
                // the hierarchy relation with child 0 and no parent. That edge makes F1 a top
                // node. Ids follow the argument order.
                File.WriteAllText(file, "<DataModel><DataModelPart version=\"" + version + "\"/>" + string.Concat(functions.Select((f, i) =>
                    "<Object id=\"" + i + "\" type=\"" + DefaultModel.FunctionType + "\"><Value name=\"Name\" type=\"System.String\">" + f +
                    "</Value></Object><Edge relation=\"" + DefaultModel.HierarchyRelation + "\" child=\"" + i + "\"/>")) + "</DataModel>");
            }
            return file;
        }

        private List<IObjectBase> FunctionObjects()
        {
            // Reads the function objects through the kernel access of the open project, in the
            // order the relation keeps them. The import test expects that order to be F1,
            // Imported1, Imported2.
            return ((Access)host.Gui.GetKernelAccess()).DataAspect.GetRelationAccessor(DefaultModel.FunctionType + "Entities").TopNodes.ToList();
        }

        private List<string> Functions()
        {
            IDataAccessor<string> name = ((Access)host.Gui.GetKernelAccess()).DataAspect.GetDataAccessor<string>("Name");
            return FunctionObjects().Select(name.GetValue).ToList();
        }

        /// <summary>Renames the first function inside a recorded write transaction, as an edit in a view does.</summary>
        private void RenameFirstFunction(string newName)
        {
            Access management = (Access)host.Gui.GetManagementAccess();
            // The setter call sits between start and end of a write transaction on the management
            // access, which makes the project count as changed. That is why Close asks afterwards
            // and Save writes the new name.
            IAccessTransaction t = management.TransactionAspect.StartWriteTransaction(true, true);
            ((Access)host.Gui.GetKernelAccess()).DataAspect.GetDataAccessor<string>("Name").SetterFunction
                .Apply(new Pair<IObjectBase, string>(FunctionObjects()[0], newName));
            management.TransactionAspect.EndWriteTransaction(t);
        }

        /// <summary>The drop-down items of a menu item, built as when it opens.</summary>
        private static List<ToolStripItem> Items(ToolStripItem item)
        {
            var menu = (GeneralMenuItem)item;
            // Emptied first, so the returned list holds only the items the functor builds now.
            menu.DropDownItems.Clear();
            menu.DropDownItemsFunctor(menu);
            return menu.DropDownItems.OfType<ToolStripItem>().ToList();
        }

        private ToolStripItem FileItem(string text)
        {
            // The first item of the main menu is taken as the File menu. Texts must match exactly,
            // including any " ..." ending.
            return Items(host.Form.MainMenuStrip.Items[0]).First(i => i.Text == text);
        }

        private string Title { get { return host.Form.Text; } }

        [Fact]
        public void NewProjectRefusesABadNameThenMakesTheOfferedProjectOpensAndLocksIt()
        {
            Control[] controls;
            object[] values;
            // Built with a null argument, the control offers Project_001 as its first value
            // because the new root holds no project folder yet.
            new ProjectCreateCtrl((object)null).GetControls(out controls, out values); // as a host makes it
            Assert.Equal("Project_001", values[0]);
            // The '*' in "a*b" is refused. Finish then raises a message box answered with OK, and
            // the wizard stays open. Only the second Finish, with the offered name back, creates
            // and opens the project.
            Dialog.Answer(FileItem("New Project ...").PerformClick, wizard =>
            {
                Control name = wizard.Controls.Find("textBoxProjectName", true)[0];
                string offered = name.Text;
                name.Text = "a*b";
                Dialog.Answer(() => Dialog.Press(wizard, "Finish"), "OK");
                name.Text = offered;
                Dialog.Press(wizard, "Finish");
            });
            Assert.All(new[] { "eifproject.cfg", "lock", "Project.EIFP" }, f => Assert.True(File.Exists(root + "Project_001\\" + f)));
            Assert.EndsWith("Project: Project_001", Title);
            // A newly opened project goes to the front of the recent list.
            Assert.Equal(root + "Project_001", GuiConfiguration.GetLastUsedProjects()[0]);
        }

        [Fact]
        public void OpenListsTheRootsProjectsAndOpeningOneClosesAndUnlocksTheCurrent()
        {
            string a = Project("A", DefaultModel.Version, "FromA");
            Project("B", DefaultModel.Version, "FromB");
            // This folder has no eifproject.cfg, so the list must not show it.
            Directory.CreateDirectory(root + "NoProject");
            using (var select = new SelectProject(root, true))
            {
                var list = (ListView)select.Controls.Find("listViewProjects", true)[0];
                Assert.Equal(new[] { "A", "B" }, list.Items.Cast<ListViewItem>().Select(i => i.Text));
                Assert.Equal(root, select.selectedRoot);
            }
            host.Gui.OpenProject(a);
            Access first = (Access)host.Gui.GetManagementAccess();
            // Putting B in the recent list gives the Recent Projects submenu an item whose Tag is
            // B's folder.
            GuiConfiguration.AddToLastUsedProjects(root + "B");
            Items(FileItem("Recent Projects")).First(i => (string)i.Tag == root + "B").PerformClick();
            Assert.Equal(new[] { "FromB" }, Functions());
            // Each opened project gets a new management access, so the one taken for A must be
            // gone.
            Assert.NotSame(first, host.Gui.GetManagementAccess());
            Assert.EndsWith("Project: B", Title);
            Assert.False(File.Exists(root + "A\\lock"));
            Assert.True(File.Exists(root + "B\\lock"));
            Assert.Equal(root + "B", GuiConfiguration.GetLastUsedProjects()[0]);
        }

        [Fact]
        public void AnOlderProjectIsMigratedThroughATemporaryFileAndMustBeSavedAnew()
        {
            // A project file one version below the current model must be migrated on open.
            string file = Project("Old", DefaultModel.Version - 1, "OldFunc");
            host.Gui.OpenProject(file);
            Assert.Equal(new[] { "OldFunc" }, Functions());
            Assert.Contains("The project 'Old' was automatically migrated.", output.ToString());
            Assert.True(host.Gui.forceSaveAsAfterMigrate);
            // The temporary file used for the migration is gone afterwards. The project file on
            // disk keeps the old version, which is why the flag asks for Save As.
            Assert.False(File.Exists(root + "Old\\Project.EIFPTMP"));
            Assert.Contains("version=\"" + (DefaultModel.Version - 1) + "\"", File.ReadAllText(file));
        }

        [Fact]
        public void RecentProjectsAreNumberedShortenedAndClearedToNoEntries()
        {
            // Appends 50 'x' characters to root, so longParent is root.Length + 50 characters
            // long.
            string longParent = root + new string('x', 50);
            Directory.CreateDirectory(longParent + "\\Deep");
            Directory.CreateDirectory(root + "Short");
            GuiConfiguration.AddToLastUsedProjects(longParent + "\\Deep");
            GuiConfiguration.AddToLastUsedProjects(root + "Short");
            List<ToolStripItem> items = Items(FileItem("Recent Projects"));
            // The newest entry comes first and is numbered from 1. A short path is shown whole.
            Assert.Equal("1 " + root + "Short", items[0].Text);
            // A long entry keeps only the first 47 characters of its parent, then " ...", then the
            // last folder.
            Assert.Equal("2 " + longParent.Substring(0, 47) + " ...\\Deep", items[1].Text);
            string[] lines = items[1].ToolTipText.Split('\n');
            Assert.Equal(longParent + "\\Deep", string.Concat(lines));
            // The tooltip breaks the full path into lines of 50. For example, with a root of 20
            // characters the path has 75, giving lines of 50 and 25.
            Assert.Equal(new[] { 50, longParent.Length + 5 - 50 }, lines.Select(l => l.Length));
            // The last item of the submenu clears the list, after which the submenu holds a single
            // disabled "No entries" item.
            items.Last().PerformClick();
            items = Items(FileItem("Recent Projects"));
            Assert.Equal("No entries", items.Single().Text);
            Assert.False(items[0].Enabled);
        }

        [Fact]
        public void SaveWritesTheChangedModel()
        {
            string file = Project("P", DefaultModel.Version, "F1");
            host.Gui.OpenProject(file);
            RenameFirstFunction("Renamed");
            FileItem("Save Project").PerformClick();
            Assert.Contains(">Renamed<", File.ReadAllText(file));
            // U+0001 is not allowed in XML 1.0. The test expects Save to fail with a message box,
            // answered with OK, and to leave the earlier saved name in the file.
            RenameFirstFunction("Not\u0001Writable");
            Dialog.Answer(FileItem("Save Project").PerformClick, "OK");
            Assert.Contains(">Renamed<", File.ReadAllText(file));
            // The failed save leaves the project changed, so Close asks, and Cancel keeps it open.
            Dialog.Answer(FileItem("Close Project ...").PerformClick, "Cancel");
            Assert.EndsWith("Project: P", Title);
        }

        [Fact]
        public void SaveAsCopiesTheFolderToTheOfferedFreeNameAndMovesTheLockAndTitle()
        {
            // Index 1 is the root after the test root; as SettingsTests shows, a default root
            // always follows the stored ones.
            string second = GuiConfiguration.GetRootDirectories()[1];
            using (var dialog = new SaveAsProject(second.ToUpper(), "P")) // roots match without regard to case
            {
                Assert.Equal(second, dialog.Controls.Find("comboBoxRootFolders", true)[0].Text);
            }
            host.Gui.OpenProject(Project("P", DefaultModel.Version, "F1"));
            File.WriteAllText(root + "P\\notes.txt", "kept");
            // With P_001 already taken, the free name offered for the copy must be P_002.
            Directory.CreateDirectory(root + "P_001");
            Dialog.Answer(FileItem("Save Project As ...").PerformClick, "OK");
            // The whole folder is copied, including files that are not part of the project.
            Assert.Equal("kept", File.ReadAllText(root + "P_002\\notes.txt"));
            Assert.Contains(">F1<", File.ReadAllText(root + "P_002\\Project.EIFP"));
            Assert.True(File.Exists(root + "P_002\\lock"));
            Assert.False(File.Exists(root + "P\\lock"));
            Assert.EndsWith("Project: P_002", Title);
        }

        [Fact]
        public void ClosingAChangedProjectAsksCancelKeepsItOpenNoDropsTheChangeYesSavesIt()
        {
            string file = Project("P", DefaultModel.Version, "F1");
            host.Gui.OpenProject(file);
            Access open = (Access)host.Gui.GetManagementAccess();
            RenameFirstFunction("Dropped");
            // Cancel leaves both the change and the open project in place.
            Dialog.Answer(FileItem("Close Project ...").PerformClick, "Cancel");
            Assert.Equal(new[] { "Dropped" }, Functions());
            Assert.EndsWith("Project: P", Title);
            // No closes without saving: the model empties, the access is replaced, the title loses
            // "Project:", the lock goes, and the file keeps F1.
            Dialog.Answer(FileItem("Close Project ...").PerformClick, "No");
            Assert.Empty(Functions());
            Assert.NotSame(open, host.Gui.GetManagementAccess());
            Assert.DoesNotContain("Project:", Title);
            Assert.False(File.Exists(root + "P\\lock"));
            Assert.Contains(">F1<", File.ReadAllText(file));
            host.Gui.OpenProject(file);
            RenameFirstFunction("Saved");
            // Yes saves the change to the file before closing.
            Dialog.Answer(FileItem("Close Project ...").PerformClick, "Yes");
            Assert.Contains(">Saved<", File.ReadAllText(file));
            Assert.DoesNotContain("Project:", Title);
        }

        [Fact]
        public void ImportPackageAddsThePickedPackagesObjectsToTheModel()
        {
            host.Gui.OpenProject(Project("P", DefaultModel.Version, "F1"));
            string package = Project("Pkg", DefaultModel.Version, "Imported1", "Imported2");
            Dialog.Answer(FileItem("Import Package ...").PerformClick, files =>
            {
                // In the file dialog, the combo box of DropDown style is the one that takes a
                // typed file name.
                Dialog.Find<ComboBox>(files).First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = package;
                Dialog.Press(files, "Open");
            });
            // The package's functions are added after those already in the model, in the package's
            // order.
            Assert.Equal(new[] { "F1", "Imported1", "Imported2" }, Functions());
        }

        [Fact]
        public void ExploreHandsTheProjectFolderIntactToTheFileManager()
        {
            host.Gui.OpenProject(Project("My Project", DefaultModel.Version, "F1"));
            string bin = root + "bin\\", path = Environment.GetEnvironmentVariable("PATH");
            Directory.CreateDirectory(bin);
            // Writes a shell script named explorer.exe that saves all its arguments, joined, to
            // explorer.exe.txt beside itself. It needs a Unix-like system with /bin/sh and chmod.
            File.WriteAllText(bin + "explorer.exe", "#!/bin/sh\nprintf '%s' \"$*\" > \"$0.txt\"\n");
            Process.Start("chmod", "+x " + bin.Replace('\\', '/') + "explorer.exe").WaitForExit();
            // Putting the script's folder first on PATH makes the library's start of explorer run
            // the script.
            Environment.SetEnvironmentVariable("PATH", bin.Replace('\\', '/') + ":" + path);
            try
            {
                FileItem("Explore Project Directory").PerformClick();
                // Polls for up to 100 × 50 ms = 5 s for the script's output. The 100 ms sleep
                // after the loop gives the script time to finish writing.
                for (int i = 0; i < 100 && !File.Exists(bin + "explorer.exe.txt"); i++) System.Threading.Thread.Sleep(50);
                System.Threading.Thread.Sleep(100);
            }
            finally
            {
                // PATH is restored even if the click throws.
                Environment.SetEnvironmentVariable("PATH", path);
            }
            // The script must have received the folder path whole, space included, with no
            // trailing backslash.
            Assert.Equal(root + "My Project", File.ReadAllText(bin + "explorer.exe.txt"));
        }

        [Fact]
        public void ExitWithoutChangesUnlocksTheProject()
        {
            host.Gui.OpenProject(Project("P", DefaultModel.Version, "F1"));
            Assert.True(File.Exists(root + "P\\lock"));
            // With nothing changed, exit asks nothing, returns true and removes the lock.
            Assert.True(host.Gui.ApplicationExit());
            Assert.False(File.Exists(root + "P\\lock"));
        }

        [Fact]
        public void ACommandLineProjectIsOpenedWhenTheWindowShows()
        {
            // The path is given with forward slashes, as on a command line, and the host must
            // still open it.
            string file = Project("Cmd", DefaultModel.Version, "F1").Replace('\\', '/');
            using (var cmd = new Host(new HostTool(), null, file))
            {
                // By the time the host exists the project is already open, with its title set and
                // the lock written.
                Assert.EndsWith("Project: Cmd", cmd.Form.Text);
                Assert.True(File.Exists(root + "Cmd\\lock"));
            }
        }

        [Fact]
        public void AMissingProjectFileMakesANewProjectFromTheDefaultLibrary()
        {
            // The folder has eifproject.cfg but no project file, so the library builds a new
            // project whose functions come from the default library.
            host.Gui.OpenProject(Project("New", DefaultModel.Version));
            Assert.Equal(new[] { "Scheduler", "Cycle" }, Functions());
            Assert.Contains("The project file was not found", output.ToString());
            Assert.EndsWith("Project: New", Title);
            Assert.True(File.Exists(root + "New\\lock"));
        }

        [Fact]
        public void AProjectFileThatIsNoProjectReportsLoadingProjectFailedAndStaysClosed()
        {
            string file = Project("Bad", DefaultModel.Version);
            // Valid XML whose root is not DataModel, so loading fails.
            File.WriteAllText(file, "<Other><Thing/></Other>");
            string box = null;
            Dialog.Answer(() => host.Gui.OpenProject(file), d =>
            {
                box = d.Text;
                Dialog.Press(d, "OK");
            });
            // The failure is reported in a message box with this caption, and also written to the
            // console.
            Assert.Equal("Project Manager", box);
            Assert.Contains("Loading project failed", output.ToString());
            Assert.DoesNotContain("Project:", Title);
            // A failed load leaves no project open and no lock file behind.
            Assert.False(File.Exists(root + "Bad\\lock"));
        }

        [Fact]
        public void RootsAndCheckedPathsKeepTheBackslashesTheNamesAreSplitOn()
        {
            // Every stored root is already in FixPath form, ending in a backslash, so names can be
            // split off at backslashes.
            Assert.All(GuiConfiguration.GetRootDirectories(), r => Assert.Equal(GuiConfiguration.FixPath(r), r));
            string error, abs;
            // A path written with forward slashes is accepted and handed back in backslash form,
            // equal to root.
            Assert.True(GuiConfiguration.ValidatePath(root.Replace('\\', '/'), out error, out abs));
            Assert.Equal(root, abs);
        }
    }
}
