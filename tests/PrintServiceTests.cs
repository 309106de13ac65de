/*
 * Tests the PDF prints of the print service by reading each file's text back with PdfPig and
 * searching it. Data for main group 80 goes into four shared databases once. Each test logs in in
 * Swedish, loads the server properties for the session and creates a new service, and Dispose
 * resets the chosen vehicle. The services return the path of the written PDF, except the buffer
 * variant, which returns its bytes.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using MultiBase.Configuration;
using MultiServer;
using UglyToad.PdfPig;
using Xunit;

namespace MultiTests
{
    /// <summary>
    /// The prints of a section, standard time, vehicle, engine, order and maintenance document of main group 80,
    /// read back out of the PDF files.
    /// </summary>
    public class PrintServiceTests : IDisposable
    {
        private const string Session = "CdSessionId";
        private readonly PrintService mService;

        static PrintServiceTests()
        {
            // Main group 80 has three names: the chassis print expects the first and the engine
            // print the third. The ST trie gives keys 80100001 and 80100002 the conditions 284=B
            // and 284=C. Each standard time takes its two texts from STAM_TEXT rows 8000 and 8100.
            TestInstall.Execute(TestInstall.Catalog,
                "INSERT INTO SACS_LANGUAGES VALUES ('EN-GB', 'English', 'DejaVu Sans')",
                "INSERT INTO SACS_MAINGROUPS VALUES (80, 'SV-SE', 'Motor80', 'Motor80 buss', 'Motor80 IM')",
                "INSERT INTO SACS_SUBGROUPS VALUES (80, 10, 'SV-SE', 'Block80', 'Block80 buss', NULL)",
                "INSERT INTO SACS_SECTION (MAINGROUP_NR, SUBGROUP_NR, SECTION_NR, VARIANT, COLUMN_A_TEXT, PICT) VALUES (80, 10, 1, 'DC9', 'Antal', '80100001.cgm')",
                "INSERT INTO SACS_SECTION_HEADING VALUES (80, 10, 1, 'SV-SE', 'Motorblock80')",
                "INSERT INTO SACS_SECTION_ROW (MAINGROUP_NR, SUBGROUP_NR, SECTION_NR, SECTION_ROW_NR, PICTURE_POSITION, PART_NR, COMPONENT_CODE, QUANT_A) VALUES"
                + " (80, 10, 1, 1, '1', '8011111', 'EB81', 2), (80, 10, 1, 2, '2', '8022222', 'EB82', 1)",
                "INSERT INTO SACS_PART_DESCRIPTION VALUES ('8011111', 'SV-SE', 'Skruv80'), ('8011111', 'EN-GB', 'Screw80'), ('8022222', 'SV-SE', 'Bricka80')",
                "INSERT INTO STAM_STDTIMES (STIMID, MAINGROUP_NR, SUBGROUP_NR, TIME_NR, TYPE, SERIE, CHECKNO, OPTYPE, VAR, STANDARDTIME, TU, PU, DESC_ID, WO_ID)"
                + " VALUES (801, 80, 10, 1, 'A', 'D', 'C8', 'R', '1', 1.5, 2, 3, 8000, 8100), (802, 80, 10, 2, 'A', 'D', 'C9', 'R', '1', 2.5, 2, 3, 8000, 8100)",
                "INSERT INTO Multi_Filter_Trie VALUES ('ST', 80, NULL, CAST('80100001' || char(9) || '284=B' || char(10) || '80100002' || char(9) || '284=C' AS BLOB))",
                "INSERT INTO STAM_TEXT VALUES (8000, 'SV-SE', 'Byta olja 80'), (8100, 'SV-SE', 'Arbete80')",
                "INSERT INTO MA_DOCUMENT VALUES (81, 'SV-SE', 'Service 80', '', NULL, 'Alla', 'Varje år', NULL, NULL, NULL)",
                "INSERT INTO MA_ACTIVITY VALUES (811, 81, 'SV-SE', 8, 80, 8, 8, 'Byt oljefilter@1 h', NULL, '', NULL, NULL, NULL)",
                "INSERT INTO MA_COMPONENT VALUES (8, 'SV-SE', 'Motor80')",
                "INSERT INTO MA_LEVEL VALUES (8, 'A', 8, 'A1', 'SV-SE', 'Årlig', 'Bas80')");
            // The vehicle has 284=B, matching the first time key, and chassis type R450 for the
            // print headers.
            TestInstall.Execute(TestInstall.Vehicles,
                "INSERT INTO CHIN_VEHICLE (CHASSISNO, PRD_CLS, DEV_STAGE, PRU, CHASSI_TYPE, EQUIPMENT_STR) VALUES (9012345, 'T', '4', 'SSS', 'R450', '1=A&1323=D&284=B')");
            // Engine 9000002 has equipment 1=G with no variant row, for the case of equipment
            // without a description.
            TestInstall.Execute(TestInstall.Engines,
                "INSERT INTO CHIN_ENGINE (ENGINE_NO, DESCR, DEV_STAGE, PRD_CLS, EQUIPMENT_STR) VALUES (9000001, 'DC9 marine', '3', 'E', '1=F&284=A'), (9000002, 'DC13 marine', '3', 'E', '1=G')");
            // FPC-284 gets one Swedish description per stage and class: value B for the truck at
            // stage 4, and value A for the engines at stage 3.
            TestInstall.Execute(TestInstall.Chassi,
                "INSERT INTO CHIN_ENGINE_ENDUSER VALUES ('9000001', 'Fiske AB')",
                "INSERT INTO CHIN_VARIANT VALUES ('4', 'T', 'SV-SE', 'FPC-284', 'B', '80', 'Motor', 'DC9 lastbil', 'Y', NULL, NULL)",
                "INSERT INTO CHIN_VARIANT VALUES ('3', 'E', 'SV-SE', 'FPC-284', 'A', '80', 'Motor', 'DC9 marin', 'Y', NULL, NULL)");
        }

        public PrintServiceTests()
        {
            UserService user = new UserService();
            user.Login("user", "secret", "sv-se");
            user.ServerProperties(Session);
            mService = new PrintService();
        }

        public void Dispose()
        {
            new ChassiService().useChassi(Session, "true", "");
        }

        /// <summary>
        /// Joins the text of all pages and collapses each run of whitespace to one space, so
        /// assertions do not depend on how the PDF breaks lines.
        /// </summary>
        private static string Text(string pdf)
        {
            using (PdfDocument document = PdfDocument.Open(pdf))
                return Regex.Replace(string.Join(" ", document.GetPages().Select(p => p.Text).ToArray()), @"\s+", " ");
        }

        /// <summary>
        /// Wraps order rows in a fixed header with order number 4711 and part prices turned on.
        /// </summary>
        private static string Order(string rows)
        {
            return "<ORDER><ORDER_NO>4711</ORDER_NO><ORDER_NAME>Service 80</ORDER_NAME><PART_PRICES>true</PART_PRICES><TOTAL_PART_PRICE>250</TOTAL_PART_PRICE>"
                + rows + "</ORDER>";
        }

        [Fact]
        public void GetPartSectionPdfPrintsTheSectionPictureAndParts()
        {
            TestInstall.UseChassi("9012345", "");
            string pdf = mService.GetPartSectionPdf(Session, "80", "10", "1");
            // Prints are written under the configured report path with a PC_PRINT_ name prefix.
            Assert.StartsWith(AServerConfig.instance().ReportPath + "PC_PRINT_", pdf);
            string text = Text(pdf);
            Assert.Contains("80-10 1 Motorblock80", text);
            Assert.Contains("Chassis number: 9012345", text);
            // The picture is stored as .cgm, but the print shows the .tif name.
            Assert.Contains("80100001.tif", text);
            Assert.Contains("A Antal", text);
            Assert.Contains("1 8011111 EB81", text);
            Assert.Contains("Skruv80", text);
            Assert.Contains("Bricka80", text);

            byte[] buffer = mService.GetPartSectionPdfBuffer(Session, "80", "10", "1");
            string copy = Path.Combine(TestInstall.Root, "buffer.pdf");
            File.WriteAllBytes(copy, buffer);
            // The buffer holds a separate print of the same section, with the same text.
            Assert.Equal(text, Text(copy));
            // the buffer's print is a print of its own in the spool, queued for its cleanup
            string queued = (string)ASession.instance().printoutQ.ToArray().Last();
            Assert.NotEqual(Path.GetFileName(pdf), queued);
            Assert.Equal(buffer, File.ReadAllBytes(AServerConfig.instance().ReportPath + queued));
            // two prints in the same second
            Assert.NotEqual(mService.GetPartSectionPdf(Session, "80", "10", "1"), mService.GetPartSectionPdf(Session, "80", "10", "1"));

            // An empty subgroup raises ACdException.
            Assert.Throws<ACdException>(() => mService.GetPartSectionPdf(Session, "80", "", "1"));
        }

        [Fact]
        public void GetChassiPdfPrintsTheVehicleOrItsNote()
        {
            string text = Text(mService.GetChassiPdf(Session, "9012345", ""));
            Assert.Contains("Chassis number: 9012345", text);
            Assert.Contains("Chassis type: R450", text);
            // The equipment line shows main group 80, its first name and the FPC-284 description
            // for value B.
            Assert.Contains("80 Motor80 Motor DC9 lastbil", text);

            text = Text(mService.GetChassiPdf(Session, "9012345", "Byt bromsbelägg"));
            Assert.Contains("Byt bromsbelägg", text);
            // A note replaces the equipment listing.
            Assert.DoesNotContain("DC9 lastbil", text);
        }

        [Fact]
        public void GetEnginePdfPrintsTheEngineOrItsNote()
        {
            string text = Text(mService.GetEnginePdf(Session, "9000001", ""));
            Assert.Contains("Engine number: 9000001", text);
            Assert.Contains("Engine type: DC9 marine", text);
            // The end user comes from CHIN_ENGINE_ENDUSER, and the equipment line uses the third
            // main group name.
            Assert.Contains("End user", text);
            Assert.Contains("Fiske AB", text);
            Assert.Contains("80 Motor80 IM Motor DC9 marin", text);

            Assert.Contains("Kontrollera", Text(mService.GetEnginePdf(Session, "9000001", "Kontrollera")));
            // equipment without a description
            Assert.Contains("Engine type: DC13 marine", Text(mService.GetEnginePdf(Session, "9000002", "")));
        }

        [Fact]
        public void GetStandardTimesPdfPrintsTheTimes()
        {
            string text = Text(mService.GetStandardTimesPdf(Session, "80", "10", "1"));
            Assert.Contains("Standard times", text);
            // Main group and subgroup run together as 8010, followed by time number, check number,
            // optype, variant and the two STAM_TEXT texts.
            Assert.Contains("8010 1-C8 R 1 Byta olja 80 Arbete80", text);
            // These are the TU and PU values of the time.
            Assert.Contains("2 3", text);
            // the selected vehicle's valid times only
            TestInstall.UseChassi("9012345", "");
            Assert.Contains("8010 1-C8", Text(mService.GetStandardTimesPdf(Session, "80", "10", "1")));
            // With 284=B chosen, time 2, behind key 80100002 and 284=C, is left out.
            Assert.DoesNotContain("C9", Text(mService.GetStandardTimesPdf(Session, "80", "10", "2")));

            string time = "<LIST><ST><S><MGRP>80</MGRP><SGRP>10</SGRP><TIMENO>1</TIMENO><CHECKNO>C8</CHECKNO><WORKDESC>Byta olja 80</WORKDESC>"
                + "<STANDARDTIME>1.5</STANDARDTIME></S></ST></LIST>";
            // This form prints times given as XML and adds the subgroup name Block80 from the
            // catalogue.
            text = Text(mService.GetStandardTimesPdf2(Session, time));
            Assert.Contains("Block80", text);
            Assert.Contains("8010 1-C8", text);
            Assert.Contains("1.5", text);
        }

        [Fact]
        public void GetOrderPdfPrintsTheOrderOnThePageOfItsOrientationAndLanguage()
        {
            string part = "<ORDER_ROW><ROW_TYPE>PC_ROW</ROW_TYPE><PART_NR>8011111</PART_NR><TEXTVALUE>Skruv80</TEXTVALUE><ORDER_QUANT>2</ORDER_QUANT><PRICE>100</PRICE></ORDER_ROW>";
            string portrait = mService.GetOrderPdf(Session, Order(part), "Verkstad Syd AB", "sv-se", "false");
            string text = Text(portrait);
            Assert.Contains("Order number: 4711", text);
            // PC_ROW rows print under Parts with their number and text.
            Assert.Contains("Parts 8011111 Skruv80", text);
            Assert.Contains("Verkstad Syd AB", text);
            // With the last argument false, the first page is taller than it is wide.
            using (PdfDocument document = PdfDocument.Open(portrait))
                Assert.True(document.GetPage(1).Height > document.GetPage(1).Width);

            string landscape = mService.GetOrderPdf(Session, Order(part), "", "en-gb", "true");
            // With en-gb, the English part description is printed instead of the row's Swedish
            // text.
            Assert.Contains("Screw80", Text(landscape));
            using (PdfDocument document = PdfDocument.Open(landscape))
                Assert.True(document.GetPage(1).Height < document.GetPage(1).Width);

            // An empty order raises ACdException.
            Assert.Throws<ACdException>(() => mService.GetOrderPdf(Session, "", "", "", "false"));
        }

        [Fact]
        public void GetMaintenanceReportPrintsTheDocumentForTheVehicle()
        {
            TestInstall.UseChassi("9012345", "");
            string text = Text(mService.GetMaintenanceReport(Session, "81"));
            // The header holds the document name and the chosen vehicle's chassis number and
            // chassis type.
            Assert.Contains("Service 80 9012345 R450", text);
            // The activity text is split at @ into work and time, joined by a dotted leader.
            Assert.Contains("Byt oljefilter ............... 1 h", text);
            // The MA_LEVEL values A, Årlig, A1 and Bas80 print in that order.
            Assert.Contains("A Årlig A1 Bas80", text);
        }
    }
}
