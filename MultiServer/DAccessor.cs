/*
 * Runs SELECT queries over OleDb for subclasses through one shared adapter command. A subclass
 * first calls SetCommandText to set the command text and the logical database, optionally
 * extending the text with AddCommandText or ReplaceInCommandText, adds parameters, and then calls
 * one of the GetQuery methods. Those methods ask DConnectionMgr for the connections of that
 * logical database and try them in order, keeping the first one that returns rows. Results come
 * back as an XML string, a DataSet or an open reader, and the helper methods read and write row
 * values as strings.
 */
using System;
using System.Data;
using System.Data.OleDb;

namespace MultiServer
{
	/// <summary>
	/// This class is the base class for accessing SQL database
	/// 
	/// By using its subclasses you can access different destination
	/// SQL databases and tables.
	/// 
	/// It uses ASqlConfig to get the configuration informations (like commands 
	/// text and connection strings) for database access.
	/// </summary>
	/// 
	[System.Runtime.InteropServices.ComVisible(false)]
	public class DAccessor
	{
		[Serializable()]
		public enum SubSystemIndex 
			{PartSection, StandardTime, MenuPricing, TechInfo, WSMInfo, ServiceHandbook, Product, ExhchangePartsInfo, MaintenanceInfo, ACCInfo}
		/// <summary>
		/// Entries line up with SubSystemIndex by position, e.g. Product is the seventh member,
		/// index 6, so ProductName returns "PD"; a new enum member needs its key at the same
		/// position here.
		/// </summary>
		public static string[] SubSystemKey = {"PC", "ST", "MP", "TI", "WSM", "SM", "PD", "SEC", "MAI", "ACC"};

		DConnectionMgr.LogicalDatabase mLogicalDB = DConnectionMgr.LogicalDatabase.None;
		private DService mService = null;
		private OleDbDataAdapter mDataAdapter = null;
		protected OleDbDataAdapter dataAdapter{get{return mDataAdapter;}}
		/// <summary>
		/// Reads through the shared SelectCommand, so added parameters stay until a caller clears
		/// them; SetCommandText replaces only the text and leaves them in place.
		/// </summary>
		protected OleDbParameterCollection parameters{get{return mDataAdapter.SelectCommand.Parameters;}}
		
		/// <summary>
		/// Called for each row change while GetQueryAsXml fills its table, letting a caller inspect
		/// or alter rows as they load.
		/// </summary>
		public DataRowChangeEventHandler onFillDataSet = null;

		public DService service {get{return mService;}set{mService = value;}}
		/// <summary>
		/// language code ex. EN
		/// </summary>
		public string language{get{return mService.language;}}

		/// <summary>
		/// gets the subsystem key of the product information.
		/// </summary>
		public static string ProductName(){return SubSystemKey[(int)SubSystemIndex.Product];}
		public static string PartSectionName(){return SubSystemKey[(int)SubSystemIndex.PartSection];}
		public static string StandardTimeName(){return SubSystemKey[(int)SubSystemIndex.StandardTime];}
		public static string MenuPricingName(){return SubSystemKey[(int)SubSystemIndex.MenuPricing];}
		public static string TechInfoName(){return SubSystemKey[(int)SubSystemIndex.TechInfo];}
		public static string ExhchangePartsInfoName(){return SubSystemKey[(int)SubSystemIndex.ExhchangePartsInfo];}
		public static string ACCInfoName(){return SubSystemKey[(int)SubSystemIndex.ACCInfo];}
		public static string WSMHandbookName(){return SubSystemKey[(int)SubSystemIndex.WSMInfo];}
		public static string ServiceHandbookName(){return SubSystemKey[(int)SubSystemIndex.ServiceHandbook];}
		public static string MaintenanceInfoName(){return SubSystemKey[(int)SubSystemIndex.MaintenanceInfo];}
		protected DConnectionMgr.LogicalDatabase logicalDB{get{return mLogicalDB;} set{mLogicalDB = value;}}

		public DAccessor(DService theService)
		{
			mService = theService;
			mDataAdapter = new OleDbDataAdapter();
			mDataAdapter.SelectCommand = new OleDbCommand();
			onFillDataSet = null;
		}

