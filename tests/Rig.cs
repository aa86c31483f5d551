using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The bench the tests run on: a working folder of their own, which holds the COMn links of
    /// the stand-in tools that are plugged in, and the message boxes the code shows.
    /// </summary>
    static class Rig
    {
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
        public static readonly string Dir = Path.Combine(Path.GetTempPath(), "brisalix-tests-" + Process.GetCurrentProcess().Id);

        static Rig()
        {
            Directory.CreateDirectory(Dir);
            Directory.SetCurrentDirectory(Dir);
        }

        public static string PathOf(string name) => Path.Combine(Dir, name);

        public static void WaitFor(Func<bool> cond, int ms = 10000)
        {
            var end = DateTime.Now.AddMilliseconds(ms);
            while (!cond())
            {
                if (DateTime.Now > end) throw new TimeoutException("condition not met");
                Thread.Sleep(50);
            }
        }

        /// <summary>Waits for a message box, closes it and returns its text.</summary>
        public static string TakeMessage(int ms = 15000)
        {
            Form box = null;
            WaitFor(() => (box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm")) != null, ms);
            var field = box.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            string text = field?.GetValue(box) as string ?? box.Text;
            box.Invoke(new Action(box.Close));
            WaitFor(() => !Application.OpenForms.Cast<Form>().Contains(box));
            return text;
        }
    }

    /// <summary>A stand-in tool plugged into the bench as port, until disposed.</summary>
    public class Plug : IDisposable
    {
        readonly Process launcher;
        public readonly string Port;

        public Plug(string port, string profile, string pnp = @"USB\VID_10C4&PID_EA60\0001")
        {
            Port = port;
            File.Delete(Rig.PathOf(port + ".fw"));
            string plug = Path.Combine(Rig.Root, "stubs/tool/plug.sh");
            launcher = Process.Start(new ProcessStartInfo("bash",
                $"-c \"exec '{plug}' '{Rig.Dir}' {port} {profile} '{Rig.PathOf(port + ".fw")}' '{pnp}' > '{Rig.PathOf(port + ".log")}' 2>&1\"")
            { UseShellExecute = false });
            Rig.WaitFor(() => File.Exists(Rig.PathOf(port)));
            Thread.Sleep(1000);
        }

        /// <summary>Silences the tool (and its port) until Resume.</summary>
        public void Pause() => Process.Start("pkill", $"-STOP -f {Rig.PathOf(Port + ".fw")}").WaitForExit();

        public void Resume() => Process.Start("pkill", $"-CONT -f {Rig.PathOf(Port + ".fw")}").WaitForExit();

        public void Dispose()
        {
            Process.Start("kill", $"-TERM {launcher.Id}").WaitForExit();
            launcher.WaitForExit(5000);
        }
    }
}
