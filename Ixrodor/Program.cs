namespace Ixrodor
{
	using System;
	using System.Threading;
	using System.Windows.Forms;
	using Ixrodor.Frontend.Configuration;

	static class Program
	{
		/// <summary>
		/// Mono's WebBrowser (the balloon and BBS windows) takes its HTML engine from this variable: on
		/// Mono the engine is the stand-in mono-webkit.dll beside the program.
		/// </summary>
		static Program()
		{
			if (Environment.GetEnvironmentVariable("MONO_BROWSER_ENGINE") == null)
				Environment.SetEnvironmentVariable("MONO_BROWSER_ENGINE", "webkit");
		}

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			// A named mutex allows only one running instance; a second launch exits at once.
			// Mono's named mutex holds within one process only, so a lock on a file stands beside it.
			if (mutex.WaitOne(0) == false || Utility.LockAcrossProcesses("nicort.viewer.exclusive_mutex") == false)
				return;

			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.ApplicationExit += new EventHandler(Application_ApplicationExit);

			Program.Preferences = Preferences.Read();
			// ID filters hold for the day they were made.
			Program.Preferences.NgSettings.RemoveObsoleteFilters();

			Application.Run(new StartupForm());
		}

		private static void Application_ApplicationExit(object sender, EventArgs e)
		{
			Program.Preferences.Write();
		}

		public static Preferences Preferences;

		private static Mutex mutex = new Mutex (false, "nicort.viewer.exclusive_mutex");
	}
}
