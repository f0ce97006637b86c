/*
 * Bundles the display settings for a robot. It holds one DisplayMaterial each for the base, the
 * axes A1 to A6, E1, E2 and the tool; state colours for soft and hard limits, singularity,
 * workspace violation and tool collision; and a highlight flag per part. The constructor assigns
 * the colours first and then builds the materials from them, so each material starts from its
 * part's normal colour. Every accessor only reads or stores its field. Changing a colour or the
 * transparency afterwards therefore leaves the already-built materials as they are.
 */
using System.Drawing;
using Rhino.Display;

namespace TalveLix
{
    /// <summary>
    /// A class that holds Robot display properties
    /// </summary>
    public class RobotDisplayProperties
    {
        #region MEMBER_DATA

        /// <summary>
        /// Per-part materials. The constructor builds each one as its own instance, so editing one
        /// part's material does not change another's.
        /// </summary>
        private DisplayMaterial baseColor;
        private DisplayMaterial a1Color;
        private DisplayMaterial a2Color;
        private DisplayMaterial a3Color;
        private DisplayMaterial a4Color;
        private DisplayMaterial a5Color;
        private DisplayMaterial a6Color;
        private DisplayMaterial toolDisplayMaterial;
        private DisplayMaterial e1Color;
        private DisplayMaterial e2Color;

        /// <summary>
        /// State colours kept as plain values. Nothing in this class applies them to the materials.
        /// </summary>
        private Color softLimitColor;
        private Color hardLimitColor;
        private Color normalRobotColor;
        private Color normalBaseColor;
        /// <summary>
        /// Transparency passed to every part material except the tool's. It is read only while the
        /// constructor runs.
        /// </summary>
        private double jointTransperancy;
        private Color workSpaceViolationColor;
        private Color singularityReachedColor;
        private Color normalToolColor;
        private Color collidedToolColor;

        /// <summary>
        /// Highlight flags, one per part. The constructor never sets them, so all start false.
        /// </summary>
        private bool robotBaseHighlighted;
        private bool a1Highlighted;
        private bool a2Highlighted;
        private bool a3Highlighted;
        private bool a4Highlighted;
        private bool a5Highlighted;
        private bool a6Highlighted;
        private bool e1Highlighted;
        private bool e2Highlighted;

        #endregion

        #region EXTERNAL_ACCESSORS

        /// <summary>A public accessor for BaseColor</summary>
        public DisplayMaterial BaseDisplay
        {
            get
            {
                // Returns the stored reference rather than a copy. Changing its properties, such
                // as Diffuse, alters the material this object holds.
                return baseColor;
            }

            set
            {
                // Stores the reference exactly as given. Assigning one DisplayMaterial to several
                // parts makes them share it, and null is kept as is.
                baseColor = value;
            }
        }

        /// <summary>A public accessor for A1Color</summary>
        public DisplayMaterial A1Material
        {
            get
            {
                // Reads the field a1Color. A2 to A6, E1 and E2 follow the same pattern with their
                // own fields.
                return a1Color;
            }

            set
            {
                a1Color = value;
            }
        }

        /// <summary>A public accessor for A2Color</summary>
        public DisplayMaterial A2Material
        {
            get
            {
                return a2Color;
            }

            set
            {
                a2Color = value;
            }
        }

        /// <summary>A public accessor for A3Color</summary>
        public DisplayMaterial A3Material
        {
            get
            {
                return a3Color;
            }

            set
            {
                a3Color = value;
            }
        }

        /// <summary>A public accessor for A4Color</summary>
        public DisplayMaterial A4Material
        {
            get
            {
                return a4Color;
            }

            set
            {
                a4Color = value;
            }
        }

        /// <summary>A public accessor for A5Color</summary>
        public DisplayMaterial A5Material
        {
            get
            {
                return a5Color;
            }

            set
            {
                a5Color = value;
            }
        }

        /// <summary>A public accessor for A6Color</summary>
        public DisplayMaterial A6Material
        {
            get
            {
                return a6Color;
            }

            set
            {
                a6Color = value;
            }
        }

        /// <summary>A public accessor for SoftLimitColor</summary>
        public Color SoftLimitColor
        {
            get
            {
                return softLimitColor;
            }

            set
            {
                // Only stores the colour. It reaches the display only where a caller reads it back
                // and applies it.
                this.softLimitColor = value;
            }
        }

