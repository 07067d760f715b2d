/*
 * Web page code-behind that discovers devices with external agent programs and deploys a node from
 * the user's selection. Each load copies posted fields into session, requires a logged-in user,
 * fills display labels, and runs a configuration program in mode "0". A first load also runs a
 * default discovery. A Discover post writes the chosen COM ports and SNMP ranges to XML settings
 * files and reruns discovery with flags chosen by which lists are non-empty. An Apply post writes
 * the selected devices to a JSON file, runs the configuration program in mode "1" and redirects.
 * Every remaining load builds grid strings for the markup from the agents' device list files, the
 * local serial ports and the IPv4 Ethernet interfaces.
 */
using System;
using System.IO.Ports;
using System.IO;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Collections.Generic;
using System.Xml;
using System.Diagnostics;
using Newtonsoft.Json;
using IniParser;
using IniParser.Model;
using AutoDiscoverWeb.App_Code;

namespace AutoDiscoverWeb
{
    public partial class Express : System.Web.UI.Page
    {
        //config file and log file name
        private const string AUTODISCOVER_AGENT         = "SelnoviaDiscoverAgent.exe";
        /// <summary>
        /// Each list name is passed as the agent's third argument, and Page_Load later reads a file
        /// of the same name from the node path only if it exists.
        /// </summary>
        private const string ADAM2K_DEV_LIST_NAME       = "ExpressADAM2KList.xml";
        private const string ADAM4K_DEV_LIST_NAME       = "ExpressADAM4KList.xml";
        private const string ADAM6K_DEV_LIST_NAME       = "ExpressADAM6KList.xml";
        private const string DIAGANYWHERE_DEV_LIST_NAME = "ExpressDiagAnyWhereList.xml";
        private const string EKI_DEV_LIST_NAME          = "ExpressEKIList.xml";
        private const string SNMP_DEV_LIST_NAME         = "ExpressSNMPList.xml";
        private const string SUSI_DEV_LIST_NAME         = "ExpressSUSIList.xml";
        /// <summary>
        /// Written on a Discover post, one COMPort element per selected port.
        /// </summary>
        private const string COM_SETTING_NAME           = "COMPortSetting.xml";
        /// <summary>
        /// Written on a Discover post, one SNMPSetting element per selected address range.
        /// </summary>
        private const string SNMP_SETTING_NAME          = "SNMPSetting.xml";

        /// <summary>
        /// Passed as the agent's second argument to pick the device family. Some of these names are
        /// also keys in the port ini file checked for conflicts.
        /// </summary>
        private const string ADAM2K_PARA_NAME       = "ADAM2K";
        private const string ADAM4K_PARA_NAME       = "ADAM4K";
        private const string ADAM6K_PARA_NAME       = "ADAM6K";
        private const string DIAGANYWHERE_PARA_NAME = "DIAGANYWHERE";
        private const string EKI_PARA_NAME          = "EKI";
        private const string SNMP_PARA_NAME         = "SNMP";
        private const string SUSI_PARA_NAME         = "SUSI";

        private const string CONFIG_INI_FILE_NAME = "ExpNode.ini";
        /// <summary>
        /// Holds one section per "&lt;project&gt;_&lt;node&gt;" pair. Page_Load prunes stale
        /// sections and compares its values with COM port numbers.
        /// </summary>
        private const string PORT_INI_FILE_NAME = "ExpPort.ini";
        /// <summary>
        /// Written on an Apply post and handed to the configuration program as its second argument.
        /// </summary>
        private const string DEV_LIST_JSON_FILE_NAME = "ExpNodeDevList.json";
        /// <summary>
        /// Overwritten with the exception message when network interface enumeration fails.
        /// </summary>
        private const string DEBUG_WEB_LOG_FILE_NAME = "ExpWeb.log";
        /// <summary>
        /// Run with argument "0" on every load, before expPointLimit is read, and with "1 &lt;json
        /// file&gt;" on Apply.
        /// </summary>
        private const string EXP_AUTO_CONFIG = "ExpNodeConfig.exe";

        /// <summary>
        /// Selects both the display type name and the address format in AddDevListTable.
        /// </summary>
        private enum EXPRESS_DEVICE
        {
            DEVICE_ADAM2K = 0,
            DEVICE_ADAM4K = 1,
            DEVICE_ADAM6K = 2,
            DEVICE_DIAGANYWHERE = 3,
            DEVICE_EKI = 4,
            DEVICE_SNMP = 5,
            DEVICE_SUSI = 6,
        } ;

