/*
 * Answers document and section requests for a service by running catalog queries and returning the
 * results as XML strings, and renders document HTML through DOXDocHtml. Each query method first
 * loads a named command with SetCommandText. It then adds parameters or replaces placeholders such
 * as {SectionSortExpression}, {pattern} or {WhereFileName} in the command text, and runs the
 * command with GetQueryAsDataset or GetQueryAsXml. Because these steps share the inherited
 * dataAdapter, each query must be fully set up and run before the next SetCommandText. Text search
 * fills mHitRateList with hit rates from the search index, and GetElementsByFileBatch later reads
 * them into a HitRate column and then clears them. When the service filter is active, rows are
 * pruned against the service's valid-section table and, for individual installations, by timestamp
 * matching on the production unit.
 */
namespace MultiServer
{	
	using System;
	using System.IO.IsolatedStorage;
    using System.Data;
	using System.Data.OleDb;
	using System.Web.Services;
	using System.Xml;
	using System.IO;
    using System.Collections;
    using System.Runtime.InteropServices;
    using System.Diagnostics;

    /// <summary>
    /// Builds on DAccessor for command setup, querying and GetValue. The three path properties and
    /// the language are copied into each DOXDocHtml this class creates.
    /// </summary>
    [ComVisible(false)]
    public class DODDocSection: DAccessor
    {
        public enum SearchType 
        {
           SwischeSearch,
           SSSLeuthSearch
        }

        private string  mDataPath;
        public string dataPath
        {
            get{ return mDataPath;}
            set{ mDataPath = value; }
        }

        private string  mLocalDataPath;
        public string localDataPath
        {
            get{ return mLocalDataPath;}
            set{ mLocalDataPath = value; }
        }

        private string mIllustrationPath;
        public string illustrationPath
        {
            get{ return mIllustrationPath;}
            set{ mIllustrationPath = value; }
        }

        private SearchType mSearchType;
        public SearchType searchType
        {
            get { return mSearchType; }
            set { mSearchType= value; }
        }

        /// <summary>
        /// Path of the executable that QueryMimerIndexSwish starts as a child process.
        /// </summary>
        private string mSwishCmd;
        public string swishCmd
        {
            get { return mSwishCmd; }
            set { mSwishCmd = value; }
        }


        /// <summary>
        /// Loaded lazily on first read. If the query returns nothing, the list stays empty and the
        /// next read queries again.
        /// </summary>
        public SortedList mimerTranslations
        {
            get
            {
                if (mMimerTranslations.Count == 0) 
                {
                    InitMimerTranslations();
                }
                return mMimerTranslations;
            }
        }
        /// <summary>
        /// Maps a procedure or description type id to its translated header text.
        /// </summary>
        private SortedList mMimerTranslations = new SortedList();
        /// <summary>
        /// Hit rates from the search index, keyed by file name including ".xml". SearchMimerText
        /// clears it before a search, and GetElementsByFileBatch clears it after use.
        /// </summary>
        private SortedList mHitRateList = new SortedList();

        public DODDocSection(DService service) : base(service)
        {
        }
        //---------------------------------------------------------
        //	getNavigator
        //---------------------------------------------------------
        public string GetMaingroupNav(string maingroupNo)
        {
            // Individual installations with a production unit use GetNavigator2, which needs a
            // second @PRU parameter. OleDb binds parameters by position, so they are added in the
            // order of the query's placeholders.
            if (service.isIndivid && service.prodUnit != null)
            {
                SetCommandText("DODDocSection.GetNavigator2", DConnectionMgr.LogicalDatabase.Catalog);
                dataAdapter.SelectCommand.Parameters.Add("@MAINGROUP_NR", OleDbType.Numeric).Value = maingroupNo;
                dataAdapter.SelectCommand.Parameters.Add("@PRU", OleDbType.Char).Value = service.prodUnit; 
            } 
            else 
            {
                SetCommandText("DODDocSection.GetNavigator", DConnectionMgr.LogicalDatabase.Catalog);
                dataAdapter.SelectCommand.Parameters.Add("@MAINGROUP_NR", OleDbType.Numeric).Value = maingroupNo;
            }
            // The sort placeholder gets a dialect-specific expression, so only the first 30
            // (Access) or 50 (SQL Server) characters of the heading take part in sorting. Any
            // other connection type leaves the placeholder in the text.
            if (DConnectionMgr.instance().connectionType==DConnectionMgr.ConnectionType.Access)
            {
                ReplaceInCommandText("{SectionSortExpression}", "left(DSH.TEXTVALUE, 30)");
            }
            else if (DConnectionMgr.instance().connectionType== DConnectionMgr.ConnectionType.SqlServer)
            {
                ReplaceInCommandText("{SectionSortExpression}", "substring(DSH.TEXTVALUE,1,50)");
            }
            
            DataSet ds = GetQueryAsDataset("Navigator", "WingsSection");
            // A failed or empty query yields an empty string instead of XML.
            if (ds == null) return "";
             
            if(service.filterActive)
                FilterDocSections(ds);

            return ds.GetXml();
        }
        
