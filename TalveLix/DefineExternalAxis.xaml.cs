using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Rhino.Collections;
using Rhino.Geometry;
using Rhino.UI;

namespace TalveLix
{
    /// <summary>
    /// Interaction logic for DefineExternalAxis.xaml
    /// Defines or edits external axis 7 or 8 (moving and static meshes, locating, robot base and motion planes, limits)
    /// and saves it as an AddPath Robot External Axis file (*.addea).
    /// </summary>
    public partial class DefineExternalAxis : UserControl
    {
        #region Private Members

        private readonly AddPathViewModel viewModel;
        private readonly int axisNumber;
        private readonly Window parentWindow;
        /// <summary>
        /// The display and CopyAxis work on this object, so it must stay the same instance for
        /// edits to show in the views.
        /// </summary>
        private RobotExternalAxis newExternalAxis;
        private DefineExternalAxisDisplayConduit display;

        #endregion

        /// <summary>
        /// Opens the definition of an external axis. If the axis is loaded in the workspace, its definition is edited,
        /// else a new axis is defined.
        /// </summary>
        /// <param name="vm">View model of the panel</param>
        /// <param name="axisNumber">7 or 8</param>
        /// <param name="parentOrNull">Window that opened this one, restored when this one closes; null if none</param>
        public DefineExternalAxis(AddPathViewModel vm, int axisNumber, Window parentOrNull)
        {
            InitializeComponent();
            viewModel = vm;
            this.axisNumber = axisNumber;
            parentWindow = parentOrNull;

            newExternalAxis = new RobotExternalAxis { AxisNumber = axisNumber };
            // Any number other than 8 reads Axis7.
            RobotExternalAxis loadedAxis = axisNumber == 8 ? AddPath.Instance.WorkSpace.Axis8 : AddPath.Instance.WorkSpace.Axis7;
            if (loadedAxis != null && loadedAxis.IsValid)
            {
                // Send the axis to its zero position, so that its moving objects are copied where the definition has them
                viewModel.DoForwardKinameticsExternalAxis(axisNumber, 0);
                CopyAxis(loadedAxis);
            }

            AxisNumberText.Text = string.Format("Axis {0}", axisNumber);
            // None is not offered, so the user can only pick a real axis type.
            foreach (EnumClass.RobotExternalAxisType type in Enum.GetValues(typeof(EnumClass.RobotExternalAxisType)))
            {
                if (type != EnumClass.RobotExternalAxisType.None)
                {
                    AxisTypeComboBox.Items.Add(type);
                }
            }
            ShowAxisValues();

            // Created after the copy, so it draws the copied axis. It stays hidden until it is
            // enabled.
            display = new DefineExternalAxisDisplayConduit(ref newExternalAxis);
            display.Enabled = true;
            AddPath.RedrawViews();
        }

        /// <summary>
        /// Copies an axis into the edited one. The edited axis stays the same object, as the display holds it.
        /// </summary>
        /// <param name="source">Axis to copy</param>
        private void CopyAxis(RobotExternalAxis source)
        {
            newExternalAxis.CopyFrom(source);

            // the static meshes are shared by CopyFrom, the edited axis gets its own
            RhinoList<Mesh> baseGeometries = new RhinoList<Mesh>();
            foreach (Mesh mesh in source.BaseGeometries)
            {
                baseGeometries.Add(mesh.DuplicateMesh());
            }
            newExternalAxis.BaseGeometries = baseGeometries;

            // the location of the axis in the cell
            newExternalAxis.PosX = source.PosX;
            newExternalAxis.PosY = source.PosY;
            newExternalAxis.PosZ = source.PosZ;
            newExternalAxis.PosA = source.PosA;
            newExternalAxis.PosB = source.PosB;
            newExternalAxis.PosC = source.PosC;
        }

        /// <summary>
        /// Shows the type and limits of the edited axis
        /// </summary>
        private void ShowAxisValues()
        {
            // Setting SelectedItem raises SelectionChanged, which writes the same type back to the
            // axis.
            AxisTypeComboBox.SelectedItem = newExternalAxis.ExternalAxisType;
            RobotRootButton.IsEnabled = newExternalAxis.ExternalAxisType == EnumClass.RobotExternalAxisType.LinearTrack;
            LimitUnits.Text = RobotExternalAxis.ExternalAxisUnitsToString(newExternalAxis.AxisUnits);

            // Limits are shown rounded to 2 decimals, and Save parses the text back. A stored
            // 12.3456 is saved as 12.35 unless it is retyped.
            SoftMinLim.Text = Math.Round(newExternalAxis.SoftLimitMin, 2).ToString();
            SoftMaxLim.Text = Math.Round(newExternalAxis.SoftLimitMax, 2).ToString();
            HardMinLim.Text = Math.Round(newExternalAxis.HardLimitMin, 2).ToString();
            HardMaxLim.Text = Math.Round(newExternalAxis.HardLimitMax, 2).ToString();
        }

