// Stand-in for PEAK's PCAN-Basic API (its native driver and the PEAK hardware are absent here).
// Only the members UserControlCanPeakFD calls. One channel, PCAN_USBBUS1, is attached while the
// environment variable PCAN_STANDIN_PORT names a TCP port on 127.0.0.1, where the device
// stand-in (stubs/CanBusStandIn, mode peak) plays the bus. A frame on that link is 13 bytes:
// the ID (4 bytes, low byte first), the length, then 8 data bytes.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using TPCANHandle = System.UInt16;

namespace Peak.Can.Basic
{
    public enum TPCANStatus : uint
    {
        PCAN_ERROR_OK = 0x00000,
        PCAN_ERROR_XMTFULL = 0x00001,
        PCAN_ERROR_QRCVEMPTY = 0x00020,
        PCAN_ERROR_ILLHW = 0x01400,
        PCAN_ERROR_INITIALIZE = 0x40000,
    }

    public enum TPCANBaudrate : ushort
    {
        PCAN_BAUD_1M = 0x0014,
        PCAN_BAUD_500K = 0x001C,
        PCAN_BAUD_250K = 0x011C,
        PCAN_BAUD_125K = 0x031C,
    }

    public enum TPCANMessageType : byte
    {
        PCAN_MESSAGE_STANDARD = 0x00,
    }

    public enum TPCANMode : byte
    {
        PCAN_MODE_STANDARD = 0x00,
    }

    public enum TPCANParameter : byte
    {
        PCAN_MESSAGE_FILTER = 0x04,
        PCAN_CHANNEL_CONDITION = 0x0D,
    }

    public struct TPCANMsg
    {
        public uint ID;
        public TPCANMessageType MSGTYPE;
        public byte LEN;
        public byte[] DATA;
    }

    public static class PCANBasic
    {
        public const TPCANHandle PCAN_USBBUS1 = 0x51;
        public const uint PCAN_CHANNEL_UNAVAILABLE = 0x00;
        public const uint PCAN_CHANNEL_AVAILABLE = 0x01;
        public const uint PCAN_FILTER_OPEN = 0x01;

        private class Channel
        {
            public TcpClient Client;
            public NetworkStream Stream;
            public ConcurrentQueue<TPCANMsg> Received = new ConcurrentQueue<TPCANMsg>();
            public List<uint[]> Ranges = new List<uint[]>();
            public bool FilterOpen = true;
        }

        private static readonly Dictionary<TPCANHandle, Channel> channels = new Dictionary<TPCANHandle, Channel>();

        private static int standInPort()
        {
            int port;
            return int.TryParse(Environment.GetEnvironmentVariable("PCAN_STANDIN_PORT"), out port) ? port : 0;
        }

        public static TPCANStatus GetValue(TPCANHandle Channel, TPCANParameter Parameter, out uint NumericBuffer, uint BufferLength)
        {
            // Parameter and BufferLength are ignored here: every parameter reads back channel
            // availability, and an initialized channel still reads as available, where PCAN-Basic
            // answers each parameter with its own value.
            NumericBuffer = (Channel == PCAN_USBBUS1 && standInPort() != 0) ? PCAN_CHANNEL_AVAILABLE : PCAN_CHANNEL_UNAVAILABLE;
            return TPCANStatus.PCAN_ERROR_OK;
        }

        public static TPCANStatus Initialize(TPCANHandle Channel, TPCANBaudrate Btr0Btr1)
        {
            // Btr0Btr1 is ignored, so any bit rate opens the channel; frames cross the TCP link
            // with no bus timing.
            if (Channel != PCAN_USBBUS1 || standInPort() == 0)
            {
                return TPCANStatus.PCAN_ERROR_ILLHW;
            }
            lock (channels)
            {
                if (channels.ContainsKey(Channel))
                {
                    return TPCANStatus.PCAN_ERROR_INITIALIZE;
                }
                Channel ch = new Channel();
                try
                {
                    ch.Client = new TcpClient("127.0.0.1", standInPort());
                    ch.Stream = ch.Client.GetStream();
                }
                catch (SocketException)
                {
                    return TPCANStatus.PCAN_ERROR_ILLHW;
                }
                channels[Channel] = ch;
                Thread reader = new Thread(() => receive(ch));
                reader.IsBackground = true;
                reader.Start();
            }
            return TPCANStatus.PCAN_ERROR_OK;
        }

