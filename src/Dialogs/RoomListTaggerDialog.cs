/*
 * Windows Forms dialog with a grid, a label below it and a close button. The grid and label are
 * public so outside code can fill and update them. The form itself only lays out the controls,
 * resizes the grid with the window and closes.
 */
using System.Windows.Forms;


namespace SoldaRix.Dialogs
{
    /// <summary>
    /// Dialog listing the rooms of the document; RoomListCommand adds the columns and rows, edits
    /// the room types through the grid and keeps the label up to date.
    /// </summary>
    public class RoomListTaggerDialog : System.Windows.Forms.Form
    {
        #region Windows Form Designer generated code


        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Frees the designer container only when disposing and it exists; the base call then
        /// disposes the child controls.
        /// </summary>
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
            this.dataGridView = new System.Windows.Forms.DataGridView();
            this.unaffectedRoomsLabel = new System.Windows.Forms.Label();
            this.buttonClose = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).BeginInit();
            this.SuspendLayout();
            // 
            // dataGridView
            // 
            this.dataGridView.AllowUserToAddRows = false;
            this.dataGridView.AllowUserToDeleteRows = false;
            this.dataGridView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView.Location = new System.Drawing.Point(12, 12);
            this.dataGridView.MultiSelect = false;
            this.dataGridView.Name = "dataGridView";
            this.dataGridView.Size = new System.Drawing.Size(460, 308);
            this.dataGridView.TabIndex = 0;
            // 
            // unaffectedRoomsLabel
            // 
            this.unaffectedRoomsLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.unaffectedRoomsLabel.AutoSize = true;
            this.unaffectedRoomsLabel.Location = new System.Drawing.Point(12, 331);
            this.unaffectedRoomsLabel.Name = "unaffectedRoomsLabel";
            this.unaffectedRoomsLabel.Size = new System.Drawing.Size(0, 13);
            this.unaffectedRoomsLabel.TabIndex = 1;
            // 
            // buttonClose
            // 
            this.buttonClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonClose.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonClose.Location = new System.Drawing.Point(397, 326);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(75, 23);
            this.buttonClose.TabIndex = 2;
            this.buttonClose.Text = "Fermer";
            this.buttonClose.UseVisualStyleBackColor = true;
            // 
            // RoomListTaggerDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonClose;
            this.ClientSize = new System.Drawing.Size(484, 361);
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.unaffectedRoomsLabel);
            this.Controls.Add(this.dataGridView);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(400, 250);
            this.Name = "RoomListTaggerDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Liste des pièces";
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        #region Constructors
        /// <summary>
        /// Builds the controls first, so the BindingContext set below is attached to a form whose
        /// grid already exists.
        /// </summary>
        public RoomListTaggerDialog() : base()
        {
            InitializeComponent();
            // Mono makes a form's BindingContext when first asked for it, which rebinds the grid and
            // moves its current cell, so that the first combo box edit fails: make it before the rows.
            this.BindingContext = new BindingContext();
        }
        #endregion

        /// <summary>
        /// Users can't add or delete rows here, and MultiSelect is off, so at most one cell or row
        /// is selected.
        /// </summary>
        public System.Windows.Forms.DataGridView dataGridView;
        /// <summary>
        /// Starts empty and zero-width; AutoSize lets it widen to fit whatever text the caller
        /// sets.
        /// </summary>
        public System.Windows.Forms.Label unaffectedRoomsLabel;
        /// <summary>
        /// This button is also the CancelButton, so clicking it and pressing Escape both end the
        /// dialog with OK.
        /// </summary>
        System.Windows.Forms.Button buttonClose;
    }
}
