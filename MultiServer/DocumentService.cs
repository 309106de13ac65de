/*
 * Exposes the service handbook as web methods that return XML or HTML strings: navigation,
 * sections, element HTML, images, info types and text searches. Every method first calls
 * AUtility.checkSession outside its try block. It then builds a fresh DService on the handbook
 * name and a DODDocSection over it, sets the data and illustration paths where the call needs
 * them, and returns that component's result. Navigation and text search also query a second
 * DService named "WSM" through PSDDocument, using the session's product class and development
 * stage. Both results are joined inside one wrapping element. Failures other than the pass-through
 * exception types are wrapped in a new exception with code 500.
 */
using System;
using System.IO;
using System.Collections;
using System.Text;
using Microsoft.Win32;
using MultiBase;
using MultiBase.Configuration;


using System.Web.Services;

namespace MultiServer
{
	/// <summary>
	/// Implements methods for accessing service handbook
	/// </summary>
	public class DocumentService
	{
        /// <summary>
        /// Constructor
        /// </summary>

        public DocumentService()
        {
            // Runs on every construction, so each DocumentService instance initialises Global
            // before any of its web methods executes.
            Global.instance.init();
        }

        /// <summary>
		/// Asks service for navigation and returns it in XML-format.
		/// </summary>
		/// <returns></returns>
		[WebMethod]
		public string GetDocumentNav(string sessionId, string maingroupNo)
		{

            // Called before the try block, so whatever this check throws reaches the caller as it
            // is, without being wrapped into the code 500 exception below.
            AUtility.checkSession(this, sessionId);

            try
            {
                string installPath = AServerConfig.instance().ServiceInfoLocalSourcePath;

                ASession theSession = ASession.instance();
                string userLang = theSession.userLang;

				// Service component creation
                DService service = new DService(this, DAccessor.ServiceHandbookName());
                DODDocSection dDocporTmgr = new DODDocSection(service);

                // Handbook navigation for the requested main group; it forms the first part of the
                // combined reply.
                string xmlData = dDocporTmgr.GetMaingroupNav(maingroupNo);

                DService wsmService = new DService(this, "WSM");
                PSDDocument dWsm = new PSDDocument(wsmService);
                // Get WSM_Navigator_WINGS
                string prodClass = theSession.mMultiSession.useProdClass;
                string devStage = theSession.mMultiSession.useDevStage;

                // Navigator from the WSM source, filtered by the same main group and by the
                // session's product class and development stage.
                string wsmNav = dWsm.Get_WSM_Navigator_WINGS(maingroupNo, prodClass, devStage);

                // The initial capacity covers both payloads; the builder grows as needed for the
                // wrapping tags.
                StringBuilder wsmDocBAR = new StringBuilder(xmlData.Length + wsmNav.Length);
                // The reply is one element holding the handbook navigation followed by the WSM
                // navigation, in the form <WSM>[handbook nav][wsm nav]</WSM>.
                wsmDocBAR.Append("<WSM>")
                    .Append(xmlData)
                    .Append(wsmNav)
                    .Append("</WSM>");

				return wsmDocBAR.ToString();
            }
            catch (ACdException)
            {
                // An ACdException raised inside the try keeps its own code and message instead of
                // being rewrapped as a 500.
                throw;
            }
			catch(Exception e)
			{
				// Any other failure becomes an ACdException with code 500 that carries the
				// original exception.
				throw new ACdException(this, 500, "Unhandled Exception", e);
			}
		}

