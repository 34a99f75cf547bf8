/*
 * A layout frame that holds one fixed rectangle for a set span of performance-counter time and
 * then reports an empty location. The designer uses the frame to place a bubble, and BubbleMessage
 * uses it for layout and to work out how far its fade has gone.
 */
using System.Drawing;
using Microsoft.Win32;
using Nicort.Win32;
using Ixrodor.Gfx;
using Ixrodor.Visualite;
using System.Windows.Forms;

namespace Ixrodor.Frontend.Views.OverlayGdi.LiveDesigners
{
    /// <summary>
    /// 一定時間表示されて消えるレイアウト枠です。
    /// </summary>
    class BubbleFrame : DynamicFrame
    {
        private readonly RectangleF rc;

        private readonly string text;

        /// <summary>
        /// t0 is the counter value when the frame was created, and t1 is the value at which it
        /// expires.
        /// </summary>
        private readonly long t0;
        private readonly long t1;

        /// <summary>
        /// 表示時間をカウント単位で取得します。
        /// </summary>
        public static long GetVisibleTime()
        {
            // Multiplies counts per second by the PassingTime setting. For example, a frequency of
            // 10,000,000 and a PassingTime of 5 give 50,000,000 counts.
            return (long)(Kernel32.PerformanceFrequency * Program.Preferences.OverlayWindow.FlowStyle.PassingTime);
        }

        /// <summary>
        /// 新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="canvas">所属するキャンバス。</param>
        /// <param name="rc">プロットされる領域。</param>
        /// <param name="text">表示する文字列。</param>
        public BubbleFrame(DynamicCanvas canvas, RectangleF rc, string text)
            : base(canvas)
        {
            this.rc = rc;
            this.text = text;

            // Both fields start at the current counter value, and then t1 is moved forward by the
            // visible span.
            this.t0 = this.t1 = Kernel32.QueryPerformanceCounter();
            var span = GetVisibleTime();

            this.t1 += span;
        }

        public override string ToString()
        {
            return text;
        }

        public override SizeF MaxSize
        {
            get { return rc.Size; }
        }

        /// <summary>
        /// Returns the fraction of the lifetime that has passed, clamped to the range 0 to 1. For
        /// example, halfway between t0 and t1 it returns 0.5, and it returns 1 from t1 on.
        /// </summary>
        public double GetProgress(long time)
        {
            var result = ((double)(time - this.t0) / (this.t1 - this.t0));
            if (result < 0) return 0;
            if (result > 1) return 1;
            return result;
        }

        public override RectangleF GetLocation(long time)
        {
            // From t1 on the location is empty, which makes BubbleMessage.LayoutSelf report the
            // message as finished.
            if (time >= t1) return RectangleF.Empty;

            return rc;
        }

        /// <summary>
        /// The time range is ignored. A collision depends only on whether the rectangles overlap.
        /// </summary>
        public override bool HitTest(RectangleF rc, long t0, long t1)
        {
            return this.rc.IntersectsWith(rc);
        }
    }
}
