/*
 * Tests the parts service over a small catalogue in main groups 5, 50 and 51. It runs first with
 * no vehicle chosen and then with each of two vehicles, whose equipment, chassis number and ECO
 * value cut sections and rows. The static constructor fills three shared databases once. Each test
 * logs in again in Swedish and Dispose resets the vehicle, so no test depends on another's choice.
 * Section 50-10-1 carries most cases: two Swedish headings, four footnote types, and five rows
 * with tags, limits, an exchange, an MP part and a TI link.
 */
using System;
using MultiServer;
using Xunit;

namespace MultiTests
{
    /// <summary>
    /// A small parts catalogue of main groups 50 and 51, and two vehicles that it is cut for.
    /// </summary>
    public class PartsServiceTests : IDisposable
    {
        private const string Session = "CdSessionId";
        private readonly PartsService mService;

        static PartsServiceTests()
        {
            // The PC filter trie maps each section key to a condition after a tab: 50100001 needs
            // 1=A, 50100002 needs 284=C, and the rest need none. Catalogue 1050 leaves out 50-12-1
            // and all of main group 5. ECO 12 excludes row 5 of 50-10-1 and the whole of 51-20-1.
            // RADAB replacements form a chain from 5011111 to 5011114 and a loop of three parts
            // from 5021111, while the GLASS tables hold another sell list and replacement.
            TestInstall.Execute(TestInstall.Catalog,
                "INSERT INTO SACS_SECTION (MAINGROUP_NR, SUBGROUP_NR, SECTION_NR, VARIANT, PICT, SLIM1) VALUES (50, 10, 1, 'DC13', '50100001.tif', NULL)",
                "INSERT INTO SACS_SECTION (MAINGROUP_NR, SUBGROUP_NR, SECTION_NR, VARIANT, PICT, SLIM1) VALUES (50, 10, 2, 'DC16', '50100002.tif', NULL)",
                "INSERT INTO SACS_SECTION (MAINGROUP_NR, SUBGROUP_NR, SECTION_NR, VARIANT, PICT, SLIM1) VALUES (50, 11, 1, NULL, '50110001.tif', 'CH 3000000-3999999 SSS')",
                "INSERT INTO SACS_SECTION (MAINGROUP_NR, SUBGROUP_NR, SECTION_NR, VARIANT, PICT, SLIM1) VALUES (50, 12, 1, NULL, '50120001.tif', NULL)",
                "INSERT INTO SACS_SECTION (MAINGROUP_NR, SUBGROUP_NR, SECTION_NR, VARIANT, PICT, SLIM1) VALUES (51, 20, 1, NULL, '51200001.tif', NULL)",
                "INSERT INTO SACS_SECTION (MAINGROUP_NR, SUBGROUP_NR, SECTION_NR, VARIANT, PICT, SLIM1) VALUES (5, 30, 1, NULL, '05300001.tif', NULL)",
                "INSERT INTO SACS_SECTION_HEADING VALUES (50, 10, 1, 'SV-SE', 'Motorblock'), (50, 10, 1, 'SV-SE', 'Vevhus'), (50, 10, 2, 'SV-SE', 'Motorblock DC16'),"
                + " (50, 11, 1, 'SV-SE', 'Topplock'), (51, 20, 1, 'SV-SE', 'Koppling'), (5, 30, 1, 'SV-SE', 'Bromsar'), (50, 10, 1, 'EN-GB', 'Engine block')",
                "INSERT INTO SACS_SECTION_ROW (MAINGROUP_NR, SUBGROUP_NR, SECTION_NR, SECTION_ROW_NR, PART_NR, COMPONENT_CODE, QUANT_A, MultiTagg, LIMIT_STRING, SR_LIM1) VALUES"
                + " (50, 10, 1, 1, '5011111', 'EB01', 1, NULL, NULL, NULL), (50, 10, 1, 2, '5022222', 'EB02', 2.5, '284=B', 'FPC-1=A', NULL),"
                + " (50, 10, 1, 3, '5033333', 'EB03', 1, '284=C', NULL, NULL), (50, 10, 1, 4, '5044444', 'EB04', 1, NULL, NULL, 'CH 4000000-4999999 SSS'),"
                + " (50, 10, 1, 5, '5055555', 'EB05', 1, NULL, NULL, NULL), (50, 10, 2, 1, '5033333', 'EB03', 1, NULL, NULL, NULL),"
                + " (50, 11, 1, 1, '5011111', 'TL01', 6, NULL, NULL, NULL), (50, 12, 1, 1, '5077777', 'XX01', 1, NULL, NULL, NULL),"
                + " (51, 20, 1, 1, '5066666', 'KL01', 1, NULL, NULL, NULL)",
                "INSERT INTO SACS_PART_DESCRIPTION VALUES ('5011111', 'SV-SE', 'Skruv'), ('5022222', 'SV-SE', 'Packning'), ('5033333', 'SV-SE', 'Packning DC16'),"
                + " ('5044444', 'SV-SE', 'Plugg'), ('5055555', 'SV-SE', 'Bricka'), ('5066666', 'SV-SE', 'Lamell'), ('5077777', 'SV-SE', 'Hylsa'), ('5011111', 'EN-GB', 'Screw')",
                "INSERT INTO SACS_FOOTNOTE VALUES ('N', 50, 10, 1, NULL, NULL, 'SV-SE', 'Se även topplock'), ('S', 50, 10, 1, NULL, NULL, 'SV-SE', 'Dra åt med 50 Nm'),"
                + " ('C', 50, 10, 1, NULL, 'A', 'SV-SE', 'Per motor'), ('R', 50, 10, 1, 1, NULL, 'SV-SE', 'Byt alltid'), ('R', 50, 10, 1, 1, NULL, 'EN-GB', 'Always replace')",
                "INSERT INTO SACS_CATALOGUE_SECTION VALUES (1050, 50, 10, 1), (1050, 50, 10, 2), (1050, 50, 11, 1), (1050, 51, 20, 1)",
                "INSERT INTO SACS_ECO_EXCLUDE VALUES (12, 50, 10, 1, 5), (12, 51, 20, 1, NULL)",
                "INSERT INTO SACS_EXCHANGE VALUES ('5022222', 'EX-22'), ('5022222', 'EX-23')",
                "INSERT INTO MP_PARTS VALUES (50, 10, 1, 50, 10, 1, 1, '1')",
                "INSERT INTO TIL_Document VALUES ('TI50', 'TI-24-0050', 'Oil change', NULL, NULL)",
                "INSERT INTO TIL_TI VALUES ('TI50', 50, 10, 'T', 4)",
                "INSERT INTO TIL_FILE VALUES ('TI50', 'EN-GB', 'TI/en-gb/', 'TI50_en-gb.pdf')",
                "INSERT INTO SACS_TI_IDENTS VALUES (50, 10, 1, 1, 'TI50')",
                "INSERT INTO RADAB_SELL_PARTS VALUES ('5011111'), ('5022222'), ('5011113')",
                "INSERT INTO GLASS_SELL_PARTS VALUES ('5033333'), ('5099999')",
                "INSERT INTO RADAB_REPLACEMENT VALUES (5011111, 5011112, '*', '1', NULL, '1', 'SKRUV'), (5011112, 5011113, '*', '1', 'Ny gänga', '1', 'SKRUV'),"
                + " (5011113, 5011114, NULL, '2', NULL, '1', 'SKRUV'), (5021111, 5021112, '*', '1', NULL, '1', 'A'), (5021112, 5021113, '*', '1', NULL, '1', 'B'),"
                + " (5021113, 5021111, '*', '1', NULL, '1', 'C')",
                "INSERT INTO GLASS_REPLACEMENT VALUES (5011111, 5099999, NULL, '1', NULL, '1', 'SCREW')",
                "INSERT INTO Multi_Filter_Trie VALUES ('PC', 50, NULL, CAST('50100001' || char(9) || '1=A' || char(10) || '50100002' || char(9) || '284=C' || char(10)"
                + " || '50110001' || char(9) || char(10) || '50120001' || char(9) AS BLOB)), ('PC', 51, NULL, CAST('51200001' || char(9) AS BLOB))");
            // 3456789 has ECO 12 and 284=B, while 4567890 has no ECO and 284=C. The two chassis
            // numbers fall in different serial ranges of the section and row limits.
            TestInstall.Execute(TestInstall.Vehicles,
                "INSERT INTO CHIN_VEHICLE (CHASSISNO, PRD_CLS, DEV_STAGE, PRU, HDL_ECONO, EQUIPMENT_STR) VALUES (3456789, 'T', '4', 'SSS', '12', '1=A&1323=D&284=B')",
                "INSERT INTO CHIN_VEHICLE (CHASSISNO, PRD_CLS, DEV_STAGE, PRU, HDL_ECONO, EQUIPMENT_STR) VALUES (4567890, 'T', '4', 'SSS', NULL, '1=A&1323=D&284=C')");
            // Row 2's limit string FPC-1=A names the variant given here, and vehicle 3456789 keeps
            // row 2.
            TestInstall.Execute(TestInstall.Chassi,
                "INSERT INTO CHIN_VARIANT VALUES ('4', 'T', 'SV-SE', 'FPC-1', 'A', '00', 'Produktklass', 'Lastbil', 'N', NULL, NULL)");
        }

