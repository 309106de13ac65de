using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Xml;
using System.Windows.Forms;
using System.IO;
using System.Globalization;
using System.Text.RegularExpressions;

using Microsoft.Win32;

using LogEntry = MultiDataUpdate.LogFile.LogEntry;

using MultiServer;
using MultiBase.Common;
using MultiBase.Configuration;
using MultiBase.Installation;
using FTPLib;


namespace MultiDataUpdate
{
	// The update engine to update MULTI data from FTP
	public class MultiDataCopier
	{
		/// <summary>
		/// Multi_ProParameter keeps dates as "yyyyMMddHHmmss" text in TEXT, keyed by ITEM.
		/// </summary>
		private static string mProdDateQuery = "SELECT [TEXT]  FROM Multi_ProParameter WHERE [ITEM] = ?";
		private static string mProdDateUpdateQuery = "UPDATE Multi_ProParameter SET [TEXT] = ? WHERE [ITEM] = ?";
		private static string mProdDateInsertQuery = "INSERT INTO Multi_ProParameter ([TEXT], [ITEM]) VALUES (?, ?)";
		/// <summary>
		/// Read only as a fallback when the requested item has no row.
		/// </summary>
		private static string mProdDateItem = "PROD_DATE";
		/// <summary>
		/// Last-update item shared by all MU archives. The text-file readers use their own
		/// parameterName items.
		/// </summary>
		private static string mUpdateDateItem = "UPDATE_DATE";
		private static string mDbVersionQuery = "select versionId from Multi_DbVersion";
		// The FTP config settings
		private Configuration mConfiguration;
		// The multi settings for local paths, connections to databases, etc
		private MultiSettings mMultiSettings;
    // The database access
    private OleDbConnection[] mConnectionList;
    /// <summary>
    /// The single connection for the current region, or null when the region maps to zero or
    /// several connections. Closed in Update's finally.
    /// </summary>
    private OleDbConnection mConnection;
    // The list of Provinces
    private ArrayList mRegionList;
		// The tracing logger
		private TraceToFile mTrace;
		// Possible UI progressbar
		private ProgressFrm mProgress;
		// FTP download
		private FTP mFtpManager;

		private class MultiSettings
		{
			public enum ConnectType { None, JetEngine, SqlServer };
			public ConnectType mConnectType;
			// SqlServer connection related ones
			public string SqlServer_Server;
			public string SqlServer_Database;
			public string SqlServer_Security;
			public string SqlServer_Uid;
			public string SqlServer_Pwd;
			// Access db connection related ones
			public string ChassiDataSourcePath;
			public string CatalogDataSourcePath;
			public string JetConnectionString;
			// Common args
			public string ReportLocalPath;
			public string AcceptableDbVersion;
			public string StartDir;

			/// <summary>
			/// Written to the trace. Only the server and database are listed, not the user or
			/// password.
			/// </summary>
			public override string ToString()
			{
				string connect = String.Format("Connect: {0}", mConnectType);
				string temp = String.Format(" Temp: {0}", ReportLocalPath);
        string version = String.Format(" DbVersion: {0}", AcceptableDbVersion);
				string chassiCatalog = string.Empty;
				switch(mConnectType)
				{
					case ConnectType.JetEngine:
						chassiCatalog = String.Format(" Chassi: {0} Catalog: {1}", ChassiDataSourcePath, CatalogDataSourcePath);
						break;
					case ConnectType.SqlServer:
						chassiCatalog = String.Format(" Server: {0} Database: {1}", SqlServer_Server, SqlServer_Database);
						break;
					case ConnectType.None:
						break;
				}
				return connect + chassiCatalog + temp + version;
			}
		}
		/// <summary>
		/// Fixed culture so archive file names parse the same on any machine.
		/// </summary>
		private CultureInfo mCultureInfo_en_US = new CultureInfo("en-US");

