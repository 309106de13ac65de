/*
 * Parses an XML string given through the xml property into a list of MPASection objects, one per
 * SECTIONS/Section element under the root. Group codes are zero-padded to two characters and MPID
 * to four. The results are published to sectionList only after every section has been read, and
 * any failure is rethrown as an ASoapException with code 500.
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
	public class MPXReader
	{
		//properties
		private string mXml;
		/// <summary>
		/// Must be set before Read; a null string fails in Read and is reported as an
		/// ASoapException.
		/// </summary>
		public string xml{ set {mXml = value;} }

		private ArrayList mSectionList;
		/// <summary>
		/// Null until the first successful Read.
		/// </summary>
		public ArrayList sectionList {get{return mSectionList;}}

		//constructor
		public MPXReader()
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
				// With no resolver, DTDs or entities that point to external resources are not
				// fetched while loading.
				doc.XmlResolver = null;
				doc.Load(src);
				
				XmlNode root = doc.DocumentElement;
				XmlNodeList mpxSections = root.SelectNodes("SECTIONS/Section");
				ArrayList tempList = new ArrayList(mpxSections.Count);
				MPASection section;
				foreach(XmlNode mpxSection in mpxSections)
				{
					section = new MPASection();
					//get main group
					node = mpxSection.SelectSingleNode("MGRP");
					if(node != null)
					{
						string t = node.InnerText;
						// Only one-character codes are padded: "5" becomes "05", while "12" and
						// longer values stay as they are.
						if(t.Length == 1)
							t = "0" + t;
						section.mMgrp = t;
					}
					//get subgroup
					node = mpxSection.SelectSingleNode("SGRP");
					if(node != null)
					{
						string t = node.InnerText;
						if(t.Length == 1)
							t = "0" + t;
						section.mSgrp = t;
					}
					//get MPID
					node = mpxSection.SelectSingleNode("MPID");
					if(node != null)
					{
						string t = "";
						// Left-pads to four characters: "7" becomes "0007"; values of four or more
						// characters are used unchanged.
						for(int i=0;i<(4-node.InnerText.Length);i++)
							t += "0";
						t += node.InnerText;
						section.mMPno = t;
					}
					//VARIANT
					node = mpxSection.SelectSingleNode("VARIANT");
					if(node != null)
						section.mVar = node.InnerText;
					//REMARK
					node = mpxSection.SelectSingleNode("NOTE");
					if(node != null)
						section.mRemark = node.InnerText;
					//DRAWING
					node = mpxSection.SelectSingleNode("WO");
					if(node != null)
						section.mWo = node.InnerText;
					//WIRING DIAGRAM
					node = mpxSection.SelectSingleNode("WT");
					if(node != null)
						section.mWt = node.InnerText;
					tempList.Add(section);
				}
				src.Close();
				// The list is replaced only here, after all sections parsed, so a failed Read
				// leaves the previous list in place.
				mSectionList = new ArrayList();
				foreach(MPASection mpaSection in tempList)
					mSectionList.Add(mpaSection);
			}
			catch(Exception e)
			{
				throw new ASoapException(this,500,"Unhandled Exception",e);
			}
		}

	}
}
