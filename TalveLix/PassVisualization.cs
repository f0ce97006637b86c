using Rhino.Geometry;
using Rhino.Collections;
using Rhino.Display;

namespace TalveLix
{
    /// <summary>
    /// All path curves and passNumberText start as null, so callers must null-check each one before
    /// drawing it.
    /// </summary>
    public class PassVisualization//class that contains all necessary objects for displaying passes in their visual environment 
    {
        private Curve preCutPath;//motion path for pre cut
        private Curve postCutPath;//motion path for post cut
        private Curve approachPath;//motion path for approach
        private Curve retractPath;//motion path for retract
        private Curve overTravelPath;//motion path for overtravel
        private Curve runwayPath;//motion path for runway
        private Curve travelPath;//motion path for travel
        private Curve layupPath;//motion path of layup curve
        private RhinoList<Brep> passTape;//list of breps that will be used to display the pass's offset surface or tape geometry
        private Mesh passTapeMesh;
        private RhinoList<Curve> passTapeEdges;//list of geometries that are used to show tape edges in system render mode
        private Text3d passNumberText;//necessary to write pass number at mid point of travel path

        private PassDisplayProperties displayProperties;//display properties for all of the above motion / tape geometries

        Point3d travelMidPoint;
        Point3d approachMidPoint;
        Point3d retractMidPoint;
        Point3d overTravelMidPoint;
        Point3d preCutMidPoint;
        Point3d postCutMidPoint;
        Point3d layupMidPoint;
        Point3d runwayMidPoint;

        int arrowHeadSize;//size of arrow heads drawn at mid point of motion paths to indicate direction

        bool isChecked;//strored whether the pass is checked for next tool command
        bool isSelected;//stores whether the pass is selected or not
        bool isHighighted;//stores whether the particular pass is highlighted for snapping (for robot 1 sequencing)
        bool showMotionPath;//stores whether motion path should be shown once the tape is toggled

        public Curve PreCutPath { get => preCutPath; set => preCutPath = value; }
        public Curve PostCutPath { get => postCutPath; set => postCutPath = value; }
        public Curve ApproachPath { get => approachPath; set => approachPath = value; }
        public Curve RetractPath { get => retractPath; set => retractPath = value; }
        public Curve OverTravelPath { get => overTravelPath; set => overTravelPath = value; }
        public Curve TravelPath { get => travelPath; set => travelPath = value; }
        public RhinoList<Brep> PassTape { get => passTape; set => passTape = value; }
        public RhinoList<Curve> PassTapeEdges { get => passTapeEdges; set => passTapeEdges = value; }
        public PassDisplayProperties DisplayProperties { get => displayProperties; set => displayProperties = value; }
        public Text3d PassNumberText { get => passNumberText; set => passNumberText = value; }
        public Point3d TravelMidPoint { get => travelMidPoint; set => travelMidPoint = value; }
        public Point3d ApproachMidPoint { get => approachMidPoint; set => approachMidPoint = value; }
        public Point3d RetractMidPoint { get => retractMidPoint; set => retractMidPoint = value; }
        public Point3d OverTravelMidPoint { get => overTravelMidPoint; set => overTravelMidPoint = value; }
        public int ArrowHeadSize { get => arrowHeadSize; set => arrowHeadSize = value; }
        public Point3d PreCutMidPoint { get => preCutMidPoint; set => preCutMidPoint = value; }
        public Point3d PostCutMidPoint { get => postCutMidPoint; set => postCutMidPoint = value; }
        public bool IsChecked { get => isChecked; set => isChecked = value; }
        public bool IsSelected { get => isSelected; set => isSelected = value; }
        public Curve LayupPath { get => layupPath; set => layupPath = value; }
        public Point3d LayupMidPoint { get => layupMidPoint; set => layupMidPoint = value; }
        public Curve RunwayPath { get => runwayPath; set => runwayPath = value; }
        public Point3d RunwayMidPoint { get => runwayMidPoint; set => runwayMidPoint = value; }
        public bool ShowMotionPath { get => showMotionPath; set => showMotionPath = value; }
        public bool IsHighighted { get => isHighighted; set => isHighighted = value; }
        public Mesh PassTapeMesh { get => passTapeMesh; set => passTapeMesh = value; }

        public PassVisualization()
        {
            runwayPath = null;
            travelPath = null;
            approachPath = null;
            preCutPath = null;
            postCutPath = null;
            overTravelPath = null;
            retractPath = null;
            // passTape starts as an empty list, never null. passTapeEdges is not assigned and
            // stays null until set.
            passTape = new RhinoList<Brep>();
            // This starts as an empty mesh rather than null.
            PassTapeMesh = new Mesh();
            layupPath = null;
            passNumberText = null;
            // Each pass gets its own properties object, so changing one pass's colors does not
            // affect other passes unless the same instance is assigned to several passes.
            displayProperties = new PassDisplayProperties();
            arrowHeadSize = 18;
            // Point3d.Unset marks a midpoint that has not been computed. layupMidPoint and
            // runwayMidPoint are not in this chain, so they start at the origin rather than Unset.
            travelMidPoint = approachMidPoint = retractMidPoint = overTravelMidPoint = preCutMidPoint = postCutMidPoint = Point3d.Unset;
            IsChecked = false;
            isSelected = false;
            showMotionPath = false;
        }
    }
}
