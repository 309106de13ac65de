/*
 * Web methods for part sections and part searches. Each checks the session id and that its key
 * argument is not the empty string, builds a DService named by DAccessor.PartSectionName, and
 * passes the call to a PCDPartSection accessor, returning its string result. Failures inside the
 * try block come back as ACdException with code 500. The four search methods first let an
 * ASoapException pass through unchanged.
 */
using System;
using System.Web;
using System.Web.Services;
using System.Data.OleDb;
namespace MultiServer 
{
	public class PartsService
	{
		#region "Constructor"
		/// <summary>
		/// Every new instance calls Global.instance.init() before any web method runs.
		/// </summary>
		public PartsService() 
		{
			Global.instance.init();
		}
		#endregion "Constructor"

		[WebMethod]
		public string GetPartSection(string sessionId, string maingroupNo, string subGroupNo, string secId )
		{
			// Here the parameters are checked before the session, unlike in the other methods.
			// Only the empty string is rejected, so a null argument passes on to the accessor.
			if ( maingroupNo==string.Empty|| subGroupNo==string.Empty || secId==string.Empty ) 
			{
				throw new ACdException(this, 500, "Unhandled Exception", new Exception("Empty parameter found"));  //no localized error message
			} 
			AUtility.checkSession(this, sessionId);
			try
			{
				DService service = new DService(this, DAccessor.PartSectionName());
				PCDPartSection acc = new PCDPartSection(service);
				ASession session = ASession.instance();
				// Product class and development stage come from mMultiSession on the ASession
				// singleton, not from the caller, so the result depends on the values held there.
				string useProdClass=session.mMultiSession.useProdClass;
				string useDevStage=session.mMultiSession.useDevStage;
				return acc.GetPartSection(maingroupNo, subGroupNo, secId, useProdClass, useDevStage);
			}
			catch (Exception ex)
			{
				throw new ACdException(this, 500, "Unhandled Exception", ex);  //no localized error message
			}
		}


        [WebMethod]
        public string GetPartDescriptions(string sessionId, string partNos)
        {
            // The session is checked before the part list and outside the try block, so a session
            // failure is not wrapped with code 500.
            AUtility.checkSession(this, sessionId);
            if ( partNos==string.Empty ) 
            {
                throw new ACdException(this, 500, "Unhandled Exception", new Exception("Empty Part Number list"));  //no localized error message
            } 
            try
            {
                DService service = new DService(this, DAccessor.PartSectionName());
                PCDPartSection acc = new PCDPartSection(service);
                return acc.GetPartDescriptions ( partNos);
            }
            catch (Exception ex)
            {
                throw new ACdException(this, 500, "Unhandled Exception", ex);  //no localized error message
            }
        }


        /// <summary>
        /// Only partNo is checked, and maingroupId is passed on as given, even when empty or null.
        /// </summary>
        [WebMethod]
        public string SearchPartNoInSection(string sessionId, string partNo, string maingroupId)
        {
            AUtility.checkSession(this, sessionId);
            if ( partNo==string.Empty ) 
            {
                throw new ACdException(this, 500, "Unhandled Exception", new Exception("Empty Partnumber"));  //no localized error message
            } 
            try
            {
                DService service = new DService(this, DAccessor.PartSectionName());
                PCDPartSection acc = new PCDPartSection(service);
                return acc.SearchPartNoInSection(partNo, maingroupId);
            }
            catch (ASoapException) 
            {  
                // An ASoapException from the accessor is rethrown unchanged with its stack, so the
                // general catch below does not wrap it in ACdException.
                throw;
            }
            catch (Exception ex)
            {
                throw new ACdException(this, 500, "Unhandled Exception", ex);  //no localized error message
            }
        }


