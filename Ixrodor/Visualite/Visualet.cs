using System;
using System.Collections.Generic;
using System.Drawing;
using Ixrodor.Gfx;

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
		
		private float x0, y0; // left-top
		private float x1, y1; // right-bottom, exclusive
		
		public float X {
			get { return x0; }
		}
		
		public float Y {
			get { return y0; }
		}
		
		public float X1 {
			get { return x1; }
		}

		public float Y1 {
			get { return y1; }
		}
		
		public float Width {
			get { return x1 - x0; }
			set { x1 = x0 + value; }
		}
		
		public float Height {
			get { return y1 - y0; }
			set { y1 = y0 + value; }
		}
		
		public float Center {
			get { return x0 + (x1 - x0) / 2; }
		}
		
		public float Middle {
			get { return y0 + (y1 - y0) / 2; }
		}
		
		public PointF Location {
			get { return new PointF(x0, y0); }
		}
		
		public SizeF Size {
			get { return new SizeF (Width, Height); }
		}
		
		public RectangleF BoundingBox {
			get { return new RectangleF (x0, y0, x1-x0, y1-y0); }
			set {
				x0 = value.X;
				y0 = value.Y;
				x1 = value.Right;
				y1 = value.Bottom;
			}
		}
		
		/// <summary>
		/// The box in this element's own coordinates: the origin and its size.
		/// </summary>
		public RectangleF ContentBox {
			get { return new RectangleF (0, 0, x1-x0, y1-y0); }
		}
		
		/// <summary>
		/// Opacity from 0 to 1, for elements that draw faded.
		/// </summary>
		public float Opacity { get; set; } = 1.0f;
		
		//----------------
		// Visualet Hierarchy
		
		public Visualet Parent { get; private set; }
		
		public int Order {
			get { return order; }
		}
		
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
			visualet.Parent = this;
			children.Insert(i, visualet);
		}
		
		public void RemoveChild(Visualet visualet)
		{
			if (children.Remove(visualet)) {
				visualet.Parent = null;
				if (MouseCapturingChild == visualet) {
					MouseCapturingChild = null;
				}
			}
		}
		
		/// <summary>
		/// Removes and disposes every child.
		/// </summary>
		public void PurgeAllChildren()
		{
			while (children.Count > 0) {
				Visualet visualet = children[children.Count - 1];
				RemoveChild(visualet);
				visualet.Dispose();
			}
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
		
		/// <summary>
		/// Adds the queued children, bound to the given surface first.
		/// </summary>
		public void AcceptNewChildren(Device device, Canvas canvas, Surface surface)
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
					visualet.Bind(device, canvas, surface);
					AddChild(visualet.order, visualet);
				}
				newchildren.Clear();
			}
		}
		
		//----------------
		// Binding
		
		/// <summary>
		/// Binds this element and its children to the surface they draw on; nulls release it.
		/// </summary>
		public void Bind(Device device, Canvas canvas, Surface surface)
		{
			BindSurface(device, canvas, surface);
			for (int i = 0; i < children.Count; i++) {
				children[i].Bind(device, canvas, surface);
			}
		}
		
		protected virtual void BindSurface(Device device, Canvas canvas, Surface surface)
		{
		}
		
		//----------------
		// Layouting
		
		/// <summary>
		/// Lays out this element, then its children with the cursor in their own coordinates.
		/// </summary>
		public bool Layout (DrawContext context)
		{
			bool retain = LayoutSelf (context);
			if (!retain) {
				return false;
			}
			
			PointF cursor = context.CursorPos;
			for (int i = 0; i < children.Count; i++) {
				Visualet child = children[i];
				context.CursorPos = new PointF(cursor.X - child.x0, cursor.Y - child.y0);
				retain = child.Layout (context);
				if (!retain) {
					// The index is decremented so the element that shifts into slot i is not
					// skipped.
					RemoveChild (child);
					i--;
					child.Dispose ();
				}
			}
			context.CursorPos = cursor;
			return true;
		}
		
		/// <summary>
		/// Returning false asks the parent to remove and dispose this element. Its children are
		/// then not laid out.
		/// </summary>
		protected virtual bool LayoutSelf (DrawContext context)
		{
			return LayoutSelf (Parent, context.Time);
		}
		
		protected virtual bool LayoutSelf (Visualet mother, long time)
		{
			return true;
		}
		
		//----------------
		// Positioning
		
		public void MoveTo(PointF pt)
		{
			MoveTo(pt.X, pt.Y);
		}
		
		public void MoveTo(float x, float y)
		{
			MoveBy(x - x0, y - y0);
		}
		
		/// <summary>
		/// Moves both corners so the size stays the same. Children keep parent-relative coordinates
		/// and do not move.
		/// </summary>
		public void MoveBy(float dx, float dy)
		{
			if (dx == 0 && dy == 0) {
				return;
			}
			x0 += dx;
			x1 += dx;
			y0 += dy;
			y1 += dy;
		}
		
		public void SizeTo (SizeF sz)
		{
			SizeBy(sz.Width - Width, sz.Height - Height);			
		}
		
		public void SizeTo (float w, float h)
		{
			SizeBy(w - Width, h - Height);
		}
		
		/// <summary>
		/// Only the right-bottom corner moves, so the left-top stays fixed.
		/// </summary>
		public void SizeBy (float dw, float dh)
		{
			if (dw == 0 && dh == 0) {
				return;
			}
			x1 += dw;
			y1 += dh;
		}
		
		//----------------
		// Mouse Events
		
		/// <summary>
		/// The window's hit-test code (WM_NCHITTEST) at a point of this element.
		/// </summary>
		public int QueryInteractionTypeAt (int x, int y)
		{
			return (int)QueryInteractionTypeAt ((float)x, (float)y);
		}
		
		private InteractionVariation QueryInteractionTypeAt (float x, float y)
		{
			// Walks from the topmost (last) child down. Coordinates passed to the child are
			// relative to its left-top corner. None means no interaction, and the search then
			// falls through to lower children and finally to this element.
			for (int i = children.Count - 1; i >= 0; i--) {
				Visualet child = children[i];
				if (x >= child.x0 && child.x1 > x && y >= child.y0 && child.y1 > y) {
					InteractionVariation ret = child.QueryInteractionTypeAt (x - child.x0, y - child.y0);
					if (ret != InteractionVariation.None) {
						return ret;
					}
				}
			}
			return GetInteractionTypeAt (x, y);
		}
		
		protected virtual InteractionVariation GetInteractionTypeAt (float x, float y)
		{
			return InteractionVariation.None;
		}
		
		//----------------
		// Events
		
		/// <summary>
		/// The child that took a button press; it gets every mouse message until the buttons are
		/// released.
		/// </summary>
		public Visualet MouseCapturingChild { get; private set; }
		
		/// <summary>
		/// Offers a mouse message to the children from the top, then to this element. The element
		/// that handles it sets result and returns true.
		/// </summary>
		public virtual bool ProcessMouseMessage (MouseContext context, float x, float y, ref IntPtr result)
		{
			Visualet captured = MouseCapturingChild;
			if (captured != null) {
				bool handled = captured.ProcessMouseMessage (context, x - captured.x0, y - captured.y0, ref result);
				if (context.IsButtonUp && context.PressedButtons == MouseButtons.None) {
					MouseCapturingChild = null;
					captured.ProcessMouseCaptureLost ();
				}
				return handled;
			}
			
			// top-down searching
			for (int i = children.Count; --i >= 0; ) {
				Visualet child = children[i];
				if (x >= child.x0 && child.x1 > x && y >= child.y0 && child.y1 > y) {
					if (child.ProcessMouseMessage (context, x - child.x0, y - child.y0, ref result)) {
						if (context.IsButtonDown) {
							MouseCapturingChild = child;
						}
						return true;
					}
				}
			}
			
			bool hit;
			if (context.IsButtonDown) {
				hit = OnMouseButtonDown (context, x, y);
			} else if (context.IsButtonUp) {
				hit = OnMouseButtonUp (context, x, y);
			} else if (context.IsDoubleClick) {
				hit = OnMouseDoubleClick (context, x, y);
			} else if (context.IsMove) {
				hit = OnMouseMove (context, x, y);
			} else {
				hit = false;
			}
			
			if (hit) {
				// A handled message leaves a zero result and stops any further dispatch.
				result = IntPtr.Zero;
			}
			return hit;
		}
		
		/// <summary>
		/// Called when this element loses the mouse; passes it on to the child holding it.
		/// </summary>
		public virtual void ProcessMouseCaptureLost ()
		{
			Visualet captured = MouseCapturingChild;
			MouseCapturingChild = null;
			if (captured != null) {
				captured.ProcessMouseCaptureLost ();
			}
			OnMouseCaptureLost ();
		}
		
		public virtual bool OnMouseButtonDown (MouseContext context, float x, float y)
		{
			return false;
		}
		
		public virtual bool OnMouseButtonUp (MouseContext context, float x, float y)
		{
			return false;
		}
		
		public virtual bool OnMouseMove (MouseContext context, float x, float y)
		{
			return false;
		}
		
		public virtual bool OnMouseDoubleClick (MouseContext context, float x, float y)
		{
			return false;
		}
		
		protected virtual void OnMouseCaptureLost ()
		{
		}
		
		//----------------
		// Drawing
		
		/// <summary>
		/// Draws a frame: lays out and renders this element and its children on the surface.
		/// origin is the point of this element that lands on the canvas's left-top.
		/// </summary>
		public void Paint (Device device, Canvas canvas, Surface surface, PointF origin, Point cursorpos, long time, bool alpha)
		{
			using (Context g = surface.BeginDraw()) {
				g.Origin = new PointF(-origin.X, -origin.Y);
				var context = new DrawContext(device, canvas, surface, g, cursorpos, time, alpha);
				Layout (context);
				Render (context);
			}
		}
		
		/// <summary>
		/// Draws this element, then its children over it, each in its own coordinates.
		/// </summary>
		public void Render (DrawContext context)
		{
			Draw (context);
			
			Context g = context.Context;
			PointF origin = g.Origin;
			PointF cursor = context.CursorPos;
			for (int i = 0; i < children.Count; i++) {
				Visualet child = children[i];
				g.Origin = new PointF(origin.X + child.x0, origin.Y + child.y0);
				context.CursorPos = new PointF(cursor.X - child.x0, cursor.Y - child.y0);
				child.Render (context);
			}
			g.Origin = origin;
			context.CursorPos = cursor;
		}
		
		protected virtual void Draw (DrawContext context)
		{
			Draw (context.Context, context.CursorPos, context.Time);
		}
		
		protected virtual void Draw (Context g, PointF cursorpos, long time)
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
