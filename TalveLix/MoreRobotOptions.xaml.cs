/*
 * Code-behind for a robot options panel that edits the shared workspace object reached through
 * AddPath.Instance.WorkSpace: per-joint soft and hard limits, the workspace box with its origin
 * and rotation, and the two external axes numbered 7 and 8. The constructor snapshots the
 * workspace's current joint limits into the initial* fields before anything can change them;
 * Cancel and Reset later push those snapshots back into the sliders. External axis files are
 * loaded through the parent view model, while clearing, positioning and editing an axis act on the
 * workspace's Axis7 and Axis8 objects and then request a view redraw. The external axes tab is
 * enabled only for certain license types.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Rhino;
using Brushes = System.Windows.Media.Brushes;
using Path = System.IO.Path;
using Rhino.UI;
using AddPathLicenseSpace;
using Rhino.Geometry;

namespace TalveLix
{
    /// <summary>
    /// Interaction logic for MoreRobotOptions.xaml
    /// </summary>
    public partial class MoreRobotOptions : UserControl
    {
        double initialHardA1Max;
        double initialHardA2Max;
        double initialHardA3Max;
        double initialHardA4Max;
        double initialHardA5Max;
        double initialHardA6Max;
        double initialHardA1Min;
        double initialHardA2Min;
        double initialHardA3Min;
        double initialHardA4Min;
        double initialHardA5Min;
        double initialHardA6Min;
        double initialSoftA1Max;
        double initialSoftA2Max;
        double initialSoftA3Max;
        double initialSoftA4Max;
        double initialSoftA5Max;
        double initialSoftA6Max;
        /// <summary>
        /// Parent view model from the constructor; used to load axis files, to zero the E1/E2
        /// display values when an axis is cleared, and handed to each DefineExternalAxis panel.
        /// </summary>
        private readonly AddPathViewModel viewModel;
        double initialSoftA1Min;
        double initialSoftA2Min;
        double initialSoftA3Min;
        double initialSoftA4Min;
        double initialSoftA5Min;
        double initialSoftA6Min;


        /// <summary>
        /// Loads an external axis file as axis 8, but only once a valid axis 7 exists; otherwise it
        /// shows a message and stops before any dialog opens.
        /// </summary>
        private void Axis8Import_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!AddPath.Instance.WorkSpace.Axis7.IsValid)
                {
                    AddPath.ShowMessage("Axis 7 is not loaded or valid. Cannot load Axis 8 before a valid Axis 7.\n\nPlease load Axis 7 first before loading Axis 8", "Invalid Axis 7");
                    return;
                }
                Window parentControl = Window.GetWindow(this);
                // The dialog starts in the user's Personal folder unless the directory of a
                // previously loaded axis 8 file still exists.
                var dialogBox = new OpenFileDialog //Initialises Open File Dialog window.
                {
                    Filter = "AddPath Robot External Axis (*.addea) | *.addea", //Sets File Filter.
                    Title = "Load AddPath Robot External Axis", //Sets Window Title
                    MultiSelect = false,
                    InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal)
                };
                // A null location also passes this test, but Path.GetDirectoryName(null) gives
                // null and Directory.Exists(null) is false, so the Personal folder is kept.
                if (AddPath.Instance.WorkSpace.Axis8Location != string.Empty)
                {
                    if (Directory.Exists(Path.GetDirectoryName(AddPath.Instance.WorkSpace.Axis8Location)))
                    {
                        dialogBox.InitialDirectory = Path.GetDirectoryName(AddPath.Instance.WorkSpace.Axis8Location);
                    }
                }

                //Minimises parent window.
                parentControl.WindowState = WindowState.Minimized;

                //Shows Open Dialog Box.
                var dialogResult = dialogBox.ShowOpenDialog();
                // A cancelled dialog returns false, and an empty file name is also skipped, so
                // LoadExternalAxis is called only with a selected path.
                if (dialogResult && !(string.IsNullOrEmpty(dialogBox.FileName)))
                {
                    viewModel.LoadExternalAxis(8, dialogBox.FileName);
                }

                parentControl.WindowState = WindowState.Normal;
            }
            catch (Exception exception)
            {

                // Any exception, including one thrown while loading the file, is shown in full as
                // a message instead of propagating to WPF.
                AddPath.ShowMessage(exception.ToString(), "Runtime Error Occured");
            }
        }

        /// <summary>
        /// Same flow as the axis 8 import, but with no prerequisite check and the file loaded as
        /// axis 7.
        /// </summary>
        private void Axis7Import_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Window parentControl = Window.GetWindow(this);
                var dialogBox = new OpenFileDialog //Initialises Open File Dialog window.
                {
                    Filter = "AddPath Robot External Axis (*.addea) | *.addea", //Sets File Filter.
                    Title = "Load AddPath Robot External Axis", //Sets Window Title
                    MultiSelect = false,
                    InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal)
                };
                if (AddPath.Instance.WorkSpace.Axis7Location != string.Empty)
                {
                    if (Directory.Exists(Path.GetDirectoryName(AddPath.Instance.WorkSpace.Axis7Location)))
                    {
                        dialogBox.InitialDirectory = Path.GetDirectoryName(AddPath.Instance.WorkSpace.Axis7Location);
                    }
                }

                //Minimises parent window.
                parentControl.WindowState = WindowState.Minimized;

                //Shows Open Dialog Box.
                var dialogResult = dialogBox.ShowOpenDialog();
                if (dialogResult && !(string.IsNullOrEmpty(dialogBox.FileName)))
                {
                    viewModel.LoadExternalAxis(7, dialogBox.FileName);
                }

                parentControl.WindowState = WindowState.Normal;
            }
            catch (Exception exception)
            {

                AddPath.ShowMessage(exception.ToString(), "Runtime Error Occured");
            }
        }

        /// <summary>
        /// Opens the axis editor for axis 7 in a separate topmost window; Show is non-modal, so
        /// this method returns at once while the editor stays open.
        /// </summary>
        private void Axis7Edit_Click(object sender, RoutedEventArgs e)
        {
            Window parentControl = Window.GetWindow(this);
            DefineExternalAxis addPanel = new DefineExternalAxis(viewModel, 7, parentControl);
            var defineExternalAxis = new Window()
            {
                Content = addPanel,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.CanMinimize,
                Topmost = true,
                Title = "Edit/Locate Robot External Axes",
                Background = Brushes.WhiteSmoke,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            // The editor panel handles its own window's Closing event; the host window it receives
            // is minimized here and is not restored by this method.
            defineExternalAxis.Closing += addPanel.DefineLinearAxis_Closing;

            parentControl.WindowState = WindowState.Minimized;
            defineExternalAxis.Show();
        }

        /// <summary>
        /// Resets axis 7 to a blank linear track: the old axis is marked invalid, the robot root is
        /// moved back to the world plane if the old axis was a linear track, and a new axis object
        /// replaces it while keeping the same parent robot.
        /// </summary>
        private void ClearAxis7_Click(object sender, RoutedEventArgs e)
        {
            var axis = AddPath.Instance.WorkSpace.Axis7;
            // The old object is marked invalid before being replaced, so any code still holding
            // that reference sees it as invalid.
            axis.IsValid = false;
            var parentRobot = axis.ParentRobot;
            // With no parent robot there is no root to reset, and the new axis is created with a
            // null ParentRobot.
            if (parentRobot is not null)
            {
                if (axis.ExternalAxisType == EnumClass.RobotExternalAxisType.LinearTrack)
                {
                    // All six offsets are zero, so the robot root lands on the world CPlane itself
                    // rather than on the track's carriage plane.
                    axis.ParentRobot.SetRobotRoot(0, 0, 0, 0, 0, 0, AddPath.Instance.WorkSpace.WorldAxis.CPlane.Plane);
                }
            }
            AddPath.Instance.WorkSpace.Axis7 = null;
            AddPath.Instance.WorkSpace.Axis7 = new RobotExternalAxis { AxisNumber = 7, ExternalAxisType = EnumClass.RobotExternalAxisType.LinearTrack, ParentRobot = parentRobot };

            viewModel.E1MaxPosition = 0;
            viewModel.E1MinPosition = 0;
            viewModel.E1Position = 0;
            // The units string comes from the cleared axis object held in axis, not from the newly
            // created one.
            viewModel.E1Units = RobotExternalAxis.ExternalAxisUnitsToString(axis.AxisUnits);

            // Clearing the stored file location makes the next axis 7 import start in the Personal
            // folder again.
            AddPath.Instance.WorkSpace.Axis7Location = string.Empty;
            Redraw(sender, e);
        }

        /// <summary>
        /// Same as the axis 7 editor, but the panel is created for axis 8.
        /// </summary>
        private void Axis8Edit_Click(object sender, RoutedEventArgs e)
        {
            Window parentControl = Window.GetWindow(this);
            DefineExternalAxis addPanel = new DefineExternalAxis(viewModel, 8, parentControl);
            var defineExternalAxis = new Window()
            {
                Content = addPanel,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.CanMinimize,
                Topmost = true,
                Title = "Edit/Locate Robot External Axes",
                Background = Brushes.WhiteSmoke,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            defineExternalAxis.Closing += addPanel.DefineLinearAxis_Closing;

            parentControl.WindowState = WindowState.Minimized;
            defineExternalAxis.Show();
        }

        /// <summary>
        /// Resets axis 8 to a blank mandrel axis, keeping its parent robot; unlike axis 7 it never
        /// moves the robot root.
        /// </summary>
        private void ClearAxis8_Click(object sender, RoutedEventArgs e)
        {
            var axis = AddPath.Instance.WorkSpace.Axis8;
            axis.IsValid = false;
            var parentRobot = axis.ParentRobot;
            AddPath.Instance.WorkSpace.Axis8 = null;
            AddPath.Instance.WorkSpace.Axis8 = new RobotExternalAxis { AxisNumber = 8, ExternalAxisType = EnumClass.RobotExternalAxisType.Mandrel, ParentRobot = parentRobot };

            viewModel.E2MaxPosition = 0;
            viewModel.E2MinPosition = 0;
            viewModel.E2Position = 0;
            viewModel.E2Units = RobotExternalAxis.ExternalAxisUnitsToString(axis.AxisUnits);

            AddPath.Instance.WorkSpace.Axis8Location = string.Empty;
            Redraw(sender, e);
        }

        /// <summary>
        /// Moves the selected external axis to the six values typed in the position boxes, measured
        /// against the world CPlane.
        /// </summary>
        private void SetPosition_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RobotExternalAxis axis;
                // Index 1 selects axis 8; index 0 and also -1 (no selection) fall through to axis
                // 7.
                if (AxisNumber.SelectedIndex == 1)
                {
                    axis = AddPath.Instance.WorkSpace.Axis8;
                }
                else
                {
                    axis = AddPath.Instance.WorkSpace.Axis7;
                }

                // double.TryParse uses the current culture, so the decimal separator typed must
                // match the system setting.
                var parsableX = double.TryParse(AxisX.Text, out var x);
                var parsableY = double.TryParse(AxisY.Text, out var y);
                var parsableZ = double.TryParse(AxisZ.Text, out var z);
                var parsableA = double.TryParse(AxisA.Text, out var a);
                var parsableB = double.TryParse(AxisB.Text, out var b);
                var parsableC = double.TryParse(AxisC.Text, out var c);

                // If any of the six boxes fails to parse, the method returns silently and nothing
                // is moved or redrawn.
                if (!(parsableX && parsableY && parsableZ && parsableA && parsableB && parsableC))
                {
                    return;
                }

                axis.SetAxisLocation(x, y, z, a, b, c, AddPath.Instance.WorkSpace.WorldAxis.CPlane.Plane, true);
                // For a linear track the robot root is placed on axis 7's RobotRootPlane with zero
                // offsets, so the robot follows the carriage; that plane is read from Axis7
                // whichever axis was selected.
                if (axis.ExternalAxisType == EnumClass.RobotExternalAxisType.LinearTrack)
                {
                    axis.ParentRobot.SetRobotRoot(0, 0, 0, 0, 0, 0, AddPath.Instance.WorkSpace.Axis7.RobotRootPlane);
                }

                Redraw(sender, e);
            }
            catch (Exception exception)
            {

                AddPath.ShowMessage(exception.ToString(), "Runtime Error Occured");
            }
        }

        /// <summary>
        /// Takes event-handler parameters only so it can be called from click handlers; both
        /// arguments are ignored.
        /// </summary>
        private void Redraw(object sender, RoutedEventArgs e)
        {
            AddPath.RedrawViews();
        }

        /// <summary>
        /// Switching between axis 7 and axis 8 reloads the position boxes from the newly selected
        /// axis.
        /// </summary>
        private void AxisNumber_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            GetExternalAxisPositionValues();
        }

        /// <summary>
        /// Always opens the axis editor for axis 7, the same way as the axis 7 edit button.
        /// </summary>
        private void DefineExternalAxisButton_Click(object sender, RoutedEventArgs e)
        {
            Window parentControl = Window.GetWindow(this);
            DefineExternalAxis addPanel = new DefineExternalAxis(viewModel, 7, parentControl);
            var defineExternalAxis = new Window()
            {
                Content = addPanel,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.CanMinimize,
                Topmost = true,
                Title = "Edit/Locate Robot External Axes",
                Background = Brushes.WhiteSmoke,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            defineExternalAxis.Closing += addPanel.DefineLinearAxis_Closing;

            parentControl.WindowState = WindowState.Minimized;
            defineExternalAxis.Show();
        }

        private void RefreshAxisPositionButton_Click(object sender, RoutedEventArgs e)
        {
            GetExternalAxisPositionValues();
        }

        /// <summary>
        /// Loads the robot model's own soft limits into the sliders; unlike ResetValues, which
        /// restores the workspace values captured when the panel opened.
        /// </summary>
        private void DefaultSoftLimits_Click(object sender, RoutedEventArgs e)
        {
            SoftMinA1Slider.Value = AddPath.Instance.WorkSpace.Robot.A1.SoftLimitMin;
            SoftMinA2Slider.Value = AddPath.Instance.WorkSpace.Robot.A2.SoftLimitMin;
            SoftMinA3Slider.Value = AddPath.Instance.WorkSpace.Robot.A3.SoftLimitMin;
            SoftMinA4Slider.Value = AddPath.Instance.WorkSpace.Robot.A4.SoftLimitMin;
            SoftMinA5Slider.Value = AddPath.Instance.WorkSpace.Robot.A5.SoftLimitMin;
            SoftMinA6Slider.Value = AddPath.Instance.WorkSpace.Robot.A6.SoftLimitMin;

            SoftMaxA1Slider.Value = AddPath.Instance.WorkSpace.Robot.A1.SoftLimitMax;
            SoftMaxA2Slider.Value = AddPath.Instance.WorkSpace.Robot.A2.SoftLimitMax;
            SoftMaxA3Slider.Value = AddPath.Instance.WorkSpace.Robot.A3.SoftLimitMax;
            SoftMaxA4Slider.Value = AddPath.Instance.WorkSpace.Robot.A4.SoftLimitMax;
            SoftMaxA5Slider.Value = AddPath.Instance.WorkSpace.Robot.A5.SoftLimitMax;
            SoftMaxA6Slider.Value = AddPath.Instance.WorkSpace.Robot.A6.SoftLimitMax;
        }

        /// <summary>
        /// Same as the soft limit defaults, but for the robot model's hard limits.
        /// </summary>
        private void DefaultHardLimits_Click(object sender, RoutedEventArgs e)
        {
            HardMinA1Slider.Value = AddPath.Instance.WorkSpace.Robot.A1.HardLimitMin;
            HardMinA2Slider.Value = AddPath.Instance.WorkSpace.Robot.A2.HardLimitMin;
            HardMinA3Slider.Value = AddPath.Instance.WorkSpace.Robot.A3.HardLimitMin;
            HardMinA4Slider.Value = AddPath.Instance.WorkSpace.Robot.A4.HardLimitMin;
            HardMinA5Slider.Value = AddPath.Instance.WorkSpace.Robot.A5.HardLimitMin;
            HardMinA6Slider.Value = AddPath.Instance.WorkSpace.Robot.A6.HardLimitMin;

            HardMaxA1Slider.Value = AddPath.Instance.WorkSpace.Robot.A1.HardLimitMax;
            HardMaxA2Slider.Value = AddPath.Instance.WorkSpace.Robot.A2.HardLimitMax;
            HardMaxA3Slider.Value = AddPath.Instance.WorkSpace.Robot.A3.HardLimitMax;
            HardMaxA4Slider.Value = AddPath.Instance.WorkSpace.Robot.A4.HardLimitMax;
            HardMaxA5Slider.Value = AddPath.Instance.WorkSpace.Robot.A5.HardLimitMax;
            HardMaxA6Slider.Value = AddPath.Instance.WorkSpace.Robot.A6.HardLimitMax;
        }


        /// <summary>
        /// Order matters: InitializeComponent must run first so the named controls exist, and
        /// InitValues runs before any control can change the limits, so the snapshot holds the
        /// values from opening time.
        /// </summary>
        public MoreRobotOptions(AddPathViewModel parentViewModel, int axisNo)
        {
            InitializeComponent();
            // The workspace object, not the view model, is the DataContext for the panel's
            // bindings.
            DataContext = AddPath.Instance.WorkSpace;
            viewModel = parentViewModel;

            InitValues();
            GetWorkSpaceValues();
            // This may also fill the position boxes, which needs the AxisNumber combo box already
            // created by InitializeComponent.
            CheckForLicenseType();

            // Only the expander whose number equals axisNo opens; for example axisNo 3 opens axis
            // 3 and collapses the other five, and a value outside 1 to 6 leaves all six collapsed.
            axis1Expander.IsExpanded = axisNo == 1;
            axis2Expander.IsExpanded = axisNo == 2;
            axis3Expander.IsExpanded = axisNo == 3;
            axis4Expander.IsExpanded = axisNo == 4;
            axis5Expander.IsExpanded = axisNo == 5;
            axis6Expander.IsExpanded = axisNo == 6;
        }

        /// <summary>
        /// Removes the host window from the application's list of open windows when it closes.
        /// </summary>
        public void MoreRobotOptions_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            AddPath.Instance.OpenWindows.Remove(Window.GetWindow(this));
        }

        /// <summary>
        /// Five license types enable the external axes tab and fill its position boxes; every other
        /// type disables the tab and leaves the boxes unfilled.
        /// </summary>
        private void CheckForLicenseType()
        {
            var type = AddPath.Instance.License.LicenseType;
            if (type is AddPathLicenseSpace.EnumClass.AddPathLicenseType.ExportPost or AddPathLicenseSpace.EnumClass.AddPathLicenseType.InspectionPost or
                     AddPathLicenseSpace.EnumClass.AddPathLicenseType.CenterlinePost or AddPathLicenseSpace.EnumClass.AddPathLicenseType.CenterlinePostExportPost or
                     AddPathLicenseSpace.EnumClass.AddPathLicenseType.Centerline)
            {
                ExternalAxesTab.IsEnabled = true;
                GetExternalAxisPositionValues();
            }
            else
            {
                ExternalAxesTab.IsEnabled = false;
            }
        }

        /// <summary>
        /// Fills the six position boxes from the selected axis: index 0 reads axis 7, while 1 and
        /// -1 read axis 8, which differs from SetPosition_Click, where -1 means axis 7.
        /// </summary>
        private void GetExternalAxisPositionValues()
        {
            try
            {
                RobotExternalAxis axis = AxisNumber.SelectedIndex == 0 ? AddPath.Instance.WorkSpace.Axis7 : AddPath.Instance.WorkSpace.Axis8;
                AxisX.Text = axis.PosX.ToString();
                AxisY.Text = axis.PosY.ToString();
                AxisZ.Text = axis.PosZ.ToString();
                AxisA.Text = axis.PosA.ToString();
                AxisB.Text = axis.PosB.ToString();
                AxisC.Text = axis.PosC.ToString();
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// The X1/Y1/Z1 workspace properties feed the max boxes and X2/Y2/Z2 feed the min boxes;
        /// GenerateWorkSpace_Click writes them back in the same pairing.
        /// </summary>
        private void GetWorkSpaceValues()
        {
            WorkspaceX.Text = AddPath.Instance.WorkSpace.WorkSpaceX.ToString();
            WorkspaceY.Text = AddPath.Instance.WorkSpace.WorkSpaceY.ToString();
            WorkspaceZ.Text = AddPath.Instance.WorkSpace.WorkSpaceZ.ToString();

            WorkspaceA.Text = AddPath.Instance.WorkSpace.WorkSpaceA.ToString();
            WorkspaceB.Text = AddPath.Instance.WorkSpace.WorkSpaceB.ToString();
            WorkspaceC.Text = AddPath.Instance.WorkSpace.WorkSpaceC.ToString();

            WorkspaceXmax.Text = AddPath.Instance.WorkSpace.WorkSpaceX1.ToString();
            WorkspaceYmax.Text = AddPath.Instance.WorkSpace.WorkSpaceY1.ToString();
            WorkspaceZmax.Text = AddPath.Instance.WorkSpace.WorkSpaceZ1.ToString();

            WorkspaceXmin.Text = AddPath.Instance.WorkSpace.WorkSpaceX2.ToString();
            WorkspaceYmin.Text = AddPath.Instance.WorkSpace.WorkSpaceY2.ToString();
            WorkspaceZmin.Text = AddPath.Instance.WorkSpace.WorkSpaceZ2.ToString();
        }

        /// <summary>
        /// Captures the workspace's current limits, not the robot model's defaults, so Reset
        /// returns to the state at opening time.
        /// </summary>
        private void InitValues()
        {
            initialHardA1Max = AddPath.Instance.WorkSpace.HardA1MaxLimit;
            initialHardA2Max = AddPath.Instance.WorkSpace.HardA2MaxLimit;
            initialHardA3Max = AddPath.Instance.WorkSpace.HardA3MaxLimit;
            initialHardA4Max = AddPath.Instance.WorkSpace.HardA4MaxLimit;
            initialHardA5Max = AddPath.Instance.WorkSpace.HardA5MaxLimit;
            initialHardA6Max = AddPath.Instance.WorkSpace.HardA6MaxLimit;
            initialHardA1Min = AddPath.Instance.WorkSpace.HardA1MinLimit;
            initialHardA2Min = AddPath.Instance.WorkSpace.HardA2MinLimit;
            initialHardA3Min = AddPath.Instance.WorkSpace.HardA3MinLimit;
            initialHardA4Min = AddPath.Instance.WorkSpace.HardA4MinLimit;
            initialHardA5Min = AddPath.Instance.WorkSpace.HardA5MinLimit;
            initialHardA6Min = AddPath.Instance.WorkSpace.HardA6MinLimit;
            initialSoftA1Max = AddPath.Instance.WorkSpace.SoftA1MaxLimit;
            initialSoftA2Max = AddPath.Instance.WorkSpace.SoftA2MaxLimit;
            initialSoftA3Max = AddPath.Instance.WorkSpace.SoftA3MaxLimit;
            initialSoftA4Max = AddPath.Instance.WorkSpace.SoftA4MaxLimit;
            initialSoftA5Max = AddPath.Instance.WorkSpace.SoftA5MaxLimit;
            initialSoftA6Max = AddPath.Instance.WorkSpace.SoftA6MaxLimit;
            initialSoftA1Min = AddPath.Instance.WorkSpace.SoftA1MinLimit;
            initialSoftA2Min = AddPath.Instance.WorkSpace.SoftA2MinLimit;
            initialSoftA3Min = AddPath.Instance.WorkSpace.SoftA3MinLimit;
            initialSoftA4Min = AddPath.Instance.WorkSpace.SoftA4MinLimit;
            initialSoftA5Min = AddPath.Instance.WorkSpace.SoftA5MinLimit;
            initialSoftA6Min = AddPath.Instance.WorkSpace.SoftA6MinLimit;
        }

        public void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        /// <summary>
        /// Writes the captured limits back into all 24 sliders; it sets slider values only and does
        /// not assign the workspace properties itself.
        /// </summary>
        private void ResetValues()
        {
            SoftMaxA1Slider.Value = initialSoftA1Max;
            SoftMaxA2Slider.Value = initialSoftA2Max;
            SoftMaxA3Slider.Value = initialSoftA3Max;
            SoftMaxA4Slider.Value = initialSoftA4Max;
            SoftMaxA5Slider.Value = initialSoftA5Max;
            SoftMaxA6Slider.Value = initialSoftA6Max;

            SoftMinA1Slider.Value = initialSoftA1Min;
            SoftMinA2Slider.Value = initialSoftA2Min;
            SoftMinA3Slider.Value = initialSoftA3Min;
            SoftMinA4Slider.Value = initialSoftA4Min;
            SoftMinA5Slider.Value = initialSoftA5Min;
            SoftMinA6Slider.Value = initialSoftA6Min;

            HardMaxA1Slider.Value = initialHardA1Max;
            HardMaxA2Slider.Value = initialHardA2Max;
            HardMaxA3Slider.Value = initialHardA3Max;
            HardMaxA4Slider.Value = initialHardA4Max;
            HardMaxA5Slider.Value = initialHardA5Max;
            HardMaxA6Slider.Value = initialHardA6Max;

            HardMinA1Slider.Value = initialHardA1Min;
            HardMinA2Slider.Value = initialHardA2Min;
            HardMinA3Slider.Value = initialHardA3Min;
            HardMinA4Slider.Value = initialHardA4Min;
            HardMinA5Slider.Value = initialHardA5Min;
            HardMinA6Slider.Value = initialHardA6Min;
        }

        /// <summary>
        /// Restores the captured limits before closing, so slider edits made in this session are
        /// undone.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            ResetValues();
            Window.GetWindow(this).Close();
        }

        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            ResetValues();
        }

        /// <summary>
        /// Closes without calling ResetValues, so the current slider values stay, unlike Cancel.
        /// </summary>
        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).Close(); 
        }

        /// <summary>
        /// All twelve boxes must parse; the || chain stops at the first failure, shows one message
        /// and writes nothing to the workspace.
        /// </summary>
        private void GenerateWorkSpace_Click(object sender, RoutedEventArgs e)
        {
            if(!double.TryParse(WorkspaceXmin.Text, out var x2) || !double.TryParse(WorkspaceXmax.Text, out var x1) || !double.TryParse(WorkspaceYmin.Text, out var y2) || !double.TryParse(WorkspaceYmax.Text, out var y1) || !double.TryParse(WorkspaceZmin.Text, out var z2) || !double.TryParse(WorkspaceZmax.Text, out var z1) || !double.TryParse(WorkspaceX.Text, out var X) || !double.TryParse(WorkspaceY.Text, out var Y) || !double.TryParse(WorkspaceZ.Text, out var Z) || !double.TryParse(WorkspaceA.Text, out var A) || !double.TryParse(WorkspaceB.Text, out var B) || !double.TryParse(WorkspaceC.Text, out var C))
            {
                AddPath.ShowMessage("One or more workspace limit values invalid", "Something went wrong");
                return;
            }

            // Values are stored before the box is generated; for example min X "-500" and max X
            // "500" become WorkSpaceX2 = -500 and WorkSpaceX1 = 500.
            AddPath.Instance.WorkSpace.WorkSpaceX = X;
            AddPath.Instance.WorkSpace.WorkSpaceY = Y;
            AddPath.Instance.WorkSpace.WorkSpaceZ = Z;
            AddPath.Instance.WorkSpace.WorkSpaceA = A;
            AddPath.Instance.WorkSpace.WorkSpaceB = B;
            AddPath.Instance.WorkSpace.WorkSpaceC = C;
            AddPath.Instance.WorkSpace.WorkSpaceX2 = x2;
            AddPath.Instance.WorkSpace.WorkSpaceX1 = x1;
            AddPath.Instance.WorkSpace.WorkSpaceY2 = y2;
            AddPath.Instance.WorkSpace.WorkSpaceY1 = y1;
            AddPath.Instance.WorkSpace.WorkSpaceZ2 = z2;
            AddPath.Instance.WorkSpace.WorkSpaceZ1 = z1;

            // If generation fails, the new values stay stored, but the workspace is not shown and
            // the views are not redrawn.
            if (!AddPath.Instance.WorkSpace.GenerateWorkSpaceBox())
            {
                AddPath.ShowMessage("Could not generate workspace box", "Something went wrong");
                return;
            }
            AddPath.Instance.WorkSpace.ShowWorkSpace = true;

            AddPath.RedrawViews();
        }
    }
}
