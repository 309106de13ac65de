namespace MultiDataUpdate {
	/// <summary>
	/// reads RepGLASS.txt, the replacements of the GLASS market, as RepRadabReader reads RepRADAB.txt
	/// </summary>
	public class RepGlassReader : RepRadabReader {
		/// <summary>
		/// Only the file, table and parameter names differ. The columns and insert are those of
		/// RepRadabReader.
		/// </summary>
		public override string fileName { get {	return "RepGLASS.txt"; } }
		public override string tableName { get { return "GLASS_REPLACEMENT"; } }
		public override string parameterName { get { return "REPGLASS_UPDATE_DATE"; } }
	}
}
