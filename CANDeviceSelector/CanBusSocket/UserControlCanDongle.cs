/*
 * Lists USB-serial COM ports, opens a CAN-to-USB dongle on the chosen one, and exchanges 20-byte
 * frames with it that start with 0xAA 0x55 and end with the byte sum of bytes 2..18. Every control
 * shares one CanUsbDongle. It forwards to a SerialClient whose background thread resyncs on the
 * header, checks each frame through CanPackage and keeps the newest data per CAN ID in
 * ReceiveDataBuf. sendRequest transmits a CanPackage, and ReceiveData polls that buffer for up to
 * 5 s. connect must run first: it opens the port, clears the dongle's ID filter and sends the
 * frame type and rate settings.
 */
namespace CANDeviceSelector.CanBusSocket
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.ComponentModel;
    using System.Windows.Forms;
    using System.Management;
    using System.IO.Ports;
    using Timer = System.Timers.Timer;

    public partial class UserControlCanDongle : UserControl
    {
        /// <summary>
        /// Sentinel item appended after the real ports; choosing it makes cbComPort_TextChanged
        /// rebuild the list.
        /// </summary>
        private const string _COMPORT_REFRESHING = "Refresh";

        /// <summary>
        /// Thin front for a SerialClient: each call forwards to _client, except OpenCanUsb, which
        /// first replaces _client with a fresh instance.
        /// </summary>
        public class CanUsbDongle
        {
            /// <summary>
            /// Single instance created on first use; the control's field initializer takes it, so
            /// every UserControlCanDongle works with the same dongle and the same receive buffer.
            /// </summary>
            private static volatile CanUsbDongle _canUsbDongle;
            public SerialClient _client;
            public static CanUsbDongle CanUsbDongleInstance
            {
                get
                {
                    // Created on the first read of the property; later reads return that same
                    // object.
                    if (_canUsbDongle == null)
                        _canUsbDongle = new CanUsbDongle();

                    return _canUsbDongle;
                }
            }

            /// <summary>
            /// Builds a SerialClient so _client is not null before OpenCanUsb; that client's
            /// receive thread is created but not started until a port opens.
            /// </summary>
            public CanUsbDongle()
            {
                _client = new SerialClient();
            }

            private void _client_OnReceiving(object sender, DataStreamEventArgs e)
            {

            }

            public void TransmitCanData(byte[] source, ushort canId)
            {
            }
            /// <summary>
            /// Sends only buffers that start with the 0xAA 0x55 header. Before sending, the last
            /// byte is overwritten with the checksum of bytes 2..18, so callers may leave it stale.
            /// The buffer must be at least 20 bytes, because CalChecksum always reads indices
            /// 2..18. Returns false without sending when there is no client or the header is
            /// missing, and false when the write fails.
            /// </summary>
            public Boolean Transmit(byte[] txBuffer)
            {
                if (_client != null)
                {
                    if (0xAA == txBuffer[0] && 0x55 == txBuffer[1])
                    {
                        // The checksum always covers bytes 2..18 but is written at the last index,
                        // which is index 19 only for a 20-byte buffer. Example: if bytes 2..18 sum
                        // to 0x123, the last byte becomes 0x23, because CalChecksum keeps only the
                        // low byte.
                        txBuffer[txBuffer.Length - 1] = CanPackage.CalChecksum(txBuffer);
                        return _client.Transmit(txBuffer);
                    }
                }
                return false; 
            }
            /// <summary>
            /// Null clears the dongle's ID filter; otherwise the IDs go to
            /// SerialClient.SettingCustomRxId, which sends nothing for more than 10 of them. Its
            /// bool result is dropped here.
            /// </summary>
            public void SettingDongleRxId(uint[] ids = null)
            {
                _client.SettingCustomRxId(ids);
            }

            /// <summary>
            /// Returns SerialClient's canAdapterSettings array itself, not a copy. SetFrameType
            /// rewrites only bytes 0..4, 13, 14 and 19, so edits a caller makes to bytes 5..12 (as
            /// setFilterID does) stay in the array and go out with the next settings frame.
            /// </summary>
            public byte[] SettingFrameType(int intframeTypeSlectIndex, int intCanBaudRateIndex)
            {
               return _client.SetFrameType(intframeTypeSlectIndex, intCanBaudRateIndex);
            }

            /// <summary>
            /// Discards the current SerialClient and opens a new one. ReceiveData reads
            /// _canUsbDongle._client on every pass, so it follows the new client, but handlers
            /// added to the old client's OnReceiving are not carried over. connect passes 1228800
            /// baud instead of the 9600 default.
            /// </summary>
            public bool OpenCanUsb(string port, int baudRate = 9600)
            {
                _client = new SerialClient();
                return _client.OpenSerialPort(port, baudRate);
            }

            /// <summary>
            /// Aborts the receive thread, then closes the port only if the thread already reports
            /// Aborted or Stopped. Otherwise the port stays open for CloseCanUsb, which waits for
            /// the thread to end.
            /// </summary>
            public void CloseConn()
            {
                if (_client != null)
                {
                    _client.CloseConn();
                }
            }

            /// <summary>
            /// Unlike CloseConn it does not test _client for null. disconnect calls it after
            /// CloseConn, and it does nothing if CloseConn already closed the port.
            /// </summary>
            public void CloseCanUsb()
            {
                _client.CloseSerialPort();
            }

            
            private string strComportRefresh = "Refresh";
           

            /// <summary>
            /// Same as SettingDongleRxId(null): sends the five-byte command that clears the
            /// dongle's ID filter.
            /// </summary>
            public void ClearFilteredIdSetting()
            {
                SettingDongleRxId(null);
            }
        }

        /// <summary>
        /// Owns the SerialPort and the thread that reads it. A Thread can be started only once, so
        /// reopening needs a new thread (ResetSerialPort) or a new client
        /// (CanUsbDongle.OpenCanUsb).
        /// </summary>
        public class SerialClient : IDisposable
        {
            public event EventHandler<DataStreamEventArgs> OnReceiving;
            /// <summary>
            /// 20-byte settings frame that SetFrameType builds in place and hands out by reference;
            /// bytes it does not set keep their earlier values.
            /// </summary>
            public byte[] canAdapterSettings = new byte[20];

            private string _port;
            private int _baudRate;
            private double _PacketsRate = 800;
            private SerialPort _serialPort;
            public string sLogBuf = "";
            private DateTime _lastReceive;
            private const int freqCriticalLimit = 5;  //ms                                        
            private Thread serThread;
            /// <summary>
            /// Last frame parsed by the receive thread, replaced on every frame whether or not it
            /// passed the checks.
            /// </summary>
            public CanPackage In;
            /// <summary>
            /// Set under the ReceiveDataBuf lock whenever a frame is stored, for any ID.
            /// ReceiveData clears it when it takes a reply or gives up.
            /// </summary>
            public bool bSerialReceiving = false;
            /// <summary>
            /// Outer key is the CAN ID. Only the newest frame for that ID is kept, under key 0, so
            /// Count - 1 names it. The receive thread and the UI thread both lock it.
            /// </summary>
            public Dictionary<uint, Dictionary<int, byte[]>> ReceiveDataBuf = new Dictionary<uint, Dictionary<int, byte[]>>();
            public ushort ReceivingID = 0;
            /// <summary>
            /// Only prepares the thread. OpenSerialPort starts it after the port opens, because
            /// SerialReceiving reads _serialPort on its first line.
            /// </summary>
            public SerialClient()
            {
                serThread = new Thread(SerialReceiving);
                serThread.Priority = ThreadPriority.Normal;
                // A background thread does not keep the process alive after the forms close.
                serThread.IsBackground = true;
                serThread.Name = "SerialHandle" + serThread.ManagedThreadId;
            }

            /// <summary>
            /// Runs for the thread's whole life. Whenever at least 20 bytes are waiting it reads
            /// one frame at a time: header, resync if needed, the remaining 18 bytes, then log and
            /// store. After that it pauses about 1 ms. Exceptions are caught inside the loop, so a
            /// read error does not end it.
            /// </summary>
            private void SerialReceiving()
            {
                while (true)
                {
                    try
                    {
                        int bytes = _serialPort.BytesToRead;
                        byte[] res = new byte[20];

                        // Waiting for 20 buffered bytes before each frame means the reads below,
                        // which have an infinite timeout, normally find their data ready. During a
                        // resync they may still block until more bytes arrive.
                        while (bytes >= 20)
                        {
                            Receive(res, 0, 2);

                            // Resync: bytes are dropped until an 0xAA is directly followed by
                            // 0x55. Example: for the stream 12 AA 34 AA 55, it reads 12, then AA
                            // and 34, then AA and 55, and stops with the header in res[0..1].
                            if ((res[0] != 0xAA || res[1] != 0x55))  //recovery packet
                            {
                                // Zeroed first so the inner loop's test cannot pass on the two
                                // bytes that just failed it.
                                res[0] = 0;
                                res[1] = 0;
                                while (res[0] != 0xAA || res[1] != 0x55)
                                {
                                    Receive(res, 0, 1);
                                    if (res[0] == 0xAA)
                                    {
                                        Receive(res, 1, 1);
                                    }
                                }
                            }
                            // Header is in res[0..1]; this fills bytes 2..19, giving one complete
                            // 20-byte frame. A read may return fewer bytes than asked, so it goes on
                            // until all 18 are in.
                            for (int got = 0; got < 18; )
                                got += Receive(res, 2 + got, 18 - got);
                            // Every resynced frame is logged here, including one that
                            // OnSerialReceiving then drops for a bad checksum.
                            CAN.LogCAN.writeByte(res);
                            OnSerialReceiving(res);                            
                            // Re-read after each frame so the inner loop goes on while whole
                            // frames remain buffered.
                            bytes = _serialPort.BytesToRead;
                        }

                        _PacketsRate = 500;
                        _lastReceive = DateTime.Now;
                    }
                    catch (Exception ex)
                    {
                        ex.TargetSite.DeclaringType.FullName.ToString().CompareTo("System.IO.Ports.SerialPort");
                    }
                    // SpinUntil on a condition that is never true returns after about 1 ms, so the
                    // thread does not spin flat out while the port is idle.
                    SpinWait.SpinUntil(() => false, 1);
                }
            }
            
            /// <summary>
            /// Parses the frame and stores its 8 data bytes under its 16-bit CAN ID; a frame that
            /// fails the header or checksum check is dropped. bSerialReceiving is the flag that
            /// ReceiveData polls.
            /// </summary>
            private void OnSerialReceiving(byte[] res)
            {                
                // Frames reaching here always carry the header, so only a checksum mismatch sets
                // WrongFormat and gets the frame dropped.
                In = new CanPackage(res);
                if (In.CanState != State.CanMsg)
                    return;

                lock (ReceiveDataBuf)
                {
                    // The first frame for an ID creates its inner dictionary.
                    if(!ReceiveDataBuf.ContainsKey(In.CanId))
                        ReceiveDataBuf.Add(In.CanId, new Dictionary<int, byte[]>());

                    // The older frame is dropped, so the new one goes under index 0.
                    ReceiveDataBuf[In.CanId].Clear();
                    ReceiveDataBuf[In.CanId].Add(ReceiveDataBuf[In.CanId].Count, In.Data);
                    bSerialReceiving = true;
                }

                // Called outside the lock. In.Data builds a new 8-byte array on each read, so
                // CAN.process gets its own copy, not the array that was stored.
                CAN.process(In.CanId, In.Data);
            }

            /// <summary>
            /// _port and _baudRate are saved for ResetSerialPort. The SerialPort object is built
            /// only while _serialPort is null, so later calls on the same client reuse its first
            /// name and rate. An exception from any step returns false; an already open port
            /// returns true.
            /// </summary>
            public bool OpenSerialPort(string port, int baudRate = 9600)
            {
                _port = port;
                _baudRate = baudRate;
                try
                {
                    if (_serialPort == null)
                    {
                        _serialPort = new SerialPort(_port, _baudRate, Parity.None);
                    }

                    if (_serialPort.IsOpen == false)
                    {
                        // Infinite timeouts make Read wait for data instead of throwing
                        // TimeoutException. The 20480-byte buffer holds 1024 whole frames (20480 /
                        // 20).
                        _serialPort.ReadTimeout = SerialPort.InfiniteTimeout;
                        _serialPort.WriteTimeout = SerialPort.InfiniteTimeout;
                        _serialPort.ReadBufferSize = 20480;
                        _serialPort.Open();

                        if (_serialPort.IsOpen)
                        {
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

            /// <summary>
            /// Closes with the waiting CloseSerialPort, then reopens with the saved port and rate;
            /// the bool result of the reopen is not passed on.
            /// </summary>
            public void ResetSerialPort()
            {
                CloseSerialPort();
                // The closed port's thread cannot be started again, so the reopen gets a new one.
                serThread = new Thread(SerialReceiving) { IsBackground = true };
                OpenSerialPort(_port, _baudRate);
            }

            /// <summary>
            /// 關閉通訊
            /// </summary>
            public void CloseConn()
            {
                // Thread.Abort does not wait for the thread to end, so the state test right after
                // it may still see the thread running. In that case the port is left open.
                if (_serialPort != null && _serialPort.IsOpen)
                {
                    serThread.Abort();
                    if ((serThread.ThreadState & (ThreadState.Aborted | ThreadState.Stopped)) != 0)
                    {
                        _serialPort.Close();
                    }
                }
            }

            public void CloseSerialPort()
            {
                if (_serialPort != null && _serialPort.IsOpen)
                {
                    serThread.Abort();

                    // Pumps the message queue while waiting, so clicks and other UI events can be
                    // handled before the port closes.
                    while ((serThread.ThreadState & (ThreadState.Aborted | ThreadState.Stopped)) == 0)
                        Application.DoEvents();

                    // Closed only after the reader thread has ended, so that thread is not reading
                    // from a closed port.
                    _serialPort.Close();
                }
            }

            /// <summary>
            /// Index 0 selects Standard (type byte 1) and index 1 Extended (type byte 2); any other
            /// index changes neither the array nor _frameType, and only the checksum is recomputed.
            /// The rate byte is the combo index plus one, so the default index 2, 500kbps, sends 3.
            /// This also sets the static _frameType.
            /// </summary>
            public  byte[] SetFrameType(int intframeTypeSlectIndex,int intCanBaudRateIndex)
            {
                switch (intframeTypeSlectIndex)
                {
                    case 0:
                        _frameType = FrameType.Standard;
                        canAdapterSettings[0] = 0xAA;
                        canAdapterSettings[1] = 0x55;
                        canAdapterSettings[2] = 0x02; //Cmd
                        canAdapterSettings[3] = (byte)(intCanBaudRateIndex + 1);
                        canAdapterSettings[4] = 0x01;//Type, 1: S, 2: E
                        canAdapterSettings[13] = 0x00;//Filter,0: Off, 1: On
                        canAdapterSettings[14] = 0x01;//Automatic retransmission, 0: Off, 1: On
                        break;
                    case 1:
                        _frameType = FrameType.Extended;
                        canAdapterSettings[0] = 0xAA;
                        canAdapterSettings[1] = 0x55;
                        canAdapterSettings[2] = 0x02; //Cmd
                        canAdapterSettings[3] = (byte)(intCanBaudRateIndex + 1);
                        canAdapterSettings[4] = 0x02; //Type, 1: S, 2: E
                        canAdapterSettings[13] = 0x00;//Filter,0: Off, 1: On
                        canAdapterSettings[14] = 0x01;//Automatic retransmission, 0: Off, 1: On
                        break;
                    default:
                        break;
                }

                // The byte sum wraps modulo 256. Example: bytes 2..18 summing to 0x10A store 0x0A
                // in byte 19.
                byte checkSum = 0x00;
                for (int idx = 2; idx < 19; idx++)
                {
                    checkSum += canAdapterSettings[idx];
                }
                canAdapterSettings[19] = checkSum;

                return canAdapterSettings;
            }

            /// <summary>
            /// Writes the whole array and logs it. Any exception, such as a closed port or a
            /// _serialPort that was never created, returns false.
            /// </summary>
            public bool Transmit(byte[] packet)
            {
                try
                {
                    _serialPort.Write(packet, 0, packet.Length);
                    CAN.LogCAN.writeByte(packet);
                    return true;
                }
                catch (Exception ex)
                {
                    ex.TargetSite.DeclaringType.FullName.ToString();
                    return false;
                }
            }

            /// <summary>
            /// Read data from device through serial port
            /// </summary>
            /// <param name="bytes"></param>
            /// <param name="offset"></param>
            /// <param name="count"></param>
            /// <returns></returns>
            public int Receive(byte[] bytes, int offset, int count)
            {
                // Returns the count that Read delivered, which can be less than count. A count of
                // zero or below skips the read and returns 0.
                int actual = 0;
                if (count > 0)
                {
                    actual = _serialPort.Read(bytes, offset, count);
                }

                return actual;
            }
            
            /// <summary>
            /// Null sends AA 55 10 00 10, whose last byte is the sum of bytes 2 and 3 (0x10 +
            /// 0x00). Otherwise the command is AA 55 10 n, then each ID as four bytes LSB first,
            /// then a one-byte sum. More than 10 IDs return false and send nothing.
            /// </summary>
            public bool SettingCustomRxId(uint[] ids = null)
            {
                //AA, 55, 10, 00, 10 => 清除Filter ID設定,  使Dongle收所有CAN Msg
                byte[] cmd;
                if (ids == null)
                {
                    cmd = new byte[] { 0xAA, 0x55, 0x10, 0x00, 0x10 };

                    Transmit(cmd);
                    return true;
                }

                int length = ids.Length;
                // Four header bytes, four per ID and one checksum make 4 * (n + 1) + 1. Two IDs
                // give 13 bytes. An empty array gives 5 bytes, the same as the null command.
                int tmpLength = (length + 1) * 4 + 1;
                if (length < 11)
                {
                    cmd = new byte[tmpLength];
                    byte[] tmpId = new byte[length * 4];

                    cmd[0] = 0xAA;
                    cmd[1] = 0x55;
                    cmd[2] = 0x10;
                    cmd[3] = (byte)length;

                    // 轉成連續的四個byte陣列, LSB --> MSB
                    int idx = 0;
                    // Example: ID 0x18FF1234 is written as 34 12 FF 18.
                    foreach (uint id in ids)
                    {
                        tmpId[idx++] = (byte)id;
                        tmpId[idx++] = (byte)(id >> 8);
                        tmpId[idx++] = (byte)(id >> 16);
                        tmpId[idx++] = (byte)(id >> 24);
                    }

                    Array.Copy(tmpId, 0, cmd, 4, length * 4);

                    byte checkSum = 0x00;
                    // The sum runs from index 2 up to the byte before the checksum. Example: one
                    // ID 0x123 makes AA 55 10 01 23 01 00 00, and the checksum is 0x10 + 0x01 +
                    // 0x23 + 0x01 = 0x35.
                    for (int i = 2; i < tmpLength - 1; i++)
                    {
                        checkSum += cmd[i];
                    }
                    cmd[tmpLength - 1] = checkSum;

                    return Transmit(cmd);
                }

                return false;
            }

            /// <summary>
            /// Don't use, 清除過濾設定, 讓所有Id的msg都收下來
            /// </summary>
            public void ClearFilteredIdSetting()
            {
                //AA, 55, 10, 00, 10 => 清除Filter ID設定,  使Dongle收所有CAN Msg
                SettingCustomRxId(null);
            }

            #region IDisposable Support
            private bool disposedValue = false;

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

        /// <summary>
        /// Wraps a byte array with the local time at which the args object was built.
        /// </summary>
        public class DataStreamEventArgs : EventArgs
        {
            private byte[] _bytes;
            private DateTime _timeStamp;
            private ushort _radarCanTxId;

            public DataStreamEventArgs(byte[] bytes)
            {
                this._bytes = bytes;
                this._timeStamp = DateTime.Now;
            }
            public DataStreamEventArgs(byte[] bytes, ushort RadarCanTxId)
            {
                this._bytes = bytes;
                this._timeStamp = DateTime.Now;
                this._radarCanTxId = RadarCanTxId;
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

        /// <summary>
        /// One 20-byte dongle frame: 0xAA 0x55, bytes 2..4 from Init, the CAN ID LSB first in bytes
        /// 5..8, the data length in byte 9, eight data bytes in 10..17, and the byte sum of bytes
        /// 2..18 in byte 19. Some constructors parse a received frame; others build one to send.
        /// </summary>
        public class CanPackage
        {
            private byte[] _uartPackage;
            private string _cmdType = "";
            private const byte UART_FORMAT_LENGTH = 20;
            
            /// <summary>
            /// Left at First, the enum default, unless a constructor sets it.
            /// </summary>
            [Browsable(false)]
            public State CanState { get; set; }

            [Browsable(false)]
            public DateTime TimeStamp { get; set; }

            public int CanBusNum;
            [Browsable(false)]
            public string CanPackageString
            {
                get
                {
                    // Hex without padding, built from bytes 5 and 6 only. Example: 0x23 and 0x01
                    // give "123".
                    string Id = ((this._uartPackage[6] << 8) | this._uartPackage[5]).ToString("X");

                    string _tmp = string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}",
                        this._uartPackage[10].ToString("X2"),
                        this._uartPackage[11].ToString("X2"),
                        this._uartPackage[12].ToString("X2"),
                        this._uartPackage[13].ToString("X2"),
                        this._uartPackage[14].ToString("X2"),
                        this._uartPackage[15].ToString("X2"),
                        this._uartPackage[16].ToString("X2"),
                        this._uartPackage[17].ToString("X2"));

                    return string.Format("[CanPackage]\tId:\t{0}\tData Field:\t{1}", Id, _tmp);

                }
            }
            [Browsable(false)]
            public ushort CanId
            {
                // 16-bit ID, LSB first. Example: byte 5 = 0x34 and byte 6 = 0x12 read as 0x1234.
                // Setting it leaves bytes 7 and 8 unchanged.
                get { return (ushort)((this._uartPackage[6] << 8) | this._uartPackage[5]); }
                set
                {
                    this._uartPackage[5] = (byte)value;
                    this._uartPackage[6] = (byte)(value >> 8);
                }
            }

            [Browsable(false)]
            public byte DataLength //用來設定CAN data的長度
            {
                // Raw byte 9. Data returns all 8 data bytes whatever this says.
                get { return this._uartPackage[9]; }
            }

            [Browsable(false)]
            public byte[] Data
            {
                get
                {
                    // A new array on each read, so changing the result does not change the
                    // package.
                    return new byte[] { _uartPackage[10],
                     _uartPackage[11], _uartPackage[12], _uartPackage[13], _uartPackage[14],
                    _uartPackage[15], _uartPackage[16], _uartPackage[17]};

                }

                set
                {
                    // SetData first reads the current CanId and then rebuilds the frame with Init,
                    // so set CanId before Data (as sendRequest does). Byte 19 keeps Init's value;
                    // CanUsbDongle.Transmit recomputes it before sending.
                    this.SetData(value, this.CanId);
                }
            }
            public string Id { get; private set; }
            public int Length { get; private set; }
            public string CmdType
            {
                get
                {
                    return _cmdType;
                }
                set
                {
                    _cmdType = "CanLog";
                }
            }
            public string CanData { get; set; }
            public long TimeStampMs { get; set; }
            /// <summary>
            /// Uses the static _frameType, so the header follows the Frame Type combo as it stands
            /// when the package is built.
            /// </summary>
            public CanPackage()
            {
                Init(_frameType);
            }
            /// <summary>
            /// Writes the full 32-bit ID into bytes 5..8 and computes the checksum, so the result
            /// of GetTxFormat is ready to send. Array.Copy throws if 10 + source.Length is more
            /// than 20.
            /// </summary>
            public CanPackage(FrameType frameType, uint canId, byte[] source)
            {
                Init(frameType);

                this._uartPackage[5] = (byte)canId;
                this._uartPackage[6] = (byte)(canId >> 8);
                this._uartPackage[7] = (byte)(canId >> 16);
                this._uartPackage[8] = (byte)(canId >> 24);
                this._uartPackage[9] = (byte)source.Length;
                Array.Copy(source, 0, this._uartPackage, 10, source.Length);
                this._uartPackage[19] = this.CalChecksum();

                this.Id = "0x" + canId.ToString("X");
                this.Length = source.Length;
                this.CanData = BitConverter.ToString(source).Replace("-", " - ");
            }

            /// <summary>
            /// Parses a received frame. A 20-byte array without the header leaves the buffer all
            /// zero and CanState at First; a bad checksum gives WrongFormat. Any other length
            /// throws.
            /// </summary>
            public CanPackage(byte[] source)
            {
                if (source.Length == UART_FORMAT_LENGTH)
                {
                    this._uartPackage = new byte[UART_FORMAT_LENGTH];
                    if (0xAA == source[0] && 0x55 == source[1])
                    {
                        int checkValue = 0;
                        for (int i = 2; i < 19; i++)
                        {
                            checkValue += source[i];
                        }
                        // checkValue is an int, so only its low byte is compared. Example: bytes
                        // 2..18 summing to 0x2C5 match a byte 19 of 0xC5.
                        if ((checkValue & 0xff) == source[19])
                        {
                            Array.Copy(source, this._uartPackage, UART_FORMAT_LENGTH);
                            CanState = State.CanMsg;
                            this.Length = this.Data.Length;
                        }
                        else
                        {
                            this.CanState = State.WrongFormat;
                        }
                    }
                }
                else
                {
                    throw new Exception("The length of byte array must be 20 or (less than 9 and bigger than 0)");
                }
            }

            /// <summary>
            /// Same checks as the one-argument parser, but a valid frame also fills Id, CmdType,
            /// Length, CanData and CanBusNum.
            /// </summary>
            public CanPackage(byte[] source, int canBusNum)
            {
                if (source.Length == UART_FORMAT_LENGTH)
                {
                    this._uartPackage = new byte[UART_FORMAT_LENGTH];
                    if (0xAA == source[0] && 0x55 == source[1])
                    {
                        int checkValue = 0;
                        for (int i = 2; i < 19; i++)
                        {
                            checkValue += source[i];
                        }
                        if ((checkValue & 0xff) == source[19])
                        {
                            Array.Copy(source, this._uartPackage, UART_FORMAT_LENGTH);
                            CanState = State.CanMsg;
                            this.Id = "0x" + this.CanId.ToString("X");
                            this.CmdType = "0x" + this.Data[0].ToString("X");
                            this.Length = this.Data.Length;
                            // BitConverter gives "01-02-03"; the Replace turns it into "01 - 02 -
                            // 03".
                            this.CanData = BitConverter.ToString(this.Data).Replace("-", " - ");
                            this.CanBusNum = canBusNum;
                        }
                        else
                        {
                            this.CanState = State.WrongFormat;
                        }
                    }
                }
                else
                {
                    throw new Exception("The length of byte array must be 20 or (less than 9 and bigger than 0)");
                }
            }

            /// <summary>
            /// Accepts 1..8 data bytes, packed by SetData under canId, or a 20-byte frame to parse;
            /// an empty array or 9..19 bytes throw. Id, Length and CanData at the end always
            /// describe source and the canId argument, even when the parsed frame holds a different
            /// ID.
            /// </summary>
            public CanPackage(byte[] source, ushort canId)
            {
                if (source.Length > 0 && source.Length < 9)
                {
                    this.SetData(source, canId);
                    this.CanState = State.CanMsg;
                }
                else if (source.Length == UART_FORMAT_LENGTH)
                {
                    this._uartPackage = new byte[UART_FORMAT_LENGTH];
                    if (0xAA == source[0] && 0x55 == source[1])
                    {
                        int checkValue = 0;
                        for (int i = 2; i < 19; i++)
                        {
                            checkValue += source[i];
                        }
                        if ((checkValue & 0xff) == source[19])
                        {
                            Array.Copy(source, this._uartPackage, UART_FORMAT_LENGTH);
                            this.CanState = State.CanMsg;
                        }
                        else
                        {
                            this.CanState = State.WrongFormat;
                        }
                    }
                }
                else
                {
                    throw new Exception("The length of byte array must be 20 or (less than 9 and bigger than 0)");
                }
                this.Id = "0x" + canId.ToString("X");
                this.CmdType = "0x" + source[0].ToString("X");
                this.Length = source.Length;
                this.CanData = BitConverter.ToString(source).Replace("-", " - ");
            }

            /// <summary>
            /// Lays out a default frame: bytes 0..9 preset, data bytes zeroed, length 8, and the
            /// same preset byte 19 for both types. The two cases differ only in byte 3. A FrameType
            /// value outside the two cases leaves all 20 bytes zero.
            /// </summary>
            private void Init(FrameType frameType)
            {
                this._uartPackage = new byte[UART_FORMAT_LENGTH];
                switch (frameType)
                {
                    case FrameType.Standard:
                        this._uartPackage[0] = 0xAA;
                        this._uartPackage[10] = 0x00;
                        this._uartPackage[1] = 0x55;
                        this._uartPackage[11] = 0x00;
                        this._uartPackage[2] = 0x01;
                        this._uartPackage[12] = 0x00;
                        this._uartPackage[3] = 0x01;
                        this._uartPackage[13] = 0x00;
                        this._uartPackage[4] = 0x01;
                        this._uartPackage[14] = 0x00;
                        this._uartPackage[5] = 0x60;
                        this._uartPackage[15] = 0x00;
                        this._uartPackage[6] = 0x00;
                        this._uartPackage[16] = 0x00;
                        this._uartPackage[7] = 0x00;
                        this._uartPackage[17] = 0x00;
                        this._uartPackage[8] = 0x00;
                        this._uartPackage[18] = 0x00;
                        this._uartPackage[9] = 0x08;
                        this._uartPackage[19] = 0x6B;
                        break;

                    case FrameType.Extended:
                        this._uartPackage[0] = 0xAA;
                        this._uartPackage[10] = 0x00;
                        this._uartPackage[1] = 0x55;
                        this._uartPackage[11] = 0x00;
                        this._uartPackage[2] = 0x01;
                        this._uartPackage[12] = 0x00;
                        this._uartPackage[3] = 0x02;
                        this._uartPackage[13] = 0x00;
                        this._uartPackage[4] = 0x01;
                        this._uartPackage[14] = 0x00;
                        this._uartPackage[5] = 0x60;
                        this._uartPackage[15] = 0x00;
                        this._uartPackage[6] = 0x00;
                        this._uartPackage[16] = 0x00;
                        this._uartPackage[7] = 0x00;
                        this._uartPackage[17] = 0x00;
                        this._uartPackage[8] = 0x00;
                        this._uartPackage[18] = 0x00;
                        this._uartPackage[9] = 0x08;
                        this._uartPackage[19] = 0x6B;
                        break;
                }
            }

            /// <summary>
            /// Rebuilds the frame from the static _frameType, then writes the 16-bit ID and the
            /// data from index 10. Byte 19 keeps Init's value. A source longer than 10 bytes throws
            /// IndexOutOfRangeException at index 20.
            /// </summary>
            private void SetData(byte[] source, ushort canId)
            {
                Init(_frameType);

                this._uartPackage[5] = (byte)canId;
                this._uartPackage[6] = (byte)(canId >> 8);
                this._uartPackage[9] = (byte)source.Length;

                for (int i = 0; i < source.Length; i++)
                {
                    this._uartPackage[10 + i] = source[i];
                }
            }

            /// <summary>
            /// Like the FrameType constructor, but takes the type from the static _frameType.
            /// source[0] is read for CmdType, so an empty array throws.
            /// </summary>
            public CanPackage(uint canId, byte[] source)
            {
                Init(_frameType);

                this._uartPackage[5] = (byte)canId;
                this._uartPackage[6] = (byte)(canId >> 8);
                this._uartPackage[7] = (byte)(canId >> 16);
                this._uartPackage[8] = (byte)(canId >> 24);
                this._uartPackage[9] = (byte)source.Length;
                Array.Copy(source, 0, this._uartPackage, 10, source.Length);
                this._uartPackage[19] = this.CalChecksum();

                this.Id = "0x" + canId.ToString("X");
                this.CmdType = "0x" + source[0].ToString("X");
                this.Length = source.Length;
                this.CanData = BitConverter.ToString(source).Replace("-", " - ");
            }
            public void Clear()
            {

            }

            /// <summary>
            /// Returns the internal array itself, so the checksum that CanUsbDongle.Transmit writes
            /// lands in this package.
            /// </summary>
            public byte[] GetTxFormat()
            {
                return this._uartPackage;
            }
            private byte CalChecksum()
            {
                UInt16 sum = 0;
                for (int i = 2; i < 19; i++)
                {
                    sum += this._uartPackage[i];
                }
                return (byte)sum;
            }
            /// <summary>
            /// Seventeen bytes sum to at most 17 * 255 = 4335, so the UInt16 cannot overflow; the
            /// cast keeps the low byte.
            /// </summary>
            public static byte CalChecksum(byte[] _data)
            {
                UInt16 sum = 0;
                for (int i = 2; i < 19; i++)
                {
                    sum += _data[i];
                }
                return (byte)sum;
            }  
        }

        public enum TxInterface
        {
            CanDoungle,
            KvaserCanAdapterHmiCan,
            KvaserCanAdapterPrivateCan
        }
        public enum Direction
        {
            Rx,
            Tx
        }
        /// <summary>
        /// First is the default value. Parsing constructors leave it in place when a 20-byte input
        /// lacks the header.
        /// </summary>
        public enum State
        {
            First,
            CanMsg,
            WrongFormat
        }
        public enum ServiceAck
        {
            Yes,
            No,
            Reset
        }
        /// <summary>
        /// Values match cbFrameType's item indexes, which is why the handlers cast SelectedIndex
        /// straight to this type.
        /// </summary>
        public enum FrameType
        {
            Standard = 0,
            Extended = 1
        }

        public byte[] In { get; set; }
        /// <summary>
        /// Shared by every control and every CanPackage. The Frame Type handlers and
        /// SerialClient.SetFrameType write it; CanPackages built without an explicit type read it.
        /// </summary>
        public static FrameType _frameType;

        private Timer _timerReceiving = new Timer();

        public CanUsbDongle _canUsbDongle = CanUsbDongle.CanUsbDongleInstance;
        /// <summary>
        /// InitializeComponent runs first because InitComport and initBitRateList use the
        /// designer's controls. The first list entry is selected only if a port was found.
        /// </summary>
        public UserControlCanDongle()
        {
            InitializeComponent();
            InitComport();
            if (cbComPort.Items.Count > 0)
            {
                cbComPort.SelectedIndex = 0;
            }
            _canUsbDongle._client.OnReceiving += ReceiveHandler;
            initBitRateList();
            
        }

        public void initBitRateList()
        {
           
            // Setting SelectedIndex raises SelectedIndexChanged, whose handler already copies it
            // to _frameType. Index 2 of the rate list is 500kbps.
            cbFrameType.SelectedIndex = 0;
            _frameType = (FrameType)cbFrameType.SelectedIndex;
            cbCanBaudRate.SelectedIndex = 2;
        }

        /// <summary>
        /// Start times, in ms since midnight, keyed by the caller's wait name. An entry exists only
        /// while that wait is running.
        /// </summary>
        Dictionary<string, int> startSecBuf = new Dictionary<string, int>();
        private int getMs()
        {
            // Milliseconds since local midnight, from one reading of the clock. An interval
            // spanning midnight gives a negative difference, so runtimeMs takes it modulo one day.
            DateTime now = DateTime.Now;
            return (now.Hour * 3600 + now.Minute * 60 + now.Second) * 1000 + now.Millisecond;
        }
        private void removeStartSec(string _startIdx)
        {
            startSecBuf.Remove(_startIdx);
        }
        /// <summary>
        /// The first call for a name records the start and returns true. Later calls return true
        /// until more than _ms has passed; then they remove the entry and return false. Example: a
        /// start at 1000 with _ms 5000 gives true at 5999 and false at 6001.
        /// </summary>
        private bool runtimeMs(int _ms, string _startIdx)
        {
            int end = getMs();
            if (!startSecBuf.ContainsKey(_startIdx))
            {
                startSecBuf.Add(_startIdx, end);
                return true;
            }
            else
            {
                // Example across midnight: a start of 86399000 and a reading of 2000 give (2000 -
                // 86399000 + 86400000) % 86400000 = 3000 ms.
                if ((end - startSecBuf[_startIdx] + 86400000) % 86400000 > _ms)
                {
                    startSecBuf.Remove(_startIdx);
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Spins without pumping messages until runtimeMs reports more than _ms. Its final false
        /// call removes the "DelayMs" entry, so the next call starts a fresh wait.
        /// </summary>
        private void DelayMs(int _ms)
        {
            while (runtimeMs(_ms, "DelayMs")) ;
        }
        /// <summary>
        /// Starts from a default package so the header follows _frameType; CanId is set before Data
        /// because the Data setter rebuilds the frame around the current ID. Data longer than 10
        /// bytes throws in SetData.
        /// </summary>
        public bool sendRequest(ushort _RequestId, byte[] _Out)
        {
            CanPackage _Canpkg = new CanPackage();
            _Canpkg.CanId = _RequestId;
            _Canpkg.Data = _Out;
            
            if (_canUsbDongle.Transmit(_Canpkg.GetTxFormat()))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Polls without sleeping, taking the lock on each pass, for up to 5 s. It returns the 8
        /// data bytes stored under _ResponseId once bSerialReceiving is set; a frame stored before
        /// the call also counts. On timeout it returns an empty array. runtimeMs drops the
        /// "ReceiveData1" entry on timeout, and removeStartSec drops it on success, so each call
        /// gets its own 5 s.
        /// </summary>
        public byte[] ReceiveData(ushort _ResponseId)
        {
            while(runtimeMs(5000, "ReceiveData1")) lock (_canUsbDongle._client.ReceiveDataBuf)
            {
                if (_canUsbDongle._client.bSerialReceiving
                    && _canUsbDongle._client.ReceiveDataBuf.ContainsKey(_ResponseId))
                {
                    // After OnSerialReceiving's Clear and Add, Count is 1, so bufSeq is 0, the key
                    // it used.
                    int bufSeq = _canUsbDongle._client.ReceiveDataBuf[_ResponseId].Count - 1;
                    if (_canUsbDongle._client.ReceiveDataBuf[_ResponseId].ContainsKey(bufSeq))
                    {
                        byte[] _CanCmd = _canUsbDongle._client.ReceiveDataBuf[_ResponseId][bufSeq];
                        // Removing the ID clears the frame kept for it, so the next call waits
                        // for a frame that arrives later.
                        _canUsbDongle._client.ReceiveDataBuf.Remove(_ResponseId);

                        // Cleared so a later call waits until the next frame is stored before
                        // looking again.
                        _canUsbDongle._client.bSerialReceiving = false;

                        removeStartSec("ReceiveData1");
                        
                        return _CanCmd;
                    }
                }
            }

            _canUsbDongle._client.bSerialReceiving = false;

            return new byte[0];
        }

        /// <summary>
        /// Like ReceiveData above, but a frame counts only if its bytes from offset onward match
        /// _CanCmd. A mismatch discards that frame and keeps waiting until 5 s pass. Example:
        /// offset 1 with _CanCmd {0x50, 0x01} accepts 10 50 01 … and rejects 10 50 02 …. An empty
        /// _CanCmd never matches, and offset plus its length must stay within 8.
        /// </summary>
        public byte[] ReceiveData(ushort _ResponseId, int offset, byte[] _CanCmd)
        {
            while ( runtimeMs(5000, "ReceiveData2")) lock (_canUsbDongle._client.ReceiveDataBuf)
            {
                if (_canUsbDongle._client.bSerialReceiving
                    && _canUsbDongle._client.ReceiveDataBuf.ContainsKey(_ResponseId))
                {
                    int bufSeq = _canUsbDongle._client.ReceiveDataBuf[_ResponseId].Count - 1;
                    if (_canUsbDongle._client.ReceiveDataBuf[_ResponseId].ContainsKey(bufSeq))
                    {
                        byte[] _CanRec = _canUsbDongle._client.ReceiveDataBuf[_ResponseId][bufSeq];
                        _canUsbDongle._client.ReceiveDataBuf.Remove(_ResponseId);

                        for (int cmdDataSeq = 0; cmdDataSeq < _CanCmd.Length; cmdDataSeq++)
                        {
                            if (_CanRec[cmdDataSeq + offset] != _CanCmd[cmdDataSeq])
                            {
                                // The flag is cleared so the loop waits for a newer frame; the
                                // rejected frame was already removed above.
                                _canUsbDongle._client.bSerialReceiving = false;
                                break;
                            }
                            else
                            {
                                if ((cmdDataSeq + 1) == _CanCmd.Length)
                                {
                                    _canUsbDongle._client.bSerialReceiving = false;
                                    removeStartSec("ReceiveData2");
                                    return _CanRec;
                                }
                            }
                        }
                    }
                }
            }

            _canUsbDongle._client.bSerialReceiving = false;

            return new byte[0];
        }

        private void ReceiveHandler(object sender, DataStreamEventArgs e)
        {
        }

        /// <summary>
        /// Refreshes the header, type, rate, option bytes and checksum in the shared settings
        /// frame, zeroes bytes 5..8 and 11..12, and writes the filter ID LSB first into bytes 9 and
        /// 10. Example: 0x7E0 gives 0xE0 and 0x07. Transmit recomputes byte 19 after these edits.
        /// </summary>
        public bool setFilterID(ushort canId)
        {
           byte[] FrameParameters = _canUsbDongle.SettingFrameType(cbFrameType.SelectedIndex, cbCanBaudRate.SelectedIndex);
            //Set CAN ID to 0
            FrameParameters[5] = 0;
            FrameParameters[6] = 0;
            FrameParameters[7] = 0;
            FrameParameters[8] = 0;
            //Set RADAR CAN ID
            FrameParameters[9] = (byte)(canId & 0xff);
            FrameParameters[10] = (byte)((canId >> 8) & 0xff);
            FrameParameters[11] = 0x00;
            FrameParameters[12] = 0x00;

            return _canUsbDongle.Transmit(FrameParameters);
        }
        /// <summary>
        /// Returns true whatever happens. More than 10 IDs are refused by SettingCustomRxId without
        /// sending.
        /// </summary>
        public bool setFilterIDList(uint[] IDList)    //0~10個ID可設定, Max=0x0000000~0xFFFFFFFF
        {
            _canUsbDongle.SettingDongleRxId(IDList);
            return true;
        }
         /// <summary>
         /// A selected port is needed, since SelectedIndex -1 throws. On success it locks the port,
         /// type and rate combos and opens the log. After 0.5 s it sends the clear-filter command,
         /// waits 1 s, then sends the settings frame built from the combos. Both sleeps block the
         /// UI thread for about 1.5 s.
         /// </summary>
         public bool connect()
        {
            //Connect serial port

            if (!_canUsbDongle.OpenCanUsb(cbComPort.Items[cbComPort.SelectedIndex].ToString(),1228800))
            {
                MessageBox.Show(this, "通訊埠無法開啟", "序列埠錯誤", MessageBoxButtons.OK, MessageBoxIcon.Error);
                pSwitchStatus.BackColor = System.Drawing.Color.Red;
                return false;
            }
            pSwitchStatus.BackColor = System.Drawing.Color.LightGreen;
            cbComPort.Enabled = false;
            cbFrameType.Enabled = false;
            cbCanBaudRate.Enabled = false;

            CAN.LogCAN = new Log("Dongle", GlobalVar.MainDirPath);            
   
            Thread.Sleep(500);     // 避免剛開啟COM port, 就送指令
            //Reset Dongle表格
            _canUsbDongle.SettingDongleRxId();
            Thread.Sleep(1000);      //避免timeout時Dongle不會回應, S:
            //設定Frame type和Can Baud Rate
            _canUsbDongle.Transmit(_canUsbDongle.SettingFrameType(cbFrameType.SelectedIndex, cbCanBaudRate.SelectedIndex));
             
            //change the button name to 'Close'
            btnConnectDongle.Text = "Close";

            return true;
        }
        /// <summary>
        /// Sends the clear-filter command while the port is still open, then stops the reader and
        /// closes the port. It then closes the log, unlocks the combos and empties the receive
        /// buffer.
        /// </summary>
        public void disconnect()
        {
            //change the button name to 'Open'
            btnConnectDongle.Text = "Open";
            _canUsbDongle.ClearFilteredIdSetting();
            _canUsbDongle.CloseConn();
            _canUsbDongle.CloseCanUsb();
            CAN.LogCAN.close();       //Close CAN log
            pSwitchStatus.BackColor = System.Drawing.Color.Red;

            cbComPort.Enabled = true;
            cbFrameType.Enabled = true;
            cbCanBaudRate.Enabled = true;

            _canUsbDongle._client.ReceiveDataBuf.Clear();
        }

        /// <summary>
        /// The button text holds the connection state: "Open" means the port is closed, and "Close"
        /// means it is open.
        /// </summary>
        private void btnComportSwitch_Click(object sender, EventArgs e)
        {
            //disconnect if the button's name is 'Close'
            //else, connect
            if (btnConnectDongle.Text == "Open")
            {
                connect();
            }
            else if (btnConnectDongle.Text == "Close")
            {
                disconnect();
            }
        }
        /// <summary>
        /// Queries WMI's Win32_PnPEntity for captions containing both "(COM" and "USB-SERIAL". On a
        /// ManagementException it shows the message and returns the captions collected so far.
        /// </summary>
        private List<string> GetSerialPortNames()
        {
            List<string> nameArr = new List<string>();
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_PnPEntity");

                foreach (ManagementObject queryObj in searcher.Get())
                {
                    if (queryObj["Caption"] != null && queryObj["Caption"].ToString().Contains("(COM") && (queryObj["Caption"].ToString().Contains("USB-SERIAL")))
                    {
                        nameArr.Add(queryObj["Caption"].ToString());
                    }
                }
            }
            catch (ManagementException e)
            {
                MessageBox.Show(e.Message);
            }
            return nameArr;
        }

        /// <summary>
        /// Rebuilds the list in numeric port order, keeping only ports that appear in a USB-SERIAL
        /// caption, then appends Refresh. With no match, the button and combos stay disabled and
        /// Refresh is not added.
        /// </summary>
        public void InitComport()
        {
            
            this.cbComPort.Items.Clear();
            this.btnConnectDongle.Enabled=false;
            cbFrameType.Enabled = false;
             cbCanBaudRate.Enabled = false;
            List<string> nameArr_Windows = GetSerialPortNames();
            List<string> Comport = new List<string>(SerialPort.GetPortNames());
            if (Comport.Count > 0)
            {
                Comparison<String> comparison = delegate (string name1, string name2)
                {
                    // Remove(0, 3) drops the "COM" prefix so ports sort by number. Example: COM12
                    // against COM3 gives 12 - 3 = 9, so COM3 comes first, where a text sort would
                    // put COM12 first.
                    int number1 = Convert.ToInt32(name1.Remove(0, 3));
                    int number2 = Convert.ToInt32(name2.Remove(0, 3));

                    return number1 - number2;
                };

                Comport.Sort(comparison);

                for (int i = 0; i < Comport.Count; i++)
                {
                    foreach (var item in nameArr_Windows)
                    {
                        // Matching the name in parentheses keeps COM1 from matching a caption that
                        // contains (COM10).
                        if (item.Contains("(" + Comport[i] + ")"))
                        {
                            this.cbComPort.Items.Add(Comport[i]);
                        }
                    }
                }
            }
            Comport.Clear();

             if (cbComPort.Items.Count > 0)
            {
                this.btnConnectDongle.Enabled = true;
                cbFrameType.Enabled = true;
                cbCanBaudRate.Enabled = true;
                cbComPort.Items.Add(_COMPORT_REFRESHING);
            }
            
        }

         private void cbCanBaudRate_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Keeps the static _frameType in step with the combo, so CanPackages built afterwards use
        /// the chosen header.
        /// </summary>
        private void cbFrameType_SelectedIndexChanged(object sender, EventArgs e)
        {
            _frameType = (FrameType)cbFrameType.SelectedIndex;
        }
        
        private void cbComPort_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// When nothing is selected (empty text), a click rebuilds the list and selects its first
        /// entry.
        /// </summary>
        private void cbComPort_MouseClick(object sender, MouseEventArgs e)
        {
            if (cbComPort.Text == "")
            {
                InitComport();
                foreach (var item in cbComPort.Items)
                {
                    cbComPort.SelectedItem = item.ToString();
                    break;
                }
            }
        }

        /// <summary>
        /// Choosing Refresh rebuilds the list and selects its first entry, which is a port because
        /// Refresh is appended last, so the handler does not run again for Refresh. If no port is
        /// found the list is empty and nothing is selected.
        /// </summary>
        private void cbComPort_TextChanged(object sender, EventArgs e)
        {
            if (cbComPort.Text == _COMPORT_REFRESHING)
            {
                InitComport();

                foreach (var item in cbComPort.Items)
                {
                    cbComPort.SelectedItem = item.ToString();
                    break;
                }
            }
        }
    }
}
