/*
 * Draws the viewport overlays for the pass editing window, choosing what to show from which tab of
 * the options window is selected at each redraw. The Trim tab shows layup start and end markers
 * and the part of the pass curve between the two slider lengths. The toolpath division tab shows a
 * small axis triad at every robot frame. The adjust frames tab highlights the current frame and,
 * in one transformation mode, the selected frames. The approach and retract tab shows each motion
 * path segment with a direction arrowhead, plus all frames. The options object is the only shared
 * state, and its controls and pass data are read directly on every draw. The bounding box is
 * widened to the whole view frustum, so none of these overlays are depth-clipped.
 */
using System;
using System.Windows.Controls;
using Rhino.Display;
using Rhino.Geometry;

namespace TalveLix
{
    public class EditPassDisplayConduit : DisplayConduit
    {
        /// <summary>
        /// Held by reference to the live window; the tab, slider, spinner and list box values read
        /// below are whatever the user has set at the moment of drawing.
        /// </summary>
        public MorePassOptions passOptions;

        public EditPassDisplayConduit(ref MorePassOptions options)
        {
            this.passOptions = options;
        }

        /// <summary>
        /// Including the frustum's own bounding box makes the depth range span everything the view
        /// can see, so the overlays never need their own extents computed.
        /// </summary>
        protected override void CalculateBoundingBox(CalculateBoundingBoxEventArgs e)
        {
            base.CalculateBoundingBox(e);
            e.IncludeBoundingBox(e.Viewport.GetFrustumBoundingBox());
        }

        /// <summary>
        /// Each block below tests its own tab, so the overlays of different tabs are independent
        /// and are drawn in this order.
        /// </summary>
        protected override void DrawForeground(DrawEventArgs e)
        {
            base.DrawForeground(e);
            // Requires PassContour to exist, although the trimmed curve itself is taken from
            // PassCurve.
            if (this.passOptions.ParentPass.PassContour != null && this.passOptions.TrimPassTab.IsSelected)
            {
                this.DrawTrimPassVisualization(e);
            }
            // Frames are drawn here only while the pass's ShowFrames flag is off.
            if (this.passOptions.ToolpathDivisionTab.IsSelected && this.passOptions.ParentPass.ParentLayer.IsValid && !this.passOptions.ParentPass.ShowFrames)
            {
                foreach (Frame frame in this.passOptions.ParentPass.RobotFramesList)
                {
                    e.Display.DrawPoint(frame.CPlane.Plane.Origin, PointStyle.X, 2, System.Drawing.Color.White);
                    e.Display.DrawLine(new Line(frame.CPlane.Plane.Origin, frame.CPlane.Plane.XAxis, 15.0), System.Drawing.Color.DarkRed, 2);
                    e.Display.DrawLine(new Line(frame.CPlane.Plane.Origin, frame.CPlane.Plane.YAxis, 15.0), System.Drawing.Color.DarkGreen, 2);
                    e.Display.DrawLine(new Line(frame.CPlane.Plane.Origin, frame.CPlane.Plane.ZAxis, 15.0), System.Drawing.Color.DarkBlue, 2);
                }
            }
            // The Count check guards the indexed lookup in DrawCurrentFrame.
            if (this.passOptions.ParentPass.RobotFramesList.Count > 0 && this.passOptions.AdjustFramesTab.IsSelected)
            {
                this.DrawCurrentFrame(e);
                // Selection highlighting is drawn only when the transformation mode list has its
                // second entry (index 1) selected; the selected-list frames are drawn after the
                // all-frames selection, so their green lies over the red where the two overlap.
                if (this.passOptions.TransformationMode.SelectedIndex == 1)
                {
                    this.DrawSelectedAllFramesList(e);
                    this.DrawSelectedFramesList(e);
                }
            }
            if (this.passOptions.ParentPass.ParentLayer.IsValid && this.passOptions.ApproachRetractTab.IsSelected)
            {
                this.DrawPassMotionPath(e);
                this.DrawAllFrames(e);
            }
        }

