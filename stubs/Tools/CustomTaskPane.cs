// Stand-in for the VSTO runtime (Visual Studio Tools for Office, Microsoft.Office.Tools*.dll), which
// comes only with Office / Visual Studio on Windows and is served by no package registry, so it is not
// on this machine. Written from the add-in's calls; only the members it uses.

using System;
using System.Windows.Forms;

namespace Microsoft.Office.Tools
{
    /// <summary>
    /// A task pane hosting one of the add-in's user controls. The Excel window shows it docked at the
    /// side while <see cref="Visible"/> is true.
    /// </summary>
    public sealed class CustomTaskPane : IDisposable
    {
        private readonly CustomTaskPaneCollection owner;
        private bool visible;

        internal CustomTaskPane(CustomTaskPaneCollection owner, UserControl control, string title)
        {
            this.owner = owner;
            this.Control = control;
            this.Title = title;
            this.Width = 200;
        }

        /// <summary>Raised when <see cref="Visible"/> changes.</summary>
        public event EventHandler VisibleChanged;

        public UserControl Control { get; }

        public string Title { get; }

        /// <summary>Width of the pane in pixels; the window uses it when it shows the pane.</summary>
        public int Width { get; set; }

        /// <summary>A new pane is hidden until the add-in shows it.</summary>
        public bool Visible
        {
            get { return this.visible; }
            set
            {
                if (this.visible == value)
                    return;

                this.visible = value;
                this.VisibleChanged?.Invoke(this, EventArgs.Empty);

                // Shown for the first time, the pane creates its control, which raises its Load. (In
                // the Excel window the control sits in the window, which creates it when it shows it.)
                if (value && this.Control.Parent == null && !this.Control.Created)
                    this.Control.CreateControl();
            }
        }

        /// <summary>
        /// Removes the pane from its collection (so the window no longer shows it) and disposes the
        /// control it hosts.
        /// </summary>
        public void Dispose()
        {
            this.owner.Remove(this);
            this.Control.Dispose();
        }
    }
}
