/*
 * Static helpers: a static constructor that reads the version of an executable beside the entry
 * assembly, endpoint and address parsing, bounded HTTP downloads, lobby queries passed on to
 * NetUtility, lock-guarded collection helpers, thread joining, a process-wide file lock, disposal
 * helpers and byte-level stream reads and writes. Most collection helpers lock on the collection
 * they are given, so they coordinate only with other code that locks the same object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Reflection;

namespace Ixrodor
{
	public static class Utility
	{
		/// <summary>
		/// Used by both GetDateTime and Serialize(DateTime); with no provider given, the "/" and
		/// ":" separators come from the current culture.
		/// </summary>
		public const string DateTimeFormat = "yyyy/MM/dd HH:mm:ss.ff";
		
		public static readonly string LobbyUri;
		public static readonly Version ProgramVersion;

		/// <summary>
		/// Throws FileNotFoundException when the executable is missing, so every later use of
		/// Utility fails with a TypeInitializationException.
		/// </summary>
		static Utility()
		{
			LobbyUri = "http://lobby.example/nicort/query/";
			
			string s = Assembly.GetEntryAssembly().Location;
			s = Path.Combine(Path.GetDirectoryName(s), "nicort.exe");
			if (!File.Exists(s))
				throw new FileNotFoundException("nicort.exe が見つかりません。");
			
			AssemblyName name = AssemblyName.GetAssemblyName(s);
			ProgramVersion = name.Version;
		}

		#region Network Utilities

		/// <summary>
		/// Splits at the last colon: "host:8080" gives host and port 8080. Without a colon,
		/// defaultport is used, or FormatException is thrown when it is negative; int.Parse throws
		/// on a non-numeric port.
		/// </summary>
		static IPEndPoint GetEndPoint(string ep, bool querydns, int defaultport)
		{
			int i = ep.LastIndexOf(':');
			if (i < 0)
				if (defaultport < 0)
					throw new FormatException();
				else
					return new IPEndPoint(GetIPAddress(ep, querydns), defaultport);
			string host = ep.Substring(0, i);
			return new IPEndPoint(GetIPAddress(host, querydns), int.Parse(ep.Substring(i + 1)));
		}

		public static IPEndPoint GetEndPoint(string ep, int defaultport)
		{
			return GetEndPoint(ep, true, defaultport);
		}

		public static IPEndPoint GetEndPoint(string ep, bool querydns)
		{
			return GetEndPoint(ep, querydns, -1);
		}

		/// <summary>
		/// A literal address is returned as parsed; otherwise null when DNS is off, else the first
		/// IPv4 address from a lookup, or null when there is none.
		/// </summary>
		public static IPAddress GetIPAddress(string host, bool querydns)
		{
			IPAddress ip;
			if (IPAddress.TryParse(host, out ip))
				return ip;
			if (!querydns)
				return null;
			return
				Dns.GetHostEntry(host).AddressList
					.Where(e => e.AddressFamily == AddressFamily.InterNetwork)
					.Take(1)
					.SingleOrDefault()
					;
		}

		#region Lobby Access

		public static string Serialize(IPEndPoint endpoint)
		{
			return endpoint.Address.ToString() + ":" + endpoint.Port;
		}

		public static DateTime GetDateTime(string dt)
		{
			return DateTime.ParseExact(dt, DateTimeFormat, null);
		}

		public static string Serialize(DateTime dt)
		{
			return dt.ToString(DateTimeFormat);
		}

		/// <summary>
		/// Downloads with a 5 second request timeout and a 3 second read timeout, capped at 10 MB.
		/// Any failure, including the cap, returns null and sets mime to "x-application/exception".
		/// </summary>
		public static byte[] QueryUrl(string uri, out string mime)
		{
			WebRequest c = WebRequest.Create(uri);
			((HttpWebRequest)c).Timeout = 5000;
			((HttpWebRequest)c).ReadWriteTimeout = 3000;
			try
			{
				using (WebResponse r = c.GetResponse())
				{
					mime = r.ContentType;
					long l = r.ContentLength;
					using (Stream st = r.GetResponseStream())
						if (l > 0)
						{
							if (l > 1024 * 1024 * 10)
								throw new IOException("Uri Resource Size is too huge");
							// With a known length, reads into one array of that size; a stream
							// that ends early throws, and so the call returns null.
							byte[] b = new byte[l];
							int i = 0, j;
							while (l - i > 0)
							{
								j = st.Read(b, i, (int) (l - i));
								if (j == 0)
									break;
								i += j;
							}
							if (l - i > 0)
								throw new IOException();
							return b;
						}
						else
						{
							// With an unknown length, reads 10 KB chunks, noting each count, then
							// joins them. Example: 25000 bytes arriving as 10240, 10240 and 4520
							// are copied into one 25000 byte array.
							l = 0;
							List<byte[]> bl = new List<byte[]>();
							List<int> il = new List<int>();
							while (l <= 10 * 1024 * 1024)
							{
								byte[] b = new byte[1024 * 10];
								int i = st.Read(b, 0, b.Length);
								if (i == 0)
									break;
								l += i;
								bl.Add(b);
								il.Add(i);
							}
							if (l > 10 * 1024 * 1024)
								throw new IOException("Uri Resource Size is too huge");
							byte[] br = new byte[l];
							int p = 0;
							for (int i = 0; i < bl.Count; i++)
							{
								Array.Copy(bl[i], 0, br, p, il[i]);
								p += il[i];
							}
							return br;
						}
				}
			}
			catch
			{
				mime = "x-application/exception";
				return null;
			}
		}

		/// <summary>
		/// A GET of the lobby: see NetUtility.QueryOfficialServer.
		/// </summary>
		public static string QueryOfficialServer(string cginame, params string[] args)
		{
			return NetUtility.QueryOfficialServer(cginame, false, args);
		}

		public static IPAddress GetGlobalAddress()
		{
			// Returns null when the query gives null; a reply that is not an address makes
			// IPAddress.Parse throw.
			string address=NetUtility.QueryOfficialServer("p2p.php", false, "command=showaddress");
			if (address == null)
				return null;
			return IPAddress.Parse(address);
		}

		#endregion
		
		#endregion


		#region Locked Constructor
		/// <summary>
		/// Copies and clears in one lock, so an item added by other code locking the same list
		/// lands either in the result or after the clear, never lost between.
		/// </summary>
		public static T[] FlushLocked<T>(this List<T> list)
		{
			T[] l;
			lock (list)
			{
				l = list.ToArray();
				list.Clear();
			}
			return l;
		}

		public static T[] FlushLocked<T>(this Queue<T> list)
		{
			T[] l;
			lock (list)
			{
				l=list.ToArray();
				list.Clear();
			}
			return l;
		}

		public static KeyValuePair<K, V>[] FlushLocked<K, V>(this Dictionary<K, V> dict)
		{
			KeyValuePair<K, V>[] l;
			lock (dict)
			{
				l = dict.ToArray();
				dict.Clear();
			}
			return l;
		}

		public static void EnqueueLocked<T>(this Queue<T> queue, T item)
		{
			lock (queue)
				queue.Enqueue(item);
		}

		/// <summary>
		/// The first item, or default when the queue is empty (the downloaders stop on it).
		/// </summary>
		public static T DequeueLocked<T>(this Queue<T> queue)
		{
			lock (queue)
				return queue.Count == 0 ? default(T) : queue.Dequeue();
		}

		public static T[] ToArrayLocked<T>(this List<T> list)
		{
			lock(list)
				return list.ToArray();
		}

		/// <summary>
		/// Locks on the enumerable object itself.
		/// </summary>
		public static T[] ToArrayLocked<T>(this IEnumerable<T> list)
		{
			lock (list)
				return list.ToArray();
		}

		/// <summary>
		/// For lists guarded by a separate lock object.
		/// </summary>
		public static T[] ToArrayLocked<T>(this List<T> list, object lockobj)
		{
			lock (lockobj)
				return list.ToArray();
		}

		public static T[] ToArrayLocked<T>(this IEnumerable<T> list, object lockobj)
		{
			lock(lockobj)
				return list.ToArray();
		}

		/// <summary>
		/// Maps each item under the list's lock.
		/// </summary>
		public static R[] ToArrayLocked<T, R>(this List<T> list, Func<T, R> selector)
		{
			lock (list)
				return list.Select(selector).ToArray();
		}

		public static bool RemoveLocked<T>(this IList<T> list, T item)
		{
			lock(list)
				return list.Remove(item);
		}

		/// <summary>
		/// Skips a null thread, the calling thread, which would wait on itself forever, and an
		/// unstarted thread, on which Join throws.
		/// </summary>
		public static void JoinSafely(this Thread thread)
		{
			if (thread == null || thread == Thread.CurrentThread)
				return;
			if (thread.ThreadState == ThreadState.Unstarted)
				return;
			thread.Join();
		}

		/// <summary>
		/// Wakes a worker that waits on signal and checks owner's Disposed, waits for it to end,
		/// then closes the signal.
		/// </summary>
		public static void JoinSafely(this Thread thread, EventWaitHandle signal, IDisposable owner)
		{
			// Setting first lets a waiting worker wake and end before the join; closing last keeps
			// the handle valid while the worker still runs.
			signal.Set();
			thread.JoinSafely();
			signal.Close();
		}

		/// <summary>
		/// Holds every locked file open, and so locked, until the process ends.
		/// </summary>
		static readonly List<FileStream> locks = new List<FileStream>();

		/// <summary>
		/// Locks the file of that name in the temporary folder for the life of the process; false
		/// when another process holds it. Mono's named mutexes hold within one process only.
		/// </summary>
		public static bool LockAcrossProcesses(string name)
		{
			var file = new FileStream(Path.Combine(Path.GetTempPath(), name), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
			try
			{
				// Locks the first byte; an IOException means another process holds it, and the
				// stream is then closed.
				file.Lock(0, 1);
			}
			catch (IOException)
			{
				file.Dispose();
				return false;
			}
			lock (locks)
				locks.Add(file);
			return true;
		}
		#endregion
		/// <summary>
		/// Takes out every item queued so far, in order.
		/// </summary>
		public static T[] Flush<T>(this System.Collections.Concurrent.ConcurrentQueue<T> queue)
		{
			var items = new List<T>();
			T item;
			// Items enqueued while this loop runs may be included.
			while (queue.TryDequeue(out item))
				items.Add(item);
			return items.ToArray();
		}

		public static bool IsNotBlank(this string s)
		{
			return !string.IsNullOrWhiteSpace(s);
		}

		public static bool IsBlank(this string s)
		{
			return string.IsNullOrWhiteSpace(s);
		}

		public static string ToInvariantString(this DateTime time, string format)
		{
			return time.ToString(format, System.Globalization.CultureInfo.InvariantCulture);
		}
		#region Disposing
		public static void DisposeIfNotNull(this IDisposable obj)
		{
			if (obj != null)
				obj.Dispose();
		}

		public static void DisposeAndNull<T>(ref T obj) where T : class, IDisposable
		{
			// The atomic swap means only one caller gets the object and disposes it; the others
			// see null.
			T o = Interlocked.Exchange(ref obj, null);
			o.DisposeIfNotNull();
		}

		/// <summary>
		/// Swallows any exception thrown by Dispose.
		/// </summary>
		public static void DisposeWithoutException(this IDisposable obj)
		{
			try
			{
				obj.DisposeIfNotNull();
			}
			catch
			{
			}
		}
		#endregion
		#region Collections
		/// <summary>
		/// Creates the list on the first add.
		/// </summary>
		public static void Add<T>(ref List<T> list, T item)
		{
			if (list == null)
				list = new List<T>();
			list.Add(item);
		}

		/// <summary>
		/// Two nulls are equal; a single null equals nothing.
		/// </summary>
		public static bool AreEqual<T>(T[] a, T[] b)
		{
			if (a == null || b == null)
				return a == b;
			return a.SequenceEqual(b);
		}
		#endregion
		#region Stream handling
		public static void WriteBytes(this Stream stream, byte[] data)
		{
			foreach (byte b in data)
				stream.WriteByte(b);
		}

		/// <summary>
		/// Reads byte by byte; returns null if the stream ends before length bytes.
		/// </summary>
		public static byte[] ReadBytes(this Stream stream, int length)
		{
			byte[] data = new byte[length];
			for (int i = 0; i < data.Length; i++)
			{
				int b = stream.ReadByte();
				if (b == -1)
					return null;
				data[i] = (byte) b;
			}
			return data;
		}

		public static void WriteInt(this Stream stream, int value)
		{
			// Big-endian: 1 is written as 00 00 00 01.
			WriteBytes(stream, BitConverter.GetBytes(IPAddress.HostToNetworkOrder(value)));
		}

		public static int ReadInt(this Stream stream)
		{
			// A stream ending before four bytes throws IOException.
			byte[] b =ReadBytes (stream, 4);
			if (b == null)
				throw new IOException();
			return IPAddress.NetworkToHostOrder(BitConverter.ToInt32(b, 0));
		}
		#endregion
	}
}
