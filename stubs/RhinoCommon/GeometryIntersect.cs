// Stand-in for Rhino's RhinoCommon, written from the plug-in's calls (own code, not McNeel's).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry.Intersect
{
    public enum PlaneCircleIntersection { None = 0, Tangent = 1, Secant = 2, Parallel = 3, Coincident = 4 }

    public enum SphereSphereIntersection { None = 0, Point = 1, Circle = 2, Overlap = 3 }

    /// <summary>One curve-curve intersection.</summary>
    public class IntersectionEvent
    {
        /// <summary>
        /// The stub's event carries only the point on curve A, while RhinoCommon's
        /// IntersectionEvent also gives the point on curve B, the parameters on both curves and
        /// whether the event is an overlap.
        /// </summary>
        internal Point3d A;

        public Point3d PointA => A;
    }

    /// <summary>The events found by a curve intersection.</summary>
    public class CurveIntersections : IEnumerable<IntersectionEvent>
    {
        private readonly List<IntersectionEvent> events;

        internal CurveIntersections(List<IntersectionEvent> events) { this.events = events; }

        public int Count => events.Count;

        public IEnumerator<IntersectionEvent> GetEnumerator() => events.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class Intersection
    {
        /// <summary>Intersection circle of two spheres (radius 0 when they touch).</summary>
        public static SphereSphereIntersection SphereSphere(Sphere sphereA, Sphere sphereB, out Circle intersectionCircle)
        {
            intersectionCircle = new Circle();
            double r1 = sphereA.Radius, r2 = sphereB.Radius;
            var axis = sphereB.Center - sphereA.Center;
            double d = axis.Length;
            const double tol = 1e-12;
            if (d <= tol) return Math.Abs(r1 - r2) <= tol ? SphereSphereIntersection.Overlap : SphereSphereIntersection.None;
            if (d > r1 + r2 + tol || d < Math.Abs(r1 - r2) - tol) return SphereSphereIntersection.None;
            axis.Unitize();
            double a = (d * d + r1 * r1 - r2 * r2) / (2 * d);     // distance from A's centre to the circle's plane
            double h2 = r1 * r1 - a * a;
            var center = Point3d.Add(sphereA.Center, axis * a);
            var plane = new Plane(center, axis);
            if (h2 <= tol * Math.Max(1, r1 * r1))
            {
                intersectionCircle = new Circle(plane, 0);
                return SphereSphereIntersection.Point;
            }
            intersectionCircle = new Circle(plane, Math.Sqrt(h2));
            return SphereSphereIntersection.Circle;
        }

        /// <summary>Circle angles where the circle meets the plane.</summary>
        public static PlaneCircleIntersection PlaneCircle(Plane plane, Circle circle, out double firstCircleParameter, out double secondCircleParameter)
        {
            firstCircleParameter = secondCircleParameter = 0.0; // stays 0 when there is no crossing
            var n = plane.ZAxis;
            n.Unitize();
            double r = circle.Radius;
            // signed distance of circle.PointAt(t) to the plane: c + a cos t + b sin t
            double a = r * Vector3d.Multiply(n, circle.Plane.XAxis);
            double b = r * Vector3d.Multiply(n, circle.Plane.YAxis);
            double c = Vector3d.Multiply(n, circle.Plane.Origin - plane.Origin);
            double amp = Math.Sqrt(a * a + b * b);
            double tol = 1e-12 * Math.Max(1, r);
            if (amp <= tol) return Math.Abs(c) <= tol ? PlaneCircleIntersection.Coincident : PlaneCircleIntersection.Parallel;
            if (Math.Abs(c) > amp + tol) return PlaneCircleIntersection.None;
            double phi = Math.Atan2(b, a);
            double alpha = Math.Acos(Math.Max(-1, Math.Min(1, -c / amp)));
            firstCircleParameter = Normalize(phi - alpha);
            secondCircleParameter = Normalize(phi + alpha);
            if (Math.Abs(Math.Abs(c) - amp) <= tol)
            {
                secondCircleParameter = firstCircleParameter;
                return PlaneCircleIntersection.Tangent;
            }
            return PlaneCircleIntersection.Secant;
        }

        private static double Normalize(double angle)
        {
            angle %= 2 * Math.PI;
            return angle < 0 ? angle + 2 * Math.PI : angle;
        }

        /// <summary>Section polylines of a mesh by a plane; null when they do not meet.</summary>
        public static Polyline[] MeshPlane(Mesh mesh, Plane plane)
        {
            if (mesh == null) return null;
            var segments = new List<(Point3d, Point3d)>();
            foreach (var (_, a, b, c) in mesh.Triangles())
            {
                double da = plane.DistanceTo(a), db = plane.DistanceTo(b), dc = plane.DistanceTo(c);
                var pts = new List<Point3d>();
                AddCrossing(a, b, da, db, pts);
                AddCrossing(b, c, db, dc, pts);
                AddCrossing(c, a, dc, da, pts);
                if (pts.Count >= 2 && pts[0] != pts[1]) segments.Add((pts[0], pts[1]));
            }
            if (segments.Count == 0) return null;
            var box = mesh.GetBoundingBox();
            double tol = 1e-9 * Math.Max(1, box.Min.DistanceTo(box.Max));
            var chains = new List<Polyline>();
            var pool = segments.ToList();
            while (pool.Count > 0)
            {
                var chain = new List<Point3d> { pool[0].Item1, pool[0].Item2 };
                pool.RemoveAt(0);
                bool grown = true;
                while (grown)
                {
                    grown = false;
                    for (int i = 0; i < pool.Count; i++)
                    {
                        var (p, q) = pool[i];
                        Point3d head = chain[0], tail = chain[chain.Count - 1];
                        if (tail.DistanceTo(p) <= tol) chain.Add(q);
                        else if (tail.DistanceTo(q) <= tol) chain.Add(p);
                        else if (head.DistanceTo(q) <= tol) chain.Insert(0, p);
                        else if (head.DistanceTo(p) <= tol) chain.Insert(0, q);
                        else continue;
                        pool.RemoveAt(i);
                        grown = true;
                        break;
                    }
                }
                chains.Add(new Polyline(chain));
            }
            return chains.ToArray();
        }

        private static void AddCrossing(Point3d p, Point3d q, double dp, double dq, List<Point3d> pts)
        {
            if (dp == 0) { if (!pts.Contains(p)) pts.Add(p); return; }
            if ((dp < 0 && dq > 0) || (dp > 0 && dq < 0))
            {
                var x = Point3d.Lerp(p, q, dp / (dp - dq));
                if (!pts.Contains(x)) pts.Add(x);
            }
        }

        /// <summary>Points where the two curves come within the tolerance of each other.</summary>
        public static CurveIntersections CurveCurve(Curve curveA, Curve curveB, double tolerance, double overlapTolerance)
        {
            var events = new List<IntersectionEvent>();
            if (curveA == null || curveB == null) return new CurveIntersections(events);
            // Unlike RhinoCommon, which intersects the true curves, this stub treats each curve as
            // the polyline through its Points and tests every pair of segments. overlapTolerance
            // is ignored, and an overlap comes out as single points rather than an overlap event.
            for (int i = 0; i < curveA.Points.Count - 1; i++)
                for (int j = 0; j < curveB.Points.Count - 1; j++)
                    TryAdd(curveA, i, curveB, j, tolerance, events);
            return new CurveIntersections(events);
        }

        /// <summary>Points where non-neighbouring segments of the curve meet.</summary>
        public static CurveIntersections CurveSelf(Curve curve, double tolerance)
        {
            var events = new List<IntersectionEvent>();
            if (curve == null) return new CurveIntersections(events);
            int n = curve.Points.Count - 1;
            bool closed = curve.IsClosed;
            // Like CurveCurve, this works on the polyline through the curve's Points rather than
            // the true curve. Neighbouring segments that share a vertex are never tested (j starts
            // at i + 2).
            for (int i = 0; i < n; i++)
                for (int j = i + 2; j < n; j++)
                {
                    if (closed && i == 0 && j == n - 1) continue; // neighbours across the seam
                    TryAdd(curve, i, curve, j, tolerance, events);
                }
            return new CurveIntersections(events);
        }

        private static void TryAdd(Curve ca, int i, Curve cb, int j, double tolerance, List<IntersectionEvent> events)
        {
            Point3d a0 = ca.Points[i], a1 = ca.Points[i + 1], b0 = cb.Points[j], b1 = cb.Points[j + 1];
            ClosestSegmentParameters(a0, a1, b0, b1, out double s, out double t);
            var pa = Point3d.Lerp(a0, a1, s);
            var pb = Point3d.Lerp(b0, b1, t);
            if (pa.DistanceTo(pb) > Math.Max(tolerance, RhinoMath.ZeroTolerance)) return;
            if (events.Any(e => e.A.DistanceTo(pa) <= Math.Max(tolerance, RhinoMath.ZeroTolerance))) return; // shared vertex
            events.Add(new IntersectionEvent { A = pa });
        }

        /// <summary>Parameters (0..1) of the closest points between segments p0p1 and q0q1.</summary>
        private static void ClosestSegmentParameters(Point3d p0, Point3d p1, Point3d q0, Point3d q1, out double s, out double t)
        {
            var d1 = p1 - p0; var d2 = q1 - q0; var r = p0 - q0;
            double a = Vector3d.Multiply(d1, d1), e = Vector3d.Multiply(d2, d2), f = Vector3d.Multiply(d2, r);
            if (a <= 1e-24 && e <= 1e-24) { s = t = 0; return; }
            if (a <= 1e-24) { s = 0; t = Clamp01(f / e); return; }
            double c = Vector3d.Multiply(d1, r);
            if (e <= 1e-24) { t = 0; s = Clamp01(-c / a); return; }
            double b = Vector3d.Multiply(d1, d2), denom = a * e - b * b;
            s = denom > 1e-24 ? Clamp01((b * f - c * e) / denom) : 0;
            t = (b * s + f) / e;
            if (t < 0) { t = 0; s = Clamp01(-c / a); }
            else if (t > 1) { t = 1; s = Clamp01((b - c) / a); }
        }

        private static double Clamp01(double x) => x < 0 ? 0 : x > 1 ? 1 : x;
    }
}
