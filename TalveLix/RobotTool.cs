using System;
using Rhino.Geometry;
using Rhino.Collections;

namespace TalveLix
{
    /// <summary>
    /// Data structure holding tools for specific robot configuration
    /// </summary>
    public class RobotTool
    {
        //Fields

        // Tool Meshes for current Tool
        private RhinoList<Mesh> toolMeshes;

        // Tool Mesh Colors for current Tool
        private RhinoList<System.Drawing.Color> toolMeshColors;

        // Tool Mesh Materials - These will not get serialized.
        private RhinoList<Rhino.Display.DisplayMaterial> toolMeshMaterials;

        //TCP Plane for current Tool
        private Plane tcpPlane;

        /// <summary>
        /// X-Value of tool data.
        /// </summary>
        private double xData;

        /// <summary>
        /// Y-Value of tool data.
        /// </summary>
        private double yData;

        /// <summary>
        /// Z-Value of tool data.
        /// </summary>
        private double zData;

        /// <summary>
        /// A-Value of tool data.
        /// </summary>
        private double aData;

        /// <summary>
        /// B-Value of tool data.
        /// </summary>
        private double bData;

        /// <summary>
        /// C-Value of tool data.
        /// </summary>
        private double cData;

        /// <summary>
        /// Minimum cut length required for the tool.
        /// </summary>
        private double minimumCutLength;

        /// <summary>
        /// Distance the tool should be runway.
        /// </summary>
        private double runwayLength;

        /// <summary>
        /// No of meshes this DataTool contains
        /// </summary>
        private int meshCount;

        /// <summary>
        /// Determines whether a data tool is shown or not (default: false).
        /// </summary>
        private bool showTool;

        /// <summary>
        /// Mesh used to visualize the robot's joint 6.
        /// </summary>
        [NonSerialized]
        private Mesh jointMesh;

        //Constructor
        /// <summary>
        /// Data structure holding tools for specific robot configuration
        /// </summary>
        public RobotTool()
        {
            // MinimumCutLength and RunwayLength start at -1 rather than 0, and LoadTool keeps -1
            // when the archive lacks their keys. meshCount is not set here and stays 0 until
            // MeshCount is assigned.
            toolMeshes = new RhinoList<Mesh>();
            toolMeshColors = new RhinoList<System.Drawing.Color>();
            toolMeshMaterials = new RhinoList<Rhino.Display.DisplayMaterial>();
            // TcpPlane stays Plane.Unset until it is assigned or loaded.
            tcpPlane = Plane.Unset;
            xData = 0;
            yData = 0;
            zData = 0;
            aData = 0;
            bData = 0;
            cData = 0;
            minimumCutLength = -1;
            runwayLength = -1;
            showTool = false;
            jointMesh = new Mesh();
        }

        //Properties

        /// <summary>
        /// Gets or sets the tcpPlane
        /// </summary>
        public Plane TcpPlane
        {
            get { return tcpPlane; }
            set { tcpPlane = value; }
        }

        /// <summary>
        /// XYZ Offset of the tool
        /// </summary>
        public double XData
        {
            get { return xData; }
            set { xData = value; }
        }

        /// <summary>
        /// XYZ Offset of the tool
        /// </summary>
        public double YData
        {
            get { return yData; }
            set { yData = value; }
        }

        /// <summary>
        /// XYZ Offset of the tool
        /// </summary>
        public double ZData
        {
            get { return zData; }
            set { zData = value; }
        }

        /// <summary>
        /// ABC Offset of the tool
        /// </summary>
        public double AData
        {
            get { return aData; }
            set { aData = value; }
        }

        /// <summary>
        /// ABC Offset of the tool
        /// </summary>
        public double BData
        {
            get { return bData; }
            set { bData = value; }
        }

        /// <summary>
        /// ABC Offset of the tool
        /// </summary>
        public double CData
        {
            get { return cData; }
            set { cData = value; }
        }

        /// <summary>
        /// Gets or sets the minimum cutLength
        /// </summary>
        public double MinimumCutLength
        {
            get { return minimumCutLength; }
            set { minimumCutLength = value; }
        }

        /// <summary>
        /// Determines whether the tool should be visible.
        /// </summary>
        public bool ShowTool
        {
            get { return showTool; }
            set { showTool = value; }
        }

