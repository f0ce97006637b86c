using Rhino;
using Rhino.PlugIns;
using TalveLix;
using Xunit;

// The tests share the plug-in's singletons (AddPath.Instance, the document): they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AddPath.Tests
{
    /// <summary>
    /// The start, as stubs/RhinoHost does Rhino's part: the load returns what the plug-in's own checks decide here.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void PlugInLoadIsRefusedByItsOwnChecksOnThisMachine()
        {
            // The plug-in is loaded through Rhino's PlugIn.LoadPlugIn. Only the return code is
            // checked, not errorMessage.
            LoadReturnCode code = PlugIn.LoadPlugIn(typeof(TalveLixPlugIn).Assembly, out string errorMessage);

            // CheckForDependencies looks for "<folder>\AddPathLicense.dll", a Windows path: the load stops there,
            // before the licence gate, and the TalveLix command is not registered.
            Assert.Equal(LoadReturnCode.ErrorNoDialog, code);
            Assert.False(RhinoApp.ExecuteCommand(RhinoDoc.ActiveDoc, "TalveLix"));
        }
    }
}
