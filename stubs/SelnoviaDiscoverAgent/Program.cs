//Stand-in for WebAccess's discovery agent, run in the node folder as "SelnoviaDiscoverAgent.exe 0 <KIND> <ListFile>".
//It scans nothing: the devices of a kind are simulated by the user in Devices/<KIND>.xml of the node folder,
//in the shape of the device list (Ports/Port/Devices/Device); a kind without that file has no devices.
using System.IO;
using System.Xml;

namespace SelnoviaDiscoverAgent
{
    class Program
    {
        static void Main(string[] args)
        {
            string simulatedDevices = Path.Combine("Devices", args[1] + ".xml");
            XmlDocument devList = new XmlDocument();
            if (File.Exists(simulatedDevices))
            {
                devList.Load(simulatedDevices);
            }
            else
            {
                devList.LoadXml("<Ports />");
            }
            devList.Save(args[2]);
        }
    }
}
