/*
 * Applies parsed vehicle rows, one at a time, to the CHIN_VEHICLE table spread over several
 * regional databases, and keeps CHIN_LOCAL_MODIFICATION in the chassis database in step. The
 * constructor builds one adapter per connection and picks the one that receives new vehicles.
 * UpdateDatabase searches every adapter for the chassis number, updates the row where it is found
 * or otherwise inserts it through the chosen adapter, then rewrites the local modifications. SQL
 * text and parameters are rebuilt on each call from the columns present in the row, always in
 * mVehicleColumns order so that placeholders and parameters line up. Commands run directly, so the
 * connections must already be open.
 */
using System;
using System.Collections;
using System.Data.Common;
using System.Data.OleDb;

namespace MultiDataUpdate
{
	public class VehicleUpdate : IUpdater
	{
		public MultiBase.Common.TraceToFile trace
		{
			set { mTrace = value; }
		}

		public VehicleUpdate( OleDbConnection[] conn, OleDbConnection chassiConn )
		{
			mConnectionList = conn;
			mChassiConnection = chassiConn;

			InitAdapter();
		}

		private void InitAdapter()
		{
			// RowNo is supplied explicitly; UpdateLocalModifications computes it from the current
			// maximum.
			string insertLocalMod = "insert into CHIN_LOCAL_MODIFICATION (RowNo, CHASSISNO, LOC_MOD_NO, LOC_MOD_TEXT) values (?, ?, ?, ?)";

			mChassiDataAdapter = new OleDbDataAdapter();
			mChassiDataAdapter.SelectCommand = new OleDbCommand();
			mChassiDataAdapter.SelectCommand.Connection = mChassiConnection;
			mChassiDataAdapter.SelectCommand.CommandText = "SELECT max(RowNo) FROM CHIN_LOCAL_MODIFICATION";
			mChassiDataAdapter.InsertCommand = new OleDbCommand();
			mChassiDataAdapter.InsertCommand.Connection = mChassiConnection;
			mChassiDataAdapter.InsertCommand.CommandText = insertLocalMod;

			mDataAdapterList = new OleDbDataAdapter[mConnectionList.Length];
			for( int i=0; i<mConnectionList.Length; i++ ) {
				mDataAdapterList[i] = new OleDbDataAdapter();
			}

			// Chooses mHighestRegionAdapter. A SQLOLEDB connection is taken outright. For a data
			// source whose file name starts with Chassi and is longer than eight characters, the
			// text from index 8 is parsed as a number and the largest wins, e.g. ChassiXX12 gives
			// 12, while a non-numeric tail makes int.Parse throw in the constructor. Any other
			// connection also replaces the choice outright, so in those two cases later
			// connections in the list override earlier ones.
			int highestChassiDatabaseNr = -1;
			int index = 0;
			foreach( OleDbDataAdapter adapter in mDataAdapterList ) {
				OleDbConnection connection = mConnectionList[index];
				adapter.SelectCommand = new OleDbCommand();
				adapter.InsertCommand = new OleDbCommand();
				adapter.UpdateCommand = new OleDbCommand();
				adapter.SelectCommand.Connection = connection;
				adapter.InsertCommand.Connection = connection;
				adapter.UpdateCommand.Connection = connection;
				adapter.SelectCommand.CommandText = "SELECT CHASSISNO FROM CHIN_VEHICLE WHERE CHASSISNO = ?";
				index++;

				string dataBase = System.IO.Path.GetFileNameWithoutExtension( connection.DataSource );
				if (connection.Provider == "SQLOLEDB") { // Sql Server
					mHighestRegionAdapter = adapter;
				} else if (dataBase.StartsWith("Chassi") &&
						   dataBase.Length > "ChassiXX".Length) {
					int n = int.Parse(dataBase.Substring(8));
					if( n > highestChassiDatabaseNr ) {
						highestChassiDatabaseNr = n;
						mHighestRegionAdapter = adapter;
					}
				} else {  // Not Sql Server or ChassiXX
					mHighestRegionAdapter = adapter;
				}
			}
		}

