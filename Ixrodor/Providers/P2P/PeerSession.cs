/*
 * Wraps one established TCP connection to a peer with a reader thread that receives packets and a
 * writer thread that sends them, plus the versions, peer id and subscription state recorded for
 * that peer. Start brings the writer up before the reader, so this side's listening port is sent
 * before it waits for the peer's. Outgoing commands are queued to the writer as numbered
 * transactions.
 */
using System;
using System.Net.Sockets;
using System.Net;
using System.IO;
using System.Threading;
using System.Web;
namespace Ixrodor.Providers.P2P {
	internal class PeerSession : ISession {
		public readonly Guid PeerId = Guid.Empty;
		public readonly bool PassiveConnection;

		public readonly Version ProtocolVersion;
		public readonly Version ProgramVersion;

		readonly IPEndPoint remoteep;
		readonly PeerManager manager;
		readonly TcpClient client;
		readonly NetworkStream stream;
		readonly PeerSessionReader reader;
		readonly PeerSessionWriter writer;

		internal int ListeningPort = -1;
		public IPEndPoint[] EntryPointList = new IPEndPoint[0];
		public ArticleKey[] Subscriptions = new ArticleKey[0];

		int actors;
		static int sessionIdSeed = 0;
		public long SessionId { get; private set; }

		public PeerSession(PeerManager manager, TcpClient client, Version protocol, Version program, Guid peerId, bool servermode) {
			this.SessionId = Interlocked.Increment(ref sessionIdSeed);
			this.PassiveConnection = servermode;
			this.ProtocolVersion = protocol;
			this.ProgramVersion = program;
			this.PeerId = peerId;
			// Captured once so that ToString and RemoteEndPoint do not touch the socket after it
			// is closed.
			this.remoteep = (IPEndPoint)client.Client.RemoteEndPoint;

			this.manager = manager;
			this.client = client;
			// Passive sessions start the counter at 1 and active ones at 0. Since each transaction
			// adds 2, passive sessions number transactions 3, 5, 7 and active ones 2, 4, 6.
			if(servermode) ++seed;
			this.stream = client.GetStream();
			this.reader = new PeerSessionReader(manager, this, client, stream);
			this.writer = new PeerSessionWriter(manager, this, client, stream);
		}
		public void Disconnect() {
			manager.UnregisterPeerSession(this);
			writer.ShutdownAsync();
			reader.ShutdownAsync();
			
			// Closing can raise IOException on a broken connection. It is ignored, because the
			// session is already unregistered and its threads have been told to stop.
			try {
				stream.Close();
				client.Close();
			} catch (IOException) {
			}
		}
		public override string ToString() {
			try {
				return remoteep.ToString();
			} catch { return "(N/A)"; }
		}

		public void Start() {
			Thread.VolatileWrite(ref actors, 2);
			writer.Start();
			writer.WaitForEngage();

			reader.Start();
			var ex = reader.WaitForEngage();
			// If the reader failed to engage, both threads are stopped and its exception is
			// rethrown.
			if(ex!=null) {
				writer.ShutdownAsync();
				reader.ShutdownAsync();
				throw ex;
			}
		}
		/// <summary>
		/// "侵入的な"終了. 内部でRECVスレッドの終了を検知した際、SENDスレッドを無理やり終わらせる。そしてBYEをSENDスレッドに送る。
		/// </summary>
		public void ShutdownActively() {
			InShutdown = true;
			manager.UnregisterPeerSession(this);
			writer.ShutdownAsync();
		}
		/// <summary>
		/// "受動的な"終了. 内部でRECVスレッドを切り離す。
		/// </summary>
		public void ShutdownPassively() {
			InShutdown = true;
			manager.UnregisterPeerSession(this);
			reader.ShutdownAsync();
			writer.ShutdownAsync();
		}
		public void WaitForExit() {
			writer.WaitForExit();
			reader.WaitForExit();
		}
		public bool WaitForReaderExit(TimeSpan duration) {
			return reader.WaitForExit(duration);
		}
		public bool InShutdown { get; private set; }

		int seed;

		public bool Passive { get { return PassiveConnection; } }

		Version ISession.ProtocolVersion { get { return ProtocolVersion; } }
		Version ISession.ProgramVersion { get { return ProgramVersion; } }
		Guid ISession.PeerId { get { return this.PeerId; } }
		public IPEndPoint RemoteEndPoint { get { return remoteep; } }
		private void SendNotifyInternal(bool sync, string cmd, string[] args) {
			using (var task = new Transaction(Interlocked.Add(ref seed, 2))) {
				task.Command = cmd; task.RequestData = args;
				if(sync) task.PrepareSignal();
				writer.ProcessAsync(task);
				// A synchronous send waits up to 10 seconds for the writer to set the signal,
				// which happens after the packet is flushed or when it is dropped after shutdown;
				// otherwise it throws IOException.
				if(sync && !task.Signal.WaitOne(TimeSpan.FromSeconds(10))) {
					// タイムアウト
					throw new IOException("Synchronous Notification Failed");
				}
			}
		}
		public void SendNotify(string cmd, params string[] args) {
			SendNotifyInternal(false, cmd, args);
		}
		public void SendNotifySync(string cmd, params string[] args) {
			SendNotifyInternal(true, cmd, args);
		}
		void ISession.SendAsync(string command, params string[] args) {
			SendNotify(command, args);
		}
	}
}
