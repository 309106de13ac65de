/*
 * Checks that the database matches the application version. GetDbVersion reads the version id
 * scalar from MULTI_DbVersion over the connection given to the constructor. VerifyDbVersion splits
 * both versions on dots and throws unless their first two parts agree.
 */
using System;
using System.Data.OleDb;

namespace MultiServer
{
    internal class DDbVersion
    {
        #region private fields
        private OleDbConnection mConn = null;
        #endregion private fields
        public DDbVersion(OleDbConnection conn)
        {
            this.mConn = conn;
        }
        /// <summary>
        /// Opens the connection itself, so it needs a connection that is not already open. Any
        /// failure, including a null connection or no row, is rethrown wrapped as "Version info not
        /// read".
        /// </summary>
        private string GetDbVersion()
        {
            try
            {
                if (this.mConn == null)
                {
                    throw new Exception("Version is not read from the data base, no connection available");
                }
                this.mConn.Open();
                string cmdText = "select versionId from MULTI_DbVersion";
                OleDbCommand cmd = new OleDbCommand(cmdText, this.mConn);
                object versionId = cmd.ExecuteScalar();
                if (versionId == null)
                {
                    throw new Exception("No version is read from the data base");
                }
                string version = versionId.ToString();
                return version;
            }
            catch (Exception e)
            {
                throw new Exception("Version info not read", e);
            }
        }
        public void VerifyDbVersion(string appVersion)
        {
            string[] dbVersionInfo = null;
            string[] appVersionInfo = null;
            string dbVersion = string.Empty;
            try
            {
                char[] delimiters;
                delimiters = new char[] { '.' };
                dbVersion = this.GetDbVersion();
                if (dbVersion == null)
                {
                    throw new Exception("No db version to compare with");
                }
                // Both strings need at least three dot-separated parts. With fewer parts, or a
                // null appVersion, the error is rethrown wrapped as "Failed to compute db
                // version".
                dbVersionInfo = dbVersion.Split(delimiters);
                // we need at least {0}.{1}.{2} version
                appVersionInfo = appVersion.Split(delimiters);
                if (dbVersionInfo == null || dbVersionInfo.Length < 3)
                {
                    throw new Exception("Not valid db version " + dbVersion);
                }
                if (appVersionInfo == null || appVersionInfo.Length < 3)
                {
                    throw new Exception("Not valid application version " + appVersion);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Failed to compute db version ", e);
            }
            // Only the major and minor parts are compared, as integers, and the third part is
            // ignored: app 2.5.1 with db 2.5.7 passes, while app 2.4.0 with db 2.5.0 throws.
            // Parsing happens outside the try, so a non-numeric part surfaces as a
            // FormatException.
            if (int.Parse(appVersionInfo[0]) != int.Parse(dbVersionInfo[0]))
            {
                throw new Exception("Not valid db version " + dbVersion);
            }
            if (int.Parse(appVersionInfo[1]) != int.Parse(dbVersionInfo[1]))
            {
                throw new Exception("Not valid db version " + dbVersion);
            }
        }
    }
}
