using System.Windows.Forms;

namespace SyreRo.Forms
{
    /// <summary>
    /// A TreeView that ignores the left-button double-click. With check boxes, the native tree
    /// toggles a node's check box on a double-click without raising BeforeCheck, so a node whose
    /// check state is locked could still be changed that way.
    /// </summary>
    public class NoDoubleClickTreeView : TreeView
    {
        private const int WM_LBUTTONDBLCLK = 0x0203;

        protected override void WndProc(ref Message m)
        {
            // The double-click message is dropped; every other message is handled as usual.
            if (m.Msg == WM_LBUTTONDBLCLK)
            {
                m.Result = System.IntPtr.Zero;
                return;
            }

            base.WndProc(ref m);
        }
    }
}
