// Stand-in for the wrapper of the Windows Task Scheduler, a host service that these machines lack. It keeps a
// task's settings (in the registry, HKLM\Software\TaskScheduler\<task>) so that SaveTask and GetTask give them
// back; it schedules nothing. It stands in the namespace of the program that calls it. Only the members that the
// project calls are here.
using System;
using System.Globalization;
using Microsoft.Win32;

namespace MultiDataUpdate
{
public class Task
{
	public enum ETaskFrequency { ETaskOnce, ETaskMinutely, ETaskHourly, ETaskDaily, ETaskWeekly, ETaskMonthly, ETaskYearly }

	private const string TasksKey = @"Software\TaskScheduler\";

	public static string mLastErr = "";

	private ETaskFrequency mFrequency = ETaskFrequency.ETaskDaily;
	private string mAccountName = "";
	private string mComment = "";
	private string mParameters = "";
	private string mPassword = "";
	private string mProgram = "";
	private string mStartingDir = "";
	private DateTime mStartDateTime = new DateTime(0);
	private DateTime mEndDate = new DateTime(0);
	private bool mDisabled = true;
	private int mDaySet = 0;

	public bool GetTask(string name)
	{
		RegistryKey key = Registry.LocalMachine.OpenSubKey(TasksKey + name);
		if (key == null)
			return false;
		mFrequency = (ETaskFrequency)Enum.Parse(typeof(ETaskFrequency), (string)key.GetValue("Frequency"));
		mAccountName = (string)key.GetValue("AccountName");
		mComment = (string)key.GetValue("Comment");
		mParameters = (string)key.GetValue("Parameters");
		mProgram = (string)key.GetValue("Program");
		mStartingDir = (string)key.GetValue("StartingDir");
		mStartDateTime = DateTime.Parse((string)key.GetValue("StartDateTime"), CultureInfo.InvariantCulture);
		mEndDate = DateTime.Parse((string)key.GetValue("EndDate"), CultureInfo.InvariantCulture);
		mDisabled = bool.Parse((string)key.GetValue("Disabled"));
		mDaySet = int.Parse((string)key.GetValue("DaySet"));
		return true;
	}

	public void SaveTask(string name)
	{
		RegistryKey key = Registry.LocalMachine.CreateSubKey(TasksKey + name);
		key.SetValue("Frequency", mFrequency.ToString());
		key.SetValue("AccountName", mAccountName ?? "");
		key.SetValue("Comment", mComment ?? "");
		key.SetValue("Parameters", mParameters ?? "");
		key.SetValue("Program", mProgram ?? "");
		key.SetValue("StartingDir", mStartingDir ?? "");
		key.SetValue("StartDateTime", mStartDateTime.ToString("s", CultureInfo.InvariantCulture));
		key.SetValue("EndDate", mEndDate.ToString("s", CultureInfo.InvariantCulture));
		key.SetValue("Disabled", mDisabled.ToString());
		key.SetValue("DaySet", mDaySet.ToString(CultureInfo.InvariantCulture));
		key.Close();
	}

	public ETaskFrequency GetFrequency() { return mFrequency; }
	public void SetFrequency(ETaskFrequency frequency) { mFrequency = frequency; }
	public string GetAccountName() { return mAccountName; }
	public void SetAccountName(string name) { mAccountName = name; }
	public string GetComment() { return mComment; }
	public void SetComment(string comment) { mComment = comment; }
	public string GetParameters() { return mParameters; }
	public void SetParameters(string parameters) { mParameters = parameters; }
	public void SetPassword(string password) { mPassword = password; }
	public string GetProgram() { return mProgram; }
	public void SetProgram(string program) { mProgram = program; }
	public string GetStartingDir() { return mStartingDir; }
	public void SetStartingDir(string dir) { mStartingDir = dir; }
	public DateTime GetStartDateTime() { return mStartDateTime; }
	public void SetStartDateTime(DateTime start) { mStartDateTime = start; }
	public DateTime GetEndDate() { return mEndDate; }
	public void SetEndDate(DateTime end) { mEndDate = end; }
	public bool GetDisabled() { return mDisabled; }
	public void SetDisabled(bool disabled) { mDisabled = disabled; }
	public int GetDaySet() { return mDaySet; }
	public void SetDaySet(int daySet) { mDaySet = daySet; }
}
}
