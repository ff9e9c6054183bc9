using System;
using System.Windows.Forms;

namespace EvvoFen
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
            // This must run before any window is created, so it stays ahead of Application.Run.
            Application.SetCompatibleTextRenderingDefault(false);
            EvvoFen setupForm = new EvvoFen();
            // A form closed inside its Load handler leaves Run waiting under Mono, so closing it ends the run.
            setupForm.FormClosed += delegate { Application.Exit(); };
            Application.Run(setupForm);
        }
    }
}