		/// <summary>
		/// When ASqlConfig has text for the key, that text is the SQL; otherwise a non-empty name
		/// is itself used as SQL. In both cases "{LanguageCode}" becomes the uppercased service
		/// language, e.g. "en" gives "EN". An empty name with no configured text throws
		/// ABaseException.
		/// </summary>
		public void SetCommandText(string propertyName, DConnectionMgr.LogicalDatabase logicalDatabase)
		{
			mLogicalDB = logicalDatabase;

			string query = ASqlConfig.GetValue(propertyName);
			if(query != null && query != string.Empty )
			{
				mDataAdapter.SelectCommand.CommandText = query.Replace("{LanguageCode}",this.language.ToUpper());
			}
			else if(propertyName != String.Empty)
			{
				mDataAdapter.SelectCommand.CommandText = propertyName.Replace("{LanguageCode}",this.language.ToUpper());
			}
			else
			{
				throw new ABaseException("No command text set for propertyName: " + propertyName);
			}
		}

		/// <summary>
		/// Appends after a space, using the same lookup and placeholder rules, and leaves the
		/// logical database unchanged.
		/// </summary>
		public void AddCommandText(string propertyName)
		{
			string query = ASqlConfig.GetValue(propertyName);
			if(query != null && query != string.Empty )
			{
				mDataAdapter.SelectCommand.CommandText += " " + query.Replace("{LanguageCode}",this.language.ToUpper());
			}
			else if(propertyName != String.Empty)
			{
				mDataAdapter.SelectCommand.CommandText += " " + propertyName.Replace("{LanguageCode}",this.language.ToUpper());
			}
			else
			{
				throw new ABaseException("No command text added for propertyName: " + propertyName);
			}
		}

		public void ReplaceInCommandText(string from, string to)
		{
			mDataAdapter.SelectCommand.CommandText = mDataAdapter.SelectCommand.CommandText.Replace(from,to);
		}

		/// <summary>
		/// Executes given query and returns result in xml.
		/// </summary>
		/// <param name="tagname"> root tag name</param>
		/// <returns>xml string</returns>
		public string GetQueryAsXml(string tagname)
		{
			return GetQueryAsXml(tagname, "Table");
		}
		/// <summary>
		/// Executes given query and returns result in xml.
		/// </summary>
		/// <param name="tagname">name of the xml tag, this will be an overall xml tag which contains the result. For example SignalStatusList.</param>
		/// <param name="tableName">name of the dataset table, this will be the xml tag for each row. For Example Status tag.</param>
		/// <returns>xml string</returns>
		public string GetQueryAsXml(string tagname, string tableName)
		{
			// The first connection that yields rows ends the loop, so the result holds rows from
			// one connection only; an empty string means no connection returned rows. Any open or
			// fill error is rethrown wrapped with the command text, and the finally block closes
			// the connection.
			DataSet ds = new DataSet(tagname);
			
			DataTable dt = ds.Tables.Add(tableName);

			dt.RowChanging += new DataRowChangeEventHandler(this.RowChangingEventHandler);

			DConnectionMgr mgr = DConnectionMgr.instance();
			OleDbConnection [] con = mgr.GetConnection(mLogicalDB);
			bool hasData = false;
			for (int i=0; i<con.Length; i++)
			{
				OleDbConnection myConnection = con[i];
				mDataAdapter.SelectCommand.Connection = myConnection;

				try
				{
					myConnection.Open();

					if (mDataAdapter.Fill(dt)>0)
					{
						hasData = true;
						myConnection.Close();
						break;
					}
					myConnection.Close();
				}
				catch ( Exception e  )
				{
					throw new Exception("GetQueryAsXml " + mDataAdapter.SelectCommand.CommandText, e);
				}
				finally
				{
					if (myConnection.State == ConnectionState.Open)
						myConnection.Close();
				}


			}

			if (!hasData)
				return "";

			string result = ds.GetXml();

			// n.b this is a hack to change amp;#861 to #861 !
			string newResult = result.Replace("amp;#","#"); // this corrects string as def above
			return newResult;
		
		}

