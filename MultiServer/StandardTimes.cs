/*
 * Exposes standard-time lookups as web methods. Each StandardTimesService method checks the
 * session, builds a DService for the standard-time table and a new STDStandardTimes accessor, and
 * returns that accessor's XML string. The accessor fills a DataSet from a named stored query and
 * binds positional parameters. When the service filter is on, it also adds product type and series
 * conditions taken from the session filter table. Most lookups then drop rows whose group,
 * subgroup and time key is missing from the valid section table, rows that fail the serial-number
 * match, and later duplicates of a key, and serialise the rest with DataSet.GetXml.
 */
namespace MultiServer {
	using System;
	using System.Runtime.InteropServices;

	using System.Data;
	using System.Data.OleDb;

	using System.Xml;
	using System.Xml.Serialization;
	
	using System.Collections;
	using System.Web;
	using System.Web.Services;


	#region STDStandardTimes

	/// <summary>
	/// Data accessor for standard times. Each query method sets its stored command text, then adds
	/// parameters in the same order as the ? placeholders, because OleDb parameters are positional
	/// and their names are only labels. It may narrow the SQL by the session filter, and it removes
	/// rows in memory before returning XML.
	/// </summary>
	[ComVisible(false)]
	public class STDStandardTimes : DAccessor 
	{
		public STDStandardTimes(DService service) : base(service) { }
		
		public string GetMaingroupNav(string maingroupNo) 
		{
			// Loads the stored query text by name. The AddCommandText calls below append to it, so
			// this has to come first.
			SetCommandText("STDStandardTimes.GetMaingroupNavQuery", DConnectionMgr.LogicalDatabase.Catalog);
			// The adapter is shared by every method here, so parameters left over from an earlier
			// query must be cleared or the placeholder positions would not line up.
			dataAdapter.SelectCommand.Parameters.Clear();
			// The string is bound to an Integer parameter, so the provider converts it. This
			// parameter fills the first ? of the stored query.
			dataAdapter.SelectCommand.Parameters.Add("@MAINGROUP_NR", OleDbType.Integer).Value = maingroupNo;

			// Each filter parameter is added right after its condition so that its position
			// matches its ? mark.
			if (service.filterActive == true) {
				ASession session = ASession.instance();
				string filterPrdType = session.mMultiSession.filterTable["1"].ToString();
				string filterPrdSerie = session.mMultiSession.filterTable["1323"].ToString();
				AddCommandText(" AND S.TYPE = ?");
				dataAdapter.SelectCommand.Parameters.Add("@TYPE", OleDbType.VarChar).Value = filterPrdType;
				AddCommandText(" AND S.SERIE = ?");
				dataAdapter.SelectCommand.Parameters.Add("@SERIE", OleDbType.VarChar).Value = filterPrdSerie;
			}
			// ORDER BY must follow every condition, so it is appended last. The sort order also
			// decides which row of a duplicated key survives the duplicate check below.
			AddCommandText(" ORDER BY S.SUBGROUP_NR, S.[POSITION], S.STIMID");

			DataSet dataset = GetQueryAsDataset("Navigator", "Section");
			// A failed query yields an empty navigator element instead of an error.
			if (dataset == null) return "<Navigator/>";

			if (service.filterActive == true) {
				PDASerNoMatcher serialFilter = null;
				// Any product class other than "E", including an empty value, is passed to the
				// serial match as chassis.
				string chassi = service.getSerialFilterData("PRD_CLS");
				bool isChassi = chassi != "E";

				// Example: maingroupNo "7" becomes "07". A non-numeric value makes Convert.ToInt32
				// throw FormatException.
				string mgrp = string.Format("{0:D2}", Convert.ToInt32(maingroupNo));
				// Built once per call from the requested maingroup, unlike the per-row lookups in
				// the other methods.
				SortedList validSectionTable = service.makeValidSectionTable(mgrp);

				SortedList check = new SortedList();

				DataTable dataTable = dataset.Tables[0];
				DataRowCollection rows = dataTable.Rows;

				foreach (DataRow row in rows) {
					// Fixed widths make the key unambiguous. Example: MGRP 3, SGRP 12, TIMENO 45
					// give "03" + "12" + "0045" = "03120045".
					string MGRP = string.Format("{0:D2}", Convert.ToInt32(row["MGRP"].ToString()));
					string SGRP = string.Format("{0:D2}", Convert.ToInt32(row["SGRP"].ToString()));
					string TIMENO = string.Format("{0:D4}", Convert.ToInt32(row["TIMENO"].ToString()));

					string validKey = MGRP + SGRP + TIMENO;
					// The checks run in order: section validity, then serial limits, then
					// duplicates.
					if (validSectionTable.ContainsKey(validKey) == false) {
						row.Delete();
						continue;
					}

					// The matcher is created on first use and then reused for the rest of the
					// rows.
					if (serialFilter == null) serialFilter = new PDASerNoMatcher();
					if (PerformSerialNumberFilter(row, isChassi, serialFilter) == false) {
						row.Delete();
						continue;
					}

					// Duplicates are checked only after the filters, so a rejected row never
					// claims a key and the first accepted row in sort order wins.
					if (check.ContainsKey(validKey) == true) {
						row.Delete();
						continue;
					}

					// The SortedList is used only as a set of keys seen, so the value is null.
					check.Add(validKey, null); 
				}
			}
			else {
				// Without the filter, only duplicate keys are removed.
				SortedList check = new SortedList();

				DataTable dataTable = dataset.Tables[0];
				DataRowCollection rows = dataTable.Rows;
				foreach (DataRow row in rows) {
					string MGRP = string.Format("{0:D2}", Convert.ToInt32(row["MGRP"].ToString()));
					string SGRP = string.Format("{0:D2}", Convert.ToInt32(row["SGRP"].ToString()));
					string TIMENO = string.Format("{0:D4}", Convert.ToInt32(row["TIMENO"].ToString()));

					string validKey = MGRP + SGRP + TIMENO;

					if (check.ContainsKey(validKey) == true) {
						row.Delete();
						continue;
					}

					check.Add(validKey, null); 
				}
			}

			return dataset.GetXml();
		}
		//
		//==================================================================
		//
		public string GetStandardTime(string maingroupNo, string subgroupNo, string timeNo) {
			// Always asks for filtering. It still applies only when service.filterActive is also
			// true.
			return GetStandardTime(maingroupNo, subgroupNo, timeNo, true);
		}

