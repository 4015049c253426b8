using System;
using Autodesk.Revit.DB;
using SoldaRix.Datas;

namespace SoldaRix
{
    /// <summary>
    /// The active view, and the SoldaRix colours of its rooms and walls.
    /// </summary>
    public class SoldaRixViewMgr
    {
        public View mActiveView;

        public View mRealActiveView;

        /*
        *  Function:  Update
        *  --------------------
        *  Colours the rooms by room type and the walls by wall state in the active view when the
        *  display is enabled, and removes those colours when it is not.
        *
        *  returns: void
        */
        public void Update()
        {
            SoldaRixDocument document = SoldaRixApplication.App.DocumentMgr.ActiveDocument;
            if (document == null || mActiveView == null)
            {
                return;
            }

            using (Transaction t = new Transaction(document.RevitDocument, "SoldaRix_ViewUpdate"))
            {
                t.Start();

                foreach (RoomInfo room in document.BatimentAnalyser.mRooms)
                {
                    OverrideGraphicSettings settings = new OverrideGraphicSettings();
                    int index = document.ConfigurationRoomTypes.IndexOf(room.mRoomKind);
                    if (document.DisplayRoomsEnabled && index >= 0)
                    {
                        settings.SetProjectionLineColor(GetRoomTypeColor(index));
                    }
                    mActiveView.SetElementOverrides(room.mRoom.Id, settings);
                }

                foreach (WallInfo wall in document.BatimentAnalyser.mWalls)
                {
                    OverrideGraphicSettings settings = new OverrideGraphicSettings();
                    if (document.DisplayWallsEnabled)
                    {
                        settings.SetProjectionLineColor(GetWallStateColor(wall.GetWallStateParameter()));
                    }
                    mActiveView.SetElementOverrides(wall.mWall.Id, settings);
                }

                t.Commit();
            }
        }

        // The colour of the room type's icon on the ribbon, drawn in the same order.
        private Color GetRoomTypeColor(int index)
        {
            Random random = new Random(42);
            System.Drawing.Color color = System.Drawing.Color.Black;
            for (int i = 0; i <= index; ++i)
            {
                color = SoldaRixApplication.App.GetColor(i, random);
            }
            return new Color(color.R, color.G, color.B);
        }

        //! 0 : wall need to be linked, 1 : not concerned or configured, 2 : to configure
        private Color GetWallStateColor(string state)
        {
            if (state == "0")
            {
                return new Color(255, 0, 0);
            }
            if (state == "1")
            {
                return new Color(0, 160, 0);
            }
            return new Color(255, 140, 0);
        }
    }
}
