//Stand-in for WebAccess's node configuration program, run in the node folder.
//"ExpNodeConfig.exe 0" writes expPointLimit, the points the licence allows: a licence stand-in always refuses, so 0.
//"ExpNodeConfig.exe 1 <json>" deploys the selected devices as far as the Express page reads them back: the project
//and node in the project database (ODBC data source bwdb_access), and the node's port numbers in ExpPort.ini.
using System.Collections.Generic;
using System.IO;
using IniParser;
using IniParser.Model;
using Microsoft.Win32;
using Mono.Data.Sqlite;
using Newtonsoft.Json.Linq;

namespace ExpNodeConfig
{
    class Program
    {
        //network device types and their keys in ExpPort.ini
        private static readonly Dictionary<string, string> networkPortKeys = new Dictionary<string, string>
        {
            { "ADAM6000", "ADAM6K" }, { "TPC/UNO/PPC", "DiagAnyWhere" }, { "EKI", "EKI" }, { "SNMP", "SNMP" }
        };

        static void Main(string[] args)
        {
            if (args[0] == "0")
            {
                File.WriteAllText("expPointLimit", "0");
            }
            else if (File.Exists(args[1]))
            {
                JObject nodeDevList = JObject.Parse(File.ReadAllText(args[1]));
                string projName = (string)nodeDevList["ExpProjectName"];
                string nodeName = (string)nodeDevList["ExpNodeName"];
                AddNode(projName, nodeName);
                WritePorts(projName + "_" + nodeName, nodeDevList["ExpSelectedDevList"]);
            }
        }

        private static void AddNode(string projName, string nodeName)
        {
            string mdbFile = Registry.LocalMachine.OpenSubKey("SOFTWARE\\ODBC\\ODBC.INI\\bwdb_access").GetValue("DBQ").ToString();
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + mdbFile))
            {
                connection.Open();
                SqliteCommand command = connection.CreateCommand();
                command.CommandText = "insert or ignore into pProject (ProjName) values (@proj);" +
                    "insert or ignore into pNode (ProjIdbw, NodeName) select ProjIdbw, @node from pProject where ProjName = @proj";
                command.Parameters.AddWithValue("@proj", projName);
                command.Parameters.AddWithValue("@node", nodeName);
                command.ExecuteNonQuery();
            }
        }

        //a serial device takes the number of its COM port, each network kind the lowest number not already taken
        private static void WritePorts(string sectionName, JToken devList)
        {
            HashSet<string> taken = new HashSet<string>();
            foreach (JToken dev in devList)
            {
                if ((string)dev["devType"] == "ADAM2000" || (string)dev["devType"] == "ADAM4000")
                {
                    taken.Add(((string)dev["addr"]).Substring(3));
                }
            }

            var parser = new FileIniDataParser();
            IniData portData = File.Exists("ExpPort.ini") ? parser.ReadFile("ExpPort.ini") : new IniData();
            portData.Sections.RemoveSection(sectionName);
            portData.Sections.AddSection(sectionName);
            foreach (JToken dev in devList)
            {
                string key;
                if (networkPortKeys.TryGetValue((string)dev["devType"], out key) && portData[sectionName][key] == null)
                {
                    int portNumber = 1;
                    while (taken.Contains(portNumber.ToString()))
                    {
                        portNumber++;
                    }
                    taken.Add(portNumber.ToString());
                    portData[sectionName][key] = portNumber.ToString();
                }
            }
            parser.WriteFile("ExpPort.ini", portData);
        }
    }
}
