// Stand-in for Rhino's RhinoCommon (the host's API), written from the plug-in's calls:
// the application (RhinoApp: command line, commands, start-up event) and the plug-in settings (PersistentSettings).
using System;
using System.Collections.Generic;
using Rhino.Commands;

namespace Rhino
{
    public static class RhinoApp
    {
        private static readonly Dictionary<string, Command> commands = new Dictionary<string, Command>(StringComparer.OrdinalIgnoreCase);
        private static bool initialized;

        /// <summary>Raised once, when the start-up is over (here: after the first plug-in loaded by PlugIn.LoadPlugIn).</summary>
        public static event EventHandler Initialized;

        /// <summary>Runs a registered command by its English name ("_" or "-" before it are allowed); false when there is none or it did not succeed.</summary>
        public static bool ExecuteCommand(RhinoDoc document, string commandName)
        {
            string name = (commandName ?? string.Empty).Trim().TrimStart('_', '-');
            Command command;
            lock (commands)
                commands.TryGetValue(name, out command);
            if (command == null)
            {
                Console.WriteLine($"Unknown command: {commandName}");
                return false;
            }
            return command.Run(document ?? RhinoDoc.ActiveDoc, RunMode.Interactive) == Result.Success;
        }

        public static void SendKeystrokes(string characters, bool appendReturn)
        {
            Console.WriteLine($"Keystrokes: {characters}{(appendReturn ? " <Enter>" : string.Empty)}");
        }

        public static void SetCommandPrompt(string prompt)
        {
            Console.WriteLine(prompt);
        }

        public static void SetCommandPromptMessage(string prompt)
        {
            Console.WriteLine(prompt);
        }

        public static void SetFocusToMainWindow()
        {
        }

        internal static void RegisterCommand(Command command)
        {
            lock (commands)
                commands[command.EnglishName] = command;
        }

        /// <summary>Raises Initialized the first time only; handlers added afterwards are never called, as after Rhino's start-up.</summary>
        internal static void RaiseInitialized()
        {
            EventHandler handlers;
            lock (commands)
            {
                if (initialized)
                    return;
                initialized = true;
                handlers = Initialized;
                Initialized = null;
            }
            handlers?.Invoke(null, EventArgs.Empty);
        }
    }

    /// <summary>A plug-in's settings, kept in memory.</summary>
    public class PersistentSettings
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public bool TryGetInteger(string key, out int value)
        {
            bool found = TryGet(key, out object stored) && stored is int;
            value = found ? (int)stored : 0;
            return found;
        }

        public bool TryGetString(string key, out string value)
        {
            bool found = TryGet(key, out object stored) && stored is string;
            value = found ? (string)stored : null;
            return found;
        }

        public void SetInteger(string key, int value)
        {
            lock (values)
                values[key] = value;
        }

        public void SetString(string key, string value)
        {
            lock (values)
                values[key] = value;
        }

        private bool TryGet(string key, out object value)
        {
            lock (values)
                return values.TryGetValue(key, out value);
        }
    }
}
