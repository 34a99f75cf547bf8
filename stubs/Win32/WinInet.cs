// Stand-in for the Windows API's wininet.dll URL cache, for Mono on Linux where there is no Internet
// Explorer cache: a cached URL is fetched again (through the proxy setting) and written to the file.
using System.IO;
using System.Net;

namespace Ixrodor.Stubs.Win32Api
{
	public static class WinInet
	{
		public static bool CopyUrlCacheFile(string url, string path, bool overwrite)
		{
			if (!overwrite && File.Exists(path))
				return false;
			using (var client = new WebClient())
				client.DownloadFile(url, path);
			return true;
		}
	}
}
