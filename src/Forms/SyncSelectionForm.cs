/*
 * Lets the user pick a source and a target connection through LoginForm dialogs before a sync. The
 * source starts as the connection passed in and may be null. The sync button stays disabled until
 * both connections are set, and it is rechecked on load and after each successful pick.
 */
using SyreRo.Model;
using System;
using System.Windows.Forms;

namespace SyreRo.Forms
{
    /// <summary>
    /// Chooses the target connection for syncing the selected rows. The source is the sheet's
    /// connection and can be replaced by another one.
    /// </summary>
    public partial class SyncSelectionForm : Form
    {
        public MdmConnection SourceConnection { get; set; }
        public MdmConnection TargetConnection { get; set; }

        public SyncSelectionForm(MdmConnection sourceConnection)
        {
            InitializeComponent();
            SourceConnection = sourceConnection;
            // The null-conditional call shows a null source as an empty box instead of throwing;
            // the sync button then stays off until a source is picked.
            tbSourceDatabase.Text = sourceConnection?.ToString();
        }

        private void SyncSelectionForm_Load(object sender, EventArgs e)
        {
            EnableConfirmButtonIfPossible();
        }

        private void btnSelectSourceConnection_Click(object sender, EventArgs e)
        {
            LoginForm loginForm = new LoginForm(LoginForm.LoginType.Sync, false);
            loginForm.ShowDialog();

            // When the dialog gives no connection, the previous choice and its text box are kept.
            if (loginForm.Connection != null)
            {
                SourceConnection = loginForm.Connection;
                tbSourceDatabase.Text = SourceConnection.ToString();

                EnableConfirmButtonIfPossible();
            }
        }

        private void btnSelectTargetConnection_Click(object sender, EventArgs e)
        {
            LoginForm loginForm = new LoginForm(LoginForm.LoginType.Sync, false);
            loginForm.ShowDialog();

            if (loginForm.Connection != null)
            {
                TargetConnection = loginForm.Connection;
                tbTargetDatabase.Text = TargetConnection.ToString();

                EnableConfirmButtonIfPossible();
            }
        }

        private void EnableConfirmButtonIfPossible()
        {
            btnSync.Enabled = SourceConnection != null && TargetConnection != null;
        }
    }
}
