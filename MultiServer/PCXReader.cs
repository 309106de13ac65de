/*
 * Parses section XML (given through xml) into a Section holding header fields, section and column
 * footnotes, rows and row footnotes. ReadParts parses a different document shape, a root with
 * PARTROW children, into partDescList keyed by part number, and does not touch section. Rows are
 * parsed before row footnotes because the footnotes are attached to rows found by row number. Any
 * parsing failure, including a non-numeric row number or level, is rethrown as an ASoapException
 * with code 500.
 */
using System;
using System.Xml;
using System.Collections; 
using System.Data.OleDb;
using System.IO;
using System.Runtime.InteropServices;
namespace MultiServer
{
	[ComVisible(false)]
	public class PCXReader
	{
		//properties
		private string mXml;
		/// <summary>
		/// Input for both Read and ReadParts; it must be set before either one is called.
		/// </summary>
		public string xml{ set {mXml = value;} }

		private string mPicturePath;
		/// <summary>
		/// Joined directly in front of the picture file name with no separator added, so it needs
		/// its own trailing separator.
		/// </summary>
		public string picturePath{ set {mPicturePath = value;} }

		private Section mSection;
		/// <summary>
		/// Replaced with a new object at the start of every Read.
		/// </summary>
		public Section section{ get {return mSection;} }

		//is only assigned data when applying ReadParts
		private SortedList mPartDescList;
		public SortedList partDescList{get{return mPartDescList;}}

