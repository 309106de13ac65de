/*
 * Drives the install custom action through Install, Commit, Uninstall and Rollback, passing one
 * Hashtable of saved state between the steps. The constructor lays out a setup source with
 * Multi.cfg, permit.cfg and catalog and chassis databases, plus the program and application data
 * folders, MultiCd.ini and a local database. It also keeps the bytes of the server configuration
 * file; Dispose writes them back, reloads the configuration and restores the working directory.
 * Every step runs inside Answering, which records each message box title in mDialogs and clicks
 * the button named by mAnswer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using MultiBase.Common;
using MultiBase.Configuration;
using Xunit;

namespace MultiTests
{
    /// <summary>
    /// The install custom action as installutil runs it: a setup source folder of its own, the folders that the
    /// product's MSI lays out (the common program files' Multi/Utility, MultiCdView with MultiCd.ini and the
    /// local database), and the message boxes answered.
    /// </summary>
    public class InstallerTests : IDisposable
    {
        private static readonly string Source = Path.Combine(TestInstall.Root, "InstallSource") + Path.DirectorySeparatorChar;
        private static readonly string Data = Path.Combine(TestInstall.Root, "InstallData");
        /// <summary>
        /// The common application data folder that holds MultiCd.ini and the local database.
        /// </summary>
        private static readonly string AppData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "MultiCdView");
        private readonly byte[] mServerConfig;
        private readonly string mCurrentDirectory = Directory.GetCurrentDirectory();
        /// <summary>
        /// Field initializers run before the constructor body creates AppData, so this records
        /// whether the folder was there beforehand; Dispose deletes it only if not.
        /// </summary>
        private readonly bool mHadAppData = Directory.Exists(AppData);
        private readonly List<string> mDialogs = new List<string>();
        /// <summary>
        /// The button text to click; a box without such a button gets its first button clicked.
        /// </summary>
        private DialogResult mAnswer = DialogResult.Yes;

        public InstallerTests()
        {
            // instance() runs before the file name is read, and the bytes are kept so Dispose can
            // undo what Commit writes into the configuration.
            AServerConfig.instance();
            mServerConfig = File.ReadAllBytes(AServerConfig.ServerConfigFilename);
            Registry.LocalMachine.CreateSubKey(@"Software\Ixrano\MultiDataUpdate");
            Directory.CreateDirectory(Utility.MultiUtilityProgramFiles);
            Directory.CreateDirectory(Path.Combine(AppData, "LocalDb"));
            File.WriteAllText(Path.Combine(AppData, "MultiCd.ini"), "[DB]\nLANGUAGE=sv-se\n");
            TestInstall.CreateDatabase(Path.Combine(AppData, "LocalDb", "Multi6Db.mdb"), "Multi6Db.sql");
            Directory.CreateDirectory(Source);
            // Catalog and chassis are installed from this source and service info is not, and
            // every data path points into Data so the tests can check where files land.
            File.WriteAllText(Source + "Multi.cfg", "SOURCEDIR=" + Source + "\nINSTALLATION_MODE=1\nINSTALLCATALOG=True\nCATALOGDATASOURCEPATH=" + Data + "/Catalog/\n"
                + "INSTALLCHASSI=True\nCHASSIDATASOURCEPATH=" + Data + "/Chassi/\nINSTALLSERVICEINFO=False\nSERVICEINFOLOCALSOURCEPATH=" + Data + "/Servinfo/\n"
                + "LOCALDBLOCATION=" + Data + "/LocalDb/\nREPORTLOCALPATH=" + Data + "/Spool/\n");
            // EDITION and HOST reappear after Commit as the multiEdition and ftpServer registry
            // values.
            File.WriteAllText(Source + "permit.cfg", "[PERMISSION]\nLEVEL=1\n[VERSION]\nEDITION=2612\n[MDU]\nHOST=127.0.0.1\nUSER=multi\nPWD=secret\n");
            TestInstall.CreateDatabase(Source + "Catalog/Multi.mdb", "Multi.sql", "INSERT INTO MULTI_DbVersion VALUES ('6.7.1.0')");
            TestInstall.CreateDatabase(Source + "Chassi/Chassi.mdb", "Chassi.sql", "INSERT INTO MULTI_DbVersion VALUES ('6.7.2.0')");
        }

        public void Dispose()
        {
            // AServerConfig.Load rereads the restored file, so later tests see the original paths.
            Directory.SetCurrentDirectory(mCurrentDirectory);
            File.WriteAllBytes(AServerConfig.ServerConfigFilename, mServerConfig);
            AServerConfig.Load();
            if (!mHadAppData)
                Directory.Delete(AppData, true);
        }

        /// <summary>Runs an installer step while a timer answers each message box it opens.</summary>
        private void Answering(Action step)
        {
            // The timer ticks on the thread running the step; while a message box is open, its
            // modal loop dispatches the ticks, so a step that blocks on a box still gets an
            // answer.
            using (Timer timer = new Timer { Interval = 100 })
            {
                timer.Tick += delegate {
                    // Boxes are found by type name among the open forms and copied with ToArray
                    // before a click closes one and changes the collection.
                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name.Contains("MessageBox")).ToArray())
                    {
                        mDialogs.Add(form.Text);
                        Button[] buttons = form.Controls.OfType<Button>().ToArray();
                        (buttons.FirstOrDefault(b => b.Text == mAnswer.ToString()) ?? buttons[0]).PerformClick();
                    }
                };
                timer.Start();
                // The using block disposes the timer whether the step returns or throws.
                step();
            }
        }

        /// <summary>
        /// TARGETDIR is passed without a trailing separator; the saved state holds it with one.
        /// </summary>
        private static MultiCdInstaller.Installer Installer(string cfg)
        {
            MultiCdInstaller.Installer installer = new MultiCdInstaller.Installer();
            // as the host hands them in (Mono's InstallContext lower-cases parsed values)
            installer.Context = new InstallContext();
            installer.Context.Parameters["CFG"] = cfg;
            installer.Context.Parameters["TARGETDIR"] = Path.Combine(TestInstall.Root, "InstallTarget");
            installer.Context.Parameters["ProductVersion"] = "7.0.1";
            return installer;
        }

        /// <summary>
        /// Install and Commit share one installer and one state table; the state is returned for
        /// Uninstall or Rollback.
        /// </summary>
        private Hashtable InstallAndCommit()
        {
            Hashtable state = new Hashtable();
            MultiCdInstaller.Installer installer = Installer(Source + "Multi.cfg");
            Answering(() => { installer.Install(state); installer.Commit(state); });
            return state;
        }

        [Fact]
        public void InstallKeepsTheSetupDataInTheSavedState()
        {
            Hashtable state = new Hashtable();
            // A clean Install opens no message box and saves source, target, language and product
            // version in the state.
            Answering(() => Installer(Source + "Multi.cfg").Install(state));
            Assert.Empty(mDialogs);
            Assert.Equal(Source, state["SourceDir"]);
            Assert.Equal(Path.Combine(TestInstall.Root, "InstallTarget") + Path.DirectorySeparatorChar, state["TargetDir"]);
            Assert.Equal("sv-se", state["Language"]);
            Assert.Equal("7.0.1", state["MultiProductVersion"]);
            Assert.Contains("Install-", File.ReadAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "MultiInstall.log")));
        }

        [Fact]
        public void CommitWritesTheConfigurationAndInstallsTheChosenData()
        {
            InstallAndCommit();
            RegistryKey multi = Utility.GetMultiRegistryKey();
            Assert.Equal("1", multi.GetValue("multiVersion"));
            Assert.Equal("2612", multi.GetValue("multiEdition"));
            Assert.Equal(Data + "/Spool/", multi.GetValue("reportLocalPath"));
            Assert.Equal("127.0.0.1", Utility.GetMultiDataUpdateRegistryKey().GetValue("ftpServer"));
            Assert.Equal(Data + "/Catalog/", AServerConfig.instance().CatalogDataSourcePath);
            Assert.Equal(Data + "/Catalog/Pictures/", AServerConfig.instance().PicturesLocalPath);
            Assert.Contains(Data + "/LocalDb/", File.ReadAllText(Path.Combine(AppData, "MultiCd.ini")));
            Assert.True(File.Exists(Path.Combine(Data, "Catalog", "Multi.mdb")));
            Assert.True(File.Exists(Path.Combine(Data, "Chassi", "Chassi.mdb")));
            // Multi.cfg sets INSTALLSERVICEINFO=False, so no Servinfo folder is made.
            Assert.False(Directory.Exists(Path.Combine(Data, "Servinfo")));
            Assert.True(File.Exists(Path.Combine(Data, "LocalDb", "Multi6Db.mdb")));
            Assert.Equal("True", multi.GetValue("catalogInstalled"));
            // COM registration is Windows only: the code says so and goes on
            Assert.Equal(new[] { "Not registered server" }, mDialogs.ToArray());
        }

        [Fact]
        public void CommitOfAPerUserInstallUsesTheUsersIniFile()
        {
            string user = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MultiCdView");
            bool hadUser = Directory.Exists(user);
            Directory.CreateDirectory(Path.Combine(user, "LocalDb"));
            File.WriteAllText(Path.Combine(user, "MultiCd.ini"), "[DB]\nLANGUAGE=sv-se\n");
            TestInstall.CreateDatabase(Path.Combine(user, "LocalDb", "Multi6Db.mdb"), "Multi6Db.sql");
            // With the common MultiCd.ini gone, only the per-user file in the roaming application
            // data folder is there to update.
            File.Delete(Path.Combine(AppData, "MultiCd.ini"));
            try
            {
                Hashtable state = new Hashtable();
                MultiCdInstaller.Installer installer = Installer(Source + "Multi.cfg");
                Answering(() => installer.Install(state));
                // as the setup of one user hands it on
                state["AllUsers"] = "0";
                Answering(() => installer.Commit(state));
                Assert.Equal(new[] { "Not registered server" }, mDialogs.ToArray());
                Assert.Contains(Data + "/LocalDb/", File.ReadAllText(Path.Combine(user, "MultiCd.ini")));
            }
            finally
            {
                // The per-user folder is removed only if this test created it.
                if (!hadUser)
                    Directory.Delete(user, true);
            }
        }

        [Fact]
        public void UninstallRemovesTheConfigurationAndTheDataWhenTheUserSaysYes()
        {
            Hashtable state = InstallAndCommit();
            // Answered Yes, the 'Multi Data' box leads to the catalog and chassis data being
            // deleted and the registry values being reset.
            Answering(() => Installer(Source + "Multi.cfg").Uninstall(state));
            Assert.Contains("Multi Data", mDialogs);
            Assert.False(Directory.Exists(Path.Combine(Data, "Catalog")));
            Assert.False(Directory.Exists(Path.Combine(Data, "Chassi")));
            Assert.Null(Utility.GetMultiRegistryKey().GetValue("multiVersion"));
            Assert.Equal("False", Utility.GetMultiRegistryKey().GetValue("catalogInstalled"));

            // answered no, the data stays
            state = InstallAndCommit();
            mAnswer = DialogResult.No;
            // Rollback asks in the same way; answered No, the installed catalog folder stays.
            Answering(() => Installer(Source + "Multi.cfg").Rollback(state));
            Assert.True(Directory.Exists(Path.Combine(Data, "Catalog")));
        }

        [Fact]
        public void InstallWithoutItsConfigurationIsAborted()
        {
            MultiCdInstaller.Installer installer = Installer(Source + "None.cfg");
            Exception e = null;
            // Record.Exception catches the failure inside the step, so Answering disposes its
            // timer normally and the exception is checked afterwards.
            Answering(() => e = Record.Exception(() => installer.Install(new Hashtable())));
            Assert.Contains("CFG file does not exist", e.Message);
            Assert.Equal(new[] { "Install aborted" }, mDialogs.ToArray());
        }
    }
}
