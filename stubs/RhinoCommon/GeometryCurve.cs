// Stand-in for Rhino's RhinoCommon, written from the plug-in's calls (own code, not McNeel's).
// Every curve is a polyline through its points; each point carries a curve parameter
// (vertex index for PolylineCurve, accumulated chord length for the others).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Rhino.Collections;
using Rhino.DocObjects;

namespace Rhino.Geometry
{
    [System.Serializable]
    public abstract class Curve : GeometryBase
    {
        internal List<Point3d> Points = new List<Point3d>();
        internal List<double> Params = new List<double>();

        internal Curve() { }

        internal Curve(IEnumerable<Point3d> points, bool indexParameters)
        {
            foreach (var p in points)
                if (Points.Count == 0 || Points[Points.Count - 1] != p) Points.Add(p);
            ResetParameters(indexParameters);
        }

        internal void ResetParameters(bool indexParameters)
        {
            Params = new List<double>(Points.Count);
            double s = 0;
            for (int i = 0; i < Points.Count; i++)
            {
                if (i > 0) s += indexParameters ? 1.0 : Points[i - 1].DistanceTo(Points[i]);
                Params.Add(s);
            }
        }

        // ---- properties --------------------------------------------------------------

        public override ObjectType ObjectType => ObjectType.Curve;
        /// <summary>
        /// In this stub, validity only needs at least two points and a positive length. RhinoCommon
        /// checks the curve's full structure.
        /// </summary>
        public override bool IsValid => base.IsValid && Points.Count >= 2 && GetLength() > 0;

        public Interval Domain => Points.Count == 0 ? new Interval(0, 0) : new Interval(Params[0], Params[Params.Count - 1]);

        public Point3d PointAtStart => Points.Count == 0 ? Point3d.Unset : Points[0];
        public Point3d PointAtEnd => Points.Count == 0 ? Point3d.Unset : Points[Points.Count - 1];
        public Vector3d TangentAtStart => TangentAt(Domain.T0);
        public Vector3d TangentAtEnd => TangentAt(Domain.T1);

        internal bool IsClosed => Points.Count > 2 && Points[0].DistanceTo(Points[Points.Count - 1]) <= RhinoMath.ZeroTolerance;

        // ---- evaluation --------------------------------------------------------------

        public double GetLength()
        {
            double s = 0;
            for (int i = 1; i < Points.Count; i++) s += Points[i - 1].DistanceTo(Points[i]);
            return s;
        }

        private int SegmentAt(double t)
        {
            int n = Points.Count;
            if (n < 2) return 0;
            for (int i = 0; i < n - 2; i++)
                if (t < Params[i + 1]) return i;
            return n - 2;
        }

        public Point3d PointAt(double t)
        {
            if (Points.Count == 0) return Point3d.Unset;
            if (Points.Count == 1) return Points[0];
            var d = Domain;
            t = Math.Max(d.T0, Math.Min(d.T1, t));
            int i = SegmentAt(t);
            double span = Params[i + 1] - Params[i];
            double f = span > 0 ? (t - Params[i]) / span : 0;
            return Point3d.Lerp(Points[i], Points[i + 1], f);
        }

        public Vector3d TangentAt(double t)
        {
            if (Points.Count < 2) return Vector3d.Zero;
            int i = SegmentAt(Math.Max(Domain.T0, Math.Min(Domain.T1, t)));
            var v = Points[i + 1] - Points[i];
            v.Unitize();
            return v;
        }

