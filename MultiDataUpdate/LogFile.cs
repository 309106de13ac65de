/*
 * Writes one update-run log entry per XML file in a shared application-data folder and reads all
 * of them back. Log serialises a LogEntry through ToXml into a file named after the LogFile's
 * date. List parses every LOG*.xml in that folder back into LogEntry objects. Both sides use the
 * same element names and the same yyyy-MM-dd HH:mm:ss date format.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Collections;
using System.Globalization;

namespace MultiDataUpdate
{
	public class LogFile
	{
		/// <summary>
		/// Neither Log nor List creates this folder; both need it to exist, and listing a missing
		/// folder throws.
		/// </summary>
		public static string mCatalog = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
										"MultiCdView", "MultiDataUpdate");

		private DateTime mLogDate = DateTime.Now;

		public LogFile(DateTime logDate)
		{
			mLogDate = logDate;
		}

		/// <summary>
		/// The name carries the date to the second, so two LogFile objects whose dates fall in the
		/// same second share one file.
		/// </summary>
		public string fileName
		{
			get {
				string dateTimeString = mLogDate.ToString("yyyyMMddHHmmss");
				string log = Path.Combine( mCatalog, String.Format( "LOG_{0}.xml", dateTimeString ) );
				return log;
			}
		}

		/// <summary>
		/// File.CreateText replaces any existing file, so each file holds only the last entry
		/// logged through it.
		/// </summary>
		public void Log( LogEntry entry )
		{
			string xml = entry.ToXml();

			StreamWriter strmWrt = File.CreateText( fileName );
			strmWrt.WriteLine( xml );
			strmWrt.Flush();
			strmWrt.Close();
		}

		/// <summary>
		/// Lookups use //, so each field is taken from the first matching element anywhere in the
		/// document, and a missing element leaves the entry's default.
		/// </summary>
		public static ArrayList List()
		{
			string[] files = Directory.GetFiles( mCatalog, "LOG*.xml" );
			ArrayList entries = new ArrayList( files.Length );

			foreach( string f in files ) {
				LogEntry entry = new LogEntry();
				entry.mFilePath = f;

				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.Load( f );
				XmlNode root = doc.DocumentElement;
				// A document without a root stops the whole scan and returns only the entries read
				// so far.
				if( root == null ) {
					return entries;
				}

				entry.mReport = "No report";
				XmlNode node = root.SelectSingleNode( "//Report" );
				if( node != null ) {
					entry.mReport = node.InnerText;
				}

				node = root.SelectSingleNode( "//EntryLogDate" );
				if( node != null ) {
					// ParseExact throws on text that does not match the format written by ToXml,
					// and that aborts the whole listing.
					entry.mEntryLogDate = DateTime.ParseExact( node.InnerText, "yyyy-MM-dd HH:mm:ss", 
															   CultureInfo.CurrentCulture, 
															   DateTimeStyles.NoCurrentDateDefault );
				}
				
				node = root.SelectSingleNode( "//Status" );
				if( node != null && node.InnerText != null ) {
					String status = node.InnerText;
					// Unknown status text leaves mStatus at its default, None.
					switch( status ) {
						case "None":    entry.mStatus = LogEntry.Status.None; break;
						case "Success": entry.mStatus = LogEntry.Status.Success; break;
						case "Failure": entry.mStatus = LogEntry.Status.Failure; break;
						case "Aborted": entry.mStatus = LogEntry.Status.Aborted; break;
						case "NoData":  entry.mStatus = LogEntry.Status.NoData; break;
					}
				}

				node = root.SelectSingleNode( "//TimeStamp" );
				if( node != null ) {
					entry.mTimeStamp = DateTime.ParseExact( node.InnerText, "yyyy-MM-dd HH:mm:ss", 
																	   CultureInfo.CurrentCulture, 
																	   DateTimeStyles.NoCurrentDateDefault );
				}

				node = root.SelectSingleNode( "//Exception" );
				if( node != null ) {
					entry.mException = node.InnerText;
				}
				entries.Add( entry );
			}
			return entries;
		}

		public class LogEntry
		{
			public enum Status { None, Success, Failure, Aborted, NoData };

			public DateTime mEntryLogDate = DateTime.Now;

			public DateTime mTimeStamp = DateTime.Now;
			public Status mStatus;
			public string mReport;
			public string mException;
			public string mFilePath;

			/// <summary>
			/// The Timestamp line shows mEntryLogDate, not mTimeStamp.
			/// </summary>
			public override string ToString()
			{
				string s = "";
				s += "Timestamp: " + mEntryLogDate.ToString() + "\r\n";
				s += "Status: " + mStatus.ToString() + "\r\n";
				s += "Report:\r\n" + mReport + "\r\n";
				if( mException != null ) { 
					s += "Exception:\r\n" + mException;
				}
				return s;
			}

			/// <summary>
			/// Builds the document in memory: an UpdateLog root holding EntryLogDate, TimeStamp,
			/// Status and Report, plus Exception only when one is set.
			/// </summary>
			public string ToXml()
			{
				string s = new string( new char[0] );
				StringBuilder sb = new StringBuilder(s);
				StringWriter strWriter = new StringWriter (sb);
				XmlTextWriter xmlWriter = new XmlTextWriter( strWriter );
				string xmlOptions = "version='1.0' encoding='UTF-8'";
				xmlWriter.WriteProcessingInstruction( "xml", xmlOptions );
			
				xmlWriter.WriteStartElement( "UpdateLog" );
				xmlWriter.WriteStartElement( "EntryLogDate" );
				xmlWriter.WriteString( mEntryLogDate.ToString("yyyy-MM-dd HH:mm:ss"));
				xmlWriter.WriteEndElement();
				xmlWriter.WriteStartElement( "TimeStamp" );
				xmlWriter.WriteString( mTimeStamp.ToString("yyyy-MM-dd HH:mm:ss"));
				xmlWriter.WriteEndElement();
				xmlWriter.WriteStartElement( "Status" );
				xmlWriter.WriteString( mStatus.ToString() );
				xmlWriter.WriteEndElement();
				xmlWriter.WriteStartElement( "Report" );
				xmlWriter.WriteString( mReport );
				xmlWriter.WriteEndElement();
			
				if( mException != null ) {
					xmlWriter.WriteStartElement( "Exception" );
					xmlWriter.WriteString( mException.ToString() );
					xmlWriter.WriteEndElement();
				}
				xmlWriter.WriteEndElement();
				xmlWriter.Close();

				return sb.ToString();
			}

		}
	}
}
