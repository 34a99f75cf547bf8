/*
 * Moves a live comment across the overlay in a scrolling style and lets the user hold and release
 * it. NicoFrame gives a message's position at any performance-counter time. The motion is either a
 * constant leftward speed or, when the frame is created with accelerate, a start from rest that
 * builds up to that speed. NicoMessage asks its current frame for a position on each layout and
 * adds the parent's width, because frame X is measured from the parent's right edge. A left-button
 * drag or an open context menu swaps the frame on the shared canvas for a StillFrame, and
 * releasing it swaps in an accelerating NicoFrame from where the message was left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixrodor.Frontend.Configuration;
using System.Drawing;
using Ixrodor.Visualite;
using Ixrodor.Gfx;
using Ixrodor.Providers;
using Nicort.Win32;
using System.Drawing.Imaging;

namespace Ixrodor.Frontend.Views.OverlayGdi.LiveDesigners {
    internal class NicoFrame : DynamicFrame {
        /// <summary>
        /// Speed in units per second, negative so X falls: the message covers 640 plus its own
        /// width in PassingTime seconds, so width 160 and PassingTime 4 give -(640+160)/4 = -200.
        /// </summary>
        public static double GetVelocityX(SizeF sz) {
            double passing_time = Program.Preferences.OverlayWindow.NicoStyle.PassingTime;
            return -(640f + sz.Width) / passing_time;
        }
        /// <summary>
        /// rc0 is where the acceleration ramp starts and rc1 is where constant-speed motion starts
        /// at t1; both equal the given rectangle when no acceleration is asked for.
        /// </summary>
        public readonly RectangleF rc0;
        public readonly RectangleF rc1;
        public readonly Vector v;
        /// <summary>
        /// Raw performance-counter ticks; tick differences are divided by PerformanceFrequency to
        /// get seconds.
        /// </summary>
        public readonly long t0;
        public readonly long t1;
        public readonly string text;

        public NicoFrame(DynamicCanvas canvas, RectangleF rc, string text, bool accelerate = false)
            : base(canvas) {
            var vx = GetVelocityX(rc.Size);
            var vy = 0.0;

            this.rc0 = rc;
            this.rc1 = rc;
            this.v.x = vx;
            this.v.y = vy;
            this.t0 = Kernel32.QueryPerformanceCounter();
            // With t1 equal to t0, GetLocation always takes the constant-speed branch from rc1.
            if (!accelerate) {
                this.t1 = this.t0;
            }
            else {
                // Time to reach vx from rest at acceleration A, converted to ticks; both values
                // are negative, so the quotient is positive, e.g. vx -200 gives 200/128 = 1.5625
                // s.
                this.t1 = (long)(vx / A * Kernel32.PerformanceFrequency) + this.t0;

                double td = (double)(t1 - t0) / Kernel32.PerformanceFrequency;
                // Shifts rc1 by the distance covered on the ramp, A·td²/2, truncated to a whole
                // number: td 1.5625 gives -156.25, stored as -156, so the linear leg picks up
                // where the ramp ends.
                this.rc1.X += (int)(A * td * td / 2);
            }
            this.text = text;
        }

        public override SizeF MaxSize {
            get { return this.rc1.Size; }
        }
        public override string ToString() {
            return this.text;
        }
        public override RectangleF GetLocation(long time) {
            // At or after t1 the message moves linearly from rc1; before t1 it follows the ramp
            // from rc0, whose speed A·td equals vx exactly at t1.
            if (time >= this.t1) {
                var rc = this.rc1;
                var td = (double)(time - this.t1) / Kernel32.PerformanceFrequency;
                rc.X += (float)(this.v.x * td);
                rc.Y += (float)(this.v.y * td);
                return rc;
            }
            else {
                var rc = this.rc0;
                var td = (double)(time - this.t0) / Kernel32.PerformanceFrequency;
                rc.X += (float)(A * td * td / 2);
                rc.Y += (float)(this.v.y * td);
                return rc;
            }
        }
        public override long GetTimeAtLocation(RectangleF rc) {
            throw new NotSupportedException();
        }
        /// <summary>
        /// Tells whether a rectangle that starts at rc0 at t0 and moves at its own scroll speed
        /// meets this frame between t0 and t1; rows that miss this frame's starting vertical band
        /// never meet it.
        /// </summary>
        public override bool HitTest(RectangleF rc0, long t0, long t1) {
            if (rc0.Bottom <= this.rc0.Top || rc0.Top >= this.rc0.Bottom) {
                return false;
            }

            var l = GetLocation(t0);
            var r = GetLocation(t1);
            // X is where the other rectangle will be at t1, after moving at its size-dependent
            // speed for t1 - t0 seconds.
            var X = rc0;
            var vx = GetVelocityX(rc0.Size);
            X.Offset(
                (int)(vx * ((double)(t1 - t0) / Kernel32.PerformanceFrequency)),
                0.0f);
            if (l.IntersectsWith(rc0)) {
                return true;
            }
            if (r.IntersectsWith(X)) {
                return true;
            }
            // This frame was wholly left of the other at t0 and wholly right of it at t1, so they
            // crossed in between even though neither end overlaps.
            if (l.Right < rc0.Left && r.Left > X.Right) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Ramp acceleration in units per second squared, negative so that it pushes leftward like
        /// the velocity.
        /// </summary>
        const double A = -(128 * 1.0);

        public struct Vector {
            public double x;
            public double y;
        };
    }
    internal sealed class NicoMessage : LiveMessage {
        private DynamicFrame frame;
        private DragModes dragMode;
        private int dragFormX;
        private int dragFormY;
        private float dragLocalX;
        private float dragLocalY;
        private static readonly ImageAttributes ia;
        private static readonly ColorMatrix cm;

        /// <summary>
        /// Sets each diagonal entry of the shared ColorMatrix to 1, which makes it an identity
        /// transform.
        /// </summary>
        static NicoMessage() {
            ia = new ImageAttributes();
            cm = new ColorMatrix();
            cm.Matrix00 = 1;
            cm.Matrix11 = 1;
            cm.Matrix22 = 1;
            cm.Matrix33 = 1;
            cm.Matrix44 = 1;
        }

        public NicoMessage(NicoDesigner designer, Visualet wnd, Message message, string text, Ixrodor.Gfx.Canvas surface, DynamicFrame frame)
            : base(designer, message, text, surface) {
            this.frame = frame;
            AddAnchorWidgets(wnd, message);
        }
        protected override void DisposeSelf() {
            // Removes the current frame, which may have been swapped during a hold, from the
            // shared canvas before base disposal.
            frame.canvas.Remove(frame);
            base.DisposeSelf();
        }
        private void GrabPosition(DragModes mode, int x, int y) {
            // Only one hold at a time: a grab in any mode while another is active is ignored,
            // which relies on DragModes.None being 0.
            if (dragMode != 0)
                return;
            dragMode = mode;
            dragFormX = x;
            dragFormY = y;
            dragLocalX = this.X;
            dragLocalY = this.Y;
            // Called with zero offset, this at once replaces the moving frame with a StillFrame at
            // the current place, freezing the message.
            MovePosition(mode, x, y);
        }
        private void MovePosition(DragModes mode, int x, int y) {
            // Moves from a mode other than the one holding the message are ignored, so mouse moves
            // do nothing while the context menu holds it.
            if (this.dragMode != mode) {
                return;
            }
            var dx = x - dragFormX;
            var dy = y - dragFormY;
            var ix = this.dragLocalX + dx;
            var iy = this.dragLocalY + dy;
            // The new local position is put back into frame space by subtracting the parent's
            // width, the inverse of what LayoutSelf adds.
            var rc = new RectangleF(new PointF(ix - this.Parent.Width, iy), this.Size);
            var newFrame = new StillFrame(this.frame.canvas, rc);
            newFrame.canvas.Replace(this.frame, newFrame);
            this.frame = newFrame;
        }
        private void FreePosition(DragModes mode) {
            if (this.dragMode != mode) {
                return;
            }
            var rc = this.BoundingBox;
            rc.X -= this.Parent.Width;
            // With accelerate, the released message starts from rest and ramps up to normal
            // scrolling speed instead of jumping to it.
            var newFrame = new NicoFrame(this.frame.canvas, rc, this.Text, accelerate: true);
            newFrame.canvas.Replace(this.frame, newFrame);
            this.frame = newFrame;
            this.dragMode = DragModes.None;
        }

        protected override void OnContextMenuShow() {
            base.OnContextMenuShow();
            // Coordinates are 0,0 because nothing moves in this mode; the grab only freezes the
            // message until the menu closes.
            GrabPosition(DragModes.ContextMenu, 0, 0);
        }
        protected override void OnContextMenuClosed() {
            base.OnContextMenuClosed();
            FreePosition(DragModes.ContextMenu);
        }
        public override bool OnMouseButtonDown(MouseContext context, float lx, float ly) {
            // Only a plain left click starts a drag; other buttons or button chords go to the base
            // handler.
            if (context.ActionButton == MouseButtons.Left
                && context.PressedButtons == MouseButtons.Left) {
                GrabPosition(DragModes.MouseDrag, context.X, context.Y);
                return true;
            }
            return base.OnMouseButtonDown(context, lx, ly);
        }
        public override bool OnMouseMove(MouseContext context, float lx, float ly) {
            if (context.PressedButtons == MouseButtons.Left) {
                MovePosition(DragModes.MouseDrag, context.X, context.Y);
                return true;
            }
            return base.OnMouseMove(context, lx, ly);
        }
        protected override void OnMouseCaptureLost() {
            // A StillFrame means some hold is active; FreePosition still checks that the hold is a
            // mouse drag.
            if (this.frame is StillFrame) {
                FreePosition(DragModes.MouseDrag);
            }
            base.OnMouseCaptureLost();
        }
        protected override void BindSurface(Device device, Ixrodor.Gfx.Canvas canvas, Surface surface) {
            base.BindSurface(device, canvas, surface);
        }
        protected override bool LayoutSelf(Visualet mother, long time) {
            var rc = frame.GetLocation(time);
            // Frame X is relative to the parent's right edge, so the parent's width is added to
            // get local coordinates.
            MoveTo(rc.X + mother.Width, rc.Y);
            SizeTo(rc.Width, rc.Height);
            // Returns true only while X1 stays above 0 after the move.
            return X1 > 0;
        }
        protected override void Draw(DrawContext context) {
            var c = context.Context;
            var time = context.Time;

            if (this.Texture == null) {
                return;
            }

            // While the message is pointed at, a half-transparent gray fill is drawn behind the
            // text.
            if (this.IsPointed) {
                c.Fill(context.Surface.CreateSharedBrush(System.Drawing.Color.FromArgb(127, 127, 127, 127)), this.ContentBox);
            }

            var srcRect = new RectangleF(PointF.Empty, this.ImageSize);
            var dstRect = new RectangleF(PointF.Empty, this.Size);

            // Without alpha, the texture is drawn unscaled; with alpha, it is scaled from
            // ImageSize to Size and blended at CurrentBlendingAlpha.
            if (!context.Alpha) {
                c.DrawImageUnscaled(this.Texture, dstRect);
            }
            else {
                var param = Program.Preferences.OverlayWindow;
                float alpha = param.CurrentBlendingAlpha;
                c.DrawImage(this.Texture, dstRect, srcRect.X, srcRect.Y, srcRect.Width, srcRect.Height, GraphicsUnit.Pixel, alpha);
            }
        }
        private enum DragModes {
            None = 0,
            MouseDrag = 1,
            ContextMenu = 2,
        };

        private void AddAnchorWidgets(Visualet wnd, Message message) {
            // Nothing is added unless at least one anchor preference is on, the message is not
            // suppressed as Condence, and the user has the User privilege.
            if (!Program.Preferences.OverlayWindow.ShowAnchorsWith
                && !Program.Preferences.OverlayWindow.ShowCitationComment)
                return;

            if (Program.Preferences.OverlayWindow.SupressAnchorsInSimilars
                && message.Condence) {
                return;
            }
            if (!AccountManager.IsPermitted(Privileges.User)) {
                return;
            }

            // Anchor ranges from every body line, with duplicates removed so each range gets one
            // widget.
            var ranges = message.Source.Body
                    .SelectMany(line => NichannelUtil.MatchAnchorRange(line))
                    .Distinct()
                    .ToArray();

            // A single range with ShowCitationComment on gets one NicoAnchor with the true flag
            // and no predecessor. Otherwise, if ShowAnchorsWith is on, each range gets its own
            // anchor, and each is passed the one before it.
            if (ranges.Length == 1
                && Program.Preferences.OverlayWindow.ShowCitationComment) {
                var anchor = new NicoAnchor(message.ArticleKey, ranges[0], this, true, null);
                wnd.EnqueueChild(-100, anchor);
            }
            else if (Program.Preferences.OverlayWindow.ShowAnchorsWith) {
                int n = 0;
                Visualet prevAnchor = null;
                foreach (var range in ranges) {
                    var anchor = new NicoAnchor(message.ArticleKey, range, this, false, prevAnchor);
                    wnd.EnqueueChild(-100, anchor);
                    prevAnchor = anchor;
                    n++;
                }
            }
        }
    }
}
