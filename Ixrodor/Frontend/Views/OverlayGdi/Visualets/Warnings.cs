/*
 * Shows red, outlined warning lines ending at the overlay's vertical center. The warnings cover a
 * newer P2P protocol version, a high handshake failure rate, and repeated timeouts from the
 * comment and thread-list servers. Event handlers from the channel and peer managers update
 * counters and the latest failure details, and most of them stamp lastUpdate. Draw builds the
 * messages from that state, and returns early without drawing anything once more than seven
 * seconds have passed since lastUpdate. Brushes exist only while a surface is bound.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using System.Threading;
using Ixrodor.Providers;
using Ixrodor.Providers.P2P;
using Ixrodor.Gfx;
using Ixrodor.Visualite;
using Brush = Ixrodor.Gfx.Brush;

namespace Ixrodor.Frontend.Views.OverlayGdi.Visualets
{
    internal sealed class Warnings : Visualet
    {
        private readonly DataManager manager;

        /// <summary>
        /// These hold the consecutive-timeout counts most recently reported by the channel manager.
        /// </summary>
        private int chainTimeout;
        private int chainMenuTimeout;
        private Version newProtocol;
        /// <summary>
        /// Successful and failed handshake totals. They are incremented with Interlocked because
        /// they come from peer events.
        /// </summary>
        private int handshakeOk;
        private int handshakeNg;
        private HandshakePhase handshakeLastPhase;
        private string handshakeLastMessage;
        /// <summary>
        /// Time of the latest warning-worthy event. It stays null until one occurs, and in that
        /// case Draw does no time gating.
        /// </summary>
        private DateTime? lastUpdate;

        private Brush brushFore;
        private Brush brushEdge;

        public Warnings(DataManager manager)
        {
            this.manager = manager;

            this.manager.ChannelManager.OnTimeout += ChannelManager_OnTimeout;
            this.manager.ChannelManager.OnMenuTimeout += ChannelManager_OnMenuTimeout;
            
            // Without a peer manager, only the timeout warnings can appear.
            if(this.manager.PeerManager != null)
            {
                this.manager.PeerManager.OnDetectNewProtocol += PeerManager_OnDetectNewProtocol;
                this.manager.PeerManager.OnHandshakeFailed += PeerManager_OnHandshakeFailed;
                this.manager.PeerManager.OnHandshakeCompleted += PeerManager_OnHandshakeCompleted;
            }
        }

        protected override void DisposeSelf()
        {
            BindSurface(null, null, null);
        }

        private void ChannelManager_OnTimeout(Article monitor, int chainCount)
        {
            chainTimeout = chainCount;
            lastUpdate = Chronos.UtcNow;
        }

        private void ChannelManager_OnMenuTimeout(Board monitor, int chainCount)
        {
            chainMenuTimeout = chainCount;
            lastUpdate = Chronos.UtcNow;
        }

        private void PeerManager_OnDetectNewProtocol(Version protocolVersion)
        {
            newProtocol = protocolVersion;
            lastUpdate = Chronos.UtcNow;
        }

        private void PeerManager_OnHandshakeFailed(EndPoint remote, HandshakePhase phase, string message)
        {
            Interlocked.Increment(ref handshakeNg);
            handshakeLastPhase = phase;
            handshakeLastMessage = message;
            lastUpdate = Chronos.UtcNow;
        }

        private void PeerManager_OnHandshakeCompleted(EndPoint remote, Version prot, Version prog)
        {
            // A successful handshake only counts toward the failure ratio and does not refresh
            // lastUpdate.
            Interlocked.Increment(ref handshakeOk);
        }

        /// <summary>
        /// Releases the brushes on every call and recreates them only when a surface is given.
        /// </summary>
        protected override void BindSurface(Device device, Canvas canvas, Surface surface)
        {
            Utility.DisposeIfNotNull(brushFore);
            Utility.DisposeIfNotNull(brushEdge);
            brushFore = null;
            brushEdge = null;

            if (surface != null)
            {
                brushFore = surface.CreateBrush(Color.Red);
                brushEdge = surface.CreateBrush(Color.Black);
            }
        }

        protected override bool LayoutSelf(Visualet mother, long time)
        {
            this.SizeTo(mother.Width, mother.Height);
            return true;
        }

        protected override void Draw(DrawContext context)
        {
            var g = context.Context;

            List<string> msgs = null;

            if (newProtocol != null)
            {
                // lastUpdate is refreshed on every frame here, so once a new protocol has been
                // seen, the warnings never time out.
                lastUpdate = Chronos.UtcNow;
                Utility.Add(ref msgs, string.Format("P2P通信規約が v{0} に更新されました。Nicort を最新版に更新してください。", newProtocol));
            }

            if (lastUpdate != null)
            {
                // More than seven seconds after the latest event, nothing is drawn.
                if ((Chronos.UtcNow - lastUpdate.Value).TotalSeconds > 7)
                    return;
            }

            // Needs at least 10 handshakes and more than ten failures for each success. For
            // example, 0 successes and 10 failures is shown, while 1 success and 10 failures is
            // not.
            if (handshakeOk + handshakeNg >= 10 && handshakeNg > handshakeOk * 10)
            {
                Utility.Add(ref msgs, "P2P通信でエラーが多発しています。");
                // Utility.Add has just created the list if needed, so direct Add calls are safe
                // here.
                msgs.Add(string.Format("エラーの発生状況: 成功{0}回 / 失敗{1}回", handshakeOk, handshakeNg));
                msgs.Add(string.Format("エラーのフェーズ: {0}", handshakeLastPhase));
                msgs.Add(string.Format("エラーの補足情報: {0}", (handshakeLastMessage ?? "(N/A)")));
            }

            // A single timeout is ignored. The warning appears from two consecutive timeouts on.
            if (chainTimeout > 1)
            {
                Utility.Add(ref msgs, string.Format("コメントサーバが {0} 回連続でタイムアウトしています。", chainTimeout));
            }

            if (chainMenuTimeout > 1)
            {
                Utility.Add(ref msgs, string.Format("スレ一覧サーバが {0} 回連続でタイムアウトしています。", chainMenuTimeout));
            }

            if (msgs != null)
            {
                var font = context.Device.Toolkit.MessageFont;
                var height = font.Height + 4;

                // The block ends at the vertical center. For example, a height of 600, 3 lines and
                // a line height of 20 give start=240, with the last line at 280.
                var start = Size.Height / 2f - msgs.Count * height;

                for (var i = 0; i < msgs.Count; i++)
                {
                    var y = start + i * height;
                    g.DrawEdgedText(msgs[i], font, this.brushFore, this.brushEdge, 16f, y);
                }
            }
        }
    }
}
