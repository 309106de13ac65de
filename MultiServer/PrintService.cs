/*
 * Produces PDF printouts and returns the path each is written to: part sections, chassis and
 * engine data, standard times, orders and maintenance documents. Each public web method checks the
 * session, gets a file name from GetTempFileName and then builds the PDF, mostly through a worker
 * method. GetTempFileName also deletes the oldest printout once the session's queue is full. The
 * worker gathers XML from the data components and hands it to a ReportManager, which writes to
 * ReportPath plus that name. Lookups rely on the ASession singleton for the user language, product
 * class, development stage and selected individual, and each report's font comes from the session
 * font table through GetFont. Order printing can switch the resource language for a while and
 * restores the session language in a finally block.
 */
using System;
using System.Data;
using System.Xml;
using System.IO;
using System.Collections;
using Microsoft.Win32;
using System.Text;

using MultiBase;
using MultiBase.Configuration;
using MultiBase.Resources;
using System.Web.Services;
using MultiReport;

namespace MultiServer
{
    /// <summary>
    /// Holds no fields of its own; all per-user state, such as the printout queue and the font
    /// table, lives in the ASession singleton.
    /// </summary>
    public class PrintService
    {
        /// <summary>
        /// Initialises Global on every construction, before any print method runs.
        /// </summary>
        public PrintService()
        {
            //Objectspace'n initializaiton(s)
            Global.instance.init();            
        }

        [WebMethod]
        public string GetPartSectionPdf(string sessionId,string maingroupNo,
                                         string subGroupNo, string secId)
        {

            // Only the exact empty string is rejected, and this happens before the session check;
            // a null argument passes this test.
            if ((maingroupNo == string.Empty) || (subGroupNo == string.Empty) || (secId == string.Empty))
            {
                throw new ACdException(this, 500, "Unhandled Exception", new Exception("Empty parameter found"));
            }

            // Because this comes after the parameter check, an empty argument is reported even
            // when the session is not valid.
            AUtility.checkSession(this, sessionId);

            // "PC" becomes the file-name prefix, as in PC_PRINT_....pdf.
            string fileName = GetTempFileName("PC");
            return partSectionPdf(maingroupNo, subGroupNo, secId, fileName);            
        }

        /// <summary>
        /// Worker that returns the full path of the written PDF; savePath is ReportPath with the
        /// bare file name appended by string concatenation, so ReportPath needs a trailing
        /// separator for the file to land inside that folder.
        /// </summary>
        private string partSectionPdf(string maingroupNo, string subGroupNo, string secId, string fileName)
        {
            try
            {
                // Create file to save the pdf in
                string savePath = AServerConfig.instance().ReportPath + fileName;
				
                // This default resolution is used when the ImageResolution setting is absent or
                // empty.
                float imageQuality = 150;
                string imageQualityText = Global.config("ImageResolution");
                if (imageQualityText != null && imageQualityText != string.Empty)
                {
                    try
                    {
                        // float.Parse follows the server's current culture, so whether "150.5" or
                        // "150,5" is accepted depends on its settings; a value that does not parse
                        // stops the printout.
                        imageQuality = float.Parse(imageQualityText);
                    }
                    catch (Exception fe)
                    {
                        // Wraps the parse failure together with the offending text; the outer
                        // catch turns it into a code 500 ACdException.
                        throw new Exception("Not parsed float number for image quality: " + imageQualityText, fe);
                    }
                }
                // Create service component and get data
                // ---------------------
                DService service = new DService(this, DAccessor.PartSectionName());
                PCDPartSection dPartSection = new PCDPartSection(service);
                ASession theSession = ASession.instance();

                string prodClass = theSession.mMultiSession.useProdClass;
                string devStage = theSession.mMultiSession.useDevStage;

                // Part section XML for the requested address, filtered by the session's product
                // class and development stage.
                string partSectionXml = dPartSection.GetPartSection(maingroupNo, subGroupNo, secId,
                                                                    prodClass, devStage);

                // Create report manager
                // ---------------------
                ReportManager reportManger = new ReportManager(savePath, theSession.userLang,
                                                               GetFont(theSession.userLang));
                reportManger.picturePath = AServerConfig.instance().PicturesLocalPath;
                // Any product class other than "E", including an empty one, selects the chassis
                // setting; this reads prodClass, not the useProdClass used for the lookup above.
                reportManger.isChassi = (theSession.mMultiSession.prodClass == "E") ? false : true;
                reportManger.individNo = theSession.mMultiSession.useIndividNo;
                reportManger.imageResolution = imageQuality;
                // Writes the PDF to savePath; the path is returned only after this call succeeds.
                reportManger.printParts(partSectionXml);

                return savePath;
            }
            catch (Exception e)
            {
                throw new ACdException(this, 500, "Unhandled Exception", e);
            }            
        }


