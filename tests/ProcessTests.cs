/*
 * Feeds eight-byte frames to Fm_CanBus.process and reads back the GlobalVar and CAN fields it
 * updates, and also tests three GlobalVar helpers. Most tests start from Rig.ResetGlobals, so the
 * channel is empty and the programming IDs are 0x70 and 0x71. Because ResetGlobals leaves
 * FrameNumber as it was, a later assertion can show that a frame did not change it. One test opens
 * the cub through StandIn to see a request answered by the radar.
 */
using CANDeviceSelector;
using CANDeviceSelector.CanBusSocket;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Fm_CanBus.process, the frame handler that fills GlobalVar, and the GlobalVar helpers.
    /// </summary>
    public class ProcessTests
    {
        private static byte[] Frame(params byte[] head)
        {
            // Frames are padded with zeros to eight bytes, so tests only give the leading bytes
            // that matter.
            byte[] data = new byte[8];
            head.CopyTo(data, 0);
            return data;
        }

        [Fact]
        public void Channel_IsLatchedByTheFirstProgrammingReply_AndKeptAfter()
        {
            Rig.ResetGlobals();
            Fm_CanBus.process(0x81, Frame(0));
            // The first reply on 0x81 latches PCAN with IDs 0x80 and 0x81; the later 0x71 reply
            // does not change them.
            Fm_CanBus.process(0x71, Frame(0));
            Assert.Equal("PCAN", GlobalVar.CanBusChannel);
            Assert.Equal(0x80, GlobalVar.RequestProgID);
            Assert.Equal(0x81, GlobalVar.ResponseProgID);

            Rig.ResetGlobals();
            Fm_CanBus.process(0x71, Frame(0));
            Assert.Equal("HCAN", GlobalVar.CanBusChannel);
            Assert.Equal(0x70, GlobalVar.RequestProgID);
        }

        [Fact]
        public void ControllerFrame_SetsFrameNumberAndConfiguration_UnlessByte2TopBitsAreSet()
        {
            Rig.ResetGlobals();
            Fm_CanBus.process(0x08, Frame(0x12, 0x34, 0x1F, 0, 0xAB, 0xCD));
            // Bytes 0 and 1 form the frame number big-endian: 0x1234 = 4660; bytes 4 and 5 give
            // the configuration 0xABCD.
            Assert.Equal("4660", GlobalVar.FrameNumber);
            Assert.Equal(0xABCD, GlobalVar.RadarSystemConfiguration);
            Assert.Equal("Controller", GlobalVar.RadarMode);

            // A byte 2 of 0x20, unlike the 0x1F above, leaves the frame number and configuration
            // from the previous frame in place.
            Fm_CanBus.process(0x08, Frame(0x00, 0x01, 0x20, 0, 0x11, 0x22));
            Assert.Equal("4660", GlobalVar.FrameNumber);
            Assert.Equal(0xABCD, GlobalVar.RadarSystemConfiguration);
        }

        [Fact]
        public void ProgrammingReplies_StoreBroadcastsInArrivalOrder_AndAppendParameterText()
        {
            Rig.ResetGlobals();
            GlobalVar.AllParamStr = "";
            Fm_CanBus.process(0x71, Frame(0x46, 3, (byte)'B'));
            Fm_CanBus.process(0x71, Frame(0x46, 1, (byte)'A'));
            // Keys follow arrival order, 0 then 1, even though byte 1 of the frames reads 3 then
            // 1.
            Assert.Equal(new[] { 0, 1 }, GlobalVar.BroadcastReceive.Keys);
            Assert.Equal(3, GlobalVar.BroadcastReceive[0][1]);
            Assert.Equal(1, GlobalVar.BroadcastReceive[1][1]);

            Fm_CanBus.process(0x71, Frame(0xD4, 0, (byte)'A', (byte)'B', (byte)'C', (byte)'D', (byte)'E', (byte)'F'));
            // The first 0x71 reply latched HCAN with response ID 0x71, so this 0xD4 on 0x81 adds
            // nothing and the text stays at the six characters from 0x71.
            Fm_CanBus.process(0x81, Frame(0xD4, 0, (byte)'X'));
            Assert.Equal("ABCDEF", GlobalVar.AllParamStr);
        }

        [Fact]
        public void ParameterReply_WithByte1_0x1F_SendsThe0x94RequestThatTheRadarAnswers()
        {
            using (var standIn = new StandIn("cub", "1=V1.2.3"))
            {
                Rig.Selector();
                Assert.True(Rig.Open(CAN.CubControl.cbComPort, standIn.Port, CAN.UseDevice.CUB));
                GlobalVar.AllParamStr = "";
                Fm_CanBus.process(0x71, Frame(0xD4, 0x1F, (byte)'A', (byte)'B', (byte)'C', (byte)'D', (byte)'E', (byte)'F'));
                // Polls for up to five seconds until the six frame characters plus the radar's
                // six-character answer have arrived.
                for (int i = 0; i < 50 && GlobalVar.AllParamStr.Length < 12; i++) Thread.Sleep(100);
                CAN.close();
                Assert.Equal("ABCDEFV1.2.3", GlobalVar.AllParamStr);
            }
        }

        [Fact]
        public void HcanIds_OverrideTheChannel_TsdmFramesSetPcanOnlyWhenNoChannelIsKnown()
        {
            Rig.ResetGlobals();
            Fm_CanBus.process(0x81, Frame(0));
            // After 0x81 latched PCAN, a frame on 0x3F still switches the channel to HCAN.
            Fm_CanBus.process(0x3F, Frame(0));
            Assert.Equal("HCAN", GlobalVar.CanBusChannel);

            Rig.ResetGlobals();
            Fm_CanBus.process(0x50, Frame(0x62, 0, 0, 0x01, 0x02));
            // Bytes 3 and 4 give the frame number: 0x0102 = 258.
            Assert.Equal("258", GlobalVar.FrameNumber);
            Assert.Equal("TSDM", GlobalVar.RadarMode);
            Assert.Equal("PCAN", GlobalVar.CanBusChannel);

            Rig.ResetGlobals();
            GlobalVar.CanBusChannel = "HCAN";
            Fm_CanBus.process(0x56, Frame(0x00, 0, 0, 0x09, 0x09));
            Assert.Equal("HCAN", GlobalVar.CanBusChannel);
            // The 0x56 frame with byte 0 of 0x00 neither replaced the known channel nor set the
            // frame number, which keeps 258 from the previous frame.
            Assert.Equal("258", GlobalVar.FrameNumber);
        }

        [Fact]
        public void ConsoleText_GoesToANonEmptyYawRateBuffer_ElseToTheConsole()
        {
            CAN.YawRateCailbrationStrBuf.Remove(1905);
            CAN.CANConsoleStrBuf[1905] = "";
            // The NUL padding is dropped, so only the visible characters are stored.
            Fm_CanBus.process(1905, Encoding.ASCII.GetBytes("ab\0\0\0\0\0\0"));
            Assert.Equal("ab", CAN.CANConsoleStrBuf[1905]);

            CAN.YawRateCailbrationStrBuf[1911] = "x";
            CAN.CANConsoleStrBuf[1911] = "";
            Fm_CanBus.process(1911, Encoding.ASCII.GetBytes("cd\0\0\0\0\0\0"));
            // A non-empty yaw-rate buffer takes the text, and the console buffer for that ID stays
            // empty.
            Assert.Equal("xcd", CAN.YawRateCailbrationStrBuf[1911]);
            Assert.Equal("", CAN.CANConsoleStrBuf[1911]);

            CAN.CANConsoleStrBuf[1904] = "";
            Fm_CanBus.process(1904, Encoding.ASCII.GetBytes("ef\0\0\0\0\0\0"));
            // A frame on 1904 leaves its console buffer unchanged.
            Assert.Equal("", CAN.CANConsoleStrBuf[1904]);
        }

        [Fact]
        public void GlobalVarHelpers_MainPathIdArrayAndFilterList()
        {
            string main = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "mainpath-" + System.Guid.NewGuid().ToString("N"));
            GlobalVar.MainDirPath = main;
            Assert.Equal("", GlobalVar.getMainPath("", "f.txt"));
            // An empty subdirectory returns an empty string without creating the main directory.
            Assert.False(System.IO.Directory.Exists(main));
            Assert.Equal(System.IO.Path.Combine(main, "sub", "f.txt"), GlobalVar.getMainPath("sub", "f.txt"));
            Assert.True(System.IO.Directory.Exists(System.IO.Path.Combine(main, "sub")));
            System.IO.Directory.Delete(main, true);

            Assert.Equal(Enumerable.Range(0x70, 16).Select(i => (uint)i), GlobalVar.getIDArray(0x70));
            // getIDArray returns 16 consecutive IDs from the base, and the sequence wraps past
            // 0xFFFFFFFF to 0 and 1.
            Assert.Equal(new uint[] { 0xFFFFFFFF, 0, 1 }, GlobalVar.getIDArray(0xFFFFFFFF).Take(3));
            Assert.Equal(new uint[] { 0x31, 0x32, 0x23, 0x36 }, GlobalVar.getFilterResponseIDList());
        }
    }
}
