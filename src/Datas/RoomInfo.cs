/*
 * Wraps a Revit room with its name, a kind read from a shared parameter, whether it has no
 * boundary segments, its level and the walls around it. SetRoomKind writes the kind back to the
 * room's parameter, and AddWall keeps the wall list free of repeated wall ids.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace SoldaRix.Datas
{
    public class RoomInfo
    {
        public List<WallInfo> mWalls = null;
        public string mName;
        public Autodesk.Revit.DB.Architecture.Room mRoom = null;
        public Datas.LevelInfo mLevel;
        public string mRoomKind = null;
        public bool mIsOpen = false;

        public RoomInfo(Autodesk.Revit.DB.Architecture.Room inRoom)
        {
            mWalls = new List<WallInfo>(); 
            mRoom = inRoom;
            if (inRoom != null)
                mName = inRoom.Name;
            mRoomKind = "";
            // The kind ends as an empty string, never null, when the parameter is missing or holds
            // no string; only the first parameter with that name is read.
            foreach (Parameter p in inRoom.Parameters)
            {
                if (p.Definition.Name == SoldaRixSharedParameters.sRoomKindParameterName)
                {
                    mRoomKind = p.AsString();
                    if (mRoomKind != null)
                    {
                        break;
                    }
                    else
                    {
                        mRoomKind = "";
                        break;
                    }
                }
            }
            mIsOpen = false;
            // And test if room is open
            var lSegments = inRoom.GetBoundarySegments(new SpatialElementBoundaryOptions());
            // A room with no boundary loops counts as open.
            if ((lSegments == null) || (lSegments.Count == 0))
            {
                mIsOpen = true;
            }
        }

        public void SetRoomKind(string kind)
        {
          // If the room has no such parameter, nothing is written and the cached kind stays
          // unchanged.
          foreach (Parameter p in mRoom.Parameters)
          {
            if (p.Definition.Name == SoldaRixSharedParameters.sRoomKindParameterName)
            {
              p.Set(kind);
              mRoomKind = kind;
              return;
            }
          }
        }

        public void AddWall(WallInfo wi)
        {
            var existing = mWalls.Find(x => (x.mWall.Id == wi.mWall.Id));
            if (existing == null)
            {
                mWalls.Add(wi);
            }
        }
    }
}
