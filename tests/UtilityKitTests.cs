/*
 * xUnit tests that drive the installation and configuration helpers against a test installation
 * under TestInstall.Root: a server config file, values read through TestInstall.Key, setup and
 * permit cfg files, an INI file and string resources. Each test writes or deletes files, calls a
 * helper's load, edit or save methods, then reads the result back through a fresh object or the
 * raw file to check the round trip. Several tests share static state, such as
 * AServerConfig.instance() and the values under TestInstall.Key, so what one test expects can
 * depend on what that shared state holds when it runs.
 */
using System;
using System.Collections;
using System.IO;
using MultiBase.Common;
using MultiBase.Configuration;
using MultiBase.Installation;
using MultiBase.Resources;
using Xunit;

namespace MultiTests
{
    public class UtilityKitTests
    {
        /// <summary>
        /// Appended to expected folder paths because the helpers are expected to return folders
        /// ending in the platform separator; for example, Root combined with "Catalog" is expected
        /// back as that path plus Sep.
        /// </summary>
        private static readonly string Sep = Path.DirectorySeparatorChar.ToString();

        public UtilityKitTests()
        {
            // xUnit builds a new instance for each test, so this check runs before every test and
            // stops it early if the test installation has no root.
            Assert.NotNull(TestInstall.Root);
        }

        [Fact]
        public void ServerConfigIsMadeFromWebConfigOnFirstUseThenLoadedBack()
        {
            // Deleting the file first makes Load take the first-use path named by the test, so the
            // next assertion checks that Load created the file.
            File.Delete(TestInstall.ServerConfig);
            AServerConfig config = AServerConfig.Load();
            Assert.True(File.Exists(TestInstall.ServerConfig));
            Assert.Equal(Path.Combine(TestInstall.Root, "Catalog") + Sep, config.CatalogDataSourcePath);
            Assert.Equal(25, config.SMTP_Port);
            Assert.True(config.SMTP_Active);
            // The key records which config file was loaded under this value name, so this checks
            // that Load read the file it had just created.
            Assert.Equal(TestInstall.ServerConfig, TestInstall.Key.GetValue("Loaded.MultiServer.config"));

            config.SMTP_Host = "mailhost";
            // Save is static and takes no argument, yet the change made on the object returned by
            // Load is expected to be persisted and reloaded.
            AServerConfig.Save();
            Assert.Equal("mailhost", AServerConfig.Load().SMTP_Host);
        }

        [Fact]
        public void SetupDataSavesAndLoadsMultiCfgAndState()
        {
            SetupData setup = new SetupData();
            setup.SourceDir = "src";
            setup.InstallMode = Utility.InstallationMode.DataOnly;
            setup.InstallChassi = true;
            setup.Region = "EU:AM";
            // Save returns the path of the cfg file it wrote; deleting it in finally leaves no
            // file for the later Load expectation.
            string cfg = setup.Save();
            try
            {
                SetupData loaded = new SetupData();
                loaded.Load();
                Assert.True(loaded.CfgFile);
                Assert.Equal("src", loaded.SourceDir);
                Assert.Equal(Utility.InstallationMode.DataOnly, loaded.InstallMode);
                Assert.True(loaded.InstallChassi);
                Assert.Equal("EU:AM", loaded.Region);
            }
            finally
            {
                File.Delete(cfg);
            }
            // With the cfg file gone, Load is expected to throw exactly System.Exception, because
            // Assert.Throws does not accept derived exception types.
            Assert.Throws<Exception>(() => new SetupData().Load());

            setup.MultiVersion = Utility.InstalledMultiVersion.Teknisk;
            setup.LinkName.Add("Home");
            setup.LinkValue.Add("http://localhost/");
            setup.EnableLogin = true;
            Hashtable state = new Hashtable();
            // StoreInto and LoadFrom round-trip through a Hashtable rather than a file, covering
            // fields such as the link lists and login flag that the cfg check above does not
            // assert.
            setup.StoreInto(state);
            SetupData restored = new SetupData();
            restored.LoadFrom(state);
            Assert.Equal(Utility.InstalledMultiVersion.Teknisk, restored.MultiVersion);
            Assert.Equal(Utility.InstallationMode.DataOnly, restored.InstallMode);
            Assert.Equal("http://localhost/", restored.LinkValue[0]);
            Assert.True(restored.EnableLogin);
        }

        [Fact]
        public void ConfigDataInitializesFromRegistryAndPermitAndWritesCfg()
        {
            // initData is expected to combine this permit file in the source folder with the test
            // installation's stored values to fill isInstalled, installPath, multiVersion and
            // multiInstallType.
            File.WriteAllText(Path.Combine(TestInstall.Root, "source", "permit.cfg"), "[PERMISSION]\nLEVEL=4\n[INSTALL]\nINSTALLTYPE=2\n");
            ConfigData data = new ConfigData();
            data.initData();
            Assert.True(data.isInstalled);
            Assert.Equal(Path.Combine(TestInstall.Root, "install") + Sep, data.installPath);
            Assert.Equal(Utility.InstalledMultiVersion.Teknisk, data.multiVersion);
            Assert.Equal(Utility.MultiInstallType.DVD2, data.multiInstallType);

            ConfigData.LoadFrom(data, AServerConfig.instance());
            Assert.Equal(AServerConfig.instance().CatalogDataSourcePath, data.catalogDataSourcePath);

            SetupData setup = new SetupData();
            setup.Language = "SV";
            setup.Region = "EU";
            ConfigData.LoadFrom(data, setup);
            // region(name) is expected to report whether name is among the regions taken from
            // SetupData.Region, so "AM" is false after Region is set to "EU".
            Assert.False(data.region("AM"));
            Assert.True(data.region("EU"));
            string cfg = data.writeCfgFile();
            try
            {
                // Including Environment.NewLine makes each key match only as a whole line ending
                // there, not as the start of a longer value.
                Assert.Contains("REGION=EU" + Environment.NewLine, File.ReadAllText(cfg));
                Assert.Contains("LANGUAGE=SV" + Environment.NewLine, File.ReadAllText(cfg));
            }
            finally
            {
                File.Delete(cfg);
            }
        }

