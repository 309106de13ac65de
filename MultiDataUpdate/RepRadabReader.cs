/*
 * Describes how a supersession text file is loaded into the RADAB_REPLACEMENT table through the
 * TextReader base class. It gives the file, table and update-date parameter names, builds a
 * seven-column INSERT, creates matching OleDb parameters, and copies each row's fields into them.
 */
using System;
using System.Data.OleDb;

namespace MultiDataUpdate {
	/// <summary>
	/// reads text files with 'Repersede' records
	/// </summary>
	public class RepRadabReader : TextReader {

		public RepRadabReader() : base() {}
		/// <summary>
		/// Returns the parameter registered under SupersededPartNo by CreateParameters, so that
		/// method must run first.
		/// </summary>
		public override OleDbParameter item() {
			return (OleDbParameter)mParameters["SupersededPartNo"];
		}

		public override string fileName { get {	return "RepRADAB.txt"; } }
		public override string tableName { get { return "RADAB_REPLACEMENT"; } }
		public override string parameterName { get { return "REPRADAB_UPDATE_DATE"; } }
		/// <summary>
		/// OleDb binds ? placeholders by position, so this column order must match the order of
		/// parameters.Add in CreateParameters.
		/// </summary>
		public override string makeInsert() {
			return String.Format("INSERT INTO {0} ("
				+ "SupersededPartNo, SupersededByPartNo, SupersessionCode, Quant, Remark, SortOrder, PartDescription"
				+ ") VALUES (?, ?, ?, ?, ?, ?, ?)", tableName);
		}
		public override void CreateParameters(OleDbParameterCollection parameters) {
			OleDbParameter oParam = null;
			// Cleared first so the seven parameters added below are the only ones, in placeholder
			// order.
			parameters.Clear();
			oParam = parameters.Add("@SupersededPartNo", OleDbType.Integer); parameter("SupersededPartNo", oParam);
			oParam = parameters.Add("@SupersededByPartNo", OleDbType.Integer); parameter("SupersededByPartNo", oParam);
			oParam = parameters.Add("@SupersessionCode", OleDbType.VarChar, 1); parameter("SupersessionCode", oParam);
			oParam = parameters.Add("@Quant", OleDbType.VarChar, 4); parameter("Quant", oParam);
			oParam = parameters.Add("@Remark", OleDbType.VarChar, 22); parameter("Remark", oParam);
			oParam = parameters.Add("@SortOrder", OleDbType.VarChar, 2); parameter("SortOrder", oParam);
			oParam = parameters.Add("@PartDescription", OleDbType.VarChar, 10); parameter("PartDescription", oParam);
		}
		public override void SetParameters(OleDbParameterCollection parameters) {
			parameter("SupersededPartNo").Value = mRow["SUPPARTNO"];
			parameter("SupersededByPartNo").Value = mRow["SUPBYPARTNO"];
			parameter("SupersessionCode").Value = mRow["SUPCODE"];
			// Only the quantity passes through GetNumber; the other fields are copied as they come
			// from the row.
			parameter("Quant").Value = GetNumber(mRow["QTY"]);
			parameter("Remark").Value = mRow["REMARK"];
			// The sort order comes from the row's FILLER column.
			parameter("SortOrder").Value = mRow["FILLER"];
			parameter("PartDescription").Value = mRow["PARTDESC"];
		}
	}
}
