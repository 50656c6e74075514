/*
 * A single port picker covering every adapter kind. It lists the keys of CAN.AllDeviceComPortList,
 * followed by a refresh entry that triggers a rescan. The button caption stores the connection
 * state, and the panel behind the button turns light green while a port is open and red otherwise.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CANDeviceSelector.CanBusSocket
{
    /// <summary>
    /// One list of every adapter's ports. Open and Close go through CAN.open and CAN.close, which
    /// pick the adapter kind from CAN.AllDeviceComPortList.
    /// </summary>
    public partial class UserControlCanGroupDeviceSelector : UserControl
    {
        public UserControlCanGroupDeviceSelector()
        {
            InitializeComponent();
            // The list is filled once here. After that it is rebuilt only when the refresh entry
            // is chosen.
            InitComport();
        }

        private void InitComport()
        {
            // Clearing before CAN.InitComport means the list is rebuilt from the rescanned
            // CAN.AllDeviceComPortList instead of being appended to.
            cbComPort.Items.Clear();
            CAN.InitComport();
            // The rescan empties the adapter tabs' selections; each takes its first port again, as
            // it does when it is created.
            foreach (ComboBox _cbComPort in new ComboBox[] { CAN.DongleControl.cbComPort, CAN.PeakControl?.cbComPort, CAN.CubControl.cbComPort })
            {
                // The null check covers a missing PeakControl. A tab whose list stayed empty keeps
                // SelectedIndex at -1.
                if (_cbComPort != null && _cbComPort.SelectedIndex == -1 && _cbComPort.Items.Count > 0)
                {
                    _cbComPort.SelectedIndex = 0;
                }
            }
            foreach (string port in CAN.AllDeviceComPortList.Keys)
            {
                cbComPort.Items.Add(port);
            }
            // Added after the ports, so the refresh entry is always the last item.
            cbComPort.Items.Add(CAN.sComPortRefresh);
        }

        private void cbComPort_TextChanged(object sender, EventArgs e)
        {
            if (cbComPort.Text == CAN.sComPortRefresh)
            {
                InitComport();
                // The loop breaks at once, so only the first item is selected.
                foreach (var com in cbComPort.Items)
                {
                    cbComPort.SelectedItem = com.ToString();
                    break;
                }
            }
        }

        private void btnConnect_Click(object sender, EventArgs e)
        {
            // A caption of "Open" means no port is open yet.
            if (btnConnect.Text == "Open")
            {
                // A typed name that is not a key of CAN.AllDeviceComPortList is refused before
                // CAN.open is tried.
                if (!CAN.AllDeviceComPortList.ContainsKey(cbComPort.Text))
                {
                    MessageBox.Show(this, "通訊埠無法開啟", "序列埠錯誤", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    pSwitchStatus.BackColor = Color.Red;
                    return;
                }
                if (CAN.open(cbComPort.Text))
                {
                    pSwitchStatus.BackColor = Color.LightGreen;
                    // The port list is locked while the port is open, so the selection cannot
                    // change under the open connection.
                    cbComPort.Enabled = false;
                    btnConnect.Text = "Close";
                }
                else
                {
                    pSwitchStatus.BackColor = Color.Red;
                }
            }
            else
            {
                // Closing needs no port name, because CAN.close takes none.
                CAN.close();
                pSwitchStatus.BackColor = Color.Red;
                cbComPort.Enabled = true;
                btnConnect.Text = "Open";
            }
        }
    }
}
