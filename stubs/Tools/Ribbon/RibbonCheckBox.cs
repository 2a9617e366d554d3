// Stand-in for the VSTO runtime (Visual Studio Tools for Office, Microsoft.Office.Tools*.dll), which
// comes only with Office / Visual Studio on Windows and is served by no package registry, so it is not
// on this machine. Written from the add-in's calls; only the members it uses.

namespace Microsoft.Office.Tools.Ribbon
{
    /// <summary>
    /// A check box.
    /// </summary>
    public sealed class RibbonCheckBox : RibbonControl
    {
        private bool isChecked;

        internal RibbonCheckBox()
        {
        }

        public event RibbonControlEventHandler Click;

        public bool Checked
        {
            get { return this.isChecked; }
            set { this.SetValue(ref this.isChecked, value); }
        }

        /// <summary>
        /// Clicks the control as the user does: unless it is disabled, flips <see cref="Checked"/> first
        /// and then raises <see cref="Click"/>.
        /// </summary>
        public void PerformClick()
        {
            if (!this.Enabled)
                return;

            this.Checked = !this.Checked;
            this.Click?.Invoke(this, new RibbonControlEventArgs());
        }
    }
}