        /// <summary>
        /// Returns the nodes of the sectionId section as text (xml)
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="docId"></param>
        /// <returns></returns>
        [WebMethod]
        public string GetSection(string sessionId, string docId)
        {
            AUtility.checkSession(this, sessionId);
            
            try
            {
                
                // Service component creation
                DService service = new DService(this, DAccessor.ServiceHandbookName());
                DODDocSection dDocporTmgr = new DODDocSection(service);
                // Both the local and the main data path point at the local source folder for this
                // call.
                dDocporTmgr.localDataPath = AServerConfig.instance().ServiceInfoLocalSourcePath;
                dDocporTmgr.dataPath = AServerConfig.instance().ServiceInfoLocalSourcePath;
                // Path.Combine joins the three parts and a separator is appended so the value
                // works as a folder prefix; a local path of C:\Data gives C:\Data\Doc\PICTURES\.
                dDocporTmgr.illustrationPath = Path.Combine(dDocporTmgr.dataPath, "Doc", "PICTURES") + Path.DirectorySeparatorChar;
                            
				string xmlData = dDocporTmgr.GetSection(docId);
				return xmlData;

            }
            catch (ASoapException)
            {
                // ASoapException passes through unchanged; every other exception, including an
                // ACdException, is wrapped below as a new ACdException with code 500.
                throw;
            }
            catch (Exception e)
            {
                throw new ACdException(this, 500, "Unhandled Exception", e);
            }
        }

        /// <summary>
        /// Returns available info types for a language from index file
        /// </summary>
        /// <returns></returns>
        [WebMethod]
        public string GetWingsInfoTypes(string sessionId)
        {
            AUtility.checkSession(this, sessionId);

            try
            {
                DService service = new DService(this, DAccessor.ServiceHandbookName());
                DODDocSection dDocporTmgr = new DODDocSection(service);
                // No path properties are set before this call, and with no pass-through catch
                // every failure, ACdException included, leaves as a new code 500 ACdException.
                return dDocporTmgr.GetWingsInfoTypes();
            }
            catch (Exception e)
            {
                throw new ACdException(this, 500, "Unhandled Exception", e);
            }
        }



		/// <summary>
		/// Gets html code for a specffic document element e.g Mimerdoc increment or table.
		/// </summary>
		/// <param name="sessionId"></param>
		/// <param name="filename"></param>
		/// <param name="forPrint"></param>
		/// <param name="titleStr"></param>
		/// <returns></returns>
		[WebMethod]
		public string GetDocElementHtml(string sessionId, string filename, string forPrint, string titleStr)
		{
			AUtility.checkSession(this, sessionId);

			try
			{
                // Case is ignored, so "true", "True" and "TRUE" all select print mode and any
                // other text selects screen mode; a null forPrint throws inside the try and ends
                // as a code 500 ASoapException.
                string prnStr = forPrint.ToUpper();
                bool infoForPrint = (prnStr.CompareTo("TRUE") == 0);

				// Continue with servicecomponent creation
                DService service = new DService(this, DAccessor.ServiceHandbookName());

                DODDocSection dDocporTmgr = new DODDocSection(service);

                // Unlike GetSection, the main data path here is ServiceInfoSourcePath, while the
                // local path and the illustrations still use the local source folder.
                dDocporTmgr.dataPath = AServerConfig.instance().ServiceInfoSourcePath;
                dDocporTmgr.localDataPath = AServerConfig.instance().ServiceInfoLocalSourcePath;
                dDocporTmgr.illustrationPath = Path.Combine(AServerConfig.instance().ServiceInfoLocalSourcePath, "Doc", "PICTURES") + Path.DirectorySeparatorChar;

                string htmlBlurb  = dDocporTmgr.GetHtmlBlurb(filename, infoForPrint, titleStr);
				return htmlBlurb;
			}
			catch (ASoapException)
			{
				// An ASoapException raised below keeps its code; this method reports failures as
				// ASoapException rather than ACdException.
				throw;
			}
			catch (System.IO.FileNotFoundException fnfe)
			{
				// A missing element file is reported with code 1002 and the file system's message,
				// so callers can tell it apart from the generic 500.
				throw new ASoapException(this, 1002, fnfe.Message);
			}
			catch (Exception e)
			{
				throw new ASoapException(this, 500, "Unhandled Exception", e);
			}

		}