		//constructor
		public PCXReader()
		{
		}
		//public methods
		public void Read()
		{
			try
			{
				XmlNode node = null;
				StringReader src = new StringReader (mXml);
				//load xml
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.Load(src);
				
				XmlNode root = doc.DocumentElement;
				mSection = new Section();
				//get main group
				node = root.SelectSingleNode("S/MGRP");
				if(node != null)
				{
					string t = node.InnerText;
					if(t.Length == 1)
						t = "0" + t;
					mSection.mMgrp = t;
				}
				//get subgroup
				node = root.SelectSingleNode("S/SGRP");
				if(node != null)
				{
					string t = node.InnerText;
					if(t.Length == 1)
						t = "0" + t;
					mSection.mSgrp = t;
				}
				//get section id
				node = root.SelectSingleNode("S/SECID");
				if(node != null)
				{
					// SECID is left-padded to four characters: "12" becomes "0012".
					string t = "";
					for(int i=0;i<(4-node.InnerText.Length);i++)
						t += "0";
					t += node.InnerText;
					mSection.mSecid = t;
				}
				//SB_NAME
				node = root.SelectSingleNode("S/SHTEXT");
				if(node != null)
					mSection.mName = node.InnerText;
				//VARIANT
				node = root.SelectSingleNode("S/VARIANT");
				if(node != null)
					mSection.mVariant = node.InnerText;
				//LIMIT1
				node = root.SelectSingleNode("S/LIMIT1");
				if(node != null)
					mSection.mLimit1 = node.InnerText;
				//LIMIT2
				node = root.SelectSingleNode("S/LIMIT2");
				if(node != null)
					mSection.mLimit2 = node.InnerText;
				//LIMIT3
				node = root.SelectSingleNode("S/LIMIT3");
				if(node != null)
					mSection.mLimit3 = node.InnerText;
				//LIMIT4
				node = root.SelectSingleNode("S/LIMIT4");
				if(node != null)
					mSection.mLimit4 = node.InnerText;
				//LIMIT5
				node = root.SelectSingleNode("S/LIMIT5");
				if(node != null)
					mSection.mLimit5 = node.InnerText;
				//COLUMN_HEADING
				node = root.SelectSingleNode("S/COLUMN_A_TEXT");
				if(node != null)
					mSection.mColHeadingA = node.InnerText;
				//COLUMN_HEADING
				node = root.SelectSingleNode("S/COLUMN_B_TEXT");
				if(node != null)
					mSection.mColHeadingB = node.InnerText;
				//COLUMN_HEADING
				node = root.SelectSingleNode("S/COLUMN_C_TEXT");
				if(node != null)
					mSection.mColHeadingC = node.InnerText;
				//COLUMN_HEADING
				node = root.SelectSingleNode("S/COLUMN_D_TEXT");
				if(node != null)
					mSection.mColHeadingD = node.InnerText;
				//picture
				node = root.SelectSingleNode("S/PICT");
				if(node != null)
				{
					string n = node.InnerText;
					// Forces a .tif extension: "p100.gif" becomes "p100.tif", and a name with no
					// extension gets ".tif" appended.
					mSection.mPict = Path.ChangeExtension(n,".tif");
					// Uses the freshly assigned mSection.mPict through the section property,
					// giving mPicturePath plus the .tif name.
					mSection.mPicturePath = mPicturePath + section.mPict;
				}
				//footnotes
				XmlNodeList footnoteNodeList = root.SelectNodes("//SECTION_FN");
				foreach(XmlNode footnoteNode in footnoteNodeList)
				{
					node = footnoteNode.SelectSingleNode("Footnote_Text");
					if(node != null)
						mSection.mFootnotes.Add(node.InnerText);

				}
				// Each column footnote goes to the A, B, C or D list by its Column_Name; other
				// names and entries without text are ignored.
				XmlNodeList colHeadFootNoteNodeList = root.SelectNodes("//COL_HEAD_FN");
				foreach(XmlNode colHeadNode in colHeadFootNoteNodeList)
				{
					node = colHeadNode.SelectSingleNode("Column_Name");
					if(node != null)
					{
						if(node.InnerText == "A")
						{
							node = colHeadNode.SelectSingleNode("Footnote_Text");
							if(node != null)
								mSection.mColAFootnotes.Add(node.InnerText);
						}
						else if(node.InnerText == "B")
						{
							node = colHeadNode.SelectSingleNode("Footnote_Text");
							if(node != null)
								mSection.mColBFootnotes.Add(node.InnerText);
						}
						else if(node.InnerText == "C")
						{
							node = colHeadNode.SelectSingleNode("Footnote_Text");
							if(node != null)
								mSection.mColCFootnotes.Add(node.InnerText);
						}
						else if(node.InnerText == "D")
						{
							node = colHeadNode.SelectSingleNode("Footnote_Text");
							if(node != null)
								mSection.mColDFootnotes.Add(node.InnerText);
						}
					}

				}
				//rows

				XmlNodeList sectionRowNodeList = root.SelectNodes("//SR");
				PCASectionRow row;
				// Every SR element anywhere in the document becomes one row, added in document
				// order; fields whose element is absent stay null.
				foreach(XmlNode sectionRowNode in sectionRowNodeList)
				{
					row = new PCASectionRow();
					node = sectionRowNode.SelectSingleNode("SECTION_ROW_NR");
					if(node != null)
						row.mRowNo = int.Parse(node.InnerText);
					node = sectionRowNode.SelectSingleNode("PICTURE_POSITION");
					if(node != null)
						row.mPicturePosition = node.InnerText;
					node = sectionRowNode.SelectSingleNode("PART_NR");
					if(node != null)
						row.mPartNumber = node.InnerText;
					node = sectionRowNode.SelectSingleNode("COMPONENT_CODE");
					if(node != null)
						row.mCompCode = node.InnerText;
					node = sectionRowNode.SelectSingleNode("PART_NOTES");
					if(node != null)
						row.mPartNotes = node.InnerText;
					node = sectionRowNode.SelectSingleNode("SUPERSESSION_NR");
					if(node != null)
						row.mSuperSession = node.InnerText;
					node = sectionRowNode.SelectSingleNode("EXCHANGE_CODE");
					if(node != null)
						row.mExchangeCode = node.InnerText;
					node = sectionRowNode.SelectSingleNode("KIT");
					if(node != null)
						row.mKit = node.InnerText;
					node = sectionRowNode.SelectSingleNode("SECTION_ROW_TEXT");
					if(node != null)
						row.mRowText = node.InnerText;
					node = sectionRowNode.SelectSingleNode("QUANT_A");
					if(node != null)
						row.mQuantity_A = node.InnerText;
					node = sectionRowNode.SelectSingleNode("QUANT_B");
					if(node != null)
						row.mQuantity_B = node.InnerText;
					node = sectionRowNode.SelectSingleNode("QUANT_C");
					if(node != null)
						row.mQuantity_C = node.InnerText;
					node = sectionRowNode.SelectSingleNode("QUANT_D");
					if(node != null)
						row.mQuantity_D = node.InnerText;
					node = sectionRowNode.SelectSingleNode("TEXTVALUE");
					if(node != null)
						row.mDescription = node.InnerText;
					node = sectionRowNode.SelectSingleNode("LEVELS");
					// LEVELS must also be an integer, or the whole Read fails.
					if(node != null)
						row.mLevels = int.Parse(node.InnerText);
					node = sectionRowNode.SelectSingleNode("REF_MAINGROUP");
					if(node != null)
						row.mRefMgrp = node.InnerText;
					node = sectionRowNode.SelectSingleNode("REF_SUBGROUP");
					if(node != null)
						row.mRefSgrp = node.InnerText;
					node = sectionRowNode.SelectSingleNode("REF_SECTION");
					if(node != null)
						row.mRefSecId = node.InnerText;
					mSection.mRows.Add(row);
				}
				// This loop must follow the row loop, since GetRow only finds rows already added.
				XmlNodeList footnoteRowNodeList = root.SelectNodes("//SR_FN");
				foreach(XmlNode footnoteRowNode in footnoteRowNodeList)
				{
					PCASectionRow iRow = null;
					node = footnoteRowNode.SelectSingleNode("Section_row_nr");
					if(node != null)
					{
						int iRowNo = int.Parse(node.InnerText);
						// Takes the first row with that number; if none matches, or Section_row_nr
						// is missing, iRow stays null and the footnote is dropped.
						iRow = mSection.GetRow(iRowNo);
					}
					node = footnoteRowNode.SelectSingleNode("Footnote_Text");
					if(node != null && iRow != null)
						iRow.mFootnotes.Add(node.InnerText);

				}
				//close
				src.Close();
			}
			catch(Exception e)
			{
				throw new ASoapException(this,500,"Unhandled Exception",e);
			}
		}
		/// <summary>
		/// Replaces partDescList on each call. Each direct PARTROW child of the root becomes a
		/// PartDesc, and Description may be missing.
		/// </summary>
		public void ReadParts()
		{
			try
			{
				XmlNode node = null;
				StringReader src = new StringReader (mXml);
				//load xml
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.Load(src);
				
				XmlNode root = doc.DocumentElement;
				XmlNodeList partNodeList = root.SelectNodes("PARTROW");
				mPartDescList = new SortedList();
				foreach(XmlNode partNode in partNodeList)
				{
					PartDesc desc = new PartDesc();
					//PART_NR
					node = partNode.SelectSingleNode("PART_NR");
					if(node != null)
						desc.mPartNo = node.InnerText;
					//DESCRIPTION
					node = partNode.SelectSingleNode("Description");
					if(node != null)
						desc.mPartDesc = node.InnerText;
					// Rows without PART_NR are skipped, and for repeated part numbers the first
					// entry wins.
					if(desc.mPartNo != null && !mPartDescList.ContainsKey(desc.mPartNo))
						mPartDescList.Add(desc.mPartNo,desc);
					
				}
				//close
				src.Close();
			}
			catch(Exception e)
			{
				throw new ASoapException(this,500,"Unhandled Exception",e);
			}
		}


