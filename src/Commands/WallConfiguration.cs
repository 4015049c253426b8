/*
 * A Revit external command that collects non-bearing walls from the document's analyser and sends
 * them to a server, which returns groups of walls with the types each may take. Execute asks the
 * user for a scope (the selected walls, the walls on the active view's level, or all walls) and
 * fills mConcernedWalls. It then opens a modal progress dialog whose Shown handler does the rest:
 * it checks the walls' state flags, sends the walls, and on a reply opens a modeless configuration
 * manager. ShowServerWallListDialog shows the server's wall groups in a grid and, on OK, writes
 * the user's choices back to them. The command is available only when the active document is known
 * to the document manager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Xml.Serialization;
using System.Linq;

using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.Attributes;

using SoldaRix.Datas;
using SoldaRix.Dialogs;

namespace SoldaRix.Commands
{
    [TransactionAttribute(TransactionMode.Manual)]
    public class WallConfiguration : IExternalCommand, IExternalCommandAvailability
    {
        /// <summary>
        /// Filled by Execute. AnalyseWallsAndAskUser reads it for state flags, and
        /// ProgressBarLoaded sends it to the server and passes it to Initialise.
        /// </summary>
        List<WallInfo> mConcernedWalls;
        Document mDocument = null;
        UIDocument mUIDocument = null;
        /// <summary>
        /// Set at the start of Execute. ShowServerWallListDialog uses its analyser to turn each
        /// server group back into walls.
        /// </summary>
        SoldaRixDocument mSoldaRixDocument = null;
        /// <summary>
        /// Built by ShowServerWallListDialog; EndEdit writes into its grid while the dialog is
        /// open.
        /// </summary>
        WallListDialog mWallListDialog;
        /// <summary>
        /// The combo box the grid is using to edit a cell, kept so EndEdit can read what was
        /// picked.
        /// </summary>
        ComboBox mComboBox = null;
        /// <summary>
        /// If true, walls lacking an interior room or an exterior one will be configured
        /// </summary>
        public bool ExternalWallModes { get; set; }
        /// <summary>
        /// Created in Execute and closed by ProgressBarLoaded on every exit path, which ends
        /// Execute's blocking ShowDialog call.
        /// </summary>
        private ProgressBarDialog Progress { get; set; }

        /// <summary>
        /// Returns Succeeded on every path, including when the document is unknown or the user
        /// cancels the scope dialog.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref String message, ElementSet elements)
        {
            mUIDocument = commandData.Application.ActiveUIDocument;
            mDocument = mUIDocument.Document;
            mSoldaRixDocument = SoldaRixApplication.App.DocumentMgr.FindDocument(mDocument);
            // A document the manager does not track ends the command without showing any dialog.
            if (mSoldaRixDocument == null)
                return Result.Succeeded;

            bool selectedWallsMode = false;
            bool viewLevelWallsMode = false;

            SelectWallsConfigurationDialog selectionDialog = new SoldaRix.Dialogs.SelectWallsConfigurationDialog();

            // The level scope is offered only when the active view has a generating level to
            // compare wall levels against.
            if (SoldaRixApplication.App.ViewMgr.mActiveView.GenLevel == null)
            {
                selectionDialog.radioButton_levelwalls.Enabled = false;
            }

            // Picks the default scope. With nothing selected, the selected-walls option is
            // disabled and level scope is used if it is allowed, otherwise all walls. With a
            // selection, selected walls is the default.
            if (mUIDocument.Selection.GetElementIds().Count == 0)
            {
                selectionDialog.radioButton_selectedwalls.Enabled = false;

                if (selectionDialog.radioButton_levelwalls.Enabled)
                {
                    selectionDialog.radioButton_levelwalls.Checked = true;
                }
                else
                {
                    selectionDialog.radioButton_allwalls.Checked = true;
                }
            }
            else
            {
                selectionDialog.radioButton_selectedwalls.Checked = true;
            }


            // The dialog is disposed on both paths. Cancel ends the command before any walls are
            // collected.
            if (selectionDialog.ShowDialog() == DialogResult.OK)
            {
                if (selectionDialog.radioButton_selectedwalls.Checked == true)
                {
                    selectedWallsMode = true;
                }
                if (selectionDialog.radioButton_levelwalls.Checked == true)
                {
                    viewLevelWallsMode = true;
                }
                selectionDialog.Dispose();
            }
            else
            {
                selectionDialog.Dispose();
                return Result.Succeeded;
            }
            
            mConcernedWalls = new List<WallInfo>();

            #region collect walls

            foreach (var wi in mSoldaRixDocument.BatimentAnalyser.mWalls)
            {
                if (wi.mWall.IsValidObject == true)
                {
                    if (ExternalWallModes == true ||
                        (wi.mInteriorRooms.Count != 0 && wi.mExteriorRooms.Count != 0))
                    {
                        if(ExternalWallModes == false || 
                            (wi.mInteriorRooms.Count == 0 || wi.mExteriorRooms.Count == 0))
                        {
                            if(wi.IsBearing == false)
                            {
                                if (selectedWallsMode == true)
                                {
                                    // The current selection is read again for each wall, and the
                                    // wall is kept if its id appears in it.
                                    if (mUIDocument.Selection.GetElementIds().Where(x => x == wi.mWall.Id).Count() > 0)
                                    {
                                        mConcernedWalls.Add(wi);
                                    }
                                }
                                else if (viewLevelWallsMode == true)
                                {
                                    if (SoldaRixApplication.App.ViewMgr.mActiveView != null)
                                    {
                                        if (SoldaRixApplication.App.ViewMgr.mActiveView.GenLevel != null)
                                        {
                                            if (SoldaRixApplication.App.ViewMgr.mActiveView.GenLevel.Id == wi.mWall.LevelId)
                                            {
                                                mConcernedWalls.Add(wi);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    mConcernedWalls.Add(wi);
                                }
                            }
                        }
                    }
                }
            }

            #endregion collect walls

            // ShowDialog blocks until ProgressBarLoaded closes the dialog, so the analysis, the
            // server request and the opening of the configuration manager all run inside the Shown
            // event.
            Progress = new ProgressBarDialog();
            Progress.Shown += new System.EventHandler(this.ProgressBarLoaded);
            Progress.ShowDialog();
            Progress.Dispose();

            return Result.Succeeded;
        }

        /// <summary>
        /// Moves the progress from 0 (analyse) to 10 (send) to 100 (end), and closes the progress
        /// dialog on every way out.
        /// </summary>
        private void ProgressBarLoaded(object sender, EventArgs e)
        {
            Progress.UpdateStatus("Analyse datas", 0);

            // If the user answers No in AnalyseWallsAndAskUser, nothing is sent to the server.
            if(AnalyseWallsAndAskUser() == false)
            {
                Progress.Close();
                return;
            }
            
            Progress.UpdateStatus("Send datas to server", 10);

            SoldaRixWallAffectationsDatas wallStructureData = SoldaRixServerConnection.RequestSoldaRixWallAffectationsDatasV1(mConcernedWalls, false);
            if(wallStructureData != null)
            {
                // Links the reply to this document and these walls before the configuration dialog
                // is given the data.
                wallStructureData.Initialise(mSoldaRixDocument, mConcernedWalls);

                // Kept on the application object and shown modeless, owned by the Revit main
                // window, so it stays open after the progress dialog closes and the command
                // returns.
                SoldaRixApplication.App.CurrentConfigurationMgrDialog = new SoldaRix.Dialogs.ConfigurationMgrDialog(
                    wallStructureData, mSoldaRixDocument);
                SoldaRixApplication.App.CurrentConfigurationMgrDialog.Show(
                    new WindowHandle(Process.GetCurrentProcess().MainWindowHandle));


                Progress.UpdateStatus("End", 100);
            }
            else
            {
                // A null reply shows a message box and closes the progress dialog without opening
                // any dialog.
                MessageBox.Show("Le serveur n'a pas donné de réponse aux requètes.\nVeuillez re-essayer "+ 
                    "ultérieurement.", "Connection au serveur SoldaRix");
                Progress.Close();
                return;
            }

            Progress.Close();
        }

        /// <summary>
        /// Wraps a raw window handle so a WinForms Show call can use a native window, here the
        /// process main window, as the owner.
        /// </summary>
        public class WindowHandle : System.Windows.Forms.IWin32Window
        {
            private IntPtr _hwnd;

            public WindowHandle(IntPtr h)
            {
                _hwnd = h;
            }

            public IntPtr Handle
            {
                get { return _hwnd; }
            }
        }

        
        /// <summary>
        /// Reports UTF-8 as its Encoding. An XmlWriter or XmlSerializer writing to it therefore
        /// declares utf-8 in the XML header instead of StringWriter's default UTF-16.
        /// </summary>
        public class Utf8StringWriter : StringWriter
        {           
            public override Encoding Encoding
            {
                get { return Encoding.UTF8; }
            }
        }

        /// <summary>
        /// Builds five columns (process flag, description, old type, new type, wall count) and adds
        /// one row per WallAffectationData in list order. It returns true only on OK. In that case
        /// it writes Compute and CurrentWallType back by row index, which relies on the grid rows
        /// staying in the same order as the list.
        /// </summary>
        public bool ShowServerWallListDialog(ref SoldaRixWallAffectationsDatas wallStructureData)
        {
            mWallListDialog = new SoldaRix.Dialogs.WallListDialog();

            DataGridViewCheckBoxColumn checkboxColumn = new DataGridViewCheckBoxColumn();
            checkboxColumn.HeaderText = "A traiter";
            mWallListDialog.dataGridView.Columns.Add(checkboxColumn);

            DataGridViewTextBoxColumn descriptionColumn = new DataGridViewTextBoxColumn();
            descriptionColumn.HeaderText = "Type de paroi";
            descriptionColumn.ReadOnly = true;
            mWallListDialog.dataGridView.Columns.Add(descriptionColumn);

            DataGridViewTextBoxColumn currentTypeColumn = new DataGridViewTextBoxColumn();
            currentTypeColumn.HeaderText = "Ancien type";
            currentTypeColumn.ReadOnly = true;
            mWallListDialog.dataGridView.Columns.Add(currentTypeColumn);
            
            // This fixed list only serves as the column's default source. Each row's combo cell
            // gets its own source built from the server's types below.
            List<String> types = new List<string>();
            types.Add("A");
            types.Add("B");
            types.Add("C");
            types.Add("D");

            DataGridViewComboBoxColumn cmbColumn = new DataGridViewComboBoxColumn();
            cmbColumn.DataSource = types.ToArray();
            cmbColumn.HeaderText = "Nouveau type";
            cmbColumn.SortMode = DataGridViewColumnSortMode.Automatic;
            cmbColumn.FlatStyle = FlatStyle.Flat;
            mWallListDialog.dataGridView.Columns.Add(cmbColumn);

            DataGridViewTextBoxColumn countColumn = new DataGridViewTextBoxColumn();
            countColumn.HeaderText = "Nbre de parois";
            countColumn.ReadOnly = true;
            mWallListDialog.dataGridView.Columns.Add(countColumn);

            if(wallStructureData.WallAffectationDatas != null)
            {
                foreach (SoldaRixWallAffectationsDatas.WallAffectationData wallData in wallStructureData.WallAffectationDatas)
                {
                    string description = "error";
                    string currentType = "error";
                    string count = "error";
                    bool checkBox = true;

                    // Every entry is marked for processing when shown, so if the user cancels, all
                    // entries keep Compute true.
                    wallData.Compute = true;

                    // The old type shown is the type of the group's first wall. An empty group
                    // keeps "error" in that column and shows a count of 0.
                    List<WallInfo> wallInfos = wallData.GetWallInfos(mSoldaRixDocument.BatimentAnalyser);
                    if(wallInfos.Count() > 0)
                    {
                        currentType = wallInfos[0].mWall.WallType.Name;
                    }
                    count = wallInfos.Count.ToString();
                    description = wallData.Description;
                    
                    // The new-type cell starts with a placeholder that the first server type name
                    // replaces in the loop below.
                    mWallListDialog.dataGridView.Rows.Add(new Object[] { checkBox, description, currentType, "unaffected", count });

                    // The row just added is the last one, and cell 3 is the combo column.
                    DataGridViewComboBoxCell comboBoxCell = (DataGridViewComboBoxCell)this.mWallListDialog.dataGridView.Rows[
                        this.mWallListDialog.dataGridView.RowCount-1].Cells[3];
                    List<SoldaRixWallAffectationsDatas.WallTypeData> wallTypeDatas =  wallData.GetWallTypes(wallStructureData);
                    
                    types = new List<string>();
                    // Collects the type names the server allows for this group. For the names [T1,
                    // T2], the cell shows T1 and offers both.
                    foreach(var type in wallTypeDatas)
                    {
                        if (comboBoxCell.Value == "unaffected")
                        {
                            comboBoxCell.Value = type.Name;
                        }
                        types.Add(type.Name);
                    }

                    comboBoxCell.DataSource = types.ToArray();

                    // With fewer than two names there is nothing to choose, so the cell is locked
                    // and its drop-down hidden. For [T1], the cell shows T1 as plain text.
                    if (types.Count() < 2)
                    {
                        comboBoxCell.ReadOnly = true;
                        comboBoxCell.DisplayStyle = DataGridViewComboBoxDisplayStyle.Nothing;
                    }
                }
            }
            
            mWallListDialog.dataGridView.Columns[0].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            mWallListDialog.dataGridView.Columns[1].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            mWallListDialog.dataGridView.Columns[2].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            mWallListDialog.dataGridView.Columns[3].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            mWallListDialog.dataGridView.Columns[4].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;

            // Lets a combo pick be committed to the cell as soon as it changes, without leaving
            // the cell first.
            mWallListDialog.dataGridView.EditingControlShowing += 
                new DataGridViewEditingControlShowingEventHandler(dataGridView_EditingControlShowing);

            mWallListDialog.CloseButton.Text = "Appliquer";

            string title = "Configurer les cloisons";
            if(ExternalWallModes == true)
            {
                title = "Configurer les contre cloisons";
            }
            mWallListDialog.Text = title;
            
            bool ret = false;
            // On OK, row i is read back into the i-th entry. For example, a cell showing T2 with
            // the source [T1, T2] sets CurrentWallType to 1, and an unchecked row sets Compute to
            // false.
            if(mWallListDialog.ShowDialog() == DialogResult.OK)
            {
                ret = true;
                int index = 0;
                if (wallStructureData.WallAffectationDatas != null)
                {
                    foreach (SoldaRixWallAffectationsDatas.WallAffectationData wallData in wallStructureData.WallAffectationDatas)
                    {
                        DataGridViewCheckBoxCell cbCell = (DataGridViewCheckBoxCell)this.mWallListDialog.dataGridView.Rows[index].Cells[0];
                        wallData.Compute = Convert.ToBoolean(cbCell.Value);

                        DataGridViewComboBoxCell comboBoxCell = (DataGridViewComboBoxCell)this.mWallListDialog.dataGridView.Rows[index].Cells[3];
                        // The stored value is the position of the chosen name in the cell's data
                        // source (its Items stay empty). IndexOf gives -1 if the value is not among them.
                        wallData.CurrentWallType = ((System.Collections.IList)comboBoxCell.DataSource).IndexOf(comboBoxCell.Value);
                        index++;
                    }
                }
            }

            mWallListDialog.Dispose();
            return ret;
        }
        /// <summary>
        /// The grid can reuse the same editing control for several cells, so the handler is removed
        /// before it is added to keep it attached only once.
        /// </summary>
        private void dataGridView_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            mComboBox = e.Control as ComboBox;
            if (mComboBox != null)
            {
                mComboBox.SelectedIndexChanged -= new EventHandler(comboBox_SelectedIndexChanged);
                mComboBox.SelectedIndexChanged += new EventHandler(comboBox_SelectedIndexChanged);
            }
        }
        /// <summary>
        /// Copies the combo box's selected name into column 3 of the current row, so the grid holds
        /// the new value even while the cell is still being edited.
        /// </summary>
        void EndEdit()
        {
            if (mComboBox != null)
            {
                this.mWallListDialog.dataGridView[3, mWallListDialog.dataGridView.CurrentCell.RowIndex].Value = 
                    mComboBox.SelectedItem as string;
            }
        }
        /// <summary>
        /// BeginInvoke queues EndEdit to run after the selection-change event has finished, rather
        /// than writing the cell from inside the event.
        /// </summary>
        void comboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            mComboBox.BeginInvoke(new MethodInvoker(EndEdit));
        }

        /// <summary>
        /// Combines the mState flags of the concerned walls with OR, using the same room rule as
        /// Execute, and asks one Yes/No question per problem flag that is set. It returns false
        /// only if the user answers No.
        /// </summary>
        bool AnalyseWallsAndAskUser()
        {
            String wallKindName = "Cloisons";
            if (ExternalWallModes == true)
            {
                wallKindName = "Contre Cloisons";
            }

            WallInfo.EParoiState error = WallInfo.EParoiState.KStateOK;
            foreach (WallInfo wall in mConcernedWalls)
            {
                if (ExternalWallModes == true &&
                        (wall.mExteriorRooms.Count > 0 && wall.mInteriorRooms.Count > 0))
                {
                    continue;
                }
                else if (ExternalWallModes == false &&
                        (wall.mExteriorRooms.Count == 0 || wall.mInteriorRooms.Count == 0))
                {
                    continue;
                }

                // For example, one wall with the unconfigured-room flag and another with the
                // multiple-levels flag set both bits, so the first and third questions are asked
                // in turn.
                error |= wall.mState;
            }

            TaskDialogResult dialogResult = TaskDialogResult.None;
            
            // After a No, no further dialog is shown and the method returns false. If no flag is
            // set, no dialog appears, the result stays None and the method returns true.
            if ((error & WallInfo.EParoiState.KStateRoomUnitialized) ==
                WallInfo.EParoiState.KStateRoomUnitialized)
            {
                dialogResult = TaskDialog.Show(
                    "Configurer les " + wallKindName,
                    "Certaines pièces n’ont pas été configurées.\r\n" +
                    "Les cloisons débouchant sur ces pièces ne seront pas configurées.\r\n" +
                    "Souhaitez-vous continuer ?", TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No);
            }
            // A Yes to an earlier question lets later questions appear. Each question appears only
            // if its own flag is in the combined value.
            if (dialogResult != TaskDialogResult.No && (error & WallInfo.EParoiState.kStateMultipleRoomConfigurations) ==
                WallInfo.EParoiState.kStateMultipleRoomConfigurations)
            {
                dialogResult = TaskDialog.Show(
                    "Configurer les " + wallKindName, "Certaines " + wallKindName + " courent sur " +
                    "plusieurs pièces de typologie différentes.\r\n" +
                    "Veuillez modifier le dessin afin de le corriger.\r\n" +
                    "Souhaitez-vous poursuivre en ignorant ces " + wallKindName + " ?  ",
                    TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No);
            }
            if (dialogResult != TaskDialogResult.No && (error & WallInfo.EParoiState.kStateMultipleLevels) ==
                WallInfo.EParoiState.kStateMultipleLevels)
            {
                dialogResult = TaskDialog.Show(
                    "Configurer les " + wallKindName, "Certaines " + wallKindName + " courent sur " +
                    "plusieurs étages différents.\r\n" +
                    "Veuillez modifier le dessin afin de le corriger.\r\n" +
                    "Souhaitez-vous poursuivre en ignorant ces " + wallKindName + " ?  ",
                    TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No);
            }
            if (dialogResult == TaskDialogResult.No)
            {
                return false;
            }


            return true;
        }

        /// <summary>
        /// Enables the command only when there is an active document and the document manager has a
        /// matching SoldaRix document, the same lookup Execute does first.
        /// </summary>
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            if (applicationData.ActiveUIDocument == null)
                return false;

            SoldaRixDocument soldaRixDocument = SoldaRixApplication.App.DocumentMgr.FindDocument(
                    applicationData.ActiveUIDocument.Document);
            if (soldaRixDocument == null)
                return false;

            return true;
        }
    }
}
