/*
 * Turns an order XML string into an ORAOrder. Read parses the root's header elements into order
 * fields, then walks each ORDER_ROW and hands it to one of three row builders, chosen by ROW_TYPE.
 * The MP builder in turn reuses the PC and ST builders for the rows nested inside it. Callers set
 * xml first, call Read, and then take order.
 */
using System;
using System.IO;
using System.Xml;


namespace MultiServer
{
    /// <summary>
    /// Reads an order from XML.
    /// </summary>
    public class ORXReader
    {
        /// <summary>
        /// Must be set before Read; a null value makes the StringReader constructor throw, and Read
        /// wraps that like any other failure.
        /// </summary>
        string mXml;
        /// <summary>
        /// Replaced with a new ORAOrder on every Read, so an order assigned beforehand is
        /// discarded.
        /// </summary>
        ORAOrder mOrder;

        public ORXReader()
        {
        }

        public string xml
        {
            set { mXml = value; }
        }

        public ORAOrder order
        {
            get { return mOrder; }
            set { mOrder = value; }
        }

        /// <summary>
        /// Missing elements leave the matching order fields untouched. Any exception, from parsing
        /// or from a row builder, is rethrown as an ASoapException with code 500.
        /// </summary>
        public void Read()
        {
            try
            {
                XmlNode XmlNode = null;
                StringReader sr = new StringReader(mXml);
            
                // Create a new XmlDocument from the XML
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, the loader does not fetch external DTDs or entities referenced
                // by the document.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(sr);
            
                // we can use the XmlDocument's DocumentElement property to get
                // an XmlElement corresponding to the "root" element.
                // DocumentElement is a property of XmlDocument
                XmlNode root = xmlDoc.DocumentElement;
                // Assigning through the property sets mOrder, which the row loop below adds to
                // directly.
                order = new ORAOrder();
            
                // Hämtar ordern
                XmlNode = root.SelectSingleNode("ORDER_NO");
                if (XmlNode != null)
                    order.mOrderNo = XmlNode.InnerText;

                XmlNode = root.SelectSingleNode("ORDER_NAME");
                if (XmlNode != null)
                    order.mOrderName = XmlNode.InnerText;

                XmlNode = root.SelectSingleNode("ORDER_REMARK");
                if (XmlNode != null)
                    order.mOrderRemark = XmlNode.InnerText;

                // Flag elements like this one only need to be present; their text is ignored and
                // absence leaves the flag unchanged.
                XmlNode = root.SelectSingleNode("TIME_UINT");
                if (XmlNode != null)
                    order.mTimeUnit = true;

                XmlNode = root.SelectSingleNode("TOTAL_PU");
                if (XmlNode != null)
                    order.mTotalPU = XmlNode.InnerText;

                XmlNode = root.SelectSingleNode("ORDER_FACTORY_TIMES");
                if (XmlNode != null)
                    order.mFactoryTimes = true;

                XmlNode = root.SelectSingleNode("TOTAL_FACTORY_TIMES");
                if (XmlNode != null)
                    order.mTotalFactoryTimes = XmlNode.InnerText;

                XmlNode = root.SelectSingleNode("TOTAL_FACTORY_PRICE");
                if (XmlNode != null)
                    order.mTotalFactoryPrice = XmlNode.InnerText;

                XmlNode = root.SelectSingleNode("ORDER_LOCAL_TIMES");
                if (XmlNode != null)
                    order.mLocalTimes = true;

                XmlNode = root.SelectSingleNode("TOTAL_LOCAL_PRICE");
                if (XmlNode != null)
                    order.mTotalLocalPrice = XmlNode.InnerText;

                XmlNode = root.SelectSingleNode("TOTAL_LOCAL_TIMES");
                if (XmlNode != null)
                    order.mTotalLocalTimes = XmlNode.InnerText;

                XmlNode = root.SelectSingleNode("TIME_PRICES");
                if (XmlNode != null)
                    order.mTimePrices = true;

                XmlNode = root.SelectSingleNode("PART_PRICES");
                if (XmlNode != null)
                    order.mPartPrices = true;

                XmlNode = root.SelectSingleNode("TOTAL_PART_PRICE");
                if (XmlNode != null)
                    order.mTotalPartPrice = XmlNode.InnerText;

                // Only direct ORDER_ROW children of the root are taken, in document order, so
                // mRows keeps the XML row order.
                XmlNodeList XmlRows = root.SelectNodes("ORDER_ROW");
                string rowType;
                foreach (XmlNode row in XmlRows)
                {
                    // Reset for every row so a row without ROW_TYPE falls through to the
                    // placeholder branch rather than reusing the previous type.
                    rowType = "";
                    XmlNode = row.SelectSingleNode("ROW_TYPE");
                    if (XmlNode != null)
                        rowType = XmlNode.InnerText;

                    if (rowType == "PC_ROW")
                    {
                        PCASectionRow newRow = CreatePCASectionRow(row);
                        mOrder.mRows.Add(newRow);
                    }
                    else if (rowType == "ST_ROW")
                    {
                        STASection newRow = CreateSTASection(row);
                        mOrder.mRows.Add(newRow);
                    }
                    else if (rowType == "MP_ROW")
                    {
                        MPASection newRow = CreateMPASection(row);
                        mOrder.mRows.Add(newRow);
                    }
                    else
                    {
                        // An unrecognised or missing ROW_TYPE still adds an entry, so the count
                        // and positions in mRows match the XML rows one to one.
                        object newRow = new object();
                        mOrder.mRows.Add(newRow);
                    }
                }
            
                // Cleanup
                sr.Close();
            }
            catch (Exception ex)
            {
                // The original exception is kept as the inner exception.
                throw new ASoapException( this, 500, "Unhandled Exception", ex );
            }
        } // Read()
        
