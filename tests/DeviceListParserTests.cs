/*
 * Writes a two-port device list to a temp file and checks the parser on it: counts that span both
 * ports, the way up from a device name to its port number, and tag counts for a unit with tags,
 * one without a Tags element and one that is absent.
 */
using System.IO;
using AutoDiscoverWeb.App_Code;
using Xunit;

namespace AutoDiscoverWeb.Tests
{
    public class DeviceListParserTests
    {
        [Fact]
        public void ListsDevicesOfEveryPortAndCountsTagsByUnitNumber()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "<Ports>" +
                "<Port><Interface>COM</Interface><Number>2</Number><Devices>" +
                "<Device><DeviceName>ADAM-4017</DeviceName><UnitNumber>1</UnitNumber><Tags><Tag>AI0</Tag><Tag>AI1</Tag><Tag>AI2</Tag></Tags></Device>" +
                "<Device><DeviceName>ADAM-4050</DeviceName><UnitNumber>2</UnitNumber></Device></Devices></Port>" +
                "<Port><Interface>COM</Interface><Number>4</Number><Devices>" +
                "<Device><DeviceName>ADAM-4060</DeviceName><UnitNumber>5</UnitNumber><Tags><Tag>DO0</Tag></Tags></Device></Devices></Port>" +
                "</Ports>");
            DeviceListParser parser = new DeviceListParser(file);

            Assert.Equal(2, parser.getPortNumberList().Count);
            Assert.Equal(3, parser.getUnitNumberList().Count);
            Assert.Equal("ADAM-4060", parser.getDeviceNameList()[2].InnerText);
            // The path up is DeviceName, Device, Devices, Port; ChildNodes[1] of the Port is
            // Number because Interface comes first, so the third device sits on port 4.
            Assert.Equal("4", parser.getDeviceNameList()[2].ParentNode.ParentNode.ParentNode.ChildNodes[1].InnerText);
            Assert.Equal(3, parser.getTagCountByUn("1"));
            Assert.Equal(0, parser.getTagCountByUn("2"));
            Assert.Equal(1, parser.getTagCountByUn("5"));
            Assert.Equal(0, parser.getTagCountByUn("9"));
        }
    }
}
