//Stand-in for WebAccess's UI message object, which isn't here: the English texts of the messages the page asks for.
using System.Collections.Generic;

namespace AutoDiscoverWeb.App_Code
{
    public static class gAspVCObjMsg
    {
        private static Dictionary<int, string> messages;

        public static void initMsgObj()
        {
            messages = new Dictionary<int, string>
            {
                { 115, "Submit" }, { 161, "Project Name" }, { 171, "Port" }, { 240, "COM Port" }, { 243, "Tag" },
                { 303, "Home" }, { 310, "Node Name" }, { 381, "COM Port Number" }, { 457, "Address" },
                { 550, "Device Type" }, { 557, "Device Name" }, { 558, "Unit Number" }, { 586, "State" },
                { 1492, "Total Points :" }, { 2044, "Device List" }, { 2045, "Setting" }, { 2046, "Unlimited" },
                { 2047, "Start IP" }, { 2048, "End IP" }, { 2049, "Discover" }, { 2065, "Discovering..." },
                { 2066, "Applying..." }, { 2067, "Available" }, { 2068, "Occupied" }, { 3403, "Count" }
            };
        }

        public static string getMsg(int id)
        {
            return messages[id];
        }
    }
}
