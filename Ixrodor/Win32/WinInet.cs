using Api = Ixrodor.Stubs.Win32Api;

namespace Ixrodor.Win32
{
	/// <summary>
	/// wininet.dll: the URL cache.
	/// </summary>
	public class WinInet
	{
		protected WinInet()
		{
		}

		/// <summary>
		/// Copies the cached file of url to path; throws when it can't be had.
		/// </summary>
		public static void CopyUrlCacheFile(string url, string path, bool overwrite)
		{
			Api.WinInet.CopyUrlCacheFile(url, path, overwrite);
		}
	}
}
