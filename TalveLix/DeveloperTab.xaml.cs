/*
 * Developer tools tab with buttons that open a robot-creation window, a tool-definition window and
 * a linear-axis editor, plus a small calculator. Each editor is shown non-modally in its own
 * window, and its Closing event is wired to the hosted control's handler. Expression evaluates the
 * calculator text with DataTable.Compute.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TalveLix
{
    /// <summary>
    /// Interaction logic for DeveloperTab.xaml
    /// </summary>
    public partial class DeveloperTab
    {
        public DeveloperTab(AddPathPanel parent)
        {
            parentPanel = parent;
            InitializeComponent();
        }

        private readonly AddPathPanel parentPanel;
        
        private void NewRobot_Click(object sender, RoutedEventArgs e)
        {
            NewRobotWindow newRobotWindow = new NewRobotWindow(){ShowInTaskbar = true};
            try
            {
                newRobotWindow.Show();
            }
            catch (Exception ex)
            {
                // Exceptions thrown while showing the window are reported in a message box instead
                // of propagating.
                AddPath.ShowMessage(ex.ToString(), "Runtime Error Occured");
            }
        }

        private void SaveTool_Click(object sender, RoutedEventArgs e)
        {
            DefineTool tc = new DefineTool();
            Window window = new Window()
            {
                Content = tc, SizeToContent = SizeToContent.WidthAndHeight, Topmost = true, ShowActivated = true, ShowInTaskbar = true,
            };
            window.Closing += tc.DefineTool_Closing;
            window.Show();
        }

        private void DefineLinearAxis_Click(object sender, RoutedEventArgs e)
        {
            // The editor receives the parent panel's view model, so the axis it defines works on
            // the panel's data.
            DefineExternalAxis defineExternalAxis = new DefineExternalAxis(parentPanel.ViewModel, 7, null);
            Window window = new Window()
            {
                Content = defineExternalAxis,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.CanMinimize,
                Topmost = true,
                Title = "Define/Edit Linear Guide for Robot",
                Background = Brushes.WhiteSmoke
            };
            window.Closing += defineExternalAxis.DefineLinearAxis_Closing;
            window.Show();
        }

        private void CalculateButton_Click(object sender, RoutedEventArgs e)
        {
            // The success flag is ignored. On failure res is NaN, so the box then reads "NaN".
            // Input "2*(3+4)" becomes "14".
            Expression.Evaluate(CalculatorBox.Text, out double res);
            CalculatorBox.Text = res.ToString();
        }
    }

    public class Expression
    {
        public static bool Evaluate(string expression, out double result)
        {
            try
            {
                System.Data.DataTable table = new System.Data.DataTable();
                result = Convert.ToDouble(table.Compute(expression, null));
                table.Dispose();
                return true;
            }
            catch (Exception)
            {
                result = double.NaN;
                return false;
            }
        }
    }

}
