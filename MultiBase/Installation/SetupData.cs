/*
 * Holds installer settings and moves them between three forms: a key=value text file (Multi.cfg in
 * the common application data folder), an IDictionary of strings, and this object's public fields.
 * Save and Load fix the file path and hand off to SaveTo and LoadFrom(string), which cover only a
 * subset of the fields. StoreInto and LoadFrom(IDictionary) carry a wider set that also includes
 * dealer settings, flags, edition, links and MDU values. Booleans appear as "True"/"False" in the
 * file and as lowercase "true"/"false" in the dictionary, and enums travel as their integer
 * values. ClientVersion and ServerVersion both derive from MultiProductVersion, which the file
 * form never carries.
 */
using System;
using System.IO;
using System.Collections;
using static MultiBase.Common.Utility;

namespace MultiBase.Installation
{
	/// <summary>
	/// Every field is public and mutable: callers set fields before saving or storing, and read
	/// them after loading.
	/// </summary>
	public class SetupData
	{
#region fields

		/// <summary>
		/// Becomes true only after LoadFrom(string) reads a whole file without error, and nothing
		/// else in this class sets it.
		/// </summary>
		public bool CfgFile = false;
        /// <summary>
        /// Null until something loads it. LoadFrom(string) sets it to "1" before reading, and the
        /// dictionary form copies the entry as it is.
        /// </summary>
        public string AllUsers = null;
		public string MultiProductVersion = "";
		public string Language = "";
		public string SourceDir = "";
		public string TargetDir = "";
		public string Region = "";
		public bool InstallCatalog = false;
		public string CatalogDataPath = "";
		public bool InstallChassi = false;
		public string ServinfoDataPath = "";
		public bool InstallServiceinfo = false;
		public string ChassiDataPath = "";
		public string DealerIP = "";
		public string DealerPort = "";
		public string Edition = "";
		/// <summary>
		/// Keeps this default when LoadFrom(IDictionary) finds a null "MultiVersion" entry.
		/// </summary>
		public InstalledMultiVersion MultiVersion = InstalledMultiVersion.None;
		public bool EnableDealerCom = false;
		public bool EnableSTCheckDigit = false;
		public bool EnableListSorting = false;
		public bool EnableLogin = false;
		public string LocalDbLocation = "";
		public string SelectionlistLocation = "";
		public string ReportLocation = "";
		/// <summary>
		/// Keeps Unknown when LoadFrom(IDictionary) finds a null "InstallMode" entry. SaveTo writes
		/// Unknown, and any unmapped mode, as 0.
		/// </summary>
		public InstallationMode InstallMode = InstallationMode.Unknown;
        public bool DtIcon = false;

        /// <summary>
        /// Parallel lists: entry i of LinkName is the description for entry i of LinkValue. The
        /// dictionary form stores them as DESC_n and LINK_n, with n counted from 1.
        /// </summary>
        public ArrayList LinkName = new System.Collections.ArrayList();
        public ArrayList LinkValue = new System.Collections.ArrayList();
        public string MailAttachLink = "";
		/// <summary>
		/// The four MDU fields travel only through StoreInto and LoadFrom(IDictionary), never
		/// through the cfg file.
		/// </summary>
		public string MDU_FTP = "";
		public string MDU_HOST = "";
		public string MDU_USER = "";
		public string MDU_PWD = "";

#endregion

        /// <summary>
        /// Gets the client version from File version 
        /// IE: 7.2.1
        /// </summary>
        /// <returns>7, 2, 1, 0</returns>
        public string ClientVersion()
        {
            if ( this.MultiProductVersion != null )
            {
                string[] chunk = this.MultiProductVersion.Split('.');
                // For example, "7.2.1" splits into three chunks and becomes "7, 2, 1, 0".
                if( chunk.Length == 3 )
                    return string.Format("{0}, {1}, {2}, {3}", chunk[0], chunk[1], chunk[2], "0");
            }

            return this.MultiProductVersion;
        }

        /// <summary>
        /// Gets the server version in FileVersion format x.x.x.x
        /// </summary>
        public string ServerVersion()
        {
            // Returns the stored string unchanged, so it has the x.x.x.x form only if
            // MultiProductVersion already does.
            return this.MultiProductVersion;
        }

		public string Save()
		{
			// Load reads the same path, so a Save followed by a Load on the same machine reads
			// this file back.
			string CfgPath = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.CommonApplicationData ), "Multi.cfg" );
			
			SaveTo( CfgPath );

