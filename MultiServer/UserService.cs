/*
 * Exposes web methods that a client calls to log on, check database versions and fetch its
 * settings as XML strings built by concatenation, plus a mail sender and a web-link lookup. Login
 * reads the multiVersion application setting to pick a permission set and user role, and stores
 * language, market and role in the shared ASession instance. ServerProperties later reads that
 * session's language and product parameters. Every public web method first checks either
 * Global.instance.initException or AUtility.checkSession before doing its work, and failures are
 * rethrown as ACdException with a numeric code.
 */
namespace MultiServer
{
    using System;
    using System.Data;
    using System.Web;
    using System.Web.Services;
    using System.Net;
    using System.Net.Mail;
    using MultiBase.Configuration;
    using MultiBase.Resources;

    /// <summary>
    /// Summary description for UserService.
    /// 
    /// A user should normally logon in order to gain permission to the rest of the functionality,
    /// but the functions can also be called directly. Therefore most functions in this file will start
    /// with Global.instance.validateSession(sessionId) before the functionality starts
    /// </summary>
    /// 
    public class UserService
    {

        //enum used to make it easier to create translate the cfg user right into a string in the XML(alternative to using a ALista)
        private enum UserRigths { Product, PartsCatalogue, StandardTime, MenuPricing, WorkDescription, TechInfo, Editor, UserRightCount };
        /// <summary>
        /// The ordinal of a member is what Login stores in ASession.userRole; UserRoleCount sits
        /// last, so its value (5) equals the number of real roles.
        /// </summary>
        private enum UserRoles { MultiManager, MultiStandard, MultiService, MultiParts, MultiService_x_TI, UserRoleCount };

        /// <summary>
        /// Kept in the same order as UserRoles, so a role ordinal can be used as an index here,
        /// e.g. MultiParts (3) gives "MultiParts".
        /// </summary>
        private string[] UserRoleName = new string[] { "MultiManager", "MultiStandard", "MultiService", "MultiParts", "MultiService_x_TI" };

        /// <summary>
        /// Login returns this fixed value in its SessionID element; the web methods that take a
        /// sessionId parameter hide this field with their own argument.
        /// </summary>
        private static string sessionId = "CdSessionId";

        /// <summary>
        /// UserService.cs
        /// </summary>
        ///
        public UserService()
        {
            // Runs for every new service instance, so the initException checked by the web methods
            // below reflects the state Global is in after this call.
            Global.instance.init();
        }


        /// <summary>
        /// Checks the Catalog database first and the Chassi database second against the
        /// AcceptableDbVersion value from the sql configuration; a failure in Catalog stops before
        /// Chassi is checked.
        /// </summary>
        [WebMethod]
        public void VerifyDbVersion()
        {
            Global theGlobal = Global.instance;
            // A startup failure is reported as code 500 with the original exception attached,
            // before any configuration or database is touched.
            if (theGlobal.initException != null)
            {
                throw new ACdException(this, 500, "Fatal server startup", theGlobal.initException);
            }

            // Set just before each database is checked, so the catch block can name it; a failure
            // while reading the configuration leaves it empty, giving the message "Not acceptable
            // db version in: ".
            String lDatabaseName = "";
            try
            {
                string lAcceptableDbVersion = ASqlConfig.GetValue("AcceptableDbVersion");
                if (lAcceptableDbVersion == null)
                {
                    // Thrown inside the try, so a missing configuration value is also reported as
                    // code 1003.
                    throw new Exception("No acceptableVersion read from sql.config file");
                }
                DConnectionMgr lConnectionMgr = DConnectionMgr.instance();

                // Check Version of database
                lDatabaseName = "Catalog";
                // Only the first connection returned for the logical database is used for the
                // version check.
                DDbVersion lDbVersion = new DDbVersion(lConnectionMgr.GetConnection(DConnectionMgr.LogicalDatabase.Catalog)[0]);
                lDbVersion.VerifyDbVersion(lAcceptableDbVersion);

                // Reached only when the Catalog check did not throw; if Chassi then fails, the
                // message ends in "Chassi".
                lDatabaseName = "Chassi";
                lDbVersion = new DDbVersion(lConnectionMgr.GetConnection(DConnectionMgr.LogicalDatabase.Chassi)[0]);
                lDbVersion.VerifyDbVersion(lAcceptableDbVersion);
            }
            catch (Exception exp)
            {
                // Any failure in the block, whether configuration, connection or version mismatch,
                // becomes code 1003 with the inner exception kept.
                throw new ACdException(this, 1003, "Not acceptable db version in: " + lDatabaseName, exp);
            }
        }

