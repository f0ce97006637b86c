/*
 * Code-behind for a user control that runs a layup simulation analysis and shows its results. The
 * constructor binds the control to the workspace's SimulationAnalysis object. The analysis button
 * starts a worker thread, stored on the view model, that locks the expanders, the results tab and
 * the parent panel, runs AnalyzeLayupSimulation, and then unlocks them. The AnalysisOn flag is
 * shared by the start guard, the worker and the abort handler. Double-clicking a result row jogs
 * to that row's Pose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TalveLix
{
    /// <summary>
    /// Interaction logic for SimulationAnalysisReport.xaml
    /// </summary>
    public partial class SimulationAnalysisReport : UserControl
    {
        #region Private Members

        /// <summary>
        /// Panel that is disabled while an analysis runs and enabled again afterwards; it is
        /// received by ref but only stored.
        /// </summary>
        private AddPathPanel parentPanel;

        #endregion

        public SimulationAnalysisReport(ref AddPathPanel parentpanel)
        {
            parentPanel = parentpanel;
            InitializeComponent();

            // XAML bindings in this control resolve against the workspace's SimulationAnalysis
            // object.
            DataContext = AddPath.Instance.WorkSpace.SimulationAnalysis;
            // The results tab starts disabled whenever there is no analysis data to show.
            AnalysisResultTab.IsEnabled = AddPath.Instance.WorkSpace.SimulationAnalysis.SimAnalysisDataList.Count > 0;
        }

        public void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            AddPath.Instance.OpenWindows.Remove(Window.GetWindow(this)); //Remove this window from the list of open windows
        }

        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                int Itemindex = DataGrid.SelectedIndex;
                if (Itemindex == -1) //If no cell is selected, do nothing
                    return;
                // Assumes grid rows follow list order, so selected index 2 maps to
                // SimAnalysisDataList[2]; errors such as an out-of-range index fall into the empty
                // catch and are ignored.
                var currentDataItem = AddPath.Instance.WorkSpace.SimulationAnalysis.SimAnalysisDataList[Itemindex];
                if (currentDataItem == null)
                    return;

                string msg;
                // The message returned through msg is not used.
                AddPath.Instance.AddPathViewModel.JogToPosition(currentDataItem.Pose, false, true, out msg);

            }
            catch (Exception)
            {
            }
        }

        private void DoAnalysisButton_Click(object sender, RoutedEventArgs e)
        {
            if (AddPath.Instance.AddPathViewModel.PlanningOn == true || AddPath.Instance.AddPathViewModel.AnalysisOn == true) //If a planning or analysis is already under way, don't take more inputs
                return;
            // The thread is kept on the view model so AbortAnalysis_Click can reach it later.
            AddPath.Instance.AddPathViewModel.AnalysisThread = new Thread(delegate ()
            {
                try
                {
                    // Controls may only be changed on the dispatcher thread; Invoke blocks until
                    // this runs, so AnalysisOn is already true before the analysis starts.
                    DoAnalysisButton.Dispatcher.Invoke((Action)(() => 
                    {
                        SuddenRotationExpander.IsEnabled = false;
                        RobotChecksExpander.IsEnabled = false;
                        LargeRotationExpander.IsEnabled = false;
                        AnalysisResultTab.IsEnabled = false;
                        parentPanel.IsEnabled = false;
                        AddPath.Instance.AddPathViewModel.AnalysisOn = true;
                    }));
                    // Runs on the worker thread, outside the dispatcher, so the window stays
                    // responsive during the analysis.
                    AddPath.Instance.AddPathViewModel.AnalyzeLayupSimulation();
                    DoAnalysisButton.Dispatcher.Invoke((Action)(() =>
                    {
                        AddPath.Instance.AddPathViewModel.AnalysisOn = false;
                        SuddenRotationExpander.IsEnabled = true;
                        RobotChecksExpander.IsEnabled = true;
                        LargeRotationExpander.IsEnabled = true;
                        AnalysisResultTab.IsEnabled = true;
                        parentPanel.IsEnabled = true;                        
                        AnalysisResultTab.IsEnabled = true;
                        // Switches the view to the results once they are ready.
                        AnalysisResultTab.Focus();
                    }));
                }
                catch (Exception)
                {
                    // On failure the flag is cleared and the controls are unlocked, including the
                    // results tab.
                    AddPath.Instance.AddPathViewModel.AnalysisOn = false;
                    DoAnalysisButton.Dispatcher.Invoke((Action)(() =>
                    {
                        SuddenRotationExpander.IsEnabled = true;
                        RobotChecksExpander.IsEnabled = true;
                        LargeRotationExpander.IsEnabled = true;
                        AnalysisResultTab.IsEnabled = true;
                        parentPanel.IsEnabled = true;
                    }));
                }
            });
            AddPath.Instance.AddPathViewModel.AnalysisThread.Start();
        }
        private void ClearAnalysisList_Click(object sender, RoutedEventArgs e)
        {
            // After clearing, the control returns to the same state the constructor gives an empty
            // list: parameters tab shown and results tab disabled.
            AddPath.Instance.WorkSpace.SimulationAnalysis.SimAnalysisDataList.Clear();
            AnalysisParametersTab.Focus();
            AnalysisResultTab.IsEnabled = false;
        }
        private void AbortAnalysis_Click(object sender, RoutedEventArgs e)
        {
            // Nothing to abort when no analysis is running.
            if (AddPath.Instance.AddPathViewModel.AnalysisOn == false)
                return;
            try
            {
                //Kill the analysis thread
                AddPath.Instance.AddPathViewModel.AnalysisThread.Abort();
                // The flag is cleared here so that a new analysis can be started at once.
                AddPath.Instance.AddPathViewModel.AnalysisOn = false;
            }
            catch (Exception)
            {
                // The flag is cleared even if the abort call throws, so the start guard does not
                // stay blocked.
                AddPath.Instance.AddPathViewModel.AnalysisOn = false;
            }
        }
    }
}
