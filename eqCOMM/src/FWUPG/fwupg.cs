/*
 * Five routines send a firmware image from a file to a device over a serial port and show progress
 * on a ProgressBar. upgradeHYMCUFW, fw430Upg and upgradeSTM32FW read the file as text lines, turn
 * each line that starts with "A8" into one binary block and parse the reply stream for a write
 * status, trying each block up to four times. upgFWReceiver and fwUpgAtmel decode the whole file
 * from hex text into bytes in the same array, send it as length-prefixed packets and read one-byte
 * acknowledgements, where 17 accepts a packet and 34 asks for it again. Most outcomes are shown in
 * a message box. upgFWReceiver and upgradeSTM32FW work on a caller's RCVREC, whose port and
 * acctime they change or use.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;
using eqCOMM;

namespace FWUPG
{
	/// <summary>
	/// Has no fields; each method takes everything it needs as arguments, and nothing is kept
	/// between calls.
	/// </summary>
	public class fwupg
	{
		/// <summary>
		/// Writes each "A8" line of fileName as one block to the device on portName and waits for
		/// its write status. It returns 0 on every path that does not throw, including "Device not
		/// found!", so the caller learns the outcome only from the message boxes.
		/// </summary>
		public static int upgradeHYMCUFW(string fileName, string portName, ProgressBar pgUpd)
		{
            // The whole file is read into memory before the port is touched, so a missing file
            // throws here before anything is sent.
            StreamReader sr = File.OpenText(fileName);
            List<string> linStr = new List<string>();
            byte[] rBuf = new byte[256];
            string line = string.Empty;
			// This is never set to true, so the sleep command below is not sent.
			bool resetRF = false;

            while((line = sr.ReadLine()) != null)
            {
                linStr.Add(line);
            }
            sr.Close();
            // Holds one decoded block: a line whose header gives n data bytes decodes to n + 5
            // bytes, so the buffer fits headers up to 283.
            byte[] cmdBuf = new byte[288];
            SerialPort mipPort = new SerialPort(portName);
            if (mipPort.IsOpen)
            {
                mipPort.Close();
            }

            // The rate comes from CMM.defaultBaud, while fw430Upg always uses 115200 and
            // upgradeSTM32FW uses 115200 when it opens the port itself.
            mipPort.BaudRate = CMM.defaultBaud;
            mipPort.Parity = Parity.None;
            mipPort.DataBits = 8;
            mipPort.StopBits = StopBits.One;
            mipPort.Handshake = Handshake.None;
            mipPort.ReadTimeout = 500;
            mipPort.WriteTimeout = 500;

            // A tick is 100 ns, so 150000000 ticks give the open loop 15 seconds. startTicks is
            // kept only for the elapsed time logged after each written block.
            long deadline = DateTime.Now.Ticks + 150000000L;
            long startTicks = DateTime.Now.Ticks;
            bool notOpen = true;
            int lineCount, retry, blkNo;

            // Open failures are only logged, so the loop tries about every 300 ms until the port
            // opens or the 15 seconds are over.
            while (DateTime.Now.Ticks < deadline & notOpen)
            {
                try
                {
                    mipPort.Open();
                    notOpen = false;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(string.Format("{0}", ex));
                }
                if (notOpen) Thread.Sleep(300);
            }
            // On this path the port never opened, so there is nothing to close and the method
            // leaves at once.
            if (notOpen)
            {
                MessageBox.Show("Device not found!");
                return 0;
            }

            // Stale bytes are thrown away before the first block, so the first reply parsed
            // belongs to that block.
            mipPort.DiscardInBuffer();
            mipPort.DiscardOutBuffer();
            while (mipPort.BytesToRead > 0) mipPort.Read(rBuf, 0, 32);
            // Progress is set later as 1000 * blkNo / lineCount and the range is not set here, so
            // the caller's bar needs a Maximum of at least 1000. A value outside the range throws,
            // and the catch below then ends the upgrade as failed.
            pgUpd.Visible = true;
            Thread.Sleep(300);
            // lineCount counts every line, not only blocks, so the bar can stop short of full:
            // with 100 lines of which 98 are blocks, the last value is 1000 * 98 / 100 = 980.
            lineCount = linStr.Count;
            retry = 0;
            blkNo = 0;
            try
            {
                foreach (string str in linStr)
                {
                    int len = 0;
                    // Lines that do not start with "A8" are skipped and not counted in blkNo.
                    if (str.Length >= 2 && str[0] == 'A' && str[1] == '8')
                    {
                        blkNo++;
                        // Characters 2–3 are the low byte and 4–5 the high byte of the data length
                        // n. The line is then 6 header characters, 2 per data byte and 4 trailing
                        // ones: "A81000..." gives n = 16 and pktLen = 6 + 32 + 4 = 42 characters,
                        // which decode to 21 bytes.
                        int pktLen = Convert.ToUInt16(str.Substring(2, 2), 16);
                        pktLen += Convert.ToUInt16(str.Substring(4, 2), 16) << 8;
                        pktLen = 6 + pktLen * 2 + 4;
                        int result, errCnt;
                        // Decoding starts at the "A8" itself, so the block sent begins with the
                        // byte 0xA8. A line shorter than pktLen, or one holding non-hex
                        // characters, throws here and ends the upgrade through the catch below.
                        for (int i = 0; i < pktLen; i += 2)
                        {
                            cmdBuf[len++] = Convert.ToByte(str.Substring(i, 2), 16);
                        }
                        errCnt = 0;
                        // After the loop, retry holds the index of the successful attempt (0 to
                        // 3), or 4 when every attempt failed.
                        for (retry = 0; retry < 4; retry++)
                        {
                            // deadline now serves as this attempt's reply window: 30000000 ticks,
                            // three seconds.
                            deadline = DateTime.Now.Ticks + 30000000L;
                            mipPort.Write(cmdBuf, 0, len);
                            result = -1;
                            int rcvLen = 0;
                            int idx = 0;
                            Console.Write(string.Format("send blk:{0}, retry:{1} >>>", blkNo, retry));
                            Thread.Sleep(1);
                            // rcvLen is how far rBuf is filled and idx is where parsing stands;
                            // both restart at 0 for each attempt. result stays -1 while waiting;
                            // it becomes 0 on success, 1 on an unexpected byte, 2 on timeout and 3
                            // on a failed write status. Any non-zero value sends the block again.
                            while (result < 0)
                            {
                                if (mipPort.BytesToRead > 0)
                                {
                                    rcvLen += mipPort.Read(rBuf, rcvLen, 256 - rcvLen);
                                }
                                else
                                {
                                    Console.Write(".");
                                    Thread.Sleep(1);
                                }
                                if (rcvLen > idx)
                                {
                                    // A 0 byte is taken as a one-byte notice: it is logged and
                                    // skipped.
                                    if (rBuf[idx] == 0)
                                    {
                                        Console.Write(string.Format("Block Sent:[{0:X2}/blk:{1}] >>>", rBuf[idx], blkNo));
                                        idx++;
                                    }
                                    else if (rBuf[idx] == 128)
                                    {
                                        // A 128 byte starts a framed reply. Bytes idx+1 and idx+2
                                        // give a little-endian length L, the frame ends at idx + 5
                                        // + L, byte idx+3 is its kind and byte idx+4 its status.
                                        // Until the length bytes or the whole frame have arrived,
                                        // the loop only reads more.
                                        if (rcvLen > idx + 2)
                                        {
                                            int end = idx + 5 + rBuf[idx + 1] + (rBuf[idx + 2] << 8);
                                            if (rcvLen >= end)
                                            {
                                                // Only kind 59 reports the flash write; status byte
                                                // 0 means the block was written.
                                                if (rBuf[idx + 3] == 59)
                                                {
                                                    if ((blkNo & 15) == 0) Console.Write("blk:{0}>>>", blkNo);
                                                    for (int i = idx; i < end; i++) Console.Write(string.Format("[{0:X2}]", rBuf[i]));
                                                    Console.WriteLine("");
                                                    if (rBuf[idx + 4] == 0)
                                                    {
                                                        result = 0;
                                                        idx = end;
                                                        pgUpd.Value = 1000 * blkNo / lineCount;
                                                        // Pauses 10 ms after a good block before the next
                                                        // one is written.
                                                        Thread.Sleep(10);
                                                    }
                                                    else
                                                    {
                                                        // A non-zero status ends this attempt, and the same
                                                        // block is written again while attempts are left.
                                                        result = 3;
                                                        idx = end;
                                                        errCnt++;
                                                    }
                                                }
                                                else
                                                {
                                                    // Other kinds carry no write status and are
                                                    // passed over; kind 58 counts as an error.
                                                    if (rBuf[idx + 3] == 58) errCnt++;
                                                    idx = end;
                                                }
                                            }
                                        }
                                    }
                                    else if (rBuf[idx] == 59 && rcvLen > idx + 1)
                                    {
                                        // A bare 59 followed by a status byte is the short form of
                                        // the write reply. If only the 59 has arrived, no branch
                                        // matches and the loop waits for the status byte.
                                        if (rBuf[idx + 1] == 0)
                                        {
                                            // Elapsed milliseconds are ticks divided by 10000.
                                            Console.WriteLine("Writed:{0} ms:{1}", blkNo, (DateTime.Now.Ticks - startTicks) / 10000L);
                                            result = 0;
                                            pgUpd.Value = 1000 * blkNo / lineCount;
                                        }
                                        else
                                        {
                                            Console.Write("write blk:{0}/{1} failed!!!", blkNo, rBuf[idx + 1]);
                                            result = 3;
                                            errCnt++;
                                        }
                                        idx += 2;
                                    }
                                    else if (rBuf[idx] != 59)
                                    {
                                        // Any other leading byte ends the attempt at once; its
                                        // remaining bytes are dropped, because the next attempt
                                        // starts with an empty buffer.
                                        Console.WriteLine(string.Format("unknown ACK:[{0:X2}]", rBuf[idx]));
                                        result = 1;
                                    }
                                }
                                // The timeout is checked on every pass but only turns a pending
                                // attempt into result 2; a result already set is kept.
                                if (DateTime.Now.Ticks >= deadline && result < 0)
                                {
                                    result = 2;
                                    errCnt++;
                                }
                            }
                            if (result == 0)
                            {
                                break;
                            }
                        }
                        // A block that failed four times stops the whole file, and the value 4
                        // left in retry selects the error message below.
                        if (retry == 4)
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                // A bad record line or a port error ends the upgrade as failed.
                retry = 4;
            }
            // Success is judged only from retry. A file with no "A8" line leaves retry at 0, so it
            // reports "Upgrade finished!" without having sent anything.
            pgUpd.Visible = false;
            if (retry == 4)
            {
                MessageBox.Show("Unknown Error!");
            }
            else
            {
                if (resetRF)
                {
                    byte[] sleepCmd = new byte[] { 168, 16, 0, 230, 138, 3, 243, 51, 212, 194, 171, 69, 178, 221, 64, 213, 186, 166, 210, 26, 167 };
                    // Up to three writes, 30 ms apart, stopping at the first write error or once
                    // the port is closed.
                    int cnt = 3;
                    while (cnt > 0 && mipPort.IsOpen)
                    {
                        cnt--;
                        try
                        {
                            mipPort.Write(sleepCmd, 0, sleepCmd.Length);
                        }
                        catch (Exception)
                        {
                            cnt = 0;
                        }
                        Thread.Sleep(30);
                    }
                }
                MessageBox.Show("Upgrade finished! Please turn on device.");
            }
            // The port is closed after success and after failure alike; an error while closing is
            // ignored.
            if (mipPort.IsOpen)
            {
                try
                {
                    mipPort.Close();
                }
                catch (Exception)
                {
                }
            }
            return 0;
		}

		/// <summary>
		/// This sends a hex-text image as length-prefixed packets to a receiver, reusing the port
		/// name on dev. It returns -1 if the port does not open or after four CRC rejections or
		/// unanswered packets, and 0 otherwise.
		/// </summary>
		public static int upgFWReceiver(string fileName, ref RCVREC dev, ProgressBar pgUpd)
		{
            // The hex text is decoded later into this same array, so no second buffer is needed.
            byte[] fileBuf = File.ReadAllBytes(fileName);
            byte[] rBuf = new byte[16];
            int size = fileBuf.Length;
            int pktLen;
            int written = 0;
            int crcRetry = 0;
            // Closing the caller's port also ends the COMMS reader thread for it, whose loop runs
            // only while that port is open. The name can then be opened again here at 19200 baud.
            if (dev.port != null)
            {
                if (dev.port.IsOpen)
                {
                    dev.port.DiscardInBuffer();
                    dev.port.DiscardOutBuffer();
                    dev.port.Close();
                }
                dev.port = null;
            }
            SerialPort port;
            // The deadline is set to now, so the open loop runs once. A port that does not open
            // makes the method return -1.
            long deadline = DateTime.Now.Ticks;
            int outIdx, val, nib, pos, idleCnt;
            bool again;
            do
            {
                // No WriteTimeout is set, so writes use the SerialPort default, which is infinite.
                port = new SerialPort(dev.portName);
                port.BaudRate = 19200;
                port.Parity = Parity.None;
                port.DataBits = 8;
                port.StopBits = StopBits.One;
                port.Handshake = Handshake.None;
                port.ReadTimeout = 5000;
                Console.WriteLine("upg Receiver: Open {0}", dev.portName);
                try
                {
                    port.Open();
                    port.DiscardInBuffer();
                    dev.port = port;
                }
                catch (Exception ex)
                {
                    Console.WriteLine("upg Receiver: {0}: {1}", dev.portName, ex.Message);
                    // A port that fails to open is disposed and, after a 100 ms pause, the check
                    // below leaves the loop.
                    port.Dispose();
                    Thread.Sleep(100);
                }
                // dev.port is assigned once the port is open, so the caller's record refers to
                // this port even if the method fails later.
                again = !port.IsOpen && DateTime.Now.Ticks < deadline;
            } while (again);
            if (!port.IsOpen)
            {
                Console.WriteLine("Port Not open");
                return -1;
            }

            // dev.acctime is stamped here and again before each packet.
            dev.acctime = DateTime.Now;
            outIdx = 0;
            val = 0;
            // Each pair of characters becomes one byte, written back at outIdx at the front of
            // fileBuf; outIdx never passes i / 2, so only characters already read are overwritten.
            // '0'–'9' give 0–9, 'A'–'F' and 'a'–'f' give 10–15, any character below '0' counts as
            // digit 0, and all others stop decoding. Pairing follows i, so "0A\r\n" decodes to
            // 0x0A followed by 0x00.
            for (int i = 0; i < size; i++)
            {
                nib = fileBuf[i];
                if (nib < 48)
                {
                    nib = 0;
                }
                else if (nib < 58)
                {
                    nib -= 48;
                }
                else if (nib < 65)
                {
                    nib = -1;
                }
                else if (nib < 71)
                {
                    nib = nib - 65 + 10;
                }
                else if (nib < 97)
                {
                    nib = -1;
                }
                else if (nib < 103)
                {
                    nib = nib - 97 + 10;
                }
                else
                {
                    nib = -1;
                }
                // Decoding stops at the first invalid character; what follows it is ignored, and
                // an unpaired last digit is dropped.
                if (nib < 0)
                {
                    break;
                }
                if (i % 2 == 0)
                {
                    val = nib << 4;
                }
                else
                {
                    val |= nib;
                    fileBuf[outIdx++] = (byte)val;
                }
            }
            // The bar is optional here; when given, its range is set to 0..1000 to match the
            // progress formula below.
            if (pgUpd != null)
            {
                pgUpd.Minimum = 0;
                pgUpd.Maximum = 1000;
                pgUpd.Step = 10;
                pgUpd.Visible = true;
            }
            // From here on, size is the number of decoded bytes, not the file length.
            size = outIdx;
            // Stale bytes are drained first, so the first byte read counts as the reply to the
            // first packet.
            while (port.BytesToRead > 0)
            {
                port.Read(rBuf, 0, 16);
            }
            pos = 0;
            idleCnt = 0;
            // Packets are expected to follow each other exactly through the decoded data; the loop
            // ends once pos reaches or passes size.
            while (pos < size)
            {
                dev.acctime = DateTime.Now;
                // The first two bytes give a big-endian length, and the packet sent includes those
                // two bytes: 0x00 0x40 gives 64 + 2 = 66 bytes.
                pktLen = (fileBuf[pos] << 8 | fileBuf[pos + 1]) + 2;
                Console.WriteLine(string.Format("Try Writting {0} / {1} /{2}", pos, pktLen, size));
                int wait, avail;
                try
                {
                    // A write error is only logged; the wait below then decides whether the packet
                    // is sent again.
                    port.Write(fileBuf, pos, pktLen);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("updReceiver():: {0}", ex.Message);
                }
                // This waits up to 100 × 10 ms, about 1 second, for any reply. With no reply, pos
                // does not advance and the same packet is sent again, up to four times in all;
                // crcRetry counts these with CRC errors and is cleared on each acknowledgement.
                wait = 100;
                try
                {
                    while (port.BytesToRead <= 0 && wait-- > 0)
                    {
                        Thread.Sleep(10);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("updReceiver() Wait after write:: {0}", ex.Message);
                }
                if (wait <= 0)
                {
                    Console.WriteLine(string.Format("No Response {0} / {1} /{2}", pos, pktLen, size));
                    if (++crcRetry >= 4)
                    {
                        port.Close();
                        if (pgUpd != null) pgUpd.Visible = false;
                        MessageBox.Show("No Response error.");
                        return -1;
                    }
                }
                else
                {
                    if (idleCnt++ > 100)
                    {
                        break;
                    }
                    // Reads one byte at a time until none are waiting, so several acknowledgements
                    // that arrive together are handled in one pass.
                    do
                    {
                        try
                        {
                            avail = port.BytesToRead;
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("updReceiver() readResponse:: {0}", ex.Message);
                            avail = 0;
                        }
                        if (avail > 0)
                        {
                            idleCnt = 0;
                            port.Read(rBuf, 0, 1);
                            switch (rBuf[0])
                            {
                                // 17 acknowledges the packet.
                                case 17:
                                    // Progress is bytes acknowledged per thousand of the decoded
                                    // size: 6600 of 10000 bytes gives 660.
                                    written += pktLen;
                                    if (pgUpd != null) pgUpd.Value = written * 1000 / size;
                                    // Lets the form repaint the bar, since this loop blocks the
                                    // calling thread.
                                    Application.DoEvents();
                                    crcRetry = 0;
                                    break;
                                case 34:
                                    if (++crcRetry < 4)
                                    {
                                        // Moving pos back by pktLen cancels the pos += pktLen
                                        // below, so the same packet is sent again.
                                        pos -= pktLen;
                                        Console.WriteLine(string.Format("CRC error. Retry...{0}", crcRetry));
                                    }
                                    else
                                    {
                                        port.Close();
                                        if (pgUpd != null) pgUpd.Visible = false;
                                        Console.WriteLine("\nCRC error. File damaged.\n");
                                        MessageBox.Show("CRC error, File damaged.");
                                        return -1;
                                    }
                                    break;
                                default:
                                    // Unknown bytes are only logged, and the packet still counts
                                    // as answered.
                                    Console.WriteLine(string.Format("Unknown ACK[{0:x}]", rBuf[0]));
                                    break;
                            }
                        }
                    } while (avail > 0);
                    // Any reply moves on to the next packet, whether or not it contained a 17.
                    pos += pktLen;
                }
            }
            port.Close();
            if (pgUpd != null) pgUpd.Visible = false;
            MessageBox.Show("Upgrade finished! Please turn on device.");
            return 0;
		}

		/// <summary>
		/// Opens portName at the given baud, decodes the hex text in place and sends
		/// length-prefixed packets in the same way as upgFWReceiver. It returns -1 when the port
		/// does not open, which shows no message box, or after four failed tries in a row;
		/// otherwise it returns 0. pgUpd must not be null, and since no range is set here, its
		/// Maximum must allow 1000.
		/// </summary>
		public static int fwUpgAtmel(string fileName, string portName, int baud, ProgressBar pgUpd)
		{
            byte[] fileBuf = File.ReadAllBytes(fileName);
            byte[] rBuf = new byte[16];
            int size = fileBuf.Length;
            int pktLen;
            int written = 0;
            int errRetry = 0;
            SerialPort port = new SerialPort(portName);
            port.BaudRate = baud;
            port.Parity = Parity.None;
            port.DataBits = 8;
            port.StopBits = StopBits.One;
            port.Handshake = Handshake.None;
            // ReadTimeout is 5000 ms, and no WriteTimeout is set.
            port.ReadTimeout = 5000;
            int outIdx, val, nib;
            try
            {
                port.Open();
                port.DiscardInBuffer();
            }
            catch (Exception ex)
            {
                Console.WriteLine("fwUpgAtmel: {0}: {1}", portName, ex.Message);
                port.Dispose();
                return -1;
            }
            outIdx = 0;
            val = 0;
            // Uses the same character rules as upgFWReceiver: below '0' counts as 0, hex digits in
            // either case are accepted, and anything else stops decoding.
            for (int i = 0; i < size; i++)
            {
                nib = fileBuf[i];
                if (nib < 48)
                {
                    nib = 0;
                }
                else if (nib < 58)
                {
                    nib -= 48;
                }
                else if (nib < 65)
                {
                    nib = -1;
                }
                else if (nib < 71)
                {
                    nib = nib - 65 + 10;
                }
                else if (nib < 97)
                {
                    nib = -1;
                }
                else if (nib < 103)
                {
                    nib = nib - 97 + 10;
                }
                else
                {
                    nib = -1;
                }
                if (nib < 0)
                {
                    break;
                }
                if (i % 2 == 0)
                {
                    val = nib << 4;
                }
                else
                {
                    val |= nib;
                    fileBuf[outIdx++] = (byte)val;
                }
            }
            pgUpd.Visible = true;
            size = outIdx;
            // Stale bytes are drained one at a time before the first packet.
            while (port.BytesToRead > 0)
            {
                port.Read(rBuf, 0, 1);
            }
            // pos advances by the current pktLen in the loop step, so a retry only has to move pos
            // back by one packet.
            for (int pos = 0; pos < size; pos += pktLen)
            {
                // Big-endian length plus the two length bytes, as in upgFWReceiver.
                pktLen = (fileBuf[pos] << 8 | fileBuf[pos + 1]) + 2;
                port.Write(fileBuf, pos, pktLen);
                // Allows up to 5000 passes of Thread.Sleep(1), at least about five seconds, for
                // the first reply byte.
                int wait = 5000;
                while (port.BytesToRead <= 0 && wait > 0)
                {
                    Thread.Sleep(1);
                    wait--;
                }
                if (wait <= 0)
                {
                    // errRetry is shared by timeouts and CRC rejections and is cleared by each 17,
                    // so four failures in a row without an acceptance end the upgrade.
                    if (++errRetry < 4)
                    {
                        pos -= pktLen;
                        Console.WriteLine(string.Format("No Response. Retry...{0}", errRetry));
                    }
                    else
                    {
                        port.Close();
                        pgUpd.Visible = false;
                        Console.WriteLine("\nNo response error.\n");
                        MessageBox.Show("No Response error.");
                        return -1;
                    }
                }
                // After a timeout nothing is waiting, so this loop is skipped and the loop step
                // returns pos to the same packet.
                while (port.BytesToRead > 0)
                {
                    port.Read(rBuf, 0, 1);
                    switch (rBuf[0])
                    {
                        case 17:
                            written += pktLen;
                            // Progress per thousand of the decoded size, e.g. 3300 of 10000 bytes
                            // gives 330.
                            pgUpd.Value = written * 1000 / size;
                            Application.DoEvents();
                            errRetry = 0;
                            break;
                        case 34:
                            if (++errRetry < 4)
                            {
                                pos -= pktLen;
                                Console.WriteLine(string.Format("CRC error. Retry...{0}", errRetry));
                            }
                            else
                            {
                                port.Close();
                                pgUpd.Visible = false;
                                Console.WriteLine("\nCRC error. File damaged.\n");
                                MessageBox.Show("CRC error, File damaged.");
                                return -1;
                            }
                            break;
                        default:
                            Console.WriteLine(string.Format("Unknown ACK[{0:x}]", rBuf[0]));
                            break;
                    }
                }
            }
            port.Close();
            pgUpd.Visible = false;
            MessageBox.Show("Upgrade finished! Please turn on device.");
            return 0;
		}

		/// <summary>
		/// This uses the same "A8" framing as upgradeHYMCUFW at a fixed 115200 baud. An error
		/// opening the port is not caught, and it returns 0 on every path that does not throw.
		/// </summary>
		public static int fw430Upg(string fileName, string portName, ProgressBar pgUpd)
		{
            // Reads all lines into memory first, as upgradeHYMCUFW does.
            StreamReader sr = File.OpenText(fileName);
            List<string> linStr = new List<string>();
            byte[] rBuf = new byte[256];
            string line = string.Empty;
            while ((line = sr.ReadLine()) != null)
            {
                linStr.Add(line);
            }
            sr.Close();
            // One decoded block of n + 5 bytes, so data lengths up to 283 fit.
            byte[] cmdBuf = new byte[288];
            SerialPort port = new SerialPort(portName);
            if (port.IsOpen)
            {
                port.Close();
            }
            port.BaudRate = 115200;
            port.Parity = Parity.None;
            port.DataBits = 8;
            port.StopBits = StopBits.One;
            port.Handshake = Handshake.None;
            port.ReadTimeout = 500;
            port.WriteTimeout = 500;
            port.Open();
            port.DiscardInBuffer();
            port.DiscardOutBuffer();
            while (port.BytesToRead > 0) port.Read(rBuf, 0, 32);
            pgUpd.Visible = true;
            // lineCount counts every line, so progress can end below 1000 when some lines are not
            // blocks.
            int lineCount = linStr.Count;
            int retry = 0;
            int blkNo = 0;
            try
            {
                foreach (string str in linStr)
                {
                    int len = 0;
                    // Only lines starting with "A8" are blocks; the header and decoding rules are
                    // the same as in upgradeHYMCUFW.
                    if (str.Length >= 2 && str[0] == 'A' && str[1] == '8')
                    {
                        blkNo++;
                        int pktLen = Convert.ToUInt16(str.Substring(2, 2), 16);
                        pktLen += Convert.ToUInt16(str.Substring(4, 2), 16) << 8;
                        pktLen = 6 + pktLen * 2 + 4;
                        int result, errCnt;
                        for (int i = 0; i < pktLen; i += 2)
                        {
                            cmdBuf[len++] = Convert.ToByte(str.Substring(i, 2), 16);
                        }
                        errCnt = 0;
                        // There are at most four attempts per block. retry reaches 4 only when all
                        // four fail, and that value stops the file and picks the error message.
                        for (retry = 0; retry < 4; retry++)
                        {
                            // Unlike upgradeHYMCUFW, the parser starts right after the write, with
                            // no pause and no deadline in ticks.
                            port.Write(cmdBuf, 0, len);
                            result = -1;
                            int rcvLen = 0;
                            int idx = 0;
                            int loops = 0;
                            // The parser follows upgradeHYMCUFW, except that there is no short "59
                            // status" form: any first byte other than 0 or 128, including 59, ends
                            // the attempt with result 1.
                            while (result < 0)
                            {
                                if (port.BytesToRead > 0) rcvLen += port.Read(rBuf, rcvLen, 256 - rcvLen);
                                if (rcvLen > idx)
                                {
                                    if (rBuf[idx] == 0)
                                    {
                                        Console.WriteLine(string.Format("[{0:X2}/blk:{1}]", rBuf[idx], blkNo));
                                        idx++;
                                    }
                                    else if (rBuf[idx] == 128)
                                    {
                                        if (rcvLen > idx + 2)
                                        {
                                            int end = idx + 5 + rBuf[idx + 1] + (rBuf[idx + 2] << 8);
                                            if (rcvLen >= end)
                                            {
                                                if (rBuf[idx + 3] == 59)
                                                {
                                                    Console.Write("blk:{0}>>>", blkNo);
                                                    for (int i = idx; i < end; i++) Console.Write(string.Format("[{0:X2}]", rBuf[i]));
                                                    if (rBuf[idx + 4] == 0)
                                                    {
                                                        Debug.WriteLine(string.Format("(Write Flash OK:{0:X2})", rBuf[idx + 4]));
                                                        result = 0;
                                                        idx = end;
                                                        pgUpd.Value = 1000 * blkNo / lineCount;
                                                        Thread.Sleep(10);
                                                    }
                                                    else
                                                    {
                                                        Debug.WriteLine(string.Format("##Write Flash Failed:{0:X2}", rBuf[idx + 4]));
                                                        result = 3;
                                                        idx = end;
                                                        errCnt++;
                                                    }
                                                }
                                                else
                                                {
                                                    // Other kinds carry no write status and are passed
                                                    // over; kind 58 counts as an error.
                                                    if (rBuf[idx + 3] == 58) errCnt++;
                                                    idx = end;
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Codes 81 to 85 only label the debug output; each one
                                        // still ends the attempt with result 1 and a resend.
                                        switch (rBuf[idx])
                                        {
                                            case 81:
                                                Debug.Write("\nINCORRECT HEADER: ");
                                                break;
                                            case 82:
                                                Debug.Write("\nINCORRECT CHECKSUM: ");
                                                break;
                                            case 83:
                                                Debug.Write("\nPACKET SIZE ZERO: ");
                                                break;
                                            case 84:
                                                Debug.Write("\nPACKET SIZE TOO BIG: ");
                                                break;
                                            case 85:
                                                Debug.Write("\nUNKNOW ERROR: ");
                                                break;
                                        }
                                        Debug.Write(string.Format("[{0:X2}]\n", rBuf[idx]));
                                        result = 1;
                                    }
                                }
                                // An attempt waits up to 300 × 10 ms, about 3 seconds, before it
                                // counts as timed out. Each pass sleeps, even after a reply has
                                // arrived.
                                if (loops++ < 300)
                                {
                                    Thread.Sleep(10);
                                }
                                else if (result < 0)
                                {
                                    result = 2;
                                    errCnt++;
                                }
                            }
                            // result 1, 2 or 3 leads to the next attempt of the same block.
                            if (result == 0)
                            {
                                break;
                            }
                        }
                        if (retry == 4)
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A bad record line or a port error ends the upgrade as failed.
                Console.WriteLine(ex.Message);
                retry = 4;
            }
            // A failed run ends on this path with the port still open until the Close below.
            pgUpd.Visible = false;
            if (retry == 4)
            {
                MessageBox.Show("Unknown Error!");
            }
            else
            {
                // Written twice, 30 ms apart, only after all blocks succeeded.
                byte[] sleepCmd = new byte[] { 168, 16, 0, 135, 112, 9, 129, 80, 204, 183, 73, 248, 182, 69, 94, 88, 120, 97, 96, 45, 169 };
                for (int i = 0; i < 2; i++)
                {
                    Thread.Sleep(30);
                    port.Write(sleepCmd, 0, 21);
                }
                MessageBox.Show("Upgrade finished! Please turn on device.");
            }
            // Closed after both success and failure.
            port.Close();
            return 0;
		}

		/// <summary>
		/// When needRst is set, this opens uut.portName itself. Otherwise it reuses uut.port, which
		/// must already be open and configured; if that port is closed, no block is tried and an
		/// error is reported. sleepTag controls whether the sleep command is sent afterwards.
		/// </summary>
		public static int upgradeSTM32FW(string fileName, ref RCVREC uut, bool sleepTag, ProgressBar pgUpd, bool needRst)
		{
            // ioErrCnt counts read and write exceptions for the whole file, not per block. Once it
            // passes 100 it forces result 0 to leave the wait, and the check after the loop turns
            // that into the error message.
            int ioErrCnt = 0;
            StreamReader sr = File.OpenText(fileName);
            List<string> linStr = new List<string>();
            byte[] rBuf = new byte[256];
            string line = string.Empty;
            while ((line = sr.ReadLine()) != null)
            {
                linStr.Add(line);
            }
            sr.Close();
            byte[] cmdBuf = new byte[288];
            SerialPort port = null;
            // This 15-second window is used only when the port is opened here.
            long deadline = DateTime.Now.Ticks + 150000000L;
            int lineCount, retry, blkNo;
            // The open and drain steps below match upgradeHYMCUFW, at 115200 baud.
            if (needRst)
            {
                port = new SerialPort(uut.portName);
                if (port.IsOpen)
                {
                    port.Close();
                }
                port.BaudRate = 115200;
                port.Parity = Parity.None;
                port.DataBits = 8;
                port.StopBits = StopBits.One;
                port.Handshake = Handshake.None;
                port.ReadTimeout = 500;
                port.WriteTimeout = 500;
                bool notOpen = true;
                while (DateTime.Now.Ticks < deadline & notOpen)
                {
                    try
                    {
                        port.Open();
                        notOpen = false;
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(string.Format("{0}", ex));
                    }
                    if (notOpen) Thread.Sleep(300);
                }
                if (notOpen)
                {
                    MessageBox.Show("Device not found!");
                    // Returns 0 when the device is not found, the same value as on success.
                    return 0;
                }
                port.DiscardInBuffer();
                port.DiscardOutBuffer();
                while (port.BytesToRead > 0) port.Read(rBuf, 0, 32);
            }
            else
            {
                // In this branch the port closed at the end is uut.port itself, and uut.port is
                // left referring to it.
                port = uut.port;
            }
            pgUpd.Visible = true;
            // Waits 300 ms after showing the bar before the first block is written.
            Thread.Sleep(300);
            lineCount = linStr.Count;
            retry = 0;
            blkNo = 0;
            foreach (string str in linStr)
            {
                int len = 0;
                if (str.Length >= 2 && str[0] == 'A' && str[1] == '8')
                {
                    blkNo++;
                    int pktLen = Convert.ToUInt16(str.Substring(2, 2), 16);
                    pktLen += Convert.ToUInt16(str.Substring(4, 2), 16) << 8;
                    pktLen = 6 + pktLen * 2 + 4;
                    int result, errCnt;
                    for (int i = 0; i < pktLen; i += 2)
                    {
                        cmdBuf[len++] = Convert.ToByte(str.Substring(i, 2), 16);
                    }
                    errCnt = 0;
                    // Attempts also stop once the port is closed; retry can then stay below 4, so
                    // the final check tests IsOpen as well.
                    for (retry = 0; retry < 4 && port.IsOpen; retry++)
                    {
                        // Each attempt waits up to 300000000 ticks, 30 seconds, ten times the
                        // window of upgradeHYMCUFW.
                        deadline = DateTime.Now.Ticks + 300000000L;
                        result = -1;
                        int rcvLen, idx;
                        try
                        {
                            port.Write(cmdBuf, 0, len);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("fwupg Write serial:{0}", ex.Message);
                            // Once the count passes 100, each later block is passed over in this
                            // way, and the check after the loop reports the error.
                            if (ioErrCnt++ > 100)
                            {
                                result = 0;
                            }
                        }
                        rcvLen = 0;
                        idx = 0;
                        while (result < 0)
                        {
                            try
                            {
                                if (port.BytesToRead > 0 && port.IsOpen)
                                {
                                    rcvLen += port.Read(rBuf, rcvLen, 256 - rcvLen);
                                    // Each read keeps uut.acctime three seconds ahead of the
                                    // current time while replies keep coming.
                                    uut.acctime = DateTime.Now.AddMilliseconds(3000d);
                                }
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine("fwupg read serial:{0}", ex.Message);
                                if (ioErrCnt++ > 100)
                                {
                                    result = 0;
                                }
                            }
                            // The reply parser is the same as in upgradeHYMCUFW: a 0 byte is a
                            // notice, 128 starts a framed reply, and a bare 59 is followed by a
                            // status byte.
                            if (rcvLen > idx)
                            {
                                if (rBuf[idx] == 0)
                                {
                                    if ((blkNo & 15) == 0) Console.Write(string.Format("Block Sent:[{0:X2}/blk:{1}] >>>", rBuf[idx], blkNo));
                                    idx++;
                                }
                                else if (rBuf[idx] == 128)
                                {
                                    if (rcvLen > idx + 2)
                                    {
                                        int end = idx + 5 + rBuf[idx + 1] + (rBuf[idx + 2] << 8);
                                        if (rcvLen >= end)
                                        {
                                            if (rBuf[idx + 3] == 59)
                                            {
                                                if ((blkNo & 15) == 0) Console.Write("blk:{0}>>>", blkNo);
                                                for (int i = idx; i < end; i++) Console.Write(string.Format("[{0:X2}]", rBuf[i]));
                                                Console.WriteLine("");
                                                if (rBuf[idx + 4] == 0)
                                                {
                                                    result = 0;
                                                    idx = end;
                                                    pgUpd.Value = 1000 * blkNo / lineCount;
                                                    Thread.Sleep(10);
                                                }
                                                else
                                                {
                                                    result = 3;
                                                    idx = end;
                                                    errCnt++;
                                                }
                                            }
                                            else
                                            {
                                                // Other kinds carry no write status and are passed
                                                // over; kind 58 counts as an error.
                                                if (rBuf[idx + 3] == 58) errCnt++;
                                                idx = end;
                                            }
                                        }
                                    }
                                }
                                else if (rBuf[idx] == 59 && rcvLen > idx + 1)
                                {
                                    if (rBuf[idx + 1] == 0)
                                    {
                                        if ((blkNo & 15) == 0) Console.WriteLine("Writed:{0}", blkNo);
                                        result = 0;
                                        pgUpd.Value = 1000 * blkNo / lineCount;
                                    }
                                    else
                                    {
                                        Console.Write("write blk:{0} failed!!!", blkNo);
                                        result = 3;
                                        errCnt++;
                                    }
                                    idx += 2;
                                }
                                else if (rBuf[idx] != 59)
                                {
                                    Console.WriteLine(string.Format("unknown ACK:[{0:X2}]", rBuf[idx]));
                                    result = 1;
                                }
                            }
                            // Only a pending attempt becomes a timeout; a result already set is
                            // kept.
                            if (DateTime.Now.Ticks >= deadline && result < 0)
                            {
                                result = 2;
                                errCnt++;
                            }
                        }
                        if (result == 0)
                        {
                            break;
                        }
                    }
                    // Four failed attempts on one block stop the file, and the test after the loop
                    // shows the error.
                    if (retry == 4)
                    {
                        break;
                    }
                }
            }
            pgUpd.Visible = false;
            // Fails if any block ran out of attempts, if I/O errors passed 100, or if the port is
            // no longer open. A file without "A8" lines passes this test.
            if (retry == 4 || ioErrCnt > 100 || !port.IsOpen)
            {
                MessageBox.Show("Unknown Error!");
            }
            else
            {
                // Up to three writes, 30 ms apart, stopping at the first write error or once the
                // port is closed.
                if (sleepTag)
                {
                    byte[] sleepCmd = new byte[] { 168, 16, 0, 230, 138, 3, 243, 51, 212, 194, 171, 69, 178, 221, 64, 213, 186, 166, 210, 26, 167 };
                    int cnt = 3;
                    while (cnt > 0 && port.IsOpen)
                    {
                        cnt--;
                        try
                        {
                            port.Write(sleepCmd, 0, sleepCmd.Length);
                        }
                        catch (Exception)
                        {
                            cnt = 0;
                        }
                        Thread.Sleep(30);
                    }
                }
                MessageBox.Show("Upgrade finished! Please turn on device.");
            }
            // The port is closed after success and after failure alike; an error while closing is
            // ignored.
            if (port.IsOpen)
            {
                try
                {
                    port.Close();
                }
                catch (Exception)
                {
                }
            }
            return 0;
		}
	}
}
