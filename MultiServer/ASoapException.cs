/*
 * Turns a server error into a SOAP fault for the client. When the configuration's SOAP flag is
 * enabled, the constructor itself throws a SoapException carrying the server fault code, an actor
 * URI and a detail node from BuildDetailNode. With the flag off, it only builds the base
 * exception.
 */
using System;
using System.Text;
using System.Web.Services.Protocols;
using System.Xml;
using System.Diagnostics;
using System.Net;

namespace MultiServer
{
	/// <summary>
	/// The soap exception that is to be thrown and returned to the client
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public  class ASoapException: ABaseException
	{
		/// <summary>
		/// The constructor takes the code as a plain int, so callers may pass one of these members
		/// cast to int or any other number, as the services pass 500.
		/// </summary>
		public enum ServerErrorCodes
		{
			SessionIdNotEqual	= 1001,
			NotFound			= 1002,
			InvalidDbVersion	= 1003,
		}

		public ASoapException(object source, int code, string message) : this(source, code, message, null)
		{
		}


		public ASoapException(object source, int code, string message, Exception innerException) : base(source, code, message, innerException)
		{
			// Stays as this placeholder unless an inner exception exists, in which case the
			// message of its innermost base exception is used.
			string rootCause = "no root cause found";

			if ( AConfigFile.mSoapFlag.Enabled ) 
			{
				Trace.WriteLine("Throwing Custom Soap Exception - Message " +  message);
				if (innerException != null) 
				{
					rootCause = innerException.GetBaseException().Message;
				}

				StringBuilder sample = new StringBuilder("http://");
				sample.Append(Dns.GetHostName());

				sample.Append("/");
				sample.Append("dotnetpatterns");  
				sample.Append("/");
				// Uses the source's ToString with dots turned into slashes. For a BTIService
				// source, which does not override ToString, the URI ends in
				// MultiServer/BTIService.asmx.
				sample.Append(source.ToString().Replace(".","/"));  
				sample.Append(".asmx");

				throw new SoapException(message, SoapException.ServerFaultCode, sample.ToString(), BuildDetailNode(rootCause,code), innerException);
			}
		}
        

		/// <summary>
		/// Builds a SOAP detail element with two children: rootcause, holding the cause text, and
		/// servercode, holding the code in decimal, so 1002 becomes the text 1002.
		/// </summary>
		public XmlNode BuildDetailNode(string cause, int code)
		{
			XmlDocument doc = new XmlDocument();
			XmlNode node = doc.CreateNode(XmlNodeType.Element, SoapException.DetailElementName.Name, SoapException.DetailElementName.Namespace);

			// cause
			XmlNode cause_node = doc.CreateNode(XmlNodeType.Element, "rootcause", SoapException.DetailElementName.Namespace);
			cause_node.InnerText = cause;
			node.AppendChild(cause_node);

			// code
			XmlNode code_node = doc.CreateNode(XmlNodeType.Element, "servercode", SoapException.DetailElementName.Namespace);
			string codeStr = string.Format("{0}", code);
			code_node.InnerXml = codeStr;
			node.AppendChild(code_node);

			return node;
		}
	}
}
