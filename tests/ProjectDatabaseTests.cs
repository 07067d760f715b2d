/*
 * Checks the page against the project database and ExpPort.ini: the node's port section on load,
 * deploying on Apply, the redirect with nothing checked, the COM port conflict state, and the
 * WAdbAccess lookups on a database of its own. Rows go in and out through the sqlite3 tool.
 */
using System;
using System.IO;
using System.IO.Ports;
using AutoDiscoverWeb.App_Code;
using Xunit;

namespace AutoDiscoverWeb.Tests
{
    public class ProjectDatabaseTests : IClassFixture<Site>
    {
        private Site site;
        private Browser browser;

        /// <summary>
        /// Every test starts signed in as admin, so the page shows the default names Express and
        /// SCADA.
        /// </summary>
        public ProjectDatabaseTests(Site site)
        {
            this.site = site;
            site.Reset();
            browser = new Browser(site);
            browser.SignIn("admin");
        }

        [Fact]
        public void LoadKeepsTheSectionOfANodeInTheDatabaseOnly()
        {
            site.Sql("insert into pProject values (7, 'Express'); insert into pNode values (9, 7, 'SCADA');");
            site.WriteNode("ExpPort.ini", "[Express_SCADA]\nEKI = 1\n[Other_Node]\nSNMP = 2\n");
            browser.Get("/Express.aspx");
            Assert.Contains("[Express_SCADA]", site.Node("ExpPort.ini"));

            site.Sql("delete from pNode;");
            browser.Get("/Express.aspx");
            // Other_Node, which the database never held, survives, so the load removes the section
            // of the page's own project and node, not every section missing from the database.
            Assert.DoesNotContain("[Express_SCADA]", site.Node("ExpPort.ini"));
            Assert.Contains("[Other_Node]", site.Node("ExpPort.ini"));
        }

        [Fact]
        public void SubmitDeploysTheCheckedDevices()
        {
            string devices = "[{\"devType\":\"ADAM4000\",\"devName\":\"ADAM-4017\",\"unitNum\":\"3\",\"addr\":\"COM1\",\"tagCount\":\"6\"}," +
                "{\"devType\":\"ADAM6000\",\"devName\":\"ADAM-6050\",\"unitNum\":\"1\",\"addr\":\"10.0.0.50\",\"tagCount\":\"4\"}," +
                "{\"devType\":\"EKI\",\"devName\":\"EKI-1221\",\"unitNum\":\"2\",\"addr\":\"10.0.0.21\",\"tagCount\":\"2\"}]";
            // This first postback only changes the text boxes; the page it returns carries Plant
            // and Line1 into the Apply postback.
            browser.PostBack("projNameTextBox", "Plant", "nodeNameTextBox", "Line1");
            Assert.Equal("/broadweb/bwviewpg.asp?proj=Plant&node=Line1",
                browser.PostBack("Apply", "1", "selectedDevListData", devices).Headers.Location.ToString());

            Assert.Equal("{\"ExpProjectName\":\"Plant\",\"ExpNodeName\":\"Line1\",\"ExpSelectedDevList\":" + devices + "}", site.Node("ExpNodeDevList.json"));
            // The ADAM4000 on COM1 takes port 1, so ADAM6000 gets the lowest free number 2 and EKI
            // 3; TrimStart and Replace strip a byte-order mark and carriage returns from the
            // written file.
            Assert.Equal("[Plant_Line1]\nADAM6K = 2\nEKI = 3\n", site.Node("ExpPort.ini").TrimStart('\uFEFF').Replace("\r", ""));
            Assert.Equal("Plant|Line1\n", site.Sql("select ProjName, NodeName from pProject join pNode using (ProjIdbw);"));
            Assert.Equal("reload Plant Line1\n", site.Node("Datacore.log"));

            // The node now exists in the database, so a load keeps its section.
            browser.Get("/Express.aspx");
            Assert.Contains("[Plant_Line1]", site.Node("ExpPort.ini"));
        }

        [Fact]
        public void SubmitWithNothingCheckedOnlyRedirects()
        {
            Assert.Equal("/broadweb/bwviewpg.asp?proj=Express&node=SCADA",
                browser.PostBack("Apply", "1", "selectedDevListData", "[]").Headers.Location.ToString());
            Assert.False(File.Exists(Path.Combine(site.NodeDir, "ExpNodeDevList.json")));
            Assert.False(File.Exists(Path.Combine(site.NodeDir, "ExpPort.ini")));
        }

        [Fact]
        public void ComPortOfANetworkKindShowsConflict()
        {
            // Needs a serial port on the machine; its name minus the first three characters is set
            // as the SNMP port.
            string port = SerialPort.GetPortNames()[0];
            site.Sql("insert into pProject values (7, 'Express'); insert into pNode values (9, 7, 'SCADA');");
            site.WriteNode("ExpPort.ini", "[Express_SCADA]\nSNMP = " + port.Substring(3) + "\n");
            browser.Get("/Express.aspx");
            Assert.Contains("{comPort:\"" + port + "\", state:\"Conflict\"}", browser.Page);
        }

        [Fact]
        public void WAdbAccessFindsIdsAndPorts()
        {
            string dir = Path.Combine(site.RunDir, "dbtest");
            string dsn = Path.Combine(dir, "LocalMachine/software/odbc/odbc.ini/bwdb_access");
            Directory.CreateDirectory(dsn);
            // A folder-based registry for Mono, found through MONO_REGISTRY_PATH, whose
            // bwdb_access key gives DBQ, the path of this test's own database.
            File.WriteAllText(Path.Combine(dsn, "values.xml"), "<values><value name=\"DBQ\" type=\"string\">" + dir + "/test.db</value></values>");
            Site.Run("sqlite3", "-init " + Site.Root + "/stubs/bwdb.sql " + dir + "/test.db \"insert into pProject values (4, 'Express');" +
                "insert into pNode values (6, 4, 'SCADA'); insert into pComport values (6, 3);\"");
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", dir);

            WAdbAccess db = new WAdbAccess();
            db.init();
            // Unknown names give 0, and Express is asked again at the end after the other lookups.
            Assert.Equal(0, db.GetProjID("Other"));
            Assert.Equal(4, db.GetProjID("Express"));
            Assert.Equal(0, db.GetNodeID(4, "Other"));
            Assert.Equal(6, db.GetNodeID(4, "SCADA"));
            Assert.True(db.IsPortExist(6, 3));
            Assert.False(db.IsPortExist(6, 4));
            Assert.Equal(4, db.GetProjID("Express"));
            db.close();
        }
    }
}
