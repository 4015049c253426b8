using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;


namespace SoldaRix.Dialogs
{
    /// <summary>
    /// What the modeless wall configuration managers share: the grid of the server's affectations
    /// (one row per affectation, its data in the row's Tag), the Appliquer and Fermer buttons, the
    /// question before closing and the apply task run on Revit's Idling. The managers fill the rows
    /// from their own data types, read them back and apply them.
    /// </summary>
    public abstract class ConfigurationMgrBaseDialog : System.Windows.Forms.Form
    {
        private const int ColCompute = 0;
        private const int ColState = 4;
        protected const int ColWallType = 5;

        protected SoldaRixDocument mDocument;

        /// <summary>Copies the grid's choices into the data (Compute, CurrentWallType, ...).</summary>
        protected abstract void ReadRows();

        /// <summary>Applies the data to the document; runs inside the apply transaction.</summary>
        protected abstract void ApplyDatas(ProgressBarDialog progress);

        /// <summary>The affectation type of the row's data, as an int (same order in both versions).</summary>
        protected abstract int RowType(DataGridViewRow row);

        /// <summary>Clears this manager's property on the application.</summary>
        protected abstract void ForgetDialog();

        /// <summary>
        /// Adds the row of one affectation. An affectation with no wall type cannot be applied:
        /// its row is unchecked and locked.
        /// </summary>
        protected DataGridViewRow AddRow(object data, bool compute, string roomA, string roomB, int wallCount, List<string> wallTypes, int currentWallType)
        {
            DataGridViewRow row = dataGridView.Rows[dataGridView.Rows.Add(compute && wallTypes.Count > 0, roomA, roomB, wallCount, "", null)];
            row.Tag = data;
            row.Cells[ColState].Value = StateText(RowType(row));
            DataGridViewComboBoxCell cell = (DataGridViewComboBoxCell)row.Cells[ColWallType];
            cell.Items.AddRange(wallTypes.ToArray());
            if (wallTypes.Count == 0)
            {
                row.Cells[ColCompute].ReadOnly = true;
                cell.ReadOnly = true;
            }
            else
            {
                cell.Value = wallTypes[(currentWallType >= 0 && currentWallType < wallTypes.Count) ? currentWallType : 0];
            }
            return row;
        }

        /// <summary>Index of the row's chosen wall type among the affectation's wall types, -1 for none.</summary>
        protected int RowWallType(DataGridViewRow row)
        {
            DataGridViewComboBoxCell cell = (DataGridViewComboBoxCell)row.Cells[ColWallType];
            return cell.Value == null ? -1 : cell.Items.IndexOf(cell.Value);
        }

        /// <summary>Whether the row is to be applied: checked, with a wall type chosen.</summary>
        protected bool RowCompute(DataGridViewRow row)
        {
            return Convert.ToBoolean(row.Cells[ColCompute].Value) && RowWallType(row) >= 0;
        }

        private static string StateText(int type)
        {
            switch (type)
            {
                case 0: return "Type appliqué";
                case 1: return "Un type proposé, même épaisseur";
                case 2: return "Type à choisir ou épaisseur modifiée";
                default: return "Non configuré";
            }
        }

