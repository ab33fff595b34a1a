/*
 * Loads and saves project files for the single GUIApplication that Create stores in a static
 * field, so Create must run before the static Load and Save. Load reads the data-model version of
 * the live model and the version of the file. When the file is older, Load deserializes it into a
 * temporary model from iDataModel and saves that model to a side file. It then loads the side file
 * into the live model with the version check skipped. Save writes the non-meta entity relations to
 * a .tmp file and moves it over the target. Progress, info and error messages go through the
 * interfaces fetched in the constructor.
 */
using TorneTec.Hbc.Data.Kernel;
using TorneTec.Hbc.Data.Kernel.Serialization;
using torneTec.EIF.Datamanager.Palladion;
using torneTec.EIF.Messages.Definitions;
using torneTec.EIF.Messages.Definitions.Interfaces;
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using TorneTec.Hbc.Data;
using System.Xml;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using System.Linq;

namespace torneTec.EIF.GUI.Library
{
    /// <summary>
    /// Compares paths ignoring case and separators (both go through FixPath). GetHashCode hashes
    /// the string as given, so two paths that compare equal can land in different hash buckets.
    /// </summary>
    class PathComparer : IEqualityComparer<string>
    {
        #region IEqualityComparer members
        /// <summary>
        /// Both sides pass through GuiConfiguration.FixPath and ToLower before comparing, so paths
        /// that differ only in letter case, or in what FixPath rewrites, count as equal.
        /// </summary>
        public bool Equals(string x, string y)
        {
            return GuiConfiguration.FixPath(x).ToLower() == GuiConfiguration.FixPath(y).ToLower();
        }

        public int GetHashCode(string path)
        {
            // Hashes the same FixPath-and-lowercase form that Equals compares, so any two paths
            // Equals treats as equal get the same hash code.
            return GuiConfiguration.FixPath(path).ToLower().GetHashCode();
        }
        #endregion
    }

    /// <summary>
    /// class used to implement communication with IF
    /// </summary>
    internal class GUIApplication
    {
        #region Instance
        /// <summary>
        /// Instance holder
        /// </summary>        
        private static GUIApplication currentApplication;
        #endregion

        #region Create
        /// <summary>
        /// Instanciate the DataAccess access and create the Data model
        /// </summary>
        /// <returns>The Data model Instance.</returns>
        internal static TorneTec.Hbc.Data.Access Create(object args)
        {
            string name = "EIFManager_Application";
            // Replaces any earlier instance; the static Load and Save always act on the instance
            // created last.
            currentApplication = new GUIApplication(name, args);
            return currentApplication.dataManagement;
        }
        #endregion
        #region save restore file
        /// <summary>
        /// load a  file
        /// </summary>
        /// <param name="file">The file</param>
        public static bool Load(string file, int waitHandle)
        {
            // Goes through currentApplication, so Create must have run first.
            return currentApplication.LoadInternal(file, waitHandle);
        }
        /// <summary>
        /// Save the differents DB attach to the data access
        /// </summary>
        /// <param name="file">The file in which to store the Data Model</param>
        public static bool Save(string file, int waitHandle)
        {
            return currentApplication.SaveInternal(file, waitHandle);
        }
        #endregion

        #region IFMsg Members
        private readonly string moduleStr = "Project Manager";
        /// <summary>
        /// Extension of the side file that a migrated model is saved to before it is reloaded into
        /// the live model.
        /// </summary>
        private readonly string tmpFileStr = ".EIFPTMP";
        private GuiConfiguration guiConfiguration;
        /// <summary>
        /// dataKernel is the Access that is serialized and deserialized; dataManagement holds the
        /// transactions and the access name. Both are assigned only in the constructor.
        /// </summary>
        private TorneTec.Hbc.Data.Access dataKernel;
        private TorneTec.Hbc.Data.Access dataManagement;
        private IDatamodel iDataModel;
        private IFMessages IFMsg;
        private IFMessagesProgress IFWait;
        #endregion
        #region constructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">The Manager Access Name</param>
        /// <param name="args">The data kernel, the data management and the GUI configuration</param>
        internal GUIApplication(String name, object args)
        {
            // args must be an object[] holding the data kernel, the data management Access and the
            // GuiConfiguration at indexes 0, 1 and 2; an entry of the wrong type becomes null
            // through the as casts.
            object[] argArray = (args as object[]);
            this.dataKernel = argArray[0] as TorneTec.Hbc.Data.Access;
            this.dataManagement = argArray[1] as TorneTec.Hbc.Data.Access;
            this.guiConfiguration = argArray[2] as GuiConfiguration;
            dataManagement.MetaInfoAspect.Name = name;

            // The application root object supplies the message, progress and data-model interfaces
            // that Load and Save report through.
            Object root = Object.CreateObject<Object>("torneTec.EIF.ApplRoot");
            this.IFMsg = Object.GetInterface<IFMessages>(root);
            this.IFWait = Object.GetInterface<IFMessagesProgress>(root);
            this.iDataModel = Object.GetInterface<IDatamodel>(root);
        }
        #endregion

