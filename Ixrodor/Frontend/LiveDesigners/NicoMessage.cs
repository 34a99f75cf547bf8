/*
 * Draws one message at the position of its moving frame. LayoutSelf offsets the frame's X by the
 * parent's width, so a frame starting at X 0 enters at the parent's right edge, and it reports
 * whether X1 is still above zero. Disposing removes the frame from its canvas, so later overlap
 * queries no longer count it.
 */
using System.Drawing;
using System.Drawing.Imaging;
using Ixrodor.Gfx;
using Ixrodor.Visualite;
using Nicort.Win32;
using Nicort.NicoNico.Fundamental;

namespace Ixrodor.Frontend.LiveDesigners
{
	sealed class NicoMessage : LiveMessage
	{
		static readonly ImageAttributes ia;
		static readonly ColorMatrix cm;

		#region 初期化
		static NicoMessage() {
			ia = new ImageAttributes();
			cm = new ColorMatrix();
			cm.Matrix00 = cm.Matrix11 = cm.Matrix22 = cm.Matrix33 = cm.Matrix44 = 1;
		}
		#endregion

		readonly NicoDesigner designer;
		readonly NicoFrame frame;
		readonly long LifeTime;

		public NicoMessage(NicoDesigner designer, string msg, Canvas surface, NicoFrame frame)
			: base(msg, surface)
		{
			this.designer	= designer;
			this.frame		= frame;
			LifeTime		= Program.Preferences.OverlayWindow.NicoStyle.FrameInterval;
		}

		protected override void DisposeSelf() {
			this.frame.canvas.Remove(frame);
			base.DisposeSelf();
		}

		protected override bool LayoutSelf(Visualet mother, long time) {
			Rectangle rc = this.frame.GetLocation(time);
			base.MoveTo(rc.X + mother.Width, rc.Y);
			return base.X1 > 0;
		}

		public override void Draw(Context g, long time) {
			Rectangle src		= new Rectangle(Point.Empty, this.ImageSize);
			Rectangle dst		= new Rectangle(Point.Empty, base.Size);
			
			// Without alpha blending, or at zero transparency, the texture is drawn unscaled and
			// the alpha path is skipped.
			if (!this.designer.AlphaBlending	||
				Program.Preferences.OverlayWindow.Transparency == 0) {
				g.DrawImageUnscaled(this.Texture, dst);
				return;
			}
			// Transparency is a percentage: 25 gives an alpha of 0.75.
			float alpha = 1.0f - Program.Preferences.OverlayWindow.Transparency / 100.0f;
			g.DrawImage(
				this.Texture,
				dst,
				src.X, src.Y, src.Width, src.Height,
				GraphicsUnit.Pixel,
				alpha);
		}
	}
}
