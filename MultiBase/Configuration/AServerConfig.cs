using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.IO;
using Microsoft.Win32;
using MultiBase.Common;

namespace MultiBase.Configuration
{
  #region Configuration
  /// <summary>
  /// Denna klass läser in och sparar parametrar.
  /// </summary>
  public class AServerConfig
  {
    #region attributes

    /// <summary>
    /// The single instance. Every Load replaces it, and instance() loads it only while it is null.
    /// </summary>
    private static AServerConfig mInstance = null;  //Singeltion

    /// <summary>
    /// Cached name of server.config, filled from the registry by ServerConfigFilename.
    /// </summary>
    private static string mServerConfigFilename = "";

    /// <summary>
    /// Set only by the setters that compare old and new values, and nothing in this class clears
    /// it. As a private field it is not serialized.
    /// </summary>
    private bool isDirty = false;
    private string mWebConfigFilename = "";

    private bool mServiceInfo_TIL = false;
    private bool mSqlServerDb = false;
    private bool mNtSec = false;
    private bool mLocalDB_Disabled = false;

    private bool mSmtpActive = false;
    private string mSmtpDomain = "";
    private bool mSmtpEnableSSL = false;
    private string mSmtpHost = "";
    private int mSmtpPort = 0;
    private bool mSmtpUseCredentials = false;
    private string mSmtpUserName = "";
    private string mSmtpPassWord = "";
    private string mSmtpFromMail = "";
    private string mSmtpToMail = "";

    private bool mMultiTraceFlag = false;
    private bool mMultiSoapFlag = false;

    private string mChassiDataSourcePath = "";
    private string mCatalogDataSourcePath = "";
    private string mPicturesSourcePath = "";
    private string mPicturesLocalPath = "";
    private string mServiceInfoLocalSourcePath = "";
    private string mServiceInfoSourcePath = "";
    private string mServiceInfoPicturePath = "";
    private string mTIL_Root = "";
    private int mSSSleuthSearchLevel = 20;
    private string mReportLocalPath = "";
    private string mReportPath = "";
    private string mLogotype = "";
    private string mHelpFilePath = "";
    private string mHelpAbbreviationsFile = "Abbreviations.htm";
    private string mReleaseNotesPath = "";
    private string mUserManualPath = "";

    private string mServerName = string.Empty;
    private string mDbName = string.Empty;
    private string mDbUserName = string.Empty;
    private string mDbPassword = string.Empty;                    

    private string mSqlServer_MinPool = string.Empty;
    private string mSqlServer_MaxPool = string.Empty;
        
    private string mJetConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;User Id=admin;Password=";

    //added 20120217 handle instances
    private string mSqlServerConnect = string.Empty;
    /// <summary>
    /// Must start true, because LoadFromWebConfig reads the MAPIEnabled key only while this is
    /// true.
    /// </summary>
    private bool mMAPIEnabled = true;    

    /// <summary>
    /// ClientVersion is [XmlIgnore], so this value is neither written to nor read from
    /// server.config.
    /// </summary>
    private string mClientVersion = "6, 7, 0, 0";

    private int mMultiTraceLevel = 1;
    private string mTraceFileName = "c:\\temp\\LogFileListener.log";

    #endregion

    /// <summary>
    /// Hämtar singeltion. Undvik att använda "new" på AServerConfig
    /// </summary>      
    public static AServerConfig instance()
    {
      // The first call loads from the registry and file and can throw. Later calls return the
      // cached object.
      if (mInstance == null)
        Load();

      return mInstance;
    }

    private AServerConfig() { }

    #region properties

