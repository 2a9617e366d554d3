// Stand-in for the VSTO runtime (Visual Studio Tools for Office, Microsoft.Office.Tools*.dll), which
// comes only with Office / Visual Studio on Windows and is served by no package registry, so it is not
// on this machine. Written from the add-in's calls; only the members it uses.

using System;

namespace Microsoft.Office.Tools
{
    /// <summary>
    /// The add-in's smart tags. The add-in registers none; it only brackets its initialization with
    /// BeginInit/EndInit and disposes the collection at shutdown.
    /// </summary>
    public sealed class SmartTagCollection : IDisposable
    {
        internal SmartTagCollection()
        {
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        public void Dispose()
        {
        }
    }
}
