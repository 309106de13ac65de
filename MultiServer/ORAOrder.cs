using System.Collections;
using MultiServer;

namespace MultiServer
{
	/// <summary>
	/// RAOrder object that holds all Order data that has been read from a file.
	/// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
	public class ORAOrder
	{
		// Order No
		public string mOrderNo;
		// Order Name
		public string mOrderName;
		// Order Remark
		public string mOrderRemark;
		// time pricing unit
		public bool mTimeUnit;
		// total # parts to be produced using the order
		public string mTotalPU;
		// do order contain factory times
		public bool mFactoryTimes;
		// total factory time
		public string mTotalFactoryTimes;
		// total factory price
		public string mTotalFactoryPrice;
		// do order contain local times
		public bool mLocalTimes;
		// total local time
		public string mTotalLocalTimes;
		// total local price
		public string mTotalLocalPrice;
		// do order contain standard times
		public bool mTimePrices;
		// do order contain part numbers
		public bool mPartPrices;
		// total part price
		public string mTotalPartPrice;
		// list of sections
		public ArrayList mRows = new ArrayList();

		public ORAOrder()
		{
		}

		/// <summary>
		/// Method that finds and returns the STASection object with specified values.
		/// </summary>
		/// <param name="mgrp">Main Group</param>
		/// <param name="sgrp">Sub Group</param>
		/// <param name="timeno">Time</param>
		/// <returns>STASection</returns>
		public STASection stSection(
            string mgrp, 
            string sgrp, 
            string timeno)
		{
            // Only top-level STASection rows are searched. Times nested inside an MPASection are
            // found by mpStSection instead. The first match in mRows order is returned, or null if
            // none matches.
            System.Collections.IEnumerator ie;

            ie = mRows.GetEnumerator();

            while (ie.MoveNext())
            {
                object o = ie.Current;
				if (o is STASection)
				{
					STASection section = (STASection) o;
					// The == operator on strings compares ordinally and is case-sensitive. A null
					// field matches only a null argument.
					if (section.mMgrp == mgrp && section.mSgrp == sgrp && section.mTimeno == timeno)
					{
						return section;
					}
				}
			}
			return null;
		}	
		
		/// <summary>
		/// Method that finds and returns the STASection object with specified values.
		/// Used when working with Menu Pricing.
		/// </summary>
		/// <param name="mgrp">Main Group</param>
		/// <param name="sgrp">Sub Group</param>
		/// <param name="timeno">Time</param>
		/// <returns>STASection</returns>
		public STASection mpStSection(
            string mgrp, 
            string sgrp, 
            string timeno)
		{
            // Only times inside menu sections are searched, and the first match across all menus
            // is returned. Every element of mTimeRows is cast to STASection, so any other type
            // there throws InvalidCastException.
            System.Collections.IEnumerator ie;

            ie = mRows.GetEnumerator();

            while (ie.MoveNext())
            {
                object o = ie.Current;
				if (o is MPASection)
				{
					MPASection menu = (MPASection) o;
                    System.Collections.IEnumerator ien;

                    ien = menu.mTimeRows.GetEnumerator();

                    while (ien.MoveNext())
                    {
                        object t = ien.Current;
						STASection section = (STASection) t;
						if (section.mMgrp == mgrp && section.mSgrp == sgrp && section.mTimeno == timeno)
						{
							return section;
						}
					}
				}
			}
			return null;
		}	

		/// <summary>
		/// Method that finds and returns the PCASectionRow object with specified values.
		/// </summary>
		/// <param name="partno">Part No</param>
		/// <returns>PCASection</returns>
		public PCASectionRow pcSection(string partno)
		{
            // Only top-level part rows are searched. The first row whose part number equals partno
            // is returned, or null.
            System.Collections.IEnumerator ie;

            ie = mRows.GetEnumerator();

            while (ie.MoveNext())
            {
                object o = ie.Current;
				if (o is PCASectionRow)
				{
					PCASectionRow section = (PCASectionRow) o;
					if (section.mPartNumber == partno)
					{
						return section;
					}
				}
			}
			return null;
		}	

