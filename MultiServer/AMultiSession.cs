using System;
using System.Collections;

namespace MultiServer
{
	/// <summary>
	/// The Multi state of the current session: the selected vehicle, its equipment and filters,
	/// and the valid sections found for each sub system.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public sealed class AMultiSession
	{
		// selected vehicle
		public string individNo = String.Empty;
		/// <summary>
		/// An empty individNo means no vehicle is selected. ChassiService reuses individXml only
		/// while individNo equals the requested number.
		/// </summary>
		public string individXml = String.Empty;
		public string devStage = String.Empty;
		public string prodClass = String.Empty;
		public string prodUnit = String.Empty;
		public string validDate = String.Empty;
		public int ecoNo = 0;
		public string equipmentString = String.Empty;

		// selection in use for filtering
		public string useIndividNo = String.Empty;
		public string useDevStage = String.Empty;
		public string useProdClass = String.Empty;
		public string useEqpString = String.Empty;
		public string useCatalogueId = String.Empty;

		/// <summary>
		/// After useChassi or useIMProduct, useFilterTable can be the very same object as
		/// filterTable, so clearing or filling one also changes the other.
		/// </summary>
		public SortedList filterTable;
		public SortedList useFilterTable;
		public Hashtable serialFilterData;
		public SortedList equipmentDescriptions;
		public SortedList equipmentDesigns;
		public SortedList filterTranslations;
		public SortedList exchangeIdList;
		public SortedList metainfoNamesList;
		public Hashtable variantListCache;

		public SortedList validCatalogSections;
		public SortedList sOrderExcludedSections;
		public SortedList sOrderExcludedSectionRows;

		// valid sections by key, one table a sub system
		public Hashtable PCvalidSections;
		public Hashtable STvalidSections;
		public Hashtable MPvalidSections;
		public Hashtable TIvalidSections;
		public Hashtable SMvalidSections;
		public Hashtable WSMvalidSections;
		public Hashtable MAIvalidSections;

		/// <summary>
		/// The valid sections table of a sub system (DAccessor.SubSystemKey).
		/// </summary>
		public Hashtable validSections(string subSystem)
		{
			// The cases are the sub system keys. An unknown name throws rather than returning
			// null, so a caller's null check only covers a table that was never created.
			switch (subSystem)
			{
				case "PC": return PCvalidSections;
				case "ST": return STvalidSections;
				case "MP": return MPvalidSections;
				case "TI": return TIvalidSections;
				case "SM": return SMvalidSections;
				case "WSM": return WSMvalidSections;
				case "MAI": return MAIvalidSections;
				default:
					throw new ArgumentException("No valid sections for sub system: " + subSystem);
			}
		}

		/// <summary>
		/// Forget the selected vehicle and everything found for it.
		/// </summary>
		public void Clear()
		{
			individNo = individXml = devStage = prodClass = prodUnit = validDate = equipmentString = String.Empty;
			useIndividNo = useDevStage = useProdClass = useEqpString = useCatalogueId = String.Empty;
			ecoNo = 0;
			// The tables are emptied in place, not replaced, so shared references such as
			// filterTable and useFilterTable see the change. Tables never created stay null and
			// are skipped.
			foreach (IDictionary table in new IDictionary[] { filterTable, useFilterTable, serialFilterData,
				equipmentDescriptions, equipmentDesigns, filterTranslations, exchangeIdList, metainfoNamesList,
				variantListCache, validCatalogSections, sOrderExcludedSections, sOrderExcludedSectionRows,
				PCvalidSections, STvalidSections, MPvalidSections, TIvalidSections, SMvalidSections,
				WSMvalidSections, MAIvalidSections })
			{
				if (table != null)
					table.Clear();
			}
		}
	}
}
