/*
 * Builds the filter context for one request from the session and AApplication objects, then works
 * out which sections are valid for a product by running equipment strings through an MFilterMgr.
 * The constructor copies the use* selection into expression, subsystem, language and product unit.
 * The makeValidSectionTable overloads call GetSectionArray or FilterProduct and parse the result
 * into a SortedList. GetSectionArray loads a filter trie from the Multi_Filter_Trie table when the
 * filter manager has none for that subsystem and key. Some overloads cache their lists in the
 * session's per-subsystem valid section tables, which ChassiService clears whenever the selection
 * changes.
 */
using System;
using System.Data;
using System.Collections;
using System.Runtime.InteropServices;
using MultiBase;
using MFilterMgr;
using System.Linq;

namespace MultiServer
{
	public class DService
	{
		private System.Object mService;
		private MFilterMgr.MFilterMgr mFilterManager;

		private System.Collections.Hashtable mSerialFilterData;

		public System.Collections.Hashtable serialFilterData
		{
			get { return mSerialFilterData; }
		}

		public string getSerialFilterData(string key)
		{
			return (string)mSerialFilterData[key];
		}

		private System.Collections.Hashtable mConnectionStringList = new System.Collections.Hashtable();

		public System.Collections.Hashtable connectionStringList
		{
			get { return mConnectionStringList; }
		}

		private string mExpression = "";

		public string expression
		{
			get { return mExpression; }
			set { mExpression = value; }
		}

		private string mLanguage = "";

		public string language
		{
			get { return mLanguage; }
			set { mLanguage = value; }
		}

		private string mSubSystem = "";

		public string subSystem
		{
			get { return mSubSystem; }
			set { mSubSystem = value; }
		}

		private string mProdUnit = "";

		public string prodUnit
		{
			get { return mProdUnit; }
			set{ mProdUnit = value; }
		}

		/// <summary>
		/// True when any of the selected individual, stage or class is non-empty. The local
		/// variables hold the opposite: each is true when its field is empty.
		/// </summary>
		public bool filterActive
		{
			get
			{
				ASession session = ASession.instance();
				bool useIndividualNo = (session.mMultiSession.useIndividNo == String.Empty);
				bool useDev = (session.mMultiSession.useDevStage == String.Empty);
				bool useProdClass = (session.mMultiSession.useProdClass == String.Empty);

				return !useIndividualNo || !useDev || !useProdClass;
			}
		}
		public DService()
		{
		}

		/// <summary>
		/// Reads the flag stored on the filter manager, which the constructor sets and
		/// makeValidSectionTable switches temporarily. It throws NullReferenceException when no
		/// filter manager was obtained.
		/// </summary>
		public bool isIndivid
		{
			get { return mFilterManager.mIsIndivid; }
		}

		/// <summary>
		/// Defaults the subsystem to "SM".
		/// </summary>
		public DService (System.Object service)
		: this(service, "SM")
		{
		}

		/// <summary>
		/// expression starts as the session's useEqpString. For an individual, a positive ECO
		/// number is appended and the string always ends in "&amp;"; e.g. "1=A&amp;1323=C" with
		/// ecoNo 5 becomes "1=A&amp;1323=C&amp;ECO-1=5&amp;". Without an individual it is used
		/// unchanged.
		/// </summary>
		public DService (System.Object service, string subSystem)
		{
			mService = service;

			this.subSystem = subSystem;

			ASession session = ASession.instance();
			AApplication application = AApplication.instance();

			mConnectionStringList = application.connectionStringList;
			mFilterManager = application.filterManager;
			if(mFilterManager != null)
			{
				// The individual flag is stored on the filter manager obtained from AApplication,
				// not on this object, and is set from whether useIndividNo is empty.
				mFilterManager.mIsIndivid = !(session.mMultiSession.useIndividNo.Length == 0);
			}
			mSerialFilterData = session.mMultiSession.serialFilterData;

			language = session.userLang;
			expression = session.mMultiSession.useEqpString;
			if(mFilterManager != null && mFilterManager.mIsIndivid)
			{
				if (session.mMultiSession.ecoNo > 0)
				{
					if (!this.expression.EndsWith("&"))
						this.expression += "&";

					expression += "ECO-1=" + session.mMultiSession.ecoNo.ToString();
				}

				if(!expression.EndsWith("&"))
					expression += "&";
			}

			prodUnit = session.mMultiSession.prodUnit;
		}

