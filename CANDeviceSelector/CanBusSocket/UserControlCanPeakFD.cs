/*
 * Drives a PCAN USB channel through PCAN-Basic. It lists the available channels and opens one at
 * the chosen bit rate. It then runs a background thread that reads each frame, logs it to
 * CAN.LogCAN, keeps its data in ReceiveDataBuf by CAN ID and hands it to CAN.process. sendRequest
 * writes one standard frame. The ReceiveData overloads poll ReceiveDataBuf under its lock for up
 * to 5000 ms, guided by the bSerialReceiving flag the reader sets. Sending, receiving, filtering
 * and disconnect all use _channel, which only a successful connect sets.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Peak.Can.Basic;
using TPCANHandle = System.UInt16;

namespace CANDeviceSelector.CanBusSocket
{
    public partial class UserControlCanPeakFD : UserControl
    {
        /// <summary>
        /// Last item of the channel list. Picking it rescans instead of naming a channel.
        /// </summary>
        const string _COMPORT_REFRESHING = "Refresh";
        //存放用option 選項與其餘數值的索引關聯
        Dictionary<string, TPCANHandle> ChannelList = new Dictionary<string, TPCANHandle>();
        /// <summary>
        /// Maps display text to a PCAN-Basic rate. connect looks up cbBitRate.Text here.
        /// </summary>
        Dictionary<string, TPCANBaudrate> BitRateList = new Dictionary<string, TPCANBaudrate>();
        /// <summary>
        /// Start times for runtimeMs, in milliseconds since local midnight, one per timer name.
        /// </summary>
        Dictionary<string, int> startSecBuf = new Dictionary<string, int>();
        TPCANHandle _channel;
        Thread serThread;
        /// <summary>
        /// Set by the reader thread when it stores a frame, and cleared by the ReceiveData
        /// overloads when they finish.
        /// </summary>
        bool bSerialReceiving = false;
        /// <summary>
        /// For each CAN ID, a map from index to data. The reader clears it before adding, so it
        /// holds only the latest frame, at index 0.
        /// </summary>
        Dictionary<uint, Dictionary<int, byte[]>> ReceiveDataBuf = new Dictionary<uint, Dictionary<int, byte[]>>();

        public UserControlCanPeakFD()
        {
            InitializeComponent();
            InitComport();
            // InitComport adds nothing, not even the refresh entry, when no channel is available,
            // so this can leave nothing selected.
            if (cbComPort.Items.Count > 0) {
                cbComPort.SelectedIndex = 0;
            }
            BitRateList.Add("125 k", TPCANBaudrate.PCAN_BAUD_125K);
            BitRateList.Add("250 k", TPCANBaudrate.PCAN_BAUD_250K);
            BitRateList.Add("500 k", TPCANBaudrate.PCAN_BAUD_500K);
            BitRateList.Add("1 M", TPCANBaudrate.PCAN_BAUD_1M);
            foreach (var key in BitRateList) {
                cbBitRate.Items.Add(key.Key);
            }
            // The default must be one of the keys added above.
            cbBitRate.Text = "500 k";
        }

        private int getMs()
        {
            DateTime now = DateTime.Now;
            // For example, 01:02:03.004 gives (3600 + 120 + 3) * 1000 + 4 = 3,723,004. The range
            // is 0 to 86,399,999.
            return (now.Hour * 3600 + now.Minute * 60 + now.Second) * 1000 + now.Millisecond;
        }

        private void removeStartSec(string _startIdx)
        {
            startSecBuf.Remove(_startIdx);
        }

        /// <summary>
        /// A named timer. The first call stores the start time and returns true. Later calls return
        /// true until more than _ms have passed; then the start is dropped and false is returned,
        /// so the next call starts a new timer.
        /// </summary>
        private bool runtimeMs(int _ms, string _startIdx)
        {
            int interval = getMs();
            if (!startSecBuf.ContainsKey(_startIdx)) {
                startSecBuf.Add(_startIdx, interval);
                return true;
            }
            // Adding one day before the modulo keeps the elapsed time right across midnight. For
            // example, start 86,399,000 and now 500 give (500 - 86,399,000 + 86,400,000) %
            // 86,400,000 = 1,500.
            if (((interval - startSecBuf[_startIdx] + 86400000) % 86400000 > _ms)) {
                startSecBuf.Remove(_startIdx);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Data 不包含 Cmd ID
        /// </summary>
        public bool sendRequest(UInt16 _RequestId, byte[] _Out)
        {
            TPCANMsg _SendCmd = new TPCANMsg();
            _SendCmd.ID = _RequestId;
            _SendCmd.MSGTYPE = TPCANMessageType.PCAN_MESSAGE_STANDARD;
            // _Out must hold at most 8 bytes, the size of DATA. Bytes past its length stay zero.
            _SendCmd.LEN = (byte)_Out.Length;
            _SendCmd.DATA = new byte[8];
            Array.Copy(_Out, _SendCmd.DATA, _Out.Length);
            if (PCANBasic.Write(_channel, ref _SendCmd) != TPCANStatus.PCAN_ERROR_OK) {
                return false;
            }
            // Only frames PCANBasic accepted are logged, with all 8 data bytes.
            CAN.LogCAN.writeByte(_SendCmd.ID, _SendCmd.DATA);
            return true;
        }

        /// <summary>
        /// 回應的資料 不包含 Cmd ID
        /// </summary>
        public byte[] ReceiveData(UInt16 _ResponseId)
        {
            // Spins under the lock, without sleeping, until a frame for _ResponseId is stored or
            // 5000 ms pass. Removing the entry on success keeps the same frame from being returned
            // twice, and removing the timer lets the next call start a fresh 5000 ms.
            while (runtimeMs(5000, "ReceiveData1")) lock (ReceiveDataBuf) {
                if (bSerialReceiving && ReceiveDataBuf.ContainsKey(_ResponseId)) {
                    int _lastIdx = ReceiveDataBuf[_ResponseId].Count - 1;
                    if (ReceiveDataBuf[_ResponseId].ContainsKey(_lastIdx)) {
                        byte[] Response = ReceiveDataBuf[_ResponseId][_lastIdx];
                        ReceiveDataBuf.Remove(_ResponseId);
                        bSerialReceiving = false;
                        removeStartSec("ReceiveData1");
                        return Response;
                    }
                }
            }
            // On timeout the caller gets an empty array, never null.
            bSerialReceiving = false;
            return new byte[] { };
        }

        /// <summary>
        /// 回應的資料 不包含 Cmd ID
        /// </summary>
        public byte[] ReceiveData(UInt16 _ResponseId, int offset, byte[] _CanCmd)
        {
            // The same wait as the one-argument overload, but the reply must also contain _CanCmd
            // starting at byte offset. A reply that does not match is thrown away and the wait
            // goes on. The reply must be at least offset + _CanCmd.Length bytes long.
            while (runtimeMs(5000, "ReceiveData2")) lock (ReceiveDataBuf) {
                if (bSerialReceiving && ReceiveDataBuf.ContainsKey(_ResponseId)) {
                    int _lastIdx = ReceiveDataBuf[_ResponseId].Count - 1;
                    if (ReceiveDataBuf[_ResponseId].ContainsKey(_lastIdx)) {
                        byte[] Response = ReceiveDataBuf[_ResponseId][_lastIdx];
                        ReceiveDataBuf.Remove(_ResponseId);
                        for (int i = 0; i < _CanCmd.Length; i++) {
                            if (Response[i + offset] != _CanCmd[i]) {
                                bSerialReceiving = false;
                                break;
                            }
                            else if (i + 1 == _CanCmd.Length) {
                                bSerialReceiving = false;
                                removeStartSec("ReceiveData2");
                                return Response;
                            }
                        }
                    }
                }
            }
            bSerialReceiving = false;
            return new byte[] { };
        }

        /// <summary>
        /// A null list opens the filter again, so every ID is received.
        /// </summary>
        public bool setFilterIDList(uint[] IDList)
        {
            uint filter = PCANBasic.PCAN_FILTER_OPEN;
            if (IDList == null) {
                return PCANBasic.SetValue(_channel, TPCANParameter.PCAN_MESSAGE_FILTER, ref filter, sizeof(uint)) == TPCANStatus.PCAN_ERROR_OK;
            }
            foreach (uint id in IDList) {
                // Each ID is added as a range of one ID. The loop stops at the first ID PCANBasic
                // refuses, and the IDs before it stay applied.
                if (PCANBasic.FilterMessages(_channel, id, id, TPCANMode.PCAN_MODE_STANDARD) != TPCANStatus.PCAN_ERROR_OK) {
                    return false;
                }
            }
            return true;
        }

        private void SerialReceiving()
        {
            TPCANMsg _msg;
            while (true) {
                // Drains every queued frame, then waits about 1 ms. The SpinUntil condition is
                // never true, so each wait runs to its full timeout.
                while (PCANBasic.Read(_channel, out _msg) == TPCANStatus.PCAN_ERROR_OK) {
                    byte[] _data = new byte[_msg.LEN];
                    // _data is cut to LEN bytes, while the log gets the full 8-byte DATA.
                    Array.Copy(_msg.DATA, _data, _msg.LEN);
                    CAN.LogCAN.writeByte(_msg.ID, _msg.DATA);
                    lock (ReceiveDataBuf) {
                        if (!ReceiveDataBuf.ContainsKey(_msg.ID)) {
                            ReceiveDataBuf.Add(_msg.ID, new Dictionary<int, byte[]>());
                        }
                        // Clearing first keeps only the latest frame for each ID, always at index
                        // 0, which is the index the ReceiveData overloads read.
                        ReceiveDataBuf[_msg.ID].Clear();
                        ReceiveDataBuf[_msg.ID].Add(ReceiveDataBuf[_msg.ID].Count, _data);
                        bSerialReceiving = true;
                    }
                    // CAN.process runs on this reader thread, outside the lock.
                    CAN.process.Invoke(_msg.ID, _data);
                }
                SpinWait.SpinUntil(() => { return false; }, 1);
            }
        }

        public bool connect()
        {
            // A channel name not in ChannelList, such as a typed one or the refresh entry, fails
            // the same way as a failed Initialize.
            if (!ChannelList.ContainsKey(cbComPort.Text)
                || PCANBasic.Initialize(ChannelList[cbComPort.Text], BitRateList[cbBitRate.Text]) != TPCANStatus.PCAN_ERROR_OK) {
                MessageBox.Show(this, "通訊埠無法開啟", "序列埠錯誤", MessageBoxButtons.OK, MessageBoxIcon.Error);
                pSwitchStatus.BackColor = Color.Red;
                return false;
            }
            // _channel is set only after Initialize has succeeded.
            _channel = ChannelList[cbComPort.Text];
            CAN.LogCAN = new Log("Peak", GlobalVar.MainDirPath);
            serThread = new Thread(SerialReceiving);
            // A background thread, so the endless reader loop does not keep the process alive.
            serThread.IsBackground = true;
            serThread.Start();
            pSwitchStatus.BackColor = Color.LightGreen;
            cbComPort.Enabled = false;
            cbBitRate.Enabled = false;
            btnConnectPeak.Text = "Disconnect";
            return true;
        }

        public void disconnect()
        {
            btnConnectPeak.Text = "Connect";
            // Stopping the reader before Uninitialize keeps Read from running on a released
            // channel. serThread exists only after a successful connect.
            serThread.Abort();
            serThread.Join();
            PCANBasic.Uninitialize(_channel);
            CAN.LogCAN.close();
            pSwitchStatus.BackColor = Color.Red;
            cbComPort.Enabled = true;
            cbBitRate.Enabled = true;
            // Frames left from this session are dropped, so the next connect starts empty.
            ReceiveDataBuf.Clear();
        }

        private void btnComportSwitch_Click(object sender, EventArgs e)
        {
            // The caption reads "Disconnect" only after a successful connect.
            if (btnConnectPeak.Text == "Connect") {
                connect();
            }
            else {
                disconnect();
            }
        }

        /// <summary>
        /// Lists the attached channels, then the "Refresh" entry that rescans.
        /// </summary>
        public void InitComport()
        {
            cbComPort.Items.Clear();
            ChannelList.Clear();
            // Probes the first eight USB handles and keeps only those that report available. For
            // example, handle PCAN_USBBUS1 + 2 is listed as PCAN_USBBUS3.
            for (TPCANHandle _handle = PCANBasic.PCAN_USBBUS1; _handle < PCANBasic.PCAN_USBBUS1 + 8; _handle++) {
                uint _condition;
                if (PCANBasic.GetValue(_handle, TPCANParameter.PCAN_CHANNEL_CONDITION, out _condition, sizeof(uint)) == TPCANStatus.PCAN_ERROR_OK
                    && _condition == PCANBasic.PCAN_CHANNEL_AVAILABLE) {
                    string _name = "PCAN_USBBUS" + (_handle - PCANBasic.PCAN_USBBUS1 + 1);
                    ChannelList.Add(_name, _handle);
                    cbComPort.Items.Add(_name);
                }
            }
            if (cbComPort.Items.Count > 0) {
                cbComPort.Items.Add(_COMPORT_REFRESHING);
            }
        }

        private void cbComPort_TextChanged(object sender, EventArgs e)
        {
            if (cbComPort.Text == _COMPORT_REFRESHING) {
                InitComport();
                // After the rescan this selects the first channel. When none was found the list is
                // empty and nothing is selected.
                foreach (var com in cbComPort.Items) {
                    cbComPort.SelectedItem = com.ToString();
                    break;
                }
            }
        }
    }
}
