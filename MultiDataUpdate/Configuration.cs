/*
 * Holds the FTP update settings and the schedule of the update task, reading them from a registry
 * key under the local machine hive and from a scheduled task, and writing them back. The
 * constructor fills only the schedule's program path, starting directory, comment and parameters,
 * so Load must run before the FTP values reflect the registry. Each property setter ORs a change
 * test into isDirty, and Load and Save clear it when they finish. Save writes the registry values
 * first and then the task, and wraps every failure in an exception that names the stage.
 */
using System;
using Microsoft.Win32;
using System.IO;

namespace MultiDataUpdate {
	/// <summary>
	/// Update settings kept in the registry and in the scheduled task.
	/// </summary>
	public class Configuration
	{
		private bool mIsDirty = false;
		private bool mPassiveFtp = false;

		/// <summary>
		/// True when either this object or its schedule has a change; assigning any value also
		/// clears the schedule's own flag, so afterwards the combined state is held only in
		/// mIsDirty.
		/// </summary>
		public bool isDirty	{
			get {
				return mIsDirty || mSchedule.isDirty;
			}
			set {
				mIsDirty = value;
				mSchedule.isDirty = false;
			}
		}

		public bool passiveFtp {
			get {
				return mPassiveFtp;
			}
			set	{
				// Once dirty, the flag stays set even if the value is changed back; only Load or
				// Save clears it.
				isDirty = isDirty || mPassiveFtp != value;
				mPassiveFtp = value;
			}
		}

		public string ftpServer	{
			get {
				return mFtpServer;
			}
			set	{
				isDirty = isDirty || mFtpServer != value;
				mFtpServer	= value;
			}
		}
		public string ftpUser {
			get {
				return mFtpUser;
			}
			set	{
				isDirty = isDirty || mFtpUser != value;
				mFtpUser = value;
			}
		}
		public string ftpPassword {
			get {
				return mFtpPassword;
			}
			set	{
				isDirty = isDirty || mFtpPassword !=value;
				mFtpPassword = value;
			}
		}
		public string ftpCatalog {
			get {
				return mFtpCatalog;
			}
			set	{
				isDirty = isDirty || mFtpCatalog != value;
				mFtpCatalog	= value;
			}
		}

		public MultiBase.Common.Schedule schedule {
			get {
				return mSchedule;
			}
			set	{
				isDirty = isDirty || mSchedule != value;
				mSchedule = value;
			}
		}

		string mFtpServer = "";
		string mFtpUser = "";
		string mFtpPassword = "";
		string mFtpCatalog = "";
		/// <summary>
		/// Shared by the constructor, Load and Save, so values set here survive into Save when no
		/// task is found in Load.
		/// </summary>
		MultiBase.Common.Schedule mSchedule = new MultiBase.Common.Schedule();

		/// <summary>
		/// Throws if the update key is missing; Path.Combine throws when StartDir or ProgramName is
		/// absent, because GetValue then returns null.
		/// </summary>
		public Configuration() {
			string keyName = MultiData.Utility.mUpdateRootKeyName;
			RegistryKey key = Registry.LocalMachine.OpenSubKey(keyName);	
			if(key == null) {
				throw new Exception("No registry key found" + keyName + ". Repair application.");
			}

			mSchedule.startingDir = (string)key.GetValue("StartDir");
			mSchedule.programPath = Path.Combine(
				mSchedule.startingDir,
				(string)key.GetValue("ProgramName"));
			key.Close();
			mSchedule.comment = "Install MultiData from FTP";
			mSchedule.parameters = "Update";
		}

