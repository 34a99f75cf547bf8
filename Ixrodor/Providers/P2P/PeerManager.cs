/*
 * A peer-to-peer node for one board. The constructor builds a listener (only when the port is
 * positive) and a maintainer, and both hand each finished handshake to Establish, which starts a
 * PeerSession, keeps it, raises OnEstablishedSession and sends it this node's info. Packets from a
 * session arrive at Respond, which handles six commands itself and passes any other to
 * OnReceiveDirective. Outgoing notices (Subscribe, Broadcast, AdvertiseProduct) go through
 * ForEachSession over a copy of the session list, skipping sessions whose protocol is below a
 * minimum. The lock on sessions also guards shuttingDown, so Establish and Shutdown agree on
 * whether a new session may be kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;

namespace Ixrodor.Providers.P2P {
	/// <summary>
	/// 板ひとつ分の P2P ノード。待ち受け(PeerListener)、接続の維持(PeerMaintainer)、ノード情報の
	/// 拡散(PeerAdvertiser)、取得の割り振り(PeerConductor)を持ち、確立したセッションのパケットに応じる。
	/// </summary>
	/// <remarks>
	/// コマンド: BYE(終了), INTRODUCE(ノード情報の要求), ENTRYPOINT 送り手の到達先..., NODE ノード..., SUBSCRIBE_ARTICLE 記事...,
	/// COMMENT 記事 番号 時刻 種別 本文行数 本文... データ..., PRODUCT 種別 ID タグ 記事...;
	/// その他(RETRIEVE, BOOST)は指示として OnReceiveDirective に [コマンド, 引数...] で渡す。
	/// </remarks>
	public class PeerManager : DisposableImpl {
		public readonly Guid PeerId;
		public readonly BoardKey Board;
		/// <summary>待ち受けるポート。0 以下なら待ち受けない(DataManager は -1 を渡す)。</summary>
		public readonly int ListeningPort;

		readonly PeerListener listener;
		readonly PeerMaintainer maintainer;
		readonly PeerAdvertiser advertiser;
		readonly PeerConductor conductor;
		/// <summary>
		/// The sessions that are up; its lock is also the one under which shuttingDown is set.
		/// </summary>
		readonly List<PeerSession> sessions = new List<PeerSession>();
		/// <summary>
		/// Addresses at which this node can be reached, kept without duplicates by
		/// RegisterEntrypoint.
		/// </summary>
		readonly List<IPEndPoint> entrypoints = new List<IPEndPoint>();
		/// <summary>
		/// Set once by Shutdown and never cleared, so an Establish that sees it true closes its
		/// session instead of keeping it.
		/// </summary>
		bool shuttingDown;
		/// <summary>受け取ったコメントと送ってきたセッション(そこへは送り返さない)</summary>
		readonly ConditionalWeakTable<Comment, PeerSession> receivedFrom = new ConditionalWeakTable<Comment, PeerSession>();

		/// <summary>セッションが確立した(Passive: 相手から接続してきた)</summary>
		public event SessionHandler OnEstablishedSession;
		/// <summary>セッションが切れた(どのような終わり方でも一度)</summary>
		public event SessionHandler OnDisconnectedSession;
		/// <summary>セッションが BYE で正しく終わった(OnDisconnectedSession の前)</summary>
		public event SessionHandler OnShutdownSession;
		public event MessageHandler OnReceiveMessage;
		/// <summary>指示 [コマンド, 引数...] を受けた。知らない指示なら偽を返す。</summary>
		public event Func<ISession, string[], bool> OnReceiveDirective;
		public event Action<Version> OnDetectNewProtocol;
		public event Action<IPEndPoint, HandshakePhase, string> OnHandshakeFailed;
		public event Action<IPEndPoint, Version, Version> OnHandshakeCompleted;
		public event PacketFilter OnPacketIncoming;
		public event PacketFilter OnPacketOutgoing;

		/// <param name="port">待ち受けるポート。0 以下なら待ち受けない。</param>
		public PeerManager(Guid peerId, BoardKey board, int port) {
			this.PeerId = peerId;
			this.Board = board;
			this.ListeningPort = port;
			// Sessions accepted by the listener are marked passive (true); those the maintainer
			// opens are not.
			if(port > 0) {
				listener = new PeerListener(this, port);
				listener.OnEstablished += (client, protocol, program, id) => Establish(client, protocol, program, id, true);
			}
			maintainer = new PeerMaintainer(this);
			maintainer.OnEstablished += (client, protocol, program, id) => Establish(client, protocol, program, id, false);
			advertiser = new PeerAdvertiser(this);
			conductor = new PeerConductor(this);
		}

		/// <summary>ロビーでノードをまとめる分類: 板のキー。</summary>
		public string Category { get { return Board.ToString(); } }

		public override string ToString() { return Category; }

		public void StartToListen() {
			listener.Start();
		}

		public void StartToCollaborate() {
			conductor.Start();
			advertiser.Start();
			maintainer.Start();
		}

		/// <summary>ノードを知らせる(接続先の候補になる)。</summary>
		public void RegisterNode(IPEndPoint node, DateTime time) {
			maintainer.RegisterNode(new NodeInfo(node, time.ToUniversalTime()));
		}

		void Establish(TcpClient client, Version protocol, Version program, Guid peerId, bool passive) {
			var session = new PeerSession(this, client, protocol, program, peerId, passive);
			// A session whose Start throws is only logged: it is never listed, announced or sent
			// node info.
			try {
				session.Start();
			} catch(Exception e) {
				Console.WriteLine("P2P SESSION FAILED: {0} ({1})", e.Message, session);
				return;
			}
			// A session is listed only while shutdown has not begun; once it has begun, the
			// session is closed below instead of being announced.
			lock(sessions) {
				if(!shuttingDown) sessions.Add(session);
			}
			if(shuttingDown) {
				session.ShutdownPassively();
				return;
			}
			var handler = OnEstablishedSession;
			if(handler != null) handler(session);
			// Each new session is sent this node's entry points and the known nodes at once,
			// without waiting for INTRODUCE.
			AdvertiseNodeInfo(session);
		}

		internal PeerSession[] GetSessionList() {
			lock(sessions) return sessions.ToArray();
		}

		/// <summary>プロトコルが min 以上のセッションごとに action を呼ぶ(偽で打ち切る)。呼んだ数を返す。</summary>
		internal int ForEachSession(Version min, Func<PeerSession, bool> action) {
			// Only sessions at or above min are counted. Example: with sessions at 1.0, 1.2 and
			// 2.0, a min of 1.1 and an action that returns true, the first is skipped and 2 is
			// returned.
			var count = 0;
			// Because this loops over a copy, an action may send or unregister sessions without
			// holding the lock.
			foreach(var session in GetSessionList()) {
				if(session.ProtocolVersion < min) continue;
				count++;
				if(!action(session)) break;
			}
			return count;
		}

		internal void UnregisterPeerSession(PeerSession session) {
			bool removed;
			// Remove is false for a session already gone, so OnDisconnectedSession fires at most
			// once per session even if it is unregistered twice.
			lock(sessions) removed = sessions.Remove(session);
			var handler = OnDisconnectedSession;
			if(removed && handler != null) handler(session);
		}

		/// <summary>自ノードの到達先。session を与えると、ループバックでない相手にはループバックを除く。</summary>
		internal IEnumerable<IPEndPoint> GetEntryPoints(PeerSession session) {
			// With no session, or with a peer on loopback, every entry point is returned; a peer
			// on another host gets only the non-loopback ones.
			var remoteLoopback = session == null || IPAddress.IsLoopback(session.RemoteEndPoint.Address);
			lock(entrypoints) return entrypoints.Where(ep => remoteLoopback || !IPAddress.IsLoopback(ep.Address)).ToArray();
		}

		internal void RegisterEntrypoint(IPEndPoint endpoint) {
			lock(entrypoints) if(!entrypoints.Contains(endpoint)) entrypoints.Add(endpoint);
		}

		/// <summary>自ノードの到達先(ENTRYPOINT)と、相手自身を除く既知のノード(NODE)を相手に知らせる。</summary>
		internal void AdvertiseNodeInfo(PeerSession session) {
			var own = GetEntryPoints(session).Select(NetUtility.Serialize).ToArray();
			if(own.Length > 0) session.SendNotify("ENTRYPOINT", own);
			// Nodes marked failed and the peer's own entry points are left out, so the peer is not
			// told about itself.
			var nodes = maintainer.GetCachedNodeInfo()
				.Where(n => !n.Failed && !session.EntryPointList.Contains(n.EndPoint))
				.Select(n => n.Serialize(session)).ToArray();
			if(nodes.Length > 0) session.SendNotify("NODE", nodes);
		}

		/// <summary>監視中の記事を全セッションに知らせる。</summary>
		public void Subscribe(ArticleKey[] keys) {
			var args = keys.Select(k => k.ToString()).ToArray();
			ForEachSession(Protocol.VersionToSubscribeArticle, session => {
				session.SendNotify("SUBSCRIBE_ARTICLE", args);
				return true;
			});
		}

		/// <summary>コメントを、それを送ってきたセッション以外の全セッションに送る。</summary>
		public void Broadcast(object source, ArticleKey key, Comment comment) {
			PeerSession from;
			// from stays null for a comment made here, so it goes to every session; a comment
			// received from a peer is not sent back to that peer.
			receivedFrom.TryGetValue(comment, out from);
			// Layout: key, number, time as ToBinary, type as int, body line count, body lines,
			// then data fields. The count is what lets ReceiveComment split body from data.
			var args = new List<string> { key.ToString(), comment.Number.ToString(), comment.Time.ToBinary().ToString(), ((int)comment.Type).ToString(), comment.Body.Length.ToString() };
			args.AddRange(comment.Body);
			args.AddRange(comment.Data ?? new string[0]);
			var packet = args.ToArray();
			// A 0.0 minimum includes every session.
			ForEachSession(new Version(0, 0), session => {
				if(session != from) session.SendNotify("COMMENT", packet);
				return true;
			});
		}

		/// <summary>商品を知らせる。送った相手の数を返す。</summary>
		public int AdvertiseProduct(string idType, string id, string tag, ArticleKey[] keys) {
			var args = new[] { idType, id, tag }.Concat(keys.Select(k => k.ToString())).ToArray();
			// The return value is the number of sessions whose protocol allows PRODUCT, since the
			// action never stops the loop.
			return ForEachSession(Protocol.VersionToAdvertiseProduct, session => {
				session.SendNotify("PRODUCT", args);
				return true;
			});
		}

		internal void Respond(PeerSession session, Transaction packet) {
			var values = packet.RequestData;
			switch(packet.Command) {
			case "BYE":
				// OnShutdownSession is raised before the session closes, so its handlers still see
				// the session as listed.
				FireShutdownSession(session);
				session.ShutdownActively();
				return;
			case "INTRODUCE":
				AdvertiseNodeInfo(session);
				return;
			case "ENTRYPOINT":
				// The peer's list is replaced as a whole, and each address it announces also
				// becomes a candidate node.
				session.EntryPointList = values.Select(v => NetUtility.GetEndPoint(v, false)).ToArray();
				foreach(var endpoint in session.EntryPointList) maintainer.RegisterNode(new NodeInfo(endpoint));
				return;
			case "NODE":
				foreach(var line in values) maintainer.RegisterNode(NodeInfo.Parse(line, session.ProtocolVersion));
				return;
			case "COMMENT":
				ReceiveComment(session, values);
				return;
			case "SUBSCRIBE_ARTICLE":
				conductor.UpdateSubscriptions(session, values.Select(ArticleKey.Parse).ToArray());
				return;
			}
			// Reached only for commands not handled above.
			var handler = OnReceiveDirective;
			// The command comes first: "RETRIEVE" with values [a, b] gives ["RETRIEVE", a, b].
			var args = new[] { packet.Command }.Concat(values).ToArray();
			if(handler == null || !handler(session, args))
				Console.WriteLine("P2P UNKNOWN COMMAND: {0} ({1})", packet.Command, session);
		}

		/// <summary>受け取ったコメントを、記事を読み込んでいればそのサービスで読み解いて Warning として知らせる。</summary>
		void ReceiveComment(PeerSession session, string[] values) {
			var key = ArticleKey.Parse(values[0]);
			// Example: values [key, "7", time, type, "2", "x", "y", "z"] give comment 7 with body
			// x, y and data z.
			var lines = int.Parse(values[4]);
			var comment = new Comment(int.Parse(values[1]), DateTime.FromBinary(long.Parse(values[2])),
				values.Skip(5).Take(lines).ToArray(), values.Skip(5 + lines).ToArray(), (CommentType)int.Parse(values[3]));
			// The table holds the comment weakly, so the entry goes away once the comment object
			// is no longer used.
			receivedFrom.Add(comment, session);
			// With no article found, the message carries contents that have no author, mail or
			// hash.
			var article = Service.SearchArticle(key);
			var contents = article == null ? null : article.Service.ExtractCommentContents(key, comment);
			var handler = OnReceiveMessage;
			if(handler != null) handler(new Message(MessageType.Warning, key, contents ?? new CommentContents(comment, null, null, null, comment.Time)));
		}

		void FireShutdownSession(PeerSession session) {
			var handler = OnShutdownSession;
			if(handler != null) handler(session);
		}

		internal void FireHandshakeFailed(IPEndPoint remote, HandshakePhase phase, string message) {
			Console.WriteLine("P2P HANDSHAKE FAILED: {0} {1} {2}", remote, phase, message);
			var handler = OnHandshakeFailed;
			if(handler != null) handler(remote, phase, message);
		}

		internal void FireHandshakeCompleted(IPEndPoint remote, Version protocol, Version program) {
			var handler = OnHandshakeCompleted;
			if(handler != null) handler(remote, protocol, program);
		}

		internal void FireDetectNewProtocol(Version protocol) {
			var handler = OnDetectNewProtocol;
			if(handler != null) handler(protocol);
		}

		internal void FirePeerNotFound(string category) {
			Console.WriteLine("P2P PEER NOT FOUND: {0}", category);
		}

		internal void FireServerError(string message, Exception error) {
			Console.WriteLine("P2P LOBBY ERROR: {0} {1}", message, error);
		}

		internal void FirePacketIncoming(ISession session, int tid, string command, string[] values) {
			var handler = OnPacketIncoming;
			if(handler != null) handler(session, tid, command, values);
		}

		internal void FirePacketOutgoing(ISession session, int tid, string command, string[] values) {
			var handler = OnPacketOutgoing;
			if(handler != null) handler(session, tid, command, values);
		}

		public void ReportStatus(Dictionary<string, string> dict) {
			dict["p2p:sessions"] = GetSessionList().Length.ToString();
			if(listener != null) listener.ReportStatus(dict);
			maintainer.ReportStatus(dict);
			conductor.ReportStatus(dict);
		}

		/// <summary>待ち受けを止め、全セッションに BYE を送って閉じてから各スレッドを止める。</summary>
		public void Shutdown() {
			PeerSession[] list;
			// The flag is set and the list is copied under one lock, so a session Establish keeps
			// is either in this copy or is closed by Establish itself.
			lock(sessions) {
				shuttingDown = true;
				list = sessions.ToArray();
			}
			// The listener is stopped first so that no new passive sessions arrive while the list
			// is being closed.
			if(listener != null) listener.Dispose();
			foreach(var session in list) {
				FireShutdownSession(session);
				session.ShutdownPassively();
			}
			// Waiting starts only after every session has been told to close, so the sessions wind
			// down together.
			foreach(var session in list) session.WaitForExit();
			// All three workers are told to stop before any is waited on, so their shutdowns
			// overlap.
			maintainer.ShutdownAsync();
			advertiser.ShutdownAsync();
			conductor.ShutdownAsync();
			maintainer.WaitForExit();
			advertiser.WaitForExit();
			conductor.WaitForExit();
		}

		protected override void DisposeImpl() {
			Shutdown();
		}
	}
}
