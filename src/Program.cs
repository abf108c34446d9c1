using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using UCAgent.View;

namespace UCAgent {
	static class Program {

		[DllImport("User32.dll")]
		public static extern int ShowWindowAsync(IntPtr hWnd, int swCommand);


		public static bool HiddenMode { get; private set; }

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string[] args) {
			// Hidden mode is on only when the first argument is exactly "-h".
			HiddenMode = args.Length > 0 && args[0] == "-h";
			
			Process currentProcess = Process.GetCurrentProcess();
			Process[] processes = Process.GetProcessesByName(currentProcess.ProcessName);

			// Single instance by process name: a second launch brings forward the window of the
			// process already running, then exits.
			if (processes.Length == 1) {
				Application.EnableVisualStyles();
				Application.SetCompatibleTextRenderingDefault(false);
				Application.Run(new MainForm());
			} else {
				// Picks the first process that is not this one.
				Process runningProcess = processes[0].Id != currentProcess.Id ? processes[0] : processes[1];
				ShowWindowAsync(runningProcess.MainWindowHandle, 2);
				ShowWindowAsync(runningProcess.MainWindowHandle, 9);
			}
		}
	}
}
