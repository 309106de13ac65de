/*
 * Tests the user service's login permissions, database version check, information types, server
 * properties, web links and mail sending against the shared temporary install. Each test's
 * constructor touches TestInstall.Root so the install exists before UserService is created. It
 * then checks that Global's initialization raised no exception and sets multiVersion to 3, because
 * tests change that setting and xUnit creates a new instance per test. Some tests also change the
 * Chassi database or AServerConfig; VerifyDbVersion's test and the password step restore what they
 * change, and all of this relies on the assembly running tests one at a time.
 */
using System;
using System.IO;
using MultiBase.Configuration;
using MultiServer;
using Xunit;

namespace MultiTests
{
    public class UserServiceTests
    {
        private const string Session = "CdSessionId";
        private readonly UserService mService;

        public UserServiceTests()
        {
            Assert.NotNull(TestInstall.Root);
            mService = new UserService();
            Assert.Null(Global.instance.initException);
            Global.appSettings["multiVersion"] = "3";
        }

        [Fact]
        public void LoginGivesTheUserAndThePermissionsOfTheMultiVersion()
        {
            // The part after @ becomes the market, so sv-se@SLA gives language sv-se and market
            // SLA; with multiVersion 3 the permissions are only PD and PC.
            string user = mService.Login("user", "secret", "sv-se@SLA");
            Assert.StartsWith("<USER><NAME></NAME><SERVERVERSION>", user);
            Assert.Contains("<SessionID>CdSessionId</SessionID><PERMISSION><PD>true</PD><PC>true</PC></PERMISSION></USER>", user);
            Assert.Equal("sv-se", ASession.instance().userLang);
            Assert.Equal("SLA", ASession.instance().userMarket);

            Global.appSettings["multiVersion"] = "0";
            // With multiVersion 0 all eight permissions appear and the role is 0; with no @ in the
            // language the market is SEU.
            Assert.Contains("<PERMISSION><MGR>true</MGR><PD>true</PD><PC>true</PC><WD>true</WD><TI>true</TI><MA>true</MA><ST>true</ST><MP>true</MP></PERMISSION>",
                mService.Login("user", "secret", "en-gb"));
            Assert.Equal("SEU", ASession.instance().userMarket);
            Assert.Equal(0, ASession.instance().userRole);

            Global.appSettings["multiVersion"] = "4";
            Assert.Contains("<PERMISSION><PD>true</PD><PC>true</PC><WD>true</WD><MA>true</MA></PERMISSION>", mService.Login("user", "secret", "en-gb"));
            Assert.Equal(4, ASession.instance().userRole);
        }

        [Fact]
        public void VerifyDbVersionComparesMajorAndMinorOfBothDatabases()
        {
            mService.VerifyDbVersion();

            TestInstall.Execute(TestInstall.Chassi, "UPDATE MULTI_DbVersion SET versionId = '6.8.0.0'");
            try
            {
                ACdException e = Assert.Throws<ACdException>(() => mService.VerifyDbVersion());
                Assert.Equal(1003, e.Code);
                Assert.Contains("Not acceptable db version in: Chassi", e.Message);
            }
            finally
            {
                TestInstall.Execute(TestInstall.Chassi, "UPDATE MULTI_DbVersion SET versionId = '6.7.2.0'");
            }
        }

        [Fact]
        public void GetValidInformationTypesInfoListsBothKinds()
        {
            string info = mService.GetValidInformationTypesInfo(Session);
            Assert.StartsWith("<VALID_INFO><ValidInfoTypeList>", info);
            Assert.Contains("<InformationType>PC</InformationType>", info);
            Assert.Contains("<InformationType>ST</InformationType>", info);
            Assert.Contains("<Wings_ValidInfoTypeList>", info);
            Assert.Contains("<InformationType>WSM</InformationType>", info);
        }

