/*
 * Base for designers that place incoming messages on a DynamicCanvas and show them as children of
 * a private Visualet. LocateMessage works out a tick span during which the message stays visible
 * and starts the placement search with a cached callback. When nothing collides,
 * HandleNoIntersection turns the found position into a frame and can hand off-screen positions to
 * LocateOverflowingMessage. CreateMessage renders the message bitmap, and AppendMessage queues the
 * message into the Visualet. LayoutSelf accepts those queued children, lays them out and tracks
 * which message is under the cursor. Mouse input goes to that pointed message first.
 */
namespace Ixrodor.Frontend.Views.OverlayGdi.LiveDesigners
{
    using System;
    using System.Drawing;
    using System.Linq;
    using Ixrodor.Gfx;
    using Ixrodor.Visualite;
    using Nicort.Win32;

    internal abstract class FlowDesigner : LiveDesigner
    {
        /// <summary>
        /// pointedMessage is the message under the cursor. originalOrder keeps its child order from
        /// before it was raised, and int.MinValue means nothing is raised.
        /// </summary>
        private LiveMessage pointedMessage;
        private int originalOrder = int.MinValue;
        protected readonly Visualet virtwnd = new Visualet();
        /// <summary>
        /// Built once in the constructor, so one delegate instance is reused for every placement.
        /// </summary>
        private readonly NoIntersectionCallback<DynamicFrame, LocateInfo> noIntersectionHandler;

        public FlowDesigner(Device refsurface)
            : base(refsurface)
        {
            this.noIntersectionHandler = this.HandleNoIntersection;
        }

        protected override void DisposeSelf()
        {
            this.virtwnd.Dispose();
            base.DisposeSelf();
        }

        protected abstract long GetVisibleTime(SizeF sz);
        protected abstract DynamicFrame CreateFrame(string msg, RectangleF rect);
        protected abstract bool LocateOverflowingMessage(ConstraintLevel level, ref RectangleF rect, RectangleF collision);
        protected abstract LiveMessage CreateMessageImpl(Message message, string text, Visualet wnd, DynamicFrame frame);

        protected override RectangleF GetCollisionRect(Message message, bool condence, ref RectangleF rc)
        {
            // Pads the collision rect vertically by Distance percent of the font height, truncated
            // to whole pixels. With height 20 and Distance 50 the pad is 10, so Y=100 H=20 becomes
            // Y=90 H=40. rc itself is not changed here.
            var edgeOffset = (int)(this.NormalFont.Height * this.Settings.Distance / 100.0f);
            var rc2 = rc;
            rc2.Y -= edgeOffset;
            rc2.Height += edgeOffset * 2;
            return rc2;
        }

        /// <summary>
        /// original_y keeps the collision rect's starting Y, so HandleNoIntersection can move the
        /// text rect by the same amount the search moved the collision rect.
        /// </summary>
        protected sealed override DynamicFrame LocateMessage(string msg, RectangleF rect, RectangleF collision, bool keepAttention)
        {
            var originalCollisionY = collision.Y;
            long visibleTime;
            // Visible time comes from the subclass when the non-overlapped layout is on. Otherwise
            // it is a fixed half second, which is half the performance-counter frequency in ticks.
            if (Program.Preferences.OverlayWindow.NonoverlappedLayout)
                visibleTime = this.GetVisibleTime(rect.Size);
            else
                visibleTime = Kernel32.PerformanceFrequency / 2;
            var locateInfo = new LocateInfo
            {
                msg = msg,
                rect = rect,
                original_y = originalCollisionY,
                keepAttention = keepAttention,
            };
            // The frame occupies the window from now until now plus visibleTime, in
            // performance-counter ticks.
            var time0 = Kernel32.QueryPerformanceCounter();
            return LiveDesigner.LocateMessage(ref collision, this.canvas, time0, time0 + visibleTime, this.LayoutFromBottomToTop, this.noIntersectionHandler, locateInfo);
        }

        /// <summary>
        /// Placement data carried through the search to HandleNoIntersection.
        /// </summary>
        private struct LocateInfo
        {
            public string msg;
            public RectangleF rect;
            public float original_y;
            public bool keepAttention;
        }

        /// <summary>
        /// Shaped like the callback DynamicCanvas.IntersectsWith calls when no frame is hit. It
        /// returns the new frame, or null to reject the position.
        /// </summary>
        private DynamicFrame HandleNoIntersection(DynamicCanvas canvas, RectangleF collision, LocateInfo userInfo)
        {
            var rect = userInfo.rect;
            // Shifts the text rect by the collision rect's movement. If original_y was 100 and
            // collision.Y is now 160, rect.Y grows by 60.
            rect.Y += collision.Y - userInfo.original_y;
            // Only positions that stick out above the top or below the designer's height need the
            // overflow rules.
            if (rect.Top < 0 || rect.Bottom > this.Height)
            {
                var level = Program.Preferences.OverlayWindow.ConstraintLevel;
                // keepAttention overrides the configured level with Permissive.
                if (userInfo.keepAttention)
                    level = ConstraintLevel.Permissive;
                if (!this.LocateOverflowingMessage(level, ref rect, collision))
                    return null;
            }
            return this.CreateFrame(userInfo.msg, rect);
        }

