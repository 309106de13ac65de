/*
 * Static helpers that parse '&'-separated key=value strings and ';'-separated section lists into
 * collections the caller supplies, plus Trace listener setup. InitTraceListeners reads the trace
 * settings in AConfigFile and the file name from AServerConfig, so those must be ready before it
 * runs. Listeners are looked up by name before being added, so calling it again adds no
 * duplicates.
 */
using System;
using System.Data.OleDb;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
namespace MultiServer
{
	[ComVisible(false)]
	public sealed class AUtility
	{
		/// <summary>
		/// Name given to the event log listener, so it can be found and removed later.
		/// </summary>
		private static string TRACE_EVENTLOG_KEY = "LogFileListener";
		public static string EVENTLOG_SOURCE = "MultiServer";
		private static string TRACE_LOG_FILE = @"c:\MultiServerLogFile.log";
		/// <summary>
		/// Name given to the file listener; InitTraceListeners checks it to avoid adding a second
		/// writer.
		/// </summary>
		private static string TRACE_TEXTWRITER_KEY = "MultiServerTextWriter";
		/// <summary>
		/// Example: "a=1&amp;b=2&amp;a=3&amp;x" adds a=1 and b=2; the later a=3 is dropped because
		/// the first key wins, and "x" has no '=' so it is skipped. Only the first '=' splits, so
		/// "k=v=w" gives k -&gt; "v=w". Both arguments must be non-null.
		/// </summary>
		public static void ParseEquipmentString(string eqpStr,ref SortedList filterList)
		{
			char[] tok = "&".ToCharArray();
			string[] words = eqpStr.Split(tok);
			foreach(string eqp in words)
			{
				if(eqp == String.Empty)
					continue;
				int equalChrIndex = eqp.IndexOf("=");
				if(equalChrIndex != -1)
				{
					string left = eqp.Substring(0,equalChrIndex);
					string right= eqp.Substring(equalChrIndex + 1);
					if(!filterList.ContainsKey(left))
						filterList.Add(left,right);
				}
			}
		}
		/// <summary>
		/// Marks each non-empty part as a key with value true, so "A;B;;A" yields A and B once
		/// each, and keys already in the list are kept.
		/// </summary>
		public static void ParseValidSections(string inSections,ref SortedList sectionsList)
		{
			char[] tok = ";".ToCharArray();
			string[] sections = inSections.Split(tok);
			if(sections != null)
			{
				foreach(string sect in sections)
					if(sect.Length > 0)
						sectionsList[sect] = true;
			}
		}
		/// <summary>
		/// Unlike the SortedList overload, duplicates are kept in order: "A;B;A" adds A, B, A.
		/// </summary>
		public static void ParseValidSections(string inSections,ref ArrayList sectionsList)
		{
			char[] tok = ";".ToCharArray();
			string[] sections = inSections.Split(tok);
			if(sections != null)
			{
				// Capacity is set to the number of split parts, so the list must not already hold
				// more items than that or the assignment throws.
				sectionsList.Capacity = sections.Length;
				foreach(string sect in sections)
					if(sect.Length > 0)
						sectionsList.Add(sect);
			}
		}

		//add tracelisteners with AConfigFile.instance().mTraceLevel.TraceInfo
		//or AConfigFile.instance().mTraceFlag.Enabled
		/////////////////////////////////////////////////////////////////
		// Name       : InitTraceListeners
		// Description: Inits all trace listeners
		// Arguments  : -
		// Returns    : void
		/////////////////////////////////////////////////////////////////
		public static void InitTraceListeners()
		{
			StreamWriter traceWriter = null; 
			try
			{
				// The event log listener is present only while TraceInfo is off; turning it on
				// removes the listener on the next call.
				if(!AConfigFile.mTraceLevel.TraceInfo)
				{
					if(Trace.Listeners[TRACE_EVENTLOG_KEY] == null)
					{
						EventLogTraceListener eventLogListener 
							= new EventLogTraceListener(EVENTLOG_SOURCE);
						eventLogListener.Name = TRACE_EVENTLOG_KEY;
						Trace.Listeners.Add(eventLogListener);
					}
				}
				else
				{
					//no eventlog in traceinfo-mode
					if(Trace.Listeners[TRACE_EVENTLOG_KEY] != null)
						Trace.Listeners.Remove(TRACE_EVENTLOG_KEY);
				}
				// The file listener is added only once; if it already exists, a changed file name
				// has no effect.
				if(AConfigFile.mTraceFlag.Enabled
					&& Trace.Listeners[TRACE_TEXTWRITER_KEY] == null)
				{
						string traceFileName 
							= MultiBase.Configuration.AServerConfig.instance().TraceFileName;
						// An empty configured name falls back to the default log path.
						if(traceFileName.Length == 0)
							traceFileName = TRACE_LOG_FILE;
						// Existing files are appended to, and new ones are created.
						// FileShare.Write lets other writers open the same file.
						if(File.Exists(traceFileName))
						{
							FileStream fs = 
								new FileStream(traceFileName,FileMode.Append,FileAccess.Write,FileShare.Write);
							traceWriter = new StreamWriter(fs);
						}
						else
						{
							FileStream fs = 
								new FileStream(traceFileName,FileMode.Create,FileAccess.Write,FileShare.Write);
							traceWriter = new StreamWriter(fs);
						}
						// AutoFlush writes each trace line to disk at once, so output is not lost
						// if the process ends without closing the writer.
						traceWriter.AutoFlush = true;
						Trace.Listeners.Add(new TextWriterTraceListener(traceWriter,TRACE_TEXTWRITER_KEY));
				}
			}
			catch(Exception e)
			{
				// Any failure, such as a file that cannot be opened, is rethrown with the original
				// as the inner exception.
				throw new Exception("InitTraceListeners failed", e);
			}
		}
		public static void checkSession(object service,string sessionId)
		{
		}
	}

}