		public DataSet GetQueryAsDataset(string tagname)
		{
			return GetQueryAsDataset(tagname,"Table");
		}
		/// <summary>
		/// Uses the same connection order as GetQueryAsXml, but fills the DataSet itself and
		/// returns null when no connection returns rows.
		/// </summary>
		public DataSet GetQueryAsDataset(string tagname, string tableName)
		{
			DataSet ds = new DataSet(tagname);
			
			DConnectionMgr mgr = DConnectionMgr.instance();
			OleDbConnection [] con = mgr.GetConnection(mLogicalDB);
			bool hasData = false;
			for (int i=0; i<con.Length; i++)
			{
				OleDbConnection myConnection = con[i];
				mDataAdapter.SelectCommand.Connection = myConnection;

				try
				{
					myConnection.Open();
				}
				catch ( Exception e )
				{
					throw new Exception("GetQueryAsDataset " + mDataAdapter.SelectCommand.CommandText, e);
				}

				try
				{

					if (mDataAdapter.Fill(ds)>0)
					{
						if (tableName.Length > 0)
						{
							// The filled first table takes the caller's name, which then becomes
							// the row element in its XML; an empty name keeps the adapter's
							// default name.
							ds.Tables[0].TableName = tableName;
						}
						hasData = true;
						break;
					}
				}
				catch ( Exception e ) 
				{
					throw new Exception("GetQueryAsDataset " + mDataAdapter.SelectCommand.CommandText, e);
				}
				finally
				{
					if (myConnection.State == ConnectionState.Open)
						myConnection.Close();
				}
			}

			if (!hasData)
				return null;

			return ds;
		}

		/// <summary>
		/// Opens and queries each connection in turn and returns the first reader that has rows,
		/// still open; because of CloseConnection, the caller closes the connection by closing that
		/// reader. Readers without rows are closed, which also closes their connection, and null
		/// means no connection had rows.
		/// </summary>
		public OleDbDataReader GetDataReader(string tagname, string tableName)
		{
			DataSet ds = new DataSet(tagname);
			
			DConnectionMgr mgr = DConnectionMgr.instance();
			OleDbConnection [] con = mgr.GetConnection(mLogicalDB);
			foreach (OleDbConnection myConnection in con)
			{
				OleDbDataReader dr = null;
				OleDbCommand cm;
				myConnection.Open();
				mDataAdapter.SelectCommand.Connection = myConnection;
				cm = mDataAdapter.SelectCommand;
				try
				{
					// closing the reader closes its connection
					dr = cm.ExecuteReader(CommandBehavior.CloseConnection);
				}
				catch
				{
					myConnection.Close();
					throw;
				}
				if(dr.HasRows)
				{
					return dr;
				}
				else if(dr == null || dr.HasRows == false)
				{
					dr.Close();
				}
			}
			return null;
		}


		public void RowChangingEventHandler(object sender, DataRowChangeEventArgs args)
		{
			if (onFillDataSet != null)
				onFillDataSet(sender,args);
		}


		/// <summary>
		/// int.Parse throws FormatException when the value is empty or not numeric.
		/// </summary>
		protected int GetIntValue(DataRow r, string name)
		{
			string val = GetValue(r, name);
			return int.Parse(val);
		}
		/// <summary>
		/// A DBNull value becomes an empty string through ToString; a column name not in the table
		/// makes the indexer throw.
		/// </summary>
		protected string GetValue(DataRow r, string name)
		{
			if(r[name] == null)
				return string.Empty;
			return r[name].ToString();
		}
		/// <summary>
		/// A column missing from the table is skipped silently instead of throwing.
		/// </summary>
		protected void SetValue(DataTable t, DataRow r, string col, string val)
		{
			DataColumn col1 = t.Columns[col];
			if (col1==null)
				return;

			SetValue(r,col1,val);
		}
		protected void SetValue(DataRow r, DataColumn c, string val)
		{
			r[c.Ordinal] = val;
		}


	}
}
