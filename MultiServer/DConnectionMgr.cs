using System;
using System.Collections;
using System.Data.OleDb;
using System.Diagnostics;
using System.IO;

using MultiBase;
using MultiBase.Configuration;

namespace MultiServer
{
	/// <summary>
	/// Housekeeper for physical and logical database connections and data access.
	/// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class DConnectionMgr
	{
		// type of databases
		public enum LogicalConnection
		{
			None = 0,
			Jet = 1,
			SqlServer = 2
		}

		// type of logical databases
		public enum LogicalDatabase
		{
			/// <summary>
			/// Chassi to Engine index LogicalDatabaseName, so their values and order must stay in
			/// step with that array.
			/// </summary>
			None = -1,
			Chassi = 0,
			Vehicle = 1,
			Catalog = 2,
			Engine = 3
		}

		public enum ConnectionType
		{
			None = -1,
			SqlServer = 1,
			Access = 2
		}

		// have the manager been initialized
		private static bool mConnectIsInit = false;
		// type of database
		private DConnectionMgr.LogicalConnection mLogicalConnection;
		// list of databases
		private Hashtable mJetConnectionStringListMap;
		// connection string
		private string mSqlServerConnectionString;

		public ConnectionType connectionType
		{
			get
			{
				return mConnectionType;
			}
		}

		/// <summary>
		/// Fetch a connection string from the list associated with 
		/// the database.
		/// </summary>
		/// <param name="logicalDatabase">
		/// The database to search for a connection string.
		/// </param>
		public OleDbConnection[] GetConnection(LogicalDatabase logicalDatabase)
		{
			// Each call builds new, unopened connections that the caller owns. Before
			// InitConnection has run, neither branch matches and null is returned.
			if (mLogicalConnection == LogicalConnection.Jet)
			{
				SortedList connectionStringList = 
					(SortedList) mJetConnectionStringListMap[logicalDatabase];
				if (connectionStringList == null)
				{
					string database = "None";
					// None (-1) has no entry in LogicalDatabaseName, so only in-range values are
					// looked up.
					if ((logicalDatabase >= LogicalDatabase.Chassi) 
						&& (logicalDatabase <= LogicalDatabase.Engine))
					{
						database = LogicalDatabaseName[(int) logicalDatabase];
					}
					throw new Exception(
						"Not found logical database: " + 
						database + 
						" Check datbases in Chassi data");
				}
				
				OleDbConnection[] oleDbConnections = 
					new OleDbConnection[connectionStringList.Count];
				
				for (int i = 0; i < connectionStringList.Count; i++)
				{
					oleDbConnections[i] = 
						new OleDbConnection((string) connectionStringList.GetByIndex(i));
				}
				return oleDbConnections;
			}
			else if (mLogicalConnection == LogicalConnection.SqlServer)
			{
				OleDbConnection[] oleDbConnections = new OleDbConnection[1];
				oleDbConnections[0] = new OleDbConnection(mSqlServerConnectionString);
				return oleDbConnections;
			}
				
			return null;
		}

		// access type
		private ConnectionType mConnectionType = ConnectionType.None;

		// list of logical databases
		public string[] LogicalDatabaseName = 
			new string[]{"Chassi", "Vehicle", "Catalog", "Engine"};

		/// <summary>
		/// Private constructor, use instance() to get the manager
		/// </summary>
		private DConnectionMgr()
		{
		}

		/// <summary>
		/// Initializes database connections. Picks up valid connection
		/// information from config file.
		/// </summary>
		public void InitConnection()
		{
			if (AServerConfig.instance().ConnectTo_SqlServer)
			{
				mConnectionType = ConnectionType.SqlServer;
				InitSqlServerConnect();
			}
			else
			{
				mConnectionType = ConnectionType.Access;
				InitJetConnect();
			}
			// initialize success
			mConnectIsInit = true;
		}

		/// <summary>
		/// Retrieve data from the config-file and initialize the
		/// connection-string
		/// </summary>
		private void InitSqlServerConnect()
		{
			mLogicalConnection = LogicalConnection.SqlServer;
			
			// server: the name of the server to connect to
			string server	= AServerConfig.instance().SqlServer_Server;
			// database: the name of the database to connect to
			string database	= AServerConfig.instance().SqlServer_Database;
			// security: should we use integrated security or should we use a
			// user-id and password
			bool useSSPI	= AServerConfig.instance().SqlServer_Security_SSPI;
			// userid: the name of the user to use for the connection
			string uid		= AServerConfig.instance().SqlServer_Uid;
			// pwd: the password of the user to use for the connection
			string pwd		= AServerConfig.instance().SqlServer_Pwd;
			// min pool: the minimum size of the connection pool
			string minPool	= AServerConfig.instance().SqlServer_MinPool;
			// max pool: the maximum size of the connection pool
			string maxPool	= AServerConfig.instance().SqlServer_MaxPool;

			// Connect Timeout = 30 is the default value
			string sscc = string.Format(
				"Provider=SQLOLEDB;Connect Timeout=30;Data Source={0};Initial Catalog={1};",
				server,
				database);
			if (useSSPI)
			{
				sscc += string.Format("Integrated Security={0};", "SSPI");
			}
			else
			{
				sscc += string.Format("User ID={0};Password={1};", uid, pwd);
			}
			// we have to set pooling specifically to "true" to get pooling
			if ((minPool != string.Empty) || (maxPool != string.Empty))
			{
				sscc += "Pooling=true;";
			}
			if (minPool != string.Empty)
			{
				sscc += string.Format("Min Pool Size={0};", minPool);
			}
			if (maxPool != string.Empty)
			{
				sscc += string.Format("Max Pool Size={0};", maxPool);
			}
			mSqlServerConnectionString = sscc;
			// Only the exact text "Password=<pwd>;" is masked before tracing.
			string traceConnect = useSSPI
				? mSqlServerConnectionString
				: mSqlServerConnectionString.Replace("Password=" + pwd + ";", "Password=*****;");
			Trace.WriteLineIf(
				AConfigFile.mTraceLevel.TraceInfo, 
				"SqlServer connect string: \n" + 
				traceConnect);
			Trace.Flush();
			// The finished string is stored back in the configuration for other readers.
			AServerConfig.instance().SqlServerConnect = 
				mSqlServerConnectionString;
		}

		/// <summary>
		/// Retrieve data from the config-file and initialize the 
		/// connection-string
		/// </summary>
		private void InitJetConnect()
		{
			mLogicalConnection = LogicalConnection.Jet;
			mJetConnectionStringListMap = new Hashtable(4);
			// Chassi
			SetupConnectionStringList(
				LogicalDatabase.Chassi, 
				"ChassiDataSourcePath",
				"Chassi?.mdb");

			// Vehicle
			string[] excludes = new string[]{"Chassi.mdb","ChassiIM.mdb"};
			// Chassi*.mdb also matches the files picked up for Chassi and Engine. Only the exact
			// names Chassi.mdb and ChassiIM.mdb are dropped, so other matches appear in the
			// Vehicle list too.
			SetupConnectionStringList(
				LogicalDatabase.Vehicle, 
				"ChassiDataSourcePath",
				"Chassi*.mdb",
				excludes);

			// Engine
			SetupConnectionStringList(
				LogicalDatabase.Engine, 
				"ChassiDataSourcePath",
				"ChassiIM?.mdb");

			// Catalog
			SetupConnectionStringList(
				LogicalDatabase.Catalog, 
				"CatalogDataSourcePath",
				"Multi?.mdb");
		}

		private void SetupConnectionStringList(
			LogicalDatabase logicalDatabase, 
			string dataSourcePathKey, 
			string filePattern)
		{
			string[] excludeList = new string[0];
			SetupConnectionStringList(
				logicalDatabase, 
				dataSourcePathKey, 
				filePattern,
				excludeList);
		}

		/// <summary>
		/// Parse config file and read data source information for all Jet-databases
		/// </summary>
		private void SetupConnectionStringList(
			LogicalDatabase logicalDatabase, 
			string dataSourcePathKey, 
			string filePattern,
			string[] excludeList)
		{
			SortedList list = 
				(SortedList) mJetConnectionStringListMap[logicalDatabase];
			
			// A second request for the same database keeps its first list, but InitJetConnect
			// starts from a new map each time.
			if (list != null)
			{
				// already initialized
				return;
			}
			
			string dataSourcePath = "";
			if (dataSourcePathKey == "ChassiDataSourcePath")
			{
				dataSourcePath = AServerConfig.instance().ChassiDataSourcePath;
			}
			else if (dataSourcePathKey == "CatalogDataSourcePath")
			{
				dataSourcePath = AServerConfig.instance().CatalogDataSourcePath;
			}
			else
			{
				throw new Exception("Invalid data source path key: " + 
					dataSourcePathKey + " Check installation");
			}

			DirectoryInfo dataSource = new DirectoryInfo(dataSourcePath);
			if (! dataSource.Exists)
			{
				throw new Exception("Not found database: " + 
					dataSourcePath + " Check web.config");
			}
			string jetBaseCs = AServerConfig.instance().JetConnectionString; 
			if (string.IsNullOrEmpty(jetBaseCs))
			{
				jetBaseCs = "Provider=Microsoft.Jet.OLEDB.4.0;User Id=admin;Password=";
			}
			// attach any database that matches the criteria in filePattern
			FileInfo[] fileInfo = dataSource.GetFiles(filePattern);
			list = new SortedList();
			for (int i = 0; i < fileInfo.Length; i++)
			{
				bool exclude = false;
				for (int j = 0; j < excludeList.Length; j++)
				{
					// Exclusions match whole file names, compared case-sensitively, so a file
					// whose name differs only in case is kept.
					if (fileInfo[i].Name == excludeList[j])
					{
						exclude = true;
						break;
					}
				}
				if (! exclude)
				{
					// No separator is inserted between path and file name, so the configured path
					// must end with one. The leading ";" ends the base string, for example the
					// empty Password= of the default.
					string jetConnect = 
						jetBaseCs + ";Data Source=" + 
						dataSourcePath + fileInfo[i].Name;
					// Keyed by file name, so GetConnection returns connections in name order.
					list.Add(fileInfo[i].Name, jetConnect);
				}
				// The map entry is written only inside the file loop, so when no file survives the
				// pattern and exclusions, the database stays unregistered and GetConnection throws
				// for it.
				mJetConnectionStringListMap[logicalDatabase] = list;
			}
		}
		
		/// <summary>
		/// singleton
		/// </summary>
		private static DConnectionMgr mDConnectionMgr = null;

		/// <summary>
		/// Return the singleton instance of the Database Connection Manager
		/// </summary>
		public static DConnectionMgr instance()
		{
			// Creation is lazy and does not initialize connections; InitConnection must be called
			// separately.
			if (mDConnectionMgr == null)
			{
				mDConnectionMgr = new DConnectionMgr();
			}

			return mDConnectionMgr;
		}
	}
}
