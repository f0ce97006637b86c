// Stand-in for Rhino's RhinoCommon, written from the plug-in's calls (own code, not McNeel's).
using System;

namespace Rhino.Geometry
{
    /// <summary>A point on the screen or in a 2d space.</summary>
    [System.Serializable]
    public struct Point2d
    {
        /// <summary>
        /// Both arguments are dropped and the struct stores nothing, unlike RhinoCommon's Point2d,
        /// which keeps them as X and Y.
        /// </summary>
        public Point2d(double x, double y) { }
    }

    /// <summary>A location in 3d space.</summary>
    [System.Serializable]
    public struct Point3d : IEquatable<Point3d>
    {
        private double x, y, z;

        public Point3d(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }
        public Point3d(Point3d point) { x = point.x; y = point.y; z = point.z; }

        public double X => x;
        public double Y => y;
        public double Z => z;

        public static Point3d Origin => new Point3d(0, 0, 0);
        public static Point3d Unset => new Point3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);

        public bool IsValid => RhinoMath.IsValidDouble(x) && RhinoMath.IsValidDouble(y) && RhinoMath.IsValidDouble(z);

        public double DistanceTo(Point3d other)
        {
            double dx = other.x - x, dy = other.y - y, dz = other.z - z;
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        /// <summary>Applies the transformation (with homogeneous division).</summary>
        public void Transform(Transform xform) => this = xform.ApplyToPoint(this);

        public static Vector3d operator -(Point3d point1, Point3d point2)
            => new Vector3d(point1.x - point2.x, point1.y - point2.y, point1.z - point2.z);

        public static bool operator ==(Point3d a, Point3d b) => a.x == b.x && a.y == b.y && a.z == b.z;
        public static bool operator !=(Point3d a, Point3d b) => !(a == b);

        public bool Equals(Point3d other) => this == other;
        public override bool Equals(object obj) => obj is Point3d p && this == p;
        public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() * 397) ^ (z.GetHashCode() * 7919);
        public override string ToString() => FormattableString.Invariant($"{x},{y},{z}");

