/*
 * Accepts TCP peers on one port, runs a version handshake on each, and hands finished connections
 * to OnEstablished. Start registers each local IPv4 address with the port as an entrypoint, then
 * starts the listener and two background threads. DoListen accepts and handshakes one connection
 * at a time. DoPublish registers this node with the official server every 15 minutes, or sooner
 * when signalled, and records the address it returns. Dispose stops the listener and then waits
 * for both threads.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.IO;
using System.Net.NetworkInformation;

namespace Ixrodor.Providers.P2P {
	public class PeerListener : DisposableImpl {
		public event ConnectionHandler OnEstablished;

		public const int MAX_ACTIVE_CONNECTION = 4;
		public const int MAX_PASSIVE_CONNECTION = 6;

		public static string ServerPassword;

		public readonly int ListeningPort;
		readonly PeerManager manager;
		readonly EventWaitHandle signalPublish = Chronos.CreateAutoResetEvent(false);
		readonly TcpListener listener;
		readonly Thread listening;
		readonly Thread publisher;
		IPEndPoint entrypoint;

		public PeerListener(PeerManager manager, int port) {
			if (port <= 0) throw new ArgumentException();
			this.manager = manager;
			this.ListeningPort = port;

			// IPv4 only
			listener = new TcpListener(IPAddress.Any, port);
			listening = Chronos.CreateThread(DoListen);
			publisher = Chronos.CreateThread(DoPublish);
		}

		protected override void DisposeImpl() {
			// Stopping the listener first makes a blocked AcceptTcpClient fail with
			// SocketException, so DoListen can leave its loop.
			listener.Stop();
			listening.Join(TimeSpan.FromSeconds(2));
			Utility.JoinSafely(publisher, signalPublish, this);
		}

		public override string ToString() {
			return string.Format("p#{0:00000}", ListeningPort);
		}

		public void Start() {
			// An interface whose IP properties throw is skipped on its own, so the other
			// interfaces still register.
			foreach (NetworkInterface netif in NetworkInterface.GetAllNetworkInterfaces()) {
				try {
					foreach (UnicastIPAddressInformation unicast in netif.GetIPProperties().UnicastAddresses)
						if (unicast.Address.AddressFamily == AddressFamily.InterNetwork)
							manager.RegisterEntrypoint(new IPEndPoint(unicast.Address, this.ListeningPort));
				}
				// WAN 카드의 경우 DHCP를 켜지 않으면 여기에서 예외가 갑자기 날라온다...
				catch { }
			}

			listener.Start();
			listening.Start();
			publisher.Start();
		}

		bool PublishNode() {
			// A null reply means registration failed. Otherwise the reply is parsed as this node's
			// address, and a malformed reply throws into the catch in DoPublish.
			string res = NetUtility.QueryOfficialServer("p2p.php", true, "command=register", "password=" + ServerPassword, "category=" + manager.Category, "port=" + this.ListeningPort);
			if (res == null) return false;

			entrypoint = new IPEndPoint(IPAddress.Parse(res), this.ListeningPort);
			manager.RegisterEntrypoint(entrypoint);
			return true;
		}

		void DoListen() {
			Thread.CurrentThread.Name = "P2P:DoListen:" + this.ListeningPort;
			Thread.CurrentThread.IsBackground = true;
			while (!this.Disposed) {
				TcpClient tc = null;
				try {
					Chronos.UnregisterSelfThread();
					tc = listener.AcceptTcpClient();
					Chronos.RegisterSelfThread();
					tc.SendTimeout = 6000;
					tc.ReceiveTimeout = 3000;
					tc.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, 180000);
					NetworkStream ns = tc.GetStream();

					int major = ns.ReadByte();
					int minor = ns.ReadByte();
					// A ReadByte result of -1 means the peer closed before sending two bytes, so
					// the connection is dropped without a reply.
					if (major == -1 || minor == -1) {
						ns.Close();
						tc.Close();
						continue;
					}
					// invalid protocol error
					if (major != 1) {
						// Any major other than 1 gets the two-byte reply 0, 1, and the connection
						// is then closed.
						ns.WriteByte(0);
						ns.WriteByte(1);
						ns.Flush();
						ns.Close();
						tc.Close();
						continue;
					}

					Version ver1 = new Version(major, minor);

					ns.WriteByte(1);
					ns.WriteByte(14);
					ns.Flush();

					Version ver2;
					Guid peerid = Guid.Empty;
					// Peers below VersionToSendProgVer skip the rest of the exchange, and their
					// program version is recorded as 0.0.0.0.
					if (ver1 < Protocol.VersionToSendProgVer) {
						ver2 = new Version(0, 0, 0, 0);
					}
					else {
						major = NetUtility.ReadIntAsNetworkOrder(ns);
						minor = NetUtility.ReadIntAsNetworkOrder(ns);
						int build = NetUtility.ReadIntAsNetworkOrder(ns);
						int revision = NetUtility.ReadIntAsNetworkOrder(ns);
						if (major == -1 || minor == -1 || build == -1 || revision == -1)
							throw new IOException("Target computer shut the connection down immediately after established.");
						if (major < 0 || minor < 0 || build < 0 || revision < 0)
							throw new IOException("Program version of the peer is out of range.");

						ver2 = new Version(major, minor, build, revision);

						// The 16 peer-id bytes are read whenever the protocol version allows them,
						// which keeps the stream in step. They are kept only when the peer's
						// program version is 2.18 or newer; otherwise peerid stays Guid.Empty.
						if (ver1 >= Protocol.VersionToSendPeerId) {
							// in this version (1.15), i should send peerid at the very last
							byte[] peerid_bytes = Utility.ReadBytes(ns, 16);
							if (peerid_bytes == null || peerid_bytes.Length != 16)
								throw new IOException("PeerId is lacking or too short");

							if (ver2 >= new Version(2, 18))
								peerid = new Guid(peerid_bytes);
						}

						// This side sends its own program version, and then its peer id under the
						// same protocol check, only after reading the peer's.
						NetUtility.WriteIntAsNetworkOrder(ns, Utility.ProgramVersion.Major);
						NetUtility.WriteIntAsNetworkOrder(ns, Utility.ProgramVersion.Minor);
						NetUtility.WriteIntAsNetworkOrder(ns, Utility.ProgramVersion.Build);
						NetUtility.WriteIntAsNetworkOrder(ns, Utility.ProgramVersion.Revision);

						if (ver1 >= Protocol.VersionToSendPeerId)
							Utility.WriteBytes(ns, this.manager.PeerId.ToByteArray());
						ns.Flush();
					}

					Interlocked.Increment(ref this.perf_conn_accepted);

					// When a handler is set, the connection is left open for it; otherwise it is
					// closed here.
					if (OnEstablished != null) OnEstablished(tc, ver1, ver2, peerid);
					else {
						ns.Close();
						tc.Close();
					}
				}
				catch (SocketException exc) {
					// Errors raised while disposing come from the stopped listener and are not
					// logged. In either case the socket is closed and the loop continues.
					if (!this.Disposed) Console.Error.WriteLine(exc.ToString());
					if (tc != null) tc.Close();
				}
				catch (IOException ioexc) {
					Console.Error.WriteLine(ioexc.Message);
					if (tc != null) tc.Close();
				}
			}
		}

		void DoPublish() {
			Thread.CurrentThread.Name = "P2P:DoPublish:" + this.ListeningPort;
			Thread.CurrentThread.IsBackground = true;
			while (!this.Disposed) {
				try {
					this.PublishNode();
				}
				catch { }
				// After each attempt, the thread waits up to 15 minutes or until signalPublish is
				// set. Failures are ignored so that publishing keeps retrying.
				signalPublish.WaitOne(TimeSpan.FromMinutes(15));
			}
		}

		/// <summary>
		/// Counts handshakes that completed. It is incremented with Interlocked, while ReportStatus
		/// reads it without a lock.
		/// </summary>
		int perf_conn_accepted;
		public void ReportStatus(Dictionary<string, string> dict) {
			dict["p2p:acpt"] = perf_conn_accepted.ToString();
		}
	}
}
