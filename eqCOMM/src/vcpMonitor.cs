/*
 * Tracks USB serial adapters with three known vendor/product ID pairs through WMI creation and
 * deletion events for Win32_SerialPort. A background thread builds and starts the two watchers.
 * Their handlers add a fresh RCVREC for each new matching DeviceID and mark an existing one
 * REMOVED rather than deleting it. Ports already present when monitoring starts produce no
 * creation event, so they are not added here.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Management;
using System.Threading;
using System.Diagnostics;

namespace eqCOMM
{
    public enum DSTA : int
    {
        REMOVED = -2,
        NONE = -1,
        /// <summary>
        /// UNKNOW and DISCOVERY share the value 0; DISCOVERED is 0x10 with SYNCDATETIME following
        /// as 0x11, while LOADINFO to DRAINGYXL run from 0x20 to 0x26.
        /// </summary>
        UNKNOW = 0,
        DISCOVERY = 0,
        FOUND = 1,
        FIRED = 2,
        CLOSED = 3,
        DONE_W = 4,
        TORQSTRM = 5,
        REENUM = 6,

        LOADINFO = 0x20,
        DRAINADC,
        DRAINFLOAT,
        DRAINUPLOAD,
        DRAINCHART,
        DRAINHISTORY,
        DRAINGYXL,

        ACCESS = 0x30,
        DISCOVERED = 0x10,
        SYNCDATETIME,
        FWUPG = 0xff,
    }

    public delegate void connCallback(string dispName);

    /// <summary>
    /// Watches WMI for serial ports appearing and disappearing, and keeps the shared port
    /// dictionary keyed by DeviceID. The dictionary is changed under lock (portDic), so callers
    /// that use it while the monitor runs lock it too.
    /// </summary>
    public class vcpMonitor
    {
        private ManagementEventWatcher insertWatcher;
        private ManagementEventWatcher removeWatcher;
        private Dictionary<string, RCVREC> mPorts = null;
        private Thread usbmonitor;

        /// <summary>
        /// The watchers are created on a separate thread, so close() waits for that thread first.
        /// </summary>
        public vcpMonitor(Dictionary<string, RCVREC> portDic)
        {
            mPorts = portDic;
            // The thread only sets up the watchers and ends; the WMI events keep arriving
            // afterwards.
            usbmonitor = new Thread(usbSerialMonitor);
            usbmonitor.Start();
        }

        public void close()
        {
            // Join must come first, because the watcher fields may still be null until
            // usbSerialMonitor returns.
            usbmonitor.Join();
            insertWatcher.Stop();
            removeWatcher.Stop();
        }

        private void usbSerialInserted(object sender, EventArrivedEventArgs ev)
        {
            ManagementBaseObject b = (ManagementBaseObject)ev.NewEvent["TargetInstance"];
            string pnpDID = (string)b["PNPDeviceID"];
            string didStr = null;
            // Ports whose PNPDeviceID matches none of the three ID pairs are ignored, and the
            // first matching pair wins.
            if (pnpDID.Contains("VID_10C4") && pnpDID.Contains("PID_EA60"))
            {
                didStr = (string)b["DeviceID"];
            }
            else if (pnpDID.Contains("VID_0483") && pnpDID.Contains("PID_5740"))
            {
                didStr = (string)b["DeviceID"];
            }   
            else if (pnpDID.Contains("VID_067B") && pnpDID.Contains("PID_23D3"))
            {
                didStr = (string)b["DeviceID"];
            }

            if (didStr != null)
            {
                lock (mPorts)
                {
                    // A DeviceID already in the dictionary is left untouched, including a record
                    // still marked REMOVED, so reinserting a device does not reset its record
                    // here.
                    if (!mPorts.ContainsKey(didStr))
                    {
                        RCVREC rec = new RCVREC();
                        rec.portName = didStr;
                        rec.port = null;
                        rec.state = DSTA.UNKNOW;
                        mPorts.Add(didStr, rec);
                        Debug.WriteLine(String.Format("Add port ({0}) to uarts", didStr));
                    }
                }
            }
        }

        private void usbSerialRemoved(object sender, EventArrivedEventArgs ev)
        {
            ManagementBaseObject b = (ManagementBaseObject)ev.NewEvent["TargetInstance"];
            string pnpDID = (string)b["PNPDeviceID"];
            Debug.WriteLine((string)b["PNPDeviceID"] + " Removed!");
            Debug.WriteLine((string)b["DeviceID"] + " Removed!");
            Debug.WriteLine((string)b["Name"] + " Removed!");

            string didStr = null;
            if (pnpDID.Contains("VID_10C4") && pnpDID.Contains("PID_EA60"))
            {
                didStr = (string)b["DeviceID"];
            }
            else if (pnpDID.Contains("VID_0483") && pnpDID.Contains("PID_5740"))
            {
                didStr = (string)b["DeviceID"];
            }
            else if (pnpDID.Contains("VID_067B") && pnpDID.Contains("PID_23D3"))
            {
                didStr = (string)b["DeviceID"];
            }

            if (didStr != null)
            {
                RCVREC u;
                bool known;
                // Only the lookup is locked: the state change below is made on the shared record
                // after the lock is released, and the entry itself stays in the dictionary.
                lock (mPorts) known = mPorts.TryGetValue(didStr, out u);
                if (known)
                {
                    Debug.WriteLine(String.Format("Removing {0} ...", didStr));
                    u.state = DSTA.REMOVED;
                }
            }
        }

        public void usbSerialMonitor()
        {
            insertWatcher = new ManagementEventWatcher();
            removeWatcher = new ManagementEventWatcher();
            // WITHIN 2 makes WMI poll for changes every 2 seconds, so arrivals and removals can be
            // reported up to about that late.
            WqlEventQuery insertQuery = new WqlEventQuery("SELECT * FROM __InstanceCreationEvent WITHIN 2 WHERE TargetInstance ISA 'Win32_SerialPort'");
            WqlEventQuery removeQuery = new WqlEventQuery("SELECT * FROM __InstanceDeletionEvent WITHIN 2 WHERE TargetInstance ISA 'Win32_SerialPort'");

            // The handlers run on WMI threads and use mPorts under lock (mPorts).
            insertWatcher.EventArrived += new EventArrivedEventHandler(usbSerialInserted);
            removeWatcher.EventArrived += new EventArrivedEventHandler(usbSerialRemoved);

            insertWatcher.Query = insertQuery;
            // Handlers are attached before Start, so no event delivered after starting is missed.
            insertWatcher.Start();

            removeWatcher.Query = removeQuery;
            removeWatcher.Start();

            Debug.WriteLine("start usbSerialMonitor...");
        }
    }
}
