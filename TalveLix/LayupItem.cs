using System.Collections.ObjectModel;
using System.Windows.Media;

namespace TalveLix
{
    /// <summary>
    /// A node of the layup tree (View/Edit Layup tab and the simulation tree): a laminate, a ply or a tape.
    /// The node holds only the numbers that find its item in AddPath.Instance.LayupList; its states are
    /// read from and written to that item through the static methods of ViewModelStaticMethods.
    /// </summary>
    public class LayupItem : BaseViewModel
    {
        #region Private Members

        /// <summary>
        /// The type is fixed at construction, and FillChildren and the number setters branch on it,
        /// so a node never changes between laminate, ply and tape.
        /// </summary>
        private readonly LayupItemType itemType;
        /// <summary>
        /// These three numbers are the node's only link to its data item, and -1 marks a level the
        /// node lacks. For example, ply 3 of laminate 2 holds 2, 3, -1.
        /// </summary>
        private int layupNumber;
        private int layerNumber;
        private int passNumber;
        private readonly ObservableCollection<LayupItem> children;
        private string name;
        private string roboSimName;
        private Brush robotSimBackColor;
        private bool isRoboSelected;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates a tree node and its children: a laminate gets its plies, a ply gets its tapes.
        /// </summary>
        /// <param name="type">Laminate, ply or tape</param>
        /// <param name="layupNumber">Number of the laminate</param>
        /// <param name="layerNumber">Number of the ply, -1 for a laminate</param>
        /// <param name="passNumber">Number of the tape, -1 for a laminate or a ply</param>
        /// <param name="isExpanded">Whether the node is expanded in the tree</param>
        /// <param name="isChecked">Whether the node is checked in the tree</param>
        public LayupItem(LayupItemType type, int layupNumber, int layerNumber, int passNumber, bool isExpanded, bool isChecked)
        {
            this.itemType = type;
            this.layupNumber = layupNumber;
            this.layerNumber = layerNumber;
            this.passNumber = passNumber;
            children = new ObservableCollection<LayupItem>();

            // Children are built before the names and tree states are read. Building a laminate
            // node builds its whole subtree, because each ply node fills its own tapes in turn.
            FillChildren();

            name = ViewModelStaticMethods.GetItemName(this);
            roboSimName = ViewModelStaticMethods.GetRoboSimItemName(this);

            // the callers pass the state stored in the layup list, it is written back only where it differs
            if (IsExpanded != isExpanded)
            {
                IsExpanded = isExpanded;
            }
            if (IsChecked != isChecked)
            {
                IsChecked = isChecked;
            }
        }

        /// <summary>
        /// Adds the plies of a laminate, or the tapes of a ply, as children of this node.
        /// </summary>
        private void FillChildren()
        {
            // Find returns the first match, so with duplicate laminate numbers every node binds to
            // the first one. A null list or an unknown number leaves the node without children.
            Layup layup = AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNumber);
            switch (itemType)
            {
                case LayupItemType.Layup:
                    if (layup?.LayerList == null)
                    {
                        return;
                    }
                    foreach (Layer layer in layup.LayerList)
                    {
                        // Ply nodes start with the expanded and checked states stored on the ply
                        // itself.
                        children.Add(new LayupItem(LayupItemType.Layer, layupNumber, layer.LayerNumber, -1, layer.Visualization.IsExpanded, layer.Visualization.IsChecked));
                    }
                    break;
                case LayupItemType.Layer:
                    Layer parentLayer = layup?.LayerList?.Find(l => l.LayerNumber == layerNumber);
                    if (parentLayer?.PassList == null)
                    {
                        return;
                    }
                    foreach (Pass pass in parentLayer.PassList)
                    {
                        // Tapes have nothing below them, so they are always created collapsed.
                        // Only the checked state comes from the pass.
                        children.Add(new LayupItem(LayupItemType.Pass, layupNumber, layerNumber, pass.PassNumber, false, pass.Visualization.IsChecked));
                    }
                    break;
                // Tape nodes get no children.
                default:
                    break;
            }
        }

