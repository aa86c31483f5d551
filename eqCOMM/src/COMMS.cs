/*
 * Tracks USB serial adapters on a Windows host through WMI and keeps the shared port table
 * COMMS.portDic in step with them. The file also holds protocol command codes, torque unit helpers
 * and plain record types. VCPMonitor's constructor starts a thread that subscribes to WMI creation
 * and deletion events for Win32_PnPEntity. The event handlers filter devices by VID/PID
 * substrings, take the COM name from the caption, and add, reset or remove RCVREC entries under
 * lock (COMMS.portDic), posting QPACKET notices to bQueue once setQueue has supplied one.
 * CMM.getSerialPorts runs a one-off WMI scan filtered by a bit mask, and loadMonitoredPorts
 * rebuilds the same table from that scan under the same lock.
 */
using Microsoft.Win32;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Threading;


namespace eqCOMM
{
    /// <summary>
    /// Watches WMI for plug-in and removal of known USB serial adapters and keeps COMMS.portDic in
    /// step, under lock (COMMS.portDic). It posts QPACKET notices to bQueue when one has been set.
    /// </summary>
    public class VCPMonitor : IDisposable
    {
        /// <summary>
        /// insertWatcher receives __InstanceCreationEvent notices and removeWatcher receives
        /// __InstanceDeletionEvent notices, both for Win32_PnPEntity.
        /// </summary>
        private ManagementEventWatcher insertWatcher;
        private ManagementEventWatcher removeWatcher;
        /// <summary>
        /// Every access goes through ?., so a null value here is tolerated by Dispose and close.
        /// </summary>
        private ManagementEventWatcher usbWatcher;
        private Thread monitorThread;
        /// <summary>
        /// Static, so one queue is shared by every VCPMonitor instance; while it is null the
        /// handlers still update portDic but post no notices.
        /// </summary>
        public static BlockingCollection<QPACKET> bQueue;
        /// <summary>
        /// Returns as soon as the thread has started, so plug events can be handled before the
        /// caller gets to setQueue.
        /// </summary>
        public VCPMonitor()

        {
            // The watchers are created on a separate thread. insertWatcher and removeWatcher stay
            // null until that thread has run, so Dispose and close wait for it first.
            monitorThread = new Thread(usbSerialMonitor);
            monitorThread.Start();

        }
        /// <summary>
        /// Replaces the shared queue for all monitors and always returns true; events handled
        /// before the call produce no notice, and passing null turns notices off again.
        /// </summary>
        public static bool setQueue(BlockingCollection<QPACKET> qq)
        {
            bQueue = qq;
            return true;
        }

        public void Dispose()
        {
            // Joining first guarantees usbSerialMonitor has assigned both watchers; a Dispose
            // straight after construction would otherwise find them null.
            monitorThread.Join();
            insertWatcher.Dispose();
            removeWatcher.Dispose();
            usbWatcher?.Dispose();
        }

        /// <summary>
        /// Stops event delivery but keeps the watcher objects, so Dispose can still be called
        /// afterward to release them.
        /// </summary>
        public void close()
        {
            monitorThread.Join();
            insertWatcher.Stop();
            removeWatcher.Stop();
            usbWatcher?.Stop();
        }
        /// <summary>
        /// Scans every Win32_PnPEntity for a PNPDeviceID holding both the VID_ and PID_ substrings,
        /// formatted as four upper-case hex digits, e.g. vid 0x12AB gives "VID_12AB". The loop does
        /// not stop at the first hit, so each matching device is printed, and the result is true if
        /// any matched.
        /// </summary>
        public static bool checkUSBDeviceExisted(ushort vid, ushort pid)
        {
            ManagementObjectCollection managementobject;
            bool docked = false;
            string vprefix = string.Format("VID_{0:X4}", vid);   //interface usb port
            string pprefix = string.Format("PID_{0:X4}", pid);
            using (var ms = new ManagementObjectSearcher("Select * From Win32_PnPEntity"))
            {
                managementobject = ms.Get();
                foreach (ManagementBaseObject p in managementobject)
                {
                    string devuid = (string)p.GetPropertyValue("PNPDeviceID");
                    string name = (string)p.GetPropertyValue("Name");
                    // Contains is an ordinal, case-sensitive search, which is why the X4 format
                    // with upper-case hex digits matters here.
                    if (devuid.Contains(vprefix) && devuid.Contains(pprefix))
                    {
                        Console.WriteLine("{0}::{1} Found!", name, devuid);
                        docked = true;
                    }

                }
            }
            return docked;
        }

