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
    }
}