        private void AxisTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Also rejects a null selection, which fails the type pattern.
            if (!(AxisTypeComboBox.SelectedItem is EnumClass.RobotExternalAxisType type))
            {
                return;
            }

            // A linear track carries the robot, so only it has a robot base plane; its units are mm, else degrees
            newExternalAxis.ExternalAxisType = type;
            RobotRootButton.IsEnabled = type == EnumClass.RobotExternalAxisType.LinearTrack;
            LimitUnits.Text = RobotExternalAxis.ExternalAxisUnitsToString(newExternalAxis.AxisUnits);
            AddPath.RedrawViews();
        }

        #region Selection in Rhino

        private void MovingObjectsButton_Click(object sender, RoutedEventArgs e)
        {
            newExternalAxis.SelectMovingObjects();
            AddPath.RedrawViews();
        }

        private void StaticObjectsButton_Click(object sender, RoutedEventArgs e)
        {
            newExternalAxis.SelectStaticObjects();
            AddPath.RedrawViews();
        }

        private void AxisOriginButton_Click(object sender, RoutedEventArgs e)
        {
            newExternalAxis.SelectAxisOrigin();
            AddPath.RedrawViews();
        }

        private void RobotRootButton_Click(object sender, RoutedEventArgs e)
        {
            newExternalAxis.SelectRobotRootPosition();
            AddPath.RedrawViews();
        }

        private void MotionReferenceButton_Click(object sender, RoutedEventArgs e)
        {
            newExternalAxis.SelectMotionReference();
            AddPath.RedrawViews();
        }

        #endregion

        #region Save

        private void SaveAsButton_Click(object sender, RoutedEventArgs e)
        {
            // TryParse uses the current culture's number format. Nothing is assigned unless all
            // four parse.
            if (!(Double.TryParse(SoftMinLim.Text, out double sMin) &&
                Double.TryParse(SoftMaxLim.Text, out double sMax) &&
                Double.TryParse(HardMinLim.Text, out double hMin) &&
                Double.TryParse(HardMaxLim.Text, out double hMax)))
            {
                AddPath.ShowMessage("One or more axis limits are invalid", "");
                return;
            }
            // Soft limits are kept inside the hard ones. With soft -10..500 and hard -5..400, soft
            // becomes -5..400.
            newExternalAxis.SoftLimitMin = Math.Max(sMin, hMin);
            newExternalAxis.SoftLimitMax = Math.Min(sMax, hMax);
            newExternalAxis.HardLimitMin = hMin;
            newExternalAxis.HardLimitMax = hMax;
            // Shows the clamped soft values unrounded. The hard texts already hold what was
            // stored.
            SoftMinLim.Text = newExternalAxis.SoftLimitMin.ToString();
            SoftMaxLim.Text = newExternalAxis.SoftLimitMax.ToString();

            // The limits above are already on the edited axis even when the save stops here.
            if (newExternalAxis.RailGeometries == null || newExternalAxis.RailGeometries.Count == 0)
            {
                AddPath.ShowMessage("Moving objects of the axis are not selected", "");
                return;
            }

            try
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog
                {
                    DefaultExt = ".addea",
                    Filter = "AddPath Robot External Axis (*.addea) | *.addea",
                    InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                };
                // A cancelled dialog returns false, and nothing is saved.
                if (saveFileDialog.ShowSaveDialog() && !string.IsNullOrEmpty(saveFileDialog.FileName))
                {
                    // Opened from the robot options the axis is set up for this cell, from the Developer tab it is only saved
                    if (RobotExternalAxis.SaveRobotExternalAxis(saveFileDialog.FileName, ref newExternalAxis) && parentWindow != null)
                    {
                        // Loads the saved file into the cell only when the save succeeded.
                        viewModel.LoadExternalAxis(axisNumber, saveFileDialog.FileName);
                    }
                    AddPath.RedrawViews();
                }
            }
            catch (Exception ex)
            {
                AddPath.ShowMessage(ex.ToString(), "Runtime Error Occured");
            }
        }

        #endregion

        /// <summary>
        /// Hides the display of the edited axis and restores the window that opened this one
        /// </summary>
        public void DefineLinearAxis_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                // The display is disabled before the redraw, so the edited meshes and planes
                // vanish from the views.
                display.Enabled = false;
                display = null;
                AddPath.RedrawViews();
                if (parentWindow != null)
                {
                    parentWindow.WindowState = WindowState.Normal;
                }
                // Window.GetWindow finds the window hosting this control. That is the one
                // registered in OpenWindows.
                AddPath.Instance.OpenWindows.Remove(Window.GetWindow(this));
            }
            catch (Exception)
            { }
        }
    }
}
