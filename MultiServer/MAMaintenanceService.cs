/*
 * Exposes maintenance information as two web methods. Each checks the session outside its try
 * block and then reads, through MADMaintenance, from a DService opened on the maintenance info
 * name. GetNavigator adds the WSM maintenance navigator for the session's product class and
 * development stage and returns both inside one <MAI> element. GetSection returns one filtered
 * maintenance document chosen by a numeric id.
 */
using System;
using System.Web.Services;
using MultiBase;

namespace MultiServer
{
	/// <summary>
	/// This clas implements methodes for maintenance information sections.
	/// </summary>
	public class MAMaintenanceService
	{
        /// <summary>
        /// Constructor
        /// </summary>
        public MAMaintenanceService()
        {
            // Initialises Global on every construction, before either web method can run.
            Global.instance.init();
        }

		/// <summary>
		/// Asks service for navigation
		/// </summary>
		/// <returns></returns>
		[WebMethod]
		public string GetNavigator(string sessionId)
		{
            // Outside the try, so exceptions from the session check are not rewrapped.
            AUtility.checkSession(this, sessionId);
			
			try
			{
				// Service component creation
                string xmlFilePath = DAccessor.MaintenanceInfoName();

				DService service = new DService(this, xmlFilePath);
				MADMaintenance dTechnInfo = new MADMaintenance(service);
				// Get navigator
                string navigator = dTechnInfo.GetNavigator();

                DService wsmService = new DService(this, "WSM");
                PSDDocument dWsm = new PSDDocument(wsmService);
                // Get WSM_Navigator_MAI
                ASession theSession = ASession.instance();
                string prodClass = theSession.mMultiSession.useProdClass;
                string devStage = theSession.mMultiSession.useDevStage;

                // The WSM maintenance navigator takes no group argument, only the session's
                // product class and development stage.
                string wsmNav = dWsm.Get_WSM_Navigator_MAI(prodClass, devStage);

                // The reply is <MAI>, then the maintenance navigator, then the WSM navigator, then
                // </MAI>.
                return "<MAI>" + navigator + wsmNav + "</MAI>";

			}
			catch(Exception e)
			{
				throw new ACdException(this,500, "Unhandled Exception", e);
			}
		}

        /// <summary>
        /// Returns one maintenance document filtered by MADMaintenance; docId must be a decimal
        /// integer string.
        /// </summary>
        [WebMethod]
        public string GetSection(string sessionId, string docId)
        {
            AUtility.checkSession(this, sessionId);
            
            try
            {
                DService service = new DService(this, DAccessor.MaintenanceInfoName());
                MADMaintenance dTechnInfo = new MADMaintenance(service);
                // Int32.Parse throws for text such as "12a", for empty, null or out-of-range
                // input, and the failure is wrapped below as a code 500 ACdException.
                string result = dTechnInfo.GetFilteredDocument(Int32.Parse(docId));

                return result;
            }
            catch (ASoapException)
            {
                // An ASoapException is passed on unchanged; anything else becomes an ACdException
                // with code 500.
                throw;
            }
            catch (Exception e)
            {
                throw new ACdException(this, 500, "Unhandled Exception", e);
            }
        }
	}
}