        [WebMethod]
        public byte[] GetPartSectionPdfBuffer(string sessionId, string maingroupNo, string subGroupNo, string secId)
        {

            // The same empty-string guard as in GetPartSectionPdf, checked before the session.
            if ((maingroupNo == string.Empty) || (subGroupNo == string.Empty) || (secId == string.Empty))
            {
                throw new ACdException(this, 500, "Unhandled Exception", new Exception("Empty parameter found"));
            }

            AUtility.checkSession(this, sessionId);

            try
            {

                // The temp file name is used to be able to return the buffer data.
                string fileName = GetTempFileName("PC");
                // Path.GetFileName keeps only the name part; the worker builds ReportPath plus
                // that name and returns the full path, which is read back below.
                fileName = partSectionPdf(maingroupNo, subGroupNo, secId, Path.GetFileName(fileName));

                // Store the pdf file in a byte array. ie return PDF document as byte array
                FileStream fStream = new FileStream(fileName, FileMode.Open, FileAccess.Read);                    
                BinaryReader bReader = new BinaryReader(fStream);
                // The whole file is read in one call, and the cast to int limits this to files
                // below 2 GB.
                int length = (int)fStream.Length;                
                byte[] buffer = bReader.ReadBytes(length);
                // Closing the BinaryReader also closes the FileStream it wraps.
                bReader.Close();

                return buffer;
            }
            catch (Exception e)
            {
                throw new ACdException(this, 500, "Unhandled Exception", e);
            }
        }
        
        /// <summary>
        /// Calls chassi pdf-generator in ReportManager
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="chassiNo"></param>
        /// <param name="localNotes"></param>
        /// <returns></returns>
        [WebMethod]
        public string GetChassiPdf(string sessionId, string chassiNo, string localNotes)
        {
            AUtility.checkSession(this, sessionId);

            // "PD" is the prefix for chassis printouts; GetEnginePdf uses the same prefix.
            string fileName = GetTempFileName("PD");
            return chassiPdf(chassiNo, fileName, localNotes);
        }

        /// <summary>
        /// Worker for chassis printouts; it starts from the individual XML cached in the session.
        /// </summary>
        private string chassiPdf(string chassiNo, string fileName, string localNotes)
        {
            try
            {
                string savePath = AServerConfig.instance().ReportPath + fileName;
                
                ASession theSession = ASession.instance();
                string chassiXML = theSession.mMultiSession.individXml; 

                // Data is fetched through PDDChassi only when a chassis other than the one
                // selected in the session is requested; otherwise the cached XML is used.
                if (theSession.mMultiSession.individNo != chassiNo)
                {
                    // Create service component and get data
                    // ---------------------
                    DService service = new DService(this);
                    PDDChassi dChassi = new PDDChassi(service);
                    chassiXML = dChassi.GetChassiXML(chassiNo);
                }

                // printChassi receives true only for product class "T".
                bool isTrucksPrinting = (theSession.mMultiSession.prodClass == "T");

                // The main group texts are fetched on both branches, but only printChassi receives
                // them.
                string maingroupsXML = GetMaingroups();

                ReportManager reportManger = new ReportManager(savePath, theSession.userLang, GetFont(theSession.userLang));
                
                // Any non-empty localNotes switches the whole printout to the note form; the
                // standard chassis report is printed only when the notes are empty.
                bool printNote = (localNotes != string.Empty);

                if (printNote)
                {
                    // Compared with the engine note call, only the last argument differs: true
                    // here, false there.
                    reportManger.printNote(chassiXML, localNotes, true);
                }
                else
                {
                    reportManger.printChassi(chassiXML, maingroupsXML, isTrucksPrinting);
                }

                return savePath;
            }
            catch (Exception e)
            {
                throw new ACdException(this, 500, "Unhandled Exception", e);
            }            
        }

        /// <summary>
        /// Calls engine pdf-generator in ReportManager
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="engineNo"></param>
        /// <param name="localNotes"></param>
        /// <returns></returns>
        [WebMethod]
        public string GetEnginePdf(string sessionId, string engineNo, string localNotes)
        {
            AUtility.checkSession(this, sessionId);

            string fileName = GetTempFileName("PD");
            return enginePdf(engineNo, fileName, localNotes);
        }

        /// <summary>
        /// Public worker for engine printouts; it follows the chassiPdf flow but fetches through
        /// GetEngineXML, and it loads main groups only when no notes are given.
        /// </summary>
        public string enginePdf(string engineNo, string fileName, string localNotes)
        {
            try
            {
                string savePath = AServerConfig.instance().ReportPath + fileName;

                ASession theSession = ASession.instance();
                string engineXML = theSession.mMultiSession.individXml;
                if (theSession.mMultiSession.individNo != engineNo)
                {
                    // Create service component and get data
                    // ---------------------
                    DService service = new DService(this);
                    PDDChassi dChassi = new PDDChassi(service);
                    string outSeries = "";
                    engineXML = dChassi.GetEngineXML(engineNo, ref outSeries);
                }

                // Need all maingroup data even for print out
                string maingroupsXML = string.Empty;
                // The main group texts are loaded only for the full engine report; with notes,
                // maingroupsXML stays empty and is not passed on.
                if (localNotes == string.Empty)
                {
                    maingroupsXML = GetMaingroups();
                }

                ReportManager reportManger = new ReportManager(savePath, theSession.userLang, GetFont(theSession.userLang));

                bool printNote = (localNotes != string.Empty);

                if (printNote)
                {
                    // The same note printout as for a chassis, with false as the final argument.
                    reportManger.printNote(engineXML, localNotes, false);
                }
                else
                {
                    reportManger.printEngine(engineXML, maingroupsXML);                
                }

                return savePath;
            }
            catch (Exception e)
            {
                throw new ACdException(this, 500, "Unhandled Exception", e);
            }            
        }

