// Stand-in for the Revit API (Autodesk.Revit.DB units: ForgeTypeId, SpecTypeId, UnitTypeId, Units, FormatOptions, UnitUtils):
// Revit is the host program and is not on these machines. Revit keeps lengths in decimal feet internally.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Autodesk.Revit.DB
{
    public class ForgeTypeId : IEquatable<ForgeTypeId>
    {
        public ForgeTypeId(string typeId) { TypeId = typeId ?? ""; }
        public string TypeId { get; }
        public bool Equals(ForgeTypeId other) => !(other is null) && other.TypeId == TypeId;
        public override bool Equals(object obj) => Equals(obj as ForgeTypeId);
        public override int GetHashCode() => TypeId.GetHashCode();
        public override string ToString() => TypeId;
        public static bool operator ==(ForgeTypeId a, ForgeTypeId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ForgeTypeId a, ForgeTypeId b) => !(a == b);
    }

    public static class SpecTypeId
    {
        static ForgeTypeId S(string n) => new ForgeTypeId("autodesk.spec.aec:" + n + "-2.0.0");
        public static ForgeTypeId Length => S("length");
        public static ForgeTypeId Area => S("area");
        public static ForgeTypeId Volume => S("volume");
        public static ForgeTypeId Number => new ForgeTypeId("autodesk.spec:number-2.0.0");
        public static class Boolean { public static ForgeTypeId YesNo => new ForgeTypeId("autodesk.spec:bool-1.0.0"); }
        public static class String { public static ForgeTypeId Text => new ForgeTypeId("autodesk.spec:string-2.0.0"); }
    }

    internal static class UnitTypeId
    {
        static ForgeTypeId U(string n) => new ForgeTypeId("autodesk.unit.unit:" + n + "-1.0.1");
        public static ForgeTypeId FeetFractionalInches => U("feetFractionalInches");
        public static ForgeTypeId Millimeters => U("millimeters");
        public static ForgeTypeId SquareFeet => U("squareFeet");
        public static ForgeTypeId SquareMeters => U("squareMeters");
        public static ForgeTypeId CubicFeet => U("cubicFeet");
        public static ForgeTypeId CubicMeters => U("cubicMeters");
        public static ForgeTypeId General => U("general");
    }

    internal enum UnitSystem { Imperial = 0, Metric = 1 }

    public class Units
    {
        readonly Dictionary<ForgeTypeId, FormatOptions> options = new Dictionary<ForgeTypeId, FormatOptions>();
        /// <summary>
        /// In Revit, Units built from a unit system has format options for every measurable spec.
        /// This stub has only length, area, volume and number, so GetFormatOptions throws here for
        /// other measurable specs, such as angle, that Revit accepts.
        /// </summary>
        internal Units(UnitSystem unitSystem)
        {
            bool m = unitSystem == UnitSystem.Metric;
            options[SpecTypeId.Length] = new FormatOptions(m ? UnitTypeId.Millimeters : UnitTypeId.FeetFractionalInches);
            options[SpecTypeId.Area] = new FormatOptions(m ? UnitTypeId.SquareMeters : UnitTypeId.SquareFeet);
            options[SpecTypeId.Volume] = new FormatOptions(m ? UnitTypeId.CubicMeters : UnitTypeId.CubicFeet);
            options[SpecTypeId.Number] = new FormatOptions(UnitTypeId.General);
        }
        // As in Revit, a spec that has no units (text, yes/no, ...) throws.
        public FormatOptions GetFormatOptions(ForgeTypeId specTypeId) =>
            specTypeId != null && options.TryGetValue(specTypeId, out var f) ? f : throw new Exceptions.ArgumentException("specTypeId is not a measurable spec identifier.");
    }

    public class FormatOptions
    {
        readonly ForgeTypeId unit;
        public FormatOptions(ForgeTypeId unitTypeId) { unit = unitTypeId; }
        public ForgeTypeId GetUnitTypeId() => unit;
    }

    public static class UnitUtils
    {
        // Factor from Revit's internal unit (feet, square feet, cubic feet, radians) to the unit.
        static readonly Dictionary<ForgeTypeId, double> factors = new Dictionary<ForgeTypeId, double>
        {
            { UnitTypeId.FeetFractionalInches, 1 }, { UnitTypeId.Millimeters, 304.8 },
            { UnitTypeId.SquareFeet, 1 }, { UnitTypeId.SquareMeters, 0.09290304 },
            { UnitTypeId.CubicFeet, 1 }, { UnitTypeId.CubicMeters, 0.028316846592 }, { UnitTypeId.General, 1 },
        };
        static double Factor(ForgeTypeId unit) =>
            unit != null && factors.TryGetValue(unit, out var f) ? f : throw new Exceptions.ArgumentException("The unit " + unit + " is not a valid unit.");
        /// <summary>
        /// Revit converts to any unit. This stub knows only the seven units in its table and throws
        /// for every other one.
        /// </summary>
        public static double ConvertFromInternalUnits(double value, ForgeTypeId unitTypeId) => value * Factor(unitTypeId);
    }

    // The text Parameter.AsValueString gives: the value in the project's display unit.
    internal static class UnitFormat
    {
        static readonly Dictionary<ForgeTypeId, string> symbols = new Dictionary<ForgeTypeId, string>
        {
            { UnitTypeId.Millimeters, " mm" }, { UnitTypeId.SquareFeet, " SF" }, { UnitTypeId.SquareMeters, " m²" },
            { UnitTypeId.CubicFeet, " CF" }, { UnitTypeId.CubicMeters, " m³" },
        };
        public static string Format(Document doc, ForgeTypeId spec, double value)
        {
            FormatOptions fo;
            try { fo = (doc?.GetUnits() ?? new Units(UnitSystem.Imperial)).GetFormatOptions(spec); }
            catch (Exceptions.ArgumentException) { return value.ToString(CultureInfo.InvariantCulture); }
            var unit = fo.GetUnitTypeId();
            if (unit == UnitTypeId.FeetFractionalInches)
            {
                // Revit's AsValueString writes fractional inches, such as 6 1/2", rounded to the
                // project's accuracy. This stub writes decimal inches rounded to three places, and
                // uses two decimals for every other unit.
                double inches = Math.Round(Math.Abs(value) * 12 * 256) / 256;
                int feet = (int)(inches / 12);
                return (value < 0 ? "-" : "") + feet + "' - " + Math.Round(inches - feet * 12, 3).ToString(CultureInfo.InvariantCulture) + "\"";
            }
            string text = UnitUtils.ConvertFromInternalUnits(value, unit).ToString("F2", CultureInfo.InvariantCulture);
            return symbols.TryGetValue(unit, out var s) ? text + s : text;
        }
    }
}
