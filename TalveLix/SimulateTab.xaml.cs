/*
 * Drives a robot simulation tab in a WPF panel. It copies the loaded robot's joint limits and
 * positions into the parent panel's view model, and it passes jog, target-pose, home and
 * frame-step requests to that view model. It runs playback on a background thread. Two things hold
 * all the shared state: the parent panel, which owns the view model and the sibling tabs, and the
 * `BelvaRia.Instance` singleton, which holds the workspace, the robot and a second view model.
 * Playback is bracketed: `Animate_Click` sets `AnimationOn` and disables the editing controls and
 * sibling tabs, and `Pause_Click` clears the flag and enables them again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Media3D;
using Rhino;
using Rhino.Geometry;
using System.Security.Permissions;
using BelvaRia = TalveLix.AddPath;
using BelvaRiaPanel = TalveLix.AddPathPanel;

namespace TalveLix
{
    /// <summary>
    /// Interaction logic for SimulateTab.xaml
    /// </summary>
    public partial class SimulateTab : UserControl
    {
        /// <summary>
        /// Read only in `Pause_Click` within this file. When false, the E1/E2 sliders and text
        /// boxes stay disabled after playback ends, because `Animate_Click` disables them whatever
        /// this value is.
        /// </summary>
        public bool EnableExternalAxes;
        /// <summary>
        /// Owning panel, supplied by the constructor. Its `ViewModel` receives all joint and TCP
        /// values, and its tab items are switched off while an animation runs.
        /// </summary>
        private BelvaRiaPanel parentPanel;
        
        /// <summary>
        /// The order matters. The parent must be stored before `CheckIfRobotLoaded` reads
        /// `parentPanel.ViewModel`. `InitializeComponent` must also run first, because both checks
        /// touch named controls that are null until the XAML is loaded.
        /// </summary>
        public SimulateTab(BelvaRiaPanel parent)
        {
            this.parentPanel = parent;
            InitializeComponent();
            CheckIfRobotLoaded();
            CheckExternalAxisUI();
        }
        /// <summary>
        /// Enables the external-axis settings control for the five Professional license types only.
        /// Every other license type, including any type added later, falls to the disabled branch.
        /// </summary>
        private void CheckExternalAxisUI()
        {
            if ((BelvaRia.Instance.License.LicenseType == AddPathLicenseSpace.EnumClass.AddPathLicenseType.Professional) ||
                (BelvaRia.Instance.License.LicenseType == AddPathLicenseSpace.EnumClass.AddPathLicenseType.ProfessionalAnnual) ||
                (BelvaRia.Instance.License.LicenseType == AddPathLicenseSpace.EnumClass.AddPathLicenseType.ProfessionalSubscription) ||
                (BelvaRia.Instance.License.LicenseType == AddPathLicenseSpace.EnumClass.AddPathLicenseType.ProfessionalPlus) ||
                (BelvaRia.Instance.License.LicenseType == AddPathLicenseSpace.EnumClass.AddPathLicenseType.ProfessionalTrial))
            {
                ExternalAxisSettings.IsEnabled = true;
            }
            else
            {
                ExternalAxisSettings.IsEnabled = false;
            }
        }
        /// <summary>
        /// Runs once at construction. If no robot is loaded, nothing is copied and the robot
        /// controls keep whatever enabled state the XAML gave them.
        /// </summary>
        private void CheckIfRobotLoaded()
        {
            
            if (BelvaRia.Instance.WorkSpace.IsRobotLoaded)
            {
                // For each of the six joints the hard limits are copied first and the current
                // position second, so the view model has the range before it gets the value.
                parentPanel.ViewModel.A1MinDegrees = BelvaRia.Instance.WorkSpace.Robot.A1.HardLimitMin;
                parentPanel.ViewModel.A1MaxDegrees = BelvaRia.Instance.WorkSpace.Robot.A1.HardLimitMax;
                parentPanel.ViewModel.A1Degrees = BelvaRia.Instance.WorkSpace.Robot.A1.CurrentPosition;

                parentPanel.ViewModel.A2MinDegrees = BelvaRia.Instance.WorkSpace.Robot.A2.HardLimitMin;
                parentPanel.ViewModel.A2MaxDegrees = BelvaRia.Instance.WorkSpace.Robot.A2.HardLimitMax;
                parentPanel.ViewModel.A2Degrees = BelvaRia.Instance.WorkSpace.Robot.A2.CurrentPosition;

                parentPanel.ViewModel.A3MinDegrees = BelvaRia.Instance.WorkSpace.Robot.A3.HardLimitMin;
                parentPanel.ViewModel.A3MaxDegrees = BelvaRia.Instance.WorkSpace.Robot.A3.HardLimitMax;
                parentPanel.ViewModel.A3Degrees = BelvaRia.Instance.WorkSpace.Robot.A3.CurrentPosition;

                parentPanel.ViewModel.A4MinDegrees = BelvaRia.Instance.WorkSpace.Robot.A4.HardLimitMin;
                parentPanel.ViewModel.A4MaxDegrees = BelvaRia.Instance.WorkSpace.Robot.A4.HardLimitMax;
                parentPanel.ViewModel.A4Degrees = BelvaRia.Instance.WorkSpace.Robot.A4.CurrentPosition;

                parentPanel.ViewModel.A5MinDegrees = BelvaRia.Instance.WorkSpace.Robot.A5.HardLimitMin;
                parentPanel.ViewModel.A5MaxDegrees = BelvaRia.Instance.WorkSpace.Robot.A5.HardLimitMax;
                parentPanel.ViewModel.A5Degrees = BelvaRia.Instance.WorkSpace.Robot.A5.CurrentPosition;

                parentPanel.ViewModel.A6MinDegrees = BelvaRia.Instance.WorkSpace.Robot.A6.HardLimitMin;
                parentPanel.ViewModel.A6MaxDegrees = BelvaRia.Instance.WorkSpace.Robot.A6.HardLimitMax;
                parentPanel.ViewModel.A6Degrees = BelvaRia.Instance.WorkSpace.Robot.A6.CurrentPosition;


                // A loaded robot unlocks this tab's controls and also the edit and clear buttons
                // on the sibling setup tab.
                this.RobotControlsPanel.IsEnabled = true;
                parentPanel.setupTab.EditRobotDetails.IsEnabled = true;
                parentPanel.setupTab.ClearLoadedRobot.IsEnabled = true;
            }
        }

        /// <summary>
        /// One step in the positive direction. What a step moves depends on the view model's
        /// current jog mode and settings.
        /// </summary>
        private void JogPlus_Click(object sender, RoutedEventArgs e)
        {
            parentPanel.ViewModel.Jog(1);
            
        }

        private void JogMinus_Click(object sender, RoutedEventArgs e)
        {
            parentPanel.ViewModel.Jog(-1);
        }

        /// <summary>
        /// SelectionChanged can fire while the XAML is still loading, before every named panel is
        /// assigned, so the handler leaves if any of them is still null.
        /// </summary>
        private void JogModeBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.JogModeBox == null || this.AxisJogControls == null || this.CartesianJogControls == null)
            {
                return;
            }
            // Index 0 shows axis jogging and index 1 shows Cartesian jogging. Any other index,
            // such as -1 when nothing is selected, hides and disables both panels.
            switch (this.JogModeBox.SelectedIndex)
            {
                case 0:
                    AxisJogControls.IsEnabled = true;
                    AxisJogControls.Visibility = Visibility.Visible;

                    CartesianJogControls.IsEnabled = false;
                    CartesianJogControls.Visibility = Visibility.Collapsed;

                    break;
                case 1:
                    AxisJogControls.IsEnabled = false;
                    AxisJogControls.Visibility = Visibility.Collapsed;

                    CartesianJogControls.IsEnabled = true;
                    CartesianJogControls.Visibility = Visibility.Visible;

                    break;

                default:
                    AxisJogControls.IsEnabled = false;
                    AxisJogControls.Visibility = Visibility.Collapsed;

                    CartesianJogControls.IsEnabled = false;
                    CartesianJogControls.Visibility = Visibility.Collapsed;

                    break;
            }
        }

        /// <summary>
        /// A cleared selection leaves the current frame list alone. Only a real item is passed on
        /// to rebuild the simulation frames for it.
        /// </summary>
        private void RoboSimTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            LayupItem newlySelectedItem = (LayupItem)RoboSimTreeView.SelectedItem;
            
            if (newlySelectedItem == null)
            {
                return;
            }
            ViewModelStaticMethods.RobotTreeViewSelectionChanged(newlySelectedItem,parentPanel.ViewModel);
        }

        /// <summary>
        /// Showing the robot is refused unless all six default joints have at least one mesh, so a
        /// partly loaded model is never switched on.
        /// </summary>
        private void ShowRobot_Click(object sender, RoutedEventArgs e)
        {
            if (BelvaRia.Instance.WorkSpace.Robot.DefaultA1.JointMeshes.Count == 0 || BelvaRia.Instance.WorkSpace.Robot.DefaultA2.JointMeshes.Count == 0 ||
                 BelvaRia.Instance.WorkSpace.Robot.DefaultA3.JointMeshes.Count == 0 || BelvaRia.Instance.WorkSpace.Robot.DefaultA4.JointMeshes.Count == 0 ||
                  BelvaRia.Instance.WorkSpace.Robot.DefaultA5.JointMeshes.Count == 0 || BelvaRia.Instance.WorkSpace.Robot.DefaultA6.JointMeshes.Count == 0)
            {
                return;
            }
            // Flips the visibility flag, then redraws so the viewport reflects the new state.
            BelvaRia.Instance.WorkSpace.Robot.ShowRobot = (BelvaRia.Instance.WorkSpace.Robot.ShowRobot == true) ? false : true;
            BelvaRia.RedrawViews();
        }

        /// <summary>
        /// All six fields must parse, with current-culture rules, before any move happens. If one
        /// is bad, for example "12,5" where the decimal separator is '.', the click does nothing
        /// and gives no message.
        /// </summary>
        private void GoToPosition_Click(object sender, RoutedEventArgs e)
        {
            double x; bool a = double.TryParse(this.TCPPosX.Text, out x);
            double y; bool b = double.TryParse(this.TCPPosY.Text, out y);
            double z; bool c = double.TryParse(this.TCPPosZ.Text, out z);
            double rx; bool d = double.TryParse(this.TCPPosA.Text, out rx);
            double ry; bool e1 = double.TryParse(this.TCPPosB.Text, out ry);
            double rz; bool f = double.TryParse(this.TCPPosC.Text, out rz);

            if (a && b && c && d && e1 && f)
            {
                parentPanel.ViewModel.JogToPosition(x, y, z, rx, ry, rz);
            }
        }

        /// <summary>
        /// Blocked while the panel's view model is animating. Otherwise the joint values are set
        /// back to each default axis's stored position.
        /// </summary>
        private void ResetRobot_Click(object sender, RoutedEventArgs e)
        {
            if (parentPanel.ViewModel.AnimationOn)
            {
                return;
            }
            parentPanel.ViewModel.A1Degrees = BelvaRia.Instance.WorkSpace.Robot.DefaultA1.CurrentPosition;
            parentPanel.ViewModel.A2Degrees = BelvaRia.Instance.WorkSpace.Robot.DefaultA2.CurrentPosition;
            parentPanel.ViewModel.A3Degrees = BelvaRia.Instance.WorkSpace.Robot.DefaultA3.CurrentPosition;
            parentPanel.ViewModel.A4Degrees = BelvaRia.Instance.WorkSpace.Robot.DefaultA4.CurrentPosition ;
            parentPanel.ViewModel.A5Degrees = BelvaRia.Instance.WorkSpace.Robot.DefaultA5.CurrentPosition;
            parentPanel.ViewModel.A6Degrees = BelvaRia.Instance.WorkSpace.Robot.DefaultA6.CurrentPosition;


            BelvaRia.RedrawViews();

        }

        /// <summary>
        /// Refused while the second view model reports analysis, animation or planning in progress,
        /// which keeps two animation threads from starting at once through this button.
        /// </summary>
        private void Animate_Click(object sender, RoutedEventArgs e)
        {
            if (BelvaRia.Instance.AddPathViewModel.AnalysisOn ||
                BelvaRia.Instance.AddPathViewModel.AnimationOn ||
                BelvaRia.Instance.AddPathViewModel.PlanningOn)
            { return; }

            // With nothing selected in the tree, the same null call as the all-frames button is
            // made first, so playback covers every frame.
            if (this.RoboSimTreeView.SelectedItem == null)
            {
                ViewModelStaticMethods.RobotTreeViewSelectionChanged(null,parentPanel.ViewModel);
            }

            // The flag is set on the UI thread before the worker starts, so `ResetRobot_Click`
            // already sees the animation as running.
            parentPanel.ViewModel.AnimationOn = true;
            // The worker is stored on the shared view model, so other code can reach it after this
            // handler returns.
            BelvaRia.Instance.AddPathViewModel.AnimationThread = new System.Threading.Thread(delegate ()
            {
                // `Dispatcher.Invoke` blocks the worker until the UI thread has disabled the
                // controls, so no user edits can get in once `AnimateRobot` starts.
                this.Dispatcher.Invoke((Action)delegate ()
                {
                    A1Slider.IsEnabled = false;
                    A2Slider.IsEnabled = false;
                    A3Slider.IsEnabled = false;
                    A4Slider.IsEnabled = false;
                    A5Slider.IsEnabled = false;
                    A6Slider.IsEnabled = false;

                    E1Slider.IsEnabled = false;
                    E2Slider.IsEnabled = false;

                    A1.IsEnabled = false;
                    A2.IsEnabled = false;
                    A3.IsEnabled = false;
                    A4.IsEnabled = false;
                    A5.IsEnabled = false;
                    A6.IsEnabled = false;

                    E1.IsEnabled = false;
                    E2.IsEnabled = false;

                    ResetRobotToZero.IsEnabled = false;

                    JogMinus.IsEnabled = false;
                    JogPlus.IsEnabled = false;

                    PlaybackSlider.IsEnabled = false;
                    GoToPosition.IsEnabled = false;
                    GoHomeButton.IsEnabled = false;
                    SetHomePostition.IsEnabled = false;
                    Animate.IsEnabled = false;

                    CurrentFramePlus.IsEnabled = false;
                    CurrentFrameMinus.IsEnabled = false;
                    

                    AnalyzeButton.IsEnabled = false;

                    parentPanel.WorkSpaceTabItem.IsEnabled = false;
                    parentPanel.LayupTreeTab.IsEnabled = false;
                    parentPanel.PlanLayupTab.IsEnabled = false;
                    parentPanel.GenerateProgramTab.IsEnabled = false;

                });

                // `AnimateRobot` runs on the worker thread. A false result routes through
                // `Pause_Click` on the UI thread, using this click's sender and arguments, to
                // restore the controls. A true result leaves them disabled until something else
                // calls `Pause_Click`.
                if (!parentPanel.ViewModel.AnimateRobot())
                {
                    this.Dispatcher.Invoke((Action)delegate ()
                    {
                        Pause_Click(sender, e);
                });
                }
            });
            BelvaRia.Instance.AddPathViewModel.AnimationThread.Start();
        }

        /// <summary>
        /// Undoes what `Animate_Click` disabled, with one difference: the external-axis controls
        /// come back only when `EnableExternalAxes` is set.
        /// </summary>
        private void Pause_Click(object sender, RoutedEventArgs e)
        {
            parentPanel.ViewModel.AnimationOn = false;
            A1Slider.IsEnabled = true;
            A2Slider.IsEnabled = true;
            A3Slider.IsEnabled = true;
            A4Slider.IsEnabled = true;
            A5Slider.IsEnabled = true;
            A6Slider.IsEnabled = true;

            A1.IsEnabled = true;
            A2.IsEnabled = true;
            A3.IsEnabled = true;
            A4.IsEnabled = true;
            A5.IsEnabled = true;
            A6.IsEnabled = true;

            ResetRobotToZero.IsEnabled = true;
            if (EnableExternalAxes)
            {
                E1Slider.IsEnabled = true;
                E2Slider.IsEnabled = true;

                E1.IsEnabled = true;
                E2.IsEnabled = true;
            }

            JogMinus.IsEnabled = true;
            JogPlus.IsEnabled = true;

            PlaybackSlider.IsEnabled = true;
            GoToPosition.IsEnabled = true;
            GoHomeButton.IsEnabled = true;
            SetHomePostition.IsEnabled = true;
            Animate.IsEnabled = true;

            CurrentFramePlus.IsEnabled = true;
            CurrentFrameMinus.IsEnabled = true;
            

            AnalyzeButton.IsEnabled = true;

            parentPanel.WorkSpaceTabItem.IsEnabled = true;
            parentPanel.LayupTreeTab.IsEnabled = true;
            parentPanel.PlanLayupTab.IsEnabled = true;
            parentPanel.GenerateProgramTab.IsEnabled = true;

        }

        /// <summary>
        /// Key state is read from `Keyboard.IsKeyDown`, not from `e.Key`. Left Ctrl with numpad
        /// plus or minus jogs only while the simulation tab and the Cartesian controls are enabled.
        /// That check is separate from the focus chain below.
        /// </summary>
        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (parentPanel.RobotSimTab.IsEnabled && CartesianJogControls.IsEnabled)
            {
                if ((Keyboard.IsKeyDown(Key.LeftCtrl)) &&
                    (Keyboard.IsKeyDown(Key.Add)))
                {
                    parentPanel.ViewModel.Jog(1);
                }

                if ((Keyboard.IsKeyDown(Key.LeftCtrl)) &&
                    (Keyboard.IsKeyDown(Key.Subtract)))
                {
                    parentPanel.ViewModel.Jog(-1);
                }
            }

            // Enter in a joint text box moves the matching slider to the parsed value. Text that
            // does not parse is ignored.
            if (this.A1.IsFocused)
            {
                if (Keyboard.IsKeyDown(Key.Enter))
                {
                    if (double.TryParse(this.A1.Text, out double result))
                    {
                        this.A1Slider.Value = result;

                    }
                }
            }
            else if (this.A2.IsFocused)
            {
                if (Keyboard.IsKeyDown(Key.Enter))
                {
                    if (double.TryParse(this.A2.Text, out double result))
                    {
                        this.A2Slider.Value = result;

                    }
                }
            }
            else if (this.A3.IsFocused)
            {
                if (Keyboard.IsKeyDown(Key.Enter))
                {
                    if (double.TryParse(this.A3.Text, out double result))
                    {
                        this.A3Slider.Value = result;

                    }
                }
            }
            else if (this.A4.IsFocused)
            {
                if (Keyboard.IsKeyDown(Key.Enter))
                {
                    if (double.TryParse(this.A4.Text, out double result))
                    {
                        this.A4Slider.Value = result;

                    }
                }
            }
            else if (this.A5.IsFocused)
            {
                if (Keyboard.IsKeyDown(Key.Enter))
                {
                    if (double.TryParse(this.A5.Text, out double result))
                    {
                        this.A5Slider.Value = result;

                    }
                }
            }
            else if (this.A6.IsFocused)
            {
                if (Keyboard.IsKeyDown(Key.Enter))
                {
                    if (double.TryParse(this.A6.Text, out double result))
                    {
                        this.A6Slider.Value = result;

                    }
                }
            }
            else if (this.E1.IsFocused)
            {
                if (Keyboard.IsKeyDown(Key.Enter))
                {
                    if (double.TryParse(this.E1.Text, out double result))
                    {
                        this.E1Slider.Value = result;

                    }
                }
            }
            else if (this.E2.IsFocused)
            {
                if (Keyboard.IsKeyDown(Key.Enter))
                {
                    if (double.TryParse(this.E2.Text, out double result))
                    {
                        this.E2Slider.Value = result;

                    }
                }
            }
            else if (this.TCPPosX.IsFocused)
            {
                // Enter in a single TCP field moves only that coordinate. The other five come from
                // the view model's current TCP values, so one valid field is enough. For example,
                // typing 250 in X jogs to (250, current Y, current Z, current A, B, C).
                if (Keyboard.IsKeyDown(Key.Enter))
                {
                    if (double.TryParse(this.TCPPosX.Text, out double value))
                    {
                        parentPanel.ViewModel.JogToPosition(value, parentPanel.ViewModel.TCPYmm, parentPanel.ViewModel.TCPZmm, parentPanel.ViewModel.TCPADeg, parentPanel.ViewModel.TCPBDeg, parentPanel.ViewModel.TCPCDeg);
                    }
                }
            }
            else if (this.TCPPosY.IsFocused)
            {
                if (Keyboard.IsKeyDown(Key.Enter))
                {
                    if (double.TryParse(this.TCPPosY.Text, out double value))
                    {
                        parentPanel.ViewModel.JogToPosition(parentPanel.ViewModel.TCPXmm, value, parentPanel.ViewModel.TCPZmm, parentPanel.ViewModel.TCPADeg, parentPanel.ViewModel.TCPBDeg, parentPanel.ViewModel.TCPCDeg);
                    }
                }
            }
            else if (this.TCPPosZ.IsFocused)
            {
                if (Keyboard.IsKeyDown(Key.Enter))
                {
                    if (double.TryParse(this.TCPPosZ.Text, out double value))
                    {
                        parentPanel.ViewModel.JogToPosition(parentPanel.ViewModel.TCPXmm, parentPanel.ViewModel.TCPYmm, value, parentPanel.ViewModel.TCPADeg, parentPanel.ViewModel.TCPBDeg, parentPanel.ViewModel.TCPCDeg);
                    }
                }
            }
            else if (this.TCPPosA.IsFocused)
            {
                if (Keyboard.IsKeyDown(Key.Enter))
                {
                    if (double.TryParse(this.TCPPosA.Text, out double value))
                    {
                        parentPanel.ViewModel.JogToPosition(parentPanel.ViewModel.TCPXmm, parentPanel.ViewModel.TCPYmm, parentPanel.ViewModel.TCPZmm, value, parentPanel.ViewModel.TCPBDeg, parentPanel.ViewModel.TCPCDeg);
                    }
                }
            }
            else if (this.TCPPosB.IsFocused)
            {
                if (Keyboard.IsKeyDown(Key.Enter))
                {
                    if (double.TryParse(this.TCPPosB.Text, out double value))
                    {
                        parentPanel.ViewModel.JogToPosition(parentPanel.ViewModel.TCPXmm, parentPanel.ViewModel.TCPYmm, parentPanel.ViewModel.TCPZmm, parentPanel.ViewModel.TCPADeg, value, parentPanel.ViewModel.TCPCDeg);
                    }
                }
            }
            else if (this.TCPPosC.IsFocused)
            {
                if (Keyboard.IsKeyDown(Key.Enter))
                {
                    if (double.TryParse(this.TCPPosC.Text, out double value))
                    {
                        parentPanel.ViewModel.JogToPosition(parentPanel.ViewModel.TCPXmm, parentPanel.ViewModel.TCPYmm, parentPanel.ViewModel.TCPZmm, parentPanel.ViewModel.TCPADeg, parentPanel.ViewModel.TCPBDeg, value);
                    }
                }
            }
           
        }

        /// <summary>
        /// Saves the current tool TCP as the workspace home pose, then redraws.
        /// </summary>
        private void SetHomePostition_Click(object sender, RoutedEventArgs e)
        {
            BelvaRia.Instance.WorkSpace.HomePosition = BelvaRia.Instance.WorkSpace.Robot.CurrentToolTCP;
            BelvaRia.RedrawViews();
        }

        /// <summary>
        /// Jogs to the home pose saved by `SetHomePostition_Click`, with no check here for whether
        /// a pose was ever set.
        /// </summary>
        private void GoHomeButton_Click(object sender, RoutedEventArgs e)
        {
            parentPanel.ViewModel.JogToPosition(BelvaRia.Instance.WorkSpace.HomePosition);
        }

        /// <summary>
        /// Selects all the text when a box gets focus, so typing replaces the old value instead of
        /// adding to it. A source that is not a TextBox is ignored, and any exception is swallowed.
        /// </summary>
        private void AxisTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                TextBox senderTextBox = e.Source as TextBox;
                if (senderTextBox == null)
                {
                    return;
                }
                senderTextBox.SelectAll();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Unlike `ResetRobot_Click`, which restores the default axis positions, this delegates to
        /// the shared view model's zero reset.
        /// </summary>
        private void ResetRobotToZero_Click(object sender, RoutedEventArgs e)
        {
            BelvaRia.Instance.AddPathViewModel.ResetRobotToZero();
        }

        /// <summary>
        /// The reference choice only affects drawing, so a redraw is all that is needed.
        /// </summary>
        private void PositionReference_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            BelvaRia.RedrawViews();
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            BelvaRia.RedrawViews();
        }

        /// <summary>
        /// Stops at 0, so stepping back from the first pose does nothing.
        /// </summary>
        private void CurrentFrameMinus_Click(object sender, RoutedEventArgs e)
        { 
            if (BelvaRia.Instance.AddPathViewModel.CurrentPose > 0)
            {
                BelvaRia.Instance.AddPathViewModel.CurrentPose--;
            }
        }

        /// <summary>
        /// The upper bound is inclusive. With `RoboMaxFrames` equal to 10, `CurrentPose` can reach
        /// 10 but not 11.
        /// </summary>
        private void CurrentFramePlus_Click(object sender, RoutedEventArgs e)
        {
            if (BelvaRia.Instance.AddPathViewModel.CurrentPose < BelvaRia.Instance.AddPathViewModel.RoboMaxFrames)
            {
                BelvaRia.Instance.AddPathViewModel.CurrentPose++;
            }
        }

        /// <summary>
        /// The step is 1 above a speed of 1 and 0.1 at or below it. For example, 3 becomes 2, 1.5
        /// becomes 0.5, and 1 becomes 0.9. Any lower limit comes from the slider itself.
        /// </summary>
        private void AnimationSpeedMinus_Click(object sender, RoutedEventArgs e)
        {
            PlaybackSpeed.Value -= ((PlaybackSpeed.Value > 1) ? 1 : 0.1);
            
        }

        /// <summary>
        /// Uses the same step rule as the minus button. For example, 1 becomes 1.1, 1.1 becomes
        /// 2.1, and 0.5 becomes 0.6.
        /// </summary>
        private void AnimationSpeedPlus_Click(object sender, RoutedEventArgs e)
        {
            PlaybackSpeed.Value += ((PlaybackSpeed.Value > 1) ? 1 : 0.1);
        }

        /// <summary>
        /// Rebuilds the frames for the current tree selection. A null selection is passed through,
        /// which gives the all-frames result.
        /// </summary>
        private void RefreshFrameList_Click(object sender, RoutedEventArgs e)
        {
            ViewModelStaticMethods.RobotTreeViewSelectionChanged((LayupItem)RoboSimTreeView.SelectedItem, parentPanel.ViewModel);
        }

        /// <summary>
        /// Redraws only when a joint slider or joint text box has focus. A value change that comes
        /// in while none of them is focused, such as during playback, does not redraw from here.
        /// </summary>
        private void AxisSliderValuedChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            
            if (A1Slider.IsFocused ||
                A1.IsFocused ||
                A2Slider.IsFocused ||
                A2.IsFocused ||                
                A3Slider.IsFocused ||
                A3.IsFocused ||                
                A4Slider.IsFocused ||
                A4.IsFocused ||
                A5Slider.IsFocused ||
                A5.IsFocused ||                
                A6Slider.IsFocused ||
                A6.IsFocused ||
                E1Slider.IsFocused ||
                E1.IsFocused ||                
                E2Slider.IsFocused ||
                E2.IsFocused)
            {
            BelvaRia.RedrawViews();
            }
        }

        /// <summary>
        /// A null item asks the shared static helper for the frames of every layup item, not just
        /// one.
        /// </summary>
        private void AllFramesButton_Click(object sender, RoutedEventArgs e)
        {
            ViewModelStaticMethods.RobotTreeViewSelectionChanged(null, parentPanel.ViewModel);
        }

        /// <summary>
        /// Without a valid seventh axis, the user is told how to load one and no window opens.
        /// </summary>
        private void ExternalAxisSettings_Click(object sender, RoutedEventArgs e)
        {
            if (!BelvaRia.Instance.WorkSpace.Axis7.IsValid)
            {
                BelvaRia.ShowMessage("No valid external axis is loaded.\n\nLoad a valid external axis by going to 'More Options' under Robot Settings in the Setup tab.", "No external axis found");
                return;
            }
            // Opened modeless with `Show`, so the simulation tab stays usable while settings are
            // edited. The window is added to the instance's list of open windows.
            ExternalAxisSettings eas = new ExternalAxisSettings(null, 0);
            Window w = new Window
            {
                Content = eas,
                ResizeMode = ResizeMode.NoResize,
                SizeToContent = SizeToContent.WidthAndHeight,
                ShowActivated = true,
                Topmost = true,
                ShowInTaskbar = true,
                Title = "External Axes Settings"
            };
            // Forwards the window's closing event to the settings control's own handler.
            w.Closing += eas.ExternalAxisSettings_Closing;
            BelvaRia.Instance.OpenWindows.Add(w);
            w.Show();
        }

        /// <summary>
        /// Blocked while the shared view model's animation flag is set. The panel field is passed
        /// by `ref`, so the helper can replace it.
        /// </summary>
        private void AnalyzeButton_Click(object sender, RoutedEventArgs e)
        {
            if (BelvaRia.Instance.AddPathViewModel.AnimationOn)
            {
                return;
            }
            ViewModelStaticMethods.OpenSimulationAnalysisWindow(ref this.parentPanel);
        }

        private void RobotConfigurationComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
    }
}
