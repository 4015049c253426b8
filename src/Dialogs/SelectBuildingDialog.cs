/*
 * Dialog in which the user picks a building type and one value for each of its options, then
 * stores the choice in the document. On load it lists the configured types, preselects the
 * document's current type and builds that type's option rows. Changing the selection disposes the
 * old rows and builds new ones for the chosen type, resizing the fixed-size form to fit.
 * Validating asks for confirmation when a different type was already set. It then passes the type,
 * the selected option values and the type's room configurations to the document's Initialise.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.UI;
using ComboBox = System.Windows.Forms.ComboBox;


namespace SoldaRix.Dialogs
{
    public class SelectBuildingDialog : System.Windows.Forms.Form
    {
        private SoldaRixDocument mDocument = null;
        private SoldaRix.Datas.SoldaRixConfigurationData mConfigurations = null;
        /// <summary>
        /// Option combo boxes and their labels, built per type in option order; null until a type's
        /// rows are built and again after they are removed.
        /// </summary>
        List<ComboBox> mOptionsCB = null;
        List<Label> mOptionsLabels = null;
        private System.Drawing.Size mOriginalSize;
        /// <summary>
        /// Set while SelectBuilding_Load fills the type combo box, so the SelectedIndexChanged
        /// handler does not rebuild option rows during setup; the load builds them itself.
        /// </summary>
        private bool mDuringInit;

        #region Designer create
        private void ValidateBtn_Click(object sender, System.EventArgs e)
        {
            if (comboBoxBuildings.SelectedItem != null)
            {
                TaskDialogResult changeTypologyResult = TaskDialogResult.Yes;

                // Confirmation is needed only when the document already has a type and it differs
                // from the selection; otherwise the result stays Yes.
                if ((mDocument != null) && (mDocument.CurrentDocumentBuilding != null) && (mDocument.CurrentDocumentBuilding != (string)comboBoxBuildings.SelectedItem))
                {
                    changeTypologyResult = TaskDialog.Show(  "SoldaRix"
                                                             , "Attention, une mise en donnée a déjà été réalisée avec une autre typologie de bâtiment.\r\nModifier la typologie va supprimer cette mise en données.\r\nVoulez-vous continuer ?"
                                                             , TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No
                                                             );
                }

                if (changeTypologyResult == TaskDialogResult.Yes)
                {
                    List<string> lSelectedOptions = new List<string>();

                    // One value per option row, in row order; a row with nothing selected adds
                    // null.
                    for (int i = 0; i < mOptionsCB.Count; ++i)
                    {
                        lSelectedOptions.Add((string)mOptionsCB[i].SelectedItem);
                    }
                    List<string> lSelectedRooms = new List<string>();

                    // Room configurations come from the first type with the selected name; if none
                    // matches, the list stays empty.
                    for (int i = 0; i < mConfigurations.Building.Length; ++i)
                    {
                        Datas.SoldaRixConfigurationData.BuildingConfig lBuildingConfig = mConfigurations.Building[i];
                        if (lBuildingConfig.Name == (string)comboBoxBuildings.SelectedItem)
                        {
                            lSelectedRooms = lBuildingConfig.RoomConfigurations.ToList();
                            break;
                        }
                    }

                    mDocument.Initialise( (string)comboBoxBuildings.SelectedItem
                                        , lSelectedOptions
                                        , lSelectedRooms
                                        );
                    Close();
                    this.DialogResult = System.Windows.Forms.DialogResult.OK;
                }
            }
        }

        private void SelectBuilding_Load(object sender, EventArgs e)
        {
            mDuringInit = true;
            // Reset display
            int lSelectedIndex = -1;
            Datas.SoldaRixConfigurationData.BuildingConfig lSelectedBuildingsConfig = null;

            // Evenutally select the building if already something is done in the document
            {
                List<string> lBuildingList = new List<string>();
                for (int i = 0; i < mConfigurations.Building.Length; ++i)
                {
                    lBuildingList.Add(mConfigurations.Building[i].Name);

                    // If several types share the document's type name, the last one is selected.
                    if ((mDocument != null) && (mConfigurations.Building[i].Name == mDocument.CurrentDocumentBuilding))
                    {
                        lSelectedIndex = i;
                        lSelectedBuildingsConfig = mConfigurations.Building[i];
                    }
                }
                comboBoxBuildings.DataSource = lBuildingList;
            }
            // Index -1 leaves no type selected when the document has no type or its type is not in
            // the configuration, and then no option rows are built.
            comboBoxBuildings.SelectedIndex = lSelectedIndex;

            // The designer size is kept as the base that option rows add height to, and the form
            // is locked to it.
            mOriginalSize = this.Size;

            this.MaximumSize = this.Size;
            this.MinimumSize = this.Size;

            if (lSelectedBuildingsConfig != null)
                InitializeFromConfiguration(lSelectedBuildingsConfig);
            mDuringInit = false;
        }

        private void InitializeFromConfiguration(Datas.SoldaRixConfigurationData.BuildingConfig inConfiguration)
        {
            mOptionsCB = new List<ComboBox>();
            mOptionsLabels = new List<Label>();
            System.Drawing.Size lSize = mOriginalSize;
            // The form may shrink back to the base size, from the larger size of an earlier type.
            this.MinimumSize = mOriginalSize;

            // A type without options has no option elements, so its Options stay null.
            if (inConfiguration.Options == null || inConfiguration.Options.Length == 0)
            {
                // No option rows: the form goes back to its base size below.
                label_options.Hide();
            }
            else
            {
                label_options.Show();

                // The maximum is raised to 600 pixels so the larger size set below fits; a taller
                // total is limited to 600.
                System.Drawing.Size lMaxSize = Size;
                lMaxSize.Height = 600;
                this.MaximumSize = lMaxSize;

                for (int i = 0; i < inConfiguration.Options.Length; ++i)
                {
                    Datas.SoldaRixConfigurationData.BuildingOption lOptionData = inConfiguration.Options[i];
                    Label lLabel = new Label();
                    mOptionsCB.Add(new ComboBox());
                    mOptionsLabels.Add(lLabel);

                    ComboBox lComboBoxOptions = mOptionsCB.Last();
                    lComboBoxOptions.DropDownStyle = ComboBoxStyle.DropDownList;
                    lComboBoxOptions.FormattingEnabled = true;
                    // Row i, counted from 0, sits (i+1) combo heights plus (i+1)*8 pixels below
                    // the options label, less 4: with a 21-pixel combo and the label at y 51, row
                    // 0 is at 51-4+21+8 = 76 and row 1 at 105.
                    int lComboBoxOption_y = label_options.Location.Y - 4 + (i + 1) * (comboBoxBuildings.Size.Height);
                    lComboBoxOption_y += 8 * (i + 1);

                    lLabel.Text = lOptionData.Name + " : ";
                    // The label sits 2 pixels lower than its combo box and takes the width of the
                    // hidden mLabelGuid label.
                    lLabel.Location = new System.Drawing.Point(label_options.Location.X, lComboBoxOption_y + 2);
                    lLabel.Size = mLabelGuid.Size;

                    lComboBoxOptions.Location = new System.Drawing.Point(comboBoxBuildings.Location.X, lComboBoxOption_y);
                    lComboBoxOptions.Name = "comboBox_Opts" + i.ToString();
                    int lDefaultIndex = -1;
                    for (int j = 0; j < lOptionData.Values.Length; ++j)
                    {
                        lComboBoxOptions.Items.Add(lOptionData.Values[j].Value);
                        // The first value marked default is preselected; index -1 leaves the row
                        // empty when no value is marked.
                        if (lOptionData.Values[j].@default && lDefaultIndex == -1)
                        {
                            lDefaultIndex = j;
                        }
                        // A value already stored in the document at the same option position wins
                        // over the configured default, for the document's own type only; the match
                        // is by position, not by option name.
                        if ((mDocument != null) && (mDocument.CurrentDocumentBuilding == inConfiguration.Name) && (mDocument.CurrentDocumentOptions != null) && (mDocument.CurrentDocumentOptions.Count > i))
                        {
                            if (lOptionData.Values[j].Value == mDocument.CurrentDocumentOptions[i])
                            {
                                lDefaultIndex = j;
                            }
                        }
                    }

                    lComboBoxOptions.SelectedIndex = lDefaultIndex;
                    lComboBoxOptions.Size = comboBoxBuildings.Size;
                    lComboBoxOptions.TabIndex = 7 + i;

                    Controls.Add(lComboBoxOptions);
                    Controls.Add(lLabel);

                    // The form grows by the combo box height plus the 8 pixel spacing between
                    // rows, as the rows do.
                    lSize.Height += lComboBoxOptions.Size.Height + 8;
                }
            }
            // The form is locked to the computed size; with no options this is the base size.
            Size = lSize;
            this.MaximumSize = this.Size;
            this.MinimumSize = this.Size;
        }

        private void comboBoxBuildings_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (mDuringInit)
                return;
            // The old rows are removed from the form and disposed before new ones are built, so
            // switching types does not stack rows.
            if (mOptionsCB != null)
            {
                for (int i = 0; i < mOptionsCB.Count; ++i)
                {
                    Controls.Remove(mOptionsCB[i]);
                    mOptionsCB[i].Dispose();
                }
            }
            mOptionsCB = null;
            if (mOptionsLabels != null)
            {
                for (int i = 0; i < mOptionsLabels.Count; ++i)
                {
                    Controls.Remove(mOptionsLabels[i]);
                    mOptionsLabels[i].Dispose();
                }
            }
            mOptionsLabels = null;

            // The index maps straight into mConfigurations.Building, since the combo box's data
            // source lists the types in that order.
            int lBuildingIndex = comboBoxBuildings.SelectedIndex;
            if (lBuildingIndex != -1)
            {
                Datas.SoldaRixConfigurationData.BuildingConfig lBuildingsConfig = mConfigurations.Building[lBuildingIndex];
                if (lBuildingsConfig != null)
                {
                    InitializeFromConfiguration(lBuildingsConfig);
                }
            }
        }

        #endregion

        #region Windows Form Designer generated code


        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Only the designer's container is disposed here; the tooltip was created inside it.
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
            this.label_typology = new System.Windows.Forms.Label();
            this.comboBoxBuildings = new System.Windows.Forms.ComboBox();
            this.ValidateBtn = new System.Windows.Forms.Button();
            this.CancelBtn = new System.Windows.Forms.Button();
            this.label_options = new System.Windows.Forms.Label();
            this.TypologieTT = new System.Windows.Forms.ToolTip(this.components);
            this.mLabelGuid = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label_typology
            // 
            this.label_typology.AutoSize = true;
            this.label_typology.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.label_typology.Location = new System.Drawing.Point(12, 17);
            this.label_typology.Name = "label_typology";
            this.label_typology.Size = new System.Drawing.Size(110, 13);
            this.label_typology.TabIndex = 0;
            this.label_typology.Text = "Nom de la Typologie :";
            // 
            // comboBoxBuildings
            // 
            this.comboBoxBuildings.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxBuildings.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.comboBoxBuildings.FormattingEnabled = true;
            this.comboBoxBuildings.Location = new System.Drawing.Point(184, 14);
            this.comboBoxBuildings.Name = "comboBoxBuildings";
            this.comboBoxBuildings.Size = new System.Drawing.Size(164, 21);
            this.comboBoxBuildings.TabIndex = 1;
            this.TypologieTT.SetToolTip(this.comboBoxBuildings, "Permet de choisir la typologie du bâtiment.\r\nUne fois la typologie sélectionnée v" +
        "ous pourrez choisir les options ci-dessous.");
            this.comboBoxBuildings.SelectedIndexChanged += new System.EventHandler(this.comboBoxBuildings_SelectedIndexChanged);
            // 
            // ValidateBtn
            // 
            this.ValidateBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.ValidateBtn.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.ValidateBtn.Location = new System.Drawing.Point(358, 12);
            this.ValidateBtn.Name = "ValidateBtn";
            this.ValidateBtn.Size = new System.Drawing.Size(75, 23);
            this.ValidateBtn.TabIndex = 2;
            this.ValidateBtn.Text = "Valider";
            this.ValidateBtn.UseVisualStyleBackColor = true;
            this.ValidateBtn.Click += new System.EventHandler(this.ValidateBtn_Click);
            // 
            // CancelBtn
            // 
            this.CancelBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.CancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CancelBtn.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.CancelBtn.Location = new System.Drawing.Point(358, 41);
            this.CancelBtn.Name = "CancelBtn";
            this.CancelBtn.Size = new System.Drawing.Size(75, 23);
            this.CancelBtn.TabIndex = 3;
            this.CancelBtn.Text = "Annuler";
            this.CancelBtn.UseVisualStyleBackColor = true;
            // 
            // label_options
            // 
            this.label_options.AutoSize = true;
            this.label_options.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.label_options.Location = new System.Drawing.Point(10, 51);
            this.label_options.Name = "label_options";
            this.label_options.Size = new System.Drawing.Size(49, 13);
            this.label_options.TabIndex = 4;
            this.label_options.Text = "Options :";
            this.label_options.Visible = false;
            // 
            // TypologieTT
            // 
            this.TypologieTT.ToolTipTitle = "Liste des typologies";
            // 
            // mLabelGuid
            // 
            this.mLabelGuid.AutoSize = true;
            this.mLabelGuid.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.mLabelGuid.Location = new System.Drawing.Point(10, 77);
            this.mLabelGuid.Name = "mLabelGuid";
            this.mLabelGuid.Size = new System.Drawing.Size(174, 13);
            this.mLabelGuid.TabIndex = 5;
            this.mLabelGuid.Text = "FakeLabelForOptionNameForWidth";
            this.mLabelGuid.Visible = false;
            // 
            // SelectBuildingDialog
            // 
            this.AcceptButton = this.ValidateBtn;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(445, 99);
            this.ControlBox = false;
            this.Controls.Add(this.mLabelGuid);
            this.Controls.Add(this.label_options);
            this.Controls.Add(this.CancelBtn);
            this.Controls.Add(this.ValidateBtn);
            this.Controls.Add(this.comboBoxBuildings);
            this.Controls.Add(this.label_typology);
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(600, 300);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(410, 115);
            this.Name = "SelectBuildingDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Sélectionner la typologie";
            this.Load += new System.EventHandler(this.SelectBuilding_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        #region Constructors
        /// <summary>
        /// Configurations come from the application's single instance before InitializeComponent
        /// wires the Load and selection handlers that read them.
        /// </summary>
        public SelectBuildingDialog(SoldaRixDocument document) : base()
        {
            this.mDocument = document;
            this.mConfigurations = SoldaRixApplication.App.SoldaRixConfigurations;
            InitializeComponent();
        }
        #endregion

        System.Windows.Forms.Label label_typology;
        System.Windows.Forms.ComboBox comboBoxBuildings;
        System.Windows.Forms.Button ValidateBtn;
        System.Windows.Forms.Button CancelBtn;
        System.Windows.Forms.Label label_options;
        System.Windows.Forms.ToolTip TypologieTT;
        /// <summary>
        /// Hidden label used only to give the option labels their width.
        /// </summary>
        System.Windows.Forms.Label mLabelGuid;
    }
}
