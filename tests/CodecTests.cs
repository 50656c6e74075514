/*
 * Checks the dongle and CUB frame builders and parsers byte by byte, then drives the serial
 * clients over a socat pseudo-terminal pair, reading or writing raw bytes on the device side to
 * check the dongle's filter commands and the CUB receiver's resync. The last test builds a device
 * selector with counting callbacks and moves the three adapters' buttons between open and closed
 * text, checking which panels stay enabled, the device mode and how often each callback runs.
 */
using CANDeviceSelector;
using CANDeviceSelector.CanBusSocket;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using CubPackage = CANDeviceSelector.CanBusSocket.UserControlCanCubFD.CanPackage;
using DonglePackage = CANDeviceSelector.CanBusSocket.UserControlCanDongle.CanPackage;

namespace Tests
{
    /// <summary>
    /// The adapters' frame codecs as the controls use them, and the device selector's locking.
    /// </summary>
    public class CodecTests
    {
        /// <summary>
        /// Runs the action on a socat pair of pseudo-terminals: the adapter side's path, and the
        /// device side open for reading and writing.
        /// </summary>
        private static void PtyPair(Action<string, FileStream> action)
        {
            string dir = Path.Combine(Path.GetTempPath(), "pair-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + dir + "/a pty,raw,echo=0,link=" + dir + "/b") { UseShellExecute = false });
            try
            {
                // Waits up to 5 seconds, 50 times 100 ms, for socat to create the device-side link
                // before opening it.
                for (int i = 0; i < 50 && !File.Exists(dir + "/b"); i++) Thread.Sleep(100);
                CAN.LogCAN = new Log("Dongle", dir);
                using (var device = new FileStream(dir + "/b", FileMode.Open, FileAccess.ReadWrite))
                {
                    action(dir + "/a", device);
                }
                CAN.LogCAN.close();
            }
            finally
            {
                socat.Kill();
                socat.WaitForExit();
            }
        }

        [Fact]
        public void DonglePackage_ChecksumIdAndData_AndABadChecksumIsWrongFormat()
        {
            // The frame starts AA 55, carries the ID low byte first from byte 5 (0x12345771 gives
            // 71 57 34 12), then the length and the eight data bytes, and ends at byte 19 with the
            // low byte of the sum of bytes 2 to 18.
            byte[] frame = new DonglePackage(0x12345771, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }).GetTxFormat();
            Assert.Equal(new byte[] { 0xAA, 0x55 }, frame.Take(2));
            Assert.Equal(new byte[] { 0x71, 0x57, 0x34, 0x12, 8, 1, 2, 3, 4, 5, 6, 7, 8 }, frame.Skip(5).Take(13));
            Assert.Equal((byte)frame.Skip(2).Take(17).Sum(b => b), frame[19]);

            var parsed = new DonglePackage(frame);
            Assert.Equal(UserControlCanDongle.State.CanMsg, parsed.CanState);
            // Only the low 16 bits of the ID come back: 0x12345771 parses as 0x5771.
            Assert.Equal(0x5771, parsed.CanId);
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, parsed.Data);

            frame[19]++;
            Assert.Equal(UserControlCanDongle.State.WrongFormat, new DonglePackage(frame).CanState);
        }

        [Fact]
        public void DongleFilterCommands_CarryTheIdsLowByteFirstWithAChecksum()
        {
            PtyPair((port, device) =>
            {
                var client = new UserControlCanDongle.SerialClient();
                Assert.True(client.OpenSerialPort(port, 1228800));
                // Two IDs go out as one command; eleven are refused and send nothing, since the 18
                // bytes read hold just the two-ID command and the clearing one sent for null.
                Assert.True(client.SettingCustomRxId(new uint[] { 0x12345678, 0x771 }));
                Assert.False(client.SettingCustomRxId(new uint[11]));
                Assert.True(client.SettingCustomRxId(null));
                byte[] sent = new byte[18];
                for (int got = 0; got < sent.Length;) got += device.Read(sent, got, sent.Length - got);
                // Each command's last byte is the low byte of the sum after AA 55:
                // 0x10+0x02+0x78+0x56+0x34+0x12+0x71+0x07 is 0x19E, giving 0x9E, and 0x10+0x00
                // gives 0x10.
                Assert.Equal(new byte[] { 0xAA, 0x55, 0x10, 0x02, 0x78, 0x56, 0x34, 0x12, 0x71, 0x07, 0x00, 0x00, 0x9E,
                                          0xAA, 0x55, 0x10, 0x00, 0x10 }, sent);
                client.CloseSerialPort();
            });
        }