		/// <summary>
		/// Returns one standard time as an S element with its related times and related
		/// menu-pricing entries appended, or an empty string when nothing survives filtering.
		/// </summary>
		public string GetStandardTime(string maingroupNo, string subgroupNo, string timeNo, bool isFilterActive) 
		{
			SetCommandText("STDStandardTimes.GetStandardTime", DConnectionMgr.LogicalDatabase.Catalog);
			dataAdapter.SelectCommand.Parameters.Clear();

			// These are bound as Char, unlike the Integer bindings elsewhere, so the strings are
			// passed as given, e.g. "01" stays "01".
			dataAdapter.SelectCommand.Parameters.Add("@MAINGROUP_NR", OleDbType.Char).Value = maingroupNo;
			dataAdapter.SelectCommand.Parameters.Add("@SUBGROUP_NR", OleDbType.Char).Value = subgroupNo;
			dataAdapter.SelectCommand.Parameters.Add("@TIME_NR", OleDbType.Char).Value = timeNo;

			// The SQL filter needs both the caller's flag and the service flag.
			if (isFilterActive == true && service.filterActive == true) {
				ASession session = ASession.instance();
				string filterPrdType = session.mMultiSession.filterTable["1"].ToString();
				string filterPrdSerie = session.mMultiSession.filterTable["1323"].ToString();

				AddCommandText(" AND S.TYPE = ?");
				dataAdapter.SelectCommand.Parameters.Add("@TYPE", OleDbType.VarChar).Value = filterPrdType;
				AddCommandText(" AND S.SERIE = ?");
				dataAdapter.SelectCommand.Parameters.Add("@SERIE", OleDbType.VarChar).Value = filterPrdSerie;
			}
			DataSet dataset = GetQueryAsDataset("ST", "S");
			// An empty string lets GetStandardTimes add nothing for this entry.
			if (dataset == null) return ("");

			SortedList check = new SortedList();

			DataTable dataTable = dataset.Tables[0];
			DataRowCollection rows = dataTable.Rows;

			foreach (DataRow row in rows) {
				string MGRP = string.Format("{0:D2}", Convert.ToInt32(row["MGRP"].ToString()));
				string SGRP = string.Format("{0:D2}", Convert.ToInt32(row["SGRP"].ToString()));
				string TIMENO = string.Format("{0:D4}", Convert.ToInt32(row["TIMENO"].ToString()));

				string validKey = MGRP + SGRP + TIMENO;

				if (isFilterActive == true && service.filterActive == true) {
					// Built per row from that row's own maingroup.
					SortedList validSectionTable = service.makeValidSectionTable(MGRP);
					if (validSectionTable.ContainsKey(validKey) == false) {
						row.Delete();
						continue;
					}

					string chassi = service.getSerialFilterData("PRD_CLS");
					bool isChassi = chassi != "E";

					// A new matcher is created for every row here.
					PDASerNoMatcher serialFilter = new PDASerNoMatcher();
					if (PerformSerialNumberFilter(row, isChassi, serialFilter) == false) {
						row.Delete();
						continue;
					}
				}

				if (check.ContainsKey(validKey) == true) {
					row.Delete();
					continue;
				}

				check.Add(validKey, null); 
			}

			// No row survived the filters and the duplicate check, so the caller gets an empty
			// string instead of an element.
			if (check.Count == 0) {
				return ("");
			}

			// The result is reparsed so that related elements can be inserted under the S element.
			string stResult = dataset.GetXml();

			XmlDocument xmlSTResult = new XmlDocument();
			xmlSTResult.LoadXml(stResult);

			// Related entries attach to the first S element only.
			XmlNode node1 = xmlSTResult.SelectSingleNode("//S");

			// This runs after the main DataSet is read, because GetRelatedTimes resets the shared
			// adapter's command and parameters.
			string timeListXML            = GetRelatedTimes(maingroupNo, subgroupNo, timeNo);
			XmlDocument xmlDocTimeList    = new XmlDocument();
			xmlDocTimeList.LoadXml(timeListXML);

			XmlNodeList list = xmlDocTimeList.SelectNodes("//RELTIME");

			foreach (XmlNode n in list) {
				// ImportNode is needed because the nodes belong to another XmlDocument, and
				// appending a node from another document would throw.
				XmlNode imp = xmlSTResult.ImportNode(n, true);
				node1.AppendChild(imp);
			}

			// Related menu-pricing entries are read the same way and appended under the same S
			// element after the related times.
			string mpListXML              = GetRelatedMP(maingroupNo, subgroupNo, timeNo);
			XmlDocument xmlDocMPList      = new XmlDocument();
			xmlDocTimeList.LoadXml(mpListXML);

			list = xmlDocTimeList.SelectNodes("//RELMP");

			foreach (XmlNode n in list) {
				XmlNode imp = xmlSTResult.ImportNode(n, true);
				node1.AppendChild(imp);
			}

			// OuterXml of the root element carries no XML declaration, so results can be
			// concatenated into one list.
			return xmlSTResult.DocumentElement.OuterXml;	
		}
		//
		//==================================================================
		//
		public string GetStandardTimes(string[] maingroupNo, string[] subgroupNo, string[] timeNo) {
			// Always asks for filtering, as the single lookup overload does.
			return GetStandardTimes(maingroupNo, subgroupNo, timeNo, true);
		}

