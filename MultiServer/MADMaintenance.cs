/*
 * Builds the XML for maintenance-information documents from the catalog database. GetNavigator
 * lists documents, and GetFilteredDocument returns one document's section, activities, components
 * and levels wrapped in a CompleteDocument element. Both narrow their rows the same way: each
 * row's filter goes through service.simplify and RestoreEquipmentStr,
 * service.makeValidSectionTable reports which ids the current service expression accepts, and rows
 * with a filter whose id is not accepted are deleted. For an individual product unit, rows whose
 * PRU, Introduced and Discontinued values fail PDASerNoMatcher.TimeStampMatch are dropped as well.
 * All queries share the one adapter command inherited from DAccessor, so each method sets its text
 * and parameters just before querying.
 */
using System.Web;
using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;

namespace MultiServer
{
	/// <summary>
	/// This class accesses the maintenance information documents
	/// and their activities in the catalog database.
	/// </summary>
	/// 
	[System.Runtime.InteropServices.ComVisible(false)]
	public class MADMaintenance : DAccessor
	{
		/** Constructor.
		 *
		 */
		public MADMaintenance(DService service):base(service)
		{
		}
		
		/// <summary>
		/// Returns an empty string when the query finds no documents.
		/// </summary>
		public string GetNavigator()
		{
			if(service.isIndivid)
			{
				SetCommandText("MADMaintenance.GetNavigator2", DConnectionMgr.LogicalDatabase.Catalog);
				dataAdapter.SelectCommand.Parameters.Add("@PRU", OleDbType.Char).Value = service.prodUnit;
			}
			else
				SetCommandText("MADMaintenance.GetNavigator", DConnectionMgr.LogicalDatabase.Catalog);
			DataSet ds = GetQueryAsDataset("Navigator","Document");
			if(ds == null)
				return string.Empty;
			ArrayList fl = new ArrayList();
			DataTable dt = ds.Tables["Document"];
			foreach (DataRow r in dt.Rows)
			{			
				string h = GetValue(r,"heading");
				string f = GetValue(r,"filter");
				f = service.simplify(f);

				// Ids take the form "DOC:" plus the DOCID, e.g. "DOC:42", and must match the keys
				// makeValidSectionTable returns for the pruning loop below.
				FilterEntry fe = new FilterEntry(("DOC:" + GetValue(r,"DOCID")), f);
				fl.Add(fe);
			}
			int n = fl.Count;
			string[] ids = new string[n];
			string[] expressions = new string[n];
			int index = 0;
			foreach(FilterEntry entry in fl)
			{
				ids[index] = entry.mId;
				string e = entry.mFilter;
				e = RestoreEquipmentStr(e);
				expressions[index] = e;
				index++;
			}			
			Hashtable validIdtable = new Hashtable();
			SortedList sectionIdTable = service.makeValidSectionTable(service.expression, ids, expressions);
			foreach(string key in sectionIdTable.Keys)
			{
				validIdtable.Add(key,null);
			}

			foreach (DataRow r in dt.Rows)
			{
				//prune dummy sections
				string filter = GetValue(r,"filter");
				string idKey = string.Format("DOC:{0}", GetValue(r,"DOCID"));
				// Rows with an empty filter always stay. Fill leaves rows unchanged, so Delete
				// only marks them and the foreach can carry on; AcceptChanges below removes the
				// marked rows so GetXml leaves them out.
				if (filter != string.Empty && !validIdtable.ContainsKey(idKey)) {
					r.Delete(); continue;
				}

				if(service.isIndivid)
				{
					if(! PDASerNoMatcher.TimeStampMatch(GetValue(r,"PRU"), GetValue(r,"Introduced"),GetValue(r,"Discontinued")))
					{
						r.Delete(); continue;
					}
				}
			}
			dt.AcceptChanges();
			
			return ds.GetXml();
		}

		/// <summary>
		/// Returns "" when the section query finds nothing; otherwise the activities, components
		/// and levels are appended even when they are empty.
		/// </summary>
		public string GetFilteredDocument(int id)
		{
			SetCommandText("MADMaintenance.GetSection", DConnectionMgr.LogicalDatabase.Catalog);
			this.parameters.Clear();
			this.parameters.Add("@documentId", OleDbType.Integer).Value = id;
			
			DataSet ds = GetQueryAsDataset("DocumentList","Document");
			if(ds == null)
				return "";
			if(service.isIndivid)
			{
				SetCommandText("MADMaintenance.GetCompleteDocumentActivities2", DConnectionMgr.LogicalDatabase.Catalog);
				this.parameters.Clear();
				dataAdapter.SelectCommand.Parameters.Add("@PRU", OleDbType.Char).Value = service.prodUnit;
			}
			else
			{
				SetCommandText("MADMaintenance.GetCompleteDocumentActivities", DConnectionMgr.LogicalDatabase.Catalog);
				this.parameters.Clear();
			}
			// OleDb binds parameters by position, so in the individual case the document id
			// follows the PRU value.
			this.parameters.Add("@docId", OleDbType.Integer).Value = id;
			DataSet docs = GetQueryAsDataset("Activities","Activity");
			if(docs != null)
			{
				ASession session = ASession.instance();
				ArrayList fl = new ArrayList();
				DataTable dt = docs.Tables["Activity"];
				foreach (DataRow r in dt.Rows)
				{			
					string f = GetValue(r,"filter");
					string idKey = string.Format("ACT:{0}", GetValue(r,"id"));
					f = service.simplify(f);
	
					FilterEntry fe = new FilterEntry(idKey, f);
					fl.Add(fe);
				}
				int n = fl.Count;
				string[] ids = new string[n];
				string[] expressions = new string[n];
				int index = 0;
				foreach(FilterEntry entry in fl)
				{
					ids[index] = entry.mId;
					string e = entry.mFilter;
					e = RestoreEquipmentStr(e);
					expressions[index] = e;
					index++;
				}
				Hashtable validIdtable = new Hashtable();
				SortedList sectionIdTable = service.makeValidSectionTable(service.expression, ids, expressions);
				foreach(string key in sectionIdTable.Keys)
				{
					validIdtable.Add(key,null);
				}
				foreach (DataRow r in dt.Rows)
				{
					//prune dummy sections
					string filter = GetValue(r,"filter");
					string idKey = string.Format("ACT:{0}", GetValue(r,"id"));
					if (filter != string.Empty && !validIdtable.ContainsKey(idKey)) {
						r.Delete(); continue;
					}
				
					if(service.isIndivid)
					{
						if(! PDASerNoMatcher.TimeStampMatch(GetValue(r,"PRU"), GetValue(r,"Introduced"),GetValue(r,"Discontinued")))
						{
							r.Delete(); continue;
						}
					}
					String desc = GetValue(r,"description");
					// A "@" in an activity description becomes a dotted leader, e.g. "Oil@2 l"
					// becomes "Oil ............... 2 l".
					if (desc.IndexOf("@") >= 0)
					{
						r["description"] = desc.Replace("@", " ............... ");
					}
				}
				dt.AcceptChanges();
			}

			// GetComponentList and GetLevels reuse the shared command, and the parameters from the
			// activities query are still attached to it.
			return "<CompleteDocument>" + (ds==null?"":ds.GetXml()) + (docs==null?"":docs.GetXml()) + 
				GetComponentList() + GetLevels() + "</CompleteDocument>";
		}

