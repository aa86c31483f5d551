using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using BrisaLix;
using eqCOMM;

namespace Tests
{
    /// <summary>
    /// The program's window on a thread of its own, as Program.Main runs it. Behind the dongle
    /// check (initphase 3 before it loads) its own init, monitor and worker threads start.
    /// </summary>
    public class Window : IDisposable
    {
        public fCAL2 Form;
        readonly Thread ui;

        public Window(bool behindDongle = true)
        {
            var shown = new ManualResetEvent(false);
            ui = new Thread(() =>
            {
                Form = new fCAL2();
                if (behindDongle) Form.initphase = 3;
                Form.Shown += (s, e) => shown.Set();
                Application.Run(Form);
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            shown.WaitOne(20000);
        }

        public T Get<T>(string name) where T : Control => (T)Form.Controls.Find(name, true).Single();

        public void Do(Action a) => Form.Invoke(a);

        public TR Read<TR>(Func<TR> f) => (TR)Form.Invoke(f);

        public void Click(string button) => Do(() => Get<Button>(button).PerformClick());

        /// <summary>Clicks on the UI thread without waiting, for a button that shows a dialog.</summary>
        public void ClickLater(string button) => Form.BeginInvoke(new Action(() => Get<Button>(button).PerformClick()));

        public string Text(string control) => Read(() => Get<Control>(control).Text);

        /// <summary>Waits until the tool is shown, and returns its record.</summary>
        public RCVREC Found(int ms = 20000)
        {
            Rig.WaitFor(() => Form.xDev != null && Read(() => Get<Panel>("pnlWrench").Visible && Get<Control>("lbWStatus").Text != "Status"), ms);
            Thread.Sleep(1200);    // bringToFrontLater reaches the window a second after
            return Form.xDev;
        }

        public void Gone(int ms = 20000) => Rig.WaitFor(() => Form.xDev == null && !Read(() => Get<Panel>("pnlWrench").Visible), ms);

        public void Tab(string page) => Do(() => Get<TabControl>("tabRoot").SelectedTab = Get<TabPage>(page));

        public void Cell(string grid, int row, int col, object value) => Do(() => Get<DataGridView>(grid).Rows[row].Cells[col].Value = value);

        public object CellValue(string grid, int row, int col) => Read(() => Get<DataGridView>(grid).Rows[row].Cells[col].Value);

        /// <summary>Waits for a dialog of the given type, closes it and returns its text.</summary>
        public string TakeDialog(string typeName, int ms = 20000)
        {
            Form box = null;
            Rig.WaitFor(() => (box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == typeName)) != null, ms);
            string text = string.Join("|", box.Controls.Cast<Control>().Select(c => c.Text));
            box.Invoke(new Action(box.Close));
            return text;
        }

        public void Dispose()
        {
            if (ui.IsAlive)
            {
                Form.BeginInvoke(new Action(Form.Close));
                ui.Join(10000);
            }
            Thread.Sleep(600);
        }
    }
}