    /// <summary> 
    /// Obligatoriskt namn på filen server.config    
    /// Dynamisk egenskap
    /// </summary>
    [XmlIgnore]
    public static string ServerConfigFilename
    {
      get        
      {
        // Cached once non-empty. An empty result is looked up again on the next read.
        if (string.IsNullOrEmpty(mServerConfigFilename))
        {
          RegistryKey regKey = Utility.GetMultiRegistryKey();
          // The cast throws if the registry value is not a string.
          mServerConfigFilename = (string)regKey.GetValue("MultiServer.config");

          if (string.IsNullOrEmpty(mServerConfigFilename) == true)
            mServerConfigFilename = (string)regKey.GetValue("Loaded.MultiServer.config");
        }
       
        return mServerConfigFilename;
      }
    }
    /// <summary>
    /// Obligatoriskt namn på filen web.config
    /// </summary>
    [XmlIgnore]
    public string WebConfigFilename
    {
      get { return mWebConfigFilename; }
    }
    /// <summary> sökväg till chassidata</summary>
    public string ChassiDataSourcePath
    {
      set
      {
        // The change test uses the raw value, before FormatPath. Setting "C:\Data" while
        // "C:\Data\" is stored still marks the config changed.
        isDirty |= (mChassiDataSourcePath != value);
        mChassiDataSourcePath = FormatPath(value);
      }
      get { return mChassiDataSourcePath; }
    }
    /// <summary> sökväg till artikeldata "V:\Temp\Data\data"</summary>
    public string CatalogDataSourcePath
    {
      set
      {
        isDirty |= (mCatalogDataSourcePath != value);
        mCatalogDataSourcePath = FormatPath(value);
      }
      get { return mCatalogDataSourcePath; }
    }
    /// <summary> sökväg till ritningsbilder</summary>
    public string PicturesSourcePath
    {
      // Unlike ChassiDataSourcePath, this setter leaves isDirty unchanged.
      set { mPicturesSourcePath = FormatPath(value); }
      get { return mPicturesSourcePath; }
    }
    /// <summary>
    /// lokal sökväg till ritningsbilder
    /// </summary>
    public string PicturesLocalPath
    {
      set { mPicturesLocalPath = FormatPath(value); }
      get { return mPicturesLocalPath; }
    }
    /// <summary> lokal sökväg till serviceinfo</summary>
    public string ServiceInfoLocalSourcePath
    {
      set
      {
        isDirty |= (mServiceInfoLocalSourcePath != value);
        mServiceInfoLocalSourcePath = FormatPath(value);
      }
      get { return mServiceInfoLocalSourcePath; }
    }
    /// <summary> sökväg till serviceinfo</summary>    
    public string ServiceInfoSourcePath
    {
      set { mServiceInfoSourcePath = FormatPath(value); }
      get { return mServiceInfoSourcePath; }
    }
    /// <summary> sökväg till serviceinfobilder</summary>
    public string ServiceInfoPicturePath
    {
      set { mServiceInfoPicturePath = FormatPath(value); }
      get { return mServiceInfoPicturePath; }
    }
    /// <summary>
    /// om sant så hämta serviceinfo från TIL
    /// </summary>
    public bool ServiceInfo_TIL
    {
      get { return mServiceInfo_TIL; }
      set { mServiceInfo_TIL = value; }
    }
    /// <summary>
    /// root för serviceinfo från TIL
    /// </summary>
    public string TIL_Root
    {
      get { return mTIL_Root; }
      set { mTIL_Root = FormatPath(value); }
    }
    /// <summary>
    /// antal sökningar som utförs av SSSleuth-trådarna
    /// </summary>
    public int SSSleuthSearchLevel
    {
      get { return mSSSleuthSearchLevel; }
      set { mSSSleuthSearchLevel = value; }
    }
    /// <summary> sökväg till rapporter för web använd \ och inte /</summary>
    public string ReportLocalPath
    {
      set
      {
        isDirty |= (mReportLocalPath != value);

        mReportLocalPath = FormatPath(value);
      }
      get { return mReportLocalPath; }
    }
    /// <summary> sökväg till rapporter för webserver "\\reports\"</summary>
    public string ReportPath
    {
      set { mReportPath = FormatPath(value); }
      get { return mReportPath; }
    }
    /// <summary> logotypen</summary>
    public string Logotype
    {
      set { mLogotype = value; }
      get { return mLogotype; }
    }
    /// <summary> sökväg till hjälpfilerna</summary>
    public string HelpFilePath
    {
      set { mHelpFilePath = FormatPath(value); }
      get { return mHelpFilePath; }
    }
    /// <summary> namn på förkortningshjälpen "Abbreviations.htm"</summary>
    public string HelpAbbreviationsFile
    {
      set { mHelpAbbreviationsFile = value; }
      get { return mHelpAbbreviationsFile; }
    }

