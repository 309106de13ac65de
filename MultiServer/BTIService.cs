/*
 * Web methods that return main group, sub group and language data as strings. Each one checks the
 * session id, builds a DService and a DMainGroups accessor over it, and returns that accessor's
 * result. Any failure inside the try block becomes a code 500 exception.
 */
using System;
using System.Web;
using System.Web.Services;
namespace MultiServer 
{
	public class BTIService
	{
		#region "Constructor"
		/// <summary>
		/// Every new instance calls Global.instance.init() before any web method runs.
		/// </summary>
		public BTIService() 
		{
			Global.instance.init();
		}
		#endregion "Constructor"

		#region "BTI object methods"



		[WebMethod]
		public string GetMainGroups(string sessionId)
		{
			// The session check runs before the try block, so an exception from it reaches the
			// caller as thrown, without the code 500 wrapping.
			AUtility.checkSession(this,sessionId);
			try
			{
				DService service = new DService(this, "PC");
				DMainGroups acc = new DMainGroups(service); 
				return acc.GetMainGroups();
			}
			catch (Exception ex)
			{
				throw new ACdException(this, 500, "Unhandled Exception", ex);  //no localized error message
			}
		}

		[WebMethod]
		public string GetSubGroups(string sessionId, string mGrpId)
		{
			AUtility.checkSession(this,sessionId);
			try
			{
				// Unlike the other methods, the service here is built without the "PC" argument.
				DService service = new DService(this);  
				DMainGroups acc = new DMainGroups(service); 
				return acc.GetSubGroups(mGrpId);
			}
			catch (Exception ex)
			{
				// Failures here and in GetLangauages are wrapped in ASoapException, while the
				// other three methods use ACdException.
				throw new ASoapException(this, 500, "Unhandled Exception", ex);  //no localized error message
			}
		}


		[WebMethod]
		public string GetACCMainGroups(string sessionId)
		{
			AUtility.checkSession(this,sessionId);
			try
			{
				DService service = new DService(this, "PC");
				DMainGroups acc = new DMainGroups(service); 
				return acc.GetACCMainGroups();
			}
			catch (Exception ex)
			{
				throw new ACdException(this, 500, "Unhandled Exception", ex);  //no localized error message
			}
		}

		[WebMethod]
		public string GetValidMainGroupsInfo(string sessionId)
		{
			AUtility.checkSession(this,sessionId);
			try
			{
				DService service = new DService(this, "PC");  
				DMainGroups acc = new DMainGroups(service); 
				return acc.GetValidMainGroupsInfo();
			}
			catch (Exception ex)
			{
				throw new ACdException(this, 500, "Unhandled Exception", ex);  //no localized error message
			}
		}


		[WebMethod]
		public string GetLangauages(string sessionId)
		{
			AUtility.checkSession(this,sessionId);
			try
			{
				DService service = new DService(this,"PC"); 
				DMainGroups acc = new DMainGroups(service); 
				return acc.GetLanguages();
			}
			catch (Exception ex)
			{
				throw new ASoapException(this, 500, "Unhandled Exception", ex);  //no localized error message
			}
		}

		#endregion 
	}
}
