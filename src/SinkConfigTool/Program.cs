using System;
using System.Windows.Forms;

namespace SinkConfigTool
{
    static class Program
    {
        /// <summary>
        /// Starts the main window over the device-access library.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new SCT_Main(new AhiWrapper()));
        }
    }
}