		public void Load() {
			string keyName = MultiData.Utility.mUpdateRootKeyName;
			RegistryKey key = Registry.LocalMachine.OpenSubKey(keyName);	
			if(key == null) {
				throw new Exception("No registry key found" + keyName + ". Repair application.");
			}

			try {
				ftpServer = (string)key.GetValue("ftpServer");

				ftpUser = (string)key.GetValue("ftpUser");
				// A missing value makes the Length call throw, which the catch below turns into a
				// configuration read error.
				if(ftpUser.Length > 0) {
					ftpUser = Decrypt(ftpUser);
				}

				ftpPassword = (string)key.GetValue("ftpPassword");
				if(ftpPassword.Length > 0) {
					ftpPassword = Decrypt(ftpPassword);
				}

				ftpCatalog = (string)key.GetValue("ftpCatalog");
				// A missing value falls back to "false"; text other than True or False in any case
				// makes bool.Parse throw.
				passiveFtp = bool.Parse((string)key.GetValue("passiveFtp", "false"));
			}
			catch(Exception e) {
				// Closed here only on failure; on success the key stays open for the schedule
				// reads below.
				key.Close();
				throw new Exception("Configuration data not read from registry.", e);
			}

			// Registry defaults go in first, so if no task exists the schedule still points at the
			// configured program.
			MultiBase.Common.Schedule sched = mSchedule;
			sched.parameters = "Update";
			sched.startingDir = (string)key.GetValue("StartDir");
			sched.programPath = Path.Combine(sched.startingDir, (string)key.GetValue("ProgramName"));
			key.Close();

			Task task = new Task();
			bool taskFound = false;
			try {
				taskFound = task.GetTask(MultiData.Utility.mUpdateTaskName);
			}
			catch(Exception e) {
				throw new Exception("Task not read", e);
			}
			if(taskFound) {
				Task.ETaskFrequency freq = task.GetFrequency();
				// A frequency with no matching case leaves sched.frequency as it was.
				switch(freq) {
					case Task.ETaskFrequency.ETaskMinutely:
						sched.frequency = MultiBase.Common.Schedule.TaskFrequency.Minutely;
						break;
					case Task.ETaskFrequency.ETaskHourly:
						sched.frequency = MultiBase.Common.Schedule.TaskFrequency.Hourly;
						break;
					case Task.ETaskFrequency.ETaskDaily:
						sched.frequency = MultiBase.Common.Schedule.TaskFrequency.Daily;
						break;
					case Task.ETaskFrequency.ETaskWeekly:
						sched.frequency = MultiBase.Common.Schedule.TaskFrequency.Weekly;
						break;
					case Task.ETaskFrequency.ETaskMonthly:
						sched.frequency = MultiBase.Common.Schedule.TaskFrequency.Monthly;
						break;
					case Task.ETaskFrequency.ETaskYearly:
						sched.frequency = MultiBase.Common.Schedule.TaskFrequency.Yearly;
						break;
					case Task.ETaskFrequency.ETaskOnce:
						sched.frequency = MultiBase.Common.Schedule.TaskFrequency.Once;
						break;
				}

				sched.account = task.GetAccountName();
				sched.comment = task.GetComment();
				sched.parameters = task.GetParameters();
				// The task's password is not read back, so the schedule holds none after a load.
				sched.password = null;
				sched.programPath = task.GetProgram();
				sched.startingDir = task.GetStartingDir();
				sched.timeStart = task.GetStartDateTime();
				sched.timeEnd = task.GetEndDate();
				sched.disabled = task.GetDisabled();
				sched.daySet = MultiData.Utility.int2array(task.GetDaySet());
				// Cleared directly, then isDirty below clears mIsDirty, undoing the flags raised
				// by the property setters above.
				sched.isDirty = false;

				task = null;
			}

			isDirty = false;
		}