        /// <summary>
        /// get validinformationtypesinfo and uservalidinfotypesinfo
        /// </summary>
        /// <param name="sessionId"></param>
        /// <returns></returns>
        [WebMethod]
        public string GetValidInformationTypesInfo(string sessionId)
        {
            // Only the startup state is checked here; the sessionId argument is not passed on, and
            // the result is the string DMainGroups builds.
            Global theGlobal = Global.instance;
            if (theGlobal.initException != null)
            {
                throw new ACdException(this, 500, "Fatal server startup", theGlobal.initException);
            }

            try
            {
                // The DService is built for the current product name and handed to DMainGroups,
                // which does the actual lookup.
                DService lServices = new DService(this, DAccessor.ProductName());
                DMainGroups lMainGroupService = new DMainGroups(lServices);
                return lMainGroupService.GetValidInformationTypesInfo();
            }
            catch (Exception exception)
            {
                throw new ACdException(this, 500, "Unhandled Exception", exception);
            }
        }




        /// <summary>
        /// logon to the server that sets the apropriate session with userName and language
        /// from logon info
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="passWord"></param>
        /// <param name="language"></param>
        /// <returns>xml-string with userId</returns>
        ///
        [WebMethod]
        public string Login(string userId, string passWord, string language)
        {
            // Language, market and role are written into ASession here, and later calls such as
            // ServerProperties read them back, so this must run before those calls.
            Global theGlobal = Global.instance;
            if (theGlobal.initException != null)
            {
                throw new ACdException(this, 500, "Fatal server startup", theGlobal.initException);
            }

            // The language may carry a market after an at sign, e.g. "en@ABC" gives lang "en" and
            // market "ABC"; without one the market stays "SEU".
            string lang = language;
            string market = "SEU";
            // IndexOf must be greater than zero, so a string starting with "@" is taken whole as
            // the language; with more than one at sign only the first two parts are used. A null
            // language throws here.
            if (language.IndexOf("@") > 0)
            {
                string[] langs = language.Split(new char[] { '@' });
                lang = langs[0];
                market = langs[1];
            }

            //Get the session
            ASession theSession = ASession.instance();
            theSession.userLang = lang;
            theSession.userMarket = market;

            // Selects the resource language from the language part only, never from the market.
            AResources.selectLanguage(lang);

            // The executing assembly's version is reported as SERVERVERSION, next to the
            // configured client version, so the client can compare the two.
            string versionElement = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

            // The NAME element is always empty; the rest of the user element carries the versions
            // and the fixed session id.
            string userNameElement = "<NAME></NAME><SERVERVERSION>" + versionElement + "</SERVERVERSION>" +
                                    "<CLIENTVERSION>" + AServerConfig.instance().ClientVersion + "</CLIENTVERSION>" +
                                    "<SessionID>" + sessionId + "</SessionID>";

            // The smallest permission set, PD and PC, which every role below includes.
            string permissionBase = "<PD>true</PD>" + "<PC>true</PC>";

            // Adds WD, TI and MA to the base set.
            string permission = permissionBase + "<WD>true</WD>" + "<TI>true</TI>" + "<MA>true</MA>";

            // Holds PD, PC, WD and MA, i.e. the base set plus WD and MA but without TI.
            string permission_WD_TI_MA = permissionBase +
                                         "<WD>true</WD>" + "<MA>true</MA>";

            // Adds ST and MP on top of the full permission set.
            string permission_2 = permission +
                                  "<ST>true</ST>" + "<MP>true</MP>";

            // Puts MGR in front, giving the largest set: MGR, PD, PC, WD, TI, MA, ST, MP.
            string permission_3 = "<MGR>true</MGR>" + permission_2;

            // Default for a multiVersion value outside 0 to 4: such a value gets only the base
            // permissions and leaves userRole as it was in the session.
            string permissionString = permissionBase;

            // A missing or non-numeric multiVersion setting throws here, before the try-less
            // switch, so the caller gets the raw parse exception rather than an ACdException.
            int userVersion = int.Parse((string)Global.appSettings["multiVersion"]);
            // Maps the installation's version number to a permission set and role: 0 manager, 1
            // standard, 2 service, 3 parts, 4 service without TI.
            switch (userVersion)
            {
                case 0:
                    permissionString = permission_3;
                    theSession.userRole = (int)UserRoles.MultiManager;
                    break;
                case 1:
                    permissionString = permission_2;
                    theSession.userRole = (int)UserRoles.MultiStandard;
                    break;
                case 2:
                    permissionString = permission;
                    theSession.userRole = (int)UserRoles.MultiService;
                    break;
                case 3:
                    permissionString = permissionBase;
                    theSession.userRole = (int)UserRoles.MultiParts;
                    break;
                case 4:
                    permissionString = permission_WD_TI_MA;
                    theSession.userRole = (int)UserRoles.MultiService_x_TI;
                    break;
            }

            // create the return string
            string returnString = "<USER>" + userNameElement +"<PERMISSION>"+ permissionString + "</PERMISSION></USER>";

            // The result has the form USER containing NAME, SERVERVERSION, CLIENTVERSION,
            // SessionID and then PERMISSION with the chosen flags.
            return returnString;
        }// Login

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sessionId"></param>
        /// <returns></returns>
        [WebMethod]
        public string ServerProperties(string sessionId)
        {
            // Validates the caller's session before reading any configuration or session data.
            AUtility.checkSession(this, sessionId);

            ASession theSession = ASession.instance();

            // Jet is assumed unless the configuration selects SQL Server; the chosen name also
            // picks which XML layout is returned below.
            string connectsTo = "JetEngine";

            if (AServerConfig.instance().ConnectTo_SqlServer)
            {
                connectsTo = "SqlServer";
            }
            string connectTo = "<CONNECT_TO>" + connectsTo + "</CONNECT_TO>";

            try
            {
                // The return value of GetMultiProParams is not used; the loop below reads
                // theSession.proParamsTable, and any exception here is reported as code 500.
                DService lServices = new DService(this, DAccessor.ProductName());
                DMainGroups lMainGroupService = new DMainGroups(lServices);
                lMainGroupService.GetMultiProParams();
                           
            }
            catch (Exception exp)
            {
                throw new ACdException(this, 500, "Unhandled Exception", exp);
            }
            string proparamList = "<ProParamList>";
            // Each parameter name becomes its own element name, so a key containing characters not
            // allowed in XML names gives malformed output.
            foreach (string s in theSession.proParamsTable.Keys)
            {
                // Only PROD_STAMP is wrapped in CDATA, so its value may contain markup characters;
                // every other value is inserted as it is.
                if (s == "PROD_STAMP")
                {
                    proparamList = proparamList + "<" + s + "><![CDATA[" + theSession.proParamsTable[s] + "]]></" + s + ">";
                }
                else
                {
                    proparamList = proparamList + "<" + s + ">" + theSession.proParamsTable[s] + "</" + s + ">";
                }
            }

            proparamList = proparamList + "</ProParamList>";

            //Keep this for older clients
            string localPath = AServerConfig.instance().ReportLocalPath;
            string reportlocalPath = "<REPORTLOCALPATH>" + localPath + "</REPORTLOCALPATH>";
            //return mapi usage
            string isMapiEnabled = "true";
            if (!AServerConfig.instance().MAPIEnabled)
                isMapiEnabled = "false";

            string mapiOn = "<MAPI>" + isMapiEnabled + "</MAPI>";

            string LocalDBDisabled = "";
            // The LOCALDB_DISABLED element is only emitted when the flag is set, and then always
            // holds "true"; clients must treat its absence as not disabled.
            if (AServerConfig.instance().LocalDB_Disabled)
            {
                string LocalDBDisabled_Val = "false";
                LocalDBDisabled_Val = "true";
                LocalDBDisabled = "<LOCALDB_DISABLED>" + LocalDBDisabled_Val + "</LOCALDB_DISABLED>";
            }

            // The date shown for Chassi, Catalog and service info is PROD_DATE unless
            // MPRO_UPDATE_DATE exists and is non-empty, e.g. PROD_DATE "A" with MPRO_UPDATE_DATE
            // "" stays "A", but with MPRO_UPDATE_DATE "B" becomes "B".
            string chassiDate = "";
            if (theSession.proParamsTable.ContainsKey("PROD_DATE"))
            {
                chassiDate = theSession.proParamsTable["PROD_DATE"].ToString();
            }

            if (theSession.proParamsTable.ContainsKey("MPRO_UPDATE_DATE"))
            {
                if (theSession.proParamsTable["MPRO_UPDATE_DATE"].ToString() != "")
                    chassiDate = theSession.proParamsTable["MPRO_UPDATE_DATE"].ToString();
            }

            // UPDATE_DATE is reported separately and only in the CHASSIUPDATEDATE element.
            string chassiUpdateDate = "";
            if (theSession.proParamsTable.ContainsKey("UPDATE_DATE"))
            {
                chassiUpdateDate = theSession.proParamsTable["UPDATE_DATE"].ToString();
            }


            string TIL_Root = "";

            // The WTS environment block appears only when TIL is enabled and a non-empty root is
            // configured; otherwise the element is absent.
            if (AServerConfig.instance().ServiceInfo_TIL)
            {
                string tempRoot = AServerConfig.instance().TIL_Root;
                if (tempRoot != "")
                    TIL_Root = "<WTS_ENVIRONMENT><TIL4>true</TIL4><TILRoot>" + tempRoot + "</TILRoot></WTS_ENVIRONMENT>";
            }

            string strSMTP = "";
            // Unlike TotalServerProperties, this method always reports SMTP_Active, writing false
            // when mail is off; the addresses are only sent when it is on.
            if (AServerConfig.instance().SMTP_Active)
            {
                strSMTP = "<SMTP_Active>true</SMTP_Active>";
                strSMTP += "<SMTP_FromMail>" + AServerConfig.instance().SMTP_FromMail + "</SMTP_FromMail>";
                strSMTP += "<SMTP_ToMail>" + AServerConfig.instance().SMTP_ToMail + "</SMTP_ToMail>";
            }
            else
            {
                strSMTP = "<SMTP_Active>false</SMTP_Active>";
            }


            // The Jet layout sends local file paths for each data source, built with the platform
            // separator.
            if (connectsTo == "JetEngine")
            {
                string chassiDataPath = AServerConfig.instance().ChassiDataSourcePath;

                string chassiDB = "<CHASSI>";
                chassiDB = chassiDB + "<CHASSIDATE>" + chassiDate + "</CHASSIDATE>";
                chassiDB = chassiDB + "<CHASSIUPDATEDATE>" + chassiUpdateDate + "</CHASSIUPDATEDATE>";
                chassiDB = chassiDB + "<CHASSIPATH>" + chassiDataPath + "</CHASSIPATH>";
                chassiDB = chassiDB + "</CHASSI>";


                string catalogDataPath = AServerConfig.instance().CatalogDataSourcePath;
                string catalogDB = "<CATALOG>";
                catalogDB = catalogDB + "<CATALOGDATE>" + chassiDate + "</CATALOGDATE>";
                catalogDB = catalogDB + "<CATALOGPATH>" + catalogDataPath + "</CATALOGPATH>";
                // The picture path is the catalog path plus "Pictures" and a trailing separator,
                // so the client can append file names directly.
                catalogDB = catalogDB + "<CATALOGPICTUREPATH>" + System.IO.Path.Combine(catalogDataPath, "Pictures") + System.IO.Path.DirectorySeparatorChar + "</CATALOGPICTUREPATH>";
                catalogDB = catalogDB + "</CATALOG>";


                string serviceInfoXMLPath;
          
                serviceInfoXMLPath = AServerConfig.instance().ServiceInfoLocalSourcePath;
              

                // The service info picture folder is the local source path plus Doc and Pictures,
                // again ending with a separator.
                string serviceInfoTitleXMLPath = System.IO.Path.Combine(AServerConfig.instance().ServiceInfoLocalSourcePath, "Doc", "Pictures") + System.IO.Path.DirectorySeparatorChar;
                string ServiceInfoCatDate = chassiDate;

                string serviceInfoXML = "<SERVINFO>";
                serviceInfoXML += "<SERVINFODATE>" + ServiceInfoCatDate + "</SERVINFODATE>";
                serviceInfoXML += "<SERVINFOPATH>" + serviceInfoXMLPath + "</SERVINFOPATH>";
                serviceInfoXML += "<SERVINFOSOURCEPATH>" + serviceInfoXMLPath + "</SERVINFOSOURCEPATH>";
                serviceInfoXML += "<SERVINFOPICTPATH>" + serviceInfoTitleXMLPath + "</SERVINFOPICTPATH>";
                serviceInfoXML += "</SERVINFO>";

                // Help files are looked up per language: HelpFilePath plus the session language
                // plus a separator, e.g. base "H" and language "en" give "H", "en" and the
                // separator joined together.
                string helpFilePath = AServerConfig.instance().HelpFilePath + theSession.userLang + System.IO.Path.DirectorySeparatorChar;
                string helpPath = "<HELPFILEPATH>" + helpFilePath + "</HELPFILEPATH>";
                helpPath = helpPath + "<HELPABBREVIATIONSFILE>" + AServerConfig.instance().HelpAbbreviationsFile + "</HELPABBREVIATIONSFILE>";

                string releasePath = "<RELEASEFILEPATH>" + AServerConfig.instance().ReleaseNotesPath + "</RELEASEFILEPATH>";

                string userManualPath = "<USERMANUALPATH>" + AServerConfig.instance().UserManualPath + "</USERMANUALPATH>";

                // The edition is read straight from the application settings and may be empty if
                // the key is missing.
                string multiEditionValue = (string)Global.appSettings["multiEdition"];
                string multiEdition = "<EDITION>" + multiEditionValue + "</EDITION>";

                // Element order here is fixed by the concatenation; the SQL Server layout below
                // sends the same kinds of data in a different order.
                string properties = "<PROPERTIES>" + multiEdition 
                                    + connectTo + chassiDB + catalogDB + serviceInfoXML + helpPath + releasePath + userManualPath
                                    + proparamList + mapiOn + reportlocalPath + LocalDBDisabled + TIL_Root + strSMTP + "</PROPERTIES>";

                return properties;
            }

            // SQLSERVER_SERVER and SQLSERVER_DATABASE for catalog is internal logic on the client

            string chassiSql = "";
            string catalogSql = "";

            string serviceInfoSqlXMLPath="";
            string serviceInfoSqlXML = "";
            // Built before the branch with a literal backslash, using the same language taken from
            // the session at login.
            string helpSqlFilePath = AServerConfig.instance().HelpFilePath + theSession.userLang + "\\";
            string helpSqlPath = "<HELPFILEPATH>" + helpSqlFilePath + "</HELPFILEPATH>";
            helpSqlPath = helpSqlPath + "<HELPABBREVIATIONSFILE>" + AServerConfig.instance().HelpAbbreviationsFile + "</HELPABBREVIATIONSFILE>";

            // The SQL Server layout sends the server and database names and no Chassi path, since
            // the data is reached through the database.
            if (connectsTo == "SqlServer")
            {
                string helpServerFilePath = AServerConfig.instance().SqlServer_Server;
                string helpDatabaseFilePath = AServerConfig.instance().SqlServer_Database;

                // Both elements come from the SQL Server settings, despite the help names of the
                // variables.
                string serversDB = "<DB_SERVER>" + helpServerFilePath + "</DB_SERVER><DB_NAME>" + helpDatabaseFilePath + "</DB_NAME>";

                chassiSql = "<CHASSI><CHASSIDATE>" + chassiDate + "</CHASSIDATE>"
                    + "<CHASSIUPDATEDATE>" + chassiUpdateDate + "</CHASSIUPDATEDATE>"
                    + "</CHASSI>";

                string catalogDataPath = AServerConfig.instance().CatalogDataSourcePath;
                // Catalog pictures come from PicturesSourcePath here, instead of a Pictures folder
                // under the catalog path as in the Jet layout.
                catalogSql = "<CATALOG><CATALOGPATH>" + catalogDataPath + "</CATALOGPATH>"
                    + "<CATALOGDATE>" + chassiDate + "</CATALOGDATE>"
                    + "<CATALOGPICTUREPATH>" + AServerConfig.instance().PicturesSourcePath + "</CATALOGPICTUREPATH>"
                    + "</CATALOG>";

                string localSourceFolder = AServerConfig.instance().ServiceInfoLocalSourcePath;
                // SERVINFOSOURCEPATH uses ServiceInfoSourcePath while SERVINFOPATH uses the local
                // source path; the picture path appends Doc\Pictures\ directly, so the local path
                // must already end with a backslash.
                serviceInfoSqlXML = "<SERVINFO><SERVINFODATE>" + chassiDate + "</SERVINFODATE><SERVINFOPATH>" + localSourceFolder + "</SERVINFOPATH>"
                    + "<SERVINFOSOURCEPATH>" + AServerConfig.instance().ServiceInfoSourcePath + "</SERVINFOSOURCEPATH>"
                    + "<SERVINFOPICTPATH>" + AServerConfig.instance().ServiceInfoLocalSourcePath + @"Doc\Pictures\</SERVINFOPICTPATH></SERVINFO>";

                string properties = "<PROPERTIES>"+ "<RELEASEFILEPATH>" + AServerConfig.instance().ReleaseNotesPath + "</RELEASEFILEPATH>" 
                                    + "<USERMANUALPATH>" + AServerConfig.instance().UserManualPath + "</USERMANUALPATH>"
                                    + "<EDITION>" + (string)Global.appSettings["multiEdition"] + "</EDITION>" 
                                    + connectTo
                                    + chassiSql + serversDB + catalogSql + serviceInfoSqlXML + helpSqlPath
                                    + proparamList + mapiOn + reportlocalPath +  LocalDBDisabled + TIL_Root + strSMTP + "</PROPERTIES>";
                return properties;
            }

            return "</PROPERTIES>";
        }// UserService.ServerProperties


