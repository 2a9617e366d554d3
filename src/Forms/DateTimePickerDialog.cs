using System;
using System.Windows.Forms;

namespace SyreRo.Forms
{
    /// <summary>
    /// Asks for a point in time, as a date and a time of day.
    /// </summary>
    public partial class DateTimePickerDialog : Form
    {
        public DateTimePickerDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// True only when the dialog was closed with Confirm.
        /// </summary>
        public bool IsOk { get; private set; }

        /// <summary>
        /// The picked date plus the picked time of day; set when the dialog closes with Confirm.
        /// </summary>
        public DateTime SelectedDateTime { get; private set; }

        private void DateTimePickerDialog_Load(object sender, EventArgs e)
        {
            // Starts at midnight of today.
            dtpDate.Value = DateTime.Today;
            dtpTime.Value = DateTime.Today;
        }

        private void btnConfirm_Click(object sender, EventArgs e)
        {
            // The date comes from one picker and the time of day from the other.
            SelectedDateTime = dtpDate.Value.Date + dtpTime.Value.TimeOfDay;
            IsOk = true;
            DialogResult = DialogResult.OK;
        }
    }
}
