using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using Mono.Data.Sqlite;
using MultiBase.Configuration;
using MultiDataUpdate;
using Xunit;

namespace MultiTests
{
    /// <summary>
    /// A folder served by a local FTP server (Debian's python3-pyftpdlib) on 127.0.0.1 that lists its files newest first.
    /// </summary>
    public sealed class FtpServer : IDisposable
    {
        public readonly string Folder = Path.Combine(TestInstall.Root, "ftp");
        public readonly int Port;
        private readonly Process mProcess;

        public FtpServer()
        {
            Directory.CreateDirectory(Folder);
            // Port 0 lets the system pick a free port. It is released again so that the FTP server
            // can bind it.
            TcpListener free = new TcpListener(System.Net.IPAddress.Loopback, 0);
            free.Start();
            Port = ((System.Net.IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            // os.listdir is replaced by a reverse-sorted one, so the listing runs in descending
            // name order. MU_ archive names start with their date and time, so the newest comes
            // first.
            mProcess = Process.Start(new ProcessStartInfo("/usr/bin/python3", "-c \"import os, runpy; listdir = os.listdir; os.listdir = lambda p: sorted(listdir(p), reverse=True);"
                + string.Format(" runpy.run_module('pyftpdlib', run_name='__main__')\" -i 127.0.0.1 -p {0} -u multi -P secret -d {1}", Port, Folder)) { UseShellExecute = false, RedirectStandardError = true });
            // Up to 100 tries 100 ms apart, about 10 seconds. If the server never answers, the
            // constructor returns anyway and the first FTP access fails.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", Port))
                        return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>A file of the folder, its FTP date the given one.</summary>
        public void Put(string name, string text, DateTime date)
        {
            string file = Path.Combine(Folder, name);
            // The parts lists are written in code page 1252, and the update must give "Ny gänga"
            // back unchanged.
            File.WriteAllText(file, text, Encoding.GetEncoding(1252));
            // The server reports this write time as the file's FTP date.
            File.SetLastWriteTimeUtc(file, date);
        }

        /// <summary>A zip archive of the folder that holds one file.</summary>
        public void PutZip(string name, string entry, string text, DateTime date)
        {
            string file = Path.Combine(Folder, name);
            // ZipFile.Open in Create mode throws when the file already exists, and each test puts
            // the parts list archives again under the same names.
            File.Delete(file);
            using (ZipArchive zip = ZipFile.Open(file, ZipArchiveMode.Create))
            using (StreamWriter writer = new StreamWriter(zip.CreateEntry(entry).Open(), Encoding.GetEncoding(1252)))
                writer.Write(text);
            File.SetLastWriteTimeUtc(file, date);
        }

        public void Dispose()
        {
            if (!mProcess.HasExited)
                mProcess.Kill();
        }
    }

    /// <summary>
    /// MultiDataUpdate against the FTP server and an install of its own (databases, spool, log folder).
    /// </summary>
    public class DataUpdateTests : IClassFixture<FtpServer>
    {
        private static readonly string Install = Path.Combine(TestInstall.Root, "DataUpdate");
        /// <summary>
        /// Shared by every test of the class, so archive dates stay unique across tests.
        /// </summary>
        private static int sArchives;
        private readonly FtpServer mFtp;

        static DataUpdateTests()
        {
            TestInstall.CreateDatabase(Path.Combine(Install, "Catalog", "Multi.mdb"), "Multi.sql", "INSERT INTO MULTI_DbVersion VALUES ('6.7.1.0')");
            // Chassi.mdb already has a local modification of 9100002, and ChassiEU.mdb has that
            // vehicle with PRU SSA. The update has to replace both.
            TestInstall.CreateDatabase(Path.Combine(Install, "Chassi", "Chassi.mdb"), "Chassi.sql", "INSERT INTO MULTI_DbVersion VALUES ('6.7.0.0')",
                "INSERT INTO CHIN_LOCAL_MODIFICATION VALUES (1, 9100002, 1, 'Old crane')");
            TestInstall.CreateDatabase(Path.Combine(Install, "Chassi", "ChassiEU.mdb"), "Chassi.sql",
                "INSERT INTO CHIN_VEHICLE (CHASSISNO, PRD_CLS, PRU, EQUIPMENT_STR) VALUES (9100002, 'T', 'SSA', '1=A')");
            // There is no vehicle database for region XX, so its archive is left alone.
            TestInstall.CreateDatabase(Path.Combine(Install, "Chassi", "ChassiIM.mdb"), "ChassiIM.sql");
            Directory.CreateDirectory(Path.Combine(Install, "Spool"));
            LogFile.mCatalog = Path.Combine(Install, "Log");
            // Only empty FTP values are kept here. The configuration test checks that saved
            // settings do not end up in this key.
            RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\Ixrano\MultiDataUpdate");
            key.SetValue("StartDir", AppDomain.CurrentDomain.BaseDirectory);
            key.SetValue("ProgramName", "MultiDataUpdate.exe");
            key.SetValue("ftpServer", "");
            key.SetValue("ftpUser", "");
            key.SetValue("ftpPassword", "");
            key.SetValue("ftpCatalog", "");
            key.Close();
        }

        public DataUpdateTests(FtpServer ftp)
        {
            mFtp = ftp;
            // A test that saves a wrong password leaves it behind, so every test saves the right
            // one first.
            Configure("secret");
        }

        private void Configure(string password)
        {
            MultiDataUpdate.Configuration configuration = new MultiDataUpdate.Configuration();
            configuration.ftpServer = "127.0.0.1:" + mFtp.Port;
            configuration.ftpUser = "multi";
            configuration.ftpPassword = password;
            configuration.ftpCatalog = "/";
            configuration.passiveFtp = true;
            configuration.Save();
        }

        /// <summary>Runs the program with the install's paths in server.config, as the update reads them there.</summary>
        private static int Run(params string[] args)
        {
            // The three paths are swapped for the install's, and are put back even when Main
            // throws.
            AServerConfig config = AServerConfig.instance();
            string catalog = config.CatalogDataSourcePath, chassi = config.ChassiDataSourcePath, spool = config.ReportLocalPath;
            config.CatalogDataSourcePath = Path.Combine(Install, "Catalog");
            config.ChassiDataSourcePath = Path.Combine(Install, "Chassi");
            config.ReportLocalPath = Path.Combine(Install, "Spool");
            AServerConfig.Save();
            try
            {
                return Program.Main(args);
            }
            finally
            {
                // The file is read again, and only the three paths are restored.
                config = AServerConfig.Load();
                config.CatalogDataSourcePath = catalog;
                config.ChassiDataSourcePath = chassi;
                config.ReportLocalPath = spool;
                AServerConfig.Save();
            }
        }

        private static LogFile.LogEntry LastLog()
        {
            // The entry whose file path sorts last is taken as the latest run.
            return LogFile.List().Cast<LogFile.LogEntry>().OrderBy(e => e.mFilePath).Last();
        }

        private static string Query(string database, string sql)
        {
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + Path.Combine(Install, database)))
            {
                connection.Open();
                using (SqliteCommand command = new SqliteCommand(sql, connection))
                    return string.Join(" ", command.ExecuteReader().Cast<System.Data.IDataRecord>().Select(r => Convert.ToString(r[0])).ToArray());
            }
        }

        private static string Vehicle(string chassisNo, string pru, string localModifications)
        {
            // The archive names the equipment as FPC-1=A&FPC-284=B (escaped as &amp;) and the date
            // with a time. The update stores 1=A&284=B and 2026-11-01. Local modifications are one
            // per line, so "Crane\nTank" gives two rows.
            return "<Table><CHASSISNO>" + chassisNo + "</CHASSISNO><PRD_CLS>T</PRD_CLS><DEV_STAGE>4</DEV_STAGE><PRU>" + pru + "</PRU>"
                + "<VALID_DATE>2026-11-01T00:00:00</VALID_DATE><EQUIPMENT_STR>FPC-1=A&amp;FPC-284=B</EQUIPMENT_STR>"
                + "<LOCAL_MODIFICATION_STRING>" + localModifications + "</LOCAL_MODIFICATION_STRING></Table>";
        }

        /// <summary>The date and time of a new archive: later than those before it.</summary>
        private static DateTime NewArchiveDate()
        {
            DateTime now = DateTime.Now;
            // Whole seconds, as the archive name holds no finer time, plus the call count, so each
            // date is later than any given before. The third call at 10:00:00.7 gives 10:00:03.
            return new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second).AddSeconds(++sArchives);
        }

