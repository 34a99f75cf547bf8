namespace Ixrodor
{
	using System;
	using System.Windows.Forms;

	static partial class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
		}
	}
}
