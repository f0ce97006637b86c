/*
 * Shows the settings preview for an external axis; the conduit is enabled as soon as it is built.
 * For a rotary axis it draws, from the motion plane origin, the zero direction, that direction
 * turned by the bias angle, and the starting position, each as a 200-unit arrow with rounded angle
 * labels. For a linear track it draws the IK range as a double arrow, with perpendicular tick
 * lines at the range limits and at the current and starting positions. The axis is read again on
 * every redraw, so edits in the settings show at the next refresh.
 */
using System;
using System.Drawing;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace TalveLix
{
    public class ExternalAxisSettingsDisplayConduit : DisplayConduit
    {
        /// <summary>
        /// The same axis object the caller holds; changes to its fields show at the next redraw.
        /// </summary>
        public RobotExternalAxis externalAxis;

        public ExternalAxisSettingsDisplayConduit(ref RobotExternalAxis axis)
        {
            this.externalAxis = axis;
            base.Enabled = true;
        }

        protected override void CalculateBoundingBox(CalculateBoundingBoxEventArgs e)
        {
            base.CalculateBoundingBox(e);
            // A fixed cube from -2000 to 2000 on each axis that keeps the preview inside the
            // view's depth range.
            e.IncludeBoundingBox(new Rhino.Geometry.BoundingBox(-2000.0, -2000.0, -2000.0, 2000.0, 2000.0, 2000.0));
        }

        protected override void PostDrawObjects(DrawEventArgs e)
        {
            e.Display.DepthMode = DepthMode.AlwaysInFront;
            if (this.externalAxis.ExternalAxisType != EnumClass.RobotExternalAxisType.LinearTrack)
            {
                // Two value-type copies: one is turned by the bias angle and one by the starting
                // position, leaving the axis's plane unchanged.
                Plane plane = new Plane(this.externalAxis.PositionReferencePlane);
                Plane plane2 = new Plane(this.externalAxis.PositionReferencePlane);
                Line line = new Line(this.externalAxis.PositionReferencePlane.Origin, plane.XAxis, 200.0);
                plane.Rotate(RhinoMath.ToRadians(this.externalAxis.ZeroReferenceBias), plane.ZAxis);
                // Rotating a plane about its own Z axis leaves that axis unchanged, so the Z used
                // here is still the reference plane's normal.
                plane2.Rotate(RhinoMath.ToRadians(this.externalAxis.StartingPosition), plane.ZAxis);
                Line line2 = new Line(this.externalAxis.PositionReferencePlane.Origin, plane.XAxis, 200.0);
                Line line3 = new Line(this.externalAxis.PositionReferencePlane.Origin, plane2.XAxis, 200.0);
                e.Display.DepthMode = DepthMode.AlwaysInFront;
                e.Display.DrawLineArrow(line, Color.Red, 3, 15.0);
                e.Display.DrawLineArrow(line2, Color.Red, 3, 15.0);
                e.Display.DrawLineArrow(line3, Color.Green, 3, 15.0);
                // Angles are rounded to one decimal, so 12.345 shows as 12.3. The bias label sits
                // 50 units along -X of the reference plane, opposite the arrows' base direction.
                e.Display.Draw2dText(string.Format("Bias Angle\n{0}", Math.Round(this.externalAxis.ZeroReferenceBias, 1)), Color.Red, this.externalAxis.PositionReferencePlane.PointAt(-50.0, 0.0, 0.0), true, 12);
                e.Display.Draw2dText(string.Format("Starting Position\n{0}", Math.Round(this.externalAxis.StartingPosition, 1)), Color.Green, line3.To, true, 12);
            }
            else
            {
                // On a linear track, all four positions are X distances along the motion plane,
                // offset 1000 along Y and 50 along Z so they sit beside the rail. With min 0 and
                // max 4000, the double arrow spans 4000 units.
                Point3d pt = this.externalAxis.PositionReferencePlane.PointAt(this.externalAxis.LinearIKRangeMin, 1000.0, 50.0);
                Point3d pt2 = this.externalAxis.PositionReferencePlane.PointAt(this.externalAxis.LinearIKRangeMax, 1000.0, 50.0);
                Point3d pt3 = this.externalAxis.PositionReferencePlane.PointAt(this.externalAxis.CurrentPosition, 1000.0, 50.0);
                Point3d pt4 = this.externalAxis.PositionReferencePlane.PointAt(this.externalAxis.StartingPosition, 1000.0, 50.0);
                e.Display.DrawPoint(pt);
                e.Display.DrawPoint(pt2);
                e.Display.DrawPoint(pt3);
                e.Display.DrawPoint(pt4);
                e.Display.DrawLineArrow(new Line(pt, pt2), Color.Red, 3, 50.0);
                e.Display.DrawLineArrow(new Line(pt2, pt), Color.Red, 3, 50.0);
                // Each tick runs 300 units each way along the plane's Y axis, 600 in total: red
                // for the IK limits, blue for the current position and green for the starting
                // position.
                e.Display.DrawLine(new Line(pt, this.externalAxis.PositionReferencePlane.YAxis, 300.0), Color.Red, 3);
                e.Display.DrawLine(new Line(pt2, this.externalAxis.PositionReferencePlane.YAxis, 300.0), Color.Red, 3);
                e.Display.DrawLine(new Line(pt, this.externalAxis.PositionReferencePlane.YAxis, -300.0), Color.Red, 3);
                e.Display.DrawLine(new Line(pt2, this.externalAxis.PositionReferencePlane.YAxis, -300.0), Color.Red, 3);
                e.Display.DrawLine(new Line(pt3, this.externalAxis.PositionReferencePlane.YAxis, 300.0), Color.Blue, 3);
                e.Display.DrawLine(new Line(pt3, this.externalAxis.PositionReferencePlane.YAxis, -300.0), Color.Blue, 3);
                e.Display.DrawLine(new Line(pt4, this.externalAxis.PositionReferencePlane.YAxis, 300.0), Color.Green, 3);
                e.Display.DrawLine(new Line(pt4, this.externalAxis.PositionReferencePlane.YAxis, -300.0), Color.Green, 3);
                // The labels use the same X positions raised to Z 100, above the span arrow.
                pt = this.externalAxis.PositionReferencePlane.PointAt(this.externalAxis.LinearIKRangeMin, 1000.0, 100.0);
                pt2 = this.externalAxis.PositionReferencePlane.PointAt(this.externalAxis.LinearIKRangeMax, 1000.0, 100.0);
                e.Display.Draw2dText(string.Format("IK Range Min\n{0}", this.externalAxis.LinearIKRangeMin), Color.Red, pt, true, 12);
                e.Display.Draw2dText(string.Format("IK Range Max\n{0}", this.externalAxis.LinearIKRangeMax), Color.Red, pt2, true, 12);
                e.Display.Draw2dText(string.Format("Starting Position\n{0}", this.externalAxis.StartingPosition), Color.Green, pt4, true, 12);
            }
            e.Display.DepthMode = DepthMode.Neutral;
        }

        /// <summary>
        /// Draws p as a labelled construction plane with its Z axis and no grid. p is a copy, so
        /// moving its origin to (-100, -50) only offsets the red label.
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
    }
}
