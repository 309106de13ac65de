using System;
using System.Collections;
using System.Globalization;
using System.Runtime.InteropServices;

namespace MultiServer
{
    /// <summary>
    /// Matches serial limits against the serial numbers of production units.
    /// </summary>
    [ComVisible(false)]
    public class PDASerNoMatcher
    {
        /// <summary>
        /// The order of this enum indexes alSerLims; NO_SERLIM stays last because its value is the
        /// array length.
        /// </summary>
        enum serLimit { SLAX, SLCH, SLEN, SLGE, SLFA, SLSA, SLCA, SLIN, SLST, SLKE, NO_SERLIM }
		private class SerialLimit
		{
			public string prefix;
			public string lowerLimit;
			public string upperLimit;
			public string suffix;
		
			public SerialLimit(){}
			
			public SerialLimit(ref string limitString)
			{
				prefix = "";
				lowerLimit = "";
				upperLimit = "";
				suffix = "";
				string delim = " -";
				char[] character = delim.ToCharArray();
				// Splits on both space and hyphen into at most four parts. "CH 100-200 SSS" gives
				// prefix "CH", limits "100" and "200" and suffix "SSS", while "CH -200 SSS" leaves
				// the lower limit empty. A string yielding fewer than four parts throws
				// IndexOutOfRangeException.
				string[] strArray = limitString.Split(character, 4); 
				prefix = strArray[0];
				lowerLimit = strArray[1];
				upperLimit = strArray[2];
				suffix = strArray[3];

			}
		}

