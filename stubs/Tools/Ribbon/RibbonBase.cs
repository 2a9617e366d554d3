// Stand-in for the VSTO runtime (Visual Studio Tools for Office, Microsoft.Office.Tools*.dll), which
// comes only with Office / Visual Studio on Windows and is served by no package registry, so it is not
// on this machine. Written from the add-in's calls; only the members it uses.
//
// A ribbon is loaded when Office asks the add-in's ribbon manager for its UI: GetCustomUI(RibbonType)
// on the IRibbonExtensibility returned by RibbonFactory.CreateRibbonManager. The Excel window does that
// when it opens. Loading creates RibbonUI and raises Load; before it RibbonUI is null, as in Office.

using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Microsoft.Office.Tools.Ribbon
{
    /// <summary>
    /// Base class of a ribbon made with the ribbon designer.
    /// </summary>
    public abstract class RibbonBase : Component, IRibbonExtension
    {
        protected RibbonBase(RibbonFactory factory)
        {
            this.Factory = factory;
            this.Tabs.CollectionChanged += this.Tabs_CollectionChanged;
            factory.Add(this);
        }

        /// <summary>Raised once, when the ribbon is loaded.</summary>
        public event RibbonUIEventHandler Load;

        /// <summary>Raised when <see cref="Microsoft.Office.Core.IRibbonUI.ActivateTab"/> selects a tab.</summary>
        public event EventHandler TabActivated;

        public RibbonFactory Factory { get; }

        public ObservableCollection<RibbonTab> Tabs { get; } = new ObservableCollection<RibbonTab>();

        public string Name { get; set; }

        /// <summary>The Office ribbon this one extends (e.g. "Microsoft.Excel.Workbook").</summary>
        public string RibbonType { get; set; }

        /// <summary>The ribbon's user interface; null until the ribbon has been loaded.</summary>
        public Microsoft.Office.Core.IRibbonUI RibbonUI { get; private set; }

        /// <summary>Name of the tab last selected through <see cref="RibbonUI"/>.</summary>
        public string ActiveTabId { get; private set; }

        /// <summary>
        /// The window lays the ribbon out and follows every change as it happens, so there is no layout to
        /// suspend; SuspendLayout and ResumeLayout do nothing.
        /// </summary>
        public void SuspendLayout()
        {
        }

        public void ResumeLayout(bool performLayout)
        {
        }

        /// <summary>Loads the ribbon unless it is loaded: creates <see cref="RibbonUI"/> and raises <see cref="Load"/>.</summary>
        internal void PerformLoad()
        {
            if (this.RibbonUI != null)
                return;

            this.RibbonUI = new RibbonUIImpl(this);
            this.Load?.Invoke(this, new RibbonUIEventArgs());
        }

        internal void ActivateTab(string controlId)
        {
            this.ActiveTabId = controlId;
            this.TabActivated?.Invoke(this, EventArgs.Empty);
        }

        private void Tabs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems == null)
                return;

            foreach (RibbonTab tab in e.NewItems)
                tab.Ribbon = this;
        }
    }
}
