using System;
using System.Text;
using System.Windows.Forms;
using Nicort.Win32;

namespace Ixrodor.Frontend.Views
{
    /// <summary>
    /// The desktop composition's state and timing, read once a second while the window is open.
    /// </summary>
    public class DwmStatusForm : Form
    {
        private readonly TextBox text = new TextBox();

        private readonly Timer timer = new Timer();

        public DwmStatusForm()
        {
            this.Text = "DWM ステータス";
            this.ClientSize = new System.Drawing.Size(320, 120);
            this.text.Multiline = true;
            this.text.ReadOnly = true;
            this.text.Dock = DockStyle.Fill;
            this.Controls.Add(this.text);
            this.timer.Interval = 1000;
            this.timer.Tick += (sender, e) => this.UpdateStatus();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            this.UpdateStatus();
            this.timer.Start();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Disposing the timer stops the ticks that would write into the closed form's text
            // box.
            this.timer.Dispose();
            base.OnFormClosed(e);
        }

        private void UpdateStatus()
        {
            var sb = new StringBuilder();
            // Available is tested first, so IsCompositionEnabled is never called where the API is
            // absent.
            sb.AppendLine("composition = " + (DwmApi.Available && DwmApi.IsCompositionEnabled()));
            try
            {
                var info = new Ixrodor.Win32.Dwm.DWM_TIMING_INFO();
                // The call needs cbSize set to the structure's size before it fills in the rest.
                info.cbSize = System.Runtime.InteropServices.Marshal.SizeOf(info);
                // A null window asks for the timing of the desktop composition as a whole.
                DwmApi.DwmGetCompositionTimingInfo(IntPtr.Zero, ref info);
                // QPC ticks become milliseconds. A period of 166,667 ticks at 10,000,000 per
                // second prints as 16.667 ms.
                sb.AppendLine("refresh period = " + (info.qpcRefreshPeriod * 1000.0 / Kernel32.PerformanceFrequency).ToString("0.000") + " ms");
                sb.AppendLine("composed at = " + info.qpcCompose);
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                // Only COM failures are caught, and then this line shows the error in place of the
                // timing.
                sb.AppendLine("timing = " + ex.Message);
            }
            this.text.Text = sb.ToString();
        }
    }
}
