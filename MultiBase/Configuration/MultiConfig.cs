/*
 * Loads and saves the application's settings, all held in one shared ConfigData object, across
 * several stores: an ini file, an XML appSettings file, the AServerConfig singleton, the registry
 * and a catalog database. The Locate methods fill in file locations that the read methods then
 * use. readIniFile and ReadConfigurationFiles fill ConfigData fields from those stores, and
 * EditInitFile and EditConfigFile write the same fields back. The language list depends on the
 * catalog path and the SQL Server settings that readServerConfig copies in, so those must be
 * loaded before readLanguages is called. Helper methods check or create directories after asking
 * the user, and test a database's version number.
 */
using System;
using System.IO;
using System.Collections;
using System.Threading;
using System.Data;
using System.Xml;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Data.OleDb;
using System.Security.Permissions;
using System.Text;
using System.Text.RegularExpressions;

using MultiBase.Common;
using System.Management;
using MultiBase.Resources;

namespace MultiBase.Configuration
{
	public class MultiConfig
	{
		/// <summary>
		/// Every read and edit method works on this one instance, so whatever the caller passes to
		/// the constructor is changed in place. The configData property hands out the same object.
		/// </summary>
		private ConfigData mConfigData;
		
		public ConfigData configData
		{
			get
			{
				return mConfigData;
			}
		}
		
		public MultiConfig(ConfigData configData)
		{
			mConfigData = configData;
		}

		// Locate the MultiCd.ini file.
		public void LocateIniFile()
		{
			// Only a fixed subfolder of the shared application-data folder is checked. If the file
			// is found, its location is stored; if not, a localized message naming the full path
			// is thrown and ConfigData is left unchanged.
			string commonDir =
				Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) 
				+ @"\MultiCdView\";

			if (File.Exists(commonDir + "MultiCd.ini"))
			{
				mConfigData.userIniFile = false;
				mConfigData.initFileLocation = commonDir + "MultiCd.ini";
			}
			else
			{
				throw new Exception(String.Format(
					AResources.GetString("IDS_NO_FILE"), commonDir + "MultiCd.ini"));
			}
		}

		public void LocateWebIniFile()
		{
			// File.Exists returns false for a null path, so a missing registry value also throws
			// here rather than storing null.
			RegistryKey regKey = Utility.GetMultiRegistryKey();
			string webIni = (string)regKey.GetValue("web.config");
			if (!File.Exists(webIni))
			{
				throw new Exception("web.config file does not exits: " + webIni + ". Repair Multi installation.");
			}
			mConfigData.webConfigLocation = webIni;
		}

