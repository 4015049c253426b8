using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using SoldaRix.Datas;

namespace SoldaRix
{
    /// <summary>
    /// The SoldaRix documents known to the session, and the one of the active view.
    /// </summary>
    public class SoldaRixDocumentMgr
    {
        private List<SoldaRixDocument> mDocuments = new List<SoldaRixDocument>();

        public SoldaRixDocument ActiveDocument { get; set; }

        public SoldaRixDocumentMgr()
        {
            SoldaRixApplication.App.RevitControlledApplication.ViewActivated += Application_ViewActivated;
        }

        public SoldaRixDocument FindDocument(Document document)
        {
            return mDocuments.Find(x => x.RevitDocument == document);
        }

        /*
        *  Function:  CreateSoldaRixDocument
        *  --------------------
        *  Creates and registers the SoldaRix document of the active Revit document.
        *
        *  returns: SoldaRixDocument
        */
        public SoldaRixDocument CreateSoldaRixDocument()
        {
            UIDocument uiDocument = SoldaRixApplication.App.RevitApplication.ActiveUIDocument;
            if (uiDocument == null)
            {
                return null;
            }
            ActiveDocument = CreateSoldaRixDocument(uiDocument.Document);
            return ActiveDocument;
        }

        private SoldaRixDocument CreateSoldaRixDocument(Document document)
        {
            SoldaRixDocument soldaRixDocument = new SoldaRixDocument(document);
            mDocuments.Add(soldaRixDocument);
            return soldaRixDocument;
        }

        /*
        *  Function:  Application_ViewActivated
        *  --------------------
        *  Follows the active view: a document saved with SoldaRix data gets its SoldaRix document back.
        *
        *  returns: void
        */
        private void Application_ViewActivated(object sender, ViewActivatedEventArgs e)
        {

            SoldaRixDocument soldaRixDocument = FindDocument(e.Document);
            if (soldaRixDocument == null && SoldaRixExtendedStorage.IsSoldaRixDocument(e.Document))
            {
                soldaRixDocument = CreateSoldaRixDocument(e.Document);
                SoldaRixExtendedStorage.Load(soldaRixDocument);
            }
            ActiveDocument = soldaRixDocument;

            SoldaRixApplication.App.ViewMgr.mActiveView = e.CurrentActiveView;
            SoldaRixApplication.App.ViewMgr.mRealActiveView = e.CurrentActiveView;

            SoldaRixApplication.App.UpdateUIWithDocument();
        }
    }
}
