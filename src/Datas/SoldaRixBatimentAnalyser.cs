/*
 * Keeps an in-memory model of the Revit building as wrapper lists of levels, rooms and walls, with
 * rooms linked to their level and walls linked to the rooms on their two sides. The constructor
 * calls ReInit, which collects every level, room and wall from the document. It then runs the
 * room-to-level linker and then the wall-to-room linker. Update patches the lists from an
 * updater's added, modified and deleted ids, relinks, and writes each wall's state string into its
 * shared state parameter; any exception during Update falls back to a full ReInit. The Find
 * helpers look wrappers up by element Id or room name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;

namespace SoldaRix.Datas
{
    /// <summary>
    /// The three wrapper lists are public fields, so other code can read and edit them directly;
    /// ReInit replaces them with new lists, while Update edits them in place.
    /// </summary>
    public class SoldaRixBatimentAnalyser
    {

        //! Creates the analyser based on the Document
        public SoldaRixBatimentAnalyser(SoldaRixDocument document)
        {
            // Set before ReInit, because the element collectors it runs read
            // Document.RevitDocument.
            Document = document;
            ReInit();
        }

        /*
        * Update Batiment information based on updater
        */ 
        public void Update(UpdaterData data)
        {
            try
            {
                // updatedRooms is the list later handed to the room-to-level linker; the other two
                // collect the walls and levels this update touched.
                List<WallInfo> updatedWalls = new List<WallInfo>();
                List<RoomInfo> updatedRooms = new List<RoomInfo>();
                List<LevelInfo> updatedLevels = new List<LevelInfo>();

                ICollection<ElementId> added = data.GetAddedElementIds();
                ICollection<ElementId> modified = data.GetModifiedElementIds();
                ICollection<ElementId> deleted = data.GetDeletedElementIds();

                // A deleted element is no longer in the document and reading its Id throws, so the
                // wrappers whose element is no longer valid are removed first, and the deleted
                // rooms are taken off the levels and the walls' sides, the deleted walls off the
                // rooms.
                if (deleted.Count > 0)
                {
                    mWalls.RemoveAll(x => !x.mWall.IsValidObject);
                    mRooms.RemoveAll(x => !x.mRoom.IsValidObject);
                    mLevels.RemoveAll(x => !x.mLevel.IsValidObject);
                    foreach (LevelInfo li in mLevels)
                    {
                        li.mRooms.RemoveAll(x => !x.mRoom.IsValidObject);
                    }
                    foreach (RoomInfo ri in mRooms)
                    {
                        ri.mWalls.RemoveAll(x => !x.mWall.IsValidObject);
                    }
                    foreach (WallInfo wi in mWalls)
                    {
                        wi.mExteriorRooms.RemoveAll(x => !x.mRoom.IsValidObject);
                        wi.mInteriorRooms.RemoveAll(x => !x.mRoom.IsValidObject);
                    }
                }

                // Added elements get fresh wrappers with no links yet; ids that resolve to
                // anything other than a wall, room or level are ignored.
                foreach (ElementId id in added)
                {
                    Element e = data.GetDocument().GetElement(id);
                    if (e is Wall)
                    {
                        WallInfo wi = new WallInfo(e as Wall);
                        mWalls.Add(wi);
                        updatedWalls.Add(wi);
                    }
                    else if (e is Room)
                    {
                        RoomInfo ri = new RoomInfo(e as Room);
                        mRooms.Add(ri);
                        updatedRooms.Add(ri);
                    }
                    else if (e is Level)
                    {
                        LevelInfo li = new LevelInfo(e as Level);
                        mLevels.Add(li);
                        updatedLevels.Add(li);
                    }
                }
                foreach (ElementId id in modified)
                {
                    Element e = data.GetDocument().GetElement(id);
                    if (e is Wall)
                    {
                        // An existing wrapper keeps its identity: its exterior and interior room
                        // lists are emptied and its state is reset to KStateOK, so the wall linker
                        // below can fill them again.
                        WallInfo wi = mWalls.Find(x => x.mWall.Id == id);
                        if (wi != null)
                        {
                            wi.mExteriorRooms.Clear();
                            wi.mInteriorRooms.Clear();
                            wi.mState = WallInfo.EParoiState.KStateOK;
                            updatedWalls.Add(wi);
                        }
                        else
                        {
                            // A modified wall with no wrapper yet is handled like an added one,
                            // and the RemoveAll after it drops wrappers whose element is no longer
                            // valid.
                            wi = new WallInfo(e as Wall);
                            mWalls.Add(wi);
                            updatedWalls.Add(wi);
                            mWalls.RemoveAll(x => !x.mWall.IsValidObject);
                        }
                    }
                    else if (e is Room)
                    {
                        RoomInfo ri = mRooms.Find(x => x.mRoom.Id == id);
                        if (ri != null)
                        {
                            // The room leaves its level's list, which relinking adds it to again.
                            if (ri.mLevel != null)
                                ri.mLevel.mRooms.Remove(ri);
                            ri.mLevel = null;
                            ri.mName = ri.mRoom.Name;
                            // The room's walls are queued unless already queued or listed as
                            // deleted; for a room bounded by walls A and B where B was modified
                            // earlier in this loop, only A is added.
                            foreach (WallInfo wi in ri.mWalls)
                            {
                                if (updatedWalls.Find(x => x.mWall.Id == wi.mWall.Id) == null)
                                {
                                    if (deleted.Where(x => x == wi.mWall.Id).Count() == 0)
                                    {
                                        updatedWalls.Add(wi);
                                    }
                                }
                            }
                            // Already there when its level was modified earlier in this update.
                            if (!updatedRooms.Contains(ri))
                                updatedRooms.Add(ri);
                        }
                        else
                        {
                            // A modified room with no wrapper is wrapped and named from its Revit
                            // room, then invalid room wrappers are dropped as for walls.
                            ri = new RoomInfo(e as Room);
                            ri.mName = ri.mRoom.Name;
                            updatedRooms.Add(ri);
                            mRooms.Add(ri);
                            mRooms.RemoveAll(x => !x.mRoom.IsValidObject);
                        }
                    }
                    else if (e is Level)
                    {
                        LevelInfo li = mLevels.Find(x => x.mLevel.Id == id);
                        if (li != null)
                        {
                            // Its rooms are relinked below with the rooms of this update.
                            updatedRooms.AddRange(li.mRooms.Except(updatedRooms));
                            // Emptied so the linker can add back exactly those rooms that still
                            // sit on this level.
                            li.mRooms.Clear();
                            updatedLevels.Add(li);
                        }
                        else
                        {
                            // A modified level without a wrapper is treated as new, followed by
                            // the same invalid-level cleanup.
                            li = new LevelInfo(e as Level);
                            updatedLevels.Add(li);
                            mLevels.Add(li);
                            mLevels.RemoveAll(x => !x.mLevel.IsValidObject);
                        }
                    }
                }
                // Only rooms touched in this update, or on a level it touched, are relinked to
                // levels, while walls are relinked against every room and wall.
                if (added.Count > 0 || modified.Count > 0 || deleted.Count > 0)
                {
                    // Rooms are linked to levels before walls are linked to rooms, and the level
                    // linker searches all levels, not only the updated ones.
                    RoomAndLevelLinker roomLinker = new RoomAndLevelLinker(updatedRooms, mLevels);
                    roomLinker.MakeLinks();
                    WallAndRoomLinker wallLinker = new WallAndRoomLinker(mRooms, mWalls, data.GetDocument());
                    wallLinker.MakeLinks();
                    // Called without force, so a wall whose state parameter already holds "3"
                    // keeps that value.
                    ApplyWallStateParameters();
                }
                NeedUpdate = false;
            }
            catch
            {
                // Any failure throws away the patched lists and rebuilds them from the document;
                // ReInit does not write wall state parameters, and an exception inside it reaches
                // the caller.
                ReInit();
            }
        }

        /*
        * ReInit Batiment information
        */
        public void ReInit()
        {
            // Each collector replaces its list, so wrappers and links from an earlier pass are
            // discarded before the two linkers run.
            GetAllLevels();
            GetAllRooms();
            GetAllWalls();
            RoomAndLevelLinker roomLinker = new RoomAndLevelLinker(mRooms, mLevels);
            roomLinker.MakeLinks();
            WallAndRoomLinker wallLinker = new WallAndRoomLinker(mRooms, mWalls, Document.RevitDocument);
            wallLinker.MakeLinks();
            NeedUpdate = false;
        }

        /// <summary>
        /// Finds the wall's parameter by definition name, taking the first match; a wall without
        /// that parameter is left unchanged. For value "1" over a current "3", nothing is written
        /// unless force is true; over a current "2", it is written. Set changes the Revit element
        /// itself.
        /// </summary>
        public void ApplyWallStateParameter(Wall w, string value, bool force=false)
        {
            Parameter curP = null;
            foreach (Parameter p in w.Parameters)
            {
                if (p.Definition.Name == SoldaRixSharedParameters.sWallStateParameterName)
                {
                    curP = p;
                    break;
                }
            }
            // A parameter already set to "3" is left as is unless force is true.
            if (curP != null && curP.AsString() != value && (curP.AsString() != "3" || force))
            {
                curP.Set(value);
            }
        }

        //! Apply value of wall state to wall
        public void ApplyWallStateParameter(WallInfo wi, bool force = false)
        {
            //! 0 : wall need to be linked
            //! 1 : Structure wall, wall is not affected by ratio
            //! 2 : Other wall
            String state = "2";
            // The checks run in this order, so a wall missing a room on either side gets "1" even
            // when it is unlinked; for example, two exterior rooms and no interior room give "1"
            // whatever mState holds.
            if (wi.mExteriorRooms.Count == 0 || wi.mInteriorRooms.Count == 0)
            {
                state = "1";
            }
            else if (wi.IsBearing)
            {
                state = "1";
            }
            else if (wi.mState != WallInfo.EParoiState.KStateOK)
            {
                state = "0"; // wall is not link
            }
            else if (wi.IsAffected)
            {
                state = "1";
            }
            else
            {
                state = "2";
            }
            ApplyWallStateParameter(wi.mWall, state, force);
        }

        //! Apply value of wall state to all wall
        public void ApplyWallStateParameters(bool force=false)
        {
            // Walks every wrapper, so each wall's parameter is re-derived from its current links.
            foreach (WallInfo wi in mWalls)
            {
                ApplyWallStateParameter(wi, force);
            }
        }


        /// <summary>
        /// Only elements in the levels category that cast to Level get a wrapper; the new wrappers
        /// have no rooms until the room-to-level linker runs.
        /// </summary>
        private void GetAllLevels()
        {
            mLevels = new List<LevelInfo>();
            FilteredElementCollector levelCollector = new FilteredElementCollector(Document.RevitDocument);
            ICollection<Element> levels = levelCollector.OfCategory(BuiltInCategory.OST_Levels).ToElements();
            foreach (Element e in levels)
            {
                Level revitL = e as Level;
                if (revitL != null)
                {
                    LevelInfo level = new LevelInfo(revitL);
                    mLevels.Add(level);
                }
            }
        }

        /// <summary>
        /// Elements in the rooms category that do not cast to Room are skipped.
        /// </summary>
        private void GetAllRooms()
        {
            mRooms = new List<RoomInfo>();
            FilteredElementCollector roomCollector = new FilteredElementCollector(Document.RevitDocument);
            ICollection<Element> rooms = roomCollector.OfCategory(BuiltInCategory.OST_Rooms).ToElements();
            foreach (Element e in rooms)
            {
                Room revitR = e as Room;
                if (revitR != null)
                {
                    RoomInfo room = new RoomInfo(revitR);
                    mRooms.Add(room);
                }
            }
        }

        /// <summary>
        /// Elements in the walls category that do not cast to Wall are skipped.
        /// </summary>
        private void GetAllWalls()
        {
            mWalls = new List<WallInfo>();
            FilteredElementCollector wallCollector = new FilteredElementCollector(Document.RevitDocument);
            ICollection<Element> walls = wallCollector.OfCategory(BuiltInCategory.OST_Walls).ToElements();
            foreach (Element e in walls)
            {
                Wall revitW = e as Wall;
                if (revitW != null)
                {
                    WallInfo wall = new WallInfo(revitW);
                    mWalls.Add(wall);
                }
            }
        }

        /// <summary>
        /// Matches by ElementId and returns the first matching wrapper, or null when none matches.
        /// </summary>
        public RoomInfo FindRoomInfo(Room room)
        {
            return mRooms.Find(x => x.mRoom.Id == room.Id);
        }

        /// <summary>
        /// Compares against the cached mName, which Update refreshes from the Revit room name only
        /// for modified rooms; returns the first match or null.
        /// </summary>
        public RoomInfo FindRoomInfoByName(string name)
        {
            return mRooms.Find(x => x.mName == name);
        }

        public WallInfo FindWallInfo(Wall wall)
        {
            return mWalls.Find(x => x.mWall.Id == wall.Id);
        }

        public LevelInfo FindLevelInfo(Level level)
        {
            return mLevels.Find(x => x.mLevel.Id == level.Id);
        }

        /// <summary>
        /// Overwrites all three counters. A room counts as typed when its mRoomKind string is
        /// non-empty and as open when mIsOpen is true; for 5 rooms with 3 kinds set and 1 open, the
        /// result is 5, 3, 1.
        /// </summary>
        public void CountRoomInfo(ref int nbRooms, ref int nbTypedRooms, ref int nbOpenRooms)
        {
            nbRooms = 0;
            nbTypedRooms = 0;
            nbOpenRooms = 0;
            nbRooms = mRooms.Count;
            nbTypedRooms = mRooms.Count(x => x.mRoomKind.Length > 0); // room initialized
            nbOpenRooms = mRooms.Count(x => x.mIsOpen); // open rooms
        }

        /// <summary>
        /// Filled by ReInit during construction and kept in step with the document by Update; the
        /// wrappers inside hold each other's references through the links.
        /// </summary>
        public List<RoomInfo> mRooms;
        public List<LevelInfo> mLevels;
        public List<WallInfo> mWalls;
        public SoldaRixDocument Document { get; set; }
        public bool NeedUpdate { get; set; }
    }
}
