/*
 * Edits one Layer's ply settings in a WPF panel, keeping local copies of the values that need a
 * replan and bolding each label whose copy differs from the layer's. The constructor copies those
 * values, points most other controls at the layer as their DataContext, turns on a display conduit
 * and sets up the pass and frame steppers. Apply writes the copies back, replans on a background
 * thread, then updates the layup tree on the UI thread. Closing asks before unapplied edits are
 * dropped. The steppers share activePassNum, a zero-based PassList index, while RobotPassNumber
 * shows one-based pass numbers.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Rhino.UI;
using Rhino.Geometry;

using System.Threading;
using System.ComponentModel;

namespace TalveLix
{
    /// <summary>
    /// Interaction logic for MorePlyOptions.xaml
    /// </summary>
    public partial class MorePlyOptions : UserControl
    {
        /// <summary>
        /// The setter stores the value, then bolds the label if it differs from the layer's value
        /// at two decimals. For example, 45.004 against 45.0 gives 45.00 on both sides and stays
        /// normal, but 45.006 rounds to 45.01 and turns bold. Because it reads ParentLayer and a
        /// named text element, it only works after ParentLayer is set and InitializeComponent has
        /// run. The other value setters follow the same pattern.
        /// </summary>
        public double LayerOrientation
        {
            get { return layerOrientation; }
            set
            {
                layerOrientation = value;
                LayerOrientationText.FontWeight = Math.Round(layerOrientation, 2) != Math.Round(ParentLayer.LayerOrientation, 2) ? System.Windows.FontWeights.Bold : System.Windows.FontWeights.Normal;
            }
        }

        public double ManufacturingExcess
        {
            get { return manufacturingExcess; }
            set
            {
                manufacturingExcess = value;
                PlyMfgExcessText.FontWeight = Math.Round(manufacturingExcess, 2) != Math.Round(ParentLayer.ManufacturingExcess, 2) ? System.Windows.FontWeights.Bold : System.Windows.FontWeights.Normal;
            }
        }

        public double OvertravelLength
        {
            get { return overtravelLength; }
            set
            {
                overtravelLength = value;
                PlyOvertravelText.FontWeight = Math.Round(overtravelLength, 2) != Math.Round(ParentLayer.OvertravelLength, 2) ? System.Windows.FontWeights.Bold : System.Windows.FontWeights.Normal;
            }
        }

        public double SawToothLevel
        {
            get { return sawToothLevel; }
            set
            {
                sawToothLevel = value;
                // This setter rounds to a whole number with the default Math.Round, which rounds
                // halves to even, so 2.5 becomes 2. It compares the result to the layer's level as
                // is, with no decimal rounding on that side.
                SawToothTextBlock.FontWeight = Math.Round(sawToothLevel) != ParentLayer.SawToothLevel ? System.Windows.FontWeights.Bold : System.Windows.FontWeights.Normal;
            }
        }

        public double ToolTilt
        {
            get { return toolTilt; }
            set
            {
                toolTilt = value;
                PlyToolTiltText.FontWeight = Math.Round(toolTilt, 2) != Math.Round(ParentLayer.ToolTilt, 2) ? System.Windows.FontWeights.Bold : System.Windows.FontWeights.Normal;
            }
        }

        public double StaggeringValue
        {
            get { return staggeringValue; }
            set
            {
                staggeringValue = value;
                PlyStaggeringText.FontWeight = Math.Round(staggeringValue, 2) != Math.Round(ParentLayer.StaggeringValue, 2) ? System.Windows.FontWeights.Bold : System.Windows.FontWeights.Normal;
            }
        }

        public double ApproachHeight
        {
            get { return approachHeight; }
            set
            {
                approachHeight = value;
                PlyApproachHeightText.FontWeight = Math.Round(approachHeight, 2) != Math.Round(ParentLayer.ApproachHeight, 2) ? System.Windows.FontWeights.Bold : System.Windows.FontWeights.Normal;
            }
        }

        public double ApproachAngle
        {
            get { return approachAngle; }
            set
            {
                approachAngle = value;
                PlyApproachAngleText.FontWeight = Math.Round(approachAngle, 2) != Math.Round(ParentLayer.ApproachAngle, 2) ? System.Windows.FontWeights.Bold : System.Windows.FontWeights.Normal;
            }
        }

        public double RetractHeight
        {
            get { return retractHeight; }
            set
            {
                retractHeight = value;
                PlyRetractHeightText.FontWeight = Math.Round(retractHeight, 2) != Math.Round(ParentLayer.RetractHeight, 2) ? System.Windows.FontWeights.Bold : System.Windows.FontWeights.Normal;
            }
        }

        public double RetractAngle
        {
            get { return retractAngle; }
            set
            {
                retractAngle = value;
                PlyRetractAngleText.FontWeight = Math.Round(retractAngle, 2) != Math.Round(ParentLayer.RetractAngle, 2) ? System.Windows.FontWeights.Bold : System.Windows.FontWeights.Normal;
            }
        }

        public double Gaps
        {
            get { return gaps; }
            set
            {
                gaps = value;
                PlyGapsText.FontWeight = Math.Round(gaps, 2) != Math.Round(ParentLayer.Gaps, 2) ? System.Windows.FontWeights.Bold : System.Windows.FontWeights.Normal;
            }
        }

        /// <summary>
        /// Every value setter reads this, so it has to be set before any of them are assigned.
        /// </summary>
        public Layer ParentLayer
        {
            get { return parentLayer; }
            set { parentLayer = value; }
        }

        private void Redraw()
        {
            AddPath.RedrawViews();
        }
        
        /// <summary>
        /// These are the edited, not yet applied values. Apply writes back only the first seven in
        /// CheckIfReplanNeeded's list. The approach and retract copies are filled in the
        /// constructor but never written back, because their sliders have ParentLayer as
        /// DataContext.
        /// </summary>
        double layerOrientation, manufacturingExcess, gaps, overtravelLength, sawToothLevel, toolTilt, staggeringValue, approachHeight, approachAngle, retractHeight, retractAngle;
        
        Layer parentLayer;
        Window parentWindow;
        /// <summary>
        /// The conduit is created with this control and is turned off while planning runs and while
        /// the window closes.
        /// </summary>
        readonly EditPlyDisplayConduit plyDisplay;
        /// <summary>
        /// RobotPassNumber_ValueChanged sets this to the shown pass number minus one, and frame
        /// lookups use it to index PassList.
        /// </summary>
        public int activePassNum;

        /// <summary>
        /// ParentLayer is assigned before InitializeComponent, and the value setters run after it,
        /// because each setter needs both the layer and the named label.
        /// </summary>
        public MorePlyOptions(Layer l, Window parent, int tabNo)
        {
            parentWindow = parent;
            ParentLayer = l; 
            InitializeComponent();
            DataContext = this;

            RefernceCurveGenerationComboBox.DataContext = ParentLayer;
            // The reference-curve tab is disabled for pre-planned layups and for flat layups.
            if (ParentLayer.ParentLayup.PlannerMode == (int)EnumClass.PlannerMode.PrePlanned || ParentLayer.ParentLayup.IsFlat)
                ReferenceCurveTab.IsEnabled = false;

            PlannerParametersTab.DataContext = ParentLayer;

            LayerOrientation = ParentLayer.LayerOrientation;
            Gaps = ParentLayer.Gaps;
            ManufacturingExcess = ParentLayer.ManufacturingExcess;
            OvertravelLength = ParentLayer.OvertravelLength;
            SawToothLevel = ParentLayer.SawToothLevel;
            ToolTilt = ParentLayer.ToolTilt;
            StaggeringValue = ParentLayer.StaggeringValue;
            ApproachHeight = ParentLayer.ApproachHeight;
            ApproachAngle = ParentLayer.ApproachAngle;
            RetractHeight = ParentLayer.RetractHeight;
            RetractAngle = ParentLayer.RetractAngle;

            // Frame distance can only be edited when the layup is not flat.
            FrameDistanceSlider.IsEnabled = FrameDistanceTextBox.IsEnabled = !parentLayer.ParentLayup.IsFlat;
            FrameDistanceSlider.Value = ParentLayer.FrameDistance;
            CurvatureTolerence.Value = ParentLayer.MaxAllowedCurvatureChange;

            // The ply preview is shown as soon as the panel is built.
            plyDisplay = new EditPlyDisplayConduit(this) { Enabled = true };

            PlyApproachHeightSlider.DataContext = PlyApproachAngleSlider.DataContext = PlyRetractHeightSlider.DataContext = PlyRetractAngleSlider.DataContext =
                ReturnStrategyComboBox.DataContext = FrameDistanceSlider.DataContext = FramePlanningStrategy.DataContext = CurvatureTolerence.DataContext = ApplyButton.DataContext =
                UseCustomHomeCheckBox.DataContext = ParentLayer;

            // For an invalid layer the frames tab is disabled and the constructor returns here.
            // The pass and frame setup and the TabControl.SelectedIndex = tabNo step below are
            // skipped.
            if (!ParentLayer.IsValid)
            {
                AdjustFramesTab.IsEnabled = false;
                return;
            }

            // With passes, the pass stepper runs from 1 to PassList.Count. With no passes, it
            // stays at 0 with both bounds at 0.
            RobotPassNumber.Maximum = ParentLayer.PassList.Count > 0 ? ParentLayer.PassList.Count : 0;
            RobotPassNumber.Value = activePassNum = ParentLayer.PassList.Count > 0 ? 1 : 0;
            RobotPassNumber.Minimum = ParentLayer.PassList.Count > 0 ? 1 : 0;

            // This turns the shown one-based pass into an index. It is -1 when there are no
            // passes, which sends control to the else branch.
            var a = (int) RobotPassNumber.Value - 1;
            if (a >= 0)
            {
                // The frame maximum is the last frame index, so a pass with 4 frames gives 3. An
                // empty frame list gives -1, so the binding below is guarded.
                RobotFrameNumber.Maximum = ParentLayer.PassList.ElementAt(a).RobotFramesList.Count - 1;

                if (ParentLayer.PassList.ElementAt(a).RobotFramesList.Count > 0)
                {
                    // The rotation controls bind to the frame at the stepper's current value,
                    // before the frame number is reset to 0 below.
                    FrameRotationX.DataContext = FrameRotationY.DataContext = FrameRotationZ.DataContext = ParentLayer.PassList.ElementAt(a).RobotFramesList[(int) RobotFrameNumber.Value];
                }
            }
            else RobotFrameNumber.Maximum = 0;

            RobotFrameNumber.Value = 0;
            TabControl.SelectedIndex = tabNo;
        }

        /// <summary>
        /// The handler turns the preview off, and if edits differ from the layer it minimizes the
        /// window and asks. Answering No cancels the close and restores the window and preview. The
        /// steps after the prompt, up to removing the window from OpenWindows, run whether or not
        /// the close was cancelled.
        /// </summary>
        public void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                var window = Window.GetWindow(this);
                plyDisplay.Enabled = false;
                if (CheckIfReplanNeeded())
                {
                    window.IsEnabled = false;
                    window.WindowState = WindowState.Minimized;
                    if (AddPath.ShowMessage("Modified parameters will be discarded if ply is not replanned. Would you like to exit without replanning?",
                            "Ply replan needed", ShowMessageButton.YesNo, ShowMessageIcon.Question) == ShowMessageResult.No)
                    {
                        // This chained assignment sets e.Cancel, plyDisplay.Enabled and
                        // window.IsEnabled all to true.
                        e.Cancel = plyDisplay.Enabled = window.IsEnabled = true;
                        window.WindowState = WindowState.Normal;
                    }
                }

                window.IsEnabled = true;
                AddPath.RedrawViews();

                // The parent window's Content is cast to AddEditLayup, and its sequence grid is
                // refreshed so an applied orientation shows there.
                if (parentWindow != null && parentWindow.IsLoaded)
                {
                    ((AddEditLayup)parentWindow.Content).LayupSequenceDataGrid.Items.Refresh();
                    parentWindow.WindowState = WindowState.Normal;
                }

                AddPath.Instance.OpenWindows.Remove(window);
            }
            catch (Exception ex)
            {
                // Any failure clears PlanningOn, shows the exception text, restores the parent
                // window and drops this window from OpenWindows.
                AddPath.Instance.AddPathViewModel.PlanningOn = false;
                AddPath.ShowMessage(ex.ToString(), "MorePlyOptions_Closing()");
                if (parentWindow != null)
                    parentWindow.WindowState = WindowState.Normal;
                AddPath.Instance.OpenWindows.Remove(Window.GetWindow(this));
                AddPath.Instance.AddPathViewModel.PlanningOn = false;
            }
        }

        /// <summary>
        /// Checks if any of the edited ply values that are applied by replanning differs from the parent layer's
        /// </summary>
        /// <returns></returns>
        private bool CheckIfReplanNeeded()
        {
            // These are the same rounding rules the setters use, so the result is true exactly
            // when at least one of these seven labels is bold.
            return Math.Round(LayerOrientation, 2) != Math.Round(ParentLayer.LayerOrientation, 2)
                   || Math.Round(Gaps, 2) != Math.Round(ParentLayer.Gaps, 2)
                   || Math.Round(ManufacturingExcess, 2) != Math.Round(ParentLayer.ManufacturingExcess, 2)
                   || Math.Round(OvertravelLength, 2) != Math.Round(ParentLayer.OvertravelLength, 2)
                   || Math.Round(SawToothLevel) != ParentLayer.SawToothLevel
                   || Math.Round(ToolTilt, 2) != Math.Round(ParentLayer.ToolTilt, 2)
                   || Math.Round(StaggeringValue, 2) != Math.Round(ParentLayer.StaggeringValue, 2);
        }

        /// <summary>
        /// Changing the return strategy resets the frame stepper to 0 and recomputes its maximum.
        /// The maximum is only recomputed when activePassNum is a valid PassList index.
        /// </summary>
        private void ReturnStrategyComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!ParentLayer.IsValid)
                return;

            RobotFrameNumber.Value = 0;
            if (activePassNum <= (ParentLayer.PassList.Count - 1))
                RobotFrameNumber.Maximum = ParentLayer.PassList.ElementAt(activePassNum).RobotFramesList.Count - 1;
            AddPath.RedrawViews();
        }

        /// <summary>
        /// The handler copies the edits to the layer, replans on a worker thread, then updates the
        /// layup tree.
        /// </summary>
        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            ParentLayer.LayerOrientation = LayerOrientation;
            // LayupSequence is indexed in step with LayerList, so the layer's position is found by
            // LayerNumber and its orientation entry is overwritten there.
            var layerIndex = ParentLayer.ParentLayup.LayerList.FindIndex((l => l.LayerNumber == ParentLayer.LayerNumber));
            ParentLayer.ParentLayup.LayupSequence[layerIndex] = ParentLayer.LayerOrientation;

            ParentLayer.Gaps = Gaps;
            ParentLayer.ManufacturingExcess = ManufacturingExcess;
            ParentLayer.OvertravelLength = OvertravelLength;
            // The cast truncates, so a level of 2.6 is stored as 2.
            ParentLayer.SawToothLevel = (int)SawToothLevel;
            ParentLayer.ToolTilt = ToolTilt;
            ParentLayer.StaggeringValue = StaggeringValue;

            // Reading the values back from the layer turns every label normal and shows the
            // truncated saw-tooth level.
            LayerOrientation = ParentLayer.LayerOrientation;
            Gaps = ParentLayer.Gaps;
            ManufacturingExcess = ParentLayer.ManufacturingExcess;
            OvertravelLength = ParentLayer.OvertravelLength;
            SawToothLevel = ParentLayer.SawToothLevel;
            ToolTilt = ParentLayer.ToolTilt;
            StaggeringValue = ParentLayer.StaggeringValue;

            // If planning is already running and analysis is not, the handler returns. The values
            // above are already on the layer, but no replan is started.
            if (AddPath.Instance.AddPathViewModel.PlanningOn && !AddPath.Instance.AddPathViewModel.AnalysisOn)
                return;

            // PlanningOn is set before the thread starts and is cleared at the end of the thread
            // body or in its catch block.
            AddPath.Instance.AddPathViewModel.PlanningOn = true;
            AddPath.Instance.AddPathViewModel.PlanningThread = new Thread(() =>
            {
                try
                {
                    plyDisplay.Enabled = false;
                    // IsEnabled belongs to the UI thread, so the whole control is disabled through
                    // the dispatcher while planning runs.
                    ApplyButton.Dispatcher.Invoke((() => IsEnabled = false));
                    // Planning errors are shown, but the code still goes on to build display
                    // geometry and update the tree.
                    var result = ParentLayer.PlanLayer();
                    if (result != EnumClass.PlanningErrors.None)
                        EnumClass.DisplayPlanningErrors(result , ParentLayer.ParentLayup.LayupNumber);

                    ParentLayer.PassList.ForEach(p => p.GenerateDisplayGeometries());

                    // This runs synchronously on the UI thread. A missing layup node gets a new
                    // layup node, and a missing layer node gets a new layer child; both cases
                    // return early and skip the preview, redraw and time recalculation. Otherwise
                    // the layer node is replaced at the same index by a fresh LayupItem.
                    ApplyButton.Dispatcher.Invoke(new Action(() =>
                    {
                        var ln = ParentLayer.LayerNumber;
                        var lup = ParentLayer.ParentLayup.LayupNumber;

                        var layupTreeItem = AddPath.Instance.AddPathViewModel.Items.FirstOrDefault((i => i.LayupNumber == lup));
                        if (layupTreeItem == null)
                        {
                            var newLayup = new LayupItem(LayupItemType.Layup, lup, -1, -1, ParentLayer.ParentLayup.Visualization.IsExpanded, ParentLayer.ParentLayup.Visualization.IsChecked);
                            AddPath.Instance.AddPathViewModel.Items.Add(newLayup);
                            IsEnabled = true;
                            return;
                        }
                        var newLayer = new LayupItem(LayupItemType.Layer, lup, ln, -1, ParentLayer.Visualization.IsExpanded, ParentLayer.Visualization.IsChecked);

                        var layupTreeItemIndex = AddPath.Instance.AddPathViewModel.Items.IndexOf(layupTreeItem);
                        var layerTreeItem = AddPath.Instance.AddPathViewModel.Items[layupTreeItemIndex].Children.FirstOrDefault(i => i.LayerNumber == ln);
                        if (layerTreeItem == null)
                        {
                            AddPath.Instance.AddPathViewModel.Items[layupTreeItemIndex].Children.Add(newLayer);
                            IsEnabled = true;
                            return;
                        }
                        var layerTreeItemIndex = AddPath.Instance.AddPathViewModel.Items[layupTreeItemIndex].Children.IndexOf(layerTreeItem);

                        if(IsLoaded)
                            plyDisplay.Enabled = true;

                        Redraw();
                        IsEnabled = true;

                        AddPath.Instance.AddPathViewModel.Items[layupTreeItemIndex].Children.RemoveAt(layerTreeItemIndex);
                        AddPath.Instance.AddPathViewModel.Items[layupTreeItemIndex].Children.Insert(layerTreeItemIndex, newLayer);
                        ParentLayer.ParentLayup.RecalculateEstimatedLayupTime();
                    }));
                    // Dispatcher.Invoke has already returned, so the tree update is finished
                    // before the flag is cleared.
                    AddPath.Instance.AddPathViewModel.PlanningOn = false;
                }
                catch (Exception ex)
                {
                    AddPath.Instance.AddPathViewModel.PlanningOn = false;
                    ApplyButton.Dispatcher.Invoke(new Action(() =>
                    {
                        if (IsLoaded)
                            plyDisplay.Enabled = true;
                        IsEnabled = true;
                        Redraw();
                        // A ThreadAbortException re-enables the control without showing a message;
                        // any other exception is shown.
                        if (ex.GetType() != typeof(ThreadAbortException))
                            AddPath.ShowMessage(ex.ToString(), "MorePlyOptions.ApplyButton_Click()");
                    }));
                }
            });
            AddPath.Instance.AddPathViewModel.PlanningThread.Start();

        }

        /// <summary>
        /// At the last frame of a pass that is not the last, this moves to the next pass instead.
        /// RobotPassNumber_ValueChanged then puts the frame back at 0. For example, frame 5 of
        /// maximum 5 on pass 1 of 3 goes to pass 2, frame 0.
        /// </summary>
        private void CurrentFramePlus_Click(object sender, RoutedEventArgs e)
        {
            if (RobotFrameNumber.Value + 1 > RobotFrameNumber.Maximum && (RobotPassNumber.Value + 1) <= RobotPassNumber.Maximum)
            {
                RobotPassNumber.Value++;
                return;
            }
            RobotFrameNumber.Value++;
        }

        private void PlyApproachHeightSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            AddPath.RedrawViews();
        }

        private void HomeReference_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            GetHomePositionData();
        }

        /// <summary>
        /// Plane.Unset makes GetHomePositionData show N/A in all six fields.
        /// </summary>
        private void UnsetHomePosButton_Click(object sender, RoutedEventArgs e)
        {
            ParentLayer.HomePosition = Plane.Unset;
            GetHomePositionData();
            AddPath.RedrawViews();
        }

        private void UseCustomHomeCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            GetHomePositionData();
            AddPath.RedrawViews();
        }

        private void UseCustomHomeCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            AddPath.RedrawViews();
        }

        /// <summary>
        /// The home plane is shown relative to the chosen reference. Index 0 is the base plane, 1
        /// is the robot root (or world when no robot is loaded), 2 is world, 3 is the custom
        /// positioning plane, and any other index is world. Any exception is swallowed, and the
        /// fields keep their old text.
        /// </summary>
        private void GetHomePositionData()
        {
            try
            {
                if (HomeReference == null || ParentLayer.HomePosition == Plane.Unset || !ParentLayer.HomePosition.IsValid)
                {
                    HomeX.Text = "N/A";
                    HomeY.Text = "N/A";
                    HomeZ.Text = "N/A";
                    HomeC.Text = "N/A";
                    HomeB.Text = "N/A";
                    HomeA.Text = "N/A";
                    return;
                }
                var currentPlane = HomeReference.SelectedIndex == 0 ? AddPath.Instance.WorkSpace.Base.CPlane.Plane :
                    HomeReference.SelectedIndex == 1 ? (AddPath.Instance.WorkSpace.IsRobotLoaded ? AddPath.Instance.WorkSpace.Robot.RobotRoot : AddPath.Instance.WorkSpace.WorldAxis.CPlane.Plane) :
                    HomeReference.SelectedIndex == 2 ? AddPath.Instance.WorkSpace.WorldAxis.CPlane.Plane :
                    HomeReference.SelectedIndex == 3 ? AddPath.Instance.WorkSpace.CustomPositioningReferencePlane : AddPath.Instance.WorkSpace.WorldAxis.CPlane.Plane;
                // The rotation array is shown in reverse field order: rot[0] goes to C, rot[1] to
                // B and rot[2] to A.
                AddPath.PlaneToPlaneTransformComponents(currentPlane, ParentLayer.HomePosition, out double[] pos, out double[] rot);

                HomeX.Text = pos[0].ToString();
                HomeY.Text = pos[1].ToString();
                HomeZ.Text = pos[2].ToString();
                HomeC.Text = rot[0].ToString();
                HomeB.Text = rot[1].ToString();
                HomeA.Text = rot[2].ToString();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// This is the inverse of GetHomePositionData. The origin moves to X, Y, Z in the reference
        /// plane's own coordinates, then the plane rotates A about Z, B about Y and C about X. Each
        /// rotation uses the axes left by the one before. For example, a world reference with 100,
        /// 0, 0 and A = 90 puts the origin at world (100, 0, 0) and turns the X axis onto world Y.
        /// </summary>
        private void SetHomePositionButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var currentPlane = HomeReference.SelectedIndex == 0 ? AddPath.Instance.WorkSpace.Base.CPlane.Plane :
                    HomeReference.SelectedIndex == 1 ? (AddPath.Instance.WorkSpace.IsRobotLoaded ? AddPath.Instance.WorkSpace.Robot.RobotRoot : AddPath.Instance.WorkSpace.WorldAxis.CPlane.Plane) :
                    HomeReference.SelectedIndex == 2 ? AddPath.Instance.WorkSpace.WorldAxis.CPlane.Plane :
                    HomeReference.SelectedIndex == 3 ? AddPath.Instance.WorkSpace.CustomPositioningReferencePlane : AddPath.Instance.WorkSpace.WorldAxis.CPlane.Plane;
                var homePosition = new Plane(currentPlane);
                // If any field fails to parse, such as "N/A" or a half-typed number, the handler
                // returns and leaves the home position unchanged.
                if (!double.TryParse(HomeX.Text, out var X) || !double.TryParse(HomeY.Text, out var Y) || !double.TryParse(HomeZ.Text, out var Z) ||
                    !double.TryParse(HomeA.Text, out var A) || !double.TryParse(HomeB.Text, out var B) || !double.TryParse(HomeC.Text, out var C))
                    return;
                homePosition.Origin = homePosition.PointAt(X, Y, Z);
                homePosition.Rotate(Rhino.RhinoMath.ToRadians(A), homePosition.ZAxis);
                homePosition.Rotate(Rhino.RhinoMath.ToRadians(B), homePosition.YAxis);
                homePosition.Rotate(Rhino.RhinoMath.ToRadians(C), homePosition.XAxis);
                ParentLayer.HomePosition = homePosition;
                AddPath.RedrawViews();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Releasing any key while a home field has focus reapplies all six fields, so typing
        /// updates the home position as the user goes.
        /// </summary>
        private void UserControl_KeyUp(object sender, KeyEventArgs e)
        {
            if (HomeX.IsFocused || HomeY.IsFocused || HomeZ.IsFocused || HomeA.IsFocused || HomeB.IsFocused || HomeC.IsFocused)
                SetHomePositionButton_Click(sender, e);
        }

        /// <summary>
        /// Both buttons share this handler and are told apart by e.Source. The current TCP is only
        /// used when a robot is loaded. The fields are then refreshed by calling the selection
        /// handler with null arguments.
        /// </summary>
        private void SetCurrentTCPHomeButton_Click(object sender, RoutedEventArgs e)
        {
            var button = e.Source as Button;
            if (button == null) return;

            if (button == SetCurrentTCPHomeButton && AddPath.Instance.WorkSpace.IsRobotLoaded)
                ParentLayer.HomePosition = AddPath.Instance.WorkSpace.Robot.CurrentToolTCP;

            if (button == SetGlobalHomeButton)
                ParentLayer.HomePosition = AddPath.Instance.WorkSpace.HomePosition;

            HomeReference_SelectionChanged(sender, null);

            AddPath.RedrawViews();
        }

        /// <summary>
        /// The window stays minimized while ParentLayer.SelectReferenceCurve runs and is restored
        /// afterwards. The clear button only sets the reference curve to null.
        /// </summary>
        private void SelectReferenceCurve_Click(object sender, RoutedEventArgs e)
        {
            var button = e.Source as Button;

            if (button == SelectReferenceCurve)
            {
                var w = Window.GetWindow(this);
                w.WindowState = WindowState.Minimized;
                ParentLayer.SelectReferenceCurve();

                w.WindowState = WindowState.Normal;
            }
            if (button == ClearReferenceCurve)
            {
                ParentLayer.ReferenceCurve = null;
            }
            AddPath.RedrawViews();
        }

        private void FramePlanningStrategy_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 0, or no selection (-1), hides the curvature tolerance slider, box and label.
            // Any higher index shows them.
            if (FramePlanningStrategy.SelectedIndex <= 0)
            {
                CurvatureTolerence.Visibility = Visibility.Hidden;
                CurvatureTolerenceBox.Visibility = Visibility.Hidden;
                CurvatureTolerenceText.Visibility = Visibility.Hidden;
                return;
            }

            CurvatureTolerence.Visibility = Visibility.Visible;
            CurvatureTolerenceBox.Visibility = Visibility.Visible;
            CurvatureTolerenceText.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// This writes both frame distance and curvature tolerance to the layer. The text box
        /// LostFocus handler reuses it with null event arguments.
        /// </summary>
        private void FrameDistanceSlider_MouseUp(object sender, MouseButtonEventArgs e)
        {
            ParentLayer.FrameDistance = FrameDistanceSlider.Value;
            ParentLayer.MaxAllowedCurvatureChange = CurvatureTolerence.Value;
        }

        private void ApplyFrameDistance_Click(object sender, RoutedEventArgs e)
        {
            if (parentLayer.IsValid)
            {
                // Passes are replanned in order, and the loop stops at the first pass whose
                // ReplanPass returns false. Redraw and the deviation refresh run anyway.
                foreach (Pass pass in parentLayer.PassList)
                {
                    if (!pass.ReplanPass())
                        break;
                }
                Redraw();
                UpdateDeviations();
            }
        }

        /// <summary>
        /// The deviations are recomputed on the layer, then shown rounded to three places. The max
        /// line names the first pass whose own max equals the layer's, plus one. For example,
        /// PassNumber 2 shows as "Tape 3". If no pass matches, the ?. gives null and the tape
        /// number is left blank.
        /// </summary>
        public void UpdateDeviations()
        {
            ParentLayer.UpdateMotionPathDeviations();
            MinDeviation.Text = $"{Math.Round(ParentLayer.MotionPathMinDeviation, 3)}";
            MaxDeviation.Text = $"{Math.Round(ParentLayer.MotionPathMaxDeviation, 3)} in Tape {ParentLayer.PassList.Find(p => p.MotionPathMaxDeviation == ParentLayer.MotionPathMaxDeviation)?.PassNumber + 1}";
            MeanDeviation.Text = $"{Math.Round(ParentLayer.MotionPathMeanDeviation, 3)}";
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            UpdateDeviations();
        }

        private void FrameDistanceTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            FrameDistanceSlider_MouseUp(sender, null);
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Redraw();
        }

        private void RefernceCurveGenerationComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Index 0 shows the auto section, 1 shows the geodesic section and 2 shows the
                // custom-curve section. Any other index leaves visibility unchanged.
                if (RefernceCurveGenerationComboBox.SelectedIndex == 0)
                {
                    AutoCurveSection.Visibility = Visibility.Visible;
                    CustomReferenceCurveSection.Visibility = Visibility.Hidden;
                    AutoCurveGeodesicSection.Visibility = Visibility.Hidden;
                }
                if (RefernceCurveGenerationComboBox.SelectedIndex == 1)
                {
                    AutoCurveSection.Visibility = Visibility.Hidden;
                    CustomReferenceCurveSection.Visibility = Visibility.Hidden;
                    AutoCurveGeodesicSection.Visibility = Visibility.Visible;
                }
                if (RefernceCurveGenerationComboBox.SelectedIndex == 2)
                {
                    AutoCurveSection.Visibility = Visibility.Hidden;
                    CustomReferenceCurveSection.Visibility = Visibility.Visible;
                    AutoCurveGeodesicSection.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// At frame 0 of a pass after the first, this steps back one pass and jumps to its last
        /// frame. The pass change runs first, so Maximum already belongs to the new pass when it is
        /// used here. For example, pass 2, frame 0 goes to pass 1, frame 3 when pass 1 has 4
        /// frames.
        /// </summary>
        private void CurrentFrameMinus_Click(object sender, RoutedEventArgs e)
        {
            if (RobotFrameNumber.Value - 1 < 0 && RobotPassNumber.Value > 1)
            {
                RobotPassNumber.Value--;
                RobotFrameNumber.Value = RobotFrameNumber.Maximum;
                return;
            }
            RobotFrameNumber.Value--;
        }

        /// <summary>
        /// The rotation controls are rebound to the newly selected frame of the active pass, with a
        /// guard for an empty frame list.
        /// </summary>
        private void RobotFrameNumber_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (ParentLayer.PassList.ElementAt(activePassNum).RobotFramesList.Count > 0)
            {
                FrameRotationX.DataContext = FrameRotationY.DataContext = FrameRotationZ.DataContext = ParentLayer.PassList.ElementAt(activePassNum).RobotFramesList[(int) RobotFrameNumber.Value];
            }
            RedrawViews();
        }

        /// <summary>
        /// This overload exists only to match the slider event signature.
        /// </summary>
        private void Redraw(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            RedrawViews();
        }

        /// <summary>
        /// When the robot box is checked, the robot is jogged to the selected frame's plane, or
        /// nothing happens if no robot is loaded. Otherwise only the views are redrawn.
        /// </summary>
        private void RedrawViews()
        {
            if (UpdateRobotCheckBox.IsChecked == true)
            {
                if (!AddPath.Instance.WorkSpace.IsRobotLoaded)
                    return;
                var nextPos = ParentLayer.PassList.ElementAt(activePassNum).RobotFramesList[(int)RobotFrameNumber.Value];
                var nextRobotPose = new RobotPose { CartesianPlane = nextPos };
                AddPath.Instance.AddPathViewModel.JogToPosition(nextRobotPose, true, true, out string output);
            }
            else
                AddPath.RedrawViews();
        }

        private void UpdateRobotCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            RedrawViews();
        }

        private void RobotPassNumber_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The one-based pass number becomes the zero-based activePassNum, which is then used
            // for the frame maximum and binding.
            activePassNum = (int) RobotPassNumber.Value - 1;
            RobotFrameNumber.Maximum = ParentLayer.PassList.ElementAt(activePassNum).RobotFramesList.Count - 1;
            // If the frame is already 0, setting it again would not fire
            // RobotFrameNumber_ValueChanged, so the rotation controls are rebound here directly.
            if (RobotFrameNumber.Value > 0)
                RobotFrameNumber.Value = 0;
            else if (ParentLayer.PassList.ElementAt(activePassNum).RobotFramesList.Count > 0)
            {
                FrameRotationX.DataContext = FrameRotationY.DataContext = FrameRotationZ.DataContext = ParentLayer.PassList.ElementAt(activePassNum).RobotFramesList[(int)RobotFrameNumber.Value];
            }
            RedrawViews();
        }

        private void CurrentPassPlus_Click(object sender, RoutedEventArgs e)
        {
            // Stepping up is capped at PassList.Count, the last one-based pass.
            RobotPassNumber.Value = Math.Min(ParentLayer.PassList.Count, RobotPassNumber.Value + 1);
        }

        private void CurrentPassMinus_Click(object sender, RoutedEventArgs e)
        {
            // Stepping down is floored at 0.
            RobotPassNumber.Value = Math.Max(0, RobotPassNumber.Value - 1);
        }
    }
}
