/*
 * Draws a small icon box near the parent window's corner, whose image shows the window state:
 * always-on-top first, then focus, otherwise normal. BindSurface owns three textures and three
 * brushes, releasing the old set and creating a new one for each surface; disposal passes null to
 * release them. LayoutSelf reads the icon size, so a surface must be bound first. The icon shrinks
 * or fades as the cursor moves away, and a left double click hides and closes the form.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using Ixrodor.Frontend.Properties;
using Ixrodor.Gfx;
using Ixrodor.Visualite;
using Brush = Ixrodor.Gfx.Brush;

namespace Ixrodor.Frontend.Visualets {
	sealed class ControlBox : Visualet {
		#region フィールド
		private readonly Motherlet	mother;
		/* 絵作成のパラメータ */
		Texture		iconNormal;
		Texture		iconFront;
		Texture		iconFocus;
		Brush		boxforebrush;
		Brush		boxbackbrush;
		Brush		boxlockbrush;
		/// <summary>
		/// Read once per instance, so a later change to the preference does not affect an existing
		/// box.
		/// </summary>
		readonly bool	alphaBlending = Program.Preferences.AlphaBlending;

		#region リソースっぽいの
		private readonly Bitmap ICON_FRONT	= Resources.Bubble_green_1;
		private readonly Bitmap ICON_FOCUS	= Resources.Bubble_red_2;
		private readonly Bitmap ICON_NORMAL	= Resources.Bubble_blue_1;
		#endregion
		#endregion

		#region 操作
		#region 初期化
		public ControlBox(Motherlet mother) {
			this.mother = mother;
		}
		#endregion

		#region 破棄
		protected override void DisposeSelf() {
			BindSurface(null, null, null);
		}
		#endregion

		#region 状態
		protected override int GetInteractionTypeAt(int x, int y) {
			// Every point counts as client area, whatever x and y are.
			return 1;	// HTCLIENT
		}
		#endregion

		#region 操作
		public override bool OnMouseDoubleClick(
								Form form,
								int x,
								int y,
								MouseButtons button)
		{
			// Only a left double click with a form present is handled; true is returned only after
			// the form is closed.
			if (button != MouseButtons.Left)
				return false;
			if (form == null)
				return false;
			form.Hide();
			form.Close();
			return true;
		}
		#endregion
		#endregion

		#region 状態更新
		#region 再構築
		protected override void BindSurface(Device device, Canvas canvas, Surface surface) {
			// Old resources are released before rebinding; with a null surface, all six fields
			// stay null.
			Utility.DisposeIfNotNull(iconFocus);
			Utility.DisposeIfNotNull(iconFront);
			Utility.DisposeIfNotNull(iconNormal);
			Utility.DisposeIfNotNull(boxforebrush);
			Utility.DisposeIfNotNull(boxbackbrush);
			Utility.DisposeIfNotNull(boxlockbrush);
			
			iconFocus		= null;
			iconFront		= null;
			iconNormal		= null;
			boxforebrush	= null;
			boxbackbrush	= null;
			boxlockbrush	= null;
			
			if (surface != null) {
				iconNormal		= surface.CreateTexture(ICON_NORMAL);
				iconFront		= surface.CreateTexture(ICON_FRONT);
				iconFocus		= surface.CreateTexture(ICON_FOCUS);
				boxforebrush	=
					surface.CreateBrush(Color.FromArgb(192, Color.Blue));
				boxbackbrush	=
					surface.CreateBrush(Color.FromArgb(192, Color.Red));
				boxlockbrush	=
					surface.CreateBrush(Color.FromArgb(192, Color.Green));
			}
		}
		#endregion

		/// <summary>
		/// ウィンドウの状態に合ったアイコンを返す
		/// </summary>
		/// <returns></returns>
		private Texture getIconImage() {
			if (this.mother.AlwaysOnTop)
				return iconFront;
			return this.mother.HasFocus ? iconFocus : iconNormal;
		}

		protected override bool LayoutSelf(Visualet mother, long time) {
			Texture icon		= this.getIconImage();
			// One third of the texture size, truncated: a 100x100 icon gives a 33x33 box.
			base.SizeTo(icon.Width / 3, icon.Height / 3);
			// Places the box 16 pixels inside the parent's X1/Y1 corner: an X1 of 640 and a width
			// of 33 give an X of 591.
			base.MoveTo(
				mother.X1 - 16 - base.Width,
				mother.Y1 - 16 - base.Height);
			return true;
		}
		#endregion

		#region 描画
		protected override void Draw(Context g, Point cursorpos, long time) {
			Texture icon = this.getIconImage();
			int x = cursorpos.X - base.Width / 2;
			int y = cursorpos.Y - base.Height / 2;
			double d = Math.Sqrt(x * x + y * y);

			if (!this.alphaBlending) {
				// A 32-pixel zone keeps full size, then the size falls quadratically to half at
				// 192: a raw distance of 112 gives d 80, 6400/25600 = 0.25 and a ratio of 87.5
				// percent.
				d = Math.Max(0, d - 32);
				float ratio;
				if (d == 0)			ratio = 100.0f;
				else if (d > 160)	ratio = 50.0f;
				else {
					d *= d;
					d *= 1.0 / 160 / 160;
					ratio = (float)(50 * (1 - d)) + 50.0f;
				}
				
				float width  = base.Width  * ratio / 100;
				float height = base.Height * ratio / 100;
				// The scaled icon is centered inside the box.
				g.DrawImage(
					icon,
					(base.Width - width) / 2,
					(base.Height - height) / 2,
					width, height);
			} else {
				#region 透明度を使う版

				// どれぐらい近づいてるか
				d = Math.Max(0, d - 24);
				// Within 34 pixels the value stays 1; a raw distance of 104 gives 80, then 8, then
				// 0.2 + 0.8/8 = 0.3, approaching 0.2 far away.
				d = Math.Max(d / 10, 1);

				// 濃さの指数
				float pow = 0.2f + 0.8f / ((float)d);

				// 描く
				g.DrawImage(
					icon,
					new Rectangle(Point.Empty, base.Size),
					0, 0, icon.Width, icon.Height,
					GraphicsUnit.Pixel,
					pow);
				#endregion
			}
		}
		#endregion
	}
}
