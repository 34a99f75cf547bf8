/*
 * Finds image URLs in written comments, downloads each new one on the thread pool, and shows the
 * results one at a time from a locked queue. A static URL cache, disposed when the application
 * exits, holds URLs for 30 minutes. Only URLs it newly accepts are fetched. Data matching the NG
 * files database becomes the NgAlert image, and data that fails to decode with an IOException
 * becomes the Error image. Draw scales the head image into a fixed 480×480 bitmap and uploads it
 * as a texture. It fades the image in and out and disposes it once its display time runs out, and
 * that time shrinks as the queue grows.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;

using Ixrodor.Gfx;
using Ixrodor.Visualite;
using Nicort.Win32;

namespace Ixrodor.Frontend.Visualets {
	internal sealed class UrlImage: Visualet {
		private static readonly Regex reUrl;
		static UrlImage() {
			reUrl = new Regex(
				@"(h?t)?(?<tps>tps?://\S+\.\w{3,4})",
				RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture |
				RegexOptions.Compiled | RegexOptions.CultureInvariant);
			urlcache = new CacheList<string>(TimeSpan.FromMinutes(30), "UrlImage:urlcache");
			Application.Current.Exit += Application_Exit;
		}
		private static void Application_Exit(object sender, ExitEventArgs e) {
			urlcache.Dispose();
		}
		private const int CACHING_IMAGE_SIZE = 480;
		private static readonly CacheList<string> urlcache;
		private readonly bool alphaBlending = Program.Preferences.AlphaBlending;
		private readonly DataManager manager;
		private readonly Queue<Bitmap> images = new Queue<Bitmap>();
		private readonly Bitmap cachedimg;
		private long t0;
		private DateTime imagetime;

		private Texture cachedtex;
		private bool imgobsolete = true;
		private int ngDetectCount;

		public UrlImage(DataManager manager) {
			this.manager = manager;
			this.cachedimg = new Bitmap(CACHING_IMAGE_SIZE, CACHING_IMAGE_SIZE, PixelFormat.Format32bppPArgb);
			manager.OnReceiveComment += manager_OnReceiveComment;
		}
		#region [DisposableImpl]
		protected override void DisposeSelf() {
			manager.OnReceiveComment -= manager_OnReceiveComment;
			this.cachedimg.Dispose();
			foreach (Bitmap b in images.FlushLocked()) {
				b.Dispose();
			}
			// bitmap may contain unmanaged bitmap-handle
			this.BindSurface(null, null, null);
		}
		#endregion
		private void manager_OnReceiveComment(ArticleKey articleKey, Comment comment) {
			if (!comment.Type.IsWritten()) return;
			this.ProcessCommentBody(comment.Body);
		}
		private void ProcessCommentBody(string[] body) {
			// Parsing runs when either saving or showing images is on, so images can be saved
			// while nothing is displayed.
			if (!Program.Preferences.SaveImage && !Program.Preferences.OverlayWindow.ShowImage) return;
			foreach (string line in body) {
				// A cheap substring test skips lines that cannot hold a URL before the regex runs.
				int start = line.IndexOf("://", StringComparison.OrdinalIgnoreCase);
				if (start < 0) continue;

				foreach (Match match in reUrl.Matches(line)) {
					if (!match.Success) continue;

					Group gtps = match.Groups["tps"];
					string url = "ht" + gtps.Value;
					if (!Uri.IsWellFormedUriString(url, UriKind.Absolute)) continue;

					// A URL goes on only when the cache's Add returns true; a URL with an unlisted
					// extension has still been offered to the cache before it is ignored.
					if (urlcache.Add(url) == false) continue;
					// url は process に含まれなかった。

					switch (Path.GetExtension(url).ToLower()) {
					case ".jpeg": case ".jpg":
					case ".png":
					case ".gif":
					case ".bmp":
					case ".tif":
						// Each download runs on a thread-pool thread, so everything from
						// ProcessImageUrl to ReceiveImage runs off the drawing thread.
						ThreadPool.QueueUserWorkItem(this.ProcessImageUrl, url);
						break;
					}
				}
			}
		}
		private void ProcessImageUrl(object state) {
			Bitmap bitmap;
			try {
				string url = (string)state;
				if (!url.StartsWith("h")) url = "h" + url;

				string mime;
				byte[] data = NetUtility.QueryUrl(url, out mime);
				// When the query returns no data, nothing is queued.
				if (data == null) return;

				// A non-null result is the name of the matching NG record; the downloaded data is
				// then neither decoded nor saved.
				string ngimgname = NgFilesDatabase.IsMatch(data);
				if (ngimgname == null) {
					try {
						// The data is saved only after it decodes; exceptions other than
						// IOException reach the outer catch, which writes them to the console and
						// queues nothing.
						bitmap = (Bitmap)Image.FromStream(new MemoryStream(data), true, true);
						if (Program.Preferences.SaveImage) {
							ImageFileManager.Save(Path.GetFileName(url), data);
						}
					} catch (IOException) {
						bitmap = Properties.Resources.Error;
					}
				} else {
					Interlocked.Increment(ref ngDetectCount);
					bitmap = Properties.Resources.NgAlert;
				}

			} catch (Exception ex) {
				Console.WriteLine(ex.ToString());
				return;
			}

			if (Program.Preferences.OverlayWindow.ShowImage) {
				this.ReceiveImage(bitmap);
			}
		}
		#region [ReceiveImage]
		/// <summary>
		/// The clock starts only when the queue goes from empty to one entry, as in AsciiArt; if
		/// the enqueue throws, the bitmap is disposed so it does not leak.
		/// </summary>
		private void ReceiveImage(Bitmap image) {
			try {
				lock (images) {
					this.images.Enqueue(image);
					if (images.Count == 1) imagetime = Chronos.UtcNow;
				}
			} catch {
				image.DisposeIfNotNull();
			}
		}
		#endregion
		#region [BindSurface]
		/// <summary>
		/// The 480×480 bitmap outlives surfaces, so each rebind only recreates its texture; passing
		/// nulls just releases the texture.
		/// </summary>
		protected override void BindSurface(Device device, Canvas canvas, Surface surface) {
			this.cachedtex.DisposeIfNotNull();
			this.cachedtex = null;
			base.BindSurface(device, canvas, surface);
			if (surface != null && this.cachedimg != null) {
				this.cachedtex = surface.CreateTexture(this.cachedimg);
			}
		}
		#endregion
		#region [Layout]
		protected override bool LayoutSelf(Visualet mother, long time) {
			// The size is capped at 480 in each direction and then placed by ImageAlignment.
			int ix = cachedimg.Width < mother.Width ? cachedimg.Width : mother.Width;
			int iy = cachedimg.Height < mother.Height ? cachedimg.Height : mother.Height;
			SizeTo(ix, iy);

			int posx = mother.Width - ix; // _X_x
			int posy = mother.Height - iy; // _Y_y

			// Bottom rows match no case and keep the full offset, and Right columns likewise stay
			// at the right edge; a 1280×720 parent with BottomRight gives a 480×480 visualet at
			// (800, 240).
			switch (Program.Preferences.OverlayWindow.ImageAlignment) {
			case ContentAlignment.TopLeft:
			case ContentAlignment.TopCenter:
			case ContentAlignment.TopRight:
				posy = 0; // _0_Y_y
				break;
			case ContentAlignment.MiddleLeft:
			case ContentAlignment.MiddleCenter:
			case ContentAlignment.MiddleRight:
				posy /= 2; // _y_Y_y
				break;
			}
			switch (Program.Preferences.OverlayWindow.ImageAlignment) {
			case ContentAlignment.TopLeft:
			case ContentAlignment.MiddleLeft:
			case ContentAlignment.BottomLeft:
				posx = 0; // _0_x_X
				break;
			case ContentAlignment.TopCenter:
			case ContentAlignment.MiddleCenter:
			case ContentAlignment.BottomCenter:
				posx /= 2; // _x_x_X
				break;
			}
			MoveTo(posx, posy);
			return true;
		}
		#endregion
		#region [Draw]
		protected override void Draw(DrawContext context) {
			if (!Program.Preferences.OverlayWindow.ShowImage)
				return;

			#region [Show - NG image file count]
			// t0 is set on the first Draw that runs with ShowImage on, and the count is shown for
			// three seconds measured in performance-counter ticks.
			if (t0 == 0) t0 = context.Time;
			if (context.Time - t0 < (long)Kernel32.PerformanceFrequency * 3) {
				string s = string.Format("《 {0}件のNG画像レコードが有効 》", NgFilesDatabase.RecordCount);
				var tf = context.Device.Toolkit.MessageFont;
				var bf = context.Surface.Toolkit.WhiteBrush;
				var be = context.Surface.Toolkit.BlackBrush;
				context.Context.DrawEdgedText(s, tf, bf, be, 16, (Height - tf.Height) / 2, 1.5f);
			}
			#endregion

			if (this.images.Count == 0) return;

			Bitmap img;
			lock (images) {
				img = images.Peek();
			}

			int dx = this.Width;
			int dy = this.Height;

			int ix = img.Width;
			int iy = img.Height;
			// The image is fitted inside the visualet and keeps its aspect ratio; 960×600 in
			// 480×480 becomes 480×300.
			if (ix > dx) {
				iy = iy * dx / ix;
				ix = dx;
			}
			if (iy > dy) {
				ix = ix * dy / iy;
				iy = dy;
			}

			int x = (this.Width - ix) / 2;
			int y = (this.Height - iy) / 2;

			if (imgobsolete) {
				// 縮小画像を作り直す。
				this.DrawCachingImage(context.Surface, img, ix, iy);
				this.imgobsolete = false;
			}

			// The view time is recomputed on every frame from the current queue length, so new
			// arrivals shorten the time left for the image on screen.
			TimeSpan viewTime = CalculateImageViewTime();
			DateTime endTime = imagetime + viewTime;
			float left = (float)((endTime - Chronos.UtcNow).TotalSeconds / viewTime.TotalSeconds);
			left = Math.Max(0, left);

			lock (images) {
				if (left <= 0) {
					// A dequeued bitmap is disposed here, and imgobsolete makes the next frame
					// rebuild the cache from the new head.
					images.Dequeue().Dispose();
					imagetime = Chronos.UtcNow;
					imgobsolete = true;
				}
			}

			// フェードイン・フェードアウト。
			float alpha = 1f;
			if (this.alphaBlending) {
				// The transparency settings are percentages; a peak of 0 gives alpha 1.0, and a
				// stable value of 30 gives 0.7.
				float peak = (100f - Program.Preferences.OverlayWindow.ImageTransparencyPeak) / 100;
				float stable = (100f - Program.Preferences.OverlayWindow.ImageTransparencyStable) / 100;

				// From left 1 to 0.95 a cosine curve fades in to peak, from 0.95 to 0.6 alpha
				// falls quadratically to stable (left 0.775 gives 0.25·(peak − stable) + stable),
				// from 0.6 to 0.2 it holds at stable, and below 0.2 it fades to 0.
				if (left >= 0.95f) {
					float ratio = (left - 0.95f) / 0.05f;
					ratio = (float)(Math.Cos(ratio * Math.PI) + 1.0) / 2;
					alpha = ratio * peak;
				} else if (left >= .6f) {
					float ratio = (left - 0.6f) / 0.35f;
					ratio *= ratio;
					alpha = ratio * (peak - stable) + stable;
				} else if (left >= .2f) {
					alpha = stable;
				} else {
					float ratio = (left - 0f) / 0.2f;
					ratio = 1f - ratio;
					ratio = ratio * ratio;
					alpha = (1f - ratio) * stable;
				}
			}
			if (cachedtex != null) {
				context.Context.DrawImage(cachedtex,
						new Rectangle(x, y, ix, iy),
						0, 0, ix, iy,
						GraphicsUnit.Pixel,
						alpha);
			}
		}
		/// <summary>
		/// The whole bitmap is cleared to transparent and the image is drawn into its top-left
		/// ix×iy corner, which is the region Draw copies.
		/// </summary>
		private void DrawCachingImage(Surface surface, Image img, int ix, int iy) {
			using (Graphics g = Graphics.FromImage(this.cachedimg)) {
				g.Clear(Color.FromArgb(0));
				g.DrawImage(img, new Rectangle(0, 0, ix, iy));
			}

			if (this.alphaBlending == false) {
				// 半透明が使用できない場合は、格子状に画素を透明にする。
				for (int y = 0; y < iy; y++) {
					// The start offset alternates between 0 and 2 on successive rows, and every
					// fourth pixel is cleared, so a staggered quarter of the pixels becomes
					// transparent.
					for (int x = y * 2 % 4; x < ix; x += 4) {
						cachedimg.SetPixel(x, y, Color.FromArgb(0, Color.Black));
					}
				}
			}

			// 新しい画像（サイズが異なるかもしれない）を準備する。
			this.cachedtex.DisposeIfNotNull();
			this.cachedtex = surface.CreateTexture(this.cachedimg);
		}
		/// <summary>
		/// The maximum time is split across the queued images with the minimum as a floor; with a
		/// maximum of 20 seconds and 4 images that gives 5, or 8 if the minimum is 8.
		/// </summary>
		private TimeSpan CalculateImageViewTime() {
			int imagecount = images.Count;

			double sec = Program.Preferences.OverlayWindow.MaxImageViewTime / imagecount;
			sec = Math.Max(sec, Program.Preferences.OverlayWindow.MinImageViewTime);
			return TimeSpan.FromSeconds(sec);
		}
		#endregion
	}
}