		/// <summary>
		/// Gets html code for a specffic document element e.g IFEMSTables
		/// </summary>
		/// <param name="sessionId"></param>
		/// <param name="filenameArray"></param>
		/// <param name="forPrint"></param>
		/// <param name="titleStr"></param>
		/// <returns></returns>
		[WebMethod]
		public string GetDocElementListHtml(string sessionId, string filenameArray, string forPrint, string titleStr)
		{
			AUtility.checkSession(this, sessionId);

			try
			{

				string prnStr = forPrint.ToUpper();
				bool infoForPrint = (prnStr.CompareTo("TRUE") == 0);


				// Continue with servicecomponent creation
				DService service = new DService(this, DAccessor.ServiceHandbookName());

				DODDocSection dDocporTmgr = new DODDocSection(service);

                dDocporTmgr.dataPath = AServerConfig.instance().ServiceInfoSourcePath;
                dDocporTmgr.localDataPath = AServerConfig.instance().ServiceInfoLocalSourcePath;
                dDocporTmgr.illustrationPath = Path.Combine(AServerConfig.instance().ServiceInfoLocalSourcePath, "Doc", "PICTURES") + Path.DirectorySeparatorChar;


                // The capacity is only an estimate of one entry per 20 characters of input, so a
                // 200-character string starts with room for 10; ParseValidSections fills the list
                // through the ref parameter and the list grows as needed.
                ArrayList validFilenameList = new ArrayList(filenameArray.Length / 20);
				AUtility.ParseValidSections(filenameArray, ref validFilenameList);

				// This overload of GetHtmlBlurb receives the whole parsed list, so all listed
				// elements are rendered into one HTML string with the same print flag and title.
				string htmlBlurb  = dDocporTmgr.GetHtmlBlurb(validFilenameList, infoForPrint, titleStr);
				return htmlBlurb;
			}
			catch (ASoapException)
			{
				throw;
			}
			catch (System.IO.FileNotFoundException fnfe)
			{
				// The mapping matches GetDocElementHtml: a missing file gives code 1002 instead of
				// 500.
				throw new ASoapException(this, 1002, fnfe.Message);
			}
			catch (Exception e)
			{
				throw new ASoapException(this, 500, "Unhandled Exception", e);
			}
		}

		/// <summary>
		/// Get the image list in XML as a string.
		/// </summary>
		/// <param name="sessionId"></param>
		/// <param name="filename"></param>
		/// <returns></returns>
		[WebMethod]
		public string GetDocElementImages(string sessionId, string filename)
		{
			AUtility.checkSession(this, sessionId);

			try
			{
				// Continue with servicecomponent creation
				DService service = new DService(this, DAccessor.ServiceHandbookName());

				DODDocSection dDocporTmgr = new DODDocSection(service);
				
				// The paths are set exactly as in GetSection, so the image lookup uses the local
				// Doc\PICTURES folder.
				dDocporTmgr.localDataPath = AServerConfig.instance().ServiceInfoLocalSourcePath;
				dDocporTmgr.dataPath = AServerConfig.instance().ServiceInfoLocalSourcePath;
				dDocporTmgr.illustrationPath = Path.Combine(dDocporTmgr.dataPath, "Doc", "PICTURES") + Path.DirectorySeparatorChar;

				// Returns the image list for a single element file as an XML string.
				return dDocporTmgr.GetImages(filename);
			}
			catch (Exception e)
			{
				throw new ACdException(this, 500, "Unhandled Exception", e);
			}
		}

