using System;
using System.Windows.Forms;

namespace MultiDataUpdate
{
	/// <summary>
	/// Shows the progress of an update that runs on another thread.
	/// </summary>
	public class ProgressFrm : Form
	{
		private ProgressBar mProgressBar = new ProgressBar();
		private Label mStatusTxt = new Label();

		public ProgressFrm()
		{
			Text = "MultiDataUpdate";
			Width = 400;
			Height = 100;
			mProgressBar.Dock = DockStyle.Top;
			mStatusTxt.Dock = DockStyle.Fill;
			Controls.Add(mStatusTxt);
			// The filling label is added first, so the bar keeps the top and the label gets the
			// rest.
			Controls.Add(mProgressBar);
		}

		public void SetProgressMaximum(int max) { Do(delegate { mProgressBar.Maximum = max; }); }
		public void SetProgressStep(int step) { Do(delegate { mProgressBar.Step = step; }); }
		public void SetProgressValue(int value) { Do(delegate { mProgressBar.Value = value; }); }
		public void SetProgressPerformStep() { Do(delegate { mProgressBar.PerformStep(); }); }
		public void SetStatusTxtText(string text) { Do(delegate { mStatusTxt.Text = text; }); }

		public int progressValue { get { return mProgressBar.Value; } }

		/// <summary>
		/// Closes the window when the update has ended.
		/// </summary>
		public void Finish() { Do(delegate { Close(); }); }

		/// <summary>
		/// Calls from the worker are posted with BeginInvoke, so the update never waits for the
		/// window. After the window has closed, calls are dropped.
		/// </summary>
		private void Do(MethodInvoker action)
		{
			try {
				if (InvokeRequired)
					BeginInvoke(action);
				else if (!IsDisposed)
					action();
			}
			catch (InvalidOperationException) {
				// the user closed the window: the update goes on without it
			}
		}
	}
}