		// Constructor just remembers params
		public MultiDataCopier(
			Configuration configuration,
			TraceToFile trace,
			ProgressFrm progress
		)
		{
			mConfiguration = configuration;
			mTrace = trace;
			mProgress = progress;
			DBConnectionMgr con = DBConnectionMgr.instance();
			con.trace = mTrace;

		}
		// The different catalog extract file types
		private class FileDescriptor
		{
			/// <summary>
			/// Zero ticks means no date is known.
			/// </summary>
			public DateTime fileDate = new DateTime(0);
			public string type = "";
			public string region = "";
		}
		// Setup progress-displayer
		private void SetProgress(int max)
		{
			// Progress is touched only while the form is visible. StepProgress has the same guard.
			if (mProgress != null && mProgress.Visible)
			{
				mProgress.SetProgressMaximum(max);
				mProgress.SetProgressStep(1);
				mProgress.SetProgressValue(0);
			}
		}
		// Step progress-displayer
		private void StepProgress()
		{
			if (mProgress != null && mProgress.Visible)
			{
				mProgress.SetProgressPerformStep();
				// Yields the rest of the time slice to other threads.
				System.Threading.Thread.Sleep(0);
			}
		}
		// Show progress text
		private void ProgressText(string txt)
		{
			if (mProgress != null)
			{
				mProgress.SetStatusTxtText(txt);
				System.Threading.Thread.Sleep(0);
			}
		}
		// The engine actions - do the work!
		public void Update(ref LogEntry logEntry)
		{
			// The caller's entry is replaced. Status starts as NoData and stays so if no file is
			// newer. Exceptions are recorded in the entry and then rethrown.
			logEntry = new LogEntry();
			logEntry.mTimeStamp = System.DateTime.Now;
			logEntry.mStatus = LogEntry.Status.NoData;
			mFtpManager = new FTP();

			try
			{
				// First read work context
				mMultiSettings = GetMultiSettings();
				mTrace.write("Multi settings read: " + mMultiSettings.ToString());
				
				// Update data
				UpdateProducts(ref logEntry);
        // Try to update with replace and sellable if any
        UpdateReplaceAndSellable(ref logEntry);
      }
      catch (System.Threading.ThreadAbortException exc)
      {
        // Handled separately so an aborted thread is logged as Aborted rather than Failure.
        logEntry.mStatus = LogEntry.Status.Aborted;
        logEntry.mReport += " Exception!";
        logEntry.mException = exc.Message;
        throw;
      }
			catch (Exception exc)
			{
				logEntry.mStatus = LogEntry.Status.Failure;
				logEntry.mReport += " Exception!";
				logEntry.mException = exc.ToString();
				throw;
			}
			finally
			{
				// Cleanup database connection
				if (mConnection != null)
				{
					try
					{
						// Close errors are ignored so the exception from the update itself is the
						// one that propagates.
						mConnection.Close();
					}
					catch (Exception) {}
					mConnection = null;
				}
				// Cleanup database connection
				if (mConnectionList != null)
				{
          foreach (OleDbConnection con in mConnectionList)
          {
            try
            {
              con.Close();
            }
            catch (Exception) { }
          }
					mConnectionList = null;
				}
				// Cleanup FTP
				if (mFtpManager != null)
				{
					LogoutFTPServer();
					mFtpManager = null;
				}
			}
		}
		// Update replace and sellable data if any
		private void UpdateReplaceAndSellable(ref LogEntry logEntry)
		{ // First verfy data base is ok
			bool catalogDb = true;
			VerifyDbVersion(catalogDb);
			// Copy schema.ini
			string schemaIniFile	= "schema.ini";
			string schema					= Path.Combine(mMultiSettings.StartDir, 
				schemaIniFile);
			string schemaLocal		= Path.Combine(mMultiSettings.ReportLocalPath,
				schemaIniFile);
			// Overwrites any earlier copy. Attributes are reset to Normal because File.Copy cannot
			// overwrite a read-only destination on the next run.
			File.Copy(schema, schemaLocal, true);
			File.SetAttributes(schemaLocal, FileAttributes.Normal);
			mTrace.write(string.Format("Install schema.ini file from {0} to {1}",
				schema, schemaLocal));
			mConnection = GetConnection(catalogDb);
			// Array holding all four file prossessor handlers
			TextReader[] readers= 
				{ 
				new RepRadabReader(),
				new RepGlassReader(),
				new SellGlassReader(), 
				new SellRadabReader() 
				};
			SetProgress(readers.Length);
			foreach (TextReader reader in readers)
			{
				// See if date is newer than lastUpdate date	
				string fileDesc = Path.GetFileName(reader.fileName);
				// Each reader keeps its own last-update item, so the four files advance
				// independently.
				DateTime prevUpdate = GetLastUpdate(reader.parameterName);
				// First see if a unzip-able file to read from
				DateTime fileDate = new DateTime(0);
				// The zip date is preferred. Failures are ignored so that a missing zip leaves
				// zero ticks.
				try
				{
					fileDate = GetFileDate(
						Path.ChangeExtension(reader.fileName, ".zip"));
				}
				catch {}
				// If no zip - take the txt-file date as basis
				if (fileDate.Ticks == 0)
					fileDate = GetFileDate(reader.fileName);
				// See if the existing file is newer
				if ( fileDate > prevUpdate )
				// Yes, take it
				{ 
					// Read the file to local directory
					string txtFile = string.Empty;
					try 
					{
						// First see if there is a zip-file on server
						string archive = LookupArchiveFor(reader.fileName);
						if (archive == string.Empty)
						{ // No archive found take the txt-file
							txtFile = ReadFileFromFTP(reader.fileName);
						}
						else
						{ // Archive found, get the name of unzipped txtFile
							// Only the name in the log changes; txtFile is the extracted file.
							fileDesc = Path.ChangeExtension(fileDesc, ".zip");
							txtFile = archive;
						}
					}
					catch (Exception exc) 
					{
						// An error reading the file, log it and go on with the next
						logEntry.mEntryLogDate = System.DateTime.Now;
						logEntry.mStatus = LogEntry.Status.Failure;
						logEntry.mReport += "File not treated: " + exc.Message + "\r\n";
						mTrace.write("Failure: " + exc.Message);
						StepProgress();
						continue;
					}
					// Read file from local directory and save in tables
					logEntry.mReport += fileDesc + "... ";
					mTrace.write("Treat file " + fileDesc);
					ProgressText("Treat file " + fileDesc);
					reader.updater = new TextFileUpdate(mConnection);
					reader.updater.trace = mTrace;
					// Do the reading
					int rowsRead = reader.ReadText(txtFile);
					// Remove the local text file
					File.Delete(txtFile);
					// Remember that this file has been handled
					bool chassiData = false;
					// Stores the FTP file date, not the current time, so later runs compare server
					// dates with server dates.
					SetLastUpdate(chassiData, fileDate, reader.parameterName);
					// Do the progress bar and logging
					logEntry.mEntryLogDate = System.DateTime.Now;
					// Status reflects the last file treated. A success after a failure sets it
					// back to Success, while the report keeps both.
					logEntry.mStatus = LogEntry.Status.Success;
					logEntry.mReport	+= rowsRead + " rows\r\n";
					mTrace.write("Processed rows: " + rowsRead);
					StepProgress();
				}
			}
		}
		/// <summary>
		/// Downloads the zip and extracts it into ReportLocalPath without overwriting. Returns the
		/// expected text file path, or empty on any failure, including a text file already present
		/// locally.
		/// </summary>
		private string LookupArchiveFor(string txtFile)
		{
			string found = string.Empty;
			try
			{
				string archive = Path.ChangeExtension(txtFile, ".zip");
				string localArchive = ReadFileFromFTP(archive);
				Decompress x = new Decompress();
				x.source = localArchive;
				x.target = mMultiSettings.ReportLocalPath;
				// Open the archive and install the XML file - for PROD
				x.decompress(false);
				File.Delete(localArchive);
				// The archive must hold a file named like txtFile; this is not checked here.
				string localTextFile = Path.Combine(mMultiSettings.ReportLocalPath, 
					txtFile);
				found = localTextFile;
			}
			catch (Exception)
			{
			}
			return found;
		}

