/*
 * Tests the document service and the maintenance service against a small Swedish service install
 * that the static constructor builds once. That install holds three element XML files, an English
 * copy of the first, a one-page WSM PDF, and rows in the catalog, vehicle and chassis databases.
 * xUnit makes a new instance per test, so each test starts logged in as sv-se with a fresh
 * DocumentService. Dispose calls ChassiService.useChassi after every test; some tests pick a
 * vehicle first with TestInstall.UseChassi. Results are XML strings, checked by prefix, by
 * substring, or through TestInstall.Found on one tag, which the assertions show joining a tag's
 * values with spaces.
 */
using System;
using System.IO;
using Microsoft.Win32;
using MultiServer;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Xunit;

namespace MultiTests
{
    /// <summary>
    /// A service handbook of main group 70 in Swedish (three sections, an element file each), a WSM document,
    /// maintenance documents, and two vehicles.
    /// </summary>
    public class DocumentServiceTests : IDisposable
    {
        private const string Session = "CdSessionId";
        /// <summary>
        /// EL1 carries the #torque# placeholder that the WINGS_METAINFO row fills in, one image and
        /// a hyperlink to EL2; the rendering and search tests look for its exact words.
        /// </summary>
        private const string Element1 = "<description xmlns:xlink=\"http://www.w3.org/1999/xlink\" documentum-object-id=\"EL1\" class=\"description\">"
            + "<wsm-description-title>Oljebyte</wsm-description-title><section><title>Tappa ur oljan</title><para>Skruva ur pluggen, #torque# 50 Nm. Byt oljefilter.</para>"
            + "<image xlink:href=\"EL1img\"/></section><section><title>Fyll olja</title><para>Se <hlink xlink:href=\"EL2\">insprutning</hlink>.</para></section></description>";
        /// <summary>
        /// EL2 is a repair procedure with one titled section and an image; its type 'repair' is
        /// what brings the 'Reparation' translation into the list HTML.
        /// </summary>
        private const string Element2 = "<procedure xmlns:xlink=\"http://www.w3.org/1999/xlink\" type=\"repair\" documentum-object-id=\"EL2\" class=\"description\">"
            + "<section><title>Byta insprutare</title><para>Lossa bransleledningen.</para><image xlink:href=\"EL2img\"/></section></procedure>";
        /// <summary>
        /// EL3 has no row in WINGS_ELEMENT_CONTENT, which the list HTML test uses as an element
        /// without content.
        /// </summary>
        private const string Element3 = "<description xmlns:xlink=\"http://www.w3.org/1999/xlink\" documentum-object-id=\"EL3\" class=\"description\"><para>Hytt</para></description>";
        private readonly DocumentService mService;

