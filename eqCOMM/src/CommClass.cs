using System.Windows.Forms;
using System.IO.Ports;
using System.Data.SqlClient;
using Microsoft.Win32;
using System.Drawing.Text;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace eqCOMM
{
    /// <summary>
    /// The ports being watched and the plain request/reply exchanges with the tool on them. Each
    /// open port has a reader thread of its own that assembles frames (A5 LEN CMD .. CRC): an
    /// answer to the command a record waits for completes URTR.runCmdWaitResp, and a discovery
    /// answer for an idle or closed record posts deviceFound to the output queue.
    /// </summary>
    public class COMMS
    {
        /// <summary>
        /// The watched ports by name. The USB monitor changes it on its own threads, so it is used
        /// under lock (portDic).
        /// </summary>
        public static Dictionary<string, RCVREC> portDic = new Dictionary<string, RCVREC>();
        /// <summary>
        /// The tool whose discovery answer was posted last.
        /// </summary>
        public static RCVREC xDev = null;
        private static BlockingCollection<QPACKET> outQueue = null;

        public static void setOutputQueue(BlockingCollection<QPACKET> qq)
        {
            outQueue = qq;
        }

        /// <summary>
        /// Opens rec.port (115200 baud when rec.baud is 0) and starts its reader thread.
        /// </summary>
        public static bool openDevice(ref RCVREC rec)
        {
            if (rec.baud == 0) rec.baud = 115200;
            var port = new SerialPort(rec.portName)
            {
                BaudRate = rec.baud,
                Parity = Parity.None,
                DataBits = 8,
                StopBits = StopBits.One,
                Handshake = Handshake.None,
                ReadTimeout = 100,
                WriteTimeout = 1000
            };
            try
            {
                port.Open();
                port.DiscardInBuffer();
                port.DiscardOutBuffer();
            }
            catch (Exception e)
            {
                Console.WriteLine("openDevice({0}): {1}", rec.portName, e.Message);
                port.Dispose();
                return false;
            }
            rec.port = port;
            rec.connected = 1;
            startReader(rec, port);
            return true;
        }

        /// <summary>
        /// Starts the reader thread of an open port; it ends when the port is closed.
        /// </summary>
        internal static void startReader(RCVREC dev, SerialPort port)
        {
            new Thread(() => readLoop(dev, port)) { IsBackground = true }.Start();
        }

        public static void closeDevice(ref RCVREC rec)
        {
            closeSerial(rec.port);
            rec.port = null;
            rec.connected = 0;
        }

        public static void closeSerial(SerialPort px)
        {
            try
            {
                if (px != null && px.IsOpen) px.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine("closeSerial: {0}", e.Message);
            }
        }

        private static void readLoop(RCVREC dev, SerialPort port)
        {
            var buf = new List<byte>();
            byte[] chunk = new byte[256];
            dev.listening = true;
            try
            {
                while (port.IsOpen)
                {
                    if (port.BytesToRead <= 0)
                    {
                        Thread.Sleep(2);
                        continue;
                    }
                    int n = port.Read(chunk, 0, chunk.Length);
                    buf.AddRange(chunk.Take(n));
                    while (buf.Count >= 2)
                    {
                        int len = buf[1];
                        if (buf[0] != CMD.START || len < 5)
                        {
                            buf.RemoveAt(0);
                            continue;
                        }
                        if (buf.Count < len) break;
                        byte[] frame = buf.Take(len).ToArray();
                        if (!URTR.calcCRC(frame, 0, len - 2, false))
                        {
                            buf.RemoveAt(0);
                            continue;
                        }
                        buf.RemoveRange(0, len);
                        dispatch(dev, frame);
                    }
                }
            }
            catch (Exception e)
            {
                // Once the port is closed, reading ends quietly, also when the process exits.
                if (port.IsOpen) Console.WriteLine("COMMS reader({0}): {1}", dev.portName, e.Message);
            }
            dev.listening = false;
        }

        private static void dispatch(RCVREC dev, byte[] frame)
        {
            dev.acctime = DateTime.Now;
            byte[] req = dev.response;
            if (dev.waitResponse && req != null && req.Length > 2 && req[2] == frame[2])
            {
                dev.response = frame;
                dev.waitResponse = false;
            }
            else if (frame[2] == CMD.DISCOVERY && frame.Length >= 12 && (dev.state < DSTA.FIRED || dev.state == DSTA.CLOSED))
            {
                dev.pMCU = BitConverter.ToUInt16(frame, 3);
                dev.vProtocol = frame[5];
                dev.rotKey = BitConverter.ToInt32(frame, 6);
                dev.state = DSTA.FIRED;
                xDev = dev;
                outQueue?.Add(new QPACKET { deviceFound = true, Tag = dev });
            }
        }

        /// <summary>
        /// Writes the discovery ask, opening the port first when it is not open yet.
        /// </summary>
        public static bool sendDiscovery(ref RCVREC dev)
        {
            if (dev.port == null && !openDevice(ref dev)) return false;
            byte[] buff = new byte[6] { CMD.START, 6, CMD.DISCOVERY, 0, 0, 0 };
            URTR.calcCRC(buff, 0, buff[1] - 2, true);
            lock (dev)
            {
                try
                {
                    dev.port.Write(buff, 0, buff[1]);
                    return true;
                }
                catch (Exception e)
                {
                    Console.WriteLine("sendDiscovery({0}): {1}", dev.portName, e.Message);
                    return false;
                }
            }
        }

        /// <summary>
        /// One exchange on the open port: the frame A5 LEN cmd head.. data.. CRC is sent and the
        /// answer, which must repeat the command and head, is waited for. It returns the bytes
        /// after the head, or null.
        /// </summary>
        private static byte[] exchange(ref RCVREC dd, byte cmd, byte[] head, byte[] data)
        {
            int len = 3 + head.Length + data.Length + 2;
            if (len > 255) return null;
            byte[] buff = new byte[len];
            buff[0] = CMD.START;
            buff[1] = (byte)len;
            buff[2] = cmd;
            Array.Copy(head, 0, buff, 3, head.Length);
            Array.Copy(data, 0, buff, 3 + head.Length, data.Length);
            byte[] rsp;
            lock (dd)
            {
                rsp = URTR.runCmdWaitResp(ref dd, buff, 0);
            }
            if (rsp == null || rsp.Length < 3 + head.Length + 2) return null;
            if (!rsp.Skip(3).Take(head.Length).SequenceEqual(head)) return null;
            return rsp.Skip(3 + head.Length).Take(rsp.Length - 5 - head.Length).ToArray();
        }

        /// <summary>
        /// Reads len bytes at addr of the fixed (type 0) or variable (type 1) memory, or writes val
        /// there when it is not null. It returns the bytes the tool answers with (a write is
        /// echoed), or null.
        /// </summary>
        public static byte[] accParam2(ref RCVREC dd, int type, int addr, int len, byte[] val)
        {
            if (val != null) len = val.Length;
            byte cmd = type == 0 ? CMD.FIXACCESS : CMD.VARACCESS;
            byte[] head = new byte[3] { (byte)addr, (byte)(addr >> 8), (byte)len };
            byte[] res = exchange(ref dd, cmd, head, val ?? new byte[0]);
            if (res == null || res.Length != len) return null;
            return res;
        }

        /// <summary>
        /// Accesses several addresses: a byte[] value is written there, an int value is the
        /// number of bytes to read. resp gets what each address answered; the result is true when
        /// every entry succeeded (a write when its echo matches).
        /// </summary>
        public static bool accMultiParam(ref RCVREC dd, int type, SortedDictionary<int, object> paramDic, out SortedDictionary<int, byte[]> resp)
        {
            resp = new SortedDictionary<int, byte[]>();
            bool ok = true;
            foreach (KeyValuePair<int, object> kv in paramDic)
            {
                byte[] val = kv.Value as byte[];
                byte[] res = val != null ? accParam2(ref dd, type, kv.Key, val.Length, val)
                    : accParam2(ref dd, type, kv.Key, Convert.ToInt32(kv.Value), null);
                if (res == null || (val != null && !val.SequenceEqual(res)))
                {
                    ok = false;
                    continue;
                }
                resp[kv.Key] = res;
            }
            return ok;
        }

        /// <summary>
        /// Reads the first len bytes of the fixed memory.
        /// </summary>
        public static bool loadFix(ref RCVREC dev, int len, out byte[] buff)
        {
            buff = accParam2(ref dev, 0, 0, len, null);
            return buff != null;
        }

        /// <summary>
        /// Reads n bytes of the system settings at addr.
        /// </summary>
        private static byte[] readSys(ref RCVREC dd, int addr, int n)
        {
            byte[] res = exchange(ref dd, CMD.SYSCFG, new byte[2] { (byte)addr, (byte)n }, new byte[0]);
            return res != null && res.Length == n ? res : null;
        }

        /// <summary>
        /// Reads the 32-bit system value at addr (0x60 version, 0x66 tester status).
        /// </summary>
        public static bool readSysInfo(ref RCVREC dd, int addr, out uint dat)
        {
            byte[] res = readSys(ref dd, addr, 4);
            dat = res != null ? BitConverter.ToUInt32(res, 0) : 0;
            return res != null;
        }

        /// <summary>
        /// Reads the system byte at addr; reading 0xE4 unblocks the tool and 0xE5 resets its
        /// calibration. It returns the byte, or -1.
        /// </summary>
        public static int readSysByte(ref RCVREC dd, int addr)
        {
            byte[] res = readSys(ref dd, addr, 1);
            return res != null ? res[0] : -1;
        }

        /// <summary>
        /// Decodes the fixed info block of a wrench or screwdriver into dev, and reads the version
        /// word into ver and verbuild.
        /// </summary>
        public static int loadInfoWrench(ref RCVREC dev, byte[] buff)
        {
            dev.pModel = BitConverter.ToUInt16(buff, 6);
            dev.pVER = BitConverter.ToUInt16(buff, 10);
            uint cfg = BitConverter.ToUInt32(buff, 12);
            dev.ADC = (byte)(cfg & 15);
            dev.angle = (cfg & 0x10) != 0;
            dev.nuGage = (cfg & 0x20) != 0;
            dev.changeHead = (cfg & 0x40) != 0;
            dev.dispName = BitConverter.ToUInt32(buff, 16).ToString();
            Array.Clear(dev.K, 0, dev.K.Length);
            dev.K[0, 0] = BitConverter.ToInt32(buff, 0x20);
            dev.K[0, 1] = BitConverter.ToInt32(buff, 0x24);
            dev.K[1, 0] = BitConverter.ToInt32(buff, 0x28);
            dev.K[1, 1] = BitConverter.ToInt32(buff, 0x2C);
            dev.K[2, 0] = BitConverter.ToInt32(buff, 0x50);
            dev.K[2, 1] = BitConverter.ToInt32(buff, 0x54);
            dev.KA[0] = BitConverter.ToInt32(buff, 0x30);
            dev.KA[1] = BitConverter.ToInt32(buff, 0x4C);
            dev.KA[2] = BitConverter.ToInt32(buff, 0x58);
            dev.KA[3] = BitConverter.ToInt32(buff, 0x5C);
            dev.lowK[0] = dev.calcLowK(dev.K, 0);
            dev.lowK[1] = dev.calcLowK(dev.K, 1);
            dev.calDate = BitConverter.ToUInt16(buff, 0x38);
            dev.fixP = (byte)(buff[0x46] & 0xf);
            dev.angleFix = (buff[0x46] >> 4) & 0xf;
            dev.maxTorq = (float)(BitConverter.ToUInt32(buff, 0x40) / Math.Pow(10, dev.fixP));
            if (readSysInfo(ref dev, 0x60, out uint sys))
            {
                dev.ver = (ushort)(sys & 0xffff);
                dev.verbuild = $"V{sys & 0xffff}b{sys >> 16}";
            }
            return 0;
        }
    }
}