        public PartsServiceTests()
        {
            new UserService().Login("user", "secret", "sv-se");
            mService = new PartsService();
        }

        /// <summary>
        /// xUnit calls Dispose after each test. The empty chassis resets the vehicle chosen by
        /// TestInstall.UseChassi, so later tests see the uncut catalogue.
        /// </summary>
        public void Dispose()
        {
            new ChassiService().useChassi(Session, "true", "");
        }


        [Fact]
        public void GetMaingroupNavGivesTheSectionsWithHeadingsAndFootnotes()
        {
            string nav = mService.GetMaingroupNav(Session, "50");
            Assert.StartsWith("<MGRPNAV><Navigator>", nav);
            // Found gathers a tag's values separated by spaces. With no vehicle, all four sections
            // of main group 50 are listed.
            Assert.Equal("10 10 11 12 10", TestInstall.Found(nav, "SGRP"));
            // The two Swedish headings of one section are joined with a comma, and the English
            // heading is not used.
            Assert.Contains("<SHTEXT>Motorblock, Vevhus</SHTEXT>", nav);
            // The N footnote shows in the navigation, while the section below lists only its S, C
            // and R notes.
            Assert.Contains("<Footnote_Text>Se även topplock</Footnote_Text>", nav);

            // the headings of a main group asked for without its leading zero
            Assert.Contains("<SHTEXT>Bromsar</SHTEXT>", mService.GetMaingroupNav(Session, "5"));
        }