        /// <summary>
        /// Runs once for the class, so every test shares these files and rows; element files sit
        /// under Servinfo/Doc/&lt;language&gt; and the PDF under Servinfo/WSM/&lt;language&gt;, the
        /// folder the missing-file error names.
        /// </summary>
        static DocumentServiceTests()
        {
            string doc = Path.Combine(TestInstall.Servinfo, "Doc", "sv-se");
            string wsm = Path.Combine(TestInstall.Servinfo, "WSM", "sv-se");
            Directory.CreateDirectory(doc);
            Directory.CreateDirectory(wsm);
            File.WriteAllText(Path.Combine(doc, "EL1.xml"), Element1);
            File.WriteAllText(Path.Combine(doc, "EL2.xml"), Element2);
            File.WriteAllText(Path.Combine(doc, "EL3.xml"), Element3);
            // in a language without a filter trie
            Directory.CreateDirectory(Path.Combine(TestInstall.Servinfo, "Doc", "en-gb"));
            Directory.CreateDirectory(Path.Combine(TestInstall.Servinfo, "WSM", "en-gb"));
            // Only EL1 exists in English, with its Swedish words swapped out, so the en-gb search
            // finds it by the word 'filter'.
            File.WriteAllText(Path.Combine(TestInstall.Servinfo, "Doc", "en-gb", "EL1.xml"), Element1.Replace("Byt oljefilter", "Change the oil filter"));
            PdfDocumentBuilder pdf = new PdfDocumentBuilder();
            PdfDocumentBuilder.AddedFont font = pdf.AddStandard14Font(Standard14Font.Helvetica);
            PdfPageBuilder page = pdf.AddPage(PageSize.A4);
            // The two text lines end in 'packning' and 'ventilerna'; the search test uses
            // 'packning' to show that a word at the end of a line is found.
            page.AddText("Motorrenovering: byt oljefilter och packning", 12, new PdfPoint(25, 700), font);
            page.AddText("Kontrollera ventilerna", 12, new PdfPoint(25, 680), font);
            File.WriteAllBytes(Path.Combine(wsm, "WSM70_sv-se.pdf"), pdf.Build());

            // Sections H1, H2 and H3 of main group 70 carry NULL, 'SSS' and 'SNL'; H2 also has a
            // validity range that holds the vehicles' valid date. The sv-se filter trie for
            // subsystem SM is tab-and-newline text in which H2 and EL2 need 284=C and the other
            // ids have empty expressions. Maintenance document 72 and activity 712 need 284=C, and
            // activity 713 needs 284=B or 1=F.
            TestInstall.Execute(TestInstall.Catalog,
                "INSERT INTO WINGS_BTI VALUES ('H1', 70, 10, NULL, NULL, NULL), ('H2', 70, 11, 'SSS', '20200101', '20201231'), ('H3', 70, 12, 'SNL', NULL, NULL)",
                "INSERT INTO WINGS_HEADING VALUES ('H1', 'SV-SE', 'E12, Motorsmorjning'), ('H2', 'SV-SE', 'E15, Bransle'), ('H3', 'SV-SE', 'K10, Hytt')",
                "INSERT INTO WINGS_ELEMENT VALUES ('H1', 'EL1', 'description', 'EL1.xml', 1), ('H2', 'EL2', 'procedure', 'EL2.xml', 1), ('H3', 'EL3', 'description', 'EL3.xml', 1)",
                "INSERT INTO WINGS_ELEMENT_CONTENT VALUES ('EL1', 'SV-SE', '" + Element1 + "'), ('EL2', 'SV-SE', '" + Element2 + "')",
                "INSERT INTO WINGS_TRANSLATION VALUES (NULL, 'description', 'SV-SE', 'Beskrivning'), ('repair', NULL, 'SV-SE', 'Reparation')",
                "INSERT INTO WINGS_METAINFO VALUES ('torque', 'sv-se', 'Atdragningsmoment')",
                "INSERT INTO Multi_Filter_Trie VALUES ('SM', NULL, 'sv-se', CAST('H1' || char(9) || char(10) || 'H2' || char(9) || '284=C' || char(10) || 'H3' || char(9) || char(10)"
                + " || 'EL1' || char(9) || char(10) || 'EL2' || char(9) || '284=C' || char(10) || 'EL3' || char(9) AS BLOB))",
                "INSERT INTO TIL_Document VALUES ('WSM70', 'WSM-70-001', 'Engine overhaul', NULL, NULL)",
                "INSERT INTO TIL_WSM VALUES ('WSM70', 70, 10, 'T', 4)",
                "INSERT INTO TIL_MAI VALUES ('WSM70', 'T', 4)",
                "INSERT INTO MA_DOCUMENT VALUES (71, 'SV-SE', 'Service 1', '', NULL, 'Alla', 'Varje år', NULL, NULL, NULL), (72, 'SV-SE', 'Service DC16', '284=C', NULL, NULL, NULL, NULL, NULL, NULL)",
                "INSERT INTO MA_ACTIVITY VALUES (711, 71, 'SV-SE', 1, 70, 1, 1, 'Byt olja@2 h', NULL, '', NULL, NULL, NULL), (712, 71, 'SV-SE', 1, 70, 1, 2, 'Byt insprutare', NULL, '284=C', NULL, NULL, NULL),"
                + " (713, 71, 'SV-SE', 1, 70, 1, 1, 'Kontrollera DC13', NULL, '284=B!1=F', NULL, NULL, NULL)",
                "INSERT INTO MA_COMPONENT VALUES (1, 'SV-SE', 'Motor')",
                "INSERT INTO MA_LEVEL VALUES (1, 'S', 1, 'S1', 'SV-SE', 'Service', 'Bas'), (1, 'S', 2, 'S2', 'SV-SE', 'Service', 'Utokad')");
            // Both vehicles share unit SSS and the same valid date and differ only in 284=B versus
            // 284=C, so each difference between their results traces back to that family.
            TestInstall.Execute(TestInstall.Vehicles,
                "INSERT INTO CHIN_VEHICLE (CHASSISNO, PRD_CLS, DEV_STAGE, PRU, VALID_DATE, EQUIPMENT_STR) VALUES (7890123, 'T', '4', 'SSS', '2020-06-01', '1=A&1323=D&284=B')",
                "INSERT INTO CHIN_VEHICLE (CHASSISNO, PRD_CLS, DEV_STAGE, PRU, VALID_DATE, EQUIPMENT_STR) VALUES (8901234, 'T', '4', 'SSS', '2020-06-01', '1=A&1323=D&284=C')");
            TestInstall.Execute(TestInstall.Chassi,
                "INSERT INTO CHIN_VARIANT VALUES ('4', 'T', 'SV-SE', 'FPC-1323', 'D', '00', 'Serie', '4', 'N', NULL, NULL)");
        }

