/*
 * Tests reading the language catalogue and the version check of a local database. Each runs
 * against an Access database that TestInstall.CreateDatabase builds from a script plus the given
 * rows. A missing database shows up as an exception in the first case and as a false result in the
 * second.
 */
using System;
using System.IO;
using MultiBase.Configuration;
using Xunit;

namespace MultiTests
{
    public class OleDbTests
    {
        [Fact]
        public void ReadLanguagesFromTheCatalogue()
        {
            string catalog = Path.Combine(TestInstall.Root, "Languages");
            TestInstall.CreateDatabase(Path.Combine(catalog, "Multi.mdb"), "Multi.sql",
                "INSERT INTO SACS_LANGUAGES VALUES ('EN', 'English', NULL)",
                "INSERT INTO SACS_LANGUAGES VALUES ('SV', 'Svenska', NULL)");
            MultiConfig config = new MultiConfig(new ConfigData());
            config.readLanguages(catalog);
            // Each language entry is expected to print as its code and name joined by ' - ', in
            // the order the rows were inserted.
            Assert.Equal(new[] { "EN - English", "SV - Svenska" },
                Array.ConvertAll(config.configData.languageList.ToArray(), l => l.ToString()));

            // xUnit's Assert.Throws wants exactly Exception, not a subclass. The message carries a
            // fixed prefix before the text about the missing file.
            Exception e = Assert.Throws<Exception>(() => config.readLanguages(Path.Combine(TestInstall.Root, "NoCatalog")));
            Assert.Contains("Database error: Could not find file", e.Message);
        }

        [Fact]
        public void ValidVersionChecksTheSystemTable()
        {
            MultiConfig config = new MultiConfig(new ConfigData());
            string db = Path.Combine(TestInstall.Root, "LocalDb", "Multi6Db.mdb");
            TestInstall.CreateDatabase(db, "Multi6Db.sql", "INSERT INTO System VALUES ('Version', '6.7.1.0')");
            Assert.True(config.validVersion(db));
            // The later rows spell the key in capitals, and the true result below shows that
            // spelling is still read.
            TestInstall.CreateDatabase(db, "Multi6Db.sql", "INSERT INTO System VALUES ('VERSION', '5.9.0.0')");
            Assert.False(config.validVersion(db));
            // numbers of two digits
            TestInstall.CreateDatabase(db, "Multi6Db.sql", "INSERT INTO System VALUES ('VERSION', '6.10.12.0')");
            Assert.True(config.validVersion(db));
            // A database file that does not exist gives false rather than an exception.
            Assert.False(config.validVersion(Path.Combine(TestInstall.Root, "LocalDb", "None.mdb")));
        }
    }
}
