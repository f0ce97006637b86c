// Stand-in for Rhino's RhinoCommon, written from the plug-in's calls (own code, not McNeel's).
// A Brep here is a set of untrimmed faces; each face is a grid of points over its (u, v) domain,
// evaluated as a piecewise-planar patch (each grid cell split into two triangles).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Rhino.DocObjects;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
    /// <summary>A parametric surface.</summary>
    [System.Serializable]
    public abstract class Surface : GeometryBase
    {
        public abstract Interval Domain(int direction);
        public abstract Point3d PointAt(double u, double v);
        public abstract Vector3d NormalAt(double u, double v);
        public abstract bool ClosestPoint(Point3d testPoint, out double u, out double v);

        public override ObjectType ObjectType => ObjectType.Surface;
    }

    /// <summary>A Brep face: a grid patch of nu x nv points.</summary>
    [System.Serializable]
    public class BrepFace : Surface
    {
        internal const byte Tag = 6;

        internal int Nu, Nv;
        internal Point3d[] Grid;            // index i + Nu * j, i along u
        internal Interval DomainU, DomainV;
        internal bool Reversed;             // normal flipped relative to dU x dV
        internal int FaceIndex;
        internal int[] SideEdges = { -1, -1, -1, -1 };

        internal BrepFace(int nu, int nv, Point3d[] grid)
        {
            Nu = nu; Nv = nv; Grid = grid;
            DomainU = new Interval(0, 1);
            DomainV = new Interval(0, 1);
        }

        /// <summary>Bilinear face with corners at (u0,v0), (u1,v0), (u1,v1), (u0,v1).</summary>
        internal static BrepFace FromCorners(Point3d a, Point3d b, Point3d c, Point3d d)
            => new BrepFace(2, 2, new[] { a, b, d, c });

        /// <summary>Face through rows of points (rows along v, points in a row along u).</summary>
        internal static BrepFace FromRows(IList<Point3d[]> rows)
        {
            int nu = rows[0].Length, nv = rows.Count;
            var grid = new Point3d[nu * nv];
            for (int j = 0; j < nv; j++)
                for (int i = 0; i < nu; i++) grid[i + nu * j] = rows[j][i];
            return new BrepFace(nu, nv, grid);
        }

        private Point3d G(int i, int j) => Grid[i + Nu * j];

        public override bool IsValid => base.IsValid && Nu >= 2 && Nv >= 2;

        public override Interval Domain(int direction) => direction == 0 ? DomainU : DomainV;

        public bool SetDomain(int direction, Interval domain)
        {
            if (direction < 0 || direction > 1 || domain.IsDecreasing || domain.Length <= 0) return false;
            if (direction == 0) DomainU = domain; else DomainV = domain;
            return true;
        }

        // Locates (u,v) in the grid: cell (i, j) and fractions (fu, fv) inside it.
        private void Locate(double u, double v, out int i, out int j, out double fu, out double fv)
        {
            double su = Math.Max(0, Math.Min(1, DomainU.NormalizedParameterAt(u))) * (Nu - 1);
            double sv = Math.Max(0, Math.Min(1, DomainV.NormalizedParameterAt(v))) * (Nv - 1);
            i = Math.Min(Nu - 2, (int)Math.Floor(su));
            j = Math.Min(Nv - 2, (int)Math.Floor(sv));
            fu = su - i; fv = sv - j;
        }

        public override Point3d PointAt(double u, double v)
        {
            Locate(u, v, out int i, out int j, out double fu, out double fv);
            Point3d p00 = G(i, j), p10 = G(i + 1, j), p01 = G(i, j + 1), p11 = G(i + 1, j + 1);
            if (fu + fv <= 1)
                return Point3d.Add(p00, Vector3d.Add((p10 - p00) * fu, (p01 - p00) * fv));
            return Point3d.Add(p11, Vector3d.Add((p01 - p11) * (1 - fu), (p10 - p11) * (1 - fv)));
        }

        /// <summary>Whether all grid points lie in the plane of the face's first cell (within 1e-6 of its size).</summary>
        public bool IsPlanar()
        {
            Point3d origin = G(0, 0);
            Vector3d normal = Vector3d.CrossProduct(G(1, 0) - origin, G(0, 1) - origin);
            double size = Grid.Max(p => p.DistanceTo(origin));
            return normal.Unitize() && Grid.All(p => Math.Abs(Vector3d.Multiply(p - origin, normal)) <= 1e-6 * Math.Max(1, size));
        }

        public override Vector3d NormalAt(double u, double v)
        {
            Locate(u, v, out int i, out int j, out double fu, out double fv);
            Point3d p00 = G(i, j), p10 = G(i + 1, j), p01 = G(i, j + 1), p11 = G(i + 1, j + 1);
            var lower = Vector3d.CrossProduct(p10 - p00, p01 - p00);
            var upper = Vector3d.CrossProduct(p01 - p11, p10 - p11);
            var n = (fu + fv <= 1) ? (lower.IsTiny ? upper : lower) : (upper.IsTiny ? lower : upper);
            n.Unitize();
            return Reversed ? -n : n;
        }

        public override bool ClosestPoint(Point3d testPoint, out double u, out double v)
        {
            ClosestPointWithDistance(testPoint, out u, out v);
            return Nu >= 2 && Nv >= 2;
        }

        /// <summary>Brute force over the grid triangles; returns the distance.</summary>
        internal double ClosestPointWithDistance(Point3d testPoint, out double u, out double v)
        {
            double best = double.MaxValue;
            double bu = 0, bv = 0;
            for (int j = 0; j < Nv - 1; j++)
                for (int i = 0; i < Nu - 1; i++)
                {
                    Point3d p00 = G(i, j), p10 = G(i + 1, j), p01 = G(i, j + 1), p11 = G(i + 1, j + 1);
                    // lower triangle: (0,0) (1,0) (0,1)
                    var q = MeshMath.ClosestOnTriangle(testPoint, p00, p10, p01, out double a, out double b);
                    double d = q.DistanceTo(testPoint);
                    if (d < best) { best = d; bu = i + a; bv = j + b; }
                    // upper triangle: (1,1) (0,1) (1,0)
                    q = MeshMath.ClosestOnTriangle(testPoint, p11, p01, p10, out a, out b);
                    d = q.DistanceTo(testPoint);
                    if (d < best) { best = d; bu = i + 1 - a; bv = j + 1 - b; }
                }
            u = DomainU.ParameterAt(bu / (Nu - 1));
            v = DomainV.ParameterAt(bv / (Nv - 1));
            return best;
        }

        /// <summary>Inside the (untrimmed) domain: Interior; on its border: Boundary; else Exterior.</summary>
        public PointFaceRelation IsPointOnFace(double u, double v)
        {
            double tu = 1e-9 * Math.Max(1, Math.Abs(DomainU.Length)), tv = 1e-9 * Math.Max(1, Math.Abs(DomainV.Length));
            if (u < DomainU.T0 - tu || u > DomainU.T1 + tu || v < DomainV.T0 - tv || v > DomainV.T1 + tv) return PointFaceRelation.Exterior;
            if (u <= DomainU.T0 + tu || u >= DomainU.T1 - tu || v <= DomainV.T0 + tv || v >= DomainV.T1 - tv) return PointFaceRelation.Boundary;
            return PointFaceRelation.Interior;
        }

        /// <summary>Grid side as a point run: 0 = v min, 1 = u max, 2 = v max, 3 = u min (counter-clockwise in (u,v)).</summary>
        internal Point3d[] SidePoints(int side)
        {
            switch (side)
            {
                case 0: return Enumerable.Range(0, Nu).Select(i => G(i, 0)).ToArray();
                case 1: return Enumerable.Range(0, Nv).Select(j => G(Nu - 1, j)).ToArray();
                case 2: return Enumerable.Range(0, Nu).Select(i => G(Nu - 1 - i, Nv - 1)).ToArray();
                default: return Enumerable.Range(0, Nv).Select(j => G(0, Nv - 1 - j)).ToArray();
            }
        }

        /// <summary>Which side (0..3) the parameters lie on, or -1.</summary>
        internal int SideAt(double u, double v)
        {
            double tu = 1e-9 * Math.Max(1, Math.Abs(DomainU.Length)), tv = 1e-9 * Math.Max(1, Math.Abs(DomainV.Length));
            if (v <= DomainV.T0 + tv) return 0;
            if (u >= DomainU.T1 - tu) return 1;
            if (v >= DomainV.T1 - tv) return 2;
            if (u <= DomainU.T0 + tu) return 3;
            return -1;
        }

        internal BrepFace Copy()
            => new BrepFace(Nu, Nv, (Point3d[])Grid.Clone()) { DomainU = DomainU, DomainV = DomainV, Reversed = Reversed };

        public override bool Transform(Transform xform)
        {
            for (int k = 0; k < Grid.Length; k++) Grid[k] = xform.ApplyToPoint(Grid[k]);
            return true;
        }

        internal override GeometryBase DuplicateGeometry() => Copy();
        internal override BoundingBox GetBoundingBox() => BoundingBox.FromPoints(Grid);

        internal override void Write(BinaryWriter writer)
        {
            writer.Write(Tag);
            var b = new Brep();
            b.AddFace(Copy());
            b.WriteBody(writer);
        }

        internal void WriteFace(BinaryWriter w)
        {
            w.Write(Nu); w.Write(Nv);
            foreach (var p in Grid) WritePoint(w, p);
            w.Write(DomainU.T0); w.Write(DomainU.T1); w.Write(DomainV.T0); w.Write(DomainV.T1);
            w.Write(Reversed);
        }

        internal static BrepFace ReadFace(BinaryReader r)
        {
            int nu = r.ReadInt32(), nv = r.ReadInt32();
            var grid = new Point3d[nu * nv];
            for (int k = 0; k < grid.Length; k++) grid[k] = ReadPoint(r);
            var f = new BrepFace(nu, nv, grid);
            f.DomainU = new Interval(r.ReadDouble(), r.ReadDouble());
            f.DomainV = new Interval(r.ReadDouble(), r.ReadDouble());
            f.Reversed = r.ReadBoolean();
            return f;
        }
    }

    /// <summary>A Brep edge: the polyline along a face side, with the faces that share it.</summary>
    [System.Serializable]
    public class BrepEdge : Curve
    {
        internal List<int> Faces = new List<int>();
        internal Brep Owner;

        internal BrepEdge(IEnumerable<Point3d> points, Brep owner) : base(points, false) { Owner = owner; }

        public Brep Brep => Owner;

        public Curve EdgeCurve => ToNurbsCurve();

        public int[] AdjacentFaces() => Faces.ToArray();

        internal override Curve CreateLike(IEnumerable<Point3d> points) => new NurbsCurve(points);
        internal override byte KindTag => NurbsCurve.Tag;
    }

    /// <summary>Boundary representation: faces and the edges between them.</summary>
    [System.Serializable]
    public class Brep : GeometryBase
    {
        internal const byte Tag = 4;

        internal readonly List<BrepFace> FaceList = new List<BrepFace>();
        internal readonly List<BrepEdge> EdgeList = new List<BrepEdge>();
        private double edgeTolerance = RhinoMath.SqrtEpsilon;

        public Brep() { }

        public BrepFaceList Faces => new BrepFaceList(this);
        public BrepEdgeList Edges => new BrepEdgeList(this);

        public override ObjectType ObjectType => ObjectType.Brep;
        public override bool IsValid => base.IsValid && FaceList.Count > 0 && FaceList.All(f => f.IsValid);

        internal void AddFace(BrepFace face)
        {
            face.FaceIndex = FaceList.Count;
            FaceList.Add(face);
        }

        /// <summary>Rebuilds the edges: face sides that coincide within the tolerance become one shared edge.</summary>
        internal void BuildEdges(double tolerance)
        {
            edgeTolerance = Math.Max(tolerance, RhinoMath.ZeroTolerance);
            EdgeList.Clear();
            foreach (var face in FaceList)
            {
                for (int side = 0; side < 4; side++)
                {
                    face.SideEdges[side] = -1;
                    var pts = face.SidePoints(side);
                    double len = 0;
                    for (int k = 1; k < pts.Length; k++) len += pts[k - 1].DistanceTo(pts[k]);
                    if (len <= edgeTolerance) continue; // collapsed side
                    int match = EdgeList.FindIndex(e => SameRun(e, pts, edgeTolerance));
                    if (match < 0)
                    {
                        EdgeList.Add(new BrepEdge(pts, this));
                        match = EdgeList.Count - 1;
                    }
                    EdgeList[match].Faces.Add(face.FaceIndex);
                    face.SideEdges[side] = match;
                }
            }
        }

        private static bool SameRun(Curve edge, Point3d[] pts, double tol)
        {
            Point3d a = pts[0], b = pts[pts.Length - 1];
            bool ends = (edge.PointAtStart.DistanceTo(a) <= tol && edge.PointAtEnd.DistanceTo(b) <= tol)
                     || (edge.PointAtStart.DistanceTo(b) <= tol && edge.PointAtEnd.DistanceTo(a) <= tol);
            if (!ends) return false;
            foreach (var p in pts)
            {
                edge.ClosestPoint(p, out double t);
                if (edge.PointAt(t).DistanceTo(p) > tol) return false;
            }
            return true;
        }

        // ---- queries -----------------------------------------------------------------

        public Curve[] DuplicateEdgeCurves(bool nakedOnly)
            => EdgeList.Where(e => !nakedOnly || e.Faces.Count == 1).Select(e => (Curve)e.ToNurbsCurve()).ToArray();

        /// <summary>Naked edges; the faces here have no holes, so all naked edges are outer ones.</summary>
        public Curve[] DuplicateNakedEdgeCurves(bool nakedOuter, bool nakedInner)
            => nakedOuter ? DuplicateEdgeCurves(true) : new Curve[0];

        public Point3d ClosestPoint(Point3d testPoint)
        {
            return ClosestPoint(testPoint, out Point3d cp, out _, out _, out _, 0.0, out _) ? cp : Point3d.Unset;
        }

        /// <summary>Closest point over all faces; the component is the naked edge when the point lies on one.</summary>
        public bool ClosestPoint(Point3d testPoint, out Point3d closestPoint, out ComponentIndex ci, out double s, out double t,
                                 double maximumDistance, out Vector3d normal)
        {
            closestPoint = Point3d.Unset; ci = new ComponentIndex(ComponentIndexType.InvalidType);
            s = t = 0; normal = Vector3d.Zero;
            BrepFace bestFace = null;
            double best = double.MaxValue;
            foreach (var face in FaceList)
            {
                double d = face.ClosestPointWithDistance(testPoint, out double u, out double v);
                if (d < best) { best = d; bestFace = face; s = u; t = v; }
            }
            if (bestFace == null || (maximumDistance > 0 && best > maximumDistance)) return false;
            closestPoint = bestFace.PointAt(s, t);
            normal = bestFace.NormalAt(s, t);
            int side = bestFace.SideAt(s, t);
            int edge = side >= 0 ? bestFace.SideEdges[side] : -1;
            // Only a naked edge is reported as an edge here: a point on an edge shared by two
            // faces, or on a corner, gives BrepFace, whereas RhinoCommon reports the BrepEdge or
            // BrepVertex that holds the closest point.
            ci = edge >= 0 && EdgeList[edge].Faces.Count == 1
                ? new ComponentIndex(ComponentIndexType.BrepEdge)
                : new ComponentIndex(ComponentIndexType.BrepFace);
            return true;
        }

        // ---- edits -------------------------------------------------------------------

        /// <summary>Nothing to compact: this Brep keeps no unused parts.</summary>
        public void Compact() { }

        /// <summary>Faces here are always stored in standard form (no separate trims).</summary>
        public void Standardize() { }

        public void Flip()
        {
            foreach (var f in FaceList) f.Reversed = !f.Reversed;
        }

        public override bool Transform(Transform xform)
        {
            foreach (var f in FaceList) f.Transform(xform);
            foreach (var e in EdgeList) e.Transform(xform);
            return true;
        }

        internal override GeometryBase DuplicateGeometry() => Duplicate();

        /// <summary>
        /// Internal in this stub, while RhinoCommon's Brep has public Duplicate and DuplicateBrep
        /// methods.
        /// </summary>
        internal Brep Duplicate()
        {
            var b = new Brep();
            foreach (var f in FaceList) b.AddFace(f.Copy());
            b.BuildEdges(edgeTolerance);
            return b;
        }

        internal override BoundingBox GetBoundingBox()
            => FaceList.Aggregate(BoundingBox.Empty, (box, f) => BoundingBox.Union(box, f.GetBoundingBox()));

        // ---- creation ----------------------------------------------------------------

        /// <summary>Surface bounded by 2, 3 or 4 curves that meet end to end (a Coons patch; 2 curves give a ruled surface).</summary>
        public static Brep CreateEdgeSurface(IEnumerable<Curve> curves)
        {
            var list = curves?.Where(c => c != null && c.Points.Count >= 2).ToList();
            if (list == null || list.Count < 2 || list.Count > 4) return null;
            if (list.Count == 2)
            {
                var a = list[0]; var b = list[1];
                // orient b along a
                if (a.PointAtStart.DistanceTo(b.PointAtEnd) + a.PointAtEnd.DistanceTo(b.PointAtStart)
                    < a.PointAtStart.DistanceTo(b.PointAtStart) + a.PointAtEnd.DistanceTo(b.PointAtEnd))
                { b = b.DuplicateCurve(); b.Reverse(); }
                return FromFace(Loft(new[] { a, b }));
            }
            // chain the curves into a loop, each oriented head to tail
            double size = list.Sum(c => c.GetLength());
            double tol = Math.Max(RhinoMath.SqrtEpsilon, 1e-6 * size);
            var loop = new List<Curve> { list[0].DuplicateCurve() };
            var rest = list.Skip(1).ToList();
            while (rest.Count > 0)
            {
                var tail = loop[loop.Count - 1].PointAtEnd;
                int k = rest.FindIndex(c => c.PointAtStart.DistanceTo(tail) <= tol || c.PointAtEnd.DistanceTo(tail) <= tol);
                if (k < 0) return null;
                var next = rest[k].DuplicateCurve();
                if (next.PointAtStart.DistanceTo(tail) > tol) next.Reverse();
                loop.Add(next);
                rest.RemoveAt(k);
            }
            if (loop[loop.Count - 1].PointAtEnd.DistanceTo(loop[0].PointAtStart) > tol) return null;
            Curve bottom = loop[0], right = loop[1], top, left;
            if (loop.Count == 3)
            {
                top = PolylineCurve.Collapsed(right.PointAtEnd); // the fourth side collapses to a point
                left = loop[2].DuplicateCurve(); left.Reverse();
            }
            else
            {
                top = loop[2].DuplicateCurve(); top.Reverse();
                left = loop[3].DuplicateCurve(); left.Reverse();
            }
            int nu = Math.Max(2, Math.Max(bottom.Points.Count, top.Points.Count));
            int nv = Math.Max(2, Math.Max(left.Points.Count, right.Points.Count));
            Point3d P00 = bottom.PointAtStart, P10 = bottom.PointAtEnd, P01 = left.PointAtEnd, P11 = right.PointAtEnd;
            var rows = new List<Point3d[]>();
            for (int j = 0; j < nv; j++)
            {
                double v = (double)j / (nv - 1);
                var row = new Point3d[nu];
                for (int i = 0; i < nu; i++)
                {
                    double u = (double)i / (nu - 1);
                    var c0 = new Vector3d(AtFraction(bottom, u)); var c1 = new Vector3d(AtFraction(top, u));
                    var d0 = new Vector3d(AtFraction(left, v)); var d1 = new Vector3d(AtFraction(right, v));
                    var ruledU = Vector3d.Add(c0 * (1 - v), c1 * v);
                    var ruledV = Vector3d.Add(d0 * (1 - u), d1 * u);
                    var bilinear = Vector3d.Add(Vector3d.Add(new Vector3d(P00) * ((1 - u) * (1 - v)), new Vector3d(P10) * (u * (1 - v))),
                                                Vector3d.Add(new Vector3d(P01) * ((1 - u) * v), new Vector3d(P11) * (u * v)));
                    row[i] = new Point3d(ruledU.X + ruledV.X - bilinear.X, ruledU.Y + ruledV.Y - bilinear.Y, ruledU.Z + ruledV.Z - bilinear.Z);
                }
                rows.Add(row);
            }
            return FromFace(BrepFace.FromRows(rows));
        }

        private static Point3d AtFraction(Curve c, double f) => c.PointAt(c.ParameterAtLength(f * c.GetLength()));

        private static Brep FromFace(BrepFace face)
        {
            if (face == null) return null;
            var b = new Brep();
            b.AddFace(face);
            b.BuildEdges(RhinoMath.SqrtEpsilon);
            return b;
        }

        /// <summary>Straight sections between curves resampled to the same number of points.</summary>
        private static BrepFace Loft(IList<Curve> curves)
        {
            int n = Math.Max(2, Math.Min(400, curves.Max(c => c.Points.Count) * 2));
            var rows = curves.Select(c => Enumerable.Range(0, n).Select(i => AtFraction(c, (double)i / (n - 1))).ToArray()).ToList();
            return BrepFace.FromRows(rows);
        }

        public static Brep CreateFromCornerPoints(Point3d corner1, Point3d corner2, Point3d corner3, Point3d corner4, double tolerance)
        {
            var n = Vector3d.CrossProduct(corner2 - corner1, corner3 - corner1);
            var n2 = Vector3d.CrossProduct(corner3 - corner1, corner4 - corner1);
            if (n.Length <= tolerance * tolerance && n2.Length <= tolerance * tolerance) return null;
            return FromFace(BrepFace.FromCorners(corner1, corner2, corner3, corner4));
        }

        /// <summary>Straight loft through the curves (optionally from a start point and to an end point).</summary>
        public static Brep[] CreateFromLoft(IEnumerable<Curve> curves, Point3d start, Point3d end, LoftType loftType, bool closed)
        {
            // loftType is never read in this stub, so every loft has straight sections;
            // RhinoCommon's Normal, Loose and Tight loft types give smooth surfaces through the
            // curves.
            var list = curves?.Where(c => c != null && c.Points.Count >= 2).ToList();
            if (list == null || list.Count + (start.IsValid ? 1 : 0) + (end.IsValid ? 1 : 0) < 2 || list.Count == 0) return new Brep[0];
            if (start.IsValid) list.Insert(0, PolylineCurve.Collapsed(start));
            if (end.IsValid) list.Add(PolylineCurve.Collapsed(end));
            if (closed) list.Add(list[0]);
            return new[] { FromFace(Loft(list)) };
        }

        /// <summary>All faces of all Breps in one Brep, edges shared where they coincide.</summary>
        public static Brep MergeBreps(IEnumerable<Brep> brepsToMerge, double tolerance)
        {
            var faces = brepsToMerge?.Where(b => b != null).SelectMany(b => b.FaceList).ToList();
            if (faces == null || faces.Count == 0) return null;
            var merged = new Brep();
            foreach (var f in faces) merged.AddFace(f.Copy());
            merged.BuildEdges(tolerance);
            return merged;
        }

        /// <summary>Merges the Breps, then splits the result into pieces connected through shared edges.</summary>
        public static Brep[] JoinBreps(IEnumerable<Brep> brepsToJoin, double tolerance)
        {
            var merged = MergeBreps(brepsToJoin, tolerance);
            if (merged == null) return null;
            int n = merged.FaceList.Count;
            var group = Enumerable.Range(0, n).ToArray();
            int Find(int x) { while (group[x] != x) x = group[x] = group[group[x]]; return x; }
            foreach (var e in merged.EdgeList)
                for (int k = 1; k < e.Faces.Count; k++) group[Find(e.Faces[k])] = Find(e.Faces[0]);
            return Enumerable.Range(0, n).GroupBy(Find)
                .Select(g => MergeBreps(new[] { new Brep().WithFaces(g.Select(i => merged.FaceList[i])) }, tolerance))
                .ToArray();
        }

        private Brep WithFaces(IEnumerable<BrepFace> faces)
        {
            foreach (var f in faces) AddFace(f.Copy());
            return this;
        }

        /// <summary>Union by merging: the faces are kept as they are (no solid trimming in this stand-in).</summary>
        public static Brep[] CreateBooleanUnion(IEnumerable<Brep> breps, double tolerance)
        {
            var merged = MergeBreps(breps, tolerance);
            return merged == null ? null : new[] { merged };
        }

        public static Brep TryConvertBrep(GeometryBase geometry)
        {
            // Only a Brep or a BrepFace converts in this stub; any other geometry, surfaces and
            // extrusions included, gives null, while RhinoCommon's TryConvertBrep also converts
            // those.
            if (geometry is Brep b) return b.Duplicate();
            if (geometry is BrepFace f) return FromFace(f.Copy());
            return null;
        }

        // ---- storage -----------------------------------------------------------------

        internal override void Write(BinaryWriter writer)
        {
            writer.Write(Tag);
            WriteBody(writer);
        }

        internal void WriteBody(BinaryWriter writer)
        {
            writer.Write(edgeTolerance);
            writer.Write(FaceList.Count);
            foreach (var f in FaceList) f.WriteFace(writer);
        }

        internal static Brep ReadBrep(BinaryReader reader)
        {
            double tol = reader.ReadDouble();
            int n = reader.ReadInt32();
            var b = new Brep();
            for (int k = 0; k < n; k++) b.AddFace(BrepFace.ReadFace(reader));
            b.BuildEdges(tol);
            return b;
        }
    }
}