		/// <summary>
		/// Expects reader.mValueList to hold the current row's element values keyed by element
		/// name.
		/// </summary>
		public void UpdateDatabase( XmlReader reader )
		{
			string sql = string.Empty;
			string chassiNo = string.Empty;

			try {
				Hashtable itemList = reader.mValueList;
				chassiNo = (string)itemList[mVehicleKey];

				OleDbDataAdapter existingRegionAdapter = null;
				bool existAlready = false;
				// Adapters are queried in array order, and the search stops at the first database
				// that returns the same chassis number text.
				foreach( OleDbDataAdapter adapter in mDataAdapterList ) {
					adapter.SelectCommand.Parameters.Clear();
					adapter.SelectCommand.Parameters.Add("@CHASSISNO", OleDbType.Integer).Value = chassiNo;
					sql = adapter.SelectCommand.CommandText;
					object value = adapter.SelectCommand.ExecuteScalar();
					existAlready = value != null && value.ToString() == chassiNo;
					if( existAlready ) {
						existingRegionAdapter = adapter;
						break;
					}
				}

				if( existAlready ) {
					OleDbCommand updateCmd = existingRegionAdapter.UpdateCommand;
					updateCmd.CommandText = MakeUpdate( itemList );
					sql = updateCmd.CommandText;
					updateCmd.Parameters.Clear();
					AddColumnParameters( updateCmd, itemList );
					// OLE DB placeholders are positional, so the key is added after the column
					// parameters to match the trailing WHERE CHASSISNO = ?.
					updateCmd.Parameters.Add("@" + mVehicleKey, OleDbType.Integer).Value = chassiNo;
					updateCmd.ExecuteNonQuery();
					UpdateLocalModifications( itemList, true );
				}
				else {
					OleDbCommand insertCmd = mHighestRegionAdapter.InsertCommand;
					insertCmd.CommandText = MakeInsert( itemList );
					sql = insertCmd.CommandText;
					insertCmd.Parameters.Clear();
					// For the insert the key comes first, matching the leading CHASSISNO column in
					// MakeInsert.
					insertCmd.Parameters.Add("@" + mVehicleKey, OleDbType.Integer).Value = chassiNo;
					AddColumnParameters( insertCmd, itemList );
					insertCmd.ExecuteNonQuery();
					UpdateLocalModifications( itemList, false );
				}
			}
			catch( Exception ex ) {
				// The last SQL text reached is traced before the failure is rethrown wrapped.
				mTrace.write( "Faild to treat: " + chassiNo + " Sql: " + sql );
				throw new Exception( "Failed to update", ex );
			}
		}

		/// <summary>
		/// Runs on the chassis connection. For an updated vehicle the old modification rows are
		/// deleted first; then, if the row has LOCAL_MODIFICATION_STRING, each non-empty line
		/// becomes one row. RowNo continues from the table's current maximum and LOC_MOD_NO
		/// restarts at 1, e.g. with maximum 40 and text A, blank line, B, the rows 41/1/A and
		/// 42/2/B are inserted.
		/// </summary>
		private void UpdateLocalModifications( Hashtable  itemList, bool removeFirst )
		{
			try {
				string chassiNo = itemList["CHASSISNO"].ToString();

				if( removeFirst ) {
					OleDbCommand delCmd = new OleDbCommand( "delete from CHIN_LOCAL_MODIFICATION where chassisno = ?", mChassiConnection );
					delCmd.Parameters.Add( new OleDbParameter("chassisno", OleDbType.Integer ) ).Value = chassiNo;
					delCmd.ExecuteNonQuery();
				}

				if( itemList["LOCAL_MODIFICATION_STRING"] == null ) {
					return;
				}

				string nr = mChassiDataAdapter.SelectCommand.ExecuteScalar().ToString();
				// An empty table gives a null maximum whose text is empty, and that is treated as
				// 0.
				int rowNr = int.Parse( nr == "" ? "0" : nr );

				string locMods = itemList["LOCAL_MODIFICATION_STRING"].ToString();
				string[] tokens = locMods.Trim().Split('\n');

				OleDbCommand cmd = mChassiDataAdapter.InsertCommand;

				int locModNr = 1;
				foreach( string token in tokens ) {
					if( token != string.Empty ) {
						cmd.Parameters.Clear();
						cmd.Parameters.Add( new OleDbParameter("RowNo", OleDbType.Integer ) ).Value = ++rowNr;
						cmd.Parameters.Add( new OleDbParameter("CHASSISNO", OleDbType.Integer) ).Value = chassiNo;
						cmd.Parameters.Add( new OleDbParameter("LOC_MOD_NO", OleDbType.Integer) ).Value = locModNr++;
						cmd.Parameters.Add( new OleDbParameter("LOC_MOD_TEXT", OleDbType.VarChar ) ).Value = token;
						cmd.ExecuteNonQuery();
					}
				}
			}
			catch( Exception e ) {
				throw new Exception( "Failed to update local_modifications", e );
			}
		}

		/// <summary>
		/// Adds parameters in mVehicleColumns order and skips absent columns exactly as MakeUpdate
		/// and MakeInsert do, so counts and positions match their placeholders.
		/// </summary>
		private void AddColumnParameters( OleDbCommand cmd, Hashtable itemList )
		{
			foreach( string column in mVehicleColumns ) { 
				if(!itemList.ContainsKey(column) ) {
					continue;
				}
				string value = (string)itemList[column];

				if( column == mEqStringColumn ) {
					// Every occurrence of FPC- is removed from the equipment string before it is
					// stored.
					value = value.Replace( "FPC-", "" );
				}

				bool isTimeStamp = false;
				foreach( string timestampColumn in mVehicleTimeColumns ) {
					if( column == timestampColumn ) {
						isTimeStamp = true;
					}
				}

				if( isTimeStamp ) {
					// A value shorter than ten characters makes Substring throw.
					value = value.Substring( 0, 10 );  // YYYY-MM-DD
				}

				cmd.Parameters.Add( "@" + column, OleDbType.VarChar ).Value = value;
			}
		}