        #endregion

        #region Tree Structure

        /// <summary> Laminate, ply or tape </summary>
        public LayupItemType ItemType
        {
            get { return itemType; }
        }

        /// <summary> Number of the laminate; the children follow it </summary>
        public int LayupNumber
        {
            get { return layupNumber; }
            // The number reaches every descendant: each child's setter passes it on to its own
            // children, so a laminate renumbers its plies and their tapes.
            set
            {
                layupNumber = value;
                foreach (LayupItem child in children)
                {
                    child.LayupNumber = value;
                }
                OnPropertyChanged(nameof(LayupNumber));
            }
        }

        /// <summary> Number of the ply, -1 for a laminate; the tapes of a ply follow it </summary>
        public int LayerNumber
        {
            get { return layerNumber; }
            set
            {
                layerNumber = value;
                // Only a ply passes its number down. A laminate keeps -1, and its plies keep their
                // own numbers.
                if (itemType == LayupItemType.Layer)
                {
                    foreach (LayupItem child in children)
                    {
                        child.LayerNumber = value;
                    }
                }
                OnPropertyChanged(nameof(LayerNumber));
            }
        }

        /// <summary> Number of the tape, -1 for a laminate or a ply </summary>
        public int PassNumber
        {
            get { return passNumber; }
            set
            {
                // Tapes have no children, so nothing is passed on.
                passNumber = value;
                OnPropertyChanged(nameof(PassNumber));
            }
        }

        /// <summary> Plies of a laminate, tapes of a ply, empty for a tape </summary>
        public ObservableCollection<LayupItem> Children
        {
            get { return children; }
        }

        #endregion

        #region Names

        /// <summary> Name shown in the layup tree </summary>
        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        /// <summary> Name shown in the simulation tree </summary>
        public string RoboSimName
        {
            get { return roboSimName; }
            set
            {
                roboSimName = value;
                OnPropertyChanged(nameof(RoboSimName));
            }
        }

        /// <summary> Hint shown when the mouse hovers the node </summary>
        public string ToolTip
        {
            // Computed on every read and never announced through OnPropertyChanged, so a bound
            // hint changes only when the binding reads it again.
            get { return ViewModelStaticMethods.GetToolTip(this); }
        }

        #endregion

        #region Simulation

        /// <summary> Background of the node in the simulation tree, green while the robot runs through it </summary>
        public Brush RobotSimBackColor
        {
            // An unset background reads as transparent, so a node the simulation never touched
            // shows no colour.
            get { return robotSimBackColor ?? Brushes.Transparent; }
            set
            {
                robotSimBackColor = value;
                OnPropertyChanged(nameof(RobotSimBackColor));
            }
        }

        /// <summary> Whether the robot is laying this tape in the animation </summary>
        public bool IsRoboSelected
        {
            get { return isRoboSelected; }
            set
            {
                isRoboSelected = value;
                OnPropertyChanged(nameof(IsRoboSelected));
            }
        }

        #endregion

        #region Tree States

        /// <summary> Checked in the tree; a checked tape is highlighted in the viewport </summary>
        public bool IsChecked
        {
            // There is no backing field, because the state lives on the item in the layup list.
            // The event is raised on every set, whether or not the value changed.
            get { return ViewModelStaticMethods.GetIsChecked(this); }
            set
            {
                ViewModelStaticMethods.SetIsChecked(this, value);
                OnPropertyChanged(nameof(IsChecked));
            }
        }

