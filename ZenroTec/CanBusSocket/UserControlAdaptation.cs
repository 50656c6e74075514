using CANDeviceSelector;
using CANDeviceSelector.CanBusSocket;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

namespace ZenroTec.CanBusSocket
{
    /// <summary>
    /// Hosts the CAN device selector and lists the defines of the vehicles in the app file.
    /// </summary>
    public partial class UserControlAdaptation : UserControl
    {
        private UserControlCanDeviceSelector _UserControlCanDeviceSelector;
        private Database _Database = new Database();

        /// <summary>
        /// A null process takes Fm_CanBus.process, which fills GlobalVar.
        /// </summary>
        public UserControlAdaptation(string _AppPath, Func<uint, byte[], bool> _process)
        {
            InitializeComponent();
            _UserControlCanDeviceSelector = new UserControlCanDeviceSelector(connect, disconnect, _process ?? Fm_CanBus.process);
            pnlDevice.Controls.Add(_UserControlCanDeviceSelector);

            _Database._vehicle.setVehicleBuf(_AppPath);
            _Database._spec.setSpecBuf(_AppPath);
            _Database._VSCode.setVSCodeBuf(_AppPath);
            foreach (var _vehicle in _Database._vehicle.VehicleBuf.Values)
            {
                if (_vehicle.define == null)
                {
                    continue;
                }
                foreach (var _define in _vehicle.define.Values)
                {
                    Database.DictionaryList[_define.name] = new Database._Dictionary_(dgvDefine, _define.name, _define.caption);
                    dgvDefine.Rows.Add(Database.DictionaryList[_define.name].Row);
                }
            }
        }

        /// <summary>
        /// 連線 CAN
        /// </summary>
        private Boolean connect()
        {
            return true;
        }

        /// <summary>
        /// 斷線 CAN
        /// </summary>
        private Boolean disconnect()
        {
            return true;
        }

        /// <summary>
        /// Broadcasts the version request; each 0x46 reply gives the radar number in byte 1 and
        /// six ASCII version characters in bytes 2..7. Empty when no adapter is open.
        /// </summary>
        public Dictionary<int, string> readAllRadarVersion()
        {
            Dictionary<int, string> _versions = new Dictionary<int, string>();
            CAN.Broadcast(new byte[8] { 0x06, 0, 0, 0, 0, 0, 0, 0 });
            foreach (byte[] _reply in GlobalVar.BroadcastReceive.Values)
            {
                _versions[_reply[1]] = Encoding.ASCII.GetString(_reply, 2, 6).TrimEnd('\0');
            }
            return _versions;
        }
    }
}
