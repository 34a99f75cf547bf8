/*
 * The scrolling "Nico" style of FlowDesigner, in which each message becomes a NicoFrame that moves
 * across the designer horizontally. Incoming text can be flattened to one line before the base
 * designer gets it. The frame speed sets how long a message stays on screen, and positions that
 * stick out are replaced by a random row, accepted or rejected by the constraint level. Frames go
 * onto the shared canvas as soon as they are made, and bitmaps are leased at the frame's maximum
 * size. NicoFactory publishes this designer through MEF.
 */
namespace Ixrodor.Frontend.Views.OverlayGdi.LiveDesigners
{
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

    internal sealed class NicoDesigner : FlowDesigner
    {
        /// <summary>
        /// Used only to pick a random row for messages that would stick out of the designer.
        /// </summary>
        private readonly System.Random rnd = new Random();

        public NicoDesigner(Device refsurface)
            : base(refsurface)
        {
        }

        public override LiveStyleSettings Settings { get { return Program.Preferences.OverlayWindow.NicoStyle; } }
        
        /// <summary>
        /// When the MultiLine setting is off, each run of CR and LF characters becomes one space
        /// before the text reaches the base Receive.
        /// </summary>
        public override void Receive(Message message, string s)
        {
            if (!Program.Preferences.OverlayWindow.NicoStyle.MultiLine)
            {
                System.Text.StringBuilder ss = null;
                bool ln = false;
                int lnc = -1;
                for (var i = 0; i < s.Length; i++)
                {
                    var c = s[i];
                    if (c == '\r' || c == '\n')
                    {
                        // lnc holds the index where the current run of line breaks began.
                        if (!ln)
                            lnc = i;
                        ln = true;
                        continue;
                    }
                    if (ln)
                    {
                        // The builder is made lazily from the text before the first break, so text
                        // without breaks passes through untouched. "ab\r\ncd" becomes "ab cd".
                        if (ss == null && lnc > 0)
                            ss = new System.Text.StringBuilder(s, 0, lnc, s.Length);
                        ss?.Append(' ');
                        ln = false;
                    }
                    ss?.Append(c);
                }
                // Line breaks with no text after them never create the builder, so a string whose
                // only breaks come at the end is passed on unchanged.
                if (ss != null)
                    s = ss.ToString();
            }
            base.Receive(message, s);
        }

        /// <summary>
        /// Width divided by the NicoFrame horizontal speed, converted to counter ticks. Width 1000
        /// and speed 200 give 5 × frequency ticks.
        /// </summary>
        protected override long GetVisibleTime(SizeF sz)
        {
            return (long)(this.Width / Math.Abs(NicoFrame.GetVelocityX(sz)) * Kernel32.PerformanceFrequency);
        }

        /// <summary>
        /// Picks a random row in [0, Height - collision height), or 0 when the message is taller
        /// than the designer, and moves rect by the same offset before the level is checked.
        /// </summary>
        protected override bool LocateOverflowingMessage(ConstraintLevel level, ref RectangleF rect, RectangleF collision)
        {
            // 暴力的に画面内に挿入
            int newY = this.rnd.Next(0, (int)Math.Max(0, this.Height - collision.Height));
            rect.Y += newY - collision.Y;
            collision.Y = newY;
            switch (level)
            {
                case ConstraintLevel.Permissive:
                    return true;
                // Readable accepts the random row only if no more than two live frames overlap the
                // moved collision rect right now.
                case ConstraintLevel.Readable:
                    {
                        var time = Kernel32.QueryPerformanceCounter();
                        var cnt = this.canvas.GetIntersectCount(collision, time);
                        if (cnt > 2)
                            return false;
                    }
                    break;
                case ConstraintLevel.Liminary:
                    return false;
                // Any other level is rejected with an exception.
                default:
                    throw new InvalidOperationException();
            }
            return true;
        }

        protected override DynamicFrame CreateFrame(string msg, RectangleF rect)
        {
            // The frame is added to the canvas straight away, so placements that follow collide
            // with it.
            var frame = new NicoFrame(this.canvas, rect, msg, false);
            this.canvas.Add(frame);
            return frame;
        }

        protected override LiveMessage CreateMessageImpl(Message message, string text, Visualet wnd, DynamicFrame frame)
        {
            var rect = frame.MaxSize;
            var width = (int)Math.Ceiling(rect.Width);
            var height = (int)Math.Ceiling(rect.Height);
            // The bitmap is leased at the frame's maximum size rounded up, and LiveMessage hands
            // it back on dispose.
            var bmp = this.LeaseBitmap(width, height);
            return new NicoMessage(this, wnd, message, text, bmp, frame);
        }

        protected override bool LayoutVirtualWindow(DrawContext context)
        {
            // The virtual window is sized to the designer before layout and hit testing.
            this.virtwnd.SizeTo(this.Width, this.Height);
            return base.LayoutVirtualWindow(context);
        }

        protected override RectangleF GetCollisionRect(Message message, bool condence, ref RectangleF rc)
        {
            var rd = base.GetCollisionRect(message, condence, ref rc);

            var overlay = Program.Preferences.OverlayWindow;
            // Reserves 22 px for anchor labels when anchors or citations are shown, the message is
            // not a condensed similar one with anchor suppression on, the user may read comments,
            // and some source line holds an anchor.
            if (overlay.ShowAnchorsWith || overlay.ShowCitationComment)
            {
                if (!condence || !overlay.SupressAnchorsInSimilars)
                {
                    if (AccountManager.IsPermitted(Privileges.ReadComment))
                    {
                        if (message.Source.Body.Any(line => NichannelUtil.MatchAnchorRange(line).Any()))
                        {
                            // The text rect moves down 22 while the collision rect grows by 22, so
                            // the collision area keeps a strip above the text for the anchor
                            // labels.
                            rc.Y += 22;
                            rd.Height += 22;
                        }
                    }
                }
            }
            return rd;
        }
    }

    /// <summary>
    /// Exported through MEF as a LiveDesignerFactory that builds NicoDesigner for the Nico view
    /// style.
    /// </summary>
    [Export(typeof(LiveDesignerFactory))]
    class NicoFactory : LiveDesignerFactory
    {
        public override ViewStyle ViewStyle { get { return ViewStyle.Nico; } }

        public override LiveDesigner Produce(Device refsurface)
        {
            return new NicoDesigner(refsurface);
        }
    }
}