        /// <summary>
        /// Prints standard times to a temporary file
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="maingroupNo">Part maingroup</param>
        /// <param name="subGroupNo">Part subgroup</param>
        /// <param name="secId">Level 1 part no. or text</param>
        /// <returns></returns>
        [WebMethod]
        public string GetStandardTimesPdf(string sessionId, string maingroupNo,
                                          string subGroupNo, string secId)
        {

            AUtility.checkSession(this, sessionId);

            // A single address is wrapped in one-element arrays, so the array-based worker serves
            // both single and multiple sections.
            string[] maingroupNoArr = {maingroupNo};
            string[] subGroupNoArr = {subGroupNo};
            string[] secIdArr = {secId};

            // "ST" is the prefix for standard-time printouts.
            string fileName = GetTempFileName("ST");
            return standardTimesPdf(maingroupNoArr, subGroupNoArr, secIdArr, fileName);            
        }

        /// <summary>
        /// Prints one standard-time section supplied as XML by the caller and heads it with the
        /// subgroup text for the session's product class.
        /// </summary>
        [WebMethod]
        public string GetStandardTimesPdf2(string sessionId, string sectionXml)
        {
            AUtility.checkSession(this, sessionId);

            try
            {
                string fileName = GetTempFileName("ST");
                string savePath = AServerConfig.instance().ReportPath + fileName;

                // Parses the caller's XML; only the entry at index 0 of its section list is used.
                STXReader reader = new STXReader();
                reader.xml = sectionXml;
                reader.Read();
                
                STASection section = reader.sectionList.GetByIndex(0) as STASection;

                PRXReader prx = new PRXReader();
                string maingroupsXML = GetMaingroups();
                prx.xml = maingroupsXML;
                prx.Read();

                PRXReader.Subgroup subgroup = null;
                foreach (PRXReader.Maingroup maingroup in prx.maingroups)
                {
                    // Main groups are matched by number after short.Parse, so "07" matches 7 and
                    // non-numeric text fails the request with code 500.
                    if (maingroup.mMaingroup_nr == short.Parse(section.mMgrp))
                    {
                        string subgroupsXML = GetSubgroups(maingroup.mMaingroup_nr);
                        // The same reader is reloaded with that main group's subgroups; the outer
                        // loop breaks right after the match, so the main-group enumeration does
                        // not continue over the reloaded reader.
                        prx.xml = subgroupsXML;
                        prx.Read();

                        foreach (PRXReader.Subgroup s in prx.subgroups)
                        {
                            if (s.mSubgroup_nr == short.Parse(section.mSgrp))
                            {
                                // If no main group or subgroup matches, subgroup stays null and
                                // reading its text below throws, which ends the request with code
                                // 500.
                                subgroup = s;
                                break;
                            }
                        }
                        break;
                    }
                }

                ASession theSession = ASession.instance();
                // Product class "B" takes the bus text; every other class takes the truck text.
                string productText = (theSession.mMultiSession.prodClass == "B") ? subgroup.mBusText : subgroup.mTruckText;

                ReportManager reportManger = new ReportManager(savePath, theSession.userLang, GetFont(theSession.userLang));
                // timeUnit is true when the section carries no standard time, that is when
                // mStandardtime is null or empty.
                reportManger.timeUnit = (section.mStandardtime == null) || (section.mStandardtime == string.Empty);
                // The report gets the caller's original XML, not the parsed section, together with
                // the session's individual number and the subgroup heading.
                reportManger.printTime(sectionXml, theSession.mMultiSession.individNo, productText); 
             
                return savePath;
            }
            catch (Exception e)
            {
                throw new ACdException(this, 500, "Unhandled Exception", e);
            }
        }


