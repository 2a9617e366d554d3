using SyreRo.Model;
using System;
using System.Windows.Forms;

namespace SyreRo.Forms
{
    /// <summary>
    /// Asks for the display name under which a table is added to My Favorites. The name must not
    /// be blank and must differ from the favorites already saved for the same table.
    /// </summary>
    public partial class AddToFavoritesForm : Form
    {
        public AddToFavoritesForm(string dataSource, string databaseName, string tableName, string tableDisplayName)
        {
            InitializeComponent();
            DataSource = dataSource;
            DatabaseName = databaseName;
            TableName = tableName;

            tbServer.Text = dataSource;
            tbDatabase.Text = databaseName;
            tbTable.Text = tableName;
            // The table's display name is offered as the favorite's name.
            tbDisplayName.Text = tableDisplayName;
            btnConfirm.Enabled = !string.IsNullOrEmpty(tbDisplayName.Text);
        }

        private string DataSource { get; }
        private string DatabaseName { get; }
        private string TableName { get; }

        /// <summary>
        /// Set only when the dialog closes with OK.
        /// </summary>
        public string ConfirmedDisplayName { get; private set; }

        private void tbDisplayName_TextChanged(object sender, EventArgs e)
        {
            btnConfirm.Enabled = !string.IsNullOrEmpty(tbDisplayName.Text);
        }

        private void btnConfirm_Click(object sender, EventArgs e)
        {
            var displayName = tbDisplayName.Text;

            // Favorites are looked up by server, database, table and display name, so a second
            // favorite with the same name for the same table is refused and the dialog stays open.
            if (ApplicationConfig.GetMyFavoriteTable(DataSource, DatabaseName, TableName, displayName) != null)
            {
                MessageBox.Show(DialogMessages.MyFavoriteTableDisplayNameAlreadyExists, "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            ConfirmedDisplayName = displayName;
            DialogResult = DialogResult.OK;
        }
    }
}
