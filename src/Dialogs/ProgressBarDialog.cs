using System;
using System.Windows.Forms;


namespace SoldaRix.Dialogs
{
    /// <summary>
    /// Progress window shown while the walls are analysed, sent to the server and applied. The work
    /// runs on the UI thread, so each update redraws the form at once.
    /// </summary>
    public class ProgressBarDialog : System.Windows.Forms.Form
    {
        /// <summary>
        /// Shows the step's text and its percentage (kept within 0 to 100) and redraws both.
        /// </summary>
        public void UpdateStatus(string text, int percent)
        {
            label_status.Text = text;
            progressBar.Value = Math.Max(progressBar.Minimum, Math.Min(progressBar.Maximum, percent));
            Refresh();
        }

        #region Windows Form Designer generated code


        private System.ComponentModel.IContainer components = null;
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label_status = new System.Windows.Forms.Label();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // label_status
            // 
            this.label_status.Location = new System.Drawing.Point(12, 12);
            this.label_status.Name = "label_status";
            this.label_status.Size = new System.Drawing.Size(336, 16);
            this.label_status.TabIndex = 0;
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(12, 34);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(336, 23);
            this.progressBar.TabIndex = 1;
            // 
            // ProgressBarDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(360, 70);
            this.ControlBox = false;
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.label_status);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ProgressBarDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "SoldaRix - Traitement en cours";
            this.ResumeLayout(false);

        }

        #endregion

        #region Constructors
        public ProgressBarDialog() : base()
        {
            InitializeComponent();
        }
        #endregion

        System.Windows.Forms.Label label_status;
        System.Windows.Forms.ProgressBar progressBar;
    }
}
