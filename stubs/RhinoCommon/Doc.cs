// Stand-in for Rhino's RhinoCommon (the host's API), written from the plug-in's calls:
// the document (RhinoDoc) with its object and view tables, units, tolerance and static events.
using System;
using System.Runtime.CompilerServices;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;

// The tests may look at the stand-in's internal state (hidden/locked objects, open panels).
[assembly: InternalsVisibleTo("AddPath.Tests")]

namespace Rhino
{
    public class DocumentEventArgs : EventArgs
    {
    }

    public class DocumentOpenEventArgs : DocumentEventArgs
    {
    }

    /// <summary>An in-memory document. There is one, ActiveDoc, made on first use.</summary>
    public class RhinoDoc
    {
        private RhinoDoc()
        {
            Objects = new ObjectTable(this);
            Views = new ViewTable();
        }

        public static RhinoDoc ActiveDoc { get; } = new RhinoDoc();

        // Nothing in the stand-in opens, closes or undeletes, so these four are never raised.
#pragma warning disable CS0067
        public static event EventHandler<DocumentEventArgs> CloseDocument;
        public static event EventHandler<DocumentOpenEventArgs> EndOpenDocument;
        public static event EventHandler<DocumentOpenEventArgs> EndOpenDocumentInitialViewUpdate;
        public static event EventHandler<RhinoObjectEventArgs> UndeleteRhinoObject;
#pragma warning restore CS0067
        public static event EventHandler<RhinoTransformObjectsEventArgs> BeforeTransformObjects;

        public ObjectTable Objects { get; }
        public ViewTable Views { get; }
        public double ModelAbsoluteTolerance { get; set; } = 0.01;
        public UnitSystem ModelUnitSystem { get; private set; } = UnitSystem.Millimeters;

        /// <summary>Sets the model units (the stand-in does not rescale the objects).</summary>
        public void AdjustModelUnitSystem(UnitSystem newUnitSystem, bool scale)
        {
            ModelUnitSystem = newUnitSystem;
        }

        internal void OnBeforeTransformObjects(RhinoTransformObjectsEventArgs e)
        {
            BeforeTransformObjects?.Invoke(this, e);
        }
    }
}
