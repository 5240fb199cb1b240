using System;
using System.Windows.Forms;

namespace alvinor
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
            // Blocks until the main form closes. The two calls above have to run before any window
            // is created.
            Application.Run(new FormMain());
        }
    }
}
