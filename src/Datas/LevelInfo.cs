/*
 * Pairs a Revit level with the rooms linked to it; the room list starts empty and is filled by
 * RoomAndLevelLinker.MakeLinks.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace SoldaRix.Datas
{
    public class LevelInfo
    {
        public List<RoomInfo> mRooms = null;
        public Level mLevel = null;
        public LevelInfo(Level inLevel)
        {
            mLevel = inLevel;
            mRooms = new List<RoomInfo>();
        }
    }
}
