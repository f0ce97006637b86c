// Stand-in for Rhino's RhinoCommon, written from the plug-in's calls (own code, not McNeel's).
using System;

namespace Rhino
{
    /// <summary>Angle conversions and tolerances.</summary>
    public static class RhinoMath
    {
        public const double SqrtEpsilon = 1.490116119384765625e-8;

        /// <summary>
        /// Internal here; RhinoCommon's UnsetValue is public.
        /// </summary>
        internal const double UnsetValue = -1.23432101234321e+308;
        internal const double ZeroTolerance = 1.0e-12;

        public static double ToRadians(double degrees) => degrees * Math.PI / 180.0;

        public static double ToDegrees(double radians) => radians * 180.0 / Math.PI;

        internal static bool IsValidDouble(double x) => x != UnsetValue && !double.IsNaN(x) && !double.IsInfinity(x);
    }

    /// <summary>Model length units.</summary>
    public enum UnitSystem
    {
        Millimeters = 2
    }
}
