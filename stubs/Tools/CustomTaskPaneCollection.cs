// Stand-in for the VSTO runtime (Visual Studio Tools for Office, Microsoft.Office.Tools*.dll), which
// comes only with Office / Visual Studio on Windows and is served by no package registry, so it is not
// on this machine. Written from the add-in's calls; only the members it uses.

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Microsoft.Office.Tools
{
    /// <summary>
    /// The add-in's task panes. Created by <c>ApplicationFactory.CreateCustomTaskPaneCollection</c>, which
    /// keeps it so the Excel window can show the visible panes.
    /// </summary>
    public sealed class CustomTaskPaneCollection : IEnumerable<CustomTaskPane>, IDisposable
    {
        private readonly List<CustomTaskPane> panes = new List<CustomTaskPane>();

        internal CustomTaskPaneCollection()
        {
        }

        /// <summary>Raised when a pane is added or removed.</summary>
        public event EventHandler Changed;

        /// <summary>Creates a hidden pane hosting <paramref name="control"/>.</summary>
        public CustomTaskPane Add(UserControl control, string title)
        {
            var pane = new CustomTaskPane(this, control, title);
            this.panes.Add(pane);
            this.Changed?.Invoke(this, EventArgs.Empty);
            return pane;
        }

        internal void Remove(CustomTaskPane pane)
        {
            if (this.panes.Remove(pane))
                this.Changed?.Invoke(this, EventArgs.Empty);
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        /// <summary>Disposes every pane still in the collection.</summary>
        public void Dispose()
        {
            foreach (var pane in this.panes.ToList())
                pane.Dispose();
        }

        public IEnumerator<CustomTaskPane> GetEnumerator() => this.panes.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
    }
}