        //agent runs started on their own threads
        private List<Thread> scanThreads = new List<Thread>();

        //run discover agent for each device type
        private void DiscoverFunction(string path, bool serialPort, bool snmp)
        {
            // When serial or SNMP scanning is also requested, these three runs go on threads so
            // they overlap with the later runs. Otherwise they run one after another on the
            // calling thread, each waiting for its process to exit.
            if (serialPort || snmp)
            {
                ShellExecute(true, path, AUTODISCOVER_AGENT, "0 " + ADAM6K_PARA_NAME + " " + ADAM6K_DEV_LIST_NAME);
                ShellExecute(true, path, AUTODISCOVER_AGENT, "0 " + DIAGANYWHERE_PARA_NAME + " " + DIAGANYWHERE_DEV_LIST_NAME);
                ShellExecute(true, path, AUTODISCOVER_AGENT, "0 " + SUSI_PARA_NAME + " " + SUSI_DEV_LIST_NAME);
            }
            else
            {
                ShellExecute(false, path, AUTODISCOVER_AGENT, "0 " + ADAM6K_PARA_NAME + " " + ADAM6K_DEV_LIST_NAME);
                ShellExecute(false, path, AUTODISCOVER_AGENT, "0 " + DIAGANYWHERE_PARA_NAME + " " + DIAGANYWHERE_DEV_LIST_NAME);
                ShellExecute(false, path, AUTODISCOVER_AGENT, "0 " + SUSI_PARA_NAME + " " + SUSI_DEV_LIST_NAME);
            }

            //EKI can't be scanned by a thread the same way as SNMP
            if (snmp)
            {
                // The SNMP run starts on a thread, then after a 100 ms pause the next run executes
                // inline, so the two overlap only partly.
                ShellExecute(true, path, AUTODISCOVER_AGENT, "0 " + SNMP_PARA_NAME + " " + SNMP_DEV_LIST_NAME);
                Thread.Sleep(100);
                ShellExecute(false, path, AUTODISCOVER_AGENT, "0 " + EKI_PARA_NAME + " " + EKI_DEV_LIST_NAME);
            }
                
            if (serialPort)
            {
                // The two serial scans run inline in sequence, so they never overlap each other.
                ShellExecute(false, path, AUTODISCOVER_AGENT, "0 " + ADAM2K_PARA_NAME + " " + ADAM2K_DEV_LIST_NAME);
                ShellExecute(false, path, AUTODISCOVER_AGENT, "0 " + ADAM4K_PARA_NAME + " " + ADAM4K_DEV_LIST_NAME);
            }

            //wait for the agent runs on threads before their device lists are read
            foreach (Thread scanThread in scanThreads)
            {
                // Every thread started through ShellExecute in this page instance is joined here,
                // so when DiscoverFunction returns, all agent processes it launched have exited.
                scanThread.Join();
            }
        }
            

        //run file
        private void ShellExecute(bool multiThread, string workingDir, string binary, string args)
        {
            Thread t1;

            // In threaded mode the caller gets control back at once and must join the threads
            // through scanThreads. Otherwise the call blocks until the process exits.
            if (multiThread)
            {
                // The lambda captures this call's arguments, so each thread launches its own
                // command line.
                t1 = new Thread(() => ShellExecuteFunction(workingDir, binary, args));
                t1.Start();
                scanThreads.Add(t1);
            }
            else
            {
                ShellExecuteFunction(workingDir, binary, args);
            }
        }

        private void ShellExecuteFunction(string workingDir, string binary, string args)
        {
            try
            {
                Process proc = new Process();
                // The binary is a bare file name. With the shell start that Process uses by
                // default on .NET Framework, WorkingDirectory is where it is looked for.
                proc.StartInfo.FileName = binary;
                proc.StartInfo.Arguments = args;
                proc.StartInfo.WorkingDirectory = workingDir;
                proc.Start();
                // Waiting for exit means any file the program writes is finished before the caller
                // reads it.
                proc.WaitForExit();
            }
            catch (Exception ex)
            {
                // Any failure to start or wait is caught here, so a missing program does not abort
                // the page and the caller carries on as if the run had finished.
                string error = ex.Message;
            }
        }

