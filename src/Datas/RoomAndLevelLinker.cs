/*
 * Links rooms and levels in both directions: MakeLinks reads each room's level id, sets the room's
 * level and adds the room to that level's list, and RemoveLinks undoes one such pair when the ids
 * match.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace SoldaRix.Datas
{
    public class RoomAndLevelLinker
    {
        List<RoomInfo> mRooms;
        List<LevelInfo> mLevels;

        public RoomAndLevelLinker(List<RoomInfo> rooms, List<LevelInfo> levels)
        {
            mRooms = rooms; mLevels = levels;
        }
        public void MakeLinks()
        {
            foreach (RoomInfo r in mRooms)
            {
                var lvl = r.mRoom.get_Parameter(BuiltInParameter.ROOM_LEVEL_ID).AsElementId();
                // A room whose level is not in mLevels keeps a null level and joins no level's
                // list.
                r.mLevel = mLevels.Find(x => x.mLevel.Id == lvl);
                if (r.mLevel != null)
                    r.mLevel.mRooms.Add(r);
            }
        }

        public static void RemoveLinks(RoomInfo ri, LevelInfo li)
        {
            if (ri.mLevel.mLevel.Id == li.mLevel.Id)
            {
                li.mRooms.Remove(ri);
                ri.mLevel = null;
            }
        }
    }
}
