/*
 * Room-type picker form with a bold room-name label above a list box and three stacked buttons.
 * Each button's DialogResult ends ShowDialog with its value. The caller then acts on that result
 * and on the list's selection.
 */
using System.Windows.Forms;


namespace SoldaRix.Dialogs
{
    /// <summary>
    /// Dialog choosing the room type of one picked room; ManualRoomConfiguration fills the list and
    /// the room name. Continue returns OK (assign, then pick again), the finish button Abort
    /// (assign, then stop) and Cancel stops without assigning.
    /// </summary>
    public class SelectRoomTypeDialog : System.Windows.Forms.Form
    {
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
            this.RoomName = new System.Windows.Forms.Label();
            this.TypeListBox = new System.Windows.Forms.ListBox();
            this.buttonContinue = new System.Windows.Forms.Button();
            this.buttonFinish = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // RoomName
            // 
            this.RoomName.AutoSize = true;
            this.RoomName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.RoomName.Location = new System.Drawing.Point(12, 12);
            this.RoomName.Name = "RoomName";
            this.RoomName.Size = new System.Drawing.Size(0, 13);
            this.RoomName.TabIndex = 0;
            // 
            // TypeListBox
            // 
            this.TypeListBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.TypeListBox.FormattingEnabled = true;
            this.TypeListBox.Location = new System.Drawing.Point(12, 32);
            this.TypeListBox.Name = "TypeListBox";
            this.TypeListBox.Size = new System.Drawing.Size(230, 212);
            this.TypeListBox.TabIndex = 1;
            // 
            // buttonContinue
            // 
            this.buttonContinue.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonContinue.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonContinue.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonContinue.Location = new System.Drawing.Point(252, 32);
            this.buttonContinue.Name = "buttonContinue";
            this.buttonContinue.Size = new System.Drawing.Size(120, 23);
            this.buttonContinue.TabIndex = 2;
            this.buttonContinue.Text = "Continuer";
            this.buttonContinue.UseVisualStyleBackColor = true;
            // 
            // buttonFinish
            // 
            this.buttonFinish.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonFinish.DialogResult = System.Windows.Forms.DialogResult.Abort;
            this.buttonFinish.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonFinish.Location = new System.Drawing.Point(252, 61);
            this.buttonFinish.Name = "buttonFinish";
            this.buttonFinish.Size = new System.Drawing.Size(120, 23);
            this.buttonFinish.TabIndex = 3;
            this.buttonFinish.Text = "Valider et terminer";
            this.buttonFinish.UseVisualStyleBackColor = true;
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonCancel.Location = new System.Drawing.Point(252, 90);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(120, 23);
            this.buttonCancel.TabIndex = 4;
            this.buttonCancel.Text = "Annuler";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // SelectRoomTypeDialog
            // 
            this.AcceptButton = this.buttonContinue;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(384, 256);
            this.ControlBox = false;
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonFinish);
            this.Controls.Add(this.buttonContinue);
            this.Controls.Add(this.TypeListBox);
            this.Controls.Add(this.RoomName);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(400, 200);
            this.Name = "SelectRoomTypeDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Type de la pièce";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        #region Constructors
        public SelectRoomTypeDialog() : base()
        {
            InitializeComponent();
        }
        #endregion

        /// <summary>
        /// Public and empty until the caller sets the text.
        /// </summary>
        public System.Windows.Forms.Label RoomName;
        /// <summary>
        /// Public so the caller can fill it and read its selection; it is anchored on all sides and
        /// grows with the form.
        /// </summary>
        public System.Windows.Forms.ListBox TypeListBox;
        /// <summary>
        /// Also the AcceptButton, so pressing Enter returns OK.
        /// </summary>
        System.Windows.Forms.Button buttonContinue;
        System.Windows.Forms.Button buttonFinish;
        /// <summary>
        /// Also the CancelButton, so pressing Escape returns Cancel.
        /// </summary>
        System.Windows.Forms.Button buttonCancel;
    }
}