        /// <summary>
        /// Worker for standard times addressed by parallel arrays: entry i of maingroupNo,
        /// subGroupNo and secId together identify one section.
        /// </summary>
        private string standardTimesPdf(string[] maingroupNo, string[] subGroupNo, string[] secId, string fileName)
        {
            try
            {
                // Create file to save the pdf in
                string savePath = AServerConfig.instance().ReportPath + fileName;

                // Create service component and get data
                // We have to get the subgroup texts at the same time
                // That's why we first need to get the maingrups we want
                PRXReader maingroupsReader = new PRXReader();
                string maingroupsXML = GetMaingroups();
                maingroupsReader.xml = maingroupsXML;
                maingroupsReader.Read();

                // Each main group's subgroups are attached to it, which takes one GetSubgroups
                // service call per main group.
                IEnumerator myEnum1 = maingroupsReader.maingroups.GetEnumerator();

                while (myEnum1.MoveNext())
                {
                    PRXReader.Maingroup m = (PRXReader.Maingroup)myEnum1.Current;

                   
                    string subgroupsXML = GetSubgroups(m.mMaingroup_nr);
                    // The maingroups reader is reused to parse each subgroup list while its main
                    // group list is being enumerated.
                    maingroupsReader.xml = subgroupsXML;
                    maingroupsReader.Read();

                    m.mSubgroups = maingroupsReader.subgroups;                    
                }

                DService service = new DService(this, DAccessor.StandardTimeName());
                STDStandardTimes dStandardTimes= new STDStandardTimes(service);
                ASession theSession = ASession.instance();

                string prodClass = theSession.mMultiSession.useProdClass;
                string devStage = theSession.mMultiSession.useDevStage;

                // A single call fetches all requested sections at once.
                string standardTimesXml = dStandardTimes.GetStandardTimes(maingroupNo, subGroupNo, secId);
                STXReader sReader = new STXReader();
                sReader.xml = standardTimesXml;
                sReader.Read();

                // Create report manager
                // ---------------------
                ReportManager reportManger = new ReportManager(savePath, theSession.userLang,
                                                               GetFont(theSession.userLang));
                // The XML is written beside the PDF as savePath plus ".xml", as in
                // ..._PRINT_....pdf.xml, and printMultiPrintTimes receives that path.
                File.WriteAllText(savePath + ".xml", standardTimesXml);
                reportManger.printMultiPrintTimes(savePath + ".xml");
                return savePath;
            }
            catch (Exception e)
            {
                throw new ACdException(this, 500, "Unhandled Exception", e);
            }            
        }

        private string StandardTimesPrintPdf(Array addressList, string fileName)
        {
            string savePath = AServerConfig.instance().ReportPath + fileName;

            PRXReader maingroupsReader = new PRXReader();
            string maingroupsXML = GetMaingroups();
            maingroupsReader.xml = maingroupsXML;
            maingroupsReader.Read();

            IEnumerator myEnum1 = maingroupsReader.maingroups.GetEnumerator();

            while (myEnum1.MoveNext())
            {
                PRXReader.Maingroup m = (PRXReader.Maingroup)myEnum1.Current;

                string subgroupsXML = GetSubgroups(m.mMaingroup_nr);
                maingroupsReader.xml = subgroupsXML;
                maingroupsReader.Read();

                m.mSubgroups = maingroupsReader.subgroups;
            }

            string[] maingroupNo = new string[addressList.Length];
            string[] subGroupNo = new string[addressList.Length];
            string[] secId = new string[addressList.Length];
            int index = 0;


            // Copies all maingroupno, subgroupno and sectionid to new string arrays.
            IEnumerator myEnums = addressList.GetEnumerator();
            PRXReader.Address address;

            while (myEnums.MoveNext())
            {
                address = ((PRXReader.Address) addressList.GetValue(index));
                maingroupNo[index] = address.mAddress1;
                subGroupNo[index] = address.mAddress2;
                secId[index] = address.mAddress3;
                index++;
            }

            DService service = new DService(this);
            STDStandardTimes stdStandardTimes = new STDStandardTimes(service);

            stdStandardTimes.GetStandardTimes(maingroupNo, subGroupNo, secId);
            ASession theSession = ASession.instance();

            string prodClass = theSession.mMultiSession.useProdClass;
            string devStage = theSession.mMultiSession.useDevStage;

            ReportManager reportManger = new ReportManager(savePath, theSession.userLang,
                                                           GetFont(theSession.userLang));
            return savePath;
        }

        /// <summary>
        /// Prints order to a temporary file
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="orderXml">Order data</param>
        /// <param name="company">Company text for the printout</param>
        /// <param name="language">Printout language</param>
        /// <param name="isLandscape">Landscape orientation if true</param>
        /// <returns></returns>

        [WebMethod]
        public string GetOrderPdf(string sessionId, string orderXml, string company, string language, string isLandscape)
        {
            // Only an exactly empty orderXml is rejected; a null value passes this guard.
            if (orderXml == string.Empty)
            {
                throw new ACdException(this, 500, "Unhandled Exception", new Exception("Empty parameter found"));
            }

            AUtility.checkSession(this, sessionId);
            
            // "OR" is the prefix for order printouts.
            string fileName = GetTempFileName("OR");
            return orderPdf(orderXml, fileName, language, company, isLandscape);          
        }