        /// <summary>
        /// Renders the bitmap with the message's fill and edge colours at creation. Tag starts out
        /// as the message, and LiveMessage copies it to the context menu.
        /// </summary>
        protected sealed override LiveMessage CreateMessage(Message message, string text, TextFormat font, DynamicFrame frame)
        {
            var r = this.CreateMessageImpl(message, text, this.virtwnd, frame);
            var color = this.GetMessageColor(message);
            var edgeColor = this.GetEdgeColor(message);
            r.Render(font, color, edgeColor);
            r.Tag = message;
            return r;
        }

        protected override void BindSurface(Device device, Canvas canvas, Surface surface)
        {
            base.BindSurface(device, canvas, surface);
            this.virtwnd.Bind(device, canvas, surface);
        }

        /// <summary>
        /// Order 0 queues the message. It shows up as a child only when LayoutSelf calls
        /// AcceptNewChildren.
        /// </summary>
        protected override void AppendMessage(LiveMessage msg)
        {
            this.virtwnd.EnqueueChild(0, msg);
        }

        protected sealed override bool LayoutSelf(DrawContext context)
        {
            base.LayoutSelf(context);
            // Queued messages are accepted before layout, so messages appended since the last pass
            // are laid out and hit-tested in this one.
            this.virtwnd.AcceptNewChildren(context.Device, context.Canvas, context.Surface);
            return this.LayoutVirtualWindow(context);
        }

        protected virtual bool LayoutVirtualWindow(DrawContext context)
        {
            this.virtwnd.Layout(context);

            // Hover tracking is paused while the parent's mouse capture is on this designer, so
            // the pointed message cannot change during a drag or click.
            if (this.Parent.MouseCapturingChild != this)
            {
                LiveMessage newPoint;
                // Nothing is pointed when the cursor is outside the content box or the overlay is
                // set to let the mouse pass through.
                if (this.ContentBox.Contains(context.CursorPos) && !Program.Preferences.OverlayWindow.TransparentMouse)
                {
                    float area = float.MaxValue;
                    newPoint = null;
                    for (int i = 0; i < this.virtwnd.ChildCount; i++)
                    {
                        var child = this.virtwnd.GetChildAt(i) as LiveMessage;
                        if (child != null)
                        {
                            if (child.BoundingBox.Contains(context.CursorPos))
                            {
                                float area2 = child.Width * child.Height;
                                // Chooses the smallest message under the cursor. Because of <=, an
                                // area tie goes to the child with the higher index.
                                if (area2 <= area)
                                {
                                    area = area2;
                                    newPoint = child;
                                }
                            }
                        }
                    }
                }
                else
                    newPoint = null;

                // Swapping the pointed message restores the old one to its saved order before the
                // new one is raised and notified.
                if (newPoint != this.pointedMessage)
                {
                    if (this.pointedMessage != null)
                    {
                        this.virtwnd.RemoveChild(this.pointedMessage);
                        this.virtwnd.AddChild(this.originalOrder, this.pointedMessage);
                        this.originalOrder = int.MinValue;
                        this.pointedMessage.IsPointed = false;
                        this.pointedMessage.OnMouseUnpointed(context);
                        this.pointedMessage = null;
                    }
                    if (newPoint != null)
                    {
                        this.pointedMessage = newPoint;
                        this.pointedMessage.IsPointed = true;
                        this.originalOrder = newPoint.Order;
                        this.virtwnd.RemoveChild(newPoint);
                        // The pointed message is re-added at order 100, and its previous order is
                        // kept for the restore above.
                        this.virtwnd.AddChild(100, newPoint);
                        this.pointedMessage.OnMousePointed(context);
                    }
                }
            }
            return true;
        }

        protected override void Draw(DrawContext context)
        {
            // virtwnd にはすでに絶対座標が入っているが、スケールはしないといけない!
            float scale = this.Height / (float)this.virtwnd.Height;
            // The scale only ever shrinks. With Height 600 and a virtual window 800 high it is
            // 0.75, while a shorter window keeps 1.
            scale = Math.Min(1.0f, scale);
            context.Context.BeginTransform();
            context.Context.ScaleTransform(1.0f, scale);
            this.virtwnd.Render(context);
            context.Context.EndTransform();
        }

        public override bool ProcessMouseMessage(MouseContext context, float lx, float ly, ref IntPtr result)
        {
            var child = this.pointedMessage;
            if (child != null)
            {
                // Coordinates are made local to the pointed message by subtracting its position.
                // The designer's own handling runs only when the message declines the event.
                if (child.ProcessMouseMessage(context, lx - child.X, ly - child.Y, ref result))
                    return true;
            }
            return base.ProcessMouseMessage(context, lx, ly, ref result);
        }

        /// <summary>
        /// The pointed message hears of the lost capture before the designer's base handling.
        /// </summary>
        public override void ProcessMouseCaptureLost()
        {
            var child = this.pointedMessage;
            if (child != null)
            {
                child.ProcessMouseCaptureLost();
            }
            base.ProcessMouseCaptureLost();
        }
    }
}