		// Method to read the configuration file.
		public void readIniFile(string iniFile)
		{
			// Fills the general, local-database, selection-list, dealer and time settings from the
			// ini file at iniFile. The location is stored first because later steps derive default
			// folders from it.
			mConfigData.initFileLocation = iniFile;
			Ini ini = new Ini(mConfigData.initFileLocation);

			// General Section
			mConfigData.language = ini.GetValue("DB", "LANGUAGE", "");
			mConfigData.emailAdress = ini.GetValue("APPLICATION", "MAILTO", "");
			mConfigData.MAPIEnabled = ini.GetValue("APPLICATION", "MAPIEnabled", "1") ==  "1";
			mConfigData.market = ini.GetValue("MULTI", "USER_MARKET", "SEU");

			string defaultPath = System.IO.Path.GetDirectoryName(
				mConfigData.initFileLocation);

			// An empty DIRECTORY value maps to the LocalDb subfolder beside the ini file. Any
			// other returned value is stored unchanged. EditInitFile writes an empty value when
			// the folder is that default one.
			string path = ini.GetValue("LOCALDB", "DIRECTORY", defaultPath);
			if(path == string.Empty)
			{
				mConfigData.localDbLocation =
					System.IO.Path.Combine(defaultPath, "LocalDb\\");
			}
			else
			{
				mConfigData.localDbLocation = path;
			}
			mConfigData.LocalDB_sqlServerDb =
				ini.GetValue("LOCALDB", "LOCAL_DB_IN_SQLSERVER", "0") == "1";
			mConfigData.LocalDB_serverName = ini.GetValue("LOCALDB", "LOCALDB_SERVER", "");
			mConfigData.LocalDB_dbName = ini.GetValue("LOCALDB", "FILE", "");
			mConfigData.LocalDB_ntSec = ini.GetValue("LOCALDB", "USE_SSPI", "") == "1";
			mConfigData.LocalDB_dbUserName = ini.GetValue("LOCALDB", "LOCALDB_UID", "");
			mConfigData.LocalDB_dbPassword = ini.GetValue("LOCALDB", "LOCALDB_PWD", "");

			// This works the same way as the local-database directory. For example, an ini in
			// C:\Cfg with an empty PATH gives C:\Cfg\SelectionList\.
			path = ini.GetValue("SELECTIONLIST", "PATH", defaultPath);
			if(path == string.Empty)
			{
				mConfigData.selectionListLocation = defaultPath + "\\SelectionList\\";
			}
			else
			{
				mConfigData.selectionListLocation = path;
			}
			
			// One integer holds two settings. 4 means JavaDemon without sorting, 5 means JavaDemon
			// with sorting, 6 means DealerService without sorting, and anything else means None.
			// EditInitFile writes the inverse of this mapping.
			int iDealerConnect = ini.GetValue("LSCC", "USE_LSCC", 0);
			switch (iDealerConnect)
			{
				case 4:
					mConfigData.dealerConnect = ConfigData.DealerConnect.JavaDemon;
					mConfigData.enableListSorting = false;
					break;
				case 5:
					mConfigData.dealerConnect = ConfigData.DealerConnect.JavaDemon;
					mConfigData.enableListSorting = true;
					break;
				case 6:
					mConfigData.dealerConnect = ConfigData.DealerConnect.DealerService;
					mConfigData.enableListSorting = false;
					break;
				default:
					mConfigData.dealerConnect = ConfigData.DealerConnect.None;
					mConfigData.enableListSorting = false;
					break;
			}
			
			mConfigData.dealerIP = ini.GetValue("LSCC", "SERVERIP", "1.2.3.4");
			mConfigData.dealerPort = ini.GetValue("LSCC", "SERVERPORT", "");
			mConfigData.enableSTCheckDigit = ini.GetValue("LSCC", "ST_CHECKDIGIT", 0) == 1;
			mConfigData.enableLogin = ini.GetValue("LSCC", "USE_LOGIN", 0) == 1;
			mConfigData.dealerServer = ini.GetValue("LSCC", "RETAILERSERVER", "");
			mConfigData.dealerSite = ini.GetValue("LSCC", "RETAILERSTORE", "");
			// The stored value is inverted: "0" in the ini reads as true, and EditInitFile writes
			// true back as "0".
			configData.stTimeSetting = ini.GetValue("STANDARD_TIMES", "TIMEUNITMODE", "0") == "0";

			// The variable in config "emailAdress" equals the "FromMail" in smtps settings.
			configData.smtpClientSettings.FromMail = ini.GetValue("APPLICATION", "MAILTO", "");
		}

		public void ReadConfigurationFiles()
		{
			// The web file is read first, then the server configuration. Values from
			// readServerConfig, such as MAPIEnabled, replace those read earlier from the ini file.
			readWebConfig();
			readServerConfig();
		}

		private void readWebConfig()
		{
			if (string.IsNullOrEmpty(mConfigData.webConfigLocation)) return;
			if (!File.Exists(mConfigData.webConfigLocation)) return;

			// Returns without doing anything when no location is set or the file is missing.
			// XmlResolver is set to null so that external resources named in the document are not
			// fetched while it loads.
			XmlTextReader reader = new XmlTextReader(mConfigData.webConfigLocation);
			reader.XmlResolver = null;
			Hashtable appSettings = new Hashtable();
			XmlDocument doc = new XmlDocument();
			try
			{
				doc.Load(reader);
			}
			catch
			{
				// The reader is closed before the load error is rethrown; on success it is closed
				// after the nodes are walked.
				reader.Close();
				throw;
			}
			XmlNodeList nodeList = doc.SelectNodes("//appSettings/add");
			foreach (XmlNode node in nodeList)
			{
				XmlAttributeCollection atts = node.Attributes;
				XmlNode k = atts.GetNamedItem("key");
				string key = k.Value;
				XmlNode v = atts.GetNamedItem("value");
				string value = v.Value;
				// With duplicate keys the later add element replaces the earlier one, so the last
				// value in document order wins.
				if (appSettings.ContainsKey(key))
					appSettings.Remove(key);
				appSettings.Add(key, value);
			}
			reader.Close();
		}