        /// <summary>
        /// Worker that can translate the order into another language before printing it.
        /// </summary>
        private string orderPdf(string orderXml, string fileName, string language, string company, string isLandscape)
        {
            // Taken before the try so that the finally block can restore the session language.
            ASession theSession = ASession.instance();
            
            try
            {
                string savePath = AServerConfig.instance().ReportPath + fileName;

                // A null isLandscape gives portrait; otherwise bool.Parse accepts "true" or
                // "false" in any case, with surrounding whitespace allowed, and any other text
                // fails the request with code 500.
                bool l = (isLandscape != null) ? bool.Parse(isLandscape) : false;
                    
                ORXReader reader = new ORXReader();
                reader.xml = orderXml;
                reader.Read();

                // Translation runs only for a non-empty language that differs from the session
                // language; otherwise orderXml is printed as sent.
                if (language != string.Empty && language != theSession.userLang)
                {
                    // TranslateOrder updates the parsed order objects in place, and
                    // TranslateOrderXml then copies their new texts into a DataSet built from the
                    // original XML.
                    TranslateOrder(reader.order, language);
                    DataSet data = TranslateOrderXml(orderXml, reader.order);

                    StringBuilder translatedOrderXml = new StringBuilder(orderXml.Length);
                    StringWriter sw = new StringWriter(translatedOrderXml);
                    // The DataSet is serialised back to XML and replaces orderXml; the original
                    // length only sets the builder's starting capacity.
                    data.WriteXml(sw);
                    orderXml = translatedOrderXml.ToString();
                }

                // The report uses the requested language and that language's font, not the session
                // language.
                ReportManager reportManger = new ReportManager(savePath, language, GetFont(language));

                reportManger.orientation = l ? ReportManager.Orientation.Landscape : ReportManager.Orientation.Portrait;
                reportManger.printOrder(orderXml, company);

                // Restores the resource language on success; the finally block repeats this on
                // every path, so failures restore it too.
                AResources.selectLanguage(theSession.userLang);
                return savePath;
            }
            catch (Exception e)
            {
                throw new ACdException(this, 500, "Unhandled Exception", e);
            }  
            finally
            {
                AResources.selectLanguage(theSession.userLang);
            }
        }

        /// <summary>
        /// Builds a DataSet from the order XML and overwrites the text columns of rows whose
        /// section was found in the translated order; rows without a matching section keep their
        /// original values.
        /// </summary>
        private DataSet TranslateOrderXml(string orderXml, ORAOrder order)
        {
            DataSet data = new DataSet("Data");

            StringReader sr = new StringReader(orderXml);
            XmlTextReader tr = new XmlTextReader(sr);
            // With no resolver, the reader resolves no external resources such as DTDs or external
            // entities while loading the order.
            tr.XmlResolver = null;

            // InferSchema turns repeated elements into tables, so ORDER_ROW and MP_ROW elements
            // become tables of those names with one column per child element.
            data.ReadXml(tr, XmlReadMode.InferSchema);

            // Order rows come first; when no such table was inferred, this part is skipped.
            DataTable table = data.Tables["ORDER_ROW"];
            if (table != null)
            {
                foreach (DataRow row in table.Rows)
                {
                    // A row without a ROW_TYPE value holds DBNull, and this cast then throws.
                    string type = (string) row["ROW_TYPE"];
                    if ("ST_ROW" == type)
                    {
                        // Standard-time rows are matched by MGRP, SGRP and TIMENO, and they copy
                        // mVar, mWorkdesc, mWo and mWt into VAR, WORKDESC, WO and WT.
                        STASection section = order.stSection((string) row["MGRP"], (string) row["SGRP"],
                                                             (string) row["TIMENO"]);
                        if (null != section)
                        {
                            row["VAR"] = section.mVar;
                            row["WORKDESC"] = section.mWorkdesc;
                            row["WO"] = section.mWo;
                            row["WT"] = section.mWt;
                        }
                    }
                    else if ("PC_ROW" == type)
                    {
                        // Part rows are matched on PART_NR alone and get the translated
                        // description in TEXTVALUE.
                        PCASectionRow section = order.pcSection((string) row["PART_NR"]);
                        if (null != section)
                        {
                            row["TEXTVALUE"] = section.mDescription;
                        }
                    }
                    else if ("MP_ROW" == type)
                    {
                        // Menu-pricing rows are matched by MGRP, SGRP and MPNO, and mRemark goes
                        // into NOTE.
                        MPASection section = order.mpSection((string) row["MGRP"], (string) row["SGRP"],
                                                             (string) row["MPNO"]);
                        if (null != section)
                        {
                            row["VAR"] = section.mVar;
                            row["NOTE"] = section.mRemark;
                            row["WO"] = section.mWo;
                            row["WT"] = section.mWt;
                        }
                    }
                }
            }

            // Rows inside MP_ROW elements go through the mpStSection and mpPcSection lookups
            // instead of the order-level ones, and only the ST_ROW and PC_ROW types are handled
            // there.
            table = data.Tables["MP_ROW"];
            if (table != null)
            {
                foreach (DataRow row in table.Rows)
                {
                    string type = (string) row["ROW_TYPE"];
                    if ("ST_ROW" == type)
                    {
                        STASection section = order.mpStSection((string) row["MGRP"], (string) row["SGRP"],
                                                               (string) row["TIMENO"]);
                        if (null != section)
                        {
                            row["VAR"] = section.mVar;
                            row["WORKDESC"] = section.mWorkdesc;
                            row["WO"] = section.mWo;
                            row["WT"] = section.mWt;
                        }
                    }
                    else if ("PC_ROW" == type)
                    {
                        PCASectionRow section = order.mpPcSection((string) row["PART_NR"]);
                        if (null != section)
                        {
                            row["TEXTVALUE"] = section.mDescription;
                        }
                    }
                }
            }

            return data;
        }
		
		// Table-based service info printouts
		#region Maintenace Report



