/*
 * Holds a base frame both as a Plane and as X, Y, Z position with A, B, C angles relative to the
 * workspace world axis, and the two SetBasePlane overloads keep both forms in step.
 */
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.UI;
using System;

namespace TalveLix
{
    public class Base
    {
        private Plane basePlane;
        private double baseX;
        private double baseY;
        private double baseZ;
        private double baseA;
        private double baseB;
        private double baseC;
        private int baseNo;
        private string baseName;

        public Plane BasePlane { get => basePlane; set => basePlane = value; }
        public double BaseX { get => baseX; set => baseX = value; }
        public double BaseY { get => baseY; set => baseY = value; }
        public double BaseZ { get => baseZ; set => baseZ = value; }
        public double BaseA { get => baseA; set => baseA = value; }
        public double BaseB { get => baseB; set => baseB = value; }
        public double BaseC { get => baseC; set => baseC = value; }
        /// <summary>
        /// Negative numbers are clamped, so setting -3 stores 0.
        /// </summary>
        public int BaseNo { get => baseNo; set => baseNo = value < 0 ? 0 : value; }
        public string BaseName { get => baseName; set => baseName = value; }

        public Base()
        {
            basePlane = new Plane(Plane.WorldXY);
            baseX = baseY = baseZ = baseA = baseB = baseC = 0.0;
            baseNo = 0;
            baseName = "";
        }

        /// <summary>
        /// Expresses the plane's origin in the workspace world-axis plane to get X, Y and Z. A, B
        /// and C come back from RobotFrameToEulerAngles in C, B, A order and are rounded to three
        /// decimals, while the position is not rounded.
        /// </summary>
        public void SetBasePlane(Plane plane)
        {
            var wPlane = AddPath.Instance.WorkSpace.WorldAxis.CPlane.Plane;
            basePlane = plane;
            wPlane.RemapToPlaneSpace(plane.Origin, out var tp);
            baseX = tp.X;
            baseY = tp.Y;
            baseZ = tp.Z;

            AddPath.RobotFrameToEulerAngles(plane, wPlane, out var C, out var B, out var A);
            baseA = Math.Round(A, 3);
            baseB = Math.Round(B, 3);
            baseC = Math.Round(C, 3);
        }
        /// <summary>
        /// Places the origin at (x, y, z) in the workspace world-axis plane, or in world XY when no
        /// workspace is available. It then rotates by a about Z, b about the rotated Y and c about
        /// the rotated X. Any exception leaves the stored plane and values unchanged.
        /// </summary>
        public void SetBasePlane(double x, double y, double z, double a, double b, double c)
        {
            try
            {
                var wPlane = AddPath.Instance?.WorkSpace?.WorldAxis.CPlane.Plane ?? Plane.WorldXY;
                var basePlane = new Plane(wPlane) { Origin = wPlane.PointAt(x, y, z) };
                // Rotate the base plane by A, B and C
                basePlane.Rotate(RhinoMath.ToRadians(a), basePlane.ZAxis);
                basePlane.Rotate(RhinoMath.ToRadians(b), basePlane.YAxis);
                basePlane.Rotate(RhinoMath.ToRadians(c), basePlane.XAxis);
                this.basePlane = basePlane;
                baseX = x;
                baseY = y;
                baseZ = z;
                baseA = a;
                baseB = b;
                baseC = c;
            }
            catch (Exception) { }

        }

    }
}
