using System.Collections.Generic;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using SoldaRix.Datas;
using SoldaRix.Dialogs;
using System.Windows.Forms;
using System.Drawing;
using Color = System.Drawing.Color;
using System;

namespace SoldaRix.Commands
{
  /// <summary>
  /// Shows every room in the document with its level and configuration type, and lets the user edit
  /// the type. Edits are applied to the analyser's RoomInfo objects while the dialog is open.
  /// </summary>
  [Transaction(TransactionMode.Manual)]
  public class RoomListCommand : IExternalCommand, IExternalCommandAvailability
  {
    private RoomListTaggerDialog mRoomListTaggerDialog = null;
    private ComboBox mComboBox = null;

    /// <summary>
    /// L'objet Document est le document ouvert dans Revit.
    /// </summary>
    Document mDocument = null;
    UIDocument mUIDocument = null;

    /// <summary>mSoldaRixDocument
    /// cet objet est associé à un Document mais ne sert que pour SoldaRix
    /// </summary>
    SoldaRixDocument mSoldaRixDocument = null;

    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
      mUIDocument = commandData.Application.ActiveUIDocument;
      mDocument = mUIDocument.Document;

      // The command does nothing unless a building has already been selected for this document,
      // which is what creates the SoldaRix document.
      mSoldaRixDocument = SoldaRixApplication.App.DocumentMgr.FindDocument(mDocument);
      if(mSoldaRixDocument == null)
      {
        return Result.Succeeded;
      }

      // The dialog runs modally inside an open transaction, so any model change made from its
      // handlers falls within this transaction.
      using (Transaction transaction = new Transaction(mDocument, "SoldaRix_RoomList"))
      {
        transaction.Start();

        // voir le fonction pour le détail
        ShowRoomListTaggerDialog();
        // Selecting only the invalid id clears the Revit selection that row clicks set while the
        // dialog was open.
        ElementId invalidId = ElementId.InvalidElementId;
        List<ElementId> invalidIds = new List<ElementId>();
        invalidIds.Add(invalidId);
        mUIDocument.Selection.SetElementIds(invalidIds);
        transaction.Commit();
      }

