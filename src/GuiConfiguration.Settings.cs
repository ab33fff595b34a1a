/*
 * Manages the per-user settings XML and the list of project root directories shown in the project
 * dialogs. The file lives at
 * LocalApplicationData\torneTec\<ApplicationName>ECUIFManagerSettings.xml. ApplicationName is set
 * by Init, so before Init the folder is torneTec\ itself. FixPath is the common normalizer: paths
 * are compared and stored as backslash-joined segments with a trailing backslash. ValidatePath
 * checks a user-entered root folder by actually listing it and creating and deleting a test
 * folder.
 */
using System.IO;
using torneTec.EIF.Messages.Definitions;

using System;
using System.Collections.Generic;
using System.Linq;


using torneTec.EIF.GUI.Definitions.Interfaces;
using torneTec.EIF.Datamanager;

using torneTec.EIF.Datamanager.Palladion;

using TorneTec.Hbc.Data;
using System.Text.RegularExpressions;
using System.Xml;

namespace torneTec.EIF.GUI.Library
{
    public partial class GuiConfiguration
    {
        #region Settings

        /// <summary>
        /// Recomputed on every use because ApplicationName changes in Init after the static
        /// initializers ran.
        /// </summary>
        private static void SetCfgFilePath()
        {

            settingsPath = Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) +
                                  "\\torneTec\\" + ApplicationName;
        }

        /// <summary>
        /// Returns the stored root directories that still exist, normalized and deduplicated, with
        /// the default Documents\torneTec\&lt;ApplicationName&gt;Projects\ folder added if missing.
        /// The list is written back before returning, with its first entry as the last-used
        /// directory.
        /// </summary>
        public static List<string> GetRootDirectories()
        {
            SetCfgFilePath();
            string defPath = Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) +
                                  "\\torneTec\\" + ApplicationName+"Projects\\";
            if (!Directory.Exists(defPath))
            {
                try
                {
                    Directory.CreateDirectory(defPath);
                }
                catch (Exception)
                {
                    // If the default folder cannot be created, C:\ is used as the default instead.
                    defPath = "C:\\";
                }
            }

            List<string> rootDirs = new List<string>();
            string filePath = settingsPath + settingsFile;
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            XmlNode rootNode = null;

