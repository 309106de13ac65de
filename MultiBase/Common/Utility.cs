using System;
using System.IO;
using System.Diagnostics;
using Microsoft.Win32;
using System.Security;

namespace MultiBase.Common
{
	/// <summary>
	/// Installation, registry and process helpers.
	/// </summary>
	public class Utility
	{
		#region enum InstallationMode
		/// <summary>
		/// Installation mode to the current system.
		/// </summary>
		public enum InstallationMode
		{
			None,
			/// <summary>
			/// Both application and data will be installed.
			/// </summary>
			ApplicationData,
			/// <summary>
			/// Only application will be installed.
			/// </summary>
			ApplicationOnly,
			/// <summary>
			/// Only data will be installed.
			/// </summary>
			DataOnly,
			DataDiskTwo,
			Unknown,
			ServerUpdate,
		}
		#endregion

		#region enum InstalledMultiVersion
		/// <summary>
		/// Installed multi versions.
		/// </summary>
		public enum InstalledMultiVersion
		{
			MultiManager,
			MultiStandard,
			MultiService,
			MultiParts,
			Teknisk,
			None
		}
		#endregion

		#region enum MultiInstallType
		/// <summary>
		/// Multi installation type.
		/// </summary>
		public enum MultiInstallType
		{
			HDD,
			DVD1,
			DVD2
		}
		#endregion

		#region Constructor/Destructor
		public Utility()
		{
		}
		#endregion // end of "Constructor/Destructor"

		#region public static fields
		/// <summary>
		/// Multi registry keys, case sensitive: Software\Ixrano\MultiCdView
		/// </summary>
		public static string MultiRegistryKeyName = @"Software\Ixrano\MultiCdView";

		public static string MultiDataUpdateRegistryKeyName = @"Software\Ixrano\MultiDataUpdate";

		#endregion // end of "public static fields"

		#region public static readonly properties
		/// <summary>
		/// Special directory path: Program Files\Common Files
		/// </summary>
		public static string CommonProgramFiles
		{
			get {
				return Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
			}
		}

		public static string MultiUtilityProgramFiles 
		{
			get {
				// GetFolderPath gives a rooted path, and Path.Combine drops every part before a
				// rooted one. The leading separator survives only when that path is empty, giving
				// "\Multi\Utility".
				return Path.Combine(Path.DirectorySeparatorChar.ToString(), Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), "Multi", "Utility");
			}
		}

		/// <summary>
		/// Special directory path: Documents and Settings\All Users\Application Data\
		/// </summary>
		public static string CommonApplicationData
		{
			get {
				return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
			}
		}

		/// <summary>
		/// Special directory path: C:\Windows\System
		/// </summary>
		public static string System
		{
			get {
				return Environment.GetFolderPath(Environment.SpecialFolder.System);
			}
		}
		#endregion // end of properties

		#region public static methods

		/// <summary>
		/// The key is opened for writing, so the process needs write access. The caller owns the
		/// returned key and must close it. Throws rather than returning null.
		/// </summary>
		public static RegistryKey GetMultiRegistryKey()
		{
			RegistryKey rk = Registry.LocalMachine.OpenSubKey(MultiRegistryKeyName, true); 
			if (rk == null)
				throw new Exception(string.Format("No registry key found: {0} Repair Multi installer.", MultiRegistryKeyName));
			return rk;
		}

		/// <summary>
		/// Same rules as GetMultiRegistryKey, applied to the data update key.
		/// </summary>
		public static RegistryKey GetMultiDataUpdateRegistryKey()
		{
            RegistryKey rk = Registry.LocalMachine.OpenSubKey(MultiDataUpdateRegistryKeyName, true);
			if (rk == null)
				throw new Exception(string.Format("No registry key found: {0} Repair Multi installer.", MultiDataUpdateRegistryKeyName));
			return rk;
		}

		public static string GetMultiSourceDir()
		{
			RegistryKey rk = Utility.GetMultiRegistryKey();
			// get application data source directory.
			string sourceDir = rk.GetValue("install.SourceDir") as string;
			rk.Close();
			// Throws when the value is missing, empty, not a string or not an existing directory.
			if (string.IsNullOrEmpty(sourceDir) || !Directory.Exists(sourceDir))
				throw new Exception(sourceDir + " is not an directory. Repair Multi installer since install.SourceDir is invalid.");

			// The result ends in exactly one separator. "D:\Src\\" and "D:\Src" both give
			// "D:\Src\".
			return sourceDir.TrimEnd('\\', Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
		}
				
		/// <summary>
		/// Start a process command.
		/// </summary>
		/// <param name="command"></param>
		/// <param name="arg"></param>
		/// <param name="wd"></param>
		public static System.Diagnostics.Process Start(string command, string arg, string wd)
		{
			return Utility.Start(command, arg, wd, ProcessWindowStyle.Normal);
		}

		public static System.Diagnostics.Process Start(string command, string arg, string wd, ProcessWindowStyle windowStyle)
		{
			System.Diagnostics.Process p = new System.Diagnostics.Process();
			p.StartInfo.FileName = command;
			// ErrorDialog shows an error dialog when the process cannot be started.
			p.StartInfo.CreateNoWindow = false;	
			p.StartInfo.ErrorDialog = true;
			p.StartInfo.WindowStyle = windowStyle;
			p.StartInfo.WorkingDirectory = wd;
            // A null or empty argument leaves Arguments unset.
            if (!string.IsNullOrEmpty(arg))
                p.StartInfo.Arguments = arg;
            // Throws if the start fails. The process is not waited for, and the caller owns the
            // returned object.
            p.Start();
			return p;
		}
		#endregion // end of "public static methods"
	}
}