        /// <summary>Curvature vector (towards the centre, length 1/radius) of the polyline's corner nearest t.</summary>
        public Vector3d CurvatureAt(double t)
        {
            int n = Points.Count;
            if (n < 3) return Vector3d.Zero;
            int k = 0;
            double best = double.MaxValue;
            for (int i = 0; i < n; i++)
            {
                double d = Math.Abs(Params[i] - t);
                if (d < best) { best = d; k = i; }
            }
            Point3d a, b = Points[k], c;
            if (IsClosed && (k == 0 || k == n - 1)) { a = Points[n - 2]; b = Points[0]; c = Points[1]; }
            else
            {
                k = Math.Max(1, Math.Min(n - 2, k));
                a = Points[k - 1]; b = Points[k]; c = Points[k + 1];
            }
            // circle through a, b, c
            var ab = a - b; var cb = c - b;
            var axc = Vector3d.CrossProduct(ab, cb);
            double denom = 2 * Vector3d.Multiply(axc, axc);
            if (denom <= 1e-24) return Vector3d.Zero;
            var toCenter = Vector3d.Add(Vector3d.CrossProduct(axc, ab) * Vector3d.Multiply(cb, cb),
                                        Vector3d.CrossProduct(cb, axc) * Vector3d.Multiply(ab, ab)) * (1.0 / denom);
            double r2 = Vector3d.Multiply(toCenter, toCenter);
            return r2 > 0 ? toCenter * (1.0 / r2) : Vector3d.Zero;
        }

        public bool ClosestPoint(Point3d testPoint, out double t) => ClosestPoint(testPoint, out t, 0.0);

        /// <summary>Closest point parameter; false when farther than maximumDistance (0 = no limit).</summary>
        public bool ClosestPoint(Point3d testPoint, out double t, double maximumDistance)
        {
            t = 0;
            int n = Points.Count;
            if (n == 0) return false;
            if (n == 1) { t = Params[0]; return maximumDistance <= 0 || Points[0].DistanceTo(testPoint) <= maximumDistance; }
            double best = double.MaxValue;
            for (int i = 0; i < n - 1; i++)
            {
                var seg = Points[i + 1] - Points[i];
                double len2 = Vector3d.Multiply(seg, seg);
                double f = len2 > 0 ? Vector3d.Multiply(testPoint - Points[i], seg) / len2 : 0;
                f = Math.Max(0, Math.Min(1, f));
                var p = Point3d.Lerp(Points[i], Points[i + 1], f);
                double d = p.DistanceTo(testPoint);
                if (d < best)
                {
                    best = d;
                    t = Params[i] + f * (Params[i + 1] - Params[i]);
                }
            }
            return maximumDistance <= 0 || best <= maximumDistance;
        }

        internal double ParameterAtLength(double length)
        {
            if (Points.Count < 2) return Points.Count == 1 ? Params[0] : 0;
            double s = 0;
            for (int i = 0; i < Points.Count - 1; i++)
            {
                double seg = Points[i].DistanceTo(Points[i + 1]);
                if (length <= s + seg || i == Points.Count - 2)
                {
                    double f = seg > 0 ? Math.Max(0, Math.Min(1, (length - s) / seg)) : 0;
                    return Params[i] + f * (Params[i + 1] - Params[i]);
                }
                s += seg;
            }
            return Domain.T1;
        }

        /// <summary>Parameter at an arc length from the start; false when outside [0, length].</summary>
        public bool LengthParameter(double segmentLength, out double t)
        {
            t = 0;
            double len = GetLength();
            if (Points.Count < 2 || segmentLength < -RhinoMath.SqrtEpsilon || segmentLength > len + RhinoMath.SqrtEpsilon) return false;
            t = ParameterAtLength(segmentLength);
            return true;
        }

        public Point3d PointAtLength(double length) => PointAt(ParameterAtLength(Math.Max(0, Math.Min(GetLength(), length))));

        public bool IsLinear()
        {
            if (Points.Count < 2) return false;
            var line = new Line(PointAtStart, PointAtEnd);
            double tol = 1e-9 * (1 + GetLength());
            if (line.Length <= tol) return false;
            var dir = PointAtEnd - PointAtStart;
            dir.Unitize();
            foreach (var p in Points)
            {
                var d = p - PointAtStart;
                var perp = d - dir * Vector3d.Multiply(d, dir);
                if (perp.Length > tol) return false;
            }
            return true;
        }

        // ---- division ----------------------------------------------------------------

