// Stand-in for the VSTO runtime (Visual Studio Tools for Office, Microsoft.Office.Tools*.dll), which
// comes only with Office / Visual Studio on Windows and is served by no package registry, so it is not
// on this machine. Written from the add-in's calls; only the members it uses.

using System.Collections.ObjectModel;

namespace Microsoft.Office.Tools.Ribbon
{
    /// <summary>
    /// A labelled group of controls on a tab.
    /// </summary>
    public sealed class RibbonGroup : RibbonComponent
    {
        internal RibbonGroup()
        {
        }

        public ObservableCollection<RibbonControl> Items { get; } = new ObservableCollection<RibbonControl>();

        public RibbonDialogLauncher DialogLauncher { get; set; }

        /// <summary>
        /// The window lays the ribbon out and follows every change as it happens, so there is no layout to
        /// suspend; SuspendLayout, ResumeLayout and PerformLayout do nothing.
        /// </summary>
        public void SuspendLayout()
        {
        }

        public void ResumeLayout(bool performLayout)
        {
        }

        public void PerformLayout()
        {
        }
    }
}