		/// <summary>
		/// Example: a row with PRU and VIN gives UPDATE CHIN_VEHICLE SET PRU = ?, VIN = ? WHERE
		/// CHASSISNO = ?.
		/// </summary>
		private string MakeUpdate( Hashtable itemList )
		{
			string sql = "UPDATE CHIN_VEHICLE SET ";
			bool first = true;
			foreach( string column in mVehicleColumns ) { 
				if(!itemList.ContainsKey(column) ) {
					continue;
				}

				if( first ) {
					sql += column + " = ?";
					first = false;
				} else {
					sql += ", " + column + " = ?";
				}
			}

			sql += " WHERE " + mVehicleKey + " = ?";

			return sql;
		}

		/// <summary>
		/// Example: a row with PRU gives INSERT INTO CHIN_VEHICLE (CHASSISNO, PRU)VALUES (?, ?).
		/// </summary>
		private string MakeInsert( Hashtable itemList )
		{
			string sql = "INSERT INTO CHIN_VEHICLE (" + mVehicleKey;
			string values = "VALUES (?";
			foreach( string column in mVehicleColumns ) { 
				if(!itemList.ContainsKey(column) ) {
					continue;
				}
	
				sql += ", " + column;
				values += ", ?";
			}
			sql += ")";
			values += ")";

			sql = sql + values;

			return sql;
		}

		private OleDbConnection[] mConnectionList;
		private OleDbDataAdapter[] mDataAdapterList;
		private OleDbDataAdapter mHighestRegionAdapter;

		private OleDbConnection mChassiConnection;
		private OleDbDataAdapter mChassiDataAdapter;
		
		private MultiBase.Common.TraceToFile mTrace = null;

		private static string mEqStringColumn = "EQUIPMENT_STR";
		private static string mVehicleKey = "CHASSISNO";
		/// <summary>
		/// The order of this list fixes the order of SQL columns and parameters; row keys not
		/// listed here are ignored.
		/// </summary>
		private static string[] mVehicleColumns = {
													 "PRD_CLS",
													 "DEV_STAGE",
													 "ORDER_TYPE",
													 "PRU",
													 "VALID_DATE",
													 "DEL_DATE",
													 "INV_DATE",
													 "NATION_CDE",
													 "ORG_AXLGR_NO",
													 "CUR_AXLGR_NO",
													 "ORG_SND_AXLGR_NO",
													 "CUR_SND_AXLGR_NO",
													 "ORG_GEARBX_NO",
													 "CUR_GEARBX_NO",
													 "ORG_CAB_NO",
													 "CUR_CAB_NO",
													 "ORG_ENG_NO",
													 "CUR_ENG_NO",
													 "ORG_FRAXLGR_NO",
													 "CUR_FRAXLGR_NO",
													 "INJECTPMP_NO",
													 "STEERGR_NO",
													 "STEERKEY_NO",
													 "HDL_ECONO",
													 "EQUIPMENT_STR",
													 "CHASSI_TYPE",
													 "ORDERNO",
													 "INV_IMP_NO",
													 "DEL_IMP_NO",
													 "DEL_MODE",
													 "DEALER_NO",
													 "FACT_WARR",
													 "VEH_TYPE",
													 "BODYWORK",
													 "OPERATION",
													 "GTW_IN_TON",
													 "FFU_NO",
													 "VIN",
													 "STATUS",
													 "AXLGR_SND_TYPE",
													 "FRAXLGR_TYPE",
													 "ORG_STEERGR_NO",
													 "CUR_FTH_WHEEL_NO",
													 "ORG_AIRCL_SUPPL",
													 "CUR_AIRCL_SUPPL",
													 "ORG_GEARBX_TYPE",
													 "CUR_GEARBX_TYPE",
													 "ORG_AXLGR_TYPE",
													 "CUR_AXLGR_TYPE",
													 "ORG_AXLGR_RATIO",
													 "CUR_AXLGR_RATIO",
													 "ORG_ALT_MANUFACT",
													 "CUR_ALT_MANUFACT",
													 "ORG_ALT_CHARGE",
													 "CUR_ALT_CHARGE",
													 "ORG_ENG_TYPE",
													 "CUR_ENG_TYPE",
													 "ORG_ENG_DESC",
													 "CUR_ENG_DESC",
													 "ORG_EXT_BODYBUILD",
													 "CUR_EXT_BODYBUILD",
													 "EXT_BODYBUILD_NO",
													 "ORG_FTH_WHEEL_NO",
													 "END_WARRANTY",
													 "CUST_EQP_BUS",
													 "SUPPRESS_EQUIPMENT_STR",
													 "CUR_ENG_MOUNT_DAT",
													 "END_ASSEMBLY_DATE",
													 "ORG_TIPPER_BODY_NO",
													 "CUR_TIPPER_BODY_NO"
												 };
		/// <summary>
		/// Values in these columns are cut to their first ten characters, the date part, before
		/// binding.
		/// </summary>
		private static string[] mVehicleTimeColumns = {
														 "VALID_DATE",
														 "INV_DATE",
														 "END_WARRANTY",
														 "DEL_DATE",
														 "TIMESTAMP",
														 "END_ASSEMBLY_DATE"
													 };
	}
}
