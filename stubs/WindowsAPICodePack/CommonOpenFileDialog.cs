// Stand-in for the WindowsAPICodePack (Microsoft.WindowsAPICodePack.Dialogs), written from the plug-in's calls
// (ProgramTab picks the robot program folder). It hands on to System.Windows.Forms.FolderBrowserDialog when a
// window system exists; without one (as on this machine) it answers like a user who cancels.
using System;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2,
    }

    public class CommonOpenFileDialog
    {
        public bool IsFolderPicker { get; set; }
        public string InitialDirectory { get; set; }
        public string DefaultDirectory { get; set; }

        /// <summary>The chosen folder, after ShowDialog answered Ok.</summary>
        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            if (!HasWindowSystem())
                return CommonFileDialogResult.Cancel;

            string chosen = null;
            if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
            {
                chosen = PickFolder();
            }
            else
            {
                var thread = new Thread(() => chosen = PickFolder());
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                thread.Join();
            }

            if (chosen == null)
                return CommonFileDialogResult.Cancel;
            FileName = chosen;
            return CommonFileDialogResult.Ok;
        }

        /// <summary>Windows Forms needs Windows and an interactive desktop.</summary>
        private static bool HasWindowSystem()
        {
            return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.UserInteractive;
        }

        /// <summary>Kept apart so that Windows Forms is only loaded when a window system exists.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string PickFolder()
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                string start = string.IsNullOrEmpty(InitialDirectory) ? DefaultDirectory : InitialDirectory;
                if (!string.IsNullOrEmpty(start))
                    dialog.SelectedPath = start;
                return dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK ? dialog.SelectedPath : null;
            }
        }
    }
}