        private static string Archive(DateTime date, string type)
        {
            // For 2026-12-03 10:00:05 and "CH_EU.zip" this gives MU_20261203_100005_CH_EU.zip.
            return date.ToString("'MU_'yyyyMMdd'_'HHmmss'_'") + type;
        }

        private void PutPartsLists(DateTime date)
        {
            // Fixed-width records: replaced part 7, replacing part 7, code 1, quantity 4, remark
            // 22, then 2 and 10 more characters. Quantity "0001" is stored as 1. The second record
            // leaves replacing part, code and remark blank, and they come back empty.
            string replacements = "1111111" + "1111112" + "*" + "0001" + "Ny gänga".PadRight(22) + "01" + "SKRUV".PadRight(10) + "\r\n"
                + "1111112" + "       " + " " + "0002" + "".PadRight(22) + "01" + "SKRUV".PadRight(10) + "\r\n";
            mFtp.PutZip("RepRADAB.zip", "RepRADAB.txt", replacements, date);
            // In the GLASS list 1111112 is swapped for 9999999, so there 1111111 is replaced by
            // 9999999.
            mFtp.Put("RepGLASS.txt", replacements.Replace("1111112", "9999999"), date);
            mFtp.Put("SellGLASS.txt", "9999999\r\n", date);
            // 1111111 is listed twice and must be stored once.
            mFtp.PutZip("SellRADAB.zip", "SellRADAB.txt", "1111111\r\n1111113\r\n1111111\r\n", date);
        }