        private bool LoadInternal(string file, int waitHandle)
        {
            string error;
            // Targets the live model with the version check on; error is dropped because this
            // top-level call shows its failures to the user itself.
            return currentApplication.Load(this.dataKernel, this.dataManagement, file, waitHandle, out error, false);
        }

        /// <summary>
        /// Returns true when the file ended up in datManagement's model. LoadInternal calls it with
        /// skipVersionCheck false, and it calls itself with true to load a migrated side file. In
        /// that nested call failures come back only through error, and no further migration can
        /// start because both versions stay -1.
        /// </summary>
        private bool Load(TorneTec.Hbc.Data.Access datKernel, TorneTec.Hbc.Data.Access datManagement, string file, int waitHandle, out string error, bool skipVersionCheck)
        {
            error = "";
            bool rt = false;
            TorneTec.Hbc.Data.IAccessTransaction writeTransaction = null;
            TorneTec.Hbc.Data.IAccessTransaction readTransaction = null;
            int versionCurrentDataModel = -1;
            int oldVersionDataModel = -1;
            TorneTec.Hbc.Data.Access datKernelNew = null;
            TorneTec.Hbc.Data.Access datManagementNew = null;
            string filenameMigr = "";
            {
                // These locals start as the live model and are switched to a temporary model when
                // migration is needed; the parameters keep pointing at the live model for the
                // reload and for ending the read transaction.
                TorneTec.Hbc.Data.Access dataKernel, dataManagement;
                dataKernel = datKernel;
                dataManagement = datManagement;

                try
                {
                    // The name of the folder holding the file, used only in the messages.
                    string projectNameOnly = this.GetProjectName(file);
                    Location location = new Location("file://" + file);
                    {
                        if (!skipVersionCheck)
                        {
                            // The current version is the Version value of the first top node of
                            // ModelPartEntities; with no such node it stays -1 and no migration is
                            // chosen.
                            var dataAcc = dataKernel.DataAspect.GetDataAccessor<int>("Version");
                            var relationAcc = dataKernel.DataAspect.GetRelationAccessor("ModelPartEntities");
                            readTransaction = datManagement.TransactionAspect.StartReadTransaction();
                            var modelPart = relationAcc.TopNodes.FirstOrDefault();
                            if (modelPart != null)
                                versionCurrentDataModel = dataAcc.GetValue(modelPart);
                            // The read transaction is closed right away so that the write
                            // transaction below can start. readTransaction is cleared so the
                            // cleanup after the try does not end it twice.
                            datManagement.TransactionAspect.EndReadTransaction(readTransaction);
                            readTransaction = null;

                            XmlReaderSettings xmlReaderSettings = new XmlReaderSettings
                            {
                                CloseInput = true,
                                IgnoreComments = true,
                                IgnoreProcessingInstructions = true,
                                IgnoreWhitespace = true
                            };

                            // The file is opened a first time only to read the DataModelPart
                            // version; CloseInput makes disposing the reader close that stream
                            // before the file is opened again for deserializing.
                            using (XmlReader xmlReader = XmlReader.Create(location.OpenCryptStream(FileMode.Open, FileAccess.Read, FileShare.Read), xmlReaderSettings))
                            {
                                this.GetDataModelPartVersion(xmlReader, out oldVersionDataModel);
                            }
                            // A migration is needed only when the file is older than the model.
                            // TryParse sets 0 when the attribute or the DataModelPart element is
                            // missing or unparsable, so the version is never -1 here. A newer
                            // file is loaded as it is.
                            if (versionCurrentDataModel > oldVersionDataModel  && oldVersionDataModel != -1)
                            {
                                IFWait.AddMessage(waitHandle, 0, moduleStr, "Migrating project '{0}' ...", projectNameOnly);

                                // Example: live model version 5, file version 3. The file is
                                // deserialized into a fresh model instance instead of the live
                                // one, and the live model is left untouched until the migrated
                                // side file is reloaded.
                                this.iDataModel.GetNewDataModelInstance(out datKernelNew, out datManagementNew);
                                if (datKernelNew == null || datManagementNew == null)
                                {
                                    throw new Exception("Could not create temporary data model for migration.");
                                }
                                dataKernel = datKernelNew;
                                dataManagement = datManagementNew;
                            }
                        }

                        // The write transaction is taken on whichever model is active, temporary
                        // or live. writeTransaction is cleared after it ends so the cleanup
                        // does not end it again.
                        writeTransaction = dataManagement.TransactionAspect.StartWriteTransaction(true, true);
                        {
                            // Fills dataKernel from a second stream on the same file; that is the
                            // temporary kernel when migrating and the live one otherwise.
                            using (IDeserializer deserializer = Deserializer.Create(dataKernel, location.OpenCryptStream(FileMode.Open, FileAccess.Read, FileShare.Read)))
                            {
                                deserializer.Deserialize();
                            }

                            dataManagement.TransactionAspect.EndWriteTransaction(writeTransaction);
                            writeTransaction = null;
                            
                            bool migrated = false;
                            
                            // The same condition as above, so this branch runs exactly when the
                            // temporary model was filled.
                            if (versionCurrentDataModel > oldVersionDataModel && oldVersionDataModel != -1)
                            {
                                migrated = true;
                                // Example: C:\Projects\Alpha\Alpha.eifp becomes
                                // C:\Projects\Alpha\Alpha.EIFPTMP. The search ignores case, and a
                                // path without .eifp makes Substring throw, which the catch
                                // reports as a failed load.
                                int indexOfEifpPart = file.ToLower().LastIndexOf(".eifp");
                                filenameMigr = file.Substring(0, indexOfEifpPart) + tmpFileStr;
                                // Save sees a kernel other than this.dataKernel, so it shows
                                // nothing and only returns its error text here.
                                if (this.Save(dataKernel, dataManagement, filenameMigr, waitHandle, out error))
                                {
                                    // The temporary model is disposed before the reload and its
                                    // references are cleared, so the cleanup at the end does not
                                    // dispose it again.
                                    datKernelNew.Dispose();
                                    datKernelNew = null;
                                    datManagementNew.Dispose();
                                    datManagementNew = null;
                                    GC.Collect();

                                    IFWait.AddMessage(waitHandle, 0, moduleStr, "Loading migrated project '{0}' ...", projectNameOnly);

                                    // Reloads the side file into the live model passed in;
                                    // skipVersionCheck true makes the nested call return its error
                                    // instead of showing it, and that text feeds the failure
                                    // message below.
                                    rt = this.Load(datKernel, datManagement, filenameMigr, waitHandle, out error, true);
                                }
                                if (rt)
                                {
                                    IFMsg.AddMessage(MessageType.Info, moduleStr, null, "The project '{0}' was automatically migrated.", projectNameOnly);
                                }
                                else
                                {
                                    IFMsg.AddMessage(MessageType.Error, moduleStr, null, "Migration of project '{0}' failed. Error: {1} The project could not be loaded.", projectNameOnly, error);
                                    MessageBox.Show("An error occurred while migrating the project.\nError: " + error + "\n\n" + "Loading project failed.", moduleStr, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                }
                                
                            }
                            else rt = true;
                            // Only the top-level call reports completion; the nested reload stays
                            // silent.
                            if (rt && !skipVersionCheck)
                            {
                                IFMsg.AddMessage(MessageType.Info, moduleStr, null, "Loading project '{0}' finished.", projectNameOnly);
                                if (migrated)
                                {
                                     // Set only after a successful migration, on the
                                     // GuiConfiguration shared with the rest of the GUI.
                                     guiConfiguration.forceSaveAsAfterMigrate = true;
                                }
                            }
                        }

                    }
                }

                catch (Exception e)
                {
                    this.IFWait.CloseDialog();
                    // A top-level failure is logged and shown in a message box; a nested one
                    // leaves only its message in error for the caller.
                    if (!skipVersionCheck)
                    {
                        IFMsg.AddMessage(MessageType.Error, moduleStr, null, "Loading project failed. Error: {0}", e.Message);
                        MessageBox.Show("An error occurred while loading the project.\nError: " + e.Message + "\n\n" + "Loading project failed.", moduleStr, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        error = e.Message;
                    }
                }

                // The side file is removed on success and failure alike; delete errors are
                // swallowed, so a leftover .EIFPTMP file does not change the result.
                if (!String.IsNullOrEmpty(filenameMigr) && File.Exists(filenameMigr))
                {
                    try
                    {
                        File.Delete(filenameMigr);
                    }
                    catch (Exception)
                    {
                    }
                }
                // free temp transaction
                if (readTransaction != null)
                    datManagement.TransactionAspect.EndReadTransaction(readTransaction);

                // Still set only when an exception came between starting and ending the write
                // transaction; it is ended on the model it was started on.
                if (writeTransaction != null)
                    dataManagement.TransactionAspect.EndWriteTransaction(writeTransaction);

                // Still set only when migration stopped before the temporary model was disposed
                // above.
                if (datKernelNew != null)
                {
                    datKernelNew.Dispose();
                    datManagementNew.Dispose();
                }
                return rt;
            }
        }

        /// <summary>
        /// save the DB into the file
        /// </summary>
        /// <param name="file">The file in which to store the Database</param>
        private bool SaveInternal(string file, int waitHandle)
        {
            string error;
            // Saves the live model; this top-level call reports its own failures, so error is
            // dropped.
            return currentApplication.Save(this.dataKernel, this.dataManagement, file, waitHandle, out error);
        }
        
        /// <summary>
        /// save the DB into the file
        /// </summary>
        /// <param name="file">The file in which to store the Database</param>
        private bool Save(TorneTec.Hbc.Data.Access datKernel, TorneTec.Hbc.Data.Access datManagement, string file, int waitHandle, out string error)
        {
            // Messages are shown only when datKernel is the live kernel; when saving the temporary
            // model of a migration, failure comes back only as false plus the error text.
            error = "";
            bool rt = false;
            TorneTec.Hbc.Data.IAccessTransaction readTransaction = null;
            string projectNameOnly = this.GetProjectName(file);
            this.InitAccessors(datKernel);

            try
            {
                readTransaction = datManagement.TransactionAspect.StartReadTransaction();
                // Written beside the target first, so that a failed save leaves the old file as it was.
                Location location = new Location("file://" + file + ".tmp");
                // Each top node of EntityTypeEntities is an entity type whose Name selects the
                // relation to write.
                IRelationAccessor relation = datKernel.DataAspect.GetRelationAccessor("EntityTypeEntities");
                IDataAccessor<string> dataAcc = datKernel.DataAspect.GetDataAccessor<string>("Name", "EntityType");
                // FileMode.Create truncates a .tmp left behind by an earlier failed save.
                using (ISerializer serializer = Serializer.Create(datKernel, location.OpenCryptStream(FileMode.Create, FileAccess.Write, FileShare.Write)))
                {
                    foreach (IObjectBase top in relation.TopNodes)
                    {
                        // Types listed in MetaModelEntityTypeNames are skipped; for any other,
                        // e.g. a type named Signal, the relation SignalEntities is serialized.
                        if (!guiConfiguration.MetaModelEntityTypeNames.Contains(dataAcc.GetValue(top)))
                        {
                            string name = dataAcc.GetValue(top);
                            IRelationAccessor entities = datKernel.DataAspect.GetRelationAccessor(name + "Entities");

                            serializer.Serialize(entities);
                        }
                    }
                }
                // The target is deleted before the new file takes its name, since Move does not
                // overwrite. If the delete throws, the catch below reports it.
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
                File.Move(file + ".tmp", file);
                // The read transaction spans the serialization and the file swap; clearing it
                // keeps the cleanup below from ending it twice.
                datManagement.TransactionAspect.EndReadTransaction(readTransaction);
                readTransaction = null;

                // Comparing against the live kernel tells a user save apart from the quiet save
                // made during migration.
                if (this.dataKernel == datKernel)
                {
                    IFMsg.AddMessage(MessageType.Info, moduleStr, null, "Saving project '{0}' finished.", projectNameOnly);
                }
                rt = true;
            }
            catch (Exception e)
            {
                this.IFWait.CloseDialog();
                if (this.dataKernel == datKernel)
                {
                    IFMsg.AddMessage(MessageType.Error, moduleStr, null, "Saving project failed. Error: {0}", e.Message);
                    MessageBox.Show("An error occurred while saving the project.\nError: " + e.Message + "\n\n" + "Saving project failed.", moduleStr, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    error = e.Message;
                }
            }

            if (readTransaction != null)
                datManagement.TransactionAspect.EndReadTransaction(readTransaction);

            return rt;
        }

        /// <summary>
        /// Returns the name of the folder holding the file: C:\Projects\Alpha\Alpha.eifp gives
        /// Alpha. Only backslashes count as separators, and the path needs at least one, or
        /// Substring throws.
        /// </summary>
        private string GetProjectName(string file)
        {
            int index = file.LastIndexOf("\\");
            string tempPath = file.Substring(0, index);
            index = tempPath.LastIndexOf("\\");
            return tempPath.Substring(index + 1);
        }

        private void InitAccessors(TorneTec.Hbc.Data.Access kernel)
        {
        }

        private void GetDataModelPartVersion(XmlReader reader, out Int32 oldVersionDataModel)
        {
            // MoveToContent lands on the root element and the following Read steps past it, so the
            // root itself is never matched by name.
            reader.MoveToContent();
            reader.Read();
            // Stops at end of file; the version then reads as 0.
            while ("DataModelPart" != reader.Name && !reader.EOF)
            {
                reader.Read();
            }

            // TryParse yields 0 when the attribute is missing or not an integer, which includes
            // reaching end of file without a DataModelPart.
            Int32.TryParse(reader.GetAttribute("version"), out oldVersionDataModel);
        }
    }
}
