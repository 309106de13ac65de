/*
 * Describes how SellGLASS.txt is imported. Each text row becomes one INSERT of its PART_NUMBER
 * into GLASS_SELL_PARTS, using a single PartNo parameter that the base class stores by name.
 */
using System.Data.OleDb;

namespace MultiDataUpdate
{
    public class SellGlassReader : TextReader
    {
        public SellGlassReader()
        {
        }
        public override OleDbParameter item()
        {
            return (OleDbParameter)mParameters["PartNo"];
        }
        public override string fileName
        {
            get
            {
                return "SellGLASS.txt";
            }
        }
        public override string parameterName
        {
            get
            {
                return "SELLGLASS_UPDATE_DATE";
            }
        }
        public override string tableName
        {
            get
            {
                return "GLASS_SELL_PARTS";
            }
        }
        public override string makeInsert()
        {
            return "INSERT INTO " + tableName + " (PartNo) VALUES (?)";
        }

        public override void CreateParameters(OleDbParameterCollection parameters)
        {
            OleDbParameter one = null;
            parameters.Clear();

            // Registered under "PartNo" in mParameters so item and SetParameters can reach it. A
            // second call on the same instance would fail because that hashtable entry is never
            // removed.
            one = parameters.Add("@PartNo", OleDbType.VarChar, 7);
            parameter("PartNo", one);

        }
        public override void SetParameters(OleDbParameterCollection parameters)
        {
            // Sets the stored parameter object rather than using the collection argument, so it
            // relies on CreateParameters having run first.
            parameter("PartNo").Value = mRow["PART_NUMBER"];
        }
    }
}
