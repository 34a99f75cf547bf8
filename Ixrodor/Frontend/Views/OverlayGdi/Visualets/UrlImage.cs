/*
 * Picks image URLs out of received comments and downloads them asynchronously. Each image is
 * either saved, shown in a floating viewer, or faded in and out on the overlay. A comment's URLs
 * are de-duplicated through a static 30-minute cache, filtered by extension and the NG message
 * settings, then passed to DownloadManager. A pre-download check can serve a previously stored
 * file instead. A post-download step rejects data matching the NG file database and saves the
 * image if that is enabled. Images meant for the overlay go into a concurrent queue. LayoutSelf
 * takes one image when no texture exists, shrinks it into a reused 480-pixel bitmap and makes a
 * texture. Draw fades that texture over a time that depends on the queue length. A caption showing
 * the NG record count appears for three seconds on the first frames.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Ixrodor.Frontend.Configuration;
using Ixrodor.Frontend.Properties;
using Ixrodor.Providers;
using Ixrodor.Providers.P2P;
using Ixrodor.Gfx;
using Ixrodor.Visualite;
using Nicort.Win32;

namespace Ixrodor.Frontend.Views.OverlayGdi.Visualets
{
    internal sealed class UrlImage : Visualet
    {
        /// <summary>
        /// Side of the square cache bitmap. Images are shrunk to fit inside it while keeping their
        /// aspect ratio.
        /// </summary>
        private const int CACHING_IMAGE_SIZE = 480;

        private readonly DataManager manager;
        private readonly ImageView viewer;
        /// <summary>
        /// Filled by the download callbacks and emptied by LayoutSelf, so it uses a concurrent
        /// queue.
        /// </summary>
        private readonly ConcurrentQueue<Bitmap> images = new ConcurrentQueue<Bitmap>();
        private readonly NgFilesDatabase ngfiles = new NgFilesDatabase();

        /// <summary>
        /// Caption state: 0 means not started yet, a positive value is the counter time of the
        /// first frame, and −1 means the caption is finished.
        /// </summary>
        private long t0;
        private Bitmap cachedimg;
        private Texture cachedtex;
        private Size imagesize;
        /// <summary>
        /// The counter time at which the current texture was created. The fade is measured from
        /// this time.
        /// </summary>
        private long imagetime;

        /// <summary>
        /// Counts downloads rejected by the NG file database. It is updated with Interlocked
        /// because download callbacks increment it.
        /// </summary>
        private int ngDetectCount;

        /// <summary>
        /// 画像のURLに対する同一性判定に使用するキャッシュです。
        /// </summary>
        private static readonly CacheList<string> urlcache = new CacheList<string>(TimeSpan.FromMinutes(30), "UrlImage:urlcache");

        public static void Shutdown()
        {
            // The URL cache is static and shared by every instance, so it is released here and not
            // in DisposeSelf.
            urlcache.DisposeWithoutException();
        }

        public UrlImage(DataManager manager, Form owner)
        {
            this.manager = manager;
            this.viewer = new ImageView(owner);
            // Allocated once and reused for every image. UpdateCachingImage only draws into its
            // top-left neww×newh area.
            this.cachedimg = new Bitmap(CACHING_IMAGE_SIZE, CACHING_IMAGE_SIZE, PixelFormat.Format32bppPArgb);
            
            this.manager.OnReceiveComment += new DataManager.CommentHandler(manager_OnReceiveComment);
        }

        protected override void DisposeSelf()
        {
            this.manager.OnReceiveComment -= new DataManager.CommentHandler(manager_OnReceiveComment);

            // Pending downloads for this instance are cancelled before its resources go away, and
            // any queued bitmaps are disposed.
            DownloadManager.CancelAsync(this);
            this.BindSurface(null, null, null);
            cachedimg.Dispose();
            Bitmap img;
            while (images.TryDequeue(out img))
            {
                img.Dispose();
            }
        }

        private void manager_OnReceiveComment(ArticleKey articleKey, Comment comment)
        {
            // Only written comments are scanned for URLs.
            if (!comment.Type.IsWritten()) return;

            ProcessCommentBody(articleKey, comment);
        }

        private void ProcessCommentBody(ArticleKey articleKey, Comment comment)
        {
            if (Program.Preferences.SaveImage == false && Program.Preferences.OverlayWindow.ShowImage == false)
                return;

            foreach (var line in comment.Body)
            {
                // A cheap check that skips lines with no scheme separator before running URL
                // extraction.
                if (line.IndexOf("://", StringComparison.Ordinal) < 0)
                    continue;

                var urls = NetUtility.FindUrl(line);
                foreach (var str_url in urls)
                {
                    Uri url;
                    if (Uri.TryCreate(str_url, UriKind.Absolute, out url) == false)
                        continue;

                    // A URL already held in the 30-minute cache is skipped, so a repeated link is
                    // fetched only once in that window.
                    if (urlcache.Add(url.ToString()) == false)
                        continue;

                    // The extension is lower-cased, so a name like photo.JPG matches ".jpg".
                    var ext = Path.GetExtension(ImageFileManager.ExtractFileNameFromUrl(url)).ToLower();
                    switch (ext)
                    {
                        case ".jpeg":
                        case ".jpg":
                        case ".png":
                        case ".gif":
                        case ".bmp":
                        case ".tif":
                            {
                                var contents = manager.Service.ExtractCommentContents(articleKey, comment);
                                var message = new Message(articleKey, contents);
							
                                Program.Preferences.NgSettings.ProcessMessage(LiveChatMode.Overlay, ref message);
                                // If the NG settings drop the message, the method returns and
                                // skips any remaining URLs in the comment.
                                if (message == null) return;

                                DownloadManager.DownloadDataAsync(url, this, PreprocessImageUrl, ProcessImageData, new DownloadArg { ArticleKey = articleKey, AuthorHash = contents.Hash });
                            }
                            break;
                    }
                }
            }
        }

        private class DownloadArg
        {
            public ArticleKey ArticleKey;
            public string AuthorHash;
        }

        /// <summary>
        /// The return value decides whether DownloadManager fetches the URL. It is false when the
        /// server is down, or when the image is already stored and was served from disk. It is true
        /// when a fetch is still needed.
        /// </summary>
        private bool PreprocessImageUrl(Uri url, object userInfo, bool serverDown)
        {
            if (serverDown)
                return false;

            var arg = (DownloadArg)userInfo;
            var article = Service.SearchArticle(arg.ArticleKey);

            // When display is off, a fetch is only worth it for saving.
            if (Program.Preferences.OverlayWindow.ShowImage == false)
                return Program.Preferences.SaveImage;

            var target = ImageFileManager.GetStoreFilePath(manager.Board, article, ImageFileManager.ExtractFileNameFromUrl(url));
            // No stored copy exists, so the image must be downloaded.
            if (File.Exists(target) == false)
                return true;

            try
            {
                var content = File.ReadAllBytes(target);

                if (ngfiles.IsMatch(content) != null)
                    return false;

                // A stored file that fails to read or decode lands in the catch block, and the
                // method returns true so the URL is downloaded again.
                var image = new Bitmap(new MemoryStream(content));

                ReceiveImage(image, content, url, arg.AuthorHash);
                return false;
            }
            catch (Exception)
            { }

            return true;
        }


        private void ProcessImageData(Uri url, object userInfo, HttpWebResponse response, byte[] data, Exception error)
        {
            // Failed or empty downloads leave data null or empty and are ignored, whatever the
            // error is.
            if (data == null || data.Length == 0)
                return;

            var arg = (DownloadArg)userInfo;
            var article = Service.SearchArticle(arg.ArticleKey);

            if (ngfiles.IsMatch(data) != null)
            {
                Interlocked.Increment(ref ngDetectCount);
                return;
            }

            Bitmap image;
            try
            {
                // Saving happens before the ShowImage check, so images are stored even when
                // display is turned off.
                image = new Bitmap(new MemoryStream(data, false));

                if (Program.Preferences.SaveImage)
                {
                    var filename = ImageFileManager.ExtractFileNameFromUrl(url);
                    ImageFileManager.Save(manager.Board, article, filename, data);
                }
            }
            catch (IOException)
            {
                // An IOException shows the error placeholder image. An ArgumentException, which
                // the Bitmap constructor raises for data it cannot decode, drops the image
                // instead.
                image = Resources.Error;
            }
            catch (ArgumentException)
            {
                return;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                return;
            }

            if (Program.Preferences.OverlayWindow.ShowImage == false)
                return;

            ReceiveImage(image, data, url, arg.AuthorHash);
        }

        private void ReceiveImage(Bitmap image, byte[] data, Uri url, string authorHash)
        {
            if (Program.Preferences.OverlayWindow.UseFloatingImageView)
            {
                this.viewer.ViewImage(image, data, url, authorHash);
            }
            else
            {
                // Images for the overlay wait here until LayoutSelf finds no texture in use.
                images.Enqueue(image);
            }
        }

        protected override void BindSurface(Device device, Canvas canvas, Surface surface)
        {
            // The texture belongs to the previous surface. Once it is released, the next layout
            // takes the next queued image.
            Utility.DisposeIfNotNull(cachedtex);
            cachedtex = null;
            base.BindSurface(device, canvas, surface);
        }

        protected override bool LayoutSelf(DrawContext context)
        {
            if (cachedtex == null)
            {
                Bitmap image;
                if (this.images.TryDequeue(out image))
                {
                    // Only one image is shown at a time. A new one is taken only after Draw
                    // releases the texture when its time runs out.
                    UpdateCachingImage(context, image);
                }
                else if (t0 >= 0)
                {
                    // With no image but the caption still pending, a 640×24 box is sized for the
                    // caption text.
                    this.imagesize.Width = 640;
                    this.imagesize.Height = 24;
                }
                else
                {
                    return true;
                }
            }

            var wsrc = Math.Min(this.imagesize.Width, Parent.Width);
            var hsrc = Math.Min(this.imagesize.Height, Parent.Height);
            if (wsrc <= 0 || hsrc <= 0)
                return true;

            // Scales down only. For example, a 480×360 image in a 400×300 parent gives a ratio of
            // about 0.833 and a size of 400×300.
            var ratio = Math.Min((float)wsrc / this.imagesize.Width, hsrc / (float)this.imagesize.Height);

            SizeTo((float)(int)(this.imagesize.Width * ratio), (float)(int)(this.imagesize.Height * ratio));

            var dest = Program.Preferences.OverlayWindow.ImageAlignment.GetLocation(Parent.Size, Size);
            MoveTo(dest.X, dest.Y);

            return true;
        }

        protected override void Draw(DrawContext context)
        {
            if (Program.Preferences.OverlayWindow.ShowImage == false)
                return;

            if (cachedtex != null)
            {
                var progress = this.GetProgress(context.Time);
                // Once the fade has run out, the texture is released so the next layout can take
                // another queued image.
                if (progress <= 0f)
                {
                    Utility.DisposeIfNotNull(cachedtex);
                    cachedtex = null;
                }
                else
                {
                    var alpha = GetImageAlpha(context, progress);
                    context.Context.DrawImage(cachedtex, ContentBox,
                        0, 0, this.imagesize.Width, this.imagesize.Height,
                        GraphicsUnit.Pixel, alpha);
                }
            }

            // The first frame starts the caption clock. After three seconds of counter time, t0
            // becomes −1 and the caption is no longer drawn.
            if (t0 == 0)
                t0 = context.Time;

            if (t0 > 0)
            {
                if (context.Time - t0 < Kernel32.PerformanceFrequency * 3)
                {
                    var caption = string.Format("《 {0}件のNG画像レコードが有効 》", NgFilesDatabase.RecordCount);
                    var tf = context.Device.Toolkit.MessageFont;
                    var fore = context.Surface.Toolkit.WhiteBrush;
                    var edge = context.Surface.Toolkit.BlackBrush;

                    context.Context.DrawEdgedText(caption, tf, fore, edge, 16, (Height - tf.Height) / 2f, 1.5f);
                }
                else
                {
                    t0 = -1;
                }
            }
        }

        private float GetProgress(long time)
        {
            var imgtime = this.CalculateImageViewTime();
            var endtime = this.imagetime + imgtime;
            // Returns the fraction of display time left, never below 0. For example, with a
            // 4-second span and 1 second passed it returns 0.75. The span is recalculated on each
            // call from the current queue length.
            return (float)Math.Max(0, (endtime - time) / (double)imgtime);
        }

        private static float GetImageAlpha(DrawContext context, float progress)
        {
            if (context.Alpha == false)
                return 1f;
            else
                return ImageView.GetImageAlpha(progress);
        }

        private void UpdateCachingImage(DrawContext context, Image img)
        {
            var maxw = CACHING_IMAGE_SIZE;
            var maxh = CACHING_IMAGE_SIZE;
            var neww = img.Width;
            var newh = img.Height;
            // Fits the image inside 480×480. For example, 1200×800 becomes 480×320, and 300×900
            // becomes 160×480.
            if (neww > maxw)
            {
                newh = newh * maxw / neww;
                neww = maxw;
            }

            if (newh > maxh)
            {
                neww = neww * maxh / newh;
                newh = maxh;
            }

            using (var g2 = Graphics.FromImage(cachedimg))
            {
                // Clears to fully transparent so leftovers from a larger earlier image do not show
                // through.
                g2.Clear(Color.FromArgb(0));
                g2.DrawImage(img, new Rectangle(0, 0, neww, newh));
            }

            if (context.Alpha == false)
            {
                // Without alpha blending, one pixel in four is made transparent, starting at x=0
                // on even rows and x=2 on odd rows, which produces a screen-door see-through
                // pattern.
                for (var y = 0; y < newh; y++)
                {
                    for (var x = ((y * 2) % 4); x < neww; x += 4)
                    {
                        this.cachedimg.SetPixel(x, y, Color.FromArgb(0, Color.Black));
                    }
                }
            }

            Utility.DisposeIfNotNull(cachedtex);
            cachedtex = context.Surface.CreateTexture(this.cachedimg);
            imagesize = new Size(neww, newh);
            imagetime = context.Time;
        }

        private long CalculateImageViewTime()
        {
            // The queue length is passed to ImageView, and the seconds it returns are converted to
            // counter counts.
            var seconds = ImageView.CalculateImageViewTime(this.images.Count);
            return (long)(Kernel32.PerformanceFrequency * seconds);
        }
    }
}
