using System;
using System.Windows.Forms;

namespace platform.launch
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Blocks until this form closes, and then the application exits.
            Application.Run(new Form1());
        }
    }
}