    /// <summary> sökväg till releasenotes "releasenotes\"</summary>
    public string ReleaseNotesPath
    {
      set { mReleaseNotesPath = FormatPath(value); }
      get { return mReleaseNotesPath; }
    }
    /// <summary>sökväg till user manual "usermanual\"</summary>
    public string UserManualPath
    {
      set { mUserManualPath = FormatPath(value); }
      get { return mUserManualPath; }
    }
    #region databas

    /// <summary>
    /// om sant så anslut till Sql Server
    /// </summary>
    public bool ConnectTo_SqlServer
    {
      get { return mSqlServerDb; }
      set
      {
        isDirty |= (mSqlServerDb != value);
        mSqlServerDb = value;
      }
    }

    /// <summary> Används som uppkopplingssträng vid anslutning till Sql Server</summary>
    public string SqlServer_Server
    {
      set
      {
        isDirty |= (mServerName != value);
        mServerName = value;
      }
      get { return mServerName; }
    }
    /// <summary> Används som uppkopplingssträng vid anslutning till Sql Server</summary>
    public string SqlServer_Database
    {
      set
      {
        isDirty |= (mDbName != value);
        mDbName = value;
      }
      get { return mDbName; }
    }
    /// <summary>
    /// om sant så används SSPI (integrerad säkerhet) mot Sql Server
    /// </summary>
    public bool SqlServer_Security_SSPI
    {
      set
      {
        isDirty |= (mNtSec != value);
        mNtSec = value;
      }
      get { return mNtSec; }

    }
    /// <summary>Används som uppkopplingssträng vid anslutning till Sql Server</summary>
    public string SqlServer_Uid
    {
      set
      {
        isDirty |= (mDbUserName != value);
        mDbUserName = value;
      }
      get { return mDbUserName; }
    }
    /// <summary>Används som uppkopplingssträng vid anslutning till Sql Server</summary>
    public string SqlServer_Pwd
    {        
      set
      {
        isDirty |= (mDbPassword != value);
        mDbPassword = value;
      }
      get { return mDbPassword; }
    }
    /// <summary> Används som uppkopplingssträng vid anslutning till Sql Server</summary>
    public string SqlServer_MinPool
    {
      set { mSqlServer_MinPool = value; }
      get { return mSqlServer_MinPool; }
    }
    /// <summary> Används som uppkopplingssträng vid anslutning till Sql Server</summary>
    public string SqlServer_MaxPool
    {
      set { mSqlServer_MaxPool = value; }
      get { return mSqlServer_MaxPool; }
    }
    /// <summary> Används som uppkopplingssträng vid anslutning till Jet</summary>
    public string JetConnectionString
    {
      set { mJetConnectionString = value; }
      get { return mJetConnectionString; }
    }
    //added 20120217 handle instances
    /// <summary> Används som uppkopplingssträng vid anslutning till Sql Server då vi kör instanser</summary>
    public string SqlServerConnect
    {
      set { mSqlServerConnect = value; }
      get { return mSqlServerConnect; }
    }

    /// <summary>
    /// om sant så används inte Jet databasen utan är avslagen
    /// </summary>
    public bool LocalDB_Disabled
    {
      get { return mLocalDB_Disabled; }
      set { mLocalDB_Disabled = value; }
    }
    #endregion
    /// <summary>
    /// om sant så skickas mail enl. MAPI
    /// </summary>
    public bool MAPIEnabled
    {
      get { return mMAPIEnabled; }
      set
      {
        isDirty |= (mMAPIEnabled != value);
        mMAPIEnabled = value;
      }
    }

