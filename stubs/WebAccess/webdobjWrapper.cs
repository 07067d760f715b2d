//Stand-in for WebAccess's server object (webdobj), which isn't here: the node folder comes from the
//setting WEBACCESS_NODE_PATH, and a reload of a node's data core is only written to Datacore.log in it.
using System;
using System.IO;

namespace AutoDiscoverWeb.App_Code
{
    public static class webdobjWrapper
    {
        public static void initWebdobj()
        {
        }

        public static string GetServerPath()
        {
            return Environment.GetEnvironmentVariable("WEBACCESS_NODE_PATH");
        }

        public static void ExeDatacore(string projName, string nodeName)
        {
            File.AppendAllText(Path.Combine(GetServerPath(), "Datacore.log"), "reload " + projName + " " + nodeName + Environment.NewLine);
        }
    }
}
