/*
 * Builds each program's windows as they start and checks their layout, the shipped APP file and
 * the WMI port listing. Fm_CanBus and FormMain are checked for their adapter tabs and the group
 * selector. UserControlAdaptation reads radar versions, first with no adapter open, then through a
 * cub opened on StandIn. Rig.WithDevices supplies the captions the cub box lists.
 */
using CANDeviceSelector;
using CANDeviceSelector.CanBusSocket;
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using ZenroTec;
using ZenroTec.CanBusSocket;

namespace Tests
{
    /// <summary>
    /// Each program's window as its Main creates it, the shipped APP file, and the WMI listing.
    /// </summary>
    public class StartTests
    {
        /// <summary>
        /// Rig.Root is four directories above the test binaries, where the ZenroTec folder with the
        /// shipped APP file lives.
        /// </summary>
        public static readonly string AppFile = Path.Combine(Rig.Root, "ZenroTec", "APP", "JBPCO(一體式).cubapp");

        [Fact]
        public void FmCanBus_HasThreeAdapterTabsAndTheGroupSelector()
        {
            Rig.ResetGlobals();
            using (var form = new Fm_CanBus())
            {
                var tabs = (TabControl)form.Controls.Find("tbcUsbConturl", true)[0];
                Assert.Equal(new[] { "Usb Dongle", "PEAK", "Cub-FD" }, tabs.TabPages.Cast<TabPage>().Select(t => t.Text));
                Assert.IsType<UserControlCanGroupDeviceSelector>(form.Controls.Find("pnlGroupDevice", true)[0].Controls[0]);
                // The dongle's connect button starts disabled.
                Assert.False(CAN.DongleControl.btnConnectDongle.Enabled);
            }
        }

        [Fact]
        public void FormMain_WithTheShippedAppFile_ListsItsDefinesBesideTheSelector()
        {
            Rig.ResetGlobals();
            // FormMain reads MainDirPath while it is being built, so it must be set before the
            // constructor runs.
            FormMain.MainDirPath = Path.Combine(Rig.Root, "ZenroTec");
            using (var form = new FormMain())
            {
                var grid = (DataGridView)form.Controls.Find("dgvDefine", true)[0];
                Assert.Equal(new[] { "InstallAngle|Install Angle", "InstallHeight|Install Height" },
                    grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[0].Value + "|" + r.Cells[1].Value));
                // The grid row is the same object that Database holds for the define, not a copy.
                Assert.Same(Database.DictionaryList["InstallAngle"].Row, grid.Rows[0]);
                Assert.Single(form.Controls.Find("tbcUsbConturl", true));
            }
        }

        [Fact]
        public void ReadAllRadarVersion_IsEmptyWithNoAdapter_AndReadsEveryRadarThroughTheStandIn()
        {
            Rig.ResetGlobals();
            var adaptation = new UserControlAdaptation(AppFile, null);
            // With no adapter open, the read returns no versions rather than failing.
            Assert.Empty(adaptation.readAllRadarVersion());
            using (var standIn = new StandIn("cub", Rig.Radars))
            {
                Assert.True(Rig.Open(CAN.CubControl.cbComPort, standIn.Port, CAN.UseDevice.CUB));
                var versions = adaptation.readAllRadarVersion();
                CAN.close();
                // Sorting by radar key makes the check independent of the order in which replies
                // arrive.
                Assert.Equal(new[] { "1=V1.2.3", "3=V2.0.1" }, versions.OrderBy(v => v.Key).Select(v => v.Key + "=" + v.Value));
            }
        }

        [Fact]
        public void CubFD_ListsThePortAWmiCaptionNames_AndNothingWithAnEmptyList()
        {
            Rig.WithDevices("USB Serial Device (COM3) (/dev/ttyS0)\n", () =>
                Assert.Equal(new object[] { "/dev/ttyS0", "Refresh" }, new UserControlCanCubFD().cbComPort.Items.Cast<object>()));
            // An empty listing leaves the box with no items, not even Refresh.
            Rig.WithDevices("", () => Assert.Empty(new UserControlCanCubFD().cbComPort.Items));
        }
    }
}
