/*
 * Holds the display and tree state of one layup: selection, expansion, visibility flags and a
 * colour. When the lock flag changes, it also locks or unlocks the layup's geometry in the active
 * Rhino document. LayupVisualization keeps a reference to its Layup and owns a
 * LayupDisplayProperties instance. Every flag except IsLocked is a plain stored value. The
 * IsLocked setter goes through SetIsLocked, so the document objects follow the flag.
 */
using System.Drawing;
using System.Windows.Media.Media3D;
using Rhino.Display;
using Rhino.Geometry;
using Rhino;

namespace TalveLix
{
    /// <summary>
    /// Carries the single colour used for a layup's selected state. It is ForestGreen until
    /// reassigned.
    /// </summary>
    public class LayupDisplayProperties
    {
        private Color selectedColor;

        public LayupDisplayProperties()
        {
            SelectedColor = Color.ForestGreen;
        }

        public Color SelectedColor
        {
            get
            {
                return selectedColor;
            }

            set
            {
                selectedColor = value;
            }
        }
    }

    public  class LayupVisualization
    {
        private bool isSelected = false;
        private bool isExpanded = false;
        private bool showLayup = false;
        private bool isChecked= false;
        private bool showLayupArea = false;
        private bool showBoundaryArea = false;
        private bool isLocked = false;

        /// <summary>Used to store the material For displaying the state</summary>
        LayupDisplayProperties displayProperties = null;

        /// <summary>
        /// The owning layup, whose three guid lists SetIsLocked walks. It must be assigned before
        /// IsLocked is first set.
        /// </summary>
        Layup parent;

        public bool IsSelected
        {
            get
            {
                return isSelected;
            }

            set
            {
                isSelected = value;
            }
        }

        public bool IsExpanded
        {
            get
            {
                return this.isExpanded;
            }

            set
            {
                this.isExpanded = value;
            }
        }

        public bool ShowLayup
        {
            get
            {
                return showLayup;
            }

            set
            {
                showLayup = value;
            }
        }

        public bool IsChecked
        {
            get
            {
                return isChecked;
            }

            set
            {
                isChecked = value;
            }
        }

        public LayupDisplayProperties DisplayProperties
        {
            get
            {
                return displayProperties;
            }

            set
            {
                displayProperties = value;
            }
        }

        public bool ShowLayupArea
        {
            get
            {
                return showLayupArea;
            }

            set
            {
                showLayupArea = value;
            }
        }

        public bool ShowBoundaryArea
        {
            get
            {
                return showBoundaryArea;
            }

            set
            {
                showBoundaryArea = value;
            }
        }

        public bool IsLocked
        {
            get
            {
                return isLocked;
            }

            set
            {
                // Unlike the other setters, this one acts on the document. Assigning the same
                // value again still repeats the lock or unlock over every listed object.
                SetIsLocked(value);
            }
        }

        public LayupVisualization(Layup layup)
        {
            // The parent is stored first because the IsLocked assignment below already calls
            // SetIsLocked, which reads the parent's guid lists.
            this.parent = layup;

            // Construction therefore unlocks every object the layup lists in the active document,
            // and does not only clear the flag.
            IsLocked = false;
            IsSelected = false;
            // A new layup starts expanded and shown, unselected, unchecked and unlocked, with both
            // area overlays hidden.
            IsExpanded = true;
            ShowLayup = true;
            IsChecked = false;
            displayProperties = new LayupDisplayProperties();
            showLayupArea = false;
            showBoundaryArea = false;
        }

        /// <summary>
        /// Stores the flag first, then walks the layup area surfaces, the boundary area surfaces
        /// and the pre-planned tool paths, in that order, calling the same operation on each guid.
        /// </summary>
        private void SetIsLocked(bool value)
        {
            isLocked = value;

            bool changeCheckValue;

            // Lock Layup Geometry
            this.parent.LayupAreaSurfacesGuid.ForEach(g => {
                // A true value selects ObjectTable.Lock and false selects Unlock. An empty list
                // makes no calls.
                changeCheckValue = value ? RhinoDoc.ActiveDoc.Objects.Lock(g, true) : RhinoDoc.ActiveDoc.Objects.Unlock(g, true);
            });

            this.parent.BoundaryAreaSurfacesGuid.ForEach(g => {
                changeCheckValue = value ? RhinoDoc.ActiveDoc.Objects.Lock(g, true) : RhinoDoc.ActiveDoc.Objects.Unlock(g, true);
            });

            this.parent.PrePlannedToolPathsGuid.ForEach(g => {
                changeCheckValue = value ? RhinoDoc.ActiveDoc.Objects.Lock(g, true) : RhinoDoc.ActiveDoc.Objects.Unlock(g, true);
            });
        }
    }
}
