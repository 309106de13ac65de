using System;
using System.Data.OleDb;
using MultiBase.Common;

namespace MultiDataUpdate {
	/// <summary>
	/// transfers data from text files to the database
	/// </summary>
	public class TextFileUpdate {

		public TraceToFile trace { set { mTrace = value; } }
		#region Private Data Items
			OleDbConnection mConnection;
			OleDbDataAdapter mDataAdapter;
			TraceToFile mTrace;
		#endregion
		#region Public Methods
		/// <summary>
		/// Construct object and insert and update commands based on OLE DB
		/// </summary>
		/// <param name="conn">open OLE DB connection</param>
		public TextFileUpdate(OleDbConnection conn) {
			mConnection = conn;

			mDataAdapter = new OleDbDataAdapter();
			mDataAdapter.InsertCommand = new OleDbCommand();
			mDataAdapter.InsertCommand.Connection = mConnection;
			mDataAdapter.UpdateCommand = new OleDbCommand();
			mDataAdapter.UpdateCommand.Connection = mConnection;
		}

		/// <summary>
		/// Clean up data adapter
		/// </summary>
		~TextFileUpdate() {
			if (mDataAdapter != null) {
				mDataAdapter.Dispose();
			}
		}

		/// <summary>
		/// Set up the database table 
		/// </summary>
		/// <param name="reader">TextReader providing config info</param>
		public void Prepare(TextReader reader) {
			mDataAdapter.InsertCommand.CommandText = reader.makeInsert();
			reader.CreateParameters(mDataAdapter.InsertCommand.Parameters);
			mDataAdapter.InsertCommand.Prepare();

			// delete everything from the database table
			mDataAdapter.UpdateCommand.CommandText = "DELETE FROM " + reader.tableName;
			mDataAdapter.UpdateCommand.ExecuteNonQuery();
		}

		/// <summary>
		/// Insert a row in the prepared database table
		/// </summary>
		/// <param name="reader">TextReader that has been advanced to a data row</param>
		public void UpdateDatabase(TextReader reader) {

			//Declare and set a variable for holding the contents of the recently
			//run query.
			string sql = String.Empty;

			try {
				//Get the contents of the query so we know what the heck was done
				//when the exception was thrown, if it is.
				sql = mDataAdapter.InsertCommand.CommandText;

				reader.SetParameters(mDataAdapter.InsertCommand.Parameters);
				mDataAdapter.InsertCommand.ExecuteNonQuery();

			} catch (OleDbException oledbx) {

				bool knowError = false;

				//Roll through all the errors that are returned.
				foreach(OleDbError oledbe in oledbx.Errors) { 

					//This code means that the duplicate key was detected in SQL Server
					if(oledbe.NativeError == 2601
						&& oledbe.SQLState == "23000") {
						knowError = true;
						break;
					}


					//This code means that the duplicate key was detected in Access
					if(oledbe.NativeError == (Convert.ToInt32(-105121349))
						&& oledbe.SQLState == "3022") {
						knowError = true;
						break;
					}
				}

				if(knowError) {
					OleDbParameter param1 = reader.item();
					string name = param1.ParameterName;
					string val = param1.Value.ToString();
					string msg = String.Format("Suppressed duplicate in {0} {1} = {2}"
						, reader.tableName
						, name, val);
					mTrace.write(msg);
				}

				//Otherwise, we don't know what the error is, so the exception is rethrown.
				else {  //otherwise rethrow the exception
					throw;
				}

				//Generic exception handler.
			} catch(Exception e) {
				mTrace.write("Failed to treat data Sql: " + sql);
				throw new Exception("Failed to update", e);
			}
		}

		#endregion
	}
}