		// Update plant production data
		private void UpdateProducts(ref LogEntry logEntry)
		{ // First verfy data base is ok
			bool catalogDb = false;
			VerifyDbVersion(catalogDb);
			// Then treat products
			ArrayList archives = GetArchives();
			// Prepare for progress viewing - given Max = to file count
			SetProgress(archives.Count);
			// Find out how new files we are interested of
			DateTime prevUpdate = GetLastUpdate();
			mTrace.write("Last update at " + prevUpdate.ToString());
			// Only dealing with one connection
			OleDbConnection commonCon = GetConnection(catalogDb);
			// Iterate new files
			foreach (string archive in archives)
			{ // First derive file attributes
				FileDescriptor fileDescr = GetFileDescriptor(archive);
				if (fileDescr == null)
				{
					logEntry.mReport += archive + " Error: File not treated : Invalid file name\r\n";
					logEntry.mStatus = LogEntry.Status.Failure;
				}
				else
				{ // The file is ok 
					// See if date is newer than lastUpdate date		
					if ( fileDescr.fileDate > prevUpdate && 
            ValidRegion(fileDescr.region) ) // Yes, take it
					{ 
						// Read the file to local directory
						logEntry.mReport += archive + "... ";
						mTrace.write("Treat file " + archive);
						ProgressText("Treat file " + archive);
						string archiveFile = ReadFileFromFTP(archive);
						// Get connection to use
            mConnection = null;
            if (mConnectionList != null)
              foreach (OleDbConnection con in mConnectionList)
                con.Close();
            mConnectionList = GetConnection(fileDescr.region);
            // EngineUpdate receives null when the region maps to zero or several connections.
            if (mConnectionList.Length == 1)
            {
              mConnection = mConnectionList[0];
            }
						// Allocate appropriate xml reader
						IUpdater updater = null;
						// The type is the fourth part of the file name. Only CH and IM are
						// handled; anything else ends the run.
						if (fileDescr.type == "CH")
            { // For chassi data we need a list of connections
              // since the config is spread over multiple connections
              updater = new VehicleUpdate(mConnectionList, commonCon);
            }
						else if (fileDescr.type == "IM")
							updater = new EngineUpdate(mConnection);
						else
							throw new Exception("Unexpected file type: " + fileDescr.type 
								+ " for file: " + archiveFile);
						updater.trace = mTrace;
						// Decompress to local directory
						Decompress x = new Decompress();
						x.source = archiveFile;
						x.target = mMultiSettings.ReportLocalPath;
						// Open the archive and install the XML file - for PROD
						x.decompress(true);
						File.Delete(archiveFile);
						// Compose the catalog file name
						string file = Path.Combine(mMultiSettings.ReportLocalPath, 
							archive);
						file = Path.ChangeExtension(file, ".xml");
						// Create and start reader
						XmlReader xmlReader = new XmlReader(updater);
						int rowsRead = xmlReader.ReadXml(file);
						// Remove the local xml file
						File.Delete(file);
						// Remember that this file has been handled
						bool chassiData = false;
						// chassiData false writes to the catalog database, which is where
						// GetLastUpdate reads it.
						SetLastUpdate(chassiData, fileDescr.fileDate);
						// Do the progress bar and logging
						logEntry.mEntryLogDate = fileDescr.fileDate;
						logEntry.mStatus = LogEntry.Status.Success;
						logEntry.mReport	+= rowsRead + " rows\r\n";
						mTrace.write("Processed rows: " + rowsRead);
						StepProgress();
					}
				}
			}
			commonCon.Close();
		}

