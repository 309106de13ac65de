/*
 * Tests the document service over a shared catalogue that the static constructor fills once. It
 * covers navigation lists per document kind and main group, lookup by id and by print number, and
 * the free-text search over XML files. Each test runs after a fresh login in Swedish, so FileName
 * is expected to be the sv-se file and ENG_File the en-gb copy.
 */
using System;
using System.Collections;
using System.IO;
using MultiServer;
using Xunit;

namespace MultiTests
{
    public class PSDocumentServiceTests
    {
        private const string Session = "CdSessionId";
        private readonly PSDocumentService mService;

        /// <summary>
        /// xUnit runs this once before the first test of the class. The rows are built so that each
        /// one hits a filter: WSM2 has a value in the last column, WSM3 sits in main group 2, TI3
        /// is dated far ahead, TI1 has no Swedish file and EX1 has no English one.
        /// </summary>
        static PSDocumentServiceTests()
        {
            TestInstall.Execute(TestInstall.Catalog,
                "INSERT INTO TIL_Document VALUES ('WSM1', 'WSM-01-001', 'Engine overhaul', '2020-01-01', NULL)",
                "INSERT INTO TIL_Document VALUES ('WSM2', 'WSM-01-002', 'Cylinder head', '2020-01-01', '2021-01-01')",
                "INSERT INTO TIL_Document VALUES ('WSM3', 'WSM-02-001', 'Clutch', NULL, NULL)",
                "INSERT INTO TIL_Document VALUES ('TI1', 'TI-24-0012', 'Oil change interval', '2024-05-01', NULL)",
                "INSERT INTO TIL_Document VALUES ('TI2', 'TI-98-0003', 'Old bulletin', '1998-05-01', NULL)",
                "INSERT INTO TIL_Document VALUES ('TI3', 'TI-24-0013', 'Coming bulletin', '2099-05-01', NULL)",
                "INSERT INTO TIL_Document VALUES ('EX1', 'EX-01-001', 'Exchange starter', NULL, NULL)",
                "INSERT INTO TIL_Document VALUES ('ACC1', 'ACC-01-001', 'Tow bar', NULL, NULL)",
                "INSERT INTO TIL_WSM VALUES ('WSM1', 1, 10, 'R', 4)",
                "INSERT INTO TIL_WSM VALUES ('WSM2', 1, 11, 'R', 4)",
                "INSERT INTO TIL_WSM VALUES ('WSM3', 2, 20, 'P', 5)",
                "INSERT INTO TIL_TI VALUES ('TI2', 1, 10, 'R', 4)",
                "INSERT INTO TIL_TI VALUES ('TI1', 1, 10, 'R', 4)",
                "INSERT INTO TIL_TI VALUES ('TI3', 1, 10, 'R', 4)",
                "INSERT INTO TIL_SEC VALUES ('EX1', 1, 12)",
                "INSERT INTO TIL_ACC VALUES ('ACC1', 1, 13, 'R', 4)",
                "INSERT INTO TIL_FILE VALUES ('WSM1', 'EN-GB', 'WSM/en-gb/', 'WSM1_en-gb.pdf')",
                "INSERT INTO TIL_FILE VALUES ('WSM1', 'SV-SE', 'WSM/sv-se/', 'WSM1_sv-se.pdf')",
                "INSERT INTO TIL_FILE VALUES ('TI1', 'DE-DE', 'TI/de-de/', 'TI1_de-de.pdf')",
                "INSERT INTO TIL_FILE VALUES ('TI1', 'EN-GB', 'TI/en-gb/', 'TI1_en-gb.pdf')",
                "INSERT INTO TIL_FILE VALUES ('EX1', 'SV-SE', 'EX/sv-se/', 'EX1_sv-se.pdf')");
        }

        /// <summary>
        /// xUnit builds a new instance for each test, so the login runs before every test.
        /// </summary>
        public PSDocumentServiceTests()
        {
            new UserService().Login("user", "secret", "sv-se");
            mService = new PSDocumentService();
        }

        [Fact]
        public void GetPSDocumentNavListsTheReleasedDocumentsOfTheKindAndMainGroup()
        {
            string wsm = mService.GetPSDocumentNav(Session, "01", "WSM");
            Assert.Contains("<DocId>WSM1</DocId>", wsm);
            // WSM2 and WSM3 are both WSM documents but are left out: WSM2 by its last column, WSM3
            // by its main group.
            Assert.DoesNotContain("WSM2", wsm);
            Assert.DoesNotContain("WSM3", wsm);

            // The kind is given in lower case here. TI1 is dated later than TI2 and must come
            // first, although TI2's TIL_TI row was inserted first.
            string ti = mService.GetPSDocumentNav(Session, "01", "ti");
            Assert.True(ti.IndexOf("<DocId>TI1</DocId>") > 0 && ti.IndexOf("<DocId>TI1</DocId>") < ti.IndexOf("<DocId>TI2</DocId>"));
            Assert.DoesNotContain("TI3", ti);

            Assert.Contains("<DocId>EX1</DocId>", mService.GetPSDocumentNav(Session, "01", "EX"));
            Assert.Contains("<DocId>ACC1</DocId>", mService.GetPSDocumentNav(Session, "01", "ACC"));
            // An empty main group gives an empty string, not an exception.
            Assert.Equal("", mService.GetPSDocumentNav(Session, "", "WSM"));
        }

