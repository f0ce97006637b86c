using Rhino;
using Rhino.Collections;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Drawing;

using static TalveLix.EnumClass;

namespace TalveLix
{
    public partial class Frame
    {
        /// <summary>
        /// Stays null on a new Frame; LoadFrame assigns it and also adds the frame to that pass's
        /// RobotFramesList.
        /// </summary>
        private Pass parentPass;
        private ConstructionPlane cPlane;
        private RobotFrameType frameType;
        private FrameVisualization visualization;
        private MotionType motionType;
        private bool syncAxis7, syncAxis8, isSelected;
        private int frameNumber;
        /// <summary>
        /// Rotation angles in degrees, kept apart from the plane. The plane is only ever turned by
        /// the difference between the new and old value, so these numbers are never recomputed from
        /// the plane itself.
        /// </summary>
        private double rotx, roty, rotz;
        /// <summary>
        /// A new Frame holds two entries, for axes 7 and 8, and LoadFrame keeps them unless a saved
        /// list has more than one entry.
        /// </summary>
        private RhinoList<FrameExternalAxesProperties> externalAxesProperties;

        public Pass ParentPass { get => parentPass; set => parentPass = value; }
        public ConstructionPlane CPlane { get => cPlane; set => cPlane = value; }
        public RobotFrameType FrameType { get => frameType; set => frameType = value; }
        public int FrameNumber { get => frameNumber; set => frameNumber = value; }
        public FrameVisualization Visualization { get => visualization; set => visualization = value; }
        public MotionType MotionType { get => motionType; set => motionType = value; }
        public bool SyncAxis7 { get => syncAxis7; set => syncAxis7 = value; }
        public bool SyncAxis8 { get => syncAxis8; set => syncAxis8 = value; }
        /// <summary>
        /// The setter rotates the current plane by the delta before storing the value. For example,
        /// changing Rotx from 30 to 45 turns the plane 15 degrees about its current X axis, while
        /// assigning the same value again turns it by 0.
        /// </summary>
        public double Rotx { get { return rotx; } set { RotateFrame(value - rotx, 0, 0); rotx = value; } }
        public double Roty { get { return roty; } set { RotateFrame(0, value - roty, 0); roty = value; } }
        public double Rotz { get { return rotz; } set { RotateFrame(0, 0, value - rotz); rotz = value; } }
        public RhinoList<FrameExternalAxesProperties> ExternalAxesProperties { get => externalAxesProperties; set => externalAxesProperties = value; }

        // Selection
        public bool IsSelected { get => isSelected; set => isSelected = value; }

        /// <summary>
        /// Builds a Travel, LIN frame on the world XY plane with zero rotation and both external
        /// axes synced.
        /// </summary>
        public Frame()
        {
            this.parentPass = null;

            this.visualization = new FrameVisualization();

            // The grid settings are read from the visualization's display properties, so the
            // visualization has to be created first, as it is on the line above.
            this.CPlane = new ConstructionPlane()
            {
                GridLineCount = this.visualization.DisplayProperties.GridLineCount,
                GridSpacing = this.visualization.DisplayProperties.GridSpacing,
                ShowAxes = true,
                ShowGrid = true,
                ShowZAxis = true
            };
            cPlane.Plane = Plane.WorldXY;

            this.frameType = RobotFrameType.Travel;

            this.frameNumber = 0;

            this.motionType = MotionType.LIN;

            // Assigned to the fields directly rather than through Rotx/Roty/Rotz, so no rotation
            // is applied to the plane here.
            rotx = roty = rotz = 0;

            this.externalAxesProperties = new RhinoList<FrameExternalAxesProperties>()
            {
                new FrameExternalAxesProperties(7),
                new FrameExternalAxesProperties(8)
            };

            this.syncAxis7 = this.syncAxis8 = true;

            this.isSelected = false;
        }

        /// <summary>
        /// Writes every frame setting as a flat key in frameDict and then nests frameDict in
        /// passDict. It always returns true.
        /// </summary>
        public static bool SaveFrame(Frame frame, ref ArchivableDictionary frameDict, ref ArchivableDictionary passDict)
        {
            frameDict.Set("FrameNumber", frame.FrameNumber);
            frameDict.Set("IsVisible", frame.Visualization.IsVisible);
            frameDict.Set("Plane", frame.CPlane.Plane);
            // FrameType is stored as a uint and MotionType as an int; LoadFrame casts these values
            // back to the enums.
            frameDict.Set("FrameType", (uint)frame.FrameType);
            frameDict.Set("PointColor", frame.Visualization.DisplayProperties.PointColor);
            frameDict.Set("MotionType", (int)frame.MotionType);
            frameDict.Set("SyncAxis7", frame.SyncAxis7);
            frameDict.Set("SyncAxis8", frame.SyncAxis8);
            frameDict.Set("IsSelected", frame.IsSelected);
            frameDict.Set("Rotx", frame.Rotx);
            frameDict.Set("Roty", frame.Roty);
            frameDict.Set("Rotz", frame.Rotz);

            // The count is stored so that LoadFrame knows how many index-suffixed keys to read.
            // With two axes the keys are AxisNumber0, AxisPosition0, EnableAutoPosition0, then the
            // same names ending in 1.
            frameDict.Set("ExternalAxesProperties", frame.ExternalAxesProperties.Count);
            int i = 0;
            foreach(FrameExternalAxesProperties aux in frame.ExternalAxesProperties)
            {
                frameDict.Set(string.Format("{0}{1}", "AxisNumber", i), aux.AxisNumber);
                frameDict.Set(string.Format("{0}{1}", "AxisPosition", i), aux.AxisPosition);
                frameDict.Set(string.Format("{0}{1}", "EnableAutoPosition", i), aux.EnableAutoPosition);
                i++;
            }

            // The key depends only on FrameNumber, so saving two frames with the same number into
            // one passDict leaves only the later one.
            passDict.Set(string.Format("Frame {0}", frame.FrameNumber), frameDict);
            return true;
        }