        [Fact]
        public void GetPartSectionGivesTheSectionWithItsRowsNotesPackagesAndDocuments()
        {
            string section = mService.GetPartSection(Session, "50", "10", "1");
            Assert.StartsWith("<SECTIONS><S><MGRP>50</MGRP><SGRP>10</SGRP><SECID>1</SECID><VARIANT>DC13</VARIANT><PICT>50100001.tif</PICT>", section);
            Assert.Contains("<SHTEXT>Motorblock, Vevhus</SHTEXT>", section);
            Assert.Contains("<Footnote_Text>Dra åt med 50 Nm</Footnote_Text>", section);
            // The C footnote is bound to column A, which gives this column name.
            Assert.Contains("<Column_Name>A</Column_Name>", section);
            Assert.Equal("EB01 EB02 EB03 EB04 EB05", TestInstall.Found(section, "COMPONENT_CODE"));
            // Row 1's part 5011111 is superseded by 5011112 in the RADAB replacement table.
            Assert.Contains("<SUPERSESSION_NR>5011112</SUPERSESSION_NR>", section);
            Assert.Contains("<QUANT_A>2.5</QUANT_A>", section);
            // Only 5011111 and 5022222 are in RADAB_SELL_PARTS; 5033333 is a GLASS sell part and
            // is left out for this login.
            Assert.Equal("5011111 5022222", TestInstall.Found(section, "SELL_PARTNO"));
            // The two exchange ids of 5022222 are joined with @, in the reverse of their insertion
            // order.
            Assert.Contains("<ExchangeIdList>EX-23@EX-22</ExchangeIdList>", section);
            // Only Swedish footnotes are used, so row 1 shows its Swedish note and not the English
            // one.
            Assert.Equal("Dra åt med 50 Nm Per motor Byt alltid", TestInstall.Found(section, "Footnote_Text"));
            Assert.Contains("<MP_ID>1</MP_ID>", section);
            // Row 1 links to TI50, which has only an English file.
            Assert.Contains("<ENG_File>TI50_en-gb.pdf</ENG_File>", section);

            ACdException e = Assert.Throws<ACdException>(() => mService.GetPartSection(Session, "50", "10", ""));
            // An empty section id raises ACdException naming the empty parameter.
            Assert.Contains("Empty parameter found", e.ToString());
        }