		/// <summary>
		/// Index i of the three parallel arrays forms one lookup. Example: {"01","02"},
		/// {"10","11"}, {"0005","0006"} run two lookups.
		/// </summary>
		public string GetStandardTimes(string[] maingroupNo, string[] subgroupNo, string[] timeNo, bool filterIsActive) 
		{
			string results = "<LIST>";
			int ngroups = maingroupNo.Length;
            // Mismatched lengths or zero entries give an empty list.
            if (ngroups != subgroupNo.Length || ngroups != timeNo.Length || ngroups == 0) return ("<LIST/>");

            for (int i = 0; i < ngroups; i ++) {
				// Entries that find nothing return "" and so add nothing between the list tags.
				results += GetStandardTime(maingroupNo[i], subgroupNo[i], timeNo[i], filterIsActive);
			}

			return results + "</LIST>";
		}
		//
		//==================================================================
		//
		public string SearchByOperationCode(string maingroupNo, string subgroupNo, string timeNo) 
		{
			// Looks up an operation code by its three parts. The filter conditions here name the
			// STAM_STDTIMES table rather than the S alias.
			SetCommandText("STDStandardTimes.SearchOpCodeQuery", DConnectionMgr.LogicalDatabase.Catalog);
			dataAdapter.SelectCommand.Parameters.Clear();

			dataAdapter.SelectCommand.Parameters.Add("@MAINGROUP_NR", OleDbType.Char).Value = maingroupNo;
			dataAdapter.SelectCommand.Parameters.Add("@SUBGROUP_NR", OleDbType.Char).Value = subgroupNo;
			dataAdapter.SelectCommand.Parameters.Add("@TIME_NR", OleDbType.Char).Value = timeNo;

			if (service.filterActive == true) {
				ASession session = ASession.instance();
				string filterPrdType = session.mMultiSession.filterTable["1"].ToString();
				string filterPrdSerie = session.mMultiSession.filterTable["1323"].ToString();
				AddCommandText(" AND STAM_STDTIMES.TYPE = ?");
				dataAdapter.SelectCommand.Parameters.Add("@TYPE", OleDbType.VarChar).Value = filterPrdType;
				AddCommandText(" AND STAM_STDTIMES.SERIE = ?");
				dataAdapter.SelectCommand.Parameters.Add("@SERIE", OleDbType.VarChar).Value = filterPrdSerie;
			}
			DataSet dataset = GetQueryAsDataset("ResultList", "ResultRow");
			// A missing result becomes a 1002 error. Example: "01", "23", "0100" give "Not found:
			// 0123 0100".
			if (dataset == null) {
				String s = "Not found: " + maingroupNo + subgroupNo + " " + timeNo;
				throw new ASoapException(this, 1002, s);
			}

			if (service.filterActive == true) {
				PDASerNoMatcher serialFilter = null;
				string chassi = service.getSerialFilterData("PRD_CLS");
				bool isChassi = chassi != "E";

				DataTable dataTable = dataset.Tables[0];
				DataRowCollection rows = dataTable.Rows;
				SortedList check = new SortedList();

				foreach (DataRow row in rows) {
					string MGRP = string.Format("{0:D2}", Convert.ToInt32(row["MGRP"].ToString()));
					string SGRP = string.Format("{0:D2}", Convert.ToInt32(row["SGRP"].ToString()));
					string TIMENO = string.Format("{0:D4}", Convert.ToInt32(row["TIMENO"].ToString()));

					string validKey = MGRP + SGRP + TIMENO;

					// Uses the overload that takes the standard-time table name. It is rebuilt per
					// row from that row's maingroup.
					SortedList validSectionTable = service.makeValidSectionTable(StandardTimeName(), MGRP, false);
					if (validSectionTable.ContainsKey(validKey) == false) {
						row.Delete();
						continue;
					}

					if (serialFilter == null) serialFilter = new PDASerNoMatcher();
					if (PerformSerialNumberFilter(row, isChassi, serialFilter) == false) {
						row.Delete();
						continue;
					}

					if (check.ContainsKey(validKey) == true) {
						row.Delete();
						continue;
					}

					check.Add(validKey, null); 
				}
				// AcceptChanges commits the deletions, so rows.Count below counts only surviving
				// rows.
				dataTable.AcceptChanges();

				// Throws when every row was filtered out, the same as when the query returns
				// nothing.
				if (rows.Count <= 0) {
					String s = "Not found: " + maingroupNo + subgroupNo + " " + timeNo;
					throw new ASoapException(this, 1002, s);
				}
			}
			else {
				// Without the filter, only duplicate keys are removed and no empty-result error is
				// raised.
				SortedList check = new SortedList();

				DataTable dataTable = dataset.Tables[0];
				DataRowCollection rows = dataTable.Rows;
				foreach (DataRow row in rows) {
					string MGRP = string.Format("{0:D2}", Convert.ToInt32(row["MGRP"].ToString()));
					string SGRP = string.Format("{0:D2}", Convert.ToInt32(row["SGRP"].ToString()));
					string TIMENO = string.Format("{0:D4}", Convert.ToInt32(row["TIMENO"].ToString()));

					string validKey = MGRP + SGRP + TIMENO;
					if (check.ContainsKey(validKey) == true) {
						row.Delete();
						continue;
					}

					check.Add(validKey, null); 
				}
			}

			return dataset.GetXml();
		}