        [WebMethod]
        public string TotalServerProperties(string sessionId)
        {
            // must be here to be able to se LocalDBDisabled and others
            AUtility.checkSession(this, sessionId);

            ASession theSession = ASession.instance();


            // Reports the raw configuration, not adjusted to the session, so the help path is sent
            // without the language folder that ServerProperties appends.
            string connectsTo = "JetEngine";

            if (AServerConfig.instance().ConnectTo_SqlServer)
            {
                connectsTo = "SqlServer";
            }
            string connectTo = "<CONNECT_TO>" + connectsTo + "</CONNECT_TO>";

            string xmlJetConnectionString = AServerConfig.instance().JetConnectionString;
            string jetConnectionString = "<JETCONNECTIONSTRING>" + xmlJetConnectionString + "</JETCONNECTIONSTRING>";

            string xmlSqlServerServer = AServerConfig.instance().SqlServer_Server;
            string sqlServerServer = "<SQLSERVER_SERVER>" + xmlSqlServerServer + "</SQLSERVER_SERVER>";

            string xmlSqlServerDataBase = AServerConfig.instance().SqlServer_Database;
            string sqlServerDataBase = "<SQLSERVER_DATABASE>" + xmlSqlServerDataBase + "</SQLSERVER_DATABASE>";

            string xmlSqlServerSecurity = "";

            // SQLSERVER_SECURITY holds "SSPI" when integrated security is configured and is empty
            // otherwise.
            if (AServerConfig.instance().SqlServer_Security_SSPI)
            {
                xmlSqlServerSecurity = "SSPI";
            }

            string sqlServerSecurity = "<SQLSERVER_SECURITY>" + xmlSqlServerSecurity + "</SQLSERVER_SECURITY>";


            string xmlSqlServerUid = AServerConfig.instance().SqlServer_Uid;
            string sqlServerUid = "<SQLSERVER_UID>" + xmlSqlServerUid + "</SQLSERVER_UID>";

            // the password stays on the server
            string xmlSqlServerPwd = string.Empty;
            string sqlServerPwd = "<SQLSERVER_PWD>" + xmlSqlServerPwd + "</SQLSERVER_PWD>";

            string xmlSqlServerMinPool = AServerConfig.instance().SqlServer_MinPool;
            string sqlServerMinPool = "<SQLSERVER_MINPOOL>" + xmlSqlServerMinPool + "</SQLSERVER_MINPOOL>";

            string xmlSqlServerMaxPool = AServerConfig.instance().SqlServer_MaxPool;
            string sqlServerMaxPool = "<SQLSERVER_MAXPOOL>" + xmlSqlServerMaxPool + "</SQLSERVER_MAXPOOL>";


            string xmlChassiDataSourcePath = AServerConfig.instance().ChassiDataSourcePath;
            string chassiDataSourcePath = "<CHASSIDATASOURCEPATH>" + xmlChassiDataSourcePath + "</CHASSIDATASOURCEPATH>";

            string xmlCatalogDataSourcePath = AServerConfig.instance().CatalogDataSourcePath;
            string catalogDataSourcePath = "<CATALOGDATASOURCEPATH>" + xmlCatalogDataSourcePath + "</CATALOGDATASOURCEPATH>";

            string xmlServiceInfoLocalSourcePath = AServerConfig.instance().ServiceInfoLocalSourcePath;
            string serviceInfoLocalSourcePath = "<SERVICEINFOLOCALSOURCEPATH>" + xmlServiceInfoLocalSourcePath + "</SERVICEINFOLOCALSOURCEPATH>";

            string xmlServiceInfoSourcePath = AServerConfig.instance().ServiceInfoSourcePath;
            string serviceInfoSourcePath = "<SERVICEINFOSOURCEPATH>" + xmlServiceInfoSourcePath + "</SERVICEINFOSOURCEPATH>";

            // Same derivation as in ServerProperties: local service info path plus Doc and
            // Pictures with a trailing separator.
            string xmlServiceInfoPictureSourcePath = System.IO.Path.Combine(AServerConfig.instance().ServiceInfoLocalSourcePath, "Doc", "Pictures") + System.IO.Path.DirectorySeparatorChar;
            string serviceInfoPictureSourcePath = "<SERVICEINFOPICTUREPATH>" + xmlServiceInfoPictureSourcePath + "</SERVICEINFOPICTUREPATH>";

            string TIL_Root = "";
            if (AServerConfig.instance().ServiceInfo_TIL)
            {
                string tempRoot = AServerConfig.instance().TIL_Root;
                if (tempRoot != "")
                    TIL_Root = "<WTS_ENVIRONMENT><TIL4>true</TIL4><TILRoot>" + tempRoot + "</TILRoot></WTS_ENVIRONMENT>";
            }

            string xmlPicturesSourcePath = AServerConfig.instance().PicturesSourcePath;
            string picturesSourcePath = "<PICTURESSOURCEPATH>" + xmlPicturesSourcePath + "</PICTURESSOURCEPATH>";

            string xmlReportPath = AServerConfig.instance().ReportPath;
            string reportPath = "<REPORTPATH>" + xmlReportPath + "</REPORTPATH>";

            string xmlReportLocalPath = AServerConfig.instance().ReportLocalPath;
            string reportLocalPath = "<REPORTLOCALPATH>" + xmlReportLocalPath + "</REPORTLOCALPATH>";

            string xmlPicturesLocalPath = AServerConfig.instance().PicturesLocalPath;
            string picturesLocalPath = "<PICTURESLOCALPATH>" + xmlPicturesLocalPath + "</PICTURESLOCALPATH>";

            string xmlLogotype = AServerConfig.instance().Logotype;
            string logotype = "<LOGOTYPE>" + xmlLogotype + "</LOGOTYPE>";

            string xmlHelpFilePath = AServerConfig.instance().HelpFilePath;
            string helpFilePath = "<HELPFILEPATH>" + xmlHelpFilePath + "</HELPFILEPATH>";

            string xmlReleasePath = AServerConfig.instance().ReleaseNotesPath;
            string releasePath = "<RELEASEFILEPATH>" + xmlReleasePath + "</RELEASEFILEPATH>";
            string userManualPath = "<USERMANUALPATH>" + AServerConfig.instance().UserManualPath + "</USERMANUALPATH>";

            string xmlHelpAbbreviationFilePath = AServerConfig.instance().HelpAbbreviationsFile;
            string helpAbbreviationFilePath = "<HELPABBREVIATIONSFILE>" + xmlHelpAbbreviationFilePath + "</HELPABBREVIATIONSFILE>";

            string versionElement = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            string serverVersion = "<SERVERVERSION>" + versionElement + "</SERVERVERSION>";

            // Note the tag name CLIENT_VERSION here, while Login sends the same value as
            // CLIENTVERSION; clients read each response by its own tag.
            string xmlClientVersion = AServerConfig.instance().ClientVersion;
            string clientVersion = "<CLIENT_VERSION>" + xmlClientVersion + "</CLIENT_VERSION>";

            string xmlSqlServerConnect = AServerConfig.instance().SqlServerConnect;
            string sqlServerConnect = "<SQLSERVERCONNECT>" + xmlSqlServerConnect + "</SQLSERVERCONNECT>";

            string strSMTP = "";
            // When SMTP is inactive no SMTP element is written at all, unlike ServerProperties
            // which writes SMTP_Active false.
            if (AServerConfig.instance().SMTP_Active)
            {
                strSMTP = "<SMTP_Active>true</SMTP_Active>";
                strSMTP += "<SMTP_FromMail>" + AServerConfig.instance().SMTP_FromMail + "</SMTP_FromMail>";
                strSMTP += "<SMTP_ToMail>" + AServerConfig.instance().SMTP_ToMail + "</SMTP_ToMail>";
            }

            // All settings are joined in one fixed order inside PROPERTIES; values are inserted
            // without escaping.
            string properties = "<PROPERTIES>" + connectTo + jetConnectionString + sqlServerServer + sqlServerConnect + sqlServerDataBase + sqlServerSecurity
                                + sqlServerUid + sqlServerPwd + sqlServerMinPool + sqlServerMaxPool
                                + chassiDataSourcePath + catalogDataSourcePath + serviceInfoLocalSourcePath + serviceInfoSourcePath + serviceInfoPictureSourcePath + picturesSourcePath
                                + reportPath + reportLocalPath + picturesLocalPath + logotype + helpFilePath + releasePath + userManualPath + helpAbbreviationFilePath
                                + serverVersion + clientVersion 
                                + TIL_Root + strSMTP
                                + "</PROPERTIES>";

            return properties;
        }// UserService.TotalServerProperties