        public PDASerNoMatcher()
        {
        }
        /// <summary>
        /// Check if there is any of the chassi matching the list of limits.
        /// </summary>
        /// <param name="serLims"></param>
        /// <param name="chassiList"></param>
        /// <returns></returns>
        public bool MatchAny(string[] serLims, SortedList chassiList)
        {
            foreach (PDAChassi chassi in chassiList.Values) {
                // Product class "E" takes the non-chassis path, where only engine limits are
                // checked. The first chassi that matches ends the search; an empty list gives
                // false.
                if (Match(serLims, chassi.SerialFilterData, chassi.ProdClass != "E"))
                    return true;
            }

            return false;
        }
		/// <summary>
		/// Match the serial-limits of the Service Documents with the ProdSerLims of
		/// the chassi.
		/// </summary>
		/// <param name="serLimits"></param>
		/// <param name="prodSerLims"></param>
		/// <returns></returns>
		public bool Match(string[] serLimits, Hashtable prodSerLims, bool isChassi)
		{
			// Starts true and matchSerLimit can only clear it, so a ProdUnit with no relevant
			// limits matches.
			bool	match = true;

			// If no serLims in the ProdUnit then match
			if ( prodSerLims.Count == 0 )
				return true;

			// Create an ArrayList for each one of the serLimits
			ArrayList[] alSerLims = new ArrayList[(int)serLimit.NO_SERLIM];

			for (int i=0; i<(int)serLimit.NO_SERLIM; i++)
				alSerLims[i] = new ArrayList();
				
			// Parse the serLimits and put them in the corresponding ArrayList
			// i.e. divide the limits depending on there types.
			for (int i=0; i<8; i++)
			{
				// Only the first eight entries are read, so serLimits needs at least eight
				// elements; empty entries are skipped.
				if (serLimits[i] == "")
					continue;
				
				SerialLimit serLim = new SerialLimit(ref serLimits[i]);
				
				// The category comes from the first two characters of the raw string. One unknown
				// prefix fails the whole match before any serial number is compared.
				switch ( serLimits[i].Substring(0,2) )             // Prefix
				{
					case "AX" : alSerLims[(int)serLimit.SLAX].Add(serLim); break; // Axle gear
					case "CH" : alSerLims[(int)serLimit.SLCH].Add(serLim); break; // Chassis
					case "EN" : alSerLims[(int)serLimit.SLEN].Add(serLim); break; // Engine
					case "GE" : alSerLims[(int)serLimit.SLGE].Add(serLim); break; // Gear box
					case "FA" : alSerLims[(int)serLimit.SLFA].Add(serLim); break; // Front axle
					case "SA" : alSerLims[(int)serLimit.SLSA].Add(serLim); break; // Second axle
					case "CA" : alSerLims[(int)serLimit.SLCA].Add(serLim); break; // Cab
					case "IN" : alSerLims[(int)serLimit.SLIN].Add(serLim); break; // Injection
					case "ST" : alSerLims[(int)serLimit.SLST].Add(serLim); break; // Gear house
					case "KE" : alSerLims[(int)serLimit.SLKE].Add(serLim); break; // Steering key
					default   : return false; // Non existing prefix
				}
			}
			
			if (isChassi)
			{
				// Every key read below must exist in prodSerLims: a missing key yields null from
				// the Hashtable, and ToString then throws.
				string prodUnit = prodSerLims["PRU"].ToString();

				// Bug 39248: If a SerialLimit is defined for a PRU that is not one of the chassi prodUnits, then the SerialLimit should not be matched.
				// As long as none of the lower and upper serial numbers in the limit interval do match the 
				// current SerialNo. In this version the limit will match if any of the lower or upper serial numbers of the SerialLimit(s) match any
				// of the serial numbers of the production unit.
				matchSerLimit(alSerLims[(int)serLimit.SLCH], prodSerLims["CHASSISNO"].ToString(), prodUnit, ref match);
				matchSerLimit(alSerLims[(int)serLimit.SLIN], prodSerLims["INJECTPMP_NO"].ToString(), prodUnit, ref match);
				matchSerLimit(alSerLims[(int)serLimit.SLKE], prodSerLims["STEERKEY_NO"].ToString(), prodUnit, ref match);
				matchSerLimit(alSerLims[(int)serLimit.SLST], prodSerLims["STEERGR_NO"].ToString(), prodUnit, ref match);

				prodUnit = GetEnginePRU(prodSerLims);
				matchSerLimit(alSerLims[(int)serLimit.SLEN], prodSerLims["ENG_NO"].ToString(), prodUnit, ref match);

				prodUnit = GetGearboxPRU(prodSerLims);
				matchSerLimit(alSerLims[(int)serLimit.SLGE], prodSerLims["GEARBX_NO"].ToString(), prodUnit, ref match);

				prodUnit = GetAxlegearPRU(prodSerLims);
				matchSerLimit(alSerLims[(int)serLimit.SLAX], prodSerLims["AXLGR_NO"].ToString(), prodUnit, ref match);
				// Front and second axle limits reuse the axle gear PRU.
				matchSerLimit(alSerLims[(int)serLimit.SLFA], prodSerLims["FRAXLGR_NO"].ToString(), prodUnit, ref match);
				matchSerLimit(alSerLims[(int)serLimit.SLSA], prodSerLims["SND_AXLGR_NO"].ToString(), prodUnit, ref match);

				prodUnit = GetCabPRU(prodSerLims);
				matchSerLimit(alSerLims[(int)serLimit.SLCA], prodSerLims["CAB_NO"].ToString(), prodUnit, ref match);

				return match;
			}
			else
			{
				// Match the different serLimits with the production unit.
				string engPru = GetEnginePRU(prodSerLims);                        // FPC-284
				// This path reads the engine serial from "ENGINE_NO", not "ENG_NO" as the chassis
				// path does.
				matchSerLimit(alSerLims[(int)serLimit.SLEN], prodSerLims["ENGINE_NO"].ToString(), engPru, ref match);

				// Return the matching result:
				// false if any of the serLimits doesn't match the restrictions of the production unit
				// true if all of the serLimits match the restrictions of the production unit
				return match;
			}
		}