        /// <summary> Selected in the tree; a selected tape is highlighted in the viewport </summary>
        public bool IsSelected
        {
            get { return ViewModelStaticMethods.GetIsSelected(this); }
            set
            {
                ViewModelStaticMethods.SetIsSelected(this, value);
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        /// <summary> Expanded in the tree </summary>
        public bool IsExpanded
        {
            get { return ViewModelStaticMethods.GetIsExpanded(this); }
            set
            {
                ViewModelStaticMethods.SetIsExpanded(this, value);
                OnPropertyChanged(nameof(IsExpanded));
            }
        }

        #endregion

        #region Display Options

        /// <summary> Show the laminate, ply or tape </summary>
        public bool Show
        {
            // Like the tree states, each display option is stored on the layup list item. The
            // setter accepts any node type, and how a type without that option is handled is
            // decided in ViewModelStaticMethods.
            get { return ViewModelStaticMethods.GetVisibleStatus(this); }
            set
            {
                ViewModelStaticMethods.SetVisibleStatus(this, value);
                OnPropertyChanged(nameof(Show));
            }
        }

        /// <summary> Leave the laminate, ply or tape out of the program </summary>
        public bool Supress
        {
            get { return ViewModelStaticMethods.GetSupressStatus(this); }
            set
            {
                ViewModelStaticMethods.SetSupressStatus(this, value);
                OnPropertyChanged(nameof(Supress));
            }
        }

        /// <summary> Show the layup area of a laminate </summary>
        public bool ShowLayupArea
        {
            get { return ViewModelStaticMethods.GetLayupAreaVisibility(this); }
            set
            {
                ViewModelStaticMethods.SetLayupAreaVisibility(this, value);
                OnPropertyChanged(nameof(ShowLayupArea));
            }
        }

        /// <summary> Show the boundary area of a laminate </summary>
        public bool ShowBoundaryArea
        {
            get { return ViewModelStaticMethods.GetBoundaryAreaVisibility(this); }
            set
            {
                ViewModelStaticMethods.SetBoundaryAreaVisibility(this, value);
                OnPropertyChanged(nameof(ShowBoundaryArea));
            }
        }

        /// <summary> Show the mold of a laminate </summary>
        public bool ShowMold
        {
            get { return ViewModelStaticMethods.GetMoldVisibility(this); }
            set
            {
                ViewModelStaticMethods.SetMoldVisibility(this, value);
                OnPropertyChanged(nameof(ShowMold));
            }
        }

        /// <summary> Show the tape geometries of a ply </summary>
        public bool ShowTapes
        {
            get { return ViewModelStaticMethods.GetShowTapes(this); }
            set
            {
                ViewModelStaticMethods.SetShowTapes(this, value);
                OnPropertyChanged(nameof(ShowTapes));
            }
        }

        /// <summary> Show the tape edges of a ply </summary>
        public bool ShowTapeEdges
        {
            get { return ViewModelStaticMethods.GetShowTapeEdges(this); }
            set
            {
                ViewModelStaticMethods.SetShowTapeEdges(this, value);
                OnPropertyChanged(nameof(ShowTapeEdges));
            }
        }

        /// <summary> Show the robot frames of a ply or tape </summary>
        public bool ShowFrames
        {
            get { return ViewModelStaticMethods.GetShowFrames(this); }
            set
            {
                ViewModelStaticMethods.SetShowFrames(this, value);
                OnPropertyChanged(nameof(ShowFrames));
            }
        }

        /// <summary> Show the motion path of a ply or tape </summary>
        public bool ShowMotionPath
        {
            get { return ViewModelStaticMethods.GetShowPath(this); }
            set
            {
                ViewModelStaticMethods.SetShowPath(this, value);
                OnPropertyChanged(nameof(ShowMotionPath));
            }
        }

        /// <summary> Show the tape numbers of a ply </summary>
        public bool ShowPassNumbers
        {
            get { return ViewModelStaticMethods.GetShowPassNumber(this); }
            set
            {
                ViewModelStaticMethods.SetShowPassNumber(this, value);
                OnPropertyChanged(nameof(ShowPassNumbers));
            }
        }

        /// <summary> Lay the laminate, ply or tape in the reverse direction </summary>
        public bool FlipDirection
        {
            get { return ViewModelStaticMethods.GetFlipDirection(this); }
            set
            {
                ViewModelStaticMethods.SetFlipDirection(this, value);
                OnPropertyChanged(nameof(FlipDirection));
            }
        }

        #endregion
    }
}
