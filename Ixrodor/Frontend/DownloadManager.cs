/*
 * Spreads HTTP downloads over per-host workers. Each host gets a Downloader, created on demand and
 * kept in a case-insensitive dictionary, which runs up to four background threads that drain its
 * task queue. For each task a preprocess callback may skip the fetch; otherwise the whole body is
 * read into memory and passed, or the error is passed, to a postprocess callback. Connection-level
 * failures and most 5xx replies mark the host down by replacing its entry with null, so further
 * requests are refused until ResetServerDownStatus clears it.
 */
using System;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using System.Net;
using System.IO;

namespace Ixrodor.Frontend
{
	public static class DownloadManager
	{
		/// <summary>
		/// Keyed by host name, ignoring case. A null value marks a host found down, and every
		/// access locks this dictionary.
		/// </summary>
		private static readonly Dictionary<string, Downloader> dict = new Dictionary<string, Downloader>(StringComparer.InvariantCultureIgnoreCase);

		public static bool DownloadDataAsync(Uri url,
		                                     object owner,
		                                     DownloadPreprocessHandler preprocessHandler,
		                                     DownloadCompleteHandler postprocessHandler,
		                                     object userInfo)
		{
			Downloader downloader = null;
			lock (dict)
			{
				// A key whose value is null yields a null downloader here, so a host marked down
				// is not recreated and the call returns false.
				if (!dict.TryGetValue(url.Host, out downloader))
				{
					downloader = new Downloader();
					dict[url.Host] = downloader;
				}
			}
			if (downloader == null)
				return false;

			return downloader.Enqueue(url,
			                          owner,
			                          preprocessHandler,
			                          postprocessHandler,
			                          userInfo);
		}

		/// <summary>
		/// Copies the downloaders under the lock and cancels outside it, so the dictionary lock is
		/// not held while each queue is locked.
		/// </summary>
		public static void CancelAsync(object owner)
		{
			Downloader[] targets;
			lock (dict)
			{
				targets = dict.Values.ToArray();
			}
			foreach (Downloader downloader in targets)
			{
				if (downloader != null)
				{
					downloader.CancelAsync(owner);
				}
			}
		}

		/// <summary>
		/// Dropping down or null entries makes the next request for such a host build a fresh
		/// Downloader. The keys are copied with ToArray first because the dictionary cannot change
		/// while it is being enumerated.
		/// </summary>
		public static void ResetServerDownStatus()
		{
			lock (dict)
			{
				foreach (string key in (from e in dict
				                        where e.Value == null || e.Value.ServerDown
				                        select e.Key).ToArray())
				{
					dict.Remove(key);
				}
			}
		}

		private class Downloader
		{
			public Downloader()
			{
			}

			public bool ServerDown
			{
				get
				{
					return serverDown;
				}
			}

			public bool Enqueue(Uri url, 
			                    object owner,
			                    DownloadPreprocessHandler preprocessHandler,
			                    DownloadCompleteHandler postprocessHandler,
			                    object userInfo)
			{
				// Once this downloader has seen a down server it refuses new tasks, even while its
				// dictionary entry still exists.
				if (serverDown)
					return false;

				var task = new DownloadTask()
				{
					Url = url, Owner = owner, UserInfo = userInfo,
					PreprocessHandler = preprocessHandler,
					PostprocessHandler = postprocessHandler
				};
				queue.EnqueueLocked(task);

				// The task is queued before this check, and a worker exits only after finding the
				// queue empty under this same lock. So either a running worker takes the task, or
				// this code sees the smaller thread list and starts a new thread.
				lock (threads)
				{
					if (threads.Count < 4)
					{
						var thread = new Thread(this.DoDownload);
						threads.Add(thread);
						thread.Start(new DownloadArg() { Host = url.Host, Thread = thread });
					}
				}
				return true;
			}

			private void DoDownload(object state)
			{
				var arg = (DownloadArg)state;
				var backedup = arg.Thread;
				string host = arg.Host;
				arg.Thread = null;
				Thread.CurrentThread.Name = "Downloader:" + host;
				Thread.CurrentThread.IsBackground = true;
				Thread.CurrentThread.Priority = ThreadPriority.BelowNormal;
				DownloadTask task;
				while (true)
				{
					task = queue.DequeueLocked();
					if (task != null)
					{
						if (task.CancelPending)
							continue;
						ProcessDownload(task);
					}
					else
					{
						// A null dequeue is rechecked under the threads lock so that a worker does
						// not exit while Enqueue is adding a task.
						lock (threads)
						{
							if (queue.Count == 0)
							{
								threads.Remove(backedup);
								break;
							}
						}
					}
				}

				// Polls three times at 200 ms for another worker of this downloader; if none
				// appears, the host entry is removed. A down host keeps its null entry instead.
				if (!serverDown)
				{
					for (int i = 0; i < 3; i++)
					{
						if (threads.Count > 0)
							return;
						Thread.Sleep(200);
					}
					lock (dict)
					{
						dict.Remove(host);
					}
				}
			}