        /// <summary>A public accessor for HardLimitColor</summary>
        public Color HardLimitColor
        {
            get
            {
                return hardLimitColor;
            }

            set
            {
                hardLimitColor = value;
            }
        }

        /// <summary>A public accessor for NormalRobotColor</summary>
        public Color NormalRobotColor
        {
            get
            {
                // Used once by the constructor to seed the axis materials. Reassigning it later
                // does not recolour them.
                return normalRobotColor;
            }

            set
            {
                normalRobotColor = value;
            }
        }

        /// <summary>A public accessor for JointTransperancy</summary>
        public double JointTransperancy
        {
            get
            {
                return jointTransperancy;
            }

            set
            {
                // Only stored. Materials built in the constructor keep the transparency they were
                // created with.
                jointTransperancy = value;
            }
        }

        /// <summary>A public accessor for WorkSpaceViolationColor</summary>
        public Color WorkSpaceViolationColor
        {
            get
            {
                // A plain stored colour. No material here is switched to it automatically.
                return workSpaceViolationColor;
            }

            set
            {
                workSpaceViolationColor = value;
            }
        }

        /// <summary>A public accessor for NormalBaseColor</summary>
        public Color NormalBaseColor
        {
            get
            {
                return normalBaseColor;
            }

            set
            {
                // A later change does not recolour BaseDisplay, which took NormalBaseColor when it
                // was created.
                normalBaseColor = value;
            }
        }

        /// <summary> A public accessor for ToolDisplayMaterial </summary>
        public DisplayMaterial ToolDisplayMaterial
        {
            get
            {
                return toolDisplayMaterial;
            }

            set
            {
                // Replaces the tool material outright. NormalToolColor and CollidedToolColor are
                // not consulted.
                this.toolDisplayMaterial = value;
            }
        }

        /// <summary> A public accessor for SingularityReachedColor </summary>
        public Color SingularityReachedColor
        {
            get
            {
                // Returns the stored value, an opaque dark grey by default.
                return singularityReachedColor;
            }

            set
            {
                this.singularityReachedColor = value;
            }
        }

        /// <summary> A public accessor for NormalToolColor </summary>
        public Color NormalToolColor
        {
            get
            {
                return normalToolColor;
            }

            set
            {
                this.normalToolColor = value;
            }
        }

        /// <summary> A public accessor for CollidedToolColor </summary>
        public Color CollidedToolColor
        {
            get
            {
                return collidedToolColor;
            }

            set
            {
                this.collidedToolColor = value;
            }
        }

        /// <summary>A public accessor for E1Color</summary>
        public DisplayMaterial E1Material
        {
            get
            {
                return e1Color;
            }

            set
            {
                e1Color = value;
            }
        }

        /// <summary>A public accessor for E2Color</summary>
        public DisplayMaterial E2Material
        {
            get
            {
                return e2Color;
            }

            set
            {
                e2Color = value;
            }
        }

        /// <summary>A public accessor for robotBaseHighlighted</summary>
        public bool RobotBaseHighlighted
        {
            get
            {
                return robotBaseHighlighted;
            }

            set
            {
                // A stored flag only. Toggling it changes no material or colour in this class.
                robotBaseHighlighted = value;
            }
        }

        /// <summary>A public accessor for a1Highlighted</summary>
        public bool A1Highlighted
        {
            get
            {
                return a1Highlighted;
            }

            set
            {
                a1Highlighted = value;
            }
        }

        /// <summary>A public accessor for a2Highlighted</summary>
        public bool A2Highlighted
        {
            get
            {
                return a2Highlighted;
            }

            set
            {
                a2Highlighted = value;
            }
        }

        /// <summary>A public accessor for a3Highlighted</summary>
        public bool A3Highlighted
        {
            get
            {
                return a3Highlighted;
            }

            set
            {
                a3Highlighted = value;
            }
        }

        /// <summary>A public accessor for a4Highlighted</summary>
        public bool A4Highlighted
        {
            get
            {
                return a4Highlighted;
            }

            set
            {
                a4Highlighted = value;
            }
        }

