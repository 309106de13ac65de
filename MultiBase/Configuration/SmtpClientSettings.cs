using System;

namespace MultiBase.Configuration
{
    /// <summary>
    /// SMTP settings of the mail server, as in AServerConfig's SMTP_* properties.
    /// </summary>
    public class SmtpClientSettings
    {
        public bool Active = false;
        public string Domain = "";
        public bool EnableSSL = false;
        public string Host = "";
        public int Port = 0;
        public bool UseCredentials = false;
        public string UserName = "";
        public string PassWord = "";
        /// <summary>
        /// Also set from the ini MAILTO key by MultiConfig.readIniFile; readServerConfig can
        /// replace it.
        /// </summary>
        public string FromMail = "";
        public string ToMail = "";
    }
}
