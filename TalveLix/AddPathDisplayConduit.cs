/*
 * Draws a tape-layup planning scene into Rhino viewports as a display conduit. It covers
 * work-space reference frames, layup and mold surfaces, per-pass tapes, tape edges, pass numbers,
 * motion paths with arrow heads, robot frames, the robot and its tool, and up to two external
 * axes, all read from the shared AddPath.Instance singleton. Pass-level geometry is not walked
 * while drawing. The public Update methods flatten the visible layups, layers and passes into
 * parallel lists, and DrawLayup2 replays those lists on every redraw, so an Update call must
 * follow a model change before it shows. Everything else is read live each frame.
 */
using Rhino;
using Rhino.UI;
using System;
using Rhino.Display;
using Rhino.Geometry;
using System.Drawing;
using Rhino.Collections;
using System.Collections.Generic;
using System.Linq;
using Rhino.DocObjects;
using static TalveLix.EnumClass;


namespace TalveLix
{
    /// <summary>
    /// Holds cached draw lists between Update calls and redraws. The lists are written only by the
    /// Update methods and read only by the private Draw methods. Each group is filled entry by
    /// entry, so entry i of one list belongs with entry i of its companion lists.
    /// </summary>
    public class AddPathDisplayConduit : DisplayConduit
    {
        #region Public Members
        public AddPathDisplayConduit()
        {
            // The conduit is created switched off, so nothing is drawn until a caller sets Enabled
            // to true.
            Enabled = false;
            // Every list starts empty rather than null, so the draw loops can run before the first
            // Update call and simply draw nothing.
            planningCurves = new RhinoList<Curve>();
            dynamicDrawCurvesColor = Color.Red;
            this.travelPathList = new RhinoList<Curve>();
            this.approachPathList = new RhinoList<Curve>();
            this.runwayPathList = new RhinoList<Curve>();
            this.preCutPathList = new RhinoList<Curve>();
            this.postCutPathList = new RhinoList<Curve>();
            this.overtravelPathList = new RhinoList<Curve>();
            this.retractPathList = new RhinoList<Curve>();
            this.tapeEdgeList = new RhinoList<Curve>();
            this.tapeGeometriesList = new RhinoList<Brep>();
            this.robotFrameList = new RhinoList<Frame>();
            this.passNumberLabelList = new RhinoList<string>();
            this.passNumberLocationList = new RhinoList<Point3d>();
            this.tapeColorList = new RhinoList<Color>();
            this.tapeEdgeColorList = new RhinoList<Color>();
            this.tapeEdgeThickness = new RhinoList<int>();
            this.framePointColorList = new RhinoList<Color>();
            this.passNumberColorList = new RhinoList<Color>();
            this.passNumberHeightList = new RhinoList<int>();
            this.travelArrowPtList = new RhinoList<Point3d>(); 
            this.approachArrowPtList = new RhinoList<Point3d>();
            this.runwayArrowPtList = new RhinoList<Point3d>();
            this.preCutArrowPtList = new RhinoList<Point3d>();
            this.postCutArrowPtList = new RhinoList<Point3d>();
            this.retractArrowPtList = new RhinoList<Point3d>();
            this.overtravelArrowPtList = new RhinoList<Point3d>();
            this.travelArrowTanList = new RhinoList<Vector3d>();
            this.approachArrowTanList = new RhinoList<Vector3d>();
            this.runwayArrowTanList = new RhinoList<Vector3d>();
            this.preCutArrowTanList = new RhinoList<Vector3d>();
            this.postCutArrowTanList = new RhinoList<Vector3d>();
            this.retractArrowTanList = new RhinoList<Vector3d>();
            this.overtravelArrowTanList = new RhinoList<Vector3d>();
            DebuggingCurves = new RhinoList<Curve>();
        }

        /// <summary>
        /// PlanningCurves is drawn in the foreground pass. A list replaced through the setter shows
        /// on the next redraw. Assigning null makes the foreground loop throw, and DrawForeground
        /// swallows that exception.
        /// </summary>
        public RhinoList<Curve> PlanningCurves { get => planningCurves; set => planningCurves = value; }
        public RhinoList<Curve> DebuggingCurves { get => debuggingCurves; set => debuggingCurves = value; }


        #endregion

        #region Private Members
        
       
        // Local Storage
        private RhinoList<Curve> planningCurves;
        /// <summary>
        /// Colour for PlanningCurves, fixed to red in the constructor.
        /// </summary>
        private readonly Color dynamicDrawCurvesColor;
        private RhinoList<Curve> debuggingCurves;

        // Motion Paths
        private RhinoList<Curve> travelPathList;
        /// <summary>
        /// Each motion-path list holds one curve per visible pass that has that kind of path. Its
        /// arrow point and tangent lists below get exactly one entry per curve, in the same order.
        /// </summary>
        private RhinoList<Curve> approachPathList;
        private RhinoList<Curve> runwayPathList;
        private RhinoList<Curve> preCutPathList;
        private RhinoList<Curve> postCutPathList;
        private RhinoList<Curve> overtravelPathList;
        private RhinoList<Curve> retractPathList;

        // Arrow Head Points
        private RhinoList<Point3d> travelArrowPtList;
        /// <summary>
        /// Arrow-head points are the end points of the matching path curves, computed in
        /// UpdateMotionPathLists.
        /// </summary>
        private RhinoList<Point3d> approachArrowPtList;
        private RhinoList<Point3d> runwayArrowPtList;
        private RhinoList<Point3d> preCutArrowPtList;
        private RhinoList<Point3d> postCutArrowPtList;
        private RhinoList<Point3d> overtravelArrowPtList;
        private RhinoList<Point3d> retractArrowPtList;

        // Arrow Head Tangents
        private RhinoList<Vector3d> travelArrowTanList;
        /// <summary>
        /// Tangents are taken at those end points. DrawMotionPathList pairs point i with tangent i,
        /// so each point list and its tangent list must keep equal length.
        /// </summary>
        private RhinoList<Vector3d> approachArrowTanList;
        private RhinoList<Vector3d> runwayArrowTanList;
        private RhinoList<Vector3d> preCutArrowTanList;
        private RhinoList<Vector3d> postCutArrowTanList;
        private RhinoList<Vector3d> overtravelArrowTanList;
        private RhinoList<Vector3d> retractArrowTanList;

        // Tapes, Frames and Pass Numbers
        private RhinoList<Curve> tapeEdgeList;
        /// <summary>
        /// These lists work in groups, each cleared and refilled together by one Update method. The
        /// groups are: tape breps with tapeColorList, robot frames with framePointColorList, pass
        /// labels with their location, colour and height lists, and tape edges with their colour
        /// and thickness lists.
        /// </summary>
        private RhinoList<Brep> tapeGeometriesList;
        private RhinoList<Frame> robotFrameList;
        private RhinoList<string> passNumberLabelList;
        private RhinoList<Point3d> passNumberLocationList;
        private RhinoList<Color> tapeColorList;
        private RhinoList<Color> tapeEdgeColorList;
        private RhinoList<int> tapeEdgeThickness;
        private RhinoList<Color> framePointColorList;
        private RhinoList<Color> passNumberColorList;
        private RhinoList<int> passNumberHeightList;

        // Motion Path Colors
        private readonly Color travelPathColor = Color.Crimson;
        /// <summary>
        /// Fixed colours for the cached motion-path lists, one per path kind. The per-pass
        /// DrawMotionPath helper uses the colours in each pass's display properties instead.
        /// </summary>
        private readonly Color approachPathColor = Color.DarkBlue;
        private readonly Color runwayPathColor = Color.IndianRed;
        private readonly Color preCutPathColor = Color.DarkOrange;
        private readonly Color postCutPathColor = Color.OrangeRed;
        private readonly Color overtravelPathColor = Color.DeepPink;
        private readonly Color retractPathColor = Color.Pink;


        #endregion

        /// <summary>
        /// Reports a box reaching 10000 units either way along each axis of the world-axis
        /// construction plane. Rhino's view clipping then covers conduit drawings inside that
        /// range, even when the document itself is small or empty.
        /// </summary>
        protected override void CalculateBoundingBox(CalculateBoundingBoxEventArgs e)
        {
            // Box(plane, x, y, z) is oriented on the plane, and its BoundingBox is the
            // world-aligned box around it. For a plane at the world origin aligned with world XY,
            // this gives (-10000,-10000,-10000) to (10000,10000,10000).
            var bb = new Box(AddPath.Instance.WorkSpace.WorldAxis.CPlane.Plane, new Interval(-10000, 10000), new Interval(-10000, 10000), new Interval(-10000, 10000));
            e.IncludeBoundingBox(bb.BoundingBox);
        }

