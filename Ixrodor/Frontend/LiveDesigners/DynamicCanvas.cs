/*
 * Holds a list of moving frames, newest at the front, and answers overlap questions about them for
 * a rectangle at a given time. Every method locks the same list, so adds, removals, queries and
 * pruning from different threads don't interleave. Flush drops the frames that no longer touch the
 * rectangle.
 */
using System.Collections.Generic;
using System.Drawing;

namespace Ixrodor.Frontend.LiveDesigners
{
	public class DynamicCanvas
	{
		#region Fields
		private readonly LinkedList<DynamicFrame> items = new LinkedList<DynamicFrame>();
		#endregion

		#region Operations
		public string[] ToStringList() {
			lock(this.items) {
				string[] rt = new string[this.items.Count];
				int c = 0;
				for (LinkedListNode<DynamicFrame> node = this.items.First;
					 node != null;
					 node = node.Next)
				{
					rt[c++] = node.Value.ToString();
				}
				return rt;
			}
		}

		public void Add(DynamicFrame frame) {
			lock(items) {
				items.AddFirst(frame);
			}
		}

		/// <summary>
		/// Returns the overlap with the newest frame whose location at time overlaps rc by a
		/// positive area, or null if none does; a frame at (0,0,10,10) and rc (5,5,10,10) give
		/// (5,5,5,5).
		/// </summary>
		public Rectangle? IntersectsWith(Rectangle rc, long time) {
			lock (items) {
				foreach (DynamicFrame frame in items) {
					Rectangle rect = frame.GetLocation(time);
					rect.Intersect(rc);
					if (rect.Width > 0 && rect.Height > 0)
						return rect;
				}
			}
			return null;
		}

		public int GetIntersectCount(Rectangle rc, long time) {
			int rt = 0;
			lock (items) {
				foreach (DynamicFrame frame in items) {
					if (rc.IntersectsWith(frame.GetLocation(time)))
						++rt;
				}
			}
			return rt;
		}

		public void Remove(DynamicFrame item) {
			lock (items)
				items.Remove(item);
		}

		public void Flush(Rectangle rc, long time) {
			lock(this.items) {
				for (LinkedListNode<DynamicFrame> node = this.items.First, next;
					 node != null;
					 node = next)
				{
					// Saved first because removing a node clears its Next link.
					next = node.Next;
					if (!rc.IntersectsWith(node.Value.GetLocation(time)))
						items.Remove(node);
				}
			}
		}
		#endregion
	}
}
