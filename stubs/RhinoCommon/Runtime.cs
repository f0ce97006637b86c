// Stand-in for Rhino's RhinoCommon, written from the plug-in's calls (own code, not McNeel's).
using System;

namespace Rhino.Runtime
{
    /// <summary>Base of the disposable Rhino objects.</summary>
    [System.Serializable]
    public abstract class CommonObject : IDisposable
    {
        internal bool IsDisposed { get; private set; }

        /// <summary>True when the object holds usable data.</summary>
        public virtual bool IsValid => !IsDisposed;

        /// <summary>
        /// Only marks the object disposed; RhinoCommon's Dispose also frees the native object.
        /// </summary>
        public void Dispose()
        {
            IsDisposed = true;
            GC.SuppressFinalize(this);
        }
    }
}
