using System;
using System.Diagnostics;
using System.Text;

namespace MultiServer
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ABaseException:System.ApplicationException
    {
        
        /// <summary>
        /// this field is set to \r\n, and is needed to write out the message 
        /// </summary>
        static string newLine = "\r\n";

        /// <summary>
        /// error code, stored in the exception's HResult
        /// </summary>
        public int Code
        {
            get
            {
                return this.HResult;
            }
            set
            {
                this.HResult = value;
            }
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public ABaseException()
            : base()
        {
        }

        /// <summary>
        /// Construct an ApplicationError and write it to the
        /// System.Diagnostics.Trace system and the event log.
        /// </summary>
        /// <param name="message">user friendly message describing the exception</param>
        public ABaseException(string message)
            : this(message, null)
        {
        }

        /// <summary>
        /// Constructor that accepts inner exception
        /// </summary>
        /// <param name="message">user friendly message describing the exception</param>
        /// <param name="innerException">inner exception</param>
        public ABaseException(string message, Exception innerException)
            : this(null, 0, message, innerException)
        {
        }

        /// <summary>
        /// This overload uses the same logging path, just without an inner exception.
        /// </summary>
        public ABaseException(object source, System.Int32 code, string message) : this(source, code, message, null)
		{
		}

        /// <summary>
        /// Construct an ApplicationError and write it to the
        /// System.Diagnostics.Trace system and the event log.  Writing to the
        /// event log does not throw error and is still inside the ctor.
        /// This can be used by any .NET app.
        /// </summary>
        /// <param name="source">the object that raised the error</param>
        /// <param name="code">the error code provided by calling code</param>
        /// <param name="message">the error message</param>
        /// <param name="innerException">the inner exception that this exception should wrap</param>
        public ABaseException(object source, Int32 code, string message, Exception innerException):base(message, innerException)
        {

            // With a null source, Source keeps the default the base class computes.
            if (source != null)
            {
                this.Source = source.ToString();
            }
            
            // The message-only constructors pass 0, so HResult is overwritten with 0 for them.
            Code = code;

            // Every construction writes to the trace and, when error tracing is on, to the event
            // log, even if the exception is never thrown. Only the parameterless constructor skips
            // this.
            Dump(ABaseException.Format(source, code, message, innerException));
		}

        /// <summary>
        ///  Write the error to the Trace Log and to the Event Log.  If writing to the
        /// event log throws an exception (for example due to missing permissions) the
        /// exception gets traced and then swallowed.
        /// </summary>
        /// <param name="message"></param>
        private void Dump(string message)
        {
            // trace the exception 
            Trace.WriteLineIf(AConfigFile.mTraceLevel.TraceError, message);

            // write to the event log
            if (AConfigFile.mTraceLevel.TraceError)
            {
                try
                {
                    // Checking for and creating the event source needs elevated rights. Any
                    // failure here is caught below, so the constructor itself never fails on
                    // logging.
                    if (!EventLog.SourceExists(AUtility.EVENTLOG_SOURCE))
                    {
                        EventLog.CreateEventSource(AUtility.EVENTLOG_SOURCE, "Application");
                    }
                    EventLog.WriteEntry(AUtility.EVENTLOG_SOURCE, message, EventLogEntryType.Error);
                }
                catch (Exception err)
                {
                    // The message is traced again so it is not lost when the event log cannot be
                    // written.
                    Trace.WriteLine("Message was not written to the Event log: " + err.Message);
                    Trace.WriteLine(message);
                }
            }

        }


        public static string Format(object source, System.Int32 code, string message, Exception innerException)
        {

            string stackMessage = null;
            StringBuilder sb = new StringBuilder();

            stackMessage = ABaseException.BuildErrorStack(innerException);
            // This switches AutoFlush on for the whole process's Trace output, not only for this
            // message.
            Trace.AutoFlush = true;

            // header
            sb.Append("Exception Summary ").Append(DateTime.Now.ToShortDateString()).Append(" ").Append(DateTime.Now.ToShortTimeString()).Append(ABaseException.newLine + ABaseException.newLine);

            // exception message
            sb.Append(message).Append(ABaseException.newLine);

            // inner exceptions if available
            sb.Append(stackMessage).Append(ABaseException.newLine).Append(ABaseException.newLine);
            return sb.ToString();
        }


        /// <summary>
        ///  traverse the inner exception property of the exception and build a 
        ///  string that contains the entire inner exception stack. Put the 
        ///  exceptions in a string. This strips out the innerexception from
        ///  any other information in the exception structure
        /// </summary>
        /// <param name="oChainedException"></param>
        /// <returns>string</returns>
        private static string BuildErrorStack(Exception oChainedException)
        {
            string strFullError = null;
            StringBuilder sbError = new StringBuilder();
            int iExLevel = 1;
            Exception oE = null;

            if (oChainedException != null)
            {
                sbError.Append("Error Stack" + ABaseException.newLine);
                sbError.Append("------------------------" + ABaseException.newLine);
                oE = oChainedException;
                while (oE != null)
                {
                    // Numbering starts at 1 with the inner exception. For example, a chain of two
                    // gives "1) ..." and "2) ...". This exception's own message is not part of the
                    // list.
                    sbError.Append(iExLevel);
                    sbError.Append(") ");
                    sbError.Append(oE.Message);
                    sbError.Append(ABaseException.newLine);

                    oE = oE.InnerException;
                    iExLevel = iExLevel + 1;
                }
                sbError.Append(ABaseException.newLine + "----------------------" + ABaseException.newLine);
                sbError.Append("Call Stack" + ABaseException.newLine);
                // This is only the outermost inner exception's call stack. It stays empty if that
                // exception was never thrown.
                sbError.Append(oChainedException.StackTrace);

                strFullError = sbError.ToString();
            }
            else
            {
                // This text stands in for the stack when there is no inner exception, so the
                // summary always has this section.
                strFullError = "exception was not chained";
            }
            return strFullError;
        }

    }
}
