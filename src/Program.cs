using System;
using System.Windows.Forms;

namespace SuperTetris
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main() {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Runs the message loop; the engine starts from the form's Load event.
            Application.Run(new Form1());
        }
    }
}