		public string SearchByCompCode(string text, string maingroupId) 
		{
			// Here the parameters are cleared before the command text is set, which has the same
			// effect as the reverse order used elsewhere.
			dataAdapter.SelectCommand.Parameters.Clear();
			SetCommandText("STDStandardTimes.SearchCompCodeQuery", DConnectionMgr.LogicalDatabase.Catalog);

			// The WHERE clause is built in a local string and appended once, just before the query
			// runs.
			string query = " WHERE ";

			// Each optional condition ends with " AND " so that the next condition can follow, and
			// the LIKE test always closes the chain.
			if (service.filterActive == true) {
				ASession session = ASession.instance();
				string filterPrdType = session.mMultiSession.filterTable["1"].ToString();
				string filterPrdSerie = session.mMultiSession.filterTable["1323"].ToString();

				query += " STAM_STDTIMES.TYPE = ?";
				dataAdapter.SelectCommand.Parameters.Add("@TYPE", OleDbType.VarChar).Value = filterPrdType;
                query += " AND STAM_STDTIMES.SERIE = ? AND ";
				dataAdapter.SelectCommand.Parameters.Add("@SERIE", OleDbType.VarChar).Value = filterPrdSerie;
            }

			// An empty maingroupId means no maingroup restriction.
			if (maingroupId != String.Empty) {
				query += " STAM_STDTIMES.MAINGROUP_NR = ? AND ";
				dataAdapter.SelectCommand.Parameters.Add("@MAINGROUP_NR", OleDbType.Integer).Value = maingroupId;
			}

			// Strips user wildcards and adds one trailing %, so the search is always a prefix
			// match. Example: "AB*C%" becomes "ABC%".
			text = text.Replace ("*", "");
			text = text.Replace ("%", "");
			text += "%";

			query += " DESCTBL.TEXTVALUE LIKE ?";
			dataAdapter.SelectCommand.Parameters.Add("@COMPCODE", OleDbType.VarChar).Value = text;

			query += " ORDER BY STAM_STDTIMES.MAINGROUP_NR, STAM_STDTIMES.SUBGROUP_NR, STAM_STDTIMES.TIME_NR";

			AddCommandText(query);

			DataSet dataset = GetQueryAsDataset ("ResultList", "ResultRow");
			if (dataset == null) {
				String s = "Not found: " + text;
				if (maingroupId != String.Empty) {
					s += " in maingroup " + maingroupId;
				}

				throw new ASoapException(this, 1002, s);
			}

			// Computed even when the filter is off, although it is used only when the filter is
			// on.
			PDASerNoMatcher serialFilter = null;
			string chassi = service.getSerialFilterData("PRD_CLS");
			bool isChassi = chassi != "E";

			DataTable dataTable = dataset.Tables[0];
			DataRowCollection rows = dataTable.Rows;
			
			SortedList check = new SortedList();

			foreach (DataRow row in rows) {
				// Every row, filtered or not, must have an STD code whose first character is a
				// letter and whose second is a digit. Example: "A1" is kept, while "1A" and "A"
				// are removed.
				string STD = row["STD"].ToString();
				if (STD.Length < 2 || char.IsLetter(STD[0]) == false || char.IsNumber(STD[1]) == false) {
					row.Delete();
					continue;
				}

				string MGRP = string.Format("{0:D2}", Convert.ToInt32(row["MGRP"].ToString()));
				string SGRP = string.Format("{0:D2}", Convert.ToInt32(row["SGRP"].ToString()));
				string TIMENO = string.Format("{0:D4}", Convert.ToInt32(row["TIMENO"].ToString()));

				string validKey = MGRP + SGRP + TIMENO;
				
				// Section and serial checks apply only with the filter on. The duplicate check
				// always applies.
				if (service.filterActive == true) {
					SortedList validSectionTable = service.makeValidSectionTable(StandardTimeName(), MGRP, false);
					if (validSectionTable.ContainsKey(validKey) == false) {
						row.Delete();
						continue;
					}

					if (serialFilter == null) serialFilter = new PDASerNoMatcher();
					if (PerformSerialNumberFilter(row, isChassi, serialFilter) == false) {
						row.Delete();
						continue;
					}
				}

				if (check.ContainsKey(validKey) == true) {
					row.Delete();
					continue;
				}

				check.Add(validKey, null); 
			}
			// Commits the deletions so the count below reflects only kept rows.
			dataTable.AcceptChanges();

			// The message here leaves out the maingroup, unlike the one for a failed query.
			if (rows.Count <= 0) {
				String s = "Not found: " + text;
				throw new ASoapException(this, 1002, s);
			}

			String result = dataset.GetXml();
			return result;
		}