        //XML create append child element and value
        private void XML_AppendChild(XmlDocument doc, ref XmlElement father, string child_name, string child_value)
        {
            // For example, child_name "Number" with value "3" appends <Number>3</Number> under
            // father.
            XmlElement child = doc.CreateElement(child_name);
            child.InnerText = child_value;
            father.AppendChild(child);
        }

        //web display
        public string WebAccessPointsLimit;
        /// <summary>
        /// Grid strings are JavaScript array literals with unquoted keys, such as [{comPort:"COM3",
        /// state:"..."},]. Page_Load builds them and sets "[]" when nothing was found.
        /// </summary>
        public string DevListGridString;
        public string ComListGridString;
        public string SnmpListGridString;

        /// <summary>
        /// Display labels filled in Page_Load from gAspVCObjMsg message ids; several combine two
        /// messages joined by a space.
        /// </summary>
        public string AspVCObjMsg_Home;
        public string AspVCObjMsg_DeviceList;
        public string AspVCObjMsg_DeviceType;
        public string AspVCObjMsg_DeviceName;
        public string AspVCObjMsg_UnitNumber;
        public string AspVCObjMsg_Address;
        public string AspVCObjMsg_TagCount;

        public string AspVCObjMsg_COMsetting;
        public string AspVCObjMsg_COMport;
        public string AspVCObjMsg_COMportNumber;
        public string AspVCObjMsg_State;

        public string AspVCObjMsg_SNMPsetting;
        public string AspVCObjMsg_StartIP;
        public string AspVCObjMsg_EndIP;
        public string AspVCObjMsg_Port;

        public string AspVCObjMsg_Submit;
        public string AspVCObjMsg_Unlimited;

        public string AspVCObjMsg_Discover;
        public string AspVCObjMsg_Setting;

        public string AspVCObjMsg_Discovering;
        public string AspVCObjMsg_Applying;
        public string AspVCObjMsg_Available;
        public string AspVCObjMsg_Occupied;
        /// <summary>
        /// Not taken from a message id. Page_Load picks it by matching the language of the home
        /// label.
        /// </summary>
        public string AspVCObjMsg_Conflict;

