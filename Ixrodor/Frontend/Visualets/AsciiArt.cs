/*
 * Shows comments judged to be ASCII art, one at a time, over the parent area. Written comments
 * that pass the line-count test and BbsUtility.IsAsciiArt are queued under a lock from the comment
 * event. Draw shows the head of the queue scaled into a 640×320 area, fading it in and out when
 * alpha blending is on. It dequeues the head once the configured display time measured from
 * imagetime runs out. The rendered text is cached as a texture and rebuilt only when imgobsolete
 * is set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Ixrodor.Frontend.LiveDesigners;
using Ixrodor.Gfx;
using Ixrodor.Visualite;
using Brush = Ixrodor.Gfx.Brush;

namespace Ixrodor.Frontend.Visualets {
	internal sealed class AsciiArt : Visualet {
		private const int CACHE_WIDTH = 640;
		private const int CACHE_HEIGHT = 320;
		private readonly bool alphaBlending = Program.Preferences.AlphaBlending;
		private readonly Queue<string[]> asciiarts = new Queue<string[]>();

		private readonly DataManager manager;
		private DateTime imagetime;
		private bool imgobsolete = true;
		private TextFormat aatf;
		private Texture cachedtex;

		public AsciiArt(DataManager manager) {
			this.manager = manager;
			manager.OnReceiveComment += this.manager_OnReceiveComment;
		}
		#region [DisposableImpl]
		protected override void DisposeSelf() {
			manager.OnReceiveComment -= this.manager_OnReceiveComment;
			this.BindSurface(null, null, null);
		}
		#endregion
		private void manager_OnReceiveComment(ArticleKey articleKey, Comment comment) {
			if (!Program.Preferences.OverlayWindow.ShowAsciiArt) return;

			if (!comment.Type.IsWritten()) return;

			this.ProcessComment(comment);
		}
		private void ProcessComment(Comment comment) {
			// Body is the array of lines, so only bodies with more lines than MaxNumberOfLines go
			// on to the ASCII art test.
			if (comment.Body.Length <= Program.Preferences.OverlayWindow.MaxNumberOfLines) return; //AAのみ

			if (BbsUtility.IsAsciiArt(comment.Body)) {
				this.ReceiveAsciiArt(comment);
			}
		}
		private void ReceiveAsciiArt(Comment comment) {
			lock (asciiarts) {
				//AA表示数制限
				if (asciiarts.Count > Program.Preferences.OverlayWindow.LimitOfQueuedAsciiArt) return;

				this.asciiarts.Enqueue(comment.Body);
				// The clock starts only when the queue goes from empty to one entry; every later
				// entry gets its start time when Draw dequeues the one before it.
				if (asciiarts.Count == 1)
					imagetime = Chronos.UtcNow;
			}
		}
		#region [BindSurface]
		/// <summary>
		/// Old resources are released on every rebind, and the text format is created only when a
		/// surface is given, so passing nulls, as DisposeSelf does, just frees them.
		/// </summary>
		protected override void BindSurface(Device device, Canvas canvas, Surface surface) {
			this.aatf.DisposeIfNotNull();
			this.cachedtex.DisposeIfNotNull();
			this.aatf = null;
			this.cachedtex = null;
			base.BindSurface(device, canvas, surface);
			if (surface != null) {
				aatf = device.CreateTextFormat("ＭＳ Ｐゴシック", FontWeight.Normal, 12);
			}
		}
		#endregion
		#region [Layout]
		protected override bool LayoutSelf(Visualet mother, long time) {
			// The size is capped at the cache size and then centered; a 800×600 parent gives a
			// 640×320 visualet at (80, 140).
			int ix = CACHE_WIDTH < mother.Width ? CACHE_WIDTH : mother.Width;
			int iy = CACHE_HEIGHT < mother.Height ? CACHE_HEIGHT : mother.Height;
			this.SizeTo(ix, iy);

			int posx = mother.Width - ix; // _X_x
			int posy = mother.Height - iy; // _Y_y

			//Y
			posy /= 2; // _y_Y_y

			//X
			posx /= 2; // _x_x_X

			MoveTo(posx, posy);
			return true;
		}
		#endregion
		#region [Draw]
		protected override void Draw(DrawContext context) {
			// The count is checked without the lock; Peek runs under it.
			if (asciiarts.Count == 0) return;

			string[] aa;
			lock (asciiarts) { aa = this.asciiarts.Peek(); }

			string aatext = string.Join(Environment.NewLine, aa);
			Size size = LiveMessage.MeasureSize(aatext, aatf, 1);
			int dx = this.Width;
			int dy = this.Height;

			int imgsx = size.Width;
			int imgsy = size.Height;
			// These steps fit the text inside the area and keep its aspect ratio using integer
			// arithmetic; text measured at 1280×400 in a 640×320 area becomes 640×200, and the
			// height check then leaves it as is.
			if (imgsx > dx) {
				imgsy = imgsy * dx / imgsx;
				imgsx = dx;
			}
			if (imgsy > dy) {
				imgsx = imgsx * dy / imgsy;
				imgsy = dy;
			}

			int posx = (this.Width - imgsx) / 2;
			int posy = (this.Height - imgsy) / 2;

			// The text is drawn at the origin of a canvas the size of the cache, scaled to the
			// fitted size, and copied into cachedtex; this happens once per queue entry.
			if (imgobsolete) {
				// 縮小画像を作り直す。
				using (Canvas tx = context.Device.CreateCanvas(CACHE_WIDTH, CACHE_HEIGHT)) {
					using (Surface surface = tx.CreateSurface()) {
						using (Context g = surface.BeginDraw()) {
							g.Clear();
							g.ScaleTransform((float)imgsx / size.Width, (float)imgsy / size.Height);
							Brush black = context.Surface.CreateSharedBrushes(Color.Black);
							Brush white = context.Surface.CreateSharedBrushes(Color.White);
							LiveMessage.RenderText(aatext, g, aatf, black, white, 1f);
						}
					}

					this.cachedtex.DisposeIfNotNull();
					this.cachedtex = context.Surface.CreateTexture(tx);
				}
				this.imgobsolete = false;
			}

			TimeSpan viewTime = TimeSpan.FromSeconds(Program.Preferences.OverlayWindow.TimeToShowAsciiArt);
			DateTime endTime = imagetime + viewTime;
			// left is the fraction of display time remaining, falling from 1 to 0; with 10 seconds
			// to show and 3 elapsed it is 0.7.
			double left = (double)((endTime - Chronos.UtcNow).TotalSeconds / viewTime.TotalSeconds);
			left = Math.Max(0, left);

			lock (asciiarts) {
				// After the head is dequeued, this frame still draws the old texture, and left is
				// 0 here, so with alpha blending it is fully transparent; the next frame rebuilds
				// the texture from the new head.
				if (left <= 0) {
					this.asciiarts.Dequeue();
					imagetime = Chronos.UtcNow;
					imgobsolete = true;
				}
			}

			// フェードイン・フェードアウト。
			float alpha = 1f;
			if (this.alphaBlending) {
				// Both constants are integer divisions of 100 by 100 and so equal 1.
				const float peak = (100) / 100;
				const float stable = (100) / 100;
				// During the first 5% the cosine curve raises alpha from 0 to 1 (left 0.975 gives
				// 0.5), it stays at 1 down to 0.10, and it then falls as 1 − (1 − left/0.1)², so
				// left 0.05 gives 0.75.
				if (left >= 0.95) {
					var ratio = (left - 0.95) / 0.05;
					ratio = (Math.Cos(ratio * Math.PI) + 1) / 2;
					alpha = (float)ratio * peak;
				} else if (left >= 0.10) {
					alpha = stable;
				} else {
					double ratio = (left - 0f) / 0.10;
					ratio = 1f - ratio;
					ratio = ratio * ratio;
					alpha = (float)((1 - ratio) * stable);

				}
			}
			if (cachedtex != null) {
				// The source rectangle starts at 0,0 because the scaled text was rendered at the
				// canvas origin.
				context.Context.DrawImage(cachedtex,
						new Rectangle(posx, posy, imgsx, imgsy),
						0, 0, imgsx, imgsy,
						GraphicsUnit.Pixel,
						alpha);
			}
		}
		#endregion
	}
}
