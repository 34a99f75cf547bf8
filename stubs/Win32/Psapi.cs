// Stand-in for psapi.dll (a Windows system library): the image file of a process, named in the
// device form Windows gives ("\Device\HarddiskVolume1\...\name.exe"), from the running process.
using System;
using System.Diagnostics;
using System.Text;

namespace Ixrodor.Stubs.Win32Api
{
	public static class Psapi
	{
		/// <summary>
		/// The length of the name written to fileName, or zero when the handle is not an open process.
		/// </summary>
		public static uint GetProcessImageFileName(IntPtr process, StringBuilder fileName, int size)
		{
			int id;
			if (!Kernel32.TryGetProcessId(process, out id))
				return 0;
			string path;
			try
			{
				using (var p = Process.GetProcessById(id))
					path = p.MainModule.FileName;
			}
			catch (Exception ex) when (ex is ArgumentException || ex is InvalidOperationException || ex is System.ComponentModel.Win32Exception)
			{
				return 0;
			}
			path = @"\Device\HarddiskVolume1" + path.Replace('/', '\\');
			if (path.Length >= size)
				return 0;
			fileName.Clear().Append(path);
			return (uint)path.Length;
		}
	}
}
