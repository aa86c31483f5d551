/*
 * Tests port listing and hot-plug handling against a file-backed bench, where each fake port is a
 * file from Rig.PathOf plus a ".id" file holding a PnP id line and a description line. The entry
 * helper records each port it creates, and Dispose deletes both files of each after every test.
 * Tests that start a monitor sleep first, then wait on polled conditions. COMMS.portDic is static,
 * so the tests that use it clear it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using eqCOMM;
using Xunit;

namespace Tests
{
    /// <summary>Ports seen through the WMI stand-in: COMn entries of the bench with their ids.</summary>
    public class WmiTests : IDisposable
    {
        /// <summary>
        /// Ports created by entry, kept so Dispose can delete both of each port's files.
        /// </summary>
        readonly List<string> made = new List<string>();

        /// <summary>An entry that is listed but is no serial port (nothing opens it).</summary>
        void entry(string port, string pnp)
        {
            // The first line carries the VID and PID that the family and device lookups match
            // against.
            File.WriteAllText(Rig.PathOf(port + ".id"), pnp + "\nUSB Serial Port\n");
            // An empty file lists the port, but nothing can open it as serial.
            File.WriteAllText(Rig.PathOf(port), "");
            made.Add(port);
        }

        public void Dispose()
        {
            foreach (string port in made)
            {
                File.Delete(Rig.PathOf(port));
                File.Delete(Rig.PathOf(port + ".id"));
            }
        }

        [Fact]
        public void PortsAreListedByFamily()
        {
            entry("COM21", @"USB\VID_10C4&PID_EA60\0001");
            entry("COM22", @"USB\VID_1A86&PID_7523\0002");
            entry("COM25", @"USB\VID_F055&PID_2838\0003");
            List<string> all = CMM.getSerialPorts(128);
            Assert.Contains("COM21", all);
            Assert.Contains("COM22", all);
            // Each mask picks one family: 1 gives only COM21, 32 only COM22 and 8 only COM25,
            // while 128 covers at least COM21 and COM22.
            Assert.Equal(new[] { "COM21" }, CMM.getSerialPorts(1));
            Assert.Equal(new[] { "COM22" }, CMM.getSerialPorts(32));
            Assert.Equal(new[] { "COM25" }, CMM.getSerialPorts(8));
        }

        [Fact]
        public void MonitoredPortsAreLoadedUnopened()
        {
            entry("COM21", @"USB\VID_10C4&PID_EA60\0001");
            entry("COM22", @"USB\VID_1A86&PID_7523\0002");
            // The pre-seeded COM99 is gone afterwards, so loading replaces the dictionary's
            // contents.
            COMMS.portDic.Add("COM99", new RCVREC());
            Assert.True(CMM.loadMonitoredPorts(1));
            Assert.Equal(new[] { "COM21" }, COMMS.portDic.Keys);
            // Loaded ports stay unopened, with a null port and state NONE.
            Assert.Null(COMMS.portDic["COM21"].port);
            Assert.Equal(DSTA.NONE, COMMS.portDic["COM21"].state);
            COMMS.portDic.Clear();
        }

        [Fact]
        public void UsbDeviceIsFoundByVidAndPid()
        {
            entry("COM21", @"USB\VID_10C4&PID_EA60\0001");
            Assert.True(VCPMonitor.checkUSBDeviceExisted(0x10C4, 0xEA60));
            Assert.False(VCPMonitor.checkUSBDeviceExisted(0x10C4, 0x1234));
        }

        [Fact]
        public void PluggedPortIsOpenedAndAnnouncedAndUnpluggedIsDropped()
        {
            COMMS.portDic.Clear();
            var q = new BlockingCollection<QPACKET>();
            var mon = new VCPMonitor();
            VCPMonitor.setQueue(q);
            Thread.Sleep(1500);    // the watchers start on a thread of their own
            try
            {
                RCVREC rec;
                using (new Plug("COM23", "tester"))
                {
                    Assert.True(q.TryTake(out QPACKET p, 8000));
                    Assert.True(p.deviceInserted);
                    rec = (RCVREC)p.Tag;
                    Assert.Same(rec, COMMS.portDic["COM23"]);
                    Assert.True(rec.port.IsOpen);
                    Thread.Sleep(2500);    // a port is seen gone only after a poll saw it there
                }
                Assert.True(q.TryTake(out QPACKET r, 8000));
                Assert.True(r.deviceRemoved);
                Assert.Same(rec, r.Tag);
                // Removal from portDic can lag the removed packet, so this polls, reading under a
                // lock on the dictionary.
                Rig.WaitFor(() => { lock (COMMS.portDic) return !COMMS.portDic.ContainsKey("COM23"); });
                Assert.Null(rec.port);
            }
            finally
            {
                // The monitor is closed and the queue detached even when an assert fails.
                mon.close();
                VCPMonitor.setQueue(null);
            }
        }

        [Fact]
        public void SerialPortMonitorAddsAndMarksRemoved()
        {
            var ports = new Dictionary<string, RCVREC>();
            var mon = new vcpMonitor(ports);
            Thread.Sleep(1500);    // the watchers start on a thread of their own
            entry("COM24", @"USB\VID_0483&PID_5740\0003");
            Rig.WaitFor(() => { lock (ports) return ports.ContainsKey("COM24"); });
            // A newly seen port is added unopened with state UNKNOW.
            Assert.Equal(DSTA.UNKNOW, ports["COM24"].state);
            // The port must be polled present before its absence counts.
            Thread.Sleep(2500);
            // Deleting COM24's files mid-test acts as an unplug, and this monitor keeps the entry
            // but marks it REMOVED.
            Dispose();
            Rig.WaitFor(() => ports["COM24"].state == DSTA.REMOVED);
            mon.close();
        }
    }
}
