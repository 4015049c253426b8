/*
 * Fixed-size form with three radio buttons in one group box, plus OK and Cancel buttons. The radio
 * buttons are public so the caller can set and read them. The dialog result tells the caller
 * whether to go on.
 */
using System.Windows.Forms;


namespace SoldaRix.Dialogs
{
    /// <summary>
    /// Dialog choosing which walls the wall configuration works on: the selected walls, the walls
    /// of the active view's level or all walls. The commands enable and check the choices before
    /// showing it; OK continues, Cancel stops.
    /// </summary>
    public class SelectWallsConfigurationDialog : System.Windows.Forms.Form
    {
        #region Windows Form Designer generated code


        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Frees the designer container only when disposing and it exists, then lets the base form
        /// dispose its controls.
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
            this.groupBox_walls = new System.Windows.Forms.GroupBox();
            this.radioButton_selectedwalls = new System.Windows.Forms.RadioButton();
            this.radioButton_levelwalls = new System.Windows.Forms.RadioButton();
            this.radioButton_allwalls = new System.Windows.Forms.RadioButton();
            this.ValidateBtn = new System.Windows.Forms.Button();
            this.CancelBtn = new System.Windows.Forms.Button();
            this.groupBox_walls.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox_walls
            // 
            this.groupBox_walls.Controls.Add(this.radioButton_selectedwalls);
            this.groupBox_walls.Controls.Add(this.radioButton_levelwalls);
            this.groupBox_walls.Controls.Add(this.radioButton_allwalls);
            this.groupBox_walls.Location = new System.Drawing.Point(12, 12);
            this.groupBox_walls.Name = "groupBox_walls";
            this.groupBox_walls.Size = new System.Drawing.Size(230, 96);
            this.groupBox_walls.TabIndex = 0;
            this.groupBox_walls.TabStop = false;
            this.groupBox_walls.Text = "Parois à configurer";
            // 
            // radioButton_selectedwalls
            // 
            this.radioButton_selectedwalls.AutoSize = true;
            this.radioButton_selectedwalls.Location = new System.Drawing.Point(12, 22);
            this.radioButton_selectedwalls.Name = "radioButton_selectedwalls";
            this.radioButton_selectedwalls.Size = new System.Drawing.Size(120, 17);
            this.radioButton_selectedwalls.TabIndex = 0;
            this.radioButton_selectedwalls.Text = "Murs sélectionnés";
            this.radioButton_selectedwalls.UseVisualStyleBackColor = true;
            // 
            // radioButton_levelwalls
            // 
            this.radioButton_levelwalls.AutoSize = true;
            this.radioButton_levelwalls.Location = new System.Drawing.Point(12, 45);
            this.radioButton_levelwalls.Name = "radioButton_levelwalls";
            this.radioButton_levelwalls.Size = new System.Drawing.Size(140, 17);
            this.radioButton_levelwalls.TabIndex = 1;
            this.radioButton_levelwalls.Text = "Murs du niveau courant";
            this.radioButton_levelwalls.UseVisualStyleBackColor = true;
            // 
            // radioButton_allwalls
            // 
            this.radioButton_allwalls.AutoSize = true;
            this.radioButton_allwalls.Location = new System.Drawing.Point(12, 68);
            this.radioButton_allwalls.Name = "radioButton_allwalls";
            this.radioButton_allwalls.Size = new System.Drawing.Size(90, 17);
            this.radioButton_allwalls.TabIndex = 2;
            this.radioButton_allwalls.Text = "Tous les murs";
            this.radioButton_allwalls.UseVisualStyleBackColor = true;
            // 
            // ValidateBtn
            // 
            this.ValidateBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.ValidateBtn.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.ValidateBtn.Location = new System.Drawing.Point(252, 18);
            this.ValidateBtn.Name = "ValidateBtn";
            this.ValidateBtn.Size = new System.Drawing.Size(75, 23);
            this.ValidateBtn.TabIndex = 1;
            this.ValidateBtn.Text = "OK";
            this.ValidateBtn.UseVisualStyleBackColor = true;
            // 
            // CancelBtn
            // 
            this.CancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CancelBtn.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.CancelBtn.Location = new System.Drawing.Point(252, 47);
            this.CancelBtn.Name = "CancelBtn";
            this.CancelBtn.Size = new System.Drawing.Size(75, 23);
            this.CancelBtn.TabIndex = 2;
            this.CancelBtn.Text = "Annuler";
            this.CancelBtn.UseVisualStyleBackColor = true;
            // 
            // SelectWallsConfigurationDialog
            // 
            this.AcceptButton = this.ValidateBtn;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.CancelBtn;
            this.ClientSize = new System.Drawing.Size(339, 120);
            this.ControlBox = false;
            this.Controls.Add(this.CancelBtn);
            this.Controls.Add(this.ValidateBtn);
            this.Controls.Add(this.groupBox_walls);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SelectWallsConfigurationDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Configurer les parois";
            this.groupBox_walls.ResumeLayout(false);
            this.groupBox_walls.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        #region Constructors
        public SelectWallsConfigurationDialog() : base()
        {
            InitializeComponent();
        }
        #endregion

        System.Windows.Forms.GroupBox groupBox_walls;
        /// <summary>
        /// All three share groupBox_walls, so checking one unchecks the others. None is checked by
        /// this form, so without a caller-set default all three can read false.
        /// </summary>
        public System.Windows.Forms.RadioButton radioButton_selectedwalls;
        public System.Windows.Forms.RadioButton radioButton_levelwalls;
        public System.Windows.Forms.RadioButton radioButton_allwalls;
        /// <summary>
        /// AcceptButton, so pressing Enter closes with OK.
        /// </summary>
        System.Windows.Forms.Button ValidateBtn;
        /// <summary>
        /// CancelButton, so pressing Escape closes with Cancel.
        /// </summary>
        System.Windows.Forms.Button CancelBtn;
    }
}
