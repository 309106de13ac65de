/*
 * Holds one row of a parts section, and GetNote joins its notes, footnotes and cross-reference
 * into one line of text.
 */
using System.Collections;

namespace MultiServer
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public class PCASectionRow
	{
		#region fields
		public int		mRowNo;

		public string	mPicturePosition;
		public string	mPartNumber;
		public string	mPartNotes;
		public string	mRowText;
        public string   mCompCode;
        public string   mSuperSession;
        public string   mExchangeCode;
        public string   mKit;
        public string   mQuantity_A;
        public string   mQuantity_B;
        public string   mQuantity_C;
        public string   mQuantity_D;
        public string   mDescription;
		public int		mLevels;
		public string	mRefMgrp;
		public string	mRefSgrp;
		public string	mRefSecId;
		public string	mLocation;
		public string	mPrice;

		//Footnotes
		public ArrayList mFootnotes = new ArrayList();
		#endregion fields

		public PCASectionRow()
		{
		}

		/// <summary>
		/// Super session, part notes and row text each get a leading space, footnotes are separated
		/// by spaces, and the reference follows ", IDS_SEE_REF". For example, super session A,
		/// footnote x and reference 10/2/5 give " A x, IDS_SEE_REF 10/2/5".
		/// </summary>
		public string GetNote()
		{
			string footnote = "";

			if (mSuperSession != null)
			{
				footnote = footnote + " " + mSuperSession;
			}

			if (mPartNotes != null)
			{
				footnote = footnote + " " + mPartNotes;
			}

			if (mRowText != null)
			{
				footnote = footnote + " " + mRowText;
			}

			IEnumerator fnI = mFootnotes.GetEnumerator();
			while (fnI.MoveNext() )
			{
				// Every entry must be a string or the cast throws. A null entry still adds its
				// separating space.
				string fn = (string) fnI.Current;
				if (footnote != "")
				{
					footnote = footnote + " ";
				}

				if (fn != null)
				{ 
					footnote = footnote + fn;  
				}
			}
			if (mRefMgrp != null)
			{
				if (footnote != "")
				{
					footnote = footnote + ", ";
				}

                footnote = footnote + "IDS_SEE_REF " + mRefMgrp;
			}
			// The sub group and section parts are appended even when mRefMgrp is null.
			if (mRefSgrp != null)
			{
				footnote = footnote + "/" + mRefSgrp;
			}
			if (mRefSecId != null)
			{
				footnote = footnote + "/" + mRefSecId;
			}
			return footnote;
		}
	}
}
