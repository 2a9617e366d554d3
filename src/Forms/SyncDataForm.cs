/*
 * Collects the source and target connections of a sync through modal login dialogs, then exposes
 * them with the schema filter and system-versioned choice to whoever shows this form. Picking a
 * source also refills the schema list from the source's tables and resets the checkbox from its
 * server type. The confirm button is enabled only once both connections are set.
 */
using SyreRo.DataAccess;
using SyreRo.Model;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace SyreRo.Forms
{
    /// <summary>
    /// Chooses the source and target connection of a sync, with an optional schema filter and
    /// whether only system-versioned tables take part.
    /// </summary>
    public partial class SyncDataForm : Form
    {
        public MdmConnection SourceConnection { get; set; }
        public MdmConnection TargetConnection { get; set; }
        public bool SystemVersionedTablesOnly { get { return cbSystemVersionedTablesOnly.Checked; } }

        /// <summary>
        /// Null before a source connection fills the list, and an empty string when the leading
        /// blank entry is picked.
        /// </summary>
        public string OptionalSchemaNameFilter { get { return dlSchemaNames.SelectedItem?.ToString(); } }

        public SyncDataForm()
        {
            InitializeComponent();
        }

        private void SyncDataForm_Load(object sender, EventArgs e)
        {
            // Stays disabled until both connections are picked.
            btnSync.Enabled = false;
        }

        private void btnSelectSourceConnection_Click(object sender, EventArgs e)
        {
            LoginForm loginForm = new LoginForm(LoginForm.LoginType.Sync, false);
            loginForm.ShowDialog();

            // A dialog returning no connection leaves the earlier choice, text and schema list as
            // they were.
            if (loginForm.Connection != null)
            {
                SourceConnection = loginForm.Connection;
                tbSourceDatabase.Text = SourceConnection.ToString();

                // SourceConnection must be assigned before the two calls below, since both read
                // it.
                EnableConfirmButtonIfPossible();
                InitializeSchemaFilterDropdownList();
                SetSystemVersionedTablesOnlyCheckboxEnabledState();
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

        private void InitializeSchemaFilterDropdownList()
        {
            // Cleared first so picking another source replaces the old schemas instead of adding
            // to them.
            dlSchemaNames.Items.Clear();

            // Any exception before the items are added leaves the list empty, so the filter stays
            // null.
            try
            {
                ITableDataProvider tableProvider = ProviderInstanceCreator.CreateTableDataProvider(SourceConnection, SourceConnection.Database, true);

                List<string> allTables = tableProvider.GetTableList(out _);

                List<string> schemaNameList = new List<string>();
                foreach (string tableName in allTables)
                {
                    // Tables whose name does not split are skipped, and Contains keeps one entry
                    // per schema, e.g. "dbo.A", "dbo.B", "sales.C" give "dbo" and "sales".
                    if (MdmProviderBase.SplitTable(tableName, out string schemaName, out _) && !schemaNameList.Contains(schemaName))
                        schemaNameList.Add(schemaName);
                }

                // Blank entry first, so picking it means no schema filter.
                dlSchemaNames.Items.Add(string.Empty);
                dlSchemaNames.Items.AddRange(schemaNameList.ToArray());
            }
            catch
            {

            }
        }

        private void SetSystemVersionedTablesOnlyCheckboxEnabledState()
        {
            bool serverHasSystemVersioningSupport = ServerType.HasSystemVersioningSupport(SourceConnection.ServerConnectionType);

            // A server without support forces the box unchecked and locks it; a supporting one
            // checks it again.
            cbSystemVersionedTablesOnly.Checked = serverHasSystemVersioningSupport;
            cbSystemVersionedTablesOnly.Enabled = serverHasSystemVersioningSupport;
        }

        private void EnableConfirmButtonIfPossible()
        {
            btnSync.Enabled = SourceConnection != null && TargetConnection != null;
        }
    }
}