        private static void receive(Channel ch)
        {
            byte[] frame = new byte[13];
            try
            {
                while (true)
                {
                    int got = 0;
                    while (got < frame.Length)
                    {
                        int n = ch.Stream.Read(frame, got, frame.Length - got);
                        if (n <= 0)
                        {
                            return;
                        }
                        got += n;
                    }
                    TPCANMsg msg = new TPCANMsg();
                    msg.ID = BitConverter.ToUInt32(frame, 0);
                    msg.LEN = Math.Min(frame[4], (byte)8);
                    msg.DATA = new byte[8];
                    Array.Copy(frame, 5, msg.DATA, 0, 8);
                    if (passes(ch, msg.ID))
                    {
                        ch.Received.Enqueue(msg);
                    }
                }
            }
            catch (Exception)
            {
                // the link closed with Uninitialize
            }
        }

        private static bool passes(Channel ch, uint id)
        {
            lock (ch.Ranges)
            {
                if (ch.FilterOpen)
                {
                    return true;
                }
                foreach (uint[] range in ch.Ranges)
                {
                    if (id >= range[0] && id <= range[1])
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        private static Channel find(TPCANHandle Channel)
        {
            lock (channels)
            {
                Channel ch;
                return channels.TryGetValue(Channel, out ch) ? ch : null;
            }
        }

        public static TPCANStatus Uninitialize(TPCANHandle Channel)
        {
            Channel ch = find(Channel);
            if (ch == null)
            {
                return TPCANStatus.PCAN_ERROR_INITIALIZE;
            }
            lock (channels)
            {
                channels.Remove(Channel);
            }
            ch.Client.Close();
            return TPCANStatus.PCAN_ERROR_OK;
        }

        public static TPCANStatus Read(TPCANHandle Channel, out TPCANMsg MessageBuffer)
        {
            MessageBuffer = new TPCANMsg();
            Channel ch = find(Channel);
            if (ch == null)
            {
                return TPCANStatus.PCAN_ERROR_INITIALIZE;
            }
            return ch.Received.TryDequeue(out MessageBuffer) ? TPCANStatus.PCAN_ERROR_OK : TPCANStatus.PCAN_ERROR_QRCVEMPTY;
        }

        public static TPCANStatus Write(TPCANHandle Channel, ref TPCANMsg MessageBuffer)
        {
            Channel ch = find(Channel);
            if (ch == null)
            {
                return TPCANStatus.PCAN_ERROR_INITIALIZE;
            }
            // MSGTYPE is not carried in the 13-byte frame, and received messages always keep the
            // standard type, so extended frames are not told apart here as PCAN-Basic tells them.
            byte[] frame = new byte[13];
            BitConverter.GetBytes(MessageBuffer.ID).CopyTo(frame, 0);
            frame[4] = Math.Min(MessageBuffer.LEN, (byte)8);
            Array.Copy(MessageBuffer.DATA, 0, frame, 5, Math.Min(MessageBuffer.DATA.Length, 8));
            try
            {
                lock (ch)
                {
                    ch.Stream.Write(frame, 0, frame.Length);
                }
            }
            catch (Exception)
            {
                return TPCANStatus.PCAN_ERROR_XMTFULL;
            }
            return TPCANStatus.PCAN_ERROR_OK;
        }

        /// <summary>
        /// Each call lets one more ID range through; the first one closes the open filter.
        /// </summary>
        public static TPCANStatus FilterMessages(TPCANHandle Channel, uint FromID, uint ToID, TPCANMode Mode)
        {
            // Mode is ignored: a range passes matching IDs of either frame type, where PCAN-Basic
            // applies the range to 11-bit or 29-bit IDs by Mode.
            Channel ch = find(Channel);
            if (ch == null)
            {
                return TPCANStatus.PCAN_ERROR_INITIALIZE;
            }
            lock (ch.Ranges)
            {
                ch.FilterOpen = false;
                ch.Ranges.Add(new uint[] { FromID, ToID });
            }
            return TPCANStatus.PCAN_ERROR_OK;
        }

        /// <summary>
        /// PCAN_MESSAGE_FILTER: PCAN_FILTER_OPEN lets every ID through again, any other value
        /// lets none through.
        /// </summary>
        public static TPCANStatus SetValue(TPCANHandle Channel, TPCANParameter Parameter, ref uint NumericBuffer, uint BufferLength)
        {
            // Parameter and BufferLength are ignored: every call resets the filter as
            // PCAN_MESSAGE_FILTER would, where PCAN-Basic sets whichever parameter is named.
            Channel ch = find(Channel);
            if (ch == null)
            {
                return TPCANStatus.PCAN_ERROR_INITIALIZE;
            }
            lock (ch.Ranges)
            {
                ch.Ranges.Clear();
                ch.FilterOpen = NumericBuffer == PCAN_FILTER_OPEN;
            }
            return TPCANStatus.PCAN_ERROR_OK;
        }
    }
}
