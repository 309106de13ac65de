/*
 * Holds one chassi's assembled data as plain values that callers set and read: identifiers and
 * XML, stage and class, catalogue id, equipment string, filter collections, production unit and
 * validity date. Every member is a get/set property over a private field, with no validation, no
 * derived values and no calls to other classes.
 */
using System.Collections;

namespace MultiServer {
  /// <summary>
  /// Thie is the data assembly class of PDD chassi.
  /// This class will not extend DAccessor class since many information
  /// of chassi will be assembled in one program by calling its member classes.
  /// </summary>
  public class PDAChassi {
    /// <summary>
    /// String fields start as empty strings, so a property that was never set reads back as ""
    /// rather than null.
    /// </summary>
    private string mIndividNo = "";
    private string mIndividXml = "";
    private string mDevStage = "";
    private string mProdClass = "";
    private string mCatalogueId = "";
    /// <summary>
    /// Each instance creates its own collections. The getters return that same instance, so callers
    /// that change it change this object. A setter replaces the reference and accepts any value,
    /// including null.
    /// </summary>
    private SortedList mFilterTable = new SortedList();
    private string mEquipmentString = "";
    private Hashtable mSerialFilterData = new Hashtable();
    private string mProdUnit = "";
    private string mValidDate = "";
    
#region Accessors
    public string IndividNo {
      get { return this.mIndividNo; }
      set { this.mIndividNo = value; }
    }

    public string IndividXml {
      get { return this.mIndividXml; }
      set { this.mIndividXml = value; }
    }
    
    public string DevStage {
      get { return this.mDevStage; }
      set { this.mDevStage = value; }
    }

    public string ProdClass {
      get { return this.mProdClass; }
      set { this.mProdClass = value; }
    }

    public string CatalogueId {
      get { return this.mCatalogueId; }
      set { this.mCatalogueId = value; }
    }

    public SortedList FilterTable {
      get { return this.mFilterTable; }
      set { this.mFilterTable = value; }
    }

    public string EquipmentString {
      get { return this.mEquipmentString; }
      set { this.mEquipmentString = value; }
    }

    public Hashtable SerialFilterData {
      get { return this.mSerialFilterData; }
      set { this.mSerialFilterData = value; }
    }
    
    public string ProdUnit {
      get { return this.mProdUnit; }
      set { this.mProdUnit = value; }
    }

    public string ValidDate {
      get { return this.mValidDate; }
      set { this.mValidDate = value; }
    }
#endregion
  }
}
