/*
 * Holds the installer's settings in one mutable object: the install path, the data source and
 * report folders, the region selection, the database connection, and the dealer and mail options.
 * initData fills it from built-in defaults, the Multi registry key and permit.cfg in the source
 * directory. The LoadFrom overloads copy values in from an AServerConfig or a SetupData, and
 * writeCfgFile copies the installation subset back out to a SetupData and saves it. Most property
 * setters OR a change test into isDirty, so the flag stays true after the first real change.
 * Folder-path setters pass values through fixPath, so stored paths end in a separator.
 */
using System;
using System.Collections;
using System.IO;
using Microsoft.Win32;
using MultiBase.Common;
using MultiBase.Resources;
using MultiBase.Installation;

namespace MultiBase.Configuration
{
    public class ConfigData
    {
        /// <summary>
        /// Static, so every ConfigData instance shares this one trace; each constructor call
        /// reassigns its folder and file name to the same values.
        /// </summary>
        private static TraceToFile trace = new TraceToFile();

        /// <summary>
        /// Pairs a language id with a display name so a dropdown can hold the object itself and
        /// still show readable text.
        /// </summary>
        public class Language
        {
            // Object properties
            private string mLangId;
            private string mLangName;

            public String langId
            {
                get { return mLangId; }
                set { mLangId = value; }
            }

            public String langName
            {
                get { return mLangName; }
                set { mLangName = value; }
            }

            // Object constructor
            public Language(string id, string name)
            {
                mLangId = id;
                mLangName = name;
            }

            // toString to get correct display text in dropdown (overrides object base class toString method)
            public override string ToString()
            {
                // For example, id "en-gb" and name "English" display as "en-gb - English".
                return this.langId + " - " + this.langName;
            }
        }

        /// <summary>
        /// The values are numbered explicitly, and a new instance starts at None.
        /// </summary>
        public enum DealerConnect
        {
            None = 0,
            JavaDemon = 1,
            DealerService = 2
        }
        // Public properties
        public bool isInstalled;
        public Utility.InstallationMode installationMode;
        /// <summary>
        /// Set by the property setters and cleared nowhere in this class, so it means "changed at
        /// least once since construction", not "differs from what was loaded".
        /// </summary>
        public bool isDirty;
        /// <summary>
        /// Only LocateIniFile assigns this, and only to false when it finds the shared ini file.
        /// </summary>
        public bool userIniFile;

        // Language dependen
        private string mLanguage = "";
        /// <summary>
        /// Stays null until a caller assigns it; nothing in this class fills it.
        /// </summary>
        public ArrayList languageList = null;

        private string mServiceInfoLocalSourcePath = "";
        private bool mInstallServiceInfo = false;

        private string mCatalogDataSourcePath = "";
        private bool mInstallCatalog = false;
        private string mChassiDataSourcePath = "";
        private bool mInstallChassi = false;

        /// <summary>
        /// Plain field with no dirty tracking; initData sets it before ReadPermitFile, which looks
        /// for permit.cfg inside it.
        /// </summary>
        public string sourceDir = "";

        /// <summary>
        /// Region code to bool flag, sorted by key, which fixes the order in which writeCfgFile
        /// joins the enabled codes.
        /// </summary>
        private SortedList mRegions;

        private string mReportLocalPath = "";
        private string mInstallPath = "";
        private bool mDesktopIcon = false;

        private string mLocalDbLocation = "";
        private string mSelectionListLocation = "";

        private DealerConnect mDealerConnect = DealerConnect.None;
        private string mDealerIP = "";
        private string mDealerPort = "";
        private bool mEnableSTCheckDigit = true;
        private bool mEnableListSorting = false;
        private bool mEnableLogin = false;

        private string mDealerServer = "";
        private string mDealerSite = "";

        // Database variables
        private bool mSqlServerDb = false;
        private string mServerName = string.Empty;
        private string mDbName = string.Empty;
        private bool mNtSec = false;
        private string mDbUserName = string.Empty;
        private string mSqlServer_MinPool = string.Empty;
        private string mSqlServer_MaxPool = string.Empty;
        private string mDbPassword = string.Empty;

        // Localdb database variables
        private bool mLocalDB_SqlServerDb = false;
        private string mLocalDB_ServerName = string.Empty;
        private string mLocalDB_DbName = string.Empty;
        private bool mLocalDB_NtSec = false;
        private string mLocalDB_DbUserName = string.Empty;
        private string mLocalDB_DbPassword = string.Empty;

