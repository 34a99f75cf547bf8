using System;
using System.Drawing;

namespace Ixrodor.Frontend.Views.OverlayGdi.LiveDesigners
{
    /// <summary>
    /// A frame on a DynamicCanvas whose on-screen rectangle depends on the time given by the caller.
    /// </summary>
    public abstract class DynamicFrame
    {
        public DynamicCanvas canvas;

        public DynamicFrame(DynamicCanvas canvas)
        {
            this.canvas = canvas;
        }

        /// <summary>
        /// The largest size the frame takes while it is shown.
        /// </summary>
        public abstract SizeF MaxSize { get; }

        public abstract RectangleF GetLocation(long time);

        /// <summary>
        /// The time at which the frame stands at rc; a frame that has no such time throws.
        /// </summary>
        public virtual long GetTimeAtLocation(RectangleF rc)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Whether the frame overlaps rc at some time from t0 to t1.
        /// </summary>
        public abstract bool HitTest(RectangleF rc, long t0, long t1);
    }

    /// <summary>
    /// Called by DynamicCanvas.IntersectsWith when rc overlaps no frame; its result is handed back.
    /// </summary>
    public delegate TResult NoIntersectionCallback<TResult, TUserInfo>(DynamicCanvas canvas, RectangleF rc, TUserInfo userInfo);
}
