/*
 * LoadImage is the only entry point. A failed load returns before anything is resized or shown; a
 * successful one sets the bounds and shows the popup. Clicking the picture hides the popup.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Ixrodor.Frontend.Views.BulletinBoard
{
  /// <summary>
  /// ポインタの下の画像を拡大して見せるポップアップです。LoadImage はファイルまたは URL の画像を読み込み、
  /// 480x360 に収まるように縮めてカーソルの右下に表示します。
  /// </summary>
  public class ImageTip : Form
  {
    private readonly PictureBox picture = new PictureBox();

    public ImageTip()
    {
      this.FormBorderStyle = FormBorderStyle.None;
      this.ShowInTaskbar = false;
      this.StartPosition = FormStartPosition.Manual;
      this.MaximumSize = new Size(480, 360);
      this.picture.Dock = DockStyle.Fill;
      this.picture.SizeMode = PictureBoxSizeMode.Zoom;
      this.picture.Click += delegate { this.Hide(); };
      this.Controls.Add(this.picture);
    }

    public void LoadImage(string path)
    {
      try
      {
        this.picture.Load(path);
      }
      catch (Exception)
      {
        return;
      }
      var size = this.picture.Image.Size;
      // The scale only shrinks. A 960x480 image gives Min(1, Min(0.5, 0.75)) = 0.5, so 480x240; a
      // 200x100 image keeps scale 1.
      var scale = Math.Min(1.0, Math.Min(480.0 / size.Width, 360.0 / size.Height));
      this.Bounds = new Rectangle(Cursor.Position + new Size(12, 12), new Size((int)(size.Width * scale), (int)(size.Height * scale)));
      this.Show();
    }
  }
}
