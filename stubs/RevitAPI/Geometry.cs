// Stand-in for the Revit API (Autodesk.Revit.DB geometry types): Revit is the host program and is not on these machines.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class XYZ
    {
        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public static XYZ Zero => new XYZ(0, 0, 0);
        public static XYZ BasisX => new XYZ(1, 0, 0);
        public static XYZ BasisY => new XYZ(0, 1, 0);
        public static XYZ BasisZ => new XYZ(0, 0, 1);
        public double GetLength() => Math.Sqrt(X * X + Y * Y + Z * Z);
        public double DistanceTo(XYZ p) => (this - p).GetLength();
        public XYZ Negate() => this * -1;
        public XYZ Normalize() { var l = GetLength(); return l == 0 ? this : this / l; }
        public double DotProduct(XYZ p) => X * p.X + Y * p.Y + Z * p.Z;
        public XYZ CrossProduct(XYZ p) => new XYZ(Y * p.Z - Z * p.Y, Z * p.X - X * p.Z, X * p.Y - Y * p.X);
        public double AngleTo(XYZ p) { var d = GetLength() * p.GetLength(); return d == 0 ? 0 : Math.Acos(Math.Max(-1, Math.Min(1, DotProduct(p) / d))); }
        public double AngleOnPlaneTo(XYZ right, XYZ normal)
        {
            double a = Math.Atan2(normal.DotProduct(CrossProduct(right)), DotProduct(right));
            return a < 0 ? a + 2 * Math.PI : a;
        }
        public bool IsAlmostEqualTo(XYZ p) => IsAlmostEqualTo(p, 1e-9);
        public bool IsAlmostEqualTo(XYZ p, double tolerance) => DistanceTo(p) <= tolerance;
        public static XYZ operator +(XYZ a, XYZ b) => new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static XYZ operator -(XYZ a, XYZ b) => new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static XYZ operator -(XYZ a) => a * -1;
        public static XYZ operator *(XYZ a, double d) => new XYZ(a.X * d, a.Y * d, a.Z * d);
        public static XYZ operator *(double d, XYZ a) => a * d;
        public static XYZ operator /(XYZ a, double d) => new XYZ(a.X / d, a.Y / d, a.Z / d);
    }
    public class UV
    {
        public UV(double u, double v) { U = u; V = v; }
        public double U { get; }
        public double V { get; }
    }
    public class BoundingBoxXYZ
    {
        public XYZ Min { get; set; } = XYZ.Zero;
        public XYZ Max { get; set; } = XYZ.Zero;
        public Transform Transform { get; set; } = Transform.Identity;
    }
    public class BoundingBoxUV
    {
        public BoundingBoxUV() { }
        public UV Min { get; set; } = new UV(0, 0);
        public UV Max { get; set; } = new UV(0, 0);
    }
    public class Outline
    {
        public Outline(XYZ minimumPoint, XYZ maximumPoint) { MinimumPoint = minimumPoint; MaximumPoint = maximumPoint; }
        internal XYZ MinimumPoint { get; }
        internal XYZ MaximumPoint { get; }
    }
    public class Transform
    {
        public static Transform Identity => new Transform();
        public XYZ Origin { get; set; } = XYZ.Zero;
        public XYZ BasisX { get; set; } = XYZ.BasisX;
        public XYZ BasisY { get; set; } = XYZ.BasisY;
        public XYZ BasisZ { get; set; } = XYZ.BasisZ;
        // Conformal: the three basis vectors are unit length and at right angles to each other.
        public bool IsConformal
        {
            get
            {
                bool unit(XYZ v) => Math.Abs(v.GetLength() - 1) < 1e-9;
                return unit(BasisX) && unit(BasisY) && unit(BasisZ)
                    && Math.Abs(BasisX.DotProduct(BasisY)) < 1e-9 && Math.Abs(BasisY.DotProduct(BasisZ)) < 1e-9 && Math.Abs(BasisZ.DotProduct(BasisX)) < 1e-9;
            }
        }
    }

    public class Location { }
    public class LocationPoint : Location
    {
        public XYZ Point { get; internal set; }
    }
    public class LocationCurve : Location
    {
        public Curve Curve { get; internal set; }
    }

    public class GeometryObject { }
    public abstract class Curve : GeometryObject
    {
        internal XYZ p0, p1;
        public XYZ GetEndPoint(int index) => index == 0 ? p0 : p1;
        public virtual double Length => p0.DistanceTo(p1);
        public IList<XYZ> Tessellate() => new List<XYZ> { p0, p1 };
        public Transform ComputeDerivatives(double parameter, bool normalized)
        {
            var d = p1 - p0;
            return new Transform { Origin = p0 + d * (normalized ? parameter : parameter / Math.Max(Length, 1e-12)), BasisX = normalized ? d : d.Normalize(), BasisY = XYZ.Zero, BasisZ = XYZ.Zero };
        }
    }
    public class Line : Curve
    {
        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2) => new Line { p0 = endpoint1, p1 = endpoint2 };
    }
    /// <summary>
    /// Always empty in this stub, since nothing adds to the list; in Revit it holds the element's
    /// solids, curves and other geometry.
    /// </summary>
    public class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
    {
        readonly List<GeometryObject> items = new List<GeometryObject>();
        public IEnumerator<GeometryObject> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }
    public abstract class Face : GeometryObject
    {
        /// <summary>
        /// These members return fixed values: no material, no reference and an all-zero UV box.
        /// Revit gives the face's own material, reference and extents.
        /// </summary>
        public ElementId MaterialElementId => ElementId.InvalidElementId;
        public Reference Reference => null;
        public BoundingBoxUV GetBoundingBox() => new BoundingBoxUV();
    }
    /// <summary>
    /// Has no settings here; Revit's Options carries settings such as ComputeReferences and
    /// DetailLevel.
    /// </summary>
    public class Options
    {
    }

    public class Reference
    {
        public Reference(Element element) { ElementId = element.Id; }
        public ElementId ElementId { get; }
    }
    /// <summary>
    /// Always empty, with no way to add items, unlike Revit's ReferenceArray, which has Append.
    /// </summary>
    public class ReferenceArray : IEnumerable
    {
        readonly List<Reference> items = new List<Reference>();
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }
    public static class HostObjectUtils
    {
        /// <summary>
        /// Both methods return empty lists here; Revit returns references to the host's faces.
        /// </summary>
        public static IList<Reference> GetSideFaces(HostObject hostObject, ShellLayerType side) => new List<Reference>();
        public static IList<Reference> GetTopFaces(HostObject hostObject) => new List<Reference>();
    }
}
