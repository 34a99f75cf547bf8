/*
 * Unit tests for small helpers: endpoint, address and date text forms, big-endian integers on
 * streams, a time-limited newest-first cache, a client that sends a script over a socket, and
 * wildcard matching. Each test stands alone.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.WildcardExpression;
using Ixrodor.Tests.Data;
using Xunit;

namespace Ixrodor.Tests.Base
{
	public class UtilityTests
	{
		[Fact]
		public void EndPointsParseAndSerializeBack()
		{
			// With the bool argument false, a host and port parse and serialize back to the same
			// text, and without a port that call must throw FormatException. The overload taking
			// an int fills in 80, and an unresolvable name gives null.
			IPEndPoint ep = Utility.GetEndPoint("127.0.0.1:38151", false);
			Assert.Equal("127.0.0.1:38151", Utility.Serialize(ep));
			Assert.Equal(80, Utility.GetEndPoint("127.0.0.1", 80).Port);
			Assert.Throws<FormatException>(() => Utility.GetEndPoint("127.0.0.1", false));
			Assert.Null(Utility.GetIPAddress("no.such.host", false));
		}

		[Fact]
		public void DatesRoundTripInTheLobbyFormat()
		{
			// The 450 ms part must survive the text round trip, so the format has to keep
			// milliseconds.
			DateTime t = new DateTime(2026, 12, 13, 1, 2, 3, 450);
			Assert.Equal(t, Utility.GetDateTime(Utility.Serialize(t)));
		}

		[Fact]
		public void IntegersTravelBigEndian()
		{
			var ms = new MemoryStream();
			// 1 is written most significant byte first, as 00 00 00 01. After reading it back the
			// stream is at its end, and a read there must throw IOException.
			ms.WriteInt(1);
			Assert.Equal(new byte[] { 0, 0, 0, 1 }, ms.ToArray());
			ms.Position = 0;
			Assert.Equal(1, ms.ReadInt());
			Assert.Throws<IOException>(() => ms.ReadInt());
		}
	}

	public class CacheListTests
	{
		[Fact]
		public void KeepsNewestFirstAndTellsNewFromKnown()
		{
			using (var cache = new CacheList<int>(TimeSpan.FromMinutes(5), "test"))
			{
				DateTime now = DateTime.Now;
				Assert.True(cache.Add(1, now.AddSeconds(-2)));
				Assert.True(cache.Add(2, now));
				Assert.True(cache.Add(3, now.AddSeconds(-1)));
				// Re-adding 3 with an older time returns false and leaves its place, so the order
				// stays 2 (now), 3 (-1 s), 1 (-2 s). PopLatest then takes the newest odd item, 3,
				// and removes it.
				Assert.False(cache.Add(3, now.AddSeconds(-3)));
				Assert.Equal(new[] { 2, 3, 1 }, cache.ToArray());
				int found;
				Assert.True(cache.PopLatest(v => v % 2 == 1, out found));
				Assert.Equal(3, found);
				Assert.False(cache.Search(3));
			}
		}

		[Fact]
		public void DropsExpiredItems()
		{
			using (var cache = new CacheList<string>(TimeSpan.FromMilliseconds(200), "test"))
			{
				cache.Add("old");
				Assert.True(cache.Search("old"));
				Live.Wait(() => cache.Count == 0, 2.5);
				Assert.False(cache.Search("old"));
			}
		}
	}

	public class SstpClientTests
	{
		[Fact]
		public void SendsTheScriptInShiftJis()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			// Port 0 lets the OS pick a free port, which is read back here.
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			using (var client = new SstpClient())
			{
				client.Send("こんにちは");
				client.Connect("127.0.0.1", port);
				using (TcpClient peer = listener.AcceptTcpClient())
				{
					var reader = new StreamReader(peer.GetStream(), Encoding.GetEncoding("shift_jis"));
					Assert.Equal("SEND SSTP/1.1", reader.ReadLine());
					Assert.Equal("Sender: Nicort", reader.ReadLine());
					Assert.Equal("Script: \\h\\s0こんにちは\\e", reader.ReadLine());
				}
			}
			listener.Stop();
		}
	}

	public class PatternTests
	{
		[Fact]
		public void WildcardsMatchAnyRunOrOneCharacter()
		{
			Assert.True(Wildcard.IsMatch("thread.dat", "*.dat"));
			Assert.True(Wildcard.IsMatch("a1c", "a?c"));
			Assert.False(Wildcard.IsMatch("abc", "a.c"));
		}
	}
}
