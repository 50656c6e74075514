/*
 * Decodes incoming CAN frames by response ID and stores what it finds in the shared GlobalVar
 * fields and in the CAN text buffers, while also hosting the device selector and group selector
 * controls. The device selector is handed three delegates: connect, disconnect and the static
 * frame handler. The first frame with ID 0x71 or 0x81 fixes the channel name and programming IDs
 * that later frames are matched against. The connect and disconnect callbacks return true without
 * doing anything.
 */
using CANDeviceSelector.CanBusSocket;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.IO.Compression;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;



namespace CANDeviceSelector
{
    public partial class Fm_CanBus : Form
    {
        private UserControlCanDeviceSelector _UserControlCanDeviceSelector;
        public Fm_CanBus()
        {
            this.InitializeComponent();
            // The selector gets the connect and disconnect callbacks and the static frame decoder
            // as delegates.
            _UserControlCanDeviceSelector = new UserControlCanDeviceSelector(ConnectCAN, DisconnectCAN, process);
            pnlProgramming.Controls.Add(_UserControlCanDeviceSelector);

            UserControlCanGroupDeviceSelector _UserControlCanGroupDeviceSelector = new UserControlCanGroupDeviceSelector();
            pnlGroupDevice.Controls.Add(_UserControlCanGroupDeviceSelector);

        }

        /// <summary>
        /// Tests the ID branches in order, so only the first match runs, and returns false on every
        /// path; every branch reads _Data by fixed index and needs the bytes it uses to be present.
        /// </summary>
        public static bool process(UInt32 ResponseID, byte[] _Data)
        {

            // Only the first 0x71 or 0x81 frame sets the channel; later ones leave it alone. A
            // first 0x81 frame sets ResponseProgID to 0x81, so the same frame then also matches
            // the programming branch below.
            if (GlobalVar.CanBusChannel == "")
            {
                if (ResponseID == 0x71)
                {
                    GlobalVar.CanBusChannel = "HCAN";
                    GlobalVar.RequestProgID = 0x70;
                    GlobalVar.ResponseProgID = 0x71;
                }
                else if (ResponseID == 0x81)
                {
                    GlobalVar.CanBusChannel = "PCAN";
                    GlobalVar.RequestProgID = 0x80;
                    GlobalVar.ResponseProgID = 0x81;
                }
            }

            if (ResponseID == 0x08)
            {
                UInt16 frameNumber = 0;
                // Big-endian from bytes 0 and 1, e.g. 0x01, 0x2C gives 300; it is stored only when
                // the top three bits of byte 2 are zero.
                frameNumber = _Data[0];
                frameNumber = (UInt16)(frameNumber << 8);
                frameNumber = (UInt16)(frameNumber | _Data[1]);
                if ((_Data[2] >> 5) == 0x00)
                {
                    GlobalVar.RadarSystemConfiguration = _Data[4];
                    GlobalVar.RadarSystemConfiguration = (UInt16)(GlobalVar.RadarSystemConfiguration << 8);
                    GlobalVar.RadarSystemConfiguration = (UInt16)(GlobalVar.RadarSystemConfiguration | _Data[5]);

                    GlobalVar.FrameNumber = frameNumber.ToString();
                    GlobalVar.RadarMode = "Controller";
                }
            }
            else if (ResponseID == GlobalVar.ResponseProgID)
            {
                // Copies exactly eight bytes, so shorter data throws; using the current Count as
                // the key numbers replies 0, 1, 2 in order of arrival.
                if (_Data[0] == 0x46)
                {
                    byte[] reply = new byte[8];
                    for (int i = 0; i < reply.Length; i++)
                    {
                        reply[i] = _Data[i];
                    }
                    GlobalVar.BroadcastReceive.Add(GlobalVar.BroadcastReceive.Count, reply);
                }
                else if (_Data[0] == 0xD4)
                {
                    // Bytes 2 to 7 carry six ASCII characters each; when byte 1 is 0x1f, a
                    // follow-up request goes out on the programming request ID.
                    GlobalVar.AllParamStr = GlobalVar.AllParamStr + Encoding.ASCII.GetString(_Data, 2, 6);
                    if (_Data[1] == 0x1f)
                    {
                        CAN.sendRequest(GlobalVar.RequestProgID, new byte[8] { 0x94, 4, 0, 0, 0, 0, 0, 0 });
                    }
                }

            }
            else if ((ResponseID & 0xFFF0) == 0x30)
            {
                // The mask matches IDs 0x30 to 0x3F and overwrites any channel set before.
                GlobalVar.CanBusChannel = "HCAN";
            }
            else if (ResponseID >= 0x50 && ResponseID <= 0x56)
            {
                UInt16 frameNumber = 0;
                if (_Data[0] == 0x62)
                {
                    // Frame number from bytes 3 and 4, big-endian, only when byte 0 is 0x62; PCAN
                    // is set only if no channel was found yet.
                    frameNumber = _Data[3];
                    frameNumber = (UInt16)(frameNumber << 8);
                    frameNumber = (UInt16)(frameNumber | _Data[4]);
                    GlobalVar.FrameNumber = frameNumber.ToString();
                    GlobalVar.RadarMode = "TSDM";
                }
                if (GlobalVar.CanBusChannel == "")
                {
                    GlobalVar.CanBusChannel = "PCAN";
                }
            }
            else if (checkCanConsoleResponseID(ResponseID))
            {
                // While a yaw-rate buffer for this ID exists and is non-empty, text goes there instead
                // of the console buffer. Trailing NUL padding is stripped before appending.
                if (CAN.YawRateCailbrationStrBuf.ContainsKey((UInt16)ResponseID) && CAN.YawRateCailbrationStrBuf[(UInt16)ResponseID] != "")
                {
                    CAN.YawRateCailbrationStrBuf[(UInt16)ResponseID] = CAN.YawRateCailbrationStrBuf[(UInt16)ResponseID] + Encoding.ASCII.GetString(_Data, 0, 8).Trim('\0');
                }
                else
                {
                    CAN.CANConsoleStrBuf[(UInt16)ResponseID] = CAN.CANConsoleStrBuf[(UInt16)ResponseID] + Encoding.ASCII.GetString(_Data, 0, 8).Trim('\0');
                }
            }
            return false;

        }

