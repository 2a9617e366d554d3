// Stand-in for the VSTO runtime (Visual Studio Tools for Office, Microsoft.Office.Tools*.dll), which
// comes only with Office / Visual Studio on Windows and is served by no package registry, so it is not
// on this machine. Written from the add-in's calls; only the members it uses.

using System;

namespace Microsoft.Office.Tools.Ribbon
{
    /// <summary>
    /// Arguments of a ribbon control's Click.
    /// </summary>
    public class RibbonControlEventArgs : EventArgs
    {
    }
}
