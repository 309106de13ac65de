using System;
using System.IO;

namespace MultiBase.Common
{
	/// <summary>
	/// Appends timestamped trace lines to a log file.
	/// </summary>
	public class TraceToFile
	{
		/// <summary>
		/// Folder of the log file.
		/// </summary>
		public string mCatalog = Path.GetTempPath();

		/// <summary>
		/// Name of the log file.
		/// </summary>
		public string mFileName = "Multi.log";

		/// <summary>
		/// Full path of the log file.
		/// </summary>
		public string fileName
		{
			get { return Path.Combine(mCatalog, mFileName); }
		}

		/// <summary>
		/// Append one line, prefixed by the current time.
		/// </summary>
		public void write(string text)
		{
			// Each call opens the file, appends and closes it, creating the file if missing. The
			// folder must exist. The time is local.
			File.AppendAllText(fileName, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + text + Environment.NewLine);
		}

		/// <summary>
		/// The messages of an exception and of its inner exceptions.
		/// </summary>
		public static string GetMessageText(Exception e)
		{
			string text = e.Message;
			// The outermost message comes first, then each inner one on its own line.
			for (Exception inner = e.InnerException; inner != null; inner = inner.InnerException)
				text += Environment.NewLine + inner.Message;
			return text;
		}
	}
}
