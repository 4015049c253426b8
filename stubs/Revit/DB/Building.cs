// Stand-in for Revit's API (RevitAPI.dll): levels, views, walls, wall types with their compound structure, and
// rooms with their boundary and the room at a point, written from the add-in's calls (and the host's).
// Lengths are in feet. A wall is its location line p1->p2 on its level; a room is a polygon on its level.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.DB
{
    public class Level : Element
    {
        internal double mElevation;
        internal override BuiltInCategory Cat => BuiltInCategory.OST_Levels;
        public double Elevation => Ok(mElevation);
    }

    public class View : Element
    {
        internal Dictionary<ElementId, OverrideGraphicSettings> mOverrides = new Dictionary<ElementId, OverrideGraphicSettings>();
        internal override BuiltInCategory Cat => BuiltInCategory.OST_Views;

        public Level GenLevel => Ok(mDoc.GetElement(mLevelId) as Level);

        public OverrideGraphicSettings GetElementOverrides(ElementId id)
        {
            Ok(0);
            OverrideGraphicSettings s;
            return new OverrideGraphicSettings(mOverrides.TryGetValue(id, out s) ? s : new OverrideGraphicSettings());
        }

        // A change of the view (Revit reports the view as modified, not the element drawn).
        public void SetElementOverrides(ElementId id, OverrideGraphicSettings settings)
        {
            Ok(0);
            if (mDoc.GetElement(id) == null) throw new Exceptions.ArgumentException("L'élément " + id + " n'existe pas.");
            Change();
            // Settings without a valid projection line colour remove the override in this stub,
            // whatever else they set, while Revit keeps any override that differs from the
            // defaults.
            if (settings.ProjectionLineColor.IsValid) mOverrides[id] = new OverrideGraphicSettings(settings);
            else mOverrides.Remove(id);
        }

        internal override Element Snapshot()
        {
            View copy = (View)base.Snapshot();
            copy.mOverrides = new Dictionary<ElementId, OverrideGraphicSettings>(mOverrides);
            return copy;
        }
    }

    public class Wall : Element
    {
        internal XYZ mP1, mP2;          // location line in plan (z = 0)
        internal double mHeight;
        internal ElementId mTypeId;
        internal bool mFlipped;
        internal StructuralWallUsage mUsage;

        internal override BuiltInCategory Cat => BuiltInCategory.OST_Walls;
        internal override IEnumerable<BuiltInParameter> BuiltIns => new[] { BuiltInParameter.WALL_USER_HEIGHT_PARAM, BuiltInParameter.CURVE_ELEM_LENGTH };
        internal override object BuiltIn(BuiltInParameter p) => p == BuiltInParameter.WALL_USER_HEIGHT_PARAM ? mHeight : mP1.DistanceTo(mP2);

        public WallType WallType
        {
            get { return Ok(mDoc.GetElement(mTypeId) as WallType); }
            set
            {
                Ok(0);
                if (value == null || value.mDoc != mDoc || !value.IsValidObject) throw new Exceptions.ArgumentException("Type de mur invalide.");
                Change();
                mTypeId = value.mId;
            }
        }

        // The location line at the level's elevation.
        public override Location Location
        {
            get
            {
                XYZ lift = new XYZ(0, 0, Ok(mDoc).Elevation(mLevelId));
                return new LocationCurve(Line.CreateBound(mP1 + lift, mP2 + lift));
            }
        }

        public double Width => WallType.Width;
        public bool Flipped => Ok(mFlipped);
        public StructuralWallUsage StructuralUsage => Ok(mUsage);

        // Normal of the exterior side: the line's direction turned +90 degrees, negated when flipped.
        public XYZ Orientation
        {
            get
            {
                XYZ d = Ok(mP2 - mP1);
                XYZ n = new XYZ(-d.Y, d.X, 0).Normalize();
                return mFlipped ? -n : n;
            }
        }

        public void Flip()
        {
            Change();
            mFlipped = !mFlipped;
        }

        /// <summary>
        /// This stub returns every wall type of the document, while Revit returns only the types
        /// this wall can be switched to.
        /// </summary>
        public ICollection<ElementId> GetValidTypes() => Ok(mDoc.mElements.OfType<WallType>().Select(t => t.mId).ToList());
    }

    public class WallType : ElementType
    {
        internal CompoundStructure mStructure;
        internal override BuiltInCategory Cat => BuiltInCategory.OST_Walls;

        public double Width => Ok(mStructure.GetWidth());
        public CompoundStructure GetCompoundStructure() => Ok(new CompoundStructure(mStructure));

        // The walls of this type change width, so they count as modified too.
        public void SetCompoundStructure(CompoundStructure structure)
        {
            Ok(0);
            IDictionary<int, CompoundStructureError> errors;
            IDictionary<int, int> pairs;
            if (!structure.IsValid(mDoc, out errors, out pairs)) throw new Exceptions.ArgumentException("La structure de mur n'est pas valide.");
            Change();
            mStructure = new CompoundStructure(structure);
            foreach (Wall w in mDoc.mElements.OfType<Wall>().Where(w => w.mTypeId == mId).ToList()) mDoc.Modify(w);
        }
    }

    public enum MaterialFunctionAssignment { None = 0, Structure = 1, Substrate = 2, Insulation = 3, Finish1 = 4, Finish2 = 5, Membrane = 100, StructuralDeck = 200 }

    public enum CompoundStructureError { NoLayers, LayerWidthNotPositive, StructuralIndexOutOfRange, InvalidMaterial }

    public class CompoundStructureLayer
    {
        public CompoundStructureLayer(double width, MaterialFunctionAssignment function, ElementId materialId)
        {
            Width = width;
            Function = function;
            MaterialId = materialId ?? ElementId.InvalidElementId;
        }
        public double Width { get; set; }
        public MaterialFunctionAssignment Function { get; set; }
        public ElementId MaterialId { get; set; }
        internal CompoundStructureLayer Copy() => new CompoundStructureLayer(Width, Function, MaterialId);
    }

    public class CompoundStructure
    {
        List<CompoundStructureLayer> mLayers;

        internal CompoundStructure(IEnumerable<CompoundStructureLayer> layers, int structuralIndex)
        {
            mLayers = layers.Select(l => l.Copy()).ToList();
            StructuralMaterialIndex = structuralIndex;
        }
        internal CompoundStructure(CompoundStructure other) : this(other.mLayers, other.StructuralMaterialIndex) { }

        public int StructuralMaterialIndex { get; set; }
        public double GetWidth() => mLayers.Sum(l => l.Width);
        public IList<CompoundStructureLayer> GetLayers() => mLayers.Select(l => l.Copy()).ToList();

        public void SetLayers(IList<CompoundStructureLayer> layers)
        {
            mLayers = layers.Select(l => l.Copy()).ToList();
            if (StructuralMaterialIndex >= mLayers.Count) StructuralMaterialIndex = -1;
        }

        public void SetLayerFunction(int layerIndex, MaterialFunctionAssignment function) => mLayers[layerIndex].Function = function;

        public bool IsValid(Document doc, out IDictionary<int, CompoundStructureError> errMap, out IDictionary<int, int> twoLayerErrorsMap)
        {
            errMap = new Dictionary<int, CompoundStructureError>();
            // In this stub the two-layer map always stays empty and only a few checks are made,
            // while Revit also reports errors between pairs of layers and checks more rules.
            twoLayerErrorsMap = new Dictionary<int, int>();
            if (mLayers.Count == 0) errMap[-1] = CompoundStructureError.NoLayers;
            if (StructuralMaterialIndex < -1 || StructuralMaterialIndex >= mLayers.Count)
                errMap[StructuralMaterialIndex] = CompoundStructureError.StructuralIndexOutOfRange;
            for (int i = 0; i < mLayers.Count; i++)
            {
                if (!(mLayers[i].Width > 0)) errMap[i] = CompoundStructureError.LayerWidthNotPositive;
                else if (mLayers[i].MaterialId != ElementId.InvalidElementId && !(doc.GetElement(mLayers[i].MaterialId) is Material))
                    errMap[i] = CompoundStructureError.InvalidMaterial;
            }
            return errMap.Count == 0;
        }
    }

    public class SpatialElementBoundaryOptions { }

    public class BoundarySegment
    {
        readonly Curve mCurve;
        internal BoundarySegment(ElementId id, Curve curve) { ElementId = id; mCurve = curve; }
        public ElementId ElementId { get; }
        public Curve GetCurve() => mCurve;
    }
}

