/*
 * Runs a calibration and adjustment window for one connected torque tool over serial ports. On
 * load, a background thread polls a KeyproClass check until it returns 0. It then hands one shared
 * BlockingCollection to COMMS and VCPMonitor and starts two threads: torqueThread takes
 * device-found and device-removed packets from the queue, and mainLoop sends discovery, enforces
 * timeouts and sends heartbeats. The first tool that loads becomes xDev; its data fills the header
 * panel and tabs through Invoke, and a removal packet hides them again and clears xDev. A
 * Calculate button fits new coefficients from the grid into nuK, and the matching Write button
 * sends nuK to the device, so Calculate must run first; editing the grid, the point count or the
 * direction disables Write again.
 */
using eqCOMM;
using BrisaLix.Properties;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace BrisaLix
{
    public partial class fCAL2 : Form
    {
        /// <summary>
        /// Loop flag for torqueThread and mainLoop. It is set false when the form closes or when
        /// taking from the queue throws.
        /// </summary>
        public bool keepRunning = true;
        /// <summary>
        /// The one tool being worked on, or null while none is connected. torqueThread sets it, and
        /// the removal handler on the UI thread clears it. While it is set, further device-found
        /// packets are ignored.
        /// </summary>
        public RCVREC xDev;
        /// <summary>
        /// Created in init once the key is found and closed in fCAL2_FormClosing.
        /// </summary>
        private eqCOMM.VCPMonitor vcpdaemon;
        /// <summary>
        /// Start-up phase shared by init and the closing handler: 0 at start, 1 after a failed key
        /// check, 3 once the key is found, and 2 when the form closes first. init goes past its
        /// loop only at 3.
        /// </summary>
        public int initphase = 0;

        /// <summary>
        /// Holds the coefficients that loadWrenchKs copies from xDev when a tool is accepted.
        /// </summary>
        public WRENCH wrench = new WRENCH();
        /// <summary>
        /// Result of the last Calculate. For torque, slots 0..2 are the new coefficients; for
        /// angle, slot 2 holds the rounded minimum-torque ADC value. Slot 3 is set to zero. The
        /// Write handlers copy slots 0..2 from here, so the values go stale once the grid changes.
        /// </summary>
        private readonly int[] nuK = new int[4];
        /// <summary>
        /// Readonly and never reassigned, so the two error columns are always created and filled by
        /// the Calculate handlers.
        /// </summary>
        private readonly bool calcerr = true;
        /// <summary>
        /// Number format for torque values. It is replaced in torqueThread from the low three bits
        /// of the tool's fixP once a tool loads.
        /// </summary>
        public string tfmt = "0,00;-0,00;0,00";
        /// <summary>
        /// Static timer; when set, it is stopped and disposed on form closing.
        /// </summary>
        public static System.Threading.Timer beater = null;
        /// <summary>
        /// Queue between the comm layer and torqueThread. COMMS, VCPMonitor, mainLoop and powerOff
        /// add to it, and torqueThread is the only taker shown. A null item is the wake-up used on
        /// closing.
        /// </summary>
        public static BlockingCollection<QPACKET> bQueue = null;
        /// <summary>
        /// Tick count after which mainLoop sends the next awake packet. It starts at 0, so the
        /// first pass with a tool sends at once.
        /// </summary>
        private long lastHeartBeat = 0;
        public fCAL2()
        {
            InitializeComponent();
        }

        private void fCAL2_Load(object sender, EventArgs e)
        {
            // Nothing device-related is usable until torqueThread accepts a tool and re-enables
            // these controls.
            tabRoot.Visible = tabRoot.Enabled = false;
            // Index 1 is the Torque page, because Angle was added to tabControl1 first.
            tabControl1.SelectedIndex = 1;
            tabControl1.Appearance = TabAppearance.FlatButtons;
            // A one-pixel fixed item size hides the page headers, so the Angle/Torque radio
            // buttons are the only way to switch pages.
            tabControl1.ItemSize = new Size(0, 1);
            tabControl1.SizeMode = TabSizeMode.Fixed;
            tlpSwitch.Visible = tlpSwitch.Enabled = false;
            btnCalTorque.Enabled = false;
            btnAngleFixP.Enabled = false;
            btnDefAngleK.Enabled = false;
            btnCaliAngle.Enabled = false;
            btnWriteTorque.Enabled = false;
            btnWriteAngleK.Enabled = false;
            btnDefAngleK.Visible = btnDefAngleK.Enabled = false;
            lbMCounter.Visible = lbMCounter.Enabled = false;
            lbCalDate.Visible = lbCalDate.Enabled = false;
            dpCalDate.Visible = dpCalDate.Enabled = false;
            btnSetCalDate.Visible = btnSetCalDate.Enabled = false;
            cmbDirection.SelectedIndex = 0;
            // Builds both grids with 3 torque rows and 5 angle rows, matching the NumericUpDown
            // minimums and start values set in the designer.
            setCALPoints(true, 3);
            setCALPoints(false, 5);
            tbSerial.ReadOnly = true;
            lbNotice.Text = $"Please connect the USB-Stick!";
            // The key check loops with sleeps, so it runs off the UI thread to keep the form
            // responsive.
            var t = new Thread(this.init);
            t.Start();
            // The lower panel and the tool header stay hidden until a tool is accepted.
            spRoot.Panel2Collapsed = true;
            pnlWrench.Visible = false;
        }

        private bool findKeyPro()
        {
            // Calls the key query with function code 1; only a return code of 0 counts as found.
            // The memory and list buffers and the by-ref outputs are filled by the call but not
            // read here.
            KeyproClass.Kypr akp = new KeyproClass.Kypr();

            ushort code;
            ushort max_prod = Convert.ToUInt16("0x5021", 16);
            ushort max_dev_id = Convert.ToUInt16("0xAFA0", 16);
            ushort prod;
            ushort devid;
            uint memu;
            uint memp;

            byte[] memory = new byte[1000];
            ushort[] list = new ushort[32];

            prod = 0;
            devid = 0;
            memu = 0;
            memp = 0;

            code = akp.Keypro(1, ref list[0], ref memu, ref memp, ref max_prod, ref max_dev_id, ref prod, ref devid, memory);
            if (code == 0)
            {
                return true;
            }
            else return false;
        }

        private void init()
        {

            // Ends when initphase reaches 2 or more: 3 from a successful check, or 2 set by
            // fCAL2_FormClosing when the window closes first.
            while (initphase < 2)
            {
                if (findKeyPro())
                {
                    initphase = 3;
                }
                else
                {
                    // Marks that at least one check failed, then waits 100 ms before retrying.
                    if (initphase < 1) initphase = 1;
                    Thread.Sleep(100);
                }
                Application.DoEvents();
            }
            // Only a found key (phase 3) starts the comm layer; phase 2 from closing just lets the
            // thread end.
            if (initphase > 2)
            {
                // lbNotice belongs to the UI thread, so the text change is marshalled with Invoke.
                this.Invoke(new Action(() =>
                {
                    this.lbNotice.Text = $"Please connect the Tool (ON)!";
                }));
                // The queue must exist before it is handed to COMMS and VCPMonitor and before
                // torqueThread calls Take, so it is created first.
                bQueue = new BlockingCollection<QPACKET>();
                COMMS.setOutputQueue(bQueue);
                CMM.loadMonitoredPorts(255);
                vcpdaemon = new VCPMonitor();
                VCPMonitor.setQueue(bQueue);
                // torqueThread consumes queue packets, and mainLoop drives discovery and
                // heartbeats; both stop when keepRunning turns false.
                var h2 = new Thread(this.torqueThread);
                h2.Start();
                var th = new Thread(this.mainLoop);
                th.Start();
            }
        }


        private bool getHoffmanCalibrationStatus(ref RCVREC dd)
        {
            // Converts the device's stored state into the calstatus bits the UI reads: 0x8
            // overloaded, 0x4 or 0x2 recalibration required, 0x1 calibrated. It returns false when
            // nothing could be read.
            var type = 1;
            var len = 1;
            int addr;
            byte[] rec = null;
            // Cleared first, so any failed read leaves 0, which the header shows as an empty
            // status.
            dd.calstatus = 0;
            // Types 0x802/0x803 read system info 0x66: 2 maps to 0x8, 1 to 0x4, and any other
            // value to 0x1.
            if (dd.pVER == 0x802 || dd.pVER == 0x803)
            {
                if (COMMS.readSysInfo(ref dd, 0x66, out uint dat))
                {
                    switch (dat)
                    {
                        case 0x2: dd.calstatus = 0x8; break;
                        case 0x1: dd.calstatus = 0x4; break;
                        default: dd.calstatus = 0x1; break;
                    }
                    return true;
                }
                else return false;
            }
            else
            {
                // Other types read one byte at 0x77 for model 2 or at 0x6A for model 3. Any other
                // model returns false with calstatus still 0.
                if (dd.pModel == 0x2)
                {
                    addr = 0x77;
                }
                else if (dd.pModel == 3)
                {
                    addr = 0x6A;
                }
                else
                {
                    return false;
                }
                // Up to three reads of exactly one byte. A wrong-length reply on the third try
                // returns false.
                for (int retry = 0; retry < 3; retry++)
                {
                    rec = COMMS.accParam2(ref dd, type, addr, len, null);
                    if (rec != null && rec.Length == len)
                    {
                        break;
                    }
                    else if (retry >= 2)
                    {
                        return false;
                    }
                }
                // Model 3 keeps the raw byte as its bit set; model 2 is remapped below.
                dd.calstatus = rec[0];
                // Model 2 mapping: 0 becomes 1 (calibrated), 1 becomes 6 (0x4|0x2, recalibration
                // required), and anything else becomes 14 (0x8|0x4|0x2, shown as overloaded
                // because 0x8 is tested first).
                if (dd.pModel == 2)
                {
                    if (dd.calstatus == 0)
                    {
                        dd.calstatus = 1;
                    }
                    else if (dd.calstatus == 1)
                    {
                        dd.calstatus = 6;
                    }
                    else
                    {
                        dd.calstatus = 14;
                    }
                }
                return true;
            }
        }
        /// <summary>
        /// Garant 型头部长度修正
        /// </summary>
        private byte garantHeaderCorrection(ref RCVREC dd, byte corrFlag)
        {
            // Result bits: 0x1 means the flag write was queued, 0x2 means the version at address
            // 36 is below 161, and 0x4 means dd.ver is below 370. 0 means nothing to report. Only
            // pVER 0xff03 with maxTorq 12, 30, 200 or 340 is checked; every other tool returns 0
            // at once.
            byte res = 0;
            if (dd.pVER != 0xff03) return res;
            if (dd.maxTorq == 12 || dd.maxTorq == 30 || dd.maxTorq == 200 || dd.maxTorq == 340) { }
            else return res;
            ushort newLineVer = 161;
            ushort newFlashVer = 370;
            byte newValue = 0xA5;
            SortedDictionary<int, byte[]> resp;
            SortedDictionary<int, object> paramDic = new SortedDictionary<int, object>();
            int len = 2, start = 36;
            byte[] rec = null;
            ushort crVal = 0;

            // Up to three tries without an early return. If every read fails, rec may be null or
            // short, and the version test below is skipped.
            for (int retry = 0; retry < 3; retry++)
            {
                rec = COMMS.accParam2(ref dd, 1, start, len, null);
                if (rec != null && rec.Length == len)
                {
                    break;
                }
            }
            if (rec != null && rec.Length > 1)
            {
                // Two-byte little-endian version. 0xffff counts as 0, so an unset value lands in
                // the below-161 branch and sets 0x2.
                crVal = BitConverter.ToUInt16(rec, 0);
                if (crVal == 0xffff) crVal = 0;
                if (crVal >= newLineVer)
                {
                    // corrFlag is byte 119 of the fixed block read by torqueThread. If it already
                    // equals 0xA5, the method returns 0 here and skips the flash-version test.
                    if (corrFlag == newValue)
                    {
                        res = 0;
                        return res;
                    }
                    else
                    {
                        // Queues a one-byte write of 0xA5 to address 0x77. res keeps 0x1 even if
                        // the write below fails, because its result is only logged.
                        res |= 0x1;
                        paramDic.Add(0x77, new byte[] { newValue });
                        Console.WriteLine("Update EffectiveLengthCorrectionFlag(FIX: 0x77): from 0x{0:X02} to 0x{1:X02}", corrFlag, newValue);
                    }
                }
                else
                {
                    Console.WriteLine("!!!Please Update Firmware!!!");
                    res |= 0x2;
                }
            }
            // Example: a version of 160 with a dd.ver of 380 yields 0x2; a version of 170, a flag
            // not yet set and a dd.ver of 360 yields 0x1|0x4 = 0x5.
            if (dd.ver < newFlashVer)
            {
                Console.WriteLine("!!!Please Update Firmware!!!");
                res |= 0x4;
            }
            if (paramDic.Count > 0)
            {
                bool rc = COMMS.accMultiParam(ref dd, 0, paramDic, out resp);
                if (rc)
                {
                    Console.WriteLine("Update EffectiveLengthCorrectonFlag:: write 0xA5 to 0x77");
                }
            }
            return res;
        }

        /// <summary>
        /// PELVATRA,GARANT 型总计测量计数
        /// </summary>
        private int getPelvatraCounter(ref RCVREC dd, int type, int addr, int len)
        {
            // A reply of four or more bytes is read as a little-endian uint32, and a reply of two
            // or three bytes as a uint16. A null or one-byte reply gives 0.
            int count = 0;
            byte[] rec = COMMS.accParam2(ref dd, type, addr, len, null);
            if (rec != null)
            {
                if (rec.Length > 3)
                {
                    count = (int)BitConverter.ToUInt32(rec, 0);
                }
                else if (rec.Length > 1)
                {
                    count = BitConverter.ToUInt16(rec, 0);
                }

            }
            return count;
        }

        private void bringToFrontLater()
        {
            // Waits a second on its own thread so that focus is taken after torqueThread's Invoke
            // has restored the window, then activates the form on the UI thread.
            Thread.Sleep(1000);
            this.Invoke(new Action(() =>
            {
                Focus();
                Activate();
            }));
        }
        public int calcLowK(ref RCVREC dd, int dir)
        {
            // Uses column dir of K rows 0..3 and returns 0 when K[1,dir] is not positive. With val
            // = K3 << 18, the result is val / (val/K1 + val/K0*K3/K0 + K2), with the middle term
            // negated when K0 < 0. All steps use integer division. Example: K0=4, K1=2, K2=0, K3=2
            // gives val=524288, middle term 65536, denominator 262144+65536=327680, result 1.
            long val, part1, part2, low;
            int res = 0;
            if (dd.K[1, dir] > 0)
            {
                low = dd.K[3, dir];
                val = low;
                val <<= 18;
                part1 = val / dd.K[0, dir];
                part1 *= low;
                part1 /= dd.K[0, dir];
                if (dd.K[0, dir] < 0) part1 = -part1;
                part2 = val/dd.K[1, dir];
                part2 += part1;
                part2 += dd.K[2, dir];
                part2 = val / part2;
                res = (int)part2;
            }
            return res;
        }
        public int loadHcttt(ref RCVREC dd, byte[] buff)
        {
            // Clears every K entry first, so coefficients this layout does not fill stay zero.
            for (int ik = 0; ik < dd.K.GetLength(0); ik++)
            {
                int jk = 0;
                while (jk < dd.K.GetLength(1))
                {
                    dd.K[ik, jk] = 0;
                    jk++;
                }
            }
            int start, pscn;
            start = 0x60;
            // The model text runs from offset 0x60 up to the first zero byte or to 0x70, so it is
            // at most 16 bytes; the serial bytes are the next 16.
            for (pscn = start; pscn < (0x70); pscn++)
            {
                if (buff[pscn] == 0x00) break;
            }
            dd.bModel = buff.Skip(start).Take(pscn - start).ToArray();
            dd.bSerial = buff.Skip(0x70).Take(16).ToArray();
            // The displayed name is the decimal form of the little-endian uint32 at offset 16.
            uint serial = BitConverter.ToUInt32(buff, 16);
            dd.dispName = serial.ToString();
            dd.pModel = BitConverter.ToUInt16(buff, 6);
            dd.pVER = BitConverter.ToUInt16(buff, 10);
            uint cfg = BitConverter.ToUInt32(buff, 12);
            // The ADC setting is the low four bits of the config word at offset 12.
            dd.ADC = (byte)(cfg & 15);
            if (dd.pVER == 0x802 || dd.pVER == 0x803)
            {
                // Layout for 0x802/0x803: rows 0..2 for column 0 at offsets 32..40 and for column
                // 1 at 44..52; row 3 at 80/84; rows 4..7 at 128..140 and 144..156.
                dd.K[0, 0] = BitConverter.ToInt32(buff, 32);
                dd.K[1, 0] = BitConverter.ToInt32(buff, 36);
                dd.K[2, 0] = BitConverter.ToInt32(buff, 40);
                dd.K[0, 1] = BitConverter.ToInt32(buff, 44);
                dd.K[1, 1] = BitConverter.ToInt32(buff, 48);
                dd.K[2, 1] = BitConverter.ToInt32(buff, 52);
                dd.K[3, 0] = BitConverter.ToInt32(buff, 80);
                dd.K[3, 1] = BitConverter.ToInt32(buff, 84);
                dd.K[4, 0] = BitConverter.ToInt32(buff, 128);
                dd.K[5, 0] = BitConverter.ToInt32(buff, 132);
                dd.K[6, 0] = BitConverter.ToInt32(buff, 136);
                dd.K[7, 0] = BitConverter.ToInt32(buff, 140);
                dd.K[4, 1] = BitConverter.ToInt32(buff, 144);
                dd.K[5, 1] = BitConverter.ToInt32(buff, 148);
                dd.K[6, 1] = BitConverter.ToInt32(buff, 152);
                dd.K[7, 1] = BitConverter.ToInt32(buff, 156);
                // A row-7 value below row 3 is replaced with 0x800001 before the low coefficients
                // are derived from K.
                if (dd.K[7, 0] < dd.K[3, 0]) dd.K[7, 0] = 0x800001;
                if (dd.K[7, 1] < dd.K[3, 1]) dd.K[7, 1] = 0x800001;
                dd.lowK[0] = dd.calcLowK(dd.K, 0);
                dd.lowK[1] = dd.calcLowK(dd.K, 1);
                dd.calDate = BitConverter.ToUInt16(buff, 0x38);
                // The decimal-point count is the low nibble of the word at 0x3a and scales the raw
                // maximum. Example: raw 5000 with fixP 2 gives maxTorq 50.
                dd.fixP = (byte)(BitConverter.ToUInt16(buff, 0x3a) & 0x000F);
                cfg = BitConverter.ToUInt32(buff, 0x44);
                dd.maxTorq = (float)(cfg / (Math.Pow(10, dd.fixP)));
            }
            // The low 16 bits of system info 0x60 become ver, and verbuild is "V{low}b{high}".
            // Example: 0x00030172 gives ver 370 and "V370b3".
            if (COMMS.readSysInfo(ref dd, 0x60, out uint sys))
            {
                dd.ver = (ushort)(sys & 0xffff);
                dd.verbuild = $"V{sys & 0xffff}b{sys >> 16}";
            }
            Console.WriteLine("new wrench added:{0}...", dd.portName);
            // Returns 0 in all cases, so torqueThread accepts the tool even if the version read
            // failed.
            return 0;
        }
        private void fillHCTTTCPS(RCVREC dd, DataGridView dgv, NumericUpDown nud, bool fillSamples)
        {
            List<double> vls = null;
            List<double> sps = null;
            // Preset standard-torque points by capacity band: below 3, 13, 55, 400 and 1100. A
            // tool of 1100 or more gets no presets and the grid is left as it is.
            if (dd.maxTorq < 3)
            {
                vls = new List<double> { 0.1, 0.4, 0.8, 1.2, 1.6, 2 };
                sps = new List<double> { 0.1, 0.4, 0.8, 1.2, 1.6, 2 };
            }
            else if (dd.maxTorq < 13)
            {
                vls = new List<double> { 1, 2.4, 4.8, 7.2, 9.6, 12 };
                sps = new List<double> { 1, 2.4, 4.8, 7.2, 9.6, 12 };
            }
            else if(dd.maxTorq < 55){
                vls = new List<double> { 5, 10, 20, 30, 40, 50 };
                // Only this band has sample values that differ from the standard values. They are
                // written only when fillSamples is true, and the caller shown passes false.
                sps = new List<double> { 5.1, 10.12, 20.15, 30.15, 40.16, 50.17 };
            }else if(dd.maxTorq < 400)
            {
                vls = new List<double> { 20, 35, 70, 140, 210, 280, 350 };
                sps = new List<double> { 20, 35, 70, 140, 210, 280, 350 };
            }
            else if (dd.maxTorq < 1100)
            {
                vls = new List<double> { 100, 200, 400, 600, 800, 1000 };
                sps = new List<double> { 100, 200, 400, 600, 800, 1000 };
            }
            if (vls != null && vls.Count > 0)
            {
                // Setting the counter first raises its ValueChanged handler, which resizes the
                // grid through setCALPoints, so Rows[vi] exists below. The 20..350 band needs 7
                // rows.
                nud.Value = vls.Count;
                for (int vi = 0; vi < vls.Count; vi++)
                {
                    dgv.Rows[vi].Cells[0].Value = vls[vi];
                    if (fillSamples)
                    {
                        dgv.Rows[vi].Cells[1].Value = sps[vi];
                    }
                }
            }
        }

        private void torqueThread()
        {
            keepRunning = true;
            QPACKET qq = null;
            int rc;
            RCVREC dev;
            byte[] buff;
            while (keepRunning)
            {
                try
                {
                    // Take blocks until a packet arrives. The null item added on closing wakes the
                    // thread; it then loops back, sees keepRunning false and ends. Any exception
                    // from Take also stops the thread.
                    qq = bQueue.Take();
                    if (qq == null)
                    {
                        continue;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"{ex}");
                    keepRunning = false;
                    continue;
                }

                // Found packets are acted on only while no tool is held, so the first tool to load
                // is the one used until it is removed.
                if (qq.deviceFound)
                {
                    rc = -1;
                    dev = qq.Tag as RCVREC;
                    byte garantHeaderFlag = 0;
                    byte garantHeadState = 0;
                    if (xDev == null)
                    {
                        switch (dev.pMCU) //fire only type:1 device, inculde monitored device.
                        {
                            case 0x0101:
                            case 0x0201:
                            case 0x0204:
                            case 0x0301:
                            case 0x0302:
                            case 0x0401:
                                // Reads the 160-byte fixed block. pVER is rebuilt little-endian
                                // from bytes 10 and 11 to choose the parser.
                                if (COMMS.loadFix(ref dev, 160, out buff))
                                {
                                    dev.pVER = buff[10] + (buff[11] << 8);
                                    if (dev.pVER == 0x802 || dev.pVER == 0x803)
                                    {
                                        rc = loadHcttt(ref dev, buff);
                                    }
                                    else
                                    {
                                        rc = COMMS.loadInfoWrench(ref dev, buff);
                                        if (dev.pVER == 0xff03)
                                        {
                                            // Byte 119 of the block is passed to
                                            // garantHeaderCorrection for pVER 0xff03.
                                            garantHeaderFlag = buff[119];
                                        }
                                    }
                                }
                                // rc stays -1 when loadFix fails, and the packet is then dropped
                                // without changing xDev.
                                if (rc == 0)
                                {
                                    dev.state = DSTA.DONE_W;
                                    if (xDev == null)
                                    {
                                        dev.STD = false;
                                        xDev = dev;
                                        loadWrenchKs(ref xDev);
                                        // The low three bits of fixP set the number of decimals in
                                        // tfmt. Example: fixP 2 gives "0.00;-0.00;0.00".
                                        switch (xDev.fixP & 0x07)
                                        {
                                            case 0:
                                                tfmt = "0;-0;0";
                                                break;
                                            case 1:
                                                tfmt = "0.0;-0.0;0.0";
                                                break;
                                            case 2:
                                                tfmt = "0.00;-0.00;0.00";
                                                break;
                                            case 3:
                                                tfmt = "0.000;-0.000;0.000";
                                                break;
                                            case 4:
                                                tfmt = "0.0000;-0.0000;0.0000";
                                                break;
                                            case 5:
                                                tfmt = "0.00000;-0.00000;0.00000";
                                                break;
                                            case 6:
                                                tfmt = "0.000000;-0.000000;0.000000";
                                                break;
                                            case 7:
                                                tfmt = "0.0000000;-0.0000000;0.0000000";
                                                break;
                                        }
                                        // Everything that touches controls runs on the UI thread.
                                        // The device reads made inside this block, such as the
                                        // status, counter and header checks, therefore also run
                                        // there.
                                        this.Invoke(new Action(() =>
                                        {
                                            this.pnlWrench.Visible = true;
                                            this.spRoot.Panel2Collapsed = false;
                                            this.btnCalTorque.Enabled = true;
                                            string ct = "Wrench";
                                            string reDesc = "What \"Reset Calibration\" does?";
                                            reDesc += "\n - Reset Recalibration required flag.";
                                            reDesc += "\n - Delete Overload Log.";
                                            reDesc += "\n - Delete Warning icon on screen.";
                                            // Torque-tester layout: the picture moves to the right
                                            // column across all six rows, row 1 becomes a fixed 24
                                            // px and row 5 takes the slack, the labels move up one
                                            // row, and the counter spans two columns in row 4. Its
                                            // counter is read at address 90 instead of 96.
                                            if (xDev.pVER == 0x802 || xDev.pVER == 0x803)
                                            {
                                                ct = "torque tester";
                                                getHoffmanCalibrationStatus(ref xDev);
                                                xDev.counter = getPelvatraCounter(ref xDev, 0, 90, 4);
                                                this.tlpDevice.SetColumn(this.pbWrench, 2);
                                                this.tlpDevice.SetColumnSpan(this.pbWrench, 1);
                                                this.tlpDevice.SetRowSpan(this.pbWrench, 6);
                                                this.tlpDevice.RowStyles[1].SizeType = SizeType.Absolute;
                                                this.tlpDevice.RowStyles[1].Height = 24;
                                                this.tlpDevice.RowStyles[5].SizeType = SizeType.Percent;
                                                this.tlpDevice.RowStyles[5].Height = 50;
                                                this.pbWrench.Image = Resources.hct_tts;
                                                this.tabRoot.Visible = this.tabRoot.Enabled = true;
                                                Console.WriteLine("Select MTT tab");
                                                this.lbWName.Text = $"TT-{xDev.maxTorq.ToString("000")}";
                                                this.tlpDevice.SetColumnSpan(this.lbWStatus, 1);
                                                this.lbWStatus.Anchor = AnchorStyles.Top | AnchorStyles.Left;
                                                this.tlpDevice.SetRow(this.lbName, 1);
                                                this.tlpDevice.SetRow(this.lbWName, 1);
                                                this.tlpDevice.SetRow(this.lbSer, 2);
                                                this.tlpDevice.SetRow(this.tbSerial, 2);
                                                this.tlpDevice.SetRow(this.lbStatus, 3);
                                                this.tlpDevice.SetRow(this.lbWStatus, 3);

                                                this.tlpDevice.SetColumnSpan(this.lbMCounter, 2);
                                                this.tlpDevice.SetRowSpan(this.lbMCounter, 1);
                                                this.tlpDevice.SetRow(this.lbMCounter, 4);
                                                this.tlpDevice.SetColumn(this.lbMCounter, 1);
                                                this.lbMCounter.Anchor = AnchorStyles.Top;
                                                this.lbMCounter.TextAlign = ContentAlignment.TopCenter;
                                                this.lbMCounter.Text = $"Total measurement counter: {xDev.counter}".ToUpper();
                                                this.lbMCounter.Visible = this.lbMCounter.Enabled = true;

                                                // Every branch gives lbWStatus a row span of 1 or 2;
                                                // the recalibration states take two rows.
                                                if ((xDev.calstatus & 0x8) > 0)
                                                {
                                                    this.tlpDevice.SetRowSpan(this.lbWStatus, 1);
                                                }
                                                else if ((xDev.calstatus & 0x4) > 0)
                                                {
                                                    this.tlpDevice.SetRowSpan(this.lbWStatus, 2);
                                                }
                                                else if ((xDev.calstatus & 0x2) > 0)
                                                {
                                                    this.tlpDevice.SetRowSpan(this.lbWStatus, 2);
                                                }
                                                else if ((xDev.calstatus & 0x1) > 0)
                                                {
                                                    this.tlpDevice.SetRowSpan(this.lbWStatus, 1);
                                                }
                                                else
                                                {
                                                    this.tlpDevice.SetRowSpan(this.lbWStatus, 1);
                                                }
                                                // Fills only the standard column and leaves the
                                                // device column for the operator.
                                                fillHCTTTCPS(xDev, this.dgvTorque, this.nudTorqPoints, false);
                                            }
                                            else
                                            {
                                                // Other tools get three rows at 20%, 60% and 100% of
                                                // maxTorq. Example: maxTorq 50 gives 10, 30 and 50.
                                                // A 0xff05 tool of capacity 5 uses 16% for the first
                                                // row, giving 0.8.
                                                this.nudTorqPoints.Value = 3;
                                                float r = 0.2f;
                                                if (xDev.pVER == 0xff05)
                                                {
                                                    ct = "Screwdriver";
                                                    if (xDev.maxTorq == 5) r = 0.16f;
                                                }
                                                this.dgvTorque.Rows[0].Cells[0].Value = (xDev.maxTorq * r).ToString();
                                                this.dgvTorque.Rows[1].Cells[0].Value = (xDev.maxTorq * 0.6f).ToString();
                                                this.dgvTorque.Rows[2].Cells[0].Value = (xDev.maxTorq * 1).ToString();
                                                reDesc += "\n - Reset Counter(5000 Measurements).";
                                                reDesc += "\n - New Recalibration date must be written.";
                                                // Restores the designer layout, which the tester
                                                // branch changes, so a second tool after a tester
                                                // shows correctly.
                                                this.tlpDevice.SetColumn(this.pbWrench, 0);
                                                this.tlpDevice.SetColumnSpan(this.pbWrench, 3);
                                                this.tlpDevice.SetRowSpan(this.pbWrench, 2);
                                                this.tlpDevice.SetColumnSpan(this.pbWrench, 3);
                                                this.tlpDevice.RowStyles[1].SizeType = SizeType.Percent;
                                                this.tlpDevice.RowStyles[1].Height = 50;
                                                this.tlpDevice.RowStyles[5].SizeType = SizeType.Absolute;
                                                this.tlpDevice.RowStyles[5].Height = 24;
                                                this.tlpDevice.ColumnStyles[1].Width = 25;
                                                this.tlpDevice.ColumnStyles[2].Width = 50;
                                                this.tlpDevice.SetRow(this.lbName, 2);
                                                this.tlpDevice.SetRow(this.lbWName, 2);
                                                this.tlpDevice.SetRow(this.lbSer, 3);
                                                this.tlpDevice.SetRow(this.tbSerial, 3);
                                                this.tlpDevice.SetRow(this.lbStatus, 4);
                                                this.tlpDevice.SetRow(this.lbWStatus, 4);
                                                getHoffmanCalibrationStatus(ref xDev);

                                                // Uses byte 119 kept from the fixed block. The
                                                // returned bits are acted on after this Invoke, once
                                                // the form is shown.
                                                garantHeadState = garantHeaderCorrection(ref xDev, garantHeaderFlag);

                                                xDev.counter = getPelvatraCounter(ref xDev, 0, 96, 4);
                                                // Model 2 is named "DTW" plus the capacity in three
                                                // digits. Model 3 with pVER 0xff05 uses the capacity
                                                // times 100, so 0.5 gives "HCT-TS050".
                                                switch (xDev.pModel)
                                                {
                                                    case 2:
                                                        this.pbWrench.Image = global::BrisaLix.Properties.Resources.Garant_DTW;
                                                        this.lbWName.Text = $"DTW{xDev.maxTorq.ToString("000")}";
                                                        break;
                                                    case 3:
                                                        if (xDev.pVER == 0xff05)
                                                        {
                                                            this.pbWrench.Image = global::BrisaLix.Properties.Resources.HCT_TS;
                                                            float mulVal = xDev.maxTorq * 100;
                                                            this.lbWName.Text = $"HCT-TS{mulVal.ToString("000")}";
                                                        }
                                                        else
                                                        {
                                                            this.pbWrench.Image = global::BrisaLix.Properties.Resources.HOLEX_HCT;
                                                            this.lbWName.Text = $"HCT-TW{xDev.maxTorq.ToString("000")}";
                                                        }

                                                        break;
                                                    default:
                                                        this.pbWrench.Image = global::BrisaLix.Properties.Resources.wrench_h;
                                                        this.lbWName.Text = $"TW-{xDev.maxTorq.ToString("000")}";
                                                        break;
                                                }
                                                this.lbMCounter.Text = $"Total measurement counter: {xDev.counter}";
                                                this.lbMCounter.Visible = this.lbMCounter.Enabled = true;
                                                // For angle tools, the decimal-point button appears
                                                // only when angleFix is 0. KA[0] outside
                                                // 1000..100000 reveals the default-parameter button,
                                                // and KA[1] outside 100..12000 only warns.
                                                if (xDev.angle)
                                                {
                                                    this.btnCaliAngle.Enabled = true;
                                                    if (xDev.angleFix == 0)
                                                    {
                                                        this.btnAngleFixP.Visible = this.btnAngleFixP.Enabled = true;
                                                    }
                                                    else
                                                    {
                                                        this.btnAngleFixP.Visible = this.btnAngleFixP.Enabled = false;
                                                    }
                                                    if (xDev.KA[0] < 1000 || xDev.KA[0] > 100000)
                                                    {
                                                        this.btnDefAngleK.Visible = this.btnDefAngleK.Enabled = true;
                                                        MessageBox.Show("Angle Calibration Parameter abnormal!");
                                                    }
                                                    if (xDev.KA[1] < 100 || xDev.KA[1] > 12000)
                                                    {
                                                        MessageBox.Show("Angle/Torque Compensation Parameter abnormal!");
                                                    }
                                                }

                                            }
                                            this.lbCalDate.Visible = this.lbCalDate.Enabled = true;
                                            // The stored 16-bit date is shifted left 17 bits into
                                            // the long that URTR.dateTimeFromLong takes.
                                            long ld = xDev.calDate;
                                            ld = ld << 17;
                                            this.dpCalDate.Value = URTR.dateTimeFromLong(ld);
                                            this.dpCalDate.Visible = this.dpCalDate.Enabled = true;
                                            this.btnSetCalDate.Visible = this.btnSetCalDate.Enabled = true;


                                            // The Angle/Torque switch is offered only to angle
                                            // tools.
                                            if (xDev.angle)
                                            {
                                                this.rbAngle.Enabled = this.rbAngle.Visible = true;
                                                this.rbTorque.Enabled = this.rbTorque.Visible = true;
                                            }
                                            else
                                            {
                                                this.rbAngle.Enabled = this.rbAngle.Visible = false;
                                                this.rbTorque.Enabled = this.rbTorque.Visible = false;
                                            }

                                            // ct is "Wrench", "torque tester" or "Screwdriver" and
                                            // is inserted into the help texts.
                                            this.rtbUnlock.Text = $"\"Unblock {ct}\" button is used only to unblock the {ct.ToLower()}, it should not erase any info of the device";
                                            this.btnUnblockWrench.Text = $"Unlock tool\n(restart it)";
                                            string eot = $"\"Export Overload Info\" button generates a file with the overload logs of the {ct.ToLower()}. It also shows important information of the device:";
                                            eot += $"\n - Date and Time when the file was generated.";
                                            eot += $"\n - Name of {ct}.";
                                            eot += $"\n - Serial Number.";
                                            eot += $"\n - Status.";
                                            eot += $"\n - Info Log(Date Time, Measured Value, Unit).";
                                            this.rtbExportOver.Text = eot;

                                            string erd = $"When the recalibration shows that the {ct.ToLower()} is still accurate, ";
                                            erd += $"\nIt is not necessary to do a Readjustment, just to clear the Overload Info Log.";
                                            this.rtbRecaliDesc.Text = erd;
                                            this.rtbRecaliDetail.Text = reDesc;
                                            // Unblock stays disabled unless the status shows
                                            // overload or recalibration required.
                                            this.btnUnblockWrench.Enabled = false;
                                            // The bits are tested from highest to lowest, so the
                                            // highest set bit wins. Example: 14 shows OVERLOADED,
                                            // 6 shows RECALIBRATION REQUIRED, and 0 leaves the
                                            // label empty.
                                            if ((xDev.calstatus & 0x8) > 0)
                                            {
                                                this.lbWStatus.Text = $"OVERLOADED!";
                                                this.lbWStatus.ForeColor = Color.Red;
                                                this.btnUnblockWrench.Enabled = true;
                                            }
                                            else if ((xDev.calstatus & 0x4) > 0)
                                            {
                                                this.lbWStatus.Text = $"RECALIBRATION REQUIRED!";
                                                this.lbWStatus.ForeColor = Color.Red;
                                                this.btnUnblockWrench.Enabled = true;
                                            }
                                            else if ((xDev.calstatus & 0x2) > 0)
                                            {
                                                this.lbWStatus.Text = $"RECALIBRATION REQUIRED!";
                                                this.lbWStatus.ForeColor = Color.Red;
                                                this.btnUnblockWrench.Enabled = true;
                                            }
                                            else if ((xDev.calstatus & 0x1) > 0)
                                            {
                                                this.lbWStatus.Text = $"CALIBRATED.";
                                            }
                                            else
                                            {
                                                this.lbWStatus.Text = $"";
                                            }
                                            this.tbSerial.Text = xDev.dispName;
                                            this.tabRoot.Visible = this.tabRoot.Enabled = true;
                                            // Minimizing and then restoring brings the window up.
                                            // bringToFrontLater takes focus a second later.
                                            this.WindowState = FormWindowState.Minimized;
                                            this.Show();
                                            this.WindowState = FormWindowState.Normal;
                                        }));
                                        // Runs on its own thread, because it sleeps before calling
                                        // Invoke and torqueThread must not wait for it.
                                        Thread thr = new Thread(this.bringToFrontLater);
                                        thr.Start();
                                        // If several bits are set, the fix message wins over the
                                        // two firmware messages. The dialog is centred
                                        // horizontally near the form's bottom edge and shown
                                        // modally on the UI thread. powerOff then queues removal
                                        // of the tool.
                                        if (garantHeadState > 0)
                                        {
                                            string mesg = "   ";
                                            if ((garantHeadState & 0x1) > 0)
                                            {
                                                mesg = "Header Parameter fixed, Please turn on Wrench and re-calibrate...";
                                            }
                                            else if ((garantHeadState & 0x2) > 0)
                                            {
                                                mesg = "Firmware outdated, Please update firmware with WrenchConfig...";
                                            }
                                            else if ((garantHeadState & 0x4) > 0)
                                            {
                                                mesg = "Firmware outdated, Please update firmware with WrenchConfig...";
                                            }
                                            fMessage fmsg = new fMessage(mesg);
                                            fmsg.Top = this.Top + (this.Height - fmsg.Height) - 20;
                                            fmsg.Left = this.Left + (this.Width - fmsg.Width) / 2;
                                            this.Invoke(new Action(() =>
                                            {
                                                fmsg.ShowDialog();
                                            }));
                                            powerOff();
                                        }
                                    }

                                }
                                break;
                        }
                    }
                }
                else if (qq.deviceRemoved)
                {
                    // Only a removal of the held tool resets the UI, closes its port and clears
                    // xDev so the next found tool is accepted. COMMS.xDev is cleared independently
                    // when it matches.
                    RCVREC tDev = qq.Tag as RCVREC;
                    this.Invoke(new Action(() =>
                    {
                        if (tDev.Equals(xDev))
                        {
                            this.pnlWrench.Visible = false;
                            this.spRoot.Panel2Collapsed = true;
                            this.tabRoot.Visible = this.tabRoot.Enabled = false;
                            this.btnCalTorque.Enabled = false;
                            this.btnAngleFixP.Enabled = false;
                            this.btnDefAngleK.Enabled = false;
                            this.btnCaliAngle.Enabled = false;
                            this.lbMCounter.Visible = this.lbMCounter.Enabled = false;
                            this.lbCalDate.Visible = this.lbCalDate.Enabled = false;
                            this.dpCalDate.Visible = this.dpCalDate.Enabled = false;
                            this.btnSetCalDate.Visible = this.btnSetCalDate.Enabled = false;
                            Application.DoEvents();
                            xDev.state = DSTA.CLOSED;
                            COMMS.closeSerial(xDev.port);
                            xDev.port = null;
                            xDev = null;
                        }
                        if (tDev.Equals(COMMS.xDev))
                        {
                            COMMS.xDev = null;
                        }
                    }));
                }
            }

        }
        private void mainLoop()
        {
            // Runs every 500 ms until keepRunning turns false.
            while (keepRunning)
            {
                if (xDev == null)
                {
                    List<string> keys;
                    // Keys are copied under the lock, and each lookup takes the lock again, so
                    // sending discovery does not hold portDic locked.
                    lock (COMMS.portDic) keys = new List<string>(COMMS.portDic.Keys);
                    foreach (string key in keys)
                    {
                        RCVREC dev;
                        bool known;
                        lock (COMMS.portDic) known = COMMS.portDic.TryGetValue(key, out dev);
                        if (known)
                        {
                            // Discovery goes only to ports not yet fired or already closed. A zero
                            // baud defaults to 115200 first.
                            if (dev.state < DSTA.FIRED || dev.state == DSTA.CLOSED)
                            {
                                if (dev.baud == 0) dev.baud = 115200;
                                COMMS.sendDiscovery(ref dev);
                            }
                        }
                    }
                }
                // The tool is read once a pass: the UI thread clears xDev when the tool is removed.
                RCVREC curDev = xDev;
                if (curDev != null)
                {
                    // Timeouts are measured from the tool's last access time: 30 s while streaming
                    // torque and 15 s while re-enumerating. In other states nothing happens for 3
                    // s, discovery is sent on each pass between 3 and 5 s (about four sends), and
                    // removal is queued after 5 s.
                    if (curDev.acctime < DateTime.Now)
                    {
                        double mseconds = (DateTime.Now - curDev.acctime).TotalMilliseconds;
                        if (curDev.state == DSTA.TORQSTRM)
                        {
                            if (mseconds > 30000)
                            {
                                curDev.state = DSTA.CLOSED;
                                bQueue?.Add(new QPACKET { deviceRemoved = true, Tag = curDev });
                            }
                        }
                        else if (curDev.state == DSTA.REENUM)
                        {
                            if (mseconds > 15000)
                            {
                                curDev.state = DSTA.CLOSED;
                                bQueue?.Add(new QPACKET { deviceRemoved = true, Tag = curDev });
                            }
                        }
                        else
                        {
                            if (mseconds < 3000)
                            {
                            }
                            else
                                if (mseconds < 5000)
                            {
                                COMMS.sendDiscovery(ref curDev);
                            }
                            else
                            {
                                curDev.state = DSTA.CLOSED;
                                bQueue?.Add(new QPACKET { deviceRemoved = true, Tag = curDev });
                            }
                        }
                    }
                    // A tick is 100 ns, so 50,000,000 ticks is 5 s between awake packets.
                    if (this.lastHeartBeat < DateTime.Now.Ticks)
                    {
                        sendAwakeAck(ref curDev);
                        this.lastHeartBeat = DateTime.Now.Ticks + 50000000;
                    }

                }
                Thread.Sleep(500);
            }
        }

        private void sendAwakeAck(ref RCVREC dev)
        {
            // Frame of START, length 6, CONTROL, 0x44 and two CRC bytes. calcCRC covers the first
            // length-2 = 4 bytes and fills the last two.
            byte[] buff = new byte[6] { CMD.START, 6, CMD.CONTROL, 0x44, 0, 0 };
            URTR.calcCRC(buff, 0, buff[1] - 2, true);
            // Locks on the tool record, so this write does not interleave with other code that
            // locks the same record. Write errors are discarded so mainLoop keeps running.
            lock (dev)
            {
                try
                {
                    if (dev != null && dev.port != null)
                    {
                        dev.port.Write(buff, 0, buff[1]);
                        Console.Write("*");
                    }
                }
                catch (Exception ex)
                {
                }
            }
        }
        private void setCALPoints(bool type, int points)
        {
            // true selects the torque grid and false the angle grid. The cell font is reset on
            // every call.
            DataGridView dgv = type ? dgvTorque : dgvAngle;
            dgv.DefaultCellStyle.Font = new Font("Arial Black", 12, FontStyle.Bold);

            int count = dgv.RowCount;
            if (type)
            {
                // Columns are added only once. The torque grid gets 2 data columns plus 2 error
                // columns, at indices 2 and 3. The angle grid gets 3 plus 2, at indices 3 and 4.
                // The Calculate handlers write to exactly these indices.
                if (dgv.ColumnCount < 2)
                {
                    DataGridViewColumn colt1 = new DataGridViewTextBoxColumn();
                    colt1.HeaderText = "Standard Torque";
                    dgv.Columns.Add(colt1);
                    DataGridViewColumn colt2 = new DataGridViewTextBoxColumn();
                    colt2.HeaderText = "Device Torque";
                    dgv.Columns.Add(colt2);
                }
            }
            else
            {
                if (dgv.ColumnCount < 3)
                {
                    DataGridViewColumn cola1 = new DataGridViewTextBoxColumn();
                    cola1.HeaderText = "Standard Angle";
                    dgv.Columns.Add(cola1);
                    DataGridViewColumn cola2 = new DataGridViewTextBoxColumn();
                    cola2.HeaderText = "Device Angle";
                    dgv.Columns.Add(cola2);
                    DataGridViewColumn colt3 = new DataGridViewTextBoxColumn();
                    colt3.HeaderText = "Device Torque";
                    dgv.Columns.Add(colt3);
                }
            }
            if (calcerr)
            {
                if ((type && dgvTorque.ColumnCount <= 2) || (!type && dgvAngle.ColumnCount <= 3))
                {
                    DataGridViewColumn colert1 = new DataGridViewTextBoxColumn();
                    colert1.HeaderText = "Error% Before Calibration"; colert1.Width = 100;
                    dgv.Columns.Add(colert1);
                    DataGridViewColumn colert2 = new DataGridViewTextBoxColumn();
                    colert2.HeaderText = "Estimated Error% After Calibration"; colert2.Width = 140;
                    dgv.Columns.Add(colert2);
                }
            }
            // Rows are added or removed at the end to match points. Example: going from 5 to 3
            // removes indices 4 and 3, so the values in the first rows stay.
            if (count < points)
            {
                for (; count < points; count++)
                {
                    dgv.Rows.Add();
                }
            }
            else
            {
                while (count > points)
                {
                    count--;
                    dgv.Rows.RemoveAt(count);
                }
            }
        }
        private int loadWrenchKs(ref RCVREC dd)
        {
            // Clears both direction slots before copying from the tool. The nk and nch arrays are
            // only zeroed here.
            int x = 0;
            for (x = 0; x < 2; x++)
            {
                wrench.k0[x] = 0;
                wrench.k1[x] = 0;
                wrench.k2[x] = 0;
                wrench.nk0[x] = 0;
                wrench.nk1[x] = 0;
                wrench.nk2[x] = 0;
            }
            for (int i = 0; i < 3; i++)
            {
                wrench.ch[i] = 0;
                wrench.nch[i] = 0;
            }
            wrench.nuGage = dd.nuGage;
            wrench.changeHead = dd.changeHead;
            wrench.fixP = dd.fixP;
            wrench.length = dd.headerLen;
            wrench.maxTorq = dd.maxTorq;
            wrench.k0[0] = dd.K[0, 0];
            wrench.k0[1] = dd.K[0, 1];
            wrench.k1[0] = dd.K[1, 0];
            wrench.k1[1] = dd.K[1, 1];
            // K row 2 goes to ch when nuGage is set and to k2 otherwise, so exactly one of them
            // holds it.
            if (dd.nuGage)
            {
                wrench.ch[0] = dd.K[2, 0];
                wrench.ch[1] = dd.K[2, 1];
            }
            else
            {
                wrench.k2[0] = dd.K[2, 0];
                wrench.k2[1] = dd.K[2, 1];
            }
            if (dd.angle)
            {
                // KA is copied only for angle tools; otherwise wrench.KA keeps its earlier values.
                for (x = 0; x < 4; x++) wrench.KA[x] = dd.KA[x];
            }
            Console.WriteLine("new wrench added...");
            return 0;
        }

        private void fCAL2_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Phase 2 ends init's key loop if it is still waiting.
            if (initphase < 2)
            {
                initphase = 2;
            }
            // keepRunning false, plus a null item to wake torqueThread from Take, lets both
            // threads finish. The short sleep gives torqueThread time to take the null before the
            // reference is dropped.
            if (bQueue != null)
            {
                keepRunning = false;
                bQueue.Add(null);
                Thread.Sleep(10);
                bQueue = null;
            }
            vcpdaemon?.close();
            if (beater != null)
            {
                beater.Change(Timeout.Infinite, Timeout.Infinite);
                beater.Dispose();
            }
            // Each open port is closed through Invoke. This handler already runs on the UI thread,
            // so the calls run in order before portDic is cleared.
            foreach (KeyValuePair<string, RCVREC> kv in COMMS.portDic)
            {
                System.IO.Ports.SerialPort px = kv.Value.port;
                if (px != null && px.IsOpen)
                {
                    this.Invoke(new Action(() =>
                    {
                        COMMS.closeSerial(px);
                    }));
                }
            }
            COMMS.portDic.Clear();
        }

        private void nudTorqPoints_ValueChanged(object sender, EventArgs e)
        {
            NumericUpDown nud = sender as NumericUpDown;
            int points = Convert.ToInt32(nud.Value);
            // The stored nuK no longer matches the resized grid, so Write is disabled until the
            // next Calculate.
            btnWriteTorque.Enabled = false;
            setCALPoints(true, points);
        }
        private bool leastSquareCal(double[] vecY, double[] vecX, int fixp, out int[] KK)
        {
            // Fits y = k·x through the origin, then stores round(0x400 / (k·10^fixp)) in KK[0].
            // KK[1] and KK[2] stay 0. Example: a slope of 0.01 with fixp 2 gives 1024/(0.01·100) =
            // 1024. Only an empty vecY returns false.
            KK = new int[3];
            int n = vecY.Length;
            if (n < 1) return false;
            double k1 = MathNet.Numerics.LinearRegression.SimpleRegression.FitThroughOrigin(vecX, vecY);
            k1 = 0x400 / (k1 * Math.Pow(10, fixp));
            KK[0] = (int)Math.Round(k1);
            return true;
        }
        private bool calcTorqK(double[] st, double[] dt, out int[] KK, out double[] EE)
        {
            double[] vx = new double[st.Length];
            double[] vy = new double[st.Length];
            EE = new double[3];
            // x is the absolute ADC value for each device reading and y the absolute standard
            // torque, so both directions are fitted as positive numbers.
            for (int i = 0; i < st.Length; i++)
            {
                vy[i] = Math.Abs(st[i]);
                vx[i] = Math.Abs(xDev.getADCfromTorque(dt[i]));
            }
            if (leastSquareCal(vy, vx, xDev.fixP, out KK))
            {
                // Each row's error is a fraction, not a percent: the torque recomputed with the
                // new KK minus the standard, over the standard. doLinCal multiplies it by 100.
                EE = new double[st.Length];
                for (int i = 0; i < vy.Length; i++)
                {
                    double val = xDev.calcTorq(vx[i], 0, KK);
                    val = (val - vy[i]) / vy[i];
                    EE[i] = val;
                }
                return true;
            }
            return false;
        }

        private bool writeKM(int agDir, byte flag, int[] KK)
        {
            int[] ks;
            // Writes are refused until the tool has reached DONE_W, that is, until its block has
            // loaded.
            if (xDev == null || xDev.state < DSTA.DONE_W)
            {
                Application.DoEvents();
                return false;
            }
            SortedDictionary<int, object> adic = new SortedDictionary<int, object>();

            // agDir 0 and 1 choose the direction's three addresses, with separate tables for
            // 0x802/0x803. agDir 2 chooses the angle addresses.
            switch (agDir)
            {
                case 0:
                    if (xDev.pVER == 0x802 || xDev.pVER == 0x803)
                    {
                        ks = new int[] { 0x20, 0x24, 0x28 };
                    }
                    else
                    {
                        ks = new int[] { 0x20, 0x28, 0x50 };
                    }
                    break;
                case 1:
                    if (xDev.pVER == 0x802 || xDev.pVER == 0x803)
                    {
                        ks = new int[] { 0x2C, 0x30, 0x34 };
                    }
                    else
                    {
                        ks = new int[] { 0x24, 0x2C, 0x54 };
                    }
                    break;
                case 2:
                    ks = new int[] { 0x30, 0x4C, 0x58, 0x5C };
                    break;
                default:
                    return false;
            }

            // Each set bit in flag, lowest first, takes the next KK value and sends it to the next
            // address. The bit pattern sets only how many values are written, not which ones.
            // Example: 0x07 writes KK[0..2] to ks[0..2], and 0x01 writes only KK[0] to ks[0].
            int i = 0;
            for (int fi = 0; fi < 4; fi++)
            {
                if ((flag & (1 << fi)) > 0)
                {
                    if (i < KK.Length && i < ks.Length)
                    {
                        adic.Add(ks[i], BitConverter.GetBytes(KK[i]));
                    }
                    i++;
                }
            }
            SortedDictionary<int, byte[]> resp;
            // All chosen values go out in one type-0 multi-parameter access. The response is only
            // logged.
            bool rc = COMMS.accMultiParam(ref xDev, 0, adic, out resp);
            if (rc)
            {
                Console.WriteLine("writeKM: {0}", resp);
                return true;
            }
            return false;
        }

        private void btnCalTorque_Click(object sender, EventArgs e)
        {
            // Direction entry 0 maps to +1 and entry 1 to -1. Torque testers (0x802/0x803) use the
            // ADC-based fit; other tools use the linear fit.
            int dir = 1;
            if (cmbDirection.SelectedIndex > 0) dir = -1;
            if (xDev.pVER == 0x802 || xDev.pVER == 0x803)
            {
                doCurCal(dir);
            }
            else
            {
                doLinCal(dir);
            }
        }

        private void doLinCal(int cw)
        {
            int errf = -1;
            DataGridView dgv = this.dgvTorque;
            int points = Convert.ToInt32(nudTorqPoints.Value);
            double torql, torqd;
            double[] vlx = new double[points];
            double[] vly = new double[points];

            // Stops at the first row whose standard or device value is 0. The message names the
            // row and the column (1 or 2), and Write stays disabled.
            for (int i = 0; i < points; i++)
            {
                torql = Convert.ToDouble(dgv.Rows[i].Cells[0].Value);
                torqd = Convert.ToDouble(dgv.Rows[i].Cells[1].Value);
                if (torql == 0)
                {
                    errf = 1;
                }
                else if (torqd == 0)
                {
                    errf = 2;
                }
                if (errf > 0)
                {
                    btnWriteTorque.Enabled = false;
                    MessageBox.Show($"row({i + 1}) cell({errf}) value error!");
                    return;
                }
                // Forces both values to the direction's sign. Example: a counter-clockwise entry
                // of 10 becomes -10, while -10 stays -10.
                if (torql * cw < 0) torql *= -1;
                if (torqd * cw < 0) torqd *= -1;
                vlx[i] = torql;
                vly[i] = torqd;
                if (calcerr)
                {
                    // Error before calibration in percent. Example: standard 10 and device 10.5
                    // give 5.
                    dgv.Rows[i].Cells[2].Value = Math.Round(100 * (torqd - torql) / torql, 2);
                }
            }
            // The standard values go in as st and the device values as dt. On success the new
            // error column is filled, nuK takes the three coefficients, and the old and new values
            // are logged for the chosen direction.
            if (calcTorqK(vlx, vly, out int[] nk, out double[] nerr))

            {
                for (int i = 0; i < nerr.Length; i++)
                {
                    if (calcerr)
                    {
                        dgv.Rows[i].Cells[3].Value = Math.Round(nerr[i] * 100, 2);
                    }
                }
                nuK[0] = nk[0];
                nuK[1] = nk[1];
                nuK[2] = nk[2];
                nuK[3] = 0;
                int[] num = null;
                if (cw > 0)
                {
                    num = new int[] { xDev.K[0, 0], xDev.K[1, 0], xDev.K[2, 0] };
                }
                else
                {
                    num = new int[] { xDev.K[0, 1], xDev.K[1, 1], xDev.K[2, 1] };
                }
                Console.WriteLine("Calculate {0} ", cw > 0 ? "CW" : "CCW");
                Console.WriteLine("\t K0: {0} \t --> {1}", num[0], nk[0]);
                Console.WriteLine("\t K1: {0} \t --> {1}", num[1], nk[1]);
                Console.WriteLine("\t K2: {0} \t --> {1}", num[2], nk[2]);
                // Enables only the torque Write, so the angle Write cannot send torque
                // coefficients from nuK.
                btnWriteTorque.Enabled = true;
                btnWriteAngleK.Enabled = false;
            }
        }
        private void doCurCal(int cw)
        {
            int errf = -1;
            DataGridView dgv = this.dgvTorque;
            int points = Convert.ToInt32(nudTorqPoints.Value);
            double torql, torqd, torqc;
            double[] vlx = new double[points];
            double[] vly = new double[points];
            // Standard values are scaled to raw units by 10^(fixP & 7). Example: 12.5 with fixP 2
            // becomes 1250.
            double mp = Math.Pow(10, xDev.fixP & 0x7);
            for (int i = 0; i < points; i++)
            {
                torql = Convert.ToDouble(dgv.Rows[i].Cells[0].Value);
                torqd = Convert.ToDouble(dgv.Rows[i].Cells[1].Value);

                // Signs are aligned to the direction before the zero checks. The device value is
                // then turned into an ADC value, which is the y data for the fit.
                if (torql * cw < 0) torql *= -1;
                if (torqd * cw < 0) torqd *= -1;
                torqc = xDev.getADCfromTorque(torqd);
                if (torqc * cw < 0) torqc *= -1;
                Console.WriteLine($"P{i} T:{torql}, D:{torqd}, ADC:{torqc}");
                if (torql == 0)
                {
                    errf = 1;
                }
                else if (torqd == 0)
                {
                    errf = 2;
                }
                if (errf > 0)
                {
                    btnWriteTorque.Enabled = false;
                    MessageBox.Show($"row({i + 1}) cell({errf}) value error!");
                    return;
                }
                vlx[i] = torql * mp;
                vly[i] = torqc;
                if (calcerr)
                {
                    dgv.Rows[i].Cells[2].Value = Math.Round(100 * (torqd - torql) / torql, 2);
                }
            }

            // The fit counts as successful only when getMinErr returns more than three values. Its
            // errors are written as returned, without the ×100 that doLinCal applies.
            int[] nk = xDev.getMinErr(vlx, vly, points, xDev.fixP, out double[] nerr);

            if (nk.Length > 3)
            {
                for (int i = 0; i < nerr.Length; i++)
                {
                    Console.WriteLine(String.Format("Error{0}={1:0.000000}", i, nerr[i]));
                    if (calcerr)
                    {
                        dgv.Rows[i].Cells[3].Value = Math.Round(nerr[i], 2);
                    }
                }
                nuK[0] = nk[0];
                nuK[1] = nk[1];
                nuK[2] = nk[2];
                nuK[3] = 0;
                int[] num = null;
                if (cw > 0)
                {
                    num = new int[] { xDev.K[0, 0], xDev.K[1, 0], xDev.K[2, 0] };
                }
                else
                {
                    num = new int[] { xDev.K[0, 1], xDev.K[1, 1], xDev.K[2, 1] };
                }
                Console.WriteLine("Calculate {0} ", cw > 0 ? "CW" : "CCW");
                Console.WriteLine("\t K0: {0} \t --> {1}", num[0], nk[0]);
                Console.WriteLine("\t K1: {0} \t --> {1}", num[1], nk[1]);
                Console.WriteLine("\t K2: {0} \t --> {1}", num[2], nk[2]);
                btnWriteTorque.Enabled = true;
                btnWriteAngleK.Enabled = false;
            }
        }

        private bool calcAngleNoComp(double[] zz, double[] xx, double[] yy, out int[] KK, out double[] EE)
        {
            // At least two points are needed. Standard angles are multiplied by 10, and each angle
            // ADC value is reduced by the torque term 0x400·torque/KA[1]. Example: KA[1] 1024,
            // torque ADC 500 and angle ADC 3000 give 2500.
            int n = zz.Length;
            KK = new int[2];
            EE = new double[n];
            if (n < 2) return false;
            double[] ed = new double[n];
            double[] ea = new double[n];
            for (int ci = 0; ci < n; ci++)
            {
                ed[ci] = zz[ci] * 10;
                ea[ci] = (xx[ci] - 0x400 * yy[ci] / xDev.KA[1]);
            }
            double k = MathNet.Numerics.LinearRegression.SimpleRegression.FitThroughOrigin(ea, ed);

            Console.WriteLine($"a = ({k})x");
            // KK[0] is the rounded inverse of the slope, and KK[1] keeps the tool's current KA[1].
            KK[0] = (int)Math.Round(1 / k);
            KK[1] = xDev.KA[1];
            for (int ci = 0; ci < n; ci++)
            {
                // Each error is the percent difference between the recomputed angle (×10, rounded)
                // and the scaled standard.
                double ee = xDev.calcAngle(xx[ci], yy[ci], KK);
                ee *= 10;
                ee = Math.Round(ee);
                EE[ci] = 100 * (ee - ed[ci]) / ed[ci];
            }

            return true;
        }
        private void btnWriteTorque_Click(object sender, EventArgs e)
        {
            byte flag = 0;
            // Disabled at once, so a second click cannot repeat the write. A new Calculate
            // re-enables it.
            btnWriteTorque.Enabled = false;
            int agDir = -1;
            int[] ks = new int[4];
            // Both directions write three coefficients (flag 0x07); agDir picks the address table.
            // If no direction is selected, flag stays 0 and nothing is sent.
            if (this.cmbDirection.SelectedIndex == 0)
            {
                agDir = 0;
                flag = 0x07;
                for (int i = 0; i < 3; i++) ks[i] = nuK[i];

            }
            else if (this.cmbDirection.SelectedIndex == 1)
            {
                agDir = 1;
                flag = 0x07;
                for (int i = 0; i < 3; i++) ks[i] = nuK[i];
            }
            if (flag > 0)
            {
                bool erc = writeKM(agDir, flag, ks);
                if (erc)
                {
                    // Only after a successful write is the calibration date updated. The result of
                    // that update is not checked.
                    PARAMS.PAR.setCalibrationDate(ref xDev);
                    MessageBox.Show("Write New Torque Parameters Successful.");
                }
                else
                {
                    MessageBox.Show("Write New Torque Parameters Failed!");
                }
            }
        }

        private void btnCaliAngle_Click(object sender, EventArgs e)
        {
            int errf = -1;
            DataGridView dgv = this.dgvAngle;
            int points = Convert.ToInt32(nudAnglePoints.Value);
            // Does nothing without a tool or with a zero capacity.
            if (xDev == null || xDev.maxTorq == 0)
            {
                return;
            }

            // The minimum torque is a fifth of capacity. Example: 50 gives 10. Its ADC value is
            // subtracted from every torque reading below.
            double minTorq = xDev.maxTorq / 5f;
            double minADC = xDev.getADCfromTorque(minTorq);
            double stda, angd, torqd;
            double[] vlx = new double[points];
            double[] vlya = new double[points];
            double[] vlyt = new double[points];
            double each;
            // Rows fail on a non-positive standard angle (column 1), a non-positive device angle
            // (column 2), or a torque below the minimum (column 3).
            for (int i = 0; i < points; i++)
            {
                stda = Convert.ToDouble(dgv.Rows[i].Cells[0].Value);
                angd = Convert.ToDouble(dgv.Rows[i].Cells[1].Value);
                torqd = Convert.ToDouble(dgv.Rows[i].Cells[2].Value);
                if (stda <= 0)
                {
                    errf = 1;
                }
                else if (angd <= 0)
                {
                    errf = 2;
                }
                else if (torqd < minTorq)
                {
                    errf = 3;
                }
                if (errf > 0)
                {
                    btnWriteAngleK.Enabled = false;
                    MessageBox.Show($"row({i + 1}) cell({errf}) value error!");
                    return;
                }
                vlx[i] = stda;
                torqd = xDev.getADCfromTorque(torqd);
                torqd -= minADC;
                // The angle ADC value is derived from the device angle together with the offset
                // torque ADC value, which is also stored as the torque input to the fit.
                vlya[i] = xDev.getADCfromAngle(angd, torqd);
                vlyt[i] = torqd;
                if (calcerr)
                {
                    each = 100 * (angd - stda) / stda;
                    dgv.Rows[i].Cells[3].Value = Math.Round(each, 2);
                }

            }
            //数据较大，误差比例较大
            if (calcAngleNoComp(vlx, vlya, vlyt, out int[] nk, out double[] nerr))
            {
                for (int i = 0; i < nerr.Length; i++)
                {
                    if (calcerr)
                    {
                        dgv.Rows[i].Cells[4].Value = Math.Round(nerr[i], 2);
                    }
                }
                nuK[0] = nk[0];
                nuK[1] = nk[1];
                // Slot 2 carries the rounded minimum-torque ADC value, but the angle Write sends
                // only slot 0.
                nuK[2] = (int)Math.Round(minADC);
                nuK[3] = 0;
                this.btnWriteAngleK.Enabled = true;
                this.btnWriteTorque.Enabled = false;
            }
        }

        private void btnWriteAngleK_Click(object sender, EventArgs e)
        {
            byte flag = 0;
            btnWriteAngleK.Enabled = false;
            int agDir = -1;
            int[] ks = new int[4];
            // agDir 2 with flag 0x01 writes only nuK[0], the angle coefficient, to address 0x30.
            agDir = 2;
            flag = 0x01;
            for (int i = 0; i < 3; i++) ks[i] = nuK[i];

            if (flag > 0)
            {
                bool erc = writeKM(agDir, flag, ks);
                if (erc)
                {
                    MessageBox.Show("Write New Angle Parameters Successful.");
                }
                else
                {
                    MessageBox.Show("Write New Angle Parameters Failed!");
                }
            }
        }

        private void dgvTorque_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            float tmp;
            // Any text that float.TryParse accepts in the current culture passes. An empty cell
            // fails, and the cell stays in edit until a number is entered.
            if (!float.TryParse(Convert.ToString(e.FormattedValue), out tmp))
            {
                e.Cancel = true;
                MessageBox.Show("Please Enter Value!");
            }
        }

        private void dgvAngle_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            float tmp;
            // Same rule as the torque grid.
            if (!float.TryParse(Convert.ToString(e.FormattedValue), out tmp))
            {
                e.Cancel = true;
                MessageBox.Show("Please Enter Value!");
            }
        }
        private bool angleFixP(int afp)
        {
            byte[] rec, val;
            int retry;
            // sto is a sentinel: a successful read sets retry to 20, which ends the loop with
            // retry == sto. Otherwise three failed reads leave retry at 3.
            int sta = 3, sto = 20;
            int addr;
            int currF;
            if (xDev == null || xDev.state < DSTA.DONE_W)
            {
                Application.DoEvents();
                return false;
            }
            addr = 0x46;
            retry = 0;
            do
            {
                rec = COMMS.accParam2(ref xDev, 0, addr, 1, null);
                if (rec == null)
                {
                    retry++;
                }
                else
                {
                    retry = sto;
                }
            } while (retry < sta);
            if (retry == sto)
            {
                currF = rec[0];
                // The angle decimal count is the high nibble of the byte at 0x46. When it differs
                // from afp, only that nibble is replaced. Example: 0x03 with afp 1 becomes 0x13.
                int currP = (currF >> 4) & 0xf;
                if (currP != afp)
                {
                    currF &= 0xf;
                    currF |= (byte)(afp << 4);
                    val = new byte[1] { (byte)currF };
                    retry = 0;
                    do
                    {
                        // Up to three writes, each checked against the echoed byte. If the value
                        // is already equal, nothing is written and the method returns false.
                        rec = COMMS.accParam2(ref xDev, 0, addr, val.Length, val);

                        if (rec == null || !val.SequenceEqual(rec))
                        {
                            retry++;
                        }
                        else
                        {
                            retry = sto;
                            return true;
                        }
                    }
                    while (retry < sta);
                }
            }
            return false;
        }
        private void btnAngleFixP_Click(object sender, EventArgs e)
        {
            angleFixP(1);
        }

        private bool defaultAngleK()
        {
            uint angleK = 0xD0E6;
            int addr = 48 ;
            int retry;
            if (xDev == null || xDev.state < DSTA.DONE_W)
            {
                Application.DoEvents();
                return false;
            }

            // Packs the value low byte first and writes it to address 48 (0x30, the angle address
            // in writeKM) up to five times, until the echo matches.
            byte[] val = new byte[4];
            val[0] = (byte)angleK;
            val[1] = (byte)(angleK >> 8);
            val[2] = (byte)(angleK >> 16);
            val[3] = (byte)(angleK >> 24);

            for (retry = 0; retry < 5; retry++)
            {
                byte[] rec = COMMS.accParam2(ref xDev, 0, addr, val.Length, val);
                if (rec != null && val.SequenceEqual(rec))
                {
                    MessageBox.Show("Default Anlge Parameter Writted");
                    return true;
                }
            }
            MessageBox.Show("Default Anlge Parameter Write Failed!!!");
            return false;
        }

        private void btnDefAngleK_Click(object sender, EventArgs e)
        {
            defaultAngleK();
        }

        private void nudAnglePoints_ValueChanged(object sender, EventArgs e)
        {
            NumericUpDown nud = sender as NumericUpDown;
            int points = Convert.ToInt32(nud.Value);
            setCALPoints(false, points);
        }
        private void writeSerial(string serial)
        {
            // Converts the text for this pVER. The messages show what the codes mean: -1 is a
            // value too large and -2 is text too long.
            int rc = PARAMS.PAR.stringToSerial(xDev.pVER, serial, out byte[] sbits);
            if (rc >= 0)
            {
                if (xDev == null || xDev.state < DSTA.DONE_W)
                {
                    Application.DoEvents();
                }
                // Writes to address 16 up to three times, until the echoed bytes match. intr is
                // set to 10 on success, so the failure message shows only when all tries fail.
                int intr = 0;
                int addr = 16;
                byte[] dat = null;
                do
                {
                    dat = COMMS.accParam2(ref xDev, 0, addr, sbits.Length, sbits);
                    if (dat == null || !dat.SequenceEqual(sbits))
                    {
                        intr++;
                    }
                    else
                    {
                        MessageBox.Show("Write Serial Successful.");
                        intr = 10;
                    }
                }
                while (intr < 3);
                if (intr < 10) MessageBox.Show("Write Serial Failed.");
            }
            else if (rc == -1)
            {
                MessageBox.Show("Value greater than 4294967295!!!");
            }
            else if (rc == -2)
            {
                MessageBox.Show("Text length too long !!!");
            }
        }
        private void btnUpdSerial_Click(object sender, EventArgs e)
        {
            writeSerial(this.tbSerial.Text);
        }

        private void tbSerial_TextChanged(object sender, EventArgs e)
        {

        }

        private void btnPaint(object sender, PaintEventArgs e)
        {
            // Draws a 3D border over the button: sunken while the left mouse button is down with
            // the cursor inside the button, raised otherwise. The border follows the mouse only
            // when the button repaints.
            bool mousePressed = false;
            Control ctl = sender as Control;
            Rectangle rc = ctl.ClientRectangle;
            if (rc.Contains(ctl.PointToClient(Control.MousePosition)))
            {
                if ((Control.MouseButtons & MouseButtons.Left) != 0)
                {
                    mousePressed = true;
                }
            }
            if (mousePressed)
            {
                ControlPaint.DrawBorder3D(e.Graphics, rc, Border3DStyle.Sunken);
            }
            else
            {
                ControlPaint.DrawBorder3D(e.Graphics, rc, Border3DStyle.Raised);
            }
        }
        private void cmdControl(ref RCVREC myDev, byte ctlCmd, byte opt)
        {
            // The buffer is 8 bytes, but the length byte is 7. The CRC covers the first 5 bytes,
            // and only 7 bytes are sent. Send errors are discarded.
            byte[] buff = new byte[8] { CMD.START, 7, ctlCmd, opt, 0, 0, 0, 0 };
            URTR.calcCRC(buff, 0, buff[1] - 2, true);
            try
            {
                if (myDev != null && myDev.port != null)
                {
                    myDev.port.Write(buff, 0, buff[1]);
                }
            }
            catch (Exception ex)
            {
            }
        }


        private bool setCalibrationLevel(ref RCVREC dd, int level)
        {
            int addr = -1;
            int type = 1;
            // Model 2 writes level as the byte at 0x77. Model 3 masks the current status at 0x6A:
            // level 1 keeps the low three bits and level 0 keeps only 0x1. Example: 0x0E becomes
            // 0x06 or 0x00. Other levels leave it as is.
            byte cur = dd.calstatus;
            SortedDictionary<int, object> adic = new SortedDictionary<int, object>();
            switch (dd.pModel)
            {
                case 0x2:
                    addr = 0x77;
                    cur = (byte)level;
                    break;
                case 0x3:
                    addr = 0x6A;
                    switch (level)
                    {
                        case 1:
                            cur &= 0x7; break;
                        case 0:
                            cur &= 0x1;
                            break;
                    }
                    break;
            }
            // Models without an address write nothing and report success.
            if (addr >= 0)
            {
                adic.Add(addr, new byte[1] { cur });
                bool erc = COMMS.accMultiParam(ref dd, type, adic, out SortedDictionary<int, byte[]> resp);
                if (erc)
                {
                    Console.WriteLine("setCalibrationLevel: {0}", resp);
                    return true;
                }
                return false;
            }
            else return true;
        }
        private void btnUnblockWrench_Click(object sender, EventArgs e)
        {
            if (xDev != null && xDev.port != null)
            {
                // Reads system byte 0xE4, ignoring the result, before switching the tool off.
                COMMS.readSysByte(ref xDev, 0xE4);
                powerOff();
            }
        }

        private void powerOff()
        {
            if (xDev != null)
            {
                try
                {
                    // Sends CONTROL with 0xFF five times, 5 ms apart, then queues a removal
                    // packet. torqueThread then resets the UI and clears xDev.
                    for (int i = 0; i < 5; i++)
                    {
                        cmdControl(ref xDev, CMD.CONTROL, 0xFF);
                        Thread.Sleep(5);
                    }
                }
                catch (Exception ex)
                {
                }
                bQueue.Add(new QPACKET { deviceRemoved = true, Tag = xDev });
            }
        }

        private void btnPowerOff_Click(object sender, EventArgs e)
        {
            powerOff();
        }

        //读取Over Torque入口数量
        private bool readHoffmannOTCount(ref RCVREC dd, out int rec)
        {
            // Reads a one-byte count with type 1 from 0x1F for 0x802/0x803, from 0x6A for model 2
            // and from 0x61 for model 3, and returns the first response byte. Other models read
            // nothing and return true with rec at -1.
            int rtype = 1;
            int rlen = 0x01;
            rec = -1;
            SortedDictionary<int, object> rdic = new SortedDictionary<int, object>();
            SortedDictionary<int, byte[]> resp = new SortedDictionary<int, byte[]>();
            if (dd.pVER == 0x802 || dd.pVER == 0x803)
            {
                rdic.Add(0x1F, rlen);
            }
            else
            {
                switch (dd.pModel)
                {
                    case 0x2:
                        rdic.Add(0x6A, rlen);
                        break;
                    case 0x3:
                        rdic.Add(0x61, rlen);
                        break;
                }
            }
            if (rdic.Count > 0)
            {
                if (COMMS.accMultiParam(ref dd, rtype, rdic, out resp))
                {
                    foreach (KeyValuePair<int, byte[]> kv in resp)
                    {
                        rec = kv.Value[0];
                        return true;
                    }
                }
                return false;
            }
            return true;
        }

        //读取Over Torque入口值
        private bool readHoffmannOT(ref RCVREC dd, int rec,
            out DateTime dt, out float ot, out string unitstr)
        {
            // Entry rec is 10 bytes at 0x200 + (rec-1)·10. Example: rec 3 is at 0x214. Bytes 0..3
            // hold a packed time stamp, bytes 4..7 a float torque, and bits 8..11 of the word at 8
            // the unit. Up to four reads are tried.
            int rtype = 0;
            int count_one = 10;
            int addr = 0x200 + (rec - 1) * count_one;
            byte[] rBuff = null;
            int wrong = 0;
            dt = DateTime.Now;
            ot = 0F;
            unitstr = null;
            int v_min, v_sec, v_hour, v_mday, v_mon, v_year;
            float torv;
            ushort mvu;
            byte mvd;
            int fixp;
            for (int retry = 0; retry < 4; retry++)
            {
                rBuff = COMMS.accParam2(ref xDev, rtype, addr, count_one, null);
                if (rBuff != null && rBuff.Length == count_one)
                {
                    break;
                }
                else if (retry >= 3)
                {
                    Console.WriteLine($"ReadHoffmannOT failed{retry}");
                    return false;
                }
            }
            // Bit layout: year from bit 26 (added to 2000), month in bits 22..25, day in 17..21,
            // hour in 12..16, minute in 6..11, second in 0..5.
            uint dTi = BitConverter.ToUInt32(rBuff, 0);
            v_year = (int)(dTi >> 26) + 2000;
            v_mon = (int)(dTi >> 22) & 0xf;
            v_mday = (int)(dTi >> 17) & 0x1f;
            v_hour = (int)(dTi >> 12) & 0x1f;
            v_min = (int)(dTi >> 6) & 0x3f;
            v_sec = (int)dTi & 0x3f;
            // A field out of range, such as day 0 or 31 April, leaves dt at the current time and
            // makes the result false.
            if (v_mon >= 1 && v_mon <= 12 && v_mday >= 1 && v_mday <= DateTime.DaysInMonth(v_year, v_mon) && v_hour < 24 && v_min < 60 && v_sec < 60)
            {
                dt = new DateTime(v_year, v_mon, v_mday, v_hour, v_min, v_sec);
            }
            else
            {
                wrong++;
            }
            torv = BitConverter.ToSingle(rBuff, 4);
            // A NaN torque is shown as 0 and marks the entry as wrong.
            if (Single.IsNaN(torv))
            {
                torv = 0;
                wrong++;
            }
            mvu = BitConverter.ToUInt16(rBuff, 8);
            mvd = (byte)((mvu >> 8) & 0xf);
            // The value is stored in Nm and converted to the entry's unit. in.lb and kg.cm use one
            // fewer decimal than the tool. An unknown unit reads "unknow" and makes the result
            // false. The outputs are set even when the result is false.
            fixp = dd.fixP & 0xf;
            switch (mvd)
            {
                case UNIT.N_m: unitstr = "Nm"; break;
                case UNIT.cNm:
                    unitstr = "cNm";
                    torv = CMM.torqConvertF(torv, UNIT.N_m, UNIT.cNm, fixp);
                    break;
                case UNIT.in_lb:
                    unitstr = "in.lb";
                    if (fixp > 0) fixp--;
                    torv = CMM.torqConvertF(torv, UNIT.N_m, UNIT.in_lb, fixp);
                    break;
                case UNIT.ft_lb:
                    unitstr = "ft.lb";
                    torv = CMM.torqConvertF(torv, UNIT.N_m, UNIT.ft_lb, fixp);
                    break;
                case UNIT.kg_cm:
                    unitstr = "kg.cm";
                    if (fixp > 0) fixp--;
                    torv = CMM.torqConvertF(torv, UNIT.N_m, UNIT.kg_cm, fixp);
                    break;
                default:
                    unitstr = "unknow";
                    wrong++;
                    break;
            }
            ot = torv;
            if (wrong > 0) return false;
            return true;
        }
        private void exportExcel(ref RCVREC dd, string fileName)
        {
            // An existing file is opened and a new sheet is appended to it; a file that fails to
            // open aborts with a message.
            ClosedXML.Excel.XLWorkbook wb = new ClosedXML.Excel.XLWorkbook();
            ClosedXML.Excel.IXLWorksheet wsht;
            bool fileIsNew = true;
            if (System.IO.File.Exists(fileName))
            {
                try
                {
                    wb = new ClosedXML.Excel.XLWorkbook(fileName);
                    fileIsNew = false;
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Open Excel File Failed:{ex.Message}");
                    return;
                }
            }
            // The sheet name follows the header naming. With 2 existing sheets it is "DTW050 2";
            // if that is taken, "_T1", "_T2" and so on are appended until it is unique. A new
            // workbook gives the name with a trailing space.
            string aName = null;
            if (dd.pVER == 0x802 || dd.pVER == 0x803)
            {
                aName = $"TT-{dd.maxTorq.ToString("000")}";
            }
            else if (dd.pModel == 0x2)
            {
                aName = $"DTW{dd.maxTorq.ToString("000")}";
            }
            else if (dd.pModel == 0x3)
            {
                if (xDev.pVER == 0xff05)
                {
                    float mulVal = xDev.maxTorq * 100;
                    aName = $"HCT-TS{mulVal.ToString("000")}";
                }
                else
                {
                    aName = $"HCT-TW{dd.maxTorq.ToString("000")}";
                }
            }
            int sheetCount = wb.Worksheets.Count;
            string baseName = $"{aName} {(sheetCount > 0 ? sheetCount.ToString() : null)}";
            string sheetName = baseName;
            int i = 1;
            while (wb.Worksheets.Contains(sheetName))
            {
                sheetName = $"{baseName}_T{i}";
                i++;
            }
            wsht = wb.Worksheets.Add(sheetName);
            wsht.Cell(1, 1).Value = "CREATED:";
            wsht.Cell(1, 1).Style.Alignment.SetHorizontal(ClosedXML.Excel.XLAlignmentHorizontalValues.Right);
            wsht.Cell(1, 2).Value = DateTime.Now.ToString("G");
            wsht.Cell(1, 2).Style.Alignment.SetHorizontal(ClosedXML.Excel.XLAlignmentHorizontalValues.Left);
            wsht.Cell(2, 1).Value = "NAME:";
            wsht.Cell(2, 1).Style.Alignment.SetHorizontal(ClosedXML.Excel.XLAlignmentHorizontalValues.Right);
            wsht.Cell(2, 2).Value = aName;
            wsht.Cell(2, 2).Style.Alignment.SetHorizontal(ClosedXML.Excel.XLAlignmentHorizontalValues.Left);
            wsht.Cell(3, 1).Value = "SERIAL NUMBER:";
            wsht.Cell(3, 1).Style.Alignment.SetHorizontal(ClosedXML.Excel.XLAlignmentHorizontalValues.Right);
            wsht.Cell(3, 2).Value = dd.dispName;
            wsht.Cell(3, 2).Style.Alignment.SetHorizontal(ClosedXML.Excel.XLAlignmentHorizontalValues.Left);
            wsht.Cell(4, 1).Value = "STATUS:";
            wsht.Cell(4, 1).Style.Alignment.SetHorizontal(ClosedXML.Excel.XLAlignmentHorizontalValues.Right);
            // 0x8 is tested first, then either of 0x4 or 0x2. Everything else, including 0, is
            // written as CALIBRATED.
            if ((dd.calstatus & 0x8) > 0)
            {
                wsht.Cell(4, 2).Value = $"OVERLOADED";
            }
            else if ((dd.calstatus & 0x6) > 0)
            {
                wsht.Cell(4, 2).Value = $"RECALIBRATION REQUIRED";
            }
            else
            {
                wsht.Cell(4, 2).Value = $"CALIBRATED";
            }
            wsht.Cell(4, 2).Style.Alignment.SetHorizontal(ClosedXML.Excel.XLAlignmentHorizontalValues.Left);
            int rows = 6;
            int cols = 1;
            try
            {
                int otCount;
                //若有 OT 信息才写
                if (readHoffmannOTCount(ref dd, out otCount))
                {
                    // The header row is at row 6, and entries 1 to otCount-1 follow from row 7. A
                    // count of 1 or less writes no log. An entry that fails to decode becomes a
                    // blank row, so rows keep their order. Read exceptions are only logged.
                    if (otCount > 1)
                    {
                        wsht.Cell(rows, 1).Value = $"Date Time";
                        wsht.Cell(rows, 1).Style.Alignment.SetHorizontal(ClosedXML.Excel.XLAlignmentHorizontalValues.Right);
                        wsht.Cell(rows, 2).Value = $"Measured Value";
                        wsht.Cell(rows, 2).Style.Alignment.SetHorizontal(ClosedXML.Excel.XLAlignmentHorizontalValues.Right);
                        wsht.Cell(rows, 3).Value = $"Unit";
                        for (i = 1; i < otCount; i++)
                        {
                            if (readHoffmannOT(ref dd, i, out DateTime dt, out float ot, out string unit))
                            {
                                rows += 1;
                                cols = 1;
                                wsht.Cell(rows, cols).Value = dt.ToString("G");
                                wsht.Cell(rows, cols++).SetDataType(ClosedXML.Excel.XLDataType.DateTime);
                                wsht.Cell(rows, cols).Value = ot;
                                wsht.Cell(rows, cols++).SetDataType(ClosedXML.Excel.XLDataType.Number);
                                wsht.Cell(rows, cols).Value = unit;
                                wsht.Cell(rows, cols++).SetDataType(ClosedXML.Excel.XLDataType.Text);
                            }
                            else
                            {
                                rows += 1;
                                cols = 1;
                                wsht.Cell(rows, cols++).Value = " ";
                                wsht.Cell(rows, cols++).Value = " ";
                                wsht.Cell(rows, cols++).Value = " ";
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            wsht.Columns().AdjustToContents();
            wsht.Cell(rows + 1, 1).SetActive(true);
            wb.Worksheet(1).SetTabActive();
            bool saved = false;
            try
            {
                // A new workbook needs SaveAs; an opened one is saved in place. After saving, the
                // file is opened with its associated program.
                if (fileIsNew)
                {
                    wb.SaveAs(fileName);
                }
                else
                {
                    wb.Save();
                }
                saved = true;
                System.Diagnostics.Process.Start(fileName);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                // Only a failed save is shown; a file saved but not opened is not an error.
                if (!saved) MessageBox.Show($"Save Excel File Failed:{ex.Message}");
            }

        }

        private string chooseFile()
        {
            string fileName = null;
            // Overwrite prompting is off, so an existing workbook can be picked to receive another
            // sheet. A cancelled dialog returns null.
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "Excel files (*.xlsx)|*.xlsx";
            sfd.OverwritePrompt = false;
            sfd.Title = "Please Choose Excel File or create new Excel file with name...";
            if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (sfd.FileName != null)
                {
                    fileName = sfd.FileName;
                }
            }
            return fileName;
        }

        private void btnExpOverLoad_Click(object sender, EventArgs e)
        {
            string exfile = chooseFile();
            if (!String.IsNullOrEmpty(exfile))
            {
                // Export runs only while a tool with an open port is held.
                if (xDev != null && xDev.port != null)
                {
                    exportExcel(ref xDev, exfile);
                }
            }
        }

        /// <summary>
        /// Hoff设定复归校正功能,解封功能状态
        /// </summary>
        private bool resetCalibration(ref RCVREC dd)
        {
            // Reads system bytes 0xE4 and 0xE5, ignoring the results. Success depends only on
            // writing the calibration date.
            int rc = 0;
            COMMS.readSysByte(ref dd, 0xE4);
            COMMS.readSysByte(ref dd, 0xE5);

            if (!PARAMS.PAR.setCalibrationDate(ref dd))
            {
                rc++;
            }
            return rc == 0;
        }

        private void btnResetCal_Click(object sender, EventArgs e)
        {
            if (xDev != null && xDev.port != null)
            {
                // On failure the tool stays on and the message is shown; on success it is switched
                // off.
                if (!resetCalibration(ref xDev))
                {
                    MessageBox.Show("Reset Calibration Failed!");
                    return;
                }
                powerOff();
            }
        }

        private void btnDone_Click(object sender, EventArgs e)
        {
            powerOff();
        }

        private void tabRoot_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The Angle/Torque switch is shown only on the Readjustment tab at index 2.
            if (tabRoot.SelectedIndex == 2)
            {
                tlpSwitch.Visible = tlpSwitch.Enabled = true;
            }
            else
            {
                this.tlpSwitch.Visible = tlpSwitch.Enabled = false;
            }
        }

        private void rbTorque_CheckedChanged(object sender, EventArgs e)
        {
            // Only rbTorque raises this handler, but checking either radio button unchecks the
            // other and fires it. Angle maps to page 0 and Torque to page 1.
            if (this.rbAngle.Checked)
            {
                this.tabControl1.SelectedIndex = 0;
            }
            else
            {
                this.tabControl1.SelectedIndex = 1;
            }
        }

        private void pbWrench_Click(object sender, EventArgs e)
        {

        }

        private void tabRoot_Selecting(object sender, TabControlCancelEventArgs e)
        {
            // Cancels the switch to a disabled page.
            if (!e.TabPage.Enabled)
            {
                e.Cancel = true;
            }
        }

        private void cmbDirection_SelectedIndexChanged(object sender, EventArgs e)
        {
            // nuK was calculated for the previous direction, so Write is disabled until Calculate
            // runs again.
            btnWriteTorque.Enabled = false;
        }

        private void dgvTorque_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            // Any edit invalidates the last calculation.
            btnWriteTorque.Enabled = false;
        }

        private void btnSetCalDate_Click(object sender, EventArgs e)
        {
            DateTime dt = this.dpCalDate.Value;
            // Packs day into bits 0..4, month into bits 5..8 and year minus 2000 from bit 9.
            // Example: day 15, month 3 and year offset 25 give 15 + 3·32 + 25·512 = 12911.
            int D = dt.Day;
            D |= dt.Month << 5;
            D |= (dt.Year - 2000) << 9;
            PARAMS.PAR.setCalibrationDate(ref xDev, D);
        }
    }
}
