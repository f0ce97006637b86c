// Stand-in for Rhino's RhinoCommon, written from the plug-in's calls (own code, not McNeel's).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Rhino.DocObjects;

namespace Rhino.Geometry
{
    /// <summary>A polygon mesh: vertices and triangle or quad faces (vertex indices).</summary>
    [System.Serializable]
    public class Mesh : GeometryBase
    {
        internal const byte Tag = 5;

        /// <summary>
        /// Vertices are double-precision points and faces are plain index arrays of three or four
        /// entries, held in internal lists, whereas Rhino's Mesh exposes a MeshVertexList of
        /// single-precision points and a MeshFaceList of MeshFace values.
        /// </summary>
        internal List<Point3d> Vertices = new List<Point3d>();
        internal List<int[]> Faces = new List<int[]>();

        public Mesh() { }

        public override ObjectType ObjectType => ObjectType.Mesh;
        public override bool IsValid => base.IsValid && Vertices.Count >= 3 && Faces.Count > 0
                                        && Faces.All(f => f.All(i => i >= 0 && i < Vertices.Count));

        /// <summary>Faces split into triangles (quads along their 0-2 diagonal).</summary>
        internal IEnumerable<(int face, Point3d a, Point3d b, Point3d c)> Triangles()
        {
            for (int k = 0; k < Faces.Count; k++)
            {
                var f = Faces[k];
                yield return (k, Vertices[f[0]], Vertices[f[1]], Vertices[f[2]]);
                if (f.Length == 4) yield return (k, Vertices[f[0]], Vertices[f[2]], Vertices[f[3]]);
            }
        }

        public Mesh DuplicateMesh()
        {
            var m = new Mesh();
            m.Vertices.AddRange(Vertices);
            m.Faces.AddRange(Faces.Select(f => (int[])f.Clone()));
            return m;
        }

        /// <summary>Removes vertices no face uses.</summary>
        public bool Compact()
        {
            var map = new int[Vertices.Count];
            for (int i = 0; i < map.Length; i++) map[i] = -1;
            var kept = new List<Point3d>();
            foreach (var f in Faces)
                for (int k = 0; k < f.Length; k++)
                {
                    if (map[f[k]] < 0) { map[f[k]] = kept.Count; kept.Add(Vertices[f[k]]); }
                    f[k] = map[f[k]];
                }
            Vertices = kept;
            return true;
        }

        public void Append(Mesh other)
        {
            if (other == null) return;
            int offset = Vertices.Count;
            Vertices.AddRange(other.Vertices);
            Faces.AddRange(other.Faces.Select(f => f.Select(i => i + offset).ToArray()));
        }

        /// <summary>Index of the face holding the closest point, or -1 (also when farther than maximumDistance &gt; 0).</summary>
        public int ClosestPoint(Point3d testPoint, out Point3d pointOnMesh, out Vector3d normalAtPoint, double maximumDistance)
        {
            pointOnMesh = Point3d.Unset;
            normalAtPoint = Vector3d.Zero;
            int bestFace = -1;
            double best = double.MaxValue;
            foreach (var (face, a, b, c) in Triangles())
            {
                var q = MeshMath.ClosestOnTriangle(testPoint, a, b, c, out _, out _);
                double d = q.DistanceTo(testPoint);
                if (d < best)
                {
                    best = d; bestFace = face; pointOnMesh = q;
                    normalAtPoint = Vector3d.CrossProduct(b - a, c - a);
                    normalAtPoint.Unitize();
                }
            }
            if (bestFace >= 0 && maximumDistance > 0 && best > maximumDistance)
            {
                pointOnMesh = Point3d.Unset; normalAtPoint = Vector3d.Zero;
                return -1;
            }
            return bestFace;
        }

