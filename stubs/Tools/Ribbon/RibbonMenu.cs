// Stand-in for the VSTO runtime (Visual Studio Tools for Office, Microsoft.Office.Tools*.dll), which
// comes only with Office / Visual Studio on Windows and is served by no package registry, so it is not
// on this machine. Written from the add-in's calls; only the members it uses.

using System.Collections.ObjectModel;

namespace Microsoft.Office.Tools.Ribbon
{
    /// <summary>
    /// A drop-down menu of <see cref="Items"/>.
    /// </summary>
    public sealed class RibbonMenu : RibbonControl
    {
        private bool dynamic;

        internal RibbonMenu()
        {
        }

        public ObservableCollection<RibbonControl> Items { get; } = new ObservableCollection<RibbonControl>();

        /// <summary>True when the add-in changes <see cref="Items"/> at run time.</summary>
        public bool Dynamic
        {
            get { return this.dynamic; }
            set { this.SetValue(ref this.dynamic, value); }
        }
    }
}
