/*
 * Holds a message at one fixed rectangle whatever the time, which is used while the message is
 * held; its hit test ignores the time range and checks only overlap with that rectangle.
 */
using System;
using Nicort.Win32;
using System.Drawing;

namespace Ixrodor.Frontend.Views.OverlayGdi.LiveDesigners {
    internal class StillFrame : DynamicFrame {
        public readonly RectangleF rc;

        public StillFrame(DynamicCanvas canvas, RectangleF rc) : base(canvas) { this.rc = rc; }
        public override SizeF MaxSize {
            get { return this.rc.Size; }
        } 
        public override RectangleF GetLocation(long time) { return this.rc; }
        public override long GetTimeAtLocation(RectangleF rc) { throw new NotSupportedException(); }
        public override bool HitTest(RectangleF rc, long t0, long t1) { return this.rc.IntersectsWith(rc); }
    }
}
