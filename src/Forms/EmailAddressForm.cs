using System;
using System.Windows.Forms;

namespace SyreRo.Forms
{
    /// <summary>
    /// Asks for the user's email address when neither the directory nor Office 365 gives one.
    /// </summary>
    public partial class EmailAddressForm : Form
    {
        public EmailAddressForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The entered address; null when the dialog was cancelled.
        /// </summary>
        public string EmailAddress { get; private set; }

        private void tbEmailAddress_TextChanged(object sender, EventArgs e)
        {
            btnConfirm.Enabled = !string.IsNullOrWhiteSpace(tbEmailAddress.Text);
        }

        private void btnConfirm_Click(object sender, EventArgs e)
        {
            EmailAddress = tbEmailAddress.Text.Trim();
            DialogResult = DialogResult.OK;
        }
    }
}