		/// <summary>
		/// Part-section variant for a list of chassis. For every main group and chassis, the
		/// sections valid for that chassis's equipment string are merged, keeping only keys in
		/// validCatalogList unless that list is empty. The filter manager's individual flag is
		/// switched per chassis to match whether it has an individual number, and restored at the
		/// end.
		/// </summary>
		public SortedList makeValidSectionTable(string[] maingroupList, SortedList chassiList, SortedList validCatalogList)
		{
			SortedList validSectionList = new SortedList();
			ASession session = ASession.instance();
			string subSystem = DAccessor.PartSectionName();
			bool isIndivid = mFilterManager.mIsIndivid;

			foreach(string maingroupNo in maingroupList)
			{
				foreach(PDAChassi chassi in chassiList.Values)
				{
					mFilterManager.mIsIndivid = (chassi.IndividNo != string.Empty);
					string sectionArray = GetSectionArray(chassi.EquipmentString, subSystem, maingroupNo, false);

					
					SortedList pdaChassiValidSectionList = new SortedList();

					AUtility.ParseValidSections(sectionArray, ref pdaChassiValidSectionList);
					System.String validSectionKey;
					bool isValid;
					foreach (System.Object listEntry in pdaChassiValidSectionList.Keys)
					{
						validSectionKey = (System.String)listEntry;
						isValid = validCatalogList.Count==0 || validCatalogList.ContainsKey(validSectionKey);

						if (!validSectionList.ContainsKey(validSectionKey))
						{
							if (isValid)
								validSectionList.Add(validSectionKey, true);
						}
					}
				}
			}
			mFilterManager.mIsIndivid = isIndivid;
			return validSectionList;
		}
		/**
			Returns valid sections. If the filter data is not loaded, it is read from the database.
		*/
		unsafe private string GetSectionArray(string equipmentString, string subSystem, string key, bool isDocumentSubsystem)
		{
			// A null result from FilterProduct means no trie is loaded for this subsystem and key.
			// The database bytes are then copied into unmanaged memory for Load and freed in the
			// finally block whether or not Load succeeds.
			IntPtr filterData = IntPtr.Zero;
			byte[] buffer2 = null;
			string sectionArray = null;

			try
			{
				sectionArray = mFilterManager.FilterProduct(equipmentString, subSystem, key);

				if (sectionArray == null)
				{
					buffer2 = GetLimitFileData(subSystem, key, isDocumentSubsystem);
					if (buffer2 == null)
					{
						return string.Empty;
					}
					int length = buffer2.GetLength(0);
					filterData = System.Runtime.InteropServices.Marshal.AllocHGlobal(length);
					System.Runtime.InteropServices.Marshal.Copy(buffer2, 0, filterData, length);
					mFilterManager.Load((byte *)filterData.ToPointer(), buffer2.GetLength(0), subSystem, key);
				}
			}
			finally
			{
				if (filterData != IntPtr.Zero)
				{
					System.Runtime.InteropServices.Marshal.FreeHGlobal(filterData);
				}
				if (buffer2 != null)
				{
					buffer2 = null;
				}
			}

			// The filter runs again here on both paths; after a load it uses the trie just read.
			// When the query returns no data set, the method returns an empty string earlier
			// instead.
			sectionArray = mFilterManager.FilterProduct(equipmentString, subSystem, key);
			return sectionArray;
		}

		/// <summary>
		/// Doubles single quotes so the value stays inside a quoted SQL literal, e.g. a'b becomes
		/// a''b.
		/// </summary>
		private static string EscapeSqlLiteral(string value)
		{
			return value == null ? null : value.Replace("'", "''");
		}

		/// <summary>
		/// Accepts only the characters 0 to 9; null or empty input returns false.
		/// </summary>
		private static bool IsDigitsOnly(string value)
		{
			if (string.IsNullOrEmpty(value))
				return false;
			foreach (char c in value)
			{
				if (c < '0' || c > '9')
					return false;
			}
			return true;
		}

		/// <summary>
		/// Document subsystems are keyed by language code as a quoted literal. Other subsystems are
		/// keyed by main group number, which is inserted unquoted and so must pass IsDigitsOnly
		/// first. The first column of the first row is returned, and a result with no rows throws.
		/// Every failure is rethrown with the subsystem and key in the message.
		/// </summary>
		private byte[] GetLimitFileData(string subSystem, string key, bool isDocumentSubsystem)
		{
			try
			{
				
				// AccessDB for filter tries
				DAccessor accessor = new DAccessor(this);

				string selectcmd = string.Empty;

				if (isDocumentSubsystem)
				{
					selectcmd = string.Format("select Trie from Multi_Filter_Trie where InformationType = '{0}' and LanguageCode = '{1}'", EscapeSqlLiteral(subSystem), EscapeSqlLiteral(key));
				}
				else
				{
					if (!IsDigitsOnly(key))
						throw new ArgumentException("Maingroup number must be numeric.", "key");
					selectcmd = string.Format("select Trie from Multi_Filter_Trie where InformationType = '{0}' and Maingroup_Nr = {1}", EscapeSqlLiteral(subSystem), key);
				}


				accessor.SetCommandText(selectcmd, DConnectionMgr.LogicalDatabase.Catalog);
				DataSet resultSet = accessor.GetQueryAsDataset("Data");
				if (resultSet == null)
				{
					return null;
				}

				DataTable table = resultSet.Tables[0];

				DataRow row = table.Rows[0];

				Byte[] trie = row.ItemArray[0] as Byte[];

				return trie;
			}
			catch (Exception exc)
			{
				throw new Exception(
					"Failed to load trie filter from the database for sub system " + subSystem + ", with key " + key, exc);
			}
		}