        /// <summary>
        /// Raised on a WMI event thread rather than the thread that built the monitor, which is why
        /// portDic is only touched inside its lock. A device is accepted by known substrings in
        /// PNPDeviceID, and its COM name then comes from the Caption.
        /// </summary>
        private void usbSerialInserted(object sender, EventArrivedEventArgs e)
        {
            // TargetInstance is the Win32_PnPEntity object whose creation triggered the event.
            ManagementBaseObject instance = (ManagementBaseObject)e.NewEvent["TargetInstance"];
            string devuid = (string)instance["PNPDeviceID"];
            string name = (string)instance["Name"];
            // e.g. USB\VID_10C4&PID_EA60&REV_0100
            // VID and PID are what we're looking for
            Console.WriteLine("{0}::{1} Inserted...", name, devuid);


            // Some tests check the vendor id alone, so any product of that vendor qualifies, while
            // the others need both ids. This list also has a VID_0483/PID_DF11 test that
            // usbSerialRemoved and getSerialPorts do not make.
            bool emb_dev = false;
            if (devuid.Contains("VID_10C4") && devuid.Contains("PID_EA60"))
            {
                emb_dev = true;
            }
            else if (devuid.Contains("VID_0483") && devuid.Contains("PID_5740"))
            {
                emb_dev = true;
            }
            else if (devuid.Contains("VID_067B"))
            {
                emb_dev = true;
            }
            else if (devuid.Contains("VID_F055") && devuid.Contains("PID_2838"))
            {
                emb_dev = true;
            }
            else if (devuid.Contains("VID_32E5"))
            {
                emb_dev = true;
            }
            else if (devuid.Contains("VID_1A86") && devuid.Contains("PID_7523"))
            {
                emb_dev = true;
            }
            else if (devuid.Contains("VID_0483") && devuid.Contains("PID_DF11"))
            {
                emb_dev = true;
            }
			else if (devuid.Contains("VID_0416"))
			{
				emb_dev = true;
				Console.WriteLine("Found {0}", name);
			}
			if (emb_dev)
            {


                string caption = (string)instance["Caption"];
                // The caption is expected to look like "Name (COM5)". After splitting on the
                // parentheses, the port name is the last piece, also when the name has
                // parentheses of its own.
                string[] parts = caption.Split(new string[] { "(", ")" }, StringSplitOptions.RemoveEmptyEntries);
                // A caption with no parenthesis yields a single part and is skipped, and so is any
                // caption without "COM" in it.
                if (parts.Length > 1)
                {
                    if (caption.Contains("COM"))
                    {
                        string portNo = parts[parts.Length - 1];
                        // Holding the lock across the lookup, openDevice and Add makes
                        // check-then-add one step with respect to usbSerialRemoved and
                        // loadMonitoredPorts, which take the same lock.
                        lock (COMMS.portDic)
                        {
                            if (!COMMS.portDic.ContainsKey(portNo))
                            {
                                RCVREC rec = new RCVREC();
                                rec.portName = portNo;
                                // The record is opened before it is stored, and state is set to
                                // NONE after openDevice returns, replacing whatever openDevice
                                // left in it.
                                COMMS.openDevice(ref rec);
                                rec.state = DSTA.NONE;
                                COMMS.portDic.Add(portNo, rec);
                                Console.WriteLine(string.Format("Add port ({0}) to uarts", portNo));
                                if (bQueue != null)
                                {
                                    // Posted while the lock is still held, so a consumer that
                                    // locks portDic on receipt waits until the add is complete.
                                    bQueue.Add(new QPACKET { deviceInserted = true, Tag = rec });
                                }
                            }
                            else
                            {
                                // A port already in the table is not reopened; only its state goes
                                // back to NONE. This is the path taken when usbSerialRemoved kept
                                // an FWUPG entry.
                                COMMS.portDic[portNo].state = DSTA.NONE;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Applies the same vendor tests as the insert handler, minus the DF11 pair, and the same
        /// caption parsing, then closes the port and drops the entry, unless its state says
        /// otherwise.
        /// </summary>
        private void usbSerialRemoved(object sender, EventArrivedEventArgs e)
        {
            ManagementBaseObject instance = (ManagementBaseObject)e.NewEvent["TargetInstance"];
            bool emb_dev = false;
            string devuid = (string)instance["PNPDeviceID"];
            string name = (string)instance["Name"];
            Console.WriteLine("{0}::{1} removed!", name, devuid);

            if (devuid.Contains("VID_10C4") && devuid.Contains("PID_EA60"))
            {
                emb_dev = true;
            }
            else if (devuid.Contains("VID_0483") && devuid.Contains("PID_5740"))
            {
                emb_dev = true;
            }
            else if (devuid.Contains("VID_067B"))
            {
                emb_dev = true;
            }
            else if (devuid.Contains("VID_F055") && devuid.Contains("PID_2838"))
            {
                emb_dev = true;
            }
            else if (devuid.Contains("VID_32E5"))
            {
                emb_dev = true;
            }
            else if (devuid.Contains("VID_1A86") && devuid.Contains("PID_7523"))
            {
                emb_dev = true;
            }
			else if (devuid.Contains("VID_0416"))
			{
				emb_dev = true;
			}
			if (emb_dev)
            {
                string caption = (string)instance["Caption"];
                string[] parts = caption.Split(new string[] { "(", ")" }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length > 1)
                {
                    if (caption.Contains("COM"))
                    {
                        string portNo = parts[parts.Length - 1];
                        lock (COMMS.portDic)
                        {
                            RCVREC rec;//! for mcu dev
                            // A removed port that is not in the table, such as one left out by
                            // loadMonitoredPorts' mask, is ignored.
                            if (COMMS.portDic.TryGetValue(portNo, out rec))
                            {
                                // An FWUPG entry is left in the table untouched, so the insert
                                // event that follows re-enumeration finds it and only resets its
                                // state.
                                if (rec.state == DSTA.FWUPG)
                                {
                                    Console.WriteLine(string.Format("FW Upgrading, temporary Removing {0} ...", portNo));//!  FW ugrading, port stays open
                                }
                                else
                                {
                                    if (bQueue != null)
                                    {
                                        // The notice goes out before closeDevice and the removal,
                                        // and because the lock is held, a consumer that locks
                                        // portDic sees the table only after both are done.
                                        bQueue.Add(new QPACKET { deviceRemoved = true, Tag = rec });
                                    }
                                    COMMS.closeDevice(ref rec);
                                    // Keyed by rec.portName, which equals portNo for records made
                                    // by the insert handler and loadMonitoredPorts, since both set
                                    // portName from the key.
                                    if (COMMS.portDic.ContainsKey(rec.portName))
                                    {
                                        Console.WriteLine(string.Format("Remove {0} from COMMS.portDic", portNo));
                                        COMMS.portDic.Remove(rec.portName);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Body of monitorThread. It builds both watchers, hooks the handlers before Start so no
        /// early event is lost, starts them and returns, which ends the thread while the watchers
        /// go on delivering events.
        /// </summary>
        public void usbSerialMonitor()
        {

            insertWatcher = new ManagementEventWatcher();
            removeWatcher = new ManagementEventWatcher();
            // WITHIN 2 makes WMI poll for instance changes every 2 seconds, so a plug or unplug
            // can be reported up to about that long after it happens.
            WqlEventQuery insertQuery = new WqlEventQuery(
                "SELECT * FROM __InstanceCreationEvent WITHIN 2 WHERE TargetInstance ISA 'Win32_PnPEntity'");
            WqlEventQuery removeQuery = new WqlEventQuery(
                "SELECT * FROM __InstanceDeletionEvent WITHIN 2 WHERE TargetInstance ISA 'Win32_PnPEntity'");
            insertWatcher.EventArrived += new EventArrivedEventHandler(usbSerialInserted);
            removeWatcher.EventArrived += new EventArrivedEventHandler(usbSerialRemoved);

            insertWatcher.Query = insertQuery;
            insertWatcher.Start();
            removeWatcher.Query = removeQuery;
            removeWatcher.Start();

            Console.WriteLine("start COMMs usbSerialMonitor...");
        }
        /// <summary>
        /// Prints every property of the event's TargetInstance to the console and changes no state.
        /// </summary>
        private void UsbWatcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            // check if our device changed, update control group as needed
            foreach (PropertyData p in e.NewEvent.Properties)
            {
                if (p.Name.Equals("TargetInstance"))
                {
                    ManagementBaseObject obj = p.Value as ManagementBaseObject;
                    foreach (PropertyData d in obj.Properties)
                    {
                        Console.WriteLine("{0} --> {1}", d.Name, d.Value);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Byte codes of the wire protocol. ENCSTART2 and PACK share 0xA8, so a switch over these
    /// constants can use only one of them as a case label.
    /// </summary>
    public class CMD               // transaction mode
    {                            // Command code			  // contents	requiremnet   range
        public const byte START = 0xA5;
        public const byte ENCSTART = 0xA6;
        public const byte ENCSTART2 = 0XA8;
        public const byte PREQ = 0xA7;
        public const byte PACK = 0xA8;

        public const byte GET_HISTORY_INFO = 40;
        public const byte DRAIN_HISTORY = 41;
        public const byte UPLOAD_HISTORY = 42;

        public const byte EOF = 0xFF;
        public const byte ACK_OK = 0x00;

        public const byte ROTPASS = 0x80;    // rotate passport
        public const byte ENGINEER = 0x81;   // full parameters
        public const byte FIXACCESS = 130;
        public const byte VARACCESS = 131;

        public const byte RF_PASSTHRU = 0xC0;   //! RF transparent
        public const byte RF_OLD1WAY = 0xC1;   //! RF 1way

        public const byte DISCOVERY = 0xF0;  // [0] - reset timer
        public const byte CONTROL = 0xF1;    // drive motor mandatorily
        public const byte SYSCFG = 0xF2;     // audio, /key-gen

        // streaming mode 224 ~ 255   // case-by-case, the length is varied.
        public const byte DRAIN_ADC = 224;    // in packet, drain [adc0,adc1,adc2,adcA]
        public const byte DRAIN_VALUE = 225;  // in packet, drain [torque, ang-vel, ang-acc]
        public const byte DRAIN_UPLOAD = 226;  // upload [mode, default, torque]
        public const byte DRAIN_FLOAT = 227;  // upload [cnt, mode, default, torque, ang-vel, ang-acc]
        public const byte DRAIN_UPA = 228;  //! UPA mode
        public const byte DRAIN_UPA_CHART = 229;  //! UPA curve mode
        public const byte DRAIN_ADC2 = 230;

        /// <summary>
        /// These two sit at 208 and 209, below the 224 ~ 255 streaming range noted above.
        /// </summary>
        public const byte DRAIN_LOGOUT = 208;
        public const byte DRAIN_LOGIN = 209;

    }
    /// <summary>
    /// Torque unit codes, in the order of CMM.getUnitStr.
    /// </summary>
    public class UNIT
    {
        public const int N_m = 0;
        public const int in_lb = 1;
        public const int ft_lb = 2;
        public const int kg_cm = 3;
        public const int kg_m = 4;
        public const int cNm = 5;
    }
    /// <summary>
    /// Static holder for command codes, settings and helpers. Several int codes share values under
    /// different names, such as CMD_DRAIN_ADC and CMD_GETADC (0xE0 = 224) or CMD_DISCOVERY and
    /// CMD_ID_GET (0xF0), so which name applies cannot be told from the number alone.
    /// </summary>
    public class CMM               // Task Command Code
    {
        /// <summary>
        /// Both start null, and code that reads them has to allow for them not being assigned yet.
        /// </summary>
        public static System.Resources.ResourceManager RM = null;
        public static System.Globalization.CultureInfo CI = null;
        public const int CKSUM_SET = 1;     // set checksum only
        public const int CKSUM_CHECK = 0;   //  check checksum  and then set 

        // ------------   command code 
        public const int MAX_PKT_BUFF = 4096;

        public const int CMD_ROTPASS = 0x80;
        public const int CMD_ENGINEER = 0x81;  // full engineering parameters
        public const int CMD_FIXACCESS = 0x82;
        public const int CMD_VARACCESS = 0x83;

        public const int CMD_DISCOVERY = 0xF0;
        public const int CMD_CONTROL = 0xF1;
        public const int CMD_SYSCFG = 0xF2;

        public const int CMD_DRAIN_ADC = 0xE0;   //! in packet, drain [adc0,adc1,adc2,adcA]
        public const int CMD_DRAIN_VALUE = 0xE1;
        public const int CMD_DRAIN_UPLOAD = 0xE2;

        public const int CMD_GETADC = 224;     // get adc raw data
        public const int CMD_GETVERSION = 225;
        public const int CMD_OFFSET_RESET = 226;
        public const int CMD_GETSETKINFO = 227;
        public const int CMD_SET_AUTOSAVE = 228;
        public const int CMD_GETBATTERY = 229;
        public const int CMD_NEEDLE = 230;
        public const int CMD_CLR_OVER = 231;
        public const int CMD_CHG_MODE = 232;
        public const int CMD_ADC_CALIBRATION = 233;
        public const int CMD_ACCESS_TARGET = 234;  // save or load passport
        public const int CMD_ACCESS_OPMODE = 235;
        public const int CMD_SET_ENGINEER = 236; // set special mode forced

        public const int CMD_ID_GET = 0xF0; // 240;
        public const int CMD_ID_SET = 0xF1; // 241;
        public const int CMD_TIME_GET = 0xF2; // 242;
        public const int CMD_TIME_SET = 0xF3; // 243;
        public const int CMD_RECORD_GET_COUNT = 0xF4; // 244;
        public const int CMD_RECORD_GET_ALL = 0xF5; // 245;
        public const int CMD_RECORD_CLR_ALL = 0xF6; // 246;
        public const int CMD_RECORD_SET_NUM = 0xF7;

        public const int CMD_EEP_READ = 0xF8;  // 248
        public const int CMD_EEP_WRITE = 0xF9;
        public const int CMD_RECSEND_ONE = 0xFA;  // 250
        public const int CMD_PARAM_ACCESS = 0xFB;  // 251
        public const int CMD_RECORD_READ = 0xFC;  // 252
        public const int CMD_BOOTLOADER = 0xFF;  // 255

        public const int PROTO_EOF = 0xFF;

        public const int REC_TORQUE = 1;
        public const int REC_ANGLE = 2;
        public const int REC_TORQUE1 = 3;
        public const int REC_ANGLE1 = 4;
        public const int REC_TESTER = 5;
        public const int REC_QC = 6;

        public static string dbPath;
        public static string histDB;
        /// <summary>
        /// Prefix of an OLE DB connection string, and a data source path is appended after "Data
        /// Source=".
        /// </summary>
        public const string MSACE = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=";

        public static string version = "V0.8";
        public static string defLang = "zh-TW";


        public static int defaultBaud = 38400;
        /// <summary>
        /// Impersonate lets WMI act with the caller's identity, and EnablePrivileges turns on the
        /// caller's token privileges. getSerialPorts pairs these options with PrepareScope for a
        /// local CIMV2 connection.
        /// </summary>
        public static ConnectionOptions PrepareOptions()
        {
            ConnectionOptions Options = new ConnectionOptions();
            Options.Impersonation = ImpersonationLevel.Impersonate;
            Options.Authentication = AuthenticationLevel.Default;
            Options.EnablePrivileges = true;
            return Options;
        }
        /// <summary>
        /// One method for reading and writing: a null value reads, and any other value is written
        /// only if it differs from what is stored. Registry.GetValue gives "NotSet" for a missing
        /// value name and null for a missing key, and a stored non-string value makes the cast
        /// throw. Example: stored "A" and value "B" writes and returns "B", while value "A" writes
        /// nothing and returns "A".
        /// </summary>
        public static string accessRegister(string keyName, string valueName, string value)
        {
            string ret = (string)Registry.GetValue(keyName, valueName, "NotSet");
            if (value == null)  //! get
            {
                return ret;
            }
            else if (!(value.Equals(ret)))  //! set
            {
                Registry.SetValue(keyName, valueName, value);
                return value;
            }
            return ret; //! dup.
        }
        /// <summary>
        /// Builds "\\" + machine + path, e.g. machine "HOST" and path @"\root\CIMV2" give
        /// \\HOST\root\CIMV2. It connects at once, so a bad name or denied access throws here
        /// rather than at the first query.
        /// </summary>
        public static ManagementScope PrepareScope(string machineName, ConnectionOptions options, string path)
        {
            ManagementScope Scope = new ManagementScope();
            Scope.Path = new ManagementPath(@"\\" + machineName + path);
            Scope.Options = options;
            Scope.Connect();
            return Scope;
        }
        /// <summary>
        /// Each port name is both key and value, and the ContainsKey check drops repeats in the
        /// GetPortNames result.
        /// </summary>
        public static Dictionary<string, string> getCOMs()
        {
            string[] coms = SerialPort.GetPortNames();
            Dictionary<string, string> comList = new Dictionary<string, string>();
            foreach (string com in coms)
            {
                if (!comList.ContainsKey(com))
                    comList.Add(com, com);
            }
            return comList;
        }
        /// <summary>
        /// Mask bit 128 takes every device whose Caption contains "(COM". Otherwise bits 1, 2, 4,
        /// 8, 16, 32 and 64 each enable one vendor or vendor/product test, and bits combine, e.g.
        /// mask 3 keeps devices that pass the first or second test.
        /// </summary>
        public static List<string> getSerialPorts(uint mask)    //  in hex number 
        {
            List<string> ports = new List<string>();
            ConnectionOptions options = PrepareOptions();
            ManagementScope scope = PrepareScope(Environment.MachineName, options, @"\root\CIMV2");

            // ConfigManagerErrorCode 0 means the device reports no problem, so adapters with a
            // failed or disabled driver are left out of the scan.
            ObjectQuery oQuery = new System.Management.ObjectQuery("SELECT * FROM Win32_PnPEntity WHERE ConfigManagerErrorCode = 0");  //! 1012 err.

            ManagementObjectSearcher oSearcher = new ManagementObjectSearcher(scope, oQuery);

            using (oSearcher)
            {
                string caption = null;
                ManagementObjectCollection oReturnCollection = oSearcher.Get();
                foreach (ManagementObject oReturn in oReturnCollection)
                {
                    if (oReturn != null)
                    {
                        var val = oReturn["Caption"];
                        if (val != null)
                        {
                            caption = val.ToString();
                            if (caption.Contains("(COM"))
                            {
                                string devId = oReturn["deviceid"].ToString();

                                if ((mask & 128) != 0)   //! all com enabled
                                {
                                    // Takes the text from the last "(COM" to the end and strips
                                    // every parenthesis, e.g. "USB Serial (COM5)" gives "COM5";
                                    // any text after the closing parenthesis would stay in the
                                    // name.
                                    string lastToken = caption.Substring(caption.LastIndexOf("(COM"), caption.Length - caption.LastIndexOf("(COM")).Replace("(", string.Empty).Replace(")", string.Empty);
                                    ports.Add(lastToken);
                                }
                                else
                                {
                                    if ((mask & 1) != 0)
                                    {
                                        if (devId.Contains("VID_10C4") && devId.Contains("PID_EA60"))
                                        {
                                            string lastToken = caption.Substring(caption.LastIndexOf("(COM"), caption.Length - caption.LastIndexOf("(COM")).Replace("(", string.Empty).Replace(")", string.Empty);
                                            ports.Add(lastToken);
                                        }
                                    }
                                    if ((mask & 2) != 0)
                                    {
                                        if (devId.Contains("VID_0483") && devId.Contains("PID_5740"))
                                        {
                                            string lastToken = caption.Substring(caption.LastIndexOf("(COM"), caption.Length - caption.LastIndexOf("(COM")).Replace("(", string.Empty).Replace(")", string.Empty);
                                            ports.Add(lastToken);
                                        }
                                    }
                                    if ((mask & 4) != 0)
                                    {
                                        if (devId.Contains("VID_067B"))
                                        {
                                            string lastToken = caption.Substring(caption.LastIndexOf("(COM"), caption.Length - caption.LastIndexOf("(COM")).Replace("(", string.Empty).Replace(")", string.Empty);
                                            ports.Add(lastToken);
                                        }
                                    }
                                    if ((mask & 8) != 0)
                                    {
                                        if (devId.Contains("VID_F055") && devId.Contains("PID_2838"))
                                        {
                                            string lastToken = caption.Substring(caption.LastIndexOf("(COM"), caption.Length - caption.LastIndexOf("(COM")).Replace("(", string.Empty).Replace(")", string.Empty);
                                            ports.Add(lastToken);
                                        }
                                    }
                                    if ((mask & 16) != 0)
                                    {
                                        if (devId.Contains("VID_32E5"))
                                        {
                                            string lastToken = caption.Substring(caption.LastIndexOf("(COM"), caption.Length - caption.LastIndexOf("(COM")).Replace("(", string.Empty).Replace(")", string.Empty);
                                            ports.Add(lastToken);
                                        }
                                    }
                                    if ((mask & 32) != 0)
                                    {
                                        if (devId.Contains("VID_1A86") && devId.Contains("PID_7523"))
                                        {
                                            string lastToken = caption.Substring(caption.LastIndexOf("(COM"), caption.Length - caption.LastIndexOf("(COM")).Replace("(", string.Empty).Replace(")", string.Empty);
                                            ports.Add(lastToken);
                                        }
                                    }
                                    if ((mask & 64) != 0)
                                    {
                                        if (devId.Contains("VID_0416"))
                                        {
                                            string lastToken = caption.Substring(caption.LastIndexOf("(COM"), caption.Length - caption.LastIndexOf("(COM")).Replace("(", string.Empty).Replace(")", string.Empty);
                                            ports.Add(lastToken);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return ports;
        }
        /// <summary>
        /// The WMI scan runs before the lock is taken, so the lock covers only the rebuild.
        /// Clearing first drops ports the new mask no longer selects. New records have no open port
        /// and state NONE, unlike those the insert handler makes, which it opens. Always returns
        /// true.
        /// </summary>
        public static bool loadMonitoredPorts(uint mask)
        {
            List<string> lst = getSerialPorts(mask);
            lock (COMMS.portDic)
            {
                COMMS.portDic.Clear();
                foreach (string portNo in lst)
                {
                    if (!COMMS.portDic.ContainsKey(portNo))
                    {
                        RCVREC rec = new RCVREC();
                        rec.portName = portNo;
                        rec.port = null;
                        rec.state = DSTA.NONE;
                        COMMS.portDic.Add(portNo, rec);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// The index follows the UNIT codes, and any value of 6 or above gets the fallback entry at
        /// index 6.
        /// </summary>
        public static string getUnitStr(uint unit)
        {
            string[] unitStr = new string[] { "N.m", "in.lb", "ft.lb", "kg.cm", "kg.m", "cNm", "Unknow unit" };
            if (unit < 6)
                return unitStr[unit];
            else
                return unitStr[6];
        }
        /// <summary>
        /// fp is a count of decimals from 0 to 5, and 6 or more falls back to two decimals, while a
        /// negative fp makes the array index throw.
        /// </summary>
        public static string getFixFormat(int fp)
        {
            string[] fmt = new string[] { "0", "0.0", "0.00", "0.000", "0.0000", "0.00000" };
            if (fp < 6)
                return fmt[fp];
            else
                return fmt[2];
        }
        /// <summary>
        /// Takes the decimal count from bits 4 and 5 of fp, e.g. fp 0x23 gives (0x23 &gt;&gt; 4)
        /// &amp; 3 = 2, so "0.00".
        /// </summary>
        public static string getAGFormat(int fp)
        {
            fp = ((fp >> 4) & 3);
            string[] fmt = new string[] { "0", "0.0", "0.00", "0.000" };
            if (fp < 4)
                return fmt[fp];
            else
                return fmt[1];
        }
        /// <summary>
        /// Takes the decimal count from bits 0 to 2 of fp, e.g. the same 0x23 gives 3, so "0.000".
        /// One fp value can therefore carry separate counts for getTKFormat and getAGFormat.
        /// </summary>
        public static string getTKFormat(int fp)
        {
            string[] fmt = new string[] { "0", "0.0", "0.00", "0.000", "0.0000", "0.00000", "0.000000", "0.0000000" };
            fp = (fp & 7);
            if (fp < 8)
                return fmt[fp];
            else
                return fmt[1];
        }
        /// <summary>
        /// Works in integer arithmetic on a long. The value is scaled by 10 to keep one extra
        /// digit, multiplied by a fraction with a power-of-ten denominator, and then the extra
        /// digit decides rounding. Example ft_lb to in_lb with torque 123: 1230 * 1200000 / 1000000
        /// = 1476, rd is 6, and 147 + 1 gives 148. The long holds even int.MaxValue * 10 *
        /// 10197162, about 2.2e17.
        /// </summary>
        public static int torqConvert(int torque, int fromUnit, int toUnit)
        {
            long res = torque;

            if (fromUnit == toUnit)
            {
                return torque;
            }
            else
            {
                res *= 10;
                if (fromUnit == UNIT.N_m)
                {
                    if (toUnit == UNIT.in_lb)
                    {
                        res = res * 885075 / 1000000;
                    }
                    else if (toUnit == UNIT.ft_lb)
                    {
                        res = res * 737562 / 1000000;
                    }
                    else if (toUnit == UNIT.kg_cm)
                    {
                        res = res * 10197162 / 10000000;
                    }
                }
                else if (fromUnit == UNIT.in_lb)
                {
                    if (toUnit == UNIT.ft_lb)
                    {
                        res = res * 833333 / 1000000;
                    }
                    else if (toUnit == UNIT.kg_cm)
                    {
                        res = res * 1152125 / 1000000;
                    }
                    else if (toUnit == UNIT.N_m)
                    {
                        res = res * 112985 / 100000;
                    }
                }
                else if (fromUnit == UNIT.ft_lb)
                {

                    if (toUnit == UNIT.kg_cm)
                    {
                        res = res * 1382550 / 1000000;
                    }
                    else if (toUnit == UNIT.N_m)
                    {
                        res = res * 1355818 / 1000000;
                    }
                    else if (toUnit == UNIT.in_lb)
                    {
                        res = res * 1200000 / 1000000;
                    }
                }
                else if (fromUnit == UNIT.kg_cm)
                {
                    if (toUnit == UNIT.N_m)
                    {
                        res = res * 9806649 / 10000000;
                    }
                    else if (toUnit == UNIT.in_lb)
                    {
                        res = res * 867962 / 1000000;
                    }
                    else if (toUnit == UNIT.ft_lb)
                    {
                        res = res * 723301 / 1000000;
                    }
                }
                //! other units, value is only rounded
                int rd = (int)(res % 10);
                res /= 10;
                // For a negative result res % 10 is zero or negative, so rd never exceeds 4 and
                // the value is truncated toward zero, e.g. -1476 becomes -147.
                if (rd > 4)
                    res += 1;
                torque = (int)res;
                return torque;
            }
        }

        /// <summary>
        /// Converts in double and rounds to the given number of decimals, with halves going away
        /// from zero, e.g. 1.5 N_m to in_lb gives 13.276125, rounded to 13.28 with decimals 2.
        /// Equal units return the input without rounding, pairs with no factor below are only
        /// rounded, and Math.Round throws when decimals is outside 0 to 15.
        /// </summary>
        public static float torqConvertF(float torque, uint fromUnit, uint toUnit, int decimals)
        {
            var res = (double)torque;
            if (fromUnit == toUnit)
            {
                return torque;
            }
            else
            {

                if (fromUnit == UNIT.N_m)
                {
                    if (toUnit == UNIT.in_lb)
                    {
                        res *= 8.85075;
                    }
                    else if (toUnit == UNIT.ft_lb)
                    {
                        res *= 0.737562148;
                    }
                    else if (toUnit == UNIT.kg_cm)
                    {
                        res *= 10.197162;
                    }
                    else if (toUnit == UNIT.kg_m)
                    {
                        res *= 0.10197162;
                    }
                    else if (toUnit == UNIT.cNm)
                    {
                        res *= 100;
                    }
                }
                else if (fromUnit == UNIT.in_lb)
                {
                    if (toUnit == UNIT.ft_lb)
                    {
                        res *= 0.0833333;
                    }
                    else if (toUnit == UNIT.kg_cm)
                    {
                        res *= 1.152125;
                    }
                    else if (toUnit == UNIT.kg_m)
                    {
                        res *= 0.01152125;
                    }
                    else if (toUnit == UNIT.N_m)
                    {
                        res *= 0.1129848;
                    }
                    else if (toUnit == UNIT.cNm)
                    {
                        res *= 11.29848;
                    }
                }
                else if (fromUnit == UNIT.ft_lb)
                {

                    if (toUnit == UNIT.kg_cm)
                    {
                        res *= 13.8254954;
                    }
                    else if (toUnit == UNIT.kg_m)
                    {
                        res *= 0.138254954;
                    }
                    else if (toUnit == UNIT.N_m)
                    {
                        res *= 1.35581795;
                    }
                    else if (toUnit == UNIT.cNm)
                    {
                        res *= 135.581795;
                    }
                    else if (toUnit == UNIT.in_lb)
                    {
                        res *= 12;
                    }
                }
                else if (fromUnit == UNIT.kg_cm)
                {
                    if (toUnit == UNIT.N_m)
                    {
                        res *= 0.09806649;
                    }
                    else if (toUnit == UNIT.cNm)
                    {
                        res *= 9.806649;
                    }
                    else if (toUnit == UNIT.in_lb)           // kg_cm --> in_lb
                    {
                        res *= 0.867962;
                    }
                    else if (toUnit == UNIT.ft_lb)            // kg_cm --> ft_lb
                    {
                        res *= 0.0723301;
                    }
                    else if (toUnit == UNIT.kg_m)
                    {
                        res *= 0.01;                    // si unit
                    }
                }
                return (float)Math.Round(res, decimals, MidpointRounding.AwayFromZero);
            }
        }

        /// <summary>
        /// Codes 0 to 5 map to mode names and 6 or more give "unKnown", but a negative mode makes
        /// the array index throw.
        /// </summary>
        public static string getMode(int mode)
        {
            string[] modes = new string[] { "Peak", "Track", "1st Peak", "Angle", "One Step", "QC" };
            if (mode < 6)
                return modes[mode];
            else
                return "unKnown";
        }
        /// <summary>
        /// To show message in development testing
        /// </summary>
        /// <param name="message"></param>
        /// <param name="caller"></param>
        /// <param name="file"></param>
        /// <param name="line"></param>
        public static void showMSG(string message, [System.Runtime.CompilerServices.CallerMemberName] string caller = "",
            [System.Runtime.CompilerServices.CallerFilePath] string file = "", [System.Runtime.CompilerServices.CallerLineNumber] int line = 0)
        {
            // Keeps only the file name from the full path that the caller-info attribute supplies.
            file = System.IO.Path.GetFileName(file);
            // Text comes out as caller::line/file and then the message on a new line, e.g.
            // "Load::42/Form1.cs". MessageBox.Show is modal, so the calling thread waits until the
            // box is closed.
            System.Windows.Forms.MessageBox.Show(string.Format("{0}::{1}/{2}\n {3}", caller, line, file, message));
        }

    }
    /// <summary>
    /// Plain mutable record with public fields and no checks; each field keeps its default, null
    /// for curve, serialNo and dps, until the code filling it assigns one.
    /// </summary>
    public class xWrenchRec
    {
        public ushort type;
        public ushort rID; // station-id
        public ushort wID; // torque wrench id
        public DateTime dTime; // actual test finishing time
        public ushort tSQ;  // tester SQ number
        public ushort seqno; // record seqno from torque drver
        public ushort unit;
        public ushort mode;

        public float tTorque; // target torques
        public float mTorque; // measured torque

        public float tAngle; // target angle
        public float mAngle; // measured angle
        public float upTol;  // upper-tolerance
        public float downTol; // low-tolerance
        public int fp;      // format
        public byte cksum;    // simple sumation for cross-check
        public byte status;
        public byte okng;
        public int crc;
        public int chartLen;
        public UInt32 chartAdr;
        public UInt32 chartOffset;
        public byte[] curve;
        public string serialNo; // transducer seriail, 
        public List<System.Windows.Forms.DataVisualization.Charting.DataPoint> dps;
        public int color;   //! data color for each trend
        public UInt32 huuid;
        public Guid tguid;

    }
    /// <summary>
    /// f packs boolean flags as bits, read and written through bg and bs. Example: from f = 0,
    /// setting C0 gives 0x10, and then setting TK gives 0x8010.
    /// </summary>
    public class TORREC
    {
        public uint f = 0;       // special flags.
        public bool C0 { get => bg(4); set => bs(4, value); }//! bit4 / 0x010 : data type 0
        public bool C1 { get => bg(5); set => bs(5, value); }//! bit5 / 0x020 : data type 1
        public bool C2 { get => bg(6); set => bs(6, value); }//! bit6 / 0x040 : data type 2
        public bool C3 { get => bg(7); set => bs(7, value); }//! bit7 / 0x080 : data type 3
        public bool C4 { get => bg(8); set => bs(8, value); }//! bit8 / 0x100 : data type 4
        public bool C5 { get => bg(9); set => bs(9, value); }//! bit9 / 0x200 : data type 5
        public bool C6 { get => bg(10); set => bs(10, value); }//! bit10 / 0x400 : data type 6
        public bool C7 { get => bg(11); set => bs(11, value); }//! bit11 / 0x800 : data type 7

        /// <summary>
        /// AG and C3 both use bit 7, so they are two names for one flag, and setting or clearing
        /// either changes the other.
        /// </summary>
        public bool AG { get => bg(7); set => bs(7, value); } //! bit7 / 0x080
        public bool TK { get => bg(15); set => bs(15, value); }//! bit15/ 0x8000

        public uint seqno;
        public float torque;
        public int adc0;
        public int adc1;
        public int adc2;
        public int adcA;
        public double[] yvalues;

        private bool bg(int bit) => ((f & (1 << bit))) > 0;
        /// <summary>
        /// Sets the bit with OR, or clears it with AND against the inverted mask, leaving the other
        /// bits as they were, e.g. clearing bit 4 of 0x8010 leaves 0x8000.
        /// </summary>
        private void bs(int bit, bool set) => f = set ? (f | (uint)(1 << bit)) : (f & (uint)~(1 << bit));
    }
    /// <summary>
    /// Each instance gets its own six-element gx array when it is created.
    /// </summary>
    public class GYXLREC
    {
        public uint seqno;
        public float[] gx = new float[6];
    }
    
    /// <summary>
    /// The constructor stores its byte[] parameter named value into val by reference, so later
    /// changes to the caller's array show through. The uint field value is not set by the
    /// constructor and starts at 0.
    /// </summary>
    public class devParms
    {
        public int startOff;
        public int sz;
        public int type;
        public string desc;
        public byte[] val;
        public uint value;
        public devParms(int start, int size, int typ, byte[] value, string des)
        {
            startOff = start;
            sz = size;
            type = typ;
            desc = des;
            val = value;
        }
    }

}
