using System.Diagnostics;

namespace MultiServer
{
	/// <summary>
	/// The trace and SOAP switches of the server; Global.GetAppSettings sets them from server.config.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public sealed class AConfigFile
	{
		/// <summary>
		/// These switches are static and shared by every request. AUtility.InitTraceListeners reads
		/// mTraceLevel and mTraceFlag to pick its listeners.
		/// </summary>
		public static TraceSwitch mTraceLevel = new TraceSwitch("MultiTraceLevel", "Multi CD Trace");
		public static BooleanSwitch mTraceFlag = new BooleanSwitch("MultiTraceFlag", "Tracing switch");
		public static BooleanSwitch mSoapFlag = new BooleanSwitch("MultiSoapFlag", "Tracing switch");
	}
}
