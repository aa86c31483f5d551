/*
 * Checks the communication and math library without a window. It covers frame CRCs and checksums,
 * decoding of packed clocks and wrench packets, and the duplicate-record filter. It also covers
 * unit texts and conversions, the fixed-point torque and angle formulas of RCVREC, HexUpDown
 * parsing, encrypted command frames, serial text parsing and registry access. Each test builds its
 * input bytes or records by hand and compares the results with values worked out from them.
 * URTR.duplicated remembers records between calls, so its test must avoid values seen earlier in
 * the run.
 */
using System;
using System.Linq;
using System.Threading;
using eqCOMM;
using eqCommon;
using Xunit;

namespace Tests
{
    public class FrameTests
    {
        [Fact]
        public void CrcIsSetAndChecked()
        {
            // With true, calcCRC computes over 4 bytes from offset 0 and stores the result, after
            // which the same call with false verifies it. Flipping one bit of byte 3 breaks the
            // check.
            byte[] f = { 0xA5, 6, 0xF1, 0x44, 0, 0 };
            Assert.True(URTR.calcCRC(f, 0, 4, true));
            Assert.True(URTR.calcCRC(f, 0, 4, false));
            f[3] ^= 1;
            Assert.False(URTR.calcCRC(f, 0, 4, false));
            // Offset 2 with length 5 reaches past the six bytes, and the call returns false rather
            // than throwing.
            Assert.False(URTR.calcCRC(f, 2, 5, true));
        }

        [Fact]
        public void ChecksumMakesThePacketSumToZero()
        {
            // Mode 1 sets the last byte so the packet sums to 0 mod 256: 0x10 + 5 + 0x20 + 7 = 60,
            // so that byte becomes 196. Mode 0 checks the sum, which fails after any byte changes
            // or when only four bytes are summed.
            byte[] p = { 0x10, 5, 0x20, 0x07, 0 };
            Assert.True(URTR.calcCKSum(p, 0, p.Length, 1));
            Assert.Equal(0, p.Sum(b => b) % 256);
            Assert.True(URTR.calcCKSum(p, 0, p.Length, 0));
            p[2]++;
            Assert.False(URTR.calcCKSum(p, 0, p.Length, 0));
            Assert.False(URTR.calcCKSum(p, 0, 4, 0));
        }
    }

    public class RecordTests
    {
        /// <summary>
        /// rtc packs seconds in bits 0–5, minutes in 6–11, hours in 12–16, day in 17–21, month in
        /// 22–25 and year minus 2000 from bit 26.
        /// </summary>
        static long rtc(int y, int mo, int d, int h, int mi, int s) =>
            ((long)(y - 2000) << 26) | ((long)mo << 22) | ((long)d << 17) | ((long)h << 12) | ((long)mi << 6) | (long)s;

        [Fact]
        public void PackedClockIsDecodedAndABadOneGivesNow()
        {
            Assert.Equal(new DateTime(2024, 2, 29, 13, 45, 30), URTR.dateTimeFromLong(rtc(2024, 2, 29, 13, 45, 30)));
            // Month 13 cannot form a date, so dateTimeFromLong returns the current time, checked
            // to within 5 seconds.
            Assert.True((DateTime.Now - URTR.dateTimeFromLong(rtc(2024, 13, 1, 0, 0, 0))).TotalSeconds < 5);
        }