        [Fact]
        public void GetPartDescriptionsGivesTheDescriptionAndSellPartOfEachPart()
        {
            // Part numbers are separated by @, with a trailing @. Only 5011111 has a RADAB sell
            // part.
            string parts = mService.GetPartDescriptions(Session, "5011111@5033333@");
            Assert.Equal("Skruv Packning DC16", TestInstall.Found(parts, "Description"));
            Assert.Equal("5011111", TestInstall.Found(parts, "SELL_PARTNO"));
        }

        [Fact]
        public void SearchPartNoInSectionFindsTheSectionsOfThePart()
        {
            string found = mService.SearchPartNoInSection(Session, "5011111", "");
            // With no main group, every section holding the part is found: 50-10-1 and 50-11-1.
            Assert.Equal("10 11", TestInstall.Found(found, "SGRP"));
            Assert.Contains("<SHTEXT>Topplock</SHTEXT>", found);
            Assert.Equal("10 10", TestInstall.Found(mService.SearchPartNoInSection(Session, "5033333", "50"), "SGRP"));

            ASoapException e = Assert.Throws<ASoapException>(() => mService.SearchPartNoInSection(Session, "5011111", "51"));
            Assert.Equal(1002, e.Code);
            // A main group without the part gives code 1002, and the message names both part and
            // group.
            Assert.Equal("Not found: 5011111 in maingroup 51", e.Message);
        }

        [Fact]
        public void SearchPartDescInSectionTakesAWildcardAtEitherEnd()
        {
            string found = mService.SearchPartDescInSection(Session, "Pack*", "50");
            // Three rows match Pack*, but results come per section: 50-10-1 with rows 2 and 3 in
            // SR_NUM_ARRAY, and 50-10-2.
            Assert.Equal("50 50", TestInstall.Found(found, "MGRP"));
            Assert.Contains("<SR_NUM_ARRAY>2;3</SR_NUM_ARRAY>", found);
            // A leading wildcard matches only 'Packning DC16', whose part is in two sections.
            Assert.Equal("5033333 5033333", TestInstall.Found(mService.SearchPartDescInSection(Session, "*DC16", ""), "PART_NR"));
            // Without a wildcard, 'Pack' is not taken as a prefix and matches no description.
            Assert.Throws<ASoapException>(() => mService.SearchPartDescInSection(Session, "Pack", "50"));
        }

        [Fact]
        public void SearchCompCodeInSectionFindsTheRowsOfTheCode()
        {
            Assert.Equal("5066666", TestInstall.Found(mService.SearchCompCodeInSection(Session, "KL01", ""), "PART_NR"));
            // KL01 is only in main group 51, so limiting the search to 50 finds nothing and
            // throws.
            Assert.Throws<ASoapException>(() => mService.SearchCompCodeInSection(Session, "KL01", "50"));
        }

        [Fact]
        public void SearchSystemNameInSectionFindsTheSectionsByHeading()
        {
            // Heading search matches inside words with no wildcard, so 'block' finds Motorblock
            // and Motorblock DC16.
            string found = mService.SearchSystemNameInSection(Session, "block", "50");
            Assert.Equal("1 2", TestInstall.Found(found, "SECID"));
            Assert.Equal("51", TestInstall.Found(mService.SearchSystemNameInSection(Session, "Koppl", ""), "MGRP"));
            Assert.Throws<ASoapException>(() => mService.SearchSystemNameInSection(Session, "block", "51"));
        }