        //---------------------------------------------------------
        //	getSections 
        //---------------------------------------------------------

        public string GetSection(string docId)
        {
            // Only the first child of the section query's root element is kept. It is wrapped
            // together with the element list XML in a SECTIONS element, for example
            // <SECTIONS><Section/>…<ElementList/></SECTIONS>.
            SetCommandText("DODDocSection.GetDocSection", DConnectionMgr.LogicalDatabase.Catalog);
            dataAdapter.SelectCommand.Parameters.Add("@DOC_ID", OleDbType.Char).Value = docId;

            string xml = GetQueryAsXml("DO", "Section");
            // GetDocElements replaces the command text, so it runs only after the section XML has
            // been fetched. It throws ASoapException 1002 when the document has no elements.
            string elements = GetDocElements(docId);
            
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            XmlNode top = doc.DocumentElement;
            XmlNode section = top.FirstChild;

            string sections = "<SECTIONS>" + section.OuterXml + elements + "</SECTIONS>";      
            return sections;
        }

        //---------------------------------------------------------
        //	GetWingsInfoTypes
        //---------------------------------------------------------
        public string GetWingsInfoTypes()
        {
            SetCommandText("DODDocSection.GetWingsInfoTypes", DConnectionMgr.LogicalDatabase.Catalog);
            return GetQueryAsXml("DO", "InfoType");
        }

        //---------------------------------------------------------
        //	GetDocHtml
        //---------------------------------------------------------
        public string GetHtmlBlurb(string filename, bool forPrint, string titleStr)
        {
            // A fresh renderer is configured on each call. This overload hands it a single file
            // name to read, rather than content taken from the database.
            DOXDocHtml doxDocHtml = new DOXDocHtml();
            doxDocHtml.dataPath = dataPath;
            doxDocHtml.localDataPath = localDataPath;
            doxDocHtml.illustrationPath = illustrationPath;
            doxDocHtml.lang = language;
            doxDocHtml.fileName = filename;
            doxDocHtml.titleString = titleStr;
            string ret = doxDocHtml.GetHtmlBlurb(forPrint);
            // Replaces #name# placeholders in the rendered HTML with localized label titles.
            ret = ReplaceLabelTexts(ret);
            return ret;
                
        }
        //---------------------------------------------------------
        //	GetDocHtml fileoverloaded for all files from same doc
        //---------------------------------------------------------
        public string GetHtmlBlurb(ArrayList filenameList, bool forPrint, string titleStr)
        {
            DOXDocHtml doxDocHtml = new DOXDocHtml();
            doxDocHtml.dataPath = dataPath;
            doxDocHtml.localDataPath = localDataPath;
            doxDocHtml.illustrationPath = illustrationPath;
            doxDocHtml.lang = language;
            // Unlike the single-file overload, this renderer gets the header translations, and
            // reading the property loads them if they are not yet cached.
            doxDocHtml.mimerTranslations = this.mimerTranslations;
            doxDocHtml.titleString = titleStr;

            // All file contents come from one query keyed by file name without ".xml". The loop
            // then puts them back into filenameList order and skips files that have no row or
            // empty content. For example, ["A.xml","B.xml"] with content only for B yields [B's
            // content].
            SortedList contentList = GetElementContentList(filenameList);
            ArrayList contentArray = new ArrayList();
            
            foreach (string filename in filenameList)
            {

                // Replace strips every ".xml" occurrence, not only a trailing one. The key must be
                // built the same way as in GetElementContentList to match
                // description_chronicle_id.
                string key = filename.Replace(".xml", "");

                if (contentList[key] != null)
                {
                    string fileContent = contentList[key].ToString();

                    if (!string.IsNullOrEmpty(fileContent))
                        contentArray.Add(fileContent);
                }
            }
            string ret = doxDocHtml.GetHtmlBlurbFromContent(contentArray, forPrint);
            ret = ReplaceLabelTexts(ret);
            return ret;
        }

