/*
 * Keeps one crawler per article key, shared by the passive sessions subscribed to it. Subscription
 * updates are queued through UpdateSubscriptions and handled one at a time in ProcessTask.
 * ProcessTask compares the session's old and new lists, joins the session to crawlers for added
 * keys (starting a crawler if none exists) and quits it from crawlers for removed keys. A
 * disconnect queues an empty list, which releases the session from everything it subscribed to.
 */
using System;
using Asynchrony.Threading.Actors;
using System.Collections.Generic;
using System.Linq;

namespace Ixrodor.Providers.P2P {
	/// <summary>
	/// 外部から購読情報が与えられ、それを見ながらクローラを稼働させる
	/// </summary>
	internal class PeerConductor : Consumer<SubscriptionInfo> {
		readonly PeerManager manager;
		readonly Dictionary<ArticleKey, PeerCrawler> crawlers = new Dictionary<ArticleKey, PeerCrawler>();

		private static readonly ArticleKey[] DefaultSubscriptionList = new ArticleKey[0];
		public PeerConductor(PeerManager manager) {
			this.manager = manager; manager.OnDisconnectedSession += manager_OnDisconnectedSession;
		}
		public override string ToString() { return manager.ToString(); }
		void manager_OnDisconnectedSession(ISession session_) {
			var session = (PeerSession)session_;
			try {
				UpdateSubscriptions(session, new ArticleKey[0]);
			}catch(Exception e) {
				Console.WriteLine("UPDATESUBSCRIPTIONS FAILED: {0}", e);
			}
		}

		DateTime earliestTime = DateTime.MaxValue, latestTime = DateTime.MinValue;
		protected override bool FilterTask(SubscriptionInfo task) {
			// クローラ起動の対象になるのはアサイン対象となるパケットの送信者のみ
			if(!task.Session.Passive) return false;

			// crawl.phpに対応しているバージョンでないと駄目
			if(task.Session.ProtocolVersion < Protocol.VersionToCrawl) return false;
			return true;
		}
		protected override void ProcessTask(SubscriptionInfo task) {
			var session = task.Session;
			var list = task.Articles;
			// Example: old {A, B} and new {B, C} give removed = {A} and added = {C}, and B is left
			// untouched.
			var removed = session.Subscriptions.Except(list).ToArray();
			var added = list.Except(session.Subscriptions).ToArray();

			session.Subscriptions = list;

			var pendings = new List<PeerCrawler>();
			foreach(var name in removed) {
				PeerCrawler crawler;
				if(crawlers.TryGetValue(name, out crawler)) {
					// A false result from Quit drops the crawler from the map, so a later
					// subscription to that key starts a new one.
					if(!crawler.Quit(session)) {
						crawlers.Remove(name);
						pendings.Add(crawler);
					}
				}
			}
			foreach(var name in added) {
				PeerCrawler crawler;
				if(!crawlers.TryGetValue(name, out crawler))	{
					crawlers[name] = crawler = new PeerCrawler(this, name);
					crawler.Start();
				}
				crawler.Join(session);
			}
		}
		protected override void FinishProcessing() {
			// The map is emptied under its lock, and each crawler is told to stop without waiting
			// for it.
			foreach( var cr in crawlers.FlushLocked()) {
				cr.Value.ShutdownAsync();
			}
			base.FinishProcessing();
		}
		// セッションの購読情報を更新するタスク。
		public void UpdateSubscriptions(PeerSession session, ArticleKey[] subscriptions) {
			ProcessAsync(new SubscriptionInfo { Session = session, Articles = subscriptions });
		}
		public void ReportStatus(Dictionary<string, string> dict) {
			foreach(var key in crawlers.ToArrayLocked()) {
				dict["p2p:cond:" + key.Key.Name] = key.Value.SubscriberCount.ToString();
			}
		}
	}
	class SubscriptionInfo {
		public PeerSession Session;
		public ArticleKey[] Articles;
	}
}
