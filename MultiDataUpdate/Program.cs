using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using MultiBase.Common;

namespace MultiDataUpdate
{
	/// <summary>
	/// MultiDataUpdate.exe Update: one update of the MULTI data from FTP, as the scheduled task runs it.
	/// Without an argument the same update shows its progress.
	/// </summary>
	public class Program
	{
		[STAThread]
		public static int Main(string[] args)
		{
			Configuration configuration = new Configuration();
			configuration.Load();
			Directory.CreateDirectory(LogFile.mCatalog);
			TraceToFile trace = new TraceToFile();
			trace.mCatalog = LogFile.mCatalog;
			trace.mFileName = "MultiDataUpdate.log";

			// Only the argument "Update" runs without a window, as the scheduled task does.
			ProgressFrm progress = (args.Length > 0 && args[0] == "Update") ? null : new ProgressFrm();
			MultiDataCopier copier = new MultiDataCopier(configuration, trace, progress);
			LogFile.LogEntry entry = null;
			if (progress == null) {
				entry = Update(copier, trace);
			}
			else {
				Thread worker = new Thread(delegate() {
					entry = Update(copier, trace);
					progress.Finish();
				});
				// The worker starts once the window is shown, so the window's handle exists for
				// its BeginInvoke calls.
				progress.Shown += delegate { worker.Start(); };
				Application.Run(progress);
				// a window closed by the user ends before its update
				if (worker.ThreadState == ThreadState.Unstarted)
					worker.Start();
				// Waits for the worker so that entry is set before it is read below.
				worker.Join();
			}
			return entry.mStatus == LogFile.LogEntry.Status.Failure ? 1 : 0;
		}

		/// <summary>
		/// Runs the update and logs how it ended.
		/// </summary>
		private static LogFile.LogEntry Update(MultiDataCopier copier, TraceToFile trace)
		{
			LogFile.LogEntry entry = new LogFile.LogEntry();
			try {
				copier.Update(ref entry);
			}
			catch (Exception e) {
				trace.write("Update failed: " + TraceToFile.GetMessageText(e));
			}
			new LogFile(entry.mTimeStamp).Log(entry);
			return entry;
		}
	}
}