        [Fact]
        public void GetReplacementsTreeFollowsEveryStarCodeAndTheMarketsTables()
        {
            string tree = mService.GetReplacementsTree(Session, "5011111");
            Assert.Contains("<root><CHILD><superSeededByPartNo>5011112</superSeededByPartNo><supersessionCode>*</supersessionCode>", tree);
            // 5011113 is a sell part, so SELL repeats it. Its successor 5011114 has no
            // supersession code and a quantity of 2, yet still shows as a nested child.
            Assert.Contains("<CHILD><superSeededByPartNo>5011113</superSeededByPartNo><supersessionCode>*</supersessionCode><quant>1</quant><remark>Ny gänga</remark>"
                + "<partDescription>SKRUV</partDescription><SELL>5011113</SELL><CHILD><superSeededByPartNo>5011114</superSeededByPartNo><quant>2</quant>", tree);
            // three parts that supersede each other in a loop
            Assert.Contains("Unvalid reference for partno: 5021111", Assert.Throws<ACdException>(() => mService.GetReplacementsTree(Session, "5021111")).ToString());

            // A login with the @SLA suffix switches to the GLASS tables. The tree then holds one
            // replacement, 5099999, with no code, and 5033333 becomes the section's only sell
            // part.
            new UserService().Login("user", "secret", "sv-se@SLA");
            Assert.Contains("<root><CHILD><superSeededByPartNo>5099999</superSeededByPartNo><quant>1</quant><partDescription>SCREW</partDescription><SELL>5099999</SELL></CHILD></root>",
                mService.GetReplacementsTree(Session, "5011111"));
            Assert.Equal("5033333", TestInstall.Found(mService.GetPartSection(Session, "50", "10", "1"), "SELL_PARTNO"));
        }

        [Fact]
        public void TheSelectedVehicleCutsSectionsAndRows()
        {
            // trie 284=C, catalogue (50120001 is in none), serial limits of 50110001, ECO 12 excludes 51200001 and row 5
            TestInstall.UseChassi("3456789", "1050");
            // For vehicle 3456789, 50-10-1 passes 1=A and 50-10-2 fails 284=C. 50-11-1 stays
            // because 3456789 lies in 3000000-3999999, and 50-12-1 is not in catalogue 1050.
            Assert.Equal("10 11 10", TestInstall.Found(mService.GetMaingroupNav(Session, "50"), "SGRP"));
            // ECO 12 removes 51-20-1, the only section of main group 51.
            Assert.DoesNotContain("<Section>", mService.GetMaingroupNav(Session, "51"));
            // row tags 284=B and 284=C, the serial limits of row 4 and the ECO exclusion of row 5
            Assert.Equal("EB01 EB02", TestInstall.Found(mService.GetPartSection(Session, "50", "10", "1"), "COMPONENT_CODE"));
            // Search results follow the same vehicle cuts as the section itself.
            Assert.Equal("1 1", TestInstall.Found(mService.SearchPartDescInSection(Session, "*", "50"), "SECTION_ROW_NR"));
            // KL01 is only in 51-20-1, which ECO 12 excludes, so the search throws.
            Assert.Throws<ASoapException>(() => mService.SearchCompCodeInSection(Session, "KL01", ""));

            TestInstall.UseChassi("4567890", "1050");
            // Vehicle 4567890 turns the cuts around. 50-10-2 passes 284=C, 50-11-1 falls outside
            // its serial range, and with no ECO main group 51 stays.
            Assert.Equal("10 10 10", TestInstall.Found(mService.GetMaingroupNav(Session, "50"), "SGRP"));
            Assert.Contains("<Section>", mService.GetMaingroupNav(Session, "51"));
            // EB02 fails 284=B and EB03 passes 284=C. EB04 lies inside 4000000-4999999, and with
            // no ECO value, EB05 is not excluded.
            Assert.Equal("EB01 EB03 EB04 EB05", TestInstall.Found(mService.GetPartSection(Session, "50", "10", "1"), "COMPONENT_CODE"));
            // Bromsar also contains 'o' but lies in main group 5, which catalogue 1050 leaves out.
            // Topplock is cut by its serial range.
            Assert.Equal("50 50 51", TestInstall.Found(mService.SearchSystemNameInSection(Session, "o", ""), "MGRP"));
        }
    }
}