		/// <summary>
		/// Standard-time variant: merges the sections valid for every main group and chassis, with
		/// no catalog restriction and without changing the individual flag.
		/// </summary>
		public SortedList makeValidSectionTable(string[] maingroupList, SortedList chassiList)
		{
			SortedList validSectionList = new SortedList();
			ASession session = ASession.instance();
			string subSystem = DAccessor.StandardTimeName();
			foreach(string maingroupNo in maingroupList)
			{
				foreach(PDAChassi chassi in chassiList.Values)
				{
					SortedList pdaChassiValidSectionList = new SortedList();
					string sectionArray = GetSectionArray(chassi.EquipmentString, subSystem, maingroupNo, false);
					AUtility.ParseValidSections(sectionArray, ref pdaChassiValidSectionList);
					System.String validSectionKey;
					foreach (System.Object listEntry in pdaChassiValidSectionList.Keys)
					{
						validSectionKey = (System.String)listEntry;

						if (!validSectionList.ContainsKey(validSectionKey))
							validSectionList.Add(validSectionKey, true);
					}
				}
			}
			return validSectionList;
		}

		/// <summary>
		/// Looks the list up in the session cache for the subsystem; on a miss it filters
		/// mExpression. Only non-empty results are cached, so an empty result is recomputed on
		/// every call.
		/// </summary>
		public SortedList makeValidSectionTable(string subSystemId, string key, bool isDocumentSubsystem)
		{
			ASession session = ASession.instance();
			System.Collections.Hashtable subSystemValidSections = session.mMultiSession.validSections(subSystemId);
			SortedList validSectionList = (SortedList)subSystemValidSections[key];
			if(validSectionList == null)
			{
				string sectionArray = GetSectionArray(mExpression, subSystemId, key, isDocumentSubsystem);
				validSectionList = new SortedList();

				AUtility.ParseValidSections(sectionArray, ref validSectionList);
				if(validSectionList.Count > 0)
				{
					subSystemValidSections.Add(key, validSectionList);
				}
			}
			return validSectionList;
		}

		public SortedList makeValidSectionTable(string maingroupNo)
		{
			// The main group is padded to two digits, so "7" and "07" both give the key "07". A
			// non-numeric value throws FormatException.
			string key = string.Format("{0:D2}", Convert.ToInt32(maingroupNo));
			
			return makeValidSectionTable(subSystem, key, false);
		}

		/// <summary>
		/// Document variant of the cached lookup, keyed by the user's language for the current
		/// subsystem.
		/// </summary>
		public SortedList makeValidSectionTable()
		{
			ASession session = ASession.instance();
			System.Collections.Hashtable subSystemValidSections = session.mMultiSession.validSections(mSubSystem);
			string language = session.userLang;

			SortedList validSectionList = (SortedList)subSystemValidSections[language];
			if(validSectionList == null)
			{
				string sectionArray = GetSectionArray(mExpression, mSubSystem, language, true);
				validSectionList = new SortedList();

				AUtility.ParseValidSections(sectionArray, ref validSectionList);
				if(validSectionList.Count > 0)
				{
					subSystemValidSections.Add(language, validSectionList);
				}
			}
			return validSectionList;
		}

		/// <summary>
		/// Filters the given equipment string against the supplied keys and values directly, with
		/// no session cache and no trie loading.
		/// </summary>
		public SortedList makeValidSectionTable(string eqpString, string[] key, string[] values)
		{
			SortedList validSectionList = new SortedList();

			string sectionArray = mFilterManager.FilterProduct(eqpString, key, values);
			AUtility.ParseValidSections(sectionArray, ref validSectionList);
			return validSectionList;
		}

		/// <summary>
		/// With no chassis, the passed keys are returned as valid, and a duplicate key makes
		/// SortedList.Add throw. Otherwise the sections of every chassis under main group "00" of
		/// the current subsystem are merged, and this path does not load a missing trie.
		/// </summary>
		public SortedList makeValidSectionTable(SortedList chassiList, string[] key, string[] values)
		{
			SortedList validSectionList = new SortedList();

			if (chassiList.Count == 0) // no chassi data available. Add passed sections and return.
			{
				foreach (string validSection in key)
				{
					validSectionList.Add(validSection, true);
				}
				return validSectionList;
			}

			foreach(PDAChassi chassi in chassiList.Values)
			{
				SortedList pdaChassiValidSectionList = new SortedList();

				string sectionArray = mFilterManager.FilterProduct(chassi.EquipmentString, mSubSystem, "00");
					
				AUtility.ParseValidSections(sectionArray, ref pdaChassiValidSectionList);
				System.String validSectionKey;
				foreach (System.Object listEntry in pdaChassiValidSectionList.Keys)
				{
					validSectionKey = (System.String)listEntry;
									
					if (!validSectionList.ContainsKey(validSectionKey))
						validSectionList.Add(validSectionKey, true);
				}
			}
			return validSectionList;
		}

		/// <summary>
		/// Passes the filter straight to the filter manager's Simplify.
		/// </summary>
		public string simplify(string filter)
		{
			return mFilterManager.Simplify(filter);
		}
	}
}