      // Room types may have changed, so the ribbon buttons are refreshed after the transaction
      // commits.
      SoldaRixApplication.App.UpdatePanelButtons();
      return Result.Succeeded;

    }
    /// <summary>
    /// Enabled only when the active document has an associated SoldaRix document.
    /// </summary>
    public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
    {
      Document document = null;
      UIDocument uiDoc = applicationData.ActiveUIDocument;
      if (uiDoc != null)
      {
        document = uiDoc.Document;
        SoldaRixDocument soldaRixDocument = SoldaRixApplication.App.DocumentMgr.FindDocument(document);

        if (soldaRixDocument != null)
          return true;
      }
      return false;

    }
    public bool ShowRoomListTaggerDialog()
    {
      mRoomListTaggerDialog = new RoomListTaggerDialog();

      // recherche de la liste des pièces de type soldarix
      DataGridViewTextBoxColumn column;
      column = new DataGridViewTextBoxColumn();
      column.HeaderText = "Pièce";
      column.ReadOnly = true;
      mRoomListTaggerDialog.dataGridView.Columns.Add(column);

      column = new DataGridViewTextBoxColumn();
      column.HeaderText = "Etage";
      column.ReadOnly = true;
      mRoomListTaggerDialog.dataGridView.Columns.Add(column);

      DataGridViewComboBoxColumn colCB;
      colCB = new DataGridViewComboBoxColumn();
		
      // mConfigurationRoomTypes de doit pas contenir ? 
  		List<string> types = new List<string>();
      // The "?" entry is placed first and means "no type". EndEdit turns it back into an empty
      // kind, so a configured type named "?" could never be stored.
      types.Add("?");
      types.AddRange(mSoldaRixDocument.ConfigurationRoomTypes);
		  colCB.DataSource = types.ToArray();
		
      colCB.HeaderText = "Configuration";
      colCB.SortMode = DataGridViewColumnSortMode.Automatic;
      colCB.FlatStyle = FlatStyle.Flat;
      mRoomListTaggerDialog.dataGridView.Columns.Add(colCB);

      // editing control show.
      mRoomListTaggerDialog.dataGridView.EditingControlShowing += new DataGridViewEditingControlShowingEventHandler(dataGridView_EditingControlShowing);
      mRoomListTaggerDialog.dataGridView.SelectionChanged += new System.EventHandler(this.DataGrid_SelectionChanged);

      FilteredElementCollector rooms = new FilteredElementCollector(mDocument);
      rooms.OfCategory( Autodesk.Revit.DB.BuiltInCategory.OST_Rooms );

      Autodesk.Revit.DB.Architecture.Room room = null;
      // Rooms the analyser does not know return a null RoomInfo and are left out of the grid.
      foreach (Autodesk.Revit.DB.Element e in rooms)
      {
        room = e as Autodesk.Revit.DB.Architecture.Room;

        RoomInfo roomInfo = mSoldaRixDocument.BatimentAnalyser.FindRoomInfo(room);

        string roomType = "?";
        if(roomInfo != null)
        {
          // A room without a type shows the "?" entry.
          if (roomInfo.mRoomKind != "")
          {
            roomType = roomInfo.mRoomKind;
          }
          bool roomIsOpen = roomInfo.mIsOpen;

          // An open room shows "Pas de limite" in place of its kind. That text is not in the combo
          // list, so its cell is made a text cell below.
          if (roomIsOpen)
          {
            roomType = "Pas de limite";
          }

          bool roomInLevel = true;

          if (roomInfo.mLevel == null)
          {
            roomInLevel = false;
          }
          // "Non placée" is used when the room has no analyser level, which also avoids a null
          // dereference on the level name.
          String sLevel = roomInLevel ? roomInfo.mLevel.mLevel.Name : "Non placée";

          // Column order (name, level, type) must match the columns added above. Cell index 2
          // below is the type column.
          int row = mRoomListTaggerDialog.dataGridView.Rows.Add(room.Name, sLevel, roomType);

          if (roomIsOpen)
          {
            mRoomListTaggerDialog.dataGridView.Rows[row].Cells[2] = new DataGridViewTextBoxCell() { Value = roomType };
            mRoomListTaggerDialog.dataGridView.Rows[row].Cells[2].Style.ForeColor = Color.Red;
            mRoomListTaggerDialog.dataGridView.Rows[row].Cells[2].ErrorText = "SoldaRix ne peut exploiter cette pièce, elle n’est limitée par aucune paroi";
            mRoomListTaggerDialog.dataGridView.Rows[row].Cells[2].ReadOnly = true;
          }
          // When a room is both open and unplaced, this runs second, so the level message replaces
          // the open-room message.
          if (roomInLevel == false)
          {
            mRoomListTaggerDialog.dataGridView.Rows[row].Cells[2].Style.ForeColor = Color.Red;
            mRoomListTaggerDialog.dataGridView.Rows[row].Cells[2].ErrorText = "SoldaRix ne peut exploiter cette pièce, elle n’est pas placée dans un niveau";
            mRoomListTaggerDialog.dataGridView.Rows[row].Cells[2].ReadOnly = true;
          }

        }
      }

      mRoomListTaggerDialog.dataGridView.AutoResizeColumns();
      mRoomListTaggerDialog.dataGridView.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
      mRoomListTaggerDialog.dataGridView.Columns[0].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
      mRoomListTaggerDialog.dataGridView.Columns[1].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
      // This must run before ShowDialog, because the label is only refreshed again after an edit.
      UpdateRoomStatusLabel();
      mRoomListTaggerDialog.ShowDialog();
      mRoomListTaggerDialog.Dispose();

      return true;
    }

