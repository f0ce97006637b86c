// Stand-in for Rhino's RhinoCommon (the host's API), written from the plug-in's calls:
// the document's tables (Rhino.DocObjects.Tables) — the objects it holds and its views.
using System;
using System.Collections.Generic;
using Rhino.Display;
using Rhino.Geometry;

namespace Rhino.DocObjects.Tables
{
    /// <summary>The objects of a document, by id, in the order they were added.</summary>
    public class ObjectTable
    {
        private readonly RhinoDoc doc;
        private readonly Dictionary<Guid, RhinoObject> objects = new Dictionary<Guid, RhinoObject>();

        internal ObjectTable(RhinoDoc doc)
        {
            this.doc = doc;
        }

        public Guid AddBrep(Brep brep)
        {
            return Add(brep, null);
        }

        public Guid AddMesh(Mesh mesh, ObjectAttributes attributes)
        {
            return Add(mesh, attributes);
        }

        public RhinoObject FindId(Guid id)
        {
            lock (objects)
                return objects.TryGetValue(id, out RhinoObject obj) ? obj : null;
        }

        /// <summary>
        /// Raises RhinoDoc.BeforeTransformObjects, then transforms the object in place (it keeps its id).
        /// Keeping the original (a transformed copy) is not part of the stand-in: it returns Guid.Empty.
        /// </summary>
        public Guid Transform(Guid objectId, Transform xform, bool deleteOriginal)
        {
            RhinoObject obj = FindId(objectId);
            if (obj == null || obj.Geometry == null || !deleteOriginal)
                return Guid.Empty;
            doc.OnBeforeTransformObjects(new RhinoTransformObjectsEventArgs(new[] { obj }, xform));
            return obj.Geometry.Transform(xform) ? obj.Id : Guid.Empty;
        }

        /// <summary>Removes the object; hidden or locked objects are not deleted.</summary>
        public bool Delete(Guid objectId, bool quiet)
        {
            lock (objects)
            {
                if (!objects.TryGetValue(objectId, out RhinoObject obj) || obj.IsHidden || obj.IsLocked)
                    return false;
                return objects.Remove(objectId);
            }
        }

        public bool Hide(Guid objectId, bool ignoreLayerMode)
        {
            return Change(objectId, o => o.IsHidden = true);
        }

        public bool Show(Guid objectId, bool ignoreLayerMode)
        {
            return Change(objectId, o => o.IsHidden = false);
        }

        public bool Lock(Guid objectId, bool ignoreLayerMode)
        {
            return Change(objectId, o => o.IsLocked = true);
        }

        public bool Lock(ObjRef objref, bool ignoreLayerMode)
        {
            return objref != null && Lock(objref.ObjectId, ignoreLayerMode);
        }

        public bool Unlock(Guid objectId, bool ignoreLayerMode)
        {
            return Change(objectId, o => o.IsLocked = false);
        }

        internal Guid Add(GeometryBase geometry, ObjectAttributes attributes)
        {
            if (geometry == null)
                return Guid.Empty;
            var obj = new RhinoObject(geometry, attributes);
            lock (objects)
                objects.Add(obj.Id, obj);
            return obj.Id;
        }

        private bool Change(Guid objectId, Action<RhinoObject> change)
        {
            RhinoObject obj = FindId(objectId);
            if (obj == null)
                return false;
            change(obj);
            return true;
        }
    }

    /// <summary>The document's four standard views; Perspective is the active one.</summary>
    public class ViewTable
    {
        private readonly RhinoView[] views;

        internal ViewTable()
        {
            views = new[] { new RhinoView("Top"), new RhinoView("Front"), new RhinoView("Right"), new RhinoView("Perspective") };
            ActiveView = views[3];
        }

        public RhinoView ActiveView { get; }
        public bool RedrawEnabled { get; set; } = true;

        public RhinoView Find(string mainViewportName, bool compareCase)
        {
            StringComparison comparison = compareCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            return Array.Find(views, v => string.Equals(v.ActiveViewport.Name, mainViewportName, comparison));
        }

        /// <summary>Draws the active view: the enabled display conduits are called with a pipeline that draws nothing.</summary>
        public void Redraw()
        {
            if (RedrawEnabled)
                DisplayConduit.DrawView(ActiveView);
        }
    }
}