        [Fact]
        public void UpdateImportsVehiclesEnginesAndPartsListsOnce()
        {
            // an older archive of a vehicle, listed after the newer one
            DateTime older = NewArchiveDate(), date = NewArchiveDate();
            mFtp.PutZip(Archive(older, "CH_EU.zip"), Archive(older, "CH_EU.xml"), "<NewDataSet>" + Vehicle("9100001", "SSA", "Old") + "</NewDataSet>", older);
            string vehicles = Archive(date, "CH_EU");
            mFtp.PutZip(vehicles + ".zip", vehicles + ".xml",
                "<NewDataSet>" + Vehicle("9100001", "SSS", "Crane\nTank") + Vehicle("9100002", "SSS", "New crane") + "</NewDataSet>", date);
            string engines = Archive(date, "IM_IM");
            mFtp.PutZip(engines + ".zip", engines + ".xml",
                "<NewDataSet><Table><ENGINE_NO>9100009</ENGINE_NO><DESCR>DC13 marin</DESCR><PRD_CLS>E</PRD_CLS><TIMESTAMP>2026-11-30T12:00:00</TIMESTAMP><Inv_date>2026-11-15T00:00:00</Inv_date></Table></NewDataSet>", date);
            PutPartsLists(date.ToUniversalTime());

            Assert.Equal(0, Run("Update"));
            LogFile.LogEntry log = LastLog();
            Assert.Equal(LogFile.LogEntry.Status.Success, log.mStatus);
            Assert.Contains(vehicles + ".zip... 2 rows", log.mReport);
            Assert.Contains("RepRADAB.zip... 2 rows", log.mReport);
            Assert.Contains("RepGLASS.txt... 2 rows", log.mReport);

            // a new chassis and an update of an existing one, with their local modifications rewritten
            Assert.Equal("9100001:SSS:1=A&284=B:2026-11-01 9100002:SSS:1=A&284=B:2026-11-01",
                Query("Chassi/ChassiEU.mdb", "SELECT CHASSISNO || ':' || PRU || ':' || EQUIPMENT_STR || ':' || VALID_DATE FROM CHIN_VEHICLE WHERE CHASSISNO IN (9100001, 9100002) ORDER BY CHASSISNO"));
            // The old modification "Old crane" of 9100002 is gone, and the older archive's "Old"
            // never came in.
            Assert.Equal("Crane Tank New crane", Query("Chassi/Chassi.mdb", "SELECT LOC_MOD_TEXT FROM CHIN_LOCAL_MODIFICATION WHERE CHASSISNO IN (9100001, 9100002) ORDER BY RowNo"));
            // Both datetimes of the engine are stored without their time.
            Assert.Equal("DC13 marin:2026-11-30:2026-11-15", Query("Chassi/ChassiIM.mdb", "SELECT DESCR || ':' || [TIMESTAMP] || ':' || Inv_date FROM CHIN_ENGINE"));
            // the parts lists, a repeated sell part once
            Assert.Equal("1111111:1111112:*:1:Ny gänga 1111112:::2:", Query("Catalog/Multi.mdb",
                "SELECT SupersededPartNo || ':' || ifnull(SupersededByPartNo, '') || ':' || ifnull(SupersessionCode, '') || ':' || Quant || ':' || ifnull(Remark, '') FROM RADAB_REPLACEMENT"));
            Assert.Equal("9999999", Query("Catalog/Multi.mdb", "SELECT SupersededByPartNo FROM GLASS_REPLACEMENT WHERE SupersededPartNo = 1111111"));
            Assert.Equal("1111111 1111113", Query("Catalog/Multi.mdb", "SELECT PartNo FROM RADAB_SELL_PARTS ORDER BY PartNo"));
            Assert.Equal("9999999", Query("Catalog/Multi.mdb", "SELECT PartNo FROM GLASS_SELL_PARTS"));

            // nothing newer: no data
            Assert.Equal(0, Run("Update"));
            // The second run finds no archive newer than those already imported and logs NoData.
            Assert.Equal(LogFile.LogEntry.Status.NoData, LastLog().mStatus);
        }

