using System;
using System.Data.SqlClient;

namespace MultiServer
{
	/// <summary>
	/// Multi application error exception.
	/// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ACdException : ABaseException
	{
		/// <summary>
		/// Defines the custom error codes that are used for data related errors.
		/// </summary>
		public enum ServerErrorCodes
		{
			NotFound = 1002,
			InvalidDbVersion = 1003
		}

		/// <summary>
		/// Default empty construtor.
		/// </summary>
		public ACdException() :
			base()
		{
		}

		/// <summary>
		/// Constructor without an inner exception.
		/// </summary>
		public ACdException(object source, int code, string message) :
			this(source, code, message, null)
		{
		}

		/// <summary>
		/// Constructor where all relevant error data are supplied.
		/// </summary>
		/// <param name="source">
		/// Source that causes the exception. (Normally conatins a reference to the caller)
		/// </param>
		/// <param name="code">
		/// Error code defined in ServerErrorCodes. 
		/// </param>
		/// <param name="message">
		/// One level above innerException that pinpoints the error situation.  
		/// It is the responsibilty of the programmer to ensure that messages
		/// are kept short and concise and that no sensitive security data are 
		/// supplied.
		/// </param>
		/// <param name="innerException">
		/// All exceptions at lower levels. Messages at each level are expected
		/// to be kept short and concise. No security sensitive information allowed.
		/// </param>
		public ACdException(
			object source, 
			int code, 
			string message, 
			Exception innerException) :
			base(
			    source, 
				code, 
				msg(message, innerException),
				innerException)	
		{
		}

		/// <summary>
		/// Construct a string with nice formatting that contains all available 
		/// message-data.
		/// </summary>
		/// <param name="m">
		/// The message to the exception
		/// </param>
		/// <param name="e">
		/// The inner-exceptions that carries additional information
		/// </param>
		private static string msg(string m, Exception e)
		{
			// Each message part is cut to its first 2000 characters plus "...", so a
			// 2500-character part becomes 2003 characters. The number of levels in the chain is
			// not limited.
			int len = 2000;
			string mes = "";
			if (m != null)
			{
				if (m.Length > len)
				{
					mes += m.Substring(0, len) + "...";
				}
				else
				{
					mes += m;
				}
				mes += "\r\n";
			}
			
			// The caller's message comes first, then the direct inner message. Each part that is
			// present ends with "\r\n", and a null message adds nothing at these two levels.
			if ((e != null) && (e.Message != null))
			{
				if (e.Message.Length > len)
				{
					mes += e.Message.Substring(0, len) + "...";
				}
				else
				{
					mes += e.Message;
				}
				mes += "\r\n";
			}
			Exception inner = null;
			if (e != null)
			{
				inner = e.InnerException;
			}
			// Deeper inner exceptions follow in order, one line each.
			while (inner != null)
			{
				if (inner.Message != null)
				{
					if (inner.Message.Length > len)
					{
						mes += inner.Message.Substring(0, len) + "...";
					}
					else
					{
						mes += inner.Message;
					}
				}
				inner = inner.InnerException;
				// The line break is added even when this level's message is null, so such a level
				// shows as an empty line.
				mes += "\r\n";
			}
			return mes;
		}
	}
}
