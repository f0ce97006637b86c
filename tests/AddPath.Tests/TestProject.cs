using System.Runtime.CompilerServices;
using Rhino.Collections;
using TalveLix;

namespace AddPath.Tests
{
    internal static class TestProject
    {
        /// <summary>
        /// An empty project: the AddPath singleton (made without its constructor, which needs WPF) with an empty layup
        /// list, a new workspace and a display conduit, as the plug-in's load leaves it; the Rhino plug-in object exists.
        /// </summary>
        public static TalveLix.AddPath New()
        {
            // Only the first call makes the plug-in object. Later tests reuse it, along with its
            // settings such as SaveCount.
            if (TalveLixPlugIn.Instance == null)
                new TalveLixPlugIn();
            // GetUninitializedObject runs neither the constructor nor field initializers, so every
            // member the tests read must be set below.
            var addPath = (TalveLix.AddPath)RuntimeHelpers.GetUninitializedObject(typeof(TalveLix.AddPath));
            TalveLix.AddPath.Instance = addPath;
            addPath.LayupList = new RhinoList<Layup>();
            addPath.WorkSpace = new AddPathEnvironment();
            addPath.AddPathDisplayConduit = new AddPathDisplayConduit();
            addPath.CanLoad = true;
            return addPath;
        }
    }
}
