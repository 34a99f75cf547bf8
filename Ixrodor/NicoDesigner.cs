/*
 * Scrolls incoming messages right to left across a window bitmap. ReceiveImpl turns each message
 * into a RenderItem measured against a shared reference bitmap, and MeCabProxy may shrink it. The
 * item is then placed near the right edge, moved to a random row if it overflows the bottom, and
 * added to the item list. UpdateImpl shifts every item left on each tick and disposes those that
 * leave the left edge. RenderSurface draws the current items over the base rendering. The item
 * list is shared by these paths and is touched only under a lock or through the ToArrayLocked and
 * RemoveLocked helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace Ixrodor
{
    class NicoDesigner : LiveDesigner
    {
        readonly List<RenderItem> items = new List<RenderItem>();
        /// <summary>
        /// This padding is added to each new item's size, and its Height also backs the Dencity
        /// property.
        /// </summary>
        Size margin = new Size(8, 4);
        readonly Random rnd = new Random();

        /// <summary>
        /// Locked while items are created so that concurrent receives do not draw on it at once.
        /// </summary>
        readonly Bitmap refsurface;

        public NicoDesigner(LiveDesigner prev, Bitmap refsurface)
            : base(prev)
        {
            this.refsurface = refsurface;
        }

        protected override void DisposeImpl()
        {
            lock (items)
            {
                foreach (var item in items)
                {
                    item.Dispose();
                }
            }
            base.DisposeImpl();
        }

        /// <summary>
        /// A change here affects only items received afterwards, because the margin is added once
        /// at creation.
        /// </summary>
        public override int Dencity
        {
            get
            {
                return margin.Height;
            }
            set
            {
                margin.Height = value;
            }
        }

        protected override void ReceiveImpl(MessageType type, string s)
        {
            // New messages are dropped while more than 80 items are queued.
            if (items.Count > 80)
            {
                return;
            }

            RenderItem item;
            lock (refsurface)
            {
                using (var messageBrush = this.CreateMessageBrush(type))
                {
                    item = RenderItem.Create(s, refsurface, this.Font, messageBrush);
                }
            }

            // When Condense returns true, the item shrinks to two thirds of its size and is
            // redrawn with the Regular brush. For example, 300×36 becomes 200×24. An
            // AccessViolationException from MeCab is logged, and the item is kept at full size.
            try
            {
                using (var mecab = new MeCabProxy())
                {
                    if (mecab.Condense(item, items.ToArrayLocked()))
                    {
                        item.Size = new Size(item.Size.Width * 2 / 3, item.Size.Height * 2 / 3);
                        using (var brush = this.CreateMessageBrush(MessageType.Regular))
                        {
                            item.Redraw(this.Font, brush);
                        }
                    }
                }
            }
            catch (AccessViolationException e)
            {
                Console.WriteLine("MeCab Fails: " + e.ToString());
            }

            // The item starts 16 px inside the right edge at Y 2. The margin then enlarges its
            // size, which is later used for placement and drawing.
            item.LifeTime = 50;
            item.Location.X = Size.Width - 16;
            item.Location.Y = 2;
            item.Size += this.margin;

            lock (items)
            {
                LocateRenderItem(item, items);

                // An item that overflows the bottom by more than 8 px is moved to a random row.
                // With height 480 and item height 40, revymax is 438, so Y is picked from [2,438).
                // If revymax is 2 or less, Y stays at 2.
                if (item.BoundingBox.Bottom - 8 >= Size.Height)
                {
                    var revymax = Size.Height - (int)item.BoundingBox.Height - 2;
                    if (revymax > 2)
                    {
                        item.Location.Y = rnd.Next(2, revymax);
                    }
                    else
                    {
                        // well, no bottom space
                        item.Location.Y = 2;
                    }

                    bool accept;
                    // Permissive always accepts the moved item. Readable accepts it when it
                    // overlaps at most two items. Liminary never accepts it.
                    switch (this.ConstraintLevel)
                    {
                        case Ixrodor.ConstraintLevel.Permissive:
                            accept = true;
                            break;

                        case Ixrodor.ConstraintLevel.Readable:
                            var collideCount = 0;
                            foreach (var i in items)
                            {
                                if (item.BoundingBox.IntersectsWith(i.BoundingBox))
                                {
                                    collideCount++;
                                }
                            }
                            accept = collideCount <= 2;
                            break;

                        case Ixrodor.ConstraintLevel.Liminary:
                            accept = false;
                            break;

                        default:
                            throw new InvalidOperationException();
                    }

                    // Rejection discards only Anchor and Reserve messages. Every other type is
                    // added whatever accept is.
                    if (accept || (type != MessageType.Anchor && type != MessageType.Reserve))
                    {
                        items.Add(item);
                    }
                }
                else
                {
                    items.Add(item);
                }
            }
        }

        protected override bool UpdateImpl()
        {
            // The loop runs over a snapshot, so removing from items during it is allowed.
            List<RenderItem> left = new List<RenderItem>();
            left.AddRange(items.ToArrayLocked());

            // The base step grows with the item count. For example, 99 items gives 3×log10(100) =
            // 6 px.
            var avw = 3 * Math.Log10(items.Count + 1);

            foreach (var i in left)
            {
                // Wider items move faster. A 200 px item gets max(4, 8×1+1)×2/3 = 6 px, for 12 px
                // in total with 99 items. Narrow items bottom out at about 2.67 px.
                var avinc = Math.Max(4, 8 * Math.Log10(i.Size.Width / 20.0) + 1) * 2 / 3;
                var x = avw + avinc;
                {
                    i.Location.X -= (float)x;

                    // The item is removed only once its right edge passes x 2, meaning it is fully
                    // off screen.
                    if (i.BoundingBox.Right < 2)
                    {
                        items.RemoveLocked(i);
                        i.Dispose();
                    }
                }
            }

            return true;
        }

        public override void RenderSurface(Bitmap wndsurface)
        {
            // The base surface is drawn first, and the items are drawn on top of it.
            base.RenderSurface(wndsurface);

            using (var g = Graphics.FromImage(wndsurface))
            {
                foreach (var item in items.ToArrayLocked())
                {
                    // Each image is drawn one pixel up and left of its location and scaled to
                    // Size, which includes the margin.
                    g.DrawImage(item.Image, (int)item.Location.X - 1, (int)item.Location.Y - 1, item.Size.Width, item.Size.Height);
                }
            }
        }
    }
}