        /// <summary>
        /// Rebuilds one frame from the "Frame N" entry of passDict and appends it to parentPass. If
        /// there is no entry, nothing is added, yet it still returns true. parentPass must be
        /// non-null whenever the entry exists.
        /// </summary>
        public static bool LoadFrame(int frameNum, ref ArchivableDictionary passDict, ref Pass parentPass)
        {
            ArchivableDictionary defaultDict = new ArchivableDictionary();
            string keyName = string.Format("Frame {0}", frameNum);
            // defaultDict acts as a sentinel: when GetDictionary hands back that exact instance,
            // the key was missing, which the reference check below detects.
            ArchivableDictionary frameDict = passDict.GetDictionary(keyName, defaultDict);

            if (!ReferenceEquals(frameDict, defaultDict))
            {
                // Starts from constructor defaults, so each missing key leaves its default value
                // in place.
                Frame frame = new Frame();

                keyName = "FrameNumber";
                if (frameDict.ContainsKey(keyName))
                {
                    frame.FrameNumber = (int)frameDict[keyName];
                }
                // The angles are restored before the plane. Setting them through the properties
                // rotates the default WorldXY plane, and the saved Plane read further down then
                // replaces it. The saved plane already includes the rotation, so it is not applied
                // twice. Without a Plane key, the result is WorldXY rotated by the saved angles.
                keyName = "Rotx";
                if (frameDict.ContainsKey(keyName))
                {
                    frame.Rotx = (double)frameDict[keyName];
                }
                keyName = "Roty";
                if (frameDict.ContainsKey(keyName))
                {
                    frame.Roty = (double)frameDict[keyName];
                }
                keyName = "Rotz";
                if (frameDict.ContainsKey(keyName))
                {
                    frame.Rotz = (double)frameDict[keyName];
                }
                keyName = "IsVisible";
                if (frameDict.ContainsKey(keyName))
                {
                    frame.Visualization.IsVisible = (bool)frameDict[keyName];
                }
                keyName = "SyncAxis7";
                if (frameDict.ContainsKey(keyName))
                {
                    frame.SyncAxis7 = (bool)frameDict[keyName];
                }
                keyName = "SyncAxis8";
                if (frameDict.ContainsKey(keyName))
                {
                    frame.SyncAxis8 = (bool)frameDict[keyName];
                }
                keyName = "IsSelected";
                if (frameDict.ContainsKey(keyName))
                {
                    frame.IsSelected = (bool)frameDict[keyName];
                }
                keyName = "MotionType";
                if (frameDict.ContainsKey(keyName))
                {
                    frame.MotionType = (MotionType)frameDict[keyName];
                }
                keyName = "Plane";
                if (frameDict.ContainsKey(keyName))
                {
                    frame.CPlane.Plane = (Plane)frameDict[keyName];
                }
                keyName = "FrameType";
                if (frameDict.ContainsKey(keyName))
                {
                    frame.FrameType = (RobotFrameType)frameDict[keyName];
                }
                keyName = "PointColor";
                if (frameDict.ContainsKey(keyName))
                {
                    frame.Visualization.DisplayProperties.PointColor = (Color)frameDict[keyName];
                }

                keyName = "ExternalAxesProperties";
                // Defaults to zero when the count key is absent, which skips the loop and keeps
                // the constructor's two default axes.
                int j = 0;
                if (frameDict.ContainsKey(keyName))
                {
                    j = (int)frameDict[keyName];
                }

                RhinoList<FrameExternalAxesProperties> exAxProps = new RhinoList<FrameExternalAxesProperties>();
                for (int i = 0; i < j; i++)
                {
                    // The default axis number is the index plus 7, giving 7 and 8 for indices 0
                    // and 1. It is overwritten when an AxisNumber key is present.
                    FrameExternalAxesProperties aux = new FrameExternalAxesProperties(i + 7);
                    
                    keyName = string.Format("{0}{1}", "AxisNumber", i);
                    if (frameDict.ContainsKey(keyName))
                    {
                        aux.AxisNumber = (int)frameDict[keyName];
                    }
                    
                    keyName = string.Format("{0}{1}", "AxisPosition", i);
                    if (frameDict.ContainsKey(keyName))
                    {
                        aux.AxisPosition = (double)frameDict[keyName];
                    }
                    
                    keyName = string.Format("{0}{1}", "EnableAutoPosition", i);
                    if (frameDict.ContainsKey(keyName))
                    {
                        aux.EnableAutoPosition = (bool)frameDict[keyName];
                    }

                    exAxProps.Add(aux);
                }
                // A loaded list of zero or one entries is discarded, so the frame keeps its two
                // default axes.
                if (exAxProps.Count > 1)
                {
                    frame.ExternalAxesProperties = exAxProps;
                }

                // Links both ways: the frame points to the pass, and the pass's list gains the
                // frame.
                frame.ParentPass = parentPass;
                parentPass.RobotFramesList.Add(frame);
            }
            return true;
        }

