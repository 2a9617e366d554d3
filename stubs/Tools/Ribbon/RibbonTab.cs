// Stand-in for the VSTO runtime (Visual Studio Tools for Office, Microsoft.Office.Tools*.dll), which
// comes only with Office / Visual Studio on Windows and is served by no package registry, so it is not
// on this machine. Written from the add-in's calls; only the members it uses.

using System.Collections.ObjectModel;

namespace Microsoft.Office.Tools.Ribbon
{
    /// <summary>
    /// A tab of the ribbon.
    /// </summary>
    public sealed class RibbonTab : RibbonComponent
    {
        internal RibbonTab()
        {
        }

        public ObservableCollection<RibbonGroup> Groups { get; } = new ObservableCollection<RibbonGroup>();

        /// <summary>The ribbon whose <see cref="RibbonBase.Tabs"/> hold this tab.</summary>
        internal RibbonBase Ribbon { get; set; }

        /// <summary>The ribbon's user interface; null until the ribbon has been loaded (as in Office).</summary>
        public Microsoft.Office.Core.IRibbonUI RibbonUI => this.Ribbon?.RibbonUI;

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
