/*
 * Edits one Layup inside a Rhino WPF control: the layup is the DataContext, so XAML bindings read
 * and write it directly, while the handlers here keep its parallel lists in step with the list
 * boxes. Those lists are Guid lists and geometry lists for layup-area surfaces, boundary surfaces,
 * pre-planned curves and mold objects. Each list box item stores its object's Guid in Tag, and
 * most handlers look the item back up with FindIndex on that Guid. Layer sequence edits change
 * LayerList, LayupSequence and this layup's children in AddPath.Instance.AddPathViewModel.Items
 * together, keeping layer numbers equal to list positions. Planning runs on a background thread
 * stored in PlanningThread, is guarded by the shared PlanningOn and AnalysisOn flags, and sends UI
 * work back through the Dispatcher. Most actions end by redrawing the Rhino views so the display
 * conduits show the new state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Rhino.UI;
using System.Threading;
using Rhino;
using Transform = Rhino.Geometry.Transform;
using System.Security;
using System.Windows.Media;
using Curve = Rhino.Geometry.Curve;

using RhinoApplication = Rhino.RhinoApp;
using System.Runtime.InteropServices;
using Mesh = Rhino.Geometry.Mesh;
using TabControl = System.Windows.Controls.TabControl;
using MenuItem = System.Windows.Controls.MenuItem;

namespace TalveLix
{
    /// <summary>
    /// Interaction logic for AddEditLayup.xaml
    /// </summary>
    public partial class AddEditLayup
    {
        /// <summary>
        /// The layup being edited. It is also the DataContext, so the handlers and the XAML
        /// bindings change this same object, and nothing is written back elsewhere when the control
        /// closes.
        /// </summary>
        public Layup ActiveLayup;
        /// <summary>
        /// Overlay for this control. Its Enabled property is bound two-way to ShowSelectionCheckbox
        /// in the constructor, and Window_Closing sets it to false so the overlay stops drawing
        /// once the window goes away.
        /// </summary>
        public AddEditLayupDisplayConduit displayConduit;
        /// <summary>
        /// Control that hosts this one. It may be null; ZeroDirection_Click disables it only while
        /// the zero direction is picked.
        /// </summary>
        public UserControl parentUserControl;

        /// <summary>
        /// Setup runs in this order: the layup fields are set, XAML is loaded, the combo boxes and
        /// radio buttons are synced from the layup, the conduit is created and bound, and then the
        /// planner-mode panels, the external-axis UI and the geometry lists are filled. ActiveLayup
        /// is assigned before InitializeComponent because selection handlers such as
        /// PlannerMode_SelectionChanged read it and can run while the XAML loads.
        /// </summary>
        public AddEditLayup(Layup layup, UserControl parentWin)
        {
            parentUserControl = parentWin;
            ActiveLayup = layup;
            DataContext = ActiveLayup;
            InitializeComponent();

            // Selects the material item whose string Tag equals the enum name of the layup's
            // MaterialType. If no tag matches, the XAML default selection stays. Setting
            // SelectedItem raises TapeMaterial_SelectionChanged, which writes the same value back.
            foreach (ComboBoxItem item in TapeMaterial.Items)
            {
                if (((string)item.Tag) == ActiveLayup.MaterialType.ToString())
                {
                    TapeMaterial.SelectedItem = item;
                    break;
                }
            }

            // Same matching for the heater type. The selection change also runs
            // HeaterType_SelectionChanged, which enables or disables HeaterIntensityGrid to match.
            foreach (ComboBoxItem item in HeaterType.Items)
            {
                if (((string)item.Tag) == ActiveLayup.HeaterType.ToString())
                {
                    HeaterType.SelectedItem = item;
                    break;
                }
            }

            // In a class `this` cannot be passed by ref, so a local copy is handed to the
            // conduit's ref parameter.
            AddEditLayup self = this;
            displayConduit = new AddEditLayupDisplayConduit(ref self);
            // The two-way binding with the PropertyChanged trigger makes the check box switch the
            // conduit on and off at once, and shows the box as unchecked when code sets Enabled to
            // false.
            Binding b = new Binding()
            {
                Source = displayConduit,
                Path = new PropertyPath("Enabled"),
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };


            BindingOperations.SetBinding(ShowSelectionCheckbox, CheckBox.IsCheckedProperty, b);

            // Shows either the pre-planned curve panel or the auto-plan panel for the layup's
            // current mode and redraws.
            PlannerModeSelectionChanged();
            // disable the ui's if not appropriate license
            CheckExternalAxis();
            LoadExistingGeometries();
            // The heater trigger options are hidden only when a robot is loaded and its
            // manufacturer, compared in lower case, is "abb" or "fanuc". With no robot or any
            // other maker, they are shown.
            if (AddPath.Instance.WorkSpace.IsRobotLoaded && (AddPath.Instance.WorkSpace.Robot.Manufacturer.ToLower() == "abb" || AddPath.Instance.WorkSpace.Robot.Manufacturer.ToLower() == "fanuc"))
            {
                HeaterTriggerOptions.Visibility = Visibility.Collapsed;
            }
            else
            {
                HeaterTriggerOptions.Visibility = Visibility.Visible;
            }
            // The radio buttons are set from the layup's heater flags, one group for switching off
            // and one for switching on.
            HeaterOffAfterCutting.IsChecked = ActiveLayup.HeaterOffAfterCutting;
            HeaterOffAfterOvertravel.IsChecked = ActiveLayup.HeaterOffAfterOvertravel;
            HeaterOffBeforeOvertravel.IsChecked = ActiveLayup.HeaterOffBeforeOvertravel;
            HeaterOffNever.IsChecked = ActiveLayup.HeaterOffNever;

            HeaterOnBeforeApproach.IsChecked = ActiveLayup.HeaterOnBeforeApproach;
            HeaterOnAfterApproach.IsChecked = ActiveLayup.HeaterOnAfterApproach;
            HeaterOnAfterRunway.IsChecked = ActiveLayup.HeaterOnAfterRunway;
            HeaterOnNever.IsChecked = ActiveLayup.HeaterOnNever;
        }

        /// <summary>
        /// Shows the external-axis panel only for the three TalveLix license types and collapses it
        /// for any other. It also binds the two link check boxes to the mold, and runs forward
        /// kinematics for each external axis the mold is linked to.
        /// </summary>
        private void CheckExternalAxis()
        {
            bool visible = AddPath.Instance.License.LicenseType == AddPathLicenseSpace.EnumClass.AddPathLicenseType.TalveLix ||
                           AddPath.Instance.License.LicenseType == AddPathLicenseSpace.EnumClass.AddPathLicenseType.TalveLixSuperUser ||
                           AddPath.Instance.License.LicenseType == AddPathLicenseSpace.EnumClass.AddPathLicenseType.TalveLixDemo;
            ExternalAxisUI.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            // The link check boxes bind to the mold object, not to the layup, so their flags are
            // stored on LayupMold.
            LinkAxis7.DataContext = LinkAxis8.DataContext = ActiveLayup.LayupMold;

            if (ActiveLayup.LayupMold.LinkAxis7) 
            {

                // For axis 7 the call is made only when an external axis type is configured in the
                // workspace.
                if (AddPath.Instance.WorkSpace.Axis7.ExternalAxisType != EnumClass.RobotExternalAxisType.None)
                {
                    AddPath.Instance.AddPathViewModel.DoForwardKinameticsExternalAxis(7, 0);
                }
            }
            if (ActiveLayup.LayupMold.LinkAxis8)
            {
                // For axis 8 the link flag alone decides whether the call is made.
                AddPath.Instance.AddPathViewModel.DoForwardKinameticsExternalAxis(8, 0);
            }
        }

        /// <summary>
        /// Fills the mold pose text boxes and the four list boxes from the layup. Each item's Tag
        /// holds the Guid that the remove, flip and move handlers later pass to FindIndex, so Tags
        /// must match the layup's Guid lists entry for entry. Labels are 1-based: index 0 shows as
        /// "Surface 1".
        /// </summary>
        private void LoadExistingGeometries()
        {
            // ToString uses the current culture. PositionMouldButton_Click parses these boxes with
            // double.TryParse, also in the current culture, so the values read back the same way.
            MouldX.Text = ActiveLayup.LayupMold.MoldX.ToString();
            MouldY.Text = ActiveLayup.LayupMold.MoldY.ToString();
            MouldZ.Text = ActiveLayup.LayupMold.MoldZ.ToString();
            MouldRx.Text = ActiveLayup.LayupMold.MoldRx.ToString();
            MouldRy.Text = ActiveLayup.LayupMold.MoldRy.ToString();
            MouldRz.Text = ActiveLayup.LayupMold.MoldRz.ToString();

            // The loop counts MoldSurfaces but indexes MoldSurfacesGuid, so both mold lists are
            // expected to have the same length.
            for (int i = 0; i < ActiveLayup.LayupMold.MoldSurfaces.Count; i++)
            {
                ListBoxItem item = new ListBoxItem
                {
                    Tag = ActiveLayup.LayupMold.MoldSurfacesGuid[i],
                    Content = $"Mold Obj. {i + 1}"
                };

                MoldSurfaceList.Items.Add(item);
            }
            ShowMoldReferenceCheckBox.IsChecked = ActiveLayup.LayupMold.ShowMoldReference;


            // Layup-area and boundary items take their Tag from the Guid list alone, so the
            // geometry lists are not read here.
            for (int i = 0; i < ActiveLayup.LayupAreaSurfacesGuid.Count; i++)
            {
                ListBoxItem applicationSurfacesList = new ListBoxItem
                {
                    Tag = ActiveLayup.LayupAreaSurfacesGuid[i],
                    Content = $"Surface {i + 1}"
                };

                LayupAreaSurfaceList.Items.Add(applicationSurfacesList);
            }
            for (int i = 0; i < ActiveLayup.BoundaryAreaSurfacesGuid.Count; i++)
            {
                ListBoxItem boundarySurfacesList = new ListBoxItem
                {
                    Tag = ActiveLayup.BoundaryAreaSurfacesGuid[i],
                    Content = $"Surface {i + 1}"
                };
                BoundaryAreaSurfaceList.Items.Add(boundarySurfacesList);
            }


            // When there are more curves than Guids, the extra items get no Tag. Handlers that
            // unbox Tag as Guid then fail for those items.
            for (int i = 0; i < ActiveLayup.PrePlannedToolPaths.Count; i++)
            {
                ListBoxItem item = new ListBoxItem();
                if (i < ActiveLayup.PrePlannedToolPathsGuid.Count)
                    item.Tag = ActiveLayup.PrePlannedToolPathsGuid[i];
                item.Content = $"Curve {i + 1}";
                PrePlannedToolPathsList.Items.Add(item);
            }
            // enable the boundaries mode, when a surface is slected fot applciation surfaces
            if (ActiveLayup.LayupAreaSurfaces.Count > 0 && !ActiveLayup.IsFlat)
            {
                BoundaryAreaUI.IsEnabled = true;
            }
            else
            {
                BoundaryAreaUI.IsEnabled = false;
            }
        }

        /// <summary>
        /// Shared redraw used by most handlers. The sender and event args are ignored, and nothing
        /// happens when Rhino has no active document.
        /// </summary>
        private void RefreshDraw(object sender, RoutedEventArgs e)
        {
            if (RhinoDoc.ActiveDoc != null) AddPath.RedrawViews();
        }

        /// <summary>
        /// Runs when the host window is closing. The replan warning appears only while no planning
        /// is running, and only if the layup or any of its layers needs a replan. Answering No
        /// cancels the close and restores the window. Otherwise the overlay is switched off, the
        /// views are redrawn and the window is removed from OpenWindows.
        /// </summary>
        public void Window_Closing(object sender, CancelEventArgs e)
        {
            Window win = Window.GetWindow(this);
            if (!AddPath.Instance.AddPathViewModel.PlanningOn)
            {
                if (ActiveLayup.IsReplanNeeded || ActiveLayup.LayerList.Count(l=>l.IsReplanNeeded)>0)
                {
                    // The window is minimized while the Rhino message box is shown and is restored
                    // only when the close is cancelled.
                    win.WindowState = WindowState.Minimized;
                    if (AddPath.ShowMessage($"A replan might be necessary . Exiting without replanning might cause unexpected behavior. Do you want to exit?", "",
                            ShowMessageButton.YesNo, ShowMessageIcon.Warning) == ShowMessageResult.No)
                    {
                        e.Cancel = true;
                        win.WindowState = WindowState.Normal;
                        return;
                    }
                }
            }

            // The conduit is disabled before the redraw so the redraw no longer includes this
            // control's overlay.
            displayConduit.Enabled = false;
            RefreshDraw(sender, new RoutedEventArgs());
            AddPath.Instance.OpenWindows.Remove(Window.GetWindow(this));
        }


        #region Plan Sequence


        /// <summary>
        /// Tab 0 of the ply options window. Button_Click opens the same window at tab 2.
        /// </summary>
        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            OpenEditPlyWindow(0);
        }

        /// <summary>
        /// Opens the ply options window for each selected grid row in turn. A row's position in the
        /// grid is used as its LayerList index, so the grid order must match LayerList. The loop
        /// stops at the first row that is not found. An exception is shown as a message and the
        /// loop goes on with the next row.
        /// </summary>
        private void OpenEditPlyWindow(int tabNo)
        {
            var rows = LayupSequenceDataGrid.SelectedItems;
            for (int i = 0; i < rows.Count; i++)
            {
                try
                {
                    var selected = LayupSequenceDataGrid.Items.IndexOf(rows[i]);
                    if (selected < 0) break;
                    var win = Window.GetWindow(this);
                    // The host window is minimized before each call and is not restored here.
                    win.WindowState = WindowState.Minimized;
                    ViewModelStaticMethods.OpenMorePlyOptions(ActiveLayup.LayerList[selected], win, tabNo);
                }
                catch (Exception exception)
                {
                    AddPath.ShowMessage(exception.ToString(), "");
                }
            }
        }

        /// <summary>
        /// Clears both the angle sequence and the layers, then empties this layup's children in the
        /// tree view. If the tree has no node for this layup, the method returns before IsValid is
        /// set to false.
        /// </summary>
        private void ClearLayupSequence_Click(object sender, RoutedEventArgs e)
        {
            ActiveLayup.LayupSequence.Clear();
            ActiveLayup.LayerList.Clear();
            LayupSequenceDataGrid.Items.Refresh();
            // reset the tree view root node
            var item = AddPath.Instance.AddPathViewModel.Items.FirstOrDefault(l => l.LayupNumber == ActiveLayup.LayupNumber);
            if (item == null) return;

            var itemIndex = AddPath.Instance.AddPathViewModel.Items.IndexOf(item);
            // Only the children are cleared; the root node for the layup stays in the tree.
            AddPath.Instance.AddPathViewModel.Items[itemIndex].Children.Clear();
            ActiveLayup.IsValid = false;
        }

        private void ListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            EditButton_Click(sender, e);
        }

        #endregion

        #region Layup Tab
        /// <summary>
        /// Maps the selected item's string Tag to one of three material types. Any other tag leaves
        /// MaterialType as it was.
        /// </summary>
        private void TapeMaterial_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboItem = (ComboBoxItem)TapeMaterial.SelectedItem;

            if (((string)comboItem.Tag) == EnumClass.MaterialType.DryFiber.ToString())
            {
                ActiveLayup.MaterialType = EnumClass.MaterialType.DryFiber;
            }
            else if (((string)comboItem.Tag) == EnumClass.MaterialType.Prepregs.ToString())
            {
                ActiveLayup.MaterialType = EnumClass.MaterialType.Prepregs;
            }
            else if (((string)comboItem.Tag) == EnumClass.MaterialType.Thermoplastic.ToString())
            {
                ActiveLayup.MaterialType = EnumClass.MaterialType.Thermoplastic;
            }
        }

        #endregion

        #region Orientation Editing

        /// <summary>
        /// The Delete key runs the same removal as the remove button, on the rows that are
        /// selected.
        /// </summary>
        private void SequenceList_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                RemoveOrientationButton_Click(sender, e);
            }
        }

        /// <summary>
        /// Adds one layer whose angle is taken from the text box. Text that does not parse adds
        /// nothing. The angle is clamped to [-180, 180], so "200" becomes 180 and "-270" becomes
        /// -180. The new layer copies gaps, excess, saw-tooth level, overtravel and the
        /// auto-reference flag from the last layer, and the new row is selected.
        /// </summary>
        private void AddOrientationButton_Click(object sender, RoutedEventArgs e)
        {
            var newAngle = 0.0;
            if (double.TryParse(NewOrientation.Text, out newAngle))
            {
                newAngle = Math.Max(-180, newAngle);
                newAngle = Math.Min(180, newAngle);
                var layer = new Layer(ActiveLayup) { LayerOrientation = newAngle };
                // Counts the existing layers at 0 degrees, whatever the new angle is. With layers
                // 0, 45, 0, 0 the count is 3, which is odd, so the new layer gets StaggeringValue
                // 50. With two zeros it keeps its default.
                if (ActiveLayup.LayerList.Count(l => l.LayerOrientation == 0) % 2 != 0)
                {
                    layer.StaggeringValue = 50;
                }
                ActiveLayup.LayupSequence.Add(newAngle);
                // Thickness is the angle count times the tape thickness. For example, 4 angles of
                // 0.25 tape give 1.0.
                ActiveLayup.LayupThickness = ActiveLayup.LayupSequence.Count * ActiveLayup.TapeThickness;
                // The new layer is numbered one past the last layer, or 0 when the list is empty,
                // so numbers follow list positions.
                layer.LayerNumber = ActiveLayup.LayerList.Count > 0 ? ActiveLayup.LayerList.Last.LayerNumber + 1 : 0;

                if (ActiveLayup.LayerList.Count > 0)
                {
                    var lastLayer = ActiveLayup.LayerList.Last;
                    layer.Gaps = lastLayer.Gaps;
                    layer.ManufacturingExcess = lastLayer.ManufacturingExcess;
                    layer.SawToothLevel = lastLayer.SawToothLevel;
                    layer.OvertravelLength = lastLayer.OvertravelLength;
                    layer.AutoReferenceUseOnlyLayupArea = lastLayer.AutoReferenceUseOnlyLayupArea;
                }

                ActiveLayup.LayerList.Add(layer);
                ActiveLayup.IsValid = false;
                if (ActiveLayup.IsValid) ActiveLayup.IsReplanNeeded = true;
                LayupSequenceDataGrid.Items.Refresh();
                var selected = ActiveLayup.LayerList.Count - 1;
                // Index Count - 1 is the layer just added, because Add appends to the end.
                LayupSequenceDataGrid.SelectedIndex = selected;
            }
        }

        /// <summary>
        /// Removes every selected row. i stays 0, so each pass takes the first row still in the
        /// live SelectedItems collection. Each removal deletes the layer's tree node, its angle and
        /// the layer itself, renumbers all remaining layers, recomputes the thickness and rechecks
        /// validity. When nothing is left selected, the method selects a row and stops; an
        /// exception is shown and ends the loop.
        /// </summary>
        private void RemoveOrientationButton_Click(object sender, RoutedEventArgs e)
        {
            var rows = LayupSequenceDataGrid.SelectedItems;
            int i = 0;
            while (i < rows.Count)
            {
                var listBoxselected = LayupSequenceDataGrid.Items.IndexOf(rows[i]);
                // Worked out before the removal, because afterwards the last index is one smaller.
                var isDeletingLast = listBoxselected == LayupSequenceDataGrid.Items.Count - 1;
                bool wasValid = ActiveLayup.IsValid ? ActiveLayup.LayerList.ElementAt(listBoxselected).IsValid : false;
                try
                {
                    if (listBoxselected >= 0)
                    {
                        int rootIndex = -1;
                        // remove from tree view
                        var selectedLayupItem = AddPath.Instance.AddPathViewModel.Items.FirstOrDefault(l => l.LayupNumber == ActiveLayup.LayupNumber);
                        rootIndex = AddPath.Instance.AddPathViewModel.Items.IndexOf(selectedLayupItem);

                        if (rootIndex >= 0)
                        {
                            // The tree child is found by LayerNumber, not by position, so it is
                            // removed even when the tree order differs from the grid order.
                            selectedLayupItem = AddPath.Instance.AddPathViewModel.Items[rootIndex].Children.FirstOrDefault(l => l.LayerNumber == ActiveLayup.LayerList[listBoxselected].LayerNumber);
                            int actualLayerIndex = AddPath.Instance.AddPathViewModel.Items[rootIndex].Children.IndexOf(selectedLayupItem);
                            if (actualLayerIndex >= 0)
                            { 
                                AddPath.Instance.AddPathViewModel.Items[rootIndex].Children.RemoveAt(actualLayerIndex);
                            }
                        }
                        // The angle at the same index is removed only when the sequence has
                        // entries, so LayupSequence and LayerList are treated as parallel lists.
                        if (ActiveLayup.LayupSequence.Count > 0)
                        {
                            ActiveLayup.LayupSequence.RemoveAt(listBoxselected);
                        }
                        ActiveLayup.LayerList.RemoveAt(listBoxselected);
                        // Renumbers layers and tree children by position so numbers stay equal to
                        // indexes. For example, removing index 1 from layers 0,1,2,3 leaves 0,1,2.
                        // The tree names are rebuilt because they come from those numbers.
                        for (int j = 0; j < ActiveLayup.LayerList.Count; j++)
                        {
                            ActiveLayup.LayerList[j].LayerNumber = j;
                            //keep numbers lined in tree view
                            if (rootIndex != -1 && j < AddPath.Instance.AddPathViewModel.Items[rootIndex].Children.Count)
                            {
                                AddPath.Instance.AddPathViewModel.Items[rootIndex].Children[j].LayerNumber = j;
                                AddPath.Instance.AddPathViewModel.Items[rootIndex].Children[j].Name = ViewModelStaticMethods.GetItemName(AddPath.Instance.AddPathViewModel.Items[rootIndex].Children[j]);
                                AddPath.Instance.AddPathViewModel.Items[rootIndex].Children[j].RoboSimName = ViewModelStaticMethods.GetRoboSimItemName(AddPath.Instance.AddPathViewModel.Items[rootIndex].Children[j]);
                            }
                        }
                        LayupSequenceDataGrid.Items.Refresh();
                        ActiveLayup.LayupThickness = ActiveLayup.LayupSequence.Count * ActiveLayup.TapeThickness;

                        ActiveLayup.IsValid = ActiveLayup.CheckIfValid();
                        // Keep removing while rows stay selected, otherwise select the next row, if layer is last then upper level 
                        if (LayupSequenceDataGrid.SelectedItems.Count != 0) continue;
                        // After deleting the last row, the new last row is selected (with an empty
                        // grid the index is -1). Otherwise the same index is kept, which now holds
                        // the row that followed.
                        if (isDeletingLast) LayupSequenceDataGrid.SelectedIndex = LayupSequenceDataGrid.Items.Count - 1;
                        else LayupSequenceDataGrid.SelectedIndex = listBoxselected;
                    }
                    break;
                }
                catch (Exception exception)
                {
                    AddPath.ShowMessage(exception.ToString(), "Runtime Error Occured");
                    break;
                }
            }
        }

        /// <summary>
        /// Moves each selected layer up one place, except the top row. The two layers swap both
        /// their list positions and their LayerNumbers, so numbers still follow positions. For
        /// example, the layers at indexes 1 and 2 (numbers 1 and 2) swap, and the layer now at
        /// index 1 carries number 1. An exception, for example from First when no tree node exists,
        /// is shown and the loop continues.
        /// </summary>
        private void MoveUpButton_Click(object sender, RoutedEventArgs e)
        {
            var rows = LayupSequenceDataGrid.SelectedItems;
            for (int i = 0; i < rows.Count; i++)
            {
                try
                {
                    var indx = LayupSequenceDataGrid.Items.IndexOf(rows[i]);
                    if (indx != -1 && indx != 0) // item is selected and is not first
                    {
                        var thisLayer = ActiveLayup.LayerList[indx];
                        var thisLayerNum = thisLayer.LayerNumber;
                        var nextLayerIndx = indx - 1;
                        var nextLayer = ActiveLayup.LayerList[nextLayerIndx];
                        var nextLayerNum = nextLayer.LayerNumber;
                        thisLayer.LayerNumber = nextLayerNum;
                        nextLayer.LayerNumber = thisLayerNum;
                        //swap the layers
                        ActiveLayup.LayerList[nextLayerIndx] = thisLayer;
                        ActiveLayup.LayerList[indx] = nextLayer;
                        // check if valid, and replan is not needed
                        if (ActiveLayup.IsValid && !ActiveLayup.IsReplanNeeded)
                        {
                            // tree view swap
                            var selectedLayupItem = AddPath.Instance.AddPathViewModel.Items.First(l => l.LayupNumber == ActiveLayup.LayupNumber);
                            var selectedLayupItemIndex = AddPath.Instance.AddPathViewModel.Items.IndexOf(selectedLayupItem);
                            var layerOne = AddPath.Instance.AddPathViewModel.Items[selectedLayupItemIndex].Children[indx];
                            var layerTwo = AddPath.Instance.AddPathViewModel.Items[selectedLayupItemIndex].Children[nextLayerIndx];
                            layerOne.LayerNumber = nextLayerNum;
                            layerTwo.LayerNumber = thisLayerNum;
                            AddPath.Instance.AddPathViewModel.Items[selectedLayupItemIndex].Children[indx] = layerTwo;
                            AddPath.Instance.AddPathViewModel.Items[selectedLayupItemIndex].Children[nextLayerIndx] = layerOne;
                        }
                        LayupSequenceDataGrid.Items.Refresh();
                        // The selection follows the moved row only when exactly one row is
                        // selected. With several rows, the selected objects stay selected after
                        // the swap.
                        if (rows.Count == 1) LayupSequenceDataGrid.SelectedIndex = nextLayerIndx;
                    }
                }
                catch (Exception exception)
                {
                    AddPath.ShowMessage(exception.ToString(), "Runtime Error Occured");
                }
            }
        }

        /// <summary>
        /// Mirror of the move up handler, walking the selected rows from last to first. The bottom
        /// row is marked -2 and skipped, as is a row not found in the grid (-1). This handler has
        /// no try block.
        /// </summary>
        private void MoveDownButton_Click(object sender, RoutedEventArgs e)
        {
            var rows = LayupSequenceDataGrid.SelectedItems;
            for (int i = rows.Count - 1; i >= 0; i--)
            {
                var indx = LayupSequenceDataGrid.Items.IndexOf(rows[i]);
                if (indx == LayupSequenceDataGrid.Items.Count - 1) indx = -2;
                if (indx != -2 && indx != -1) // item is selected and is not last
                {
                    var thisLayer = ActiveLayup.LayerList[indx];
                    var thisLayerNum = thisLayer.LayerNumber;
                    var nextLayerIndx = indx + 1;
                    var nextLayer = ActiveLayup.LayerList[nextLayerIndx];
                    var nextLayerNum = nextLayer.LayerNumber;
                    thisLayer.LayerNumber = nextLayerNum;
                    nextLayer.LayerNumber = thisLayerNum;
                    //swap the layers
                    ActiveLayup.LayerList[nextLayerIndx] = thisLayer;
                    ActiveLayup.LayerList[indx] = nextLayer;
                    // check if valid, and replan is not needed
                    if (ActiveLayup.IsValid && !ActiveLayup.IsReplanNeeded)
                    {
                        // tree view swap
                        var selectedLayupItem = AddPath.Instance.AddPathViewModel.Items.First(l => l.LayupNumber == ActiveLayup.LayupNumber);
                        var selectedLayupItemIndex = AddPath.Instance.AddPathViewModel.Items.IndexOf(selectedLayupItem);
                        var layerOne = AddPath.Instance.AddPathViewModel.Items[selectedLayupItemIndex].Children[indx];
                        var layerTwo = AddPath.Instance.AddPathViewModel.Items[selectedLayupItemIndex].Children[nextLayerIndx];
                        layerOne.LayerNumber = nextLayerNum;
                        layerTwo.LayerNumber = thisLayerNum;
                        AddPath.Instance.AddPathViewModel.Items[selectedLayupItemIndex].Children[indx] = layerTwo;
                        AddPath.Instance.AddPathViewModel.Items[selectedLayupItemIndex].Children[nextLayerIndx] = layerOne;
                    }
                    LayupSequenceDataGrid.Items.Refresh();
                    if (rows.Count == 1) LayupSequenceDataGrid.SelectedIndex = nextLayerIndx;
                }
            }
        }

        /// <summary>
        /// Return adds the typed angle and then empties the box, even when the text did not parse.
        /// </summary>
        private void NewOrientation_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                AddOrientationButton_Click(sender, e);
                NewOrientation.Clear();
            }
        }
        #endregion

        #region PlanSequence

        /// <summary>
        /// Plans the whole layup on a background thread stored in PlanningThread. It does nothing
        /// while planning or analysis is already running. layupNum is read on the UI thread before
        /// the thread starts. The control is disabled while the thread runs. PlanningOn is set on
        /// the worker thread and is cleared on both the success path and the failure path.
        /// </summary>
        private void PlanAll_Click(object sender, RoutedEventArgs e)
        {
            // if another planning thread is busy then return
            if (AddPath.Instance.AddPathViewModel.PlanningOn || AddPath.Instance.AddPathViewModel.AnalysisOn) return;

            int layupNum = ActiveLayup.LayupNumber;
            AddPath.Instance.AddPathViewModel.PlanningThread = new Thread(() =>
            {
                try
                {
                    // Dispatcher.Invoke waits until the UI thread has disabled the control, and
                    // only then does planning start.
                    this.PlanSelected.Dispatcher.Invoke(() =>
                    {
                        this.IsEnabled = false;
                    });

                    // interlock plan more
                    AddPath.Instance.AddPathViewModel.PlanningOn = true;
                    var errorCheck = AddPath.PlanLayup(layupNum);

                    this.PlanSelected.Dispatcher.Invoke(() =>
                    {
                        // On success the layup's tree node is rebuilt from scratch. It replaces
                        // the old node at the same index so the tree order is kept, or it is
                        // appended when no node exists. The expanded and checked state comes from
                        // the layup's Visualization. On a planning error the tree is left
                        // unchanged.
                        if (errorCheck == EnumClass.PlanningErrors.None)
                        {
                            RhinoApp.SetCommandPrompt("Creating layup tree view, Please wait");
                            LayupItem layupToLayerTree = new LayupItem(LayupItemType.Layup, layupNum, -1, -1, ActiveLayup.Visualization.IsExpanded, ActiveLayup.Visualization.IsChecked);
                            var replace = AddPath.Instance.AddPathViewModel.Items.FirstOrDefault(i => i.LayupNumber == layupNum);
                            if (replace != null)
                            {
                                var indexOfNode = AddPath.Instance.AddPathViewModel.Items.IndexOf(replace);
                                AddPath.Instance.AddPathViewModel.Items.RemoveAt(indexOfNode);
                                AddPath.Instance.AddPathViewModel.Items.Insert(indexOfNode, layupToLayerTree);
                            }
                            else
                            {
                                // add to the noe list
                                AddPath.Instance.AddPathViewModel.Items.Add(layupToLayerTree);
                            }
                            LayupSequenceDataGrid.Items.Refresh();

                        }
                        // Runs whether or not planning reported an error, so the control is always
                        // re-enabled after PlanLayup returns.
                        this.IsEnabled = true;
                    });

                    AddPath.Instance.AddPathViewModel.PlanningOn = false;
                    RhinoApp.SetCommandPrompt("");
                }
                catch (Exception exception)
                {
                    AddPath.Instance.AddPathViewModel.PlanningOn = false;
                    this.PlanSelected.Dispatcher.Invoke(() =>
                    {
                        this.IsEnabled = true;
                        // A ThreadAbortException is not reported, so aborting PlanningThread ends
                        // planning without a message box.
                        if (exception.GetType() != typeof(ThreadAbortException))
                            AddPath.ShowMessage(exception.ToString(), "Runtime Error Occured");
                    });
                }
            });
            AddPath.Instance.AddPathViewModel.PlanningThread.Start();

        }

        /// <summary>
        /// Plans only the selected layers, on a background thread like PlanAll_Click. The distinct
        /// layer numbers are gathered on the UI thread first, because the grid's selection cannot
        /// be read from a worker thread. Layers are then planned in LayerList order, not in
        /// selection order.
        /// </summary>
        private void PlanSelected_Click(object sender, RoutedEventArgs e)
        {
            // if another planning thread is busy then return
            if (AddPath.Instance.AddPathViewModel.PlanningOn || AddPath.Instance.AddPathViewModel.AnalysisOn) return;

            var rows = LayupSequenceDataGrid.SelectedItems;
            int layupNum = ActiveLayup.LayupNumber;
            Rhino.Collections.RhinoList<int> selectedLayersNums = new Rhino.Collections.RhinoList<int>();
            for (int i = 0; i < rows.Count; i++)
            {
                // Rows that are not Layer objects are skipped, and duplicate numbers are added
                // once.
                var item = rows[i] as Layer;
                if (item != null)
                {
                    if (!selectedLayersNums.Contains(item.LayerNumber)) selectedLayersNums.Add(item.LayerNumber);
                }
            }
            AddPath.Instance.AddPathViewModel.PlanningThread = new Thread(() =>
            {
                try
                {
                    this.PlanSelected.Dispatcher.Invoke(() =>
                    {
                        this.IsEnabled = false;
                    });
                    // interlock plan more
                    AddPath.Instance.AddPathViewModel.PlanningOn = true;
                    var errorCheck = EnumClass.PlanningErrors.None;
                    // Planning stops at the first layer that reports an error. With nothing
                    // selected, no layer is planned, errorCheck stays None and the tree node is
                    // still rebuilt.
                    for (int i = 0; i < ActiveLayup.LayerList.Count; i++)
                    {
                        if (selectedLayersNums.Contains(ActiveLayup.LayerList[i].LayerNumber))
                        {
                            errorCheck = ActiveLayup.LayerList[i].PlanLayer();
                            if (errorCheck != EnumClass.PlanningErrors.None) break;
                        }
                    }
                    this.PlanSelected.Dispatcher.Invoke(() =>
                    {
                        if (errorCheck == EnumClass.PlanningErrors.None)
                        {
                            RhinoApp.SetCommandPrompt("Creating layup tree view, Please wait");
                            LayupItem layupToLayerTree = new LayupItem(LayupItemType.Layup, layupNum, -1, -1, ActiveLayup.Visualization.IsExpanded, ActiveLayup.Visualization.IsChecked);
                            var replace = AddPath.Instance.AddPathViewModel.Items.FirstOrDefault(i => i.LayupNumber == layupNum);
                            if (replace != null)
                            {
                                var indexOfNode = AddPath.Instance.AddPathViewModel.Items.IndexOf(replace);
                                AddPath.Instance.AddPathViewModel.Items.RemoveAt(indexOfNode);
                                AddPath.Instance.AddPathViewModel.Items.Insert(indexOfNode, layupToLayerTree);
                            }
                            else
                            {
                                // add to the noe list
                                AddPath.Instance.AddPathViewModel.Items.Add(layupToLayerTree);
                            }
                            LayupSequenceDataGrid.Items.Refresh();

                        }
                        this.IsEnabled = true;
                    });
                    AddPath.Instance.AddPathViewModel.PlanningOn = false;
                    RhinoApp.SetCommandPrompt("");
                }
                catch (Exception exception)
                {
                    AddPath.Instance.AddPathViewModel.PlanningOn = false;
                    this.PlanSelected.Dispatcher.Invoke(() =>
                    {
                        this.IsEnabled = true;
                        if (exception.GetType() != typeof(ThreadAbortException))
                            AddPath.ShowMessage(exception.ToString(), "Runtime Error Occured");
                    });
                }
            });
            AddPath.Instance.AddPathViewModel.PlanningThread.Start();
        }

        /// <summary>
        /// IRLamp enables the intensity settings and Humm3 disables them. Other tags change neither
        /// the layup nor the grid. Exceptions, such as a null selection, are swallowed.
        /// </summary>
        private void HeaterType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                var comboItem = (ComboBoxItem)HeaterType.SelectedItem;

                if (((string)comboItem.Tag) == EnumClass.HeaterType.IRLamp.ToString())
                {
                    ActiveLayup.HeaterType = EnumClass.HeaterType.IRLamp;
                    HeaterIntensityGrid.IsEnabled = true;
                }
                if (((string)comboItem.Tag) == EnumClass.HeaterType.Humm3.ToString())
                {
                    ActiveLayup.HeaterType = EnumClass.HeaterType.Humm3;
                    HeaterIntensityGrid.IsEnabled = false;
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// PlannerMode can still be null while the XAML loads and raises this event, hence the
        /// guard.
        /// </summary>
        private void PlannerMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (PlannerMode != null) PlannerModeSelectionChanged();
        }
        /// <summary>
        /// Compares the layup's integer PlannerMode with the PrePlanned enum value. PrePlanned
        /// shows the curve panel and hides auto-plan, and any other mode does the reverse. The
        /// expander heading changes to match. Exceptions are swallowed.
        /// </summary>
        private void PlannerModeSelectionChanged()
        {
            try
            {
                if (ActiveLayup.PlannerMode == (int)EnumClass.PlannerMode.PrePlanned) // prepegged curves
                {
                    ToolPathCurvesZeroDirExpander.Text = "Pre-made Toolpaths Sequence";
                    PrePlannedCurvesUI.Visibility = Visibility.Visible;
                    AutoPlanUI.Visibility = Visibility.Collapsed;
                }
                else
                {
                    ToolPathCurvesZeroDirExpander.Text = "Zero Direction";
                    PrePlannedCurvesUI.Visibility = Visibility.Collapsed;
                    AutoPlanUI.Visibility = Visibility.Visible;
                }

                RefreshDraw(new object(), new RoutedEventArgs());

            }
            catch (Exception)
            {
            }
        }

        private void FlipAllToolPaths_Click(object sender, RoutedEventArgs e)
        {
            ActiveLayup.FlipTangents();
            RefreshDraw(sender, e);
        }

        /// <summary>
        /// Picks the zero direction in Rhino with this window minimized and the parent control and
        /// main display conduit disabled. The first redraw clears the main conduit's drawing before
        /// the pick. DefineZeroDirection runs before anything is re-enabled, and the window is
        /// restored at the end.
        /// </summary>
        private void ZeroDirection_Click(object sender, RoutedEventArgs e)
        {
            var win = Window.GetWindow(this);
            win.WindowState = WindowState.Minimized;
            if (parentUserControl != null) parentUserControl.IsEnabled = false;
            AddPath.Instance.AddPathDisplayConduit.Enabled = false; // disable pervious conduite as well
            RefreshDraw(sender, e);
            ActiveLayup.DefineZeroDirection();
            if (parentUserControl != null) parentUserControl.IsEnabled = true;
            AddPath.Instance.AddPathDisplayConduit.Enabled = true;
            RefreshDraw(sender, e);
            win.WindowState = WindowState.Normal;
        }

        #endregion

        #region Geometry Tab

        /// <summary>
        /// Lets the user pick layup-area surfaces with the window minimized, then adds one list
        /// item per returned Guid. New labels continue from the current item count: with 2 items,
        /// the next is "Surface 3". The last item is selected. The window is restored even when the
        /// selection fails.
        /// </summary>
        private void AddLayupAreaSurface_Click(object sender, RoutedEventArgs e)
        {
            var win = Window.GetWindow(this);
            win.WindowState = WindowState.Minimized;
            if (ActiveLayup.SelectLayupAreaSurface(out Rhino.Collections.RhinoList<Guid> selectedSurfacesGuid))
            {
                for (int i = 0; i < selectedSurfacesGuid.Count; i++)
                {
                    ListBoxItem applicationSurfacesList = new ListBoxItem
                    {
                        Tag = selectedSurfacesGuid[i],
                        Content = $"Surface {LayupAreaSurfaceList.Items.Count + 1}"
                    };

                    LayupAreaSurfaceList.Items.Add(applicationSurfacesList);
                }

                LayupAreaSurfaceList.SelectedIndex = LayupAreaSurfaceList.Items.Count - 1;

                // The same rule as in LoadExistingGeometries, with the surface count already above
                // zero here.
                BoundaryAreaUI.IsEnabled = !ActiveLayup.IsFlat; // only enabled with nurbs boundaries available, where the boundaries are cut off from form using curve projection
            }
            win.WindowState = WindowState.Normal;
        }

        /// <summary>
        /// Removes the selected surfaces from the layup and the list box, then recomputes IsFlat.
        /// Both Guid and surface lists are removed at the index found by Guid, so they stay
        /// parallel. If a Guid is missing, FindIndex gives -1, RemoveAt throws and the catch ends
        /// the handler silently before any list item is removed.
        /// </summary>
        private void RemoveLayupAreaSurface_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var selected = LayupAreaSurfaceList.SelectedItems;
                if ((selected == null) || (selected.Count <= 0)) return;

                for (int i = 0; i < selected.Count; i++)
                {
                    if (selected[i] is ListBoxItem listItem)
                    {
                        Guid selectedGuid = (Guid)listItem.Tag;
                        int index = ActiveLayup.LayupAreaSurfacesGuid.FindIndex(g => g == selectedGuid);
                        ActiveLayup.LayupAreaSurfacesGuid.RemoveAt(index);
                        ActiveLayup.LayupAreaSurfaces.RemoveAt(index);
                    }
                }
                // Removing an item from Items also removes it from the live SelectedItems, so the
                // loop walks backwards to keep the remaining indexes valid.
                for (int i = selected.Count - 1; i >= 0; i--)
                {
                    LayupAreaSurfaceList.Items.Remove(selected[i]);
                }
                ActiveLayup.IsFlat = ActiveLayup.CheckIfFlat();
                RefreshDraw(sender, e);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Flips the normal of each selected layup-area surface, found by the index of its Guid in
        /// the layup's list. Exceptions are swallowed.
        /// </summary>
        private void FlipNormalLayupAreaSurface_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var selected = LayupAreaSurfaceList.SelectedItems;
                if ((selected == null) || (selected.Count <= 0)) return;
                for (int i = 0; i < selected.Count; i++)
                {
                    if (selected[i] is ListBoxItem listItem)
                    {
                        Guid selectedGuid = (Guid)listItem.Tag;
                        int index = ActiveLayup.LayupAreaSurfacesGuid.FindIndex(g => g == selectedGuid);
                        ActiveLayup.FlipSurfaceNormal(0, index); // 0 layup surface, 1 boundary surface
                    }
                }
                RefreshDraw(sender, e);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Unlocks every listed surface in the active Rhino document, then empties both layup lists
        /// and the list box and recomputes IsFlat.
        /// </summary>
        private void ClearLayupAreaSurace_Click(object sender, RoutedEventArgs e)
        {
            foreach (var surface in ActiveLayup.LayupAreaSurfacesGuid)
            {
                RhinoDoc.ActiveDoc.Objects.Unlock(surface, true);
            }
            ActiveLayup.LayupAreaSurfaces.Clear();
            ActiveLayup.LayupAreaSurfacesGuid.Clear();
            LayupAreaSurfaceList.Items.Clear();
            ActiveLayup.IsFlat = ActiveLayup.CheckIfFlat();

            // The boundary panel is disabled only when no boundary surfaces remain. Otherwise it
            // stays enabled.
            if (BoundaryAreaSurfaceList.Items.Count <= 0)
            {
                BoundaryAreaUI.IsEnabled = false;
            }

            RefreshDraw(sender, e);
        }

        private void RedrawWhenSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RefreshDraw(sender, e);
        }

        /// <summary>
        /// Same flow as adding layup-area surfaces, but for boundary surfaces, and it does not
        /// change BoundaryAreaUI or IsFlat.
        /// </summary>
        private void AddBoundaryAreaSurface_Click(object sender, RoutedEventArgs e)
        {
            var win = Window.GetWindow(this);
            win.WindowState = WindowState.Minimized;
            if (ActiveLayup.SelectBoundaryAreaSurface(out Rhino.Collections.RhinoList<Guid> selectedSurfacesGuid))
            {
                for (int i = 0; i < selectedSurfacesGuid.Count; i++)
                {
                    ListBoxItem boundarySurfacesList = new ListBoxItem
                    {
                        Tag = selectedSurfacesGuid[i],
                        Content = $"Surface {BoundaryAreaSurfaceList.Items.Count + 1}"
                    };

                    BoundaryAreaSurfaceList.Items.Add(boundarySurfacesList);
                }

                BoundaryAreaSurfaceList.SelectedIndex = BoundaryAreaSurfaceList.Items.Count - 1;
            }
            win.WindowState = WindowState.Normal;
        }

        /// <summary>
        /// Removes boundary surfaces with the same parallel-list and reverse-removal rules as the
        /// layup-area removal, without recomputing IsFlat.
        /// </summary>
        private void RemoveBoundaryAreaSurface_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var selected = BoundaryAreaSurfaceList.SelectedItems;
                if ((selected == null) || (selected.Count <= 0)) return;

                for (int i = 0; i < selected.Count; i++)
                {
                    if (selected[i] is ListBoxItem listItem)
                    {
                        Guid selectedGuid = (Guid)listItem.Tag;
                        int index = ActiveLayup.BoundaryAreaSurfacesGuid.FindIndex(g => g == selectedGuid);
                        ActiveLayup.BoundaryAreaSurfacesGuid.RemoveAt(index);
                        ActiveLayup.BoundaryAreaSurfaces.RemoveAt(index);
                    }
                }

                for (int i = selected.Count - 1; i >= 0; i--)
                {
                    BoundaryAreaSurfaceList.Items.Remove(selected[i]);
                }
                RefreshDraw(sender, e);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Flips the normal of each selected boundary surface, found by the index of its Guid.
        /// Exceptions are swallowed.
        /// </summary>
        private void FlipNormalBoundaryAreaSurface_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var selected = BoundaryAreaSurfaceList.SelectedItems;
                if ((selected == null) || (selected.Count <= 0)) return;
                for (int i = 0; i < selected.Count; i++)
                {
                    if (selected[i] is ListBoxItem listItem)
                    {
                        Guid selectedGuid = (Guid)listItem.Tag;
                        int index = ActiveLayup.BoundaryAreaSurfacesGuid.FindIndex(g => g == selectedGuid);
                        ActiveLayup.FlipSurfaceNormal(1, index); // 1 is boundary surface
                    }
                }
                RefreshDraw(sender, e);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Besides unlocking and clearing the two boundary lists, this also sets BoundarySurfaces
        /// to null.
        /// </summary>
        private void ClearBoundaryAreaSurace_Click(object sender, RoutedEventArgs e)
        {
            foreach (var surface in ActiveLayup.BoundaryAreaSurfacesGuid)
            {
                RhinoDoc.ActiveDoc.Objects.Unlock(surface, true);
            }
            ActiveLayup.BoundaryAreaSurfaces.Clear();
            ActiveLayup.BoundaryAreaSurfacesGuid.Clear();
            BoundaryAreaSurfaceList.Items.Clear();
            ActiveLayup.BoundarySurfaces = null;
            RefreshDraw(sender, e);
        }

        /// <summary>
        /// Picks pre-planned curves and appends them as "Curve n" items. Unlike the surface add
        /// handlers, it redraws only when the selection succeeds.
        /// </summary>
        private void AddToolPathCurve_Click(object sender, RoutedEventArgs e)
        {
            var win = Window.GetWindow(this);
            win.WindowState = WindowState.Minimized;
            if (ActiveLayup.SelectPrePlannedToolPaths(out Rhino.Collections.RhinoList<Guid> selectedGuids))
            {
                for (int i = 0; i < selectedGuids.Count; i++)
                {
                    ListBoxItem toolCurvesList = new ListBoxItem
                    {
                        Tag = selectedGuids[i],
                        Content = $"Curve {PrePlannedToolPathsList.Items.Count + 1}"
                    };

                    PrePlannedToolPathsList.Items.Add(toolCurvesList);
                }

                PrePlannedToolPathsList.SelectedIndex = PrePlannedToolPathsList.Items.Count - 1;
                RefreshDraw(sender, e);
            }
            win.WindowState = WindowState.Normal;
        }

        /// <summary>
        /// Removes the selected curves from both parallel curve lists at the index of their Guid,
        /// then from the list box in reverse. Exceptions are swallowed.
        /// </summary>
        private void RemoveToolPathCurve_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var selected = PrePlannedToolPathsList.SelectedItems;
                if ((selected == null) || (selected.Count <= 0)) return;

                for (int i = 0; i < selected.Count; i++)
                {
                    if (selected[i] is ListBoxItem listItem)
                    {
                        Guid selectedGuid = (Guid)listItem.Tag;
                        int index = ActiveLayup.PrePlannedToolPathsGuid.FindIndex(g => g == selectedGuid);
                        ActiveLayup.PrePlannedToolPathsGuid.RemoveAt(index);
                        ActiveLayup.PrePlannedToolPaths.RemoveAt(index);
                    }
                }

                for (int i = selected.Count - 1; i >= 0; i--)
                {
                    PrePlannedToolPathsList.Items.Remove(selected[i]);
                }
                RefreshDraw(sender, e);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Flips each selected curve by its Guid's index in the layup. Exceptions are swallowed.
        /// </summary>
        private void FlipToolPathDirection_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var selected = PrePlannedToolPathsList.SelectedItems;
                if ((selected == null) || (selected.Count <= 0)) return;
                for (int i = 0; i < selected.Count; i++)
                {
                    if (selected[i] is ListBoxItem listItem)
                    {
                        Guid selectedGuid = (Guid)listItem.Tag;
                        int index = ActiveLayup.PrePlannedToolPathsGuid.FindIndex(g => g == selectedGuid);
                        ActiveLayup.FlipTangent(index);
                    }
                }
                RefreshDraw(sender, e);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Unlocks each curve in the Rhino document by its Guid, then clears both curve lists and
        /// the list box.
        /// </summary>
        private void ClearToolPathCurves_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < ActiveLayup.PrePlannedToolPathsGuid.Count; i++)
            {
                RhinoDoc.ActiveDoc.Objects.Unlock(ActiveLayup.PrePlannedToolPathsGuid[i], true);
            }
            ActiveLayup.PrePlannedToolPaths.Clear();
            ActiveLayup.PrePlannedToolPathsGuid.Clear();
            PrePlannedToolPathsList.Items.Clear();
            RefreshDraw(sender, e);
        }

        private void FlipAllNormalsBoundaryArea_Click(object sender, RoutedEventArgs e)
        {
            ActiveLayup.FlipAllSurfaceNormals(1); // 1 is boundary surface
            RefreshDraw(sender, e);
        }

        private void FlipAllNormalsLayupArea_Click(object sender, RoutedEventArgs e)
        {
            ActiveLayup.FlipAllSurfaceNormals(0); // 0 is layup surface
            RefreshDraw(sender, e);
        }

        /// <summary>
        /// Swaps the selected curve with the one above it in the curve list, the Guid list and the
        /// list box, in step. Nothing happens with no selection or at the top. The list box gets
        /// fresh copies, because a ListBoxItem still in Items cannot be inserted twice. With A,B,C
        /// and C selected, the steps give A,B,B' then A,B' then A,C',B', and index 1 is selected.
        /// Labels move with their items, so "Curve n" text no longer follows the order.
        /// </summary>
        private void ToolPathMoveUpButton_Click(object sender, RoutedEventArgs e)
        {
            ListBoxItem listItem = (ListBoxItem)PrePlannedToolPathsList.SelectedItem;
            if (listItem == null) return;

            Guid selectedGuid = (Guid)listItem.Tag;
            int index = ActiveLayup.PrePlannedToolPathsGuid.FindIndex(g => g == selectedGuid);

            if (index == 0) return;

            // move up data model 
            Curve tempCurve = ActiveLayup.PrePlannedToolPaths[index];
            ActiveLayup.PrePlannedToolPaths[index] = ActiveLayup.PrePlannedToolPaths[index - 1];
            ActiveLayup.PrePlannedToolPaths[index - 1] = tempCurve;

            // move up guids
            Guid tempGuid = ActiveLayup.PrePlannedToolPathsGuid[index];
            ActiveLayup.PrePlannedToolPathsGuid[index] = ActiveLayup.PrePlannedToolPathsGuid[index - 1];
            ActiveLayup.PrePlannedToolPathsGuid[index - 1] = tempGuid;

            // move up list view data
            ListBoxItem listPrevious = (ListBoxItem)PrePlannedToolPathsList.Items[index - 1];
            ListBoxItem listPreviousCopy = new ListBoxItem()
            {
                Content = listPrevious.Content,
                Tag = listPrevious.Tag
            };

            ListBoxItem selectedCopy = new ListBoxItem()
            {
                Content = listItem.Content,
                Tag = listItem.Tag
            };

            PrePlannedToolPathsList.Items.RemoveAt(index);
            PrePlannedToolPathsList.Items.Insert(index, listPreviousCopy);
            PrePlannedToolPathsList.Items.RemoveAt(index - 1);
            PrePlannedToolPathsList.Items.Insert(index - 1, selectedCopy);

            PrePlannedToolPathsList.SelectedIndex = index - 1;

            RefreshDraw(sender, e);


        }

        /// <summary>
        /// Mirror of the move up handler. The bottom check uses the list box count, so the list box
        /// and the Guid list must be the same length.
        /// </summary>
        private void ToolPathMoveDownButton_Click(object sender, RoutedEventArgs e)
        {
            ListBoxItem listItem = (ListBoxItem)PrePlannedToolPathsList.SelectedItem;
            if (listItem == null) return;

            Guid selectedGuid = (Guid)listItem.Tag;
            int index = ActiveLayup.PrePlannedToolPathsGuid.FindIndex(g => g == selectedGuid);

            if (index == PrePlannedToolPathsList.Items.Count - 1) return;

            // move down data model 
            Curve tempCurve = ActiveLayup.PrePlannedToolPaths[index];
            ActiveLayup.PrePlannedToolPaths[index] = ActiveLayup.PrePlannedToolPaths[index + 1];
            ActiveLayup.PrePlannedToolPaths[index + 1] = tempCurve;

            // move down guids
            Guid tempGuid = ActiveLayup.PrePlannedToolPathsGuid[index];
            ActiveLayup.PrePlannedToolPathsGuid[index] = ActiveLayup.PrePlannedToolPathsGuid[index + 1];
            ActiveLayup.PrePlannedToolPathsGuid[index + 1] = tempGuid;

            // move down list view data
            ListBoxItem listPrevious = (ListBoxItem)PrePlannedToolPathsList.Items[index + 1];
            ListBoxItem listPreviousCopy = new ListBoxItem()
            {
                Content = listPrevious.Content,
                Tag = listPrevious.Tag
            };

            ListBoxItem selectedCopy = new ListBoxItem()
            {
                Content = listItem.Content,
                Tag = listItem.Tag
            };

            PrePlannedToolPathsList.Items.RemoveAt(index);
            PrePlannedToolPathsList.Items.Insert(index, listPreviousCopy);
            PrePlannedToolPathsList.Items.RemoveAt(index + 1);
            PrePlannedToolPathsList.Items.Insert(index + 1, selectedCopy);

            PrePlannedToolPathsList.SelectedIndex = index + 1;

            RefreshDraw(sender, e);
        }
        #endregion


        #region Tools Tilt Angle

        /// <summary>
        /// The slider value itself goes through bindings; this only redraws so the views show it.
        /// </summary>
        private void ApproachHeightSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            AddPath.RedrawViews();
        }

        /// <summary>
        /// Opens the ply options window at tab 2 for the selected rows.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            OpenEditPlyWindow(2);
        }
        #endregion

        #region Mold Tab
        /// <summary>
        /// Runs Rhino's _Import command on the active document with this window minimized, then
        /// restores it.
        /// </summary>
        private void ImportMoldButton_Click(object sender, RoutedEventArgs e)
        {
            var win = Window.GetWindow(this);
            win.WindowState = WindowState.Minimized;
            RhinoApplication.ExecuteCommand(RhinoDoc.ActiveDoc, "_Import");
            win.WindowState = WindowState.Normal;
        }

        /// <summary>
        /// Runs Rhino's _Explode command the same way.
        /// </summary>
        private void ExplodeMoldButton_Click(object sender, RoutedEventArgs e)
        {
            var win = Window.GetWindow(this);
            win.WindowState = WindowState.Minimized;
            RhinoApplication.ExecuteCommand(RhinoDoc.ActiveDoc, "_Explode");
            win.WindowState = WindowState.Normal;
        }

        /// <summary>
        /// Adds the picked mold objects to the list, labeled with the names that SelectMoldObjects
        /// returns rather than the "Mold Obj. n" labels used on load. Exceptions are shown as
        /// messages.
        /// </summary>
        private void AddMoldSurface_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var win = Window.GetWindow(this);
                win.WindowState = WindowState.Minimized;
                if (ActiveLayup.LayupMold.SelectMoldObjects(out Rhino.Collections.RhinoList<Guid> selectedGuid, out Rhino.Collections.RhinoList<string> selectedName))
                {
                    for (int i = 0; i < selectedGuid.Count; i++)
                    {
                        ListBoxItem item = new ListBoxItem
                        {
                            Content = selectedName[i],
                            Tag = selectedGuid[i]
                        };

                        MoldSurfaceList.Items.Add(item);
                    }
                }
                win.WindowState = WindowState.Normal;
                AddPath.RedrawViews();
            }
            catch (Exception exception)
            {
                AddPath.ShowMessage(exception.ToString(), "Runtime Error Occured");
            }
        }



        /// <summary>
        /// Removes each selected mold object by its Guid Tag, skipping items without one, then
        /// removes the items in reverse so SelectedItems stays valid.
        /// </summary>
        private void RemoveMoldSurface_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var selected = MoldSurfaceList.SelectedItems;
                if ((selected == null) || (selected.Count <= 0)) return;

                for (int i = 0; i < selected.Count; i++)
                {
                    if (selected[i] is ListBoxItem listItem)
                    {
                        if (listItem.Tag is Guid selectedGuid)
                        {
                            ActiveLayup.LayupMold.RemoveMoldObject(selectedGuid);
                        }
                    }
                }

                for (int i = selected.Count - 1; i >= 0; i--)
                {
                    MoldSurfaceList.Items.Remove(selected[i]);
                }
                AddPath.RedrawViews();
            }
            catch (Exception exception)
            {
                AddPath.ShowMessage(exception.ToString(), "Runtime Error Occured");
            }

        }

        /// <summary>
        /// The list box is cleared only when ClearMoldObjects reports success. The views are
        /// redrawn either way.
        /// </summary>
        private void ClearMoldSurace_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ActiveLayup.LayupMold.ClearMoldObjects())
                {
                    MoldSurfaceList.Items.Clear();
                }
                AddPath.RedrawViews();
            }
            catch (Exception exception)
            {
                AddPath.ShowMessage(exception.ToString(), "Runtime Error Occured");
            }
        }

        /// <summary>
        /// Passes true to HideShow for each selected mold item with a Guid Tag. The unhide handler
        /// passes false.
        /// </summary>
        private void HideMoldGeometriesButton_Click(object sender, RoutedEventArgs e)
        {
            var selected = MoldSurfaceList.SelectedItems;
            if ((selected == null) || (selected.Count <= 0)) return;

            for (int i = 0; i < selected.Count; i++)
            {
                if (selected[i] is ListBoxItem listItem)
                {
                    if (listItem.Tag is Guid selectedGuid)
                    {
                        ActiveLayup.LayupMold.HideShow(selectedGuid, true);
                    }
                }
            }

            AddPath.RedrawViews();
        }

        private void UnhideMoldGeometriesButton_Click(object sender, RoutedEventArgs e)
        {
            var selected = MoldSurfaceList.SelectedItems;
            if ((selected == null) || (selected.Count <= 0)) return;

            for (int i = 0; i < selected.Count; i++)
            {
                if (selected[i] is ListBoxItem listItem)
                {
                    if (listItem.Tag is Guid selectedGuid)
                    {
                        ActiveLayup.LayupMold.HideShow(selectedGuid, false);
                    }
                }
            }
            AddPath.RedrawViews();
        }

        /// <summary>
        /// Locking and unlocking use LockUnlock with true and false in the same per-item way.
        /// </summary>
        private void LockMoldGeometriesButton_Click(object sender, RoutedEventArgs e)
        {
            var selected = MoldSurfaceList.SelectedItems;
            if ((selected == null) || (selected.Count <= 0)) return;

            for (int i = 0; i < selected.Count; i++)
            {
                if (selected[i] is ListBoxItem listItem)
                {
                    if (listItem.Tag is Guid selectedGuid)
                    {
                        ActiveLayup.LayupMold.LockUnlock(selectedGuid, true);
                    }
                }
            }
            AddPath.RedrawViews();
        }

        private void UnlockMoldGeometriesButton_Click(object sender, RoutedEventArgs e)
        {
            var selected = MoldSurfaceList.SelectedItems;
            if ((selected == null) || (selected.Count <= 0)) return;

            for (int i = 0; i < selected.Count; i++)
            {
                if (selected[i] is ListBoxItem listItem)
                {
                    if (listItem.Tag is Guid selectedGuid)
                    {
                        ActiveLayup.LayupMold.LockUnlock(selectedGuid, false);
                    }
                }
            }
            AddPath.RedrawViews();
        }

        /// <summary>
        /// Unlocks and shows every mold object, then picks the origin, the +X direction and the +Y
        /// direction of the mold reference with the window minimized. After a successful pick the
        /// reference check box is turned on. If the pick fails, the check box is left unchanged.
        /// </summary>
        private void MouldPointButton_Click(object sender, RoutedEventArgs e)
        {
            ActiveLayup.LayupMold.LockUnlockAll(false);
            ActiveLayup.LayupMold.HideShowAll(false);

            string message = "Pick the origin point for mold reference, Press ESC to cancel";
            string double1DirectionPickMessage = "Define +X direction for mold reference, Press ESC to cancel";
            string double2ndDirectionPickMessage = "Define Y+ direction for mold reference, Press ESC to cancel";
            var win = Window.GetWindow(this);
            win.WindowState = WindowState.Minimized;
            var success = ActiveLayup.LayupMold.SelectMoldReferencePlane(message, double1DirectionPickMessage, double2ndDirectionPickMessage);
            win.WindowState = WindowState.Normal;
            ShowMoldReferenceCheckBox.IsChecked = success ? true : ShowMoldReferenceCheckBox.IsChecked;
            AddPath.RedrawViews();
        }

        /// <summary>
        /// The null guard covers Checked or Unchecked events raised while the XAML loads, before
        /// the field is assigned. Otherwise the check box state is copied to the mold, with null
        /// counted as false.
        /// </summary>
        private void ShowMoldReferenceCheckBoxCheckedUnchecked(object sender, RoutedEventArgs e)
        {
            if (ShowMoldReferenceCheckBox == null) return;

            ActiveLayup.LayupMold.ShowMoldReference = ShowMoldReferenceCheckBox.IsChecked.GetValueOrDefault();
            AddPath.RedrawViews();
        }

        /// <summary>
        /// Moves the mold only when all six boxes parse. If any fails, nothing is stored and no
        /// message is shown. The parsed pose is stored on the mold and applied relative to the
        /// plane picked in MouldReference.
        /// </summary>
        private void PositionMouldButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool x = double.TryParse(MouldX.Text, out double x1);
                bool y = double.TryParse(MouldY.Text, out double y1);
                bool z = double.TryParse(MouldZ.Text, out double z1);
                bool rz = double.TryParse(MouldRz.Text, out double rz1);
                bool ry = double.TryParse(MouldRy.Text, out double ry1);
                bool rx = double.TryParse(MouldRx.Text, out double rx1);
                if (!(x && y && z && rz && ry && rx)) return;
                ActiveLayup.LayupMold.MoldX = (x1);
                ActiveLayup.LayupMold.MoldY = (y1);
                ActiveLayup.LayupMold.MoldZ = (z1);
                ActiveLayup.LayupMold.MoldRx = (rx1);
                ActiveLayup.LayupMold.MoldRy = (ry1);
                ActiveLayup.LayupMold.MoldRz = (rz1);
                Rhino.Geometry.Plane refrencePlane;
                // Index 0 uses the base plane, 1 the robot root, 2 the world axis plane and 3 the
                // custom positioning plane. Any other index, including -1 with no selection, falls
                // back to WorldXY.
                switch (MouldReference.SelectedIndex)
                {
                    case 0:
                        refrencePlane = AddPath.Instance.WorkSpace.Base.CPlane.Plane;
                        break;
                    case 1:
                        refrencePlane = AddPath.Instance.WorkSpace.Robot.RobotRoot;
                        break;
                    case 2:
                        refrencePlane = AddPath.Instance.WorkSpace.WorldAxis.CPlane.Plane;
                        break;
                    case 3:
                        refrencePlane = AddPath.Instance.WorkSpace.CustomPositioningReferencePlane;
                        break;
                    default:
                        refrencePlane = Rhino.Geometry.Plane.WorldXY;
                        break;
                }
                Rhino.Geometry.Plane moldReferencePlane = refrencePlane;
                ActiveLayup.LayupMold.PositionMold(x1, y1, z1, rx1, ry1, rz1, moldReferencePlane);
                AddPath.RedrawViews();
            }
            catch (Exception exception)
            {
                AddPath.ShowMessage(exception.ToString(), "Runtime Error Occured");
            }
        }
        #endregion


        #region Mold Vis & Lock
        /// <summary>
        /// The four handlers in this region apply hide, show, lock or unlock to every mold object
        /// at once and redraw.
        /// </summary>
        private void HideAllMoldGeometries_Click(object sender, RoutedEventArgs e)
        {
            ActiveLayup.LayupMold.HideShowAll(true);
            AddPath.RedrawViews();
        }

        private void UnhideAllMoldGeometries_Click(object sender, RoutedEventArgs e)
        {
            ActiveLayup.LayupMold.HideShowAll(false);
            AddPath.RedrawViews();
        }

        private void LockAllMoldGeometries_Click(object sender, RoutedEventArgs e)
        {
            ActiveLayup.LayupMold.LockUnlockAll(true);
            AddPath.RedrawViews();
        }

        private void UnlockAllMoldGeometries_Click(object sender, RoutedEventArgs e)
        {
            ActiveLayup.LayupMold.LockUnlockAll(false);
            AddPath.RedrawViews();
        }

        private void ListBox_LostFocus(object sender, RoutedEventArgs e)
        {
            AddPath.RedrawViews(); // remove highlight from layup surfaces if focused out then ey are being drawn highlighted even about focus lost
        }
        #endregion

        #region Misc

        /// <summary>
        /// Return pressed while any of the six mold pose boxes has focus applies the pose, just
        /// like the position button.
        /// </summary>
        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (MouldX.IsFocused || MouldY.IsFocused || MouldZ.IsFocused || MouldRx.IsFocused || MouldRy.IsFocused || MouldRz.IsFocused)
            {
                if (Keyboard.IsKeyDown(Key.Return) || Keyboard.IsKeyDown(Key.Return))
                {
                    PositionMouldButton_Click(sender, e);
                }
            }
        }

        /// <summary>
        /// Selects all text when a TextBox raised the focus event, so typing replaces the value.
        /// Any other source is ignored.
        /// </summary>
        private void AxisTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!(e.Source is TextBox textBox)) return;
                textBox.SelectAll();
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region Axis Clicks
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            AddPath.RedrawViews();
        }

        /// <summary>
        /// Tells the three flip buttons apart by reference and calls FlipZeroDirection with axis
        /// index 0, 1 or 2 for FlipZeroX, FlipZeroY and FlipZeroZ. Any other button only redraws.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            if (!(e.Source is Button hit)) return;
            if (hit == FlipZeroX)
            {
                ActiveLayup.FlipZeroDirection(0, 1);
            }
            if (hit == FlipZeroY)
            {
                ActiveLayup.FlipZeroDirection(1, 1);
            }
            if (hit == FlipZeroZ)
            {
                ActiveLayup.FlipZeroDirection(2, 1);
            }
            AddPath.RedrawViews();
        }

        /// <summary>
        /// Both overloads forward to the RoutedEventArgs version. MouseEventArgs and
        /// KeyboardFocusChangedEventArgs derive from RoutedEventArgs, so the cast always succeeds.
        /// </summary>
        private void AxisTextBox_GotFocus(object sender, MouseEventArgs e)
        {
            AxisTextBox_GotFocus(sender, (RoutedEventArgs)e);
        }

        private void AxisTextBox_GotFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            AxisTextBox_GotFocus(sender, (RoutedEventArgs)e);
        }
        #endregion


        #region Heater Stuff

        /// <summary>
        /// Rewrites all four switch-on flags from the radio button that raised the event: that one
        /// becomes true and the rest false. A radio button outside this group leaves all four
        /// false.
        /// </summary>
        private void HeaterOnBeforeApproach_Checked(object sender, RoutedEventArgs e)
        {
            if (!(e.Source is RadioButton hit)) return;
            ActiveLayup.HeaterOnBeforeApproach = hit == HeaterOnBeforeApproach;
            ActiveLayup.HeaterOnAfterRunway = hit == HeaterOnAfterRunway;
            ActiveLayup.HeaterOnAfterApproach = hit == HeaterOnAfterApproach;
            ActiveLayup.HeaterOnNever = hit == HeaterOnNever;
        }

        /// <summary>
        /// The same one-true rule applies to the four switch-off flags.
        /// </summary>
        private void HeaterOffAfterCutting_Checked(object sender, RoutedEventArgs e)
        {
            if (!(e.Source is RadioButton hit)) return;
            ActiveLayup.HeaterOffBeforeOvertravel  = hit == HeaterOffBeforeOvertravel;
            ActiveLayup.HeaterOffAfterOvertravel = hit == HeaterOffAfterOvertravel;
            ActiveLayup.HeaterOffAfterCutting = hit == HeaterOffAfterCutting;
            ActiveLayup.HeaterOffNever = hit == HeaterOffNever;
        }
        #endregion
    }
}