        /// <summary>A public accessor for a5Highlighted</summary>
        public bool A5Highlighted
        {
            get
            {
                return a5Highlighted;
            }

            set
            {
                a5Highlighted = value;
            }
        }

        /// <summary>A public accessor for a6Highlighted</summary>
        public bool A6Highlighted
        {
            get
            {
                return a6Highlighted;
            }

            set
            {
                a6Highlighted = value;
            }
        }

        /// <summary>A public accessor for e1Highlighted</summary>
        public bool E1Highlighted
        {
            get
            {
                return e1Highlighted;
            }

            set
            {
                e1Highlighted = value;
            }
        }

        /// <summary>A public accessor for e2Highlighted</summary>
        public bool E2Highlighted
        {
            get
            {
                return e2Highlighted;
            }

            set
            {
                e2Highlighted = value;
            }
        }

        #endregion
        
        /// <summary>
        /// Default constructor
        /// </summary>
        public RobotDisplayProperties()
        {
            // Set before any material is built because each part material below reads it. A value
            // of 0.0 gives opaque parts.
            jointTransperancy = 0.0;

            // Colours are assigned before the materials because the material constructors read
            // NormalRobotColor and NormalBaseColor through their getters. Moved below, those reads
            // would return Color.Empty.
            normalRobotColor = Color.GhostWhite;
            normalBaseColor = Color.Black;

            // FromArgb with three arguments gives full alpha, so this grey is opaque.
            singularityReachedColor = Color.FromArgb(60, 60, 60);
            // Soft limit uses the lighter red and hard limit the darker one, keeping the two
            // levels apart.
            softLimitColor = Color.IndianRed;
            hardLimitColor = Color.DarkRed;

            workSpaceViolationColor = Color.Aqua;

            // The normal tool colour seeds toolDisplayMaterial below. The collided colour is only
            // stored for callers.
            normalToolColor = Color.ForestGreen;
            collidedToolColor = Color.Crimson;

            // The base keeps a white specular with shine 1.0. Unlike the joint materials, which
            // use a black specular, it can show specular highlights.
            baseColor = new DisplayMaterial(NormalBaseColor, jointTransperancy)
            {
                Specular = Color.White,
                Shine = 1.0
            };

            // A1 to A6, E1 and E2 all begin with the same normal robot colour, transparency, black
            // specular and shine, each as a separate object.
            a1Color = new DisplayMaterial(NormalRobotColor, jointTransperancy)
            {
                Specular = Color.Black, //Makes sure specular reflections don't happen
                Shine =1.0
            };

            a2Color = new DisplayMaterial(NormalRobotColor, jointTransperancy)
            {
                Specular = Color.Black, //Makes sure specular reflections don't happen
                Shine = 1.0
            };

            a3Color = new DisplayMaterial(NormalRobotColor, jointTransperancy)
            {
                Specular = Color.Black, //Makes sure specular reflections don't happen
                Shine = 1.0
            };

            a4Color = new DisplayMaterial(NormalRobotColor, jointTransperancy)
            {
                Specular = Color.Black, //Makes sure specular reflections don't happen
                Shine = 1.0
            };

            a5Color = new DisplayMaterial(NormalRobotColor, jointTransperancy)
            {
                Specular = Color.Black, //Makes sure specular reflections don't happen
                Shine = 1.0
            };

            a6Color = new DisplayMaterial(NormalRobotColor, jointTransperancy)
            {
                Specular = Color.Black, //Makes sure specular reflections don't happen
                Shine = 1.0
            };

          

            // E1 and E2 are built exactly like the arm axes, so by default they look the same as
            // A1 to A6.
            e1Color = new DisplayMaterial(NormalRobotColor, jointTransperancy)
            {
                Specular = Color.Black, //Makes sure specular reflections don't happen
                Shine = 1.0
            };

            e2Color = new DisplayMaterial(NormalRobotColor, jointTransperancy)
            {
                Specular = Color.Black, //Makes sure specular reflections don't happen
                Shine = 1.0
            };

            // The tool's transparency is the literal 0.0, not jointTransperancy, so it does not
            // follow the joint value.
            toolDisplayMaterial = new DisplayMaterial(NormalToolColor, 0.0)
            {
                Specular = Color.Black, //Makes sure specular reflections don't happen
                Shine = 1.0
            };
        }
    }
}