		/// <summary>
		/// Get the images needed in for the filenames in the directory given in the DODDocSection.illustrationPath property.
		/// The result is formated in xml and put in a string.
		/// </summary>
		/// <param name="sessionId"></param>
		/// <param name="filenameArray"></param>
		/// <returns></returns>
		[WebMethod]
		public string GetDocElementListImages(string sessionId, string filenameArray)
		{
			AUtility.checkSession(this, sessionId);

			try
			{
				// Continue with servicecomponent creation
				DService service = new DService(this, DAccessor.ServiceHandbookName());

				DODDocSection dDocporTmgr = new DODDocSection(service);

				dDocporTmgr.localDataPath = AServerConfig.instance().ServiceInfoLocalSourcePath;
				dDocporTmgr.dataPath = AServerConfig.instance().ServiceInfoLocalSourcePath;
                dDocporTmgr.illustrationPath = Path.Combine(dDocporTmgr.dataPath, "Doc", "PICTURES") + Path.DirectorySeparatorChar;

                // A SortedList is used here, so the ParseValidSections overload that takes a
                // SortedList is chosen and the parsed entries are held in key order rather than
                // input order.
                SortedList validFilenameList = new SortedList(filenameArray.Length / 20);
				AUtility.ParseValidSections(filenameArray, ref validFilenameList);

                // Returns one XML string that lists the images for all parsed entries.
                return dDocporTmgr.GetImages(validFilenameList);
			}
			catch (Exception e)
			{
				throw new ACdException(this, 500, "Unhandled Exception", e);
			}
		}

        /// <summary>   
        /// Search Service Info by search string
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="searchStr"></param>
        /// <param name="mainGroups"></param>
        /// <param name="descTypes"> </param>
        /// <param name="searchLiteral"></param>
        /// <returns></returns>
        [WebMethod]
        public string SearchMimerText(string sessionId, string searchStr, string mainGroups, string descTypes, string searchLiteral)
        {
            AUtility.checkSession(this, sessionId);

            try
            {
                RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"Software\Ixrano\MultiCdView", false);
                string installPath = (rk != null) ? (string)rk.GetValue("InstallPath") : null;
                if (rk != null)
                    rk.Close();

                // Service component creation
                DService service = new DService(this, DAccessor.ServiceHandbookName());

                DODDocSection dDocSection = new DODDocSection(service);

                // The search mode is set on the component before the search call so that
                // SearchMimerText runs with it.
                dDocSection.searchType = DODDocSection.SearchType.SSSLeuthSearch;

                // Only the exact, case-sensitive text "false" turns literal matching off; "False",
                // an empty string or any other value leaves it on, and a null value throws inside
                // the try.
                bool literalSearch = (searchLiteral.CompareTo("false") == 0) ? false : true;

                // Handbook hits for the text, restricted to the given main groups and description
                // types.
                string searchRes = dDocSection.SearchMimerText(searchStr, mainGroups, descTypes, literalSearch);


                DService wsmService = new DService(this, "WSM");
                PSDDocument dWsm = new PSDDocument(wsmService);
                ASession theSession = ASession.instance();

                string prodClass = theSession.mMultiSession.useProdClass;
                string devStage = theSession.mMultiSession.useDevStage;

                // The WSM search takes the same text and main groups plus the session's product
                // class and development stage, but not the description types.
                string wsmSearch = dWsm.Search_WSM_Text(searchStr, mainGroups, prodClass, devStage, literalSearch);

                // Both hit lists are concatenated inside one <SEARCHRESULT> element, with the
                // handbook hits first.
                return "<SEARCHRESULT>" + searchRes + wsmSearch + "</SEARCHRESULT>";
            }
            catch (Exception e)
            {
                throw new ACdException(this, 500, "Unhandled Exception", e);
            }
        }

        /// <summary>   
        /// Search Service Info by search string on component level
        /// USED ON MFD
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="searchStr"></param>
        /// <param name="mainGroups"></param>
        /// <returns></returns>






        [WebMethod]
        public string SearchComponent(string sessionId, string searchStr, string mainGroups)
        {
            AUtility.checkSession(this, sessionId);
            
            try
            {
                DService service = new DService(this, DAccessor.ServiceHandbookName());

                DODDocSection dDocSection = new DODDocSection(service);

                // Unlike SearchMimerText, only the handbook is searched here, and its result is
                // returned without any wrapping element.
                string searchRes = dDocSection.SearchComponent(searchStr, mainGroups);

                return searchRes;
            }
            catch (Exception e)
            {
                // Every failure, including an ACdException from the component, is rewrapped with
                // code 500.
                throw new ACdException(this, 500, "Unhandled Exception", e);
            }
        }

	}
}
