/*
 * Builds the room naming rules window: a grid filling the top and growing with the form, two
 * labels bottom left, and Appliquer and Fermer bottom right. The controls are public fields so
 * that the code configuring the dialog can reach them, and the form adds no event handlers of its
 * own.
 */
using System.Windows.Forms;


namespace SoldaRix.Dialogs
{
    /// <summary>
    /// Dialog listing the room naming rules; AutomaticRoomConfiguration adds the columns and rows,
    /// handles both buttons and keeps the labels up to date. The user may add rules in the grid's
    /// new-row placeholder. Apply leaves the dialog open; Close closes it once its Click handlers ran.
    /// </summary>
    public class AutomaticRoomConfigurationDialog : System.Windows.Forms.Form
    {
        #region Windows Form Designer generated code


        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Disposing the components container also frees the tooltip, which was created inside it.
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
            this.components = new System.ComponentModel.Container();
            this.dataGridView = new System.Windows.Forms.DataGridView();
            this.unaffectedRoomsLabel = new System.Windows.Forms.Label();
            this.label_opensrooms = new System.Windows.Forms.Label();
            this.button_apply = new System.Windows.Forms.Button();
            this.button_Close = new System.Windows.Forms.Button();
            this.toolTip_openrooms = new System.Windows.Forms.ToolTip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).BeginInit();
            this.SuspendLayout();
            // 
            // dataGridView
            // 
            this.dataGridView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dataGridView.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView.Location = new System.Drawing.Point(12, 12);
            this.dataGridView.Name = "dataGridView";
            this.dataGridView.Size = new System.Drawing.Size(560, 300);
            this.dataGridView.TabIndex = 0;
            // 
            // unaffectedRoomsLabel
            // 
            this.unaffectedRoomsLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.unaffectedRoomsLabel.AutoSize = true;
            this.unaffectedRoomsLabel.Location = new System.Drawing.Point(12, 323);
            this.unaffectedRoomsLabel.Name = "unaffectedRoomsLabel";
            this.unaffectedRoomsLabel.Size = new System.Drawing.Size(0, 13);
            this.unaffectedRoomsLabel.TabIndex = 1;
            // 
            // label_opensrooms
            // 
            this.label_opensrooms.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label_opensrooms.AutoSize = true;
            this.label_opensrooms.Location = new System.Drawing.Point(12, 343);
            this.label_opensrooms.Name = "label_opensrooms";
            this.label_opensrooms.Size = new System.Drawing.Size(0, 13);
            this.label_opensrooms.TabIndex = 2;
            // 
            // toolTip_openrooms
            // 
            this.toolTip_openrooms.ToolTipTitle = "Pièces non exploitables";
            // 
            // button_apply
            // 
            this.button_apply.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_apply.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.button_apply.Location = new System.Drawing.Point(416, 333);
            this.button_apply.Name = "button_apply";
            this.button_apply.Size = new System.Drawing.Size(75, 23);
            this.button_apply.TabIndex = 3;
            this.button_apply.Text = "Appliquer";
            this.button_apply.UseVisualStyleBackColor = true;
            // 
            // button_Close
            // 
            this.button_Close.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_Close.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button_Close.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.button_Close.Location = new System.Drawing.Point(497, 333);
            this.button_Close.Name = "button_Close";
            this.button_Close.Size = new System.Drawing.Size(75, 23);
            this.button_Close.TabIndex = 4;
            this.button_Close.Text = "Fermer";
            this.button_Close.UseVisualStyleBackColor = true;
            // 
            // AutomaticRoomConfigurationDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.button_Close;
            this.ClientSize = new System.Drawing.Size(584, 368);
            this.Controls.Add(this.button_Close);
            this.Controls.Add(this.button_apply);
            this.Controls.Add(this.label_opensrooms);
            this.Controls.Add(this.unaffectedRoomsLabel);
            this.Controls.Add(this.dataGridView);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(450, 250);
            this.Name = "AutomaticRoomConfigurationDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Configuration automatique des pièces";
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        #region Constructors
        public AutomaticRoomConfigurationDialog() : base()
        {
            InitializeComponent();
            // Mono makes a form's BindingContext when first asked for it, which rebinds the grid and
            // moves its current cell, so that the first combo box edit fails: make it before the rows.
            this.BindingContext = new BindingContext();
        }
        #endregion

        public System.Windows.Forms.DataGridView dataGridView;
        public System.Windows.Forms.Label unaffectedRoomsLabel;
        public System.Windows.Forms.Label label_opensrooms;
        /// <summary>
        /// Created with the components container as its owner, so Dispose frees it along with the
        /// form.
        /// </summary>
        public System.Windows.Forms.ToolTip toolTip_openrooms;
        public System.Windows.Forms.Button button_apply;
        /// <summary>
        /// Carries DialogResult.OK and is also the form's CancelButton, so both a click and Escape
        /// end a modal showing with OK.
        /// </summary>
        public System.Windows.Forms.Button button_Close;
    }
}