    // True when PROD xml files contains chassinr of the specified 
    // according to installed db
    private bool ValidRegion(string region)
    {
      if (mMultiSettings.mConnectType == MultiSettings.ConnectType.SqlServer)
      // No problem here PROD only contains valid regions
        return true;
      // In case of Access we have to do a test
      if (mMultiSettings.mConnectType == MultiSettings.ConnectType.JetEngine)
      { // First resolve possible regions
        if (mRegionList == null)
        {
          mRegionList = new ArrayList();
          string chassiPath = mMultiSettings.ChassiDataSourcePath;
          string[] files = Directory.GetFiles(chassiPath, "Chassi*.mdb");
          foreach (string file in files)
          {
            string name = Path.GetFileNameWithoutExtension(file);
            switch (name.Length)
            {
              // Base names of 6, 7 or more than 9 characters carry no region and are skipped.
              case 6:  //"Chassi"
                continue;
              case 7: // "ChassiS"
                continue;
              case 8:  // "ChassiNV" or "ChassiHKV" or ... "ChassiFV"
              case 9: // "ChassiAF."
                break; // Fine
              default:  // 
                continue;
            }
            string fileRegion = name.Substring(6, 2);
            if (!mRegionList.Contains(fileRegion))
            {
              mRegionList.Add(fileRegion);
            }
          }
        }
        return mRegionList.Contains(region);
      }
      // ConnectType.None accepts no region.
      return false;
    }
    // Find out file- type and region from a FTP data file name
		private FileDescriptor GetFileDescriptor(string fileName)
		{
			try
			{
				// Remove extension
				string noExt = Path.GetFileNameWithoutExtension(fileName);
				// Split up in 5 parts
				Regex re = new Regex("_");
				string[] substrs = re.Split(noExt);
				if (substrs.Length != 5)
					throw new Exception ("Expected five items, when splitted by _");
				// Here is the file time
				string timeStr = substrs[1] + substrs[2];
				// Parse it
				DateTime fileDate = DateTime.ParseExact(timeStr, 
					"yyyyMMddHHmmss", 
					mCultureInfo_en_US, 
					DateTimeStyles.NoCurrentDateDefault);
				// Fill in descriptor
				FileDescriptor fileDescr = new FileDescriptor();
				fileDescr.fileDate = fileDate;
				fileDescr.type = substrs[3];
				fileDescr.region = substrs[4];
				return fileDescr;
			}
			catch (Exception exc)
			{
				mTrace.write("Failed to treat: " + fileName + " " + exc.ToString());
				return null;
			}
		}
		// Get the FTP date of a file named <fn>
		private DateTime GetFileDate(string fn)
		{
			try
			{
				// Each FTP helper logs in and out on its own, so no session is held between calls.
				LoginFTPServer();
				mFtpManager.PassiveMode = mConfiguration.passiveFtp;
				return mFtpManager.GetFileDate(fn);
			}
			catch (Exception exc)
			{
				throw new Exception(
					String.Format("File date not found for {0}", fn),
					exc);
			}
			finally
			{
				LogoutFTPServer();
			}
		}

		// Find out the last update time
		private DateTime GetLastUpdate()
		{
			return GetLastUpdate(mUpdateDateItem);
		}

