using SyreRo.Model;
using System;
using System.Windows.Forms;

namespace SyreRo.Forms
{
    /// <summary>
    /// Edits the row count above which a table can only be loaded through the Preload Filter.
    /// </summary>
    public partial class PreloadFilterThresholdForm : Form
    {
        public PreloadFilterThresholdForm(int preloadFilterRowCountThreshold)
        {
            InitializeComponent();
            PreloadFilterRowCountThreshold = preloadFilterRowCountThreshold;
            nudPreloadFilterRowCountThreshold.Value = Math.Max(nudPreloadFilterRowCountThreshold.Minimum, Math.Min(nudPreloadFilterRowCountThreshold.Maximum, preloadFilterRowCountThreshold));
        }

        /// <summary>
        /// The value passed in, replaced by the entered one only when the dialog closes with
        /// Confirm; so after Cancel it still equals the current setting.
        /// </summary>
        public int PreloadFilterRowCountThreshold { get; private set; }

        private void btnConfirm_Click(object sender, EventArgs e)
        {
            // A threshold above what a sheet can hold could never be loaded, so it is refused and
            // the dialog stays open.
            if (nudPreloadFilterRowCountThreshold.Value > ExcelLimitations.MaximumNumberOfRows)
            {
                MessageBox.Show(DialogMessages.PreloadFilterRowCountExcelLimitationsExceeded, "Preload Filter RowCount Threshold", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            PreloadFilterRowCountThreshold = (int)nudPreloadFilterRowCountThreshold.Value;
            DialogResult = DialogResult.OK;
        }
    }
}