		private void readServerConfig()
		{
			// Load must run before the instance() reads below. Each property is then copied across
			// one by one.
			AServerConfig.Load();
			mConfigData.catalogDataSourcePath = AServerConfig.instance().CatalogDataSourcePath;
			mConfigData.chassiDataSourcePath = AServerConfig.instance().ChassiDataSourcePath;
			mConfigData.serviceInfoLocalSourcePath = AServerConfig.instance().ServiceInfoLocalSourcePath;
			mConfigData.reportLocalPath = AServerConfig.instance().ReportLocalPath;
			mConfigData.sqlServerDb = AServerConfig.instance().ConnectTo_SqlServer;
			mConfigData.serverName = AServerConfig.instance().SqlServer_Server;
			mConfigData.dbName = AServerConfig.instance().SqlServer_Database;
			mConfigData.ntSec = AServerConfig.instance().SqlServer_Security_SSPI;
			mConfigData.dbUserName = AServerConfig.instance().SqlServer_Uid;
			mConfigData.dbPassword = AServerConfig.instance().SqlServer_Pwd;
			mConfigData.SqlServer_MinPool = AServerConfig.instance().SqlServer_MinPool;
			mConfigData.SqlServer_MaxPool = AServerConfig.instance().SqlServer_MaxPool;
			// This overwrites the MAPIEnabled flag that readIniFile set, so the order in which the
			// two run decides the result.
			mConfigData.MAPIEnabled = AServerConfig.instance().MAPIEnabled;

			// Email server config
			SmtpClientSettings smtpSettings =
				mConfigData.smtpClientSettings;

			smtpSettings.Active = AServerConfig.instance().SMTP_Active;
			smtpSettings.Domain = AServerConfig.instance().SMTP_Domain;
			smtpSettings.EnableSSL = AServerConfig.instance().SMTP_EnableSSL;
			smtpSettings.Host = AServerConfig.instance().SMTP_Host;
			smtpSettings.UserName = AServerConfig.instance().SMTP_UserName;
			smtpSettings.PassWord = AServerConfig.instance().SMTP_PassWord;
			smtpSettings.Port = AServerConfig.instance().SMTP_Port;
			smtpSettings.UseCredentials = AServerConfig.instance().SMTP_UseCredentials;
			smtpSettings.ToMail = AServerConfig.instance().SMTP_ToMail;
			smtpSettings.FromMail = AServerConfig.instance().SMTP_FromMail;
		}

		// Method to read the languages from the database.
		public void readLanguages()
		{
			readDbLanguages();
		}

		// Method to read the languages from the database.
		public void readLanguages(string catalogPath)
		{
			// fixPath adds a trailing separator, because readDbLanguages appends the database file
			// name directly to the path.
			readDbLanguages(fixPath(catalogPath));
		}

		// Privatemethod used to read the languages.
		private void readDbLanguages()
		{
			// The stored catalog path is used as it is, so it must already end with a separator
			// for the database file name to attach correctly.
			readDbLanguages(configData.catalogDataSourcePath);
		}

