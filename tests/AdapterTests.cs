using CANDeviceSelector;
using CANDeviceSelector.CanBusSocket;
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
            Assert.Equal(new[] { "V1.2.3", "V2.0.1" }, GlobalVar.BroadcastReceive.Values
                .OrderBy(b => b[1]).Select(b => System.Text.Encoding.ASCII.GetString(b, 2, 6).TrimEnd('\0')));
            Assert.Equal("V1.2.3", CAN.CANConsole(0x761, 0x771, "ver"));

            Assert.True(CAN.setFilterIDList(new uint[] { 0x773 }));
            CAN.Broadcast(new byte[8] { 0x06, 0, 0, 0, 0, 0, 0, 0 });
            Assert.Empty(GlobalVar.BroadcastReceive);
            Assert.Equal("V2.0.1", CAN.CANConsole(0x763, 0x773, "ver"));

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
                CAN.CubControl.cbComPort.Items.Add(standIn.Port);
                CAN.AllDeviceComPortList[standIn.Port] = CAN.UseDevice.CUB;
                Assert.True(selector.connect(standIn.Port));
                Assert.Equal(CAN.UseDevice.CUB, CAN.DeviceControl);
                Assert.Equal("Close", CAN.CubControl.btnConnectCub.Text);
                CheckBus();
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
                cbFrameType.SelectedIndex = 1;
                cbFrameType.SelectedIndex = 0;
                CheckBus();
                CAN.close();
                Assert.Equal(CAN.UseDevice.STUDY_BY, CAN.DeviceControl);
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

        [Fact]
        public void Peak_ConnectWithNoChannelListed_ShowsMessageAndFails()
        {
            Rig.Selector();
            Assert.Empty(CAN.PeakControl.cbComPort.Items);
            bool connected = true;
            Assert.Equal("序列埠錯誤", StandIn.CloseDialog(() => connected = CAN.PeakControl.connect()));
            Assert.False(connected);
            Assert.Equal("Connect", CAN.PeakControl.btnConnectPeak.Text);
            Assert.Equal(CAN.UseDevice.STUDY_BY, CAN.DeviceControl);
        }
    }
}