        public double[] DivideByCount(int segmentCount, bool includeEnds)
        {
            if (segmentCount < 1 || Points.Count < 2) return null;
            double len = GetLength();
            bool closed = IsClosed;
            var result = new List<double>();
            int last = closed ? segmentCount - 1 : segmentCount;
            for (int k = 0; k <= last; k++)
            {
                if (!includeEnds && (k == 0 || k == segmentCount)) continue;
                result.Add(k == 0 ? Domain.T0 : k == segmentCount ? Domain.T1 : ParameterAtLength(len * k / segmentCount));
            }
            return result.ToArray();
        }

        public double[] DivideByLength(double segmentLength, bool includeEnds)
        {
            double len = GetLength();
            if (!(segmentLength > 0) || Points.Count < 2 || segmentLength > len) return null;
            var result = new List<double>();
            if (includeEnds) result.Add(Domain.T0);
            double tol = RhinoMath.SqrtEpsilon * Math.Max(1, len);
            for (int k = 1; k * segmentLength < len - tol; k++) result.Add(ParameterAtLength(k * segmentLength));
            if (includeEnds && Math.Abs(len / segmentLength - Math.Round(len / segmentLength)) * segmentLength <= tol && !IsClosed)
                result.Add(Domain.T1);
            return result.ToArray();
        }

        // ---- new curves --------------------------------------------------------------

        /// <summary>A new curve of the same kind over the given points.</summary>
        internal abstract Curve CreateLike(IEnumerable<Point3d> points);

        public Curve DuplicateCurve() => (Curve)DuplicateGeometry();

        /// <summary>
        /// The copy here is parameterised by chord length, so a PolylineCurve's index domain
        /// changes. RhinoCommon's degree-1 NURBS form of a polyline keeps the polyline's
        /// parameters.
        /// </summary>
        public NurbsCurve ToNurbsCurve() => Points.Count >= 2 ? new NurbsCurve(Points) : null;

        public NurbsCurve ToNurbsCurve(Interval subdomain)
        {
            var sub = Trim(subdomain);
            return sub?.ToNurbsCurve();
        }

        /// <summary>Extends the open curve along its end tangents (both styles extend straight on a polyline).</summary>
        public Curve Extend(CurveEnd side, double length, CurveExtensionStyle style)
        {
            if (Points.Count < 2 || IsClosed || !(length > 0)) return null;
            var pts = new List<Point3d>(Points);
            if (side == CurveEnd.Start || side == CurveEnd.Both)
                pts.Insert(0, Point3d.Add(Points[0], -TangentAtStart * length));
            if (side == CurveEnd.End || side == CurveEnd.Both)
                pts.Add(Point3d.Add(PointAtEnd, TangentAtEnd * length));
            return CreateLike(pts);
        }

        /// <summary>Removes a length from the chosen end(s); null when nothing would be left.</summary>
        public Curve Trim(CurveEnd side, double length)
        {
            if (Points.Count < 2 || length < 0) return null;
            double len = GetLength();
            double s0 = (side == CurveEnd.Start || side == CurveEnd.Both) ? length : 0;
            double s1 = (side == CurveEnd.End || side == CurveEnd.Both) ? len - length : len;
            if (s1 - s0 <= RhinoMath.SqrtEpsilon) return null;
            var sub = SubCurve(ParameterAtLength(s0), ParameterAtLength(s1));
            return sub == null ? null : CreateLike(sub);
        }

        /// <summary>The part over the domain; a decreasing domain on a closed curve wraps over the seam.</summary>
        public Curve Trim(Interval domain)
        {
            var d = Domain;
            if (Points.Count < 2) return null;
            if (domain.IsDecreasing)
            {
                if (!IsClosed) return null;
                var a = SubCurve(domain.T0, d.T1);
                var b = SubCurve(d.T0, domain.T1);
                if (a == null || b == null) return null;
                return CreateLike(a.Concat(b.Skip(1)));
            }
            double t0 = Math.Max(d.T0, domain.T0), t1 = Math.Min(d.T1, domain.T1);
            if (t1 - t0 <= RhinoMath.ZeroTolerance) return null;
            var ps = new List<double>();
            var pts = SubCurve(t0, t1, ps);
            if (pts == null) return null;
            var c = CreateLike(pts);
            if (c.Points.Count == ps.Count) c.Params = ps; // keep the original parameters over the trimmed part
            return c;
        }

