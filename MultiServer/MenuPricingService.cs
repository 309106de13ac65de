/*
 * Exposes two web methods that check the caller's session, open the menu pricing data source and
 * return the string produced by an MPDMenuPricing query. Errors from the query are rethrown as
 * ACdException with code 500.
 */
using System;
using System.Web.Services;

using MultiBase;
using MultiServer;

namespace MultiServer {
  public class MenuPricingService
  {
    public MenuPricingService()
    {
      Global.instance.init();
    }

    [WebMethod]
    public string GetMenuPricingNav(string sessionId, string maingroupNo) {
      // This check sits outside the try block, so a session failure is not rewrapped as a 500
      // error.
      AUtility.checkSession(this, sessionId);
      try {

        DService ds = new DService(this, DAccessor.MenuPricingName());
        MPDMenuPricing dbm = new MPDMenuPricing(ds);
        return dbm.GetMaingroupNav(maingroupNo);

      } catch (Exception e) {
        throw new ACdException(this, 500, "Unhandled Exception", e);
      }
    }

    [WebMethod]
    public string GetSection(string sessionId, string maingroupNo, string subgroupNo, string mpId) {
      AUtility.checkSession(this, sessionId);
      try {

        DService ds = new DService(this, DAccessor.MenuPricingName());
        MPDMenuPricing dbm = new MPDMenuPricing(ds);
        return dbm.GetMenuPricing(maingroupNo, subgroupNo, mpId);

      } catch (Exception e) {
        throw new ACdException(this, 500, "Unhandled Exception", e);
      }
    }
  }
}
