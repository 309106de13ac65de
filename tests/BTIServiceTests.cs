using MultiServer;
using Xunit;

namespace MultiTests
{
    public class BTIServiceTests
    {
        private const string Session = "CdSessionId";
        private readonly BTIService mService;

        /// <summary>
        /// Rows are inserted once for the whole class and are shared by every test in it.
        /// </summary>
        static BTIServiceTests()
        {
            // The EN-GB row of group 30 must stay out of a sv-se session. Subgroup 11 goes in
            // before 10, so the order test proves sorting rather than insertion order. Only group
            // 30 has a TIL_ACC row, and only group 31 a filter trie row.
            TestInstall.Execute(TestInstall.Catalog,
                "INSERT INTO SACS_LANGUAGES VALUES ('SV-SE', 'Svenska', 'Arial')",
                "INSERT INTO SACS_MAINGROUPS VALUES (30, 'SV-SE', 'Motor', 'Motor buss', 'Motor IM')",
                "INSERT INTO SACS_MAINGROUPS VALUES (31, 'SV-SE', 'Koppling', 'Koppling buss', NULL)",
                "INSERT INTO SACS_MAINGROUPS VALUES (30, 'EN-GB', 'Engine', 'Engine bus', NULL)",
                "INSERT INTO SACS_SUBGROUPS VALUES (30, 11, 'SV-SE', 'Topplock', NULL, NULL)",
                "INSERT INTO SACS_SUBGROUPS VALUES (30, 10, 'SV-SE', 'Block', NULL, NULL)",
                "INSERT INTO SACS_SUBGROUPS VALUES (31, 20, 'SV-SE', 'Lamell', NULL, NULL)",
                "INSERT INTO TIL_ACC VALUES ('ACC30', 30, 13, 'T', 4)",
                "INSERT INTO Multi_Filter_Trie VALUES ('ST', 31, NULL, NULL)");
        }

        public BTIServiceTests()
        {
            new UserService().Login("user", "secret", "sv-se");
            mService = new BTIService();
        }

        [Fact]
        public void GetMainGroupsGivesTheTextsOfTheUsersLanguage()
        {
            string groups = mService.GetMainGroups(Session);
            Assert.Contains("<TRUCK_TEXT>Motor</TRUCK_TEXT>", groups);
            Assert.Contains("<BUS_TEXT>Koppling buss</BUS_TEXT>", groups);
            Assert.DoesNotContain("Engine", groups);
        }

        [Fact]
        public void GetACCMainGroupsGivesTheGroupsWithAccessories()
        {
            string groups = mService.GetACCMainGroups(Session);
            Assert.Contains("Motor", groups);
            Assert.DoesNotContain("Koppling", groups);
        }

        [Fact]
        public void GetValidMainGroupsInfoGivesTheInformationTypesOfEachGroup()
        {
            Assert.Contains("<MAINGROUP_NR>31</MAINGROUP_NR>", mService.GetValidMainGroupsInfo(Session));
        }

        [Fact]
        public void GetSubGroupsGivesTheGroupsOfTheMainGroupInOrder()
        {
            string groups = mService.GetSubGroups(Session, "30");
            // IndexOf gives -1 for a missing text, so this also fails when Block is absent.
            Assert.True(groups.IndexOf("Block") > 0 && groups.IndexOf("Block") < groups.IndexOf("Topplock"));
            Assert.DoesNotContain("Lamell", groups);
        }

        [Fact]
        public void GetLanguagesKeepsTheFontOfEachLanguage()
        {
            // Cleared so that only this call can have filled the font table.
            ASession.instance().fontTable = null;
            Assert.Contains("<LANGUAGE_NAME>Svenska</LANGUAGE_NAME>", mService.GetLangauages(Session));
            Assert.Equal("Arial", ASession.instance().fontTable["SV-SE"]);
        }
    }
}