            if ( File.Exists(filePath))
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
                // A file without a torneTec node, including one that failed to parse, yields only
                // the default folder. SaveRootDirectories then rebuilds the file around it.
                if (nodeset.Count == 0)
                {
                    rootDirs.Add(defPath);
                    SaveRootDirectories(rootDirs, rootDirs[0]);
                    return rootDirs;
                }
                else
                {
                    rootNode = nodeset[0];
                    var rootDirsSet = rootNode.SelectNodes("RootDirectories");

                    foreach (XmlNode rootDirNode in rootDirsSet)
                    {
                        var directories = rootDirNode.SelectNodes("Directory");
                        foreach (XmlNode directory in directories)
                        {
                            string path = FixPath(directory.InnerText.Trim());
                            
                            if (Directory.Exists(path))
                            {
                                // FixPath again, since Mono's GetFullPath turns backslashes into slashes.
                                path = FixPath(System.IO.Path.GetFullPath(path));
                                if (!rootDirs.Contains(path, pathComparer))
                                {
                                    rootDirs.Add(path);
                                }
                            }
                        }
                    }
                }
            }

            // The default folder is appended last, so stored folders keep their order ahead of it.
            if (rootDirs.Count == 0 || !rootDirs.Contains(defPath, pathComparer))
            {
                rootDirs.Add(defPath);
            }

            SaveRootDirectories(rootDirs, rootDirs[0]);

            return rootDirs;

        }

        public static string FixPath(string dir)
        {
            string newDir = "";
            
            // Normalize the path before saving by replacing	multiple slashes with a single backslash (\)
            Regex rxSlashes = new Regex(@"[\\/]+");
            string[] subpaths = rxSlashes.Split(dir);
            foreach (var subpath in subpaths)
            {
                if (!String.IsNullOrEmpty(subpath.Trim()))
                {
                    newDir += subpath + "\\";
                }
            }

            // [KLUDGE]: Normalization removed the double backslash at the beginning of the path 
            // if it was an UNC path -> Add the double backslash again at the beginning
            if (dir.Trim().StartsWith("\\\\") && !dir.Contains(":"))
            {
                newDir = "\\\\" + newDir;
            }
            else if (dir.Trim().StartsWith("/") && Path.DirectorySeparatorChar == '/')
            {
                // An absolute Unix path keeps its leading slash.
                newDir = "/" + newDir;
            }
            return newDir;
        }

        /// <summary>
        /// Returns true when rootFolder is absolute, exists, can be listed and is writable.
        /// rootFolderAbs then holds the normalized absolute path with a trailing backslash. On
        /// failure, error explains why.
        /// </summary>
        public static bool ValidatePath(string rootFolder, out string error, out string rootFolderAbs)
        {
            // Normalize the path before saving by replacing	multiple slashes with a single backslash (\)
            var p = FixPath(rootFolder);

            //This if-clause is needed because GetFullPath accepts relative path
            error = "";
            rootFolderAbs = "";
            // Rejects paths starting with a dot, paths with a single leading backslash (rooted but
            // driveless), and paths that are not rooted.
            if (p.StartsWith(".") || (p.StartsWith("\\") && !p.StartsWith("\\\\")) || !Path.IsPathRooted(p))
            {
                error = "The path '" + rootFolder + "' is not a valid absolute directory path. Relative path is not allowed.";
                return false;
            }

            // Set before the checks and kept on success. Most handlers append the exception text
            // to it, while the directory-not-found and access-denied cases replace it.
            error = "The path '" + rootFolder + "' is not a valid directory path. ";            
            try
            {
                // FixPath again, since Mono's GetFullPath turns backslashes into slashes.
                rootFolderAbs = FixPath(Path.GetFullPath(p));

                // Tries to open the path
                
                DirectoryInfo di = new DirectoryInfo(rootFolderAbs);
                // Necessary to cause an exception for an invalid path, because variable may not be used ...
                FileSystemInfo[] fis = di.GetFiles();

                // Try to write a dummy directory to ensure write permission
                string dirPathTest=rootFolderAbs+ "__dummy_dummy_dummy_EIFManager_test_folder__";
                // rootFolderAbs ends with a backslash, so the test folder is created directly
                // inside the root. Creating and deleting it proves write access.
                Directory.CreateDirectory(dirPathTest);
                Directory.Delete(dirPathTest);
            }
            catch (PathTooLongException e)
            {
                error += e.Message;
                return false;
            }
            catch (DirectoryNotFoundException e)
            {
                error = e.Message;
                return false;
            }
            catch (DriveNotFoundException e)
            {
                error += e.Message;
                return false;
            }
            catch (FileNotFoundException e)
            {
                error += e.Message;
                return false;
            }
            catch (IOException e)
            {
                error += e.Message;
                return false;
            }
            catch (UnauthorizedAccessException e)
            {
                error = e.Message;
                return false;
            }
            catch(ArgumentException e)
            {
                error += e.Message;
                return false;
            }
            catch(NotSupportedException e)
            {
                // This exception type is reported as a stray colon in the path.
                error = "The path '" + rootFolder + "' contains a colon character (:) that is not part of a drive label (\"C:\\\"). " + e.Message;
                return false;
            }
            catch (Exception e)
            {
                error += e.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Rewrites the RootDirectories section of the settings file. lastUsed is written first,
        /// followed by up to nine other folders that differ from it, then the default projects
        /// folder when rootFolders lacks it. At most 11 entries result. Other sections are kept
        /// when the file parses.
        /// </summary>
        public static void SaveRootDirectories(List<string> rootFolders, string lastUsed)
        {
            string defPath = Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) +
                                  "\\torneTec\\" + ApplicationName + "Projects\\";
            if (!Directory.Exists(defPath))
            {
                try
                {
                    Directory.CreateDirectory(defPath);
                }
                catch (Exception)
                {
                    defPath = "C:\\";
                }
            }

            SetCfgFilePath();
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
                    // Without a torneTec node, the file is rebuilt from an empty document, so
                    // sections that could not be read are not kept.
                    doc = new XmlDocument();
                    doc.AppendChild(doc.CreateXmlDeclaration("1.0","",""));
                    rootNode = doc.CreateNode(XmlNodeType.Element, "torneTec","");
                    doc.AppendChild(rootNode);
                }
                else
                {
                    rootNode = nodeset[0];
                }

                var rootDirsSet = rootNode.SelectNodes("RootDirectories");
                // Every existing RootDirectories node is removed, leaving exactly one after the
                // append below.
                foreach (XmlNode rootDirNode in rootDirsSet)
                {
                    rootNode.RemoveChild(rootDirNode);
                }
            }
            else
            {
                doc.AppendChild(doc.CreateXmlDeclaration("1.0", "", ""));
                rootNode = doc.CreateNode(XmlNodeType.Element, "torneTec", "");
                doc.AppendChild(rootNode);

                XmlNode generalNode = doc.CreateNode(XmlNodeType.Element, "General", "");
                rootNode.AppendChild(generalNode);

                XmlNode showDisclaimerNode = doc.CreateNode(XmlNodeType.Element, "ShowDisclaimer", "");
                showDisclaimerNode.InnerText = true.ToString();
                generalNode.AppendChild(showDisclaimerNode);
            }

            XmlNode rootDirsNode = doc.CreateNode(XmlNodeType.Element, "RootDirectories", "");
            rootNode.AppendChild(rootDirsNode);

            XmlNode directory = doc.CreateNode(XmlNodeType.Element, "Directory", "");
            string fixedLastUsed = FixPath(lastUsed);
            directory.InnerText = fixedLastUsed;
            rootDirsNode.AppendChild(directory);
            
            // Slots after the last-used entry. For example, twelve distinct folders with the first
            // as lastUsed write that one plus the next nine.
            int noOfFiles = 10 - 1;

            foreach (var root in rootFolders)
            {
                
                string fixedRoot = FixPath(root);
                if (fixedRoot != fixedLastUsed)
                {
                    directory = doc.CreateNode(XmlNodeType.Element, "Directory", "");
                    directory.InnerText = fixedRoot;
                    rootDirsNode.AppendChild(directory);
                    noOfFiles -= 1;
                }
                if (noOfFiles == 0)
                {
                    break;
                }
            }

            if (!rootFolders.Contains(defPath, pathComparer))
            {
                directory = doc.CreateNode(XmlNodeType.Element, "Directory", "");
                directory.InnerText = defPath;
                rootDirsNode.AppendChild(directory);
            }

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
            using (StreamWriter sw = new StreamWriter(File.Create(filePath)))
            {
                doc.Save(sw);
            }

        }

        #endregion
    }
}