        /// <summary>
        /// Splices the quoted names into the {WhereElementList} placeholder as an IN list and maps
        /// description_chronicle_id to FileContent.
        /// </summary>
        private SortedList GetElementContentList(ArrayList filenameList)
        {
            
            ArrayList filenameArray = new ArrayList(filenameList.Count);

            foreach (string filename in filenameList)
            {
                string strippedFilename = Path.GetFileNameWithoutExtension(filename);
                string key = filename.Replace(".xml", "");
                filenameArray.Add(key);
            }
            string elementList = getElementList(filenameArray);
            // An empty name list becomes "in (null)". That is valid SQL and matches no rows,
            // whereas "in ()" would not parse.
            if (elementList == string.Empty)
                elementList = "null";

            SetCommandText("DODDocSection.GetDocElementContents", DConnectionMgr.LogicalDatabase.Catalog);
            // The names are written into the command text, so parameters left over from an earlier
            // query are removed.
            dataAdapter.SelectCommand.Parameters.Clear();
            ReplaceInCommandText("{WhereElementList}", "in (" + elementList + ")");

            SortedList filenameSortedList = new SortedList();
    
            DataSet contentDs = GetQueryAsDataset("WINGS_Element_Content_List", "WINGS_Element_Content_Row");
            if (contentDs == null)
                return filenameSortedList;
            DataTable contetTable = contentDs.Tables[0];
            DataRowCollection rows = contetTable.Rows;
            int rowCount = rows.Count;

            foreach (DataRow row in rows)
            {

                string filenameStr = GetValue(row, "description_chronicle_id");
                string fileContent = GetValue(row, "FileContent");
                // SortedList.Add throws if two rows share the same description_chronicle_id.
                filenameSortedList.Add(filenameStr, fileContent);
            }
            return filenameSortedList;
        }
        //---------------------------------------------------------
        //	GetImages
        //---------------------------------------------------------
        public string GetImages(string filename)
        {
            // Single-file image lookup: the renderer reads the images for fileName.
            DOXDocHtml doxDocHtml = new DOXDocHtml();
            doxDocHtml.dataPath = dataPath;
            doxDocHtml.localDataPath = localDataPath;
            doxDocHtml.illustrationPath = illustrationPath;
            doxDocHtml.lang = language;
            doxDocHtml.fileName = filename;
            return doxDocHtml.GetImages();
        }
        //---------------------------------------------------------
        //	GetImages
        //---------------------------------------------------------
        public string GetImages(SortedList filenameList)
        {
            // The whole file list is handed to the renderer in one call, without a fileName.
            DOXDocHtml doxDocHtml = new DOXDocHtml();
            doxDocHtml.dataPath = dataPath;
            doxDocHtml.localDataPath = localDataPath;
            doxDocHtml.illustrationPath = illustrationPath;
            doxDocHtml.lang = language;
            return doxDocHtml.GetImages(filenameList);       
        }
        //---------------------------------------------------------
        //	SearchMimerText
        //---------------------------------------------------------
        public string SearchMimerText(
            string searchStr, 
		    string mainGroups, 
		    string descTypes,
            bool literal)
        {
            try 
            {
                // Hit rates from a previous search are discarded before the index fills in the new
                // ones.
                mHitRateList.Clear();
                ArrayList sPathArr = new ArrayList();
                // A literal search uses GetResultLiteral with a limit of 500. A normal search uses
                // GetResult with a limit of 250 and the configured search level.
                if (literal)
                    sPathArr = QueryMimerIndexSSSLeuthLiteral(searchStr);
                else
                    sPathArr = QueryMimerIndexSSSLeuth(searchStr);

                DataSet headingDs = null;
                // Only search strings of 2 to 5 characters are also tried as component codes
                // against element headings. For example, "ab12" runs both searches, while "abcdef"
                // runs only the index search.
                if (searchStr.Length > 1 && searchStr.Length < 6)
                    headingDs = SearchElementsByCompCode(searchStr);

                SortedList elementsInHeadings = new SortedList();

                if (headingDs != null)
                {
                    DataTable resultTable = headingDs.Tables[0];
                    // Heading matches have no ranking, so each one gets the fixed hit rate "100".
                    DataColumn column = new DataColumn("HitRate",  System.Type.GetType("System.String"));
                    resultTable.Columns.Add(column);

                    DataRowCollection rows = resultTable.Rows;

                    foreach (DataRow row in rows)
                    {
                        row["HitRate"]="100";
                        string id = row["description_chronicle_id"].ToString();

                        if (! elementsInHeadings.Contains(id))
                            elementsInHeadings.Add(id, null);
                    }

                    // Files already found as heading matches are removed from the index results so
                    // they are not reported twice. For example, heading id X removes "X.xml".
                    foreach (string objectId in elementsInHeadings.Keys)
                    {
                        if (sPathArr.Contains(objectId + ".xml"))
                            sPathArr.Remove(objectId + ".xml");
                    }
                }
                // If neither the index nor the headings found anything, the result is an empty
                // string.
                if (sPathArr.Count == 0 && elementsInHeadings.Count == 0)
                    return "";

                // The index list may be empty while headings exist. In that case
                // GetElementsByFileBatch skips the file query and returns only the heading XML.
                string result =  GetElementsByFileBatch(sPathArr, 
					mainGroups,
					headingDs); 
                if (result.Length > 0) 
                    return result;
            }
            catch (Exception exc) 
            {
                throw exc;
            }
            return "";
        }
        //---------------------------------------------------------
        //	SearchComponent
        //---------------------------------------------------------
        public string SearchComponent(
            string searchStr, 
			string mainGroups)
        {
            SortedList filenameSortedList = new SortedList();

            //check if PDA-installation
            if (service.isIndivid)
            {
                // On individual installations @PRU is the first parameter. Any main group
                // parameter added below follows it, matching the order of the ? placeholders.
                SetCommandText("DODDocSection.SearchComponent2", DConnectionMgr.LogicalDatabase.Catalog);
                dataAdapter.SelectCommand.Parameters.Clear();
                dataAdapter.SelectCommand.Parameters.Add("@PRU", OleDbType.Char).Value = service.prodUnit;
            } 
            else 
            {
                SetCommandText("DODDocSection.SearchComponent", DConnectionMgr.LogicalDatabase.Catalog);
            }
            //check if maingroup is set, not set means all maingroups
            if (mainGroups != String.Empty && mainGroups != "All") 
            {
                // The main group condition is appended to the command text. An empty value or
                // "All" leaves every main group in the result.
                AddCommandText(" AND WINGS_BTI.maingroup_nr = ?");
                dataAdapter.SelectCommand.Parameters.Add("@MAINGROUP_NR", OleDbType.Integer).Value = mainGroups;
            }

            // With a trailing asterisk, every '*' in the string is removed, so "AB*" becomes "AB".
            // In both branches single quotes are doubled before the text is written into
            // {pattern}.
            if(searchStr.EndsWith("*"))
            {
                searchStr = searchStr.Replace("*", "");
                ReplaceInCommandText("{pattern}", searchStr.Replace("'", "''"));
            }
            else
                ReplaceInCommandText("{pattern}", searchStr.Replace("'", "''"));
            // The ordering is appended last, after any main group condition. SQL Server sorts on
            // the first 50 characters of the heading.
            if (DConnectionMgr.instance().connectionType==DConnectionMgr.ConnectionType.Access)
            {
                AddCommandText("ORDER BY WINGS_BTI.maingroup_nr, WINGS_BTI.subgroup_nr, SecHeading.TEXTVALUE");
            }
            else if (DConnectionMgr.instance().connectionType== DConnectionMgr.ConnectionType.SqlServer)
            {
                AddCommandText("ORDER BY WINGS_BTI.maingroup_nr, WINGS_BTI.subgroup_nr, substring(SecHeading.TEXTVALUE,1,50)");
            }
            DataSet ds = GetQueryAsDataset("ResultList", "WingsResultRow");

            if (ds == null) 
                return "";

            if(service.filterActive)
                FilterDocSections(ds);

            // Component matches carry no ranking, so every row gets the hit rate "100".
            DataTable resultTable = ds.Tables[0];
            DataColumn column = new DataColumn("HitRate",  System.Type.GetType("System.String"));
            resultTable.Columns.Add(column);
            
            DataRowCollection rows = resultTable.Rows;

            foreach(DataRow row in rows)
            {
                row["HitRate"]="100";
            }
            return ds.GetXml();
        }

