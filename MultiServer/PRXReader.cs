/*
 * Parses two kinds of input. Read loads an XML document whose root decides whether a sorted main
 * group list or a sorted subgroup list is built. Split cuts a delimited address string into
 * Address records. The input string must be set before the matching call, and only the list that
 * call builds is replaced; the others keep their previous value, or null if never built.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;


namespace MultiServer
{
    /// <summary>
    /// Reads maingroups, subgroups and addresses.
    /// </summary>
    [ComVisible(false)]
    public class PRXReader
    {
        /// <summary>
        /// One record from the address string. The address parts are kept as raw text in the same
        /// order as the record fields.
        /// </summary>
        [ComVisible(false)]
		public class Address
		{
			public string mFunction;
			public string mAddress1;
			public string mAddress2;
			public string mAddress3;
			public string mAddress4;
			public string mAddress5;
			public string mAddress6;
			public string mPosition;
			public string mDescription;

			public bool mIsMimer;
			public bool mIsMimerAll;
		}

        /// <summary>
        /// One main group. Ordering uses only mMaingroup_nr; mSubgroups is not filled by this
        /// reader.
        /// </summary>
        [ComVisible(false)]
        public class Maingroup : IComparable
        {
            public int mMaingroup_nr;
            public string mTruckText;
            public string mBusText;
            public string mEngineText;
            public ArrayList mSubgroups;

            /// <summary>
            /// Numeric comparison, so 2 sorts before 10, unlike a string comparison.
            /// </summary>
            public int CompareTo(Object obj)
            {
                if (obj is Maingroup)
                {
                    Maingroup o = (Maingroup)obj;
                    if (this.mMaingroup_nr < o.mMaingroup_nr)
                        return -1;
                    else if (this.mMaingroup_nr > o.mMaingroup_nr)
                        return 1;
                    else
                        return 0;
                }
                else throw new ArgumentException("object is not a Maingroup");
            }
        }

        /// <summary>
        /// One subgroup, identified by the pair of main group and subgroup numbers.
        /// </summary>
        [ComVisible(false)]
        public class Subgroup : IComparable
        {
            public int mMaingroup_nr;
            public int mSubgroup_nr;
            public string mTruckText;
            public string mBusText;
            public string mEngineText;

            /// <summary>
            /// Sorts first by main group, then by subgroup: (1,5) comes before (2,1), and (2,1)
            /// before (2,3).
            /// </summary>
            public int CompareTo(Object obj)
            {
                if (obj is Subgroup)
                {
                    Subgroup o = (Subgroup)obj;
                    if (this.mMaingroup_nr < o.mMaingroup_nr)
                        return -1;
                    else if (this.mMaingroup_nr > o.mMaingroup_nr)
                        return 1;
                    else
                    {
                        if (this.mSubgroup_nr < o.mSubgroup_nr)
                            return -1;
                        else if (this.mSubgroup_nr > o.mSubgroup_nr)
                            return 1;
                        else
                            return 0;
                    }
                }
                else
                    throw new ArgumentException("object is not a Subgroup");
            }
        }
		
        /// <summary>
        /// Set through xml and consumed by Read.
        /// </summary>
        string mXml;
        ArrayList mMaingroups;
        ArrayList mSubgroups;

        /// <summary>
        /// Set through addressList and consumed by Split.
        /// </summary>
        string mAddressList;
        ArrayList mAdresses;
		
        public PRXReader()
        {
        }

        public string xml
        {
            set { mXml = value; }
        }

        public ArrayList maingroups
        {
            get { return mMaingroups; }
        }

        public ArrayList subgroups
        {
            get { return mSubgroups; }
        }

        public string addressList
        {
            set { mAddressList = value; }
        }

        public ArrayList addresses
        {
            get { return mAdresses; }
        }
    
		/// <summary>
		/// Records are separated by '@' and fields by '|'. Every record, including the single one
		/// produced by an empty input, must have at least ten fields, or the indexing below throws
		/// IndexOutOfRangeException.
		/// </summary>
		public void Split()
		{
			char[] pipe = {'|'};
			// The pattern is a literal '@', so Multiline has no effect on where the splits fall.
			Regex pat = new Regex(
					"@", RegexOptions.Multiline );
			string[] strArray = pat.Split(mAddressList); 
			mAdresses = new ArrayList(strArray.Length);

			for(int i=0; i<strArray.Length; i++) 
			{
				string[] strRow = strArray[i].Split(pipe);
			    Address address = new Address();
				// Field 1 is skipped; fields 2 to 7 map to mAddress1 through mAddress6.
				address.mFunction = strRow[0];
				address.mAddress1 = strRow[2];		
				address.mAddress2 = strRow[3];	
                // Set to true for every record, whatever its content.
                address.mIsMimer = true;
				address.mAddress3 = strRow[4];
				address.mAddress4 = strRow[5];
				address.mAddress5 = strRow[6];
                // True only for an exact, case-sensitive "ALL" in field 5.
                address.mIsMimerAll = address.mAddress4 == "ALL";
				address.mAddress6 = strRow[7];
				address.mPosition = strRow[8];
				address.mDescription = strRow[9];
				
				mAdresses.Add(address);
			}
		}

        /// <summary>
        /// A root named anything other than Maingroups or Subgroups builds nothing, and both lists
        /// keep their earlier values.
        /// </summary>
        public void Read()
        {
            StringReader sr = new StringReader(this.mXml);

            // Create a new XmlDocument from the XML
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(sr);

            // we can use the XmlDocument's DocumentElement property to get
            // an XmlElement corresponding to the "root" element.
            // DocumentElement is a property of XmlDocument
            XmlNode root = xmlDoc.DocumentElement;

            if (root.Name == "Maingroups")
                ReadMaingroups(root);
            else if (root.Name == "Subgroups")
                ReadSubgroups(root);
            
            // Cleanup
            sr.Close();
        }

        void ReadSubgroups(XmlNode root)
        {
            // The "//" path matches Subgroup elements at any depth in the document, not only
            // direct children of the root.
            XmlNodeList XmlSubgroups = root.SelectNodes("//Subgroup");

            mSubgroups = new ArrayList();

            foreach (XmlNode XmlSubgroup in XmlSubgroups)
            {
                Subgroup subgroup = new Subgroup();
                XmlNode XmlNode;

                XmlNode = XmlSubgroup.SelectSingleNode("MAINGROUP_NR");
                // Throws FormatException on non-numeric text; a missing number stays 0, which
                // sorts first.
                if (XmlNode != null)
                    subgroup.mMaingroup_nr = int.Parse(XmlNode.InnerText);

                XmlNode = XmlSubgroup.SelectSingleNode("SUBGROUP_NR");
                if (XmlNode != null)
                    subgroup.mSubgroup_nr = int.Parse(XmlNode.InnerText);

                XmlNode = XmlSubgroup.SelectSingleNode("TRUCK_TEXT");
                if (XmlNode != null)
                    subgroup.mTruckText = XmlNode.InnerText;

                XmlNode = XmlSubgroup.SelectSingleNode("BUS_TEXT");
                if (XmlNode != null)
                    subgroup.mBusText = XmlNode.InnerText;

                XmlNode = XmlSubgroup.SelectSingleNode("ENGINE_TEXT");
                if (XmlNode != null)
                    subgroup.mEngineText = XmlNode.InnerText;

                // Sorting after all items are added uses Subgroup.CompareTo.
                mSubgroups.Add(subgroup);
            }
            // Now we have a list of subgroups, sort them.
            mSubgroups.Sort();
        }

        /// <summary>
        /// Builds mMaingroups in the same way, then sorts by main group number.
        /// </summary>
        void ReadMaingroups(XmlNode root)
        {
            // As with subgroups, this matches Maingroup elements at any depth.
            XmlNodeList XmlMaingroups = root.SelectNodes("//Maingroup");

            // Create an array with size 25, since it is the max number of maingroups.
            mMaingroups = new ArrayList(25);

            // To each Maingroup in the list
            foreach (XmlNode XmlMaingroup in XmlMaingroups)
            {
                // Create a new object with the following info.
                Maingroup maingroup = new Maingroup();
                XmlNode XmlNode;

                XmlNode = XmlMaingroup.SelectSingleNode("MAINGROUP_NR");
                if (XmlNode != null)
                    maingroup.mMaingroup_nr = int.Parse(XmlNode.InnerText);

                XmlNode = XmlMaingroup.SelectSingleNode("TRUCK_TEXT");
                if (XmlNode != null)
                    maingroup.mTruckText = XmlNode.InnerText;

                XmlNode = XmlMaingroup.SelectSingleNode("BUS_TEXT");
                if (XmlNode != null)
                    maingroup.mBusText = XmlNode.InnerText;

                XmlNode = XmlMaingroup.SelectSingleNode("ENGINE_TEXT");
                if (XmlNode != null)
                    maingroup.mEngineText = XmlNode.InnerText;

                // Put the new object in the ArrayList
                mMaingroups.Add(maingroup);
            }
            // Now we have a list of maingroups, sort them.
            mMaingroups.Sort();
        }

    }
}