        [Fact]
        public void UpdateWithoutArgumentShowsItsProgress()
        {
            DateTime date = NewArchiveDate();
            PutPartsLists(date.ToUniversalTime());
            mFtp.PutZip(Archive(date, "CH_EU.zip"), Archive(date, "CH_EU.xml"), "<NewDataSet>" + Vehicle("9100003", "SSS", "") + "</NewDataSet>", date);

            Assert.Equal(0, Run());
            Assert.Equal("9100003", Query("Chassi/ChassiEU.mdb", "SELECT CHASSISNO FROM CHIN_VEHICLE WHERE CHASSISNO = 9100003"));

            // the user closes the window while the update runs
            date = NewArchiveDate();
            mFtp.PutZip(Archive(date, "CH_EU.zip"), Archive(date, "CH_EU.xml"), "<NewDataSet>" + Vehicle("9100005", "SSS", "") + "</NewDataSet>", date);
            // Every 1 ms tick closes each open form. ToArray copies the list first, because
            // closing a form changes OpenForms. The run must still end with 0 and import the
            // archive.
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 1 })
            {
                timer.Tick += delegate { foreach (System.Windows.Forms.Form form in System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().ToArray()) form.Close(); };
                timer.Start();
                Assert.Equal(0, Run());
            }
            Assert.Equal("9100005", Query("Chassi/ChassiEU.mdb", "SELECT CHASSISNO FROM CHIN_VEHICLE WHERE CHASSISNO = 9100005"));
        }

        [Fact]
        public void UpdateLogsAFailureForAWrongPasswordOrArchiveName()
        {
            Configure("wrong");
            // A failed login gives exit code 1 and a Failure entry.
            Assert.Equal(1, Run("Update"));
            LogFile.LogEntry log = LastLog();
            Assert.Equal(LogFile.LogEntry.Status.Failure, log.mStatus);
            Assert.Contains("Login to FTP failed for multi at 127.0.0.1:" + mFtp.Port, log.mException);

            Configure("secret");
            DateTime date = NewArchiveDate();
            // A name without the time part is rejected as invalid.
            mFtp.PutZip("MU_20261203_CH_EU.zip", "MU_20261203_CH_EU.xml", "<NewDataSet/>", date);
            mFtp.PutZip(Archive(date, "CH_XX.zip"), Archive(date, "CH_XX.xml"), "<NewDataSet>" + Vehicle("9100004", "SSS", "") + "</NewDataSet>", date);
            try
            {
                Run("Update");
                log = LastLog();
                Assert.Equal(LogFile.LogEntry.Status.Failure, log.mStatus);
                Assert.Contains("MU_20261203_CH_EU.zip Error: File not treated : Invalid file name", log.mReport);
                // a region without its vehicle database is left
                Assert.DoesNotContain("CH_XX", log.mReport.Replace("Error", ""));
            }
            finally
            {
                // Both archives are removed so that later runs do not list them again.
                File.Delete(Path.Combine(mFtp.Folder, "MU_20261203_CH_EU.zip"));
                File.Delete(Path.Combine(mFtp.Folder, Archive(date, "CH_XX.zip")));
            }
        }

        [Fact]
        public void ConfigurationKeepsTheFtpSettingsAndTheSchedule()
        {
            MultiDataUpdate.Configuration configuration = new MultiDataUpdate.Configuration();
            configuration.Load();
            Assert.Equal("multi", configuration.ftpUser);
            // The settings are saved outside this registry key, which keeps its own value.
            Assert.NotEqual("multi", (string)Registry.LocalMachine.OpenSubKey(@"Software\Ixrano\MultiDataUpdate").GetValue("ftpUser"));
            configuration.schedule.frequency = MultiBase.Common.Schedule.TaskFrequency.Weekly;
            // Index 2 of the seven days.
            configuration.schedule.daySet[2] = 1;
            configuration.Save();

            configuration = new MultiDataUpdate.Configuration();
            configuration.Load();
            Assert.True(configuration.passiveFtp);
            Assert.Equal(MultiBase.Common.Schedule.TaskFrequency.Weekly, configuration.schedule.frequency);
            Assert.Equal(new[] { 0, 0, 1, 0, 0, 0, 0 }, configuration.schedule.daySet.Cast<int>().ToArray());
            // Save sets the schedule's parameters to Update without the test setting them.
            Assert.Equal("Update", configuration.schedule.parameters);
        }

        [Fact]
        public void LogFileListsTheLoggedRuns()
        {
            LogFile.LogEntry entry = new LogFile.LogEntry();
            entry.mStatus = LogFile.LogEntry.Status.Success;
            entry.mReport = "listed";
            entry.mTimeStamp = new DateTime(2000, 1, 1, 10, 0, 0);
            new LogFile(entry.mTimeStamp).Log(entry);

            LogFile.LogEntry listed = LogFile.List().Cast<LogFile.LogEntry>().Single(e => e.mReport == "listed");
            Assert.Equal(LogFile.LogEntry.Status.Success, listed.mStatus);
            Assert.Equal(entry.mTimeStamp, listed.mTimeStamp);
        }
    }
}