		// Privatemethod used to read the languages.
		private void readDbLanguages(string catalogPath)
		{
			string path = "";
			string connection = "";
			OleDbConnection oleDbConnection = null;
			try
			{

				bool sqlServerDb = configData.sqlServerDb;

				// The choice depends on configData.sqlServerDb, not on the path passed in. With
				// SQL Server the catalogPath argument is ignored and the server settings are used
				// instead.
				if (sqlServerDb == false)
				{
					path = catalogPath + "Multi.mdb;";

					connection = "Provider=Microsoft.Jet.OLEDB.4.0;"
						+ "User Id=admin;" + "Password=;"
						+ "Data Source=" + path;
				}
				else
				{
					string serverName = mConfigData.serverName;
					string dbName = mConfigData.dbName;
					bool ntSec = mConfigData.ntSec;
					string dbUserName = mConfigData.dbUserName;
					string dbPassword = mConfigData.dbPassword;
					string minPool = mConfigData.SqlServer_MinPool;
					string maxPool = mConfigData.SqlServer_MaxPool;

					// Example: server "srv", database "db", SQL login, min pool "2", max pool ""
					// gives ...Data Source=srv;Initial Catalog=db;User
					// ID=..;Password=..;Pooling=true;Min Pool Size=2;
					connection = string.Format(
						"Provider=SQLOLEDB;Connect Timeout=30;Data Source={0};Initial Catalog={1};",
						serverName, dbName);
					if (ntSec)
						connection += string.Format("Integrated Security={0};",
							"SSPI");
					else
						connection += string.Format("User ID={0};Password={1};",
							dbUserName, dbPassword);

					if (minPool != string.Empty ||
						maxPool != string.Empty)
					{
						connection += "Pooling=true;";
					}

					if (minPool != string.Empty)
						connection += string.Format(
							"Min Pool Size={0};", minPool);
					if (maxPool != string.Empty)
						connection += string.Format(
							"Max Pool Size={0};", maxPool);
				}
				oleDbConnection = new OleDbConnection(connection);

				OleDbCommand oleDbCommand = oleDbConnection.CreateCommand();
				oleDbCommand.CommandText = "SELECT LANGUAGE_CODE, LANGUAGE_NAME FROM SACS_LANGUAGES";

				oleDbConnection.Open();
				OleDbDataReader oleDbReader = oleDbCommand.ExecuteReader();
				// The old list is replaced before any row is read, so an error partway through
				// leaves only the rows read so far.
				mConfigData.languageList = new ArrayList();

				while (oleDbReader.Read())
				{
					string languageCode = oleDbReader.GetString(0);
					string languageName = oleDbReader.GetString(1);
					configData.languageList.Add(
						new ConfigData.Language(languageCode, languageName));
				}
				
				oleDbReader.Close();
				oleDbConnection.Close();
			}
			catch (OleDbException e)
			{
				// The catch order matters: an OleDbException is caught first, and an
				// ArgumentException raised for a malformed connection string is caught before the
				// general case. Each is rethrown as a new Exception that keeps only the message.
				throw new Exception("Not read Langage from " + path
					+ " Database error: " + e.Message);
			}
			catch (ArgumentException e)
			{
				throw new Exception("Connect faild " + connection + " "
					+ e.Message);
			}
			catch (Exception e) // base had problems
			{
				throw new Exception("Not read Langage from " + path + " "
					+ e.Message);
			}
			finally
			{
				if (oleDbConnection != null)
					oleDbConnection.Close();
			}
		}

		private ArrayList readServinfoLanguages()
		{
			string dir = mConfigData.serviceInfoLocalSourcePath;
			ArrayList directories = new ArrayList();
			// Subfolders of the service-info folder whose names look like language codes, such as
			// "en" or "en-us", are taken as the available languages.
			directories.AddRange(Directory.GetDirectories(
				dir, "??")); // 2 characters = language
			directories.AddRange(Directory.GetDirectories(
				dir, "??-??")); // locale

			ArrayList languages = new ArrayList(directories.Count);

			foreach(string dirPath in directories)
			{
				// The code is upper-cased and used to build a resource key, so a folder "en-us"
				// looks up IDS_LANGUAGE_EN-US.
				string code = Path.GetFileNameWithoutExtension(dirPath).ToUpper();
				string name = AResources.GetString("IDS_LANGUAGE_" + code);
				languages.Add(new ConfigData.Language(code, name));
			}

			return languages;
		}

		// Method to read what MUlti version to run in from the registry.
		public void readMode()
		{
			try
			{
				RegistryKey regKey = Utility.GetMultiRegistryKey();
				string multiVersion;
				// The value "3" is used when the registry value is absent. The string is parsed as
				// Int16 and cast to the enum, and a parse failure is wrapped in "Multi mode not
				// read".
				multiVersion = (string)regKey.GetValue("multiVersion", "3");
				mConfigData.multiVersion = (Utility.InstalledMultiVersion)Int16.Parse(multiVersion);
			}
			catch(Exception e)
			{
				throw new Exception("Multi mode not read", e);
			}
		}

