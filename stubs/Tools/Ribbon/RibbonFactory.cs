// Stand-in for the VSTO runtime (Visual Studio Tools for Office, Microsoft.Office.Tools*.dll), which
// comes only with Office / Visual Studio on Windows and is served by no package registry, so it is not
// on this machine. Written from the add-in's calls; only the members it uses.

using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Tools.Ribbon
{
    /// <summary>
    /// Creates ribbon controls, and keeps the ribbons created with it (one factory per
    /// <c>ApplicationFactory</c>).
    /// </summary>
    public sealed class RibbonFactory
    {
        private readonly List<RibbonBase> ribbons = new List<RibbonBase>();
        private readonly List<Microsoft.Office.Core.IRibbonExtensibility> ribbonManagers = new List<Microsoft.Office.Core.IRibbonExtensibility>();

        internal RibbonFactory()
        {
        }

        /// <summary>The ribbons created with this factory, in creation order.</summary>
        public IReadOnlyList<RibbonBase> Ribbons => this.ribbons;

        public RibbonTab CreateRibbonTab() => new RibbonTab();

        public RibbonGroup CreateRibbonGroup() => new RibbonGroup();

        public RibbonButton CreateRibbonButton() => new RibbonButton();

        public RibbonToggleButton CreateRibbonToggleButton() => new RibbonToggleButton();

        public RibbonCheckBox CreateRibbonCheckBox() => new RibbonCheckBox();

        public RibbonSplitButton CreateRibbonSplitButton() => new RibbonSplitButton();

        public RibbonMenu CreateRibbonMenu() => new RibbonMenu();

        public RibbonSeparator CreateRibbonSeparator() => new RibbonSeparator();

        public RibbonLabel CreateRibbonLabel() => new RibbonLabel();

        public RibbonDialogLauncher CreateRibbonDialogLauncher() => new RibbonDialogLauncher();

        /// <summary>The ribbon managers created so far; the Excel window loads their ribbons.</summary>
        internal IReadOnlyList<Microsoft.Office.Core.IRibbonExtensibility> RibbonManagers => this.ribbonManagers;

        /// <summary>Returns the object through which Office loads <paramref name="ribbons"/>.</summary>
        public Microsoft.Office.Core.IRibbonExtensibility CreateRibbonManager(IRibbonExtension[] ribbons)
        {
            var ribbonManager = new RibbonManager(ribbons.OfType<RibbonBase>().ToList());
            this.ribbonManagers.Add(ribbonManager);
            return ribbonManager;
        }

        internal void Add(RibbonBase ribbon)
        {
            this.ribbons.Add(ribbon);
        }
    }
}
