/*
 * Draws a layup editor's preview into Rhino viewports on top of the scene objects, reading what to
 * show from the editor window's tabs, list boxes and check boxes on every redraw. PostDrawObjects
 * first collects the selected and keyboard-focused rows of the mold, layup-area, boundary and
 * toolpath lists. It then passes those indices to per-category drawing methods, which brighten the
 * chosen items and bring them to the front. GenerateNormals refills the four normal and color
 * lists before the surface methods read them, so each line and its color stay index-aligned. One
 * ConstructionPlane instance is shared by the zero-direction and mold-reference drawings, and each
 * sets its plane before drawing.
 */
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Drawing;
using System.Linq;

namespace TalveLix
{
    public class AddEditLayupDisplayConduit : DisplayConduit
    {
        // Private members
        private ConstructionPlane zeroDirectionCPlane;
        /// <summary>
        /// layupNormal and layupNormalColor are parallel lists: entry i of the color list colors
        /// line i, and GenerateNormals clears and refills both together. boundaryNormal and
        /// boundaryNormalColor follow the same rule.
        /// </summary>
        private Rhino.Collections.RhinoList<Line> layupNormal;
        private Rhino.Collections.RhinoList<Line> boundaryNormal;
        private Rhino.Collections.RhinoList<Color> layupNormalColor;
        private Rhino.Collections.RhinoList<Color> boundaryNormalColor;
        /// <summary>
        /// Read from the window once in the constructor; every frame draws from this layup object's
        /// current contents.
        /// </summary>
        private Layup activeLayup;
        private AddEditLayup parentWindow;


