/*
 * Loads appSettings key/value pairs from an XML file named sql.config into a static table on first
 * use and answers lookups from it. GetValue triggers the load, so every later call and every
 * instance shares the same table.
 */
using System;
using System.IO;
using System.Collections;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Configuration;
using System.Xml;

namespace MultiServer
{
	[ComVisible(false)]
	public class ASqlConfig : System.Configuration.AppSettingsReader
	{
		public ASqlConfig()
		{
		}

		public string cfgFile
		{
			get { return mCfgFile; }
			set { mCfgFile = value; }
		}

		public SortedList appSettings
		{
			get { return mAppSettings; }
		}

		/// <summary>
		/// Missing keys return an empty string rather than null.
		/// </summary>
		public static string GetValue( string key )
		{
			if( mAppSettings == null ) {
				ASqlConfig reader = new ASqlConfig();
				reader.GetSettings();
			}
			object value = mAppSettings[key];
			if( value == null ) {
				return string.Empty;
			}
			return (string)value;
		}

		protected void GetSettings()
		{
			XmlTextReader reader = null;
			try {
				RegistryKey regKey = Registry.LocalMachine.OpenSubKey( "SOFTWARE\\Ixrano\\MultiCdView" );
				// Without the registry key, the relative name is resolved against the current
				// directory; with it, the directory of the stored path is used and the file must
				// exist.
				if( regKey == null ) {
					mCfgFile = "sql.config";
				} else {
					string programPath = (string)regKey.GetValue( "sql.config" );
					mCfgFile = Path.Combine(Path.GetDirectoryName(programPath), "sql.config");

					if( !File.Exists( mCfgFile ) ) {
						throw new Exception( "Sql.config not found: " + mCfgFile );
					}
				}
				reader = new XmlTextReader( mCfgFile  );
				reader.XmlResolver = null;


				XmlDocument doc = new XmlDocument();
				doc.Load( reader );

				XmlNodeList adds = doc.SelectNodes( "//appSettings/add" );

				mAppSettings = new SortedList(adds.Count);
				foreach( XmlNode node in adds ) {
					XmlAttributeCollection attributes = node.Attributes;

					XmlNode key   = attributes.GetNamedItem( "key" );
					string  name  = key.Value;
					XmlNode value = attributes.GetNamedItem( "value" );
					string  val   = value.Value;
					// When a key appears more than once, the first entry in document order wins.
					if ( ! appSettings.ContainsKey( name )) {
						mAppSettings.Add( name, val );
					}
				}
			} catch( Exception e ) {
				// Any failure, including a missing key or value attribute, is rethrown wrapped,
				// with the original as the inner exception.
				throw new Exception( "Settings not read from Sql.config", e );
			} finally {
				if( reader != null ) {
					reader.Close();
				}
			}
		}

		private static string        mCfgFile;
		private static SortedList    mAppSettings;
	}
}
