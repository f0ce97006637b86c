/*
 * Keeps the robot cell set-up for the AddPath plug-in in one object: the robot and two external
 * axes, the active base and tool values, a workspace box, axis limits, mould objects and reference
 * planes, a flat plate, a home position and display flags. Some setters have side effects: the
 * workspace box and monitoring setters rerun the limit check, the reference toggles redraw the
 * views, and the home position setter pushes its plane into layups. UpdateRobotState grades each
 * axis against its hard and then its soft limits, checks the tool TCP against the workspace box,
 * sets the robot state and recolours the axis materials. The mould methods ask the user in Rhino
 * for objects and planes, then move the mould objects and a matching layup with one transform.
 * SaveAddPathProject and LoadAddPathProject copy the settings to and from an ArchivableDictionary
 * under fixed string keys, so the keys written and read must stay identical.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Collections;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Commands;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino;
using System.IO;
using System.Drawing;
namespace TalveLix
{
    /// <summary>
    /// Contains the information about the three dimesional robot configuration that user has setup.
    /// </summary>
    public partial class AddPathEnvironment
    {
        /// <summary>
        /// Backing field for WorkSpaceBox. The constructor writes it directly because the property
        /// setter calls UpdateRobotState, which reads Robot and DisplayProperties before either has
        /// been created.
        /// </summary>
        private Brep workSpaceBox;
        /// <summary>
        /// Backing field for WorkSpaceMonitoring. The constructor never sets it, so monitoring
        /// starts off (false).
        /// </summary>
        private bool enableWorkSpace;
        private bool showMoldReference;
        private bool showCustomReference;
        /// <summary>
        /// Backing field for HomePosition. The constructor writes it directly so that it does not
        /// run the setter, which walks every layup held by AddPath.Instance.
        /// </summary>
        private Plane homePosition;
        /// <summary>
        /// Backing field for TraceTCP. The constructor writes it directly so that the setter does
        /// not clear the robot's trace.
        /// </summary>
        private bool traceTCP;

        public Robot Robot { get; set; }

        /// <summary>
        /// Robot pose values. Within this class they are only written to and read from the project
        /// dictionary.
        /// </summary>
        public double RobotX { get; set; }
        public double RobotY { get; set; }
        public double RobotZ { get; set; }
        public double RobotA { get; set; }
        public double RobotB { get; set; }
        public double RobotC { get; set; }
        public bool IsRobotLoaded { get; set; }
        /// <summary>
        /// External axis numbered 7. UpdateRobotState reports it as "E1", and forward kinematics
        /// drives it from pose.E1.
        /// </summary>
        public RobotExternalAxis Axis7 { get; set; }
        /// <summary>
        /// External axis numbered 8, created as a mandrel type. It is reported as "E2" and is
        /// driven from pose.E2.
        /// </summary>
        public RobotExternalAxis Axis8 { get; set; }

        /// <summary>
        /// Index into Bases. Neither SetBaseAxis overload changes it, so callers that switch bases
        /// must set it themselves.
        /// </summary>
        public int BaseNo { get; set; }
        /// <summary>
        /// Copy of the values last given to SetBaseAxis, or copied from a Bases entry by the
        /// one-argument overload.
        /// </summary>
        public double BaseX { get; set; }
        public double BaseY { get; set; }
        public double BaseZ { get; set; }
        public double BaseA { get; set; }
        public double BaseB { get; set; }
        public double BaseC { get; set; }
        /// <summary>
        /// Frame that displays the active base. SetBaseAxis replaces its CPlane with the selected
        /// base plane and a label built from the plane origin.
        /// </summary>
        public Frame Base { get; set; }
        public string PostProcessorVersion { get; set; }

        public int ToolNo { get; set; }
        /// <summary>
        /// Tool TCP values. Within this class they are only saved and loaded;
        /// SetTCPFromToolDefaults returns its values through out parameters and does not write
        /// here.
        /// </summary>
        public double TcpX { get; set; }
        public double TcpY { get; set; }
        public double TcpZ { get; set; }
        public double TcpA { get; set; }
        public double TcpB { get; set; }
        public double TcpC { get; set; }

        public bool ShowWorkSpace { get; set; }
        /// <summary>
        /// Origin (X, Y, Z) and rotations in degrees (C about X, B about Y, A about Z) of the plane
        /// that the workspace box is built in.
        /// </summary>
        public double WorkSpaceX { get; set; }
        public double WorkSpaceY { get; set; }
        public double WorkSpaceZ { get; set; }
        public double WorkSpaceA { get; set; }
        public double WorkSpaceB { get; set; }
        public double WorkSpaceC { get; set; }
        /// <summary>
        /// Box extents measured in the box plane. Each pair becomes Interval(…2, …1), so the …1
        /// value must be larger than the …2 value for the box to be built.
        /// </summary>
        public double WorkSpaceX2 { get; set; }
        public double WorkSpaceX1 { get; set; }
        public double WorkSpaceY2 { get; set; }
        public double WorkSpaceY1 { get; set; }
        public double WorkSpaceZ2 { get; set; }
        public double WorkSpaceZ1 { get; set; }

        /// <summary>
        /// Assigning a box runs UpdateRobotState at once, so Robot and DisplayProperties must
        /// already exist whenever this is set.
        /// </summary>
        public Brep WorkSpaceBox
        {
            get { return workSpaceBox; }
            set
            {
                workSpaceBox = value;
                UpdateRobotState();
            }
        }

        /// <summary>
        /// Switching monitoring on or off reruns UpdateRobotState, so the robot state and axis
        /// colours update immediately.
        /// </summary>
        public bool WorkSpaceMonitoring
        {
            get { return enableWorkSpace; }
            set
            {
                enableWorkSpace = value;
                UpdateRobotState();
            }
        }

        /// <summary>
        /// Copies of the robot axis limits, filled by FetchLimits and saved with the project.
        /// UpdateRobotState reads the limits from the Robot axes themselves, not from these
        /// properties. The constructor sets each of them to -9999.
        /// </summary>
        public double SoftA1MinLimit { get; set; }
        public double SoftA2MinLimit { get; set; }
        public double SoftA3MinLimit { get; set; }
        public double SoftA4MinLimit { get; set; }
        public double SoftA5MinLimit { get; set; }
        public double SoftA6MinLimit { get; set; }
        public double HardA1MinLimit { get; set; }
        public double HardA2MinLimit { get; set; }
        public double HardA3MinLimit { get; set; }
        public double HardA4MinLimit { get; set; }
        public double HardA5MinLimit { get; set; }
        public double HardA6MinLimit { get; set; }
        public double HardA1MaxLimit { get; set; }
        public double HardA2MaxLimit { get; set; }
        public double HardA3MaxLimit { get; set; }
        public double HardA4MaxLimit { get; set; }
        public double HardA5MaxLimit { get; set; }
        public double HardA6MaxLimit { get; set; }
        public double SoftA1MaxLimit { get; set; }
        public double SoftA2MaxLimit { get; set; }
        public double SoftA3MaxLimit { get; set; }
        public double SoftA4MaxLimit { get; set; }
        public double SoftA5MaxLimit { get; set; }
        public double SoftA6MaxLimit { get; set; }

        /// <summary>
        /// Document objects that form the mould. SelectMoldObjects adds only ids not already in the
        /// list, and LoadAddPathProject drops objects that are no longer in the document.
        /// </summary>
        public RhinoList<ObjRef> MoldObjects { get; set; }
        /// <summary>
        /// Plane.Unset until the user picks one. PositionMoldObjects refuses to run while it is
        /// Unset and moves it along with the mould, so later calls measure from the mould's new
        /// location.
        /// </summary>
        public Plane MoldReferencePlane { get; set; }

        /// <summary>
        /// Changing the flag redraws the views so the mould reference appears or disappears at
        /// once.
        /// </summary>
        public bool ShowMoldReference
        {
            get { return showMoldReference; }
            set
            {
                showMoldReference = value;
                AddPath.RedrawViews();
            }
        }

        /// <summary>
        /// Set by SelectCustomReferencePlane. The constructor starts it at default(Plane), not at
        /// Plane.Unset.
        /// </summary>
        public Plane CustomPositioningReferencePlane { get; set; }

        /// <summary>
        /// Like ShowMoldReference, changing this flag redraws the views.
        /// </summary>
        public bool ShowCustomReference
        {
            get { return showCustomReference; }
            set
            {
                showCustomReference = value;
                AddPath.RedrawViews();
            }
        }

        public double CustomAxisX { get; set; }
        public double CustomAxisY { get; set; }
        public double CustomAxisZ { get; set; }
        public double CustomAxisC { get; set; }
        public double CustomAxisB { get; set; }
        public double CustomAxisA { get; set; }

        /// <summary>
        /// Holds the per-axis materials and limit colours that UpdateRobotState writes into.
        /// </summary>
        public RobotDisplayProperties DisplayProperties { get; set; }
        public Frame WorldAxis { get; set; }
        public string RobotProgramName { get; set; }
        /// <summary>
        /// The constructor sets this to the user's Personal folder. Loading replaces it only when
        /// the saved directory still exists.
        /// </summary>
        public string RobotProgramFolder { get; set; }
        public string RobotLocation { get; set; }
        public string ToolLocation { get; set; }
        public bool IsToolLoaded { get; set; }

        /// <summary>
        /// Setting the home plane copies it into each layer of each layup held by AddPath.Instance,
        /// unless that layer uses its own custom home position.
        /// </summary>
        public Plane HomePosition
        {
            get { return homePosition; }
            set
            {
                homePosition = value;
                // For layers with UseCustomHomePosition the ternary assigns the layer's own value
                // back to it, so those layers keep their home position.
                AddPath.Instance.LayupList.ForEach(layup =>
                    layup.LayerList.ForEach(layer =>
                        layer.HomePosition = !layer.UseCustomHomePosition ? value : layer.HomePosition));
            }
        }

        public bool ShowHomePosition { get; set; }

        /// <summary>
        /// The last inputs to GenerateFlatRectangle. PlateZ keeps the requested z, before the
        /// tolerance offset is added to the geometry.
        /// </summary>
        public double PlateX { get; set; }
        public double PlateY { get; set; }
        public double PlateZ { get; set; }
        public double PlateRx { get; set; }
        public double PlateRy { get; set; }
        public double PlateRz { get; set; }
        public double PlateLength { get; set; }
        public double PlateWidth { get; set; }
        public Plane PlateReference { get; set; }

        public bool ShowDimLines { get; set; }
        public bool OverrideBase { get; set; }
        public bool OverrideTCP { get; set; }
        public string Axis7Location { get; set; }
        public string Axis8Location { get; set; }
        public bool CutOnTheFly { get; set; }
        /// <summary>
        /// Reference type selectors. This class only stores them and saves and loads them.
        /// </summary>
        public int HomeReferenceType { get; set; }
        public int PlateReferenceType { get; set; }
        public int CustomAxisReferenceType { get; set; }
        /// <summary>
        /// Thirty-three stored bases. Entry i has BaseNo i, which is the index that SetBaseAxis and
        /// LoadAddPathProject use.
        /// </summary>
        public RhinoList<Base> Bases { get; set; }
        /// <summary>
        /// Created in the constructor. It is not saved or loaded with the project.
        /// </summary>
        internal SimulationAnalysis SimulationAnalysis { get; set; }
        public string ToolName { get; set; }
        public string BaseName { get; set; }

        /// <summary>
        /// Turning tracing off discards the robot's trace curve and its collected points. Turning
        /// it on leaves any existing trace in place.
        /// </summary>
        public bool TraceTCP
        {
            get { return traceTCP; }
            set
            {
                traceTCP = value;
                if (!traceTCP)
                {
                    Robot.TcpTraceCurve = null;
                    Robot.TcpTraceCurvePoints.Clear();
                }
            }
        }

        /// <summary>
        /// Order matters here. Robot must exist before anything that can call UpdateRobotState.
        /// Bases must be filled before SetBaseAxis, because with an empty list its index check
        /// fails. Base must exist before SetBaseAxis writes to its CPlane.
        /// </summary>
        public AddPathEnvironment()
        {
            // The world axis is the world XY plane with 10 grid lines at spacing 10 and a visible
            // Z axis.
            WorldAxis = new Frame();
            Plane worldPlane = new Plane(Plane.WorldXY);
            WorldAxis.CPlane = new ConstructionPlane
            {
                Plane = worldPlane,
                GridLineCount = 10,
                GridSpacing = 10d,
                ShowZAxis = true,
                Name = "World Axis\n(0, 0, 0)"
            };
            WorldAxis.Visualization.IsVisible = true;
            ShowWorkSpace = false;
            showCustomReference = false;
            ToolNo = 1;
            BaseNo = 1;
            workSpaceBox = null;
            Robot = new Robot();
            IsRobotLoaded = false;
            // Every limit property starts at -9999 until FetchLimits copies in the real limits of
            // a loaded robot.
            SoftA1MinLimit = SoftA1MaxLimit = HardA1MaxLimit = HardA1MinLimit = -9999d;
            SoftA2MinLimit = SoftA2MaxLimit = HardA2MaxLimit = HardA2MinLimit = -9999d;
            SoftA3MinLimit = SoftA3MaxLimit = HardA3MaxLimit = HardA3MinLimit = -9999d;
            SoftA4MinLimit = SoftA4MaxLimit = HardA4MaxLimit = HardA4MinLimit = -9999d;
            SoftA5MinLimit = SoftA5MaxLimit = HardA5MaxLimit = HardA5MinLimit = -9999d;
            SoftA6MinLimit = SoftA6MaxLimit = HardA6MaxLimit = HardA6MinLimit = -9999d;
            // This first Base frame, with an Unset plane, is replaced further down before
            // SetBaseAxis configures it.
            Base = new Frame();
            Base.CPlane.Plane = Plane.Unset;
            Axis7 = new RobotExternalAxis { AxisNumber = 7 };
            Axis8 = new RobotExternalAxis { AxisNumber = 8, ExternalAxisType = EnumClass.RobotExternalAxisType.Mandrel };
            RobotProgramName = "LayupProgram1";
            // The Personal special folder is the user's documents folder.
            RobotProgramFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            RobotLocation = string.Empty;
            ToolLocation = string.Empty;
            Axis7Location = string.Empty;
            Axis8Location = string.Empty;
            MoldObjects = new RhinoList<ObjRef>();
            CustomAxisX = 0d;
            CustomAxisY = 0d;
            CustomAxisZ = 0d;
            CustomAxisC = 0d;
            CustomAxisB = 0d;
            CustomAxisA = 0d;
            PlateX = PlateY = PlateZ = PlateRx = PlateRy = PlateRz = 0d;
            PlateLength = PlateWidth = 100d;
            // The mould reference starts as Plane.Unset so the positioning methods can tell that
            // no plane has been picked yet.
            MoldReferencePlane = Plane.Unset;
            CustomPositioningReferencePlane = default(Plane);
            // Written to the field and not the property, so the layup update in the setter does
            // not run during construction.
            homePosition = Plane.Unset;
            ShowHomePosition = true;
            DisplayProperties = new RobotDisplayProperties();
            Bases = new RhinoList<Base>();
            // Creates entries 0 to 32. Their BaseNo values match their indices, so valid base
            // numbers run from 0 to 32.
            for (int i = 0; i < 33; i++)
            {
                Bases.Add(new Base { BaseNo = i });
            }
            // Fresh frame for the active base. SetBaseAxis then makes base 1 active at (100, 100,
            // 0) with no rotation and an empty name.
            Base = new Frame();
            SetBaseAxis(100d, 100d, 0d, 0d, 0d, 0d, 1, "");
            Base.Visualization.DisplayProperties.PointSize = 4;
            Base.Visualization.DisplayProperties.PointColor = Color.DarkBlue;
            Base.Visualization.IsVisible = true;
            ShowDimLines = true;
            OverrideTCP = OverrideBase = CutOnTheFly = false;
            SimulationAnalysis = new SimulationAnalysis();
            ToolName = BaseName = "";
            traceTCP = false;
        }

        /// <summary>
        /// Builds the workspace box from the WorkSpace properties and assigns it through
        /// WorkSpaceBox, which reruns UpdateRobotState. Returns false and leaves the old box in
        /// place when any extent is empty or reversed.
        /// </summary>
        public bool GenerateWorkSpaceBox()
        {
            // Interval length is T1 − T0. For example, X2 = -200 and X1 = 300 give length 500.
            // Swapping them gives -500, which fails the check below.
            Interval xInterval = new Interval(WorkSpaceX2, WorkSpaceX1);
            Interval yInterval = new Interval(WorkSpaceY2, WorkSpaceY1);
            Interval zInterval = new Interval(WorkSpaceZ2, WorkSpaceZ1);
            Plane boxPlane = new Plane(Plane.WorldXY);
            // PointAt on the world XY plane gives the world point (WorkSpaceX, WorkSpaceY,
            // WorkSpaceZ).
            boxPlane.Origin = boxPlane.PointAt(WorkSpaceX, WorkSpaceY, WorkSpaceZ);
            // Each rotation turns about an axis of the plane as already rotated: first C about X,
            // then B about the new Y, then A about the newest Z. UpdateRobotState rebuilds the
            // plane with the same steps, so both must change together.
            boxPlane.Rotate(RhinoMath.ToRadians(WorkSpaceC), boxPlane.XAxis);
            boxPlane.Rotate(RhinoMath.ToRadians(WorkSpaceB), boxPlane.YAxis);
            boxPlane.Rotate(RhinoMath.ToRadians(WorkSpaceA), boxPlane.ZAxis);
            if (xInterval.Length > 0d && yInterval.Length > 0d && zInterval.Length > 0d)
            {
                Box box = new Box(boxPlane, xInterval, yInterval, zInterval);
                WorkSpaceBox = box.ToBrep();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Stores a base pose into Bases[baseNo], makes it the active base values and rebuilds the
        /// displayed base frame. Numbers outside 0 to Bases.Count − 1 (0 to 32) return false and
        /// change nothing. BaseNo itself is not updated here.
        /// </summary>
        public bool SetBaseAxis(double x, double y, double z, double a, double b, double c, int baseNo, string baseName)
        {
            if (baseNo < 0 || baseNo > Bases.Count - 1)
            {
                return false;
            }
            // The entry builds its own plane from the six values, and the label and display below
            // read that plane back from the entry.
            Bases[baseNo].SetBasePlane(x, y, z, a, b, c);
            Bases[baseNo].BaseName = baseName;
            BaseX = x;
            BaseY = y;
            BaseZ = z;
            BaseA = a;
            BaseB = b;
            BaseC = c;
            BaseName = baseName;
            Plane basePlane = Bases[baseNo].BasePlane;
            // The label shows the plane origin rounded to 2 decimals. An origin of (100, 100, 0)
            // gives "Base Axis\n(100, 100, 0)".
            string label = "Base Axis\n(" + Math.Round(basePlane.OriginX, 2).ToString() + ", " + Math.Round(basePlane.OriginY, 2).ToString() + ", " + Math.Round(basePlane.OriginZ, 2).ToString() + ")";
            // A new ConstructionPlane replaces the old one. It uses a 5-unit grid and hides the Z
            // axis, unlike the world axis.
            Base.CPlane = new ConstructionPlane
            {
                Plane = basePlane,
                Name = label,
                GridLineCount = 10,
                GridSpacing = 5d,
                ShowGrid = true,
                ShowAxes = true,
                ShowZAxis = false
            };
            return true;
        }

        /// <summary>
        /// Makes a stored base active without changing it. The entry's values are copied into the
        /// Base properties and the display is rebuilt with the same label and grid as the other
        /// overload. Invalid numbers return false.
        /// </summary>
        public bool SetBaseAxis(int baseNo)
        {
            if (baseNo < 0 || baseNo > Bases.Count - 1)
            {
                return false;
            }
            BaseX = Bases[baseNo].BaseX;
            BaseY = Bases[baseNo].BaseY;
            BaseZ = Bases[baseNo].BaseZ;
            BaseA = Bases[baseNo].BaseA;
            BaseB = Bases[baseNo].BaseB;
            BaseC = Bases[baseNo].BaseC;
            BaseName = Bases[baseNo].BaseName;
            Plane basePlane = Bases[baseNo].BasePlane;
            string label = "Base Axis\n(" + Math.Round(basePlane.OriginX, 2).ToString() + ", " + Math.Round(basePlane.OriginY, 2).ToString() + ", " + Math.Round(basePlane.OriginZ, 2).ToString() + ")";
            Base.CPlane = new ConstructionPlane
            {
                Plane = basePlane,
                Name = label,
                GridLineCount = 10,
                GridSpacing = 5d,
                ShowGrid = true,
                ShowAxes = true,
                ShowZAxis = false
            };
            return true;
        }

        /// <summary>
        /// Runs the full check and discards the message text. The WorkSpaceBox and
        /// WorkSpaceMonitoring setters use this form.
        /// </summary>
        public void UpdateRobotState()
        {
            string message;
            UpdateRobotState(out message);
        }

        /// <summary>
        /// Checks the robot axes and the external axes against their soft and hard limits and, with workspace monitoring on,
        /// the tool TCP against the workspace box; sets the robot and axis states and colours the axes by their state
        /// </summary>
        /// <param name="message">One line per limit or workspace violation, empty when there is none</param>
        public void UpdateRobotState(out string message)
        {
            RhinoList<string> report = new RhinoList<string>();
            // The axis order here matches the materials array: indices 0 to 5 are A1 to A6, and 6
            // and 7 are the external axes E1 and E2. That is why states has eight slots.
            RobotAxis[] axes = { Robot.A1, Robot.A2, Robot.A3, Robot.A4, Robot.A5, Robot.A6 };
            Rhino.Display.DisplayMaterial[] materials = { DisplayProperties.A1Material, DisplayProperties.A2Material, DisplayProperties.A3Material,
                DisplayProperties.A4Material, DisplayProperties.A5Material, DisplayProperties.A6Material, DisplayProperties.E1Material, DisplayProperties.E2Material };
            // All eight states are assigned below, six in the loop and two for the external axes,
            // before any is read.
            EnumClass.AxisState[] states = new EnumClass.AxisState[materials.Length];

            for (int i = 0; i < axes.Length; i++)
            {
                // The chained assignment stores the state on the axis itself and in the array used
                // for the robot state and colours.
                axes[i].AxisState = states[i] = GetAxisState(axes[i].CurrentPosition, axes[i].SoftLimitMin, axes[i].SoftLimitMax, axes[i].HardLimitMin, axes[i].HardLimitMax);
                AddAxisReport(report, "A" + (i + 1), axes[i].CurrentPosition, states[i]);
            }

            Axis7.AxisState = states[6] = GetAxisState(Axis7.CurrentPosition, Axis7.SoftLimitMin, Axis7.SoftLimitMax, Axis7.HardLimitMin, Axis7.HardLimitMax);
            AddAxisReport(report, "E1", Axis7.CurrentPosition, states[6]);
            Axis8.AxisState = states[7] = GetAxisState(Axis8.CurrentPosition, Axis8.SoftLimitMin, Axis8.SoftLimitMax, Axis8.HardLimitMin, Axis8.HardLimitMax);
            AddAxisReport(report, "E2", Axis8.CurrentPosition, states[7]);

            // Stays false when monitoring is off or no box exists, so the workspace then never
            // affects the state or the colours.
            bool outsideWorkSpace = false;
            if (WorkSpaceMonitoring && WorkSpaceBox != null)
            {
                // the box of GenerateWorkSpaceBox
                Plane boxPlane = new Plane(Plane.WorldXY);
                boxPlane.Origin = boxPlane.PointAt(WorkSpaceX, WorkSpaceY, WorkSpaceZ);
                boxPlane.Rotate(RhinoMath.ToRadians(WorkSpaceC), boxPlane.XAxis);
                boxPlane.Rotate(RhinoMath.ToRadians(WorkSpaceB), boxPlane.YAxis);
                boxPlane.Rotate(RhinoMath.ToRadians(WorkSpaceA), boxPlane.ZAxis);
                // Maps the TCP into box-plane coordinates so that each coordinate can be compared
                // directly with the X2/X1, Y2/Y1 and Z2/Z1 extents.
                boxPlane.RemapToPlaneSpace(Robot.CurrentToolTCP.Origin, out Point3d tcp);
                outsideWorkSpace = !(AddPath.CheckIfInRange(tcp.X, WorkSpaceX2, WorkSpaceX1, true) && AddPath.CheckIfInRange(tcp.Y, WorkSpaceY2, WorkSpaceY1, true)
                    && AddPath.CheckIfInRange(tcp.Z, WorkSpaceZ2, WorkSpaceZ1, true));
                if (outsideWorkSpace)
                {
                    report.Add("Error: Tool TCP is outside the workspace");
                }
            }

            // The robot state is chosen by precedence: a hard limit beats a workspace violation,
            // which beats a soft limit. For example, A3 past its soft limit with the TCP outside
            // the box gives WorkSpaceViolation.
            bool softLimitHit = states.Any(s => s == EnumClass.AxisState.SoftMinLimit || s == EnumClass.AxisState.SoftMaxLimit);
            bool hardLimitHit = states.Any(s => s == EnumClass.AxisState.HardMinLimit || s == EnumClass.AxisState.HardMaxLimit);
            Robot.RobotState = hardLimitHit ? EnumClass.RobotState.AxisHardLimitHit
                : outsideWorkSpace ? EnumClass.RobotState.WorkSpaceViolation
                : softLimitHit ? EnumClass.RobotState.AxisSoftLimitHit
                : EnumClass.RobotState.Normal;

            // Axes past a hard or soft limit take that limit's colour. Every other axis takes the
            // workspace violation colour while the TCP is outside, and the normal colour
            // otherwise.
            for (int i = 0; i < materials.Length; i++)
            {
                switch (states[i])
                {
                    case EnumClass.AxisState.HardMinLimit:
                    case EnumClass.AxisState.HardMaxLimit:
                        materials[i].Diffuse = DisplayProperties.HardLimitColor;
                        break;
                    case EnumClass.AxisState.SoftMinLimit:
                    case EnumClass.AxisState.SoftMaxLimit:
                        materials[i].Diffuse = DisplayProperties.SoftLimitColor;
                        break;
                    default:
                        materials[i].Diffuse = outsideWorkSpace ? DisplayProperties.WorkSpaceViolationColor : DisplayProperties.NormalRobotColor;
                        break;
                }
            }

            // Axis lines come in the order A1 to A6, E1, E2, with the workspace line last.
            // Hard-limit lines begin with "Error", soft-limit lines with "Warning".
            message = string.Join("\n", report);
        }

        /// <summary>
        /// Hard limits are tested before soft ones, so a position past both is graded as hard. The
        /// comparisons are strict, so a position equal to a limit counts as Normal. For example,
        /// with hardMin -185 and softMin -180, a position of -182 gives SoftMinLimit and -190 gives
        /// HardMinLimit.
        /// </summary>
        private static EnumClass.AxisState GetAxisState(double position, double softMin, double softMax, double hardMin, double hardMax)
        {
            if (position < hardMin) return EnumClass.AxisState.HardMinLimit;
            if (position > hardMax) return EnumClass.AxisState.HardMaxLimit;
            if (position < softMin) return EnumClass.AxisState.SoftMinLimit;
            if (position > softMax) return EnumClass.AxisState.SoftMaxLimit;
            return EnumClass.AxisState.Normal;
        }

        /// <summary>
        /// Adds nothing for a Normal axis. For example, A4 at 181.249 past its soft maximum adds
        /// "Warning: A4 is past its soft limit, A4 = 181.25".
        /// </summary>
        private static void AddAxisReport(RhinoList<string> report, string axisName, double position, EnumClass.AxisState state)
        {
            if (state == EnumClass.AxisState.HardMinLimit || state == EnumClass.AxisState.HardMaxLimit)
            {
                report.Add(string.Format("Error: {0} is past its hard limit, {0} = {1}", axisName, Math.Round(position, 2)));
            }
            else if (state == EnumClass.AxisState.SoftMinLimit || state == EnumClass.AxisState.SoftMaxLimit)
            {
                report.Add(string.Format("Warning: {0} is past its soft limit, {0} = {1}", axisName, Math.Round(position, 2)));
            }
        }

        /// <summary>
        /// Takes the soft and hard axis limits of the loaded robot into the workspace (-9999 while no robot is loaded)
        /// </summary>
        public void FetchLimits()
        {
            // Copying runs one way only, from the Robot axes into these properties. Changing the
            // properties later does not change the limits that UpdateRobotState checks.
            SoftA1MinLimit = Robot.A1.SoftLimitMin;
            SoftA2MinLimit = Robot.A2.SoftLimitMin;
            SoftA3MinLimit = Robot.A3.SoftLimitMin;
            SoftA4MinLimit = Robot.A4.SoftLimitMin;
            SoftA5MinLimit = Robot.A5.SoftLimitMin;
            SoftA6MinLimit = Robot.A6.SoftLimitMin;
            SoftA1MaxLimit = Robot.A1.SoftLimitMax;
            SoftA2MaxLimit = Robot.A2.SoftLimitMax;
            SoftA3MaxLimit = Robot.A3.SoftLimitMax;
            SoftA4MaxLimit = Robot.A4.SoftLimitMax;
            SoftA5MaxLimit = Robot.A5.SoftLimitMax;
            SoftA6MaxLimit = Robot.A6.SoftLimitMax;
            HardA1MinLimit = Robot.A1.HardLimitMin;
            HardA2MinLimit = Robot.A2.HardLimitMin;
            HardA3MinLimit = Robot.A3.HardLimitMin;
            HardA4MinLimit = Robot.A4.HardLimitMin;
            HardA5MinLimit = Robot.A5.HardLimitMin;
            HardA6MinLimit = Robot.A6.HardLimitMin;
            HardA1MaxLimit = Robot.A1.HardLimitMax;
            HardA2MaxLimit = Robot.A2.HardLimitMax;
            HardA3MaxLimit = Robot.A3.HardLimitMax;
            HardA4MaxLimit = Robot.A4.HardLimitMax;
            HardA5MaxLimit = Robot.A5.HardLimitMax;
            HardA6MaxLimit = Robot.A6.HardLimitMax;
        }

        /// <summary>
        /// Lets the user pick mould objects in Rhino and appends new ones to MoldObjects. The out
        /// lists hold only the objects added in this call, with matching ids and display names.
        /// Returns false if Rhino is exiting or an exception is shown.
        /// </summary>
        public bool SelectMoldObjects(out RhinoList<Guid> selectedObjectIds, out RhinoList<string> selectedObjectNames)
        {
            selectedObjectIds = new RhinoList<Guid>();
            selectedObjectNames = new RhinoList<string>();
            try
            {
                // If another object pick is running, focusing the main window and sending "!"
                // cancels that command first, so this pick can start.
                if (GetObject.ActiveGetObject(RhinoDoc.ActiveDoc) != null)
                {
                    RhinoApp.SetFocusToMainWindow();
                    RhinoApp.SendKeystrokes("!", false);
                }
                GetObject getObject = new GetObject { GroupSelect = true };
                getObject.SetCommandPrompt("Select objects that belong to the mould and press Enter");
                // GetMultiple(0, 0) allows any number of objects. Only ExitRhino aborts here; any
                // other result goes on to read whatever objects were picked.
                if (getObject.GetMultiple(0, 0) == GetResult.ExitRhino)
                {
                    getObject.Dispose();
                    return false;
                }
                ObjRef[] selected = getObject.Objects();
                // Counts only the newly added objects, so unnamed ones are called "Mold Obj. 1",
                // "Mold Obj. 2", and so on within this call. For example, picking three unnamed
                // objects where the second is already listed names the others 1 and 2.
                int objectIndex = 1;
                foreach (ObjRef objRef in selected)
                {
                    // Objects whose id is already in MoldObjects are skipped and do not appear in
                    // the out lists.
                    if (MoldObjects.Exists(m => m.ObjectId == objRef.ObjectId))
                    {
                        continue;
                    }
                    string name = objRef.Object().Name;
                    MoldObjects.Add(objRef);
                    if (string.IsNullOrWhiteSpace(name))
                    {
                        name = string.Format("Mold Obj. {0}", objectIndex);
                    }
                    objectIndex++;
                    selectedObjectIds.Add(objRef.ObjectId);
                    selectedObjectNames.Add(name);
                }
                if (selectedObjectNames.Count != selectedObjectIds.Count)
                {
                    return false;
                }
                getObject.Dispose();
                return true;
            }
            catch (Exception ex)
            {
                AddPath.ShowMessage(ex.ToString(), "Runtime Exception Occured");
                return false;
            }
        }

        /// <summary>
        /// Unhighlights and removes the mould object with this id. The method works on the
        /// MoldObjects of AddPath.Instance.WorkSpace, not this object's own list. An unknown id
        /// makes FindIndex return -1, ElementAt then throws, and the catch shows the error and
        /// returns false.
        /// </summary>
        public bool RemoveMoldObject(Guid objectID)
        {
            try
            {
                int index = AddPath.Instance.WorkSpace.MoldObjects.FindIndex(m => m.ObjectId == objectID);
                // The highlight is removed before the reference leaves the list, so the object
                // does not stay highlighted afterwards.
                AddPath.Instance.WorkSpace.MoldObjects.ElementAt(index).Object().Highlight(false);
                AddPath.Instance.WorkSpace.MoldObjects.RemoveAt(index);
                AddPath.RedrawViews();
                return true;
            }
            catch (Exception ex)
            {
                AddPath.ShowMessage(ex.ToString(), "Runtime Error Occured");
                return false;
            }
        }

        /// <summary>
        /// Unhighlights every mould object of AddPath.Instance.WorkSpace and empties that list. The
        /// null-conditional calls skip references whose object no longer exists.
        /// </summary>
        public bool ClearMoldObjects()
        {
            try
            {
                foreach (ObjRef objRef in AddPath.Instance.WorkSpace.MoldObjects)
                {
                    objRef?.Object()?.Highlight(false);
                }
                AddPath.RedrawViews();
                AddPath.Instance.WorkSpace.MoldObjects.Clear();
                return true;
            }
            catch (Exception ex)
            {
                AddPath.ShowMessage(ex.ToString(), "Runtime Error Occured");
                return false;
            }
        }

        /// <summary>
        /// Hides or shows every mould object. Passing true as the second argument applies the
        /// change even when the object's layer setting would otherwise govern it.
        /// </summary>
        public void HideUnhideMoldObjects(bool isHide)
        {
            if (isHide)
            {
                foreach (ObjRef objRef in AddPath.Instance.WorkSpace.MoldObjects)
                {
                    RhinoDoc.ActiveDoc.Objects.Hide(objRef.ObjectId, true);
                }
            }
            else
            {
                foreach (ObjRef objRef in AddPath.Instance.WorkSpace.MoldObjects)
                {
                    RhinoDoc.ActiveDoc.Objects.Show(objRef.ObjectId, true);
                }
            }
            AddPath.RedrawViews();
        }

        /// <summary>
        /// Locks or unlocks every mould object, ignoring layer mode in the same way, and then
        /// redraws.
        /// </summary>
        public void LockUnlockMoldObjects(bool isLock)
        {
            if (isLock)
            {
                foreach (ObjRef objRef in AddPath.Instance.WorkSpace.MoldObjects)
                {
                    RhinoDoc.ActiveDoc.Objects.Lock(objRef.ObjectId, true);
                }
            }
            else
            {
                foreach (ObjRef objRef in AddPath.Instance.WorkSpace.MoldObjects)
                {
                    RhinoDoc.ActiveDoc.Objects.Unlock(objRef.ObjectId, true);
                }
            }
            AddPath.RedrawViews();
        }

        /// <summary>
        /// Asks the user for an origin, an X direction and a Y direction, and stores the resulting
        /// right-handed plane as MoldReferencePlane. Any cancelled pick, or directions that are not
        /// perpendicular, return false and leave the plane unchanged.
        /// </summary>
        public bool SelectMoldReferencePlane(string originPrompt, string xAxisPrompt, string yAxisPrompt)
        {
            if (GetObject.ActiveGetObject(RhinoDoc.ActiveDoc) != null)
            {
                RhinoApp.SetFocusToMainWindow();
                RhinoApp.SendKeystrokes("!", false);
            }
            GetPoint getOrigin = new GetPoint();
            getOrigin.SetCommandPrompt(originPrompt);
            if (getOrigin.Get() != GetResult.Point)
            {
                return false;
            }
            Point3d origin = getOrigin.Point();
            getOrigin.Dispose();
            // Zero-length lines are rejected, so each direction vector can be unitized. The line
            // colour shows which axis is being picked: crimson for X, then green for Y.
            GetLine getLine = new GetLine
            {
                AcceptZeroLengthLine = false,
                FeedbackColor = Color.Crimson,
                SecondPointPrompt = xAxisPrompt
            };
            getLine.SetFirstPoint(origin);
            Line xLine;
            if (getLine.Get(out xLine) != Result.Success)
            {
                return false;
            }
            // Only the direction of each line is used, not its length. For example, picks from (0,
            // 0, 0) to (50, 0, 0) and from (0, 0, 0) to (0, 20, 0) give X = (1, 0, 0) and Y = (0,
            // 1, 0).
            Vector3d xAxis = xLine.To - xLine.From;
            xAxis.Unitize();
            getLine.SecondPointPrompt = yAxisPrompt;
            getLine.FeedbackColor = Color.ForestGreen;
            Line yLine;
            if (getLine.Get(out yLine) != Result.Success)
            {
                return false;
            }
            Vector3d yAxis = yLine.To - yLine.From;
            yAxis.Unitize();
            // Perpendicularity is tested within Rhino's default angle tolerance, so nearly square
            // picks pass and Y is kept exactly as picked.
            if (!yAxis.IsPerpendicularTo(xAxis))
            {
                AddPath.ShowMessage("Selected directions are not perpendicular to each other", "Failure");
                return false;
            }
            // X × Y makes the plane right-handed. In the example above, Z = (0, 0, 1).
            Vector3d zAxis = Vector3d.CrossProduct(xAxis, yAxis);
            zAxis.Unitize();
            MoldReferencePlane = new Plane { Origin = origin, XAxis = xAxis, YAxis = yAxis, ZAxis = zAxis };
            getLine.Dispose();
            return true;
        }

        /// <summary>
        /// Same pick sequence and checks as SelectMoldReferencePlane, but the result is stored in
        /// CustomPositioningReferencePlane.
        /// </summary>
        public bool SelectCustomReferencePlane(string originPrompt, string xAxisPrompt, string yAxisPrompt)
        {
            if (GetObject.ActiveGetObject(RhinoDoc.ActiveDoc) != null)
            {
                RhinoApp.SetFocusToMainWindow();
                RhinoApp.SendKeystrokes("!", false);
            }
            GetPoint getOrigin = new GetPoint();
            getOrigin.SetCommandPrompt(originPrompt);
            if (getOrigin.Get() != GetResult.Point)
            {
                return false;
            }
            Point3d origin = getOrigin.Point();
            getOrigin.Dispose();
            GetLine getLine = new GetLine
            {
                AcceptZeroLengthLine = false,
                FeedbackColor = Color.Crimson,
                SecondPointPrompt = xAxisPrompt
            };
            getLine.SetFirstPoint(origin);
            Line xLine;
            if (getLine.Get(out xLine) != Result.Success)
            {
                return false;
            }
            Vector3d xAxis = xLine.To - xLine.From;
            xAxis.Unitize();
            getLine.SecondPointPrompt = yAxisPrompt;
            getLine.FeedbackColor = Color.ForestGreen;
            Line yLine;
            if (getLine.Get(out yLine) != Result.Success)
            {
                return false;
            }
            Vector3d yAxis = yLine.To - yLine.From;
            yAxis.Unitize();
            if (!yAxis.IsPerpendicularTo(xAxis))
            {
                AddPath.ShowMessage("Selected directions are not perpendicular to each other", "Failure");
                return false;
            }
            Vector3d zAxis = Vector3d.CrossProduct(xAxis, yAxis);
            zAxis.Unitize();
            CustomPositioningReferencePlane = new Plane { Origin = origin, XAxis = xAxis, YAxis = yAxis, ZAxis = zAxis };
            getLine.Dispose();
            return true;
        }

        /// <summary>
        /// Places the mould so that its reference plane lands at offset (moldx, moldy, moldz) in
        /// refPlane coordinates, rotated by A, B and C in degrees. Returns false when either plane
        /// is Unset or no mould objects are listed.
        /// </summary>
        public bool PositionMoldObjects(double moldx, double moldy, double moldz, double molda, double moldb, double moldc, Plane refPlane)
        {
            try
            {
                if (refPlane == Plane.Unset || MoldReferencePlane == Plane.Unset)
                {
                    return false;
                }
                if (MoldObjects.Count == 0)
                {
                    return false;
                }
                // The target origin is measured in refPlane coordinates. For example, with
                // refPlane as world XY and moldx = 100, the origin is (100, 0, 0).
                Point3d targetOrigin = refPlane.PointAt(moldx, moldy, moldz);
                Plane targetPlane = new Plane(refPlane) { Origin = targetOrigin };
                // A product applies its right factor first, so the plane is turned by C about X,
                // then by B about Y, then by A about Z, all about the unrotated target axes
                // through its origin.
                Transform xform = Transform.Rotation(RhinoMath.ToRadians(molda), targetPlane.ZAxis, targetPlane.Origin);
                xform *= Transform.Rotation(RhinoMath.ToRadians(moldb), targetPlane.YAxis, targetPlane.Origin);
                xform *= Transform.Rotation(RhinoMath.ToRadians(moldc), targetPlane.XAxis, targetPlane.Origin);
                targetPlane.Transform(xform);
                // PlaneToPlane carries anything positioned relative to the mould reference plane
                // onto the target plane. The overload below applies it.
                xform = Transform.PlaneToPlane(MoldReferencePlane, targetPlane);
                return PositionMoldObjects(xform);
            }
            catch (Exception ex)
            {
                AddPath.ShowMessage(ex.ToString(), "Exception Error");
                return false;
            }
        }

        /// <summary>
        /// Applies the transform to the first layup that shares a surface id with the mould, to
        /// every mould object, and to MoldReferencePlane. Returns false when no objects are listed
        /// or the reference plane is Unset or invalid.
        /// </summary>
        public bool PositionMoldObjects(Transform xform)
        {
            try
            {
                if (MoldObjects.Count == 0 || MoldReferencePlane == Plane.Unset || !MoldReferencePlane.IsValid)
                {
                    return false;
                }
                bool found = false;
                Layup layup = null;
                // Matching uses the MoldObjects list of AddPath.Instance.WorkSpace. The found flag
                // is needed because, when nothing matches, layup still holds the last candidate,
                // which must not be moved.
                foreach (Layup candidate in AddPath.Instance.LayupList)
                {
                    layup = candidate;
                    IEnumerable<Guid> moldIds = AddPath.Instance.WorkSpace.MoldObjects.Select(o => o.ObjectId);
                    if (layup.LayupAreaSurfacesGuid.Intersect(moldIds).Count() > 0)
                    {
                        found = true;
                        break;
                    }
                }
                if (found)
                {
                    layup?.TransformLayup(xform);
                }
                // Redraw is switched off while the objects are moved one by one. The catch block
                // turns it back on so that a failure does not leave the views frozen.
                RhinoDoc.ActiveDoc.Views.RedrawEnabled = false;
                foreach (ObjRef objRef in MoldObjects)
                {
                    RhinoDoc.ActiveDoc.Objects.Transform(objRef.ObjectId, xform, true);
                }
                RhinoDoc.ActiveDoc.Views.RedrawEnabled = true;
                // Plane is a value type, so the moved copy has to be assigned back for the new
                // reference plane to be kept.
                Plane moldPlane = new Plane(MoldReferencePlane);
                moldPlane.Transform(xform);
                MoldReferencePlane = moldPlane;
                return true;
            }
            catch (Exception ex)
            {
                RhinoDoc.ActiveDoc.Views.RedrawEnabled = true;
                AddPath.ShowMessage(ex.ToString(), "Exception Error");
                return false;
            }
        }

        /// <summary>
        /// Returns the robot tool's stored X, Y, Z, A, B, C values through the out parameters,
        /// applies the same values as the robot's zero-tool TCP, and orients the tool on the robot
        /// held by AddPath.Instance.WorkSpace.
        /// </summary>
        public void SetTCPFromToolDefaults(out double tcpx, out double tcpy, out double tcpz, out double tcpa, out double tcpb, out double tcpc)
        {
            tcpx = Robot.RobotTool.XData;
            tcpy = Robot.RobotTool.YData;
            tcpz = Robot.RobotTool.ZData;
            tcpa = Robot.RobotTool.AData;
            tcpb = Robot.RobotTool.BData;
            tcpc = Robot.RobotTool.CData;
            Robot.SetZeroToolTCP(tcpx, tcpy, tcpz, tcpa, tcpb, tcpc);
            Robot.RobotTool.OrientOnRobot(AddPath.Instance.WorkSpace.Robot);
        }

        /// <summary>
        /// Records the plate inputs, builds a length × width rectangle surface in the reference
        /// plane, rotates it about its first corner and adds it to the document. The new object's
        /// id is not kept. Returns false if the surface cannot be built, transformed or added.
        /// </summary>
        public bool GenerateFlatRectangle(double length, double width, double x, double y, double z, double rx, double ry, double rz, Plane reference)
        {
            PlateX = x;
            PlateY = y;
            PlateZ = z;
            // The geometry sits two model tolerances above the requested z. With a tolerance of
            // 0.01 it is 0.02 higher, while PlateZ keeps the requested value.
            z += 2d * RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            PlateRx = rx;
            PlateRy = ry;
            PlateRz = rz;
            PlateLength = length;
            PlateWidth = width;
            PlateReference = reference;
            // The corners run counter-clockwise in reference-plane coordinates. With x = y = 0 and
            // a 100 by 100 plate they are (0, 0), (100, 0), (100, 100) and (0, 100), all at the
            // raised z.
            Point3d corner1 = reference.PointAt(x, y, z);
            Point3d corner2 = reference.PointAt(x + length, y, z);
            Point3d corner3 = reference.PointAt(x + length, y + width, z);
            Point3d corner4 = reference.PointAt(x, y + width, z);
            // Plane is a value type, so moving this copy's origin to the first corner leaves
            // reference unchanged.
            Plane platePlane = reference;
            platePlane.Origin = corner1;
            Line edge1 = new Line(corner1, corner2);
            Line edge2 = new Line(corner2, corner3);
            Line edge3 = new Line(corner3, corner4);
            Line edge4 = new Line(corner4, corner1);
            Brep plate = Brep.CreateEdgeSurface(new RhinoList<Curve>
            {
                edge1.ToNurbsCurve(),
                edge2.ToNurbsCurve(),
                edge3.ToNurbsCurve(),
                edge4.ToNurbsCurve()
            });
            if (plate == null)
            {
                return false;
            }
            // Same ordering as in PositionMoldObjects: rx about X first, then ry about Y, then rz
            // about Z, about the plate's corner with the reference plane's axes.
            Transform xform = Transform.Rotation(RhinoMath.ToRadians(rz), platePlane.ZAxis, platePlane.Origin);
            xform *= Transform.Rotation(RhinoMath.ToRadians(ry), platePlane.YAxis, platePlane.Origin);
            xform *= Transform.Rotation(RhinoMath.ToRadians(rx), platePlane.XAxis, platePlane.Origin);
            if (!plate.Transform(xform))
            {
                return false;
            }
            // Guid.Empty is what AddBrep returns when it fails to add the object.
            if (RhinoDoc.ActiveDoc.Objects.AddBrep(plate) == Guid.Empty)
            {
                return false;
            }
            AddPath.RedrawViews();
            return true;
        }

        /// <summary>
        /// Solves the chain from the target inward. Axis 8 works from the pose's Cartesian plane
        /// and hands its plane to axis 7, whose plane goes to the robot. The return value is the
        /// robot's result only. The out transform equals axis8Transform × axis7Transform, so the
        /// axis 7 transform applies first.
        /// </summary>
        public bool DoInverseKinematics(RobotPose pose, out Transform transform)
        {
            transform = Transform.Identity;
            Plane targetPlane = pose.CartesianPlane.CPlane.Plane;
            Plane axis8Plane;
            Transform axis8Transform;
            Axis8.DoInverseKinematics(targetPlane, pose, out axis8Plane, out axis8Transform);
            Plane axis7Plane;
            Transform axis7Transform;
            Axis7.DoInverseKinematics(axis8Plane, pose, out axis7Plane, out axis7Transform);
            transform = transform * axis8Transform;
            transform = transform * axis7Transform;
            return Robot.DoInverseKinematics(axis7Plane, pose);
        }

        /// <summary>
        /// Runs forward kinematics for each enabled external axis, axis 8 from pose.E2 and then
        /// axis 7 from pose.E1, and then for the robot. An axis failure returns at once with
        /// robotMode still 0, and the robot is not solved.
        /// </summary>
        public EnumClass.RobotSimulationError DoForwardKinematics(RobotPose pose, out int robotMode)
        {
            robotMode = 0;
            Transform axisTransform;
            if (Axis8.IsEnabled && !Axis8.DoForwardKinematics(pose.E2.First, out axisTransform))
            {
                return EnumClass.RobotSimulationError.ExternalAxisForwardKinematicsError;
            }
            if (Axis7.IsEnabled && !Axis7.DoForwardKinematics(pose.E1.First, out axisTransform))
            {
                return EnumClass.RobotSimulationError.ExternalAxisForwardKinematicsError;
            }
            return Robot.DoForwardKinematics(pose, out robotMode);
        }

        /// <summary>
        /// Writes every saved setting under a fixed key. LoadAddPathProject looks values up by
        /// these exact strings, so renaming a key here without renaming it there loses that value
        /// on load. Always returns true.
        /// </summary>
        public static bool SaveAddPathProject(AddPathEnvironment workspace, ref ArchivableDictionary dict)
        {
            dict.Set("WorkSpaceX", workspace.WorkSpaceX);
            dict.Set("WorkSpaceY", workspace.WorkSpaceY);
            dict.Set("WorkSpaceZ", workspace.WorkSpaceZ);
            dict.Set("WorkSpaceA", workspace.WorkSpaceA);
            dict.Set("WorkSpaceB", workspace.WorkSpaceB);
            dict.Set("WorkSpaceC", workspace.WorkSpaceC);
            dict.Set("WorkSpaceX2", workspace.WorkSpaceX2);
            dict.Set("WorkSpaceX1", workspace.WorkSpaceX1);
            dict.Set("WorkSpaceY2", workspace.WorkSpaceY2);
            dict.Set("WorkSpaceY1", workspace.WorkSpaceY1);
            dict.Set("WorkSpaceZ2", workspace.WorkSpaceZ2);
            dict.Set("WorkSpaceZ1", workspace.WorkSpaceZ1);
            // The cast selects the geometry overload of ArchivableDictionary.Set, which the Brep
            // is stored through.
            dict.Set("WorkSpaceBox", (GeometryBase)workspace.WorkSpaceBox);
            dict.Set("ShowWorkSpace", workspace.ShowWorkSpace);
            dict.Set("WorkSpaceMonitoring", workspace.WorkSpaceMonitoring);
            dict.Set("RobotX", workspace.RobotX);
            dict.Set("RobotY", workspace.RobotY);
            dict.Set("RobotZ", workspace.RobotZ);
            dict.Set("RobotA", workspace.RobotA);
            dict.Set("RobotB", workspace.RobotB);
            dict.Set("RobotC", workspace.RobotC);
            dict.Set("HardA1MinLimit", workspace.HardA1MinLimit);
            dict.Set("HardA2MinLimit", workspace.HardA2MinLimit);
            dict.Set("HardA3MinLimit", workspace.HardA3MinLimit);
            dict.Set("HardA4MinLimit", workspace.HardA4MinLimit);
            dict.Set("HardA5MinLimit", workspace.HardA5MinLimit);
            dict.Set("HardA6MinLimit", workspace.HardA6MinLimit);
            dict.Set("HardA1MaxLimit", workspace.HardA1MaxLimit);
            dict.Set("HardA2MaxLimit", workspace.HardA2MaxLimit);
            dict.Set("HardA3MaxLimit", workspace.HardA3MaxLimit);
            dict.Set("HardA4MaxLimit", workspace.HardA4MaxLimit);
            dict.Set("HardA5MaxLimit", workspace.HardA5MaxLimit);
            dict.Set("HardA6MaxLimit", workspace.HardA6MaxLimit);
            dict.Set("SoftA1MinLimit", workspace.SoftA1MinLimit);
            dict.Set("SoftA2MinLimit", workspace.SoftA2MinLimit);
            dict.Set("SoftA3MinLimit", workspace.SoftA3MinLimit);
            dict.Set("SoftA4MinLimit", workspace.SoftA4MinLimit);
            dict.Set("SoftA5MinLimit", workspace.SoftA5MinLimit);
            dict.Set("SoftA6MinLimit", workspace.SoftA6MinLimit);
            dict.Set("SoftA1MaxLimit", workspace.SoftA1MaxLimit);
            dict.Set("SoftA2MaxLimit", workspace.SoftA2MaxLimit);
            dict.Set("SoftA3MaxLimit", workspace.SoftA3MaxLimit);
            dict.Set("SoftA4MaxLimit", workspace.SoftA4MaxLimit);
            dict.Set("SoftA5MaxLimit", workspace.SoftA5MaxLimit);
            dict.Set("SoftA6MaxLimit", workspace.SoftA6MaxLimit);
            dict.Set("TcpX", workspace.TcpX);
            dict.Set("TcpY", workspace.TcpY);
            dict.Set("TcpZ", workspace.TcpZ);
            dict.Set("TcpA", workspace.TcpA);
            dict.Set("TcpB", workspace.TcpB);
            dict.Set("TcpC", workspace.TcpC);
            dict.Set("ToolNo", workspace.ToolNo);
            dict.Set("ToolName", workspace.ToolName);
            dict.Set("BaseX", workspace.BaseX);
            dict.Set("BaseY", workspace.BaseY);
            dict.Set("BaseZ", workspace.BaseZ);
            dict.Set("BaseA", workspace.BaseA);
            dict.Set("BaseB", workspace.BaseB);
            dict.Set("BaseC", workspace.BaseC);
            dict.Set("BaseNo", workspace.BaseNo);
            dict.Set("BaseName", workspace.BaseName);
            dict.Set("Plane", workspace.Base.CPlane.Plane);
            // Count records how many base entries follow. Their keys combine the index and the
            // field name, for example "Bases3BaseX" for entry 3.
            dict.Set("Count", workspace.Bases.Count);
            for (int i = 0; i < workspace.Bases.Count; i++)
            {
                dict.Set(string.Format("Bases{0}{1}", i, "BaseX"), workspace.Bases[i].BaseX);
                dict.Set(string.Format("Bases{0}{1}", i, "BaseY"), workspace.Bases[i].BaseY);
                dict.Set(string.Format("Bases{0}{1}", i, "BaseZ"), workspace.Bases[i].BaseZ);
                dict.Set(string.Format("Bases{0}{1}", i, "BaseA"), workspace.Bases[i].BaseA);
                dict.Set(string.Format("Bases{0}{1}", i, "BaseB"), workspace.Bases[i].BaseB);
                dict.Set(string.Format("Bases{0}{1}", i, "BaseC"), workspace.Bases[i].BaseC);
                dict.Set(string.Format("Bases{0}{1}", i, "BasePlane"), workspace.Bases[i].BasePlane);
                dict.Set(string.Format("Bases{0}{1}", i, "BaseName"), workspace.Bases[i].BaseName);
            }
            dict.Set("PlateX", workspace.PlateX);
            dict.Set("PlateY", workspace.PlateY);
            dict.Set("PlateZ", workspace.PlateZ);
            dict.Set("PlateRx", workspace.PlateRx);
            dict.Set("PlateRy", workspace.PlateRy);
            dict.Set("PlateRz", workspace.PlateRz);
            dict.Set("PlateLength", workspace.PlateLength);
            dict.Set("PlateWidth", workspace.PlateWidth);
            dict.Set("PlateReference", workspace.PlateReference);
            dict.Set("PlateReferenceType", workspace.PlateReferenceType);
            dict.Set("MoldReferencePlane", workspace.MoldReferencePlane);
            dict.Set("CustomPositioningReferencePlane", workspace.CustomPositioningReferencePlane);
            dict.Set("ShowCustomReference", workspace.ShowCustomReference);
            dict.Set("CustomAxisReferenceType", workspace.CustomAxisReferenceType);
            dict.Set("ShowMoldReference", workspace.ShowMoldReference);
            dict.Set("CustomAxisX", workspace.CustomAxisX);
            dict.Set("CustomAxisY", workspace.CustomAxisY);
            dict.Set("CustomAxisZ", workspace.CustomAxisZ);
            dict.Set("CustomAxisC", workspace.CustomAxisC);
            dict.Set("CustomAxisB", workspace.CustomAxisB);
            dict.Set("CustomAxisA", workspace.CustomAxisA);
            // Mould references are stored as MoldObjects0, MoldObjects1 and so on with no gaps,
            // because loading stops at the first missing index. A null list writes no entries.
            for (int i = 0; i < (workspace.MoldObjects?.Count ?? 0); i++)
            {
                dict.Set("MoldObjects" + i.ToString(), workspace.MoldObjects[i]);
            }
            dict.Set("RobotProgramName", workspace.RobotProgramName);
            dict.Set("RobotProgramFolder", workspace.RobotProgramFolder);
            dict.Set("RobotLocation", workspace.RobotLocation);
            dict.Set("ToolLocation", workspace.ToolLocation);
            dict.Set("Axis7Location", workspace.Axis7Location);
            dict.Set("Axis7IsEnabled", workspace.Axis7.IsEnabled);
            dict.Set("Axis7ZeroReferenceBias", workspace.Axis7.ZeroReferenceBias);
            dict.Set("Axis7AxisSpeed", workspace.Axis7.AxisSpeed);
            dict.Set("Axis7AxisAcceleration", workspace.Axis7.AxisAcceleration);
            dict.Set("Axis7LinearIKRangeMax", workspace.Axis7.LinearIKRangeMax);
            dict.Set("Axis7LinearIKRangeMin", workspace.Axis7.LinearIKRangeMin);
            dict.Set("Axis7StartingPosition", workspace.Axis7.StartingPosition);
            dict.Set("Axis7FixTCPWhenJog", workspace.Axis7.FixTCPWhenJog);
            dict.Set("Axis7PosX", workspace.Axis7.PosX);
            dict.Set("Axis7PosY", workspace.Axis7.PosY);
            dict.Set("Axis7PosZ", workspace.Axis7.PosZ);
            dict.Set("Axis7PosA", workspace.Axis7.PosA);
            dict.Set("Axis7PosB", workspace.Axis7.PosB);
            dict.Set("Axis7PosC", workspace.Axis7.PosC);
            dict.Set("Axis8IsEnabled", workspace.Axis8.IsEnabled);
            dict.Set("Axis8ZeroReferenceBias", workspace.Axis8.ZeroReferenceBias);
            dict.Set("Axis8AxisSpeed", workspace.Axis8.AxisSpeed);
            dict.Set("Axis8AxisAcceleration", workspace.Axis8.AxisAcceleration);
            dict.Set("Axis8LinearIKRangeMax", workspace.Axis8.LinearIKRangeMax);
            dict.Set("Axis8LinearIKRangeMin", workspace.Axis8.LinearIKRangeMin);
            dict.Set("Axis8StartingPosition", workspace.Axis8.StartingPosition);
            dict.Set("Axis8PosX", workspace.Axis8.PosX);
            dict.Set("Axis8PosY", workspace.Axis8.PosY);
            dict.Set("Axis8PosZ", workspace.Axis8.PosZ);
            dict.Set("Axis8PosA", workspace.Axis8.PosA);
            dict.Set("Axis8PosB", workspace.Axis8.PosB);
            dict.Set("Axis8PosC", workspace.Axis8.PosC);
            dict.Set("Axis8Location", workspace.Axis8Location);
            dict.Set("HomePosition", workspace.HomePosition);
            dict.Set("HomeReferenceType", workspace.HomeReferenceType);
            dict.Set("ShowDimLines", workspace.ShowDimLines);
            dict.Set("TraceTCP", workspace.TraceTCP);
            dict.Set("OverrideTCP", workspace.OverrideTCP);
            dict.Set("OverrideBase", workspace.OverrideBase);
            dict.Set("CutOnTheFly", workspace.CutOnTheFly);
            dict.Set("BaseIsVisible", workspace.Base.Visualization.IsVisible);
            dict.Set("WorldAxisIsVisible", workspace.WorldAxis.Visualization.IsVisible);
            return true;
        }

        /// <summary>
        /// Reads back what SaveAddPathProject wrote. Each value is applied only when its key is
        /// present, otherwise the workspace keeps its current value. The casts expect the types
        /// that saving stored, and a mismatched type throws. Some assignments go through setters
        /// with side effects, so the order below matters.
        /// </summary>
        public static bool LoadAddPathProject(ref ArchivableDictionary dict, ref AddPathEnvironment workSpace)
        {
            string key = "WorkSpaceX";
            if (dict.ContainsKey(key)) workSpace.WorkSpaceX = (double)dict[key];
            key = "WorkSpaceY";
            if (dict.ContainsKey(key)) workSpace.WorkSpaceY = (double)dict[key];
            key = "WorkSpaceZ";
            if (dict.ContainsKey(key)) workSpace.WorkSpaceZ = (double)dict[key];
            key = "WorkSpaceA";
            if (dict.ContainsKey(key)) workSpace.WorkSpaceA = (double)dict[key];
            key = "WorkSpaceB";
            if (dict.ContainsKey(key)) workSpace.WorkSpaceB = (double)dict[key];
            key = "WorkSpaceC";
            if (dict.ContainsKey(key)) workSpace.WorkSpaceC = (double)dict[key];
            key = "WorkSpaceX2";
            if (dict.ContainsKey(key)) workSpace.WorkSpaceX2 = (double)dict[key];
            key = "WorkSpaceX1";
            if (dict.ContainsKey(key)) workSpace.WorkSpaceX1 = (double)dict[key];
            key = "WorkSpaceY2";
            if (dict.ContainsKey(key)) workSpace.WorkSpaceY2 = (double)dict[key];
            key = "WorkSpaceY1";
            if (dict.ContainsKey(key)) workSpace.WorkSpaceY1 = (double)dict[key];
            key = "WorkSpaceZ2";
            if (dict.ContainsKey(key)) workSpace.WorkSpaceZ2 = (double)dict[key];
            key = "WorkSpaceZ1";
            if (dict.ContainsKey(key)) workSpace.WorkSpaceZ1 = (double)dict[key];
            key = "WorkSpaceBox";
            if (dict.ContainsKey(key))
            {
                // Both assignments go through the setter, and each reruns UpdateRobotState. The
                // loaded box is what remains.
                workSpace.WorkSpaceBox = new Brep();
                workSpace.WorkSpaceBox = (Brep)dict[key];
            }
            key = "ShowWorkSpace";
            if (dict.ContainsKey(key)) workSpace.ShowWorkSpace = (bool)dict[key];
            key = "WorkSpaceMonitoring";
            // Monitoring is restored after the box, so the check its setter runs already sees the
            // loaded box.
            if (dict.ContainsKey(key)) workSpace.WorkSpaceMonitoring = (bool)dict[key];
            key = "ShowDimLines";
            if (dict.ContainsKey(key)) workSpace.ShowDimLines = (bool)dict[key];
            key = "TraceTCP";
            // Loading false here also clears the robot's current TCP trace.
            if (dict.ContainsKey(key)) workSpace.TraceTCP = (bool)dict[key];

            int baseCount = 0;
            key = "Count";
            if (dict.ContainsKey(key)) baseCount = (int)dict[key];
            // Saved entries beyond the existing 33 bases are skipped. Loading never adds base
            // entries.
            for (int i = 0; i < baseCount; i++)
            {
                if (i > workSpace.Bases.Count - 1)
                {
                    continue;
                }
                key = string.Format("Bases{0}{1}", i, "BaseX");
                if (dict.ContainsKey(key)) workSpace.Bases[i].BaseX = (double)dict[key];
                key = string.Format("Bases{0}{1}", i, "BaseY");
                if (dict.ContainsKey(key)) workSpace.Bases[i].BaseY = (double)dict[key];
                key = string.Format("Bases{0}{1}", i, "BaseZ");
                if (dict.ContainsKey(key)) workSpace.Bases[i].BaseZ = (double)dict[key];
                key = string.Format("Bases{0}{1}", i, "BaseA");
                if (dict.ContainsKey(key)) workSpace.Bases[i].BaseA = (double)dict[key];
                key = string.Format("Bases{0}{1}", i, "BaseB");
                if (dict.ContainsKey(key)) workSpace.Bases[i].BaseB = (double)dict[key];
                key = string.Format("Bases{0}{1}", i, "BaseC");
                if (dict.ContainsKey(key)) workSpace.Bases[i].BaseC = (double)dict[key];
                key = string.Format("Bases{0}{1}", i, "BasePlane");
                if (dict.ContainsKey(key)) workSpace.Bases[i].BasePlane = (Plane)dict[key];
                key = string.Format("Bases{0}{1}", i, "BaseName");
                if (dict.ContainsKey(key)) workSpace.Bases[i].BaseName = (string)dict[key];
            }

            key = "BaseX";
            if (dict.ContainsKey(key)) workSpace.BaseX = (double)dict[key];
            key = "BaseY";
            if (dict.ContainsKey(key)) workSpace.BaseY = (double)dict[key];
            key = "BaseZ";
            if (dict.ContainsKey(key)) workSpace.BaseZ = (double)dict[key];
            key = "BaseA";
            if (dict.ContainsKey(key)) workSpace.BaseA = (double)dict[key];
            key = "BaseB";
            if (dict.ContainsKey(key)) workSpace.BaseB = (double)dict[key];
            key = "BaseC";
            if (dict.ContainsKey(key)) workSpace.BaseC = (double)dict[key];
            key = "BaseNo";
            if (dict.ContainsKey(key)) workSpace.BaseNo = (int)dict[key];
            key = "BaseName";
            if (dict.ContainsKey(key)) workSpace.BaseName = (string)dict[key];
            // Reapplies the active base values. This rebuilds the base display and also rewrites
            // the Bases entry at BaseNo from these values, replacing that entry's plane loaded
            // above. An out-of-range BaseNo makes the call return false, and its result is not
            // checked.
            workSpace.SetBaseAxis(workSpace.BaseX, workSpace.BaseY, workSpace.BaseZ, workSpace.BaseA, workSpace.BaseB, workSpace.BaseC, workSpace.BaseNo, workSpace.BaseName);

            key = "TcpX";
            if (dict.ContainsKey(key)) workSpace.TcpX = (double)dict[key];
            key = "TcpY";
            if (dict.ContainsKey(key)) workSpace.TcpY = (double)dict[key];
            key = "TcpZ";
            if (dict.ContainsKey(key)) workSpace.TcpZ = (double)dict[key];
            key = "TcpA";
            if (dict.ContainsKey(key)) workSpace.TcpA = (double)dict[key];
            key = "TcpB";
            if (dict.ContainsKey(key)) workSpace.TcpB = (double)dict[key];
            key = "TcpC";
            if (dict.ContainsKey(key)) workSpace.TcpC = (double)dict[key];
            key = "ToolNo";
            if (dict.ContainsKey(key)) workSpace.ToolNo = (int)dict[key];
            key = "ToolName";
            if (dict.ContainsKey(key)) workSpace.ToolName = (string)dict[key];

            key = "RobotX";
            if (dict.ContainsKey(key)) workSpace.RobotX = (double)dict[key];
            key = "RobotY";
            if (dict.ContainsKey(key)) workSpace.RobotY = (double)dict[key];
            key = "RobotZ";
            if (dict.ContainsKey(key)) workSpace.RobotZ = (double)dict[key];
            key = "RobotA";
            if (dict.ContainsKey(key)) workSpace.RobotA = (double)dict[key];
            key = "RobotB";
            if (dict.ContainsKey(key)) workSpace.RobotB = (double)dict[key];
            key = "RobotC";
            if (dict.ContainsKey(key)) workSpace.RobotC = (double)dict[key];

            // These limits go into the copy properties only. The Robot axes that UpdateRobotState
            // checks keep their own limits.
            key = "SoftA1MinLimit";
            if (dict.ContainsKey(key)) workSpace.SoftA1MinLimit = (double)dict[key];
            key = "SoftA2MinLimit";
            if (dict.ContainsKey(key)) workSpace.SoftA2MinLimit = (double)dict[key];
            key = "SoftA3MinLimit";
            if (dict.ContainsKey(key)) workSpace.SoftA3MinLimit = (double)dict[key];
            key = "SoftA4MinLimit";
            if (dict.ContainsKey(key)) workSpace.SoftA4MinLimit = (double)dict[key];
            key = "SoftA5MinLimit";
            if (dict.ContainsKey(key)) workSpace.SoftA5MinLimit = (double)dict[key];
            key = "SoftA6MinLimit";
            if (dict.ContainsKey(key)) workSpace.SoftA6MinLimit = (double)dict[key];
            key = "SoftA1MaxLimit";
            if (dict.ContainsKey(key)) workSpace.SoftA1MaxLimit = (double)dict[key];
            key = "SoftA2MaxLimit";
            if (dict.ContainsKey(key)) workSpace.SoftA2MaxLimit = (double)dict[key];
            key = "SoftA3MaxLimit";
            if (dict.ContainsKey(key)) workSpace.SoftA3MaxLimit = (double)dict[key];
            key = "SoftA4MaxLimit";
            if (dict.ContainsKey(key)) workSpace.SoftA4MaxLimit = (double)dict[key];
            key = "SoftA5MaxLimit";
            if (dict.ContainsKey(key)) workSpace.SoftA5MaxLimit = (double)dict[key];
            key = "SoftA6MaxLimit";
            if (dict.ContainsKey(key)) workSpace.SoftA6MaxLimit = (double)dict[key];
            key = "HardA1MinLimit";
            if (dict.ContainsKey(key)) workSpace.HardA1MinLimit = (double)dict[key];
            key = "HardA2MinLimit";
            if (dict.ContainsKey(key)) workSpace.HardA2MinLimit = (double)dict[key];
            key = "HardA3MinLimit";
            if (dict.ContainsKey(key)) workSpace.HardA3MinLimit = (double)dict[key];
            key = "HardA4MinLimit";
            if (dict.ContainsKey(key)) workSpace.HardA4MinLimit = (double)dict[key];
            key = "HardA5MinLimit";
            if (dict.ContainsKey(key)) workSpace.HardA5MinLimit = (double)dict[key];
            key = "HardA6MinLimit";
            if (dict.ContainsKey(key)) workSpace.HardA6MinLimit = (double)dict[key];
            key = "HardA1MaxLimit";
            if (dict.ContainsKey(key)) workSpace.HardA1MaxLimit = (double)dict[key];
            key = "HardA2MaxLimit";
            if (dict.ContainsKey(key)) workSpace.HardA2MaxLimit = (double)dict[key];
            key = "HardA3MaxLimit";
            if (dict.ContainsKey(key)) workSpace.HardA3MaxLimit = (double)dict[key];
            key = "HardA4MaxLimit";
            if (dict.ContainsKey(key)) workSpace.HardA4MaxLimit = (double)dict[key];
            key = "HardA5MaxLimit";
            if (dict.ContainsKey(key)) workSpace.HardA5MaxLimit = (double)dict[key];
            key = "HardA6MaxLimit";
            if (dict.ContainsKey(key)) workSpace.HardA6MaxLimit = (double)dict[key];

            key = "PlateX";
            if (dict.ContainsKey(key)) workSpace.PlateX = (double)dict[key];
            key = "PlateY";
            if (dict.ContainsKey(key)) workSpace.PlateY = (double)dict[key];
            key = "PlateZ";
            if (dict.ContainsKey(key)) workSpace.PlateZ = (double)dict[key];
            key = "PlateRx";
            if (dict.ContainsKey(key)) workSpace.PlateRx = (double)dict[key];
            key = "PlateRy";
            if (dict.ContainsKey(key)) workSpace.PlateRy = (double)dict[key];
            key = "PlateRz";
            if (dict.ContainsKey(key)) workSpace.PlateRz = (double)dict[key];
            key = "PlateLength";
            if (dict.ContainsKey(key)) workSpace.PlateLength = (double)dict[key];
            key = "PlateWidth";
            if (dict.ContainsKey(key)) workSpace.PlateWidth = (double)dict[key];
            key = "PlateReference";
            if (dict.ContainsKey(key)) workSpace.PlateReference = (Plane)dict[key];
            key = "PlateReferenceType";
            if (dict.ContainsKey(key)) workSpace.PlateReferenceType = (int)dict[key];

            key = "MoldReferencePlane";
            if (dict.ContainsKey(key)) workSpace.MoldReferencePlane = (Plane)dict[key];
            key = "CustomPositioningReferencePlane";
            if (dict.ContainsKey(key)) workSpace.CustomPositioningReferencePlane = (Plane)dict[key];
            key = "ShowMoldReference";
            // This setter, and the ShowCustomReference setter below, redraw the views when
            // assigned.
            if (dict.ContainsKey(key)) workSpace.ShowMoldReference = (bool)dict[key];
            key = "CustomAxisReferenceType";
            if (dict.ContainsKey(key)) workSpace.CustomAxisReferenceType = (int)dict[key];
            key = "ShowCustomReference";
            if (dict.ContainsKey(key)) workSpace.ShowCustomReference = (bool)dict[key];
            key = "CustomAxisX";
            if (dict.ContainsKey(key)) workSpace.CustomAxisX = (double)dict[key];
            key = "CustomAxisY";
            if (dict.ContainsKey(key)) workSpace.CustomAxisY = (double)dict[key];
            key = "CustomAxisZ";
            if (dict.ContainsKey(key)) workSpace.CustomAxisZ = (double)dict[key];
            key = "CustomAxisC";
            if (dict.ContainsKey(key)) workSpace.CustomAxisC = (double)dict[key];
            key = "CustomAxisB";
            if (dict.ContainsKey(key)) workSpace.CustomAxisB = (double)dict[key];
            key = "CustomAxisA";
            if (dict.ContainsKey(key)) workSpace.CustomAxisA = (double)dict[key];

            // The list is replaced rather than appended to. Saved references whose object id is no
            // longer in the active document are dropped, and reading stops at the first missing
            // index.
            int moldIndex = 0;
            workSpace.MoldObjects = new RhinoList<ObjRef>();
            key = "MoldObjects" + moldIndex.ToString();
            while (dict.ContainsKey(key))
            {
                ObjRef objRef = (ObjRef)dict[key];
                if (RhinoDoc.ActiveDoc.Objects.FindId(objRef.ObjectId) != null)
                {
                    workSpace.MoldObjects.Add(objRef);
                }
                moldIndex++;
                key = "MoldObjects" + moldIndex.ToString();
            }

            key = "Axis7PosX";
            if (dict.ContainsKey(key)) workSpace.Axis7.PosX = (double)dict[key];
            key = "Axis7PosY";
            if (dict.ContainsKey(key)) workSpace.Axis7.PosY = (double)dict[key];
            key = "Axis7PosZ";
            if (dict.ContainsKey(key)) workSpace.Axis7.PosZ = (double)dict[key];
            key = "Axis7PosA";
            if (dict.ContainsKey(key)) workSpace.Axis7.PosA = (double)dict[key];
            key = "Axis7PosB";
            if (dict.ContainsKey(key)) workSpace.Axis7.PosB = (double)dict[key];
            key = "Axis7PosC";
            if (dict.ContainsKey(key)) workSpace.Axis7.PosC = (double)dict[key];
            key = "Axis8PosX";
            if (dict.ContainsKey(key)) workSpace.Axis8.PosX = (double)dict[key];
            key = "Axis8PosY";
            if (dict.ContainsKey(key)) workSpace.Axis8.PosY = (double)dict[key];
            key = "Axis8PosZ";
            if (dict.ContainsKey(key)) workSpace.Axis8.PosZ = (double)dict[key];
            key = "Axis8PosA";
            if (dict.ContainsKey(key)) workSpace.Axis8.PosA = (double)dict[key];
            key = "Axis8PosB";
            if (dict.ContainsKey(key)) workSpace.Axis8.PosB = (double)dict[key];
            key = "Axis8PosC";
            if (dict.ContainsKey(key)) workSpace.Axis8.PosC = (double)dict[key];

            key = "RobotProgramName";
            if (dict.ContainsKey(key)) workSpace.RobotProgramName = (string)dict[key];
            key = "RobotProgramFolder";
            // A saved folder that no longer exists is ignored, so the current folder stays in
            // place.
            if (dict.ContainsKey(key) && Directory.Exists((string)dict[key])) workSpace.RobotProgramFolder = (string)dict[key];
            key = "RobotLocation";
            if (dict.ContainsKey(key)) workSpace.RobotLocation = (string)dict[key];
            key = "ToolLocation";
            if (dict.ContainsKey(key)) workSpace.ToolLocation = (string)dict[key];
            key = "Axis7Location";
            if (dict.ContainsKey(key)) workSpace.Axis7Location = (string)dict[key];
            key = "Axis8Location";
            if (dict.ContainsKey(key)) workSpace.Axis8Location = (string)dict[key];

            key = "Axis7IsEnabled";
            if (dict.ContainsKey(key)) workSpace.Axis7.IsEnabled = (bool)dict[key];
            key = "Axis8IsEnabled";
            if (dict.ContainsKey(key)) workSpace.Axis8.IsEnabled = (bool)dict[key];
            key = "Axis7ZeroReferenceBias";
            if (dict.ContainsKey(key)) workSpace.Axis7.ZeroReferenceBias = (double)dict[key];
            key = "Axis7LinearIKRangeMin";
            if (dict.ContainsKey(key)) workSpace.Axis7.LinearIKRangeMin = (double)dict[key];
            key = "Axis7LinearIKRangeMax";
            if (dict.ContainsKey(key)) workSpace.Axis7.LinearIKRangeMax = (double)dict[key];
            key = "Axis7StartingPosition";
            if (dict.ContainsKey(key)) workSpace.Axis7.StartingPosition = (double)dict[key];
            key = "Axis7FixTCPWhenJog";
            if (dict.ContainsKey(key)) workSpace.Axis7.FixTCPWhenJog = (bool)dict[key];
            key = "Axis7AxisSpeed";
            if (dict.ContainsKey(key)) workSpace.Axis7.AxisSpeed = (double)dict[key];
            key = "Axis7AxisAcceleration";
            if (dict.ContainsKey(key)) workSpace.Axis7.AxisAcceleration = (double)dict[key];
            key = "Axis8ZeroReferenceBias";
            if (dict.ContainsKey(key)) workSpace.Axis8.ZeroReferenceBias = (double)dict[key];
            key = "Axis8LinearIKRangeMin";
            if (dict.ContainsKey(key)) workSpace.Axis8.LinearIKRangeMin = (double)dict[key];
            key = "Axis8LinearIKRangeMax";
            if (dict.ContainsKey(key)) workSpace.Axis8.LinearIKRangeMax = (double)dict[key];
            key = "Axis8StartingPosition";
            if (dict.ContainsKey(key)) workSpace.Axis8.StartingPosition = (double)dict[key];
            key = "Axis8AxisSpeed";
            if (dict.ContainsKey(key)) workSpace.Axis8.AxisSpeed = (double)dict[key];
            key = "Axis8AxisAcceleration";
            if (dict.ContainsKey(key)) workSpace.Axis8.AxisAcceleration = (double)dict[key];

            key = "HomePosition";
            // The setter pushes the home plane into the layers of AddPath.Instance's layups, so
            // only layups loaded before this point receive it.
            if (dict.ContainsKey(key)) workSpace.HomePosition = (Plane)dict[key];
            key = "HomeReferenceType";
            if (dict.ContainsKey(key)) workSpace.HomeReferenceType = (int)dict[key];
            key = "OverrideTCP";
            if (dict.ContainsKey(key)) workSpace.OverrideTCP = (bool)dict[key];
            key = "OverrideBase";
            if (dict.ContainsKey(key)) workSpace.OverrideBase = (bool)dict[key];
            key = "CutOnTheFly";
            if (dict.ContainsKey(key)) workSpace.CutOnTheFly = (bool)dict[key];
            key = "WorldAxisIsVisible";
            if (dict.ContainsKey(key)) workSpace.WorldAxis.Visualization.IsVisible = (bool)dict[key];
            key = "BaseIsVisible";
            if (dict.ContainsKey(key)) workSpace.Base.Visualization.IsVisible = (bool)dict[key];
            return true;
        }
    }
}
