/*
 * Parses an XML string into either a chassis record or an engine record, chosen by the name of the
 * document element. A caller sets xml, calls Read, then takes the result from chassi or engine.
 * Each scalar field is copied from the text of a same-named child of a Table element under the
 * root, and a missing element leaves its field null. Description elements found anywhere in the
 * document become Description objects appended to the record's list. The per-type readers wrap any
 * failure in an ASoapException with code 500, but parse errors raised by Read itself propagate
 * unwrapped.
 */
using System;
using System.Collections;
using System.Xml;

namespace MultiServer 
{
	/// <summary>
	/// Holds the most recently parsed record; chassi and engine are separate slots, and a Read
	/// whose root matches one type never clears the other.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class PDXReader
	{
		/// <summary>
		/// Flat engine record in which every scalar is kept as raw text with no type conversion, so
		/// dates, powers and codes reach callers exactly as they appeared in the XML.
		/// </summary>
		[System.Runtime.InteropServices.ComVisible(false)]
		public class Engine
		{
			/// <summary>
			/// Each field stays null unless ReadEngine finds the matching Table child; an element
			/// that is present but empty yields "" rather than null, so callers must check both
			/// cases.
			/// </summary>
			public string mEngine_no;
			public string mDescr;
			public string mDev_stage;
			public string mPrd_cls;
			public string mDevprddescr;
			public string mOrder_cust;
			public string mDel_dat;
			public string mIn_use_dat;
			public string mWarr_dat;
			public string mMount_per;
			public string mCurve;
			public string mPowerkw;
			public string mPowerhp;
			public string mTurbokw;
			public string mTurbohp;
			public string mRpm;
			public string mSpeed_drop;
			public string mEngine_base;
			public string mEngine_type;
			public string mPower_cde;
			public string mIm_cde;
			public string mVariant_im;
			public string mPump_cde;
			public string mWarr_cde;
			public string mWarr_cde_text;
			public string mWarr_per;
			public string mWarr_del;
			public string mClass_cde;
			public string mCatalogue_no;
			public string mCreated_by;
			public string mPower_std_text;
			public string mPower_inf_text;
			public string mInst_text;
			public string mTimestamp;
			public string mChuser;
			public string mNation_cde;
			/// <summary>
			/// From here on, ReadEngine looks up mixed-case element names such as Inv_date and
			/// Distr_name1 rather than upper-case ones; XPath name matching is case-sensitive, so
			/// INV_DATE would not fill this field.
			/// </summary>
			public string mInv_date;
			public string mOrder_no_cust;
			public string mOrder_no_fact;
			public string mOrder_type;
			public string mDistr_nation_cde;
			public string mDistr_name1;
			public string mDistr_name2;
			public string mDistr_name3;
			public string mDistr_name4;
			public string mDistr_name5;
			public string mDistr_no;
			public string mClass_id;
			public string mTvc_no;
			public string mTvc_dat;
			public string mEco_no;
			public string mClass_soc;
			public string mInst_cde;
			public string mInst_name;
			public string mInst_no;
			public string mOrder_cust_name;
			public string mCustomerInfo;
			/// <summary>
			/// Created empty with the record so AddDescriptions can append to it directly; it stays
			/// empty when the document has no Description elements.
			/// </summary>
			public ArrayList mDescriptions = new ArrayList();
		}

		/// <summary>
		/// Flat chassis record filled by ReadChassi, with text values plus two lists and one
		/// accumulated string.
		/// </summary>
		[System.Runtime.InteropServices.ComVisible(false)]
		public class Chassi
		{
			/// <summary>
			/// Like the engine fields, each string is null when its Table child is missing and ""
			/// when the element is present but empty.
			/// </summary>
			public string mChassisno;
			public string mPrd_cls;
			public string mDev_stage;
			public string mPru;
			public string mNation_cde;
			public string mOrg_axlgr_no;
			public string mCur_axlgr_no;
			public string mOrg_gearbx_no;
			public string mCur_gearbx_no;
			public string mOrg_cab_no;
			public string mCur_cab_no;
			public string mOrg_eng_no;
			public string mCur_eng_no;
			public string mInjectpmp_no;
			public string mSteerkey_no;
			public string mHdl_econo;
			public string mChassi_type;
			public string mOrderno;
			public string mInv_imp_no;
			public string mDel_imp_no;
			public string mDel_mode;
			public string mFact_warr;
			public string mValid_date;
			public string mInv_date;
			public string mGtw_in_ton;
			public string mVin;
			public string mStatus;
			public string mOrg_aircl_suppl;
			public string mCur_aircl_suppl;
			public string mOrg_gearbx_type;
			public string mCur_gearbx_type;
			public string mOrg_axlgr_type;
			public string mCur_axlgr_type;
			public string mOrg_axlgr_ratio;
			public string mCur_axlgr_ratio;
			public string mOrg_alt_manufact;
			public string mCur_alt_manufact;
			public string mOrg_alt_charge;
			public string mCur_alt_charge;
			public string mOrg_eng_type;
			public string mCur_eng_type;
			public string mOrg_eng_desc;
			public string mCur_eng_desc;
			public string mOrg_ext_bodybuild;
			public string mCur_ext_bodybuild;
			public string mOrder_type;
			public string mDel_date;
			public string mOrg_snd_axlgr_no;
			public string mCur_snd_axlgr_no;
			public string mOrg_fraxlgr_no;
			public string mCur_fraxlgr_no;
			public string mSteergr_no;
			public string mDealer_no;
			public string mVeh_type;
			public string mBodywork;
			public string mBodyType;
			public string mOperation;
			public string mFfu_no;
			public string mAxlgr_snd_type;
			public string mFraxlgr_type;
			public string mOrg_steergr_no;
			public string mCur_fth_wheel_no;
			public string mExt_bodybuild_no;
			public string mOrg_fth_wheel_no;
			public string mEnd_warranty;
			public string mCust_eqp_bus;
			/// <summary>
			/// One string per LOC_MOD_TEXT element in document order; empty elements still add an
			/// entry, which makes HasAdjustments return true.
			/// </summary>
			public ArrayList mLocalMod = new ArrayList();
			public ArrayList mDescriptions = new ArrayList();
			/// <summary>
			/// Built by appending each NSVINFO text followed by a space, so texts "A" and "B" give
			/// "A B "; it stays null when no NSVINFO element exists.
			/// </summary>
			public string mNsvInfo;
			public string mEnd_assembly_date;
			/// <summary>
			/// Returns true as soon as one of four indicators is set, checked in order: any
			/// local-modification entry, HDL_ECONO that is neither empty nor "0", FFU_NO under the
			/// same rule, or any non-empty CUST_EQP_BUS. For example, with no local mods,
			/// mHdl_econo "0", mFfu_no null and mCust_eqp_bus "0", the result is true, because the
			/// "0" exclusion does not apply to the last field.
			/// </summary>
			[System.Runtime.InteropServices.ComVisible(false)]
			public bool HasAdjustments() 
			{
				if (mLocalMod != null && mLocalMod.Count > 0) 
				{
					return true;
				}
				// Only the exact string "0" is excluded, so "00" or " 0" count as an adjustment.
				if (mHdl_econo != null && mHdl_econo != String.Empty && mHdl_econo != "0") 
				{
					return true;
				}
				if (mFfu_no != null && mFfu_no != String.Empty && mFfu_no != "0") 
				{
					return true;
				}
				// Unlike the two checks above, a value of "0" here still counts.
				if (mCust_eqp_bus != null && mCust_eqp_bus != String.Empty) 
				{
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// One Description row as read by AddDescriptions; string fields stay null when their child
		/// element is absent.
		/// </summary>
		[System.Runtime.InteropServices.ComVisible(false)]
		public class Description
		{
			public string mDesign;
			public string mEquipment;
			public string mVariant;
			public string mMaingroup;
			public string mDesigncode;
			/// <summary>
			/// True only when the Detail text is exactly "Y"; "y", "Yes" or a missing element all
			/// leave it false.
			/// </summary>
			public bool mDetail;
			public string mDisp_tab;
			public string mDisp_col;
		}
		/// <summary>
		/// Raw XML that Read parses; it must be set before Read, because a null string makes the
		/// StringReader constructor throw.
		/// </summary>
		private string mXml;
		private bool mIsChassi;
		/// <summary>
		/// Replaced by a new object on every ReadChassi call; it stays null until a document with a
		/// Chassi root has been read.
		/// </summary>
		private PDXReader.Chassi mChassi;
		private PDXReader.Engine mEngine;

		#region properties
		public string xml 
		{
			set { mXml = value; }
		}
		public bool isChassi 
		{
			set { mIsChassi = value; }
		}
		/// <summary>
		/// Returns null if no Chassi document has been read. After reading an Engine document on
		/// the same instance, it still returns the chassis from the earlier Read.
		/// </summary>
		public PDXReader.Chassi chassi 
		{
			get { return mChassi; }
		}
		/// <summary>
		/// Returns null if no Engine document has been read, with the same carry-over behaviour as
		/// chassi.
		/// </summary>
		public PDXReader.Engine engine 
		{
			get{ return mEngine; }
		}

		#endregion
	
		public PDXReader()
		{
		}
		/// <summary>
		/// Loads mXml into a DOM and dispatches on the root element name; XmlDocument.Load throws
		/// XmlException on malformed input before any record is touched.
		/// </summary>
		public void Read()
		{
			System.IO.StringReader sr = new System.IO.StringReader(mXml);
			XmlDocument doc = new XmlDocument();
			// With no resolver, the document loader does not fetch external DTDs or entities named
			// in the XML.
			doc.XmlResolver = null;
			doc.Load(sr);

			XmlNode root = doc.DocumentElement;
			// Name comparison is exact and case-sensitive; a root named "chassi" or anything other
			// than the two names returns silently with both records unchanged.
			if (root.Name == "Chassi") 
			{
				ReadChassi(root);
			}
			else 
			{
				if (root.Name == "Engine") 
				{
					ReadEngine(root);
				}
			}
			sr.Close();
		}

		/// <summary>
		/// The new Engine is assigned before any field is read, so if a lookup throws, the engine
		/// property already exposes a partly filled record.
		/// </summary>
		private void ReadEngine(XmlNode root)
		{
			XmlNode node = null;
			try
			{
				mEngine = new PDXReader.Engine();

				// "Table/ENGINE_NO" matches ENGINE_NO children of every Table child of the root,
				// and SelectSingleNode takes the first in document order. With several Table
				// elements, different fields can therefore come from different tables.
				node = root.SelectSingleNode("Table/ENGINE_NO");
				if (node != null)
				{
					// InnerText joins the text of all descendants, so nested markup inside the
					// element is flattened into one string.
					mEngine.mEngine_no = node.InnerText;
				}
				node = root.SelectSingleNode("Table/DESCR");
				if (node != null)
				{
					mEngine.mDescr = node.InnerText;
				}
				node = root.SelectSingleNode("Table/DEV_STAGE");
				if (node != null)
				{
					mEngine.mDev_stage = node.InnerText;
				}
				node = root.SelectSingleNode("Table/PRD_CLS");
				if (node != null)
				{
					mEngine.mPrd_cls = node.InnerText;
				}
				node = root.SelectSingleNode("Table/DEVPRDDESCR");
				if (node != null)
				{
					mEngine.mDevprddescr = node.InnerText;
				}
				node = root.SelectSingleNode("Table/ORDER_CUST");
				if (node != null)
				{
					mEngine.mOrder_cust = node.InnerText;
				}
				node = root.SelectSingleNode("Table/DEL_DAT");
				if (node != null)
				{
					mEngine.mDel_dat = node.InnerText;
				}
				node = root.SelectSingleNode("Table/IN_USE_DAT");
				if (node != null)
				{
					mEngine.mIn_use_dat = node.InnerText;
				}
				node = root.SelectSingleNode("Table/WARR_DAT");
				if (node != null)
				{
					mEngine.mWarr_dat = node.InnerText;
				}
				node = root.SelectSingleNode("Table/MOUNT_PER");
				if (node != null)
				{
					mEngine.mMount_per = node.InnerText;
				}
				node = root.SelectSingleNode("Table/CURVE");
				if (node != null)
				{
					mEngine.mCurve = node.InnerText;
				}
				node = root.SelectSingleNode("Table/POWERKW");
				if (node != null)
				{
					mEngine.mPowerkw = node.InnerText;
				}
				node = root.SelectSingleNode("Table/POWERHP");
				if (node != null)
				{
					mEngine.mPowerhp = node.InnerText;
				}
				node = root.SelectSingleNode("Table/TURBOKW");
				if (node != null)
				{
					mEngine.mTurbokw = node.InnerText;
				}
				node = root.SelectSingleNode("Table/TURBOHP");
				if (node != null)
				{
					mEngine.mTurbohp = node.InnerText;
				}
				node = root.SelectSingleNode("Table/RPM");
				if (node != null)
				{
					mEngine.mRpm = node.InnerText;
				}
				node = root.SelectSingleNode("Table/SPEED_DROP");
				if (node != null)
				{
					mEngine.mSpeed_drop = node.InnerText;
				}
				node = root.SelectSingleNode("Table/ENGINE_BASE");
				if (node != null)
				{
					mEngine.mEngine_base = node.InnerText;
				}
				node = root.SelectSingleNode("Table/ENGINE_TYPE");
				if (node != null)
				{
					mEngine.mEngine_type = node.InnerText;
				}
				node = root.SelectSingleNode("Table/POWER_CDE");
				if (node != null)
				{
					mEngine.mPower_cde = node.InnerText;
				}
				node = root.SelectSingleNode("Table/IM_CDE");
				if (node != null)
				{
					mEngine.mIm_cde = node.InnerText;
				}
				node = root.SelectSingleNode("Table/VARIANT_IM");
				if (node != null)
				{
					mEngine.mVariant_im = node.InnerText;
				}
				node = root.SelectSingleNode("Table/PUMP_CDE");
				if (node != null)
				{
					mEngine.mPump_cde = node.InnerText;
				}
				node = root.SelectSingleNode("Table/CLASS_ID");
				if (node != null)
				{
					mEngine.mClass_id = node.InnerText;
				}
				node = root.SelectSingleNode("Table/TVC_NO");
				if (node != null)
				{
					mEngine.mTvc_no = node.InnerText;
				}
				node = root.SelectSingleNode("Table/TVC_DAT");
				if (node != null)
				{
					mEngine.mTvc_dat = node.InnerText;
				}
				node = root.SelectSingleNode("Table/WARR_CDE");
				if (node != null)
				{
					mEngine.mWarr_cde = node.InnerText;
				}
				node = root.SelectSingleNode("Table/WARR_CDE_TEXT");
				if (node != null)
				{
					mEngine.mWarr_cde_text = node.InnerText;
				}
				node = root.SelectSingleNode("Table/WARR_PER");
				if (node != null)
				{
					mEngine.mWarr_per = node.InnerText;
				}
				node = root.SelectSingleNode("Table/WARR_DEL");
				if (node != null)
				{
					mEngine.mWarr_del = node.InnerText;
				}
				node = root.SelectSingleNode("Table/CLASS_CDE");
				if (node != null)
				{
					mEngine.mClass_cde = node.InnerText;
				}
				node = root.SelectSingleNode("Table/CATALOGUE_NO");
				if (node != null)
				{
					mEngine.mCatalogue_no = node.InnerText;
				}
				node = root.SelectSingleNode("Table/ECO_NO");
				if (node != null)
				{
					mEngine.mEco_no = node.InnerText;
				}
				node = root.SelectSingleNode("Table/CREATED_BY");
				if (node != null)
				{
					mEngine.mCreated_by = node.InnerText;
				}
				node = root.SelectSingleNode("Table/POWER_STD_TEXT");
				if (node != null)
				{
					mEngine.mPower_std_text = node.InnerText;
				}
				node = root.SelectSingleNode("Table/POWER_INF_TEXT");
				if (node != null)
				{
					mEngine.mPower_inf_text = node.InnerText;
				}
				node = root.SelectSingleNode("Table/INST_TEXT");
				if (node != null)
				{
					mEngine.mInst_text = node.InnerText;
				}
				node = root.SelectSingleNode("Table/TIMESTAMP");
				if (node != null)
				{
					mEngine.mTimestamp = node.InnerText;
				}
				node = root.SelectSingleNode("Table/CHUSER");
				if (node != null)
				{
					mEngine.mChuser = node.InnerText;
				}
				node = root.SelectSingleNode("Table/NATION_CDE");
				if (node != null)
				{
					mEngine.mNation_cde = node.InnerText;
				}
				// Element names switch to mixed case from this lookup onward; see the field
				// comment for mInv_date.
				node = root.SelectSingleNode("Table/Inv_date");
				if (node != null)
				{
					mEngine.mInv_date = node.InnerText;
				}
				node = root.SelectSingleNode("Table/Class_soc");
				if (node != null)
				{
					mEngine.mClass_soc = node.InnerText;
				}
				node = root.SelectSingleNode("Table/Inst_cde");
				if (node != null)
				{
					mEngine.mInst_cde = node.InnerText;
				}
				node = root.SelectSingleNode("Table/Inst_name");
				if (node != null)
				{
					mEngine.mInst_name = node.InnerText;
				}
				node = root.SelectSingleNode("Table/Inst_no");
				if (node != null)
				{
					mEngine.mInst_no = node.InnerText;
				}
				node = root.SelectSingleNode("Table/Order_no_cust");
				if (node != null)
				{
					mEngine.mOrder_no_cust = node.InnerText;
				}
				node = root.SelectSingleNode("Table/Order_no_fact");
				if (node != null)
				{
					mEngine.mOrder_no_fact = node.InnerText;
				}
				node = root.SelectSingleNode("Table/Order_type");
				if (node != null)
				{
					mEngine.mOrder_type = node.InnerText;
				}
				node = root.SelectSingleNode("Table/Order_cust_name");
				if (node != null)
				{
					mEngine.mOrder_cust_name = node.InnerText;
				}
				node = root.SelectSingleNode("Table/Distr_nation_cde");
				if (node != null)
				{
					mEngine.mDistr_nation_cde = node.InnerText;
				}
				node = root.SelectSingleNode("Table/Distr_name1");
				if (node != null)
				{
					mEngine.mDistr_name1 = node.InnerText;
				}
				node = root.SelectSingleNode("Table/Distr_name2");
				if (node != null)
				{
					mEngine.mDistr_name2 = node.InnerText;
				}
				node = root.SelectSingleNode("Table/Distr_name3");
				if (node != null)
				{
					mEngine.mDistr_name3 = node.InnerText;
				}
				node = root.SelectSingleNode("Table/Distr_name4");
				if (node != null)
				{
					mEngine.mDistr_name4 = node.InnerText;
				}
				node = root.SelectSingleNode("Table/Distr_name5");
				if (node != null)
				{
					mEngine.mDistr_name5 = node.InnerText;
				}
				node = root.SelectSingleNode("Table/Distr_no");
				if (node != null)
				{
					mEngine.mDistr_no = node.InnerText;
				}
				// CustomerInfo is taken as flattened text, so any inner structure it has is lost.
				node = root.SelectSingleNode("Table/CustomerInfo");
				if (node != null)
				{
					mEngine.mCustomerInfo = node.InnerText;
				}
				// The leading "//" searches the whole document, not just Table, so Description
				// elements at any depth, including inside Table, are all collected.
				AddDescriptions(mEngine.mDescriptions, root.SelectNodes("//Description"));
			}
			catch (Exception ex)
			{
				// Any exception from the lookups or description parsing, including a null root
				// passed in, is rethrown with code 500 and the original exception passed along.
				throw new ASoapException(this, 500, "Unhandled Exception", ex);
			}
		}
		/// <summary>
		/// Same pattern as ReadEngine: it replaces mChassi first and then copies Table children one
		/// by one, then collects NSVINFO, LOC_MOD_TEXT and Description elements from the whole
		/// document.
		/// </summary>
		private void ReadChassi(XmlNode root)
		{
			XmlNode node = null;
			try
			{
				mChassi = new PDXReader.Chassi();

				node = root.SelectSingleNode("Table/CHASSISNO");
				if (node != null)
				{
					mChassi.mChassisno = node.InnerText;
				}
				node = root.SelectSingleNode("Table/PRD_CLS");
				if (node != null)
				{
					mChassi.mPrd_cls = node.InnerText;
				}
				node = root.SelectSingleNode("Table/DEV_STAGE");
				if (node != null)
				{
					mChassi.mDev_stage = node.InnerText;
				}
				node = root.SelectSingleNode("Table/PRU");
				if (node != null)
				{
					mChassi.mPru = node.InnerText;
				}
				node = root.SelectSingleNode("Table/NATION_CDE");
				if (node != null)
				{
					mChassi.mNation_cde = node.InnerText;
				}
				node = root.SelectSingleNode("Table/ORG_AXLGR_NO");
				if (node != null)
				{
					mChassi.mOrg_axlgr_no = node.InnerText;
				}
				node = root.SelectSingleNode("Table/CUR_AXLGR_NO");
				if (node != null)
				{
					mChassi.mCur_axlgr_no = node.InnerText;
				}
				node = root.SelectSingleNode("Table/ORG_GEARBX_NO");
				if (node != null)
				{
					mChassi.mOrg_gearbx_no = node.InnerText;
				}
				node = root.SelectSingleNode("Table/CUR_GEARBX_NO");
				if (node != null)
				{
					mChassi.mCur_gearbx_no = node.InnerText;
				}
				node = root.SelectSingleNode("Table/ORG_CAB_NO");
				if (node != null)
				{
					mChassi.mOrg_cab_no = node.InnerText;
				}
				node = root.SelectSingleNode("Table/CUR_CAB_NO");
				if (node != null)
				{
					mChassi.mCur_cab_no = node.InnerText;
				}
				node = root.SelectSingleNode("Table/ORG_ENG_NO");
				if (node != null)
				{
					mChassi.mOrg_eng_no = node.InnerText;
				}
				node = root.SelectSingleNode("Table/CUR_ENG_NO");
				if (node != null)
				{
					mChassi.mCur_eng_no = node.InnerText;
				}
				node = root.SelectSingleNode("Table/INJECTPMP_NO");
				if (node != null)
				{
					mChassi.mInjectpmp_no = node.InnerText;
				}
				node = root.SelectSingleNode("Table/STEERKEY_NO");
				if (node != null)
				{
					mChassi.mSteerkey_no = node.InnerText;
				}
				node = root.SelectSingleNode("Table/HDL_ECONO");
				if (node != null)
				{
					// HDL_ECONO feeds HasAdjustments, where "" and "0" both mean no adjustment.
					mChassi.mHdl_econo = node.InnerText;
				}
				node = root.SelectSingleNode("Table/CHASSI_TYPE");
				if (node != null)
				{
					mChassi.mChassi_type = node.InnerText;
				}
				node = root.SelectSingleNode("Table/ORDERNO");
				if (node != null)
				{
					mChassi.mOrderno = node.InnerText;
				}
				node = root.SelectSingleNode("Table/INV_IMP_NO");
				if (node != null)
				{
					mChassi.mInv_imp_no = node.InnerText;
				}
				node = root.SelectSingleNode("Table/DEL_IMP_NO");
				if (node != null)
				{
					mChassi.mDel_imp_no = node.InnerText;
				}
				node = root.SelectSingleNode("Table/DEL_MODE");
				if (node != null)
				{
					mChassi.mDel_mode = node.InnerText;
				}
				node = root.SelectSingleNode("Table/FACT_WARR");
				if (node != null)
				{
					mChassi.mFact_warr = node.InnerText;
				}
				node = root.SelectSingleNode("Table/VALID_DATE");
				if (node != null)
				{
					mChassi.mValid_date = node.InnerText;
				}
				node = root.SelectSingleNode("Table/INV_DATE");
				if (node != null)
				{
					mChassi.mInv_date = node.InnerText;
				}
				node = root.SelectSingleNode("Table/GTW_IN_TON");
				if (node != null)
				{
					mChassi.mGtw_in_ton = node.InnerText;
				}
				node = root.SelectSingleNode("Table/VIN");
				if (node != null)
				{
					mChassi.mVin = node.InnerText;
				}
				node = root.SelectSingleNode("Table/STATUS");
				if (node != null)
				{
					mChassi.mStatus = node.InnerText;
				}
				node = root.SelectSingleNode("Table/ORG_AIRCL_SUPPL");
				if (node != null)
				{
					mChassi.mOrg_aircl_suppl = node.InnerText;
				}
				node = root.SelectSingleNode("Table/CUR_AIRCL_SUPPL");
				if (node != null)
				{
					mChassi.mCur_aircl_suppl = node.InnerText;
				}
				node = root.SelectSingleNode("Table/ORG_GEARBX_TYPE");
				if (node != null)
				{
					mChassi.mOrg_gearbx_type = node.InnerText;
				}
				node = root.SelectSingleNode("Table/CUR_GEARBX_TYPE");
				if (node != null)
				{
					mChassi.mCur_gearbx_type = node.InnerText;
				}
				node = root.SelectSingleNode("Table/ORG_AXLGR_TYPE");
				if (node != null)
				{
					mChassi.mOrg_axlgr_type = node.InnerText;
				}
				node = root.SelectSingleNode("Table/CUR_AXLGR_TYPE");
				if (node != null)
				{
					mChassi.mCur_axlgr_type = node.InnerText;
				}
				node = root.SelectSingleNode("Table/ORG_AXLGR_RATIO");
				if (node != null)
				{
					mChassi.mOrg_axlgr_ratio = node.InnerText;
				}
				node = root.SelectSingleNode("Table/CUR_AXLGR_RATIO");
				if (node != null)
				{
					mChassi.mCur_axlgr_ratio = node.InnerText;
				}
				node = root.SelectSingleNode("Table/ORG_ALT_MANUFACT");
				if (node != null)
				{
					mChassi.mOrg_alt_manufact = node.InnerText;
				}
				node = root.SelectSingleNode("Table/CUR_ALT_MANUFACT");
				if (node != null)
				{
					mChassi.mCur_alt_manufact = node.InnerText;
				}
				node = root.SelectSingleNode("Table/ORG_ALT_CHARGE");
				if (node != null)
				{
					mChassi.mOrg_alt_charge = node.InnerText;
				}
				node = root.SelectSingleNode("Table/CUR_ALT_CHARGE");
				if (node != null)
				{
					mChassi.mCur_alt_charge = node.InnerText;
				}
				node = root.SelectSingleNode("Table/ORG_ENG_TYPE");
				if (node != null)
				{
					mChassi.mOrg_eng_type = node.InnerText;
				}
				node = root.SelectSingleNode("Table/CUR_ENG_TYPE");
				if (node != null)
				{
					mChassi.mCur_eng_type = node.InnerText;
				}
				node = root.SelectSingleNode("Table/ORG_ENG_DESC");
				if (node != null)
				{
					mChassi.mOrg_eng_desc = node.InnerText;
				}
				node = root.SelectSingleNode("Table/CUR_ENG_DESC");
				if (node != null)
				{
					mChassi.mCur_eng_desc = node.InnerText;
				}
				node = root.SelectSingleNode("Table/ORG_EXT_BODYBUILD");
				if (node != null)
				{
					mChassi.mOrg_ext_bodybuild = node.InnerText;
				}
				node = root.SelectSingleNode("Table/CUR_EXT_BODYBUILD");
				if (node != null)
				{
					mChassi.mCur_ext_bodybuild = node.InnerText;
				}
				node = root.SelectSingleNode("Table/ORDER_TYPE");
				if (node != null)
				{
					mChassi.mOrder_type = node.InnerText;
				}
				node = root.SelectSingleNode("Table/DEL_DATE");
				if (node != null)
				{
					mChassi.mDel_date = node.InnerText;
				}
				node = root.SelectSingleNode("Table/ORG_SND_AXLGR_NO");
				if (node != null)
				{
					mChassi.mOrg_snd_axlgr_no = node.InnerText;
				}
				node = root.SelectSingleNode("Table/CUR_SND_AXLGR_NO");
				if (node != null)
				{
					mChassi.mCur_snd_axlgr_no = node.InnerText;
				}
				node = root.SelectSingleNode("Table/ORG_FRAXLGR_NO");
				if (node != null)
				{
					mChassi.mOrg_fraxlgr_no = node.InnerText;
				}
				node = root.SelectSingleNode("Table/CUR_FRAXLGR_NO");
				if (node != null)
				{
					mChassi.mCur_fraxlgr_no = node.InnerText;
				}
				node = root.SelectSingleNode("Table/STEERGR_NO");
				if (node != null)
				{
					mChassi.mSteergr_no = node.InnerText;
				}
				node = root.SelectSingleNode("Table/DEALER_NO");
				if (node != null)
				{
					mChassi.mDealer_no = node.InnerText;
				}
				node = root.SelectSingleNode("Table/VEH_TYPE");
				if (node != null)
				{
					mChassi.mVeh_type = node.InnerText;
				}
				node = root.SelectSingleNode("Table/BODYWORK");
				if (node != null)
				{
					mChassi.mBodywork = node.InnerText;
				}
				node = root.SelectSingleNode("Table/OPERATION");
				if (node != null)
				{
					mChassi.mOperation = node.InnerText;
				}
				node = root.SelectSingleNode("Table/FFU_NO");
				if (node != null)
				{
					// FFU_NO follows the same "" or "0" rule in HasAdjustments.
					mChassi.mFfu_no = node.InnerText;
				}
				node = root.SelectSingleNode("Table/AXLGR_SND_TYPE");
				if (node != null)
				{
					mChassi.mAxlgr_snd_type = node.InnerText;
				}
				node = root.SelectSingleNode("Table/FRAXLGR_TYPE");
				if (node != null)
				{
					mChassi.mFraxlgr_type = node.InnerText;
				}
				node = root.SelectSingleNode("Table/ORG_STEERGR_NO");
				if (node != null)
				{
					mChassi.mOrg_steergr_no = node.InnerText;
				}
				node = root.SelectSingleNode("Table/CUR_FTH_WHEEL_NO");
				if (node != null)
				{
					mChassi.mCur_fth_wheel_no = node.InnerText;
				}
				node = root.SelectSingleNode("Table/EXT_BODYBUILD_NO");
				if (node != null)
				{
					mChassi.mExt_bodybuild_no = node.InnerText;
				}
				node = root.SelectSingleNode("Table/ORG_FTH_WHEEL_NO");
				if (node != null)
				{
					mChassi.mOrg_fth_wheel_no = node.InnerText;
				}
				node = root.SelectSingleNode("Table/END_WARRANTY");
				if (node != null)
				{
					mChassi.mEnd_warranty = node.InnerText;
				}
				node = root.SelectSingleNode("Table/END_ASSEMBLY_DATE");
				if (node != null)
				{
					mChassi.mEnd_assembly_date = node.InnerText;
				}

				// CUST_EQP_BUS counts as an adjustment whenever it is present with any non-empty
				// text.
				node = root.SelectSingleNode("Table/CUST_EQP_BUS");
				if (node != null)
				{
					mChassi.mCust_eqp_bus = node.InnerText;
				}

				// Searches the whole document, so NSVINFO elements outside Table are included as
				// well.
				XmlNodeList nsvInfoList = root.SelectNodes("//NSVINFO");
				if (nsvInfoList != null)
				{
					foreach (XmlNode item in nsvInfoList)
					{
						// Concatenating onto a null string treats null as empty, so the first item
						// starts the text with no leading space.
						mChassi.mNsvInfo += item.InnerText + " ";
					}
				}

				// Matches LOC_MOD_TEXT at any depth; each match becomes one list entry, even when
				// its text is empty.
				XmlNodeList list = root.SelectNodes("//LOC_MOD_TEXT");
				if (list != null) 
				{
					foreach(XmlNode node2 in list) 
					{
						mChassi.mLocalMod.Add(node2.InnerText);
					}
				}

				// Descriptions are appended after the scalar fields, so a failure here leaves the
				// scalars filled and the list partial.
				AddDescriptions(mChassi.mDescriptions, root.SelectNodes("//Description"));
			}
			catch (Exception ex)
			{
				throw new ASoapException(this, 500, "Unhandled Exception", ex);
			}
		}

		/// <summary>
		/// Builds one Description per row in rowList order and appends it to list. Child lookups
		/// are relative to the row, so only direct children with exactly these names are read, and
		/// "DesignCode" must keep that casing.
		/// </summary>
		private void AddDescriptions(ArrayList list, XmlNodeList rowList) 
		{
			// A null node list leaves the target list unchanged.
			if (rowList == null) 
			{
				return;
			}
			XmlNode node = null;
			foreach(XmlNode row in rowList) 
			{
				// A new object per row keeps rows independent; reusing one instance would make
				// every list entry the same object.
				PDXReader.Description descr = new PDXReader.Description();
				node = row.SelectSingleNode("Design");
				if (node != null)
				{
					descr.mDesign = node.InnerText;
				}
				node = row.SelectSingleNode("Equipment");
				if (node != null)
				{
					descr.mEquipment = node.InnerText;
				}
				node = row.SelectSingleNode("Variant");
				if (node != null)
				{
					descr.mVariant = node.InnerText;
				}
				node = row.SelectSingleNode("Maingroup");
				if (node != null)
				{
					descr.mMaingroup = node.InnerText;
				}
				node = row.SelectSingleNode("DesignCode");
				if (node != null)
				{
					descr.mDesigncode = node.InnerText;
				}
				node = row.SelectSingleNode("Detail");
				if (node != null)
				{
					// Stores the boolean comparison directly, so for example "N" gives false and
					// "Y" gives true.
					descr.mDetail = (node.InnerText == "Y");
				}
				node = row.SelectSingleNode("DISP_TAB");
				if (node != null)
				{
					descr.mDisp_tab = node.InnerText;
				}
				node = row.SelectSingleNode("DISP_COL");
				if (node != null)
				{
					descr.mDisp_col = node.InnerText;
				}
				// Every row is appended even if none of its children matched, so a bare
				// Description element adds an entry with all strings null and mDetail false.
				list.Add(descr);
			}
		}

	}
}
