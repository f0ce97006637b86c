// Stand-in for Rhino's RhinoCommon, written from the plug-in's calls (own code, not McNeel's).
using System;
using System.IO;
using Rhino.DocObjects;

namespace Rhino.Geometry
{
    /// <summary>Base of the geometry classes: transformable and storable.</summary>
    [System.Serializable]
    public abstract class GeometryBase : Runtime.CommonObject
    {
        public abstract ObjectType ObjectType { get; }

        /// <summary>Applies the transformation in place.</summary>
        public abstract bool Transform(Transform xform);

        internal abstract GeometryBase DuplicateGeometry();

        internal abstract BoundingBox GetBoundingBox();

        // Own storage format for ArchivableDictionary: a kind tag followed by the data.
        internal abstract void Write(BinaryWriter writer);

        internal static void WritePoint(BinaryWriter w, Point3d p) { w.Write(p.X); w.Write(p.Y); w.Write(p.Z); }
        internal static Point3d ReadPoint(BinaryReader r) => new Point3d(r.ReadDouble(), r.ReadDouble(), r.ReadDouble());

        internal static GeometryBase Read(BinaryReader reader)
        {
            byte kind = reader.ReadByte();
            switch (kind)
            {
                case Point.Tag: return new Point(ReadPoint(reader));
                case PolylineCurve.Tag:
                case NurbsCurve.Tag: return Curve.ReadCurve(reader, kind);
                case Brep.Tag: return Brep.ReadBrep(reader);
                case BrepFace.Tag: return Brep.ReadBrep(reader).Faces[0];
                case Mesh.Tag: return Mesh.ReadMesh(reader);
                default: throw new InvalidDataException("Unknown geometry kind " + kind);
            }
        }
    }

    /// <summary>A single point object.</summary>
    public class Point : GeometryBase
    {
        internal const byte Tag = 1;
        private Point3d location;

        /// <summary>
        /// Internal in this stub, while RhinoCommon's Point(Point3d) constructor is public.
        /// </summary>
        internal Point(Point3d location) { this.location = location; }

        /// <summary>
        /// Read-only in this stub; RhinoCommon's Point.Location can also be set.
        /// </summary>
        public Point3d Location => location;

        public override ObjectType ObjectType => ObjectType.Point;
        public override bool IsValid => base.IsValid && location.IsValid;

        public override bool Transform(Transform xform)
        {
            location = xform.ApplyToPoint(location);
            return true;
        }

        internal override GeometryBase DuplicateGeometry() => new Point(location);
        internal override BoundingBox GetBoundingBox() => BoundingBox.FromPoints(new[] { location });

        internal override void Write(BinaryWriter writer)
        {
            writer.Write(Tag);
            WritePoint(writer, location);
        }
    }
}
