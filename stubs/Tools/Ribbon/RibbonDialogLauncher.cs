// Stand-in for the VSTO runtime (Visual Studio Tools for Office, Microsoft.Office.Tools*.dll), which
// comes only with Office / Visual Studio on Windows and is served by no package registry, so it is not
// on this machine. Written from the add-in's calls; only the members it uses.

namespace Microsoft.Office.Tools.Ribbon
{
    /// <summary>
    /// The small launcher in a group's corner. The add-in's launchers have no handler, so the window
    /// does not show them.
    /// </summary>
    public sealed class RibbonDialogLauncher : RibbonComponent
    {
        internal RibbonDialogLauncher()
        {
        }
    }
}
