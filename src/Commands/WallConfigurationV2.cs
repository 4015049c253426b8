/*
 * Revit external command that configures non-bearing walls. The user first picks which walls to
 * include: the current selection, the walls on the current view's level, or all walls. The
 * building analyser's walls are then filtered into mConcernedWalls: interior partitions or lining
 * walls, depending on ExternalWallModes. Execute fills the fields before opening the progress
 * dialog, and that dialog's Shown handler uses them to warn about wall states, send the walls to
 * the server and open the configuration dialog. ShowServerWallListDialog and the combo-box
 * handlers form a separate grid editor that shares mWallListDialog and mComboBox.
 */
#region Namespaces.
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Diagnostics;
using System.Windows.Forms;
using System.Collections.Generic;
using Autodesk;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.Attributes;
using SoldaRix.Datas;
using SoldaRix.Dialogs;
using WallInfo = SoldaRix.Datas.WallInfo;
using ComboBox = System.Windows.Forms.ComboBox;
#endregion // Namespaces

namespace SoldaRix.Commands
{
    [Transaction(TransactionMode.Manual)]
    public class WallConfigurationV2 : IExternalCommand, IExternalCommandAvailability
    {
        /// <summary>
        /// Walls kept by the filter in Execute; read later by AnalyseWallsAndAskUser and sent to
        /// the server in ProgressBarLoaded.
        /// </summary>
        private List<WallInfo> mConcernedWalls;

        private Document mDocument;
        private UIDocument mUIDocument;

        /// <summary>
        /// Add-in document found for mDocument; its BatimentAnalyser supplies the walls and their
        /// room and state data.
        /// </summary>
        private SoldaRixDocument mSoldaRixDocument;

        /// <summary>
        /// Grid dialog built by ShowServerWallListDialog; EndEdit writes into its column 3.
        /// </summary>
        private WallListDialog mWallListDialog;

        /// <summary>
        /// Combo box currently editing a grid cell, set in dataGridView_EditingControlShowing and
        /// read by EndEdit.
        /// </summary>
        private ComboBox mComboBox;

        /// <summary>
        /// False selects walls with rooms on both sides; true selects walls with at least one side
        /// without rooms. It also picks the French dialog titles.
        /// </summary>
        public bool ExternalWallModes { get; set; }

        /// <summary>
        /// Set just before ShowDialog so the Shown handler can update and close it.
        /// </summary>
        private ProgressBarDialog Progress { get; set; }

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            mUIDocument = commandData.Application.ActiveUIDocument;
            mDocument = mUIDocument.Document;

            // A Revit document unknown to the add-in manager ends the command with Succeeded and
            // no dialog.
            mSoldaRixDocument = SoldaRixApplication.App.DocumentMgr.FindDocument(mDocument);

            if (mSoldaRixDocument == null)
            {
                return Result.Succeeded;
            }

            // Re-initialising the analyser before its wall list is read keeps wall and room data
            // in line with the model.
            if (mSoldaRixDocument.BatimentAnalyser != null && mSoldaRixDocument.BatimentAnalyser.NeedUpdate)
                mSoldaRixDocument.BatimentAnalyser.ReInit();




            bool onlyOnSelectedWalls = false;
            bool onlyOnLevelWalls = false;
            SelectWallsConfigurationDialog selectionDialog = new SelectWallsConfigurationDialog();

