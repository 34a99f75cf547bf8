/*
 * Draws a stack of outlined text lines in the bottom-left of the overlay that describe which
 * threads are being fetched. ThreadManager raises OnUpdateMonitoringStatus, and the handler stores
 * the candidate and monitored arrays. Draw reads those arrays later, together with the manager's
 * fixed-thread state and the window preferences. Font and brushes exist only while a surface is
 * bound: BindSurface creates them and releases them. Drawing happens only when the monitoring list
 * is enabled or the borders are visible.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using Ixrodor.Frontend.Configuration;
using Ixrodor.Gfx;
using Ixrodor.Providers;
using Ixrodor.Providers.P2P;
using Ixrodor.Visualite;
using Nicort.Win32;
using Brush = Ixrodor.Gfx.Brush;

namespace Ixrodor.Frontend.Views.OverlayGdi.Visualets
{
    internal sealed class Status : Visualet
    {
        /// <summary>
        /// The constructor subscribes to this manager and DisposeSelf unsubscribes.
        /// </summary>
        private readonly ThreadManager manager;
        private readonly Borders borders;

        private TextFormat tfTitle;
        private Brush brushBlack;
        private Brush brushDGray;
        private Brush brushWhite;

        /// <summary>
        /// Both arrays are replaced together by the status event. candidates stays null until the
        /// first event arrives.
        /// </summary>
        private MonitoringArticle[] candidates;
        private Article[] monitorings;

        public Status(ThreadManager manager, Borders borders)
        {
            this.manager = manager;
            this.borders = borders;

            this.manager.OnUpdateMonitoringStatus += manager_OnUpdateMonitoringStatus;
        }

        protected override void DisposeSelf()
        {
            // Binding a null surface releases the font and brushes before the event subscription
            // is removed.
            this.BindSurface(null, null, null);

            this.manager.OnUpdateMonitoringStatus -= manager_OnUpdateMonitoringStatus;
        }

        private void manager_OnUpdateMonitoringStatus(MonitoringArticle[] candidates, Article[] monitorings)
        {
            this.candidates = candidates;
            this.monitorings = monitorings;
        }

        /// <summary>
        /// Releases the previous font and brushes on every call. New ones are created only when a
        /// surface is given, so passing null works as a pure release.
        /// </summary>
        protected override void BindSurface(Device device, Canvas canvas, Surface surface)
        {
            Utility.DisposeIfNotNull(tfTitle);
            Utility.DisposeIfNotNull(brushBlack);
            Utility.DisposeIfNotNull(brushWhite);
            Utility.DisposeIfNotNull(brushDGray);

            tfTitle = null;
            brushBlack = null;
            brushWhite = null;
            brushDGray = null;

            if (surface != null)
            {
                tfTitle = device.CreateTextFormat("ＭＳ Ｐゴシック", FontWeight.Regular, 16f);
                brushBlack = surface.CreateBrush(Color.Black);
                brushWhite = surface.CreateBrush(Color.White);
                brushDGray = surface.CreateBrush(Color.DarkGray);
            }
        }

        protected override bool LayoutSelf(Visualet mother, long time)
        {
            // Covers the whole parent so Draw can place text relative to the parent's bottom edge.
            this.SizeTo(mother.Width, mother.Height);
            return true;
        }

        protected override void Draw(Context g, PointF cursorpos, long time)
        {
            // Returns early unless monitoring articles are enabled or the borders are visible. A
            // null borders counts as not visible.
            if (!Program.Preferences.OverlayWindow.ShowMonitoringArticles && (borders == null || !borders.Visible))
                return;

            // Three parallel lists: entry i of each gives a line's text, its fill brush and its
            // outline brush.
            var queue = new List<string>();
            var brushes = new List<Brush>();
            var edges = new List<Brush>();

            if (Program.Preferences.OverlayWindow.ShowAllComments)
            {
                queue.Add("《 P2Pで受信したレスは全て表示しています 》");
                brushes.Add(this.brushWhite);
                edges.Add(this.brushBlack);
            }

            // When auto-migration is off, the threads are fixed, and every article the manager is
            // monitoring is listed in white.
            if (!manager.AutoImmigrate)
            {
                queue.Add("《 取得するスレッドを固定しています 》");
                brushes.Add(this.brushWhite);
                edges.Add(this.brushBlack);

                foreach (var monitoring in manager.GetMonitoringArticles())
                {
                    queue.Add(string.Format("{0} ({1})", monitoring.Title, monitoring.LastCommentNumber));
                    brushes.Add(this.brushWhite);
                    edges.Add(this.brushBlack);
                }
            }
            else if (candidates == null)
            {
                // Auto-migration is on but no status event has arrived yet.
                queue.Add("《 スレッド選択エンジンの処理を待っています 》");
                brushes.Add(this.brushWhite);
                edges.Add(this.brushBlack);
            }
            else
            {
                var nremain = 0;
                foreach (var cand in candidates)
                {
                    // A candidate that is being monitored is listed in white. At most three others
                    // are listed in dark gray.
                    if (monitorings.FirstOrDefault(m => m.Key == cand.Key) != null)
                    {
                        queue.Add(string.Format("{0} ({1})", cand.Title, cand.LastCommentNumber));
                        brushes.Add(this.brushWhite);
                    }
                    else if (nremain < 3)
                    {
                        queue.Add(string.Format("{0} ({1})", cand.Title, cand.LastCommentNumber));
                        brushes.Add(this.brushDGray);
                        nremain++;
                    }

                    // The outline turns dark gray while the manager is migrating, but only if
                    // blinking is enabled.
                    if (Program.Preferences.OverlayWindow.BlinkOnSwitchingArticle && manager.Migrating)
                        edges.Add(this.brushDGray);
                    else
                        edges.Add(this.brushBlack);
                }
            }

            // Lines are drawn upward from the bottom starting at index 0. Reversing the lists
            // makes them read top to bottom in the order they were queued.
            queue.Reverse();
            brushes.Reverse();
            edges.Reverse();

            var font = this.tfTitle;
            var index = 0;
            foreach (var text in queue)
            {
                var fore = brushes[index];
                var edge = edges[index];

                var y = (this.Size.Height - 12f) - (font.Height + 4) * (index + 1);

                g.DrawEdgedText(text, font, fore, edge, 16f, y, 1.5f);
                index++;
            }
        }
    }
}
