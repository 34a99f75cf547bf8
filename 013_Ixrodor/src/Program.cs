namespace Ixrodor
{
	using System;
	using System.Windows.Forms;
	using Ixrodor.Frontend.Configuration;

	static partial class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
		}

		public static Preferences Preferences;
	}
}
