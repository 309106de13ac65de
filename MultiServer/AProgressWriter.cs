/*
 * Reports the progress of a long task by rewriting a small XML file, a Progress element with
 * Message, Max and Current children, each time the count changes. InitProgress sets the message
 * and the total and resets the count to zero. StepProgress advances or sets the count, and each of
 * these calls rewrites the whole file. MaxProgress only changes the total, which reaches the file
 * on the next InitProgress or StepProgress call.
 */
using System;
using System.Text;
using System.Xml;

namespace MultiServer
{
	/// <summary>
	/// Summary description for AProgressWriter.
	/// </summary>
	public class AProgressWriter
	{
        private string mProgressFile;
        private string mMsgProgress;
        private int mMaxProgress;
        private int mCurrentProgress;


        /// <summary>
        /// A null path makes SaveProgress return at once, so the writer can run without producing
        /// any file.
        /// </summary>
        public AProgressWriter(string progressFile)
		{
            this.mProgressFile = progressFile;
		}

        public void InitProgress(string msg, int max)
        {
            this.mMsgProgress = msg;
            this.mMaxProgress = max;
            this.mCurrentProgress = 0;
            this.SaveProgress();
        }

        public void StepProgress()
        {
            this.mCurrentProgress++;
            this.SaveProgress();
        }

        /// <summary>
        /// Sets the count to the given absolute value rather than adding to it, e.g.
        /// StepProgress(5) after a count of 2 leaves 5.
        /// </summary>
        public void StepProgress(int step)
        {
            this.mCurrentProgress = step;
            this.SaveProgress();
        }

        public void MaxProgress(int max)
        {
            this.mMaxProgress = max;
        }

        /// <summary>
        /// Any failure while writing is caught and ignored, so progress reporting never interrupts
        /// the caller's work.
        /// </summary>
        private void SaveProgress()
        {
            if (this.mProgressFile == null) return;

            XmlTextWriter writer=null;
            try
            {
                writer = new XmlTextWriter(this.mProgressFile, System.Text.Encoding.UTF8);
                writer.WriteStartDocument();
                writer.WriteStartElement("Progress");

                writer.WriteStartElement("Message");
                writer.WriteString(this.mMsgProgress);
                writer.WriteEndElement();

                writer.WriteStartElement("Max");
                writer.WriteString(this.mMaxProgress.ToString());
                writer.WriteEndElement();

                writer.WriteStartElement("Current");
                writer.WriteString(this.mCurrentProgress.ToString());
                writer.WriteEndElement();

                writer.WriteEndElement();
                writer.Flush();
                writer.Close();
            }
            catch (Exception)
            { }
            finally
            {
                if (writer!=null) writer.Close();
            }
        }

	}
}
