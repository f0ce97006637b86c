/*
 * A WPF panel that edits one Pass: where it starts and ends along the layup, its frame spacing and
 * curvature tolerance, and the rotation and external-axis sync settings of its robot frames. The
 * constructor binds the panel to the pass and sets the slider ranges offset by the layup's runway
 * length. It also enables an EditPassDisplayConduit that holds a reference to the panel, and it
 * fills two list boxes that split the frames by their IsSelected flag. Most slider and selection
 * handlers only redraw. Values reach the pass through XAML bindings, the Apply buttons, the
 * frame-distance commit handlers and the list add/remove buttons. Closing the host window disables
 * the conduit and removes the window from AddPath.Instance.OpenWindows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Rhino;
using Rhino.FileIO;
using Rhino.Geometry;
using System.Windows.Threading;

namespace TalveLix
{
    /// <summary>
    /// Interaction logic for MorePassOptions.xaml
    /// </summary>
    public partial class MorePassOptions : UserControl
    {
        /// <summary>
        /// The pass under edit, also used as the DataContext, so XAML bindings on this panel read
        /// and write it directly.
        /// </summary>
        public Pass ParentPass;
        /// <summary>
        /// Enabled in the constructor and disabled only in Window_Closing, so the pass preview is
        /// drawn only while this panel's window is open.
        /// </summary>
        readonly EditPassDisplayConduit passDisplay;

        /// <summary>
        /// The pass must already sit in a layer inside a layup, because ParentLayer.ParentLayup is
        /// dereferenced unconditionally.
        /// </summary>
        public MorePassOptions(Pass p)
        {
            ParentPass = p;
            InitializeComponent();

            DataContext = ParentPass;
            // Both sliders span runway to runway plus layup length: with a runway of 100 and a
            // layup length of 500 they run from 100 to 600.
            PassStartSlider.Minimum = p.ParentLayer.ParentLayup.RunwayLength;
            PassEndSlider.Minimum = p.ParentLayer.ParentLayup.RunwayLength;

            PassStartSlider.Maximum = ParentPass.LayupLength + p.ParentLayer.ParentLayup.RunwayLength;
            PassEndSlider.Maximum = ParentPass.LayupLength + p.ParentLayer.ParentLayup.RunwayLength;

            // The end is set first so that the start handler's clamp, which caps start at end
            // minus the minimum pass length, is measured against the pass's real end.
            PassEndSlider.Value = ParentPass.EndPointLength;
            PassStartSlider.Value = ParentPass.StartPointLength;
            FrameDistanceSlider.Value = ParentPass.FrameDistance;
            CurvatureTolerence.Value = ParentPass.MaxAllowedCurvatureChange;

            MorePassOptions self = this;
            // The conduit takes the panel by ref, and this cannot be passed by ref inside a class,
            // so a local copy is passed instead.
            passDisplay = new EditPassDisplayConduit(ref self) { Enabled = true };

            // The spinner's upper bound is the last frame index, or 0 when the pass has no frames.
            RobotFrameNumber.Maximum = ParentPass.RobotFramesList.Count > 0 ? ParentPass.RobotFramesList.Count - 1 : 0;

            if (ParentPass.RobotFramesList.Count > 0)
            {
                FrameRotationZ.DataContext = FrameRotationY.DataContext = FrameRotationX.DataContext = FrameTypeTextBox.DataContext = ParentPass.RobotFramesList[(int)RobotFrameNumber.Value];
            }
            // If this reset changes the value, RobotFrameNumber_ValueChanged rebinds the frame
            // controls to frame 0.
            RobotFrameNumber.Value = 0;
            PopulateAllFramesListBox();


            // Hidden rather than Collapsed, so the external-axis controls keep their layout space
            // when unavailable.
            if (AddPath.Instance.CanUseExternalAxis)
            {
                ExternalAxisUI.Visibility = Visibility.Visible;
            }
            else
            {
                ExternalAxisUI.Visibility = Visibility.Hidden;
            }

            RedrawViews();
        }

        /// <summary>
        /// Keeps start at least MinimumPassLength below end. For example, with end 400 and a
        /// minimum of 50, a start of 380 is pulled back to 350. Reassigning Value re-raises the
        /// event, but the second call finds it already within bounds.
        /// </summary>
        private void PassStartSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            PassStartSlider.Value = Math.Min(PassEndSlider.Value - ParentPass.ParentLayer.ParentLayup.MinimumPassLength, PassStartSlider.Value);
            Redraw();
        }

        /// <summary>
        /// Mirror of the start clamp: with start 200 and a minimum of 50, an end of 230 is pushed
        /// up to 250. Neither slider writes to the pass until ApplyButton_Click.
        /// </summary>
        private void PassEndSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            PassEndSlider.Value = Math.Max(PassEndSlider.Value, PassStartSlider.Value + ParentPass.ParentLayer.ParentLayup.MinimumPassLength);
            Redraw();
        }

        private void Redraw()
        {
            AddPath.RedrawViews();
        }

        /// <summary>
        /// Each item shows the frame number and keeps it in Tag, which the list handlers later use
        /// to find the frame. Only AllFramesListBox is cleared here, and the constructor is the
        /// only caller.
        /// </summary>
        private void PopulateAllFramesListBox()
        {
            try
            {
                AllFramesListBox.Items.Clear();
                for (int frameindex = 0; frameindex < ParentPass.RobotFramesList.Count; frameindex++)
                {
                    ListBoxItem fr = new ListBoxItem { Content = string.Format("Frame {0}", ParentPass.RobotFramesList[frameindex].FrameNumber), Tag = ParentPass.RobotFramesList[frameindex].FrameNumber };
                    if (ParentPass.RobotFramesList[frameindex].IsSelected)
                    {
                        SelectedFrameListBox.Items.Add(fr);
                    }
                    else
                    {
                        AllFramesListBox.Items.Add(fr);
                    }
                }
            }
            catch (Exception)
            {
                //don't care
            }
        }

        /// <summary>
        /// The conduit is disabled before the redraw so the preview disappears from the viewports,
        /// then the host window is removed from the open-window list.
        /// </summary>
        public void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            passDisplay.Enabled = false;
            Redraw();
            AddPath.Instance.OpenWindows.Remove(Window.GetWindow(this));
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).Close();
        }

        /// <summary>
        /// Copies the slider values into the pass and replans it with the new bounds.
        /// </summary>
        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            ParentPass.StartPointLength = this.PassStartSlider.Value;
            ParentPass.EndPointLength = this.PassEndSlider.Value;

            ParentPass.ReplanPass();
            var layNo = ParentPass.ParentLayer.ParentLayup.LayupNumber;
            var layerNo = ParentPass.ParentLayer.LayerNumber;

            Redraw();
        }

        private void CurrentFramePlus_Click(object sender, RoutedEventArgs e)
        {
            // Stops at the last frame index; the minus button below stops at 0.
            RobotFrameNumber.Value = Math.Min(ParentPass.RobotFramesList.Count - 1, RobotFrameNumber.Value + 1);
        }

        private void CurrentFrameMinus_Click(object sender, RoutedEventArgs e)
        {
            RobotFrameNumber.Value = Math.Max(0, RobotFrameNumber.Value - 1);
        }

        /// <summary>
        /// Rebinds only in single-frame mode (index 0). In multi-frame mode these controls are
        /// bound to the panel itself and must keep the values that will be applied to many frames.
        /// The sync checkboxes follow FrameTypeTextBox, so they bind to the same frame. Also called
        /// with null arguments from TransformationMode_SelectionChanged.
        /// </summary>
        private void RobotFrameNumber_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (ParentPass.RobotFramesList.Count > 0 && TransformationMode.SelectedIndex == 0)
            {
                FrameRotationZ.DataContext = FrameRotationY.DataContext = FrameRotationX.DataContext = FrameTypeTextBox.DataContext = ParentPass.RobotFramesList[(int)RobotFrameNumber.Value];
                SyncE1.DataContext = SyncE2.DataContext = FrameTypeTextBox.DataContext;
            }

            

            Redraw(sender, e);
        }

        private void Redraw(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            RedrawViews();
        }

        /// <summary>
        /// When the update-robot box is checked, the robot is jogged to the current frame's plane
        /// and the returned message is discarded. If no robot is loaded or there are no frames, it
        /// returns without redrawing at all. The null-conditional tolerates the checkbox not
        /// existing yet.
        /// </summary>
        private void RedrawViews()
        {
            if (UpdateRobotCheckBox?.IsChecked == true)
            {
                if (!AddPath.Instance.WorkSpace.IsRobotLoaded || ParentPass.RobotFramesList.Count == 0)
                    return;
                var plane = ParentPass.RobotFramesList[(int)RobotFrameNumber.Value];
                var pose = new RobotPose { CartesianPlane = plane };
                AddPath.Instance.AddPathViewModel.JogToPosition(pose, true, true, out string robotmsg);
            }
            else
            {
                AddPath.RedrawViews();
            }

        }


        private void UpdateRobotCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            RedrawViews();
        }

        /// <summary>
        /// Selects every entry, then reuses the remove handler so both paths clear IsSelected the
        /// same way.
        /// </summary>
        private void ClearFrameList_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SelectedFrameListBox.SelectAll();

                RemoveFrameList_Click(sender, e);
            }
            catch (Exception)
            {
                //don't care.   
            }
        }

        /// <summary>
        /// Works in two phases: it first puts copies back into AllFramesListBox, then removes the
        /// originals and clears IsSelected. Copies are needed because a ListBoxItem can have only
        /// one parent.
        /// </summary>
        private void RemoveFrameList_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var selectedItems = SelectedFrameListBox.SelectedItems;
                if (selectedItems.Count <= 0) return;
                //First add back to all frames list.
                for (int i = 0; i < selectedItems.Count; i++)
                {
                    var item = selectedItems[i] as ListBoxItem;
                    if (item != null)
                    {
                        ListBoxItem listbox = new ListBoxItem { Content = item.Content, Tag = item.Tag };

                        // A frame goes directly after its predecessor: frame 7 is placed after
                        // frame 6, or at the top if frame 6 is absent.
                        var whereToInsert = 0;
                        for (int j = 0; j < AllFramesListBox.Items.Count; j++)
                        {
                            var allItem = AllFramesListBox.Items[j] as ListBoxItem;
                            if (allItem != null)
                            {
                                if ((int)item.Tag - 1 == (int)allItem.Tag)
                                {
                                    whereToInsert = j + 1;
                                    break;
                                }
                            }
                        }

                        AllFramesListBox.Items.Insert(whereToInsert, listbox);
                    }
                }

                //Then remove them from selected frame list
                for (int i = selectedItems.Count - 1; i >= 0; i--)
                {
                    int frNo = (int)(selectedItems[i] as ListBoxItem).Tag;
                    var index = ParentPass.RobotFramesList.FindIndex(f => f.FrameNumber == frNo);
                    SelectedFrameListBox.Items.Remove(selectedItems[i]);
                    if (index >= 0)
                        ParentPass.RobotFramesList[index].IsSelected = false;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Marks each matched frame selected and appends a copy to the end of SelectedFrameListBox,
        /// in selection order rather than frame order. Items whose frame is not found are still
        /// removed from AllFramesListBox.
        /// </summary>
        private void AddFrameToList_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var selectedItems = AllFramesListBox.SelectedItems;
                for (int i = 0; i < selectedItems.Count; i++)
                {
                    var item = selectedItems[i] as ListBoxItem;
                    if (item != null)
                    {
                        ListBoxItem listbox = new ListBoxItem { Content = item.Content, Tag = item.Tag };
                        var index = ParentPass.RobotFramesList.FindIndex(f => f.FrameNumber == (int)item.Tag);
                        if (index >= 0)
                        {
                            ParentPass.RobotFramesList[index].IsSelected = true;

                            SelectedFrameListBox.Items.Add(listbox);
                        }
                    }
                }

                for (int i = selectedItems.Count - 1; i >= 0; i--)
                {
                    AllFramesListBox.Items.Remove(selectedItems[i]);
                }
            }
            catch (Exception ex)
            {
                AddPath.ShowMessage(ex.ToString(), "AddFrameToList_Click()");
            }

        }

        /// <summary>
        /// Index 1 switches to multi-frame editing, and any other index to single-frame editing. In
        /// multi-frame mode the rotation and sync controls are bound to the panel, so editing them
        /// changes no frame until an Apply button is pressed.
        /// </summary>
        private void TransformationMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                switch (TransformationMode.SelectedIndex)
                {
                    case 0:
                    default:
                        {
                            ApplyListRotations.Visibility = Visibility.Hidden;
                            MultiFrameControlUI.Visibility = Visibility.Hidden;
                            SingleFrameControlUI.Visibility = Visibility.Visible;
                            ApplySyncStatus.Visibility = Visibility.Hidden;
                            // Rebinds the controls to the current frame when returning from
                            // multi-frame mode.
                            RobotFrameNumber_ValueChanged(sender, null);
                            break;
                        }
                    case 1:
                        {
                            FrameRotationZ.DataContext = FrameRotationY.DataContext = FrameRotationX.DataContext = FrameTypeTextBox.DataContext = SyncE1.DataContext = SyncE2.DataContext = this;
                            // The reset happens after the rebinding above, so the zeros and
                            // checked states are not written into a frame.
                            FrameRotationZ.Value = FrameRotationY.Value = FrameRotationX.Value = 0;
                            SyncE1.IsChecked = SyncE2.IsChecked = true;

                            ApplyListRotations.Visibility = Visibility.Visible;
                            MultiFrameControlUI.Visibility = Visibility.Visible;
                            SingleFrameControlUI.Visibility = Visibility.Hidden;
                            ApplySyncStatus.Visibility = Visibility.Visible;
                            break;
                        }
                }
            }
            catch (Exception)
            {
                //don't care
            }
        }

        /// <summary>
        /// One handler serves both multi-frame buttons, told apart by e.Source. Rotations overwrite
        /// each frame's values rather than adding to them. Any exception silently stops the loop,
        /// leaving earlier frames already changed.
        /// </summary>
        private void ApplyListRotations_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var senderbtn = e.Source as Button;
                if (senderbtn == null)
                    return;
                foreach (ListBoxItem item in SelectedFrameListBox.Items)
                {
                    // The Tag holds a frame number and is used here directly as the index into
                    // RobotFramesList.
                    var fno = (int)item.Tag;
                    if (senderbtn == ApplyListRotations)
                    {
                        ParentPass.RobotFramesList[fno].Rotx = FrameRotationX.Value;
                        ParentPass.RobotFramesList[fno].Roty = FrameRotationY.Value;
                        ParentPass.RobotFramesList[fno].Rotz = FrameRotationZ.Value;
                    }
                    else if (senderbtn == ApplySyncStatus)
                    {
                        // An indeterminate checkbox (null) keeps the frame's existing flag.
                        ParentPass.RobotFramesList[fno].SyncAxis7 = SyncE1.IsChecked ?? ParentPass.RobotFramesList[fno].SyncAxis7;
                        ParentPass.RobotFramesList[fno].SyncAxis8 = SyncE2.IsChecked ?? ParentPass.RobotFramesList[fno].SyncAxis8;
                    }
                }
                RedrawViews();
            }
            catch (Exception)
            {
                //don't care
            }
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Redraw();
        }

        private void AllFramesListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var source = e.Source as ListBox;
            if (source == null)
                return;

            var selectedItem = source.SelectedItem as ListBoxItem;

            if (selectedItem == null)
                return;

            // The item's frame number is assigned to the spinner, whose ValueChanged handler then
            // rebinds the controls and redraws.
            int selectedIndex = (int)selectedItem.Tag;
            RobotFrameNumber.Value = selectedIndex;
        }


        private void RetractAngleSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Replans using the pass's own current approach and retract values, then regenerates
            // path curves for every pass in the layer, not just this one.
            ParentPass.ReplanApproachRetract(ParentPass.ApproachHeight, ParentPass.ApproachAngle, ParentPass.RetractHeight, ParentPass.RetractAngle);
            ParentPass.ParentLayer.PassList.ForEach(p => p.GeneratePathCurves());
            Redraw();
        }

        private void ReturnStrategyComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Redraw();
        }

        // Curvature tolerance settings are hidden for the first planning strategy
        private void FramePlanningStrategy_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (FramePlanningStrategy.SelectedIndex <= 0)
            {
                CurvatureTolerence.Visibility = Visibility.Hidden;
                CurvatureTolerenceBox.Visibility = Visibility.Hidden;
                CurvatureTolerenceText.Visibility = Visibility.Hidden;
            }
            else
            {
                CurvatureTolerence.Visibility = Visibility.Visible;
                CurvatureTolerenceBox.Visibility = Visibility.Visible;
                CurvatureTolerenceText.Visibility = Visibility.Visible;
            }
        }

        public void UpdateDeviations()
        {
            // Rounded to three decimals, so 0.12345 shows as 0.123.
            MinDeviation.Text = $"{Math.Round(ParentPass.MotionPathMinDeviation, 3)}";
            MaxDeviation.Text = $"{Math.Round(ParentPass.MotionPathMaxDeviation, 3)}";
            MeanDeviation.Text = $"{Math.Round(ParentPass.MotionPathMeanDeviation, 3)}";
        }

        /// <summary>
        /// Commits both the frame distance and the curvature tolerance to the pass without
        /// replanning; ApplyFrameDistance_Click does the replan.
        /// </summary>
        private void FrameDistanceSlider_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ParentPass.FrameDistance = FrameDistanceSlider.Value;
            ParentPass.MaxAllowedCurvatureChange = CurvatureTolerence.Value;
        }

        private void FrameDistanceTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            FrameDistanceSlider_MouseUp(sender, null);
        }

        /// <summary>
        /// Does nothing, with no feedback, while the parent layer is invalid; otherwise it replans
        /// and then refreshes the deviation readouts from the new plan.
        /// </summary>
        private void ApplyFrameDistance_Click(object sender, RoutedEventArgs e)
        {
            if (ParentPass.ParentLayer.IsValid)
            {
                ParentPass.ReplanPass();
                UpdateDeviations();
                Redraw();
            }
        }
    }
}