        [Fact]
        public void WrenchPacketIsDecoded()
        {
            // The packet starts with 0xA5, length 28 and type 0xE2. Then come rID at 4, the packed
            // clock at 6, seqno at 10, unit and decimals at 12 and 13, measured and target torque
            // at 14 and 16, and tolerances at 18 and 19.
            byte[] b = new byte[30];
            b[0] = 0xA5; b[1] = 28; b[2] = 0xE2;
            BitConverter.GetBytes((ushort)7).CopyTo(b, 4);
            BitConverter.GetBytes((uint)rtc(2025, 1, 2, 3, 4, 5)).CopyTo(b, 6);
            BitConverter.GetBytes((ushort)42).CopyTo(b, 10);
            b[12] = 0x02;                 // mode 0, unit 2
            b[13] = 0x12;                 // two decimals
            BitConverter.GetBytes((ushort)1234).CopyTo(b, 14);
            BitConverter.GetBytes((ushort)1200).CopyTo(b, 16);
            b[18] = 15; b[19] = 215;
            // With two decimals, 1234 reads 12.34 and 1200 reads 12.0. The tolerance bytes 15 and
            // 215 read as 1.5 and −21.5.
            var r = URTR.getWrcPkt(b, 0);
            Assert.Equal(42, r.seqno);
            Assert.Equal(7, r.rID);
            Assert.Equal(2, r.unit);
            Assert.Equal(12.34f, r.mTorque, 3);
            Assert.Equal(12.0f, r.tTorque, 3);
            Assert.Equal(1.5f, r.upTol, 3);
            Assert.Equal(-21.5f, r.downTol, 3);
            Assert.Equal(new DateTime(2025, 1, 2, 3, 4, 5), r.dTime);
            // Type 0xE0 with length 20 gives null, as does a zeroed 10-byte buffer.
            b[2] = 0xE0; b[1] = 20;
            Assert.Null(URTR.getWrcPkt(b, 0));
            Assert.Null(URTR.getWrcPkt(new byte[10], 0));
        }

        [Fact]
        public void RfPacketIsDecodedWithItsUnitScale()
        {
            byte[] b = new byte[32];
            b[1] = 30;
            b[6] = 9; b[7] = 3;                                        // wID, rID
            // The word at 13 packs seqno in bits 0–15, unit from bit 16, mode from bit 20 and
            // decimals from bit 24. The decoded record reports unit 1 and mode 0 for these fields.
            uint w = 77 | (2u << 16) | (1u << 20) | (2u << 24);       // seqno, unit in.lb, mode 1, 2 decimals
            BitConverter.GetBytes(w).CopyTo(b, 13);
            BitConverter.GetBytes(1234u | (500u << 16)).CopyTo(b, 17);
            BitConverter.GetBytes(0x0A05u).CopyTo(b, 21);
            // With this unit, the measured 1234 reads 123.4, one decimal fewer than the two
            // packed, and the target 500 reads 44.3. The tolerance word 0x0A05 gives 0.005 and
            // 0.010.
            var r = URTR.getWrcPktRF1(b, 0);
            Assert.Equal(9, r.wID);
            Assert.Equal(3, r.rID);
            Assert.Equal(77, r.seqno);
            Assert.Equal(1, r.unit);
            Assert.Equal(0, r.mode);
            Assert.Equal(123.4f, r.mTorque, 3);
            Assert.Equal(44.3f, r.tTorque, 3);
            Assert.Equal(0.005f, r.upTol, 4);
            Assert.Equal(0.010f, r.downTol, 4);
            // With N.m and mode 6, both torques use the two packed decimals: 12.34 and 5.
            BitConverter.GetBytes(77 | (1u << 16) | (6u << 20) | (2u << 24)).CopyTo(b, 13);   // N.m, mode 6 (torque)
            r = URTR.getWrcPktRF1(b, 0);
            Assert.Equal(12.34f, r.mTorque, 3);
            Assert.Equal(5f, r.tTorque, 3);
        }

        [Fact]
        public void RepeatedRecordIsADuplicate()
        {
            // seqno is taken from the clock ticks, masked to 15 bits and made odd, so it differs
            // from values the filter has already seen in this run.
            var rec = new xWrenchRec { wID = 0x55, seqno = (ushort)(DateTime.Now.Ticks & 0x7fff | 1) };
            Assert.False(URTR.duplicated(rec));
            Assert.True(URTR.duplicated(rec));
            // The pair wID 1, seqno 0 counts as a duplicate even the first time it is passed.
            Assert.True(URTR.duplicated(new xWrenchRec { wID = 1, seqno = 0 }));
            // Past 300 entries only expired ones are pruned: a record of a second ago still repeats.
            for (ushort n = 1; n <= 300; n++) URTR.duplicated(new xWrenchRec { wID = 0x56, seqno = n });
            // Sleeping 1.1 s makes the first 300 entries more than a second old before entry 301
            // takes the count past 300.
            Thread.Sleep(1100);
            URTR.duplicated(new xWrenchRec { wID = 0x56, seqno = 301 });
            Assert.True(URTR.duplicated(new xWrenchRec { wID = 0x56, seqno = 1 }));
        }
    }

