/*
 * Models a six-axis robot arm in Rhino. It keeps a serialized default (zero-pose) set of frames,
 * axis meshes, joint points and wrist range breps, and a live copy that SetRobotRoot and
 * MoveJoints move. Inverse kinematics turns a target plane into eight joint solutions, four per
 * base side, rewritten in the chosen manufacturer's joint convention. Forward kinematics picks the
 * solution nearest the live joints and rebuilds the live meshes and flange frame from the
 * defaults. Each move then recomputes the tool frames from the flange frames through
 * SetZeroToolTCP. Robots are stored as a keyed Rhino archive dictionary or by binary
 * serialization, and every non-serialized live field is rebuilt from its default after loading.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Rhino;
using Rhino.Collections;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace TalveLix
{
    [Serializable]
    public partial class Robot
    {
        private string modelName;
        /// <summary>
        /// Manufacturer is compared lower-cased against "kuka", "fanuc" and "abb" to choose the
        /// kinematics routines; any other value, including an unknown name, takes the KUKA
        /// routines.
        /// </summary>
        private string manufacturer;

        /// <summary>
        /// Fields without NonSerialized are what binary serialization stores; each NonSerialized
        /// live field has a default counterpart it is rebuilt from after loading. defaultRobotRoot
        /// is the frame the stored geometry is drawn in, robotRoot is where SetRobotRoot has placed
        /// the robot.
        /// </summary>
        private Plane defaultRobotRoot;
        [NonSerialized] private Plane robotRoot;

        /// <summary>
        /// Flange frame at the zero pose. The zero copy follows SetRobotRoot, while the current
        /// copy also follows MoveJoints.
        /// </summary>
        private Plane defaultZeroFlangeTCP;
        [NonSerialized] private Plane zeroFlangeTCP;
        [NonSerialized] private Plane currentFlangeTCP;

        /// <summary>
        /// The tool frames are rebuilt from the matching flange frame and the six stored tool data
        /// values whenever SetZeroToolTCP runs.
        /// </summary>
        private Plane defaultZeroToolTCP;
        [NonSerialized] private Plane zeroToolTCP;
        [NonSerialized] private Plane currentToolTCP;

        /// <summary>
        /// Tool data: X, Y, Z offsets along the flange axes and A, B, C rotations in degrees about
        /// its Z, Y and X axes. These are kept so SetRobotRoot and MoveJoints can reapply the tool
        /// after moving the flange.
        /// </summary>
        [NonSerialized] private double toolDataX;
        [NonSerialized] private double toolDataY;
        [NonSerialized] private double toolDataZ;
        [NonSerialized] private double toolDataA;
        [NonSerialized] private double toolDataB;
        [NonSerialized] private double toolDataC;

        /// <summary>
        /// Live joint points used by the IK. SetRobotRoot moves them with the root, and the IK maps
        /// them back into the base frame before using them.
        /// </summary>
        [NonSerialized] private Point3d p1;
        [NonSerialized] private Point3d p2;
        [NonSerialized] private Point3d p3;

        /// <summary>
        /// Zero-pose joint points in the base frame. The IK takes link lengths from P1 to P2 and P2
        /// to P3, and the wrist-to-flange distance from the X difference of P4 and P3. SaveRobot
        /// places the A2 to A6 axis planes and the flange origin on them.
        /// </summary>
        private Point3d defaultp1;
        private Point3d defaultP2;
        private Point3d defaultP3;
        private Point3d defaultP4;

        [NonSerialized] private RhinoList<RobotPose> targetPositions;

        [NonSerialized] private RobotTool robotTool;

        [NonSerialized] private EnumClass.RobotState robotState;

        /// <summary>
        /// Wrist range breps: the default one is stored, the live one is moved by SetRobotRoot when
        /// it is not null.
        /// </summary>
        private Brep defaultWristOuterRangeFront;
        [NonSerialized] private Brep wristOuterRangeFront;

        private Brep defaultWristOuterRangeBack;
        [NonSerialized] private Brep wristOuterRangeBack;

        private Brep defaultPointInnerRangeFront;
        [NonSerialized] private Brep wristInnerRangeFront;

        private Brep defaultWristInnerRangeBack;
        [NonSerialized] private Brep wristInnerRangeBack;

        /// <summary>
        /// Default axes hold the zero-pose meshes, colours, axis planes and limits. MoveJoints
        /// always starts from duplicates of these, so live transforms never pile up on the stored
        /// geometry.
        /// </summary>
        private RobotAxis defaultRobotBase;
        private RobotAxis defaultA1;
        private RobotAxis defaultA2;
        private RobotAxis defaultA3;
        private RobotAxis defaultA4;
        private RobotAxis defaultA5;
        private RobotAxis defaultA6;

        /// <summary>
        /// Live axes whose meshes and planes are moved. Their CurrentPosition is what
        /// PickOptimumIKSolution measures solutions against.
        /// </summary>
        [NonSerialized] private RobotAxis robotBase;
        [NonSerialized] private RobotAxis a1;
        [NonSerialized] private RobotAxis a2;
        [NonSerialized] private RobotAxis a3;
        [NonSerialized] private RobotAxis a4;
        [NonSerialized] private RobotAxis a5;
        [NonSerialized] private RobotAxis a6;

        // flags
        [NonSerialized]private bool showRobot;
        [NonSerialized]private bool showRange;
        [NonSerialized] private bool showToolTCP;
        [NonSerialized] private bool showFlangeTCP;
        [NonSerialized] private bool showRobotRoot;
        [NonSerialized] private bool isFront;
        [NonSerialized] private bool isElbowUp;
        [NonSerialized] private bool isWristFlipped;
        /// <summary>
        /// Index of the IK solution last chosen by PickOptimumIKSolution; GetABBConfiguration
        /// reports it as cfx.
        /// </summary>
        [NonSerialized] private int iKSolutionNumber;

        /// <summary>
        /// The trace curve starts null and its point list empty; a binary-loaded robot gets a fresh
        /// point list.
        /// </summary>
        [NonSerialized] private Curve tcpTraceCurve;
        [NonSerialized] private RhinoList<Point3d> tcpTraceCurvePoints;

        /// <summary>
        /// Builds a robot on world XY with empty numbered axes. The order matters: SetRobotRoot
        /// below transforms the axes and the flange frame, so both must exist before it is called.
        /// </summary>
        public Robot()
        {
            DefaultRobotWorld = Plane.WorldXY;
            
            // RobotRoot starts equal to the default world, so the SetRobotRoot call below produces
            // an identity move.
            RobotRoot = DefaultRobotWorld;
            TargetPositions = new RhinoList<RobotPose>();


            // Axis numbers become part of the archive keys; for example, axis 3 reads
            // "HardLimitMin3". The base is axis 0.
            DefaultA1 = new RobotAxis(){AxisNumber = 1};
            DefaultA2 = new RobotAxis(){AxisNumber = 2};
            DefaultA3 = new RobotAxis(){AxisNumber = 3};
            DefaultA4 = new RobotAxis(){AxisNumber = 4};
            DefaultA5 = new RobotAxis(){AxisNumber = 5};
            DefaultA6 = new RobotAxis(){AxisNumber = 6};

            DefaultRobotBase = new RobotAxis(){AxisNumber = 0};

            RobotBase = new RobotAxis(){AxisNumber = 0};
            A1 = new RobotAxis(){AxisNumber = 1};
            A2 = new RobotAxis(){AxisNumber = 2};
            A3 = new RobotAxis(){AxisNumber = 3};
            A4 = new RobotAxis(){AxisNumber = 4};
            A5 = new RobotAxis(){AxisNumber = 5};
            A6 = new RobotAxis(){AxisNumber = 6};

            // DefaultP4 is still the origin here, so the flange frame sits at the world origin
            // turned 90 degrees about its Y axis, which points its Z along world X. Loading
            // replaces it.
            defaultZeroFlangeTCP = DefaultRobotWorld;
            defaultZeroFlangeTCP.Origin = DefaultP4;
            defaultZeroFlangeTCP.Rotate(RhinoMath.ToRadians(90), defaultZeroFlangeTCP.YAxis, defaultZeroFlangeTCP.Origin);
            ZeroFlangeTCP = defaultZeroFlangeTCP;
            CurrentFlangeTCP = ZeroFlangeTCP;

            // The tool frames start on the flange frame, which is what zero tool data gives.
            ZeroToolTCP = ZeroFlangeTCP;
            CurrentToolTCP = ZeroToolTCP;

            ShowRobot = false;
            ShowRobotRoot = false;
            ShowToolTCP = true;
            ShowFlangeTCP = false;

            // With Manufacturer still null, the null-conditional test is false, so the Fanuc
            // height correction and its workspace lookup are skipped. RobotTool is also still
            // null, so SetZeroToolTCP does not re-orient a tool.
            SetRobotRoot(0, 0, 0, 0, 0, 0, Plane.WorldXY);

            RobotState = EnumClass.RobotState.Normal;
            
            RobotTool = new RobotTool();

            tcpTraceCurve = null;
            tcpTraceCurvePoints = new RhinoList<Point3d>();
        }

        #region Get/Set

        public Plane RobotRoot
        {
            get => robotRoot;
            set => robotRoot = value;
        }

        public Plane ZeroFlangeTCP
        {
            get => zeroFlangeTCP;
            set => zeroFlangeTCP = value;
        }

        public Plane ZeroToolTCP
        {
            get => zeroToolTCP;
            set => zeroToolTCP = value;
        }

        public Plane CurrentFlangeTCP
        {
            get => currentFlangeTCP;
            set => currentFlangeTCP = value;
        }

        public Plane CurrentToolTCP
        {
            get => currentToolTCP;
            set => currentToolTCP = value;
        }

        public Point3d P1
        {
            get => p1;
            set => p1 = value;
        }

        public Point3d P2
        {
            get => p2;
            set => p2 = value;
        }

        public Point3d P3
        {
            get => p3;
            set => p3 = value;
        }

        /// <summary>
        /// P4 has no field of its own. It reads and writes the origin of the zero tool frame, so
        /// setting it moves that plane, and the next SetZeroToolTCP overwrites it.
        /// </summary>
        public Point3d P4
        {
            get => zeroToolTCP.Origin;
            set => zeroToolTCP.Origin = value;
        }

        public double ToolDataX
        {
            get => toolDataX;
            set => toolDataX = value;
        }

        public double ToolDataY
        {
            get => toolDataY;
            set => toolDataY = value;
        }

        public double ToolDataZ
        {
            get => toolDataZ;
            set => toolDataZ = value;
        }

        public double ToolDataA
        {
            get => toolDataA;
            set => toolDataA = value;
        }

        public double ToolDataB
        {
            get => toolDataB;
            set => toolDataB = value;
        }

        public double ToolDataC
        {
            get => toolDataC;
            set => toolDataC = value;
        }

        public RhinoList<RobotPose> TargetPositions
        {
            get => targetPositions;
            set => targetPositions = value;
        }

        public Point3d DefaultP1
        {
            get => defaultp1;
            set => defaultp1 = value;
        }

        public Point3d DefaultP2
        {
            get => defaultP2;
            set => defaultP2 = value;
        }

        public Point3d DefaultP3
        {
            get => defaultP3;
            set => defaultP3 = value;
        }

        public Point3d DefaultP4
        {
            get => defaultP4;
            set => defaultP4 = value;
        }

        /// <summary>
        /// DefaultRobotWorld is the accessor for defaultRobotRoot. MoveJoints maps from it to
        /// RobotRoot, and the IK maps targets from RobotRoot back into it.
        /// </summary>
        public Plane DefaultRobotWorld
        {
            get => defaultRobotRoot;
            set => defaultRobotRoot = value;
        }

        public Plane DefaultZeroFlangeTCP
        {
            get => defaultZeroFlangeTCP;
            set => defaultZeroFlangeTCP = value;
        }

        public Plane DefaultZeroToolTCP
        {
            get => defaultZeroToolTCP;
            set => defaultZeroToolTCP = value;
        }

        public string ModelName
        {
            get => modelName;
            set => modelName = value;
        }

        public string Manufacturer
        {
            get => manufacturer;
            set => manufacturer = value;
        }

        public bool ShowRobot
        {
            get => showRobot;
            set => showRobot = value;
        }

        public EnumClass.RobotState RobotState
        {
            get => robotState;
            set => robotState = value;
        }

        public Brep DefaultWristOuterRangeFront
        {
            get => defaultWristOuterRangeFront;
            set => defaultWristOuterRangeFront = value;
        }

        public Brep WristOuterRangeFront
        {
            get => wristOuterRangeFront;
            set => wristOuterRangeFront = value;
        }

        /// <summary>
        /// Backed by defaultPointInnerRangeFront; LoadRobot and the binary loader copy it into the
        /// live front inner range.
        /// </summary>
        public Brep DefaultWristInnerRangeFront
        {
            get => defaultPointInnerRangeFront;
            set => defaultPointInnerRangeFront = value;
        }

        public Brep WristInnerRangeFront
        {
            get => wristInnerRangeFront;
            set => wristInnerRangeFront = value;
        }

        public Brep DefaultWristOuterRangeBack
        {
            get => defaultWristOuterRangeBack;
            set => defaultWristOuterRangeBack = value;
        }

        public Brep WristOuterRangeBack
        {
            get => wristOuterRangeBack;
            set => wristOuterRangeBack = value;
        }

        public Brep DefaultWristInnerRangeBack
        {
            get => defaultWristInnerRangeBack;
            set => defaultWristInnerRangeBack = value;
        }

        public Brep WristInnerRangeBack
        {
            get => wristInnerRangeBack;
            set => wristInnerRangeBack = value;
        }

        public bool ShowRange
        {
            get => showRange;
            set => showRange = value;
        }

        public RobotTool RobotTool
        {
            get => robotTool;
            set => robotTool = value;
        }


        public RobotAxis DefaultRobotBase
        {
            get => defaultRobotBase;
            set => defaultRobotBase = value;
        }

        public RobotAxis DefaultA1
        {
            get => defaultA1;
            set => defaultA1 = value;
        }

        public RobotAxis DefaultA2
        {
            get => defaultA2;
            set => defaultA2 = value;
        }

        public RobotAxis DefaultA3
        {
            get => defaultA3;
            set => defaultA3 = value;
        }

        public RobotAxis DefaultA4
        {
            get => defaultA4;
            set => defaultA4 = value;
        }

        public RobotAxis DefaultA5
        {
            get => defaultA5;
            set => defaultA5 = value;
        }

        public RobotAxis DefaultA6
        {
            get => defaultA6;
            set => defaultA6 = value;
        }

        public RobotAxis RobotBase
        {
            get => robotBase;
            set => robotBase = value;
        }

        public RobotAxis A1
        {
            get => a1;
            set => a1 = value;
        }

        public RobotAxis A2
        {
            get => a2;
            set => a2 = value;
        }

        public RobotAxis A3
        {
            get => a3;
            set => a3 = value;
        }

        public RobotAxis A4
        {
            get => a4;
            set => a4 = value;
        }

        public RobotAxis A5
        {
            get => a5;
            set => a5 = value;
        }

        public RobotAxis A6
        {
            get => a6;
            set => a6 = value;
        }

        public bool ShowToolTCP
        {
            get => showToolTCP;
            set => showToolTCP = value;
        }

        public bool ShowFlangeTCP
        {
            get => showFlangeTCP;
            set => showFlangeTCP = value;
        }

        public bool ShowRobotRoot
        {
            get => showRobotRoot;
            set => showRobotRoot = value;
        }

        public bool IsFront
        {
            get => isFront;
            set => isFront = value;
        }

        public bool IsElbowUp
        {
            get => isElbowUp;
            set => isElbowUp = value;
        }

        public bool IsWristFlipped
        {
            get => isWristFlipped;
            set => isWristFlipped = value;
        }

        public int IKSolutionNumber
        {
            get => iKSolutionNumber;
            set => iKSolutionNumber = value;
        }

        public Curve TcpTraceCurve
        {
            get => tcpTraceCurve;
            set => tcpTraceCurve = value;
        }

        public RhinoList<Point3d> TcpTraceCurvePoints
        {
            get => tcpTraceCurvePoints;

            set => tcpTraceCurvePoints = value;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Places the robot base. It builds a frame from rootPlane by the A, B, C angles in degrees
        /// and the X, Y, Z offsets, then moves every live part by the plane-to-plane transform from
        /// the previous root to the new one. Because the move is relative, a second call with the
        /// same values leaves the robot where the first call put it. Example: rootPlane world XY, a
        /// = 90, x = 100 gives a root turned 90 degrees about Z at (0, 100, 0).
        /// </summary>
        public void SetRobotRoot(double x, double y, double z, double a, double b, double c, Plane rootPlane)
        {
            // For Fanuc with the root on the workspace construction plane, Z is lowered by the
            // height of P1. For example, z = 0 with DefaultP1.Z = 450 gives z = -450, so the base
            // origin ends up 450 below that plane. A null Manufacturer fails the test without
            // evaluating the workspace.
            if (Manufacturer?.ToLower() == "fanuc" && rootPlane == AddPath.Instance.WorkSpace.WorldAxis.CPlane.Plane)
            {
                z = z - DefaultP1.Z;
            }

            Plane originalWorld = RobotRoot;
            Plane newWorld = new Plane(rootPlane);
            // Each rotation uses the already turned axes: A about Z, then B about the new Y, then
            // C about the new X.
            newWorld.Rotate(RhinoMath.ToRadians(a), newWorld.ZAxis, newWorld.Origin);
            newWorld.Rotate(RhinoMath.ToRadians(b), newWorld.YAxis, newWorld.Origin);
            newWorld.Rotate(RhinoMath.ToRadians(c), newWorld.XAxis, newWorld.Origin);
            // The offsets are measured along the turned axes, not along rootPlane's axes.
            newWorld.Origin = newWorld.PointAt(x, y, z);
            RobotRoot = newWorld;
            // This is a relative transform from the old root, so parts already carried by the
            // previous root move only by the difference.
            Transform translatingRobot = Transform.PlaneToPlane(originalWorld, newWorld);

            RobotBase.TransformAxis(translatingRobot);
            A1.TransformAxis(translatingRobot);
            A2.TransformAxis(translatingRobot);
            A3.TransformAxis(translatingRobot);
            A4.TransformAxis(translatingRobot);
            A5.TransformAxis(translatingRobot);
            A6.TransformAxis(translatingRobot);

            // P4 is not moved here. It is the zero tool frame origin, which SetZeroToolTCP
            // rebuilds from the moved flange.
            p1.Transform(translatingRobot);
            p2.Transform(translatingRobot);
            p3.Transform(translatingRobot);
            
            zeroFlangeTCP.Transform(translatingRobot);
            currentFlangeTCP.Transform(translatingRobot);
            // This must follow the flange moves, because the tool frames are derived from the
            // flange frames.
            SetZeroToolTCP(toolDataX, toolDataY, toolDataZ, toolDataA, toolDataB, toolDataC);

            // Range breps are optional; those never loaded are null and are skipped.
            if (wristInnerRangeFront != null)
            {
                wristInnerRangeFront.Transform(translatingRobot);
            }

            if (wristInnerRangeBack != null)
            {
                wristInnerRangeBack.Transform(translatingRobot);
            }

            if (wristOuterRangeBack != null)
            {
                wristOuterRangeBack.Transform(translatingRobot);
            }

            if (wristOuterRangeFront != null)
            {
                wristOuterRangeFront.Transform(translatingRobot);
            }
        }

        /// <summary>
        /// Stores the tool data and rebuilds both tool frames from their flange frames. The
        /// rotations are A, B, C in degrees about the flange's Z, Y, X axes, and the origin is
        /// offset by X, Y, Z along the unrotated flange axes. Example: x = y = 0, z = 200, a = b =
        /// c = 0 puts the tool frame 200 along the flange Z with the flange's orientation.
        /// </summary>
        public void SetZeroToolTCP(double x, double y, double z, double a, double b, double c)
        {
            toolDataX = x;
            toolDataY = y;
            toolDataZ = z;
            toolDataA = a;
            toolDataB = b;
            toolDataC = c;

            // Starting each call from the flange frame keeps the result independent of earlier
            // tool data.
            zeroToolTCP = zeroFlangeTCP;

            Transform toolDataTransform = Transform.Identity;
            // The rotations use the flange axes as they were before transforming. The product
            // applies C about X first, then B about Y, then A about Z. This gives the same
            // orientation as A, B, C applied about successively turned axes, as SetRobotRoot does.
            toolDataTransform *= Transform.Rotation(RhinoMath.ToRadians(a), zeroToolTCP.ZAxis, zeroToolTCP.Origin);
            toolDataTransform *= Transform.Rotation(RhinoMath.ToRadians(b), zeroToolTCP.YAxis, zeroToolTCP.Origin);
            toolDataTransform *= Transform.Rotation(RhinoMath.ToRadians(c), zeroToolTCP.XAxis, zeroToolTCP.Origin);
            zeroToolTCP.Transform(toolDataTransform);
            // The offset uses zeroFlangeTCP, not the rotated tool frame, so A, B and C do not
            // change where the tool origin lands.
            zeroToolTCP.Origin = zeroFlangeTCP.PointAt(x, y, z);

            // The current tool frame repeats the same construction on the current flange frame,
            // which MoveJoints places.
            currentToolTCP = currentFlangeTCP;
            // apply the tool data to the current flange tcp
            toolDataTransform = Transform.Identity;
            toolDataTransform *= Transform.Rotation(RhinoMath.ToRadians(a), currentToolTCP.ZAxis, currentToolTCP.Origin);
            toolDataTransform *= Transform.Rotation(RhinoMath.ToRadians(b), currentToolTCP.YAxis, currentToolTCP.Origin);
            toolDataTransform *= Transform.Rotation(RhinoMath.ToRadians(c), currentToolTCP.XAxis, currentToolTCP.Origin);
            currentToolTCP.Transform(toolDataTransform);
            currentToolTCP.Origin = currentFlangeTCP.PointAt(x, y, z);

            //Re-orient the robot tool in case of tool data change
            if (RobotTool != null)
            {
                // Only a tool that has meshes is re-oriented on the robot.
                if (RobotTool.MeshCount > 0)
                {
                    RobotTool.OrientOnRobot(this);
                }
            }
        }

        /// <summary>
        /// Returns ParentLayupEmpty for a null or empty list and None otherwise; the items
        /// themselves are not inspected.
        /// </summary>
        public EnumClass.RobotSimulationError CheckLayupList(RhinoList<Layup> layupList)
        {
            if (layupList == null || layupList.Count == 0)
            {
                return EnumClass.RobotSimulationError.ParentLayupEmpty;
            }
            return EnumClass.RobotSimulationError.None;
        }

        /// <summary>
        /// Applies one IK solution of the pose to the live robot through the manufacturer's forward
        /// kinematics. robotMode receives the solution index used, or -1 together with
        /// ForwardKinematicsInvalidMode when the pose holds no complete solution. Manufacturer must
        /// be set, since ToLower is called on it directly.
        /// </summary>
        public EnumClass.RobotSimulationError DoForwardKinematics(RobotPose pose, out int robotMode)
        {
            EnumClass.RobotSimulationError fkErrors;
            string checkManufacturer = manufacturer.ToLower();

            switch (checkManufacturer)
            {
                case "kuka":
                    fkErrors = KUKA_FK(pose, out robotMode);
                    break;
                case "fanuc":
                    fkErrors = Fanuc_FK(pose, out robotMode);
                    break;
                case "abb":
                    fkErrors = ABB_FK(pose, out robotMode);
                    break;
                default:
                    fkErrors = KUKA_FK(pose, out robotMode);
                    break;
            }

            // A reported collision recolours the workspace's shared A4 and tool display materials;
            // the kinematics error that is returned is unchanged.
            if (CheckForSelfCollision())
            {
                AddPath.Instance.WorkSpace.DisplayProperties.A4Material.Diffuse = Color.PaleVioletRed;
                AddPath.Instance.WorkSpace.DisplayProperties.ToolDisplayMaterial.Diffuse = AddPath.Instance.WorkSpace
                    .DisplayProperties.CollidedToolColor;
            }

            return fkErrors;
        }

        public bool CheckForSelfCollision()
        {
            return false;
        }

        /// <summary>
        /// Returns the solver's result. True means at least one base side reaches the target and
        /// pose.A1 to A6 hold eight solutions each. False means neither side reaches it and the
        /// lists hold eight copies of the live joints.
        /// </summary>
        public bool DoInverseKinematics(Plane targetPlane, RobotPose pose)
        {
            string checkManufacturer = manufacturer.ToLower();

            switch (checkManufacturer)
            {
                case "kuka":
                    return KUKA_IK(targetPlane, pose);
                case "fanuc":
                    return Fanuc_IK(targetPlane, pose);
                case "abb":
                    return ABB_IK(targetPlane, pose);
                default:
                    return KUKA_IK(targetPlane, pose);
            }
        }

        #region Inverse Kinematics

        /// <summary>
        /// Solves the arm geometrically. The wrist centre p5 lies d2 along the reworked target Z,
        /// and A1 points the arm at p5 or away from it. The elbow lies where a sphere of upper-arm
        /// length around the shoulder meets a sphere of forearm length around the wrist, cut by the
        /// vertical arm plane, which gives two elbows. Each elbow gets a normal and a flipped
        /// wrist. That makes 2 × 2 × 2 = 8 solutions in degrees: indices 0 to 3 use the first A1,
        /// indices 4 to 7 the opposite one.
        /// </summary>
        private bool KUKA_IK(Plane targetPlane, RobotPose pose)
        {
            double pi = Math.PI;

            // Link geometry comes from the zero pose, so it does not change when the root moves.
            // Example: DefaultP3 = (1000, 0, 1500) and DefaultP4 = (1215, 0, 1500) give d2 = 215.
            double d2 = DefaultP4.X - DefaultP3.X; // Distance from J4 axis to J6 flange
            double SW = DefaultP1.DistanceTo(DefaultP2);
            double EL = DefaultP2.DistanceTo(DefaultP3);
            // elz is the forearm's tilt in the zero pose. For example, P2 to P3 rising 35 over
            // 1000 in X gives about 0.035 rad. It is subtracted from the elbow bend below.
            double elz = Math.Atan2(DefaultP3.Z - DefaultP2.Z, DefaultP3.X - DefaultP2.X);

            // Maps from the placed root back to the default world, so the target is solved as if
            // the robot stood at its default base.
            Transform rootTransform = Transform.PlaneToPlane(RobotRoot, DefaultRobotWorld);
            Plane tcpPlane = new Plane(targetPlane.Origin, targetPlane.XAxis, targetPlane.YAxis);

            // The tool data is undone on a copy of the target: turns about the copy's successively
            // turned X, Y and Z axes, with an extra 180 degrees in the B turn, then an offset with
            // Y negated.
            tcpPlane.Rotate(RhinoMath.ToRadians(-ToolDataC), tcpPlane.XAxis, tcpPlane.Origin);
            tcpPlane.Rotate(RhinoMath.ToRadians(180 - ToolDataB), tcpPlane.YAxis, tcpPlane.Origin);
            tcpPlane.Rotate(RhinoMath.ToRadians(ToolDataA), tcpPlane.ZAxis, tcpPlane.Origin);
            tcpPlane.Origin = tcpPlane.PointAt(ToolDataX, -ToolDataY, ToolDataZ);

            tcpPlane.Transform(rootTransform);

            Plane rootPlane = RobotRoot;
            Point3d p1 = P1;
            Point3d p2 = P2;
            Point3d p3 = P3;
            Point3d p4 = P4;

            // The live joint points were carried along by SetRobotRoot, so mapping them from the
            // root to world XY puts them back in the base frame.
            Transform world = Transform.PlaneToPlane(rootPlane, Plane.WorldXY);
            p1.Transform(world);
            p2.Transform(world);
            p3.Transform(world);
            p4.Transform(world);

            // The wrist centre is d2 along the Z axis of the reworked target frame.
            Point3d p5 = new Point3d(tcpPlane.PointAt(0, 0, d2));

            //set up lists to store inverse results
            RhinoList<double> result_a1 = new RhinoList<double>();
            RhinoList<double> result_a2 = new RhinoList<double>();
            RhinoList<double> result_a3 = new RhinoList<double>();
            RhinoList<double> result_a4 = new RhinoList<double>();
            RhinoList<double> result_a5 = new RhinoList<double>();
            RhinoList<double> result_a6 = new RhinoList<double>();

            // locate possible J1 angles by finding where the axis intersects the XY plane
            double j1Radians = -1 * Math.Atan2(p5.Y, p5.X);
            // -Atan2 lies in [-π, π). With p5 at (0, 1000, z), A1 is -π/2, that is -90 degrees,
            // and it is stored four times for the front solutions.
            if (j1Radians > Math.PI) { j1Radians = j1Radians - (2 * Math.PI); }
            for (int i = 0; i < 4; i++) result_a1.Add(j1Radians);

            // add or subtract pi for two added possible solutions
            j1Radians = j1Radians + Math.PI;
            // The opposite side turns A1 by π and wraps it into range. -π/2 becomes π/2, while π/2
            // would become 3π/2 and wrap to -π/2.
            if (j1Radians > Math.PI) { j1Radians = j1Radians - (2 * Math.PI); }
            for (int i = 0; i < 4; i++) result_a1.Add(1 * j1Radians);

            //find intersecting circles at each J1 axis angles
            bool FrontIK = false; 
            //setting to false by default in case no solutions are found, robotPoses will be set to current position
            bool BackIK = false; 
            // One pass per A1 value; result_a1[0] and result_a1[4] hold the two sides. Each pass
            // appends four entries to A2 to A6 in this order: elbow ip1 with normal wrist, ip1
            // flipped, ip2 normal, ip2 flipped.
            for (int i = 0; i < 2; i++)
            {
                // determine j1 angle either from positive or negative
                j1Radians = result_a1[i * 4];

                //Transform points to local J1 plane
                Transform j1Rotation = Transform.Rotation(-1 * j1Radians, Point3d.Origin);
                // Rotating by -A1 about the world Z axis through the origin turns the shoulder
                // point into the vertical plane through the wrist. For example, A1 = -90 degrees
                // carries (400, 0, 700) to (0, 400, 700).
                Point3d j2a = new Point3d(p1);
                Point3d j2b = new Point3d(p2);
                Point3d j2c = new Point3d(p3);

                j2a.Transform(j1Rotation);
                j2b.Transform(j1Rotation);
                j2c.Transform(j1Rotation);

                //Create IK plane from J2 axis (Z), J2C3 axis (X), and Y
                Vector3d directionX = new Vector3d(1, 0, 0);
                directionX.Transform(j1Rotation);

                // The J2 plane is vertical. Its X runs horizontally toward the wrist side and its
                // Y is world Z, so plane coordinates (u, v) are reach and height measured from the
                // shoulder.
                Plane j2Plane = new Plane(j2a, directionX, Vector3d.ZAxis);
                // Candidate elbows lie SW from the shoulder and EL from the wrist; together they
                // form the circle where the two spheres meet.
                Sphere sph0 = new Sphere(j2a, SW);
                Sphere sph1 = new Sphere(p5, EL); ;
                Circle c0 = new Circle();

                double t = 0;
                double t2 = 0;

                // A circle of zero diameter counts as no intersection. The wrist is then out of
                // reach on this side, and that side's four solutions are later set to NaN.
                Intersection.SphereSphere(sph0, sph1, out c0);
                //check if the spheres actually intersect enabling the IK to exist
                if (i == 0 && c0.Diameter > 0)
                {
                    FrontIK = true;
                }
                else if (i == 1 && c0.Diameter > 0)
                {
                    BackIK = true;
                }

                //find point on the j2Plane that is intersecting the circle
                Intersection.PlaneCircle(j2Plane, c0, out t, out t2);

                // The two points where the circle crosses the arm plane are the two elbow
                // positions of this side.
                Point3d ip1 = c0.PointAt(t);
                Point3d ip2 = c0.PointAt(t2);

                // use both intersections as possible targets
                for (int j = 0; j < 2; j++)
                {
                    Point3d target;
                    if (j == 0) { target = ip1; }
                    else { target = ip2; }

                    //find intersection parameter by projecting it onto the j2Plane
                    double u, v;
                    // u, v are the elbow's coordinates and u2, v2 the wrist's coordinates in the
                    // J2 plane.
                    j2Plane.ClosestParameter(target, out u, out v);
                    double u2, v2;
                    j2Plane.ClosestParameter(p5, out u2, out v2);

                    //calculate first j2 and j3 joint angles
                    double u2j2Angle = Math.Atan2(v, u); // angle of j2 to plane 
                    // u2j2Angle is the upper arm's elevation and c3Angle the elbow bend relative
                    // to the tilted zero forearm. Example: elbow straight above the shoulder (u =
                    // 0, v = SW), wrist level with the elbow, elz = 0. Then u2j2Angle = π/2 and
                    // c3Angle = π - π/2 + 0 = π/2, giving A2 = -90 and A3 = -π/2 + π = 90 degrees.
                    double c3Angle = Math.PI - u2j2Angle + Math.Atan2((v2 - v), (u2 - u)) - elz;

                    // derive negated A2 result possibilities from legalized J2 angle
                    for (int k = 0; k < 2; k++)
                    {
                        // Added twice so A2 and A3 line up with the two wrist variants appended
                        // below. A3 is wrapped into [-π, π).
                        result_a2.Add(-u2j2Angle);
                        double convertedAngle = -c3Angle + pi;
                        //normalize the j3 start axis and add it to the A3 list
                        while (convertedAngle >= pi) { convertedAngle = convertedAngle - (2 * pi); }
                        while (convertedAngle < -pi) { convertedAngle = convertedAngle + (2 * pi); }

                        result_a3.Add(convertedAngle);
                    }


                    for (int k = 0; k < 2; k++)
                    {
                        Vector3d ip1ip2 = new Vector3d(p5 - target);
                        ip1ip2.Rotate(-elz, j2Plane.ZAxis);
                        Vector3d j2j3 = new Vector3d(target - j2a);

                        //create j3 plane in place and derive yaw (1 solution added for shoulder mode)
                        Plane j3Plane = j2Plane;
                        // The J3 plane is the J2 plane turned about its horizontal normal by the
                        // arm angles. j3Yaw stands at the wrist centre with its X along that
                        // normal, and the angle of the target origin in it gives the wrist yaw.
                        j3Plane.Rotate(u2j2Angle + c3Angle, j3Plane.ZAxis);
                        Plane j3Yaw = new Plane(p5, j3Plane.ZAxis, -1 * j3Plane.YAxis);

                        j3Yaw.ClosestParameter(tcpPlane.Origin, out u, out v);
                        double angleJ3Yaw = Math.Atan2(v, u);

                        // offset the J3 yaw angle 180 degrees if Shoulder flip mode is enabled
                        if (k == 1)
                        {
                            // The flipped wrist adds π and wraps back; for example, 2 rad becomes
                            // 2 + π - 2π ≈ -1.14 rad.
                            angleJ3Yaw = angleJ3Yaw + Math.PI;

                            if (angleJ3Yaw > Math.PI)
                            {
                                angleJ3Yaw = angleJ3Yaw - (2 * Math.PI);
                            }
                        }

                        // derive alma-angle start plane by normalizing it to the flip mode start axis
                        double angleJ3Pitch = angleJ3Yaw + (pi / 2);
                        // A4 is the yaw shifted by a quarter turn, and the two loops leave it in
                        // (-π, π]. For example, yaw = π/2 gives π, the first loop turns that into
                        // -π, and the second lifts it back to π.
                        while (angleJ3Pitch >= pi) { angleJ3Pitch = angleJ3Pitch - (2 * pi); }
                        while (angleJ3Pitch <= -pi) { angleJ3Pitch = angleJ3Pitch + (2 * pi); }
                        result_a4.Add(angleJ3Pitch);

                        //Derive alpha angle of the A5 joint, which depends on the up and down state of the elbow position
                        Plane j3Roll = new Plane(j3Yaw);
                        // Turning j3Yaw by the yaw and rebuilding it at the wrist with X = -Z and
                        // Y = X gives the plane in which the angle of the target origin is A5.
                        j3Roll.Rotate(angleJ3Yaw, j3Yaw.ZAxis);
                        j3Roll = new Plane(p5, -j3Roll.ZAxis, j3Roll.XAxis);

                        j3Roll.ClosestParameter(tcpPlane.Origin, out u, out v);
                        double angleJ3Roll = Math.Atan2(v, u);
                        result_a5.Add(angleJ3Roll);

                        // derive roll angle start plane and project it once more
                        Plane j3Camber = new Plane(j3Roll);
                        // The same step with the roll gives the plane for A6. A6 is measured from
                        // the point one unit along the target frame's X axis, which fixes the spin
                        // about the flange.
                        j3Camber.Rotate(angleJ3Roll, j3Roll.ZAxis);
                        j3Camber = new Plane(p5, -j3Camber.YAxis, j3Camber.ZAxis);

                        j3Camber.ClosestParameter(tcpPlane.PointAt(1, 0), out u, out v);
                        double angleJ3Camber = Math.Atan2(v, u);
                        result_a6.Add(angleJ3Camber);
                    }
                }
            }
            //if no solutions exist, set target as unreachable and return
            if (!FrontIK && !BackIK)
            {
                // When neither side is reachable, pose A1 to A6 get eight copies of the live
                // joints, so each list still has eight entries for PickOptimumIKSolution to index.
                // E1 and E2 get eight copies of the workspace's seventh and eighth axes appended.
                pose.A1.Clear();
                pose.A2.Clear();
                pose.A3.Clear();
                pose.A4.Clear();
                pose.A5.Clear();
                pose.A6.Clear();
                for (int i = 0; i < 8; i++)
                {
                    pose.A1.Add(A1.CurrentPosition);
                    pose.A2.Add(A2.CurrentPosition);
                    pose.A3.Add(A3.CurrentPosition);
                    pose.A4.Add(A4.CurrentPosition);
                    pose.A5.Add(A5.CurrentPosition);
                    pose.A6.Add(A6.CurrentPosition);
                    pose.E1.Add(AddPath.Instance.WorkSpace.Axis7.CurrentPosition);
                    pose.E2.Add(AddPath.Instance.WorkSpace.Axis8.CurrentPosition);
                }
                return false;
            }

            //configs 1-4 Front, configs 5-8 back
            for (int i = 0; i < 8; i++)
            {
                // Each list holds exactly eight entries here: two sides times two elbows times two
                // wrist variants for A2 to A6, and four copies of each A1 value.
                result_a1[i] = result_a1[i] * 180 / pi;
                result_a2[i] = result_a2[i] * 180 / pi;
                result_a3[i] = result_a3[i] * 180 / pi;
                result_a4[i] = result_a4[i] * 180 / pi;
                result_a5[i] = result_a5[i] * 180 / pi;
                result_a6[i] = result_a6[i] * 180 / pi;
            }

            // solutions of a side without an intersection are not valid
            InvalidateSide(FrontIK, BackIK, result_a1, result_a2, result_a3, result_a4, result_a5, result_a6);

            // The result lists replace the pose's lists rather than being copied into them.
            pose.A1 = result_a1;
            pose.A2 = result_a2;
            pose.A3 = result_a3;
            pose.A4 = result_a4;
            pose.A5 = result_a5;
            pose.A6 = result_a6;

            // The pose's configurations are set to every RobotPoseConfig value in declaration
            // order.
            RhinoList<EnumClass.RobotPoseConfig> tmp = new RhinoList<EnumClass.RobotPoseConfig>();
            tmp.AddRange(Enum.GetValues(typeof(EnumClass.RobotPoseConfig)).Cast<EnumClass.RobotPoseConfig>());
            pose.Config = tmp;

            return true;
        }

        /// <summary>
        /// Runs the same geometric solution as KUKA_IK, then converts it in degrees into ABB's
        /// joint convention and reorders the solutions within each side.
        /// </summary>
        private bool ABB_IK(Plane targetPlane, RobotPose pose)
        {
            double pi = Math.PI;

            double d2 = DefaultP4.X - DefaultP3.X; // Distance from J4 axis to J6 flange
            double SW = DefaultP1.DistanceTo(DefaultP2);
            double EL = DefaultP2.DistanceTo(DefaultP3);
            double elz = Math.Atan2(DefaultP3.Z - DefaultP2.Z, DefaultP3.X - DefaultP2.X);

            Transform rootTransform = Transform.PlaneToPlane(RobotRoot, DefaultRobotWorld);
            Plane tcpPlane = new Plane(targetPlane.Origin, targetPlane.XAxis, targetPlane.YAxis);

            tcpPlane.Rotate(RhinoMath.ToRadians(-ToolDataC), tcpPlane.XAxis, tcpPlane.Origin);
            tcpPlane.Rotate(RhinoMath.ToRadians(180 - ToolDataB), tcpPlane.YAxis, tcpPlane.Origin);
            tcpPlane.Rotate(RhinoMath.ToRadians(ToolDataA), tcpPlane.ZAxis, tcpPlane.Origin);
            tcpPlane.Origin = tcpPlane.PointAt(ToolDataX, -ToolDataY, ToolDataZ);

            tcpPlane.Transform(rootTransform);

            Plane rootPlane = RobotRoot;
            Point3d p1 = P1;
            Point3d p2 = P2;
            Point3d p3 = P3;
            Point3d p4 = P4;

            Transform world = Transform.PlaneToPlane(rootPlane, Plane.WorldXY);
            p1.Transform(world);
            p2.Transform(world);
            p3.Transform(world);
            p4.Transform(world);

            Point3d p5 = new Point3d(tcpPlane.PointAt(0, 0, d2));

            //set up lists to store inverse results
            RhinoList<double> result_a1 = new RhinoList<double>();
            RhinoList<double> result_a2 = new RhinoList<double>();
            RhinoList<double> result_a3 = new RhinoList<double>();
            RhinoList<double> result_a4 = new RhinoList<double>();
            RhinoList<double> result_a5 = new RhinoList<double>();
            RhinoList<double> result_a6 = new RhinoList<double>();

            // locate possible J1 angles by finding where the axis intersects the XY plane
            double j1Radians = -1 * Math.Atan2(p5.Y, p5.X);
            if (j1Radians > Math.PI) { j1Radians = j1Radians - (2 * Math.PI); }
            for (int i = 0; i < 4; i++) result_a1.Add(j1Radians);

            // add or subtract pi for two added possible solutions
            j1Radians = j1Radians + Math.PI;
            if (j1Radians > Math.PI) { j1Radians = j1Radians - (2 * Math.PI); }
            for (int i = 0; i < 4; i++) result_a1.Add(1 * j1Radians);

            //find intersecting circles at each J1 axis angles
            bool FrontIK = false; 
            //setting to false by default in case no solutions are found, robotPoses will be set to current position
            bool BackIK = false; 
            for (int i = 0; i < 2; i++)
            {
                // determine j1 angle either from positive or negative
                j1Radians = result_a1[i * 4];

                //Transform points to local J1 plane
                Transform j1Rotation = Transform.Rotation(-1 * j1Radians, Point3d.Origin);
                Point3d j2a = new Point3d(p1);
                Point3d j2b = new Point3d(p2);
                Point3d j2c = new Point3d(p3);

                j2a.Transform(j1Rotation);
                j2b.Transform(j1Rotation);
                j2c.Transform(j1Rotation);

                //Create IK plane from J2 axis (Z), J2C3 axis (X), and Y
                Vector3d directionX = new Vector3d(1, 0, 0);
                directionX.Transform(j1Rotation);

                Plane j2Plane = new Plane(j2a, directionX, Vector3d.ZAxis);
                Sphere sph0 = new Sphere(j2a, SW);
                Sphere sph1 = new Sphere(p5, EL); ;
                Circle c0 = new Circle();

                double t = 0;
                double t2 = 0;

                Intersection.SphereSphere(sph0, sph1, out c0);
                //check if the spheres actually intersect enabling the IK to exist
                if (i == 0 && c0.Diameter > 0)
                {
                    FrontIK = true;
                }
                else if (i == 1 && c0.Diameter > 0)
                {
                    BackIK = true;
                }

                //find point on the j2Plane that is intersecting the circle
                Intersection.PlaneCircle(j2Plane, c0, out t, out t2);

                Point3d ip1 = c0.PointAt(t);
                Point3d ip2 = c0.PointAt(t2);

                // use both intersections as possible targets
                for (int j = 0; j < 2; j++)
                {
                    Point3d target;
                    if (j == 0) { target = ip1; }
                    else { target = ip2; }

                    //find intersection parameter by projecting it onto the j2Plane
                    double u, v;
                    j2Plane.ClosestParameter(target, out u, out v);
                    double u2, v2;
                    j2Plane.ClosestParameter(p5, out u2, out v2);

                    //calculate first j2 and j3 joint angles
                    double u2j2Angle = Math.Atan2(v, u); // angle of j2 to plane 
                    double c3Angle = Math.PI - u2j2Angle + Math.Atan2((v2 - v), (u2 - u)) - elz;

                    // derive negated A2 result possibilities from legalized J2 angle
                    for (int k = 0; k < 2; k++)
                    {
                        result_a2.Add(-u2j2Angle);
                        double convertedAngle = -c3Angle + pi;
                        //normalize the j3 start axis and add it to the A3 list
                        while (convertedAngle >= pi) { convertedAngle = convertedAngle - (2 * pi); }
                        while (convertedAngle < -pi) { convertedAngle = convertedAngle + (2 * pi); }

                        result_a3.Add(convertedAngle);
                    }


                    for (int k = 0; k < 2; k++)
                    {
                        Vector3d ip1ip2 = new Vector3d(p5 - target);
                        ip1ip2.Rotate(-elz, j2Plane.ZAxis);
                        Vector3d j2j3 = new Vector3d(target - j2a);

                        //create j3 plane in place and derive yaw (1 solution added for shoulder mode)
                        Plane j3Plane = j2Plane;
                        j3Plane.Rotate(u2j2Angle + c3Angle, j3Plane.ZAxis);
                        Plane j3Yaw = new Plane(p5, j3Plane.ZAxis, -1 * j3Plane.YAxis);

                        j3Yaw.ClosestParameter(tcpPlane.Origin, out u, out v);
                        double angleJ3Yaw = Math.Atan2(v, u);

                        // offset the J3 yaw angle 180 degrees if Shoulder flip mode is enabled
                        if (k == 1)
                        {
                            angleJ3Yaw = angleJ3Yaw + Math.PI;

                            if (angleJ3Yaw > Math.PI)
                            {
                                angleJ3Yaw = angleJ3Yaw - (2 * Math.PI);
                            }
                        }

                        // derive alma-angle start plane by normalizing it to the flip mode start axis
                        double angleJ3Pitch = angleJ3Yaw + (pi / 2);
                        while (angleJ3Pitch >= pi) { angleJ3Pitch = angleJ3Pitch - (2 * pi); }
                        while (angleJ3Pitch <= -pi) { angleJ3Pitch = angleJ3Pitch + (2 * pi); }
                        result_a4.Add(angleJ3Pitch);

                        //Derive alpha angle of the A5 joint, which depends on the up and down state of the elbow position
                        Plane j3Roll = new Plane(j3Yaw);
                        j3Roll.Rotate(angleJ3Yaw, j3Yaw.ZAxis);
                        j3Roll = new Plane(p5, -j3Roll.ZAxis, j3Roll.XAxis);

                        j3Roll.ClosestParameter(tcpPlane.Origin, out u, out v);
                        double angleJ3Roll = Math.Atan2(v, u);
                        result_a5.Add(angleJ3Roll);

                        // derive roll angle start plane and project it once more
                        Plane j3Camber = new Plane(j3Roll);
                        j3Camber.Rotate(angleJ3Roll, j3Roll.ZAxis);
                        j3Camber = new Plane(p5, -j3Camber.YAxis, j3Camber.ZAxis);

                        j3Camber.ClosestParameter(tcpPlane.PointAt(1, 0), out u, out v);
                        double angleJ3Camber = Math.Atan2(v, u);
                        result_a6.Add(angleJ3Camber);
                    }
                }
            }
            //if no solutions exist, set target as unreachable and return
            if (!FrontIK && !BackIK)
            {
                pose.A1.Clear();
                pose.A2.Clear();
                pose.A3.Clear();
                pose.A4.Clear();
                pose.A5.Clear();
                pose.A6.Clear();
                for (int i = 0; i < 8; i++)
                {
                    pose.A1.Add(A1.CurrentPosition);
                    pose.A2.Add(A2.CurrentPosition);
                    pose.A3.Add(A3.CurrentPosition);
                    pose.A4.Add(A4.CurrentPosition);
                    pose.A5.Add(A5.CurrentPosition);
                    pose.A6.Add(A6.CurrentPosition);
                    pose.E1.Add(AddPath.Instance.WorkSpace.Axis7.CurrentPosition);
                    pose.E2.Add(AddPath.Instance.WorkSpace.Axis8.CurrentPosition);
                }
                return false;
            }

            //configs 1-4 Front, configs 5-8 back
            for (int i = 0; i < 8; i++)
            {
                // The conversion to degrees comes first, because the ABB offsets below are in
                // degrees.
                result_a1[i] = result_a1[i] * 180 / pi;
                result_a2[i] = result_a2[i] * 180 / pi;
                result_a3[i] = result_a3[i] * 180 / pi;
                result_a4[i] = result_a4[i] * 180 / pi;
                result_a5[i] = result_a5[i] * 180 / pi;
                result_a6[i] = result_a6[i] * 180 / pi;
            }

            for (int i = 0; i < 8; i++)
            {
                // KUKA to ABB: A1, A4 and A6 change sign, A2 gains 90 and A3 loses 90. Example:
                // KUKA A2 = -90, A3 = 90 becomes ABB A2 = 0, A3 = 0.
                result_a1[i] = -result_a1[i];
                result_a2[i] = result_a2[i] + 90;
                result_a3[i] = result_a3[i] - 90;
                result_a4[i] = -result_a4[i];
                result_a5[i] = result_a5[i];
                result_a6[i] = -result_a6[i];
            }

            // Swaps solution 0 with 2 and 1 with 3, then 4 with 6 and 5 with 7. The two elbow
            // solutions of each side change places, each keeps its wrist variant, and no solution
            // leaves its side.
            double d = result_a1[0];
            result_a1[0] = result_a1[2];
            result_a1[2] = d;
            d = result_a2[0];
            result_a2[0] = result_a2[2];
            result_a2[2] = d;
            d = result_a3[0];
            result_a3[0] = result_a3[2];
            result_a3[2] = d;
            d = result_a4[0];
            result_a4[0] = result_a4[2];
            result_a4[2] = d;
            d = result_a5[0];
            result_a5[0] = result_a5[2];
            result_a5[2] = d;
            d = result_a6[0];
            result_a6[0] = result_a6[2];
            result_a6[2] = d;

            d = result_a1[1];
            result_a1[1] = result_a1[3];
            result_a1[3] = d;
            d = result_a2[1];
            result_a2[1] = result_a2[3];
            result_a2[3] = d;
            d = result_a3[1];
            result_a3[1] = result_a3[3];
            result_a3[3] = d;
            d = result_a4[1];
            result_a4[1] = result_a4[3];
            result_a4[3] = d;
            d = result_a5[1];
            result_a5[1] = result_a5[3];
            result_a5[3] = d;
            d = result_a6[1];
            result_a6[1] = result_a6[3];
            result_a6[3] = d;

            d = result_a1[4];
            result_a1[4] = result_a1[6];
            result_a1[6] = d;
            d = result_a2[4];
            result_a2[4] = result_a2[6];
            result_a2[6] = d;
            d = result_a3[4];
            result_a3[4] = result_a3[6];
            result_a3[6] = d;
            d = result_a4[4];
            result_a4[4] = result_a4[6];
            result_a4[6] = d;
            d = result_a5[4];
            result_a5[4] = result_a5[6];
            result_a5[6] = d;
            d = result_a6[4];
            result_a6[4] = result_a6[6];
            result_a6[6] = d;

            d = result_a1[5];
            result_a1[5] = result_a1[7];
            result_a1[7] = d;
            d = result_a2[5];
            result_a2[5] = result_a2[7];
            result_a2[7] = d;
            d = result_a3[5];
            result_a3[5] = result_a3[7];
            result_a3[7] = d;
            d = result_a4[5];
            result_a4[5] = result_a4[7];
            result_a4[7] = d;
            d = result_a5[5];
            result_a5[5] = result_a5[7];
            result_a5[7] = d;
            d = result_a6[5];
            result_a6[5] = result_a6[7];
            result_a6[7] = d;

            // solutions of a side without an intersection are not valid
            InvalidateSide(FrontIK, BackIK, result_a1, result_a2, result_a3, result_a4, result_a5, result_a6);

            // InvalidateSide still hits the right sides, because the swaps stay within indices 0
            // to 3 and 4 to 7. pose.Config is left as it was.
            pose.A1 = result_a1;
            pose.A2 = result_a2;
            pose.A3 = result_a3;
            pose.A4 = result_a4;
            pose.A5 = result_a5;
            pose.A6 = result_a6;

            return true;
        }

        /// <summary>
        /// Runs the same geometric solution as KUKA_IK, then converts it in degrees into Fanuc's
        /// joint convention, which Fanuc_FK maps back.
        /// </summary>
        private bool Fanuc_IK(Plane targetPlane, RobotPose pose)
        {
            double pi = Math.PI;

            double d2 = DefaultP4.X - DefaultP3.X; // Distance from J4 axis to J6 flange
            double SW = DefaultP1.DistanceTo(DefaultP2);
            double EL = DefaultP2.DistanceTo(DefaultP3);
            double elz = Math.Atan2(DefaultP3.Z - DefaultP2.Z, DefaultP3.X - DefaultP2.X);

            Transform rootTransform = Transform.PlaneToPlane(RobotRoot, DefaultRobotWorld);
            Plane tcpPlane = new Plane(targetPlane.Origin, targetPlane.XAxis, targetPlane.YAxis);

            tcpPlane.Rotate(RhinoMath.ToRadians(-ToolDataC), tcpPlane.XAxis, tcpPlane.Origin);
            tcpPlane.Rotate(RhinoMath.ToRadians(180 - ToolDataB), tcpPlane.YAxis, tcpPlane.Origin);
            tcpPlane.Rotate(RhinoMath.ToRadians(ToolDataA), tcpPlane.ZAxis, tcpPlane.Origin);
            tcpPlane.Origin = tcpPlane.PointAt(ToolDataX, -ToolDataY, ToolDataZ);

            tcpPlane.Transform(rootTransform);

            Plane rootPlane = RobotRoot;
            Point3d p1 = P1;
            Point3d p2 = P2;
            Point3d p3 = P3;
            Point3d p4 = P4;

            Transform world = Transform.PlaneToPlane(rootPlane, Plane.WorldXY);
            p1.Transform(world);
            p2.Transform(world);
            p3.Transform(world);
            p4.Transform(world);

            Point3d p5 = new Point3d(tcpPlane.PointAt(0, 0, d2));

            //set up lists to store inverse results
            RhinoList<double> result_a1 = new RhinoList<double>();
            RhinoList<double> result_a2 = new RhinoList<double>();
            RhinoList<double> result_a3 = new RhinoList<double>();
            RhinoList<double> result_a4 = new RhinoList<double>();
            RhinoList<double> result_a5 = new RhinoList<double>();
            RhinoList<double> result_a6 = new RhinoList<double>();

            // locate possible J1 angles by finding where the axis intersects the XY plane
            double j1Radians = -1 * Math.Atan2(p5.Y, p5.X);
            if (j1Radians > Math.PI) { j1Radians = j1Radians - (2 * Math.PI); }
            for (int i = 0; i < 4; i++) result_a1.Add(j1Radians);

            // add or subtract pi for two added possible solutions
            j1Radians = j1Radians + Math.PI;
            if (j1Radians > Math.PI) { j1Radians = j1Radians - (2 * Math.PI); }
            for (int i = 0; i < 4; i++) result_a1.Add(1 * j1Radians);

            //find intersecting circles at each J1 axis angles
            bool FrontIK = false; 
            //setting to false by default in case no solutions are found, robotPoses will be set to current position
            bool BackIK = false; 
            for (int i = 0; i < 2; i++)
            {
                // determine j1 angle either from positive or negative
                j1Radians = result_a1[i * 4];

                //Transform points to local J1 plane
                Transform j1Rotation = Transform.Rotation(-1 * j1Radians, Point3d.Origin);
                Point3d j2a = new Point3d(p1);
                Point3d j2b = new Point3d(p2);
                Point3d j2c = new Point3d(p3);

                j2a.Transform(j1Rotation);
                j2b.Transform(j1Rotation);
                j2c.Transform(j1Rotation);

                //Create IK plane from J2 axis (Z), J2C3 axis (X), and Y
                Vector3d directionX = new Vector3d(1, 0, 0);
                directionX.Transform(j1Rotation);

                Plane j2Plane = new Plane(j2a, directionX, Vector3d.ZAxis);
                Sphere sph0 = new Sphere(j2a, SW);
                Sphere sph1 = new Sphere(p5, EL); ;
                Circle c0 = new Circle();

                double t = 0;
                double t2 = 0;

                Intersection.SphereSphere(sph0, sph1, out c0);
                //check if the spheres actually intersect enabling the IK to exist
                if (i == 0 && c0.Diameter > 0)
                {
                    FrontIK = true;
                }
                else if (i == 1 && c0.Diameter > 0)
                {
                    BackIK = true;
                }

                //find point on the j2Plane that is intersecting the circle
                Intersection.PlaneCircle(j2Plane, c0, out t, out t2);

                Point3d ip1 = c0.PointAt(t);
                Point3d ip2 = c0.PointAt(t2);

                // use both intersections as possible targets
                for (int j = 0; j < 2; j++)
                {
                    Point3d target;
                    if (j == 0) { target = ip1; }
                    else { target = ip2; }

                    //find intersection parameter by projecting it onto the j2Plane
                    double u, v;
                    j2Plane.ClosestParameter(target, out u, out v);
                    double u2, v2;
                    j2Plane.ClosestParameter(p5, out u2, out v2);

                    //calculate first j2 and j3 joint angles
                    double u2j2Angle = Math.Atan2(v, u); // angle of j2 to plane 
                    double c3Angle = Math.PI - u2j2Angle + Math.Atan2((v2 - v), (u2 - u)) - elz;

                    // derive negated A2 result possibilities from legalized J2 angle
                    for (int k = 0; k < 2; k++)
                    {
                        result_a2.Add(-u2j2Angle);
                        double convertedAngle = -c3Angle + pi;
                        //normalize the j3 start axis and add it to the A3 list
                        while (convertedAngle >= pi) { convertedAngle = convertedAngle - (2 * pi); }
                        while (convertedAngle < -pi) { convertedAngle = convertedAngle + (2 * pi); }

                        result_a3.Add(convertedAngle);
                    }


                    for (int k = 0; k < 2; k++)
                    {
                        Vector3d ip1ip2 = new Vector3d(p5 - target);
                        ip1ip2.Rotate(-elz, j2Plane.ZAxis);
                        Vector3d j2j3 = new Vector3d(target - j2a);

                        //create j3 plane in place and derive yaw (1 solution added for shoulder mode)
                        Plane j3Plane = j2Plane;
                        j3Plane.Rotate(u2j2Angle + c3Angle, j3Plane.ZAxis);
                        Plane j3Yaw = new Plane(p5, j3Plane.ZAxis, -1 * j3Plane.YAxis);

                        j3Yaw.ClosestParameter(tcpPlane.Origin, out u, out v);
                        double angleJ3Yaw = Math.Atan2(v, u);

                        // offset the J3 yaw angle 180 degrees if Shoulder flip mode is enabled
                        if (k == 1)
                        {
                            angleJ3Yaw = angleJ3Yaw + Math.PI;

                            if (angleJ3Yaw > Math.PI)
                            {
                                angleJ3Yaw = angleJ3Yaw - (2 * Math.PI);
                            }
                        }

                        // derive alma-angle start plane by normalizing it to the flip mode start axis
                        double angleJ3Pitch = angleJ3Yaw + (pi / 2);
                        while (angleJ3Pitch >= pi) { angleJ3Pitch = angleJ3Pitch - (2 * pi); }
                        while (angleJ3Pitch <= -pi) { angleJ3Pitch = angleJ3Pitch + (2 * pi); }
                        result_a4.Add(angleJ3Pitch);

                        //Derive alpha angle of the A5 joint, which depends on the up and down state of the elbow position
                        Plane j3Roll = new Plane(j3Yaw);
                        j3Roll.Rotate(angleJ3Yaw, j3Yaw.ZAxis);
                        j3Roll = new Plane(p5, -j3Roll.ZAxis, j3Roll.XAxis);

                        j3Roll.ClosestParameter(tcpPlane.Origin, out u, out v);
                        double angleJ3Roll = Math.Atan2(v, u);
                        result_a5.Add(angleJ3Roll);

                        // derive roll angle start plane and project it once more
                        Plane j3Camber = new Plane(j3Roll);
                        j3Camber.Rotate(angleJ3Roll, j3Roll.ZAxis);
                        j3Camber = new Plane(p5, -j3Camber.YAxis, j3Camber.ZAxis);

                        j3Camber.ClosestParameter(tcpPlane.PointAt(1, 0), out u, out v);
                        double angleJ3Camber = Math.Atan2(v, u);
                        result_a6.Add(angleJ3Camber);
                    }
                }
            }
            //if no solutions exist, set target as unreachable and return
            if (!FrontIK && !BackIK)
            {
                pose.A1.Clear();
                pose.A2.Clear();
                pose.A3.Clear();
                pose.A4.Clear();
                pose.A5.Clear();
                pose.A6.Clear();
                for (int i = 0; i < 8; i++)
                {
                    pose.A1.Add(A1.CurrentPosition);
                    pose.A2.Add(A2.CurrentPosition);
                    pose.A3.Add(A3.CurrentPosition);
                    pose.A4.Add(A4.CurrentPosition);
                    pose.A5.Add(A5.CurrentPosition);
                    pose.A6.Add(A6.CurrentPosition);
                    pose.E1.Add(AddPath.Instance.WorkSpace.Axis7.CurrentPosition);
                    pose.E2.Add(AddPath.Instance.WorkSpace.Axis8.CurrentPosition);
                }
                return false;
            }

            //configs 1-4 Front, configs 5-8 back
            for (int i = 0; i < 8; i++)
            {
                // The conversion to degrees comes first, because the Fanuc offsets below are in
                // degrees.
                result_a1[i] = result_a1[i] * 180 / pi;
                result_a2[i] = result_a2[i] * 180 / pi;
                result_a3[i] = result_a3[i] * 180 / pi;
                result_a4[i] = result_a4[i] * 180 / pi;
                result_a5[i] = result_a5[i] * 180 / pi;
                result_a6[i] = result_a6[i] * 180 / pi;
            }

            for (int i = 0; i < 8; i++)
            {
                // KUKA to Fanuc: A1 and A5 change sign, A2 gains 90, A3 subtracts the new A2, and
                // A6 is shifted by 180. Example: KUKA A2 = -90, A3 = 45 gives A2 = 0 and A3 = -(45
                // - 90) - 0 = 45.
                result_a1[i] = -result_a1[i];
                result_a2[i] = result_a2[i] + 90;
                result_a3[i] = -(result_a3[i] - 90) - result_a2[i];
                result_a4[i] = result_a4[i];
                result_a5[i] = -result_a5[i];
                result_a6[i] = result_a6[i] - 180;

                // A shifted value below -180 is wrapped by a full turn; for example, A6 = -30
                // gives -210 and then 150.
                if (result_a6[i] < -180)
                {
                    result_a6[i] = 360 + result_a6[i];
                }
                if (result_a6[i] > 180)
                {
                    result_a6[i] = 360 - result_a6[i];
                }
            }

            // solutions of a side without an intersection are not valid
            InvalidateSide(FrontIK, BackIK, result_a1, result_a2, result_a3, result_a4, result_a5, result_a6);

            // pose.Config is left as it was.
            pose.A1 = result_a1;
            pose.A2 = result_a2;
            pose.A3 = result_a3;
            pose.A4 = result_a4;
            pose.A5 = result_a5;
            pose.A6 = result_a6;

            return true;
        }

        /// <summary>
        /// Sets the joint values of the solutions of a side that can't reach the target (configs 1-4 front, 5-8 back) to NaN
        /// </summary>
        private static void InvalidateSide(bool frontIK, bool backIK, params RhinoList<double>[] results)
        {
            // Every list passed must hold at least eight entries. NaN solutions lose every
            // distance comparison in PickOptimumIKSolution.
            for (int i = 0; i < 8; i++)
            {
                if (i < 4 ? !frontIK : !backIK)
                {
                    foreach (RhinoList<double> result in results)
                    {
                        result[i] = double.NaN;
                    }
                }
            }
        }

        #endregion

        #region Forward Kinematics

        /// <summary>
        /// Converts the chosen KUKA solution into the rotations MoveJoints applies: A1, A4 and A6
        /// change sign, A2 gains 90 and A3 loses 90. This is the same mapping ABB_IK applies, so a
        /// KUKA pose and its ABB equivalent turn the meshes alike. Example: KUKA A2 = -90 and A3 =
        /// 90 rotate A2 and A3 by 0.
        /// </summary>
        private EnumClass.RobotSimulationError KUKA_FK(RobotPose pose, out int robotMode)
        {
            robotMode = PickForwardKinematicsMode(pose);
            if (robotMode < 0)
            {
                return EnumClass.RobotSimulationError.ForwardKinematicsInvalidMode;
            }

            int i = robotMode;
            return MoveJoints(pose, i, -pose.A1[i], pose.A2[i] + 90, pose.A3[i] - 90, -pose.A4[i], pose.A5[i], -pose.A6[i]);
        }

        /// <summary>
        /// ABB values go to MoveJoints unchanged, since ABB_IK has already converted them.
        /// </summary>
        private EnumClass.RobotSimulationError ABB_FK(RobotPose pose, out int robotMode)
        {
            robotMode = PickForwardKinematicsMode(pose);
            if (robotMode < 0)
            {
                return EnumClass.RobotSimulationError.ForwardKinematicsInvalidMode;
            }

            int i = robotMode;
            return MoveJoints(pose, i, pose.A1[i], pose.A2[i], pose.A3[i], pose.A4[i], pose.A5[i], pose.A6[i]);
        }

        private EnumClass.RobotSimulationError Fanuc_FK(RobotPose pose, out int robotMode)
        {
            robotMode = PickForwardKinematicsMode(pose);
            if (robotMode < 0)
            {
                return EnumClass.RobotSimulationError.ForwardKinematicsInvalidMode;
            }

            // J3 is measured from the horizontal, the 180° of J6 is in the flange of a Fanuc definition
            int i = robotMode;
            // Reverses Fanuc_IK's mapping. Fanuc A2 = 0 with A3 = 45 gives an A3 rotation of -45,
            // the same as KUKA_FK gives for KUKA A2 = -90, A3 = 45.
            return MoveJoints(pose, i, pose.A1[i], pose.A2[i], -pose.A3[i] - pose.A2[i], -pose.A4[i], -pose.A5[i], -pose.A6[i]);
        }

        /// <summary>
        /// Index of the solution of the pose nearest to the current joint positions, -1 when the pose holds no complete solution
        /// </summary>
        private int PickForwardKinematicsMode(RobotPose pose)
        {
            // PickOptimumIKSolution reads A2 to A6 at every index of A1, so each must be at least
            // as long as A1. An empty A1 would leave no solution to apply.
            RhinoList<double>[] joints = { pose.A2, pose.A3, pose.A4, pose.A5, pose.A6 };
            if (pose.A1.Count == 0 || joints.Any(j => j.Count < pose.A1.Count))
            {
                return -1;
            }

            return PickOptimumIKSolution(pose);
        }

        /// <summary>
        /// Sets the joint positions of solution <paramref name="mode"/> of the pose, moves the joint meshes from the default
        /// geometry by the rotations about the A1 to A6 axis planes and updates the flange and tool TCP
        /// </summary>
        /// <param name="pose">Robot pose holding the joint values</param>
        /// <param name="mode">Solution index in the pose</param>
        /// <param name="rotations">Rotations in degrees about the Z axes of the default A1 to A6 axis planes</param>
        private EnumClass.RobotSimulationError MoveJoints(RobotPose pose, int mode, params double[] rotations)
        {
            // Array positions pair each default axis, live axis and joint list by axis number, and
            // rotations[i] belongs to the same axis.
            RobotAxis[] defaultAxes = { DefaultA1, DefaultA2, DefaultA3, DefaultA4, DefaultA5, DefaultA6 };
            RobotAxis[] axes = { A1, A2, A3, A4, A5, A6 };
            RhinoList<double>[] joints = { pose.A1, pose.A2, pose.A3, pose.A4, pose.A5, pose.A6 };

            // Checked before any live axis changes, so a missing mesh leaves the robot as it was.
            if (defaultAxes.Any(a => a.JointMeshes.Count == 0 || a.JointMeshes.Contains(null)))
            {
                return EnumClass.RobotSimulationError.NullJointMesh;
            }

            // After axis i the transform is root move × R1 × … × Ri. A point of axis i is
            // therefore turned by Ri first, then by each earlier axis, all about the zero-pose
            // axis planes, and finally carried to the root. Each link thus follows every joint
            // before it.
            Transform jointTransform = Transform.PlaneToPlane(DefaultRobotWorld, RobotRoot);
            for (int i = 0; i < axes.Length; i++)
            {
                Plane axisPlane = defaultAxes[i].AxisPlane;
                jointTransform *= Transform.Rotation(RhinoMath.ToRadians(rotations[i]), axisPlane.ZAxis, axisPlane.Origin);

                axes[i].CurrentPosition = joints[i][mode];
                // The live axis is reset to its default plane and fresh mesh duplicates before
                // TransformAxis, so repeated calls do not accumulate rotations.
                axes[i].AxisPlane = axisPlane;
                axes[i].JointMeshes = new RhinoList<Mesh>(defaultAxes[i].JointMeshes.Select(m => m.DuplicateMesh()));
                axes[i].TransformAxis(jointTransform);
            }

            // The flange frame goes through the full chain through A6, and the tool frames are
            // then rebuilt from it with the stored tool data.
            Plane flangeTCP = DefaultZeroFlangeTCP;
            flangeTCP.Transform(jointTransform);
            CurrentFlangeTCP = flangeTCP;
            SetZeroToolTCP(toolDataX, toolDataY, toolDataZ, toolDataA, toolDataB, toolDataC);

            return EnumClass.RobotSimulationError.None;
        }

        #endregion

        public string GetFanucConfiguration()
        {
            return "";
        }

        /// <summary>
        /// Builds ABB configuration text from the live joints. cf1, cf4 and cf6 are the
        /// quarter-turn indices of A1, A4 and A6, and cfx is the last chosen solution index.
        /// Example: A1 = 100, A4 = 0, A6 = -45 and solution 2 give cf1: 1, cf4: 0, cf6: -1, cfx: 2,
        /// separated by tabs.
        /// </summary>
        public string GetABBConfiguration()
        {
            int[] config = new int[4];
            config[0] = iKSolutionNumber;
            config[1] = GetAngleQuadrant(A1.CurrentPosition);
            config[2] = GetAngleQuadrant(A4.CurrentPosition);
            config[3] = GetAngleQuadrant(A6.CurrentPosition);

            return string.Format("cf1: {0},\tcf4: {1},\tcf6: {2},\tcfx: {3}", config[1], config[2], config[3], config[0]);
        }

        // quarter turn index of an axis angle as used by the controller configuration data
        private static int GetAngleQuadrant(double angle)
        {
            // Boundaries fall into the quarter nearer zero: 90 gives 0, 180 gives 1, -90 gives -1,
            // -180 gives -2. Values beyond ±360 and NaN match no range and give 0.
            if (angle >= 0 && angle <= 90) return 0;
            if (angle > 90 && angle <= 180) return 1;
            if (angle > 180 && angle <= 270) return 2;
            if (angle > 270 && angle <= 360) return 3;
            if (angle >= -90 && angle < 0) return -1;
            if (angle >= -180 && angle < -90) return -2;
            if (angle >= -270 && angle < -180) return -3;
            if (angle >= -360 && angle < -270) return -4;
            return 0;
        }

        /// <summary>
        /// Derives KUKA status and turn bits from the live joints and publishes their text to the
        /// view model.
        /// </summary>
        public void GetKUKAConfiguration(out bool[] status, out bool[] turn)
        {
            status = new bool[5];
            turn = new bool[6];

            Plane a1Plane = A1.AxisPlane;
            Point3d wristPoint;
            // Status bit 0 is set when the origin of A4's axis plane lies on the negative X side
            // of A1's axis plane.
            a1Plane.RemapToPlaneSpace(A4.AxisPlane.Origin, out wristPoint);

            status[0] = wristPoint.X < 0;
            status[1] = A3.CurrentPosition >= 0;
            status[2] = A5.CurrentPosition >= 0;
            // Bits 3 and 4 are always cleared.
            status[3] = false;
            status[4] = false;

            // Turn bit i is set for a negative angle of axis i + 1; zero counts as positive.
            turn[0] = A1.CurrentPosition < 0;
            turn[1] = A2.CurrentPosition < 0;
            turn[2] = A3.CurrentPosition < 0;
            turn[3] = A4.CurrentPosition < 0;
            turn[4] = A5.CurrentPosition < 0;
            turn[5] = A6.CurrentPosition < 0;

            string poseConfig = StatusTurnToString(status, turn);
            AddPath.Instance.AddPathViewModel.PoseConfig = poseConfig;
        }

        /// <summary>
        /// Writes the bits highest index first after "S" and after "T", joined by a tab. Example:
        /// status {true, false, true, false, false} with all turns false gives S00101, a tab, then
        /// T000000.
        /// </summary>
        public string StatusTurnToString(bool[] status, bool[] turn)
        {
            string result = "S";
            for (int i = status.Length - 1; i >= 0; i--)
            {
                result += status[i] ? "1" : "0";
            }

            result += "\tT";
            for (int i = turn.Length - 1; i >= 0; i--)
            {
                result += turn[i] ? "1" : "0";
            }

            return result;
        }

        /// <summary>
        /// Produces one line per solution in the pose, each joint rounded to two decimals, with the
        /// doubled braces printed as literal braces, such as 0: {A1 12.35}  {A2 -90}. A2 to A6 must
        /// be at least as long as A1, and NaN solutions print as NaN.
        /// </summary>
        public RhinoList<string> GetRobotConfiguration(RobotPose pose)
        {
            RhinoList<string> configurations = new RhinoList<string>();
            for (int i = 0; i < pose.A1.Count; i++)
            {
                string configuration = string.Format("{0}: {{A1 {1}}}  {{A2 {2}}}  {{A3 {3}}}  {{A4 {4}}}  {{A5 {5}}}  {{A6 {6}}}",
                    i,
                    Math.Round(pose.A1[i], 2),
                    Math.Round(pose.A2[i], 2),
                    Math.Round(pose.A3[i], 2),
                    Math.Round(pose.A4[i], 2),
                    Math.Round(pose.A5[i], 2),
                    Math.Round(pose.A6[i], 2));
                configurations.Add(configuration);
            }
            return configurations;
        }

        /// <summary>
        /// Picks the solution with the smallest Euclidean distance in degrees from the live joints.
        /// Strict less-than keeps the first on ties. NaN distances never win, so invalidated
        /// solutions are passed over; if all are NaN or A1 is empty the result is 0. Example: live
        /// joints all 0, solution 0 with A1 = 10, solution 1 with A2 = 5 give distances 10 and 5,
        /// so 1 is picked.
        /// </summary>
        public int PickOptimumIKSolution(RobotPose pose)
        {
            int bestSolution = 0;
            double currentA1 = A1.CurrentPosition;
            double currentA2 = A2.CurrentPosition;
            double currentA3 = A3.CurrentPosition;
            double currentA4 = A4.CurrentPosition;
            double currentA5 = A5.CurrentPosition;
            double currentA6 = A6.CurrentPosition;
            double bestDistance = double.PositiveInfinity;

            for (int i = 0; i < pose.A1.Count; i++)
            {
                double distance = Math.Sqrt(
                    Math.Pow(pose.A1[i] - currentA1, 2) +
                    Math.Pow(pose.A2[i] - currentA2, 2) +
                    Math.Pow(pose.A3[i] - currentA3, 2) +
                    Math.Pow(pose.A4[i] - currentA4, 2) +
                    Math.Pow(pose.A5[i] - currentA5, 2) +
                    Math.Pow(pose.A6[i] - currentA6, 2));

                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    bestSolution = i;
                }
            }

            // Stored for GetABBConfiguration's cfx.
            iKSolutionNumber = bestSolution;
            return bestSolution;
        }

        /// <summary>
        /// Reads a robot from a keyed archive dictionary into a fresh Robot. Every key is optional,
        /// and a missing one keeps the constructor's value. On an exception a message is shown, and
        /// rb keeps whatever was read up to that point.
        /// </summary>
        public static void LoadRobot(string path, out Robot rb)
        {
            rb = null;
            try
            {
                rb = new Robot();
                BinaryArchiveFile archive = new BinaryArchiveFile(path, BinaryArchiveMode.Read);
                archive.Open();
                ArchivableDictionary dictionary = archive.Reader.ReadDictionary();

                if (dictionary.ContainsKey("ModelName"))
                {
                    rb.ModelName = (string)dictionary["ModelName"];
                }

                if (dictionary.ContainsKey("Manufacturer"))
                {
                    rb.Manufacturer = (string)dictionary["Manufacturer"];
                }

                // The root is reset to the default world, because the loaded geometry is drawn in
                // that frame.
                if (dictionary.ContainsKey("DefaultRobotWorld"))
                {
                    rb.DefaultRobotWorld = (Plane)dictionary["DefaultRobotWorld"];
                    rb.RobotRoot = rb.DefaultRobotWorld;
                }

                if (dictionary.ContainsKey("DefaultZeroFlangeTCP"))
                {
                    rb.DefaultZeroFlangeTCP = (Plane)dictionary["DefaultZeroFlangeTCP"];
                }

                // Axis meshes are read for the base, number 0, and the arm axes 1 to 6.
                ReadAxisMeshes(dictionary, rb.DefaultRobotBase, rb.RobotBase);
                ReadAxisMeshes(dictionary, rb.DefaultA1, rb.A1);
                ReadAxisMeshes(dictionary, rb.DefaultA2, rb.A2);
                ReadAxisMeshes(dictionary, rb.DefaultA3, rb.A3);
                ReadAxisMeshes(dictionary, rb.DefaultA4, rb.A4);
                ReadAxisMeshes(dictionary, rb.DefaultA5, rb.A5);
                ReadAxisMeshes(dictionary, rb.DefaultA6, rb.A6);

                if (dictionary.ContainsKey("DefaultWristOuterRangeFront"))
                {
                    rb.DefaultWristOuterRangeFront = (Brep)dictionary["DefaultWristOuterRangeFront"];
                    rb.WristOuterRangeFront = rb.DefaultWristOuterRangeFront;
                }

                if (dictionary.ContainsKey("DefaultWristInnerRangeFront"))
                {
                    rb.DefaultWristInnerRangeFront = (Brep)dictionary["DefaultWristInnerRangeFront"];
                    rb.WristInnerRangeFront = rb.DefaultWristInnerRangeFront;
                }

                if (dictionary.ContainsKey("DefaultWristInnerRangeBack"))
                {
                    rb.DefaultWristInnerRangeBack = (Brep)dictionary["DefaultWristInnerRangeBack"];
                    rb.WristInnerRangeBack = rb.DefaultWristInnerRangeBack;
                }

                if (dictionary.ContainsKey("DefaultWristOuterRangeBack"))
                {
                    rb.DefaultWristOuterRangeBack = (Brep)dictionary["DefaultWristOuterRangeBack"];
                    rb.WristOuterRangeBack = rb.DefaultWristOuterRangeBack;
                }

                // Each live point starts equal to its default; assigning P4 sets the zero tool
                // frame origin.
                if (dictionary.ContainsKey("DefaultP1"))
                {
                    rb.DefaultP1 = (Point3d)dictionary["DefaultP1"];
                    rb.P1 = rb.DefaultP1;
                }

                if (dictionary.ContainsKey("DefaultP2"))
                {
                    rb.DefaultP2 = (Point3d)dictionary["DefaultP2"];
                    rb.P2 = rb.DefaultP2;
                }

                if (dictionary.ContainsKey("DefaultP3"))
                {
                    rb.DefaultP3 = (Point3d)dictionary["DefaultP3"];
                    rb.P3 = rb.DefaultP3;
                }

                if (dictionary.ContainsKey("DefaultP4"))
                {
                    rb.DefaultP4 = (Point3d)dictionary["DefaultP4"];
                    rb.P4 = rb.DefaultP4;
                }

                RobotAxis[] defaultAxes = { rb.DefaultA1, rb.DefaultA2, rb.DefaultA3, rb.DefaultA4, rb.DefaultA5, rb.DefaultA6 };
                RobotAxis[] axes = { rb.A1, rb.A2, rb.A3, rb.A4, rb.A5, rb.A6 };

                for (int i = 0; i < axes.Length; i++)
                {
                    // Per-axis keys join the name and the axis number, such as "CurrentPosition4".
                    // The default and the live axis receive the same value.
                    string key = "CurrentPosition" + defaultAxes[i].AxisNumber.ToString();
                    if (dictionary.ContainsKey(key))
                    {
                        defaultAxes[i].CurrentPosition = (double)dictionary[key];
                        axes[i].CurrentPosition = defaultAxes[i].CurrentPosition;
                    }
                }

                for (int i = 0; i < axes.Length; i++)
                {
                    string key = "HardLimitMin" + defaultAxes[i].AxisNumber.ToString();
                    if (dictionary.ContainsKey(key))
                    {
                        defaultAxes[i].HardLimitMin = (double)dictionary[key];
                        axes[i].HardLimitMin = defaultAxes[i].HardLimitMin;
                    }
                }

                for (int i = 0; i < axes.Length; i++)
                {
                    string key = "HardLimitMax" + defaultAxes[i].AxisNumber.ToString();
                    if (dictionary.ContainsKey(key))
                    {
                        defaultAxes[i].HardLimitMax = (double)dictionary[key];
                        axes[i].HardLimitMax = defaultAxes[i].HardLimitMax;
                    }
                }

                for (int i = 0; i < axes.Length; i++)
                {
                    string key = "SoftLimitMin" + defaultAxes[i].AxisNumber.ToString();
                    if (dictionary.ContainsKey(key))
                    {
                        defaultAxes[i].SoftLimitMin = (double)dictionary[key];
                        axes[i].SoftLimitMin = defaultAxes[i].SoftLimitMin;
                    }
                }

                for (int i = 0; i < axes.Length; i++)
                {
                    string key = "SoftLimitMax" + defaultAxes[i].AxisNumber.ToString();
                    if (dictionary.ContainsKey(key))
                    {
                        defaultAxes[i].SoftLimitMax = (double)dictionary[key];
                        axes[i].SoftLimitMax = defaultAxes[i].SoftLimitMax;
                    }
                }

                for (int i = 0; i < axes.Length; i++)
                {
                    string key = "AxisPlane" + defaultAxes[i].AxisNumber.ToString();
                    if (dictionary.ContainsKey(key))
                    {
                        defaultAxes[i].AxisPlane = (Plane)dictionary[key];
                        axes[i].AxisPlane = defaultAxes[i].AxisPlane;
                    }
                }

                // The live flange frames are taken from the loaded default flange frame.
                rb.ZeroFlangeTCP = rb.DefaultZeroFlangeTCP;
                rb.CurrentFlangeTCP = rb.ZeroFlangeTCP;
                archive.Dispose();
            }
            catch (Exception ex)
            {
                AddPath.ShowMessage(ex.ToString(), "Runtime exception while loading robot");
            }
        }

        /// <summary>
        /// Fills a default axis from keys such as "MeshCount2", "JointMeshes20" and "MeshColor20".
        /// A missing mesh or colour key is skipped, so later entries move down one place. The live
        /// axis gets mesh duplicates and its own colour list, so moving it leaves the default
        /// geometry alone; only the live axis generates materials.
        /// </summary>
        private static void ReadAxisMeshes(ArchivableDictionary dictionary, RobotAxis defaultAxis, RobotAxis axis)
        {
            string axisKey = defaultAxis.AxisNumber.ToString();

            if (dictionary.ContainsKey("MeshCount" + axisKey))
            {
                defaultAxis.MeshCount = (int)dictionary["MeshCount" + axisKey];
            }

            RhinoList<Mesh> meshes = new RhinoList<Mesh>();
            RhinoList<Color> colors = new RhinoList<Color>();
            for (int i = 0; i < defaultAxis.MeshCount; i++)
            {
                string meshKey = "JointMeshes" + axisKey + i.ToString();
                if (dictionary.ContainsKey(meshKey))
                {
                    meshes.Add((Mesh)dictionary[meshKey]);
                }

                string colorKey = "MeshColor" + axisKey + i.ToString();
                if (dictionary.ContainsKey(colorKey))
                {
                    colors.Add((Color)dictionary[colorKey]);
                }
            }

            defaultAxis.JointMeshes = meshes;
            axis.JointMeshes = new RhinoList<Mesh>(meshes.Select(m => m?.DuplicateMesh()));
            defaultAxis.MeshColor = colors;
            axis.MeshColor = new RhinoList<Color>(colors);
            axis.GenerateMeshMaterials();
        }

        /// <summary>
        /// Writes the robot as the keyed dictionary LoadRobot reads back. Along the way it
        /// recomputes the default flange frame and default axis planes on the passed robot itself.
        /// Exceptions are not caught here.
        /// </summary>
        public static void SaveRobot(string path, ref Robot newRobot)
        {
            BinaryArchiveFile archive = new BinaryArchiveFile(path, BinaryArchiveMode.Write);
            archive.Open();
            ArchivableDictionary dictionary = new ArchivableDictionary();

            dictionary.Set("ModelName", newRobot.ModelName);
            dictionary.Set("Manufacturer", newRobot.Manufacturer);

            // Meshes are written for the base and the six axes, each under its own axis number.
            WriteAxisMeshes(dictionary, newRobot.DefaultRobotBase);
            WriteAxisMeshes(dictionary, newRobot.DefaultA1);
            WriteAxisMeshes(dictionary, newRobot.DefaultA2);
            WriteAxisMeshes(dictionary, newRobot.DefaultA3);
            WriteAxisMeshes(dictionary, newRobot.DefaultA4);
            WriteAxisMeshes(dictionary, newRobot.DefaultA5);
            WriteAxisMeshes(dictionary, newRobot.DefaultA6);

            dictionary.Set("DefaultP1", newRobot.DefaultP1);
            dictionary.Set("DefaultP2", newRobot.DefaultP2);
            dictionary.Set("DefaultP3", newRobot.DefaultP3);
            dictionary.Set("DefaultP4", newRobot.DefaultP4);

            RobotAxis[] defaultAxes = { newRobot.DefaultA1, newRobot.DefaultA2, newRobot.DefaultA3, newRobot.DefaultA4, newRobot.DefaultA5, newRobot.DefaultA6 };

            foreach (RobotAxis axis in defaultAxes)
            {
                dictionary.Set("CurrentPosition" + axis.AxisNumber.ToString(), axis.CurrentPosition);
            }

            dictionary.Set("DefaultWristOuterRangeFront", newRobot.DefaultWristOuterRangeFront);
            dictionary.Set("DefaultWristInnerRangeFront", newRobot.DefaultWristInnerRangeFront);
            dictionary.Set("DefaultWristOuterRangeBack", newRobot.DefaultWristOuterRangeBack);
            dictionary.Set("DefaultWristInnerRangeBack", newRobot.DefaultWristInnerRangeBack);

            dictionary.Set("DefaultRobotWorld", newRobot.DefaultRobotWorld);

            // The flange frame is the default world moved to P4 and turned 90 degrees about its Y
            // axis, the same construction the constructor uses.
            Plane flangePlane = newRobot.DefaultRobotWorld;
            flangePlane.Origin = newRobot.DefaultP4;
            flangePlane.Rotate(RhinoMath.ToRadians(90), flangePlane.YAxis, flangePlane.Origin);
            newRobot.DefaultZeroFlangeTCP = flangePlane;
            dictionary.Set("DefaultZeroFlangeTCP", newRobot.DefaultZeroFlangeTCP);

            Plane xyPlane = Plane.WorldXY;
            Plane zxPlane = Plane.WorldZX;
            Plane yzPlane = Plane.WorldYZ;

            // Axis planes at the zero pose: the base and A1 lie on world XY at the root origin, so
            // they turn about the vertical. A2, A3 and A5 lie on world ZX, whose normal is world
            // Y. A4 and A6 lie on world YZ, whose normal is world X, all three at P3.
            newRobot.DefaultRobotBase.AxisPlane = MovePlane(xyPlane, newRobot.RobotRoot.Origin);
            newRobot.DefaultA1.AxisPlane = MovePlane(xyPlane, newRobot.RobotRoot.Origin);
            newRobot.DefaultA2.AxisPlane = MovePlane(zxPlane, newRobot.DefaultP1);
            newRobot.DefaultA3.AxisPlane = MovePlane(zxPlane, newRobot.DefaultP2);
            newRobot.DefaultA4.AxisPlane = MovePlane(yzPlane, newRobot.DefaultP3);
            newRobot.DefaultA5.AxisPlane = MovePlane(zxPlane, newRobot.DefaultP3);
            newRobot.DefaultA6.AxisPlane = MovePlane(yzPlane, newRobot.DefaultP3);

            // The base plane is written as "AxisPlane0"; LoadRobot's plane loop reads axes 1 to 6.
            dictionary.Set("AxisPlane" + newRobot.DefaultRobotBase.AxisNumber.ToString(), newRobot.DefaultRobotBase.AxisPlane);
            foreach (RobotAxis axis in defaultAxes)
            {
                dictionary.Set("AxisPlane" + axis.AxisNumber.ToString(), axis.AxisPlane);
            }

            foreach (RobotAxis axis in defaultAxes)
            {
                dictionary.Set("HardLimitMin" + axis.AxisNumber.ToString(), axis.HardLimitMin);
            }

            foreach (RobotAxis axis in defaultAxes)
            {
                dictionary.Set("HardLimitMax" + axis.AxisNumber.ToString(), axis.HardLimitMax);
            }

            foreach (RobotAxis axis in defaultAxes)
            {
                dictionary.Set("SoftLimitMin" + axis.AxisNumber.ToString(), axis.SoftLimitMin);
            }

            foreach (RobotAxis axis in defaultAxes)
            {
                dictionary.Set("SoftLimitMax" + axis.AxisNumber.ToString(), axis.SoftLimitMax);
            }

            archive.Writer.WriteDictionary(dictionary);
            archive.Close();
        }

        /// <summary>
        /// Writes one mesh and one colour per index below MeshCount, so JointMeshes and MeshColor
        /// must each hold at least that many. Keys join axis and index; for example, axis 1 with
        /// mesh 10 gives "JointMeshes110", which stays unique while axis numbers are single digits.
        /// </summary>
        private static void WriteAxisMeshes(ArchivableDictionary dictionary, RobotAxis axis)
        {
            string axisKey = axis.AxisNumber.ToString();
            dictionary.Set("MeshCount" + axisKey, axis.MeshCount);
            for (int i = 0; i < axis.MeshCount; i++)
            {
                dictionary.Set("JointMeshes" + axisKey + i.ToString(), axis.JointMeshes[i]);
                dictionary.Set("MeshColor" + axisKey + i.ToString(), axis.MeshColor[i]);
            }
        }

        /// <summary>
        /// Plane is a struct, so the argument is a copy and the world planes passed in stay
        /// unchanged.
        /// </summary>
        private static Plane MovePlane(Plane plane, Point3d origin)
        {
            plane.Origin = origin;
            return plane;
        }

        /// <summary>
        /// Restricts deserialization to the types a robot or external axis file holds: the plug-in's own,
        /// RhinoCommon's, colours, and primitives, strings, lists and arrays of these
        /// </summary>
        internal sealed class RobotFileBinder : SerializationBinder
        {
            /// <summary>
            /// Resolves each type named in the stream. A type that cannot be found or is not
            /// allowed throws a SerializationException, which aborts the whole deserialization.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName, LoadedAssembly, null, false);
                if (type == null || !IsAllowed(type))
                    throw new SerializationException("Unexpected type in robot file.");
                return type;
            }

            private static Assembly LoadedAssembly(AssemblyName name)
            {
                // Prefers an already loaded assembly with the same simple name, whatever its
                // version, and loads one only when none matches.
                return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name.Name) ?? Assembly.Load(name);
            }

            private static bool IsAllowed(Type type)
            {
                // Arrays are judged by their element type, and generic types by all their
                // arguments as well as by themselves. Example: List<Point3d> passes, because
                // Point3d comes from RhinoCommon. Dictionary<string, int> fails, because its
                // definition is neither List<> nor from an allowed assembly.
                if (type.HasElementType)
                    return IsAllowed(type.GetElementType());
                if (type.IsGenericType && !type.GetGenericArguments().All(IsAllowed))
                    return false;
                return type.IsPrimitive || type == typeof(string) || type == typeof(Color)
                       || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                       || type.Assembly == typeof(Robot).Assembly || type.Assembly == typeof(Mesh).Assembly;
            }
        }

        /// <summary>
        /// Deserializes a robot with RobotFileBinder as the type filter, then rebuilds all
        /// NonSerialized live state from the defaults. This is needed because binary
        /// deserialization does not run the constructor and leaves those fields null or zero. On
        /// any exception it shows a message and returns false, and rb holds whichever robot was
        /// assigned last.
        /// </summary>
        public static bool LoadRobotSerialization(string path, out Robot rb)
        {
            rb = null;
            try
            {
                rb = new Robot();
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Binder = new RobotFileBinder();
                FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read);
                rb = (Robot)formatter.Deserialize(stream);
                stream.Close();

                rb.RobotRoot = rb.DefaultRobotWorld;

                // The base axis gets only its plane, meshes and colours; the arm axes go through
                // CopyAxis, which also copies position and limits.
                rb.RobotBase = new RobotAxis(){AxisNumber = 0, AxisPlane = rb.DefaultRobotBase.AxisPlane};
                rb.RobotBase.JointMeshes = new RhinoList<Mesh>(rb.DefaultRobotBase.JointMeshes.Select(m => m?.DuplicateMesh()));
                rb.RobotBase.MeshColor = new RhinoList<Color>(rb.DefaultRobotBase.MeshColor);
                rb.RobotBase.GenerateMeshMaterials();

                rb.A1 = CopyAxis(rb.DefaultA1, 1);
                rb.A2 = CopyAxis(rb.DefaultA2, 2);
                rb.A3 = CopyAxis(rb.DefaultA3, 3);
                rb.A4 = CopyAxis(rb.DefaultA4, 4);
                rb.A5 = CopyAxis(rb.DefaultA5, 5);
                rb.A6 = CopyAxis(rb.DefaultA6, 6);

                // The current and default ranges are assigned the same Brep objects, so a
                // transform applied through one is seen through the other.
                rb.WristOuterRangeFront = rb.DefaultWristOuterRangeFront;
                rb.WristOuterRangeBack = rb.DefaultWristOuterRangeBack;
                rb.WristInnerRangeFront = rb.DefaultWristInnerRangeFront;
                rb.WristInnerRangeBack = rb.DefaultWristInnerRangeBack;

                rb.P1 = rb.DefaultP1;
                rb.P2 = rb.DefaultP2;
                rb.P3 = rb.DefaultP3;
                rb.P4 = rb.DefaultP4;

                // The tool frames start on the flange frame, as zero tool data gives; the tool
                // data fields are zero after deserialization.
                rb.ZeroFlangeTCP = rb.DefaultZeroFlangeTCP;
                rb.CurrentFlangeTCP = rb.ZeroFlangeTCP;
                rb.ZeroToolTCP = rb.ZeroFlangeTCP;
                rb.CurrentToolTCP = rb.ZeroToolTCP;
                rb.ShowToolTCP = true;
                rb.TargetPositions = new RhinoList<RobotPose>();
                // A new empty tool and fresh lists replace the fields that deserialization left
                // null.
                rb.RobotTool = new RobotTool();
                rb.TcpTraceCurvePoints = new RhinoList<Point3d>();
                return true;
            }
            catch (Exception ex)
            {
                AddPath.ShowMessage(ex.ToString(), "Error while loading Robot file");
                return false;
            }
        }

        /// <summary>
        /// Builds a live axis from a default one: duplicated meshes with nulls kept as null, a
        /// separate colour list, its own materials, and the same position, limits and plane.
        /// Changes to the copy's geometry therefore do not reach the default.
        /// </summary>
        private static RobotAxis CopyAxis(RobotAxis defaultAxis, int axisNumber)
        {
            RobotAxis axis = new RobotAxis(){AxisNumber = axisNumber};
            axis.JointMeshes = new RhinoList<Mesh>(defaultAxis.JointMeshes.Select(m => m?.DuplicateMesh()));
            axis.MeshColor = new RhinoList<Color>(defaultAxis.MeshColor);
            axis.GenerateMeshMaterials();
            axis.CurrentPosition = defaultAxis.CurrentPosition;
            axis.HardLimitMin = defaultAxis.HardLimitMin;
            axis.HardLimitMax = defaultAxis.HardLimitMax;
            axis.SoftLimitMin = defaultAxis.SoftLimitMin;
            axis.SoftLimitMax = defaultAxis.SoftLimitMax;
            axis.AxisPlane = defaultAxis.AxisPlane;
            return axis;
        }

        /// <summary>
        /// Recomputes the default flange frame and axis planes on the passed robot, resets its
        /// default world and root to world XY, and serializes every field without NonSerialized.
        /// Errors are shown as a message rather than thrown.
        /// </summary>
        public static void SaveRobotSerialization(string path, ref Robot newRobot)
        {
            try
            {
                Plane flangePlane = newRobot.DefaultRobotWorld;
                flangePlane.Origin = newRobot.DefaultP4;
                // For Fanuc the flange frame first turns 180 degrees about X, before the 90-degree
                // turn about Y that every manufacturer gets.
                if (newRobot.Manufacturer.ToLower() == "fanuc")
                {
                    flangePlane.Rotate(RhinoMath.ToRadians(180), flangePlane.XAxis, flangePlane.Origin);
                }
                flangePlane.Rotate(RhinoMath.ToRadians(90), flangePlane.YAxis, flangePlane.Origin);
                newRobot.DefaultZeroFlangeTCP = flangePlane;

                Plane xyPlane = Plane.WorldXY;
                Plane zxPlane = Plane.WorldZX;
                Plane yzPlane = Plane.WorldYZ;

                // The root is reset before the axis planes are set, so A1's plane takes the world
                // origin.
                newRobot.DefaultRobotWorld = xyPlane;
                newRobot.RobotRoot = xyPlane;
                newRobot.DefaultRobotBase.AxisPlane = xyPlane;
                newRobot.DefaultA1.AxisPlane = MovePlane(xyPlane, newRobot.RobotRoot.Origin);
                newRobot.DefaultA2.AxisPlane = MovePlane(zxPlane, newRobot.DefaultP1);
                newRobot.DefaultA3.AxisPlane = MovePlane(zxPlane, newRobot.DefaultP2);
                newRobot.DefaultA4.AxisPlane = MovePlane(yzPlane, newRobot.DefaultP3);
                newRobot.DefaultA5.AxisPlane = MovePlane(zxPlane, newRobot.DefaultP3);
                newRobot.DefaultA6.AxisPlane = MovePlane(yzPlane, newRobot.DefaultP3);

                BinaryFormatter formatter = new BinaryFormatter();
                FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write);
                formatter.Serialize(stream, newRobot);
                stream.Close();
            }
            catch (Exception ex)
            {
                AddPath.ShowMessage(ex.ToString(), "Error while saving Robot file");
            }
        }

        #endregion
    }
}