        //---------------------------------------------------------
        //	GetDocElements
        //---------------------------------------------------------
        string GetDocElements(string docId)
        {
            SetCommandText("DODDocSection.GetDocElement", DConnectionMgr.LogicalDatabase.Catalog);
            dataAdapter.SelectCommand.Parameters.Clear();
            dataAdapter.SelectCommand.Parameters.Add("@object_chronicle_id", OleDbType.Char).Value = docId;
            DataSet elementList = GetQueryAsDataset("ElementList", "Element");
            if (elementList == null)
            {
                string details = "No elements for document: " + docId;
                throw new ASoapException(this, 1002, details);
            }
            if(service.filterActive)
            {
                // An empty valid-section table disables this filter. Otherwise, each row whose
                // description_chronicle_id is not in the table is marked deleted.
                SortedList secSortedList =  service.makeValidSectionTable();

                DataTable table = elementList.Tables[0];
                DataRowCollection rows = table.Rows;
                foreach(DataRow row in rows)
                {
                    string secId = row["description_chronicle_id"].ToString();
                    if(secSortedList.Count>0 && !secSortedList.ContainsKey(secId))
                        row.Delete();
                }
            }
            return elementList.GetXml();
        }

        private ArrayList QueryMimerIndexSSSLeuth(
            string searchStr)
        {
            // The index lives at ServiceInfoLocalSourcePath\Doc\<language>\SSSleuthIndex.
            string index = Path.Combine(MultiBase.Configuration.AServerConfig.instance().ServiceInfoLocalSourcePath, "Doc", language, "SSSleuthIndex");
                               
            int level = MultiBase.Configuration.AServerConfig.instance().SSSleuthSearchLevel;
            
            ServerSearch search = new ServerSearch(index);
            search.Search(searchStr);
                        
            // GetResult returns whitespace-separated file paths and records a hit rate per file in
            // mHitRateList.
            string result = search.GetResult(250, level, mHitRateList, false);
            result = result.Trim();
            // Split() with no arguments splits on whitespace, and each path is reduced to its file
            // name. For example, "C:\idx\A.xml B.xml" becomes ["A.xml","B.xml"]. An empty result
            // produces a list holding one empty name.
            string[] foundFiles = result.Split();

            ArrayList retFileList = new ArrayList(foundFiles.Length);

            foreach (string s in foundFiles)
            {
                retFileList.Add(Path.GetFileName(s));
            }

            return retFileList;
        }

