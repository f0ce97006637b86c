// Stand-in for Rhino's RhinoCommon (the host's API), written from the plug-in's calls:
// the viewport display (Rhino.Display). Nothing is drawn: a redraw calls the enabled conduits
// with a pipeline whose Draw* members do nothing.
using System.Collections.Generic;
using System.Drawing;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.Display
{
    public enum DepthMode
    {
        Default = 0,
        Neutral = 1,
        AlwaysInFront = 2,
    }

    public enum PointStyle
    {
        Simple = 0,
        X = 1,
        Square = 2,
        RoundSimple = 3,
    }

    /// <summary>A draw hook: Enabled conduits are called, stage by stage, by ViewTable.Redraw.</summary>
    public class DisplayConduit
    {
        private static readonly List<DisplayConduit> enabled = new List<DisplayConduit>();

        public bool Enabled
        {
            get
            {
                lock (enabled)
                    return enabled.Contains(this);
            }
            set
            {
                lock (enabled)
                {
                    enabled.Remove(this);
                    if (value)
                        enabled.Add(this);
                }
            }
        }

        protected virtual void CalculateBoundingBox(CalculateBoundingBoxEventArgs e)
        {
        }

        protected virtual void PostDrawObjects(DrawEventArgs e)
        {
        }

        protected virtual void DrawForeground(DrawEventArgs e)
        {
        }

        internal static void DrawView(RhinoView view)
        {
            DisplayConduit[] conduits;
            lock (enabled)
                conduits = enabled.ToArray();
            var bounds = new CalculateBoundingBoxEventArgs(view.DisplayPipeline);
            foreach (DisplayConduit c in conduits)
                c.CalculateBoundingBox(bounds);
            var draw = new DrawEventArgs(view.DisplayPipeline);
            foreach (DisplayConduit c in conduits)
                c.PostDrawObjects(draw);
            foreach (DisplayConduit c in conduits)
                c.DrawForeground(draw);
        }
    }

    public class DrawEventArgs : System.EventArgs
    {
        internal DrawEventArgs(DisplayPipeline display)
        {
            Display = display;
        }

        public DisplayPipeline Display { get; }
        public RhinoViewport Viewport => Display.Viewport;
    }

    public class CalculateBoundingBoxEventArgs : DrawEventArgs
    {
        internal CalculateBoundingBoxEventArgs(DisplayPipeline display) : base(display)
        {
        }

        /// <summary>
        /// The box is ignored in this stub, whereas Rhino's IncludeBoundingBox grows the bounds the
        /// view uses, so that the conduit's drawing is not clipped.
        /// </summary>
        public void IncludeBoundingBox(BoundingBox box)
        {
        }
    }

    /// <summary>A pipeline that draws nothing.</summary>
    public class DisplayPipeline
    {
        internal DisplayPipeline(RhinoViewport viewport)
        {
            Viewport = viewport;
        }

        public RhinoViewport Viewport { get; }
        public DepthMode DepthMode { get; set; } = DepthMode.Default;
        /// <summary>
        /// Always false in this stub; Rhino reports true while a view is being redrawn during
        /// dynamic actions such as rotating or panning.
        /// </summary>
        public bool IsDynamicDisplay => false;

        public void Draw2dText(string text, Color color, Point2d screenCoordinate, bool middleJustified, int height, string fontface) { }
        public void Draw2dText(string text, Color color, Point3d worldLocation, bool middleJustified, int height) { }
        public void Draw2dText(string text, Color color, Point3d worldLocation, bool middleJustified, int height, string fontface) { }
        public void Draw3dText(Text3d text, Color color, Plane textPlane) { }
        public void DrawArrow(Line line, Color color, double screenSize, double relativeSize) { }
        public void DrawArrowHead(Point3d tip, Vector3d direction, Color color, double screenSize, double worldSize) { }
        public void DrawBox(Box box, Color color, int thickness) { }
        public void DrawBrepShaded(Brep brep, DisplayMaterial material) { }
        public void DrawConstructionPlane(ConstructionPlane constructionPlane) { }
        public void DrawCurve(Curve curve, Color color) { }
        public void DrawCurve(Curve curve, Color color, int thickness) { }
        public void DrawLine(Line line, Color color, int thickness) { }
        public void DrawLineArrow(Line line, Color color, int thickness, double size) { }
        public void DrawMeshShaded(Mesh mesh, DisplayMaterial material) { }
        public void DrawMeshWires(Mesh mesh, Color color) { }
        public void DrawPoint(Point3d point) { }
        public void DrawPoint(Point3d point, PointStyle style, int radius, Color color) { }
        public void DrawSurface(Surface surface, Color wireColor, int wireDensity) { }
    }

    public class DisplayMaterial
    {
        public DisplayMaterial()
        {
        }

        public DisplayMaterial(Color diffuse)
        {
            Diffuse = diffuse;
        }

        public DisplayMaterial(Color diffuse, double transparency)
        {
            Diffuse = diffuse;
            Transparency = transparency;
        }

        public Color Diffuse { get; set; } = Color.White;
        public Color Specular { get; set; } = Color.White;
        public double Shine { get; set; }
        public double Transparency { get; set; }
    }

    public class Text3d
    {
        /// <summary>
        /// The text is ignored in this stub, unlike Rhino's Text3d, which keeps it as its Text.
        /// </summary>
        public Text3d(string text)
        {
        }

        /// <summary>
        /// Only the height is kept here; Rhino's Text3d also keeps the text and the plane.
        /// </summary>
        public Text3d(string text, Plane plane, double height)
        {
            Height = height;
        }

        public double Height { get; set; } = 1.0;
        public string FontFace { get; set; }
        public TextHorizontalAlignment HorizontalAlignment { get; set; }
    }

    /// <summary>A named display mode; GetDisplayModes gives the same instances each time.</summary>
    public class DisplayModeDescription
    {
        private static readonly DisplayModeDescription[] modes =
        {
            new DisplayModeDescription("Wireframe"),
            new DisplayModeDescription("Shaded"),
            new DisplayModeDescription("Rendered"),
        };

        private DisplayModeDescription(string name)
        {
            EnglishName = name;
            LocalName = name;
        }

        public string EnglishName { get; }
        public string LocalName { get; }

        public static DisplayModeDescription[] GetDisplayModes()
        {
            return (DisplayModeDescription[])modes.Clone();
        }

        internal static DisplayModeDescription Wireframe => modes[0];
    }

    public class RhinoViewport
    {
        internal RhinoViewport(string name)
        {
            Name = name;
        }

        internal string Name { get; }
        public DisplayModeDescription DisplayMode { get; set; } = DisplayModeDescription.Wireframe;

        /// <summary>The stand-in's view sees a fixed cube, 20 m across, round the origin.</summary>
        public BoundingBox GetFrustumBoundingBox()
        {
            return new BoundingBox(-10000.0, -10000.0, -10000.0, 10000.0, 10000.0, 10000.0);
        }

        /// <summary>
        /// Nothing moves in this stub and true is always returned; Rhino's ZoomExtents moves the
        /// viewport's camera to fit the visible objects.
        /// </summary>
        public bool ZoomExtents()
        {
            return true;
        }
    }

    public class RhinoView
    {
        internal RhinoView(string name)
        {
            ActiveViewport = new RhinoViewport(name);
            DisplayPipeline = new DisplayPipeline(ActiveViewport);
        }

        public RhinoViewport ActiveViewport { get; }
        public DisplayPipeline DisplayPipeline { get; }
        public bool Maximized { get; set; }
    }
}
