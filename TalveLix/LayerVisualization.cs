/*
 * Holds per-layer display state as plain mutable settings: LayerVisualization keeps visibility and
 * tree-state flags and owns a LayerDisplayProperties that carries selection state and colours.
 * Neither class has logic beyond the defaults set in its constructor.
 */
using System.Drawing;

namespace TalveLix
{
    /// <summary>
    /// Colour and selection settings for one layer; its IsSelected is a separate flag from
    /// LayerVisualization.IsSelected, and nothing here keeps the two in step.
    /// </summary>
    public class LayerDisplayProperties
    {
        private bool isSelected;
        private Color selectedColor;
        private Color plyTapeColor;

        /// <summary>
        /// Defaults: not selected, selected layers drawn in ForestGreen, ply tapes in black.
        /// </summary>
        public LayerDisplayProperties()
        {
            IsSelected = false;
            SelectedColor = Color.ForestGreen;
            PlyTapeColor = Color.Black;
        }

        public bool IsSelected {get { return isSelected; } set { isSelected = value; } }
        public Color SelectedColor { get { return selectedColor; } set { selectedColor=value; } }
        public Color PlyTapeColor { get { return plyTapeColor; } set { plyTapeColor = value; } }

    }

    public class LayerVisualization
    {
        private bool showTapes;
        private bool showTapeEdges;
        private bool showFrames;
        private bool showMotionPath;
        private bool showPassNumbers;
        private bool showLayer;
        private bool isExpanded;
        private bool isChecked;
        private bool isSelected;

        private LayerDisplayProperties displayProperties;

        public bool ShowFrames { get { return showFrames; } set { showFrames = value; } }
        public bool ShowMotionPath { get { return showMotionPath; } set { showMotionPath = value; } }
        public bool ShowTapes { get { return showTapes; } set { showTapes = value; } }
        public bool ShowPassNumbers { get { return showPassNumbers; } set { showPassNumbers = value; } }
        /// <summary>
        /// Setting this replaces the referenced instance, so code still holding the previous
        /// LayerDisplayProperties no longer affects this layer.
        /// </summary>
        public LayerDisplayProperties DisplayProperties { get { return displayProperties; } set { displayProperties = value; } }
        public bool ShowLayer { get { return showLayer; } set { showLayer = value; } }
        public bool IsExpanded { get { return isExpanded; } set { isExpanded = value; } }
        public bool IsChecked { get { return isChecked; } set { isChecked = value; } }
        public bool IsSelected { get { return isSelected; } set { isSelected = value; } }

        public bool ShowTapeEdges { get { return showTapeEdges; } set { showTapeEdges = value; } }

        /// <summary>
        /// By default only tapes and their edges are shown; every other flag starts false, and a
        /// fresh LayerDisplayProperties is created so DisplayProperties is non-null until replaced.
        /// </summary>
        public LayerVisualization() 
        {
            showPassNumbers = false;
            displayProperties = new LayerDisplayProperties();
            showMotionPath = false;
            showTapes = true;
            showTapeEdges = true;
            showFrames = false;
            showLayer = false;
            isExpanded = false;
            isChecked = false;
            isSelected = false;
        }

    }
}
