/*
 * Holds static state shared by the frame decoder and the rest of the program, with helpers for
 * building file paths and lists of CAN IDs. The programming IDs start at 0x70/0x71 and are
 * replaced when the decoder detects the channel.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace CANDeviceSelector
{
    class GlobalVar
    {
        public static string MainDirPath = "";
        public static string CanBusChannel = "";
        public static string RadarMode = "";
        public static UInt16 RequestProgID = 0x70;
        public static UInt16 ResponseProgID = 0x71;
        public static string FrameNumber = "";
        public static Dictionary<int, byte[]> BroadcastReceive = new Dictionary<int, byte[]>();
        public static UInt16 RadarSystemConfiguration = 0;
        public static UInt16 AllRadarSystemConfiguration = 126;
        public static string ControllerVersion = "";
        public static string AllParamStr = "";

        public delegate void Del(string message);

        /// <summary>
        /// 取得主要路徑，如無則自動產生目錄
        /// </summary>
        public static string getMainPath(string _DirName, string _FileName)
        {
            // Returns "" unless both names are non-empty; otherwise creates the folder under
            // MainDirPath if needed, e.g. "D:\App", "Log", "a.txt" gives "D:\App\Log\a.txt". With
            // MainDirPath empty the path is relative.
            if ((_DirName != "") && (_FileName != ""))
            {
                string WorkPath = Path.Combine(MainDirPath, _DirName);
                if (!Directory.Exists(WorkPath))
                {
                    Directory.CreateDirectory(WorkPath);

                }
                WorkPath = Path.Combine(WorkPath, _FileName);

                return WorkPath;
            }
            else
            {
                return "";
            }
        }


        /// <summary>
        /// Returns 16 consecutive IDs, e.g. 0x770 gives 0x770 through 0x77F; the unchecked cast
        /// wraps values past 0xFFFFFFFF to 0.
        /// </summary>
        public static UInt32[] getIDArray(UInt32 _id)
        {
            List<UInt32> _list = new List<UInt32>();
            for (int i = 0; i < 16; i++)
            {
                _list.Add((UInt32)(_id + i));
            }
            return _list.ToArray();
        }


        public static UInt32[] getFilterResponseIDList()
        {
            // A new array of these four IDs in this order is built on each call.
            List<UInt32> _list = new List<uint>() {
                                                    0x31,
                                                    0x32,
                                                    0x23,
                                                    0x36
                                                };

            return _list.ToArray();

        }



    }
}
