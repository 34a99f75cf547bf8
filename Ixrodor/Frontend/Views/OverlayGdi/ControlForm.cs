/*
 * A 28-pixel, borderless, topmost handle window that is shown without taking focus and carries the
 * given context menu. It can be dragged with the left button, and a left double-click hides it and
 * closes its owner. When the preference is on, a timer hides it whenever the cursor is far away.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Ixrodor.Frontend.Properties;

namespace Ixrodor.Frontend.Views.OverlayGdi
{
    public class ControlForm : Form
    {
        Point initial = Point.Empty;
        bool dragging;
        IContainer components;

        public ControlForm(ContextMenuStrip menu)
        {
            this.InitializeComponent();
            this.ContextMenuStrip = menu;
        }

        protected override bool ShowWithoutActivation
        {
            get { return true; }
        }

        private void ControlForm_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                this.dragging = true;
                // initial holds the press point in client coordinates, and each move shifts the
                // form by the offset from it.
                this.initial = e.Location;
            }
            else
            {
                this.dragging = false;
            }
        }

        private void ControlForm_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.dragging)
            {
                var p = this.Location;
                // Example: pressed at (10,10) with the cursor now at client (15,12), the form
                // moves 5 right and 2 down, which puts the cursor back at (10,10) relative to the
                // form.
                p.X += e.X - this.initial.X;
                p.Y += e.Y - this.initial.Y;
                this.Location = p;
            }
        }

        private void ControlForm_MouseUp(object sender, MouseEventArgs e)
        {
            if (this.dragging)
            {
                // Applies the final offset before the drag ends.
                this.ControlForm_MouseMove(sender, e);
                this.dragging = false;
            }
        }

        private void ControlForm_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                this.Hide();

                this.Owner.Hide();
                this.Owner.Close();
            }
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            if (Program.Preferences.OverlayWindow.HideControlBoxWhenCursorFarAway)
            {
                var cursor = this.PointToClient(Cursor.Position);
                // Measures the distance from the cursor to the form's centre in client pixels.
                // Within 640 the form is shown and beyond that it is hidden, and Visible is set
                // only when it changes.
                var x = cursor.X - this.Width / 2;
                var y = cursor.Y - this.Height / 2;
                var d = Math.Sqrt(x*x + y*y);
                var visible = (d <= 640);
                if (this.Visible != visible)
                {
                    this.Visible = visible;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                // components owns the timer, so disposing it also disposes the timer.
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            var timer = new Timer(this.components);
            this.SuspendLayout();
            // 
            // timer
            // 
            timer.Enabled = true;
            timer.Tick += new EventHandler(this.timer_Tick);
            // 
            // ControlForm
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.BackColor = Color.Gray;
            this.BackgroundImage = Resources.Bubble_blue_1;
            this.BackgroundImageLayout = ImageLayout.Zoom;
            this.ClientSize = new Size(28, 28);
            this.ControlBox = false;
            this.DoubleBuffered = true;
            this.FormBorderStyle = FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MaximumSize = new Size(28, 28);
            this.MinimizeBox = false;
            this.MinimumSize = new Size(16, 16);
            this.Name = "ControlForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.Manual;
            this.TopMost = true;
            this.MouseDoubleClick += new MouseEventHandler(this.ControlForm_MouseDoubleClick);
            this.MouseDown += new MouseEventHandler(this.ControlForm_MouseDown);
            this.MouseMove += new MouseEventHandler(this.ControlForm_MouseMove);
            this.MouseUp += new MouseEventHandler(this.ControlForm_MouseUp);
            this.ResumeLayout(false);
        }
    }
}
