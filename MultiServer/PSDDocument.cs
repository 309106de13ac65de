/*
 * Serves document navigation lists, single-document lookups and full-text search results as XML.
 * Each query loads a named command text for the current catalog, adds optional TYPE/SERIE and
 * main-group clauses and an ORDER BY, and runs it into a DataSet. Rows are then removed by section
 * validity, serial-number limits and release/expire dates. The result goes back through GetXml and
 * FixXml. The select command on dataAdapter is shared, so every query resets its text and
 * parameters, and the serial-limit check runs its own query on that command, which is why it is
 * only called after the main DataSet has been fetched.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Collections;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Linq;
using System.IO;
using MultiBase.Configuration;

namespace MultiServer
{
	/// <summary>
	/// Summary description for clsPSDDocument.
	/// </summary>
	[ComVisible(false)]
	public class PSDDocument : DAccessor
	{

		public PSDDocument(DService service)
			:base(service)
		{
		}

		public string Get_WSM_Navigator(string maingroupNo, string type, string serie)
		{
			// An empty main group number returns an empty string, not an empty Navigator element;
			// a null result from the query returns "<Navigator/>" instead.
			if (maingroupNo == "")
			{
				return "";
			}

			// The select command is reused by every query in this class, so parameters left over
			// from the previous call must be removed first.
			dataAdapter.SelectCommand.Parameters.Clear();
			SetCommandText("TILDocument.Get_WSM_Navigator", DConnectionMgr.LogicalDatabase.Catalog);

			dataAdapter.SelectCommand.Parameters.Add("@MAINGROUP_NR", OleDbType.Integer).Value	= maingroupNo;

			// The filter is added only when both values are present; a type without a serie adds
			// nothing. SqlNumber turns a non-integer serie such as "7a" into NULL, so "SERIE =
			// NULL" matches no rows.
			if (!String.IsNullOrEmpty(type) && !String.IsNullOrEmpty(serie))
			{
				AddCommandText(string.Format(" AND ((TIL_WSM.TYPE) = '{0}') AND ((TIL_WSM.SERIE) = {1})", SqlText(type), SqlNumber(serie)));
			}

			// The ORDER BY has to be appended after every optional AND clause, because anything
			// appended after it would not be part of the WHERE condition.
			AddCommandText(" ORDER BY TIL_WSM.TYPE DESC, TIL_WSM.SERIE DESC, TIL_Document.PrintNo");

			DataSet ds = GetQueryAsDataset("Navigator", "Section");
			if (ds == null)
				return "<Navigator/>";

			DataTable dt = ds.Tables[0];
			DataRowCollection rows = dt.Rows;
			// A row is dropped when its DocId is not in the valid section table for this main
			// group, or, for individual filtering, when its serial limits do not match.
			if (service.filterActive)
			{
				SortedList validSections = service.makeValidSectionTable(maingroupNo);
				foreach (DataRow r in rows)
				{
					string id = r["DocId"].ToString();
					if (!validSections.ContainsKey(id))
						r.Delete();
					else if (service.isIndivid && !FilterBySerialLimit(id))
						r.Delete();
				}

				// Committing the deletions here matters: FilterReleaseAndExpireDate reads columns
				// of every row, and reading a row that is only marked Deleted throws.
				dt.AcceptChanges();
			}

			FilterReleaseAndExpireDate(rows);
			// Commits the date-based deletions so they are removed from the table before it is
			// written out.
			dt.AcceptChanges();

			return FixXml(ds.GetXml());
		}

		/// <summary>
		/// Same flow as Get_WSM_Navigator with its own command text, but sorted by subgroup and
		/// print number, and type/serie are compared only against the empty string.
		/// </summary>
		public string Get_WSM_Navigator_WINGS(string maingroupNo, string type, string serie)
		{
			if (maingroupNo == "")
			{
				return "";
			}

			dataAdapter.SelectCommand.Parameters.Clear();
			SetCommandText("TILDocument.Get_WSM_Navigator_WINGS", DConnectionMgr.LogicalDatabase.Catalog);

			dataAdapter.SelectCommand.Parameters.Add("@MAINGROUP_NR", OleDbType.Integer).Value	= maingroupNo;

			if (type != "" && serie != "")
			{
				AddCommandText(" AND ((TIL_WSM.TYPE) = '" + SqlText(type) + "') AND ((TIL_WSM.SERIE) = " + SqlNumber(serie) + ")");
			}

            AddCommandText(" ORDER BY TIL_WSM.SUBGROUP_NR, TIL_Document.PrintNo");

			DataSet ds = GetQueryAsDataset("Navigator", "Section");
			if (ds == null)
				return "<Navigator/>";

			DataTable dt = ds.Tables[0];
			DataRowCollection rows = dt.Rows;
			if (service.filterActive)
			{
				SortedList validSections = service.makeValidSectionTable(maingroupNo);

				foreach (DataRow r in rows)
				{
					string id = r["DocId"].ToString();
					if (!validSections.ContainsKey(id))
						r.Delete();
					else if (service.isIndivid && !FilterBySerialLimit(id))
						r.Delete();
				}

				dt.AcceptChanges();
			}

			FilterReleaseAndExpireDate(rows);
			dt.AcceptChanges();

			return FixXml(ds.GetXml());
		}

		/// <summary>
		/// Takes no main group, so there is no parameter and no section or serial filtering; only
		/// the release/expire date filter is applied.
		/// </summary>
		public string Get_WSM_Navigator_MAI(string type, string serie)
		{
			dataAdapter.SelectCommand.Parameters.Clear();
			SetCommandText("TILDocument.Get_WSM_Navigator_MAI", DConnectionMgr.LogicalDatabase.Catalog);

			if (type != "" && serie != "")
			{
				AddCommandText(" AND ((TIL_MAI.TYPE) = '" + SqlText(type) + "') AND ((TIL_MAI.SERIE) = " + SqlNumber(serie) + ")");
			}

			AddCommandText(" ORDER BY TIL_MAI.TYPE DESC, TIL_MAI.SERIE DESC, TIL_Document.PrintNo");

			DataSet ds = GetQueryAsDataset("Navigator", "Section");
			if (ds == null)
				return "<Navigator/>";

			DataTable dt = ds.Tables[0];
			DataRowCollection rows = dt.Rows;

			FilterReleaseAndExpireDate(rows);
			dt.AcceptChanges();

			return FixXml(ds.GetXml());
		}
		/// <summary>
		/// Same flow as Get_WSM_Navigator on the TIL_TI table, with a date-aware sort on the print
		/// number.
		/// </summary>
		public string Get_TI_Navigator(string maingroupNo, string type, string serie)
		{
			if (maingroupNo == "")
			{
				return "";
			}

			dataAdapter.SelectCommand.Parameters.Clear();
			SetCommandText("TILDocument.Get_TI_Navigator", DConnectionMgr.LogicalDatabase.Catalog);

			dataAdapter.SelectCommand.Parameters.Add("@MAINGROUP_NR", OleDbType.Integer).Value	= maingroupNo;

			if (type != "" && serie != "")
			{
				AddCommandText(" AND ((TIL_TI.TYPE) = '" + SqlText(type) + "') AND ((TIL_TI.SERIE) = " + SqlNumber(serie) + ")");
			}

			// Characters 4–5 of PrintNo are read as a two-digit year: "07" sorts as 2007 and "95"
			// as 1995, so newer years come first, followed by the rest of the number from position
			// 7, descending. For a connection type other than Access or SqlServer, no ORDER BY is
			// added.
			if (DConnectionMgr.instance().connectionType == DConnectionMgr.ConnectionType.Access)
            {
                AddCommandText(" ORDER BY TIL_TI.TYPE DESC, TIL_TI.SERIE DESC, IIF(INT(MID(TIL_Document.PrintNo,4,2))<50, INT(MID(TIL_Document.PrintNo,4,2))+2000, INT(MID(TIL_Document.PrintNo,4,2))+1900) DESC, MID(TIL_Document.PrintNo,7) DESC");
            }
			else if (DConnectionMgr.instance().connectionType == DConnectionMgr.ConnectionType.SqlServer)
            {
                AddCommandText(" ORDER BY TIL_TI.TYPE DESC, TIL_TI.SERIE DESC, CASE WHEN SUBSTRING(TIL_Document.PrintNo, 4, 2)  < '50' THEN '20'+SUBSTRING(TIL_Document.PrintNo, 4, 2) ELSE '19'+SUBSTRING(TIL_Document.PrintNo, 4, 2) END DESC, SUBSTRING(TIL_Document.PrintNo,7,5) DESC");
            }

			DataSet ds = GetQueryAsDataset("Navigator", "Section");
			if (ds == null)
				return "<Navigator/>";

			DataTable dt = ds.Tables[0];
			DataRowCollection rows = dt.Rows;

			if (service.filterActive)
			{
				SortedList validSections = service.makeValidSectionTable(maingroupNo);

				foreach (DataRow r in rows)
				{
					string id = r["DocId"].ToString();
					if (!validSections.ContainsKey(id))
						r.Delete();
					else if (service.isIndivid && !FilterBySerialLimit(id))
						r.Delete();
				}

				dt.AcceptChanges();
			}

			FilterReleaseAndExpireDate(rows);
			dt.AcceptChanges();

			return FixXml(ds.GetXml());
        }

		/// <summary>
		/// Takes a main group and type/serie but, unlike the WSM and TI navigators, applies no
		/// section or serial filter even when filtering is active.
		/// </summary>
		public string Get_ACC_Navigator(string maingroupNo, string type, string serie)
		{
			if (maingroupNo == "")
			{
				return "";
			}

			dataAdapter.SelectCommand.Parameters.Clear();
			SetCommandText("TILDocument.Get_ACC_Navigator", DConnectionMgr.LogicalDatabase.Catalog);

			dataAdapter.SelectCommand.Parameters.Add("@MAINGROUP_NR", OleDbType.Integer).Value	= maingroupNo;

			if (type != "" && serie != "")
			{
				AddCommandText(" AND ((TIL_ACC.TYPE) = '" + SqlText(type) + "') AND ((TIL_ACC.SERIE) = " + SqlNumber(serie) + ")");
			}

			AddCommandText(" ORDER BY TIL_ACC.TYPE DESC, TIL_ACC.SERIE DESC, TIL_Document.PrintNo");

			DataSet ds = GetQueryAsDataset("Navigator", "Section");
			if (ds == null)
				return "<Navigator/>";

			DataTable dt = ds.Tables[0];
			DataRowCollection rows = dt.Rows;


			FilterReleaseAndExpireDate(rows);
			dt.AcceptChanges();

			return FixXml(ds.GetXml());
		}

		public string Get_SEC_Navigator(string maingroupNo)
		{
			// No empty-string check here. The command text is set before the parameters are
			// cleared, which also works because the two steps are independent.
			SetCommandText("TILDocument.Get_SEC_Navigator", DConnectionMgr.LogicalDatabase.Catalog);
			dataAdapter.SelectCommand.Parameters.Clear();
			dataAdapter.SelectCommand.Parameters.Add("@MAINGROUP_NR", OleDbType.Integer).Value	= maingroupNo;

			DataSet ds = GetQueryAsDataset("Navigator", "Section");
			if (ds == null)
				return "<Navigator/>";

			DataTable dt = ds.Tables[0];
			DataRowCollection rows = dt.Rows;

			FilterReleaseAndExpireDate(rows);
			dt.AcceptChanges();

			return FixXml(ds.GetXml());
		}

		/// <summary>
		/// An empty id returns an empty string. A missing result raises ASoapException 1002, which
		/// passes through unchanged, while any other failure is wrapped with the message
		/// "GetSection".
		/// </summary>
		public string GetDocumentByDocId(string docId)
		{
			try
			{
				if (docId == "")
				{
					return "";
				}

				SetCommandText("TILDocument.GetDocumentByDocId", DConnectionMgr.LogicalDatabase.Catalog);
				dataAdapter.SelectCommand.Parameters.Clear();
				dataAdapter.SelectCommand.Parameters.Add("@DocId", OleDbType.VarChar).Value	= docId;

				DataSet ds = GetQueryAsDataset("SECTION_LIST", "TIL_SECTION");
				if (ds == null)
				{
					string errStr = "Document Id: " + docId;
					throw new ASoapException(this, 1002, errStr);
				}

                // Folds the per-language file rows of each document into one row before the XML is
                // produced.
                handle_TIL_FILE_Copies(ds, "DocId", service.language);
				return FixXml(ds.GetXml());
			}
			catch (ASoapException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new Exception("GetSection", ex);
			}
		}
		/// <summary>
		/// The info type picks the query and is compared in upper case, so "wsm" and "WSM" behave
		/// the same. An empty type uses the generic print-number query, and an unknown type returns
		/// an empty string.
		/// </summary>
		public string GetDocumentFromPrintNo(string infoType, string printNo)
		{
			try
			{
				if (printNo == "")
				{
					return "";
				}

				if (infoType.ToUpper() == "")
				{
					SetCommandText("TILDocument.GetDocumentByPrintNo", DConnectionMgr.LogicalDatabase.Catalog);
				}
				else if (infoType.ToUpper() == "WSM")
				{
					SetCommandText("TILDocument.GetWSMDocumentFromPrintNo", DConnectionMgr.LogicalDatabase.Catalog);
				}
				else if (infoType.ToUpper() == "TI")
				{
					SetCommandText("TILDocument.GetTIDocumentFromPrintNo", DConnectionMgr.LogicalDatabase.Catalog);
				}
				else if (infoType.ToUpper() == "SEC")
				{
					SetCommandText("TILDocument.GetSecDocumentFromPrintNo", DConnectionMgr.LogicalDatabase.Catalog);
				}
				else
				{
					return "";
				}

				dataAdapter.SelectCommand.Parameters.Clear();
				dataAdapter.SelectCommand.Parameters.Add("@PrintNo", OleDbType.VarChar).Value	= printNo;

				DataSet ds = GetQueryAsDataset("SECTION_LIST", "TIL_SECTION");
				if (ds == null)
				{
					string errStr = "Not found print number: " + printNo;
					throw new ASoapException(this, 1002, errStr);
				}

                handle_TIL_FILE_Copies(ds, "DocId", service.language);
                return FixXml(ds.GetXml());
			}
			catch (ASoapException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new Exception("GetSection", ex);
			}
		}
		/// <summary>
		/// The search fills hitRateList with scores per file name, and Get_TIL_WSM_ByFileBatch then
		/// uses that list to attach and filter hits. The literal flag only selects which index
		/// query runs.
		/// </summary>
		public string Search_WSM_Text(string searchStr, string mainGroups, string type, string serie, bool literal)
		{
			try
			{
					// CR 130578, we return a list of hit rate as well
					SortedList hitRateList = new SortedList();

					// Search the form based data base.
					ArrayList fileList = new ArrayList();
					if (literal)
					{
						fileList = Query_WSM_PDF_IndexSSSLeuth_Literal(searchStr, hitRateList);
					}
					else
					{
						fileList = Query_WSM_PDF_IndexSSSLeuth(searchStr, hitRateList);
					}

					// Check that this search has given some resalts.
					if (fileList.Count == 0)
					{
						return "";
					}
					else
					{
						// An empty search result still reaches this branch as one empty file name,
						// because splitting an empty string yields a single element; the batch
						// query skips empty names and ends with "in (null)".
						string fileNameResult = Get_TIL_WSM_ByFileBatch(fileList, mainGroups, type, serie, hitRateList);
						if (fileNameResult.Length > 0)
							return fileNameResult;
					}
			}
			catch (Exception ex)
			{
				throw ex;
			}
			return "";
		}

		/// <summary>
		/// Returns true to keep the document. A document with no limit data is always kept;
		/// otherwise its limits must match the service's serial filter data, exactly unless the
		/// product class is "E".
		/// </summary>
		bool FilterBySerialLimit(string docId)
		{
			// Eight slots; MakeSerLimArray fills the unused ones with empty strings.
			string[] limArr = new string[8];
			if (MakeSerLimArray(docId, ref limArr))
			{
				PDASerNoMatcher matcher = new PDASerNoMatcher();
				string prodClass = service.getSerialFilterData("PRD_CLS");
				bool exactMatch = prodClass != "E";
				if (!matcher.Match(limArr, service.serialFilterData, exactMatch))
					return false;
			}
			return true;
		}

		/// <summary>
		/// Builds one entry per limit row, formatted "component start-end PRU". For example, X,
		/// 100, 200 and "ab" give "X 100-200 AB". A ninth row would index past the array and throw
		/// IndexOutOfRangeException.
		/// </summary>
		bool MakeSerLimArray(string docId, ref string[] limArr)
		{
			// This replaces the shared command text and parameters, so any query set up before
			// this call must already have been executed.
			SetCommandText("TILDocument.MakeSerLimArray", DConnectionMgr.LogicalDatabase.Catalog);
			dataAdapter.SelectCommand.Parameters.Clear();
			dataAdapter.SelectCommand.Parameters.Add("@DocId", OleDbType.VarChar).Value	= docId;

			DataSet ds = GetQueryAsDataset("Limits");
			if (ds == null)
			{
				// A null array together with false tells FilterBySerialLimit to keep the document.
				limArr = null;
				return false;
			}

			DataTable dt = ds.Tables[0];
			DataRowCollection rows = dt.Rows;
			int limNo = 0;
			foreach(DataRow r in rows)
			{
				string limitComponent = r["LimitComponent"].ToString();
				string pru = r["PRU"].ToString();
				string limStart = r["LimitStart"].ToString();
				string limEnd = r["LimitEnd"].ToString();
				string lim = string.Format("{0} {1}-{2} {3}", limitComponent, limStart, limEnd, pru.ToUpper());
				limArr[limNo] = lim;
				limNo++;
			}
			for(int i=limNo;i<8;i++)
			{
				limArr[i] = "";
			}

			return true;
		}

		/// <summary>
		/// Removes rows that are not yet released or already expired, compared with the local time.
		/// An empty date string skips that check, and a date string that cannot be parsed throws
		/// FormatException. Rows passed in must not already be marked Deleted.
		/// </summary>
		void FilterReleaseAndExpireDate(DataRowCollection rows)
		{
			DateTime now = DateTime.Now;
			foreach (DataRow r in rows)
			{
				// Check release date.
				string relDateStr = r["RelDate"].ToString();
				// A release date equal to or later than now hides the row, so a row released at
				// this exact instant is still hidden.
				if (relDateStr.Length > 0)
				{
					DateTime relDate = DateTime.Parse(relDateStr);
					// If ralDate > today, don't show
					if (DateTime.Compare(relDate, now) >= 0)
					{
						r.Delete();
						// Moving to the next row avoids reading ExpDate from a row that was just
						// deleted.
						continue;
					}
				}

				// Check expire date.
				string expDateStr = r["ExpDate"].ToString();
				if (expDateStr.Length > 0)
				{
					DateTime expDate = DateTime.Parse(expDateStr);
					// If exDate < today, don't show
					if (DateTime.Compare(now, expDate) > 0)
					{
						r.Delete();
						continue;
					}
				}
			}
		}

		ArrayList Query_WSM_PDF_IndexSSSLeuth(string searchStr, SortedList hitRateList)
		{
			// The index for the current language lives under the service source path in
			// WSM/<language>/SSSleuthIndex.
			string pdfPath = Path.Combine(AServerConfig.instance().ServiceInfoLocalSourcePath, "WSM", language, "SSSleuthIndex");
			const int maxHits = 20;

			ServerSearch serverSearch = new ServerSearch(pdfPath);
			serverSearch.Search(searchStr);

			// The search returns one line of whitespace-separated paths, limited to maxHits
			// entries, and fills hitRateList as a side effect.
			string oneLineFileList = serverSearch.GetResult(250, maxHits, hitRateList, true).Trim();

			string[] filePairs = oneLineFileList.Split();
			ArrayList fileList = new ArrayList(filePairs.Length);

			foreach (string fn in filePairs)
			{
				// Only the file name is kept, because the batch query derives document ids from
				// it.
				fileList.Add(System.IO.Path.GetFileName(fn));
			}

			return fileList;
		}

		/// <summary>
		/// Same as Query_WSM_PDF_IndexSSSLeuth, but uses the literal result query and passes
		/// maxHits no limit.
		/// </summary>
		ArrayList Query_WSM_PDF_IndexSSSLeuth_Literal(string searchStr, SortedList hitRateList)
		{
			string pdfPath = Path.Combine(AServerConfig.instance().ServiceInfoLocalSourcePath, "WSM", language, "SSSleuthIndex");

			ServerSearch serverSearch = new ServerSearch(pdfPath);
			serverSearch.Search(searchStr);

			string oneLineFileList = serverSearch.GetResultLiteral(searchStr, pdfPath, 500, hitRateList, true).Trim();

			string[] filePairs = oneLineFileList.Split();
			ArrayList fileList = new ArrayList(filePairs.Length);

			foreach (string fn in filePairs)
			{
				fileList.Add(System.IO.Path.GetFileName(fn));
			}

			return fileList;
		}

		string FixXml(string xml)
		{
			// GetXml escapes the ampersand of character references stored in the data, so "&#233;"
			// is written as "&amp;#233;"; the replacement restores "&#233;".
			string fixedXml = xml.Replace("amp;#", "#");
			return fixedXml;
		}

		static string SqlText(string value)
		{
			// Doubles single quotes so the value can sit inside a quoted SQL literal: O'Neil
			// becomes O''Neil. Null is returned as null.
			return value == null ? value : value.Replace("'", "''");
		}

		static string SqlNumber(string value)
		{
			long number;
			// Any value that parses as a 64-bit integer in the invariant culture is returned as
			// written ("07" stays "07"); anything else becomes the SQL keyword NULL.
			if (long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
				return value;
			return "NULL";
		}

		// CR 130578:	returns also a hit list (hitRateList).
		string Get_TIL_WSM_ByFileBatch(ArrayList fileList, string mainGroup, string type, string serie, SortedList hitRateList)
		{
			// An empty file list means no hits, so no query is run.
			if (fileList.Count == 0)
			{
				return "";
			}

			// Build an expression to be used in the "SELECT. ., . , ,.,.. WHERE FileName in (expression)" clause
			// in the query strings. This is needed since the whole statement must be given in a string (you can't
			// use ADO.NET parameters for this, it seems).
			ArrayList docIdList = new ArrayList(fileList.Count);
			foreach (string s in fileList)
			{
				if (s == "")
					continue;
				// Converts a file name to a document id by dropping the extension, upper-casing it
				// and removing the language suffix: "ab12_en.pdf" with language "en" becomes
				// "AB12".
				string file = Path.GetFileNameWithoutExtension(s).ToUpper();
				string docId = file.Replace("_" + language.ToUpper(), "");
				docIdList.Add(docId);
			}

			string docIdSubSelect = GetDocument_Id_List(docIdList);
			// With no ids the clause becomes "in (null)", which keeps the SQL valid but matches
			// nothing.
			if(docIdSubSelect == string.Empty)
				docIdSubSelect = "null";

			SetCommandText("TILDocument.GetWSMSectionByFile", DConnectionMgr.LogicalDatabase.Catalog);
			dataAdapter.SelectCommand.Parameters.Clear();

			// The id list cannot be a parameter, so it replaces the {WhereFileName} placeholder in
			// the command text just loaded; this must come after SetCommandText.
			ReplaceInCommandText("{WhereFileName}", "in (" + docIdSubSelect + ")");


			if (type != "" && serie != "")
			{
				AddCommandText(" AND ((TIL_WSM.TYPE) = '" + SqlText(type) + "') AND ((TIL_WSM.SERIE) = " + SqlNumber(serie) + ")");
			}
			// An empty main group or "All" searches every main group; otherwise the result is
			// limited to that group.
			if (mainGroup != "" && mainGroup != "All")
			{
				AddCommandText(" AND ((TIL_WSM.Maingroup_Nr) = " + SqlNumber(mainGroup) + ") ");
			}

			AddCommandText(" ORDER BY TIL_WSM.Maingroup_Nr, TIL_WSM.SUBGROUP_NR, TIL_Document.PrintNo");

			DataSet dsResult = GetQueryAsDataset("TIL_WSM_ResultList", "TIL_WSM_ResultRow");
			if (dsResult == null)
				return "";

			DataTable dt = dsResult.Tables[0];
			DataRowCollection rows = dt.Rows;

			// Fill-out filter operation

			if (service.filterActive)
			{
				// Valid-section tables are built per main group and rebuilt only when the row's
				// group changes. Because results are sorted by main group first, each group's
				// table is normally built once.
				SortedList validSections = new SortedList();
				string idx = "";
				if (mainGroup != "" && mainGroup != "All")
				{
					idx = mainGroup;
					validSections = service.makeValidSectionTable(idx);
				}

				foreach (DataRow r in rows)
				{
					// MGRP must hold an integer; it is padded to two digits (3 becomes "03") to
					// match the key format given to makeValidSectionTable.
					string maingroupStr = String.Format("{0:D2}", Convert.ToInt32(r["MGRP"].ToString()));
					if(maingroupStr != idx)
					{
						idx = maingroupStr;
						validSections = service.makeValidSectionTable(idx);
					}

					string id = r["DocId"].ToString();
					if (!validSections.ContainsKey(id))
						r.Delete();
					else if (service.isIndivid && !FilterBySerialLimit(id))
						r.Delete();
				}
				// Commits the filter deletions so the hit-rate loop below does not read deleted
				// rows.
				dt.AcceptChanges();
			} // end filtering


			//==================================
			// Append hit rate column
			//==================================

			DataColumn hitCol = new DataColumn("HitRate", System.Type.GetType("System.String"));
			// Every remaining row gets a HitRate. A row whose file has no entry in hitRateList is
			// removed, and an empty score leaves the column null.
			dt.Columns.Add(hitCol);
			DataRowCollection rowCol = dt.Rows;
			foreach(DataRow r in rowCol)
			{
				// Builds the key for hitRateList from the DocId and language in upper case: DocId
				// "AB12" with language "en" gives "AB12_EN.PDF".
				string fileName = r["DocId"].ToString() + "_" + language + ".pdf";
				fileName = fileName.ToUpper();
				// Now all database entries should have a hit rate (points) attached.

				if (hitRateList[fileName] != null)
				{
					string hit = hitRateList[fileName].ToString();
					if (hit != "")
						r["HitRate"] = hit;
				}
				else
				{
					// If not found in the hit list, remove this entry in the data set!
					r.Delete();
				}
			}

			// Empty hit rate buffer
			hitRateList.Clear();

			// The hit-rate deletions must be committed before the date filter reads each row's
			// dates.
			dt.AcceptChanges();

			FilterReleaseAndExpireDate(rows);
			dt.AcceptChanges();

			return FixXml(dsResult.GetXml());

		}

		/// <summary>
		/// Joins the ids into a quoted, comma-separated SQL list: A and B'C become 'A','B''C'. An
		/// empty list gives an empty string.
		/// </summary>
		string GetDocument_Id_List(ArrayList fileList)
		{
			bool first = true;

			string strFileList = "";

			foreach (string s in fileList)
			{
				if (first)
				{
					strFileList = "'" + SqlText(s) + "'";
					first = false;
				}
				else
				{
					strFileList = strFileList + ",'" + SqlText(s) +"'";
				}
			}

			return strFileList;
		}

        /// <summary>
        /// Delete duplicate document id's from the data set
        /// </summary>
        public static void handle_TIL_FILE_Copies(DataSet ds, string key, string currrentLang)
        {
            // Keeps the first row seen for each key. If that row is not in the current language,
            // its file moves to ENG_Path/ENG_File and FilePath/FileName are blanked. Later rows
            // with the same key fill either the current-language columns or the ENG columns of
            // that first row, and are then deleted. Languages are compared case-insensitively. The
            // columns are added on every call, so calling this twice on the same table throws.
            SortedList list = new SortedList();
            // Only the first table of the DataSet is processed.
            DataTable dataTable = ds.Tables[0];

            DataColumn colENGFilePath = new DataColumn("ENG_Path", System.Type.GetType("System.String"));
            dataTable.Columns.Add(colENGFilePath);
            DataColumn colENGFile = new DataColumn("ENG_File", System.Type.GetType("System.String"));
            dataTable.Columns.Add(colENGFile);

            DataRowCollection rows = dataTable.Rows;
            foreach (DataRow r in rows)
            {
                string id = r[key].ToString();
                DataRow prevRow = (DataRow)list[id];
                if (prevRow == null) // The first time
                {
                    if (string.Compare(r["FileLang"].ToString(), currrentLang, true) != 0)
                    {
                        // set engish and blank out foreign
                        r["ENG_Path"] = r["FilePath"];
                        r["ENG_File"] = r["FileName"];

                        r["FilePath"] = "";
                        r["FileName"] = "";
                    }

                    list.Add(id, r);
                }
                else // a duplicate
                {
                    if (string.Compare(r["FileLang"].ToString(), currrentLang, true) == 0)
                    {
                        // current language
                        prevRow["FilePath"] = r["FilePath"];
                        prevRow["FileName"] = r["FileName"];
                    }
                    else
                    {
                        // English
                        prevRow["ENG_Path"] = r["FilePath"];
                        prevRow["ENG_File"] = r["FileName"];
                    }

                    r.Delete();
                }
            }
            // Removes the deleted duplicates so that only one row per key remains.
            dataTable.AcceptChanges();
        }

    }
}