        /// <summary>
        /// Print a maintenance report
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="docId"></param>
        /// <returns></returns>
        [WebMethod]
        public string GetMaintenanceReport(string sessionId, string docId)
        {
            // Only an exactly empty docId is rejected, and this happens before the session check.
            if (docId == string.Empty)
            {
                throw new ACdException(this, 500, "Unhandled Exception", new Exception("Empty parameter found"));
            }

            AUtility.checkSession(this, sessionId);

            // Get File path to position where the pdf-file will be saved
            string fileName = GetTempFileName("MAI");
            // Stays empty until the PDF path is known; it is returned only when no exception
            // occurred, because every failure is rethrown.
            string savePath = string.Empty;
            try
            {
                // Get engine/chassi no & chassiType
                string engineNo = string.Empty;
                // engineNo and chassiType stay empty when no individual is selected in the
                // session.
                string chassiType = string.Empty;
                ASession theSession = ASession.instance();

                // get chassiNo and chassitype
                if (theSession.mMultiSession.useIndividNo.Length != 0)
                {
                    engineNo = theSession.mMultiSession.useIndividNo;
                    string chassiXml = theSession.mMultiSession.individXml;
                    XmlDocument chassiDoc = new XmlDocument();
                    chassiDoc.LoadXml(chassiXml);
                    XmlNode xnRoot = chassiDoc.DocumentElement;
                    // The XPath is relative to the root element and picks the first CHASSI_TYPE
                    // child of a Table child, so
                    // <Root><Table><CHASSI_TYPE>X</CHASSI_TYPE></Table></Root> gives X.
                    XmlNode chassiNode = xnRoot.SelectSingleNode("Table/CHASSI_TYPE");
                    if (chassiNode != null)
                    {
                        chassiType = chassiNode.InnerText;
                    }
                }

                // Create service component and get data
                // ---------------------
                DService service = new DService(this, DAccessor.MaintenanceInfoName());
                MADMaintenance dMaintenance = new MADMaintenance(service);
                // docId must parse as an Int32; otherwise the request fails with code 500.
                string docXML = dMaintenance.GetFilteredDocument(Int32.Parse(docId));

                // Add prodIssue
                string prodIssue = theSession.proParamsTable["PROD_ISSUE"] as string;
                // prodIssue is null when the session table has no PROD_ISSUE entry or when that
                // entry is not a string, because of the "as" cast.
                docXML = AddProdIssue(docXML, prodIssue);

                // Create file to save the pdf in
                savePath = AServerConfig.instance().ReportPath + fileName;

                ReportManager reportManger = new ReportManager(savePath, theSession.userLang, GetFont(theSession.userLang));
                // The engine number and chassis type, either of which may be empty, go to the
                // report together with the document XML.
                reportManger.printMaintenance(docXML, engineNo, chassiType);
            }
            catch (Exception e)
            {
                throw new ACdException(this, 500, "Unhandled Exception", e);
            }

            // return file path
            return savePath;
        }


        /// <summary>
        /// Inserts the product sales issue to the document in parameter xml.
        /// Instructions where to insert this Multi node can be found in Maint_doc.xsd
        /// </summary>
        /// <param name="xml"></param>
        /// <param name="prodIssue"></param>
        /// <returns></returns>
        private string AddProdIssue(string xml, string prodIssue)
        {
            // The input is parsed first, so malformed xml throws an XmlException to the caller.
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xml);
            XmlElement multiElemOb = xmlDoc.CreateElement("Multi");
            // The new Multi element goes just before the root's last child, so <Doc><A/><B/></Doc>
            // becomes <Doc><A/><Multi>...</Multi><B/></Doc>; a root with no children gets it
            // appended, because LastChild is then null.
            XmlNode multiNode = xmlDoc.DocumentElement.InsertBefore(multiElemOb, xmlDoc.DocumentElement.LastChild);

            XmlElement prodIssueElemOb = xmlDoc.CreateElement("ProdIssue");
            XmlNode multiNodeOb = multiNode.AppendChild(prodIssueElemOb);
            // InnerText stores prodIssue as text, so markup characters are escaped, for example
            // "<" becomes &lt;.
            multiNodeOb.InnerText = prodIssue;

            // Returns the whole modified document as one XML string.
            return xmlDoc.OuterXml;
        }

		#endregion

		#region Wings Literature

		#region Print Table-based (Wings, MultiCD)

