/*
 * Exercises the standard-times and menu-pricing services against fixed rows that the static
 * constructor writes once into the temporary catalogue, vehicle and chassis databases. xUnit
 * creates a new instance per test, so each test logs in again and gets fresh services, and Dispose
 * runs after each test on the one shared session id. Tests that expect unfiltered results depend
 * on that reset, because other tests select a vehicle with TestInstall.UseChassi. Assertions go
 * through TestInstall.Found, which joins element texts with spaces, so an expected value like "1.5
 * 0.7 2" checks both the values and their order.
 */
using System;
using MultiServer;
using Xunit;

namespace MultiTests
{
    /// <summary>
    /// Standard times of main groups 60 and 61, menu-pricing packages of main group 60, and two vehicles.
    /// </summary>
    public class StandardTimesServiceTests : IDisposable
    {
        private const string Session = "CdSessionId";
        private readonly StandardTimesService mService;
        private readonly MenuPricingService mMenuPricing;

        static StandardTimesServiceTests()
        {
            // Rows 601 and 602 are two variants of time 60-10-1 whose SERIAL_NR_LIMIT1 ranges
            // cover different chassis numbers. Rows 621 and 622 are two rows of one time in main
            // group 62 with no component code (STD_ID NULL).
            string times = "INSERT INTO STAM_STDTIMES (STIMID, MAINGROUP_NR, SUBGROUP_NR, TIME_NR, [POSITION], TYPE, SERIE, CHECKNO, VAR, STANDARDTIME, DESC_ID, WO_ID, STD_ID, SERIAL_NR_LIMIT1) VALUES ";
            // Touching TestInstall.Catalog runs TestInstall's static constructor first, so the
            // schema exists before these rows are inserted.
            TestInstall.Execute(TestInstall.Catalog,
                times + "(601, 60, 10, 1, 1, 'A', 'D', 'C1', '1', 1.5, 6000, 6100, 6200, 'CH 5000000-5999999 SSS')",
                times + "(602, 60, 10, 1, 1, 'A', 'D', 'C1', '2', 1.8, 6000, 6100, 6200, 'CH 6000000-6999999 SSS')",
                times + "(603, 60, 10, 2, 2, 'A', 'D', 'C2', '1', 0.7, 6001, 6101, 6201, NULL)",
                times + "(604, 60, 11, 1, 1, 'B', 'D', 'C3', '1', 2.0, 6001, 6101, 6201, NULL)",
                times + "(605, 61, 20, 1, 1, 'A', 'D', 'C4', '1', 3.0, 6002, 6102, 6202, NULL)",
                times + "(621, 62, 10, 1, 1, 'A', 'D', 'C5', '1', 1.0, 6003, 6103, NULL, NULL), (622, 62, 10, 1, 1, 'A', 'D', 'C5', '2', 1.2, 6003, 6103, NULL, NULL)",
                "INSERT INTO STAM_TEXT VALUES (6003, 'SV-SE', 'Byta hyttfjadring'), (6103, 'SV-SE', 'Hytt')",
                "INSERT INTO STAM_TEXT VALUES (6000, 'SV-SE', 'Byta motorolja'), (6001, 'SV-SE', 'Byta insprutare'), (6002, 'SV-SE', 'Justera koppling'),"
                + " (6100, 'SV-SE', 'Motor'), (6101, 'SV-SE', 'Insprutning'), (6102, 'SV-SE', 'Koppling'),"
                + " (6200, 'SV-SE', 'E12 Motorsmorjning'), (6201, 'SV-SE', 'E15 Bransle'), (6202, 'SV-SE', 'Ett kopplingsbyte')",
                "INSERT INTO STAM_RELATED VALUES (60, 10, 1, 60, 10, 2), (60, 10, 1, 61, 20, 1)",
                "INSERT INTO MP_PACKAGE VALUES (60, 10, 1, 'SV-SE', 'Service A'), (60, 10, 2, 'SV-SE', 'Service B')",
                "INSERT INTO MP_TIMES VALUES (60, 10, 1, 60, 10, 1), (60, 10, 2, 60, 10, 2)",
                "INSERT INTO SACS_SECTION (MAINGROUP_NR, SUBGROUP_NR, SECTION_NR) VALUES (60, 30, 1)",
                "INSERT INTO SACS_SECTION_ROW (MAINGROUP_NR, SUBGROUP_NR, SECTION_NR, SECTION_ROW_NR, PART_NR, QUANT_A, MultiTagg) VALUES"
                + " (60, 30, 1, 1, '6011111', 1, NULL), (60, 30, 1, 2, '6022222', 2, '284=B'), (60, 30, 1, 3, '6033333', 1, '284=C')",
                "INSERT INTO SACS_SECTION_ROW (MAINGROUP_NR, SUBGROUP_NR, SECTION_NR, SECTION_ROW_NR, PART_NR, QUANT_B) VALUES (60, 30, 1, 4, '6044444', 3)",
                "INSERT INTO SACS_PART_DESCRIPTION VALUES ('6011111', 'SV-SE', 'Skruv'), ('6022222', 'SV-SE', 'Oljefilter'), ('6033333', 'SV-SE', 'Packning'), ('6044444', 'SV-SE', 'Mutter')",
                "INSERT INTO MP_PARTS VALUES (60, 10, 1, 60, 30, 1, 1, NULL), (60, 10, 1, 60, 30, 1, 2, NULL), (60, 10, 2, 60, 30, 1, 3, '1'), (60, 10, 2, 60, 30, 1, 4, NULL)",
                "INSERT INTO RADAB_SELL_PARTS VALUES ('6011111'), ('6022222')",
                "INSERT INTO GLASS_SELL_PARTS VALUES ('6033333'), ('6044444')",
                "INSERT INTO SACS_ECO_EXCLUDE VALUES (13, 60, 30, 1, 1)",
                "INSERT INTO Multi_Filter_Trie VALUES ('ST', 60, NULL, CAST('60100001' || char(9) || '1=A' || char(10) || '60100002' || char(9) || '284=C' || char(10) || '60110001' || char(9) AS BLOB)),"
                + " ('ST', 61, NULL, CAST('61200001' || char(9) AS BLOB)), ('MP', 60, NULL, CAST('60100001' || char(9) || char(10) || '60100002' || char(9) || '284=C' AS BLOB)),"
                + " ('PC', 60, NULL, CAST('60300001' || char(9) AS BLOB)), ('ST', 62, NULL, CAST('62100001' || char(9) AS BLOB))");
            // The two vehicles differ in option 284 (B or C) and in HDL_ECONO. 5678901 falls in
            // row 601's serial range, 6789012 falls in row 602's, and only the first carries ECO
            // 13, which SACS_ECO_EXCLUDE matches.
            TestInstall.Execute(TestInstall.Vehicles,
                "INSERT INTO CHIN_VEHICLE (CHASSISNO, PRD_CLS, DEV_STAGE, PRU, HDL_ECONO, EQUIPMENT_STR) VALUES (5678901, 'T', '4', 'SSS', '13', '1=A&1323=D&284=B')",
                "INSERT INTO CHIN_VEHICLE (CHASSISNO, PRD_CLS, DEV_STAGE, PRU, HDL_ECONO, EQUIPMENT_STR) VALUES (6789012, 'T', '4', 'SSS', NULL, '1=A&1323=D&284=C')");
            TestInstall.Execute(TestInstall.Chassi,
                "INSERT INTO CHIN_VARIANT VALUES ('4', 'T', 'SV-SE', 'FPC-1323', 'D', '00', 'Serie', '4', 'N', NULL, NULL)");
        }

