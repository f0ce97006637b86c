// Stand-in for Rhino's RhinoCommon, written from the plug-in's calls (own code, not McNeel's).
using System;

namespace Rhino.Geometry
{
    /// <summary>A 4x4 homogeneous transformation acting on column vectors: p' = M p.</summary>
    [System.Serializable]
    public struct Transform
    {
        // Row-major entries; a default Transform is all zeros, as in Rhino.
        private double m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33;

        /// <summary>
        /// Element access is internal here, whereas Rhino's Transform offers a public
        /// row-and-column indexer and M00 to M33 properties.
        /// </summary>
        internal double this[int row, int col]
        {
            get
            {
                switch (row * 4 + col)
                {
                    case 0: return m00; case 1: return m01; case 2: return m02; case 3: return m03;
                    case 4: return m10; case 5: return m11; case 6: return m12; case 7: return m13;
                    case 8: return m20; case 9: return m21; case 10: return m22; case 11: return m23;
                    case 12: return m30; case 13: return m31; case 14: return m32; case 15: return m33;
                    default: throw new IndexOutOfRangeException();
                }
            }
            set
            {
                switch (row * 4 + col)
                {
                    case 0: m00 = value; break; case 1: m01 = value; break; case 2: m02 = value; break; case 3: m03 = value; break;
                    case 4: m10 = value; break; case 5: m11 = value; break; case 6: m12 = value; break; case 7: m13 = value; break;
                    case 8: m20 = value; break; case 9: m21 = value; break; case 10: m22 = value; break; case 11: m23 = value; break;
                    case 12: m30 = value; break; case 13: m31 = value; break; case 14: m32 = value; break; case 15: m33 = value; break;
                    default: throw new IndexOutOfRangeException();
                }
            }
        }

        public static Transform Identity
        {
            get
            {
                var t = new Transform();
                t.m00 = t.m11 = t.m22 = t.m33 = 1.0;
                return t;
            }
        }

        public static Transform Translation(Vector3d motion) => Translation(motion.X, motion.Y, motion.Z);

        public static Transform Translation(double dx, double dy, double dz)
        {
            var t = Identity;
            t.m03 = dx; t.m13 = dy; t.m23 = dz;
            return t;
        }

        /// <summary>Counter-clockwise rotation about the world Z axis through a centre.</summary>
        public static Transform Rotation(double angleRadians, Point3d rotationCenter)
            => Rotation(angleRadians, Vector3d.ZAxis, rotationCenter);

        /// <summary>Counter-clockwise rotation (right-hand rule) about an axis through a centre.</summary>
        public static Transform Rotation(double angleRadians, Vector3d rotationAxis, Point3d rotationCenter)
        {
            var a = rotationAxis;
            if (!a.Unitize()) return Identity;
            double c = Math.Cos(angleRadians), s = Math.Sin(angleRadians), k = 1 - c;
            double x = a.X, y = a.Y, z = a.Z;
            var r = Identity;
            r.m00 = c + x * x * k; r.m01 = x * y * k - z * s; r.m02 = x * z * k + y * s;
            r.m10 = y * x * k + z * s; r.m11 = c + y * y * k; r.m12 = y * z * k - x * s;
            r.m20 = z * x * k - y * s; r.m21 = z * y * k + x * s; r.m22 = c + z * z * k;
            // p' = R (p - c) + c
            double cx = rotationCenter.X, cy = rotationCenter.Y, cz = rotationCenter.Z;
            r.m03 = cx - (r.m00 * cx + r.m01 * cy + r.m02 * cz);
            r.m13 = cy - (r.m10 * cx + r.m11 * cy + r.m12 * cz);
            r.m23 = cz - (r.m20 * cx + r.m21 * cy + r.m22 * cz);
            return r;
        }

        /// <summary>Rotation through the smallest angle that turns startDirection onto endDirection.</summary>
        public static Transform Rotation(Vector3d startDirection, Vector3d endDirection, Point3d rotationCenter)
        {
            var a = startDirection; var b = endDirection;
            if (!a.Unitize() || !b.Unitize()) return Identity;
            double angle = Vector3d.VectorAngle(a, b);
            var axis = Vector3d.CrossProduct(a, b);
            if (axis.Length <= 1e-12)
            {
                if (Vector3d.Multiply(a, b) > 0) return Identity;
                axis.PerpendicularTo(a);        // opposite directions: half turn about any perpendicular
                angle = Math.PI;
            }
            return Rotation(angle, axis, rotationCenter);
        }

        /// <summary>Maps plane0's frame onto plane1's: plane0.PointAt(u,v,w) goes to plane1.PointAt(u,v,w).</summary>
        public static Transform PlaneToPlane(Plane plane0, Plane plane1)
        {
            // M = T(o1) * [X1 Y1 Z1] * [X0 Y0 Z0]^T * T(-o0)
            var toLocal = Identity;
            var x0 = plane0.XAxis; var y0 = plane0.YAxis; var z0 = plane0.ZAxis;
            toLocal.m00 = x0.X; toLocal.m01 = x0.Y; toLocal.m02 = x0.Z;
            toLocal.m10 = y0.X; toLocal.m11 = y0.Y; toLocal.m12 = y0.Z;
            toLocal.m20 = z0.X; toLocal.m21 = z0.Y; toLocal.m22 = z0.Z;
            var fromLocal = Identity;
            var x1 = plane1.XAxis; var y1 = plane1.YAxis; var z1 = plane1.ZAxis;
            fromLocal.m00 = x1.X; fromLocal.m01 = y1.X; fromLocal.m02 = z1.X;
            fromLocal.m10 = x1.Y; fromLocal.m11 = y1.Y; fromLocal.m12 = z1.Y;
            fromLocal.m20 = x1.Z; fromLocal.m21 = y1.Z; fromLocal.m22 = z1.Z;
            var o0 = plane0.Origin; var o1 = plane1.Origin;
            return Translation(o1.X, o1.Y, o1.Z) * fromLocal * toLocal * Translation(-o0.X, -o0.Y, -o0.Z);
        }

        /// <summary>Product: (a * b) applied to p equals a applied to (b applied to p).</summary>
        public static Transform operator *(Transform a, Transform b)
        {
            var r = new Transform();
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                {
                    double sum = 0;
                    for (int k = 0; k < 4; k++) sum += a[i, k] * b[k, j];
                    r[i, j] = sum;
                }
            return r;
        }

        /// <summary>
        /// Rhino applies a transform to a point through the public Transform * Point3d operator,
        /// which this stub lacks, so only code inside the stub assembly can transform a point
        /// directly.
        /// </summary>
        internal Point3d ApplyToPoint(Point3d p)
        {
            double x = p.X, y = p.Y, z = p.Z;
            double w = m30 * x + m31 * y + m32 * z + m33;
            if (w == 0) w = 1;
            return new Point3d((m00 * x + m01 * y + m02 * z + m03) / w,
                               (m10 * x + m11 * y + m12 * z + m13) / w,
                               (m20 * x + m21 * y + m22 * z + m23) / w);
        }

        internal Vector3d ApplyToVector(Vector3d v)
            => new Vector3d(m00 * v.X + m01 * v.Y + m02 * v.Z,
                            m10 * v.X + m11 * v.Y + m12 * v.Z,
                            m20 * v.X + m21 * v.Y + m22 * v.Z);
    }
}