        /// <summary>
        /// Follows the same flow as SearchPartNoInSection, using the description as search text and
        /// passing maingroupId on unchecked.
        /// </summary>
        [WebMethod]
        public string SearchPartDescInSection(string sessionId, string description, string maingroupId)
        {
            AUtility.checkSession(this, sessionId);
            if ( description==string.Empty ) 
            {
                throw new ACdException(this, 500, "Unhandled Exception", new Exception("Empty Description"));  //no localized error message
            } 
            try
            {
                DService service = new DService(this, DAccessor.PartSectionName());
                PCDPartSection acc = new PCDPartSection(service);
                return acc.SearchPartDescInSection(description, maingroupId);
            }
            catch (ASoapException) 
            {  
                throw;
            }
            catch (Exception ex)
            {
                throw new ACdException(this, 500, "Unhandled Exception", ex);  //no localized error message
            }
        }


        /// <summary>
        /// Follows the same flow, searching by component code.
        /// </summary>
        [WebMethod]
        public string SearchCompCodeInSection(string sessionId, string compCode, string maingroupId)
        {
            AUtility.checkSession(this, sessionId);
            if ( compCode==string.Empty ) 
            {
                throw new ACdException(this, 500, "Unhandled Exception", new Exception("Empty Component Code"));  //no localized error message
            } 
            try
            {
                DService service = new DService(this, DAccessor.PartSectionName());
                PCDPartSection acc = new PCDPartSection(service);
                return acc.SearchCompCodeInSection(compCode, maingroupId);
            }
            catch (ASoapException) 
            {  
                throw;
            }
            catch (Exception ex)
            {
                throw new ACdException(this, 500, "Unhandled Exception", ex);  //no localized error message
            }
        }


        /// <summary>
        /// Follows the same flow, searching by system name.
        /// </summary>
        [WebMethod]
        public string SearchSystemNameInSection(string sessionId, string systemName, string maingroupId)
        {
            AUtility.checkSession(this, sessionId);
            if ( systemName==string.Empty ) 
            {
                throw new ACdException(this, 500, "Unhandled Exception", new Exception("Empty System Name"));  //no localized error message
            } 
            try
            {
                DService service = new DService(this, DAccessor.PartSectionName());
                PCDPartSection acc = new PCDPartSection(service);
                return acc.SearchSystemNameInSection(systemName, maingroupId);
            }
            catch (ASoapException) 
            {  
                throw;
            }
            catch (Exception ex)
            {
                throw new ACdException(this, 500, "Unhandled Exception", ex);  //no localized error message
            }
        }


		/// <summary>
		/// Unlike the search methods, this one has no ASoapException pass-through, so any exception
		/// from the accessor, including that type, is wrapped in ACdException with code 500.
		/// </summary>
		[WebMethod]
		public string GetReplacementsTree(string sessionId, string partNo )
		{
			AUtility.checkSession(this, sessionId);
			if ( partNo==string.Empty ) 
			{
				throw new ACdException(this, 500, "Unhandled Exception", new Exception("Empty Part Number"));  //no localized error message
			} 
			try
			{
				DService service = new DService(this, DAccessor.PartSectionName());
				PCDPartSection acc = new PCDPartSection(service);
				return acc.GetReplacementsTree  ( partNo );
			}
			catch (Exception ex)
			{
				throw new ACdException(this, 500, "Unhandled Exception", ex);  //no localized error message
			}
		}


		/// <summary>
		/// Rejects an empty main group number after the session check, then returns the accessor's
		/// GetMaingroupNav result for it. Failures are wrapped the same way as in the other
		/// methods.
		/// </summary>
		[WebMethod]
		public string GetMaingroupNav(string sessionId, string maingroupNo)
		{
			AUtility.checkSession(this, sessionId);
			if ( maingroupNo==string.Empty ) 
			{
				throw new ACdException(this, 500, "Unhandled Exception", new Exception("Empty Maingroup"));  //no localized error message
			} 
			try
			{
				DService service = new DService(this, DAccessor.PartSectionName());
				PCDPartSection acc = new PCDPartSection(service);
				return acc.GetMaingroupNav ( maingroupNo);
			}
			catch (Exception ex)
			{
				throw new ACdException(this, 500, "Unhandled Exception", ex);  //no localized error message
			}
		}
 	}
}