        [Fact]
        public void GetDocumentByDocIdGivesTheFileOfTheLanguageAndTheEnglishCopy()
        {
            string doc = mService.GetDocumentByDocId(Session, "WSM1");
            Assert.StartsWith("<SECTION_LIST>", doc);
            // Splitting on the tag and subtracting one counts its occurrences, so this checks for
            // exactly one section for one document.
            Assert.Equal(1, doc.Split(new[] { "<TIL_SECTION>" }, StringSplitOptions.None).Length - 1);
            Assert.Contains("<FileName>WSM1_sv-se.pdf</FileName>", doc);
            Assert.Contains("<ENG_File>WSM1_en-gb.pdf</ENG_File>", doc);

            ASoapException e = Assert.Throws<ASoapException>(() => mService.GetDocumentByDocId(Session, "NONE"));
            // An unknown id is reported as code 1002.
            Assert.Equal(1002, e.Code);
        }

        [Fact]
        public void GetDocumentFromPrintNoLooksInTheKindAndSaysWhatIsNotFound()
        {
            string ti = mService.GetDocumentFromPrintNo(Session, "TI", "TI-24-0012");
            Assert.Contains("<MAINGROUP_NR>1</MAINGROUP_NR>", ti);
            // TI1 has only German and English files, so the Swedish FileName is an empty element
            // while ENG_File is still filled.
            Assert.Contains("<FileName />", ti);
            Assert.Contains("<ENG_File>TI1_en-gb.pdf</ENG_File>", ti);

            // EX1's row is in TIL_SEC, so the kind SEC finds it. With no en-gb file, the ENG_File
            // element is left out altogether.
            string ex = mService.GetDocumentFromPrintNo(Session, "SEC", "EX-01-001");
            Assert.Contains("<FileName>EX1_sv-se.pdf</FileName>", ex);
            Assert.DoesNotContain("ENG_File", ex);
            Assert.Contains("<DocId>EX1</DocId>", mService.GetDocumentFromPrintNo(Session, "", "EX-01-001"));

            // TI-24-0012 exists but not under WSM, so the kind narrows the search, and the message
            // names the number.
            ASoapException e = Assert.Throws<ASoapException>(() => mService.GetDocumentFromPrintNo(Session, "WSM", "TI-24-0012"));
            Assert.Equal(1002, e.Code);
            Assert.Equal("Not found print number: TI-24-0012", e.Message);
            // ACC-01-001 is in TIL_ACC, yet the ACC kind is expected to give an empty string.
            Assert.Equal("", mService.GetDocumentFromPrintNo(Session, "ACC", "ACC-01-001"));
        }

        [Fact]
        public void SearchRanksADocumentWithEveryWordAboveOneWithSome()
        {
            string folder = Path.Combine(TestInstall.Root, "Search", "en-gb");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "a.xml"), "<p>Check the brake fluid</p>");
            File.WriteAllText(Path.Combine(folder, "b.xml"), "<p>Brake pad wear:</p>\n<p>replace the <b>pad</b></p>");
            // c.xml has the word brake only as a tag name and is expected among no hits, so markup
            // is not searched.
            File.WriteAllText(Path.Combine(folder, "c.xml"), "<brake>Clutch</brake>");

            ServerSearch search = new ServerSearch(Path.Combine(folder, "SSSleuthIndex"));
            search.Search("brake pad");
            SortedList hits = new SortedList();
            // The result is a space-separated list of paths, best first, and hits is filled with a
            // score per upper-cased file name. b.xml holds both words and scores 100; a.xml holds
            // only brake and scores 50.
            string[] files = search.GetResult(250, 20, hits, true).Trim().Split(' ');
            Assert.Equal(new[] { "b.xml", "a.xml" }, Array.ConvertAll(files, Path.GetFileName));
            Assert.Equal("100", hits["B.XML"]);
            Assert.Equal("50", hits["A.XML"]);

            // An index under a folder that does not exist makes Search throw a plain Exception.
            Assert.Throws<Exception>(() => new ServerSearch(Path.Combine(TestInstall.Root, "None", "SSSleuthIndex")).Search("brake"));
        }
    }
}