		/// <summary>
		/// One part number and its description, stored by ReadParts in partDescList.
		/// </summary>
		[ComVisible(false)]
		public class PartDesc
		{
			public string mPartNo; 
			public string mPartDesc; 
		}
		/// <summary>
		/// A parsed section: string fields stay null when their element was absent, and every list
		/// starts empty. The helper methods rely on that null check.
		/// </summary>
		[ComVisible(false)]
		public class Section
		{
			public string mMgrp; 
			public string mSgrp;
			public string mSecid;
			public string mName;
			public string mVariant;
			public string mLimit1;
			public string mLimit2;
			public string mLimit3;
			public string mLimit4;
			public string mLimit5;
			public string mColHeadingA;
			public string mColHeadingB;
			public string mColHeadingC;
			public string mColHeadingD;
			/// <summary>
			/// Footnotes for column headings A to D, filled from COL_HEAD_FN; GetColHeadingText
			/// appends them to the heading.
			/// </summary>
			public ArrayList mColAFootnotes = new ArrayList();
			public ArrayList mColBFootnotes = new ArrayList();
			public ArrayList mColCFootnotes = new ArrayList();
			public ArrayList mColDFootnotes = new ArrayList();
			public string mPict;
			public string mPicturePath;
			public ArrayList mFootnotes = new ArrayList();
			/// <summary>
			/// Holds PCASectionRow objects in the order they appear in the document.
			/// </summary>
			public ArrayList mRows = new ArrayList();