    public class UnitTests
    {
        [Fact]
        public void NamesAndFormats()
        {
            // Unit 9 and mode 6 fall back to fixed texts. getFixFormat(3) gives three decimal
            // places and getFixFormat(7) gives two.
            Assert.Equal("N.m", CMM.getUnitStr(UNIT.N_m));
            Assert.Equal("cNm", CMM.getUnitStr(UNIT.cNm));
            Assert.Equal("Unknow unit", CMM.getUnitStr(9));
            Assert.Equal("0.000", CMM.getFixFormat(3));
            Assert.Equal("0.00", CMM.getFixFormat(7));
            Assert.Equal("0.00", CMM.getAGFormat(0x25));
            Assert.Equal("0.00", CMM.getTKFormat(0x0A));
            Assert.Equal("Angle", CMM.getMode(3));
            Assert.Equal("unKnown", CMM.getMode(6));
        }

        [Fact]
        public void IntegerConversionKeepsInchAndCentimetreOneDecimalShorter()
        {
            // 100 N.m is about 885.07 in.lb, which kept one decimal shorter is 88.5 and rounds to
            // 89. 100 in.lb is about 11.3 N.m, kept one decimal longer as 113, and 100 N.m is
            // about 73.76 ft.lb, giving 74. Equal units return the value unchanged.
            Assert.Equal(89, CMM.torqConvert(100, UNIT.N_m, UNIT.in_lb));
            Assert.Equal(74, CMM.torqConvert(100, UNIT.N_m, UNIT.ft_lb));
            Assert.Equal(113, CMM.torqConvert(100, UNIT.in_lb, UNIT.N_m));
            Assert.Equal(100, CMM.torqConvert(100, UNIT.N_m, UNIT.kg_m));
            Assert.Equal(123, CMM.torqConvert(123, UNIT.ft_lb, UNIT.ft_lb));
        }

        [Fact]
        public void FloatConversionRoundsToTheDecimalsAsked()
        {
            // 10 N.m is 1000 cNm, and 1 in.lb is about 0.11298 N.m, rounded to 3 decimals as
            // 0.113. When both units match, 2.345 comes back unrounded even though one decimal is
            // asked.
            Assert.Equal(1000f, CMM.torqConvertF(10f, UNIT.N_m, UNIT.cNm, 1));
            Assert.Equal(0.113f, CMM.torqConvertF(1f, UNIT.in_lb, UNIT.N_m, 3));
            Assert.Equal(2.35f, CMM.torqConvertF(2.345f, UNIT.kg_m, UNIT.N_m, 2), 3);
            Assert.Equal(2.345f, CMM.torqConvertF(2.345f, UNIT.N_m, UNIT.N_m, 1));
        }
    }

    public class MathTests
    {
        static RCVREC curveTool()
        {
            // curveTool puts 40000 and 2000 as the quadratic and linear factors in K column 0, 0
            // in row 2 and 1000 in row 3, with two decimals. lowK is derived from these.
            var r = new RCVREC { fixP = 2 };
            r.K[0, 0] = 40000; r.K[1, 0] = 2000; r.K[2, 0] = 0; r.K[3, 0] = 1000;
            r.lowK[0] = r.calcLowK(r.K, 0);
            return r;
        }

