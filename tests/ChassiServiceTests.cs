using System;
using MultiServer;
using Xunit;

namespace MultiTests
{
    /// <summary>
    /// Two vehicles and an engine, and the product filter that selecting them sets up.
    /// </summary>
    public class ChassiServiceTests : IDisposable
    {
        private const string Session = "CdSessionId";
        private readonly ChassiService mService;

        static ChassiServiceTests()
        {
            // Vehicle 1234567 suppresses variant 376 and has 284=B. 2345678 has 284=C. 3456780
            // names 284=B twice. The VIN variant takes its design from the VEHICLE column VIN.
            TestInstall.Execute(TestInstall.Vehicles,
                "INSERT INTO CHIN_VEHICLE (CHASSISNO, PRD_CLS, DEV_STAGE, PRU, VALID_DATE, CUR_ENG_NO, HDL_ECONO, EQUIPMENT_STR, SUPPRESS_EQUIPMENT_STR, END_WARRANTY, FFU_NO, CUST_EQP_BUS, VIN)"
                + " VALUES (1234567, 'T', '4', 'SSS', '2020-05-01', '5012345', '12', '1=A&1323=D&284=B', '376', '20251231', '4711', 'ZZC-1', 'YS2T1234567')",
                "INSERT INTO CHIN_VEHICLE (CHASSISNO, PRD_CLS, DEV_STAGE, PRU, CUR_ENG_NO, EQUIPMENT_STR, FFU_NO)"
                + " VALUES (2345678, 'T', '4', 'SSS', '5099999', '1=A&1323=D&284=C', '4712')",
                "INSERT INTO CHIN_VEHICLE (CHASSISNO, PRD_CLS, DEV_STAGE, PRU, EQUIPMENT_STR) VALUES (3456780, 'T', '4', 'SSS', '1=A&284=B&284=B')");
            TestInstall.Execute(TestInstall.Chassi,
                "INSERT INTO CHIN_LOCAL_MODIFICATION VALUES (1, 1234567, 1, 'Extra tank')",
                "INSERT INTO CHIN_NSV VALUES (1234567, 'NSV 42')",
                "INSERT INTO CHIN_ENGINE_ENDUSER VALUES ('7000001', 'Marine Ltd')",
                "INSERT INTO CHIN_VARIANT VALUES ('4', 'T', 'SV-SE', 'FPC-284', 'B', '01', 'Motor', 'DC13', 'Y', NULL, NULL)",
                "INSERT INTO CHIN_VARIANT VALUES ('4', 'T', 'SV-SE', 'FPC-284', 'C', '01', 'Motor', 'DC16', 'Y', NULL, NULL)",
                "INSERT INTO CHIN_VARIANT VALUES ('4', 'T', 'SV-SE', 'FPC-376', 'A', '16', 'Hytt', 'CR19', 'N', NULL, NULL)",
                "INSERT INTO CHIN_VARIANT VALUES ('4', 'T', 'SV-SE', 'VIN', '', '00', 'VIN-nummer', '', 'N', 'VEHICLE', 'VIN')");
            // Engine 7000001 is of class E and stage 3, while every WSM row below is for class T
            // and stage 4.
            TestInstall.Execute(TestInstall.Engines,
                "INSERT INTO CHIN_ENGINE (ENGINE_NO, DESCR, DEV_STAGE, PRD_CLS, EQUIPMENT_STR) VALUES (7000001, 'DI13 marine', '3', 'E', '1=F&284=A')");
            // Catalogue 1002 carries the hide flag 1, and 1003 has no flag. The trie blob holds
            // one line per document: DocId, tab, condition. NAV3's condition is empty, so any
            // equipment meets it, and only its serial limits 1000000 to 1999999 can drop it. Main
            // group 04 has no trie row.
            TestInstall.Execute(TestInstall.Catalog,
                "INSERT INTO SACS_CATALOGUE VALUES (1001, '4', 'T', 'T-serie 4', 0)",
                "INSERT INTO SACS_CATALOGUE VALUES (1002, '4', 'T', 'Dold', 1)",
                "INSERT INTO SACS_CATALOGUE VALUES (1003, '4', 'T', 'Utan flagga', NULL)",
                "INSERT INTO FPC_VARIANT VALUES ('4', 'T', 'SV-SE', 'FPC-284', 'C', 'Motor DC16')",
                "INSERT INTO FPC_VARIANT VALUES ('4', 'T', 'SV-SE', 'FPC-376', 'A', 'Hytt CR19')",
                "INSERT INTO TIL_FILE VALUES ('4711', 'EN-GB', 'FFU/', '4711_en-gb.pdf')",
                "INSERT INTO TIL_FILE VALUES ('ZZC-1', 'SV-SE', 'ZZC/', 'ZZC-1_sv-se.pdf')",
                "INSERT INTO TIL_Document VALUES ('VAR1', 'FFU-1', 'Retarder', NULL, NULL)",
                "INSERT INTO TIL_FILE VALUES ('VAR1', 'EN-GB', 'FFU/', 'VAR1_en-gb.pdf')",
                "INSERT INTO TIL_VARIANT_TIL_MTRX VALUES (NULL, NULL, 'FPC-284=C', 'VAR1')",
                "INSERT INTO TIL_Document VALUES ('NAV1', 'WSM-03-001', 'For A', NULL, NULL)",
                "INSERT INTO TIL_Document VALUES ('NAV2', 'WSM-03-002', 'For 284 C', NULL, NULL)",
                "INSERT INTO TIL_Document VALUES ('NAV3', 'WSM-03-003', 'Early chassis', NULL, NULL)",
                "INSERT INTO TIL_Document VALUES ('NAV4', 'WSM-04-001', 'Group without trie', NULL, NULL)",
                "INSERT INTO TIL_WSM VALUES ('NAV1', 3, 10, 'T', 4)",
                "INSERT INTO TIL_WSM VALUES ('NAV2', 3, 10, 'T', 4)",
                "INSERT INTO TIL_WSM VALUES ('NAV3', 3, 10, 'T', 4)",
                "INSERT INTO TIL_WSM VALUES ('NAV4', 4, 10, 'T', 4)",
                "INSERT INTO TIL_SERLIM VALUES ('NAV3', 'CH', '1000000', '1999999', 'SSS')",
                "INSERT INTO Multi_Filter_Trie VALUES ('WSM', 3, NULL, CAST('NAV1' || char(9) || '1=A' || char(10) || 'NAV2' || char(9) || '284=C' || char(10) || 'NAV3' || char(9) AS BLOB))");
        }

