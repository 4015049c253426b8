/*
 * Finds the rooms on each side of every wall that bounds a room, and links walls and rooms both
 * ways. MakeLinks first clears each room's wall list and gathers all boundary segments per room.
 * Then, for each segment whose element is a known wall, it probes one point on each side of the
 * segment's midpoint and looks up the room there. It records that room as an interior or exterior
 * room of the wall, adds the wall to the room, and recomputes the wall's state. The rooms and
 * walls lists belong to the caller and are changed in place.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using System.Collections.Generic;

namespace SoldaRix.Datas
{
    public class WallAndRoomLinker
    {
        List<List<BoundarySegment>> mBSegmentsPerRooms;
        List<RoomInfo> mRooms;
        List<WallInfo> mWalls;
        Document mDocument;

        public WallAndRoomLinker(List<RoomInfo> rooms, List<WallInfo> walls, Document doc)
        {
            mRooms = rooms;
            mWalls = walls;
            mDocument = doc;
        }

        public void MakeLinks()
        {
            // Rebuilt on each call, with one entry per room in the same order as mRooms.
            mBSegmentsPerRooms = new List<List<BoundarySegment>>();
            foreach (RoomInfo r in mRooms)
            {
                // Only the rooms' wall lists are cleared here; the room lists on the walls are
                // kept, and the Find checks below stop a room being added to a side twice.
                r.mWalls.Clear();
                var boundary = new List<BoundarySegment>();
                foreach (var loop in r.mRoom.GetBoundarySegments(new SpatialElementBoundaryOptions()))
                {
                    for (int i = 0; i < loop.Count; ++i)
                    {
                        var bseg = loop[i];
                        boundary.Add(bseg);
                    }
                }
                mBSegmentsPerRooms.Add(boundary);
            }
            for (int i = 0; i < mBSegmentsPerRooms.Count; ++i)
            {
                for (int j = 0; j < mBSegmentsPerRooms[i].Count; ++j)
                {
                    var bseg = mBSegmentsPerRooms[i][j];
                    var elem = mDocument.GetElement(bseg.ElementId);
                    if (elem is Wall)
                    {
                        var wall = elem as Wall;

                        // Segments bound to walls that are not in mWalls are skipped.
                        var wallInfo = mWalls.Find(x => x.mWall.Id == wall.Id);
                        if (wallInfo != null)
                        {
                            var p0 = bseg.GetCurve().GetEndPoint(0);
                            // Midpoint of the segment: endpoints (0,0) and (4,2) give a segment of
                            // (4,2) and a midpoint of (2,1).
                            var segment = bseg.GetCurve().GetEndPoint(1) - p0;
                            var middlept = p0 + (segment / 2);

                            XYZ orientation = wall.Orientation;
                            // Probing at twice the wall width from the midpoint clears the wall's
                            // thickness; for a 0.2 m wall the points are 0.4 m on each side. The
                            // wall's Orientation points to its exterior side: the right point.
                            var leftPoint = middlept - orientation * 2 * wall.Width;
                            var rightPoint = middlept + orientation * 2 * wall.Width;
                            // add a 1 meter height to have the middle section of the wall, which may be highter than the room
                            leftPoint = leftPoint.Add(new XYZ(0, 0, UnitUtils.ConvertToInternalUnits(100, UnitTypeId.Centimeters)));
                            rightPoint = rightPoint.Add(new XYZ(0, 0, UnitUtils.ConvertToInternalUnits(100, UnitTypeId.Centimeters)));

                            var leftRoom = wall.Document.GetRoomAtPoint(leftPoint);
                            var rightRoom = wall.Document.GetRoomAtPoint(rightPoint);
                            if (leftRoom != null)
                            {
                                var rinfo = mRooms.Find(x => x.mRoom.Id == leftRoom.Id);
                                // A wall is reached once per bounding segment, from every room it
                                // bounds, so this check keeps each room once per side; AddWall
                                // separately ignores a wall the room already has.
                                if (rinfo != null && wallInfo.mInteriorRooms.Find(x => x.mRoom.Id == leftRoom.Id) == null)
                                {
                                    wallInfo.mInteriorRooms.Add(rinfo);
                                    rinfo.AddWall(wallInfo);
                                }
                            }
                            if (rightRoom != null)
                            {
                                var rinfo = mRooms.Find(x => x.mRoom.Id == rightRoom.Id);
                                if (rinfo != null && wallInfo.mExteriorRooms.Find(x => x.mRoom.Id == rightRoom.Id) == null)
                                {
                                    wallInfo.mExteriorRooms.Add(rinfo);
                                    rinfo.AddWall(wallInfo);
                                }
                            }
                            // The state is recomputed after each segment, so it covers every room
                            // found so far on either side.
                            wallInfo.ComputeState();
                        }
                    }
                }
            }
        }
    }
}
