/*
 * Holds every setting, surface and planned result of one tape layup, and drives its planning,
 * editing and storage inside Rhino. Users pick layup-area surfaces, boundary surfaces, pre-planned
 * curves and a zero-direction plane through the Select and Define methods. PlanLayup then merges
 * the surfaces, meshes them and checks the inputs. It copies the layup's speeds, heater values and
 * areas into each Layer and asks that layer to plan itself. Many property setters push their value
 * to every layer or refresh the tape, time and weight estimates shown in the AddPath tree, so
 * setting a property can touch layers and the UI. The geometry kept here is a copy of the document
 * objects named by the stored GUIDs; the document event handlers and TransformLayup keep the two
 * in step, and SaveLayup, LoadLayup and Clone move everything through ArchivableDictionary objects
 * keyed by layup number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.Collections;

namespace TalveLix
{
    public partial class Layup : ICloneable
    {
        /// <summary>
        /// Tape geometry fields. TapeWidth is derived from the tow count, tow width and inter-tow
        /// gap, and TotalOffset from the tape width plus the inter-pass gap; the setters below keep
        /// these fields consistent with each other.
        /// </summary>
        private int totalTows;
        private double towWidth;
        private double interTowGap;
        private double tapeWidth;
        private double interPassGap;
        private double totalOffset;
        private double tapeThickness;
        private double minimumPassLength;
        private double minimumCutLength;
        /// <summary>
        /// Kept at 1 or more by its setter, and both constructors start it at 1.
        /// </summary>
        private int discreatizationCount;
        private double extraInitialFeed;
        private double compactionStroke;
        /// <summary>
        /// A struct, so FlipZeroDirection and TransformLayup change it in place through the field.
        /// Calling a mutating method through the property would only change the copy the getter
        /// returns.
        /// </summary>
        private Rhino.Geometry.Plane zeroDirection;
        private double travelSpeed;
        private double approachSpeed;
        private double toolRotationSpeed;
        private double preCutSpeed;
        private double postCutSpeed;
        private double extrudeSpeed;
        private double runwaySpeed;
        private double homingSpeed;
        private double linearAcceleration;
        private double rotationalAcceleration;
        /// <summary>
        /// One entry per ply angle. Its count times the tape thickness gives LayupThickness, and
        /// SaveLayup writes layer data only when the layer count matches it, except in pre-planned
        /// mode.
        /// </summary>
        private RhinoList<double> layupSequence;
        private Brep layupArea;
        /// <summary>
        /// Parallel to layupAreaSurfacesGuid: index i in both lists refers to the same document
        /// object. FlipAllSurfaceNormals and the undelete handler both depend on this pairing.
        /// </summary>
        private RhinoList<Brep> layupAreaSurfaces;
        private Guid layupAreaGuid;
        private RhinoList<Guid> layupAreaSurfacesGuid;
        private Brep boundarySurfaces;
        private Brep combinedBrep;
        /// <summary>
        /// Parallel to boundaryAreaSurfacesGuid in the same way as the layup area lists.
        /// </summary>
        private RhinoList<Brep> boundaryAreaSurfaces;
        private Guid boundaryAreaGuid;
        private RhinoList<Guid> boundaryAreaSurfacesGuid;
        /// <summary>
        /// Built by TessalateSurfaces. The constructors start these as empty meshes rather than
        /// null, so the IsValid checks in TransformLayup and the mesh check in SaveLayup can run
        /// before any planning.
        /// </summary>
        private Mesh layupAreaMesh;
        private Mesh boundaryAreaMesh;
        private Mesh combinedMesh;
        /// <summary>
        /// The plies of this layup. The speed, acceleration, approach, retract, tilt and
        /// return-strategy setters copy their value into every entry here.
        /// </summary>
        private RhinoList<Layer> layerList;
        private double approachHeight;
        private double approachAngle;
        private double retractHeight;
        private double retractAngle;
        private double firstLayerHeaterIntensity;
        private double heaterIntensity;
        private bool heaterSync;
        private double reducedSpeed;
        private bool supressLayup;
        private bool isOnTopOfPreviousLayup;
        private bool approachHeaterOn;
        private bool preCutHeaterOn;
        private bool postCutHeaterOn;
        private bool retractHeaterOn;
        private bool travelHeaterOn;
        private bool overTravelHeaterOn;
        private bool heaterOnBeforeApproach;
        private bool heaterOnAfterApproach;
        private bool heaterOnAfterRunway;
        private bool heaterOnNever;
        private bool heaterOffAfterCutting;
        private bool heaterOffBeforeOvertravel;
        private bool heaterOffAfterOvertravel;
        private bool heaterOffNever;
        private double heaterOnDelay;
        private double heaterOffDelay;
        private EnumClass.MaterialType tapeMaterial;
        private int layupNumber;
        private bool isFlat;
        private bool staggeringOn;
        private int plannerMode;
        private double overTravelLength;
        private double runwayLength;
        private double unpinchAfterLength;
        private bool feedSync;
        private double totalTapeLength;
        private double manufacturingExcess;
        private double layupThickness;
        private double previousLayupsThickness;
        private LayupVisualization visualization;
        /// <summary>
        /// Curves picked in order by SelectPrePlannedToolPaths, parallel to
        /// prePlannedToolPathsGuid. In pre-planned mode PlanLayup plans only the first layer.
        /// </summary>
        private RhinoList<Curve> prePlannedToolPaths;
        private RhinoList<Guid> prePlannedToolPathsGuid;
        /// <summary>
        /// Set true at the end of a successful PlanLayup, and recomputed by CheckIfValid after
        /// cloning or loading. Several setters only raise the replan flag or refresh the tree while
        /// this is true.
        /// </summary>
        private bool isValid;
        private bool enableSPlanning;
        private double tapeGsm;
        private string layupName;
        private double toolTilt;
        private double staggeringValue;
        private EnumClass.HeaterType heaterType;
        private bool goHomeAfterEachPly;
        private int returnStrategy;
        private int zeroDirectionSelectionMethod;
        /// <summary>
        /// Raised by TapeWidth, RunwayLength and MinimumCutLength when the layup is valid, and
        /// cleared by a successful PlanLayup.
        /// </summary>
        private bool isReplanNeeded;
        private bool isFlipped;
        private Mold layupMold;
        private int manufacturingExcessEnd;

        /// <summary>
        /// Layup Area brep/surface
        /// </summary>
        public Rhino.Geometry.Brep LayupArea
        {
            get { return layupArea; }
            set
            {
                // A null value is ignored and the previous area stays. Code that must clear the
                // area, such as UnplanLayup and UniteSurfaces, writes the field instead.
                if (value != null)
                    layupArea = value;
            }
        }

        /// <summary>
        /// List of Surfaces on the layup area. This is used to check if objects
        /// have moved and the sequence needs to be replanned
        /// </summary>
        public Rhino.Collections.RhinoList<Rhino.Geometry.Brep> LayupAreaSurfaces
        {
            get { return layupAreaSurfaces; }
            set { layupAreaSurfaces = value; }
        }

        /// <summary>
        /// List of GUIDs of surfaces on the layup area. This is used to check if objects
        /// have moved and the sequence needs to be replanned
        /// </summary>
        public RhinoList<Guid> LayupAreaSurfacesGuid
        {
            get { return layupAreaSurfacesGuid; }
            set { layupAreaSurfacesGuid = value; }
        }

        /// <summary>
        /// List of Surfaces on the boundary area. This is used to check if objects
        /// have moved and the sequence needs to be replanned
        /// </summary>
        public Rhino.Collections.RhinoList<Rhino.Geometry.Brep> BoundaryAreaSurfaces
        {
            get { return boundaryAreaSurfaces; }
            set { boundaryAreaSurfaces = value; }
        }

        /// <summary>
        /// List of GUIDs of surfaces on the boundary area. This is used to check if objects
        /// have moved and the sequence needs to be replanned
        /// </summary>
        public RhinoList<Guid> BoundaryAreaSurfacesGuid
        {
            get { return boundaryAreaSurfacesGuid; }
            set { boundaryAreaSurfacesGuid = value; }
        }

        /// <summary>
        /// List of GUIDs of the pre planned toolpath curves
        /// </summary>
        public RhinoList<Guid> PrePlannedToolPathsGuid
        {
            get { return prePlannedToolPathsGuid; }
            set { prePlannedToolPathsGuid = value; }
        }

        /// <summary>
        /// Method used to select the zero direction
        /// </summary>
        public int ZeroDirectionSelectionMethod
        {
            get { return zeroDirectionSelectionMethod; }
            set { zeroDirectionSelectionMethod = value; }
        }

        /// <summary>
        /// Pre planned toolpath curves selected in sequence
        /// </summary>
        public RhinoList<Curve> PrePlannedToolPaths
        {
            get { return prePlannedToolPaths; }
            set { prePlannedToolPaths = value; }
        }

        /// <summary>
        /// GUID of the layup area brep/surface
        /// </summary>
        public Guid LayupAreaGuid
        {
            get { return layupAreaGuid; }
            set { layupAreaGuid = value; }
        }

        /// <summary>
        /// GUID of the boundary area brep/surface
        /// </summary>
        public Guid BoundaryAreaGuid
        {
            get { return boundaryAreaGuid; }
            set { boundaryAreaGuid = value; }
        }

        /// <summary>
        /// The zero degree direction for the layup sequence
        /// </summary>
        public Rhino.Geometry.Plane ZeroDirection
        {
            get { return zeroDirection; }
            set { zeroDirection = value; }
        }

        /// <summary>
        /// Boundary surfaces for extending the milling passes
        /// </summary>
        public Rhino.Geometry.Brep BoundarySurfaces
        {
            get { return boundarySurfaces; }
            set { boundarySurfaces = value; }
        }

        /// <summary>
        /// Number of tows in the machine head
        /// </summary>
        public int TotalTows
        {
            get { return totalTows; }
            set
            {
                totalTows = value;
                // Recomputes the deposited width through the TapeWidth setter. Example: 4 tows of
                // 6.35 with a 0.5 gap give 4 × 6.35 + 3 × 0.5 = 26.9. With 0 tows and no gap the
                // result is 0, which the setter then replaces with 1.0.
                TapeWidth = totalTows * towWidth + (totalTows - 1) * interTowGap;
            }
        }

        /// <summary>
        /// Tow Width of single tow
        /// </summary>
        public double TowWidth
        {
            get { return towWidth; }
            set
            {
                towWidth = value;
                TapeWidth = totalTows * towWidth + (totalTows - 1) * interTowGap;
            }
        }

        /// <summary>
        /// Inter Tow Gap for single tow
        /// </summary>
        public double InterTowGap
        {
            get { return interTowGap; }
            set
            {
                interTowGap = value;
                TapeWidth = totalTows * towWidth + (totalTows - 1) * interTowGap;
            }
        }

        /// <summary>
        /// Effective Tape Width deposited
        /// </summary>
        public double TapeWidth
        {
            get { return tapeWidth; }
            set
            {
                // Widths of zero or below fall back to 1.0, so the stored width itself is never
                // zero or negative.
                if (value > 0)
                    tapeWidth = value;
                else
                    tapeWidth = 1.0;
                // Keeps the pass spacing in step with the width. Example: width 6.35 and gap 0.5
                // give an offset of 6.85.
                TotalOffset = tapeWidth + interPassGap;

                // Only a planned layup is flagged for replanning; an unplanned one has no passes
                // to invalidate.
                if (isValid)
                    IsReplanNeeded = true;
            }
        }

        /// <summary>
        /// Tape thickness in mm
        /// </summary>
        public double TapeThickness
        {
            get { return tapeThickness; }
            set
            {
                // A thickness of zero or below falls back to 0.100.
                if (value > 0)
                    tapeThickness = value;
                else
                    tapeThickness = 0.100;
                // Layup thickness is the number of sequence entries times the tape thickness, e.g.
                // 8 entries at 0.1 give 0.8. It counts LayupSequence, not LayerList.
                LayupThickness = LayupSequence.Count * tapeThickness;
            }
        }

        /// <summary>
        /// Hatching distance between adjacent passes
        /// </summary>
        public double InterPassGap
        {
            get { return interPassGap; }
            set
            {
                interPassGap = value;
                TotalOffset = tapeWidth + interPassGap;
            }
        }

        /// <summary>
        /// Minimum length for a pass to be valid. Passes shorter than this length will be ignored
        /// </summary>
        public double MinimumPassLength
        {
            get { return minimumPassLength; }
            set
            {
                // A value under 1.00 goes back through this setter as 1.00, which then takes the
                // first branch. MinimumCutLength writes the field directly, so it is not held to
                // this floor.
                if(value >= 1.00)
                    minimumPassLength = value;
                else
                    MinimumPassLength = 1.00;
            }
        }

        /// <summary>
        /// Length of the runway at the start of each pass. Only accepted if it does not exceed the minimum cut length
        /// </summary>
        public double RunwayLength
        {
            get { return runwayLength; }
            set
            {
                // The runway is accepted only when it fits inside the minimum cut length. With a
                // cut length of 70, a runway of 40 is stored and a runway of 80 is ignored, so the
                // previous runway stays.
                if (minimumCutLength - value >= 0)
                    runwayLength = value;

                // The replan flag is raised for a valid layup even when the new value was not
                // accepted.
                if (IsValid)
                    IsReplanNeeded = true;
            }
        }

        /// <summary>
        /// Minimum cut length. The minimum pass length is kept 15 above it
        /// </summary>
        public double MinimumCutLength
        {
            get { return minimumCutLength; }
            set
            {
                // Setting the cut length also overwrites the minimum pass length with cut + 15,
                // e.g. 70 gives 85, so any earlier MinimumPassLength value is replaced. The runway
                // is not checked again against the new cut length.
                minimumCutLength = value;
                minimumPassLength = value + 15;

                if (IsValid)
                    IsReplanNeeded = true;
            }
        }

        /// <summary>
        /// Sequence of the layup. Each item in the list represents the angle of the layer with respect to
        /// the zero degree direction
        /// </summary>
        public Rhino.Collections.RhinoList<double> LayupSequence
        {
            get { return layupSequence; }
            set { layupSequence = value; }
        }

        /// <summary>
        /// Type of material used to layup. Prepregs only available here
        /// </summary>
        public EnumClass.MaterialType MaterialType
        { 
          get{return tapeMaterial;}
          set{tapeMaterial = value;}
        }

        /// <summary>
        /// Discreatization points per pass. This decides the number of nodes per pass
        /// </summary>
        public int DiscreatizationCount
        {
            get { return discreatizationCount; }
            // Counts below 1 become 1, so the stored count is never below 1.
            set { if (value < 1) discreatizationCount = 1; else discreatizationCount = value; }
        }

        /// <summary>
        /// Length of the overtravel that is added on the ends of each pass
        /// </summary>
        public double OverTravelLength
        {
            get { return overTravelLength; }
            set { overTravelLength = value; }
        }

        /// <summary>
        /// Tells if the extrusion feed needs to be synced with robot movement
        /// </summary>
        public bool FeedSync
        {
            get { return feedSync; }
            set { feedSync = value; }
        }

        /// <summary>
        /// Stroke length of the pneumatic piston used for compactions
        /// </summary>
        public double CompactionStroke
        {
            get { return compactionStroke; }
            set { compactionStroke = value; }
        }
        
        /// <summary>
        /// Bool to show if the layup will be planned on the exact previous layup's plane
        /// This is used for 2 stack configurations where there is no clearance between the two layups
        /// and the head needs to head down twice the tape thickness for the second layup as opposed to 
        /// only the tape thickness for the first layup
        /// </summary>
        public bool IsOnTopOfPreviousLayup
        {
            get { return isOnTopOfPreviousLayup; }
            set { isOnTopOfPreviousLayup = value; }
        }

        /// <summary>
        /// The value of the heater intensity for each ply. Any value 0<B<=100
        /// </summary>
        public double HeaterIntensity
        {
            get { return heaterIntensity; }
            set { heaterIntensity = value; }
        }

        /// <summary>
        /// Tells if the heater needs to be synced with robot movement
        /// </summary>
        public bool HeaterSync
        {
            get { return heaterSync; }
            set { heaterSync = value; }
        }

        /// <summary>
        /// Path mode of the layup. The modes are:
        /// <para>0 - A Shell</para>
        /// <para>1 - C Curve</para>
        /// </summary>
        public int PlannerMode
        {
            get { return plannerMode; }
            set { plannerMode = value; }
        }

        /// <summary>
        /// Vertical velocity when approaching the part
        /// </summary>
        public double ApproachSpeed
        {
            get { return approachSpeed; }
            set
            {
                // Each layer receives the same value, then the tree labels and estimates are
                // refreshed. While LayerList is empty, only the field changes; the other speed and
                // acceleration setters below follow the same pattern.
                approachSpeed = value;
                LayerList.ForEach(lr =>
                {
                    lr.ApproachSpeed = value;
                });
                RecalculateEstimatedLayupTime();
            }
        }

        /// <summary>
        /// Angular speed of the head rotation motor
        /// </summary>
        public double ToolRotationSpeed
        {
            get { return toolRotationSpeed; }
            set
            {
                toolRotationSpeed = value;
                LayerList.ForEach(lr =>
                {
                    lr.ToolRotationSpeed = value;
                });
                RecalculateEstimatedLayupTime();
            }
        }

        /// <summary>
        /// The feedrate of the robot when precutting starts
        /// </summary>
        public double PreCutSpeed
        {
            get { return preCutSpeed; }
            set
            {
                preCutSpeed = value;
                LayerList.ForEach(lr =>
                {
                    lr.PreCutSpeed = value;
                });
                RecalculateEstimatedLayupTime();
            }
        }

        /// <summary>
        /// The feedrate of the robot when postcutting ends
        /// </summary>
        public double PostCutSpeed
        {
            get { return postCutSpeed; }
            set
            {
                postCutSpeed = value;
                LayerList.ForEach(lr =>
                {
                    lr.PostCutSpeed = value;
                });
                RecalculateEstimatedLayupTime();
            }
        }

        /// <summary>
        /// Linear acceleration of the robot movement
        /// </summary>
        public double LinearAcceleration
        {
            get { return linearAcceleration; }
            set
            {
                linearAcceleration = value;
                LayerList.ForEach(lr =>
                {
                    lr.LinearAcceleration = value;
                });
                RecalculateEstimatedLayupTime();
            }
        }

        /// <summary>
        /// Rotational acceleration of the robot movement
        /// </summary>
        public double RotationalAcceleration
        {
            get { return rotationalAcceleration; }
            set
            {
                rotationalAcceleration = value;
                LayerList.ForEach(lr =>
                {
                    lr.RotationalAcceleration = value;
                });
                RecalculateEstimatedLayupTime();
            }
        }

        /// <summary>
        /// Feedrate at the end of a pass where the the bottom limits approach
        /// </summary>
        public double ReducedSpeed
        {
            get { return reducedSpeed; }
            set
            {
                reducedSpeed = value;
                LayerList.ForEach(lr =>
                {
                    lr.ReducedSpeed = value;
                });
                RecalculateEstimatedLayupTime();
            }
        }

        /// <summary>
        /// Feedrate of the tape regulator during hatch
        /// </summary>
        public double ExtrudeSpeed
        {
            get { return extrudeSpeed; }
            set
            {
                extrudeSpeed = value;
                LayerList.ForEach(lr =>
                {
                    lr.ExtrudeSpeed = value;
                });
                RecalculateEstimatedLayupTime();
            }
        }

        /// <summary>
        /// Feedrate of the regulator during runway
        /// </summary>
        public double RunwaySpeed
        {
            get { return runwaySpeed; }
            set
            {
                runwaySpeed = value;
                LayerList.ForEach(lr =>
                {
                    lr.RunwaySpeed = value;
                });
                RecalculateEstimatedLayupTime();
            }
        }

        /// <summary>
        /// Travel speed between 2 consecutive passes
        /// </summary>
        public double TravelSpeed
        {
            get { return travelSpeed; }
            set
            {
                travelSpeed = value;
                LayerList.ForEach(lr =>
                {
                    lr.TravelSpeed = value;
                });
                RecalculateEstimatedLayupTime();
            }
        }

        /// <summary>
        /// Feedrate of the robot to homing position at the end of the sequence
        /// </summary>
        public double HomingSpeed
        {
            get { return homingSpeed; }
            set
            {
                homingSpeed = value;
                LayerList.ForEach(lr =>
                {
                    lr.HomingSpeed = value;
                });
                RecalculateEstimatedLayupTime();
            }
        }

        /// <summary>
        /// Bool to tell if the layup needs to be replanned
        /// </summary>
        public bool IsReplanNeeded
        {
            get { return isReplanNeeded; }
            set { isReplanNeeded = value; }
        }

        /// <summary>
        /// Bool to tell if the layup drapes or needs to flat layup
        /// </summary>
        public bool IsFlat
        {
            get { return isFlat; }
            set { isFlat = value; }
        }

        /// <summary>
        /// Total offset between adjacent passes (tape width plus inter pass gap)
        /// </summary>
        public double TotalOffset
        {
            get { return totalOffset; }
            set { totalOffset = value; }
        }

        /// <summary>
        /// Bool to tell if the tool head should go home after every ply
        /// </summary>
        public bool GoHomeAfterEachPly
        {
            get { return goHomeAfterEachPly; }
            set { goHomeAfterEachPly = value; }
        }

        /// <summary>
        /// Bool to tell if the layup is valid and not corrupt after a dual layup machine duplication
        /// </summary>
        public bool IsValid
        {
            get { return isValid; }
            set
            {
                isValid = value;
                // Refreshes the tree text, which shows the [Invalid] marker and, for a valid
                // layup, updates the labels of every layer and pass.
                RecalculateEstimatedLayupTime();
            }
        }

        /// <summary>
        /// Bool to tell if the layup is enabled for S Planning
        /// </summary>
        public bool EnableSPlanning
        {
            get { return enableSPlanning; }
            set { enableSPlanning = value; }
        }

        /// <summary>
        /// Total tape length to be laid for this layup
        /// </summary>
        public double TotalTapeLength
        {
            get { return totalTapeLength; }
            set { totalTapeLength = value; }
        }

        /// <summary>
        /// The distance from the start of the pass for the drape region to start. After this distance,
        /// the robot continues to layup the tape, and over hatch everything until a new plane can be estimated
        /// based on the tape thickness and new boundary
        /// </summary>
        public double UnpinchAfterLength
        {
            get { return unpinchAfterLength; }
            set
            {
                unpinchAfterLength = value;
                // A changed unpinch length is written into every pass of a valid layup at once.
                // LoadLayup writes the field directly so this replanning does not run while
                // loading.
                ReplanUnpinchAfterFrames();
            }
        }

        /// <summary>
        /// Name of the layup
        /// </summary>
        public string LayupName
        {
            get { return layupName; }
            set { layupName = value; }
        }

        /// <summary>
        /// Tape areal weight in grams per square metre
        /// </summary>
        public double TapeGsm
        {
            get { return tapeGsm; }
            set
            {
                tapeGsm = value;
                // The weight shown in the tree label depends on gsm, so the text is refreshed.
                RecalculateEstimatedLayupTime();
            }
        }

        /// <summary>
        /// The type of strategy to use when going to the homing/approach position and retracting
        /// </summary>
        public int ReturnStrategy
        {
            get { return returnStrategy; }
            set
            {
                // Assigning the current value returns at once, so the layers are not touched.
                if (returnStrategy == value)
                    return;

                returnStrategy = value;
                ReplanPassRobotFrames();
            }
        }

        /// <summary>
        /// Laminate Number this layup belongs to
        /// </summary>
        public int LayupNumber
        {
            get { return layupNumber; }
            set { layupNumber = value; }
        }

        /// <summary>
        /// The current thickness of the layup at the time of this layup
        /// </summary>
        public double LayupThickness
        {
            get { return layupThickness; }
            set { layupThickness = value; }
        }

        /// <summary>
        /// The thickness of the layers before this layup in the dual machine laminate planning
        /// </summary>
        public double PreviousLayupsThickness
        {
            get { return previousLayupsThickness; }
            set { previousLayupsThickness = value; }
        }

        /// <summary>
        /// LayerList to deposit multiple layers via the Laminator
        /// </summary>
        public Rhino.Collections.RhinoList<Layer> LayerList
        {
            get { return layerList; }
            set { layerList = value; }
        }

        /// <summary>
        /// Bool to show if the layup needs to be ignored in simulation and code generation
        /// </summary>
        public bool SupressLayup
        {
            get { return supressLayup; }
            set
            {
                supressLayup = value;
                // Suppression changes the counted plies and the estimates, so the tree text is
                // refreshed; then the layup numbered one above this one is looked up.
                RecalculateEstimatedLayupTime();
                AdjustAboveLayupForThickness();
            }
        }

        /// <summary>
        /// Visualization settings for the current layup
        /// </summary>
        public LayupVisualization Visualization
        {
            get { return visualization; }
            set { visualization = value; }
        }

        /// <summary>
        /// The height of the head from the start point (in mm)
        /// </summary>
        public double ApproachHeight
        {
            get { return approachHeight; }
            set
            {
                approachHeight = value;
                // Every layer is brought to all four of the layup's approach and retract values,
                // not only the one that changed.
                ReplanApproachRetract();
            }
        }

        /// <summary>
        /// The rotation of the head to approach the part
        /// </summary>
        public double ApproachAngle
        {
            get { return approachAngle; }
            set
            {
                approachAngle = value;
                ReplanApproachRetract();
            }
        }

        /// <summary>
        /// The height of the head from the end point (in mm)
        /// </summary>
        public double RetractHeight
        {
            get { return retractHeight; }
            set
            {
                retractHeight = value;
                ReplanApproachRetract();
            }
        }

        /// <summary>
        /// The rotation of the head to retract from the part
        /// </summary>
        public double RetractAngle
        {
            get { return retractAngle; }
            set
            {
                retractAngle = value;
                ReplanApproachRetract();
            }
        }

        /// <summary>
        /// The bool to tell if the current layup it mirrored
        /// </summary>
        public bool IsFlipped
        {
            get { return isFlipped; }
            set { isFlipped = value; }
        }

        /// <summary>
        /// Mold properties for the current layup
        /// </summary>
        public Mold LayupMold
        {
            get { return layupMold; }
            set { layupMold = value; }
        }

        /// <summary>
        /// Manufacturing excess length after the end of each layer
        /// </summary>
        public double ManufacturingExcess
        {
            get { return manufacturingExcess; }
            set { manufacturingExcess = value; }
        }

        /// <summary>
        /// Whole-number setting. The default constructor sets it to 3, and the copy constructor
        /// copies it from the source.
        /// </summary>
        public int ManufacturingExcessEnd
        {
            get { return manufacturingExcessEnd; }
            set { manufacturingExcessEnd = value; }
        }

        /// <summary>
        /// Mesh object for the layup area
        /// </summary>
        public Rhino.Geometry.Mesh LayupAreaMesh
        {
            get { return layupAreaMesh; }
            set { layupAreaMesh = value; }
        }

        /// <summary>
        /// Mesh object for the boundary area
        /// </summary>
        public Rhino.Geometry.Mesh BoundaryAreaMesh
        {
            get { return boundaryAreaMesh; }
            set { boundaryAreaMesh = value; }
        }

        /// <summary>
        /// Combined mesh for both layup and boundary areas
        /// </summary>
        public Rhino.Geometry.Mesh CombinedMesh
        {
            get { return combinedMesh; }
            set { combinedMesh = value; }
        }

        /// <summary>
        /// Combined Neighbouring brep for both layup and boundary areas.
        /// This exists only if the layup and boundary are neighbouring
        /// </summary>
        public Rhino.Geometry.Brep CombinedBrep
        {
            get { return combinedBrep; }
            set { combinedBrep = value; }
        }

        /// <summary>
        /// Tool tilt direction. This tells the direction the end effector faces, i.e., 0 or 180
        /// </summary>
        public double ToolTilt
        {
            get { return toolTilt; }
            set
            {
                toolTilt = value;
                // Every layer takes the new tilt straight away.
                AddToolTiltToLayers();
            }
        }

        /// <summary>
        /// Extra feed of tape at the start of the layup
        /// </summary>
        public double ExtraInitialFeed
        {
            get { return extraInitialFeed; }
            set { extraInitialFeed = value; }
        }

        /// <summary>
        /// Value of staggering variation in percentage of pass length
        /// </summary>
        public double StaggeringValue
        {
            get { return staggeringValue; }
            set
            {
                // Clamped to the range 0 to 100 percent: 150 becomes 100 and −5 becomes 0.
                staggeringValue = Math.Max(0, value);
                staggeringValue = Math.Min(100, staggeringValue);
            }
        }

        /// <summary>
        /// Type of heater LED, IRLamp or IRLED
        /// </summary>
        public EnumClass.HeaterType HeaterType
        {
            get { return heaterType; }
            set { heaterType = value; }
        }

        /// <summary>
        /// Bool to tell when the heater needs to be on in approach
        /// </summary>
        public bool ApproachHeaterOn
        {
            get { return approachHeaterOn; }
            set { approachHeaterOn = value; }
        }

        /// <summary>
        /// Bool to show when the heater needs to be on during precut
        /// </summary>
        public bool PreCutHeaterOn
        {
            get { return preCutHeaterOn; }
            set { preCutHeaterOn = value; }
        }

        /// <summary>
        /// Bool to show when the heater needs to be on during postcut
        /// </summary>
        public bool PostCutHeaterOn
        {
            get { return postCutHeaterOn; }
            set { postCutHeaterOn = value; }
        }

        /// <summary>
        /// Bool to show when the heater needs to be on in retract
        /// </summary>
        public bool RetractHeaterOn
        {
            get { return retractHeaterOn; }
            set { retractHeaterOn = value; }
        }

        /// <summary>
        /// Bool to show when the heater needs to be on in travel
        /// </summary>
        public bool TravelHeaterOn
        {
            get { return travelHeaterOn; }
            set { travelHeaterOn = value; }
        }

        /// <summary>
        /// Bool to show when the heater needs to be on in overtravel
        /// </summary>
        public bool OverTravelHeaterOn
        {
            get { return overTravelHeaterOn; }
            set { overTravelHeaterOn = value; }
        }

        /// <summary>
        /// Bool to show that the staggering of the passes needs to be enabled
        /// </summary>
        public bool StaggeringOn
        {
            get { return staggeringOn; }
            set { staggeringOn = value; }
        }

        /// <summary>
        /// Bool to show when the heater should turn on after approaching the part
        /// </summary>
        public bool HeaterOnAfterApproach
        {
            get { return heaterOnAfterApproach; }
            set { heaterOnAfterApproach = value; }
        }

        /// <summary>
        /// Bool to show when the heater should turn on after starting to move in runway
        /// </summary>
        public bool HeaterOnAfterRunway
        {
            get { return heaterOnAfterRunway; }
            set { heaterOnAfterRunway = value; }
        }

        /// <summary>
        /// Bool to show when the heater should turn off after postcutting (after ring move)
        /// </summary>
        public bool HeaterOffAfterCutting
        {
            get { return heaterOffAfterCutting; }
            set { heaterOffAfterCutting = value; }
        }

        /// <summary>
        /// Bool to show when the heater should turn off before overtravel
        /// </summary>
        public bool HeaterOffBeforeOvertravel
        {
            get { return heaterOffBeforeOvertravel; }
            set { heaterOffBeforeOvertravel = value; }
        }

        /// <summary>
        /// Bool to show when the heater should turn off before retracting from the part
        /// </summary>
        public bool HeaterOffAfterOvertravel
        {
            get { return heaterOffAfterOvertravel; }
            set { heaterOffAfterOvertravel = value; }
        }

        /// <summary>
        /// Delay in turning heater on from the above after option. Positive value turns it off before
        /// the event, and negative value turns it off after the event
        /// </summary>
        public double HeaterOnDelay
        {
            get { return heaterOnDelay; }
            set { heaterOnDelay = value; }
        }

        /// <summary>
        /// Delay in turning heater off from the above after option. Positive value turns it off before
        /// the event, and negative value turns it off after the event
        /// </summary>
        public double HeaterOffDelay
        {
            get { return heaterOffDelay; }
            set { heaterOffDelay = value; }
        }

        /// <summary>
        /// Bool to enable the heater at the start of layup
        /// </summary>
        public bool HeaterOnBeforeApproach
        {
            get { return heaterOnBeforeApproach; }
            set { heaterOnBeforeApproach = value; }
        }

        /// <summary>
        /// Bool to never turn the heater on through out the layup
        /// </summary>
        public bool HeaterOnNever
        {
            get { return heaterOnNever; }
            set { heaterOnNever = value; }
        }

        /// <summary>
        /// Bool to never turn the heater off through out the layup
        /// </summary>
        public bool HeaterOffNever
        {
            get { return heaterOffNever; }
            set { heaterOffNever = value; }
        }

        /// <summary>
        /// The intensity of heater for first layer onto the mold
        /// </summary>
        public double FirstLayerHeaterIntensity
        {
            get { return firstLayerHeaterIntensity; }
            set { firstLayerHeaterIntensity = value; }
        }
        
        /// <summary>
        /// Default Constructor
        /// </summary>
        public Layup()
        {

            // Lists start empty rather than null, so the selection, transform, save and event code
            // can use Count, Contains and IndexOf without null checks.
            layupAreaSurfaces = new RhinoList<Brep>();
            boundaryAreaSurfaces = new RhinoList<Brep>();
            layupAreaSurfacesGuid = new RhinoList<Guid>();
            boundaryAreaSurfacesGuid = new RhinoList<Guid>();

            prePlannedToolPaths = new RhinoList<Curve>();
            prePlannedToolPathsGuid = new RhinoList<Guid>();

            boundarySurfaces = null;
            layupArea = null;
            combinedBrep = null;

            // The derived fields are computed from the defaults: one 6.35 tow with no gaps gives a
            // tape width and total offset of 6.35.
            totalTows = 1;
            towWidth = 6.35;
            interTowGap = 0;
            tapeWidth = totalTows * towWidth + (totalTows - 1) * interTowGap;
            interPassGap = 0;
            totalOffset = tapeWidth + interPassGap;
            tapeThickness = 0.1;

            discreatizationCount = 1;

            travelSpeed = 250;
            preCutSpeed = postCutSpeed = 100;
            approachSpeed = 100;
            runwaySpeed = 30;
            extrudeSpeed = 30;
            homingSpeed = 10;
            toolRotationSpeed = 50;

            overTravelLength = 10;
            runwayLength = 40;
            // Set through the property, so the minimum pass length becomes 85. IsValid is still
            // false here, so no replan is flagged.
            MinimumCutLength = 70;
            supressLayup = false;

            approachHeight = retractHeight = 25;
            approachAngle = 0;
            retractAngle = 0;
            firstLayerHeaterIntensity = 50;
            heaterIntensity = 25;
            compactionStroke = 0;

            heaterSync = false;
            // New layups plan automatically rather than from picked curves.
            plannerMode = (int)EnumClass.PlannerMode.AutoPlan;
            staggeringOn = true;
            
            // Default heater plan: on for approach and both cuts, off for retract, travel and
            // overtravel, switched on after approach and off after overtravel.
            approachHeaterOn = preCutHeaterOn = postCutHeaterOn = true;
            retractHeaterOn = travelHeaterOn = overTravelHeaterOn = false;
            heaterOnAfterApproach = heaterOffAfterOvertravel = true; 
            heaterOnBeforeApproach = heaterOnAfterRunway = false;
            heaterOffAfterCutting = heaterOffBeforeOvertravel = false;

            tapeMaterial = EnumClass.MaterialType.Prepregs;

            feedSync = true;

            totalTapeLength = 0;

            layupNumber = 0;
            layupThickness = previousLayupsThickness = 0;

            linearAcceleration = 200;
            rotationalAcceleration = 50;
            layupSequence = new RhinoList<double>();
            layerList = new RhinoList<Layer>();

            layupAreaGuid = Guid.Empty;
            boundaryAreaGuid = Guid.Empty;

            visualization = new LayupVisualization(this);
            isOnTopOfPreviousLayup = false;
            reducedSpeed = 30;
            enableSPlanning = false;
            
            unpinchAfterLength = 10.00;
            tapeGsm = 300;

            layupName = String.Empty;
            toolTilt = 0;
            heaterType = EnumClass.HeaterType.IRLamp;

            returnStrategy = 0;
            zeroDirectionSelectionMethod = (int)EnumClass.ZeroDirectionSelectionMethod.ThreePoint;

            IsReplanNeeded = false;

            layupMold = new Mold(this);
            manufacturingExcessEnd = 3;

            layupAreaMesh = new Mesh();
            boundaryAreaMesh = new Mesh();
            combinedMesh = new Mesh();

            extraInitialFeed = 0;
        }

        /// <summary>
        /// Copy Constructor
        /// </summary>
        public Layup(Layup source)
        {
            // Copies the tape, speed, heater intensity, approach, retract and mold settings from
            // the source. The copy starts with no surfaces, no layers, an empty sequence, an empty
            // name and layup number 0, so it must be given areas and plies before it can be
            // planned.
            layupAreaSurfaces = new RhinoList<Brep>();
            boundaryAreaSurfaces = new RhinoList<Brep>();
            layupAreaSurfacesGuid = new RhinoList<Guid>();
            boundaryAreaSurfacesGuid = new RhinoList<Guid>();

            prePlannedToolPathsGuid = new RhinoList<Guid>();
            prePlannedToolPaths = new RhinoList<Curve>();

            boundarySurfaces = null;
            layupArea = null;

            tapeWidth = source.tapeWidth;
            interPassGap = source.interPassGap;
            // The offset is rebuilt from the copied width and gap rather than read from the
            // source.
            totalOffset = tapeWidth + interPassGap;
            tapeThickness = source.tapeThickness;
            manufacturingExcess = source.manufacturingExcess;

            discreatizationCount = 1;

            travelSpeed = source.travelSpeed;
            preCutSpeed = source.preCutSpeed;
            postCutSpeed = source.postCutSpeed;
            approachSpeed = source.approachSpeed;
            runwaySpeed = source.runwaySpeed;
            extrudeSpeed = source.extrudeSpeed;
            toolRotationSpeed = source.toolRotationSpeed;

            overTravelLength = source.overTravelLength;
            runwayLength = source.runwayLength;
            homingSpeed = source.homingSpeed;
            // Set through the property, so the copy's minimum pass length is the source's cut
            // length plus 15.
            MinimumCutLength = source.minimumCutLength;
            supressLayup = false;

            approachHeight = source.approachHeight;
            retractHeight = source.retractHeight;
            approachAngle = source.approachAngle;
            retractAngle = source.retractAngle;
            firstLayerHeaterIntensity = source.firstLayerHeaterIntensity;
            heaterIntensity = source.heaterIntensity;
            compactionStroke = source.compactionStroke;
            
            heaterSync = false;
            plannerMode = (int)EnumClass.PlannerMode.AutoPlan;
            // Staggering starts off here, whereas the default constructor turns it on.
            staggeringOn = false;
            approachHeaterOn = preCutHeaterOn = postCutHeaterOn = true;
            retractHeaterOn = travelHeaterOn = overTravelHeaterOn = false;

            tapeMaterial = source.tapeMaterial;

            feedSync = true;

            totalTapeLength = 0;

            layupNumber = 0;
            layupThickness = previousLayupsThickness = 0;

            linearAcceleration = source.linearAcceleration;
            rotationalAcceleration = source.rotationalAcceleration;
            layupSequence = new RhinoList<double>();
            layerList = new RhinoList<Layer>();

            layupAreaGuid = Guid.Empty;
            boundaryAreaGuid = Guid.Empty;

            visualization = new LayupVisualization(this);
            isOnTopOfPreviousLayup = false;
            reducedSpeed = source.reducedSpeed;
            enableSPlanning = false;
            unpinchAfterLength = source.unpinchAfterLength;
            tapeGsm = source.TapeGsm;

            layupName = String.Empty;
            toolTilt = source.toolTilt;

            returnStrategy = source.ReturnStrategy;
            heaterType = source.heaterType;
            zeroDirectionSelectionMethod = source.zeroDirectionSelectionMethod;

            IsReplanNeeded = false;

            layupMold = new Mold(this);

            // The mold reference plane is copied with the Plane copy constructor. The mold offsets
            // and the axis links are copied field by field into the new Mold.
            layupMold.MoldReference = new Plane(source.layupMold.MoldReference);
            layupMold.LinkAxis7 = source.LayupMold.LinkAxis7;
            layupMold.LinkAxis8 = source.LayupMold.LinkAxis8;
            layupMold.MoldX = source.LayupMold.MoldX;
            layupMold.MoldY = source.LayupMold.MoldY;
            layupMold.MoldZ = source.LayupMold.MoldZ;
            layupMold.MoldRx = source.LayupMold.MoldRx;
            layupMold.MoldRy = source.LayupMold.MoldRy;
            layupMold.MoldRz = source.LayupMold.MoldRz;
            manufacturingExcessEnd = source.ManufacturingExcessEnd;

            // The three meshes are the source's own Mesh objects, not copies. Both layups refer to
            // the same meshes until TessalateSurfaces or UnplanLayup gives one of them new meshes.
            layupAreaMesh = source.layupAreaMesh;
            boundaryAreaMesh = source.boundaryAreaMesh;
            combinedMesh = source.combinedMesh;
        }

        /// <summary>
        /// Handler for document transforms; LoadLayup attaches it to each layup it reads. When the
        /// user moves a mold object or one of this layup's tracked surfaces or curves, the other
        /// tracked objects are moved by the same transform and the stored copies are transformed
        /// too.
        /// </summary>
        private void RhinoDoc_BeforeTransformObjects(object sender, RhinoTransformObjectsEventArgs e)
        {
            // A layup that tracks no surfaces or curves ignores every transform.
            if (LayupAreaSurfacesGuid.Count == 0 && boundaryAreaSurfacesGuid.Count == 0 && prePlannedToolPathsGuid.Count == 0)
                return;

            RhinoList<Guid> guids = new RhinoList<Guid>();
            // Collects the transformed objects that concern this layup. The document is already
            // moving these, so they are passed on as exclusions. An id can be added more than
            // once, which Contains tolerates.
            foreach (RhinoObject obj in e.Objects)
            {
                // Moving any mold object in the workspace counts, so the whole layup follows the
                // mold.
                if (AddPath.Instance.WorkSpace.MoldObjects.Select(o => o.ObjectId).Contains(obj.Id))
                    guids.Add(obj.Id);

                if (LayupAreaSurfacesGuid.Contains(obj.Id))
                    guids.Add(obj.Id);

                if (BoundaryAreaSurfacesGuid.Contains(obj.Id))
                    guids.Add(obj.Id);

                if (PrePlannedToolPathsGuid.Contains(obj.Id))
                    guids.Add(obj.Id);
            }
            // Transforms of unrelated objects leave the layup untouched.
            if (guids.Count == 0)
                return;

            TransformLayup(e.Transform, guids);
            // Refreshes the display conduit's lists so the moved geometry is drawn.
            AddPath.Instance.AddPathDisplayConduit.UpdateAllLists();
        }

        /// <summary>
        /// Restores the layup's copy of an undeleted layup area, boundary area surface or pre planned tool path
        /// from the document, e.g. the original object when a transform is undone
        /// </summary>
        private void RhinoDoc_UndeleteRhinoObject(object sender, RhinoObjectEventArgs e)
        {
            // An id may appear in more than one list, and each match is restored on its own.
            int layupIndex = LayupAreaSurfacesGuid.IndexOf(e.ObjectId);
            int boundaryIndex = BoundaryAreaSurfacesGuid.IndexOf(e.ObjectId);
            int toolPathIndex = PrePlannedToolPathsGuid.IndexOf(e.ObjectId);
            if (layupIndex < 0 && boundaryIndex < 0 && toolPathIndex < 0)
                return;

            // The stored copy is replaced by the geometry the document now holds for that id.
            ObjRef obj = new ObjRef(e.ObjectId);
            if (layupIndex >= 0)
                layupAreaSurfaces[layupIndex] = obj.Brep();
            if (boundaryIndex >= 0)
                boundaryAreaSurfaces[boundaryIndex] = obj.Brep();
            if (toolPathIndex >= 0)
                prePlannedToolPaths[toolPathIndex] = obj.Curve();

            AddPath.Instance.AddPathDisplayConduit.UpdateAllLists();
        }

        /// <summary>
        /// Check if all layers are valid. Sets the bool accordingly
        /// </summary>
        public bool CheckIfValid()
        {
            // True only when there is at least one layer and every layer reports valid; an empty
            // layer list counts as invalid.
            if (layerList.Count > 0)
                return layerList.Count(l => l.IsValid) == layerList.Count;
            return false;
        }

        /// <summary>
        /// Flips the entire layup. Called when dual machine position is mirrored
        /// </summary>
        public void FlipLayupDirection(bool value)
        {
            // Does nothing when the flip state already matches or when the layup has no valid
            // plan. Layers already in the requested state are skipped, so no layer is flipped
            // twice.
            if (isFlipped == value || !isValid)
                return;
            LayerList.ForEach(
                layer =>
                {
                    if (layer.IsFlipped != value)
                        layer.FlipLayerDirection(value);
                }
            );

            // The layup's flag is set only after its layers have been handled.
            IsFlipped = value;
        }

        /// <summary>
        /// Checks all settings that are required for planning to start
        /// </summary>
        public EnumClass.PlanningErrors CheckInputErrors()
        {
            // The checks run in order and the first failure is returned, so a missing layup area
            // hides every later problem.
            if (LayupArea == null)
                return EnumClass.PlanningErrors.InvalidLayupArea;
            if (layerList.Count <= 0)
                return EnumClass.PlanningErrors.InvalidSequence;

            // A runway, or an overtravel on any layer, needs boundary surfaces unless the area is
            // flat. Example: a runway of 40 on a curved area with no boundary gives
            // RunwayBoundaryNull, while the same runway on a flat area passes.
            if (RunwayLength > 0 || LayerList.Count(l => l.OvertravelLength > 0) > 0)
                if (BoundarySurfaces == null && !IsFlat)
                    return EnumClass.PlanningErrors.RunwayBoundaryNull;

            // Manufacturing excess follows the same boundary rule.
            if (ManufacturingExcess > 0 && BoundarySurfaces == null && !IsFlat)
                return EnumClass.PlanningErrors.ManufacturingExcessBoundaryNull;
            if (PlannerMode == (int)EnumClass.PlannerMode.PrePlanned)
            {
                // Pre-planned mode needs at least one picked curve that is not null.
                if (prePlannedToolPaths.Count(c => c != null) == 0)
                    return EnumClass.PlanningErrors.InvalidPrePlannedToolPaths;
            }

            return EnumClass.PlanningErrors.None;   //no errors
        }

        /// <summary>
        /// Reset all graphics from the previous sucessfull planning 
        /// </summary>
        public void UnplanLayup()
        {
            // Writes the fields directly, bypassing the LayupArea null guard and the tree refresh
            // in the IsValid setter. The picked surface lists and GUIDs stay, so PlanLayup can
            // rebuild the areas from them.
            this.layupArea = null;
            this.LayupAreaMesh = new Mesh();
            this.boundarySurfaces = null;
            this.BoundaryAreaMesh = new Mesh();
            this.CombinedMesh = new Mesh();

            this.layupThickness = 0;
            this.isValid = false;
            this.totalTapeLength = 0;

            // Every layer loses its passes and has its IsValid set to false.
            this.LayerList.ForEach(l => l.PassList.Clear());

            this.LayerList.ForEach(l => l.IsValid = false);
        }

        /// <summary>
        /// Replans approach, retract height and angle settings for all layers
        /// </summary>
        public void ReplanApproachRetract()
        {
            foreach (Layer l in LayerList)
            {
                // A value is assigned only when it differs, so a layer's setter runs only for
                // values that changed.
                if (l.ApproachAngle != this.ApproachAngle)
                    l.ApproachAngle = this.ApproachAngle;
                if (l.ApproachHeight != this.ApproachHeight)
                    l.ApproachHeight = this.ApproachHeight;
                if (l.RetractHeight != this.RetractHeight)
                    l.RetractHeight = this.RetractHeight;
                if (l.RetractAngle != this.RetractAngle)
                    l.RetractAngle = this.RetractAngle;
            }
        }

        /// <summary>
        /// Offsets the entire layer up or down a certain height 
        /// </summary>
        public void OffsetLayupForThickness(double offset)
        {
            foreach (Layer l in layerList)
            {
                l.OffsetLayerForThickness(offset);
            }
        }

        /// <summary>
        /// Combines the layupArea and boundary SurfacesList into areaMesh
        /// </summary>
        public void TessalateSurfaces()
        {
            // Rebuilds the three meshes from the united breps. The layup and boundary meshes are
            // rebuilt only when their brep exists; otherwise the previous mesh stays. The combined
            // mesh is always rebuilt, either from one joined brep or from the two separate meshes.
            RhinoApp.SetCommandPrompt("Tessalating united surfaces into meshes");
            //tessalate individual surfaces into mesh
            if (layupArea != null)
            {
                // The brep can yield several meshes, so the array is appended into a single mesh.
                Mesh[] meshes = Mesh.CreateFromBrep(layupArea, new MeshingParameters(1.0));
                LayupAreaMesh = new Mesh();
                foreach (Mesh m in meshes)
                {
                    LayupAreaMesh.Append(m);
                }
            }

            if (boundarySurfaces != null)
            {
                BoundaryAreaMesh = new Mesh();
                foreach (Mesh m in Mesh.CreateFromBrep(boundarySurfaces, new MeshingParameters(1.0)))
                {
                    BoundaryAreaMesh.Append(m);
                }
            }

            // Repeats the join that UniteSurfaces does for the All type, at the document's
            // absolute tolerance.
            RhinoList<Brep> breps = new RhinoList<Brep> {layupArea};
            if (boundarySurfaces != null) breps.Add(boundarySurfaces);

            Brep[] b = Brep.JoinBreps(breps, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
            CombinedMesh = new Mesh();
            // Exactly one joined brep means the two areas joined into one piece, which is then
            // meshed as a whole.
            if (b != null && b.Length == 1)
            {
                foreach (Mesh m in Mesh.CreateFromBrep(b[0], new MeshingParameters(1.0)))
                {
                    CombinedMesh.Append(m);
                }
            }
            else
            {
                // Otherwise the separate meshes are appended. The null-conditional makes the test
                // false for a null mesh, and empty meshes are skipped.
                if(LayupAreaMesh?.DisjointMeshCount > 0) 
                    CombinedMesh.Append(LayupAreaMesh);

                if(BoundaryAreaMesh?.DisjointMeshCount > 0)
                    CombinedMesh.Append(BoundaryAreaMesh);
            }
        }

        /// <summary>
        /// Main Layup Planning Function. Starts the planning, makes sure all inputs are valid,
        /// calls all supporting planning functions, calculates estimated layup time, and acts upon
        /// all errors generated while planning
        /// </summary>
        public EnumClass.PlanningErrors PlanLayup()
        {

            try
            {
                // Marked invalid and unflipped at the start, through the fields so no tree refresh
                // runs. Any early return or exception therefore leaves the layup invalid.
                isValid = false;
                isFlipped = false;

                //make meshes
                UniteSurfaces((int)EnumClass.SurfaceType.LayupArea);
                // Order matters: the boundary must be united before the All step joins it with the
                // layup area, and meshing then reads the united breps.
                UniteSurfaces((int)EnumClass.SurfaceType.BoundaryArea);
                UniteSurfaces((int)EnumClass.SurfaceType.All);

                TessalateSurfaces();

                //input check
                var error = CheckInputErrors();
                // Input checks come after uniting because CheckInputErrors tests the united
                // LayupArea and BoundarySurfaces.
                if (error != EnumClass.PlanningErrors.None)
                    return error;

                TotalTapeLength = 0;
                int num = 1;

                // In pre-planned mode only the first layer is planned; otherwise every layer is.
                // Example: three plies in auto mode give three PlanLayer calls.
                if (plannerMode == (int)EnumClass.PlannerMode.PrePlanned)
                    num = 1;
                else
                    num = LayerList.Count;

                // Any layer with a staggering value turns layup-wide staggering on; this method
                // never turns it off.
                if (LayerList.Count(l => l.StaggeringValue > 0) > 0)
                    StaggeringOn = true;

                for (int i = 0; i < num; i++)
                {
                    // Each planned layer is cleared and given the layup's current area, speeds,
                    // accelerations and tilt before planning, so its values match the layup at
                    // plan time.
                    Layer currentLayer = LayerList[i];
                    currentLayer.PassList.Clear();

                    currentLayer.ParentLayup = this;
                    currentLayer.LayerArea = LayupArea;
                    currentLayer.IsStaggered = false;
                    currentLayer.ToolTilt = toolTilt;
                    currentLayer.ApproachSpeed = approachSpeed;
                    currentLayer.PreCutSpeed = preCutSpeed;
                    currentLayer.PostCutSpeed = postCutSpeed;
                    currentLayer.ReducedSpeed = reducedSpeed;
                    currentLayer.TravelSpeed = travelSpeed;
                    currentLayer.ExtrudeSpeed = extrudeSpeed;
                    currentLayer.HomingSpeed = homingSpeed;
                    currentLayer.LinearAcceleration = linearAcceleration;
                    // The first ply onto the mold uses its own intensity. With the defaults, layer
                    // 0 gets 50 and later layers get 25.
                    currentLayer.HeaterIntensity = i == 0 ? firstLayerHeaterIntensity : heaterIntensity;
                    currentLayer.RotationalAcceleration = rotationalAcceleration;
                    currentLayer.ToolRotationSpeed = toolRotationSpeed;
                    currentLayer.RunwaySpeed = runwaySpeed;

                    // In pre-planned mode the picked curves give the direction, so the orientation
                    // angle is set to zero.
                    if (plannerMode == (int)EnumClass.PlannerMode.PrePlanned)
                        currentLayer.LayerOrientation = 0.00;

                    // A null boundary leaves the layer's previous boundary in place.
                    if (BoundarySurfaces != null)
                        currentLayer.BoundaryArea = BoundarySurfaces;

                    error = layerList[i].PlanLayer();
                    
                    // The first failing layer stops planning; the layers after it are neither
                    // cleared nor planned.
                    if (error != EnumClass.PlanningErrors.None)
                        return error;
                    
                    LayupThickness = LayupSequence.Count * TapeThickness;
                }

                // After planning, the first ply is shown without its motion path.
                LayerList.First.Visualization.ShowLayer = true;
                LayerList.First.Visualization.ShowMotionPath = false;

                EstimateLayupTime(out var hrs, out var mins);

                isValid = true;
                IsReplanNeeded = false;

                return EnumClass.PlanningErrors.None;
            }
            catch (Exception exp)
            {
                // Whatever the cause, the view model's planning flag is cleared and the layup is
                // left invalid.
                AddPath.Instance.AddPathViewModel.PlanningOn = false;
                isValid = false;
                // An aborted planning thread arrives as ThreadAbortException and is reported as an
                // abort instead of being shown to the user.
                if (exp.GetType() == typeof(ThreadAbortException))
                    return EnumClass.PlanningErrors.PlanningAborted;
                AddPath.ShowMessage(exp.ToString(), "Runtime Error Occured");
                return EnumClass.PlanningErrors.ExceptionError;
            }
        }

        /// <summary>
        /// Switch between layerup area or boundary area surfaces and flip all its surface's normals
        /// </summary>
        public void FlipAllSurfaceNormals(int type)
        {
            // Loops over the GUID list count and flips the stored surface at each index, which
            // relies on the surface and GUID lists having equal length.
            switch (type)
            {
                case (int)EnumClass.SurfaceType.LayupArea:
                    for (int i = 0; i < LayupAreaSurfacesGuid.Count; i++)
                        FlipSurfaceNormal(type, i);
                    break;
                case (int)EnumClass.SurfaceType.BoundaryArea:
                    for (int i = 0; i < BoundaryAreaSurfacesGuid.Count; i++)
                        FlipSurfaceNormal(type, i);
                    break;
            }
        }

        /// <summary>
        /// Switch between layerup area or boundary area surfaces and flip their surface's normals
        /// </summary>
        public void FlipSurfaceNormal(int type, int index)
        {
            switch (type)
            {
                case (int)EnumClass.SurfaceType.LayupArea:
                    // Flips the stored Brep's normals; a null entry is skipped. Any other type
                    // value, including All, does nothing.
                    layupAreaSurfaces[index]?.Flip();
                    break;
                case (int)EnumClass.SurfaceType.BoundaryArea:
                    boundaryAreaSurfaces[index]?.Flip();
                    break;
            }
        }

        /// <summary>
        /// Flips a single tangent
        /// </summary>
        /// <param name="index"></param>
        public void FlipTangent(int index)
        {
            // Reverses the stored curve's direction; a null entry is skipped.
            prePlannedToolPaths[index]?.Reverse();
        }

        public void FlipTangents()
        {
            for (int i = 0; i < PrePlannedToolPaths.Count; i++)
                FlipTangent(i);
        }

        /// <summary>
        /// Rotated the zero direction along a particular axis (sign is the direction)
        /// </summary>
        public void FlipZeroDirection(int axisNum, int sign)
        {
            // The sign is reduced to +1 or −1, and 0 becomes +1; for example, −7 becomes −1. A
            // half turn either way gives the same orientation.
            if (sign != 0)
                sign = sign / Math.Abs(sign); // normalize sign
            sign = sign == 0 ? 1 : sign; // convert sign from 0 to 1

            // rotate the zero direction along the required axis
            switch (axisNum)
            {
                // Axis 0 turns the plane half a turn about its own Y axis, reversing X and Z. Axes
                // 1 and 2 both turn it about X, reversing Y and Z. Any other axis number changes
                // nothing.
                case 0:
                    // Rotate is called on the field, so the struct is changed in place.
                    zeroDirection.Rotate(Math.PI * sign, zeroDirection.YAxis, zeroDirection.Origin);
                    break;
                case 1:
                    zeroDirection.Rotate(Math.PI * sign, zeroDirection.XAxis, zeroDirection.Origin);
                    break;
                case 2:
                    zeroDirection.Rotate(Math.PI * sign, zeroDirection.XAxis, zeroDirection.Origin);
                    break;
            }
        }

        /// <summary>
        /// Sets the layup and boundary surface variables based on the type selection. If type is all,
        /// sets the combined surface
        /// </summary>
        public bool UniteSurfaces(int type)
        {
            RhinoApp.SetCommandPrompt("Uniting selected layup and boundary surfaces");

            //combine layup surfaces into layup area
            if (type == (int)EnumClass.SurfaceType.LayupArea)
            {
                // Cleared first, so a failed merge leaves no old area behind; CheckInputErrors
                // then reports InvalidLayupArea.
                layupArea = null;

                //show errors if needed
                if (LayupAreaSurfaces.Count == 0)
                    return false;

                // Merging at 0.01 is tried first. If that returns null, a boolean union at 0.1 is
                // tried and its first brep is kept. The user is told only when both fail.
                Brep b = Brep.MergeBreps(LayupAreaSurfaces, 0.01);
                if(b == null)
                {
                    Brep[] bs = Brep.CreateBooleanUnion(LayupAreaSurfaces, 0.1);
                    if(bs == null || bs.Length == 0)
                    {
                        AddPath.ShowMessage("Unable to join different selected surfaces into single coherent surface", "Invalid layup area surfaces");
                        return false;
                    }
                    
                    layupArea = bs.First();
                }
                else
                    layupArea = b;
            }
            //combine boundary surfaces into boundary area
            else if (type == (int)EnumClass.SurfaceType.BoundaryArea)
            {
                boundarySurfaces = null;
                // Having no boundary counts as success only for flat layups, which
                // CheckInputErrors lets run without one.
                if (BoundaryAreaSurfaces.Count == 0)
                    return IsFlat;

                // Boundary pieces are merged at 0.1, with no union fallback.
                Brep b = Brep.MergeBreps(BoundaryAreaSurfaces, 0.1);

                if (b == null) {
                    AddPath.ShowMessage("Unable to join different selected surfaces into single coherent surface", "Invalid boundary area surfaces");
                    return false;
                }
                boundarySurfaces = b;
            }

            //combine that boolean joined layup and boundary areas
            else if(type == (int)EnumClass.SurfaceType.All)
            {
                // combinedBrep is set only when the areas join into exactly one brep; otherwise it
                // keeps whatever it held before.
                if (layupArea != null)
                {
                    RhinoList<Brep> breps = new RhinoList<Brep> {layupArea};
                    if (boundarySurfaces != null) breps.Add(boundarySurfaces);

                    Brep[] b = Brep.JoinBreps(breps, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
                    if (b != null && b.Length == 1)
                        combinedBrep = b[0];
                }
            }
            else
                return false;
            
            return true;
        }

        /// <summary>
        /// Lets you select curves in a sequence that you want to ignore and choose your own order
        /// </summary>
        public bool SelectPrePlannedToolPaths(out RhinoList<Guid> toolPathGuid)
        {
            // The out list holds only the GUIDs added by this call. Curves already tracked are
            // skipped, so picking them again adds no duplicates. Pick order is kept and becomes
            // the order of the paths.
            toolPathGuid = new RhinoList<Guid>();
            try
            {
                // Accepts curves and surface or mesh edges, and whole groups at once.
                // GetMultiple(0, 0) allows any number of picks until Enter.
                GetObject go = new GetObject {GeometryFilter = ObjectType.Curve | ObjectType.EdgeFilter | ObjectType.PolyedgeFilter | ObjectType.MeshEdge, GroupSelect = true ,SubObjectSelect = false, DeselectAllBeforePostSelect = true };
                go.SetCommandPrompt("Select toolpath curves in sequence, Press Enter when done");
            
                go.EnableClearObjectsOnEntry(true);
                GetResult rc = go.GetMultiple(0, 0);
                // Cancel or an empty pick returns false and leaves the lists unchanged.
                if (rc == GetResult.Cancel || rc == GetResult.NoResult)
                {
                    go.Dispose();
                    return false;
                }

                foreach(ObjRef obj in go.Objects())
                {
                    if(obj.Curve() != null)
                    {
                        // Curve and GUID are appended together to keep the two lists parallel.
                        if (!prePlannedToolPathsGuid.Exists(g => g == obj.ObjectId))
                        {
                            prePlannedToolPaths.Add(obj.Curve());
                            prePlannedToolPathsGuid.Add(obj.ObjectId);
                            toolPathGuid.Add(obj.ObjectId);
                            // Newly tracked objects are locked in the document when the layup
                            // display is locked.
                            if(Visualization.IsLocked)
                                RhinoDoc.ActiveDoc.Objects.Lock(obj, true);
                        }
                    }
                }
                
                go.Dispose();

                return true;

            }
            catch(Exception exp)
            {
                AddPath.ShowMessage(exp.ToString(), "Runtime Error Occured");
                return false;
            }
        }

        /// <summary>
        /// Lets you select the surfaces of the layup area
        /// </summary>
        public bool SelectLayupAreaSurface(out RhinoList<Guid> surfaceGuid)
        {
            // IsFlat is recomputed after every call, including a cancelled one, from all the
            // surfaces now tracked.
            bool selected = SelectSurfaces("Select layup area surfaces, Press Enter when done", layupAreaSurfaces, layupAreaSurfacesGuid, out surfaceGuid);
            IsFlat = CheckIfFlat();
            return selected;
        }

        /// <summary>
        /// Check if the layup area surfaces are all planar
        /// </summary>
        public bool CheckIfFlat()
        {
            // Flat only when at least one surface is tracked and every face of every surface is
            // planar; an empty list is not flat.
            return layupAreaSurfaces.Count > 0 && layupAreaSurfaces.All(b => b.Faces.All(f => f.IsPlanar()));
        }

        /// <summary>
        /// Lets you select the surfaces of the boundary area, that the passes are extended onto
        /// </summary>
        public bool SelectBoundaryAreaSurface(out RhinoList<Guid> surfaceGuid)
        {
            return SelectSurfaces("Select boundary area surfaces, Press Enter when done", boundaryAreaSurfaces, boundaryAreaSurfacesGuid, out surfaceGuid);
        }

        /// <summary>
        /// Lets you select surfaces and adds the ones not yet in the given lists
        /// </summary>
        private bool SelectSurfaces(string prompt, RhinoList<Brep> surfaces, RhinoList<Guid> surfacesGuid, out RhinoList<Guid> surfaceGuid)
        {
            // Shared by the layup and boundary pickers. It appends new Breps and their GUIDs to
            // the lists passed in, which are the layup's own lists, and reports the added GUIDs
            // through the out list.
            surfaceGuid = new RhinoList<Guid>();
            try
            {
                GetObject go = new GetObject {GeometryFilter = ObjectType.Surface | ObjectType.Brep, GroupSelect = true, SubObjectSelect = false, DeselectAllBeforePostSelect = true };
                go.SetCommandPrompt(prompt);

                go.EnableClearObjectsOnEntry(true);
                GetResult rc = go.GetMultiple(0, 0);
                if (rc == GetResult.Cancel || rc == GetResult.NoResult)
                {
                    go.Dispose();
                    return false;
                }

                foreach(ObjRef obj in go.Objects())
                {
                    // Picks that are not Breps, and GUIDs already tracked, are skipped.
                    if (obj.Brep() != null && !surfacesGuid.Exists(g => g == obj.ObjectId))
                    {
                        surfaces.Add(obj.Brep());
                        surfacesGuid.Add(obj.ObjectId);
                        surfaceGuid.Add(obj.ObjectId);
                        if (Visualization.IsLocked)
                            RhinoDoc.ActiveDoc.Objects.Lock(obj, true);
                    }
                }

                go.Dispose();

                return true;
            }
            catch(Exception exp)
            {
                AddPath.ShowMessage(exp.ToString(), "Runtime Error Occured");
                return false;
            }
        }

        /// <summary>
        /// Calls a function to define zero direction based on a multiple selection of surfaces and edges
        /// </summary>
        public bool DefineZeroDirection()
        {
            // An unknown selection method returns false without prompting.
            switch (ZeroDirectionSelectionMethod)
            {
                case (int)EnumClass.ZeroDirectionSelectionMethod.ThreePoint:
                    return DefineZeroDir3Point();
                case (int)EnumClass.ZeroDirectionSelectionMethod.EdgeSurface:
                    return DefineZeroDirEdgeSurface();
                case (int)EnumClass.ZeroDirectionSelectionMethod.EdgeEdge:
                    return DefineZeroDirEdgeEdge();
            }

            return false;
        }

        /// <summary>
        /// Sets the zero direction of the layup in 3D space by selecting 2 edges. The first selected edge is
        /// the 0 degree direction
        /// </summary>
        bool DefineZeroDirEdgeEdge()
        {
            // The layup display is unlocked while picking so its own geometry can be selected.
            bool layerLocked = Visualization.IsLocked;
            Visualization.IsLocked = false;

            try
            {
                // If another object pick is running, the '!' keystroke is sent to the main window;
                // in Rhino this cancels the running command so this pick can start.
                if (GetObject.ActiveGetObject(RhinoDoc.ActiveDoc) != null)
                {
                    RhinoApp.SetFocusToMainWindow();
                    RhinoApp.SendKeystrokes("!", false);
                }

                GetObject go = new GetObject { GeometryFilter = ObjectType.Curve | ObjectType.EdgeFilter | ObjectType.PolyedgeFilter, SubObjectSelect = true };
                go.SetCommandPrompt("Select surface edges for 0 direction (first curve) and 90 direction (second curve), Press Enter when done");
                
                GetResult rc = go.GetMultiple(0, 0);
                if (rc == GetResult.Cancel || rc == GetResult.NoResult || rc == GetResult.Nothing)
                {
                    go.Dispose();
                    return false;
                }
                
                // Both edges are needed: the first gives the 0 direction and the second the 90
                // direction.
                if (go.ObjectCount < 2)
                {
                    go.Dispose();
                    return false;
                }
                
                // Only the first two picked edges are used, in pick order.
                Curve e1 = go.Object(0).Curve();
                Curve e2 = go.Object(1).Curve();

                if (e1 == null || e2 == null)
                {
                    Visualization.IsLocked = layerLocked;
                    return false;
                }

                //create reference plane
                Point3d origin = e1.PointAtStart;
                //tweak the origin using an intersection if it exists
                var intersections = Intersection.CurveCurve(e1, e2, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
                // The origin starts at the first edge's start point. It moves to the crossing
                // point only when the edges meet exactly once, for example two edges meeting at a
                // corner.
                if (intersections.Count == 1)
                    origin = intersections.First().PointA;

                Plane p = new Plane { Origin = origin };

                // Each tangent is taken at the point on its edge closest to the origin.
                if (!e1.ClosestPoint(p.Origin, out var t))
                {
                    go.Dispose();
                    Visualization.IsLocked = layerLocked;
                    return false;
                }

                //X axis
                Vector3d xAx = e1.TangentAt(t);
                xAx.Unitize();
                
                if (!e2.ClosestPoint(p.Origin, out t))
                {
                    go.Dispose();
                    Visualization.IsLocked = layerLocked;
                    return false;
                }

                Vector3d yAx = e2.TangentAt(t);
                yAx.Unitize();

                // The two tangents must be perpendicular within the default angle tolerance of
                // IsPerpendicularTo; otherwise the user is told and no plane is set.
                if (!yAx.IsPerpendicularTo(xAx))
                {
                    AddPath.ShowMessage("Could not generate a plane where 0 and 90 are perpendicular to each other", "");
                    return false;
                }
                

                // Each axis is checked by stepping 0.1 from the origin along it and asking whether
                // the edge lies within 0.1 of that point; if it does not, the axis is reversed.
                Point3d testpt = new Line(origin, xAx, 0.1).To;
                if (!e1.ClosestPoint(testpt, out _, 0.1))
                    xAx.Reverse();

                testpt = new Line(origin, yAx, 0.1).To;
                if (!e2.ClosestPoint(testpt, out _, 0.1))
                    yAx.Reverse();

                //set plane
                p.XAxis = xAx;
                p.YAxis = yAx;
                // Z is X × Y, giving a right-handed frame. The axes are assigned directly, with no
                // re-orthogonalizing.
                p.ZAxis = Vector3d.CrossProduct(p.XAxis, p.YAxis);

                //set direction plane
                zeroDirection = p;

                go.Dispose();

                Visualization.IsLocked = layerLocked;

                return true;

            }
            catch (Exception)
            {
                Visualization.IsLocked = layerLocked;
                return false;
            }
        }

        /// <summary>
        /// Sets the zero direction of the layup in 3D space at the center of a curve based
        /// on an edge and the normal of a surface.
        /// </summary>
        bool DefineZeroDirEdgeSurface()
        {
            //disable layer so both surface and layer cannot get selected
            bool layerLocked = Visualization.IsLocked;
            Visualization.IsLocked = false;

            try
            {
                if (GetObject.ActiveGetObject(RhinoDoc.ActiveDoc) != null)
                {
                    RhinoApp.SetFocusToMainWindow();
                    RhinoApp.SendKeystrokes("!", false);
                }

                GetObject go = new GetObject { GeometryFilter = Rhino.DocObjects.ObjectType.Surface, SubObjectSelect = true };
                go.SetCommandPrompt("Select a surface for Z (normal) direction, Press Enter when done");
                
                GetResult rc = go.GetMultiple(0, 0);
                if (rc == GetResult.Cancel || rc == GetResult.NoResult || rc == GetResult.Nothing)
                {
                    go.Dispose();
                    return false;
                }
                
                // Only the first picked surface and its first face are used.
                Brep surface = go.Object(0).Brep();
                if (surface == null)
                {
                    Visualization.IsLocked = layerLocked;
                    return false;
                }

                BrepFace surfaceFace = surface.Faces.First();
                if (surfaceFace == null)
                {
                    Visualization.IsLocked = layerLocked;
                    return false;
                }

                // The same GetObject is reused for the edge pick with a curve and edge filter.
                go.GeometryFilter = ObjectType.Curve | ObjectType.EdgeFilter | ObjectType.PolyedgeFilter;
                go.SubObjectSelect = true;
                go.SetCommandPrompt("Select an edge for zero direction, Press Enter when done");
                
                rc = go.GetMultiple(0, 0);
                if (rc == GetResult.Cancel || rc == GetResult.NoResult || rc == GetResult.Nothing)
                {
                    go.Dispose();
                    Visualization.IsLocked = layerLocked;
                    return false;
                }
                
                // Only the first picked edge is used. Its start point becomes the origin and its
                // start tangent the X axis.
                Curve edge = go.Object(0).Curve();
                if (edge == null)
                {
                    Visualization.IsLocked = layerLocked;
                    return false;
                }

                //generate a plane at the start of the edge and take the surface normal at the closest point on the surface
                Plane p = new Plane { Origin = edge.PointAtStart, XAxis = edge.TangentAtStart };
                p.XAxis.Unitize();

                // The surface normal is sampled at the face point closest to the edge's start.
                surfaceFace.ClosestPoint(p.Origin, out var u, out var v);
                
                Vector3d normal = surfaceFace.NormalAt(u, v);
                normal.Unitize();
                // When the normal is not perpendicular to the edge tangent, it is replaced by a
                // vector perpendicular to the tangent, so Z and X stay at right angles.
                if (!normal.IsPerpendicularTo(p.XAxis))
                    normal.PerpendicularTo(p.XAxis);
                
                // Y is Z × X, giving a right-handed frame with X along the edge and Z along the
                // normal or its replacement.
                p.ZAxis = normal;
                p.YAxis = Vector3d.CrossProduct(p.ZAxis, p.XAxis);

                //set direction plane
                zeroDirection = p;
                
                go.Dispose();

                Visualization.IsLocked = layerLocked;

                return true;

            }
            catch (Exception)
            {
                Visualization.IsLocked = layerLocked;
                return false;
            }
        }

        /// <summary>
        /// Set the zero direction by picking 3 points in space
        /// </summary>
        bool DefineZeroDir3Point()
        {
            try
            {
                // Two rubber-band line picks share one start point: the first line's end sets the
                // 0 direction and the second's end the 90 direction. Example: start (0,0,0), 0 end
                // (10,0,0) and 90 end (0,5,0) give X (1,0,0), Y (0,1,0) and Z (0,0,1).
                GetLine gl = new GetLine { FirstPointPrompt = "Select a start point, press ESC to cancel", SecondPointPrompt = "Select an end point in the zero direction, press ESC to cancel", GetLineMode = GetLineMode.TwoPoint, FeedbackColor = System.Drawing.Color.White };
                if (gl.Get(out Line l0) != Rhino.Commands.Result.Success)
                    return false;
                
                gl.Dispose();

                gl = new GetLine { SecondPointPrompt = "Select an end point in the 90 direction, press ESC to cancel", GetLineMode = GetLineMode.TwoPoint, FeedbackColor = System.Drawing.Color.White };
                // The second pick is anchored at the first line's start, so both directions come
                // from the same origin.
                gl.SetFirstPoint(l0.From);

                if (gl.Get(out Line l90) != Rhino.Commands.Result.Success)
                    return false;

                Plane p = Plane.WorldXY;
                p.Origin = l0.From;

                Vector3d v0 = new Vector3d(l0.To) - new Vector3d(l0.From);
                v0.Unitize();
                Vector3d v1 = new Vector3d(l90.To) - new Vector3d(l90.From);
                v1.Unitize();
            
                // The unit vectors must be perpendicular within the default tolerance; otherwise
                // no plane is set.
                if (!v0.IsPerpendicularTo(v1))
                {
                    AddPath.ShowMessage("Selected 0 and 90 directions are not perpendicular to each other","");
                    return false;
                }

                zeroDirection = new Plane
                {
                    Origin = l0.From,
                    XAxis = v0,
                    YAxis = v1,
                    ZAxis = Vector3d.CrossProduct(v0, v1)
                };

                gl.Dispose();

                return true;

            }
            catch (Exception exp)
            {
                AddPath.ShowMessage(exp.ToString(), "Runtime Error Occured");
                return false;
            }
        }

        /// <summary>
        /// Calculates the weight of this layup based on the area of tape and the tape gsm
        /// </summary>
        private double EstimateLayupWeight()
        {
            // Length and width are in millimetres, so their product is divided by 1,000,000 to get
            // square metres before multiplying by gsm. Example: 100,000 mm of 6.35 mm tape at 300
            // gsm gives 100000 × 6.35 × 300 / 1e6 = 190.5 g. It reads TotalTapeLength, so
            // EstimateTapeLength must run first for a fresh value.
            return TotalTapeLength * TapeWidth *TapeGsm / 1000000;
        }

        /// <summary>
        /// Calculates the length of tape used to manufacture the entire layup, and the above variables. It finds this
        /// information by summing it up for each individual layer
        /// </summary>
        private double EstimateTapeLength()
        {
            double length = 0;
            
            // An invalid layup reports 0 without changing TotalTapeLength.
            if (!IsValid)
                return length;

            // Suppressed plies are left out of the total.
            foreach (Layer l in layerList.Where(l => !l.SupressLayer))
            {
                length += l.EstimateTapeLength();
            }

            // The sum is also stored in TotalTapeLength, which the weight estimate reads.
            TotalTapeLength = length;
            return length;
        }



        /// <summary>
        /// Estimates the total time required to layup the entire part. This value is summation of the estimation
        /// form all individual layers only if they are valid and not suppressed
        /// </summary>
        /// <param name="hours">The first index contains hour value of estimated time</param>
        /// <param name="minutes">The second index contains mins value of estimated time</param>
        private double EstimateLayupTime(out double hours, out double minutes)
        {
            double time = 0; //in seconds
            hours = 0;
            minutes = 0;
            // An invalid layup reports 0 hours and 0 minutes.
            if (!IsValid)
                return time;

            foreach (Layer l in layerList.Where(lr => !lr.SupressLayer))
            {
                time += l.EstimateLayupTime(out _, out _);
            }

            // The total is rounded to whole seconds, and a negative total becomes 0.
            time = Math.Round(Math.Max(time, 0));
            
            // Example: 5,000 s gives 83.33 minutes. The cast truncates this to 83, so hours = 83 /
            // 60 = 1 by integer division and minutes = 83 % 60 = 23.
            minutes = time / 60.00;
            int mins = (int)minutes % 60;
            hours = (int)minutes / 60;

            minutes = mins;

            return time;
        }

        /// <summary>
        /// Transform layup by calling transform on individual surfaces
        /// </summary>
        public void TransformLayup(Transform xform, RhinoList<Guid> excludeGuids)
        {
            //transform all necessary geometry
            LayupAreaSurfacesGuid.ForEach(g =>
            {
                // Document objects are transformed except the excluded ones, which the transform
                // that raised the event is already moving.
                if (!excludeGuids.Contains(g))
                    RhinoDoc.ActiveDoc.Objects.Transform(g, xform, true);
            });

            BoundaryAreaSurfacesGuid.ForEach(g =>
            {
                // A surface tracked as both layup and boundary is moved only once, through the
                // layup loop.
                if (!excludeGuids.Contains(g) && !LayupAreaSurfacesGuid.Contains(g))
                    RhinoDoc.ActiveDoc.Objects.Transform(g, xform, true);
            });

            prePlannedToolPathsGuid.ForEach(g =>
            {
                if (!excludeGuids.Contains(g))
                    RhinoDoc.ActiveDoc.Objects.Transform(g, xform, true);
            });

            // The stored copies and the planned geometry are then moved by the same transform.
            TransformLayup(xform);
        }

        /// <summary>
        /// Transform layup by calling transform on individual surfaces
        /// </summary>
        public void TransformLayup(Transform xform)
        {
            // Moves the stored copies, not the document objects. This covers the areas, picked
            // surfaces and curves, the zero plane and the meshes. It also covers each layer's
            // reference curve and, for a planned layup, every pass's tape, paths, mid points and
            // robot frames.
            if (layupArea != null)
                layupArea.Transform(xform);

            if (boundarySurfaces != null)
                boundarySurfaces.Transform(xform);

            if (combinedBrep != null)
                combinedBrep.Transform(xform);
            

            //transform all lists
            layupAreaSurfaces.ForEach(s => s.Transform(xform));
            boundaryAreaSurfaces.ForEach(s => s.Transform(xform));

            prePlannedToolPaths.ForEach(s => s.Transform(xform));

            zeroDirection.Transform(xform);

            // Meshes are moved only when valid; the empty meshes set by the constructors and
            // UnplanLayup are not valid.
            if (layupAreaMesh.IsValid)
                layupAreaMesh.Transform(xform);
            
            if (boundaryAreaMesh.IsValid)
                boundaryAreaMesh.Transform(xform);
            
            if (combinedMesh.IsValid)
                combinedMesh.Transform(xform);
            
            //transform the layer list if valid (but not if its locked)
            foreach (Layer l in LayerList.Where(l => l != null))
            {
                if(l.ReferenceCurve != null)
                {
                    // The reference curve is duplicated, moved and assigned back rather than moved
                    // in place, so the layer receives a new curve through its setter.
                    Curve duppCrv = l.ReferenceCurve.DuplicateCurve();
                    duppCrv.Transform(xform);
                    l.ReferenceCurve = duppCrv;
                }

                // Pass geometry exists only after planning, so it is moved only while the layup is
                // valid.
                if (IsValid)
                {
                    //transform the passlist if valid (but not when its locked)
                    foreach (Pass p in l.PassList.Where(p => p != null))
                    {
                        foreach (Brep b in p.Visualization.PassTape)
                        {
                            b.Transform(xform);
                        }

                        foreach (Curve c in p.Visualization.PassTapeEdges)
                        {
                            c.Transform(xform);
                        }

                        p.InitialToolPath?.Transform(xform);
                        p.PassContour?.Transform(xform);
                        p.Visualization.ApproachPath?.Transform(xform);
                        p.Visualization.LayupPath?.Transform(xform);
                        p.Visualization.OverTravelPath?.Transform(xform);
                        p.Visualization.PostCutPath?.Transform(xform);
                        p.Visualization.PreCutPath?.Transform(xform);
                        p.Visualization.RetractPath?.Transform(xform);
                        p.Visualization.RunwayPath?.Transform(xform);
                        p.Visualization.TravelPath?.Transform(xform);
                        
                        // Point3d is a struct returned by value, so each mid point is copied,
                        // moved and written back. Transforming the property's result directly
                        // would move only a copy.
                        Point3d t = p.Visualization.ApproachMidPoint;
                        t.Transform(xform);
                        p.Visualization.ApproachMidPoint = t;

                        t = p.Visualization.LayupMidPoint;
                        t.Transform(xform);
                        p.Visualization.LayupMidPoint = t;

                        t = p.Visualization.OverTravelMidPoint;
                        t.Transform(xform);
                        p.Visualization.OverTravelMidPoint = t;

                        t = p.Visualization.PostCutMidPoint;
                        t.Transform(xform);
                        p.Visualization.PostCutMidPoint = t;

                        t = p.Visualization.PreCutMidPoint;
                        t.Transform(xform);
                        p.Visualization.PreCutMidPoint = t;

                        t = p.Visualization.RetractMidPoint;
                        t.Transform(xform);
                        p.Visualization.RetractMidPoint = t;

                        t = p.Visualization.RunwayMidPoint;
                        t.Transform(xform);
                        p.Visualization.RunwayMidPoint = t;

                        t = p.Visualization.TravelMidPoint;
                        t.Transform(xform);
                        p.Visualization.TravelMidPoint = t;

                        foreach (Frame f in p.RobotFramesList)
                            f.Transform(xform);
                    }
                }
            }
        }
        public override string ToString()
        {
            string info = string.Empty;
            // The header shows [F] when flipped and [Invalid] when not planned. A name matching
            // the default pattern is shown as a laminate: layup number 0 named "Layup 1" appears
            // as "Laminate 1". Any other name is shown as is.
            info += (IsFlipped ? "[F] ":"") + (layupName == string.Format("Layup {0}", (LayupNumber + 1)) ?  string.Format("Laminate {0}", (LayupNumber + 1)) : layupName) + " " 
                + (IsValid ? "" : "[Invalid]")+"\n";

            info += string.Format("{0} Plies, ", LayerList.Where(l => !l.SupressLayer).Count());
            // Tape length in millimetres is shown in metres with two decimals. This call also
            // refreshes TotalTapeLength, which the weight line below depends on.
            info += string.Format("Tape Used: {0} m\n", Math.Round(EstimateTapeLength() / 1000.00, 2));
            EstimateLayupTime(out var hr, out var mn);

            info += string.Format("Est. layup time: {0} hrs, {1} mins\n", hr, mn);
            info += string.Format("Est. weight: {0} grams\n", Math.Round(EstimateLayupWeight()));

            return info;
        }

        /// <summary>
        /// Duplicate a layup object. Used in layup selection and dual laminate machine duplication
        /// </summary>
        public object Clone()
        {
            // Copies the settings into a new Layup. The area breps, the boundary brep and the
            // pre-planned curve list are shared with this layup by reference, while the sequence
            // list and zero plane are copied. The surface and GUID lists start empty from the
            // constructor. The heater timing values go through their properties after the field
            // assignments.
            var clone = new Layup()
            {
                approachAngle = this.approachAngle,
                approachHeaterOn = this.approachHeaterOn,
                approachHeight = this.approachHeight,
                approachSpeed = this.approachSpeed,
                boundarySurfaces = this.boundarySurfaces,
                boundaryAreaGuid = this.boundaryAreaGuid,
                compactionStroke = this.compactionStroke,
                discreatizationCount = this.discreatizationCount,
                extrudeSpeed = this.extrudeSpeed,
                feedSync = this.feedSync,
                firstLayerHeaterIntensity = this.firstLayerHeaterIntensity,
                heaterIntensity = this.heaterIntensity,
                heaterSync = this.heaterSync,
                interPassGap = this.interPassGap,
                isFlat = this.isFlat,
                isValid = this.isValid,
                isOnTopOfPreviousLayup = this.isOnTopOfPreviousLayup,
                layupArea = this.layupArea,
                layupAreaGuid = this.layupAreaGuid,
                layupNumber = this.layupNumber,
                layupSequence = new RhinoList<double>(this.layupSequence),
                layupThickness = this.layupThickness,
                linearAcceleration = this.linearAcceleration,
                manufacturingExcess = this.manufacturingExcess,
                minimumCutLength = this.minimumCutLength,
                minimumPassLength = this.minimumPassLength,
                overTravelHeaterOn = this.overTravelHeaterOn,
                overTravelLength = this.overTravelLength,
                plannerMode = this.plannerMode,
                postCutHeaterOn = this.postCutHeaterOn,
                postCutSpeed = this.postCutSpeed,
                preCutSpeed = this.preCutSpeed,
                prePlannedToolPaths = this.prePlannedToolPaths,
                previousLayupsThickness = this.previousLayupsThickness,
                reducedSpeed = this.reducedSpeed,
                retractAngle = this.retractAngle,
                retractHeaterOn = this.retractHeaterOn,
                retractHeight = this.retractHeight,
                rotationalAcceleration = this.rotationalAcceleration,
                runwayLength = this.runwayLength,
                runwaySpeed = this.runwaySpeed,
                staggeringOn = this.staggeringOn,
                supressLayup = this.supressLayup,
                tapeMaterial = this.tapeMaterial,
                tapeThickness = this.tapeThickness,
                tapeWidth = this.tapeWidth,
                toolRotationSpeed = this.toolRotationSpeed,
                totalOffset = this.totalOffset,
                totalTapeLength = this.totalTapeLength,
                travelHeaterOn = this.travelHeaterOn,
                travelSpeed = this.travelSpeed,
                zeroDirection = new Plane(this.zeroDirection),
                enableSPlanning = this.enableSPlanning,
                unpinchAfterLength = this.unpinchAfterLength,
                layupName = this.layupName,

                HeaterOffDelay = this.HeaterOffDelay,
                HeaterOnDelay = this.HeaterOnDelay,
                HeaterOnAfterApproach = this.HeaterOnAfterApproach,
                HeaterOnAfterRunway = this.HeaterOnAfterRunway,
                HeaterOnBeforeApproach = this.HeaterOnBeforeApproach,
                HeaterOffAfterOvertravel = this.HeaterOffAfterOvertravel,
                HeaterOffAfterCutting = this.HeaterOffAfterCutting,
                HeaterOffBeforeOvertravel = this.HeaterOffBeforeOvertravel
            };

            // the clone gets plies of its own, copied as the project file saves and loads them
            var layupDict = new ArchivableDictionary();
            // Each ply is copied by writing it into a scratch dictionary with Layer.SaveLayer and
            // reading it into the clone with Layer.LoadLayer under its layer number, the same path
            // a saved project takes.
            foreach (Layer l in layerList)
            {
                var layerDict = new ArchivableDictionary();
                Layer.SaveLayer(l, ref layerDict, ref layupDict);
                Layer.LoadLayer(l.LayerNumber, ref layupDict, ref clone);
            }
            // Validity is recomputed from the copied plies, replacing the flag copied above. Going
            // through the setter also refreshes the tree text.
            clone.IsValid = clone.CheckIfValid();

            return clone;
        }

        /// <summary>
        /// Passes the return strategy on to all layers
        /// </summary>
        void ReplanPassRobotFrames()
        {
            layerList.ForEach(
                    l =>
                    {
                        l.ReturnStrategy = ReturnStrategy;
                    });
        }

        /// <summary>
        /// Recalculates the estimated layup time 
        /// </summary>
        public void RecalculateEstimatedLayupTime()
        {
            // Any exception is swallowed, so a failed tree refresh never stops the setter that
            // called this.
            try
            {
                // Without a view model there is no tree to update.
                if (AddPath.Instance.AddPathViewModel == null)
                    return;

                //first replace layup with its string
                var layup = AddPath.Instance.AddPathViewModel.Items.
                    FirstOrDefault(l => (int)l.ItemType == (int)LayupItemType.Layup && l.LayupNumber == LayupNumber);
                
                // The layup's tree item is found by item type and layup number; a layup with no
                // tree item is skipped.
                if (layup == null)
                    return;

                var layupIndex = AddPath.Instance.AddPathViewModel.Items.IndexOf(layup);
                // The name comes from ToString, which recomputes the tape length, time and weight.
                AddPath.Instance.AddPathViewModel.Items[layupIndex].Name = this.ToString();
                AddPath.Instance.AddPathViewModel.Items[layupIndex].RoboSimName = ViewModelStaticMethods.GetRoboSimItemName(layup);

                // For an invalid layup only the header is refreshed; layer and pass items are
                // updated only after planning.
                if (!IsValid)
                    return;
                
                foreach (Layer layer in LayerList)
                {
                    // Layer items are matched by LayerNumber and pass items by PassNumber, not by
                    // position.
                    var l = AddPath.Instance.AddPathViewModel.Items[layupIndex].Children.
                        FirstOrDefault(lr => lr.LayerNumber == layer.LayerNumber);

                    if (l != null)
                    {
                        var layerIndex = AddPath.Instance.AddPathViewModel.Items[layupIndex].Children.IndexOf(l);
                        AddPath.Instance.AddPathViewModel.Items[layupIndex].Children[layerIndex].Name = layer.ToString();
                        AddPath.Instance.AddPathViewModel.Items[layupIndex].Children[layerIndex].RoboSimName = ViewModelStaticMethods.GetRoboSimItemName(l);
                        foreach (Pass pass in layer.PassList)
                        {
                            var p = AddPath.Instance.AddPathViewModel.Items[layupIndex].Children[layerIndex].Children.
                                FirstOrDefault(item => item.PassNumber == pass.PassNumber);

                            if (p != null)
                            {
                                var passIndex = AddPath.Instance.AddPathViewModel.Items[layupIndex].Children[layerIndex].Children.IndexOf(p);
                                AddPath.Instance.AddPathViewModel.Items[layupIndex].Children[layerIndex].Children[passIndex].Name = pass.ToString();
                                AddPath.Instance.AddPathViewModel.Items[layupIndex].Children[layerIndex].Children[passIndex].RoboSimName = ViewModelStaticMethods.GetRoboSimItemName(p);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Looks up the layup above this one
        /// </summary>
        void AdjustAboveLayupForThickness()
        {
            // Finds the layup whose number is one above this one in the plugin's layup list.
            var aboveLayup = AddPath.Instance.LayupList.
                Find(lp => lp.LayupNumber == LayupNumber + 1);
        }

        /// <summary>
        /// Recalculates the unpinch point in all the passes based on the runway and unpinch after lengths
        /// </summary>
        void ReplanUnpinchAfterFrames()
        {
            // Only a planned layup has passes to update.
            if (!IsValid)
                return;

            foreach (Layer l in LayerList)
            {
                if (l.IsValid)
                {
                    foreach (Pass p in l.PassList)
                    {
                        // Each pass unpinches after the runway plus the unpinch length; with the
                        // defaults this is 40 + 10 = 50.
                        p.UnpinchPointLength = this.RunwayLength + this.UnpinchAfterLength;
                        // The first pass that fails to replan ends the method, and the views are
                        // not redrawn.
                        if (p.ReplanUnpinchFrame() != EnumClass.PlanningErrors.None)
                            return;
                    }
                }
            }
            AddPath.RedrawViews();
        }

        /// <summary>
        /// Adds the tool tilt to each layer
        /// </summary>
        void AddToolTiltToLayers()
        {
            LayerList.ForEach(
                l =>
                {
                    l.ToolTilt = ToolTilt;
                });
        }

        /// <summary>
        /// This function writes all the layup's settings, surfaces, GUIDs, etc to the RhinoDOC
        /// when it is being saved. This was done so the AddPath plugin could be decoupled from Rhino
        /// and do not require dependancy files
        /// </summary>
        public static bool SaveLayup(Layup layup, ref ArchivableDictionary layupDict, ref ArchivableDictionary mainDict)
        {
            // When the mold is linked to external axis 7 or 8, the view model's
            // DoForwardKinameticsExternalAxis is called for that axis with 0 before anything is
            // written.
            if (layup.LayupMold.LinkAxis7)
                AddPath.Instance.AddPathViewModel.DoForwardKinameticsExternalAxis(7, 0);

            if (layup.LayupMold.LinkAxis8)
                AddPath.Instance.AddPathViewModel.DoForwardKinameticsExternalAxis(8, 0);

            ArchivableDictionary dict = new ArchivableDictionary();

            // Mold data goes into the layup dictionary first, using a scratch dictionary.
            Mold.SaveMoldData(layup.LayupMold, ref dict, ref layupDict);

            layupDict.Set("LayupNumber", layup.LayupNumber);
            layupDict.Set("IsValid", layup.IsValid);
            layupDict.Set("IsReplanNeeded", layup.IsReplanNeeded);
            layupDict.Set("IsFlipped", layup.IsFlipped);
            layupDict.Set("PlannerMode", layup.PlannerMode);

            if (layup.LayupArea != null)
                layupDict.Set("LayupArea", layup.LayupArea);
            // Count keys are prefixed with the layup number while item keys are not. LoadLayup
            // must build the same names, so it reads LayupNumber before any list.
            layupDict.Set(layup.LayupNumber.ToString() +"LayupAreaSurfacesCount", layup.LayupAreaSurfaces.Count);
            for (int i = 0; i < layup.LayupAreaSurfaces.Count; i++)
                layupDict.Set("LayupAreaSurfaces" + i.ToString(), layup.LayupAreaSurfaces[i]);

            layupDict.Set(layup.LayupNumber.ToString()+"LayupAreaSurfacesGuidCount", layup.LayupAreaSurfacesGuid.Count);
            for (int i = 0; i < layup.LayupAreaSurfacesGuid.Count; i++)
                layupDict.Set("LayupAreaSurfacesGuid" + i.ToString(), layup.LayupAreaSurfacesGuid[i]);
            layupDict.Set("LayupAreaGuid", layup.LayupAreaGuid);

            if (layup.BoundarySurfaces != null)
                layupDict.Set("BoundarySurfaces", layup.BoundarySurfaces);

            layupDict.Set(layup.LayupNumber.ToString() +"BoundaryAreaSurfacesCount", layup.BoundaryAreaSurfaces.Count);
            for (int i = 0; i < layup.BoundaryAreaSurfaces.Count; i++)
                layupDict.Set("BoundaryAreaSurfaces" + i.ToString(), layup.BoundaryAreaSurfaces[i]);

            layupDict.Set(layup.LayupNumber.ToString() +"BoundaryAreaSurfacesGuidCount", layup.BoundaryAreaSurfacesGuid.Count);
            for (int i = 0; i < layup.BoundaryAreaSurfacesGuid.Count; i++)
                layupDict.Set("BoundaryAreaSurfacesGuid" + i.ToString(), layup.BoundaryAreaSurfacesGuid[i]);

            if(layup.BoundaryAreaGuid != Guid.Empty)
                layupDict.Set("BoundaryAreaGuid", layup.BoundaryAreaGuid);

            if (layup.CombinedBrep != null)
                layupDict.Set("CombinedBrep", layup.CombinedBrep);

            // Only a valid mesh with at least one piece is written.
            if(layup.CombinedMesh.IsValid && layup.CombinedMesh.DisjointMeshCount > 0)
                layupDict.Set("CombinedMesh", layup.CombinedMesh);

            layupDict.Set("IsFlat", layup.IsFlat);
            layupDict.Set("PlannerMode", layup.PlannerMode);
            layupDict.Set("ZeroDirection", layup.ZeroDirection);
            layupDict.Set("ZeroDirectionSelectionMethod", layup.ZeroDirectionSelectionMethod);
            // The curve count and the curve GUID count share one key, so the value stored is the
            // GUID count, and LoadLayup reads it for both lists. The picking code keeps both lists
            // the same length.
            layupDict.Set(layup.LayupNumber.ToString() +"Count", layup.PrePlannedToolPaths.Count);
            for (int i = 0; i < layup.PrePlannedToolPaths.Count; i++)
                layupDict.Set("PrePlannedToolPaths" + i.ToString(), layup.PrePlannedToolPaths[i]);

            layupDict.Set(layup.LayupNumber.ToString()+"Count", layup.PrePlannedToolPathsGuid.Count);
            for (int i = 0; i < layup.PrePlannedToolPathsGuid.Count; i++)
                layupDict.Set("PrePlannedToolPathsGuid" + i.ToString(), layup.PrePlannedToolPathsGuid[i]);

            // The material is stored as a uint and the heater type as an int; LoadLayup casts them
            // back to their enums.
            layupDict.Set("MaterialType", (uint)layup.MaterialType);
            layupDict.Set("TapeGsm", layup.TapeGsm);
            layupDict.Set("TapeWidth", layup.TapeWidth);
            layupDict.Set("InterPassGap", layup.InterPassGap);
            layupDict.Set("TotalOffset", layup.TotalOffset);
            layupDict.Set("TapeThickness", layup.TapeThickness);
            layupDict.Set("MinimumPassLength", layup.MinimumPassLength);
            layupDict.Set("MinimumCutLength", layup.MinimumCutLength);
            layupDict.Set("ManufacturingExcess", layup.ManufacturingExcess);
            layupDict.Set("DiscreatizationCount", layup.DiscreatizationCount);
            layupDict.Set("OverTravelLength", layup.OverTravelLength);
            layupDict.Set("RunwayLength", layup.RunwayLength);
            layupDict.Set("UnpinchAfterLength", layup.UnpinchAfterLength);
            layupDict.Set("CompactionStroke", layup.CompactionStroke);
            layupDict.Set("FeedSync", layup.FeedSync);
            layupDict.Set("EnableSPlanning", layup.EnableSPlanning);
            layupDict.Set("IsOnTopOfPreviousLayup", layup.IsOnTopOfPreviousLayup);
            layupDict.Set("StaggeringOn", layup.StaggeringOn);
            layupDict.Set("ExtraInitialFeed", layup.ExtraInitialFeed);
            layupDict.Set("ApproachHeaterOn", layup.ApproachHeaterOn);
            layupDict.Set("PreCutHeaterOn", layup.PreCutHeaterOn);
            layupDict.Set("PostCutHeaterOn", layup.PostCutHeaterOn);
            layupDict.Set("OverTravelHeaterOn", layup.OverTravelHeaterOn);
            layupDict.Set("RetractHeaterOn", layup.RetractHeaterOn);
            layupDict.Set("TravelHeaterOn", layup.TravelHeaterOn);
            layupDict.Set("FirstLayerHeaterIntensity", layup.FirstLayerHeaterIntensity);
            layupDict.Set("HeaterIntensity", layup.HeaterIntensity);
            layupDict.Set("HeaterSync", layup.HeaterSync);
            layupDict.Set("HeaterOnAfterRunway", layup.HeaterOnAfterRunway);
            layupDict.Set("HeaterOnAfterApproach", layup.HeaterOnAfterApproach);
            layupDict.Set("HeaterOnBeforeApproach", layup.HeaterOnBeforeApproach);
            layupDict.Set("HeaterOnNever", layup.HeaterOnNever);
            layupDict.Set("HeaterOffAfterCutting", layup.HeaterOffAfterCutting);
            layupDict.Set("HeaterOffBeforeOvertravel", layup.HeaterOffBeforeOvertravel);
            layupDict.Set("HeaterOffAfterOvertravel", layup.HeaterOffAfterOvertravel);
            layupDict.Set("HeaterOffNever", layup.HeaterOffNever);
            layupDict.Set("HeaterOnDelay", layup.HeaterOnDelay);
            layupDict.Set("HeaterOffDelay", layup.HeaterOffDelay);
            layupDict.Set("LayupThickness", layup.LayupThickness);
            layupDict.Set("PreviousLayupsThickness", layup.PreviousLayupsThickness);
            layupDict.Set("ShowLayup", layup.Visualization.ShowLayup);
            layupDict.Set("SupressLayup", layup.SupressLayup);
            layupDict.Set("TotalTapeLength", layup.TotalTapeLength);
            layupDict.Set("IsExpanded", layup.Visualization.IsExpanded);
            layupDict.Set("IsChecked", layup.Visualization.IsChecked);
            layupDict.Set("IsLocked", layup.Visualization.IsLocked);
            layupDict.Set("ShowLayupArea", layup.Visualization.ShowLayupArea);
            layupDict.Set("ShowBoundaryArea", layup.Visualization.ShowBoundaryArea);
            layupDict.Set("ToolTilt", layup.ToolTilt);
            layupDict.Set("StaggeringValue", layup.StaggeringValue);
            layupDict.Set("HeaterType", (int)layup.HeaterType);
            layupDict.Set("GoHomeAfterEachPly", layup.GoHomeAfterEachPly);
            layupDict.Set("HomingSpeed", layup.HomingSpeed);
            layupDict.Set("RunwaySpeed", layup.RunwaySpeed);
            layupDict.Set("PreCutSpeed", layup.PreCutSpeed);
            layupDict.Set("PostCutSpeed", layup.PostCutSpeed);
            layupDict.Set("ApproachSpeed", layup.ApproachSpeed);
            layupDict.Set("ToolRotationSpeed", layup.ToolRotationSpeed);
            layupDict.Set("TravelSpeed", layup.TravelSpeed);
            layupDict.Set("LinearAcceleration", layup.LinearAcceleration);
            layupDict.Set("RotationalAcceleration", layup.RotationalAcceleration);
            layupDict.Set("LayupSequence", layup.LayupSequence);
            layupDict.Set("ApproachHeight", layup.ApproachHeight);
            layupDict.Set("ApproachAngle", layup.ApproachAngle);
            layupDict.Set("RetractHeight", layup.RetractHeight);
            layupDict.Set("RetractAngle", layup.RetractAngle);
            layupDict.Set("ReturnStrategy", layup.ReturnStrategy);
            // The unprefixed Count key holds the number of layers LoadLayup will try to read back.
            layupDict.Set("Count", layup.LayerList.Count);
            layupDict.Set("LayupName", layup.LayupName);

            // Layers are written only when there are as many as sequence entries, or in
            // pre-planned mode. Example: a sequence of 0, 90, 45 with three layers is saved, while
            // two layers in auto mode write no layer data.
            if (layup.LayerList.Count > 0 && (layup.LayerList.Count == layup.LayupSequence.Count || layup.PlannerMode == (int)EnumClass.PlannerMode.PrePlanned))
            {
                foreach (Layer l in layup.LayerList)
                {
                    ArchivableDictionary layerDict = new ArchivableDictionary();
                    Layer.SaveLayer(l, ref layerDict, ref layupDict);
                }
            }

            // The layup dictionary is filed under "Layup N", where N is the layup number, which is
            // the key LoadLayup looks up.
            mainDict.Set(string.Format("Layup {0}", layup.LayupNumber), layupDict);

            return true;
        }

        /// <summary>
        /// This function reads all the layup's settings, surfaces, GUIDs, etc to the RhinoDOC
        /// when the stored layup is being opened by the AddPath plugin. Once again, this was done so the AddPath plugin could 
        /// be decoupled from from Rhino and do not require dependancy files
        /// </summary>
        public static bool LoadLayup(int layupNum, ref ArchivableDictionary mainDict, ref RhinoList<Layup> parentLayupList)
        {
            // GetDictionary returns the default dictionary object when the key is missing, so the
            // reference comparison tells whether a layup was stored. The method returns true
            // either way.
            ArchivableDictionary defaultDict = new ArchivableDictionary();
            string key = string.Format("Layup {0}", layupNum);
            ArchivableDictionary layupDict = mainDict.GetDictionary(key, defaultDict);

            if (layupDict != defaultDict)
            {
                // Each value is read only if its key exists, so a missing key keeps the
                // constructor default.
                Layup layup = new Layup();

                key = "LayupNumber";
                // LayupNumber is read first because the count keys below are built from it.
                if (layupDict.ContainsKey(key))
                    layup.LayupNumber = (int)layupDict[key];

                key = "IsValid";
                // Reading IsValid through its setter also refreshes the tree. From here on, the
                // setters that flag a replan for valid layups will do so, which is why
                // IsReplanNeeded is read last.
                if (layupDict.ContainsKey(key))
                    layup.IsValid = (bool)layupDict[key];

                key = "PlannerMode";
                if (layupDict.ContainsKey(key))
                    layup.PlannerMode = (int)layupDict[key];

                key = "LayupName";
                if (layupDict.ContainsKey(key))
                    layup.LayupName = (string)layupDict[key];

                key = "LayupArea";
                if (layupDict.ContainsKey(key))
                    layup.LayupArea = (Brep)layupDict[key];

                key = layup.LayupNumber.ToString()+"LayupAreaSurfacesCount";
                if (layupDict.ContainsKey(key))
                {
                    int lc = (int)layupDict[key];
                    RhinoList<Brep> breps = new RhinoList<Brep>();
                    for (int i = 0; i < lc; i++)
                    {
                        key = "LayupAreaSurfaces" + i.ToString();
                        if (layupDict.ContainsKey(key))
                        {
                            Brep s = (Brep)layupDict[key];
                            breps.Add(s);
                        }
                    }
                    layup.LayupAreaSurfaces = new RhinoList<Brep>(breps);
                }

                key = layup.LayupNumber.ToString() +"LayupAreaSurfacesGuidCount";
                if (layupDict.ContainsKey(key))
                {
                    int lc = (int)layupDict[key];
                    RhinoList<Guid> guids = new RhinoList<Guid>();
                    for (int i = 0; i < lc; i++)
                    {
                        key = "LayupAreaSurfacesGuid" + i.ToString();
                        if (layupDict.ContainsKey(key))
                        {
                            Guid s = (Guid)layupDict[key];
                            guids.Add(s);
                        }
                    }
                    layup.LayupAreaSurfacesGuid = new RhinoList<Guid>(guids);
                }

                key = "LayupAreaGuid";
                if (layupDict.ContainsKey(key))
                    layup.LayupAreaGuid = (Guid)layupDict[key];

                key = "PlannerMode";

                if (layupDict.ContainsKey(key))
                    layup.PlannerMode = (int)layupDict[key];

                key = "BoundarySurfaces";
                if (layupDict.ContainsKey(key))
                    layup.BoundarySurfaces = (Brep)layupDict[key];

                key = layup.LayupNumber.ToString()+"BoundaryAreaSurfacesCount";
                if (layupDict.ContainsKey(key))
                {
                    int lc = (int)layupDict[key];
                    RhinoList<Brep> breps = new RhinoList<Brep>();
                    for (int i = 0; i < lc; i++)
                    {
                        key = "BoundaryAreaSurfaces" + i.ToString();
                        if (layupDict.ContainsKey(key))
                        {
                            Brep s = (Brep)layupDict[key];
                            breps.Add(s);
                        }
                    }
                    layup.BoundaryAreaSurfaces = new RhinoList<Brep>(breps);
                }

                key = layup.LayupNumber.ToString()+"BoundaryAreaSurfacesGuidCount";
                if (layupDict.ContainsKey(key))
                {
                    int lc = (int)layupDict[key];
                    RhinoList<Guid> guids = new RhinoList<Guid>();
                    for (int i = 0; i < lc; i++)
                    {
                        key = "BoundaryAreaSurfacesGuid" + i.ToString();
                        if (layupDict.ContainsKey(key))
                        {
                            Guid s = (Guid)layupDict[key];
                            guids.Add(s);
                        }
                    }
                    layup.BoundaryAreaSurfacesGuid = new RhinoList<Guid>(guids);
                }

                key = "BoundaryAreaGuid";
                if (layupDict.ContainsKey(key))
                    layup.BoundaryAreaGuid = (Guid)layupDict[key];

                //if its an old file
                if (layup.LayupAreaSurfaces.Count == 0 && layup.LayupAreaSurfacesGuid.Count == 0 &&
                    layup.LayupArea != null && layup.LayupAreaGuid != Guid.Empty)
                {
                    // When no surface lists were stored but a single layup area and its GUID were,
                    // the lists are seeded with that area so tracking and replanning work from one
                    // surface.
                    layup.LayupAreaSurfaces.Add(layup.LayupArea);
                    layup.LayupAreaSurfacesGuid.Add(layup.LayupAreaGuid);
                }

                if (layup.BoundaryAreaSurfaces.Count == 0 && layup.BoundaryAreaSurfacesGuid.Count == 0 &&
                    layup.BoundarySurfaces != null && layup.BoundaryAreaGuid != Guid.Empty)
                {
                    // The boundary lists are seeded from the single boundary area in the same way.
                    layup.BoundaryAreaSurfaces.Add(layup.BoundarySurfaces);
                    layup.BoundaryAreaSurfacesGuid.Add(layup.BoundaryAreaGuid);
                }

                key = "CombinedBrep";
                if (layupDict.ContainsKey(key))
                    layup.CombinedBrep = (Brep)layupDict[key];

                key = "CombinedMesh";
                if (layupDict.ContainsKey(key))
                    layup.CombinedMesh = (Mesh)layupDict[key];

                // The loaded layup is attached to the document's transform and undelete events, so
                // its stored copies follow later edits.
                RhinoDoc.BeforeTransformObjects += layup.RhinoDoc_BeforeTransformObjects;
                RhinoDoc.UndeleteRhinoObject += layup.RhinoDoc_UndeleteRhinoObject;

                key = "IsFlat";
                if (layupDict.ContainsKey(key))
                    layup.IsFlat = (bool)layupDict[key];

                key = "IsFlipped";
                if (layupDict.ContainsKey(key))
                    layup.IsFlipped = (bool)layupDict[key];

                key = "ZeroDirection";
                if (layupDict.ContainsKey(key))
                    layup.ZeroDirection = (Plane)layupDict[key];

                key = "ZeroDirectionSelectionMethod";
                if (layupDict.ContainsKey(key))
                    layup.ZeroDirectionSelectionMethod = (int)layupDict[key];

                key = layup.LayupNumber.ToString()+"Count";
                if (layupDict.ContainsKey(key))
                {
                    int lc = (int)layupDict[key];
                    RhinoList<Curve> curves = new RhinoList<Curve>();
                    for (int i = 0; i < lc; i++)
                    {
                        key = "PrePlannedToolPaths" + i.ToString();
                        if (layupDict.ContainsKey(key))
                        {
                            Curve s = (Curve)layupDict[key];
                            curves.Add(s);
                        }
                    }
                    layup.PrePlannedToolPaths = new RhinoList<Curve>(curves);
                }

                key = layup.LayupNumber.ToString()+"Count";
                if (layupDict.ContainsKey(key))
                {
                    int lc = (int)layupDict[key];
                    RhinoList<Guid> guids = new RhinoList<Guid>();
                    for (int i = 0; i < lc; i++)
                    {
                        key = "PrePlannedToolPathsGuid" + i.ToString();
                        if (layupDict.ContainsKey(key))
                        {
                            Guid s = (Guid)layupDict[key];
                            guids.Add(s);
                        }
                    }
                    layup.PrePlannedToolPathsGuid = new RhinoList<Guid>(guids);
                }

                key = "MaterialType";
                if (layupDict.ContainsKey(key))
                    layup.MaterialType = (EnumClass.MaterialType)layupDict[key];

                key = "TapeGsm";
                if (layupDict.ContainsKey(key))
                    layup.TapeGsm = (double)layupDict[key];

                key = "TapeWidth";
                // The TapeWidth setter also recalculates TotalOffset; the stored TotalOffset, read
                // after InterPassGap, replaces that result.
                if (layupDict.ContainsKey(key))
                    layup.TapeWidth = (double)layupDict[key];

                key = "InterPassGap";
                if (layupDict.ContainsKey(key))
                    layup.InterPassGap = (double)layupDict[key];

                key = "TotalOffset";
                if (layupDict.ContainsKey(key))
                    layup.TotalOffset = (double)layupDict[key];

                key = "TapeThickness";
                // The thickness setter multiplies by the sequence, which is still empty here,
                // giving 0. The stored LayupThickness read later restores the real value.
                if (layupDict.ContainsKey(key))
                    layup.TapeThickness = (double)layupDict[key];

                key = "MinimumPassLength";
                if (layupDict.ContainsKey(key))
                    layup.MinimumPassLength = (double)layupDict[key];

                key = "MinimumCutLength";
                // MinimumCutLength overwrites the minimum pass length just read with cut + 15.
                // RunwayLength, read a few steps later, is checked against the loaded cut length.
                if (layupDict.ContainsKey(key))
                    layup.MinimumCutLength = (double)layupDict[key];

                key = "ManufacturingExcess";
                if (layupDict.ContainsKey(key))
                    layup.ManufacturingExcess = (double)layupDict[key];

                key = "DiscreatizationCount";
                if (layupDict.ContainsKey(key))
                    layup.DiscreatizationCount = (int)layupDict[key];

                key = "OverTravelLength";
                if (layupDict.ContainsKey(key))
                    layup.OverTravelLength = (double)layupDict[key];

                key = "RunwayLength";
                if (layupDict.ContainsKey(key))
                    layup.RunwayLength = (double)layupDict[key];

                key = "UnpinchAfterLength";
                // The field is written directly, so no pass replanning runs during loading.
                if (layupDict.ContainsKey(key))
                    layup.unpinchAfterLength = (double)layupDict[key];

                key = "CompactionStroke";
                if (layupDict.ContainsKey(key))
                    layup.CompactionStroke = (double)layupDict[key];

                key = "FeedSync";
                if (layupDict.ContainsKey(key))
                    layup.FeedSync = (bool)layupDict[key];

                key = "EnableSPlanning";
                if (layupDict.ContainsKey(key))
                    layup.EnableSPlanning = (bool)layupDict[key];

                key = "IsOnTopOfPreviousLayup";
                if (layupDict.ContainsKey(key))
                    layup.IsOnTopOfPreviousLayup = (bool)layupDict[key];

                key = "StaggeringOn";
                if (layupDict.ContainsKey(key))
                    layup.StaggeringOn = (bool)layupDict[key];

                key = "LayupThickness";
                if (layupDict.ContainsKey(key))
                    layup.LayupThickness = (double)layupDict[key];

                key = "PreviousLayupsThickness";
                if (layupDict.ContainsKey(key))
                    layup.PreviousLayupsThickness = (double)layupDict[key];
                key = "TotalTapeLength";
                if (layupDict.ContainsKey(key))
                    layup.TotalTapeLength = (double)layupDict[key];

                key = "ToolTilt";
                // ToolTilt and the speed setters below push their values to LayerList, which gets
                // its layers only after these reads, so here they only store the value.
                if (layupDict.ContainsKey(key))
                    layup.ToolTilt = (double)layupDict[key];

                key = "StaggeringValue";
                if (layupDict.ContainsKey(key))
                    layup.StaggeringValue = (double)layupDict[key];

                key = "ExtraInitialFeed";
                if (layupDict.ContainsKey(key))
                    layup.ExtraInitialFeed = (double)layupDict[key];

                key = "ApproachHeaterOn";
                if (layupDict.ContainsKey(key))
                    layup.ApproachHeaterOn = (bool)layupDict[key];

                key = "PreCutHeaterOn";
                if (layupDict.ContainsKey(key))
                    layup.PreCutHeaterOn = (bool)layupDict[key];

                key = "PostCutHeaterOn";
                if (layupDict.ContainsKey(key))
                    layup.PostCutHeaterOn = (bool)layupDict[key];

                key = "OverTravelHeaterOn";
                if (layupDict.ContainsKey(key))
                    layup.OverTravelHeaterOn = (bool)layupDict[key];

                key = "RetractHeaterOn";
                if (layupDict.ContainsKey(key))
                    layup.RetractHeaterOn = (bool)layupDict[key];

                key = "TravelHeaterOn";
                if (layupDict.ContainsKey(key))
                    layup.TravelHeaterOn = (bool)layupDict[key];

                key = "HeaterOnAfterApproach";
                if (layupDict.ContainsKey(key))
                    layup.HeaterOnAfterApproach = (bool)layupDict[key];

                key = "HeaterOnAfterRunway";
                if (layupDict.ContainsKey(key))
                    layup.HeaterOnAfterRunway = (bool)layupDict[key];

                key = "HeaterOnBeforeApproach";
                if (layupDict.ContainsKey(key))
                    layup.HeaterOnBeforeApproach = (bool)layupDict[key];

                key = "HeaterOnNever";
                if (layupDict.ContainsKey(key))
                    layup.HeaterOnNever = (bool)layupDict[key];

                key = "HeaterOffAfterCutting";
                if (layupDict.ContainsKey(key))
                    layup.HeaterOffAfterCutting = (bool)layupDict[key];

                key = "HeaterOffAfterOvertravel";
                if (layupDict.ContainsKey(key))
                    layup.HeaterOffAfterOvertravel = (bool)layupDict[key];

                key = "HeaterOffBeforeOvertravel";
                if (layupDict.ContainsKey(key))
                    layup.HeaterOffBeforeOvertravel = (bool)layupDict[key];

                key = "HeaterOffNever";
                if (layupDict.ContainsKey(key))
                    layup.HeaterOffNever = (bool)layupDict[key];

                key = "HeaterOnDelay";
                if (layupDict.ContainsKey(key))
                    layup.HeaterOnDelay = (double)layupDict[key];

                key = "HeaterOffDelay";
                if (layupDict.ContainsKey(key))
                    layup.HeaterOffDelay = (double)layupDict[key];

                key = "FirstLayerHeaterIntensity";
                if (layupDict.ContainsKey(key))
                    layup.FirstLayerHeaterIntensity = (double)layupDict[key];

                key = "HeaterIntensity";
                if (layupDict.ContainsKey(key))
                    layup.HeaterIntensity = (double)layupDict[key];

                key = "HeaterSync";
                if (layupDict.ContainsKey(key))
                    layup.HeaterSync = (bool)layupDict[key];

                key = "GoHomeAfterEachPly";
                if (layupDict.ContainsKey(key))
                    layup.GoHomeAfterEachPly = (bool)layupDict[key];

                key = "HeaterType";
                if (layupDict.ContainsKey(key))
                    layup.HeaterType = (EnumClass.HeaterType)layupDict[key];

                key = "IsExpanded";
                if (layupDict.ContainsKey(key))
                    layup.Visualization.IsExpanded = (bool)layupDict[key];

                key = "IsChecked";
                if (layupDict.ContainsKey(key))
                    layup.Visualization.IsChecked = (bool)layupDict[key];

                key = "IsLocked";
                if (layupDict.ContainsKey(key))
                    layup.Visualization.IsLocked = (bool)layupDict[key];

                key = "ShowLayup";
                if (layupDict.ContainsKey(key))
                    layup.Visualization.ShowLayup = (bool)layupDict[key];

                key = "ShowLayupArea";
                if (layupDict.ContainsKey(key))
                    layup.Visualization.ShowLayupArea = (bool)layupDict[key];

                key = "ShowBoundaryArea";
                if (layupDict.ContainsKey(key))
                    layup.Visualization.ShowBoundaryArea = (bool)layupDict[key];

                key = "SupressLayup";
                // SupressLayup goes through its setter, which refreshes the tree and looks up the
                // layup above this one.
                if (layupDict.ContainsKey(key))
                    layup.SupressLayup = (bool)layupDict[key];

                key = "HomingSpeed";
                if (layupDict.ContainsKey(key))
                    layup.HomingSpeed = (double)layupDict[key];

                key = "RunwaySpeed";
                if (layupDict.ContainsKey(key))
                    layup.RunwaySpeed = (double)layupDict[key];

                key = "PreCutSpeed";
                if (layupDict.ContainsKey(key))
                    layup.PreCutSpeed = (double)layupDict[key];

                key = "PostCutSpeed";
                if (layupDict.ContainsKey(key))
                    layup.PostCutSpeed = (double)layupDict[key];

                key = "ApproachSpeed";
                if (layupDict.ContainsKey(key))
                    layup.ApproachSpeed = (double)layupDict[key];

                key = "ToolRotationSpeed";
                if (layupDict.ContainsKey(key))
                    layup.ToolRotationSpeed = (double)layupDict[key];

                key = "TravelSpeed";
                if (layupDict.ContainsKey(key))
                    layup.TravelSpeed = (double)layupDict[key];

                key = "LinearAcceleration";
                if (layupDict.ContainsKey(key))
                    layup.LinearAcceleration = (double)layupDict[key];

                key = "RotationalAcceleration";
                if (layupDict.ContainsKey(key))
                    layup.RotationalAcceleration = (double)layupDict[key];

                key = "ApproachHeight";
                // Approach and retract values are written to the fields, so ReplanApproachRetract
                // does not run before the layers exist.
                if (layupDict.ContainsKey(key))
                    layup.approachHeight = (double)layupDict[key];

                key = "ApproachAngle";
                if (layupDict.ContainsKey(key))
                    layup.approachAngle = (double)layupDict[key];

                key = "RetractHeight";
                if (layupDict.ContainsKey(key))
                    layup.retractHeight = (double)layupDict[key];

                key = "RetractAngle";
                if (layupDict.ContainsKey(key))
                    layup.retractAngle = (double)layupDict[key];

                key = "ReturnStrategy";
                // The setter does nothing when the stored strategy equals the current value.
                if (layupDict.ContainsKey(key))
                    layup.ReturnStrategy = (int)layupDict[key];

                key = "LayupSequence";
                // The sequence comes back as a double array and is wrapped in a new list.
                if (layupDict.ContainsKey(key))
                    layup.LayupSequence = new RhinoList<double>((double[])layupDict[key]);

                // Mold data is read before the layers.
                Mold.LoadMoldData(ref layupDict, ref layup);

                int layerCount = 0;
                key = "Count";
                if (layupDict.ContainsKey(key))
                    layerCount = (int)layupDict[key];

                // Layers 0 to Count − 1 are read by index.
                for (int i = 0; i < layerCount; i++)
                {
                    Layer.LoadLayer(i, ref layupDict, ref layup);
                }

                key = "IsReplanNeeded";
                // Read last, so the stored flag replaces any replan flags raised by the setters
                // above; a missing key means no replan is needed.
                if (layupDict.ContainsKey(key))
                    layup.IsReplanNeeded = (bool)layupDict[key];
                else
                    layup.IsReplanNeeded = false;

                // Validity is recomputed from the loaded layers, so a stored true with invalid or
                // missing layers becomes false.
                layup.IsValid = layup.CheckIfValid();

                // The layup is added to the caller's list only when its dictionary was found.
                parentLayupList.Add(layup);
            }

            return true;
        }
    }
}
