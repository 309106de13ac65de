using System;
using System.IO;
using System.Linq;
using Mono.Data.Sqlite;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MultiTests
{
    /// <summary>
    /// One temporary install for the whole run: its own registry folder,
    /// web.config and the HKLM\Software\Ixrano\MultiCdView values the code reads.
    /// </summary>
    public static class TestInstall
    {
        public static readonly string Root;

        static TestInstall()
        {
            Root = Path.Combine(Path.GetTempPath(), "multitests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
            Directory.CreateDirectory(Path.Combine(Root, "source"));
            File.WriteAllText(WebConfig,
                "<configuration><appSettings>" +
                "<add key=\"CatalogDataSourcePath\" value=\"" + Path.Combine(Root, "Catalog") + "\"/>" +
                "<add key=\"ChassiDataSourcePath\" value=\"" + Path.Combine(Root, "Chassi") + "\"/>" +
                "<add key=\"ConnectTo\" value=\"JetEngine\"/>" +
                "<add key=\"SMTP_Active\" value=\"true\"/>" +
                "<add key=\"SMTP_Host\" value=\"127.0.0.1\"/>" +
                "<add key=\"SMTP_Port\" value=\"2525\"/>" +
                "<add key=\"multiVersion\" value=\"0\"/>" +
                "</appSettings></configuration>");
            RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\Ixrano\MultiCdView");
            key.SetValue("web.config", WebConfig);
            key.SetValue("MultiServer.config", ServerConfig);
            key.SetValue("InstallPath", Path.Combine(Root, "install") + Path.DirectorySeparatorChar);
            key.SetValue("install.SourceDir", Path.Combine(Root, "source"));
        }

        /// <summary>
        /// A database file made from a schema file of the server, with the given rows.
        /// </summary>
        public static string CreateDatabase(string file, string schema, params string[] rows)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.Delete(file);
            string schemaFile = Path.Combine(Repository, "005_multicdserver", "schema", schema);
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + file))
            {
                connection.Open();
                foreach (string sql in new[] { File.ReadAllText(schemaFile) }.Concat(rows))
                {
                    using (SqliteCommand command = new SqliteCommand(sql, connection))
                        command.ExecuteNonQuery();
                }
            }
            return file;
        }

        public static string Repository
        {
            get
            {
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(dir, "Multi.slnx")))
                    dir = Path.GetDirectoryName(dir);
                return dir;
            }
        }

        public static string WebConfig { get { return Path.Combine(Root, "web.config"); } }

        public static string ServerConfig { get { return Path.Combine(Root, "server.config"); } }

        public static RegistryKey Key { get { return Registry.LocalMachine.OpenSubKey(@"Software\Ixrano\MultiCdView", true); } }
    }
}
