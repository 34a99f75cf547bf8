/*
 * Runs PeerManager nodes and a DataManager on loopback in one process and checks that sessions
 * form, that comments pass between nodes with their fields intact, and that handshake failures,
 * shutdowns, disconnects and a newer protocol raise events. Event handlers add into
 * BlockingCollections that Take reads back, so each assertion waits for the next event in the
 * order it was raised. Ports come from StandInServer.FreePort, and the thread list and posts the
 * host fetches are written to the server's files.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Ixrodor.Providers;
using Ixrodor.Providers.P2P;
using Ixrodor.Tests.Providers;
using Ixrodor.Tests.Data;
using Xunit;

namespace Ixrodor.Tests.P2P
{
	/// <summary>
	/// Two nodes in one process on loopback, with the stand-in server as the lobby and the board.
	/// </summary>
	[Collection(StandInServer.Collection)]
	public class PeerJobTests
	{
		static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);
		readonly StandInServer server;

		public PeerJobTests(StandInServer server)
		{
			this.server = server;
		}

		static T Take<T>(BlockingCollection<T> items)
		{
			T item;
			// TryTake returns false when nothing arrives within 20 seconds, which fails the assert
			// instead of hanging.
			Assert.True(items.TryTake(out item, Wait));
			return item;
		}

		[Fact]
		public void FollowedThreadIsServedToAPeerThatConnects()
		{
			const string dat = "live23.2ch.net/livenhk/dat/1300001000.dat";
			// A thread list with one thread and its first post, written as Shift JIS.
			server.Write("live23.2ch.net/livenhk/subject.txt", "1300001000.dat<>P2P実況 (1)\n", "shift_jis");
			server.Write(dat, "名無し<><>2026/12/13(日) 21:00:00.00 ID:a<> 一 <>P2P実況\n", "shift_jis");
			BoardDesc? b;
			ArticleDesc? a;
			// Both nullable outputs are used with .Value below, so this URL must parse into a
			// board and an article.
			var service = Service.ParseUrl("http://live23.2ch.net/test/read.cgi/livenhk/1300001000/", out b, out a);
			int port = StandInServer.FreePort();
			using (var host = new DataManager(service.GetBoard(b.Value)))
			using (var peer = new PeerManager(Guid.NewGuid(), b.Value.Key, -1))
			{
				var established = new BlockingCollection<ISession>();
				var received = new BlockingCollection<Message>();
				host.PrepareFetch();
				host.ChannelManager.Duration = TimeSpan.Zero;
				// The host listens on the free port, so the peer can register it directly.
				host.PreparePeer(Guid.NewGuid(), port);
				host.PeerManager.OnEstablishedSession += established.Add;
				peer.OnReceiveMessage += received.Add;
				host.StartPeering();
				host.StartToCollaborate();
				host.StartFetch(service.GetArticle(a.Value));

				peer.RegisterNode(new IPEndPoint(IPAddress.Loopback, port), DateTime.UtcNow);
				peer.StartToCollaborate();
				// The peer connected to the host, so the host's session must be passive.
				Assert.True(Take(established).Passive);
				// Appended as the thread's second post, with sage in the mail field.
				server.Write(dat, "名無し<>sage<>2026/12/13(日) 21:00:01.00 ID:b<> 二 <>\n", "shift_jis", true);

				Message msg;
				// Earlier messages such as the first post are skipped until number 2 arrives.
				do
					msg = Take(received);
				while (msg.Number != 2);
				Assert.Equal(MessageType.Warning, msg.Type);
				Assert.Equal(a.Value.Key, msg.ArticleKey);
				Assert.Equal(new[] { "二" }, msg.Body);
				Assert.Equal("sage", msg.Mail);
			}
		}

		[Fact]
		public void PeerFoundThroughTheLobbySendsItsComments()
		{
			var board = new BoardKey("2ch.net", "lobbytest");
			int port = StandInServer.FreePort();
			using (var a = new PeerManager(Guid.NewGuid(), board, port))
			using (var b = new PeerManager(Guid.NewGuid(), board, -1))
			{
				var established = new BlockingCollection<ISession>();
				var received = new BlockingCollection<Message>();
				a.OnEstablishedSession += established.Add;
				b.OnReceiveMessage += received.Add;
				a.StartToListen();
				// Polls the lobby's introduce command until its reply lists a's port between
				// commas, within 10 seconds; a null reply counts as empty.
				Assert.True(Live.Wait(() => (NetUtility.QueryOfficialServer("p2p.php", false, "command=introduce", "category=" + a.Category) ?? "").Contains("," + port + ","), 10), "not registered with the lobby");
				// b has no node registered, so it can only find a through the lobby.
				b.StartToCollaborate();
				Take(established);

				var key = new ArticleKey(board, "1300002000");
				var time = new DateTime(2026, 12, 13, 12, 0, 0, DateTimeKind.Utc);
				// The body holds markup characters and an empty second line, which must come back
				// unchanged.
				a.Broadcast(null, key, new Comment(5, time, new[] { "<一行目> & 二", "" }, new[] { "名無し", "sage" }, CommentType.Normal));
				var msg = Take(received);
				Assert.Equal(key, msg.ArticleKey);
				Assert.Equal(5, msg.Number);
				Assert.Equal(time, msg.ServerTime);
				Assert.Equal(new[] { "<一行目> & 二", "" }, msg.Body);
				Assert.Equal(new[] { "名無し", "sage" }, msg.Comment.Data);
				Assert.Equal(CommentType.Normal, msg.Comment.Type);
			}
		}

		/// <summary>
		/// Connects to port and goes through the handshake as a peer of protocol 1.14.
		/// </summary>
		static TcpClient Handshake(int port, string listeningPort)
		{
			// After the version bytes 1 and 14, four integers in network order and a random
			// 16-byte id, the 34-byte reply is read and the listening port is sent as a text line.
			var client = new TcpClient("127.0.0.1", port);
			var stream = client.GetStream();
			stream.WriteByte(1);
			stream.WriteByte(14);
			foreach (int v in new[] { 2, 18, 0, 0 })
				stream.WriteIntAsNetworkOrder(v);
			stream.Write(Guid.NewGuid().ToByteArray(), 0, 16);
			Assert.NotNull(stream.ReadBytes(2 + 16 + 16));
			// The writer is not disposed, since that would close the stream and the caller's
			// socket with it.
			var writer = new StreamWriter(stream);
			writer.Write(listeningPort + "\n");
			writer.Flush();
			return client;
		}

		[Fact]
		public void BrokenHandshakesAndDisconnectsAreReported()
		{
			var board = new BoardKey("2ch.net", "eventtest");
			int port = StandInServer.FreePort();
			using (var a = new PeerManager(Guid.NewGuid(), board, port))
			{
				var events = new BlockingCollection<string>();
				a.OnHandshakeFailed += (remote, phase, message) => events.Add("failed " + phase);
				a.OnEstablishedSession += session => events.Add("established");
				a.OnShutdownSession += session => events.Add("shutdown");
				a.OnDisconnectedSession += session => events.Add("disconnected");
				a.StartToListen();

				using (Handshake(port, "x"))
					Assert.Equal("failed Engage", Take(events));
				using (Handshake(port, "-1"))
					Assert.Equal("established", Take(events));
				Assert.Equal("disconnected", Take(events));

				using (var b = new PeerManager(Guid.NewGuid(), board, -1))
				{
					b.RegisterNode(new IPEndPoint(IPAddress.Loopback, port), DateTime.UtcNow);
					b.StartToCollaborate();
					Assert.Equal("established", Take(events));
				}
				// When b is disposed, a must report shutdown before disconnected.
				Assert.Equal("shutdown", Take(events));
				Assert.Equal("disconnected", Take(events));
			}

			// A node that answers with an unknown major version is reported by the peer that
			// connects to it.
			var fake = new TcpListener(IPAddress.Loopback, 0);
			fake.Start();
			var fakeEndPoint = (IPEndPoint)fake.LocalEndpoint;
			var detected = new BlockingCollection<Version>();
			using (var b = new PeerManager(Guid.NewGuid(), board, -1))
			{
				b.OnDetectNewProtocol += detected.Add;
				b.RegisterNode(fakeEndPoint, DateTime.UtcNow);
				b.StartToCollaborate();
				using (var client = fake.AcceptTcpClient())
				{
					// Reads the connecting peer's two version bytes and answers with 2 and 0.
					client.GetStream().ReadBytes(2);
					client.GetStream().Write(new byte[] { 2, 0 }, 0, 2);
					Assert.Equal(new Version(2, 0), Take(detected));
				}
			}
			fake.Stop();
		}
	}
}