        // String to db time setting
        private bool mStTimeSetting = false;

        // Trace
        public bool xmlLog = false;
        // package
        Utility.InstalledMultiVersion mMultiVersion = Utility.InstalledMultiVersion.MultiParts;
        Utility.MultiInstallType mMultiInstallType = Utility.MultiInstallType.DVD1;


        // ver 6.6.0.0 2010-07-07: Nya properties för inmatning av kunduppgifter
        private string mCompanyName = "";
        private string mMarket = "";
        private string mEmailAdress = "";
        // ver 6.7.0.0 Post Mail
        private bool mMAPIEnabled = false;
        private SmtpClientSettings mSmtpClientSettings = new SmtpClientSettings();
        /// <summary>
        /// initData uses the parent folder of this file, when it is non-empty, as the base for the
        /// LocalDb, SelectionList and Spool folders.
        /// </summary>
        public string initFileLocation = "";
        public String webConfigLocation = "";

        public String language
        {
            get { return mLanguage; }

            set
            {
                // The OR keeps isDirty true once set, even if a later assignment restores the
                // original value.
                isDirty = isDirty || mLanguage != value;
                mLanguage = value;
            }
        }

        public String serviceInfoLocalSourcePath
        {
            get { return mServiceInfoLocalSourcePath; }

            set
            {
                // The test compares the raw incoming value with the stored, normalised one. So
                // "C:\Data" counts as a change against a stored "C:\Data\", even though fixPath
                // makes them equal.
                isDirty = isDirty || mServiceInfoLocalSourcePath != value;
                mServiceInfoLocalSourcePath = fixPath(value);
            }
        }

        public Boolean installServiceInfo
        {
            get { return mInstallServiceInfo; }

            set
            {
                // For bool, !Equals(value) gives the same result as !=; either way, only an actual
                // change raises the flag.
                isDirty = isDirty || !mInstallServiceInfo.Equals(value);
                mInstallServiceInfo = value;
            }
        }

        public String catalogDataSourcePath
        {
            get { return mCatalogDataSourcePath; }

            set
            {
                isDirty = isDirty || mCatalogDataSourcePath != value;
                mCatalogDataSourcePath = fixPath(value);
            }
        }

        public Boolean installCatalog
        {
            get { return mInstallCatalog; }

            set
            {
                isDirty = isDirty || !mInstallCatalog.Equals(value);
                mInstallCatalog = value;
            }
        }

        public String chassiDataSourcePath
        {
            get { return mChassiDataSourcePath; }

            set
            {
                isDirty = isDirty || mChassiDataSourcePath != value;
                mChassiDataSourcePath = fixPath(value);
            }
        }

        public bool installChassi
        {
            get { return mInstallChassi; }

            set
            {
                isDirty = isDirty || !mInstallChassi.Equals(value);
                mInstallChassi = value;
            }
        }

        /// <summary>
        /// Unboxes the stored flag. A code that is not a key returns null from the SortedList, and
        /// the cast then throws instead of returning false.
        /// </summary>
        public bool region(string r)
        {
            return (bool)mRegions[r];
        }

        public void region(string r, bool val)
        {
            // The old value is read and unboxed before the assignment, so an unknown code throws
            // here and is never added by this method.
            isDirty = isDirty || (bool)mRegions[r] != val;
            mRegions[r] = val;
        }

        public string reportLocalPath
        {
            get { return mReportLocalPath; }

            set
            {
                isDirty = isDirty || mReportLocalPath != value;
                mReportLocalPath = fixPath(value);
            }
        }

        public string installPath
        {
            get { return mInstallPath; }

            set
            {
                isDirty = isDirty || mInstallPath != value;
                mInstallPath = fixPath(value);
            }
        }

        public bool desktopIcon
        {
            get { return mDesktopIcon; }

            set
            {
                isDirty = isDirty || mDesktopIcon != value;
                mDesktopIcon = value;
            }
        }

        // Local db
        public string localDbLocation
        {
            get { return mLocalDbLocation; }

            set
            {
                isDirty = isDirty || mLocalDbLocation != value;
                mLocalDbLocation = value;
            }
        }

        public string selectionListLocation
        {
            get { return mSelectionListLocation; }

            set
            {
                isDirty = isDirty || mSelectionListLocation != value;
                mSelectionListLocation = value;
            }
        }