        private ArrayList QueryMimerIndexSSSLeuthLiteral(
            string searchStr)
        {
            string index = Path.Combine(MultiBase.Configuration.AServerConfig.instance().ServiceInfoLocalSourcePath, "Doc", language, "SSSleuthIndex");
            ServerSearch search = new ServerSearch(index);

            search.Search(searchStr);

            // The literal variant passes the search string and index path again, and allows up to
            // 500 results.
            string result = search.GetResultLiteral(searchStr, index, 500, mHitRateList, false);
            result = result.Trim();
            string[] foundFiles = result.Split();

            ArrayList retFileList = new ArrayList(foundFiles.Length);

            foreach (string s in foundFiles)
            {
                retFileList.Add(Path.GetFileName(s));
            }

            return retFileList;
        }

        private ArrayList QueryMimerIndexSwish(
            string searchStr)
        {
            string cmdLine = mSwishCmd; 
            // The path is built by plain concatenation, so ServiceInfoLocalSourcePath must end
            // with a separator. The whole path is quoted for the command line.
            string index = "\""+ MultiBase.Configuration.AServerConfig.instance().ServiceInfoLocalSourcePath + language + "\\Doc\\index\"";
            // Double quotes are removed from the search string so it stays inside the quoted -w
            // argument.
            string argLine = "-d\\t -f " + index + " -w \"" + searchStr.Replace("\"", "") + "\" ";
            
            ProcessStartInfo psInfo = new ProcessStartInfo(cmdLine, argLine);
            // Output can only be redirected when the shell is not used, so UseShellExecute is
            // false.
            psInfo.UseShellExecute = false;
            psInfo.RedirectStandardOutput = true;
            psInfo.CreateNoWindow = true;

            Process p = new Process();
            p.StartInfo = psInfo;
            p.Start();

            Trace.WriteLineIf(AConfigFile.mTraceLevel.TraceInfo, "Mimer search result:");
            Trace.WriteLineIf(AConfigFile.mTraceLevel.TraceInfo, "cmdLine:" + cmdLine);
            Trace.WriteLineIf(AConfigFile.mTraceLevel.TraceInfo, "argLine:" + argLine);
            StreamReader sr = p.StandardOutput;
            
            string line;
            ArrayList retFileList = new ArrayList();

            while ((line = sr.ReadLine())!= null)
            {
                Trace.WriteLineIf(AConfigFile.mTraceLevel.TraceInfo, line);
                // Blank lines and lines starting with '#' are skipped. Only lines with exactly
                // four tab-separated fields count, and the third field is taken as a file name,
                // each name once. For example, "a\tb\tX.xml\td" adds "X.xml".
                if (line.Length > 0 && !line.StartsWith("#"))
                {
                    string[] nodes = line.Split('\t');
                    if (nodes.Length == 4 && !retFileList.Contains(nodes[2]))
                    {
                        retFileList.Add(nodes[2]);
                    }
                }
            }
            Trace.Flush();   

            p.Close();
            return retFileList;
        }
        /// <summary>
        /// Quotes each name, doubles any single quote inside it, and joins the names with commas.
        /// For example, ["A","O'B"] becomes 'A','O''B'. An empty list gives "".
        /// </summary>
        private string getElementList(ArrayList fileList)
        {
            bool first = true;
            string elementList = "";
            foreach (string filename in fileList)
            {
                if (first)
                {
                    elementList = "'" + filename.Replace("'", "''") + "'";
                    first = false;
                }
                else
                {
                    elementList = elementList + ",'" + filename.Replace("'", "''") + "'";
                }
            }
            return elementList;
        }