        /// <summary>
        /// Draws up to seven optional path segments, each skipped when null. Each segment gets its
        /// curve in its own display colour and an arrowhead at its stored mid point, aimed along
        /// the tangent at the curve parameter closest to that point.
        /// </summary>
        private void DrawPassMotionPath(DrawEventArgs e)
        {
            Pass parentPass = this.passOptions.ParentPass;
            if (parentPass.Visualization.RunwayPath != null)
            {
                double param;
                // ClosestPoint returns the curve parameter nearest the stored mid point, and the
                // tangent there gives the arrow's direction of travel.
                parentPass.Visualization.RunwayPath.ClosestPoint(parentPass.Visualization.RunwayMidPoint, out param);
                e.Display.DrawArrowHead(parentPass.Visualization.RunwayMidPoint, parentPass.Visualization.RunwayPath.TangentAt(param), parentPass.Visualization.DisplayProperties.RunwayPathColor, (double)parentPass.Visualization.ArrowHeadSize, 22.0);
                e.Display.DrawCurve(parentPass.Visualization.RunwayPath, parentPass.Visualization.DisplayProperties.RunwayPathColor, 3);
            }
            if (parentPass.Visualization.TravelPath != null)
            {
                double param2;
                parentPass.Visualization.TravelPath.ClosestPoint(parentPass.Visualization.TravelMidPoint, out param2);
                e.Display.DrawArrowHead(parentPass.Visualization.TravelMidPoint, parentPass.Visualization.TravelPath.TangentAt(param2), parentPass.Visualization.DisplayProperties.TravelPathColor, (double)parentPass.Visualization.ArrowHeadSize, 22.0);
                e.Display.DrawCurve(parentPass.Visualization.TravelPath, parentPass.Visualization.DisplayProperties.TravelPathColor, 3);
            }
            if (parentPass.Visualization.ApproachPath != null)
            {
                double param3;
                parentPass.Visualization.ApproachPath.ClosestPoint(parentPass.Visualization.ApproachMidPoint, out param3);
                e.Display.DrawArrowHead(parentPass.Visualization.ApproachMidPoint, parentPass.Visualization.ApproachPath.TangentAt(param3), parentPass.Visualization.DisplayProperties.ApproachPathColor, (double)parentPass.Visualization.ArrowHeadSize, 22.0);
                e.Display.DrawCurve(parentPass.Visualization.ApproachPath, parentPass.Visualization.DisplayProperties.ApproachPathColor, 3);
            }
            if (parentPass.Visualization.OverTravelPath != null)
            {
                double param4;
                parentPass.Visualization.OverTravelPath.ClosestPoint(parentPass.Visualization.OverTravelMidPoint, out param4);
                e.Display.DrawArrowHead(parentPass.Visualization.OverTravelMidPoint, parentPass.Visualization.OverTravelPath.TangentAt(param4), parentPass.Visualization.DisplayProperties.OverTravelPathColor, (double)parentPass.Visualization.ArrowHeadSize, 22.0);
                e.Display.DrawCurve(parentPass.Visualization.OverTravelPath, parentPass.Visualization.DisplayProperties.OverTravelPathColor, 3);
            }
            if (parentPass.Visualization.RetractPath != null)
            {
                double param5;
                parentPass.Visualization.RetractPath.ClosestPoint(parentPass.Visualization.RetractMidPoint, out param5);
                e.Display.DrawArrowHead(parentPass.Visualization.RetractMidPoint, parentPass.Visualization.RetractPath.TangentAt(param5), parentPass.Visualization.DisplayProperties.RetractPathColor, (double)parentPass.Visualization.ArrowHeadSize, 22.0);
                e.Display.DrawCurve(parentPass.Visualization.RetractPath, parentPass.Visualization.DisplayProperties.RetractPathColor, 3);
            }
            if (parentPass.Visualization.PreCutPath != null)
            {
                double param6;
                // For the pre-cut and post-cut segments, the arrow direction comes from the pass
                // contour's tangent near the mid point, not from the segment curve itself.
                parentPass.PassContour.ClosestPoint(parentPass.Visualization.PreCutMidPoint, out param6);
                e.Display.DrawArrowHead(parentPass.Visualization.PreCutMidPoint, parentPass.PassContour.TangentAt(param6), parentPass.Visualization.DisplayProperties.PreCutPathColor, (double)parentPass.Visualization.ArrowHeadSize, 22.0);
                e.Display.DrawCurve(parentPass.Visualization.PreCutPath, parentPass.Visualization.DisplayProperties.PreCutPathColor, 3);
            }
            if (parentPass.Visualization.PostCutPath != null)
            {
                double param7;
                parentPass.PassContour.ClosestPoint(parentPass.Visualization.PostCutMidPoint, out param7);
                e.Display.DrawArrowHead(parentPass.Visualization.PostCutMidPoint, parentPass.PassContour.TangentAt(param7), parentPass.Visualization.DisplayProperties.PostCutPathColor, (double)parentPass.Visualization.ArrowHeadSize, 22.0);
                e.Display.DrawCurve(parentPass.Visualization.PostCutPath, parentPass.Visualization.DisplayProperties.PostCutPathColor, 3);
            }
            e.Display.DepthMode = DepthMode.Neutral;
        }

