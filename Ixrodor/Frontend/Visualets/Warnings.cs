/*
 * Turns channel and peer-manager events into red, black-edged warning lines drawn over the
 * parent's full area. Event handlers record the latest timeout chain count, any newly detected
 * protocol version, handshake success and failure counts, and the last failure details. Peer
 * events are subscribed only when a PeerManager exists. Draw rebuilds the list of lines on every
 * frame and draws nothing when no condition holds.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;

using Ixrodor.Gfx;
using Ixrodor.Providers;
using Ixrodor.Providers.P2P;
using Ixrodor.Visualite;
using Brush = Ixrodor.Gfx.Brush;

namespace Ixrodor.Frontend.Visualets {
	/// <summary>
	/// 注意喚起メッセージ。
	/// </summary>
	internal sealed class Warnings : Visualet {
		#region フィールド
		private readonly DataManager manager;
		private int chainTimeout;
		private Version newProtocol;
		private int handshakeOk;
		private int handshakeNg;
		private HandshakePhase handshakeLastPhase;
		private string handshakeLastMessage;
		private Brush brushFore, brushEdge;
		#endregion
		#region 構築
		public Warnings(DataManager manager) {
			this.manager = manager;
			this.manager.ChannelManager.OnTimeout += this.ChannelManager_OnTimeout;
			if (this.manager.PeerManager != null) {
				this.manager.PeerManager.OnDetectNewProtocol += this.PeerManager_OnDetectNewProtocol;
				this.manager.PeerManager.OnHandshakeFailed += this.PeerManager_OnHandshakeFailed;
				this.manager.PeerManager.OnHandshakeCompleted += this.PeerManager_OnHandshakeCompleted;
			}
		}
		protected override void DisposeSelf() {
			this.BindSurface(null, null, null);
		}
		#endregion
		private void ChannelManager_OnTimeout(Article monitor, int chainCount) {
			// Each timeout overwrites the value with the latest chain count.
			chainTimeout = chainCount;
		}
		private void PeerManager_OnDetectNewProtocol(Version protocolVersion) {
			this.newProtocol = protocolVersion;
		}

		private void PeerManager_OnHandshakeFailed(System.Net.IPEndPoint remote, HandshakePhase phase, string message) {
			// The counters are incremented with Interlocked; the phase and message are plain
			// writes that Draw reads as they stand.
			Interlocked.Increment(ref this.handshakeNg);
			this.handshakeLastPhase = phase;
			this.handshakeLastMessage = message;
		}
		private void PeerManager_OnHandshakeCompleted(System.Net.IPEndPoint remote, Version prot, Version prog) {
			Interlocked.Increment(ref this.handshakeOk);
		}

		/// <summary>
		/// The brushes belong to the bound surface, so they are released and recreated on each
		/// rebind and only released when the surface is null.
		/// </summary>
		protected override void BindSurface(Device device, Canvas canvas, Surface surface) {
			this.brushFore.DisposeIfNotNull();
			this.brushEdge.DisposeIfNotNull();

			this.brushFore = null;
			this.brushEdge = null;

			if (surface != null) {
				this.brushFore = surface.CreateBrush(Color.Red);
				this.brushEdge = surface.CreateBrush(Color.Black);
			}
		}

		protected override bool LayoutSelf(Visualet mother, long time) {
			SizeTo(mother.Width, mother.Height);
			return true;
		}
		protected override void Draw(DrawContext context) {
			Context g = context.Context;

			// s stays null when no warning applies, which is how Draw decides to draw nothing.
			List<string> s = null;

			if (newProtocol != null) {
				Utility.Add(ref s, "P2P通信規約が新しくなりました。Nicort を最新版に更新してください。");
				s.Add(string.Format("（ハンドシェイクで表明されたバーションは {0} です）", this.newProtocol));
			}
			// This needs at least ten handshakes and more than ten failures per success; 1 success
			// with 11 failures qualifies, and so do 0 successes with 10 failures.
			if (this.handshakeOk + this.handshakeNg >= 10 &&
					this.handshakeNg > this.handshakeOk * 10) {
				Utility.Add(ref s, "P2P通信でエラーが多発しています。");
				s.Add(string.Format("エラーの発生状況: 成功{0}回 / 失敗{1}回",
					this.handshakeOk, this.handshakeNg));
				s.Add(string.Format("エラーのフェーズ: {0}", this.handshakeLastPhase));
				s.Add(string.Format("エラーの補足情報: {0}", this.handshakeLastMessage ?? "(N/A)"));
			}
			
			// A single timeout is not reported; two or more in a row are.
			if (this.chainTimeout > 1) {
				Utility.Add(ref s, string.Format("Webサーバが {0} 回連続でタイムアウトしています。", this.chainTimeout));
			}

			if (s != null) {
				TextFormat tf = context.Device.Toolkit.MessageFont;
				float tfLineskip = tf.Height + 4;
				// The block ends one line above the vertical middle; with a height of 600, 3 lines
				// and a line skip of 20, the lines start at 240, 260 and 280.
				float top = (base.Size.Height / 2) - s.Count * tfLineskip;
				for (int i = 0; i < s.Count; i++) {
					float y = top + i * tfLineskip;
					g.DrawEdgedText(s[i], tf, this.brushFore, this.brushEdge, 16, y);
				}
			}
		}
	}
}
