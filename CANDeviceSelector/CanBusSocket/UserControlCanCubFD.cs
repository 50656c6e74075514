/*
 * Drives a serial CAN adapter from a WinForms control: the user picks a port, bit rates and frame
 * type, and connect opens the port, creates the CAN log, sends the bit-rate command and then the
 * enable command. The CanCubFD singleton owns a SerialClient whose background thread reads 19-byte
 * frames headed AA 55, wraps each in a CanPackage, keeps the newest data per CAN ID in
 * ReceiveDataBuf and passes it to CAN.process. sendRequest builds a CanPackage from the static
 * _frameType and hands its bytes to Transmit, which fills in the checksum; ReceiveData then polls
 * ReceiveDataBuf under a lock for up to 5000 ms. Waits are busy loops timed through runtimeMs and
 * the static startSecBuf, and filter setup pauses 200 ms after each command it sends.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Timers;
using System.Threading;
using System.IO.Ports;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Management;

namespace CANDeviceSelector.CanBusSocket
{
    public partial class UserControlCanCubFD : UserControl
    {
        public enum State
        {
            First,
            CanMsg,
            WrongFormat
        }

        /// <summary>
        /// Rx is set when a package is parsed from received bytes and Tx by the three-argument
        /// constructor; a package from the parameterless constructor keeps the enum default, Rx,
        /// because its value is 0.
        /// </summary>
        public enum Direction
        {
            Rx = 0,
            Tx = 1
        }

        /// <summary>
        /// Maps a frame-type name to the code byte written into frame byte 3 and filter command
        /// byte 4 (Standard 1, Extended 2). It is static, so every control, CanPackage and
        /// SerialClient share one table, and each control's initBitRateList clears and refills it.
        /// </summary>
        static Dictionary<string, int> FrameTypeList = new Dictionary<string, int>();
        /// <summary>
        /// Start times in milliseconds since midnight, keyed by a caller tag for runtimeMs. It is
        /// static, so all callers that use the same tag share one timer entry.
        /// </summary>
        static Dictionary<string, int> startSecBuf = new Dictionary<string, int>();
        public byte[] In { set; get; }
        System.Timers.Timer _timerReceiving=new System.Timers.Timer();
        /// <summary>
        /// Every control instance gets the same adapter object from the singleton property, and
        /// with it the same SerialClient and receive buffer.
        /// </summary>
        public CanCubFD _canCubFD=CanCubFD.CanCubFDInstance;
        //存放用option 選項與其餘數值的索引關聯
        Dictionary<string, byte> NominalBitRateList = new Dictionary<string, byte>();
        /// <summary>
        /// Display text to the code byte that SettingFrameType places in cmd[6]; connect looks the
        /// combo text up here, so the text must match a key.
        /// </summary>
        Dictionary<string, byte> DataBitRateList = new Dictionary<string, byte>();

        /// <summary>
        /// Sentinel item appended after the port names; selecting it makes cbComPort_TextChanged
        /// rescan the ports.
        /// </summary>
        const string _COMPORT_REFRESHING = "Refresh";
        /// <summary>
        /// Current frame-type name, changed by the frame-type combo box. Being static, it is read
        /// by every CanPackage built without an explicit type and by the filter commands, whichever
        /// control set it.
        /// </summary>
        public static string _frameType;


        public UserControlCanCubFD()
        {
            InitializeComponent();
            // InitComport enables the rate controls when ports exist; initBitRateList runs
            // afterwards, so its disabling of the data-rate box is what remains.
            InitComport();
            // Setting the index raises TextChanged; item 0 is always a port name, because Refresh
            // is appended only after the ports, so no rescan is started here.
            if (cbComPort.Items.Count > 0) {
                cbComPort.SelectedIndex = 0;
            }
            initBitRateList();
        }

        /// <summary>
        /// Fills the combo boxes from the code tables and picks the defaults: 500 k (code 3), data
        /// bit rate off, 4 M (code 3) and Standard. The two rate dictionaries are instance fields
        /// and are not cleared, so a second call on the same control would throw on the duplicate
        /// keys.
        /// </summary>
        public void initBitRateList() {
            NominalBitRateList.Add("125 k", 1);
            NominalBitRateList.Add("250 k", 2);
            NominalBitRateList.Add("500 k", 3);
            NominalBitRateList.Add("1 M", 4);
            foreach(var key in NominalBitRateList) {
                cbNominalBitRate.Items.Add(key.Key);
                if (key.Key=="500 k") {
                    cbNominalBitRate.Text = key.Key;
                }
            }
            // The designer starts this box checked; it is unchecked here, so by default the enable
            // flag sent in SettingFrameType is 0.
            chbDataBitRate.Checked = false;
            DataBitRateList.Add("1 M", 1);
            DataBitRateList.Add("2 M", 2);
            DataBitRateList.Add("4 M", 3);
            DataBitRateList.Add("5 M", 4);
            foreach (var key in DataBitRateList) {
                cbDataBitRate.Items.Add(key.Key);
                if (key.Key == "4 M") {
                    cbDataBitRate.Text = key.Key;
                }
            }
            cbDataBitRate.Enabled = false;

            _frameType = "Standard";
            FrameTypeList.Clear();
            FrameTypeList.Add("Standard", 1);
            FrameTypeList.Add("Extended", 2);
            // Binding the list raises SelectedIndexChanged, which copies the combo text into the
            // static _frameType; the next line then selects Standard explicitly.
            cbbxFrameType.DataSource = new List<string>(FrameTypeList.Keys);
            cbbxFrameType.Text = _frameType;
        }

        /// <summary>
        /// Milliseconds since local midnight. For example, 10:00:00.500 gives (36000) * 1000 + 500
        /// = 36000500. The clock is read once so the fields agree, and runtimeMs takes the elapsed
        /// time modulo one day, so a wait may span midnight.
        /// </summary>
        private static int getMs()
        {
            DateTime now = DateTime.Now;
            return
                (now.Hour * 3600 + now.Minute * 60 +
                 now.Second) * 1000 + now.Millisecond;
        }

        /// <summary>
        /// Dropping the tag lets the next wait under the same tag start a fresh timer instead of
        /// measuring from an old start time.
        /// </summary>
        void removeStartSec(string _startIdx) {
            startSecBuf.Remove(_startIdx);
        }

        /// <summary>
        /// Returns true while the wait named by _startIdx is still running. The first call for a
        /// tag records the start time and returns true; later calls return true until more than _ms
        /// has passed, then remove the tag and return false, so a loop around it ends once and the
        /// tag is ready for reuse.
        /// </summary>
        private static bool runtimeMs(int _ms, string _startIdx)
        {
            int interval = getMs();
            if (!startSecBuf.ContainsKey(_startIdx)) {
                startSecBuf.Add(_startIdx, interval);
                return true;
            }
            // Example: start 36000500 and now 36005600 give 5100 > 5000, so the wait ends. Across
            // midnight, start 86399000 and now 500 give (500 − 86399000 + 86400000) % 86400000 =
            // 1500.
            if (((interval - startSecBuf[_startIdx] + 86400000) % 86400000 > _ms)) {
                startSecBuf.Remove(_startIdx);
                return false;
            }
            return true;
        }

        private static void DelayMs(int _ms)
        {
            // Spins the calling thread at full speed for _ms milliseconds; when it is called from
            // a button handler, the UI does not respond for that time. All callers share the
            // single DelayMs tag.
            while (runtimeMs(_ms, "DelayMs")) { }
        }


        /// <summary>
        /// Data 不包含 Cmd ID
        /// </summary>
        /// <param name="_Out"></param>
        /// <returns></returns>
        public bool sendRequest(UInt16 _RequestId, byte[] _Out)
        {
            
            // The parameterless constructor builds a frame for the current _frameType. CanId is
            // set before Data because the Data setter rebuilds the buffer and rewrites the ID from
            // CanId; had Data been set first, the ID would read 1 from Init's byte 4 until CanId
            // was assigned.
            CanPackage _SendCmd = new CanPackage();
            _SendCmd.CanId = _RequestId;
            _SendCmd.Data = _Out;
            // GetTxFormat returns the package's own array, so Transmit writes the checksum into
            // bytes 17 and 18 of that buffer.
            return _canCubFD.Transmit(_SendCmd.GetTxFormat());
        }

        /// <summary>
        /// 回應的資料 不包含 Cmd ID
        /// </summary>
        /// <returns></returns>
        public byte[] ReceiveData(UInt16 _ResponseId)
        {
            // Polls for up to 5000 ms. Only the newest frame for the ID is kept and returned. The
            // entry for that ID is then removed. On timeout the result is an empty array, not null.
            while (runtimeMs(5000, "ReceiveData1")) lock (_canCubFD._client.ReceiveDataBuf) {
                // Both conditions are needed: the receive thread sets bSerialReceiving each time
                // it stores a frame, and the ID key shows that the frame is the one wanted.
                if (_canCubFD._client.bSerialReceiving && _canCubFD._client.ReceiveDataBuf.ContainsKey(_ResponseId)) {
                    // The receive side keeps one entry per ID under key 0, so Count − 1 is 0 here.
                    int _lastIdx = _canCubFD._client.ReceiveDataBuf[_ResponseId].Count - 1;
                    if (_canCubFD._client.ReceiveDataBuf[_ResponseId].ContainsKey(_lastIdx)) {
                        byte[] Response = _canCubFD._client.ReceiveDataBuf[_ResponseId][_lastIdx];
                        _canCubFD._client.ReceiveDataBuf.Remove(_ResponseId);
                        _canCubFD._client.bSerialReceiving = false;
                        removeStartSec("ReceiveData1");
                        return Response;
                    }
                }
            }
            // The flag is cleared on timeout as well, so a frame that is already buffered is only
            // picked up after another frame sets the flag again.
            _canCubFD._client.bSerialReceiving = false;
            return new byte[] { };
        }

        /// <summary>
        /// 回應的資料 不包含 Cmd ID
        /// </summary>
        /// <returns></returns>
        public byte[] ReceiveData(UInt16 _ResponseId, int offset, byte[] _CanCmd)
        {
            // Like the one-argument overload, but the newest frame for the ID is returned only if
            // its bytes from offset onward equal _CanCmd. A frame that does not match is removed
            // from the buffer and dropped, and polling goes on until a matching frame arrives or
            // 5000 ms pass.
            while (runtimeMs(5000, "ReceiveData2")) lock (_canCubFD._client.ReceiveDataBuf) {
                if (_canCubFD._client.bSerialReceiving && _canCubFD._client.ReceiveDataBuf.ContainsKey(_ResponseId)) {
                    int _lastIdx = _canCubFD._client.ReceiveDataBuf[_ResponseId].Count - 1;
                    if (_canCubFD._client.ReceiveDataBuf[_ResponseId].ContainsKey(_lastIdx)) {
                        byte[] Response = _canCubFD._client.ReceiveDataBuf[_ResponseId][_lastIdx];
                        _canCubFD._client.ReceiveDataBuf.Remove(_ResponseId);
                        // Example: offset 1 and _CanCmd {0x22, 0xF1} accept a response {0x62,
                        // 0x22, 0xF1, …}. With an empty _CanCmd the loop never runs, so no frame
                        // is returned and the call waits out the full 5000 ms.
                        for (int i = 0; i<_CanCmd.Length; i++) {
                            if (Response[i+offset] != _CanCmd[i]) {
                                // On the first differing byte the flag is cleared, and the while
                                // loop keeps polling for the next frame with this ID.
                                _canCubFD._client.bSerialReceiving = false;
                                break;
                            }
                            else if(i+1== _CanCmd.Length) {
                                _canCubFD._client.bSerialReceiving = false;
                                removeStartSec("ReceiveData2");
                                return Response;
                            }
                        }
                    }
                }
            }
            _canCubFD._client.bSerialReceiving = false;
            return new byte[] { };
        }

        private void ReceiveHandler(object sender, DataStreamEventArgs e)
        {
            
        }

        public bool setFilterID(UInt16 canId)
        {
            return true;
        }
        public bool setFilterIDList(uint[] IDList)
        {
            // Uses the static _frameType. The call returns only after the adapter setup finishes,
            // which takes 200 ms per ID plus 400 ms for disabling and re-enabling the filter.
            _canCubFD.SettingDongleRxId(IDList,_frameType);
            return true;
        }
        public bool setAckResponseStatus(byte _able)
        {
            _canCubFD.SettingAckResponseStatus(_able);
            return true;
        }
        #region UartCAN
        /// <summary>
        /// Opens and configures the adapter in a fixed order: port, log, bit rates, enable. Any
        /// failing step shows an error box, turns the status panel red and returns false;
        /// configuration controls are locked only after every step succeeds.
        /// </summary>
        public bool connect() {
            if (cbComPort.SelectedIndex== -1 || cbComPort.Items[cbComPort.SelectedIndex].ToString() == "" ) {
                MessageBox.Show(this, "通訊埠無法開啟", "序列埠錯誤", MessageBoxButtons.OK,MessageBoxIcon.Error);
                pSwitchStatus.BackColor = Color.Red;
                return false;
            }

            // 1228800 is the baud rate handed to SerialPort; the item text is the bare port name,
            // such as COM5, as InitComport added it.
            if (!_canCubFD.OpenCanCubFD(cbComPort.Items[cbComPort.SelectedIndex].ToString(), 1228800)) {
                MessageBox.Show(this, "通訊埠無法開啟", "序列埠錯誤", MessageBoxButtons.OK, MessageBoxIcon.Error);
                pSwitchStatus.BackColor = Color.Red;
                return false;
            }
            // The log is created before the first command because SerialClient.Transmit writes
            // every packet it sends to CAN.LogCAN.
            CAN.LogCAN = new Log("Dongle", GlobalVar.MainDirPath);
            // The combo texts are looked up as dictionary keys, so typed text that is not in the
            // list throws KeyNotFoundException rather than returning false. With the defaults,
            // codes 3, false and 3 are sent.
            if (!_canCubFD.SettingFrameType(NominalBitRateList[cbNominalBitRate.Text], chbDataBitRate.Checked, DataBitRateList[cbDataBitRate.Text])) {
                MessageBox.Show(this, "通訊埠無法開啟", "設定失敗", MessageBoxButtons.OK, MessageBoxIcon.Error);
                pSwitchStatus.BackColor = Color.Red;
                return false;
            }
            if (!_canCubFD.EnableReceive()) {
                MessageBox.Show(this, "通訊埠無法開啟", "啟動失敗", MessageBoxButtons.OK, MessageBoxIcon.Error);
                pSwitchStatus.BackColor = Color.Red;
                return false;
            }
            // Button text Close is what btnComportSwitch_Click reads as the connected state.
            pSwitchStatus.BackColor = Color.LightGreen;
            cbComPort.Enabled = false;
            cbNominalBitRate.Enabled = false;
            chbDataBitRate.Enabled = false;
            cbDataBitRate.Enabled = false;
            cbbxFrameType.Enabled = false;
            btnConnectCub.Text = "Close";
            return true;
        }

        /// <summary>
        /// The filter-clear and close commands go out before CloseCanUsb closes the port, and the
        /// log is closed only after them, since each send writes to it. Clearing ReceiveDataBuf
        /// last keeps frames from this session out of the next one.
        /// </summary>
        public void disconnect() {
            btnConnectCub.Text = "Open";
            _canCubFD.ClearFilteredIdSetting();
            _canCubFD.CloseCanUsb();
            CAN.LogCAN.close();
            pSwitchStatus.BackColor = Color.Red;
            cbComPort.Enabled = true;
            cbNominalBitRate.Enabled = true;
            chbDataBitRate.Enabled = true;
            cbDataBitRate.Enabled = true;
            cbbxFrameType.Enabled = true;
            _canCubFD._client.ReceiveDataBuf.Clear();
        }
        #endregion

        /// <summary>
        /// The button's text is the only connection state here: Open means disconnected, Close
        /// means connected.
        /// </summary>
        private void btnComportSwitch_Click(object sender, EventArgs e)
        {
            if (btnConnectCub.Text== "Open") {
                connect();
            }
            else if(btnConnectCub.Text == "Close") {
                disconnect();
            }
        }
        
        /// <summary>
        /// Queries WMI for Plug and Play devices and returns their captions, such as text ending in
        /// (COM5), not bare port names. On a ManagementException it shows the message and returns
        /// whatever was collected before the error, which may be an empty list.
        /// </summary>
        private List<string> GetSerialPortNames()
        {
            List<string> o_List = new List<string>();
            try
            {
                ManagementObjectSearcher Searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_PnPEntity");
                foreach (ManagementObject QueryObj in Searcher.Get())
                {
                    // A caption is kept only if it contains (COM and USB and does not contain
                    // USB-SERIAL.
                    if (QueryObj["Caption"] != null && QueryObj["Caption"].ToString().Contains("(COM") && QueryObj["Caption"].ToString().Contains("USB") && !QueryObj["Caption"].ToString().Contains("USB-SERIAL")) //FTDI USB 的序列埠有COM且有USB，USB量產模式無法讀取更改GUID
                    {
                        o_List.Add(QueryObj["Caption"].ToString());
                    }
                }
            }
            catch (ManagementException e)
            {
                MessageBox.Show(e.Message);
            }
            return o_List;
        }

        /// <summary>
        /// Rebuilds the port list from the ports SerialPort reports, keeping only those that also
        /// appear in a WMI caption from GetSerialPortNames. The items are plain names such as COM5,
        /// in numeric order, followed by the Refresh sentinel.
        /// </summary>
        public void InitComport()
        {
            cbComPort.Items.Clear();
            List<string> COMPortinfo = GetSerialPortNames();
            List<string> PortNames = new List<string>(SerialPort.GetPortNames());
            if (PortNames.Count > 0)
            {
                // sort the PortNames from 1 to 256 
                Comparison<string> comparison = delegate (string name1, string name2)
                {
                    // Remove(0, 3) drops the COM prefix, so COM9 sorts before COM10 (a string sort
                    // would put COM10 first); a name whose remainder is not a number makes
                    // Convert.ToInt32 throw.
                    int num1 = Convert.ToInt32(name1.Remove(0, 3));
                    int num2 = Convert.ToInt32(name2.Remove(0, 3));
                    return num1 - num2;
                };
                PortNames.Sort(comparison);
                for (int i = 0; i < PortNames.Count; i++)
                {
                    foreach (var port in COMPortinfo)
                    {
                        // The closing parenthesis keeps (COM1) from matching a caption with
                        // (COM10); the Contains check adds a port once even when several captions
                        // name it.
                        if (port.Contains("(" + PortNames[i] + ")") && !cbComPort.Items.Contains(PortNames[i]))//每個序列埠只加一次
                        {
                            cbComPort.Items.Add(PortNames[i]);
                        }
                    }
                }
            }
            PortNames.Clear();
            // When no port passes the filter the list stays empty and no Refresh item is added, so
            // the user re-triggers a scan by clicking the empty box.
            if (cbComPort.Items.Count > 0) {
                btnConnectCub.Enabled = true;
                cbNominalBitRate.Enabled = true;
                chbDataBitRate.Enabled = true;
                cbDataBitRate.Enabled = true;
                cbComPort.Items.Add(_COMPORT_REFRESHING);
            }
        }

        private void cbCanBaudRate_SelectedIndexChanged(object sender, EventArgs e)
        {
            
        }
        private void cbComPort_Click(object sender, EventArgs e)
        {
        }


        


        private void cbComPort_MouseClick(object sender, MouseEventArgs e)
        {
            // An empty box triggers a rescan, and the foreach with break selects the first item,
            // which is a port name when any was found.
            if (cbComPort.Text=="") {
                InitComport();
                foreach (var com in cbComPort.Items) {
                    cbComPort.SelectedItem = com.ToString();
                    break;
                }
            }
        }
        private void cbComPort_TextChanged(object sender, EventArgs e)
        {
            // Choosing Refresh rescans and selects the first port. That selection raises
            // TextChanged again, but the text is then a port name, so the rescan does not repeat.
            if (cbComPort.Text == _COMPORT_REFRESHING) {
                InitComport();
                foreach (var com in cbComPort.Items) {
                    cbComPort.SelectedItem = com.ToString();
                    break;
                }
            }
        }

        /// <summary>
        /// Takes IDs typed as hex joined by @ and sends them as the adapter's receive filter. The
        /// text must start with 0x; a part that is just 0x stays 0 and is still sent as ID 0.
        /// </summary>
        private void btnTest_Click(object sender, EventArgs e)
        {
            if(tbxTest.Text.IndexOf("0x") == 0) {
                var _IDs = tbxTest.Text.Split('@');
                if (_IDs.Length > 0) {
                    uint[] IDs = new uint[_IDs.Length];
                    for(int i=0; i< _IDs.Length; i++){
                        if (_IDs[i] != "0x") {
                            // Convert.ToUInt32 with base 16 accepts an optional 0x prefix:
                            // 0x18DAF110@0x7E8 gives {0x18DAF110, 0x7E8}, and 0x100@200 gives
                            // {0x100, 0x200}. Text that is not hex throws FormatException.
                            IDs[i] = Convert.ToUInt32(_IDs[i],16);
                        }
                    }
                    _canCubFD.SettingDongleRxId(IDs,_frameType);
                }
            }
        }

        private void btnReset_Click(object sender, EventArgs e)
        {
            // With null IDs, SettingCustomRxId sends only the filter-disable command.
            _canCubFD.SettingDongleRxId(null, _frameType);
        }

        private void cbbxFrameType_SelectedIndexChanged(object sender, EventArgs e)
        {
            _frameType = cbbxFrameType.Text;
        }

        #region CanCubFD

        public class DataStreamEventArgs : EventArgs
        {
            private byte[] _bytes;
            private DateTime _timeStamp;

            /// <summary>
            /// The timestamp is taken when the event arguments are built, not when the bytes
            /// arrived at the port.
            /// </summary>
            public DataStreamEventArgs(byte[] bytes)
            {
                _bytes = bytes;
                _timeStamp = DateTime.Now;
            }

            public byte[] Response
            {
                get { return _bytes; }
            }

            public DateTime Timestamp
            {
                get { return _timeStamp; }
            }
        }

        public class ErrorEventArgs : EventArgs
        {
            private string _errorName;
            private DateTime _timeStamp;

            public ErrorEventArgs(string errorName)
            {
                _errorName = errorName;
                _timeStamp = DateTime.Now;
            }

            public string Response
            {
                get { return _errorName; }
            }

            public DateTime Timestamp
            {
                get { return _timeStamp; }
            }
        }

        public enum ServiceAck//debug uart append
        {
            Yes=0,
            No=1,
            Reset=2
        }
        public enum TxInterface
        {
            CanDoungle=0,
            KvaserCanAdapterHmiCan=1,
            KvaserCanAdapterPrivateCan=2,
        }

        #region CanPackage
        /// <summary>
        /// A fixed 19-byte adapter frame: bytes 0–1 are the AA 55 header, 2 the command, 3 the
        /// frame-type code, 4–7 the CAN ID low byte first, 8 the data length, 9–16 the data and
        /// 17–18 the checksum. Up to 8 data bytes fit before the checksum.
        /// </summary>
        public class CanPackage
        {
            #region Private Constant and Variables
            private const byte UART_FORMAT_LENGTH = 19;
            private byte[] _uartPackage;
            #endregion
            #region Other Uart Layer
            public int queueCount;
            #endregion
            #region Properties
            [Browsable(false)]
            public State CanState { get; set; }
            public Direction Direction { private set; get; }
            [Browsable(false)]
            public DateTime TimeStamp { get; set; }
            public string Id { private set; get; }
            public int Length { private set; get; }
            public string CanData { set; get; }
            [Browsable(false)]
            public string CanPackageString
            {
                get
                {
                    // Only bytes 4 and 5 are shown, so the printed ID is the low 16 bits; all 8
                    // data slots are printed whatever byte 8 says.
                    string canid = ((_uartPackage[5] << 8) | (_uartPackage[4])).ToString("X");
                    string data = String.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}",
                        _uartPackage[9].ToString("X2"),
                        _uartPackage[10].ToString("X2"),
                        _uartPackage[11].ToString("X2"),
                        _uartPackage[12].ToString("X2"),
                        _uartPackage[13].ToString("X2"),
                        _uartPackage[14].ToString("X2"),
                        _uartPackage[15].ToString("X2"),
                        _uartPackage[16].ToString("X2"));
                    
                    return String.Format("[CanPackage][{0}]\tId:\t{1}\tData Field:\t{2}", Direction, canid, data);
                }
            }
            public long TimeStampMs { set; get; }
            #endregion
            #region Data Property
            [Browsable(false)]
            public uint CanId {
                get {
                    // Little-endian: ID 0x18DAF110 is stored as 10 F1 DA 18 in bytes 4–7.
                    return (((uint)_uartPackage[7]) << 24) + (((uint)_uartPackage[6]) << 16) + (((uint)_uartPackage[5]) << 8) + (((uint)_uartPackage[4]));
                }
                set {
                    _uartPackage[4] = (byte)(value);
                    _uartPackage[5] = (byte)(value>>8);
                    _uartPackage[6] = (byte)(value>>16);
                    _uartPackage[7] = (byte)(value>>24);
                }
            }
            [Browsable(false)]
            public byte DataLength {
                get { return _uartPackage[8]; }
            }
            [Browsable(false)]
            public byte[] Data {
                get {
                    // Returns a fresh array of DataLength bytes on each read, so a caller that
                    // keeps it is not affected by later changes to the package.
                    byte[] result = new byte[DataLength];
                    for (int i = 0; i < DataLength; i++) {
                        result[i] = _uartPackage[9 + i];
                    }return result;
                }
                set {
                    SetData(value, CanId);
                }
            }
            #endregion
            #region Constructor
            public CanPackage() {
                // Builds a send frame from the static _frameType at construction time; the ID and
                // data are still to be set.
                Init(UserControlCanCubFD._frameType);
            }
            /// <summary>
            /// Parse Receive data
            /// </summary>
            /// <param name="source"></param>
            public CanPackage(byte[] source) {
                // Only an exact 19-byte frame is accepted; anything else throws. Id, Length and
                // CanData stay unset for received packages.
                if(source.Length==UART_FORMAT_LENGTH)//長度需為約定資料 9-9+Datalength
                {
                    _uartPackage = new byte[UART_FORMAT_LENGTH];
                    // The bytes are copied because SerialReceiving reuses one buffer for every
                    // frame it reads.
                    Array.Copy(source, _uartPackage, UART_FORMAT_LENGTH);
                    CanState = State.CanMsg;
                    Direction = Direction.Rx;
                }
                else
                {
                    throw new Exception("The length of byte array must be " + 20 + " or (less than " + (20 - 11) + " and bigger than 0)");
                }
            }
            /// <summary>
            /// Construct Send Package
            /// </summary>
            /// <param name="frameType"></param>
            private void Init(string frameType) {
                // An unknown frame-type name leaves _uartPackage as it was, which is null for a
                // new package, so later ID or data access fails with NullReferenceException.
                if (FrameTypeList.ContainsKey(frameType)) {
                    _uartPackage = new byte[UART_FORMAT_LENGTH];
                    _uartPackage[0] = 0xAA;
                    _uartPackage[1] = 0x55;
                    //cmd
                    _uartPackage[2] = 2;
                    //Frame Type
                    _uartPackage[3] = (byte)FrameTypeList[frameType];
                    //單send(frame type, data bit rate)
                    _uartPackage[4] = 0x01;
                    //保留
                    _uartPackage[5] = 0x00;
                    _uartPackage[6] = 0x00;
                    _uartPackage[7] = 0x00;
                    //data長度
                    _uartPackage[8] = 0x08;
                }
            }
            /// <summary>
            /// Builds a new buffer through Init, which also picks up the current _frameType, then
            /// writes ID, length and data. The checksum bytes stay zero here; Transmit fills them
            /// when the frame is sent.
            /// </summary>
            private void SetData(byte[] source,uint canId) {
                Init(UserControlCanCubFD._frameType);
                //id
                _uartPackage[4] = (byte)(canId);
                _uartPackage[5] = (byte)(canId >> 8);
                _uartPackage[6] = (byte)(canId >> 16);
                _uartPackage[7] = (byte)(canId >> 24);

                //data長度
                _uartPackage[8] = (byte)(source.Length);
                Array.Copy(source, 0, _uartPackage, 9, source.Length);
            }
            /// <summary>
            /// Builds a complete send frame for an explicit frame type, computing the checksum
            /// here, and fills the display properties. Example: "Standard", 0x7E0 and 2 data bytes
            /// give byte 3 = 1, bytes 4–7 = E0 07 00 00 and byte 8 = 2.
            /// </summary>
            public CanPackage(string frameType, uint canId,byte[] source)
            {
                Init(frameType);
                //id
                _uartPackage[4] = (byte)(canId);
                _uartPackage[5] = (byte)(canId >> 8);
                _uartPackage[6] = (byte)(canId >> 16);
                _uartPackage[7] = (byte)(canId >> 24);

                //data長度
                _uartPackage[8] = (byte)(source.Length);
                Array.Copy(source, 0, _uartPackage, 9, source.Length);

                //checksum
                byte[] checksum=CalChecksum(_uartPackage);
                _uartPackage[17] = checksum[0];
                _uartPackage[18] = checksum[1];
                
                Id = "0x" + canId.ToString("X");
                Length = source.Length;
                // BitConverter gives 01-02-03; the Replace turns it into 01 - 02 - 03.
                CanData = BitConverter.ToString(source).Replace("-", " - ");
                Direction = Direction.Tx;
            }
            #endregion
            public void Clear()
            {
            }

            /// <summary>
            /// Returns the internal array itself, not a copy, so changes made through it show up in
            /// the package.
            /// </summary>
            public byte[] GetTxFormat()
            {
                return _uartPackage;
            }
            #region checksum
            /// <summary>
            /// CRC-16 as Modbus uses it: start 0xFFFF, reflected polynomial 0xA001, no final XOR,
            /// kept as a high and a low byte. The result is ordered high byte first, and a caller
            /// writes it into the last two bytes.
            /// </summary>
            public static byte[] CalChecksum(byte[] bytes) {
                byte CrcHigh = 0xff;
                byte CrcLow = 0xff;
                byte pchCrcHigh = 0xA0;//CRC高位设多项式码
                byte pchCrcLow = 0x01;//CRC低位设多项式码
                // The last two bytes are the checksum slots and are skipped: a 19-byte frame is
                // summed over bytes 0–16, a 7-byte command over bytes 0–4.
                for (int i = 0; i < (bytes.Length - 2); i++) {//8408
                    CrcLow ^= bytes[i];
                    for (int j = 0; j < 8; j++) {
                        byte tmp1 = CrcHigh;
                        byte tmp2 = CrcLow;
                        // The two shifts plus the carry below make one right shift of the 16-bit
                        // value High:Low.
                        CrcHigh >>= 1;
                        CrcLow >>= 1;
                        if ((tmp1 & 0x01) == 0x01) {
                            CrcLow |= 0x80;
                        }

                        // When the bit shifted out of the low end was 1, the value is XORed with
                        // 0xA001.
                        if ((tmp2 & 0x01) == 0x01) {
                            CrcHigh ^= pchCrcHigh;
                            CrcLow ^= pchCrcLow;
                        }
                    }
                
                }
                return new byte[]{CrcHigh, CrcLow};
            }
            #endregion
        }
        #endregion

        #region CanUsbDongle
        public class CanCubFD
        {
            /// <summary>
            /// Created lazily by CanCubFDInstance and kept for the life of the process.
            /// </summary>
            private static volatile UserControlCanCubFD.CanCubFD _canCubFd;
            public UserControlCanCubFD.SerialClient _client;

            #region Others
            private string _port;
            private int _baudRate;
            #endregion

            private bool isOpen;
            private string strComportRefresh = "Refresh";

            private void _client_OnReceiving(object sender, DataStreamEventArgs e) {
            }

            public static CanCubFD CanCubFDInstance
            {
                get
                {
                    if (_canCubFd == null)
                    {
                        _canCubFd = new CanCubFD();
                    }
                    return _canCubFd;
                }
            }
            #region public method

            public void TransmitCanData(byte[] source, ushort canId) {

            }

            /// <summary>
            /// CanCub Will send can message as soon as possible.
            /// </summary>
            /// <param name="txBuffer"></param>
            public bool Transmit(byte[] txBuffer) {
                if (_client != null) {
                    // Any frame that starts with the header gets its last two bytes overwritten by
                    // the checksum here, so callers can leave those bytes as zero. Frames without
                    // the header are not sent, and the method returns false, as it does when the
                    // write fails.
                    if (txBuffer[0] == 0xAA && txBuffer[1] == 0x55) {
                        byte[] checksum = CanPackage.CalChecksum(txBuffer);
                        txBuffer[txBuffer.Length-2] = checksum[0];
                        txBuffer[txBuffer.Length - 1] = checksum[1];
                        return _client.Transmit(txBuffer);
                    }
                }
                return false;
            }

            /// <summary>
            /// Forwards to the current SerialClient, so it needs OpenCanCubFD to have run first; it
            /// blocks for the 200 ms pauses of the filter commands.
            /// </summary>
            public void SettingDongleRxId(uint[] ids,string _ft) {
                _client.SettingCustomRxId(ids,_ft);
            }
            /// <summary>
            /// cmd 0x01 Set CAN Frame Type
            /// </summary>
            /// <param name="_frameType"></param>
            /// <param name="_nominalBitRate"></param>
            /// Nominal Bit Rate  (unit: bps; Default: 0x00, 500k)
            ///         0x01 – 125k
            ///         0x02 – 250k
            ///         0x03 – 500k
            ///         0x04 – 1M
            /// <param name="_enableDataBitRate"></param>
            /// <param name="_dataBitRate"></param>
            /// Data Bit Rate   (unit: bps; Default: 0x00, 4M; Trigger)
            ///         0x01 – 1M
            ///         0x02 – 2M
            ///         0x03 – 4M
            ///         0x04 – 5M
            /// <returns></returns>
            public bool SettingFrameType(byte _NominalBitRate, bool _EnableDataBitRate, byte _DataBitRate) {
                // Bytes 7–8 are checksum slots that Transmit fills. With the default settings the
                // command is AA 55 01 01 03 00 03 followed by the two checksum bytes.
                byte[] cmd = { 0xAA, 0x55, 0x01, 0x01, 0x00, 0x00, 0x00, 0x00, 0x00 };
                cmd[4] = _NominalBitRate;
                cmd[5] = _EnableDataBitRate?(byte)0x01:(byte)0x00;
                cmd[6] = _DataBitRate;
                return Transmit(cmd);
            }
            /// <summary>
            /// cmd 0x20 Set Ack Response Status
            /// </summary>
            /// <param name="_able"></param>
            /// <returns></returns>
            public bool SettingAckResponseStatus(byte _able) {
                // A 7-byte command: header, command 0x20, 0x01, the given value, then two checksum
                // slots that Transmit fills.
                byte[] cmd = { 0xAA, 0x55, 0x20, 0x01, _able, 0x00, 0x00 };
                return Transmit(cmd);
            }
            /// <summary>
            /// cmd 0x03 Enable Dongle Active
            /// </summary>
            /// <returns></returns>
            public bool EnableReceive() {
                // Differs from the command in CloseCanUsb only in byte 3 (1 here, 0 there); bytes
                // 4–5 hold the checksum over bytes 0–3.
                byte[] cmd = { 0xAA, 0x55, 0x03, 0x01, 0x00, 0x00 };
                byte[] CRC16 = GetModbusCrc16(cmd);
                cmd[4] = CRC16[0];
                cmd[5] = CRC16[1];
                return Transmit(cmd);
            }

            #region CRC16
            /// <summary>
            /// Computes the same value as CanPackage.CalChecksum: CRC-16 over all but the last two
            /// bytes, returned high byte first.
            /// </summary>
            public byte[] GetModbusCrc16(byte[] bytes) {
                byte High = 0xff;
                byte Low = 0xff;
                byte pchHigh = 0xA0;//CRC高位设多项式码
                byte pchLow = 0x01;//CRC低位设多项式码
                for (int i = 0; i < (bytes.Length - 2); i++) {//8408
                    Low ^= bytes[i];
                    for (int j = 0; j < 8; j++) {
                        byte tmp1 = High;
                        byte tmp2 = Low;
                        High >>= 1;
                        Low >>= 1;
                        if ((tmp1 & 0x01) == 0x01) {
                            Low |= 0x80;
                        }

                        if ((tmp2 & 0x01) == 0x01) {
                            High ^= pchHigh;
                            Low ^= pchLow;
                        }
                    }

                }
                return new byte[] { High, Low };
            }
            #endregion

            /// <summary>
            /// Each call makes a new SerialClient with its own receive thread, replacing the
            /// previous client; the result is whether the port opened.
            /// </summary>
            public bool OpenCanCubFD(string port, int baudRate) {
                _port = port;
                _baudRate = baudRate;
                _client = new SerialClient();

                isOpen = _client.OpenSerialPort(port, baudRate);
                return (isOpen);
            }
            /// <summary>
            /// Close Dongle
            /// </summary>
            public void CloseCanUsb() {
                // The command is sent while the port is still open, before CloseSerialPort stops
                // the receive thread and closes it.
                byte[] cmd = { 0xAA, 0x55, 0x03, 0x00, 0x00, 0x00 };
                byte[] CRC16 = GetModbusCrc16(cmd);
                cmd[4] = CRC16[0];
                cmd[5] = CRC16[1];
                Transmit(cmd);
                _client.CloseSerialPort();
            }
            public void ClearFilteredIdSetting() {
                // With null IDs the frame-type lookup is skipped, so the empty name is never used
                // as a key; only the filter-disable command is sent.
                SettingDongleRxId(null, "");
            }
            #endregion
        }
        #endregion

        /// <summary>
        /// Owns the serial port and a background thread that turns the byte stream into frames.
        /// Received data is shared with the UI side through ReceiveDataBuf and bSerialReceiving,
        /// and the filter commands are built in two reused byte arrays.
        /// </summary>
        public class SerialClient : IDisposable
        {
            private string _port;
            private int _baudRate;
            SerialPort _serialPort;

            public event EventHandler<DataStreamEventArgs> OnReceiving;
            private DateTime _lastReceive;
            private const int freqCriticalLimit = 5;

            Thread serThread;
            public UserControlCanCubFD.CanPackage In; 
            public bool bSerialReceiving = false;
            public ushort ReceivingID;

            public byte[] canAdapterSettings = new byte[20];
            double _PacketsRate = 800;
            public string sLogBuf = "";
            /// <summary>
            /// CAN ID to a map whose key 0 holds the data bytes of the newest frame for that ID;
            /// written by the receive thread and taken out by ReceiveData, both under a lock on
            /// this dictionary.
            /// </summary>
            public Dictionary<uint, Dictionary<int, byte[]>> ReceiveDataBuf = new Dictionary<uint, Dictionary<int, byte[]>>();

            byte[] checksum = new byte[2];
            /// <summary>
            /// Filter on/off command: byte 4 is 1 to enable or 0 to disable, and bytes 5–6 take the
            /// checksum.
            /// </summary>
            byte[] ableFilterCmd = { 0xAA, 0x55, 0x05, 0x01, 0x00, 0x00, 0x00 };
            /// <summary>
            /// Filter-ID command: byte 4 the frame-type code, bytes 5–8 the ID low byte first,
            /// bytes 9–10 the checksum; it is rewritten for each ID sent.
            /// </summary>
            byte[] FilterIDCmd = { 0xAA, 0x55, 0x05, 0x02, 0x00, 0x00, 0x00, 0x00, 0x00 ,0x00,0x00 };

            public SerialClient()
            {
                // The thread is only created here; OpenSerialPort starts it once the port is open.
                // Being a background thread, it does not keep the process alive.
                serThread = new Thread(new ThreadStart(SerialReceiving));
                serThread.Priority = ThreadPriority.Normal;
                serThread.IsBackground = true;
                serThread.Name = "SerialHandle" + serThread.ManagedThreadId;
            }

            private void SerialReceiving()
            {
                while (true)
                {
                    try {
                        // Reading starts only when a full 19-byte frame's worth is buffered; the
                        // inner loop drains frames while that much remains.
                        int sSize = _serialPort.BytesToRead;

                        // One buffer is reused for every frame, which is why CanPackage copies the
                        // bytes it receives.
                        byte[] res = new byte[19];
                        while (sSize >= 19) {
                            Receive(res, 0, 2);
                            // Resynchronizes byte by byte: a byte 0xAA is followed by one more
                            // read into res[1], and the search stops when res[0..1] is AA 55.
                            // Example: a stream 01 02 AA 55 … reads 01 02, then AA, then 55, and
                            // the frame continues from there.
                            if (res[0] != 0xAA || res[1] != 0x55) {
                                res[0] = 0;res[1] = 0;
                                while (res[0] != 0xAA || res[1] != 0x55) {
                                    Receive(res, 0, 1);
                                    if (res[0] == 0xAA) {
                                        Receive(res, 1, 1);
                                    }
                                }
                            }
                            // The header is already in res[0..1], so the other 17 bytes complete
                            // one 19-byte frame, the only length CanPackage(byte[]) accepts. A read
                            // may return fewer bytes than asked, so it goes on until all 17 are in.
                            for (int got = 0; got < 17; )
                                got += Receive(res, 2 + got, 17 - got);
                            // Each frame is logged before it is parsed, so CAN.LogCAN must exist
                            // while the port is open.
                            CAN.LogCAN.writeByte(res);
                            OnSerialReceiving(res);
                            sSize = _serialPort.BytesToRead;
                        }
                        _PacketsRate = 500;
                        _lastReceive = DateTime.Now;
                    } catch (Exception e) {
                        // Every exception from the reading steps is caught here and ignored, and
                        // the loop goes on.
                        if (e.TargetSite.DeclaringType.FullName.ToString().CompareTo("System.IO.Ports.SerialPort") == 0) { }
                    }
                    // The condition is never true, so this waits about 1 ms before the next poll
                    // of BytesToRead.
                    SpinWait.SpinUntil(() => { return false; }, 1);
                }
            }

            public static bool outputDebugData(byte[] _Data) {
                return false;
            }

            /// <summary>
            /// Runs on the receive thread for each frame: it stores the data for ReceiveData and
            /// then calls CAN.process with the ID and data.
            /// </summary>
            private void OnSerialReceiving(byte[] res)
            {
                In = new CanPackage(res);
                // ReceiveData polls the buffer on another thread, so both lock it.
                lock (ReceiveDataBuf) {
                    if (!ReceiveDataBuf.ContainsKey(In.CanId)) {
                        ReceiveDataBuf.Add(In.CanId, new Dictionary<int, byte[]>());
                    }
                    // Only the newest frame for an ID is kept, under key 0, which ReceiveData
                    // takes as Count - 1.
                    ReceiveDataBuf[In.CanId].Clear();
                    ReceiveDataBuf[In.CanId].Add(ReceiveDataBuf[In.CanId].Count,In.Data);//儲存資料(0x00 - 0x03 都做一份儲存)
                    bSerialReceiving = true;
                }
                // Called after the lock is released, so the handler runs without holding the
                // buffer; it runs on the receive thread, not the UI thread.
                CAN.process.Invoke(In.CanId, In.Data);

                /*debug*/
                outputDebugData(res);
            }

            /// <summary>
            /// The SerialPort object is created once per client. If the port is already open,
            /// nothing is changed and true is returned; any exception, including from opening or
            /// from starting the thread, gives false.
            /// </summary>
            public bool OpenSerialPort(string port, int baudRate=9600)
            {
                _port = port;
                _baudRate = baudRate;
                try
                {
                    if (_serialPort == null) {
                        _serialPort = new SerialPort(_port, _baudRate, Parity.None);
                    }
                    if (!_serialPort.IsOpen) {
                        // A timeout of −1 means reads and writes block with no time limit, so the
                        // receive thread's Read calls wait until bytes arrive.
                        _serialPort.ReadTimeout = -1;
                        _serialPort.WriteTimeout = -1;
                        _serialPort.RtsEnable = true;
                        _serialPort.DtrEnable = true;
                        _serialPort.ReadBufferSize = 2048;
                        _serialPort.Open();
                        if (_serialPort.IsOpen) {
                            // The receive thread is started only on a fresh open.
                            serThread.Start();
                        }
                    }
                }
                catch (Exception)
                {
                    return false;
                }
                return true;
            }

            public void ResetSerialPort()
            {
                CloseSerialPort();
                // The closed port's thread cannot be started again, so the reopen gets a new one.
                serThread = new Thread(new ThreadStart(SerialReceiving)) { IsBackground = true };
                OpenSerialPort(_port, _baudRate);
            }
            
            public void CloseConn()
            {
                // The port is closed only if the thread's state reads Aborted right after the
                // abort call; in any other state it stays open.
                if (_serialPort != null && _serialPort.IsOpen) {
                    serThread.Abort();
                    if (serThread.ThreadState == ThreadState.Aborted)
                    {
                        _serialPort.Close();
                    }
                }
            }

            public void CloseSerialPort()
            {
                if (_serialPort != null && _serialPort.IsOpen) {
                    // The receive thread is stopped before the port is closed.
                    serThread.Abort();
                    _serialPort.Close();
                }
            }
            
            /// <summary>
            /// Writes the whole packet and logs it; any exception, such as a closed port, gives
            /// false instead of propagating.
            /// </summary>
            public bool Transmit(byte[] packet)
            {
                try {
                    _serialPort.Write(packet, 0, packet.Length);
                    CAN.LogCAN.writeByte(packet);
                    outputDebugData(packet);
                    return true;
                }
                catch (Exception e) {
                    e.TargetSite.DeclaringType.FullName.ToString();
                    return false;
                }
            }
            
            /// <summary>
            /// Returns how many bytes SerialPort.Read actually placed, which can be fewer than
            /// count; a count of zero or less reads nothing and returns 0.
            /// </summary>
            public int Receive(byte[] bytes, int offset, int count)
            {
                int len = 0;
                if (count>0) {
                    len = _serialPort.Read(bytes, offset, count);
                }
                return len;
            }

            /// <summary>
            /// Writes 0 into byte 4, computes the checksum into the last two bytes, sends the
            /// command and waits 200 ms; it returns true whatever Transmit returned.
            /// </summary>
            public bool disableFilterID() {
                ableFilterCmd[4] = 0x00;
                checksum = CanPackage.CalChecksum(ableFilterCmd);
                ableFilterCmd[ableFilterCmd.Length - 2] = checksum[0];
                ableFilterCmd[ableFilterCmd.Length - 1] = checksum[1];
                Transmit(ableFilterCmd);
                DelayMs(200);
                return true;
            }
            /// <summary>
            /// Sends disable, then one filter-ID command per ID, then enable, each followed by 200
            /// ms. Example: two IDs take 4 × 200 = 800 ms.
            /// </summary>
            public bool SettingCustomRxId(uint[] ids,string _ft) {
                disableFilterID();
                // With null IDs only the disable command goes out, which leaves the filter off.
                if (ids != null) {
                    // The name must be a key of FrameTypeList; it is looked up only when IDs are
                    // given.
                    FilterIDCmd[4] = (byte)FrameTypeList[_ft];
                    foreach (var id in ids) {
                        // The ID goes in low byte first: 0x18DAF110 fills bytes 5–8 with 10 F1 DA
                        // 18.
                        FilterIDCmd[8] = (byte)(id>>24&0xFF);
                        FilterIDCmd[7] = (byte)(id >> 16 & 0xFF);
                        FilterIDCmd[6] = (byte)(id >> 8 & 0xFF);
                        FilterIDCmd[5] = (byte)(id >> 0 & 0xFF);

                        checksum = CanPackage.CalChecksum(FilterIDCmd);
                        FilterIDCmd[FilterIDCmd.Length - 2] = checksum[0];
                        FilterIDCmd[FilterIDCmd.Length - 1] = checksum[1];
                        Transmit(FilterIDCmd);
                        DelayMs(200);
                    }

                    ableFilterCmd[4] = 0x01;
                    checksum = CanPackage.CalChecksum(ableFilterCmd);
                    ableFilterCmd[ableFilterCmd.Length - 2] = checksum[0];
                    ableFilterCmd[ableFilterCmd.Length - 1] = checksum[1];
                    Transmit(ableFilterCmd);
                    DelayMs(200);
                    return true;
                }
                return true;
            }
            #region IDisposable Support
            private bool disposedValue = false; // 偵測多餘的呼叫

            protected virtual void Dispose(bool disposing)
            {
                if (!disposedValue)
                {
                    disposedValue = true;
                }
            }

            public void Dispose()
            {
                Dispose(true);
            }
            #endregion
        }
        #endregion
    }
}
