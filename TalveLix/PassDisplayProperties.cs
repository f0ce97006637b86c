using Rhino.Geometry;
using Rhino.DocObjects;
using System.Drawing;
using Rhino.Collections;

namespace TalveLix
{
    /// <summary>
    /// Setters accept any value without range checks, so negative thicknesses and out-of-range
    /// transparency are stored as given.
    /// </summary>
    public class PassDisplayProperties//contains all other properties for display of passes or tapes
    {
        private int pathCurveThickness;//thickness of motion path outlines
        private int pointSize;//size of points displayed at tangential edges
        private int axisSize;//size of axis displayed at tangential edges and mid points
        private int tapeBorderThickness;//boundary tapes thickness
        /// <summary>
        /// This is used instead of tapeBorderThickness for the pass that is selected and made
        /// current. It is 4 against the default of 1.
        /// </summary>
        private int tapeBorderThicknessSelected;
        private double tapeTransperancy;//opacity/ transperancy of tapes
        private Color travelPathColor;//color of travel path display
        private Color runwayPathColor;//color that will be used to show runway path
        private Color approachPathColor;//color of approach path display
        private Color preCutPathColor;//color of precut motion path display
        private Color postCutPathColor;//color of postcut motion path display
        private Color overTravelPathColor;//color of overtravel path display
        private Color retractPathColor;//color of retract path display
        private Color tapeBorderColor;
        /// <summary>
        /// tapeColor is not assigned in the constructor, so it starts as Color.Empty until a caller
        /// sets it.
        /// </summary>
        private Color tapeColor;//color that will be applied to tapes
        private Color tapeSelectedColor;
        private Color tapeCheckedColor;
        private Color defaultTapeColor;//color for pass tapes will be set to this until tape opacity is set to zero
        private Color defaultTapeBorderColor;
        private int defaultTapeBorderThickness;
        private Color passNumberTextColor;

        public int PathCurveThickness { get => pathCurveThickness; set => pathCurveThickness = value; }
        public int PointSize { get => pointSize; set => pointSize = value; }
        public int AxisSize { get => axisSize; set => axisSize = value; }
        public int TapeBorderThickness { get => tapeBorderThickness; set => tapeBorderThickness = value; }
        public double TapeTransperancy { get => tapeTransperancy; set => tapeTransperancy = value; }
        public Color TravelPathColor { get => travelPathColor; set => travelPathColor = value; }
        public Color ApproachPathColor { get => approachPathColor; set => approachPathColor = value; }
        public Color PreCutPathColor { get => preCutPathColor; set => preCutPathColor = value; }
        public Color PostCutPathColor { get => postCutPathColor; set => postCutPathColor = value; }
        public Color OverTravelPathColor { get => overTravelPathColor; set => overTravelPathColor = value; }
        public Color RetractPathColor { get => retractPathColor; set => retractPathColor = value; }
        public Color TapeBorderColor { get => tapeBorderColor; set => tapeBorderColor = value; }
        public Color TapeColor { get => tapeColor; set => tapeColor = value; }
        public Color PassNumberTextColor { get => passNumberTextColor; set => passNumberTextColor = value; }
        public Color TapeCheckedColor { get => tapeCheckedColor; set => tapeCheckedColor = value; }
        public Color TapeSelectedColor { get => tapeSelectedColor; set => tapeSelectedColor = value; }
        public Color DefaultTapeColor { get => defaultTapeColor; set => defaultTapeColor = value; }
        public Color RunwayPathColor { get => runwayPathColor; set => runwayPathColor = value; }
        public int TapeBorderThicknessSelected { get => tapeBorderThicknessSelected; set => tapeBorderThicknessSelected = value; }
        public int DefaultTapeBorderThickness { get => defaultTapeBorderThickness; set => defaultTapeBorderThickness = value; }
        public Color DefaultTapeBorderColor { get => defaultTapeBorderColor; set => defaultTapeBorderColor = value; }

        public PassDisplayProperties()
        {
            pathCurveThickness = 2;//some small value to avoid unnecessary details
            axisSize = 3;//some optimum value
            pointSize = 2;//some optimum value
            tapeBorderThicknessSelected = 4;//Tape selected from AddPath viewport and made current are indicated with this boundary thickness

            tapeTransperancy = 0;//tapes will be hidden by default, so that they don't take attention away from motion paths
            travelPathColor = Color.Crimson;
            approachPathColor = Color.DarkBlue;
            preCutPathColor = Color.DarkOrange;
            postCutPathColor = Color.OrangeRed;
            overTravelPathColor = Color.DeepPink;
            retractPathColor = Color.Pink;
            runwayPathColor = Color.IndianRed;
            tapeSelectedColor = Color.Yellow;
            tapeCheckedColor = Color.Green;
            defaultTapeColor = Color.Black;//Tapes will reflect this color when display opacity is zero
            defaultTapeBorderThickness = 1;
            // The order matters here. defaultTapeBorderThickness must be assigned first, or this
            // would copy the unset field value of 0.
            tapeBorderThickness = defaultTapeBorderThickness;
            defaultTapeBorderColor = Color.White;
            tapeBorderColor = defaultTapeBorderColor;
            passNumberTextColor = Color.DarkBlue;
        }
    }
}
