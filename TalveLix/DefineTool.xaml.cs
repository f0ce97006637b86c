/*
 * Builds a robot tool definition inside Rhino and saves it to an .addt file. The user picks
 * meshes, picks a TCP plane, and types six TCP default values and two layup lengths. One RobotTool
 * instance is the data context, and the pick handlers fill it in place. Saving validates the text
 * fields and the picked data before writing. Loading a file replaces the instance, rebinds it, and
 * adds its meshes to the active document as preview objects. Their ids are kept so a later load or
 * the closing handler can delete them.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Rhino;
using Rhino.UI;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.Collections;
using System.Windows.Controls.Primitives;

namespace TalveLix
{
    /// <summary>
    /// Interaction logic for DefineTool.xaml
    /// </summary>
    public partial class DefineTool : UserControl
    {
        /// <summary>
        /// Tool being edited and bound as DataContext, so form fields show its values; an import
        /// replaces it with the loaded tool.
        /// </summary>
        RobotTool newTool;
        /// <summary>
        /// Ids of the preview meshes this control added to the active document on import; these are
        /// the only objects it deletes.
        /// </summary>
        RhinoList<Guid> toolObjects;
        public DefineTool()
        {
            InitializeComponent();
            newTool = new RobotTool();
            // Starting as Plane.Unset lets SaveAs tell that no TCP plane has been picked or loaded
            // yet.
            newTool.TcpPlane = Plane.Unset;
            DataContext = newTool;
            toolObjects = new RhinoList<Guid>();
        }

        /// <summary>
        /// Validates in three stages and stops with a message at the first failure: TCP defaults,
        /// layup lengths, then geometry and plane. Values from a passed stage are already written
        /// to newTool, so with valid XYZABC but RunwayLength "abc" the six values are stored and
        /// nothing is saved.
        /// </summary>
        private void SaveAsButton_Click(object sender, RoutedEventArgs e)
        {
            // Default TCP //
            if (!(Double.TryParse(XData.Text, out double Xdata) &&
                Double.TryParse(YData.Text, out double Ydata) &&
                Double.TryParse(ZData.Text, out double Zdata) &&
                Double.TryParse(AData.Text, out double Adata) &&
                Double.TryParse(BData.Text, out double Bdata) &&
                Double.TryParse(CData.Text, out double Cdata)))
            {
                AddPath.ShowMessage("One or more TCP Default data values are invalid", "");
                return;
            }
            newTool.XData = Xdata;
            newTool.YData = Ydata;
            newTool.ZData = Zdata;
            newTool.AData = Adata;
            newTool.BData = Bdata;
            newTool.CData = Cdata;

            // The MinimumPassLength field feeds the tool's MinimumCutLength.
            if (!(Double.TryParse(MinimumPassLength.Text, out double minPassLength) &&
                Double.TryParse(RunwayLength.Text, out double runwayLength)))
            {
                AddPath.ShowMessage("One or more Layup related parameters are invalid", "");
                return;
            }
            newTool.MinimumCutLength = minPassLength;
            newTool.RunwayLength = runwayLength;

            // Rejects a plane that is still Unset or fails IsValid, and a mesh list that is null
            // or empty.
            if (newTool.TcpPlane == Plane.Unset ||
                newTool.TcpPlane.IsValid == false ||
                newTool.ToolMeshes == null ||
                newTool.ToolMeshes.Count == 0)
            {
                AddPath.ShowMessage("Tool meshes or TCP Plane are invalid", "");
                return;
            }

            try
            {
                SaveFileDialog importFileDialog = new SaveFileDialog
                {
                    DefaultExt = ".addt",
                    Filter = "AddPath Tool (*.addt) | *.addt",
                    InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                };
                // A cancelled dialog or empty file name ends the handler without saving or any
                // message.
                if (importFileDialog.ShowSaveDialog() && !string.IsNullOrEmpty(importFileDialog.FileName))
                {
                    RobotTool.SaveTool(importFileDialog.FileName, ref newTool);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the dialog or SaveTool are shown as full text rather than
                // propagated.
                AddPath.ShowMessage(ex.ToString(), "Runtime Error Occured");
            }
        }

        private void ImportFromFileButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog importFileDialog = new OpenFileDialog
                {
                    Filter = "AddPath Tool (*.addt) | *.addt",
                    Title = "Load Tool",
                    MultiSelect = false,
                    InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                };
                if (importFileDialog.ShowOpenDialog() && !string.IsNullOrEmpty(importFileDialog.FileName))
                {
                    RobotTool.LoadTool(importFileDialog.FileName, out RobotTool tool);
                    // A null tool means nothing usable was loaded; the current tool, bindings and
                    // preview objects stay as they were.
                    if (tool == null)
                        return;
                    newTool = tool;
                    // Rebinding makes every bound field show the loaded tool's values.
                    DataContext = newTool;

                    // Previous preview meshes are deleted first, so only the latest import's set
                    // stays in the document.
                    toolObjects.ForEach(o =>
                        RhinoDoc.ActiveDoc.Objects.Delete(o, true));
                    toolObjects.Clear();
                    // Colors are read by the same index as meshes; a color list shorter than the
                    // mesh list throws, and the catch below reports it.
                    for (int i = 0; i < newTool.ToolMeshes.Count; i++)
                    {
                        var attributes = new ObjectAttributes
                        {
                            ColorSource = ObjectColorSource.ColorFromObject,
                            ObjectColor = newTool.ToolMeshColors[i],
                        };
                        toolObjects.Add(RhinoDoc.ActiveDoc.Objects.AddMesh(newTool.ToolMeshes[i], attributes));
                    }
                }
            }
            catch (Exception ex)
            {
                AddPath.ShowMessage(ex.ToString(), "Runtime Error Occured");
            }
        }

        /// <summary>
        /// Deletes the preview meshes and clears their ids; it never cancels the close.
        /// </summary>
        public void DefineTool_Closing(object sender, CancelEventArgs e)
        {
            toolObjects.ForEach(o =>
                RhinoDoc.ActiveDoc.Objects.Delete(o, true));
            toolObjects.Clear();
        }

        /// <summary>
        /// Replaces the tool's whole mesh list with a fresh Rhino selection, together with a
        /// matching color list.
        /// </summary>
        private void ToolMeshButton_Click(object sender, RoutedEventArgs e)
        {

            //Make sure no Rhino commands are already running
            if (GetObject.ActiveGetObject(RhinoDoc.ActiveDoc) != null)
            {
                // Sending "!" cancels the running Rhino command so this selection can start.
                RhinoApp.SetFocusToMainWindow();
                RhinoApp.SendKeystrokes("!", false);
            }
            GetObject go = new GetObject();
            {
                go.GeometryFilter = ObjectType.Mesh;
                go.GroupSelect = true;
                go.DeselectAllBeforePostSelect = true;
            }
            // GetMultiple(0, 0) accepts any number of objects until the user finishes the
            // selection.
            GetResult result = go.GetMultiple(0, 0);
            // On cancel or an empty result the tool keeps its previous meshes and colors.
            if (result == GetResult.NoResult || result == GetResult.Cancel || result == GetResult.Nothing)
            {
                return;
            }
            var meshes = new RhinoList<Rhino.Geometry.Mesh>();
            var colors = new RhinoList<System.Drawing.Color>();
            foreach (ObjRef objRef in go.Objects())
            {
                // Null references and non-mesh objects are skipped, and a color is added only with
                // its mesh, so both lists stay index-aligned.
                if (objRef != null && objRef.Mesh() != null)
                {
                    meshes.Add(objRef.Mesh());
                    // DrawColor resolves by-layer and other color sources to the color the object
                    // actually shows.
                    colors.Add(objRef.Object().Attributes.DrawColor(RhinoDoc.ActiveDoc));
                }
            }
            newTool.ToolMeshes = meshes;
            newTool.ToolMeshColors = colors;
            // MeshCount is kept equal to the number of stored meshes.
            newTool.MeshCount = meshes.Count;

            go.Dispose();
        }

        /// <summary>
        /// Three point picks: origin, a point along X+, a point along Y+. Each axis is the unitized
        /// vector from the origin to its pick.
        /// </summary>
        private void TCPPlaneButton_Click(object sender, RoutedEventArgs e)
        {
            Rhino.Input.Custom.GetPoint origin = new Rhino.Input.Custom.GetPoint();
            origin.SetCommandPrompt("Select Origin, You can also type the cordinates in the format X, Y, Z and press Enter");
            origin.Get();
            if (origin.CommandResult() != Rhino.Commands.Result.Success)
                return;
            if (origin.CommandResult() != Rhino.Commands.Result.Success)
                return;

            Point3d originPoint = origin.Point();
            origin.SetCommandPrompt("Define X+ direction ");
            // Draws a rubber-band line from the origin while the user picks the direction point.
            origin.DrawLineFromPoint(originPoint, true);
            origin.Get();
            if (origin.CommandResult() != Rhino.Commands.Result.Success)
                return;
            // Example: origin (1,1,0) and pick (6,1,0) give (5,0,0), unitized to (1,0,0).
            var xAxis = new Vector3d(origin.Point()) - new Vector3d(originPoint);
            xAxis.Unitize();
            origin.SetCommandPrompt("Define Y+ direction");
            origin.DrawLineFromPoint(originPoint, false);
            origin.Get();
            if (origin.CommandResult() != Rhino.Commands.Result.Success)
                return;
            var yAxis = new Vector3d(origin.Point()) - new Vector3d(originPoint);
            yAxis.Unitize();
            // The Y direction must be perpendicular to X within the method's default angle
            // tolerance; with X (1,0,0), a pick giving (1,4,0) is rejected.
            if (!xAxis.IsPerpendicularTo(yAxis))
            {
                AddPath.ShowMessage("X and Y axes are not perpendicular to each other", "Invalid axes input");
                return;
            }
            // X × Y gives a right-handed frame, e.g. (1,0,0) × (0,1,0) = (0,0,1).
            var zAxis = Vector3d.CrossProduct(xAxis, yAxis);
            zAxis.Unitize();
            // Setting the axes directly keeps the picked directions exactly as computed.
            var plane = new Plane
            {
                Origin = originPoint,
                XAxis = xAxis,
                YAxis = yAxis,
                ZAxis = zAxis
            };
            // Any early return above leaves the previous TCP plane unchanged.
            newTool.TcpPlane = plane;
            origin.Dispose();
        }

    }
}