        public ChassiServiceTests()
        {
            new UserService().Login("user", "secret", "sv-se");
            mService = new ChassiService();
        }

        /// <summary>
        /// The session is shared between tests. "true" with no catalogue lifts the vehicle filter
        /// again, so a selection does not carry into the next test.
        /// </summary>
        public void Dispose()
        {
            mService.useChassi(Session, "true", "");
        }

        /// <summary>
        /// The DocIds of the main group's WSM navigator, compared in these tests as one
        /// space-separated string.
        /// </summary>
        private static string Navigator(string maingroup)
        {
            return TestInstall.Found(new PSDocumentService().GetPSDocumentNav(Session, maingroup, "WSM"), "DocId");
        }

        [Fact]
        public void GetChassiAssemblesTheVehicleWithItsEquipmentNotesAndDocuments()
        {
            string chassi = mService.GetChassi(Session, "1234567");
            Assert.StartsWith("<Chassi><Table><CHASSISNO>1234567</CHASSISNO>", chassi);
            // The Replace drops the SUPPRESS_EQUIPMENT_STR tags, so a match here can only be the
            // raw EQUIPMENT_STR column.
            Assert.DoesNotContain("EQUIPMENT_STR>", chassi.Replace("SUPPRESS_EQUIPMENT_STR>", ""));
            // Stored as 20251231 and given back as a date.
            Assert.Contains("<END_WARRANTY>2025-12-31</END_WARRANTY>", chassi);
            // the vehicle's design of each variant, none of a suppressed one, and vehicle columns as designs
            Assert.Contains("<Design>DC13</Design>", chassi);
            Assert.DoesNotContain("DC16", chassi);
            Assert.DoesNotContain("Hytt", chassi);
            Assert.Contains("<Design>YS2T1234567</Design>", chassi);
            Assert.Contains("<NSVINFO>NSV 42</NSVINFO>", chassi);
            Assert.Contains("<LOC_MOD_TEXT>Extra tank</LOC_MOD_TEXT>", chassi);
            Assert.Contains("<ENG_File>4711_en-gb.pdf</ENG_File>", chassi);
            Assert.Contains("<FileName>ZZC-1_sv-se.pdf</FileName>", chassi);
            // VAR1 needs FPC-284=C, and this vehicle has 284=B.
            Assert.DoesNotContain("VAR1", chassi);
            AMultiSession session = ASession.instance().mMultiSession;
            Assert.Equal("1234567", session.individNo);
            // HDL_ECONO '12' taken as a number.
            Assert.Equal(12, session.ecoNo);
            Assert.Equal("1=A&1323=D&284=B", session.equipmentString);

            // the documents of the variants that the vehicle has
            Assert.Contains("<FFU_DOCID>VAR1</FFU_DOCID>", mService.GetChassi(Session, "2345678"));

            // an equipment code twice
            Assert.Contains("<Design>DC13</Design>", mService.GetChassi(Session, "3456780"));

            // An unknown number throws code 1002 rather than giving an empty result.
            ASoapException e = Assert.Throws<ASoapException>(() => mService.GetChassi(Session, "999"));
            Assert.Equal(1002, e.Code);
            Assert.Equal("Chassi not found: 999", e.Message);
        }