        private List<Point3d> SubCurve(double t0, double t1, List<double> parameters = null)
        {
            if (t1 <= t0) return null;
            var pts = new List<Point3d> { PointAt(t0) };
            parameters?.Add(t0);
            for (int i = 0; i < Points.Count; i++)
                if (Params[i] > t0 && Params[i] < t1 && Points[i] != pts[pts.Count - 1]) { pts.Add(Points[i]); parameters?.Add(Params[i]); }
            var end = PointAt(t1);
            if (end != pts[pts.Count - 1]) { pts.Add(end); parameters?.Add(t1); }
            return pts;
        }

        /// <summary>
        /// Here the domain stays [T0, T1], with each parameter mirrored inside it. RhinoCommon's
        /// Reverse changes the domain from [a, b] to [-b, -a].
        /// </summary>
        public bool Reverse()
        {
            if (Points.Count == 0) return false;
            var d = Domain;
            Points.Reverse();
            var ps = Params.Select(p => d.T0 + d.T1 - p).ToList();
            ps.Reverse();
            Params = ps;
            return true;
        }

        /// <summary>Polyline with the points that deviate less than fitTolerance removed.</summary>
        public Curve Fit(int degree, double fitTolerance, double angleTolerance)
        {
            if (Points.Count < 2) return null;
            double tol = fitTolerance > 0 ? fitTolerance : RhinoMath.SqrtEpsilon;
            var keep = new bool[Points.Count];
            keep[0] = keep[Points.Count - 1] = true;
            Simplify(0, Points.Count - 1, tol, keep);
            return new NurbsCurve(Points.Where((p, i) => keep[i]));
        }

        private void Simplify(int first, int last, double tol, bool[] keep)
        {
            if (last <= first + 1) return;
            var line = Points[last] - Points[first];
            double len = line.Length;
            int worst = -1;
            double worstDist = tol;
            for (int i = first + 1; i < last; i++)
            {
                var d = Points[i] - Points[first];
                double dist = len > 0 ? Vector3d.CrossProduct(d, line).Length / len : d.Length;
                if (dist > worstDist) { worstDist = dist; worst = i; }
            }
            if (worst < 0) return;
            keep[worst] = true;
            Simplify(first, worst, tol, keep);
            Simplify(worst, last, tol, keep);
        }

        /// <summary>pointCount points spaced evenly along the curve.</summary>
        public NurbsCurve Rebuild(int pointCount, int degree, bool preserveTangents)
        {
            if (pointCount < 2 || Points.Count < 2) return null;
            double len = GetLength();
            var pts = new List<Point3d>();
            for (int k = 0; k < pointCount; k++) pts.Add(PointAt(ParameterAtLength(len * k / (pointCount - 1))));
            return new NurbsCurve(pts);
        }

        public static Curve CreateInterpolatedCurve(IEnumerable<Point3d> points, int degree)
            => CreateInterpolatedCurve(points, degree, CurveKnotStyle.Uniform);

        /// <summary>
        /// The degree and knot style are ignored, and the result is the polyline through the points
        /// with consecutive duplicates dropped. RhinoCommon returns a smooth curve of the given
        /// degree that interpolates them.
        /// </summary>
        public static Curve CreateInterpolatedCurve(IEnumerable<Point3d> points, int degree, CurveKnotStyle knots)
        {
            if (points == null) return null;
            var c = new NurbsCurve(points);
            return c.Points.Count >= 2 ? c : null;
        }