        // Helpers for the stand-in's own geometry.
        internal static Point3d Add(Point3d p, Vector3d v) => new Point3d(p.x + v.X, p.y + v.Y, p.z + v.Z);
        internal static Point3d Lerp(Point3d a, Point3d b, double f)
            => new Point3d(a.x + (b.x - a.x) * f, a.y + (b.y - a.y) * f, a.z + (b.z - a.z) * f);
    }

    /// <summary>A direction and magnitude in 3d space.</summary>
    [System.Serializable]
    public struct Vector3d : IEquatable<Vector3d>
    {
        private double x, y, z;

        public Vector3d(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }
        public Vector3d(Point3d point) { x = point.X; y = point.Y; z = point.Z; }
        public Vector3d(Vector3d vector) { x = vector.x; y = vector.y; z = vector.z; }

        internal double X => x;
        internal double Y => y;
        internal double Z => z;

        public static Vector3d Zero => new Vector3d(0, 0, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);
        internal static Vector3d XAxis => new Vector3d(1, 0, 0);
        internal static Vector3d YAxis => new Vector3d(0, 1, 0);
        internal static Vector3d Unset => new Vector3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);

        public double Length => Math.Sqrt(x * x + y * y + z * z);

        internal bool IsValid => RhinoMath.IsValidDouble(x) && RhinoMath.IsValidDouble(y) && RhinoMath.IsValidDouble(z);
        internal bool IsTiny => Length <= RhinoMath.ZeroTolerance;

        /// <summary>Scales the vector to length 1; false (and unchanged) if it has no length.</summary>
        public bool Unitize()
        {
            double len = Length;
            if (!(len > RhinoMath.ZeroTolerance) || !IsValid) return false;
            x /= len; y /= len; z /= len;
            return true;
        }

        public bool Reverse()
        {
            x = -x; y = -y; z = -z;
            return true;
        }

        /// <summary>Rotates counter-clockwise about the axis (right-hand rule).</summary>
        public bool Rotate(double angleRadians, Vector3d rotationAxis)
        {
            if (rotationAxis.IsTiny) return false;
            this = Geometry.Transform.Rotation(angleRadians, rotationAxis, Point3d.Origin).ApplyToVector(this);
            return true;
        }

        /// <summary>Applies the linear part of the transformation.</summary>
        public void Transform(Transform transformation) => this = transformation.ApplyToVector(this);

        /// <summary>Sets this vector to one perpendicular to <paramref name="other"/> (same length as other).</summary>
        public bool PerpendicularTo(Vector3d other)
        {
            double ax = Math.Abs(other.x), ay = Math.Abs(other.y), az = Math.Abs(other.z);
            if (ax <= ay && ax <= az) this = new Vector3d(0, other.z, -other.y);
            else if (ay <= ax && ay <= az) this = new Vector3d(-other.z, 0, other.x);
            else this = new Vector3d(other.y, -other.x, 0);
            return !IsTiny;
        }

        /// <summary>True when the angle between the vectors is within one degree of 90°.</summary>
        public bool IsPerpendicularTo(Vector3d other)
        {
            double la = Length, lb = other.Length;
            if (!(la > 0) || !(lb > 0)) return false;
            double cos = Multiply(this, other) / (la * lb);
            return Math.Abs(cos) <= Math.Sin(RhinoMath.ToRadians(1.0));
        }

        public static Vector3d CrossProduct(Vector3d a, Vector3d b)
            => new Vector3d(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

        /// <summary>Dot product.</summary>
        public static double Multiply(Vector3d vector1, Vector3d vector2)
            => vector1.x * vector2.x + vector1.y * vector2.y + vector1.z * vector2.z;

        /// <summary>Angle in [0, π] between two vectors.</summary>
        public static double VectorAngle(Vector3d a, Vector3d b)
        {
            if (!a.Unitize() || !b.Unitize()) return RhinoMath.UnsetValue;
            double cos = Math.Max(-1.0, Math.Min(1.0, Multiply(a, b)));
            return Math.Acos(cos);
        }

        /// <summary>Counter-clockwise angle in [0, 2π) from a to b, both projected to the plane.</summary>
        public static double VectorAngle(Vector3d a, Vector3d b, Plane plane)
        {
            double ax = Multiply(a, plane.XAxis), ay = Multiply(a, plane.YAxis);
            double bx = Multiply(b, plane.XAxis), by = Multiply(b, plane.YAxis);
            if ((ax == 0 && ay == 0) || (bx == 0 && by == 0)) return RhinoMath.UnsetValue;
            double angle = Math.Atan2(by, bx) - Math.Atan2(ay, ax);
            if (angle < 0) angle += 2 * Math.PI;
            if (angle >= 2 * Math.PI) angle -= 2 * Math.PI;
            return angle;
        }

        public static Vector3d operator *(Vector3d vector, double t) => new Vector3d(vector.x * t, vector.y * t, vector.z * t);
        public static Vector3d operator *(double t, Vector3d vector) => new Vector3d(vector.x * t, vector.y * t, vector.z * t);
        public static Vector3d operator -(Vector3d vector) => new Vector3d(-vector.x, -vector.y, -vector.z);
        public static Vector3d operator -(Vector3d vector1, Vector3d vector2)
            => new Vector3d(vector1.x - vector2.x, vector1.y - vector2.y, vector1.z - vector2.z);
        public static bool operator ==(Vector3d a, Vector3d b) => a.x == b.x && a.y == b.y && a.z == b.z;
        public static bool operator !=(Vector3d a, Vector3d b) => !(a == b);

        public bool Equals(Vector3d other) => this == other;
        public override bool Equals(object obj) => obj is Vector3d v && this == v;
        public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() * 397) ^ (z.GetHashCode() * 7919);
        public override string ToString() => FormattableString.Invariant($"{x},{y},{z}");

        internal static Vector3d Add(Vector3d a, Vector3d b) => new Vector3d(a.x + b.x, a.y + b.y, a.z + b.z);
    }

    /// <summary>A numeric range [T0, T1]; may be decreasing.</summary>
    [System.Serializable]
    public struct Interval
    {
        internal double T0, T1;

        public Interval(double t0, double t1) { T0 = t0; T1 = t1; }

        public double Length => T1 - T0;
        public double Mid => 0.5 * (T0 + T1);
        public bool IsDecreasing => T0 > T1;

        public void MakeIncreasing()
        {
            if (T0 > T1) { double t = T0; T0 = T1; T1 = t; }
        }

        internal double ParameterAt(double normalized) => T0 + normalized * (T1 - T0);
        internal double NormalizedParameterAt(double t) => T1 == T0 ? 0 : (t - T0) / (T1 - T0);
    }

    /// <summary>A finite straight segment.</summary>
    public struct Line
    {
        private Point3d from, to;

        public Line(Point3d from, Point3d to) { this.from = from; this.to = to; }

        public Line(Point3d start, Vector3d direction, double length)
        {
            from = start;
            var d = direction;
            d.Unitize();
            to = Point3d.Add(start, d * length);
        }

        public Point3d From => from;
        public Point3d To => to;
        public double Length => from.DistanceTo(to);

        public BoundingBox BoundingBox => BoundingBox.FromPoints(new[] { from, to });

        /// <summary>Point at a distance from From, towards To.</summary>
        public Point3d PointAtLength(double distance)
        {
            var d = to - from;
            d.Unitize();
            return Point3d.Add(from, d * distance);
        }

        public NurbsCurve ToNurbsCurve() => Length > 0 ? new NurbsCurve(new[] { from, to }) : null;
    }

    /// <summary>An axis-aligned box given by its corners.</summary>
    [System.Serializable]
    public struct BoundingBox
    {
        internal Point3d Min, Max;

        public BoundingBox(double minX, double minY, double minZ, double maxX, double maxY, double maxZ)
        {
            Min = new Point3d(minX, minY, minZ);
            Max = new Point3d(maxX, maxY, maxZ);
        }

        internal bool IsValid => Min.IsValid && Max.IsValid && Min.X <= Max.X && Min.Y <= Max.Y && Min.Z <= Max.Z;

        internal static BoundingBox Empty
            => new BoundingBox(1, 1, 1, -1, -1, -1);

        internal static BoundingBox FromPoints(System.Collections.Generic.IEnumerable<Point3d> points)
        {
            double x0 = double.MaxValue, y0 = double.MaxValue, z0 = double.MaxValue;
            double x1 = double.MinValue, y1 = double.MinValue, z1 = double.MinValue;
            bool any = false;
            foreach (var p in points)
            {
                any = true;
                x0 = Math.Min(x0, p.X); y0 = Math.Min(y0, p.Y); z0 = Math.Min(z0, p.Z);
                x1 = Math.Max(x1, p.X); y1 = Math.Max(y1, p.Y); z1 = Math.Max(z1, p.Z);
            }
            return any ? new BoundingBox(x0, y0, z0, x1, y1, z1) : Empty;
        }

        internal static BoundingBox Union(BoundingBox a, BoundingBox b)
        {
            if (!a.IsValid) return b;
            if (!b.IsValid) return a;
            return FromPoints(new[] { a.Min, a.Max, b.Min, b.Max });
        }
    }

    /// <summary>An oriented box: a plane and three size intervals along its axes.</summary>
    [System.Serializable]
    public struct Box
    {
        private Plane plane;
        private Interval xSize, ySize, zSize;

        public Box(BoundingBox bbox)
        {
            plane = Plane.WorldXY;
            xSize = new Interval(bbox.Min.X, bbox.Max.X);
            ySize = new Interval(bbox.Min.Y, bbox.Max.Y);
            zSize = new Interval(bbox.Min.Z, bbox.Max.Z);
        }

        public Box(Plane basePlane, Interval xSize, Interval ySize, Interval zSize)
        {
            plane = basePlane;
            this.xSize = xSize; this.ySize = ySize; this.zSize = zSize;
            this.xSize.MakeIncreasing(); this.ySize.MakeIncreasing(); this.zSize.MakeIncreasing();
        }

        public BoundingBox BoundingBox => BoundingBox.FromPoints(Corners());

        /// <summary>Six planar faces with outward normals, joined at their edges.</summary>
        public Brep ToBrep()
        {
            var c = Corners();
            // corner index = i + 2j + 4k for (x,y,z) ends
            var brep = new Brep();
            brep.AddFace(BrepFace.FromCorners(c[0], c[2], c[3], c[1])); // bottom, normal -Z
            brep.AddFace(BrepFace.FromCorners(c[4], c[5], c[7], c[6])); // top, +Z
            brep.AddFace(BrepFace.FromCorners(c[0], c[1], c[5], c[4])); // -Y
            brep.AddFace(BrepFace.FromCorners(c[2], c[6], c[7], c[3])); // +Y
            brep.AddFace(BrepFace.FromCorners(c[0], c[4], c[6], c[2])); // -X
            brep.AddFace(BrepFace.FromCorners(c[1], c[3], c[7], c[5])); // +X
            brep.BuildEdges(RhinoMath.SqrtEpsilon);
            return brep;
        }

        private Point3d[] Corners()
        {
            var pts = new Point3d[8];
            for (int k = 0; k < 2; k++)
                for (int j = 0; j < 2; j++)
                    for (int i = 0; i < 2; i++)
                        pts[i + 2 * j + 4 * k] = plane.PointAt(i == 0 ? xSize.T0 : xSize.T1, j == 0 ? ySize.T0 : ySize.T1, k == 0 ? zSize.T0 : zSize.T1);
            return pts;
        }
    }

    /// <summary>A circle: a plane (centre = origin) and a radius.</summary>
    public struct Circle
    {
        internal Plane Plane;
        internal double Radius;

        internal Circle(Plane plane, double radius) { Plane = plane; Radius = radius; }

        public double Diameter => 2.0 * Radius;

        /// <summary>Point at angle t (radians) from the plane's X axis, counter-clockwise about its Z axis.</summary>
        public Point3d PointAt(double t)
            => Plane.PointAt(Radius * Math.Cos(t), Radius * Math.Sin(t));
    }

    /// <summary>A sphere: centre and radius.</summary>
    public struct Sphere
    {
        internal Point3d Center;
        internal double Radius;

        public Sphere(Point3d center, double radius) { Center = center; Radius = radius; }
    }

    /// <summary>Identifies a part of a geometry object (e.g. a Brep face or edge).</summary>
    public struct ComponentIndex
    {
        private readonly ComponentIndexType type;

        internal ComponentIndex(ComponentIndexType type) { this.type = type; }

        public ComponentIndexType ComponentIndexType => type;
    }

    public enum ComponentIndexType { InvalidType = 0, BrepEdge = 2, BrepFace = 3 }

    public enum CurveEnd { None = 0, Start = 1, End = 2, Both = 3 }

    public enum CurveExtensionStyle { Line = 0, Smooth = 2 }

    public enum CurveKnotStyle { Uniform = 0 }

    public enum LoftType { Straight = 3 }

    public enum PointFaceRelation { Exterior = 0, Interior = 1, Boundary = 2 }
}
