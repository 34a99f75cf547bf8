/*
 * A comment drawn inside a bubble frame. While the menu is open it is held still, and otherwise it
 * fades out as its frame's lifetime runs out. The frame field holds either a BubbleFrame or a
 * StillFrame on the shared canvas. The context-menu handlers swap between the two, and DisposeSelf
 * removes whichever one is current. LayoutSelf takes position and size from the frame. Draw blends
 * the leased texture using the frame's progress and the window's blending alpha.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using Nicort.Win32;
using Ixrodor.Gfx;
using Ixrodor.Visualite;

namespace Ixrodor.Frontend.Views.OverlayGdi.LiveDesigners
{
    /// <summary>
    /// 一定時間表示されて消える枠に描画されるコメントです。
    /// </summary>
    sealed class BubbleMessage : LiveMessage
    {
        /// <summary>
        /// These objects are built once and shared by every instance. The static constructor fills
        /// the matrix as an identity color matrix.
        /// </summary>
        private static readonly ImageAttributes ia;
        private static readonly ColorMatrix cm;

        /// <summary>
        /// Holds a BubbleFrame in normal display, or a StillFrame while the context menu is open.
        /// </summary>
        private DynamicFrame frame;

        static BubbleMessage()
        {
            ia = new ImageAttributes();
            cm = new ColorMatrix();
            cm.Matrix00 = 1;
            cm.Matrix11 = 1;
            cm.Matrix22 = 1;
            cm.Matrix33 = 1;
            cm.Matrix44 = 1;
        }

        public BubbleMessage(BubbleDesigner designer, BubbleFrame frame, Message message, string text, Canvas surface)
            : base(designer, message, text, surface)
        {
            this.frame = frame;
        }

        protected override void DisposeSelf()
        {
            // Removes whichever frame is current, so a swapped-in StillFrame or a new BubbleFrame
            // is taken off the canvas as well.
            frame.canvas.Remove(frame);

            base.DisposeSelf();
        }

        protected override void OnContextMenuShow()
        {
            // The bubble frame is replaced with a StillFrame at the current bounding box. Draw
            // only takes progress from a BubbleFrame, so the comment is drawn at full strength
            // while the menu is open.
            var still = new StillFrame(frame.canvas, BoundingBox);
            frame.canvas.Replace(frame, still);
            frame = still;

            base.OnContextMenuShow();
        }

        protected override void OnContextMenuClosed()
        {
            // A new BubbleFrame starts timing from now, so the comment gets a full PassingTime
            // again after the menu closes.
            var bubble = new BubbleFrame(frame.canvas, BoundingBox, Text);
            frame.canvas.Replace(frame, bubble);
            frame = bubble;

            base.OnContextMenuClosed();
        }

        protected override bool LayoutSelf(Visualet mother, long time)
        {
            var rc = frame.GetLocation(time);
            MoveTo(rc.X, rc.Y);
            // The width is capped at the parent's width. The method returns false once the frame's
            // rectangle is empty, which happens after the bubble expires.
            SizeTo(Math.Min(mother.Width, rc.Width), rc.Height);
            return rc.Width > 0 && rc.Height > 0;
        }

        protected override void Draw(DrawContext context)
        {
            var g = context.Context;
            var time = context.Time;

            if (Texture == null) return;

            // 描画先の幅は画像の幅を超えないようにする
            var src = new RectangleF(PointF.Empty, ImageSize);
            // The destination is clipped to the image width so the texture is never stretched
            // wider than its pixels.
            var dest = new RectangleF(PointF.Empty, Size);
            if (dest.Width > src.Width)
                dest.Width = src.Width;

            if (!context.Alpha)
            {
                // アルファ合成を使わない場合は、不透明で描画する
                if (IsPointed)
                {
                    // Without alpha blending, the highlight behind a comment under the pointer is
                    // a fully opaque mid-grey.
                    var grey = Color.FromArgb(255, 0x7f, 0x7f, 0x7f);
                    var light = context.Surface.CreateSharedBrush(grey);
                    g.Fill(light, dest);
                }
                g.DrawImage(Texture, dest, src.X, src.Y, src.Width, src.Height, GraphicsUnit.Pixel);
            }
            else
            {
                // アルファ合成を使う場合は、経過時間に応じてフェードアウトさせる
                if (IsPointed)
                {
                    // With blending, the highlight is capped at 64 out of 255 and scaled by the
                    // window alpha. For example, an alpha of 0.5 gives 32.
                    var alpha = (int)(64 * Program.Preferences.OverlayWindow.CurrentBlendingAlpha);
                    var grey = Color.FromArgb(alpha, 0x7f, 0x7f, 0x7f);
                    var light = context.Surface.CreateSharedBrush(grey);
                    g.Fill(light, dest);
                }

                double t;
                var bubble = frame as BubbleFrame;
                if(bubble != null)
                    t = bubble.GetProgress(time);
                else
                    t = 0;

                // Cubic fade: at t=0.5 the factor is 0.875, and at t=0.8 it is about 0.49. Most of
                // the fading happens near the end of the lifetime.
                var zf = 1 - (t * t * t);

                // write text
                zf *= Program.Preferences.OverlayWindow.CurrentBlendingAlpha;
                g.DrawImage(Texture, dest, src.X, src.Y, src.Width, src.Height, GraphicsUnit.Pixel, (float)zf);
            }
        }
    }
}
