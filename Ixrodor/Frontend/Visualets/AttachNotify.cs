/*
 * Shows a 32-pixel icon at the middle of one edge of its mother visualet, bobbing inward, for
 * about two seconds after construction. LayoutSelf places it each frame, Draw rotates the image to
 * face that edge, and the texture follows BindSurface.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Ixrodor.Frontend.Visualets {
	using Ixrodor.Gfx;
	using Ixrodor.Visualite;
	using Nicort.Win32;
	using Ixrodor.Frontend.Properties;

	/// <summary>
	/// トレイアイコンがどこにあるかをユーザーに教えます。
	/// </summary>
	sealed class AttachNotify : Visualet {

		readonly Bitmap ICON_ATTACH = Resources.Wireless;
		const int SIZE = 32;
		readonly AnchorStyles anchor;
		readonly long t1;

		Texture iconAttach;

		public AttachNotify( AnchorStyles anchor )
			: base() {

			this.anchor = anchor;

			// A deadline two seconds ahead in performance-counter ticks; LayoutSelf returns false
			// once time reaches it.
			this.t1 = Kernel32.PerformanceCounter + Kernel32.PerformanceFrequency * 2;
		}
		protected override void DisposeSelf() {
			this.BindSurface( null, null, null );
			base.DisposeSelf();
		}
		protected override void BindSurface( Device device, Canvas canvas, Surface surface ) {
			// The old texture is released on every rebind, and DisposeSelf passes a null surface
			// so only the release runs.
			Utility.DisposeIfNotNull( this.iconAttach );
			this.iconAttach = null;
			if ( surface != null ) {
				this.iconAttach = surface.CreateTexture( ICON_ATTACH );
			}
		}
		protected override bool LayoutSelf( Visualet mother, long time ) {
			double sec = (double)time / Kernel32.PerformanceFrequency;

			// The offset swings between 3 and 11 pixels with a period of half a second: sec 0
			// gives 11 and sec 0.25 gives 3.
			int mobility = 3 + (int)( 8 * Math.Abs( Math.Cos( 2 * sec * Math.PI ) ) );
			int w = mother.Width;
			int h = mother.Height;
			switch ( this.anchor ) {
				case AnchorStyles.Left:
					base.MoveTo( 0, h / 2 - 16 );
					base.MoveBy( mobility, 0 );
					break;
				case AnchorStyles.Right:
					base.MoveTo( w - 32, h / 2 - 16 );
					base.MoveBy( -mobility, 0 );
					break;
				case AnchorStyles.Top:
					base.MoveTo( w / 2 - 16, 0 );
					base.MoveBy( 0, mobility );
					break;
				case AnchorStyles.Bottom:
					base.MoveTo( w / 2 - 16, h - 32 );
					base.MoveBy( 0, -mobility );
					break;
				default:
					// Anchors other than the four single edges are not laid out and return false.
					return false;
			}
			base.SizeTo( SIZE, SIZE );

			return time < this.t1;
		}
		protected override void Draw( Context g, Point cursorpos, long time ) {
			// Rotates about the icon's centre; Bottom keeps the image unrotated.
			g.TranslateTransform( 16, 16 );
			switch ( this.anchor ) {
				case AnchorStyles.Left:
					g.RotateTransform( +90 );
					break;
				case AnchorStyles.Right:
					g.RotateTransform( -90 );
					break;
				case AnchorStyles.Top:
					g.RotateTransform( 180 );
					break;
			}
			g.TranslateTransform( -16, -16 );
			g.DrawImage( this.iconAttach, 0, 0, base.Width, base.Height );
		}
	}
}
