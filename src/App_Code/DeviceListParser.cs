/*
 * Loads the device list file once and answers XPath queries on it: node lists of port numbers and
 * of device names, unit numbers and addresses across all ports in document order, and a tag count
 * per unit number. The lists are separate, so a device without an Address makes the address list
 * shorter and out of step by index with the others.
 */
using System.Xml;

namespace AutoDiscoverWeb.App_Code
{
    //device list file of the discover agent: Ports/Port(Interface, Number, Devices/Device)
    public class DeviceListParser
    {
        private XmlDocument devListDoc;

        public DeviceListParser(string fileName)
        {
            devListDoc = new XmlDocument();
            devListDoc.Load(fileName);
        }

        public XmlNodeList getPortNumberList()
        {
            return devListDoc.SelectNodes("/Ports/Port/Number");
        }

        public XmlNodeList getDeviceNameList()
        {
            return devListDoc.SelectNodes("/Ports/Port/Devices/Device/DeviceName");
        }

        public XmlNodeList getUnitNumberList()
        {
            return devListDoc.SelectNodes("/Ports/Port/Devices/Device/UnitNumber");
        }

        public XmlNodeList getDeviceAddrList()
        {
            return devListDoc.SelectNodes("/Ports/Port/Devices/Device/Address");
        }

        //tag count of the device with this unit number, 0 when there is none
        public int getTagCountByUn(string unitNumber)
        {
            // If several devices share the unit number, the first in document order is the one
            // counted.
            XmlNode device = devListDoc.SelectSingleNode("/Ports/Port/Devices/Device[UnitNumber='" + unitNumber + "']");
            if (device == null)
            {
                return 0;
            }
            return device.SelectNodes("Tags/Tag").Count;
        }
    }
}