		// Find out the last update time
		private DateTime GetLastUpdate(string itemName)
		{
			try
			{
				switch(mMultiSettings.mConnectType)
				{
					case MultiSettings.ConnectType.JetEngine:
						return GetLastUpdateJetEngine(itemName);
					case MultiSettings.ConnectType.SqlServer:
						return GetLastUpdateSqlServer(itemName);
				}
			}
			catch (Exception exc)
			{
				throw new Exception("Last update date not read", exc);
			}
			// Reached only for ConnectType.None. The current time makes no file count as newer, so
			// nothing is updated.
			return DateTime.Now;
		}
		// Find out the last update time from a MS Access connection
		private DateTime GetLastUpdateJetEngine(string itemName)
		{
			// Order of preference: the item's own date, then PROD_DATE, then zero ticks, which
			// makes every file newer.
			string conString = string.Empty;
			OleDbConnection con = null;
			try
			{
				bool catalogDb = true;
				con = GetConnection(catalogDb);
				// Taken before the query so the error message can name the data source.
				conString = con.DataSource;
				OleDbCommand cmd = new OleDbCommand(mProdDateQuery, con);

        cmd.Parameters.Clear();
        cmd.Parameters.Add("@ITEM", OleDbType.VarChar).Value = mProdDateItem;
        string prodDate = (string)cmd.ExecuteScalar();
        cmd.Parameters.Clear();
        cmd.Parameters.Add("@ITEM", OleDbType.VarChar).Value = itemName;
				string updDate = (string) cmd.ExecuteScalar();
				if (updDate != null)
				{
					return DateTime.ParseExact(updDate, 
						"yyyyMMddHHmmss", 
						CultureInfo.CurrentCulture, 
						DateTimeStyles.NoCurrentDateDefault);
				}
				else if (prodDate != null)
				{
					return DateTime.ParseExact(prodDate, 
						"yyyyMMddHHmmss", 
						CultureInfo.CurrentCulture, 
						DateTimeStyles.NoCurrentDateDefault);
				}
				else
				{ // Updatedate not set
					return new DateTime(0);
				}
			}
			catch (Exception exc)
			{
				throw new Exception(
					String.Format("Faild to execute: {0} on connect: {1}", 
						mProdDateQuery,
						conString), 
					exc);
			}
			finally
			{
				if (con != null)
					con.Close();
			}
		}
		// Find out the last update time from a MS SqlServer connection
		private DateTime GetLastUpdateSqlServer(string itemName)
		{
			string conString = string.Empty;
			OleDbConnection[] allCons = null;
			try
			{
				// An empty region selects the SqlServer or Vehicle set. Only the first connection
				// is queried, but all are closed below.
				allCons = GetConnection(string.Empty);
				OleDbConnection con = allCons[0];
				conString = con.DataSource;
				OleDbCommand cmd = new OleDbCommand(mProdDateQuery, con);
        cmd.Parameters.Clear();
        cmd.Parameters.Add("@ITEM", OleDbType.VarChar).Value = mProdDateItem;
				string prodDate = (string)cmd.ExecuteScalar();
        cmd.Parameters.Clear();
        cmd.Parameters.Add("@ITEM", OleDbType.VarChar).Value = itemName;
				string updDate = (string)cmd.ExecuteScalar();
				if (updDate != null)
				{
					return DateTime.ParseExact(updDate, 
						"yyyyMMddHHmmss", 
						CultureInfo.CurrentCulture, 
						DateTimeStyles.NoCurrentDateDefault);
				}
				else if (prodDate != null)
				{
					return DateTime.ParseExact(prodDate, 
						"yyyyMMddHHmmss", 
						CultureInfo.CurrentCulture, 
						DateTimeStyles.NoCurrentDateDefault);
				}
				else
				{ // Updatedate not set
					return new DateTime(0);
				}
			}
			catch (Exception exc)
			{
				throw new Exception(
					String.Format("Faild to execute: {0} on connect: {1}", 
						mProdDateQuery,
						conString), 
					exc);
			}
			finally
			{
				if (allCons != null)
					foreach (OleDbConnection con in allCons)
						con.Close();
			}
		}
		// Set new last update date
		private void SetLastUpdate(bool chassiData, DateTime newDate)
		{
			SetLastUpdate(chassiData, newDate, mUpdateDateItem);
		}
		private void SetLastUpdate(bool chassiData, DateTime newDate, string itemName)
		{
			try
			{
				// For ConnectType.None nothing is stored and no error is raised.
				switch(mMultiSettings.mConnectType)
				{
					case MultiSettings.ConnectType.JetEngine:
						SetLastUpdateJetEngine(chassiData, newDate, itemName);
						break;
					case MultiSettings.ConnectType.SqlServer:
						SetLastUpdateSqlServer(newDate, itemName);
						break;
				}
			}
			catch (Exception exc)
			{
				throw new Exception(
					"Update date not stored", 
					exc);
			}
		}
		private void SetLastUpdateJetEngine(bool chassiData, DateTime newDate, string itemName)
		{
			string conText = string.Empty;
			OleDbConnection con = null;
			try
			{
				bool catalogDb = !chassiData;
				con = GetConnection(catalogDb);
				conText = con.DataSource;
				OleDbCommand cmd = new OleDbCommand(mProdDateUpdateQuery, con);
        cmd.Parameters.Clear();
        cmd.Parameters.Add("@TEXT", OleDbType.VarChar).Value = newDate.ToString("yyyyMMddHHmmss");
        cmd.Parameters.Add("@ITEM", OleDbType.VarChar).Value = itemName;
				// Zero rows updated means the item has no row yet, so it is inserted instead.
				int res = cmd.ExecuteNonQuery();
				if (res == 0)
				{
					OleDbCommand cmd2 = new OleDbCommand(mProdDateInsertQuery, con);
          cmd2.Parameters.Clear();
					cmd2.Parameters.Add("@TEXT", OleDbType.VarChar).Value
						= newDate.ToString("yyyyMMddHHmmss");
          cmd2.Parameters.Add("@ITEM", OleDbType.VarChar).Value = itemName;
					res = cmd2.ExecuteNonQuery();
					if (res == 0)
					{
						throw new Exception("Failed to set Insert time");
					}
				}
			}
			catch (Exception exc)
			{
				throw new Exception(
					String.Format("Faild to update/insert prodDate on connect: {0}", 
						conText), 
					exc);
			}
			finally
			{
				if (con != null)
					con.Close();
			}
		}
		private void SetLastUpdateSqlServer(DateTime newDate, string itemName)
		{
			string conText = string.Empty;
			OleDbConnection con = null;
			try
			{
				// For SqlServer the bool argument has no effect; GetConnection uses the same
				// database either way.
				con = GetConnection(true);
        OleDbCommand cmd = new OleDbCommand(mProdDateUpdateQuery, con);
        cmd.Parameters.Clear();
        cmd.Parameters.Add("@TEXT", OleDbType.VarChar).Value = newDate.ToString("yyyyMMddHHmmss");
        cmd.Parameters.Add("@ITEM", OleDbType.VarChar).Value = itemName;
				int res = cmd.ExecuteNonQuery();
				if (res == 0)
				{
					OleDbCommand cmd2 = new OleDbCommand(mProdDateInsertQuery, con);
          cmd2.Parameters.Clear();
					cmd2.Parameters.Add("@TEXT", OleDbType.VarChar).Value
						= newDate.ToString("yyyyMMddHHmmss");
          cmd2.Parameters.Add("@ITEM", OleDbType.VarChar).Value = itemName;
					res = cmd2.ExecuteNonQuery();
					if (res == 0)
					{
						throw new Exception("Failed to set Insert time");
					}
				}
			}
			catch (Exception exc)
			{
				throw new Exception(
					String.Format("Faild to update/insert prodDate on connect: {0}", 
						conText), 
					exc);
			}
			finally
			{
				if (con != null)
					con.Close();
			}
		}
		// Close down the ftp connection
		private void LogoutFTPServer()
		{
			try
			{
				mFtpManager.Disconnect();
			}
			catch (Exception exc)
			{
				throw new Exception("FTP server not disconnected", exc);
			}
		}
		// Peform the login
		private void LoginFTPServer()
		{
			try
			{
				string ftpLogin = string.Format("Connecting to: {0} for: {1}, cd to: {2}",
					mConfiguration.ftpServer, 
					mConfiguration.ftpUser, 
					mConfiguration.ftpCatalog);
				mTrace.write(ftpLogin);
				mFtpManager.Connect(
					mConfiguration.ftpServer,
					mConfiguration.ftpUser,
					mConfiguration.ftpPassword
					);
				// Establish working catalog.
				mFtpManager.GetWorkingDirectory();
				mFtpManager.ChangeDir(mConfiguration.ftpCatalog);
			}
			catch (Exception exc)
			{
				throw new Exception(
					String.Format("Login to FTP failed for {0} at {1}", 
					mConfiguration.ftpUser, 
					mConfiguration.ftpServer),
					exc);
			}
		}
		// Remote folder with archives
		private ArrayList GetArchives()
		{
			try
			{
				LoginFTPServer();
				mFtpManager.PassiveMode = mConfiguration.passiveFtp;
				// Read list of MU archives
				ArrayList al = mFtpManager.List("MU_*.zip");
				string listReport = string.Format("Read filelist in passive mode: {0}. Number of files: {1}",
					mFtpManager.PassiveMode, 
					al.Count);
				mTrace.write(listReport);
				// Keep all non-empty trimmed file names
				ArrayList all = new ArrayList(al.Count);
				foreach (string fn in al)
				{
					string noLead = fn.Trim();
					if (noLead != String.Empty )
					{
						all.Add(noLead);
					}
				}
				return all;
			}
			catch (Exception exc)
			{
				throw new Exception(
					String.Format("List files failed for {0} at {1}", 
						mConfiguration.ftpCatalog, 
						mConfiguration.ftpServer),
          exc);
			}
      finally
      {
        LogoutFTPServer();
      }
		}
		// Comply to our naming convention
		private bool IsMultiArchive(string fn)
		{
			string pattern = @"MU_.*\.ZIP";
			Regex reg = new Regex(pattern, RegexOptions.IgnoreCase);
			Match m = reg.Match(fn.ToUpper());
			return m.Success;
		}
		// Remote folder with archives
		private string ReadFileFromFTP(string fn)
		{
			try
			{
				// Prepare local archive
				
				string localArchive = Path.Combine(mMultiSettings.ReportLocalPath, fn);
				// Do the file
				LoginFTPServer();
				mFtpManager.PassiveMode = mConfiguration.passiveFtp;
				mFtpManager.OpenDownload(fn, localArchive, false);
				long bytes = 0;
				// Downloads chunk by chunk until DoDownload reports no more bytes.
				do 
				{
					bytes = mFtpManager.DoDownload();
				} 
				while (bytes > 0);
				return localArchive;
			}
			catch (Exception exc)
			{
				throw new Exception(
					String.Format("File {0} not downloaded from {1}", 
						fn, 
						mConfiguration.ftpServer),
					exc);
			}
      finally
      {
        LogoutFTPServer();
      }
		}
		// Read installation params from registry
		private MultiSettings GetMultiSettings()
		{
			MultiSettings s = new MultiSettings();

			// First my own keys for my installation directory
      string regKey = @"SOFTWARE\Ixrano\MultiDataUpdate\";
			RegistryKey rKey = Registry.LocalMachine.OpenSubKey(regKey);
			if (rKey == null)
				throw new Exception("No registry key found" + regKey + ". Repair application.");
			s.StartDir = (string) rKey.GetValue("StartDir");
			rKey.Close();
      // Then CD view keys for database access
      regKey = @"SOFTWARE\Ixrano\MultiCdView\";
			rKey = Registry.LocalMachine.OpenSubKey(regKey);
			if (rKey == null)
				throw new Exception("No registry key found" + regKey + ". Repair application.");
			rKey.Close();

      AServerConfig.Load();

      if (AServerConfig.instance().ConnectTo_SqlServer)
      {
        s.mConnectType = MultiSettings.ConnectType.SqlServer;
        s.SqlServer_Server = AServerConfig.instance().SqlServer_Server;
        s.SqlServer_Database = AServerConfig.instance().SqlServer_Database;
        // Without SSPI, SqlServer_Security stays null.
        if (AServerConfig.instance().SqlServer_Security_SSPI)
          s.SqlServer_Security = "SSPI";
        s.SqlServer_Uid = AServerConfig.instance().SqlServer_Uid;
        s.SqlServer_Pwd = AServerConfig.instance().SqlServer_Pwd;
      }
      else
      {
        s.mConnectType = MultiSettings.ConnectType.JetEngine;
        s.ChassiDataSourcePath = AServerConfig.instance().ChassiDataSourcePath;
        s.CatalogDataSourcePath = AServerConfig.instance().CatalogDataSourcePath;
        s.JetConnectionString = AServerConfig.instance().JetConnectionString;
      }

			s.ReportLocalPath = AServerConfig.instance().ReportLocalPath;
      s.AcceptableDbVersion = ASqlConfig.GetValue("AcceptableDbVersion");
			return s;
		}

