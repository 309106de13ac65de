using System;
using System.Collections;
using System.Configuration;
using System.Runtime.InteropServices;
using System.Xml;
using Microsoft.Win32;

using System.IO;

namespace MultiServer
{
	/// <summary>
	/// Copy of AppSettingReader handeling Sql.config
	/// </summary>
	[ComVisible(false)]
	public class ASqlConfig: AppSettingsReader
	{
		/// <summary>
		/// The name of the config file.
		/// </summary>
		static string mCfgFile;
		/// <summary>
		/// The content of the config file.
		/// </summary>
		static SortedList mAppSettings;

		/// <summary>
		/// The name of the config file.
		/// </summary>
		// We use a unique set of configuration files for this application.
		public string cfgFile
		{
			get
			{
				return mCfgFile;
			}
			set
			{
				mCfgFile = value;
			}
		}

		/// <summary>
		/// The content of the config file.
		/// </summary>
		public SortedList appSettings
		{
			get
			{
				// We might not have the settings yet.
				return mAppSettings;
			}
		}

		/// <summary>
		/// Ensures that the configuration file has been loaded,
		/// and returns the appropriate setting.
		/// </summary>
		/// <param name="key">key of setting</param>
		/// <returns>setting value</returns>
		public static string GetValue(string key)
		{
			// The file is loaded on the first call. If two first calls run at once, both read the
			// file, and the list is only published once it is complete.
			if (mAppSettings == null)
			{
				ASqlConfig a = new ASqlConfig();
				a.GetSettings();
			}

			// Only entries found in the config file will be read
			object o = mAppSettings[key];
			// A key absent from the file gives an empty string, never null.
			if (o == null)
				return string.Empty;
				

			return (string)o;
		}


		/// <summary>
		/// Reads the settings out of the config file.
		/// </summary>
		protected void GetSettings()
		{
			XmlTextReader XmlReader = null;
			try
			{
				// Without this registry key, the name "sql.config" is relative and resolves
				// against the process working directory.
				RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Ixrano\\MultiCdView"); 
				if (key == null)
				{
					mCfgFile = "sql.config";
				}
				else
				{
					string regPath = (string)key.GetValue("sql.config");
					key.Close();
					// Only the directory of the registry value is used. The file must exist there,
					// otherwise loading fails instead of falling back.
					mCfgFile = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(regPath), "sql.config");
					if (!System.IO.File.Exists(mCfgFile))
					{
						throw new Exception("Sql.config not found: " + mCfgFile);
					}
				}

				XmlReader = new XmlTextReader(mCfgFile);
				// With no resolver, no external DTD or entity is fetched while the file is loaded.
				XmlReader.XmlResolver = null;
				
				XmlDocument Doc = new XmlDocument();
				Doc.Load(XmlReader);

				XmlNodeList nodes = Doc.SelectNodes("//appSettings/add");
				// filled before it is shared, as other requests read it
				SortedList settings = new SortedList(nodes.Count);
				foreach (XmlNode node in nodes)
				{
					XmlAttributeCollection attributes = node.Attributes;
					// An add element without a key or value attribute makes GetNamedItem return
					// null, and the whole load fails.
					string settingKey = attributes.GetNamedItem("key").Value;
					string settingValue = attributes.GetNamedItem("value").Value;
					// When a key repeats, the first value in the file is kept.
					if (!settings.ContainsKey(settingKey))
						settings.Add(settingKey, settingValue);
				}
				mAppSettings = settings;
            }
            catch (Exception ex)
			{
				// Every failure, a missing file included, reaches the caller as this exception
				// with the cause as its inner exception.
				throw new Exception("Settings not read from Sql.config", ex);
			}
			finally
			{
				if (XmlReader != null)
					XmlReader.Close();
			}
        }
    }
}
