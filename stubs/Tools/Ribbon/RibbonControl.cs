// Stand-in for the VSTO runtime (Visual Studio Tools for Office, Microsoft.Office.Tools*.dll), which
// comes only with Office / Visual Studio on Windows and is served by no package registry, so it is not
// on this machine. Written from the add-in's calls; only the members it uses.

namespace Microsoft.Office.Tools.Ribbon
{
    /// <summary>
    /// Base of the controls placed in a group or menu.
    /// </summary>
    public abstract class RibbonControl : RibbonComponent
    {
        private bool enabled = true;
        private string screenTip;
        private string superTip;
        private string officeImageId;
        private bool showImage;
        private Microsoft.Office.Core.RibbonControlSize controlSize;

        public bool Enabled
        {
            get { return this.enabled; }
            set { this.SetValue(ref this.enabled, value); }
        }

        public string ScreenTip
        {
            get { return this.screenTip; }
            set { this.SetValue(ref this.screenTip, value); }
        }

        public string SuperTip
        {
            get { return this.superTip; }
            set { this.SetValue(ref this.superTip, value); }
        }

        /// <summary>Name of a built-in Office icon (the window has none of them and shows text only).</summary>
        public string OfficeImageId
        {
            get { return this.officeImageId; }
            set { this.SetValue(ref this.officeImageId, value); }
        }

        public bool ShowImage
        {
            get { return this.showImage; }
            set { this.SetValue(ref this.showImage, value); }
        }

        public Microsoft.Office.Core.RibbonControlSize ControlSize
        {
            get { return this.controlSize; }
            set { this.SetValue(ref this.controlSize, value); }
        }
    }
}
