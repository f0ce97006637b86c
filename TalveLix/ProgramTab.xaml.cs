/*
 * Lets the user choose an output folder and file name, then writes a robot program file on a
 * background thread while the parent panel's other tabs are disabled. The file extension depends
 * on the loaded robot's manufacturer. For fanuc it is .ls. For abb it is a same-named subfolder
 * holding a .mod file. In every other case, or with no robot loaded, it is .src. Folder and name
 * are read from the shared workspace whenever the tab loads, and a folder picked in the dialog is
 * written back to it. Generate and Abort both act on the single programGenThread field, and a new
 * run starts only when the previous thread has not started, has stopped or was aborted.
 */
#pragma warning disable CS0414
using Microsoft.WindowsAPICodePack.Dialogs;
using System.Windows;
using System.Windows.Controls;
using System;
using System.Threading;
using System.Diagnostics;
using System.IO;

namespace TalveLix
{
    /// <summary>
    /// Interaction logic for ProgramTab.xaml
    /// </summary>
    public partial class ProgramTab : UserControl
    {
        private readonly AddPathPanel parentPanel;

        /// <summary>
        /// Starts as an empty, unstarted thread so that the state checks in Generate and Abort
        /// always have a thread to read. Its Unstarted state lets the first Generate click through.
        /// </summary>
        private Thread programGenThread = new Thread(() => { return; });

        public ProgramTab( AddPathPanel parent )
        {
            parentPanel = parent;
            // The workspace is set as data context before InitializeComponent so the XAML bindings
            // resolve against it when they are created.
            DataContext = AddPath.Instance.WorkSpace;
            InitializeComponent();
            PostProcessorVersion.DataContext = AddPath.Instance.AddPathViewModel;
        }

        private void GenerateButton_Click(object sender, RoutedEventArgs e)
        {
            // A blank or whitespace-only name falls back to Program1. Writing it back into the box
            // makes later Abort and Go To Folder clicks use the same name.
            if (string.IsNullOrEmpty(FileNameBox.Text) || string.IsNullOrWhiteSpace(FileNameBox.Text))
            {
                FileNameBox.Text = "Program1";
            }

            // The leading backslash lets FolderPath be joined directly. For example, folder
            // C:\Out, name P1 and an abb robot give C:\Out\P1\P1.mod, while a fanuc robot gives
            // C:\Out\P1.ls.
            string fileExtension = "\\" + FileNameBox.Text;

            if (!AddPath.Instance.WorkSpace.IsRobotLoaded)
            {
                fileExtension += ".src";
            }
            else
            {
                switch (AddPath.Instance.WorkSpace.Robot.Manufacturer.ToLower())
                {
                    case "kuka":
                        fileExtension += ".src";
                        break;
                    case "fanuc":
                        fileExtension += ".ls";
                        break;
                    case "abb":
                        {
                            fileExtension += "\\";

                            // The abb subfolder must exist before the .mod file can be written
                            // into it, so it is created here on the UI thread.
                            if (!Directory.Exists(FolderPath.Text + fileExtension))
                            {
                                Directory.CreateDirectory(FolderPath.Text + fileExtension);
                            }

                            fileExtension = fileExtension + FileNameBox.Text + ".mod";
                            break;
                        }

                    default:
                        fileExtension += ".src";
                        break;
                }
            }

            string path = FolderPath.Text + fileExtension;

            var program = new Program()
            {
                FilePath = path,
                Name = FileNameBox.Text,
                ToolNo = AddPath.Instance.WorkSpace.ToolNo,
                BaseNo = AddPath.Instance.WorkSpace.BaseNo
            };

            // A click while a generation is still running matches none of these states, so it does
            // nothing.
            if (programGenThread?.ThreadState == System.Threading.ThreadState.Aborted ||
                programGenThread.ThreadState == System.Threading.ThreadState.Unstarted ||
                programGenThread.ThreadState == System.Threading.ThreadState.Stopped)
            {

                // The flag is set on the UI thread before the worker starts. The worker clears it
                // once the controls are restored.
                AddPath.Instance.AddPathViewModel.ProgramGenerationOn = true;

                programGenThread = new Thread(() =>
                {
                    // Controls belong to the UI thread, so the worker goes through the Dispatcher.
                    // Invoke waits for the lambda to finish, so the tabs are disabled before
                    // generation begins.
                    Dispatcher.Invoke(() =>
                    {
                        parentPanel.WorkSpaceTabItem.IsEnabled = false;
                        parentPanel.RobotSimTab.IsEnabled = false;
                        parentPanel.PlanLayupTab.IsEnabled = false;
                        parentPanel.LayupTreeTab.IsEnabled = false;
                        GenerateButton.IsEnabled = false;
                        GenerateButton.Content = "(Please Wait)...";
                    });

                    // Runs on the worker thread, so the UI stays responsive and the Abort button
                    // can still be clicked.
                    program.GenerateProgramFile();

                    Dispatcher.Invoke(() =>
                    {
                        parentPanel.WorkSpaceTabItem.IsEnabled = true;
                        parentPanel.RobotSimTab.IsEnabled = true;
                        parentPanel.PlanLayupTab.IsEnabled = true;
                        parentPanel.LayupTreeTab.IsEnabled = true;
                        GenerateButton.IsEnabled = true;
                        GenerateButton.Content = "Generate";
                    });

                    AddPath.Instance.AddPathViewModel.ProgramGenerationOn = false;
                });

                programGenThread.Start();
            }
        }

