// Tests of the settings rules of GuiConfiguration: path normalisation and checks, default project names, and the
// root directories and recent projects kept in the settings file.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using torneTec.EIF.GUI.Library;
using Xunit;


namespace Tests
{
    /// <summary>
    /// Each test works in a new random folder under the temporary directory, deleted with all its
    /// contents afterwards. The settings file itself is shared between tests.
    /// </summary>
    public class SettingsTests : System.IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public SettingsTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private string NewFolder(string name)
        {
            return Directory.CreateDirectory(Path.Combine(dir, name)).FullName;
        }

        [Fact]
        public void FixPathJoinsPartsWithSingleBackslashesAndKeepsTheRoot()
        {
            // Forward slashes become backslashes, doubled separators collapse and a trailing
            // backslash is added. A leading UNC double backslash is kept, and so is a leading "/"
            // root.
            Assert.Equal("C:\\a\\b\\", GuiConfiguration.FixPath("C:/a//b"));
            Assert.Equal("\\\\server\\share\\", GuiConfiguration.FixPath("\\\\server\\share"));
            Assert.Equal("/tmp\\a\\", GuiConfiguration.FixPath("/tmp//a/"));
        }

        [Fact]
        public void ValidatePathAcceptsOnlyExistingAbsoluteFolders()
        {
            string error, abs;
            // A relative path fails with an error naming the reason.
            Assert.False(GuiConfiguration.ValidatePath(".\\projects", out error, out abs));
            Assert.Contains("Relative path is not allowed", error);
            // Even a folder that exists in the working directory is refused, because the path is
            // relative.
            Assert.False(GuiConfiguration.ValidatePath("Icons", out error, out abs)); // a folder of the working directory
            Assert.False(GuiConfiguration.ValidatePath(Path.Combine(dir, "missing"), out error, out abs));
            // A missing absolute folder fails with a non-empty error.
            Assert.NotEqual("", error);
            Assert.True(GuiConfiguration.ValidatePath(dir, out error, out abs));
            Assert.True(Directory.Exists(abs));
        }

        [Fact]
        public void GetDefaultProjectNameCountsUpToTheFirstFreeName()
        {
            string root = dir + "\\";
            // An empty suggestion falls back to Project_NNN, counting from 001 to the first name
            // with no folder.
            Assert.Equal("Project_001", GuiConfiguration.GetDefaultProjectName(root, ""));
            NewFolder("Project_001");
            NewFolder("Project_002");
            Assert.Equal("Project_003", GuiConfiguration.GetDefaultProjectName(root, ""));
            Assert.Equal("Mine", GuiConfiguration.GetDefaultProjectName(root, "Mine"));
            NewFolder("Mine");
            // A suggestion whose folder already exists also falls back to the counted name.
            Assert.Equal("Project_003", GuiConfiguration.GetDefaultProjectName(root, "Mine"));
        }

        [Fact]
        public void RootDirectoriesKeepTheLastUsedFirstDropMissingOnesAndAlwaysHoldTheDefault()
        {
            string a = NewFolder("A"), b = NewFolder("B");
            string defaultRoot = GuiConfiguration.GetRootDirectories().Last();
            // The folder "gone" does not exist, so it is dropped. b was last used, so it comes
            // first, then a, and the default root is always added last.
            GuiConfiguration.SaveRootDirectories(new List<string> { a, b, Path.Combine(dir, "gone") }, b);
            List<string> roots = GuiConfiguration.GetRootDirectories();
            // Both sides go through FixPath because the stored form may differ in separators from
            // what was saved.
            Assert.Equal(new[] { b, a, defaultRoot }.Select(GuiConfiguration.FixPath), roots.Select(GuiConfiguration.FixPath));
        }

        [Fact]
        public void RecentProjectsListTheNewestFirstUpToTenAndCanBeCleared()
        {
            List<string> projects = Enumerable.Range(0, 12).Select(i => NewFolder("P" + i)).ToList();
            // Twelve projects are added, P0 first, and the list keeps only the newest ten.
            projects.ForEach(GuiConfiguration.AddToLastUsedProjects);
            // Adding P5 again moves it to the front rather than listing it twice. The result is 5,
            // 11, 10, 9, 8, 7, 6, 4, 3, 2, with P0 and P1 gone.
            GuiConfiguration.AddToLastUsedProjects(projects[5]);
            List<string> recent = GuiConfiguration.GetLastUsedProjects();
            Assert.Equal(new[] { 5, 11, 10, 9, 8, 7, 6, 4, 3, 2 }.Select(i => GuiConfiguration.FixPath(projects[i])),
                         recent.Select(GuiConfiguration.FixPath));
            // Adding an empty path clears the whole list.
            GuiConfiguration.AddToLastUsedProjects("");
            Assert.Empty(GuiConfiguration.GetLastUsedProjects());
        }
    }
}