            // Disable selectedwalls button if not selection
            if (mUIDocument.Selection.GetElementIds().Count == 0)
            {
                selectionDialog.radioButton_selectedwalls.Enabled = false;
                // If currentlevel button is enable, check it, else justcheck allwalls
                if (selectionDialog.radioButton_levelwalls.Enabled == true)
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


            // Cancelling is reported to Revit as Succeeded, so no error is shown.
            if (selectionDialog.ShowDialog() != DialogResult.OK)
            {
                selectionDialog.Dispose();
                return Result.Succeeded;
            }

            // At most one radio button is checked. If neither of these two is checked, both flags
            // stay false and all walls are kept.
            if (selectionDialog.radioButton_selectedwalls.Checked)
            {
                onlyOnSelectedWalls = true;
            }

            if (selectionDialog.radioButton_levelwalls.Checked)
            {
                onlyOnLevelWalls = true;
            }
            selectionDialog.Dispose();
            // Initiate wall list, all interior or exterior walls depending on ExternalWallModes
            mConcernedWalls = new List<WallInfo>();
            foreach (WallInfo wi in mSoldaRixDocument.BatimentAnalyser.mWalls)
            {
                // Skips walls deleted from the model since the analyser recorded them.
                if (wi.mWall.IsValidObject)
                {
                    // With ExternalWallModes false, the wall needs both interior and exterior
                    // rooms. Example: 2 and 1 rooms pass the first clause, and the second clause
                    // holds because the mode is off. With ExternalWallModes true, at least one
                    // side must have no room. Example: 0 interior and 1 exterior fails the first
                    // clause's room test but the mode passes it, and the zero count passes the
                    // second.
                    if ((ExternalWallModes || (wi.mInteriorRooms.Count > 0 && wi.mExteriorRooms.Count > 0))
                        && (!ExternalWallModes || wi.mInteriorRooms.Count == 0 || wi.mExteriorRooms.Count == 0))
                    {
                        // Bearing walls are never added, whatever scope was chosen.
                        if (!wi.IsBearing)
                        {
                            // only on selected walls
                            if (onlyOnSelectedWalls)
                            {
                                // Keeps the wall only if its element id is in the current Revit
                                // selection.
                                if (mUIDocument.Selection.GetElementIds().Where(x => x == wi.mWall.Id).Count() > 0)
                                {
                                    mConcernedWalls.Add(wi);
                                }
                            }
                            // only on current level walls
                            else if (onlyOnLevelWalls)
                            {
                                // With no active view or no level on it, no wall passes, so the
                                // list stays empty in level mode.
                                if (SoldaRixApplication.App.ViewMgr.mRealActiveView != null && SoldaRixApplication.App.ViewMgr.mRealActiveView.GenLevel != null && SoldaRixApplication.App.ViewMgr.mRealActiveView.GenLevel.Id == wi.mWall.LevelId)
                                {
                                    mConcernedWalls.Add(wi);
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
            // ShowDialog blocks until ProgressBarLoaded closes the dialog. The analysis, server
            // request and dialog opening all run from its Shown event, while the progress bar is
            // visible.
            Progress = new ProgressBarDialog();
            Progress.Shown += ProgressBarLoaded;
            Progress.ShowDialog();
            Progress.Dispose();

            return Result.Succeeded;
        }

        private void ProgressBarLoaded(object sender, EventArgs e)
        {
            // Progress moves from 0 to 10 before the server call and is not updated after it.
            Progress.UpdateStatus("Analyse datas", 0);
            // When the user answers No to a warning, the dialog is closed and no server request is
            // made.
            if (AnalyseWallsAndAskUser() == false)
            {
                Progress.Close();
                return;
            }
            Progress.UpdateStatus("Send datas to server", 10);
            // Sends the filtered walls; a null reply skips the configuration dialog and only
            // closes the progress bar.
            SoldaRixWallAffectationsDatasV2 wallStructureData = SoldaRixServerConnection.RequestSoldaRixWallAffectationsDatasV2(mConcernedWalls, false);


            if (wallStructureData != null)
            {
                wallStructureData.Initialise(mSoldaRixDocument, mConcernedWalls);

                /* Show Confimrations panels*/


                SoldaRixApplication.App.CurrentConfigurationMgrDialogV3 = new ConfigurationMgrDialogV3(wallStructureData, mSoldaRixDocument);
                // Opened modeless and owned by Revit's main window. It is stored on the
                // application object, so it stays open after the command returns.
                SoldaRixApplication.App.CurrentConfigurationMgrDialogV3.Show(new WindowHandle(Process.GetCurrentProcess().MainWindowHandle));
            }
            Progress.Close();
        }

        /// <summary>
        /// Wraps a raw window handle as an IWin32Window so it can be given as the owner to
        /// Form.Show.
        /// </summary>
        public class WindowHandle : IWin32Window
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
        /// StringWriter reports UTF-16 by default. Overriding Encoding makes writers that read it,
        /// such as an XML writer's declaration, report UTF-8 instead.
        /// </summary>
        public class Utf8StringWriter : StringWriter
        {
            public override Encoding Encoding
            {
                get { return Encoding.UTF8; }
            }
        }

        /// <summary>
        /// Builds a five-column grid with one row per server affectation and shows it modally. On
        /// OK it writes each row's checkbox and chosen type back into the matching affectation, in
        /// list order. Returns true only on OK; the ref argument itself is never replaced.
        /// </summary>
        public bool ShowServerWallListDialog(ref SoldaRixWallAffectationsDatas wallStructureData)
        {
            mWallListDialog = new WallListDialog();

            // Initialize DATA GRID.
            DataGridViewCheckBoxColumn validColumn = new DataGridViewCheckBoxColumn();
            // Column order matters: index 0 (checkbox) and index 3 (new type) are read back by
            // position after OK and by EndEdit.
            validColumn.HeaderText = "A traiter";
            mWallListDialog.dataGridView.Columns.Add(validColumn);
            DataGridViewTextBoxColumn serverTypeColumn = new DataGridViewTextBoxColumn();
            serverTypeColumn.HeaderText = "Type de paroi";
            serverTypeColumn.ReadOnly = true;
            mWallListDialog.dataGridView.Columns.Add(serverTypeColumn);
            DataGridViewTextBoxColumn existingTypeColumn = new DataGridViewTextBoxColumn();
            existingTypeColumn.HeaderText = "Ancien type";
            existingTypeColumn.ReadOnly = true;
            mWallListDialog.dataGridView.Columns.Add(existingTypeColumn);
            // Default choices for the whole column; each row's cell gets its own server-provided
            // list below.
            List<string> types = new List<string>();
            types.Add("A");
            types.Add("B");
            types.Add("C");
            types.Add("D");
            DataGridViewComboBoxColumn proposedTypeColumn = new DataGridViewComboBoxColumn();
            proposedTypeColumn.DataSource = types.ToArray();
            proposedTypeColumn.HeaderText = "Nouveau type";
            proposedTypeColumn.SortMode = DataGridViewColumnSortMode.Automatic;
            proposedTypeColumn.FlatStyle = FlatStyle.Flat;
            mWallListDialog.dataGridView.Columns.Add(proposedTypeColumn);
            DataGridViewTextBoxColumn wallCountColumn = new DataGridViewTextBoxColumn();
            wallCountColumn.HeaderText = "Nbre de parois";
            wallCountColumn.ReadOnly = true;
            mWallListDialog.dataGridView.Columns.Add(wallCountColumn);

            if (wallStructureData.WallAffectationDatas != null)
            {
                foreach (SoldaRixWallAffectationsDatas.WallAffectationData wallAffectationData in wallStructureData.WallAffectationDatas)
                {
                    string wallDescription = "error";
                    string wallType = "error";
                    string wallOccurency = "error";
                    // Compute by default. the sending message server in acutallly a request
                    bool compute = wallAffectationData.Compute = true;
                    List<WallInfo> wallInfos = wallAffectationData.GetWallInfos(mSoldaRixDocument.BatimentAnalyser);

                    // The old type shown is the type of the first wall. With no walls it stays
                    // "error" and the count shows 0.
                    if (wallInfos.Count() > 0)
                    {
                        wallType = wallInfos[0].mWall.WallType.Name;
                    }
                    wallOccurency = wallInfos.Count.ToString();
                    wallDescription = wallAffectationData.Description;
                    // Initialize Datagrid view
                    mWallListDialog.dataGridView.Rows.Add(new Object[] { compute, wallDescription, wallType, "unaffected", wallOccurency });
                    // Initialize Cell
                    DataGridViewComboBoxCell responseTypeCell = (DataGridViewComboBoxCell)mWallListDialog.dataGridView.Rows[mWallListDialog.dataGridView.RowCount - 1].Cells[3];
                    // get server structure datas
                    List<SoldaRixWallAffectationsDatas.WallTypeData> wallTypeDatas = wallAffectationData.GetWallTypes(wallStructureData);
                    List<string> responseTypes = new List<string>();
                    foreach (SoldaRixWallAffectationsDatas.WallTypeData d in wallTypeDatas)
                    {
                        // Only the first type replaces the placeholder, so the cell starts on the
                        // first server type. Example: types X and Y give initial value X and
                        // choices [X, Y].
                        if (responseTypeCell.Value == "unaffected")
                        {
                            responseTypeCell.Value = d.Name;
                        }
                        responseTypes.Add(d.Name);
                    }
                    responseTypeCell.DataSource = responseTypes.ToArray();

                    // With zero or one choice, the cell is locked and draws no drop-down arrow,
                    // since there is nothing to pick.
                    if (responseTypes.Count() < 2)
                    {
                        responseTypeCell.ReadOnly = true;
                        responseTypeCell.DisplayStyle = DataGridViewComboBoxDisplayStyle.Nothing;
                    }
                }
            }

            // Align header column and data in middle
            mWallListDialog.dataGridView.Columns[0].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            mWallListDialog.dataGridView.Columns[1].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            mWallListDialog.dataGridView.Columns[2].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            mWallListDialog.dataGridView.Columns[3].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            mWallListDialog.dataGridView.Columns[4].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;

            // Lets the handler attach to each combo box the grid creates for editing.
            mWallListDialog.dataGridView.EditingControlShowing += new DataGridViewEditingControlShowingEventHandler(dataGridView_EditingControlShowing);

            mWallListDialog.CloseButton.Text = "Appliquer";

            string name = "Configurer les cloisons";
            if (ExternalWallModes)
            {
                name = "Configurer les contre cloisons";
            }
            mWallListDialog.Text = name;

            bool result = false;
            // Rows were added in the same order as WallAffectationDatas, so counter i pairs each
            // row with its data.
            if (mWallListDialog.ShowDialog() == DialogResult.OK)
            {
                result = true;
                int i = 0;
                if (wallStructureData.WallAffectationDatas != null)
                {
                    foreach (SoldaRixWallAffectationsDatas.WallAffectationData wallAffectationData in wallStructureData.WallAffectationDatas)
                    {
                        // Update checked
                        DataGridViewCheckBoxCell checkCell = (DataGridViewCheckBoxCell)mWallListDialog.dataGridView.Rows[i].Cells[0];
                        wallAffectationData.Compute = Convert.ToBoolean(checkCell.Value);
                        // Update selected response type
                        DataGridViewComboBoxCell responseTypeCell = (DataGridViewComboBoxCell)mWallListDialog.dataGridView.Rows[i].Cells[3];
                        // The choice is stored as an index into the cell's data source (its Items
                        // stay empty); a value not in the list gives -1.
                        wallAffectationData.CurrentWallType = ((System.Collections.IList)responseTypeCell.DataSource).IndexOf(responseTypeCell.Value);
                        i++;
                    }
                }
            }
            // The dialog is disposed on every path, after the results have been read.
            mWallListDialog.Dispose();
            return result;
        }

        /// <summary>
        /// Keeps the editing combo box in mComboBox so EndEdit can read its selection.
        /// </summary>
        private void dataGridView_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            mComboBox = e.Control as ComboBox;
            if (mComboBox != null)
            {
                // Remove an existing event-handler, if present, to avoid 
                // adding multiple handlers when the editing control is reused.
                mComboBox.SelectedIndexChanged -= new EventHandler(ComboBox_SelectedIndexChanged);

                // Add the event handler. 
                mComboBox.SelectedIndexChanged += new EventHandler(ComboBox_SelectedIndexChanged);
            }
        }

        /// <summary>
        /// Copies the combo's selected string into column 3 of the current row, so the cell value
        /// follows the choice right away instead of waiting for editing to end.
        /// </summary>
        private void EndEdit()
        {
            if (mComboBox != null)
            {
                // Il faut placer cette valeur en dure sinon l'index est decalé
                mWallListDialog.dataGridView[3, mWallListDialog.dataGridView.CurrentCell.RowIndex].
                   Value = mComboBox.SelectedItem as string;
            }
        }
        private void ComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // This event occurs before the cell value is updated. Use 
            // BeginInvoke to update the status after the cell value changes.
            mComboBox.BeginInvoke(new MethodInvoker(EndEdit));
        }

        /// <summary>
        /// Combines the state flags of the concerned walls and asks a Yes/No question for each
        /// problem flag present. Returns false only if the user answers No. With no problem flags,
        /// no dialog appears and the result is true.
        /// </summary>
        private bool AnalyseWallsAndAskUser()
        {
            string title = "Cloisons";
            if (ExternalWallModes)
            {
                title = "Contre Cloisons";
            }
            // Flags are OR-ed across walls, so one affected wall is enough to raise its warning.
            WallInfo.EParoiState state = WallInfo.EParoiState.KStateOK;
            foreach (WallInfo wi in mConcernedWalls)
            {
                // The same interior/exterior test as in Execute, written with the clauses
                // reversed.
                if (!ExternalWallModes || (wi.mExteriorRooms.Count <= 0 || wi.mInteriorRooms.Count <= 0))
                {
                    if (ExternalWallModes || (wi.mExteriorRooms.Count > 0 && wi.mInteriorRooms.Count > 0))
                    {
                        state |= wi.mState;
                    }
                }
            }
            // After a "No", no further warning is shown and the analysis stops. Example: "No" to
            // unconfigured rooms stops before the multiple levels warning.
            TaskDialogResult dlgResponse = TaskDialogResult.None;
            // Each test masks one flag so it stays true whatever other flags are set. Example:
            // uninitialised rooms plus multiple levels. Yes to the first question skips the second
            // test, as its flag is absent, and asks the third.
            if ((state & WallInfo.EParoiState.KStateRoomUnitialized) == WallInfo.EParoiState.KStateRoomUnitialized)
            {
                dlgResponse = TaskDialog.Show(
                   "Configurer les " + title,
                   "Certaines pièces n’ont pas été configurées.\r\nLes cloisons débouchant sur ces pièces ne seront pas configurées.\r\nSouhaitez-vous continuer ?",
                   TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No);
            }
            if (dlgResponse != TaskDialogResult.No && (state & WallInfo.EParoiState.kStateMultipleRoomConfigurations) == WallInfo.EParoiState.kStateMultipleRoomConfigurations)
            {
                dlgResponse = TaskDialog.Show(
                   "Configurer les " + title,
                   "Certaines " + title + " courent sur plusieurs pièces de typologie différentes.\r\nVeuillez modifier le dessin afin de le corriger.\r\nSouhaitez-vous poursuivre en ignorant ces " + title + " ?  ",
                   TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No);

            }
            if (dlgResponse != TaskDialogResult.No && (state & WallInfo.EParoiState.kStateMultipleLevels) == WallInfo.EParoiState.kStateMultipleLevels)
            {
                dlgResponse = TaskDialog.Show(
                   "Configurer les " + title,
                   "Certaines " + title + " courent sur plusieurs étages différents.\r\nVeuillez modifier le dessin afin de le corriger.\r\nSouhaitez-vous poursuivre en ignorant ces " + title + " ?  ",
                   TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No);
            }
            // None, meaning no question was asked, counts as agreement, as does Yes to the last
            // question shown.
            if (dlgResponse == TaskDialogResult.No)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Enables the command only when a document is active and the add-in manager knows it, the
        /// same lookup that Execute repeats.
        /// </summary>
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            if (applicationData.ActiveUIDocument != null && SoldaRixApplication.App.DocumentMgr.FindDocument(applicationData.ActiveUIDocument.Document) != null)
            {
                return true;
            }
            return false;
        }
    }
}