        public StandardTimesServiceTests()
        {
            new UserService().Login("user", "secret", "sv-se");
            mService = new StandardTimesService();
            mMenuPricing = new MenuPricingService();
        }

        public void Dispose()
        {
            // Runs after every test; it is UseChassi's useChassi call with "true" instead of
            // "false" and no GetChassi, so the next test does not inherit this test's vehicle.
            new ChassiService().useChassi(Session, "true", "");
        }


        [Fact]
        public void GetStandardTimesNavGivesEachTimeOnce()
        {
            // Time 60-10-1 has two variant rows but is listed once, with row 601's 1.5; then come
            // 60-10-2 (0.7) and 60-11-1 (2.0, printed as 2).
            string nav = mService.GetStandardTimesNav(Session, "60");
            Assert.Equal("1 2 1", TestInstall.Found(nav, "TIMENO"));
            Assert.Equal("1.5 0.7 2", TestInstall.Found(nav, "STANDARDTIME"));
            Assert.Contains("<WORKDESC>Byta motorolja</WORKDESC>", nav);
        }

        [Fact]
        public void GetStandardTimeGivesTheTimeWithItsRelatedTimesAndPackages()
        {
            string time = mService.GetStandardTime(Session, "60", "10", "1", "true");
            Assert.StartsWith("<ST><S><MGRP>60</MGRP><SGRP>10</SGRP><TIMENO>1</TIMENO>", time);
            Assert.Contains("<WO>Motor</WO>", time);
            // Related times come from STAM_RELATED, where 60-10-1 links to 60-10-2 and 61-20-1,
            // giving subgroups 10 and 20.
            Assert.Equal("10 20", TestInstall.Found(time, "RE_SUBGROUP_NR"));
            // The package comes through MP_TIMES, which maps package 60-10-1 to time 60-10-1, and
            // its text comes from MP_PACKAGE.
            Assert.Contains("<RELMP><MP_MAINGRPNO>60</MP_MAINGRPNO><MP_SUBGRPNO>10</MP_SUBGRPNO><MP_ID>1</MP_ID><MP_TEXT>Service A</MP_TEXT></RELMP>", time);
            // An unknown time number gives an empty string here rather than the exception
            // SearchByOperationCode throws.
            Assert.Equal("", mService.GetStandardTime(Session, "60", "10", "9", "true"));
        }