        [Fact]
        public void ServerPropertiesGiveThePathsAndTheMultiProParameters()
        {
            string properties = mService.ServerProperties(Session);
            string catalog = AServerConfig.instance().CatalogDataSourcePath;
            Assert.StartsWith("<PROPERTIES><EDITION>YYMM</EDITION><CONNECT_TO>JetEngine</CONNECT_TO>", properties);
            // MPRO_UPDATE_DATE, when set, stands before PROD_DATE
            Assert.Contains("<CHASSIDATE>2026-12-01</CHASSIDATE>", properties);
            Assert.Contains("<CATALOGPICTUREPATH>" + Path.Combine(catalog, "Pictures") + Path.DirectorySeparatorChar + "</CATALOGPICTUREPATH>", properties);
            // A value containing & is wrapped in CDATA rather than escaped.
            Assert.Contains("<ProParamList><MPRO_UPDATE_DATE>2026-12-01</MPRO_UPDATE_DATE><PROD_DATE>2026-11-30</PROD_DATE><PROD_STAMP><![CDATA[A&B]]></PROD_STAMP></ProParamList>", properties);
            Assert.Contains("<SMTP_Active>true</SMTP_Active><SMTP_FromMail>multi@localhost</SMTP_FromMail>", properties);
            Assert.EndsWith("</PROPERTIES>", properties);

            // The password is set only around the call and cleared after it, so the empty
            // SQLSERVER_PWD below shows the output omits even a set password.
            AServerConfig.instance().SqlServer_Pwd = "secret";
            string total = mService.TotalServerProperties(Session);
            AServerConfig.instance().SqlServer_Pwd = null;
            Assert.Contains("<CONNECT_TO>JetEngine</CONNECT_TO><JETCONNECTIONSTRING>Provider=Microsoft.Jet.OLEDB.4.0;User Id=admin;Password=</JETCONNECTIONSTRING>", total);
            // the database password stays on the server
            Assert.Contains("<SQLSERVER_PWD></SQLSERVER_PWD>", total);
            Assert.Contains("<CATALOGDATASOURCEPATH>" + catalog + "</CATALOGDATASOURCEPATH>", total);
            Assert.Contains("<CLIENT_VERSION>6, 7, 0, 0</CLIENT_VERSION>", total);
        }

        [Fact]
        public void WebLinksShowManagersEveryLinkAndOthersTheOpenOnes()
        {
            string links = mService.WebLinks(Session);
            // Seeded links are (text, flag, order) = Manual 1 2, Home 0 3, News 0 1; with
            // multiVersion 3 the flagged Manual is hidden and News (1) comes before Home (3).
            Assert.DoesNotContain("Manual", links);
            Assert.True(links.IndexOf("News") < links.IndexOf("Home"));

            // With multiVersion 1 Manual is shown too, placed by its order 2 between News and
            // Home.
            Global.appSettings["multiVersion"] = "1";
            links = mService.WebLinks(Session);
            Assert.True(links.IndexOf("News") < links.IndexOf("Manual") && links.IndexOf("Manual") < links.IndexOf("Home"));
        }

        [Fact]
        public void SendMailSendsThroughTheConfiguredSmtpServer()
        {
            AServerConfig config = AServerConfig.instance();
            // Each SmtpTestServer takes one connection, so a later send gets a new server and
            // port.
            SmtpTestServer smtp = new SmtpTestServer();
            config.SMTP_Host = "localhost";
            config.SMTP_Port = smtp.Port;
            // a print of the report folder
            string attachment = Path.Combine(config.ReportPath, "order.txt");
            File.WriteAllText(attachment, "order 42");

            mService.SendMail(Session, "dealer@localhost", "manager@localhost", "Order", "Please see the order.", attachment);
            // Received waits up to ten seconds for the session to end before returning the
            // transcript.
            string mail = smtp.Received();
            Assert.Contains("MAIL FROM:<dealer@localhost>", mail);
            Assert.Contains("RCPT TO:<manager@localhost>", mail);
            Assert.Contains("Subject: Order", mail);
            Assert.Contains("Please see the order.", mail);
            Assert.Contains("order.txt", mail);

            // a file outside the report folder is not mailed
            File.WriteAllText(Path.Combine(TestInstall.Root, "notes.txt"), "notes");
            smtp = new SmtpTestServer();
            config.SMTP_Port = smtp.Port;
            Assert.Throws<ACdException>(() => mService.SendMail(Session, "dealer@localhost", "manager@localhost", "Notes", "text", Path.Combine(TestInstall.Root, "notes.txt")));

            // Port 0 is refused with an ACdException whose message names the zero port.
            config.SMTP_Port = 0;
            ACdException e = Assert.Throws<ACdException>(() => mService.SendMail(Session, "dealer@localhost", "manager@localhost", "Order", "text", null));
            Assert.Contains("SMTP port is zero", e.Message);
        }
    }
}
