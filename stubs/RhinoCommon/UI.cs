// Stand-in for Rhino's RhinoCommon (the host's API), written from the plug-in's calls:
// the user interface (Rhino.UI). Messages go to the console; with no one to answer, every dialog
// answers like a user who cancels, unless a test has queued the answer (Dialogs.MessageAnswers,
// Dialogs.TextAnswers). Panels keeps the registered panel types and the ids of the open ones.
using System;
using System.Collections.Generic;
using System.Drawing;
using Rhino.PlugIns;

namespace Rhino.UI
{
    public enum ShowMessageButton
    {
        OK = 0,
        OKCancel = 1,
        YesNo = 4,
    }

    public enum ShowMessageIcon
    {
        Information = 0,
        Question = 1,
        Exclamation = 2,
        Warning = 3,
    }

    public enum ShowMessageResult
    {
        OK = 1,
        Cancel = 2,
        Yes = 6,
        No = 7,
    }

    public static class Dialogs
    {
        /// <summary>Test hook: the buttons the next message boxes are answered with, in order.</summary>
        public static Queue<ShowMessageResult> MessageAnswers { get; } = new Queue<ShowMessageResult>();

        /// <summary>Test hook: the text typed into the next edit boxes, or the file chosen in the next file dialogs, in order.</summary>
        public static Queue<string> TextAnswers { get; } = new Queue<string>();

        public static ShowMessageResult ShowMessage(string message, string title)
        {
            return Answer(message, title, ShowMessageButton.OK);
        }

        public static ShowMessageResult ShowMessage(string message, string title, ShowMessageButton buttons, ShowMessageIcon icon)
        {
            return Answer(message, title, buttons);
        }

        public static bool ShowEditBox(string title, string message, string defaultText, bool multiline, out string text)
        {
            Console.WriteLine($"[{title}] {message} ({defaultText})");
            text = NextText();
            return text != null;
        }

        /// <summary>The next queued text, or null when the user cancels.</summary>
        internal static string NextText()
        {
            lock (TextAnswers)
                return TextAnswers.Count > 0 ? TextAnswers.Dequeue() : null;
        }

        private static ShowMessageResult Answer(string message, string title, ShowMessageButton buttons)
        {
            Console.WriteLine($"[{title}] {message}");
            lock (MessageAnswers)
            {
                if (MessageAnswers.Count > 0)
                    return MessageAnswers.Dequeue();
            }
            switch (buttons)
            {
                case ShowMessageButton.OKCancel:
                    return ShowMessageResult.Cancel;
                case ShowMessageButton.YesNo:
                    return ShowMessageResult.No;
                default:
                    return ShowMessageResult.OK;
            }
        }
    }

    /// <summary>Chooses a file to open: the next Dialogs.TextAnswers entry, else the user cancels.</summary>
    public class OpenFileDialog
    {
        public string Title { get; set; }
        public string Filter { get; set; }
        public string InitialDirectory { get; set; }
        public bool MultiSelect { get; set; }
        public string FileName { get; set; }

        public bool ShowOpenDialog()
        {
            Console.WriteLine($"[{Title}] open a file ({Filter})");
            string chosen = Dialogs.NextText();
            if (chosen == null)
                return false;
            FileName = chosen;
            return true;
        }
    }

    /// <summary>Chooses a file to save to: the next Dialogs.TextAnswers entry, else the user cancels.</summary>
    public class SaveFileDialog
    {
        public string Filter { get; set; }
        public string DefaultExt { get; set; }
        public string InitialDirectory { get; set; }
        public string FileName { get; set; }

        public bool ShowSaveDialog()
        {
            Console.WriteLine($"Save a file ({Filter})");
            string chosen = Dialogs.NextText();
            if (chosen == null)
                return false;
            FileName = chosen;
            return true;
        }
    }

    public static class Fonts
    {
        private static Font normalFont;
        private static Font boldHeadingFont;

        public static Font NormalFont => normalFont ?? (normalFont = new Font("Segoe UI", 9f));
        public static Font BoldHeadingFont => boldHeadingFont ?? (boldHeadingFont = new Font("Segoe UI", 12f, FontStyle.Bold));
    }

    public enum PanelType
    {
        PerDoc = 0,
    }

    /// <summary>The registered panel types and the ids (type GUIDs) of the open panels.</summary>
    public static class Panels
    {
        private static readonly Dictionary<Guid, Type> registered = new Dictionary<Guid, Type>();
        private static readonly List<Guid> open = new List<Guid>();

        public static void RegisterPanel(PlugIn plugin, Type type, string caption, Icon icon, PanelType panelType)
        {
            lock (registered)
                registered[type.GUID] = type;
        }

        /// <summary>Opens a registered panel; an unregistered one does not open.</summary>
        public static void OpenPanel(Type panelType, bool makeSelectedPanel)
        {
            Open(panelType.GUID);
        }

        public static Guid OpenPanelAsSibling(Guid panelId, Guid siblingPanelId, bool makeSelectedPanel)
        {
            return Open(panelId) ? panelId : Guid.Empty;
        }

        public static Guid[] GetOpenPanelIds()
        {
            lock (registered)
                return open.ToArray();
        }

        private static bool Open(Guid panelId)
        {
            lock (registered)
            {
                if (!registered.ContainsKey(panelId))
                    return false;
                if (!open.Contains(panelId))
                    open.Add(panelId);
                return true;
            }
        }
    }

    public class MouseCallbackEventArgs : EventArgs
    {
    }

    /// <summary>A mouse hook; no mouse events arrive here.</summary>
    public abstract class MouseCallback
    {
        public bool Enabled { get; set; }

        protected virtual void OnMouseEnter(MouseCallbackEventArgs e) { }
        protected virtual void OnMouseLeave(MouseCallbackEventArgs e) { }
        protected virtual void OnMouseHover(MouseCallbackEventArgs e) { }
        protected virtual void OnMouseMove(MouseCallbackEventArgs e) { }
        protected virtual void OnMouseDown(MouseCallbackEventArgs e) { }
        protected virtual void OnMouseUp(MouseCallbackEventArgs e) { }
        protected virtual void OnMouseDoubleClick(MouseCallbackEventArgs e) { }
    }
}
