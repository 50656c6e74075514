/*
 * Hosts the dongle, PEAK and Cub adapter panels on tabs and routes their connection requests
 * through the shared CAN members. The constructor stores the caller's callbacks in CAN, creates
 * each device control, and hooks its connect button's TextChanged event to one handler. When a
 * button's text changes, the handler decides between open and close. While one device is open it
 * disables the other panels, and it sets CAN.DeviceControl before calling connect. On close it
 * calls disconnect first and then resets DeviceControl to STUDY_BY. The PEAK control is only built
 * when LogMode is not APP.
 */
using System;

using System.Windows.Forms;

namespace CANDeviceSelector.CanBusSocket
{
    public partial class UserControlCanDeviceSelector : UserControl
    {
        /// <summary>
        /// The three callbacks replace whatever CAN held. DeviceControl starts at STUDY_BY, the
        /// same value every close path in the handler restores.
        /// </summary>
        public UserControlCanDeviceSelector(Func<bool> connect, Func<bool> disconnect, Func<uint, byte[], bool> process)
        {
            InitializeComponent();
            //-------------------------------------------------------
            CAN.connect = connect;
            CAN.disconnect = disconnect;
            CAN.process = process;
            //-------------------------------------------------------
            CAN.DeviceControl = CAN.UseDevice.STUDY_BY;
            //-------------------------------------------------------
            // Dongle
            //-------------------------------------------------------
            CAN.DongleControl = new UserControlCanDongle();
            // All three connect buttons share one TextChanged handler, which tells them apart by
            // the button's Name.
            CAN.DongleControl.btnConnectDongle.TextChanged += new EventHandler(this.btnSwitchConnect_TextChanged);
            pnlDongle.Controls.Add(CAN.DongleControl);
            //-------------------------------------------------------
            // Peak : processtype : log 全部顯示, app : 不顯示
            //-------------------------------------------------------
            if (CAN.LogMode != CAN._LOG_MODE_.APP)
            {
                // In APP log mode no PEAK control is created or subscribed. The handler tests
                // LogMode before touching PeakControl for this reason.
                CAN.PeakControl = new UserControlCanPeakFD();
                CAN.PeakControl.btnConnectPeak.TextChanged += new EventHandler(this.btnSwitchConnect_TextChanged);
                pnlPeak.Controls.Add(CAN.PeakControl);
            }
            //-------------------------------------------------------
            // cub
            //-------------------------------------------------------
            CAN.CubControl = new UserControlCanCubFD();
            CAN.CubControl.btnConnectCub.TextChanged += new EventHandler(this.btnSwitchConnect_TextChanged);
            pnlCub.Controls.Add(CAN.CubControl);
            //-------------------------------------------------------
        }
        //-------------------------------------------------------
        // 解構
        //-------------------------------------------------------
        protected override void OnHandleDestroyed(EventArgs e)
        {
            // All panels are re-enabled because one may have been locked while another device was
            // open. After that, CAN.close runs.
            pnlDongle.Enabled = true;
            pnlPeak.Enabled = true;
            pnlCub.Enabled = true;
            //-------------------------------------------------------
            CAN.close();
            //-------------------------------------------------------
            base.OnHandleDestroyed(e);
        }
        //-------------------------------------------------------
        // 連線與關閉
        //-------------------------------------------------------
        public bool connect(string _ComPort)
        {
            // The port name is handed to CAN.open. The result is whatever it returns.
            return CAN.open(_ComPort);
        }
        public void disconnect(string _ComPort)
        {
            // The port argument is ignored. This closes CAN in the same way handle destruction
            // does.
            CAN.close();
        }
        //-------------------------------------------------------
        // process 可以後來在傳遞
        //-------------------------------------------------------
        public void setProcess(Func<bool> disconnect, Func<uint, byte[], bool> process)
        {
            // Only disconnect and process are replaced. The connect callback keeps the value given
            // to the constructor.
            CAN.disconnect = disconnect;
            CAN.process = process;
        }
        //-------------------------------------------------------
        // 請求連線
        //-------------------------------------------------------
        private void btnSwitchConnect_TextChanged(object sender, EventArgs e)
        {
            // The cast holds because only the three connect buttons are subscribed to this
            // handler.
            Button btnRequset = (Button)sender;
            //------------------------------------------
            if (btnRequset.Name == CAN.DongleControl.btnConnectDongle.Name)
            {
                // Text "Open" means the dongle is now closed, so the other panels are freed and
                // disconnect runs. Any other text means it just opened, so the other two panels
                // are locked, DONGLE is set, and connect is called after that.
                if (CAN.DongleControl.btnConnectDongle.Text == "Open")
                {
                    pnlPeak.Enabled = true;
                    pnlCub.Enabled = true;
                    //---------------------
                    CAN.disconnect();
                    CAN.DeviceControl = CAN.UseDevice.STUDY_BY;
                }
                else
                {
                    pnlPeak.Enabled = false;
                    pnlCub.Enabled = false;
                    //---------------------
                    CAN.DeviceControl = CAN.UseDevice.DONGLE;
                    CAN.connect();
                }
            }
            //------------------------------------------
            else if (btnRequset.Name == CAN.CubControl.btnConnectCub.Name)
            {
                // Same rule as the dongle: "Open" leads to disconnect and STUDY_BY. Any other text
                // locks dongle and PEAK and connects as CUB.
                if (CAN.CubControl.btnConnectCub.Text == "Open")
                {
                    pnlDongle.Enabled = true;
                    pnlPeak.Enabled = true;
                    //--------------------
                    CAN.disconnect();
                    CAN.DeviceControl = CAN.UseDevice.STUDY_BY;
                }
                else
                {
                    pnlDongle.Enabled = false;
                    pnlPeak.Enabled = false;
                    //-------------------
                    CAN.DeviceControl = CAN.UseDevice.CUB;
                    CAN.connect();
                }
            }
            //------------------------------------------
            // PEAK (有兩種名稱 : peak-fd, PeakSpecial)
            //------------------------------------------
            if (CAN.LogMode != CAN._LOG_MODE_.APP && btnRequset.Name == CAN.PeakControl.btnConnectPeak.Name)
            {
                // PEAK uses a substring test instead of an exact match. Text without "Disconnect"
                // counts as closed. Text containing "Disconnect" counts as open and selects PEAK.
                // Because && short-circuits, PeakControl is never dereferenced in APP mode.
                if (CAN.PeakControl.btnConnectPeak.Text.IndexOf("Disconnect") == -1)
                {
                    pnlDongle.Enabled = true;
                    pnlCub.Enabled = true;
                    //---------------------
                    CAN.disconnect();
                    CAN.DeviceControl = CAN.UseDevice.STUDY_BY;
                }
                else
                {
                    pnlDongle.Enabled = false;
                    pnlCub.Enabled = false;
                    //---------------------
                    CAN.DeviceControl = CAN.UseDevice.PEAK;
                    CAN.connect();
                }
            }
            //------------------------------------------

        }
    }
}