        [Fact]
        public void MultiConfigReadsAndEditsMultiCdIni()
        {
            string ini = Path.Combine(TestInstall.Root, "MultiCd.ini");
            // DIRECTORY is left blank, and the file has no market entry, yet readIniFile is
            // expected to fill localDbLocation, enableListSorting and market.
            File.WriteAllText(ini, "[DB]\nLANGUAGE=en-gb\n\n[LSCC]\nUSE_LSCC=5\nSERVERIP=127.0.0.1\n\n[LOCALDB]\nDIRECTORY=\n");
            MultiConfig config = new MultiConfig(new ConfigData());
            config.readIniFile(ini);
            Assert.Equal("en-gb", config.configData.language);
            Assert.Equal(ConfigData.DealerConnect.JavaDemon, config.configData.dealerConnect);
            Assert.True(config.configData.enableListSorting);
            // A literal backslash is used here instead of Sep, so this expectation is
            // Windows-style whatever the platform.
            Assert.Equal(Path.Combine(TestInstall.Root, "LocalDb") + @"\", config.configData.localDbLocation);
            Assert.Equal("SEU", config.configData.market);

            config.configData.language = "sv-se";
            config.configData.dealerConnect = ConfigData.DealerConnect.DealerService;
            config.EditInitFile();
            // A separate Ini reader checks the stored form: DealerService is expected as USE_LSCC
            // 6, the market in a MULTI section the original file lacked, and SERVERIP unchanged.
            Ini written = new Ini(ini);
            Assert.Equal("sv-se", written.GetValue("DB", "LANGUAGE", ""));
            Assert.Equal(6, written.GetValue("LSCC", "USE_LSCC", 0));
            Assert.Equal("SEU", written.GetValue("MULTI", "USER_MARKET", ""));
            Assert.Equal("127.0.0.1", written.GetValue("LSCC", "SERVERIP", ""));

            // A fresh MultiConfig reads the edited file, so dealerConnect must survive the write
            // and the read.
            MultiConfig again = new MultiConfig(new ConfigData());
            again.readIniFile(ini);
            Assert.Equal(ConfigData.DealerConnect.DealerService, again.configData.dealerConnect);

            // the local database in the ini file's own folder stays there
            again.configData.localDbLocation = TestInstall.Root;
            again.EditInitFile();
            again.readIniFile(ini);
            Assert.Equal(TestInstall.Root + Sep, again.configData.localDbLocation);
        }

        [Fact]
        public void MultiConfigReadsAndEditsServerConfigRegistryAndMode()
        {
            MultiConfig config = new MultiConfig(new ConfigData());
            config.LocateWebIniFile();
            // ReadConfigurationFiles, called after LocateWebIniFile, is expected to copy the
            // shared AServerConfig values into configData.
            config.ReadConfigurationFiles();
            Assert.Equal(AServerConfig.instance().ChassiDataSourcePath, config.configData.chassiDataSourcePath);
            Assert.Equal(AServerConfig.instance().SMTP_Port, config.configData.smtpClientSettings.Port);

            string reports = Path.Combine(TestInstall.Root, "Spool");
            config.configData.reportLocalPath = reports;
            config.configData.smtpClientSettings.Port = 2526;
            // EditConfigFile(false) is expected to write the report path, with a trailing
            // separator, and the port to the server config, and to store the report path and a
            // ConnectTo value under the key.
            config.EditConfigFile(false);
            Assert.Equal(reports + Sep, AServerConfig.Load().ReportLocalPath);
            // instance() is read after Load here, so the port check sees the object Load just
            // returned.
            Assert.Equal(2526, AServerConfig.instance().SMTP_Port);
            Assert.Equal(reports + Sep, TestInstall.Key.GetValue("reportLocalPath"));
            Assert.Equal("JetEngine", TestInstall.Key.GetValue("ConnectTo"));

            config.configData.multiVersion = Utility.InstalledMultiVersion.MultiService;
            config.EditMode();
            Assert.Equal("2", TestInstall.Key.GetValue("multiVersion"));
            config.configData.multiVersion = Utility.InstalledMultiVersion.None;
            // Clearing multiVersion to None before readMode shows that the value comes back from
            // the key rather than staying in memory.
            config.readMode();
            Assert.Equal(Utility.InstalledMultiVersion.MultiService, config.configData.multiVersion);
        }

        [Fact]
        public void ResourcesGiveTheStringOfAKey()
        {
            AResources.selectLanguage("en-gb");
            Assert.Equal("File not found: {0}", AResources.GetString("IDS_NO_FILE"));
            // A key with no entry is expected to give an empty string rather than null or an
            // exception.
            Assert.Equal("", AResources.GetString("IDS_NOT_THERE"));
        }
    }
}
