using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace AddPathPostProcessor
{
    #region Plan of a robot program
    /// <summary>
    /// What the three writers share: the plug-in's planned layups read (as dynamic, the plug-in is not referenced)
    /// into a flat list of robot motions with their positions, angles, external axes and speeds.
    /// Each writer only formats this list in its brand's syntax.
    /// </summary>
    internal sealed class RobotProgramPlan
    {
        #region Properties
        /// <summary> Tool number the program selects (KUKA TOOL_DATA, FANUC UTOOL, ABB tool) </summary>
        public int ToolNo { get; private set; }

        /// <summary> Base number the program selects (KUKA BASE_DATA, FANUC UFRAME, ABB wobj); positions are relative to it </summary>
        public int BaseNo { get; private set; }

        /// <summary> External axis 7 is written as E1 </summary>
        public bool HasE1 { get; private set; }

        /// <summary> External axis 8 is written as E2 </summary>
        public bool HasE2 { get; private set; }

        /// <summary> Units of E1 and E2 ("mm" or "deg", the plug-in's ExternalAxisUnits names) </summary>
        public string E1Units { get; private set; } = "mm";
        public string E2Units { get; private set; } = "mm";

        /// <summary> Speed and acceleration of E1 and E2 in percent of the axis maximum (RobotExternalAxis.AxisSpeed/AxisAcceleration) </summary>
        public double E1Speed { get; private set; } = 100;
        public double E1Acceleration { get; private set; } = 100;
        public double E2Speed { get; private set; } = 100;
        public double E2Acceleration { get; private set; } = 100;

        /// <summary> The motions in program order </summary>
        public List<RobotMotion> Motions { get; } = new List<RobotMotion>();
        #endregion

        #region Frame type names (TalveLix.EnumClass.RobotFrameType)
        private const string Approach = "Approach", Retract = "Retract", Travel = "Travel";
        private const string RunwayStart = "RunwayStart", Runway = "Runway";
        private const string LayupStart = "LayupStart", Layup = "Layup", Cutting = "Cutting", UnpinchFeed = "UnpinchFeed", LayupEnd = "LayupEnd";
        private const string OverTravel = "OverTravel", OverTravelEnd = "OverTravelEnd";
        private const string HomeProgStart = "HomeProgStart", HomeProgEnd = "HomeProgEnd";
        #endregion

        #region Reading the plug-in's objects
        /// <summary>
        /// Reads the planned program: for each unsuppressed layup, ply (layer) and pass, the robot frames in order,
        /// offset like Program.MergeAndOffsetFrameLists (every frame but Approach/Retract moved by the layup's
        /// CompactionStroke against its local Z), with the home moves the simulation makes (before the first ply,
        /// before each ply when the layup goes home after each ply or the ply has its own home, and at the end).
        /// </summary>
        /// <param name="addPath">TalveLix.AddPath</param>
        /// <param name="toolNo">tool number</param>
        /// <param name="baseNo">base number</param>
        public static RobotProgramPlan Read(dynamic addPath, int toolNo, int baseNo)
        {
            // Negative tool and base numbers become 0.
            var plan = new RobotProgramPlan { ToolNo = Math.Max(0, toolNo), BaseNo = Math.Max(0, baseNo) };
            dynamic workSpace = addPath.WorkSpace;
            // The reference is taken once, so every motion, home moves included, is written
            // relative to the same plane.
            Pose3 reference = ReferencePlane(workSpace, plan.BaseNo);

            // External axes 7 and 8, when licensed, valid and enabled
            bool canUseExternalAxis = (bool)addPath.CanUseExternalAxis;
            dynamic axis7 = workSpace.Axis7, axis8 = workSpace.Axis8;
            // The cast to object makes the null test a reference comparison instead of a
            // dynamically bound ==.
            plan.HasE1 = canUseExternalAxis && (object)axis7 != null && (bool)axis7.IsValid && (bool)axis7.IsEnabled;
            plan.HasE2 = canUseExternalAxis && (object)axis8 != null && (bool)axis8.IsValid && (bool)axis8.IsEnabled;
            if (plan.HasE1)
            {
                plan.E1Units = axis7.AxisUnits.ToString();
                plan.E1Speed = Percent((double)axis7.AxisSpeed);
                plan.E1Acceleration = Percent((double)axis7.AxisAcceleration);
                // Starting positions are read only for enabled axes; otherwise the motion's E1/E2
                // stay null.
                plan.startE1 = (double)axis7.StartingPosition;
            }
            if (plan.HasE2)
            {
                plan.E2Units = axis8.AxisUnits.ToString();
                plan.E2Speed = Percent((double)axis8.AxisSpeed);
                plan.E2Acceleration = Percent((double)axis8.AxisAcceleration);
                plan.startE2 = (double)axis8.StartingPosition;
            }

            dynamic lastLayer = null;
            // This spans all layups, so only the very first written ply of the program gets the
            // unconditional home.
            bool firstPly = true;

            foreach (dynamic layup in Enumerate(addPath.LayupList))
            {
                if ((bool)layup.SupressLayup)
                    continue;

                bool firstLayerOfLayup = true;
                foreach (dynamic layer in Enumerate(layup.LayerList))
                {
                    if ((bool)layer.SupressLayer)
                        continue;

                    // Reduced speed on the first ply of a layup laid on the bare mould (as Pass.EstimateLayupTime)
                    bool reducedPly = firstLayerOfLayup && !(bool)layup.IsOnTopOfPreviousLayup;
                    firstLayerOfLayup = false;

                    var passes = new List<dynamic>();
                    foreach (dynamic pass in Enumerate(layer.PassList))
                    {
                        if (!(bool)pass.SupressPass)
                            passes.Add(pass);
                    }
                    // A ply with no unsuppressed passes adds no home, does not count as the first
                    // ply, and is not the last layer.
                    if (passes.Count == 0)
                        continue;

                    // Home before the ply
                    if (firstPly || (bool)layup.GoHomeAfterEachPly || (bool)layer.UseCustomHomePosition)
                        plan.AddHome(HomeProgStart, HomePlane(workSpace, layer), layer, reference);
                    firstPly = false;
                    // The last written ply supplies the plane and the homing speed of the final
                    // home.
                    lastLayer = layer;

                    foreach (dynamic pass in passes)
                        plan.AddPass(layup, layer, pass, reducedPly, reference);
                }
            }

            // Home at the end of the program
            if ((object)lastLayer != null)
                plan.AddHome(HomeProgEnd, HomePlane(workSpace, lastLayer), lastLayer, reference);

            // This must run after the last motion is added, because the last index decides an
            // exact stop.
            plan.MarkExactStops();
            return plan;
        }

        /// <summary>
        /// Adds the motions of one pass: one per robot frame, in the pass's order.
        /// </summary>
        private void AddPass(dynamic layup, dynamic layer, dynamic pass, bool reducedPly, Pose3 reference)
        {
            var frames = new List<dynamic>();
            foreach (dynamic frame in Enumerate(pass.RobotFramesList))
                frames.Add(frame);
            // A pass without frames adds nothing, and its "Layup … Pass …" comment is not written.
            if (frames.Count == 0)
                return;

            double compactionStroke = (double)layup.CompactionStroke;

            // Reduced speed too when the laid tape is no longer than the minimum pass length (as Pass.EstimateLayupTime)
            bool reduced = reducedPly || LaidLength(frames) <= (double)layup.MinimumPassLength;
            double preCutSpeed = reduced ? (double)layer.ReducedSpeed : (double)layer.PreCutSpeed;
            double postCutSpeed = reduced ? (double)layer.ReducedSpeed : (double)layer.PostCutSpeed;

            // This turns true at the first Cutting frame. Layup and UnpinchFeed frames after it
            // use postCutSpeed.
            bool cut = false;
            // The numbers are shown 1-based, so LayupNumber 0 reads "Layup 1".
            string comment = string.Format(CultureInfo.InvariantCulture, "Layup {0} - Ply {1} - Pass {2}",
                (int)layup.LayupNumber + 1, (int)layer.LayerNumber + 1, (int)pass.PassNumber + 1);

            foreach (dynamic frame in frames)
            {
                string type = frame.FrameType.ToString();
                Pose3 pose = Pose3.FromPlane(frame.CPlane.Plane);
                if (type != Approach && type != Retract)
                    pose = pose.AlongZ(-compactionStroke);

                double speed;
                switch (type)
                {
                    case Approach:
                    case Travel:
                        speed = (double)layer.TravelSpeed;
                        break;
                    case RunwayStart:
                    case Retract:
                        speed = (double)layer.ApproachSpeed;
                        break;
                    case Runway:
                    case LayupStart:
                        speed = (double)layer.RunwaySpeed;
                        break;
                    case Cutting:
                        speed = preCutSpeed;
                        break;
                    case Layup:
                    case UnpinchFeed:
                        speed = cut ? postCutSpeed : preCutSpeed;
                        break;
                    default: // LayupEnd, OverTravel, OverTravelEnd and any other frame on the part after the cut
                        speed = postCutSpeed;
                        break;
                }

                RobotMotion motion = NewMotion(type, frame.MotionType.ToString() == "PTP", pose, reference, speed, layer);
                motion.Comment = comment;
                // Only the first motion of the pass carries the comment.
                comment = null;
                ReadExternalAxes(frame, motion);

                // The Cutting frame itself still uses preCutSpeed, because cut is set after its
                // speed is taken.
                if (type == Cutting)
                    cut = true;

                Motions.Add(motion);
            }
        }

        /// <summary>
        /// Adds a PTP home move when the home plane is set.
        /// </summary>
        private void AddHome(string type, dynamic plane, dynamic layer, Pose3 reference)
        {
            // A null or invalid home plane writes no home move.
            if ((object)plane == null || !(bool)plane.IsValid)
                return;
            RobotMotion motion = NewMotion(type, true, Pose3.FromPlane(plane), reference, (double)layer.HomingSpeed, layer);
            motion.Comment = type == HomeProgStart ? "Home" : "Home (program end)";
            // External axes stay where the previous motion left them (at their starting position before the first)
            if (Motions.Count > 0)
            {
                motion.E1 = Motions[Motions.Count - 1].E1;
                motion.E2 = Motions[Motions.Count - 1].E2;
            }
            else
            {
                motion.E1 = HasE1 ? startE1 : (double?)null;
                motion.E2 = HasE2 ? startE2 : (double?)null;
            }
            Motions.Add(motion);
        }

        /// <summary>
        /// A motion to the pose, expressed relative to the reference plane.
        /// </summary>
        private static RobotMotion NewMotion(string type, bool ptp, Pose3 pose, Pose3 reference, double speed, dynamic layer)
        {
            var motion = new RobotMotion
            {
                FrameType = type,
                IsPtp = ptp,
                Speed = Math.Max(speed, 0.1),
                PtpPercent = Percent(speed),
                Acceleration = (double)layer.LinearAcceleration,
                OrientationSpeed = (double)layer.ToolRotationSpeed,
                OrientationAcceleration = (double)layer.RotationalAcceleration
            };
            // The position and the angles below are in the reference plane, not the world.
            pose.RelativeTo(reference, out double[] position, out double[,] r);
            motion.X = position[0];
            motion.Y = position[1];
            motion.Z = position[2];
            EulerZYX(r, out double a, out double b, out double c);
            motion.A = a;
            motion.B = b;
            motion.C = c;
            Quaternion(r, out double q1, out double q2, out double q3, out double q4);
            motion.Q1 = q1;
            motion.Q2 = q2;
            motion.Q3 = q3;
            motion.Q4 = q4;
            return motion;
        }

        /// <summary>
        /// E1/E2 from the frame's FrameExternalAxesProperties (axis 7 and 8): the position the frame fixes or, when the
        /// frame leaves the axis to auto positioning (solved by the simulation only, not stored on the frame), the axis's
        /// starting position.
        /// </summary>
        private void ReadExternalAxes(dynamic frame, RobotMotion motion)
        {
            // The starting position is the default. An axis that is not licensed or not enabled
            // stays null even when the frame fixes a position for it.
            motion.E1 = HasE1 ? startE1 : (double?)null;
            motion.E2 = HasE2 ? startE2 : (double?)null;
            if ((object)frame.ExternalAxesProperties == null)
                return;
            foreach (dynamic property in Enumerate(frame.ExternalAxesProperties))
            {
                // An auto-positioned axis keeps its starting position, because the solved value is
                // not on the frame.
                if ((bool)property.EnableAutoPosition)
                    continue;
                int axisNumber = (int)property.AxisNumber;
                if (axisNumber == 7 && HasE1)
                    motion.E1 = (double)property.AxisPosition;
                else if (axisNumber == 8 && HasE2)
                    motion.E2 = (double)property.AxisPosition;
            }
        }
        #endregion

        #region Helpers
        /// <summary> Starting positions of axes 7 and 8 (RobotExternalAxis.StartingPosition) </summary>
        private double startE1, startE2;

        /// <summary>
        /// The plane the positions are written in: the selected base (AddPathEnvironment.Bases[baseNo].BasePlane, the
        /// base the program selects by number) or, for base 0 or a base that is not set, the robot root
        /// (Robot.RobotRoot: the robot's own world/null frame).
        /// </summary>
        private static Pose3 ReferencePlane(dynamic workSpace, int baseNo)
        {
            // Index 0 is never read as a base, and a number at or above Bases.Count falls back to
            // the robot root.
            if (baseNo > 0 && (object)workSpace.Bases != null && baseNo < (int)workSpace.Bases.Count)
            {
                dynamic basePlane = workSpace.Bases[baseNo].BasePlane;
                if ((bool)basePlane.IsValid)
                    return Pose3.FromPlane(basePlane);
            }
            if ((object)workSpace.Robot != null && (bool)workSpace.Robot.RobotRoot.IsValid)
                return Pose3.FromPlane(workSpace.Robot.RobotRoot);
            // This is the last fallback when there is neither a valid base nor a valid robot root.
            return Pose3.WorldXY;
        }

        /// <summary> The ply's own home (Layer.HomePosition) when it uses one, else the workspace's home </summary>
        private static dynamic HomePlane(dynamic workSpace, dynamic layer)
        {
            return (bool)layer.UseCustomHomePosition ? layer.HomePosition : workSpace.HomePosition;
        }

        /// <summary> Length of the laid tape: along the frames from LayupStart to LayupEnd (infinite when the pass has neither) </summary>
        private static double LaidLength(List<dynamic> frames)
        {
            double length = 0;
            double[] previous = null;
            foreach (dynamic frame in frames)
            {
                string type = frame.FrameType.ToString();
                // Frames before the first LayupStart do not count toward the laid length.
                if (previous == null && type != LayupStart)
                    continue;
                double[] origin = Pose3.FromPlane(frame.CPlane.Plane).O;
                if (previous != null)
                    length += Math.Sqrt(Sq(origin[0] - previous[0]) + Sq(origin[1] - previous[1]) + Sq(origin[2] - previous[2]));
                previous = origin;
                // The length ends at the first LayupEnd; frames after it do not count.
                if (type == LayupEnd)
                    return length;
            }
            // Infinity makes the "<= MinimumPassLength" test false.
            return double.PositiveInfinity;
        }

        /// <summary>
        /// A motion stops exactly (no approximation) at home and at the end of the program.
        /// </summary>
        private void MarkExactStops()
        {
            for (int i = 0; i < Motions.Count; i++)
            {
                RobotMotion motion = Motions[i];
                // Every frame type starting with "Home" (HomeProgStart, HomeProgEnd) stops
                // exactly, and so does the last motion of the program whatever its type.
                motion.ExactStop = motion.FrameType.StartsWith("Home", StringComparison.Ordinal) || i == Motions.Count - 1;
            }
        }

        /// <summary> Enumerates a plug-in list (RhinoList) </summary>
        private static IEnumerable<dynamic> Enumerate(dynamic list)
        {
            if ((object)list == null)
                yield break;
            // The plug-in list is cast to IEnumerable so the foreach binds statically; its items
            // come back as dynamic.
            foreach (object item in (IEnumerable)list)
                yield return item;
        }

        /// <summary> A speed read as a percentage of the maximum, kept in 1..100 </summary>
        private static double Percent(double value)
        {
            // Math.Round rounds halves to even, so 37.6 gives 38, 2.5 gives 2, 0.2 gives 1 and 250
            // gives 100.
            return Math.Max(1, Math.Min(100, Math.Round(value)));
        }

        private static double Sq(double v)
        {
            return v * v;
        }

        /// <summary>
        /// ZYX Euler angles in degrees of a rotation matrix (columns: the frame's axes in the reference): A about Z,
        /// then B about the new Y, then C about the new X. KUKA A/B/C; FANUC R/P/W.
        /// </summary>
        private static void EulerZYX(double[,] r, out double a, out double b, out double c)
        {
            // cosB is never negative, so B always lies in -90..90 degrees.
            double cosB = Math.Sqrt(r[0, 0] * r[0, 0] + r[1, 0] * r[1, 0]);
            b = Math.Atan2(-r[2, 0], cosB);
            // Below 1e-9, B is taken as ±90 degrees and the general formulas would divide down to
            // noise.
            if (cosB > 1e-9)
            {
                a = Math.Atan2(r[1, 0], r[0, 0]);
                c = Math.Atan2(r[2, 1], r[2, 2]);
            }
            else // B = +-90 degrees: A and C turn about the same axis, C is taken as 0
            {
                // Only A + C (or A − C) is fixed here; with C = 0, all of the turn goes into A.
                a = Math.Atan2(-r[0, 1], r[1, 1]);
                c = 0;
            }
            a *= 180.0 / Math.PI;
            b *= 180.0 / Math.PI;
            c *= 180.0 / Math.PI;
        }

        /// <summary> Unit quaternion [q1 (scalar), q2, q3, q4] of a rotation matrix, q1 kept positive (ABB orient) </summary>
        private static void Quaternion(double[,] r, out double q1, out double q2, out double q3, out double q4)
        {
            double trace = r[0, 0] + r[1, 1] + r[2, 2];
            double s;
            // Each branch divides by s built from the largest of trace and the diagonal, which
            // keeps s well away from zero.
            if (trace > 0)
            {
                s = Math.Sqrt(trace + 1.0) * 2;
                q1 = 0.25 * s; q2 = (r[2, 1] - r[1, 2]) / s; q3 = (r[0, 2] - r[2, 0]) / s; q4 = (r[1, 0] - r[0, 1]) / s;
            }
            else if (r[0, 0] > r[1, 1] && r[0, 0] > r[2, 2])
            {
                s = Math.Sqrt(1.0 + r[0, 0] - r[1, 1] - r[2, 2]) * 2;
                q1 = (r[2, 1] - r[1, 2]) / s; q2 = 0.25 * s; q3 = (r[0, 1] + r[1, 0]) / s; q4 = (r[0, 2] + r[2, 0]) / s;
            }
            else if (r[1, 1] > r[2, 2])
            {
                s = Math.Sqrt(1.0 + r[1, 1] - r[0, 0] - r[2, 2]) * 2;
                q1 = (r[0, 2] - r[2, 0]) / s; q2 = (r[0, 1] + r[1, 0]) / s; q3 = 0.25 * s; q4 = (r[1, 2] + r[2, 1]) / s;
            }
            else
            {
                s = Math.Sqrt(1.0 + r[2, 2] - r[0, 0] - r[1, 1]) * 2;
                q1 = (r[1, 0] - r[0, 1]) / s; q2 = (r[0, 2] + r[2, 0]) / s; q3 = (r[1, 2] + r[2, 1]) / s; q4 = 0.25 * s;
            }
            // Normalizing absorbs rounding in a matrix that is not exactly orthonormal.
            double norm = Math.Sqrt(q1 * q1 + q2 * q2 + q3 * q3 + q4 * q4);
            // q and −q give the same rotation; flipping keeps q1 ≥ 0, so the same frame always
            // prints the same quaternion.
            double sign = q1 < 0 ? -1 : 1;
            q1 *= sign / norm; q2 *= sign / norm; q3 *= sign / norm; q4 *= sign / norm;
        }
        #endregion
    }
    #endregion

    #region Motion and pose
    /// <summary>
    /// One robot motion: the target relative to the program's base and how to get there.
    /// </summary>
    internal sealed class RobotMotion
    {
        private string frameType;
        private bool isPtp, exactStop;
        private double x, y, z, a, b, c;
        private double q1, q2, q3, q4;
        private double? e1, e2;
        private double speed, ptpPercent;
        private double acceleration, orientationSpeed, orientationAcceleration;
        private string comment;

        /// <summary> RobotFrameType name of the frame (or HomeProgStart/HomeProgEnd for home moves) </summary>
        public string FrameType { get => frameType; set => frameType = value; }
        /// <summary> Joint (PTP) motion rather than linear (LIN) </summary>
        public bool IsPtp { get => isPtp; set => isPtp = value; }
        /// <summary> Position in mm and ZYX Euler angles in degrees (KUKA A/B/C = FANUC R/P/W) </summary>
        public double X { get => x; set => x = value; }
        public double Y { get => y; set => y = value; }
        public double Z { get => z; set => z = value; }
        public double A { get => a; set => a = value; }
        public double B { get => b; set => b = value; }
        public double C { get => c; set => c = value; }
        /// <summary> The same orientation as a quaternion (ABB) </summary>
        public double Q1 { get => q1; set => q1 = value; }
        public double Q2 { get => q2; set => q2 = value; }
        public double Q3 { get => q3; set => q3 = value; }
        public double Q4 { get => q4; set => q4 = value; }
        /// <summary> External axes 7 and 8, null when the robot has none </summary>
        public double? E1 { get => e1; set => e1 = value; }
        public double? E2 { get => e2; set => e2 = value; }
        /// <summary> Path speed in mm/s </summary>
        public double Speed { get => speed; set => speed = value; }
        /// <summary> Joint speed of a PTP motion: the same value read as percent of the axes' maximum (1..100) </summary>
        public double PtpPercent { get => ptpPercent; set => ptpPercent = value; }
        /// <summary> Path acceleration mm/s², orientation speed deg/s, orientation acceleration deg/s² (from the ply) </summary>
        public double Acceleration { get => acceleration; set => acceleration = value; }
        public double OrientationSpeed { get => orientationSpeed; set => orientationSpeed = value; }
        public double OrientationAcceleration { get => orientationAcceleration; set => orientationAcceleration = value; }
        /// <summary> Stop exactly at the target instead of approximating it </summary>
        public bool ExactStop { get => exactStop; set => exactStop = value; }
        /// <summary> Comment written before the motion (first motion of a pass, home), or null </summary>
        public string Comment { get => comment; set => comment = value; }
    }

    /// <summary> A plane as origin and unit axes, read from a Rhino Plane without naming its type </summary>
    internal struct Pose3
    {
        /// <summary>
        /// Copies of this struct share the axis arrays; the code here creates new arrays and never
        /// writes into shared ones.
        /// </summary>
        private double[] o, x, y, z;

        public double[] O { get => o; set => o = value; }
        public double[] X { get => x; set => x = value; }
        public double[] Y { get => y; set => y = value; }
        public double[] Z { get => z; set => z = value; }

        /// <summary>
        /// Each access returns new arrays.
        /// </summary>
        public static Pose3 WorldXY => new Pose3 { O = new double[3], X = new[] { 1d, 0, 0 }, Y = new[] { 0d, 1, 0 }, Z = new[] { 0d, 0, 1 } };

        /// <summary> Reads Plane.Origin and the axes as Plane.PointAt(1, 0, 0) - Origin … (points only: Point3d.X/Y/Z) </summary>
        public static Pose3 FromPlane(dynamic plane)
        {
            double[] origin = Read(plane.Origin);
            return new Pose3
            {
                O = origin,
                X = Axis(Read(plane.PointAt(1.0, 0.0, 0.0)), origin),
                Y = Axis(Read(plane.PointAt(0.0, 1.0, 0.0)), origin),
                Z = Axis(Read(plane.PointAt(0.0, 0.0, 1.0)), origin)
            };
        }

        /// <summary> The same plane moved by distance along its Z axis (Plane.PointAt(0, 0, distance)) </summary>
        public Pose3 AlongZ(double distance)
        {
            // The origin array is new, while the axis arrays are shared with this pose.
            return new Pose3 { O = new[] { O[0] + Z[0] * distance, O[1] + Z[1] * distance, O[2] + Z[2] * distance }, X = X, Y = Y, Z = Z };
        }

        /// <summary> Origin in the reference's coordinates and rotation matrix r[i, j] = reference axis i · own axis j </summary>
        public void RelativeTo(Pose3 reference, out double[] position, out double[,] r)
        {
            double[] d = { O[0] - reference.O[0], O[1] - reference.O[1], O[2] - reference.O[2] };
            double[][] refAxes = { reference.X, reference.Y, reference.Z };
            double[][] axes = { X, Y, Z };
            position = new double[3];
            r = new double[3, 3];
            for (int i = 0; i < 3; i++)
            {
                // Projecting onto the reference axes gives its coordinates only when those axes
                // are orthonormal, as Plane axes are.
                position[i] = Dot(refAxes[i], d);
                for (int j = 0; j < 3; j++)
                    r[i, j] = Dot(refAxes[i], axes[j]);
            }
        }

        private static double Dot(double[] u, double[] v)
        {
            return u[0] * v[0] + u[1] * v[1] + u[2] * v[2];
        }

        private static double[] Read(dynamic point)
        {
            return new[] { (double)point.X, (double)point.Y, (double)point.Z };
        }

        /// <summary> Unit vector from origin to point </summary>
        private static double[] Axis(double[] point, double[] origin)
        {
            double[] v = { point[0] - origin[0], point[1] - origin[1], point[2] - origin[2] };
            double length = Math.Sqrt(Dot(v, v));
            // A point at the origin gives a zero vector instead of dividing by zero.
            if (length > 0)
            {
                v[0] /= length; v[1] /= length; v[2] /= length;
            }
            return v;
        }
    }

    /// <summary> Number formatting shared by the writers </summary>
    internal static class Text
    {
        /// <summary> Invariant number with the given format, without "-0" </summary>
        public static string Num(double value, string format = "0.000")
        {
            string text = value.ToString(format, CultureInfo.InvariantCulture);
            // A value that rounds to zero drops its sign. For example, -0.0004 with "0.000" gives
            // "0.000", while "10.000" is kept because "1" remains after trimming.
            return text.TrimStart('-').Trim('0', '.').Length == 0 ? text.TrimStart('-') : text;
        }
    }
    #endregion
}
