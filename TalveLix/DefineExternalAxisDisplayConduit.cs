/*
 * Draws a preview of an external robot axis while it is being defined. It shades the axis's base
 * meshes in crimson and its rail meshes in green, and draws its reference planes as labelled
 * construction planes. A rotary axis gets bias arrows; a linear track gets IK range markers
 * instead. The constructor only stores the axis and leaves the conduit disabled, so nothing
 * appears until the caller enables it. The axis is read again on every redraw, so edits to it show
 * at the next viewport refresh.
 */
using System.Drawing;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace TalveLix
{
    public class DefineExternalAxisDisplayConduit : DisplayConduit
    {
        /// <summary>
        /// The parameter is passed by ref, but only the object it points to is kept, so later
        /// reassigning the caller's variable does not change what this conduit draws.
        /// </summary>
        public DefineExternalAxisDisplayConduit(ref RobotExternalAxis linearRail)
        {
            this.parent = linearRail;
            // A fixed 4000 x 4000 x 1000 region centred on the world origin, in model units, used
            // only to widen the view's bounding box.
            this.box = new Box(Plane.WorldXY, new Interval(-2000.0, 2000.0), new Interval(-2000.0, 2000.0), new Interval(-500.0, 500.0));
            base.Enabled = false;
        }

        /// <summary>
        /// Reports the fixed box rather than the extents of the meshes and planes, so the
        /// viewport's depth range always covers that region wherever the axis geometry actually
        /// lies.
        /// </summary>
        protected override void CalculateBoundingBox(CalculateBoundingBoxEventArgs e)
        {
            e.IncludeBoundingBox(this.box.BoundingBox);
        }

        protected override void PostDrawObjects(DrawEventArgs e)
        {
            foreach (Mesh mesh in this.parent.BaseGeometries)
            {
                e.Display.DrawMeshShaded(mesh, new DisplayMaterial
                {
                    Diffuse = Color.Crimson
                });
            }
            foreach (Mesh mesh2 in this.parent.RailGeometries)
            {
                e.Display.DrawMeshShaded(mesh2, new DisplayMaterial
                {
                    Diffuse = Color.Green
                });
            }
            this.DrawPlane(this.parent.AxisOriginPlane, "Locating Plane", e);
            // The robot base plane is only meaningful for, and only drawn for, a linear track.
            if (this.parent.ExternalAxisType == EnumClass.RobotExternalAxisType.LinearTrack)
            {
                this.DrawPlane(this.parent.RobotRootPlane, "Robot Base Plane", e);
            }
            this.DrawPlane(this.parent.PositionReferencePlane, "Motion Plane", e);
            // For any type other than a linear track, two 200-unit arrows start at the motion
            // plane origin: one along its X axis and one along X turned by ZeroReferenceBias
            // degrees about Z. For example, a bias of 90 gives two arrows at right angles.
            if (this.parent.ExternalAxisType != EnumClass.RobotExternalAxisType.LinearTrack)
            {
                // Plane is a value type, so this copy can be rotated without moving the axis's own
                // reference plane.
                Plane plane = new Plane(this.parent.PositionReferencePlane);
                Line line = new Line(this.parent.PositionReferencePlane.Origin, plane.XAxis, 200.0);
                plane.Rotate(RhinoMath.ToRadians(this.parent.ZeroReferenceBias), plane.ZAxis);
                Line line2 = new Line(this.parent.PositionReferencePlane.Origin, plane.XAxis, 200.0);
                // Drawn in front of everything so the meshes cannot hide the arrows; the mode is
                // reset to Neutral afterwards because it stays set on the pipeline for later
                // draws.
                e.Display.DepthMode = DepthMode.AlwaysInFront;
                e.Display.DrawLineArrow(line, Color.Black, 3, 15.0);
                e.Display.DrawLineArrow(line2, Color.Black, 3, 15.0);
                e.Display.DepthMode = DepthMode.Neutral;
                return;
            }
            // For a linear track, the IK limits are positions along the motion plane's X axis,
            // offset 200 along Y and 50 along Z. Two opposite arrows between them form a
            // double-headed span; with min -500 and max 3000 the span is 3500 long.
            Point3d point3d = this.parent.PositionReferencePlane.PointAt(this.parent.LinearIKRangeMin, 200.0, 50.0);
            Point3d point3d2 = this.parent.PositionReferencePlane.PointAt(this.parent.LinearIKRangeMax, 200.0, 50.0);
            e.Display.DepthMode = DepthMode.AlwaysInFront;
            e.Display.DrawPoint(point3d);
            e.Display.DrawPoint(point3d2);
            e.Display.DrawLineArrow(new Line(point3d, point3d2), Color.Black, 3, 50.0);
            e.Display.DrawLineArrow(new Line(point3d2, point3d), Color.Black, 3, 50.0);
            // The labels use the same X positions raised to Z 100, so they sit above the span
            // arrow.
            point3d = this.parent.PositionReferencePlane.PointAt(this.parent.LinearIKRangeMin, 200.0, 100.0);
            point3d2 = this.parent.PositionReferencePlane.PointAt(this.parent.LinearIKRangeMax, 200.0, 100.0);
            e.Display.Draw2dText(string.Format("IK Range Min\n{0}", this.parent.LinearIKRangeMin), Color.Black, point3d, true, 12);
            e.Display.Draw2dText(string.Format("IK Range Max\n{0}", this.parent.LinearIKRangeMax), Color.Black, point3d2, true, 12);
            e.Display.DepthMode = DepthMode.Neutral;
        }

        /// <summary>
        /// p arrives as a copy, so moving its origin to (-100, -50) in its own coordinates only
        /// shifts the red label away from the drawn plane and leaves the caller's plane untouched.
        /// </summary>
        private void DrawPlane(Plane p, string message, DrawEventArgs e)
        {
            ConstructionPlane workingPlane = new ConstructionPlane
            {
                Plane = p,
                Name = message,
                ShowZAxis = true,
                ShowGrid = false
            };
            e.Display.DepthMode = DepthMode.AlwaysInFront;
            e.Display.DrawConstructionPlane(workingPlane);
            p.Origin = p.PointAt(-100.0, -50.0);
            new Text3d(message, p, 16.0);
            e.Display.Draw2dText(message, Color.Red, p.Origin, false, 12);
            e.Display.DepthMode = DepthMode.Neutral;
        }

        private readonly RobotExternalAxis parent;

        private Box box;
    }
}
