/*
 * Turns XML data into PDF reports by driving the report library's StiReport, which this class
 * extends. Each public print method reads its XML into the shared DataSet mDs and adds any missing
 * tables and columns through the verify helpers. It then reshapes rows into text the template can
 * show, loads a .mrt template from mAppLocation and enables, hides or moves template components.
 * Last, it calls render, which registers mDs, translates IDS_ texts and compiles, and export,
 * which writes the PDF to mTargetFile. Settings made through the write-only properties must be
 * made before the print call. String values under the application's registry key in
 * HKEY_LOCAL_MACHINE turn caching, font size reduction, editable PDF and the internal show, save
 * and dump steps on or off.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Xml;
using System.Drawing;

using Microsoft.Win32;

using Stimulsoft.Report;
using Stimulsoft.Report.Components;
using Stimulsoft.Report.Export;

using MultiBase.Resources;

namespace MultiReport {
	/// <summary>
	/// Inherits StiReport, so Load, Render, SaveDocument and Pages act on this object itself. Each
	/// print method loads its own template and replaces mDs, so one instance can run several print
	/// methods in turn.
	/// </summary>
	public class ReportManager : StiReport {
		/// <summary>
		/// Static, so it is shared by every ReportManager. The constructor only reselects resources
		/// when a new instance asks for a different language than the last one stored.
		/// </summary>
		private static string mLanguage              = string.Empty;
		/// <summary>
		/// Static and overwritten by every constructor call, so the font passed to the latest
		/// instance applies to all of them. An empty value makes getFontFamily fall back to Times
		/// New Roman.
		/// </summary>
		private static string mFont                  = string.Empty;
		/// <summary>
		/// Replaced by each print method and read by every helper below. printMultiPrintParts
		/// resets it after rendering, so the dataSet property returns an emptied set after that
		/// call.
		/// </summary>
		private              DataSet mDs             = null;
		private              string mAppLocation     = string.Empty;
		/// <summary>
		/// Passed unchanged to the PDF export settings as ImageResolution.
		/// </summary>
		private              float mImageResolution  = 150f;
		/// <summary>
		/// Read only by printOrder, to choose between the portrait and the landscape order
		/// template.
		/// </summary>
		private              Orientation mOrientation = Orientation.Portrait;
		/// <summary>
		/// The PDF path that export deletes and then writes. CheckInternalDump also writes its dump
		/// files into this path's directory.
		/// </summary>
		private              string mTargetFile      = string.Empty;
		/// <summary>
		/// Concatenated directly with the picture file name, with no separator added, so it must
		/// end with one.
		/// </summary>
		private              string mPicturePath     = string.Empty;
		/// <summary>
		/// Printed under the chassis or engine label by SetPartLabelText, and only when non-empty.
		/// </summary>
		private              string mIndividNo       = string.Empty;
		/// <summary>
		/// Chooses the chassis label (true) or the engine label (false) for the individual number
		/// on the parts report.
		/// </summary>
		private              bool mIsChassi          = true;
		/// <summary>
		/// Used by printMultiPrintTimes and printTime. printOrder ignores it and reads its own
		/// time-unit flag from the order XML.
		/// </summary>
		private              bool mTimeUnit          = true;
		private              string mNoteText        = string.Empty;
		/// <summary>
		/// render can overwrite this from the CacheOn registry value, and the new value then stays
		/// for later calls on the same instance.
		/// </summary>
		private              bool mUseCache          = true;
		
		/// <summary>
		/// Attached to the compiled report's Rendering event in render, so it must be assigned
		/// before a print method runs.
		/// </summary>
		public               EventHandler              mRenderingEventHandler = null;
		/// <summary>
		/// Attached to the PDF export service's Exporting event on each export call.
		/// </summary>
		public               StiExportingEventHandler  mExportingEventHandler = null;

		public enum Orientation {
			Landscape,
			Portrait
		}

		#region Public properties
		/// <summary>
		/// Several print methods append the template name directly (mAppLocation + "x.mrt"), while
		/// printMultiPrintParts and printMaintenance use Path.Combine, so the value needs a
		/// trailing separator to work for all of them.
		/// </summary>
		public string appLocation {
			set {
				mAppLocation = value;
			}
		}
		public float imageResolution {
			set {
				mImageResolution = value;
			}
		}
		public Orientation orientation {
			set {
				mOrientation = value;
			}
		}
		public string targetFile {
			get {
				return mTargetFile;
			}
		}
		public string language {
			get {
				return mLanguage;
			}
		}
		/// <summary>
		/// Exposes the data of the last print call. After printMultiPrintParts the set has already
		/// been reset and holds no tables.
		/// </summary>
		public DataSet dataSet {
			get {
				return mDs;
			}
		}
		public string picturePath {
			set {
				mPicturePath = value;
			}
		}
		public string individNo {
			set {
				mIndividNo = value;
			}
		}
		public bool isChassi {
			set {
				mIsChassi = value;
			}
		}
		public bool timeUnit {
			set {
				mTimeUnit = value;
			}
		}
		public string noteText {
			set {
				mNoteText = value;
			}
		}
		/// <summary>
		/// May still be overridden inside render by the CacheOn registry value.
		/// </summary>
		public bool useCache {
			set {
				mUseCache = value;
			}
		}
		#endregion Public properties

		#region Public methods
		/// <summary>
		/// Chains to the three-argument constructor with an empty font, so getFontFamily will use
		/// Times New Roman.
		/// </summary>
		public ReportManager(String targetFile, String language) : this(targetFile, language, string.Empty) {}
		/// <summary>
		/// Only stores the settings. Templates and data are loaded later, by the print methods.
		/// </summary>
		public ReportManager(String targetFile, String language, string font) {
			this.mTargetFile  = targetFile;
			mFont             = font;
			// Skips reloading the resource language when it already matches the static value,
			// because that value persists across instances.
			if (mLanguage     != language) {
				mLanguage     = language;
				AResources.selectLanguage(mLanguage);
			}
		}

		/// <summary>
		/// Multi-section parts list read from an XML file. The columns are checked before the
		/// template loads, and all data shaping happens before render because render registers mDs
		/// as it stands at that moment.
		/// </summary>
		public void printMultiPrintParts(String partSectionXmlFile) {
			mDs                              = new DataSet("MultiPrintParts");
			// InferSchema builds the tables and columns from the XML itself, so absent elements
			// leave absent columns, which verifyColumnPart and verifyColumnMultiPrintPart then
			// add.
			mDs.ReadXml(partSectionXmlFile, XmlReadMode.InferSchema);
			verifyColumnPart();
			verifyColumnMultiPrintPart();
			DataTable tblS                   = verifyTable(mDs, "S");
			// More than 200 section rows counts as a big print. Its rendered pages are then
			// written to disk and reloaded before export to release memory.
			Boolean bigPrint                 = tblS.Rows.Count>200;
			Load(Path.Combine(mAppLocation, "MultiPrintPartsReport.mrt"));
			// The order matters: remarks read RefText from the S table, section ids take padded
			// numbers from S rows, and the TOC step writes SortOrder back into S before render.
			SetMultiPrintPartReportImage();
			setMultiPrintRemark();
			setMultiPrintSectionId();
			setTocSectionHeadings();
			render();
			// The pages are already rendered, so the source data can be dropped before the
			// memory-heavy save and export.
			mDs.Reset();
			string cacheFile=null;
			if (bigPrint) {
				// Saves the rendered document to a temp file, clears the report and forces a
				// collection. Reloading the file then leaves only the rendered pages in memory.
				cacheFile                       = save();
				base.Reset();
				System.GC.Collect(0);
				// Puts the chassis flag, individual number and cache flag back to their defaults
				// for the next use of this instance.
				mIsChassi                      = true;
				mIndividNo                     = string.Empty;
				mUseCache                      = true;
				load(cacheFile);
				File.Delete(cacheFile);
			}
			// When the InternalView registry flag shows the report in the viewer, the PDF export
			// is skipped. InternalSave still gets its chance in between.
			Boolean showed=CheckInternalShow();
			CheckInternalSave();
			if (!showed) {
				export();
			}
			mDs.Reset();
			base.Reset();
		}
		#endregion Public methods


		/// <summary>
		/// Builds the REMARK text of every SR row for the multi-section parts list. Footnotes are
		/// matched by section and row number, because row numbers repeat across sections.
		/// </summary>
		private void setMultiPrintRemark() {
			// Maps each ROWS_Id to its SECTION_Id from the Rows table. Only the first section seen
			// for an id is kept.
			Hashtable srHt              = new Hashtable();
			DataTable tbSr              = mDs.Tables["Rows"];
			foreach (DataRow r in tbSr.Rows) {
				Int32 SECTION_Id        = GetIntValue(tbSr, r, "SECTION_Id");
				Int32 ROWS_Id           = GetIntValue(tbSr, r, "ROWS_Id");
				if (!srHt.ContainsKey(ROWS_Id)) {
					srHt.Add(ROWS_Id, SECTION_Id);
				}
			}

			Hashtable fnListHt          = GetMultiPrintSectionRowFootnote();

			int seqNo = 0;

			DataTable SR                = mDs.Tables["SR"];
			foreach (DataRow r in SR.Rows) {
				int rowsId              = GetIntValue(SR, r, "ROWS_Id");
				// Every SR ROWS_Id must be present in the Rows map. A missing key gives null, and
				// unboxing that throws.
				int sectionId           = (int)srHt[rowsId];

				// Fields are joined in a fixed order: supersession number, part notes, row text,
				// footnote, serial limits, cross reference. Once remark is non-empty, each check
				// adds a space even if the field just added was empty.
				string remark           = GetValue(SR, r, "SUPERSESSION_NR");

				if (remark.Trim()       != String.Empty) {
					remark += " ";
				}
				remark                  += GetValue(SR, r, "PART_NOTES");
				if (remark.Trim()       != String.Empty) {
					remark += " ";
				}
				remark                  += GetValue(SR, r, "SECTION_ROW_TEXT");
				if (remark.Trim()       !=String.Empty) {
					remark              += " ";
				}
				string sectionRowNr     = GetValue(SR, r, "Section_row_nr");
				// Key such as "12:0040", built the same way as in GetMultiPrintSectionRowFootnote,
				// so the two lookups line up.
				string fnKey            = string.Format("{0}:{1}", sectionId, sectionRowNr);
				remark                  += fnListHt[fnKey]==null?string.Empty:(string)fnListHt[fnKey];
				// Six-digit, zero-padded counter in row order, for example 7 becomes "000007". It
				// keeps the original row order when the report sorts this string column.
				SetValue(SR, r, "sequenceNo", String.Format("{0:000000}", seqNo++));
				// Checks SERIAL_NR_LIMIT1 through SERIAL_NR_LIMIT8 and appends each non-empty
				// value followed by a space.
				for (Int32 i=1;i<9; i++) {
					string name         = string.Format("SERIAL_NR_LIMIT{0}", i);
					string text         = GetValue(SR, r, name);
					if (text            != string.Empty) {
						remark          = remark + text + " ";
					}
				}

				string gr               = GetValue(SR, r, "REF_MAINGROUP");
				string sgr              = GetValue(SR, r, "REF_SUBGROUP");
				string sect             = GetValue(SR, r, "REF_SECTION");
				// Adds a cross reference only when a main group is given. For example RefText
				// "See", group "21", subgroup "3" and section "05" give "See 21/3/05".
				if (gr                  !=String.Empty) {
					DataTable tblS      = mDs.Tables["S"];
					DataRow rowS        = tblS.Rows[0];
					string see          = GetValue(tblS, rowS, "RefText");
					remark              += string.Format("{0} {1}/{2}", see, gr, sgr);
					if (sect            !=String.Empty) {
						remark          = remark + "/" + sect;
					}
				}
				SetValue(SR, r, "REMARK", remark);
				// ------------------------------
				// Compatible with Echo design
				// ------------------------------
				string sLevel           = GetValue(SR, r, "LEVELS");

				// LEVELS gives the indentation depth as bullets before the description, for
				// example "2" turns "Bolt" into "••Bolt". Int16.Parse throws on a non-numeric
				// value.
				if (sLevel != null && sLevel != String.Empty) {
					String prefix        = String.Empty;
					Int32 l              = Int16.Parse(sLevel);
					for (int level       = 0; level < l; level++) {
						prefix           = prefix + "•" ;
					}
					String desc          = GetValue(SR, r, "TEXTVALUE");
					SetValue(SR, r, "TEXTVALUE", prefix + desc);
				}
			}
		}

		/// <summary>
		/// Rewrites the PICT of each S row into a full .tif path, and falls back to the install
		/// folder's noimage.tif when the file is absent. It throws if the registry install path is
		/// missing.
		/// </summary>
		private void SetMultiPrintPartReportImage() { 
			// ------------------------------
			// No picture default is from registry
			// ------------------------------
			RegistryKey reg          = Registry.LocalMachine.OpenSubKey("Software\\Ixrano\\MultiCdView", false);
			if (reg                 == null) {
				throw new Exception("Expected Multi to be installed");
			}
			// The cast requires InstallPath to be a string registry value.
			string regString         = (string)reg.GetValue("InstallPath");
			if (regString           == null || regString == String.Empty) {
				throw new Exception("Expected Multi to be installed");
			}
			string noImage           = regString + @"\noimage.tif";
			DataTable tblS           = mDs.Tables["S"];
			foreach (DataRow rowS in tblS.Rows) {
				string pict          = GetValue(tblS, rowS, "PICT");
				// .cgm4 must be replaced first. Replacing .cgm first would turn "p.cgm4" into
				// "p.tif4".
				pict                 = pict.Replace(@".cgm4", ".tif").Replace(@".cgm", ".tif");
				string picturePath   = mPicturePath + pict;
				// Checks the combined path, so a missing picture never reaches the report as a
				// broken path.
				if (!File.Exists(picturePath)) {
					picturePath      = noImage;
				}
				SetValue(tblS, rowS, "PICT", picturePath);
			}
		}

		/// <summary>
		/// Copies each S row's short text, plus any variant, into its TOC entry as Heading, and
		/// copies the TOC SortOrder back onto the S row.
		/// </summary>
		private void setTocSectionHeadings() {
			DataTable tblS           = mDs.Tables["S"];
			DataTable tblToc         = mDs.Tables["SectionTOC"];
			Hashtable tblSHt         = new Hashtable();
			foreach (DataRow rowS in tblS.Rows) {
				string mg            = GetValue(tblS, rowS, "MGRP");
				string sg            = GetValue(tblS, rowS, "SGRP");
				string sec           = GetValue(tblS, rowS, "SECID");
				// Padding makes "1", "01" and "001" give the same key, for example MGRP "1", SGRP
				// "2", SECID "30" give "01:02:0030". Int32.Parse throws on empty or non-numeric
				// parts.
				string key           = string.Format("{0:D2}:{1:D2}:{2:D4}",
					Int32.Parse(mg), Int32.Parse(sg), Int32.Parse(sec));
				// Hashtable.Add throws on a second S row with the same group, subgroup and
				// section, so each section must appear once.
				tblSHt.Add(key, rowS);
			}
			foreach (DataRow rowToc in tblToc.Rows) {
				string mg            = GetValue(tblToc, rowToc, "Maingroup");
				string sg            = GetValue(tblToc, rowToc, "Subgroup");
				string sec           = GetValue(tblToc, rowToc, "Section");
				string sortOrder     = GetValue(tblToc, rowToc, "SortOrder");
				string key           = string.Format("{0:D2}:{1:D2}:{2:D4}",
					Int32.Parse(mg), Int32.Parse(sg), Int32.Parse(sec));
				// Every TOC entry needs a matching S row. A missing key leaves rowS null, and the
				// next GetValue then fails.
				DataRow rowS         = (DataRow)tblSHt[key];
				string shText        = GetValue(tblS, rowS, "SHTEXT");
				string variant       = GetValue(tblS, rowS, "VARIANT");
				// A variant is appended in brackets, for example "Brakes, [LHD]".
				if (variant          != string.Empty) {
					shText           = shText + ", [" + variant + "]";
				}
				SetValue(tblToc, rowToc, "Heading", shText );
				SetValue(tblS, rowS, "SortOrder", sortOrder);
			}
		}

		/// <summary>
		/// Fills the string MGRP, SGRP and SECID columns of each SECTION row from the first S row
		/// with the same SECTION_Id, zero-padded to 2, 2 and 4 digits. For example "5" becomes
		/// "05".
		/// </summary>
		private void setMultiPrintSectionId() {
			// Unzip Sectioninfo 
			DataTable tblSecInfo     = mDs.Tables["SECTION"];
			DataTable tblS           = mDs.Tables["S"];
			foreach (DataRow rowSec in tblSecInfo.Rows) {
				int SECTION_Id       = GetIntValue(tblSecInfo, rowSec, "SECTION_Id");
				// A null SECTION_Id reads as -1 and builds "SECTION_Id = -1". rowArr[0] throws
				// when no S row matches.
				DataRow[] rowArr     = tblS.Select("SECTION_Id = " + SECTION_Id);
				int mgrp             = Int32.Parse(GetValue(tblS, rowArr[0], "MGRP"));
				SetValue(tblSecInfo, rowSec, "MGRP", string.Format("{0:D2}", mgrp));
				int sgrp             = Int32.Parse(GetValue(tblS, rowArr[0], "SGRP"));
				SetValue(tblSecInfo, rowSec, "SGRP", string.Format("{0:D2}", sgrp));
				int secId            = Int32.Parse(GetValue(tblS, rowArr[0], "SECID"));
				SetValue(tblSecInfo, rowSec, "SECID", string.Format("{0:D4}", secId));
				// Commits each edit at once. The later table and set AcceptChanges calls leave the
				// rendered data without pending changes.
				rowSec.AcceptChanges();
			}
			tblSecInfo.AcceptChanges();
			mDs.AcceptChanges();
		}

		/// <summary>
		/// Standard-times list read from an XML file. Unlike the parts list, the template is loaded
		/// before the data is read, which only works because render registers mDs later.
		/// </summary>
		public void printMultiPrintTimes(String timeSectionXmlFile) {
			Load(mAppLocation + "MultiPrintTimesReport.mrt");
			mDs                      = new DataSet("TimesData");
			mDs.ReadXml(timeSectionXmlFile, XmlReadMode.InferSchema);
			verifyColumnTime();
			DataTable tblS           = verifyTable(mDs, "S");

			foreach (DataRow row in tblS.Rows) {
				// Removes carriage returns so Windows line ends in the XML do not show as extra
				// breaks in the text fields.
				SetValue(tblS, row, "VAR", GetValue(tblS, row, "VAR").Replace("\r", ""));
				SetValue(tblS, row, "WORKDESC", GetValue(tblS, row, "WORKDESC").Replace("\r", ""));
				// In time-unit mode the standard time column is blanked on every row.
				if (mTimeUnit) {
					SetValue(tblS, row, "STANDARDTIME", string.Empty);
				}
			}

			// Uses the template's second page by index.
			StiPage page             = base.Pages[1];

			StiBand headBand         = page.Components["HeaderBand"] as StiBand;
			StiBand dataBand         = page.Components["DataBand"] as StiBand;

			if (!mTimeUnit) {
				// Without time units the price-unit heading and cell are hidden. The heading gets
				// a resource key as its text, and translateReport turns any text starting with
				// IDS_ into the resource string during render.
				headBand.Components["puHd"].Enabled = false;
				dataBand.Components["pu"].Enabled = false;
				StiText tuHd = headBand.Components["tuHd"] as StiText;
				tuHd.Text="IDS_OILIST_ST_TIME";
			}
			render();
			export();
		}

		/// <summary>
		/// Single-section parts report read from an XML string. The steps run in order: label texts
		/// set RefText, which setRemark uses, and formatPartList runs after setRemark because it
		/// tests whether REMARK has content.
		/// </summary>
		public void printParts(String partSectionXml) {
			// The string is read through an XmlTextReader, so the XML is passed in memory and no
			// file is used.
			StringReader o    = new StringReader(partSectionXml);
			mDs                      = new DataSet("PartsData");
			XmlTextReader tr         = new XmlTextReader(o);
			mDs.ReadXml(tr, XmlReadMode.InferSchema);
			verifyColumnPart();
			Load(mAppLocation + "PartsReport.mrt");
			SetPartLabelText();
			SetPartReportImage();
			setColumnText();
			setRemark();
			formatPartList();
			render();
			export();
		}

		/// <summary>
		/// Shows the A–D quantity column headings from the first S row and their footnotes. The
		/// columns are evaluated from D back to A, so only trailing empty columns are hidden.
		/// </summary>
		private void setColumnText() {
			StiPage page             = base.Pages[1];
			StiBand band             = (StiBand)page.Components["columnHeadingBand"];
			StiComponent aTextH      = band.GetComponents()["colAText"];
			StiComponent bTextH      = band.GetComponents()["colBText"];
			StiComponent cTextH      = band.GetComponents()["colCText"];
			StiComponent dTextH      = band.GetComponents()["colDText"];
			StiComponent hdH         = band.GetComponents()["colHd"];
			Hashtable fnList         = GetColHeadFootnote();
			DataTable tblS           = mDs.Tables["S"];
			DataRow rowS             = tblS.Rows[0];
			bool hasCol              = false;
			// hasCol turns true at the first shown column and stays true. For example, if D is
			// empty and C has text, D is hidden while B and A stay enabled even when empty.
			hasCol                   = setColumnText(hasCol, tblS, rowS, fnList, "D", dTextH) ? true : hasCol;
			hasCol                   = setColumnText(hasCol, tblS, rowS, fnList, "C", cTextH) ? true : hasCol;
			hasCol                   = setColumnText(hasCol, tblS, rowS, fnList, "B", bTextH) ? true : hasCol;
			hasCol                   = setColumnText(hasCol, tblS, rowS, fnList, "A", aTextH);
			// The shared heading is shown when at least one quantity column is shown.
			hdH.Enabled              = hasCol;
		}

		/// <summary>
		/// Builds the text for one column heading and enables or disables its component. It returns
		/// true when the column is shown, either because it has text or because a column already
		/// evaluated is shown.
		/// </summary>
		private bool setColumnText(bool hasCol, DataTable tbl, DataRow row, Hashtable fnList, string col, StiComponent colComp) {
			bool present             = false;
			string key               = "COLUMN_" + col + "_TEXT";
			string text              = GetValue(tbl, row, key);
			// A lone "." counts as no heading text.
			if (text                 == ".") {
				text                    = string.Empty;
			}
			if (text                 .Trim() != string.Empty) {
				text                 = text + " ";
			}
			// A column with no footnote gives null, which string concatenation treats as empty.
			// For example "Front" with footnote "1)" becomes "Front 1)".
			text                     = text + fnList[col];

			if (text                 .Trim() == string.Empty && !hasCol) {
				SetValue(tbl, row, key, string.Empty);
				// A hidden column gets a blank value and is moved to the top of its band.
				colComp.Enabled      = false;
				colComp.Top          = 0;
			}
			else {
				// Prefixes the column letter, for example "B Front 1)". A column kept only because
				// of hasCol gets just "B ".
				SetValue(tbl, row, key, col + " " +  text );
				colComp.Enabled      = true;
				present              = true;
			}
			return present;
		}

		/// <summary>
		/// Maps Column_id to its footnote text. Several footnotes for one column are joined with a
		/// space, for example "x" and "y" give "x y".
		/// </summary>
		private Hashtable GetColHeadFootnote() {
			Hashtable hashTable      = new Hashtable();
			DataTable tblCHFN        = mDs.Tables["COL_HEAD_FN"];
			foreach (DataRow rowCHFN in tblCHFN.Rows) {
				string columnId      = GetValue(tblCHFN, rowCHFN, "Column_id");
				string fnText        = GetValue(tblCHFN, rowCHFN, "Footnote_Text");
				if (hashTable.ContainsKey(columnId)) {
					hashTable[columnId]=  hashTable[columnId] + " " + fnText;
				}
				else {
					hashTable.Add(columnId, fnText);
				}
			}
			return hashTable;
		}

		/// <summary>
		/// Builds REMARK for each SR row in the single-section report, with the same field order
		/// and spacing as setMultiPrintRemark. Footnotes are looked up by section row number alone.
		/// </summary>
		private void setRemark() {
			Hashtable fnList         = GetSectionRowFootnote();
			DataTable tblSR          = mDs.Tables["SR"];
			foreach (DataRow rowSR in tblSR.Rows) {
				string remark        = GetValue(tblSR, rowSR, "SUPERSESSION_NR");
				if (remark           .Trim() != String.Empty) {
					remark           += " ";
				}
				remark               = remark + GetValue(tblSR, rowSR, "PART_NOTES");
				if (remark           .Trim() != String.Empty) {
					remark           += " ";
				}
				remark               = remark + GetValue(tblSR, rowSR, "SECTION_ROW_TEXT");
				if (remark           .Trim() != String.Empty) {
					remark           += " ";
				}
				Int32 SECTION_Id     = GetIntValue(tblSR, rowSR, "SECTION_Id");
				string sectionRowNr  = GetValue(tblSR, rowSR, "SECTION_ROW_NR");
				// Looks the footnote up by SECTION_ROW_NR, read from the SR table, against keys
				// built from SR_FN's Section_row_nr. The two values must be written the same way
				// to match.
				remark               = remark + (fnList[sectionRowNr]==null?string.Empty:(string)fnList[sectionRowNr]);
				for (Int32 i=1;i<9; i++) {
					string name      = string.Format("SERIAL_NR_LIMIT{0}", i);
					string text      = GetValue(tblSR, rowSR, name);
					if (text         != string.Empty) {
						remark       = remark + text + " ";
					}
				}
				string gr            = GetValue(tblSR, rowSR, "REF_MAINGROUP");
				string sgr           = GetValue(tblSR, rowSR, "REF_SUBGROUP");
				string sect          = GetValue(tblSR, rowSR, "REF_SECTION");
				if (gr               != String.Empty) {
					DataTable tblS   = mDs.Tables["S"];
					// The "see" text comes from the first S row, where SetPartLabelText has just
					// stored the resource text.
					DataRow rowS     = tblS.Rows[0];
					string see       = GetValue(tblS, rowS, "RefText");
					remark           = remark + string.Format("{0} {1}/{2}", see, gr, sgr);
					if (sect         != String.Empty) {
						remark       = remark + "/" + sect;
					}
				}
				SetValue(tblSR, rowSR, "REMARK", remark);
				// ------------------------------
				// Compatible with Echo design
				// ------------------------------
				string sLevel        = GetValue(tblSR, rowSR, "LEVELS");
				// Bullet prefix per level, as in the multi-section remarks.
				if (sLevel != null    && sLevel != String.Empty) {
					String prefix   =String.Empty;
					Int32 l         = Int16.Parse(sLevel);
					for (int level   = 0; level < l; level++) {
						prefix      = prefix + "•" ;
					}
					String desc     = GetValue(tblSR, rowSR, "TEXTVALUE");
					SetValue(tblSR, rowSR, "TEXTVALUE", prefix + desc);
				}
			}
		}

		/// <summary>
		/// Maps "sectionId:rowNr" to the joined footnote texts. Footnote rows only carry a list id,
		/// so the section is found through SR_FN_LIST first.
		/// </summary>
		private Hashtable GetMultiPrintSectionRowFootnote() {
			Hashtable srHt              = new Hashtable();

			DataTable tblSrFnList               = mDs.Tables["SR_FN_LIST"];
			foreach (DataRow r in tblSrFnList.Rows) {
				Int32 SECTION_Id        = GetIntValue(tblSrFnList, r, "SECTION_Id");
				Int32 SR_FN_LIST_Id     = GetIntValue(tblSrFnList, r, "SR_FN_LIST_Id");
				if (!srHt.ContainsKey(SR_FN_LIST_Id)) {
					srHt.Add(SR_FN_LIST_Id, SECTION_Id);
				}
			}

			Hashtable hashTable         = new Hashtable();
			DataTable tblSrFn           = mDs.Tables["SR_FN"];
			foreach (DataRow r in tblSrFn.Rows) {
				Int32 SR_FN_LIST_Id     = GetIntValue(tblSrFn, r, "SR_FN_LIST_Id");
				// Every SR_FN list id must be present in SR_FN_LIST. A missing one unboxes null
				// and throws.
				int sectionId           = (int)srHt[SR_FN_LIST_Id]; 
				string sectionRowNr     = GetValue(tblSrFn, r, "Section_row_nr");
				string key              = string.Format("{0}:{1}", sectionId, sectionRowNr);
				string fnText           = GetValue(tblSrFn, r, "Footnote_Text");
				// Repeated footnotes for the same row are joined with a space.
				if (hashTable.ContainsKey(key)) {
					hashTable[key]=  hashTable[key] + " " + fnText;
				}
				else {
					hashTable.Add(key, fnText);
				}
			}
			return hashTable;
		}

		/// <summary>
		/// Maps a section row number to its joined footnote texts. Row numbers are not made unique
		/// per section here, so this suits a report with one section.
		/// </summary>
		private Hashtable GetSectionRowFootnote() {
			Hashtable hashTable      = new Hashtable();
			DataTable tblSRFN        = mDs.Tables["SR_FN"];
			foreach (DataRow rowSRFN in tblSRFN.Rows) {
				string idRow         = GetValue(tblSRFN, rowSRFN, "Section_row_nr");
				string fnText        = GetValue(tblSRFN, rowSRFN, "Footnote_Text");
				if (hashTable.ContainsKey(idRow)) {
					hashTable[idRow]=  hashTable[idRow] + " " + fnText;
				}
				else {
					hashTable.Add(idRow, fnText);
				}
			}
			return hashTable;
		}

		/// <summary>
		/// Lays out the part list columns. Columns with no value in any SR row are hidden, and the
		/// columns left are placed side by side with no gaps.
		/// </summary>
		private void formatPartList() {
			ArrayList columns   = new ArrayList();
			PartListColumn column;
			// The list order is the left-to-right order on the page. Each entry gives the heading
			// component, the detail component and the data column or columns.
			column              = new PartListColumn("posHd", "pos", "PICTURE_POSITION");
			columns.Add(column);
			column              = new PartListColumn("partNrHd", "partNr", "PART_NR");
			columns.Add(column);
			column              = new PartListColumn("compHd", "comp", "COMPONENT_CODE");
			columns.Add(column);
			// The kit column counts as present when either KIT or EXCHANGE_CODE has a value in
			// some row.
			column              = new PartListColumn("kitHd", "kit", "KIT", "EXCHANGE_CODE");
			columns.Add(column);
			column              = new PartListColumn("remarkHd", "Remark", "REMARK");
			columns.Add(column);
			column              = new PartListColumn("qtyAHd", "qtyA", "QUANT_A");
			columns.Add(column);
			column              = new PartListColumn("qtyBHd", "qtyB", "QUANT_B");
			columns.Add(column);
			column              = new PartListColumn("qtyCHd", "qtyC", "QUANT_C");
			columns.Add(column);
			column              = new PartListColumn("qtyDHd", "qtyD", "QUANT_D");
			columns.Add(column);
			column              = new PartListColumn("descriptionHd", "description", "TEXTVALUE");
			columns.Add(column);

			DataTable tabSr     = mDs.Tables["SR"];

			StiPage page        = base.Pages[1];
			StiBand hdSec       = (StiBand)page.Components["partListHdBand"];
			StiBand sec         = (StiBand)page.Components["partListBand"];

			// The static fields are shared by every PartListColumn and must be set before position
			// and the display methods run.
			PartListColumn.rep       = this;
			PartListColumn.colSection= sec;
			PartListColumn.colHdSection= hdSec;
			PartListColumn.tab       = tabSr;
			int seqNo=0;
			// Every row is tested against every column, so a column is kept as soon as any row
			// fills it.
			foreach (DataRow row in tabSr.Rows) {
				foreach (PartListColumn col in columns) {
					col.test(row);
				}
				// Three-digit, zero-padded order key, for example 12 becomes "012".
				SetValue(tabSr, row, "sequenceNo", String.Format("{0:000}", seqNo++));
			}
			// Layout starts at the left offset 0.1. For example, widths 0.5 and 1.2 for the two
			// columns shown first, with the third hidden, put them at 0.1 and 0.6, and the fourth
			// at 1.8.
			double left         = 0.1;
			foreach (PartListColumn column2 in columns) {
				try {
					// Hidden columns return the same left, so the next shown column takes their
					// place.
					double nL   = column2.position(left);
					column2.displayHeading();
					column2.displayDetail();
					left     = nL;
				}
				catch(System.Exception e) {
					// Adds the column's ToString to the exception so the failing component names
					// show up in the message.
					throw new System.Exception("Not repositioned: " + column2, e);
				}
			}
		}

		/// <summary>
		/// Fills the first S row's label texts and turns the section footnote band and the serial
		/// number band on or off.
		/// </summary>
		private void SetPartLabelText() {
			DataTable tblS      = mDs.Tables["S"];
			DataRow rowS        = tblS.Rows[0];
			// Stores the localized "see" text that setRemark uses in cross references.
			SetValue(tblS, rowS, "RefText", MultiBase.Resources.AResources.GetString("IDS_SEE_REF"));
			if (mIndividNo != string.Empty) {
				if (mIsChassi) {
					SetValue(tblS, rowS, "IndividNo", MultiBase.Resources.AResources.GetString("IDS_CHASSI_NUMBER") + ": " + mIndividNo);
				}
				else {
					SetValue(tblS, rowS, "IndividNo", MultiBase.Resources.AResources.GetString("IDS_ENGINE_NUMBER") + ": " + mIndividNo);
				}
			}
			// ------------------------------
			// Section text footnotes exist?
			// ------------------------------
			StiPage page        = base.Pages[1];

			Boolean hasSectionText = false;
			DataTable tblSecFn  = mDs.Tables["SECTION_FN"];
			// Only the first SECTION_FN row decides. With no rows at all the band stays hidden.
			if (tblSecFn.Rows.Count>0) {
				DataRow rowSecFn=tblSecFn.Rows[0];
				hasSectionText = GetValue(tblSecFn, rowSecFn, "Footnote_Text")!=String.Empty;
			}
			StiBand secFnBand   = (StiBand)page.Components["sectionFotnooteBand"];
			secFnBand.Enabled   = hasSectionText;
			// ------------------------------
			// Serial number limitations exist?
			// ------------------------------
			bool hasSerialNr     = GetValue(tblS, rowS, "SLIM1") != string.Empty
								 ||(GetValue(tblS, rowS, "SLIM2") != string.Empty)
								 ||(GetValue(tblS, rowS, "SLIM3") != string.Empty)
								 ||(GetValue(tblS, rowS, "SLIM4") != string.Empty)
								 ||(GetValue(tblS, rowS, "SLIM5") != string.Empty)
								 ||(GetValue(tblS, rowS, "SLIM6") != string.Empty)
								 ||(GetValue(tblS, rowS, "SLIM7") != string.Empty)
								 ||(GetValue(tblS, rowS, "SLIM8") != string.Empty);
			// The band is shown when any of SLIM1 through SLIM8 in the first S row is non-empty.
			StiBand serialNrBand = (StiBand)page.Components["serialNumberBand"];
			serialNrBand.Enabled = hasSerialNr;
		}
		
		/// <summary>
		/// Handles only the first S row, and unlike the multi-section version it neither checks
		/// that the file exists nor falls back to a default picture.
		/// </summary>
		private void SetPartReportImage() {
			DataTable tblS          = mDs.Tables["S"];
			DataRow rowS            = tblS.Rows[0];
			string pict             = GetValue(tblS, rowS, "PICT");
			pict                    = pict.Replace(@".cgm4", ".tif").Replace(@".cgm", ".tif");
			SetValue(tblS, rowS, "PICT", mPicturePath + pict);
		}


		/// <summary>
		/// Prints a single time entry from an XML string. It uses the first S row and the caller's
		/// subgroup heading. Unlike printMultiPrintTimes it uses the template's first page.
		/// </summary>
		public void printTime(String timeXml, String individNo, String sgHeading) {
			Load(mAppLocation + "TimeReport.mrt");
			StringReader o    = new StringReader(timeXml);
			mDs               = new DataSet("TimesData");
			// No read mode is given, so the default mode decides how the schema is taken from the
			// XML.
			mDs.ReadXml(o);
			verifyColumnTime();
			DataTable tblS    = verifyTable(mDs, "S");
			DataRow row       = tblS.Rows[0];
			SetValue(tblS, row, "VAR", GetValue(tblS, row, "VAR").Replace("\r", ""));
			SetValue(tblS, row, "WORKDESC", GetValue(tblS, row, "WORKDESC").Replace("\r", ""));
			SetValue(tblS, row, "SubgroupName", sgHeading);

			if (individNo != string.Empty) {
				// The individual number is always labeled as a chassis number here.
				SetValue (tblS, row, "IndividNo",MultiBase.Resources.AResources.GetString("IDS_CHASSI_NUMBER")+": "+individNo);
			}
			StiPage page      = base.Pages[0];
			StiBand headBand  = (StiBand)page.Components["HeaderBand"];
			StiText puHd      = headBand.GetComponents()["puHd"] as StiText;
			StiText tuHd      = headBand.GetComponents()["tuHd"] as StiText;
			StiBand dataBand  = (StiBand)page.Components["DataBand"];
			StiText pu        = dataBand.GetComponents()["pu"] as StiText;
			StiText tu        = dataBand.GetComponents()["tu"] as StiText;

			// Without time units the time-unit heading shows the standard-time text and the
			// price-unit heading and cell are hidden. Otherwise both unit headings get their
			// resource texts.
			if (!mTimeUnit) {
				tuHd.SetText(MultiBase.Resources.AResources.GetString("IDS_OILIST_ST_TIME"));
				pu.Enabled = puHd.Enabled = false;
			} else {
				tuHd.SetText(MultiBase.Resources.AResources.GetString("IDS_ST_TU"));
				puHd.SetText(MultiBase.Resources.AResources.GetString("IDS_ST_PU"));
			}

			render();
			export();
		}

		/// <summary>
		/// Chassis report built from two XML strings: the chassis data and a separate main group
		/// list. isTruck chooses the truck or bus text for the group names.
		/// </summary>
		public void printChassi(String chassiXml, String maingroupsXml, bool isTruck) {
			mDs                     = new DataSet("ChassiData");
			StringReader cO         = new StringReader(chassiXml);
			XmlTextReader cTr       = new XmlTextReader(cO);
			mDs.ReadXml(cTr, XmlReadMode.InferSchema);
			DataSet mgDs            = new DataSet();
			StringReader mgO        = new StringReader(maingroupsXml);
			XmlTextReader mgTr      = new XmlTextReader(mgO);
			mgDs.ReadXml(mgTr, XmlReadMode.InferSchema);
			verifyColumnChassi();
			Load(mAppLocation + "ChassiReport.mrt");
			DataTable tblDescr      = verifyTable(mDs, "Description");
			DataTable tblMg         = verifyTable(mgDs, "MainGroup");
			// The main group table is copied because a DataTable can belong to only one DataSet.
			// The copy lets render register it with the rest of mDs.
			mDs.Tables.Add( tblMg.Copy());
			// ------------------------------
			// Compatible with other design, use sequenceNo to sort report
			// ------------------------------
			int seqNo = 0;

			// Replaces each description's group number with "number text", for example "5"
			// matching MAINGROUP_NR "05" with text "Engine" gives "05 Engine". The numbers are
			// compared as Int16, so padding does not matter, and unmatched rows keep the raw
			// number.
			foreach (DataRow rowDescr in tblDescr.Rows) {
				string mgStr        = GetValue(tblDescr, rowDescr, "Maingroup");
				Int16 mg            = Int16.Parse(mgStr);
				foreach (DataRow rowMg in tblMg.Rows) {
					string cmpStr   = GetValue(tblMg, rowMg, "MAINGROUP_NR");
					Int16 cmp       = Int16.Parse(cmpStr);
					if (mg          == cmp) {
						string mgText=GetValue(tblMg, rowMg, (isTruck?"TRUCK_TEXT":"BUS_TEXT"));
						mgStr       = String.Format("{0:00} {1}", cmp, mgText);
						SetValue(tblDescr, rowDescr, "Maingroup", mgStr);
						break;
					}
				}
				SetValue(tblDescr, rowDescr, "sequenceNo", String.Format("{0:000}", seqNo++));
			}
			// Runs after sequence numbers are assigned, because each Detail row copies the
			// sequenceNo of its left entry.
			MakeDetailTable(tblDescr);

			DataTable tblTab        = verifyTable(mDs, "Table");
			// The first row of Table holds the chassis header fields.
			DataRow rowTab          = tblTab.Rows[0];
			DataTable tblLocalMod   = verifyTable(mDs, "LOCALMOD");
			Boolean hasLocalMod     = tblLocalMod.Rows.Count>0;
			// Check local modification flag and ECO
			string hdlEcoNo         = GetValue(tblTab, rowTab, "HDL_ECONO");
			// An ECO number of "0" means none. It is blanked in the data so the report prints
			// nothing.
			if (hdlEcoNo            =="0") {
				hdlEcoNo            =string.Empty;
				SetValue(tblTab, rowTab, "HDL_ECONO", hdlEcoNo);
			}
			Boolean hasEcoNo        = hdlEcoNo != string.Empty;

			string ffuNo            = GetValue(tblTab, rowTab, "FFU_NO");
			Boolean hasFfu          = ffuNo!=string.Empty; 

			Boolean hasFfuVariantItem = false;
			DataTable tblFfuVariantItem = verifyTable(mDs, "FFU_VARIANT_ITEM");
			if (tblFfuVariantItem.Rows.Count > 0) {
				hasFfuVariantItem = true;
			}

			StiPage page            = base.Pages[0];
			StiBand adjustmentBand  = page.Components["adjustmentBand"] as StiBand;
			StiBand LocalmodHeaderBand=page.Components["LocalmodHeaderBand"] as StiBand;
			StiBand sOrderBand      = page.Components["sOrderBand"] as StiBand;
			StiBand sOrderHeaderBand= page.Components["sOrderHeaderBand"] as StiBand;
			StiBand ffuDetailBand   = page.Components["ffuDetailBand"] as StiBand;
			StiBand ffuVariantDetailBand= page.Components["ffuVariantDetailBand"] as StiBand;
			StiBand ffuBand         = page.Components["ffuBand"] as StiBand;
			// ------------------------------
			// Cust.eqp. bus
			// ------------------------------
			string custEqpBus       = GetValue(tblTab, rowTab, "CUST_EQP_BUS");
			StiBand specDataBand    = page.Components["custEqpBusData"] as StiBand;
			// Customer equipment counts only when it is neither null, empty nor "0".
			Boolean hasEqp          = custEqpBus!=null 
									  && (custEqpBus!=string.Empty) 
									  && (custEqpBus!= "0");

			StiText adjustmentTitle = (StiText)adjustmentBand.Components["adjustmentTitle"];
			// The adjustment title shows when there is any local change, FFU number, ECO number or
			// customer equipment.
			adjustmentTitle.Enabled = hasLocalMod || hasFfu || hasEcoNo ? true : hasEqp;
			specDataBand.Enabled    = hasEqp;
			ffuDetailBand.Enabled   = hasFfu;
			ffuVariantDetailBand.Enabled=hasFfuVariantItem;
			ffuBand.Enabled         = hasFfu;
			LocalmodHeaderBand.Enabled= hasLocalMod;
			// The service order header and band are tied to the ECO number.
			sOrderHeaderBand.Enabled= sOrderBand.Enabled = hasEcoNo;

			// Prefixes the labels in the data itself, for example "<chassis label>: 123456".
			SetValue(tblTab, rowTab, "CHASSISNO", MultiBase.Resources.AResources.GetString("IDS_CHASSI_NUMBER") + ": " + GetValue(tblTab, rowTab, "CHASSISNO"));
			SetValue(tblTab, rowTab, "CHASSI_TYPE", MultiBase.Resources.AResources.GetString("IDS_CHASSIS_TYPE") + ": " + GetValue(tblTab, rowTab, "CHASSI_TYPE"));
			render();
			export();
		}

		/// <summary>
		/// Engine report. The engine XML and the main group XML are read into the same mDs, so the
		/// MainGroup table is registered together with the engine data.
		/// </summary>
		public void printEngine(String engineXml, String maingroupsXml) {
			StringReader eO           = new StringReader(engineXml);
			mDs                       = new DataSet("EngineData");
			XmlTextReader tr          = new XmlTextReader(eO);
			mDs.ReadXml(tr, XmlReadMode.InferSchema);
			StringReader c            = new StringReader(maingroupsXml);
			XmlTextReader t           = new XmlTextReader(c);
			mDs.ReadXml(t, XmlReadMode.InferSchema);
			verifyColumnEngine();
			DataTable tblDescr        = mDs.Tables["Description"];
			DataTable tblMainGrp      = mDs.Tables["MainGroup"];
			string blank              = "[blank for A/M]";
			foreach (DataRow r in tblMainGrp.Rows) {
				string textvalue      = GetValue(tblMainGrp, r, "ENGINE_TEXT");
				// Main groups whose engine text is exactly this placeholder are deleted.
				// Descriptions in those groups then find no match and are removed below.
				if (textvalue         == blank) {
					r.Delete();
				}
			}
			// Commits the deletions so the following loops no longer see those main group rows.
			tblMainGrp.AcceptChanges();
			// ------------------------------
			// Compatible with other design, use sequenceNo to sort report
			// ------------------------------
			int seqNo = 0;

			foreach (DataRow rowDescr in tblDescr.Rows) {
				string variant        = GetValue(tblDescr, rowDescr, "Variant");
				string design         = GetValue(tblDescr, rowDescr, "Design");
				// Description rows with variant "FPC-0" and no design are dropped.
				bool deleteRow        = variant == "FPC-0" && design == string.Empty;
				if (deleteRow) {
					rowDescr.Delete();
				} else {
					string mgStr      = GetValue(tblDescr, rowDescr, "Maingroup");
					Int16 mg          = Int16.Parse(mgStr);
					Boolean found     = false;
					foreach (DataRow rowMain in tblMainGrp.Rows) {
						string cmpStr = GetValue(tblMainGrp, rowMain, "MAINGROUP_NR");
						Int16 cmp     = Int16.Parse(cmpStr);
						if (mg        == cmp) {
							string mgText = GetValue(tblMainGrp, rowMain, "ENGINE_TEXT");
							mgStr     = String.Format("{0:00} {1}", cmp, mgText);
							SetValue(tblDescr, rowDescr, "Maingroup", mgStr);
							found     = true;
							break;
						}
					}
					// Sequence numbers are only given to rows that are kept, so the numbers stay
					// gapless.
					if (found) {
						SetValue(tblDescr, rowDescr, "sequenceNo", String.Format("{0:000}", seqNo++));
					} else {
						rowDescr.Delete();
					}
				}
			}
			// Commits the deletions before MakeDetailTable reads the remaining rows.
			tblDescr.AcceptChanges();
			MakeDetailTable(tblDescr);
			// The template is loaded after the data is shaped. Only render needs both.
			Load(mAppLocation + "EngineReport.mrt");
			StiPage page              = base.Pages[0];

			StiBand specDataBand      = page.Components["engineSpecData"] as StiBand;
			StiText endUserLbl        = specDataBand.Components["endUserLbl"] as StiText;
			StiBand adjustmentBand    = page.Components["adjustmentBand"] as StiBand;
			StiBand sOrderHeaderBand  = page.Components["sOrderHeaderband"] as StiBand;

			DataTable tblTab          = verifyTable(mDs, "Table");
			DataRow rowTab            = tblTab.Rows[0];

			// Hides the end-user label text when the engine has no end user.
			if (GetValue(tblTab, rowTab, "EndUser") == string.Empty) {
				endUserLbl.SetText(string.Empty);
			} else {
				endUserLbl.SetText(MultiBase.Resources.AResources.GetString("IDS_TEXT_ENDUSER"));
			}

			SetValue(tblTab, rowTab, "ENGINE_NO", MultiBase.Resources.AResources.GetString("IDS_ENGINE_NUMBER") + ": " + GetValue(tblTab, rowTab, "ENGINE_NO"));
			// ENGINE_TYPE is filled from DESCR with the type label in front of it.
			SetValue(tblTab, rowTab, "ENGINE_TYPE", MultiBase.Resources.AResources.GetString("IDS_ENGINE_TYPE") + ": " + GetValue(tblTab, rowTab, "DESCR"));
			string ecoNo              = GetValue(tblTab, rowTab, "ECO_NO");
			// "0" means no ECO number. The blank value also hides the adjustment band and the
			// service order header.
			if (ecoNo                 == "0") {
				ecoNo                 = string.Empty;
				SetValue(tblTab, rowTab, "ECO_NO", ecoNo);
			}
			Boolean hasEcoText        = ecoNo!=string.Empty; 

			adjustmentBand.Enabled    = sOrderHeaderBand.Enabled = hasEcoText;
			render();
			export();
		}

		/// <summary>
		/// Note report for a chassis or an engine. The isChassi parameter, not the field, chooses
		/// which number and type columns are labeled.
		/// </summary>
		public void printNote(String individXml, String noteTxt, bool isChassi) {
			mDs = new DataSet("Data");
			StringReader o = new StringReader(individXml);
			XmlTextReader tr = new XmlTextReader(o);
			mDs.ReadXml(tr, XmlReadMode.InferSchema);
			verifyColumnNotes();
			DataTable tblTab = verifyTable(mDs, "Table");
			// All values go into the first Table row, whose columns verifyColumnNotes makes sure
			// exist.
			DataRow rowTab   = tblTab.Rows[0];
			SetValue(tblTab, rowTab, "NoteText", noteTxt);

			string tidTxt = String.Empty;
			if (isChassi) {
				tidTxt = MultiBase.Resources.AResources.GetString("IDS_CHASSI_NUMBER") + ": " + GetValue(tblTab, rowTab, "CHASSISNO");
			}
			else {
				tidTxt = MultiBase.Resources.AResources.GetString("IDS_ENGINE_NUMBER") + ": " + GetValue(tblTab, rowTab, "ENGINE_NO");
			}
			SetValue(tblTab, rowTab, "IndividNo", tidTxt);
			string tidType = String.Empty;
			if (isChassi) {
				tidType=MultiBase.Resources.AResources.GetString("IDS_CHASSIS_TYPE") + ": " + GetValue(tblTab, rowTab, "CHASSI_TYPE");
			}
			else {
				tidType=MultiBase.Resources.AResources.GetString("IDS_ENGINE_TYPE") + ": " + GetValue(tblTab, rowTab, "DESCR");
			}
			SetValue(tblTab, rowTab, "IndividType", tidType);
			Load(mAppLocation + "NoteReport.mrt");
			render();
			export();
		}

		// Help function for printOrder(...)
		private string rowType(string rt) {
			if (rt=="ST_ROW") {
				return MultiBase.Resources.AResources.GetString("IDS_OILIST_ST_TIMEDOT");
			}
			else if (rt == "PC_ROW") {
				return MultiBase.Resources.AResources.GetString("IDS_OILIST_PART_PARTS");
			}
			else if (rt == "MP_ROW") {
				return MultiBase.Resources.AResources.GetString("IDS_OILIST_MP_MENUPRICING");
			}
			else if (rt == "BLANK") {
				return string.Empty; 
			}
			return string.Empty;
		}

		// Help function for printOrder(...)
		private string adress(DataTable t, DataRow r) {
			string rt     = GetValue(t, r, "ROW_TYPE");
			string mgStr  = GetValue(t, r, "MGRP");
			string sgStr  = GetValue(t, r, "SGRP");
			string mpno   = GetValue(t, r, "MPNO");
			string timeno = GetValue(t, r, "TIMENO");
			string checkno= GetValue(t, r, "CHECKNO");
			string partNr = GetValue(t, r, "PART_NR");
			if (rt=="ST_ROW") {
				if (checkno             ==string.Empty) {
					return string.Format("{0}{1} {2}",mgStr,sgStr,timeno);
				}
				else {
					return string.Format("{0}{1} {2}-{3}",mgStr,sgStr,timeno,checkno);
				}
			}
			else if (rt == "PC_ROW") {
				return partNr;
			}
			else if (rt == "MP_ROW") {
				return string.Format("{0}{1} {2}",mgStr,sgStr, mpno);
			}
			else if (rt == "BLANK") {
				return string.Empty;
			}
			return string.Empty;
		}

		// Help function for printOrder(...)
		private string opType(DataTable t, DataRow r) {
			string rt     = GetValue(t, r, "ROW_TYPE");
			string opType = GetValue(t, r, "OPTYPE");
			string wo     = GetValue(t, r, "WO");
			string wt     = GetValue(t, r, "WT");
			string note   = GetValue(t, r, "NOTE");
			string textvalue=GetValue(t, r, "TEXTVALUE");
			if (rt=="ST_ROW") {
				string rtn = string.Format("{0}{1}{2}", opType, "/", wo);
				if (wt        != string.Empty) {
					rtn = rtn + ", " + wt;
				}
				return rtn;
			}
			else if (rt == "PC_ROW") {
				return textvalue;
			}
			else if (rt == "MP_ROW") {
				if (note      != string.Empty) {
					return string.Format("{0} [{1}]", wo, note);
				}
				else {
					return wo;
				}
			}
			else if (rt == "BLANK") {
				return string.Empty;
			}
			return string.Empty;
		}

		/// <summary>
		/// Overwrites the time and price cells that printOrder copied, following the order's flags.
		/// Menu-pricing and blank rows keep the copied values.
		/// </summary>
		private void copyTimeAndPrice(DataTable srcTab, DataRow srcRow, DataTable trgTab, DataRow trgRow, bool timeUnit, bool timePrice, bool partsPrice) {
			string rt                = GetValue(srcTab, srcRow, "ROW_TYPE");
			string partNr            = string.Empty;
			if (rt                   == "ST_ROW") {
				// In time-unit mode the price goes into LocalTime, or that cell is blanked when
				// time prices are off.
				if (timeUnit) {
					SetValue(trgTab, trgRow, "LocalTime", 
						timePrice?GetValue(srcTab, srcRow, "PRICE"):string.Empty);
				}
				else {
					// Otherwise the standard time goes into TU and the price into PU, with PU
					// blanked when time prices are off.
					SetValue(trgTab, trgRow, "TU", 
						GetValue(srcTab, srcRow, "STANDARDTIME"));
					SetValue(trgTab, trgRow, "PU", 
						timePrice?GetValue(srcTab, srcRow, "PRICE"):string.Empty);
				}
			}
			else if (rt == "PC_ROW") {
				// Parts rows show their price only when part prices are on. Their Variant column
				// shows the stock location.
				SetValue(trgTab, trgRow, "PU", 
						partsPrice?GetValue(srcTab, srcRow, "PRICE"):string.Empty);
				SetValue(trgTab, trgRow, "Variant", GetValue(srcTab, srcRow, "LOCATION"));
			}
			else if (rt == "MP_ROW") {
			}
			else if (rt == "BLANK") {
			}
		}

		/// <summary>
		/// Order report. Each order row and its menu-pricing children become rows of the Display
		/// table, and template columns and summary totals are shown or hidden by flags in the ORDER
		/// row.
		/// </summary>
		public void printOrder(String orderXml, String companyName) {
			mDs = new DataSet("Data");
			StringReader o = new StringReader(orderXml);
			XmlTextReader tr = new XmlTextReader(o);
			mDs.ReadXml(tr, XmlReadMode.InferSchema);
			verifyColumnOrder();
			DataTable tblOrder = verifyTable(mDs, "ORDER");
			DataRow rowOrder   = tblOrder.Rows[0];
			// The flags are true only for the exact lower-case text "true". The column name is
			// used as spelled in verifyColumnOrder.
			Boolean timeUnit   = GetValue(tblOrder, rowOrder, "TIME_UINT") == "true";

			Boolean orderTimeLoc = GetValue(tblOrder, rowOrder, "ORDER_LOCAL_TIMES")=="true";
			Boolean orderTimeFac = GetValue(tblOrder, rowOrder, "ORDER_FACTORY_TIMES")=="true";
			Boolean orderPrice = GetValue(tblOrder, rowOrder, "PART_PRICES")=="true";
			Boolean orderTimeP = GetValue(tblOrder, rowOrder, "TIME_PRICES")=="true";
			// Time prices count only in time-unit mode.
			Boolean timePrice  = orderTimeP && timeUnit;
			string OrderNo     = MultiBase.Resources.AResources.GetString("IDS_GENERALINFO_ORDERNUMBER") + ": " + GetValue(tblOrder, rowOrder, "ORDER_NO");

			SetValue(tblOrder, rowOrder, "ORDER_NO", OrderNo);
			DataTable tblDispl = verifyTable(mDs, "Display");
			DataTable tblRow   = verifyTable(mDs, "ORDER_ROW");
			foreach (DataRow r in tblRow.Rows) {
				// Create new row with presumption
				string rt      = GetValue(tblRow, r, "ROW_TYPE");
				// The Display row is filled before Rows.Add, so it never appears half-filled.
				DataRow dispRow= tblDispl.NewRow();
				dispRow.BeginEdit();
				SetValue(tblDispl, dispRow, "RowType", rowType(rt));
				SetValue(tblDispl, dispRow, "Adress", adress(tblRow,r));
				SetValue(tblDispl, dispRow, "OpType", opType(tblRow,r));
				SetValue(tblDispl, dispRow, "Variant", GetValue(tblRow,r,"VAR"));
				SetValue(tblDispl, dispRow, "Quantity", GetValue(tblRow, r, "ORDER_QUANT").Trim());
				SetValue(tblDispl, dispRow, "TU", GetValue(tblRow,r, "TU"));
				SetValue(tblDispl, dispRow, "PU", GetValue(tblRow,r, "PU"));
				SetValue(tblDispl, dispRow, "LocalTime", GetValue(tblRow,r, "LOCALTIME"));
				SetValue(tblDispl, dispRow, "LocalPrice", GetValue(tblRow,r, "LOCALPRICE"));
				copyTimeAndPrice(tblRow, r, tblDispl, dispRow, timeUnit, timePrice, orderPrice);
				tblDispl.Rows.Add(dispRow);
				tblDispl.AcceptChanges();
				mDs.AcceptChanges();

				// Add rows for MP if it the case.
				if (rt=="MP_ROW") {
					Int32 ORDER_ROW_Id = GetIntValue(tblRow,r, "ORDER_ROW_Id");
					DataTable tblMp = verifyTable(mDs, "MP_ROW");
					foreach (DataRow mp in tblMp.Rows) {
                        Int32 mpOrderRowId = GetIntValue(tblMp, mp, "ORDER_ROW_Id");
						// Children are matched by ORDER_ROW_Id. The inner loop scans all MP_ROW
						// rows for each parent.
						if (mpOrderRowId == ORDER_ROW_Id) {
							DataRow dispRow2 = tblDispl.NewRow();
							dispRow2.BeginEdit();
							SetValue(tblDispl, dispRow2, "RowType", "\t" + rowType(GetValue(tblMp,mp,"ROW_TYPE")));
							SetValue(tblDispl, dispRow2, "Adress", adress(tblMp,mp));
							SetValue(tblDispl, dispRow2, "OpType", opType(tblMp,mp));
							SetValue(tblDispl, dispRow2, "Variant", GetValue(tblMp,mp,"VAR"));
							SetValue(tblDispl, dispRow2, "Quantity", GetValue(tblMp,mp, "ORDER_QUANT").Trim());
							SetValue(tblDispl, dispRow2, "TU", GetValue(tblMp,mp, "TU"));
							SetValue(tblDispl, dispRow2, "PU", GetValue(tblMp,mp, "PU"));
							SetValue(tblDispl, dispRow2, "LocalTime", GetValue(tblMp,mp, "LOCALTIME"));
							SetValue(tblDispl, dispRow2, "LocalPrice", GetValue(tblMp,mp, "LOCALPRICE"));
							copyTimeAndPrice(tblMp, mp, tblDispl, dispRow2, timeUnit, timePrice, orderPrice);
							tblDispl.Rows.Add(dispRow2);
							tblDispl.AcceptChanges();
							mDs.AcceptChanges();
						}
					}
				}
			}

			if (this.mOrientation == Orientation.Portrait) {
				 Load(mAppLocation + "PortraitOrderReport.mrt");
			}
			else {
				 Load(mAppLocation + "LandscapeOrderReport.mrt");
			}

			// Looks the page up by its name, unlike the other reports, which use an index.
			StiPage page                  = base.Pages["Page1"];

			StiDataBand Summary           = (StiDataBand)page.Components["SummaryBand"];

			StiText txtTotalTU            = (StiText) Summary.GetComponents()["txtTotalTU"];
			StiText txtTotalTUValue       = (StiText) Summary.GetComponents()["txtTotalTUValue"];
			StiText txtTotalPU            = (StiText) Summary.GetComponents()["txtTotalPU"];
			StiText txtTotalPUValue       = (StiText) Summary.GetComponents()["txtTotalPUValue"];
			StiText txtTotalFactoryTime   = (StiText) Summary.GetComponents()["txtTotalFactoryTime"];
			StiText txtTotalFactoryTimeValue = (StiText) Summary.GetComponents()["txtTotalFactoryTimeValue"];
			StiText txtTotalPartPrice     = (StiText) Summary.GetComponents()["txtTotalPartPrice"];
			StiText txtTotalPartPriceValue= (StiText) Summary.GetComponents()["txtTotalPartPriceValue"];
			StiText txtTotalFactoryPrice  = (StiText) Summary.GetComponents()["txtTotalFactoryPrice"];
			StiText txtTotalFactoryPriceValue= (StiText) Summary.GetComponents()["txtTotalFactoryPriceValue"];

			StiDataBand DataBand          = (StiDataBand)page.Components["DataBand"];
			StiText tu                    = (StiText) DataBand.GetComponents()["tu"];
			StiText pu                    = (StiText) DataBand.GetComponents()["pu"];
			StiText localTime             = (StiText) DataBand.GetComponents()["localTime"];
			StiText localPrice            = (StiText) DataBand.GetComponents()["localPrice"];
			// For example: no time units, local times on, factory times off, part prices off, time
			// prices on. timePrice is then false, so the summary shows, tu and pu hide, the TU
			// total shows, the PU total hides, localTime shows and localPrice hides.
			Summary.Enabled               = orderTimeLoc || orderTimeFac || orderPrice ? true : timePrice ;
			// The factory price total needs both factory times and time prices.
			txtTotalFactoryPrice.Enabled  = txtTotalFactoryPriceValue.Enabled = orderTimeFac && timePrice ;
			txtTotalFactoryTime.Enabled  = txtTotalFactoryTimeValue.Enabled = orderTimeFac;
			tu.Enabled                    = timeUnit?true:orderTimeFac;
			pu.Enabled                    = timeUnit||(orderTimeFac&&timePrice) ? true : orderPrice;
			txtTotalTU.Enabled            = txtTotalTUValue.Enabled             = timeUnit?true:orderTimeLoc;
			txtTotalPU.Enabled            = txtTotalPUValue.Enabled             = timeUnit||(orderTimeLoc&&timePrice);
			localTime.Enabled=orderTimeLoc;
			localPrice.Enabled=orderTimeLoc&&timePrice;
			// ---------------------------------------------
			// From Time and Price
			// ---------------------------------------------
			txtTotalPartPrice.Enabled        = txtTotalPartPriceValue.Enabled        = orderPrice;
			// In time-unit mode the local totals are taken from the factory time total and the
			// price-unit total, and the total labels switch to the TU and PU texts.
			if (timeUnit) {
				SetValue(tblOrder, rowOrder, "TOTAL_LOCAL_TIMES",GetValue(tblOrder, rowOrder, "TOTAL_FACTORY_TIMES"));
				SetValue(tblOrder, rowOrder, "TOTAL_LOCAL_PRICE",GetValue(tblOrder, rowOrder, "TOTAL_PU"));
				txtTotalTU.SetText(MultiBase.Resources.AResources.GetString("IDS_ST_TOTAL_TU"));
				txtTotalPU.SetText(MultiBase.Resources.AResources.GetString("IDS_ST_TOTAL_PU"));
			}

			// ---------------------------------------------
			// Display report with the company footer.
			// ---------------------------------------------

			if (companyName != string.Empty) {
				StiPageFooterBand cpFooter = (StiPageFooterBand)page.Components["PageFooterBand"];
				StiText txtCompanyFooter = (StiText) cpFooter.GetComponents()["txtCompany"];
				txtCompanyFooter.Text  = companyName;
			}
			render();
			export();
		}

		/// <summary>
		/// Turns the first Document row's variantText into HTML, so lines starting with "¤" print
		/// as indented bullets. For example "Intro\n¤ Oil" becomes
		/// "&lt;br&gt;Intro&lt;br&gt;&amp;nbsp;&amp;nbsp;&amp;nbsp;•&amp;nbsp;Oil".
		/// </summary>
		private void VariantText2Html() {
			DataTable tblDoc = mDs.Tables["Document"];
			DataRow row      = tblDoc.Rows[0];
			System.Text.StringBuilder html = new System.Text.StringBuilder();
			bool inBullets   = false;
			var variantText  = GetValue(tblDoc, row, "variantText");
			var lines        = variantText.Split('\n');
			foreach (var l in lines) {
				// Leading spaces and tabs are dropped, and so is the trailing carriage return of
				// Windows line ends.
				string text  = l.TrimStart(new char[]{' ', '\t'}).TrimEnd(new char[]{'\r'});
				if (text.StartsWith("¤")) {
					// Removes every leading "¤" and space, so "¤ ¤ Oil" also gives "Oil".
					string txt = text.TrimStart(new char[] {'¤', ' '} );
					if (!inBullets) {
						inBullets= true;
					}
					html.AppendFormat("<br>&nbsp;&nbsp;&nbsp;•&nbsp;{0}", txt);
				}
				else {
					if (inBullets) {
						inBullets = false;
					}
					// Each line, bullet or not, begins with a break tag, so the result starts with
					// "<br>".
					html.AppendFormat("<br>{0}", text);
				}
			}
			SetValue(tblDoc, row, "variantText", html.ToString());
		}

		/// <summary>
		/// Adds a numeric level-2 code and a two-digit sort string to Level1, so the codes sort by
		/// number. It must run before verifyColumnMaintenance, which would otherwise create these
		/// columns as strings, and adding a column whose name already exists throws.
		/// </summary>
		private void CreateNumericLevel2SortOrder() {
			DataTable tblLevel1 = mDs.Tables["Level1"];
			DataColumn newColumn = new DataColumn("L2_Num_Code", Type.GetType("System.Int32"));
			tblLevel1.Columns.Add(newColumn);
			DataColumn newColMod1 = new DataColumn("L2_Sort_Code", Type.GetType("System.String"));
			tblLevel1.Columns.Add(newColMod1);
			tblLevel1.AcceptChanges();
			var rows = tblLevel1.Rows;
			foreach (DataRow r in rows) {
				// One leading letter is removed before parsing: "B7" gives 7 and "07", and "12"
				// gives 12 and "12". Codes that do not parse, such as "B" alone, keep DBNull in
				// both columns.
				String code = GetValue(tblLevel1, r, "L2Code");
				if (!String.IsNullOrEmpty(code)) {
					//Split off an initial letter if present
					if (Char.IsLetter(code[0])) {
						code = code.Substring(1);
					}
					int numeric = -1;
					if (Int32.TryParse(code, out numeric)) {
						r["L2_Num_Code"] = numeric;
						r["L2_Sort_Code"] = string.Format("{0:D2}", numeric);
					}
				}
			}
			mDs.AcceptChanges();
		}

		/// <summary>
		/// Adds the parent-child links the maintenance template needs. false means no unique or
		/// foreign-key constraints are created, so unmatched or duplicate keys do not throw.
		/// </summary>
		private void AddMaintenanceRelation() {
			DataTable tblActivity = mDs.Tables["Activity"];
			DataTable tblComponent = mDs.Tables["Component"];
			DataTable tblLevel1 = mDs.Tables["Level1"];

			//Relation component --> maintenance activity
			var componentRelation = new DataRelation("Component", tblComponent.Columns["id"], tblActivity.Columns["component"], false);
			mDs.Relations.Add(componentRelation);

			//Relation maintenance activity --> Level1 (level) + Level2
			var levelRelation = new DataRelation("Level", new DataColumn[] { tblLevel1.Columns["L1Id"], tblLevel1.Columns["L2Id"] }, new DataColumn[] { tblActivity.Columns["level1"], tblActivity.Columns["level2"] }, false);
			mDs.Relations.Add(levelRelation);
			mDs.AcceptChanges();
		}


		public void printMaintenance(String maiXml, string chassisNo, string chassisType) {
			try {
				this.getHasSpecFontLang();
				this.getFontFamily();

				// Editable PDF is on by default for this report. A TRUE or FALSE string in the
				// AllowEditablePdf registry value overrides it, and the finally block sets the
				// static option back to false for later reports.
				Stimulsoft.Report.StiOptions.Export.Pdf.AllowEditablePdf = true;
				string editablePDFRegKey = getRegistryString("AllowEditablePdf");
				if (IsBoolean(editablePDFRegKey)) {
					Stimulsoft.Report.StiOptions.Export.Pdf.AllowEditablePdf = Boolean.Parse(editablePDFRegKey);
				}

				StringReader o = new StringReader(maiXml);
				mDs = new DataSet("CompleteDocument");
				XmlTextReader tr = new XmlTextReader(o);
				// The order below matters: relations need the XML columns, and the numeric sort
				// columns must exist before verifyColumnMaintenance.
				mDs.ReadXml(tr);
				//Add in missing SQL relations
				AddMaintenanceRelation();
				//Translate variant text (up front) into HTML (can't handle bullets otherwise)
				VariantText2Html();
				//Add numeric version of Level2 to support sortOrder correct
				CreateNumericLevel2SortOrder();

				verifyColumnMaintenance();
				string path = Path.GetFullPath(Path.Combine(this.mAppLocation, "MaintenanceReport.mrt"));
				this.Load(path);
				StiPage page = (StiPage)this.Pages[0];
				StiBand secD = (StiBand)page.Components["headerSection"];
				// The header texts are only replaced when the caller passes a non-empty value.
				if (chassisNo != "") {
					StiText chassisNoText = (StiText)secD.GetComponents()["ChassiNbrText"];
					chassisNoText.SetText(chassisNo);
				}
				if (chassisType != "") {
					StiText chassisTypeText = (StiText)secD.GetComponents()["ChassiTypeText"];
					chassisTypeText.SetText(chassisType);
				}

				this.render();
				// The dump runs before show and save. Unlike printMultiPrintParts, the PDF is
				// exported even when the viewer was shown.
				CheckInternalDump();
				this.CheckInternalShow();
				this.CheckInternalSave();
				this.export();
			}
			finally {
				Stimulsoft.Report.StiOptions.Export.Pdf.AllowEditablePdf = false;
			}
		}

		/// <summary>
		/// Reads a value from the application's HKEY_LOCAL_MACHINE key, read-only. It returns null
		/// when the key or the value is missing, and the cast requires a string registry value.
		/// </summary>
		string getRegistryString (String key) {
			RegistryKey reg = Registry.LocalMachine.OpenSubKey(@"Software\Ixrano\MultiCdView", false);
			if (reg != null) {
				string ret      = (string)reg.GetValue(key);
				reg.Close();
				return ret;
			}
			return null;
		}

		/// <summary>
		/// Accepts "true" or "false" in any letter case, so the Boolean.Parse calls that follow
		/// cannot fail.
		/// </summary>
		private bool IsBoolean(String val) {
			return val != null && (val.ToUpper() == "TRUE" || val.ToUpper() == "FALSE");
		}

		/// <summary>
		/// Writes the rendered document to one fixed name in the temp folder, so each call replaces
		/// the file of the call before.
		/// </summary>
		public string save() {
			string file              = Path.GetTempPath() + @"\MultiPrintReport.mdc";
			this.SaveDocument(file);
			return file;
		}

		/// <summary>
		/// Clears the report and collects garbage before reading the saved document, so old and
		/// reloaded pages are not held at the same time.
		/// </summary>
		public void load(string fileName) {
			base.Reset();
			System.GC.Collect();
			this.LoadDocument(fileName);
		}

		/// <summary>
		/// Prepares and renders the report. Registry options are applied first, then texts and
		/// fonts are translated, and then mDs is registered so the template's data sources match
		/// its tables before compiling.
		/// </summary>
		public void render() {
			string reduceFileSize       = this.getRegistryString("ReduceFontFileSize");
			if (IsBoolean(reduceFileSize)) {
				Stimulsoft.Report.StiOptions.Export.Pdf.ReduceFontFileSize = Boolean.Parse(reduceFileSize);
			}
			// A valid CacheOn value overwrites the field, so it wins over the useCache property.
			string useCacheFlag         = this.getRegistryString("CacheOn");
			if (IsBoolean(useCacheFlag)) {
				mUseCache= Boolean.Parse(useCacheFlag);
			}
			if (mUseCache) {
				string cachePath         = System.IO.Path.GetTempPath();
				this.ReportCacheMode     = StiReportCacheMode.On;
				// With caching on, rendered pages go to the temp folder once the threshold of 40
				// is reached.
				Stimulsoft.Report.StiOptions.Engine.ReportCache.LimitForStartUsingCache=40;
				Stimulsoft.Report.StiOptions.Engine.ReportCache.CachePath   = cachePath;
			}
			translateReport();
			// Drops the template's own database entries so only mDs feeds the report.
			this.Dictionary.Databases.Clear();
            base.RegData(mDs);
			this.Dictionary.ImportXMLSchema(mDs);
			// Synchronize aligns the dictionary with the schema imported just before. Compile
			// needs that to resolve the data columns the template uses.
			this.Dictionary.Synchronize();
			this.Compile();
			// Attached to the compiled report, because Render runs the compiled instance.
			this.CompiledReport.Rendering += mRenderingEventHandler;
			try {
				this.Render(false);
			} catch (System.Exception e) {
				// Wraps any rendering failure and keeps the cause as the inner exception.
				throw new System.Exception("Error renderering report", e);
			}
		}

		/// <summary>
		/// Writes the rendered pages to mTargetFile as PDF. It retries once after an out-of-memory
		/// error, and the writer is closed on every path.
		/// </summary>
		public void export() {
            Stimulsoft.Report.StiOptions.Export.Pdf.AllowInheritedPageResources = false;
			// Delete file in case it exists since the exporter will not overwrite the file
			if (File.Exists(this.mTargetFile)) {
				try {
					// A failed delete is ignored, and the StreamWriter below then opens the same
					// path.
					File.Delete(this.mTargetFile);
				} catch (System.Exception) { }
			}
			StreamWriter sw = new StreamWriter(this.mTargetFile);

			// --------------------
			// PDF-export settings
			// --------------------
			StiPdfExportService  pdfExportService = new StiPdfExportService();
			StiPdfExportSettings pdfExportSettings = new StiPdfExportSettings();
			// Compressed output with embedded Unicode fonts, JPEG images at full quality and the
			// configured resolution, no passwords and all user rights.
			pdfExportSettings.Compressed = true;
			pdfExportSettings.EmbeddedFonts = true;
			pdfExportSettings.ExportRtfTextAsImage = false;
			pdfExportSettings.ImageCompressionMethod = StiPdfImageCompressionMethod.Jpeg;
			pdfExportSettings.ImageResolution = this.mImageResolution;
			pdfExportSettings.ImageQuality = 1.0f;
			pdfExportSettings.KeyLength = StiPdfEncryptionKeyLength.Bit40;
			pdfExportSettings.PageRange = StiPagesRange.All;
			pdfExportSettings.PasswordInputUser = null;
			pdfExportSettings.PasswordInputOwner = null;
			pdfExportSettings.StandardPdfFonts = false;
			pdfExportSettings.UserAccessPrivileges = StiUserAccessPrivileges.All;
			pdfExportSettings.UseUnicode = true;
			pdfExportService.Exporting += mExportingEventHandler;
			// Frees memory left from rendering before the export, which needs a lot of it.
			System.GC.Collect();
			try {
				pdfExportService.ExportPdf(this, sw.BaseStream, pdfExportSettings);
			} catch (OutOfMemoryException) {
				// On out of memory the partial file is closed and deleted, the report is reset,
				// and the export runs once more. A second failure is not caught here.
				if (sw!=null) {
					try {
						sw.Close();
					}
					catch (Exception) {}
				}
				if (File.Exists(this.mTargetFile)) {
					try {
						File.Delete(this.mTargetFile);
					} catch (Exception) { }
				}
				sw                       = new StreamWriter(this.mTargetFile);
				base.Reset();
				System.GC.Collect();
				pdfExportService.ExportPdf(this, sw.BaseStream, pdfExportSettings);
			} finally {
				sw.Close();
			}
		}

		/// <summary>
		/// When the InternalSave registry flag is true, asks for a file name and saves the rendered
		/// document as .mdc. It returns the flag whether or not the user saved.
		/// </summary>
		private bool CheckInternalSave() {
			bool flag = false;
			string val = this.getRegistryString("InternalSave");
			if (IsBoolean(val)) {
				flag = Boolean.Parse(val);;
			}
			if (flag) {
				System.Windows.Forms.SaveFileDialog dlg = new System.Windows.Forms.SaveFileDialog();
				dlg.RestoreDirectory = true;
				dlg.AddExtension = true;
				dlg.Filter = "StimulReport *.mdc|*.mdc";
				if (dlg.ShowDialog()==System.Windows.Forms.DialogResult.OK) {
					string file=dlg.FileName;
					// Deletes an existing file before SaveDocument writes the new one.
					if (System.IO.File.Exists(file)) {
						System.IO.File.Delete(file);
					}
					this.SaveDocument(file);
				}
			}
			return flag;
		}

		/// <summary>
		/// When the InternalDump registry flag is true, writes the schema, the data and the
		/// rendered document next to the target PDF. For example, template MaintenanceReport.mrt
		/// and target C:\out\r.pdf give MaintenanceReport.xsd, .xml and .mdc in C:\out.
		/// </summary>
		private bool CheckInternalDump() {
			bool flag = false;
			string val = this.getRegistryString("InternalDump");
			if (IsBoolean(val)) {
				flag = Boolean.Parse(val);
			}
			if (flag) {
				string repFile    =System.IO.Path.GetFileName(this.ReportFile);
				string targetDir  =System.IO.Path.GetDirectoryName(this.mTargetFile);
				// Needs mDs to still hold its data, so it has to run before any Reset of the set.
				this.mDs.WriteXmlSchema(System.IO.Path.Combine(targetDir, System.IO.Path.ChangeExtension(repFile, ".xsd")));
				this.mDs.WriteXml(System.IO.Path.Combine(targetDir, System.IO.Path.ChangeExtension(repFile, ".xml")), XmlWriteMode.WriteSchema);
				this.SaveDocument(System.IO.Path.Combine(targetDir, System.IO.Path.ChangeExtension(repFile, ".mdc")));
			}
			return flag;
		}
		/// <summary>
		/// When the InternalView registry flag is true, shows the rendered report.
		/// printMultiPrintParts then skips its PDF export.
		/// </summary>
		private bool CheckInternalShow () {
			bool flag = false;
			string val = this.getRegistryString("InternalView");
			if (IsBoolean(val)) {
				flag = Boolean.Parse(val);;
			}
			if (flag) {
				this.Show(true);
			}
			return flag;
		}
		/// <summary>
		/// The font given to the constructor, or Times New Roman when it was empty.
		/// </summary>
		private string getFontFamily () {
			if (mFont == string.Empty) {
				return "Times New Roman";
			}
			return mFont;
		}
		/// <summary>
		/// Compares the culture name in upper case, so "ja-jp" matches too. It is true for the five
		/// listed languages.
		/// </summary>
		private bool getHasSpecFontLang () {
			string text    = mLanguage.ToUpperInvariant();
			return (text   == "JA-JP")
				  	|| (text  == "ZH-TW") || (text == "KO-KR") || (text == "RU-RU") || (text == "ZH-CN");
		}

		/// <summary>
		/// Runs inside render, after the print methods have set their texts. Every text starting
		/// with IDS_ is replaced by its resource string, and every text box is set to the chosen
		/// font family.
		/// </summary>
		private void translateReport() {
			String family               = this.getFontFamily();
			ArrayList fontList               = new ArrayList();
			ArrayList textList               = new ArrayList();
				StiComponentsCollection comps= base.GetComponents();
				foreach (StiComponent comp in comps) {
					if (comp is StiText) {
						StiText text         = comp as StiText;
						if (((StiSimpleText)text).Text.Value.StartsWith("IDS_")) {
							((StiSimpleText)text).Text.Value = 
								MultiBase.Resources.AResources.GetString(((StiSimpleText)text).Text.Value);
						}
						// The size and bold are kept. Other styles, such as italic, are dropped
						// because only Bold or Regular is passed.
						Font font            = new Font(family, text.Font.Size, 
							text.Font.Bold?FontStyle.Bold:FontStyle.Regular);
						text.Font            = font;
					}
				}
		}

		/// <summary>
		/// Verifies the that the indicated columns are present in the data table.
		/// If the columns are not present the columns are created.
		/// </summary>
		private void verifyColumnMaintenance() {

			// MULTI_HEADER
			string[] colList             = { "ProdIssue" };
			// Like every verify helper, it creates the table when it is missing. verifyColumn adds
			// string columns, and verifyRelColumn adds Int32 columns.
			DataTable tbl                = verifyTable(mDs, "Multi");
			verifyColumn(tbl, colList);

			// DOCUMENT
			string[] colList2            = { "id", "docTypeId", "filter", "remark", "draft", "headingId", "heading", "DocTypeDescription", "variantHeadingId", "variantHeading", "variantTextId", "variantText" };
			tbl                          = verifyTable(mDs, "Document");
			verifyColumn(tbl, colList2);

			// ACTIVITY
			string[] colList3            = { "id", "component", "maingroup", "filter", "level1", "level2", "descriptionId", "description", "remark" };
			tbl                          = verifyTable(mDs, "Activity");
			verifyColumn(tbl, colList3);

			// Level1
			string[] colList4            = { "L1Id", "L1Code", "L2Id", "L2Code", "L1HeadingId", "L1Heading", "L2HeadingId", "L2Heading", "L2_Num_Code", "L2_Sort_Code" };
			// Also lists L2_Num_Code and L2_Sort_Code. They exist already from
			// CreateNumericLevel2SortOrder, so their Int32 and string types are kept.
			tbl                          = verifyTable(mDs, "Level1");
			verifyColumn(tbl, colList4);
		}

		/// <summary>
		/// Verifies the that the indicated columns are present in the data table.
		/// If the columns are not present the columns are created.
		/// </summary>
		private void verifyColumnChassi() {
			// Repeated names such as FFU_NO and HDL_ECONO do no harm, because a column that
			// already exists is skipped.
			string[] colList    = new string[] { 
				"CHASSISNO",
				"PRD_CLS",
				"DEV_STAGE",
				"ORDER_TYPE",
				"PRU",
				"NATION_CDE",
				"ORG_AXLGR_NO",
				"CUR_AXLGR_NO",
				"ORG_GEARBX_NO",
				"CUR_GEARBX_NO",
				"ORG_CAB_NO",
				"CUR_CAB_NO",
				"ORG_ENG_NO",
				"CUR_ENG_NO",
				"STEERGR_NO",
				"HDL_ECONO",
				"CHASSI_TYPE",
				"ORDERNO",
				"INV_IMP_NO",
				"DEL_IMP_NO",
				"DEL_MODE",
				"FACT_WARR",
				"VEH_TYPE",
				"VALID_DATE",
				"END_ASSEMBLY_DATE",
				"DEL_DATE",
				"INV_DATE",
				"BODYWORK",
				"OPERATION",
				"GTW_IN_TON",
				"FFU_NO",
				"VIN",
				"STATUS",
				"ORG_STEERGR_NO",
				"ORG_AIRCL_SUPPL",
				"CUR_AIRCL_SUPPL",
				"ORG_GEARBX_TYPE",
				"CUR_GEARBX_TYPE",
				"ORG_AXLGR_TYPE",
				"CUR_AXLGR_TYPE",
				"ORG_AXLGR_RATIO",
				"CUR_AXLGR_RATIO",
				"ORG_ALT_CHARGE",
				"CUR_ALT_CHARGE",
				"ORG_ENG_TYPE",
				"CUR_ENG_TYPE",
				"ORG_ENG_DESC",
				"CUR_ENG_DESC",
				"END_WARRANTY",
				"DEALER_NO",
				"FFU_NO",
				"HDL_ECONO",
				"CUST_EQP_BUS"
			};
			DataTable tbl = verifyTable(mDs, "Table");
			verifyColumn(tbl, colList);
			tbl         = verifyTable(mDs, "Description");
			verifyColumn(tbl, "sequenceNo");
			tbl         = verifyTable(mDs, "LOCALMOD");
			verifyColumn(tbl, "LOC_MOD_TEXT");
			// Link columns are Int32 so GetIntValue can cast them.
			verifyRelColumn(tbl, "LOCALMODLIST_Id");
			tbl         = verifyTable(mDs, "LOCALMODLIST");
			verifyRelColumn(tbl, "LOCALMODLIST_Id");
			tbl         = verifyTable(mDs, "NSV");
			verifyColumn(tbl, "NSVINFO");
			string[] ffuItemColList = new string[] {"FFU_SUB_NO","FFU_DESC"};
			tbl         = verifyTable(mDs, "FFU_ITEM");
			verifyColumn(tbl, ffuItemColList);
			verifyRelColumn(tbl, "FFU_ITEMS_Id");
			string[] ffuItemsColList = new string[] { "FFU_SUB_NO", "FFU_DESC" };
			tbl = verifyTable(mDs, "FFU_ITEMS");
			verifyColumn(tbl, ffuItemsColList);
			verifyRelColumn(tbl, "FFU_ITEMS_Id");
			string[] ffuVariantItemColList = new string[] { "FFU_SUB_NO", "FFU_DESC" };
			tbl = verifyTable(mDs, "FFU_VARIANT_ITEM");
			verifyColumn(tbl, ffuVariantItemColList);
			verifyRelColumn(tbl, "FFU_VARIANT_ITEMS_Id");
			string[] ffuVariantItemsColList = new string[] { "FFU_SUB_NO", "FFU_DESC" };
			tbl = verifyTable(mDs, "FFU_VARIANT_ITEMS");
			verifyColumn(tbl, ffuVariantItemsColList);
			verifyRelColumn(tbl, "FFU_VARIANT_ITEMS_Id");

		}

		/// <summary>
		/// Verifies the that the indicated columns are present in the data table.
		/// If the columns are not present the columns are created.
		/// </summary>
		private void verifyColumnEngine() {
			// Repeated names such as VARIANT_IM and POWER_INF_TEXT are skipped the second time.
			string[] colList        = new string[]{
				"ENGINE_NO",
				"DESCR",
				"DEV_STAGE",
				"PRD_CLS",
				"DEVPRDDESCR",
				"ORDER_CUST",
				"DEL_DAT",
				"IN_USE_DAT",
				"WARR_DAT",
				"MOUNT_PER",
				"CURVE",
				"POWERKW",
				"POWERHP",
				"TURBOKW",
				"TURBOHP",
				"RPM",
				"SPEED_DROP",
				"ENGINE_BASE",
				"ENGINE_TYPE",
				"POWER_CDE",
				"IM_CDE",
				"VARIANT_IM",
				"VARIANT_IM",
				"PUMP_CDE",
				"WARR_CDE",
				"WARR_CDE_TEXT",
				"WARR_PER",
				"WARR_DEL",
				"CLASS_CDE",
				"CATALOGUE_NO",
				"CREATED_BY",
				"POWER_STD_TEXT",
				"POWER_INF_TEXT",
				"INST_TEXT",
				"NATION_CDE", 
				"Inv_date",
				"Inst_cde",
				"Inst_name",
				"Inst_no",
				"Order_no_cust",
				"Order_no_fact",
				"Order_type",
				"Order_cust_name",
				"Distr_nation_cde",
				"Distr_name1",
				"Distr_name2",
				"Distr_name3",
				"Distr_name4",
				"Distr_no",
				"Class_soc",
				"POWER_INF_TEXT",
				"TVC_NO",
				"TVC_DAT",
				"EndUser",
				"ECO_NO"
			};
			DataTable tbl = verifyTable(mDs, "Table");
			verifyColumn(tbl, colList);
			tbl         = verifyTable(mDs, "Description");
			verifyColumn(tbl, "sequenceNo");
		}

		/// <summary>
		/// Verifies the that the indicated columns are present in the data table.
		/// If the columns are not present the columns are created.
		/// </summary>
		private void verifyColumnNotes() {
			string[] colList        = new string[]{
				"CHASSISNO",
				"CHASSI_TYPE",
				"ENGINE_NO",
				"DESCR",
				"NoteText",
				"IndividNo",
				"IndividType"
			};
			DataTable tbl = verifyTable(mDs, "Table");
			verifyColumn(tbl, colList);
		}


		/// <summary>
		/// Makes sure the S table has every column the time reports read or write, including the
		/// IndividNo and SubgroupName they fill in.
		/// </summary>
		private void verifyColumnTime() {
			string[] colList        = new string[]{
				"MGRP",
				"SGRP",
				"TIMENO",
				"CHECKNO",
				"OPTYPE",
				"VAR",
				"WORKDESC",
				"STANDARDTIME",
				"WO",
				"WT",
				"TU",
				"PU",
				"PRICE",
				"IndividNo",
				"SubgroupName"
			};
			DataTable tbl = verifyTable(mDs, "S");
			verifyColumn(tbl, colList);
		}

		/// <summary>
		/// Verifies the that the indicated columns are present in the data table.
		/// If the columns are not present the columns are created.
		/// </summary>
		private void verifyColumnOrder() {
			// Makes sure ORDER, ORDER_ROW, MP_ROW and Display have all the columns printOrder
			// reads and fills, so reads of missing elements give empty strings.
			string[] colList        = new string[] {
				"ORDER_NO",
				"ORDER_NAME",
				"ORDER_REMARK",
				"PART_PRICES",
				"TIME_PRICES",
				"TOTAL_PART_PRICE",
				"ORDER_FACTORY_TIMES",
				"TOTAL_FACTORY_TIMES",
				"TOTAL_FACTORY_PRICE",
				"TIME_UINT",
				"TOTAL_PU",
				"ORDER_LOCAL_TIMES",
				"TOTAL_LOCAL_PRICE",
				"TOTAL_LOCAL_TIMES"
			};
			DataTable tbl = verifyTable(mDs, "ORDER");
			verifyColumn(tbl, colList);
			verifyRelColumn(tbl, "ORDER_Id");

			string[] colList2   = new string[] { 
				"ROW_TYPE",
				"PART_NR",
				"TEXTVALUE",
				"ORDER_QUANT",
				"LOCATION",
				"PRICE",

				"MGRP",
				"SGRP",
				"TIMENO",
				"CHECKNO",
				"OPTYPE",
				"VAR",
				"WORKDESC",
				"WO",
				"WT",
				"STANDARDTIME",
				"TU",
				"PU",
				"MPNO",
				"NOTE",
				"LOCALTIME",
				"LOCALPRICE"
			};
			tbl = verifyTable(mDs, "ORDER_ROW");
			verifyColumn(tbl, colList2);
			verifyRelColumn(tbl, "ORDER_Id");
			verifyRelColumn(tbl, "ORDER_ROW_Id");
			string[] colList3   = new string[]{
				"ROW_TYPE",
				"MGRP",
				"SGRP",
				"TIMENO",
				"CHECKNO",
				"OPTYPE",
				"VAR",
				"WORKDESC",
				"WO",
				"WT",
				"STANDARDTIME",
				"LOCALTIME",
				"LOCALPRICE",
				"PRICE",
				"TU",
				"PU",

				"PART_NR",
				"TEXTVALUE",
				"ORDER_QUANT",
				"LOCATION",

				"MPNO",
				"NOTE"
			};
			tbl = verifyTable(mDs, "MP_ROW");
			verifyColumn(tbl, colList3);
			verifyRelColumn(tbl, "ORDER_ROW_Id");
			string[] colList4   = new string[] {
				"RowType",
				"Adress",
				"OpType",
				"Variant",
				"Quantity",
				"TU",
				"PU",
				"LocalTime",
				"LocalPrice"
			};
			tbl = verifyTable(mDs, "Display");
			verifyColumn(tbl, colList4);
		}

		/// <summary>
		/// Verifies the that the indicated columns are present in the data table.
		/// If the columns are not present the columns are created.
		/// </summary>
		private void verifyColumnMultiPrintPart() {
			// Adds the link and display columns the multi-section parts list needs. MGRP, SGRP and
			// SECID are added to SECTION as strings to hold the padded values
			// setMultiPrintSectionId writes.
			DataTable tbl                = null;
			string[] colList, colList2, colList3, colList4,
				     colList5, colList6, colList7, colList8,
				     colList9, colList10, colList11, colList12;
			string[] colList13 = { "PartSectionList_Id" };
			colList      = colList13;
			tbl          = verifyTable(mDs, "SECTION");
			verifyRelColumn(tbl, colList);
			// Unzip Sectioninfo gives these columns
			string[] colList14 = { "MGRP","SGRP", "SECID"};
			colList      = colList14;
			verifyColumn(tbl, colList);

			string[] colList15 = { "SECTION_Id", "PartSectionList_Id" };
			colList2     = colList15;
			tbl          = verifyTable(mDs, "SECTION");
			verifyRelColumn(tbl, colList2);
			string[] colList16 = { "SECTION_Id"};
			colList3     = colList16;
			tbl          = verifyTable(mDs, "S");
			verifyRelColumn(tbl, colList3);
			string[] colList17 = { "SECTION_Id", "ROWS_Id" };
			colList4     = colList17;
			tbl          = verifyTable(mDs, "ROWS");
			verifyRelColumn(tbl, colList4);
			string[] colList18 = { "ROWS_Id" };
			colList5     = colList18;
			tbl          = verifyTable(mDs, "SR");
			verifyRelColumn(tbl, colList5);

			string[] colList19 = { "SECTION_TI_LIST_Id" };
			colList6     = colList19;
			tbl          = verifyTable(mDs, "SECTION_TI");
			verifyRelColumn(tbl, colList6);
			string[] colList20 = { "SECTION_TI_LIST_Id", "SECTION_Id" };
			colList7     = colList20;
			tbl          = verifyTable(mDs, "SECTION_TI_LIST");
			verifyRelColumn(tbl, colList7);
			string[] colList21 = { "SR_MP_LIST_Id" };
			colList8     = colList21;
			tbl          = verifyTable(mDs, "SR_MP");
			verifyRelColumn(tbl, colList8);
			string[] colList22 = { "SR_MP_LIST_Id", "SECTION_Id" };
			colList9     = colList22;
			tbl          = verifyTable(mDs, "SR_MP_LIST");
			verifyRelColumn(tbl, colList9);
			string[] colList23 = { "Description", "Id" };
			colList10    = colList23;
			tbl          = verifyTable(mDs, "Product");
			verifyColumn(tbl, colList10);
			string[] colList24 = { "ProductList_Id" };
			colList11    = colList24;
			tbl          = verifyTable(mDs, "Product");
			verifyColumn(tbl, colList11);
			string[] colList25 = { "ProductList_Id", "PartSectionList_Id" };
			colList12    = colList25;
			tbl          = verifyTable(mDs, "ProductList");
			verifyRelColumn(tbl, colList12);
			
			// The TOC gets Heading and SortOrder as strings, and setTocSectionHeadings fills
			// Heading.
			tbl          = verifyTable(mDs, "SectionTOC");
			string[] colList26 = { "TableOfContent_Id" };
			colList12    = colList26;
			verifyRelColumn(tbl, colList12);
			string[] colList27 = { "Maingroup", "MaingroupHeading", "Subgroup", "SubgroupHeading", "Section", "Heading", "SortOrder" };
			colList12    = colList27;
			verifyColumn(tbl, colList12);
		}

		/// <summary>
		/// Verifies the that the indicated columns are present in the data table.
		/// If the columns are not present the columns are created.
		/// </summary>
		private void verifyColumnPart() {
			// Makes sure the S, SR, footnote and link tables have every column the parts methods
			// use. This matters because IsNull by name throws on a column that does not exist.
			string[] colList    = new string[]{
				"MGRP",
				"SGRP",
				"SECID",
				"SHTEXT",
				"VARIANT",
				"COLUMN_A_TEXT",
				"COLUMN_B_TEXT",
				"COLUMN_C_TEXT",
				"COLUMN_D_TEXT",
				"PICT",
				"SLIM1",
				"SLIM2",
				"SLIM3",
				"SLIM4",
				"SLIM5",
				"SLIM6",
				"SLIM7",
				"SLIM8",
				"RefText",
				"IndividNo"
			};
			DataTable tbl               = verifyTable(mDs, "S");
			verifyColumn(tbl, colList);
			string[] colList2   = new string[]{
				"MAINGROUP_NR",
				"SUBGROUP_NR",
				"SECTION_NR",
				"SECTION_ROW_NR",
				"PART_NR",
				"PICTURE_POSITION",
				"QUANT_A",
				"QUANT_B",
				"QUANT_C",
				"QUANT_D",
				"TEXTVALUE",
				"EXCHANGE_CODE",
				"KIT",
				"SUPERSESSION_NR",
				"SECTION_ROW_TEXT",
				"LEVELS",
				"PART_NOTES",
				"REMARK",
				"REF_MAINGROUP",
				"REF_SUBGROUP",
				"REF_SECTION",
				"COMPONENT_CODE",
				"EXCHANGE_NR",
				"MultiTagg",		// For tagging and filtering
				"SERIAL_NR_LIMIT1",
				"SERIAL_NR_LIMIT2",
				"SERIAL_NR_LIMIT3",
				"SERIAL_NR_LIMIT4",
				"SERIAL_NR_LIMIT5",
				"SERIAL_NR_LIMIT6",
				"SERIAL_NR_LIMIT7",
				"SERIAL_NR_LIMIT8",
				"BREAK_CODE",
				"SELL_PARTNO",
				"REPLACEMENT_PARTNO",
				"sequenceNo"
			};
			tbl             = verifyTable(mDs, "SR");
			verifyColumn(tbl, colList2);
			string[] colList3   = new string[]{
				"Section_row_nr",
				"Footnote_id",
				"Footnote_Text"
			};
			tbl             = verifyTable(mDs, "SR_FN");
			verifyColumn(tbl, colList3);
			string[] colList4   = new string[]{
				"Maingroup_nr",
				"Subgroup_nr",
				"Section_nr",
				"Footnote_id",
				"Footnote_Text"
			};
			tbl             = verifyTable(mDs, "SECTION_FN");
			verifyColumn(tbl, colList4);
			string[] colList5   = new string[]{
				"Column_id",
				"Footnote_id",
				"Footnote_Text"
			};
			tbl             = verifyTable(mDs, "COL_HEAD_FN");
			verifyColumn(tbl, colList5);
			// ------------------------------
			// Column for joining tables
			// ------------------------------
			string[] colList6   = new string[]{
				"SECTION_Id"
			};
			tbl             = verifyTable(mDs, "SECTION");
			verifyRelColumn(tbl, colList6);
			string[] colList7   = new string[]{
				"SECTION_FN_LIST_Id",
				"SECTION_Id"
			};
			tbl             = verifyTable(mDs, "SECTION_FN_LIST");
			verifyRelColumn(tbl, colList7);
			colList6        = new string[]{
				"SECTION_FN_LIST_Id"
			};
			tbl             = verifyTable(mDs, "SECTION_FN");
			verifyRelColumn(tbl, colList6);
			colList6        = new string[]{
				"COL_HEAD_FN_LIST_Id"
			};
			tbl             = verifyTable(mDs, "COL_HEAD_FN");
			verifyRelColumn(tbl, colList6);
			colList7        = new string[]{
				"COL_HEAD_FN_LIST_Id",
				"SECTION_Id"
			};
			tbl             = verifyTable(mDs, "COL_HEAD_FN_LIST");
			verifyRelColumn(tbl, colList7);
			colList6        = new string[]{
				"SR_FN_LIST_Id"
			};
			tbl             = verifyTable(mDs, "SR_FN");
			verifyRelColumn(tbl, colList6);
			colList7        = new string[]{
				"SR_FN_LIST_Id",
				"SECTION_Id"
			};
			tbl             = verifyTable(mDs, "SR_FN_LIST");
			verifyRelColumn(tbl, colList7);
		}

		/// <summary>
		/// Never returns null. A missing table is added empty, so lookups on it give no rows
		/// instead of failing.
		/// </summary>
		private DataTable verifyTable(DataSet ds, string tabName) {
			DataTable tab   = ds.Tables[tabName];
			if (tab         == null) {
				tab         = new DataTable(tabName);
				ds.Tables.Add(tab);
				ds.AcceptChanges();
			}
			return tab;
		}

		private void verifyRelColumn(DataTable tab, string[] colList) {
			foreach (string col in colList) {
				verifyRelColumn(tab, col);
			}
		}

		/// <summary>
		/// Adds an Int32 column only when it is missing. An existing column keeps its type.
		/// </summary>
		private void verifyRelColumn(DataTable tab, string c) {
			if (tab != null) {
				DataColumn colTest = tab.Columns[c];
				if (colTest == null) {
					colTest = new DataColumn(c, Type.GetType("System.Int32"));
					tab.Columns.Add(colTest);
					tab.AcceptChanges();
					mDs.AcceptChanges();
				}
			}
		}

		private void verifyColumn(DataTable tab, string[] colList) {
			foreach (string col in colList) {
				this.verifyColumn(tab, col);
			}
		}

		/// <summary>
		/// Adds a string column only when it is missing. A null table is ignored.
		/// </summary>
		private void verifyColumn(DataTable tab, string c) {
			if (tab != null) {
				DataColumn colTest = tab.Columns[c];
				if (colTest == null) {
					colTest = new DataColumn(c, System.Type.GetType("System.String"));
					tab.Columns.Add(colTest);
					tab.AcceptChanges();
					mDs.AcceptChanges();
				}
			}
		}

		/// <summary>
		/// A missing column reads as an empty string. The value is cast to string, so the column
		/// must be a string column.
		/// </summary>
		private string GetValue(DataTable t, DataRow r, string col) {
			DataColumn c = t.Columns[col];
			if (c != null) {
				return this.GetValue(r, c);
			}
			return string.Empty;
		}

		/// <summary>
		/// DBNull and empty both come back as an empty string.
		/// </summary>
		private string GetValue(DataRow r, DataColumn c) {
			if (!IsNull(r, c)) {
				return (string)r[c.Ordinal];
			}
			else {
				return string.Empty;
			}
		}

		/// <summary>
		/// A missing column gives 0, while a null value gives -1, so the two cases can be told
		/// apart.
		/// </summary>
		private Int32 GetIntValue(DataTable t, DataRow r, string col) {
			DataColumn c = t.Columns[col];
			if (c != null) {
				return GetIntValue(r, c);
			}
			return 0;
		}

		/// <summary>
		/// The cast requires an Int32 column, such as those added by verifyRelColumn.
		/// </summary>
		private Int32 GetIntValue(DataRow r, DataColumn c) {
			if (!IsNull(r, c)) {
				return (Int32)r[c.Ordinal];
			}
			else {
				return -1;
			}
		}

		/// <summary>
		/// A missing column is silently ignored.
		/// </summary>
		private void SetIntValue(DataTable t, DataRow r, string col, Int32 val) {
			DataColumn c = t.Columns[col];
			if (c == null) {
				return;
			}
			r[c.Ordinal] = val;
		}

		/// <summary>
		/// Writes to a column that does not exist are silently dropped, so a target column has to
		/// be verified first to keep the value.
		/// </summary>
		private void SetValue(DataTable t, DataRow r, string col, string val) {
			DataColumn c = t.Columns[col];
			if (c == null) {
				return;
			}
			SetValue(r, c, val);
		}

		private void SetValue(DataRow r, DataColumn c, string val) {
			r[c.Ordinal] = val;
		}

		/// <summary>
		/// Treats an empty string, and an Int32 value of -1, as null, matching the defaults that
		/// GetValue and GetIntValue return.
		/// </summary>
		private static bool IsNull(DataRow r, DataColumn c) {
			if (c.DataType == Type.GetType("System.String")) {
				return (c == null || r[c.Ordinal] == System.DBNull.Value || ((string)r[c.Ordinal]) == string.Empty);
			}
			else if (c.DataType == Type.GetType("System.Int32")) {
				return (c == null || r[c.Ordinal] == System.DBNull.Value || ((int)r[c.Ordinal]) == -1);
			}
			else {
				return (c == null || r[c.Ordinal] == System.DBNull.Value);
			}
		}

		/// <summary>
		/// Decides by the runtime type of the stored value, so a DBNull value goes to the last
		/// branch. A column name that does not exist makes the indexer throw.
		/// </summary>
		private static bool IsNull(DataRow r, string c) {
			if (r[c].GetType() == Type.GetType("System.String")) {
				return (c == null || r[c] == System.DBNull.Value || ((string)r[c]) == string.Empty);
			}
			else if (r[c].GetType() == Type.GetType("System.Int32")) {
				return (c == null || r[c] == System.DBNull.Value || ((int)r[c]) == -1);
			}
			else {
				return (c == null || r[c] == System.DBNull.Value);
			}
		}

		/// <summary>
		/// Make table that is easyer to handle in report than the table that comes from http
		/// </summary>
		/// <param name="tblDescr">The table that comes from http</param>
		private void MakeDetailTable(DataTable tblDescr) {
			DataTable tblDetail = verifyTable(mDs, "Detail");
			string[] detailColList = new string[]{
				"Left_A",
				"Left_B",
				"Right_A",
				"Right_B",
				"MG_Title",
				"sequenceNo"
			};
			// Rows.Add below fills columns by position, so the Detail columns must be in this
			// order.
			verifyColumn(tblDetail, detailColList);
			DataRow newDetailRow = null;
			bool storeIt         = true;
			string prevMG        = string.Empty;
			foreach (DataRow row in tblDescr.Rows) {
				string equipment = GetValue(tblDescr, row, "Equipment");
				string design    = GetValue(tblDescr, row, "Design");
				string mg        = GetValue(tblDescr, row, "Maingroup");
				string seqNo     = GetValue(tblDescr, row, "sequenceNo");
				// A new row starts after a pair is complete or at a group change. The first pass
				// always starts one because storeIt begins true.
				if (storeIt || mg != prevMG) {
					newDetailRow = tblDetail.Rows.Add(new object[] {equipment,design,null,null,mg,seqNo});
					storeIt = false;
				}
				else {
					// The second entry of the same group fills the right half of the current row.
					newDetailRow["Right_A"]      = equipment;
					newDetailRow["Right_B"]      = design;
					storeIt                      = true;
				}
				prevMG                           = mg;
			}
		}
		/// <summary>
		/// One part list column: the template components for heading and detail, and the data
		/// columns that decide whether it shows. The static fields are shared by every instance and
		/// set by formatPartList.
		/// </summary>
		private class PartListColumn {
			private double width;
			private double left;
			private string dbCol1="";
			private string dbCol2="";
			private string colHd="";
			private string col="";
			private bool present;
			public static System.Data.DataTable tab;
			public static StiBand colSection;
			public static StiBand colHdSection;
			public static StiReport rep;
			public static double lineWidth;
			public static double height;
			public static double textIndent;
			public PartListColumn(string colHd, string col, string dbCol1) {
				this.dbCol1          = dbCol1;
				this.dbCol2          = "";
				this.colHd           = colHd;
				this.col             = col;
			}
			public PartListColumn(string colHd, string col, string dbCol1, string dbCol2) {
				this.dbCol1          = dbCol1;
				this.dbCol2          = dbCol2;
				this.colHd           = colHd;
				this.col             = col;
			}
			/// <summary>
			/// present only turns true and never back, so after all rows it tells whether any row
			/// had a value.
			/// </summary>
			public void test(System.Data.DataRow row) {
				if (dbCol1!=String.Empty) {
					present             = present || !IsNull(row, dbCol1);
				}
				if (dbCol2!=String.Empty) {
					present             = present || !IsNull(row, dbCol2);
				}
			}
			/// <summary>
			/// Records l as this column's left edge. When shown, it takes the detail component's
			/// width and returns the next free position. Otherwise it returns l unchanged.
			/// </summary>
			public double position(double l) {
				this.left           = l;
				if (present) {
					StiComponent comp = colSection.Components[col];
					this.width        = comp.Width;
					return left+comp.Width;
				}
				else {
					return left;
				}
			}
			public void displayHeading() {
				StiText text        = colHdSection.Components[colHd] as StiText;
				setPosition(text);
			}
			public void displayDetail() {
				StiText text        = colSection.Components[col] as StiText;
				setPosition(text);
			}
			/// <summary>
			/// Hidden columns are only disabled. Shown ones get the same top, left and width for
			/// heading and detail, so the two stay aligned.
			/// </summary>
			public void setPosition(StiText o) {
				o.Enabled           = present;
				if (present) {
					o.Top           = 0;
					o.Left          = left;
					o.Width         = width;
				}
			}
			/// <summary>
			/// Lists the detail, heading and data column names for error messages.
			/// </summary>
			public override String ToString() {
				String text         = "{0}: {1} {2} {3}";
				return string.Format(text, this.col, this.colHd, this.dbCol1, this.dbCol2);
			}
		}
	}
}