        private string GetElementsByFileBatch(
            ArrayList fileList, 
            string mainGroups,
            DataSet headings)

        {
            DataSet resultDs = null;
            string batch = mainGroups;
            // Main groups are separated by ';'. For example, "01;05" becomes ["01","05"], and
            // "All" as the first entry disables the main group filter.
            string[] splitMgrps = batch.Split(';');

            // An empty valid-section table means every file is accepted.
            SortedList secSortedList = service.makeValidSectionTable();
            
            SortedList insertedElements = new SortedList();

            if (fileList.Count != 0)
            {
                ArrayList nonManualList = new ArrayList(fileList.Count);
                foreach (string filename in fileList)
                {
                    string strippedFilename = Path.GetFileNameWithoutExtension(filename);
                    // A file is kept when no valid-section table applies or when its name without
                    // extension is in the table.
                    if (secSortedList.Count == 0 || (secSortedList.ContainsKey(strippedFilename)))
                    {
                        string key = filename.Replace(".xml", "");
                        nonManualList.Add(key);
                    }
                }
                
                string elementList = getElementList(nonManualList);
                
                if (elementList == string.Empty) 
                    elementList = "null";
                
                SetCommandText("DODDocSection.GetDocElementByFile", DConnectionMgr.LogicalDatabase.Catalog);
                dataAdapter.SelectCommand.Parameters.Clear();
                ReplaceInCommandText("{WhereFileName}", "in (" + elementList + ")");  
                if (DConnectionMgr.instance().connectionType==DConnectionMgr.ConnectionType.Access)
                {
                    ReplaceInCommandText("{SectionSortExpression}", "left(SecHeading.TEXTVALUE, 30)");
                }
                else if (DConnectionMgr.instance().connectionType== DConnectionMgr.ConnectionType.SqlServer)
                {
                    ReplaceInCommandText("{SectionSortExpression}", "substring(SecHeading.TEXTVALUE,1,50)");
                }
                resultDs = GetQueryAsDataset("WINGS_ResultList", "WingsResultRow");
            }
            string ret = "";
            // resultDs is null when the file list was empty or the query returned nothing. In that
            // case only the headings contribute.
            if (resultDs != null && splitMgrps != null)
            {
                
                DataTable resultTable = resultDs.Tables[0];
                // AcceptChanges removes the rows the filter marked deleted. Reading a field of a
                // deleted row throws, so the loops below depend on this step.
                filterSearchResult(resultTable, secSortedList, splitMgrps, ref insertedElements);
                //Update the table to be shure we could add HitRate
                resultTable.AcceptChanges();
                DataColumn column = new DataColumn("HitRate", System.Type.GetType("System.String"));
                resultTable.Columns.Add(column);

                DataRowCollection rows = resultTable.Rows;

                // Rows whose id plus ".xml" has no hit rate entry are dropped. An empty hit rate
                // keeps the row but leaves HitRate null. Delete only marks rows that have been
                // accepted, so the collection keeps its size while it is enumerated.
                foreach (DataRow row in rows)
                {
                    string objectId=row["description_chronicle_id"].ToString()+".xml"; 
                    if (mHitRateList[objectId]!=null)
                    {
                        string hitRate=mHitRateList[objectId].ToString();
                        if (hitRate!="")
                            row["HitRate"]=hitRate;
                    }
                    else
                        row.Delete();
                }
                // The hit rates belong to this search only, so they are cleared once copied into
                // the table.
                mHitRateList.Clear();
                resultTable.AcceptChanges();
                //Remove double chronicles from result
                SortedList dupa = new SortedList();
                foreach (DataRow row in rows)
                {
                    // Duplicates are keyed by main group, subgroup, section id and description
                    // type, for example "3:12:S1:T". The first row in table order is kept and
                    // later ones are marked deleted.
                    string newKey=row["MGRP"]+":"+row["SGRP"]+":"+row["SECID"]+":"+row["description_type_id"];
                    if (dupa.ContainsKey(newKey))
                        row.Delete();
                    else
                        dupa.Add(newKey,row["HitRate"]);
                }
                resultTable.AcceptChanges();
                ret = resultDs.GetXml();

            }
            // Heading rows pass through the same filter. Their XML is appended after the file
            // results, so the returned string can hold two XML documents one after the other.
            if (headings != null && splitMgrps != null)
            {
                DataTable headingTable = headings.Tables[0];
                filterSearchResult(headingTable, secSortedList, splitMgrps, ref insertedElements);
                ret = ret + headings.GetXml();
            }
            return ret;
        }