		public string SearchByWorkObject(string text, string maingroupId) 
		{
			dataAdapter.SelectCommand.Parameters.Clear();
			SetCommandText("STDStandardTimes.SearchWorkObjectQuery", DConnectionMgr.LogicalDatabase.Catalog);

			// Each optional condition appended below ends with AND, so the LIKE test can always
			// follow.
			AddCommandText(" WHERE ");

			if (service.filterActive == true) {
				ASession session = ASession.instance();
				string filterPrdType = session.mMultiSession.filterTable["1"].ToString();
				string filterPrdSerie = session.mMultiSession.filterTable["1323"].ToString();

				AddCommandText(" STAM_STDTIMES.TYPE = ?");
				dataAdapter.SelectCommand.Parameters.Add("@TYPE", OleDbType.VarChar).Value = filterPrdType;
				AddCommandText(" AND STAM_STDTIMES.SERIE = ? AND");
				dataAdapter.SelectCommand.Parameters.Add("@SERIE", OleDbType.VarChar).Value = filterPrdSerie;
            }

			if (maingroupId != String.Empty) {
				AddCommandText(" STAM_STDTIMES.MAINGROUP_NR = ? AND ");
				dataAdapter.SelectCommand.Parameters.Add("@MAINGROUP_NR", OleDbType.Integer).Value = maingroupId;
			}
			// Only a trailing * turns wildcards on, and then every * becomes %. Example: "*brake*"
			// becomes "%brake%", while "br*ke" is passed unchanged.
			if (text.EndsWith("*"))
			{
				text = text.Replace("*", "%");
			}

			AddCommandText(" WOTBL.TEXTVALUE LIKE ?");
			dataAdapter.SelectCommand.Parameters.Add("@TEXTVALUE", OleDbType.VarChar).Value = text;

			AddCommandText(" ORDER BY STAM_STDTIMES.MAINGROUP_NR, STAM_STDTIMES.SUBGROUP_NR, STAM_STDTIMES.TIME_NR");

			DataSet dataset = GetQueryAsDataset("ResultList", "ResultRow");
			if (dataset == null) {
				String s = "Not found: " + text;
				if (maingroupId != String.Empty) {
					s += " in maingroup " + maingroupId;
				}

				throw new ASoapException(this, 1002, s);
			}

			// Used only inside the filtered branch below.
			PDASerNoMatcher serialFilter = null;
			string chassi = service.getSerialFilterData("PRD_CLS");
			bool isChassi = chassi != "E";

			if (service.filterActive == true) {
				SortedList check = new SortedList();
				DataTable dataTable = dataset.Tables[0];
				DataRowCollection rows = dataTable.Rows;
				foreach (DataRow row in rows) {
	                string MGRP = string.Format("{0:D2}", Convert.ToInt32(row["MGRP"].ToString()));
	                string SGRP = string.Format("{0:D2}", Convert.ToInt32(row["SGRP"].ToString()));
	                string TIMENO = string.Format("{0:D4}", Convert.ToInt32(row["TIMENO"].ToString()));

	                string validKey = MGRP + SGRP + TIMENO;

	                // Rebuilt per row from that row's maingroup, using the standard-time table.
	                SortedList validSectionTable = service.makeValidSectionTable(StandardTimeName(), MGRP, false);
	                if (validSectionTable.ContainsKey(validKey) == false) {
						row.Delete();
						continue;
					}

					if (serialFilter == null) serialFilter = new PDASerNoMatcher();
					if (PerformSerialNumberFilter(row, isChassi, serialFilter) == false) {
						row.Delete();
						continue;
					}

					if (check.ContainsKey(validKey) == true) {
						row.Delete();
						continue;
					}

					check.Add(validKey, null); 
				}
				// Commits the deletions so rows.Count counts only kept rows.
				dataTable.AcceptChanges();

				if (rows.Count <= 0) {
					String s = "Not found: " + text;
					throw new ASoapException(this, 1002, s);
				}
			}
			else {
				// Without the filter, only duplicates are removed and an empty result is returned
				// as XML rather than as an error.
				SortedList check = new SortedList();

				DataTable dataTable = dataset.Tables[0];
				DataRowCollection rows = dataTable.Rows;
				foreach (DataRow row in rows) {
					string MGRP = string.Format("{0:D2}", Convert.ToInt32(row["MGRP"].ToString()));
					string SGRP = string.Format("{0:D2}", Convert.ToInt32(row["SGRP"].ToString()));
					string TIMENO = string.Format("{0:D4}", Convert.ToInt32(row["TIMENO"].ToString()));

					string validKey = MGRP + SGRP + TIMENO;
					if (check.ContainsKey(validKey) == true) {
						row.Delete();
						continue;
					}

					check.Add(validKey, null); 
				}
			}

			return dataset.GetXml();
		}

