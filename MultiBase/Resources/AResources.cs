using System;
using System.Resources;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;


namespace MultiBase.Resources
{
	/// <summary>
	/// Access to the localized resources.
	/// </summary>
	[ComVisible(false)]
	public class AResources
	{
		/// <summary>
		/// Resources manager.
		/// </summary>
		private static ResourceManager mResourceManager = null;

		/// <summary>
		/// Translated culture information. 
		/// </summary>
		private static CultureInfo mCi = CultureInfo.CurrentCulture;

		/// <summary>
		/// Select a language of the resources.
		/// </summary>
		/// <param name="lang">in string, the language to be set.</param>
		public static void selectLanguage(string lang)
		{
			try
			{
				// Only "ZH", in any case, is widened to zh-TW. Other codes go to CultureInfo
				// unchanged, and a null lang fails here and is rethrown below.
				if (lang.ToUpper() == "ZH")
					lang = "zh-TW";

				CultureInfo ci = new CultureInfo(lang);

				// Reached only when the culture was built, so a bad code keeps the previous
				// culture.
				mCi = ci;
			}
			catch(Exception e)
			{
				throw new Exception("CultureInfo not found: " + lang, e);
			}
		}

		/// <summary>
		/// Release the resources objects.
		/// </summary>
		public static void release()
		{
			if(mResourceManager != null)
			{
				mResourceManager.ReleaseAllResources();
				// Clearing the manager makes the next lookup reload the assembly and build a new
				// manager.
				mResourceManager = null;
			}
		}

		/// <summary>
		/// Retrieve the string resource by a specific key.
		/// </summary>
		/// <param name="key">in string, the string key of the string resource.</param>
		/// <returns>the string resource. Empty string if object is not found.</returns>
		public static string GetString(string key)
		{
			object obj = GetObject(key);
			// A missing key gives "", while a non-string value makes the cast throw.
			if (obj == null)
				return "";
			else
				return (System.String) obj;
		}

		/// <summary>
		/// Retrieve the object in resources by a specfic key.
		/// </summary>
		/// <param name="key">in string, the key, usually name of the resource.</param>
		/// <returns>the object found in resources. null if object is not found.</returns>
		public static object GetObject(string key)
		{
			return GetResource(key);
		}

		/// <summary>
		/// Retrieve the object in resources by a specfic key.
		/// </summary>
		/// <param name="key">in string, the key, usually name of the resource.</param>
		/// <returns>the object found in resources. null if object is not found.</returns>
		public static object GetResource(string key)
		{
			object retObj = null;
			try 
			{
				Assembly assembly = null;
				if(mResourceManager == null)
				{
					try
					{
						AssemblyName rescassemblyname = new AssemblyName();
						rescassemblyname.Name = "resource";
						assembly = Assembly.Load(rescassemblyname);
					}
					catch(Exception exc)
					{
						string exctext = exc.Message;
						assembly = null;
					}
					// The full neutral-culture name is tried only when the simple-name load fails.
					if(assembly == null)
					{
						// "resource" has been changed to neutral resource (no specific culture info).
						string assemblyName = "resource, Culture=neutral, PublicKeyToken=null";
						try 
						{
							assembly = Assembly.Load(assemblyName);
						}
						catch (Exception e)
						{
							throw new Exception("Neutral resources not found. Key: " + key, e);
						}
					}
					// The manager is built once and kept until release().
					mResourceManager = new ResourceManager("resource.MultiServer", assembly);
				}

				// get resource object for the selected culture
				if (mResourceManager != null && key != null)
					retObj = mResourceManager.GetObject(key, mCi);

			}
			catch (Exception e)
			{
				throw new Exception("Resources not found. Key: " + key, e);
			}

			return retObj;
		}

	}
}
