/*
 * Backs the planning tab of the path panel. It copies workspace and layup state from the AddPath
 * singleton into the tab's boxes and lists, and writes user edits back into that same state. Mold
 * rows are tagged with Rhino object Guids and layup rows with layup numbers, and every later
 * lookup goes through those tags rather than row positions. Custom reference frames come either
 * from points picked in Rhino or from a typed position and three rotations relative to a chosen
 * reference plane. Planning runs on a worker thread that disables the panel through the
 * dispatcher, plans the layups and, on success, rebuilds the view model before re-enabling the
 * controls.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using Rhino;
using System.Collections.Generic;
using System.Windows.Threading;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace TalveLix
{
    public partial class PlanTab
    {
        /// <summary>
        /// Owning panel. Its tabs are switched off during planning and point picking, and its
        /// DataContext is reassigned after layup changes so its bindings reload.
        /// </summary>
        private readonly AddPathPanel parentPanel;

        public PlanTab(AddPathPanel parent)
        {
            parentPanel = parent;
            // Named controls exist only after InitializeComponent, so the three Initialize calls
            // below must come after it.
            InitializeComponent();
            InitializeExistingFlatPlateData();
            InitializeExistingMoldPositioning();
            InitializeExistingLayups();
            // The layup list box gets the singleton as its DataContext, while its rows are added
            // by hand from LayupList.
            LayupListBox.DataContext = AddPath.Instance;
        }

        private void InitializeExistingFlatPlateData()
        {
            // Fills the flat plate inputs with whatever plate values the workspace currently
            // holds.
            LocationX.Text = AddPath.Instance.WorkSpace.PlateX.ToString();
            LocationY.Text = AddPath.Instance.WorkSpace.PlateY.ToString();
            LocationZ.Text = AddPath.Instance.WorkSpace.PlateZ.ToString();
            LocationRX.Text = AddPath.Instance.WorkSpace.PlateRx.ToString();
            LocationRY.Text = AddPath.Instance.WorkSpace.PlateRy.ToString();
            LocationRZ.Text = AddPath.Instance.WorkSpace.PlateRz.ToString();
            FlatLength.Text = AddPath.Instance.WorkSpace.PlateLength.ToString();
            FlatWidth.Text = AddPath.Instance.WorkSpace.PlateWidth.ToString();
        }

        private void InitializeExistingMoldPositioning()
        {
            try
            {
                // The six custom axis boxes show the stored numbers as they are.
                // CustomAxisReference_SelectionChanged overwrites them, whenever it runs, with
                // values recomputed from the plane and rounded to two decimals.
                CustomAxisX.Text = AddPath.Instance.WorkSpace.CustomAxisX.ToString();
                CustomAxisY.Text = AddPath.Instance.WorkSpace.CustomAxisY.ToString();
                CustomAxisZ.Text = AddPath.Instance.WorkSpace.CustomAxisZ.ToString();
                CustomAxisC.Text = AddPath.Instance.WorkSpace.CustomAxisC.ToString();
                CustomAxisB.Text = AddPath.Instance.WorkSpace.CustomAxisB.ToString();
                CustomAxisA.Text = AddPath.Instance.WorkSpace.CustomAxisA.ToString();

                // Counts only mold references whose Rhino object still exists, and named objects
                // count too. With a named object first and an unnamed one second, the unnamed one
                // is shown as "Mold 1".
                int i = 0;
                foreach (ObjRef item in AddPath.Instance.WorkSpace.MoldObjects)
                {
                    // References whose object no longer exists in the document get no list entry.
                    if (!(item.Object() is null))
                    {
                        string name = item.Object().Name;

                        if (string.IsNullOrWhiteSpace(name) || name == string.Empty)
                        {
                            name = $"Mold {i}";
                        }

                        i++;
                        // The tag holds the object's Guid. The delete and selection handlers read
                        // it back to find the matching workspace entry.
                        var itemBox = new ListBoxItem
                        {
                            Content = name,
                            Tag = item.ObjectId
                        };
                        MouldGeometriesListBox.Items.Add(itemBox);
                    }
                }

                // Setting IsChecked raises the checkbox handlers, which write the same value back
                // to the workspace.
                ShowCustomReferenceCheckBox.IsChecked = AddPath.Instance.WorkSpace.ShowCustomReference;
                ShowMoldReferenceCheckBox.IsChecked = AddPath.Instance.WorkSpace.ShowMoldReference;
            }
            catch (Exception exc)
            {
                // A failure while reading the workspace is shown in a message box and does not
                // stop construction. Controls filled before the failure keep their values.
                AddPath.ShowMessage(exc.ToString(), "Runtime Error Occured");
            }
        }

        private void ImportMoldButton_Click(object sender, RoutedEventArgs e)
        {
            // The leading underscore runs Rhino's English command name whatever the interface
            // language. The import happens inside Rhino, and the mold list is not updated here.
            RhinoApp.ExecuteCommand(RhinoDoc.ActiveDoc, "_Import");
        }

        private void ExplodeMoldButton_Click(object sender, RoutedEventArgs e)
        {
            // Runs Rhino's explode command on the active document; the mold list is not touched.
            RhinoApp.ExecuteCommand(RhinoDoc.ActiveDoc, "_Explode");
        }

        private void SelectMouldGeometriesButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The workspace runs the selection and returns parallel lists, where names[i]
                // belongs to guids[i]. A false result leaves the list box as it is.
                bool gotSelection = AddPath.Instance.WorkSpace.SelectMoldObjects(out var guids, out var names);
                if (!gotSelection)
                {
                    return;
                }

                // Each picked object becomes one row tagged with its Guid, appended after the rows
                // already shown.
                for (int i = 0; i < guids.Count; i++)
                {
                    var itemBox = new ListBoxItem
                    {
                        Content = names[i],
                        Tag = guids[i]
                    };
                    MouldGeometriesListBox.Items.Add(itemBox);
                }
            }
            catch (Exception exc)
            {
                AddPath.ShowMessage(exc.ToString(), "Runtime Error Occured");
            }
        }

        private void DeleteMouldGeometriesButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With nothing selected there is nothing to delete.
                if (MouldGeometriesListBox.SelectedIndex < 0)
                {
                    return;
                }

                // The row position is kept so the selection can be set back to the same row, which
                // after removal holds the next entry.
                int index = MouldGeometriesListBox.SelectedIndex;
                ListBoxItem item = MouldGeometriesListBox.SelectedItem as ListBoxItem;
                var id = (Guid)item.Tag;

                // The workspace decides whether the object goes. The row is removed only when it
                // reports success, so list box and workspace stay in step.
                bool itemRemoved = AddPath.Instance.WorkSpace.RemoveMoldObject(id);
                if (!itemRemoved)
                {
                    return;
                }

                MouldGeometriesListBox.Items.Remove(item);

                MouldGeometriesListBox.SelectedIndex = index;
            }
            catch (Exception exc)
            {
                AddPath.ShowMessage(exc.ToString(), "Runtime Error Occured");
            }
        }

        private void ClearMouldGeometriesButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The list box is emptied only when the workspace reports that its mold data was
                // cleared.
                bool clearedMouldData = AddPath.Instance.WorkSpace.ClearMoldObjects();
                if (clearedMouldData)
                {
                    MouldGeometriesListBox.Items.Clear();
                }
            }
            catch (Exception exc)
            {
                AddPath.ShowMessage(exc.ToString(), "Runtime Error Occured");
            }
        }

        private void MouldGeometriesListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Guards against the handler running while InitializeComponent is still building
                // the tree, before the field is assigned.
                if (MouldGeometriesListBox == null)
                {
                    return;
                }

                if (MouldGeometriesListBox.SelectedIndex < 0)
                {
                    return;
                }

                int selectedIndex = MouldGeometriesListBox.SelectedIndex;
                ListBoxItem item = MouldGeometriesListBox.SelectedItem as ListBoxItem;
                var objectID = (Guid)item.Tag;

                // The row's Guid is looked up in the workspace list, and a row with no match (-1)
                // is ignored.
                int index = AddPath.Instance.WorkSpace.MoldObjects.FindIndex(m => m.ObjectId == objectID);
                if (index == -1)
                {
                    return;
                }

                // Every mold object is un-highlighted first, so at most one stays highlighted.
                // Missing objects are skipped by the null-conditional calls.
                foreach (var moldObject in AddPath.Instance.WorkSpace.MoldObjects)
                {
                    moldObject?.Object()?.Highlight(false);
                }

                var itemToHighLight = AddPath.Instance.WorkSpace.MoldObjects.ElementAt(index);

                // Rhino reports the highlight state as an integer. Unless it is already 1, the
                // object is highlighted and the views are redrawn so the change shows.
                if (itemToHighLight?.Object()?.IsHighlighted(true) != 1)
                {
                    itemToHighLight.Object().Highlight(true);
                    AddPath.RedrawViews();
                }
            }
            catch (Exception exc)
            {
                AddPath.ShowMessage(exc.ToString(), "Runtime Error Occured");
            }
        }

        private void MouldGeometriesListBox_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MouldGeometriesListBox == null)
                {
                    return;
                }

                // Leaving the list clears every mold highlight and redraws, undoing what the
                // selection handler set. Errors here are swallowed without a message.
                foreach (var item in AddPath.Instance.WorkSpace.MoldObjects)
                {
                    if (item.Object() != null)
                    {
                        item.Object().Highlight(false);
                    }
                }

                AddPath.RedrawViews();
            }
            catch (Exception)
            {

            }
        }

        private void ShowMoldReferenceCheckBoxCheckedUnchecked(object sender, RoutedEventArgs e)
        {
            // Checked and Unchecked can fire during InitializeComponent, before this field is set,
            // hence the null guard.
            if (ShowMoldReferenceCheckBox is null)
            {
                return;
            }

            // A null (indeterminate) checkbox state is stored as false.
            AddPath.Instance.WorkSpace.ShowMoldReference = ShowMoldReferenceCheckBox.IsChecked.GetValueOrDefault();
        }

        private void CustomReferenceButton_Click(object sender, RoutedEventArgs e)
        {
            const string pt1Prompt = "Pick the origin point of custom reference frame, " +
                "Press ESC to cancel";
            const string pt2Prompt =
                "Define X+ direction for custom axis, Press ESC to cancel";
            const string pt3Prompt = "Define Y+ direction for custom axis, Press ESC to cancel";

            // The panel is disabled while the user picks the three points in Rhino, and re-enabled
            // afterwards whether or not the pick was accepted.
            parentPanel.IsEnabled = false;
            var accepted = AddPath.Instance.WorkSpace.SelectCustomReferencePlane(pt1Prompt, pt2Prompt, pt3Prompt);
            parentPanel.IsEnabled = true;

            // On acceptance the custom reference display is turned on; on cancel the checkbox
            // keeps its previous state.
            ShowCustomReferenceCheckBox.IsChecked = accepted ? true : ShowCustomReferenceCheckBox.IsChecked;

            // Refreshes the six axis boxes from the new plane. The event args are never read, so
            // null is passed.
            CustomAxisReference_SelectionChanged(sender, null);
        }

        /// <summary>
        /// The plane a reference combo box's index stands for: base, robot root, world or the custom reference
        /// </summary>
        private static Plane ReferencePlane(int index) => index switch
        {
            0 => AddPath.Instance.WorkSpace.Base.CPlane.Plane,
            1 => AddPath.Instance.WorkSpace.Robot.RobotRoot,
            2 => AddPath.Instance.WorkSpace.WorldAxis.CPlane.Plane,
            3 => AddPath.Instance.WorkSpace.CustomPositioningReferencePlane,
            _ => Plane.WorldXY,
        };

        private void CustomAxisReference_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Expresses the stored custom plane relative to the reference plane chosen in the
            // combo box, which fills the axis boxes for display and editing.
            var customPlane = AddPath.Instance.WorkSpace.CustomPositioningReferencePlane;
            var refPlane = ReferencePlane(CustomAxisReference.SelectedIndex);

            // The Euler outputs map crosswise: rotation about Z goes to A, about Y to B and about
            // X to C. This matches the order in which SetCustomAxisButton_Click applies C, B and
            // A.
            AddPath.RobotFrameToEulerAngles(customPlane, refPlane, out var xEuler,
                out var yEuler, out var zEuler);

            CustomAxisA.Text = Math.Round(zEuler, 2).ToString();
            CustomAxisB.Text = Math.Round(yEuler, 2).ToString();
            CustomAxisC.Text = Math.Round(xEuler, 2).ToString();

            // RemapToPlaneSpace gives the custom origin's coordinates in the reference frame. An
            // origin lying 100 along the reference X axis shows X = 100, Y = 0, Z = 0. Values are
            // rounded to two decimals for display.
            refPlane.RemapToPlaneSpace(customPlane.Origin, out var m);
            CustomAxisX.Text = Math.Round(m.X, 2).ToString();
            CustomAxisY.Text = Math.Round(m.Y, 2).ToString();
            CustomAxisZ.Text = Math.Round(m.Z, 2).ToString();
        }

        private void ShowCustomReferenceCheckBoxCheckedUnchecked(object sender, RoutedEventArgs e)
        {
            if (ShowCustomReferenceCheckBox is null)
            {
                return;
            }

            // Same pattern as the mold reference checkbox: a null guard for early events, and an
            // indeterminate state stored as false.
            AddPath.Instance.WorkSpace.ShowCustomReference = ShowCustomReferenceCheckBox.IsChecked.GetValueOrDefault();
        }

        private void MouldPointButton_Click(object sender, RoutedEventArgs e)
        {
            // The prompts name the reference currently chosen in CustomAxisReference, taken from
            // that combo item's content.
            var item = (ListBoxItem)CustomAxisReference.SelectedItem;
            string pt1Prompt = "Pick the origin point on the mold, Press ESC to cancel";
            string pt2Prompt = $"Define {item.Content} X+ direction along the mold, " +
                "Press ESC to cancel";
            string pt3Prompt = $"Define {item.Content} Y+ direction along the mold, " +
                "Press ESC to cancel";

            // Same disable, pick and re-enable sequence as the custom reference button. Here the
            // picked frame becomes the mold reference, and no axis boxes are refreshed.
            parentPanel.IsEnabled = false;
            var accepted = AddPath.Instance.WorkSpace.SelectMoldReferencePlane(pt1Prompt, pt2Prompt, pt3Prompt);
            parentPanel.IsEnabled = true;

            ShowMoldReferenceCheckBox.IsChecked = accepted ? true : ShowMoldReferenceCheckBox.IsChecked;
        }

        private void SetCustomAxisButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // All six boxes must parse as numbers in the current culture. If any one fails,
                // nothing is stored and the plane is unchanged.
                bool xOK = double.TryParse(CustomAxisX.Text, out var x);
                bool yOK = double.TryParse(CustomAxisY.Text, out var y);
                bool zOK = double.TryParse(CustomAxisZ.Text, out var z);
                bool aOK = double.TryParse(CustomAxisA.Text, out var a);
                bool bOK = double.TryParse(CustomAxisB.Text, out var b);
                bool cOK = double.TryParse(CustomAxisC.Text, out var c);

                if (!(xOK && yOK && zOK && aOK && bOK && cOK))
                {
                    return;
                }

                // The typed values are saved to the workspace before the plane is built, so the
                // boxes show them as entered when the tab is built again.
                AddPath.Instance.WorkSpace.CustomAxisX = x;
                AddPath.Instance.WorkSpace.CustomAxisY = y;
                AddPath.Instance.WorkSpace.CustomAxisZ = z;
                AddPath.Instance.WorkSpace.CustomAxisC = c;
                AddPath.Instance.WorkSpace.CustomAxisB = b;
                AddPath.Instance.WorkSpace.CustomAxisA = a;

                // Picks the reference plane with the same index mapping as ReferencePlane, falling
                // back to WorldXY when no index matches.
                var refPlane = CustomAxisReference.SelectedIndex switch
                {
                    0 => AddPath.Instance.WorkSpace.Base.CPlane.Plane,
                    1 => AddPath.Instance.WorkSpace.Robot.RobotRoot,
                    2 => AddPath.Instance.WorkSpace.WorldAxis.CPlane.Plane,
                    3 => AddPath.Instance.WorkSpace.CustomPositioningReferencePlane,
                    _ => Plane.WorldXY,
                };

                // Starts as a copy of the reference plane, moved to origin + x·X + y·Y + z·Z of
                // that plane. For x = 10, y = 0, z = 5 the origin sits 10 along its X axis and 5
                // along its Z axis.
                var customPlane = new Plane(refPlane)
                {
                    Origin = refPlane.PointAt(x, y, z)
                };

                // Angles are typed in degrees. Each rotation turns the plane about its origin
                // around a fixed axis of the reference plane: C about X, then B about Y, then A
                // about Z. With a = 90 and b = c = 0, the custom X axis ends up along the
                // reference Y axis. Changing the order changes the resulting frame.
                customPlane.Rotate(RhinoMath.ToRadians(c), refPlane.XAxis);
                customPlane.Rotate(RhinoMath.ToRadians(b), refPlane.YAxis);
                customPlane.Rotate(RhinoMath.ToRadians(a), refPlane.ZAxis);

                // Storing the plane replaces any frame picked earlier with the custom reference
                // button.
                AddPath.Instance.WorkSpace.CustomPositioningReferencePlane = customPlane;

                AddPath.RedrawViews();
            }
            catch (Exception exc)
            {
                AddPath.ShowMessage(exc.ToString(), "Runtime Error Occured");
            }
        }

        private void GeneratePlateButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Length, width, position and the three rotations must all parse. A single bad box
                // makes the click do nothing, with no message.
                bool lengthOK = double.TryParse(FlatLength.Text, out var length);
                bool widthOK = double.TryParse(FlatWidth.Text, out var width);
                bool xOK = double.TryParse(LocationX.Text, out var x);
                bool yOK = double.TryParse(LocationY.Text, out var y);
                bool zOK = double.TryParse(LocationZ.Text, out var z);
                bool rxOK = double.TryParse(LocationRX.Text, out var rx);
                bool ryOK = double.TryParse(LocationRY.Text, out var ry);
                bool rzOK = double.TryParse(LocationRZ.Text, out var rz);

                if (!(lengthOK && widthOK && xOK && yOK && zOK && rxOK && ryOK && rzOK))
                {
                    return;
                }

                // The plate is placed relative to the plane chosen in FlatPlateReference.
                // ReferencePlane falls back to WorldXY for an index outside 0–3, including -1 when
                // nothing is selected.
                AddPath.Instance.WorkSpace.GenerateFlatRectangle(length, width, x, y, z, rx, ry, rz, ReferencePlane(FlatPlateReference.SelectedIndex));
            }
            catch (Exception exc)
            {
                AddPath.ShowMessage(exc.ToString(), "Runtime Error Occured");
            }
        }

        private void HideMoldGeometriesButton_Click(object sender, RoutedEventArgs e)
        {
            // true hides the mold objects in Rhino, and the handler below passes false to show
            // them again. The list box is not changed.
            AddPath.Instance.WorkSpace.HideUnhideMoldObjects(true);
        }

        private void UnhideMoldGeometriesButton_Click(object sender, RoutedEventArgs e)
        {
            AddPath.Instance.WorkSpace.HideUnhideMoldObjects(false);
        }

        private void LockMoldGeometriesButton_Click(object sender, RoutedEventArgs e)
        {
            // Locking follows the same pattern: true locks, false unlocks.
            AddPath.Instance.WorkSpace.LockUnlockMoldObjects(true);
        }

        private void UnlockMoldGeometriesButton_Click(object sender, RoutedEventArgs e)
        {
            AddPath.Instance.WorkSpace.LockUnlockMoldObjects(false);
        }

        private void InitializeExistingLayups()
        {
            // A missing LayupList and null entries are skipped, so the list box can show fewer
            // rows than the list holds.
            foreach (var layup in AddPath.Instance.LayupList?.Where(f => f != null) ?? Enumerable.Empty<Layup>())
            {
                // An empty name is replaced, and written back to the layup, with "Laminate" plus
                // the one-based number: layup number 2 becomes "Laminate 3".
                layup.LayupName = layup.LayupName == string.Empty ? $"Laminate {layup.LayupNumber + 1}" : layup.LayupName;
                // Tag holds the layup number, not the row. Every handler below finds the layup
                // with Find or FindIndex on that number, so row order and list order need not
                // match.
                var item = new ListBoxItem { Content = layup.LayupName, Tag = layup.LayupNumber };
                // Double-clicking a row opens that layup's edit window.
                item.MouseDoubleClick += DoubleClickLayupItem;
                LayupListBox.Items.Add(item);
            }
        }

        private void AddLayupButton_Click(object sender, RoutedEventArgs e)
        {
            Layup layup;
            int layupNum = 0;
            // With no list, or an empty one, a new list is created and numbering starts at 0 with
            // a fresh layup.
            if (AddPath.Instance.LayupList is null || AddPath.Instance.LayupList.Count <= 0)
            {
                AddPath.Instance.LayupList = new Rhino.Collections.RhinoList<Layup>();
                layupNum = 0;
                layup = new Layup { ZeroDirection = AddPath.Instance.WorkSpace.Base.CPlane.Plane, LayupNumber = layupNum };
            }
            else
            {
                // Otherwise the new layup is built from the last one and numbered one past it, so
                // numbers keep rising after deletions. With layups numbered 0, 1 and 3, the next
                // is 4 and is named "Laminate 5".
                var last = AddPath.Instance.LayupList.Last;
                layupNum = last.LayupNumber + 1;
                // Both branches set the zero direction to the workspace base plane, whatever the
                // source layup carried.
                layup = new Layup(last) { ZeroDirection = AddPath.Instance.WorkSpace.Base.CPlane.Plane, LayupNumber = layupNum };
            }

            // Set Additional parameters if there is robot and tool data available.
            if (AddPath.Instance.WorkSpace.IsRobotLoaded && AddPath.Instance.WorkSpace.IsToolLoaded)
            {
                RobotTool tool = AddPath.Instance.WorkSpace.Robot.RobotTool;
                // A minimum cut length is taken only when positive, while a runway length of zero
                // is accepted. Otherwise the layup keeps the value it already had.
                if (tool.MinimumCutLength > 0.0)
                {
                    layup.MinimumCutLength = tool.MinimumCutLength;
                }

                if (tool.RunwayLength >= 0.0)
                {
                    layup.RunwayLength = tool.RunwayLength;
                }
            }

            // The name is reset from the number even when the layup was built from a named one.
            layup.LayupName = "Laminate " + (layup.LayupNumber + 1);
            AddPath.Instance.LayupList.Add(layup);

            // The new row goes last, matching the layup's place at the end of LayupList.
            var item = new ListBoxItem { Content = layup.LayupName, Tag = layup.LayupNumber };
            item.MouseDoubleClick += DoubleClickLayupItem;
            LayupListBox.Items.Add(item);

            // Opens the edit window straight away for the layup just added.
            ViewModelStaticMethods.OpenEditLayupWindow(AddPath.Instance.LayupList.Last, parentPanel);
        }

        private void DoubleClickLayupItem(object sender, MouseButtonEventArgs e)
        {
            var item = (ListBoxItem)sender;
            int layupNum = (int)item.Tag;
            // Finds the layup by the number in the clicked row's tag.
            ViewModelStaticMethods.OpenEditLayupWindow(AddPath.Instance.LayupList.Find(l => l.LayupNumber == layupNum), parentPanel);
        }

        private void DeleteLayupButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With no selected row nothing happens, and any exception in this handler is
                // swallowed.
                var item = (ListBoxItem)LayupListBox.SelectedItem;
                if (item is null)
                {
                    return;
                }

                // The row position is used to remove the row; the layup itself is found by its
                // number.
                int selectedItemIndex = LayupListBox.SelectedIndex;

                int layupNum = (int)item.Tag;
                int index = AddPath.Instance.LayupList.FindIndex(l => l.LayupNumber == layupNum);
                // An edit window for this layup, recognised by a non-null tag and the title "Edit
                // " plus the layup name, is closed before the layup is removed.
                for (int i = 0; i < AddPath.Instance.OpenWindows.Count; i++)
                {
                    var window = AddPath.Instance.OpenWindows[i];
                    if (window.Tag != null && window.Title == "Edit " + AddPath.Instance.LayupList.ElementAt(index).LayupName)
                    {
                        window.Close();
                    }
                }

                if (index >= 0)
                {
                    // The boundary surfaces, layup area surfaces and pre-planned tool paths
                    // referenced by the layup are unlocked in the Rhino document before the layup
                    // is dropped.
                    AddPath.Instance.LayupList[index].BoundaryAreaSurfacesGuid.ForEach(g => { RhinoDoc.ActiveDoc.Objects.Unlock(g, true); });
                    AddPath.Instance.LayupList[index].LayupAreaSurfacesGuid.ForEach(g => { RhinoDoc.ActiveDoc.Objects.Unlock(g, true); });
                    AddPath.Instance.LayupList[index].PrePlannedToolPathsGuid.ForEach(t => { RhinoDoc.ActiveDoc.Objects.Unlock(t, true); });

                    // Removes the layup from the list, then its row. The views are then redrawn
                    // and the panel's DataContext reassigned so its bindings reload.
                    AddPath.Instance.LayupList.RemoveAt(index);
                    LayupListBox.Items.RemoveAt(selectedItemIndex);
                    AddPath.RedrawViews();
                    _ = parentPanel.DataContext = AddPath.Instance.AddPathViewModel;

                    // Find the layup in the view model as well.
                    index = AddPath.Instance.AddPathViewModel.Items.ToList().FindIndex(l => l.LayupNumber == layupNum);
                    // The view model keeps its own entry per layup, matched by layup number, which
                    // is removed as well when present.
                    if (index >= 0)
                    {
                        AddPath.Instance.AddPathViewModel.Items.RemoveAt(index);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void EditLayupButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Without a selection the button does nothing. Otherwise the edit window opens for
                // the layup whose number is in the row's tag.
                if (LayupListBox.SelectedIndex < 0)
                {
                    return;
                }

                var item = (ListBoxItem)LayupListBox.SelectedItem;
                var layupNum = (int)item.Tag;
                ViewModelStaticMethods.OpenEditLayupWindow(AddPath.Instance.LayupList.Find(l => l.LayupNumber == layupNum), parentPanel);
            }
            catch (Exception exc)
            {
                AddPath.ShowMessage(exc.ToString(), "Runtime Error Occured");
            }
        }

        private void ClearListButton_Click(object sender, RoutedEventArgs e)
        {
            // AddPath.ClearAllLayups reports whether anything was cleared, and only then is the
            // panel's DataContext reassigned. This tab's rows are left in place.
            bool clearedData = AddPath.ClearAllLayups();
            if (clearedData)
            {
                _ = parentPanel.DataContext = AddPath.Instance.AddPathViewModel;
            }
        }

        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            // Works on the single selected row; the pattern match also covers a null selection.
            if (!(LayupListBox.SelectedItem is ListBoxItem item))
            {
                return;
            }

            // The layup is passed by its number, and the panel is refreshed only when clearing
            // succeeded.
            var success = AddPath.ClearLayup((int)item.Tag);
            if (!success)
            {
                return;
            }

            _ = parentPanel.DataContext = AddPath.Instance.AddPathViewModel;
        }

        private void AbortPlanningButton_Click(object sender, RoutedEventArgs e)
        {
            // The planning thread is interrupted first. Every control disabled for planning is
            // then re-enabled, and only after that is the thread aborted.
            AddPath.Instance.AddPathViewModel.PlanningThread.Interrupt();

            MoldAlignmentExpander.IsEnabled = true;
            GenerateFlatPlateExpander.IsEnabled = true;
            parentPanel.LayupTreeTab.IsEnabled = true;
            parentPanel.RobotSimTab.IsEnabled = true;
            parentPanel.GenerateProgramTab.IsEnabled = true;
            parentPanel.WorkSpaceTabItem.IsEnabled = true;

            PlanSelected.IsEnabled = true;
            LayupListBox.IsEnabled = true;
            PlanLayupButton.IsEnabled = true;
            DeleteLayupButton.IsEnabled = true;
            ClearButton.IsEnabled = true;
            AddLayupButton.IsEnabled = true;
            EditLayupButton.IsEnabled = true;
            RenameButton.IsEnabled = true;

            AddPath.Instance.AddPathViewModel.PlanningThread.Abort();
            // The message appears only while PlanningOn is still set. The flag is cleared
            // afterwards in every case, so a new run can start.
            if (AddPath.Instance.AddPathViewModel.PlanningOn)
            {
                AddPath.ShowMessage("Planning Aborted", "");
            }

            AddPath.Instance.AddPathViewModel.PlanningOn = false;
        }

        private void PlanSelected_Click(object sender, RoutedEventArgs e)
        {
            // Only one planning or analysis run at a time; a click during either is ignored.
            if (AddPath.Instance.AddPathViewModel.PlanningOn || AddPath.Instance.AddPathViewModel.AnalysisOn)
            {
                return;
            }

            // The selected layup numbers are read here on the UI thread, in selection order,
            // because the worker thread below cannot read the list box directly.
            var selectedItems = LayupListBox.SelectedItems;
            var selectedLayupNums = new Rhino.Collections.RhinoList<int>();

            for (int i = 0; i < selectedItems.Count; i++)
            {
                if (selectedItems[i] is ListBoxItem item)
                {
                    int layupNum = (int)item.Tag;
                    selectedLayupNums.Add(layupNum);
                }
            }

            // The flag is set before the thread starts, so a second click is refused at once.
            AddPath.Instance.AddPathViewModel.PlanningOn = true;
            // The thread reference is kept on the view model so AbortPlanningButton_Click can
            // interrupt and abort it.
            AddPath.Instance.AddPathViewModel.PlanningThread = new Thread(() =>
            {
                try
                {
                    // UI changes go through the dispatcher. This blocking call disables everything
                    // except the abort button before planning begins.
                    PlanLayupButton.Dispatcher.Invoke(() =>
                    {
                        MoldAlignmentExpander.IsEnabled = false;
                        GenerateFlatPlateExpander.IsEnabled = false;
                        parentPanel.LayupTreeTab.IsEnabled = false;
                        parentPanel.RobotSimTab.IsEnabled = false;
                        parentPanel.GenerateProgramTab.IsEnabled = false;
                        parentPanel.WorkSpaceTabItem.IsEnabled = false;

                        PlanSelected.IsEnabled = false;
                        AbortPlanningButton.IsEnabled = true;
                        LayupListBox.IsEnabled = false;
                        PlanLayupButton.IsEnabled = false;
                        DeleteLayupButton.IsEnabled = false;
                        ClearButton.IsEnabled = false;
                        AddLayupButton.IsEnabled = false;
                        EditLayupButton.IsEnabled = false;
                        RenameButton.IsEnabled = false;

                        // Close all open windows
                        var closeWindows = new Rhino.Collections.RhinoList<Window>(AddPath.Instance.OpenWindows);
                        // Windows are closed from a copy of the list, and the shared list is
                        // emptied afterwards.
                        closeWindows.ForEach(w => w.Close());
                        AddPath.Instance.OpenWindows.Clear();
                    });

                    EnumClass.PlanningErrors errorCheck = EnumClass.PlanningErrors.None;
                    // When the click came from PlanSelected, only the collected layups are
                    // planned, in the order gathered above, stopping at the first one that returns
                    // an error. Any other source runs PlanAllLayups instead.
                    if (e.Source == PlanSelected)
                    {
                        for (int i = 0; i < selectedLayupNums.Count; i++)
                        {
                            errorCheck = AddPath.PlanLayup(selectedLayupNums[i]);
                            if (errorCheck != EnumClass.PlanningErrors.None)
                            {
                                break;
                            }
                        }
                    }
                    else
                    {
                        errorCheck = AddPath.PlanAllLayups();
                    }

                    // The flag is cleared on the worker before the controls are restored.
                    AddPath.Instance.AddPathViewModel.PlanningOn = false;

                    PlanLayupButton.Dispatcher.Invoke(() =>
                    {
                        // Only an error-free run rebuilds the view model and shows the success
                        // message. After an error the controls are still re-enabled, with no
                        // message from this handler.
                        if (errorCheck == EnumClass.PlanningErrors.None)
                        {
                            RhinoApp.SetCommandPrompt("Generating layup tree view, Please wait");

                            // Refresh the grid to populate with the new data loaded into the view model
                            AddPath.Instance.AddPathViewModel = new AddPathViewModel();

                            // The panel's ViewModel property and its DataContext are both switched
                            // to the new view model.
                            parentPanel.ViewModel = AddPath.Instance.AddPathViewModel;

                            parentPanel.Dispatcher.Invoke(() =>
                            {
                                parentPanel.DataContext = parentPanel.ViewModel;
                            });

                            // Turns the display conduit on and sets the first layup in the list
                            // visible.
                            AddPath.Instance.AddPathDisplayConduit.Enabled = true;

                            // Make it visible
                            AddPath.Instance.LayupList.First.Visualization.ShowLayup = true;
                            RhinoApp.SetCommandPrompt("");
                            AddPath.ShowMessage("Planning Complete", "Success", Rhino.UI.ShowMessageButton.OK, Rhino.UI.ShowMessageIcon.Information);
                        }

                        // Controls come back on after both success and error.
                        MoldAlignmentExpander.IsEnabled = true;
                        GenerateFlatPlateExpander.IsEnabled = true;
                        parentPanel.LayupTreeTab.IsEnabled = true;
                        parentPanel.RobotSimTab.IsEnabled = true;
                        parentPanel.GenerateProgramTab.IsEnabled = true;
                        parentPanel.WorkSpaceTabItem.IsEnabled = true;

                        PlanSelected.Content = "Plan Selected";
                        PlanSelected.IsEnabled = true;
                        PlanLayupButton.IsEnabled = true;
                        LayupListBox.IsEnabled = true;
                        DeleteLayupButton.IsEnabled = true;
                        ClearButton.IsEnabled = true;
                        AddLayupButton.IsEnabled = true;
                        EditLayupButton.IsEnabled = true;
                        RenameButton.IsEnabled = true;
                    });
                }
                catch (Exception)
                {
                    // An exception anywhere in the worker clears the flag, so a new run can be
                    // started.
                    AddPath.Instance.AddPathViewModel.PlanningOn = false;
                }
            });

            // Start returns at once; the click handler finishes while planning continues on the
            // worker thread.
            AddPath.Instance.AddPathViewModel.PlanningThread.Start();
        }

        private void RenameButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A missing selection throws here, the empty catch swallows it, and the button
                // then does nothing.
                var item = (ListBoxItem)LayupListBox.SelectedItem;
                var selectedLayupNumber = (int)item.Tag;
                var selectedLayup = AddPath.Instance.LayupList.Find(l => l.LayupNumber == selectedLayupNumber);

                // Open windows are minimized while Rhino's edit box is shown, and restored to
                // normal afterwards whether or not a name was accepted.
                var openWindows = AddPath.Instance.OpenWindows;
                foreach (var window in openWindows)
                {
                    window.WindowState = WindowState.Minimized;
                }

                // The false argument keeps the edit box single-line.
                if (Rhino.UI.Dialogs.ShowEditBox("Rename Layup", "Layup Name", selectedLayup.LayupName, false, out var newName))
                {
                    selectedLayup.LayupName = newName;
                    item.Content = newName;

                    // Find it in the view model as well
                    var index = AddPath.Instance.AddPathViewModel.Items.ToList().FindIndex(l => l.LayupNumber == selectedLayupNumber);
                    if (index >= 0)
                    {
                        // The view model entry's Name and RoboSimName both take the new name.
                        AddPath.Instance.AddPathViewModel.Items[index].Name = AddPath.Instance.AddPathViewModel.Items[index].RoboSimName = newName;
                    }

                    // update open windows
                    foreach (var window in AddPath.Instance.OpenWindows)
                    {
                        // Windows whose tag is not an int array are skipped. The first window
                        // whose tag pairs this layup number with -1 gets the new title.
                        if (window.Tag != null)
                        {
                            int[] tag;
                            try
                            {
                                tag = (int[])window.Tag;
                            }
                            catch (Exception)
                            {
                                continue;
                            }

                            if (tag[0] == selectedLayupNumber && tag[1] == -1)
                            {
                                window.Title = "Edit " + newName;
                                break;
                            }
                        }
                    }
                }

                foreach (var window in openWindows)
                {
                    window.WindowState = WindowState.Normal;
                }
            }
            catch (Exception)
            {

            }
        }

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter in any of the six custom axis boxes applies them, just as SetCustomAxisButton
            // does.
            if (CustomAxisX.IsFocused || CustomAxisY.IsFocused || CustomAxisZ.IsFocused
                || CustomAxisC.IsFocused || CustomAxisB.IsFocused || CustomAxisA.IsFocused)
            {
                if (Keyboard.IsKeyDown(Key.Enter) || Keyboard.IsKeyDown(Key.Return))
                {
                    SetCustomAxisButton_Click(sender, e);
                }
            }

            // Enter in any plate box generates the plate the same way. The key event can be passed
            // on because KeyEventArgs derives from RoutedEventArgs.
            if (LocationX.IsFocused || LocationY.IsFocused || LocationZ.IsFocused || LocationRX.IsFocused
                || LocationRY.IsFocused || LocationRZ.IsFocused || FlatLength.IsFocused || FlatWidth.IsFocused)
            {
                if (Keyboard.IsKeyDown(Key.Enter) || Keyboard.IsKeyDown(Key.Return))
                {
                    GeneratePlateButton_Click(sender, e);
                }
            }
        }

        private void AxisTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // Selecting all the text on focus lets a typed value replace the old one. Sources
                // that are not text boxes are ignored.
                if (e.Source is not TextBox textBox)
                {
                    return;
                }

                textBox.SelectAll();
            }
            catch (Exception)
            {
            }
        }
    }
}
