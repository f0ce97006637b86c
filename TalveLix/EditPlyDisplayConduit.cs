/*
 * Draws the viewport overlays for the ply editing window. On the Adjust Frames tab it marks the
 * current frame of the active pass, and on the toolpath division tab it draws triads for every
 * pass that is not suppressed. A custom home position plane and the ply's reference curve are
 * drawn whenever they are set. All drawing runs inside one try block, and any exception turns the
 * conduit off, so a failing draw stops instead of repeating on every redraw until the conduit is
 * enabled again.
 */
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.UI;
using System;
using System.Linq;

namespace TalveLix
{
    public class EditPlyDisplayConduit : Rhino.Display.DisplayConduit
    {
        private readonly MorePlyOptions plyOptionsWindow;

        /// <summary>
        /// Unlike the other conduits, the options window is taken by plain value; only the
        /// reference is stored.
        /// </summary>
        public EditPlyDisplayConduit(MorePlyOptions options)
        {
            this.plyOptionsWindow = options;
        }

        protected override void CalculateBoundingBox(CalculateBoundingBoxEventArgs e)
        {
            base.CalculateBoundingBox(e);
            // A fixed cube from -2000 to 2000 on each axis, so the depth range covers that region
            // wherever the ply geometry lies.
            e.IncludeBoundingBox(new Rhino.Geometry.BoundingBox(-2000.0, -2000.0, -2000.0, 2000.0, 2000.0, 2000.0));
        }

        protected override void DrawForeground(DrawEventArgs e)
        {
            try
            {
                base.DrawForeground(e);
                // The && chain short-circuits, so activePassNum is checked to be non-negative
                // before ElementAt uses it. The frame count is checked before
                // RobotFrameNumber.Value is used as a zero-based index into that pass's frames.
                if (this.plyOptionsWindow.ParentLayer.ParentLayup.IsValid && this.plyOptionsWindow.ParentLayer.IsValid && this.plyOptionsWindow.AdjustFramesTab.IsSelected && this.plyOptionsWindow.activePassNum >= 0 && this.plyOptionsWindow.ParentLayer.PassList.ElementAt(this.plyOptionsWindow.activePassNum).RobotFramesList.Count > 0)
                {
                    Frame frame = this.plyOptionsWindow.ParentLayer.PassList.ElementAt(this.plyOptionsWindow.activePassNum).RobotFramesList[(int)this.plyOptionsWindow.RobotFrameNumber.Value];
                    e.Display.DrawPoint(frame.CPlane.Plane.Origin);
                    e.Display.DrawLine(new Line(frame.CPlane.Plane.Origin, frame.CPlane.Plane.XAxis, 60.0), System.Drawing.Color.DarkRed, 3);
                    e.Display.DrawLine(new Line(frame.CPlane.Plane.Origin, frame.CPlane.Plane.YAxis, 60.0), System.Drawing.Color.DarkGreen, 3);
                    e.Display.DrawLine(new Line(frame.CPlane.Plane.Origin, frame.CPlane.Plane.ZAxis, 60.0), System.Drawing.Color.DarkBlue, 3);
                    string text = string.Format("Frame {0}\n{1}", frame.FrameNumber + 1, frame.FrameType);
                    // The label is placed 50 units back along the frame's Z axis, below the
                    // 60-unit triad.
                    e.Display.Draw2dText(text, System.Drawing.Color.Red, frame.CPlane.Plane.PointAt(0.0, 0.0, -50.0), false, 12, Fonts.NormalFont.Name);
                }
                if (this.plyOptionsWindow.ToolPathDivisionTab.IsSelected)
                {
                    Layer parentLayer = this.plyOptionsWindow.ParentLayer;
                    // Triads are drawn here only while the layer's own ShowFrames flag is off.
                    if (parentLayer.IsValid && !parentLayer.Visualization.ShowFrames)
                    {
                        // Suppressed passes are left out of the triad display.
                        foreach (Pass pass in from p in parentLayer.PassList
                                              where !p.SupressPass
                                              select p)
                        {
                            foreach (Frame frame2 in pass.RobotFramesList)
                            {
                                e.Display.DrawPoint(frame2.CPlane.Plane.Origin, PointStyle.X, 2, System.Drawing.Color.White);
                                e.Display.DrawLine(new Line(frame2.CPlane.Plane.Origin, frame2.CPlane.Plane.XAxis, 15.0), System.Drawing.Color.DarkRed, 2);
                                e.Display.DrawLine(new Line(frame2.CPlane.Plane.Origin, frame2.CPlane.Plane.YAxis, 15.0), System.Drawing.Color.DarkGreen, 2);
                                e.Display.DrawLine(new Line(frame2.CPlane.Plane.Origin, frame2.CPlane.Plane.ZAxis, 15.0), System.Drawing.Color.DarkBlue, 2);
                            }
                        }
                    }
                }
                // The home plane is drawn only when it is set, geometrically valid, and the layer
                // opts to use a custom home position.
                if (this.plyOptionsWindow.ParentLayer.HomePosition != Plane.Unset && this.plyOptionsWindow.ParentLayer.HomePosition.IsValid && this.plyOptionsWindow.ParentLayer.UseCustomHomePosition)
                {
                    ConstructionPlane workingPlane = new ConstructionPlane
                    {
                        Plane = this.plyOptionsWindow.ParentLayer.HomePosition,
                        GridLineCount = 15,
                        GridSpacing = 5.0,
                        ShowAxes = true,
                        ShowGrid = true,
                        GridXColor = System.Drawing.Color.DarkRed,
                        GridYColor = System.Drawing.Color.DarkGreen,
                        GridZColor = System.Drawing.Color.DarkBlue,
                        Name = "Home Position"
                    };
                    // The initial Name is replaced with one that includes the one-based ply
                    // number; LayerNumber 0 reads "Ply 1".
                    workingPlane.Name = string.Format("Home Position\nPly {0}", this.plyOptionsWindow.ParentLayer.LayerNumber + 1);
                    e.Display.DrawConstructionPlane(workingPlane);
                    e.Display.DrawPoint(workingPlane.Plane.Origin);
                    Plane plane = workingPlane.Plane;
                    // Plane is a value type, so moving this copy's origin 14 units along -Y only
                    // moves the label, not the layer's home position.
                    plane.Origin = workingPlane.Plane.PointAt(0.0, -14.0, 0.0);
                    e.Display.Draw2dText(workingPlane.Name, System.Drawing.Color.Red, plane.Origin, false, 12, Fonts.NormalFont.Name);
                }
                if (this.plyOptionsWindow.ParentLayer.ReferenceCurve != null)
                {
                    e.Display.DrawCurve(this.plyOptionsWindow.ParentLayer.ReferenceCurve, System.Drawing.Color.Red, 3);
                    // The label is anchored at half the curve's length; a 300-unit curve puts it
                    // 150 units from the start.
                    Point3d point3d = this.plyOptionsWindow.ParentLayer.ReferenceCurve.PointAtLength(this.plyOptionsWindow.ParentLayer.ReferenceCurve.GetLength() / 2.0);
                    e.Display.Draw2dText(string.Format("Ply {0}\nReference Curve", this.plyOptionsWindow.ParentLayer.LayerNumber + 1), System.Drawing.Color.Red, point3d, true, 12, Fonts.NormalFont.Name);
                }
            }
            catch (Exception)
            {
                // Turning the conduit off inside the draw stops further overlays after any
                // failure, such as an index outside the frame list.
                base.Enabled = false;
            }
        }
    }
}
