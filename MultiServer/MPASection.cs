/*
 * Holds one MP row of an order: its group codes, MP number and texts, plus the part rows and time
 * rows nested under it, with a sort order by main group, subgroup and number.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;


namespace MultiServer
{
    /// <summary>
    /// Summary description for MPASection.
    /// </summary>
    [ComVisible(false)]
    public class MPASection : IComparable
    {
        public string mMgrp;
        public string mSgrp;
        public string mMPno;
        public string mVar;
        public string mWo;
        public string mWt;
        public string mRemark;

        /// <summary>
        /// Sorts by mMgrp, then mSgrp, then mMPno, compared as strings. The zero-padding applied
        /// when rows are read keeps this in numeric order, e.g. "02" before "10". All three fields
        /// must be non-null on this instance.
        /// </summary>
        public int CompareTo(Object obj)
        {
            if (obj is MPASection)
            {
                int res = 0;
                MPASection o = (MPASection)obj;
                res = this.mMgrp.CompareTo(o.mMgrp);
                if (res == 0)
                {
                    res = this.mSgrp.CompareTo(o.mSgrp);
                    if (res == 0)
                    {
                        res = this.mMPno.CompareTo(o.mMPno);
                    }
                }
                return res;
            }
            else throw new ArgumentException("object is not a Section");
        }

        public ArrayList mPartRows = new ArrayList();
        public ArrayList mTimeRows = new ArrayList();

        public MPASection()
        {
        }

        /// <summary>
        /// For "01", "02" and "0005" this gives "0102 0005".
        /// </summary>
        public string GetCode()
        {
            return this.mMgrp + this.mSgrp + " " + this.mMPno;
        }    
    }
}
