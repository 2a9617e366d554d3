// Stand-in for the VSTO runtime (Visual Studio Tools for Office, Microsoft.Office.Tools*.dll), which
// comes only with Office / Visual Studio on Windows and is served by no package registry, so it is not
// on this machine. Written from the add-in's calls; only the members it uses.

using System;
using System.Collections.Generic;
using Microsoft.Office.Tools.Ribbon;

namespace Microsoft.Office.Tools.Excel
{
    /// <summary>
    /// Creates the VSTO objects of an add-in loaded into one Excel application. It keeps the task pane
    /// collections it created and one ribbon factory, so the Excel window can show the add-in's ribbons
    /// and visible task panes.
    /// </summary>
    public class ApplicationFactory
    {
        private readonly List<CustomTaskPaneCollection> customTaskPaneCollections = new List<CustomTaskPaneCollection>();
        private RibbonFactory ribbonFactory;

        public ApplicationFactory(Microsoft.Office.Interop.Excel.Application application)
        {
            this.Application = application;
        }

        /// <summary>The Excel application the add-in is loaded into (its host item).</summary>
        public Microsoft.Office.Interop.Excel.Application Application { get; }

        /// <summary>The task pane collections created so far.</summary>
        public IReadOnlyList<CustomTaskPaneCollection> CustomTaskPaneCollections => this.customTaskPaneCollections;

        public CustomTaskPaneCollection CreateCustomTaskPaneCollection(IServiceProvider serviceProvider, object hostItemProvider, string primaryCookie, string identifier, object containerComponent)
        {
            var collection = new CustomTaskPaneCollection();
            this.customTaskPaneCollections.Add(collection);
            return collection;
        }

        public SmartTagCollection CreateSmartTagCollection(IServiceProvider serviceProvider, object hostItemProvider, string primaryCookie, string identifier, object containerComponent)
        {
            return new SmartTagCollection();
        }

        /// <summary>Returns this factory's ribbon factory (always the same one).</summary>
        public RibbonFactory GetRibbonFactory()
        {
            if (this.ribbonFactory == null)
                this.ribbonFactory = new RibbonFactory();

            return this.ribbonFactory;
        }
    }
}