        /// <summary>
        /// The session object is shared across tests; its metainfo name list is set to null here,
        /// before the service is created.
        /// </summary>
        public DocumentServiceTests()
        {
            new UserService().Login("user", "secret", "sv-se");
            ASession.instance().mMultiSession.metainfoNamesList = null;
            mService = new DocumentService();
        }

        /// <summary>
        /// Runs after every test and hands useChassi the session, "true" and an empty string,
        /// following the tests that selected a vehicle.
        /// </summary>
        public void Dispose()
        {
            new ChassiService().useChassi(Session, "true", "");
        }


        /// <summary>
        /// The picture folder with a trailing separator, matching the absolute image and stylesheet
        /// paths that the HTML and image lists contain.
        /// </summary>
        private static string Pictures
        {
            get { return Path.Combine(TestInstall.Servinfo, "Doc", "PICTURES") + Path.DirectorySeparatorChar; }
        }

        [Fact]
        public void GetDocumentNavGivesTheHandbookSectionsAndTheWsmDocuments()
        {
            // With no vehicle selected, all three sections of group 70 are listed, together with
            // WSM70 from TIL_WSM.
            string nav = mService.GetDocumentNav(Session, "70");
            Assert.StartsWith("<WSM><Navigator>", nav);
            Assert.Equal("H1 H2 H3", TestInstall.Found(nav, "SECID"));
            Assert.Contains("<Heading>E12, Motorsmorjning</Heading>", nav);
            Assert.Equal("WSM70", TestInstall.Found(nav, "DocId"));
        }

        [Fact]
        public void GetSectionGivesTheSectionAndItsElements()
        {
            string section = mService.GetSection(Session, "H1");
            Assert.StartsWith("<SECTIONS><Section><SECID>H1</SECID>", section);
            Assert.Contains("<fileName>EL1.xml</fileName>", section);
            ASoapException e = Assert.Throws<ASoapException>(() => mService.GetSection(Session, "NONE"));
            Assert.Equal(1002, e.Code);
        }

        [Fact]
        public void GetWingsInfoTypesGivesTheElementTypesOfTheLanguage()
        {
            // A single TEXTVALUE comes back, the sv-se text for element type 'description'; the
            // 'repair' row is not among the element types.
            Assert.Equal("Beskrivning", TestInstall.Found(mService.GetWingsInfoTypes(Session), "TEXTVALUE"));
        }

        [Fact]
        public void GetDocElementHtmlTurnsTheElementIntoHtml()
        {
            // The last argument becomes the HTML title. 'false' selects the screen stylesheet
            // wings_s.css and .jpg images, and #torque# turns into the WINGS_METAINFO text.
            string html = mService.GetDocElementHtml(Session, "EL1.xml", "false", "Oljebyte");
            Assert.StartsWith("<HtmlFile><html>", html);
            Assert.Contains("<title>Oljebyte</title>", html);
            Assert.Contains("href=\"" + Pictures + "wings_s.css\"", html);
            Assert.Contains("<h3>Tappa ur oljan</h3>", html);
            Assert.Contains("<p>Skruva ur pluggen, Atdragningsmoment 50 Nm. Byt oljefilter.</p>", html);
            Assert.Contains("<img src=\"" + Pictures + "EL1img.jpg\">", html);
            Assert.Contains("<a href=\"EL2\">insprutning</a>", html);

            // Print mode, given here in upper case as "TRUE", switches to wings_p.css and .cgm
            // images.
            string print = mService.GetDocElementHtml(Session, "EL1.xml", "TRUE", "Oljebyte");
            Assert.Contains("wings_p.css", print);
            Assert.Contains("EL1img.cgm", print);

            // A missing element file is reported with its full path under the session language's
            // Doc folder.
            ASoapException e = Assert.Throws<ASoapException>(() => mService.GetDocElementHtml(Session, "NONE.xml", "false", ""));
            Assert.StartsWith("Not loaded: " + Path.Combine(TestInstall.Servinfo, "Doc", "sv-se", "NONE.xml"), e.Message);
        }