        /// <summary>
        /// 
        /// </summary>
        /// <param name="fromMail"></param>
        /// <param name="toMail"></param>
        /// <param name="subject"></param>
        /// <param name="message"></param>
        /// <param name="attachmentFileName"></param>
        [WebMethod]
        public void SendMail(string sessionId, string fromMail, string toMail, string subject, string message, string attachmentFileName)
        {
            try
            {
                // Inside the try, so a failed session check is also reported as "Could not send a
                // mail message" with the original exception kept.
                AUtility.checkSession(this, sessionId);

                // Disposing the message at the end of the block also disposes its attachments,
                // releasing the attachment file.
                using (MailMessage mailMessage = new MailMessage(fromMail, toMail, subject, message))
                {
                    // Path.GetFileName keeps only the last segment of the given name, so the
                    // attachment is always looked up by that name in the report folder.
                    if (!string.IsNullOrEmpty(attachmentFileName))
                    {
                        // only a print of the report folder is mailed
                        Attachment mailAttachment = new Attachment(System.IO.Path.Combine(AServerConfig.instance().ReportPath, System.IO.Path.GetFileName(attachmentFileName)));
                        mailMessage.Attachments.Add(mailAttachment);
                    }
                    // The client is created and disposed per mail; any error from GetSmtpClient
                    // arrives already wrapped and is wrapped once more below.
                    using (SmtpClient sender = GetSmtpClient())
                        sender.Send(mailMessage);
                }
            }
            catch (Exception exception)
            {
                throw new ACdException(this, 500, "Could not send a mail message", exception);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        private SmtpClient GetSmtpClient()
        {
            // Builds a client from the SMTP settings, checking them in order host, port, then
            // credentials, so the first missing value decides the error message.
            try
            {
                ASession theSession = ASession.instance();
                string host = AServerConfig.instance().SMTP_Host;
                if (string.IsNullOrEmpty(host))
                {
                    throw new ApplicationException("SMTP host name is undefined");
                }
                SmtpClient client = new SmtpClient(host);

                int port = AServerConfig.instance().SMTP_Port;
                // A port of 0 is rejected rather than left to the client default.
                if (port == 0)
                {
                    throw new ApplicationException("SMTP port is zero");
                }
                client.Port = port;

                bool ssl = AServerConfig.instance().SMTP_EnableSSL;
                client.EnableSsl = ssl;

                // Credentials are only attached when UseCredentials is set; otherwise the client
                // sends without them.
                if (AServerConfig.instance().SMTP_UseCredentials)
                {
                    NetworkCredential credentials = new NetworkCredential();

                    string user = AServerConfig.instance().SMTP_UserName;
                    // With credentials on, a null or empty user name fails; the password is
                    // optional and only set when non-empty.
                    if (string.IsNullOrEmpty(user))
                    {
                        throw new ApplicationException("SMTP user name is undefined");
                    }
                    if (user != null)
                        credentials.UserName = user;

                    string password = AServerConfig.instance().SMTP_PassWord;
                    if (!string.IsNullOrEmpty(password))
                        credentials.Password = password;

                    string domain = AServerConfig.instance().SMTP_Domain;
                    // The domain is set whenever it is non-null, including the empty string.
                    if (domain != null)
                        credentials.Domain = domain;

                    client.Credentials = credentials;
                }
                return client;
            }
            catch (Exception exception)
            {
                // Every failure, including the checks above, becomes code 500 with the inner
                // exception kept.
                throw new ACdException(this, 500, "Could not create SMTP client", exception);
            }
        }// getSmtpClient


        [WebMethod]
        public string WebLinks(string sessionId)
        {
            AUtility.checkSession(this, sessionId);
            bool isManager = false;
            // Versions 0 and 1, the manager and standard installations in Login, get the manager
            // links; every other value, including those Login does not map, gets the normal list.
            int userVersion = int.Parse((string)Global.appSettings["multiVersion"]);
            switch (userVersion)
            {
                case 0:
                    isManager = true;
                    break;
                case 1:
                    isManager = true;
                    break;
                default:
                    isManager = false;
                    break;
            }

            // Only the link lookup is inside the try, so a bad multiVersion setting above surfaces
            // as its parse exception, not as code 500.
            try
            {
                DService lServices = new DService(this, DAccessor.ProductName());
                DMainGroups lMainGroupService = new DMainGroups(lServices);
                string returnValue = lMainGroupService.GetWebLinks(isManager);
                return returnValue;
            }
            catch (Exception exception)
            {
                throw new ACdException(this, 500, "Unhandled Exception", exception);
            }

        }
    }//end of class
}