        /// <summary>
        /// Copies PART_NR, TEXTVALUE, ORDER_QUANT, LOCATION and PRICE into a part row; ORDER_QUANT
        /// lands in mQuantity_A.
        /// </summary>
        PCASectionRow CreatePCASectionRow(XmlNode rowNode)
        {
            XmlNode XmlNode;
            PCASectionRow newSectionRow = new PCASectionRow();

            XmlNode = rowNode.SelectSingleNode("PART_NR");
            if (XmlNode != null)
                newSectionRow.mPartNumber = XmlNode.InnerText;

            XmlNode = rowNode.SelectSingleNode("TEXTVALUE");
            if (XmlNode != null)
                newSectionRow.mDescription = XmlNode.InnerText;

            XmlNode = rowNode.SelectSingleNode("ORDER_QUANT");
            if (XmlNode != null)
                newSectionRow.mQuantity_A = XmlNode.InnerText;

            XmlNode = rowNode.SelectSingleNode("LOCATION");
            if (XmlNode != null)
                newSectionRow.mLocation = XmlNode.InnerText;

            XmlNode = rowNode.SelectSingleNode("PRICE");
            if (XmlNode != null)
                newSectionRow.mPrice = XmlNode.InnerText;

            return newSectionRow;
        }

        /// <summary>
        /// Builds a standard time row. The group codes and time number are left-padded with zeros
        /// so the string comparisons in STASection.CompareTo follow numeric order. The other
        /// elements are copied as text.
        /// </summary>
        STASection CreateSTASection(XmlNode rowNode)
        {
            XmlNode XmlNode;
            STASection newSectionRow = new STASection();

            XmlNode = rowNode.SelectSingleNode("MGRP");
            if (XmlNode != null)
            {
                string mgrp = XmlNode.InnerText;
                // Only a single character gets padded: "3" becomes "03". An empty value stays
                // empty, and "123" is kept as is.
                if (mgrp.Length == 1)
                    mgrp = "0" + mgrp;

                newSectionRow.mMgrp = mgrp;
            }

            XmlNode = rowNode.SelectSingleNode("SGRP");
            if (XmlNode != null)
            {
                string sgrp = XmlNode.InnerText;

                if (sgrp.Length == 1)
                    sgrp = "0" + sgrp;

                newSectionRow.mSgrp = sgrp;
            }

            XmlNode = rowNode.SelectSingleNode("TIMENO");
            if (XmlNode != null)
            {
                string timeno = "";

                // Pads to four characters: "15" becomes "0015". At four or more characters the
                // loop body never runs, so "12345" is kept unchanged.
                for (int j = 0; j < 4 - XmlNode.InnerText.Length; j++)
                {
                    timeno += "0";
                }
                timeno += XmlNode.InnerText;

                newSectionRow.mTimeno = timeno;
            }

            XmlNode = rowNode.SelectSingleNode("OPTYPE");
            if (XmlNode != null)
                newSectionRow.mOptype = XmlNode.InnerText;

            XmlNode = rowNode.SelectSingleNode("VAR");
            if (XmlNode != null)
                newSectionRow.mVar = XmlNode.InnerText;

            XmlNode = rowNode.SelectSingleNode("WORKDESC");
            if (XmlNode != null)
                newSectionRow.mWorkdesc = XmlNode.InnerText;

            XmlNode = rowNode.SelectSingleNode("WO");
            if (XmlNode != null)
                newSectionRow.mWo = XmlNode.InnerText;

            XmlNode = rowNode.SelectSingleNode("WT");
            if (XmlNode != null)
                newSectionRow.mWt = XmlNode.InnerText;

            XmlNode = rowNode.SelectSingleNode("STANDARDTIME");
            if (XmlNode != null)
                newSectionRow.mStandardtime = XmlNode.InnerText;

            XmlNode = rowNode.SelectSingleNode("LOCALTIME");
            if (XmlNode != null)
                newSectionRow.mLocaltime = XmlNode.InnerText;

            XmlNode = rowNode.SelectSingleNode("TU");
            if (XmlNode != null)
                newSectionRow.mTu = XmlNode.InnerText;

            XmlNode = rowNode.SelectSingleNode("PU");
            if (XmlNode != null)
                newSectionRow.mPu = XmlNode.InnerText;

            XmlNode = rowNode.SelectSingleNode("CHECKNO");
            if (XmlNode != null)
                newSectionRow.mCheckno = XmlNode.InnerText;

            XmlNode = rowNode.SelectSingleNode("PRICE");
            if (XmlNode != null)
                newSectionRow.mPrice = XmlNode.InnerText;

            XmlNode = rowNode.SelectSingleNode("LOCALPRICE");
            if (XmlNode != null)
                newSectionRow.mLocalPrice = XmlNode.InnerText;

            return newSectionRow;
        }

        
        /// <summary>
        /// Builds an MP section in the same way as the ST builder: two-digit groups and a
        /// four-digit number, with WO, WT, NOTE and VAR copied as text. NOTE is stored in mRemark.
        /// </summary>
        MPASection CreateMPASection(XmlNode rowNode)
        {
            XmlNode XmlNode;
            MPASection newSection = new MPASection();

            XmlNode = rowNode.SelectSingleNode("MGRP");
            if (XmlNode != null)
            {
                string mgrp = XmlNode.InnerText;
                if (mgrp.Length == 1)
                    mgrp = "0" + mgrp;

                newSection.mMgrp = mgrp;
            }

            XmlNode = rowNode.SelectSingleNode("SGRP");
            if (XmlNode != null)
            {
                string sgrp = XmlNode.InnerText;

                if (sgrp.Length == 1)
                    sgrp = "0" + sgrp;

                newSection.mSgrp = sgrp;
            }

            // Same padding as TIMENO: "7" becomes "0007".
            XmlNode = rowNode.SelectSingleNode("MPNO");
            if (XmlNode != null)
            {
                string mpno = "";

                for (int j = 0; j < 4 - XmlNode.InnerText.Length; j++)
                {
                    mpno += "0";
                }
                mpno += XmlNode.InnerText;

                newSection.mMPno = mpno;
            }

            XmlNode = rowNode.SelectSingleNode("WO");
            if (XmlNode != null)
                newSection.mWo = XmlNode.InnerText;

            XmlNode = rowNode.SelectSingleNode("WT");
            if (XmlNode != null)
                newSection.mWt = XmlNode.InnerText;

            XmlNode = rowNode.SelectSingleNode("NOTE");
            if (XmlNode != null)
                newSection.mRemark = XmlNode.InnerText;

            XmlNode = rowNode.SelectSingleNode("VAR");
            if (XmlNode != null)
                newSection.mVar = XmlNode.InnerText;


            // Nested rows are MP_ROW children of this row node, each carrying its own ROW_TYPE.
            XmlNodeList XmlRows = rowNode.SelectNodes("MP_ROW");
            string rowType;
            foreach (XmlNode row in XmlRows)
            {
                rowType = "";
                XmlNode = row.SelectSingleNode("ROW_TYPE");
                if (XmlNode != null)
                    rowType = XmlNode.InnerText;

                // PC rows go to mPartRows and ST rows to mTimeRows. Any other type is dropped
                // here, unlike the top-level loop, which keeps a placeholder.
                if (rowType == "PC_ROW")
                {
                    PCASectionRow newRow = CreatePCASectionRow(row);
                    newSection.mPartRows.Add(newRow);
                }
                else if (rowType == "ST_ROW")
                {
                    STASection newRow = CreateSTASection(row);
                    newSection.mTimeRows.Add(newRow);
                }
            }
            // The returned section is added to the order by the caller. Its nested rows stay in
            // document order and are not sorted.
            return newSection;
        }

    }

}
