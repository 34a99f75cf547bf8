using System;
using System.Windows.Forms;

namespace Ixrodor.Frontend.Views
{
    /// <summary>
    /// The comment delay: adjusted to the measured delay, or kept at a fixed number of seconds.
    /// Opened modally from the overlay and balloon menus; OK applies it to the scheduler.
    /// </summary>
    public class DelayModeForm : Form
    {
        private readonly DataScheduler scheduler;

        private RadioButton automaticRadio;

        private RadioButton fixedRadio;

        private NumericUpDown fixedSeconds;

        private Button okButton;

        private Button cancelButton;

        public DelayModeForm(DataScheduler scheduler)
        {
            this.scheduler = scheduler;
            this.InitializeComponent();

            this.fixedRadio.Checked = scheduler.ManualDelay;
            this.automaticRadio.Checked = !scheduler.ManualDelay;
            // The fixed delay starts from the one in use, so switching keeps the comments in step.
            this.fixedSeconds.Value = Math.Min(this.fixedSeconds.Maximum, (decimal)Math.Round(scheduler.CurrentDelay.TotalSeconds, 1));
            this.fixedSeconds.Enabled = scheduler.ManualDelay;
        }

        private void fixedRadio_CheckedChanged(object sender, EventArgs e)
        {
            this.fixedSeconds.Enabled = this.fixedRadio.Checked;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            if (this.fixedRadio.Checked)
            {
                this.scheduler.SetManualDelay(TimeSpan.FromSeconds((double)this.fixedSeconds.Value));
            }
            else
            {
                // Null hands the delay back to automatic adjustment.
                this.scheduler.SetManualDelay(null);
            }
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// The field steps by 0.5 seconds from 0 to 60. Cancel closes through its DialogResult
        /// without touching the scheduler.
        /// </summary>
        private void InitializeComponent()
        {
            this.automaticRadio = new System.Windows.Forms.RadioButton();
            this.fixedRadio = new System.Windows.Forms.RadioButton();
            this.fixedSeconds = new System.Windows.Forms.NumericUpDown();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            System.Windows.Forms.Label secondsLabel = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.fixedSeconds)).BeginInit();
            this.SuspendLayout();
            //
            // automaticRadio
            //
            this.automaticRadio.AutoSize = true;
            this.automaticRadio.Location = new System.Drawing.Point(12, 12);
            this.automaticRadio.Name = "automaticRadio";
            this.automaticRadio.Text = "遅延を自動で調整する";
            //
            // fixedRadio
            //
            this.fixedRadio.AutoSize = true;
            this.fixedRadio.Location = new System.Drawing.Point(12, 40);
            this.fixedRadio.Name = "fixedRadio";
            this.fixedRadio.Text = "遅延を一定に保つ";
            this.fixedRadio.CheckedChanged += new System.EventHandler(this.fixedRadio_CheckedChanged);
            //
            // fixedSeconds
            //
            this.fixedSeconds.DecimalPlaces = 1;
            this.fixedSeconds.Increment = new decimal(new int[] { 5, 0, 0, 65536 });
            this.fixedSeconds.Location = new System.Drawing.Point(32, 66);
            this.fixedSeconds.Maximum = new decimal(new int[] { 60, 0, 0, 0 });
            this.fixedSeconds.Name = "fixedSeconds";
            this.fixedSeconds.Size = new System.Drawing.Size(80, 19);
            //
            // secondsLabel
            //
            secondsLabel.AutoSize = true;
            secondsLabel.Location = new System.Drawing.Point(118, 68);
            secondsLabel.Text = "秒";
            //
            // okButton
            //
            this.okButton.Location = new System.Drawing.Point(112, 100);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.Text = "OK";
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            //
            // cancelButton
            //
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(193, 100);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.Text = "キャンセル";
            //
            // DelayModeForm
            //
            this.AcceptButton = this.okButton;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(280, 135);
            this.Controls.Add(this.automaticRadio);
            this.Controls.Add(this.fixedRadio);
            this.Controls.Add(this.fixedSeconds);
            this.Controls.Add(secondsLabel);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DelayModeForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "コメントの遅延";
            ((System.ComponentModel.ISupportInitialize)(this.fixedSeconds)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