        /// <summary>Number of pieces not connected through shared (or coincident) vertices.</summary>
        public int DisjointMeshCount
        {
            get
            {
                if (Faces.Count == 0) return 0;
                var parent = Enumerable.Range(0, Vertices.Count).ToArray();
                int Find(int x) { while (parent[x] != x) x = parent[x] = parent[parent[x]]; return x; }
                void Union(int a, int b) { parent[Find(a)] = Find(b); }
                var byLocation = new Dictionary<Point3d, int>();
                for (int i = 0; i < Vertices.Count; i++)
                {
                    if (byLocation.TryGetValue(Vertices[i], out int j)) Union(i, j);
                    else byLocation[Vertices[i]] = i;
                }
                foreach (var f in Faces)
                    for (int k = 1; k < f.Length; k++) Union(f[0], f[k]);
                return Faces.Select(f => Find(f[0])).Distinct().Count();
            }
        }

        /// <summary>One mesh per Brep face, from the face's grid (each cell subdivided by the density).</summary>
        public static Mesh[] CreateFromBrep(Brep brep, MeshingParameters meshingParameters)
        {
            if (brep == null || brep.FaceList.Count == 0) return null;
            // Density only sets how many times each cell of the face's grid is split, from 1 at
            // density 0 to 4 at density 1 (0.5 gives 1.5, which Math.Round takes to 2, so split is
            // 3), and a null parameter set counts as 0, whereas Rhino's mesher works from angle,
            // edge-length and tolerance settings.
            int split = 1 + (int)Math.Round(Math.Max(0, Math.Min(1, meshingParameters?.Density ?? 0)) * 3);
            var result = new List<Mesh>();
            foreach (var face in brep.FaceList)
            {
                var m = new Mesh();
                int nu = (face.Nu - 1) * split + 1, nv = (face.Nv - 1) * split + 1;
                for (int j = 0; j < nv; j++)
                    for (int i = 0; i < nu; i++)
                        m.Vertices.Add(face.PointAt(face.DomainU.ParameterAt((double)i / (nu - 1)), face.DomainV.ParameterAt((double)j / (nv - 1))));
                for (int j = 0; j < nv - 1; j++)
                    for (int i = 0; i < nu - 1; i++)
                    {
                        int a = i + nu * j, b = a + 1, c = a + 1 + nu, d = a + nu;
                        // two triangles per cell, matching the face's own split (a-b-d and c-d-b)
                        m.Faces.Add(face.Reversed ? new[] { a, d, b } : new[] { a, b, d });
                        m.Faces.Add(face.Reversed ? new[] { c, b, d } : new[] { c, d, b });
                    }
                m.Faces.RemoveAll(f => (m.Vertices[f[1]] - m.Vertices[f[0]]).IsTiny || (m.Vertices[f[2]] - m.Vertices[f[0]]).IsTiny
                                       || (m.Vertices[f[2]] - m.Vertices[f[1]]).IsTiny);
                result.Add(m);
            }
            return result.ToArray();
        }

        public override bool Transform(Transform xform)
        {
            for (int i = 0; i < Vertices.Count; i++) Vertices[i] = xform.ApplyToPoint(Vertices[i]);
            return true;
        }

        internal override GeometryBase DuplicateGeometry() => DuplicateMesh();
        internal override BoundingBox GetBoundingBox() => BoundingBox.FromPoints(Vertices);

        internal override void Write(BinaryWriter writer)
        {
            writer.Write(Tag);
            writer.Write(Vertices.Count);
            foreach (var v in Vertices) WritePoint(writer, v);
            writer.Write(Faces.Count);
            foreach (var f in Faces)
            {
                writer.Write(f.Length);
                foreach (var i in f) writer.Write(i);
            }
        }

        internal static Mesh ReadMesh(BinaryReader reader)
        {
            var m = new Mesh();
            int nv = reader.ReadInt32();
            for (int i = 0; i < nv; i++) m.Vertices.Add(ReadPoint(reader));
            int nf = reader.ReadInt32();
            for (int k = 0; k < nf; k++)
            {
                var f = new int[reader.ReadInt32()];
                for (int i = 0; i < f.Length; i++) f[i] = reader.ReadInt32();
                m.Faces.Add(f);
            }
            return m;
        }
    }