		/// <summary>
		/// Method that finds and returns the PCASectionRow object with specified values.
		/// Used when working with Menu Pricing.
		/// </summary>
		/// <param name="partno">Part No</param>
		/// <returns>PCASection</returns>
		public PCASectionRow mpPcSection(string partno)
		{

            // Only part rows nested in menu sections are searched. Every element of mPartRows must
            // be a PCASectionRow, or the cast throws.
            System.Collections.IEnumerator ie;

            ie = mRows.GetEnumerator();

            while (ie.MoveNext())
            {
                object o = ie.Current;
				if (o is MPASection)
				{
					MPASection menu = (MPASection) o;

                    System.Collections.IEnumerator ien;

                    ien = menu.mPartRows.GetEnumerator();

                    while (ien.MoveNext())
                    {
                        object t = ien.Current;
                        PCASectionRow section = (PCASectionRow) t;
						if (section.mPartNumber == partno)
						{
							return section;
						}
					}
				}
			}
			return null;
		}	

		/// <summary>
		/// Method that finds and returns the MPASection object with specified values.
		/// Used when working with Menu Pricing.
		/// </summary>
		/// <param name="mgrp">Main Group</param>
		/// <param name="sgrp">Sub Group</param>
		/// <param name="mpno">MP No</param>
		/// <returns>MPASection</returns>
		public MPASection mpSection(
            string mgrp, 
            string sgrp, 
            string mpno)
		{
            // Searches top-level menu sections by group and MP number. Menus are never nested in
            // other rows, so one pass over mRows is enough.
            System.Collections.IEnumerator ie;

            ie = mRows.GetEnumerator();
            while (ie.MoveNext())
            {
                object o = ie.Current;
				if (o is MPASection)
				{
					MPASection section = (MPASection) o;
					if (section.mMgrp == mgrp && section.mSgrp == sgrp && section.mMPno == mpno)
					{
						return section;
					}
				}
			}
			return null;
		}	

		/// <summary>
		/// Method that computes the number of standard times.
		/// </summary>
		/// <returns>The number of standard times in this Order</returns>
		public int GetNoOfTimes()
		{
			int counter = 0;

            System.Collections.IEnumerator ie;

            ie = mRows.GetEnumerator();

            while (ie.MoveNext())
            {
                object o = ie.Current;
                if (o is STASection)
				{
					counter++;
				}
				else if (o is MPASection)
				{
					MPASection menu = (MPASection) o;

                    System.Collections.IEnumerator ien;
                    
                    ien = menu.mTimeRows.GetEnumerator();

                    // Every element of mTimeRows is counted without a type check, while
                    // GetAllStandardTimeIdentities casts each one to STASection. The two only
                    // agree while mTimeRows holds nothing but STASection objects.
                    while (ien.MoveNext())
                    {
						counter++;
					}
				}
			}

			return counter;
		}

