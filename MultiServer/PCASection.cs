/*
 * Identifies a parts section by its main group, sub group and section numbers, giving a cached
 * string key, an ordering, and equality based on those three numbers.
 */
using System;

namespace MultiServer
{
	public class PCASection: IComparable
	{
		#region fields
		public int mMg;
		public int mSg;
		public int mSec;

		private string mKey;


		public PCASection(int mg, int sg, int sec)
		{
			mMg = mg;
			mSg = sg;
			mSec = sec;
		}

		public string sectionKey()
		{
			if (mKey == null)
			{
				// Zero-padded to 2, 2 and 4 digits, so (3, 12, 45) gives 03120045. The key is
				// built on the first call and reused after that.
				mKey = string.Format("{0:D2}{1:D2}{2:D4}", this.mMg, this.mSg, this.mSec);
			}
			return mKey;
		}


		public override int  GetHashCode()
		{
			string key = sectionKey();
			return key.GetHashCode();
		}


		/// <summary>
		/// Orders by main group, then sub group, then section. An argument that is not a PCASection
		/// throws ArgumentException.
		/// </summary>
		public int CompareTo(object obj)
		{
			
			if ( obj is PCASection ) 
			{
				PCASection sec = (PCASection)obj;
				if (this.mMg < sec.mMg)
				{
					return -1;
				}
				if (this.mMg > sec.mMg)
				{
					return 1;
				}
				if (this.mSg < sec.mSg)
				{
					return -1;
				}
				if (this.mSg > sec.mSg)
				{
					return 1;
				}
				if (this.mSec < sec.mSec)
				{
					return -1;
				}
				if (this.mSec > sec.mSec)
				{
					return 1;
				}
				return 0;
			}
			else
			{
				throw (new ArgumentException("object is not a PCASection"));
			}
		}

		public override bool Equals(object obj)
		{
			return obj is PCASection && this.CompareTo(obj) == 0;
		}
		#endregion fields
	}
}
