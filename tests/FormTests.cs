/*
 * Drives the program's fCAL2 window end to end through Window and Plug. Each test plugs a tool
 * profile onto its own COM port, opens the window and waits for Found. It then clicks, types into
 * grids and reads labels back on the UI thread. Results are also checked in the tool's memory
 * through COMMS.accParam2, using the RCVREC that Found returns. Many actions make the tool drop
 * and reconnect, so tests pair Gone with a later Found before reading again. The Plug is created
 * first, because its constructor waits until the port exists, and it is disposed after the window.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using eqCOMM;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void WindowWaitsForTheDongleUntilClosed()
        {
            // With behindDongle false, initphase keeps the value the form gives it rather than 3,
            // so the dongle check runs.
            var w = new Window(behindDongle: false);
            Rig.WaitFor(() => w.Form.initphase == 1);
            Assert.Equal("Please connect the USB-Stick!", w.Text("lbNotice"));
            // Half a second later initphase is still 1 and tabRoot is hidden, which shows the form
            // keeps waiting rather than moving on.
            Thread.Sleep(500);
            Assert.Equal(1, w.Form.initphase);
            Assert.False(w.Read(() => w.Get<TabControl>("tabRoot").Visible));
            // Closing the window is what moves initphase to 2 and ends the wait.
            w.Dispose();
            Assert.Equal(2, w.Form.initphase);
        }
    }

    public class FormTests
    {
        /// <summary>
        /// All three profiles report the counter 1234 and the calibration date 15 June 2025. They
        /// differ in name, serial and status, the letter case of the counter text, the tlpDevice
        /// column of the wrench picture (2 for tester, 0 otherwise), and whether btnAngleFixP is
        /// enabled (only for hctw).
        /// </summary>
        [Theory]
        [InlineData("tester", "TT-200", "21070001", "RECALIBRATION REQUIRED!", "TOTAL MEASUREMENT COUNTER: 1234", 2)]
        [InlineData("hctw", "HCT-TW200", "23090003", "CALIBRATED.", "Total measurement counter: 1234", 0)]
        [InlineData("hcts", "HCT-TS500", "24100004", "OVERLOADED!", "Total measurement counter: 1234", 0)]
        public void ToolIsFoundAndShown(string profile, string name, string serial, string status, string counter, int pictureColumn)
        {
            using (new Plug("COM31", profile))
            using (var w = new Window())
            {
                w.Found();
                Assert.Equal(name, w.Text("lbWName"));
                Assert.Equal(serial, w.Text("tbSerial"));
                Assert.Equal(status, w.Text("lbWStatus"));
                Assert.Equal(counter, w.Text("lbMCounter"));
                Assert.Equal(new DateTime(2025, 6, 15), w.Read(() => w.Get<DateTimePicker>("dpCalDate").Value.Date));
                Assert.NotNull(w.Read(() => w.Get<PictureBox>("pbWrench").Image));
                Assert.Equal(pictureColumn, w.Read(() => w.Get<TableLayoutPanel>("tlpDevice").GetColumn(w.Get<PictureBox>("pbWrench"))));
                Assert.Equal(profile == "hctw", w.Read(() => w.Get<Button>("btnAngleFixP").Enabled));
            }
        }

        /// <summary>
        /// mem reads n bytes of memory type type at addr from the connected tool, passing null as
        /// the data. DefaultAngleFactorReplacesAnAbnormalOne passes bytes there instead to write
        /// them.
        /// </summary>
        static byte[] mem(RCVREC dev, int type, int addr, int n) => COMMS.accParam2(ref dev, type, addr, n, null);

        /// <summary>
        /// fix32 reads four bytes at addr and converts them with BitConverter, so they are taken in
        /// the machine's byte order. The torque and angle factors are checked this way.
        /// </summary>
        static int fix32(RCVREC dev, int addr) => BitConverter.ToInt32(mem(dev, 0, addr, 4), 0);

        [Fact]
        public void HeaderOfTheModel2WrenchIsCorrectedOnce()
        {
            // The dtw profile makes the window show an fMessage about the header parameter on
            // connect. The tool then drops and reconnects before its name and status can be read.
            using (new Plug("COM32", "dtw"))
            using (var w = new Window())
            {
                Assert.Contains("Header Parameter fixed", w.TakeDialog("fMessage"));
                w.Gone();
                var dev = w.Found();
                Assert.Equal("DTW200", w.Text("lbWName"));
                Assert.Equal("RECALIBRATION REQUIRED!", w.Text("lbWStatus"));
                // After the reconnect, the byte at 0x77 of memory type 0 reads 0xA5.
                Assert.Equal(0xA5, mem(dev, 0, 0x77, 1)[0]);
                // Waiting a second and finding no fMessage open shows the reconnect does not raise
                // the message again.
                Thread.Sleep(1000);
                Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f is BrisaLix.fMessage);
            }
        }

        [Fact]
        public void ToolGoneClearsThePanelUntilItAnswersAgain()
        {
            using (var tool = new Plug("COM33", "hctw"))
            using (var w = new Window())
            {
                w.Found();
                w.Tab("tabReadj");
                // btnDone on the readjust page makes the tool vanish within 3 seconds and then be
                // found again.
                w.Click("btnDone");
                w.Gone(3000);
                w.Found();
                // Pause stops the tool's process with SIGSTOP, so nothing answers on the port. The
                // window must clear the panel within 15 seconds.
                tool.Pause();
                w.Gone(15000);
                tool.Resume();
                // After Resume the same tool is found again, with its serial as dispName.
                Assert.Equal("23090003", w.Found().dispName);
            }
        }

        /// <summary>Fills the save dialog the way a user does: the file name, then Save.</summary>
        static void saveAs(string path)
        {
            // The save dialog is looked up among the open forms by its type name, DialogForm.
            Form dlg = null;
            Rig.WaitFor(() => (dlg = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "DialogForm")) != null);
            dlg.Invoke(new Action(() =>
            {
                // The name box is the control whose exact type is ComboBox and whose text does not
                // start with "Excel", which rules out the file-type box. Setting it and clicking
                // Save run on the dialog's own thread through Invoke.
                dlg.Controls.OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && !c.Text.StartsWith("Excel")).Text = path;
                dlg.Controls.OfType<Button>().First(b => b.Text == "Save").PerformClick();
            }));
        }

        [Fact]
        public void OverloadInfoIsExportedASheetAtATime()
        {
            // Deleting the file first means the first pass starts from a missing file, for which
            // GetLastWriteTimeUtc returns a fixed default time, so any real write changes it.
            string file = Rig.PathOf("overload.xlsx");
            File.Delete(file);
            using (new Plug("COM34", "tester"))
            using (var w = new Window())
            {
                w.Found();
                // Exporting twice into the same file adds a second sheet, "TT-200 1" beside
                // "TT-200 ".
                for (int n = 0; n < 2; n++)
                {
                    DateTime saved = File.GetLastWriteTimeUtc(file);
                    // ClickLater is needed because the button opens a modal save dialog, and Click
                    // would block inside Invoke until that dialog closed. saveAs then fills and
                    // confirms the dialog.
                    w.ClickLater("btnExpOverLoad");
                    saveAs(file);
                    Rig.WaitFor(() => File.Exists(file) && File.GetLastWriteTimeUtc(file) != saved);
                    // Round-tripping a no-op through the UI thread waits until the export click
                    // handler has returned, before the next export starts.
                    w.Read(() => 0);
                }
            }
            using (var wb = new ClosedXML.Excel.XLWorkbook(file))
            {
                Assert.Equal(new[] { "TT-200 ", "TT-200 1" }, wb.Worksheets.Select(s => s.Name));
                var ws = wb.Worksheet(2);
                // Sheet 2 holds name, serial and status in column 2 of rows 2 to 4. Records of
                // time, torque and unit start at row 7, and row 9 is empty, so exactly two records
                // are written.
                Assert.Equal("TT-200", ws.Cell(2, 2).GetString());
                Assert.Equal("21070001", ws.Cell(3, 2).GetString());
                Assert.Equal("RECALIBRATION REQUIRED", ws.Cell(4, 2).GetString());
                Assert.Equal(new DateTime(2025, 3, 14, 10, 30, 15), ws.Cell(7, 1).GetDateTime());
                Assert.Equal(215.5, ws.Cell(7, 2).GetDouble(), 3);
                Assert.Equal("Nm", ws.Cell(7, 3).GetString());
                Assert.Equal(169.82, ws.Cell(8, 2).GetDouble(), 3);
                Assert.Equal("ft.lb", ws.Cell(8, 3).GetString());
                Assert.True(ws.Cell(9, 1).IsEmpty());
            }
        }

        [Fact]
        public void UnblockClearsTheStatus()
        {
            using (new Plug("COM35", "tester"))
            using (var w = new Window())
            {
                w.Found();
                // Unblocking makes the tool reconnect. Afterwards the label reads CALIBRATED. and
                // readSysInfo at 0x66 gives 0.
                w.Click("btnUnblockWrench");
                w.Gone();
                var dev = w.Found();
                Assert.Equal("CALIBRATED.", w.Text("lbWStatus"));
                Assert.True(COMMS.readSysInfo(ref dev, 0x66, out uint status));
                Assert.Equal(0u, status);
            }
        }

        [Fact]
        public void ResetCalibrationClearsLogAndCounterAndDatesToday()
        {
            using (new Plug("COM36", "hcts"))
            using (var w = new Window())
            {
                w.Found();
                w.Tab("tabRecal");
                // Resetting the calibration also makes the tool reconnect. Then the counter shows
                // 0, the date shows today, and the byte of memory type 1 at 0x61 reads 1.
                w.Click("btnResetCal");
                w.Gone();
                var dev = w.Found();
                Assert.Equal("CALIBRATED.", w.Text("lbWStatus"));
                Assert.Equal("Total measurement counter: 0", w.Text("lbMCounter"));
                Assert.Equal(DateTime.Today, w.Read(() => w.Get<DateTimePicker>("dpCalDate").Value.Date));
                Assert.Equal(new byte[] { 1 }, mem(dev, 1, 0x61, 1));
            }
        }

        [Fact]
        public void CalibrationDateIsSetAndShownNextTime()
        {
            using (new Plug("COM37", "hctw"))
            using (var w = new Window())
            {
                var dev = w.Found();
                w.Tab("tabRecal");
                // btnSetCalDate writes the picked date at once, so memory can be read back with no
                // reconnect in between.
                w.Do(() => w.Get<DateTimePicker>("dpCalDate").Value = new DateTime(2026, 1, 20));
                w.Click("btnSetCalDate");
                // The date is packed as day in bits 0–4, month from bit 5 and year minus 2000 from
                // bit 9: 20 + 1×32 + 26×512 = 13364.
                Assert.Equal(20 | (1 << 5) | (26 << 9), BitConverter.ToUInt16(mem(dev, 0, 0x38, 2), 0));
                w.Tab("tabReadj");
                // btnDone makes the tool reconnect, so the date shown afterwards is the one read
                // back from the tool.
                w.Click("btnDone");
                w.Gone();
                w.Found();
                Assert.Equal(new DateTime(2026, 1, 20), w.Read(() => w.Get<DateTimePicker>("dpCalDate").Value.Date));
            }
        }

        /// <summary>
        /// typeColumn writes values into rows 0, 1, 2 and on of one grid column, with one Invoke
        /// per cell.
        /// </summary>
        static void typeColumn(Window w, string grid, int col, params double[] values)
        {
            for (int i = 0; i < values.Length; i++) w.Cell(grid, i, col, values[i]);
        }

        [Fact]
        public void TorqueFactorsOfAWrenchAreCalculatedAndWrittenPerDirection()
        {
            using (new Plug("COM38", "hctw"))
            using (var w = new Window())
            {
                var dev = w.Found();
                w.Tab("tabReadj");
                // Each typed value is 1.01 times 40, 120 or 200.
                typeColumn(w, "dgvTorque", 1, 40.4, 121.2, 202);
                w.Click("btnCalTorque");
                // The calculation fills row 2's columns 2 and 3 with 1.0 and 0.0.
                Assert.Equal(1.0, w.CellValue("dgvTorque", 2, 2));
                Assert.Equal(0.0, w.CellValue("dgvTorque", 2, 3));
                w.ClickLater("btnWriteTorque");
                Assert.Equal("Write New Torque Parameters Successful.", Rig.TakeMessage());
                // Direction 0 writes only the factor at 0x20, 204800 × 1.01 = 206848, while 0x24
                // keeps 204800. The write also stamps today at 0x38 in the packed date form.
                Assert.Equal(206848, fix32(dev, 0x20));
                Assert.Equal(204800, fix32(dev, 0x24));
                Assert.Equal(DateTime.Today.Day | (DateTime.Today.Month << 5) | ((DateTime.Today.Year - 2000) << 9), BitConverter.ToUInt16(mem(dev, 0, 0x38, 2), 0));

                // Direction index 1, with readings of −0.99 times the same torques, writes 0x24
                // instead: 204800 × 0.99 = 202752.
                w.Do(() => w.Get<ComboBox>("cmbDirection").SelectedIndex = 1);
                typeColumn(w, "dgvTorque", 1, -39.6, -118.8, -198);
                w.Click("btnCalTorque");
                w.ClickLater("btnWriteTorque");
                Assert.Equal("Write New Torque Parameters Successful.", Rig.TakeMessage());
                Assert.Equal(202752, fix32(dev, 0x24));

                // A zero in row 1 column 1 makes the calculation show an error naming row(2)
                // cell(2), counted from 1, and writing stays disabled. ClickLater is used because
                // the message box is modal.
                w.Cell("dgvTorque", 1, 1, 0);
                w.ClickLater("btnCalTorque");
                Assert.Equal("row(2) cell(2) value error!", Rig.TakeMessage());
                Assert.False(w.Read(() => w.Get<Button>("btnWriteTorque").Enabled));
            }
        }

        [Fact]
        public void TorqueCurveOfATesterIsCalculatedAndWritten()
        {
            using (new Plug("COM39", "tester"))
            using (var w = new Window())
            {
                var dev = w.Found();
                w.Tab("tabReadj");
                // The tester profile has seven torque points.
                Assert.Equal(7, w.Read(() => w.Get<DataGridView>("dgvTorque").RowCount));
                // The readings are 1.01 times each nominal point. After the fit, every value in
                // column 3 stays within ±0.2.
                typeColumn(w, "dgvTorque", 1, new[] { 20, 35, 70, 140, 210, 280, 350 }.Select(t => t * 1.01).ToArray());
                w.Click("btnCalTorque");
                for (int i = 0; i < 7; i++)
                    Assert.InRange(Convert.ToDouble(w.CellValue("dgvTorque", i, 3)), -0.2, 0.2);
                w.ClickLater("btnWriteTorque");
                Assert.Equal("Write New Torque Parameters Successful.", Rig.TakeMessage());
                // The write puts a value from 2010 to 2030 at 0x24, and 0x20 is not 40000.
                Assert.InRange(fix32(dev, 0x24), 2010, 2030);
                Assert.NotEqual(40000, fix32(dev, 0x20));
            }
        }

        [Fact]
        public void AngleFactorIsCalculatedAndWrittenAndDecimalsSet()
        {
            using (new Plug("COM40", "hctw"))
            using (var w = new Window())
            {
                var dev = w.Found();
                w.Tab("tabReadj");
                w.Do(() => w.Get<RadioButton>("rbAngle").Checked = true);
                // Column 1 is 1.02 times column 0, and column 2 is column 0 plus 20.
                typeColumn(w, "dgvAngle", 0, 30, 60, 90, 120, 150);
                typeColumn(w, "dgvAngle", 1, 30.6, 61.2, 91.8, 122.4, 153);
                typeColumn(w, "dgvAngle", 2, 50, 80, 110, 140, 170);
                w.Click("btnCaliAngle");
                // Row 4 then holds 2.0 in column 3 and near zero in column 4. Writing puts 2040 at
                // 0x30.
                Assert.Equal(2.0, w.CellValue("dgvAngle", 4, 3));
                Assert.InRange(Convert.ToDouble(w.CellValue("dgvAngle", 4, 4)), -0.1, 0.1);
                w.ClickLater("btnWriteAngleK");
                Assert.Equal("Write New Angle Parameters Successful.", Rig.TakeMessage());
                Assert.Equal(2040, fix32(dev, 0x30));
                // btnAngleFixP writes 0x11 into the byte at 0x46 with no reconnect.
                w.Click("btnAngleFixP");
                Assert.Equal(0x11, mem(dev, 0, 0x46, 1)[0]);
            }
        }

        [Fact]
        public void DefaultAngleFactorReplacesAnAbnormalOne()
        {
            using (new Plug("COM41", "hctw"))
            using (var w = new Window())
            {
                var dev = w.Found();
                // Passing bytes instead of null writes them, and the call returns the same four
                // bytes, so the angle factor at 0x30 becomes 50.
                Assert.Equal(new byte[] { 50, 0, 0, 0 }, COMMS.accParam2(ref dev, 0, 0x30, 4, new byte[] { 50, 0, 0, 0 }));
                w.Tab("tabReadj");
                // On the reconnect that btnDone causes, the window reports this factor as
                // abnormal.
                w.Click("btnDone");
                Assert.Equal("Angle Calibration Parameter abnormal!", Rig.TakeMessage());
                dev = w.Found();
                w.Do(() => w.Get<RadioButton>("rbAngle").Checked = true);
                // btnDefAngleK writes 0xD0E6 at 0x30. The message text is matched exactly as the
                // program shows it.
                w.ClickLater("btnDefAngleK");
                Assert.Equal("Default Anlge Parameter Writted", Rig.TakeMessage());
                Assert.Equal(0xD0E6, fix32(dev, 0x30));
            }
        }

        [Fact]
        public void PagesSwitchAndStaleFactorsCannotBeWritten()
        {
            using (new Plug("COM42", "hctw"))
            using (var w = new Window())
            {
                w.Found();
                // switchShown and writable read on the UI thread each time they are called, so
                // each gives the state at that moment.
                Func<bool> switchShown = () => w.Read(() => w.Get<TableLayoutPanel>("tlpSwitch").Visible);
                Func<bool> writable = () => w.Read(() => w.Get<Button>("btnWriteTorque").Enabled);
                // tlpSwitch shows only on tabReadj. There, rbAngle selects tabControl1 page 0 and
                // rbTorque page 1.
                Assert.False(switchShown());
                w.Tab("tabReadj");
                Assert.True(switchShown());
                w.Do(() => w.Get<RadioButton>("rbAngle").Checked = true);
                Assert.Equal(0, w.Read(() => w.Get<TabControl>("tabControl1").SelectedIndex));
                w.Do(() => w.Get<RadioButton>("rbTorque").Checked = true);
                Assert.Equal(1, w.Read(() => w.Get<TabControl>("tabControl1").SelectedIndex));

                typeColumn(w, "dgvTorque", 1, 40.4, 121.2, 202);
                w.Click("btnCalTorque");
                Assert.True(writable());
                // Changing the point count resizes the grid and disables writing. Going back to 3
                // rows keeps the 202 typed in row 2.
                w.Do(() => w.Get<NumericUpDown>("nudTorqPoints").Value = 5);
                Assert.Equal(5, w.Read(() => w.Get<DataGridView>("dgvTorque").RowCount));
                Assert.False(writable());
                w.Do(() => w.Get<NumericUpDown>("nudTorqPoints").Value = 3);
                Assert.Equal(202.0, w.CellValue("dgvTorque", 2, 1));

                w.Click("btnCalTorque");
                // Changing direction after a calculation also disables writing.
                w.Do(() => w.Get<ComboBox>("cmbDirection").SelectedIndex = 1);
                Assert.False(writable());

                w.Click("btnCalTorque");
                // Starting and cancelling an edit on a cell disables writing even though no value
                // changed.
                w.Do(() =>
                {
                    var grid = w.Get<DataGridView>("dgvTorque");
                    grid.CurrentCell = grid.Rows[0].Cells[1];
                    grid.BeginEdit(true);
                    grid.CancelEdit();
                });
                Assert.False(writable());

                // Torque and angle factors share one buffer: only the last calculation can be written.
                Func<bool> angleWritable = () => w.Read(() => w.Get<Button>("btnWriteAngleK").Enabled);
                // After a fresh torque calculation, an angle calculation enables btnWriteAngleK
                // and disables btnWriteTorque, and recalculating torque reverses both.
                w.Click("btnCalTorque");
                w.Do(() => w.Get<RadioButton>("rbAngle").Checked = true);
                typeColumn(w, "dgvAngle", 0, 30, 60, 90, 120, 150);
                typeColumn(w, "dgvAngle", 1, 30.6, 61.2, 91.8, 122.4, 153);
                typeColumn(w, "dgvAngle", 2, 50, 80, 110, 140, 170);
                w.Click("btnCaliAngle");
                Assert.True(angleWritable());
                Assert.False(writable());
                w.Do(() => w.Get<RadioButton>("rbTorque").Checked = true);
                w.Click("btnCalTorque");
                Assert.True(writable());
                Assert.False(angleWritable());
                // Leaving for tabOverLoad hides tlpSwitch again.
                w.Tab("tabOverLoad");
                Assert.False(switchShown());
            }
        }
    }
}
