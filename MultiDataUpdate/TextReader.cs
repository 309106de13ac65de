/*
 * Base class for importing a fixed-width text file row by row. ReadText loads the whole file into
 * a DataTable and calls the updater's Prepare once with this reader. It then sets mRow to each row
 * in turn and calls UpdateDatabase, so subclasses read the current row from mRow. Subclasses
 * supply the file, table and parameter names, the insert text and the parameter setup. The updater
 * must be assigned before ReadText is called.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using System.IO;
using MultiBase.Common;

namespace MultiDataUpdate
{
    public abstract class TextReader
    {
        protected DataSet mDataSet = new DataSet();
        protected Hashtable mParameters = new Hashtable();
        protected DataRow mRow;
        private TraceToFile mTrace;
        private TextFileUpdate mUpdater;

        public abstract OleDbParameter item();
        public abstract void CreateParameters(OleDbParameterCollection parameters);
        public abstract void SetParameters(OleDbParameterCollection parameters);
        public abstract string makeInsert();
        public abstract string fileName {
            get;
        }
        public abstract string tableName {
            get;
        }
        public abstract string parameterName {
            get;
        }
        public TraceToFile trace
        {
            set
            {
                mTrace = value;
            }
        }
        public TextFileUpdate updater
        {
            get { return mUpdater; }
            set
            {
                mUpdater = value;
            }
        }
        protected OleDbParameter parameter(string name)
        {
            return (OleDbParameter)mParameters[name];
        }
        /// <summary>
        /// Hashtable.Add throws on a name that is already registered.
        /// </summary>
        protected void parameter(string name, OleDbParameter par)
        {
            mParameters.Add(name, par);
        }

        public int ReadText(string diskFileName)
        {

            string fileName = Path.GetFileName(diskFileName);
            string path = Path.GetDirectoryName(diskFileName);

            // The Jet text driver treats the folder as the database and the file as a table.
            // HDR=No makes the first line data, and FMT=Fixed reads fixed-width fields.
            string strconn="Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + path+ ";" +
                "Extended Properties='text;HDR=No;FMT=Fixed';";

            DataSet dataSet = new DataSet();
            OleDbConnection conn = new OleDbConnection(strconn);

            OleDbDataAdapter da = new OleDbDataAdapter("select * from " + fileName ,conn);

            // Fill opens and closes the connection itself.
            da.Fill(dataSet);

            DataTable table = dataSet.Tables[0];
            mUpdater.Prepare(this);
            foreach(DataRow dr in table.Rows)
            {
                mRow = dr;
                mUpdater.UpdateDatabase(this);
            }
            // The number of rows read, each of which was passed to the updater.
            return table.Rows.Count;
        }

        /// <summary>
        /// Returns "" for null or any non-string value such as DBNull; otherwise it returns the
        /// string without leading zeros, so "000450" gives "450" and "000" gives "".
        /// </summary>
        protected string GetNumber(object no)
        {
            string num = string.Empty;
            if(no == null)
                return num;
            if(no.GetType() != Type.GetType("System.String"))
                return num;
            return no.ToString().TrimStart(new Char[]{'0'});
        }
    }
}
