/*
 * xUnit tests that drive eqCOMM and FWUPG over ports opened with Plug and a profile name of the
 * Tool program, so the expected numbers match what that profile stores. CommsTests share one
 * tester on COM11 and find it with discover, while other tools live only inside a using block.
 * FirmwareTests run each upgrade on its own STA thread, then check the message it ends with and
 * the bytes found in COMn.fw.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using eqCOMM;
using eqCommon;
using FWUPG;
using Xunit;

namespace Tests
{
    /// <summary>
    /// xUnit shares one instance across all CommsTests, so tool memory that a test changes, such as
    /// the serial at 16 or the flag cleared through E4, stays changed for the tests after it.
    /// </summary>
    public class TesterOnPort : IDisposable
    {
        public readonly Plug Tool = new Plug("COM11", "tester");
        public void Dispose() => Tool.Dispose();
    }

    public class CommsTests : IClassFixture<TesterOnPort>
    {
        /// <summary>
        /// xUnit builds a new CommsTests for each test, so each test has its own queue.
        /// </summary>
        readonly BlockingCollection<QPACKET> queue = new BlockingCollection<QPACKET>();

        /// <summary>Discovers the tool on its port the way mainLoop does, and returns its record.</summary>
        RCVREC discover(string port = "COM11")
        {
            COMMS.setOutputQueue(queue);
            var rec = new RCVREC { portName = port, state = DSTA.NONE };
            Assert.True(COMMS.sendDiscovery(ref rec));
            // The found tool comes back as a packet on the queue, and the test waits up to 5000 ms
            // for it.
            Assert.True(queue.TryTake(out QPACKET p, 5000));
            Assert.True(p.deviceFound);
            // The packet carries this very record, so whatever COMMS fills in is seen through rec.
            Assert.Same(rec, p.Tag);
            return rec;
        }

        [Fact]
        public void DiscoveryPostsTheToolFound()
        {
            var rec = discover();
            // 0x0401 and 41 are the pMCU and protocol version that the tester profile sends in its
            // discovery answer.
            Assert.Equal(0x0401, rec.pMCU);
            Assert.Equal(41, rec.vProtocol);
            Assert.Equal(DSTA.FIRED, rec.state);
            // Rediscovering a FIRED record still returns true but posts no packet within 700 ms.
            Assert.True(COMMS.sendDiscovery(ref rec));
            Assert.False(queue.TryTake(out _, 700));
            COMMS.closeDevice(ref rec);
            Assert.Null(rec.port);
        }

        [Fact]
        public void FixedInfoAndVersionAreRead()
        {
            var rec = discover();
            Assert.True(COMMS.loadFix(ref rec, 160, out byte[] fix));
            Assert.Equal(160, fix.Length);
            // Bytes 10 and 11 hold the tester's version 0x802, little-endian.
            Assert.Equal(0x802, BitConverter.ToUInt16(fix, 10));
            Assert.True(COMMS.readSysInfo(ref rec, 0x60, out uint ver));
            // System word 0x60 holds build 5 in its high half and version 372 in its low half:
            // 0x00050174.
            Assert.Equal((5u << 16) | 372, ver);
            COMMS.closeDevice(ref rec);
        }

        [Fact]
        public void ParameterIsReadAndWrittenWithAnEcho()
        {
            var rec = discover();
            byte[] serial = BitConverter.GetBytes(98765432u);
            // Area 0 is fixed memory: the write returns the echoed bytes, and a call with null
            // data reads them back.
            Assert.Equal(serial, COMMS.accParam2(ref rec, 0, 16, 4, serial));
            Assert.Equal(serial, COMMS.accParam2(ref rec, 0, 16, 4, null));
            Assert.Equal(new byte[] { 3 }, COMMS.accParam2(ref rec, 1, 0x1F, 1, null));
            // 0x1FF plus 4 runs past the 256 bytes of variable memory, so the tool answers
            // nothing.
            Assert.Null(COMMS.accParam2(ref rec, 1, 0x1FF, 4, null));
            COMMS.closeDevice(ref rec);
        }

        [Fact]
        public void MultiAccessMixesReadsAndWritesAndFailsOnOneBadEntry()
        {
            var rec = discover();
            // Keys are addresses; an int value reads that many bytes, a byte array is written, and
            // each answer comes back under its address.
            var ok = new SortedDictionary<int, object> { { 0x1F, 1 }, { 0x40, new byte[] { 7, 8 } } };
            Assert.True(COMMS.accMultiParam(ref rec, 1, ok, out var resp));
            Assert.Equal(new byte[] { 3 }, resp[0x1F]);
            Assert.Equal(new byte[] { 7, 8 }, resp[0x40]);
            // One entry past the end fails the whole call, yet resp still keeps two entries.
            ok.Add(0x1FE, 4);
            Assert.False(COMMS.accMultiParam(ref rec, 1, ok, out resp));
            Assert.Equal(2, resp.Count);
            COMMS.closeDevice(ref rec);
        }

        [Fact]
        public void SystemByteE4UnblocksTheTester()
        {
            var rec = discover();
            Assert.True(COMMS.readSysInfo(ref rec, 0x66, out uint status));
            Assert.Equal(1u, status);
            // Reading system byte 0xE4 makes the tool clear the tester's recalibration flag at
            // 0x66, which starts at 1.
            Assert.Equal(0, COMMS.readSysByte(ref rec, 0xE4));
            Assert.True(COMMS.readSysInfo(ref rec, 0x66, out status));
            Assert.Equal(0u, status);
            COMMS.closeDevice(ref rec);
        }

        [Fact]
        public void WaitedCommandIsAnsweredOnThePortCommsOpened()
        {
            var rec = discover();
            byte[] ask = { 0xA5, 8, CMD.FIXACCESS, 10, 0, 2, 0, 0 };
            byte[] rsp = URTR.runCmdWaitResp(ref rec, ask, 0);
            // Length 10, the address and count echoed, then the version bytes 02 08; Take(8) drops
            // the CRC.
            Assert.Equal(new byte[] { 0xA5, 10, CMD.FIXACCESS, 10, 0, 2, 0x02, 0x08 }, rsp.Take(8).ToArray());
            Assert.Equal(rsp, URTR.runCmdWait(ref rec, ask, 0));
            Assert.Equal(rsp, URTR.runCmdWait(ref rec, ask, new byte[3] { 0, 0, CMD.FIXACCESS }, 500));
            COMMS.closeDevice(ref rec);
        }

        [Fact]
        public void PlainAndEncryptedCommandsOnFreshPorts()
        {
            // A record with no open port still gets answers, and rec.port stays null afterwards.
            var rec = new RCVREC { portName = "COM11", baud = 115200 };
            byte[] ask = { 0xA5, 8, CMD.FIXACCESS, 10, 0, 2, 0, 0 };
            URTR.calcCRC(ask, 0, 6, true);
            byte[] fix = { 0xA5, 10, CMD.FIXACCESS, 10, 0, 2, 0x02, 0x08 };
            Assert.Equal(fix, URTR.runCmdWait(ref rec, ask, 0)?.Take(8));
            Assert.Equal(fix, URTR.runCmdWait(ref rec, ask, new byte[3] { 0, 0, CMD.FIXACCESS }, 500)?.Take(8));
            Assert.Null(rec.port);
            // The 12-byte answer holds start, length, command, pMCU in two bytes, the protocol
            // version at 5, the rotKey at 6, then the CRC.
            byte[] rsp = URTR.runCmd(new byte[] { 0xA5, 6, CMD.DISCOVERY, 0, 0, 0 }, ref rec);
            Assert.Equal(12, rsp.Length);
            rec.vProtocol = rsp[5];
            rec.rotKey = BitConverter.ToInt32(rsp, 6);
            byte[] pkt = URTR.runCmdEx(new byte[] { 0, 7, CMD.SYSCFG, 0x60, 4, 0, 0 }, ref rec);
            // Length 11, then 74 01 and 05 00: version 372 and build 5.
            Assert.Equal(new byte[] { 11, CMD.SYSCFG, 0x60, 4, 0x74, 0x01, 5, 0 }, pkt.Skip(1).Take(8).ToArray());
            // With the key one off, the tool's decrypted frame fails its length or CRC check, so
            // nothing answers and runCmdEx gives null.
            rec.rotKey++;
            Assert.Null(URTR.runCmdEx(new byte[] { 0, 7, CMD.SYSCFG, 0x60, 4, 0, 0 }, ref rec));
        }

        [Fact]
        public void WrenchInfoIsDecoded()
        {
            using (new Plug("COM12", "hctw"))
            {
                var rec = discover("COM12");
                Assert.True(COMMS.loadFix(ref rec, 160, out byte[] fix));
                Assert.Equal(0, COMMS.loadInfoWrench(ref rec, fix));
                Assert.Equal(3, rec.pModel);
                Assert.Equal(0xff04, rec.pVER);
                // angle is true because hctw sets bit 0x10 in byte 12.
                Assert.True(rec.angle);
                Assert.False(rec.nuGage);
                Assert.Equal(1, rec.fixP);
                Assert.Equal(0, rec.angleFix);
                // hctw stores 2000 at 0x40 with one decimal, so the rated torque is 200.0.
                Assert.Equal(200f, rec.maxTorq);
                Assert.Equal(204800, rec.K[0, 1]);
                Assert.Equal(new[] { 2000, 2048 }, rec.KA.Take(2));
                Assert.Equal("23090003", rec.dispName);
                Assert.Equal(372, rec.ver);
                Assert.Equal("V372b5", rec.verbuild);
                Assert.Equal(200f, rec.calcTorq(400000, 0), 3);
                COMMS.closeDevice(ref rec);
            }
        }
    }

    public class FirmwareTests
    {
        /// <summary>
        /// With a8, the block is A8, the length's low byte, 00, the data and the CRC; otherwise it
        /// is a big-endian length of data plus CRC, then the data and the CRC. For example,
        /// block(1, 16, true) is 21 bytes, A8 10 00 followed by data 1F to 2E, and block(2, 20,
        /// false) is 24 bytes starting 00 16.
        /// </summary>
        static byte[] block(int i, int len, bool a8)
        {
            byte[] b = new byte[(a8 ? 3 : 2) + len + 2];
            if (a8) { b[0] = 0xA8; b[1] = (byte)len; }
            else { b[0] = (byte)((len + 2) >> 8); b[1] = (byte)(len + 2); }
            for (int k = 0; k < len; k++) b[b.Length - 2 - len + k] = (byte)(i * 31 + k);
            URTR.calcCRC(b, 0, b.Length - 2, true);
            return b;
        }

        static string hex(byte[] b) => BitConverter.ToString(b).Replace("-", "");

        /// <summary>Runs an upgrade on a thread of its own, as the program's button would, and returns the message it ends with.</summary>
        static string upgrade(Func<ProgressBar, int> run, out int rc)
        {
            // res stays -9 when run throws; the exception is only printed.
            int res = -9;
            var t = new Thread(() =>
            {
                try { res = run(new ProgressBar { Maximum = 1000 }); }
                catch (Exception e) { Console.WriteLine(e); }
            }) { IsBackground = true };
            // STA, as the upgrade works with Windows Forms objects.
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            // The message is awaited for up to 40000 ms; after Join, res holds what run returned.
            string msg = Rig.TakeMessage(40000);
            t.Join();
            rc = res;
            return msg;
        }

        [Fact]
        public void TextImageIsTakenBlockByBlock()
        {
            using (new Plug("COM15", "boot"))
            {
                var blocks = Enumerable.Range(1, 3).Select(i => block(i, 16, true)).ToList();
                string img = Rig.PathOf("image.a8");
                // A leading ; line, then one hex line per block; the expected output holds only
                // the blocks.
                File.WriteAllLines(img, new[] { "; image" }.Concat(blocks.Select(hex)));
                Assert.Equal("Upgrade finished! Please turn on device.", upgrade(p => fwupg.upgradeHYMCUFW(img, "COM15", p), out int rc));
                Assert.Equal(0, rc);
                Assert.Equal(blocks.SelectMany(b => b), File.ReadAllBytes(Rig.PathOf("COM15.fw")));
                // The file is appended to, so it is deleted between upgrades.
                File.Delete(Rig.PathOf("COM15.fw"));
                Assert.Equal("Upgrade finished! Please turn on device.", upgrade(p => fwupg.fw430Upg(img, "COM15", p), out rc));
                // fw430Upg is checked on its first 63 bytes only, which are the three blocks.
                Assert.Equal(blocks.SelectMany(b => b), File.ReadAllBytes(Rig.PathOf("COM15.fw")).Take(3 * 21));
                File.Delete(Rig.PathOf("COM15.fw"));
                var uut = new RCVREC { portName = "COM15" };
                Assert.Equal("Upgrade finished! Please turn on device.", upgrade(p => fwupg.upgradeSTM32FW(img, ref uut, false, p, true), out rc));
                Assert.Equal(blocks.SelectMany(b => b), File.ReadAllBytes(Rig.PathOf("COM15.fw")));
            }
        }

        [Fact]
        public void PacketImageIsTakenPacketByPacket()
        {
            using (new Plug("COM16", "boot"))
            {
                var packets = Enumerable.Range(1, 3).Select(i => block(i, 20, false)).ToList();
                string img = Rig.PathOf("image.hex");
                File.WriteAllText(img, string.Concat(packets.Select(hex)));
                Assert.Equal("Upgrade finished! Please turn on device.", upgrade(p => fwupg.fwUpgAtmel(img, "COM16", 115200, p), out int rc));
                Assert.Equal(0, rc);
                Assert.Equal(packets.SelectMany(b => b), File.ReadAllBytes(Rig.PathOf("COM16.fw")));
                File.Delete(Rig.PathOf("COM16.fw"));
                var rec = new RCVREC { portName = "COM16" };
                Assert.Equal("Upgrade finished! Please turn on device.", upgrade(p => fwupg.upgFWReceiver(img, ref rec, null), out rc));
                Assert.Equal(0, rc);
                Assert.Equal(packets.SelectMany(b => b), File.ReadAllBytes(Rig.PathOf("COM16.fw")));
                // No test here plugs COM19; called directly on it, upgFWReceiver returns -1.
                var none = new RCVREC { portName = "COM19" };
                Assert.Equal(-1, fwupg.upgFWReceiver(img, ref none, null));
            }
        }

        [Fact]
        public void UpgradeEndsInAnErrorWhenNothingAnswers()
        {
            // socat makes a pseudo-terminal linked at COM17 and sends whatever is written to it
            // one-way to /dev/null, so nothing ever answers.
            var dead = Process.Start("socat", $"-u pty,raw,echo=0,link={Rig.PathOf("COM17")} OPEN:/dev/null");
            try
            {
                Rig.WaitFor(() => File.Exists(Rig.PathOf("COM17")));
                string img = Rig.PathOf("image1.a8");
                File.WriteAllLines(img, new[] { hex(block(1, 16, true)) });
                File.WriteAllText(Rig.PathOf("image1.hex"), hex(block(1, 20, false)));
                Assert.Equal("Unknown Error!", upgrade(p => fwupg.upgradeHYMCUFW(img, "COM17", p), out _));
                Assert.Equal("Unknown Error!", upgrade(p => fwupg.fw430Upg(img, "COM17", p), out _));
                var dev = new RCVREC { portName = "COM17" };
                Assert.Equal("No Response error.", upgrade(p => fwupg.upgFWReceiver(Rig.PathOf("image1.hex"), ref dev, p), out int rc));
                Assert.Equal(-1, rc);
                // A record holding a SerialPort for COM17 that was never opened.
                var unopened = new RCVREC { portName = "COM17", port = new System.IO.Ports.SerialPort("COM17") };
                Assert.Equal("Unknown Error!", upgrade(p => fwupg.upgradeSTM32FW(img, ref unopened, false, p, false), out _));
                File.WriteAllLines(img, new[] { "A8zz" });
                Assert.Equal("Unknown Error!", upgrade(p => fwupg.upgradeHYMCUFW(img, "COM17", p), out _));
            }
            finally
            {
                // socat is killed in finally so the pseudo-terminal goes even when an assert
                // fails.
                dead.Kill();
            }
        }
    }
}
