namespace Ixrodor
{
	using System;
	using System.Linq;
	using System.Windows.Forms;
	using System.Threading;

	static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			// A named mutex allows only one running instance; a second launch exits at once.
			// Mono's named mutex holds within one process only, so a lock on a file stands beside it.
			if (mutex.WaitOne(0) == false || Utility.LockAcrossProcesses("nicort.hosting.exclusive_mutex") == false)
				return;

			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.ApplicationExit += new EventHandler(Application_ApplicationExit);
			
			Program.Settings = Configuration.Settings.Read();

			// Logging is enabled only by the "--log" argument.
			Program.Database = new Database(args.Contains("--log"));
			
			Application.Run(new ControlForm());
		}

		private static void Application_ApplicationExit(object sender, EventArgs e)
		{
			Program.Settings.Write();
			Program.Settings = null;
			Program.Database.Dispose();
		}

		public static Configuration.Settings Settings;
		public static Database	Database;

		private static Mutex mutex = new Mutex (false, "nicort.hosting.exclusive_mutex");
	}
}
