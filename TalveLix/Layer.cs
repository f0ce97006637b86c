/*
 * Plans one ply of a tape layup on its parent Layup. It holds per-ply process settings seeded from
 * the parent, turns the layup area into tool-path curves, builds one Pass per curve, and saves or
 * loads itself through ArchivableDictionary. PlanLayer drives the flow: it prepares the parent's
 * united surfaces and meshes, picks a curve generator by planner mode, orients the curves,
 * generates the passes and lifts them to the ply's height. Several setters have side effects: they
 * flag IsReplanNeeded, push values into passes, or make IsValid re-check the parent. The
 * generators share AddPath.Instance's conduit PlanningCurves for on-screen progress.
 */
using RhinoMath = Rhino.RhinoMath;
using Rhino;
using Rhino.Collections;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.Input;
using Rhino.Input.Custom;
using System;
using System.Linq;
using System.Threading;
using System.Windows;

namespace TalveLix
{
    public partial class Layer
    {
        private string fiberMaterial;
        private int layerNumber;
        private Layup parentLayup;
        private double layerOrientation;
        /// <summary>
        /// Passes in lay-down order; PlanLayer and FlipPassOrder keep each PassNumber equal to the
        /// pass's index.
        /// </summary>
        private RhinoList<Pass> passList;
        /// <summary>
        /// Exposed as LayerArea. PlanLayer copies the parent's LayupArea into it, and the winding
        /// planner looks up faces on it.
        /// </summary>
        private Brep layerSurface;
        /// <summary>
        /// Exposed as BoundaryArea. Curved preplanned curves are extended along the surface only
        /// when this is non-null.
        /// </summary>
        private Brep boundarySurface;
        private bool supressLayer;
        /// <summary>
        /// Sum of pass layup lengths, which EstimateTapeLength describes as millimetres; the parent
        /// keeps its own total in this value divided by 1000.
        /// </summary>
        private double totalTapeLength;
        private int passCount;
        /// <summary>
        /// The stored curve is reused by later plans without prompting, and the ply two numbers
        /// above reads it as its staggering base.
        /// </summary>
        private Curve referenceCurve;
        /// <summary>
        /// When true, reference offsets add half a course spacing, that is (TapeWidth + Gaps) / 2.
        /// </summary>
        private bool isReferenceCurveBrepEdge;
        private bool isStaggered;
        private LayerVisualization visualization;
        /// <summary>
        /// Stays false during construction, loading and planning, which keeps the replan hooks in
        /// the setters quiet.
        /// </summary>
        private bool isValid;
        private bool isFlipped;
        private double manufacturingExcess;
        private double gaps;
        private double overtravelLength;
        private double toolTilt;
        /// <summary>
        /// Percentage of one course spacing, clamped to 0..100 by its setter.
        /// </summary>
        private double staggeringValue;
        private double approachHeight;
        private double approachAngle;
        private double retractHeight;
        private double retractAngle;
        private double approachSpeed;
        private double preCutSpeed;
        private double postCutSpeed;
        private double travelSpeed;
        private double reducedSpeed;
        private double homingSpeed;
        private double linearAcceleration;
        private double rotationalAcceleration;
        private double extrudeSpeed;
        private double runwaySpeed;
        private double toolRotationSpeed;
        private double heaterSetting;
        private int returnStrategy;
        private Plane homePosition;
        private bool useCustomHomePosition;
        private bool isModified;
        private bool isReplanNeeded;
        /// <summary>
        /// 0 sections the mesh automatically and 2 uses a picked curve; any other value makes
        /// GetReferenceCurve report ReferenceCurveError.
        /// </summary>
        private int referenceCurveStrategy;
        private bool autoReferenceUseOnlyLayupArea;
        private double extendCurveMarchingDis;
        private double extendToEdgeMarchingDis;
        private double offsetOnMeshMarchingDis;
        /// <summary>
        /// Used as the hole tolerance in SplitCurveUsingHolesOnBrep. A jump larger than this
        /// between kept neighbouring points splits a course.
        /// </summary>
        private double gapDefinition;
        /// <summary>
        /// Sampling step and edge-distance tolerance for SplitCurveUsingHolesOnBrep.
        /// </summary>
        private double splitCurveUsingHolesTolerence;
        /// <summary>
        /// Clamped to -100..100; ApplySawToothing scales its computed distance by this value / 100.
        /// </summary>
        private int sawToothLevel;
        private int manufacturingExcessEnd;
        private double frameDistance;
        /// <summary>
        /// Exposed as MaxAllowedCurvatureChange and pushed into every pass.
        /// </summary>
        private double maxCurvatureRadius;
        private int framePlanningStrategy;
        private double motionPathMaxDeviation;
        private double motionPathMinDeviation;
        private double motionPathMeanDeviation;

        public string FiberMaterial
        {
            get { return fiberMaterial; }
            set { fiberMaterial = value; }
        }

        public int LayerNumber
        {
            get { return layerNumber; }
            set { layerNumber = value; }
        }

        public Layup ParentLayup
        {
            get { return parentLayup; }
            set { parentLayup = value; }
        }

        public RhinoList<Pass> PassList
        {
            get { return passList; }
            set { passList = value; }
        }

        public Brep LayerArea
        {
            get { return layerSurface; }
            set { layerSurface = value; }
        }

        /// <summary>
        /// Suppression changes both the layup time estimate and the stack height, so the setter
        /// refreshes both on every set.
        /// </summary>
        public bool SupressLayer
        {
            get { return supressLayer; }
            set
            {
                supressLayer = value;
                if (parentLayup != null)
                    parentLayup.RecalculateEstimatedLayupTime();
                // Runs after the flag is stored because AdjustTopLayersForThickness reads
                // SupressLayer to choose the sign of the shift.
                AdjustTopLayersForThickness();
            }
        }

        /// <summary>
        /// Adjusts the layers above the current layer to accomadate for reduction in thickness due
        /// to suppressing/not suppressing the current layer. 
        /// </summary>
        private void AdjustTopLayersForThickness()
        {
            // Nothing shifts without a parent. An invalid ply also returns early, so construction
            // and LoadLayer, where IsValid is still false, never move other plies.
            Layup parent = ParentLayup;
            if (parent == null)
                return;

            Layer thisLayer = this;
            if (thisLayer == null || !thisLayer.IsValid)
                return;

            // The position is found by LayerNumber, not by reference. A ply that is not yet in
            // LayerList gets index -1 and moves nothing.
            var currentIndex = parent.LayerList.FindIndex(l => l.LayerNumber == LayerNumber);
            if (currentIndex == -1)
                return;

            // Suppressing removes one tape thickness from the stack and unsuppressing restores it.
            // With TapeThickness 0.2, each later ply shifts by -0.2 on suppress and by +0.2 on
            // unsuppress.
            var offset = thisLayer.SupressLayer ? -parent.TapeThickness : parent.TapeThickness;
            // Only entries after this one in LayerList are moved, so the list order is treated as
            // the stacking order.
            for (int i = currentIndex + 1; i < parent.LayerList.Count; i++)
            {
                parent.LayerList[i].OffsetLayerForThickness(offset);
            }

            // Redraws so the shifted tapes show at once.
            AddPath.RedrawViews();
        }

        public double TotalTapeLength
        {
            get { return totalTapeLength; }
            set { totalTapeLength = value; }
        }

        public int PassCount
        {
            get { return passCount; }
            set { passCount = value; }
        }

        public LayerVisualization Visualization
        {
            get { return visualization; }
            set { visualization = value; }
        }

        public Brep BoundaryArea
        {
            get { return boundarySurface; }
            set { boundarySurface = value; }
        }

        public bool IsStaggered
        {
            get { return isStaggered; }
            set { isStaggered = value; }
        }

        public bool IsValid
        {
            get { return isValid; }
            set
            {
                isValid = value;
                // Dereferences parentLayup without a check, so a ply needs a parent before IsValid
                // is set. Every set, even to the same value, recomputes the parent's IsValid
                // through CheckIfValid.
                parentLayup.IsValid = parentLayup.CheckIfValid();
            }
        }

        public bool IsFlipped
        {
            get { return isFlipped; }
            set { isFlipped = value; }
        }

        public Curve ReferenceCurve
        {
            get { return referenceCurve; }
            set { referenceCurve = value; }
        }

        public double LayerOrientation
        {
            get { return layerOrientation; }
            set
            {
                layerOrientation = value;
                // Orientation, excess, overtravel, gap, staggering and saw-tooth changes only
                // raise IsReplanNeeded, and only while the ply is valid. The actual replanning
                // waits for PlanLayer, which clears the flag on success.
                if (isValid)
                {
                    IsReplanNeeded = true;
                }
            }
        }

        public double ManufacturingExcess
        {
            get { return manufacturingExcess; }
            set
            {
                manufacturingExcess = value;
                if (isValid)
                {
                    IsReplanNeeded = true;
                }
            }
        }

        public double OvertravelLength
        {
            get { return overtravelLength; }
            set
            {
                overtravelLength = value;
                if (isValid)
                {
                    IsReplanNeeded = true;
                }
            }
        }

        public double ToolTilt
        {
            get { return toolTilt; }
            set
            {
                toolTilt = value;
                // Unlike the flagged settings, tilt is written straight into the existing frames,
                // so it needs no replan.
                ApplyToolTiltToFrames();
            }
        }

        public double StaggeringValue
        {
            get { return staggeringValue; }
            set
            {
                // Clamped as a percentage: 150 becomes 100 and -5 becomes 0. GetReferenceCurve
                // shifts by this value / 100 of one spacing.
                staggeringValue = Math.Max(0, value);
                staggeringValue = Math.Min(100, staggeringValue);
                if (isValid)
                {
                    IsReplanNeeded = true;
                }
            }
        }

        public double ApproachHeight
        {
            get { return approachHeight; }
            set
            {
                approachHeight = value;
                if (IsValid)
                {
                    // Approach and retract changes rebuild the passes' approach and retract frames
                    // at once instead of flagging a replan. They then refresh the parent's time
                    // estimate; the null-conditional call tolerates a ply without a parent.
                    ReplanApproachRetract();
                    parentLayup?.RecalculateEstimatedLayupTime();
                }
            }
        }

        public double ApproachAngle
        {
            get { return approachAngle; }
            set
            {
                approachAngle = value;
                if (IsValid)
                {
                    ReplanApproachRetract();
                    parentLayup?.RecalculateEstimatedLayupTime();
                }
            }
        }

        public double RetractHeight
        {
            get { return retractHeight; }
            set
            {
                retractHeight = value;
                if (IsValid)
                {
                    ReplanApproachRetract();
                    parentLayup?.RecalculateEstimatedLayupTime();
                }
            }
        }

        public double RetractAngle
        {
            get { return retractAngle; }
            set
            {
                retractAngle = value;
                if (IsValid)
                {
                    ReplanApproachRetract();
                    parentLayup?.RecalculateEstimatedLayupTime();
                }
            }
        }

        public int ReturnStrategy
        {
            get { return returnStrategy; }
            set
            {
                returnStrategy = value;
                if (IsValid)
                {
                    // Copies the new strategy into every pass at once rather than flagging a
                    // replan.
                    ReplanPassRobotFrames();
                }
            }
        }

        public double Gaps
        {
            get { return gaps; }
            set
            {
                gaps = value;
                if (isValid)
                {
                    IsReplanNeeded = true;
                }
            }
        }

        /// <summary>
        /// Speed, acceleration and heater values are plain stored values with no side effects; the
        /// constructor seeds them from the parent and SaveLayer and LoadLayer persist them.
        /// </summary>
        public double ApproachSpeed
        {
            get { return approachSpeed; }
            set { approachSpeed = value; }
        }

        public double ToolRotationSpeed
        {
            get { return toolRotationSpeed; }
            set { toolRotationSpeed = value; }
        }

        public double PreCutSpeed
        {
            get { return preCutSpeed; }
            set { preCutSpeed = value; }
        }

        public double PostCutSpeed
        {
            get { return postCutSpeed; }
            set { postCutSpeed = value; }
        }

        public double LinearAcceleration
        {
            get { return linearAcceleration; }
            set { linearAcceleration = value; }
        }

        public double RotationalAcceleration
        {
            get { return rotationalAcceleration; }
            set { rotationalAcceleration = value; }
        }

        public double ReducedSpeed
        {
            get { return reducedSpeed; }
            set { reducedSpeed = value; }
        }

        public double ExtrudeSpeed
        {
            get { return extrudeSpeed; }
            set { extrudeSpeed = value; }
        }

        public double RunwaySpeed
        {
            get { return runwaySpeed; }
            set { runwaySpeed = value; }
        }

        public double TravelSpeed
        {
            get { return travelSpeed; }
            set { travelSpeed = value; }
        }

        public double HomingSpeed
        {
            get { return homingSpeed; }
            set { homingSpeed = value; }
        }

        public double HeaterIntensity
        {
            get { return heaterSetting; }
            set { heaterSetting = value; }
        }

        public Plane HomePosition
        {
            get { return homePosition; }
            set { homePosition = value; }
        }

        public bool IsModified
        {
            get { return isModified; }
            set { isModified = value; }
        }

        public bool UseCustomHomePosition
        {
            get { return useCustomHomePosition; }
            set { useCustomHomePosition = value; }
        }

        /// <summary>
        /// Raised by the flagged setters while the ply is valid, cleared by PlanLayer after a
        /// successful plan, and persisted by SaveLayer.
        /// </summary>
        public bool IsReplanNeeded
        {
            get { return isReplanNeeded; }
            set { isReplanNeeded = value; }
        }

        public double ExtendCurveMarchingDis
        {
            get { return extendCurveMarchingDis; }
            set { extendCurveMarchingDis = value; }
        }

        public double ExtendToEdgeMarchingDis
        {
            get { return extendToEdgeMarchingDis; }
            set { extendToEdgeMarchingDis = value; }
        }

        public double OffsetOnMeshMarchingDis
        {
            get { return offsetOnMeshMarchingDis; }
            set { offsetOnMeshMarchingDis = value; }
        }

        public double GapDefinition
        {
            get { return gapDefinition; }
            set { gapDefinition = value; }
        }

        public int ReferenceCurveStrategy
        {
            get { return referenceCurveStrategy; }
            set { referenceCurveStrategy = value; }
        }

        public int SawToothLevel
        {
            get { return sawToothLevel; }
            set
            {
                // Positive values make ApplySawToothing extend path ends and negative values trim
                // them. For example, -50 trims half of the computed saw-tooth distance.
                sawToothLevel = Math.Max(-100, value);
                sawToothLevel = Math.Min(sawToothLevel, 100);
                if (IsValid)
                {
                    IsReplanNeeded = true;
                }
            }
        }

        public int ManufacturingExcessEnd
        {
            get { return manufacturingExcessEnd; }
            set { manufacturingExcessEnd = value; }
        }

        public double FrameDistance
        {
            get { return frameDistance; }
            set
            {
                frameDistance = value;
                // Applied to every pass whether or not the ply is valid. passList must already
                // exist, which the constructor ensures before it sets this.
                PassList.ForEach(p => p.FrameDistance = value);
            }
        }

