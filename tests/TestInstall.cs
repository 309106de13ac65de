/*
 * Builds one throwaway installation in a fresh temp folder for the whole test run and gives the
 * tests its paths and small helpers. The static constructor runs once, on first use of any member.
 * It points Mono's registry at the install, copies web.config (rewritten), sql.config and the
 * Servinfo tree, creates the SQLite databases from the server's schema files, and writes the
 * registry values that locate them. Tests then seed rows with Execute, read XML results with Found
 * and select vehicles with UseChassi. Parallel test runs are turned off for the assembly because
 * all tests share this install, one session id and one registry key.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using Mono.Data.Sqlite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MultiTests
{
    /// <summary>
    /// One temporary install for the whole run, as the start script lays it out: its own registry
    /// folder with the HKLM\Software\Ixrano\MultiCdView values, the server's web.config and sql.config,
    /// and catalogue and chassis databases made from the server's schema files.
    /// </summary>
    public static class TestInstall
    {
        public static readonly string Root;

        static TestInstall()
        {
            // A GUID suffix gives each run its own folder, so files from earlier runs are not
            // reused.
            Root = Path.Combine(Path.GetTempPath(), "multitests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Root, "source"));
            Directory.CreateDirectory(Path.Combine(Root, "Spool"));
            // Mono's registry emulation reads this variable, which keeps the keys written below
            // inside the install.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
            string web = Path.Combine(Repository, "MultiServer", "web");
            // Every occurrence of the default data root in web.config is replaced with Root, so
            // the server's configured paths land in the temp install.
            File.WriteAllText(WebConfig, File.ReadAllText(Path.Combine(web, "web.config")).Replace("/var/lib/multi", Root));
            File.Copy(Path.Combine(web, "sql.config"), Path.Combine(Root, "sql.config"));
            string views = Path.Combine(Repository, "MultiServer", "Servinfo");
            foreach (string view in Directory.GetFiles(views, "*", SearchOption.AllDirectories))
            {
                // Keeps each file's path relative to the Servinfo source folder; the +1 skips the
                // separator, so …/Servinfo/a/b.xml becomes a/b.xml under Root.
                string installed = Path.Combine(Root, "Servinfo", view.Substring(views.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(installed));
                File.Copy(view, installed);
            }
            // Vehicles is built from the same schema as Chassi but gets no version row.
            CreateDatabase(Catalog, "Multi.sql",
                "INSERT INTO MULTI_DbVersion VALUES ('6.7.1.0')",
                "INSERT INTO Multi_ProParameter VALUES ('PROD_DATE', '2026-11-30')",
                "INSERT INTO Multi_ProParameter VALUES ('MPRO_UPDATE_DATE', '2026-12-01')",
                "INSERT INTO Multi_ProParameter VALUES ('PROD_STAMP', 'A&B')",
                "INSERT INTO Multi_ValidInformationType VALUES ('PC')",
                "INSERT INTO Multi_ValidInformationType VALUES ('ST')",
                "INSERT INTO Multi_Wings_ValidInformationType VALUES ('WSM')",
                "INSERT INTO Multi_WebLinks VALUES ('Manual', 'http://localhost/manual', 1, 2)",
                "INSERT INTO Multi_WebLinks VALUES ('Home', 'http://localhost/', 0, 3)",
                "INSERT INTO Multi_WebLinks VALUES ('News', 'http://localhost/news', 0, 1)");
            CreateDatabase(Chassi, "Chassi.sql", "INSERT INTO MULTI_DbVersion VALUES ('6.7.2.0')");
            CreateDatabase(Vehicles, "Chassi.sql");
            CreateDatabase(Engines, "ChassiIM.sql");
            RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\Ixrano\MultiCdView");
            key.SetValue("web.config", WebConfig);
            key.SetValue("sql.config", Path.Combine(Root, "sql.config"));
            key.SetValue("MultiServer.config", ServerConfig);
            // InstallPath is the only value stored with a trailing separator.
            key.SetValue("InstallPath", Path.Combine(Root, "install") + Path.DirectorySeparatorChar);
            key.SetValue("install.SourceDir", Path.Combine(Root, "source"));
        }

        public static string WebConfig { get { return Path.Combine(Root, "web.config"); } }

        public static string ServerConfig { get { return Path.Combine(Root, "server.config"); } }

        public static string Catalog { get { return Path.Combine(Root, "Catalog", "Multi.mdb"); } }

        public static string Chassi { get { return Path.Combine(Root, "Chassi", "Chassi.mdb"); } }

        public static string Servinfo { get { return Path.Combine(Root, "Servinfo"); } }

        public static string Vehicles { get { return Path.Combine(Root, "Chassi", "ChassiEU.mdb"); } }

        public static string Engines { get { return Path.Combine(Root, "Chassi", "ChassiIM.mdb"); } }

        /// <summary>
        /// Opens the key writable on each call, and the caller owns the returned key.
        /// </summary>
        public static RegistryKey Key { get { return Registry.LocalMachine.OpenSubKey(@"Software\Ixrano\MultiCdView", true); } }

        /// <summary>
        /// A database file made from a schema file of the server, with the given rows.
        /// </summary>
        public static string CreateDatabase(string file, string schema, params string[] rows)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // File.Delete does not throw for a missing file, so each call starts from an empty
            // database. The schema script runs first, then each row in order.
            File.Delete(file);
            Execute(file, new[] { File.ReadAllText(Path.Combine(Repository, "MultiServer", "schema", schema)) }.Concat(rows).ToArray());
            return file;
        }

        public static void Execute(string file, params string[] statements)
        {
            // Opens a new connection per call and closes it on return. SQLite creates a missing
            // file, and the statements run one by one with no transaction, so a failure leaves the
            // earlier ones applied.
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + file))
            {
                connection.Open();
                foreach (string sql in statements)
                {
                    using (SqliteCommand command = new SqliteCommand(sql, connection))
                        command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// The texts of the elements of that name in the XML, joined by spaces.
        /// </summary>
        public static string Found(string xml, string element)
        {
            // The non-greedy match captures each element's text in document order:
            // "<A>1</A><A>2</A>" with A gives "1 2", and no match gives an empty string. Elements
            // with attributes or text across line breaks are not matched.
            return string.Join(" ", Regex.Matches(xml, "<" + element + ">(.*?)</" + element + ">").Cast<Match>().Select(m => m.Groups[1].Value).ToArray());
        }

        /// <summary>
        /// Selects a vehicle for the session as the client does: GetChassi, then useChassi.
        /// </summary>
        public static void UseChassi(string chassiNo, string catalogId)
        {
            MultiServer.ChassiService chassi = new MultiServer.ChassiService();
            chassi.GetChassi("CdSessionId", chassiNo);
            chassi.useChassi("CdSessionId", "false", catalogId);
        }

        public static string Repository
        {
            get
            {
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                // Walks up from the test binaries' folder to the folder holding the solution file;
                // at the file system root GetDirectoryName returns null, and Path.Combine then
                // throws instead of looping.
                while (!File.Exists(Path.Combine(dir, "Multi.slnx")))
                    dir = Path.GetDirectoryName(dir);
                return dir;
            }
        }
    }
}