        /// <summary>
        /// Tool Meshes for current tool
        /// </summary>
        public RhinoList<Mesh> ToolMeshes
        {
            get { return toolMeshes; }
            set { toolMeshes = value; }
        }

        /// <summary>
        /// Tool Mesh Colors for current tool
        /// </summary>
        public RhinoList<System.Drawing.Color> ToolMeshColors
        {
            get { return toolMeshColors; }
            set { toolMeshColors = value; }
        }

        /// <summary>
        /// This is kept apart from ToolMeshes.Count and never updated automatically. SaveTool
        /// indexes ToolMeshes and ToolMeshColors from 0 to MeshCount - 1, so both lists need at
        /// least that many items.
        /// </summary>
        public int MeshCount
        {
            get { return meshCount; }
            set { meshCount = value; }
        }

        /// <summary>
        /// Gets / Sets the current list of Diplay Materials based on the ToolMeshColor
        /// </summary>
        public RhinoList<Rhino.Display.DisplayMaterial> ToolMeshMaterials
        {
            get { return toolMeshMaterials; }
            set { toolMeshMaterials = value; }
        }

        /// <summary>
        /// If no constant linear motion is required, avoid 'grounded' moves and ideally lift upward or downwards by this amount.
        /// </summary>
        public double RunwayLength
        {
            get { return runwayLength; }
            set { runwayLength = value; }
        }

        /// <summary>
        /// Mesh used to visualize the robot's joint 6.
        /// </summary>
        public Mesh JointMesh
        {
            get { return jointMesh; }
            set { jointMesh = value; }
        }

        //Methods
        /// <summary>
        /// Orients the robot on this tool's TCP plane
        /// </summary>
        /// <param name="robot"></param>
        public void OrientOnRobot(Robot robot)
        {
            //a transform cannot be calculated.
            if (toolMeshes == null || toolMeshes.Count == 0) { return; }
            // TransformTool also moves tcpPlane, so afterwards tcpPlane lies on
            // robot.CurrentToolTCP and the meshes keep their offsets from it.
            Rhino.Geometry.Transform transform = Rhino.Geometry.Transform.PlaneToPlane(tcpPlane, robot.CurrentToolTCP);
            this.TransformTool(transform);
        }

        /// <summary>
        /// Transforms this tool with the input transform.
        /// </summary>
        /// <param name="transform"></param>
        public void TransformTool(Rhino.Geometry.Transform transform)
        {
            //a transform cannot be calculated.
            if (toolMeshes == null || toolMeshes.Count == 0) { return; }
            // Plane is a struct. Calling Transform on the field changes it in place, whereas going
            // through the TcpPlane getter would transform a copy.
            this.tcpPlane.Transform(transform);
            foreach (Rhino.Geometry.Mesh tmesh in this.toolMeshes)
            {
                // The mesh instances are changed in place, so any caller holding these same meshes
                // sees them move.
                tmesh.Transform(transform);
            }

            // The joint mesh is not in toolMeshes and is moved separately. With no tool meshes,
            // the early return leaves it untouched as well.
            this.jointMesh.Transform(transform);
        }

