using CANDeviceSelector;
using CANDeviceSelector.CanBusSocket;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each adapter opened on the device stand-in through CAN's facade, as the device selector
    /// joins them, with radar 1 = V1.2.3 and radar 3 = V2.0.1 behind it.
    /// </summary>
    public class AdapterTests
    {
        private static void CheckBus()
        {
            Assert.True(CAN.sendRequest(0xFF, new byte[8] { 0x06, 0, 0, 0, 0, 0, 0, 0 }));
            byte[] reply = CAN.ReceiveData(0x71);
            Assert.Equal(0x46, reply[0]);
            Assert.Contains(reply[1], new byte[] { 1, 3 });
            System.Threading.Thread.Sleep(300);

            CAN.Broadcast(new byte[8] { 0x06, 0, 0, 0, 0, 0, 0, 0 });
            // Ordering the replies by byte 1, the radar number, makes the check independent of
            // which radar answered first; bytes 2 to 7 hold the version text, padded with zero
            // bytes that TrimEnd removes.
            Assert.Equal(new[] { "V1.2.3", "V2.0.1" }, GlobalVar.BroadcastReceive.Values
                .OrderBy(b => b[1]).Select(b => System.Text.Encoding.ASCII.GetString(b, 2, 6).TrimEnd('\0')));
            Assert.Equal("V1.2.3", CAN.CANConsole(0x761, 0x771, "ver"));

            // With only 0x773 let through, no broadcast reply is collected, yet the console on
            // 0x763/0x773 still gets radar 3's answer.
            Assert.True(CAN.setFilterIDList(new uint[] { 0x773 }));
            CAN.Broadcast(new byte[8] { 0x06, 0, 0, 0, 0, 0, 0, 0 });
            Assert.Empty(GlobalVar.BroadcastReceive);
            Assert.Equal("V2.0.1", CAN.CANConsole(0x763, 0x773, "ver"));

            // A null list lifts the filter, and both radars' broadcast replies come back.
            Assert.True(CAN.setFilterIDList(null));
            CAN.Broadcast(new byte[8] { 0x06, 0, 0, 0, 0, 0, 0, 0 });
            Assert.Equal(2, GlobalVar.BroadcastReceive.Count);
        }

        [Fact]
        public void CubFD_OpensSendsReceivesFiltersAndCloses()
        {
            using (var standIn = new StandIn("cub", Rig.Radars))
            {
                var selector = Rig.Selector();
                // The port is listed in the CUB control and mapped to CUB before connect, so the
                // selector opens it with that adapter.
                CAN.CubControl.cbComPort.Items.Add(standIn.Port);
                CAN.AllDeviceComPortList[standIn.Port] = CAN.UseDevice.CUB;
                Assert.True(selector.connect(standIn.Port));
                Assert.Equal(CAN.UseDevice.CUB, CAN.DeviceControl);
                Assert.Equal("Close", CAN.CubControl.btnConnectCub.Text);
                CheckBus();
                // The last broadcast's two replies on 0x71 were never asked for: only the newer
                // is kept.
                Assert.Single(CAN.CubControl._canCubFD._client.ReceiveDataBuf[0x71]);
                selector.disconnect(standIn.Port);
                Assert.Equal("Open", CAN.CubControl.btnConnectCub.Text);
                Assert.Equal(CAN.UseDevice.STUDY_BY, CAN.DeviceControl);
            }
        }

        [Fact]
        public void Dongle_OpensSendsAfterFrameTypeChangeFiltersClosesAndReopens()
        {
            using (var standIn = new StandIn("dongle", Rig.Radars))
            {
                Rig.Selector();
                Assert.True(Rig.Open(CAN.DongleControl.cbComPort, standIn.Port, CAN.UseDevice.DONGLE));
                Assert.Equal(CAN.UseDevice.DONGLE, CAN.DeviceControl);
                var cbFrameType = (ComboBox)CAN.DongleControl.Controls.Find("cbFrameType", true)[0];
                // Switching to the other frame type and back must leave sending working, which
                // CheckBus then proves.
                cbFrameType.SelectedIndex = 1;
                cbFrameType.SelectedIndex = 0;
                CheckBus();
                CAN.close();
                Assert.Equal(CAN.UseDevice.STUDY_BY, CAN.DeviceControl);
                // Reopening the same port after close must succeed, so close has to release it.
                Assert.True(CAN.open(standIn.Port));
                CAN.close();
            }
        }

        [Fact]
        public void Peak_OpensSendsReceivesFiltersAndCloses()
        {
            using (var standIn = new StandIn("peak", Rig.Radars))
            {
                Rig.Selector();
                Assert.Equal("PCAN_USBBUS1", CAN.PeakControl.cbComPort.Items[0]);
                CAN.InitComport();
                Assert.True(CAN.open("PCAN_USBBUS1"));
                Assert.Contains("Disconnect", CAN.PeakControl.btnConnectPeak.Text);
                Assert.Equal(CAN.UseDevice.PEAK, CAN.DeviceControl);
                CheckBus();
                CAN.close();
                Assert.Equal("Connect", CAN.PeakControl.btnConnectPeak.Text);
            }
        }

        /// <summary>
        /// The facade's wait and each adapter's, started at 23:59:59.9, end on time. They run in a
        /// program of their own under faketime, which starts its clock at 23:59:50.
        /// </summary>
        [Fact]
        public void Waits_StartedJustBeforeMidnight_EndOnTime()
        {
            string dir = Path.Combine(Path.GetTempPath(), "midnight-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            foreach (string file in new[] { "CANDeviceSelector.exe", "PCANBasic.dll", "System.Management.dll" })
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(dir, file));
            // The child spins while the faked clock is between noon and 23:59:59.9, so it also
            // stops if midnight has passed; it then starts all four waits at once and writes each
            // end time, in milliseconds on one Stopwatch, to the file elapsed in the order facade,
            // CUB, dongle, PEAK.
            File.WriteAllText(Path.Combine(dir, "Midnight.cs"), @"using CANDeviceSelector.CanBusSocket;
                using System;
                using System.Diagnostics;
                using System.Linq;
                using System.Threading;
                class Midnight
                {
                    static void Main()
                    {
                        var dongle = new UserControlCanDongle();
                        var peak = new UserControlCanPeakFD();
                        var cub = new UserControlCanCubFD.SerialClient();
                        Action[] waits = { () => CAN.ResponseCmdFromCANConsole(0x771), () => cub.disableFilterID(), () => dongle.ReceiveData(0x71), () => peak.ReceiveData(0x71) };
                        long[] elapsed = new long[waits.Length];
                        while (DateTime.Now.TimeOfDay > TimeSpan.FromHours(12) && DateTime.Now.TimeOfDay < new TimeSpan(0, 23, 59, 59, 900)) { }
                        var clock = Stopwatch.StartNew();
                        var threads = Enumerable.Range(0, waits.Length).Select(i => new Thread(() => { waits[i](); elapsed[i] = clock.ElapsedMilliseconds; })).ToArray();
                        foreach (var t in threads) t.Start();
                        foreach (var t in threads) t.Join();
                        System.IO.File.WriteAllText(""elapsed"", string.Join("" "", elapsed));
                    }
                }");
            // mcs must build Midnight.exe against the program and Windows Forms; a non-zero exit
            // fails the test here.
            using (var mcs = Process.Start(new ProcessStartInfo("mcs", "-out:Midnight.exe -r:CANDeviceSelector.exe -r:System.Windows.Forms Midnight.cs") { UseShellExecute = false, WorkingDirectory = dir }))
            {
                mcs.WaitForExit();
                Assert.Equal(0, mcs.ExitCode);
            }
            // timeout ends the whole run, faketime's child too, when a wait never ends.
            var start = new ProcessStartInfo("timeout", "30 faketime \"2026-12-14 23:59:50\" mono Midnight.exe") { UseShellExecute = false, WorkingDirectory = dir };
            // Leaving the monotonic clock real keeps Stopwatch measuring true durations while
            // DateTime.Now is faked.
            start.EnvironmentVariables["FAKETIME_DONT_FAKE_MONOTONIC"] = "1";
            using (var run = Process.Start(start))
            {
                // 40 seconds is more than timeout's 30, so a hung wait ends the run through
                // timeout, whose non-zero exit code then fails the next check.
                Assert.True(run.WaitForExit(40000));
                Assert.Equal(0, run.ExitCode);
                string output = File.ReadAllText(Path.Combine(dir, "elapsed"));
                Assert.Matches(@"^\d+ \d+ \d+ \d+$", output);
                long[] elapsed = output.Split(' ').Select(long.Parse).ToArray();
                // Each time minus its expected wait, 200, 200, 5000 and 5000 ms in the child's
                // order, must lie from 0 to 2000: a dongle wait ending at 5400 is 400 late and
                // passes, one ending at 4990 is early and fails.
                Assert.All(elapsed.Zip(new long[] { 200, 200, 5000, 5000 }, (e, wait) => e - wait), late => Assert.InRange(late, 0, 2000));
            }
            Directory.Delete(dir, true);
        }

        [Fact]
        public void Peak_ConnectWithNoChannelListed_ShowsMessageAndFails()
        {
            Rig.Selector();
            Assert.Empty(CAN.PeakControl.cbComPort.Items);
            bool connected = true;
            // The message connect shows must read as the serial-port error, and connect must
            // return false.
            Assert.Equal("序列埠錯誤", StandIn.CloseDialog(() => connected = CAN.PeakControl.connect()));
            Assert.False(connected);
            Assert.Equal("Connect", CAN.PeakControl.btnConnectPeak.Text);
            Assert.Equal(CAN.UseDevice.STUDY_BY, CAN.DeviceControl);
        }
    }
}