        [Fact]
        public void CubReceive_AfterResyncingOnTheHeader_WaitsForTheWholeFrame()
        {
            var frames = new System.Collections.Generic.List<byte[]>();
            // The facade's process hook receives each decoded CUB frame; this one records the data
            // and returns false.
            CAN.process = (id, data) => { frames.Add(data); return false; };
            PtyPair((port, device) =>
            {
                var client = new UserControlCanCubFD.SerialClient();
                Assert.True(client.OpenSerialPort(port, 1228800));
                byte[] frame = { 0xAA, 0x55, 0x02, 0x01, 0x71, 0x07, 0, 0, 8, 1, 2, 3, 4, 5, 6, 7, 8, 0, 0 };
                // Four stray bytes and the frame's first 15 make the 19 the loop waits for; the
                // last 4 follow later.
                device.Write(new byte[4].Concat(frame.Take(15)).ToArray(), 0, 19);
                device.Flush();
                // The pause lets the first 19 bytes arrive alone, so the receiver has to drop the
                // four zeros and then wait for the frame's last four bytes.
                Thread.Sleep(300);
                device.Write(frame, 15, 4);
                device.Flush();
                for (int i = 0; i < 20 && frames.Count == 0; i++) Thread.Sleep(100);
                client.CloseSerialPort();
            });
            // Exactly one frame comes out, with its eight data bytes intact.
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, Assert.Single(frames));
        }

        [Fact]
        public void CubPackage_Crc16AndIdDataLayout()
        {
            new UserControlCanCubFD();
            byte[] check = System.Text.Encoding.ASCII.GetBytes("123456789\0\0");
            // Both calls hand CalChecksum a buffer ending in the two checksum bytes: here two
            // zeros after the nine check digits, below the finished frame, whose last two bytes
            // must equal the result.
            Assert.Equal(new byte[] { 0x4B, 0x37 }, CubPackage.CalChecksum(check));

            // The extended ID 0x18DAF110 is laid out low byte first from byte 4 as 10 F1 DA 18,
            // followed by the length 3 and the data.
            byte[] frame = new CubPackage("Extended", 0x18DAF110, new byte[] { 1, 2, 3 }).GetTxFormat();
            Assert.Equal(new byte[] { 0xAA, 0x55, 0x02, 0x02, 0x10, 0xF1, 0xDA, 0x18, 3, 1, 2, 3 }, frame.Take(12));
            Assert.Equal(CubPackage.CalChecksum(frame), frame.Skip(17));

            var parsed = new CubPackage(frame);
            Assert.Equal(0x18DAF110u, parsed.CanId);
            Assert.Equal(new byte[] { 1, 2, 3 }, parsed.Data);
        }

        [Fact]
        public void DeviceSelector_AnOpenAdapterLocksTheOtherTabs_ClosingUnlocksAndDisconnects()
        {
            int connects = 0, disconnects = 0;
            Rig.ResetGlobals();
            var selector = new UserControlCanDeviceSelector(() => ++connects > 0, () => ++disconnects > 0, Fm_CanBus.process);
            Func<string, bool> enabled = name => selector.Controls.Find(name, true)[0].Enabled;

            // Only the button text changes here; the selector reacts to it alone, locking the
            // other two panels and calling the connect callback.
            CAN.CubControl.btnConnectCub.Text = "Close";
            Assert.Equal(CAN.UseDevice.CUB, CAN.DeviceControl);
            Assert.False(enabled("pnlDongle") || enabled("pnlPeak"));
            Assert.True(enabled("pnlCub"));
            Assert.Equal(1, connects);
            CAN.CubControl.btnConnectCub.Text = "Open";
            Assert.Equal(CAN.UseDevice.STUDY_BY, CAN.DeviceControl);
            Assert.True(enabled("pnlDongle") && enabled("pnlPeak"));
            Assert.Equal(1, disconnects);

            CAN.PeakControl.btnConnectPeak.Text = "Disconnect";
            Assert.Equal(CAN.UseDevice.PEAK, CAN.DeviceControl);
            Assert.False(enabled("pnlDongle") || enabled("pnlCub"));
            CAN.PeakControl.btnConnectPeak.Text = "Connect";
            Assert.True(enabled("pnlDongle") && enabled("pnlCub"));

            CAN.DongleControl.btnConnectDongle.Text = "Close";
            Assert.Equal(CAN.UseDevice.DONGLE, CAN.DeviceControl);
            Assert.False(enabled("pnlPeak") || enabled("pnlCub"));
            CAN.DongleControl.btnConnectDongle.Text = "Open";
            Assert.Equal(3, disconnects);

            Func<uint, byte[], bool> other = (id, data) => true;
            int laterDisconnects = 0;
            // setProcess swaps the disconnect callback and CAN.process; later closes reach only
            // the new callback, so the first count stays 3.
            selector.setProcess(() => ++laterDisconnects > 0, other);
            Assert.Same(other, CAN.process);
            CAN.CubControl.btnConnectCub.Text = "Close";
            CAN.CubControl.btnConnectCub.Text = "Open";
            Assert.Equal(1, laterDisconnects);
            Assert.Equal(3, disconnects);
        }
    }
}
