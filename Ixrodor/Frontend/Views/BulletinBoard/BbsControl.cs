/*
 * Displays the comments of a thread in a WebBrowser control, grouped into section divs, and eases
 * the view toward the bottom. Linked images are fetched in the background and shown as thumbnails.
 * AppendMessage renders each comment into the last section, getBodyHtml and getLineHtml turn URLs
 * and anchors into markup, and integrateHtmlElements attaches hover handlers and queues images
 * with DownloadManager. PreprocessImageUrl either serves a cached file or lets the download run,
 * PostprocessImageUrl hands the bytes to ProcessImageData on the control's thread, and the image's
 * border colour marks each stage. Thumbnails are temporary PNG files listed in temporaryImageFiles
 * and deleted when the control is disposed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using Ixrodor.Frontend.Configuration.Settings;
using Ixrodor.Providers;

namespace Ixrodor.Frontend.Views.BulletinBoard
{
  #region Subclass BbsControl
  public class BbsControl : WebBrowser
  {
    /// <summary>
    /// Raised with null event arguments when a scroll did not come from SetScrollTop.
    /// </summary>
    public event MouseEventHandler MouseWheel;
    /// <summary>
    /// Raised when queue or download counts or image states change; exceptions from handlers are
    /// swallowed.
    /// </summary>
    public event EventHandler DownloadCountChanged;
    /// <summary>
    /// Raised after a double click on a reply element whose article and comment are both found.
    /// </summary>
    public event CommentHandler<Article> CommentDoubleClicked;

    /// <summary>
    /// At most one popup exists at a time: anchor_MouseOver replaces it, and any mouse move closes
    /// it.
    /// </summary>
    private BbsTip tooltip;
    /// <summary>
    /// Replies currently shown across all sections; trimming starts at 1200.
    /// </summary>
    private int count = 0;
    /// <summary>
    /// Last hue in degrees used by colourful mode.
    /// </summary>
    private int hue;
    private int? programmedScrollTop;
    private double velocity = 0;

    /// <summary>
    /// The reply highlighted by the last double click and its style before highlighting; both are
    /// restored on the next double click.
    /// </summary>
    private HtmlElement lastDblClickedElement = null;
    private string lastDblClickedElementStyle = null;

    public BbsControl()
    {
      this.InitializeComponent();

      // Gives the control an empty document into which the template is written, with its class
      // styles and a first, empty section div.
      this.DocumentText = string.Empty;
      this.Document.Write(@"<html lang='ja'>
<head>
<style type='text/css'>
A.point { font-family:'ＭＳ Ｐゴシック'; }
.num { color: blue; font-weight: bold; }
.auth { color: forestgreen; }
.repl { color: gray; }
.trip { color: forestgreen; }
.mail { color: lightgray; }
.hash { color: black; }
A.hash { text-decoration:none; border:none; }
A.hash:hover { text-decoration:underline; cursor:pointer; }
.msg { line-height: 1.125em; }
.attr { font-size: 60%; }
</style>
</head>
<body style='margin:0; padding:10px;'>
<div></div>
</body>
</html>");

      this.Document.Click += new HtmlElementEventHandler(Document_Click);
      this.Document.MouseMove += new HtmlElementEventHandler(Document_MouseMove);
      this.Document.Window.Scroll += new HtmlElementEventHandler(Window_Scroll);
      // Double clicks are taken through AttachEventHandler on the document's ondblclick event.
      this.Document.AttachEventHandler("ondblclick", Document_DblClick);

      // The VisibleChanged hook finds the owning form once the control has been placed on one.
      this.VisibleChanged += new EventHandler(BbsControl_VisibleChanged);
      this.Disposed += new EventHandler(BbsControl_Disposed);
    }

    /// <summary>
    /// A COMException from setting the drop flag is ignored, and creation carries on.
    /// </summary>
    protected override void OnCreateControl()
    {
      base.OnCreateControl();
      try
      {
        this.AllowWebBrowserDrop = false;
      }
      catch (COMException)
      {
        // 何もしない
      }
    }

    /// <summary>
    /// Walks up from element, including element itself, to the nearest node with class "reply";
    /// returns null if there is none.
    /// </summary>
    private static HtmlElement FindReplyElement(HtmlElement element)
    {
      if (element == null) throw new ArgumentNullException();
      while (element != null && element.GetAttribute("class") != "reply")
        element = element.Parent;
      return element;
    }

    private void Document_DblClick(object sender, EventArgs e)
    {
      if (this.CommentDoubleClicked == null)
        return;

      // The previously highlighted reply is restored before the new one is examined, so at most
      // one stays highlighted.
      if (this.lastDblClickedElement != null)
      {
        this.lastDblClickedElement.Style = this.lastDblClickedElementStyle;
        this.lastDblClickedElement = null;
        this.lastDblClickedElementStyle = null;
      }

      // The mouse position is converted to client coordinates to find the element under the
      // pointer.
      var element = this.Document.GetElementFromPoint(this.PointToClient(Control.MousePosition));
      element = FindReplyElement(element);
      if (element != null && !string.IsNullOrEmpty(element.Id))
      {
        // Reply ids have the form "<article key>_<number>" and are set in AppendMessage. Splitting
        // at the last underscore keeps keys that contain underscores: "a_b_12" gives "a_b" and 12.
        var i = element.Id.LastIndexOf('_');
        if (i > 0)
        {
          var name = element.Id.Substring(0, i);
          var num = int.Parse(element.Id.Substring(i + 1));
          var article = Service.SearchArticle(ArticleKey.Parse(name));
          if (article != null)
          {
            var comment = article.FindComment(num);
            if (comment != null)
            {
              // The highlight and the event happen only when both the article and the comment
              // resolve.
              this.lastDblClickedElement = element;
              this.lastDblClickedElementStyle = element.Style;
              element.Style += "; background-color:#f8f4ff";
              this.CommentDoubleClicked(article, comment);
            }
          }
        }
      }
    }

    private void BbsControl_VisibleChanged(object sender, EventArgs e)
    {
      var form = this.FindForm();
      if (form != null)
      {
        // Unsubscribes at once, so the form events are hooked only the first time a form is found.
        this.VisibleChanged -= new EventHandler(BbsControl_VisibleChanged);

        this.imageTip.Owner = form;
        form.FormClosing += new FormClosingEventHandler(BbsControl_FormClosing);
        form.FormClosed += new FormClosedEventHandler(form_FormClosed);
      }
    }

    /// <summary>
    /// Hides both popups while the form closes; they are closed once it has closed.
    /// </summary>
    private void BbsControl_FormClosing(object sender, FormClosingEventArgs e)
    {
      if (this.imageTip != null && !this.imageTip.IsDisposed)
        this.imageTip.Hide();
      if (this.tooltip != null && !this.tooltip.IsDisposed)
        this.tooltip.Hide();
    }

    private void form_FormClosed(object sender, FormClosedEventArgs e)
    {
      if (this.imageTip != null && !this.imageTip.IsDisposed)
        this.imageTip.Close();
      if (this.tooltip != null && !this.tooltip.IsDisposed)
        this.tooltip.Close();
    }

    /// <summary>
    /// Disposes the tips, calls DownloadManager.CancelAsync with this control, and deletes the
    /// thumbnail files.
    /// </summary>
    private void BbsControl_Disposed(object sender, EventArgs e)
    {
      if (this.imageTip != null && !this.imageTip.IsDisposed)
        this.imageTip.Dispose();
      if (this.tooltip != null && !this.tooltip.IsDisposed)
        this.tooltip.Dispose();

      DownloadManager.CancelAsync(this);

      // Deletion runs on its own thread at below-normal priority. As a foreground thread it keeps
      // the process alive until it finishes. Files that raise IOException are left in place.
      new Thread(delegate (object list)
      {
        Thread.CurrentThread.Priority = ThreadPriority.BelowNormal;
        Thread.CurrentThread.IsBackground = false;
        foreach (var file in this.temporaryImageFiles.Flush())
        {
          try
          {
            File.Delete(file);
          }
          catch (IOException)
          {
            // 何もしない
          }
        }
      }).Start();
    }

    protected override void OnNavigating(WebBrowserNavigatingEventArgs e)
    {
      base.OnNavigating(e);
      if (e.Cancel) return;

      // http and https links are opened by the shell instead of in the control; other schemes go
      // on normally.
      var s = e.Url.Scheme.ToLowerInvariant();
      if (s == "http" || s == "https")
      {
        e.Cancel = true;
        System.Diagnostics.Process.Start(e.Url.ToString());
      }
    }

    protected override void OnGotFocus(EventArgs e)
    {
      base.OnGotFocus(e);
      // Passes focus on to the hosted document.
      this.Document.Focus();
    }

    private void SetScrollTop(int value)
    {
      // Recorded before the assignment, so Window_Scroll can match the scroll event it raises.
      this.programmedScrollTop = value;
      this.Document.Body.ScrollTop = value;
    }

    private void Window_Scroll(object sender, HtmlElementEventArgs e)
    {
      // A scroll that lands on the recorded position came from SetScrollTop and is only consumed.
      // Any other scroll is treated as the user's and raises MouseWheel with null arguments.
      if (this.programmedScrollTop.HasValue && this.Document.Body.ScrollTop == this.programmedScrollTop.Value)
      {
        this.programmedScrollTop = null;
      }
      else
      {
        this.programmedScrollTop = null;
        if (this.MouseWheel != null)
        {
          this.MouseWheel(sender, null);
        }
      }
    }

    private void Document_Click(object sender, HtmlElementEventArgs e)
    {
      // Any click in the document hides the image preview.
      this.imageTip.Hide();
    }

    private void Document_MouseMove(object sender, HtmlElementEventArgs e)
    {
      if (this.tooltip != null)
      {
        this.tooltip.Close();
        this.tooltip = null;
      }
    }

    /// <summary>
    /// Board used when storing images and for tooltips; it is read when each comment is appended or
    /// hovered.
    /// </summary>
    public Board ContextBoard { get; set; }

    /// <summary>
    /// Enabling resets velocity, so scrolling starts slowly.
    /// </summary>
    public bool AutoScroll
    {
      get
      {
        return this.scroller.Enabled;
      }
      set
      {
        if (value) this.velocity = 0;
        this.scroller.Enabled = value;
      }
    }

    public override Font Font
    {
      get
      {
        return base.Font;
      }
      set
      {
        base.Font = value;
        // Declarations are appended to the body style, so a later font set overrides an earlier
        // one while the old text stays.
        this.Document.Body.Style += string.Format("; font-family:'{0}'; font-size:{1}pt",
          this.Font.FontFamily.Name, this.Font.SizeInPoints);
      }
    }

    /// <summary>
    /// Write-only. It also sets padding to 0, replacing the 10px from the template.
    /// </summary>
    public Color BackgroundColor
    {
      set
      {
        this.Document.Body.Style += string.Format("; padding:0; background-color:#{0}",
          value.ToRgbHex());
      }
    }

    #region Image Download Support

    #region Class ImageDownloadArg
    /// <summary>
    /// Carries one image request from integrateHtmlElements through the pre- and post-download
    /// callbacks into ProcessImageData.
    /// </summary>
    private class ImageDownloadArg
    {
      public Uri Url;
      public Board Board;
      public Article Article;
      public HtmlElement Element;
      public string CachedFilePath;
      public string ThumbnailFilePath;
      /// <summary>
      /// Downloaded bytes and any download error, filled in by PostprocessImageUrl.
      /// </summary>
      public byte[] Data;
      public Exception Exception;
    }

    private delegate void ImageDownloadHandler(ImageDownloadArg arg);
    #endregion // Class ImageDownloadArg

    /// <summary>
    /// Paths of temporary thumbnail files. GenerateThumbnailImageFile adds to it, and the queue is
    /// drained on disposal.
    /// </summary>
    private readonly ConcurrentQueue<string> temporaryImageFiles = new ConcurrentQueue<string>();
    /// <summary>
    /// Preview window shown when hovering an image; its owner is set once a form is found.
    /// </summary>
    private readonly ImageTip imageTip = new ImageTip();

    private readonly Random rnd = new Random();
    /// <summary>
    /// Checked against downloaded bytes; a match stops the image from being shown.
    /// </summary>
    private readonly OverlayGdi.Visualets.NgFilesDatabase ngfiles = new OverlayGdi.Visualets.NgFilesDatabase();

    /// <summary>
    /// Requests accepted by DownloadManager that have not yet reached PreprocessImageUrl; changed
    /// only through Interlocked.
    /// </summary>
    private int queueLength = 0;
    public int QueueLength
    {
      get
      {
        return this.queueLength;
      }
    }

    /// <summary>
    /// Downloads approved by PreprocessImageUrl that have not yet reached PostprocessImageUrl.
    /// </summary>
    private int downloadCount = 0;
    public int DownloadCount
    {
      get
      {
        return this.downloadCount;
      }
    }

    private void FireDownloadStatusChanged()
    {
      if (this.DownloadCountChanged != null)
      {
        try
        {
          this.DownloadCountChanged(this, null);
        }
        catch
        {
          // 何もしない。
        }
      }
    }

    /// <summary>
    /// Local copy of the display options. Configure imports into it, and SimpleMode, ShowImage and
    /// ImageHeightInPixel read and write it.
    /// </summary>
    private readonly BrowserSettings settings = new BrowserSettings();

    public bool SimpleMode
    {
      get
      {
        return this.settings.SimpleMode;
      }
      set
      {
        this.settings.SimpleMode = value;
      }
    }

    public bool ShowImage
    {
      get
      {
        return this.settings.ShowImage;
      }
      set
      {
        this.settings.ShowImage = value;
      }
    }

    public int ImageHeightInPixel
    {
      get
      {
        return this.settings.ImageHeightInPixel;
      }
      set
      {
        this.settings.ImageHeightInPixel = value;
      }
    }

    private void scroller_Tick(object sender, EventArgs e)
    {
      if (this.tooltip != null) return;

      // Seconds per tick: 0.02 at the 20 ms interval.
      double sec = this.scroller.Interval / 1000.0;

      var window = this.Document.Window;
      var body = this.Document.Body;

      int top = body.ScrollTop;
      int bottom = body.ScrollRectangle.Height - body.ClientRectangle.Height;
      int remain = bottom - top;

      if (remain > 0)
      {
        // The target speed is 48 px/s per remaining pixel. 50 px left gives 2400, and from 0 one
        // tick raises velocity to 2400 × 0.02 = 48.
        int goal = Math.Max(1, remain * 48);

        if (goal > this.velocity)
          this.velocity += (goal - this.velocity) * sec;
        else
          this.velocity = goal;

        // Each tick moves at least 1 px and never past the bottom. 48 × 0.02 = 0.96 is raised to
        // the 1 px minimum, and fractional steps are truncated by the int cast.
        top = (int)Math.Min(bottom, top + Math.Max(1, velocity * sec));

        this.SetScrollTop(top);

        // IE が test.2ch.net でスクロールが詰まるのでダミーで高さを再設定。
        if (top == bottom)
        {
          this.Height--;
          this.Height++;
          this.Invalidate(true);
          this.Update();
        }
      }
    }

    public void Configure(BrowserSettings settings, Font defaultFont)
    {
      this.settings.Import(settings);
      this.Font = this.settings.Font.CreateFont(defaultFont);
    }

    /// <summary>
    /// Reply divs sit two levels down: body, then the section divs, then the replies.
    /// </summary>
    private IEnumerable<HtmlElement> EnumMessageElements()
    {
      return
        from div in this.Document.Body.Children.Cast<HtmlElement>()
        from e in div.Children.Cast<HtmlElement>()
        where e.TagName == "DIV" && e.GetAttribute("class") == "reply"
        select e;
    }

    /// <summary>
    /// Sections are left in place; only the replies are removed and the counter reset.
    /// </summary>
    public void ClearAllMessages()
    {
      foreach (var e in this.EnumMessageElements())
      {
        e.OuterHtml = "";
      }
      this.count = 0;
    }

    private HtmlElement CurrentSection
    {
      get
      {
        // The last child of the body. The template starts with one empty div, so a section exists
        // before any call to AppendSection.
        return this.Document.Body.Children[this.Document.Body.Children.Count - 1];
      }
    }

    /// <summary>
    /// Starts a new section. prev is the section that was current, and next is the new one that
    /// later comments go into.
    /// </summary>
    public void AppendSection(out HtmlElement next, out HtmlElement prev)
    {
      prev = this.CurrentSection;
      next = this.Document.CreateElement("DIV");
      this.Document.Body.AppendChild(next);
    }

    private static HtmlElementEventHandler imageTagClickHandler = new HtmlElementEventHandler(PerformImageTagClick);

    /// <summary>
    /// In the colourful mode each comment takes the next hue, 30 to 329 degrees on from the last.
    /// </summary>
    public HtmlElement AppendMessage(BbsCommentInfo msg, bool colorful)
    {
      if (!colorful)
      {
        return AppendMessage(msg, SystemColors.WindowText);
      }
      var hsi = Color.DarkBlue.ToHsiColor();
      // For example, hue 350 with a random 100 gives (350 + 30 + 100) % 360 = 120. Saturation and
      // intensity come from DarkBlue.
      this.hue = (this.hue + 30 + this.rnd.Next(0, 300)) % 360;
      hsi.H = this.hue;
      return AppendMessage(msg, hsi.ToRgbColor());
    }

    public HtmlElement AppendMessage(BbsCommentInfo msg, Color foreground)
    {
      var article = Service.SearchArticle(msg.ArticleKey);
      // If the article is not known, nothing is appended and null is returned.
      if (article == null)
      {
        return null;
      }

      // Simple mode renders header and body as spans, so they share a line.
      var className = this.settings.SimpleMode ? "span" : "div";

      HtmlElement div = this.Document.CreateElement(className);
      div.SetAttribute("class", "attr");

      var sb = new StringBuilder();
      if (!this.SimpleMode)
      {
        div.Style = "color:gray; font-size:10pt; margin:3px 0px; clear:both;";

        sb.AppendFormat("<span class='num' style='margin-right:4px'>{0}</span>", msg.Number);

        sb.Append(" ");

        sb.AppendFormat("<span class='auth'>{0}</span>", HttpUtility.HtmlEncode(msg.Author));

        if (!string.IsNullOrEmpty(msg.Repl))
        {
          sb.AppendFormat(" <span class='repl'>{0}</span>", HttpUtility.HtmlEncode(msg.Repl));
        }

        if (!string.IsNullOrEmpty(msg.Trip))
        {
          sb.AppendFormat(" <span class='trip'>{0}</span>", HttpUtility.HtmlEncode(msg.Trip));
        }

        sb.Append(" ");

        sb.AppendFormat("<span class='mail'>[{0}]</span>", HttpUtility.HtmlEncode(msg.Mail));

        if (msg.Time.HasValue)
        {
          var time = msg.Time.Value.ToLocalTime();

          var format = "yyyy/MM/dd HH:mm:ss.ff";

          // Within six hours either side of Chronos.Now, only the time of day is shown.
          var diffHours = Math.Abs((time - Chronos.Now).TotalHours);
          if (diffHours <= 6.0)
            format = "H:mm:ss.ff";

          sb.AppendFormat(" <span class='date'>{0}</span>", time.ToInvariantString(format));
        }

        if (!string.IsNullOrEmpty(msg.Hash))
        {
          // onclick returns false so the '#' link does not navigate; the click is handled in
          // HashElement_Click.
          sb.AppendFormat(" <a class='hash' href='#' onclick='return false;'>{0}</a>", HttpUtility.HtmlEncode(msg.Hash));
        }

        if (msg.Type.FromPeerNetwork())
        {
          sb.AppendFormat(" <span class='attr'>({0})</span>", HttpUtility.HtmlEncode("P2P"));
        }
      }
      else
      {
        div.Style = "margin-right:0.7em; clear:both;";
        sb.AppendFormat("<span class='num' style='font-family:monospace; font-weight:normal;'>{0}</span>",
          msg.Number.ToString().PadLeft(3).Replace(" ", "&nbsp;")
        );
      }

      div.InnerHtml = sb.ToString();

      // In full mode the hash link is the header's only anchor, so LastOrDefault finds it. It is
      // null in simple mode or when there is no hash.
      var aElems = div.GetElementsByTagName("a").Cast<HtmlElement>();
      var hashElem = aElems.LastOrDefault();
      if (hashElem != null)
      {
        hashElem.Click += new HtmlElementEventHandler(this.HashElement_Click);
      }

      var body = this.Document.CreateElement(className);
      body.SetAttribute("class", "msg");
      body.Style = "line-height:1.125em; color:#" + foreground.ToRgbHex();

      var isAsciiArt = BbsUtility.IsAsciiArt(msg.Body);
      if (isAsciiArt)
      {
        // Art keeps its line breaks inside a pre with a fixed font. Other text joins lines with
        // <br>, or with a space in simple mode.
        body.Name = "div";
        var prefix = "<pre style='font-family:\"ＭＳ Ｐゴシック\"; font-size:12pt; line-height:18px; margin:0; padding:0;'>";
        body.InnerHtml = getBodyHtml(msg.Body, article, Environment.NewLine, !this.SimpleMode, prefix, "</pre>");
      }
      else
      {
        body.InnerHtml = getBodyHtml(msg.Body, article, this.SimpleMode ? " " : "<br>", !this.SimpleMode, null, null);
      }
      // Must follow the InnerHtml assignment, because it walks the parsed children and may start
      // image downloads.
      integrateHtmlElements(this.ContextBoard, article, body, msg.Number);

      var outer = this.Document.CreateElement("div");
      // Document_DblClick parses this id back into an article key and a number.
      outer.Id = msg.ArticleKey.ToString() + "_" + msg.Number.ToString();
      outer.SetAttribute("class", "reply");
      if (this.SimpleMode)
      {
        outer.Style = "margin:1px 0px; padding-top:2px; border-top: 1px lightgray solid;";
        // A hanging indent aligns wrapped lines after the padded number; art is not indented.
        if (!isAsciiArt) outer.Style += "; padding-left:2.55em; text-indent:-2.55em";
      }
      // Mine takes precedence over Cite.
      if (msg.Mine) outer.Style += "; border: solid red 3px;";
      else if (msg.Cite) outer.Style += "; border: double red 3px;";

      outer.AppendChild(div);
      outer.AppendChild(body);

      this.count++;
      this.CurrentSection.AppendChild(outer);

      // ページが長くて重い時対策
      if (this.count >= 1200)
      {
        // At 1200 replies the loop collects the oldest 200. The 200th stays as a marker for the
        // height, 199 are removed, and count drops to 1001.
        var list = new List<HtmlElement>();
        foreach (var e in this.EnumMessageElements())
        {
          list.Add(e);
          if (this.count - list.Count <= 1000) break;
        }
        // Height of the removed block, used to keep the view in place.
        var height = list[list.Count - 1].OffsetRectangle.Top - list[0].OffsetRectangle.Top;

        // 最後の一つはスクロールのため残しておく
        list.RemoveAt(list.Count - 1);
        foreach (var e in list)
        {
          // A section left with no replies is removed as a whole.
          if (e.Parent.Children.Count == 1) e.Parent.OuterHtml = string.Empty;
          else e.OuterHtml = string.Empty;
          this.count--;
        }

        // The scroll is pulled up by the removed height only when the view is not following the
        // bottom.
        if (!this.AutoScroll) SetScrollTop(this.Document.Body.ScrollTop - height);
      }

      return outer;
    }

    /// <summary>
    /// After confirmation, the hash is added as an NG ID with LiveChatMode.ALL. Every displayed
    /// reply whose text contains it has its body, the last child, replaced with "NG".
    /// </summary>
    private void HashElement_Click(object sender, HtmlElementEventArgs e)
    {
      var id = ((HtmlElement)sender).InnerText;
      var dlgRes = MessageBox.Show(this, id + " をNGしますか？", "NGID確認", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
      if (dlgRes == DialogResult.Yes)
      {
        Program.Preferences.NgSettings.AddNgId(id, LiveChatMode.ALL);

        // 表示済みのレスがあれば本文を NG 表示に置き換える
        foreach (var elm in EnumMessageElements())
        {
          if (elm.InnerText.Contains(id))
            elm.Children.Cast<HtmlElement>().Last().InnerHtml = "<code>NG</code>";
        }
      }
      // Cancels the link's default action.
      e.ReturnValue = false;
    }

    /// <summary>
    /// Renders an optional citation for the first line, then each line through getLineHtml.
    /// Image-only lines are followed by a space instead of newLineText.
    /// </summary>
    private string getBodyHtml(string[] lines, Article article, string newLineText, bool expandCitation, string prefix, string suffix)
    {
      var sb = new StringBuilder();
      bool appendComma = false;
      for (int i = 0; i < lines.Length; ++i)
      {
        // The first line is expanded only when, after trimming, it is exactly one anchor that
        // resolves to a single comment with a time.
        if (i == 0 && expandCitation)
        {
          var line0 = lines[i].Trim();
          var line0Matches = NichannelUtil.MatchAnchors(line0);
          if (line0Matches.Count == 1 && line0Matches[0].Length == line0.Length)
          {
            var citedComments = GetBbsCommentsInRange(article, line0Matches[0].Value);
            if (citedComments.Count() == 1)
            {
              var citedComment = citedComments.First();
              if (citedComment.Time.HasValue)
              {
                bool isAsciiArt = BbsUtility.IsAsciiArt(citedComment.Body);

                var lines2 = from line2 in citedComment.Body where line2.IsNotBlank() select HttpUtility.HtmlEncode(line2);

                // Cited art goes in a pre to keep its layout; other text goes in a div.
                if (isAsciiArt) sb.Append("<pre");
                else sb.Append("<div");
                sb.Append(" class='citation' style='");
                sb.Append("color:#898989; ");
                sb.Append("margin-top:0.2em; ");
                sb.Append("margin-bottom:0.4em; ");
                sb.Append("line-height:1.125em; ");
                sb.Append("border-left:2px solid lightgray; margin-left:2px; padding-left:0.4em; ");
                if (isAsciiArt)
                {
                  sb.Append("font-family:\"ＭＳ Ｐゴシック\"; ");
                  sb.Append("font-size:12pt; ");
                }
                else
                {
                  sb.AppendFormat("font-family:\"{0}\"; font-size:90%; ", this.Font.FontFamily.Name);
                }
                sb.Append("'>");
                // Lines are joined with newlines, which break lines only inside the pre.
                sb.Append(string.Join(Environment.NewLine, lines2));
                sb.AppendFormat(" <span style='font-size:75%'>(#{0})</span>", citedComment.Number);
                if (isAsciiArt) sb.Append("</pre>");
                else sb.Append("</div>");

                appendComma = false;

                continue;
              }
            }
          }
        }

        // The prefix opens before the first rendered line, leaving any citation outside it.
        if (prefix != null)
        {
          sb.Append(prefix);
          prefix = null;
        }

        bool imageOnly;
        var lineHtml = getLineHtml(lines[i], article.Key, out imageOnly);
        sb.Append(lineHtml);

        // An image-only line ends with a space, so consecutive images stay on one line.
        if (imageOnly)
        {
          sb.Append(" ");
          appendComma = false;
        }
        else
        {
          sb.Append(newLineText);
          appendComma = true;
        }
      }
      // Strips the separator after the last line. This is not needed when the last line was a
      // citation or image-only.
      if (appendComma)
      {
        sb.Length -= newLineText.Length;
      }

      sb.Append(suffix);

      return sb.ToString();
    }

    private string getLineHtml(string line, ArticleKey key, out bool imageOnly)
    {
      // Encoding first makes the text safe as HTML. Matched URLs are therefore entity-encoded and
      // can go straight into attributes, while Uri.TryCreate gets the decoded form.
      line = HttpUtility.HtmlEncode(line);

      StringBuilder sb = null;

      int offs = 0;
      // Each entry is { original index, original length, length change }, so the anchor pass can
      // map positions in line onto sb.
      var urlEdits = new List<int[]>();

      if (line.IndexOf("://") >= 0)
      {
        foreach (Match m in NetUtility.MatchUrl(line))
        {
          if (sb == null) sb = new StringBuilder(line);
          // Supplies a scheme when the matched text lacks one.
          var url0 = NetUtility.SupplyUrlScheme(m.Value);
          Uri uri0;
          if (Uri.TryCreate(HttpUtility.HtmlDecode(url0), UriKind.Absolute, out uri0))
          {
            // Image handling applies only when images are saved or shown; otherwise the URL
            // becomes a plain link.
            if (Program.Preferences.SaveImage || this.ShowImage)
            {
              if (ImageFileManager.HasImageFileExtension(uri0))
              {
                int height = 0;
                if (this.ShowImage) height = this.ImageHeightInPixel;

                var sb0 = new StringBuilder();
                if (height > 0) sb0.AppendFormat("<a href='{0}'>", url0);
                sb0.Append("<img kind='extImgRef'");
                sb0.AppendFormat(" height='{0}'", height);
                sb0.AppendFormat(" alt='{0}'", url0);
                sb0.Append(" style='background-color:lightgray; cursor:hand;'");
                sb0.Append(" />");
                if (height > 0) sb0.Append("</a>");

                // With a height, the URL is replaced by a linked thumbnail. With height 0, the img
                // is inserted before the URL text, which stays visible.
                if (height > 0)
                {
                  sb.Remove(m.Index + offs, m.Length);
                  sb.Insert(m.Index + offs, sb0);
                  offs += sb0.Length - m.Length;
                  urlEdits.Add(new[] { m.Index, m.Length, sb0.Length - m.Length });

                  // A line holding only the URL returns at once as image-only, skipping the anchor
                  // pass.
                  if (line.Trim().Length == m.Length)
                  {
                    imageOnly = true;
                    return sb.ToString();
                  }
                }
                else
                {
                  // The URL stays as text and gets no link. Recording sb0.Length keeps later
                  // positions right.
                  sb.Insert(m.Index + offs, sb0);
                  offs += sb0.Length;
                  urlEdits.Add(new[] { m.Index, m.Length, sb0.Length });
                  continue;
                }
              }
              else if (this.ShowImage && string.Equals(uri0.Host, "twitpic.com", StringComparison.InvariantCultureIgnoreCase))
              {
                // http://twitpic.com/5wu6g9
                // http://twitpic.com/show/thumb/5wu6g9
                var sb0 = new StringBuilder();
                sb0.AppendFormat("<a href='{0}'>", url0);
                sb0.Append("<img kind='extImgRef'");
                sb0.AppendFormat(" height='{0}'", this.ImageHeightInPixel);
                // The alt carries a thumbnail address on the same host, which
                // integrateHtmlElements sets as src directly instead of downloading it.
                sb0.AppendFormat(" alt='http://twitpic.com/show/thumb/{0}'", uri0.AbsolutePath);
                sb0.Append(" style='background-color:lightgray; cursor:hand;'");
                sb0.Append(" />");
                sb0.Append("</a>");

                sb.Remove(m.Index + offs, m.Length);
                sb.Insert(m.Index + offs, sb0);
                offs += sb0.Length - m.Length;
                urlEdits.Add(new[] { m.Index, m.Length, sb0.Length - m.Length });

                continue;
              }
            }

            string lt;
            // Link text: shortener hosts show "host:code", nico.ms shows the bare code, and any
            // other URL is shown as written. A t.co link with path "/abc" reads "t.co:abc".
            if (uri0.Host == "t.co") lt = "t.co:" + uri0.AbsolutePath.TrimStart('/');
            else if (uri0.Host == "bit.ly") lt = "bit.ly:" + uri0.AbsolutePath.TrimStart('/');
            else if (uri0.Host == "nico.ms") lt = uri0.AbsolutePath.TrimStart('/');
            else lt = uri0.OriginalString;
            var anchor0 = string.Format("<a href='{1}'>{0}</a>", HttpUtility.HtmlEncode(lt), url0);
            sb.Remove(m.Index + offs, m.Length);
            sb.Insert(m.Index + offs, anchor0);
            offs += anchor0.Length - m.Length;
            urlEdits.Add(new[] { m.Index, m.Length, anchor0.Length - m.Length });
          }
        }
      }

      // Anchors are matched on the original encoded line, so their indexes are mapped through
      // urlEdits rather than read from sb.
      offs = 0;
      foreach (Match m in NichannelUtil.MatchAnchors(line))
      {
        if (sb == null) sb = new StringBuilder(line);
        // Anchors that overlap a rewritten URL are skipped, so text inside a link is not turned
        // into another link.
        if (urlEdits.Any(u => u[0] < m.Index + m.Length && m.Index < u[0] + u[1])) continue;
        // The shift is the growth from earlier anchors plus that of URL edits starting before this
        // one. A URL at index 4 that grew by 30 moves an anchor at index 20 to 50.
        var shift = offs + urlEdits.Where(u => u[0] < m.Index).Sum(u => u[2]);

        var anchor = string.Format("<a class='point' kind='intMsgRef' href='{1}'>{0}</a>", m.Value, key);
        sb.Remove(m.Index + shift, m.Length);
        sb.Insert(m.Index + shift, anchor);
        offs += anchor.Length - m.Length;
      }

      imageOnly = false;
      return sb == null ? line : sb.ToString();
    }

    /// <summary>
    /// Recurses through all descendants. Each call fires the status event once if it queued a
    /// download.
    /// </summary>
    private void integrateHtmlElements(Board board, Article article, HtmlElement root, int ownerCommentNum)
    {
      bool progress = false;
      foreach (HtmlElement e in root.Children)
      {
        var kind = e.GetAttribute("kind");
        switch (kind)
        {
          case "intMsgRef":  // 内部リンク(レスポップアップ)の処理
            e.SetAttribute("num", ownerCommentNum.ToString());
            e.MouseOver += new HtmlElementEventHandler(this.anchor_MouseOver);
            break;

          case "extImgRef":
            // The alt holds the image URL written by getLineHtml.
            var url = new Uri(e.GetAttribute("alt"));

            // Thumbnail addresses are loaded by the browser itself; continue also skips the
            // recursion into the img.
            if (string.Equals(url.Host, "twitpic.com", StringComparison.InvariantCultureIgnoreCase) && url.AbsolutePath.Contains("/show/"))
            {
              // twitpic の thumb は直接ダウンロードし富豪的表示する

              e.SetAttribute("src", url.ToString());
              e.Style += "; background-color:lightgray; border-color:black";
              continue;
            }
            else
            {
              // それ以外の画像は通常の処理

              e.MouseOver += new HtmlElementEventHandler(this.onHtmlImgMouseOver);
              var arg = new ImageDownloadArg() { Url = url, Board = board, Article = article, Element = e };
              // A false return means DownloadManager refused the request, which is shown by a
              // black border and an alt naming the host.
              if (DownloadManager.DownloadDataAsync(url, this, PreprocessImageUrl, PostprocessImageUrl, arg))
              {
                progress = true;
                Interlocked.Increment(ref this.queueLength);
              }
              else
              {
                e.Style += "; border-color:black";
                e.SetAttribute("alt", "CANCEL: " + url.Host + " は接続できません。");
              }
            }
            break;
        }

        integrateHtmlElements(board, article, e, ownerCommentNum);
      }

      if (progress)
      {
        this.FireDownloadStatusChanged();
      }
    }

    /// <summary>
    /// Only an img directly inside an &lt;a&gt; gets the local file URL and the click handler.
    /// </summary>
    private static void SetParentAnchorTagFileUrl(HtmlElement e, string fileUrl)
    {
      if (e == null) throw new ArgumentNullException();

      HtmlElement a = e.Parent;
      if (a == null || !string.Equals(a.TagName, "A", StringComparison.OrdinalIgnoreCase))
        return;

      a.SetAttribute("href", fileUrl);
      a.Click += imageTagClickHandler;
    }

    /// <summary>
    /// Opens the anchor's href with the shell; errors are shown in a message box.
    /// </summary>
    private static void PerformImageTagClick(object sender, HtmlElementEventArgs e)
    {
      var a = sender as HtmlElement;
      if (a == null)
        return;

      var src = a.GetAttribute("href");
      if (string.IsNullOrEmpty(src))
        return;

      e.ReturnValue = true;
      try
      {
        System.Diagnostics.Process.Start(src);
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message, "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }

    private static string GetFileSchemeUrl(string filePath)
    {
      return "file:///" + filePath.Replace(Path.DirectorySeparatorChar, '/');
    }

    // サーバから読み込みを行う前の処理
    private bool PreprocessImageUrl(Uri url, object userInfo, bool serverDown)
    {
      // Runs before each download: returning false skips the download, and true lets it proceed.
      // Element updates go through Invoke so they run on the control's thread.
      Interlocked.Decrement(ref this.queueLength);
      var arg = (ImageDownloadArg)userInfo;

      // サーバが応答しない場合
      if (serverDown)
      {
        // Server down: the element gets a gray border and an alt naming the host, and no download
        // happens.
        this.Invoke(new ImageDownloadHandler(delegate (ImageDownloadArg p)
        {
          p.Element.Style += "; border-color:gray";
          p.Element.SetAttribute("alt", "SERVER DOWN: " + url.Host);
          this.FireDownloadStatusChanged();
        }), arg);
        return false;
      }

      // キャッシュ状況をチェック
      var fileName = ImageFileManager.ExtractFileNameFromUrl(arg.Url);
      // Cached copies are looked up by the file name taken from the URL, in the store for the
      // board and article.
      var path = ImageFileManager.GetStoreFilePath(arg.Board, arg.Article, fileName);

      if (File.Exists(path))
      {
        try
        {
          arg.CachedFilePath = GetFileSchemeUrl(path);
          // A cached GIF is shown from the file itself; other formats get a freshly generated
          // thumbnail.
          if (string.Equals(Path.GetExtension(fileName), ".gif", StringComparison.OrdinalIgnoreCase))
          {
            arg.ThumbnailFilePath = arg.CachedFilePath;
          }
          else
          {
            var thumbPath = this.GenerateThumbnailImageFile(path);
            arg.ThumbnailFilePath = GetFileSchemeUrl(thumbPath);
          }
          // Cache hit: green border, src set to the thumbnail, and the alt and the parent link
          // pointing to the full file.
          this.Invoke(new ImageDownloadHandler(delegate (ImageDownloadArg p)
          {
            p.Element.SetAttribute("alt", p.CachedFilePath);
            p.Element.SetAttribute("src", p.ThumbnailFilePath);
            p.Element.Style += "; background-color:#F0FFF0; border-color:forestgreen";
            SetParentAnchorTagFileUrl(p.Element, p.CachedFilePath);

            this.FireDownloadStatusChanged();
          }), arg);
          return false;
        }
        catch
        {
          // nothing to do
        }
      }

      // Reached when there is no cached file or reading it threw. The download is counted until
      // PostprocessImageUrl, and a tomato border marks it in progress.
      Interlocked.Increment(ref this.downloadCount);
      this.Invoke(new ImageDownloadHandler(delegate (ImageDownloadArg p)
      {
        p.Element.Style += "; border-color:tomato";
        this.FireDownloadStatusChanged();
      }), arg);
      return true;
    }

    private void PostprocessImageUrl(Uri url, object userInfo, HttpWebResponse response, byte[] data, Exception error)
    {
      // Decrements the count raised in PreprocessImageUrl before anything else, so the count
      // balances even if the control is gone.
      Interlocked.Decrement(ref this.downloadCount);

      var arg = (ImageDownloadArg)userInfo;
      arg.Data = data;
      arg.Exception = error;

      try
      {
        // A disposed control gets no UI update; an ObjectDisposedException from Invoke is ignored
        // for the same case.
        if (Disposing || IsDisposed)
          return;
        this.Invoke(new ImageDownloadHandler(ProcessImageData), arg);
      }
      catch (ObjectDisposedException)
      {
        // Form が閉じるなどして画像処理のために画面を更新しようとしたが失敗した場合。
        // 何もしない。
      }
    }

    /// <summary>
    /// Sets a black border for any outcome, then limegreen once an image is shown. The alt ends as
    /// the source URL, the saved file URL, or an error text.
    /// </summary>
    private void ProcessImageData(ImageDownloadArg arg)
    {
      var error = arg.Exception;
      var data = arg.Data;
      var board = arg.Board;
      var article = arg.Article;
      var element = arg.Element;
      var url = arg.Url;

      try
      {
        element.Style += "; border-color:black";

        if (error != null)
        {
          element.SetAttribute("alt", "ERROR: " + error.Message);
          return;
        }

        if (data == null || data.Length == 0)
        {
          element.SetAttribute("alt", "NoData");
          return;
        }

        // A match in the NG database puts the match in the alt, and nothing is shown.
        var m = this.ngfiles.IsMatch(data);
        if (m != null)
        {
          element.SetAttribute("alt", "NG: " + m);
          return;
        }

        var pageUrl = url.ToString();
        try
        {
          Guid fmtGuid;
          string tmpFile;
          // Decoding into an image also checks that the data is an image; a failure reaches the
          // catch below and labels the element.
          using (var img = Image.FromStream(new MemoryStream(data, true)))
          {
            fmtGuid = img.RawFormat.Guid;
            tmpFile = this.GenerateThumbnailImageFile(img);
          }

          // A null thumbnail, from a zero-sized image, leaves src unchanged.
          if (!string.IsNullOrEmpty(tmpFile))
          {
            tmpFile = GetFileSchemeUrl(tmpFile);
            var imgsrc = url.ToString();

            if (Program.Preferences.SaveImage)
            {
              var file = ImageFileManager.ExtractFileNameFromUrl(url);
              // The file extension is adjusted to the detected format before saving.
              file = ImageFileManager.SupplyProperExtension(file, fmtGuid);
              var path = ImageFileManager.GetStoreFilePath(board, article, file);

              try
              {
                File.WriteAllBytes(path, data);

                var imgfile = GetFileSchemeUrl(path);
                // After a successful save, the link, the src and the alt all point at the local
                // file.
                SetParentAnchorTagFileUrl(element, imgfile);
                imgsrc = imgfile;
                pageUrl = imgfile;
              }
              catch
              {
                pageUrl = "保存失敗: " + url.ToString();
              }
            }

            // GIFs keep their full source; other formats display the thumbnail.
            if (fmtGuid != ImageFormat.Gif.Guid) imgsrc = tmpFile;
            element.SetAttribute("src", imgsrc);
            element.Style += "; background-color:white; border-color:limegreen";
          }
        }
        catch (Exception ex)
        {
          pageUrl = "非画像データ: " + ex.Message;
        }
        // onHtmlImgMouseOver loads the alt into the preview only when it is an absolute URL or a
        // file URL, so error texts are not loaded.
        element.SetAttribute("alt", pageUrl);
      }
      catch (AccessViolationException ex)
      {
        // On an access violation, preferences are written, a message is shown and the process ends
        // with FailFast. Other exceptions are ignored.
        Program.Preferences.Write();
        MessageBox.Show(this.FindForm(), ex.Message + Environment.NewLine + Environment.NewLine +
          "エラーの影響を最小限にするため、Nicort は直ちに強制終了します。",
          "致命的エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
        Environment.FailFast(ex.Message);
      }
      catch
      {
        // 何もしない
      }
      finally
      {
        // The status event fires whatever the outcome.
        FireDownloadStatusChanged();
      }
    }

    private string GenerateThumbnailImageFile(string filePath)
    {
      using (var srcImage = Image.FromFile(filePath))
      {
        return this.GenerateThumbnailImageFile(srcImage);
      }
    }

    /// <summary>
    /// Returns the path of a PNG scaled to ImageHeightInPixel with the aspect ratio kept, or null
    /// for a zero-sized image.
    /// </summary>
    private string GenerateThumbnailImageFile(Image image)
    {
      if (image.Width == 0 || image.Height == 0)
        return null;

      var height = this.ImageHeightInPixel;
      // For example, an 800×600 image at height 120 gives ceil(120 / 600 × 800) = 160 px wide.
      var width = (int)Math.Ceiling((float)height / (float)image.Height * image.Width);

      using (var bitmap = new Bitmap(image, width, height))
      {
        using (var g = Graphics.FromImage(bitmap))
        {
          // Fills with white under any transparent areas.
          g.Clear(Color.White);
          g.DrawImage(image, 0, 0, width, height);
        }

        var dstFile = Path.GetTempFileName();
        // Queued before saving, so the file is deleted on disposal even if the save fails.
        this.temporaryImageFiles.Enqueue(dstFile);

        bitmap.Save(dstFile, ImageFormat.Png);

        return dstFile;
      }
    }

    private void onHtmlImgMouseOver(object sender, HtmlElementEventArgs e)
    {
      // The alt holds a URL or file URL once processing succeeds; otherwise it holds a status
      // text.
      var path = e.ToElement.GetAttribute("alt");
      if (Uri.IsWellFormedUriString(path, UriKind.Absolute) ||
        path.StartsWith("file:///"))
      {
        this.imageTip.LoadImage(path);
      }
    }
    #endregion // Image Download Support

    #region Anchor Element Support

    private void anchor_MouseOver(object sender, HtmlElementEventArgs e)
    {
      if (this.tooltip != null && this.tooltip.Tag == ((HtmlElement)sender))
        return;

      // The href holds the article key written by getLineHtml.
      var article = Service.SearchArticle(ArticleKey.Parse(((HtmlElement)sender).GetAttribute("href")));
      if (article == null)
        return;

      var comments = new List<BbsCommentInfo>();
      comments.AddRange(GetBbsCommentsInRange(article, ((HtmlElement)sender).InnerText));

      if (this.tooltip != null)
        this.tooltip.Close();
      this.tooltip = new BbsTip(this.ContextBoard, article.Key, comments.ToArray());

      this.tooltip.Tag = ((HtmlElement)sender);
      this.tooltip.Font = this.Font;
      this.tooltip.Show(this);
    }

    /// <summary>
    /// A range ends at lastNumber at most, the last comment received: none past it can be found.
    /// </summary>
    private static IEnumerable<int> ParseRangeExpression(string text, int lastNumber)
    {
      foreach (Match m in NichannelUtil.MatchPointings(text))
      {
        int n0 = int.Parse(m.Groups["n0"].Value);
        var range = Enumerable.Range(n0, 1);
        if (m.Groups["n1"].Success)
        {
          // For example, "3-9" with a last number of 6 yields 3 to 6, and "5-3" yields just 5. A
          // single number is not capped.
          int n1 = Math.Min(int.Parse(m.Groups["n1"].Value), lastNumber);
          if (n1 >= n0) range = Enumerable.Range(n0, n1 - n0 + 1);
        }
        foreach (var i in range) yield return i;
      }
    }

    /// <summary>
    /// Yields one item per parsed number: the stored comment's contents, or a placeholder body
    /// carrying that number.
    /// </summary>
    private static IEnumerable<BbsCommentInfo> GetBbsCommentsInRange(Article article, string rangeExpression)
    {
      foreach (var num in ParseRangeExpression(rangeExpression, article.LastCommentNumber))
      {
        var comment = article.FindComment(num);
        if (comment != null)
        {
          var content = article.Service.ExtractCommentContents(article.Key, comment);
          yield return new BbsCommentInfo(article.Key, content);
        }
        else
        {
          yield return new BbsCommentInfo(article.Key, num, new[] { "【レスを受信していないか、無効です。】" });
        }
      }
    }

    #endregion Anchor Element Support

    protected override void Dispose(bool disposing)
    {
      if (disposing && (this.components != null))
      {
        this.components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Sets up the 20 ms scroll timer and turns off navigation, script error dialogs and browser
    /// shortcuts.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.scroller = new System.Windows.Forms.Timer(this.components);
      this.SuspendLayout();
      //
      // scroller
      //
      this.scroller.Interval = 20;
      this.scroller.Tick += new System.EventHandler(this.scroller_Tick);
      //
      // BbsControl
      //
      this.AllowNavigation = false;
      this.ScriptErrorsSuppressed = true;
      this.WebBrowserShortcutsEnabled = false;
      this.ResumeLayout(false);

    }

    /// <summary>
    /// Owns the scroller timer and is disposed in Dispose.
    /// </summary>
    private IContainer components;
    private System.Windows.Forms.Timer scroller;
  }
  #endregion // Subclass BbsControl
}