		// Method to update the registry witch version to run in. 
		public void EditMode()
		{
			try
			{
                // Write access is demanded first. A SecurityException is caught by the empty
                // handler below, so the mode silently stays unchanged. Any other failure is
                // wrapped in a new exception.
                RegistryPermission p = new RegistryPermission(
                    RegistryPermissionAccess.Write,
                    @"HKEY_LOCAL_MACHINE\Software\Ixrano\MultiCdView");
                p.Demand();

                RegistryKey regKey = Utility.GetMultiRegistryKey();

				// The mode is stored as its integer text, which matches what readMode parses.
				string multiVersion = string.Format("{0}", (int)mConfigData.multiVersion);
				regKey.SetValue("multiVersion", multiVersion);
			}
            catch (System.Security.SecurityException) { }
			catch(Exception e)
			{
				throw new Exception("Multi mode not updated", e);
			}
		}

		public string startScheduler()
		{
			string path = @"Software\Ixrano\MultiCdView";
			// Only the registry key's existence and the executable's presence are checked here.
			// The method returns the path and does not launch the program.
			RegistryKey regKey = Registry.LocalMachine.OpenSubKey(path);
			if (regKey == null)
			{
				throw new Exception("No web.config file found in registry key "
					+ path + ". Multi is not installed yet.");
			}
			string installPath = (string)regKey.GetValue("InstallPath");
			// The install path is joined without a separator, so the registry value must end with
			// one for the file check to succeed.
			string program = installPath + "MultiDataUpdate.exe";
			if (!File.Exists(program))
			{
				throw new Exception("Chassi update file does not exits: "
					+ program + ". Repair Multi installation.");
			}

			return program;
		}

		// Method to update the ini file
		public void EditInitFile()
		{
            MultiBase.Common.Ini ini = new MultiBase.Common.Ini(configData.initFileLocation);
			string iniPath = Directory.GetParent(configData.initFileLocation).FullName;

			// Values are written back in the same sections and under the same keys that
			// readIniFile reads.
			if (mConfigData.MAPIEnabled)
				ini.SetValue("APPLICATION", "MAPIEnabled", "1");
			else
				ini.SetValue("APPLICATION", "MAPIEnabled", "0");

			ini.SetValue("APPLICATION", "MAILTO",  mConfigData.emailAdress);			
			ini.SetValue("DB", "LANGUAGE", configData.language);
			ini.SetValue("MULTI", "USER_MARKET", configData.market);
			// an empty directory is read as the LocalDb folder beside the ini file
			if (Path.Combine(iniPath, "LocalDb") == configData.localDbLocation.TrimEnd('\\', Path.DirectorySeparatorChar))
				ini.SetValue("LOCALDB", "DIRECTORY", "");
			else 
				ini.SetValue("LOCALDB", "DIRECTORY", fixPath(configData.localDbLocation));

			ini.SetValue("LOCALDB", "LOCAL_DB_IN_SQLSERVER",
				mConfigData.LocalDB_sqlServerDb ? "1" : "0");
			ini.SetValue("LOCALDB", "FILE",
				configData.LocalDB_dbName);
			// The server, security and login keys are written only in SQL Server mode. Otherwise
			// this method leaves those keys as they are in the file.
			if (mConfigData.LocalDB_sqlServerDb)
			{
				ini.SetValue("LOCALDB", "LOCALDB_SERVER",
					configData.LocalDB_serverName);
				ini.SetValue("LOCALDB", "USE_SSPI",
					configData.LocalDB_ntSec ? "1" : "0");
				ini.SetValue("LOCALDB", "LOCALDB_UID",
					configData.LocalDB_dbUserName);
				ini.SetValue("LOCALDB", "LOCALDB_PWD",
					configData.LocalDB_dbPassword);
			}

			// Example: ini in C:\Cfg and selectionListLocation C:\Cfg\SelectionList\ trims to
			// C:\Cfg\SelectionList, which matches, so "" is written. Any other folder is written
			// with a trailing separator.
			if (Path.Combine(iniPath, "SelectionList") == configData.selectionListLocation.TrimEnd('\\', Path.DirectorySeparatorChar))
				ini.SetValue("SELECTIONLIST", "PATH", "");
			else 
				ini.SetValue("SELECTIONLIST", "PATH",
					fixPath(configData.selectionListLocation));
			
			// This reverses the USE_LSCC mapping in readIniFile. A value not listed here leaves
			// USE_LSCC as it is.
			switch(configData.dealerConnect)
			{
				case ConfigData.DealerConnect.JavaDemon:
					ini.SetValue("LSCC", "USE_LSCC",
						configData.enableListSorting ? 5: 4);
					break;
				case ConfigData.DealerConnect.DealerService:
					ini.SetValue("LSCC", "USE_LSCC", 6);
					break;
				case ConfigData.DealerConnect.None:
					ini.SetValue("LSCC", "USE_LSCC", 0);
					break;
			}
			
			ini.SetValue("LSCC", "SERVERIP", configData.dealerIP);
			ini.SetValue("LSCC", "SERVERPORT", configData.dealerPort);
			ini.SetValue("LSCC", "ST_CHECKDIGIT",
				configData.enableSTCheckDigit ? "1" : "0");
			ini.SetValue("LSCC", "USE_LOGIN", configData.enableLogin ? "1" : "0");
			ini.SetValue("LSCC", "RETAILERSERVER",
				fixURL(configData.dealerServer));  // Fix server host name with "/"
			ini.SetValue("LSCC", "RETAILERSTORE", configData.dealerSite);
			// The flag is written inverted, so that readIniFile turns "0" back into true.
			ini.SetValue("STANDARD_TIMES", "TIMEUNITMODE", configData.stTimeSetting ? "0" : "1");
		}

