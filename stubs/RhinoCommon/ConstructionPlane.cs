// Stand-in for Rhino's RhinoCommon, written from the plug-in's calls (own code, not McNeel's).
using System.Drawing;
using Rhino.Geometry;

namespace Rhino.DocObjects
{
    /// <summary>A named plane with the display settings of its grid and axes.</summary>
    public class ConstructionPlane
    {
        public ConstructionPlane() { }

        public Plane Plane { get; set; } = Plane.WorldXY;
        public string Name { get; set; } = string.Empty;
        public double GridSpacing { get; set; } = 1.0;
        public int GridLineCount { get; set; } = 70;
        public bool ShowGrid { get; set; } = true;
        public bool ShowAxes { get; set; } = true;
        public bool ShowZAxis { get; set; }
        public bool DepthBuffered { get; set; } = true;
        public Color GridXColor { get; set; } = Color.FromArgb(150, 75, 75);
        public Color GridYColor { get; set; } = Color.FromArgb(75, 150, 75);
        public Color GridZColor { get; set; } = Color.FromArgb(75, 75, 150);
    }
}
