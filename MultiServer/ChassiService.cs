/*
 * Exposes ASP.NET web methods that look up a chassis, an engine, equipment descriptions, equipment
 * designs and catalogs through PDDChassi, and keep the results in the per-user ASession state.
 * GetChassi and GetEngine load an individual and record its stage, class, filter table, equipment
 * string and serial filter data. GetEquipmentDescriptions records only a stage and class, with no
 * individual. useChassi and useIMProduct then copy that loaded state into the use* fields that
 * DService reads when it builds its filter expression, and clear the cached valid sections. A
 * lookup call must therefore come before them for the filter to match the chosen product.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.SessionState;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Runtime.InteropServices;
using MultiBase;
using MFilterMgr;

namespace MultiServer
{
	/// 
	///		Summary description for ChassiService.
	/// 
	public class ChassiService : System.Web.Services.WebService
	{
		#region Constructor

		public ChassiService()
		{
			//CODEGEN: This call is required by the ASP.NET Web Services Designer
			InitializeComponent();
			Global.instance.init();
		}

		#endregion // Constructor

		#region Component Designer generated code

		/// 
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// 
		private void InitializeComponent()
		{
		}

		#endregion
		/// <summary>
		/// Returns the cached XML when the requested number equals the individual already loaded in
		/// the session. Otherwise it fetches the XML through PDDChassi and overwrites the
		/// individual-related session fields, so later filter calls work on this chassis. Session
		/// validation runs outside the try block. ASoapException is rethrown unchanged, and any
		/// other exception becomes a 500 ACdException.
		/// </summary>
		[WebMethod(EnableSession=false)]
		public string GetChassi(string sessionId, String chassiNo)
		{
			AUtility.checkSession(this, sessionId);

			try 
			{
				ASession session = ASession.instance();

				if (session.mMultiSession.individNo == chassiNo)
				{
					return session.mMultiSession.individXml;
				}
				else
				{
					// The old serial filter table is emptied before the DService is built. Because
					// the constructor takes this table from the session, the service sees an empty
					// table during this lookup; the session receives the new table below.
					session.mMultiSession.serialFilterData.Clear();
					DService service = new DService(this, DAccessor.ProductName());
					PDDChassi DDChassi = new PDDChassi(service);
					string chassiXML = DDChassi.GetChassiXML(chassiNo);
					
					// individNo is written together with individXml so the cache check above only
					// returns XML that belongs to that number.
					session.mMultiSession.individNo = chassiNo;
					session.mMultiSession.individXml = chassiXML;
					session.mMultiSession.devStage = DDChassi.devStage;
					session.mMultiSession.prodClass = DDChassi.prodClass;
					session.mMultiSession.filterTable = DDChassi.filterList;
					session.mMultiSession.equipmentString = DDChassi.equipmentString;
					session.mMultiSession.serialFilterData = DDChassi.serialFilterTable;
					session.mMultiSession.prodUnit = DDChassi.prodUnit;
					session.mMultiSession.validDate = DDChassi.validDate;
					session.mMultiSession.ecoNo = DDChassi.ecoNo;

					return chassiXML;
				}
			}
			catch (ASoapException) { throw; }
			catch (Exception ex) {
				throw new ACdException(this, 500, "Unhandled Exception", ex);
			}
		}

		/// <summary>
		/// Works like GetChassi, but looks up by engine number. GetEngineXML can hand back a
		/// chassis number through the ref argument, which starts out as engineNo.
		/// </summary>
		[WebMethod(EnableSession=false)]
		public string GetEngine(string sessionId, string engineNo)
		{
			AUtility.checkSession(this, sessionId);

			try 
			{
				ASession session = ASession.instance();

				if (session.mMultiSession.individNo == engineNo)
				{
					return session.mMultiSession.individXml;
				}
				else
				{
					session.mMultiSession.serialFilterData.Clear();
					DService service = new DService(this, DAccessor.ProductName());
					PDDChassi DDChassi = new PDDChassi(service);

					string mChassiNo = engineNo;
					string engineXML = DDChassi.GetEngineXML(engineNo, ref mChassiNo);
					
					// The session stores the number returned through the ref argument. A repeated
					// call with the same engine number therefore hits the cache only when that
					// number still equals engineNo, while a later GetChassi for the returned
					// number does hit it.
					session.mMultiSession.individNo = mChassiNo;
					session.mMultiSession.individXml = engineXML;
					session.mMultiSession.devStage = DDChassi.devStage;
					session.mMultiSession.prodClass = DDChassi.prodClass;
					session.mMultiSession.filterTable = DDChassi.filterList;
					session.mMultiSession.equipmentString = DDChassi.equipmentString;
					session.mMultiSession.serialFilterData = DDChassi.serialFilterTable;
					session.mMultiSession.ecoNo = DDChassi.ecoNo;
					// The production unit is derived from the serial filter data just stored,
					// rather than read from PDDChassi as GetChassi does.
					PDASerNoMatcher matcher = new PDASerNoMatcher();
					session.mMultiSession.prodUnit = matcher.GetEnginePRU(session.mMultiSession.serialFilterData);

					return engineXML;
				}
			}
			catch (ASoapException) { throw; }
			catch (Exception ex) {
				throw new ACdException(this, 500, "Unhandled Exception", ex);
			}
		}

		/// <summary>
		/// Caches description XML per stage, class and user language in equipmentDescriptions; e.g.
		/// devStage "3", prodClass "t" and userLang "en-gb" give the key "3T_EN-GB". Unlike
		/// GetChassi, every exception in the try block, ASoapException included, is wrapped as a
		/// 500.
		/// </summary>
		[WebMethod(EnableSession = false)]
		public string GetEquipmentDescriptions(string sessionId, string devStage, string prodClass)
		{
			AUtility.checkSession(this, sessionId);

			try
			{
				ASession session = ASession.instance();
				// Clearing individNo makes a following useChassi or useIMProduct take the branch
				// that derives the filter from devStage and prodClass.
				session.mMultiSession.individNo = "";
				session.mMultiSession.devStage = devStage;
				session.mMultiSession.prodClass = prodClass;

				string devStageKey = devStage + prodClass.ToUpper();
				string equipDescriptions = string.Empty;

				DService service = new DService(this, DAccessor.ProductName());

				PDDChassi DDChassi = new PDDChassi(service);

				string keyId = devStageKey + "_" + session.userLang.ToUpper();

				if (session.mMultiSession.equipmentDescriptions.ContainsKey(keyId))
				{
					int index = session.mMultiSession.equipmentDescriptions.IndexOfKey(keyId);
					equipDescriptions = session.mMultiSession.equipmentDescriptions.GetByIndex(index).ToString();
				}
				else
				{
					equipDescriptions =DDChassi.GetEquipVariants(devStage, prodClass);
					
					session.mMultiSession.equipmentDescriptions.Add(keyId, equipDescriptions);
				}

				return equipDescriptions;
			}
			catch (Exception ex)
			{
				throw new ACdException(this, 500, "Unhandled Exception", ex);
			}
		}

		/// <summary>
		/// Returns catalog XML for a series and type straight from PDDChassi, without reading or
		/// changing session state.
		/// </summary>
		[WebMethod(EnableSession = false)]
		public string GetCatalogs(string sessionId, string serie, string type)
		{
			AUtility.checkSession(this, sessionId);
			try
			{
				
				DService service = new DService(this, DAccessor.ProductName());
				PDDChassi ChassiData = new PDDChassi(service);

				string strXML = ChassiData.GetCatalogsXml(serie,type,true);

				return strXML;
				
			}
			catch (ASoapException) { throw; }
			catch (Exception ex)
			{
				throw new ACdException(this, 500, "Unhandled Exception", ex);
			}
		}
		
		/// <summary>
		/// Caches design XML per stage, class, language and variant code. An empty user language
		/// falls back to "sv-se" for the key only, so devStage "3", prodClass "b" and variant "X1"
		/// give "3B_SV-SE_X1". The language never reaches GetEqpDesignsAsXml, which receives only
		/// stage, class and variant.
		/// </summary>
		[WebMethod(EnableSession=false)]		
		public string GetEquipmentDesigns(string sessionId, string devStage, string prodClass, string variantCode)
		{
			AUtility.checkSession(this, sessionId);

			try
			{
				ASession session = ASession.instance();

				string devStageKey = devStage + prodClass.ToUpper();
				string eqpDesignXML = string.Empty;
				string equipDesigns = string.Empty;
				string langKey = session.userLang;

				if (langKey == "") langKey = "sv-se";

				DService service = new DService(this, DAccessor.ProductName());

				PDDChassi DDChassi = new PDDChassi(service);

				string keyId = devStageKey + "_" + langKey.ToUpper() + "_" + variantCode;

				if (session.mMultiSession.equipmentDesigns.ContainsKey(keyId))
				{
					int index = session.mMultiSession.equipmentDesigns.IndexOfKey(keyId);
					equipDesigns = session.mMultiSession.equipmentDesigns.GetByIndex(index).ToString();
				}
				else
				{
					equipDesigns = DDChassi.GetEqpDesignsAsXml(devStage, prodClass, variantCode);
					
					session.mMultiSession.equipmentDesigns.Add(keyId, equipDesigns);
				}

				return equipDesigns;
			}
			catch (Exception ex)
			{
				throw new ACdException(this, 500, "Unhandled Exception", ex);
			}
		}

		/// <summary>
		/// Applies the loaded product to the use* session fields. An allChassi value of "true", in
		/// any letter case, clears them so no filter applies; any other value copies the current
		/// individual, or the current stage and class. A null allChassi throws inside the try block
		/// and surfaces as a 500 ACdException.
		/// </summary>
		[WebMethod(EnableSession=false)]
		public void useChassi(string sessionId, string allChassi, string catalogId)
		{
			AUtility.checkSession(this, sessionId);

			try 
			{
				
				bool allChassiFlag = ( allChassi.ToLower().CompareTo("true")==0 );

				ASession session = ASession.instance();

				// The catalog and per-subsystem section caches were built for the previous filter,
				// so they are cleared and makeValidSectionTable recomputes them on demand.
				// validSections can return null for a subsystem, hence the checks.
				session.mMultiSession.validCatalogSections.Clear();
				session.mMultiSession.useCatalogueId = catalogId;
				

				Hashtable mSubValidselection = null;

				mSubValidselection = session.mMultiSession.validSections(DAccessor.PartSectionName());
				if (mSubValidselection != null)
					mSubValidselection.Clear();

				mSubValidselection = session.mMultiSession.validSections(DAccessor.StandardTimeName());
				if (mSubValidselection != null)
					mSubValidselection.Clear();

				mSubValidselection = session.mMultiSession.validSections(DAccessor.MenuPricingName());
				if (mSubValidselection != null)
					mSubValidselection.Clear();

				mSubValidselection = session.mMultiSession.validSections(DAccessor.TechInfoName());
				if (mSubValidselection != null)
					mSubValidselection.Clear();

				mSubValidselection = session.mMultiSession.validSections(DAccessor.WSMHandbookName());
				if (mSubValidselection != null)
					mSubValidselection.Clear();

				mSubValidselection = session.mMultiSession.validSections(DAccessor.ServiceHandbookName());
				if (mSubValidselection != null)
					mSubValidselection.Clear();

				if (allChassiFlag)
				{
					session.mMultiSession.useIndividNo = string.Empty;
					session.mMultiSession.useDevStage = string.Empty;
					session.mMultiSession.useProdClass = string.Empty;
					session.mMultiSession.useFilterTable = new SortedList();
					session.mMultiSession.useEqpString = string.Empty;
				}
				else 
				{
					// With no individual loaded, a two-term filter is built from the stage and
					// class set by GetEquipmentDescriptions.
					if (session.mMultiSession.individNo == "") 
					{
						session.mMultiSession.useIndividNo = string.Empty;
						session.mMultiSession.useDevStage = session.mMultiSession.devStage;
						string tmpDev = session.mMultiSession.devStage;
						session.mMultiSession.useProdClass = session.mMultiSession.prodClass;
						string tmpClass = session.mMultiSession.prodClass.ToUpper();

						string newTmpProdClass;
						// Product class T maps to A, B stays B, E maps to F, and any other class
						// becomes the wildcard "*".
						switch (tmpClass)
						{
							case "T":
								newTmpProdClass = "A";
								break;
							case "B":
								newTmpProdClass = "B";
								break;
							case "E":
								newTmpProdClass = "F";
								break;
							default:
								newTmpProdClass = "*";
								break;
						}

						// The numeric stage becomes a letter by adding 64, so "1" gives 'A' and
						// "3" gives 'C'. A non-numeric stage throws FormatException, which is
						// reported as a 500.
						int tmpInt = Int32.Parse(tmpDev);
						int tmpInt2 = tmpInt + 64;
						string newTmpDev = Convert.ToChar(tmpInt2).ToString();

						// filterTable is cleared and refilled in place, and useFilterTable then
						// refers to the same SortedList, so both change together until one is
						// replaced. With class "T" and stage "3" the equipment string becomes
						// "1=A&1323=C".
						session.mMultiSession.filterTable.Clear();
						session.mMultiSession.filterTable.Add("1", newTmpProdClass);
						session.mMultiSession.filterTable.Add("1323", newTmpDev);

						session.mMultiSession.useFilterTable = session.mMultiSession.filterTable;
						session.mMultiSession.useEqpString = "1=" + newTmpProdClass + "&1323=" + newTmpDev;
					} 

					else
					{
						// An individual is loaded, so the filter table and equipment string stored
						// by GetChassi or GetEngine are used as they are.
						session.mMultiSession.useIndividNo = session.mMultiSession.individNo;
						session.mMultiSession.useDevStage = session.mMultiSession.devStage;
						session.mMultiSession.useProdClass = session.mMultiSession.prodClass;
						session.mMultiSession.useFilterTable = session.mMultiSession.filterTable;
						session.mMultiSession.useEqpString = session.mMultiSession.equipmentString;
					}
				}
			}
			catch (Exception ex) {
				throw new ACdException(this, 500, "Unhandled Exception", ex);
			}
		}

		/// <summary>
		/// Clears the cached valid sections and applies the current product selection to the session. Function for international market.
		/// </summary>
		/// <param name="sessionId"></param>
		/// <param name="catalogId"></param>
		[WebMethod(EnableSession=false)]
		public void useIMProduct(string sessionId, string catalogId)
		{
			AUtility.checkSession(this, sessionId);

			try 
			{
				ASession session = ASession.instance();
				// Same cache reset as useChassi, but there is no all-chassis option, so the use*
				// fields always come from the current selection.
				session.mMultiSession.validCatalogSections.Clear();
				session.mMultiSession.useCatalogueId = catalogId;

				Hashtable mSubValidselection = null;

				mSubValidselection = session.mMultiSession.validSections(DAccessor.PartSectionName());
				if (mSubValidselection != null)
					mSubValidselection.Clear();

				mSubValidselection = session.mMultiSession.validSections(DAccessor.StandardTimeName());
				if (mSubValidselection != null)
					mSubValidselection.Clear();

				mSubValidselection = session.mMultiSession.validSections(DAccessor.MenuPricingName());
				if (mSubValidselection != null)
					mSubValidselection.Clear();

				mSubValidselection = session.mMultiSession.validSections(DAccessor.TechInfoName());
				if (mSubValidselection != null)
					mSubValidselection.Clear();

				mSubValidselection = session.mMultiSession.validSections(DAccessor.WSMHandbookName());
				if (mSubValidselection != null)
					mSubValidselection.Clear();

				mSubValidselection = session.mMultiSession.validSections(DAccessor.ServiceHandbookName());
				if (mSubValidselection != null)
					mSubValidselection.Clear();

				// no individual selected, derive the filter from development stage and product class.
				if (session.mMultiSession.individNo == "") 
				{					
					session.mMultiSession.useIndividNo = string.Empty;
					session.mMultiSession.useDevStage = session.mMultiSession.devStage;
					string tmpDev = session.mMultiSession.devStage;
					session.mMultiSession.useProdClass = session.mMultiSession.prodClass;
					string tmpClass = session.mMultiSession.prodClass.ToUpper();

					string newTmpProdClass;
					// Same class mapping and stage-to-letter conversion as useChassi; e.g. class
					// "E" and stage "2" give "1=F&1323=B". A non-numeric stage surfaces as a 500.
					switch (tmpClass)
					{
						case "T":
							newTmpProdClass = "A";
							break;
						case "B":
							newTmpProdClass = "B";
							break;
						case "E":
							newTmpProdClass = "F";
							break;
						default:
							newTmpProdClass = "*";
							break;
					}

					int tmpInt = Int32.Parse(tmpDev);
					int tmpInt2 = tmpInt + 64;
					string newTmpDev = Convert.ToChar(tmpInt2).ToString();

					session.mMultiSession.filterTable.Clear();
					session.mMultiSession.filterTable.Add("1", newTmpProdClass);
					session.mMultiSession.filterTable.Add("1323", newTmpDev);

					session.mMultiSession.useFilterTable = session.mMultiSession.filterTable;
					session.mMultiSession.useEqpString = "1=" + newTmpProdClass + "&1323=" + newTmpDev;
	
				}
				else
				{
					session.mMultiSession.useIndividNo = session.mMultiSession.individNo;
					session.mMultiSession.useDevStage = session.mMultiSession.devStage;
					session.mMultiSession.useProdClass = session.mMultiSession.prodClass;
					session.mMultiSession.useFilterTable = session.mMultiSession.filterTable;
					session.mMultiSession.useEqpString = session.mMultiSession.equipmentString;
				}
			}
			catch (Exception ex) {
				throw new ACdException(this, 500, "Unhandled Exception", ex);
			}
		}
	}
}