        public double SplitCurveUsingHolesTolerence
        {
            get { return splitCurveUsingHolesTolerence; }
            set { splitCurveUsingHolesTolerence = value; }
        }

        public bool IsReferenceCurveBrepEdge
        {
            get { return isReferenceCurveBrepEdge; }
            set { isReferenceCurveBrepEdge = value; }
        }

        public double MaxAllowedCurvatureChange
        {
            get { return maxCurvatureRadius; }
            set
            {
                maxCurvatureRadius = value;
                // Like FrameDistance, this is pushed into every existing pass regardless of
                // validity.
                PassList.ForEach(p => p.MaxAllowedCurvatureChange = value);
            }
        }

        public int FramePlanningStrategy
        {
            get { return framePlanningStrategy; }
            set
            {
                framePlanningStrategy = value;
                if (IsValid)
                {
                    // Passes receive the strategy here only while the ply is valid; otherwise
                    // PlanLayer hands it to each new pass.
                    PassList.ForEach(p => p.FramePlanningStrategy = value);
                    AddPath.RedrawViews();
                }
            }
        }

        public double MotionPathMeanDeviation
        {
            get { return motionPathMeanDeviation; }
            set { motionPathMeanDeviation = value; }
        }

        public double MotionPathMaxDeviation
        {
            get { return motionPathMaxDeviation; }
            set { motionPathMaxDeviation = value; }
        }

        public double MotionPathMinDeviation
        {
            get { return motionPathMinDeviation; }
            set { motionPathMinDeviation = value; }
        }

        public bool AutoReferenceUseOnlyLayupArea
        {
            get { return autoReferenceUseOnlyLayupArea; }
            set { autoReferenceUseOnlyLayupArea = value; }
        }
        /// <summary>
        /// Layer constructor which initializes all parameters of the layer including layup 
        /// orientation, speed, home position etc.
        /// </summary>
        /// <param name="parent"></param>
        public Layer(Layup parent)
        {
            // The parent is dereferenced below, so a null parent throws. Fields are assigned
            // before the property block because several setters read passList and parentLayup.
            fiberMaterial = string.Empty;
            layerNumber = 0;
            parentLayup = parent;
            layerOrientation = 0;
            passList = new RhinoList<Pass>();
            layerSurface = null;
            boundarySurface = null;
            supressLayer = false;

            totalTapeLength = 0;
            passCount = 0;
            referenceCurve = null;
            visualization = new LayerVisualization();
            isModified = false;

            // These setters run while isValid is still false, so no replan is flagged and ToolTilt
            // touches no frames. The seeded copies are what CheckIfModifiedFromLayup later
            // compares against the parent.
            Gaps = parentLayup.InterPassGap;
            ManufacturingExcess = parentLayup.ManufacturingExcess;
            OvertravelLength = parentLayup.OverTravelLength;
            ToolTilt = parentLayup.ToolTilt;
            StaggeringValue = parentLayup.StaggeringValue;

            ApproachHeight = parentLayup.ApproachHeight;
            ApproachAngle = parentLayup.ApproachAngle;
            RetractHeight = parentLayup.RetractHeight;
            RetractAngle = parentLayup.RetractAngle;
            ReturnStrategy = parentLayup.ReturnStrategy;
            ApproachSpeed = parentLayup.ApproachSpeed;
            PreCutSpeed = parentLayup.PreCutSpeed;
            PostCutSpeed = parentLayup.PostCutSpeed;
            TravelSpeed = parentLayup.TravelSpeed;
            ReducedSpeed = parentLayup.ReducedSpeed;
            HomingSpeed = parentLayup.HomingSpeed;
            LinearAcceleration = parentLayup.LinearAcceleration;
            RotationalAcceleration = parentLayup.RotationalAcceleration;
            ExtrudeSpeed = parentLayup.ExtrudeSpeed;
            RunwaySpeed = parentLayup.RunwaySpeed;
            ToolRotationSpeed = parentLayup.ToolRotationSpeed;
            HeaterIntensity = parentLayup.HeaterIntensity;

            // The default home position comes from the shared workspace on AddPath.Instance, not
            // from the parent layup.
            HomePosition = AddPath.Instance.WorkSpace.HomePosition;
            useCustomHomePosition = false;
            IsReplanNeeded = false;
            referenceCurveStrategy = 0;
            isReferenceCurveBrepEdge = false;
            // Step sizes for the curved planner: surface extension 0.1 and edge search 0.05, then
            // a mesh offset step of 0.1, a split sampling step of 0.2 and a gap of 15 that splits
            // a course.
            extendCurveMarchingDis = 0.1;
            extendToEdgeMarchingDis = 0.05;

            gapDefinition = 15;
            offsetOnMeshMarchingDis = 0.1;
            splitCurveUsingHolesTolerence = 0.2;
            // Goes through the clamp; 100 applies the full computed saw-tooth extension.
            SawToothLevel = 100;
            manufacturingExcessEnd = 3;
            // These setters push into the still empty pass list, so here they only set the fields.
            FrameDistance = 10;
            MaxAllowedCurvatureChange = 1;
            FramePlanningStrategy = 0;

            MotionPathMinDeviation = 0;
            MotionPathMaxDeviation = 0;
            MotionPathMeanDeviation = 0;
            autoReferenceUseOnlyLayupArea = false;
        }
        /// <summary>
        /// Applies the tool tilt angle to the generated pass frames to check for validity.
        /// </summary>
        private void ApplyToolTiltToFrames()
        {
            // Frames are touched only on a valid ply. Every frame of every pass gets Roty set to
            // the tilt, replacing its previous Y rotation.
            if (IsValid)
            {
                PassList.ForEach(p => p.RobotFramesList.ForEach(f => f.Roty = ToolTilt));
            }
        }