namespace Rhino.Geometry.Collections
{
    [System.Serializable]
    public class BrepEdgeList : IEnumerable<BrepEdge>
    {
        private readonly Brep brep;

        internal BrepEdgeList(Brep brep) { this.brep = brep; }

        /// <summary>
        /// Count and the indexer are internal in this stub; RhinoCommon's BrepEdgeList exposes both
        /// publicly.
        /// </summary>
        internal int Count => brep.EdgeList.Count;
        internal BrepEdge this[int index] => brep.EdgeList[index];

        public IEnumerator<BrepEdge> GetEnumerator() => brep.EdgeList.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    [System.Serializable]
    public class BrepFaceList : IEnumerable<BrepFace>
    {
        private readonly Brep brep;

        internal BrepFaceList(Brep brep) { this.brep = brep; }

        /// <summary>
        /// Internal in this stub, while RhinoCommon's BrepFaceList.Count is public.
        /// </summary>
        internal int Count => brep.FaceList.Count;

        public BrepFace this[int index] => brep.FaceList[index];

        /// <summary>The faces carry no trims, so each is already as small as its boundary.</summary>
        public bool ShrinkFaces() => brep.FaceList.Count > 0;

        public IEnumerator<BrepFace> GetEnumerator() => brep.FaceList.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