        [Fact]
        public void GetStandardTimesGivesAListOfTimesOfEqualLists()
        {
            // The three lists are split on ';' and paired by position: 60-10-1 gives 1.5 and
            // 61-20-1 gives 3.
            Assert.Equal("1.5 3", TestInstall.Found(mService.GetStandardTimes(Session, "60;61", "10;20", "1;1"), "STANDARDTIME"));
            // Lists of unequal length give an empty LIST element, not an error.
            Assert.Equal("<LIST/>", mService.GetStandardTimes(Session, "60;61", "10", "1;1"));
        }

        [Fact]
        public void SearchByOperationCodeFindsTheTimeOrSaysNotFound()
        {
            Assert.Equal("C2", TestInstall.Found(mService.SearchByOperationCode(Session, "60", "10", "2"), "CHECKNO"));
            ASoapException e = Assert.Throws<ASoapException>(() => mService.SearchByOperationCode(Session, "60", "10", "9"));
            Assert.Equal(1002, e.Code);
            // The message joins main and subgroup without a separator: 60 and 10 become 6010,
            // followed by a space and the time number.
            Assert.Equal("Not found: 6010 9", e.Message);
        }

        [Fact]
        public void SearchByCompCodeFindsTimesWhoseCodeBegins()
        {
            // A trailing * matches by prefix: E12 appears once, because rows 601 and 602 fold into
            // one time, and E15 appears twice, because rows 603 and 604 share STD_ID 6201.
            Assert.Equal("E12 Motorsmorjning E15 Bransle E15 Bransle", TestInstall.Found(mService.SearchByCompCode(Session, "E1*", ""), "STD"));
            // Without a * the code still matches by prefix, and the second argument limits the
            // search to main group 60.
            Assert.Equal("E15 Bransle E15 Bransle", TestInstall.Found(mService.SearchByCompCode(Session, "E15", "60"), "STD"));
            // a text that is not a component code
            ASoapException e = Assert.Throws<ASoapException>(() => mService.SearchByCompCode(Session, "Ett", ""));
            // The message shows the pattern as searched, with % appended to the text.
            Assert.Equal("Not found: Ett%", e.Message);
        }

        [Fact]
        public void SearchByWorkObjectFindsTheTimesOfTheObject()
        {
            // Mot* becomes Mot% and matches work object text Motor (WO_ID 6100), which only main
            // group 60 uses, so limiting the search to 61 finds nothing.
            Assert.Equal("60", TestInstall.Found(mService.SearchByWorkObject(Session, "Mot*", ""), "MGRP"));
            ASoapException e = Assert.Throws<ASoapException>(() => mService.SearchByWorkObject(Session, "Mot*", "61"));
            Assert.Equal("Not found: Mot% in maingroup 61", e.Message);
        }