		/// <summary>
		/// Every limit in the supplied list has to confirm to the input prodSerLims. Set match to false if any one
		/// of the limits in the list does not 
		/// </summary>
		/// <param name="SerialLimitList"></param>
		/// <param name="serialNumber"></param>
		/// <param name="prodUnit"></param>
		/// <param name="matchResult"></param>
		public void matchSerLimit(ArrayList SerialLimitList, string serialNumber, string prodUnit, ref bool matchResult) {
			// A non-empty serial that is not an integer leaves matchResult untouched. This check
			// parses as double, so a digit string too long for a long passes here and is then
			// accepted by Compare through its catch.
			if (serialNumber!=string.Empty && !isNumeric(serialNumber, NumberStyles.Integer))
				return;

			// Bug 39371: Matching test result displayed in wrong color 
			// Bug 39654: Enhanced chassi serial number matching for A and A2 prodclass.
			// Here we need to make sure inner matches for limits with the same prefix will not terminate the match prior to inner matches
			// for other limits with the same prefix, i.e. assume a limit with AU A  99 - 199 and AU CD 170 - 199 in the same list, then we
			// need to iterate through all "AU" - limits prior to termination of this method in because of no match.
			bool		success			= false;
			bool		hasLimit		= SerialLimitList.Count > 0;
			bool		found			= false;

			// No limits in the supplied list, leave match unchanged and return.
			if ( ! hasLimit ) {
				return;
			}

			// Any limits in the supllied list will have to contain a match to the current serial number
			// and the input serial number is a single serial to recheck all limits for.
			foreach (SerialLimit limit in SerialLimitList) {
				// Only selected serial if the prod unit for this serial number exists in the production unit
				// destails for this prefix so that we don't use the "inner" matches which where intended for another
				// uni number. I.e. bug 39371.
				if (limit.suffix == prodUnit) {
					// Limits sharing this suffix are ORed. With "CH 99-199 SSS" and "CH 170-199
					// SSS", a serial of 150 passes through the first even though the second
					// rejects it. Limits for other suffixes are ignored, and if none has this
					// suffix the list counts as satisfied.
					found = true;
					success = success || Compare(ref serialNumber, ref limit.lowerLimit, ref limit.upperLimit);
				}
			}

			// If not found then the limit is not relevant to the supplied prod unit
			// i.e., specific limit for prefix + prod unit did not exist.
			if ( hasLimit && !found )
				success = true;

			// The result is only ever cleared here, never set back to true, so the calls in Match
			// combine as a logical AND: one failing component fails the whole match.
			matchResult = success ? matchResult : false;
		}

		/// <summary>
		/// Check if a serial number is within a serial limit.
		/// All input (and output) is string.
		/// </summary>
		/// <param name="serialNumber">input</param>
		/// <param name="lowerLimit">input</param>
		/// <param name="upperLimit">input</param>
		/// <returns></returns>
		public bool Compare(ref string serialNumber, ref string lowerLimit, ref string upperLimit)
		{
			if (serialNumber == "")
				return true;
			long number = -1;
			try
			{
				number = long.Parse(serialNumber);
			}
			catch
			{
				// A serial that cannot be parsed as a long counts as inside every limit, as an
				// empty one does.
				return true;
			}
			if (lowerLimit == "" && upperLimit == "")
				return true;
			else if (lowerLimit != "" && upperLimit == "")
			{
				// Limits are parsed without a catch, so a non-numeric limit throws FormatException
				// to the caller. An empty limit leaves that side of the range open.
				long lower = long.Parse(lowerLimit);
				return (lower <= number);
			}
			else if (lowerLimit == "" && upperLimit != "")
			{
				long upper = long.Parse(upperLimit);
				return (number <= upper);
			}
			else if (lowerLimit != "" && upperLimit != "")
			{
				long lower = long.Parse(lowerLimit);
				long upper = long.Parse(upperLimit);
				// Both bounds are inclusive: 100-200 accepts 100 and 200.
				return (lower <= number && number <= upper);
			}
			return true;
		}

		/// <summary>
		/// Get the correct prodUnit for the engine from the input prodSerLims.
		/// </summary>
		/// <param name="prodSerLims">input</param>
		/// <returns></returns>
		public string GetEnginePRU(Hashtable prodSerLims)
		{
			// A code not listed yields "", as "D" and "E" do in the gearbox and axle gear
			// mappings, so only limits with an empty suffix then apply to that component.
			string fpc284 = prodSerLims["FPC-284"].ToString();
	
			switch(fpc284)
			{
				case "A" : return "SSS";
				case "B" : return "SNL";
				case "C" : return "SLA";
				case "D" : return "SLA";
				case "E" : return "SSS";
			}
	
			return "";
		}