        [Fact]
        public void GetDocElementListHtmlGivesTheElementsWithTheirContents()
        {
            // Files are separated by semicolons. Each element gets a tocrow with its translated
            // type and title, and each section a subrow whose anchor puts a number before the
            // element id, as in #1EL2.
            string html = mService.GetDocElementListHtml(Session, "EL1.xml;EL2.xml", "false", "Motor");
            Assert.Contains("<ul class=\"toc\">", html);
            Assert.Contains("<a class=\"tocrow\" href=\"#EL1\">Beskrivning - Oljebyte</a>", html);
            Assert.Contains("<a class=\"subrow\" href=\"#1EL2\">Byta insprutare</a>", html);
            Assert.Contains("</a>Reparation</h2>", html);

            // In print mode no table of contents is written at all.
            Assert.DoesNotContain("toc", mService.GetDocElementListHtml(Session, "EL1.xml;EL2.xml", "true", "Motor"));
            // an element without content
            Assert.DoesNotContain("tocrow", mService.GetDocElementListHtml(Session, "EL3.xml", "false", "Hytt"));
        }

        [Fact]
        public void GetDocElementImagesListsTheImagesOfTheElements()
        {
            // Only the screen .jpg path of each image is listed, in element order; the list
            // variant takes semicolon-separated files like the list HTML.
            Assert.Equal("<ImageList><Image>" + Pictures + "EL1img.jpg</Image></ImageList>", mService.GetDocElementImages(Session, "EL1.xml"));
            Assert.Equal("<ImageList><Image>" + Pictures + "EL1img.jpg</Image><Image>" + Pictures + "EL2img.jpg</Image></ImageList>",
                mService.GetDocElementListImages(Session, "EL1.xml;EL2.xml"));
        }

        [Fact]
        public void SearchMimerTextFindsTheElementsAndWsmDocumentsWithTheWords()
        {
            // With empty main group and filter arguments, EL1 is found through its element text
            // and WSM70 through the words of its PDF.
            string found = mService.SearchMimerText(Session, "oljefilter", "", "", "false");
            Assert.Equal("EL1", TestInstall.Found(found, "description_chronicle_id"));
            Assert.Equal("WSM70", TestInstall.Found(found, "DocId"));
            // the last word of a line of the PDF
            Assert.Equal("WSM70", TestInstall.Found(mService.SearchMimerText(Session, "packning", "", "", "false"), "DocId"));

            // literal: the words as they stand, in the main group
            found = mService.SearchMimerText(Session, "Byt oljefilter", "70", "", "true");
            Assert.Equal("EL1", TestInstall.Found(found, "description_chronicle_id"));
            // No WSM document comes back from this literal search, although the PDF holds 'byt
            // oljefilter' with a lower-case b.
            Assert.Equal("", TestInstall.Found(found, "DocId"));
            // Main groups are separated by semicolons; EL1's section lies in group 70, so it is
            // found only when 70 is among them.
            Assert.DoesNotContain("EL1", mService.SearchMimerText(Session, "Byt oljefilter", "71", "", "true"));
            Assert.DoesNotContain("EL1", mService.SearchMimerText(Session, "Byt oljefilter", "71;72", "", "true"));
            Assert.Contains("EL1", mService.SearchMimerText(Session, "Byt oljefilter", "70;71", "", "true"));

            // a component code of a section heading
            Assert.Equal("EL2", TestInstall.Found(mService.SearchMimerText(Session, "E15", "", "", "false"), "description_chronicle_id"));

            // without the registry key of the install
            RegistryKey key = TestInstall.Key;
            // Names and values are copied before the key is deleted, so the finally block can
            // recreate the key even when the assertion fails.
            string[] names = key.GetValueNames();
            object[] values = Array.ConvertAll(names, n => key.GetValue(n));
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\Ixrano\MultiCdView");
            try
            {
                Assert.Equal("EL1", TestInstall.Found(mService.SearchMimerText(Session, "oljefilter", "", "", "false"), "description_chronicle_id"));
            }
            finally
            {
                key = Registry.LocalMachine.CreateSubKey(@"Software\Ixrano\MultiCdView");
                for (int i = 0; i < names.Length; i++)
                    key.SetValue(names[i], values[i]);
            }

            // a language without a filter trie: no section is cut
            new UserService().Login("user", "secret", "en-gb");
            // Login switches the session to en-gb, which has no Multi_Filter_Trie row, and EL1 is
            // still found through its English file.
            Assert.Equal("EL1", TestInstall.Found(mService.SearchMimerText(Session, "filter", "", "", "false"), "description_chronicle_id"));
        }

