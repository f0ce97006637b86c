/*
 * The code steps a robot through each of its target positions in order. At each pose it jogs the
 * robot and records a SimAnalysisData entry when the jog reports text or the tool turns suddenly
 * or by a large amount since the previous target. SimulationAnalysis holds the check switches and
 * the angle thresholds. DoAnalysis reads the shared robot and view model through AddPath.Instance,
 * clears and refills SimAnalysisDataList, and stops after the first jog that reports failure.
 * SimAnalysisData derives 1-based pass, layer and layup numbers from the pose and picks a row
 * brush, with error states overriding the warning color.
 */
using Rhino;
using Rhino.Collections;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Media;

namespace TalveLix
{
    class SimulationAnalysis
    {
        #region private variables - public properties

        /// <summary>
        /// Each flag turns one check on; the X, Y and Z Sudden and Large flags gate the matching
        /// rotation tests in DoAnalysis.
        /// </summary>
        bool checkXSudden, checkYSudden, checkZSudden, checkXLarge, checkYLarge, checkZLarge, checkHardLimits, checkSoftLimits, checkWorkspace, checkCollision;
        /// <summary>
        /// Thresholds compared against the per-step Euler angle changes after rounding; the setters
        /// clamp negatives to 0, so a threshold of 0 flags any positive change.
        /// </summary>
        double suddenRx, suddenRy, suddenRz, largeRx, largeRy, largeRz;
        public bool CheckXSudden { get { return checkXSudden; } set { checkXSudden = value; } }
        public bool CheckYSudden { get { return checkYSudden; } set { checkYSudden = value; } }
        public bool CheckZSudden { get { return checkZSudden; } set { checkZSudden = value; } }
        public bool CheckXLarge { get { return checkXLarge; } set { checkXLarge = value; } }
        public bool CheckYLarge { get { return checkYLarge; } set { checkYLarge = value; } }
        public bool CheckZLarge { get { return checkZLarge; } set { checkZLarge = value; } }
        public bool CheckHardLimits { get { return checkHardLimits; } set { checkHardLimits = value; } }
        public bool CheckSoftLimits { get { return checkSoftLimits; } set { checkSoftLimits = value; } }
        public bool CheckWorkspace { get { return checkWorkspace; } set { checkWorkspace = value; } }
        public bool CheckCollision { get { return checkCollision; } set { checkCollision = value; } }
        #endregion

        /// <summary>
        /// Sudden rotation of the tool around tcp x axis
        /// </summary>
        public double SuddenRx { get { return suddenRx; } set { suddenRx = Math.Max(value, 0); } }
        /// <summary>
        /// Sudden rotation of the tool around tcp y axis
        /// </summary>
        public double SuddenRy { get { return suddenRy; } set { suddenRy = Math.Max(value, 0); } }
        /// <summary>
        /// Sudden rotation of the tool around tcp z axis
        /// </summary>
        public double SuddenRz { get { return suddenRz; } set { suddenRz = Math.Max(value, 0); } }

        /// <summary>
        /// Large rotation of the tool around tcp x axis
        /// </summary>
        public double LargeRx { get { return largeRx; } set { largeRx = Math.Max(value, 0); } }
        /// <summary>
        /// Large rotation of the tool around tcp y axis
        /// </summary>
        public double LargeRy { get { return largeRy; } set { largeRy = Math.Max(value, 0); } }
        /// <summary>
        /// Large rotation of the tool around tcp z axis
        /// </summary>
        public double LargeRz { get { return largeRz; } set { largeRz = Math.Max(value, 0); } }


        /// <summary>
        /// Cleared at the start of every DoAnalysis call, so after a run it holds only that run's
        /// entries.
        /// </summary>
        RhinoList<SimAnalysisData> simAnalysisDatas;
        /// <summary>
        /// List of simulation datas
        /// </summary>
        public RhinoList<SimAnalysisData> SimAnalysisDataList
        { get { return simAnalysisDatas; } set { simAnalysisDatas = value; } }

        /// <summary>
        /// Defaults: every rotation and limit check is on and collision is off, with a sudden
        /// threshold of 2 and a large threshold of 90 on each axis.
        /// </summary>
        public SimulationAnalysis()
        {
            // Checking Options
            CheckXSudden = CheckXLarge = CheckYSudden = CheckYLarge = CheckZSudden = CheckZLarge = CheckHardLimits = CheckSoftLimits = CheckWorkspace = true;
            CheckCollision = false;
            // Sudden Rotation Angles
            SuddenRx = SuddenRy = SuddenRz = 2;
            // Large Rotation Angles
            LargeRx = LargeRy = LargeRz = 90;
            // Simulation Analysis Data
            simAnalysisDatas = new RhinoList<SimAnalysisData>();
        }