		private class FilterEntry
		{
			public string mId = "";
			public string mFilter = "";

			public FilterEntry(string id, string filter)
			{
				mId = id;
				mFilter = filter;
			}

			public bool isValid()
			{
				return (mFilter != string.Empty);
			}			
		}

		/// <summary>
		/// Returns "" for an empty info type or print number. A print number with no rows raises
		/// ASoapException code 1002, which passes through unchanged, while any other error is
		/// wrapped.
		/// </summary>
		public string GetSection(string infoType, string printNo)
		{
			try
			{
				if(infoType == "" || printNo == "")
					return "";
				SetCommandText("MADMaintenance.GetSection", DConnectionMgr.LogicalDatabase.Catalog);
				this.dataAdapter.SelectCommand.Parameters.Clear();
				this.dataAdapter.SelectCommand.Parameters.Add("@DocType", OleDbType.VarChar).Value = infoType.ToUpper();
				this.dataAdapter.SelectCommand.Parameters.Add("@PrintNo", OleDbType.VarChar).Value = printNo;
				DataSet ds = GetQueryAsDataset("SECTION_LIST","SECTION");
				if(ds == null)
				{
					string reason = "Not found print number: " + printNo;
					throw new ASoapException(this, 1002, reason);
				}
				string xml = ds.GetXml();
				// hack to change any encoded character in UTF data from binary to dec numeric
				// this is so that they will be processed as symbols rather than as binary code by XSLT
				string newXml = xml.Replace("amp;#","#"); // this corrects string as def above
				return newXml;
			}
			catch(ASoapException){throw;}
			catch(Exception e)
			{
				throw new Exception("GetSection", e);
			}
		}


		/// <summary>
		/// Splits on "!" and then on "&amp;", prefixes each part with "FPC-" and rejoins with the
		/// same separators. For "A&amp;B!C", "A&amp;B" becomes "FPC-A&amp;FPC-B", a "!" follows
		/// because more parts remain, and "C" gives "FPC-C", so the result is
		/// "FPC-A&amp;FPC-B!FPC-C". An empty part between "!!" adds nothing but keeps its
		/// separator, while an empty piece inside an "&amp;" group still becomes "FPC-".
		/// </summary>
		private string RestoreEquipmentStr(string eqpString)
		{
			string restoredStr = "";
			int count = 1;
			string[] inputEqpArray = eqpString.Split('!'); // by '!'
			foreach (string partStr in inputEqpArray) {
				if (partStr.LastIndexOf("&") >= 0)
				{
					string restoredPartStr = "";
					string[] splittedPartStrArray = partStr.Split('&'); // by '&'
					foreach (string splittedPartStr in splittedPartStrArray) {
						string prop = "FPC-"+splittedPartStr;
						if (restoredPartStr!="")
							restoredPartStr += "&";
						restoredPartStr += prop;
					}
					restoredStr += restoredPartStr;
				}
				else if (partStr != "")
				{
					string prop = "FPC-"+partStr;
					restoredStr += prop;
				}
				if (inputEqpArray.Length>count)
				{
					restoredStr += "!";
					count ++;
				}
			}
			return (restoredStr);
		}

		/// <summary>
		/// Returns "" when no components are found, so the component list is then absent from the
		/// document.
		/// </summary>
		private string GetComponentList()
		{
			SetCommandText("MADMaintenance.GetComponentList", DConnectionMgr.LogicalDatabase.Catalog);
			return this.GetQueryAsXml("ComponentList","Component");
		}

		private string GetLevels()
		{
			SetCommandText("MADMaintenance.GetLevels", DConnectionMgr.LogicalDatabase.Catalog);
			DataSet ds = GetQueryAsDataset("Levels","Level1");
			// An empty Levels element stands in when no levels are found, so the document always
			// carries one.
			if(ds == null)
				return "<Levels/>";
			return ds.GetXml();
		}

	}
} // end of namespace
