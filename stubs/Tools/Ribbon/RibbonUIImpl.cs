// Stand-in for the VSTO runtime (Visual Studio Tools for Office, Microsoft.Office.Tools*.dll), which
// comes only with Office / Visual Studio on Windows and is served by no package registry, so it is not
// on this machine. Written from the add-in's calls; only the members it uses.

namespace Microsoft.Office.Tools.Ribbon
{
    /// <summary>
    /// The user interface of a loaded ribbon (<see cref="RibbonBase.RibbonUI"/>).
    /// </summary>
    internal sealed class RibbonUIImpl : Microsoft.Office.Core.IRibbonUI
    {
        private readonly RibbonBase ribbon;

        internal RibbonUIImpl(RibbonBase ribbon)
        {
            this.ribbon = ribbon;
        }

        /// <summary>Selects the tab whose name is <paramref name="ControlID"/>.</summary>
        public void ActivateTab(string ControlID)
        {
            this.ribbon.ActivateTab(ControlID);
        }
    }
}
