using System.Collections;

namespace MultiServer
{
	/// <summary>
	/// Application object that holds the current state
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public sealed class ASession
	{
		#region singleton
		/// <summary>
		/// Created eagerly by the static initializer, so instance() returns null only if null was
		/// passed to the setter overload.
		/// </summary>
		static ASession mInstance = new ASession(); 

		public static ASession instance()
		{
			return mInstance;
		}
		// Det är endast genom denna metod singeln kan bytas ut/ändras!
		public static void instance(ASession o)
		{
			// Replacing the instance only swaps mMultiSession; every property reads and writes
			// Global.session, so their values carry over.
			mInstance = o;
		}
		#endregion singleton


		#region session Properties 
		/// <summary>
		/// Language for the text in the GUI
		/// </summary>
		public string userLang
		{
            get { return (string)Global.session["UserLang"]; }
            set { Global.session["UserLang"] = value; }
		}

		/// <summary>
		/// name of the user
		/// </summary>
		public string userName
		{
            get { return (string)Global.session["UserName"]; }
            set { Global.session["UserName"] = value; }
		}

		/// <summary>
		/// User role (defined in the enumeration MultiUserRole)
		/// </summary>
		public int userRole
		{
            // Unboxing throws if the key was never set (as in printoutMax), unlike the string and
            // table properties, which then return null.
            get { return (int)Global.session["UserRole"]; }
            set { Global.session["UserRole"] = value; }
		}

		/// <summary>
		/// Market for the current user
		/// </summary>
		public string userMarket
		{
            get { return (string)Global.session["UserMarket"]; }
            set { Global.session["UserMarket"] = value; }
		}

		/// <summary>
		/// A queue containing the documents that will be printed.
		/// </summary>
		public Queue printoutQ
		{
            get { return (Queue)Global.session["PrintOutQueue"]; }
            set { Global.session["PrintOutQueue"] = value; }
		}

		/// <summary>
		/// The maximum number of documents in the PrintoutQueue
		/// </summary>
		public int printoutMax
		{
            get { return (int)Global.session["PrintOutMax"]; }
            set { Global.session["PrintOutMax"] = value; }
		}

		/// <summary>
		/// Held on the object itself, not in Global.session, so every caller of instance() shares
		/// it until the instance is replaced.
		/// </summary>
		public AMultiSession mMultiSession=new AMultiSession();

        /// <summary>
        /// Table that holds multipro parms downloaded at login
        /// </summary>
        public SortedList proParamsTable
        {
            get { return (SortedList)Global.session["ProParamsTable"]; }
            set { Global.session["ProParamsTable"] = value; }
        }
         
		/// <summary>
		/// Table that holds the language and fonts downloaded at login
		/// </summary>
		public SortedList fontTable
		{
            get { return (SortedList)Global.session["FontTable"]; }
            set { Global.session["FontTable"] = value; }
		}

        /// <summary>
        /// Table that holds the parts section headings
        /// </summary>
        public SortedList partsSectionHeadingTable
        {
            get { return (SortedList)Global.session["PartsSectionHeadingTable"]; }
            set { Global.session["PartsSectionHeadingTable"] = value; }
        }
		#endregion session properties


		public ASession()
		{
		}
	}
}