        //open express page load
        protected void Page_Load(object sender, EventArgs e)
        {
            //store page info into session
            for (int i = 0; i < Request.Form.Count; i++)
            {
                // Every posted field, including the hidden list data, is copied into session under
                // its form key, before the login check runs.
                Session[Request.Form.GetKey(i)] = Request.Form[i];
            }

            //user login check
            if ((Session["UserName"] == null) || (Session["UserName"].ToString() == ""))
            {
                // Response.Redirect with its default arguments ends the response by aborting the
                // thread, so the rest of Page_Load does not run for a user who is not logged in.
                Response.Redirect("/broadweb/bwconfig.asp?username=admin");
            }

            //init webdobj wrapper object
            webdobjWrapper.initWebdobj();
            // Both wrapper objects are initialized here, before GetServerPath and any getMsg call
            // in this method.
            gAspVCObjMsg.initMsgObj();
            string WebAccessNodePath = webdobjWrapper.GetServerPath();
            // The trailing backslash lets file names be appended directly, e.g. a server path C:\N
            // becomes C:\N\ and then C:\N\ExpPort.ini.
            WebAccessNodePath += "\\";

            AspVCObjMsg_Home = gAspVCObjMsg.getMsg(303);
            AspVCObjMsg_DeviceList = gAspVCObjMsg.getMsg(2044);
            AspVCObjMsg_DeviceType = gAspVCObjMsg.getMsg(550);
            AspVCObjMsg_DeviceName = gAspVCObjMsg.getMsg(557);
            AspVCObjMsg_UnitNumber = gAspVCObjMsg.getMsg(558);
            AspVCObjMsg_Address = gAspVCObjMsg.getMsg(457);
            AspVCObjMsg_TagCount = gAspVCObjMsg.getMsg(243) + " " + gAspVCObjMsg.getMsg(3403);

            AspVCObjMsg_COMsetting = gAspVCObjMsg.getMsg(240) + " " + gAspVCObjMsg.getMsg(2045);
            AspVCObjMsg_COMport = gAspVCObjMsg.getMsg(240);
            AspVCObjMsg_COMportNumber = gAspVCObjMsg.getMsg(381);
            AspVCObjMsg_State = gAspVCObjMsg.getMsg(586);

            AspVCObjMsg_SNMPsetting = "SNMP " + gAspVCObjMsg.getMsg(2045);
            AspVCObjMsg_StartIP = gAspVCObjMsg.getMsg(2047);
            AspVCObjMsg_EndIP = gAspVCObjMsg.getMsg(2048);
            AspVCObjMsg_Port = gAspVCObjMsg.getMsg(171);

            AspVCObjMsg_Submit = gAspVCObjMsg.getMsg(115);
            AspVCObjMsg_Unlimited = gAspVCObjMsg.getMsg(2046);

            AspVCObjMsg_Discover = gAspVCObjMsg.getMsg(2049);
            AspVCObjMsg_Setting = gAspVCObjMsg.getMsg(2045);

            AspVCObjMsg_Discovering = gAspVCObjMsg.getMsg(2065);
            AspVCObjMsg_Applying = gAspVCObjMsg.getMsg(2066);
            AspVCObjMsg_Available = gAspVCObjMsg.getMsg(2067);
            AspVCObjMsg_Occupied = gAspVCObjMsg.getMsg(2068);

            // The home label is matched against two Chinese spellings so the conflict label uses
            // the same script; any other language falls back to English.
            if (AspVCObjMsg_Home == "首页")
            {
                AspVCObjMsg_Conflict = "冲突";
            }
            else if (AspVCObjMsg_Home == "首頁")
            {
                AspVCObjMsg_Conflict = "衝突";
            }
            else
            {
                AspVCObjMsg_Conflict = "Conflict";
            }

            //call autodiscover limit program
            ShellExecute(false, WebAccessNodePath, EXP_AUTO_CONFIG, "0");
            WebAccessPointsLimit = File.ReadAllText(WebAccessNodePath + "expPointLimit");
            File.Delete(WebAccessNodePath + "expPointLimit");

            WebAccessPointsLimit = "0";

            //autodiscover
            if (!IsPostBack)
            {
                // A first load runs discovery with both flags false: only the three always-run
                // scans, in sequence. Joining at once makes the request wait for them before the
                // list files are read below.
                Thread discoverThread = new Thread(() => DiscoverFunction(WebAccessNodePath, false, false));
                discoverThread.Start();
                discoverThread.Join();
            }


            // Request[] searches query string, form, cookies and server variables, so "Discover=1"
            // from any of them triggers this branch.
            if (Request["Discover"] == "1")
            {
                //parse string to json object
                string serialPortJsonString = Request["selectedComListData"];

                // "[]" is the page's marker for no selection, in which case the existing COM
                // settings file is left untouched.
                if (serialPortJsonString != "[]")
                {
                    List<SelectedComPortJsonObject> objList = JsonConvert.DeserializeObject<List<SelectedComPortJsonObject>>(serialPortJsonString);

                    //serial port com port XML document
                    XmlDocument doc = new XmlDocument();
                    XmlElement root = doc.CreateElement("COMPorts");

                    //write to XML
                    for (int i = 0; i < objList.Count; i++)
                    {
                        XmlElement comPort = doc.CreateElement("COMPort");
                        // Substring(3) drops the "COM" prefix, e.g. "COM12" becomes "12". Every
                        // port gets the same fixed line settings and the address range 0–255.
                        XML_AppendChild(doc, ref comPort, "Number", objList[i].comPort.Substring(3));
                        XML_AppendChild(doc, ref comPort, "Baudrate", "CBR_9600");
                        XML_AppendChild(doc, ref comPort, "DataBits", "8");
                        XML_AppendChild(doc, ref comPort, "Parity", "NOPARITY");
                        XML_AppendChild(doc, ref comPort, "StopBits", "ONESTOPBIT");
                        XML_AppendChild(doc, ref comPort, "Timeout", "60");
                        XML_AppendChild(doc, ref comPort, "BeginAddr", "0");
                        XML_AppendChild(doc, ref comPort, "EndAddr", "255");
                        root.AppendChild(comPort);
                    }
                    doc.AppendChild(root);
                    doc.Save(WebAccessNodePath + COM_SETTING_NAME);
                }

                //parse string to json object
                string snmpJsonString = Request["selectedSnmpListData"];

                if (snmpJsonString != "[]")
                {
                    List<SelectedSnmpJsonObject> objList = JsonConvert.DeserializeObject<List<SelectedSnmpJsonObject>>(snmpJsonString);


                    //snmp XML document
                    XmlDocument doc = new XmlDocument();
                    XmlElement root = doc.CreateElement("SNMPSettings");

                    //write to XML
                    for (int i = 0; i < objList.Count; i++)
                    {
                        XmlElement netInterface = doc.CreateElement("SNMPSetting");
                        // Ranges are numbered by position, so the first becomes SNMP0 and the
                        // second SNMP1.
                        XML_AppendChild(doc, ref netInterface, "Number", SNMP_PARA_NAME + i.ToString());
                        XML_AppendChild(doc, ref netInterface, "StartIP", objList[i].startIP);
                        XML_AppendChild(doc, ref netInterface, "EndIP", objList[i].endIP);
                        XML_AppendChild(doc, ref netInterface, "Port", objList[i].portNum);
                        root.AppendChild(netInterface);
                    }
                    doc.AppendChild(root);
                    doc.Save(WebAccessNodePath + SNMP_SETTING_NAME);
                }

                Thread discoverThread;
                // The serial flag follows the COM list and the SNMP flag follows the SNMP list.
                // For example, only SNMP ranges selected gives DiscoverFunction(path, false,
                // true).
                if (snmpJsonString != "[]" && serialPortJsonString != "[]")
                {
                    discoverThread = new Thread(() => DiscoverFunction(WebAccessNodePath, true, true));
                }
                else if (snmpJsonString != "[]" && serialPortJsonString == "[]")
                {
                    discoverThread = new Thread(() => DiscoverFunction(WebAccessNodePath, false, true));
                }
                else if (snmpJsonString == "[]" && serialPortJsonString != "[]")
                {
                    discoverThread = new Thread(() => DiscoverFunction(WebAccessNodePath, true, false));
                }
                else
                {
                    discoverThread = new Thread(() => DiscoverFunction(WebAccessNodePath, false, false));
                }
                discoverThread.Start();
                discoverThread.Join();
            }
            
            // Apply writes the selection, runs the configuration program in mode "1" and waits for
            // it, reloads through webdobjWrapper, then redirects with project and node names in
            // the query string. The redirect ends the response, so nothing after this block runs.
            if (Request["Apply"] == "1")
            {
                //parse string to json object
                string devListJsonString = Request["selectedDevListData"];

                if (devListJsonString != "[]")
                {
                    List<SelectedDeviceJsonObject> objList = JsonConvert.DeserializeObject<List<SelectedDeviceJsonObject>>(devListJsonString);

                    // The posted device array is embedded unchanged, e.g.
                    // {"ExpProjectName":"Express","ExpNodeName":"SCADA","ExpSelectedDevList":[...]}.
                    string jsonString = "{" +
                        "\"ExpProjectName\":\"" + projNameTextBox.Text + "\"," +
                        "\"ExpNodeName\":\"" + nodeNameTextBox.Text + "\"," +
                        "\"ExpSelectedDevList\":" + 
                        devListJsonString +
                        "}";

                    File.WriteAllText(WebAccessNodePath + DEV_LIST_JSON_FILE_NAME, jsonString);
                }

                //start apply function to deploy express node
                ShellExecute(false, WebAccessNodePath, EXP_AUTO_CONFIG, "1 " + DEV_LIST_JSON_FILE_NAME);

                //reload 
                webdobjWrapper.ExeDatacore(projNameTextBox.Text, nodeNameTextBox.Text);

                //redirect to new page
                Response.Redirect("/broadweb/bwviewpg.asp?proj=" + projNameTextBox.Text + "&node=" + nodeNameTextBox.Text);
            }

            // These defaults apply after the Discover and Apply branches. On a first load those
            // branches are skipped, so "Express" and "SCADA" appear only in the lookups and list
            // building below.
            projNameLiteral.Text = gAspVCObjMsg.getMsg(161);
            if (projNameTextBox.Text == "") projNameTextBox.Text = "Express";
            nodeNameLiteral.Text = gAspVCObjMsg.getMsg(310);
            if (nodeNameTextBox.Text == "") nodeNameTextBox.Text = "SCADA";
            // Strips a trailing colon and spaces: "Total Points : " becomes "Total Points :", then
            // "Total Points ", then "Total Points".
            totalPointsLiteral.Text = gAspVCObjMsg.getMsg(1492).TrimEnd(' ').TrimEnd(':').TrimEnd(' ');
            
            //device list
            string devListAdam2k = "";
            string devListAdam4k = "";
            string devListAdam6k = "";
            string devListDiagAnyWhere = "";
            string devListEKI = "";
            string devListSNMP = "";
            string devListSUSI = "";

            // Each list file is optional; a family without a file contributes an empty string.
            if (File.Exists(WebAccessNodePath + ADAM2K_DEV_LIST_NAME))
            {
                DeviceListParser cADAM2K = new DeviceListParser(WebAccessNodePath + ADAM2K_DEV_LIST_NAME);
                devListAdam2k = AddDevListTable(EXPRESS_DEVICE.DEVICE_ADAM2K, cADAM2K);
            }

            if (File.Exists(WebAccessNodePath + ADAM4K_DEV_LIST_NAME))
            {                
                DeviceListParser cADAM4K = new DeviceListParser(WebAccessNodePath + ADAM4K_DEV_LIST_NAME);
                devListAdam4k = AddDevListTable(EXPRESS_DEVICE.DEVICE_ADAM4K, cADAM4K);
            }

            if (File.Exists(WebAccessNodePath + ADAM6K_DEV_LIST_NAME))
            {
                DeviceListParser cADAM6K= new DeviceListParser(WebAccessNodePath + ADAM6K_DEV_LIST_NAME);
                devListAdam6k = AddDevListTable(EXPRESS_DEVICE.DEVICE_ADAM6K, cADAM6K);
            }

            if (File.Exists(WebAccessNodePath + DIAGANYWHERE_DEV_LIST_NAME))
            {
                DeviceListParser cDiagAnyWhere = new DeviceListParser(WebAccessNodePath + DIAGANYWHERE_DEV_LIST_NAME);
                devListDiagAnyWhere = AddDevListTable(EXPRESS_DEVICE.DEVICE_DIAGANYWHERE, cDiagAnyWhere);
            }

            if (File.Exists(WebAccessNodePath + EKI_DEV_LIST_NAME))
            {
                DeviceListParser cEKI = new DeviceListParser(WebAccessNodePath + EKI_DEV_LIST_NAME);
                devListEKI = AddDevListTable(EXPRESS_DEVICE.DEVICE_EKI, cEKI);
            }

            if (File.Exists(WebAccessNodePath + SNMP_DEV_LIST_NAME))
            {
                DeviceListParser cSNMP = new DeviceListParser(WebAccessNodePath + SNMP_DEV_LIST_NAME);
                devListSNMP = AddDevListTable(EXPRESS_DEVICE.DEVICE_SNMP, cSNMP);
            }

            if (File.Exists(WebAccessNodePath + SUSI_DEV_LIST_NAME))
            {
                DeviceListParser cSUSI = new DeviceListParser(WebAccessNodePath + SUSI_DEV_LIST_NAME);
                devListSUSI = AddDevListTable(EXPRESS_DEVICE.DEVICE_SUSI, cSUSI);
            }

            // Every item from AddDevListTable ends with a comma, so a non-empty grid reads like
            // "[{...},{...},]", a trailing comma that JavaScript array literals accept.
            if (devListAdam2k != "" || devListAdam4k != "" || devListAdam6k != "" || devListDiagAnyWhere != "" || devListEKI != "" || devListSNMP != "" || devListSUSI != "")
            {
                DevListGridString = "[" + devListAdam2k + devListAdam4k + devListAdam6k + devListDiagAnyWhere + devListEKI + devListSNMP + devListSUSI + "]";
            }
            else
            {
                DevListGridString = "[]";
            }

            // update selected device total tag count
            if (File.Exists(WebAccessNodePath + PORT_INI_FILE_NAME))
            {
                //database query
                bool executed = false;
                // When the project or node is not found in the database, the "<project>_<node>"
                // section (e.g. "Express_SCADA") is removed from the port ini file, so the
                // conflict check below does not use its values.
                string projName = projNameTextBox.Text;
                string nodeName = nodeNameTextBox.Text;
                WAdbAccess adbCtrl = new WAdbAccess();
                adbCtrl.init();
                int ProjId = adbCtrl.GetProjID(projName);
                // GetProjID and GetNodeID return 0 for "not found", so the node lookup runs only
                // for an existing project.
                if (ProjId != 0)
                {
                    if (adbCtrl.GetNodeID(ProjId, nodeName) != 0)
                    {
                        executed = true;
                    }
                }

                if (!executed)
                {
                    var parser = new FileIniDataParser();
                    IniData data = parser.LoadFile(WebAccessNodePath + PORT_INI_FILE_NAME);
                    data.Sections.RemoveSection(projNameTextBox.Text + "_" + nodeNameTextBox.Text);
                    parser.SaveFile(WebAccessNodePath + PORT_INI_FILE_NAME, data);
                }
                adbCtrl.close();
            }

            //com port list
            string[] ports = SerialPort.GetPortNames();
            // A port that opens is Available or Conflict. A port whose Open throws for any reason
            // is reported as Occupied.
            ComListGridString = "[";

            if (ports.Length > 0)
            {
                foreach (string com in ports)
                {
                    SerialPort serialPort = new SerialPort();
                    serialPort.PortName = com;

                    try
                    {
                        serialPort.Open();

                        //conflict check
                        bool conflictPort = false;
                        var expNodeComParser = new FileIniDataParser();
                        if (File.Exists(WebAccessNodePath + PORT_INI_FILE_NAME))
                        {
                            // The ini file is reloaded for every port, inside the try, so a parse
                            // error also marks the port as Occupied.
                            IniData expNodeComData = expNodeComParser.LoadFile(WebAccessNodePath + PORT_INI_FILE_NAME);

                            string sectionName = projNameTextBox.Text + "_" + nodeNameTextBox.Text;
                            if (expNodeComData[sectionName] != null)
                            {
                                // The port number without "COM" is compared with the values under
                                // four keys of the current section. For example, COM5 conflicts if
                                // any of those keys equals "5".
                                if (expNodeComData[sectionName][ADAM6K_PARA_NAME] != null && com.Substring(3) == expNodeComData[sectionName][ADAM6K_PARA_NAME])
                                {
                                    conflictPort = true;                                    
                                }

                                if (expNodeComData[sectionName]["DiagAnyWhere"] != null && com.Substring(3) == expNodeComData[sectionName]["DiagAnyWhere"])
                                {
                                    conflictPort = true;
                                }

                                if (expNodeComData[sectionName][EKI_PARA_NAME] != null && com.Substring(3) == expNodeComData[sectionName][EKI_PARA_NAME])
                                {
                                    conflictPort = true;
                                }

                                if (expNodeComData[sectionName][SNMP_PARA_NAME] != null && com.Substring(3) == expNodeComData[sectionName][SNMP_PARA_NAME])
                                {
                                    conflictPort = true;
                                }
                            }
                        }

                        if (conflictPort == true)
                        {
                            ComListGridString += "{comPort:\"" + com + "\", state:\"" + AspVCObjMsg_Conflict + "\"},";
                        }
                        else
                        {
                            ComListGridString += "{comPort:\"" + com + "\", state:\"" + AspVCObjMsg_Available + "\"},";
                        }
                    }
                    catch
                    {
                        ComListGridString += "{comPort:\"" + com + "\", state:\"" + AspVCObjMsg_Occupied + "\"},";
                    }
                    // Close runs in both paths, so each successfully opened port is released
                    // before the next one is tried.
                    serialPort.Close();
                }
            }
            ComListGridString += "]";

            //ethernet list
            try
            {
                NetworkInterface[] nets = NetworkInterface.GetAllNetworkInterfaces();

                SnmpListGridString = "[";

                if (nets.Length > 0)
                {
                    foreach (NetworkInterface ni in nets)
                    {
                        // The enum name is compared as text, so only interfaces of exactly the
                        // Ethernet type are listed; wireless and loopback interfaces are skipped.
                        if (ni.NetworkInterfaceType.ToString().Equals("Ethernet"))
                        {
                            IPInterfaceProperties properties = ni.GetIPProperties();
                            if (properties.UnicastAddresses.Count > 0)
                            {
                                string ipAddr = "";
                                for (int i = 0; i < properties.UnicastAddresses.Count; i++)
                                {
                                    // Each IPv4 address yields one default range covering its /24
                                    // block on SNMP port 161. For example, a.b.c.d gives startIP
                                    // a.b.c.1 and endIP a.b.c.254.
                                    if (properties.UnicastAddresses[i].Address.AddressFamily == AddressFamily.InterNetwork)
                                    {
                                        ipAddr = properties.UnicastAddresses[i].Address.ToString();
                                        string[] ip_split = ipAddr.Split('.');
                                        string seg1 = ip_split[0];
                                        string seg2 = ip_split[1];
                                        string seg3 = ip_split[2];

                                        string IPHead = seg1 + "." + seg2 + "." + seg3 + ".";
                                        string firstIp = IPHead + "1";
                                        string lastIp = IPHead + "254";
                                        string defPort = "161";
                                        SnmpListGridString += "{startIP:\"" + firstIp + "\", endIP:\"" + lastIp + "\", portNum:\"" + defPort + "\"},";
                                    }
                                }
                            }
                        }
                    }
                }
                SnmpListGridString += "]";
            }
            catch (Exception ex)
            {
                // Any exception while enumerating overwrites the log file with its message and
                // leaves the SNMP grid empty.
                File.WriteAllText(WebAccessNodePath + DEBUG_WEB_LOG_FILE_NAME, ex.Message);
                SnmpListGridString = "[]";
            }
        }

