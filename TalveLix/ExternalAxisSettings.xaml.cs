/*
 * Edits the workspace's two external axes: combo index 0 maps to Axis7 and index 1 to Axis8.
 * Changing the selection points selectedExtAxis at that axis and binds it. It also fills the limit
 * text boxes, shows the controls for its type and hands it to a display conduit that draws it in
 * the viewports. Limits typed in are applied by a button, which clamps soft limits into the hard
 * range and passes hard limits to the view model. Closing disables the conduit, restores the
 * parent window and removes this window from the open-windows list.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Rhino.Geometry;

namespace TalveLix
{
    /// <summary>
    /// Interaction logic for ExternalAxisSettings.xaml
    /// </summary>
    public partial class ExternalAxisSettings : UserControl
    {
        /// <summary>
        /// Axis currently edited; it is shared with the display conduit and set to null on closing.
        /// </summary>
        RobotExternalAxis selectedExtAxis;
        /// <summary>
        /// Conduit that draws the selected axis; it gets the axis by direct assignment on every
        /// selection change.
        /// </summary>
        ExternalAxisSettingsDisplayConduit display;
        Window parentWindow;

        public ExternalAxisSettings(Window parent, int selectedAxes)
        {
            InitializeComponent();
            // Speed and acceleration sliders stay bound to their own axis whatever the selection.
            E1SpeedSlider.DataContext = E1AccelerationSlider.DataContext = AddPath.Instance.WorkSpace.Axis7;
            E2SpeedSlider.DataContext = E2AccelerationSlider.DataContext = AddPath.Instance.WorkSpace.Axis8;
            AxisNumberComboBox.SelectedIndex = 0;
            display = new ExternalAxisSettingsDisplayConduit(ref selectedExtAxis);
            parentWindow = parent;
            // Only 0 or 1 is taken from the caller; any other value leaves the first entry
            // selected.
            if (selectedAxes == 0 || selectedAxes == 1)
            {
                AxisNumberComboBox.SelectedIndex = selectedAxes;
            }
        }

        private void AxisNumberComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Index 1 selects Axis8; every other index, including -1, falls back to Axis7.
                if (AxisNumberComboBox.SelectedIndex == 1)
                {
                    selectedExtAxis = AddPath.Instance.WorkSpace.Axis8;
                }
                else
                {
                    selectedExtAxis = AddPath.Instance.WorkSpace.Axis7;
                }

                DataContext = selectedExtAxis;

                // Limits are shown rounded to two decimals, e.g. 1234.5678 shows as 1234.57.
                // Applying limits parses this text, so the rounded value is what gets stored.
                SoftMinLim.Text = Math.Round(selectedExtAxis.SoftLimitMin, 2).ToString();
                SoftMaxLim.Text = Math.Round(selectedExtAxis.SoftLimitMax, 2).ToString();
                HardMinLim.Text = Math.Round(selectedExtAxis.HardLimitMin, 2).ToString();
                HardMaxLim.Text = Math.Round(selectedExtAxis.HardLimitMax, 2).ToString();

                //Show and hide selected controls. SoftLimit is not dependent on external axis type

                if (selectedExtAxis.ExternalAxisType == EnumClass.RobotExternalAxisType.LinearTrack)
                {

                    // A linear track shows the IK min/max and fix-TCP-when-jog controls and hides
                    // bias angle; every other axis type shows the reverse.
                    E1BiasAngle.Visibility = Visibility.Hidden;
                    E1BiasAngleSlider.Visibility = Visibility.Hidden;
                    E1BiasAngleText.Visibility = Visibility.Hidden;

                    E1IKMax.Visibility = Visibility.Visible;
                    E1IKMaxSlider.Visibility = Visibility.Visible;
                    E1IKMaxText.Visibility = Visibility.Visible;

                    E1IKMin.Visibility = Visibility.Visible;
                    E1IKMinSlider.Visibility = Visibility.Visible;
                    E1IKMinText.Visibility = Visibility.Visible;

                    E1FixTCPWhenJog.Visibility = Visibility.Visible;
                    E1FixTCPWhenJogText.Visibility = Visibility.Visible;
                }
                else
                {
                    E1BiasAngle.Visibility = Visibility.Visible;
                    E1BiasAngleSlider.Visibility = Visibility.Visible;
                    E1BiasAngleText.Visibility = Visibility.Visible;

                    E1IKMax.Visibility = Visibility.Hidden;
                    E1IKMaxSlider.Visibility = Visibility.Hidden;
                    E1IKMaxText.Visibility = Visibility.Hidden;

                    E1IKMin.Visibility = Visibility.Hidden;
                    E1IKMinSlider.Visibility = Visibility.Hidden;
                    E1IKMinText.Visibility = Visibility.Hidden;

                    E1FixTCPWhenJog.Visibility = Visibility.Hidden;
                    E1FixTCPWhenJogText.Visibility = Visibility.Hidden;
                }

                // Hands the new axis to the conduit so the next redraw shows it.
                display.externalAxis = selectedExtAxis;

                AddPath.RedrawViews();
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// The conduit is disabled before the redraw, so the axis preview disappears from the
        /// viewports.
        /// </summary>
        public void ExternalAxisSettings_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                selectedExtAxis = null;
                display.Enabled = false;
                display = null;
                AddPath.RedrawViews();
                if (parentWindow != null)
                {
                    // Brings the parent window back to normal size.
                    parentWindow.WindowState = WindowState.Normal;
                }
                // Removes the hosting window from the application's list of open windows.
                AddPath.Instance.OpenWindows.Remove(Window.GetWindow(this));
            }
            catch (Exception)
            { }
        }

        private void Redraw(object sender, RoutedEventArgs e)
        {
            AddPath.RedrawViews();
        }

        /// <summary>
        /// Redraws on every slider move so the viewport preview follows the value.
        /// </summary>
        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            AddPath.RedrawViews();
        }

        private void AxisNumberComboBox_DropDownOpened(object sender, EventArgs e)
        {
            // Re-checked each time the list opens, so the Axis8 entry is enabled only while Axis8
            // is valid.
            Axis8ComboBoxItem.IsEnabled = AddPath.Instance.WorkSpace.Axis8.IsValid;
        }

        private void SetAxisLimits_Click(object sender, RoutedEventArgs e)
        {
            // If any of the four fields fails to parse, nothing changes and no message is shown.
            if (!(Double.TryParse(SoftMinLim.Text, out double sMin) &&
            Double.TryParse(SoftMaxLim.Text, out double sMax) &&
            Double.TryParse(HardMinLim.Text, out double hMin) &&
            Double.TryParse(HardMaxLim.Text, out double hMax)))
            {
                return;
            }

            // Soft limits are clamped inside the hard limits: soft -100..5000 with hard 0..4000
            // gives soft 0..4000, and the text boxes show the clamped values.
            selectedExtAxis.SoftLimitMin = Math.Max(sMin, hMin);
            SoftMinLim.Text = selectedExtAxis.SoftLimitMin.ToString();
            selectedExtAxis.SoftLimitMax = Math.Min(sMax, hMax);
            SoftMaxLim.Text = selectedExtAxis.SoftLimitMax.ToString();
            selectedExtAxis.HardLimitMin = hMin;
            selectedExtAxis.HardLimitMax = hMax;

            // Axis number 7 updates the view model's E1 range; any other number updates E2.
            if (selectedExtAxis.AxisNumber == 7)
            {
                AddPath.Instance.AddPathViewModel.E1MinPosition = hMin;
                AddPath.Instance.AddPathViewModel.E1MaxPosition = hMax;
                // These sliders take the typed sMin and sMax before clamping; in the example above
                // their minimum becomes -100.
                StartingPositionTextSlider.Minimum = E1IKMinSlider.Minimum = E1IKMaxSlider.Minimum = sMin;
                StartingPositionTextSlider.Maximum = E1IKMinSlider.Maximum = E1IKMaxSlider.Maximum = sMax;
            }
            else
            {
                AddPath.Instance.AddPathViewModel.E2MinPosition = hMin;
                AddPath.Instance.AddPathViewModel.E2MaxPosition = hMax;
            }
            AddPath.RedrawViews();
        }
    }
}