		/// <summary>
		/// Builds one HTML document for printing several handbook sections; printFilenameList and
		/// headingList grow together, so element i of each list belongs to the same file.
		/// </summary>
		private string WingsPrintHtml(ArrayList addressList, string fileName)
		{

			DService service = new DService(this);
			DODDocSection dDocporTmgr = new DODDocSection(service);
			dDocporTmgr.dataPath = AServerConfig.instance().ServiceInfoSourcePath;
			dDocporTmgr.localDataPath = AServerConfig.instance().ServiceInfoLocalSourcePath;
			// The picture folder is built by plain concatenation with backslashes here, so
			// ServiceInfoLocalSourcePath must end with a separator.
			dDocporTmgr.illustrationPath = AServerConfig.instance().ServiceInfoLocalSourcePath + @"Doc\Pictures\";

			DOXDocHtml tDocHtml = new DOXDocHtml();
			tDocHtml.dataPath = dDocporTmgr.dataPath;
			tDocHtml.localDataPath = dDocporTmgr.localDataPath;
			tDocHtml.illustrationPath = dDocporTmgr.illustrationPath;
			tDocHtml.lang = ASession.instance().userLang;
			// The HTML builder shares the section component's paths, the session language and its
			// translation table.
			tDocHtml.mimerTranslations = dDocporTmgr.mimerTranslations;

			ArrayList printFilenameList = new ArrayList(addressList.Count);
			ArrayList headingList = new ArrayList(addressList.Count);

			// Get the printable sections and save them to the list
			for (int i = 0; i < addressList.Count; i++)
			{
				PRXReader.Address address = (PRXReader.Address)addressList[i];
				// The heading is mAddress1, a hyphen, mAddress2, a space and the description, so
				// 21, 03 and Pump give "21-03 Pump".
				string heading = address.mAddress1 + "-" + address.mAddress2 +
					" " + address.mDescription;

				// A whole-section address expands to every element file of that section, each
				// under the same heading.
				if(address.mIsMimerAll)
				{
					// The result of GetSection for mAddress3 is handed to GetElementList, whose
					// sorted entries are then visited in key order.
					string xmlPath = dDocporTmgr.GetSection( address.mAddress3);
					SortedList elementList = tDocHtml.GetElementList(xmlPath);
					IEnumerator elementEnum = elementList.GetEnumerator();
					while(elementEnum.MoveNext())
					{
						DictionaryEntry element = (DictionaryEntry) elementEnum.Current;
						string filename = (string)element.Value;
						printFilenameList.Add(filename.ToString());
						headingList.Add(heading);
					}
				}
				else
				{
					// A single-element address prints only mAddress4 with ".xml" appended.
					string filename = address.mAddress4 + ".xml";
					printFilenameList.Add(filename);
					headingList.Add(heading);
				}
			}


			// Get the whold print html-file containing all sections 
			string printHtmlFile = tDocHtml.GetHtmlPrintFile(printFilenameList, headingList);

			// Replace the translation codes for all literature texts with the texts
			string result = dDocporTmgr.ReplaceLabelTexts(printHtmlFile);

			// Return the html-file with the as html code
			return result;
		}

		#endregion

		#endregion

		#region Help functions

		/// <summary>
		/// Gets maingroup texts
		/// </summary>
		/// <returns></returns>
		private string GetMaingroups()
		{
			// Service component creation
			DService service = new DService(this);
			// Each helper call builds a new DService without a source name.
			DMainGroups dMainGroups = new DMainGroups(service);

			// Returns all main group texts as XML.
			return dMainGroups.GetMainGroups();
		}

		/// <summary>
		/// Gets subgroup texts
		/// </summary>
		/// <returns></returns>
		private string GetSubgroups(int mainGroup)
		{
			// Service component creation
			DService service = new DService(this);
			DMainGroups dMainGroups = new DMainGroups(service);
			// The number is written as plain decimal text, so 21 becomes "21".
			string mainGroupStr = string.Format("{0}", mainGroup);

			return dMainGroups.GetSubGroups(mainGroupStr);
		}

		/// <summary>
		/// Gets the fontname for the specific language
		/// </summary>
		/// <returns></returns>
		private string GetFont(string langCode)
		{
			// Set up the font for printouts specific for each language

			// Get fonts from the database
			ASession theSession = ASession.instance();
			// When the session has no font table yet, GetLanguages is called; the lookup below
			// reads theSession.fontTable right afterwards, so it relies on that table being set by
			// then.
			if (theSession.fontTable == null)
			{
				DService service = new DService(this);
				DMainGroups dMainGroups = new DMainGroups(service);
				dMainGroups.GetLanguages();
			}

			// Keys are compared in upper case, so "sv" and "SV" find the same font.
			if (theSession.fontTable.ContainsKey(langCode.ToUpper()))
			{
				// The enumeration returns the value stored under the same key that ContainsKey
				// found.
				IDictionaryEnumerator enumerat = theSession.fontTable.GetEnumerator();
				while (enumerat.MoveNext())
				{
					if (enumerat.Key.ToString() == langCode.ToUpper())
					{
						return enumerat.Value.ToString();
					}
				}
			}
			// An empty font name is returned when the language has no entry.
			return "";
		}

