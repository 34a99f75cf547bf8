/*
 * Draws a 64-pixel handle centred on one corner of its mother visualet, shown only while the
 * cursor is near it. The signs of posx and posy pick the corner: a negative value means coordinate
 * 0 and a positive one means the mother's X1 or Y1, which is why zero is rejected. The corner
 * texture lives with the bound surface and is released when the surface is unbound or the visualet
 * is disposed.
 */
using System;
using Ixrodor.Visualite;
using System.Drawing;
using Ixrodor.Gfx;
using Ixrodor.Visualite.Input;

namespace Ixrodor.Frontend.Visualets
{
	sealed class CornerBox : Visualet
	{
		private const int CORNER_SIZE = 32;
		private static readonly Bitmap CORNER_IMAGE = Ixrodor.Frontend.Properties.Resources.OverlayCorner;
		private readonly int posx, posy;
		private Texture texCorner;

		public CornerBox(int posx, int posy)
		{
			if (posx == 0 || posy == 0)
				throw new ArgumentException();

			this.posx = posx;
			this.posy = posy;
		}

		protected override void DisposeSelf()
		{
			this.BindSurface(null, null, null);
			base.DisposeSelf();
		}

		protected override int GetInteractionTypeAt(int x, int y)
		{
			var dx = Math.Abs(x - Width / 2);
			var dy = Math.Abs(y - Height / 2);
			// Points inside the diamond |dx| + |dy| <= 32 around the centre count as a caption
			// gesture.
			if (dx + dy <= CORNER_SIZE)
				return GestureType.Caption;

			return base.GetInteractionTypeAt(x, y);
		}

		protected override void BindSurface(Device device, Canvas canvas, Surface surface)
		{
			// The old texture is disposed before rebinding, and a new one is created only when a
			// surface is given. DisposeSelf passes null here to release it.
			Utility.DisposeIfNotNull(this.texCorner);
			this.texCorner = null;

			base.BindSurface(device, canvas, surface);

			if (surface != null)
			{
				this.texCorner = surface.CreateTexture(CORNER_IMAGE);
			}
		}

		protected override bool LayoutSelf(Visualet mother, long time)
		{
			this.SizeTo(64, 64);

			int left = (this.posx < 0) ? 0 : mother.X1;
			int top = (this.posy < 0) ? 0 : mother.Y1;

			// Moving back by half of the 64-pixel size centres the box on the corner point.
			left -= CORNER_SIZE;
			top -= CORNER_SIZE;
			this.MoveTo(left, top);

			return true;
		}

		private bool IsCursorAround(Point pos)
		{
			var dx = pos.X - this.Width / 2;
			var dy = pos.Y - this.Height / 2;
			// The cursor counts as near within a radius of 64, twice CORNER_SIZE. For example, an
			// offset of (100, 32) gives dx = 68 and 68² = 4624, which exceeds 4096, so nothing is
			// drawn.
			return dx * dx + dy * dy < CORNER_SIZE * CORNER_SIZE * 4;
		}

		protected override void Draw(Context g, Point cursorpos, long time)
		{
			if (!IsCursorAround(cursorpos))
				return;

			var rcTexSrc = new Rectangle(0, 0, 64, 64);
			var rcClient = new Rectangle(0, 0, 64, 64);
			g.DrawTexture(this.texCorner, rcTexSrc, rcClient, 1.0f);
		}
	}
}
