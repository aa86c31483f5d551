// Stand-in for the tool itself (torque tester, wrench, screwdriver, or a bootloader taking firmware):
// no device can be had here. It speaks the wire protocol on stdin/stdout, which the launcher plug.sh
// puts on a pseudo-terminal, and holds the fixed, variable and system memory of its profile.
// usage: mono tool.exe tester|dtw|hctw|hcts|boot [file the bootloader writes what it takes]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using eqCOMM;
using eqCommon;

namespace StandIn
{
	class Tool
	{
		readonly byte[] fix = new byte[0x400];
		readonly byte[] var = new byte[256];
		readonly byte[] sys = new byte[256];
		int pMCU, vProtocol = 41, rotKey = 0x2468ACE1;
		int model, counterAddr, countAddr;
		readonly string profile, outFile;
		DateTime silentUntil = DateTime.MinValue;
		readonly Stream output = Console.OpenStandardOutput();

		static void Main(string[] args)
		{
			var tool = new Tool(args[0], args.Length > 1 ? args[1] : null);
			Stream input = Console.OpenStandardInput();
			var buf = new List<byte>();
			byte[] chunk = new byte[512];
			int n;
			while ((n = input.Read(chunk, 0, chunk.Length)) > 0)
			{
				buf.AddRange(chunk.Take(n));
				if (tool.profile != "boot" && DateTime.Now < tool.silentUntil) { buf.Clear(); continue; }
				while (buf.Count > 0)
				{
					int used = tool.profile == "boot" ? tool.takeFirmware(buf) : tool.takeFrame(buf);
					if (used == 0) break;
					buf.RemoveRange(0, used);
				}
			}
		}

		void put(byte[] mem, int addr, long v, int size)
		{
			for (int i = 0; i < size; i++) mem[addr + i] = (byte)(v >> (8 * i));
		}

		void putText(int addr, string s) => Encoding.ASCII.GetBytes(s).CopyTo(fix, addr);

		/// <summary>Overload entry i: packed time, torque in N.m, unit code in bits 8-11.</summary>
		void putOverload(int i, int year, int mon, int day, float torque, int unit)
		{
			int a = 0x200 + 10 * (i - 1);
			put(fix, a, ((long)(year - 2000) << 26) | ((long)mon << 22) | ((long)day << 17) | (10L << 12) | (30 << 6) | 15, 4);
			BitConverter.GetBytes(torque).CopyTo(fix, a + 4);
			put(fix, a + 8, unit << 8, 2);
		}

		Tool(string profile, string outFile)
		{
			this.profile = profile;
			this.outFile = outFile;
			put(fix, 0x38, 15 | (6 << 5) | (25 << 9), 2);     // calibration date 2025-06-15
			put(sys, 0x60, (5 << 16) | 372, 4);                 // version 372, build 5
			switch (profile)
			{
				case "tester":
					pMCU = 0x0401; model = 1; counterAddr = 90; countAddr = 0x1F;
					put(fix, 10, 0x802, 2);
					put(fix, 16, 21070001, 4);
					put(fix, 0x20, 40000, 4); put(fix, 0x24, 2000, 4);    // K0, K1, K2 CW
					put(fix, 0x2C, 40000, 4); put(fix, 0x30, 2000, 4);    // K0, K1, K2 CCW
					put(fix, 0x3A, 2, 2);                                 // fixP
					put(fix, 0x44, 20000, 4);                             // rated 200.00
					put(fix, 0x50, 1000, 4); put(fix, 0x54, 1000, 4);     // K3
					putText(0x60, "TT-200"); putText(0x70, "21070001");
					putOverload(1, 2025, 3, 14, 215.5f, 0);
					putOverload(2, 2025, 4, 2, 230.25f, 2);
					var[0x1F] = 3;
					sys[0x66] = 1;                                        // recalibration required
					break;
				case "dtw":
					pMCU = 0x0201; model = 2; counterAddr = 96; countAddr = 0x6A;
					put(fix, 10, 0xff03, 2);
					put(fix, 16, 22080002, 4);
					put(var, 36, 165, 2);                                 // header version
					putOverload(1, 2025, 5, 20, 212.5f, 0);
					var[0x6A] = 2;
					var[0x77] = 1;                                        // recalibration required
					break;
				case "hctw":
					pMCU = 0x0301; model = 3; counterAddr = 96; countAddr = 0x61;
					put(fix, 10, 0xff04, 2);
					put(fix, 12, 0x10, 4);                                // angle sensor
					put(fix, 16, 23090003, 4);
					put(fix, 0x30, 2000, 4); put(fix, 0x4C, 2048, 4);     // KA0, KA1
					var[0x61] = 1;
					var[0x6A] = 1;                                        // calibrated
					break;
				case "hcts":
					pMCU = 0x0302; model = 3; counterAddr = 96; countAddr = 0x61;
					put(fix, 10, 0xff05, 2);
					put(fix, 16, 24100004, 4);
					putOverload(1, 2025, 7, 1, 5.75f, 5);
					var[0x61] = 2;
					var[0x6A] = 8;                                        // overloaded
					break;
			}
			put(fix, 6, model, 2);
			put(fix, 12, fix[12] | 3, 1);                                 // ADC setting
			if (model != 1)
			{
				// Wrench layout: linear, K0 = 204800 and K1 = 0.
				put(fix, 0x20, 204800, 4); put(fix, 0x24, 204800, 4);
				int fixP = profile == "hcts" ? 2 : 1;
				put(fix, 0x40, (profile == "hcts" ? 5 : 200) * (long)Math.Pow(10, fixP), 4);
				fix[0x46] = (byte)fixP;                               // angle decimals 0
			}
			put(fix, counterAddr, 1234, 4);
		}

