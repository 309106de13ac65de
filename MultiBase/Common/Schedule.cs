using System;

namespace MultiBase.Common
{

	/// <summary>
	/// Settings of one scheduled task. Every setter marks the schedule dirty when its value
	/// changes, and only isDirty clears the flag.
	/// </summary>
	public class Schedule
	{
		// Frequency in which the schedule will run
		public enum TaskFrequency
		{
			None = 0,
			Once = 1,
			Daily = 2,
			Weekly = 3,
			Monthly = 4,
			OnIdle = 5,
			AtSystemStart = 6,
			AtLogon = 7,
			Minutely = 8,
			Hourly = 9,
			Yearly = 10
		}

		// True if changes have been made.
		private bool mIsDirty = false;
		
		// Access methods for the isDirty property.
		public bool isDirty
		{
			get
			{
				return mIsDirty;
			}
			set
			{
				mIsDirty = value;
			}
		}

		// The time the schedule will start.
		private DateTime mTimeStart = new DateTime(0);

		// Access methods for the timeStart property.
		public DateTime timeStart
		{
			get
			{
				return mTimeStart;
			}
			set
			{
				// Once set, the flag stays set. Assigning the same value does not set it.
				mIsDirty = mIsDirty || mTimeStart != value;
				mTimeStart = value;
			}
		}

		// The time the schedule will end.
		private DateTime mTimeEnd = new DateTime(0);

		// Access methods for the timeEnd property.
		public DateTime timeEnd
		{
			get
			{
				return mTimeEnd;
			}
			set
			{
				mIsDirty = mIsDirty || mTimeEnd != value;
				mTimeEnd = value;
			}
		}

		// The frequency the schedule is executed.
		private TaskFrequency mFrequency;

		// Access methods for the frequency property.
		public TaskFrequency frequency
		{
			get
			{
				return mFrequency;
			}
			set
			{
				mIsDirty = mIsDirty || (mFrequency != value);
				mFrequency = value;
			}
		}

		// List of flags for the days of a week.
		private System.Collections.ArrayList mDaySet;
		
		// Access methods for the daySet property.
		public System.Collections.ArrayList daySet
		{
			get
			{
				return mDaySet;
			}
			set
			{
				// The list is compared by reference. Changing it in place leaves the flag alone;
				// only assigning another list sets it.
				mIsDirty = mIsDirty || mDaySet != value;
				mDaySet = value;
			}
		}

		// The time in minutes after the frequency has been started
		// that the schedule will start.
		private string mStartArgument;
		
		// Access methods for the startArgument property.
		public string startArgument
		{
			get
			{
				return mStartArgument;
			}
			set
			{
				mIsDirty = mIsDirty || mStartArgument != value;
				mStartArgument = value;
			}
		}

		// The path to the executable the schedule runs.
		private string mProgramPath;
		
		// Access methods for the programPath property.
		public string programPath
		{
			get
			{
				return mProgramPath;
			}
			set
			{
				mIsDirty = mIsDirty || mProgramPath != value;
				mProgramPath = value;
			}
		}

		// Parameters passed when schedule executes a program.
		private string mParameters;

		// Access methods for the parameters property.
		public string parameters
		{
			get
			{
				return mParameters;
			}
			set
			{
				mIsDirty = mIsDirty || mParameters != value;
				mParameters = value;
			}
		}

		// Starting directory for the schedule.
		private string mStartingDir;

		// Access methods for the startingDir property.
		public string startingDir
		{
			get
			{
				return mStartingDir;
			}
			set
			{
				mIsDirty = mIsDirty || mStartingDir != value;
				mStartingDir = value;
			}
		}

		// The user account the schedule runs under.
		private string mAccount;

		// Access methods for the account property.
		public string account
		{
			get
			{
				return mAccount;
			}
			set
			{
				mIsDirty = mIsDirty || mAccount != value;
				mAccount = value;
			}
		}

		// The user password the schedule runs under.
		private string mPassword;

		// Access methods for the password property.
		public string password
		{
			get
			{
				return mPassword;
			}
			set
			{
				mIsDirty = mIsDirty || mPassword != value;
				mPassword = value;
			}
		}
		
		// Optional comment.
		private string mComment;

		// Access methods for the comment property.
		public string comment
		{
			get
			{
				return mComment;
			}
			set
			{
				mIsDirty = mIsDirty || mComment != value;
				mComment = value;
			}
		}

		// Set if schedule is disabled.
		private bool mDisabled = true;

		// Access methods for the disabled property.
		public bool disabled
		{
			get
			{
				return mDisabled;
			}
			set
			{
				mIsDirty = mIsDirty || mDisabled != value;
				mDisabled = value;
			}
		}

		// Constructor
		public Schedule()
		{
			// Seven flags, all 0. isCompleteToSave needs at least one of them to be 1.
			mDaySet = new System.Collections.ArrayList(7);
			for (int i = 0; i < 7; i++)
			{
				mDaySet.Add(0);
			}
		}

		// Check if schedule contains all necessary info to be saved
		public bool isCompleteToSave
		{
			get
			{
				bool containsOneDay = false;
				// Each item is unboxed to int, so an item of another type throws
				// InvalidCastException.
				foreach(int i in daySet)
				{
					if (i == 1)
					{
						containsOneDay = true;
						break;
					}
				}
				// This equals DateTime.MinValue, the default of mTimeStart.
				DateTime tempTime = new DateTime();


				bool a = mAccount != null && mAccount != String.Empty;
				bool p = mPassword != null && mPassword != String.Empty;

				// Account and password must both be set or both be empty.
				if ((a && p) || (!a && !p))
				{
					if (mTimeStart > tempTime)
					{
						if (mProgramPath != null && mProgramPath !=
							String.Empty)
						{
							if (mStartingDir != null && mStartingDir
								!= String.Empty)
							{
								// Completeness also needs a start time, a program path and a
								// starting directory. End time, frequency and comment are not
								// checked.
								return containsOneDay;
							}
						}
					}
				}
				return false;
			}
		}
	}
}