		/// <summary>
		/// Returns the related standard times as LIST/RELTIME elements. GetStandardTime selects
		/// these by the RELTIME name.
		/// </summary>
		public string GetRelatedTimes(string maingroupNo, string subGroupNo, string timeNo) 
		{
			SetCommandText("STDStandardTimes.GetRelatedTimesQuery", DConnectionMgr.LogicalDatabase.Catalog);
			dataAdapter.SelectCommand.Parameters.Clear();
			// All three parts are bound as Integer, so values such as "0100" are converted by the
			// provider.
			dataAdapter.SelectCommand.Parameters.Add("@MAINGROUP_NR", OleDbType.Integer).Value = maingroupNo;
			dataAdapter.SelectCommand.Parameters.Add("@SUBGROUP_NR", OleDbType.Integer).Value = subGroupNo;
			dataAdapter.SelectCommand.Parameters.Add("@TIME_NR", OleDbType.Integer).Value = timeNo;
            
			DataSet dataset = GetQueryAsDataset("LIST", "RELTIME");
			// A failed query yields an empty list.
			if (dataset == null) return "<LIST/>";

			// Only section validity is checked here. There is no serial match and no duplicate
			// removal.
			if (service.filterActive == true) {
				DataTable dataTable = dataset.Tables[0];
				DataRowCollection rows = dataTable.Rows;
				foreach (DataRow row in rows) {
					// The key is built from the related entry's own columns, not from the
					// requested code.
					string MGRP = string.Format("{0:D2}", Convert.ToInt32(row["RE_MAINGROUP_NR"].ToString()));
					string SGRP = string.Format("{0:D2}", Convert.ToInt32(row["RE_SUBGROUP_NR"].ToString()));
					string TIMENO = string.Format("{0:D4}", Convert.ToInt32(row["RE_TIME_NR"].ToString()));

					string validKey = MGRP + SGRP + TIMENO;

					SortedList validSectionTable = service.makeValidSectionTable(StandardTimeName(), MGRP, false);
					if (validSectionTable.ContainsKey(validKey) == false) {
						row.Delete();
					}
				}
			}

			return dataset.GetXml();
		}