    #region smtp
    /// <summary>
    /// om sant så skickas mail enl. SMTP
    /// </summary>
    public bool SMTP_Active
    {
      get { return mSmtpActive; }
      set
      {
        isDirty |= (mSmtpActive != value);
        mSmtpActive = value;
      }
    }
    /// <summary>
    /// smtp domain
    /// </summary>    
    public string SMTP_Domain
    {
      get { return mSmtpDomain; }
      set
      {
        isDirty |= (mSmtpDomain != value);
        mSmtpDomain = value;
      }
    }
    /// <summary>
    /// ssl sant om SMTP-servern kräver ssl   
    /// </summary>
    public bool SMTP_EnableSSL
    {
      get { return mSmtpEnableSSL; }
      set
      {
        isDirty |= (mSmtpEnableSSL != value);
        mSmtpEnableSSL = value;
      }
    }
    /// <summary>
    /// smtp host (ip)
    /// </summary>
    public string SMTP_Host
    {
      get { return mSmtpHost; }
      set
      {
        isDirty |= (mSmtpHost != value);
        mSmtpHost = value;
      }
    }
    /// <summary>
    /// t.ex. 25    
    /// </summary>
    public int SMTP_Port
    {
      get { return mSmtpPort; }
      set
      {
        isDirty |= (mSmtpPort != value);
        mSmtpPort = value;
      }
    }
    /// <summary>
    /// sant om inloggning till SMTP-server krävs
    /// </summary>    
    public bool SMTP_UseCredentials
    {
      get { return mSmtpUseCredentials; }
      set
      {
        isDirty |= (mSmtpUseCredentials != value);
        mSmtpUseCredentials = value;
      }
    }
    /// <summary>
    /// användarnamn för inloggning i SMTP-server
    /// </summary>
    public string SMTP_UserName
    {
      get { return mSmtpUserName; }
      set
      {
        isDirty |= (mSmtpUserName != value);
        mSmtpUserName = value;
      }
    }
    /// <summary>
    /// lösenord för inloggning i SMTP-server
    /// </summary>
    public string SMTP_PassWord
    {
      get { return mSmtpPassWord; }
      set
      {
        isDirty |= (mSmtpPassWord != value);
        mSmtpPassWord = value;
      }
    }
    /// <summary>
    /// emailadress "fromAddress"
    /// </summary>    
    public string SMTP_FromMail
    {
      get { return mSmtpFromMail; }
      set
      {
        isDirty |= (mSmtpFromMail != value);
        mSmtpFromMail = value;
      }
    }
    /// <summary>
    /// emailadress till auktoriserande person "toAddress"
    /// </summary>
    public string SMTP_ToMail
    {
      get { return mSmtpToMail; }
      set
      {
        isDirty |= (mSmtpToMail != value);
        mSmtpToMail = value;
      }
    }
    #endregion
    /// <summary>
    /// klientversion som måste köras
    /// </summary>
    [XmlIgnore]
    public string ClientVersion
    {      
      set { mClientVersion = value; }
      get { return mClientVersion;}
    }

    /// <summary>
    /// trace level, anger hur många trace-meddelanden som loggas
    /// </summary>
    public int MultiTraceLevel
    {
      set { mMultiTraceLevel = value; }
      get { return mMultiTraceLevel; }
    }

    /// <summary>
    /// flagga anger huruvida trace-läge ska köras
    /// </summary>
    public bool MultiTraceFlag
    {
      set { mMultiTraceFlag = value; }
      get { return mMultiTraceFlag; }
    }

    /// <summary>
    /// flagga anger huruvida SOAP-läge ska köras
    /// </summary>
    public bool MultiSoapFlag
    {
      set { mMultiSoapFlag = value; }
      get { return mMultiSoapFlag; }
    }

    /// <summary>
    /// namnet på loggfilen som trace-informationen ska sparas i
    /// </summary>
    public string TraceFileName
    {
      set { mTraceFileName = value; }
      get { return mTraceFileName; }
    }

    #endregion

    #region methods
    /// <summary>
    /// Läser in 
    /// </summary>
    public static AServerConfig Load()
    {
      // Replaces the cached instance even when one is already loaded.
      if (String.IsNullOrEmpty( ServerConfigFilename ))
        throw (new Exception("Undefined filename for server.config. Registry key is missing, install Multi."));

      return Load(ServerConfigFilename);
    }

    private static AServerConfig Load(string filename)
    {
      // XmlSerializer fills the object through the property setters. Paths read from the file
      // therefore pass through FormatPath, and some setters set isDirty.
      if (File.Exists(filename))
      {
        TextReader tr = null;     
        try
        {        
          tr = new StreamReader( filename );
          XmlSerializer xmlSerializer = new XmlSerializer(typeof(AServerConfig));

          // A document whose root does not match this type throws InvalidOperationException.
          mInstance = ( AServerConfig )xmlSerializer.Deserialize(tr);
        }
        finally
        {
          if (tr != null)
            tr.Close();
        }
      }
      else
      {
        // Without server.config, the settings come from web.config and are written out at once, so
        // the next load reads the file. Settings web.config does not supply keep their field
        // values: TIL, trace, SqlServerConnect, LocalDB_Disabled and SSSleuthSearchLevel.
        mInstance = new AServerConfig();
        mInstance.LoadFromWebConfig();
        mInstance.Save(filename);
      }

      RegistryKey regKey = Utility.GetMultiRegistryKey();
      // Records the loaded name. The key was opened writable.
      regKey.SetValue("Loaded.MultiServer.config", mServerConfigFilename);

      return mInstance;
    }

