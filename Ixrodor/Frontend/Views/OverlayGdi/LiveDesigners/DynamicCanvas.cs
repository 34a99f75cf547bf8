/*
 * Keeps a thread-shared list of DynamicFrame objects and answers overlap queries against it, so
 * new messages can be placed away from the ones already on screen. Every public method takes a
 * lock on the list, so frames can be added, removed, replaced and pruned while other threads
 * query. Add puts a frame at the head, so each scan looks at the newest frame first. The generic
 * IntersectsWith tests a rectangle over a time span and calls the supplied callback, still inside
 * the lock, when no frame is hit. Flush drops frames that no longer touch a given rectangle at a
 * given moment.
 */
namespace Ixrodor.Frontend.Views.OverlayGdi.LiveDesigners
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;

    public class DynamicCanvas
    {
        /// <summary>
        /// Newest frame first, because Add inserts at the head. The list is also the lock object
        /// for every method here.
        /// </summary>
        private readonly LinkedList<DynamicFrame> items = new LinkedList<DynamicFrame>();

        public string[] ToStringList()
        {
            lock (this.items)
            {
                var r = new string[this.items.Count];
                int i = 0;
                for (var node = this.items.First; node != null; node = node.Next)
                    r[i++] = node.Value.ToString();
                return r;
            }
        }

        /// <summary>
        /// Inserting at the head puts the newest frame first in each scan, so it is the one that
        /// the first-hit queries report.
        /// </summary>
        public void Add(DynamicFrame frame)
        {
            lock (this.items)
            {
                this.items.AddFirst(frame);
            }
        }

        /// <summary>
        /// Returns the first frame, newest first, whose HitTest succeeds for rc over the tick span
        /// t0..t1, with result set to default. When no frame is hit it returns null and result
        /// carries the callback's value.
        /// </summary>
        public DynamicFrame IntersectsWith<TResult, TUserInfo>(RectangleF rc, long t0, long t1, NoIntersectionCallback<TResult, TUserInfo> callback, out TResult result, TUserInfo userInfo = default(TUserInfo))
        {
            lock (this.items)
            {
                for (var node = this.items.First; node != null; node = node.Next)
                {
                    var f = node.Value;
                    if (f.HitTest(rc, t0, t1))
                    {
                        result = default(TResult);
                        return f;
                    }
                }

                // The callback runs while the lock is still held, so nothing can be added between
                // the failed scan and the callback's decision. A callback that calls back into
                // this canvas on the same thread re-enters the lock without blocking.
                if (callback != null)
                {
                    // If the callback throws, the exception is dropped and result falls back to
                    // default, just as when no callback is given.
                    try
                    {
                        result = callback(this, rc, userInfo);
                    }
                    catch (Exception e)
                    {
                        result = default(TResult);
                    }
                }
                else
                    result = default(TResult);
            }
            return null;
        }

        /// <summary>
        /// Returns the overlap between rc and the first frame's location at the given time, or
        /// null. Intersect leaves an empty rectangle when the two do not overlap, and the positive
        /// width and height check rejects that.
        /// </summary>
        public RectangleF? IntersectsWith(RectangleF rc, long time)
        {
            lock (this.items)
            {
                for (var node = this.items.First; node != null; node = node.Next)
                {
                    var lc = node.Value.GetLocation(time);
                    lc.Intersect(rc);
                    if (lc.Width > 0 && lc.Height > 0)
                        return lc;
                }
            }
            return null;
        }

        /// <summary>
        /// Counts every frame whose location at the given time overlaps rc. Unlike IntersectsWith,
        /// it does not stop at the first hit.
        /// </summary>
        public int GetIntersectCount(RectangleF rc, long time)
        {
            var count = 0;
            lock (this.items)
            {
                for (var node = this.items.First; node != null; node = node.Next)
                {
                    var f = node.Value;
                    if (rc.IntersectsWith(f.GetLocation(time)))
                        count++;
                }
            }
            return count;
        }

        public void Remove(DynamicFrame item)
        {
            lock (this.items)
            {
                this.items.Remove(item);
            }
        }

        /// <summary>
        /// Finds the first node equal to targetItem and swaps in newItem at the same place in the
        /// list, so the scan order stays the same. Returns false and changes nothing when
        /// targetItem is absent.
        /// </summary>
        public bool Replace(DynamicFrame targetItem, DynamicFrame newItem)
        {
            lock (this.items)
            {
                var node = this.items.Find(targetItem);
                if (node != null)
                {
                    node.Value = newItem;
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Removes each frame whose location at the given time no longer overlaps rc.
        /// </summary>
        public void Flush(RectangleF rc, long time)
        {
            lock (this.items)
            {
                for (var node = this.items.First; node != null;)
                {
                    // The next node is read before removal, because removing a node detaches it
                    // and clears its Next link.
                    var next = node.Next;
                    if (!rc.IntersectsWith(node.Value.GetLocation(time)))
                        this.items.Remove(node);
                    node = next;
                }
            }
        }
    }
}
