namespace Ixrodor
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;
	using System.Net;
	using System.Net.Sockets;
	using System.Threading;
	using Ixrodor.Providers;
	using Ixrodor.Providers.P2P;

	/// <summary>
	/// Represents the type of subsystem.
	/// </summary>
	public enum SubsystemType
	{
		/// <summary>
		/// DataManager class.
		/// </summary>
		DataManager,
		/// <summary>
		/// W2 channel.
		/// </summary>
		Channel2,
		/// <summary>
		/// Peer to Peer network.
		/// </summary>
		PeerToPeerNetwork,
		/// <summary>
		/// The thread manager (the W2 channel).
		/// </summary>
		ThreadManager = Channel2,
		/// <summary>
		/// The comments passed on (this class's counters and the query answers).
		/// </summary>
		PostManager = DataManager,
		/// <summary>
		/// The users of the peer to peer network.
		/// </summary>
		UserManager = PeerToPeerNetwork,
	}

	/// <summary>
	/// Represents a data manager running on a board.
	/// </summary>
	public class DataManager : DisposableImpl
	{
		readonly Service service;
		readonly Board board;
		ThreadManager provider;
		PeerManager p2pnet;

		int perf_received_2ch;
		int perf_received_p2p;
		int perf_queued;
		public static bool AcceptAllReplies;

		public const int DefaultListenPort = 38151;

		/// <summary>
		/// Hashes seen in the last five minutes; a message already received from the board or a
		/// peer is dropped on its second arrival.
		/// </summary>
		readonly CacheList<int> cache = new CacheList<int>(TimeSpan.FromMinutes(5), "DataManager:cache");

		Lambda onDestroyed;
		MessageHandler onReceiveMessage;
		MessageHandler onSuppressMessage;
		MessageHandler onHitCache;
		CommentHandler onReceiveComment;
		readonly Dictionary<string, Func<DataManager, string, string, string[], string>> queryHandlers = new Dictionary<string, Func<DataManager, string, string, string[], string>>();

		/// <summary>
		/// A comment of a followed article, with the article's key.
		/// </summary>
		public delegate void CommentHandler(ArticleKey articleKey, Comment comment);

		/// <summary>
		/// Occurs with the comment of each message delivered (as OnReceiveMessage) that has one.
		/// </summary>
		public event CommentHandler OnReceiveComment {
			add { onReceiveComment += value; }
			remove { onReceiveComment -= value; }
		}

		/// <summary>
		/// Occurs when disposed.
		/// </summary>
		public event Lambda OnDestroyed {
			add { onDestroyed += value; }
			remove { onDestroyed -= value; }
		}

		/// <summary>
		/// Occurs when receiving a message.
		/// </summary>
		public event MessageHandler OnReceiveMessage {
			add { onReceiveMessage += value; }
			remove { onReceiveMessage -= value; }
		}

		/// <summary>
		/// Occurs when suppressed of receiving a message.
		/// </summary>
		public event MessageHandler OnSuppressMessage {
			add { onSuppressMessage += value; }
			remove { onSuppressMessage -= value; }
		}

		/// <summary>
		/// Occurs when hit cache of receiving a message.
		/// </summary>
		public event MessageHandler OnHitCache {
			add { onHitCache += value; }
			remove { onHitCache -= value; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Nicort.DataManager"/> class.
		/// </summary>
		/// <param name="board">Target board.</param>
		public DataManager(Board board)
		{
			this.service = board.Service;
			this.board = board;
		}

		/// <summary>
		/// Disposes all unmanaged resources.
		/// </summary>
		protected override void DisposeImpl()
		{
			// provider and p2pnet stay null if never prepared. onDestroyed fires only after
			// everything is released.
			provider.DisposeIfNotNull();
			p2pnet.DisposeIfNotNull();
			cache.Dispose();
			if (onDestroyed != null) {
				onDestroyed();
			}
		}

		/// <summary>
		/// Gets the target board.
		/// </summary>
		public Board Board { get { return board; } }

		/// <summary>
		/// Gets the service of the target board.
		/// </summary>
		public Service Service { get { return service; } }

		/// <summary>
		/// Registers the answer to a query by its key (for example "UI/LIVEMODE"); the answers are
		/// part of the status report.
		/// </summary>
		public void RegisterQueryHandler(string key, Func<DataManager, string, string, string[], string> handler)
		{
			lock (queryHandlers) {
				queryHandlers[key] = handler;
			}
		}

		/// <summary>
		/// Gets the target channel manager.
		/// </summary>
		public ThreadManager ChannelManager { get { return provider; } }

		/// <summary>
		/// Gets the target peer manager.
		/// </summary>
		public PeerManager PeerManager { get { return p2pnet; } }

		/// <summary>
		/// Prepares to fetch articles.
		/// </summary>
		/// <param name="bindingArticle">Must be fetched article.</param>
		public void PrepareFetch(ArticleInfo? bindingArticle)
		{
			// Each Prepare method may run once per instance; a second call throws.
			if (provider != null) {
				throw new InvalidOperationException();
			}

			provider = new ThreadManager(this.Board, bindingArticle);
			provider.OnReceive += provider_OnReceive;
			provider.OnJoinArticle += provider_OnChangeArticle;
			provider.OnExitArticle += provider_OnChangeArticle;
		}

		/// <summary>
		/// Prepares to fetch articles.
		/// </summary>
		public void PrepareFetch()
		{
			if (provider != null) {
				throw new InvalidOperationException();
			}

			provider = new ThreadManager(this.Board);
			provider.OnReceive += provider_OnReceive;
			provider.OnJoinArticle += provider_OnChangeArticle;
			provider.OnExitArticle += provider_OnChangeArticle;
		}

		/// <summary>
		/// Notify current article informations for other nodes.
		/// </summary>
		/// <param name="session">Adjective session.</param>
		private void NotifySubscriptions(ISession session)
		{
			if (p2pnet == null) {
				return;
			}
			if (provider == null) {
				return;
			}

			// Announces every monitored article key; does nothing unless both the peer network and
			// the provider exist.
			p2pnet.Subscribe(provider.GetMonitoringArticles()
				.Select(a => a.Key)
				.ToArray()
			);
		}

		/// <summary>
		/// Send on receive event.
		/// </summary>
		private void provider_OnReceive(Message msg)
		{
			// Counters use Interlocked so concurrent callers do not lose counts.
			Interlocked.Increment(ref perf_received_2ch);
			QueueMessage(msg);
		}

		/// <summary>
		/// Send on change article information event.
		/// </summary>
		private void provider_OnChangeArticle(Article article)
		{
			NotifySubscriptions(null);
		}

		/// <summary>
		/// Starts to fetch articles.
		/// </summary>
		public void StartFetch(Article article)
		{
			provider.Start(article);
		}

		/// <summary>
		/// Prepares p2pnet provider.
		/// </summary>
		/// <param name="peerId">Peer id.</param>
		/// <param name="port">Port number of peer to peer network.</param>
		public void PreparePeer(Guid peerId, int port)
		{
			if (p2pnet != null) {
				throw new InvalidOperationException();
			}

			p2pnet = new PeerManager(peerId, this.Board.Key, port);
			p2pnet.OnEstablishedSession += p2pnet_OnDidEstablishSession;
			p2pnet.OnReceiveDirective += p2pnet_OnReceiveDirective;
			p2pnet.OnReceiveMessage += p2pnet_OnReceiveMessage;
		}

		/// <summary>
		/// Prepares p2pnet provider.
		/// </summary>
		/// <param name="peerId">Peer id.</param>
		public void PreparePeer(Guid peerId)
		{
			PreparePeer(peerId, -1);
		}

		/// <summary>
		/// Send on established session event.
		/// </summary>
		/// <param name="session"></param>
		private void p2pnet_OnDidEstablishSession(ISession session)
		{
			NotifySubscriptions(session);
		}

		/// <summary>
		/// Process for directive command.
		/// </summary>
		/// <param name="session">Adjective session.</param>
		/// <param name="args">Directive command.</param>
		private bool p2pnet_OnReceiveDirective(ISession session, string[] args)
		{
			/* BOOST or RETRIEVE */
			if (args == null || args.Length == 0 || args[0] == null) {
				return false;
			}
			// Commands match case-insensitively. BOOST sets the poll duration, capped at
			// InitialDuration; unparsable, NaN or non-positive values are ignored.
			switch (args[0].ToUpper()) {
			case "BOOST":
				/* BOOST <preferred> ... */
				if (provider != null && args.Length >= 2) {
					double seconds;
					if (double.TryParse(args[1], out seconds)
						&& !double.IsNaN(seconds)
						&& seconds > 0) {
						seconds = Math.Min(seconds, ThreadManager.InitialDuration.TotalSeconds);
						provider.Duration = TimeSpan.FromSeconds(seconds);
					}
				}
				return true;

			case "RETRIEVE":
				/* RETRIEVE <key1> [...] */
				if (provider != null) {
					var keys = args.Skip(1)
						.Select(line => ArticleKey.Parse(line))
						.ToArray();

					// When nothing changed, subscriptions are announced again.
					bool updated = provider.Retrieve(keys);
					if (!updated) {
						NotifySubscriptions(session);
					}
				}
				return true;
			}

			// Unknown directives return false; known ones return true even when ignored.
			return false;
		}

		/// <summary>
		/// Send on receive message event.
		/// </summary>
		/// <param name="msg"></param>
		private void p2pnet_OnReceiveMessage(Message msg)
		{
			Interlocked.Increment(ref perf_received_p2p);
			QueueMessage(msg);
		}

		/// <summary>
		/// Start work with provider of p2pnet.
		/// </summary>
		public void StartPeering()
		{
			// Listens only for a positive port; PreparePeer(peerId) passes -1, so that peer never
			// listens. PreparePeer must have run first.
			if (p2pnet.ListeningPort > 0) {
				p2pnet.StartToListen();
			}
		}

		/// <summary>
		/// Force of start with provider of p2pnet.
		/// </summary>
		public void StartToCollaborate()
		{
			p2pnet.StartToCollaborate();

			if (provider != null) {
				provider_OnChangeArticle(null);
			}
		}

		public void RegisterNode(IPEndPoint entrynode, DateTime time)
		{
			if (p2pnet == null) {
				return;
			}

			p2pnet.RegisterNode(entrynode, time);
		}

		/// <summary>
		/// Enqueue a message.
		/// </summary>
		/// <param name="msg">Queueing a message.</param>
		private bool QueueMessage(Message msg)
		{
			if (this.Disposed) {
				return false;
			}

			bool useCache;
			// Join and Leave skip deduplication. Warning also records the comment on its article
			// when found. Any other type throws.
			switch (msg.Type) {
			case MessageType.Join:
			case MessageType.Leave:
				useCache = false;
				break;

			case MessageType.Warning:
				var article = service.FindArticle(msg.ArticleKey);
				if (article != null) {
					article.RegisterComment(msg.Comment);
				}
				useCache = true;
				break;

			case MessageType.Notice:
				useCache = true;
				break;

			default:
				throw new ArgumentException();
			}

			if (useCache) {
				// Duplicates are judged by Message.GetHashCode, so two messages with equal hashes
				// count as one.
				int hash = msg.GetHashCode();
				if (!cache.Add(hash)) {
					if (onHitCache != null) {
						onHitCache(msg);
					}
					return false;
				}
			}

			// Counts only messages that passed deduplication.
			Interlocked.Increment(ref perf_queued);

			// Forwarded to peers only with a source, a valid key and a non-negative number; this
			// happens before, and regardless of, local monitoring.
			if (p2pnet != null && msg.Source != null) {
				var key = msg.ArticleKey;
				if (!key.IsInvalid && msg.Number >= 0) {
					p2pnet.Broadcast(msg.Source, msg.ArticleKey, msg.Comment);
				}
			}

			QueueMessageInternal(msg);
			return true;
		}

		/// <summary>
		/// Sending on receive message event.
		/// </summary>
		/// <param name="state">Message of sending.</param>
		private void QueueMessageInternal(object state)
		{
			if (this.Disposed) {
				return;
			}

			var msg = (Message)state;
			// && binds tighter than ||, so AcceptAllReplies alone is enough to deliver.
			if (AcceptAllReplies || provider != null && provider.IsMonitoring(msg.ArticleKey)) {
				if (onReceiveMessage != null) {
					onReceiveMessage(msg);
				}
				else {
					Console.WriteLine("no receiver!");
				}
				if (onReceiveComment != null && msg.Comment != null) {
					onReceiveComment(msg.ArticleKey, msg.Comment);
				}
			}
			else {
				if (onSuppressMessage != null) {
					onSuppressMessage(msg);
				}
			}
		}

		/// <summary>
		/// Recalc datetime item.
		/// </summary>
		public DateTime GetLocalTime(Message msg)
		{
			// Without a provider, server time is used unadjusted.
			if (provider == null) {
				return msg.ServerTime;
			}
			return provider.GetLocalTime(msg.ArticleKey, msg.ServerTime);
		}

		/// <summary>
		/// Outputs status.
		/// </summary>
		public void ReportStatus(Dictionary<string, string> dict, SubsystemType type)
		{
			switch (type) {
			case SubsystemType.DataManager:
				// Read without a lock; values may be slightly stale.
				dict["mgr:queued"] = perf_queued.ToString();
				dict["mgr:received(2ch)"] = perf_received_2ch.ToString();
				dict["mgr:received(p2p)"] = perf_received_p2p.ToString();
				lock (queryHandlers) {
					foreach (var query in queryHandlers) {
						dict["query:" + query.Key] = query.Value(this, query.Key, "", new string[0]);
					}
				}
				break;

			case SubsystemType.Channel2:
				if (provider == null) {
					dict["mgr:2ch"] = "down";
					break;
				}
				provider.ReportStatus(dict);
				break;

			case SubsystemType.PeerToPeerNetwork:
				if (p2pnet == null) {
					dict["mgr:p2p"] = "down";
					break;
				}
				p2pnet.ReportStatus(dict);
				break;

			default:
				throw new ArgumentException();
			}
		}

		/// <summary>
		/// Stops networking proc.
		/// </summary>
		public void Shutdown()
		{
			if (p2pnet != null) {
				p2pnet.Shutdown();
			}
		}

		/// <summary>
		/// Stops networking and releases everything on a worker thread, so a closing window does
		/// not wait for it.
		/// </summary>
		public void ShutdownAsync()
		{
			ThreadPool.QueueUserWorkItem(state => Dispose());
		}
	}
}