			// Returns the written path so the caller can report it or pass it on.
			return CfgPath;
		}

        private void SaveTo(string cfgFile)
		{
			StreamWriter ws = null;
			try {
				// CreateText replaces any existing file. Anything the old file held beyond the
				// lines written below is lost.
				ws = File.CreateText( cfgFile );

				ws.WriteLine( "SOURCEDIR=" + this.SourceDir );
				ws.WriteLine( "TARGETDIR=" + this.TargetDir );
				
				// Maps each mode to a fixed number from 1 to 4 by name. LoadFrom(string) casts
				// that number straight back to InstallationMode, so the mode read back is
				// whichever member has that numeric value.
				if ( this.InstallMode == InstallationMode.ApplicationData ) 
					ws.WriteLine( "INSTALLATION_MODE=1" );
				else if ( this.InstallMode == InstallationMode.ApplicationOnly ) 
					ws.WriteLine( "INSTALLATION_MODE=2" );
				else if ( this.InstallMode == InstallationMode.DataOnly ) 
					ws.WriteLine( "INSTALLATION_MODE=3" );
				else if ( this.InstallMode == InstallationMode.DataDiskTwo ) 
					ws.WriteLine( "INSTALLATION_MODE=4" );
				else
					ws.WriteLine( "INSTALLATION_MODE=0" );

				ws.WriteLine( "LANGUAGE=" + this.Language );
				// Concatenating a bool gives "True" or "False", and bool.Parse in LoadFrom accepts
				// either case.
				ws.WriteLine( "INSTALLCATALOG=" + this.InstallCatalog );
				ws.WriteLine( "CATALOGDATASOURCEPATH=" + this.CatalogDataPath );
				ws.WriteLine( "INSTALLCHASSI=" + this.InstallChassi );
				ws.WriteLine( "CHASSIDATASOURCEPATH=" + this.ChassiDataPath );
				ws.WriteLine( "INSTALLSERVICEINFO=" + this.InstallServiceinfo );
				ws.WriteLine( "SERVICEINFOLOCALSOURCEPATH=" + this.ServinfoDataPath );
				ws.WriteLine( "LOCALDBLOCATION=" + this.LocalDbLocation );
				ws.WriteLine( "SELECTIONLISTLOCATION=" + this.SelectionlistLocation );
				ws.WriteLine( "REPORTLOCALPATH=" + this.ReportLocation );
				ws.WriteLine( "REGION=" + this.Region );
				ws.WriteLine( "DTICON=" + this.DtIcon );
				
				// Flushes and closes on success. On failure the catch closes the writer instead.
				ws.Flush();
				ws.Close();
			} catch( Exception e ) {
				if ( ws != null )
					ws.Close();
				// The message names the target path, and the original error is kept as the inner
				// exception.
				throw new Exception( "Failed to save configuration to: " + cfgFile, e );
			}
		}

		public void Load()
		{
			string CfgPath = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.CommonApplicationData ), "Multi.cfg" );
			
			// Checking here makes the error name the fixed path. LoadFrom would otherwise give its
			// own message.
			if ( ! File.Exists( CfgPath ) ) {
				throw new Exception( "Configuration file is not found in: " + CfgPath );
			}

			LoadFrom( CfgPath );
		}

        public void LoadFrom(string cfgFile)
        {
            if (cfgFile == null)
            {
                throw new Exception("CFG file undefined");
            }

            if (!File.Exists(cfgFile))
            {
                // For example, "\server\share\Multi.cfg" that is not found as given is retried as
                // "\\server\share\Multi.cfg". Paths that already start with two backslashes are
                // left alone.
                if (cfgFile.StartsWith(@"\") && !cfgFile.StartsWith(@"\\"))
                {
                    cfgFile = @"\" + cfgFile;
                }
                if (!File.Exists(cfgFile))
                {
                    // A relative path is resolved against the current directory, so the message
                    // includes it.
                    throw new Exception("CFG file does not exist: " + cfgFile + " in " + Directory.GetCurrentDirectory());
                }
            }

            // Set before the file is opened, so it stays "1" even if reading then fails.
            this.AllUsers = "1";
            StreamReader sr = null;
            try
            {
                sr = File.OpenText(cfgFile);
                string ReadData = sr.ReadLine();
                while (ReadData != null)
                {
                    // Splits on every '=' but uses only the first two parts, so "A=b=c" yields
                    // "b". A line without '=' has no values[1], which throws and ends the load
                    // through the catch. Unknown keys are ignored, and a repeated key overwrites
                    // the earlier value.
                    string[] values = ReadData.Split('=');
                    if (values[0] == "SOURCEDIR")
                    {
                        this.SourceDir = values[1];
                    }
                    if (values[0] == "TARGETDIR")
                    {
                        this.TargetDir = values[1];
                    }
                    if (values[0] == "INSTALLATION_MODE")
                    {
                        // Int32.Parse throws on non-numeric text, and the number is cast to the
                        // enum as it is.
                        this.InstallMode = (InstallationMode)Int32.Parse(values[1]);
                    }
                    if (values[0] == "LANGUAGE")
                    {
                        // Language is upper-cased on load but written back as it is held.
                        this.Language = values[1].ToUpper();
                    }
                    if (values[0] == "INSTALLCATALOG")
                    {
                        this.InstallCatalog = bool.Parse(values[1]);
                    }
                    if (values[0] == "CATALOGDATASOURCEPATH")
                    {
                        this.CatalogDataPath = values[1];
                    }
                    if (values[0] == "INSTALLCHASSI")
                    {
                        this.InstallChassi = bool.Parse(values[1]);
                    }
                    if (values[0] == "CHASSIDATASOURCEPATH")
                    {
                        this.ChassiDataPath = values[1];
                    }
                    if (values[0] == "INSTALLSERVICEINFO")
                    {
                        this.InstallServiceinfo = bool.Parse(values[1]);
                    }
                    if (values[0] == "SERVICEINFOLOCALSOURCEPATH")
                    {
                        this.ServinfoDataPath = values[1];
                    }
                    if (values[0] == "LOCALDBLOCATION")
                    {
                        this.LocalDbLocation = values[1];
                    }
                    if (values[0] == "SELECTIONLISTLOCATION")
                    {
                        this.SelectionlistLocation = values[1];
                    }
                    if (values[0] == "REPORTLOCALPATH")
                    {
                        this.ReportLocation = values[1];
                    }
                    if (values[0] == "REGION")
                    {
                        this.Region = values[1];
                    }
                    if (values[0] == "DTICON")
                    {
                        this.DtIcon = bool.Parse(values[1]);
                    }
                    ReadData = sr.ReadLine();
                }
            }
            catch (Exception e)
            {
                // Any failure while reading, such as a parse error or a missing '=', is rethrown
                // as FileNotFoundException carrying the file name. Fields assigned before the
                // failing line keep their new values, and CfgFile stays false.
                throw new FileNotFoundException("Problem to load from file", cfgFile, e);
            }
            finally
            {
                // Runs on both success and failure, so the reader is closed either way.
                if (sr != null)
                    sr.Close();
            }

            this.CfgFile = true;
        }

        public void LoadFrom(IDictionary state) {
            // Each entry is cast straight to string, so a non-string value throws
            // InvalidCastException. A null entry replaces the "" default with null.
            this.AllUsers               = (string)state[ "AllUsers" ];
            this.MultiProductVersion    = (string)state[ "MultiProductVersion" ];
            this.Language               = (string)state[ "Language" ];
            this.SourceDir              = (string)state[ "SourceDir" ];
            this.TargetDir              = (string)state[ "TargetDir" ];
            this.CatalogDataPath        = (string)state[ "CatalogDataPath" ];
            this.ServinfoDataPath       = (string)state[ "ServinfoDataPath" ];
            this.ChassiDataPath         = (string)state[ "ChassiDataPath" ];
            this.DealerIP               = (string)state[ "DealerIP" ];
            this.DealerPort             = (string)state[ "DealerPort" ];
            // Only the exact lowercase "true" sets a flag. "True", null or any other value gives
            // false, which matches what StoreInto writes.
            this.EnableDealerCom        = ( (string)state[ "EnableDealerCom"         ] == "true" ); // Bool
            this.EnableSTCheckDigit     = ( (string)state[ "EnableSTCheckDigit"      ] == "true" ); // Bool
            this.EnableListSorting      = ( (string)state[ "EnableListSorting"       ] == "true" ); // Bool
            this.EnableLogin            = ( (string)state[ "EnableLogin"             ] == "true" ); // Bool
            this.LocalDbLocation        = (string)state[ "LocalDbLocation" ];
            this.SelectionlistLocation  = (string)state[ "SelectionlistLocation" ];
            this.ReportLocation         = (string)state[ "ReportLocation" ];
            this.Region                 = (string)state[ "Region" ];
            this.DtIcon                 = ( (string)state[ "DtIcon"                  ] == "true" ); // Bool
            this.Edition                = (string)state[ "Edition"                   ];

            string MultiVersion_Int32   = (string)state[ "MultiVersion"                          ];
            // A null entry leaves the current value. Non-numeric text makes Int32.Parse throw.
            if ( MultiVersion_Int32 != null ) {
                this.MultiVersion       = (InstalledMultiVersion)Int32.Parse ( MultiVersion_Int32 ); // int -> enum
            }

            string InstallMode_Int32    = (string)state[ "InstallMode"                           ];
            if ( InstallMode_Int32 != null ) {
                this.InstallMode        = (InstallationMode)Int32.Parse ( InstallMode_Int32 );       // int -> enum
            }

            // Cleared first so a repeated load replaces the lists instead of appending to them.
            this.LinkName.Clear();
            this.LinkValue.Clear();
            // Reads DESC_1/LINK_1 through DESC_9/LINK_9 and stops at the first number where either
            // entry is null. If DESC_2 is missing, DESC_3 onward are ignored even when present, so
            // at most nine pairs load.
            for(int x=1; x<10; x++) {
                string LINK_DESC = string.Format("DESC_{0}", x );
                string LINK_FILE = string.Format("LINK_{0}", x );
                string desc = (string)state[ LINK_DESC ];
                string link = (string)state[ LINK_FILE ];
                if ( desc == null || link == null ) break;
                LinkName.Add( desc );
                LinkValue.Add( link );
            }

            this.MailAttachLink = (string)state[ "MailAttachLink" ];

            this.MDU_FTP        = (string)state[ "MDU_FTP" ];
            this.MDU_HOST       = (string)state[ "MDU_HOST" ];
            this.MDU_USER       = (string)state[ "MDU_USER" ];
            this.MDU_PWD        = (string)state[ "MDU_PWD" ];
        }

		public void StoreInto(IDictionary state) {
            // Overwrites these keys with strings or nulls and leaves any other keys in the
            // dictionary untouched.
            state[ "AllUsers"                  ] = this.AllUsers;
            state[ "MultiProductVersion"       ] = this.MultiProductVersion;
			state[ "Language"                  ] = this.Language;
			state[ "SourceDir"                 ] = this.SourceDir;
			state[ "TargetDir"                 ] = this.TargetDir;
			state[ "CatalogDataPath"           ] = this.CatalogDataPath;
			state[ "ServinfoDataPath"          ] = this.ServinfoDataPath;
			state[ "ChassiDataPath"            ] = this.ChassiDataPath;
			state[ "DealerIP"                  ] = this.DealerIP;
			state[ "DealerPort"                ] = this.DealerPort;
			state[ "EnableDealerCom"           ] = (this.EnableDealerCom        ? "true" : "false");
			state[ "EnableSTCheckDigit"        ] = (this.EnableSTCheckDigit     ? "true" : "false");
			state[ "EnableListSorting"         ] = (this.EnableListSorting      ? "true" : "false");
			state[ "EnableLogin"               ] = (this.EnableLogin            ? "true" : "false");
			state[ "LocalDbLocation"           ] = this.LocalDbLocation;
			state[ "SelectionlistLocation"     ] = this.SelectionlistLocation;
			state[ "ReportLocation"            ] = this.ReportLocation;
			state[ "Region"                    ] = this.Region;
            state[ "DtIcon"                    ] = (this.DtIcon                 ? "true" : "false");
			state[ "Edition"                   ] = this.Edition;
			// The enum is stored as its integer in text form, for example "2", which LoadFrom
			// parses back with Int32.Parse.
			state[ "MultiVersion"              ] = string.Format("{0}", (int)this.MultiVersion);
            state[ "InstallMode"               ] = string.Format("{0}", (int)this.InstallMode);
			
			// List index x becomes key number x+1. A pair with a null description or link is
			// skipped, leaving a gap at that number, and LoadFrom stops reading at the first gap.
			// More than nine pairs are written, but LoadFrom reads back at most nine.
			for(int x=0; x<LinkName.Count; x++ ) {
                string LINK_DESC = string.Format("DESC_{0}", x+1 );
                string LINK_FILE = string.Format("LINK_{0}", x+1 );
                string desc = (string)LinkName[ x ];
                string link = (string)LinkValue[ x ];
                if ( desc == null || link == null ) continue;
                state[ LINK_DESC ] = desc;
                state[ LINK_FILE ] = link;
			}

			// Written after the links so the flat key set matches what LoadFrom(IDictionary)
			// reads.
			state[ "MailAttachLink"            ] = this.MailAttachLink;
			
			state[ "MDU_FTP"                   ] = this.MDU_FTP;
			state[ "MDU_HOST"                  ] = this.MDU_HOST;
			state[ "MDU_USER"                  ] = this.MDU_USER;
			state[ "MDU_PWD"                   ] = this.MDU_PWD;
		}
	}
}
