/*
 * Builds the XML answers for a parts catalogue service: a maingroup navigator, a full part
 * section, section searches by part number, description, component code or system name, part
 * descriptions and a replacement tree. Each public method loads a named query into the inherited
 * command and data adapter, binds OleDb parameters in the order the query's ? markers appear,
 * loads a DataSet and returns it through GetXml. When service.filterActive is set, rows are pruned
 * with the service's valid-section tables, per-ecoNo exclusion lists, an optional catalogue
 * section list and serial limits. Headings, filter translations, exchange ids and exclusion lists
 * are cached in the ASession instance. Every query shares one command, so any helper that runs a
 * query replaces its text and parameters, and the caches must be filled before a caller sets its
 * own command text.
 */
namespace MultiServer
{
	using System;
	using System.Collections;
	using System.Data;
	using System.Data.OleDb;
	using System.Xml;
	using System.Web.Services;
	using System.Runtime.InteropServices;

	/// <summary>
	/// Every method here works through the single select command of the inherited dataAdapter, so a
	/// method must finish binding and running its query before it calls a helper that runs another
	/// one.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class PCDPartSection : DAccessor
	{
		//-------------------------------------------------
		public PCDPartSection(DService service) : base(service)
		{
		}

		//-------------------------------------------------
		public string GetMaingroupNav(string maingroupNo)
		{

			// Returns the sections of one maingroup as Section rows under Navigator, each with an
			// SHTEXT heading, followed by the maingroup footnotes, all wrapped in MGRPNAV. The
			// caches that IsValidSection reads are filled first.
			ASession  session = ASession.instance();

			// The catalogue section list is treated as unloaded while it is empty, and is only
			// loaded when a catalogue id is set. If the catalogue query returns nothing, the list
			// stays empty and the load is tried again on the next call.
			if (session.mMultiSession.useCatalogueId != null && session.mMultiSession.useCatalogueId != string.Empty && 
				session.mMultiSession.validCatalogSections.Count == 0)
			{
				FillCatalogueList();
			}

			if (session.mMultiSession.ecoNo > 0)
			{
				// The exclusion table holds one SortedList per ecoNo, and a null entry means that
				// ecoNo has not been loaded yet. The loader stores an empty list even when no rows
				// come back, so each ecoNo is queried only once.
				if (session.mMultiSession.sOrderExcludedSections.Count == 0 ||
					session.mMultiSession.sOrderExcludedSections[session.mMultiSession.ecoNo] == null)
				{
					FillSOrderExcludeSectionList();
				}
			}

			if (session.partsSectionHeadingTable == null)
			{
				session.partsSectionHeadingTable = new SortedList();
			}

			// Headings are cached per maingroupNo string exactly as passed. GetSectionHeadings
			// stores nothing when its query returns no rows, so in that case the lookup below
			// finds no list and the query is retried on the next call.
			if (session.partsSectionHeadingTable.ContainsKey(maingroupNo) == false)
			{
				GetSectionHeadings(maingroupNo);
			}

			// The valid-section table is built lazily by the first row that reaches the filter,
			// and only when filtering is on.
			SortedList validSections = null;
			// The matcher exists only when filtering is on. IsValidSection uses it only when
			// service.isIndivid is set.
			PDASerNoMatcher matcher = null;
			if (service.filterActive == true)
			{
				matcher = new PDASerNoMatcher();
			}

			// This comes after the cache loaders because each of them runs its own query on the
			// same command and would overwrite this text.
			this.SetCommandText("PCDPartSection.GetMaingroupNavQuery", DConnectionMgr.LogicalDatabase.Catalog);

			dataAdapter.SelectCommand.Parameters.Clear();
			dataAdapter.SelectCommand.Parameters.Add("@MAINGROUP_NR",OleDbType.Integer).Value = maingroupNo;

			string xmlString = "";
			DataSet ds = GetQueryAsDataset("Navigator", "Section");
			// A null DataSet yields an empty Navigator element. In that case the footnotes are not
			// fetched.
			if (ds == null)
			{
				return "<Navigator/>";
			}

			DataTable table = ds.Tables[0];
			// SHTEXT is added so a heading can be stored on each row and written by GetXml. Rows
			// with no matching heading leave it null.
			DataColumn columnHead = new DataColumn("SHTEXT",
				System.Type.GetType("System.String"));
			table.Columns.Add(columnHead);
			DataRowCollection rows = table.Rows;
			{
				foreach (DataRow r in rows)
				{
					if (service.filterActive == true)
					{
						if (validSections == null)
						{
							// The maingroup is padded to two digits before it is handed to the
							// service, so "5" becomes "05".
							string mgrp = string.Format("{0:D2}", Convert.ToInt32(maingroupNo));
							validSections = service.makeValidSectionTable(mgrp);
						}
						if (IsValidSection(r, validSections, matcher) == false)
						{
							// Delete is followed by continue because the fields of a deleted row
							// can no longer be read by the heading lookup below.
							r.Delete();
							continue;
						}
					}


					string mgrp2 = string.Format("{0:D2}", Convert.ToInt32(r["MGRP"].ToString()));
					// For example, MGRP 5, SGRP 12 and SECID 30 give the key "05120030".
					// GetSectionHeadings uses the same key format.
					string key = GetSectionKey(r);
					// This reads the list cached under the raw maingroupNo, which is the key the
					// loader above stored. The list can be null if the headings query found
					// nothing.
					SortedList heddingList = (SortedList)session.partsSectionHeadingTable[maingroupNo];
					if (heddingList != null && heddingList.ContainsKey(key))
					{   
						string heading = heddingList[key].ToString();
						r["SHTEXT"] = heading;
					}

				}
				xmlString = ds.GetXml();
				// The footnotes XML is appended as text after the DataSet XML, inside the same
				// MGRPNAV wrapper.
				string navigatorFootNotes = GetNavigatorFootNotes(maingroupNo);
				return "<MGRPNAV>" + xmlString + navigatorFootNotes + "</MGRPNAV>";
			}
		}

		//---------------------------------------------------------
		public string GetPartSection(string maingroupNo, string subGroupNo, 
			string secId, string type, string serie)
		{
			// Assembles one section page: the section header row with its heading, then section
			// footnotes, column heading footnotes, part rows, row footnotes, package references
			// and TI references, each produced by its own helper query and concatenated inside
			// SECTIONS. Unlike the navigator, this method does not apply the section-level filter
			// itself. Only GetPartRows and GetPartPackageRef filter their own rows.
			string returnValue = string.Empty; 

			try
			{
				ASession session = ASession.instance();
				if (session.partsSectionHeadingTable == null)
				{
					session.partsSectionHeadingTable = new SortedList();
				}

				if (session.partsSectionHeadingTable.ContainsKey(maingroupNo) == false)
				{
					// Headings are loaded before the section query is set, because
					// GetSectionHeadings reuses the shared command.
					GetSectionHeadings(maingroupNo);
				}

	
				this.SetCommandText("PCDPartSection.GetPartSectionQuery", DConnectionMgr.LogicalDatabase.Catalog);

				dataAdapter.SelectCommand.Parameters.Clear();
				// The three parameters are bound in the order the query's ? markers expect. OleDb
				// binds by position and ignores the names.
				dataAdapter.SelectCommand.Parameters.Add("@MAINGROUP_NR",OleDbType.Integer).Value = maingroupNo;
				dataAdapter.SelectCommand.Parameters.Add("@SUBGROUP_NR",OleDbType.Integer).Value = subGroupNo;
				dataAdapter.SelectCommand.Parameters.Add("@SECTION_NR",OleDbType.Integer).Value = secId;
			
				DataSet ds = GetQueryAsDataset("SECTIONS", "S");
				// An empty string, not an empty SECTIONS element, is returned when the section
				// itself is not found. The helpers are then not called.
				if (ds == null)
				{
					return string.Empty;
				}
				DataTable table = ds.Tables[0];
				DataColumn columnHead = new DataColumn("SHTEXT",
					System.Type.GetType("System.String"));
				table.Columns.Add(columnHead);
				DataRowCollection rows = table.Rows;
				{
					foreach (DataRow r in rows)
					{
						string mgrp2 = string.Format("{0:D2}", Convert.ToInt32(r["MGRP"].ToString()));
						string key = GetSectionKey(r);
						SortedList heddingList = (SortedList)session.partsSectionHeadingTable[maingroupNo];
						if (heddingList != null && heddingList.ContainsKey(key))
						{   
							string heading = heddingList[key].ToString();
							r["SHTEXT"] = heading;
						}
				    }
					// The header XML is captured now. The helpers below each replace the shared
					// command, but this DataSet is already filled and is not affected.
					string xmlString = ds.GetXml();

					// The helpers run one after another, each rebinding its own parameters. Each
					// one wraps its own failure in an Exception named after itself, and the catch
					// below wraps that again.
					string partSectionFootNotes = GetPartSectionFootNotes(maingroupNo, subGroupNo, secId);
					string columnHeadingFootNotes = GetColumnHeadingFootNotes(maingroupNo, subGroupNo, secId);
					string partRows = GetPartRows(maingroupNo, subGroupNo, secId);
					string partRowFootNotes = GetPartRowFootNotes(maingroupNo, subGroupNo, secId);
					string partPackageRef = GetPartPackageRef(maingroupNo, subGroupNo, secId);
					// type and serie narrow the TI references only when both are non-empty.
					string tiReferences = GetTIReferences(maingroupNo, subGroupNo, secId, type, serie);


					// GetXml wraps the rows in the DataSet element. Reparsing and taking only the
					// first child keeps just the first header row and avoids nesting a second
					// SECTIONS element inside the wrapper built below.
					XmlDocument doc = new XmlDocument();
					doc.LoadXml(xmlString);
					XmlNode currentNode = doc.DocumentElement;
					XmlNode sectionsNode = currentNode.FirstChild;

					returnValue = "<SECTIONS>" + 
						sectionsNode.OuterXml +
						partSectionFootNotes + 
						columnHeadingFootNotes + 
						partRows + 
						partRowFootNotes + 
						partPackageRef +
						tiReferences +
						"</SECTIONS>";

				}
			}
			catch (Exception e)
			{
				// Any failure, including one from a helper, is rethrown with the message
				// "GetPartSection" and the original exception kept as the inner exception.
				throw new Exception("GetPartSection", e);
			}

			return returnValue;
		}

		//-------------------------------------------------
		public string SearchPartNoInSection(string partNo, string maingroupId)
		{
			// Finds the section rows that use a part number, optionally limited to one maingroup.
			// The result then passes through row filtering, limit-text translation and collapsing
			// into one row per section with a heading.
			ASession session = ASession.instance();
			// PrepareFilter must run before SetCommandText, because its loaders run their own
			// queries on the shared command.
			PrepareFilter();

			this.SetCommandText("PCDPartSection.SearchPartNoInSectionQuery", DConnectionMgr.LogicalDatabase.Catalog);

			dataAdapter.SelectCommand.Parameters.Clear();
			dataAdapter.SelectCommand.Parameters.Add("@PART_NR", OleDbType.Integer).Value = partNo;

			// An empty maingroupId searches all maingroups. The extra clause adds a second ?
			// marker, so its parameter is added after @PART_NR to match that position.
			if (maingroupId != string.Empty)
			{
				this.AddCommandText(" AND (SR.MAINGROUP_NR = ?) ");
				dataAdapter.SelectCommand.Parameters.Add("@MAINGROUP_NR",OleDbType.Integer).Value = maingroupId;
			}

			// ORDER BY is appended last, after any optional condition. The order decides which row
			// of each section InsertSectionHeadings keeps, namely the lowest one in this order.
			this.AddCommandText(" ORDER BY SR.MAINGROUP_NR, SR.SUBGROUP_NR, SR.SECTION_NR, SR.SECTION_ROW_NR");

			DataSet ds = GetQueryAsDataset("ResultList", "ResultRow");
			if (ds == null)
			{
				string strDependency = "Not found: " + partNo;
				if (maingroupId != string.Empty)
				{
					strDependency = strDependency + " in maingroup " + maingroupId;
				}
				// No matching rows raise ASoapException 1002 with a message naming the value
				// searched for, for example "Not found: 123 in maingroup 5".
				throw new ASoapException(this, 1002, strDependency);
			}
			
			// The order matters here. FilterPartRows removes rows and throws if none remain,
			// TranslateFilters rewrites LIMIT_STRING, and then InsertSectionHeadings collapses
			// what is left into one row per section.
			FilterPartRows(ds);
			TranslateFilters(ds);
			InsertSectionHeadings(ds);

			return ds.GetXml();
		}

		//-------------------------------------------------
		public string SearchPartDescInSection(string description, string maingroupId)
		{
			// Searches section rows whose text matches a LIKE pattern, optionally within one
			// maingroup, and post-processes the result like the part-number search.
			ASession session = ASession.instance();
			PrepareFilter();

			dataAdapter.SelectCommand.Parameters.Clear();

			this.SetCommandText("PCDPartSection.SearchPartDescInSectionQuery", DConnectionMgr.LogicalDatabase.Catalog);
			// WHERE is appended here so that the optional maingroup condition, which ends in AND,
			// and the LIKE condition both follow it. Their parameters are added in that same order
			// to match the ? positions.
			this.AddCommandText(" WHERE ");

			if (maingroupId != string.Empty)
			{
				this.AddCommandText(" SR.MAINGROUP_NR = ? AND ");
				dataAdapter.SelectCommand.Parameters.Add("@MAINGROUP_NR",OleDbType.Integer).Value = maingroupId;
			}

			// Every * becomes % only when the value starts or ends with *. For example, "brake*"
			// becomes "brake%" and "*pad*" becomes "%pad%", while "a*b" is left as it is. A value
			// with no * gets no wildcard added.
			if (description.EndsWith("*"))
			{
				description = description.Replace("*", "%");
			}
			else if (description.StartsWith("*"))
			{
				description = description.Replace("*", "%");
			}

			this.AddCommandText(" SRL.TEXTVALUE LIKE ? ");
			dataAdapter.SelectCommand.Parameters.Add("@TEXTVALUE",OleDbType.VarChar).Value = description;
			// ORDER BY is appended after the LIKE condition so that it closes the statement.
			this.AddCommandText(" ORDER BY SR.MAINGROUP_NR, SR.SUBGROUP_NR, SR.SECTION_NR, SR.SECTION_ROW_NR");

			DataSet ds = GetQueryAsDataset("ResultList", "ResultRow");
			if (ds == null)
			{
				string strDependency = "Not found: " + description;
				if (maingroupId != string.Empty)
				{
					strDependency = strDependency + " in maingroup " + maingroupId;
				}
				// The same 1002 "Not found" error as in the part-number search, naming the
				// description after wildcard replacement.
				throw new ASoapException(this, 1002, strDependency);
			}

			FilterPartRows(ds);
			TranslateFilters(ds);
			InsertSectionHeadings(ds);

			return ds.GetXml();
		}

		//-------------------------------------------------
		public string SearchCompCodeInSection(string compCode, string maingroupId)
		{
			// Searches section rows by component code, optionally within one maingroup, and
			// post-processes the result like the part-number search.
			ASession session = ASession.instance();
			PrepareFilter();

			dataAdapter.SelectCommand.Parameters.Clear();

			this.SetCommandText("PCDPartSection.SearchCompCodeInSection", DConnectionMgr.LogicalDatabase.Catalog);
			// The component code is bound first, so the query text must contain its ? before the
			// optional maingroup clause appended below.
			dataAdapter.SelectCommand.Parameters.Add("@COMPONENT_CODE",OleDbType.VarChar).Value = compCode;

			if (maingroupId != string.Empty)
			{
				// The optional maingroup clause adds the second ? marker, and its parameter is
				// added second to match.
				this.AddCommandText(" AND SR.MAINGROUP_NR = ? ");
				dataAdapter.SelectCommand.Parameters.Add("@MAINGROUP_NR",OleDbType.Integer).Value = maingroupId;
			}

			this.AddCommandText(" ORDER BY SR.MAINGROUP_NR, SR.SUBGROUP_NR, SR.SECTION_NR, SR.SECTION_ROW_NR");

			DataSet ds = GetQueryAsDataset("ResultList", "ResultRow");
			if (ds == null)
			{
				string strDependency = "Not found: " + compCode;
				if (maingroupId != string.Empty)
				{
					strDependency = strDependency + " in maingroup " + maingroupId;
				}
				throw new ASoapException(this, 1002, strDependency);
			}

			// FilterPartRows can itself throw 1002 when filtering removes every row, so the search
			// can still fail after the query found matches.
			FilterPartRows(ds);
			TranslateFilters(ds);
			InsertSectionHeadings(ds);

			return ds.GetXml();
		}

		//-------------------------------------------------
		public string SearchSystemNameInSection(string systemName, string maingroupId)
		{
			// Finds sections whose system name contains the given text anywhere, using %text%,
			// optionally within one maingroup. Unlike the other searches, it filters whole
			// sections only and does not collapse rows, and it loads headings per padded maingroup
			// of each result row.
			ASession session = ASession.instance();

			PrepareFilter();

			PDASerNoMatcher matcher = null;
			if (service.filterActive == true)
			{
				matcher = new PDASerNoMatcher();
			}

			this.SetCommandText("PCDPartSection.SearchSystemNameInSection", DConnectionMgr.LogicalDatabase.Catalog);

			dataAdapter.SelectCommand.Parameters.Clear();
			// The value is wrapped in % on both sides, so "pump" matches any name that contains
			// "pump".
			dataAdapter.SelectCommand.Parameters.Add("@systemName_1",OleDbType.VarChar).Value = "%" + systemName + "%";

			if (maingroupId != string.Empty)
			{
				this.AddCommandText(" AND S.MAINGROUP_NR = ? ");
				// The parameter name differs from the others, but binding is positional, so only
				// its place after @systemName_1 matters.
				dataAdapter.SelectCommand.Parameters.Add("@S.MAINGROUP_NR",OleDbType.Integer).Value = maingroupId;
			}

			this.AddCommandText(" ORDER BY S.MAINGROUP_NR, S.SUBGROUP_NR, S.SECTION_NR");

			DataSet ds = GetQueryAsDataset("ResultList","ResultRow");
			if (ds == null)
			{
				string strDependency = "Not found: " + systemName;
				if (maingroupId != string.Empty)
				{
					strDependency = strDependency + " in maingroup " + maingroupId;
				}
				throw new ASoapException(this, 1002, strDependency);
			}

			DataTable table = ds.Tables[0];
			DataColumn columnHead = new DataColumn("SHTEXT",
				System.Type.GetType("System.String"));
			table.Columns.Add(columnHead);
			DataRowCollection rows = table.Rows;
			{
				foreach (DataRow r in rows)
				{
					string mgrp = string.Format("{0:D2}", Convert.ToInt32(r["MGRP"].ToString()));
					if (service.filterActive == true)
					{
						// The valid-section table is rebuilt for every row from that row's own
						// maingroup, because the results can span several maingroups.
						SortedList validSections = service.makeValidSectionTable(mgrp);
						if (IsValidSection(r, validSections, matcher) == false)
						{
							r.Delete();
							continue;
						}
					}

					if (session.partsSectionHeadingTable == null)
					{
						session.partsSectionHeadingTable = new SortedList();
					}

					// Here the heading cache is keyed by the padded maingroup, for example "05".
					// It is shared with other callers only when they pass the same string.
					if (session.partsSectionHeadingTable.ContainsKey(mgrp) == false)
					{
						GetSectionHeadings(mgrp);
					}


					string key = GetSectionKey(r);
					SortedList heddingList = (SortedList)session.partsSectionHeadingTable[mgrp];
					if (heddingList != null && heddingList.ContainsKey(key))
					{   
						string heading = heddingList[key].ToString();
						r["SHTEXT"] = heading;
					}
				}

				// AcceptChanges removes the rows deleted by the filter, so the count below counts
				// only the rows that were kept.
				ds.AcceptChanges();
				{
					DataTable table1 = ds.Tables[0];
					{
						DataRowCollection rRows = table1.Rows;
						{
							// When the filter removed every section, the same 1002 "Not found"
							// error is raised as for an empty query.
							if (rRows.Count <= 0)
							{
								string strDependency = "Not found: " + systemName;
								if (maingroupId != string.Empty)
								{
									strDependency = strDependency + " in maingroup " + maingroupId;
								}
								throw new ASoapException(this, 1002, strDependency);
							}

							// TranslateFilters needs a LIMIT_STRING column in this query's result.
							TranslateFilters(ds);
							return ds.GetXml();
						}
					}
				}
			}
		}

		//-------------------------------------------------
		public string GetPartDescriptions(string partNos)
		{
			// Takes part numbers separated by '@' and returns their descriptions as
			// PARTLIST/PARTROW XML, or an empty string when the input or the result is empty.
			if (partNos == string.Empty)
			{
				return string.Empty;
			}
			string inPartNos = "";

			// Empty pieces are skipped and a trailing comma is trimmed. For example, "100@@200@"
			// splits into "100", "", "200" and "", which gives "100,200".
			string[] partNoArray = partNos.Split('@');
			for (int i = 0; i < partNoArray.Length; i++)
			{
				if (partNoArray[i].Length == 0) continue;
				inPartNos += partNoArray[i];
				if (i < partNoArray.Length - 1)
				{
					inPartNos += ",";
				}
			}

			if (inPartNos.EndsWith(","))
			{
				inPartNos = inPartNos.Substring(0, inPartNos.Length - 1);
			}

			// One ? placeholder is built per value, for example "?,?" for two values. Its count
			// matches the parameters bound below, one per value and in the same order.
			string[] partNoValues = inPartNos.Split(',');
			string partNoPlaceholders = "";
			for (int i = 0; i < partNoValues.Length; i++)
			{
				if (partNoPlaceholders != "")
				{
					partNoPlaceholders += ",";
				}
				partNoPlaceholders += "?";
			}

			this.SetCommandText("PCDPartSection.GetPartDescriptionsQuery", DConnectionMgr.LogicalDatabase.Catalog);
			// The placeholders are put into the {PartnoList} slot of the query text. The values
			// are never inserted into the text itself; they are bound as VarChar parameters.
			this.ReplaceInCommandText("{PartnoList}", partNoPlaceholders);
			
			ASession session = ASession.instance();
			// The session market decides which sell-parts table name fills {SellPartsTable}. Any
			// market other than "SLA" uses RADAB_SELL_PARTS.
			if (session.userMarket == "SLA") 
			{
				this.ReplaceInCommandText("{SellPartsTable}", "GLASS_SELL_PARTS");
			}
			else 
			{
				this.ReplaceInCommandText("{SellPartsTable}", "RADAB_SELL_PARTS");
			}

			dataAdapter.SelectCommand.Parameters.Clear();
			for (int i = 0; i < partNoValues.Length; i++)
			{
				dataAdapter.SelectCommand.Parameters.Add("@PART_NR" + i, OleDbType.VarChar).Value = partNoValues[i];
			}

			DataSet ds = GetQueryAsDataset("PARTLIST", "PARTROW");
			if (ds == null)
			{
				return "";
			}

			return ds.GetXml();
		}

		//-------------------------------------------------
		public string GetReplacementsTree(string partNo)
		{
			// Returns the replacement chain of a part as nested CHILD elements under root. The
			// result is the document's InnerXml, which includes the XML declaration. An empty part
			// number gives an empty string.
			if (partNo == "")
			{
				return "";
			}

			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><root></root>");
			XmlNode parent = xmlDoc.DocumentElement;

			// The top level starts with an empty ancestor chain.
			GetReplacementsTreeLevel(partNo, "", parent, xmlDoc);

			string xmlString = xmlDoc.InnerXml;
			return xmlString;
		}

		//-------------------------------------------------
		public void GetReplacementsTreeLevel(string partNo, string parentPartNo, XmlNode root, XmlDocument doc)
		{
			// Adds one CHILD element under root for each replacement row of partNo, containing
			// only the non-empty columns. It recurses into the superseding part when the
			// supersession code is "*".
			if (partNo == "")
			{
				return;
			}

			// The query is reset at every level. The outer loop iterates rows that are already
			// loaded, so a recursive call overwriting the shared command does not disturb it.
			SetCommandText("PCDPartSection.GetReplacementsTreeLevelQuery", DConnectionMgr.LogicalDatabase.Catalog);
			ASession session = ASession.instance();
			// As in GetPartDescriptions, the market picks the concrete sell-parts and replacement
			// table names.
			if (session.userMarket == "SLA") 
			{
				this.ReplaceInCommandText("{SellPartsTable}", "GLASS_SELL_PARTS");
				this.ReplaceInCommandText("{Replacement}", "GLASS_REPLACEMENT");
			}
			else 
			{
				this.ReplaceInCommandText("{SellPartsTable}", "RADAB_SELL_PARTS");
				this.ReplaceInCommandText("{Replacement}", "RADAB_REPLACEMENT");
			}

			dataAdapter.SelectCommand.Parameters.Clear();
			dataAdapter.SelectCommand.Parameters.Add("@SupersededPartNo", OleDbType.VarChar).Value = partNo;
			DataSet ds = GetQueryAsDataset("REPLACE", "PARTROW");

			if (ds != null)
			{
				DataTable table = ds.Tables[0];
				DataRowCollection rows = table.Rows;		

				foreach (DataRow r in rows)
				{
					// CHILD is appended before its content, so a row whose columns are all empty
					// still yields an empty CHILD.
					XmlElement child = doc.CreateElement("CHILD");
					root.AppendChild(child);
			
					string supseededby = r["SupersededByPartNo"].ToString();
					if (supseededby.Length > 0)
					{
						XmlElement supseededbyElement = doc.CreateElement("superSeededByPartNo");
						supseededbyElement.InnerText = supseededby;
						child.AppendChild(supseededbyElement);
					}
				
					string supersessioncode = r["SupersessionCode"].ToString();
					if (supersessioncode.Length > 0)
					{
						XmlElement supersessioncodeElement = doc.CreateElement("supersessionCode");
						supersessioncodeElement.InnerText = supersessioncode;
						child.AppendChild(supersessioncodeElement);
					}
						
					string q = r["Quant"].ToString();
					if (q.Length > 0)
					{
						XmlElement quantElement = doc.CreateElement("quant");
						quantElement.InnerText = q;
						child.AppendChild(quantElement);
					}

					string remark = r["Remark"].ToString();
					if (remark.Length > 0)
					{
						XmlElement remarkElement = doc.CreateElement("remark");
						remarkElement.InnerText = remark;
						child.AppendChild(remarkElement);
					}

					string desc = r["PartDescription"].ToString();
					if (desc.Length > 0)
					{
						XmlElement descElement = doc.CreateElement("partDescription");
						descElement.InnerText = desc;
						child.AppendChild(descElement);
					}

					string sellPartNo = r["SELL_PARTNO"].ToString();
					if (sellPartNo.Length > 0)
					{
						XmlElement sellElement = doc.CreateElement("SELL");
						sellElement.InnerText = sellPartNo;
						child.AppendChild(sellElement);
					}

					// Only code "*" with a non-empty successor is followed further. Successors
					// under any other code are listed but not expanded.
					if (supersessioncode == "*" && supseededby.Length > 0)
					{
						// parentPartNo: the part numbers of the levels above, separated by ';'
						if ((";" + parentPartNo + ";" + partNo + ";").IndexOf(";" + supseededby + ";") >= 0)
						{
							// A successor already on the chain raises 1002. For example, A
							// replaced by B checks ";;A;" and recurses with parentPartNo ";A". If
							// B is then replaced by A, ";;A;B;" contains ";A;", so it throws. A
							// part that replaces itself is caught at the first level.
							string strDependency = "Unvalid reference for partno: " + supseededby;
							throw new ASoapException(this, 1002, strDependency);
						}
						// The new CHILD becomes the parent of the next level, and the chain grows
						// by the current part.
						GetReplacementsTreeLevel(supseededby, parentPartNo + ";" + partNo, child, doc); // recursive nesting
					}
				}
			}
		}

		//-------------------------------------------------
		public string GetNavigatorFootNotes(string maingroupNo)
		{
			// Returns the footnotes of a maingroup in the service language as SECTION_FN_LIST XML.
			// Failures are rethrown wrapped under the method name.
			try
			{
				this.SetCommandText("PCDPartSection.navigatorFootnotesQuery", DConnectionMgr.LogicalDatabase.Catalog);

				dataAdapter.SelectCommand.Parameters.Clear();
				dataAdapter.SelectCommand.Parameters.Add("@Maingroup_nr", OleDbType.Integer).Value = maingroupNo;
				dataAdapter.SelectCommand.Parameters.Add("@Language_Code", OleDbType.VarChar).Value = service.language;

				return GetQueryAsXml("SECTION_FN_LIST", "SECTION_FN");
			}
			catch (Exception e)
			{
				throw new Exception("GetNavigatorFootNotes", e);
			}
		}

		//-------------------------------------------------
		public string GetPartSectionFootNotes(string maingroupNo, string subGroupNo, string secId)
		{
			// Returns the footnotes of one section in the service language as SECTION_FN_LIST XML.
			// The four parameters follow the query's ? order.
			try
			{
				this.SetCommandText("PCDPartSection.footnotesQuery", DConnectionMgr.LogicalDatabase.Catalog);

				dataAdapter.SelectCommand.Parameters.Clear();
				dataAdapter.SelectCommand.Parameters.Add("@Maingroup_nr", OleDbType.Integer).Value = maingroupNo;
				dataAdapter.SelectCommand.Parameters.Add("@Subgroup_nr", OleDbType.Integer).Value = subGroupNo;
				dataAdapter.SelectCommand.Parameters.Add("@Section_nr", OleDbType.Integer).Value = secId;
				dataAdapter.SelectCommand.Parameters.Add("@Language_Code", OleDbType.VarChar).Value = service.language;
				
				return GetQueryAsXml("SECTION_FN_LIST", "SECTION_FN");
			}
			catch (Exception e)
			{
				throw new Exception("GetPartSectionFootNotes", e);
			}
		}

		//-------------------------------------------------
		public string GetColumnHeadingFootNotes(string maingroupNo, string subGroupNo, string secId)
		{
			// Returns the column heading footnotes of one section. Unlike the other footnote
			// queries, the language here is bound as OleDbType.Char.
			try
			{
				this.SetCommandText("PCDPartSection.columnFootnotesQuery", DConnectionMgr.LogicalDatabase.Catalog);

				dataAdapter.SelectCommand.Parameters.Clear();
				dataAdapter.SelectCommand.Parameters.Add("@MAINGROUP_NR", OleDbType.Integer).Value = maingroupNo;
				dataAdapter.SelectCommand.Parameters.Add("@SUBGROUP_NR", OleDbType.Integer).Value = subGroupNo;
				dataAdapter.SelectCommand.Parameters.Add("@SECTION_NR", OleDbType.Integer).Value = secId;
				dataAdapter.SelectCommand.Parameters.Add("@LANGUAGE_CODE", OleDbType.Char).Value = service.language;

				return GetQueryAsXml("COL_HEAD_FN_LIST", "COL_HEAD_FN");
			}
			catch (Exception e)
			{
				throw new Exception("GetColumnHeadingFootNotes", e);
			}
		}

		//-------------------------------------------------
		string GetPartRows(string maingroupNo, string subGroupNo, string secId)
		{
			// Returns the part rows of one section as ROWS/SR XML. When filtering is on, it
			// removes excluded rows and rows outside the valid row table. Each remaining row that
			// has a part number gets that part's exchange ids.
			try
			{
				this.SetCommandText("PCDPartSection.GetPartSectionRowsQuery", DConnectionMgr.LogicalDatabase.Catalog);

				dataAdapter.SelectCommand.Parameters.Clear();
				dataAdapter.SelectCommand.Parameters.Add("@MAINGROUP_NR",OleDbType.Integer).Value = maingroupNo;
				dataAdapter.SelectCommand.Parameters.Add("@SUBGROUP_NR",OleDbType.Integer).Value = subGroupNo;
				dataAdapter.SelectCommand.Parameters.Add("@SECTION_NR",OleDbType.Integer).Value = secId;

				ASession session = ASession.instance();
				// The market chooses which sell-parts table and replacement view names are written
				// into the query text.
				if (session.userMarket == "SLA") 
				{
					this.ReplaceInCommandText("{SELL_PARTS_TABLE}", "GLASS_SELL_PARTS");
					this.ReplaceInCommandText("{UNIQUE_REPLACEMENT_VIEW}", "UNIQUE_GLASS_REPLACEMENT_VIEW");
				}
				else
				{
					this.ReplaceInCommandText("{SELL_PARTS_TABLE}", "RADAB_SELL_PARTS");
					this.ReplaceInCommandText("{UNIQUE_REPLACEMENT_VIEW}", "UNIQUE_RADAB_REPLACEMENT_VIEW");
				}

				// On an Access connection the {FORMAT_OPERATOR} slot becomes "format". On any
				// other connection it is removed.
				if (DConnectionMgr.instance().connectionType == DConnectionMgr.ConnectionType.Access)
				{
					this.ReplaceInCommandText("{FORMAT_OPERATOR}", "format");
				}
				else
				{
					this.ReplaceInCommandText("{FORMAT_OPERATOR}", string.Empty);
				}

				DataSet ds = GetQueryAsDataset("ROWS", "SR");
				if (ds == null)
				{
					return string.Empty;
				}

				DataTable table = ds.Tables[0];
				// ExchangeIdList is filled further down for parts that have exchange ids. It stays
				// null otherwise.
				DataColumn columnHead = new DataColumn("ExchangeIdList",
					System.Type.GetType("System.String"));
				table.Columns.Add(columnHead);

				// After AcceptChanges the rows are Unchanged, so Delete inside the foreach below
				// only marks them and does not remove them from the collection being enumerated.
				table.AcceptChanges();
				DataRowCollection rows = table.Rows;

				if (service.filterActive == true)
				{
					// Row-level exclusions apply only for a positive ecoNo. Both exclusion lists
					// are loaded here before IsValidSectionRow reads them.
					if (session.mMultiSession.ecoNo > 0)
					{
						FillSOrderExcludeLists();
					}

					PDASerNoMatcher matcher = new PDASerNoMatcher();

					// Every row contributes its row key, for example "05120030:7", and its
					// MultiTagg at the same index. From these the service builds the table of
					// valid row keys for service.expression.
					int i = rows.Count;
					string[] sections = new string[i];
					string[] tags = new string[i];
					int j = 0;

					foreach (DataRow r in rows)
					{
						sections[j] = GetSectionRowKey(r);
						string tagg = r["MultiTagg"].ToString();
						tags[j] = tagg;
						j++;
					}

					SortedList validSections = service.makeValidSectionTable(service.expression, sections, tags);

					foreach (DataRow r in rows)
					{
						if (IsValidSectionRow(r, validSections, matcher, false) == false)
						{
							r.Delete();
						}
					}

					// AcceptChanges drops the deleted rows, so the exchange-id loop below never
					// writes to a deleted row, which would throw.
					table.AcceptChanges();
				}

				foreach (DataRow r in rows)
				{
					string exchPartNo = r["PART_NR"].ToString();
					if (exchPartNo != "")
					{
						// Exchange ids come from a session-wide cache that is loaded on first use.
						// Several ids are separated by "@".
						string exchangeIdList = GetExchangeIdList(exchPartNo);
						if (exchangeIdList != "")
						{
							r["ExchangeIdList"] = exchangeIdList;
						}
					}
				}

				return ds.GetXml();
			}
			catch (Exception e)
			{			
				throw new Exception("GetPartRows", e);
			}
		}

		
		
		//-------------------------------------------------
		public string GetPartRowFootNotes(string maingroupNo, string subGroupNo, string secId)
		{
			// Returns the row footnotes of one section in the service language as SR_FN_LIST XML.
			try
			{
				this.SetCommandText("PCDPartSection.rowFootnotesQuery", DConnectionMgr.LogicalDatabase.Catalog);

				dataAdapter.SelectCommand.Parameters.Clear();
				dataAdapter.SelectCommand.Parameters.Add("@MAINGROUP_NR", OleDbType.Integer).Value = maingroupNo;
				dataAdapter.SelectCommand.Parameters.Add("@SUBGROUP_NR", OleDbType.Integer).Value = subGroupNo;
				dataAdapter.SelectCommand.Parameters.Add("@SECTION_NR", OleDbType.Integer).Value = secId;
				dataAdapter.SelectCommand.Parameters.Add("@LANGUAGE_CODE", OleDbType.VarChar).Value = service.language;

				return GetQueryAsXml("SR_FN_LIST", "SR_FN");
			}
			catch (Exception e)
			{
				throw new Exception("GetPartRowFootNotes", e);
			}
		}

		//-------------------------------------------------
		public string GetPartPackageRef(string maingroupNo, string subGroupNo, string secId)
		{
			// Returns the package references of one section as SR_MP_LIST XML. When filtering is
			// on, any row whose package key is missing from the menu-pricing valid table is
			// deleted.
			try
			{
				this.SetCommandText("PCDPartSection.inPackageQuery", DConnectionMgr.LogicalDatabase.Catalog);

				dataAdapter.SelectCommand.Parameters.Clear();
				dataAdapter.SelectCommand.Parameters.Add("@MAINGROUP_NR", OleDbType.Integer).Value = maingroupNo;
				dataAdapter.SelectCommand.Parameters.Add("@SUBGROUP_NR", OleDbType.Integer).Value = subGroupNo;
				dataAdapter.SelectCommand.Parameters.Add("@SECTION_NR", OleDbType.Integer).Value = secId;

				DataSet ds = GetQueryAsDataset("SR_MP_LIST", "SR_MP");
				if (ds == null)
				{
					return string.Empty;
				}

				if (service.filterActive == true)
				{
					DataTable table = ds.Tables[0];
					DataRowCollection rows = table.Rows;

					foreach (DataRow r in rows)
					{
						// The key is the two-digit maingroup, the two-digit subgroup and the
						// four-digit MP_ID. For example, 5, 3 and 12 give "05030012".
						string mgrp = string.Format("{0:D2}", Convert.ToInt32(r["MP_MAINGRPNO"].ToString()));
						string sgrp = string.Format("{0:D2}", Convert.ToInt32(r["MP_SUBGRPNO"].ToString()));
						string panr = string.Format("{0:D4}", Convert.ToInt32(r["MP_ID"].ToString()));
						string menuPrice = mgrp + sgrp + panr;
						// The valid package table is rebuilt for every row from that row's own
						// maingroup.
						SortedList validPackages = service.makeValidSectionTable(DAccessor.MenuPricingName(), mgrp, false);
						if (validPackages.ContainsKey(menuPrice) == false)
						{
							r.Delete();
						}
					}
				}

				return ds.GetXml();
			}
			catch (Exception e)
			{
				throw new Exception("GetPartPackageRef", e);
			}
		}

		//-------------------------------------------------
		public string GetTIReferences(string maingroupNo, string subGroupNo, string secId, string type, string serie)
		{

			// Returns the TI references of one section as SECTION_TI_LIST XML. The references are
			// narrowed by type and serie only when both are given.
			try
			{
				this.SetCommandText("PCDPartSection.tiReferenceQuery", DConnectionMgr.LogicalDatabase.Catalog);

				if (type != "" && serie != "")
				{
					// The condition text and its two parameters are added only together, so the
					// number of ? markers always matches the bound parameters.
					this.AddCommandText(" AND ((TIL_TI.TYPE) = ?) AND ((TIL_TI.SERIE) = ?)");
				}
				// ORDER BY is appended after the optional condition so that it ends the statement.
				this.AddCommandText("ORDER BY SACS_TI_IDENTS.TI_IDENT_NUMBER1");

				dataAdapter.SelectCommand.Parameters.Clear();
				dataAdapter.SelectCommand.Parameters.Add("@MAINGROUP_NR", OleDbType.Integer).Value = maingroupNo;
				dataAdapter.SelectCommand.Parameters.Add("@SUBGROUP_NR", OleDbType.Integer).Value = subGroupNo;
				dataAdapter.SelectCommand.Parameters.Add("@SECTION_NR", OleDbType.Integer).Value = secId;

				if (type != "" && serie != "")
				{
					dataAdapter.SelectCommand.Parameters.Add("@TYPE", OleDbType.VarChar).Value = type;
					// serie arrives as a string but is bound as an OleDb integer.
					dataAdapter.SelectCommand.Parameters.Add("@SERIE", OleDbType.Integer).Value = serie;
				}

				DataSet ds = GetQueryAsDataset("SECTION_TI_LIST", "SECTION_TI");
				if (ds == null)
				{
					return string.Empty;
				}

				PSDDocument.handle_TIL_FILE_Copies(ds, "DocId", this.service.language);
				string returnValue =  ds.GetXml();
				// GetXml escapes & as &amp;. Replacing "amp;#" with "#" turns "&amp;#228;" back
				// into "&#228;", so character references in the data reach the client as
				// references.
				returnValue = returnValue.Replace("amp;#", "#");
				return returnValue;

			}
			catch (Exception e)
			{
				throw new Exception("GetTIReferences", e);
			}

		}
		//-------------------------------------------------
		private void FillCatalogueList()
		{
			// Loads the sections of the session's catalogue into validCatalogSections, keyed as
			// mgrp+sgrp+section, for example "05120030", with the catalogue number as the value.
			this.SetCommandText("PCDPartSection.FillCatalogueList", DConnectionMgr.LogicalDatabase.Catalog);

			dataAdapter.SelectCommand.Parameters.Clear();

			ASession session = ASession.instance();

			string catalogueNumber = session.mMultiSession.useCatalogueId;
			// Every "!" is removed when the id starts with one, so "!1234" is bound as "1234".
			if (session.mMultiSession.useCatalogueId.StartsWith("!"))
			{
				catalogueNumber = catalogueNumber.Replace("!", "");
			}

			dataAdapter.SelectCommand.Parameters.Add("@CATALOGUE_NUMBER",OleDbType.Integer).Value = catalogueNumber;

			DataSet ds = GetQueryAsDataset("catalogueSections");
			if (ds == null)
			{
				// When nothing is found, the list stays empty, so the next caller tries the load
				// again.
				return;
			}

			SortedList validCatSections = session.mMultiSession.validCatalogSections;

			DataTable table = ds.Tables[0];
			DataRowCollection rows = table.Rows;
			string maingroup, subgroup, section, catalogNumber;

			foreach (DataRow r in rows)
			{
				maingroup = string.Format("{0:D2}", Convert.ToInt32(r["MAINGROUP_NUMBER"].ToString()));
				subgroup = string.Format("{0:D2}", Convert.ToInt32(r["SUBGROUP_NUMBER"].ToString()));
				section = string.Format("{0:D4}", Convert.ToInt32(r["SECTION_NUMBER"].ToString()));
				catalogNumber = r["CATALOGUE_NUMBER"].ToString();
				string key = maingroup + subgroup + section;
				// SortedList.Add throws on a duplicate key, so the query must not return the same
				// section twice.
				validCatSections.Add(key, catalogNumber);
			}

			session.mMultiSession.validCatalogSections = validCatSections;
		}

		//-------------------------------------------------
		private void FillSOrderExcludeLists()
		{
			// Loads the section and section-row exclusion lists for the current ecoNo, each one
			// only if it is missing.
			ASession session = ASession.instance();

			if (session.mMultiSession.sOrderExcludedSections.Count == 0 ||
				session.mMultiSession.sOrderExcludedSections[session.mMultiSession.ecoNo] == null)
			{
				FillSOrderExcludeSectionList();
			}

			if (session.mMultiSession.sOrderExcludedSectionRows.Count == 0 ||
				session.mMultiSession.sOrderExcludedSectionRows[session.mMultiSession.ecoNo] == null)
			{
				FillSOrderExcludeSectionRowList();
			}
		}

		//-------------------------------------------------
		private void FillSOrderExcludeSectionList()
		{
			// Loads the sections excluded for the current ecoNo into a SortedList keyed like
			// GetSectionKey, and stores it under that ecoNo.
			this.SetCommandText("PCDPartSection.FillSOrderExcludeSectionList", DConnectionMgr.LogicalDatabase.Catalog);

			dataAdapter.SelectCommand.Parameters.Clear();

			ASession session = ASession.instance();

			dataAdapter.SelectCommand.Parameters.Add("@Eco_Number",OleDbType.Integer).Value = session.mMultiSession.ecoNo;

			DataSet ds = GetQueryAsDataset("excludedSections");
			if (ds == null)
			{
				// An empty list is stored when there are no rows, so its presence marks this ecoNo
				// as loaded. Callers check for null first because Add throws on an existing ecoNo.
				session.mMultiSession.sOrderExcludedSections.Add(session.mMultiSession.ecoNo, new SortedList());
				return;
			}

			SortedList excludedSections = new SortedList();

			DataTable table = ds.Tables[0];
			DataRowCollection rows = table.Rows;
			string maingroup, subgroup, section, key;
			
			foreach (DataRow r in rows)
			{
				maingroup = string.Format("{0:D2}", Convert.ToInt32(r["Maingroup_Number"].ToString()));
				subgroup = string.Format("{0:D2}", Convert.ToInt32(r["Subgroup_Number"].ToString()));
				section = string.Format("{0:D4}", Convert.ToInt32(r["Section_Number"].ToString()));
				key = maingroup + subgroup + section;
				excludedSections.Add(key, "");
			}

			session.mMultiSession.sOrderExcludedSections.Add(session.mMultiSession.ecoNo, excludedSections);
		}

		//-------------------------------------------------
		private void FillSOrderExcludeSectionRowList()
		{
			// Loads the section rows excluded for the current ecoNo, keyed as section key, ":" and
			// row number, for example "05120030:7", to match GetSectionRowKey.
			this.SetCommandText("PCDPartSection.FillSOrderExcludeSectionRowList", DConnectionMgr.LogicalDatabase.Catalog);

			dataAdapter.SelectCommand.Parameters.Clear();

			ASession session = ASession.instance();

			dataAdapter.SelectCommand.Parameters.Add("@Eco_Number",OleDbType.Integer).Value = session.mMultiSession.ecoNo;

			DataSet ds = GetQueryAsDataset("excludedSectionRows");
			if (ds == null)
			{
				session.mMultiSession.sOrderExcludedSectionRows.Add(session.mMultiSession.ecoNo, new SortedList());
				return;
			}

			SortedList excludedSectionRows = new SortedList();

			DataTable table = ds.Tables[0];
			DataRowCollection rows = table.Rows;
			string maingroup, subgroup, section, rowno, key;

			foreach (DataRow r in rows)
			{
				maingroup = string.Format("{0:D2}", Convert.ToInt32(r["Maingroup_Number"].ToString()));
				subgroup = string.Format("{0:D2}", Convert.ToInt32(r["Subgroup_Number"].ToString()));
				section = string.Format("{0:D4}", Convert.ToInt32(r["Section_Number"].ToString()));
				rowno = GetValue(r, "Section_Row_Number");
				key = maingroup + subgroup + section + ":" + rowno;
				excludedSectionRows.Add(key, "");
			}

			session.mMultiSession.sOrderExcludedSectionRows.Add(session.mMultiSession.ecoNo, excludedSectionRows);
		}

		//-------------------------------------------------
		private bool IsValidSection(DataRow row, SortedList validSections, PDASerNoMatcher serialNoMatcher)
		{
			// Decides whether a section row survives filtering. With filtering on, it fails when
			// the section is excluded for the ecoNo, absent from validSections, outside the serial
			// limits when service.isIndivid is set, or absent from the catalogue list when a
			// catalogue id is set.
			if (service.filterActive == false)
			{
				return true;
			}

			string key = GetSectionKey(row);

			ASession session = ASession.instance();
			
			// The exclusion entry can be null if it was never loaded, so it is checked before the
			// cast.
			if (session.mMultiSession.ecoNo > 0 && session.mMultiSession.sOrderExcludedSections[session.mMultiSession.ecoNo] != null &&
				((SortedList)session.mMultiSession.sOrderExcludedSections[session.mMultiSession.ecoNo]).ContainsKey(key))
			{
				return false;
			}
			
			if (validSections.ContainsKey(key) == false)
			{
				return false;
			}

			if (service.isIndivid == true)
			{
				// The eight SLIM columns form the serial limit passed to the matcher. With
				// isIndivid set, the matcher must be non-null; callers create it whenever
				// filtering is on.
				string[] pdaSerialNo = {
										   GetValue(row, "SLIM1"),
										   GetValue(row, "SLIM2"),
										   GetValue(row, "SLIM3"),
										   GetValue(row, "SLIM4"),
										   GetValue(row, "SLIM5"),
										   GetValue(row, "SLIM6"),
										   GetValue(row, "SLIM7"),
										   GetValue(row, "SLIM8")
									   };
				string serieOp = service.getSerialFilterData("PRD_CLS");
				// Translation is switched off only when the PRD_CLS filter data equals "E".
				bool doTranslate = (serieOp != "E");
				if (serialNoMatcher.Match(pdaSerialNo, service.serialFilterData, doTranslate) == false)
				{
					return false;
				}
			}


			if (session.mMultiSession.useCatalogueId != null && session.mMultiSession.useCatalogueId != string.Empty && 
				session.mMultiSession.validCatalogSections.ContainsKey(key) == false)
			{
				return false;
			}

			return true;
		}

		//-------------------------------------------------
		private bool IsValidSectionRow(DataRow row, SortedList validSectionsRows, PDASerNoMatcher serialNoMatcher, bool useFullId)
		{
			// The row-level counterpart of IsValidSection. It uses row keys, the row exclusion
			// list and the SR_LIM columns, and has no catalogue check.
			if (service.filterActive == false)
			{
				return true;
			}

			string key = GetSectionRowKey(row);
				
			ASession session = ASession.instance();
			
			if (session.mMultiSession.ecoNo > 0 &&
				session.mMultiSession.sOrderExcludedSectionRows[session.mMultiSession.ecoNo] != null && 
				((SortedList)session.mMultiSession.sOrderExcludedSectionRows[session.mMultiSession.ecoNo]).ContainsKey(key))
			{
				return false;
			}
			
			if (validSectionsRows.ContainsKey(key) == false)
			{
				return false;
			}

			// The serial check runs only for rows without SerialLimitAsText. Rows that have that
			// text skip it and pass this step.
			if (service.isIndivid == true && row["SerialLimitAsText"].ToString() == string.Empty)
			{
				string[] pdaSerialNo = {
										   GetValue(row, "SR_LIM1"),
										   GetValue(row, "SR_LIM2"),
										   GetValue(row, "SR_LIM3"),
										   GetValue(row, "SR_LIM4"),
										   GetValue(row, "SR_LIM5"),
										   GetValue(row, "SR_LIM6"),
										   GetValue(row, "SR_LIM7"),
										   GetValue(row, "SR_LIM8")
									   };
				string serieOp = service.getSerialFilterData("PRD_CLS");
				bool doTranslate = (serieOp != "E");
				if (serialNoMatcher.Match(pdaSerialNo, service.serialFilterData, doTranslate) == false)
				{
					return false;
				}
			}

			return true;
		}

		//-------------------------------------------------
		private void FilterPartRows(DataSet ds)
		{
			// Filters search results in two passes and throws 1002 "Not found: " if no row
			// survives. It does nothing when filtering is off.
			if (service.filterActive == false)
			{
				return;
			}

			PDASerNoMatcher matcher = new PDASerNoMatcher();
			string serieOp = service.getSerialFilterData("PRD_CLS");
			bool doTranslate = (serieOp != "E");

			DataTable table = ds.Tables[0];
			DataRowCollection rows = table.Rows;
			int rCount = rows.Count;
			string[] sections = new string[rCount];
			string[] tags = new string[rCount];
			int count = 0;

			// First pass: a section-level check for every row. Only rows that survive are written
			// into sections and tags, at indices 0 to count-1.
			foreach (DataRow r in rows)
			{
				string mgrp = string.Format("{0:D2}", Convert.ToInt32(r["MGRP"].ToString()));
				SortedList validSections = service.makeValidSectionTable(mgrp);

				if (IsValidSection(r, validSections, matcher) == false)
				{
					r.Delete();
					continue;
				}


				sections[count] = GetSectionRowKey(r);
					
				string tagg = r["MultiTagg"].ToString();
				tags[count] = tagg;
				count++;
			}

			// The row-level valid table is built from the keys and tags of the rows that passed
			// the section check.
			SortedList validSectionsRows = service.makeValidSectionTable(service.expression, sections, tags);

			// Deleted rows are removed before the second pass, so that pass only reads rows that
			// still exist.
			table.AcceptChanges();
			rows = table.Rows;

			foreach (DataRow r in rows)
			{
				if (IsValidSectionRow(r, validSectionsRows, matcher, true) == false)
				{
					r.Delete();
				}
			}

			table.AcceptChanges();

			// rows still refers to the table's live collection, so after AcceptChanges this counts
			// only the rows that were kept.
			if (rows.Count <= 0)
			{
				string strDependency = "Not found: ";
				throw new ASoapException(this, 1002, strDependency);
			}
		}

		//-------------------------------------------------
		private void GetSectionHeadings(string maingroupNo)
		{
			// Builds a table from section key to heading for one maingroup and caches it under
			// maingroupNo in the session.
			ASession session = ASession.instance();
			SortedList headings = new SortedList();

			this.SetCommandText("PCDPartSection.GetSectionHeadings", DConnectionMgr.LogicalDatabase.Catalog);

			dataAdapter.SelectCommand.Parameters.Clear();
			dataAdapter.SelectCommand.Parameters.Add("@MAINGROUP_NR",OleDbType.Integer).Value = maingroupNo;

			DataSet ds1 = GetQueryAsDataset("SectionHeadings");
			if (ds1 == null)
			{
				return;
			}

			DataTable table1 = ds1.Tables[0];
			DataRowCollection rows1 = table1.Rows;

			foreach (DataRow r1 in rows1)
			{
				string key = GetSectionKey(r1);

				// Several heading rows for the same section are joined with ", ", so "Brake" and
				// "Front" become "Brake, Front". An empty stored heading, which includes a DBNull
				// whose ToString is "", is replaced rather than joined.
				if (headings.ContainsKey(key))
				{
					if (headings[key].ToString() != "")
					{
						headings[key] = headings[key] + ", " + r1["SHTEXT"];
					}
					else
					{
						headings[key] = r1["SHTEXT"];
					}
				}
				else
				{
					headings.Add(key, r1["SHTEXT"]);
				}
			}

			// This Add throws if maingroupNo is already cached, so every caller checks ContainsKey
			// first.
			session.partsSectionHeadingTable.Add(maingroupNo, headings);

		}

		//-------------------------------------------------
		private string GetSectionKey(DataRow row)
		{
			// Builds the section key as a two-digit maingroup, a two-digit subgroup and a
			// four-digit section id. For example, 5, 12 and 30 give "05120030". Non-numeric values
			// make Convert.ToInt32 throw.
			string mgrp = string.Format("{0:D2}", Convert.ToInt32(row["MGRP"].ToString()));
			string sgrp = string.Format("{0:D2}", Convert.ToInt32(row["SGRP"].ToString()));
			string secId = string.Format("{0:D4}", Convert.ToInt32(row["SECID"].ToString()));
			return mgrp + sgrp + secId;
		}

		//-------------------------------------------------
		private string GetSectionRowKey(DataRow row)
		{
			// This is the section key plus ":" and the unpadded row number, for example
			// "05120030:7". The exclusion row list uses the same format.
			string mgrp = string.Format("{0:D2}", Convert.ToInt32(row["MGRP"].ToString()));
			string sgrp = string.Format("{0:D2}", Convert.ToInt32(row["SGRP"].ToString()));
			string secId = string.Format("{0:D4}", Convert.ToInt32(row["SECID"].ToString()));
			string rowno = row["SECTION_ROW_NR"].ToString();
			return mgrp + sgrp + secId + ":" + rowno;
		}

		//-------------------------------------------------
		private void TranslateFilters(DataSet ds)
		{
			// Replaces each non-empty LIMIT_STRING with its translated text in place. The result
			// table must have that column.
			DataTable table = ds.Tables[0];
			DataRowCollection rows = table.Rows;

			foreach (DataRow r in rows)
			{
				if (r["LIMIT_STRING"].ToString() != "")
				{
					string transRow = TranslateFilter(r["LIMIT_STRING"].ToString());
					r["LIMIT_STRING"] = transRow;
				}
			}
		}

		//-------------------------------------------------
		private string TranslateFilter(string filter)
		{
			string retVal = "";
			if (filter != null)
			{
				// Each '!'-separated part yields one "product model" phrase. The product code is
				// "FPC-1323=" plus one character (10 characters) and the model code is "FPC-1="
				// plus one character (7 characters). Substring throws if fewer characters follow
				// either marker.
				foreach (string substr in filter.Split('!'))
				{
					string prod = "";
					string modelPos = "";
					int poss = substr.IndexOf("FPC-1323=");
					if (poss >= 0)
					{
						prod = substr.Substring(poss, 10);
					}
					int posm = substr.IndexOf("FPC-1=");
					if (posm >= 0)
					{
						modelPos = substr.Substring(posm, 7);
					}

					string transModelPos = GetTranslatedFilterText(modelPos);
					string transProd = GetTranslatedFilterText(prod);

					// If any part lacks either code, or has a code with no translation, the whole
					// filter becomes "", and phrases from earlier parts are discarded.
					if (transModelPos == "" || transProd == "")
					{
						return "";
					}

					// For these product and model combinations, the translated product is replaced
					// by the fixed text given here.
					if (transProd == "5" && modelPos == "FPC-1=A")
					{
						transProd = "P-, G-,  R-, T";
					}

					if (transProd == "5" && modelPos == "FPC-1=B")
					{
						transProd = "F-,K-,N";
					}

					if (transProd == "5" && modelPos == "FPC-1=F")
					{
						transProd = "E2011";
					}

					if (transProd == "4" && modelPos == "FPC-1=F")
					{
						transProd = "P96";
					}

					string transRow =  transProd + " " + transModelPos;
					// A phrase is skipped when it already occurs anywhere in the result. Phrases
					// are joined with ", ", so translations "P1" and "M1" give "P1 M1".
					if (retVal.IndexOf(transRow) == -1)
					{
						if (retVal != "")
						{
							retVal = retVal + ", ";
						}
						retVal = retVal + transRow ;
					}
				}
			}
			return retVal;			
		}
		//-------------------------------------------------
		private string GetTranslatedFilterText(string condition)
		{
			// Looks up the text for a "code=design" condition on the Chassi database and caches it
			// per condition in the session. Unknown or malformed conditions return "".
			string transText = "";
			ASession session = ASession.instance();
			if (session.mMultiSession.filterTranslations == null)
			{
				session.mMultiSession.filterTranslations = new SortedList();
			}

			if (session.mMultiSession.filterTranslations.ContainsKey(condition) == false)
			{
				string[] codes = condition.Split('=');
				// An empty condition, or one that does not split into exactly two non-empty
				// halves, is answered with "" without a query and is not cached.
				if (codes.Length != 2 || codes[0] == string.Empty || codes[1] == string.Empty) 
				{
					return string.Empty;
				}

				string equCode = codes[0];
				string equDesign = codes[1];

				this.SetCommandText("PCDPartSection.GetTranslatedFilterText",DConnectionMgr.LogicalDatabase.Chassi);
				dataAdapter.SelectCommand.Parameters.Clear();
				dataAdapter.SelectCommand.Parameters.Add("@EQUIPMENT_CODE",OleDbType.VarChar).Value = equCode;
				dataAdapter.SelectCommand.Parameters.Add("@EQUIPMENT_DESIGN",OleDbType.VarChar).Value = equDesign;
				DataSet ds = GetQueryAsDataset("EquipmentDesign");
				if (ds == null)
				{
					return "";
				}

				DataTable table = ds.Tables[0];
				DataRowCollection rows = table.Rows;
				foreach (DataRow r in rows)
				{
					string val = r["TEXTVALUE"].ToString();
					if (val != "")
					{
						// Add throws on a repeated key, so the query must give at most one
						// non-empty TEXTVALUE per condition. Conditions with no text are not
						// cached, so they are queried again each time.
						session.mMultiSession.filterTranslations.Add(condition, val);
					}
				}
			}
			int pos = session.mMultiSession.filterTranslations.IndexOfKey(condition);
			if (pos >= 0)
			{
				transText = session.mMultiSession.filterTranslations.GetByIndex(pos).ToString();
			}
			return transText;
		}

		//-------------------------------------------------
		private string GetExchangeIdList(string exchPartNo)
		{
			// Returns the exchange ids of one part, joined with "@", from a session cache holding
			// every part. An unknown part gives "".
			string idList = "";
			ASession session = ASession.instance();
			if (session.mMultiSession.exchangeIdList == null)
			{
				session.mMultiSession.exchangeIdList = new SortedList();
			}

			// The whole table is loaded while the cache is empty. If no usable rows come back, the
			// cache stays empty and the query runs again on the next call.
			if (session.mMultiSession.exchangeIdList.Count == 0)
			{	
				SetCommandText("PCDPartSection.GetExchangeIdList",DConnectionMgr.LogicalDatabase.Catalog);
				DataSet ds = GetQueryAsDataset("ExchangeIdList");
				if (ds == null)
				{
					return string.Empty;
				}

				DataTable table = ds.Tables[0];
				DataRowCollection rows = table.Rows;
				foreach (DataRow r in rows)
				{
					string str = "";
					string partNo = r["PART_NUMBER"].ToString();
					if (partNo == "")
					{
						continue;
					}
					string exchangeId = r["EXCHANGE_ID"].ToString();
					if (exchangeId == "")
					{
						continue;
					}
					// A later row for the same part goes in front of the ids already stored. Rows
					// P1:E1 then P1:E2 leave "E2@E1".
					int pos = session.mMultiSession.exchangeIdList.IndexOfKey(partNo);
					if (pos >= 0)
					{
						string curExchId = session.mMultiSession.exchangeIdList.GetByIndex(pos).ToString();
						session.mMultiSession.exchangeIdList.Remove(partNo);
						str = exchangeId + "@" + curExchId;
					}
					else
					{
						str = exchangeId;
					}
					session.mMultiSession.exchangeIdList.Add(partNo, str);
				}
			}
			int p = session.mMultiSession.exchangeIdList.IndexOfKey(exchPartNo);
			if (p >= 0)
			{
				idList = session.mMultiSession.exchangeIdList.GetByIndex(p).ToString();
			}
			return idList;
		}

		//-------------------------------------------------
		private SortedList GetValidCatSections(SortedList chassiList)
		{
			SortedList validSections = new SortedList();
			foreach (PDAChassi chassi in chassiList.Values)
			{
				if (chassi.CatalogueId == string.Empty)
				{
					continue;
				}

				this.SetCommandText("PCDPartSection.FillCatalogueList", DConnectionMgr.LogicalDatabase.Catalog);

				dataAdapter.SelectCommand.Parameters.Clear();
				dataAdapter.SelectCommand.Parameters.Add("@CATALOGUE_NUMBER",OleDbType.Integer).Value = chassi.CatalogueId;

				DataSet ds = GetQueryAsDataset("SECTION");

				DataTable table = ds.Tables[0];

				foreach (DataRow r in table.Rows)
				{
					int mgrp = GetIntValue(r, "MAINGROUP_NUMBER");
					int sgrp = GetIntValue(r, "SUBGROUP_NUMBER");
					int secId = GetIntValue(r, "SECTION_NUMBER");
					string key = string.Format("{0:D2}{1:D2}{2:D4}", mgrp, sgrp, secId);
					if (validSections.ContainsKey(key) == false)
					{
						validSections.Add(key, true);
					}
				}
			}

			return validSections;
		}

		//-------------------------------------------------
		private void PrepareFilter()
		{
			// Fills the caches that IsValidSection and IsValidSectionRow read: the catalogue list
			// when a catalogue id is set, and both exclusion lists for a positive ecoNo. It must
			// run before the caller sets its own command text.
			ASession session = ASession.instance();
			if (session.mMultiSession.useCatalogueId != null && session.mMultiSession.useCatalogueId != string.Empty && 
				session.mMultiSession.validCatalogSections.Count == 0)
			{
				FillCatalogueList();
			}

			if (session.mMultiSession.ecoNo > 0)
			{
				FillSOrderExcludeLists();
			}
		}


		//-------------------------------------------------
		private void InsertSectionHeadings(DataSet ds)
		{
			// Collapses search rows into one row per section key, keeping the first row. The later
			// rows' row numbers are recorded in SR_NUM_ARRAY and those rows are deleted. The kept
			// rows get their heading in SHTEXT.
			ASession session = ASession.instance();

			DataTable table = ds.Tables[0];
			DataColumn columnHead = new DataColumn("SHTEXT",
				System.Type.GetType("System.String"));
			table.Columns.Add(columnHead);
			DataColumn columnNum = new DataColumn("SR_NUM_ARRAY",
				System.Type.GetType("System.String"));
			table.Columns.Add(columnNum);

			SortedList sections = new SortedList();
			int rCount = 0;

			DataRowCollection rows = table.Rows;
			foreach (DataRow r in rows)
			{
				string key = GetSectionKey(r);

				DataRow prevRow = (DataRow)sections[key];
				if (prevRow != null)
				{
					// The first repeat seeds SR_NUM_ARRAY with the kept row's own number. For
					// example, rows 3, 7 and 9 of one section give "3;7;9".
					if (GetValue(prevRow,"SR_NUM_ARRAY") == "")
					{
						prevRow["SR_NUM_ARRAY"] = GetValue(prevRow, "SECTION_ROW_NR");
					}
					prevRow["SR_NUM_ARRAY"] = prevRow["SR_NUM_ARRAY"] + ";" + GetValue(r, "SECTION_ROW_NR");
					r.Delete();
					continue;
				}

				// At most 1000 distinct sections are kept, and the first rows of any later
				// sections are deleted. A later row of a section that was already kept is still
				// merged, because that check comes first.
				if (++rCount > 1000)
				{
					r.Delete();
					continue;
				}

				sections.Add(key, r);

				string maingroup = string.Format("{0:D2}", Convert.ToInt32(r["MGRP"].ToString()));

				if (session.partsSectionHeadingTable == null)
				{
					session.partsSectionHeadingTable = new SortedList();
				}

				// Heading lists are cached per padded maingroup, so results spanning several
				// maingroups load each one once.
				if (session.partsSectionHeadingTable.ContainsKey(maingroup) == false)
				{
					GetSectionHeadings(maingroup);
				}

				SortedList heddingList = (SortedList)session.partsSectionHeadingTable[maingroup];

				if (heddingList != null && heddingList.ContainsKey(key))
				{   
					string heading = heddingList[key].ToString();
					r["SHTEXT"] = heading;
				}
			}

			// AcceptChanges removes the merged and over-limit rows, so GetXml writes one row per
			// kept section.
			ds.AcceptChanges();
		}
	}
}
