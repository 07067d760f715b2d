/*
 * Drives the Express page over HTTP and checks what it renders and what it writes to the node
 * folder: the redirect before sign-in, labels and defaults, rows built from device list files, the
 * COM port and SNMP tables, and a Discover postback's settings and rows. Devices come from XML
 * written into the node folder beforehand.
 */
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Xml;
using Xunit;

namespace AutoDiscoverWeb.Tests
{
    public class ExpressPageTests : IClassFixture<Site>
    {
        /// <summary>
        /// One serial device, unit 3 with two tags, on a port whose Number 5 reappears as the row
        /// address COM5.
        /// </summary>
        private const string SerialDevices = "<Ports><Port><Interface>COM</Interface><Number>5</Number><Devices>" +
            "<Device><DeviceName>ADAM-4017</DeviceName><UnitNumber>3</UnitNumber><Tags><Tag>AI0</Tag><Tag>AI1</Tag></Tags></Device>" +
            "</Devices></Port></Ports>";
        /// <summary>
        /// Reused under several kinds; the expected rows give it devType EKI, ADAM6000 or SNMP by
        /// the file it is written to, not by its content.
        /// </summary>
        private const string NetworkDevices = "<Ports><Port><Interface>Ethernet</Interface><Number>0</Number><Devices>" +
            "<Device><DeviceName>ADAM-6050</DeviceName><UnitNumber>1</UnitNumber><Address>10.0.0.50</Address><Tags><Tag>DI0</Tag></Tags></Device>" +
            "</Devices></Port></Ports>";

        private Site site;
        private Browser browser;

        /// <summary>
        /// xUnit shares one Site across the class but builds a new instance per test, so every test
        /// starts on a reset node folder and database with a Browser that has no cookies.
        /// </summary>
        public ExpressPageTests(Site site)
        {
            this.site = site;
            site.Reset();
            browser = new Browser(site);
        }

        [Fact]
        public void NoUserIsSentToSignIn()
        {
            Assert.Equal("/broadweb/bwconfig.asp?username=admin", browser.Get("/Express.aspx").Headers.Location.ToString());
            Assert.Equal("/broadweb/bwconfig.asp?username=admin", browser.SignIn("").Headers.Location.ToString());
        }

        [Fact]
        public void SignedInLoadShowsLabelsAndDefaults()
        {
            Assert.Equal(HttpStatusCode.OK, browser.SignIn("admin").StatusCode);
            Assert.Contains("<h3>Device List</h3>", browser.Page);
            Assert.Contains("<th>COM Port Number</th><th>State</th>", browser.Page);
            Assert.Contains("<h3>SNMP Setting</h3>", browser.Page);
            Assert.Contains("Total Points: <span id=\"totalPoints\">0</span> / Unlimited", browser.Page);
            Assert.Contains("Project Name <input type=\"text\" value=\"Express\"", browser.Page);
            Assert.Contains("Node Name <input type=\"text\" value=\"SCADA\"", browser.Page);
        }

        [Fact]
        public void DeviceListFilesBecomeDeviceRows()
        {
            site.WriteNode("ExpressADAM4KList.xml", SerialDevices);
            site.WriteNode("ExpressEKIList.xml", NetworkDevices);
            browser.SignIn("admin");
            // Expected order is ADAM4000 then EKI; a serial row takes addr COM plus its port
            // Number, a network row its Address, and tagCount counts Tag nodes. The literal keeps
            // the comma before the closing bracket.
            Assert.Contains("var devList = [{devType:\"ADAM4000\", devName:\"ADAM-4017\", unitNum:\"3\", addr:\"COM5\", tagCount:\"2\"}," +
                "{devType:\"EKI\", devName:\"ADAM-6050\", unitNum:\"1\", addr:\"10.0.0.50\", tagCount:\"1\"},];", browser.Page);
        }

        [Fact]
        public void ComPortAndSnmpTablesAreFilled()
        {
            browser.SignIn("admin");
            // Depends on the machine's serial ports; with none, this checks nothing.
            foreach (string port in SerialPort.GetPortNames())
            {
                Assert.Contains("{comPort:\"" + port + "\", state:\"Available\"}", browser.Page);
            }
            // Only the last part is pinned: the range must run from .1 to .254 of some dotted
            // address, with port 161.
            Assert.Matches("var snmpList = \\[\\{startIP:\"(\\d+\\.){3}1\", endIP:\"(\\d+\\.){3}254\", portNum:\"161\"\\}", browser.Page);
        }

        [Fact]
        public void FirstOpenShowsSimulatedNetworkDevices()
        {
            site.WriteNode("Devices/ADAM6K.xml", NetworkDevices);
            // The SUSI list written here adds no row: the expected list holds only the simulated
            // ADAM6000 device.
            site.WriteNode("ExpressSUSIList.xml", NetworkDevices);
            browser.SignIn("admin");
            Assert.Contains("var devList = [{devType:\"ADAM6000\", devName:\"ADAM-6050\", unitNum:\"1\", addr:\"10.0.0.50\", tagCount:\"1\"},];", browser.Page);
        }

        [Fact]
        public void DiscoverWritesSettingsAndFindsSerialAndSnmpDevices()
        {
            site.WriteNode("Devices/ADAM4K.xml", SerialDevices);
            site.WriteNode("Devices/SNMP.xml", NetworkDevices);
            browser.SignIn("admin");
            browser.PostBack("Discover", "1",
                "selectedComListData", "[{\"comPort\":\"COM5\",\"state\":\"Available\"}]",
                "selectedSnmpListData", "[{\"startIP\":\"10.0.0.1\",\"endIP\":\"10.0.0.99\",\"portNum\":\"1161\"}]");

            // Apart from the COM number and the SNMP range and port taken from the post, every
            // value here is a fixed one the test expects the page to write.
            Assert.Equal("<COMPorts><COMPort><Number>5</Number><Baudrate>CBR_9600</Baudrate><DataBits>8</DataBits><Parity>NOPARITY</Parity>" +
                "<StopBits>ONESTOPBIT</StopBits><Timeout>60</Timeout><BeginAddr>0</BeginAddr><EndAddr>255</EndAddr></COMPort></COMPorts>",
                Xml("COMPortSetting.xml"));
            Assert.Equal("<SNMPSettings><SNMPSetting><Number>SNMP0</Number><StartIP>10.0.0.1</StartIP><EndIP>10.0.0.99</EndIP>" +
                "<Port>1161</Port></SNMPSetting></SNMPSettings>", Xml("SNMPSetting.xml"));
            Assert.Contains("{devType:\"ADAM4000\", devName:\"ADAM-4017\", unitNum:\"3\", addr:\"COM5\", tagCount:\"2\"}", browser.Page);
            Assert.Contains("{devType:\"SNMP\", devName:\"ADAM-6050\", unitNum:\"1\", addr:\"10.0.0.50\", tagCount:\"1\"}", browser.Page);
        }

        [Fact]
        public void DiscoverWithNothingCheckedWritesNoSettings()
        {
            browser.SignIn("admin");
            browser.PostBack("Discover", "1", "selectedComListData", "[]", "selectedSnmpListData", "[]");
            Assert.False(File.Exists(Path.Combine(site.NodeDir, "COMPortSetting.xml")));
            Assert.False(File.Exists(Path.Combine(site.NodeDir, "SNMPSetting.xml")));
            Assert.Contains("var devList = [];", browser.Page);
        }

        private string Xml(string file)
        {
            // Load drops whitespace-only nodes by default, so the comparison ignores how the file
            // is indented.
            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(site.NodeDir, file));
            return doc.OuterXml;
        }
    }
}
