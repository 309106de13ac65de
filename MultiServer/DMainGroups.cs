/*
 * Data accessor for catalog lookups. Each method selects a named command from the Catalog logical
 * database with SetCommandText, may set parameters or append SQL, and runs it through the
 * DAccessor base to get XML or a DataSet. GetLanguages and GetMultiProParams also fill the font
 * and parameter tables kept in ASession's session state.
 */
using System;
using System.Data.OleDb;
using System.Data;
using System.Collections;

namespace MultiServer
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public class DMainGroups:DAccessor
	{
		#region Constructor
		public DMainGroups(DService service) : base(service){}

		#endregion Constructor 
        
		#region methods
		public string GetMainGroups()
		{
            SetCommandText("DMainGroups.GetMainGroups", DConnectionMgr.LogicalDatabase.Catalog);
			return GetQueryAsXml("Maingroups", "Maingroup");
		}


		public string GetSubGroups(string mGrpId)
		{
            SetCommandText("DMainGroups.GetSubGroups", DConnectionMgr.LogicalDatabase.Catalog);
			// Clears any parameters left on the select command before adding the main group
			// number. That number is passed as the string given and bound with the Integer type.
			dataAdapter.SelectCommand.Parameters.Clear();
			dataAdapter.SelectCommand.Parameters.Add("@MAINGROUP_NR", OleDbType.Integer).Value = mGrpId;
			string strSubGrps = GetQueryAsXml("Subgroups", "Subgroup");

			return strSubGrps;
		}

        
		public string GetACCMainGroups()
		{
            SetCommandText("DMainGroups.GetACCMainGroups", DConnectionMgr.LogicalDatabase.Catalog);

			return GetQueryAsXml("Maingroups", "Maingroup");
		}


		public string GetValidMainGroupsInfo()
		{
            SetCommandText("DMainGroups.GetValidMainGroupsInfo", DConnectionMgr.LogicalDatabase.Catalog);

			return GetQueryAsXml("Maingroups", "Maingroup");
		}


		public string GetLanguages()
		{
			SetCommandText("DMainGroups.GetLanguages", DConnectionMgr.LogicalDatabase.Catalog);
			dataAdapter.SelectCommand.Parameters.Clear();
			
			DataSet dataSet =  GetQueryAsDataset("Languages", "Language");
			// Returns an empty string, not XML, when the query gives no DataSet.
			if ( dataSet == null )
				return (String) "";

			ASession session = ASession.instance();
			 // The font table is filled only when the session has none, so later calls return the
			 // XML without refreshing it. Rows with an empty FONT are skipped. Keys are
			 // upper-cased language codes, so two codes that differ only in case make
			 // SortedList.Add throw on the duplicate.
			 if (session.fontTable == null)
			{
				session.fontTable = new SortedList();

				DataTable lDataTable = dataSet.Tables[0];
				DataRowCollection lDataRows = lDataTable.Rows;
				foreach ( DataRow lDataRow in lDataRows )
				{
					if ( lDataRow["FONT"].ToString() != string.Empty )
					{
						session.fontTable.Add( lDataRow["LANGUAGE_CODE"].ToString().ToUpper(),  lDataRow["FONT"].ToString() );
					}
				}
			}
			return dataSet.GetXml();
		}


        public void GetMultiProParams()
        {
            SetCommandText("DMainGroups.GetMultiProParams", DConnectionMgr.LogicalDatabase.Catalog);

            DataSet dataSet = GetQueryAsDataset("ResultList", "ResultRow");
            if (dataSet == null) 
                return;					

            DataTable lDataTable = dataSet.Tables[0];
            DataRowCollection lDataRows = lDataTable.Rows;

            ASession session = ASession.instance();
            // The parameter table is replaced on every call and keyed by the item column, so a
            // repeated item makes Add throw.
            session.proParamsTable = new SortedList();

            foreach (DataRow lDataRow in lDataRows)
            {
                session.proParamsTable.Add(lDataRow["item"].ToString(), lDataRow["text"].ToString() );
            }
        }


        public string GetValidInformationTypesInfo()
        {
            SetCommandText("DMainGroups.GetValidInformationTypesInfo", DConnectionMgr.LogicalDatabase.Catalog);

            string validInfoTypes = GetQueryAsXml("ValidInfoTypeList", "ValidInfoTypeRow");

            SetCommandText("DMainGroups.Get_Wings_ValidInformationTypesInfo", DConnectionMgr.LogicalDatabase.Catalog);

            string wingsValidInfoTypes = GetQueryAsXml("Wings_ValidInfoTypeList", "Wings_ValidInfoTypeRow");

            // Both results are placed, in order, inside one VALID_INFO element.
            return string.Concat("<VALID_INFO>", validInfoTypes, wingsValidInfoTypes, "</VALID_INFO>");
        }


        public string GetWebLinks(bool authorized)
        {
            SetCommandText("DMainGroups.GetWebLinks", DConnectionMgr.LogicalDatabase.Catalog);
            // The filter is appended before the ordering, so the WHERE clause comes ahead of ORDER
            // BY. Callers who are not authorized get only links whose Authorized value is 0.
            if ( !authorized )
            {
                AddCommandText("WHERE Authorized = 0");
            }
            AddCommandText("ORDER BY SortOrder");
			string strRet = GetQueryAsXml("WebLinks", "LinkItem");
			return strRet;
		}

		#endregion methods

	}//EoC 
}