    private void LoadFromWebConfig()
    {
      XmlTextReader xmlTextReader = null;

      try
      {
        RegistryKey regKey = Utility.GetMultiRegistryKey();
        // A value that is not a string counts as missing and throws below.
        string configFile = regKey.GetValue("web.config") as string;

        if (String.IsNullOrEmpty(configFile))
          throw (new Exception("Undefined filename for web.config. Registry key is missing, install Multi."));

        xmlTextReader = new XmlTextReader(configFile);

        Hashtable keys = new Hashtable();

        XmlDocument doc = new XmlDocument();
        doc.Load(xmlTextReader);

        // Matches appSettings elements at any depth.
        XmlNodeList nodeList = doc.SelectNodes("//appSettings/add");

        foreach (XmlNode node in nodeList)
        {
          XmlAttributeCollection attributeCollection = node.Attributes;
          // An add element without a key or value attribute throws a NullReferenceException, which
          // is wrapped below.
          XmlNode name = attributeCollection.GetNamedItem("key");
          string key = name.Value;
          XmlNode value = attributeCollection.GetNamedItem("value");
          string par = value.Value;

          // A later add with the same key replaces an earlier one.
          if (keys.ContainsKey(key))
            keys.Remove(key);
          keys.Add(key, par);
        }

        // Works on mInstance, which Load sets to this object just before the call.
        mInstance.mWebConfigFilename = configFile;
        // A missing key gives null. The path setters turn null into "", while other string
        // settings stay null.
        mInstance.CatalogDataSourcePath = (string)keys["CatalogDataSourcePath"];
        mInstance.PicturesSourcePath = (string)keys["PicturesSourcePath"];
        mInstance.PicturesLocalPath = (string)keys["PicturesLocalPath"];
        mInstance.ChassiDataSourcePath = (string)keys["ChassiDataSourcePath"];
        mInstance.ServiceInfoLocalSourcePath = (string)keys["ServiceInfoLocalSourcePath"];
        mInstance.ServiceInfoSourcePath = (string)keys["ServiceInfoSourcePath"];
        mInstance.ServiceInfoPicturePath = (string)keys["ServiceInfoPicturePath"];

        mInstance.ReportLocalPath = (string)keys["ReportLocalPath"];
        mInstance.ReportPath = (string)keys["ReportPath"];
        mInstance.Logotype = (string)keys["Logotype"];
        mInstance.HelpFilePath = (string)keys["HelpFilePath"];
        // Keeps the field value when the key is absent.
        mInstance.HelpAbbreviationsFile = (string)keys["HelpAbbreviationsFile"] ?? mInstance.HelpAbbreviationsFile;
        mInstance.ReleaseNotesPath = (string)keys["ReleaseNotesPath"];
        mInstance.UserManualPath = (string)keys["UserManualPath"];
                
        {
          //bool
          string s = (string)keys["ConnectTo"];
          // "SqlServer" in any letter case sets the flag. Anything else, or no key, clears it.
          mInstance.ConnectTo_SqlServer = (s != null && s.ToUpper() == "SQLSERVER");
          mInstance.SqlServer_Server = (string)keys["SqlServer_Server"];
          mInstance.SqlServer_Database = (string)keys["SqlServer_Database"];
          {
            string sSecurity = (string)keys["SqlServer_Security"];
            mInstance.SqlServer_Security_SSPI = (sSecurity != null && sSecurity.ToUpper() == "SSPI");            
            mInstance.SqlServer_Uid = (string)keys["SqlServer_Uid"];
            mInstance.SqlServer_Pwd = (string)keys["SqlServer_Pwd"];
            mInstance.SqlServer_MinPool = (string)keys["SqlServer_MinPool"];
            mInstance.SqlServer_MaxPool = (string)keys["SqlServer_MaxPool"];

            mInstance.JetConnectionString = (string)keys["JetConnectionString"] ?? mInstance.JetConnectionString;

            // Always true on a fresh instance, so the key is read. A missing or unparsable value
            // gives false.
            if (mInstance.MAPIEnabled == true)
            {
              bool b = false;
              bool.TryParse((string)keys["MAPIEnabled"], out b);
              mInstance.MAPIEnabled = b; 
            }

            {
              bool b = false;
              bool.TryParse((string)keys["SMTP_Active"], out b);            
              mInstance.SMTP_Active = b; 

              mInstance.SMTP_Domain = (string)keys["SMTP_Domain"];
              {
                bool b2 = false;
                bool.TryParse((string)keys["SMTP_EnableSSL"], out b2);
                mInstance.SMTP_EnableSSL = b2; 

                mInstance.SMTP_Host = (string)keys["SMTP_Host"];

                mInstance.SMTP_UserName = (string)keys["SMTP_UserName"];
                mInstance.SMTP_PassWord = (string)keys["SMTP_PassWord"];

                {
                  int i = 0;
                  // A missing or non-integer port gives 0.
                  i = int.TryParse((string)keys["SMTP_Port"], out i) ? i : 0;
                  mInstance.SMTP_Port = i; 

                  {
                    bool b3 = false;
                    bool.TryParse((string)keys["SMTP_UseCredentials"], out b3);            
                    mInstance.SMTP_UseCredentials = b3; 
                    mInstance.SMTP_ToMail = (string)keys["SMTP_ToMail"];
                    mInstance.SMTP_FromMail = (string)keys["SMTP_FromMail"];
                  }
                }
              }
            }            
          }
        }

      }
      catch ( Exception e )
      {
        // Any failure, including a missing registry key, is rethrown with this message and the
        // cause as inner exception.
        throw( new Exception( "Failed to load from web.config", e ) );
      }
      finally
      {
        if( xmlTextReader != null )
          xmlTextReader.Close();
      }
    }


