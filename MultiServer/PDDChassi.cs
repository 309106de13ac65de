/*
 * Builds XML descriptions of a chassi or an engine from the database queries inherited from
 * DAccessor. A lookup query runs with FillChassiEngineCallback attached, and that callback copies
 * the matched row into fields: stage, class, unit, eco number, equipment codes, suppress codes and
 * serial filter values. Those fields then drive the later steps. The variant query is filtered row
 * by row in FillVariantFilter, the FFU variant rows are filtered in getTILVariantFFU, and
 * vehicle-bound descriptions get their Design from updateVariant. Every query shares the inherited
 * command text, the parameters collection and the onFillDataSet hook. That is why each step clears
 * the parameters first and detaches the callback afterwards.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using System.Runtime.InteropServices;
using System.Xml;

using MultiBase;
using MultiBase.Configuration;

namespace MultiServer {
  /// <summary>
  /// This class provides access to PDD chassi related data.
  /// </summary>
  [ComVisible(false)]
  public class PDDChassi : DAccessor {
    /// <summary>
    /// The fields below are written only by FillChassiEngineCallback, so they hold the values of
    /// the last row committed by a chassi or engine query on this instance.
    /// </summary>
    private string mDevStage;
    private string mProdClass;
    private string mEqpStr;
    private string mPRU;
    private string mValidDate;
    private int mEcoNo;
    private SortedList mFilterList;
    /// <summary>
    /// Keys are "FPC-"-prefixed (or MPC) codes from EQUIPMENT_STR and the values are always null;
    /// only key membership is used.
    /// </summary>
    private Hashtable mCurrentCodeTable;
    /// <summary>
    /// Keys are "FPC-" plus each code of SUPPRESS_EQUIPMENT_STR; FillVariantFilter deletes any
    /// variant whose code is one of them.
    /// </summary>
    private Hashtable mSuppressCodeTable;
    private Hashtable mSerialFilterTable;
    
    public Hashtable serialFilterTable { get { return mSerialFilterTable; } }
    public SortedList filterList { get { return mFilterList; } }
    public string devStage { get { return mDevStage; } }
    public string prodClass { get { return mProdClass; } }
    public string prodUnit { get { return mPRU; } }
    public string validDate { get { return mValidDate; } }
    public int ecoNo { get { return mEcoNo; } }
    public string equipmentString { get { return mEqpStr; } }
    
    // Constructors
    public PDDChassi(DService service)
    : base(service) {
      this.mFilterList = new SortedList();
      this.mCurrentCodeTable = new Hashtable();
      this.mSuppressCodeTable = new Hashtable();
      this.mSerialFilterTable = new Hashtable();
    }
    
    public string GetChassiXML(string chassiNo) {
      string chassiXml;

      // An empty number returns an empty string without querying.
      if (chassiNo == "") {
        return "";
      }
      
      // The WHERE clause is added to the named query text, and the single ? placeholder is then
      // bound to the parameter added below.
      SetCommandText("PDDChassi.GetChassiQuery", DConnectionMgr.LogicalDatabase.Vehicle);
      AddCommandText("WHERE (CHASSISNO = ?)");
      int chassiNumber;
      // A number that is not an integer is reported with the same 1002 "not found" error as a
      // number with no matching row.
      if (!int.TryParse(chassiNo, out chassiNumber)) {
        throw new ASoapException(service, 1002, "Chassi not found: " + chassiNo);
      }
      parameters.Clear();
      parameters.Add("@ChassiNo", OleDbType.Integer, 80).Value = chassiNumber;
    
      // Attaching the callback here makes the returned row fill the stage, class and code fields
      // that assembleChassi needs. Detaching it right after keeps later queries from overwriting
      // those fields.
      onFillDataSet = new DataRowChangeEventHandler(this.FillChassiEngineCallback);
      chassiXml = GetQueryAsXml("Chassi");
      onFillDataSet = null;

      if (chassiXml == string.Empty) {
        throw new ASoapException(service, 1002, "Chassi not found: " + chassiNo);
      }
    
      return assembleChassi(chassiXml);
    }
   
    /// <summary>
    /// Only the first Table element of the query XML is used. The query must return EQUIPMENT_STR
    /// and CHASSISNO columns, because both nodes are used without a null check. The result is one
    /// Chassi element holding, in order, the row, the filtered variant descriptions, the NSV list,
    /// the local modification list, the FFU parts and the ZZC part.
    /// </summary>
    private string assembleChassi(string chassiXMLString) {
      XmlDocument chassiDoc = new XmlDocument();
      chassiDoc.LoadXml(chassiXMLString);
      XmlNode root = chassiDoc.DocumentElement;
      XmlNode tableNode = root.SelectSingleNode("Table");
      XmlNode eqpNode = tableNode.SelectSingleNode("EQUIPMENT_STR");
      // The raw equipment string is dropped from the output. Its codes are already held in
      // mCurrentCodeTable and mFilterList by the callback.
      tableNode.RemoveChild(eqpNode);

      XmlNode chassiNode = tableNode.SelectSingleNode("CHASSISNO");
      string chassi = chassiNode.InnerText;

      string[] str;
      
      // Convert string end-warranty to date with dash.
      XmlNode endwargNode = tableNode.SelectSingleNode("END_WARRANTY");
      string endwarg;
      string endwargDate;
      if (endwargNode != null) {
        endwarg = endwargNode.InnerText;
        // Only 8-character values are reformatted, for example "YYYYMMDD" becomes "YYYY-MM-DD".
        // Any other length is left as stored.
        if (endwarg.Length == 8) {
          str = new string[] {endwarg.Substring(0, 4), "-", endwarg.Substring(4, 2), "-", endwarg.Substring(6)};
          endwargDate = string.Concat(str);
          endwargNode.InnerText = endwargDate;
        }
      }

      // Convert string assembly date to date with dash.
      XmlNode endAssNode = tableNode.SelectSingleNode("END_ASSEMBLY_DATE");
      string endAss;
      string endAssDate;
      if (endAssNode != null) {
        endAss = endAssNode.InnerText;
        if (endAss.Length == 8) {
          str = new string[] {endAss.Substring(0, 4), "-", endAss.Substring(4, 2), "-", endAss.Substring(6)};
          endAssDate = string.Concat(str);
          endAssNode.InnerText = endAssDate;
        }
      }

      // Check FFU file exists.
      string ffuNo = "";
      string ffuXml1 = "";
      string ffuXml2 = "";
      XmlNode ffuNoNode = tableNode.SelectSingleNode("FFU_NO");
      if (ffuNoNode != null) {
        ffuNo = ffuNoNode.InnerText;
        // getFFUFileDesc returns "" only when its dataset is null, so the single-file query is a
        // fallback for that case only.
        ffuXml1 = this.getFFUFileDesc(ffuNo);
        if (ffuXml1 == "") {
          ffuXml1 = this.getFFUSingleFileDesc(ffuNo);
        }

        // Inject variant FFU.
        ffuXml2 = this.getTILVariantFFU();
      }

      // Check ZZC file exists.
      string zzcNo = "";
      string zzcXml = "";
      XmlNode zzcNode = tableNode.SelectSingleNode("CUST_EQP_BUS");
      if (zzcNode != null) {
        zzcNo = zzcNode.InnerText;
        // An empty CUST_EQP_BUS value skips the ZZC query, leaving zzcXml empty.
        if (zzcNo != string.Empty) {
          zzcXml = this.getZZCFile(zzcNo);
        }
      }

      // Get NSV list.
      SetCommandText("PDDChassi.GetNSVQuery", DConnectionMgr.LogicalDatabase.Chassi);
      parameters.Clear();
      // These follow-up queries bind the chassi number as text, while GetChassiXML binds it as an
      // integer. No callback is attached, so the fields from the main row stay as they are.
      parameters.Add("@ChassiNo", OleDbType.VarChar, 80).Value = chassi;
      string nsvXml = GetQueryAsXml("NSVLIST", "NSV");

      // Get local modification list.
      SetCommandText("PDDChassi.GetLocalModificationQuery", DConnectionMgr.LogicalDatabase.Chassi);
      parameters.Clear();
      parameters.Add("@ChassiNo", OleDbType.VarChar, 80).Value = chassi;
      string localModXml = this.GetQueryAsXml("LOCALMODLIST", "LOCALMOD");

      // Get individual
      string individXml = this.GetFilteredIndividData();

      // The original query string is passed, so DISP_COL lookups can also match the EQUIPMENT_STR
      // column that was removed from tableNode.
      individXml = updateVariant(individXml, chassiXMLString);

      return "<Chassi>" + tableNode.OuterXml + individXml + nsvXml + localModXml + 
        ffuXml1 + ffuXml2 + zzcXml + "</Chassi>"; 
    }

    /// <summary>
    /// Looks the number up first in the engine table, if one is available, and then by the current
    /// engine number of a chassi. individNo is changed only on the chassi path, where it is set to
    /// the found chassi number. A number found nowhere raises error 1002.
    /// </summary>
    public string GetEngineXML(string engineNo, ref string individNo) {
      if (engineNo == "") {
        return "";
      }
      
      // Check engine table exists.
      bool hasEngineTable = false;
      string chassiDataSourcePath;
      // With Access, the engine table counts as present only when a chassi data source path is
      // configured and ChassiIM.mdb exists in that folder. SqlServer always counts as present. Any
      // other connection type goes straight to the chassi search.
      if (DConnectionMgr.instance().connectionType == DConnectionMgr.ConnectionType.Access) {
        chassiDataSourcePath = AServerConfig.instance().ChassiDataSourcePath;
        hasEngineTable = (chassiDataSourcePath != null && chassiDataSourcePath != "" && System.IO.File.Exists(System.IO.Path.Combine(chassiDataSourcePath, "ChassiIM.mdb")));
      }
      else if (DConnectionMgr.instance().connectionType == DConnectionMgr.ConnectionType.SqlServer) {
        hasEngineTable = true;
      }

      // Searchq Engine database table.
      if (hasEngineTable) {
        SetCommandText("PDDChassi.GetEngineQuery", DConnectionMgr.LogicalDatabase.Engine);
        AddCommandText("WHERE (ENGINE_NO = ?)");
        parameters.Clear();
        parameters.Add("@ENGINE_NO", OleDbType.VarChar, 80).Value = engineNo;

        onFillDataSet = new DataRowChangeEventHandler(this.FillChassiEngineCallback);
        string engineXml = GetQueryAsXml("Engine");
        onFillDataSet = null;

        // Get end user from chasse database.
        SetCommandText("PDDChassi.GetEngineEndUserQuery", DConnectionMgr.LogicalDatabase.Chassi);
        parameters.Clear();
        parameters.Add("@ENGINE_NO", OleDbType.VarChar, 80).Value = engineNo;
        string endUserXml = GetQueryAsXml("EndUser");

        // An empty engine result falls through to the chassi search below instead of failing.
        if (engineXml != string.Empty) {
          XmlDocument engineDoc = new XmlDocument();
          engineDoc.LoadXml(engineXml);
          XmlNode root = engineDoc.DocumentElement;
          XmlNode tableNode = root.SelectSingleNode("Table");
          XmlNode eqpNode = tableNode.SelectSingleNode("EQUIPMENT_STR");
          tableNode.RemoveChild(eqpNode);
          
          // Add End user into the 'tableNode'.
          if (endUserXml != string.Empty) {
            XmlDocument endUserDoc = new XmlDocument();
            endUserDoc.LoadXml(endUserXml);
            XmlNode endUserRoot = endUserDoc.DocumentElement;
            // Only the first TEXT value is taken. A non-empty end-user result is expected to
            // contain Table/TEXT.
            XmlNode endUserNode = endUserRoot.SelectSingleNode("Table/TEXT");
            XmlElement ele = engineDoc.CreateElement("EndUser");
            ele.InnerText = endUserNode.InnerText;
            tableNode.AppendChild(ele);
          }

          // The engine row was read with the callback attached, so the variant filter uses that
          // engine's stage, class and codes.
          string individXml = this.GetFilteredIndividData();
          return "<Engine>" + tableNode.OuterXml + individXml + "</Engine>";
        }
      }

      // Search Chassi database table.
      SetCommandText("PDDChassi.GetChassiQuery", DConnectionMgr.LogicalDatabase.Vehicle);
      // The base chassi query is reused with a different WHERE clause, matched on the current
      // engine number.
      AddCommandText("WHERE (CUR_ENG_NO = ?)");
      parameters.Clear();
      parameters.Add("@CUR_ENG_NO", OleDbType.VarChar, 80).Value = engineNo;

      onFillDataSet = new DataRowChangeEventHandler(this.FillChassiEngineCallback);
      string chassiXml = GetQueryAsXml("Chassi");
      onFillDataSet = null;
      if (chassiXml == string.Empty) {
        throw new ASoapException(service, 1002, "Engine not found: " + engineNo);
      }

      // Returns chassi number
      individNo = getChassiNo(chassiXml);

      return assembleChassi(chassiXml);
    }

    /// <summary>
    /// Reads variant descriptions from the Chassi database. GetVariants runs a query of the same
    /// kind against the Catalog database with different parameter names. Both declare their two
    /// parameters with length 1.
    /// </summary>
    public string GetEquipVariants(string devStage, string prodClass) {
      SetCommandText("PDDChassi.GetEquipVariantQuery", DConnectionMgr.LogicalDatabase.Chassi);
      parameters.Clear();
      parameters.Add("@DevStage", OleDbType.VarChar, 1).Value = devStage;
      parameters.Add("@ProdClass", OleDbType.VarChar, 1).Value = prodClass;

      string variantsXml = GetQueryAsXml("Variants", "Description");
      return variantsXml;
    }

    public string GetVariants(string devStage, string prodClass) {
      SetCommandText("PDDChassi.GetVariantQuery", DConnectionMgr.LogicalDatabase.Catalog);
      parameters.Clear();
      parameters.Add("@DEV_STAGE", OleDbType.VarChar, 1).Value = devStage;
      parameters.Add("@PRD_CLS", OleDbType.VarChar, 1).Value = prodClass;

      string variantsXml = GetQueryAsXml("Variants", "Description");
      return variantsXml;
    }

    public string GetEqpDesignsAsXml(string devStage, string prodClass, string variantCode) {
      SetCommandText("PDDChassi.GetFPCVariantQuery", DConnectionMgr.LogicalDatabase.Catalog);
      parameters.Clear();
      parameters.Add("@DevStage", OleDbType.VarChar, 1).Value = devStage;
      parameters.Add("@ProdClass", OleDbType.VarChar, 1).Value = prodClass;
      parameters.Add("@variantCode", OleDbType.VarChar, 80).Value = variantCode;

      string variantsXml = GetQueryAsXml("EquipmentDesigns");
      return variantsXml;
    }

    /// <summary>
    /// The named query must contain the {HIDE_FOR_MULTI_PARAM} placeholder, and it is always
    /// replaced. When hideForMulti is false it is replaced with nothing, so no rows are filtered
    /// out. When it is true, rows flagged hidden are excluded and rows with a null flag are kept.
    /// </summary>
    public string GetCatalogsXml(string serie, string type, bool hideForMulti) {
      SetCommandText("PDDChassi.GetCatalogsQuery", DConnectionMgr.LogicalDatabase.Catalog);
      parameters.Clear();
      parameters.Add("@DEV_STAGE", OleDbType.VarChar, 2).Value = serie;
      parameters.Add("@PRODUCT_CLASS", OleDbType.VarChar, 2).Value = type;

      if (hideForMulti) {
        string hideForMultiParam = "";
        // The boolean literal depends on the server config flag: 0 for SQL Server, FALSE
        // otherwise.
        if (AServerConfig.instance().ConnectTo_SqlServer) {
          hideForMultiParam = " AND ((HIDE_IN_MULTI = 0) OR (HIDE_IN_MULTI is null))";
        }
        else {
          hideForMultiParam = " AND ((HIDE_IN_MULTI = FALSE) OR (HIDE_IN_MULTI is null))";
        }

        ReplaceInCommandText("{HIDE_FOR_MULTI_PARAM}", hideForMultiParam);
      }
      else {
        ReplaceInCommandText("{HIDE_FOR_MULTI_PARAM}", "");
      }

      string catalogsXml = GetQueryAsXml("Catalogs", "Catalog");
      return catalogsXml;
    }

    /// <summary>
    /// Runs the variant query for the current stage and class with FillVariantFilter attached, so
    /// every committed row is checked against the suppress and current code tables while the
    /// dataset fills. It returns the resulting Descriptions XML.
    /// </summary>
    private string GetFilteredIndividData() {
      string variantsXml = "";

      try {
        ASession session = ASession.instance();

        // Get variant list from cache.
        Hashtable variantListCache = session.mMultiSession.variantListCache;
        // Creates an empty cache on the session when none exists yet.
        if (variantListCache == null) { 
          variantListCache = new Hashtable();
          session.mMultiSession.variantListCache = variantListCache;
        }

        string key = mDevStage + ":" + mProdClass + ":" + language;

        SetCommandText("PDDChassi.GetVariantQuery", DConnectionMgr.LogicalDatabase.Chassi);
        parameters.Clear();
        parameters.Add("@DEV_STAGE", OleDbType.VarChar, 1).Value = mDevStage;
        parameters.Add("@PRD_CLS", OleDbType.VarChar, 1).Value = mProdClass;

        onFillDataSet = new DataRowChangeEventHandler(this.FillVariantFilter);
        variantsXml = GetQueryAsXml("Descriptions", "Description");
        onFillDataSet = null;
        return variantsXml;
      }
      catch (Exception ex) {
        throw ex;
      }
    }

#region flat functions

    /// <summary>
    /// Handles row-change events for chassi and engine tables alike, since each column is looked up
    /// by name and skipped when absent. Only Commit actions are used. Each committed row overwrites
    /// the fields, so with several rows the last one wins.
    /// </summary>
    public void FillChassiEngineCallback(object sender, DataRowChangeEventArgs args) {
      if (args.Action != DataRowAction.Commit) {
        return;
      }

      DataTable table = (DataTable)sender;
      int i;
      string str;
      
      if (table.Columns.Contains("DEV_STAGE")) {
        i = table.Columns.IndexOf("DEV_STAGE");
        mDevStage = args.Row.ItemArray[i].ToString();
      }

      if (table.Columns.Contains("PRD_CLS")) {
        i = table.Columns.IndexOf("PRD_CLS");
        mProdClass = args.Row.ItemArray[i].ToString();
      }
      
      if (table.Columns.Contains("PRU")) {
        i = table.Columns.IndexOf("PRU");
        mPRU = args.Row.ItemArray[i].ToString();
      }
      
      if (table.Columns.Contains("VALID_DATE")) {
        i = table.Columns.IndexOf("VALID_DATE");
        mValidDate = args.Row.ItemArray[i].ToString();
      }
      
      if (table.Columns.Contains("HDL_ECONO")) {
        i = table.Columns.IndexOf("HDL_ECONO");
        str = args.Row.ItemArray[i].ToString();
        if (str != string.Empty) {
          // Convert.ToInt32 throws on text that is not numeric. Empty values leave mEcoNo
          // unchanged.
          mEcoNo = Convert.ToInt32(str);
        }
      }
      
      // ECO_NO is read after HDL_ECONO, so if both are non-empty ECO_NO is kept.
      if (table.Columns.Contains("ECO_NO")) {
        i = table.Columns.IndexOf("ECO_NO");
        str = args.Row.ItemArray[i].ToString();
        if (str != string.Empty) {
          mEcoNo = Convert.ToInt32(str);
        }
      }
      
      if (table.Columns.Contains("EQUIPMENT_STR")) {
        i = table.Columns.IndexOf("EQUIPMENT_STR");
        mEqpStr = args.Row.ItemArray[i].ToString();
        string val = "&";
        char[] separator = val.ToCharArray();
        // Codes are split on '&'. For example, "12=A&MPC-3" gives the keys "FPC-12=A" and "MPC-3".
        // The first matches a variant "FPC-12" with design "A" in FillVariantFilter. Indexer
        // assignment lets repeated codes pass without error.
        string[] codes = mEqpStr.Split(separator);
        mCurrentCodeTable.Clear();
        foreach (string code in codes) {
          if (!code.StartsWith("MPC")) {
            mCurrentCodeTable["FPC-" + code] = null;
          }
          else {
            mCurrentCodeTable[code] = null;
          }
        }

        mFilterList.Clear();
        // mFilterList is cleared and then filled by AUtility.ParseEquipmentString. The engine
        // group lookup below reads it by bare code.
        AUtility.ParseEquipmentString(mEqpStr, ref mFilterList);
      }
      
      if (table.Columns.Contains("SUPPRESS_EQUIPMENT_STR")) {
        i = table.Columns.IndexOf("SUPPRESS_EQUIPMENT_STR");
        str = args.Row.ItemArray[i].ToString();
        string val = "&";
        char[] separator = val.ToCharArray();
        string[] codes = str.Split(separator);
        mSuppressCodeTable.Clear();
        foreach (string code in codes) {
          // An empty suppress string still yields one key, "FPC-". The ContainsKey check skips
          // repeated codes, which Add would reject.
          string suppressKey = "FPC-" + code;
          if (!mSuppressCodeTable.ContainsKey(suppressKey)) {
            mSuppressCodeTable.Add(suppressKey, null);
          }
        }
      }

      // Cleared on each committed row, so every key below is added at most once per call and
      // Hashtable.Add never meets a duplicate.
      mSerialFilterTable.Clear();
      if (table.Columns.Contains("PRD_CLS")) {
        i = table.Columns.IndexOf("PRD_CLS");
        mSerialFilterTable.Add("PRD_CLS", args.Row.ItemArray[i].ToString());
      }
      
      if (table.Columns.Contains("PRU")) {
        i = table.Columns.IndexOf("PRU");
        mSerialFilterTable.Add("PRU", args.Row.ItemArray[i].ToString());
      }
      
      if (table.Columns.Contains("CHASSISNO")) {
        i = table.Columns.IndexOf("CHASSISNO");
        mSerialFilterTable.Add("CHASSISNO", args.Row.ItemArray[i].ToString());
      }
      
      if (table.Columns.Contains("ENGINE_NO")) {
        i = table.Columns.IndexOf("ENGINE_NO");
        mSerialFilterTable.Add("ENGINE_NO", args.Row.ItemArray[i].ToString());
      }

      if (table.Columns.Contains("INJECTPMP_NO")) {
        i = table.Columns.IndexOf("INJECTPMP_NO");
        mSerialFilterTable.Add("INJECTPMP_NO", args.Row.ItemArray[i].ToString());
      }

      if (table.Columns.Contains("STEERKEY_NO")) {
        i = table.Columns.IndexOf("STEERKEY_NO");
        mSerialFilterTable.Add("STEERKEY_NO", args.Row.ItemArray[i].ToString());
      }

      // An empty current value falls back to the ORG_ column under the same key. If that column is
      // missing too, the key is left out. The same pattern repeats for engine, gearbox, axle
      // groups and cab.
      if (table.Columns.Contains("STEERGR_NO")) {
        i = table.Columns.IndexOf("STEERGR_NO");
        string value = args.Row.ItemArray[i].ToString();
        if (value != "") { 
          mSerialFilterTable.Add("STEERGR_NO", value);
        }
        else if (table.Columns.Contains("ORG_STEERGR_NO")) {
          i = table.Columns.IndexOf("ORG_STEERGR_NO");
          mSerialFilterTable.Add("STEERGR_NO", args.Row.ItemArray[i].ToString());
        }
      }

      if (table.Columns.Contains("CUR_ENG_NO")) {
        i = table.Columns.IndexOf("CUR_ENG_NO");
        string value = args.Row.ItemArray[i].ToString();
        if (value != "") { 
          mSerialFilterTable.Add("ENG_NO", value);
        }
        else if (table.Columns.Contains("ORG_ENG_NO")) {
          i = table.Columns.IndexOf("ORG_ENG_NO");
          mSerialFilterTable.Add("ENG_NO", args.Row.ItemArray[i].ToString());
        }

      }

      if (table.Columns.Contains("CUR_GEARBX_NO")) {
        i = table.Columns.IndexOf("CUR_GEARBX_NO");
        string value = args.Row.ItemArray[i].ToString();
        if (value != "") { 
          mSerialFilterTable.Add("GEARBX_NO", value);
        }
        else if (table.Columns.Contains("ORG_GEARBX_NO")) {
          i = table.Columns.IndexOf("ORG_GEARBX_NO");
          mSerialFilterTable.Add("GEARBX_NO", args.Row.ItemArray[i].ToString());
        }
      }

      if (table.Columns.Contains("CUR_AXLGR_NO")) {
        i = table.Columns.IndexOf("CUR_AXLGR_NO");
        string value = args.Row.ItemArray[i].ToString();
        if (value != "") { 
          mSerialFilterTable.Add("AXLGR_NO", value);
        }
        else if (table.Columns.Contains("ORG_AXLGR_NO")) {
          i = table.Columns.IndexOf("ORG_AXLGR_NO");
          mSerialFilterTable.Add("AXLGR_NO", args.Row.ItemArray[i].ToString());
        }
      }

      if (table.Columns.Contains("CUR_FRAXLGR_NO")) {
        i = table.Columns.IndexOf("CUR_FRAXLGR_NO");
        string value = args.Row.ItemArray[i].ToString();
        if (value != "") { 
          mSerialFilterTable.Add("FRAXLGR_NO", value);
        }
        else if (table.Columns.Contains("ORG_FRAXLGR_NO")) {
          i = table.Columns.IndexOf("ORG_FRAXLGR_NO");
          mSerialFilterTable.Add("FRAXLGR_NO", args.Row.ItemArray[i].ToString());
        }
      }

      if (table.Columns.Contains("CUR_SND_AXLGR_NO")) {
        i = table.Columns.IndexOf("CUR_SND_AXLGR_NO");
        string value = args.Row.ItemArray[i].ToString();
        if (value != "") { 
          mSerialFilterTable.Add("SND_AXLGR_NO", value);
        }
        else if (table.Columns.Contains("ORG_SND_AXLGR_NO")) {
          i = table.Columns.IndexOf("ORG_SND_AXLGR_NO");
          mSerialFilterTable.Add("SND_AXLGR_NO", args.Row.ItemArray[i].ToString());
        }
      }

      if (table.Columns.Contains("CUR_CAB_NO")) {
        i = table.Columns.IndexOf("CUR_CAB_NO");
        string value = args.Row.ItemArray[i].ToString();
        if (value != "") { 
          mSerialFilterTable.Add("CAB_NO", value);
        }
        else if (table.Columns.Contains("ORG_CAB_NO")) {
          i = table.Columns.IndexOf("ORG_CAB_NO");
          mSerialFilterTable.Add("CAB_NO", args.Row.ItemArray[i].ToString());
        }
      }

      // These four group codes always get an "FPC-" key. The value is the one found in
      // mFilterList, or "" when the code is absent. If this row had no EQUIPMENT_STR, mFilterList
      // still holds an earlier row's entries.
      string[] engGrpCodeArray = {"284", "285", "288", "376"};
      string key;
      foreach (string code in engGrpCodeArray) {
        key = "FPC-" + code;
        if (mFilterList.ContainsKey(code)) {
          mSerialFilterTable.Add(key, mFilterList[code]);
        }
        else {
          mSerialFilterTable.Add(key, "");
        }
      }
    }

    /// <summary>
    /// Returns "" when the first Table element has no CHASSISNO.
    /// </summary>
    private string getChassiNo(string chassiXml) {
      string chassiNo = "";
      XmlDocument chassiDoc = new XmlDocument();
      chassiDoc.LoadXml(chassiXml);
      XmlNode root = chassiDoc.DocumentElement;
      XmlNode chassiNode = root.SelectSingleNode("Table/CHASSISNO");
      if (chassiNode != null) {
        chassiNo = chassiNode.InnerText;
      }

      return chassiNo;
    }

    /// <summary>
    /// Decides row by row whether a committed variant description is kept. Rows bound to the
    /// VEHICLE table are kept untouched so updateVariant can fill them. A suppressed variant is
    /// then deleted. Otherwise the row is kept only if its "Variant=DesignCode" pair is among the
    /// chassi's current codes.
    /// </summary>
    public void FillVariantFilter(object sender, DataRowChangeEventArgs args) {
      if (args.Action != DataRowAction.Commit) {
        return;
      }

      DataTable table = (DataTable)sender;
      int i;

      if (table.Columns.Contains("DISP_TAB") 
      &&  table.Columns.Contains("DISP_COL")) {
        i = table.Columns.IndexOf("DISP_TAB");
        int j = table.Columns.IndexOf("DISP_COL");
        string DISP_TAB = args.Row.ItemArray[i].ToString();
        string DISP_COL = args.Row.ItemArray[j].ToString();
        // This check applies only when both DISP_TAB and DISP_COL columns exist.
        if (DISP_TAB.CompareTo("VEHICLE") == 0) {
          return;
        }
      }
      
      if (table.Columns.Contains("Variant")) {
        i = table.Columns.IndexOf("Variant");
        string variantCode = args.Row.ItemArray[i].ToString();
        // Suppress keys carry the "FPC-" prefix, so they match only Variant values that are
        // written with it.
        if (mSuppressCodeTable.ContainsKey(variantCode)) {
          args.Row.Delete();
          return;
        }
      }

      if (table.Columns.Contains("Variant") 
      &&  table.Columns.Contains("DesignCode")) {
        i = table.Columns.IndexOf("Variant");
        int j = table.Columns.IndexOf("DesignCode");
        // For example, Variant "FPC-12" with DesignCode "A" forms "FPC-12=A". The row survives
        // only if the equipment string contained "12=A".
        string codePair = args.Row.ItemArray[i].ToString() + "=" + args.Row.ItemArray[j].ToString();
        if (!mCurrentCodeTable.ContainsKey(codePair)) {
          args.Row.Delete();
        }
      }
    }
    
    /// <summary>
    /// Fills in the Design of each VEHICLE-bound Description from the chassi XML and returns the
    /// updated variant XML. DISP_COL names an element that is searched for anywhere in the chassi
    /// document, and the first match supplies the value.
    /// </summary>
    private string updateVariant (string variantsXMLString, string chassiXMLString) {
      XmlDocument chassiDoc = new XmlDocument();
      chassiDoc.LoadXml(chassiXMLString);
      XmlNode chassiRoot = chassiDoc.DocumentElement;

      XmlDocument individDoc = new XmlDocument();
      individDoc.LoadXml(variantsXMLString);
      XmlNode root = individDoc.DocumentElement;

      // Get all vehicle desription nodes.
      XmlNodeList descriptionNodes = root.SelectNodes("//Description[DISP_TAB = 'VEHICLE']");
      foreach (XmlNode descriptionNode in descriptionNodes) {
        XmlNode dispcolNode = descriptionNode.SelectSingleNode("DISP_COL");
        // A description without DISP_COL is left as it is.
        if (dispcolNode != null) {
          string dispcol = dispcolNode.InnerText;
          string designValue = null;
          string xpath = "//" + dispcol;
          XmlNode matchedNode = chassiRoot.SelectSingleNode(xpath);
          if (matchedNode != null) {
            designValue = matchedNode.InnerText;
          }
          else {
            // Chassi table does not have this column. Can't calculate, remove it!
            XmlNode parNode = descriptionNode.ParentNode;
            parNode.RemoveChild(descriptionNode);
            continue;
          }

          XmlNode designNode = descriptionNode.SelectSingleNode("Design");
          // A missing Design child is created. An existing one is overwritten, so a design value
          // from the query is replaced by the chassi's value.
          if (designNode == null) {
            XmlNode newNode = individDoc.CreateNode(XmlNodeType.Element, "Design", "");
            newNode.InnerText = designValue;
            descriptionNode.AppendChild(newNode);
          }
          else {
            designNode.InnerText = designValue;
          }
        }
      }

      return individDoc.OuterXml;
    }

    private string getFFUFileDesc(string ffuNo) {
      SetCommandText("PDDChassi.GetFFUFileDescriptions", DConnectionMgr.LogicalDatabase.Catalog);
      parameters.Clear();
      // Returns "" only when the dataset is null. Otherwise FFU_SUB_NO and the service language
      // are passed to PSDDocument.handle_TIL_FILE_Copies before the data is serialised.
      parameters.Add("@FFU_NO", OleDbType.Integer).Value = ffuNo;
      DataSet ds = GetQueryAsDataset("FFU_ITEMS", "FFU_ITEM");
      if (ds == null) {
        return string.Empty;
      }
      else {
         PSDDocument.handle_TIL_FILE_Copies(ds, "FFU_SUB_NO", service.language);
        return ds.GetXml();
      }
    }

    //This is a exception to get file desc of FFU file from TIL_FILE instead of TIL_VARIANT_TIL_MTRX!!!
    private string getFFUSingleFileDesc(string ffuNo) {
      SetCommandText("PDDChassi.GetFFUSingleFileDescription", DConnectionMgr.LogicalDatabase.Catalog);
      parameters.Clear();
      parameters.Add("@FFU_NO", OleDbType.Integer).Value = ffuNo;
      DataSet ds = GetQueryAsDataset("FFU_ITEMS", "FFU_ITEM");
      if (ds == null) {
        return string.Empty;
      }
      else {
        PSDDocument.handle_TIL_FILE_Copies(ds, "FFU_SUB_NO", service.language);
        return ds.GetXml();
      }
    }

    private string getTILVariantFFU() {
      // This query takes no parameters, so which rows survive depends only on the Limit filter
      // below.
      SetCommandText("PDDChassi.GetTILVariantFFU", DConnectionMgr.LogicalDatabase.Catalog);
      parameters.Clear();
      DataSet ds = GetQueryAsDataset("FFU_VARIANT_ITEMS", "FFU_VARIANT_ITEM");
      if (ds == null) {
        return string.Empty;
      }
      else {
        // Here it's not completed because it's too complicated  to use xpath to 
        // delete some nodes dynamically. As effect, extra xml injection results
        // from this FFU might cause errors on client.
        DataTable table = ds.Tables[0];
        DataRowCollection rows = table.Rows;
        foreach (DataRow row in rows) {
          string limit = row["Limit"].ToString();
          // A row is kept only when its Limit is non-empty and is one of the current equipment
          // keys, such as "FPC-12=A".
          if (limit == string.Empty || !mCurrentCodeTable.ContainsKey(limit)) {
            row.Delete();
          }
        }

        // Select() with no arguments returns only rows that are not deleted, so an empty result
        // means every row was filtered out and no XML is added.
        if (table.Select().Length == 0) {
          return "";
        }

        // AcceptChanges removes the deleted rows, so GetXml writes only the kept ones.
        table.AcceptChanges();
        PSDDocument.handle_TIL_FILE_Copies(ds, "FFU_DOCID", service.language);
        return ds.GetXml();
      }
    }

    private string getZZCFile(string zzcNo) {
      SetCommandText("PDDChassi.GetZZC_Document", DConnectionMgr.LogicalDatabase.Catalog);
      parameters.Clear();
      // The ZZC id is bound as text of up to 36 characters, and ZZC_DOCID is the column passed on
      // to the copy handling.
      parameters.Add("@ZZCId", OleDbType.VarChar, 36).Value = zzcNo;
      DataSet ds = GetQueryAsDataset("ZZC_ITEMS", "ZZC_ITEM");
      if (ds == null) {
        return string.Empty;
      }
      else {
        PSDDocument.handle_TIL_FILE_Copies(ds, "ZZC_DOCID", service.language);
        return ds.GetXml();
      }
    }
#endregion

  }
}
