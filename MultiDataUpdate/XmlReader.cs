/*
 * Streams an XML file and gathers the text of each element under its name. Every completed Table
 * element goes to the updater as one row, and the method returns how many rows were passed on.
 */
using System.Xml;
using System.Collections;

namespace MultiDataUpdate
{
	public class XmlReader
	{
		public XmlReader( IUpdater updater )
		{
			mUpdater = updater;
		}

		public int ReadXml( string fileName )
		{
			XmlTextReader xmlReader = null;
			try {
				xmlReader = new XmlTextReader( fileName );
				xmlReader.XmlResolver = null;

				mValueList = new Hashtable();
				string name = string.Empty;
				string value = string.Empty;
				mRowCount = 0;
				while( xmlReader.Read() ) {
					switch( xmlReader.NodeType ) {
						case XmlNodeType.Element:
							name = xmlReader.Name; value = string.Empty;
							break;

						case XmlNodeType.Text:
							value = xmlReader.Value;
							break;

						case XmlNodeType.CDATA:
							value = xmlReader.Value;
							break;

						// A closing Table passes the row on and clears it; any other closing
						// element stores a non-empty value under the last opened name, so empty
						// elements are skipped and a repeated name in one row makes Hashtable.Add
						// throw.
						case XmlNodeType.EndElement:
							if( xmlReader.Name == mChassiDataRow ) {
								mUpdater.UpdateDatabase( this );
								mValueList.Clear();

								mRowCount++;
							}

							if( value != string.Empty ) {
								mValueList.Add( name, value );
								name = string.Empty; value = string.Empty;
							}
							break;
					}
				}
				return mRowCount;
			} finally {
				if( xmlReader != null ) {
					xmlReader.Close();
				}
			}

		}

		private static string mChassiDataRow = "Table";

		private IUpdater mUpdater;
		public Hashtable mValueList;
		public int mRowCount;
	}
}