        [Fact]
        public void TheSelectedVehicleGetsTheTimesOfItsEquipmentAndSerialNumber()
        {
            // 284=B, chassis in the limits of the first row of time 1
            TestInstall.UseChassi("5678901", "");
            // For 5678901 only row 601's 1.5 remains: row 602 is outside its serial range, and
            // times 60-10-2 and 60-11-1 drop out for this vehicle.
            Assert.Equal("1.5", TestInstall.Found(mService.GetStandardTimesNav(Session, "60"), "STANDARDTIME"));
            string time = mService.GetStandardTime(Session, "60", "10", "1", "true");
            // Related time 60-10-2 drops out with the vehicle, leaving subgroup 20 of 61-20-1.
            Assert.Equal("20", TestInstall.Found(time, "RE_SUBGROUP_NR"));
            Assert.Equal("1", TestInstall.Found(time, "MP_ID"));
            // With "true" the filtered-out time 60-11-1 gives an empty string, while "false" on
            // the next line still returns it.
            Assert.Equal("", mService.GetStandardTime(Session, "60", "11", "1", "true"));
            Assert.Contains("C3", mService.GetStandardTime(Session, "60", "11", "1", "false"));
            // a time of two rows once
            Assert.Equal("1", TestInstall.Found(mService.SearchByWorkObject(Session, "Hytt", ""), "TIMENO"));

            // 284=C, chassis in the limits of the second row of time 1 only
            TestInstall.UseChassi("6789012", "");
            // For 6789012 row 602's 1.8 replaces 1.5 and time 60-10-2 comes back; the three search
            // methods below give the same selection.
            Assert.Equal("1.8 0.7", TestInstall.Found(mService.GetStandardTimesNav(Session, "60"), "STANDARDTIME"));
            Assert.Equal("1.8", TestInstall.Found(mService.SearchByOperationCode(Session, "60", "10", "1"), "STANDARDTIME"));
            Assert.Equal("1.8 0.7", TestInstall.Found(mService.SearchByCompCode(Session, "E1", "60"), "STANDARDTIME"));
            Assert.Equal("1.8", TestInstall.Found(mService.SearchByWorkObject(Session, "Motor", ""), "STANDARDTIME"));
        }

        [Fact]
        public void GetMenuPricingNavGivesThePackagesOfTheMainGroup()
        {
            Assert.Equal("Service A Service B", TestInstall.Found(mMenuPricing.GetMenuPricingNav(Session, "60"), "MP_TEXT"));
            // Main group 61 has no MP_PACKAGE rows, so the navigation is an empty string rather
            // than an empty element.
            Assert.Equal("", mMenuPricing.GetMenuPricingNav(Session, "61"));
        }

        [Fact]
        public void GetSectionGivesThePackageWithThePartsSoldInTheMarketAndItsTimes()
        {
            string package = mMenuPricing.GetSection(Session, "60", "10", "1");
            Assert.StartsWith("<SECTIONS><Section><MGRP>60</MGRP><SGRP>10</SGRP><MPID>1</MPID><MP_TEXT>Service A</MP_TEXT></Section>", package);
            // MP_PARTS gives package 1 section rows 1 and 2, both in RADAB_SELL_PARTS. Its times
            // are both variant rows of 60-10-1, since no vehicle is selected.
            Assert.Equal("Oljefilter Skruv", TestInstall.Found(package, "TEXTVALUE"));
            Assert.Equal("1.5 1.8", TestInstall.Found(package, "STANDARDTIME"));
            // Package 2's parts are only in GLASS_SELL_PARTS, so this login shows no section rows
            // for it.
            Assert.DoesNotContain("<SR>", mMenuPricing.GetSection(Session, "60", "10", "2"));

            // a part whose quantity is only in QUANT_B
            new UserService().Login("user", "secret", "sv-se@SLA");
            package = mMenuPricing.GetSection(Session, "60", "10", "2");
            // After logging in with market SLA the package shows Packning, and row 4, which has
            // only QUANT_B set, reports 3.
            Assert.Contains("<TEXTVALUE>Packning</TEXTVALUE>", package);
            Assert.Equal("3", TestInstall.Found(package, "QUANT_B"));
        }

        [Fact]
        public void ThePackagesOfTheSelectedVehicle()
        {
            // 284=B, ECO 13 excludes the row of part 6011111
            TestInstall.UseChassi("5678901", "");
            // For 5678901 package B drops out. In package A, ECO 13 removes the row of part
            // 6011111 and only time row 601 fits the chassis.
            Assert.Equal("Service A", TestInstall.Found(mMenuPricing.GetMenuPricingNav(Session, "60"), "MP_TEXT"));
            string package = mMenuPricing.GetSection(Session, "60", "10", "1");
            Assert.Equal("Oljefilter", TestInstall.Found(package, "TEXTVALUE"));
            Assert.Equal("1.5", TestInstall.Found(package, "STANDARDTIME"));

            TestInstall.UseChassi("6789012", "");
            Assert.Equal("Service A Service B", TestInstall.Found(mMenuPricing.GetMenuPricingNav(Session, "60"), "MP_TEXT"));
            package = mMenuPricing.GetSection(Session, "60", "10", "1");
            // 6789012 has no HDL_ECONO, so Skruv stays, while Oljefilter's row carries 284=B and
            // drops for this 284=C vehicle.
            Assert.Equal("Skruv", TestInstall.Found(package, "TEXTVALUE"));
            Assert.Equal("1.8", TestInstall.Found(package, "STANDARDTIME"));
        }
    }
}
