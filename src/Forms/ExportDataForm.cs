/*
 * Dialog that gathers the settings for exporting table data to files: a source connection, an
 * export folder, an optional schema filter and a system-versioned-only flag. On load the folder is
 * prefilled from the stored setting or a fallback under the user profile. Choosing a connection
 * through the login dialog enables Confirm, lists schemas and sets the checkbox. Confirm checks
 * the folder, saves it as the new default and closes with OK. The caller then reads the public
 * properties.
 */
using SyreRo.DataAccess;
using SyreRo.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace SyreRo.Forms
{
    public partial class ExportDataForm : Form
    {
        /// <summary>
        /// Set only from the login dialog; while null, Confirm stays disabled.
        /// </summary>
        public MdmConnection SourceConnection { get; set; }
        public DirectoryInfo ExportFolder { get; set; }
        public bool SystemVersionedTablesOnly { get { return cbSystemVersionedTablesOnly.Checked; } }

        /// <summary>
        /// Returns null if nothing is selected and an empty string if the blank first entry is
        /// selected.
        /// </summary>
        public string OptionalSchemaNameFilter { get { return dlSchemaNames.SelectedItem?.ToString(); } }

        public ExportDataForm()
        {
            InitializeComponent();
        }

        private void ExportDataForm_Load(object sender, EventArgs e)
        {
            // Confirm needs a connection, which no path sets before load finishes.
            btnExport.Enabled = false;

            string exportFolder = ApplicationConfig.ExportToFileFolder;
            if (!string.IsNullOrEmpty(exportFolder) && Directory.Exists(exportFolder))
            {
                ExportFolder = new DirectoryInfo(exportFolder);
                tbExportFolder.Text = exportFolder;
            }
            else
            {
                string userProfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                // Fallback order is source\repos, then Downloads, then the profile root, taking
                // the first that exists.
                string sourceRepos = Path.Combine(userProfile, "source\\repos");
                string downloads = Path.Combine(userProfile, "Downloads");

                string initialDirectory = Directory.Exists(sourceRepos) ? sourceRepos : (Directory.Exists(downloads) ? downloads : userProfile);
                ExportFolder = new DirectoryInfo(initialDirectory);
                tbExportFolder.Text = initialDirectory;
            }
        }

        private void btnSelectSourceConnection_Click(object sender, EventArgs e)
        {
            // If the dialog closes without a connection, the earlier connection, schema list and
            // checkbox state stay as they were.
            LoginForm loginForm = new LoginForm(LoginForm.LoginType.Export, false);
            loginForm.ShowDialog();

            if (loginForm.Connection != null)
            {
                SourceConnection = loginForm.Connection;
                tbSourceDatabase.Text = SourceConnection.ToString();

                // Confirm is enabled only here, so later edits to the folder text do not toggle
                // it; the folder is checked again on Confirm.
                EnableConfirmButtonIfPossible();
                InitializeSchemaFilterDropdownList();
                SetSystemVersionedTablesOnlyCheckboxEnabledState();
            }

            loginForm.Dispose();
        }

        private void btnExport_Click(object sender, EventArgs e)
        {
            // The folder is checked only when the text differs from the folder already held.
            // Folders set on load or from the picker already passed an existence check.
            if (ExportFolder.FullName != tbExportFolder.Text)
            {
                if (!Directory.Exists(tbExportFolder.Text))
                {
                    MessageBox.Show("Export folder does not exist." + Environment.NewLine + "Please enter a valid export folder."
                        , "Export folder", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return;
                }
                else
                {
                    ExportFolder = new DirectoryInfo(tbExportFolder.Text);
                }
            }

            // This runs after validation so that a folder which does not exist is never stored as
            // the default.
            UpdateExportToFileFolderConfigIfNeeded(tbExportFolder.Text);

            // Setting DialogResult closes the modal dialog with OK.
            DialogResult = DialogResult.OK;
        }

        private void btnPickExportFolder_Click(object sender, EventArgs e)
        {
            ExportFolderDialog.SelectedPath = tbExportFolder.Text;
            if (ExportFolderDialog.ShowDialog() == DialogResult.OK)
            {
                tbExportFolder.Text = ExportFolderDialog.SelectedPath;
                ExportFolder = new DirectoryInfo(ExportFolderDialog.SelectedPath);
            }
        }

        private void InitializeSchemaFilterDropdownList()
        {
            // The list is cleared first, so if the provider throws it stays empty and no filter
            // can be chosen.
            dlSchemaNames.Items.Clear();

            try
            {
                ITableDataProvider tableProvider = ProviderInstanceCreator.CreateTableDataProvider(SourceConnection, SourceConnection.Database, true);

                List<string> allTables = tableProvider.GetTableList(out _);

                List<string> schemaNameList = new List<string>();
                foreach (string tableName in allTables)
                {
                    // Only names that SplitTable accepts contribute a schema. Duplicates are
                    // skipped, so tables a.x and a.y add "a" once.
                    if (MdmProviderBase.SplitTable(tableName, out string schemaName, out _) && !schemaNameList.Contains(schemaName))
                        schemaNameList.Add(schemaName);
                }

                // A blank first entry lets the user choose not to filter by schema.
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

            // The checkbox is both checked and enabled only when the server type supports system
            // versioning. Otherwise it is forced off and locked.
            cbSystemVersionedTablesOnly.Checked = serverHasSystemVersioningSupport;
            cbSystemVersionedTablesOnly.Enabled = serverHasSystemVersioningSupport;
        }

        private void EnableConfirmButtonIfPossible()
        {
            btnExport.Enabled = SourceConnection != null && !string.IsNullOrEmpty(tbExportFolder.Text);
        }

        private void UpdateExportToFileFolderConfigIfNeeded(string exportFolder)
        {
            try
            {
                // Comparing first avoids rewriting the stored setting when the folder has not
                // changed.
                if (exportFolder != ApplicationConfig.ExportToFileFolder)
                {
                    // The persisted setting is written before the cached value, so a failed write
                    // leaves the cache unchanged.
                    ApplicationConfig.SetSetting("ExportToFileFolder", exportFolder);
                    ApplicationConfig.ExportToFileFolder = exportFolder;
                }
            }
            catch (Exception)
            {
                // The error is only reported, and the export still proceeds with the chosen
                // folder.
                MessageBox.Show(DialogMessages.SaveDialogConfigError, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }
    }
}
