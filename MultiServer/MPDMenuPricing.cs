/*
 * Builds XML for the menu-pricing views. It runs named catalog queries through the inherited data
 * adapter. When the service filter is active, it deletes rows that fail the section, market,
 * serial-number or order-exclusion checks before GetXml writes the DataSet out. Every query method
 * replaces the command text and clears and refills the shared SelectCommand parameters, so calls
 * run one after another and each result must be captured before the next query starts.
 * GetMenuPricing puts the section XML and the outputs of GetPartRows and GetTimeRows inside one
 * SECTIONS element, while GetMenuPricings repeats the section-only variant over parallel arrays.
 * Order-exclusion lists are cached in the session per ECO number, so they are read from the
 * database once per ECO.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Collections;
using System.Xml;
using System.Text.RegularExpressions;
using MultiBase;
using System.Runtime.InteropServices;

// SuffixSleuth classes
using SSSleuth = SSSleuthDotNet.SSSleuth;
using SSS32 = SSS32DotNet.SSS32;

namespace MultiServer
{
	/// <summary>
	/// The service passed to the constructor supplies the filter flag, the search expression, the
	/// serial filter data and the validity tables used by every filtering step below.
	/// </summary>
	[ComVisible(false)]
	public class MPDMenuPricing : DAccessor
	{

		///**
		// * Constructor
		// */

        public MPDMenuPricing(DService service)
            : base(service)
        {
		}

		///**
		// * Gets the data for maingroup
		// */

		public string GetMaingroupNav(string maingroupNo)
		{
			SetCommandText("MPDMenuPricing.GetMaingroupNavQuery", DConnectionMgr.LogicalDatabase.Catalog);

			// Parameters are cleared first because the adapter is shared by every query method
			// here, and OleDb binds parameters by position, so leftovers from an earlier query
			// would shift the bindings.
			dataAdapter.SelectCommand.Parameters.Clear();

			// The main group is bound as Char, unlike the Integer parameters used elsewhere in
			// this class, so the caller's string is passed as is.
			dataAdapter.SelectCommand.Parameters.Add("@MAINGROUP_NR", OleDbType.Char).Value = maingroupNo;

			DataSet dataSet = GetQueryAsDataset("Navigator", "Section");
			// A null DataSet gives the caller an empty string, not an empty XML element.
			if (dataSet == null)
				return string.Empty;

			if ( service.filterActive)
			{
				SortedList validSections = service.makeValidSectionTable(maingroupNo);

				// Process Section table
				DataTable sectionTable = dataSet.Tables[0]; 
				DataRowCollection sectionRows = sectionTable.Rows ;
				foreach(DataRow sectionRow in sectionRows)
				{
					// The key is a two-digit main group, a two-digit subgroup and a four-digit
					// section, e.g. MGRP 3, SGRP 12 and MPID 45 give "03120045". The validity
					// table is looked up with this exact format. Convert.ToInt32 throws on an
					// empty or non-numeric column.
					string maingroupNo_section = string.Format("{0:D2}", Convert.ToInt32(sectionRow ["MGRP"].ToString()));
					string subGroupNo_section = string.Format("{0:D2}", Convert.ToInt32(sectionRow ["SGRP"].ToString()));
					string sectionNo = string.Format("{0:D4}", Convert.ToInt32(sectionRow ["MPID"].ToString()));
					string indexDummy = maingroupNo_section + subGroupNo_section + sectionNo;
					// Deleted rows are left out of the XML that GetXml returns.
					if ( ! validSections.ContainsKey(indexDummy))
						sectionRow.Delete();
				}
			}

			return dataSet.GetXml();
		}

		public string GetMenuPricing(string maingroupNo, string subgroupNo, string mpId)
		{
			SetCommandText("MPDMenuPricing.GetMenuPricing", DConnectionMgr.LogicalDatabase.Catalog);

			dataAdapter.SelectCommand.Parameters.Clear();

			// The parameters are typed Integer but receive the caller's strings, which are
			// converted when the command executes.
			dataAdapter.SelectCommand.Parameters.Add("@MAINGROUP_NR", OleDbType.Integer).Value = maingroupNo;
			dataAdapter.SelectCommand.Parameters.Add("@SUBGROUP_NR", OleDbType.Integer).Value = subgroupNo;
			dataAdapter.SelectCommand.Parameters.Add("@MPID", OleDbType.Integer).Value = mpId;

			string dataText = GetQueryAsXml("MP", "Section");
			// An empty result is replaced by an empty Section element, so the parsing below still
			// finds a first child.
			if (dataText == string.Empty)
				dataText = "<MP><Section/></MP>";

			// These helpers run only after dataText is captured, because they overwrite the shared
			// command text and parameters. The parts XML comes before the times XML in the result.
			string rowText = GetPartRows(maingroupNo, subgroupNo, mpId);
			string rowText2 = GetTimeRows(maingroupNo, subgroupNo, mpId);

			// split <MP> node to <Section> node and add to <SECTIONS>
			XmlDocument doc = new System.Xml.XmlDocument();
			doc.LoadXml(dataText);
			XmlNode mpNode = doc.DocumentElement;
			// Only the first child of the MP root is kept, so the MP wrapper is dropped and any
			// further elements under it are discarded.
			XmlNode sectionNode = mpNode.FirstChild;

			// The row XML strings are appended as raw text; an empty string from a helper adds
			// nothing.
			string combined = "<SECTIONS>" + sectionNode.OuterXml + rowText + rowText2 + "</SECTIONS>";

			return combined;
		}

		/// <summary>
		/// The three arrays are read in parallel, so element i of each forms one request; timeNo is
		/// passed as the mpId argument.
		/// </summary>
		public string GetMenuPricings(string[] maingroupNo, string[] subgroupNo, string[] timeNo)
		{
			string data = "<LIST>";

			int arraylen = maingroupNo.Length;
			
			// Unequal lengths or empty arrays give an empty LIST element instead of a partial
			// list.
			if (arraylen != subgroupNo.Length || arraylen != timeNo.Length || arraylen == 0 )
			{
				return "<LIST/>";
			}
					
			for (int i = 0; i < arraylen; i++)
			{
				// Each element reruns the section query, one round trip per element. Part and time
				// rows are not included in this list.
				data += GetSingleMenuPricing(maingroupNo[i],subgroupNo[i],timeNo[i]);
			}
			
			return data + "</LIST>";
		}
		
		/// <summary>
		/// Uses the same query and the same XML reshaping as GetMenuPricing, but without part and
		/// time rows.
		/// </summary>
		public string GetSingleMenuPricing(string maingroupNo, string subgroupNo, string mpId)
		{
			SetCommandText("MPDMenuPricing.GetMenuPricing", DConnectionMgr.LogicalDatabase.Catalog);

			dataAdapter.SelectCommand.Parameters.Clear();

			dataAdapter.SelectCommand.Parameters.Add("@MAINGROUP_NR", OleDbType.Integer).Value = maingroupNo;
			dataAdapter.SelectCommand.Parameters.Add("@SUBGROUP_NR", OleDbType.Integer).Value = subgroupNo;
			dataAdapter.SelectCommand.Parameters.Add("@MPID", OleDbType.Integer).Value = mpId;

			string dataText = GetQueryAsXml("MP", "Section");
			if (dataText == string.Empty)
				dataText = "<MP><Section/></MP>";

			// split <MP> node to <Section> node and add to <SECTIONS>
			XmlDocument doc = new System.Xml.XmlDocument();
			doc.LoadXml(dataText);
			XmlNode mpNode = doc.DocumentElement;
			XmlNode sectionNode = mpNode.FirstChild;

			string combined = "<SECTIONS>" + sectionNode.OuterXml + "</SECTIONS>";

			return combined;
		}

		public string GetPartRows(string maingroupNo, string subGroupNo, string mpId)
		{
			// The search expression is read before any query runs; the part validity check uses it
			// later.
			string searchString = service.expression;

			SetCommandText("MPDMenuPricing.GetMenuPricingParts", DConnectionMgr.LogicalDatabase.Catalog);

			dataAdapter.SelectCommand.Parameters.Clear();

			dataAdapter.SelectCommand.Parameters.Add("@MP_MAINGRPNO", OleDbType.Integer).Value = maingroupNo;
			dataAdapter.SelectCommand.Parameters.Add("@MP_SUBGRPNO", OleDbType.Integer).Value = subGroupNo;
			dataAdapter.SelectCommand.Parameters.Add("@MP_ID", OleDbType.Integer).Value = mpId;

			ASession aSession = ASession.instance();
			// Market "SLA" reads part numbers from the glass table. Every other market value, null
			// included, uses the radab table.
			if ( aSession.userMarket == "SLA")
			// glass part no
				ReplaceInCommandText("{SELL_PARTS_TABLE}", "GLASS_SELL_PARTS");
			else // radab part no
				ReplaceInCommandText("{SELL_PARTS_TABLE}", "RADAB_SELL_PARTS");

			// The ORDER BY uses each engine's own substring function. For any other connection
			// type, no ordering clause is added.
			if ( DConnectionMgr.instance().connectionType == DConnectionMgr.ConnectionType.Access)
				AddCommandText(" ORDER BY LEFT(SRD.TEXTVALUE, 25), SR.PART_NR");
			else if ( DConnectionMgr.instance().connectionType == DConnectionMgr.ConnectionType.SqlServer)
				AddCommandText(" ORDER BY SUBSTRING(SRD.TEXTVALUE, 1, 25), SR.PART_NR");

			DataSet dataSet = GetQueryAsDataset("ROWS", "SR");
			if (dataSet == null)
				return string.Empty;

			// Exclusion lists are loaded only when filtering is on and an ECO number is set. The
			// second pass tests the same condition before it reads them.
			if ( service.filterActive && aSession.mMultiSession.ecoNo > 0)
				FillSOrderExcludeLists();

			PDASerNoMatcher serialMatcher = new PDASerNoMatcher();
			string category = service.getSerialFilterData("PRD_CLS");
			// Product class "E" passes false as the matcher's third argument; every other class,
			// empty included, passes true.
			bool nrLimitsMatchPattern = (category != "E");

			// Process section rows
			DataTable sectionRowTable = dataSet.Tables[0];
			DataRowCollection sectionRowRows = sectionRowTable.Rows;
			
			// Holds each distinct quantity:part pair once. In the second pass, the first surviving
			// row with a pair removes that pair, and any later row with the same pair is deleted
			// as a duplicate.
			SortedList allPartsList = new SortedList();
			int nrOfMenuRows = sectionRowRows.Count;
			string [] menuDataStrings = new string[nrOfMenuRows];
			string [] menuTaggs = new string[nrOfMenuRows];
			int ixMenuStrings = 0;

			// First time run make filename search-list, using only part nr
			foreach( DataRow sectionRowRow in sectionRowRows)
			{
				string maingroupNo_section = string.Format("{0:D2}", Convert.ToInt32(sectionRowRow ["MAINGROUP_NR"].ToString()));
				string subGroupNo_section = string.Format("{0:D2}", Convert.ToInt32(sectionRowRow ["SUBGROUP_NR"].ToString()));
				string sectionNo_section = string.Format("{0:D4}", Convert.ToInt32(sectionRowRow ["SECTION_NR"].ToString()));
				string indexDummy_section = maingroupNo_section + subGroupNo_section + sectionNo_section;

				// Quantity falls back from QTY through QUANT_A to QUANT_D and then to "1". For
				// example, an empty QTY and QUANT_A with QUANT_B "2" give "2". The second pass
				// repeats this chain so that its keys match.
				string quant = sectionRowRow ["QTY"].ToString();
				if (quant == "")
					quant =  sectionRowRow ["QUANT_A"].ToString();
				if (quant == "")
					quant =  sectionRowRow ["QUANT_B"].ToString();
				if (quant == "")
					quant =  sectionRowRow ["QUANT_C"].ToString();
				if (quant == "")
					quant =  sectionRowRow ["QUANT_D"].ToString();
				if (quant == "")
					quant = "1";

				string partNo = sectionRowRow ["PART_NR"].ToString();
				string quantPart = quant + ":" + partNo;

				// The key joins the section key, quantity and part number with colons, e.g.
				// section 03120045, quantity 2 and part 123 give "03120045:2:123".
				string ditto = indexDummy_section + ":" + quant + ":" + partNo;

				// save for later use so we dont need to use in/exist query the same way again
				menuDataStrings[ixMenuStrings] = ditto;
				// Tags are stored at the same index as their key, so the validity check can pair
				// each row's key with its tags.
				string taggs = sectionRowRow["MultiTagg"].ToString();
				menuTaggs[ixMenuStrings] = taggs;

				ixMenuStrings++;

				if ( ! allPartsList.ContainsKey(quantPart))
					allPartsList.Add(quantPart, null);
			}

			{ // valid part list
				// validPartList stays null when filtering is off. Each later use tests
				// filterActive first, so ContainsKey is never reached on null.
				SortedList validPartList = null;
				if ( service.filterActive)
					validPartList = service.makeValidSectionTable(searchString, menuDataStrings, menuTaggs);

				// Second time run filter out invalid part no and quantity
				foreach( DataRow sectionRowRow in sectionRowRows)
				{
					string maingroupNo_section = string.Format("{0:D2}", Convert.ToInt32(sectionRowRow ["MAINGROUP_NR"].ToString()));
					string subGroupNo_section = string.Format("{0:D2}", Convert.ToInt32(sectionRowRow ["SUBGROUP_NR"].ToString()));
					string sectionNo_section = string.Format("{0:D4}", Convert.ToInt32(sectionRowRow ["SECTION_NR"].ToString()));
					string indexDummy_section = maingroupNo_section + subGroupNo_section + sectionNo_section;
				
					// Consult only orders provided this type of filtering is active
					string pDBPartNo = sectionRowRow ["PART_NR"].ToString();

					// If the whole section is excluded for the current ECO, every row of it is
					// dropped. The cast expects the cached entry that FillSOrderExcludeSectionList
					// stores, which is a SortedList.
					if ( service.filterActive && aSession.mMultiSession.ecoNo > 0 && aSession.mMultiSession.sOrderExcludedSections[aSession.mMultiSession.ecoNo] != null &&
						( (SortedList)aSession.mMultiSession.sOrderExcludedSections[aSession.mMultiSession.ecoNo] ).ContainsKey(indexDummy_section))
						sectionRowRow.Delete();
					else
					{
						// The row-level key appends the raw SECTION_ROW_NR to the section key,
						// e.g. "03120045:7". It must match the key format built in
						// FillSOrderExcludeSectionRowList.
						string indexExtended = indexDummy_section + ":" + sectionRowRow ["SECTION_ROW_NR"].ToString();
						if ( service.filterActive && aSession.mMultiSession.ecoNo > 0 && aSession.mMultiSession.sOrderExcludedSectionRows[aSession.mMultiSession.ecoNo] != null &&
							( (SortedList)aSession.mMultiSession.sOrderExcludedSectionRows[aSession.mMultiSession.ecoNo] ).ContainsKey(indexExtended))
							sectionRowRow.Delete();
						else
						{
							string quant = sectionRowRow ["QTY"].ToString();
							if (quant == "")
							{
								quant =  sectionRowRow ["QUANT_A"].ToString();
								if (quant == "")
									quant =  sectionRowRow ["QUANT_B"].ToString();
								if (quant == "")
									quant =  sectionRowRow ["QUANT_C"].ToString();
								if (quant == "")
									quant =  sectionRowRow ["QUANT_D"].ToString();
							}
							if (quant == "")
								quant = "1";
							
							string partNo = sectionRowRow ["PART_NR"].ToString();

							string quantPart = quant + ":" + partNo;

							string theDitto = indexDummy_section + ":" + quant + ":" + partNo;

							// Rows whose section:quantity:part key the service did not accept are
							// dropped.
							if (service.filterActive && ! validPartList.ContainsKey(theDitto))
								sectionRowRow.Delete();
							else // so far so good 
							{
								///**
								// * Match serial nr patterns
								// */
								// Remove row if non-match
								if (service.filterActive && GetValue(sectionRowRow, "SerialLimitAsText") == string.Empty)
								{
									// The SR_LIM limits are tested only when SerialLimitAsText is
									// empty for this row.
									string[] nrLimitArray = 
								{
									GetValue(sectionRowRow, "SR_LIM1"), GetValue(sectionRowRow, "SR_LIM2"),
									GetValue(sectionRowRow, "SR_LIM3"), GetValue(sectionRowRow, "SR_LIM4"), 
									GetValue(sectionRowRow, "SR_LIM5"), GetValue(sectionRowRow, "SR_LIM6"), 
									GetValue(sectionRowRow, "SR_LIM7"), GetValue(sectionRowRow, "SR_LIM8")
								};
									if ( ! serialMatcher.Match(nrLimitArray, service.serialFilterData, nrLimitsMatchPattern))
									{
										sectionRowRow.Delete();
										// continue skips the later checks and the duplicate
										// bookkeeping, so a deleted row never uses up a
										// quantity:part pair.
										continue;
									}
								}

								if ( service.filterActive)
								{
									// Verify if we have a valid marketversion for this section
									SortedList partSectionPpgMarketValid = service.makeValidSectionTable(PartSectionName(), maingroupNo_section, false);
									// The market-valid table is rebuilt by a service call for each
									// row that reaches this point, keyed by the row's main group.
									if (! partSectionPpgMarketValid.ContainsKey(indexDummy_section))
									{
										sectionRowRow.Delete();
										continue;
									}

									// Verify if serial no limits match the description
									string[] nrLimitArray = 
								{
									GetValue(sectionRowRow, "SLIM1"), GetValue(sectionRowRow, "SLIM2"),
									GetValue(sectionRowRow, "SLIM3"), GetValue(sectionRowRow, "SLIM4"), 
									GetValue(sectionRowRow, "SLIM5"), GetValue(sectionRowRow, "SLIM6"), 
									GetValue(sectionRowRow, "SLIM7"), GetValue(sectionRowRow, "SLIM8")
								};

									// The second serial test uses the SLIM columns with the same
									// filter data and the same match mode.
									if ( ! serialMatcher.Match(nrLimitArray, service.serialFilterData, nrLimitsMatchPattern))
									{
										sectionRowRow.Delete();
										continue;
									}
								}


								/**
								 * Remove sections that try to fool with us
								 */
								if (allPartsList.ContainsKey(quantPart))
									allPartsList.Remove(quantPart);
								else // Remove awol section row
									sectionRowRow.Delete();
							}
						}
					}
				}


				// Rows deleted in the second pass are left out of this XML.
				return dataSet.GetXml();
			}
		}

		/// <summary>
		/// Without an active filter, every time row is returned unchanged.
		/// </summary>
		public string GetTimeRows(string maingroupNo, string subGroupNo, string mpId)
		{
			SetCommandText("MPDMenuPricing.GetMenuPricingTimes", DConnectionMgr.LogicalDatabase.Catalog);

			dataAdapter.SelectCommand.Parameters.Clear();

			dataAdapter.SelectCommand.Parameters.Add("@MP_MAINGRPNO", OleDbType.Integer).Value = maingroupNo;
			dataAdapter.SelectCommand.Parameters.Add("@MP_SUBGRPNO", OleDbType.Integer).Value = subGroupNo;
			dataAdapter.SelectCommand.Parameters.Add("@MP_ID", OleDbType.Integer).Value = mpId;

			DataSet dataSet = GetQueryAsDataset("ROWS", "ST");
			if (dataSet == null)
				return string.Empty;

			if ( service.filterActive)
			{
				PDASerNoMatcher serialMatcher = new PDASerNoMatcher();
				string category = service.getSerialFilterData("PRD_CLS");
				bool nrLimitsMatchPattern = (category != "E");
				// One array is reused for every row; all eight slots are overwritten before each
				// match.
				string[] nrLimitArray = new string[8];

				// Process Time rows
				DataTable timeRowTable = dataSet.Tables[0]; 
				DataRowCollection timeRowRows = timeRowTable.Rows;

				///**
				// *  First collect the table of valid times according to MultiTagg 
				// */
			
				SortedList timeList = new SortedList();
				// Checks run in this order: the time must be valid for its main group, then the
				// serial limits must match, then only the first row per key is kept. A row that
				// fails an earlier check does not claim its key.
				foreach( DataRow timeRowRow in timeRowRows)
				{
					string maingroupNo_timerow = string.Format("{0:D2}", Convert.ToInt32(timeRowRow ["MAINGROUP_NR"].ToString()));
					string subGroupNo_timerow = string.Format("{0:D2}", Convert.ToInt32(timeRowRow ["SUBGROUP_NR"].ToString()));
					string rowNo_timerow = string.Format("{0:D4}", Convert.ToInt32(timeRowRow ["TIME_NR"].ToString()));
					string indexDummy_timerow = maingroupNo_timerow + subGroupNo_timerow + rowNo_timerow;

					// The valid-time table is built anew for each row through the service. Its
					// keys use the same 2+2+4 digit format, with TIME_NR as the last part.
					SortedList timeListPpgValid = service.makeValidSectionTable(StandardTimeName(), maingroupNo_timerow, false);
					if (! timeListPpgValid.ContainsKey(indexDummy_timerow))
					{
						timeRowRow.Delete();
						continue;
					}

					nrLimitArray[0] = timeRowRow ["SERIAL_NR_LIMIT1"].ToString();
					nrLimitArray[1] = timeRowRow ["SERIAL_NR_LIMIT2"].ToString();
					nrLimitArray[2] = timeRowRow ["SERIAL_NR_LIMIT3"].ToString();
					nrLimitArray[3] = timeRowRow ["SERIAL_NR_LIMIT4"].ToString();
					nrLimitArray[4] = timeRowRow ["SERIAL_NR_LIMIT5"].ToString();
					nrLimitArray[5] = timeRowRow ["SERIAL_NR_LIMIT6"].ToString();
					nrLimitArray[6] = timeRowRow ["SERIAL_NR_LIMIT7"].ToString();
					nrLimitArray[7] = timeRowRow ["SERIAL_NR_LIMIT8"].ToString();

					bool retVal = serialMatcher.Match(nrLimitArray, service.serialFilterData, nrLimitsMatchPattern);
					if ( ! retVal)
					{
						timeRowRow.Delete();
						continue;
					}

					// For duplicate time keys, the first surviving row is kept, e.g. of two rows
					// keyed "03120001" only the earlier one remains.
					if ( timeList.ContainsKey(indexDummy_timerow))
						timeRowRow.Delete();
					else
						timeList.Add(indexDummy_timerow, null);
				}
			}
			
			return dataSet.GetXml();
		}

		/// <summary>
		/// Each list is loaded only when nothing is cached for the current ECO, so later calls
		/// reuse the copy in the session.
		/// </summary>
		private void FillSOrderExcludeLists()
		{
			ASession aSession = ASession.instance();
			if ( aSession.mMultiSession.sOrderExcludedSections.Count == 0 ||
				aSession.mMultiSession.sOrderExcludedSections[aSession.mMultiSession.ecoNo] == null)
				FillSOrderExcludeSectionList();
			
			if ( aSession.mMultiSession.sOrderExcludedSectionRows.Count == 0 ||
				aSession.mMultiSession.sOrderExcludedSectionRows[aSession.mMultiSession.ecoNo] == null)
				FillSOrderExcludeSectionRowList();
		}
		
		private void FillSOrderExcludeSectionList()
		{
			SetCommandText("PCDPartSection.FillSOrderExcludeSectionList", DConnectionMgr.LogicalDatabase.Catalog);

			dataAdapter.SelectCommand.Parameters.Clear();

			ASession aSession = ASession.instance();

			dataAdapter.SelectCommand.Parameters.Add("@Eco_Number", OleDbType.Integer).Value = aSession.mMultiSession.ecoNo;

			DataSet dataSet = GetQueryAsDataset("excludedSections");

			if (dataSet == null)
			{
				// An empty list is still stored, so this ECO is not queried again and the lookups
				// in GetPartRows find a non-null entry.
				aSession.mMultiSession.sOrderExcludedSections.Add(aSession.mMultiSession.ecoNo, new SortedList());
				return;
			}

			// Process rows
			DataTable dataTable = dataSet.Tables[0]; 
			DataRowCollection dataRows = dataTable.Rows;

			SortedList partSectionRows = new SortedList();
			foreach( DataRow dataRow in dataRows)
			{
				string maingroupNo_row = string.Format("{0:D2}", Convert.ToInt32(dataRow ["Maingroup_Number"].ToString()));
				string subGroup_row = string.Format("{0:D2}", Convert.ToInt32(dataRow ["Subgroup_Number"].ToString()));
				string sectionNo = string.Format("{0:D4}", Convert.ToInt32(dataRow ["Section_Number"].ToString()));
				string dictionaryIndex = maingroupNo_row + subGroup_row + sectionNo;
				// SortedList.Add requires each section key to appear only once in the query
				// result; the stored value is unused.
				partSectionRows.Add(dictionaryIndex, "");
			}

			// The list is stored under the session's ECO number, the same key GetPartRows uses to
			// look it up.
			aSession.mMultiSession.sOrderExcludedSections.Add(aSession.mMultiSession.ecoNo, partSectionRows);
		}
		private void FillSOrderExcludeSectionRowList()
		{
			SetCommandText("PCDPartSection.FillSOrderExcludeSectionRowList", DConnectionMgr.LogicalDatabase.Catalog);

			dataAdapter.SelectCommand.Parameters.Clear();

			ASession aSession = ASession.instance();

			dataAdapter.SelectCommand.Parameters.Add("@Eco_Number", OleDbType.Integer).Value = aSession.mMultiSession.ecoNo;

			DataSet dataSet = GetQueryAsDataset("excludedSectionRows");

			if (dataSet == null)
			{
				aSession.mMultiSession.sOrderExcludedSectionRows.Add(aSession.mMultiSession.ecoNo, new SortedList());
				return;
			}

			// Process rows
			DataTable dataTable = dataSet.Tables[0]; 
			DataRowCollection dataRows = dataTable.Rows;

			SortedList SectionRowsIdxList = new SortedList();
			foreach( DataRow dataRow in dataRows)
			{
				string maingroupNo_row = string.Format("{0:D2}", Convert.ToInt32(dataRow ["Maingroup_Number"].ToString()));
				string subGroup_row = string.Format("{0:D2}", Convert.ToInt32(dataRow ["Subgroup_Number"].ToString()));
				string sectionNo = string.Format("{0:D4}", Convert.ToInt32(dataRow ["Section_Number"].ToString()));
				// The row number is not padded, so the key pairs with the unpadded SECTION_ROW_NR
				// text used in GetPartRows.
				string sectionRowNo = GetValue(dataRow, "Section_Row_Number");
				string dictionaryIndex = maingroupNo_row + subGroup_row + sectionNo + ":" + sectionRowNo;
				SectionRowsIdxList.Add(dictionaryIndex, "");
			}

			aSession.mMultiSession.sOrderExcludedSectionRows.Add(aSession.mMultiSession.ecoNo, SectionRowsIdxList);
		}
	}
}