    private void UpdateRoomStatusLabel()
    {
      // mettre à jour le label en donnant le nombre de pièces non configurées.
      int nbOfRoom = 0;
      int nbOfTypedRooms = 0;
      int nbOfOpenRooms = 0;
      mSoldaRixDocument.BatimentAnalyser.CountRoomInfo(ref nbOfRoom, ref nbOfTypedRooms, ref nbOfOpenRooms);
      // CountRoomInfo's second count is the rooms that have a type, so this counts the rooms still
      // to configure. For example, 10 rooms with 3 typed gives 7.
      int nbOfNonSpecifiedRooms = nbOfRoom - nbOfTypedRooms;


      if (nbOfNonSpecifiedRooms > 0)
      {
        mRoomListTaggerDialog.unaffectedRoomsLabel.ForeColor = System.Drawing.Color.FromArgb(255, 0, 0);
        mRoomListTaggerDialog.unaffectedRoomsLabel.Text = "Nombre de pièces non configurées : " + nbOfNonSpecifiedRooms.ToString();
      }
      else
      {
        mRoomListTaggerDialog.unaffectedRoomsLabel.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
        mRoomListTaggerDialog.unaffectedRoomsLabel.Text = "Toutes les pièces sont configurées";
      }
    }
    #region controle et event de la combo box
    /// <summary>
    /// The grid reuses one editing ComboBox. Removing the handler before adding it keeps it
    /// attached once, so one change does not fire EndEdit several times.
    /// </summary>
    void dataGridView_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
    {
      mComboBox = e.Control as ComboBox;
      if (mComboBox != null)
      {
        mComboBox.SelectedIndexChanged -= new EventHandler(ComboBox_SelectedIndexChanged);
        mComboBox.SelectedIndexChanged += new EventHandler(ComboBox_SelectedIndexChanged);
      }
    }

    private void DataGrid_SelectionChanged(object sender, System.EventArgs e)
    {
      // Without a current cell (rows being added, selection cleared) there is no room to select.
      // Rooms are looked up by the name in column 0, so duplicate room names resolve to one RoomInfo.
      if (mRoomListTaggerDialog.dataGridView.CurrentCell == null)
        return;
      int selectedRowIndice = mRoomListTaggerDialog.dataGridView.CurrentCell.RowIndex;

      String roomName = mRoomListTaggerDialog.dataGridView[0, selectedRowIndice].Value as System.String;
      RoomInfo roominfo =  mSoldaRixDocument.BatimentAnalyser.FindRoomInfoByName(roomName);

      ICollection<ElementId> ids = new List<ElementId>();
      ids.Add(roominfo.mRoom.Id);
      mUIDocument.Selection.SetElementIds(ids);

    }

    void ComboBox_SelectedIndexChanged(object sender, EventArgs e)
    {
      // EndEdit is deferred with BeginInvoke so it runs after the combo box has finished its own
      // selection change.
      mComboBox.BeginInvoke(new System.Windows.Forms.MethodInvoker(this.EndEdit ), null);

    }

      private void EndEdit()
      {
        if (mComboBox != null)
        {
          string selectedText = mComboBox.SelectedItem as string;
          // A combo reset to no selection gives a null SelectedItem, which changes nothing.
          if (!string.IsNullOrEmpty(selectedText))
          {
            String roomName = mRoomListTaggerDialog.dataGridView[0, mRoomListTaggerDialog.dataGridView.CurrentCell.RowIndex].Value as System.String;
            RoomInfo roominfo = mSoldaRixDocument.BatimentAnalyser.FindRoomInfoByName(roomName);

            if(roominfo != null)
            {
              if (selectedText == "?")
              {
                roominfo.SetRoomKind("");
              }
              else
              {
                roominfo.SetRoomKind(selectedText);
              }
              UpdateRoomStatusLabel();
            }
          }
        }
      }
    #endregion
  }
}