namespace Autodesk.Revit.DB.Structure
{
    public enum StructuralWallUsage { NonBearing = 0, Bearing = 1, Shear = 2, Combined = 3 }
}

namespace Autodesk.Revit.DB.Architecture
{
    public class Room : Element
    {
        const double Eps = 1e-6;
        internal List<XYZ> mPoints = new List<XYZ>();   // polygon in plan (z = 0); never changed in place
        internal double mHeight;

        internal override BuiltInCategory Cat => BuiltInCategory.OST_Rooms;
        internal override IEnumerable<BuiltInParameter> BuiltIns => new[] { BuiltInParameter.ROOM_LEVEL_ID };
        internal override object BuiltIn(BuiltInParameter p) => mLevelId;

        public Level Level => Ok(mDoc.GetElement(mLevelId) as Level);

        // One loop from the polygon edges. Each edge is cut into the parts lying under walls (within half
        // the wall's width of its line, inside its extent, and sharing some height with the room), each
        // carrying that wall's id; the parts under no wall carry InvalidElementId.
        public IList<IList<BoundarySegment>> GetBoundarySegments(SpatialElementBoundaryOptions options)
        {
            // This stub ignores the options and returns at most one loop, traced from the
            // polygon's outline. Revit applies the boundary location set in the options and
            // returns one loop per closed boundary, islands included.
            List<IList<BoundarySegment>> loops = new List<IList<BoundarySegment>>();
            Level level = Level;
            if (level == null || mPoints.Count < 3) return loops;
            double z = level.mElevation;
            List<Wall> walls = mDoc.mElements.OfType<Wall>().Where(w =>
            {
                double wz = mDoc.Elevation(w.mLevelId);
                return wz < z + mHeight - Eps && z < wz + w.mHeight - Eps;
            }).ToList();

            List<BoundarySegment> loop = new List<BoundarySegment>();
            for (int i = 0; i < mPoints.Count; i++)
            {
                XYZ a = mPoints[i], b = mPoints[(i + 1) % mPoints.Count];
                double length = a.DistanceTo(b);
                if (length < Eps) continue;
                XYZ dir = (b - a) / length;
                List<Tuple<double, double, ElementId>> parts = new List<Tuple<double, double, ElementId>>();
                foreach (Wall w in walls)
                {
                    double wallLength = w.mP1.DistanceTo(w.mP2);
                    XYZ u = (w.mP2 - w.mP1) / wallLength;
                    double half = w.Width / 2 + Eps;
                    if (Math.Abs(Cross(a - w.mP1, u)) > half || Math.Abs(Cross(b - w.mP1, u)) > half) continue;
                    double ta = (a - w.mP1).DotProduct(u), tb = (b - w.mP1).DotProduct(u);
                    if (Math.Abs(tb - ta) < Eps) continue;
                    double s0 = (0 - ta) / (tb - ta) * length, s1 = (wallLength - ta) / (tb - ta) * length;
                    double from = Math.Max(0, Math.Min(s0, s1)), to = Math.Min(length, Math.Max(s0, s1));
                    if (to - from > Eps) parts.Add(Tuple.Create(from, to, w.mId));
                }
                double done = 0;
                foreach (var part in parts.OrderBy(p => p.Item1))
                {
                    if (part.Item1 > done + Eps) loop.Add(Segment(a, dir, z, done, part.Item1, ElementId.InvalidElementId));
                    loop.Add(Segment(a, dir, z, part.Item1, part.Item2, part.Item3));
                    done = Math.Max(done, part.Item2);
                }
                if (done < length - Eps) loop.Add(Segment(a, dir, z, done, length, ElementId.InvalidElementId));
            }
            loops.Add(loop);
            return loops;
        }

        static double Cross(XYZ v, XYZ u) => v.X * u.Y - v.Y * u.X;

        static BoundarySegment Segment(XYZ a, XYZ dir, double z, double from, double to, ElementId id)
        {
            XYZ lift = new XYZ(0, 0, z);
            return new BoundarySegment(id, Line.CreateBound(a + dir * from + lift, a + dir * to + lift));
        }

        // Polygon contains (X, Y) and Z lies between the level's elevation and that plus the room's height.
        internal bool Encloses(XYZ p)
        {
            Level level = mDoc.GetElement(mLevelId) as Level;
            if (level == null || mPoints.Count < 3 || p.Z < level.mElevation - Eps || p.Z > level.mElevation + mHeight + Eps) return false;
            bool inside = false;
            for (int i = 0, j = mPoints.Count - 1; i < mPoints.Count; j = i++)
            {
                XYZ a = mPoints[i], b = mPoints[j];
                if ((a.Y > p.Y) != (b.Y > p.Y) && p.X < (b.X - a.X) * (p.Y - a.Y) / (b.Y - a.Y) + a.X) inside = !inside;
            }
            return inside;
        }
    }
}
