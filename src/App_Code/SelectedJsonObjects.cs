/*
 * Row types whose fields match the keys of the posted JSON rows; every value, port numbers and tag
 * counts included, is kept as a string.
 */
namespace AutoDiscoverWeb.App_Code
{
    //rows of the page's grids, posted back as JSON
    public class SelectedComPortJsonObject
    {
        public string comPort;
        public string state;
    }

    public class SelectedSnmpJsonObject
    {
        public string startIP;
        public string endIP;
        public string portNum;
    }

    public class SelectedDeviceJsonObject
    {
        public string devType;
        public string devName;
        public string unitNum;
        public string addr;
        public string tagCount;
    }
}