        [Fact]
        public void TorqueFromCountsOnLineCurveAndLowRange()
        {
            var lin = new RCVREC { fixP = 1 };
            lin.K[0, 0] = lin.K[0, 1] = 204800;
            // 400000 × 1024 / 204800 = 2000, which one decimal makes 200. With both columns set
            // alike, −400000 gives −200.
            Assert.Equal(200f, lin.calcTorq(400000, 0), 3);
            Assert.Equal(-200f, lin.calcTorq(-400000, 0), 3);
            var cur = curveTool();
            // For 39000 counts, 1024 × 39000² / 40000² = 973.44 plus 39000 × 1024 / 2000 = 19968,
            // divided by 100 for two decimals, gives 209.41.
            Assert.Equal((973.44 + 19968) / 100, cur.calcTorq(39000, 0), 2);
            // 500 counts lies below the 1000 in K[3, 0], so the straight lowK factor is used
            // instead of the curve.
            Assert.Equal(500 * 1024.0 / cur.lowK[0] / 100, cur.calcTorq(500, 0), 4);
            // A third argument supplies curve constants, here 50000, 2000 and 0, in place of K.
            Assert.Equal((1024.0 * 39000 * 39000 / (50000.0 * 50000) + 39000 * 1024.0 / 2000) / 100, cur.calcTorq(39000, 0, new[] { 50000, 2000, 0 }), 2);
        }

        [Fact]
        public void LowRangeFactorMatchesTheCurveAtItsThreshold()
        {
            var r = new RCVREC();
            int[,] k = new int[5, 2];
            k[0, 0] = 2000; k[1, 0] = 4000; k[3, 0] = 1000;
            // At 1000 counts, the curve gives 1024 × 1000² / 2000² + 1000 × 1024 / 4000 = 256 +
            // 256 = 512. The straight factor 2000 also gives 1000 × 1024 / 2000 = 512, so lowK is
            // 2000. A zero linear factor or a 2×2 table gives 0.
            Assert.Equal(2000, r.calcLowK(k, 0));
            k[1, 0] = 0;
            Assert.Equal(0, r.calcLowK(k, 0));
            Assert.Equal(0, r.calcLowK(new int[2, 2], 0));
        }

        [Fact]
        public void CountsFromTorqueAndAngleInvertTheFormulas()
        {
            var cur = curveTool();
            // getADCfromTorque inverts calcTorq to within 0.01 at 150. For angles, 1.0 with 4000
            // passed in maps to 2500 counts, and calcAngle maps 2500 back to 1.0.
            int adc = cur.getADCfromTorque(150.0);
            Assert.InRange(cur.calcTorq(adc, 0), 149.99, 150.01);
            var a = new RCVREC();
            a.KA[0] = 50; a.KA[1] = 2048;
            Assert.Equal(500 + 2000, a.getADCfromAngle(1.0, 4000));
            Assert.Equal(1.0f, a.calcAngle(2500, 4000), 4);
        }

        [Fact]
        public void BestCurveIsFoundFromPointsOfKnownConstants()
        {
            var cur = curveTool();
            // The points come from curveTool's own curve, with y as torque × 100 for two decimals.
            // getMinErr, called with 5 points and 2, must therefore recover about 40000, 2000 and
            // 0, with each error within ±0.1.
            double[] torques = { 20, 50, 100, 150, 200 };
            double[] y = torques.Select(t => t * 100).ToArray();
            double[] x = torques.Select(t => (double)cur.getADCfromTorque(t)).ToArray();
            int[] k = cur.getMinErr(y, x, 5, 2, out double[] err);
            Assert.InRange(k[0], 39000, 41000);
            Assert.InRange(k[1], 1990, 2010);
            Assert.InRange(k[2], -300, 300);
            Assert.All(err, e => Assert.InRange(e, -0.1, 0.1));
        }
    }

    public class HexUpDownTests
    {
        class Hex : HexUpDown
        {
            /// <summary>
            /// Check exposes the protected ValidateEditText so the test can parse Text on demand.
            /// </summary>
            public void Check() => ValidateEditText();
        }

