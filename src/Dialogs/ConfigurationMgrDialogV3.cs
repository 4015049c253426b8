/*
 * Shows a V2 answer in two linked grids: the affectations grid of the base class, and a layer grid
 * for the row holding the current cell, where a material variant can be picked for each layer.
 * Choosing a wall type resets that affectation's LayerMaterialsIndex to one 0 per layer. Choosing
 * a material stores its index at the layer's position in that list. mFilling keeps the change
 * handlers quiet while code fills the grids, and mLayersRow links the layer grid back to its
 * affectation. The answer's warnings and errors are listed once, at construction.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SoldaRix.Datas;
using WallAffectationData = SoldaRix.Datas.SoldaRixWallAffectationsDatasV2.WallAffectationData;
using WallTypeData = SoldaRix.Datas.SoldaRixWallAffectationsDatasV2.WallTypeData;


namespace SoldaRix.Dialogs
{
    /// <summary>
    /// Modeless manager of the server's V2 answer (WallConfigurationV2): one row per affectation,
    /// the layers of the selected row's wall type with a choice among each layer's material
    /// variants (LayerMaterialsIndex), and the answer's warnings and errors.
    /// </summary>
    public class ConfigurationMgrDialogV3 : ConfigurationMgrBaseDialog
    {
        /// <summary>
        /// Column order of the layer grid: layer name, thickness, material.
        /// </summary>
        private const int ColMaterial = 2;

        private SoldaRixWallAffectationsDatasV2 mDatas;

        // The row whose layers the layer grid shows.
        private DataGridViewRow mLayersRow;

        // Set while the grids are filled by code, so that their change events do nothing.
        private bool mFilling;

        /// <summary>
        /// Returns an empty list when the affectation or the answer lists no wall types, so callers
        /// can count and index without null checks.
        /// </summary>
        private List<WallTypeData> WallTypes(WallAffectationData data)
        {
            if (data.WallTypes == null || mDatas.WallTypeDatas == null)
                return new List<WallTypeData>();
            return data.GetWallTypes(mDatas);
        }

        /// <summary>
        /// A CurrentWallType out of range, such as -1, or a wall type with no layers gives an empty
        /// array.
        /// </summary>
        private WallTypeData.WallTypeLayerData[] Layers(WallAffectationData data)
        {
            List<WallTypeData> wallTypes = WallTypes(data);
            if (data.CurrentWallType < 0 || data.CurrentWallType >= wallTypes.Count || wallTypes[data.CurrentWallType].WallTypeLayerDatas == null)
                return new WallTypeData.WallTypeLayerData[0];
            return wallTypes[data.CurrentWallType].WallTypeLayerDatas;
        }

        /// <summary>
        /// Chooses a wall type; each of its layers then takes its first material variant.
        /// </summary>
        private void SetWallType(WallAffectationData data, int wallType)
        {
            data.CurrentWallType = wallType;
            // CurrentWallType is set first so that Layers reads the new type. new int[n] is all
            // zeros, so a three-layer type gets [0, 0, 0], and a wall type of -1 gets an empty
            // list.
            data.LayerMaterialsIndex = new List<int>(new int[Layers(data).Length]);
        }

        /// <summary>
        /// The names of a layer's material variants. Two variants of the same name are told apart,
        /// since a cell's value is matched by its text.
        /// </summary>
        private List<string> Variants(WallTypeData.WallTypeLayerData layer)
        {
            List<string> names = new List<string>();
            // A layer with null MaterialIds has no variants.
            foreach (string id in layer.MaterialIds ?? new string[0])
            {
                // An id that is not found among the answer's materials is shown as the id itself.
                SoldaRixWallAffectationsDatasV2.MaterialData material = mDatas.MaterialDatas == null ? null : mDatas.FindMaterialData(id);
                string name = material == null ? id : (string.IsNullOrEmpty(material.VariantName) ? material.Name : material.VariantName);
                // The suffix is the position the name will take. For example, two variants both
                // named Brique give Brique and Brique (2).
                if (names.Contains(name))
                    name += " (" + (names.Count + 1) + ")";
                names.Add(name);
            }
            return names;
        }

        private void ShowLayers(DataGridViewRow row)
        {
            // The flag stays set until the end, so clearing rows and setting cell values do not
            // reach the layer handler and overwrite LayerMaterialsIndex.
            mFilling = true;
            dataGridView_layers.Rows.Clear();
            mLayersRow = row;
            if (row != null)
            {
                WallAffectationData data = (WallAffectationData)row.Tag;
                WallTypeData.WallTypeLayerData[] layers = Layers(data);
                for (int i = 0; i < layers.Length; ++i)
                {
                    // A layer with no description gets Couche and its 1-based position.
                    string name = string.IsNullOrEmpty(layers[i].Description) ? "Couche " + (i + 1) : layers[i].Description;
                    DataGridViewRow layerRow = dataGridView_layers.Rows[dataGridView_layers.Rows.Add(name, layers[i].Thickness, null)];
                    DataGridViewComboBoxCell cell = (DataGridViewComboBoxCell)layerRow.Cells[ColMaterial];
                    List<string> variants = Variants(layers[i]);
                    cell.Items.AddRange(variants.ToArray());
                    // A layer beyond the end of LayerMaterialsIndex falls back to variant 0, and
                    // an index out of range leaves the cell empty.
                    int variant = i < data.LayerMaterialsIndex.Count ? data.LayerMaterialsIndex[i] : 0;
                    if (variant >= 0 && variant < variants.Count)
                        cell.Value = variants[variant];
                    // With fewer than two variants there is nothing to choose, so the cell is
                    // locked.
                    cell.ReadOnly = variants.Count < 2;
                }
            }
            mFilling = false;
        }

        private void dataGridView_CurrentCellChanged(object sender, EventArgs e)
        {
            // Adding rows in the constructor moves the current cell, so moves are ignored while
            // filling. Otherwise any move, even within the same row, rebuilds the layer grid.
            if (!mFilling && dataGridView.CurrentCell != null)
                ShowLayers(dataGridView.Rows[dataGridView.CurrentCell.RowIndex]);
        }

        private void dataGridView_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // Only wall type changes in real rows matter; header events carry a RowIndex of -1.
            if (mFilling || e.RowIndex < 0 || e.ColumnIndex != ColWallType)
                return;
            DataGridViewRow row = dataGridView.Rows[e.RowIndex];
            WallAffectationData data = (WallAffectationData)row.Tag;
            // The comparison keeps the chosen variants when the same type is committed again,
            // instead of resetting them to 0.
            if (RowWallType(row) != data.CurrentWallType)
            {
                SetWallType(data, RowWallType(row));
                ShowLayers(row);
            }
        }

        private void dataGridView_layers_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // mLayersRow is null when the affectations grid has no rows, so there is no data to
            // write to.
            if (mFilling || mLayersRow == null || e.RowIndex < 0 || e.ColumnIndex != ColMaterial)
                return;
            WallAffectationData data = (WallAffectationData)mLayersRow.Tag;
            DataGridViewComboBoxCell cell = (DataGridViewComboBoxCell)dataGridView_layers.Rows[e.RowIndex].Cells[ColMaterial];
            int variant = cell.Items.IndexOf(cell.Value);
            // An index beyond the end of the list is dropped; the list is not extended.
            if (variant >= 0 && e.RowIndex < data.LayerMaterialsIndex.Count)
                data.LayerMaterialsIndex[e.RowIndex] = variant;
        }

        private void grid_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            // A choice in a drop-down takes effect at once, not when the cell is left.
            DataGridView grid = (DataGridView)sender;
            // Shared by both grids. The commit raises CellValueChanged at once, and that handler
            // updates the data and the layer grid.
            if (grid.IsCurrentCellDirty && grid.CurrentCell is DataGridViewComboBoxCell)
                grid.CommitEdit(DataGridViewDataErrorContexts.Commit);
        }

        protected override void ReadRows()
        {
            // The base click handler ends only the affectations grid's edit, so a variant still
            // being edited here is committed first.
            dataGridView_layers.EndEdit();
            foreach (DataGridViewRow row in dataGridView.Rows)
            {
                WallAffectationData data = (WallAffectationData)row.Tag;
                // The CellValueChanged handler has usually matched these already; a type that
                // differs here gets its variants reset to 0.
                if (RowWallType(row) != data.CurrentWallType)
                    SetWallType(data, RowWallType(row));
                // RowCompute is false for a row with no chosen wall type, even when it is checked.
                data.Compute = RowCompute(row);
            }
        }

        protected override void ApplyDatas(ProgressBarDialog progress)
        {
            if (mDatas.WallAffectationDatas != null)
                mDatas.Apply(mDocument, progress, 0);
        }

        protected override int RowType(DataGridViewRow row)
        {
            return (int)((WallAffectationData)row.Tag).Type;
        }

        protected override void ForgetDialog()
        {
            // Both properties are checked because ConfigurationMgrDialogV2 is this class under
            // another name, and an instance may be stored under either.
            if (SoldaRixApplication.App.CurrentConfigurationMgrDialogV3 == this)
                SoldaRixApplication.App.CurrentConfigurationMgrDialogV3 = null;
            if (SoldaRixApplication.App.CurrentConfigurationMgrDialogV2 == this)
                SoldaRixApplication.App.CurrentConfigurationMgrDialogV2 = null;
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.panel_details = new System.Windows.Forms.Panel();
            this.groupBox_layers = new System.Windows.Forms.GroupBox();
            this.dataGridView_layers = new System.Windows.Forms.DataGridView();
            this.Column_layer = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column_thickness = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column_material = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.groupBox_messages = new System.Windows.Forms.GroupBox();
            this.listBox_messages = new System.Windows.Forms.ListBox();
            this.panel_details.SuspendLayout();
            this.groupBox_layers.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView_layers)).BeginInit();
            this.groupBox_messages.SuspendLayout();
            this.SuspendLayout();
            // 
            // dataGridView
            // 
            this.dataGridView.CurrentCellChanged += new System.EventHandler(this.dataGridView_CurrentCellChanged);
            this.dataGridView.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView_CellValueChanged);
            this.dataGridView.CurrentCellDirtyStateChanged += new System.EventHandler(this.grid_CurrentCellDirtyStateChanged);
            // 
            // panel_details
            // 
            this.panel_details.Controls.Add(this.groupBox_layers);
            this.panel_details.Controls.Add(this.groupBox_messages);
            this.panel_details.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel_details.Location = new System.Drawing.Point(0, 279);
            this.panel_details.Name = "panel_details";
            this.panel_details.Size = new System.Drawing.Size(900, 200);
            this.panel_details.TabIndex = 2;
            // 
            // groupBox_layers
            // 
            this.groupBox_layers.Controls.Add(this.dataGridView_layers);
            this.groupBox_layers.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox_layers.Location = new System.Drawing.Point(0, 0);
            this.groupBox_layers.Name = "groupBox_layers";
            this.groupBox_layers.Size = new System.Drawing.Size(560, 200);
            this.groupBox_layers.TabIndex = 0;
            this.groupBox_layers.TabStop = false;
            this.groupBox_layers.Text = "Matériaux des couches du type de paroi choisi";
            // 
            // dataGridView_layers
            // 
            this.dataGridView_layers.AllowUserToAddRows = false;
            this.dataGridView_layers.AllowUserToDeleteRows = false;
            this.dataGridView_layers.AllowUserToResizeRows = false;
            this.dataGridView_layers.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGridView_layers.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Column_layer,
            this.Column_thickness,
            this.Column_material});
            this.dataGridView_layers.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridView_layers.Location = new System.Drawing.Point(3, 16);
            this.dataGridView_layers.MultiSelect = false;
            this.dataGridView_layers.Name = "dataGridView_layers";
            this.dataGridView_layers.RowHeadersVisible = false;
            this.dataGridView_layers.Size = new System.Drawing.Size(554, 181);
            this.dataGridView_layers.TabIndex = 0;
            this.dataGridView_layers.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView_layers_CellValueChanged);
            this.dataGridView_layers.CurrentCellDirtyStateChanged += new System.EventHandler(this.grid_CurrentCellDirtyStateChanged);
            this.dataGridView_layers.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.dataGridView_DataError);
            // 
            // Column_layer
            // 
            this.Column_layer.HeaderText = "Couche";
            this.Column_layer.Name = "Column_layer";
            this.Column_layer.ReadOnly = true;
            // 
            // Column_thickness
            // 
            this.Column_thickness.FillWeight = 50F;
            this.Column_thickness.HeaderText = "Épaisseur (mm)";
            this.Column_thickness.Name = "Column_thickness";
            this.Column_thickness.ReadOnly = true;
            // 
            // Column_material
            // 
            this.Column_material.FillWeight = 150F;
            this.Column_material.HeaderText = "Matériau";
            this.Column_material.Name = "Column_material";
            // 
            // groupBox_messages
            // 
            this.groupBox_messages.Controls.Add(this.listBox_messages);
            this.groupBox_messages.Dock = System.Windows.Forms.DockStyle.Right;
            this.groupBox_messages.Location = new System.Drawing.Point(560, 0);
            this.groupBox_messages.Name = "groupBox_messages";
            this.groupBox_messages.Size = new System.Drawing.Size(340, 200);
            this.groupBox_messages.TabIndex = 1;
            this.groupBox_messages.TabStop = false;
            this.groupBox_messages.Text = "Avertissements et erreurs du serveur";
            // 
            // listBox_messages
            // 
            this.listBox_messages.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listBox_messages.FormattingEnabled = true;
            this.listBox_messages.HorizontalScrollbar = true;
            this.listBox_messages.Location = new System.Drawing.Point(3, 16);
            this.listBox_messages.Name = "listBox_messages";
            this.listBox_messages.Size = new System.Drawing.Size(334, 181);
            this.listBox_messages.TabIndex = 0;
            // 
            // ConfigurationMgrDialogV3
            // 
            this.ClientSize = new System.Drawing.Size(900, 520);
            this.Controls.Add(this.panel_details);
            this.Controls.SetChildIndex(this.panel_details, 1);
            this.MinimumSize = new System.Drawing.Size(700, 420);
            this.Name = "ConfigurationMgrDialogV3";
            this.panel_details.ResumeLayout(false);
            this.groupBox_layers.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView_layers)).EndInit();
            this.groupBox_messages.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        #region Constructors
        public ConfigurationMgrDialogV3(SoldaRixWallAffectationsDatasV2 datas, SoldaRixDocument document) : base(document)
        {
            mDatas = datas;
            // The base constructor has already built dataGridView. This InitializeComponent hooks
            // handlers onto it and docks the details panel, so it has to run after the base
            // constructor.
            InitializeComponent();

            // Set before any rows are added, so that the values AddRow puts in cells do not run
            // the change handlers.
            mFilling = true;
            foreach (WallAffectationData data in mDatas.WallAffectationDatas ?? new WallAffectationData[0])
            {
                List<WallTypeData> wallTypes = WallTypes(data);
                List<string> names = new List<string>();
                foreach (WallTypeData wallType in wallTypes)
                    names.Add(wallType.Name);
                // The first wall type by default, its layers with their first variants.
                int current = (data.CurrentWallType >= 0 && data.CurrentWallType < wallTypes.Count) ? data.CurrentWallType : (wallTypes.Count > 0 ? 0 : -1);
                // For example, a CurrentWallType of 5 with two wall types becomes 0 and its
                // variants are reset. A valid type keeps its variants only when
                // LayerMaterialsIndex has exactly one entry per layer.
                if (current != data.CurrentWallType || data.LayerMaterialsIndex == null || data.LayerMaterialsIndex.Count != Layers(data).Length)
                    SetWallType(data, current);
                int wallCount = data.Walls == null ? 0 : data.GetWallInfos(document.BatimentAnalyser).Count;
                AddRow(data, data.Compute, data.RoomAKind, data.RoomBKind, wallCount, names, current);
            }
            foreach (string warning in mDatas.Warnings ?? new string[0])
                listBox_messages.Items.Add("Avertissement : " + warning);
            // Errors are listed after all warnings, each with its code and description.
            foreach (SoldaRixWallAffectationsDatasV2.ErrorData error in mDatas.Errors ?? new SoldaRixWallAffectationsDatasV2.ErrorData[0])
                listBox_messages.Items.Add("Erreur " + error.ErrorCode + " : " + error.Description);
            mFilling = false;

            // Called directly because the current-cell handler ignored moves during filling; with
            // no rows, it only clears the layer grid.
            ShowLayers(dataGridView.Rows.Count > 0 ? dataGridView.Rows[0] : null);
        }
        #endregion

        System.Windows.Forms.Panel panel_details;
        System.Windows.Forms.GroupBox groupBox_layers;
        /// <summary>
        /// Its rows correspond by index to the layers of the current wall type of mLayersRow's
        /// affectation, and to the entries of its LayerMaterialsIndex.
        /// </summary>
        System.Windows.Forms.DataGridView dataGridView_layers;
        System.Windows.Forms.DataGridViewTextBoxColumn Column_layer;
        System.Windows.Forms.DataGridViewTextBoxColumn Column_thickness;
        System.Windows.Forms.DataGridViewComboBoxColumn Column_material;
        System.Windows.Forms.GroupBox groupBox_messages;
        System.Windows.Forms.ListBox listBox_messages;
    }
}