        public DealerConnect dealerConnect
        {
            get { return mDealerConnect; }

            set
            {
                isDirty = isDirty || mDealerConnect != value;
                mDealerConnect = value;
            }
        }

        public string dealerIP
        {
            get { return mDealerIP; }

            set
            {
                isDirty = isDirty || mDealerIP != value;
                mDealerIP = value;
            }
        }

        public string dealerPort
        {
            get { return mDealerPort; }

            set
            {
                isDirty = isDirty || mDealerPort != value;
                mDealerPort = value;
            }
        }

        public bool enableSTCheckDigit
        {
            get { return mEnableSTCheckDigit; }

            set
            {
                isDirty = isDirty || !mEnableSTCheckDigit.Equals(value);
                mEnableSTCheckDigit = value;
            }
        }

        public bool enableListSorting
        {
            get { return mEnableListSorting; }

            set
            {
                isDirty = isDirty || !mEnableListSorting.Equals(value);
                mEnableListSorting = value;
            }
        }

        public bool enableLogin
        {
            get { return mEnableLogin; }

            set
            {
                isDirty = isDirty || !mEnableLogin.Equals(value);
                mEnableLogin = value;
            }
        }

        public string dealerServer
        {
            get { return mDealerServer; }

            set
            {
                isDirty = isDirty || mDealerServer != value;
                mDealerServer = value;
            }
        }

        public string dealerSite
        {
            get { return mDealerSite; }

            set
            {
                isDirty = isDirty || mDealerSite != value;
                mDealerSite = value;
            }
        }

        public bool sqlServerDb
        {
            get { return mSqlServerDb; }

            set
            {
                isDirty = isDirty || !mSqlServerDb.Equals(value);
                mSqlServerDb = value;
            }
        }

        public string serverName
        {
            get { return mServerName; }

            set
            {
                isDirty = isDirty || mServerName != value;
                mServerName = value;
            }
        }


        public string dbName
        {
            get { return mDbName; }

            set
            {
                isDirty = isDirty || mDbName != value;
                mDbName = value;
            }
        }

        public bool ntSec
        {
            get { return mNtSec; }

            set
            {
                isDirty = isDirty || !mNtSec.Equals(value);
                mNtSec = value;
            }
        }

        public string dbUserName
        {
            get { return mDbUserName; }

            set
            {
                isDirty = isDirty || mDbUserName != value;
                mDbUserName = value;
            }
        }

        /// <summary>
        /// Unlike the other database properties, assigning this or SqlServer_MaxPool does not touch
        /// isDirty, and nothing in this class reads or writes them besides these accessors.
        /// </summary>
        public string SqlServer_MinPool
        {
            get { return mSqlServer_MinPool; }

            set
            {
                mSqlServer_MinPool = value;
            }
        }

        public string SqlServer_MaxPool
        {
            get { return mSqlServer_MaxPool; }

            set
            {
                mSqlServer_MaxPool = value;
            }
        }

        public string dbPassword
        {
            get { return mDbPassword; }

            set
            {
                isDirty = isDirty || mDbPassword != value;
                mDbPassword = value;
            }
        }



        // Localdb database properties
        public bool LocalDB_sqlServerDb
        {
            get { return mLocalDB_SqlServerDb; }

            set
            {
                isDirty = isDirty || !mLocalDB_SqlServerDb.Equals(value);
                mLocalDB_SqlServerDb = value;
            }
        }

        public string LocalDB_serverName
        {
            get { return mLocalDB_ServerName; }

            set
            {
                isDirty = isDirty || mLocalDB_ServerName != value;
                mLocalDB_ServerName = value;
            }
        }


        public string LocalDB_dbName
        {
            get { return mLocalDB_DbName; }

            set
            {
                isDirty = isDirty || mLocalDB_DbName != value;
                mLocalDB_DbName = value;
            }
        }

        public bool LocalDB_ntSec
        {
            get { return mLocalDB_NtSec; }

            set
            {
                isDirty = isDirty || !mLocalDB_NtSec.Equals(value);
                mLocalDB_NtSec = value;
            }
        }

        public string LocalDB_dbUserName
        {
            get { return mLocalDB_DbUserName; }

            set
            {
                isDirty = isDirty || mLocalDB_DbUserName != value;
                mLocalDB_DbUserName = value;
            }
        }

        public string LocalDB_dbPassword
        {
            get { return mLocalDB_DbPassword; }

            set
            {
                isDirty = isDirty || mLocalDB_DbPassword != value;
                mLocalDB_DbPassword = value;
            }
        }