        /// <summary>
        /// Returns the ok flag of the last jog performed: true when every target jogged, false when
        /// the loop stopped at a failing one. With no targets the loop never runs and true is
        /// returned.
        /// </summary>
        public bool DoAnalysis()
        {
            // Shared robot whose RobotState is changed by each jog below and then copied into the
            // entry for that target.
            Robot robot = AddPath.Instance.WorkSpace.Robot;
            // Measure the elapsed time
            Stopwatch timer = new Stopwatch();
            timer.Start();
            double estTime = 0;
            SimAnalysisDataList.Clear();
            // Move the robot to all the positions and run the analysis
            bool ok = true;
            // Time of the last estimate refresh, used to throttle updates of estTime.
            long lastTime = timer.ElapsedMilliseconds;
            for (int i = 0; i < robot.TargetPositions.Count; i++)
            {
                // Whole percent of targets reached, counting the current one; with 4 targets, i =
                // 0 gives floor(1 / 4 * 100) = 25.
                double progress = Math.Floor(((double)(i + 1) / (double)(robot.TargetPositions.Count)) * 100);
                // Until the first refresh estTime is 0 and shows "0 secs"; 125 would show "2 mins
                // 5 secs".
                string estString = Math.Floor(estTime / 60) > 0 ? string.Format("{0} mins {1} secs", Math.Floor(estTime / 60), Math.Floor(estTime % 60)) : string.Format("{0} secs", Math.Floor(estTime));
                string timerString = Math.Floor(timer.Elapsed.TotalMinutes) > 0 ? string.Format("{0} mins {1} secs", timer.Elapsed.Minutes, timer.Elapsed.Seconds) : string.Format("{0} secs", timer.Elapsed.Seconds);
                RhinoApp.SetCommandPrompt(string.Format("Analyzing Frame {0} out of {1} ({2}%), Est Time: {3}, Time: {4}", i + 1, robot.TargetPositions.Count, progress, estString, timerString));
                RobotPose targetPos = robot.TargetPositions[i];
                // Move the robot to the target position
                string warningString;
                Rhino.Geometry.Transform tcp;
                // Jog the robot and store the state
                ok = AddPath.Instance.AddPathViewModel.JogWithInterpolation(targetPos, out warningString, out tcp);

                // True when there is a sudden or large rotation
                bool warning = false;
                // The first target has no predecessor, so it can only produce an entry from the
                // jog's own text.
                if (i != 0)
                {
                    // Calculate the Euler angles 
                    Plane pre = robot.TargetPositions[i - 1].CartesianPlane.CPlane.Plane;
                    Plane cu = targetPos.CartesianPlane.CPlane.Plane;
                    double rx, ry, rz;
                    // Angles describe the change from the previous plane to the current one, so
                    // the order of cu and pre matters.
                    AddPath.RobotFrameToEulerAngles(cu, pre, out rx, out ry, out rz);
                    // Origin-to-origin distance decides whether a rotation counts as sudden.
                    double dis = cu.Origin.DistanceTo(pre.Origin);
                    // Round to one decimal
                    rx = Math.Round(rx, 1);
                    ry = Math.Round(ry, 1);
                    rz = Math.Round(rz, 1);
                    // Sudden checks only apply when the tool moved less than 5 units while
                    // rotating; large checks below apply at any distance. With rx = 3.2 and dis =
                    // 1, the X check fires; with dis = 10 it does not, and 3.2 is far below the
                    // large limit of 90.
                    if (dis < 5)
                    {
                        // Sudden Rotation around TCP X axis
                        if (CheckXSudden && rx > SuddenRx)
                        {
                            warning = true;
                            // A newline goes in front only when text already exists, so stacked
                            // messages come out one block per line.
                            warningString += string.Format("{0}Warning: Sudden rotation of the tool around TCP-X, check animation\nΔRx = {1}", warningString != "" ? "\n" : "", rx);

                        }
                        // Sudden Rotation around TCP Y axis
                        if (CheckYSudden && ry > SuddenRy)
                        {
                            warning = true;
                            warningString += string.Format("{0}Warning: Sudden rotation of the tool around TCP-Y, check animation\nΔRy = {1}", warningString != "" ? "\n" : "", ry);
                        }
                        // Sudden Rotation around TCP Z axis
                        if (CheckZSudden && rz > SuddenRz)
                        {
                            warning = true;
                            warningString += string.Format("{0}Warning: Sudden rotation of the tool around TCP-Z, check animation\nΔRz = {1}", warningString != "" ? "\n" : "", rz);
                        }
                    }
                    // Large Rotation around TCP X axis
                    if (CheckXLarge && rx > LargeRx)
                    {
                        warning = true;
                        // Both the sudden and the large message can be added for the same axis
                        // when the step is short and the angle exceeds both thresholds.
                        warningString += string.Format("{0}Warning: Large rotation of the tool around TCP-X, check animation\nΔRx = {1}", warningString != "" ? "\n" : "", rx);
                    }
                    // Large Rotation around TCP Y axis
                    if (CheckYLarge && ry > LargeRy)
                    {
                        warning = true;
                        warningString += string.Format("{0}Warning: Large rotation of the tool around TCP-Y, check animation\nΔRy = {1}", warningString != "" ? "\n" : "", ry);
                    }
                    // Large Rotation around TCP Z axis
                    if (CheckZLarge && rz > LargeRz)
                    {
                        warning = true;
                        warningString += string.Format("{0}Warning: Large rotation of the tool around TCP-Z, check animation\nΔRz = {1}", warningString != "" ? "\n" : "", rz);
                    }
                }

                // Add to the analysis datas
                if (warningString != "")
                {
                    // An entry is made whenever any text exists, including jog-only messages; the
                    // warning flag marks rotation findings. Num is Count + 1, a 1-based position
                    // among entries, not the target index. The entry is added before the ok test,
                    // so the failing target is still listed.
                    SimAnalysisDataList.Add(new SimAnalysisData(warningString, targetPos, robot.RobotState, SimAnalysisDataList.Count + 1, warning));
                }

                // Only continue the analysis when this is ok
                if (!ok)
                    break;
                // Update the estimated time to end the analysis
                if (timer.ElapsedMilliseconds - lastTime > 1500)
                {
                    // Projects the total run time from the elapsed time and the percent done, for
                    // example 30 s at 20% gives 150 s. It is refreshed at most once every 1.5 s.
                    estTime = progress > 0 ? (timer.Elapsed.TotalSeconds / progress) * 100 : 9999999;
                    lastTime = timer.ElapsedMilliseconds;
                }

            }
            timer.Stop();
            return ok;
        }
    }