        private void SaveToButton_Click(object sender, RoutedEventArgs e)
        {
            // The folder dialog is only offered once a file name has been entered.
            if (string.IsNullOrEmpty(FileNameBox.Text))
            {
                AddPath.ShowMessage("File name empty or not valid", "Invalid File Name");
                return;
            }

            var saveFileDialog = new CommonOpenFileDialog()
            {
                IsFolderPicker = true,
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                DefaultDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal)
            };


            // Opens in the stored program folder when it is set and still exists; otherwise it
            // opens in the user's Documents folder.
            if (AddPath.Instance.WorkSpace.RobotProgramFolder != string.Empty &&
                Directory.Exists(AddPath.Instance.WorkSpace.RobotProgramFolder))
            {
                saveFileDialog.InitialDirectory = AddPath.Instance.WorkSpace.RobotProgramFolder;
            }

            if (saveFileDialog.ShowDialog() == CommonFileDialogResult.Cancel)
            {
                return;
            }

            // With IsFolderPicker set, FileName holds the chosen folder. If it is empty, the box
            // shows the stored folder again.
            if (string.IsNullOrEmpty(saveFileDialog.FileName))
            {
                FolderPath.Text = AddPath.Instance.WorkSpace.RobotProgramFolder;
                return;

            }

            AddPath.Instance.WorkSpace.RobotProgramFolder = saveFileDialog.FileName;
            FolderPath.Text = AddPath.Instance.WorkSpace.RobotProgramFolder;
        }

        private void GenerateProgramTab_Loaded(object sender, RoutedEventArgs e)
        {
            // The view model is made anew after each planning, so it is taken when the tab is shown
            PostProcessorVersion.DataContext = OverrideTCPCheckBox.DataContext = OverrideBaseCheckBox.DataContext = AddPath.Instance.AddPathViewModel;
            // The version is looked up again on each load, since a new view model may be present.
            AddPath.Instance.AddPathViewModel.PostProcessorVersion = AddPath.Instance.AddPathViewModel.FindPostProcessorVersion();
            FolderPath.Text = AddPath.Instance.WorkSpace.RobotProgramFolder;
            FileNameBox.Text = AddPath.Instance.WorkSpace.RobotProgramName;
        }

        private void GoToFolderButton_Click(object sender, RoutedEventArgs e)
        {
            // Only the .src name is checked. When that file is absent, the folder itself is opened
            // instead.
            string fileExtension = "\\" + FileNameBox.Text + ".src";

            string path = FolderPath.Text + fileExtension;

            // The /select switch makes Explorer open the containing folder with the file
            // highlighted. The quotes keep paths with spaces as one argument.
            string argument = "/select, " + "\"" + path + "\"";

            if (File.Exists(path))
            {
                Process.Start("explorer.exe", argument);
            }
            else if (Directory.Exists(FolderPath.Text))
            {
                Process.Start(FolderPath.Text);
            }
        }

        private void AbortButton_Click( object sender, RoutedEventArgs e )
        {
            string fileExtension = "\\" + FileNameBox.Text;

            if (!AddPath.Instance.WorkSpace.IsRobotLoaded)
            {
                fileExtension += ".src";
            }
            else
            {
                switch (AddPath.Instance.WorkSpace.Robot.Manufacturer.ToLower())
                {
                    case "kuka":
                        fileExtension += ".src";
                        break;
                    case "fanuc":
                        fileExtension += ".ls";
                        break;
                    case "abb":
                        fileExtension += ".mod";
                        break;
                    default:
                        fileExtension += ".src";
                        break;
                }
            }

            string path = FolderPath.Text + fileExtension;

            try
            {
                // Abort is attempted only while the thread is Running or Background. Any exception
                // it throws is swallowed, so the controls below are still re-enabled.
                if (programGenThread.ThreadState == System.Threading.ThreadState.Running ||
                programGenThread.ThreadState == System.Threading.ThreadState.Background)
                {
                    programGenThread.Abort();
                }
            }
            catch (Exception)
            {
            }

            // The click handler runs on the UI thread, so the tabs and button are restored
            // directly, without the Dispatcher.
            parentPanel.WorkSpaceTabItem.IsEnabled = true;
            parentPanel.RobotSimTab.IsEnabled = true;
            parentPanel.PlanLayupTab.IsEnabled = true;
            parentPanel.LayupTreeTab.IsEnabled = true;
            GenerateButton.IsEnabled = true;
            GenerateButton.Content = "Generate";
        }
    }
}