		public void EditConfigFile(bool dataOnly)
		{
			try
			{
				// Copies ConfigData into the AServerConfig singleton, saves it, then mirrors the
				// main paths and connection settings into the registry.
				AServerConfig.instance().ChassiDataSourcePath =
					configData.chassiDataSourcePath;
				AServerConfig.instance().CatalogDataSourcePath =
					configData.catalogDataSourcePath;
				AServerConfig.instance().PicturesSourcePath =
					@"file://" + configData.catalogDataSourcePath + @"Pictures\";
				AServerConfig.instance().PicturesLocalPath =
					configData.catalogDataSourcePath + @"Pictures\";
				AServerConfig.instance().ServiceInfoLocalSourcePath =
					configData.serviceInfoLocalSourcePath;
				AServerConfig.instance().ServiceInfoSourcePath =
					@"file://" + configData.serviceInfoLocalSourcePath;
				AServerConfig.instance().ServiceInfoPicturePath =
					@"file://" + configData.serviceInfoLocalSourcePath + @"Pictures\";

				AServerConfig.instance().ConnectTo_SqlServer = 
					configData.sqlServerDb;
				AServerConfig.instance().SqlServer_Server =
					configData.serverName;
				AServerConfig.instance().SqlServer_Database =
					configData.dbName;
				AServerConfig.instance().SqlServer_Security_SSPI =
					configData.ntSec;
				AServerConfig.instance().SqlServer_Uid =
					configData.dbUserName;
				AServerConfig.instance().SqlServer_Pwd =
					configData.dbPassword;

				AServerConfig.instance().MAPIEnabled = mConfigData.MAPIEnabled;

				// Email server config
				SmtpClientSettings smtpSettings =
					configData.smtpClientSettings;

				AServerConfig.instance().SMTP_Active = smtpSettings.Active;
				AServerConfig.instance().SMTP_Domain = smtpSettings.Domain;
				AServerConfig.instance().SMTP_EnableSSL = smtpSettings.EnableSSL;
				AServerConfig.instance().SMTP_Host = smtpSettings.Host;
				AServerConfig.instance().SMTP_PassWord = smtpSettings.PassWord;
				AServerConfig.instance().SMTP_Port = smtpSettings.Port;
				AServerConfig.instance().SMTP_UseCredentials = smtpSettings.UseCredentials;
				AServerConfig.instance().SMTP_UserName = smtpSettings.UserName;

				AServerConfig.instance().SMTP_FromMail = smtpSettings.FromMail;
				AServerConfig.instance().SMTP_ToMail = smtpSettings.ToMail;

				// With dataOnly set, the report paths are left unchanged here and in the registry
				// below.
				if (!dataOnly)
				{
					AServerConfig.instance().ReportLocalPath =
						configData.reportLocalPath;
					AServerConfig.instance().ReportPath =
						configData.reportLocalPath;
				}

                // Save runs before the registry step. If the write permission demand then fails,
                // the saved configuration stays and the SecurityException is swallowed.
                AServerConfig.Save();

				try
				{
					RegistryPermission p = new RegistryPermission(
						RegistryPermissionAccess.Write,
						@"HKEY_LOCAL_MACHINE\Software\Ixrano\MultiCdView");
					p.Demand();

					RegistryKey regKey = Utility.GetMultiRegistryKey();

					if (!dataOnly)
						regKey.SetValue("reportLocalPath", AServerConfig.instance().ReportLocalPath);
					regKey.SetValue("catalogDataSourcePath", AServerConfig.instance().CatalogDataSourcePath);
					regKey.SetValue("chassiDataSourcePath", AServerConfig.instance().ChassiDataSourcePath);
					regKey.SetValue("serviceInfoLocalSourcePath", AServerConfig.instance().ServiceInfoLocalSourcePath);
					
					// The registry holds SqlServer or JetEngine as the connection type. The user
					// name and password are written only when SSPI is off.
					if (AServerConfig.instance().ConnectTo_SqlServer)
					{
						regKey.SetValue("ConnectTo", "SqlServer");
						regKey.SetValue("SqlServer_Server", AServerConfig.instance().SqlServer_Server);
						regKey.SetValue("SqlServer_Database", AServerConfig.instance().SqlServer_Database);
						if (AServerConfig.instance().SqlServer_Security_SSPI)
						{
							regKey.SetValue("SqlServer_Security", "SSPI");
						}
						else
						{
							regKey.SetValue("SqlServer_Security", "");
							regKey.SetValue("SqlServer_Uid", AServerConfig.instance().SqlServer_Uid);
							regKey.SetValue("SqlServer_Pwd", AServerConfig.instance().SqlServer_Pwd);
						}
					}
					else
						regKey.SetValue("ConnectTo", "JetEngine");
				}
				catch (System.Security.SecurityException) { }
			}
			catch (Exception e)
			{
				// Any failure outside the registry permission check, including one from Save, is
				// wrapped with the original kept as the inner exception.
				throw new Exception("Error updating the configuration", e);
			}
		}

