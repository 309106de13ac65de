/*
 * Supplies the file name, target table, update-date parameter name and single-column insert for
 * loading RADAB sell part numbers, binding each row's PART_NUMBER to PartNo.
 */
using System.Data.Common;
using System.Data.OleDb;

namespace MultiDataUpdate
{
	public class SellRadabReader : TextReader
	{
		public SellRadabReader()
		{
			// empty
		}

		public override OleDbParameter item()
		{
			return (OleDbParameter)mParameters["PartNo"];
		}

		public override string fileName
		{
			get { return "SellRADAB.txt"; }
		}

		public override string tableName
		{
			get { return "RADAB_SELL_PARTS"; }
		}

		public override string parameterName
		{
			get { return "SELLRADAB_UPDATE_DATE"; }
		}

		public override string makeInsert()
		{
			return "INSERT INTO " + this.tableName + " (PartNo) VALUES (?)";
		}

		public override void CreateParameters( OleDbParameterCollection parameters )
		{
			OleDbParameter param = null;

			parameters.Clear();

			// One positional VarChar parameter of size 7, matching the single ? in makeInsert,
			// registered under PartNo, the name item and SetParameters look it up by.
			param = parameters.Add("@PartNo", OleDbType.VarChar, 7);
			parameter( "PartNo", param );
		}

		public override void SetParameters( OleDbParameterCollection parameters )
		{
			parameter( "PartNo" ).Value = mRow["PART_NUMBER"];
		}

	}
}