        public bool stTimeSetting
        {
            get { return mStTimeSetting; }

            set
            {
                isDirty = isDirty || !mStTimeSetting.Equals(value);
                mStTimeSetting = value;
            }
        }

        // package
        public Utility.InstalledMultiVersion multiVersion
        {
            get { return mMultiVersion; }

            set
            {
                isDirty = isDirty || !mMultiVersion.Equals(value);
                mMultiVersion = value;
            }
        }    // package
        public Utility.MultiInstallType multiInstallType
        {
            get { return mMultiInstallType; }

            set
            {
                isDirty = isDirty || !mMultiInstallType.Equals(value);
                mMultiInstallType = value;
            }
        }

        // ver 6.6.0.0 2010-07-07
        public String companyName
        {
            get { return mCompanyName; }

            set
            {
                isDirty = isDirty || mCompanyName != value;
                mCompanyName = value;
            }
        }

        public String market
        {
            get { return mMarket; }

            set
            {
                isDirty = isDirty || mMarket != value;
                mMarket = value;
            }
        }
        public String emailAdress
        {
            get { return mEmailAdress; }

            set
            {
                isDirty = isDirty || mEmailAdress != value;
                mEmailAdress = value;
            }
        }

        // ver 6.7.0.0 Post Mail
        public SmtpClientSettings smtpClientSettings
        {
            // Getter only: the settings object created with the field is never replaced here, and
            // nothing in this class marks the object dirty on its account.
            get { return mSmtpClientSettings; }
        }
        public bool MAPIEnabled
        {
            get { return mMAPIEnabled; }

            set
            {
                isDirty = isDirty || !mMAPIEnabled.Equals(value);
                mMAPIEnabled = value;
            }
        }


        // Object constructor
        public ConfigData()
        {
            // The initial capacity of six matches the six region codes added next, so all regions
            // start enabled.
            mRegions = new SortedList(6);
            // The chained assignment stores true under each code; the list then sorts them as AF,
            // AM, AP, AS, EU, IM.
            mRegions["AF"] = mRegions["AP"] = mRegions["AM"] = mRegions["AS"] = mRegions["EU"] = mRegions["IM"] = true;

            // Sends trace output to MultiInstall.log under the common application data folder,
            // shared by all users of the machine.
            trace.mCatalog = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
            trace.mFileName = "MultiInstall.log";
        }

        /// <summary>
        /// Locate the MultiCd.ini file in the common application data folder
        /// </summary>
        void LocateIniFile()
        {
            // Looks only in MultiCdView under the common application data folder; no per-user
            // location is checked here.
            string commonInstallPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\MultiCdView\\";

            string commonInit = commonInstallPath + "MultiCd.ini";

            // On success, initFileLocation is set. initData reads it, so finding the file changes
            // initData's folder defaults only if this runs first.
            if (File.Exists(commonInit))
            {
                userIniFile = false;
                initFileLocation = commonInit;
                return;
            }

            // The localized IDS_NO_FILE text is used as a format string with the missing path as
            // its single argument, and the failure reaches the caller as a plain Exception.
            string s = String.Format(AResources.GetString("IDS_NO_FILE"), commonInit);
            throw new Exception(s);
        }

        /// <summary>
        /// Fetching the first values from the registry and the permit file
        /// </summary>
        public void initData()
        {
            // Default install folder under Program Files. Going through the installPath setter
            // runs fixPath and sets isDirty, because the stored value starts empty.
            installPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles) + "\\Multi\\";

            RegistryKey regkey = Utility.GetMultiRegistryKey();

            // A missing InstallPath value yields the empty default, so isInstalled stays false and
            // the Program Files default is kept.
            string s = (string)regkey.GetValue("InstallPath", "");
            if (s != null && s != string.Empty)
            {
                isInstalled = true;
                installPath = s;
            }

            // Fallback root for the three data source folders when the registry has no stored
            // value.
            string defaultSrc = "C:\\MultiDat\\";
            sourceDir = Utility.GetMultiSourceDir();
            trace.write("Loaded source directory is: " + sourceDir);
            // Always reset to en-gb here, whatever was set before; a stored language would have to
            // be applied after this call.
            language = "en-gb";