			/// <summary>
			/// True as soon as any row had a COMPONENT_CODE element, even one with empty text,
			/// since only null counts as absent.
			/// </summary>
			public bool HasCompCode()
			{
				IEnumerator e = mRows.GetEnumerator(0,mRows.Count);
				while(e.MoveNext())
				{
					PCASectionRow row = (PCASectionRow) e.Current;
					if(row.mCompCode != null)
						return true;
				}
				return false;
			}
			/// <summary>
			/// True when any row had an EXCHANGE_CODE or a KIT element.
			/// </summary>
			public bool HasExchangeOrKit()
			{
				IEnumerator e = mRows.GetEnumerator(0,mRows.Count);
				while(e.MoveNext())
				{
					PCASectionRow row = (PCASectionRow) e.Current;
					if(row.mExchangeCode != null || row.mKit != null)
						return true;
				}
				return false;
			}
			/// <summary>
			/// Linear scan that returns the first row with a matching number, or null.
			/// </summary>
			public PCASectionRow GetRow(int rowNo)
			{
				IEnumerator e = mRows.GetEnumerator(0,mRows.Count);
				while(e.MoveNext())
				{
					PCASectionRow row = (PCASectionRow) e.Current;
					if(row.mRowNo == rowNo)
						return row;
				}
				return null;
			}
			public string GetColHeadingAText()
			{
				return GetColHeadingText(mColHeadingA,mColAFootnotes);
			}
			public string GetColHeadingBText()
			{
				return GetColHeadingText(mColHeadingB,mColBFootnotes);
			}
			public string GetColHeadingCText()
			{
				return GetColHeadingText(mColHeadingC,mColCFootnotes);
			}
			public string GetColHeadingDText()
			{
				return GetColHeadingText(mColHeadingD,mColDFootnotes);
			}
			/// <summary>
			/// Counts the header lines printed above the rows. Example: two section footnotes give
			/// 2 + 1 blank = 3; LIMIT1 adds 2 (5), LIMIT2 adds 1 (6); heading A plus a footnote on
			/// column B add one heading line and one line per column, giving 9.
			/// </summary>
			public int NoOfSectionRows()
			{
				int count = 0;
				//section footnotes:
				count+=mFootnotes.Count; //one row per footnote
				if(count > 0)
					count++; //blank line under section footnotes
				//limits:
				if(mLimit1 != null)
					count += 2; //limit + blank line
				// LIMIT2 to LIMIT5 each add one line whether or not LIMIT1 is present.
				if(mLimit2 != null)
					count++;
				if(mLimit3 != null)
					count++;
				if(mLimit4 != null)
					count++;
				if(mLimit5 != null)
					count++;
				//col heads:
				if(mColHeadingA != null 
					|| mColAFootnotes.Count > 0
					|| mColHeadingB != null
					|| mColBFootnotes.Count > 0
					|| mColHeadingC != null
					|| mColCFootnotes.Count > 0
					|| mColHeadingD != null
					|| mColDFootnotes.Count > 0)
					count++;

				// A column counts when it has either a heading or at least one footnote.
				if(mColHeadingA != null || mColAFootnotes.Count > 0)
					count++;
				if(mColHeadingB != null || mColBFootnotes.Count > 0)
					count++;
				if(mColHeadingC != null || mColCFootnotes.Count > 0)
					count++;
				if(mColHeadingD != null || mColDFootnotes.Count > 0)
					count++;
				return count;
			}
			/// <summary>
			/// Heading followed by its footnotes: "Qty" with footnotes "1" and "2" gives "Qty,"
			/// then "Qty, 1", then "Qty, 1 2". With a null heading the result is "1 2", and with no
			/// footnotes the heading is returned unchanged, possibly null.
			/// </summary>
			private string GetColHeadingText(string colHeading,ArrayList footnotes)
			{
				string colHeadingString = colHeading;
				if(colHeadingString != null && colHeadingString.Length > 0 && footnotes.Count > 0)
					colHeadingString += ",";
				IEnumerator e = footnotes.GetEnumerator(0,footnotes.Count);
				while(e.MoveNext())
				{
					string footnote = (string) e.Current;
					// A space goes before a footnote only when some text comes before it, so the
					// first footnote after a missing heading has none.
					if(!string.IsNullOrEmpty(colHeadingString))
						colHeadingString += " ";
					colHeadingString += footnote;
				}
				return colHeadingString;
			}
		}
	}
}