		/// <summary>
		/// Method that iterates trough all STASection items and 
		/// inserts their mainGroup, subGroup and timeNo value in three separate arrays.
		/// </summary>
		/// <param name="maingroupNo">contain all main group numbers in this Order</param>
		/// <param name="subgroupNo">contain all sub group numbers in this Order</param>
		/// <param name="timeNo">contain all time numbers in this Order</param>
		public void GetAllStandardTimeIdentities(string[] maingroupNo, string[] subgroupNo, string[] timeNo)
		{
			ArrayList maingroup = new ArrayList();
			ArrayList subgroup = new ArrayList();
			ArrayList time = new ArrayList();

            System.Collections.IEnumerator ie;

            ie = mRows.GetEnumerator();

            // Order of results: top-level times appear in mRows order, and a menu's time rows are
            // inlined at the menu's position. For example, rows [STA a, MPA{b, c}, STA d] give a,
            // b, c, d, and GetNoOfTimes() returns 4.
            while (ie.MoveNext())
            {
                object o = ie.Current;
                if (o is STASection)
				{
					STASection section = (STASection) o;
					
					maingroup.Add(section.mMgrp);
					subgroup.Add(section.mSgrp);
					time.Add(section.mTimeno);
				}
				else if (o is MPASection)
				{
					MPASection menu = (MPASection) o;

                    System.Collections.IEnumerator ien;
                    
                    ien = menu.mTimeRows.GetEnumerator();

                    while (ien.MoveNext())
                    {
						STASection section = (STASection) ien.Current;
						
						maingroup.Add(section.mMgrp);
						subgroup.Add(section.mSgrp);
						time.Add(section.mTimeno);
					}
				}
			}

			// Each target array is filled from index 0 in the same order, so index i of all three
			// arrays describes one time. The caller must size every array to at least
			// GetNoOfTimes(), or an IndexOutOfRangeException is thrown part way through. Extra
			// slots are left unchanged.
			int counter = 0;
            System.Collections.IEnumerator ieMain;

            ieMain = maingroup.GetEnumerator();
			
			while (ieMain.MoveNext())
			{
				string main = (string) ieMain.Current;
				maingroupNo[counter++] = main;
			}

            counter = 0;
            System.Collections.IEnumerator ieSub;
			
            ieSub = subgroup.GetEnumerator();
			while (ieSub.MoveNext())
			{
				string sub = (string) ieSub.Current;
				subgroupNo[counter++] = sub;
			}
			
            counter = 0;
            System.Collections.IEnumerator ieTime;

            ieTime = time.GetEnumerator();
			
            while (ieTime.MoveNext())
			{
				string t = (string) ieTime.Current;
				timeNo[counter++] = t;
			}
		}

