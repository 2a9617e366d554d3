// Stand-in for the VSTO runtime (Visual Studio Tools for Office, Microsoft.Office.Tools*.dll), which
// comes only with Office / Visual Studio on Windows and is served by no package registry, so it is not
// on this machine. Written from the add-in's calls; only the members it uses.

namespace Microsoft.Office.Tools.Ribbon
{
    /// <summary>
    /// A push button.
    /// </summary>
    public sealed class RibbonButton : RibbonControl
    {
        internal RibbonButton()
        {
        }

        public event RibbonControlEventHandler Click;

        /// <summary>Clicks the button as the user does: raises <see cref="Click"/> unless it is disabled.</summary>
        public void PerformClick()
        {
            if (!this.Enabled)
                return;

            this.Click?.Invoke(this, new RibbonControlEventArgs());
        }
    }
}
