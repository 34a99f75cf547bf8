/*
 * Sends RETRIEVE notifications, for one article or for none, to subscribed peer sessions, at most
 * one session per pass. Join and Quit change the subscriber table under its lock and request
 * another pass; removing the last subscriber starts shutdown instead. Each Maintain pass spaces
 * all requests by a gap that shrinks as subscribers grow, then serves the session whose last
 * request is oldest.
 */
using System;
using Asynchrony.Threading.Actors;
using System.Collections.Generic;
using System.Threading;
using System.Linq;

namespace Ixrodor.Providers.P2P {
	class PeerCrawler : Maintainer {
		class SubscriberInfo {
			public SubscriberInfo(DateTime time) {
				if (time.Kind != DateTimeKind.Utc) throw new ArgumentException();
				this.lastreq = time;
			}

			DateTime lastreq;

			public DateTime LastRequestTime {
				get {
					lock (this) return lastreq;
				}
				set {
					lock (this) lastreq = value;
				}
			}
		}

		static readonly TimeSpan INTERVAL_MIN = TimeSpan.FromSeconds(1);
		static readonly TimeSpan INTERVAL_MAX = TimeSpan.FromSeconds(12);
		static readonly TimeSpan INTERVAL_ADJ = TimeSpan.FromSeconds(2);

		readonly PeerConductor conductor;
		readonly Dictionary<PeerSession, SubscriberInfo> subscribers = new Dictionary<PeerSession, SubscriberInfo>();
		DateTime prevReqTime = Chronos.UtcNow;
		readonly ArticleKey? article;

		public PeerCrawler(PeerConductor conductor, ArticleKey? article) {
			this.conductor = conductor;
			this.article = article;
		}

		protected override string GetThreadName() {
			return "P2P:CRAWL:" + this.article;
		}

		public int SubscriberCount { get { return subscribers.Count; } }

		public void Join(PeerSession session) {
			lock (subscribers) {
				if (!subscribers.ContainsKey(session)) {
					subscribers.Add(session, new SubscriberInfo(Chronos.UtcNow));
					this.RequestMaintaining();
				}
				else Console.WriteLine("===== REPEATED ADD: {0} =====", session);
			}
		}

		public bool Quit(PeerSession session) {
			lock (subscribers) {
				if (subscribers.Remove(session)) {
					// Returning false tells the caller that no subscribers remain and the crawler
					// is shutting down.
					if (subscribers.Count == 0) {
						this.ShutdownAsync();
						return false;
					}
					this.RequestMaintaining();
				}
			}
			return true;
		}

		protected override void FinishProcessing() {
			lock (subscribers) {
				subscribers.Clear();
			}
			base.FinishProcessing();
		}

		protected override TimeSpan? Maintain() {
			KeyValuePair<PeerSession, SubscriberInfo>[] subs = subscribers.ToArrayLocked(subscribers);
			if (subs.Length == 0) {
				Console.WriteLine("NO SUBSCRIBERS: {0}", Thread.CurrentThread.Name);
				return TimeSpan.FromMinutes(3);
			}

			// Gap between any two requests: with 2 subscribers it is 1s + 11s/2 = 6.5s, and with
			// 12 subscribers 1s + 11s/12 ≈ 1.9s.
			TimeSpan threshold = INTERVAL_MIN + TimeSpanExtensions.Divide(INTERVAL_MAX - INTERVAL_MIN, (double)subs.Length);

			TimeSpan interval = Chronos.UtcNow - prevReqTime;

			if (interval < threshold) return threshold - interval;

			// Picking the oldest LastRequestTime makes sessions take turns by age.
			var first = subs.OrderBy(s => s.Value.LastRequestTime).First();

			if (first.Key.InShutdown) {
				// 가장 오래된 놈이 죽기 시작했다면
				this.Quit(first.Key);
				return TimeSpan.Zero;
			}

			// Per-session gap grows with the count: with 2 subscribers 12s + 1s = 13s, and a send
			// goes out once 11s (13s minus the 2s slack) have passed.
			TimeSpan currThreshold = INTERVAL_MAX + TimeSpanExtensions.Multiply(INTERVAL_MIN, (double)(subs.Length - 1));
			TimeSpan currInterval = Chronos.UtcNow - first.Value.LastRequestTime;

			if (currInterval < currThreshold - INTERVAL_ADJ) {
				return currThreshold - currInterval;
			}

			PeerSession target = first.Key;

			// prevReqTime is set before sending, so a failed send still spaces the next attempt,
			// while the session's own time advances only on success and keeps it first in line.
			this.prevReqTime = Chronos.UtcNow;
			try {
				if (article == null) target.SendNotify("RETRIEVE");
				else target.SendNotify("RETRIEVE", article.ToString());

				first.Value.LastRequestTime = Chronos.UtcNow;
			} catch (Exception ex) {
				Console.WriteLine("RETRIEVE INSTRUCTION FAILED: {0}", ex);
			}
			return TimeSpan.Zero;
		}
	}
}
