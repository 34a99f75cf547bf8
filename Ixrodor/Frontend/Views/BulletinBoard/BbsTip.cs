/*
 * A borderless popup placed just up and to the left of the cursor. On Load it lists the given
 * comments in a BbsControl, sizes itself to the rendered document, and moves back inside the
 * screen's working area. Its Font override passes the font on to the control.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Ixrodor.Providers;

namespace Ixrodor.Frontend.Views.BulletinBoard
{
  /// <summary>
  /// アンカー (>>N) の指すレスを、そのボードの BbsControl に並べて見せるポップアップです
  /// (BrowseView.BbsTip の、この BbsControl 版)。
  /// </summary>
  public class BbsTip : Form
  {
    private readonly BbsCommentInfo[] comments;
    private readonly BbsControl browser = new BbsControl();

    public BbsTip(Board board, ArticleKey articleKey, BbsCommentInfo[] comments)
    {
      this.comments = comments;
      this.browser.ContextBoard = board;
      this.browser.Dock = DockStyle.Fill;
      this.browser.AutoScroll = false;
      this.Controls.Add(this.browser);
      this.FormBorderStyle = FormBorderStyle.None;
      this.ShowInTaskbar = false;
      this.StartPosition = FormStartPosition.Manual;
      this.MinimumSize = new Size(80, 40);
      this.MaximumSize = new Size(800, 800);
      // The top-left corner is 12 pixels above and to the left of the cursor, so the cursor starts
      // inside the popup.
      this.Location = Cursor.Position + new Size(-12, -12);
      this.browser.BackgroundColor = SystemColors.Info;
      this.Load += this.BbsTip_Load;
    }

    public override Font Font
    {
      get { return base.Font; }
      // The font is also set on the control, so the listed comments use the font given to the
      // form.
      set { base.Font = value; this.browser.Font = value; }
    }

    private void BbsTip_Load(object sender, EventArgs e)
    {
      foreach (var comment in this.comments)
        this.browser.AppendMessage(comment, SystemColors.WindowText);

      // 文書の大きさに合わせてから、画面の作業領域に収める。
      this.Size = this.browser.Document.Body.ScrollRectangle.Size;
      var area = Screen.FromRectangle(this.Bounds).WorkingArea;
      var rc = this.Bounds;
      // Each axis is clamped. For a 1920-wide area, width 400 and X 1700: Min(1700, 1520) = 1520,
      // then Max(0, 1520) = 1520. A popup wider than the area is placed at area.X.
      rc.X = Math.Max(area.X, Math.Min(rc.X, area.Right - rc.Width));
      rc.Y = Math.Max(area.Y, Math.Min(rc.Y, area.Bottom - rc.Height));
      this.Bounds = rc;
    }
  }
}