    // Locate which database version that is installed, catalog or chassi db
    private string GetDbVersion(bool catalogDb)
    {
      // Uses its own connection and closes it even when the query fails.
      OleDbConnection conn = GetConnection(catalogDb);
      OleDbCommand cmd = new OleDbCommand(mDbVersionQuery, conn);
      object res;
      try
      {
        res = cmd.ExecuteScalar();
      }
      finally
      {
        conn.Close();
      }
      if (res == null)
        throw new Exception("No version is read from the data base");

      string dbVersion = res.ToString();
      return dbVersion;
    }
    // Verify that we can carry on update from FTP catalogs to
    // installed db since their formats must correspond
    public void VerifyDbVersion(bool catalogDb)
    {
      char[] dot = { '.' };
      string[] dbVerFields = null;
      string[] applVerFields = null;
      string dbVersion = string.Empty;
      try
      {
        string acceptable = mMultiSettings.AcceptableDbVersion;
        if (acceptable == null || acceptable == string.Empty)
          throw new Exception("No acceptable version to compare with");
        applVerFields = acceptable.Split(dot);
        dbVersion = GetDbVersion(catalogDb);
        if (dbVersion == null || dbVersion == string.Empty)
          throw new Exception("No db version to compare with");
        dbVerFields = dbVersion.Split(dot);
        if (dbVerFields == null || dbVerFields.Length < 3)
          throw new Exception("Not valid db version " + dbVersion);
        if (applVerFields == null || applVerFields.Length < 3)
          throw new Exception("Not valid application version " + acceptable);
      }
      catch (Exception exc)
      {
        throw new Exception("Failed to compute db version ", exc);
      }
      if (int.Parse(applVerFields[0]) != int.Parse(dbVerFields[0]))
        throw new Exception("Not valid db version " + dbVersion);
      if (int.Parse(applVerFields[1]) != int.Parse(dbVerFields[1]))
        throw new Exception("Not valid db version " + dbVersion);
      // Revision numbers (x.y.z) are assumed to be compatible
    }