		public void Save() {
			try {
				string keyName = MultiData.Utility.mUpdateRootKeyName;
				RegistryKey key = Registry.LocalMachine.OpenSubKey(keyName, true);
				if(key == null) {
					throw new Exception("No registry key found" + keyName + ". Repair application.");
				}

				key.SetValue("ftpServer", ftpServer);
				key.SetValue("ftpCatalog", ftpCatalog);

				// Empty strings are stored as they are; only non-empty values pass through
				// Encrypt, matching the Length checks in Load.
				string val = ftpPassword;
				if(val.Length > 0) {
					val = Encrypt(ftpPassword);
				}
				key.SetValue("ftpPassword", val);

				val = ftpUser;
				if(val.Length > 0) {
					val = Encrypt(ftpUser);
				}
				key.SetValue("ftpUser", val);
				key.SetValue("passiveFtp", passiveFtp.ToString());
				key.Close();

				try {
					Task task = new Task();
					Task.ETaskFrequency freq = task.GetFrequency();
					switch(mSchedule.frequency) {
						case MultiBase.Common.Schedule.TaskFrequency.Minutely:
							task.SetFrequency(Task.ETaskFrequency.ETaskMinutely);
							break;
						case MultiBase.Common.Schedule.TaskFrequency.Hourly:
							task.SetFrequency(Task.ETaskFrequency.ETaskHourly);
							break;
						case MultiBase.Common.Schedule.TaskFrequency.Daily:
							task.SetFrequency(Task.ETaskFrequency.ETaskDaily);
							break;
						case MultiBase.Common.Schedule.TaskFrequency.Weekly:
							task.SetFrequency(Task.ETaskFrequency.ETaskWeekly);
							break;
						case MultiBase.Common.Schedule.TaskFrequency.Monthly:
							task.SetFrequency(Task.ETaskFrequency.ETaskMonthly);
							break;
						case MultiBase.Common.Schedule.TaskFrequency.Yearly:
							task.SetFrequency(Task.ETaskFrequency.ETaskYearly);
							break;
						case MultiBase.Common.Schedule.TaskFrequency.Once:
							task.SetFrequency(Task.ETaskFrequency.ETaskOnce);
							break;
					}

					task.SetAccountName(mSchedule.account);
					task.SetComment(mSchedule.comment);
					task.SetParameters(mSchedule.parameters);
					task.SetPassword(mSchedule.password);
					task.SetProgram(mSchedule.programPath);
					task.SetStartingDir(mSchedule.startingDir);
					task.SetStartDateTime(mSchedule.timeStart);
					task.SetEndDate(mSchedule.timeEnd);
					task.SetDisabled(mSchedule.disabled);
					task.SetDaySet(MultiData.Utility.array2int(mSchedule.daySet));

					task.SaveTask(MultiData.Utility.mUpdateTaskName);
					isDirty = false;
				}
				catch(System.Runtime.InteropServices.SEHException se) {
					string res = Task.mLastErr;
					throw new Exception("Task not saved: " + res.Trim(), se);
				}
				catch(Exception e) {
					throw new Exception("Task not saved", e);
				}
			}
			catch(Exception e) {
				throw new Exception("Configuration not saved", e);
			}
			finally {
				// Runs on success and on failure, so the flag is clear after any Save call.
				isDirty = false;
			}
		}
		/// <summary>
		/// Appends a trailing backslash and turns a path with one leading backslash into one with
		/// two, for example "\share\x" becomes "\\share\x\" and "C:\data" becomes "C:\data\"; null
		/// or empty gives an empty string.
		/// </summary>
		public static string fixPath(string path) {

			string fixedPath = path;
			if(path == null || path == String.Empty)
				return String.Empty;

			if(!path.EndsWith("\\"))
				fixedPath = fixedPath + "\\";

			if(path.StartsWith("\\") && !path.StartsWith("\\\\"))
				fixedPath = "\\" + fixedPath;

			return fixedPath;
		}
		/// <summary>
		/// Reverses Encrypt by adding the index plus the length to each character: the stored pair
		/// 95,95 of length 2 gives 95+0+2=97 and 95+1+2=98, that is "ab".
		/// </summary>
		public static string Decrypt(string str) {
			string res = "";
			int strLen = str.Length;
			for(int i = 0; i < strLen; ++i) {
				char chr = Convert.ToChar(str[i] + i + strLen);
				res += chr;
			}
			return res;
		}
		public static string Encrypt(string str) {
			string res = "";
			int strLen = str.Length;
			for(int i = 0; i < strLen; ++i) {
				// Subtracts the index plus the length from each character, so "ab" gives 97-2=95
				// and 98-3=95; Convert.ToChar throws OverflowException when a result falls below
				// zero.
				char chr = Convert.ToChar(str[i] - (i + strLen));
				res += chr;
			}
			return res;
		}
	}
}
