using CANDeviceSelector;
using CANDeviceSelector.CanBusSocket;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Runs stubs/CanBusStandIn: dongle and cub behind a socat pty (Port is its path), peak on a
    /// loopback TCP port that PCAN_STANDIN_PORT hands to the PCAN-Basic stand-in.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        public readonly string Port;
        private readonly Process process;
        private readonly string dir = Path.Combine(Path.GetTempPath(), "standin-" + Guid.NewGuid().ToString("N"));

        public StandIn(string mode, params string[] radars)
        {
            Directory.CreateDirectory(dir);
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CanBusStandIn.exe");
            string args = string.Join(" ", radars);
            if (mode == "peak")
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                Port = ((IPEndPoint)probe.LocalEndpoint).Port.ToString();
                probe.Stop();
                process = Process.Start(new ProcessStartInfo("mono", exe + " peak " + Port + " " + args) { UseShellExecute = false });
                Environment.SetEnvironmentVariable("PCAN_STANDIN_PORT", Port);
                for (int i = 0; i < 100 && !listening(); i++) Thread.Sleep(100);
            }
            else
            {
                Port = Path.Combine(dir, "pty");
                process = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + Port + " EXEC:\"mono " + exe + " " + mode + " " + args + "\"") { UseShellExecute = false });
                for (int i = 0; i < 100 && !File.Exists(Port); i++) Thread.Sleep(100);
                Thread.Sleep(500);
            }
        }

        private bool listening()
        {
            try
            {
                using (new TcpClient("127.0.0.1", int.Parse(Port))) return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>
        /// Runs the action while a timer closes the first modal dialog it opens; returns that
        /// dialog's caption, or null when none opened.
        /// </summary>
        public static string CloseDialog(Action action)
        {
            string caption = null;
            using (var timer = new System.Windows.Forms.Timer { Interval = 200 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (Form f in Application.OpenForms)
                    {
                        if (f.Modal)
                        {
                            caption = f.Text;
                            f.Close();
                            break;
                        }
                    }
                };
                timer.Start();
                action();
            }
            return caption;
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("PCAN_STANDIN_PORT", null);
            try { process.Kill(); } catch (InvalidOperationException) { }
            process.WaitForExit(5000);
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }
    }

    /// <summary>
    /// The shared state the tests start from, and the device selector as the programs join it.
    /// </summary>
    public static class Rig
    {
        public static readonly string[] Radars = { "1=V1.2.3", "3=V2.0.1" };

        public static readonly string Root = Path.GetFullPath(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));

        public static void ResetGlobals()
        {
            GlobalVar.MainDirPath = Path.Combine(Path.GetTempPath(), "can-tests");
            GlobalVar.CanBusChannel = "";
            GlobalVar.RequestProgID = 0x70;
            GlobalVar.ResponseProgID = 0x71;
            GlobalVar.BroadcastReceive.Clear();
        }

        /// <summary>
        /// Runs the action while the WMI stand-in lists these device captions.
        /// </summary>
        public static void WithDevices(string captions, Action action)
        {
            string devices = Path.GetTempFileName();
            File.WriteAllText(devices, captions);
            Environment.SetEnvironmentVariable("CAN_WMI_DEVICES", devices);
            try
            {
                action();
            }
            finally
            {
                Environment.SetEnvironmentVariable("CAN_WMI_DEVICES", null);
                File.Delete(devices);
            }
        }

        public static UserControlCanDeviceSelector Selector()
        {
            ResetGlobals();
            return new UserControlCanDeviceSelector(() => true, () => true, Fm_CanBus.process);
        }

        /// <summary>
        /// Lists the stand-in's port in the adapter's box and opens it as the group row does.
        /// </summary>
        public static bool Open(ComboBox cbComPort, string port, CAN.UseDevice kind)
        {
            cbComPort.Items.Add(port);
            CAN.AllDeviceComPortList[port] = kind;
            return CAN.open(port);
        }
    }
}