        /// <summary>
        /// Extends a input curve to the edges of the combined layup area in both directions.
        /// </summary>
        /// <param name="combinedLayupArea">The layup area as brep</param>
        /// <param name="inputCurve"> The test Curve</param>
        /// <param name="marchingDistance"> The distance to marching along the edges while search for the edges   </param>
        /// <returns></returns>
        private Curve ExtendCurveToLayupAreaEdges(Brep combinedLayupArea, Curve inputCurve, double marchingDistance)
        {
            try
            {
                // A missing brep returns the input unchanged. Later failures return null, and
                // callers fall back to their own curve through ??.
                if (combinedLayupArea == null)
                {
                    return inputCurve;
                }

                var curveStart = inputCurve.PointAtStart;
                var curveEnd = inputCurve.PointAtEnd;
                var startTangent = inputCurve.TangentAtStart;
                var endTangent = inputCurve.TangentAtEnd;
                var frameStart = new Plane();
                var frameEnd = new Plane();

                // Each end is projected onto the brep, and the returned normal becomes the frame's
                // Z. The frame then has X along the curve tangent and Y across it on the surface.
                // A failed projection returns null for the whole extension.
                if (!combinedLayupArea.ClosestPoint(curveStart, out Point3d closestPt, out ComponentIndex ci, out double s, out double t, 0, out Vector3d closestVec))
                    return null;

                frameStart.Origin = closestPt;
                frameStart.XAxis = startTangent;
                frameStart.ZAxis = closestVec;
                frameStart.YAxis = Vector3d.CrossProduct(frameStart.ZAxis, frameStart.XAxis);

                if (!combinedLayupArea.ClosestPoint(curveEnd, out closestPt, out ci, out s, out t, 0, out closestVec))
                    return null;

                frameEnd.Origin = closestPt;
                frameEnd.XAxis = endTangent;
                frameEnd.ZAxis = closestVec;
                frameEnd.YAxis = Vector3d.CrossProduct(frameEnd.ZAxis, frameEnd.XAxis);

                // Two frames march outward: the start frame backward along -X and the end frame
                // forward along +X. Each point list begins with its projected end point.
                var marchingPlane = new Plane(frameStart);
                var extendedCurveStrt = new RhinoList<Point3d>() { marchingPlane.Origin };

                var XaxisMarchingPlane = new Plane(frameEnd);
                var extendedCurveEnd = new RhinoList<Point3d>() { XaxisMarchingPlane.Origin };

                var failsafe = 0;
                var edges = combinedLayupArea.DuplicateNakedEdgeCurves(true, true);
                // a march longer than all the naked edges together goes round without nearing one
                var maxMarchingSteps = edges.Sum(e => e.GetLength()) / marchingDistance;

                // Caps each march at the total naked-edge length divided by the step. For example,
                // edges totalling 400 with a 0.05 step allow up to 8000 steps per side.
                while (failsafe <= maxMarchingSteps)
                {
                    // Steps one marching distance behind the start frame, then projects the point
                    // back onto the surface.
                    var nextPt = marchingPlane.PointAt(-marchingDistance, 0, 0);

                    if (!combinedLayupArea.ClosestPoint(nextPt, out Point3d closestPlanePt, out ci, out s, out t, 0, out Vector3d closestPlaneVec))
                        break;

                    // Measures the distance from the stepped point to the nearest naked edge by
                    // scanning every edge; edges.First() seeds the minimum.
                    var closestPoint = new Point3d();
                    var curveIndex = 0.0;
                    edges.First().ClosestPoint(nextPt, out curveIndex);
                    closestPoint = edges.First().PointAt(curveIndex);

                    if (!closestPoint.IsValid)
                        break;

                    var minDistance = closestPoint.DistanceTo(nextPt);

                    for (int j = 1; j < edges.Length; j++)
                    {
                        edges[j].ClosestPoint(nextPt, out curveIndex);
                        var testPt = edges[j].PointAt(curveIndex);
                        if (testPt.IsValid)
                        {
                            double distance = testPt.DistanceTo(nextPt);
                            if (distance < minDistance)
                            {
                                closestPoint = testPt;
                                minDistance = distance;
                            }
                        }
                    }

                    var lastPoint = extendedCurveStrt.First;
                    var lastDistance = lastPoint.DistanceTo(closestPlanePt);
                    // Stops when the stepped point is within one step of the outline, or when its
                    // projection lies less than half a step from the last kept point, so the
                    // surface does not continue that way. With step 0.05, a projection 0.02 from
                    // the last point stops the march.
                    if (minDistance < marchingDistance || lastDistance < marchingDistance / 2)
                        break;

                    // Moves the frame to the projected point and tilts its Z to the new surface
                    // normal, which keeps -X tangent on curved areas. Prepending keeps the list in
                    // curve order.
                    var xPlaneNew = new Plane(marchingPlane);
                    xPlaneNew.Origin = closestPlanePt;

                    var axis = closestPlaneVec;
                    var xform = Transform.Rotation(xPlaneNew.ZAxis, axis, xPlaneNew.Origin);
                    xPlaneNew.Transform(xform);
                    extendedCurveStrt.Insert(0, xPlaneNew.Origin);
                    marchingPlane = xPlaneNew;
                    failsafe++;
                }

                failsafe = 0;
                while (failsafe <= maxMarchingSteps)
                {
                    // Mirror of the start march: it steps forward along +X and appends points.
                    var nextPt = XaxisMarchingPlane.PointAt(marchingDistance, 0, 0);

                    if (!combinedLayupArea.ClosestPoint(nextPt, out Point3d closestPlanePt, out ci, out s, out t, 0, out Vector3d closestPlaneVec))
                        break;

                    var closestPoint = new Point3d();
                    var curveIndex = 0.0;
                    edges.First().ClosestPoint(nextPt, out curveIndex);
                    closestPoint = edges.First().PointAt(curveIndex);

                    if (!closestPoint.IsValid)
                        break;

                    var minDistance = closestPoint.DistanceTo(nextPt);

                    for (int j = 1; j < edges.Length; j++)
                    {
                        edges[j].ClosestPoint(nextPt, out curveIndex);
                        var testPt = edges[j].PointAt(curveIndex);
                        if (testPt.IsValid)
                        {
                            double distance = testPt.DistanceTo(nextPt);
                            if (distance < minDistance)
                            {
                                closestPoint = testPt;
                                minDistance = distance;
                            }
                        }
                    }

                    var lastPoint = extendedCurveEnd.Last;
                    var lastDistance = lastPoint.DistanceTo(closestPlanePt);
                    if (minDistance < marchingDistance || lastDistance < marchingDistance / 2)
                        break;

                    var xPlaneNew = new Plane(XaxisMarchingPlane);
                    xPlaneNew.Origin = closestPlanePt;

                    var axis = closestPlaneVec;
                    var xform = Transform.Rotation(xPlaneNew.ZAxis, axis, xPlaneNew.Origin);
                    xPlaneNew.Transform(xform);
                    extendedCurveEnd.Add(xPlaneNew.Origin);
                    XaxisMarchingPlane = xPlaneNew;
                    failsafe++;
                }

                // Builds the result from the start extension, then interior samples of the input
                // curve, then the end extension. A degree-1 interpolation joins them with straight
                // segments.
                var ptList = new RhinoList<Point3d>();
                ptList.AddRange(extendedCurveStrt);
                // Takes about one interior sample per unit of length. A 120.7 long curve gives 120
                // segments and 119 interior points, since the ends are excluded. When this yields
                // null, the curve is sampled every 0.1 instead.
                var divCurve = inputCurve.DivideByCount((int)inputCurve.GetLength(), false);
                if (divCurve == null)
                    divCurve = inputCurve.DivideByLength(0.1, false);

                foreach (var p in divCurve)
                {
                    ptList.Add(inputCurve.PointAt(p));
                }

                ptList.AddRange(extendedCurveEnd);
                var extendedCurve = Curve.CreateInterpolatedCurve(ptList, 1, CurveKnotStyle.Uniform);
                if (extendedCurve == null)
                    return null;

                return extendedCurve;
            }
            catch (Exception e)
            {
                AddPath.ShowMessage(e.ToString());
                return null;
            }
        }
        /// <summary>
        /// Gets the closest point on the layup surface and the associated surface normal given a 
        /// test point.
        /// </summary>
        /// <param name="testPoint"></param>
        /// <param name="closestPt"></param>
        /// <param name="norm"></param>
        /// <returns></returns>
        public bool GetClosestPointNormal(Point3d testPoint, out Point3d closestPt, out Vector3d norm)
        {
            bool returnResult;
            // Without a combined brep the mesh alone answers. Mesh.ClosestPoint returns a face
            // index, or -1 on failure.
            if (parentLayup.CombinedBrep == null)
            {
                int result = parentLayup.CombinedMesh.ClosestPoint(testPoint, out closestPt, out norm, 0);
                returnResult = result != -1;
            }
            else
            {
                // With a brep, the brep supplies the point and normal. When the point lands on a
                // brep edge, the normal is replaced by the mesh normal at the same test point
                // while the brep point is kept. The returned flag reflects only the brep
                // projection.
                returnResult = parentLayup.CombinedBrep.ClosestPoint(testPoint, out closestPt, out ComponentIndex comInd, out double s,
                                                          out double t, 0, out norm);
                if (returnResult && comInd.ComponentIndexType == ComponentIndexType.BrepEdge)
                {
                    parentLayup.CombinedMesh.ClosestPoint(testPoint, out Point3d closestTestPt, out norm, 0);
                }
            }
            return returnResult;
        }
        /// <summary>
        /// Offsets a given input curve along a surface mesh. The mesh gradually reduces/increases 
        /// mesh offset by the marching distance until a total offset distance is reached.
        /// </summary>
        /// <param name="inputMesh">Input surface mesh</param>
        /// <param name="inputCurve">Input reference curve</param>
        /// <param name="totalOffset">The total distance to offset the curve along the mesh</param>
        /// <param name="marchingDistance">The marching distance used to calculate the intermediate offset distances</param>
        /// <returns>An offset polylinecurve</returns>
        private Curve OffsetCurveAlongMesh(Mesh inputMesh, Curve inputCurve, double totalOffset, double marchingDistance)
        {
            Curve meshOffsetCurve = null;
            // Samples every 3 units, ends included. Each sample that projects onto the mesh
            // becomes a frame with X along the tangent, Z along the mesh normal and Y across the
            // curve; Y is the offset direction.
            var divParameters = inputCurve.DivideByLength(3, true);
            var curvePlaneList = new RhinoList<Plane>();

            foreach (var p in divParameters)
            {
                var tangent = inputCurve.TangentAt(p);
                var curvePt = inputCurve.PointAt(p);
                if (inputMesh.ClosestPoint(curvePt, out Point3d meshPt, out Vector3d meshNormal, 0) != -1)
                {
                    Plane plane = new Plane
                    {
                        Origin = meshPt,
                        XAxis = tangent,
                        ZAxis = meshNormal,
                        YAxis = Vector3d.CrossProduct(meshNormal, tangent)
                    };

                    curvePlaneList.Add(plane);
                }
            }

            var meshPlanes = new RhinoList<Plane>();
            // The sign of totalOffset picks the side: a negative total walks along -Y with the
            // same step size.
            marchingDistance = totalOffset >= 0 ? marchingDistance : -marchingDistance;

            foreach (var planeMesh in curvePlaneList)
            {
                var planeOffset = new Plane(planeMesh);

                var currentOffset = 0.0;
                var failSafe = false;

                // Walks sideways until the accumulated offset reaches the total; 6.85 at a 0.1
                // step takes about 69 steps. A total of 0 skips the walk and only drapes the
                // samples onto the mesh.
                while (Math.Abs(currentOffset) < Math.Abs(totalOffset))
                {
                    var testPt = planeOffset.PointAt(0, marchingDistance, 0);
                    int mid = inputMesh.ClosestPoint(testPt, out Point3d meshPt, out Vector3d meshNormal, 0);
                    if (mid == -1)
                        break;

                    planeOffset.Origin = meshPt;
                    // Re-seats the frame on the mesh after each step and rotates it to the local
                    // normal, so the next step stays tangent to the surface.
                    planeOffset.Transform(Transform.Rotation(planeOffset.ZAxis, meshNormal, planeOffset.Origin));

                    // A mesh point more than half a step from where the step landed means the walk
                    // ran off the mesh. That sample is dropped, so offsets beyond the surface
                    // yield fewer or no points.
                    if (meshPt.DistanceTo(testPt) > Math.Abs(marchingDistance / 2))
                    {
                        failSafe = true;
                        break;
                    }

                    currentOffset += marchingDistance;
                }

                if (!failSafe)
                {
                    // Keeps the first two surviving frames unconditionally. Later frames are kept
                    // only if more than 3 from the last kept frame and if the z angle from
                    // RobotFrameToEulerAngles between them is below 10.
                    if (meshPlanes.Count > 1)
                    {
                        var testDistance = planeOffset.Origin.DistanceTo(meshPlanes.Last.Origin);
                        AddPath.RobotFrameToEulerAngles(planeOffset, meshPlanes.Last, out double x, out double y, out double z);
                        if (testDistance > 3 && z < 10)
                        {
                            meshPlanes.Add(planeOffset);
                        }
                    }

                    else
                    {
                        meshPlanes.Add(planeOffset);
                    }
                }
            }

            // Fewer than three kept points returns null. CreateCurvedToolPaths relies on that null
            // to end its offset loops at the far edge, and the reference methods use it to try the
            // opposite side.
            if (meshPlanes.Count > 2)
                meshOffsetCurve = new PolylineCurve(meshPlanes.Select(p => p.Origin));

            return meshOffsetCurve;
        }
        /// <summary>
        /// Extends a curve along a Brep/Mesh surface in a specified direction.
        /// </summary>
        /// <param name="inputCurve"></param>
        /// <param name="inputBrep"></param>
        /// <param name="inputMesh"></param>
        /// <param name="targetLength"></param>
        /// <param name="extensionEnd"></param>
        /// <param name="extendedCurve"></param>
        /// <returns></returns>
        public bool ExtendCurveAlongBrepOrMesh(Curve inputCurve, Brep inputBrep, Mesh inputMesh, double targetLength, CurveEnd extensionEnd, out Curve extendedCurve)
        {
            // The out curve starts as the input, so every false return leaves callers holding the
            // unextended curve; ApplySawToothing depends on this.
            extendedCurve = inputCurve;
            try
            {
                // first find the distance on the ground
                var marchingDistance = extendCurveMarchingDis;
                var startLength = extendedCurve.GetLength();
                var groundNorm = new Vector3d();
                var groundPt = new Point3d();
                // The end frames are seated through GetClosestPointNormal, which projects onto the
                // parent's combined brep or mesh.
                var curveStart = new Plane
                {
                    Origin = extendedCurve.PointAtStart,
                    XAxis = extendedCurve.TangentAtStart
                };

                GetClosestPointNormal(curveStart.Origin, out groundPt, out groundNorm);
                curveStart.ZAxis = groundNorm;
                curveStart.YAxis = Vector3d.CrossProduct(curveStart.ZAxis, curveStart.YAxis);
                curveStart.Origin = groundPt;

                var groundNormEnd = new Vector3d();
                Point3d groundPtEnd = new Point3d();
                var curveEnd = new Plane()
                {
                    Origin = extendedCurve.PointAtEnd,
                    XAxis = extendedCurve.TangentAtEnd
                };

                GetClosestPointNormal(curveEnd.Origin, out groundPtEnd, out groundNormEnd);
                curveEnd.Origin = groundPtEnd;
                curveEnd.ZAxis = groundNormEnd;
                var testPtEnd = curveEnd.Origin;
                var distToPlanePt = testPtEnd.DistanceTo(groundPtEnd);

                curveEnd.YAxis = Vector3d.CrossProduct(curveEnd.ZAxis, curveEnd.YAxis);
                var extendedCurveStart = new RhinoList<Point3d>();
                // Samples the curve every marching distance, ends included: length 50 at 0.1 gives
                // 500 segments and 501 points. If no parameters come back, the method returns
                // false.
                var param = extendedCurve.DivideByCount((int)(extendedCurve.GetLength() / marchingDistance), true);

                if (param == null)
                {
                    return false;
                }
                foreach (var p in param)
                {
                    extendedCurveStart.Add(extendedCurve.PointAt(p));
                }

                var limitReachStart = false;
                var limitReachEnd = false;

                var extendStart = false;
                var extendEnd = false;
                if (extensionEnd == CurveEnd.Both)
                {
                    extendStart = true;
                    extendEnd = true;
                }
                else
                {
                    if (extensionEnd == CurveEnd.Start)
                    {
                        extendStart = true;
                    }

                    if (extensionEnd == CurveEnd.End)
                    {
                        extendEnd = true;
                    }
                }

                RhinoList<Point3d> startPoints = new RhinoList<Point3d>();
                RhinoList<Point3d> endPoints = new RhinoList<Point3d>();

                // Each iteration advances both requested ends once, and each successful step adds
                // one marching distance to the running length. With CurveEnd.Both, a curve of 50
                // reaching 51 at step 0.1 takes 5 iterations. Lengths are compared at 2 decimals,
                // and the loop stops as soon as either end hits its limit.
                while (Math.Round(startLength, 2) < Math.Round(targetLength, 2) && (!limitReachStart && !limitReachEnd))
                {
                    var testGroundNorm = new Vector3d();
                    Point3d testGroundPt = new Point3d();
                    bool isValid = false;
                    // Re-seats the start frame on the surface each round, then steps one marching
                    // distance backward along its X.
                    isValid = GetClosestPointNormal(curveStart.Origin, out testGroundPt, out testGroundNorm);
                    if (extendStart && isValid)
                    {
                        curveStart.Origin = testGroundPt;
                        curveStart.ZAxis = testGroundNorm;
                        curveStart.YAxis = Vector3d.CrossProduct(curveStart.ZAxis, curveStart.XAxis);

                        var testStart = curveStart.PointAt(-extendCurveMarchingDis, 0, 0);
                        var testGroundOut = new Vector3d();
                        var testGroundPtOut = new Point3d();
                        bool isValidOut = GetClosestPointNormal(testStart, out testGroundPtOut, out testGroundOut);
                        // A step whose projection fails means the surface ends there; this flag
                        // stops the loop.
                        limitReachStart = !isValidOut;

                        if (isValidOut)
                        {
                            testStart = testGroundPtOut;
                            var xPlaneNew = new Plane(curveStart) { Origin = testStart };

                            // Tilts the frame to the new normal and prepends the point, so the
                            // polyline keeps curve order.
                            var xform = Transform.Rotation(xPlaneNew.ZAxis, testGroundOut, xPlaneNew.Origin);
                            xPlaneNew.Transform(xform);
                            extendedCurveStart.Insert(0, testStart);
                            curveStart = xPlaneNew;
                            startPoints.Add(testStart);
                            startLength += extendCurveMarchingDis;
                        }
                    }

                    var testGroundNormEnd = new Vector3d();
                    Point3d testGroundPtEnd = new Point3d();
                    bool isValidEnd = false;
                    isValidEnd = GetClosestPointNormal(curveEnd.Origin, out testGroundPtEnd, out testGroundNormEnd);
                    if (extendEnd && isValidEnd)
                    {
                        curveEnd.Origin = testGroundPtEnd;
                        curveEnd.ZAxis = testGroundNormEnd;
                        curveEnd.YAxis = Vector3d.CrossProduct(curveEnd.ZAxis, curveEnd.XAxis);

                        // Mirror of the start step: it moves forward along X and appends the
                        // point.
                        var testEnd = curveEnd.PointAt(extendCurveMarchingDis, 0, 0);
                        var testGroundOut = new Vector3d();
                        Point3d testGroundPtOut = new Point3d();
                        bool isValidOut = GetClosestPointNormal(testEnd, out testGroundPtOut, out testGroundOut);
                        limitReachEnd = !isValidOut;

                        if (isValidOut)
                        {
                            testEnd = testGroundPtOut;
                            var XaxisMarchingPlane = new Plane(curveEnd) { Origin = testEnd };
                            var xformEnd = Transform.Rotation(XaxisMarchingPlane.ZAxis, testGroundOut, XaxisMarchingPlane.Origin);
                            XaxisMarchingPlane.Transform(xformEnd);
                            extendedCurveStart.Add(testEnd);
                            curveEnd = XaxisMarchingPlane;
                            endPoints.Add(testEnd);
                            startLength += extendCurveMarchingDis;
                        }
                    }
                }

                // | binds tighter than &&, so with CurveEnd.Both a limit at either end fails the
                // whole extension. For a single end, only that end's limit counts.
                if (limitReachStart | limitReachEnd && extensionEnd == CurveEnd.Both)
                    return false;

                if (limitReachStart && extensionEnd == CurveEnd.Start)
                    return false;

                if (limitReachEnd && extensionEnd == CurveEnd.End)
                    return false;

                extendedCurve = new PolylineCurve(extendedCurveStart);
                if (extendedCurve == null)
                {
                    extendedCurve = inputCurve;
                    return false;
                }
                startLength = extendedCurve.GetLength();
                return true;
            }
            catch (Exception e)
            {
                AddPath.ShowMessage(e.ToString());
                return false;
            }            
        }
        /// <summary>
        /// Automatically generates a reference curve near the center of the combined mesh. 
        /// Calculates a plane made by the layup orientation and the zero direction reference frame.
        /// The plane is used to sect the combined mesh using MeshPlane intersection to obtain a contour. 
        /// The contour is then joint and checked for invalid. The output curve is valid reference curve.
        /// </summary>
        /// <param name="refCurve"></param>
        /// <returns></returns>
        private EnumClass.PlanningErrors AutoGenerateReferenceCurve(out Curve refCurve)
        {
            refCurve = null;
            // ZeroDirection is a Plane value, so moving its origin and rotating it here leaves the
            // parent's plane untouched.
            var orientationPlane = ParentLayup.ZeroDirection;
            orientationPlane.Origin = Plane.WorldXY.Origin;
            // Turns the frame by the ply orientation about its own Z; at 90 degrees the Y axis
            // lands on the former -X.
            orientationPlane.Rotate(RhinoMath.ToRadians(layerOrientation), orientationPlane.ZAxis);
            Polyline[] contour;
            // Sections either the layup area mesh alone or the whole combined mesh.
            var meshForIntersection = AutoReferenceUseOnlyLayupArea ? parentLayup.LayupAreaMesh : parentLayup.CombinedMesh;
            // Center of mesh center of mass
            var meshCoM = AreaMassProperties.Compute(meshForIntersection).Centroid;
            // The section plane passes through the mesh's area centroid with the rotated Y as its
            // normal. It therefore contains the rotated X, so the contour runs along the ply
            // orientation.
            Plane sectionPlane = new Plane(meshCoM, orientationPlane.YAxis);
            contour = Intersection.MeshPlane(meshForIntersection, sectionPlane);

            if (contour.Length == 0)
            {
                return EnumClass.PlanningErrors.ReferenceCurveError;
            }
            // Joins the contour pieces with tolerance 5 and takes the first joined curve. It is
            // also stored as ReferenceCurve, which later plans and the ply two numbers above
            // reuse.
            var curves = Curve.JoinCurves(contour.ToList().Select(p => p.ToNurbsCurve()), 5);
            ReferenceCurve = curves.First();
            if (ReferenceCurve == null)
            {
                return EnumClass.PlanningErrors.ReferenceCurveError;
            }
            refCurve = ReferenceCurve;
            return EnumClass.PlanningErrors.None;
        }
        /// <summary>
        /// Prompts the user to pick a polyline/nurbs curve in the rhinoceros viewport if the 
        /// reference curve is null. If the reference curve is valid, it extends the reference 
        /// curve to the edge of the combined mesh, then applies offsets along the mesh to get a 
        /// valid layer reference curve. 
        /// </summary>
        /// <param name="refCurve"></param>
        /// <returns></returns>
        private EnumClass.PlanningErrors GetCustomReferenceCurve(out Curve refCurve)
        {
            refCurve = null;
            // A stored curve is reused. Only when none exists is the user asked to pick one, which
            // also stores it.
            if (ReferenceCurve == null)
            {
                if (SelectReferenceCurve() == null)
                    return EnumClass.PlanningErrors.ReferenceCurveError;
            }
            refCurve = ReferenceCurve;
            // Only the working copy is extended to the combined brep edges; the stored
            // ReferenceCurve keeps the picked shape.
            refCurve = ExtendCurveToLayupAreaEdges(parentLayup.CombinedBrep, refCurve,
                                                                       extendToEdgeMarchingDis) ?? refCurve;

            // One course spacing is tape width plus gap. A picked brep edge moves the curve by
            // half a spacing: width 6.35 and gap 0.5 give 3.425. Otherwise the offset is 0 and the
            // call only drapes the curve onto the mesh.
            var curveOffsetBrepSurface = ParentLayup.TapeWidth + Gaps;
            var refCurveOffsetBrepSurface = (isReferenceCurveBrepEdge) ? curveOffsetBrepSurface / 2 : 0;

            var refCurveMesh = OffsetCurveAlongMesh(parentLayup.CombinedMesh, refCurve,
                                                    refCurveOffsetBrepSurface, offsetOnMeshMarchingDis);

            // If the positive side runs off the mesh and returns null, the opposite side is tried.
            if (refCurveMesh == null)
                refCurveMesh = OffsetCurveAlongMesh(parentLayup.CombinedMesh, refCurve,
                                                    -refCurveOffsetBrepSurface, offsetOnMeshMarchingDis);

            if (refCurveMesh == null)
            {
                return EnumClass.PlanningErrors.ReferenceCurveError;
            }

            refCurve = refCurveMesh;
            return EnumClass.PlanningErrors.None;
        }
        /// <summary>
        /// Selects a reference curve for the layer based on the current selected strategy. 
        /// </summary>
        /// <param name="refCurve"></param>
        /// <returns></returns>
        private EnumClass.PlanningErrors GetReferenceCurve(out Curve refCurve)
        {
            refCurve = null;
            // PlanLayer always sets IsStaggered before planning, so this branch runs whenever
            // StaggeringValue is above 0.
            if (IsStaggered && StaggeringValue > 0)
            {
                var useCurveBrepEdge = false;
                // Staggering is measured against the ply numbered LayerNumber - 2, reusing its
                // stored curve and edge flag. When no such ply exists, this ply first builds its
                // own curve by strategy.
                var previousLayer = parentLayup.LayerList.Find(l => l.LayerNumber == this.LayerNumber - 2);
                if (previousLayer == null)
                {
                    // Only strategies 0 and 2 produce a curve; any other value leaves refCurve
                    // null and ends in ReferenceCurveError below.
                    if (ReferenceCurveStrategy == 0)
                    {
                        var err = AutoGenerateReferenceCurve(out refCurve);

                        if (err != EnumClass.PlanningErrors.None)
                            return err;
                    }

                    else if (ReferenceCurveStrategy == 2)
                    {
                        var err = GetCustomReferenceCurve(out refCurve);
                        if (err != EnumClass.PlanningErrors.None)
                            return err;
                    }

                    useCurveBrepEdge = isReferenceCurveBrepEdge;
                }

                else
                {
                    refCurve = previousLayer.ReferenceCurve;
                    useCurveBrepEdge = previousLayer.isReferenceCurveBrepEdge;
                }

                if (refCurve == null)
                {
                    return EnumClass.PlanningErrors.ReferenceCurveError;
                }

                var curveOffsetBrepSurface = ParentLayup.TapeWidth + Gaps;
                // The offset is the staggering percentage of one spacing, plus half a spacing for
                // a brep-edge curve. With spacing 6.85 and staggering 50 this gives 3.425, or 6.85
                // with the edge flag.
                var curveStaggeredOffsetMeshOffset = StaggeringValue / 100 * curveOffsetBrepSurface
                                                     + ((useCurveBrepEdge) ? curveOffsetBrepSurface / 2 : 0);

                var staggeredRefCurveMesh = OffsetCurveAlongMesh(parentLayup.CombinedMesh, refCurve,
                                                                 curveStaggeredOffsetMeshOffset,
                                                                 offsetOnMeshMarchingDis);

                if (staggeredRefCurveMesh == null)
                    staggeredRefCurveMesh = OffsetCurveAlongMesh(parentLayup.CombinedMesh, refCurve,
                                                                 -curveStaggeredOffsetMeshOffset,
                                                                 offsetOnMeshMarchingDis);

                // If neither side could be offset, the unshifted curve is used.
                refCurve = staggeredRefCurveMesh ?? refCurve;

                refCurve = ExtendCurveToLayupAreaEdges(parentLayup.CombinedBrep, refCurve,
                    extendToEdgeMarchingDis) ?? refCurve;

                // Stores the result only when this ply has no curve yet; an existing stored curve
                // is never replaced here.
                if (ReferenceCurve == null)
                    ReferenceCurve = refCurve;

                return EnumClass.PlanningErrors.None;
            }

            // Without staggering, strategy 0 generates a section curve, strategy 2 uses a picked
            // curve, and any other value is an error.
            if (ReferenceCurveStrategy == 0)
            {
                var err = AutoGenerateReferenceCurve(out refCurve);
                if (err != EnumClass.PlanningErrors.None)
                    return err;
            }

            else if (ReferenceCurveStrategy == 2)
            {
                var err = GetCustomReferenceCurve(out refCurve);
                if (err != EnumClass.PlanningErrors.None)
                    return err;
            }
            else
            {
                return EnumClass.PlanningErrors.ReferenceCurveError;
            }

            return EnumClass.PlanningErrors.None;
        }
        /// <summary>
        /// Trims a Polylinecurve by replanning the curve, then trimming the equivalent planned curve
        /// the curve thus preserving its PolylineCurve data type. For eg: calling the "Trim" method
        /// on a polyline curve, returns the trimmed curve that is not of polyline curve type.
        /// </summary>
        /// <param name="inputCurve"></param>
        /// <param name="end"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        private Curve TrimCurve(Curve inputCurve, CurveEnd end, double length)
        {
            if (inputCurve.Domain.IsDecreasing)
            {
                inputCurve.Domain.MakeIncreasing();
            }

            var returnCurve = inputCurve;
            // Only a single end is trimmed; Both and None return the input itself.
            if (end == CurveEnd.Both || end == CurveEnd.None)
                return returnCurve;

            double totalLength = inputCurve.GetLength();
            // Keeps the length window from s to e. Trimming 5 from the start of a 100 long curve
            // keeps 5 to 100; trimming from the end keeps 0 to 95.
            double s = end == CurveEnd.Start ? length : 0;
            double e = end == CurveEnd.Start ? totalLength : totalLength - length;

            // A linear curve is rebuilt from its two window ends (factor 1). Any other curve is
            // resampled in about totalLength / 3 equal parameter steps, for example 33 steps for
            // length 100.
            double factor = inputCurve.IsLinear() ? 1 : totalLength / 3;
            inputCurve.LengthParameter(s, out double s1);
            inputCurve.LengthParameter(e, out double e1);
            double lenStep = (e1 - s1) / factor;

            RhinoList<Point3d> pList = new RhinoList<Point3d>();
            for (double u = s1; u <= e1; u += lenStep)
            {
                double par = (u > e1) ? e1 : u;
                pList.Add(inputCurve.PointAt(par));
            }

            // The degree-1 interpolation replaces the original curve type; if it fails, the
            // untrimmed input is returned.
            returnCurve = Curve.CreateInterpolatedCurve(pList, 1) ?? inputCurve;

            return returnCurve;
        }
        /// <summary>
        /// Applies saw toothing, by extend/trimming a curve while not exceeding a no fibre 
        /// condition on the brep/mesh.
        /// </summary>
        /// <param name="toolPath"></param>
        /// <returns></returns>
        private Curve ApplySawToothing(Curve toolPath)
        {
            Curve sawTooth = toolPath;
            // Path ends are judged against the naked edges of the layup area, not against the
            // combined surface.
            var layupEdges = parentLayup.LayupArea.DuplicateNakedEdgeCurves(true, true);
            double shortestDist = 9999;
            Vector3d closestTangent = Vector3d.Zero;
            Point3d testPtStart = toolPath.PointAtStart;
            Vector3d testTanStart = toolPath.TangentAtStart;

            // Finds the edge nearest the path start and the edge tangent there; 9999 only seeds
            // the minimum.
            foreach (var edge in layupEdges)
            {
                if (!edge.ClosestPoint(testPtStart, out double curveparameter))
                    continue;
                Point3d closestPoint = edge.PointAt(curveparameter);
                double distance = closestPoint.DistanceTo(testPtStart);
                if (distance >= shortestDist)
                    continue;
                shortestDist = distance;
                closestTangent = edge.TangentAt(curveparameter);
            }

            // angle1 is the supplement of the angle between path and edge, in radians. The mod
            // tests check that neither angle is a multiple of 90 degrees.
            var angleBetweenVectors = Math.Round(Vector3d.VectorAngle(testTanStart, closestTangent), 5);
            var angle1 = Math.Round(Math.PI - angleBetweenVectors, 4);
            var modAngle1 = Math.Round(angle1 % (Math.PI / 2), 5);
            var modAngle2 = Math.Round(angleBetweenVectors % (Math.PI / 2), 5);
            var angle2Deg = RhinoMath.ToDegrees(angleBetweenVectors);

            // A saw tooth is applied only when the end lies within 1 of an edge and meets it
            // obliquely, more than 3 degrees from perpendicular. Parallel or square crossings
            // leave the end alone.
            if (shortestDist <= 1 && modAngle2 > 0.05 && modAngle1 > 0.05 && Math.Abs(angle2Deg - 90) > 3)
            {
                var angle1Deg = RhinoMath.ToDegrees(angle1);
                // Folds the angle into 0..90 degrees; 135 becomes 45.
                angle1Deg = angle1Deg > 90 ? 180 - angle1Deg : angle1Deg;
                angle1Deg = angle1Deg < -90 ? 180 + angle1Deg : angle1Deg;
                angle1 = RhinoMath.ToRadians(angle1Deg);
                var tapeWidth = ParentLayup.TapeWidth / 2;
                // This is the distance along the path for the half tape width to reach the edge.
                // Half width 3.175 gives 3.175 / tan 45 = 3.175 at 45 degrees and about 5.5 at 30
                // degrees. SawToothLevel scales the value and sets its sign.
                var dist = SawToothLevel / 100.0 * Math.Abs(tapeWidth / Math.Tan(angle1));
                var len = sawTooth.GetLength();

                // Non-negative distances extend the end, straight on flat parts and along the
                // surface on curved ones; negative distances trim it.
                if (dist >= 0)
                {
                    if (ParentLayup.IsFlat)
                        sawTooth = sawTooth.Extend(CurveEnd.Start, dist, CurveExtensionStyle.Line);
                    else
                    {
                        // On failure the out value is the unextended input, so sawTooth stays as
                        // it was.
                        ExtendCurveAlongBrepOrMesh(sawTooth, parentLayup.CombinedBrep, parentLayup.CombinedMesh,
                             sawTooth.GetLength() + dist, CurveEnd.Start, out sawTooth);
                    }
                }

                else
                {
                    if (ParentLayup.IsFlat)
                        sawTooth = sawTooth.Trim(CurveEnd.Start, Math.Abs(dist));
                    else
                    {
                        sawTooth = TrimCurve(sawTooth, CurveEnd.Start, Math.Abs(dist));
                    }
                }
            }

            // A null from Extend or Trim reverts the result to the input path.
            if (sawTooth == null)
                sawTooth = toolPath;

            // The end is handled the same way, measured from the original path end.
            shortestDist = 9999;
            closestTangent = Vector3d.Zero;
            var testPt = toolPath.PointAtEnd;
            var testTan = toolPath.TangentAtEnd;

            foreach (var edge in layupEdges)
            {
                if (!edge.ClosestPoint(testPt, out double curveparameter))
                    continue;
                Point3d closestPoint = edge.PointAt(curveparameter);
                double distance = closestPoint.DistanceTo(testPt);

                if (distance >= shortestDist)
                    continue;

                shortestDist = distance;
                closestTangent = edge.TangentAt(curveparameter);
            }

            angleBetweenVectors = Math.Round(Vector3d.VectorAngle(testTan, closestTangent), 5);
            angle1 = Math.Round(Math.PI - angleBetweenVectors, 4);
            modAngle1 = Math.Round(angle1 % (Math.PI / 2), 5);
            modAngle2 = Math.Round(angleBetweenVectors % (Math.PI / 2), 5);
            angle2Deg = RhinoMath.ToDegrees(angleBetweenVectors);

            if (shortestDist <= 1 && modAngle2 > 0.05 && modAngle1 > 0.05 && Math.Abs(angle2Deg - 90) > 3)
            {
                var angle1Deg = RhinoMath.ToDegrees(angle1);
                angle1Deg = angle1Deg > 90 ? 180 - angle1Deg : angle1Deg;
                angle1Deg = angle1Deg < -90 ? 180 + angle1Deg : angle1Deg;
                angle1 = RhinoMath.ToRadians(angle1Deg);
                var tapeWidth = ParentLayup.TapeWidth / 2;
                var dist = SawToothLevel / 100.0 * Math.Abs((tapeWidth / Math.Tan(angle1)));
                var len = sawTooth.GetLength();

                if (dist >= 0)
                {
                    if (ParentLayup.IsFlat)
                        sawTooth = sawTooth.Extend(CurveEnd.End, dist, CurveExtensionStyle.Line);
                    else
                    {
                        ExtendCurveAlongBrepOrMesh(sawTooth, parentLayup.CombinedBrep, parentLayup.CombinedMesh,
                                                   sawTooth.GetLength() + dist, CurveEnd.End, out sawTooth);
                    }
                }

                else
                {
                    if (ParentLayup.IsFlat)
                        sawTooth = sawTooth.Trim(CurveEnd.End, Math.Abs(dist));
                    else
                    {
                        sawTooth = TrimCurve(sawTooth, CurveEnd.End, Math.Abs(dist));
                    }
                }
            }

            if (sawTooth == null)
                sawTooth = toolPath;

            return sawTooth;
        }
        /// <summary>
        /// Splits a reference curve into individual reference curves based on the tolerance based 
        /// condition set for gaps and holes. Then individual sub curve points are projected along 
        /// the brep to get the closestpoints on the brep. Checks for distance between original 
        /// divided curve points and projected points. Distances larger than the tolerance value is 
        /// classified as a hole, and the joint point and index (of the brep points lists) is 
        /// identified. This parental point and index, is used to split the curve into sub 
        /// reference curves.
        /// </summary>
        /// <param name="residualLayupArea"></param>
        /// <param name="inputCurve"></param>
        /// <param name="holeTolerence"></param>
        /// <returns></returns>
        private RhinoList<Curve> SplitCurveUsingHolesOnBrep(Brep layupArea, Curve inputCurve, double holeTolerence, double closestPtTolerence)
        {
            // Samples the curve every closestPtTolerence (0.2 by default), ends included, and
            // projects each sample onto the layup area. Invalid projections are skipped.
            var param = inputCurve.DivideByLength(closestPtTolerence, true);
            var orgPlanningCurvePoints = new RhinoList<Point3d>();
            orgPlanningCurvePoints.AddRange(param.Select(p => inputCurve.PointAt(p)));

            var curvesPickedPoints = new RhinoList<Point3d>();
            foreach (var point in orgPlanningCurvePoints)
            {
                var testPt = layupArea.ClosestPoint(point);
                if (testPt.IsValid)
                    curvesPickedPoints.Add(testPt);
            }

            var pickedUpPoints = new RhinoList<Point3d>();
            // Keeps a projected point only when it lies more than the tolerance from every naked
            // edge. Samples that snap onto the outer border or a hole rim are therefore removed.
            var edges = layupArea.DuplicateNakedEdgeCurves(true, true);

            for (int i = 0; i < curvesPickedPoints.Count; i++)
            {
                if (edges != null && edges.Length > 0)
                {
                    double curveparameter = 0.0;
                    double leastDistance = 0.0;
                    for (int j = 0; j < edges.Length; j++)
                    {
                        edges[j].ClosestPoint(curvesPickedPoints[i], out curveparameter);
                        var closestPoint = edges[j].PointAt(curveparameter);

                        var distance = curvesPickedPoints[i].DistanceTo(closestPoint);
                        // j == 0 seeds leastDistance with the first edge's distance.
                        if (distance < leastDistance || j == 0)
                        {
                            leastDistance = distance;
                        }
                    }

                    if (leastDistance > closestPtTolerence)
                        pickedUpPoints.Add(curvesPickedPoints[i]);
                }

                else if (curvesPickedPoints[i].DistanceTo(orgPlanningCurvePoints[i]) < closestPtTolerence)
                {
                    pickedUpPoints.Add(curvesPickedPoints[i]);
                }
            }

            var splitCurves = new RhinoList<Curve>();

            var curvePtList = new RhinoList<Point3d>();
            // Groups consecutive kept points and starts a new group when neighbours are more than
            // holeTolerence apart. With samples 0.2 apart, a 20 wide hole removes the points over
            // and around it, leaving a jump of about 20.4 > 15 that splits the curve.
            for (int i = 0; i < pickedUpPoints.Count && pickedUpPoints.Count > 2; i++)
            {
                // A split is considered only once the current group has more than 2 points, so a
                // run of 1 or 2 points carries across a jump into the next group.
                if (curvePtList.Count > 2)
                {
                    if (pickedUpPoints[i].DistanceTo(pickedUpPoints[i - 1]) > holeTolerence)
                    {
                        var tempCurve = new PolylineCurve(curvePtList);
                        splitCurves.Add(tempCurve);
                        curvePtList.Clear();
                    }
                }
                curvePtList.Add(pickedUpPoints[i]);
            }

            // A final group of 2 points or fewer is discarded; too few kept points yields an empty
            // list.
            if (curvePtList.Count > 2)
            {
                var tempCurve = new PolylineCurve(curvePtList);
                splitCurves.Add(tempCurve);
            }

            curvePtList.Clear();
            return splitCurves;
        }
        /// <summary>
        /// Creates contour curves for a curved surface meshes using the reference curve.
        /// </summary>
        /// <param name="contourCurves"></param>
        /// <returns></returns>
        private EnumClass.PlanningErrors CreateCurvedToolPaths(out Curve[] contourCurves)
        {
            try
            {
                contourCurves = null;
                RhinoList<Curve> passContours = new RhinoList<Curve>();
                EnumClass.PlanningErrors err = GetReferenceCurve(out Curve refCurve);

                if (err != EnumClass.PlanningErrors.None)
                {
                    return err;
                }

                var currentCurve = refCurve;
                double count = 0;

                // The conduit's PlanningCurves shows courses as they are made. It is cleared here,
                // again by PlanLayer, and on an exception.
                AddPath.Instance.AddPathDisplayConduit.PlanningCurves.Clear();
                // The positive side starts with the reference curve itself, one course per round.
                // The loop ends when the mesh offset returns null at the far edge or a course has
                // no pieces on the layup area.
                while (currentCurve != null)
                {
                    var currentLength = currentCurve.GetLength();
                    // Holes and gaps split a course into pieces. Each piece is extended to the
                    // layup area edges, saw-toothed and brought up to the minimum pass length.
                    var splitCurves = SplitCurveUsingHolesOnBrep(parentLayup.LayupArea, currentCurve, gapDefinition, splitCurveUsingHolesTolerence);

                    if (splitCurves.Count == 0)
                        break;

                    for (int i = 0; i < splitCurves.Count; i++)
                    {
                        var extendedCurve = ExtendCurveToLayupAreaEdges(parentLayup.LayupArea, splitCurves[i], extendToEdgeMarchingDis);
                        if (extendedCurve != null)
                            splitCurves[i] = extendedCurve;
                    }

                    for (int i = 0; i < splitCurves.Count; i++)
                    {
                        splitCurves[i] = ApplySawToothing(splitCurves[i]);
                        var currentSplitLength = splitCurves[i].GetLength();

                        if (currentSplitLength < parentLayup.MinimumPassLength)
                        {
                            Curve intermediateCheck = null;

                            if (!parentLayup.IsFlat)
                            {
                                ExtendCurveAlongBrepOrMesh(splitCurves[i], parentLayup.CombinedBrep, parentLayup.CombinedMesh,
                                 parentLayup.MinimumPassLength, CurveEnd.Both, out intermediateCheck);
                            }

                            else
                            {
                                // On flat parts the shortfall is split between both ends: minimum
                                // 100 and length 80 extend each end by 10. Curved parts extend
                                // along the surface to a total of MinimumPassLength.
                                var extendDistance = (parentLayup.MinimumPassLength - currentSplitLength) / 2;
                                intermediateCheck = splitCurves[i].Extend(CurveEnd.Both, extendDistance, CurveExtensionStyle.Line);
                            }

                            if (intermediateCheck != null)
                                splitCurves[i] = intermediateCheck;
                        }
                    }

                    // Pieces are appended in reverse split order after earlier courses, so
                    // positive-side courses follow the reference course outward.
                    for (int i = splitCurves.Count - 1; i >= 0; i--)
                    {
                        AddPath.Instance.AddPathDisplayConduit.PlanningCurves.Add(splitCurves[i]);
                        passContours.Add(splitCurves[i]);
                    }
                    count++;
                    AddPath.RedrawViews();
                    // Each next course is offset one spacing, TapeWidth + Gaps, from the previous
                    // course rather than from the reference.
                    currentCurve = OffsetCurveAlongMesh(parentLayup.CombinedMesh, currentCurve,
                                                        parentLayup.TapeWidth + Gaps, offsetOnMeshMarchingDis);
                }

                // The negative side starts one spacing from the reference so the reference course
                // is not planned twice.
                currentCurve = OffsetCurveAlongMesh(parentLayup.CombinedMesh, refCurve,
                    -(parentLayup.TapeWidth + Gaps), offsetOnMeshMarchingDis);
                count = 0;
                while (currentCurve != null)
                {
                    var test = SplitCurveUsingHolesOnBrep(parentLayup.LayupArea, currentCurve, gapDefinition, splitCurveUsingHolesTolerence);

                    if (test.Count == 0)
                        break;

                    for (int i = 0; i < test.Count; i++)
                    {
                        var tTest = ExtendCurveToLayupAreaEdges(parentLayup.LayupArea, test[i], extendToEdgeMarchingDis);
                        if (tTest != null)
                            test[i] = tTest;
                    }

                    for (int i = 0; i < test.Count; i++)
                    {
                        test[i] = ApplySawToothing(test[i]);
                        var currentSplitLength = test[i].GetLength();
                        if (currentSplitLength < parentLayup.MinimumPassLength)
                        {
                            Curve int2 = null;

                            if (!parentLayup.IsFlat)
                            {
                                ExtendCurveAlongBrepOrMesh(test[i], parentLayup.CombinedBrep, parentLayup.CombinedMesh,
                                 parentLayup.MinimumPassLength, CurveEnd.Both, out int2);
                            }

                            else
                            {
                                var extendDistance = (parentLayup.MinimumPassLength - currentSplitLength) / 2;
                                int2 = test[i].Extend(CurveEnd.Both, extendDistance, CurveExtensionStyle.Line);
                            }

                            if (int2 != null)
                                test[i] = int2;
                        }
                    }

                    for (int i = 0; i < test.Count; i++)
                    {
                        AddPath.Instance.AddPathDisplayConduit.PlanningCurves.Add(test[i]);
                        // Each negative course is inserted at the front. The final list runs from
                        // the farthest negative course, through the reference, to the farthest
                        // positive one.
                        passContours.Insert(0, test[i]);
                    }
                    count++;
                    AddPath.RedrawViews();
                    currentCurve = OffsetCurveAlongMesh(parentLayup.CombinedMesh, currentCurve,
                                                        -(parentLayup.TapeWidth + Gaps), offsetOnMeshMarchingDis);
                }

                // Finding no pieces at all is reported as a contour error, not as an empty
                // success.
                if (passContours.Count == 0)
                    return EnumClass.PlanningErrors.ContourCreationError;

                contourCurves = passContours.ToArray();
                return EnumClass.PlanningErrors.None;
            }
            catch (Exception e)
            {
                contourCurves = null;
                // A thread abort counts as a silent cancel, and any other exception is shown. In
                // both cases the preview curves are cleared and PlanningAborted is returned.
                if (e.GetType() != typeof(ThreadAbortException))
                {
                    AddPath.ShowMessage(e.ToString(), "Runtime Error Occured");
                }
                AddPath.Instance.AddPathDisplayConduit.PlanningCurves.Clear();
                AddPath.RedrawViews();
                return EnumClass.PlanningErrors.PlanningAborted;
            }
        }
        /// <summary>
        /// Creates straight parallel contour curves for a flat layup area at the layer orientation from the 
        /// zero direction, one tape width plus the gaps apart, clipped to the edges of the layup area.
        /// </summary>
        /// <param name="contourCurves"></param>
        /// <returns></returns>
        private EnumClass.PlanningErrors CreateFlatToolPaths(out Curve[] contourCurves)
        {
            contourCurves = null;
            var passContours = new RhinoList<Curve>();
            var tolerance = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;

            // This ZeroDirection copy is moved onto the layup area and rotated by the ply
            // orientation. Its X is the course direction and its Y the spacing direction.
            var orientationPlane = ParentLayup.ZeroDirection;
            orientationPlane.Origin = parentLayup.LayupArea.ClosestPoint(orientationPlane.Origin);
            orientationPlane.Rotate(RhinoMath.ToRadians(layerOrientation), orientationPlane.ZAxis);

            // Extents of the layup area along and across the courses
            var edges = parentLayup.LayupArea.DuplicateNakedEdgeCurves(true, true);
            // Samples each naked edge at 33 points (32 segments with ends). The samples' plane
            // coordinates give the area's extent along and across the courses.
            var edgeAlong = new RhinoList<double>();
            var edgeAcross = new RhinoList<double>();
            foreach (var edge in edges)
            {
                foreach (var edgeParam in edge.DivideByCount(32, true))
                {
                    orientationPlane.ClosestParameter(edge.PointAt(edgeParam), out double along, out double across);
                    edgeAlong.Add(along);
                    edgeAcross.Add(across);
                }
            }
            // Courses are drawn 1 unit past the extent at both ends so they cross the outline
            // fully.
            var start = edgeAlong.Min() - 1;
            var end = edgeAlong.Max() + 1;
            var maxAcross = edgeAcross.Max();

            // Course centres start half a tape width inside the lowest across value and step by
            // one spacing while below the upper extent minus tolerance. Across 0 to 30 with width
            // 6.35 and gap 0.5 gives 3.175, 10.025, 16.875 and 23.725; 30.575 is past the limit.
            for (var t = edgeAcross.Min() + parentLayup.TapeWidth / 2; t < maxAcross - tolerance; t += parentLayup.TapeWidth + Gaps)
            {
                var course = new Line(orientationPlane.PointAt(start, t), orientationPlane.PointAt(end, t)).ToNurbsCurve();
                // Reduces the course's intersections with every edge to sorted along-coordinates,
                // so consecutive pairs bound the candidate pieces.
                var cuts = edges.SelectMany(e => Intersection.CurveCurve(course, e, tolerance, tolerance)).Select(i =>
                {
                    orientationPlane.ClosestParameter(i.PointA, out double along, out double across);
                    return along;
                }).OrderBy(s => s).ToList();

                // Keep the pieces of the course that lie on the layup area
                for (int i = 0; i + 1 < cuts.Count; i++)
                {
                    // A piece is kept when it is longer than the tolerance and its midpoint lies
                    // on the layup area. Pieces spanning a hole, or outside a concave outline,
                    // fail the midpoint test.
                    var midPoint = orientationPlane.PointAt((cuts[i] + cuts[i + 1]) / 2, t);
                    if (cuts[i + 1] - cuts[i] <= tolerance || parentLayup.LayupArea.ClosestPoint(midPoint).DistanceTo(midPoint) > tolerance)
                        continue;

                    // Saw-toothing and the minimum-length extension match the curved planner; a
                    // failed Extend keeps the unextended path.
                    var toolPath = ApplySawToothing(new Line(orientationPlane.PointAt(cuts[i], t), orientationPlane.PointAt(cuts[i + 1], t)).ToNurbsCurve());
                    if (toolPath.GetLength() < parentLayup.MinimumPassLength)
                        toolPath = toolPath.Extend(CurveEnd.Both, (parentLayup.MinimumPassLength - toolPath.GetLength()) / 2, CurveExtensionStyle.Line) ?? toolPath;

                    // Pieces are added course by course and along each course, so list order
                    // follows the across coordinate.
                    passContours.Add(toolPath);
                }
            }

            if (passContours.Count == 0)
                return EnumClass.PlanningErrors.ContourCreationError;

            contourCurves = passContours.ToArray();
            return EnumClass.PlanningErrors.None;
        }
        /// <summary>
        /// Creates the tool paths for the layer using the planning strategy of the selected planner mode.
        /// </summary>
        /// <param name="contourCurves"></param>
        /// <returns></returns>
        private EnumClass.PlanningErrors CreateToolPaths(out Curve[] contourCurves)
        {
            // AutoPlan lays straight courses on flat parts and marches on the surface otherwise,
            // while Experimental always marches. Every other mode uses the pick-driven winding
            // planner; PlanLayer handles PrePlanned before reaching this.
            if (ParentLayup.PlannerMode == (int)EnumClass.PlannerMode.AutoPlan)
            {
                if (!ParentLayup.IsFlat)
                    return CreateCurvedToolPaths(out contourCurves);

                return CreateFlatToolPaths(out contourCurves);
            }

            if (ParentLayup.PlannerMode == (int)EnumClass.PlannerMode.Experimental)
                return CreateCurvedToolPaths(out contourCurves);

            return CreateWindingToolPaths(out contourCurves);
        }
        /// <summary>
        /// Creates an alternate planning strategy for multi directional layups. The user selects a 
        /// surface in Rhino viewport, then a pick point for the entire part. A series of contour 
        /// curves are created using the same strategy of ±45 and ±60 degrees (requires lot of user inputs).
        /// </summary>
        /// <param name="layupArea"></param>
        /// <param name="boundaryArea"></param>
        /// <param name="planningPlane"></param>
        /// <param name="residualArea"></param>
        /// <returns></returns>
        private EnumClass.PlanningErrors CreateWindingToolPaths(out Curve[] contourCurves)
        {
            contourCurves = null;
            RhinoList<Curve> passContours = new RhinoList<Curve>();
            try
            {
                var getPoint = new GetPoint();
                var planningPoints = new RhinoList<Point3d>();
                getPoint.SetCommandPrompt("pick");
                GetResult res = GetResult.NoResult;
                // The pick runs on the WPF application dispatcher while this thread waits, so the
                // method can be called off the UI thread.
                Application.Current.Dispatcher.Invoke(new Action(
                    () =>
                    {
                        res = getPoint.Get();

                    }));
                // A cancel or any non-point result ends planning with ReferenceCurveError.
                if (res != GetResult.Point)
                    return EnumClass.PlanningErrors.ReferenceCurveError;

                var pickPoint = getPoint.PointOnCurve(out double t);
                // A pick snapped onto a curve uses that curve point; otherwise the raw picked
                // point is used.
                var pt = pickPoint?.PointAt(t) ?? getPoint.Point();
                var planningPlane = ParentLayup.ZeroDirection;
                planningPlane.Origin = pt;

                // The start must lie within 0.5 of a face of LayerArea. The frame is then seated
                // on that face, its Z aligned to the face normal and turned by the ply
                // orientation.
                var face = AddPath.ClosestFace(planningPlane.Origin, LayerArea, 0.5);
                if (face == null)
                    return EnumClass.PlanningErrors.ReferenceCurveError;

                face.ClosestPoint(planningPlane.Origin, out double u, out double v);
                var norm = face.NormalAt(u, v);
                norm.Unitize();
                planningPlane.Origin = face.PointAt(u, v);
                var xform = Transform.Rotation(planningPlane.ZAxis, norm, planningPlane.Origin);
                planningPlane.Transform(xform);
                planningPlane.Rotate(RhinoMath.ToRadians(LayerOrientation), planningPlane.ZAxis);
                double step = 0.1;

                var thisPlane = planningPlane;
                int failSafe = 0;
                // Builds the first contour by marching from the pick along +X in 0.1 steps. Each
                // point is re-seated on the layup area and on its nearest face within 0.1.
                while (true)
                {
                    var newPlane = thisPlane;
                    newPlane.Origin = newPlane.PointAt(step, 0, 0);
                    newPlane.Origin = ParentLayup.LayupArea.ClosestPoint(newPlane.Origin);

                    var newFace = AddPath.ClosestFace(newPlane.Origin, LayerArea, 0.1);
                    if (newFace == null)
                        break;

                    newFace.ClosestPoint(newPlane.Origin, out double u1, out double v1);
                    var norm1 = newFace.NormalAt(u1, v1);
                    norm1.Unitize();
                    newPlane.Origin = newFace.PointAt(u1, v1);
                    // Each step rebuilds the frame from ZeroDirection, aligned to the local normal
                    // and rotated by the orientation. The heading is re-derived every step instead
                    // of carried over from the previous frame.
                    var newPl = new Plane(ParentLayup.ZeroDirection) { Origin = newPlane.Origin };
                    var xform1 = Transform.Rotation(newPl.ZAxis, norm1, newPl.Origin);
                    newPl.Transform(xform1);
                    newPl.Rotate(RhinoMath.ToRadians(LayerOrientation), newPl.ZAxis);
                    newPlane = newPl;

                    // Stops and keeps the point when a step leaves the interior of its face while
                    // the previous point was interior; a missing face also stops the march.
                    if (newFace.IsPointOnFace(u1, v1) != PointFaceRelation.Interior
                        && face.IsPointOnFace(u, v) == PointFaceRelation.Interior)
                    {
                        planningPoints.Add(newPlane.Origin);
                        break;
                    }

                    thisPlane = newPlane;
                    face = newFace;
                    u = u1;
                    v = v1;
                    // Redraws every 200 steps to show progress without redrawing on each step.
                    if (failSafe % 200 == 0)
                        AddPath.RedrawViews();
                    failSafe++;
                    planningPoints.Add(newPlane.Origin);
                }

                var pC = new PolylineCurve(planningPoints);
                passContours.Add(pC);
                AddPath.RedrawViews();

                var inPlane = planningPlane;
                step = 0.1;
                // A single iteration builds one more contour, one spacing to the side of the pick.
                for (int ii = 0; ii < 1; ii++)
                {
                    planningPoints.Clear();
                    double length = 0;
                    // Walks along +Y in 0.1 steps, re-seating and re-aligning each time, until one
                    // spacing is covered; 6.85 takes about 69 steps.
                    while (length < parentLayup.TapeWidth + Gaps)
                    {
                        var xPlane = inPlane;
                        var thisXP = xPlane.Origin;
                        xPlane.Origin = xPlane.PointAt(0, step, 0);
                        var pt1 = xPlane.PointAt(0, step, 0);
                        var dist = thisXP.DistanceTo(pt1);
                        xPlane.Origin = ParentLayup.LayupArea.ClosestPoint(xPlane.Origin);
                        var checkLength1 = ParentLayup.LayupArea.ClosestPoint(xPlane.Origin);
                        var dist1 = thisXP.DistanceTo(checkLength1);

                        var newFace = AddPath.ClosestFace(xPlane.Origin, LayerArea, 0.1);
                        if (newFace == null)
                            break;

                        newFace.ClosestPoint(xPlane.Origin, out double u1, out double v1);
                        var norm1 = newFace.NormalAt(u1, v1);
                        norm1.Unitize();

                        xPlane.Origin = newFace.PointAt(u1, v1);
                        var xform1 = Transform.Rotation(xPlane.ZAxis, norm1, xPlane.Origin);
                        xPlane.Transform(xform1);

                        inPlane = xPlane;
                        length += step;
                    }

                    var refPlane = inPlane;
                    var refFace = face;
                    // Marches both ways from the shifted frame. The plus direction runs first
                    // because minusStop starts true; when it ends, the minus direction starts from
                    // the sideways start along -X. The contour is emitted once both have stopped.
                    var plusStop = false;
                    var minusStop = true;
                    var refU = u;
                    var refV = v;
                    failSafe = 0;
                    while (true)
                    {
                        if (plusStop && minusStop)
                        {
                            var passContour = new PolylineCurve(planningPoints);
                            passContours.Add(passContour);
                            break;
                        }

                        if (!plusStop)
                        {
                            var newPlane = refPlane;
                            newPlane.Origin = newPlane.PointAt(step, 0, 0);
                            newPlane.Origin = ParentLayup.LayupArea.ClosestPoint(newPlane.Origin);
                            var newFace = AddPath.ClosestFace(newPlane.Origin, LayerArea, 0.1);
                            if (newFace != null)
                            {
                                newFace.ClosestPoint(newPlane.Origin, out double u1, out double v1);
                                var norm1 = newFace.NormalAt(u1, v1);
                                norm1.Unitize();
                                newPlane.Origin = newFace.PointAt(u1, v1);
                                var xform1 = Transform.Rotation(newPlane.ZAxis, norm1, newPlane.Origin);
                                newPlane.Transform(xform1);

                                if (newFace.IsPointOnFace(u1, v1) != PointFaceRelation.Interior
                                    && refFace.IsPointOnFace(refU, refV) != PointFaceRelation.Interior)
                                {
                                    plusStop = true;
                                    minusStop = false;
                                }

                                // Only every 10th step, plus the stopping point, becomes a contour
                                // point.
                                if (failSafe % 10 == 0 || plusStop)
                                    planningPoints.Add(newPlane.Origin);
                                refPlane = newPlane;
                                refFace = newFace;
                                refU = u1;
                                refV = v1;
                            }

                            else
                            {
                                plusStop = true;
                                minusStop = false;
                            }
                        }

                        if (!minusStop)
                        {
                            var newPlane = inPlane;
                            newPlane.Origin = newPlane.PointAt(-step, 0, 0);
                            newPlane.Origin = ParentLayup.LayupArea.ClosestPoint(newPlane.Origin);
                            var newFace = AddPath.ClosestFace(newPlane.Origin, LayerArea, 0.1);

                            if (newFace != null)
                            {
                                newFace.ClosestPoint(newPlane.Origin, out double u1, out double v1);
                                var norm1 = newFace.NormalAt(u1, v1);
                                norm1.Unitize();
                                newPlane.Origin = newFace.PointAt(u1, v1);
                                var xform1 = Transform.Rotation(newPlane.ZAxis, norm1, newPlane.Origin);
                                newPlane.Transform(xform1);

                                if (newFace.IsPointOnFace(u1, v1) != PointFaceRelation.Interior
                                    && face.IsPointOnFace(u, v) != PointFaceRelation.Interior)
                                {
                                    minusStop = true;
                                }

                                if (failSafe % 10 == 0 || minusStop)
                                    planningPoints.Insert(0, newPlane.Origin);
                                inPlane = newPlane;
                                face = newFace;
                                u = u1;
                                v = v1;
                            }

                            else
                            {
                                minusStop = true;
                            }
                        }

                        // Every 10 steps the partial contour is tested for self-intersection. A
                        // crossing emits the contour as it is and ends marching.
                        if (failSafe % 10 == 0 && planningPoints.Count > 2)
                        {
                            var pCheck = new PolylineCurve(planningPoints);
                            var brepInts = Intersection.CurveSelf(pCheck, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
                            if (brepInts.Count > 0)
                            {
                                passContours.Add(pCheck);
                                break;
                            }

                            else
                                pCheck.Dispose();
                        }

                        failSafe++;
                    }

                    AddPath.RedrawViews();
                }

                getPoint.Dispose();
                contourCurves = passContours.ToArray();
                return EnumClass.PlanningErrors.None;
            }
            catch (Exception everything)
            {
                contourCurves = null;
                if (everything.GetType() != typeof(ThreadAbortException))
                {
                    AddPath.ShowMessage(everything.ToString(), "Runtime Error Occured");
                }
                AddPath.Instance.AddPathDisplayConduit.PlanningCurves.Clear();
                AddPath.RedrawViews();
                return EnumClass.PlanningErrors.PlanningAborted;
            }
        }
        /// <summary>
        /// Estimates and returns the tape used by this layer in mm.
        /// </summary>
        /// <returns></returns>
        public double EstimateTapeLength()
        {
            double tapeLength = 0;
            // Suppressed passes are left out. The sum also overwrites TotalTapeLength, so calling
            // ToString refreshes it.
            foreach (Pass pass in PassList.Where(p => !p.SupressPass))
            {
                tapeLength += pass.EstimateTapeLength();
            }
            TotalTapeLength = tapeLength;
            return tapeLength;
        }
        /// <summary>
        /// Estimates and returns the final weight of the layer in grams.
        /// </summary>
        /// <returns></returns>
        private double EstimateLayerWeight()
        {
            // Tape length times tape width gives an area, times TapeGsm, divided by 1e6 to turn
            // square millimetres into square metres: 50000 × 6.35 × 200 / 1e6 = 63.5. It uses the
            // last stored TotalTapeLength.
            return TotalTapeLength * parentLayup.TapeWidth * parentLayup.TapeGsm / 1000000;
        }
        /// <summary>
        /// Updates the mean, maximum and minimum motion path deviations for the layer using the 
        /// pass planning statistics.
        /// </summary>
        public void UpdateMotionPathDeviations()
        {
            // Max and min are reset to 0, so with no unsuppressed passes both stay 0.
            MotionPathMinDeviation = 0;
            var min = double.MaxValue;

            var max = double.MinValue;
            MotionPathMaxDeviation = 0;

            double sum = 0;
            int count = 0;
            // Only unsuppressed passes count. The mean is rewritten as a running average after
            // each pass. Max and min follow the extremes through the max and min locals, assigned
            // inside the conditionals; pass maxima 0.4, 0.9 and 0.6 give 0.9.
            foreach (var p in PassList.Where(p => !p.SupressPass))
            {
                sum += p.MotionPathMeanDeviation;
                count++;
                MotionPathMeanDeviation = sum / count;
                MotionPathMaxDeviation = p.MotionPathMaxDeviation > max
                                             ? max = p.MotionPathMaxDeviation
                                             : MotionPathMaxDeviation;

                MotionPathMinDeviation = p.MotionPathMinDeviation < min
                                             ? min = p.MotionPathMinDeviation
                                             : MotionPathMinDeviation;
            }
        }

        public bool FlipPassOrder()
        {
            var tempList = new RhinoList<Pass>();
            // Reverses the pass list and renumbers from 0, so with three passes the old last pass
            // becomes PassNumber 0. Pass directions are not changed, and the method returns true
            // in every case.
            for (var i = passList.Count - 1; i >= 0; i--)
            {
                tempList.Add(passList[i]);
            }
            for (int i = 0; i < tempList.Count; i++)
            {
                tempList[i].PassNumber = i;
            }
            this.passList = tempList;
            return true;
        }
        /// <summary>
        /// Prompts the user to pick a Nurbs/Polyline curve from the Rhinoceros viewport as the 
        /// reference curve. Checks and transfers the correct curve type, then updates the 
        /// reference curve for the layer.
        /// </summary>
        /// <returns></returns>
        public Curve SelectReferenceCurve()
        {
            // Accepts open curves, brep edges and poly-edges, one object at a time rather than
            // whole groups.
            var goCurve = new GetObject()
            {
                GeometryFilter = ObjectType.Curve | ObjectType.EdgeFilter | ObjectType.PolyedgeFilter,
                GeometryAttributeFilter = GeometryAttributeFilter.OpenCurve,
                GroupSelect = false
            };

            goCurve.SetCommandPrompt($"Select Reference Curve for Ply {LayerNumber + 1}");
            // GetMultiple(0, 0) lets the user pick any number of curves. It runs on the
            // application dispatcher and blocks this thread until picking ends.
            Application.Current.Dispatcher.Invoke(new Func<GetResult>(() => goCurve.GetMultiple(0, 0)));
            if (goCurve.ObjectCount == 0)
            {
                return null;
            }

            var returnCurve = goCurve.Object(0)?.Curve();
            if (returnCurve == null)
                return null;

            // Picking a brep edge sets the flag that adds half a spacing to later reference
            // offsets.
            isReferenceCurveBrepEdge = typeof(BrepEdge) == returnCurve.GetType();

            if (goCurve.ObjectCount > 1)
            {
                RhinoList<Curve> curveList = new RhinoList<Curve>();
                foreach (var selectedCurves in goCurve.Objects())
                {
                    var curve = selectedCurves.Curve();
                    if (curve == null)
                        continue;
                    curveList.Add(curve);
                    // With several picks, the flag ends up matching the type of the last selected
                    // curve.
                    isReferenceCurveBrepEdge = typeof(BrepEdge) == curve.GetType();
                }

                // Several picks are joined with tolerance 5, and only the first joined curve is
                // kept.
                var joinedCurves = Curve.JoinCurves(curveList, 5);
                if (joinedCurves != null && joinedCurves.Length > 0)
                    returnCurve = joinedCurves[0];
            }

            // Storing the curve lets later plans reuse it without prompting.
            ReferenceCurve = returnCurve;
            return returnCurve;
        }

        public void FlipLayerDirection(bool value)
        {
            // Does nothing when the ply is already in the requested state, or when the parent or
            // this ply is invalid.
            if (isFlipped == value || !parentLayup.IsValid || !isValid)
                return;
            // Flips only passes whose own flag differs, so passes already in the requested state
            // stay as they are.
            passList.ForEach(pass =>
            {
                if (pass.IsFlipped != value)
                    pass.FlipPassDirection(value);
            });
            IsFlipped = value;
            // Regenerates path curves for every pass only after all flips are done.
            passList.ForEach(pass => { pass.GeneratePathCurves(); });
        }

        public double EstimateLayupTime(out double hours, out double minutes)
        {
            double estimatedTimeSeconds = 0;

            foreach (Pass pass in PassList.Where(ps => !ps.SupressPass))
            {
                estimatedTimeSeconds += pass.EstimateLayupTime();
            }

            // Rounds the total seconds and floors them at 0, then splits them. 3725 s gives
            // minutes 62.08, whole minutes 62 % 60 = 2 and hours 62 / 60 = 1, so 1 h 2 min;
            // leftover seconds are not returned. The return value is the total in seconds.
            estimatedTimeSeconds = Math.Round(Math.Max(estimatedTimeSeconds, 0));
            var seconds = (int)estimatedTimeSeconds % 60;
            minutes = estimatedTimeSeconds / 60;
            var mins = (int)minutes % 60;
            hours = (int)minutes / 60;
            minutes = mins;

            return estimatedTimeSeconds;
        }
        /// <summary>
        /// Replans the pass frames associated with the return strategy settings.
        /// </summary>
        private void ReplanPassRobotFrames()
        {
            // Copies the ply's strategy into every pass in the list.
            PassList.ForEach(p => p.ReturnStrategy = ReturnStrategy);
        }
        /// <summary>
        /// Offsets a layer for thickness by moving the base of the layer higher by a amount equal 
        /// to tape thickness.
        /// </summary>
        /// <param name="offset"></param>
        public void OffsetLayerForThickness(double offset)
        {
            // Offsets all passes first, then regenerates path curves in a second loop. PlanLayer
            // passes the absolute height, while AdjustTopLayersForThickness passes one thickness
            // step.
            foreach (var pass in PassList)
            {
                pass.OffsetForThickness(offset);
            }

            foreach (var pass in PassList)
            {
                pass.GeneratePathCurves();
            }
        }
        /// <summary>
        /// Replans the pass frames along the approach retract for while using a user defined profile.
        /// </summary>
        public void ReplanApproachRetract()
        {
            // Hands the four approach and retract values to each pass, then regenerates all path
            // curves. The approach and retract setters call this only while the ply is valid.
            foreach (var pass in PassList)
            {
                pass.ReplanApproachRetract(ApproachHeight, ApproachAngle, RetractHeight, RetractAngle);
            }

            foreach (var pass in PassList)
            {
                pass.GeneratePathCurves();
            }
        }
        /// <summary>
        /// Checks if the reference curve is parallel to the zero direction plane, if yes it flips 
        /// the pass direction to match the continuous layup requirements.
        /// </summary>
        /// <param name="passContours"></param>
        private void CheckFlipToolPaths(ref Curve[] passContours)
        {
            // Only the first contour's start tangent decides, and all contours are reversed
            // together.
            var refCurveTangent = passContours.First().TangentAtStart;
            // The end of a 50 long line along the tangent is projected into the zero-direction
            // plane, leaving the tangent's in-plane component.
            Line testTangent = new Line(parentLayup.ZeroDirection.Origin, refCurveTangent, 50);
            parentLayup.ZeroDirection.ClosestParameter(testTangent.To, out double s, out double t);
            refCurveTangent = (new Vector3d(parentLayup.ZeroDirection.PointAt(s, t))) - (new Vector3d(parentLayup.ZeroDirection.Origin));

            var planeX = parentLayup.ZeroDirection.XAxis;
            var planeY = parentLayup.ZeroDirection.YAxis;
            var angleX = Math.Round(RhinoMath.ToDegrees(Vector3d.VectorAngle(planeX, refCurveTangent)));
            var angleY = RhinoMath.ToDegrees(Vector3d.VectorAngle(planeY, refCurveTangent));
            angleY = Math.Round(angleY);
            // Both angles reach 85 only when the in-plane direction has no real positive X or Y
            // part. Along -X (180, 90) or -X-Y (135, 135) the contours reverse; along +X (0, 90)
            // or +Y (90, 0) they do not.
            if (Math.Abs(angleX) >= 85 && Math.Abs(angleY) >= 85)
            {
                for (int i = 0; i < passContours.Length; i++)
                {
                    passContours[i].Reverse();
                }
            }
        }
        /// <summary>
        /// A collection wrapper function which gets the layup area, exports and plans the layer, 
        /// generates display geometries, alerts the planner of a layer replan etc.
        /// </summary>
        /// <returns></returns>
        public EnumClass.PlanningErrors PlanLayer()
        {
            // The parent's united layup area is created on demand; if that fails, planning stops.
            if (parentLayup.LayupArea == null && !parentLayup.UniteSurfaces((int)EnumClass.SurfaceType.LayupArea))
                return EnumClass.PlanningErrors.InvalidLayupArea;

            // A boundary area is required only for curved parts.
            if (!parentLayup.IsFlat && parentLayup.BoundarySurfaces == null && !parentLayup.UniteSurfaces((int)EnumClass.SurfaceType.BoundaryArea))
                return EnumClass.PlanningErrors.InvalidBoundaryArea;

            parentLayup.UniteSurfaces((int)EnumClass.SurfaceType.All);

            // Meshes are re-tessellated only when they are invalid.
            if (!parentLayup.LayupAreaMesh.IsValid || !parentLayup.BoundaryAreaMesh.IsValid)
                parentLayup.TessalateSurfaces();

            LayerArea = parentLayup.LayupArea;
            BoundaryArea = parentLayup.BoundarySurfaces;

            // Forces the staggered branch of GetReferenceCurve, which then applies whenever
            // StaggeringValue is above 0.
            IsStaggered = true;

            // Removes this ply's previous tape from the parent total, which holds the ply value
            // divided by 1000. The new value is added back after planning.
            if (TotalTapeLength > 0)
                parentLayup.TotalTapeLength -= TotalTapeLength / 1000;
            // The ply stays invalid while it is planned. This mutes the setters' replan side
            // effects and updates the parent's validity.
            IsValid = false;

            RhinoApp.SetCommandPrompt(
                $"Planning {parentLayup.LayupName}, Ply {LayerNumber + 1}, Generating toolpaths");

            // Set through the field so no flip logic runs; fresh passes start unflipped.
            isFlipped = false;
            Curve[] passContours;
            if (ParentLayup.PlannerMode != (int)EnumClass.PlannerMode.PrePlanned)
            {
                var err = CreateToolPaths(out passContours);
                if (err != EnumClass.PlanningErrors.None)
                    return err;
            }

            else
            {
                var prePlannedToolPaths = new RhinoList<Curve>();
                // PrePlanned mode takes the parent's stored curves, extended for minimum length or
                // manufacturing excess.
                CheckMinimumLengthForPreplannedCurves(ref prePlannedToolPaths);
                passContours = prePlannedToolPaths.ToArray();
                if (passContours.Length == 0)
                    return EnumClass.PlanningErrors.ContourCreationError;
            }

            CheckFlipToolPaths(ref passContours);

            int count = 0;
            // Discards the old passes and tape length before new passes are built.
            PassList.Clear();
            TotalTapeLength = 0;
            PassCount = passContours.Length;
            foreach (var toolPath in passContours)
            {
                var currentLength = toolPath.GetLength();
                // Each pass gets a copy of its curve, its index and the ply's settings. The runway
                // sits at 0, the start point at RunwayLength and the unpinch point at RunwayLength
                // plus UnpinchAfterLength; runway 30 and unpinch-after 20 give 30 and 50.
                var newPass = new Pass(this)
                {
                    InitialToolPath = toolPath.DuplicateCurve(),
                    PassNumber = count,
                    LayupLength = currentLength,
                    RunwayPointLength = 0,
                    StartPointLength = ParentLayup.RunwayLength,
                    UnpinchPointLength = ParentLayup.RunwayLength + ParentLayup.UnpinchAfterLength,
                    ApproachHeight = ApproachHeight,
                    ApproachAngle = ApproachAngle,
                    RetractHeight = RetractHeight,
                    RetractAngle = RetractAngle,
                    FramePlanningStrategy = FramePlanningStrategy,
                    FrameDistance = FrameDistance,
                    MaxAllowedCurvatureChange = MaxAllowedCurvatureChange
                };

                newPass.Visualization.DisplayProperties.DefaultTapeColor = Visualization.DisplayProperties.PlyTapeColor;
                var err = newPass.GeneratePass();
                // A pass error returns at once, with the ply still invalid and only the earlier
                // passes in PassList.
                if (err != EnumClass.PlanningErrors.None)
                    return err;
                // Rounds each pass length to 2 decimals before summing.
                TotalTapeLength += Math.Round(newPass.LayupLength, 2);
                PassList.Add(newPass);
                count++;
            }

            AddPath.Instance.AddPathDisplayConduit.PlanningCurves.Clear();

            parentLayup.TotalTapeLength += TotalTapeLength / 1000;
            // Records whether this ply's settings differ from the parent's values.
            IsModified = CheckIfModifiedFromLayup();

            // Marked valid before display geometry is built, so a display error returns with the
            // ply already valid.
            IsValid = true;
            IsReplanNeeded = false;

            RhinoApp.SetCommandPrompt(
                $"Planning {parentLayup.LayupName}, Ply {LayerNumber + 1}, Generating tape geometries");
            foreach (Pass pass in PassList)
            {
                var err = pass.GenerateDisplayGeometries();
                if (err != EnumClass.PlanningErrors.None)
                    return err;
            }

            // Lifts the passes to the ply's absolute height: LayerNumber × TapeThickness plus the
            // thickness of previous layups. Ply 3 with thickness 0.2 and previous 1.0 gives 1.6.
            OffsetLayerForThickness(LayerNumber * parentLayup.TapeThickness + parentLayup.PreviousLayupsThickness);

            RhinoApp.SetCommandPrompt("");
            return EnumClass.PlanningErrors.None;
        }
        /// <summary>
        /// Extends the pre planned curves to a minimum length in both directions.
        /// </summary>
        /// <param name="prePlannedToolPaths"></param>
        private void CheckMinimumLengthForPreplannedCurves(ref RhinoList<Curve> prePlannedToolPaths)
        {
            foreach (var pCurve in ParentLayup.PrePlannedToolPaths)
            {
                // Curves that are already long enough, with no manufacturing excess, pass through
                // unchanged.
                if (pCurve.GetLength() < ParentLayup.MinimumPassLength || ManufacturingExcess > 0)
                {
                    Curve pc = null;
                    var cLen = pCurve.GetLength();
                    // A short curve grows by the whole MinimumPassLength; otherwise it grows by
                    // the excess. Length 80 with minimum 100 targets 180, and length 150 with
                    // excess 10 targets 160.
                    var extend = cLen < ParentLayup.MinimumPassLength
                                     ? parentLayup.MinimumPassLength
                                     : ManufacturingExcess;

                    // Curved parts with a boundary extend along the surface at both ends; a failed
                    // extension leaves the curve out of the output.
                    if (!ParentLayup.IsFlat && this.BoundaryArea != null)
                    {
                        if (ExtendCurveAlongBrepOrMesh(pCurve, parentLayup.CombinedBrep,
                        parentLayup.CombinedMesh, cLen + extend, CurveEnd.Both, out pc))
                        {
                            prePlannedToolPaths.Add(pc);
                        }
                    }

                    else
                    {
                        // Otherwise half the extra length goes on each end as a smooth extension;
                        // a null result also leaves the curve out.
                        pc = pCurve.Extend(CurveEnd.Both, extend / 2, CurveExtensionStyle.Smooth);
                        if (pc != null)
                        {
                            prePlannedToolPaths.Add(pc);
                        }
                    }
                }

                else
                {
                    prePlannedToolPaths.Add(pCurve);
                }
            }
        }

        /// <summary>
        /// Checks if any of the layer parameters have been modified from thier initial values.
        /// Primarily for enabling the replan layer arror.
        /// </summary>
        /// <returns></returns>
        private bool CheckIfModifiedFromLayup()
        {
            // Compares ten settings rounded to 2 decimals, so 10.004 and 10.001 count as equal.
            // Speeds, accelerations and orientation do not take part.
            return Math.Round(parentLayup.ApproachHeight, 2) != Math.Round(ApproachHeight, 2)
                   || Math.Round(parentLayup.ApproachAngle, 2) != Math.Round(ApproachAngle, 2)
                   || Math.Round(parentLayup.RetractHeight, 2) != Math.Round(RetractHeight, 2)
                   || Math.Round(parentLayup.RetractAngle, 2) != Math.Round(RetractAngle, 2)
                   || Math.Round(parentLayup.InterPassGap, 2) != Math.Round(Gaps, 2)
                   || Math.Round(parentLayup.ManufacturingExcess, 2) != Math.Round(ManufacturingExcess, 2)
                   || Math.Round(parentLayup.ToolTilt, 2) != Math.Round(ToolTilt, 2)
                   || Math.Round(parentLayup.OverTravelLength, 2) != Math.Round(OvertravelLength, 2)
                   || Math.Round(parentLayup.StaggeringValue, 2) != Math.Round(StaggeringValue, 2)
                   || parentLayup.ReturnStrategy != ReturnStrategy;
        }

        public static bool SaveLayer(Layer layer, ref ArchivableDictionary layerDict,
                                     ref ArchivableDictionary layupDict)
        {
            // Keys must match the ones LoadLayer reads; a key missing on load leaves the
            // constructor default in place.
            layerDict.Set("LayerNumber", layer.LayerNumber);
            layerDict.Set("LayerOrientation", layer.LayerOrientation);
            layerDict.Set("Gaps", layer.Gaps);
            layerDict.Set("ManufacturingExcess", layer.ManufacturingExcess);
            layerDict.Set("OvertravelLength", layer.OvertravelLength);
            layerDict.Set("ToolTilt", layer.ToolTilt);
            layerDict.Set("StaggeringValue", layer.StaggeringValue);
            layerDict.Set("ApproachHeight", layer.ApproachHeight);
            layerDict.Set("ApproachAngle", layer.ApproachAngle);
            layerDict.Set("RetractHeight", layer.RetractHeight);
            layerDict.Set("RetractAngle", layer.RetractAngle);
            layerDict.Set("ReturnStrategy", layer.ReturnStrategy);
            layerDict.Set("TravelSpeed", layer.TravelSpeed);
            layerDict.Set("ApproachSpeed", layer.ApproachSpeed);
            layerDict.Set("RunwaySpeed", layer.RunwaySpeed);
            layerDict.Set("ReducedSpeed", layer.ReducedSpeed);
            layerDict.Set("PreCutSpeed", layer.PreCutSpeed);
            layerDict.Set("PostCutSpeed", layer.PostCutSpeed);
            layerDict.Set("ExtrudeSpeed", layer.ExtrudeSpeed);
            layerDict.Set("ToolRotationSpeed", layer.ToolRotationSpeed);
            layerDict.Set("HomingSpeed", layer.HomingSpeed);
            layerDict.Set("LinearAcceleration", layer.LinearAcceleration);
            layerDict.Set("RotationalAcceleration", layer.RotationalAcceleration);
            layerDict.Set("HomePosition", layer.HomePosition);
            layerDict.Set("UseCustomHomePosition", layer.UseCustomHomePosition);
            layerDict.Set("HeaterIntensity", layer.HeaterIntensity);
            layerDict.Set("ReferenceCurveStrategy", layer.ReferenceCurveStrategy);
            layerDict.Set("SawToothLevel", layer.SawToothLevel);
            layerDict.Set("FrameDistance", layer.FrameDistance);
            layerDict.Set("FramePlanningStrategy", layer.FramePlanningStrategy);
            layerDict.Set("MaxAllowedCurvatureChange", layer.MaxAllowedCurvatureChange);

            // The reference curve is stored as a NURBS curve and only when present; the areas
            // below are handled the same way.
            if (layer.ReferenceCurve != null)
                layerDict.Set("ReferenceCurve", layer.ReferenceCurve.ToNurbsCurve());
            layerDict.Set("ShowLayer", layer.Visualization.ShowLayer);
            layerDict.Set("SupressLayer", layer.SupressLayer);
            layerDict.Set("ShowFrames", layer.Visualization.ShowFrames);
            layerDict.Set("ShowMotionPath", layer.Visualization.ShowMotionPath);
            layerDict.Set("ShowPassNumbers", layer.Visualization.ShowPassNumbers);
            layerDict.Set("ShowTapes", layer.Visualization.ShowTapes);
            layerDict.Set("IsExpanded", layer.Visualization.IsExpanded);
            layerDict.Set("IsChecked", layer.Visualization.IsChecked);
            layerDict.Set("IsModified", layer.IsModified);
            layerDict.Set("AutoReferenceUseOnlyLayupArea", layer.AutoReferenceUseOnlyLayupArea);
            layerDict.Set("IsReplanNeeded", layer.IsReplanNeeded);
            layerDict.Set("ExtendCurveMarchingDis", layer.ExtendCurveMarchingDis);
            layerDict.Set("ExtendToEdgeMarchingDis", layer.ExtendToEdgeMarchingDis);
            layerDict.Set("OffsetOnMeshMarchingDis", layer.OffsetOnMeshMarchingDis);
            layerDict.Set("GapDefinition", layer.GapDefinition);
            layerDict.Set("SplitCurveUsingHolesTolerence", layer.SplitCurveUsingHolesTolerence);
            layerDict.Set("MotionPathMaxDeviation", layer.MotionPathMaxDeviation);
            layerDict.Set("MotionPathMinDeviation", layer.MotionPathMinDeviation);
            layerDict.Set("MotionPathMeanDeviation", layer.MotionPathMeanDeviation);
            layerDict.Set("FiberMaterial", layer.FiberMaterial);

            if (layer.LayerArea != null)
                layerDict.Set("LayerArea", layer.LayerArea);
            if (layer.BoundaryArea != null)
                layerDict.Set("BoundaryArea", layer.BoundaryArea);

            layerDict.Set("TotalTapeLength", layer.TotalTapeLength);
            layerDict.Set("PassCount", layer.PassCount);
            layerDict.Set("IsStaggered", layer.IsStaggered);
            layerDict.Set("IsReferenceCurveBrepEdge", layer.IsReferenceCurveBrepEdge);
            layerDict.Set("IsValid", layer.IsValid);

            // Each pass writes itself into layerDict through Pass.SavePass.
            if (layer.PassList.Count > 0)
            {
                foreach (Pass pass in layer.PassList)
                {
                    var passDict = new ArchivableDictionary();
                    Pass.SavePass(pass, ref passDict, ref layerDict);
                }
            }

            // Stores the ply under "Layer N" with its LayerNumber, the same key LoadLayer looks
            // up. Always returns true.
            layupDict.Set($"Layer {layer.LayerNumber}", layerDict);
            return true;
        }

        public static bool LoadLayer(int layerNum, ref ArchivableDictionary layupDict, ref Layup parentLayup)
        {
            ArchivableDictionary nullDict = new ArchivableDictionary();
            var tempString = $"Layer {layerNum}";
            // A missing entry returns the nullDict instance itself, so the reference comparison
            // below detects absence.
            var layerDict = layupDict.GetDictionary(tempString, nullDict);

            if (layerDict != nullDict)
            {
                // Starts from the parent's defaults, then each present key overrides them through
                // its setter. IsValid is still false, so the replan hooks stay quiet, though the
                // SupressLayer setter still refreshes the parent's time estimate.
                var layer = new Layer(parentLayup);
                // Values are cast directly; a stored value of another type throws and ends the
                // load.
                if (layerDict.ContainsKey(tempString = "LayerNumber"))
                    layer.LayerNumber = (int)layerDict[tempString];
                if (layerDict.ContainsKey(tempString = "LayerOrientation"))
                    layer.LayerOrientation = (double)layerDict[tempString];
                if (layerDict.ContainsKey(tempString = "Gaps"))
                    layer.Gaps = (double)layerDict[tempString];
                if (layerDict.ContainsKey(tempString = "ManufacturingExcess"))
                    layer.ManufacturingExcess = (double)layerDict[tempString];
                if (layerDict.ContainsKey(tempString = "OvertravelLength"))
                    layer.OvertravelLength = (double)layerDict[tempString];
                if (layerDict.ContainsKey(tempString = "ToolTilt"))
                    layer.ToolTilt = (double)layerDict[tempString];
                if (layerDict.ContainsKey(tempString = "StaggeringValue"))
                    layer.StaggeringValue = (double)layerDict[tempString];
                if (layerDict.ContainsKey(tempString = "ApproachHeight"))
                    layer.ApproachHeight = (double)layerDict[tempString];
                if (layerDict.ContainsKey(tempString = "ApproachAngle"))
                    layer.ApproachAngle = (double)layerDict[tempString];
                if (layerDict.ContainsKey(tempString = "RetractHeight"))
                    layer.RetractHeight = (double)layerDict[tempString];
                if (layerDict.ContainsKey(tempString = "RetractAngle"))
                    layer.RetractAngle = (double)layerDict[tempString];
                if (layerDict.ContainsKey(tempString = "ReturnStrategy"))
                    layer.ReturnStrategy = (int)layerDict[tempString];
                if (layerDict.ContainsKey(tempString = "TravelSpeed"))
                    layer.TravelSpeed = (double)layerDict[tempString];
                if (layerDict.ContainsKey(tempString = "ApproachSpeed"))
                    layer.ApproachSpeed = (double)layerDict[tempString];
                if (layerDict.ContainsKey(tempString = "RunwaySpeed"))
                    layer.RunwaySpeed = (double)layerDict[tempString];
                if (layerDict.ContainsKey(tempString = "ReducedSpeed"))
                    layer.ReducedSpeed = (double)layerDict[tempString];
                if (layerDict.ContainsKey(tempString = "PreCutSpeed"))
                    layer.PreCutSpeed = (double)layerDict[tempString];
                if (layerDict.ContainsKey(tempString = "PostCutSpeed"))
                    layer.PostCutSpeed = (double)layerDict[tempString];
                if (layerDict.ContainsKey(tempString = "OvertravelLength"))
                    layer.OvertravelLength = (double)layerDict[tempString];
                if (layerDict.ContainsKey(tempString = "ExtrudeSpeed"))
                    layer.ExtrudeSpeed = (double)layerDict[tempString];
                if (layerDict.ContainsKey(tempString = "ToolRotationSpeed"))
                    layer.ToolRotationSpeed = (double)layerDict[tempString];
                if (layerDict.ContainsKey(tempString = "HomingSpeed"))
                    layer.HomingSpeed = (double)layerDict[tempString];
                if (layerDict.ContainsKey(tempString = "LinearAcceleration"))
                    layer.LinearAcceleration = (double)layerDict[tempString];
                if (layerDict.ContainsKey(tempString = "RotationalAcceleration"))
                    layer.RotationalAcceleration = (double)layerDict[tempString];
                if (layerDict.ContainsKey(tempString = "HeaterIntensity"))
                    layer.HeaterIntensity = (double)layerDict[tempString];
                // FrameDistance and MaxAllowedCurvatureChange push into passes, but none are
                // loaded yet, so only the fields change.
                if (layerDict.ContainsKey(tempString = "FrameDistance"))
                    layer.FrameDistance = (double)layerDict[tempString];
                if (layerDict.ContainsKey(tempString = "MaxAllowedCurvatureChange"))
                    layer.MaxAllowedCurvatureChange = (double)layerDict[tempString];
                if (layerDict.ContainsKey(tempString = "FramePlanningStrategy"))
                    layer.FramePlanningStrategy = (int)layerDict[tempString];
                if (layerDict.ContainsKey(tempString = "HomePosition"))
                    layer.HomePosition = (Plane)layerDict[tempString];
                if (layerDict.ContainsKey(tempString = "UseCustomHomePosition"))
                    layer.UseCustomHomePosition = (bool)layerDict[tempString];
                if (layerDict.ContainsKey(tempString = "ReferenceCurveStrategy"))
                    layer.ReferenceCurveStrategy = (int)layerDict[tempString];
                if (layerDict.ContainsKey(tempString = "SawToothLevel"))
                    layer.SawToothLevel = (int)layerDict[tempString];
                if (layerDict.ContainsKey(tempString = "ReferenceCurve"))
                    layer.ReferenceCurve = (Curve)layerDict[tempString];
                if (layerDict.ContainsKey(tempString = "ShowLayer"))
                    layer.Visualization.ShowLayer = (bool)layerDict[tempString];
                if (layerDict.ContainsKey(tempString = "SupressLayer"))
                    layer.SupressLayer = (bool)layerDict[tempString];
                if (layerDict.ContainsKey(tempString = "ShowFrames"))
                    layer.Visualization.ShowFrames = (bool)layerDict[tempString];
                if (layerDict.ContainsKey(tempString = "ShowMotionPath"))
                    layer.Visualization.ShowMotionPath = (bool)layerDict[tempString];
                if (layerDict.ContainsKey(tempString = "ShowTapes"))
                    layer.Visualization.ShowTapes = (bool)layerDict[tempString];
                if (layerDict.ContainsKey(tempString = "ShowPassNumbers"))
                    layer.Visualization.ShowPassNumbers = (bool)layerDict[tempString];
                if (layerDict.ContainsKey(tempString = "IsExpanded"))
                    layer.Visualization.IsExpanded = (bool)layerDict[tempString];
                if (layerDict.ContainsKey(tempString = "IsChecked"))
                    layer.Visualization.IsChecked = (bool)layerDict[tempString];
                if (layerDict.ContainsKey(tempString = "IsModified"))
                    layer.IsModified = (bool)layerDict[tempString];

                if (layerDict.ContainsKey(tempString = "AutoReferenceUseOnlyLayupArea"))
                    layer.AutoReferenceUseOnlyLayupArea = (bool)layerDict[tempString];
                if (layerDict.ContainsKey(tempString = "OffsetOnMeshMarchingDis"))
                    layer.OffsetOnMeshMarchingDis = (double)layerDict[tempString];
                if (layerDict.ContainsKey(tempString = "GapDefinition"))
                    layer.GapDefinition = (double)layerDict[tempString];
                if (layerDict.ContainsKey(tempString = "SplitCurveUsingHolesTolerence"))
                    layer.SplitCurveUsingHolesTolerence = (double)layerDict[tempString];
                if (layerDict.ContainsKey(tempString = "ExtendCurveMarchingDis"))
                    layer.ExtendCurveMarchingDis = (double)layerDict[tempString];
                if (layerDict.ContainsKey(tempString = "ExtendToEdgeMarchingDis"))
                    layer.ExtendToEdgeMarchingDis = (double)layerDict[tempString];
                if (layerDict.ContainsKey(tempString = "FiberMaterial"))
                    layer.FiberMaterial = (string)layerDict[tempString];
                if (layerDict.ContainsKey(tempString = "LayerArea"))
                    layer.LayerArea = (Brep)layerDict[tempString];
                if (layerDict.ContainsKey(tempString = "BoundaryArea"))
                    layer.BoundaryArea = (Brep)layerDict[tempString];

                if (layerDict.ContainsKey(tempString = "IsStaggered"))
                    layer.IsStaggered = (bool)layerDict[tempString];
                if (layerDict.ContainsKey(tempString = "IsReferenceCurveBrepEdge"))
                    layer.IsReferenceCurveBrepEdge = (bool)layerDict[tempString];

                if (layerDict.ContainsKey(tempString = "TotalTapeLength"))
                    layer.TotalTapeLength = (double)layerDict[tempString];
                if (layerDict.ContainsKey(tempString = "PassCount"))
                    layer.PassCount = (int)layerDict[tempString];
                // Passes are loaded once PassCount is known and before IsValid is set, so they
                // exist when the parent re-checks validity.
                for (int i = 0; i < layer.PassCount; i++)
                {
                    Pass.LoadPass(i, ref layerDict, ref layer);
                }
                if (layerDict.ContainsKey(tempString = "IsValid"))
                    layer.IsValid = (bool)layerDict[tempString];

                // Reassigns the same parent that was passed to the constructor.
                layer.ParentLayup = parentLayup;

                // An absent key defaults to false.
                if (!layerDict.ContainsKey(tempString = "IsReplanNeeded"))
                {
                    layer.IsReplanNeeded = false;
                }

                else
                {
                    layer.IsReplanNeeded = (bool)layerDict[tempString];
                }

                // Only a found entry adds a ply to the parent; the method returns true either way.
                parentLayup.LayerList.Add(layer);
            }
            return true;
        }

        public override string ToString()
        {
            var returnString = string.Empty;
            // Plies are shown 1-based with the orientation in degrees; "[F] " marks a flipped ply.
            returnString += $"{(isFlipped ? "[F] " : "")}Ply {layerNumber + 1} ({layerOrientation}°), ";
            returnString += $"{passList.Count(p => !p.SupressPass)} Passes{(IsValid ? "" : " [Invalid]")}\n";
            // EstimateTapeLength overwrites TotalTapeLength, so the weight line below uses the
            // fresh value; dividing by 1000 turns the stored millimetres into metres.
            returnString += $"Tape Used: {Math.Round((EstimateTapeLength() / 1000), 2)} m\n";
            EstimateLayupTime(out double hours, out double minutes);
            returnString += $"Est. layup time: {hours} hrs, {minutes} mins\n";

            // The weight is rounded to whole grams.
            returnString += $"Est. weight: {Math.Round(EstimateLayerWeight())} grams\n";

            return returnString;
        }
    }
}
