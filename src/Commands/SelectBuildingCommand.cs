using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using SoldaRix.Datas;

namespace SoldaRix.Commands
{
  [Transaction(TransactionMode.Manual)]
  public class SelectBuildingCommand : IExternalCommand, IExternalCommandAvailability
  {

    /// <summary>
    /// Creates a SoldaRix document for the active Revit document if none exists, then lets the user
    /// pick the building.
    /// </summary>
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
      UIDocument uiDoc = commandData.Application.ActiveUIDocument;
      if (uiDoc == null)
      {
        return Result.Succeeded;
      }

      Document document = uiDoc.Document;

      SoldaRixDocument soldarix = SoldaRixApplication.App.DocumentMgr.FindDocument(document);
      if(soldarix == null)
        soldarix = SoldaRixApplication.App.DocumentMgr.CreateSoldaRixDocument();

      if(soldarix != null)
      {

        Dialogs.SelectBuildingDialog selectBuildingDlg = new Dialogs.SelectBuildingDialog(soldarix);
        System.Windows.Forms.DialogResult res = selectBuildingDlg.ShowDialog();
        selectBuildingDlg.Dispose();

        // The ribbon is only refreshed when the dialog is confirmed. On cancel, a newly created
        // SoldaRix document still stays registered.
        if (res == System.Windows.Forms.DialogResult.OK)
        {
          // Configure la barre d''utilisation des commandes
          SoldaRixApplication.App.UpdatePanelButtons();

          // Update the panel room types
          SoldaRixApplication.App.BuildRoomTaggerRibbonPanel("");
        }
      }

      return Result.Succeeded;
    }
    public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
    {
      // Family documents are excluded, because the command needs a project model with rooms.
      if (applicationData.ActiveUIDocument != null && !applicationData.ActiveUIDocument.Document.IsFamilyDocument)
      {
        return true;
      }
      else
      {
        return false;
      }

    }
  }
}