    /// <summary>
    /// One result row for a target, holding its message, pose, robot state, display numbers and row
    /// color.
    /// </summary>
    public class SimAnalysisData
    {
        int layupNum, layerNum, passNum, frameNum;
        /// <summary>
        /// Position of the row in the results list, set by DoAnalysis.
        /// </summary>
        long num;
        RobotPose pose;
        EnumClass.RobotState robotState;
        string errorMsg;
        /// <summary>
        /// Chosen in the constructor from IsWarning and RobotState.
        /// </summary>
        System.Windows.Media.Brush backgroundColor;
        bool isWarning;

        public int LayupNum
        {
            get { return layupNum; }
            set { layupNum = value; }
        }

        public int LayerNum
        {
            get { return layerNum; }
            set { layerNum = value; }
        }

        public int PassNum
        {
            get { return passNum; }
            set { passNum = value; }
        }

        public int FrameNum
        {
            get { return frameNum; }
            set { frameNum = value; }
        }

        public RobotPose Pose
        {
            get { return pose; }
            set { pose = value; }
        }

        public string ErrorMsg
        {
            get { return errorMsg; }
            set { errorMsg = value; }
        }

        public EnumClass.RobotState RobotState
        {
            get { return robotState; }
            set { robotState = value; }
        }

        public Brush BackgroundColor
        {
            get { return backgroundColor; }
            set { backgroundColor = value; }
        }

        public long Num
        {
            get { return num; }
            set { num = value; }
        }

        public bool IsWarning
        {
            get { return isWarning; }
            set { isWarning = value; }
        }

        /// <summary>
        /// Pass, layer and layup numbers are shifted by one for 1-based display, while FrameNum is
        /// copied as stored. The pose must carry a CartesianPlane with its full parent chain,
        /// because each level is dereferenced.
        /// </summary>
        public SimAnalysisData(string error, RobotPose pose, EnumClass.RobotState state, long num, bool warning)
        {
            ErrorMsg = error;
            Pose = pose;
            RobotState = state;
            FrameNum = pose.CartesianPlane.FrameNumber;
            PassNum = pose.CartesianPlane.ParentPass.PassNumber + 1;
            LayerNum = pose.CartesianPlane.ParentPass.ParentLayer.LayerNumber + 1;
            LayupNum = pose.CartesianPlane.ParentPass.ParentLayer.ParentLayup.LayupNumber + 1;
            Num = num;
            IsWarning = warning;
            // Yellow is set first so that the state switch below can replace it.
            if (IsWarning)
                BackgroundColor = Brushes.LightYellow;
            // Red means error and error has a higher priority than warning
            switch (RobotState)
            {
                // Every error state sets its own color and clears IsWarning, so the row counts as
                // an error even when a rotation warning was also raised.
                case EnumClass.RobotState.AxisSoftLimitHit:
                    BackgroundColor = Brushes.Pink;
                    IsWarning = false;
                    break;
                case EnumClass.RobotState.AxisHardLimitHit:
                    BackgroundColor = Brushes.IndianRed;
                    IsWarning = false;
                    break;
                case EnumClass.RobotState.CloseToSingularity:
                    BackgroundColor = Brushes.LightGray;
                    IsWarning = false;
                    break;
                case EnumClass.RobotState.WorkSpaceViolation:
                    BackgroundColor = Brushes.Aqua;
                    IsWarning = false;
                    break;
                case EnumClass.RobotState.OutOfReach:
                    BackgroundColor = Brushes.Red;
                    IsWarning = false;
                    break;
                // A normal or unlisted state keeps the yellow of a warning, and otherwise gets a
                // transparent background.
                case EnumClass.RobotState.Normal:
                default:
                    if (!IsWarning)
                        BackgroundColor = Brushes.Transparent;
                    break;
            }
        }
    }
}