        /// <summary>
        /// 檢查CAN Console的ResponseID
        /// </summary>
        private static bool checkCanConsoleResponseID(UInt32 _ResponseID)
        {
            // Accepts 1905 to 1911 inclusive, seven IDs in all.
            if ((_ResponseID >= 1905) && (_ResponseID <= 1905 + 6))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 連線 CAN
        /// </summary>
        private Boolean ConnectCAN()
        {
            return true;
        }

        /// <summary>
        /// 斷線 CAN
        /// </summary>
        private Boolean DisconnectCAN()
        {
            return true;
        }

        /// <summary>
        /// Reads a zip archive from a fixed path, opens its first entry and copies it into memory;
        /// an archive with no entries throws on Entries[0].
        /// </summary>
        private void btnZip_Click(object sender, EventArgs e)
        {
            var path = @"C:\Users\user01\Desktop\標定測試\標準版\LOG\新增資料夾\2021.11.29.14.azr";
            var file = File.ReadAllBytes(path);
            MemoryStream mStream = new MemoryStream(file);
            using (var archive = new ZipArchive(mStream, ZipArchiveMode.Read))
            {
                Stream stream2 = archive.GetEntry(archive.Entries[0].FullName).Open();
                if (stream2 != null)
                {
                    using (stream2)
                    using (MemoryStream ms = new MemoryStream())
                    {
                        stream2.CopyTo(ms);
                        Byte[] decompressBytes = ms.ToArray();
                        return;
                    }
                }
                stream2.Seek(0, SeekOrigin.Begin);
            }
        }
    }
}