        /// <summary>
        /// Marks rows deleted, checking first the element id, then the main group, then the section
        /// id, then the production unit timestamps. Each row that survives has its element id
        /// recorded in insertedElements.
        /// </summary>
        private void filterSearchResult(
            DataTable table, 
            SortedList validObjects,
            string[] splitMgrps, 
            ref SortedList insertedElements)
        {
            DataRowCollection rows = table.Rows;
            foreach (DataRow row in rows)
            {
                string elementKey = row["description_chronicle_id"].ToString();
                // An empty validObjects table disables both the element and the section check.
                if (validObjects.Count > 0
                    && (!validObjects.ContainsKey(elementKey)))
                {
                    row.Delete();
                }
                else
                {
                    // filter for main groups  
                    if (splitMgrps[0] != "All")
                    {
                        // MGRP is formatted to two digits before comparing, so 5 becomes "05" and
                        // matches "05" but not "5". A non-numeric MGRP makes Convert.ToInt32
                        // throw.
                        string mgrp = String.Format("{0:D2}", Convert.ToInt32 (row["MGRP"].ToString()));
                        // An empty first entry, as produced by splitting an empty string, also
                        // disables main group filtering.
                        if (splitMgrps.Length > 0 && splitMgrps[0] != ""
                            && !FindStrIn(mgrp, splitMgrps))
                        {
                            row.Delete();
                            continue;
                        }
                    }

                    string secId = row["SECID"].ToString();

                    // On individual installations, rows that pass the section check are also
                    // dropped when PDASerNoMatcher.TimeStampMatch rejects their PRU, Introduced
                    // and Discontinued values.
                    if (validObjects.Count > 0 && !validObjects.ContainsKey(secId))
                    {
                        row.Delete();
                    }
                    else if (service.isIndivid && PDASerNoMatcher.TimeStampMatch(row["PRU"].ToString(), 
                        row["Introduced"].ToString(), row["Discontinued"].ToString()) == false) // Not valid for the machine
                    {
                        row.Delete();
                    }
                    else
                    {
                        //Do not add duplicates						
                        if (!insertedElements.ContainsKey(elementKey))
                            insertedElements.Add(elementKey, elementKey);
                    }
                }
            }
        }

        //------------------------------------------------------------
        //	searchElementsByCompCode:
        //	
        //	Search element headings for a component code pattern.
        //	Return result a DataSet
        //------------------------------------------------------------
        DataSet SearchElementsByCompCode(
            string pattern)
        {
            SortedList filenameSortedList = new SortedList();

            // Searches element headings for a component code by writing the pattern into the
            // command text instead of passing it as a parameter.
            SetCommandText("DODDocSection.GetDocElementByCompCode", DConnectionMgr.LogicalDatabase.Catalog);
            dataAdapter.SelectCommand.Parameters.Clear();

            if (DConnectionMgr.instance().connectionType==DConnectionMgr.ConnectionType.Access)
            {
                // Here Access sorts on the full heading text, unlike the other queries, which
                // truncate it.
                ReplaceInCommandText("{SectionSortExpression}", "SecHeading.TEXTVALUE");
            }
            else if (DConnectionMgr.instance().connectionType== DConnectionMgr.ConnectionType.SqlServer)
            {
                ReplaceInCommandText("{SectionSortExpression}", "substring(SecHeading.TEXTVALUE,1,50)");
            }
            // With a trailing '*', all asterisks are removed and the pattern is used as is.
            // Otherwise a comma is appended, so "AB12" is written as "AB12,".
            if(pattern.EndsWith("*"))
            {
                pattern = pattern.Replace("*", "");
                ReplaceInCommandText("{pattern}", pattern.Replace("'", "''"));
            }
            else
                ReplaceInCommandText("{pattern}", pattern.Replace("'", "''") + ",");

            return  GetQueryAsDataset("ResultList", "ResultRow");
        }

