using System.Xml;

namespace MultiDataUpdate {
	/// <summary>
	/// interface specifies how to transfer data from text files to the database
	/// </summary>
	public interface IUpdater {
		MultiBase.Common.TraceToFile trace { set; }
		void UpdateDatabase(XmlReader reader);
	}
}