		private void SetValue(XmlDocument doc, XmlNode root,
			string key, string val)
		{
			// Sets the value attribute of the appSettings add element with the given key, creating
			// that element when it is missing. The root must have an appSettings child, and the
			// key is inserted into the XPath as it is.
			XmlNode nKey = root.SelectSingleNode("appSettings/add[@key='" + key + "']");
			if (nKey == null)
			{
				XmlNode parent = root.SelectSingleNode("appSettings");
				XmlNode nAdd = doc.CreateNode(XmlNodeType.Element, "add", "");
				parent.AppendChild(nAdd);
				XmlNode nAttrKey = doc.CreateNode(XmlNodeType.Attribute, "key", "");
				nAttrKey.Value = key;
				nAdd.Attributes.SetNamedItem(nAttrKey);
				// The new element is found again by the same query, so that the value attribute
				// below goes onto it.
				nKey = root.SelectSingleNode("appSettings/add[@key='" + key + "']");
			}
			XmlNode nAttrVal = doc.CreateNode(XmlNodeType.Attribute, "value", "");
			nAttrVal.Value = val;
			nKey.Attributes.SetNamedItem(nAttrVal);
		}

		public bool validVersion(string path)
		{
			string prop = "";
			OleDbConnection oleDbConnection = null;

			try
			{
				// The path here is the full database file path, not a folder.
				string connection = "Provider=Microsoft.Jet.OLEDB.4.0;"
							+ "User Id=admin;"
							+ "Password=;"
							+ "Data Source=" + path;
				oleDbConnection = new OleDbConnection(connection);
				OleDbCommand oleDbCommand = oleDbConnection.CreateCommand();
				oleDbCommand.CommandText = "SELECT * FROM System";

				oleDbConnection.Open();
				OleDbDataReader oleDbReader = oleDbCommand.ExecuteReader();
				
				while(oleDbReader.Read())
				{
					string col1 = oleDbReader.GetString(0);
					string col2 = oleDbReader.GetString(1);
					// Each row with a VERSION key in the first column replaces prop, so the last
					// such row wins. If there is none, prop stays empty and the check below fails.
					if(col1.ToUpper() == "VERSION")
					{
						prop = col2;
					}
				}

				oleDbReader.Close();
				oleDbConnection.Close();
			}
			catch (OleDbException)
			{
				return false;
			}
			finally
			{
				if (oleDbConnection != null)
					oleDbConnection.Close();
			}

			int[] res = new int[4];
			string expr = "[0-9]+";
			Regex reg = new Regex(expr, RegexOptions.IgnoreCase);

			int i = 0;
			MatchCollection mc = reg.Matches(prop);
			
			foreach (Match m in mc)
			{
				if (m.Success)
				{
					res[i++] = int.Parse(m.Value);
				}
			}

			if (res[0] >= 6 &&
				res[1] >= 0 &&
				res[2] >= 0 &&
				res[3] >= 0)
			{
				return true;
			}
			else
				return false;
		}

