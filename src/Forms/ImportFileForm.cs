/*
 * Dialog that gathers the settings for importing a JSON or CSV file into a database table: a
 * source file, a target connection and a target table chosen from the tables of that connection.
 * Picking a file enables the CSV delimiter list only for .csv files. Picking a connection fills
 * the table list with display names. Confirm, whose DialogResult is OK, is enabled only when the
 * file, connection and table are all set. After the dialog closes, the caller reads the properties
 * and can call GetEmptyTargetDataTable for the chosen table.
 */
using SyreRo.DataAccess;
using SyreRo.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace SyreRo.Forms
{
    public partial class ImportFileForm : Form
    {
        public string SourceFilePath { get { return tbSourceFilePath.Text; } }
        public bool ColumnNamesOnFirstRow { get { return cbColumnNamesOnFirstRow.Checked; } }
        public string CsvColumnDelimiter
        {
            // The blank first entry has a null key, so it yields null rather than an empty string.
            get { return !string.IsNullOrEmpty(dlCsvColumnDelimiter.SelectedValue?.ToString()) ? dlCsvColumnDelimiter.SelectedValue?.ToString() : null; }
        }
        public MdmConnection TargetConnection { get; set; }
        /// <summary>
        /// The blank first entry in the list has a null key, so choosing it gives null and keeps
        /// Confirm disabled.
        /// </summary>
        public string TargetTable { get { return dlTargetTable.SelectedValue?.ToString(); } }

        /// <summary>
        /// Needs TargetConnection and TargetTable to be set, which is guaranteed once the dialog
        /// has been confirmed. Each call creates a new provider.
        /// </summary>
        public DataTable GetEmptyTargetDataTable()
        {
            ITableDataProvider targetTableDataProvider = ProviderInstanceCreator.CreateTableDataProvider(TargetConnection, TargetConnection.Database, true);
            return targetTableDataProvider.GetEmptyDataTable(TargetTable);
        }

        public ImportFileForm()
        {
            InitializeComponent();
        }

        private void ImportFileForm_Load(object sender, EventArgs e)
        {
            btnSync.Enabled = false;

            openFileDialog.Filter = "all import files (*.json;*.csv)|*.json;*.csv|json files (*.json)|*.json|csv files (*.csv)|*.csv";

            // The default pair gives a blank first choice. The tab entry's key is the two
            // characters backslash and t, not a tab character.
            var columnDelimiterList = new[]
            {
                default(KeyValuePair<string, string>)
                , new KeyValuePair<string, string>(";", "semicolon (;)")
                , new KeyValuePair<string, string>(",", "comma (,)")
                , new KeyValuePair<string, string>("|", "pipe (|)")
                , new KeyValuePair<string, string>("\\t", @"tab (\t)")
            }.ToList();

            dlCsvColumnDelimiter.ValueMember = "Key";
            dlCsvColumnDelimiter.DisplayMember = "Value";
            dlCsvColumnDelimiter.DataSource = columnDelimiterList;
        }

        private void btnSelectSourceFile_Click(object sender, EventArgs e)
        {
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                tbSourceFilePath.Text = openFileDialog.FileName;

                try
                {
                    FileInfo fi = new FileInfo(openFileDialog.FileName);
                    // Comparison ignores case, so ".CSV" also enables the delimiter list. If
                    // FileInfo throws, the path is still shown but the Confirm state is not
                    // re-evaluated.
                    dlCsvColumnDelimiter.Enabled = (fi.Extension.ToLower() == ".csv");
                    EnableConfirmButtonIfPossible();
                }
                catch
                {

                }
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

                // Assigning the table list can raise SelectedIndexChanged, but Confirm is
                // evaluated again here after TargetConnection is set.
                InitializeTargetTableDropdownList();
                EnableConfirmButtonIfPossible();
            }
        }

        private void dlTargetTable_SelectedIndexChanged(object sender, EventArgs e)
        {
            EnableConfirmButtonIfPossible();
        }

        private void InitializeTargetTableDropdownList()
        {
            try
            {
                ITableDataProvider tableProvider = ProviderInstanceCreator.CreateTableDataProvider(TargetConnection, TargetConnection.Database, true);
                var tables = tableProvider.GetTableList(out var tableClassifications);

                IExtendedPropertyProvider epProvider = ProviderInstanceCreator.CreateExtendedPropertyProvider(TargetConnection, TargetConnection.Database);
                var displayNames = epProvider.GetTableDisplayNames();

                dlTargetTable.ValueMember = "Key";
                dlTargetTable.DisplayMember = "Value";
                // Each entry maps the table name (the value) to its display name, falling back to
                // the table name. A blank entry is put first so that no table is preselected.
                dlTargetTable.DataSource = tables.Select(x => new KeyValuePair<string, string>(x, displayNames.ContainsKey(x) ? displayNames[x] : x)).Prepend(new KeyValuePair<string, string>()).ToList();
            }
            catch
            {
                MessageBox.Show("Something went wrong fetching Table Info.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        private void EnableConfirmButtonIfPossible()
        {
            // All three parts are required; the delimiter is optional, even for CSV.
            btnSync.Enabled = !string.IsNullOrEmpty(SourceFilePath) && TargetConnection != null && !string.IsNullOrEmpty(TargetTable);
        }
    }
}