    /// <summary>How finely to mesh a Brep; 0 = coarse, 1 = dense.</summary>
    public class MeshingParameters
    {
        internal double Density;

        public MeshingParameters(double density) { Density = density; }
    }

    /// <summary>Area and centroid of a mesh.</summary>
    public class AreaMassProperties : Runtime.CommonObject
    {
        /// <summary>
        /// Only the centroid is kept, and the area summed in Compute is dropped, whereas Rhino's
        /// AreaMassProperties also exposes Area and error estimates.
        /// </summary>
        private readonly Point3d centroid;

        private AreaMassProperties(Point3d centroid) { this.centroid = centroid; }

        public Point3d Centroid => centroid;

        /// <summary>Area-weighted centroid of the mesh triangles; null for a mesh without area.</summary>
        public static AreaMassProperties Compute(Mesh mesh)
        {
            if (mesh == null) return null;
            double area = 0, x = 0, y = 0, z = 0;
            foreach (var (_, a, b, c) in mesh.Triangles())
            {
                double t = 0.5 * Vector3d.CrossProduct(b - a, c - a).Length;
                area += t;
                x += t * (a.X + b.X + c.X) / 3; y += t * (a.Y + b.Y + c.Y) / 3; z += t * (a.Z + b.Z + c.Z) / 3;
            }
            return area > 0 ? new AreaMassProperties(new Point3d(x / area, y / area, z / area)) : null;
        }
    }

    /// <summary>Shared triangle helpers.</summary>
    internal static class MeshMath
    {
        /// <summary>Closest point on triangle abc; (s, t) are its coordinates along ab and ac.</summary>
        internal static Point3d ClosestOnTriangle(Point3d p, Point3d a, Point3d b, Point3d c, out double s, out double t)
        {
            var ab = b - a; var ac = c - a; var ap = p - a;
            double d1 = Vector3d.Multiply(ab, ap), d2 = Vector3d.Multiply(ac, ap);
            if (d1 <= 0 && d2 <= 0) { s = 0; t = 0; return a; }
            var bp = p - b;
            double d3 = Vector3d.Multiply(ab, bp), d4 = Vector3d.Multiply(ac, bp);
            if (d3 >= 0 && d4 <= d3) { s = 1; t = 0; return b; }
            double vc = d1 * d4 - d3 * d2;
            if (vc <= 0 && d1 >= 0 && d3 <= 0)
            {
                double f = d1 - d3 != 0 ? d1 / (d1 - d3) : 0;
                s = f; t = 0; return Point3d.Add(a, ab * f);
            }
            var cp = p - c;
            double d5 = Vector3d.Multiply(ab, cp), d6 = Vector3d.Multiply(ac, cp);
            if (d6 >= 0 && d5 <= d6) { s = 0; t = 1; return c; }
            double vb = d5 * d2 - d1 * d6;
            if (vb <= 0 && d2 >= 0 && d6 <= 0)
            {
                double f = d2 - d6 != 0 ? d2 / (d2 - d6) : 0;
                s = 0; t = f; return Point3d.Add(a, ac * f);
            }
            double va = d3 * d6 - d5 * d4;
            if (va <= 0 && (d4 - d3) >= 0 && (d5 - d6) >= 0)
            {
                double f = (d4 - d3) + (d5 - d6) != 0 ? (d4 - d3) / ((d4 - d3) + (d5 - d6)) : 0;
                s = 1 - f; t = f; return Point3d.Add(b, (c - b) * f);
            }
            double denom = va + vb + vc;
            if (denom == 0) { s = 0; t = 0; return a; }
            s = vb / denom; t = vc / denom;
            return Point3d.Add(a, Vector3d.Add(ab * s, ac * t));
        }
    }
}
