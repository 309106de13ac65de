/*
 * Holds process-wide startup state for the server in one static Global instance. init() loads
 * settings from the registry and an XML config file, sets up trace listeners, then runs
 * Application_Start and Session_Start, and does this only once after a success. Settings are kept
 * in a static Hashtable that appSettings and config() read from. Application_Start prepares the
 * connection manager, filter manager and SOAP switch on the AApplication singleton, and
 * Session_Start resets the ASession singleton's collections and defaults. The finalizer runs
 * Application_End, which terminates the filter manager, clears the session and deletes queued
 * print files.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.Services;
using System.Diagnostics;
using System.Xml;
using System.IO;

using Microsoft.Win32;

using MFilterMgr;
using MultiBase.Configuration;

namespace MultiServer
{
  using MFilterMgr = global::MFilterMgr.MFilterMgr;
  /// <summary>
  /// MultiCD Global object
  /// </summary>
  public class Global
  {
    public const string mApplicationregName = "MultiCdView";
    /// <summary>
    /// Set by init() when startup fails; init does not rethrow, so callers must read this field to
    /// learn of the failure.
    /// </summary>
    public System.Exception initException;
    /// <summary>
    /// Created when the type initializes; the static accessors all go through this object, and
    /// building more Global objects does not replace it.
    /// </summary>
    static Global mInstance = new Global();
    /// <summary>
    /// Set by GetAppSettings, either from the registry value or to "web.config" when the registry
    /// key is absent.
    /// </summary>
    static string mConfigFile = "Undefined";

    public static Global instance
    {
      get { return mInstance; }
    }

    public static System.Collections.Hashtable application
    {
      get { return Application; }
    }

    public static System.Collections.Hashtable session
    {
      get { return Session; }
    }

    public static System.Collections.Hashtable appSettings
    {
      get { return AppSettings; }
    }

    /// <summary>
    /// Returns null for a key that is absent, because the Hashtable indexer yields null; a stored
    /// value that is not a string would make the cast throw.
    /// </summary>
    public static string config(string propertyName)
    {
      return (string)appSettings[propertyName];
    }

    public Global()
    {
    }

    /// <summary>
    /// Runs the shutdown steps of Application_End for whichever Global object is finalized.
    /// </summary>
    ~Global()
    {
      Application_End();
    }

    /// <summary>
    /// Becomes true only after all startup steps succeed, so a failed init leaves it false and a
    /// later init call retries everything.
    /// </summary>
    static private bool mInitialized = false;

    /// <summary>
    /// GetAppSettings must run first: it creates AConfigFile.mSoapFlag, which Application_Start
    /// then writes to.
    /// </summary>
    public void init()
    {
      if (! mInitialized)
      {
        try
        {
          GetAppSettings();

          AUtility.InitTraceListeners();

          Application_Start();
          Session_Start();
          mInitialized = true;
        }
        catch (System.Exception e)
        {
          // The exception is stored rather than rethrown, so init returns normally even on
          // failure.
          initException = e;
          mInitialized = false;
        }
      }
    }

    /// <summary>
    /// These three tables are static, so every Global object shares them; only AppSettings is
    /// filled by code here.
    /// </summary>
    private static System.Collections.Hashtable Application =
                                          new System.Collections.Hashtable();
    private static System.Collections.Hashtable Session =
                                          new System.Collections.Hashtable();
    private static System.Collections.Hashtable AppSettings =
                                          new System.Collections.Hashtable();
	  

    public void Application_Start()
    {
      try
      {
        //*** Initialize connection mgr. ***/
        DConnectionMgr cm = DConnectionMgr.instance();
        try
        {
          cm.InitConnection();
        }
        catch (System.Exception e)
        {
          throw new ACdException(this, 0, "DConnectionMgr.InitConnection() failed", e);
        }

        AApplication multiApp = AApplication.instance();

        // Starts as an empty list with initial capacity 6.
        multiApp.vehicleType = new SortedList(6);
        try
        {
          // The static setup call precedes construction; either failure is wrapped here and then
          // wrapped again by the outer catch as "Application_Start failed".
          MFilterMgr.minitialize();
          multiApp.filterManager = new MFilterMgr();
        }
        catch(Exception e)
        {
          throw new ACdException(this, 0, "new MFilterMgr() failed", e);
        }
  
        //*** Init App Log ***//
        try
        {
          // The listeners are initialized again here, after the call already made in init.
          AUtility.InitTraceListeners();
        }
        catch(Exception e)
        {
          throw new ACdException(this, 0, "AUtility.InitTraceListeners() failed", e);
        }

        // Copies the MultiSoapFlag setting onto the switch created in GetAppSettings.
        AConfigFile.mSoapFlag.Enabled = AServerConfig.instance().MultiSoapFlag;
      }
      catch(Exception e)
      {
        throw new ACdException(this, 0, "Application_Start failed", e);
      }
    }

    public void Session_Start()
    {
      try
      {
        ASession sess = ASession.instance();
      
        // Each collection is replaced by a new empty one, so data from a previous session is
        // dropped.
        sess.mMultiSession.filterTable = new SortedList();
        sess.mMultiSession.useFilterTable = new SortedList();
      
        sess.mMultiSession.equipmentDescriptions = new System.Collections.SortedList();
        sess.mMultiSession.equipmentDesigns = new SortedList();

        // Each of these tables starts with capacity 50; that is an initial size, not a limit.
        sess.mMultiSession.PCvalidSections = new System.Collections.Hashtable(50);
        sess.mMultiSession.STvalidSections = new System.Collections.Hashtable(50);
        sess.mMultiSession.MPvalidSections = new System.Collections.Hashtable(50);
        sess.mMultiSession.TIvalidSections = new System.Collections.Hashtable(50);
        sess.mMultiSession.SMvalidSections = new System.Collections.Hashtable(50);
        sess.mMultiSession.WSMvalidSections = new System.Collections.Hashtable(50);
        sess.mMultiSession.MAIvalidSections = new System.Collections.Hashtable(50);

        sess.mMultiSession.validCatalogSections = new SortedList();
        sess.mMultiSession.sOrderExcludedSections = new SortedList();
        sess.mMultiSession.sOrderExcludedSectionRows = new SortedList();
      
        sess.mMultiSession.serialFilterData = new System.Collections.Hashtable();
      
        sess.mMultiSession.individNo = String.Empty;
        sess.mMultiSession.individXml = String.Empty;

        // Default language and market used until something else sets them.
        sess.userLang = "sv-se";
        sess.userMarket = "SEU";
      
        sess.mMultiSession.devStage = String.Empty;
        sess.mMultiSession.prodClass = String.Empty;

        sess.mMultiSession.useIndividNo = String.Empty;
        sess.mMultiSession.useDevStage = String.Empty;
        sess.mMultiSession.useProdClass = String.Empty;

        sess.mMultiSession.equipmentString = String.Empty;
        sess.mMultiSession.useEqpString = String.Empty;

        sess.mMultiSession.ecoNo = 0;

        // Initialize printoutQ
        sess.printoutMax = 20;
        // printoutMax only sets the queue's starting capacity; the queue grows past 20 if more
        // names are added. CleanUpSpoolArea later drains it.
        sess.printoutQ = new Queue(sess.printoutMax);

      }
      catch(Exception e)
      {
        throw new ACdException(this, 0, "Session_Start failed", e);
      }
    }

    protected void Application_End()
    {
      // Terminates the filter manager first, then empties the session, then removes the spooled
      // files named in the print queue.
      MFilterMgr.mterminate();

      ASession sess = ASession.instance();
      sess.mMultiSession.Clear();

      //*** Clean up spool area: remove temporary print files on disk ***//
      CleanUpSpoolArea(); 
    }

    public void GetAppSettings()
    {
      XmlTextReader textReader = null;

      try
      {
        // When the key is missing, the relative name "web.config" is used; when the key exists but
        // its value is null or empty, startup fails with code 500.
        RegistryKey reg = Registry.LocalMachine.OpenSubKey("Software\\Ixrano\\MultiCdView");
        if(reg == null)
        {
          mConfigFile = "web.config";
        }
        else
        {
          mConfigFile = (string)reg.GetValue("web.config");
        }

        if(mConfigFile == null || mConfigFile == String.Empty)
        {
          throw new ACdException(this, 500, "Web.config not found in registry. Repair Multi installation.");
        }

        //*** Note that the version values are not handled in the xml file ***//
        appSettings["multiVersion"] = reg != null ? (string)reg.GetValue("multiVersion", "3") : "3";
        // Defaults "3" and "YYMM" apply when the key or value is missing; entries with the same
        // keys in the XML file replace them in the loop below.
        appSettings["multiEdition"] = reg != null ? (string)reg.GetValue("multiEdition", "YYMM") : "YYMM";
        if(reg != null)
        {
          reg.Close();
        }

        //*** Get the values from the xml file ***//
        string file = System.IO.Path.GetFullPath(mConfigFile);
        // The full path was resolved against the process's current directory, so a relative name
        // depends on where the process runs.
        if(! File.Exists(file))
        {
          throw new ACdException(this, 500, "Not found: " + file);
        }

        textReader = new XmlTextReader(file);
        // Both resolvers are null so the reader and document do not fetch external DTDs or
        // entities.
        textReader.XmlResolver = null;
        XmlDocument configDoc = new XmlDocument();
        configDoc.XmlResolver = null;
        configDoc.Load(textReader);
        // Matches every add element whose parent is an appSettings element anywhere in the
        // document.
        XmlNodeList configNodeList = configDoc.SelectNodes("//appSettings/add");
        foreach(XmlNode configNode in configNodeList)
        {
          //*** Note that the version values will be overwritten from file! ***//
          XmlAttributeCollection attributes = configNode.Attributes;
          // An add element lacking a key or value attribute makes .Value throw, which the outer
          // catch reports as "Unhandled Exception".
          XmlNode keyNode = attributes.GetNamedItem("key");
          string elementValue = keyNode.Value;
          XmlNode valueNode = attributes.GetNamedItem("value");
          string valueValue = valueNode.Value;
          // Remove then Add makes the last duplicate key in the file win.
          if(appSettings.ContainsKey(elementValue))
          {
            appSettings.Remove(elementValue);
          }
          appSettings.Add(elementValue, valueValue);
        }
        
        #region __MultiTrace__
        int multiTraceLevel = AServerConfig.instance().MultiTraceLevel;
        AConfigFile.mTraceLevel = new TraceSwitch("MultiTraceLevel", "Multi CD Trace");
        // Maps 0 to 4 onto Off through Verbose; any other number leaves the level the new switch
        // was constructed with.
        switch(multiTraceLevel)
        {
          case(0):
            AConfigFile.mTraceLevel.Level = TraceLevel.Off;
            break;
          case(1):
            AConfigFile.mTraceLevel.Level = TraceLevel.Error;
            break;
          case(2):
            AConfigFile.mTraceLevel.Level = TraceLevel.Warning;
            break;
          case(3):
            AConfigFile.mTraceLevel.Level = TraceLevel.Info;
            break;
          case(4):
            AConfigFile.mTraceLevel.Level = TraceLevel.Verbose;
            break;
        }
        bool multitraceflag = AServerConfig.instance().MultiTraceFlag;
        AConfigFile.mTraceFlag = new BooleanSwitch("MultiTraceFlag", "Tracing switch");
        AConfigFile.mTraceFlag.Enabled = multitraceflag;
        #endregion
        bool multisoapflag = AServerConfig.instance().MultiSoapFlag;
        AConfigFile.mSoapFlag = new BooleanSwitch("MultiSoapFlag", "Tracing switch");
        AConfigFile.mSoapFlag.Enabled = multisoapflag;
      }
      catch(System.Exception e)
      {
        // Every failure, including the ACdExceptions thrown above, is rewrapped with code 500 and
        // the original as inner exception.
        throw new ACdException(this, 500, "Unhandled Exception", e);
      }
      finally
      {
        // Closes the reader on both success and failure paths.
        if(textReader != null)
        {
          textReader.Close();
        }
      }
    }

    //*** Clean up spool area: remove temporary print files on disk ***//
    private void CleanUpSpoolArea()
    {
      try
      {
        ASession session = ASession.instance();
        // The queue is null if Session_Start never ran, so there is nothing to delete.
        if(session.printoutQ == null) 
          { return; }

        string location = AServerConfig.instance().ReportLocalPath;
        // Count is read once before dequeuing; each name is joined to ReportLocalPath and deleted.
        // Any exception ends the loop, skips Clear and is discarded.
        int count = session.printoutQ.Count;
        for(int i = 0; i < count; i++)
        {
          string filename = (string)session.printoutQ.Dequeue();

          string path = Path.Combine(location, filename);
          FileInfo fi = new FileInfo(path);
          fi.Delete();
        }
        session.printoutQ.Clear();
      }
      catch(Exception e) { e.ToString(); }
    }
  }
}
