using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Ixrodor.Visualite
{
	public class Visualet : DisposableImpl
	{
		private readonly List<Visualet> children = new List<Visualet>();
		
		public Visualet()
		{
		}
		
		protected sealed override void DisposeImpl()
		{
			// Children are removed before being disposed, and from the end, so a child's own
			// disposal never sees itself still in this list.
			while (children.Count > 0) {
				int i = children.Count - 1;
				Visualet visualet = children[i];
				children.RemoveAt(i);
				visualet.Dispose();
			}
			
			// Children queued by EnqueueChild but never accepted belong to this element too and
			// are disposed with it.
			if (newchildren != null) {
				while (newchildren.Count > 0) {
					int i = newchildren.Count - 1;
					Visualet visualet = newchildren[i];
					newchildren.RemoveAt(i);
					visualet.Dispose();
				}
			}
			
			DisposeSelf();
		}
		
		protected virtual void DisposeSelf()
		{
		}
		
		private int order = 0;
		
		//----------------
		// Dimensions
		
		private int x0, y0; // left-top
		private int x1, y1; // right-bottom, exclusive
		
		public int X {
			get { return x0; }
		}
		
		public int Y {
			get { return y0; }
		}
		
		public int X1 {
			get { return x1; }
		}

		public int Y1 {
			get { return y1; }
		}
		
		public int Width {
			get { return x1 - x0; }
			set { x1 = x0 + value; }
		}
		
		public int Height {
			get { return y1 - y0; }
			set { y1 = y0 + value; }
		}
		
		public int Center {
			get { return x0 + (x1 - x0) / 2; }
		}
		
		public int Middle {
			get { return y0 + (y1 - y0) / 2; }
		}
		
		public Point Location {
			get { return new Point(x0, y0); }
		}
		
		public Size Size {
			get { return new Size (Width, Height); }
		}
		
		public Rectangle BoundingBox {
			get { return new Rectangle (x0, y0, x1-x0, y1-y0); }
			set {
				x0 = value.X;
				y0 = value.Y;
				x1 = value.Right;
				y1 = value.Bottom;
			}
		}
		
		//----------------
		// Visualet Hierarchy
		
		public int ChildCount {
			get { return children.Count; }
		}
		
		public Visualet GetChildAt(int index)
		{
			return children[index];
		}
		
		public IEnumerable<Visualet> Children {
			get { return children; }
		}
		
		/// <summary>
		/// Inserts after every child whose order is less than or equal, so equal orders keep
		/// insertion order. Later children paint on top and are hit-tested first. A child added
		/// after disposal is disposed at once.
		/// </summary>
		public void AddChild (int order, Visualet visualet)
		{
			if (Disposed) {
				visualet.Dispose();
				return;
			}
			
			int i = 0;
			while (i < children.Count && order >= children[i].order) {
				i++;
			}
			
			visualet.order = order;
			children.Insert(i, visualet);
		}
		
		public void RemoveChild(Visualet visualet)
		{
			children.Remove(visualet);
		}
		
		//----------------
		// New Children
		
		private List<Visualet> newchildren;
		
		/// <summary>
		/// Queues a child from another thread. It becomes visible only after AcceptNewChildren
		/// runs, so the children list is never touched here.
		/// </summary>
		public void EnqueueChild (int order, Visualet visualet)
		{
			if (Disposed) {
				visualet.Dispose();
				return;
			}
			visualet.order = order;
			if (newchildren == null) {
				// The type lock plus CompareExchange ensures only one list is ever stored, even
				// when two threads race to create it.
				lock (typeof(Visualet)) {
					System.Threading.Interlocked.CompareExchange(ref newchildren, new List<Visualet>(), null);
				}
			}
			lock (newchildren) {
				newchildren.Add(visualet);
			}
		}
		
		public void AcceptNewChildren()
		{
			if (newchildren == null) {
				return;
			}
			// This unlocked count check may miss a child being added right now. That child is
			// picked up on the next call.
			if (newchildren.Count == 0) {
				return;
			}
			
			lock (newchildren) {
				for (int i = 0; i < newchildren.Count; i++) {
					Visualet visualet = newchildren[i];
					AddChild(visualet.order, visualet);
				}
				newchildren.Clear();
			}
		}
		
		//----------------
		// Layouting
		
		public bool Layout (Visualet mother, long time)
		{
			bool retain = LayoutSelf (mother, time);
			if (!retain) {
				return false;
			}
			
			LayoutChildren (time);
			return true;
		}
		
		/// <summary>
		/// Returning false asks the parent to remove and dispose this element. Its children are
		/// then not laid out.
		/// </summary>
		protected virtual bool LayoutSelf (Visualet mother, long time)
		{
			return true;
		}
		
		private void LayoutChildren (long time)
		{
			for (int i = 0; i < children.Count; i++) {
				Visualet child = children[i];
				bool retain = child.Layout (this, time);
				if (!retain) {
					// The index is decremented so the element that shifts into slot i is not
					// skipped.
					children.RemoveAt (i--);
					child.Dispose ();
				}
			}
		}
		
		//----------------
		// Positioning
		
		public void MoveTo(Point pt)
		{
			MoveTo(pt.X, pt.Y);
		}
		
		public void MoveTo(int x, int y)
		{
			MoveBy(x - x0, y - y0);
		}
		
		/// <summary>
		/// Moves both corners so the size stays the same. Children keep parent-relative coordinates
		/// and do not move.
		/// </summary>
		public void MoveBy(int dx, int dy)
		{
			if (dx == 0 && dy == 0) {
				return;
			}
			x0 += dx;
			x1 += dx;
			y0 += dy;
			y1 += dy;
		}
		
		public void SizeTo (Size sz)
		{
			SizeBy(sz.Width - Width, sz.Height - Height);			
		}
		
		public void SizeTo (int w, int h)
		{
			SizeBy(w - Width, h - Height);
		}
		
		/// <summary>
		/// Only the right-bottom corner moves, so the left-top stays fixed.
		/// </summary>
		public void SizeBy (int dw, int dh)
		{
			if (dw == 0 && dh == 0) {
				return;
			}
			x1 += dw;
			y1 += dh;
		}
		
		//----------------
		// Mouse Events
		
		public int QueryInteractionTypeAt (int x, int y)
		{
			// Walks from the topmost (last) child down. Coordinates passed to the child are
			// relative to its left-top corner. -1 means no interaction, and the search then falls
			// through to lower children and finally to this element.
			for (int i = children.Count - 1; i >= 0; i--) {
				Visualet child = children[i];
				if (x >= child.x0 && child.x1 > x && y >= child.y0 && child.y1 > y) {
					int ret = children[i].QueryInteractionTypeAt (x - child.x0, y - child.y0);
					if (ret != -1) {
						return ret;
					}
				}
			}
			return GetInteractionTypeAt (x, y);
		}
		
		protected virtual int GetInteractionTypeAt (int x, int y)
		{
			return -1;
		}
		
		//----------------
		// Events
		
		private static bool TestAndGetLocalPosition (Visualet child, ref int x, ref int y)
		{
			// The right and bottom edges are exclusive: a point at x equal to x1 is outside.
			if (x < child.x0 || child.x1 <= x) {
				return false;
			}
			if (y < child.y0 || child.y1 <= y) {
				return false;
			}
			x -= child.x0;
			y -= child.y0;
			return true;
		}
		
		public virtual bool ProcessMouseMessage (Form form, int x, int y, ref Message msg)
		{
			// top-down searching
			for (int i = children.Count; --i >= 0; ) {
				Visualet child = children[i];
				// The coordinates are copied because TestAndGetLocalPosition rewrites them, and
				// each sibling must be tested with the parent-relative point.
				int x1 = x;
				int y1 = y;
				
				if (TestAndGetLocalPosition (child, ref x1, ref y1)) {
					if (child.ProcessMouseMessage (form, x1, y1, ref msg)) {
						return true;
					}
				}
			}
			
			bool hit;
			switch (msg.Msg)
			{
				case 0x203: // WM_LBUTTONDBLCLK
					hit = OnMouseDoubleClick (form, x, y, MouseButtons.Left); break;
				case 0x206: // WM_RBUTTONDBLCLK
					hit = OnMouseDoubleClick (form, x, y, MouseButtons.Right); break;
				case 0x209: // WM_MBUTTONDBLCLK
					hit = OnMouseDoubleClick (form, x, y, MouseButtons.Middle); break;
				default:
					hit = false;
					break;
			}
			
			if (hit) {
				// A handled double-click leaves a zero result in the message and stops any further
				// dispatch.
				msg.Result = IntPtr.Zero;
				return true;
			}

			return false;
		}
		
		public virtual bool OnMouseDoubleClick (Form form, int x, int y, MouseButtons button)
		{
			return false;
		}
		
		//----------------
		// Drawing
		
		public virtual void Paint (Bitmap canvas, Point origin, Point cursorpos, long time)
		{
			Draw (canvas, origin, cursorpos, time);
			
			for (int i = 0; i < children.Count; i++) {
				Visualet child = children[i];
				// Subtracting the child's position from the origin turns parent coordinates into
				// child-local ones. For example, origin (10,0) with the child at (4,2) becomes
				// (6,-2).
				Point p = origin;
				p.X -= child.x0;
				p.Y -= child.y0;
				Point p2 = cursorpos;
				p2.X -= child.x0;
				p2.Y -= child.y0;
				child.Paint (canvas, p, p2, time);
			}
		}
		
		protected virtual void Draw (Bitmap canvas, Point origin, Point cursorpos, long time)
		{
			using (Graphics g = Graphics.FromImage(canvas)) {
				g.ResetTransform ();
				g.TranslateTransform (-origin.X, -origin.Y);
				Draw (g, cursorpos, time);
			}
		}
		
		protected virtual void Draw (Graphics g, Point cursorpos, long time)
		{
		}
    }
	
	//------------------------------------------------------------
	
	public enum PositioningPoint {
		Begin,
		Last,
		Center,
	}
	
	public enum PositioningTarget {
		Root,
		Mother,
		MouseCursor,
	}
}
