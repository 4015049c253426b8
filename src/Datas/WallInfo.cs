/*
 * Wraps a Revit wall with the rooms found on its interior and exterior sides, an affected flag
 * kept in the wall's extended storage, and a state combined from those rooms. The room lists are
 * filled by WallAndRoomLinker, which calls ComputeState after each segment. The constructor
 * computes the state once while both lists are empty, which gives KStateOK.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using System.Collections.Generic;

namespace SoldaRix.Datas
{
    public class WallInfo
    {
        public Wall mWall = null;
        public List<RoomInfo> mExteriorRooms = null;
        public List<RoomInfo> mInteriorRooms = null;
        public EParoiState mState;
        private bool mIsAffected;


        public WallInfo(Wall inWall)
        {
            mWall = inWall;
            // The flag is read once here; the setter writes to storage first and then updates this
            // copy.
            mIsAffected = SoldaRixExtendedStorage.IsWallAffected(inWall);
            mExteriorRooms = new List<RoomInfo>();
            mInteriorRooms = new List<RoomInfo>();
            ComputeState();
        }
        public bool IsAffected 
        { 
            get { return mIsAffected; }
            set
            {
                SoldaRixExtendedStorage.SetWallAffected(mWall, value);
                mIsAffected = value;
            }
        }

        public bool IsBearing
        {
            get { return mWall.StructuralUsage == StructuralWallUsage.Bearing; }
        }

        /// <summary>
        /// KStateOK is always set, so flags add to it: an uninitialized room plus rooms on two
        /// levels gives 1|2|8 = 11. Each side is checked on its own, so different kinds on the
        /// interior and exterior sides set no flag.
        /// </summary>
        public void ComputeState()
        {
            EParoiState lParoiState = EParoiState.KStateOK;
            lParoiState |= GetParoisWallState(mInteriorRooms);
            lParoiState |= GetParoisWallState(mExteriorRooms);
            mState = lParoiState;
        }

        /// <summary>
        /// Returns the first wall parameter with the state name as a string, or an empty string if
        /// the wall has none.
        /// </summary>
        public string GetWallStateParameter()
        {
            Parameter lParameter = null;
            foreach (Parameter p in mWall.Parameters)
            {
                if (p.Definition.Name == SoldaRixSharedParameters.sWallStateParameterName)
                {
                    lParameter = p;
                    break;
                }
            }
            if (lParameter != null)
            {
                return lParameter.AsString();
            }
            else 
                return "";
        }

        private EParoiState GetParoisWallState(IList<RoomInfo> inRoomInfoList)
        {
            EParoiState lParoiState = EParoiState.KStateOK;

            string lExistingRoomTypeInfo = "";
            ElementId lExistingLevelId = null;
            foreach (RoomInfo rr in inRoomInfoList)
            {
                // Rooms with a blank kind are flagged and skipped, so they take part in neither
                // the kind comparison nor the level comparison.
                if (string.IsNullOrWhiteSpace(rr.mRoomKind))
                {
                    lParoiState |= WallInfo.EParoiState.KStateRoomUnitialized;
                    continue;
                }
                // The first room with a non-blank kind sets the reference kind and level; each
                // later room that differs in either adds the matching flag.
                if (lExistingRoomTypeInfo.Length == 0)
                {
                    lExistingRoomTypeInfo = rr.mRoomKind;
                }
                else if (lExistingRoomTypeInfo != rr.mRoomKind)
                {
                    lParoiState |= WallInfo.EParoiState.kStateMultipleRoomConfigurations;
                }
                if (lExistingLevelId == null)
                {
                    lExistingLevelId = rr.mLevel.mLevel.Id;
                }
                else if (lExistingLevelId != rr.mLevel.mLevel.Id)
                {
                    lParoiState |= WallInfo.EParoiState.kStateMultipleLevels;
                }
            }
            return lParoiState;
        }

        /// <summary>
        /// The values are powers of two, so they combine with bitwise OR.
        /// </summary>
        public enum EParoiState
        {
            KStateOK = 1,
            KStateRoomUnitialized = 2,
            kStateMultipleRoomConfigurations = 4,
            kStateMultipleLevels = 8,
        }
    }
}