		public string GetGearboxPRU(Hashtable prodSerLims)
		{
			string fpc285 = prodSerLims["FPC-285"].ToString();
			
			switch(fpc285)
			{
            	case "A" : return "SSS";
				case "B" : return "SSA";
				case "C" : return "SSS";
				case "D" : return "";
				case "E" : return "";
			}
	   
			return "";
		}
		
		public string GetAxlegearPRU(Hashtable prodSerLims)
		{
			string fpc288 = prodSerLims["FPC-288"].ToString();

			switch(fpc288)
			{
				case "A" : return "SSS";
				case "B" : return "SSA";
				case "C" : return "SLA";
				case "D" : return "";
				case "E" : return "";
			}
	
			return "";
		}

		public string GetCabPRU(Hashtable prodSerLims)
		{
			string fpc376 = prodSerLims["FPC-376"].ToString();

			
			switch(fpc376)
			{
				case "A" : return "SSS";
				case "B" : return "SNL";
				case "C" : return "SAN";
				case "D" : return "SLA";
				case "E" : return "SSA";
			}
	
			return "";
		}
		public bool isNumeric(string val, System.Globalization.NumberStyles NumberStyle)
		{
			Double result;
			return Double.TryParse(val, NumberStyle,System.Globalization.CultureInfo.CurrentCulture, out result);
		}

        /// <summary>
        /// Matches serial limits against timestamps. Checks to see if the pru matches the user's validdate.
        /// if that check fails the method will return false. If the Pru is not specified the method will
        /// always return true.
        /// </summary>
        /// <param name="pru">The pru to check for.</param>
        /// <param name="introduced">The date string when the part was introduced, in yyyyMMdd format</param>
        /// <param name="discontinued">The date string when the part was discontinued, in yyyyMMdd format</param>
        /// <returns>Returns true if it's a match, otherwise false.</returns>
        public static bool TimeStampMatch(string pru, string introduced, string discontinued) {

            // Pru is empty we we skip pru matching and return true.
            if (pru == "") return true;

            // Both parameters are empty, only pru matching, return true.
            if (introduced == "" && discontinued == "") return true;

            ASession session = ASession.instance();

            // If the PRU doesn't match current session or the session is empty we return false.
            if (pru != session.mMultiSession.prodUnit) return false;

            string validDate = session.mMultiSession.validDate;

            if (validDate == null || validDate == "") return true;

            // We got an pru and a validDate.
            // Let's convert validDate to int to make comparison.
            // The date pattern is not linear e.g. 20031231 -> 20040101,
            // but compared as int the order is kept, so we can check if it's
            // between the introduced and the discontinued date.
            validDate = validDate.Replace("-", "");
            // "2004-01-01" becomes 20040101; any other non-digit character makes int.Parse throw.
            int validDateInt = int.Parse(validDate);
            int introducedInt;
            int discontinuedInt;

            // We got both required values. Make sure that current validDate is
            // between those dates. Otherwise return false.
            if (introduced != "" && discontinued != "") {
                introducedInt = int.Parse(introduced);
                discontinuedInt = int.Parse(discontinued);
                // Both dates are inclusive bounds.
                if (introducedInt <= validDateInt && discontinuedInt >= validDateInt)
                    return true;
                else
                    return false;
            }

            // Only a discontinue date. We need to make sure the validDate is lower than the discontinue date,
            // otherwise return false.
            if (discontinued != "") {
                discontinuedInt = int.Parse(discontinued);
                if (discontinuedInt >= validDateInt)
                    return true;
                else
                    return false;
            }

            // Only a introduced date. We need to make sure the validDate is after the introduced date.
            // Otherwise return false.
            if (introduced != "") {
                introducedInt = int.Parse(introduced);
                if (introducedInt <= validDateInt)
                    return true;
                else
                    return false;
            }

            return false;
        }
    }
}