        /// <summary>
        /// Every frame gets a 15-unit triad with X dark red, Y dark green and Z dark blue, and the
        /// origin is drawn with the default point style.
        /// </summary>
        private void DrawAllFrames(DrawEventArgs e)
        {
            foreach (Frame frame in this.passOptions.ParentPass.RobotFramesList)
            {
                e.Display.DrawPoint(frame.CPlane.Plane.Origin);
                e.Display.DrawLine(new Line(frame.CPlane.Plane.Origin, frame.CPlane.Plane.XAxis, 15.0), System.Drawing.Color.DarkRed, 2);
                e.Display.DrawLine(new Line(frame.CPlane.Plane.Origin, frame.CPlane.Plane.YAxis, 15.0), System.Drawing.Color.DarkGreen, 2);
                e.Display.DrawLine(new Line(frame.CPlane.Plane.Origin, frame.CPlane.Plane.ZAxis, 15.0), System.Drawing.Color.DarkBlue, 2);
            }
        }

        /// <summary>
        /// Find returns null when no frame has the requested type; if either end is missing,
        /// nothing at all is drawn, including the trimmed curve.
        /// </summary>
        private void DrawTrimPassVisualization(DrawEventArgs e)
        {
            Frame frame = this.passOptions.ParentPass.RobotFramesList.Find((Frame r) => r.FrameType == EnumClass.RobotFrameType.LayupStart);
            Frame frame2 = this.passOptions.ParentPass.RobotFramesList.Find((Frame r) => r.FrameType == EnumClass.RobotFrameType.LayupEnd);
            if (frame == null || frame2 == null)
            {
                return;
            }
            Point3d origin = frame.CPlane.Plane.Origin;
            Point3d origin2 = frame2.CPlane.Plane.Origin;
            e.Display.DrawPoint(origin, PointStyle.Square, 8, System.Drawing.Color.DarkRed);
            e.Display.DrawPoint(origin2, PointStyle.Square, 8, System.Drawing.Color.DarkRed);
            e.Display.Draw2dText("Layup Start", System.Drawing.Color.DarkRed, origin, true, 12);
            e.Display.Draw2dText("Layup End", System.Drawing.Color.DarkRed, origin2, true, 12);
            double param;
            // The slider values are arc lengths along PassCurve, and LengthParameter turns them
            // into curve parameters. On a curve 1000 long, sliders at 100 and 900 trim out the
            // middle 800 units.
            this.passOptions.ParentPass.PassCurve.LengthParameter(this.passOptions.PassStartSlider.Value, out param);
            double param2;
            this.passOptions.ParentPass.PassCurve.LengthParameter(this.passOptions.PassEndSlider.Value, out param2);
            Curve curve = this.passOptions.ParentPass.PassCurve.Trim(new Interval(param, param2));
            // Trim gives null when it cannot produce a curve from the interval, and in that case
            // only the markers remain.
            if (curve != null)
            {
                e.Display.DrawCurve(curve, System.Drawing.Color.Red, 2);
            }
        }

        private void DrawCurrentFrame(DrawEventArgs e)
        {
            // True when external axis 7 is valid and linked to the mold, or axis 8 is; only then
            // are the sync values added to the label.
            bool flag = (AddPath.Instance.WorkSpace.Axis7.IsValid && this.passOptions.ParentPass.ParentLayer.ParentLayup.LayupMold.LinkAxis7) || (AddPath.Instance.WorkSpace.Axis8.IsValid && this.passOptions.ParentPass.ParentLayer.ParentLayup.LayupMold.LinkAxis8);
            // The spinner value is used as a zero-based list index, while the label shows
            // FrameNumber + 1.
            Frame frame = this.passOptions.ParentPass.RobotFramesList[(int)this.passOptions.RobotFrameNumber.Value];
            e.Display.DrawPoint(frame.CPlane.Plane.Origin);
            e.Display.DrawLine(new Line(frame.CPlane.Plane.Origin, frame.CPlane.Plane.XAxis, 40.0), System.Drawing.Color.DarkRed, 3);
            e.Display.DrawLine(new Line(frame.CPlane.Plane.Origin, frame.CPlane.Plane.YAxis, 40.0), System.Drawing.Color.DarkGreen, 3);
            e.Display.DrawLine(new Line(frame.CPlane.Plane.Origin, frame.CPlane.Plane.ZAxis, 40.0), System.Drawing.Color.DarkBlue, 3);
            string text = string.Format("Frame {0}\nType = {1}", frame.FrameNumber + 1, frame.FrameType);
            if (flag)
            {
                text += string.Format("\nE1 Sync = {0}\nE2 Sync = {1}", frame.SyncAxis7, frame.SyncAxis8);
            }
            // The label sits 100 along the frame's Y axis and 50 back along its Z axis, so it
            // stays clear of the 40-unit triad.
            e.Display.Draw2dText(text, System.Drawing.Color.Red, frame.CPlane.Plane.PointAt(0.0, 100.0, -50.0), true, 14, Rhino.UI.Fonts.BoldHeadingFont.Name);
        }

