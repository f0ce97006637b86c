// Stand-in for Rhino's RhinoCommon (the host's API), written from the plug-in's calls:
// commands (Rhino.Commands). A plug-in's commands are registered by PlugIn.LoadPlugIn and run by RhinoApp.ExecuteCommand.
namespace Rhino.Commands
{
    public enum Result
    {
        Success = 0,
        Cancel = 1,
    }

    public enum RunMode
    {
        Interactive = 0,
    }

    public abstract class Command
    {
        public abstract string EnglishName { get; }

        protected abstract Result RunCommand(RhinoDoc doc, RunMode mode);

        internal Result Run(RhinoDoc doc, RunMode mode)
        {
            return RunCommand(doc, mode);
        }
    }
}
