/*
 * On each maintenance run, passes every session the manager enumerates to AdvertiseNodeInfo, and
 * returns three minutes as the wait before the next run.
 */
using System;
using Asynchrony.Threading.Actors;
namespace Ixrodor.Providers.P2P {
	/// <summary>
	/// 接続中の全セッションに対し、
	/// 定期的にノード情報の拡散を試みるスレッドです。
	/// </summary>
	internal class PeerAdvertiser : Maintainer {
		readonly PeerManager manager;

		public PeerAdvertiser(PeerManager manager) {
			this.manager = manager;
		}
		protected override string GetThreadName() {
			return "P2P:ADVT:" + manager;
		}
		protected override TimeSpan? Maintain() {
			manager.ForEachSession(new Version(0,0), peer => {
				manager.AdvertiseNodeInfo(peer);
				return true;
			});
			return TimeSpan.FromMinutes(3);
		}
	}
}
