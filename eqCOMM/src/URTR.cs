/*
 * Sends commands to wrench devices over a serial port, checks replies, and decodes wrench result
 * packets. Encrypted commands get a CRC, random padding to a multiple of 16, ranXor and XXTEA
 * encryption, then a two-byte frame header. runCmdEx and runCmd open their own port and poll it
 * for the reply. runCmdWaitResp and runCmdWait instead write on a port held in RCVREC, set
 * waitResponse and spin until some other thread clears it, since nothing in this class ever sets
 * it false. Two packet layouts are turned into xWrenchRec records, and duplicated filters repeats
 * through the static recKey table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.IO.Ports;
using System.Threading;
using eqCommon;

namespace eqCOMM {
  public class URTR {
    /// <summary>
    /// Byte-for-byte image of a 24-byte wrench packet with no padding. getWrcPkt maps it straight
    /// onto a received buffer, so the multi-byte fields take the host's byte order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct WrenchPacketByte {
      public byte preamble;
      public byte length;
      public byte command;
      public byte status;
      public ushort tID;
      /// <summary>
      /// Bit-field clock, decoded by dateTimeFromLong.
      /// </summary>
      public uint time;
      public ushort seqno;
      /// <summary>
      /// Low nibble is the unit and high nibble is the mode.
      /// </summary>
      public byte modeUnit;
      /// <summary>
      /// Only the low nibble is used, as the number of decimal places in the torque values.
      /// </summary>
      public byte fixPoint;
      public ushort mValue;
      public ushort tValue;
      /// <summary>
      /// Tolerance in tenths. getWrcPkt negates any value that comes out above 20.0.
      /// </summary>
      public byte upTol;
      public byte downTol;
      public ushort mValue2;
      /// <summary>
      /// Overwritten from the last two bytes of the packet when its length byte is above 24.
      /// </summary>
      public ushort crc;
    }

    /// <summary>
    /// Maps (wID &lt;&lt; 16 | seqno) to an expiry time in whole seconds, kept 30 s ahead of the
    /// last sighting. It is static, so every caller of duplicated shares it.
    /// </summary>
    public static Dictionary<uint, uint> recKey = new Dictionary<uint, uint>();
    /// <summary>
    /// One byte step of a table-free CRC-CCITT. The data byte is folded into the low CRC byte and
    /// then mixed with shifted copies of itself.
    /// </summary>
    public static ushort _crc_ccitt_update(ushort crc, byte data) {
      var tmp = data;
      tmp ^= (byte)(crc & 0xff);
      // The cast keeps only the low nibble of tmp, moved into the high nibble.
      tmp ^= (byte)(tmp << 4);

      // Widened so that the shifts by 8 and by 3 below keep their high bits.
      ushort tmp2 = tmp;

      return (ushort)(((tmp2 << 8) | (crc >> 8)) ^ (tmp >> 4) ^ (tmp2 << 3));
    }
    /// <summary>
    /// CRC over pkt[offset .. offset+dLen-1], seeded with 0x8821. With set, it stores the CRC low
    /// byte first right after that range. Otherwise it compares the two bytes there. Callers pass
    /// the length byte minus 3 from offset 1, or minus 2 from offset 0, so the CRC fills the last
    /// two bytes. For example, offset 1 and length 20 give bytes 1..17, with the CRC at 18 and 19.
    /// </summary>
    public static bool calcCRC(byte[] pkt, int offset, int dLen, bool set) {
      ushort crc = 0x8821;

      if (dLen + offset > pkt.Length)
        return false;
      if (dLen < 0) return false;

      for (int k = 0; k < dLen; k++) {
        crc = _crc_ccitt_update(crc, pkt[k + offset]);
      }

      if (set) {
        int idx = dLen + offset;
        pkt[idx++] = (byte)(crc & 0xff);
        pkt[idx] = (byte)(crc >> 8);

        return true;
      } else {
        if (pkt.Length > dLen + offset) {
          if (pkt[dLen + offset] == (crc & 0xff) && pkt[dLen + 1 + offset] == (crc >> 8)) {
            return true;
          }
        }

        return false;
      }
    }

    /// <summary>
    /// Additive 8-bit checksum over the length held at buff[offset+1]. With action 1 it sums all
    /// but the last byte and writes the value that makes the total 0 mod 256. Otherwise it returns
    /// true only when all the bytes sum to 0. For example, with length 3 the bytes 0x10 and 0x03
    /// sum to 0x13, so 0xED is stored.
    /// </summary>
    public static bool calcCKSum(byte[] buff, int offset, int bufEnd, byte action) {
      byte ckSum = 0;

      // The length byte at offset+1 must lie before bufEnd.
      if (offset >= bufEnd - 1)
        return false;

      int dEnd = offset + buff[offset + 1];

      if (dEnd > bufEnd) return false;

      if (action == 1) dEnd--;

      int j;
      for (j = offset; j < dEnd; j++) ckSum += buff[j];

      if (action == 1) {
        dEnd = ckSum;
        // A sum of 0 gives 256, which the byte cast turns into 0.
        dEnd = (256 - dEnd);
        buff[j] = (byte)dEnd;
        return true;
      } else {
        if (ckSum == 0) {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Unpacks a bit-field clock: sec bits 0-5, min 6-11, hour 12-16, day 17-21, month 22-25,
    /// year-2000 26-31. If any field is out of range the whole value is replaced with the current
    /// local time rather than just that field; a day past the end of its month, such as 30
    /// February, counts as out of range too.
    /// </summary>
    public static DateTime dateTimeFromLong(long rtc) {
      // Counts the fields that were out of range. Any nonzero count makes the method return the
      // current time instead.
      int err = 0;

      // RTC clock
      int sec = (int)(rtc & 0x3f);
      int min = (int)((rtc >> 6) & 0x3f);
      int hour = (int)((rtc >> 12) & 0x1f);
      int day = (int)((rtc >> 17) & 0x1f);
      int mon = (int)((rtc >> 22) & 0xf);
      int year = 2000 + (int)((rtc >> 26) & 0x3f);

      if (sec < 0 || sec > 59) { sec = 1; err++; }
      if (min < 0 || min > 59) { min = 1; err++; }
      if (hour < 0 || hour > 23) { hour = 0; err++; }
      if (day < 1 || day > 31) { day = 1; err++; }
      if (mon < 1 || mon > 12) { mon = 1; err++; }
      if (year < 2000 || year > 2063) { year = 2000; err++; }

      // The per-field checks pass day 31 for any month, so a date such as 30 February is caught
      // here.
      if (err == 0 && day <= DateTime.DaysInMonth(year, mon)) {
        return new DateTime(year, mon, day, hour, min, sec);
      } else {
        var now = DateTime.Now;

        // Rebuilt field by field so that fractions of a second are dropped.
        return new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
      }
    }

    /// <summary>
    /// cmds[1] holds the plain length. cmds is changed in place: byte 0 gets a random value that
    /// the CRC does not cover, and the CRC goes into the last two bytes. Padding to 16 bytes uses
    /// random filler. For example, a length of 20 is padded to 32, and the frame length byte is the
    /// cipher length plus 2.
    /// </summary>
    public static byte[] encCmd(byte[] cmds, byte[] xxkey, ref RCVREC xDev) {
      int cLen, pLen;

      // Seeded from the clock, so two calls within the same tick get the same random bytes.
      var rand = new Random((int)DateTime.Now.Ticks);

      cmds[0] = (byte)rand.Next(255);

      pLen = cmds[1];

      URTR.calcCRC(cmds, 1, pLen - 3, true);

      cLen = pLen;

      if ((pLen % 16) > 0) {
        pLen += (16 - (pLen % 16));
      }

      byte[] ebuff = new byte[pLen];

      Array.Copy(cmds, 0, ebuff, 0, cLen);

      while (cLen < pLen)
        ebuff[cLen++] = (byte)rand.Next(255);

      XXTEA.ranXor(ebuff, true);

      byte[] hex = XXTEA.Encrypt(ebuff, xxkey);

      var fbuff = new byte[hex.Length + 2];

      // Devices with a protocol version below 41 get the other start marker.
      fbuff[0] = xDev.vProtocol < 41 ? CMD.ENCSTART2 : CMD.ENCSTART;
      fbuff[1] = (byte)(hex.Length + 2);
      Array.Copy(hex, 0, fbuff, 2, hex.Length);

      return fbuff;
    }

    /// <summary>
    /// Writes a header and the first len bytes of buff in hex to the console.
    /// </summary>
    static void pcmd(string header, byte[] buff, int len) {
      Console.Write(string.Format("\n{0}:", header));

      for (int i = 0; i < len; i++) {
        Console.Write(string.Format(" {0:X2}", buff[i]));
      }

      Console.Write("\n");
    }

    /// <summary>
    /// Uses its own port and never stores it in devInfo. It returns the decrypted reply, or null on
    /// any failure.
    /// </summary>
    public static byte[] runCmdEx(byte[] cmds, ref RCVREC devInfo) { // encrypted command
      byte[] rcvByte = new byte[256];
      int rcv_n;

      var key = XXTEA.rotKey(devInfo.rotKey);
      byte[] fbuff = URTR.encCmd(cmds, key, ref devInfo);

      long stick = 0;

      rcv_n = 0;
      int conState = -1;

      // An open port held in devInfo is disposed and dropped, so the port name can be opened again
      // here. After the call devInfo.port stays null.
      if (devInfo.port != null) {
        if (devInfo.port.IsOpen) {
          devInfo.port.Dispose();
          devInfo.port = null;
        }
      }

      SerialPort port = new SerialPort(devInfo.portName);
      port.BaudRate = devInfo.baud;
      port.Parity = Parity.None;
      port.DataBits = 8;
      port.StopBits = StopBits.One;
      port.Handshake = Handshake.None;
      port.ReadTimeout = 500;
      port.WriteTimeout = 500;

      long lasttick;

      try {
        port.Open();
        port.DiscardInBuffer();
        port.DiscardOutBuffer();
        conState = 1;
        port.Write(fbuff, 0, fbuff.Length);
      }
      catch (Exception e) {
        Console.WriteLine(string.Format("runCmdEx()::{0}:{1}", devInfo.portName, e.Message));
        // A negative conState skips the receive stage, so the method falls through to return null.
        conState = -2;
        port.Dispose();
      }

      stick = DateTime.Now.Ticks;

      var loopCount = 50;
      var bytesToRead = 0;
      var bytesCheck = 0;

      if (conState > 0) {
        rcv_n = 0;

        try {
          // Polls about every 5 ms. With no data it gives up after 50 rounds, about 250 ms. Each
          // read resets the count to 10, so reading stops about 50 ms after the last byte.
          for (; loopCount-- > 0;) {
            if (port.BytesToRead > 0) {
              Console.Write($"[b2r:{port.BytesToRead}]");
              // Reads no more than the space left in the 256-byte buffer.
              var r = port.Read(rcvByte, rcv_n, 256 - rcv_n);

              if (r > 0) {
                rcv_n += r;
                lasttick = (DateTime.Now.Ticks - stick) / 10000;
                Console.WriteLine(string.Format("Read Bytes ({0}) @ {1}ms", r, lasttick));
                loopCount = 10;
              }
            }

            Thread.Sleep(5);
          }
        } catch (Exception e) {
          Console.WriteLine("RunCmdEx:{0}", e.Message);
        }

        try {
          port.Close();
          port.Dispose();
        } catch (Exception e) {
          Console.WriteLine(string.Format("{0}", e));
        }

        // Replies of 16 bytes or fewer are logged as short and rejected.
        if (rcv_n > 16) {
          Console.WriteLine("runCmdEx: pkt {0:X2} {1:X2}", rcvByte[0], rcvByte[1]);
          if (rcvByte[0] == CMD.ENCSTART || rcvByte[0] == CMD.ENCSTART2) {
            // The length byte counts the two header bytes, so they are subtracted to get the
            // cipher length.
            var plen = rcvByte[1] - 2;

            var pkt = rcvByte.Skip(2).Take(plen).ToArray();
            pkt = XXTEA.Decrypt(pkt, key);

            XXTEA.ranXor(pkt, false);

            // Uses the same CRC layout as encCmd: from byte 1 up to the length byte minus 3.
            if (URTR.calcCRC(pkt, 1, pkt[1] - 3, false)) {
              lasttick = (DateTime.Now.Ticks - stick) / 10000;
              Console.WriteLine(string.Format("[runCmdEx[{0}]ms]", lasttick));

              // The whole decrypted block is returned, padding included. pkt[1] gives the
              // meaningful length.
              return pkt;
            } else {
              rcv_n = 0;
              Console.WriteLine("CRC Failed: {0} / {1}!!!", pkt.Length, plen);

              for (int i = 0; i < pkt.Length; i++) {
                Console.Write(string.Format(" [{0:X2}]", pkt[i]));
              }

              Console.WriteLine("");
            }
          } else { // not encrypted
            Console.WriteLine("Not Encrypted!!!");

            for (int i = 0; i < rcv_n; i++) {
              Console.Write(string.Format(" [{0:X2}]", rcvByte[i]));
            }

            Console.WriteLine("");
          }
        } else {
          Console.Write(string.Format("\nShort Packet:{0}:", rcv_n));

          for (int i = 0; i < rcv_n; i++) {
            Console.Write(string.Format(" [{0:X2}]", rcvByte[i]));
          }

          Console.WriteLine("");
        }
      }

      lasttick = (DateTime.Now.Ticks - stick) / 10000;
      Console.WriteLine(string.Format("runCmdEx failed!!![{0}], [{1}]ms", conState, lasttick));

      return null;
    }

    /// <summary>
    /// Sends an unencrypted command with a CRC added and returns a copy of a reply that passes the
    /// checks, or null otherwise.
    /// </summary>
    public static byte[] runCmd(byte[] cmds, ref RCVREC devInfo) { // plain responses
      byte[] rcvByte = new byte[128];
      int rcv_n;
      // Expected byte count. It starts at 4 until the reply's own length byte can be read.
      int rcv_l = 4;

      rcv_n = 0;

      bool success = false;
      int conState = -1;

      if (devInfo.port != null) {
        if (devInfo.port.IsOpen) {
          devInfo.port.Dispose();
          devInfo.port = null;
        }
      }

      SerialPort port = new SerialPort(devInfo.portName);
      port.BaudRate = devInfo.baud;
      port.Parity = Parity.None;
      port.DataBits = 8;
      port.StopBits = StopBits.One;
      port.Handshake = Handshake.None;
      port.ReadTimeout = 500;
      port.WriteTimeout = 500;

      // 5,000,000 ticks is 500 ms, the wait for the first byte. After any data arrives, each read
      // below moves the deadline to 5 ms past it.
      long tick = DateTime.Now.Ticks + 5000000; //500ms timeout
      Thread.Sleep(10);
      try {
        port.Open();
        port.DiscardInBuffer();
        port.DiscardOutBuffer();

        // The CRC goes into the last two of the cmds[1] bytes, and exactly cmds[1] bytes are
        // written.
        URTR.calcCRC(cmds, 0, cmds[1] - 2, true);
        port.Write(cmds, 0, cmds[1]);
        conState = 1;
      }
      catch (Exception e) {
        Console.WriteLine("runCmd:{0}, {1}", port.PortName, e.Message);
        conState = -2;
      }

      if (conState > 0) {
        rcv_n = 0;

        try {
          // Runs until the deadline passes or more than rcv_l bytes have arrived. A complete reply
          // of exactly rcv_l bytes usually ends on the 5 ms idle deadline.
          while ((DateTime.Now.Ticks < tick) && (rcv_n <= rcv_l)) {
            if (port.BytesToRead > 0) {
              rcv_n += port.Read(rcvByte, rcv_n, 128 - rcv_n);
              tick = DateTime.Now.Ticks + 50000; // extend to 5ms

              // FIND length
              if (rcv_n > 3) rcv_l = rcvByte[1];
            } else {
              Thread.Sleep(8);
            }
          }
        } catch (Exception e) {
          Console.WriteLine("runCmd:{0}, {1}", port.PortName, e.Message);
        }

        if (rcv_n > 0) {
          // A reply counts only if it starts with CMD.START and echoes the command byte that was
          // sent.
          if ((rcvByte[0] == CMD.START) && (rcvByte[2] == cmds[2]))
          {
            if (URTR.calcCRC(rcvByte, 0, rcvByte[1] - 2, false)) {
              success = true;
            } else {
              success = false;
            }
          }
        }
      }

      port.Close();

      if (success) {
        int len = rcvByte[1];

        // The copy is rcvByte[1] bytes long, which is the length the reply itself declares.
        byte[] ret = new byte[len];
        Array.Copy(rcvByte, 0, ret, 0, len);

        return ret;
      } else {
        return null;
      }
    }

    /// <summary>
    /// Needs devInfo.port to be open already, with a handler reading it. waitTime is in
    /// milliseconds, and 0 means 500 ms.
    /// </summary>
    public static byte[] runCmdWaitResp(ref RCVREC devInfo, byte[] buff, int waitTime) {
      int bi;
      long tick;
      string str = String.Empty;
      long stick = 0;

      if (devInfo == null) return null;
      if (devInfo.port == null) return null;
      bi = buff[1];

      tick = DateTime.Now.Ticks;
      stick = tick;

      if (waitTime == 0) tick += 5000000;
      else tick += (waitTime * 10000);

      // Sets acctime to 500 ms ahead, whatever waitTime is.
      devInfo.acctime = DateTime.Now.AddMilliseconds(500);

      URTR.calcCRC(buff, 0, bi - 2, true);

      // Both are set before the write, so a reply that arrives right away still finds the flag
      // raised. response starts as the sent buffer.
      devInfo.response = buff;
      devInfo.waitResponse = true;

      try {
        devInfo.port.Write(buff, 0, buff[1]);
        Console.WriteLine("runCmdWaitResp({0}) write:", devInfo.portName);
      }
      catch (Exception e) {
        Console.WriteLine(string.Format("{0}:{1}", devInfo.portName, e.Message));
        return null;
      }

      while (DateTime.Now.Ticks < tick) {
        Thread.Sleep(1);

        // Returns only once waitResponse is false and response is non-empty. The copy is returned
        // and response is cleared, so the same reply is not handed out twice.
        if (!devInfo.waitResponse) {
          if (devInfo.response != null && devInfo.response.Length != 0) {
            byte[] buff2 = new byte[devInfo.response.Length];
            Array.Copy(devInfo.response, buff2, devInfo.response.Length);
            devInfo.response = null;
            return buff2;
          }
        }
      }

      stick = (DateTime.Now.Ticks - stick) / 10000;
      // On timeout it logs the elapsed milliseconds and the command bytes that were sent.
      str = BitConverter.ToString(buff.Take(bi).ToArray());

      Console.Write("runCmdWaitResp({0}/{1}) error: {2}", devInfo.portName, stick, str);

      return null;
    }

    /// <summary>
    /// Like runCmdWaitResp, but it opens a temporary port, with a reader, if none is held and closes
    /// it after. It returns devInfo.response as set by the handler, without copying it. 0 means
    /// roughly 1 s. The whole buff is written, not buff[1] bytes.
    /// </summary>
    public static byte[] runCmdWait(ref RCVREC devInfo, byte[] buff, int waitTime) {
      int oResult = 0;
      bool bDelClose = false;

      if (devInfo == null) return null;

      var port = devInfo.port;

      // With no held port it opens one, starts a reader on it and stores it in devInfo. Only that
      // temporary port is closed at the end.
      if (port == null) {
        bDelClose = true;

        port = new SerialPort(devInfo.portName);
        port.BaudRate = devInfo.baud;
        port.Parity = Parity.None;
        port.DataBits = 8;
        port.StopBits = StopBits.One;
        port.Handshake = Handshake.None;
        port.ReadTimeout = 500;
        port.WriteTimeout = 500;

        Thread.Sleep(10);
        try {
          port.Open();
          port.DiscardInBuffer();
          port.DiscardOutBuffer();
          devInfo.port = port;
          COMMS.startReader(devInfo, port);
        }
        catch (Exception e2) {
          Console.WriteLine(e2.ToString());
        }
      }

      long eTick = DateTime.Now.Ticks;

      // 10,000,060 ticks is just over one second.
      if (waitTime == 0) eTick += 10000060;
      else eTick += (waitTime * 10000);

      devInfo.response = buff;
      devInfo.waitResponse = true;

      try {
        devInfo.port.Write(buff, 0, buff.Length);
      }
      catch (Exception e) {
        Console.WriteLine(string.Format("{0}:{1}", devInfo.portName, e.Message));
      }

      oResult = 0;
      while (DateTime.Now.Ticks < eTick) {
        if (!devInfo.waitResponse) {
          oResult = 1;
          break;
        }

        Thread.Sleep(1);
      }

      // A port that was already held is left open.
      if (bDelClose && devInfo.port != null) {
        devInfo.port.Close();
        devInfo.port.Dispose();
        devInfo.port = null;
      }

      if (oResult > 0)
        return devInfo.response;
      else
        return null;
    }

    /// <summary>
    /// Same flow as the other overload, but the caller supplies the reply buffer as bufo and no CRC
    /// is added. It writes bufi[1] bytes and returns devInfo.response, which is bufo unless it was
    /// replaced.
    /// </summary>
    public static byte[] runCmdWait(ref RCVREC devInfo, byte[] bufi, byte[] bufo, int waitTime) {
      int oResult = 0;
      bool bDelClose = false;

      if (devInfo == null) return null;

      var port = devInfo.port;

      if (port == null) {
        bDelClose = true;

        port = new SerialPort(devInfo.portName) {
          BaudRate = devInfo.baud,
          Parity = Parity.None,
          DataBits = 8,
          StopBits = StopBits.One,
          Handshake = Handshake.None,
          ReadTimeout = 500,
          WriteTimeout = 500
        };

        Thread.Sleep(10);
        try {
          port.Open();
          port.DiscardInBuffer();
          port.DiscardOutBuffer();
          devInfo.port = port;
          COMMS.startReader(devInfo, port);
        }
        catch (Exception e2) {
          Console.WriteLine(e2.ToString());
        }
      }

      long eTick = DateTime.Now.Ticks;

      if (waitTime == 0) eTick += 10000060;
      else eTick += (waitTime * 10000);

      // Presetting bufo lets the handler fill a buffer the caller owns.
      devInfo.response = bufo;
      devInfo.waitResponse = true;

      try {
        devInfo.port.Write(bufi, 0, bufi[1]);
      }
      catch (Exception e) {
        Console.WriteLine(string.Format("{0}:{1}", devInfo.portName, e.Message));
      }

      oResult = 0;
      while (DateTime.Now.Ticks < eTick) {
        if (!devInfo.waitResponse) {
          oResult = 1;
          break;
        }

        Thread.Sleep(1);
      }

      if (bDelClose && devInfo.port != null) {
        devInfo.port.Close();
        devInfo.port.Dispose();
        devInfo.port = null;
      }

      if (oResult > 0)
        return devInfo.response;
      else
        return null;
    }

    /// <summary>
    /// Opens a long-lived port and attaches myHandler to DataReceived. It stores the port and sets
    /// connected to 1. Only UnauthorizedAccessException is caught, which sets connected to 0 and
    /// returns false; any other exception reaches the caller.
    /// </summary>
    public static bool listenSerial(ref RCVREC devInfo, SerialDataReceivedEventHandler myHandler) {
      bool result = false;

      // Waits 500 ms before opening.
      Thread.Sleep(500);
      var port = new SerialPort(devInfo.portName) {
        BaudRate = devInfo.baud,
        Parity = Parity.None,
        DataBits = 8,
        StopBits = StopBits.One,
        Handshake = Handshake.None,
        ReadTimeout = 100,
        ReceivedBytesThreshold = 4,
        WriteTimeout = 1000
      };

      try {
        port.Open();
        port.DiscardInBuffer();
        port.DiscardOutBuffer();

        port.DataReceived += new SerialDataReceivedEventHandler(myHandler.Invoke);
        devInfo.connected = 1;
        devInfo.port = port;

        result = true;
      }
      catch (System.UnauthorizedAccessException e) {
        Console.WriteLine(e.Message);
        devInfo.connected = 0;
        devInfo.port = null;
      }

      return result;
    }

    /// <summary>
    /// Returns true if the same wID and seqno were seen in the last 30 s. Each sighting, duplicate
    /// or not, pushes the expiry to now+30. For example, a record first seen at t=100 is stored as
    /// 130. Seen again at 125 it is a duplicate and is stored as 155. At 160 it is new again. A
    /// seqno of 0 always counts as a duplicate.
    /// </summary>
    public static bool duplicated(xWrenchRec wRec) {
      uint ctick;
      bool dup = false;

      if (wRec.seqno == 0) return true;

      // For example, wID 3 and seqno 7 give the key 0x00030007.
      uint key = (uint)(wRec.wID << 16) | wRec.seqno;

      // Whole seconds of DateTime ticks, cast to uint.
      ctick = (uint)(DateTime.Now.Ticks / 10000000);  // 1 sec resolution

      // is tick expired
      if (recKey.TryGetValue(key, out var itick)) {
        if (itick < ctick) {
          dup = false;
        } else {
          dup = true;
        }

        // refresh time stamp
        ctick += 30; // 30 second future
        recKey[key] = ctick;
      } else {
        ctick += 30; // 30 second
        recKey.Add(key, ctick);

        dup = false;
      }

      // Entries are pruned only after the table passes 300. ctick now holds now+30, so entries
      // that expired before now are the ones below ctick - 30.
      if (recKey.Count > 300) {
        foreach (var kvp in recKey.Where(kvp => kvp.Value < ctick - 30).ToList()) {
          recKey.Remove(kvp.Key);
        }
      }

      return dup;
    }

    /// <summary>
    /// Returns null if fewer than 24 bytes are left after start. It also returns null for a length
    /// byte below 24, unless the command is DRAIN_UPLOAD.
    /// </summary>
    public static xWrenchRec getWrcPkt(byte[] buff, int start) {
      double fp = 1;

      if (buff == null || start < 0 || buff.Length - start < Marshal.SizeOf(typeof(WrenchPacketByte)))
        return null;

      // Pinning keeps buff from moving while its raw address is being read.
      var pinned = GCHandle.Alloc(buff, GCHandleType.Pinned);
      var pkt = (WrenchPacketByte)Marshal.PtrToStructure(pinned.AddrOfPinnedObject() + start, typeof(WrenchPacketByte));

      pinned.Free();

      if (pkt.command != CMD.DRAIN_UPLOAD && pkt.length < 24) {
        if (pkt.length > 0) Console.WriteLine(string.Format("Packet Error CMD:{0}, LEN{1}", pkt.command, pkt.length));

        return null;
      }

      var wRec = new xWrenchRec();
      wRec.rID = pkt.tID;
      wRec.seqno = pkt.seqno;
      wRec.dTime = URTR.dateTimeFromLong(pkt.time);

      var status = pkt.fixPoint;
      pkt.fixPoint = (byte)(status & 0xf);

      // Only 0 to 5 decimal places are applied. For larger values fp stays 1. For example,
      // fixPoint 2 and mValue 1234 give 12.34.
      if (pkt.fixPoint < 6)
        fp = Math.Pow(10, pkt.fixPoint);

      wRec.unit = (ushort)(pkt.modeUnit & 0xf);
      wRec.mode = (ushort)(pkt.modeUnit >> 4);

      if (pkt.length > 24) {
        // The two bytes just before start+length, low byte first.
        ushort crc = buff[start + pkt.length - 2];
        crc |= (ushort)(buff[start + pkt.length - 1] << 8);
        pkt.crc = crc;
      }

      wRec.crc = pkt.crc;

      // A raw value of 210 becomes 21.0 and is then negated to -21.0.
      wRec.upTol = (float)(pkt.upTol / 10.0);
      if (wRec.upTol > 20.0f) wRec.upTol *= -1;

      wRec.downTol = (float)(pkt.downTol / 10.0);
      if (wRec.downTol > 20.0f) wRec.downTol *= -1;

      wRec.fp = pkt.fixPoint;
      wRec.status = pkt.status;

      // Angles are in tenths of a degree and torques are scaled by fp. Which raw field holds which
      // quantity depends on the mode. Mode 3 takes its torque from mValue2. Mode 2 scales mValue2
      // by fp rather than by 10.
      switch (wRec.mode) {
        case 3: // angle mode
          wRec.tAngle = (float)(pkt.tValue / 10.0);
          wRec.mAngle = (float)(pkt.mValue / 10.0);
          wRec.mTorque = (float)(pkt.mValue2 / fp);
          break;

        case 7:
          wRec.mTorque = (float)(pkt.mValue / fp);
          wRec.tTorque = (float)(pkt.tValue / fp);
          wRec.mAngle = (float)(pkt.mValue2 / 10.0);
          break;

        case 6:
          wRec.mTorque = (float)(pkt.mValue / fp);
          wRec.tTorque = (float)(pkt.tValue / fp);
          break;

        case 2: // PF mode (3r prevail)
          wRec.mTorque = (float)(pkt.mValue / fp);
          wRec.tTorque = (float)(pkt.tValue / fp);
          wRec.mAngle = (float)(pkt.mValue2 / fp);
          break;

        case 5: // PA mode
          wRec.mTorque = (float)(pkt.mValue / fp);
          wRec.tTorque = (float)(pkt.tValue / fp);
          wRec.mAngle = (float)(pkt.mValue2 / 10.0);
          break;

        default: // squirter&pulse&click
          wRec.tTorque = (float)(pkt.tValue / fp);
          wRec.mTorque = (float)(pkt.mValue / fp);
          break;
      }

      return wRec;
    }

    /// <summary>
    /// Reads fields at fixed offsets from start: byte 1 is the size, bytes 6-7 hold wID (low byte)
    /// and rID (high byte), and bytes 13-16 are packed. The time is taken from the clock, not from
    /// the packet.
    /// </summary>
    public static xWrenchRec getWrcPktRF1(byte[] buff, int start) {
      double fp = 1;

      var offset = start + 6;

      var size = buff[start + 1];
      var wRec = new xWrenchRec();

      uint val = BitConverter.ToUInt16(buff, offset);
      wRec.wID = (ushort)(val & 0xff);
      val >>= 8;
      wRec.rID = (ushort)(val & 0xff);

      offset = start + 13;

      val = BitConverter.ToUInt32(buff, offset);
      offset += 4;
      // Bits 0-15 hold seqno, then unit, mode, fixPoint and okng take four bits each.
      wRec.seqno = (ushort)(val & 0xffff); val >>= 16;

      wRec.dTime = DateTime.Now;

      wRec.unit = (byte)(val & 0xf); val >>= 4;
      wRec.mode = (byte)(val & 0xf); val >>= 4;

      var fixPoint = (int)(val & 0xf);
      var okng = (byte)((val >> 4) & 0xf);

      wRec.okng = okng;

      // Unit bit flags 1, 2, 4 and 8 map to 0 to 3, and anything else maps to 0xf. Codes 2 and 8
      // use one decimal place fewer. For example, code 2 with fixPoint 2 gives fp 10, so 1234
      // becomes 123.4.
      switch (wRec.unit) {
        case 1: // torque in/lb
          wRec.unit = 0;
          fp = Math.Pow(10, fixPoint);
          break;

        case 2:
          wRec.unit = 1;
          fp = Math.Pow(10, fixPoint - 1);
          break;

        case 4:
          wRec.unit = 2;
          fp = Math.Pow(10, fixPoint);
          break;

        case 8:
          wRec.unit = 3;
          fp = Math.Pow(10, fixPoint - 1);
          break;

        default:
          wRec.unit = 0xf;
          fp = Math.Pow(10, fixPoint);
          break;
      }

      // Bytes 17-20 give mValue (low half) and tValue (high half). Bytes 21-24 give mValue2 and
      // tValue2.
      val = BitConverter.ToUInt32(buff, offset);
      offset += 4;

      int mValue = (int)val & 0xffff;

      val >>= 16;
      int tValue = (int)val & 0xffff;

      val = BitConverter.ToUInt32(buff, offset);
      offset += 4;

      int mValue2 = (int)val & 0xffff;

      val >>= 16;
      int tValue2 = (int)val & 0xffff;

      wRec.fp = fixPoint;

      // Device modes are remapped to the record's modes: 1 and 3 to 0, 2 and 4 to 3, and 5 to 7.
      // Mode 6 is kept. Any other mode leaves both mode and values as read.
      switch (wRec.mode) {
        case 1:
          var ofp = wRec.fp;

          wRec.mTorque = (float)(mValue / fp);
          wRec.tTorque = (float)(tValue / fp);

          // For these units the target gets divided by 10 and loses one decimal place before
          // conversion from N·m.
          if (wRec.unit == UNIT.in_lb || wRec.unit == UNIT.kg_cm) {
            wRec.tTorque /= 10;
            ofp--;
          }

          wRec.tTorque = CMM.torqConvertF(wRec.tTorque, UNIT.N_m, wRec.unit, ofp);
          wRec.tTorque = (float)Math.Round(wRec.tTorque, ofp);
          wRec.mode = 0;

          break;

        case 3: // TORQUE+ANGLE
          wRec.mTorque = (float)(mValue / fp);
          wRec.tTorque = (float)(tValue / fp);
          wRec.mode = 0;
          break;

        case 2: // RUNDOWN
        case 4: // YIELD
          wRec.mAngle = (float)(mValue / 10.0);
          wRec.tAngle = (float)(tValue / 10.0);
          wRec.mTorque = (float)(tValue2 / fp);
          wRec.mode = 3; // RUNDOWN, rundown max torque value of target angle
          break;

        case 5: // ANGLE+TORQUE
          wRec.mTorque = (float)(mValue / fp);
          wRec.mAngle = (float)(tValue / 10.0);
          wRec.tAngle = (float)(tValue2 / 10.0);
          wRec.mode = 7;
          break;

        case 6: // TORQUE
          wRec.mTorque = (float)(mValue / fp);
          wRec.tTorque = (float)(tValue / fp);
          break;
      }

      // mValue2 holds the tolerances in thousandths: the low byte is up and the high byte is down.
      // For example, 0x3205 gives up 0.005 and down 0.050.
      wRec.upTol = (float)((mValue2 & 0xff) / 1000.0);
      wRec.downTol = (float)(((mValue2 >> 8) & 0xff) / 1000.0);

      // The CRC is the low 16 bits read at size-4, meaning bytes size-4 and size-3 counted from
      // start.
      offset = start + size - 4;

      val = BitConverter.ToUInt32(buff, offset);
      wRec.crc = (ushort)(val & 0xffff);

      return wRec;
    }
  }
}
