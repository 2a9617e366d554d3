using SyreRo.Model;
using System;
using System.Windows.Forms;

namespace SyreRo.Forms
{
    /// <summary>
    /// Chooses the database to restore and the point in time to compare it with.
    /// </summary>
    public partial class SyncRestoreForm : Form
    {
        public MdmConnection TargetConnection { get; set; }

        /// <summary>
        /// The picked date plus the picked time of day.
        /// </summary>
        public DateTime SelectedDateTime { get { return dtpRestoreDate.Value.Date + dtpRestoreTime.Value.TimeOfDay; } }

        public SyncRestoreForm()
        {
            InitializeComponent();
        }

        private void SyncRestoreForm_Load(object sender, EventArgs e)
        {
            // Stays disabled until a target connection is picked.
            btnRestore.Enabled = false;

            // Starts at midnight of today.
            dtpRestoreDate.Value = DateTime.Today;
            dtpRestoreTime.Value = DateTime.Today;
        }

        private void btnSelectTargetConnection_Click(object sender, EventArgs e)
        {
            LoginForm loginForm = new LoginForm(LoginForm.LoginType.Sync, false);
            loginForm.ShowDialog();

            if (loginForm.Connection != null)
            {
                TargetConnection = loginForm.Connection;
                tbTargetDatabase.Text = TargetConnection.ToString();

                btnRestore.Enabled = true;
            }
        }
    }
}