    public static void Save()
    {
      if (String.IsNullOrEmpty(ServerConfigFilename))
        throw (new Exception("Undefined filename for server.config. Registry key is missing, install Multi."));

      // instance() loads first when nothing is loaded, so saving before any load writes back what
      // was just read.
      AServerConfig c = instance();
      c.Save(ServerConfigFilename);
    }

    /// <summary>
    /// Sparar till filen som dynamiskt skapas
    /// </summary>
    /// <param name="fileName">Hit ska configurationen sparas</param>
    private void Save(string fileName)
    {
      TextWriter tw = null;
      try
      {
        Type t = typeof(AServerConfig);
        // An existing file is overwritten.
        tw = new StreamWriter( fileName );

        XmlSerializer x = new XmlSerializer( t );
        
        // Serializes mInstance, not this. They are the same object on every path shown.
        x.Serialize( tw, mInstance );
      }
      catch ( Exception e )
      {
        throw( new Exception( "Server.config not saved", e ) );
      }
      finally
      {
        if( tw != null )
          tw.Close();
      }
    }

    /// <summary>
    /// Ser till att sökvägen alltid har en '\' på slutet
    /// </summary>
    /// <param name="path">Sökvägen som ska formateras</param>
    /// <returns>Giltig sökväg</returns>
    private static string FormatPath(string path)
    {
      // Null or empty stays empty, with no separator added.
      if (path == null || path == String.Empty)
        return String.Empty;

      string retPath = path;
      if (!path.EndsWith(Path.DirectorySeparatorChar.ToString()))
        retPath = retPath + Path.DirectorySeparatorChar;

      // A single leading backslash is doubled. "\reports" gives "\\reports\", "\\srv\share" gives
      // "\\srv\share\" and "C:\Data" gives "C:\Data\".
      if (path.StartsWith("\\") && !path.StartsWith("\\\\"))
      {
        retPath = "\\" + retPath;
      }

      return retPath;
    }

    /// <summary>
    /// Used to check program state so the user is shown configuration form 
    /// if configuration file doesn't exist.
    /// </summary>
    /// <returns>True if configuration file exists; otherwise false</returns>
    public static bool CheckConfigFileExists()
    {
      // Reading ServerConfigFilename throws when the registry key is missing.
      return File.Exists(AServerConfig.ServerConfigFilename);
    }
    #endregion
  }

  #endregion
}
