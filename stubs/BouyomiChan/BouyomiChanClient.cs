// Stand-in for BouyomiChan's client library: BouyomiChan is a Windows read-aloud program outside this
// machine. This client has only the members the viewer calls, and hands each text to speak on as one
// UTF-8 line appended to the file that the environment variable BOUYOMICHAN_OUT names, else to
// bouyomichan.txt in the temp folder. A text that can't be written throws RemotingException, which the
// callers take for "BouyomiChan can't be reached".
using System;
using System.IO;
using System.Runtime.Remoting;
using System.Text;

namespace FNF.Utility
{
	public class BouyomiChanClient : IDisposable
	{
		readonly string path = Environment.GetEnvironmentVariable("BOUYOMICHAN_OUT") ?? Path.Combine(Path.GetTempPath(), "bouyomichan.txt");

		public void AddTalkTask(string text)
		{
			try
			{
				lock (typeof(BouyomiChanClient))
					File.AppendAllText(path, text.Replace("\r", " ").Replace("\n", " ") + "\n", new UTF8Encoding(false));
			}
			catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
			{
				throw new RemotingException("BouyomiChan can't be reached: " + ex.Message, ex);
			}
		}

		public void Dispose()
		{
		}
	}
}