        /// <summary>
        /// Applies xform to a copy of the plane and assigns the copy back, which is how the Plane
        /// value ends up updated. Rotx, Roty and Rotz are not changed by this.
        /// </summary>
        public void Transform(Transform xform)
        {
            Plane pln = new Plane(this.cPlane.Plane);
            pln.Transform(xform);
            this.cPlane.Plane = pln;
        }

        /// <summary>
        /// Rotates the frame about its own X, then Y, then Z axis
        /// </summary>
        /// <param name="rx">Rotation about the X axis in degrees</param>
        /// <param name="ry">Rotation about the Y axis in degrees</param>
        /// <param name="rz">Rotation about the Z axis in degrees</param>
        public void RotateFrame(double rx, double ry, double rz)
        {
            // Each rotation uses the axes left by the previous one. After rx turns the plane, ry
            // turns about the already-rotated Y axis, so changing the order would give a different
            // plane. Each turn is about the plane's own origin, so the origin stays fixed.
            Plane pln = new Plane(this.cPlane.Plane);
            pln.Rotate(RhinoMath.ToRadians(rx), pln.XAxis);
            pln.Rotate(RhinoMath.ToRadians(ry), pln.YAxis);
            pln.Rotate(RhinoMath.ToRadians(rz), pln.ZAxis);
            this.cPlane.Plane = pln;
        }

        /// <summary>
        /// Moves the plane origin along its own Z axis by offset, and a negative offset moves it
        /// the other way. For example, an origin at (0,0,0) with Z pointing up and an offset of 2
        /// ends at (0,0,2). Orientation and the stored rotation angles are unchanged.
        /// </summary>
        public void OffsetForThickness(double offset)
        {
            Plane pln = new Plane(this.CPlane.Plane);
            pln.Translate(new Vector3d(pln.ZAxis * offset));
            this.cPlane.Plane = pln;
        }
    }

    /// <summary>
    /// Holds whether a frame is shown and how it is drawn. A new instance is visible and has
    /// default display properties.
    /// </summary>
    public class FrameVisualization
    {
        private FrameDisplayProperties displayProperties;
        private bool isVisible;

        public FrameDisplayProperties DisplayProperties { get => displayProperties; set => displayProperties = value; }
        public bool IsVisible { get => isVisible; set => isVisible = value; }

        public FrameVisualization()
        {
            displayProperties = new FrameDisplayProperties();

            isVisible = true;
        }
    }

    /// <summary>
    /// Point and grid drawing settings. The Frame constructor copies GridLineCount and GridSpacing
    /// into its construction plane only once, so later changes here do not reach an existing plane.
    /// </summary>
    public class FrameDisplayProperties
    {
        private int pointSize;
        private int gridLineCount;
        private int gridSpacing;
        private Color pointColor;
        private Color gridColor;

        public int PointSize { get => pointSize; set => pointSize = value; }
        public int GridLineCount { get => gridLineCount; set => gridLineCount = value; }
        public int GridSpacing { get => gridSpacing; set => gridSpacing = value; }
        public Color PointColor { get => pointColor; set => pointColor = value; }
        public Color GridColor { get => gridColor; set => gridColor = value; }

        /// <summary>
        /// Defaults are a point size of 3, a grid of 3 lines spaced 3 apart, black points and an
        /// orange-red grid.
        /// </summary>
        public FrameDisplayProperties()
        {
            pointSize = 3;

            gridLineCount = 3;
            gridSpacing = 3;

            pointColor = Color.Black;
            gridColor = Color.OrangeRed;
        }
    }

    /// <summary>
    /// Settings for one external axis of a frame. SaveFrame and LoadFrame persist all three
    /// properties under index-suffixed keys.
    /// </summary>
    public class FrameExternalAxesProperties
    {
        private int axisNumber;
        private bool enableAutoPosition;
        private double axesPosition;

        public bool EnableAutoPosition { get => enableAutoPosition; set => enableAutoPosition = value; }
        public double AxisPosition { get => axesPosition; set => axesPosition = value; }
        public int AxisNumber { get => axisNumber; set => axisNumber = value; }

        /// <summary>
        /// Auto-positioning starts enabled, the position starts at 0.0, and the axis number is
        /// taken from the argument, which is 7 or 8 in the Frame constructor.
        /// </summary>
        public FrameExternalAxesProperties(int axisNum)
        {
            enableAutoPosition = true;
            axesPosition = 0.0;
            axisNumber = axisNum;
        }
    }
}