			private void ProcessDownload(DownloadTask arg)
			{
				try
				{
					// A false return skips the task after a 30 ms pause; a throwing callback also
					// skips it, without the pause.
					if (!arg.PreprocessHandler(arg.Url, arg.UserInfo, this.serverDown))
					{
						Thread.Sleep(30);
						return;
					}
				}
				catch
				{
					return;
				}

				bool failed = false;
				try
				{
					try
					{
						var req = (HttpWebRequest)WebRequest.CreateDefault(arg.Url);
						var res = (HttpWebResponse)req.GetResponse();
						
						try
						{
							try
							{
								// Read
								var ms = new MemoryStream();
								// The body is read in 4000-byte chunks until Read returns 0.
								byte[] buf = new byte[4000];
								var s = res.GetResponseStream();
								while (true)
								{
									int size = s.Read(buf, 0, buf.Length);
									if (size == 0)
									{
										break;
									}
									ms.Write(buf, 0, size);
								}

								try
								{
									arg.PostprocessHandler(arg.Url, arg.UserInfo, res, ms.ToArray(), null);
									if (res.IsFromCache)
									{
										Thread.Sleep(50);
									}
								}
								catch { }
							}
							catch (Exception ex)
							{
								// A read failure still hands the callback the response, with null
								// data.
								failed |= IsServerDownException(ex);
								try
								{
									arg.PostprocessHandler(arg.Url, arg.UserInfo, res, null, ex);
								}
								catch { }
							}
						}
						finally
						{
							try
							{
								res.Close();
							}
							catch { }
						}
					}
					catch (Exception ex2)
					{
						// A failed request hands the callback a null response and null data.
						failed |= IsServerDownException(ex2);
						try
						{
							arg.PostprocessHandler(arg.Url, arg.UserInfo, null, null, ex2);
						}
						catch { }
					}
				}
				finally
				{
					// Only the first server-down failure sets the flag and nulls the host entry;
					// later failures find the flag already set.
					if (failed && !this.serverDown)
					{
						this.serverDown = true;
						lock (DownloadManager.dict)
						{
							DownloadManager.dict[arg.Url.Host] = null;
						}
					}
				}
			}

			private readonly Queue<DownloadTask> queue = new Queue<DownloadTask>();
			private readonly List<Thread> threads = new List<Thread>();
			private volatile bool serverDown;

			/// <summary>
			/// Counts name resolution, connect, trust, proxy name and timeout failures as a down
			/// server. HTTP errors in the 5xx range count too, except 502: 503 / 100 = 5 gives
			/// true, while 404 gives 4 and false. Other statuses and non-web exceptions give false.
			/// </summary>
			private static bool IsServerDownException(Exception ex)
			{
				if (ex is WebException)
				{
					var wex = (WebException)ex;
					switch (wex.Status)
					{
					case WebExceptionStatus.NameResolutionFailure:
					case WebExceptionStatus.ConnectFailure:
					case WebExceptionStatus.TrustFailure:
					case WebExceptionStatus.ProxyNameResolutionFailure:
						return true;

					case WebExceptionStatus.Timeout:
						return true;
					case WebExceptionStatus.ProtocolError:
						if (wex.Response is HttpWebResponse)
						{
							var hres = (HttpWebResponse)wex.Response;
							var code = hres.StatusCode;
							switch (code)
							{
							case HttpStatusCode.BadGateway: // どうしてBadGatewayエラーなるのか？？知りたい
								return false;
							default:
								if ((int)code / 100 == 5)
									return true; // ないす absurd >_ <

								return false;
							}
						}
						break;
					}
				}

				return false;
			}

			/// <summary>
			/// Owners are compared by reference. Marked tasks stay queued and are dropped when a
			/// worker dequeues them.
			/// </summary>
			public void CancelAsync(object owner)
			{
				lock (queue)
				{
					foreach (var task in queue)
					{
						// Marks every task whose owner is the given one.
						if (task.Owner == owner)
						{
							task.CancelPending = true;
						}
					}
				}
			}

			private class DownloadArg
			{
				public string Host;
				public Thread Thread;
			}

			private class DownloadTask
			{
				public Uri Url;
				public object Owner;
				public object UserInfo;
				public bool CancelPending;
				public DownloadPreprocessHandler PreprocessHandler;
				public DownloadCompleteHandler PostprocessHandler;
			}
		}

		/// <summary>
		/// Returning false skips the download; serverDown reports whether this host's downloader is
		/// marked down.
		/// </summary>
		public delegate bool DownloadPreprocessHandler(Uri url, object userInfo, bool serverDown);
		/// <summary>
		/// Exactly one of data and ex is non-null; response is null when the request itself failed.
		/// </summary>
		public delegate void DownloadCompleteHandler(Uri url, object userInfo, HttpWebResponse response, byte[] data, Exception ex);
	}
}