		/// <summary>
		/// Method that iterates through all STASection items and
		/// and compares their mainGroup, subGroup and timeNo with items in the 
		/// parameter "translateList". If any matches are found,
		/// then performs a translation on the values fetched from the "translateList".
		/// </summary>
		/// <param name="translateList">changed standard times</param>
		public void TranslateTimes(SortedList translateList)
		{
            System.Collections.IEnumerator ie;

            ie = mRows.GetEnumerator();
			
            while (ie.MoveNext())
            {
                object o = ie.Current;
                if (o is STASection)
				{
					STASection section = (STASection) o;

                    System.Collections.IList iList;

                    // The values are read from the list again for every row, so each row is
                    // checked against all entries. The cost grows with rows times entries.
                    iList = translateList.GetValueList();

                    System.Collections.IEnumerator ien;
                    
                    ien = iList.GetEnumerator();
		
                    // No break here, so every matching entry is applied and the last match in the
                    // list's key order wins. Keys are never compared; only the value's Mgrp, Sgrp
                    // and Timeno are matched.
                    while (ien.MoveNext())
                    {
						// Every value in translateList must be an STASection, or the cast throws.
						STASection sectionTrans = (STASection)ien.Current;
						if (section.mMgrp == sectionTrans.mMgrp && 
                            section.mSgrp == sectionTrans.mSgrp && 
                            section.mTimeno == sectionTrans.mTimeno)
						{
							// set default work description
							section.mVar = sectionTrans.mVar;
							// The four fields are copied as values. Any reference-type field then
							// shares its object with the translate entry.
							section.mWorkdesc = sectionTrans.mWorkdesc;
							section.mWo = sectionTrans.mWo;
							section.mWt = sectionTrans.mWt;
						}
					}
				}
				else if (o is MPASection)
				{
					MPASection menu = (MPASection) o;

                    System.Collections.IEnumerator ien;
                    
                    ien = menu.mTimeRows.GetEnumerator();

                    while (ien.MoveNext())
                    {
						STASection section = (STASection) ien.Current;

                        System.Collections.IList iList2;

                        // Nested menu times get the same translation as top-level times, so a time
                        // is updated wherever it sits.
                        iList2 = translateList.GetValueList();

                        System.Collections.IEnumerator ien2;
                        
                        ien2 = iList2.GetEnumerator();
						
						while (ien2.MoveNext())
						{
							STASection sectionTrans = (STASection)ien2.Current;
							if (section.mMgrp == sectionTrans.mMgrp && 
                                section.mSgrp == sectionTrans.mSgrp && 
                                section.mTimeno == sectionTrans.mTimeno)
							{
								// set default work description
								section.mVar = sectionTrans.mVar;
								section.mWorkdesc = sectionTrans.mWorkdesc;
								section.mWo = sectionTrans.mWo;
								section.mWt = sectionTrans.mWt;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Method that iterates through all parts in the order and inserts
		/// their part numbers into the ArrayList parameter.
		/// </summary>
		/// <param name="partNos">the ArrayList that holds part numbers found i this order</param>
		public void GetAllPartNos(ArrayList partNos)
		{
            System.Collections.IEnumerator ie;
            
            ie = mRows.GetEnumerator();

            // Numbers are appended to the caller's list without clearing it, and duplicates are
            // kept. Top-level parts and menu parts are interleaved in mRows order.
            while (ie.MoveNext())
            {
                object o = ie.Current;
				if (o is PCASectionRow)
				{
					PCASectionRow section = (PCASectionRow) o;
					partNos.Add(section.mPartNumber);
				}
				else if (o is MPASection)
				{
					MPASection menu = (MPASection) o;
                    
                    System.Collections.IEnumerator ien;

                    ien = menu.mPartRows.GetEnumerator();

                    while (ien.MoveNext())
                    {
						PCASectionRow section = (PCASectionRow) ien.Current;
						partNos.Add(section.mPartNumber);
					}
				}
			}
		}

		/// <summary>
		/// Method that computes the number of parts.
		/// </summary>
		/// <returns>The number of parts in this Order</returns>
		public int GetNoOfParts()
		{
			int counter = 0;

            System.Collections.IEnumerator ie;

            ie = mRows.GetEnumerator();

            while (ie.MoveNext())
            {
                object o = ie.Current;
                // Mirrors GetAllPartNos: top-level PCASectionRow items plus every element of each
                // menu's mPartRows.
                if (o is PCASectionRow)
				{
					counter++;
				}
				else if (o is MPASection)
				{
					MPASection menu = (MPASection) o;

                    System.Collections.IEnumerator ien;
                    
                    ien = menu.mPartRows.GetEnumerator();

                    while (ien.MoveNext())
                    {
						counter++;
					}
				}
			}

			return counter;
		}

		/// <summary>
		/// Method that iterates through all PCASectionRow items and
		/// sets their part description from the matching part number in the parameter "translateList".
		/// </summary>
		/// <param name="translateList">Holds part numbers and part descriptions</param>
		public void TranslateParts(SortedList translateList)
		{
            System.Collections.IEnumerator ie;

            ie = mRows.GetEnumerator();
			
            while (ie.MoveNext())
            {
                object o = ie.Current;
                if (o is PCASectionRow)
				{
					PCASectionRow section = (PCASectionRow) o;

                    System.Collections.IList iList;

                    iList = translateList.GetValueList();

                    System.Collections.IEnumerator ien;
                    
                    ien = iList.GetEnumerator();
					
                    // All matches are applied, so with duplicate part numbers among the values the
                    // last one in sorted-key order sets the description. An unmatched part keeps
                    // its old description.
                    while (ien.MoveNext())
                    {
                        object t = ien.Current;
                        // Every value in translateList must be a PCXReader.PartDesc, or the cast
                        // throws.
                        PCXReader.PartDesc partDesc = (PCXReader.PartDesc) t;
						if (section.mPartNumber == partDesc.mPartNo)
						{
							section.mDescription = partDesc.mPartDesc;
						}
					}
				}
				else if (o is MPASection)
				{
					MPASection menu = (MPASection) o;

                    System.Collections.IEnumerator ien;
                    
                    ien = menu.mPartRows.GetEnumerator();

                    while (ien.MoveNext())
                    {
						PCASectionRow section = (PCASectionRow) ien.Current;

                        System.Collections.IList iList2;

                        // Menu part rows get the same description translation as top-level parts.
                        iList2 = translateList.GetValueList();

                        System.Collections.IEnumerator ien2;
                        
                        ien2 = iList2.GetEnumerator();
						
						while (ien2.MoveNext())
                        {
                            object oPart = ien2.Current;
						    PCXReader.PartDesc partDesc = (PCXReader.PartDesc) oPart;
							if (section.mPartNumber == partDesc.mPartNo)
							{
								section.mDescription = partDesc.mPartDesc;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Method that computes the number of Menu Pricing.
		/// </summary>
		/// <returns>The number of Menu Pricings in this Order</returns>
		public int GetNoOfMenuPricing()
		{
			int counter = 0;

            System.Collections.IEnumerator ie;

            ie = mRows.GetEnumerator();

            while (ie.MoveNext())
            {
                object o = ie.Current;
                // Counts only top-level MPASection rows. Size the arrays for
                // GetAllMenuPricingIdentities with this value.
                if (o is MPASection)
				{
					counter++;
				}
			}

			return counter;
		}

		/// <summary>
		/// Method that iterates trough all MPASection items and 
		/// inserts their mainGroup, subGroup and timeNo value in three separate arrays.
		/// </summary>
		/// <param name="maingroupNo">contain all main group numbers in this Order</param>
		/// <param name="subgroupNo">contain all sub group numbers in this Order</param>
		/// <param name="timeNo">contain all MP numbers in this Order</param>
		public void GetAllMenuPricingIdentities(
            string[] maingroupNo, 
            string[] subgroupNo, 
            string[] timeNo)
		{
			ArrayList maingroup = new ArrayList();
			ArrayList subgroup = new ArrayList();
			ArrayList time = new ArrayList();

            System.Collections.IEnumerator ie;

            ie = mRows.GetEnumerator();

            while (ie.MoveNext())
            {
                object o = ie.Current;

                if (o is MPASection)
				{
					MPASection section = (MPASection) o;
					
					maingroup.Add(section.mMgrp);
					subgroup.Add(section.mSgrp);
					time.Add(section.mMPno);
				}
			}

			// Index i of the three arrays describes one menu, in mRows order. Arrays shorter than
			// GetNoOfMenuPricing() cause an IndexOutOfRangeException.
			int counter = 0;
            System.Collections.IEnumerator ieMain;

            ieMain = maingroup.GetEnumerator();
			
			while (ieMain.MoveNext())
			{
				string main = (string) ieMain.Current;
				maingroupNo[counter++] = main;
			}

            counter = 0;
            System.Collections.IEnumerator ieSub;
			
            ieSub = subgroup.GetEnumerator();
			while (ieSub.MoveNext())
			{
				string sub = (string) ieSub.Current;
				subgroupNo[counter++] = sub;
			}
			
            counter = 0;
            System.Collections.IEnumerator ieTime;

            ieTime = time.GetEnumerator();
			
            while (ieTime.MoveNext())
			{
				string t = (string) ieTime.Current;
				timeNo[counter++] = t;
			}
		}

		/// <summary>
		/// Method that iterates through all MPASection items and
		/// and compares their mainGroup, subGroup and MpNo with items in the 
		/// parameter "translateList". If any matches are found,
		/// then performs a translation on the values fetched from the "translateList".
		/// </summary>
		/// <param name="translateList">changed Menu Pricings</param>
		public void TranslateMenuPricings(ArrayList translateList)
		{
            System.Collections.IEnumerator ie;

            ie = mRows.GetEnumerator();
			
            while (ie.MoveNext())
            {
                object o = ie.Current;
                    
                if (o is MPASection)
                {
                    MPASection menu = (MPASection) o;

                    System.Collections.IEnumerator ien;
                    
                    ien = translateList.GetEnumerator();
		
                    // Unlike TranslateTimes and TranslateParts, this stops at the first match, so
                    // the earliest matching entry in translateList wins. Time and part rows inside
                    // the menu are not translated here.
                    while (ien.MoveNext())
                    {
						// Every element of translateList must be an MPASection, or the cast
						// throws.
						MPASection menuTrans = (MPASection) ien.Current;
						if (menu.mMgrp == menuTrans.mMgrp && 
                            menu.mSgrp == menuTrans.mSgrp && 
                            menu.mMPno == menuTrans.mMPno)
						{
							// The menu's own values are overwritten, not merged.
							menu.mVar = menuTrans.mVar;
							menu.mRemark = menuTrans.mRemark;
							menu.mWo = menuTrans.mWo;
							menu.mWt = menuTrans.mWt;
						
							break;
						}
					}
				}
			}
		}
	}
}
