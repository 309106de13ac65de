using System;
using System.Collections;

namespace MultiData {
	/// <summary>
	/// registry key and task of the data update, and the day set of its schedule
	/// </summary>
	public class Utility {
		public static string mUpdateRootKeyName = MultiBase.Common.Utility.MultiDataUpdateRegistryKeyName;
		public static string mUpdateTaskName = "MultiDataUpdate";

		/// <summary>
		/// The seven day flags (1 set, 0 not) of a bit mask, the first day in the lowest bit.
		/// </summary>
		public static ArrayList int2array(int daySet) {
			ArrayList days = new ArrayList(7);
			for (int i = 0; i < 7; i++) {
				days.Add((daySet >> i) & 1);
			}
			return days;
		}

		/// <summary>
		/// Inverse of int2array: element i sets bit i, e.g. [1,0,1,0,0,0,0] gives 5. Elements must
		/// be boxed ints.
		/// </summary>
		public static int array2int(ArrayList days) {
			int daySet = 0;
			for (int i = 0; i < days.Count; i++) {
				if ((int)days[i] != 0) {
					daySet |= 1 << i;
				}
			}
			return daySet;
		}
	}
}
