/*
 * Custom setup actions for the MultiCdView application, run by the .NET installation framework.
 * Install reads settings from the install context, the CFG file, the MultiCd.ini file in the
 * application-data folder and the permit.cfg file in the source folder, then saves them into the
 * saved-state dictionary. Commit reloads that state and uses it to update the server
 * configuration, the INI file and the registry, show the data-install dialog, prepare local data
 * folders and register the server assembly. Rollback and Uninstall reload the same state to remove
 * installed folders, optional data and the server registration. All phases share mSetupData and
 * log to MultiInstall.log through trace.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;
using System.ComponentModel;
using System.Configuration.Install;
using System.EnterpriseServices.Internal;
using Microsoft.Win32;

using MultiBase.Common;
using MultiBase.Resources;
using MultiBase.Installation;
using MultiBase.Configuration;

namespace MultiCdInstaller
{
	/// <summary>
	/// Later phases rebuild mSetupData from savedState instead of relying on fields filled during
	/// Install, so anything needed after Install must pass through SetupData.StoreInto and
	/// LoadFrom.
	/// </summary>
	[RunInstaller(true)] // class marked with RunInstaller(true) that extends Installer override Install, Commit, Rollback and Uninstall when called.
	public class Installer : System.Configuration.Install.Installer
	{
		/// <summary>
		/// Holds disposable components; created in InitializeComponent and released in Dispose.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Replaced in the constructor by the assembly version, which tags each phase's start and
		/// end lines in the log.
		/// </summary>
		private string mVersion = "Unknown version";
        /// <summary>
        /// The folder and file name are set in the constructor, so logging works before any setup
        /// data is loaded.
        /// </summary>
        private TraceToFile trace = new TraceToFile(); //for MultiInstall.log file
        /// <summary>
        /// Shared by every phase: Install fills it from parameters and files, and Commit, Rollback
        /// and Uninstall reload it from savedState.
        /// </summary>
        private SetupData mSetupData = new SetupData();
        /// <summary>
        /// Follows appDataPath, so the INI location depends on AllUsers; read before AllUsers is
        /// loaded, it points to the per-user folder.
        /// </summary>
        private string initFilePath
        {
            get { return appDataPath + "MultiCd.ini"; }
        }

        /// <summary>
        /// Always ends with a directory separator, so callers can add file or folder names by plain
        /// string concatenation, as initFilePath and the Spool and trace file paths do.
        /// </summary>
        private string appDataPath
        {
            get
            {
                // AllUsers "1" or "2" selects the machine-wide CommonApplicationData folder; null
                // or any other value selects the current user's roaming ApplicationData folder,
                // each with a MultiCdView subfolder.
                if ((mSetupData.AllUsers != null) && ((mSetupData.AllUsers == "1") || (mSetupData.AllUsers == "2")))
                    return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "MultiCdView") + Path.DirectorySeparatorChar;
                else
                    return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MultiCdView") + Path.DirectorySeparatorChar;
            }
        }

        #region InstallerW
        public Installer()
        {
            // Creates the components container before anything else uses it.
            InitializeComponent();
            // Resource strings are looked up in English from the start; IniFileLocation builds its
            // error message with AResources.GetString.
            AResources.selectLanguage("en-gb");

            // The version comes from the assembly that contains this installer class, not from the
            // setup package.
            System.Reflection.Assembly a = System.Reflection.Assembly.GetAssembly(this.GetType());
            mVersion = a.GetName().Version.ToString();

            // Normally all users directory for tracing is available but not for all PC
            trace.mCatalog = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // The log always goes to the common application-data folder, whatever AllUsers says.
            trace.mFileName = "MultiInstall.log";
        }//Installer

        /// <summary>
        /// Running the assembly directly as a program fails at once with an exception; the class
        /// only works when the installation framework calls it.
        /// </summary>
        public static int Main(string[] arg)
        {
            throw new System.Exception("Never call this as a program");
        }
        #endregion

        #region Install
        [STAThread] //for FileDialog windows.
        public override void Install(IDictionary savedState)
        {
            // Any failure is logged, shown to the user and rethrown, so the framework stops the
            // setup and starts rollback.
            try
            {
                // The base call runs any nested installers before this class does its own work.
                base.Install(savedState);
                trace.write("Install-" + mVersion + "-Start");
                // The working directory is moved to the utility program folder; any relative path
                // used later in this phase resolves there.
                Directory.SetCurrentDirectory(Utility.MultiUtilityProgramFiles);
                trace.write("Current working directory: " + Directory.GetCurrentDirectory());
                // ReadInitFile and ReadPermitFile below read AllUsers, Language and SourceDir from
                // mSetupData, so it has to be loaded first.
                mSetupData.LoadFrom(Context.Parameters["CFG"]);
                
                // fixPath turns null into an empty string and adds a trailing separator, so for
                // example C:\Multi becomes C:\Multi\ and RegisterServer can append the DLL name
                // directly.
                mSetupData.TargetDir = fixPath(Context.Parameters["TARGETDIR"]);

                //Version as property passed from msi
                if (Context.Parameters["ProductVersion"] != null)
                    mSetupData.MultiProductVersion = Context.Parameters["ProductVersion"];
                
                // Language is read from the INI file only when it is still empty, so a value from
                // the install parameters takes precedence.
                ReadInitFile();
                // Throws when permit.cfg is missing, which aborts Install through the catch below.
                ReadPermitFile();
                TraceData(mSetupData);

                // Must come after every field is set; what is stored here is all that Commit,
                // Rollback and Uninstall will have.
                mSetupData.StoreInto(savedState);
                trace.write("Install-" + mVersion + "-End");
            }
            catch (Exception e)
            {
                // Writes the exception and its chain of inner exceptions to the log before the
                // message box, which names the log file.
                dump(e, "Install");
                MessageBox.Show(e.Message + " Check details in: " + trace.fileName, "Install aborted");
                throw;//throwing will stop the setup process at the current step.
            }
        }//Install
        #endregion

        #region Commit
        [STAThread] //for FileDialog windows.
        public override void Commit(IDictionary savedState)
        {
            try
            {
                // Same error handling as Install: log, show, rethrow.
                trace.write("Commit-" + mVersion + "-Start");
                base.Commit(savedState);
                // Restores the values Install collected, including TargetDir, the data paths and
                // the permit settings.
                mSetupData.LoadFrom(savedState);
                TraceData(mSetupData);
                // The working directory is set again because this phase does not inherit the one
                // set during Install.
                Directory.SetCurrentDirectory(Utility.MultiUtilityProgramFiles);
                trace.write("Current working directory: " + Directory.GetCurrentDirectory());
                // EditConfigFile may fill an empty ReportLocation with the default Spool folder;
                // that value then goes to the registry and, through StoreInto below, to the saved
                // state.
                EditConfigFile();
                // EditInitFile calls IniFileLocation, which throws when MultiCd.ini is missing and
                // so aborts Commit.
                EditInitFile();

                // The version enum is written as its integer in decimal text, for example 3
                // becomes "3".
                SetRegistry("multiVersion", (int)mSetupData.MultiVersion);
                SetRegistry("multiEdition", mSetupData.Edition);
                // The MDU host, user and password read from permit.cfg go under the key that
                // Utility.GetMultiDataUpdateRegistryKey returns, not the main program key.
                var mduRegistry = Utility.GetMultiDataUpdateRegistryKey();
                mduRegistry.SetValue("ftpServer", mSetupData.MDU_HOST);
                mduRegistry.SetValue("ftpUser", mSetupData.MDU_USER);
                mduRegistry.SetValue("ftpPassword", mSetupData.MDU_PWD);

                // The modal dialog receives the same SetupData instance, so anything it changes is
                // visible to the steps that follow.
                DataInstallForm instDataDialog = new DataInstallForm();
                instDataDialog.startMode = DataInstallForm.StartMode.Install;
                instDataDialog.setupData = mSetupData;
                instDataDialog.ShowDialog();

                // Runs after the data dialog and needs MultiCd.ini to exist, since it starts with
                // IniFileLocation.
                SetupLocalData();
                // A registration failure is only reported; Commit goes on and still stores the
                // state.
                RegisterServer();
                // Stored again so values changed during Commit, such as a filled-in
                // ReportLocation, reach Uninstall.
                mSetupData.StoreInto(savedState);
                trace.write("Commit-" + mVersion + "-End");
            }
            catch (Exception e)
            {
                dump(e, "Commit");
                MessageBox.Show(e.Message + " Check details in: " + trace.fileName, "Commit aborted");
                throw;//throwing Exception will stop the setup process at the current step.
            }
        }//Commit
        #endregion

        #region Rollback
        /// <summary>
        /// Failures are logged and shown but not rethrown, so Rollback always returns normally.
        /// </summary>
        public override void Rollback(IDictionary savedState)
        {
            try
            {
                trace.write("Rollback-" + mVersion + "-Start");
                base.Rollback(savedState);
                // With no saved state there is no setup data to reload, so nothing more is undone.
                if (savedState == null) { return; } // first error occured in Install
                AResources.release();
                mSetupData.LoadFrom(savedState);

                // Each removal step reads TargetDir and the data paths from the state just
                // reloaded.
                UnregisterServer();
                RemoveInstalledFiles(); //since DataInstallform is in the Install side at the moment
                RemoveData();
                trace.write("Rollback-End");
            }
            catch (Exception e)
            {
                dump(e, "Rollback");
                MessageBox.Show(e.Message + " Check details in: " + trace.fileName, "Rollback aborted"); 
            }
        }//Rollback
        #endregion

        #region Uninstall
        //User calls uninstall from this instance: uninstall not calling Rollback
        public override void Uninstall(IDictionary savedState)
        {
            // Removes files and data first, then the server registration and registry values; like
            // Rollback, it reports errors without rethrowing.
            try
            {
                trace.write("Uninstall-" + mVersion + "-Start");
                base.Uninstall(savedState);
                // Without saved state no target folder is known, so nothing is removed.
                if (savedState == null) { return; } // first error occured in Install

                mSetupData.LoadFrom(savedState);
                RemoveInstalledFiles(); //since DataInstallform is in the Install side at the moment
                RemoveData();
                UnregisterServer();
                RemoveRegistryKeys();
                AResources.release();
                trace.write("Uninstall-End");
            }
            catch (Exception e)
            {
                dump(e, "Uninstall");
                MessageBox.Show(e.Message + " Check details in: " + trace.fileName, "Uninstall aborted");
            }
        }//Uninstall
        #endregion

        /// <summary>
        /// Removes folders and files that the setup places under TargetDir; nothing is touched when
        /// TargetDir is empty.
        /// </summary>
        private void RemoveInstalledFiles()
        {
            // An empty TargetDir would make Path.Combine return bare names such as Help, which
            // would resolve against the working directory.
            if ((mSetupData.TargetDir == null) || (mSetupData.TargetDir == string.Empty))
                return;
            string ss = Path.Combine(mSetupData.TargetDir, "Help");
            RemoveDir(ss);
            ss = Path.Combine(mSetupData.TargetDir, "ReleaseNotes");
            RemoveDir(ss);
            ss = Path.Combine(mSetupData.TargetDir, "UserManuals");
            RemoveDir(ss);
            // Culture resource folders are handled separately because their DLLs may be in use and
            // must not stop the rest of the removal.
            RemoveServerResourceFiles(mSetupData.TargetDir);
            RemoveFiles(mSetupData.TargetDir, "MultiResource*.dll");
            ss = Path.Combine(mSetupData.TargetDir, "Images");
            RemoveDir(ss);
        }//RemoveInstalledFiles

        #region Installation: init, permit, server and  local data
        /// <summary>
        /// Publish.RegisterAssembly from System.EnterpriseServices registers the DLL for COM; the
        /// path is built by concatenation, so TargetDir needs its trailing separator.
        /// </summary>
        void RegisterServer()
        {
            string serverFile = mSetupData.TargetDir + "MultiCdServer.dll";
            try
            {
                Publish pub = new Publish();                
                pub.RegisterAssembly(serverFile);
                trace.write("Registered: " + serverFile);
            }
            catch (Exception e)
            {
                // The failure is shown but not thrown, so the calling phase goes on.
                MessageBox.Show("Failed to register: " + serverFile + " :" + e.Message, "Not registered server", MessageBoxButtons.OK);
            }
        }

        void UnregisterServer()
        {
            string serverFile = mSetupData.TargetDir + "MultiCdServer.dll";
            try
            {
                Publish pub = new Publish();
                pub.UnRegisterAssembly(serverFile);
                trace.write("Unregistered: " + serverFile);
            }
            catch (Exception e)
            {
                MessageBox.Show("Failed to unregister: " + serverFile + " :" + e.Message, "Not unregistered server", MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// DeleteValue throws when a value is absent, so if for example multiVersion is already
        /// gone, the remaining two deletions are skipped and the error is swallowed.
        /// </summary>
        void RemoveRegistryKeys()
        {
            try
            {
                RegistryKey registry = Utility.GetMultiRegistryKey();
                registry.DeleteValue("multiVersion");
                registry.DeleteValue("multiEdition");
                registry.DeleteValue("reportLocalPath");
            }
            catch { }
        }

        /// <summary>
        /// Writes each setup field on its own log line, so the log shows the state each phase
        /// started from.
        /// </summary>
        void TraceData(SetupData sd)
        {
            trace.write("SetupData:");
            trace.write("...TargetDir " + sd.TargetDir);
            trace.write("...AllUsers " + sd.AllUsers);
            trace.write("...InstallMode " + sd.InstallMode);
            trace.write("...SourceDir " + sd.SourceDir);
            trace.write("...ChassiDataPath " + sd.ChassiDataPath);
            trace.write("...CatalogDataPath " + sd.CatalogDataPath);
            trace.write("...ServinfoDataPath " + sd.ServinfoDataPath);
            trace.write("...MultiVersion " + sd.MultiVersion);
            trace.write("...Language " + sd.Language);
            trace.write("...ProductVersion " + sd.MultiProductVersion);
            trace.write("...LocalDbLocation " + sd.LocalDbLocation);
            trace.write("...SelectionlistLocation " + sd.SelectionlistLocation);
            trace.write("...ReportLocation " + sd.ReportLocation);
        }

        /// <summary>
        /// Deletes files in one folder that match the wildcard pattern; subfolders are not
        /// searched, and a missing folder leaves only the log line.
        /// </summary>
        void RemoveFiles(string path, string pattern)
        {
            trace.write("Remove " + pattern + " from " + path);
            if (Directory.Exists(path))
            {
                string[] fileArray = Directory.GetFiles(path, pattern);
                foreach (string file in fileArray)
                {
                    // Setting the attributes to Archive alone clears ReadOnly, Hidden and System,
                    // since File.Delete fails on read-only files.
                    File.SetAttributes(file, FileAttributes.Archive);
                    File.Delete(file);
                }
            }
        }//RemoveFiles
        
        /// <summary>
        /// Removes culture-named subfolders of targetDir, such as de or en-GB, but only those that
        /// contain resource.resources.dll.
        /// </summary>
        void RemoveServerResourceFiles(string targetDir) // Tricky since the resource files are locked by server 
        {
            if ((targetDir == null) || (targetDir == string.Empty))
                return;
            if (!Directory.Exists(targetDir))
            {
                trace.write("Non-existing directory: " + targetDir + " Resource files not removed");
                return;
            }

            ArrayList fileArray = new ArrayList();
            // In these wildcard patterns ? matches zero or one character, so one folder can match
            // more than one pattern and appear more than once in the list.
            fileArray.AddRange(Directory.GetDirectories(targetDir, "??"));
            fileArray.AddRange(Directory.GetDirectories(targetDir, "??-??"));
            fileArray.AddRange(Directory.GetDirectories(targetDir, "??-???"));
            // Sorting puts repeated entries next to each other; after the first one is deleted,
            // the Exists check skips the rest.
            fileArray.Sort();
            string f;
            foreach (string file in fileArray)
            {
                if (Directory.Exists(file)) //Now we have the directories temporarily in the array.
                {
                    f = Path.Combine(file, "resource.resources.dll");
                    if (File.Exists(f))
                    { //These are not removed if in use, Directory.Remove cannot trap this error
                        try
                        {
                            // RemoveDir catches its own errors, shows them and retries once, so a
                            // locked resource DLL leaves its folder in place without stopping the
                            // loop.
                            RemoveDir(file);
                        }
                        catch (Exception ex)
                        {
                            trace.write("Resource locked: " + f + ' ' + ex.ToString());
                        }
                    }
                }//if Dir.Exists
            }//foreach TargetDir/??, TargetDir/????, TargetDir/????? language directories
        }//RemoveServerResourceFiles

        /// <summary>
        /// Offers to delete the catalog, chassis and service-info data that the registry lists as
        /// installed; nothing is removed in ServerUpdate mode.
        /// </summary>
        void RemoveData()
        {
            if (mSetupData.InstallMode == Utility.InstallationMode.ServerUpdate) //Dont remove data
                return;

            RegistryKey registry = Utility.GetMultiRegistryKey();
            string cat = (string)registry.GetValue("dataInstalled.Catalog");
            string ch = (string)registry.GetValue("dataInstalled.Chassi");
            string serv = (string)registry.GetValue("dataInstalled.Servinfo");
            string tmp = (string)registry.GetValue("catalogInstalled");
            // Flags are stored as text; registry.SetValue(name, false) below writes "False", which
            // bool.Parse reads back, while a missing value counts as false.
            bool catalogIsInstalled = ((tmp != null) && bool.Parse(tmp));
            tmp = (string)registry.GetValue("chassiInstalled");
            bool chassiIsInstalled = ((tmp != null) && bool.Parse(tmp));
            tmp = (string)registry.GetValue("servinfoInstalled");
            bool servinfoIsInstalled = ((tmp != null) && bool.Parse(tmp));

            // A data set is a removal candidate only when its recorded path is not null, the
            // folder exists and its installed flag is true.
            bool catIsThere = !(cat == null) && Directory.Exists(cat);
            bool chIsThere = !(ch == null) && Directory.Exists(ch);
            bool serIsThere = !(serv == null) && Directory.Exists(serv);

            if ((catIsThere && (catalogIsInstalled != false)) || (chIsThere && (chassiIsInstalled != false)) || (serIsThere && (servinfoIsInstalled != false)))
            {
                // Builds a space-separated list of the candidate folders for the prompt, in
                // service-info, chassis, catalog order.
                string where = "";
                if (serIsThere)
                    if (servinfoIsInstalled)
                        where = where + serv + " ";
                if (chIsThere)
                    if (chassiIsInstalled)
                        where = where + ch + " ";
                if (catIsThere)
                    if (catalogIsInstalled)
                        where = where + cat + " ";
                trace.write("Uninstall data from: " + where);

                string title = "Multi Data";
                string text = "Delete Multi Data installed to {0}?";
                // No is the default button, and DefaultDesktopOnly shows the box on the active
                // desktop even though no window owns it.
                DialogResult result = MessageBox.Show(string.Format(text, where), title, MessageBoxButtons.YesNo,
                   MessageBoxIcon.Question, MessageBoxDefaultButton.Button2, MessageBoxOptions.DefaultDesktopOnly);

                if (result == DialogResult.Yes)
                {
                    if (serIsThere && servinfoIsInstalled)
                    {
                        // Read-only attributes are cleared in the whole tree first, because a
                        // recursive Directory.Delete fails on read-only files.
                        SetNotReadOnly(serv);
                        RemoveDir(serv);
                        // The flag is reset after removal, so a later run does not offer the same
                        // data again.
                        registry.SetValue("servinfoInstalled", false);
                    }
                    if (chIsThere && chassiIsInstalled)
                    {
                        SetNotReadOnly(ch);
                        RemoveDir(ch);
                        registry.SetValue("chassiInstalled", false);
                    }
                    if (catIsThere && catalogIsInstalled)
                    {
                        SetNotReadOnly(cat);
                        RemoveDir(cat);
                        registry.SetValue("catalogInstalled", false);
                    }
                } //if MessageBox.Yes
            } // if cat, ch, ser exist
        }//RemoveData

        /// <summary>
        /// Returns the folder, with a trailing separator, that holds MultiCd.ini; a missing file
        /// throws with the localized IDS_NO_FILE text formatted with the file path.
        /// </summary>
        string IniFileLocation()
        {
            string iniFilePath = appDataPath;
            string iniFile = iniFilePath + "MultiCd.ini";
            if (File.Exists(iniFile))
            {
                return iniFilePath;
            }
            else
            {
				throw new Exception(String.Format(AResources.GetString("IDS_NO_FILE"),iniFile));
            }
        }//IniFileLocation

        /// <summary>
        /// Sets up local data used by Multi
        ///
        /// When LocalDbLocation differs from the INI file location,
        /// the local database is copied there.
        ///
        /// When SelectionlistLocation differs from the INI file location,
        /// its directory is created.
        /// </summary>
        void SetupLocalData()
        {
            string iniFilePath = IniFileLocation();
            if (mSetupData.LocalDbLocation != string.Empty)
            {
                // The default database folder is the LocalDb subfolder next to the INI file;
                // copying happens only when the chosen location is a different path.
                DirectoryInfo localDbDirInfo = new DirectoryInfo(iniFilePath + "LocalDb" + Path.DirectorySeparatorChar);
                DirectoryInfo newLocalDirInfo = new DirectoryInfo(mSetupData.LocalDbLocation);

                if (newLocalDirInfo.FullName != localDbDirInfo.FullName)
                {
                    if (!newLocalDirInfo.Exists)
                       newLocalDirInfo.Create();

                    string dbFileName = "Multi6Db.mdb";
                    // Copies only when the target has no Multi6Db.mdb yet, so an existing database
                    // at the new location is kept.
                    if (!File.Exists(newLocalDirInfo.FullName + dbFileName))
                        File.Copy(localDbDirInfo + dbFileName, newLocalDirInfo + dbFileName);
                }
                
            }//LocalDbLocation != empty

            if (mSetupData.SelectionlistLocation != string.Empty)
            {
                DirectoryInfo selectionListDirInfo = new DirectoryInfo(iniFilePath + "SelectionList" + Path.DirectorySeparatorChar);
                DirectoryInfo newSelectionListDirInfo = new DirectoryInfo(mSetupData.SelectionlistLocation);

                // For the selection list only the folder is created; no files are copied.
                if ((newSelectionListDirInfo.FullName != selectionListDirInfo.FullName) && !newSelectionListDirInfo.Exists)
                    newSelectionListDirInfo.Create();
            }//SelectionlistLocation != empty
        }//SetupLocalData
        #endregion

        #region DataInstallform
        /// <summary>
        /// Deletes a folder tree if it exists; on failure it shows the error, then makes one quiet
        /// second attempt whose failure is ignored.
        /// </summary>
        void RemoveDir(string dir)
        {
            try
            {
                if (Directory.Exists(dir))
                {
                    trace.write("Remove dir: " + dir);
                    Directory.Delete(dir, true);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Not deleted: " + dir + " " + e.Message, "Data remove error");
                if (Directory.Exists(dir)) //Remove Windows searching for files in the directory before calling delete.
                {
                    trace.write("Remove dir after failure: " + dir + ". Failure: " + e.Message);
                    try { Directory.Delete(dir, true); } catch (Exception) { }
                }
            }
        }//RemoveDir - it may state that catalog or pictures are used by another program, reason for this is Windows explorer searches for thumbnails (Use Windows7, try uninstalling while showing in explorer - works)

        /// <summary>
        /// Clears the read-only attribute of all files in the directory tree.
        /// </summary>
        void SetNotReadOnly(string dir)
        {
            // Walks the tree depth first: the files of this folder, then each subfolder by
            // recursion.
            string[] files = Directory.GetFiles(dir);
            foreach (string file in files)
            {
                if (File.Exists(file))
                {
                    if ((File.GetAttributes(file) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                    {
                        trace.write("Reset ReadOnly for " + file);
                        // XOR removes the ReadOnly bit here because the check above has just shown
                        // it is set; all other attributes are kept.
                        File.SetAttributes(file, File.GetAttributes(file) ^ FileAttributes.ReadOnly);
                    }
                }
            }

            string[] subdirs = Directory.GetDirectories(dir);
            foreach (string subdir in subdirs)
            {
                if (Directory.Exists(subdir))
                {
                    SetNotReadOnly(subdir);
                }
            }
        }//SetNotReadOnly

        /// <summary>
        /// True when SourceDir has a Catalog subfolder; the name is added by concatenation, so
        /// SourceDir needs a trailing separator.
        /// </summary>
        bool HasSourceData()
        {
            string catalogDirPath;
            catalogDirPath = mSetupData.SourceDir + "Catalog\\";
            return Directory.Exists(catalogDirPath);
        }//HasSourceData

        bool IsChassiCatalog(string dir)
        {
            try
            {
                // The folder counts as a chassis catalog when its Chassi.cfg has a MULTI section;
                // any error is thrown again as a new exception carrying only the original message.
                IProfile profile = new Ini(dir + "Chassi.cfg");
                return profile.HasSection("MULTI");
            }
            catch (Exception e)
            {
                throw new Exception("Init files not located: " + e.Message);
            }
        }//IsChassiCatalog

        /// <summary>
        /// Approximate value.
        /// Errors are trapped.
        /// </summary>
        int ComputeSizeRequirement()
        {
            try
            {
                // Adds the SIZE values from the MULTI sections of the three data configuration
                // files under SourceDir.
                string tmp = mSetupData.SourceDir;
                IProfile profile;
                profile = new Ini(tmp + "catalog\\Catalog.cfg");
                Trace.Assert(profile != null, "Catalog.cfg not found?");
                // Missing sizes default to 1000, 1000 and 1500, so a source with no SIZE entries
                // gives 3500.
                int scatalog = profile.GetValue("MULTI", "SIZE", 1000);

                profile = new Ini(tmp + "Chassi\\Chassi.cfg");
                Trace.Assert(profile != null, "Chassi.cfg not found?");
                int schassi = profile.GetValue("MULTI", "SIZE", 1000);

                profile = new Ini(tmp + "Servinfo\\Servinfo.cfg");
                Trace.Assert(profile != null, "Servinfo.cfg not found?");
                int sservinfo = profile.GetValue("MULTI", "SIZE", 1500);

                return scatalog + schassi + sservinfo;
            }
            catch (Exception e)
            {
                // Any failure is thrown again, wrapped with the original exception as its inner
                // exception.
                throw new Exception("ComputeSizeRequirement failed", e);
            }
        }//ComputeSizeRequirement
        #endregion

        #region initFile and permitFile
        void ReadInitFile()
        {
            Ini initFileProfile = new Ini(initFilePath);
            if ((mSetupData.Language == null) || (mSetupData.Language.Length == 0))
                mSetupData.Language = initFileProfile.GetValue("DB", "LANGUAGE", "en-gb"); //if not set in commandLineArguments (as Language)-> use from Ini file
                                                                                           
            // USE_LSCC 4 turns on dealer communication only, 5 also turns on list sorting, and any
            // other value, including a missing key read as 0, turns both off.
            int lsccVar = initFileProfile.GetValue("LSCC", "USE_LSCC", 0);
            switch (lsccVar)
            {
                case 4: //LSCC = Lscc
                    mSetupData.EnableDealerCom = true;
                    mSetupData.EnableListSorting = false;
                    break;
                case 5: //LSCC + List handling
                    mSetupData.EnableDealerCom = true;
                    mSetupData.EnableListSorting = true;
                    break;
                default: //LSCC Off
                    mSetupData.EnableDealerCom = false;
                    mSetupData.EnableListSorting = false;
                    break;
            }
            mSetupData.DealerIP = initFileProfile.GetValue("LSCC", "SERVERIP", "1.2.3.4");
            mSetupData.DealerPort = initFileProfile.GetValue("LSCC", "SERVERPORT", "");
            // These features are on only when the value is exactly 1; a 2 or a missing key leaves
            // them off.
            mSetupData.EnableSTCheckDigit = (initFileProfile.GetValue("LSCC", "ST_CHECKDIGIT", 0) == 1);
            mSetupData.EnableLogin = (initFileProfile.GetValue("LSCC", "USE_LOGIN", 0) == 1);           
        }//ReadInitFile

        void ReadPermitFile()
        {
            string sourceDir = mSetupData.SourceDir;
            // The permit file must sit directly in SourceDir; without it Install fails.
            string permitFilePath = Path.Combine(sourceDir, "permit.cfg");
            FileInfo piFileInfo = new FileInfo(permitFilePath);
            if (!piFileInfo.Exists)
                throw new Exception("Permit file not found: " + permitFilePath);
            Ini piFileProfile = new Ini(piFileInfo.FullName);
            // LEVEL is read as an integer and cast to the version enum, with Teknisk as the
            // default.
            Utility.InstalledMultiVersion multiVersion = (Utility.InstalledMultiVersion)piFileProfile.GetValue("PERMISSION", "LEVEL", (int)Utility.InstalledMultiVersion.Teknisk);
            mSetupData.MultiVersion = multiVersion;

            // Reads the pairs DESC_1/LINK_1 up to DESC_9/LINK_9 and stops at the first pair with
            // either part missing; with pairs 1, 2 and 4 present, only 1 and 2 are added.
            for (int webLinkIndex = 1; webLinkIndex < 10; ++webLinkIndex)
            {
                string webLinkDesc = string.Format("DESC_{0}", webLinkIndex);
                string webLink = string.Format("LINK_{0}", webLinkIndex);

                string webLinkDescValue = piFileProfile.GetValue("WEBLINKS", webLinkDesc, (string)null);
                string webLinkValue = piFileProfile.GetValue("WEBLINKS", webLink, (string)null);

                if ((webLinkDescValue == null) || (webLinkValue == null))
                    break;

                // Name and value are added together, so LinkName and LinkValue stay index-aligned.
                mSetupData.LinkName.Add(webLinkDescValue);
                mSetupData.LinkValue.Add(webLinkValue);
            }
            mSetupData.MailAttachLink = piFileProfile.GetValue("WEBLINKS", "MAIL_ATTACH_LINK", (string)null);

            // Edition is later written both to the registry and to the INI file's VERSION section.
            mSetupData.Edition = piFileProfile.GetValue("VERSION", "EDITION", "YYMM");
            mSetupData.MDU_FTP = piFileProfile.GetValue("MDU", "FTP", "1");
            mSetupData.MDU_HOST = piFileProfile.GetValue("MDU", "HOST", "updates.example");
            mSetupData.MDU_USER = piFileProfile.GetValue("MDU", "USER", "anonymous");
            mSetupData.MDU_PWD = piFileProfile.GetValue("MDU", "PWD", "PASSWORD_PLACEHOLDER");
        }//ReadPermitFile

        /// <summary>
        /// Writes the collected settings back into MultiCd.ini; an empty path value there means the
        /// default subfolder next to the INI file.
        /// </summary>
        void EditInitFile()
        {
            Ini initFileProfile = new Ini(initFilePath);
            initFileProfile.SetValue("DB", "LANGUAGE", mSetupData.Language);

            // Only used as the base for the default LocalDb and SelectionList folders, and throws
            // when the INI file is missing.
            string iniFilePath = IniFileLocation();
            initFileProfile.SetValue("APPLICATION", "MAIL_ATTACH_LINK", mSetupData.MailAttachLink);
            // permitSetting for EDITION
            initFileProfile.SetValue("VERSION", "EDITION", mSetupData.Edition);

            // Stores an explicit directory only when it differs from the default, so a location
            // equal to the default is saved as empty.
            if (mSetupData.LocalDbLocation == string.Empty)
            { //puts config to default (inifile path + LocalDb)
                initFileProfile.SetValue("LOCALDB", "DIRECTORY", "");
            }
            else
            {
                DirectoryInfo localDbDirInfo = new DirectoryInfo(iniFilePath + "LocalDb" + Path.DirectorySeparatorChar);
                DirectoryInfo newLocalDirInfo = new DirectoryInfo(mSetupData.LocalDbLocation);
                if (newLocalDirInfo.FullName != localDbDirInfo.FullName)
                    initFileProfile.SetValue("LOCALDB", "DIRECTORY", mSetupData.LocalDbLocation);
                else
                    initFileProfile.SetValue("LOCALDB", "DIRECTORY", ""); //puts config to default (inifile path + LocalDb)
            }
            // A missing LOCAL_DB_IN_SQLSERVER key is written as 0, which keeps the local database
            // in Access.
            if (initFileProfile.GetValue("LOCALDB", "LOCAL_DB_IN_SQLSERVER") == null)
                initFileProfile.SetValue("LOCALDB", "LOCAL_DB_IN_SQLSERVER", 0);

			// The Access file name is written unless the SQL Server flag is exactly 1; for example
			// a fresh INI gets 0 and then FILE=MULTI6DB.MDB.
			if (initFileProfile.GetValue("LOCALDB", "LOCAL_DB_IN_SQLSERVER", 0) != 1)
				initFileProfile.SetValue("LOCALDB", "FILE", "MULTI6DB.MDB");

			// Same rule as LOCALDB: an empty or default selection-list location is saved as an
			// empty PATH.
			if (mSetupData.SelectionlistLocation == string.Empty)
            { //puts config to default (inifile path + SelectionList)
                initFileProfile.SetValue("SELECTIONLIST", "PATH", "");
            }
            else
            {
                DirectoryInfo selectionListDirInfo = new DirectoryInfo(iniFilePath + "SelectionList" + Path.DirectorySeparatorChar);
                DirectoryInfo newSelectionListDirInfo = new DirectoryInfo(mSetupData.SelectionlistLocation);
                    
                if (newSelectionListDirInfo.FullName != selectionListDirInfo.FullName)
                    initFileProfile.SetValue("SELECTIONLIST", "PATH", mSetupData.SelectionlistLocation);
                else
                    initFileProfile.SetValue("SELECTIONLIST", "PATH", ""); //puts config to default (inifile path + SelectionList)
            }
		}//EditInitFile

        /// <summary>
        /// Updates the server configuration and mirrors some paths into the registry; an existing
        /// configuration file is treated as an earlier installation.
        /// </summary>
        void EditConfigFile()
        {
            try
            {
                // When the file exists it is loaded first, so the settings not changed below keep
                // their saved values.
                bool multiIsInstalled = MultiBase.Configuration.AServerConfig.CheckConfigFileExists();
                if (multiIsInstalled)
                {
                    MultiBase.Configuration.AServerConfig.Load();
                }

                // Set report path
                string reportPath;
                // An empty ReportLocation becomes the Spool subfolder of appDataPath, which is
                // created if needed.
                if (mSetupData.ReportLocation == string.Empty)
                {
                    reportPath = appDataPath + "Spool" + Path.DirectorySeparatorChar;
                    if (!Directory.Exists(reportPath))
                    {
                        Directory.CreateDirectory(reportPath);
                        trace.write("Spool folder: " + reportPath + " created");
                    }
                    // Written back into mSetupData, so the registry value below and the state
                    // stored by Commit hold the real folder.
                    mSetupData.ReportLocation = reportPath; //Used when putting variable in registry.
                }


                // Always connect to Access if not installed before.
                if (!multiIsInstalled)
                    MultiBase.Configuration.AServerConfig.instance().ConnectTo_SqlServer = false;

                // The chassis path is always overwritten, while the catalog, service-info and
                // report paths are overwritten only on a fresh installation or when they differ
                // from the saved value.
                MultiBase.Configuration.AServerConfig.instance().ChassiDataSourcePath = mSetupData.ChassiDataPath;
                if (!multiIsInstalled) //Always change catalog path withh fresh installation
                {
                    MultiBase.Configuration.AServerConfig.instance().CatalogDataSourcePath = mSetupData.CatalogDataPath;
                    // Set pictures path
                    MultiBase.Configuration.AServerConfig.instance().PicturesLocalPath = mSetupData.CatalogDataPath + "Pictures" + Path.DirectorySeparatorChar;
                    MultiBase.Configuration.AServerConfig.instance().PicturesSourcePath = mSetupData.CatalogDataPath + "Pictures" + Path.DirectorySeparatorChar;
                }
                else
                {
                    if (MultiBase.Configuration.AServerConfig.instance().CatalogDataSourcePath != mSetupData.CatalogDataPath) //Change catalog path only when different (e.g. when reinstalling data)
                    {
                        MultiBase.Configuration.AServerConfig.instance().CatalogDataSourcePath = mSetupData.CatalogDataPath;
                        // Set pictures path
                        MultiBase.Configuration.AServerConfig.instance().PicturesLocalPath = mSetupData.CatalogDataPath + "Pictures" + Path.DirectorySeparatorChar;
                        MultiBase.Configuration.AServerConfig.instance().PicturesSourcePath = mSetupData.CatalogDataPath + "Pictures" + Path.DirectorySeparatorChar;
                    }
                }
                if (!multiIsInstalled) //Always change Servinfo path withh fresh installation
                {
                    MultiBase.Configuration.AServerConfig.instance().ServiceInfoLocalSourcePath = mSetupData.ServinfoDataPath;
                    MultiBase.Configuration.AServerConfig.instance().ServiceInfoSourcePath = mSetupData.ServinfoDataPath;
                    // Service-info pictures likewise follow ServinfoDataPath plus a Pictures
                    // subfolder.
                    MultiBase.Configuration.AServerConfig.instance().ServiceInfoPicturePath = mSetupData.ServinfoDataPath + "Pictures" + Path.DirectorySeparatorChar;
                }
                else
                {
                    if (MultiBase.Configuration.AServerConfig.instance().ServiceInfoLocalSourcePath != mSetupData.ServinfoDataPath) //Change Servinfo path only when different (e.g. when reinstalling data)
                    {
                        MultiBase.Configuration.AServerConfig.instance().ServiceInfoLocalSourcePath = mSetupData.ServinfoDataPath;
                        MultiBase.Configuration.AServerConfig.instance().ServiceInfoSourcePath = mSetupData.ServinfoDataPath;
                        MultiBase.Configuration.AServerConfig.instance().ServiceInfoPicturePath = mSetupData.ServinfoDataPath + "Pictures" + Path.DirectorySeparatorChar;
                    }
                }

                // Logo, help, release-notes and manual paths always follow the current TargetDir.
                MultiBase.Configuration.AServerConfig.instance().Logotype = mSetupData.TargetDir + "logo.bmp";
                if (!multiIsInstalled)
                {
                    MultiBase.Configuration.AServerConfig.instance().ReportLocalPath = mSetupData.ReportLocation;
                    MultiBase.Configuration.AServerConfig.instance().ReportPath = mSetupData.ReportLocation;
                }
                else
                {
                    if (MultiBase.Configuration.AServerConfig.instance().ReportLocalPath != mSetupData.ReportLocation)  //Overwrite only if changed (=reset by user)
                    {
                        MultiBase.Configuration.AServerConfig.instance().ReportLocalPath = mSetupData.ReportLocation;
                        MultiBase.Configuration.AServerConfig.instance().ReportPath = mSetupData.ReportLocation;
                    }
                }

                // An existing trace file name is kept unless it is empty.
                if (!multiIsInstalled || (MultiBase.Configuration.AServerConfig.instance().TraceFileName == ""))
                {
                    string fileName = appDataPath + "TraceFile.log";
                    MultiBase.Configuration.AServerConfig.instance().TraceFileName = fileName;
                }
                MultiBase.Configuration.AServerConfig.instance().HelpFilePath = mSetupData.TargetDir + "Help" + Path.DirectorySeparatorChar;
                MultiBase.Configuration.AServerConfig.instance().ReleaseNotesPath = mSetupData.TargetDir + "ReleaseNotes" + Path.DirectorySeparatorChar;
                MultiBase.Configuration.AServerConfig.instance().UserManualPath = mSetupData.TargetDir + "UserManuals" + Path.DirectorySeparatorChar;

                // Saved before the registry is written, so a failing save leaves the registry
                // values unchanged.
                MultiBase.Configuration.AServerConfig.Save();
  
                RegistryKey registry = Utility.GetMultiRegistryKey();
                registry.SetValue("reportLocalPath", mSetupData.ReportLocation);
                registry.SetValue("catalogDataSourcePath", mSetupData.CatalogDataPath);
                registry.SetValue("chassiDataSourcePath", mSetupData.ChassiDataPath);
                registry.SetValue("serviceInfoLocalSourcePath", mSetupData.ServinfoDataPath);
            }
            catch (Exception e)
            {
                // Wraps every failure in one message and keeps the cause as the inner exception;
                // Commit's handler logs both.
                throw new Exception("Configuration not updated", e);
            }
        }//EditConfigFile
        #endregion

        #region RegistrySupport
        /// <summary>
        /// Writes the integer as decimal text, so the registry always gets a string value.
        /// </summary>
        void SetRegistry(string key, int valueInt)
        {
            string valueStr = string.Format("{0}", valueInt);
            SetRegistry(key, valueStr);
        }

        void SetRegistry(string key, string valueStr)
        {
            RegistryKey registry = Utility.GetMultiRegistryKey();
            registry.SetValue(key, valueStr);
        }//SetRegistry

        string GetRegistry(string key)
        {
            RegistryKey registry = Utility.GetMultiRegistryKey();
            return registry.GetValue(key).ToString();
        }//GetRegistry

        /// <summary>
        /// Deletes one value from the main key; with silent set, a failure, such as a missing
        /// value, is ignored, and otherwise it is shown.
        /// </summary>
        void DeleteRegistry(string key, bool silent)
        {
            try
            {
                RegistryKey registry = Utility.GetMultiRegistryKey();
                registry.DeleteValue(key);
            }
            catch (Exception e)
            {
                if (!silent)
                    MessageBox.Show(TraceToFile.GetMessageText(e),
                    "Not deleted registry key: " + key, MessageBoxButtons.OK);
            }
        }
        #endregion

        #region Utility
        /// <summary>
        /// Standard dispose pattern: managed components are released only when disposing is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Null gives an empty string, and a trailing separator is added when missing.
        /// </summary>
        string fixPath(string path)
        {
            String s = path;
            if (path == null)
                return string.Empty;
            if (!path.EndsWith(Path.DirectorySeparatorChar.ToString()))
                s += Path.DirectorySeparatorChar;
            // A path with a single leading backslash gets a second one, so \server\share becomes
            // \\server\share\, while a path already starting with \\ keeps its form.
            if (path.StartsWith(@"\") && !path.StartsWith(@"\\"))
                s = @"\" + s;
            return s;
        }//fixPath

        /// <summary>
        /// Frames the exception dump with separator lines and the name of the failed phase.
        /// </summary>
        void dump(Exception e, String pos)
        {
            trace.write("----");
            trace.write("Installer failure: " + pos);
            dump(e);
            trace.write("----");
            trace.write("");
        }//dump
        /// <summary>
        /// Writes message, stack trace and source, then repeats for each inner exception between
        /// &gt;&gt;&gt; and &lt;&lt;&lt; markers.
        /// </summary>
        void dump(Exception e)
        {
            if (e == null)
            {
                trace.write("Dump: NULL exception?");
            }
            trace.write("Message: " + e.Message);
            trace.write("Stack trace: " + e.StackTrace);
            trace.write("Source: " + e.Source);
            
            if (e.InnerException != null)
            {
                trace.write(">>> Inner exception:");
                dump(e.InnerException);
                trace.write("<<<");
            }
        }//dump

        /// <summary>
        /// Creates the container that Dispose releases.
        /// </summary>
        void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion

    }//Installer

}//MultiCdInstaller
