/*
 * Shows multi-line text art from incoming comments as a timed overlay image. The comment event
 * filters comments and queues their lines. LayoutSelf takes the next entry only when no texture is
 * cached, renders it once into a fixed 640x640 canvas and records the time, then scales and aligns
 * it in the parent. Draw fades the texture in and out over the configured time and disposes it
 * when the time is up, so the next layout pass picks up the following entry.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Windows.Forms;
using Ixrodor.Gfx;
using Ixrodor.Providers;
using Ixrodor.Visualite;
using Ixrodor.Frontend.Views.OverlayGdi.LiveDesigners;
using Nicort.Win32;

namespace Ixrodor.Frontend.Views.OverlayGdi.Visualets
{
  sealed class AsciiArt : Visualet
  {
    readonly DataManager manager;
    /// <summary>
    /// Filled by the comment handler and drained by LayoutSelf, one entry per displayed image; each
    /// entry is the comment body's lines.
    /// </summary>
    readonly ConcurrentQueue<string[]> asciiarts = new ConcurrentQueue<string[]>();
    readonly Bitmap backgroundImage = Properties.Resources.AsciiArtBackground;

    public AsciiArt(DataManager manager)
    {
      this.manager = manager;
      manager.OnReceiveComment += manager_OnReceiveComment;
    }

    protected override void DisposeSelf()
    {
      manager.OnReceiveComment -= manager_OnReceiveComment;
      // Passing nulls releases the text format, textures and canvas without creating new ones.
      this.BindSurface(null, null, null);
      this.backgroundImage.Dispose();
    }

    void manager_OnReceiveComment(ArticleKey articleKey, Comment comment)
    {
      if (!Program.Preferences.OverlayWindow.ShowAsciiArt)
        return;
      if (!comment.Type.IsWritten())
        return;
      this.ProcessComment(articleKey, comment);
    }

    void ProcessComment(ArticleKey articleKey, Comment comment)
    {
      // Body is an array of lines, so only comments with more lines than MaxNumberOfLines go on;
      // with a limit of 5, a 5-line comment is skipped and a 6-line one continues.
      if (comment.Body.Length <= Program.Preferences.OverlayWindow.MaxNumberOfLines)
        return;
      if (!BbsUtility.IsAsciiArt(comment.Body))
        return;

      var contents = this.manager.Service.ExtractCommentContents(articleKey, comment);
      var message = new Message(articleKey, contents);
      // ProcessMessage can set the message to null through the ref parameter; that means it was
      // filtered out and nothing is queued.
      Program.Preferences.NgSettings.ProcessMessage(LiveChatMode.Overlay, ref message);
      if (message == null)
        return;

      this.ReceiveAsciiArt(comment);
    }

    void ReceiveAsciiArt(Comment comment)
    {
      // The check runs before enqueuing, so with a limit of 3 the queue can reach 4 entries; later
      // arrivals are dropped.
      if (this.asciiarts.Count > Program.Preferences.OverlayWindow.LimitOfQueuedAsciiArt)
        return;
      this.asciiarts.Enqueue(comment.Body);
    }

    #region Interfaces

    const int CACHE_WIDTH = 640;
    const int CACHE_HEIGHT = 640;

    TextFormat aatf;

    Texture cachedbg;
    Canvas cachedimg;
    Texture cachedtex;
    Size imagesize;
    long imagetime;

    protected override void BindSurface(Device device, Canvas canvas, Surface surface)
    {
      // Everything is released and nulled first, so a rebind or an unbind leaves nothing stale;
      // cachedtex is not rebuilt, so art on screen at a rebind is dropped and the next queued one
      // follows.
      Utility.DisposeIfNotNull(this.aatf);
      Utility.DisposeIfNotNull(this.cachedbg);
      Utility.DisposeIfNotNull(this.cachedtex);
      Utility.DisposeIfNotNull(this.cachedimg);
      this.aatf = null;
      this.cachedbg = null;
      this.cachedtex = null;
      this.cachedimg = null;

      base.BindSurface(device, canvas, surface);

      if (surface != null)
      {
        this.aatf = device.CreateTextFormat("ＭＳ Ｐゴシック", FontWeight.Regular, 12.0f);
        this.cachedbg = surface.CreateTexture(this.backgroundImage);
        this.cachedimg = device.CreateCanvas(CACHE_WIDTH, CACHE_HEIGHT, false);
      }
    }

    protected override bool LayoutSelf(DrawContext context)
    {
      if (this.cachedtex == null)
      {
        string[] msg;
        if (!this.asciiarts.TryDequeue(out msg))
          return true;
        this.UpdateAsciiArtTexture(context, msg, Program.Preferences.OverlayWindow.AsciiArtBackgroundEnabled);
      }

      float maxw = Math.Min(this.imagesize.Width, this.Parent.Width);
      float maxh = Math.Min(this.imagesize.Height, this.Parent.Height);
      if (maxw <= 0 || maxh <= 0)
        return true;

      // Only scales down, keeping the aspect ratio: a 640x352 image in a 320x480 parent gives maxw
      // 320, maxh 352 and zoom min(0.5, 1) = 0.5, so 320x176.
      float zoom = Math.Min(maxw / this.imagesize.Width, maxh / this.imagesize.Height);
      this.SizeTo((int)(this.imagesize.Width * zoom), (int)(this.imagesize.Height * zoom));

      var loc = Program.Preferences.OverlayWindow.AsciiArtAlignment.GetLocation(this.Parent.Size, this.Size);
      this.MoveTo(loc.X, loc.Y);

      return true;
    }

    void UpdateAsciiArtTexture(DrawContext context, string[] msg, bool useDropShadow)
    {
      var dev = context.Device;
      var srf = context.Surface;

      int w = CACHE_WIDTH, h = CACHE_HEIGHT;
      // The background adds 32 pixels on every side, so the text area shrinks by 64 to keep the
      // padded image inside the canvas.
      if (useDropShadow)
      {
	w -= 64;
	h -= 64;
      }

      var buf = String.Join(Environment.NewLine, msg);
      var sz = LiveMessage.MeasureSize(buf, this.aatf, 1.0f);
      var ow = sz.Width;
      var oh = sz.Height;

      // Oversized text is shrunk proportionally: 800x400 with background gives w = 576, so oh =
      // 400*576/800 = 288 and ow = 576; nw and nh then become 640x352.
      if (ow > w)
      {
	oh = oh * w / ow;
	ow = w;
      }
      if (oh > h)
      {
	ow = ow * h / oh;
	oh = h;
      }

      var nw = ow;
      var nh = oh;

      using (var surface = this.cachedimg.CreateSurface(false))
      using (var canvas = surface.BeginDraw())
      {
	canvas.AsciiArtCompatible = true;
	canvas.Clear();

	if (useDropShadow)
	{
	  nw += 64;
	  nh += 64;

	  var fromRect = new Rectangle(0, 0, this.cachedbg.Width, this.cachedbg.Height);
	  var toRect = new Rectangle(0, 0, nw, nh);
	  var alpha = Program.Preferences.OverlayWindow.AsciiArtBackgroundAlpha / 100f;
	  canvas.DrawTexture(this.cachedbg, fromRect, toRect, alpha);

	  canvas.TranslateTransform(32.0f, 32.0f);
	}

	// Maps the measured size onto the fitted size, 576/800 = 0.72 on both axes in that example.
	canvas.ScaleTransform((float)ow / sz.Width, (float)oh / sz.Height);

	Ixrodor.Gfx.Brush fg, bg;
	if (Program.Preferences.OverlayWindow.AsciiArtBlackGlyph)
	{
	  fg = srf.Toolkit.BlackBrush;
	  bg = srf.Toolkit.WhiteBrush;
	}
	else
	{
	  fg = srf.Toolkit.WhiteBrush;
	  bg = srf.Toolkit.DGrayBrush;
	}

	canvas.DrawEdgedText(buf, this.aatf, fg, bg, 1.0f, 1.0f, 1.0f);
      }

      // Created from the cached canvas after the using scope has closed it; imagetime starts the
      // period that GetProgress measures.
      this.cachedtex = srf.CreateTexture(this.cachedimg);
      this.imagesize = new Size(nw, nh);
      this.imagetime = context.Time;
    }

    protected override void Draw(DrawContext context)
    {
      if (this.cachedtex == null)
	return;

      double prog = this.GetProgress(context.Time);
      if (prog <= 0)
      {
	Utility.DisposeIfNotNull(this.cachedtex);
	this.cachedtex = null;
	return;
      }

      float alpha = GetImageAlpha(context, prog);
      int w = this.imagesize.Width;
      int h = this.imagesize.Height;

      // Only the used nw x nh region of the 640x640 canvas is copied, stretched into the content
      // box set by LayoutSelf.
      context.Context.DrawImage(this.cachedtex, this.ContentBox, 0.0f, 0.0f, w, h, System.Drawing.GraphicsUnit.Pixel, alpha);
    }

    double GetProgress(long time)
    {
      // TimeToShowAsciiArt is multiplied by the counter frequency, so it counts seconds; progress
      // falls from 1 at imagetime to 0 at the end and is clamped there.
      long timeperiod = Kernel32.PerformanceFrequency * (long)Program.Preferences.OverlayWindow.TimeToShowAsciiArt;
      long timeend = this.imagetime + timeperiod;
      return Math.Max(0.0, (double)(timeend - time) / (double)timeperiod);
    }

    static float GetImageAlpha(DrawContext context, double progress)
    {
      if (!context.Alpha && !Program.Preferences.OverlayWindow.AsciiArtBackgroundEnabled)
	return 1.0f;

      // Progress counts down, so this is the first 5%: at 1.0 the radian is π and alpha 0, and at
      // 0.95 alpha reaches 1.
      if (progress >= 0.95)
      {
	double radian = Math.PI * (progress - 0.95) / 0.05;
	double cosine = 0.5 + Math.Cos(radian) / 2;
	return (float)cosine * 1.0f;
      }

      if (progress >= 0.10)
      {
	return 1.0f;
      }

      // The last 10% fades out quadratically: at 0.05 mult is 0.5, squared 0.25, alpha 0.75; at 0
      // alpha is 0.
      double mult = (progress - 0.00) / 0.10;
      mult = 1.00 - mult;
      mult *= mult;
      return (float)((1.00 - mult) * 1.00);
    }

    #endregion
  }
}
