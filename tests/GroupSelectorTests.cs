/*
 * Exercises the group row that Fm_CanBus hosts in pnlGroupDevice, driving its cbComPort and
 * btnConnect as a user would and checking the shared CAN state and the adapter panels after each
 * click. The round trip routes a StandIn port through the group row to the cub adapter. The
 * listing test feeds a device caption through Rig.WithDevices. The last test checks that opening
 * with no port listed shows a dialog and changes nothing.
 */
using CANDeviceSelector;
using CANDeviceSelector.CanBusSocket;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The group row of Fm_CanBus, opening and closing through CAN.open and CAN.close.
    /// </summary>
    public class GroupSelectorTests
    {
        private static Control Group(Fm_CanBus form)
        {
            // The group selector is the first child of pnlGroupDevice; the tests search inside it
            // so they get its own cbComPort and btnConnect rather than the adapter tabs' boxes.
            return form.Controls.Find("pnlGroupDevice", true)[0].Controls[0];
        }

        [Fact]
        public void OpenAndClose_RoundTripOnTheCubStandIn_LocksTheOtherTabs()
        {
            Rig.ResetGlobals();
            using (var standIn = new StandIn("cub", Rig.Radars))
            using (var form = new Fm_CanBus())
            {
                form.Show();
                var group = Group(form);
                var cbComPort = (ComboBox)group.Controls.Find("cbComPort", true)[0];
                var btnConnect = (Button)group.Controls.Find("btnConnect", true)[0];
                // The port is listed in the cub tab's box and mapped to CUB before the group box
                // lists it, so that opening from the group row can resolve which adapter owns the
                // port.
                CAN.CubControl.cbComPort.Items.Add(standIn.Port);
                CAN.AllDeviceComPortList[standIn.Port] = CAN.UseDevice.CUB;
                // Inserting at index 0 keeps the port ahead of any entries already in the box, so
                // SelectedIndex 0 picks it.
                cbComPort.Items.Insert(0, standIn.Port);
                cbComPort.SelectedIndex = 0;

                btnConnect.PerformClick();
                Assert.Equal("Close", btnConnect.Text);
                Assert.Equal(CAN.UseDevice.CUB, CAN.DeviceControl);
                Assert.Equal("Close", CAN.CubControl.btnConnectCub.Text);
                Assert.False(form.Controls.Find("pnlDongle", true)[0].Enabled);
                Assert.False(form.Controls.Find("pnlPeak", true)[0].Enabled);

                // A second click on the same button closes the port, so its text works as the
                // open/closed state.
                btnConnect.PerformClick();
                Assert.Equal("Open", btnConnect.Text);
                Assert.Equal(CAN.UseDevice.STUDY_BY, CAN.DeviceControl);
                Assert.Equal("Open", CAN.CubControl.btnConnectCub.Text);
                Assert.True(form.Controls.Find("pnlDongle", true)[0].Enabled);
            }
        }

        [Fact]
        public void GroupRow_ListsEveryAdaptersPorts_AndTheTabsKeepTheirFirstPort()
        {
            Rig.ResetGlobals();
            Rig.WithDevices("USB Serial Device (COM3) (/dev/ttyS0)\n", () =>
            {
                using (var form = new Fm_CanBus())
                {
                    var cbComPort = (ComboBox)Group(form).Controls.Find("cbComPort", true)[0];
                    Assert.Equal(new object[] { "/dev/ttyS0", "Refresh" }, cbComPort.Items.Cast<object>());
                    Assert.Equal(CAN.UseDevice.CUB, CAN.AllDeviceComPortList["/dev/ttyS0"]);
                    Assert.Equal("/dev/ttyS0", CAN.CubControl.cbComPort.SelectedItem);
                }
            });
        }

        [Fact]
        public void Open_WithNothingListed_ShowsTheMessageAndStaysOpen()
        {
            Rig.ResetGlobals();
            using (var form = new Fm_CanBus())
            {
                form.Show();
                var btnConnect = (Button)Group(form).Controls.Find("btnConnect", true)[0];
                // With no port in the box, the click raises a modal dialog, which CloseDialog
                // shuts and whose caption it returns.
                Assert.Equal("序列埠錯誤", StandIn.CloseDialog(btnConnect.PerformClick));
                Assert.Equal("Open", btnConnect.Text);
                Assert.Equal(CAN.UseDevice.STUDY_BY, CAN.DeviceControl);
            }
        }
    }
}
