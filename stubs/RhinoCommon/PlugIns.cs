// Stand-in for Rhino's RhinoCommon (the host's API), written from the plug-in's calls:
// plug-ins (Rhino.PlugIns), with the host's part of loading one (PlugIn.LoadPlugIn).
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Rhino.Commands;
using Rhino.FileIO;

namespace Rhino.PlugIns
{
    public enum LoadReturnCode
    {
        Success = 0,
        ErrorNoDialog = 1,
    }

    public enum PlugInLoadTime
    {
        WhenNeeded = 0,
        AtStartup = 1,
    }

    public abstract class PlugIn
    {
        private readonly PersistentSettings settings = new PersistentSettings();

        /// <summary>The settings, kept in memory for the life of this plug-in object.</summary>
        public PersistentSettings Settings => settings;

        public Assembly Assembly => GetType().Assembly;

        /// <summary>The plug-in's id: its assembly's GuidAttribute (Guid.Empty when it has none).</summary>
        public Guid Id
        {
            get
            {
                var attribute = Assembly.GetCustomAttributes(typeof(GuidAttribute), false).OfType<GuidAttribute>().FirstOrDefault();
                return attribute == null ? Guid.Empty : new Guid(attribute.Value);
            }
        }

        public virtual PlugInLoadTime LoadTime => PlugInLoadTime.WhenNeeded;

        protected virtual LoadReturnCode OnLoad(ref string errorMessage)
        {
            return LoadReturnCode.Success;
        }

        protected virtual bool ShouldCallWriteDocument(FileWriteOptions options)
        {
            return false;
        }

        protected virtual void WriteDocument(RhinoDoc doc, BinaryArchiveWriter archive, FileWriteOptions options)
        {
        }

        protected virtual void ReadDocument(RhinoDoc doc, BinaryArchiveReader archive, FileReadOptions options)
        {
        }

        /// <summary>
        /// The host's part of loading a plug-in assembly: creates its PlugIn subclass, calls OnLoad, and when that
        /// succeeds creates and registers its Command subclasses (RhinoApp.ExecuteCommand runs them by EnglishName)
        /// and ends the start-up (RhinoApp.Initialized, the first time). An exception counts as a failed load.
        /// </summary>
        public static LoadReturnCode LoadPlugIn(Assembly assembly, out string errorMessage)
        {
            errorMessage = string.Empty;
            try
            {
                Type[] types = LoadableTypes(assembly);
                Type plugInType = types.FirstOrDefault(t => typeof(PlugIn).IsAssignableFrom(t) && !t.IsAbstract);
                if (plugInType == null)
                {
                    errorMessage = $"{assembly.GetName().Name} has no plug-in class.";
                    return LoadReturnCode.ErrorNoDialog;
                }

                var plugIn = (PlugIn)Activator.CreateInstance(plugInType);
                LoadReturnCode code = plugIn.OnLoad(ref errorMessage);
                if (code != LoadReturnCode.Success)
                    return code;

                foreach (Type commandType in types.Where(t => typeof(Command).IsAssignableFrom(t) && !t.IsAbstract))
                    RhinoApp.RegisterCommand((Command)Activator.CreateInstance(commandType));
                RhinoApp.RaiseInitialized();
                return LoadReturnCode.Success;
            }
            catch (Exception e)
            {
                Exception cause = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                errorMessage = $"Unable to load {assembly.GetName().Name}: {cause}";
                return LoadReturnCode.ErrorNoDialog;
            }
        }

        /// <summary>The assembly's types that load (those built on assemblies missing here, e.g. WPF, are left out).</summary>
        private static Type[] LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null).ToArray();
            }
        }
    }
}
