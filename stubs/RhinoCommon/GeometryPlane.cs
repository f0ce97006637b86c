// Stand-in for Rhino's RhinoCommon, written from the plug-in's calls (own code, not McNeel's).
using System;

namespace Rhino.Geometry
{
    /// <summary>A frame: an origin and three axes (right-handed when valid).</summary>
    [System.Serializable]
    public struct Plane : IEquatable<Plane>
    {
        private Point3d origin;
        private Vector3d xAxis, yAxis, zAxis;

        public Plane(Plane other)
        {
            origin = other.origin; xAxis = other.xAxis; yAxis = other.yAxis; zAxis = other.zAxis;
        }

        /// <summary>Plane through origin with the given normal; X axis is any perpendicular.</summary>
        public Plane(Point3d origin, Vector3d normal)
        {
            this.origin = origin;
            zAxis = normal;
            zAxis.Unitize();
            xAxis = Vector3d.Zero;
            xAxis.PerpendicularTo(zAxis);
            xAxis.Unitize();
            yAxis = Vector3d.CrossProduct(zAxis, xAxis);
            yAxis.Unitize();
        }

        /// <summary>X along xDirection; Y is yDirection made perpendicular to X; Z = X × Y.</summary>
        public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection)
        {
            this.origin = origin;
            xAxis = xDirection;
            xAxis.Unitize();
            yAxis = yDirection - Vector3d.Multiply(yDirection, xAxis) * xAxis;
            yAxis.Unitize();
            zAxis = Vector3d.CrossProduct(xAxis, yAxis);
            zAxis.Unitize();
        }

        private Plane(Point3d o, Vector3d x, Vector3d y, Vector3d z)
        {
            origin = o; xAxis = x; yAxis = y; zAxis = z;
        }

        public Point3d Origin { get => origin; set => origin = value; }
        public Vector3d XAxis { get => xAxis; set => xAxis = value; }
        public Vector3d YAxis { get => yAxis; set => yAxis = value; }
        public Vector3d ZAxis { get => zAxis; set => zAxis = value; }
        public double OriginX => origin.X;
        public double OriginY => origin.Y;
        public double OriginZ => origin.Z;

        public static Plane WorldXY => new Plane(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis);
        public static Plane WorldYZ => new Plane(Point3d.Origin, Vector3d.YAxis, Vector3d.ZAxis, Vector3d.XAxis);
        public static Plane WorldZX => new Plane(Point3d.Origin, Vector3d.ZAxis, Vector3d.XAxis, Vector3d.YAxis);
        public static Plane Unset => new Plane(Point3d.Unset, Vector3d.Unset, Vector3d.Unset, Vector3d.Unset);

        /// <summary>Origin valid and the axes a right-handed orthonormal frame.</summary>
        public bool IsValid
        {
            get
            {
                if (!origin.IsValid || !xAxis.IsValid || !yAxis.IsValid || !zAxis.IsValid) return false;
                const double tol = 1e-6;
                if (Math.Abs(xAxis.Length - 1) > tol || Math.Abs(yAxis.Length - 1) > tol || Math.Abs(zAxis.Length - 1) > tol) return false;
                if (Math.Abs(Vector3d.Multiply(xAxis, yAxis)) > tol || Math.Abs(Vector3d.Multiply(yAxis, zAxis)) > tol
                    || Math.Abs(Vector3d.Multiply(zAxis, xAxis)) > tol) return false;
                return Vector3d.Multiply(Vector3d.CrossProduct(xAxis, yAxis), zAxis) > 0;
            }
        }

        public Point3d PointAt(double u, double v)
            => Point3d.Add(origin, Vector3d.Add(xAxis * u, yAxis * v));

        public Point3d PointAt(double u, double v, double w)
            => Point3d.Add(origin, Vector3d.Add(Vector3d.Add(xAxis * u, yAxis * v), zAxis * w));

        /// <summary>Coordinates along X and Y of the point's projection onto the plane.</summary>
        public bool ClosestParameter(Point3d testPoint, out double s, out double t)
        {
            var d = testPoint - origin;
            s = Vector3d.Multiply(d, xAxis);
            t = Vector3d.Multiply(d, yAxis);
            return true;
        }

        /// <summary>
        /// Internal here, unlike RhinoCommon's public DistanceTo; both give a signed distance,
        /// positive on the Z-axis side.
        /// </summary>
        internal double DistanceTo(Point3d testPoint) => Vector3d.Multiply(testPoint - origin, zAxis);

        /// <summary>The point's coordinates in this plane's frame.</summary>
        public bool RemapToPlaneSpace(Point3d ptSample, out Point3d ptPlane)
        {
            var d = ptSample - origin;
            ptPlane = new Point3d(Vector3d.Multiply(d, xAxis), Vector3d.Multiply(d, yAxis), Vector3d.Multiply(d, zAxis));
            return true;
        }

        /// <summary>Rotates the axes about an axis through the plane's origin.</summary>
        public bool Rotate(double angle, Vector3d axis) => Rotate(angle, axis, origin);

        /// <summary>Rotates the whole plane about an axis through a centre.</summary>
        public bool Rotate(double angle, Vector3d axis, Point3d centerOfRotation)
        {
            if (axis.IsTiny) return false;
            return Transform(Geometry.Transform.Rotation(angle, axis, centerOfRotation));
        }

        public bool Translate(Vector3d delta)
        {
            if (!delta.IsValid) return false;
            origin = Point3d.Add(origin, delta);
            return true;
        }

        /// <summary>Transforms origin and axes; the result is re-orthonormalised.</summary>
        public bool Transform(Transform xform)
        {
            var o = xform.ApplyToPoint(origin);
            var x = xform.ApplyToPoint(Point3d.Add(origin, xAxis)) - o;
            var y = xform.ApplyToPoint(Point3d.Add(origin, yAxis)) - o;
            if (x.IsTiny || y.IsTiny) return false;
            var p = new Plane(o, x, y);
            if (!p.zAxis.IsValid || p.zAxis.IsTiny) return false;
            this = p;
            return true;
        }

        public static bool operator ==(Plane a, Plane b)
            => a.origin == b.origin && a.xAxis == b.xAxis && a.yAxis == b.yAxis && a.zAxis == b.zAxis;
        public static bool operator !=(Plane a, Plane b) => !(a == b);

        public bool Equals(Plane other) => this == other;
        public override bool Equals(object obj) => obj is Plane p && this == p;
        public override int GetHashCode() => origin.GetHashCode() ^ (xAxis.GetHashCode() * 31) ^ (yAxis.GetHashCode() * 17) ^ (zAxis.GetHashCode() * 7);
        public override string ToString() => $"Origin={origin} XAxis={xAxis} YAxis={yAxis} ZAxis={zAxis}";
    }
}
