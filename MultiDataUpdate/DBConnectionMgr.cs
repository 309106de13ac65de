/*
 * Builds OLE DB connection strings once from a settings table and hands out fresh connections made
 * from them. The caller fills mGlobalSettings (and optionally trace) on the single shared instance
 * from instance(), then calls InitConnection. InitConnection picks SQL Server, Oracle or Jet and
 * caches the matching string; for Jet it caches, per logical database, a list of strings found by
 * scanning folders for .mdb files. GetConnection then returns new, unopened OleDbConnection
 * objects built from that cache. Passwords are masked before any string is written to the trace.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Collections;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Data.OleDb;
using MultiBase.Common;

namespace MultiDataUpdate
{
	/// <summary>
	/// Builds and hands out the database connections for the configured database type.
	/// </summary>
	[ComVisible(false)]
	public class DBConnectionMgr
	{
		public enum ConnectionType { None = -1, SqlServer = 1, Access = 2, Oracle = 3 };
		public enum LogicalConnection { None = 0, Jet, SqlServer, Oracle };
		/// <summary>
		/// Values 0 to 3 double as indexes into LogicalDatabaseName.
		/// </summary>
		public enum LogicalDatabase { None = -1, Chassi = 0, Vehicle = 1, Catalog = 2, Engine = 3 };

		private TraceToFile mTrace;
		public Hashtable mGlobalSettings;
		private LogicalConnection mLogicalConnection;
		/// <summary>
		/// Filled once by InitJetConnect; a database whose file pattern matched nothing gets no
		/// entry.
		/// </summary>
		public Hashtable mJetConnectionStringListMap;  // key: LogicalDatabase, value: SortedList of connection strings
		public string mSqlServerConnectionString;
		public string mOracleConnectionString;

		private ConnectionType mConnectionType = ConnectionType.None;
		public string[] LogicalDatabaseName = new string[] { "Chassi", "Vehicle", "Catalog", "Engine" };


		public TraceToFile trace
		{
			set { mTrace = value; }
		}

		public ConnectionType connectionType
		{
			get { return mConnectionType; }
		}

		/// <summary>
		/// Builds a new array of new connection objects on every call and opens none of them, so
		/// opening and disposing them is up to the caller. Before InitConnection has set a logical
		/// connection, or for an unsupported type, the result is null.
		/// </summary>
		public OleDbConnection[] GetConnection( LogicalDatabase logicalDatabase )
		{
			switch(mLogicalConnection)
			{
				case LogicalConnection.Jet:
					SortedList connectionStringList = (SortedList)mJetConnectionStringListMap[logicalDatabase];

					if( connectionStringList == null ) {
						String ldName = "None";
						// Only values 0 to 3 can index LogicalDatabaseName; None (-1) or a cast
						// out-of-range value keeps the name None in the message.
						if( logicalDatabase >= 0 && logicalDatabase <= LogicalDatabase.Engine ) {
							ldName = LogicalDatabaseName[(int)logicalDatabase];
						}
						throw new Exception( "Not found logical database: " + ldName + " Check datbases in Chassi data") ;
					}

					// One connection per matching file, in the SortedList's key order, that is by
					// file name.
					OleDbConnection[] conns = new OleDbConnection[connectionStringList.Count];
					for( int i=0; i<connectionStringList.Count; i++ ) {
						conns[i] = new OleDbConnection( (string)connectionStringList.GetByIndex( i ));
					}
					return conns;

				case LogicalConnection.SqlServer:
					OleDbConnection[] conn = new OleDbConnection[1];
					conn[0] = new OleDbConnection(mSqlServerConnectionString);
					return conn;
				case LogicalConnection.Oracle:
					OleDbConnection[] connections = new OleDbConnection[1];
					connections[0] = new OleDbConnection( mOracleConnectionString );
					return connections;
				default:
					return null;
			}
		}

		/// <summary>
		/// Created on the first call and reused afterwards, so every caller shares the same
		/// settings and cached strings.
		/// </summary>
		public static DBConnectionMgr instance()
		{
			if (mDBConnectionMgr == null){
				mDBConnectionMgr = new DBConnectionMgr();
			}

			return mDBConnectionMgr;
		}
		
		private DBConnectionMgr()
		{
		}

		/// <summary>
		/// The type is recorded even when it matches no case; then mLogicalConnection keeps its
		/// earlier value.
		/// </summary>
		public void InitConnection( ConnectionType connectionType )
		{
			mConnectionType = connectionType;
			switch(connectionType)
			{
				case ConnectionType.SqlServer:
					InitSqlServerConnect();
					break;

				case ConnectionType.Access:
					InitJetConnect();
					break;
				case ConnectionType.Oracle:
					InitOracleConnect();
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Once a string exists, later calls only reselect SQL Server and never reread the
		/// settings, so changes to mGlobalSettings take effect only if the public string field is
		/// reset to null.
		/// </summary>
		private void InitSqlServerConnect() {
			if( mSqlServerConnectionString != null ) {
				mLogicalConnection = LogicalConnection.SqlServer;
				return;
			}
			mLogicalConnection = LogicalConnection.SqlServer;
			string server = (string)mGlobalSettings["SqlServer_Server"];
			string database = (string)mGlobalSettings["SqlServer_Database"];
			string security = (string)mGlobalSettings["SqlServer_Security"];
			string user = (string)mGlobalSettings["SqlServer_Uid"];
			string password = (string)mGlobalSettings["SqlServer_Pwd"];
			string minPool = (string)mGlobalSettings["SqlServer_MinPool"];
			string maxPool = (string)mGlobalSettings["SqlServer_MaxPool"];

			string s = String.Format("Provider=SQLOLEDB;Connect Timeout=30;Data Source={0};Initial Catalog={1};", server, database);

			// SSPI, TRUE or YES in any letter case selects Windows authentication, and the value
			// is passed through as given; anything else sends the stored user and password.
			if( security.ToUpper()=="SSPI" || security.ToUpper()=="TRUE" || security.ToUpper()=="YES") {
				s += String.Format("Integrated Security={0};", security);
			} else {
				s += String.Format("User ID={0};Password={1};", user, password);
			}

			// Pooling is switched on if either bound is set, and each bound is added only when it
			// is non-empty.
			if( minPool != string.Empty || maxPool != string.Empty ) {
				s += "Pooling=true;";
			}

			if( minPool != string.Empty ) {
				s += String.Format("Min Pool Size={0};", minPool );
			}

			if( maxPool != string.Empty ) {
				s += String.Format("Max Pool Size={0};", maxPool );
			}

			mSqlServerConnectionString = s;
			if( mTrace != null ) {
				mTrace.write("Connect string for SqlServer: " + HidePassword( s ));
			}
		}
		
		private void InitOracleConnect()
		{
			// Same caching as the SQL Server path: the Oracle string is built from the settings
			// only once.
			if( mOracleConnectionString != null ) {
				mLogicalConnection = LogicalConnection.Oracle;
				return;
			}
			mLogicalConnection = LogicalConnection.Oracle;
			string server = (string)mGlobalSettings["Oracle_Server"];
			string user = (string)mGlobalSettings["Oracle_User"];
			string password = (string)mGlobalSettings["Oracle_Pwd"];

			mOracleConnectionString = String.Format("Provider=MSDAORA; Data Source=ORACLE8i7;Persist Security Info=False;Data Source={0};User Id={1};Password={2};", server, user, password);

			if( mTrace != null ) {
				mTrace.write("Connect string for Oracle: " + HidePassword( mOracleConnectionString ));
			}
		}

		private void InitJetConnect()
		{
			// A map that already exists is reused as is, so the folders are scanned only on the
			// first Jet initialisation.
			if( mJetConnectionStringListMap != null ) {
				mLogicalConnection = LogicalConnection.Jet;
				return;
			}
			mLogicalConnection = LogicalConnection.Jet;
			mJetConnectionStringListMap = new Hashtable(4);
			SetupConnectionStringList( LogicalDatabase.Chassi,  "ChassiDataSourcePath", "Chassi?.mdb" );
			// Vehicle takes every Chassi*.mdb file except the two names listed, which are matched
			// exactly and case-sensitively against each file name.
			SetupConnectionStringList( LogicalDatabase.Vehicle, "ChassiDataSourcePath", "Chassi*.mdb", new string[2] {"Chassi.mdb", "ChassiIM.mdb" } );
			SetupConnectionStringList( LogicalDatabase.Engine,  "ChassiDataSourcePath", "ChassiIM?.mdb" );
			SetupConnectionStringList( LogicalDatabase.Catalog, "CatalogDataSourcePath", "Multi?.mdb" );
		}

		private void SetupConnectionStringList( LogicalDatabase logicalDatabase, string dataSourcePathKey, string filePattern ) {
			string[] exclude = new string[0];
			SetupConnectionStringList( logicalDatabase, dataSourcePathKey, filePattern, exclude );
		}

		private void SetupConnectionStringList( LogicalDatabase logicalDatabase, string dataSourcePathKey, string filePattern, string[] excludeList )
		{
			SortedList connectionStringList = (SortedList)mJetConnectionStringListMap[logicalDatabase];

			if( connectionStringList != null ) {
				return;
			}
			string dataSourcePath = (string)mGlobalSettings[dataSourcePathKey];
			DirectoryInfo dataSource = new DirectoryInfo( dataSourcePath );
			if( !dataSource.Exists ) {
				throw new Exception( "Not found database: " + dataSourcePath + " Check web.config" );
			}

			string jetConnectionString = (string)mGlobalSettings["JetConnectionString"];
			FileInfo[] dataFiles = dataSource.GetFiles( filePattern );
			connectionStringList = new SortedList();
			for( int i=0; i<dataFiles.Length; i++ ) {
				bool excluded = false;
				for( int j=0; j<excludeList.Length; j++ ) {
					if( dataFiles[i].Name == excludeList[j] ) {
						excluded = true;
						break;
					}
				}
				if( !excluded ) {
					// The path setting is joined straight to the file name with no separator added
					// between them.
					string conStr = jetConnectionString + ";Data Source=" + dataSourcePath + dataFiles[i].Name;
					connectionStringList.Add( dataFiles[i].Name, conStr );
					if( mTrace != null ) {
						mTrace.write( "Connect string for Jet: " + HidePassword( conStr ));
					}
				}
				// The list is stored only inside the loop, so if no file matches the pattern the
				// database gets no entry and GetConnection throws for it.
				mJetConnectionStringListMap[logicalDatabase] = connectionStringList;
			}
		}

		/// <summary>
		/// Masks the value after Password= or Pwd= up to the next semicolon, ignoring case, e.g.
		/// "User ID=u;Password=p;" becomes "User ID=u;Password=*****;".
		/// </summary>
		private static string HidePassword( string connectionString )
		{
			return Regex.Replace( connectionString, "(Password|Pwd)\\s*=[^;]*", "$1=*****", RegexOptions.IgnoreCase );
		}

		private static DBConnectionMgr mDBConnectionMgr;
	}
}
