// Stand-in for Revit's API (RevitAPI.dll): points and vectors, curves, and unit conversions, written from the
// add-in's calls. Revit's internal units are feet, kilograms, seconds and kelvins.
using System;
using System.Globalization;

namespace Autodesk.Revit.DB
{
    public class XYZ
    {
        public XYZ() : this(0, 0, 0) { }
        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public static XYZ operator +(XYZ a, XYZ b) => new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static XYZ operator -(XYZ a, XYZ b) => new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static XYZ operator -(XYZ a) => new XYZ(-a.X, -a.Y, -a.Z);
        public static XYZ operator *(XYZ a, double f) => new XYZ(a.X * f, a.Y * f, a.Z * f);
        public static XYZ operator *(double f, XYZ a) => a * f;
        public static XYZ operator /(XYZ a, double f) => new XYZ(a.X / f, a.Y / f, a.Z / f);

        public XYZ Add(XYZ other) => this + other;
        public XYZ Subtract(XYZ other) => this - other;
        public XYZ Multiply(double f) => this * f;
        public double DotProduct(XYZ other) => X * other.X + Y * other.Y + Z * other.Z;
        public double GetLength() => Math.Sqrt(DotProduct(this));
        public double DistanceTo(XYZ other) => (this - other).GetLength();
        public XYZ Normalize()
        {
            double length = GetLength();
            return length == 0 ? new XYZ() : this / length;
        }
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:0.######}, {1:0.######}, {2:0.######})", X, Y, Z);
    }

    public abstract class Curve
    {
        public abstract XYZ GetEndPoint(int index);
        public double Length => GetEndPoint(0).DistanceTo(GetEndPoint(1));
    }

    public class Line : Curve
    {
        readonly XYZ mStart, mEnd;
        Line(XYZ start, XYZ end) { mStart = start; mEnd = end; }

        public static Line CreateBound(XYZ start, XYZ end)
        {
            // This rejects only points closer than 1e-9 feet. Revit rejects any line shorter than
            // its short-curve tolerance, which is a much larger length.
            if (start.DistanceTo(end) < 1e-9) throw new Exceptions.ArgumentException("Les deux points sont trop proches.");
            return new Line(start, end);
        }

        public override XYZ GetEndPoint(int index)
        {
            if (index != 0 && index != 1) throw new ArgumentOutOfRangeException(nameof(index));
            return index == 0 ? mStart : mEnd;
        }
    }

    public class Location { }

    public class LocationCurve : Location
    {
        internal LocationCurve(Curve curve) { Curve = curve; }
        public Curve Curve { get; }
    }

    public class ForgeTypeId
    {
        internal ForgeTypeId(string typeId, string spec, double perInternal)
        {
            TypeId = "autodesk.unit.unit:" + typeId + "-1.0.1";
            Spec = spec;
            PerInternal = perInternal;
        }
        public string TypeId { get; }
        internal string Spec { get; }
        internal double PerInternal { get; }   // this unit's value of one internal unit
        public override string ToString() => TypeId;
    }

    public static class UnitTypeId
    {
        const double Ft = 0.3048;   // metres in a foot
        public static ForgeTypeId Millimeters { get; } = new ForgeTypeId("millimeters", "length", 304.8);
        public static ForgeTypeId Centimeters { get; } = new ForgeTypeId("centimeters", "length", 30.48);
        public static ForgeTypeId Meters { get; } = new ForgeTypeId("meters", "length", Ft);
        public static ForgeTypeId Feet { get; } = new ForgeTypeId("feet", "length", 1);
        // kg/ft3 -> kg/m3
        public static ForgeTypeId KilogramsPerCubicMeter { get; } = new ForgeTypeId("kilogramsPerCubicMeter", "massDensity", 1 / (Ft * Ft * Ft));
        // ft2/(s2.K) -> m2/(s2.K) = J/(kg.K)
        public static ForgeTypeId JoulesPerKilogramDegreeCelsius { get; } = new ForgeTypeId("joulesPerKilogramDegreeCelsius", "specificHeat", Ft * Ft);
        // kg.ft/(s3.K) -> kg.m/(s3.K) = W/(m.K)
        public static ForgeTypeId WattsPerMeterKelvin { get; } = new ForgeTypeId("wattsPerMeterKelvin", "thermalConductivity", Ft);
    }

    public static class UnitUtils
    {
        public static double ConvertToInternalUnits(double value, ForgeTypeId unit) => value / unit.PerInternal;
        public static double ConvertFromInternalUnits(double value, ForgeTypeId unit) => value * unit.PerInternal;

        public static double Convert(double value, ForgeTypeId from, ForgeTypeId to)
        {
            if (from.Spec != to.Spec) throw new Exceptions.ArgumentException("Unités incompatibles : " + from + " et " + to + ".");
            return value / from.PerInternal * to.PerInternal;
        }
    }
}
