/*
 * Fills the form's panel with a UserControlAdaptation built from a .cubapp path. The default
 * constructor uses a fixed file in the APP folder of the working directory; the other constructor
 * takes the path from its caller. The button asks the control for all radar versions and lists
 * them in a message box.
 */
using ZenroTec.CanBusSocket;
using System;
using System.IO;
using System.Windows.Forms;

namespace ZenroTec
{
    public partial class FormMain : Form
    {
        private UserControlAdaptation _UserControlAdaptation;
        /// <summary>
        /// Captured once, when the type is initialised, so it holds the working directory at that
        /// moment, which need not be the executable's folder.
        /// </summary>
        public static string MainDirPath = Directory.GetCurrentDirectory();
        public FormMain()
        {
            InitializeComponent();
            string appDirPath = MainDirPath + @"\APP\";
            string filePath = "JBPCO(一體式).cubapp";
            filePath = Path.Combine(appDirPath, filePath);

            _UserControlAdaptation = new CanBusSocket.UserControlAdaptation(filePath, null);
            _UserControlAdaptation.Dock = DockStyle.Fill;
            pnlMain.Controls.Add(_UserControlAdaptation);
        }

        public FormMain(string _path)
        {
            InitializeComponent();

            _UserControlAdaptation = new UserControlAdaptation(_path, null);
            _UserControlAdaptation.Dock = DockStyle.Fill;
            pnlMain.Controls.Add(_UserControlAdaptation);
        }

        private void FormMain_FormClosed(object sender, FormClosedEventArgs e)
        {

        }

        private void button1_Click_1(object sender, EventArgs e)
        {
            string strret = "";

            var result = _UserControlAdaptation.readAllRadarVersion();

            foreach (var item in result)
            {
                strret += $"Radar{item.Key} : {item.Value} ";
                strret += "\n";
            }

            MessageBox.Show(strret, "", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
