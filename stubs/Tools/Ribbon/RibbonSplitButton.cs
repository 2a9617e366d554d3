// Stand-in for the VSTO runtime (Visual Studio Tools for Office, Microsoft.Office.Tools*.dll), which
// comes only with Office / Visual Studio on Windows and is served by no package registry, so it is not
// on this machine. Written from the add-in's calls; only the members it uses.

using System.Collections.ObjectModel;

namespace Microsoft.Office.Tools.Ribbon
{
    /// <summary>
    /// A button with a drop-down part listing <see cref="Items"/>.
    /// </summary>
    public sealed class RibbonSplitButton : RibbonControl
    {
        internal RibbonSplitButton()
        {
        }

        /// <summary>Raised when the main part of the button is clicked.</summary>
        public event RibbonControlEventHandler Click;

        /// <summary>The controls of the drop-down part.</summary>
        public ObservableCollection<RibbonControl> Items { get; } = new ObservableCollection<RibbonControl>();

        /// <summary>Clicks the main part as the user does: raises <see cref="Click"/> unless it is disabled.</summary>
        public void PerformClick()
        {
            if (!this.Enabled)
                return;

            this.Click?.Invoke(this, new RibbonControlEventArgs());
        }
    }
}