    // Found the note where the an app-setting node resides
    private string AppSettingsValue(XmlNode root, string att)
    {
      XmlNode appEntry = root.SelectSingleNode(
        String.Format("appSettings/add[@key='{0}']", att));
      if (appEntry == null)
        throw new Exception(
          String.Format("Unexpected null node for <add> element, key = {0}", att));

      string valueAtt = "value";
      XmlNode value = appEntry.Attributes.GetNamedItem(valueAtt);
      if (value == null)
        throw new Exception(
          String.Format("Unexpected null node for attribute = {0}", valueAtt));

      string valueStr = value.Value;
      return valueStr;
    }

    // Init SQL server connections of the Jet connection factory object
    private void SqlServerConnectionInit()
    {
      Hashtable connObjects = new Hashtable();
      connObjects["SqlServer_Server"] = mMultiSettings.SqlServer_Server;
      connObjects["SqlServer_Database"] = mMultiSettings.SqlServer_Database;
      connObjects["SqlServer_Security"] = mMultiSettings.SqlServer_Security;
      connObjects["SqlServer_Uid"] = mMultiSettings.SqlServer_Uid;
      connObjects["SqlServer_Pwd"] = mMultiSettings.SqlServer_Pwd;

      // Replaces the settings on the shared DBConnectionMgr instance on every GetConnection call.
      DBConnectionMgr conFact = DBConnectionMgr.instance();
      conFact.mGlobalSettings = connObjects;
      conFact.InitConnection(DBConnectionMgr.ConnectionType.SqlServer);

    }
    // Set MS Access connections of the Jet connection factory object
    private void JetEngineConnectionInit()
    {
      Hashtable connObjects = new Hashtable();
      connObjects["ChassiDataSourcePath"] = mMultiSettings.ChassiDataSourcePath;
      connObjects["CatalogDataSourcePath"] = mMultiSettings.CatalogDataSourcePath;
      connObjects["JetConnectionString"] = mMultiSettings.JetConnectionString;

      DBConnectionMgr conFact = DBConnectionMgr.instance();
      conFact.mGlobalSettings = connObjects;
      conFact.InitConnection(DBConnectionMgr.ConnectionType.Access);

    }
    // Return the database connection on one of three different types
    // Always open this connection!
    // If region is not empty, return the Chassi & region MS Access connection
    // else
    // If multiSettings are setup for Sql Server, then for Sql Server
    // if multiSettings are setup for OleDb, then the appropriate OleDb
    private OleDbConnection[] GetConnection(string region)
    {
      OleDbConnection[] cons = null;
      if (mMultiSettings.mConnectType == MultiSettings.ConnectType.SqlServer)
      {
        SqlServerConnectionInit();
        DBConnectionMgr conFact = DBConnectionMgr.instance();
        cons = conFact.GetConnection(DBConnectionMgr.LogicalDatabase.None);
      }
      else if (mMultiSettings.mConnectType == MultiSettings.ConnectType.JetEngine)
      {
        JetEngineConnectionInit();
        DBConnectionMgr conFact = DBConnectionMgr.instance();
        if (region == "IM") // IM region activate Engine Data base
          cons = conFact.GetConnection(DBConnectionMgr.LogicalDatabase.Engine);
        else
        { // Must find out which of the chassi data base corresponds to the region
          OleDbConnection[] conns = conFact.GetConnection(DBConnectionMgr.LogicalDatabase.Vehicle);
          ArrayList conresult = new ArrayList();
          // Each connection is derived from a data source, 
          // Each data source is a file with the same name as the region
          foreach (OleDbConnection con in conns)
          {
            string mdbFile = Path.GetFileNameWithoutExtension(con.DataSource);
            // Extract chassi nn from ChassiNNXX
            string chassiNn = mdbFile.Substring(6, 2);
            if (chassiNn == region)
            {
              conresult.Add(con);
            }
          }
          {
            int i = 0;
            cons = new OleDbConnection[conresult.Count];
            foreach (OleDbConnection con in conresult)
            {
              cons[i++] = con;
            }
          }
        }
      }
      if (cons == null)
        throw new Exception("No connection found for region: " + region
          + " for connection " + mMultiSettings.mConnectType);
      foreach (OleDbConnection con in cons)
      {
        mTrace.write("Opening connect: " + con.DataSource);
        con.Open();
      }
      return cons;
    }
    // catalog == true -> catalog data-base connection
    // catalog == false -> chassi data-base connection
    // Return the database connection on one of three different types
    // Always open this connection! 
    // If multiSettings are setup for Sql Server, then for Sql Server
    // if multiSettings are setup for OleDb, then the appropriate OleDb
    private OleDbConnection GetConnection(bool catalog)
    {
      OleDbConnection cons = null;
      if (mMultiSettings.mConnectType == MultiSettings.ConnectType.SqlServer)
      {
        SqlServerConnectionInit();
        DBConnectionMgr conFact = DBConnectionMgr.instance();
        cons = conFact.GetConnection(DBConnectionMgr.LogicalDatabase.None)[0];
      }
      else if (mMultiSettings.mConnectType == MultiSettings.ConnectType.JetEngine)
      {
        JetEngineConnectionInit();
        DBConnectionMgr conFact = DBConnectionMgr.instance();
        if (catalog)
          cons = conFact.GetConnection(DBConnectionMgr.LogicalDatabase.Catalog)[0];
        else
          cons = conFact.GetConnection(DBConnectionMgr.LogicalDatabase.Chassi)[0];
      }
      if (cons == null)
        throw new Exception(
          "No catalog or chassi data base connection found for connection "
        + mMultiSettings.mConnectType);
      cons.Open();
      return cons;
    }
	}
}