        /// <summary>
        /// Generates material based on Tool Colors.
        /// </summary>
        public void GenerateToolMeshMaterials()
        {
            // Clearing first keeps repeated calls from stacking duplicates. The result has one
            // material per color, in the same order.
            this.toolMeshMaterials.Clear();

            foreach (var tcol in this.toolMeshColors)
            {
                // Shine 0 gives a diffuse-only material with no specular highlight.
                Rhino.Display.DisplayMaterial mat = new Rhino.Display.DisplayMaterial()
                {
                    Diffuse = tcol,
                    Shine = 0
                };
                this.toolMeshMaterials.Add(mat);
            }
        }
        /// <summary>
        /// Loads a previously saved RobotTool.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="loadedTool"></param>
        public static void LoadTool(string path, out RobotTool loadedTool)
        {
            // On any failure this stays null, so callers must check it rather than expect an
            // exception.
            loadedTool = null;
            try
            {
                RobotTool tempTool = new RobotTool();

                Rhino.FileIO.BinaryArchiveFile astream = new Rhino.FileIO.BinaryArchiveFile(path, Rhino.FileIO.BinaryArchiveMode.Read);
                astream.Open();

                // A key missing from the archive leaves the constructor default for that value.
                var adict = astream.Reader.ReadDictionary();

                if (adict.ContainsKey("MeshCount"))
                {
                    tempTool.MeshCount = (int)adict["MeshCount"];
                }

                // MeshCount must be read before this loop. Without the key it stays 0 and no
                // meshes or colors load.
                for (int i = 0; i < tempTool.MeshCount; i++)
                {
                    // Mesh and color keys are checked separately. A missing one is skipped without
                    // a placeholder, so later items shift down and the two lists can differ in
                    // length.
                    if (adict.ContainsKey("ToolMeshes" + i.ToString()))
                    {
                        Rhino.Geometry.Mesh tmesh = (Rhino.Geometry.Mesh)adict["ToolMeshes" + i.ToString()];
                        tmesh.Compact();
                        tempTool.ToolMeshes.Add(tmesh);
                    }
                    if (adict.ContainsKey("ToolMeshColors" + i.ToString()))
                    {
                        tempTool.ToolMeshColors.Add((System.Drawing.Color)adict["ToolMeshColors" + i.ToString()]);
                    }
                }

                // This runs after the loop because materials are built only from the colors loaded
                // above.
                tempTool.GenerateToolMeshMaterials();

                if (adict.ContainsKey("TcpPlane"))
                {
                    tempTool.TcpPlane = (Plane)adict["TcpPlane"];
                }
                if (adict.ContainsKey("XData"))
                {
                    tempTool.XData = (double)adict["XData"];
                }
                if (adict.ContainsKey("YData"))
                {
                    tempTool.YData = (double)adict["YData"];
                }
                if (adict.ContainsKey("ZData"))
                {
                    tempTool.ZData = (double)adict["ZData"];
                }
                if (adict.ContainsKey("AData"))
                {
                    tempTool.AData = (double)adict["AData"];
                }
                if (adict.ContainsKey("BData"))
                {
                    tempTool.BData = (double)adict["BData"];
                }
                if (adict.ContainsKey("CData"))
                {
                    tempTool.CData = (double)adict["CData"];
                }
                if (adict.ContainsKey("MinimumCutLength"))
                {
                    tempTool.MinimumCutLength = (double)adict["MinimumCutLength"];
                }
                if (adict.ContainsKey("RunwayLength"))
                {
                    tempTool.RunwayLength = (double)adict["RunwayLength"];
                }

                // The tool is handed out only after every read above has succeeded.
                loadedTool = tempTool;
                astream.Close();
            }
            catch (Exception e)
            {
                // The exception is shown to the user and not rethrown. The caller only sees
                // loadedTool still null.
                AddPath.ShowMessage(e.ToString(), "Runtime Error Occured");
            }
        }

        /// <summary>
        /// Save the RobotTool at the specified path.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="newTool"></param>
        public static void SaveTool(string path, ref RobotTool newTool)
        {
            // Unlike LoadTool, nothing here catches exceptions, so I/O and indexing errors reach
            // the caller.
            Rhino.FileIO.BinaryArchiveFile astream = new Rhino.FileIO.BinaryArchiveFile(path, Rhino.FileIO.BinaryArchiveMode.Write);
            astream.Open();

            //Create a dictionary
            Rhino.Collections.ArchivableDictionary adict = new Rhino.Collections.ArchivableDictionary();

            // These key names must match the ones LoadTool reads. ShowTool, JointMesh and the
            // materials are not written; LoadTool rebuilds materials from the colors.
            adict.Set("MeshCount", newTool.MeshCount);
            for (int i = 0; i < newTool.MeshCount; i++)
            {
                adict.Set("ToolMeshes" + i.ToString(), (Rhino.Geometry.GeometryBase)newTool.ToolMeshes[i]);
                adict.Set("ToolMeshColors" + i.ToString(), newTool.ToolMeshColors[i]);
            }
            adict.Set("TcpPlane", newTool.TcpPlane);
            adict.Set("XData", newTool.XData);
            adict.Set("YData", newTool.YData);
            adict.Set("ZData", newTool.ZData);
            adict.Set("AData", newTool.AData);
            adict.Set("BData", newTool.BData);
            adict.Set("CData", newTool.CData);
            adict.Set("MinimumCutLength", newTool.MinimumCutLength);
            adict.Set("RunwayLength", newTool.RunwayLength);

            // The whole tool goes out as a single dictionary, which LoadTool reads back with one
            // ReadDictionary call.
            astream.Writer.WriteDictionary(adict);

            astream.Close();
        }
    }

}