        [Fact]
        public void SearchComponentFindsTheSectionsByHeading()
        {
            // A trailing * matches any heading starting with E1, so E12 and E15 match and K10 does
            // not; without the star, in group 71 where no section lies, the result is an empty
            // string.
            Assert.Equal("H1 H2", TestInstall.Found(mService.SearchComponent(Session, "E1*", "70"), "SECID"));
            Assert.Equal("", mService.SearchComponent(Session, "E1", "71"));
        }

        [Fact]
        public void TheSelectedVehicleGetsTheSectionsOfItsEquipmentProductionUnitAndTime()
        {
            // Vehicle 7890123 has 284=B, so H2 and EL2, which need 284=C, are cut; H3, marked SNL
            // while both vehicles are SSS, is left out for both.
            TestInstall.UseChassi("7890123", "");
            Assert.Equal("H1", TestInstall.Found(mService.GetDocumentNav(Session, "70"), "SECID"));
            // With the vehicle selected, a bare * over all main groups returns only H1, and
            // section H2 comes back without elements.
            Assert.Equal("H1", TestInstall.Found(mService.SearchComponent(Session, "*", ""), "SECID"));
            Assert.DoesNotContain("<Element>", mService.GetSection(Session, "H2"));

            // Vehicle 8901234 has 284=C and a valid date inside H2's range, so H2 and its EL2 come
            // back.
            TestInstall.UseChassi("8901234", "");
            Assert.Equal("H1 H2", TestInstall.Found(mService.GetDocumentNav(Session, "70"), "SECID"));
            Assert.Contains("<fileName>EL2.xml</fileName>", mService.GetSection(Session, "H2"));
        }

        [Fact]
        public void MaintenanceGetNavigatorGivesTheDocumentsAndTheWsmMaintenanceDocuments()
        {
            // With no vehicle selected, both maintenance documents are listed together with the
            // WSM document from TIL_MAI.
            string nav = new MAMaintenanceService().GetNavigator(Session);
            Assert.StartsWith("<MAI><Navigator>", nav);
            Assert.Contains("<heading>Service 1</heading>", nav);
            Assert.Contains("<heading>Service DC16</heading>", nav);
            Assert.Contains("<DocId>WSM70</DocId>", nav);
        }

        [Fact]
        public void MaintenanceGetSectionGivesTheDocumentWithItsActivities()
        {
            string document = new MAMaintenanceService().GetSection(Session, "71");
            Assert.StartsWith("<CompleteDocument><DocumentList>", document);
            // All three activities of document 71 in order; the '@' in 'Byt olja@2 h' becomes a
            // dotted leader before '2 h'.
            Assert.Equal("Byt olja ............... 2 h Byt insprutare Kontrollera DC13", TestInstall.Found(document, "description"));
            Assert.Contains("<heading>Motor</heading>", document);
            // Level S2 of component 1 supplies the second-level heading 'Utokad'.
            Assert.Contains("<L2Heading>Utokad</L2Heading>", document);
        }

        [Fact]
        public void MaintenanceOfTheSelectedVehicleKeepsWhatItsEquipmentHolds()
        {
            MAMaintenanceService maintenance = new MAMaintenanceService();
            // With 284=B, document 72 and activity 712 (284=C) drop, while 713 stays through its
            // 284=B alternative.
            TestInstall.UseChassi("7890123", "");
            Assert.DoesNotContain("Service DC16", maintenance.GetNavigator(Session));
            Assert.Equal("Byt olja ............... 2 h Kontrollera DC13", TestInstall.Found(maintenance.GetSection(Session, "71"), "description"));

            // With 284=C, 712 comes in and 713 drops: 284=B!1=F fails, because this vehicle has
            // 284=C and 1=A.
            TestInstall.UseChassi("8901234", "");
            Assert.Contains("Service DC16", maintenance.GetNavigator(Session));
            Assert.Equal("Byt olja ............... 2 h Byt insprutare", TestInstall.Found(maintenance.GetSection(Session, "71"), "description"));
        }
    }
}