        /// <summary>
        /// The foreground pass draws PlanningCurves in red at width 2, over the scene. Any
        /// exception, such as from a null list or curve, is swallowed so the rest of the redraw
        /// still completes.
        /// </summary>
        protected override void DrawForeground(DrawEventArgs e)
        {
            base.DrawForeground(e);
            try
            {
                foreach (var planningCurve in PlanningCurves)
                {
                    e.Display.DrawCurve(planningCurve, dynamicDrawCurvesColor, 2);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs after Rhino draws the document objects. The order is work-space frames, layup and
        /// mold surfaces, the cached pass lists, the robot, and then the external axes.
        /// </summary>
        protected override void PostDrawObjects(DrawEventArgs e)
        {
            DrawWorkSpace(e);
            DrawLayup(e);
            // DrawLayup2 only replays the lists built by the Update methods; it reads nothing from
            // the pass model itself.
            DrawLayup2(e);
            // DrawRobot refreshes the robot state through UpdateRobotState on every redraw before
            // drawing it.
            DrawRobot(e);
            DrawExternalAxes(e);
        }


        #region Draw Method Components

        // Method Called from Application UI Thread to Update the Lists
        public void UpdateMotionPathLists()
        {
            // All twenty-one lists are cleared first. A rebuild therefore never keeps curves or
            // arrows from passes that have since been hidden, suppressed or removed.
            travelPathList.Clear();
            approachPathList.Clear();
            runwayPathList.Clear();
            preCutPathList.Clear();
            postCutPathList.Clear();
            overtravelPathList.Clear();
            retractPathList.Clear();
            travelArrowPtList.Clear();
            travelArrowTanList.Clear();
            approachArrowPtList.Clear();
            approachArrowTanList.Clear();
            runwayArrowPtList.Clear();
            runwayArrowTanList.Clear();
            preCutArrowPtList.Clear();
            preCutArrowTanList.Clear();
            postCutArrowPtList.Clear();
            postCutArrowTanList.Clear();
            overtravelArrowPtList.Clear();
            overtravelArrowTanList.Clear();
            retractArrowPtList.Clear();
            retractArrowTanList.Clear();

            // Motion Paths
            var layupList = AddPath.Instance.LayupList.Where(lp => (!lp.SupressLayup && lp.Visualization.ShowLayup));
            // Filter chain shared by every Update method. A layup must be unsuppressed and shown;
            // a layer must be valid, unsuppressed and shown; a pass must be unsuppressed and
            // shown. Anything that fails at one level is dropped together with everything under
            // it.
            foreach (var layup in layupList)
            {
                var layerList = layup.LayerList.Where(l => (l.IsValid && !l.SupressLayer && l.Visualization.ShowLayer));
                foreach (var layer in layerList)
                {
                    var passList = layer.PassList.Where(p => (!p.SupressPass && p.ShowPass));
                    foreach (var pass in passList)
                    {
                        // Paths show if either the layer flag or the pass flag asks for them. The
                        // layer flag turns them on for all its passes, and the pass flag adds
                        // single passes.
                        if (!(layer.Visualization.ShowMotionPath || pass.Visualization.ShowMotionPath))
                        {
                            continue;
                        }


                        // Each path kind is optional. A null path adds nothing to any of its three
                        // lists, which keeps curve, point and tangent counts equal.
                        if (!(pass.Visualization.TravelPath is null))
                        {
                            travelPathList.Add(pass.Visualization.TravelPath); // Already in Rhino World XYZ

                            // Arrow Heads
                            Point3d point3d = pass.Visualization.TravelPath.PointAtLength(pass.Visualization.TravelPath.GetLength());
                            // PointAtLength with the full curve length gives the curve's end, so
                            // the arrow sits where that segment of motion finishes. ClosestPoint
                            // then recovers the curve parameter at that point, because TangentAt
                            // takes a parameter, not a length. For a 120 mm line, the point is 120
                            // mm along it.
                            pass.Visualization.TravelPath.ClosestPoint(point3d, out double param);
                            travelArrowPtList.Add(point3d);
                            // The tangent follows the curve's own direction at its end, so the
                            // arrow points the way the curve runs.
                            travelArrowTanList.Add(pass.Visualization.TravelPath.TangentAt(param));
                        }

                        // The approach path takes the same end-point and tangent steps as the
                        // travel path, and so do the runway, pre-cut, post-cut, overtravel and
                        // retract paths that follow.
                        if (!(pass.Visualization.ApproachPath is null))
                        {
                            approachPathList.Add(pass.Visualization.ApproachPath); // Already in Rhino World XYZ

                            // Arrow Heads
                            Point3d point3d = pass.Visualization.ApproachPath.PointAtLength(pass.Visualization.ApproachPath.GetLength());
                            pass.Visualization.ApproachPath.ClosestPoint(point3d, out double param);
                            approachArrowPtList.Add(point3d);
                            approachArrowTanList.Add(pass.Visualization.ApproachPath.TangentAt(param));

                        }

                        if (!(pass.Visualization.RunwayPath is null))
                        {
                            runwayPathList.Add(pass.Visualization.RunwayPath); // Already in Rhino World XYZ

                            // Arrow Heads
                            Point3d point3d = pass.Visualization.RunwayPath.PointAtLength(pass.Visualization.RunwayPath.GetLength());
                            pass.Visualization.RunwayPath.ClosestPoint(point3d, out double param);
                            runwayArrowPtList.Add(point3d);
                            runwayArrowTanList.Add(pass.Visualization.RunwayPath.TangentAt(param));

                        }

                        if (!(pass.Visualization.PreCutPath is null))
                        {
                            preCutPathList.Add(pass.Visualization.PreCutPath); // Already in Rhino World XYZ

                            // Arrow Heads
                            Point3d point3d = pass.Visualization.PreCutPath.PointAtLength(pass.Visualization.PreCutPath.GetLength());
                            pass.Visualization.PreCutPath.ClosestPoint(point3d, out double param);
                            preCutArrowPtList.Add(point3d);
                            preCutArrowTanList.Add(pass.Visualization.PreCutPath.TangentAt(param));
                        }

                        if (!(pass.Visualization.PostCutPath is null))
                        {
                            postCutPathList.Add(pass.Visualization.PostCutPath); // Already in Rhino World XYZ

                            // Arrow Heads
                            Point3d point3d = pass.Visualization.PostCutPath.PointAtLength(pass.Visualization.PostCutPath.GetLength());
                            pass.Visualization.PostCutPath.ClosestPoint(point3d, out double param);
                            postCutArrowPtList.Add(point3d);
                            postCutArrowTanList.Add(pass.PassContour.TangentAt(param));


                        }

                        if (!(pass.Visualization.OverTravelPath is null))
                        {
                            overtravelPathList.Add(pass.Visualization.OverTravelPath); // Already in Rhino World XYZ

                            // Arrow Heads
                            Point3d point3d = pass.Visualization.OverTravelPath.PointAtLength(pass.Visualization.OverTravelPath.GetLength());
                            pass.Visualization.OverTravelPath.ClosestPoint(point3d, out double param);
                            overtravelArrowPtList.Add(point3d);
                            overtravelArrowTanList.Add(pass.Visualization.OverTravelPath.TangentAt(param));


                        }

                        if (!(pass.Visualization.RetractPath is null))
                        {
                            retractPathList.Add(pass.Visualization.RetractPath); // Already in Rhino World XYZ

                            // Arrow Heads
                            Point3d point3d = pass.Visualization.RetractPath.PointAtLength(pass.Visualization.RetractPath.GetLength());
                            pass.Visualization.RetractPath.ClosestPoint(point3d, out double param);
                            retractArrowPtList.Add(point3d);
                            retractArrowTanList.Add(pass.Visualization.RetractPath.TangentAt(param));

                        }

                    }
                }
            }
        }

        // Robot Frames
        public void UpdateRobotFramesList()
        {
            // Frames and their point colours are cleared and refilled together, so
            // DrawRobotFrameList can pair them by index.
            robotFrameList.Clear();
            framePointColorList.Clear();

            var layupList = AddPath.Instance.LayupList.Where(lp => (!lp.SupressLayup && lp.Visualization.ShowLayup));
            foreach (var layup in layupList)
            {
                var layerList = layup.LayerList.Where(l => (l.IsValid && !l.SupressLayer && l.Visualization.ShowLayer));
                foreach (var layer in layerList)
                {
                    var passList = layer.PassList.Where(p => (!p.SupressPass && p.ShowPass));
                    foreach (var pass in passList)
                    {
                        // Frames show when either the layer flag or the pass flag is set. Every
                        // frame of such a pass is added.
                        if (layer.Visualization.ShowFrames || pass.ShowFrames)
                        {
                            foreach (Frame frame in pass.RobotFramesList)
                            {
                                robotFrameList.Add(frame);
                                // framePointColorList gets exactly one entry per frame added,
                                // which keeps both counts equal. DrawRobotFrameList draws nothing
                                // if the counts ever differ.
                                framePointColorList.Add(frame.Visualization.DisplayProperties.PointColor);
                            }
                        }
                    }
                }
            }
        }

        // Tape Geometries
        public void UpdateTapeGeometriesList()
        {
            // Tape breps and their colours are rebuilt together, so DrawTapeGeometriesList can
            // pair them by index.
            tapeGeometriesList.Clear();
            tapeColorList.Clear();

            var layupList = AddPath.Instance.LayupList.Where(lp => (!lp.SupressLayup && lp.Visualization.ShowLayup));
            foreach (var layup in layupList)
            {
                var layerList = layup.LayerList.Where(l => (l.IsValid && !l.SupressLayer && l.Visualization.ShowLayer));
                foreach (var layer in layerList)
                {
                    var passList = layer.PassList.Where(p => (!p.SupressPass && p.ShowPass));
                    foreach (var pass in passList)
                    {
                        if (layer.Visualization.ShowTapes) // The Layer Visualization Controls the display of the tape geometry for all passes. 
                        {
                            // A pass can hold several tape breps. Each brep gets its own colour
                            // entry, so tapeColorList stays index-aligned with tapeGeometriesList.
                            foreach (var tape in pass.Visualization.PassTape)
                            {
                                tapeGeometriesList.Add(tape);

                                // A highlighted pass has every one of its breps drawn in
                                // aquamarine instead of its tape colour.
                                if (pass.Visualization.IsHighighted)
                                {
                                    tapeColorList.Add(Color.Aquamarine);
                                }
                                else
                                {
                                    tapeColorList.Add(pass.Visualization.DisplayProperties.TapeColor);
                                }
                            }
                        }
                    }
                }
            }
        }

        // Tape Edges
        public void UpdateTageEdgeList()
        {
            // The whole rebuild sits in a try whose catch swallows any exception. Whatever was
            // added before a failure stays in the lists until the next call.
            try
            {
                // Three parallel lists: edge curve, edge colour and line thickness, one entry of
                // each per edge.
                tapeEdgeList.Clear();
                tapeEdgeColorList.Clear();
                tapeEdgeThickness.Clear();

                var layupList = AddPath.Instance.LayupList.Where(lp => (!lp.SupressLayup && lp.Visualization.ShowLayup));
                foreach (var layup in layupList)
                {
                    var layerList = layup.LayerList.Where(l => (l.IsValid && !l.SupressLayer && l.Visualization.ShowLayer));
                    foreach (var layer in layerList)
                    {
                        var passList = layer.PassList.Where(p => (!p.SupressPass && p.ShowPass));
                        foreach (var pass in passList)
                        {
                            if (layer.Visualization.ShowTapeEdges) // The Layer Visualization Controls the display of the tape edge geometry for all passes. 
                            {
                                foreach (var tapeEdge in pass.Visualization.PassTapeEdges)
                                {
                                    tapeEdgeList.Add(tapeEdge);
                                    // Highlighted passes get aquamarine edges at thickness 3.
                                    // Other passes use their own border colour and thickness from
                                    // their display properties.
                                    if (pass.Visualization.IsHighighted)
                                    {
                                        tapeEdgeColorList.Add(Color.Aquamarine);
                                        tapeEdgeThickness.Add(3);
                                    }
                                    else
                                    {
                                        tapeEdgeColorList.Add(pass.Visualization.DisplayProperties.TapeBorderColor);
                                        tapeEdgeThickness.Add(pass.Visualization.DisplayProperties.TapeBorderThickness);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        // Pass Number List
        public void UpdatePassNumberLists()
        {
            // Four parallel lists are cleared: label text, location, colour and pixel height, one
            // entry of each per shown pass.
            passNumberLabelList.Clear();
            passNumberLocationList.Clear();
            passNumberColorList.Clear();
            passNumberHeightList.Clear();

            var layupList = AddPath.Instance.LayupList.Where(lp => (!lp.SupressLayup && lp.Visualization.ShowLayup));
            foreach (var layup in layupList)
            {
                var layerList = layup.LayerList.Where(l => (l.IsValid && !l.SupressLayer && l.Visualization.ShowLayer));
                foreach (var layer in layerList)
                {
                    var passList = layer.PassList.Where(p => (!p.SupressPass && p.ShowPass));
                    foreach (var pass in passList)
                    {
                        // Only the layer flag decides whether numbers show; a single pass cannot
                        // switch its own number on or off here.
                        if (layer.Visualization.ShowPassNumbers)
                        {
                            // Items
                            passNumberLocationList.Add(pass.PassContour.PointAtStart);
                            // The label is anchored at the start point of the pass contour, so any
                            // pass reaching this line needs a contour. PassNumber is shown
                            // one-based: a pass numbered 0 is labelled "1", and one numbered 4 is
                            // labelled "5".
                            passNumberLabelList.Add($"{(pass.PassNumber + 1)}");
                            // Plain passes get floral white labels. Checked or selected passes
                            // take their tape colour, so the number matches the tape.
                            Color color = (!(pass.Visualization.IsChecked || pass.Visualization.IsSelected)) ? Color.FloralWhite : pass.Visualization.DisplayProperties.TapeColor;
                            // Selected passes get a 21-pixel label; all others get 14.
                            int height = (!pass.Visualization.IsSelected) ? 14 : 21;

                            passNumberColorList.Add(color);
                            passNumberHeightList.Add(height);
                        }
                    }
                }
            }
        }

        // Called from the UI Thread to Update Display Here.
        public void UpdateAllLists()
        {
            // Rebuilds every cached list. Each method clears only its own lists before refilling
            // them, so their order does not matter and calling this twice gives the same lists.
            // The new lists show on the next viewport redraw, which this method does not request.
            UpdateMotionPathLists();
            UpdatePassNumberLists();
            UpdateRobotFramesList();
            UpdateTageEdgeList();
            UpdateTapeGeometriesList();
        }

        private void DrawWorkSpace(DrawEventArgs e)
        {
            // The world axis is drawn only when its visualization is set visible.
            if (AddPath.Instance.WorkSpace.WorldAxis.Visualization.IsVisible)
            {
                DrawWorldAxis(e);
            }


            // The home frame needs three things: a plane that is not Plane.Unset, a plane that is
            // valid, and the show flag set. The Unset test comes first, because the show flag
            // alone does not mean a position has been set.
            if (!(AddPath.Instance.WorkSpace.HomePosition == Plane.Unset))
            {
                if (AddPath.Instance.WorkSpace.HomePosition.IsValid)
                {
                    if (AddPath.Instance.WorkSpace.ShowHomePosition)
                    {
                        // A fresh construction plane is built every frame: 15 grid lines at
                        // spacing 5, with dark red, green and blue axis colours.
                        var reference = new ConstructionPlane()
                        {
                            Plane = AddPath.Instance.WorkSpace.HomePosition,
                            GridLineCount = 15,
                            GridSpacing = 5,
                            ShowAxes = true,
                            ShowGrid = true,
                            GridXColor = Color.DarkRed,
                            GridYColor = Color.DarkGreen,
                            GridZColor = Color.DarkBlue,
                            Name = $"Home Position"
                        };
                        // The name becomes a title line plus the origin with each coordinate
                        // rounded to two decimals. An origin of (1200.456, -35.1, 800) reads
                        // "(1200.46, -35.1, 800)".
                        reference.Name = $"Home Position\n({Math.Round(reference.Plane.OriginX,2)}, {Math.Round(reference.Plane.OriginY, 2)}, {Math.Round(reference.Plane.OriginZ, 2)})";

                        e.Display.DrawConstructionPlane(reference);
                        e.Display.DrawPoint(reference.Plane.Origin);
                        var textPlane = reference.Plane;
                        // textPlane is a value copy of the home plane, so moving its origin 14
                        // units along the plane's negative Y leaves the home position itself
                        // unchanged.
                        textPlane.Origin = reference.Plane.PointAt(0, -14.0, 0);
                        // The label is drawn as white 12-pixel text in Rhino's normal UI font,
                        // anchored at the shifted point rather than centred on it.
                        e.Display.Draw2dText(reference.Name, Color.White, textPlane.Origin, false, 12, Fonts.NormalFont.Name);
                    }
                }
            }

            // Mold Reference Frame
            if (AddPath.Instance.WorkSpace.ShowMoldReference)
            {
                // The mold reference frame is drawn with depthBuffered false, so it stays visible
                // through geometry in front of it.
                DrawCPlaneFromPlane(AddPath.Instance.WorkSpace.MoldReferencePlane, e, 10, 5, Color.Black, 2, "Mold Reference", 12, Color.Black, depthBuffered: false);
            }

            // Custom Reference Frame
            var p = AddPath.Instance.WorkSpace.CustomPositioningReferencePlane;
            // The label uses the custom plane's origin rounded to two decimals, with wider gaps
            // between coordinates than the home-position label.
            string text = $"Custom Axis\n({Math.Round(p.OriginX, 2)},   {Math.Round(p.OriginY, 2)},   {Math.Round(p.OriginZ, 2)})";
            if (AddPath.Instance.WorkSpace.ShowCustomReference)
            {
                DrawCPlaneFromPlane(AddPath.Instance.WorkSpace.CustomPositioningReferencePlane, e, 10, 5, Color.Black, 2, text, 12, Color.Black, depthBuffered: false);
            }

            if (AddPath.Instance.WorkSpace.Base.Visualization.IsVisible)
            {
                // The base axis is drawn with its own point colour and size and its CPlane's name
                // as the label, in white 16-pixel text, with depth buffering off.
                DrawBaseAxis(AddPath.Instance.WorkSpace.Base.CPlane, e, AddPath.Instance.WorkSpace.Base.Visualization.DisplayProperties.PointColor, AddPath.Instance.WorkSpace.Base.Visualization.DisplayProperties.PointSize, AddPath.Instance.WorkSpace.Base.CPlane.Name, 16, Color.White, false);
            }

            // Work Space Range
            if (!(AddPath.Instance.WorkSpace.WorkSpaceBox is null) && AddPath.Instance.WorkSpace.ShowWorkSpace)
            {
                // Only the box's edges are drawn, each edge curve in black at thickness 3; no
                // faces are shaded.
                var box = AddPath.Instance.WorkSpace.WorkSpaceBox;

                foreach (var edge in box.Edges)
                {
                    e.Display.DrawCurve(edge.EdgeCurve, Color.Black, 3);
                }
            }
        }

        /// <summary>
        /// Axis7 and Axis8 are drawn inside a single try. An exception while drawing Axis7, such as
        /// a material list shorter than its mesh list, also skips Axis8 for that frame.
        /// </summary>
        private void DrawExternalAxes(DrawEventArgs e)
        {
            try
            {
                int baseSegmentCount = AddPath.Instance.WorkSpace.Axis7.BaseGeometries.Count();
                int railSegmentCount = AddPath.Instance.WorkSpace.Axis7.RailGeometries.Count();

                // Determine if the axis should be drawn, based on an on-screen control and whether geometry exists.
                if (AddPath.Instance.WorkSpace.Axis7.IsVisible && AddPath.Instance.WorkSpace.Axis7.BaseGeometries.Count > 0 && AddPath.Instance.WorkSpace.Axis7.RailGeometries.Count > 0)
                {
                    // Everything below reads from this one reference to Axis7.
                    var axis = AddPath.Instance.WorkSpace.Axis7;

                    // Rail Meshes
                    for (int i = 0; i < axis.RailGeometries.Count(); i++)
                    {

                        // Highlight wins over state and draws aquamarine at 0.5 transparency.
                        // Otherwise a static axis draws rail mesh i with
                        // MovingMeshDisplayMaterials[i], so that list needs at least as many
                        // entries as RailGeometries. A moving axis uses the shared E1Material from
                        // the work-space display properties.
                        if (AddPath.Instance.WorkSpace.DisplayProperties.E1Highlighted)
                        {
                            e.Display.DrawMeshShaded(axis.RailGeometries[i], new DisplayMaterial(Color.Aquamarine) { Transparency = 0.5 });
                        }
                        else if (axis.AxisState == AxisState.Static)
                        {
                            // Static (no color change with movement)
                            e.Display.DrawMeshShaded(axis.RailGeometries[i], axis.MovingMeshDisplayMaterials[i]);
                        }
                        else
                        {
                            // Non-Static (Color Change with Movement)
                            e.Display.DrawMeshShaded(axis.RailGeometries[i], AddPath.Instance.WorkSpace.DisplayProperties.E1Material);
                        }
                    }

                    // Base Meshes
                    for (int i = 0; i < axis.BaseGeometries.Count(); i++)
                    {

                        // Base meshes never switch to a shared material. Unless the axis is
                        // highlighted, mesh i uses StaticMeshDisplayMaterials[i], which needs an
                        // entry for every base mesh.
                        if (AddPath.Instance.WorkSpace.DisplayProperties.E1Highlighted)
                        {
                            e.Display.DrawMeshShaded(axis.BaseGeometries[i], new DisplayMaterial(Color.Aquamarine) { Transparency = 0.5 });
                        }
                        else
                        {
                            // Always Static (no color change)
                            e.Display.DrawMeshShaded(axis.BaseGeometries[i], axis.StaticMeshDisplayMaterials[i]);
                        }

                    }

                    // Planes
                    // Origin Plane Axis Locating Frame
                    if (axis.ShowPlanes)
                    {
                        // Frames are meant to draw in front of geometry. DrawCPlaneFromPlane sets
                        // depth mode back to Default when it returns, and each call here passes
                        // depthBuffered false, which switches to AlwaysInFront again inside the
                        // call.
                        e.Display.DepthMode = DepthMode.AlwaysInFront;
                        // Labels are built from AxisNumber, so an axis numbered 7 reads "7th Axis
                        // Locating Frame".
                        DrawCPlaneFromPlane(axis.AxisOriginPlane, e, 10, 5, Color.Black, 2, $"{axis.AxisNumber}th Axis Locating Frame", 12, Color.Black, depthBuffered: false);
                        // The robot base frame is drawn only for an axis whose type is
                        // LinearTrack.
                        if (axis.ExternalAxisType == EnumClass.RobotExternalAxisType.LinearTrack)
                        {
                            DrawCPlaneFromPlane(axis.RobotRootPlane, e, 10, 5, Color.Black, 2, $"{axis.AxisNumber}th Axis Robot Base Frame", 12, Color.Black, depthBuffered: false);
                        }
                        DrawCPlaneFromPlane(axis.PositionReferencePlane, e, 10, 5, Color.Black, 2, $"{axis.AxisNumber}th Axis Motion Frame", 12, Color.Black, depthBuffered: false);
                        // Depth mode goes back to Default so later drawing is depth tested again.
                        e.Display.DepthMode = DepthMode.Default;
                    }
                }

                // Determine if the axis should be drawn, based on an on-screen control and whether geometry exists.
                if (AddPath.Instance.WorkSpace.Axis8.IsVisible && AddPath.Instance.WorkSpace.Axis8.BaseGeometries.Count > 0 && AddPath.Instance.WorkSpace.Axis8.RailGeometries.Count > 0)
                {
                    // Axis8 is drawn the same way as Axis7, using the E2 highlight flag and
                    // E2Material. It has no robot base frame, and its frame labels pass
                    // depthBuffered true.
                    var axis = AddPath.Instance.WorkSpace.Axis8;

                    // Rail Meshes
                    for (int i = 0; i < axis.RailGeometries.Count(); i++)
                    {
                        if (AddPath.Instance.WorkSpace.DisplayProperties.E2Highlighted)
                        {
                            e.Display.DrawMeshShaded(axis.RailGeometries[i], new DisplayMaterial(Color.Aquamarine) { Transparency = 0.5 });
                        }
                        else if (axis.AxisState == AxisState.Static)
                        {
                            // Static (no color change with movement)
                            e.Display.DrawMeshShaded(axis.RailGeometries[i], axis.MovingMeshDisplayMaterials[i]);
                        }
                        else
                        {
                            // Non-Static (Color Change with Movement)
                            e.Display.DrawMeshShaded(axis.RailGeometries[i], AddPath.Instance.WorkSpace.DisplayProperties.E2Material);
                        }
                    }

                    // Base Meshes
                    for (int i = 0; i < axis.BaseGeometries.Count(); i++)
                    {
                        if (AddPath.Instance.WorkSpace.DisplayProperties.E2Highlighted)
                        {
                            e.Display.DrawMeshShaded(axis.BaseGeometries[i], new DisplayMaterial(Color.Aquamarine) { Transparency = 0.5 });
                        }
                        else
                        {
                            // Always Static (no color change)
                            e.Display.DrawMeshShaded(axis.BaseGeometries[i], axis.StaticMeshDisplayMaterials[i]);
                        }
                    }

                    // Planes
                    // Origin Plane Axis Locating Frame
                    if (axis.ShowPlanes)
                    {
                        e.Display.DepthMode = DepthMode.AlwaysInFront;
                        DrawCPlaneFromPlane(axis.AxisOriginPlane, e, 10, 5, Color.Black, 2, $"{axis.AxisNumber}th Axis Locating Frame", 12, Color.Black, depthBuffered: true);
                        DrawCPlaneFromPlane(axis.PositionReferencePlane, e, 10, 5, Color.Black, 2, $"{axis.AxisNumber}th Axis Motion Frame", 12, Color.Black, depthBuffered: true);
                        e.Display.DepthMode = DepthMode.Default;
                    }
                }

            }
            catch (Exception)
            {
            }
        }

        // Pass Numbering
        private void DrawLayup2(DrawEventArgs e)
        {
            // All five list draws share one try. An exception in one, such as lists of unequal
            // length, skips the ones after it for that frame. The order is numbers, edges, tapes,
            // paths, then frames.
            try
            {
                DrawPassNumberList(e);

                // Tape Edges
                DrawTapeEdgeist(e);

                // Tape Geometries
                DrawTapeGeometriesList(e);

                DrawMotionPathList(e);

                // Robot Frames
                DrawRobotFrameList(e);
            }
            catch (Exception)
            {
            }
        }
        #endregion

        // Method 1: Pass Numbers
        private void DrawPassNumberList(DrawEventArgs e)
        {
            // Pass Numbers
            for (int i = 0; i < passNumberLabelList.Count; i++)
            {
                // Each label is centred on its world point, with colour and pixel height taken
                // from the same index.
                e.Display.Draw2dText(passNumberLabelList[i], passNumberColorList[i], passNumberLocationList[i], true, passNumberHeightList[i]);
            }

        }

        // Method 2: Tape Edges
        private void DrawTapeEdgeist(DrawEventArgs e)
        {
            // Curve, colour and thickness at the same index come from one pass, because
            // UpdateTageEdgeList adds all three together.
            for (int i = 0; i < tapeEdgeList.Count; i++)
            {
                e.Display.DrawCurve(tapeEdgeList[i], tapeEdgeColorList[i], tapeEdgeThickness[i]);
            }
        }

        // Method 3 : Tape Geometries

        private void DrawTapeGeometriesList(DrawEventArgs e)
        {

            // Shaded tapes are skipped entirely when the viewport display mode's local name,
            // lower-cased, equals "wireframe". Tape edges still draw in that mode.
            if (e.Display.Viewport.DisplayMode.LocalName.ToLower() == "wireframe") { return; }

            for (int i = 0; i < tapeGeometriesList.Count; i++)
            {
                // Each tape gets a new material built from its index-aligned colour, with Shine
                // set to 1.
                DisplayMaterial material = new DisplayMaterial(tapeColorList[i])
                {
                    Shine = 1
                };
                e.Display.DrawBrepShaded(tapeGeometriesList[i], material);
            }

        }
        // Method 4: Motion Path
        private void DrawMotionPathList(DrawEventArgs e)
        {
            // Paths and arrows are drawn in front of all geometry so they stay visible over tapes
            // and molds. Depth mode is reset at the end.
            e.Display.DepthMode = DepthMode.AlwaysInFront;

            // Curves are drawn first, at width 2, each path kind in its fixed colour.
            foreach (var path in travelPathList)
            {
                e.Display.DrawCurve(path, travelPathColor, 2);
            }

            foreach (var path in approachPathList)
            {
                e.Display.DrawCurve(path, approachPathColor, 2);
            }

            foreach (var path in runwayPathList)
            {
                e.Display.DrawCurve(path, runwayPathColor, 2);
            }

            foreach (var path in preCutPathList)
            {
                e.Display.DrawCurve(path, preCutPathColor, 2);
            }

            foreach (var path in postCutPathList)
            {
                e.Display.DrawCurve(path, postCutPathColor, 2);
            }

            foreach (var path in overtravelPathList)
            {
                e.Display.DrawCurve(path, overtravelPathColor, 2);
            }

            foreach (var path in retractPathList)
            {
                e.Display.DrawCurve(path, retractPathColor, 2);
            }

            // Arrow heads are drawn after the curves, with 18 passed for both size arguments.
            // Point i is paired with tangent i from the same path kind.
            for (int i = 0; i < travelArrowPtList.Count; i++)
            {
                e.Display.DrawArrowHead(travelArrowPtList[i], travelArrowTanList[i], travelPathColor, 18, 18);
            }

            for (int i = 0; i < approachArrowPtList.Count; i++)
            {
                e.Display.DrawArrowHead(approachArrowPtList[i], approachArrowTanList[i], approachPathColor, 18, 18);
            }

            for (int i = 0; i < runwayArrowPtList.Count; i++)
            {
                e.Display.DrawArrowHead(runwayArrowPtList[i], runwayArrowTanList[i], runwayPathColor, 18, 18);
            }

            for (int i = 0; i < preCutArrowPtList.Count; i++)
            {
                e.Display.DrawArrowHead(preCutArrowPtList[i], preCutArrowTanList[i], preCutPathColor, 18, 18);
            }

            for (int i = 0; i < postCutArrowPtList.Count; i++)
            {
                e.Display.DrawArrowHead(postCutArrowPtList[i], postCutArrowTanList[i], postCutPathColor, 18, 18);
            }

            for (int i = 0; i < overtravelArrowPtList.Count; i++)
            {
                e.Display.DrawArrowHead(overtravelArrowPtList[i], overtravelArrowTanList[i], overtravelPathColor, 18, 18);
            }

            for (int i = 0; i < retractArrowPtList.Count; i++)
            {
                e.Display.DrawArrowHead(retractArrowPtList[i], retractArrowTanList[i], retractPathColor, 18, 18);
            }

            // Restores Default depth mode so the robot and axes drawn afterwards are depth tested.
            e.Display.DepthMode = DepthMode.Default;
        }

        // Method 5: Robot Frames
        private void DrawRobotFrameList(DrawEventArgs e)
        {
            // Frames and colours are paired by index. When the counts differ, nothing is drawn,
            // which avoids reading past the end of the shorter list.
            if (robotFrameList.Count != framePointColorList.Count)
            {
                return;
            }

            for (int i = 0; i < robotFrameList.Count; i++)
            {
                // Each frame is drawn with point size 3 and depthBuffered true, so
                // DrawPlaneFromCPlane leaves the depth mode alone.
                DrawPlaneFromCPlane(robotFrameList[i].CPlane, e, framePointColorList[i], 3, true);
            }
        }



        private void DrawLayup(DrawEventArgs e)
        {
            // Every layup in the list is passed on with no suppression filter. Whether anything
            // shows is decided by the per-surface flags in DrawLayupSurfaces.
            foreach (var layup in AddPath.Instance.LayupList)
            {
                DrawLayupSurfaces(layup, e);
            }
        }
        /// <summary>
        /// Draws one pass's number straight from the model. Unlike the cached list, the label sits
        /// RunwayPointLength along the contour rather than at its start. Nothing is drawn if the
        /// parent layer is invalid or the contour is null.
        /// </summary>
        private void DrawPassNumber(Pass p, DrawEventArgs e)
        {
            if (!p.ParentLayer.IsValid || p.PassContour is null)
            {
                return;
            }

            // Colour and size follow the same rules as UpdatePassNumberLists: floral white at 14
            // pixels normally, the tape colour when checked or selected, and 21 pixels when
            // selected.
            Color color = (!(p.Visualization.IsChecked || p.Visualization.IsSelected)) ? Color.FloralWhite : p.Visualization.DisplayProperties.TapeColor;
            int height = (!p.Visualization.IsSelected) ? 14 : 21;
            string text = $"{(p.PassNumber + 1)}";
            Point3d point3d = p.PassContour.PointAtLength(p.RunwayPointLength);
            e.Display.Draw2dText(text, color, point3d, true, height);
        }


        /// <summary>
        /// The boundary surfaces and the layup area each need both their geometry and their own
        /// show flag.
        /// </summary>
        private void DrawLayupSurfaces(Layup layup, DrawEventArgs e)
        {
            if (!(layup.BoundarySurfaces is null) && layup.Visualization.ShowBoundaryArea)
            {
                // The translucent fill at 0.1 transparency is skipped in wireframe mode, but the
                // dark blue edges at thickness 3 are drawn in every mode.
                if (e.Display.Viewport.DisplayMode.LocalName.ToLower() != "wireframe")
                {
                    e.Display.DrawBrepShaded(layup.BoundarySurfaces, new DisplayMaterial(Color.DarkBlue, 0.1));
                }

                var boundArray = layup.BoundarySurfaces?.Edges;
                foreach (var edge in boundArray)
                {
                    e.Display.DrawCurve(edge, Color.DarkBlue, 3);
                }
            }

            if (!(layup.LayupArea is null) && layup.Visualization.ShowLayupArea)
            {
                if (e.Display.Viewport.DisplayMode.LocalName.ToLower() != "wireframe")
                {
                    e.Display.DrawBrepShaded(layup.LayupArea, new DisplayMaterial(Color.GreenYellow, 0.1));
                }

                var boundArray = layup.LayupArea?.Edges;
                foreach (var edge in boundArray)
                {
                    e.Display.DrawCurve(edge, Color.GreenYellow, 3);
                }
            }

            // The mold is drawn whenever ShowMold is set, so every layup needs a LayupMold object
            // for this line to run.
            if (layup.LayupMold.ShowMold)
            {
                DrawMoldObjects(layup, e);
            }
        }

        private void DrawMoldObjects(Layup layup, DrawEventArgs e)
        {
            // One opaque light-salmon material serves all mold geometry. Curves, surfaces and brep
            // edges reuse its diffuse colour.
            DisplayMaterial displayMaterial = new DisplayMaterial
            {
                Diffuse = Color.LightSalmon, Transparency = 0
            };

            for (int i = 0; i < layup.LayupMold.MoldSurfaces.Count; i++)
            {
                GeometryBase geometryBase = layup.LayupMold.MoldSurfaces[i];

                // Chooses the drawing call by object type. None, PointSet and any type without its
                // own case draw nothing and move on to the next item.
                switch (layup.LayupMold.MoldSurfaces[i].ObjectType)
                {
                    case ObjectType.None:
                        {
                            continue;
                        }
                    case ObjectType.Point:
                        {
                            var point = geometryBase as Rhino.Geometry.Point;

                            // Points use the display's default point style and colour.
                            e.Display.DrawPoint(point.Location);
                            continue;
                        }
                    case ObjectType.PointSet:
                        {
                            continue;
                        }

                    case ObjectType.Curve:
                        {
                            var curve = geometryBase as Curve;
                            e.Display.DrawCurve(curve, displayMaterial.Diffuse);

                            continue;
                        }
                    case ObjectType.Surface:
                        {
                            var surface = geometryBase as Surface;
                            // Surfaces are drawn as wire isocurves in salmon, with 3 passed as the
                            // wire density.
                            e.Display.DrawSurface(surface, displayMaterial.Diffuse, 3);
                            continue;
                        }

                    case ObjectType.Brep:
                        {
                            var brep = geometryBase as Brep;
                            // Breps are shaded and then outlined along each edge at thickness 3.
                            e.Display.DrawBrepShaded(brep, displayMaterial);
                            var curves = brep?.Edges;
                            foreach (var edge in curves)
                            {
                                e.Display.DrawCurve(edge, displayMaterial.Diffuse, 3);
                            }
                            continue;
                        }
                    case ObjectType.Mesh:
                        {

                            var mesh = geometryBase as Mesh;
                            // Meshes are shaded only, with no wire overlay.
                            e.Display.DrawMeshShaded(mesh, displayMaterial);

                            continue;
                        }
                    default: { continue; }
                }
            }
        }

        /// <summary>
        /// Draws one pass's tapes straight from the model, using the pass's tape colour and
        /// transparency. A null tape list draws nothing.
        /// </summary>
        private void DrawTapes(Pass p, DrawEventArgs e)
        {
            if (!(p.Visualization.PassTape is null))
            {

                foreach (var tape in p.Visualization.PassTape)
                {
                    e.Display.DrawBrepShaded(tape, new DisplayMaterial(p.Visualization.DisplayProperties.TapeColor, p.Visualization.DisplayProperties.TapeTransperancy));
                }

            }
        }

        /// <summary>
        /// Draws one pass's tape edges with its border colour and thickness from the display
        /// properties.
        /// </summary>
        private void DrawTapeEdges(Pass p, DrawEventArgs e)
        {
            foreach (var edge in p.Visualization.PassTapeEdges)
            {
                e.Display.DrawCurve(edge, p.Visualization.DisplayProperties.TapeBorderColor, p.Visualization.DisplayProperties.TapeBorderThickness);
            }
        }

        /// <summary>
        /// Draws one pass's paths straight from the model, with that pass's colours, curve
        /// thickness and arrow size. Arrows sit at the stored midpoints rather than at curve ends,
        /// each one oriented by the tangent at the curve parameter nearest its midpoint.
        /// </summary>
        private void DrawMotionPath(Pass p, DrawEventArgs e)
        {
            if (!(p.Visualization.RunwayPath is null))
            {
                p.Visualization.RunwayPath.ClosestPoint(p.Visualization.RunwayMidPoint, out double param);

                e.Display.DrawArrowHead(p.Visualization.RunwayMidPoint, p.Visualization.RunwayPath.TangentAt(param), p.Visualization.DisplayProperties.RunwayPathColor, p.Visualization.ArrowHeadSize, p.Visualization.ArrowHeadSize);
                e.Display.DrawCurve(p.Visualization.RunwayPath, p.Visualization.DisplayProperties.RunwayPathColor, p.Visualization.DisplayProperties.PathCurveThickness);
            }

            if (!(p.Visualization.TravelPath is null))
            {
                p.Visualization.TravelPath.ClosestPoint(p.Visualization.TravelMidPoint, out double param);

                e.Display.DrawArrowHead(p.Visualization.TravelMidPoint, p.Visualization.TravelPath.TangentAt(param), p.Visualization.DisplayProperties.TravelPathColor, p.Visualization.ArrowHeadSize, p.Visualization.ArrowHeadSize);
                e.Display.DrawCurve(p.Visualization.TravelPath, p.Visualization.DisplayProperties.TravelPathColor, p.Visualization.DisplayProperties.PathCurveThickness);
            }

            if (!(p.Visualization.ApproachPath is null))
            {
                p.Visualization.ApproachPath.ClosestPoint(p.Visualization.ApproachMidPoint, out double param);

                e.Display.DrawArrowHead(p.Visualization.ApproachMidPoint, p.Visualization.ApproachPath.TangentAt(param), p.Visualization.DisplayProperties.ApproachPathColor, p.Visualization.ArrowHeadSize, p.Visualization.ArrowHeadSize);
                e.Display.DrawCurve(p.Visualization.ApproachPath, p.Visualization.DisplayProperties.ApproachPathColor, p.Visualization.DisplayProperties.PathCurveThickness);
            }

            if (!(p.Visualization.OverTravelPath is null))
            {
                p.Visualization.OverTravelPath.ClosestPoint(p.Visualization.OverTravelMidPoint, out double param);

                e.Display.DrawArrowHead(p.Visualization.OverTravelMidPoint, p.Visualization.OverTravelPath.TangentAt(param), p.Visualization.DisplayProperties.OverTravelPathColor, p.Visualization.ArrowHeadSize, p.Visualization.ArrowHeadSize);
                e.Display.DrawCurve(p.Visualization.OverTravelPath, p.Visualization.DisplayProperties.OverTravelPathColor, p.Visualization.DisplayProperties.PathCurveThickness);
            }

            if (!(p.Visualization.RetractPath is null))
            {
                p.Visualization.RetractPath.ClosestPoint(p.Visualization.RetractMidPoint, out double param);

                e.Display.DrawArrowHead(p.Visualization.RetractMidPoint, p.Visualization.RetractPath.TangentAt(param), p.Visualization.DisplayProperties.RetractPathColor, p.Visualization.ArrowHeadSize, p.Visualization.ArrowHeadSize);
                e.Display.DrawCurve(p.Visualization.RetractPath, p.Visualization.DisplayProperties.RetractPathColor, p.Visualization.DisplayProperties.PathCurveThickness);
            }

            // For pre-cut and post-cut paths, the arrow direction comes from the pass contour at
            // the point nearest the midpoint, not from the path curve itself.
            if (!(p.Visualization.PreCutPath is null))
            {
                p.PassContour.ClosestPoint(p.Visualization.PreCutMidPoint, out double param);

                e.Display.DrawArrowHead(p.Visualization.PreCutMidPoint, p.PassContour.TangentAt(param), p.Visualization.DisplayProperties.PreCutPathColor, p.Visualization.ArrowHeadSize, p.Visualization.ArrowHeadSize);
                e.Display.DrawCurve(p.Visualization.PreCutPath, p.Visualization.DisplayProperties.PreCutPathColor, p.Visualization.DisplayProperties.PathCurveThickness);
            }

            if (!(p.Visualization.PostCutPath is null))
            {
                p.PassContour.ClosestPoint(p.Visualization.PostCutMidPoint, out double param);

                e.Display.DrawArrowHead(p.Visualization.PostCutMidPoint, p.PassContour.TangentAt(param), p.Visualization.DisplayProperties.PostCutPathColor, p.Visualization.ArrowHeadSize, p.Visualization.ArrowHeadSize);
                e.Display.DrawCurve(p.Visualization.PostCutPath, p.Visualization.DisplayProperties.PostCutPathColor, p.Visualization.DisplayProperties.PathCurveThickness);
            }
        }

        /// <summary>
        /// Each frame is drawn with its own point colour and size, depth buffered.
        /// </summary>
        private void DrawRobotFrames(Pass p, DrawEventArgs e)
        {
            foreach (var c in p.RobotFramesList)
            {
                DrawPlaneFromCPlane(c.CPlane, e, c.Visualization.DisplayProperties.PointColor, c.Visualization.DisplayProperties.PointSize, true);
            }
        }

        /// <summary>
        /// Draws the robot joint by joint: the base, then A1 to A6. In wireframe every mesh is
        /// drawn as black wires. Otherwise a highlight gives aquamarine at 0.4 transparency, a
        /// static robot uses each joint's own materials by index, and a moving one uses one shared
        /// material per axis. The base never uses a shared material. One try covers every joint, so
        /// a failure stops the remaining joints for that frame.
        /// </summary>
        private void DrawRobotMeshes(DrawEventArgs e)
        {
            try
            {
                var robot = AddPath.Instance.WorkSpace.Robot;

                // Base
                for (int i = 0; i < robot.RobotBase.JointMeshes.Count; i++)
                {
                    // The display mode is checked again for every mesh, by its lower-cased local
                    // name.
                    if (e.Display.Viewport.DisplayMode.LocalName.ToLower() != "wireframe")
                    {
                        if (AddPath.Instance.WorkSpace.DisplayProperties.RobotBaseHighlighted)
                        {
                            e.Display.DrawMeshShaded(robot.RobotBase.JointMeshes[i], new DisplayMaterial() { Diffuse = Color.Aquamarine, Transparency = 0.4 });
                        }
                        else
                        {
                            // MeshMaterials needs an entry for each joint mesh index; the same
                            // holds for each axis below.
                            e.Display.DrawMeshShaded(robot.RobotBase.JointMeshes[i], robot.RobotBase.MeshMaterials[i]);
                        }
                    }
                    else
                    {
                        e.Display.DrawMeshWires(robot.RobotBase.JointMeshes[i], Color.Black);
                    }
                }

                // A1
                for (int i = 0; i < robot.A1.JointMeshes.Count; i++)
                {
                    if (e.Display.Viewport.DisplayMode.LocalName.ToLower() != "wireframe")
                    {
                        if (AddPath.Instance.WorkSpace.DisplayProperties.A1Highlighted)
                        {
                            e.Display.DrawMeshShaded(robot.A1.JointMeshes[i], new DisplayMaterial() { Diffuse = Color.Aquamarine, Transparency = 0.4 });
                        }
                        else if (AddPath.Instance.WorkSpace.Robot.RobotState == RobotState.Static)
                        {
                            // Static (no color change)
                            e.Display.DrawMeshShaded(robot.A1.JointMeshes[i], robot.A1.MeshMaterials[i]);
                        }
                        else
                        {
                            // Non-Static (Color Change)
                            e.Display.DrawMeshShaded(robot.A1.JointMeshes[i], AddPath.Instance.WorkSpace.DisplayProperties.A1Material);
                        }
                    }
                    else
                    {
                        e.Display.DrawMeshWires(robot.A1.JointMeshes[i], Color.Black);
                    }
                }

                // A2
                for (int i = 0; i < robot.A2.JointMeshes.Count; i++)
                {
                    // A2 repeats the A1 pattern with its own highlight flag and shared material,
                    // and so do A3 to A6 below.
                    if (e.Display.Viewport.DisplayMode.LocalName.ToLower() != "wireframe")
                    {
                        if (AddPath.Instance.WorkSpace.DisplayProperties.A2Highlighted)
                        {
                            e.Display.DrawMeshShaded(robot.A2.JointMeshes[i], new DisplayMaterial() { Diffuse = Color.Aquamarine, Transparency = 0.4 });
                        }
                        else if (AddPath.Instance.WorkSpace.Robot.RobotState == RobotState.Static)
                        {
                            // Static (no color change)
                            e.Display.DrawMeshShaded(robot.A2.JointMeshes[i], robot.A2.MeshMaterials[i]);
                        }
                        else
                        {
                            // Non-Static (Color Change)
                            e.Display.DrawMeshShaded(robot.A2.JointMeshes[i], AddPath.Instance.WorkSpace.DisplayProperties.A2Material);
                        }
                    }
                    else
                    {
                        e.Display.DrawMeshWires(robot.A2.JointMeshes[i], Color.Black);
                    }
                }

                // A3
                for (int i = 0; i < robot.A3.JointMeshes.Count; i++)
                {
                    if (e.Display.Viewport.DisplayMode.LocalName.ToLower() != "wireframe")
                    {
                        if (AddPath.Instance.WorkSpace.DisplayProperties.A3Highlighted)
                        {
                            e.Display.DrawMeshShaded(robot.A3.JointMeshes[i], new DisplayMaterial() { Diffuse = Color.Aquamarine, Transparency = 0.4 });
                        }
                        else if (AddPath.Instance.WorkSpace.Robot.RobotState == RobotState.Static)
                        {
                            // Static (no color change)
                            e.Display.DrawMeshShaded(robot.A3.JointMeshes[i], robot.A3.MeshMaterials[i]);
                        }
                        else
                        {
                            // Non-Static (Color Change)
                            e.Display.DrawMeshShaded(robot.A3.JointMeshes[i], AddPath.Instance.WorkSpace.DisplayProperties.A3Material);
                        }
                    }
                    else
                    {
                        e.Display.DrawMeshWires(robot.A3.JointMeshes[i], Color.Black);
                    }
                }

                // A4
                for (int i = 0; i < robot.A4.JointMeshes.Count; i++)
                {
                    if (e.Display.Viewport.DisplayMode.LocalName.ToLower() != "wireframe")
                    {
                        if (AddPath.Instance.WorkSpace.DisplayProperties.A4Highlighted)
                        {
                            e.Display.DrawMeshShaded(robot.A4.JointMeshes[i], new DisplayMaterial() { Diffuse = Color.Aquamarine, Transparency = 0.4 });
                        }
                        else if (AddPath.Instance.WorkSpace.Robot.RobotState == RobotState.Static)
                        {
                            // Static (no color change)
                            e.Display.DrawMeshShaded(robot.A4.JointMeshes[i], robot.A4.MeshMaterials[i]);
                        }
                        else
                        {
                            // Non-Static (Color Change)
                            e.Display.DrawMeshShaded(robot.A4.JointMeshes[i], AddPath.Instance.WorkSpace.DisplayProperties.A4Material);
                        }
                    }
                    else
                    {
                        e.Display.DrawMeshWires(robot.A4.JointMeshes[i], Color.Black);
                    }
                }

                // A5
                for (int i = 0; i < robot.A5.JointMeshes.Count; i++)
                {
                    if (e.Display.Viewport.DisplayMode.LocalName.ToLower() != "wireframe")
                    {
                        if (AddPath.Instance.WorkSpace.DisplayProperties.A5Highlighted)
                        {
                            e.Display.DrawMeshShaded(robot.A5.JointMeshes[i], new DisplayMaterial() { Diffuse = Color.Aquamarine, Transparency = 0.4 });
                        }
                        else if (AddPath.Instance.WorkSpace.Robot.RobotState == RobotState.Static)
                        {
                            // Static (no color change)
                            e.Display.DrawMeshShaded(robot.A5.JointMeshes[i], robot.A5.MeshMaterials[i]);
                        }
                        else
                        {
                            // Non-Static (Color Change)
                            e.Display.DrawMeshShaded(robot.A5.JointMeshes[i], AddPath.Instance.WorkSpace.DisplayProperties.A5Material);
                        }
                    }
                    else
                    {
                        e.Display.DrawMeshWires(robot.A5.JointMeshes[i], Color.Black);
                    }
                }

                // A6
                for (int i = 0; i < robot.A6.JointMeshes.Count; i++)
                {
                    if (e.Display.Viewport.DisplayMode.LocalName.ToLower() != "wireframe")
                    {
                        if (AddPath.Instance.WorkSpace.DisplayProperties.A6Highlighted)
                        {
                            e.Display.DrawMeshShaded(robot.A6.JointMeshes[i], new DisplayMaterial() { Diffuse = Color.Aquamarine, Transparency = 0.4 });
                        }
                        else if (AddPath.Instance.WorkSpace.Robot.RobotState == RobotState.Static)
                        {
                            // Static (no color change)
                            e.Display.DrawMeshShaded(robot.A6.JointMeshes[i], robot.A6.MeshMaterials[i]);
                        }
                        else
                        {
                            // Non-Static (Color Change)
                            e.Display.DrawMeshShaded(robot.A6.JointMeshes[i], AddPath.Instance.WorkSpace.DisplayProperties.A6Material);
                        }
                    }
                    else
                    {
                        e.Display.DrawMeshWires(robot.A6.JointMeshes[i], Color.Black);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Draws the tool's meshes, shaded normally or as wires in wireframe mode, where each mesh
        /// uses its own colour instead of black. The loop runs to MeshCount, not to
        /// ToolMeshes.Count, so ToolMeshes, ToolMeshMaterials and ToolMeshColors each need at least
        /// MeshCount entries. Errors are swallowed.
        /// </summary>
        private void DrawRobotToolMeshes(DrawEventArgs e)
        {
            try
            {
                RobotTool tool = AddPath.Instance.WorkSpace.Robot.RobotTool;
                // A tool with no meshes draws nothing, whatever MeshCount says.
                if (tool.ToolMeshes.Count > 0)
                {
                    for (int i = 0; i < tool.MeshCount; i++)
                    {
                        if (e.Display.Viewport.DisplayMode.LocalName.ToLower() != "wireframe")
                        {
                            e.Display.DrawMeshShaded(tool.ToolMeshes[i], tool.ToolMeshMaterials[i]);
                        }
                        else
                        {
                            e.Display.DrawMeshWires(tool.ToolMeshes[i], tool.ToolMeshColors[i]);
                        }

                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Robot drawing runs only when the base and all six axes have meshes and the robot is
        /// marked loaded. Otherwise nothing robot-related draws, including the range breps, TCP
        /// frames and the dimension overlay.
        /// </summary>
        private void DrawRobot(DrawEventArgs e)
        {

            if (AddPath.Instance.WorkSpace.Robot.RobotBase.JointMeshes.Count > 0 && AddPath.Instance.WorkSpace.Robot.A1.JointMeshes.Count > 0 && AddPath.Instance.WorkSpace.Robot.A2.JointMeshes.Count > 0
                && AddPath.Instance.WorkSpace.Robot.A3.JointMeshes.Count > 0 && AddPath.Instance.WorkSpace.Robot.A4.JointMeshes.Count > 0 && AddPath.Instance.WorkSpace.Robot.A5.JointMeshes.Count > 0
                && AddPath.Instance.WorkSpace.Robot.A6.JointMeshes.Count > 0 && AddPath.Instance.WorkSpace.IsRobotLoaded)
            {
                // The robot state is refreshed on every redraw, before any of its parts are read.
                AddPath.Instance.WorkSpace.UpdateRobotState();

                if (AddPath.Instance.WorkSpace.Robot.ShowRobot)
                {
                    DrawRobotMeshes(e);
                }
                if (AddPath.Instance.WorkSpace.Robot.RobotTool.ShowTool)
                {
                    DrawRobotToolMeshes(e);
                }
                // The TCP trace is drawn maroon at width 2, but only when tracing is on and a
                // trace curve exists.
                if (AddPath.Instance.WorkSpace.TraceTCP)
                {
                    if (!(AddPath.Instance.WorkSpace.Robot.TcpTraceCurve is null))
                    {
                        e.Display.DrawCurve(AddPath.Instance.WorkSpace.Robot.TcpTraceCurve, Color.Maroon, 2);
                    }
                }
                if (AddPath.Instance.WorkSpace.Robot.ShowRange)
                {
                    // The back wrist-range set is used only when A3 is below 0 and A1 is below
                    // -90. So A1 -120 with A3 -10 gives the back set, while A1 -120 with A3 5, or
                    // A1 -45 with A3 -10, give the front set. Inner ranges are blue and outer
                    // ranges green, both at 0.8 transparency, and null breps are skipped.
                    if (AddPath.Instance.WorkSpace.Robot.A3.CurrentPosition < 0.0 && AddPath.Instance.WorkSpace.Robot.A1.CurrentPosition < -90.0)
                    {
                        if (!(AddPath.Instance.WorkSpace.Robot.WristInnerRangeBack is null))
                        {
                            e.Display.DrawBrepShaded(AddPath.Instance.WorkSpace.Robot.WristInnerRangeBack, new DisplayMaterial(Color.Blue, 0.8));
                        }

                        if (!(AddPath.Instance.WorkSpace.Robot.WristOuterRangeBack is null))
                        {
                            e.Display.DrawBrepShaded(AddPath.Instance.WorkSpace.Robot.WristOuterRangeBack, new DisplayMaterial(Color.Green, 0.8));
                        }
                    }
                    else
                    {
                        if (!(AddPath.Instance.WorkSpace.Robot.WristInnerRangeFront is null))
                        {
                            e.Display.DrawBrepShaded(AddPath.Instance.WorkSpace.Robot.WristInnerRangeFront, new DisplayMaterial(Color.Blue, 0.8));
                        }

                        if (!(AddPath.Instance.WorkSpace.Robot.WristOuterRangeFront is null))
                        {
                            e.Display.DrawBrepShaded(AddPath.Instance.WorkSpace.Robot.WristOuterRangeFront, new DisplayMaterial(Color.Green, 0.8));
                        }
                    }

                }
                if (AddPath.Instance.WorkSpace.Robot.ShowRobotRoot)
                {
                    Plane robot_RobotBase_Reference = AddPath.Instance.WorkSpace.Robot.RobotRoot;
                    // The label is the title plus the robot root origin, rounded to two decimals.
                    string text = $"Robot Base\n({Math.Round(robot_RobotBase_Reference.OriginX, 2)},   {Math.Round(robot_RobotBase_Reference.OriginY, 2)},   {Math.Round(robot_RobotBase_Reference.OriginZ, 2)})";

                    // The root frame uses grid spacing 50 with five lines and is depth buffered.
                    DrawCPlaneFromPlane(AddPath.Instance.WorkSpace.Robot.RobotRoot, e, 50, 5, Color.Black, 2, text, 12, Color.Black, depthBuffered: true);
                }

                // Tool Position
                if (AddPath.Instance.WorkSpace.Robot.ShowToolTCP)
                {
                    // The TCP frame is drawn at spacing 15 with an empty label.
                    DrawCPlaneFromPlane(AddPath.Instance.WorkSpace.Robot.CurrentToolTCP, e, 15, 5, Color.Black, 2, "", 12, Color.Black, depthBuffered: true);
                }

                if (AddPath.Instance.WorkSpace.Robot.ShowToolTCP)
                {
                    // The TCP origin point is then drawn in front of everything, so it stays
                    // visible inside the tool mesh.
                    e.Display.DepthMode = DepthMode.AlwaysInFront;
                    e.Display.DrawPoint(AddPath.Instance.WorkSpace.Robot.CurrentToolTCP.Origin);
                    e.Display.DepthMode = DepthMode.Default;
                }

                // Flange Position
                if (AddPath.Instance.WorkSpace.Robot.ShowFlangeTCP)
                {
                    // The flange frame is drawn at the same size as the TCP frame, with no label.
                    DrawCPlaneFromPlane(AddPath.Instance.WorkSpace.Robot.CurrentFlangeTCP, e, 15, 5, Color.Black, 2, "", 12, Color.Black, depthBuffered: true);
                }

                // Robot Dimensions
                if (AddPath.Instance.WorkSpace.ShowDimLines)
                {
                    // One flag turns on both the on-screen text and the 3-D dimension lines.
                    DrawRobotAxisText(e);
                    DrawTCPDimensionLines(e);
                }
            }
        }

        /// <summary>
        /// Draws white on-screen text: the six axis angles, the external axes when valid, then the
        /// TCP position and rotation in two columns.
        /// </summary>
        private void DrawRobotAxisText(DrawEventArgs e)
        {
            Robot robot = AddPath.Instance.WorkSpace.Robot;

            RhinoList<RobotAxis> axes = new RhinoList<RobotAxis>() { robot.A1, robot.A2, robot.A3, robot.A4, robot.A5, robot.A6 };

            string label = "";
            for (int i = 0; i < axes.Count; i++)
            {
                // Each axis gets one line rounded to one decimal, so A2 at -45.678 reads "A2
                // -45.7°".
                label += $"A{i + 1} {Math.Round(axes[i].CurrentPosition, 1)}°\n";
            }
            bool axis7 = AddPath.Instance.WorkSpace.Axis7.IsValid;
            // E2 is listed only when E1 is valid as well; a valid Axis8 on its own adds no line.
            bool axis8 = axis7 && AddPath.Instance.WorkSpace.Axis8.IsValid;

            if (axis7)
            {
                // External axes show their position with units taken from the view model instead
                // of degrees.
                label += $"E1 {Math.Round(AddPath.Instance.WorkSpace.Axis7.CurrentPosition, 1)} {AddPath.Instance.AddPathViewModel.E1Units}\n";

                if (axis8)
                {
                    label += $"E2 {Math.Round(AddPath.Instance.WorkSpace.Axis8.CurrentPosition, 1)} {AddPath.Instance.AddPathViewModel.E2Units}\n";
                }
            }

            // Axis Positions
            Point2d axisPosition = new Point2d(10, 30);
            // The label is anchored at screen coordinates 10 across and 30 down, in white 16-pixel
            // text.
            e.Display.Draw2dText(label, Color.White, axisPosition, false, 16, Fonts.NormalFont.Name);

            // Input String
            string referenceFrame = "";
            // Maps the reference index to a name. Any value outside 0 to 3 leaves the name empty,
            // whereas DrawTCPDimensionLines falls back to the base plane.
            switch (AddPath.Instance.AddPathViewModel.TCPPositionReference)
            {
                case 0: referenceFrame = "Base Axis"; break;
                case 1: referenceFrame = "Robot Base"; break;
                case 2: referenceFrame = "World Axis"; break;
                case 3: referenceFrame = "Custom Axis"; break;
            }
            label = $"TCP Position\nReference: {referenceFrame}\n";
            // TCP coordinates come from the view model, rounded to two decimals, each on its own
            // line.
            label += $"X {Math.Round(AddPath.Instance.AddPathViewModel.TCPXmm, 2)} mm\n";
            label += $"Y {Math.Round(AddPath.Instance.AddPathViewModel.TCPYmm, 2)} mm\n";
            label += $"Z {Math.Round(AddPath.Instance.AddPathViewModel.TCPZmm, 2)} mm";
            axisPosition = new Point2d(10, 220);
            e.Display.Draw2dText(label, Color.White, axisPosition, false, 16, Fonts.NormalFont.Name);

            // Input String
            label = $"\n\nRx {Math.Round(AddPath.Instance.AddPathViewModel.TCPCDeg, 1)}°\n";
            label += $"Ry {Math.Round(AddPath.Instance.AddPathViewModel.TCPBDeg, 1)}°\n";
            label += $"Rz {Math.Round(AddPath.Instance.AddPathViewModel.TCPADeg, 1)}°";

            // The rotation block starts with two blank lines and shares the y of 220, so Rx, Ry
            // and Rz land level with the X, Y and Z lines of the position block, 140 pixels to the
            // right. Rx shows C, Ry shows B and Rz shows A.
            axisPosition = new Point2d(150, 220);
            e.Display.Draw2dText(label, Color.White, axisPosition, false, 16, Fonts.NormalFont.Name);
        }

        /// <summary>
        /// Draws 3-D dimension guides from the chosen reference origin to the tool TCP, with
        /// labelled X, Y and Z legs.
        /// </summary>
        private void DrawTCPDimensionLines(DrawEventArgs e)
        {
            Plane referencePlane;
            int reference = AddPath.Instance.AddPathViewModel.TCPPositionReference;
            // Uses the same index mapping as the text overlay; unknown values fall back to the
            // base plane.
            switch (reference)
            {
                case 0:
                    {
                        // Base Plane
                        referencePlane = AddPath.Instance.WorkSpace.Base.CPlane.Plane;
                        break;
                    }
                case 1:
                    {
                        // Robot Base
                        referencePlane = AddPath.Instance.WorkSpace.Robot.RobotRoot;
                        break;
                    }
                case 2:
                    {
                        // World XYZ
                        referencePlane = Plane.WorldXY;
                        break;
                    }
                case 3:
                    {
                        // Custom Plane
                        referencePlane = AddPath.Instance.WorkSpace.CustomPositioningReferencePlane;
                        break;
                    }
                default:
                    {
                        referencePlane = AddPath.Instance.WorkSpace.Base.CPlane.Plane;
                        break;
                    }
            }
            // Guides and labels are drawn in front of geometry and reset to Default at the end.
            e.Display.DepthMode = DepthMode.AlwaysInFront;


            var reference0Pt = referencePlane.Origin;
            Line lineTCP = new Line(reference0Pt, AddPath.Instance.WorkSpace.Robot.CurrentToolTCP.Origin);
            // The box built from the line's bounding box is world-aligned, with the reference
            // origin and the TCP at opposite corners. It is drawn as a thin black wire frame along
            // with the straight line.
            Box boxTCP = new Box(lineTCP.BoundingBox);
            e.Display.DrawBox(boxTCP, Color.Black, 1);
            e.Display.DrawLine(lineTCP, Color.Black,1);

            var reference1Pt = referencePlane.Origin;
            // ClosestParameter gives the TCP's in-plane coordinates u and v. PointAt(u, 0) is the
            // foot on the plane's X axis, and PointAt(u, v) is the TCP projected onto the plane.
            // On WorldXY with the TCP at (300,200,500), u is 300 and v is 200, so the legs run
            // (0,0,0), (300,0,0), (300,200,0), (300,200,500).
            referencePlane.ClosestParameter(AddPath.Instance.WorkSpace.Robot.CurrentToolTCP.Origin, out double u, out double v);
            var referencePlane1Origin = referencePlane.PointAt(u, 0.0);
            var referencePlane2Origin = referencePlane.PointAt(u, v);
            var TCPPt = AddPath.Instance.WorkSpace.Robot.CurrentToolTCP.Origin;

            // The three legs follow the plane's X axis, the plane's Y axis and the plane normal.
            // They are used to place the labels below.
            Line line0 = new Line(reference1Pt, referencePlane1Origin);
            Line line1 = new Line(referencePlane1Origin, referencePlane2Origin);
            Line line2 = new Line(referencePlane2Origin, TCPPt);

            // 1,2,3 Notation
            Plane line1Plane = new Plane(referencePlane);
            // The X label is centred on the X leg's midpoint, shifted 4 units along the plane's Y.
            // u and v are reused from above.
            line1Plane.ClosestParameter(line0.PointAtLength(line0.Length / 2), out u, out v);
            line1Plane.Origin = line1Plane.PointAt(u, v + 4);
            // Labels are 3-D text 50 units high and centred. X is shown in dark red, paired with
            // C.
            e.Display.Draw3dText(new Text3d($"X {Math.Round(AddPath.Instance.AddPathViewModel.TCPXmm, 1)} mm, C {Math.Round(AddPath.Instance.AddPathViewModel.TCPCDeg, 1)}°") { Height = 50, HorizontalAlignment = Rhino.DocObjects.TextHorizontalAlignment.Center }, Color.DarkRed, line1Plane);

            Plane line2Plane = new Plane(referencePlane);
            // The Y label plane starts at the leg's start and turns 90° about its normal, so its X
            // axis follows the reference Y. It then moves to the leg's midpoint, offset 10 along
            // its own Y.
            line2Plane.Origin = line1.From;
            line2Plane.Rotate(RhinoMath.ToRadians(90), line2Plane.ZAxis);
            line2Plane.ClosestParameter(line1.PointAtLength(line1.Length / 2), out u, out v);
            line2Plane.Origin = line2Plane.PointAt(u, v + 10);
            e.Display.Draw3dText(new Text3d($"Y {Math.Round(AddPath.Instance.AddPathViewModel.TCPYmm, 1)} mm, B {Math.Round(AddPath.Instance.AddPathViewModel.TCPBDeg, 1)}°") { Height = 50, HorizontalAlignment = Rhino.DocObjects.TextHorizontalAlignment.Center }, Color.DarkGreen, line2Plane);

            Plane line3Plane = new Plane(referencePlane);
            line3Plane.Origin = line1.From;
            line3Plane.Rotate(RhinoMath.ToRadians(90), line3Plane.ZAxis);
            // An extra -90° turn about its own Y axis swings the plane's X axis onto the reference
            // normal, so the Z label runs along the vertical leg.
            line3Plane.Rotate(RhinoMath.ToRadians(-90), line3Plane.YAxis);
            line3Plane.ClosestParameter(line2.PointAtLength(line2.Length / 2), out u, out v);
            line3Plane.Origin = line3Plane.PointAt(u, v + 10);
            e.Display.Draw3dText(new Text3d($"Z {Math.Round(AddPath.Instance.AddPathViewModel.TCPZmm, 1)} mm, A {Math.Round(AddPath.Instance.AddPathViewModel.TCPADeg, 1)}°") { Height = 50, HorizontalAlignment = Rhino.DocObjects.TextHorizontalAlignment.Center }, Color.DarkBlue, line3Plane);

            // Restores Default depth mode for drawing that follows.
            e.Display.DepthMode = DepthMode.Default;
        }

        /// <summary>
        /// Draws a plane's three axes as lines GridLineCount × 5 units long, whatever the
        /// GridSpacing, so 15 grid lines give 75-unit axes. The origin is drawn as a round point.
        /// Depth mode is changed, and restored, only when depthBuffered is false.
        /// </summary>
        private void DrawPlaneFromCPlane(ConstructionPlane c, DrawEventArgs e, Color pointColor, int pointSize, bool depthBuffered)
        {
            if (!depthBuffered)
            { e.Display.DepthMode = DepthMode.AlwaysInFront; }

            // X (Red) Axis
            Line line = new Line(c.Plane.Origin, c.Plane.XAxis, c.GridLineCount * 5.0);
            e.Display.DrawLine(line, c.GridXColor, 2);

            // Y (Green) Axis
            line = new Line(c.Plane.Origin, c.Plane.YAxis, c.GridLineCount * 5.0);
            e.Display.DrawLine(line, c.GridYColor, 2);

            // Z (Blue) Axis
            line = new Line(c.Plane.Origin, c.Plane.ZAxis, c.GridLineCount * 5.0);
            e.Display.DrawLine(line, c.GridZColor, 2);

            // Draw Origin Point
            e.Display.DrawPoint(c.Plane.Origin, PointStyle.RoundSimple, pointSize, pointColor);


            if (!depthBuffered)
            { e.Display.DepthMode = DepthMode.Default; }
        }

        /// <summary>
        /// Builds a temporary construction plane with the given spacing and line count, draws it,
        /// and puts the label in white, centred on the origin. It always ends by setting depth mode
        /// to Default, whether or not it changed it, so callers get Default back.
        /// </summary>
        private void DrawCPlaneFromPlane(Plane plane, DrawEventArgs e, int gridSpacing, int lineCount, Color pointColor, int pointSize, string label, int fontsize, Color fontColor, bool depthBuffered)
        {
            var cPlane = new ConstructionPlane()
            {
                Plane = plane,
                GridLineCount = lineCount,
                GridSpacing = gridSpacing,
                ShowAxes = true,
                ShowZAxis = true,
                Name = label,
                DepthBuffered = depthBuffered
            };
            if (!depthBuffered)
            { e.Display.DepthMode = DepthMode.AlwaysInFront; }

            e.Display.DrawConstructionPlane(cPlane);
            e.Display.Draw2dText(cPlane.Name, Color.White, plane.Origin, true, fontsize, Fonts.NormalFont.Name);


            e.Display.DepthMode = DepthMode.Default;
        }
        /// <summary>
        /// Draws the world-axis construction plane and its name in front of geometry. Before
        /// drawing, it sets ShowZAxis to false on the shared world-axis CPlane, so the work-space
        /// object is changed on every frame.
        /// </summary>
        private void DrawWorldAxis(DrawEventArgs e)
        {
            int fontSize = 16;
            e.Display.DepthMode = DepthMode.AlwaysInFront;

            // Origin Point
            var plane = AddPath.Instance.WorkSpace.WorldAxis.CPlane.Plane;
            // plane is a value copy of the world-axis plane, so moving its origin leaves the work
            // space untouched. The label point is shifted -(2·16+10) = -42 along the copy's X and
            // -5 along its Y.
            e.Display.DrawPoint(plane.Origin);

            // Text
            plane.Origin = plane.PointAt(-(2 * fontSize + 10), -5.0, 0);
            plane.Rotate(RhinoMath.ToRadians(90), plane.ZAxis);
            AddPath.Instance.WorkSpace.WorldAxis.CPlane.ShowZAxis = false;

            e.Display.DrawConstructionPlane(AddPath.Instance.WorkSpace.WorldAxis.CPlane);
            e.Display.Draw2dText(AddPath.Instance.WorkSpace.WorldAxis.CPlane.Name, Color.White, plane.Origin, false, fontSize, Fonts.NormalFont.Name);

            e.Display.DepthMode = DepthMode.Default;
        }
        /// <summary>
        /// Draws a given construction plane plus its origin point and label.
        /// </summary>
        private void DrawBaseAxis(ConstructionPlane c, DrawEventArgs e, Color pointColor, int pointSize, string label, int fontsize, Color fontColor, bool depthBuffered)
        {
            if (!depthBuffered)
            { e.Display.DepthMode = DepthMode.AlwaysInFront; }

            // The DepthBuffered value is written onto the caller's ConstructionPlane object
            // itself, so it stays set on that object after this method returns.
            c.DepthBuffered = depthBuffered;
            e.Display.DrawConstructionPlane(c);

            // Point
            e.Display.DrawPoint(c.Plane.Origin);

            // Text
            var plane = c.Plane;
            plane.Rotate(RhinoMath.ToRadians(90), plane.ZAxis);
            // The label point is placed from the unrotated c.Plane at -(2·fontsize+10) along its X
            // and -5 along its Y. With the fontsize of 16 passed from DrawWorkSpace, that is -42.
            plane.Origin = c.Plane.PointAt(-(2 * fontsize + 10), -5.0, 0);
            // Blank or whitespace labels are skipped; only the axes and the point are drawn.
            if (!string.IsNullOrWhiteSpace(label))
            {
                e.Display.Draw2dText(label, fontColor, plane.Origin, false, fontsize, Fonts.NormalFont.Name);
            }


            // Depth mode is set to Default at the end, whatever depthBuffered was.
            e.Display.DepthMode = DepthMode.Default;
        }
    }


}
