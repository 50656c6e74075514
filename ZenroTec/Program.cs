/*
 * Turns on visual styles and GDI text rendering, then runs FormMain with its default app file
 * until it closes.
 */
using System;
using System.Windows.Forms;

namespace ZenroTec
{

    internal static class Program
    {
        /// <summary>
        /// 應用程式的主要進入點。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FormMain());
        }
    }
}