        /// <summary>
        /// Enabling the conduit here makes it draw from the next redraw onward. The construction
        /// plane starts on the layup's zero direction, with 10 grid lines spaced 5 units apart and
        /// the Z axis hidden.
        /// </summary>
        public AddEditLayupDisplayConduit(ref AddEditLayup parent)
        {
            parentWindow = parent;
            activeLayup = parent.ActiveLayup;
            Enabled = true;

            zeroDirectionCPlane = new ConstructionPlane()
            {
                Plane = activeLayup.ZeroDirection,
                GridLineCount = 10,
                GridSpacing = 5,
                ShowAxes = true,
                ShowGrid = true,
                ShowZAxis = false,
                GridXColor = Color.DarkRed,
                GridYColor = Color.DarkGreen,
                GridZColor = Color.DarkBlue,
                Name = "Zero Direction"
            };

            layupNormal = new Rhino.Collections.RhinoList<Line>();
            layupNormalColor = new Rhino.Collections.RhinoList<Color>();
            boundaryNormal = new Rhino.Collections.RhinoList<Line>();
            boundaryNormalColor = new Rhino.Collections.RhinoList<Color>();
        }
        /// <summary>
        /// Runs after Rhino draws the document objects on each viewport redraw. The zero-direction
        /// plane is skipped in PrePlanned mode. Mold items appear only on the mold tab, and areas,
        /// normals and toolpaths only on the geometry tab, while custom home planes are drawn on
        /// every tab. An exception from any step ends drawing for that frame and is discarded, so
        /// the steps after it are not drawn in that frame.
        /// </summary>
        protected override void PostDrawObjects(DrawEventArgs e)
        {
            try
            {
                GetSelectedIndices(out var selectedLayupAreaIndices, out var layupHighlighted, out var selectedBoundaryAreaIndices,
                    out var boundaryHighlighted, out var selectedPreplannedIndices, out var toolpathHighlighted, out var selectedMoldIndices, out var moldHighlighted);

                // Draw ZeroDirection plane
                if (activeLayup.PlannerMode != (int)EnumClass.PlannerMode.PrePlanned)
                    DrawZeroDirectionPlane(e);

                // This comes after the zero-direction plane because both use zeroDirectionCPlane;
                // when a mold reference is set, the shared plane is left on it until the next
                // frame resets it.
                if (parentWindow.MoldDefinitionTab.IsSelected)
                {
                    DrawMoldGeometries(selectedMoldIndices, moldHighlighted, e);
                    DrawMoldReferencePlane(e);
                }

                if (parentWindow.GeometryTab.IsSelected)
                {
                    // Generate the normal lines for each area surface - only evaluate now!
                    GenerateNormals(selectedLayupAreaIndices, layupHighlighted, selectedBoundaryAreaIndices, boundaryHighlighted);

                    // The normals must be regenerated before this call. DrawLayupSurfaces and
                    // DrawBoundarySurfaces read the lists filled by GenerateNormals and use their
                    // colors to decide which normals belong to selected areas.
                    DrawLayupSurfaces(selectedLayupAreaIndices, layupHighlighted, e);
                    // Draw the LayupArea outlines
                    DrawBoundarySurfaces(selectedBoundaryAreaIndices, boundaryHighlighted, e);

                    if (activeLayup.PlannerMode == (int)EnumClass.PlannerMode.PrePlanned)
                        DrawToolPaths(selectedPreplannedIndices, toolpathHighlighted, e);
                }

                DrawCustomHomePlanes(e);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Draws each mold element in a translucent pale color, switching to red, 3-pixel curves
        /// and always-in-front depth when its index is selected or focused. The element's type
        /// picks the draw call: points become 4-pixel dots, curves and edges become lines, surfaces
        /// are drawn as wireframe, and breps and meshes are shaded. Polysurfaces, extrusions and
        /// AnyObject go through Brep.TryConvertBrep and are skipped when that returns null. Types
        /// without a case are not drawn.
        /// </summary>
        private void DrawMoldGeometries(Rhino.Collections.RhinoList<int> selectedMoldIndices, int moldHighlighted, DrawEventArgs e)
        {
            // Draw mold geometries
            for (int l = 0; l < activeLayup.LayupMold.MoldSurfaces.Count; l++)
            {
                // A fresh material and thickness on each pass keep one element's highlight from
                // carrying over to the next.
                var material = new DisplayMaterial() { Diffuse = Color.PaleVioletRed, Transparency = 0.6 };
                var thickness = 1;
                // Process selected surfaces
                if (selectedMoldIndices.Contains(l) || l == moldHighlighted)
                {
                    material.Diffuse = Color.Red;
                    material.Transparency = 0.1;
                    thickness = 3;
                    // Turn off depth mode - makes selected surfaces stand out
                    e.Display.DepthMode = DepthMode.AlwaysInFront;
                }
                var moldSurface = activeLayup.LayupMold.MoldSurfaces[l];
                switch (activeLayup.LayupMold.MoldSurfaces[l].ObjectType)
                {
                    case ObjectType.Point:
                        {
                            var item = moldSurface as Rhino.Geometry.Point;
                            e.Display.DrawPoint(item.Location, PointStyle.RoundSimple, 4, material.Diffuse);
                            break;
                        }
                    case ObjectType.Curve:
                        {
                            var item = moldSurface as Curve;
                            e.Display.DrawCurve(item, material.Diffuse, thickness);
                            break;
                        }
                    case ObjectType.Surface:
                        {
                            var item = moldSurface as Surface;
                            e.Display.DrawSurface(item, material.Diffuse, 2);
                            break;
                        }
                    case ObjectType.Brep:
                        {
                            var item = moldSurface as Brep;
                            e.Display.DrawBrepShaded(item, material);
                            break;
                        }
                    case ObjectType.Mesh:
                        {
                            var item = moldSurface as Mesh;
                            e.Display.DrawMeshShaded(item, material);
                            break;
                        }
                    case ObjectType.EdgeFilter:
                        {
                            var item = moldSurface as Curve;
                            e.Display.DrawCurve(item, material.Diffuse, thickness);
                            break;
                        }
                    case ObjectType.PolysrfFilter:
                    case ObjectType.Extrusion:
                    case ObjectType.AnyObject:
                        {
                            var item = Brep.TryConvertBrep(moldSurface);
                            if (item != null)
                                e.Display.DrawBrepShaded(item, material);
                            break;
                        }
                }

                // Reset depth to not always in front for all other areas
                e.Display.DepthMode = DepthMode.Neutral;
            }
        }
        /// <summary>
        /// Draws only when the mold has a reference plane set. It reuses zeroDirectionCPlane by
        /// replacing its plane, draws it in front of all geometry with a dark red origin dot, and
        /// places a red caption 12 units along the plane's negative Y. Depth returns to neutral
        /// afterwards.
        /// </summary>
        private void DrawMoldReferencePlane(DrawEventArgs e)
        {
            if (activeLayup.LayupMold.MoldReference != Plane.Unset)
            {
                zeroDirectionCPlane.Plane = activeLayup.LayupMold.MoldReference;
                e.Display.DepthMode = DepthMode.AlwaysInFront;
                e.Display.DrawConstructionPlane(zeroDirectionCPlane);
                // Draw origin sphere
                e.Display.DrawPoint(zeroDirectionCPlane.Plane.Origin, PointStyle.Simple, 2, Color.DarkRed);
                // Draw Text
                var textPlane = zeroDirectionCPlane.Plane;
                textPlane.Origin = zeroDirectionCPlane.Plane.PointAt(5, -10, 0);
                e.Display.Draw2dText("Mold Reference Plane", Color.Red, zeroDirectionCPlane.Plane.PointAt(0, -12, 0), false, 12, Rhino.UI.Fonts.NormalFont.Name);

                textPlane.Origin = zeroDirectionCPlane.Plane.PointAt(-2, 3, 0);
                textPlane.Rotate(RhinoMath.ToRadians(90), textPlane.ZAxis);
                e.Display.DepthMode = DepthMode.Neutral;
            }
        }
        /// <summary>
        /// Draws a layup-area brep shaded only if its row is selected or focused, or if
        /// ShowLayupAreaCheckBox.IsChecked is false, in which case every area is drawn. Selected
        /// areas turn orange and are drawn in front. The second loop applies the same rule to
        /// normals, recognising selected ones by the orange color GenerateNormals gave them.
        /// </summary>
        private void DrawLayupSurfaces(Rhino.Collections.RhinoList<int> selectedLayupAreaIndices, int layupHighlighted, DrawEventArgs e)
        {
            // Draw LayupArea outlines
            for (int i = 0; i < activeLayup.LayupAreaSurfaces.Count; i++)
            {
                var material = new DisplayMaterial() { Diffuse = Color.GreenYellow, Transparency = 0.6 };

                // Process selected surfaces
                if (selectedLayupAreaIndices.Contains(i) || i == layupHighlighted)
                {
                    e.Display.DepthMode = DepthMode.AlwaysInFront;
                    material.Diffuse = Color.Orange;     // Highlight color
                }
                if (selectedLayupAreaIndices.Contains(i) || i == layupHighlighted || parentWindow.ShowLayupAreaCheckBox.IsChecked == false)
                {
                    e.Display.DrawBrepShaded(activeLayup.LayupAreaSurfaces[i], material);
                }

                // Reset depth to not always in front for all other areas
                e.Display.DepthMode = DepthMode.Neutral;
            }

            // Draw LayupArea normals
            for (int i = 0; i < layupNormal.Count; i++)
            {
                var line = layupNormal[i];
                var thickness = 2;
                var arrowScale = 20;

                // GenerateNormals colors every face of a selected or focused layup area orange, so
                // the color serves as the selection flag. Such normals are drawn 3 pixels wide
                // with arrowheads of size 30 instead of 2 and 20.
                if (layupNormalColor[i] == Color.Orange)    // Highlighted bezStart and End
                {
                    e.Display.DepthMode = DepthMode.AlwaysInFront;
                    thickness = 3;
                    arrowScale = 30;
                }

                if (line.Length > 0)
                {
                    if (layupNormalColor[i] == Color.Orange || parentWindow.ShowLayupAreaCheckBox.IsChecked == false)
                    {
                        e.Display.DrawLine(line, layupNormalColor[i], thickness);
                        e.Display.DrawArrow(line, layupNormalColor[i], arrowScale, 0);
                    }
                }
                e.Display.DepthMode = DepthMode.Neutral;
            }
        }
        /// <summary>
        /// Follows the same scheme as DrawLayupSurfaces for boundary breps. They are blue normally
        /// and aqua and in front when selected or focused, and ShowBoundaryCheckBox decides whether
        /// unselected ones are shown.
        /// </summary>
        private void DrawBoundarySurfaces(Rhino.Collections.RhinoList<int> selectedBoundaryAreaIndices, int boundaryHighlighted, DrawEventArgs e)
        {
            // Draw LayupArea outlines
            for (int i = 0; i < activeLayup.BoundaryAreaSurfaces.Count; i++)
            {
                var material = new DisplayMaterial() { Diffuse = Color.Blue, Transparency = 0.6 };

                // Process selected surfaces
                if (selectedBoundaryAreaIndices.Contains(i) || i == boundaryHighlighted)
                {
                    material.Diffuse = Color.Aqua;
                    // Turn off depth mode - makes selected surfaces stand out
                    e.Display.DepthMode = DepthMode.AlwaysInFront;
                }
                if (selectedBoundaryAreaIndices.Contains(i) || i == boundaryHighlighted || parentWindow.ShowBoundaryCheckBox.IsChecked == false)
                {
                    e.Display.DrawBrepShaded(activeLayup.BoundaryAreaSurfaces[i], material);
                }
                // Reset depth to not always in front for all other areas
                e.Display.DepthMode = DepthMode.Neutral;
            }

            // Draw LayupArea normals
            for (int i = 0; i < boundaryNormal.Count; i++)
            {
                var line = boundaryNormal[i];
                var thickness = 2;
                var arrowScale = 20;

                // GenerateNormals assigns aqua only to faces of selected or focused boundaries, so
                // the color marks them here.
                if (boundaryNormalColor[i] == Color.Aqua)    // Highlighted
                {
                    e.Display.DepthMode = DepthMode.AlwaysInFront;
                    thickness = 3;
                    arrowScale = 30;
                }

                if (line.Length > 0)
                {
                    if (boundaryNormalColor[i] == Color.Aqua || parentWindow.ShowBoundaryCheckBox.IsChecked == false)
                    {
                        e.Display.DrawLine(line, boundaryNormalColor[i], thickness);
                        e.Display.DrawArrow(line, boundaryNormalColor[i], arrowScale, 0);
                    }
                }
                e.Display.DepthMode = DepthMode.Neutral;
            }
        }
        /// <summary>
        /// Draws each pre-planned toolpath curve, light pink normally and red, thicker and in front
        /// when selected or focused; unselected paths appear only when
        /// ShowToolPathsCheckBox.IsChecked is false. Arrows at one third and two thirds of the
        /// curve's length show its direction. For a 300-unit curve, LengthParameter finds the
        /// parameters 100 and 200 units from the start, and a short line from t to t + 0.01 points
        /// along the curve for DrawArrow.
        /// </summary>
        private void DrawToolPaths(Rhino.Collections.RhinoList<int> selectedPreplannedIndices, int toolpathHighlighted, DrawEventArgs e)
        {
            for (int i = 0; i < activeLayup.PrePlannedToolPaths.Count; i++)
            {
                var color = Color.LightPink;
                var thickness = 2;
                var arrowScale = 20;

                // Process selected surfaces
                if (selectedPreplannedIndices.Contains(i) || i == toolpathHighlighted)
                {
                    e.Display.DepthMode = DepthMode.AlwaysInFront;
                    color = Color.Red;
                    thickness = 3;
                    arrowScale = 30;
                }

                color = i == toolpathHighlighted ? Color.Red : color;

                var pathCurve = activeLayup.PrePlannedToolPaths[i];

                if (parentWindow.ShowToolPathsCheckBox.IsChecked == false || selectedPreplannedIndices.Contains(i) || i == toolpathHighlighted)
                {
                    e.Display.DrawCurve(pathCurve, color, thickness);
                    // Draw line for arrow at the point on the curve
                    pathCurve.LengthParameter(pathCurve.GetLength() / 3, out var t);
                    e.Display.DrawArrow(new Line(pathCurve.PointAt(t), pathCurve.PointAt(t + 0.01)), color, arrowScale, arrowScale);
                    pathCurve.LengthParameter(2*pathCurve.GetLength() / 3, out t);
                    e.Display.DrawArrow(new Line(pathCurve.PointAt(t), pathCurve.PointAt(t + 0.01)), color, arrowScale, arrowScale);
                }

                // Reset depth to not always in front for all other areas
                e.Display.DepthMode = DepthMode.Neutral;
            }
        }
        /// <summary>
        /// Shows the layup's zero direction as a grid drawn in front of all geometry, with a
        /// caption and with 0° and 90° labels centered 30 units along the plane's X and Y axes.
        /// Setting the shared plane here replaces any mold reference plane it held from the
        /// previous frame.
        /// </summary>
        private void DrawZeroDirectionPlane(DrawEventArgs e)
        {
            if (zeroDirectionCPlane != null)
            {
                e.Display.DepthMode = DepthMode.AlwaysInFront;
                zeroDirectionCPlane.Plane = activeLayup.ZeroDirection;
                e.Display.DrawConstructionPlane(zeroDirectionCPlane);
                // Draw origin sphere
                e.Display.DrawPoint(zeroDirectionCPlane.Plane.Origin, PointStyle.Simple, 2, Color.DarkRed);
                // Draw Text
                var textPlane = zeroDirectionCPlane.Plane;
                textPlane.Origin = zeroDirectionCPlane.Plane.PointAt(5, -10, 0);
                e.Display.Draw2dText("Zero Direction Plane", Color.Red, zeroDirectionCPlane.Plane.PointAt(0, -12, 0), false, 12, Rhino.UI.Fonts.NormalFont.Name);
                e.Display.Draw2dText("0°", Color.Red, zeroDirectionCPlane.Plane.PointAt(30, 0, 0), true, 12, Rhino.UI.Fonts.NormalFont.Name);
                textPlane.Origin = zeroDirectionCPlane.Plane.PointAt(-2, 3, 0);
                textPlane.Rotate(RhinoMath.ToRadians(90), textPlane.ZAxis);
                e.Display.Draw2dText("90°", Color.Red, zeroDirectionCPlane.Plane.PointAt(0, 30, 0), true, 12, Rhino.UI.Fonts.NormalFont.Name);

                e.Display.DepthMode = DepthMode.Neutral;
            }
        }

        /// <summary>
        /// Reads the editor's four list boxes. For each it returns the index of the row with
        /// keyboard focus (-1 when none; if several match, the last one wins) and the indices of
        /// the selected rows other than the focused one, so no index appears in both outputs. Each
        /// list's items must be ListBoxItem instances, because both loops cast them directly.
        /// Example: rows 1 and 3 selected with row 3 focused give highlighted 3 and selected [1].
        /// </summary>
        private void GetSelectedIndices(out Rhino.Collections.RhinoList<int> selectedLayupAreaIndices, out int layupHighlighted, out Rhino.Collections.RhinoList<int> selectedBoundaryAreaIndices,
            out int boundaryHighlighted, out Rhino.Collections.RhinoList<int> selectedPreplannedIndices, out int toolpathHighlighted, out Rhino.Collections.RhinoList<int> selectedMoldIndices, out int moldHighlighted)
        {
            selectedMoldIndices = new Rhino.Collections.RhinoList<int>();
            layupHighlighted = boundaryHighlighted = moldHighlighted = toolpathHighlighted = -1;
            selectedLayupAreaIndices = new Rhino.Collections.RhinoList<int>();
            selectedBoundaryAreaIndices = new Rhino.Collections.RhinoList<int>();
            selectedPreplannedIndices = new Rhino.Collections.RhinoList<int>();

            // Get the hovered over and selected surfaces (Layups/Boundaries/PrePlannedPaths)
            for (int i = 0; i < parentWindow.MoldSurfaceList.Items.Count; i++)
                if (((System.Windows.Controls.ListBoxItem)parentWindow.MoldSurfaceList.Items[i]).IsKeyboardFocused)
                    moldHighlighted = i;

            foreach (System.Windows.Controls.ListBoxItem item in parentWindow.MoldSurfaceList.SelectedItems)
                if (parentWindow.MoldSurfaceList.Items.IndexOf(item) != moldHighlighted)
                    selectedMoldIndices.Add(parentWindow.MoldSurfaceList.Items.IndexOf(item));

            for (int i = 0; i < parentWindow.LayupAreaSurfaceList.Items.Count; i++)
                if (((System.Windows.Controls.ListBoxItem)parentWindow.LayupAreaSurfaceList.Items[i]).IsKeyboardFocused)
                    layupHighlighted = i;

            foreach (System.Windows.Controls.ListBoxItem item in parentWindow.LayupAreaSurfaceList.SelectedItems)
                if (parentWindow.LayupAreaSurfaceList.Items.IndexOf(item) != layupHighlighted)
                    selectedLayupAreaIndices.Add(parentWindow.LayupAreaSurfaceList.Items.IndexOf(item));

            for (int i = 0; i < parentWindow.BoundaryAreaSurfaceList.Items.Count; i++)
                if (((System.Windows.Controls.ListBoxItem)parentWindow.BoundaryAreaSurfaceList.Items[i]).IsKeyboardFocused)
                    boundaryHighlighted = i;

            foreach (System.Windows.Controls.ListBoxItem item in parentWindow.BoundaryAreaSurfaceList.SelectedItems)

                if (boundaryHighlighted != parentWindow.BoundaryAreaSurfaceList.Items.IndexOf(item))
                    selectedBoundaryAreaIndices.Add(parentWindow.BoundaryAreaSurfaceList.Items.IndexOf(item));

            for (int i = 0; i < parentWindow.PrePlannedToolPathsList.Items.Count; i++)
                if (((System.Windows.Controls.ListBoxItem)parentWindow.PrePlannedToolPathsList.Items[i]).IsKeyboardFocused)
                    toolpathHighlighted = i;

            foreach (System.Windows.Controls.ListBoxItem item in parentWindow.PrePlannedToolPathsList.SelectedItems)

                if (toolpathHighlighted != parentWindow.PrePlannedToolPathsList.Items.IndexOf(item))
                    selectedPreplannedIndices.Add(parentWindow.PrePlannedToolPathsList.Items.IndexOf(item));
        }
        /// <summary>
        /// Runs for each ply whose custom home position is valid, is not Plane.Unset and differs
        /// from the workspace home. It draws a 15-line grid on that plane, its origin point, and a
        /// red label at (-15, -15) in plane coordinates. The label combines the 1-based ply number,
        /// the orientation and the origin rounded to two decimals. For example, LayerNumber 0 at
        /// 45° with origin (10.123, 0, 5) reads "Ply 1 (45°),", "Custom Home" and "(10.12, 0, 5)"
        /// on three lines.
        /// </summary>
        private void DrawCustomHomePlanes(DrawEventArgs e)
        {
            foreach (var layer in activeLayup.LayerList)
            {
                if (layer.UseCustomHomePosition && layer.HomePosition != AddPath.Instance.WorkSpace.HomePosition && layer.HomePosition != Plane.Unset)
                {
                    if (layer.HomePosition.IsValid)
                    {
                        var cPlane = new ConstructionPlane() { Plane = layer.HomePosition, GridLineCount = 15, GridSpacing = 5, ShowAxes = true, ShowGrid = true, GridXColor = Color.DarkRed, GridYColor = Color.DarkGreen, GridZColor = Color.DarkBlue };
                        cPlane.Name = $"Ply {layer.LayerNumber+1} ({layer.LayerOrientation}°),\nCustom Home\n({Math.Round(cPlane.Plane.OriginX, 2)}, {Math.Round(cPlane.Plane.OriginY, 2)}, {Math.Round(cPlane.Plane.OriginZ, 2)})";

                        e.Display.DrawConstructionPlane(cPlane);
                        //Draw origin sphere
                        e.Display.DrawPoint(cPlane.Plane.Origin);

                        var textPlane = cPlane.Plane;
                        textPlane.Origin = cPlane.Plane.PointAt(-15, -15, 0);
                        e.Display.Draw2dText(cPlane.Name, Color.Red, textPlane.Origin, false, 12, Rhino.UI.Fonts.NormalFont.Name);
                    }
                }

            }
        }
        /// <summary>
        /// Rebuilds both normal lists from scratch, adding one 100-unit line per brep face. Each
        /// line starts at the face's parametric midpoint and points along the face normal there.
        /// Faces of selected or focused areas are colored orange or aqua, the others yellow-green
        /// or blue. Setting each face's domains to 0..1 first makes the midpoint always (0.5, 0.5);
        /// this and ShrinkFaces change the stored breps themselves. Null breps add no entries, and
        /// running every frame keeps the colors in step with the selection.
        /// </summary>
        private void GenerateNormals(Rhino.Collections.RhinoList<int> layupIndices, int layupHighlighted, Rhino.Collections.RhinoList<int> boundaryIndices, int boundaryHighlighted)
        {
            layupNormal.Clear();
            layupNormalColor.Clear();
            Color c;
            // Generate bezStart and end points for the area surface normals
            for (int i = 0; i < activeLayup.LayupAreaSurfaces.Count; i++)
            {
                c = i == layupHighlighted || layupIndices.Contains(i) ? Color.Orange : Color.YellowGreen;
                var brep = activeLayup.LayupAreaSurfaces[i];

                if (brep != null)
                {
                    brep.Faces.ShrinkFaces();

                    foreach (BrepFace face in brep.Faces)
                    {
                        face.SetDomain(0, new Interval(0, 1));
                        face.SetDomain(1, new Interval(0, 1));

                        var normal = face.NormalAt(face.Domain(0).Mid, face.Domain(1).Mid);
                        layupNormal.Add(new Line(face.PointAt(face.Domain(0).Mid, face.Domain(1).Mid), normal, 100));
                        layupNormalColor.Add(c);
                    }
                }
            }

            boundaryNormal.Clear();
            boundaryNormalColor.Clear();
            // Generate bezStart and end points for the boundary surface normals
            for (int i = 0; i < activeLayup.BoundaryAreaSurfaces.Count; i++)
            {
                c = boundaryIndices.Contains(i) || i == boundaryHighlighted ? Color.Aqua : Color.Blue;
                var brep = activeLayup.BoundaryAreaSurfaces[i];

                if (brep != null)
                {
                    brep.Faces.ShrinkFaces();

                    foreach (BrepFace face in brep.Faces)
                    {
                        face.SetDomain(0, new Interval(0, 1));
                        face.SetDomain(1, new Interval(0, 1));
                        var normal = face.NormalAt(face.Domain(0).Mid, face.Domain(1).Mid);

                        boundaryNormal.Add(new Line(face.PointAt(face.Domain(0).Mid, face.Domain(1).Mid), normal, 100));
                        boundaryNormalColor.Add(c);
                    }
                }
            }
        }
    }
}