        /// <summary>
        /// Asks whether to close the wall configuration, closes it on Yes and returns the answer.
        /// </summary>
        public DialogResult CloseDialog()
        {
            DialogResult answer = MessageBox.Show("Voulez-vous fermer la configuration des parois ?",
                "Configuration des parois", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (answer == DialogResult.Yes)
                Close();
            return answer;
        }

        /// <summary>
        /// Shows the manager modeless, owned by the given window, and without an owner when there is
        /// no window or its handle is zero (Mono gives no main window handle).
        /// </summary>
        public new void Show(IWin32Window owner)
        {
            if (owner == null || owner.Handle == IntPtr.Zero)
                Show();
            else
                base.Show(owner);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            ForgetDialog();
            base.OnFormClosed(e);
        }

        private void ApplyBtn_Click(object sender, EventArgs e)
        {
            // Commits an edit still open in a cell before reading the choices.
            dataGridView.EndEdit();
            ReadRows();
            ApplyBtn.Enabled = false;
            SoldaRixApplication.TaskProcessor.Add(ApplyTask);
        }

        /// <summary>
        /// Runs on Revit's Idling: applies the data in one transaction behind a progress window,
        /// then shows the rows' new states.
        /// </summary>
        private void ApplyTask(UIApplication application)
        {
            try
            {
                using (Transaction transaction = new Transaction(mDocument.RevitDocument, "SoldaRix - Configuration des parois"))
                {
                    transaction.Start();
                    ProgressBarDialog progress = new ProgressBarDialog();
                    progress.Show();
                    try
                    {
                        progress.UpdateStatus("Application des parois", 0);
                        ApplyDatas(progress);
                    }
                    finally
                    {
                        progress.Close();
                    }
                    transaction.Commit();
                }
                SoldaRixApplication.App.ViewMgr.Update();
            }
            finally
            {
                if (!IsDisposed)
                {
                    foreach (DataGridViewRow row in dataGridView.Rows)
                    {
                        row.Cells[ColState].Value = StateText(RowType(row));
                    }
                    ApplyBtn.Enabled = true;
                }
            }
        }

        private void CloseBtn_Click(object sender, EventArgs e)
        {
            CloseDialog();
        }

        protected void dataGridView_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            // A value missing from a combo cell's items is not worth a message box.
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
            this.dataGridView = new System.Windows.Forms.DataGridView();
            this.Column_compute = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.Column_roomA = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column_roomB = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column_wallCount = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column_state = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column_wallType = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.panel_buttons = new System.Windows.Forms.Panel();
            this.ApplyBtn = new System.Windows.Forms.Button();
            this.CloseBtn = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).BeginInit();
            this.panel_buttons.SuspendLayout();
            this.SuspendLayout();
            // 
            // dataGridView
            // 
            this.dataGridView.AllowUserToAddRows = false;
            this.dataGridView.AllowUserToDeleteRows = false;
            this.dataGridView.AllowUserToResizeRows = false;
            this.dataGridView.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Column_compute,
            this.Column_roomA,
            this.Column_roomB,
            this.Column_wallCount,
            this.Column_state,
            this.Column_wallType});
            this.dataGridView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridView.Location = new System.Drawing.Point(0, 0);
            this.dataGridView.MultiSelect = false;
            this.dataGridView.Name = "dataGridView";
            this.dataGridView.RowHeadersVisible = false;
            this.dataGridView.Size = new System.Drawing.Size(784, 280);
            this.dataGridView.TabIndex = 0;
            this.dataGridView.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.dataGridView_DataError);
            // 
            // Column_compute
            // 
            this.Column_compute.FillWeight = 40F;
            this.Column_compute.HeaderText = "À appliquer";
            this.Column_compute.Name = "Column_compute";
            // 
            // Column_roomA
            // 
            this.Column_roomA.HeaderText = "Pièce côté A";
            this.Column_roomA.Name = "Column_roomA";
            this.Column_roomA.ReadOnly = true;
            // 
            // Column_roomB
            // 
            this.Column_roomB.HeaderText = "Pièce côté B";
            this.Column_roomB.Name = "Column_roomB";
            this.Column_roomB.ReadOnly = true;
            // 
            // Column_wallCount
            // 
            this.Column_wallCount.FillWeight = 40F;
            this.Column_wallCount.HeaderText = "Nbre de parois";
            this.Column_wallCount.Name = "Column_wallCount";
            this.Column_wallCount.ReadOnly = true;
            // 
            // Column_state
            // 
            this.Column_state.FillWeight = 120F;
            this.Column_state.HeaderText = "État";
            this.Column_state.Name = "Column_state";
            this.Column_state.ReadOnly = true;
            // 
            // Column_wallType
            // 
            this.Column_wallType.FillWeight = 140F;
            this.Column_wallType.HeaderText = "Type de paroi";
            this.Column_wallType.Name = "Column_wallType";
            // 
            // panel_buttons
            // 
            this.panel_buttons.Controls.Add(this.ApplyBtn);
            this.panel_buttons.Controls.Add(this.CloseBtn);
            this.panel_buttons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel_buttons.Location = new System.Drawing.Point(0, 280);
            this.panel_buttons.Name = "panel_buttons";
            this.panel_buttons.Size = new System.Drawing.Size(784, 41);
            this.panel_buttons.TabIndex = 1;
            // 
            // ApplyBtn
            // 
            this.ApplyBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.ApplyBtn.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.ApplyBtn.Location = new System.Drawing.Point(616, 9);
            this.ApplyBtn.Name = "ApplyBtn";
            this.ApplyBtn.Size = new System.Drawing.Size(75, 23);
            this.ApplyBtn.TabIndex = 0;
            this.ApplyBtn.Text = "Appliquer";
            this.ApplyBtn.UseVisualStyleBackColor = true;
            this.ApplyBtn.Click += new System.EventHandler(this.ApplyBtn_Click);
            // 
            // CloseBtn
            // 
            this.CloseBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.CloseBtn.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.CloseBtn.Location = new System.Drawing.Point(697, 9);
            this.CloseBtn.Name = "CloseBtn";
            this.CloseBtn.Size = new System.Drawing.Size(75, 23);
            this.CloseBtn.TabIndex = 1;
            this.CloseBtn.Text = "Fermer";
            this.CloseBtn.UseVisualStyleBackColor = true;
            this.CloseBtn.Click += new System.EventHandler(this.CloseBtn_Click);
            // 
            // ConfigurationMgrBaseDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 321);
            this.Controls.Add(this.dataGridView);
            this.Controls.Add(this.panel_buttons);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(500, 250);
            this.Name = "ConfigurationMgrBaseDialog";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Configuration des parois";
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).EndInit();
            this.panel_buttons.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        #region Constructors
        protected ConfigurationMgrBaseDialog(SoldaRixDocument document) : base()
        {
            mDocument = document;
            InitializeComponent();
        }
        #endregion

        protected System.Windows.Forms.DataGridView dataGridView;
        System.Windows.Forms.DataGridViewCheckBoxColumn Column_compute;
        System.Windows.Forms.DataGridViewTextBoxColumn Column_roomA;
        System.Windows.Forms.DataGridViewTextBoxColumn Column_roomB;
        System.Windows.Forms.DataGridViewTextBoxColumn Column_wallCount;
        System.Windows.Forms.DataGridViewTextBoxColumn Column_state;
        System.Windows.Forms.DataGridViewComboBoxColumn Column_wallType;
        System.Windows.Forms.Panel panel_buttons;
        System.Windows.Forms.Button ApplyBtn;
        System.Windows.Forms.Button CloseBtn;
    }
}
