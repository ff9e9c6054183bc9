using System;
using System.Windows.Forms;

namespace EZSetup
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
			EZSetup setupForm = new EZSetup();
			// A form closed inside its Load handler leaves Run waiting under Mono, so closing it ends the run.
			setupForm.FormClosed += delegate { Application.Exit(); };
			Application.Run(setupForm);
		}
	}
}