		public bool CreateSelectionList(string newPath)
		{
			// Returns whether the directory exists at the end. A path equal to the default
			// SelectionList folder is only checked, never created.
			bool status = Directory.Exists(newPath);

			// If no local database in the initfile use the default path.
			string parentDir = Path.GetDirectoryName(configData.initFileLocation);
			DirectoryInfo defaultDir = new DirectoryInfo(parentDir + "\\SelectionList\\");
			DirectoryInfo newDir = new DirectoryInfo(newPath);
			
			// No need to proceed if same path as DB already exist?.
			if (newDir.FullName != defaultDir.FullName)
			{
				// When the user answers No, nothing is created and the check below returns false.
				// The message box needs a UI context.
				if (!newDir.Exists)
				{
					DialogResult q = MessageBox.Show(
						"Directory does not exist: " + newDir.FullName + " Create it?",
						"Create directory",
						MessageBoxButtons.YesNo);

					// If user said yes create the directory.
					if (q == DialogResult.Yes)
						newDir.Create();
				}

				status = Directory.Exists(newDir.FullName);
			}
			return status;
		}

		public void SetInstallPat()
		{
			RegistryKey regKey = Utility.GetMultiRegistryKey();
			configData.installPath = (string)regKey.GetValue("InstallPath");
		}

		/// <summary>
		/// Works like CreateSelectionList, and also copies the default Multi6Db.mdb into a
		/// non-default folder when that folder has no copy yet.
		/// </summary>
		public bool CreateLocalDb(string newPath)
		{
			bool status = Directory.Exists(newPath);

			// If no local database in the initfile use the default path.
			string parentDir = Path.GetDirectoryName(configData.initFileLocation);
			DirectoryInfo defaultDir = new DirectoryInfo(parentDir + "\\LocalDb\\");
			DirectoryInfo newDir = new DirectoryInfo(newPath);
			
			// No need to proceed if same path as DB already exist?.
			if (newDir.FullName != defaultDir.FullName)
			{
				if (!newDir.Exists)
				{
					DialogResult q = MessageBox.Show(
						"Directory does not exist: " + newDir.FullName + " Create it?",
						"Create directory",
						MessageBoxButtons.YesNo);

					// If user said yes create the directory.
					if (q == DialogResult.Yes)
						newDir.Create();
				}

				if (Directory.Exists(newDir.FullName))
				{
					status = true;
					// Only copy/create file if it does not exist.
					string fileName = @"\Multi6Db.mdb";
					// An existing database file in the target folder is never overwritten.
					if (!File.Exists(newDir.FullName + fileName))
						File.Copy(defaultDir + fileName, newDir + fileName);
				}

				status = Directory.Exists(newDir.FullName);
			}
			return status;
		}

		/// <summary>
		/// null becomes an empty string; "C:\A" becomes "C:\A\"; a path that already ends with the
		/// separator is returned as it is.
		/// </summary>
		private string fixPath(string p)
		{
			if (p == null)
				return "";
			if (p.EndsWith(Path.DirectorySeparatorChar.ToString()))
				return p;
			else
				return p + Path.DirectorySeparatorChar;
		}
		
		private string fixURL(string p)
		{
			if (p == null)
				return "";
			if (p.EndsWith("/"))
				return p;
			else
				return p + "/";
		}
	}
}