		/// <summary>
		/// Returns related menu-pricing entries as LIST/RELMP elements. GetStandardTime selects
		/// these by the RELMP name.
		/// </summary>
		public string GetRelatedMP(string maingroupNo, string subGroupNo, string timeNo) 
		{
			SetCommandText("STDStandardTimes.GetRelatedMPQuery", DConnectionMgr.LogicalDatabase.Catalog);
			dataAdapter.SelectCommand.Parameters.Clear();
			dataAdapter.SelectCommand.Parameters.Add("@MAINGROUP_NUMBER", OleDbType.Integer).Value = maingroupNo;
			dataAdapter.SelectCommand.Parameters.Add("@SUBGROUP_NUMBER", OleDbType.Integer).Value = subGroupNo;
			dataAdapter.SelectCommand.Parameters.Add("@TIME_NR", OleDbType.Integer).Value = timeNo;
            
			DataSet dataset = GetQueryAsDataset("LIST", "RELMP");
			if (dataset == null) return "<LIST/>";

			if (service.filterActive == true) {
				DataTable dataTable = dataset.Tables[0];
				DataRowCollection rows = dataTable.Rows;
				foreach (DataRow row in rows) {
					string MGRP = string.Format("{0:D2}", Convert.ToInt32(row["MP_MAINGRPNO"].ToString()));
					string SGRP = string.Format("{0:D2}", Convert.ToInt32(row["MP_SUBGRPNO"].ToString()));
					// The MP_ID column takes the four-digit slot in the key.
					string TIMEID = string.Format("{0:D4}", Convert.ToInt32(row["MP_ID"].ToString()));

					string validKey = MGRP + SGRP + TIMEID;

					// Validity is checked against the menu-pricing section table, not the
					// standard-time one.
					SortedList validSectionTable = service.makeValidSectionTable(MenuPricingName(), MGRP, false);
					if (validSectionTable.ContainsKey(validKey) == false) {
						row.Delete();
					}
				}
			}

			return dataset.GetXml();
		}

		/// <summary>
		/// Gathers the eight serial-number limit columns of a row and asks the matcher whether the
		/// service's serial filter data fits them. True keeps the row.
		/// </summary>
		public bool PerformSerialNumberFilter(DataRow row, bool isChassi, PDASerNoMatcher serialFilter) 
		{
			string[] serialNo = new string[8];
			// DBNull.ToString gives an empty string, so a null limit reaches the matcher as "".
			serialNo[0] = row["SERIAL_NR_LIMIT1"].ToString();
			serialNo[1] = row["SERIAL_NR_LIMIT2"].ToString();
			serialNo[2] = row["SERIAL_NR_LIMIT3"].ToString();
			serialNo[3] = row["SERIAL_NR_LIMIT4"].ToString();
			serialNo[4] = row["SERIAL_NR_LIMIT5"].ToString();
			serialNo[5] = row["SERIAL_NR_LIMIT6"].ToString();
			serialNo[6] = row["SERIAL_NR_LIMIT7"].ToString();
			serialNo[7] = row["SERIAL_NR_LIMIT8"].ToString();

			return serialFilter.Match(serialNo, service.serialFilterData, isChassi);
		}
	}

	#endregion
}



namespace MultiServer {
	using System;
	using System.Runtime.InteropServices;

	using System.Data;
	using System.Data.OleDb;

	using System.Xml;
	using System.Xml.Serialization;
	using System.Collections;
	using System.Web;
	using System.Web.Services;

	#region StandardTimesService

