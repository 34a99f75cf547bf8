/*
 * Keeps this node connected outward. Each run counts the sessions this node opened; below
 * MAX_ACTIVE_CONNECTION it tries cached nodes until one connection succeeds, then sends INTRODUCE
 * on every session or reports that no peer was found. RegisterNode fills the cache from
 * FULL_CONNECTED replies and from the official server's list, which is fetched only when no usable
 * entry remains. ConnectPeer performs the handshake and hands the client to OnEstablished.
 */
using System;
using Asynchrony.Threading.Actors;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Diagnostics;
using System.Threading;
namespace Ixrodor.Providers.P2P {
	/// <summary>
	/// This class handles connecting to other nodes, updates peer list.
	/// </summary>
	internal class PeerMaintainer : Maintainer {
		public const int MAX_ACTIVE_CONNECTION = 4;
		public const int MAX_PASSIVE_CONNECTION = 6;
		readonly PeerManager manager;
		IPAddress myAddress;

		/// <summary>
		/// プロトコルのバージョンが合致し、セッションが確立した場合に呼ばれるハンドラです。
		/// </summary>
		public event ConnectionHandler OnEstablished;

		readonly CacheList<NodeInfo> nodecache = new CacheList<NodeInfo>(1024, "PeerMaintainer:nodecache");
		public PeerMaintainer(PeerManager manager) {
			this.manager = manager;
		}
		protected override string GetThreadName() { return "P2P:MAIN:" + manager; }
		public void RegisterNode(NodeInfo node) {
			// A run is requested at once only when the cache's Add returns true, so registering a
			// node again does not trigger a connection attempt.
			if (nodecache.Add(node, node.UpdatedTime)) RequestMaintaining();
		}
		protected override bool BeginProcessing() {
			myAddress = NetUtility.GetGlobalAddress();
			return base.BeginProcessing();
		}
		protected override void FinishProcessing() {
			nodecache.Dispose();
			base.FinishProcessing();
		}
		protected override TimeSpan? Maintain() {
			var sessions = manager.GetSessionList();
			var count = 0;
			foreach(var session in sessions) {
				if(!session.PassiveConnection) count++;
			}
			
			// Only sessions this node opened count; at 4 or more, nothing is sent and the next
			// check comes five minutes later.
			if(count >= MAX_ACTIVE_CONNECTION) {
				return TimeSpan.FromMinutes(5);
			}
			DoMaintainInternal(myAddress);
			sessions = manager.GetSessionList();
			if(sessions.Length>0) {
				foreach(var session in sessions) {
					try {
						session.SendNotify("INTRODUCE");
					} catch{
					}
				}
			} else {
				manager.FirePeerNotFound(manager.Category);
			}
			return TimeSpan.FromMinutes(1);
		}
		void DoMaintainInternal(IPAddress myaddress) {
			
			// Failed nodes are left out; the server is asked only when none remain and this node's
			// global address is known.
			var nodeinfo = nodecache.ToArray().Where(e => !e.Failed).ToArray();
			
			if(nodeinfo.Length == 0) {
				if(myaddress!=null) ImportEntryPointList(myaddress);
				nodeinfo = nodecache.ToArray();
				if(nodeinfo.Length == 0) return;
			}
			var connected_addrs = new List<IPEndPoint>(manager.GetEntryPoints(null));
			foreach(var session in manager.GetSessionList()) {
				connected_addrs.AddRange(session.EntryPointList);
				connected_addrs.Add(session.RemoteEndPoint);
			}

			foreach(var node in nodeinfo) {
				if(!connected_addrs.Contains(node.EndPoint) && !node.Failed) {
					// Recording the endpoint before dialing keeps a duplicate cache entry from
					// being dialed twice in one pass; the loop ends at the first success.
					connected_addrs.Add(node.EndPoint);
					if(ConnectPeer(node)) break;
				}
			}
			return;
		}
		bool ConnectPeer(NodeInfo node) {
			var client = new TcpClient();
			client.SendTimeout = 3 * 1000;
			client.ReceiveTimeout = 3 * 1000;
			try {
				var ar = client.BeginConnect(node.EndPoint.Address, node.EndPoint.Port, null, null);
				var ready = false;
				// Up to ten one-second waits, checking ShutdownRequested between them, so an
				// attempt ends after about ten seconds or on shutdown.
				for(var j=0; j<10;j++) {
					if(ShutdownRequested) break;
					if(ar.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(1))) {
						ready = true;
						break;
					}
				}
				if(!ready) {
					// A background thread waits for the pending connect and calls EndConnect; the
					// node is not marked failed and remains a candidate.
					var thr = new Thread(() => {
						Thread.CurrentThread.Name = "ErrorConnection Disposer";
						Thread.CurrentThread.IsBackground = true;
						try {
							ar.AsyncWaitHandle.WaitOne();
							client.EndConnect(ar);
						} catch{}
					});
					thr.Start();
					return false;
				}
				client.EndConnect(ar);
				Console.WriteLine("connecting to {0}", node);
				var stream = client.GetStream();
				try {
					// Sends 1 and 14, the same numbers as Protocol.VERSION_MAJOR and
					// VERSION_MINOR; the peer answers with two bytes, and -1 means it closed the
					// stream.
					stream.WriteByte(1);
					stream.WriteByte(14);
					stream.Flush();
					var major = stream.ReadByte();
					var minor = stream.ReadByte();
					if(major == -1 || minor == -1) {
						manager.FireHandshakeFailed(node.EndPoint, HandshakePhase.ExchangeProtocolVersion, null);
						throw new IOException("Target computer shut the connection down immediately after established.");
					}
					var protocol = new Version(major, minor);

					// Major 0 carries an error code in the minor byte; for FULL_CONNECTED the peer
					// sends one line to skip, then node lines up to "GOODLUCK", which are cached
					// for later runs.
					if(major == 0) {
						var code = (ErrorCode)(byte)minor;
						if(code == ErrorCode.FULL_CONNECTED) {
							var reader = new NetworkReader(stream);
							reader.ReadLine(); // ignore MaintainerPort
							string line;
							while((line=reader.ReadLine())!=null) {
								if(line == "GOODLUCK") break;
								RegisterNode(NodeInfo.Parse(line, protocol));
							}
						} else {
							manager.FireHandshakeFailed(node.EndPoint, HandshakePhase.EstablishSession, null);
						}
						stream.Close();client.Close();
					} else if(protocol.Major == 1) {
						var major2 = 0; var minor2 = 0; var build = 0; var revision = 0;
						var peerId = Guid.Empty;
						Version prover;
						// From VersionToSendProgVer both sides swap four network-order integers of
						// program version, and from VersionToSendPeerId a 16-byte peer id, which
						// is kept only if the peer's program version is 2.18 or later.
						if(protocol < Protocol.VersionToSendProgVer) {
							prover = new Version(0, 0, 0, 0);
						} else {
							// send program version
							stream.WriteIntAsNetworkOrder(Utility.ProgramVersion.Major);
							stream.WriteIntAsNetworkOrder(Utility.ProgramVersion.Minor);
							stream.WriteIntAsNetworkOrder(Utility.ProgramVersion.Build);
							stream.WriteIntAsNetworkOrder(Utility.ProgramVersion.Revision);
							if(protocol >= Protocol.VersionToSendPeerId) {
								stream.WriteBytes(manager.PeerId.ToByteArray());
							}
							stream.Flush();
	
							// receive program version
							major2 = stream.ReadIntAsNetworkOrder();
							minor2 = stream.ReadIntAsNetworkOrder();
							build = stream.ReadIntAsNetworkOrder();
							revision = stream.ReadIntAsNetworkOrder();
							if(major2 == -1 || minor2 == -1 || build == -1 || revision == -1) {
								manager.FireHandshakeFailed(node.EndPoint, HandshakePhase.ExchangeProgramVersion, null);
								throw new IOException("Target computer shut the connection down immediately after established.");
							}
							prover = new Version(major2, minor2, build, revision);
							if(protocol >= Protocol.VersionToSendPeerId) {
								var data = stream.ReadBytes(16);
								if(data == null || data.Length != 16) {
									manager.FireHandshakeFailed(node.EndPoint, HandshakePhase.ExchangePeerId, null);
									throw new IOException("PeerId is lacking or too short");
								}
								if(prover >= new Version(2, 18)) {
									peerId = new Guid(data);
								}
							}
						}
						// The handler takes over the open client; without one, the client is
						// closed here.
						var handler = OnEstablished;
						if(handler != null)
							handler(client, protocol, prover, peerId);
						else {
							stream.Close(); client.Close();
						}
						return true;
					} else {
						manager.FireDetectNewProtocol(protocol);
						throw new InvalidOperationException("Ixrodor aborted to connect peers because new version protocol was detected.");
					}
				} catch {
					stream.Close();
				}
			} catch (SocketException) {
				node.Failed = true;
				client.Close();
			} catch (Exception e) {
				Trace.WriteLine(e);
				node.Failed = true;
				client.Close();
			}
			return false;
		}
		/// <summary>
		/// (デバッグ用)指定したアドレスに接続する
		/// </summary>
		public void ConnectPeer(IPAddress address, int port) {
			ConnectPeer(new NodeInfo(new IPEndPoint(address, port)));
		}
		void ImportEntryPointList(IPAddress myaddress) {
			var csv = NetUtility.QueryOfficialServer("p2p.php", false, "command=introduce", "category="+manager.Category);
			if(csv == null) {
				manager.FireServerError(null, null);
				return;
			}
			var count = 0;
			// The reply holds records separated by ';' with fields separated by ','. A record
			// needs at least address, port and time, and the time is read as local and converted
			// to UTC as NodeInfo requires. This node's own address becomes loopback.
			foreach(var cols in csv.Split(';').Select(line=>line.Split(','))) {
				if(cols.Length >= 3) {
					var address = IPAddress.Parse(cols[0]);
					var port = int.Parse(cols[1]);
					
					if(address.Equals(myaddress)) address = IPAddress.Loopback;

					var time = DateTime.Parse(cols[2], null, System.Globalization.DateTimeStyles.AssumeLocal);
					RegisterNode(new NodeInfo(new IPEndPoint(address, port), time.ToUniversalTime()));
					
					count++;
				}
			}
			if(count == 0) manager.FirePeerNotFound(manager.Category);
			return;
		}

		public NodeInfo[] GetCachedNodeInfo() {
			return nodecache.ToArray();
		}
		public void ReportStatus(Dictionary<string, string> dict) {
			int i = 1;
			foreach(var node in nodecache.ToArray()) {
				// Entries are numbered from 1, as in "p2p:cache#1", with local time and a "?"
				// suffix for failed nodes.
				dict["p2p:cache#" + (i++)] = NetUtility.Serialize(node.EndPoint) + " @" + node.UpdatedTime.ToLocalTime().ToString("HH:mm:ss") + (node.Failed ? "?" : "");
			}
		}
	}

}
