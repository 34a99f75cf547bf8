/*
 * Chooses where comment bubbles go on the overlay. Each bubble stays in one fixed rectangle for a
 * set time and then disappears. FlowDesigner drives the work through the overridden hooks below.
 * CreateFrame puts a BubbleFrame on the shared canvas, and CreateMessageImpl pairs that frame with
 * a leased bitmap inside a BubbleMessage. LayoutVirtualWindow slowly resizes the virtual window so
 * it covers the lowest child before the base layout runs. BubbleFactory is exported through MEF,
 * so the view style Bubble resolves to this designer.
 */
using System;
using System.ComponentModel.Composition;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using Ixrodor.Frontend.Configuration.Settings.LiveStyles;
using Ixrodor.Gfx;
using Ixrodor.Providers;
using Ixrodor.Visualite;
using Nicort.Win32;

namespace Ixrodor.Frontend.Views.OverlayGdi.LiveDesigners
{
    /// <summary>
    /// 一定時間表示されて消える枠にコメントを配置します。
    /// </summary>
    internal class BubbleDesigner : FlowDesigner
    {
        /// <summary>
        /// 新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="refsurface">レンダリングデバイス。</param>
        public BubbleDesigner(Device refsurface)
            : base(refsurface)
        {
        }

        /// <summary>
        /// FlowDesignerの設定情報を取得します。
        /// </summary>
        public override LiveStyleSettings Settings
        {
            // Reads the same FlowStyle preferences as the flowing style, so PassingTime and the
            // other flow settings apply to bubbles as well.
            get { return Program.Preferences.OverlayWindow.FlowStyle; }
        }

        #region FlowDesigner アビリティ
        /// <summary>
        /// The size argument is ignored, so every bubble gets the same lifetime, measured in
        /// performance-counter counts.
        /// </summary>
        protected override long GetVisibleTime(SizeF sz)
        {
            return BubbleFrame.GetVisibleTime();
        }
        #endregion

        #region Live アビリティ
        /// <summary>
        /// Returns true when a bubble that overlaps or overflows may still be placed at rect. The
        /// answer depends on how strict the current constraint level is.
        /// </summary>
        protected override bool LocateOverflowingMessage(ConstraintLevel level, ref RectangleF rect, RectangleF collision)
        {
            switch (level)
            {
                case ConstraintLevel.Permissive:
                    // 最後まであきらめず、堂々とはみ出して表示する
                    return true;

                // For example, with Height 600, a bubble is accepted while its bottom edge is
                // above 1200.
                case ConstraintLevel.Readable:
                    // 可読範囲（画面の高さ2個分）までなら表示する
                    return rect.Bottom < (Height * 2f);

                case ConstraintLevel.Liminary:
                    // はみ出す場合は表示しない
                    return false;

                // Any level besides these three is rejected with an exception rather than given a
                // default placement.
                default:
                    throw new InvalidOperationException();
            }
        }

        protected override DynamicFrame CreateFrame(string msg, RectangleF rect)
        {
            // The frame is added to the canvas here and is removed again in
            // BubbleMessage.DisposeSelf, so the canvas owns it for the whole life of the message.
            var frame = new BubbleFrame(canvas, rect, msg);
            canvas.Add(frame);
            return frame;
        }

        protected override LiveMessage CreateMessageImpl(Message message, string text, Visualet wnd, DynamicFrame frame)
        {
            var sz = frame.MaxSize;
            // The frame size is rounded up so the bitmap can hold the whole rectangle. For
            // example, 100.2×30.5 becomes a 101×31 bitmap.
            var width = (int)(Math.Ceiling(sz.Width));
            var height = (int)(Math.Ceiling(sz.Height));

            var img = this.LeaseBitmap(width, height);
            return new BubbleMessage(this, (BubbleFrame)frame, message, text, img);
        }
        #endregion

        #region FlowDesigner アビリティ
        /// <summary>
        /// Before the base layout runs, moves the virtual window's height a step toward the larger
        /// of the lowest child Y1 and the designer's own Height. It grows in steps of about one
        /// eighth of the gap and shrinks in steps of about one twenty-fourth.
        /// </summary>
        protected override bool LayoutVirtualWindow(DrawContext context)
        {
            var maxheight = 0f;
            for (var i = 0; i < virtwnd.ChildCount; i++)
            {
                var child = virtwnd.GetChildAt(i);
                maxheight = Math.Max(maxheight, child.Y1);
            }

            maxheight = Math.Max(maxheight, this.Height);

            var diff = maxheight - virtwnd.Height;
            // Growing: Truncate((diff+7)/8) rounds up for whole-number gaps. For example, a gap of
            // 20 gives 27/8, which is 3.375 and truncates to 3.
            if (diff > 0)
            {
                diff += 7;
                diff = (float)Math.Truncate(diff / 8);
            }
            else
            {
                // Shrinking: a gap of −48 gives −71/24, which is about −2.96 and truncates to −2.
                // A gap of 0 truncates to 0, so the height stays the same.
                diff -= 23;
                diff = (float)Math.Truncate(diff / 24);
            }

            virtwnd.SizeTo(Width, virtwnd.Height + diff);

            return base.LayoutVirtualWindow(context);
        }
        #endregion
    }

    /// <summary>
    /// BubbleDesignerのファクトリです。
    /// </summary>
    [Export(typeof(LiveDesignerFactory))]
    class BubbleFactory : LiveDesignerFactory
    {
        /// <summary>
        /// ファクトリが生産する設計図のID情報を取得します。
        /// </summary>
        public override ViewStyle ViewStyle { get { return ViewStyle.Bubble; } }

        /// <summary>
        /// newキーワードの代わりに、初期化済みのBubbleDesignerを生成します。
        /// </summary>
        /// <param name="refsurface">レンダリングデバイス。</param>
        public override LiveDesigner Produce(Device refsurface)
        {
            // MEF calls Produce for the Bubble style, and each call creates a new designer bound
            // to the given device.
            return new BubbleDesigner(refsurface);
        }
    }
}