        /// <summary>Chains curves whose ends meet within the tolerance.</summary>
        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves, double joinTolerance)
        {
            if (inputCurves == null) return new Curve[0];
            var pool = inputCurves.Where(c => c != null && c.Points.Count >= 2).Select(c => new List<Point3d>(c.Points)).ToList();
            double tol = Math.Max(joinTolerance, RhinoMath.ZeroTolerance);
            var result = new List<Curve>();
            while (pool.Count > 0)
            {
                var chain = pool[0];
                pool.RemoveAt(0);
                bool grown = true;
                while (grown && chain[0].DistanceTo(chain[chain.Count - 1]) > tol)
                {
                    grown = false;
                    for (int i = 0; i < pool.Count; i++)
                    {
                        var c = pool[i];
                        Point3d head = chain[0], tail = chain[chain.Count - 1];
                        if (tail.DistanceTo(c[0]) <= tol) chain.AddRange(c.Skip(1));
                        else if (tail.DistanceTo(c[c.Count - 1]) <= tol) { c.Reverse(); chain.AddRange(c.Skip(1)); }
                        else if (head.DistanceTo(c[c.Count - 1]) <= tol) chain.InsertRange(0, c.Take(c.Count - 1));
                        else if (head.DistanceTo(c[0]) <= tol) { c.Reverse(); chain.InsertRange(0, c.Take(c.Count - 1)); }
                        else continue;
                        pool.RemoveAt(i);
                        grown = true;
                        break;
                    }
                }
                // Every joined result here is a NurbsCurve polyline, whatever kinds went in.
                // RhinoCommon can return other curve types, such as a PolyCurve.
                result.Add(new NurbsCurve(chain));
            }
            return result.ToArray();
        }

        // ---- GeometryBase ------------------------------------------------------------

        public override bool Transform(Transform xform)
        {
            for (int i = 0; i < Points.Count; i++) Points[i] = xform.ApplyToPoint(Points[i]);
            return true;
        }

        internal override GeometryBase DuplicateGeometry()
        {
            var c = CreateLike(Points);
            c.Points = new List<Point3d>(Points);
            c.Params = new List<double>(Params);
            return c;
        }

        internal override BoundingBox GetBoundingBox() => BoundingBox.FromPoints(Points);

        internal abstract byte KindTag { get; }

        internal override void Write(BinaryWriter writer)
        {
            writer.Write(KindTag);
            writer.Write(Points.Count);
            for (int i = 0; i < Points.Count; i++)
            {
                WritePoint(writer, Points[i]);
                writer.Write(Params[i]);
            }
        }

        internal static Curve ReadCurve(BinaryReader reader, byte kind)
        {
            Curve c = kind == PolylineCurve.Tag ? new PolylineCurve() : (Curve)new NurbsCurve();
            int n = reader.ReadInt32();
            for (int i = 0; i < n; i++)
            {
                c.Points.Add(ReadPoint(reader));
                c.Params.Add(reader.ReadDouble());
            }
            return c;
        }
    }

    /// <summary>A polyline curve; its parameters are the vertex indices.</summary>
    [System.Serializable]
    public class PolylineCurve : Curve
    {
        internal const byte Tag = 2;

        internal PolylineCurve() { }

        public PolylineCurve(IEnumerable<Point3d> points) : base(points, true) { }

        /// <summary>A zero-length curve at one point (a collapsed loft section or surface side).</summary>
        internal static PolylineCurve Collapsed(Point3d point)
        {
            var c = new PolylineCurve();
            c.Points.Add(point); c.Points.Add(point);
            c.Params.Add(0); c.Params.Add(1);
            return c;
        }

        internal override Curve CreateLike(IEnumerable<Point3d> points) => new PolylineCurve(points);
        internal override byte KindTag => Tag;
    }

    /// <summary>A free-form curve, here the polyline through its points, parameterised by chord length.</summary>
    [System.Serializable]
    public class NurbsCurve : Curve
    {
        internal const byte Tag = 3;

        internal NurbsCurve() { }

        internal NurbsCurve(IEnumerable<Point3d> points) : base(points, false) { }

        internal override Curve CreateLike(IEnumerable<Point3d> points) => new NurbsCurve(points);
        internal override byte KindTag => Tag;
    }

    /// <summary>An ordered list of points.</summary>
    public class Polyline : RhinoList<Point3d>
    {
        /// <summary>
        /// The constructor is internal here, so plug-in code cannot build a Polyline from points.
        /// RhinoCommon's Polyline has public constructors.
        /// </summary>
        internal Polyline(IEnumerable<Point3d> points) : base(points) { }

        public NurbsCurve ToNurbsCurve() => Count >= 2 ? new NurbsCurve(this) : null;
    }
}