        [Fact]
        public void HexTextIsParsedClampedAndShownWithFourDigits()
        {
            var h = new Hex { Maximum = 0x400 };
            // "0xff" parses as 255 and shows as 0x00FF. "FFFF" without a prefix is still read as
            // hex and clamped to Maximum 0x400. "zz" cannot be parsed, so the value stays and the
            // text is rewritten from it.
            h.Text = "0xff";
            h.Check();
            Assert.Equal(255, h.Value);
            Assert.Equal("0x00FF", h.Text);
            h.Text = "FFFF";
            h.Check();
            Assert.Equal(0x400, h.Value);
            h.Text = "zz";
            h.Check();
            Assert.Equal(0x400, h.Value);
            Assert.Equal("0x0400", h.Text);
        }
    }

    public class EncryptionTests
    {
        [Fact]
        public void EncryptedFrameDecryptsBackToTheCommand()
        {
            // Protocol 41 gives header 0xA6 and protocol 40 gives 0xA8. The frame is 18 bytes: two
            // header bytes, with byte 1 holding that length, followed by the 16 bytes Decrypt
            // takes.
            byte[] cmd = { 0, 10, 0x82, 0x20, 0x00, 4, 9, 9, 0, 0 };
            var dev = new RCVREC { vProtocol = 41, rotKey = 0x13572468 };
            byte[] key = XXTEA.rotKey(dev.rotKey);
            byte[] f = URTR.encCmd(cmd, key, ref dev);
            Assert.Equal(0xA6, f[0]);
            Assert.Equal(18, f[1]);
            Assert.Equal(18, f.Length);
            // Decrypting with the same key and undoing ranXor returns the 10 command bytes. The
            // CRC then checks plain[1] − 3 bytes from offset 1, which is 7 for this command.
            byte[] plain = XXTEA.Decrypt(f.Skip(2).ToArray(), key);
            XXTEA.ranXor(plain, false);
            Assert.Equal(cmd, plain.Take(10).ToArray());
            Assert.True(URTR.calcCRC(plain, 1, plain[1] - 3, false));

            // A key made from another rotKey value yields different bytes 1 to 8.
            byte[] other = XXTEA.Decrypt(f.Skip(2).ToArray(), XXTEA.rotKey(1));
            XXTEA.ranXor(other, false);
            Assert.NotEqual(cmd.Skip(1).Take(8), other.Skip(1).Take(8));
            dev.vProtocol = 40;
            Assert.Equal(0xA8, URTR.encCmd(cmd, key, ref dev)[0]);
        }
    }

    public class ParamsTests
    {
        [Fact]
        public void SerialTextBecomesFourBytesWithinItsLimits()
        {
            // The 8-digit text becomes 98765432 as four BitConverter bytes. 4294967296, one more
            // than uint holds, returns −1, and an 11-digit text returns −2.
            Assert.Equal(0, PARAMS.PAR.stringToSerial(0x802, "98765432", out byte[] b));
            Assert.Equal(BitConverter.GetBytes(98765432u), b);
            Assert.Equal(-1, PARAMS.PAR.stringToSerial(0x802, "4294967296", out _));
            Assert.Equal(-2, PARAMS.PAR.stringToSerial(0x802, "12345678901", out _));
        }
    }

    public class RegistryTests
    {
        [Fact]
        public void ValueIsReadSetAndKept()
        {
            // A fresh value name per run keeps earlier runs from answering. Passing a value writes
            // and returns it, and passing null reads, with "NotSet" returned for a missing name.
            string key = @"HKEY_CURRENT_USER\Software\BrisaLixTests", name = "v" + Guid.NewGuid().ToString("N");
            Assert.Equal("zh-TW", CMM.accessRegister(key, name, "zh-TW"));
            Assert.Equal("NotSet", CMM.accessRegister(key, name + "x", null));
            Assert.Equal("zh-TW", CMM.accessRegister(key, name, null));
            Assert.Equal("zh-TW", CMM.accessRegister(key, name, "zh-TW"));
        }
    }
}
