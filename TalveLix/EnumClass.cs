/*
 * Defines the enumerations shared by program generation, planning, robot simulation and the UI,
 * along with three static routines that turn error values into message dialogs through
 * AddPath.ShowMessage. It also defines a mouse callback and a helper type that together track
 * which scene item is highlighted. Each display routine maps one error value to fixed text and
 * then shows a dialog, whether or not a case matched. MouseEvent holds the highlight state as
 * plain properties. MouseHighlightedObject pairs a candidate item with its distance from the
 * pointer, FindClosest picks the nearest candidate, and SetIsHighlighted writes that candidate's
 * state into its owning MouseEvent and, for robot parts and external axes, into the global
 * workspace display properties.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;

using Rhino.Geometry;
using Rhino.Commands;
using Rhino.Collections;
using Rhino.UI;
using Rhino.DocObjects;



namespace TalveLix
{
    #region EnumClass
    /// <summary>
    /// Groups nested enums and message helpers that callers reach as EnumClass.Name; the class
    /// keeps no state of its own.
    /// </summary>
    public class EnumClass
    {
        #region Program
        /// <summary>
        /// Backed by uint with explicit numbers, so each member keeps its value if the list is
        /// reordered. None (0) marks success and is also the default value of an unset field of
        /// this type.
        /// </summary>
        public enum ProgramGenerationError : uint
        {
            None                    = 0,
            ProgramFileWriteError   = 1,
            RobotIOAssignmentError  = 2,
            NullOrEmptyLayerList    = 3,
            NullSurfaceError        = 4,
            ProgramFileNameError    = 5,
            WhiteSpaceInFileNameError = 6,
            DuplicateRobotIOError = 7,
            EmptyLayupError = 8

        };
        /// <summary>
        /// Turns one program generation error into user text and shows it in a dialog titled
        /// "Program Error".
        /// </summary>
        public static void DisplayProgramErrors(ProgramGenerationError errorType)
        {
            // Starts empty so that a value with no case below, such as None, still reaches the
            // dialog call, which then shows empty text.
            string m = String.Empty;
            switch (errorType)
            {
                case ProgramGenerationError.ProgramFileWriteError:
                    m = "Something went wrong!";
                    break;
                case ProgramGenerationError.ProgramFileNameError:
                    m = "Invalid file name or file path";
                    break;
                case ProgramGenerationError.WhiteSpaceInFileNameError:
                    m = "Robot does not allow a space between words in File Name";
                    break;
                case ProgramGenerationError.NullOrEmptyLayerList:
                    m = "No layers planned";
                    break;
                case ProgramGenerationError.RobotIOAssignmentError:
                    m = "Error: Check KUKA IO assignment settings in Program Generation";
                    break;
                case ProgramGenerationError.NullSurfaceError:
                    m = "No surface selected for layup, select the surface and plan layers before program generation";
                    break;
                case ProgramGenerationError.DuplicateRobotIOError:
                    m = "Two or more IO index are the same";
                    break;
                case ProgramGenerationError.EmptyLayupError:
                    m = "No robot frames found. Layup either empty or completely supressed";
                    break;
                default:
                    break;
            }

            // Runs after the switch for every input, so the dialog opens even when no case
            // matched.
            AddPath.ShowMessage(m, "Program Error");
        }
        #endregion Program End

        #region Planner
        /// <summary>
        /// Kinds of robot frame along a path. Because the numbers are explicit, casting a member to
        /// uint gives the same code for each kind regardless of declaration order.
        /// </summary>
        public enum RobotFrameType : uint
        {
            RunwayStart = 0,
            LayupStart = 1,
            LayupEnd = 2,
            Layup = 3,
            Travel = 4,
            Cutting = 5,
            Approach = 6,
            Retract = 7,
            OverTravelEnd = 8,
            OverTravel = 9,
            Runway = 10,
            UnpinchFeed = 11,
            HomeProgStart = 12,
            HomePlyEnd = 13,
            HomeProgEnd = 14
        };

        /// <summary>
        /// A plain int enum with LIN as 0 and PTP as 1 in declaration order.
        /// </summary>
        public enum MotionType
        {
            LIN,
            PTP
        };

        public enum ReferenceTypes
        {
            BaseAxis, RobotBase, WorldAxis, CustomAxis
        };

        /// <summary>
        /// Numbered 0 to 2 in declaration order, since no values are given.
        /// </summary>
        public enum ReturnStrategy
        {
            Linear,
            FollowCurve,
            Custom
        };


        /// <summary>
        /// Planning failure codes. None is 0 and every other member has an explicit number from 1
        /// to 36, so adding codes at the end leaves the existing values unchanged.
        /// </summary>
        public enum PlanningErrors : uint
        {
            None = 0,
            InvalidLayupArea = 1,
            InvalidSequence = 2,
            DrawingError = 3,
            ContourCreationError = 4,
            SplitAtCutError = 5,
            RobotFrameGenerationError = 6,
            OffsetGenerationError = 7,
            InvalidLayupType = 8,
            PreformSurfaceNotFlat = 9,
            TapeGenerationError = 10,
            BoundingBoxError = 11,
            ExceptionError = 12,
            NullCriticalFrameError = 13,
            OverTravelPathError = 14,            
            ApproachPathError = 15,
            RetractPathError = 16,            
            PreCutPathError = 17,            
            PostCutPathError = 18,
            TravelPathError = 19,
            CutPointError = 20,
            LayupStartPointError = 21,
            LayupEndPointError = 22,
            OverTravelEndPointError = 23,
            PlanningAborted = 24,
            EmptyLayupList = 25,
            ReferenceCurveError = 26,
            InvalidBoundaryArea = 27,
            LayupNotFound=28,
            InvalidPrePlannedToolPaths=29,
            OverTravelGenerationFailed=30,
            RunwayGenerationFailed=31,
            RunwayPointError=32,
            RunwayPathError=33,
            RunwayBoundaryNull=34,
            ManufacturingExcessBoundaryNull=35,
            InvalidInitialToolPath=36

        }

        /// <summary>
        /// Shows a planning error for one layer. layupNumber is zero-based and the title adds one,
        /// so index 0 appears as "Planning Error in Layer 1".
        /// </summary>
        public static void DisplayPlanningErrors(PlanningErrors errorType, int layupNumber)
        {
            // Stays empty for values with no case, such as None, and the dialog then opens with no
            // message text.
            string m = String.Empty;
            switch (errorType)
            {
                case PlanningErrors.InvalidLayupArea:
                    m = "Invalid Layup Area";
                    break;
                case PlanningErrors.InvalidBoundaryArea:
                    m = "Invalid Boundary Area";
                    break;
                case PlanningErrors.InvalidSequence:
                    // The "\n\n" splits the text into two paragraphs, and the second tells the
                    // user how to get past the sequence check in pre-planned mode.
                    m = "Invalid Ply Sequence.\n\nIf planner mode is set to 'Pre-Planned Toolpaths', add a single ply of random orientation to the sequence";
                    break;
                case PlanningErrors.ContourCreationError:
                    m = "Error in generating contours";
                    break;
                case PlanningErrors.DrawingError:
                    m = "Error during drawing passes";
                    break;
                case PlanningErrors.SplitAtCutError:
                    m = "Error during splitting the parent pass";
                    break;
                case PlanningErrors.RobotFrameGenerationError:
                    m = "Error during generating robot position frames";
                    break;
                case PlanningErrors.OffsetGenerationError:
                    m = "Error during offset generation of selected layup surface";
                    break;
                case PlanningErrors.InvalidLayupType:
                    m = "Invalid Layup Type selected";
                    break;
                case PlanningErrors.PreformSurfaceNotFlat:
                    m = "One or more surfaces are non-flat. Curved surface support coming soon";
                    break;
                case PlanningErrors.TapeGenerationError:
                    m = "Error generating tapes";
                    break;
                case PlanningErrors.BoundingBoxError:
                    m = "Bounding Box for the layup surface not found";
                    break;
                case PlanningErrors.ExceptionError:
                    m = "Planning encountered an exception";
                    break;
                case PlanningErrors.NullCriticalFrameError:
                    m = "Unable to locate critical planning frames";
                    break;

                case PlanningErrors.OverTravelPathError:
                    m = "Error generating Overtravel Path";
                    break;

                case PlanningErrors.RunwayPathError:
                    m = "Error generating Runway Path";
                    break;

                case PlanningErrors.ApproachPathError:
                    m = "Error generating Approach Path";
                    break;

                case PlanningErrors.RetractPathError:
                    m = "Error generating Retract Path";
                    break;

                case PlanningErrors.PreCutPathError:
                    m = "Error generating pre-cut Path";
                    break;

                case PlanningErrors.PostCutPathError:
                    m = "Error generating post-cut Path";
                    break;

                case PlanningErrors.TravelPathError:
                    m = "Error generating Travel Path";
                    break;

                case PlanningErrors.CutPointError:
                    m = "Error calculating cutting point";
                    break;

                case PlanningErrors.RunwayPointError:
                    m = "Error calculating runway start point";
                    break;

                case PlanningErrors.LayupStartPointError:
                    m = "Error calculating layup start point";
                    break;

                case PlanningErrors.LayupEndPointError:
                    m = "Error calculating layup end point";
                    break;

                case PlanningErrors.OverTravelEndPointError:
                    m = "Error calculating overtravel end point";
                    break;

                case PlanningErrors.PlanningAborted:
                    m = "Planning Aborted";
                    break;

                case PlanningErrors.ReferenceCurveError:
                    m = "Error generating a reference curve";
                    break;

                case PlanningErrors.LayupNotFound:
                    m = "Layup not found in the list";
                    break;
                case PlanningErrors.InvalidPrePlannedToolPaths:
                    m = "Invalid Pre-Planned Toolpaths Curves";
                    break;
                case PlanningErrors.RunwayBoundaryNull:
                    m = "Cannot plan runway if boundary area is not selected";
                    break;
                case PlanningErrors.ManufacturingExcessBoundaryNull:
                    m = "Cannot plan manufacturing excess if boundary area is not selected";
                    break;
                case PlanningErrors.RunwayGenerationFailed:
                    m = "Could not generate path for runway";
                    break;
                case PlanningErrors.OverTravelGenerationFailed:
                    m = "Could not generate path for overtravel";
                    break;
                default:
                    break;
            }
            // The addition happens before ToString, so layupNumber 2 gives the title "Planning
            // Error in Layer 3".
            AddPath.ShowMessage(m, "Planning Error in Layer " + (layupNumber+1).ToString());
        }
        
        #endregion Planner End


        #region HeaterMode

        /// <summary>
        /// The explicit values mean that casting to int gives 0 for IRLamp and 1 for Humm3.
        /// </summary>
        public enum HeaterType
        {
            IRLamp = 0,
            Humm3 = 1
        };

        #endregion HeaterMode End

        #region PickComponentMode


        /// <summary>
        /// Numbered 0 to 3 in declaration order, with AutoPlan as the default value.
        /// </summary>
        public enum PlannerMode
        {
            AutoPlan, PrePlanned, Winding, Experimental
        }

        /// <summary>
        /// All is a separate value, not a combination of flags. The enum has no Flags attribute, so
        /// LayupArea | BoundaryArea evaluates to 1, which is BoundaryArea, not All.
        /// </summary>
        public enum SurfaceType
        {
            LayupArea = 0, BoundaryArea = 1, All = 2
        }

        /// <summary>
        /// UniformFrameDistance is 0 and therefore the default value of an unset field.
        /// </summary>
        public enum FramePlanningStrategy
        {
            UniformFrameDistance, CurvatureBased
        }

        /// <summary>
        /// Backed by uint without explicit numbers, so DryFiber, Prepregs and Thermoplastic take 0,
        /// 1 and 2 in order, and reordering them changes their numeric values.
        /// </summary>
        public enum MaterialType : uint
        {
            DryFiber,
            Prepregs,
            Thermoplastic
        }

        /// <summary>
        /// AutoZeroDir is 0 and therefore the default value of an unset field.
        /// </summary>
        public enum LayerReferenceCurveMethod
        {
            AutoZeroDir,
            AutoGeodesic,
            Custom
        }

        #endregion PickComponentMode End

        #region ZeroDirMode
        /// <summary>
        /// ThreePoint is 0 and therefore the default value of an unset field.
        /// </summary>
        public enum ZeroDirectionSelectionMethod
        {
            ThreePoint, EdgeSurface, EdgeEdge
        }

        #endregion ZeroDirMode End

        #region PickRobotMode

        /// <summary>
        /// A single value per variable, because this is not a flags enum. Highlighted and Static
        /// therefore replace a limit or reach state rather than adding to it.
        /// </summary>
        public enum RobotState
        {
            Normal,
            AxisSoftLimitHit,
            AxisHardLimitHit,
            CloseToSingularity,
            WorkSpaceViolation,
            OutOfReach,
            Highlighted,
            Static
        }

        /// <summary>
        /// ShortestDistance is first and therefore the default value of an unset field.
        /// </summary>
        public enum RotaryExternalAxisIKPreference
        {
            ShortestDistance,
            PositiveDirectionOnly,
            NegativeDirectionOnly
        }

        /// <summary>
        /// Member names are the unit labels themselves, so calling ToString on a member yields "mm"
        /// or "deg".
        /// </summary>
        public enum ExternalAxisUnits
        {
            mm,
            deg
        }

        /// <summary>
        /// The per-axis counterpart of RobotState, with soft and hard limits each split into a min
        /// side and a max side.
        /// </summary>
        public enum AxisState
        {
            Normal,
            SoftMinLimit,
            SoftMaxLimit,
            HardMinLimit,
            HardMaxLimit,
            Highlighted,
            Static
        }

        /// <summary>
        /// None is last, so its numeric value is 4, and the default value 0 is LinearTrack rather
        /// than None.
        /// </summary>
        public enum RobotExternalAxisType
        {
            LinearTrack, Mandrel, TurnTable, HArm, None
        }

        /// <summary>
        /// Eight pose configuration codes, numbered 0 to 7 in declaration order.
        /// </summary>
        public enum RobotPoseConfig
        {
            FUN,FUF,FDN,FDF,RUN,RUF,RDN,RDF
        }

        public enum RobotSimulationError
        {
            None,
            ParentLayupEmpty,
            ForwardKinematicsInvalidMode,
            NullJointMesh,
            PoseSetupError,
            OutOfReach,
            ExternalAxisForwardKinematicsError
        }

        /// <summary>
        /// Maps simulation errors to text under the title "Robot Simulation Generation Error". None
        /// and OutOfReach have no case here, so they produce a dialog with empty text.
        /// </summary>
        public static void DisplayRobotSimulationErrors(RobotSimulationError errorType)
        {
            string m = String.Empty;
            switch (errorType)
            {
                case RobotSimulationError.ForwardKinematicsInvalidMode:
                    m = "Invalid Robot mode";
                    break;
                case RobotSimulationError.NullJointMesh:
                    m = "One or more robot joint mesh are not defined";
                    break;
                case RobotSimulationError.ParentLayupEmpty:
                    m = "Layup is either empty or null";
                    break;
                case RobotSimulationError.PoseSetupError:
                    m = "Something went wrong in generating robot poses";
                    break;
                case RobotSimulationError.ExternalAxisForwardKinematicsError:
                    m = "No valid geometry detected as part of Axis 7 or 8";
                    break;
                default:
                    break;
            }

            AddPath.ShowMessage(m, "Robot Simulation Generation Error");
        }

        /// <summary>
        /// None is 0, the default value of an unset field.
        /// </summary>
        public enum PoseStatus
        {
            None,
            RobotAxisLimitHit,
            PoseOutOfRange,
            RobotSoftwareLimitHit
        }
        #endregion PickRobotMode End

        #region Pick Component Mode

        /// <summary>
        /// Actions offered by a context menu. Most come as show and hide pairs, while FlipDirection
        /// and FlipTapeOrder stand alone.
        /// </summary>
        public enum ContextMenuCommonActions
        {
            Show,
            Hide,
            Supress,
            Unsupress,
            ShowFrames,
            HideFrames,
            ShowMotionPath,
            HideMotionPath,
            ShowPassNumber,
            HidePassNumber,
            FlipDirection,
            FlipTapeOrder,
            ShowTapeGeometries,
            HideTapeGeometries,
            ShowTapeEdges,
            HideTapeEdges
        }
        #endregion Pick Component Mode End

  
    }
    #endregion EnumClass End

    /// <summary>
    /// A Rhino mouse callback that records whether the pointer is inside a viewport. It also
    /// carries the highlight flags that MouseHighlightedObject.SetIsHighlighted writes.
    /// </summary>
    public class MouseEvent : MouseCallback
    {
        /// <summary>
        /// A shared instance created when the type is first used. The constructor is still public,
        /// so other instances can exist, each with its own separate state.
        /// </summary>
        public static MouseEvent Instance = new MouseEvent();
        
        /// <summary>
        /// Set on mouse enter and cleared on mouse leave, so readers of PauseAnimation see true
        /// between an enter and the matching leave.
        /// </summary>
        private bool pauseAnimation;
        public bool PauseAnimation
        {
            get { return pauseAnimation; }
            set { pauseAnimation = value; }
        }
        private bool mouseInViewport;

        private RhinoList<MouseHighlightedObject> highlightedObjects;

        /// <summary>
        /// Set together with HighlightedPass by SetIsHighlighted for the Pass case.
        /// </summary>
        private bool isPassHighlighted;
        public bool IsPassHighlighted
        {
            get { return isPassHighlighted; }
            set { isPassHighlighted = value; }
        }

        /// <summary>
        /// Written by SetIsHighlighted for the robot base and for axes A1 to A6.
        /// </summary>
        private bool isRobotHighlighted;
        public bool IsRobotHighlighted
        {
            get { return isRobotHighlighted; }
            set { isRobotHighlighted = value; }
        }

        /// <summary>
        /// Written only by the ExternalAxisE1 case of SetIsHighlighted, independent of
        /// IsRobotHighlighted.
        /// </summary>
        private bool isE1Highlighted;
        public bool IsE1Highlighted
        {
            get { return isE1Highlighted; }
            set { isE1Highlighted = value; }
        }

        private bool isE2Highlighted;
        public bool IsE2Highlighted
        {
            get { return isE2Highlighted; }
            set { isE2Highlighted = value; }
        }

        /// <summary>
        /// Set to the pass being highlighted and set back to null when that pass is unhighlighted,
        /// so null means no pass is currently highlighted through SetIsHighlighted.
        /// </summary>
        private Pass highlightedPass;
        public Pass HighlightedPass
        {
            get { return highlightedPass; }
            set { highlightedPass = value; }
        }

        /// <summary>
        /// 0 for the robot base, a pass, E1, E2 and any unmatched type; 1 to 6 for axes A1 to A6,
        /// as set by SetIsHighlighted.
        /// </summary>
        private int highlightedAxisNo;
        public int HighlightedAxisNo
        {
            get { return highlightedAxisNo; }
            set { highlightedAxisNo = value; }
        }

        /// <summary>
        /// Starts with animation running, the pointer marked outside, and an empty candidate list.
        /// The highlight flags keep their default of false, and HighlightedPass stays null.
        /// </summary>
        public MouseEvent()
        {
            pauseAnimation = false;
            mouseInViewport = false;
            highlightedObjects = new RhinoList<MouseHighlightedObject>();
        }

        /// <summary>
        /// Entering a viewport pauses animation and marks the pointer as inside.
        /// </summary>
        protected override void OnMouseEnter(MouseCallbackEventArgs e)
        {
            base.OnMouseHover(e);
            pauseAnimation = true;
            mouseInViewport = true;
        }

        /// <summary>
        /// Leaving reverses both flags that were set on enter.
        /// </summary>
        protected override void OnMouseLeave(MouseCallbackEventArgs e)
        {
            base.OnMouseLeave(e);
            pauseAnimation = false;
            mouseInViewport = false;
        }
        protected override void OnMouseUp(MouseCallbackEventArgs e)
        {

            
            
        }

        protected override void OnMouseDown(MouseCallbackEventArgs e)
        {
            


        }

        protected override void OnMouseDoubleClick(MouseCallbackEventArgs e)
        {

            
        }

        protected override void OnMouseMove(MouseCallbackEventArgs e)
        {
            
        }
        
    }

    /// <summary>
    /// One candidate under the pointer. It records what kind of item it is, the item itself, its
    /// distance from the pointer, and the MouseEvent that receives its highlight state.
    /// </summary>
    public class MouseHighlightedObject
    {
        /// <summary>
        /// SetIsHighlighted branches on this value to decide which flags to write and how to cast
        /// SourceTag.
        /// </summary>
        public enum HighlightedObjectType
        {
            Pass,
            RobotBase,
            RobotA1,
            RobotA2,
            RobotA3,
            RobotA4,
            RobotA5,
            RobotA6,
            ExternalAxisE1,
            ExternalAxisE2,
            RhinoObjectBrep,
            RhinoObjectCurve,
        }

        /// <summary>
        /// Used by FindClosest to rank candidates, where a smaller value means closer to the
        /// pointer.
        /// </summary>
        private double distanceFromPointer;

        private HighlightedObjectType objectType;
        public HighlightedObjectType ObjectType
        {
            get { return objectType; }
            set { objectType = value; }
        }

        /// <summary>
        /// The owner that receives the highlight state. It must be non-null before SetIsHighlighted
        /// runs, because that method writes to it first.
        /// </summary>
        private MouseEvent parentMouseEvent;

        /// <summary>
        /// The item behind this candidate. SetIsHighlighted casts it according to objectType, as a
        /// Pass for the Pass kind.
        /// </summary>
        private object sourceTag;
        public object SourceTag
        {
            get { return sourceTag; }
            set { sourceTag = value; }
        }

        public double DistanceFromPointer
        {
            get { return distanceFromPointer; }
            set { distanceFromPointer = value; }
        }

        /// <summary>
        /// Stores the arguments as given without checking them.
        /// </summary>
        public MouseHighlightedObject(MouseEvent mouseEvent, HighlightedObjectType type, object tag, double dis)
        {
            this.objectType = type;
            this.sourceTag = tag;
            this.distanceFromPointer = dis;
            this.parentMouseEvent = mouseEvent;
        }

        /// <summary>
        /// Returns the candidate with the smallest DistanceFromPointer, or null when the list is
        /// empty.
        /// </summary>
        public static MouseHighlightedObject FindClosest(RhinoList<MouseHighlightedObject> objectList)
        {
            if (objectList.Count <= 0) return null;

            // Seeding with the first item makes the earliest candidate win ties, because the
            // comparison below is strict. For distances 3, 1, 1 the result is the item at index 1.
            MouseHighlightedObject closestObject = objectList.First;
            double currentDistance = closestObject.DistanceFromPointer;
            // Starting at 0 compares the first item with itself, which never changes the choice.
            for (int i = 0; i < objectList.Count; ++i)
            {

                if (objectList[i].DistanceFromPointer < currentDistance)
                {
                    closestObject = objectList[i];
                    currentDistance = closestObject.DistanceFromPointer;
                }
            }

            return closestObject;
        }
        /// <summary>
        /// Applies the highlight when value is true and removes it when false. It writes flags on
        /// the parent MouseEvent and, for robot parts and external axes, on
        /// AddPath.Instance.WorkSpace.DisplayProperties.
        /// </summary>
        public void SetIsHighlighted(bool value)
        {
            // Reset first so that only the robot axis cases leave a nonzero number behind; a pass,
            // the base, E1, E2 and unmatched types all end with 0.
            this.parentMouseEvent.HighlightedAxisNo = 0;
            switch (objectType)
            {
                case HighlightedObjectType.Pass:
                    {

                        // A tag that is not a Pass yields null and skips the whole block, leaving
                        // the parent's state unchanged apart from the axis number reset above.
                        Pass pass = this.sourceTag as Pass;
                        if (pass != null)
                        {
                            
                            // Clearing the reference on false keeps HighlightedPass from pointing
                            // at a pass that is no longer drawn as highlighted.
                            if (value) this.parentMouseEvent.HighlightedPass = pass;
                            else this.parentMouseEvent.HighlightedPass = null;
                            
                            // Sets the visual flag on the pass itself so its drawing reflects the
                            // highlight state.
                            pass.Visualization.IsHighighted = value;

                            this.parentMouseEvent.IsPassHighlighted = value;
                        }
                        break;
                    }
                case HighlightedObjectType.RobotBase:
                    {
                        // The base counts as part of the robot, so it drives IsRobotHighlighted
                        // just as the six axes do.
                        this.parentMouseEvent.IsRobotHighlighted = value;
                        AddPath.Instance.WorkSpace.DisplayProperties.RobotBaseHighlighted = value;
                        this.parentMouseEvent.HighlightedAxisNo = 0;
                        break;
                    }
                case HighlightedObjectType.RobotA1:
                    {
                        this.parentMouseEvent.IsRobotHighlighted = value;
                        // Each axis sets its own display flag, so the workspace can draw that
                        // single link highlighted.
                        AddPath.Instance.WorkSpace.DisplayProperties.A1Highlighted = value;
                        this.parentMouseEvent.HighlightedAxisNo = 1;
                        break;
                    }
                case HighlightedObjectType.RobotA2:
                    {
                        this.parentMouseEvent.IsRobotHighlighted = value;
                        AddPath.Instance.WorkSpace.DisplayProperties.A2Highlighted = value;
                        this.parentMouseEvent.HighlightedAxisNo = 2;
                        break;
                    }
                case HighlightedObjectType.RobotA3:
                    {
                        this.parentMouseEvent.IsRobotHighlighted = value;
                        AddPath.Instance.WorkSpace.DisplayProperties.A3Highlighted = value;
                        this.parentMouseEvent.HighlightedAxisNo = 3;
                        break;
                    }
                case HighlightedObjectType.RobotA4:
                    {
                        this.parentMouseEvent.IsRobotHighlighted = value;
                        AddPath.Instance.WorkSpace.DisplayProperties.A4Highlighted = value;
                        this.parentMouseEvent.HighlightedAxisNo = 4;
                        break;
                    }
                case HighlightedObjectType.RobotA5:
                    {
                        this.parentMouseEvent.IsRobotHighlighted = value;
                        AddPath.Instance.WorkSpace.DisplayProperties.A5Highlighted = value;
                        this.parentMouseEvent.HighlightedAxisNo = 5;
                        break;
                    }
                case HighlightedObjectType.RobotA6:
                    {
                        this.parentMouseEvent.IsRobotHighlighted = value;
                        AddPath.Instance.WorkSpace.DisplayProperties.A6Highlighted = value;
                        this.parentMouseEvent.HighlightedAxisNo = 6;
                        break;
                    }
                // External axes use their own flags instead of IsRobotHighlighted and keep the
                // HighlightedAxisNo of 0 set at the top.
                case HighlightedObjectType.ExternalAxisE1:
                    {
                        this.parentMouseEvent.IsE1Highlighted = value;
                        AddPath.Instance.WorkSpace.DisplayProperties.E1Highlighted = value;
                        break;
                    }
                case HighlightedObjectType.ExternalAxisE2:
                    {
                        this.parentMouseEvent.IsE2Highlighted = value;
                        AddPath.Instance.WorkSpace.DisplayProperties.E2Highlighted = value;
                        break;
                    }
                case HighlightedObjectType.RhinoObjectBrep:
                    {
                        var rObject = this.sourceTag as RhinoObject;
                        break;
                    }

            }
        }
    }
}