	/// <summary>
	/// SOAP entry point. Every method validates the session, then delegates to a new
	/// STDStandardTimes instance built on a standard-time DService.
	/// </summary>
	public class StandardTimesService
	{
		//
		//==================================================================
		//
		public StandardTimesService() 
		{
			// Runs the global initialisation every time a service instance is created.
			Global.instance.init();
		}
		//
		//==================================================================
		//
		[WebMethod]
		public string GetStandardTimesNav(string sessionId, string maingroupNo) 
		{
			// The session check sits outside the try block, so its exceptions reach the caller
			// without being wrapped.
			AUtility.checkSession(this, sessionId);
			try {

				DService service = new DService(this, DAccessor.StandardTimeName());
				STDStandardTimes stStandardTimes = new STDStandardTimes(service);
				return stStandardTimes.GetMaingroupNav(maingroupNo);
			}
			catch (Exception e) {
				// Any failure, including a not-found ASoapException from the accessor, is wrapped
				// as a 500 error.
				throw new ACdException(this, 500, "Unhandled Exception", e);
			}
		}
		//
		//==================================================================
		//
		[WebMethod]
		public string GetStandardTime(string sessionId, string maingroupNo, string subgroupNo, string timeNo, string withFilter) 
		{
			AUtility.checkSession(this, sessionId);
			try {
				DService    service           = new DService(this, DAccessor.StandardTimeName());
                STDStandardTimes stStandardTimes = new STDStandardTimes(service);
				// Only the exact string "true" enables filtering. "True", "1" or null disable it.
				return stStandardTimes.GetStandardTime(maingroupNo, subgroupNo, timeNo, (withFilter == "true") ? true : false);
			}
			catch (Exception e) {
				throw new ACdException(this, 500, "Unhandled Exception", e);
			}
		}

		[WebMethod]
		public string GetStandardTimes(string sessionId, string maingroupNo, string subgroupNo, string timeNo) 
		{
			// The three arguments are semicolon-separated lists that are matched by position.
			// Splitting an empty string yields one empty entry, not zero.
			char[] chSep = new char[] {';'};
			AUtility.checkSession(this, sessionId);
			try {
				string[] mgNo = maingroupNo.Split(chSep);
				string[] sgNo = subgroupNo.Split(chSep);
				string[] tmNoS = timeNo.Split(chSep);

				DService    service           = new DService(this, DAccessor.StandardTimeName());
				STDStandardTimes stStandardTimes = new STDStandardTimes(service);
				// The three-argument overload always requests filtering.
				return stStandardTimes.GetStandardTimes(mgNo, sgNo, tmNoS);
			}
			catch (Exception e) {
				throw new ACdException(this, 500, "Unhandled Exception", e);
			}
		}
		//
		//==================================================================
		//
		[WebMethod]
		public string SearchByOperationCode(string sessionId, string maingroupNo, string subgroupNo, string timeNo) 
		{
			AUtility.checkSession(this, sessionId);
			// An empty part is rejected before any query runs. A null part is not equal to
			// String.Empty and passes this check.
			if (maingroupNo == String.Empty || subgroupNo == String.Empty || timeNo == String.Empty)
				throw new ACdException(this, 500, "Unhandled Exception", new Exception("Empty Op Code"));

			try {
				DService service = new DService(this, DAccessor.StandardTimeName());
				STDStandardTimes stdStandardTimes = new STDStandardTimes(service);
				return stdStandardTimes.SearchByOperationCode(maingroupNo, subgroupNo, timeNo);
			}
			catch (ASoapException) {
				throw;
			}
			catch (Exception e) {
				throw new ACdException(this, 500, "Unhandled Exception", e);
			}
		}

		[WebMethod]
		public string SearchByCompCode(string sessionId, string text, string maingroupId) 
		{
			AUtility.checkSession(this, sessionId);
			// Only the empty string is rejected here. A null text later fails inside the try block
			// and comes back wrapped as a 500 error.
			if (text == String.Empty) throw new ACdException(this, 500, "Unhandled Exception", new Exception("Empty Comp Code"));
				
			try {
				DService service = new DService(this, DAccessor.StandardTimeName());
				STDStandardTimes std = new STDStandardTimes(service);
				return std.SearchByCompCode(text, maingroupId);
			}
			catch (ASoapException) {
				throw;
			}
			catch (Exception e) {
				throw new ACdException(this, 500, "Unhandled Exception", e);
			}
		}

		[WebMethod]
		public string SearchByWorkObject(string sessionId, string text, string maingroupId) 
		{
			AUtility.checkSession(this, sessionId);
			// An empty work-object text is rejected before any database access.
			if (text == String.Empty) throw new ACdException(this, 500, "Unhandled Exception", new Exception("Empty Work Object"));
				
			try {
				DService service = new DService(this, DAccessor.StandardTimeName());
				STDStandardTimes stStandardTimes = new STDStandardTimes(service);
				return stStandardTimes.SearchByWorkObject(text, maingroupId);
			}
			catch (ASoapException) {
				throw;
			}
			catch (Exception e) {
				throw new ACdException(this, 500, "Unhandled Exception", e);
			}
		}
	}
	#endregion
}
