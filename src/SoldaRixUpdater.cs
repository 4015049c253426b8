/*
 * Registers one updater per add-in id and fixed GUID, with triggers on the addition, deletion and
 * any change of elements in the walls, rooms and levels categories. Revit then calls Execute with
 * the changes. Execute hands them to the analyser of the matching SoldaRix document.
 */
using System;
using Autodesk.Revit.DB;

namespace SoldaRix
{
    /// <summary>
    /// Revit dynamic model updater: hands the changes of walls, rooms and levels to the analysis of
    /// their SoldaRix document.
    /// </summary>
    public class SoldaRixUpdater : IUpdater
    {
        private UpdaterId mUpdaterId;

        public SoldaRixUpdater()
        {
            mUpdaterId = new UpdaterId(SoldaRixApplication.App.RevitApplication.ActiveAddInId, new Guid("5E3B6A2C-1F4D-4B8E-9A37-2C61D0F4B915"));

            // The registry check keeps a second instance from registering the same id again; that
            // instance then adds no triggers and relies on those already in place.
            if (!UpdaterRegistry.IsUpdaterRegistered(mUpdaterId))
            {
                UpdaterRegistry.RegisterUpdater(this);

                foreach (BuiltInCategory category in new BuiltInCategory[] { BuiltInCategory.OST_Walls, BuiltInCategory.OST_Rooms, BuiltInCategory.OST_Levels })
                {
                    ElementCategoryFilter filter = new ElementCategoryFilter(category);
                    UpdaterRegistry.AddTrigger(mUpdaterId, filter, Element.GetChangeTypeElementAddition());
                    UpdaterRegistry.AddTrigger(mUpdaterId, filter, Element.GetChangeTypeElementDeletion());
                    UpdaterRegistry.AddTrigger(mUpdaterId, filter, Element.GetChangeTypeAny());
                }
            }
        }

        public void Execute(UpdaterData data)
        {
            SoldaRixDocument document = SoldaRixApplication.App.DocumentMgr.FindDocument(data.GetDocument());
            // Changes made in a Revit document with no SoldaRix document are ignored.
            if (document != null)
            {
                document.BatimentAnalyser.Update(data);
            }
        }

        public UpdaterId GetUpdaterId()
        {
            return mUpdaterId;
        }

        public ChangePriority GetChangePriority()
        {
            return ChangePriority.RoomsSpacesZones;
        }

        public string GetUpdaterName()
        {
            return "SoldaRix";
        }

        public string GetAdditionalInformation()
        {
            return "Suit les modifications des cloisons, pièces et niveaux pour l'analyse SoldaRix";
        }
    }
}
