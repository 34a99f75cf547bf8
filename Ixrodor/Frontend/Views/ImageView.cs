using System;
using System.Drawing;
using System.Windows.Forms;

namespace Ixrodor.Frontend.Views
{
    /// <summary>
    /// The floating image view: an image from a comment in its own small window beside the owner,
    /// for a time that gets shorter as more images wait, fading out at the end.
    /// </summary>
    public class ImageView : Form
    {
        private readonly Form owner;

        private readonly PictureBox picture = new PictureBox();

        private readonly Timer timer = new Timer();

        private DateTime shownAt;

        public ImageView(Form owner)
        {
            this.owner = owner;
            this.FormBorderStyle = FormBorderStyle.None;
            this.ShowInTaskbar = false;
            this.TopMost = true;
            this.StartPosition = FormStartPosition.Manual;
            this.picture.Dock = DockStyle.Fill;
            this.picture.SizeMode = PictureBoxSizeMode.Zoom;
            this.Controls.Add(this.picture);
            this.timer.Interval = 100;
            this.timer.Tick += this.timer_Tick;
        }

        /// <summary>
        /// Seconds an image stays while count others wait: 8 alone, down to 2.
        /// </summary>
        public static double CalculateImageViewTime(int count)
        {
            return Math.Max(2.0, 8.0 - count * 2.0);
        }

        /// <summary>
        /// Opacity for the part of the view time left (1 to 0): full until the last fifth, then fading.
        /// </summary>
        public static float GetImageAlpha(float progress)
        {
            return Math.Min(1f, progress * 5f);
        }

        /// <summary>
        /// Shows image (its data from url, posted by authorHash); may be called from any thread.
        /// </summary>
        public void ViewImage(Bitmap image, byte[] data, Uri url, string authorHash)
        {
            if (this.owner.IsDisposed)
                return;
            FormUtility.InvokeAsync(this.owner, new MethodInvoker(() =>
            {
                this.picture.Image = image;
                this.Text = url.ToString();
                var size = image.Size;
                var ratio = Math.Min(1.0, 320.0 / Math.Max(size.Width, size.Height));
                this.ClientSize = new Size((int)(size.Width * ratio), (int)(size.Height * ratio));
                this.Location = new Point(this.owner.Right - this.Width, this.owner.Bottom);
                this.shownAt = DateTime.Now;
                this.Opacity = 1.0;
                this.Show(this.owner);
                this.timer.Start();
            }));
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            var progress = 1.0 - (DateTime.Now - this.shownAt).TotalSeconds / CalculateImageViewTime(0);
            if (progress <= 0)
            {
                this.timer.Stop();
                this.Hide();
                return;
            }
            this.Opacity = GetImageAlpha((float)progress);
        }
    }
}