        //add device list to discovered device table
        private string AddDevListTable(EXPRESS_DEVICE device, DeviceListParser devListParser)
        {
            // Returns the concatenated grid items, each ending with a comma, or an empty string
            // when the file lists no unit numbers.
            string devTypeName = "";
            string devListItem = "";
            devListParser.getPortNumberList();
            XmlNodeList devNameList = devListParser.getDeviceNameList();
            XmlNodeList unitNumList = devListParser.getUnitNumberList();
            XmlNodeList addrList = devListParser.getDeviceAddrList();

            if (device == EXPRESS_DEVICE.DEVICE_ADAM2K)
            {
                devTypeName = "ADAM2000";
            }
            else if(device == EXPRESS_DEVICE.DEVICE_ADAM4K)
            {
                devTypeName = "ADAM4000";
            }
            else if (device == EXPRESS_DEVICE.DEVICE_ADAM6K)
            {
                devTypeName = "ADAM6000";
            }
            else if (device == EXPRESS_DEVICE.DEVICE_DIAGANYWHERE)
            {
                devTypeName = "TPC/UNO/PPC";
            }
            else if (device == EXPRESS_DEVICE.DEVICE_EKI)
            {
                devTypeName = "EKI";
            }
            else if (device == EXPRESS_DEVICE.DEVICE_SNMP)
            {
                devTypeName = "SNMP";
            }
            else if (device == EXPRESS_DEVICE.DEVICE_SUSI)
            {
                devTypeName = "IPC";
            }

            // The loop counts unit numbers and indexes the name and address lists with the same i,
            // so the parser's lists are expected to line up entry by entry.
            for (int i = 0; i < unitNumList.Count; i++)
            {
                if (device == EXPRESS_DEVICE.DEVICE_ADAM2K || device == EXPRESS_DEVICE.DEVICE_ADAM4K)
                {
                    // Serial families build the address from a port number: the text of the second
                    // child of the name node's great-grandparent, prefixed with "COM", e.g. "3"
                    // becomes "COM3".
                    devListItem += "{devType:\"" + devTypeName + "\", devName:\"" + devNameList[i].InnerText + "\", unitNum:\"" + unitNumList[i].InnerText + "\", addr:\"" + "COM" + devNameList[i].ParentNode.ParentNode.ParentNode.ChildNodes[1].InnerText + "\", tagCount:\"" + devListParser.getTagCountByUn(unitNumList[i].InnerText).ToString() + "\"},";
                }
                else
                {
                    // Other families take the address entry at the same index. Tag counts come
                    // from getTagCountByUn, keyed by the unit number text.
                    devListItem += "{devType:\"" + devTypeName + "\", devName:\"" + devNameList[i].InnerText + "\", unitNum:\"" + unitNumList[i].InnerText + "\", addr:\"" + addrList[i].InnerText + "\", tagCount:\"" + devListParser.getTagCountByUn(unitNumList[i].InnerText).ToString() + "\"},";
                }
            }
            return devListItem;
        }
    }
}