        //------------------------------------------------------------
        //	"FindStrIn" Find a string in an array of strings
        //  by exact comparison.
        //------------------------------------------------------------
        bool FindStrIn(
            string findStr, 
            string[] strList)
        {
            // Uses exact, case-sensitive string equality and stops at the first match.
            foreach (string str in strList)
            {
                if(str == findStr) 
                    return true;
            }
        
            return false;
        }

        private void InitMimerTranslations()
        {
            // Guards against reloading when the list is already filled.
            if (mMimerTranslations.Count > 0) return;

            SetCommandText("DODDocSection.GetHeaderTranslations", DConnectionMgr.LogicalDatabase.Catalog);
            DataSet ds = GetQueryAsDataset("TranslationsList", "Translations");
            if (ds == null) return;
            DataTable table = ds.Tables[0];
            DataRowCollection rows = table.Rows;


            foreach(DataRow row in rows)
            {
                // procedure_type_id is preferred, with description_type_id as the fallback. Rows
                // with neither are skipped, and for a repeated key the first row wins.
                string desctype = row["procedure_type_id"].ToString();
                if(desctype == "")
                    desctype = row["description_type_id"].ToString();
                if(desctype != "")
                {
                    string transstr = row["TEXTVALUE"].ToString();
                    if (! mMimerTranslations.ContainsKey(desctype))
                        mMimerTranslations.Add(desctype, transstr);
                }                
            }
        }

        public string ReplaceLabelTexts(string html)
        {
            // Label titles are cached per session in metainfoNamesList for the session's userLang.
            // They are loaded only when that list is null or empty.
            ASession session = ASession.instance();

            if(session.mMultiSession.metainfoNamesList==null || session.mMultiSession.metainfoNamesList.Count == 0)
            {
                session.mMultiSession.metainfoNamesList = new SortedList();
                
                string lang = session.userLang;
                SetCommandText("DODDocSection.ReplaceLabelTexts", DConnectionMgr.LogicalDatabase.Catalog);
                dataAdapter.SelectCommand.Parameters.Clear();
                dataAdapter.SelectCommand.Parameters.Add("@LangCode", OleDbType.VarChar).Value = lang;
                DataSet ds = GetQueryAsDataset("metainfoNamesList");
                // If the query fails, the HTML is returned unchanged and the session keeps an
                // empty list, so the next call queries again.
                if (ds == null) return html;
                DataTable table = ds.Tables[0];
                DataRowCollection rows = table.Rows;

                foreach(DataRow row in rows)
                {
                    string key = row["metaInfo_Name"].ToString();
                    string title = row["Title"].ToString();
                    if(!session.mMultiSession.metainfoNamesList.ContainsKey(key))
                        session.mMultiSession.metainfoNamesList.Add(key, title);
                }
            }
            string retStr = html;
            // Each key is replaced wherever it appears as #key#, in sorted key order. For example,
            // "#Torque#" becomes that key's title.
            foreach(string key in session.mMultiSession.metainfoNamesList.Keys)
            {
                string replaceStr = "#"+key+"#";
                string withStr = session.mMultiSession.metainfoNamesList[key].ToString();
                retStr = retStr.Replace(replaceStr, withStr);
            }
            return retStr;
        }


        /// <summary>
        /// Unlike the other filters, this one has no Count check before ContainsKey, so an empty
        /// valid-section table deletes every row.
        /// </summary>
        private void FilterDocSections(DataSet ds)
        {
            SortedList secSortedList =  service.makeValidSectionTable();

            if(ds == null) return;
            
            DataTable table = ds.Tables[0];
            DataRowCollection rows = table.Rows;
           
            foreach(DataRow row in rows)
            {
                string docId = row["SECID"].ToString();
                if(!secSortedList.ContainsKey(docId))
                    row.Delete();
                else if(service.isIndivid && service.prodUnit!= null && PDASerNoMatcher.TimeStampMatch(GetValue(row, "PRU"),
                    GetValue(row, "Introduced"), GetValue(row, "Discontinued")) == false) // Not valid for the PDA
                {
                    row.Delete();
                }
            }
            // Removes the rows marked deleted before callers serialize the DataSet.
            ds.AcceptChanges();
        }
	}
}
