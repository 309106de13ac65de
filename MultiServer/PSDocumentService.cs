/*
 * Exposes three web methods that return document text. Each validates the session, then builds a
 * DService and a PSDDocument over it and delegates to one PSDDocument call. The navigator method
 * first maps an info type to a table name, and for some types also passes the session's product
 * class and development stage.
 */
using System;

using System.Web.Services;
using MFilterMgr;
using MultiBase;

namespace MultiServer
{
    /// <summary>
    /// Service methods for PSD documents.
    /// </summary>
    public class PSDocumentService
	{
		public PSDocumentService() 
		{
			// Runs on every construction, so each instance triggers the global initialisation
			// before any web method runs.
			Global.instance.init();
		}

		[WebMethod]
		public string GetPSDocumentNav(string sessionId, 
			                    string maingroupNo,
								string infoType)
		{
			// Runs outside the try block, so a failed session check propagates as thrown, without
			// the ACdException wrapping.
			AUtility.checkSession( this, sessionId );
			try
			{
				// The info type is matched case-insensitively through ToUpper. An unmatched type
				// leaves the name empty, and the method then returns "". A null infoType throws
				// inside the try block and is wrapped.
				string tableName = ""; 
				if (infoType.ToUpper() == "WSM")
				{
					tableName = DAccessor.WSMHandbookName();
				}
				else if (infoType.ToUpper() == "TI")
				{
					tableName = DAccessor.TechInfoName();
				}
				else if (infoType.ToUpper() == "EX")
				{
					tableName = DAccessor.ExhchangePartsInfoName();
				}
				else if (infoType.ToUpper() == "ACC")
				{
					tableName = DAccessor.ACCInfoName();
				}

				// Built before the branch below, even when no navigator is returned.
				DService docservice = new DService(this, tableName);
				PSDDocument document = new PSDDocument(docservice);
				ASession session = ASession.instance();
				string useProdClass = session.mMultiSession.useProdClass;
				string useDevStage = session.mMultiSession.useDevStage;
				// WSM is chosen by info type; the other branches compare the chosen table name
				// against the DAccessor names.
				if (infoType.ToUpper() == "WSM")
				{
					return document.Get_WSM_Navigator(
							maingroupNo, useProdClass, useDevStage);
				}
				else if (tableName.ToUpper() == DAccessor.TechInfoName())
				{
					return document.Get_TI_Navigator(
						maingroupNo, useProdClass, useDevStage);
				}
				else if (tableName.ToUpper() == DAccessor.ACCInfoName())
				{
					return document.Get_ACC_Navigator(
						maingroupNo, useProdClass, useDevStage);
				}
				else if (tableName == DAccessor.ExhchangePartsInfoName())
				{
					// The exchange parts navigator takes only the main group number, not the
					// session's product class or development stage.
					return document.Get_SEC_Navigator(maingroupNo);
				}
				else
					return "";
			}
			catch( Exception ex )
			{
				throw new ACdException( this, 500, "Unhandled Exception", ex );
			}
		}

		[WebMethod]
		public string GetDocumentByDocId(string sessionId, 
										 string docId)
		{
			AUtility.checkSession( this, sessionId );
			try
			{
				// No table name is given here, unlike the navigator method.
				DService docservice = new DService(this);
				PSDDocument document = new PSDDocument(docservice);
				return document.GetDocumentByDocId(docId);
			}
			catch( ASoapException )
			{
				throw; // To avoid being wrapped into a new exception of the class Exception
			}
			catch( Exception ex )
			{
				throw new ACdException( this, 500, "Unhandled Exception", ex );
			}
		}

		[WebMethod]
		public string GetDocumentFromPrintNo(string sessionId, 
			                                 string infoType,
			                                 string printNo)
		{
			AUtility.checkSession( this, sessionId );
			try
			{
				DService docservice = new DService(this);
				PSDDocument document = new PSDDocument(docservice);
				return document.GetDocumentFromPrintNo(infoType, printNo);
			}
			catch( ASoapException )
			{
				throw; // To avoid being wrapped into a new exception of the class Exception
			}
			catch( Exception ex )
			{
				throw new ACdException( this, 500, "Unhandled Exception", ex );
			}
		}
    }
}