        /// <summary>
        /// Items carry their frame number in Tag. Each selected frame is found by FrameNumber
        /// rather than by list position and drawn with all three axes in dark red, to set it apart
        /// from the coloured triads.
        /// </summary>
        private void DrawSelectedAllFramesList(DrawEventArgs e)
        {
            foreach (object obj in this.passOptions.AllFramesListBox.SelectedItems)
            {
                ListBoxItem listBoxItem = (ListBoxItem)obj;
                bool flag = (AddPath.Instance.WorkSpace.Axis7.IsValid && this.passOptions.ParentPass.ParentLayer.ParentLayup.LayupMold.LinkAxis7) || (AddPath.Instance.WorkSpace.Axis8.IsValid && this.passOptions.ParentPass.ParentLayer.ParentLayup.LayupMold.LinkAxis8);
                int frameNo = (int)listBoxItem.Tag;
                Frame frame = this.passOptions.ParentPass.RobotFramesList.Find((Frame o) => o.FrameNumber == frameNo);
                e.Display.DrawPoint(frame.CPlane.Plane.Origin);
                e.Display.DrawLine(new Line(frame.CPlane.Plane.Origin, frame.CPlane.Plane.XAxis, 15.0), System.Drawing.Color.DarkRed, 3);
                e.Display.DrawLine(new Line(frame.CPlane.Plane.Origin, frame.CPlane.Plane.YAxis, 15.0), System.Drawing.Color.DarkRed, 3);
                e.Display.DrawLine(new Line(frame.CPlane.Plane.Origin, frame.CPlane.Plane.ZAxis, 15.0), System.Drawing.Color.DarkRed, 3);
                if (!flag)
                {
                    string.Format("Frame {0}\n{1}", frame.FrameNumber + 1, frame.FrameType);
                }
                else
                {
                    string.Format("E1 Sync {0}\nE2 Sync{1}", frame.SyncAxis7, frame.SyncAxis8);
                }
            }
        }

        /// <summary>
        /// Every item in the selected-frames list is drawn, not only the highlighted ones, with all
        /// three axes in dark green; frames are found by FrameNumber as above.
        /// </summary>
        private void DrawSelectedFramesList(DrawEventArgs e)
        {
            foreach (object obj in this.passOptions.SelectedFrameListBox.Items)
            {
                ListBoxItem listBoxItem = (ListBoxItem)obj;
                bool flag = (AddPath.Instance.WorkSpace.Axis7.IsValid && this.passOptions.ParentPass.ParentLayer.ParentLayup.LayupMold.LinkAxis7) || (AddPath.Instance.WorkSpace.Axis8.IsValid && this.passOptions.ParentPass.ParentLayer.ParentLayup.LayupMold.LinkAxis8);
                int frameNo = (int)listBoxItem.Tag;
                Frame frame = this.passOptions.ParentPass.RobotFramesList.Find((Frame o) => o.FrameNumber == frameNo);
                e.Display.DrawPoint(frame.CPlane.Plane.Origin);
                e.Display.DrawLine(new Line(frame.CPlane.Plane.Origin, frame.CPlane.Plane.XAxis, 15.0), System.Drawing.Color.DarkGreen, 3);
                e.Display.DrawLine(new Line(frame.CPlane.Plane.Origin, frame.CPlane.Plane.YAxis, 15.0), System.Drawing.Color.DarkGreen, 3);
                e.Display.DrawLine(new Line(frame.CPlane.Plane.Origin, frame.CPlane.Plane.ZAxis, 15.0), System.Drawing.Color.DarkGreen, 3);
                if (!flag)
                {
                    string.Format("Frame {0}\n{1}", frame.FrameNumber + 1, frame.FrameType);
                }
                else
                {
                    string.Format("E1 Sync {0}\nE2 Sync{1}", frame.SyncAxis7, frame.SyncAxis8);
                }
            }
        }
    }
}
