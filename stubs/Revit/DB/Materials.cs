// Stand-in for Revit's API (RevitAPI.dll): colours, graphic overrides, materials, fill patterns and property
// sets with their thermal asset, written from the add-in's calls (and the host's).
using System;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class Color
    {
        readonly byte mRed, mGreen, mBlue;
        Color() { }
        public Color(byte red, byte green, byte blue)
        {
            mRed = red;
            mGreen = green;
            mBlue = blue;
            IsValid = true;
        }

        public static Color InvalidColorValue => new Color();
        public bool IsValid { get; }
        public byte Red => Valid(mRed);
        public byte Green => Valid(mGreen);
        public byte Blue => Valid(mBlue);

        byte Valid(byte b)
        {
            if (!IsValid) throw new Exceptions.InvalidOperationException("La couleur n'est pas définie.");
            return b;
        }

        internal string Text => mRed + "," + mGreen + "," + mBlue;
        internal static Color Parse(string text)
        {
            if (text == null) return null;
            byte[] c = text.Split(',').Select(byte.Parse).ToArray();
            return new Color(c[0], c[1], c[2]);
        }
    }

    public class OverrideGraphicSettings
    {
        public OverrideGraphicSettings() { ProjectionLineColor = Color.InvalidColorValue; }
        public OverrideGraphicSettings(OverrideGraphicSettings other) { ProjectionLineColor = other.ProjectionLineColor; }

        public Color ProjectionLineColor { get; private set; }

        public OverrideGraphicSettings SetProjectionLineColor(Color color)
        {
            ProjectionLineColor = color ?? throw new ArgumentNullException(nameof(color));
            return this;
        }
    }

    /// <summary>
    /// This class has no members beyond Element here, unlike Revit's FillPatternElement, which
    /// gives its FillPattern and can be created or found by name.
    /// </summary>
    public class FillPatternElement : Element { }

    public class Material : Element
    {
        internal Color mColor = new Color(127, 127, 127), mCutColor = new Color(0, 0, 0), mSurfaceColor = new Color(0, 0, 0);
        internal ElementId mCutPattern = ElementId.InvalidElementId, mSurfacePattern = ElementId.InvalidElementId, mThermalAsset = ElementId.InvalidElementId;

        internal override BuiltInCategory Cat => BuiltInCategory.OST_Materials;

        public static ElementId Create(Document document, string name)
        {
            document.CheckNewName(typeof(Material), name);
            Material material = new Material { mName = name };
            document.AddNew(material);
            return material.mId;
        }

        public Color Color { get { return Ok(mColor); } set { Change(); mColor = Checked(value); } }
        public Color CutBackgroundPatternColor { get { return Ok(mCutColor); } set { Change(); mCutColor = Checked(value); } }
        public Color SurfaceBackgroundPatternColor { get { return Ok(mSurfaceColor); } set { Change(); mSurfaceColor = Checked(value); } }
        public ElementId CutBackgroundPatternId { get { return Ok(mCutPattern); } set { mCutPattern = Checked<FillPatternElement>(value); } }
        public ElementId SurfaceBackgroundPatternId { get { return Ok(mSurfacePattern); } set { mSurfacePattern = Checked<FillPatternElement>(value); } }
        public ElementId ThermalAssetId { get { return Ok(mThermalAsset); } set { mThermalAsset = Checked<PropertySetElement>(value); } }

        static Color Checked(Color c)
        {
            if (c == null || !c.IsValid) throw new Exceptions.ArgumentException("Couleur invalide.");
            return c;
        }

        ElementId Checked<T>(ElementId id) where T : Element
        {
            Ok(0);
            if (id == null || id != ElementId.InvalidElementId && !(mDoc.GetElement(id) is T))
                throw new Exceptions.ArgumentException("L'élément " + id + " n'est pas un " + typeof(T).Name + ".");
            Change();
            return id;
        }
    }

    // Thermal values in internal units (density kg/ft3, specific heat ft2/(s2.K), conductivity kg.ft/(s3.K)).
    public class ThermalAsset
    {
        /// <summary>
        /// Callers cannot construct a ThermalAsset in this stub, unlike Revit, whose ThermalAsset
        /// has a public constructor taking a name and a ThermalMaterialType.
        /// </summary>
        internal ThermalAsset() { }
        internal ThermalAsset(ThermalAsset other)
        {
            Name = other.Name;
            Density = other.Density;
            SpecificHeat = other.SpecificHeat;
            ThermalConductivity = other.ThermalConductivity;
        }
        public string Name { get; set; }
        public double Density { get; set; }
        public double SpecificHeat { get; set; }
        public double ThermalConductivity { get; set; }
    }

    public class PropertySetElement : Element
    {
        internal ThermalAsset mAsset;

        public PropertySetElement Duplicate(Document document, string name)
        {
            Ok(0);
            document.CheckNewName(typeof(PropertySetElement), name);
            PropertySetElement copy = new PropertySetElement { mName = name, mAsset = mAsset == null ? null : new ThermalAsset(mAsset) { Name = name } };
            document.AddNew(copy);
            return copy;
        }

        public ThermalAsset GetThermalAsset() => Ok(mAsset == null ? null : new ThermalAsset(mAsset));

        public void SetThermalAsset(ThermalAsset asset)
        {
            if (asset == null) throw new ArgumentNullException(nameof(asset));
            Change();
            mAsset = new ThermalAsset(asset);
        }
    }
}