            String commonInstallPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\MultiCdView\\";
            // When an ini file location is known, its parent folder replaces MultiCdView as the
            // base. GetParent returns it without a trailing separator, which Path.Combine and
            // fixPath both handle.
            if (initFileLocation.Length != 0)
            {
                commonInstallPath = Directory.GetParent(initFileLocation).FullName;
            }
            // Both locations get an explicit trailing backslash because these setters, unlike the
            // path setters, do not call fixPath.
            localDbLocation = Path.Combine(commonInstallPath, "LocalDb") + "\\";
            selectionListLocation = Path.Combine(commonInstallPath, "SelectionList") + "\\";
            // The Spool default is built with fixPath, because commonInstallPath may lack a
            // trailing separator when it came from GetParent.
            reportLocalPath = (string)regkey.GetValue("reportLocalPath", fixPath(commonInstallPath) + "Spool\\");
            catalogDataSourcePath = (string)regkey.GetValue("catalogDataSourcePath", defaultSrc + "Catalog\\");
            chassiDataSourcePath = (string)regkey.GetValue("chassiDataSourcePath", defaultSrc + "Chassi\\");
            serviceInfoLocalSourcePath = (string)regkey.GetValue("serviceInfoLocalSourcePath", defaultSrc + "Servinfo\\");

            // Only the exact string "SqlServer" selects SQL Server. A missing value defaults to
            // "JetEngine", and any other text also leaves sqlServerDb false.
            sqlServerDb = (string)regkey.GetValue("ConnectTo", "JetEngine") == "SqlServer";
            if (sqlServerDb)
            {
                // This fetching used if database set in servio
                serverName = (string)regkey.GetValue("SqlServer_Server", "");
                dbName = (string)regkey.GetValue("SqlServer_Database", "");
                // Integrated security is on only when the value is exactly "SSPI". A user name and
                // password are read only when it is off; otherwise the current ones stay in place.
                ntSec = (string)regkey.GetValue("SqlServer_Security", "") == "SSPI";
                if (!ntSec)
                {
                    dbUserName = (string)regkey.GetValue("SqlServer_Uid", "");
                    dbPassword = (string)regkey.GetValue("SqlServer_Pwd", "");
                }
            }
            // Runs last because it needs sourceDir, which is set earlier in this method.
            ReadPermitFile();
            trace.write("From the Permit.cfg file: MultiVersion=" + this.multiVersion.ToString());
        }

        public void ReadPermitFile()
        {

            // Reset first, so a missing or unreadable permit file leaves MultiParts as the
            // version.
            multiVersion = Utility.InstalledMultiVersion.MultiParts;

            try
            {
                string permitFile = Path.Combine(sourceDir, "permit.cfg");

                Ini permitRegfile = new Ini(permitFile);

                // The LEVEL entry defaults to "3" when it is not there. Int16.Parse throws on
                // non-numeric text, and the catch below then keeps the MultiParts reset.
                string ml = permitRegfile.GetValue("PERMISSION", "LEVEL", "3");

                int vl = Int16.Parse(ml);
                // The number is cast straight to the enum without a range check, so a level with
                // no named member is stored as that raw value.
                multiVersion = (Utility.InstalledMultiVersion)vl;

                string installType = permitRegfile.GetValue("INSTALL", "INSTALLTYPE", "1");
                int it = Int16.Parse(installType);
                // Assigned to the field rather than the property, so the install type from the
                // permit file does not set isDirty. If LEVEL parsed but this entry fails, the new
                // version is kept and the install type is left as it was.
                mMultiInstallType = (Utility.MultiInstallType)it;
            }
            catch (Exception)
            {
            }
        }

        // Write to file, return values of call

        public string writeCfgFile()
        {
            // Copies only the installation settings into a new SetupData. Database, dealer,
            // company and mail settings are not passed on. This is the reverse of
            // LoadFrom(ConfigData, SetupData).
            SetupData setup = new SetupData();

            setup.SourceDir = sourceDir;
            setup.TargetDir = installPath;

            setup.InstallMode = installationMode;
            setup.Language = language;
            setup.InstallCatalog = installCatalog;
            setup.CatalogDataPath = catalogDataSourcePath;
            setup.InstallChassi = installChassi;
            setup.ChassiDataPath = chassiDataSourcePath;
            setup.InstallServiceinfo = installServiceInfo;
            setup.ServinfoDataPath = serviceInfoLocalSourcePath;
            setup.LocalDbLocation = localDbLocation;
            setup.SelectionlistLocation = selectionListLocation;
            setup.ReportLocation = reportLocalPath;

            string st = "";
            bool first = true;
            // Joins the enabled codes with colons in sorted key order. With every region on, the
            // result is "AF:AM:AP:AS:EU:IM"; with only EU and AF on, it is "AF:EU"; with none on,
            // it is an empty string.
            foreach (string s in this.mRegions.Keys)
            {
                if ((bool)this.mRegions[s])
                {
                    if (first)
                    {
                        first = false;
                        st += s;
                    }
                    else
                    {
                        st += ":" + s;
                    }
                }
            }
            setup.Region = st;

            setup.DtIcon = desktopIcon;

            // Returns whatever string SetupData.Save produces, unchanged.
            return setup.Save();
        }

