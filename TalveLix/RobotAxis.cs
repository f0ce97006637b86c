using System;
using System.Drawing;
using System.Linq;
using Rhino.Collections;
using Rhino.Display;
using Rhino.Geometry;

namespace TalveLix
{
    /// <summary>
    /// Stores the joint information for the components
    /// </summary>
    [Serializable]
    public class RobotAxis
    {
        /// <summary>Array to store the joint meshes For each axis</summary>
        private RhinoList<Mesh> jointMeshes;

        /// <summary>Array of mesh colors For debuging</summary>
        private RhinoList<Color> meshColor;

        /// <summary>Used to store the material For displaying the state</summary>
        [NonSerialized] private RhinoList<DisplayMaterial> meshMaterials;

        /// <summary>Axis Plane</summary>
        private Plane axisPlane;

        /// <summary>Axis Soft Limit  Min</summary>
        private double softLimitMin;

        /// <summary>Axis Soft Limit  Max</summary>
        private double softLimitMax;

        /// <summary> Axis Hard Limit  Min</summary>
        private double hardLimitMin;

        /// <summary> Axis Hard Limit  Max</summary>
        private double hardLimitMax;

        /// <summary>Keeps count of the number of mesh models For this axis</summary>
        private int meshCount;

        /// <summary>Robot Axis number</summary>
        private int axisNumber;

        /// <summary>Stores the state of the axis</summary>
        [NonSerialized] private EnumClass.AxisState axisState;

        /// <summary>Holds CombinedMesh of Axis</summary>
        [NonSerialized] private Mesh combinedMesh;

        /// <summary>Holds CurrentPosition of Axis</summary>
        private double currentPosition;

        #region EXTERNAL_ACCESSORS

        /// <summary>A public accessor for the mesh models of the robot</summary>
        public RhinoList<Mesh> JointMeshes
        {
            // This returns the live list. TransformAxis moves its meshes in place, so anyone
            // holding the same meshes sees them move.
            get
            {
                return this.jointMeshes;
            }

            set
            {
                this.jointMeshes = value;
            }
        }

        /// <summary>A public accessor for the mesh Color</summary>
        public RhinoList<Color> MeshColor
        {
            // GenerateMeshMaterials reads these colours; entry i becomes material i.
            get
            {
                return this.meshColor;
            }

            set
            {
                this.meshColor = value;
            }
        }

        /// <summary>A public accessor for the axis plane</summary>
        public Plane AxisPlane
        {
            get
            {
                return this.axisPlane;
            }

            // Plane.Unset marks an axis with no plane given, and TransformAxis leaves such a plane
            // untouched.
            set
            {
                this.axisPlane = value;
            }
        }

        /// <summary>A public accessor for axisNumber</summary>
        public int AxisNumber
        {
            get
            {
                return this.axisNumber;
            }

            set
            {
                this.axisNumber = value;
            }
        }

        /// <summary> A public accessor for Soft Limit Min </summary>
        public double SoftLimitMin
        {
            get
            {
                return this.softLimitMin;
            }

            // No ordering between the min and max of the soft or hard limits is enforced here.
            set
            {
                this.softLimitMin = value;
            }
        }

        /// <summary> A public accessor for Soft Limit Max </summary>
        public double SoftLimitMax
        {
            get
            {
                return this.softLimitMax;
            }

            set
            {
                this.softLimitMax = value;
            }
        }

        /// <summary> A public accessor for Hard Limit Min</summary>
        public double HardLimitMin
        {
            get
            {
                return this.hardLimitMin;
            }

            set
            {
                this.hardLimitMin = value;
            }
        }

        /// <summary> A public accessor for Hard Limit Max</summary>
        public double HardLimitMax
        {
            get
            {
                return this.hardLimitMax;
            }

            set
            {
                this.hardLimitMax = value;
            }
        }

        /// <summary>A public accessor for AxisState</summary>
        public EnumClass.AxisState AxisState
        {
            get
            {
                return axisState;
            }

            // This field is not serialized, so a deserialized axis holds the enum's default value
            // instead of the constructor's Normal.
            set
            {
                axisState = value;
            }
        }

        /// <summary>A public accessor for CurrentPosition</summary>
        public double CurrentPosition
        {
            get
            {
                return currentPosition;
            }

            set
            {
                currentPosition = value;
            }
        }


        /// <summary>A public accessor for MeshCount</summary>
        public int MeshCount
        {
            get
            {
                return meshCount;
            }

            // This is set on its own; nothing here keeps it equal to JointMeshes.Count.
            set
            {
                meshCount = value;
            }
        }

        /// <summary>A public accessor for MeshMaterials</summary>
        public RhinoList<DisplayMaterial> MeshMaterials
        {
            // This list is not serialized, and deserialization does not run the constructor. On a
            // deserialized axis it stays null until a list is assigned.
            get
            {
                return meshMaterials;
            }

            set
            {
                this.meshMaterials = value;
            }
        }

        /// <summary>A public accessor for CombinedMesh</summary>
        public Mesh CombinedMesh
        {
            get
            {
                return combinedMesh;
            }

            set
            {
                combinedMesh = value;
            }
        }


        #endregion

        /// <summary>
        /// Default constructor
        /// </summary>
        public RobotAxis()
        {
            // The lists start empty rather than null, so TransformAxis and GenerateMeshMaterials
            // work on a newly built axis.
            jointMeshes = new RhinoList<Mesh>();
            meshColor = new RhinoList<Color>();
            meshMaterials = new RhinoList<DisplayMaterial>();
            axisPlane = Plane.Unset;
            axisNumber = 0;
            axisState = EnumClass.AxisState.Normal;
            currentPosition = 0.0;
            meshCount = 0;
            combinedMesh = new Mesh();
        }

        /// <summary>
        /// Applies one transform, in place, to the plane, to every non-null joint mesh and to the
        /// combined mesh.
        /// </summary>
        public void TransformAxis(Transform xform)
        {
            // An unset plane is skipped so that it still equals Plane.Unset afterwards.
            if (axisPlane != Plane.Unset)
            {
                // axisPlane is a struct field, so Transform changes the stored plane. Going
                // through the AxisPlane property would only change a copy.
                axisPlane.Transform(xform);
            }

            //Transform joint meshes
             jointMeshes.Where(m => m != null).ToList().ForEach(m => m.Transform(xform));

            // combinedMesh is not serialized, so a deserialized axis needs it reassigned before
            // this call.
            combinedMesh.Transform(xform);
        }

        /// <summary>
        /// Transforms the colors in the Mesh color Array to display materials used for rendering the joint meshes
        /// </summary>
        public void GenerateMeshMaterials()
        {
            // The list is rebuilt from scratch on each call, so materials stay index-aligned with
            // meshColor. An empty colour list leaves no materials.
            this.meshMaterials.Clear();

            foreach (Color currentColor in this.meshColor)
            {
                // Shine 0 gives a matt finish, and transparency stays at the DisplayMaterial
                // default.
                DisplayMaterial currentMaterial = new DisplayMaterial
                {
                    Diffuse = currentColor,
                    Shine = 0.0,
                };

                this.meshMaterials.Add(currentMaterial);
            }
        }
    }
}
