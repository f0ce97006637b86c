// Stand-in for Rhino's RhinoCommon (the host's API), written from the plug-in's calls:
// the document objects (Rhino.DocObjects) — RhinoObject, ObjRef, ObjectAttributes and their enums.
using System;
using System.Drawing;
using Rhino.Geometry;

namespace Rhino.DocObjects
{
    /// <summary>Kinds of geometry, used as a pick filter and as GeometryBase.ObjectType (flag values are the stand-in's own).</summary>
    [Flags]
    public enum ObjectType
    {
        None = 0,
        Point = 1,
        PointSet = 2,
        Curve = 4,
        Surface = 8,
        Brep = 16,
        Mesh = 32,
        Extrusion = 64,
        MeshEdge = 128,
        EdgeFilter = 256,
        PolysrfFilter = 512,
        PolyedgeFilter = 1024,
        AnyObject = -1,
    }

    public enum ObjectColorSource
    {
        ColorFromLayer = 0,
        ColorFromObject = 1,
    }

    public enum TextHorizontalAlignment
    {
        Center = 1,
    }

    public class ObjectAttributes
    {
        public Color ObjectColor { get; set; } = Color.Black;
        public ObjectColorSource ColorSource { get; set; } = ObjectColorSource.ColorFromLayer;

        /// <summary>The object's colour, or the colour of the stand-in's single (black) layer.</summary>
        public Color DrawColor(RhinoDoc document)
        {
            return ColorSource == ObjectColorSource.ColorFromObject ? ObjectColor : Color.Black;
        }
    }

    /// <summary>An object in a document's object table: an id, its geometry and its attributes.</summary>
    public class RhinoObject
    {
        private bool highlighted;

        internal RhinoObject(GeometryBase geometry, ObjectAttributes attributes)
        {
            Id = Guid.NewGuid();
            Geometry = geometry;
            Attributes = attributes ?? new ObjectAttributes();
        }

        public Guid Id { get; }
        public ObjectAttributes Attributes { get; }
        public string Name { get; internal set; } = string.Empty;

        internal GeometryBase Geometry { get; set; }
        internal bool IsHidden { get; set; }
        internal bool IsLocked { get; set; }

        public bool Highlight(bool enable)
        {
            highlighted = enable;
            return true;
        }

        /// <summary>0 when not highlighted, 1 when the whole object is.</summary>
        public int IsHighlighted(bool checkSubObjects)
        {
            return highlighted ? 1 : 0;
        }
    }

    /// <summary>A reference to an object of the active document, found by its id.</summary>
    public class ObjRef
    {
        public ObjRef(Guid id)
        {
            ObjectId = id;
        }

        public Guid ObjectId { get; }

        public RhinoObject Object()
        {
            return RhinoDoc.ActiveDoc.Objects.FindId(ObjectId);
        }

        public Rhino.Geometry.Brep Brep()
        {
            return Object()?.Geometry as Rhino.Geometry.Brep;
        }

        public Rhino.Geometry.Curve Curve()
        {
            return Object()?.Geometry as Rhino.Geometry.Curve;
        }

        public Rhino.Geometry.Mesh Mesh()
        {
            return Object()?.Geometry as Rhino.Geometry.Mesh;
        }
    }

    /// <summary>Raised for an object of the table (UndeleteRhinoObject).</summary>
    public class RhinoObjectEventArgs : EventArgs
    {
        internal RhinoObjectEventArgs(Guid objectId)
        {
            ObjectId = objectId;
        }

        public Guid ObjectId { get; }
    }

    /// <summary>Raised by ObjectTable.Transform before the objects are moved.</summary>
    public class RhinoTransformObjectsEventArgs : EventArgs
    {
        internal RhinoTransformObjectsEventArgs(RhinoObject[] objects, Transform transform)
        {
            Objects = objects;
            Transform = transform;
        }

        public RhinoObject[] Objects { get; }
        public Transform Transform { get; }
    }
}
