/*
 * A Visualet that draws a 4-pixel frame around its Motherlet while the cursor is near the edge,
 * and reports which edge or corner a point hits. BindSurface creates the four pens that Draw uses,
 * and disposes them again when the surface is unbound or DisposeSelf passes null. LayoutSelf sizes
 * the border to the mother and decides Visible from the cursor position.
 */
namespace Ixrodor.Frontend.Visualets {
    using System;
    using System.Drawing;
    using System.Linq;
    using Ixrodor.Gfx;
    using Ixrodor.Visualite;

    sealed class Borders : Visualet {

        private const int Thickness = 4;
        private const int Corner = 64;

        private readonly Motherlet mother;

        private Pen penWhite;
        private Pen penBlack;
        private Pen penDGray;
        private Pen penLGray;

        public bool Visible;

        public Borders(Motherlet mother) {
            this.mother = mother;
        }

        protected override void DisposeSelf() {
            this.BindSurface(null, null, null);
        }

        /// <summary>
        /// Edges are Thickness pixels wide. Within Corner pixels of both a horizontal and a vertical
        /// edge, the hit is reported as a corner.
        /// </summary>
        protected override int GetInteractionTypeAt(int x, int y) {
            // Distances to the left, top, right and bottom edges, where Width - 1 and Height - 1
            // are the last pixels. Example: with a width of 200, x = 198 gives t2x = 1, which is
            // within Thickness.
            var t1x = Math.Abs(x);
            var t1y = Math.Abs(y);
            var t2x = Math.Abs(x - (this.Width - 1));
            var t2y = Math.Abs(y - (this.Height - 1));
            if (Math.Min(t1x, t2x) <= Thickness || Math.Min(t1y, t2y) <= Thickness) {
                // Example: x = 2, y = 50 is on an edge and within Corner of both the left and top
                // sides, so it reports LeftTop.
                if (t1x <= Corner || t1y <= Corner || t2x <= Corner || t2y <= Corner) {
                    if (t1x <= Corner && t1y <= Corner) {
                        return Frame.LeftTop;
                    } else if (t2x <= Corner && t1y <= Corner) {
                        return Frame.RightTop;
                    } else if (t1x <= Corner && t2y <= Corner) {
                        return Frame.LeftBottom;
                    } else if (t2x <= Corner && t2y <= Corner) {
                        return Frame.RightBottom;
                    }
                }
                // Edges are tested against raw coordinates in the order left, top, right, bottom.
                // A point that fits none of them falls through to the base result.
                if (x <= Thickness) {
                    return Frame.Left;
                } else if (y <= Thickness) {
                    return Frame.Top;
                } else if (x >= this.Width - Thickness) {
                    return Frame.Right;
                } else if (y >= this.Height - Thickness) {
                    return Frame.Bottom;
                }
            }
            return base.GetInteractionTypeAt(x, y);
        }

        protected override void BindSurface(Device device, Canvas canvas, Surface surface) {
            // Old pens are disposed and cleared before new ones are made, so rebinding does not
            // keep stale pens and a null surface leaves none.
            this.penBlack.DisposeIfNotNull();
            this.penWhite.DisposeIfNotNull();
            this.penDGray.DisposeIfNotNull();
            this.penLGray.DisposeIfNotNull();
            this.penBlack = null;
            this.penWhite = null;
            this.penDGray = null;
            this.penLGray = null;
            if (surface != null) {
                this.penBlack = surface.CreatePen(Color.Black, 1);
                this.penWhite = surface.CreatePen(Color.White, 1);
                this.penDGray = surface.CreatePen(Color.DarkGray, 1);
                this.penLGray = surface.CreatePen(Color.LightGray, 1);
            }
        }

        public override bool LayoutSelf(DrawContext context) {
            var location = this.BoundingBox;
            // The cursor counts as near the border when it is within 8 pixels either side of the
            // edge. Example: for a 200×100 box at the origin, (5, 50) shows the border and (50,
            // 50) does not. The test uses the size from before SizeTo.
            var region = location;
            var selection = location;
            region.Inflate(8, 8);
            selection.Inflate(-8, -8);
            this.Visible = region.Contains(context.CursorPos) && !selection.Contains(context.CursorPos);
            this.SizeTo(this.mother.Width, this.mother.Height);
            return true;
        }

        protected override void Draw(Context g, Point cursorpos, long time) {
            if (!this.Visible) {
                return;
            }
            // Focus switches the pens to the gray pair; without focus they are black and white.
            var t = this.mother.HasFocus ? this.penDGray : this.penBlack;
            var b = this.mother.HasFocus ? this.penLGray : this.penWhite;
            var location = this.BoundingBox;
            // One outer line in pen t and three inner lines in pen b. Each rectangle is inset 1
            // pixel and shrunk by 2, which makes a frame 4 pixels thick.
            g.DrawRectangle(t, new Rectangle(0, 0, location.Width - 1, location.Height - 1));
            g.DrawRectangle(b, new Rectangle(1, 1, location.Width - 3, location.Height - 3));
            g.DrawRectangle(b, new Rectangle(2, 2, location.Width - 5, location.Height - 5));
            g.DrawRectangle(b, new Rectangle(3, 3, location.Width - 7, location.Height - 7));
        }
    }
}
