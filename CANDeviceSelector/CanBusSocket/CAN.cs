/*
 * Routes CAN traffic through one of three adapter controls (dongle, Peak, Cub) chosen by port
 * name. InitComport fills AllDeviceComPortList from each control's port list, and open looks a
 * name up there, connects the matching control and records it in DeviceControl. Sends, receives
 * and filter calls then switch on DeviceControl; in STUDY_BY, the no-device state, they return
 * false or an empty array. Console commands go out as 8-byte frames, and the reply is whatever
 * CANConsoleStrBuf holds for the response ID after a fixed wait. Every wait goes through DelayMs,
 * a polling loop timed through startSecBuf.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace CANDeviceSelector.CanBusSocket
{
    public class CAN
    {
        /// <summary>
        /// Adapter controls shared by all static methods; InitComport creates each one on first
        /// use, and the routing methods assume the selected one exists.
        /// </summary>
        public static UserControlCanDongle DongleControl;
        public static UserControlCanPeakFD PeakControl;
        public static UserControlCanCubFD CubControl;
        public static Log LogCAN;
        public class _checkCanReceiveData_
        {
            public byte offset;
            public byte value;
            public _checkCanReceiveData_()
            {
                offset = 0;
                value = 0;
            }
        }
        public enum _LOG_MODE_
        {
            NORMAL,
            APP,
        }
        /// <summary>
        /// STUDY_BY is the no-device state: it is the starting value and the value after a failed
        /// open.
        /// </summary>
        public enum UseDevice
        {
            STUDY_BY,
            DONGLE,
            PEAK,
            CUB,
        }
        /// <summary>
        /// Changed only by open and close; every routed call switches on it.
        /// </summary>
        public static UseDevice DeviceControl = UseDevice.STUDY_BY;
        /// <summary>
        /// The delegates start as null; close invokes disconnect unconditionally, so it must be
        /// assigned before close is called or a NullReferenceException follows.
        /// </summary>
        public static Func<bool> connect = null;
        public static Func<bool> disconnect = null;
        public static Func<uint, byte[], bool> process = null;
        /// <summary>
        /// Maps each listed port name to the control that reported it; rebuilt by InitComport and
        /// read by open.
        /// </summary>
        public static Dictionary<string, UseDevice> AllDeviceComPortList = new Dictionary<string, UseDevice>();
        /// <summary>
        /// Combo items equal to this text are a refresh entry, not a port, and are left out of
        /// AllDeviceComPortList.
        /// </summary>
        public static readonly string sComPortRefresh = "Refresh";
        /// <summary>
        /// APP makes InitComport skip the Peak control and makes Log mask the bytes of records
        /// written by writeByte.
        /// </summary>
        public static _LOG_MODE_ LogMode = _LOG_MODE_.NORMAL;
        /// <summary>
        /// Keyed by response ID; ResponseCmdFromCANConsole clears an entry, waits, then returns and
        /// clears it.
        /// </summary>
        public static Dictionary<ushort, string> CANConsoleStrBuf = new Dictionary<ushort, string>();
        public static Dictionary<ushort, string> YawRateCailbrationStrBuf = new Dictionary<ushort, string>();
        /// <summary>
        /// Start times in milliseconds since midnight, keyed by timer name, used by runtimeMs.
        /// </summary>
        private static Dictionary<string, int> startSecBuf = new Dictionary<string, int>();
        public static void InitComport()
        {
            // Cleared first so a rebuild does not hit Add's duplicate-key exception on names kept
            // from the previous run.
            AllDeviceComPortList.Clear();
            if (DongleControl == null)
            {
                DongleControl = new UserControlCanDongle();
            }
            DongleControl.InitComport();
            // Dictionary.Add throws if two controls report the same port name, so names must be
            // unique across adapters.
            for (int i = 0; i < DongleControl.cbComPort.Items.Count; i++)
            {
                if (DongleControl.cbComPort.Items[i].ToString() != sComPortRefresh)
                {
                    AllDeviceComPortList.Add(DongleControl.cbComPort.Items[i].ToString(), UseDevice.DONGLE);
                }
            }

            // In APP mode the Peak control is neither created nor listed, so its ports never reach
            // open.
            if (LogMode != _LOG_MODE_.APP)
            {
                if (PeakControl == null)
                {
                    PeakControl = new UserControlCanPeakFD();
                }
                PeakControl.InitComport();
                for (int i = 0; i < PeakControl.cbComPort.Items.Count; i++)
                {
                    if (PeakControl.cbComPort.Items[i].ToString() != sComPortRefresh)
                    {
                        AllDeviceComPortList.Add(PeakControl.cbComPort.Items[i].ToString(), UseDevice.PEAK);
                    }
                }
            }
            if (CubControl == null)
            {
                CubControl = new UserControlCanCubFD();
            }
            CubControl.InitComport();
            for (int i = 0; i < CubControl.cbComPort.Items.Count; i++)
            {
                if (CubControl.cbComPort.Items[i].ToString() != sComPortRefresh)
                {
                    AllDeviceComPortList.Add(CubControl.cbComPort.Items[i].ToString(), UseDevice.CUB);
                }
            }
        }
        public static void close()
        {
            // The shared delegate runs before the switch, whatever device is selected.
            disconnect();
            switch (DeviceControl)
            {
                case UseDevice.DONGLE:
                    DongleControl.disconnect();
                    break;
                case UseDevice.PEAK:
                    PeakControl.disconnect();
                    break;
                case UseDevice.CUB:
                    CubControl.disconnect();
                    break;
                // For an open device DeviceControl is left unchanged after disconnect; only the
                // no-device case resets it here.
                default:
                    DeviceControl = UseDevice.STUDY_BY;
                    break;
            }
        }
        public static bool open(string _ComPort)
        {
            // The indexer throws KeyNotFoundException for a name not added by the last
            // InitComport.
            switch (AllDeviceComPortList[_ComPort])
            {
                case UseDevice.DONGLE:
                    // The port is chosen by setting the control's combo text before connect reads
                    // it.
                    DongleControl.cbComPort.Text = _ComPort;
                    if (DongleControl.connect())
                    {
                        DeviceControl = UseDevice.DONGLE;
                        return true;
                    }
                    break;
                case UseDevice.PEAK:
                    PeakControl.cbComPort.Text = _ComPort;
                    if (PeakControl.connect())
                    {
                        DeviceControl = UseDevice.PEAK;
                        return true;
                    }
                    break;
                case UseDevice.CUB:
                    CubControl.cbComPort.Text = _ComPort;
                    if (CubControl.connect())
                    {
                        DeviceControl = UseDevice.CUB;
                        return true;
                    }
                    break;
                default:
                    break;
            }
            // Any failed connect resets DeviceControl to STUDY_BY, even when another device was
            // open before.
            DeviceControl = UseDevice.STUDY_BY;
            return false;
        }
        public static bool sendRequest(ushort _RequestId, byte[] _Out)
        {
            switch (DeviceControl)
            {
                case UseDevice.DONGLE:
                    return (DongleControl.sendRequest(_RequestId, _Out));
                case UseDevice.PEAK:
                    return (PeakControl.sendRequest(_RequestId, _Out));
                case UseDevice.CUB:
                    return (CubControl.sendRequest(_RequestId, _Out));
                default:
                    return false;
            }
        }
        /// <summary>
        /// Returns the text collected after sending, or "" when the command encodes to no bytes.
        /// </summary>
        public static string CANConsole(ushort _RequestId, ushort _ResponseId, string _CmdStr)
        {
            if (RequsetCmdFromCANConsole(_RequestId, _CmdStr))
            {
                return ResponseCmdFromCANConsole(_ResponseId);
            }
            else
            {
                return "";
            }
        }
        /// <summary>
        /// Splits the ASCII bytes into 8-byte frames and sends them in order on _RequestId. For
        /// "HELLOWORLD" (10 bytes), frame one is "HELLOWOR" and frame two is "LD" followed by six
        /// zero bytes. The results of sendRequest are ignored, so true only means the frames were
        /// attempted.
        /// </summary>
        public static bool RequsetCmdFromCANConsole(ushort _RequestId, string _CmdStr)
        {
            // Encoding.ASCII replaces characters outside ASCII with '?'.
            byte[] TxCmdData = System.Text.Encoding.ASCII.GetBytes(_CmdStr);
            if (TxCmdData.Length == 0)
            {
                return false;
            }

            byte[] _Out = new byte[8];
            for (int i = 0; i < TxCmdData.Length; i++)
            {
                if ((i % 8) == 0)
                {
                    if (i != 0)//第一輪不用送CAN_Hw
                    {
                        // Reaching a multiple of 8 means the previous frame is full, so it is sent
                        // before a fresh zero-filled frame starts.
                        sendRequest(_RequestId, _Out);
                    }
                    _Out = new byte[8];
                    _Out[0] = TxCmdData[i];
                }
                else
                {
                    _Out[(i % 8)] = TxCmdData[i];
                }
            }
            // The last frame is always sent here, full or zero-padded.
            sendRequest(_RequestId, _Out);
            return true;
        }
        /// <summary>
        /// Blocks for 200 ms and returns only what arrived in that window; clearing afterwards
        /// stops the next call from seeing stale text.
        /// </summary>
        public static string ResponseCmdFromCANConsole(ushort _ResponseId)
        {
            CANConsoleStrBuf[_ResponseId] = "";
            DelayMs(200);
            string rtStr = CANConsoleStrBuf[_ResponseId];
            CANConsoleStrBuf[_ResponseId] = "";
            return rtStr;
        }
        /// <summary>
        /// Clears GlobalVar.BroadcastReceive, sends _cmd on ID 0xFF and waits 1 s only when the
        /// send succeeded.
        /// </summary>
        public static void Broadcast(byte[] _cmd)
        {
            GlobalVar.BroadcastReceive.Clear();
            if (sendRequest(0xFF, _cmd))
            {
                DelayMs(1000);
            }
        }
        public static byte[] ReceiveData(ushort _ResponseId)
        {
            switch (DeviceControl)
            {
                case UseDevice.DONGLE:
                    return DongleControl.ReceiveData(_ResponseId);
                case UseDevice.PEAK:
                    return PeakControl.ReceiveData(_ResponseId);
                case UseDevice.CUB:
                    return CubControl.ReceiveData(_ResponseId);
                default:
                    return (new byte[0]);
            }
        }
        /// <summary>
        /// For Peak the call succeeds without touching the control.
        /// </summary>
        public static bool setFilterID(ushort _Id)
        {
            switch (DeviceControl)
            {
                case UseDevice.DONGLE:
                    return (DongleControl.setFilterID(_Id));
                case UseDevice.PEAK:
                    return true;
                case UseDevice.CUB:
                    return (CubControl.setFilterID(_Id));
                default:
                    return false;
            }
        }
        /// <summary>
        /// The filter list is applied on every device, but only Cub also sets ack status 0, waits
        /// 500 ms and returns true. Counting the 500 ms wait inside a successful setFilterIDList,
        /// Cub takes about a second.
        /// </summary>
        public static bool initUpdateStatus(uint[] IDList)
        {
            setFilterIDList(IDList);
            switch (DeviceControl)
            {
                case UseDevice.DONGLE:
                    return false;
                case UseDevice.PEAK:
                    return false;
                case UseDevice.CUB:
                    if (!CubControl.setAckResponseStatus(0))
                    {
                        return false;
                    }
                    DelayMs(500);
                    return true;
                default:
                    return false;
            }
        }
        /// <summary>
        /// Passes a null list to the control's filter setter, then for Cub sets ack status 1; other
        /// devices return false.
        /// </summary>
        public static bool clearUpdateStatus()
        {
            setFilterIDList(null);
            switch (DeviceControl)
            {
                case UseDevice.CUB:
                    if (!CubControl.setAckResponseStatus(1))
                    {
                        return false;
                    }
                    DelayMs(500);
                    return true;
                default:
                    return false;
            }
        }
        /// <summary>
        /// Each successful filter change is followed by a 500 ms wait before returning true.
        /// </summary>
        public static bool setFilterIDList(uint[] IDList)
        {
            switch (DeviceControl)
            {
                case UseDevice.DONGLE:
                    if (DongleControl.setFilterIDList(IDList))
                    {
                        DelayMs(500);
                        return true;
                    }
                    break;
                case UseDevice.PEAK:
                    
                    if (PeakControl.setFilterIDList(IDList))
                    {
                        DelayMs(500);
                        return true;
                    }
                    break;
                case UseDevice.CUB:
                    if (CubControl.setFilterIDList(IDList))
                    {
                        DelayMs(500);
                        return true;
                    }
                    break;
                default:
                    break;
            }
            return false;
        }
        public static byte[] ReceiveData(ushort _ResponseId, int offset, byte[] _CanCmd)
        {
            switch (DeviceControl)
            {
                case UseDevice.DONGLE:
                    return DongleControl.ReceiveData(_ResponseId, offset, _CanCmd);
                case UseDevice.PEAK:
                    return PeakControl.ReceiveData(_ResponseId, offset, _CanCmd);
                case UseDevice.CUB:
                    return CubControl.ReceiveData(_ResponseId, offset, _CanCmd);
                default:
                    return (new byte[0]);
            }
        }
        /// <summary>
        /// True for response IDs 0x771 through 0x777 inclusive.
        /// </summary>
        private static bool checkCanConsoleResponseID(uint ResponseID)
        {
            if ((ResponseID >= 0x771) && (ResponseID <= 0x777))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Prints the ID in upper-case hex, two spaces, then dash-separated bytes and a blank line,
        /// so ID 0x7A1 with {1, 2} prints "7A1  01-02". It always returns false.
        /// </summary>
        public static bool outputDebugData(uint ResponseID,byte[] _Data)
        {
            Console.Write(Convert.ToString(ResponseID,16).ToUpper());
            Console.Write("  ");
            Console.WriteLine(BitConverter.ToString(_Data));
            Console.WriteLine();
            return false;
        }
        /// <summary>
        /// Milliseconds since midnight, from one reading of the clock so the fields agree. The
        /// value drops back at midnight, so runtimeMs takes the elapsed time modulo one day.
        /// </summary>
        private static int getMs()
        {
            DateTime now = DateTime.Now;
            int sec = 0;
            sec = now.Hour * 3600;
            sec += now.Minute * 60;
            sec += now.Second;
            sec *= 1000;
            sec += now.Millisecond;
            return sec;
        }
        private static void removeStartSec(string _startIdx)
        {
            startSecBuf.Remove(_startIdx);
        }
        /// <summary>
        /// First call for a name records the start time and returns true. Later calls return true
        /// until more than _ms has passed, then remove the entry and return false, so the next call
        /// starts a new interval. Adding one day before the modulo handles midnight: a start of
        /// 86399900 and a current value of 50 give (50 - 86399900 + 86400000) % 86400000 = 150.
        /// </summary>
        private static bool runtimeMs(int _ms, string _startIdx)
        {
            int curSec = getMs();
            if (!startSecBuf.ContainsKey(_startIdx))
            {
                startSecBuf.Add(_startIdx, curSec);
                return (true);
            }
            else if ((curSec - startSecBuf[_startIdx] + 86400000) % 86400000 > _ms)
            {
                startSecBuf.Remove(_startIdx);
                return false;
            }
            else
            {
                return (true);
            }
        }
        /// <summary>
        /// Blocks the calling thread, spinning, until just over _ms has passed. Every caller shares
        /// the key "DelayMs", so overlapping delays share one start time.
        /// </summary>
        private static void DelayMs(int _ms)
        {
            while (runtimeMs(_ms, "DelayMs"))
                ;
        }
    }
}