        // Specific methods to go between setupData and other variable storages

        public static ConfigData LoadFrom(ConfigData data, AServerConfig serverConfig)
        {
            // languageList //Gets fetched separately, as is added to the data case
            data.catalogDataSourcePath = serverConfig.CatalogDataSourcePath; // Text
            // Each assignment goes through a property setter, so the three paths are normalised by
            // fixPath and any change sets isDirty on the passed-in instance. That same instance is
            // returned, so calls can be chained. Unlike initData, the user name and password are
            // copied whether or not SSPI is on.
            data.chassiDataSourcePath = serverConfig.ChassiDataSourcePath; // Text
            data.serviceInfoLocalSourcePath = serverConfig.ServiceInfoLocalSourcePath; // Text
            data.sqlServerDb = serverConfig.ConnectTo_SqlServer; // bool from Text
            data.serverName = serverConfig.SqlServer_Server; // Text
            data.dbName = serverConfig.SqlServer_Database; // Text
            data.dbUserName = serverConfig.SqlServer_Uid; // Text
            data.dbPassword = serverConfig.SqlServer_Pwd; // Text
            data.ntSec = serverConfig.SqlServer_Security_SSPI; // bool from Text
            return data;
        }

        /// <summary>
        /// Overwrites the installation fields of the given instance from a SetupData and returns
        /// that same instance. The path setters apply fixPath, and every differing value sets
        /// isDirty.
        /// </summary>
        public static ConfigData LoadFrom(ConfigData data, SetupData setup)
        {

            data.sourceDir = setup.SourceDir;
            data.installPath = setup.TargetDir;

            data.installationMode = setup.InstallMode;
            data.language = setup.Language;
            data.installCatalog = setup.InstallCatalog;
            data.catalogDataSourcePath = setup.CatalogDataPath;
            data.installChassi = setup.InstallChassi;
            data.chassiDataSourcePath = setup.ChassiDataPath;
            data.installServiceInfo = setup.InstallServiceinfo;
            data.serviceInfoLocalSourcePath = setup.ServinfoDataPath;
            data.localDbLocation = setup.LocalDbLocation;
            data.selectionListLocation = setup.SelectionlistLocation;
            data.reportLocalPath = setup.ReportLocation;



            // A colon-separated list such as "AF:EU" becomes the array {"AF", "EU"}.
            string[] regions = setup.Region.Split(':');
            // Every existing flag is cleared first, so a region missing from the saved list ends
            // up disabled instead of keeping its earlier value. These writes go straight to
            // mRegions and do not set isDirty.
            for (int i = 0; i < data.mRegions.Count; i++)
            {
                data.mRegions.SetByIndex(i, false);
            }
            foreach (string s in regions)
            {
                // Indexer assignment adds codes that are not already keys rather than rejecting
                // them, so any code found in the saved string becomes a region entry.
                data.mRegions[s] = true;
            }
            // desktopIcon is set through its property, so a difference from the current value
            // still marks the object dirty.
            data.desktopIcon = setup.DtIcon;

            return data;
        }

        // Ensures a trailing backslash and turns a single leading backslash into a UNC prefix
        public static string fixPath(string path)
        {
            string result = path;
            if (path == null || path == string.Empty)
            {
                return string.Empty;
            }
            // "C:\Multi" becomes "C:\Multi\", while a path that already ends in the separator is
            // left as it is.
            if (!path.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                result += Path.DirectorySeparatorChar;
            }
            // The test looks at the original path, so "\share\dir" first gains its trailing
            // separator and then another leading backslash, giving "\\share\dir\". Paths that
            // already start with two backslashes, and drive paths, keep their start.
            if (path.StartsWith("\\") && !path.StartsWith("\\\\"))
            {
                result = "\\" + result;
            }
            return result;
        }

    } // class
}