        [Fact]
        public void GetEngineFindsTheEngineOrTheVehicleThatHasIt()
        {
            string engine = mService.GetEngine(Session, "7000001");
            Assert.StartsWith("<Engine><Table><ENGINE_NO>7000001</ENGINE_NO><DESCR>DI13 marine</DESCR>", engine);
            Assert.Contains("<EndUser>Marine Ltd</EndUser>", engine);
            Assert.Equal("E", ASession.instance().mMultiSession.prodClass);

            // 5012345 is no engine row but the current engine of vehicle 1234567, so that vehicle
            // is given instead.
            Assert.StartsWith("<Chassi><Table><CHASSISNO>1234567</CHASSISNO>", mService.GetEngine(Session, "5012345"));
            Assert.Equal("1234567", ASession.instance().mMultiSession.individNo);

            ASoapException e = Assert.Throws<ASoapException>(() => mService.GetEngine(Session, "999"));
            Assert.Equal(1002, e.Code);
            Assert.Equal("Engine not found: 999", e.Message);
        }

        [Fact]
        public void GetEquipmentDescriptionsGivesEveryVariantOfTheProduct()
        {
            string descriptions = mService.GetEquipmentDescriptions(Session, "4", "T");
            Assert.Contains("DC13", descriptions);
            Assert.Contains("DC16", descriptions);
            Assert.Contains("Hytt", descriptions);
            // The VIN row maps to a vehicle column and is not listed as a variant of the product.
            Assert.DoesNotContain("VIN", descriptions);
            // Listing a product's equipment clears the selected vehicle.
            Assert.Equal("", ASession.instance().mMultiSession.individNo);
        }

        [Fact]
        public void GetCatalogsHidesTheCataloguesMarkedSo()
        {
            string catalogs = mService.GetCatalogs(Session, "4", "T");
            Assert.Contains("<CATALOGUE_NUMBER>1001</CATALOGUE_NUMBER>", catalogs);
            Assert.Contains("<CATALOGUE_NUMBER>1003</CATALOGUE_NUMBER>", catalogs);
            // 1002 carries the hide flag 1, while 1003's NULL flag still lists it.
            Assert.DoesNotContain("1002", catalogs);
        }

        [Fact]
        public void GetEquipmentDesignsGivesTheDesignsOfTheVariant()
        {
            string designs = mService.GetEquipmentDesigns(Session, "4", "T", "FPC-284");
            Assert.Contains("<Design>Motor DC16</Design>", designs);
            Assert.DoesNotContain("Hytt", designs);
        }

        [Fact]
        public void UseChassiFiltersByTheVehiclesEquipmentAndSerialNumber()
        {
            Assert.Equal("NAV1 NAV2 NAV3", Navigator("03"));

            mService.GetChassi(Session, "1234567");
            mService.useChassi(Session, "false", "1001");
            Assert.Equal("1=A&1323=D&284=B", ASession.instance().mMultiSession.useEqpString);
            // NAV2 needs 284=C, which 1234567 lacks. NAV3 holds for any equipment, and 1234567
            // lies within its serial limits.
            Assert.Equal("NAV1 NAV3", Navigator("03"));

            // out of the serial limits of NAV3
            mService.GetChassi(Session, "2345678");
            mService.useChassi(Session, "false", "1001");
            // 2345678 has 284=C, so NAV2 now holds.
            Assert.Equal("NAV1 NAV2", Navigator("03"));

            // a main group without a filter trie has no valid sections
            Assert.Equal("", Navigator("04"));
            mService.useChassi(Session, "true", "1001");
            // With "true" the filter is lifted, so the group's documents show even without a trie.
            Assert.Equal("NAV4", Navigator("04"));
        }

        [Fact]
        public void UseIMProductFiltersByTheProductClassAndDevelopmentStage()
        {
            mService.GetEquipmentDescriptions(Session, "4", "T");
            mService.useIMProduct(Session, "1001");
            Assert.Equal("1=A&1323=D", ASession.instance().mMultiSession.useEqpString);
            // the product's equipment string is partial: what it does not name may hold, and no serial limit applies
            Assert.Equal("NAV1 NAV2 NAV3", Navigator("03"));

            mService.GetEngine(Session, "7000001");
            mService.useIMProduct(Session, "1001");
            Assert.Equal("7000001", ASession.instance().mMultiSession.useIndividNo);
            // The engine's class E and stage 3 match none of the WSM rows, which are for T and 4.
            Assert.Equal("", Navigator("03"));
        }
    }
}
