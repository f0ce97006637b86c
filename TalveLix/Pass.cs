/*
 * Plans and displays one tape pass of a layer for a robotic tape-laying layup, from a picked tool
 * path to robot frames, preview curves, a tape solid, and time and tape estimates. GeneratePass
 * copies InitialToolPath and extends it at the start for the runway and at the end for overtravel.
 * It stores the result as PassContour with arc-length positions along it, then calls
 * GenerateRobotFrames, which places frames at those positions and at curved sample points and then
 * derives the approach, retract and travel frames. OffsetForThickness and
 * GenerateDisplayGeometries must follow, because the path curves and tape brep are built from the
 * current frames and their FrameNumber indices. RobotFramesList, the point lengths and
 * Visualization are the state every stage reads and rewrites, and SavePass and LoadPass store and
 * restore them through ArchivableDictionary entries.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Rhino;
using Rhino.Collections;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Runtime;
using Rhino.UI;

using static TalveLix.AddPath;

namespace TalveLix
{
    public partial class Pass
    {
        #region Members

        /// <summary>
        /// Zero-based position of the pass. CalculateTravelPath uses it directly as an index into
        /// the parent layer's PassList, so it has to match the pass's place in that list.
        /// </summary>
        private int passNumber;
        private Layer parentLayer;
        private double layupLength;
        /// <summary>
        /// Ordered frames of the pass: an Approach frame first, then contour frames sorted by curve
        /// parameter, then Retract and, for the follow-curve return, Travel frames.
        /// GenerateRobotFrames gives each contour frame a FrameNumber equal to its list index, and
        /// GeneratePathCurves indexes the list by those numbers.
        /// </summary>
        private RhinoList<Frame> robotFramesList;
        /// <summary>
        /// Backing field for both PassContour and PassCurve, so setting either property changes the
        /// other.
        /// </summary>
        private Curve passCurve;
        private Curve offsettedPassContour;
        /// <summary>
        /// Tool path before the runway and overtravel extensions. FlipPassDirection reverses this
        /// curve in place, while GeneratePass only ever works on a duplicate of it.
        /// </summary>
        private Curve initialToolPath;
        /// <summary>
        /// These point lengths are arc-length distances from the start of PassContour at which
        /// GenerateRobotFrames places the RunwayStart, LayupStart, LayupEnd, Cutting, OverTravelEnd
        /// and UnpinchFeed frames.
        /// </summary>
        private double runwayPointLength;
        private double startPointLength;
        private double endPointLength;
        private double cutPointLength;
        private double overtravelPointLength;
        private double unpinchPointLength;
        /// <summary>
        /// Last value passed to OffsetForThickness; FlipPassDirection applies it again to the
        /// replanned frames.
        /// </summary>
        private double thicknessOffset;
        private PassVisualization visualization;
        private bool showFrames, supressPass, showPass;
        private bool isLine;
        private int frameCount;
        private bool isValid;
        private bool isFlipped;
        private bool isColinearWithPrevious;
        private bool isColinearWithNext;
        private double approachHeight;
        private double retractHeight;
        private double approachAngle;
        private double retractAngle;
        /// <summary>
        /// Stored as an int and compared against EnumClass.ReturnStrategy values cast to int.
        /// </summary>
        private int returnStrategy;
        private double frameDistance;
        private int framePlanningStrategy;
        /// <summary>
        /// Exposed as MaxAllowedCurvatureChange and passed to DiscretizeToolPath as its tolerance
        /// argument.
        /// </summary>
        private double maxCurvatureRadius;

        /// <summary>
        /// Each setter of the three deviation properties calls the parent layer's
        /// UpdateMotionPathDeviations after storing its value.
        /// </summary>
        private double motionPathMaxDeviation;
        private double motionPathMeanDeviation;
        private double motionPathMinDeviation;

        #endregion Members

        #region Accessors

        public Layer ParentLayer { get => parentLayer; set => parentLayer = value; }
        public double LayupLength { get => layupLength; set => layupLength = value; }
        public int PassNumber { get => passNumber; set => passNumber = value; }
        public RhinoList<Frame> RobotFramesList { get => robotFramesList; set => robotFramesList = value; }
        /// <summary>
        /// PassContour and PassCurve both read and write passCurve.
        /// </summary>
        public Curve PassContour { get => passCurve; set => passCurve = value; }
        public bool ShowFrames { get => showFrames; set => showFrames = value; }
        /// <summary>
        /// Changing suppression asks the parent layup to recalculate its estimated layup time. The
        /// call is skipped while the pass has no layer or the layer has no layup.
        /// </summary>
        public bool SupressPass
        {
            get { return supressPass; }
            set
            {
                supressPass = value;
                if (parentLayer != null && parentLayer.ParentLayup != null)
                {
                    parentLayer.ParentLayup.RecalculateEstimatedLayupTime();
                }
            }
        }
        public int FrameCount { get => frameCount; set => frameCount = value; }
        public bool ShowPass { get => showPass; set => showPass = value; }
        public PassVisualization Visualization { get => visualization; set => visualization = value; }
        public double StartPointLength { get => startPointLength; set => startPointLength = value; }
        public double EndPointLength { get => endPointLength; set => endPointLength = value; }
        public double CutPointLength { get => cutPointLength; set => cutPointLength = value; }
        public double OvertravelPointLength { get => overtravelPointLength; set => overtravelPointLength = value; }
        public Curve PassCurve { get => passCurve; set => passCurve = value; }
        public Curve OffsettedPassContour { get => offsettedPassContour; set => offsettedPassContour = value; }
        public double RunwayPointLength { get => runwayPointLength; set => runwayPointLength = value; }
        public double UnpinchPointLength { get => unpinchPointLength; set => unpinchPointLength = value; }
        public bool IsLine { get => isLine; set => isLine = value; }
        public bool IsValid { get => isValid; set => isValid = value; }
        public double ThicknessOffset { get => thicknessOffset; set => thicknessOffset = value; }
        public Curve InitialToolPath { get => initialToolPath; set => initialToolPath = value; }
        public bool IsFlipped { get => isFlipped; set => isFlipped = value; }
        public double ApproachHeight { get => approachHeight; set => approachHeight = value; }
        public double RetractHeight { get => retractHeight; set => retractHeight = value; }
        public double ApproachAngle { get => approachAngle; set => approachAngle = value; }
        public double RetractAngle { get => retractAngle; set => retractAngle = value; }
        public bool IsColinearWithPrevious { get => isColinearWithPrevious; set => isColinearWithPrevious = value; }
        public bool IsColinearWithNext { get => isColinearWithNext; set => isColinearWithNext = value; }
        /// <summary>
        /// Setting a return strategy replans the whole pass at once when the parent layer is valid
        /// and frames already exist, because GenerateApproachRetract builds Travel frames only for
        /// the follow-curve strategy. A pass without frames only stores the value; LoadPass relies
        /// on this, since it reads this key before loading any frames.
        /// </summary>
        public int ReturnStrategy
        {
            get { return returnStrategy; }
            set
            {
                returnStrategy = value;
                if (parentLayer.IsValid && RobotFramesList.Count > 0)
                {
                    ReplanPass();
                }
            }
        }
        public double FrameDistance { get => frameDistance; set => frameDistance = value; }
        public int FramePlanningStrategy { get => framePlanningStrategy; set => framePlanningStrategy = value; }
        public double MaxAllowedCurvatureChange { get => maxCurvatureRadius; set => maxCurvatureRadius = value; }
        /// <summary>
        /// These setters need a non-null parent layer, which each one notifies through
        /// UpdateMotionPathDeviations after storing the value.
        /// </summary>
        public double MotionPathMaxDeviation
        {
            get => motionPathMaxDeviation;
            set
            {
                motionPathMaxDeviation = value;
                parentLayer.UpdateMotionPathDeviations();
            }
        }
        public double MotionPathMeanDeviation
        {
            get => motionPathMeanDeviation;
            set
            {
                motionPathMeanDeviation = value;
                parentLayer.UpdateMotionPathDeviations();
            }
        }
        public double MotionPathMinDeviation
        {
            get => motionPathMinDeviation;
            set
            {
                motionPathMinDeviation = value;
                parentLayer.UpdateMotionPathDeviations();
            }
        }

        #endregion Accessors

        #region CreateFunctions

        //If Buildslayups file is being read, we need to create the pass and assign following parameters
        public Pass(Layer parent)
        {
            // Fields are set directly rather than through the properties, so building a pass
            // triggers no replanning, no layup time recalculation and no deviation update. The
            // parent must not be null, because its approach, retract and return settings are
            // copied below.
            parentLayer = parent;
            layupLength = 0.0;
            passNumber = 0;
            robotFramesList = new RhinoList<Frame>();
            passCurve = null;
            visualization = new PassVisualization();
            supressPass = false;
            showPass = true;
            showFrames = false;
            frameCount = 0;
            thicknessOffset = 0.0;
            isColinearWithNext = isColinearWithPrevious = false;

            // Each new pass starts with the layer's approach and retract heights and angles and
            // its return strategy. These can later differ per pass through ReplanApproachRetract
            // or the property setters.
            approachHeight = parentLayer.ApproachHeight;
            approachAngle = parentLayer.ApproachAngle;
            retractHeight = parentLayer.RetractHeight;
            retractAngle = parentLayer.RetractAngle;
            returnStrategy = parentLayer.ReturnStrategy;
        }
        #endregion CreateFunctions

        #region Methods

        /// <summary>
        /// Estimates the estimated layup time of all of the tape. Currently drop off time is estimated at 0. Acceleration is constant
        /// </summary>
        /// <returns></returns>
        public double EstimateLayupTime()
        {
            // Sums a trapezoidal speed profile over each motion segment of the pass. Each segment
            // accelerates at the layer's LinearAcceleration from its entry speed to its target
            // speed, cruises, then changes to its exit speed; one second is added at the end.
            // Segments that are missing, or whose length rounds to zero at two decimals, add no
            // time.
            double layupTime = 0;

            // Check if it is the first layer and if it has first layup settings enabled
            bool firstLayup = false;
            // The pass is on the first layer when its layer number matches that of the first
            // unsuppressed layer in the layup's LayerList.
            if (ParentLayer.ParentLayup.LayerList.Where(l => !l.SupressLayer).First().LayerNumber == ParentLayer.LayerNumber)
            {
                firstLayup = true;
            }

            // Check if the tape path is too short to reach desired speeds
            bool tooShortForDesired = false;
            // Precut plus postcut length, rounded to a whole number. At or below the layup's
            // MinimumPassLength, every layup segment uses ReducedSpeed, as it also does on the
            // first layer unless the layup lies on top of a previous one.
            if (Math.Round((Visualization.PreCutPath?.GetLength() ?? 0) + (Visualization.PostCutPath?.GetLength() ?? 0)) <= ParentLayer.ParentLayup.MinimumPassLength)
            {
                tooShortForDesired = true;
            }

            // Conditionally set the speed for the layup path
            bool setLayupSpeedToFirstSpeed = (firstLayup && !ParentLayer.ParentLayup.IsOnTopOfPreviousLayup) || tooShortForDesired;

            // Let's get the motion path paths to filter out the motions
            RhinoList<Curve> curves = new RhinoList<Curve>
            {
                // The listed curves here will be the only tapes that counted for time estimation
                Visualization.TravelPath,
                (Math.Round(Visualization.ApproachPath?.GetLength() ?? 0, 2) > 0) ? Visualization.ApproachPath : null,
                Visualization.RunwayPath,
                Visualization.PreCutPath,
                Visualization.PostCutPath,
                Visualization.OverTravelPath,
                (Math.Round(Visualization.RetractPath?.GetLength() ?? 0, 2) > 0) ? Visualization.RetractPath : null
            };

            // Let's use the speeds set by the user to act as the dynamic speed starting off
            // These indices should match the list of Rhino curve items above
            RhinoList<double> speeds = new RhinoList<double>
            {
                // The listed speeds here will be the only tapes that counted for time estimation
                0, 0, 0, ParentLayer.RunwaySpeed, 0, 0, 0
            };
            // We need a variable to store the settings that the user applies
            RhinoList<double> settingsSpeeds = new RhinoList<double>
            {
                ParentLayer.TravelSpeed, ParentLayer.ApproachSpeed, ParentLayer.RunwaySpeed,
                setLayupSpeedToFirstSpeed ? ParentLayer.ReducedSpeed : ParentLayer.PreCutSpeed,
                setLayupSpeedToFirstSpeed ? ParentLayer.ReducedSpeed : ParentLayer.PostCutSpeed,
                setLayupSpeedToFirstSpeed ? ParentLayer.ReducedSpeed : ParentLayer.PostCutSpeed,
                ParentLayer.ApproachSpeed
            };

            // The three lists are parallel by index: travel, approach, runway, precut, postcut,
            // overtravel, retract. speeds holds entry speeds, all zero except precut, which starts
            // at the runway speed; settingsSpeeds holds the target speeds, and the retract segment
            // uses ApproachSpeed. Approach and retract are left null when their rounded length is
            // zero, and null entries are skipped here.
            for (int i = 0; i < curves.Count; i++)
            {
                // First check if the curve is valid
                if (curves[i] != null && Math.Round(curves[i].GetLength(), 2) > 0)
                {
                    // The exit speed is the next segment's entry speed, so the runway ends at
                    // RunwaySpeed and every other segment, including the last, ends at rest.
                    double v_0 = speeds[i];
                    double v_f = (i + 1 == curves.Count) ? 0 : speeds[i + 1];

                    // We're going to reassign the two following variables
                    // These two right here are going to mirror a trapezoidal graph
                    double v_top, v_bottom;
                    // v_top and v_bottom both start at the target speed and only change when the
                    // segment is too short to reach it.
                    v_top = v_bottom = settingsSpeeds[i];

                    double A = ParentLayer.LinearAcceleration;

                    // We want to get the total distance of the current curve
                    double distance_total = curves[i].GetLength();

                    // Distance needed to go from v_0 to v_top, from v² = v_0² + 2·A·x. Example:
                    // v_0 = 0, v_top = 100 and A = 500 give x_1 = 10000 / 1000 = 10.
                    double x_1 = Math.Abs((Math.Pow(v_top , 2.0) - Math.Pow(v_0 , 2.0)) / (2.0 * A));

                    // In the normal case x_1e is the distance to change from v_bottom to the exit
                    // speed, and x_2 is the cruise distance left over, clamped at zero. Continuing
                    // the example with a length of 100 and v_f = 0: x_1e = 10 and x_2 = 100 − 10 −
                    // 10 = 80.
                    double x_2, x_1e;

                    // When acceleration alone would take half the segment or more, the profile
                    // becomes a triangle: half the length to speed up, half to slow down, no
                    // cruise, and a peak speed from the kinematic formula. Example: length 15, v_0
                    // = 0 and A = 500 give x_1 = 7.5 and a peak of √7500 ≈ 86.6.
                    if (x_1 >= distance_total / 2)
                    {
                        x_1 = distance_total / 2;
                        x_1e = distance_total / 2;
                        x_2 = 0;

                        // using kinematic formula for v_top
                        v_top = v_bottom = Math.Sqrt(Math.Pow(v_0, 2) + 2 * A * x_1);
                    }
                    else
                    {
                        // Acell2 = Abs(V_f^2 - V_top^2)/(2 * A)
                        x_1e = Math.Abs((Math.Pow(v_f, 2.0) - Math.Pow(v_bottom, 2.0)) / (2.0 * A));

                        // Total_Dis = Dis1 + Dis2 + Acell1 + Acell2
                        x_2 = Math.Max(distance_total - x_1 - x_1e, 0);
                    }

                    // t_1 is dt1
                    double t_1 = Math.Abs((v_top - v_0) / A);
                    // Ramp times from the speed differences, plus the cruise time x_2 / v_top on
                    // the next line. For the 100-long example: t_1 = 100 / 500 = 0.2, t_2 = 0.2
                    // and cruise 80 / 100 = 0.8, so the segment adds 1.2. The 15-long triangle
                    // gives t_1 = t_2 ≈ 0.173 and no cruise.
                    double t_2 = Math.Abs((v_f - v_bottom) / A);

                    // And finally calculate d3, x_3 can be 0 if v_bottom is equal to v_top, but v_bottom cannot be zero
                    double t_3 = x_2 / v_top;

                    // Don't forger to add the following to the total time
                    layupTime += t_1 + t_3 + t_2;
                }
            }

            // A fixed one second is added once per pass, on top of the segment times.
            layupTime += 1;
            return layupTime;
        }

        /// <summary>
        /// Extends the created pass for robot safety, will be used later
        /// </summary>
        /// <param name="parentCurve"></param>
        /// <param name="curveEnd"></param>
        public void ExtendToolPath(Curve parentCurve, CurveEnd curveEnd)
        { }

        /// <summary>
        /// Flips the pass direction, for reverse laydown
        /// </summary>
        public bool FlipPassDirection(bool value)
        {
            // Returns false without any change when the pass already has the requested direction,
            // so repeated calls with the same value do nothing.
            if (isFlipped == value) return false;

            // Flipping needs both the parent layer and its layup to be valid; otherwise nothing is
            // reversed.
            if (!parentLayer.IsValid || !parentLayer.ParentLayup.IsValid) return false;

            // The stored tool path is reversed in place before GeneratePass duplicates it, so the
            // new plan runs the other way.
            if (initialToolPath == null)
            {
                ShowMessage("Invalid initial tool path, replan the layup to fix this", "Error while flipping tape direction");
                return false;
            }
            else initialToolPath.Reverse();

            EnumClass.PlanningErrors planningError;
            // On success the new frames get the pass's stored thickness offset back before the
            // display geometry is rebuilt from them.
            if ((planningError = GeneratePass()) == EnumClass.PlanningErrors.None)
            {
                OffsetForThickness(ThicknessOffset);
                GenerateDisplayGeometries();
                // Every pass in the layer recalculates its travel path, because each one links to
                // the first frame of the next unsuppressed pass, and this replan may have moved
                // that frame.
                parentLayer.PassList.ForEach(p => { p.CalculateTravelPath(); });
                IsFlipped = value;
                return true;
            }
            else
            {
                switch (planningError)
                {
                    case EnumClass.PlanningErrors.InvalidInitialToolPath:
                        ShowMessage("Invalid initial tool path, replan the layup to fix this", "Error while flipping tape direction");
                        break;
                    default:
                        ShowMessage($"Something went wrong, could not flip pass\n\nReason: {planningError}", "Error while flipping tape direction");
                        break;
                }
                // Reversing again restores the tool path's direction, so a failed flip leaves
                // InitialToolPath pointing the way it did before.
                initialToolPath.Reverse();

                return false;
            }
        }

        /// <summary>
        /// Generated the complete planned pass with frames, extensions for robot safety, generates preview curves,travel path etc.
        /// </summary>
        /// <returns></returns>
        public EnumClass.PlanningErrors GeneratePass()
        {
            // Without a tool path nothing is planned, and the existing contour and frames stay as
            // they are.
            if (initialToolPath == null) return EnumClass.PlanningErrors.InvalidInitialToolPath;
            RhinoApp.SetCommandPrompt($"Planning Pass {PassNumber + 1} for Ply {ParentLayer.LayerNumber + 1}");
            Curve tempCurve = InitialToolPath.DuplicateCurve();
            // With S planning, every odd PassNumber (the second, fourth and so on, counting from
            // one) is planned in reverse so consecutive passes alternate direction. Only the
            // duplicate is reversed.
            if (parentLayer.ParentLayup.EnableSPlanning && PassNumber % 2 != 0)
            {
                tempCurve.Reverse();
            }

            // The runway extension is applied first, at the start, and the overtravel extension
            // then at the end of that result. Either failure aborts planning with its own error
            // before PassContour is touched.
            if (!ExtendForRunway(tempCurve, out tempCurve)) return EnumClass.PlanningErrors.RunwayGenerationFailed;
            if (!ExtendForOvertravel(tempCurve, out tempCurve)) return EnumClass.PlanningErrors.OverTravelPathError;

            // Extension certainly preserves the curve domain, but in case some funny business goes down
            if (tempCurve.Domain.IsDecreasing) tempCurve.Domain.MakeIncreasing();

            double length = tempCurve.GetLength();
            PassContour = tempCurve;

            // Only the end, overtravel and cut lengths are set here, from the extended length; the
            // runway start, layup start and unpinch lengths keep their current values. Example:
            // extended length 1000, OvertravelLength 50 and MinimumCutLength 100 give
            // EndPointLength 950, OvertravelPointLength 1000 and CutPointLength 850.
            EndPointLength = length - parentLayer.OvertravelLength;
            OvertravelPointLength = length;
            CutPointLength = length - parentLayer.OvertravelLength - parentLayer.ParentLayup.MinimumCutLength;

            // Frames are generated from the lengths just set, and any planning error is returned
            // for the caller to report.
            return GenerateRobotFrames();
        }

        /// <summary>
        /// This function checks if flat or not, and extends curves to get to start runway point 
        /// </summary>
        /// <param name="inputCurve"></param>
        /// <param name="outputCurve"></param>
        private bool ExtendForRunway(Curve inputCurve, out Curve outputCurve)
        {
            // Initialize with input curve and get initial length
            outputCurve = inputCurve;
            // With a RunwayLength of zero or below, the input curve is returned unchanged and the
            // method succeeds. The length measured here matters for curved layups, whose extension
            // below takes a target total length rather than an added length.
            double length = outputCurve.GetLength();

            // Not making this a conditional statement, because we want to be able to flip pass directions after creating them
            if (parentLayer.ParentLayup.RunwayLength > 0)
            {
                // Extending for flat is easy becasue that's what extend was made for. Just extend by runway length and we're good :-)
                if (parentLayer.ParentLayup.IsFlat)
                {
                    // On a flat layup the start is extended by a straight line of RunwayLength; a
                    // null result from Extend fails the step.
                    Curve tempCurve = inputCurve.Extend(CurveEnd.Start, parentLayer.ParentLayup.RunwayLength, CurveExtensionStyle.Line);

                    if (tempCurve == null) return false;
                    else outputCurve = tempCurve;
                }
                else
                {
                    // Check if we have the area yeet
                    if (parentLayer.BoundaryArea == null) return false;

                    // On a curved layup the curve is extended along the combined brep or mesh
                    // until its total length is the old length plus RunwayLength, for example 800
                    // + 100 = 900. Planning fails when the layer has no boundary area or the
                    // extension fails.
                    if (!parentLayer.ExtendCurveAlongBrepOrMesh(
                        inputCurve, 
                        parentLayer.ParentLayup.CombinedBrep, 
                        parentLayer.ParentLayup.CombinedMesh,
                        length + parentLayer.ParentLayup.RunwayLength, 
                        CurveEnd.Start, 
                        out Curve tempCurve)) return false;

                    outputCurve = tempCurve;


                    // Debug
                    AddPath.Instance.AddPathDisplayConduit.PlanningCurves.Add(outputCurve);
                    // The extended curve is also added to the AddPath display conduit's planning
                    // curves, and the views are redrawn, so each curved extension shows up while
                    // planning.
                    AddPath.RedrawViews();
                }
            }

            return true;
        }

        /// <summary>
        /// This function checks if flat or not, and extends curves to get to 'travel away from end point'
        /// </summary>
        /// <param name="inputCurve"></param>
        /// <param name="outputCurve"></param>
        private bool ExtendForOvertravel(Curve inputCurve, out Curve outputCurve)
        {
            // Initialize with input curve and get initial length
            outputCurve = inputCurve;
            // Works like ExtendForRunway, but at the end of the curve and by the layer's
            // OvertravelLength instead of the layup's RunwayLength. With an overtravel of zero or
            // below, the input curve comes back unchanged.
            double length = outputCurve.GetLength();

            // Not making this a conditional statement, because we want to be able to flip pass directions after creating them
            if (parentLayer.OvertravelLength > 0)
            {
                // Extending for flat is easy becasue that's what extend was made for. Just extend by overtravel length and we're good :-)
                if (parentLayer.ParentLayup.IsFlat)
                {
                    // Flat layups get a straight extension at the end; a null result fails the
                    // step.
                    Curve tempCurve = inputCurve.Extend(CurveEnd.End, parentLayer.OvertravelLength, CurveExtensionStyle.Line);

                    if (tempCurve == null) return false;
                    else outputCurve = tempCurve;
                }
                else
                {
                    // Check if we have the area yeet
                    if (parentLayer.BoundaryArea == null) return false;

                    // The target total length is the old length plus the overtravel, for example
                    // 800 + 50 = 850.
                    if (!parentLayer.ExtendCurveAlongBrepOrMesh(inputCurve, parentLayer.ParentLayup.CombinedBrep, parentLayer.ParentLayup.CombinedMesh, length + parentLayer.OvertravelLength, CurveEnd.End, out Curve tempCurve)) return false;
                    outputCurve = tempCurve;


                    // Debug
                    AddPath.Instance.AddPathDisplayConduit.PlanningCurves.Add(outputCurve);
                    AddPath.RedrawViews();
                }
            }

            return true;
        }

        /// <summary>
        /// Simple estimation of tape length, by taking sum of precut and post cut distances.
        /// </summary>
        /// <returns></returns>
        public double EstimateTapeLength()
        {
            // Tape length counts only the precut and postcut paths, which run from LayupStart to
            // LayupEnd. Runway, overtravel and motion paths are excluded, and a missing path
            // counts as zero.
            double length = 0.0;
            length += (Visualization.PreCutPath?.GetLength() ?? 0);
            length += (Visualization.PostCutPath?.GetLength() ?? 0);
            return length;
        }

        /// <summary>
        /// Estimate tape weight in terms of stacking sequence
        /// </summary>
        /// <returns></returns>
        private double EstimateTapeWeight()
        {
            // Length times tape width times areal weight, divided by 1000·1000 to turn square
            // millimetres into square metres when lengths are in millimetres, as ToString labels
            // them. Example: 1000 mm of 10 mm tape at 200 g/m² gives 1000·10·200 / 1e6 = 2 g.
            return EstimateTapeLength() * parentLayer.ParentLayup.TapeWidth * parentLayer.ParentLayup.TapeGsm / (1000 * 1000);
        }

        /// <summary>
        /// Checks if a pass is colinear with the next pass that is not suppressed.
        /// </summary>
        /// <returns></returns>
        private bool IsCollinearWithNextPass(double maximumDistance)
        {
            // The flag is reset first, so every early return leaves the pass marked as not
            // collinear.
            IsColinearWithNext = false;

            // Only flat layups whose layer does not use the follow-curve return are checked.
            if (!ParentLayer.ParentLayup.IsFlat || ParentLayer.ReturnStrategy == (int)EnumClass.ReturnStrategy.FollowCurve) return false;

            int index = parentLayer.PassList.IndexOf(this);
            if (index == -1)
                return false;

            int nextIndex = -1;
            // The next pass is the first unsuppressed one after this pass in PassList order.
            for (int i = index + 1; i < parentLayer.PassList.Count; i++)
            {
                if (!parentLayer.PassList[i].SupressPass)
                {
                    nextIndex = i;
                    break;
                }
            }
            if (nextIndex == -1)
                return false;

            Point3d otherPoint = parentLayer.PassList[nextIndex].PassContour.PointAtStart;
            Point3d thisPoint = parentLayer.PassList[index].PassContour.PointAtStart;
            Point3d thisPointEnd = parentLayer.PassList[index].PassContour.PointAtEnd;
            Vector3d vector = new Vector3d(thisPointEnd) - new Vector3d(thisPoint);
            // Angle in degrees, rounded to 0.1, between this pass's start-to-end direction and the
            // jump from its end to the next pass's start, measured in the workspace base plane.
            // Example: this pass runs from (0,0) to (100,0) and the next starts at (150,0), so
            // both vectors point along +X and the angle is 0.
            double angle = Math.Round(RhinoMath.ToDegrees(Vector3d.VectorAngle(new Vector3d(otherPoint) - new Vector3d(thisPointEnd), vector, AddPath.Instance.WorkSpace.Base.CPlane.Plane)), 1);

            // Only multiples of 180 after rounding (0, 180 or 360) count as collinear; seen in
            // that plane, the next start then lies on the line through this pass. A next start at
            // (150,5) in the example gives about 5.7 and fails.
            if (angle % 180 != 0)
                return false;

            IsColinearWithNext = true;
            return true;
        }

        /// <summary>
        /// Checks if a pass is colinear with the previous pass, for optimized flips, acceleration/deceleration for colinear passes right now.
        /// </summary>
        /// <param name="maximumDistance"></param>
        /// <returns></returns>
        private bool IsCollinearWithPreviousPass(double maximumDistance)
        {
            // Same test as for the next pass, but with no flat or return-strategy condition. The
            // previous pass is the nearest unsuppressed one before this pass in PassList.
            IsColinearWithPrevious = false;
            int index = parentLayer.PassList.IndexOf(this);
            if (index == -1)
                return false;

            int otherIndex = -1;
            for (int i = index - 1; i >= 0; i--)
            {
                if (!parentLayer.PassList[i].SupressPass)
                {
                    otherIndex = i;
                    break;
                }
            }

            if (otherIndex == -1)
                return false;

            Point3d thisPoint = parentLayer.PassList[index].PassContour.PointAtStart;
            Point3d otherPoint = parentLayer.PassList[otherIndex].PassContour.PointAtStart;
            Point3d otherPointEnd = parentLayer.PassList[otherIndex].PassContour.PointAtEnd;
            // The jump runs from the previous pass's end to this pass's start and is compared with
            // the previous pass's own direction, so collinear means this pass starts on the line
            // of the previous one.
            Vector3d vector = new Vector3d(thisPoint) - new Vector3d(otherPointEnd);
            double angle = Math.Round(RhinoMath.ToDegrees(Vector3d.VectorAngle(new Vector3d(otherPointEnd) - new Vector3d(otherPoint), vector,AddPath.Instance.WorkSpace.Base.CPlane.Plane)),1);

            if (angle % 180 != 0)
                return false;

            IsColinearWithPrevious = true;
            return true;
        }

        /// <summary>
        /// Rebuilds the approach and retract frames for the given heights and angles, and the travel frames for the pass return strategy
        /// </summary>
        /// <param name="approachHeight"></param>
        /// <param name="approachAngle"></param>
        /// <param name="retractHeight"></param>
        /// <param name="retractAngle"></param>
        private void GenerateApproachRetract(double approachHeight, double approachAngle, double retractHeight, double retractAngle)
        {
            // The new values are stored on the pass first, so a later GenerateRobotFrames call
            // reuses them.
            ApproachHeight = approachHeight;
            ApproachAngle = approachAngle;
            RetractHeight = retractHeight;
            RetractAngle = retractAngle;

            // Frames are looked up by type, not by position. Runway start and overtravel end are
            // the anchors for the new approach and retract planes.
            Frame runwayStart = RobotFramesList.FirstOrDefault(f => f.FrameType == EnumClass.RobotFrameType.RunwayStart);
            Frame overtravelEnd = RobotFramesList.FirstOrDefault(f => f.FrameType == EnumClass.RobotFrameType.OverTravelEnd);
            Frame approachFrame = RobotFramesList.FirstOrDefault(f => f.FrameType == EnumClass.RobotFrameType.Approach);
            Frame retractFrame = RobotFramesList.FirstOrDefault(f => f.FrameType == EnumClass.RobotFrameType.Retract);

            // Without both anchors, nothing changes beyond the stored settings.
            if (runwayStart == null || overtravelEnd == null)
                return;

            if (runwayStart.FrameType != EnumClass.RobotFrameType.RunwayStart || overtravelEnd.FrameType != EnumClass.RobotFrameType.OverTravelEnd)
                return;

            // Approach
            int approachIndex = RobotFramesList.IndexOf(approachFrame);
            // Plane is a value type, so this copy moves without affecting the runway start frame.
            // The rotation about the plane's own Y axis tilts it by the approach angle in degrees,
            // and the translation then moves it along the tilted Z axis. Example: angle 0 and
            // height 50 place the approach 50 above the runway start along its surface normal.
            Plane approachPlane = new Plane(runwayStart.CPlane.Plane);
            double angle = RhinoMath.ToRadians(approachAngle);
            approachPlane.Rotate(angle, approachPlane.YAxis);
            double height = approachHeight;
            approachPlane.Translate(approachPlane.ZAxis * height);

            // A new frame replaces the old approach frame and keeps its number, motion type,
            // visualization, sync axes, external axes settings and rotations, so only the plane
            // changes.
            Frame newApproachFrame = new Frame
            {
                FrameType = EnumClass.RobotFrameType.Approach,
                FrameNumber = approachFrame.FrameNumber,
                ParentPass = this,
                MotionType = approachFrame.MotionType,
                Visualization = approachFrame.Visualization,
                SyncAxis7 = approachFrame.SyncAxis7,
                SyncAxis8 = approachFrame.SyncAxis8,
                ExternalAxesProperties = approachFrame.ExternalAxesProperties
            };
            // The plane comes from the runway start or overtravel end, which already carry the rotations (the ply's tool tilt)
            newApproachFrame.Rotx = approachFrame.Rotx;
            newApproachFrame.Roty = approachFrame.Roty;
            newApproachFrame.Rotz = approachFrame.Rotz;
            newApproachFrame.CPlane.Plane = approachPlane;

            // Removing and inserting at the same index keeps the frame order, so FrameNumber still
            // matches the list index.
            RobotFramesList.RemoveAt(approachIndex);
            RobotFramesList.Insert(approachIndex, newApproachFrame);

            // Retract
            int retractIndex = RobotFramesList.IndexOf(retractFrame);
            // The retract plane is derived from the overtravel end in the same way, using the
            // retract angle and height.
            Plane retractPlane = new Plane(overtravelEnd.CPlane.Plane);
            angle = RhinoMath.ToRadians(retractAngle);
            retractPlane.Rotate(angle, retractPlane.YAxis);
            height = retractHeight;
            retractPlane.Translate(retractPlane.ZAxis * height);

            Frame newRetractFrame = new Frame
            {
                FrameType = EnumClass.RobotFrameType.Retract,
                FrameNumber = retractFrame.FrameNumber,
                ParentPass = this,
                MotionType = retractFrame.MotionType,
                Visualization = retractFrame.Visualization,
                SyncAxis7 = retractFrame.SyncAxis7,
                SyncAxis8 = retractFrame.SyncAxis8,
                ExternalAxesProperties = retractFrame.ExternalAxesProperties
            };
            // The plane comes from the runway start or overtravel end, which already carry the rotations (the ply's tool tilt)
            newRetractFrame.Rotx = retractFrame.Rotx;
            newRetractFrame.Roty = retractFrame.Roty;
            newRetractFrame.Rotz = retractFrame.Rotz;
            newRetractFrame.CPlane.Plane = retractPlane;

            RobotFramesList.RemoveAt(retractIndex);
            RobotFramesList.Insert(retractIndex, newRetractFrame);

            // Travel back along the pass
            if (ReturnStrategy == (int)EnumClass.ReturnStrategy.FollowCurve && !parentLayer.ParentLayup.EnableSPlanning)
            {
                // Earlier Travel frames are removed first so repeated calls do not stack them. The
                // index steps back after each removal so the frame that slides into the gap is
                // checked too.
                for (int i = 0; i < RobotFramesList.Count; i++)
                {
                    if (RobotFramesList[i].FrameType == EnumClass.RobotFrameType.Travel)
                    {
                        RobotFramesList.RemoveAt(i);
                        i--;
                    }
                }

                // Every frame except Cutting, Approach and the runway frames is kept. Since Travel
                // frames were just removed, this leaves frames such as layup start, unpinch,
                // layup, layup end, overtravel and retract.
                RhinoList<Frame> returnFrames = RobotFramesList.FindAll(f =>
                    f.FrameType != EnumClass.RobotFrameType.Cutting &&
                    f.FrameType != EnumClass.RobotFrameType.Approach &&
                    f.FrameType != EnumClass.RobotFrameType.RunwayStart &&
                    f.FrameType != EnumClass.RobotFrameType.Runway);

                // Walking the list backwards lays the Travel frames from the retract point back
                // toward the layup start. They are appended after all other frames, with
                // FrameNumber continuing from the current count.
                for (int i = returnFrames.Count - 1; i >= 0; i--)
                {
                    Frame travelFrame = new Frame
                    {
                        FrameType = EnumClass.RobotFrameType.Travel,
                        ParentPass = this,
                        FrameNumber = RobotFramesList.Count,
                        MotionType = EnumClass.MotionType.LIN
                    };

                    Plane travelPlane = new Plane(returnFrames[i].CPlane.Plane);
                    // Except at the retract frame, whose plane was already raised above, each
                    // travel point is lifted along its source plane's Z axis by the parent layer's
                    // RetractHeight.
                    if (returnFrames[i].FrameType != EnumClass.RobotFrameType.Retract)
                        travelPlane.Origin = travelPlane.PointAt(0, 0, parentLayer.RetractHeight);

                    travelFrame.CPlane.Plane = travelPlane;
                    RobotFramesList.Add(travelFrame);
                }
            }
        }

        /// <summary>
        /// Replans the approach and retract frames if the pass has been planned
        /// </summary>
        /// <param name="approachHeight"></param>
        /// <param name="approachAngle"></param>
        /// <param name="retractHeight"></param>
        /// <param name="retractAngle"></param>
        public void ReplanApproachRetract(double approachHeight, double approachAngle, double retractHeight, double retractAngle)
        {
            // Only a pass with a non-empty contour and existing frames is replanned; PassContour
            // must not be null here.
            if (PassContour.GetLength() > 0 && RobotFramesList.Count > 0)
            {
                GenerateApproachRetract(approachHeight, approachAngle, retractHeight, retractAngle);
            }
        }

        /// <summary>
        /// Replans the robot frames of the pass from its stored lengths, offsets it for the thickness of the plies below and regenerates the display geometries
        /// </summary>
        /// <returns></returns>
        public bool ReplanPass()
        {
            // The pass is marked invalid up front, so any failure below leaves IsValid false.
            isValid = false;

            // The dependent lengths are rebuilt from StartPointLength and EndPointLength. Example:
            // start 100, end 900, runway 100, minimum cut 100, overtravel 50 and unpinch-after 30
            // give runway 0, cut 800, overtravel 950 and unpinch 130.
            RunwayPointLength = StartPointLength - parentLayer.ParentLayup.RunwayLength;
            CutPointLength = EndPointLength - ParentLayer.ParentLayup.MinimumCutLength;
            OvertravelPointLength = EndPointLength + ParentLayer.OvertravelLength;
            UnpinchPointLength = StartPointLength + parentLayer.ParentLayup.UnpinchAfterLength;

            // Errors are shown to the user here, with the layup number, and the caller only gets
            // false.
            EnumClass.PlanningErrors planningError = GenerateRobotFrames();
            if (planningError != EnumClass.PlanningErrors.None)
            {
                EnumClass.DisplayPlanningErrors(planningError, ParentLayer.ParentLayup.LayupNumber);
                return false;
            }

            // Sum up the thickness of all plies below this one
            int layerNumber = ParentLayer.LayerNumber;
            // Thickness under this ply: the thickness of earlier layups plus one tape thickness
            // for each unsuppressed layer before this one in LayerList order, stopping at the
            // first layer with this layer's number. Example: 0.5 from previous layups and two
            // unsuppressed layers below at 0.2 each give 0.9.
            double thickness = ParentLayer.ParentLayup.PreviousLayupsThickness;
            foreach (Layer layer in ParentLayer.ParentLayup.LayerList)
            {
                if (layer.LayerNumber == layerNumber)
                    break;

                if (!layer.SupressLayer)
                    thickness += layer.ParentLayup.TapeThickness;
            }

            // The offset is applied to the freshly generated frames before the display geometry is
            // built, so the path curves and tape are built at the raised height.
            OffsetForThickness(thickness);

            planningError = GenerateDisplayGeometries();
            if (planningError != EnumClass.PlanningErrors.None)
            {
                EnumClass.DisplayPlanningErrors(planningError, ParentLayer.ParentLayup.LayupNumber);
                return false;
            }

            // IsValid becomes true only after both the frames and the display geometry succeeded.
            isValid = true;
            return true;
        }

        /// <summary>
        /// Moves the unpinch frame to the current unpinch point length
        /// </summary>
        /// <returns></returns>
        public EnumClass.PlanningErrors ReplanUnpinchFrame()
        {
            if (RobotFramesList.Count > 0)
            {
                // When there are no frames or no UnpinchFeed frame, nothing changes and None is
                // returned.
                int unpinchIndex = RobotFramesList.FindIndex(f => f.FrameType == EnumClass.RobotFrameType.UnpinchFeed);
                if (unpinchIndex >= 0)
                {
                    // A length that does not fall on the contour is reported as
                    // OverTravelEndPointError, the same code GenerateRobotFrames uses for the
                    // unpinch point.
                    if (!PassContour.LengthParameter(UnpinchPointLength, out double tParam))
                        return EnumClass.PlanningErrors.OverTravelEndPointError;

                    if (CreateRobotPlane(tParam, out Plane unpinchPlane, EnumClass.RobotFrameType.UnpinchFeed) != EnumClass.PlanningErrors.None)
                        return EnumClass.PlanningErrors.RobotFrameGenerationError;

                    // The frame keeps its identity and its place in the list; only its plane is
                    // replaced.
                    RobotFramesList[unpinchIndex].CPlane.Plane = unpinchPlane;

                    // The frame's stored Rotx, Roty and Rotz are passed back to RotateFrame so
                    // they act on the newly computed plane.
                    double rotx = RobotFramesList[unpinchIndex].Rotx;
                    double roty = RobotFramesList[unpinchIndex].Roty;
                    double rotz = RobotFramesList[unpinchIndex].Rotz;
                    RobotFramesList[unpinchIndex].RotateFrame(rotx, roty, rotz);
                }
            }

            return EnumClass.PlanningErrors.None;
        }

        /// <summary>
        /// Generates the robot frames along the pass contour: runway start, layup start, unpinch feed, cutting, layup end and overtravel end
        /// at the point lengths of the pass, runway, layup and overtravel frames where the contour curves, then the approach and retract frames
        /// </summary>
        /// <returns></returns>
        public EnumClass.PlanningErrors GenerateRobotFrames()
        {
            // Frames are rebuilt from scratch, so a failure below leaves the list empty or partly
            // filled.
            RobotFramesList.Clear();

            // Frames at the point lengths of the pass, and the error reported when a length is not on the contour
            double[] pointLengths = { RunwayPointLength, StartPointLength, UnpinchPointLength, CutPointLength, EndPointLength, OvertravelPointLength };
            // The three arrays are parallel: entry i gives a length, the frame type placed there
            // and the error returned when that length does not fall on the contour. The
            // UnpinchFeed entry reuses OverTravelEndPointError.
            EnumClass.RobotFrameType[] pointTypes =
            {
                EnumClass.RobotFrameType.RunwayStart, EnumClass.RobotFrameType.LayupStart, EnumClass.RobotFrameType.UnpinchFeed,
                EnumClass.RobotFrameType.Cutting, EnumClass.RobotFrameType.LayupEnd, EnumClass.RobotFrameType.OverTravelEnd
            };
            EnumClass.PlanningErrors[] pointErrors =
            {
                EnumClass.PlanningErrors.RunwayPointError, EnumClass.PlanningErrors.LayupStartPointError, EnumClass.PlanningErrors.OverTravelEndPointError,
                EnumClass.PlanningErrors.CutPointError, EnumClass.PlanningErrors.LayupEndPointError, EnumClass.PlanningErrors.OverTravelEndPointError
            };

            List<double> frameParams = new List<double>();
            List<EnumClass.RobotFrameType> frameTypes = new List<EnumClass.RobotFrameType>();
            // Every point length must convert to a contour parameter. Afterwards frameParams[0],
            // [1], [4] and [5] hold the runway start, layup start, layup end and overtravel end
            // parameters, which serve as section bounds below.
            for (int i = 0; i < pointLengths.Length; i++)
            {
                if (!PassContour.LengthParameter(pointLengths[i], out double tParam))
                    return pointErrors[i];
                frameParams.Add(tParam);
                frameTypes.Add(pointTypes[i]);
            }

            // Runway, layup and overtravel frames where the contour curves
            DiscretizeToolPath(PassContour, FrameDistance, MaxAllowedCurvatureChange, out _, out RhinoList<Point3d> curvePoints);
            // DiscretizeToolPath works on a copy reparameterized to 0..1, so its parameters do not
            // match PassContour; the sampled points are projected back with ClosestPoint instead.
            foreach (Point3d point in curvePoints)
            {
                PassContour.ClosestPoint(point, out double tParam);
                // Strict comparisons sort each sample into a section. Between runway start and
                // layup start it becomes a Runway frame, between layup start and layup end a Layup
                // frame, and between layup end and overtravel end an OverTravel frame. Samples on
                // a bound or outside that range are dropped.
                if (tParam > frameParams[0] && tParam < frameParams[1])
                {
                    frameParams.Add(tParam);
                    frameTypes.Add(EnumClass.RobotFrameType.Runway);
                }
                else if (tParam > frameParams[1] && tParam < frameParams[4])
                {
                    frameParams.Add(tParam);
                    frameTypes.Add(EnumClass.RobotFrameType.Layup);
                }
                else if (tParam > frameParams[4] && tParam < frameParams[5])
                {
                    frameParams.Add(tParam);
                    frameTypes.Add(EnumClass.RobotFrameType.OverTravel);
                }
            }

            // Approach and retract get their planes from the runway start and overtravel end in GenerateApproachRetract
            RobotFramesList.Add(new Frame { FrameType = EnumClass.RobotFrameType.Approach, ParentPass = this });
            // Point frames and samples are added in order of contour parameter, and FrameNumber is
            // set to the current count, so numbers from 1 upward equal list indices after the
            // Approach placeholder at index 0. Example: lengths 0, 100, 130, 800, 900, 950 and one
            // curved sample at 500 give RunwayStart 1, LayupStart 2, UnpinchFeed 3, Layup 4,
            // Cutting 5, LayupEnd 6, OverTravelEnd 7, then Retract 8.
            foreach (int index in Enumerable.Range(0, frameParams.Count).OrderBy(i => frameParams[i]))
            {
                // OrderBy is stable, so frames at the same parameter keep the order of the arrays
                // above. For example, RunwayStart stays before LayupStart when RunwayLength is
                // zero.
                double tParam = frameParams[index];
                EnumClass.RobotFrameType type = frameTypes[index];
                // Each plane takes the contour tangent as X and the combined mesh normal as Z; the
                // first failure ends generation with its error.
                EnumClass.PlanningErrors planningError = CreateRobotPlane(tParam, out Plane plane, type);
                if (planningError != EnumClass.PlanningErrors.None)
                    return planningError;

                Frame frame = new Frame { FrameType = type, ParentPass = this, FrameNumber = RobotFramesList.Count };
                frame.CPlane.Plane = plane;
                RobotFramesList.Add(frame);
            }
            // The Retract placeholder goes last. Both placeholders get their real planes in
            // GenerateApproachRetract.
            RobotFramesList.Add(new Frame { FrameType = EnumClass.RobotFrameType.Retract, ParentPass = this, FrameNumber = RobotFramesList.Count });

            // The layer's tool tilt is set as Roty on every frame before GenerateApproachRetract,
            // which copies the placeholders' rotations onto the frames that replace them.
            RobotFramesList.ForEach(f => f.Roty = parentLayer.ToolTilt);
            GenerateApproachRetract(ApproachHeight, ApproachAngle, RetractHeight, RetractAngle);
            // FrameCount records the final count, including any Travel frames; LoadPass reads back
            // that many frames.
            FrameCount = RobotFramesList.Count;

            return EnumClass.PlanningErrors.None;
        }

        /// <summary>
        /// Samples the tool path every given distance and keeps the points where the curve is not straight
        /// </summary>
        /// <param name="inputCurve"></param>
        /// <param name="pointDis"></param>
        /// <param name="tolerence"></param>
        /// <param name="curveParams"></param>
        /// <param name="pointList"></param>
        public void DiscretizeToolPath(Curve inputCurve, double pointDis, double tolerence, out RhinoList<double> curveParams, out RhinoList<Point3d> pointList)
        {
            // The two outputs stay in step: each kept point has its parameter on the
            // reparameterized copy at the same index.
            curveParams = new RhinoList<double>();
            // The input is replaced by a NURBS copy with domain 0..1, so the returned parameters
            // refer to that copy, not to the caller's curve.
            inputCurve = inputCurve.ToNurbsCurve(new Interval(0, 1));
            pointList = new RhinoList<Point3d>();

            double length = inputCurve.GetLength();

            // Sampling starts one step in and stops before the end. Example: length 100 with step
            // 30 samples at 30, 60 and 90, so the end points are never sampled.
            for (double distance = pointDis; distance < length; distance += pointDis)
            {
                inputCurve.LengthParameter(distance, out double tParam);
                Vector3d curvature = inputCurve.CurvatureAt(tParam);

                // A curvature vector longer than SqrtEpsilon marks a point on a curved part; on a
                // straight line nothing is kept.
                if (curvature.Length > RhinoMath.SqrtEpsilon)
                {
                    pointList.Add(inputCurve.PointAt(tParam));
                    curveParams.Add(tParam);
                }
            }
        }

        /// <summary>
        /// Rebuilds the pass contour with the frame distance and refits it to smooth out kinks
        /// </summary>
        private void ReomveKinksFromToolPaths()
        {
            // Rebuilds as a degree-1 curve with one control point per FrameDistance of length,
            // truncated. Example: a contour 1000 long with FrameDistance 50 gives 20 points.
            Curve rebuiltCurve = PassContour.Rebuild((int)(PassContour.GetLength() / parentLayer.FrameDistance), 1, false);
            // The rebuilt curve is fitted to degree 3 within the model tolerance and an angle
            // tolerance of 0.1. A null result at either stage leaves the original contour in
            // place.
            rebuiltCurve = rebuiltCurve?.Fit(3, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, 0.1);
            PassContour = rebuiltCurve ?? PassContour;
        }

        /// <summary>
        /// Creates a robot plane on the pass contour, oriented by the contour tangent and the normal of the combined layup mesh
        /// </summary>
        /// <param name="pointParameter"></param>
        /// <param name="outPlane"></param>
        /// <param name="robotFrameType"></param>
        /// <returns></returns>
        private EnumClass.PlanningErrors CreateRobotPlane(double pointParameter, out Plane outPlane, EnumClass.RobotFrameType robotFrameType)
        {
            // outPlane stays at its default value on every error path.
            outPlane = default(Plane);

            // The origin lies on the contour, and X follows the contour's tangent at that
            // parameter.
            Plane plane = new Plane { Origin = PassContour.PointAt(pointParameter) };
            Vector3d tangent = PassContour.TangentAt(pointParameter);
            plane.XAxis = tangent;

            // The combined mesh is tessellated on demand when it is invalid or holds no pieces,
            // before the normal lookup needs it.
            if (!parentLayer.ParentLayup.CombinedMesh.IsValid || parentLayer.ParentLayup.CombinedMesh.DisjointMeshCount == 0)
            {
                parentLayer.ParentLayup.TessalateSurfaces();
            }

            // No closest point, or a zero normal, fails with RobotFrameGenerationError.
            if (!parentLayer.GetClosestPointNormal(plane.Origin, out Point3d closestPoint, out Vector3d normal))
                return EnumClass.PlanningErrors.RobotFrameGenerationError;

            if (normal == Vector3d.Zero)
                return EnumClass.PlanningErrors.RobotFrameGenerationError;

            plane.ZAxis = normal;
            plane.XAxis.Unitize();
            plane.ZAxis.Unitize();
            // Z is the surface normal and Y is Z × X, giving a right-handed frame. With Z =
            // (0,0,1) and X = (1,0,0), Y = (0,1,0), which points to the left of the travel
            // direction.
            plane.YAxis = Vector3d.CrossProduct(plane.ZAxis, plane.XAxis);

            outPlane = plane;
            return EnumClass.PlanningErrors.None;
        }

        /// <summary>
        /// Creates a robot plane on the pass contour, oriented by the contour tangent and the normal of the closest layup or boundary surface
        /// </summary>
        /// <param name="pointParameter"></param>
        /// <param name="outPlane"></param>
        /// <returns></returns>
        private EnumClass.PlanningErrors CreateRobotPlane(double pointParameter, out Plane outPlane)
        {
            // Unlike the mesh-based overload, this one takes the normal from the nearest layup or
            // boundary surface, and every path that completes returns None.
            Plane plane = new Plane { Origin = PassContour.PointAt(pointParameter) };
            Vector3d tangent = PassContour.TangentAt(pointParameter);
            plane.XAxis = tangent;

            RhinoList<Brep> surfaces = new RhinoList<Brep>();
            surfaces.AddRange(ParentLayer.ParentLayup.LayupAreaSurfaces);
            if (ParentLayer.ParentLayup.BoundaryAreaSurfaces.Count > 0)
                surfaces.AddRange(ParentLayer.ParentLayup.BoundaryAreaSurfaces);

            // A face within 0.1 of the point gives the normal directly, at the point's closest UV
            // on that face.
            BrepFace closestFace = AddPath.ClosestFace(plane.Origin, surfaces, 0.1);
            if (closestFace != null)
            {
                closestFace.ClosestPoint(plane.Origin, out double faceU, out double faceV);
                plane.ZAxis = closestFace.NormalAt(faceU, faceV);
            }
            else
            {
                // Otherwise the closest points on the layer area and, if present, the boundary
                // area are found. A boundary face normal is taken first, and a layer face normal
                // overrides it.
                ParentLayer.LayerArea.ClosestPoint(plane.Origin, out Point3d layerPoint, out ComponentIndex layerComponent, out double layerS, out double layerT, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, out Vector3d layerNormal);

                if (ParentLayer.BoundaryArea != null)
                {
                    ParentLayer.BoundaryArea.ClosestPoint(plane.Origin, out Point3d boundaryPoint, out ComponentIndex boundaryComponent, out double boundaryS, out double boundaryT, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, out Vector3d boundaryNormal);
                    if (boundaryComponent.ComponentIndexType == ComponentIndexType.BrepFace)
                        plane.ZAxis = boundaryNormal;
                }

                // If the layer's closest component is not a face, the edge search below sets the
                // normal, replacing any boundary normal taken above.
                if (layerComponent.ComponentIndexType == ComponentIndexType.BrepFace)
                {
                    plane.ZAxis = layerNormal;
                }
                else
                {
                    // Use the face next to the closest edge
                    Point3d origin = plane.Origin;
                    RhinoList<BrepEdge> edges = new RhinoList<BrepEdge>();
                    RhinoList<double> distances = new RhinoList<double>();

                    edges.AddRange(ParentLayer.LayerArea.Edges);
                    if (ParentLayer.BoundaryArea != null)
                        edges.AddRange(ParentLayer.BoundaryArea.Edges);

                    // Distance from the point to each edge of the layer area and then the boundary
                    // area, in that order.
                    foreach (BrepEdge edge in edges)
                    {
                        edge.ClosestPoint(origin, out double edgeParam);
                        distances.Add(edge.PointAt(edgeParam).DistanceTo(origin));
                    }

                    // Picks the smallest distance. IndexOf returns the first index holding that
                    // value, so ties go to the earlier edge.
                    double minDistance = Math.Abs(distances.First);
                    int closestIndex = 0;
                    foreach (double distance in distances)
                    {
                        if (Math.Abs(distance) < minDistance)
                        {
                            minDistance = Math.Abs(distance);
                            closestIndex = distances.IndexOf(distance);
                        }
                    }

                    BrepEdge closestEdge = edges[closestIndex];
                    BrepFace face;
                    // The normal comes from the first face adjacent to the closest edge, or from
                    // the first face of the first layup surface when that edge touches no face.
                    if (closestEdge.AdjacentFaces().Length != 0)
                        face = closestEdge.Brep.Faces[closestEdge.AdjacentFaces().First()];
                    else
                        face = parentLayer.ParentLayup.LayupAreaSurfaces.First.Faces.First();

                    face.ClosestPoint(origin, out double edgeFaceU, out double edgeFaceV);
                    plane.ZAxis = face.NormalAt(edgeFaceU, edgeFaceV);
                }
            }

            plane.XAxis.Unitize();
            plane.ZAxis.Unitize();
            plane.YAxis = Vector3d.CrossProduct(plane.ZAxis, plane.XAxis);

            outPlane = plane;
            return EnumClass.PlanningErrors.None;
        }

        /// <summary>
        /// Generates the path curves and the tape brep used for display.
        /// </summary>
        /// <returns></returns>
        public EnumClass.PlanningErrors GenerateDisplayGeometries()
        {
            // Path curves come first, and the first error stops the sequence, so a path error
            // leaves the previous tape geometry in Visualization.
            EnumClass.PlanningErrors planningError = GeneratePathCurves();
            if (planningError != EnumClass.PlanningErrors.None)
                return planningError;

            planningError = GenerateTapeBrep();
            if (planningError != EnumClass.PlanningErrors.None)
                return planningError;

            return EnumClass.PlanningErrors.None;
        }

        /// <summary>
        /// Calculates the travel path from the travel frames of this pass and from its last frame to the first frame of the next pass that is not suppressed.
        /// </summary>
        /// <returns></returns>
        public EnumClass.PlanningErrors CalculateTravelPath()
        {
            // The travel path and its midpoint are reset first, so a pass with no travel points
            // ends up with no travel path.
            Visualization.TravelPath = null;
            Visualization.TravelMidPoint = Point3d.Unset;

            RhinoList<Point3d> travelPoints = new RhinoList<Point3d>();
            // Origins of this pass's Travel frames, in list order, start the path.
            IEnumerable<Point3d> travelFramePoints = RobotFramesList.FindAll(f => f.FrameType == EnumClass.RobotFrameType.Travel).Select(f => f.CPlane.Plane.Origin);
            if (travelFramePoints.Count() > 0)
                travelPoints.InsertRange(0, travelFramePoints);

            Pass nextPass = null;
            // Number of the last unsuppressed pass in the layer; that pass gets no link to a
            // following pass.
            int lastPassNumber = parentLayer.PassList.FindLast(p => !p.SupressPass).PassNumber;

            if (PassNumber != lastPassNumber)
            {
                // Searches PassList from index passNumber + 1, which treats PassNumber as the
                // pass's list index.
                for (int i = passNumber + 1; i < parentLayer.PassList.Count; i++)
                {
                    if (!parentLayer.PassList[i].SupressPass)
                    {
                        nextPass = parentLayer.PassList[i];
                        break;
                    }
                }
            }

            // Adds the origin of this pass's last list entry, then the first frame of the next
            // unsuppressed pass, which is its Approach frame after GenerateRobotFrames.
            if (nextPass != null && passNumber != lastPassNumber)
            {
                Frame nextFirstFrame = nextPass.RobotFramesList.First;
                Frame lastFrame = RobotFramesList.Last;
                travelPoints.Add(lastFrame.CPlane.Plane.Origin);
                travelPoints.Add(nextFirstFrame.CPlane.Plane.Origin);
            }

            if (travelPoints.Count <= 0)
                return EnumClass.PlanningErrors.None;

            Curve travelPath = new PolylineCurve(travelPoints);
            if (travelPath == null)
                return EnumClass.PlanningErrors.TravelPathError;

            Visualization.TravelPath = travelPath;
            // The midpoint is the point at half the path's arc length.
            Visualization.TravelPath.LengthParameter(Visualization.TravelPath.GetLength() / 2, out double tParam);
            Visualization.TravelMidPoint = Visualization.TravelPath.PointAt(tParam);

            return EnumClass.PlanningErrors.None;
        }

        /// <summary>
        /// Offsets the layup frames and the tape geometry by the given thickness.
        /// </summary>
        /// <param name="offset"></param>
        public void OffsetForThickness(double offset)
        {
            // The tape breps and edges move along world Z by the offset, while the frames are
            // offset through Frame.OffsetForThickness.
            Transform translation = Transform.Translation(0, 0, offset);

            // Only frames that lie on laid tape are offset: layup start, layup, layup end, cutting
            // and unpinch feed. Runway, overtravel, approach, retract and travel frames stay where
            // they are.
            foreach (Frame frame in RobotFramesList)
            {
                if (frame.FrameType == EnumClass.RobotFrameType.LayupStart ||
                    frame.FrameType == EnumClass.RobotFrameType.Layup ||
                    frame.FrameType == EnumClass.RobotFrameType.LayupEnd ||
                    frame.FrameType == EnumClass.RobotFrameType.Cutting ||
                    frame.FrameType == EnumClass.RobotFrameType.UnpinchFeed)
                {
                    frame.OffsetForThickness(offset);
                }
            }

            // Stores the offset as given, replacing the earlier value rather than adding to it.
            ThicknessOffset = offset;

            foreach (Brep tape in Visualization.PassTape)
                tape.Transform(translation);

            foreach (Curve edge in Visualization.PassTapeEdges)
                edge.Transform(translation);
        }

        /// <summary>
        /// Generates the approach and retract path from the first two and the last two frames
        /// </summary>
        /// <returns></returns>
        private EnumClass.PlanningErrors GenerateApproachRetractPath()
        {
            // Works by list position, not frame type: the approach path runs from the first frame
            // to the second, and the retract path from the second-to-last to the last.
            Frame start = RobotFramesList.First;
            Frame end = RobotFramesList.Last;
            Frame approachFrame = RobotFramesList.ElementAt(1);
            Frame retractFrame = RobotFramesList.ElementAt(RobotFramesList.Count - 2);

            if (approachFrame == null || start == null || end == null)
                return EnumClass.PlanningErrors.NullCriticalFrameError;

            // CreateInterpolatedCurve with degree 1 gives a straight segment between the two
            // origins.
            Visualization.ApproachPath = Curve.CreateInterpolatedCurve(
                new RhinoList<Point3d> { start.CPlane.Plane.Origin, approachFrame.CPlane.Plane.Origin }
                , 1
            );

            if (Visualization.ApproachPath == null)
            {
                Visualization.ApproachMidPoint = Point3d.Unset;
                return EnumClass.PlanningErrors.ApproachPathError;
            }
            else
            {
                Visualization.ApproachPath.LengthParameter(Visualization.ApproachPath.GetLength() / 2, out double tParam);
                Visualization.ApproachMidPoint = Visualization.ApproachPath.PointAt(tParam);
            }

            Frame beforeRetractFrame = retractFrame;

            Visualization.RetractPath = Curve.CreateInterpolatedCurve(
                new RhinoList<Point3d> { beforeRetractFrame.CPlane.Plane.Origin, end.CPlane.Plane.Origin }
                , 1
            );

            if (Visualization.RetractPath == null)
            {
                Visualization.RetractMidPoint = Point3d.Unset;
                return EnumClass.PlanningErrors.RetractPathError;
            }
            else
            {
                Visualization.RetractPath.LengthParameter(Visualization.RetractPath.GetLength() / 2, out double tParam);
                Visualization.RetractMidPoint = Visualization.RetractPath.PointAt(tParam);
            }

            return EnumClass.PlanningErrors.None;
        }

        /// <summary>
        /// Generate the pass tape curves that'll be used to display the path and the tape. This function is used in combination with GenerateTapeBrep.
        /// </summary>
        /// <returns></returns>
        public EnumClass.PlanningErrors GeneratePathCurves()
        {
            // The six frames the display curves need are looked up by type. If any one is missing,
            // NullCriticalFrameError is returned before Visualization is touched.
            Frame runwayStart = RobotFramesList.Find(r => r.FrameType == EnumClass.RobotFrameType.RunwayStart);
            Frame cutFrame = RobotFramesList.Find(r => r.FrameType == EnumClass.RobotFrameType.Cutting);
            Frame layupStart = RobotFramesList.Find(r => r.FrameType == EnumClass.RobotFrameType.LayupStart);
            Frame layupEnd = RobotFramesList.Find(r => r.FrameType == EnumClass.RobotFrameType.LayupEnd);
            Frame approachFrame = RobotFramesList.Find(r => r.FrameType == EnumClass.RobotFrameType.Approach);
            Frame retractFrame = RobotFramesList.Find(r => r.FrameType == EnumClass.RobotFrameType.Retract);

            if(runwayStart == null || cutFrame == null || layupStart == null || layupEnd == null || approachFrame == null || retractFrame == null)
                return EnumClass.PlanningErrors.NullCriticalFrameError;

            // Runway
            RhinoList<Frame> runwayFrames = new RhinoList<Frame>();
            RhinoList<Point3d> runwayPoints = new RhinoList<Point3d>();

            // The runway path is only rebuilt when the layup has a runway; otherwise the previous
            // RunwayPath stays in Visualization.
            if (ParentLayer.ParentLayup.RunwayLength > 0)
            {
                runwayFrames.Add(runwayStart);

                // The polyline runs through the RunwayStart and Runway frames in list order, which
                // is contour order, and then ends at the layup start.
                foreach (Frame a in RobotFramesList.Where(f => f.FrameType == EnumClass.RobotFrameType.RunwayStart || f.FrameType == EnumClass.RobotFrameType.Runway))
                {
                    runwayFrames.Add(a);
                    runwayPoints.Add(a.CPlane.Plane.Origin);
                }

                // Add the first layup frame
                runwayPoints.Add(layupStart.CPlane.Plane.Origin);

                Visualization.RunwayPath = new PolylineCurve(runwayPoints);

                if (Visualization.RunwayPath == null)
                    return EnumClass.PlanningErrors.RunwayPathError;
                else
                {
                    // Each path's midpoint is the point at half its arc length.
                    Visualization.RunwayPath.LengthParameter(Visualization.RunwayPath.GetLength() / 2, out double tParam);
                    Visualization.RunwayMidPoint = Visualization.RunwayPath.PointAt(tParam);
                }
            }

            // Over travel
            RhinoList<Frame> overtravelFrames = null;
            RhinoList<Point3d> overtravelFramesPoints = null;

            // The overtravel path runs from LayupEnd through the OverTravel frames to
            // OverTravelEnd in list order. With no overtravel it is not rebuilt, and the previous
            // path stays.
            if (ParentLayer.OvertravelLength > 0)
            {
                overtravelFrames = new RhinoList<Frame>();
                overtravelFramesPoints = new RhinoList<Point3d>() {
                    layupEnd.CPlane.Plane.Origin
                };

                overtravelFrames.Add(layupEnd);
                
                foreach (Frame a in RobotFramesList.Where(f => f.FrameType == EnumClass.RobotFrameType.OverTravelEnd || f.FrameType == EnumClass.RobotFrameType.OverTravel))
                {
                    overtravelFrames.Add(a);
                    overtravelFramesPoints.Add(a.CPlane.Plane.Origin);
                }

                Visualization.OverTravelPath = new PolylineCurve(overtravelFramesPoints);

                if (Visualization.OverTravelPath == null)
                {
                    Visualization.OverTravelMidPoint = Point3d.Unset;
                    return EnumClass.PlanningErrors.OverTravelPathError;
                }
                else
                {
                    Visualization.OverTravelPath.LengthParameter(Visualization.OverTravelPath.GetLength() / 2, out double tParam);
                    Visualization.OverTravelMidPoint = Visualization.OverTravelPath.PointAt(tParam);
                }
            }

            // Approach Retract

            Visualization.ApproachPath = Curve.CreateInterpolatedCurve(
                new RhinoList<Point3d> { approachFrame.CPlane.Plane.Origin, runwayStart.CPlane.Plane.Origin }
                , 1
            );

            // The approach path built just above is a straight segment from the approach frame to
            // the runway start.
            if (Visualization.ApproachPath == null)
            {
                Visualization.ApproachMidPoint = Point3d.Unset;
                return EnumClass.PlanningErrors.ApproachPathError;
            }
            else
            {
                Visualization.ApproachPath.LengthParameter(Visualization.ApproachPath.GetLength() / 2, out double tParam);
                Visualization.ApproachMidPoint = Visualization.ApproachPath.PointAt(tParam);
            }

            // The retract path starts at the last overtravel frame in list order, which is
            // OverTravelEnd, or at LayupEnd when there is no overtravel.
            Frame beforeRetractFrame = overtravelFrames == null ? layupEnd : overtravelFrames.Last;

            Visualization.RetractPath = Curve.CreateInterpolatedCurve(
                new RhinoList<Point3d> { beforeRetractFrame.CPlane.Plane.Origin, retractFrame.CPlane.Plane.Origin }
                , 1
            );

            if (Visualization.RetractPath == null)
            {
                Visualization.RetractMidPoint = Point3d.Unset;
                return EnumClass.PlanningErrors.RetractPathError;
            }
            else
            {
                Visualization.RetractPath.LengthParameter(Visualization.RetractPath.GetLength() / 2, out double tParam);
                Visualization.RetractMidPoint = Visualization.RetractPath.PointAt(tParam);
            }

            RhinoList<Point3d> layupPoints = new RhinoList<Point3d>();
            // Reads RobotFramesList by FrameNumber, relying on numbers equal to indices.
            // UnpinchFeed frames in this range are left out of the layup path.
            for (int i = layupStart.FrameNumber; i <= layupEnd.FrameNumber; i++)
            {
                if (RobotFramesList[i].FrameType == EnumClass.RobotFrameType.Layup || RobotFramesList[i].FrameType == EnumClass.RobotFrameType.LayupStart || RobotFramesList[i].FrameType == EnumClass.RobotFrameType.LayupEnd || RobotFramesList[i].FrameType == EnumClass.RobotFrameType.Cutting)
                {
                    layupPoints.Add(RobotFramesList[i].CPlane.Plane.Origin);
                }
            }

            Visualization.LayupPath = new PolylineCurve(layupPoints);
            Visualization.LayupPath.LengthParameter(Visualization.LayupPath.GetLength() / 2, out double tParam1);
            Visualization.LayupMidPoint = Visualization.LayupPath.PointAt(tParam1);

            // Precut
            RhinoList<Point3d> precutPoints = new RhinoList<Point3d>();

            // The precut path runs from LayupStart through the Layup frames before the cutting
            // frame's index, then to the cut frame.
            precutPoints.Add(layupStart.CPlane.Plane.Origin);
            for (int i = 0; i < cutFrame.FrameNumber; i++)
            {
                if (RobotFramesList[i].FrameType == EnumClass.RobotFrameType.Layup)
                    precutPoints.Add(RobotFramesList[i].CPlane.Plane.Origin);
            }

            precutPoints.Add(cutFrame.CPlane.Plane.Origin);

            // With no Layup frames between them, only two points remain and a straight line is
            // used instead of a polyline.
            if (precutPoints.Count == 2) Visualization.PreCutPath = new Line(precutPoints.First, precutPoints.Last).ToNurbsCurve();
            else Visualization.PreCutPath = new PolylineCurve(precutPoints);

            if (Visualization.PreCutPath == null)
            {
                Visualization.PreCutMidPoint = Point3d.Unset;
                return EnumClass.PlanningErrors.PreCutPathError;
            }
            else
            {
                Visualization.PreCutPath.LengthParameter(Visualization.PreCutPath.GetLength() / 2, out double tParam);
                Visualization.PreCutMidPoint = Visualization.PreCutPath.PointAt(tParam);
            }

            // Postcut
            RhinoList<Point3d> postCutPoints = new RhinoList<Point3d>();

            postCutPoints.Add(cutFrame.CPlane.Plane.Origin);

            // The postcut path runs from the cut frame through the Layup frames from the cut index
            // up to the last list entry, then ends at LayupEnd.
            for (int i = cutFrame.FrameNumber; i < RobotFramesList.Count - 1; i++)
            {
                if (RobotFramesList[i].FrameType == EnumClass.RobotFrameType.Layup)
                    postCutPoints.Add(RobotFramesList[i].CPlane.Plane.Origin);
            }

            postCutPoints.Add(layupEnd.CPlane.Plane.Origin);

            // As for the precut path, two points give a straight line and more give a polyline.
            if (postCutPoints.Count == 2) Visualization.PostCutPath = new Line(postCutPoints.First, postCutPoints.Last).ToNurbsCurve();
            else Visualization.PostCutPath = new PolylineCurve(postCutPoints);

            if (Visualization.PostCutPath == null)
            {
                Visualization.PostCutMidPoint = Point3d.Unset;
                return EnumClass.PlanningErrors.PostCutPathError;
            }
            else
            {
                Visualization.PostCutPath.LengthParameter(Visualization.PostCutPath.GetLength() / 2, out double tParam);
                Visualization.PostCutMidPoint = Visualization.PostCutPath.PointAt(tParam);
            }

            // The travel path is refreshed last, because it uses this pass's final frame.
            CalculateTravelPath();

            return EnumClass.PlanningErrors.None;
        }

        /// <summary>
        /// Generates the tape geometry as a brep.
        /// </summary>
        /// <returns></returns>
        public EnumClass.PlanningErrors GenerateTapeBrep()
        {
            // Lofts a rectangular cross-section, tape width by tape thickness, placed in the Y-Z
            // plane of each layup frame, caps the first and last sections, and joins the pieces
            // into the tape geometry.
            try
            {
                RhinoList<Curve> tapeLeftCurve = new RhinoList<Curve>();
                RhinoList<Curve> tapeRightCurve = new RhinoList<Curve>();
                RhinoList<Curve> tapeTopCurve = new RhinoList<Curve>();
                RhinoList<Curve> tapeBottomCurve = new RhinoList<Curve>();

                // Example: TapeWidth 6 and TapeThickness 0.2 give lines from y = −3 to y = 3 at z
                // = 0 and at z = 0.2 in each frame.
                double halfTapeWidth = ParentLayer.ParentLayup.TapeWidth / 2;
                double tapeThickness = ParentLayer.ParentLayup.TapeThickness;

                foreach (Frame f in RobotFramesList)
                {
                    // Uses the same frame types as the layup path; UnpinchFeed, runway and
                    // overtravel frames get no tape.
                    if (f.FrameType == EnumClass.RobotFrameType.LayupStart ||
                        f.FrameType == EnumClass.RobotFrameType.Layup ||
                        f.FrameType == EnumClass.RobotFrameType.Cutting ||
                        f.FrameType == EnumClass.RobotFrameType.LayupEnd)
                    {
                        // All corners lie at X = 0 of the frame. p1 and p2 are the bottom corners
                        // and p3 and p4 the top ones; p5 to p8 repeat them to form the two
                        // vertical sides.
                        Point3d p1 = f.CPlane.Plane.PointAt(0, -halfTapeWidth);
                        Point3d p2 = f.CPlane.Plane.PointAt(0, halfTapeWidth);

                        Point3d p3 = f.CPlane.Plane.PointAt(0, -halfTapeWidth, tapeThickness);
                        Point3d p4 = f.CPlane.Plane.PointAt(0, halfTapeWidth, tapeThickness);

                        Point3d p5 = f.CPlane.Plane.PointAt(0, -halfTapeWidth, 0);
                        Point3d p6 = f.CPlane.Plane.PointAt(0, -halfTapeWidth, tapeThickness);

                        Point3d p7 = f.CPlane.Plane.PointAt(0, halfTapeWidth, 0);
                        Point3d p8 = f.CPlane.Plane.PointAt(0, halfTapeWidth, tapeThickness);

                        Line l1 = new Line(p1, p2);
                        Line l2 = new Line(p3, p4);
                        Line l3 = new Line(p5, p6);
                        Line l4 = new Line(p7, p8);

                        // Whatever the list names say, tapeLeftCurve collects the bottom lines and
                        // tapeRightCurve the top lines. tapeTopCurve and tapeBottomCurve hold the
                        // vertical side lines at −half and +half width.
                        tapeLeftCurve.Add(l1.ToNurbsCurve());
                        tapeRightCurve.Add(l2.ToNurbsCurve());

                        tapeTopCurve.Add(l3.ToNurbsCurve());
                        tapeBottomCurve.Add(l4.ToNurbsCurve());
                    }
                }

                // Now the brep generation
                Brep[] tapeLeftBrep = Brep.CreateFromLoft(tapeLeftCurve, Point3d.Unset, Point3d.Unset, LoftType.Straight, false);
                // Straight lofts between consecutive cross-sections make the bottom, top and side
                // faces.
                Brep[] tapeRightBrep = Brep.CreateFromLoft(tapeRightCurve, Point3d.Unset, Point3d.Unset, LoftType.Straight, false);

                // This is to create the start brep and end brep in order to form an enclosed brep
                Point3d p_1, p_2, p_3, p_4;
                Brep endBrep1, endBrep2;

                // The caps use corners of the first and then the last cross-section.
                p_1 = tapeLeftCurve.First.PointAtStart;
                p_2 = tapeRightCurve.First.PointAtStart;
                p_3 = tapeLeftCurve.First.PointAtEnd;
                p_4 = tapeRightCurve.First.PointAtEnd;

                // The corner order bottom −half, top −half, top +half, bottom +half goes once
                // around the rectangle.
                endBrep1 = Brep.CreateFromCornerPoints(p_1, p_2, p_4, p_3, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);

                p_1 = tapeLeftCurve.Last.PointAtStart;
                p_2 = tapeRightCurve.Last.PointAtStart;
                p_3 = tapeLeftCurve.Last.PointAtEnd;
                p_4 = tapeRightCurve.Last.PointAtEnd;

                endBrep2 = Brep.CreateFromCornerPoints(p_1, p_2, p_4, p_3, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);

                // Loft brep for top and bottom tape surfaces
                Brep[] tapeTopBrep = Brep.CreateFromLoft(tapeTopCurve, Point3d.Unset, Point3d.Unset, LoftType.Straight, false);
                Brep[] tapeBottomBrep = Brep.CreateFromLoft(tapeBottomCurve, Point3d.Unset, Point3d.Unset, LoftType.Straight, false);

                RhinoList<Brep> passTape = new RhinoList<Brep>();

                passTape.AddRange(tapeLeftBrep);
                passTape.AddRange(tapeRightBrep);
                passTape.Add(endBrep1);
                passTape.Add(endBrep2);
                passTape.AddRange(tapeTopBrep);
                passTape.AddRange(tapeBottomBrep);

                // Lofts and caps are joined within model tolerance, and each joined brep is
                // standardized and compacted before replacing the contents of passTape.
                Brep[] JoinedBreps = Brep.JoinBreps(passTape, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);

                passTape.Clear();
                foreach (Brep item in JoinedBreps)
                {
                    item.Standardize();
                    item.Compact();
                }

                passTape.AddRange(JoinedBreps);

                Visualization.PassTape = passTape;

                // PassTapeEdges is rebuilt from the joined breps that were just stored.
                GenerateTapeEdges();

                return EnumClass.PlanningErrors.None;
            }
            catch (Exception e)
            {
                // Any exception becomes TapeGenerationError. A ThreadAbortException is not shown
                // to the user.
                if(e.GetType() != typeof(System.Threading.ThreadAbortException))
                    ShowMessage(e.ToString(), "Something went wrong while generating tapes");

                return EnumClass.PlanningErrors.TapeGenerationError;
            }
        }

        /// <summary>
        /// Extracts the edges of the passTape brep.
        /// </summary>
        public void GenerateTapeEdges()
        {
            // The edge list is created if missing and then cleared, so edges are replaced rather
            // than appended.
            if (visualization.PassTapeEdges == null)
                Visualization.PassTapeEdges = new RhinoList<Curve>();

            Visualization.PassTapeEdges.Clear();

            foreach (Brep b in Visualization.PassTape)
            {
                // Passing false returns every edge of the brep, not only its naked edges.
                Curve[] edgeCurves = b.DuplicateEdgeCurves(false);
                Visualization.PassTapeEdges.AddRange(edgeCurves);
            }
        }

        /// <summary>
        /// Generates the text displayed near the beginning of the tape that indicates the pass number
        /// </summary>
        public void GeneratePassNumberText()
        {
            // Plane is a value type, so moving this copy leaves frame 1, the first frame after the
            // Approach placeholder, untouched.
            Plane plane = RobotFramesList[1].CPlane.Plane;
            // The text origin moves 100 units back along the frame's X axis, behind the start
            // relative to the travel direction.
            plane.Origin = plane.PointAt(-100, 0);
            plane.Rotate(RhinoMath.ToRadians(0), plane.XAxis);

            // The label shows the one-based pass number, with text height 5.
            Visualization.PassNumberText = new Text3d($"Pass {PassNumber + 1}", plane, 5);
            Visualization.PassNumberText.FontFace = Fonts.NormalFont.Name;
        }

        /// <summary>
        /// Assigns the pass color based on whether it is checked or not (pass numbers in the list view)
        /// </summary>
        public void AssignTapeColor()
        {
            // Determine the color of the tape
            if (Visualization.IsChecked)
                Visualization.DisplayProperties.TapeColor = Visualization.DisplayProperties.TapeCheckedColor;
            else
                Visualization.DisplayProperties.TapeColor = Visualization.DisplayProperties.DefaultTapeColor;
        }
        #endregion Methods

        #region FileIO

        /// <summary>
        /// Saves the required members of the pass object to an archiveable dictionary before the entire layup gets saved as a single .txt file
        /// </summary>
        /// <param name="pass"></param>
        /// <param name="passDict"></param>
        /// <param name="layerDict"></param>
        /// <returns></returns>
        public static bool SavePass(Pass pass, ref ArchivableDictionary passDict, ref ArchivableDictionary layerDict)
        {
            // LoadPass reads these entries back under the same key strings, so the keys here and
            // there must stay in step.
            passDict.Set("PassNumber", pass.PassNumber);
            passDict.Set("ShowFrames", pass.ShowFrames);
            passDict.Set("ShowPass", pass.ShowPass);
            passDict.Set("ShowMotionPath", pass.Visualization.ShowMotionPath);
            passDict.Set("SupressPass", pass.SupressPass);
            passDict.Set("IsFlipped", pass.IsFlipped);
            passDict.Set("IsColinearWithPrevious", pass.IsColinearWithPrevious);
            passDict.Set("IsColinearWithNext", pass.IsColinearWithNext);
            passDict.Set("PassContour", pass.PassContour);
            passDict.Set("InitialToolPath", pass.InitialToolPath);
            passDict.Set("RunwayPath", pass.Visualization.RunwayPath);
            passDict.Set("TravelPath", pass.Visualization.TravelPath);
            passDict.Set("ApproachPath", pass.Visualization.ApproachPath);
            passDict.Set("PreCutPath", pass.Visualization.PreCutPath);
            passDict.Set("PostCutPath", pass.Visualization.PostCutPath);
            passDict.Set("OverTravelPath", pass.Visualization.OverTravelPath);
            passDict.Set("RetractPath", pass.Visualization.RetractPath);
            passDict.Set("IsLine", pass.IsLine);
            passDict.Set("TravelMidPoint", pass.Visualization.TravelMidPoint);
            passDict.Set("ApproachMidPoint", pass.Visualization.ApproachMidPoint);
            passDict.Set("PreCutMidPoint", pass.Visualization.PreCutMidPoint);
            passDict.Set("PostCutMidPoint", pass.Visualization.PostCutMidPoint);
            passDict.Set("RetractMidPoint", pass.Visualization.RetractMidPoint);
            passDict.Set("OverTravelMidPoint", pass.Visualization.OverTravelMidPoint);
            passDict.Set("IsChecked", pass.Visualization.IsChecked);
            passDict.Set("RunwayPointLength", pass.RunwayPointLength);
            passDict.Set("StartPointLength", pass.StartPointLength);
            passDict.Set("EndPointLength", pass.EndPointLength);
            passDict.Set("CutPointLength", pass.CutPointLength);
            passDict.Set("OvertravelPointLength", pass.OvertravelPointLength);
            passDict.Set("UnpinchPointLength", pass.UnpinchPointLength);
            passDict.Set("ApproachHeight", pass.ApproachHeight);
            passDict.Set("ApproachAngle", pass.ApproachAngle);
            passDict.Set("RetractHeight", pass.RetractHeight);
            passDict.Set("RetractAngle", pass.RetractAngle);
            passDict.Set("ReturnStrategy", pass.ReturnStrategy);
            passDict.Set("FrameDistance", pass.FrameDistance);
            passDict.Set("FramePlanningStrategy", pass.FramePlanningStrategy);

            // Tape breps are stored as a count plus one entry per brep, named "PassTape 0",
            // "PassTape 1" and so on. LoadPass reads up to that count and skips missing entries.
            passDict.Set("PassTape Count", pass.Visualization.PassTape.Count);

            for (int i = 0; i < pass.Visualization.PassTape.Count; i++)
            {
                passDict.Set(String.Format("{0} {1}", "PassTape", i), pass.Visualization.PassTape[i]);
            }

            // Edge curves are only saved when the list exists; otherwise LoadPass finds no count
            // and builds an empty list.
            if (pass.Visualization.PassTapeEdges != null)
            {
                passDict.Set("PassTapeEdges Count", pass.Visualization.PassTapeEdges.Count);

                for (int i = 0; i < pass.Visualization.PassTapeEdges.Count; i++)
                {
                    passDict.Set(String.Format("{0} {1}", "PassTapeEdges", i), pass.Visualization.PassTapeEdges[i]);
                }
            }

            passDict.Set("MotionPathMaxDeviation", pass.MotionPathMaxDeviation);
            passDict.Set("MotionPathMinDeviation", pass.MotionPathMinDeviation);
            passDict.Set("MotionPathMeanDeviation", pass.MotionPathMeanDeviation);
            passDict.Set("FramePlanningStrategy", pass.FramePlanningStrategy);
            passDict.Set("MaxAllowedCurvatureChange", pass.MaxAllowedCurvatureChange);

            passDict.Set("LayupLength", pass.LayupLength);
            passDict.Set("FrameCount", pass.FrameCount);
            passDict.Set("ThicknessOffset", pass.ThicknessOffset);

            // Each frame is written into passDict by Frame.SaveFrame; the frameDict created for
            // each frame is only passed along.
            if (pass.RobotFramesList.Count > 0)
            {
                foreach (Frame f in pass.RobotFramesList)
                {
                    var frameDict = new ArchivableDictionary();
                    Frame.SaveFrame(f, ref frameDict, ref passDict);
                }
            }

            // The pass goes into the layer dictionary under "Pass n" with its zero-based number,
            // the key LoadPass looks up. The method returns true on every path.
            layerDict.Set(String.Format("Pass {0}", pass.PassNumber), passDict);
            return true;
        }

        /// <summary>
        /// Reads back the required parameters saved for the specified pass number from the .txt file and then regenerates the pass its frames.
        /// </summary>
        /// <param name="passNum"></param>
        /// <param name="layerDict"></param>
        /// <param name="parentLayer"></param>
        /// <returns></returns>
        public static bool LoadPass(int passNum, ref ArchivableDictionary layerDict, ref Layer parentLayer)
        {
            string dictString = string.Empty;
            var nullDict = new ArchivableDictionary();

            dictString = String.Format("Pass {0}", passNum);
            // GetDictionary returns the nullDict instance when the key is missing, which the
            // reference comparison below detects. A missing pass adds nothing and the method still
            // returns true.
            var passDict = layerDict.GetDictionary(dictString, nullDict);

            if (passDict != nullDict)
            {
                // The constructor fills in defaults from the layer, so any key absent from the
                // dictionary keeps them. Each cast below expects the type SavePass wrote.
                Pass pass = new Pass(parentLayer);

                dictString = "PassNumber";
                if (passDict.ContainsKey(dictString))
                    pass.PassNumber = (int)passDict[dictString];

                dictString = "ShowFrames";
                if (passDict.ContainsKey(dictString))
                    pass.ShowFrames = (bool)passDict[dictString];

                dictString = "ShowPass";
                if (passDict.ContainsKey(dictString))
                    pass.ShowPass = (bool)passDict[dictString];

                dictString = "ShowMotionPath";
                if (passDict.ContainsKey(dictString))
                    pass.Visualization.ShowMotionPath = (bool)passDict[dictString];

                // Goes through the setter, so the parent layup recalculates its estimated time.
                dictString = "SupressPass";
                if (passDict.ContainsKey(dictString))
                    pass.SupressPass = (bool)passDict[dictString];

                dictString = "IsChecked";
                if (passDict.ContainsKey(dictString))
                    pass.Visualization.IsChecked = (bool)passDict[dictString];

                dictString = "IsFlipped";
                if (passDict.ContainsKey(dictString))
                    pass.IsFlipped = (bool)passDict[dictString];

                dictString = "IsColinearWithPrevious";
                if (passDict.ContainsKey(dictString))
                    pass.IsColinearWithPrevious = (bool)passDict[dictString];

                dictString = "IsColinearWithNext";
                if (passDict.ContainsKey(dictString))
                    pass.IsColinearWithNext = (bool)passDict[dictString];

                dictString = "PassContour";
                if (passDict.ContainsKey(dictString))
                    pass.PassContour = (Curve)passDict[dictString];

                dictString = "InitialToolPath";
                if (passDict.ContainsKey(dictString))
                    pass.InitialToolPath = (Curve)passDict[dictString];

                dictString = "RunwayPath";
                if (passDict.ContainsKey(dictString))
                    pass.Visualization.RunwayPath = (Curve)passDict[dictString];

                dictString = "TravelPath";
                if (passDict.ContainsKey(dictString))
                    pass.Visualization.TravelPath = (Curve)passDict[dictString];

                dictString = "TravelMidPoint";
                if (passDict.ContainsKey(dictString))
                    pass.Visualization.TravelMidPoint = (Point3d)passDict[dictString];

                dictString = "ApproachMidPoint";
                if (passDict.ContainsKey(dictString))
                    pass.Visualization.ApproachMidPoint = (Point3d)passDict[dictString];

                dictString = "PreCutMidPoint";
                if (passDict.ContainsKey(dictString))
                    pass.Visualization.PreCutMidPoint = (Point3d)passDict[dictString];

                dictString = "PostCutMidPoint";
                if (passDict.ContainsKey(dictString))
                    pass.Visualization.PostCutMidPoint = (Point3d)passDict[dictString];

                dictString = "RetractMidPoint";
                if (passDict.ContainsKey(dictString))
                    pass.Visualization.RetractMidPoint = (Point3d)passDict[dictString];

                dictString = "OverTravelMidPoint";
                if (passDict.ContainsKey(dictString))
                    pass.Visualization.OverTravelMidPoint = (Point3d)passDict[dictString];

                dictString = "ApproachPath";
                if (passDict.ContainsKey(dictString))
                    pass.Visualization.ApproachPath = (Curve)passDict[dictString];

                dictString = "PreCutPath";
                if (passDict.ContainsKey(dictString))
                    pass.Visualization.PreCutPath = (Curve)passDict[dictString];

                dictString = "PostCutPath";
                if (passDict.ContainsKey(dictString))
                    pass.Visualization.PostCutPath = (Curve)passDict[dictString];

                dictString = "OverTravelPath";
                if (passDict.ContainsKey(dictString))
                    pass.Visualization.OverTravelPath = (Curve)passDict[dictString];

                dictString = "RetractPath";
                if (passDict.ContainsKey(dictString))
                    pass.Visualization.RetractPath = (Curve)passDict[dictString];

                dictString = "IsLine";
                if (passDict.ContainsKey(dictString))
                    pass.IsLine = (bool)passDict[dictString];

                // Parse laydown tape brep
                int passTapeCount = 0;
                // The tape count defaults to zero when absent, which gives an empty tape list.
                dictString = "PassTape Count";
                if (passDict.ContainsKey(dictString))
                    passTapeCount = (int)passDict[dictString];

                RhinoList<Brep> passTape = new RhinoList<Brep>();
                for (int i = 0; i < passTapeCount; i++)
                {
                    dictString = String.Format("{0} {1}", "PassTape", i);
                    if (passDict.ContainsKey(dictString))
                        passTape.Add((Brep)passDict[dictString]);
                }

                pass.Visualization.PassTape = passTape;

                // Parse laydown tape edge curves
                passTapeCount = 0;
                dictString = "PassTapeEdges Count";

                if (passDict.ContainsKey(dictString))
                    passTapeCount = (int)passDict[dictString];

                RhinoList<Curve> passTapeEdge = new RhinoList<Curve>();
                for (int i = 0; i < passTapeCount; i++)
                {
                    dictString = String.Format("{0} {1}", "PassTapeEdges", i);
                    if (passDict.ContainsKey(dictString))
                        passTapeEdge.Add((Curve)passDict[dictString]);
                }

                pass.Visualization.PassTapeEdges = passTapeEdge;

                dictString = "RunwayPointLength";
                if (passDict.ContainsKey(dictString))
                    pass.RunwayPointLength = (double)passDict[dictString];

                dictString = "StartPointLength";
                if (passDict.ContainsKey(dictString))
                    pass.StartPointLength = (double)passDict[dictString];

                dictString = "EndPointLength";
                if (passDict.ContainsKey(dictString))
                    pass.EndPointLength = (double)passDict[dictString];

                dictString = "CutPointLength";
                if (passDict.ContainsKey(dictString))
                    pass.CutPointLength = (double)passDict[dictString];

                dictString = "OvertravelPointLength";
                if (passDict.ContainsKey(dictString))
                    pass.OvertravelPointLength = (double)passDict[dictString];

                dictString = "UnpinchPointLength";
                if (passDict.ContainsKey(dictString))
                    pass.UnpinchPointLength = (double)passDict[dictString];

                dictString = "ApproachHeight";
                if (passDict.ContainsKey(dictString))
                    pass.ApproachHeight = (double)passDict[dictString];

                dictString = "ApproachAngle";
                if (passDict.ContainsKey(dictString))
                    pass.ApproachAngle = (double)passDict[dictString];

                dictString = "RetractHeight";
                if (passDict.ContainsKey(dictString))
                    pass.RetractHeight = (double)passDict[dictString];

                dictString = "RetractAngle";
                if (passDict.ContainsKey(dictString))
                    pass.RetractAngle = (double)passDict[dictString];

                // Read before any frames are loaded, so the setter finds RobotFramesList empty and
                // stores the value without replanning.
                dictString = "ReturnStrategy";
                if (passDict.ContainsKey(dictString))
                    pass.ReturnStrategy = (int)passDict[dictString];

                dictString = "FrameDistance";
                if (passDict.ContainsKey(dictString))
                    pass.FrameDistance = (double)passDict[dictString];

                dictString = "FramePlanningStrategy";
                if (passDict.ContainsKey(dictString))
                    pass.FramePlanningStrategy = (int)passDict[dictString];

                dictString = "LayupLength";
                if (passDict.ContainsKey(dictString))
                    pass.LayupLength = (double)passDict[dictString];

                dictString = "FrameCount";
                if (passDict.ContainsKey(dictString))
                    pass.FrameCount = (int)passDict[dictString];

                dictString = "ThicknessOffset";
                if (passDict.ContainsKey(dictString))
                    pass.ThicknessOffset = (double)passDict[dictString];

                // Each index up to the saved FrameCount is handed to Frame.LoadFrame together with
                // the pass.
                for (int i = 0; i < pass.FrameCount; i++)
                {
                    Frame.LoadFrame(i, ref passDict, ref pass);
                }

                // Each of these setters also calls the layer's UpdateMotionPathDeviations.
                dictString = "MotionPathMaxDeviation";
                if (passDict.ContainsKey(dictString))
                    pass.MotionPathMaxDeviation = (double)passDict[dictString];

                dictString = "MotionPathMinDeviation";
                if (passDict.ContainsKey(dictString))
                    pass.MotionPathMinDeviation = (double)passDict[dictString];

                dictString = "MotionPathMeanDeviation";
                if (passDict.ContainsKey(dictString))
                    pass.MotionPathMeanDeviation = (double)passDict[dictString];

                dictString = "MaxAllowedCurvatureChange";
                if (passDict.ContainsKey(dictString))
                    pass.MaxAllowedCurvatureChange = (double)passDict[dictString];

                pass.ParentLayer = parentLayer;

                // The tape color follows the IsChecked value read above.
                pass.AssignTapeColor();

                // Passes are appended to the layer's PassList in load order, which
                // CalculateTravelPath later indexes by PassNumber.
                parentLayer.PassList.Add(pass);
            }

            return true;
        }

        #endregion FileIO

        #region Overrides

        public override string ToString()
        {
            string passTapeString = "";
            // Example: a flipped pass with PassNumber 2 starts "[F] Tape 3". Tape length and time
            // are rounded to whole numbers below.
            passTapeString += string.Format("{0}Tape {1}\n", IsFlipped ? "[F] " : "",  PassNumber + 1);
            passTapeString += string.Format("Tape Used: {0} mm\n", Math.Round(EstimateTapeLength()));
            passTapeString += string.Format("Est. layup time: {0} seconds", Math.Round(EstimateLayupTime()));
            return passTapeString;
        }

        #endregion Overrides

        #region FunctionObjects

        /// <summary>
        /// Takes a curve parameter, not an arc length.
        /// </summary>
        private Point3d PointOnContour(double p) => PassContour.PointAt(p);

        #endregion FunctionObjects
    }
}
