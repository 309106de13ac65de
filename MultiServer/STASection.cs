/*
 * Holds one standard time row of an order as text fields. It defines an ordering on main group,
 * subgroup and time number, and builds a numeric section key from them that serves as its hash. It
 * also produces a display code, and reports whether a time unit is set.
 */
using System;

using System.Runtime.InteropServices;

namespace MultiServer
{
    /// <summary>
    /// A standard time section of an order.
    /// </summary>
    [ComVisible(false)]
    public class STASection : IComparable
    {
		public STASection(){}

		public string mMgrp;
		public string mSgrp;
		public string mTimeno;
		public string mOptype;
		public string mVar;
		public string mWorkdesc;
		public string mWo;
		public string mWt;
		public string mStandardtime;
		public string mLocaltime;
		public string mTu;
		public string mPu;
		public string mCheckno;
		public string mPrice;
		public string mLocalPrice;
		/// <summary>
		/// Caches the result of sectionKey. It is computed once, so later changes to the group or
		/// time fields do not change it.
		/// </summary>
		string mKey;

		/// <summary>
		/// Compares the three fields as strings, so it agrees with numeric order only when they are
		/// zero-padded to equal width; this instance's fields must be non-null.
		/// </summary>
		public int CompareTo(Object obj)
		{
			if (obj is STASection)
			{
				int res = 0;
				STASection o = (STASection) obj;
				res = this.mMgrp.CompareTo(o.mMgrp);
				if (res == 0)
				{
					res = this.mSgrp.CompareTo(o.mSgrp);
					if (res == 0)
					{
						res = this.mTimeno.CompareTo(o.mTimeno);
					}
				}
				return res;
			}
			else throw new ArgumentException("object is not a Section");
		}

		public string sectionKey()
		{
			if(mKey == null)
			{
				// For "3", "12" and "15" this gives "03120015". Non-numeric or null fields make
				// int.Parse throw.
				mKey = String.Format("{0:D2}{1:D2}{2:D4}", int.Parse(mMgrp), int.Parse(mSgrp), int.Parse(mTimeno));
			}

			return mKey;
		}

		/// <summary>
		/// Returns the code with format "xxxxxxxx-xx"
		/// </summary>
		/// <returns></returns>
		public string GetCode()
		{
			// For "03", "12" and "0015" with mCheckno "7", this gives "03120015-7".
			string code = this.mMgrp + this.mSgrp + this.mTimeno;
			if(!string.IsNullOrEmpty(this.mCheckno))
				code += "-" + this.mCheckno;

			return code;
		}

		/// <summary>
		/// Returns true if this section does not have a standard time
		/// </summary>
		/// <returns></returns>
		public bool TimeUnitMode()
		{
			// Only mTu decides the result: null or empty gives false, and any other text gives
			// true.
			if (this.mTu == null || this.mTu == "")
				return false;
			else
				return true;
		}

		/// <summary>
		/// Fields that compare equal as strings parse to the same numbers, so equal sections always
		/// get the same hash.
		/// </summary>
		public override int GetHashCode()
		{
			return sectionKey().GetHashCode();
		}

		/// <summary>
		/// Equality follows the three-field ordering; other fields such as prices or texts are
		/// ignored.
		/// </summary>
		public override bool Equals(object obj)
		{
			return this.CompareTo(obj) == 0;
		}
	}
}
