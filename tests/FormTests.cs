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
            var w = new Window(behindDongle: false);
            Rig.WaitFor(() => w.Form.initphase == 1);
            Assert.Equal("Please connect the USB-Stick!", w.Text("lbNotice"));
            Thread.Sleep(500);
            Assert.Equal(1, w.Form.initphase);
            Assert.False(w.Read(() => w.Get<TabControl>("tabRoot").Visible));
            w.Dispose();
            Assert.Equal(2, w.Form.initphase);
        }
    }

    public class FormTests
    {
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

        static byte[] mem(RCVREC dev, int type, int addr, int n) => COMMS.accParam2(ref dev, type, addr, n, null);

        static int fix32(RCVREC dev, int addr) => BitConverter.ToInt32(mem(dev, 0, addr, 4), 0);

        [Fact]
        public void HeaderOfTheModel2WrenchIsCorrectedOnce()
        {
            using (new Plug("COM32", "dtw"))
            using (var w = new Window())
            {
                Assert.Contains("Header Parameter fixed", w.TakeDialog("fMessage"));
                w.Gone();
                var dev = w.Found();
                Assert.Equal("DTW200", w.Text("lbWName"));
                Assert.Equal("RECALIBRATION REQUIRED!", w.Text("lbWStatus"));
                Assert.Equal(0xA5, mem(dev, 0, 0x77, 1)[0]);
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
                w.Click("btnDone");
                w.Gone(3000);
                w.Found();
                tool.Pause();
                w.Gone(15000);
                tool.Resume();
                Assert.Equal("23090003", w.Found().dispName);
            }
        }

        /// <summary>Fills the save dialog the way a user does: the file name, then Save.</summary>
        static void saveAs(string path)
        {
            Form dlg = null;
            Rig.WaitFor(() => (dlg = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "DialogForm")) != null);
            dlg.Invoke(new Action(() =>
            {
                dlg.Controls.OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && !c.Text.StartsWith("Excel")).Text = path;
                dlg.Controls.OfType<Button>().First(b => b.Text == "Save").PerformClick();
            }));
        }

        [Fact]
        public void OverloadInfoIsExportedASheetAtATime()
        {
            string file = Rig.PathOf("overload.xlsx");
            File.Delete(file);
            using (new Plug("COM34", "tester"))
            using (var w = new Window())
            {
                w.Found();
                for (int n = 0; n < 2; n++)
                {
                    w.ClickLater("btnExpOverLoad");
                    saveAs(file);
                    Rig.WaitFor(() => File.Exists(file));
                    w.Read(() => 0);
                }
            }
            using (var wb = new ClosedXML.Excel.XLWorkbook(file))
            {
                Assert.Equal(new[] { "TT-200 ", "TT-200 1" }, wb.Worksheets.Select(s => s.Name));
                var ws = wb.Worksheet(2);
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
                w.Do(() => w.Get<DateTimePicker>("dpCalDate").Value = new DateTime(2026, 1, 20));
                w.Click("btnSetCalDate");
                Assert.Equal(20 | (1 << 5) | (26 << 9), BitConverter.ToUInt16(mem(dev, 0, 0x38, 2), 0));
                w.Tab("tabReadj");
                w.Click("btnDone");
                w.Gone();
                w.Found();
                Assert.Equal(new DateTime(2026, 1, 20), w.Read(() => w.Get<DateTimePicker>("dpCalDate").Value.Date));
            }
        }
    }
}
