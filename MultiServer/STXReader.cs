/*
 * Parses an XML string of standard-time records into STASection objects and exposes them through
 * sectionList as a SortedList in which each section is both key and value. The xml setter must be
 * called before Read. sectionList stays null until Read succeeds. Any failure while parsing is
 * rethrown as an ASoapException with code 500.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections;

namespace MultiServer
{
    /// <summary>
    /// Reader for standard time data in XML format.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class STXReader
    {
        // XML document to be read
        string mXml;
        // List holding sections of standard time data
		SortedList mSectionList;

        public string xml
        {
            set
            {
                mXml = value;
            }
        }

        public SortedList sectionList
        {
            get
            {
                return this.mSectionList;
            }
        }

        public STXReader()
        {
        }

        /// <summary>
        /// Transfers the XML data to this object.
        /// </summary>
        public void Read()
        {
            try
            {
                XmlNode node = null;

                StringReader stringReader = new StringReader(mXml);
                XmlDocument doc = new XmlDocument();
                // A null XmlResolver keeps Load from fetching external DTDs or entities referenced
                // by the document.
                doc.XmlResolver = null;
                doc.Load(stringReader);

                XmlNode root = doc.DocumentElement;
                // Only direct children of the root that are named ST are read. Each one keeps its
                // fields under an S child element.
                XmlNodeList nodeList = root.SelectNodes("ST");
	
				ArrayList sectionList = new ArrayList(nodeList.Count);

				STASection section;
                foreach(XmlNode sectionNode in nodeList)
                {
					// Any element missing from the record leaves the matching field of the new
					// section at its default value.
					section = new STASection();
					// insert standard time data into object
                    node = sectionNode.SelectSingleNode("S/MGRP");
                    if (node != null)
                    {
						string mgrp = node.InnerText;
						// A one-character group gets a leading zero, so "5" becomes "05". Empty or
						// longer values are stored unchanged.
						if (mgrp.Length == 1)
						{
							mgrp = "0" + mgrp;
						}
						section.mMgrp = mgrp;
                    }
					node = sectionNode.SelectSingleNode("S/SGRP");
                    if (node != null)
                    {
						string sgrp = node.InnerText;
						if (sgrp.Length == 1)
						{
							sgrp = "0" + sgrp;
						}
						section.mSgrp = sgrp;
                    }
					node = sectionNode.SelectSingleNode("S/TIMENO");
                    if (node != null)
                    {
						string timeno = "";
						// Left-pads the time number with zeros to four characters, so "37" becomes
						// "0037". Values of four or more characters get no padding.
						for (int i = 0; i < 4 - node.InnerText.Length; i++)
						{
							timeno += "0";
						}
						timeno += node.InnerText;
						section.mTimeno = timeno;
                    }
					node = sectionNode.SelectSingleNode("S/OPTYPE");
                    if (node != null)
                    {
						section.mOptype = node.InnerText;
                    }
					node = sectionNode.SelectSingleNode("S/VAR");
                    if (node != null)
                    {
						section.mVar = node.InnerText;
                    }
					node = sectionNode.SelectSingleNode("S/WORKDESC");
                    if (node != null)
                    {
						section.mWorkdesc = node.InnerText;
                    }
					node = sectionNode.SelectSingleNode("S/WO");
                    if (node != null)
                    {
						section.mWo = node.InnerText;
                    }
					node = sectionNode.SelectSingleNode("S/WT");
                    if (node != null)
                    {
						section.mWt = node.InnerText;
                    }
					node = sectionNode.SelectSingleNode("S/STANDARDTIME");
                    if (node != null)
                    {
						section.mStandardtime = node.InnerText;
                    }
					node = sectionNode.SelectSingleNode("S/TU");
                    if (node != null)
                    {
						section.mTu = node.InnerText;
                    }
					node = sectionNode.SelectSingleNode("S/PU");
                    if (node != null)
                    {
						section.mPu = node.InnerText;
                    }
					node = sectionNode.SelectSingleNode("S/CHECKNO");
                    if (node != null)
                    {
						section.mCheckno = node.InnerText;
                    }
                    
					sectionList.Add(section);
				}
                stringReader.Close();

				// sort section list
				sectionList.Sort();

				// convert to a SortedList
				mSectionList = new SortedList();
				// The list was sorted first with STASection's own comparison. Sections that
				// compare equal to one already added are skipped by ContainsKey, so only one of
				// each duplicate is kept.
				foreach (STASection item in sectionList)
				{
					if (! mSectionList.ContainsKey(item)) 
					{
						mSectionList.Add(item, item);
					}
				}
            }
			catch (Exception e)
			{
				// Every exception is wrapped here with the original kept as the inner exception.
				// This includes malformed XML, a missing root, and a null xml value, which makes
				// StringReader throw.
				throw new ASoapException(
					this,
					500, 
					"Unhandled Exception",
					e);
			}
        }
    }
}