		void send(byte[] b)
		{
			output.Write(b, 0, b.Length);
			output.Flush();
		}

		static byte[] frame(byte cmd, params byte[][] parts)
		{
			var body = parts.SelectMany(p => p).ToArray();
			byte[] f = new byte[body.Length + 5];
			f[0] = CMD.START; f[1] = (byte)f.Length; f[2] = cmd;
			body.CopyTo(f, 3);
			URTR.calcCRC(f, 0, f.Length - 2, true);
			return f;
		}

		/// <summary>Takes one plain (A5) or encrypted (A6/A8) frame off buf; 0 while it is incomplete.</summary>
		int takeFrame(List<byte> buf)
		{
			byte m = buf[0];
			if (m != CMD.START && m != CMD.ENCSTART && m != CMD.ENCSTART2) return 1;
			if (buf.Count < 2) return 0;
			int len = buf[1];
			if (len < 5) return 1;
			if (buf.Count < len) return 0;
			byte[] f = buf.Take(len).ToArray();
			if (m == CMD.START)
			{
				if (!URTR.calcCRC(f, 0, len - 2, false)) return 1;
				byte[] r = answer(f);
				if (r != null) send(r);
				return len;
			}
			byte[] key = XXTEA.rotKey(rotKey);
			byte[] plain = XXTEA.Decrypt(f.Skip(2).ToArray(), key);
			XXTEA.ranXor(plain, false);
			if (plain[1] < 5 || plain[1] > plain.Length || !URTR.calcCRC(plain, 1, plain[1] - 3, false)) return len;
			byte[] req = plain.Take(plain[1]).ToArray();
			req[0] = CMD.START;
			URTR.calcCRC(req, 0, req.Length - 2, true);
			byte[] rsp = answer(req);
			if (rsp != null)
			{
				var dev = new RCVREC { vProtocol = vProtocol };
				send(URTR.encCmd(rsp, key, ref dev));
			}
			return len;
		}

		byte[] answer(byte[] f)
		{
			switch (f[2])
			{
				case CMD.DISCOVERY:
					return frame(CMD.DISCOVERY, BitConverter.GetBytes((ushort)pMCU), new[] { (byte)vProtocol }, BitConverter.GetBytes(rotKey));
				case CMD.FIXACCESS:
				case CMD.VARACCESS:
				{
					byte[] mem = f[2] == CMD.FIXACCESS ? fix : var;
					int addr = f[3] | (f[4] << 8), n = f[5];
					if (addr + n > mem.Length) return null;
					if (f.Length == 8 + n) Array.Copy(f, 6, mem, addr, n);
					return frame(f[2], f.Skip(3).Take(3).ToArray(), mem.Skip(addr).Take(n).ToArray());
				}
				case CMD.SYSCFG:
				{
					int addr = f[3], n = f[4];
					if (addr + n > sys.Length) return null;
					if (addr == 0xE4) unblock();
					if (addr == 0xE5) resetCalibration();
					return frame(CMD.SYSCFG, new[] { f[3], f[4] }, sys.Skip(addr).Take(n).ToArray());
				}
				case CMD.CONTROL:
					if (f[3] == 0xFF)
					{
						silentUntil = DateTime.Now.AddSeconds(3);
						return null;
					}
					return f;
			}
			return null;
		}

		/// <summary>Clears the overload and recalibration flags.</summary>
		void unblock()
		{
			if (model == 1) sys[0x66] = 0;
			else if (model == 2) var[0x77] = 0;
			else var[0x6A] = 1;
		}

		/// <summary>Clears the overload log and the measurement counter.</summary>
		void resetCalibration()
		{
			for (int a = 0x200; a < fix.Length; a++) fix[a] = 0xFF;
			var[countAddr] = 1;
			put(fix, counterAddr, 0, 4);
		}

		void store(byte[] data)
		{
			if (outFile == null) return;
			using (var fs = new FileStream(outFile, FileMode.Append)) fs.Write(data, 0, data.Length);
		}

		/// <summary>
		/// Bootloader: an A8 block (A8, length LE, data, CRC) is answered 80 00 00 3B with status
		/// 00 when its CRC is good and 01 when not; a packet (length BE, data, CRC) is answered 17
		/// or, on a bad CRC, 34. Good ones are appended to the output file as received.
		/// </summary>
		int takeFirmware(List<byte> buf)
		{
			if (buf.Count < 3) return 0;
			bool a8 = buf[0] == 0xA8;
			int len = a8 ? 3 + (buf[1] | (buf[2] << 8)) + 2 : ((buf[0] << 8) | buf[1]) + 2;
			if (len < 5) return 1;
			if (buf.Count < len) return 0;
			byte[] b = buf.Take(len).ToArray();
			bool good = URTR.calcCRC(b, 0, len - 2, false);
			if (good) store(b);
			send(a8 ? new byte[] { 0x80, 0, 0, 59, (byte)(good ? 0 : 1) } : new byte[] { (byte)(good ? 17 : 34) });
			return len;
		}
	}
}