        /// <summary>
        /// Translates standard times, mechanical parts and menu pricings
        /// </summary>
        /// <param name="order"></param>
        /// <param name="language"></param>
        private void TranslateOrder(ORAOrder order, string language)
        {
            // Standard times
            int noOfTimes = order.GetNoOfTimes();
            // For standard times, the order's identities are collected into three parallel arrays
            // of size noOfTimes, fetched in the target language and applied back to the order.
            if (noOfTimes > 0)
            {
                string[] maingroups = new string[noOfTimes];
                string[] subgroups = new string[noOfTimes];
                string[] ids = new string[noOfTimes];

                order.GetAllStandardTimeIdentities(maingroups, subgroups, ids);

                DService service = new DService(this, DAccessor.PartSectionName());
                STDStandardTimes dStandardTimes = new STDStandardTimes(service);
                // The service language is switched to the target language for this fetch and
                // restored right after it.
                string defaultLanguage = dStandardTimes.service.language;
                dStandardTimes.service.language = language;
                bool isFilterActive = service.filterActive;
                string standardTimesXml = dStandardTimes.GetStandardTimes(maingroups, subgroups, ids, false);
                dStandardTimes.service.language = defaultLanguage;

                STXReader sReader = new STXReader();
                sReader.xml = standardTimesXml;
                sReader.Read();

                // TranslateTimes receives the parsed sections and updates the order's standard
                // times.
                order.TranslateTimes(sReader.sectionList);
            }

            // Mechanical texts/parts
            noOfTimes = order.GetNoOfParts();
            // noOfTimes is reused here to hold the part count.
            if (noOfTimes > 0)
            {
                ArrayList partNos = new ArrayList();

                order.GetAllPartNos(partNos);

                string partNoStr = "";
                IEnumerator enumerator = partNos.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    string partNo = (string)enumerator.Current;
                    // A separator goes only between numbers, so ["A1","B2","C3"] gives "A1@B2@C3";
                    // both checks test for the same empty string.
                    if ((partNoStr != string.Empty) && (partNoStr != ""))
                    {
                        partNoStr += "@";
                    }
                    partNoStr += partNo;
                }

                DService service = new DService(this, DAccessor.PartSectionName());
                PCDPartSection dPartSection = new PCDPartSection(service);
                string defaultLanguage = dPartSection.service.language;
                dPartSection.service.language = language;
                // One request returns descriptions for all joined part numbers; an empty reply
                // leaves the parts untranslated.
                string partsXml = dPartSection.GetPartDescriptions(partNoStr);
                if (partsXml != "")
                {
                    // With a non-empty reply, the language is restored and the descriptions are
                    // parsed and applied to the order.
                    dPartSection.service.language = defaultLanguage;
                    PCXReader pcXReader = new PCXReader();
                    pcXReader.xml = partsXml;
                    pcXReader.ReadParts();
                    order.TranslateParts(pcXReader.partDescList);
                }
            }

            // Menu pricings
            noOfTimes = order.GetNoOfMenuPricing();
            // Menu pricings follow the same pattern as the standard times, using MPDMenuPricing
            // and MPXReader.
            if (noOfTimes > 0)
            {
                string[] maingroups = new string[noOfTimes];
                string[] subgroups = new string[noOfTimes];
                string[] ids = new string[noOfTimes];

                order.GetAllMenuPricingIdentities(maingroups, subgroups, ids);

                DService service = new DService(this, DAccessor.PartSectionName());
                MPDMenuPricing dMenuPricing = new MPDMenuPricing(service);
                string defaultLanguage = dMenuPricing.service.language;
                dMenuPricing.service.language = language;
                string menuPricingXml = dMenuPricing.GetMenuPricings(maingroups, subgroups, ids);
                dMenuPricing.service.language = defaultLanguage;

                MPXReader sReader = new MPXReader();
                sReader.xml = menuPricingXml;
                sReader.Read();

                order.TranslateMenuPricings(sReader.sectionList);
            }
        }

        #endregion
        
        #region Print Help Functions


        /// <summary>
        /// Creates a temp filename and sets the path for that file
        /// </summary>
        /// <returns></returns>
        private string GetTempFileName(string subSystem)
        {
            // This method returns a unique filename for each print
            // the oldest File in the Queue is deleted

            // Create unique filename
            DateTime d = System.DateTime.Now;
            // The long time string depends on the server culture; with a 24-hour format 14:05:09
            // becomes 14-05-09, and the seven-digit fraction of a second is appended, giving
            // 14-05-09-1234567.
            string time = d.ToLongTimeString();
            time = time.Replace(":", "-") + "-" + d.ToString("fffffff");

            // With prefix PC this yields PC_PRINT_14-05-09-1234567.pdf; the name carries only the
            // time of day, not the date.
            string uniqueFileName = subSystem + "_PRINT_" + time + ".pdf";

            // get current Session
            ASession theSession = ASession.instance();

            // Files to delete are looked up under ReportLocalPath combined with the queued name.
            string savePath = AServerConfig.instance().ReportLocalPath;

            int currCount = theSession.printoutQ.Count;

            // The queue is capped at printoutMax: once it is full, the oldest name is removed and
            // its file deleted before the new name is added, so with a maximum of 5 the sixth
            // printout deletes the first.
            if (currCount == theSession.printoutMax)
            {
                string fileToDelete = (string)theSession.printoutQ.Dequeue();
                string tempSaveFileToDelete = Path.Combine(savePath, fileToDelete);
                System.IO.FileInfo CurrentlyUsed = new System.IO.FileInfo(tempSaveFileToDelete);

                // FileInfo.Delete does nothing when the file no longer exists.
                CurrentlyUsed.Delete();
            }

            // The name is queued before any PDF is written, so a printout that later fails still
            // takes up a slot.
            theSession.printoutQ.Enqueue(uniqueFileName);

            return uniqueFileName;
        }
        #endregion
    }
}
