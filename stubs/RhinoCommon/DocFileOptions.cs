// Stand-in for Rhino's RhinoCommon (the host's API), written from the plug-in's calls:
// the options Rhino hands a plug-in when a document is read or written (Rhino.FileIO).
namespace Rhino.FileIO
{
    /// <summary>
    /// RhinoCommon's FileReadOptions has members such as ImportMode and OpenMode; this stub has
    /// none.
    /// </summary>
    public class FileReadOptions
    {
    }

    public class FileWriteOptions
    {
        public bool IncludePreviewImage { get; set; }
    }
}
