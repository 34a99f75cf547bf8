using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

// The stand-in is the process-wide default proxy while it runs, so test classes run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Ixrodor.Tests.Providers
{
	/// <summary>
	/// Tests that use the stand-in server run one at a time, since it is the process's web proxy.
	/// </summary>
	[CollectionDefinition(StandInServer.Collection)]
	public class StandInCollection : ICollectionFixture<StandInServer>
	{
	}

	/// <summary>
	/// The stand-in server (out/Ixrodor.Stubs.exe) on a free loopback port with a temporary data
	/// folder, set as the default web proxy while it runs.
	/// </summary>
	public sealed class StandInServer : IDisposable
	{
		public const string Collection = "stand-in server";
		public readonly string Data = Path.Combine(Path.GetTempPath(), "ixrodor-" + Guid.NewGuid().ToString("N"));
		readonly Process process;
		readonly IWebProxy saved = WebRequest.DefaultWebProxy;

		public StandInServer() : this(0)
		{
		}

		/// <summary>
		/// With sstp, also the SSTP receiver on that port (what it is sent goes to DATA/sstp.txt).
		/// </summary>
		internal StandInServer(int sstp)
		{
			Directory.CreateDirectory(Data);
			int port = FreePort();
			var exe = Path.Combine(Path.GetDirectoryName(typeof(StandInServer).Assembly.Location), "Ixrodor.Stubs.exe");
			process = Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}\" --port {1} --data \"{2}\"{3}", exe, port, Data, sstp > 0 ? " --sstp " + sstp : ""))
				{ UseShellExecute = false, RedirectStandardOutput = true });
			process.BeginOutputReadLine();
			for (int i = 0; ; i++)
				try
				{
					using (new TcpClient("127.0.0.1", port))
						break;
				}
				catch (SocketException)
				{
					if (i == 100)
						throw;
					Thread.Sleep(100);
				}
			WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", port);
		}

		/// <summary>
		/// A port nothing listens on now.
		/// </summary>
		internal static int FreePort()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		/// <summary>
		/// Writes (or with append, adds to) a file of the data folder, e.g. "HOST/board/subject.txt".
		/// </summary>
		public void Write(string path, string text, string encoding, bool append = false)
		{
			var file = Path.Combine(Data, path);
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			using (var fs = new FileStream(file, append ? FileMode.Append : FileMode.Create))
			{
				var bytes = Encoding.GetEncoding(encoding).GetBytes(text);
				fs.Write(bytes, 0, bytes.Length);
			}
		}

		public void Dispose()
		{
			WebRequest.DefaultWebProxy = saved;
			process.Kill();
			process.WaitForExit();
			Directory.Delete(Data, true);
		}
	}
}
