/*
 * Runs the Excel ribbon tab's button and checkbox handlers. Each handler opens a dialog or reads
 * the current worksheet selection, then drives the shared MainDataController, and most finish by
 * refreshing the sheet, reactivating this tab and re-enabling the ribbon through
 * SetApplicationState and ToggleRibbon. Most data handlers first refuse to run while a cell is in
 * edit mode, return early on a dummy sheet, and switch back to the managed workbook before
 * touching it. Connect builds the data controller and the two task panes, and Disconnect disposes
 * them, so the handlers that use them without a check depend on Connect having run. Table loads
 * all go through RefreshData, which turns a load result into a message, a preload-filter prompt or
 * a true/false answer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using Microsoft.Office.Core;
using Microsoft.Office.Tools.Ribbon;
using Microsoft.Office.Interop.Excel;
using System.IO;
using System.Windows.Forms;
using System.Text;
using SyreRo.Controller;
using SyreRo.Forms;
using SyreRo.Forms.TableProperties;
using SyreRo.Model;
using SyreRo.Model.SyncData;
using SyreRo.Controller.DataController;
using SyreRo.Model.SheetSettings;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace SyreRo
{
    public partial class CustomRibbon
    {

        #region Properties

        /// <summary>
        /// Shared data controller. Connect and the sync, import and export handlers create it
        /// lazily, and Disconnect disposes it and sets it back to null. Save, delete, data form,
        /// validation-list reload and RefreshData use it without a null check.
        /// </summary>
        private MainDataController _dataController;

        /// <summary>
        /// Shorthand for the host Excel application, read on every access rather than cached.
        /// </summary>
        private static Microsoft.Office.Interop.Excel.Application XlApplication { get { return Globals.ThisAddIn.Application; } }

        /// <summary>
        /// Calls ManagedSheetManager.GetSettings on every access rather than holding a reference.
        /// After a load that opens a new sheet, later reads can therefore return a different entry
        /// than reads made before the load.
        /// </summary>
        private static ManagedSheetEntry CurrentManagedSheet { get { return ManagedSheetManager.GetSettings(); } }

        #endregion

        #region Constructor and Event Handlers

        /// <summary>
        /// Load handler that the designer wires to the ribbon's Load event; it does nothing, so the
        /// ribbon's state comes only from InitializeRibbon and the individual handlers.
        /// </summary>
        private void CustomRibbon_Load(object sender, RibbonUIEventArgs e)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Public setup that other code calls, including the license-key and settings-import
        /// handlers. It sets the connect-related buttons' enabled state, the version and support
        /// labels, and copies each stored ApplicationConfig flag onto its checkbox, so calling it
        /// again after the config changes resyncs the menu.
        /// </summary>
        public void InitializeRibbon(bool enableConnectButton)
        {
            // set connect/disconnect
            btnConnect.Enabled = enableConnectButton;
            // The sync split button, its first menu item and Sync Restore follow the same flag as
            // Connect, so none of them can be used until a caller passes true.
            btnSyncConnect.Enabled = enableConnectButton;
            btnSyncConnectMenuItem.Enabled = enableConnectButton;
            btnSyncRestore.Enabled = enableConnectButton;

            // set label of current version
            string currentVersion = ApplicationState.GetPublishVersion();
            // The label shows "Version: " followed by whatever GetPublishVersion returns.
            lblVersionInfo.Label = "Version: " + currentVersion;

            // check supported version
            int officeVersion = ApplicationState.GetOfficeVersion();
            // Any positive version number counts as supported and clears the warning label; zero
            // or a negative value shows the unsupported-Excel warning.
            lblSupported.Label = officeVersion > 0 ? "" : "Warning: this version of Excel is not supported.";

            // set data form button
            btnDataForm.Visible = ApplicationConfig.EnableDataFormButton;

            // initialize checkboxes settings
            cbSaveEmptyValueAsNull.Checked = ApplicationConfig.SaveEmptyValueAsNullWhenPossible;
            cbHideAutoIncrementColumns.Checked = ApplicationConfig.HideAutoIncrementColumns;
            cbKeepSelectedFiltersAndSortingOnSave.Checked = ApplicationConfig.KeepSelectedFiltersAndSortingOnSave;
            cbTrimOnSave.Checked = ApplicationConfig.TrimOnSave;
            cbDisplayNullAsBlank.Checked = ApplicationConfig.DisplayNullAsBlank;
            cbShowHiddenTables.Checked = ApplicationConfig.ShowHiddenTables;
            // The threshold is shown in the button's label, not in a checkbox, so it is set
            // through the shared label formatter.
            SetPreloadFilterRowCountThresholdLabel(ApplicationConfig.PreloadFilterRowCountThreshold);
            cbShowMyFavoritesByDefault.Checked = ApplicationConfig.ShowMyFavoritesByDefault;
            cbShowHiddenColumns.Checked = ApplicationConfig.ShowHiddenColumns;
        }

        /// <summary>
        /// Toggles the connection, using the button label as the state: the text "Connect" means
        /// disconnected. Connect changes the label to "Disconnect" only after valid credentials,
        /// and Disconnect sets it back only if the user does not cancel at the unsaved-changes
        /// prompt.
        /// </summary>
        private void btnConnect_Click(object sender, RibbonControlEventArgs e)
        {
            // Excel rejects most object-model calls while a cell is being edited, so this handler
            // and most others stop here with an information box.
            if (XlApplication.IsEditing())
            {
                MessageBox.Show(DialogMessages.IsEditingInformation, "Action cancelled", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            // The comparison is against the exact label text. Renaming the label in Connect or
            // Disconnect without updating this check would make the button always take one branch.
            if (btnConnect.Label == "Connect")
                Connect();
            else
                Disconnect();

            // re-activate main ribbon
            this.Tabs[0].RibbonUI.ActivateTab(this.tabAddIn.Name);
        }

        /// <summary>
        /// Opens the login dialog to add another server. It refreshes the table selector for the
        /// returned server key and shows the pane. The selector pane is read before the null check,
        /// so this depends on Connect having created it.
        /// </summary>
        private void btnAddConnection_Click(object sender, RibbonControlEventArgs e)
        {
            if (XlApplication.IsEditing())
            {
                MessageBox.Show(DialogMessages.IsEditingInformation, "Action cancelled", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            // ShowDialog blocks until the login form closes; its ServerKey is read afterwards.
            LoginForm loginForm = new LoginForm(LoginForm.LoginType.Connect);
            loginForm.ShowDialog();

            DatabaseTableSelector dts = (DatabaseTableSelector)ApplicationState.TaskPanes.TaskPaneDatabaseTableSelector.Control;
            // A null ServerKey leaves the selector unchanged; otherwise the selector reloads that
            // server's tree, and the second argument is passed as true.
            if (loginForm.ServerKey != null)
            {
                dts.RefreshDatabaseTableSelector(loginForm.ServerKey, true);
                ApplicationState.TaskPanes.TaskPaneDatabaseTableSelector.Visible = true;
            }

            // re-activate main ribbon
            this.Tabs[0].RibbonUI.ActivateTab(this.tabAddIn.Name);
        }

        /// <summary>
        /// Flips the table-selector pane's visibility.
        /// </summary>
        private void btnSelectTable_Click(object sender, RibbonControlEventArgs e)
        {
            Microsoft.Office.Tools.CustomTaskPane taskPaneDatabaseTableSelector = ApplicationState.TaskPanes.TaskPaneDatabaseTableSelector;
            try
            {
                taskPaneDatabaseTableSelector.Visible = !taskPaneDatabaseTableSelector.Visible;
            } 
            catch(Exception)
            {
                // Any exception from toggling falls back to setting Visible to false instead of
                // passing the error to the ribbon.
                taskPaneDatabaseTableSelector.Visible = false;
            }
        }


        /// <summary>
        /// Reloads the current table from the database. It warns first about unsaved edits and may
        /// offer to drop the active filter so the full table loads.
        /// </summary>
        private void btnRefresh_Click(object sender, RibbonControlEventArgs e)
        {
            if (XlApplication.IsEditing())
            {
                MessageBox.Show(DialogMessages.IsEditingInformation, "Action cancelled", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            // A dummy entry has no real table behind it, so there is nothing to reload.
            if (CurrentManagedSheet.IsDummy) return;

            XlApplication.ActivateManagedWorkbook();

            // Answering No keeps the pending edits and cancels the refresh; Yes continues and the
            // reload discards them.
            if (CurrentManagedSheet.ChangeTracker.DataChanged())
            {
                DialogResult result = MessageBox.Show(DialogMessages.SaveDialogDisconnectWarning, "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
                if (result == DialogResult.No) return;
            }

            // The question is asked only for ordinary table views that are narrowed by a where
            // clause or a top-1000 limit. History and as-of views skip it and always reload with
            // their existing clause.
            if (!CurrentManagedSheet.ShowHistory && !CurrentManagedSheet.IsAsOf && (!string.IsNullOrEmpty(CurrentManagedSheet.WhereClause) || CurrentManagedSheet.IsTop1000))
            {
                var msgResult = MessageBox.Show(DialogMessages.RefreshWithWhereClauseQuestion, "Refresh", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);

                if (msgResult == DialogResult.Cancel) return;
                // Yes clears the where clause, its parameters and the top-1000 flag on the entry,
                // so RefreshData loads the whole table; No reloads with the current filter
                // unchanged.
                if (msgResult == DialogResult.Yes)
                {
                    CurrentManagedSheet.WhereClause = null;
                    CurrentManagedSheet.WhereClauseParameters = null;
                    CurrentManagedSheet.IsTop1000 = false;
                }
            }

            // The ribbon is re-enabled only when RefreshData reports a successful data table load;
            // on an error or a cancelled preload filter the ribbon is left as it was.
            if (RefreshData(CurrentManagedSheet, true))
            {
                // re-activate main ribbon
                this.Tabs[0].RibbonUI.ActivateTab(this.tabAddIn.Name);

                // enable ribbon
                XlApplication.SetApplicationState(true, CurrentManagedSheet);
                this.ToggleRibbon(true);

                // enable select table button
                btnSelectTable.Enabled = true;
            }
        }

        /// <summary>
        /// Writes pending edits through the data controller inside a progress dialog. On success it
        /// reloads the sheet, and it then re-enables the ribbon either way.
        /// </summary>
        private void btnSave_Click(object sender, RibbonControlEventArgs e)
        {
            if (XlApplication.IsEditing())
            {
                MessageBox.Show(DialogMessages.IsEditingInformation, "Action cancelled", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            if (CurrentManagedSheet.IsDummy) return;

            XlApplication.ActivateManagedWorkbook();

            // The save runs in the progress form's callback; the form exposes the outcome through
            // SaveSuccess after ShowDialog returns.
            var pf = new ProgressForm(() => { return _dataController.SaveData(CurrentManagedSheet); }, "Saving...");
            pf.ShowDialog();
                
            // don't refresh when the save process had any problems
            bool saveSuccess = pf.SaveSuccess;

            // On success the sheet is reloaded so generated values and other server-side changes
            // appear. The stored keep-filters setting decides whether the user's Excel filters and
            // sort order survive the reload.
            if (saveSuccess)
            {
                var keepSelectedFiltersAndSortings = ApplicationConfig.KeepSelectedFiltersAndSortingOnSave;

                // refresh the grid and set status to saved
                RefreshData(CurrentManagedSheet, keepSelectedFiltersAndSortings: keepSelectedFiltersAndSortings);

                // enable select table button
                btnSelectTable.Enabled = true;
            }
            
            // Save stays enabled only after a successful save; after a failed save the button is
            // disabled.
            btnSave.Enabled = saveSuccess;

            // re-activate main ribbon
            this.Tabs[0].RibbonUI.ActivateTab(this.tabAddIn.Name);

            XlApplication.SetApplicationState(true, CurrentManagedSheet);
            this.ToggleRibbon(true);
        }

        /// <summary>
        /// Opens Excel's built-in data form on the active sheet. First it asks the controller
        /// whether the sheet's field count allows it.
        /// </summary>
        private void btnDataForm_Click(object sender, RibbonControlEventArgs e)
        {
            if (XlApplication.IsEditing())
            {
                MessageBox.Show(DialogMessages.IsEditingInformation, "Action cancelled", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            // When DataFormSupported returns false, the user is told the sheet has too many fields
            // and Excel's form is never called.
            if (!_dataController.DataFormSupported())
            {
                MessageBox.Show(DialogMessages.TooManyFieldsDataForm, "Too many fields", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            try
            {
                // The flag is set before the form opens, so the change tracker already knows the
                // edits came through the data form if the form fails partway.
                CurrentManagedSheet.ChangeTracker.DataFormDialogUsed = true;

                Worksheet activeSheet = (Worksheet)Globals.ThisAddIn.Application.ActiveSheet;

                activeSheet.ShowDataForm();
            }
            catch (Exception exc)
            {
                System.Windows.Forms.MessageBox.Show("The following error prevented Excel from displaying the Data Form:" + System.Environment.NewLine + exc.Message + System.Environment.NewLine + System.Environment.NewLine + exc.StackTrace, "Error while loading Data Form", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Deletes the selected data rows right away. If there are unsaved edits, it offers to save
        /// them first and then finds the same records again by their internal key column.
        /// </summary>
        private void btnDelete_Click(object sender, RibbonControlEventArgs e)
        {
            if (XlApplication.IsEditing())
            {
                MessageBox.Show(DialogMessages.IsEditingInformation, "Action cancelled", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            if (CurrentManagedSheet.IsDummy) return;

            XlApplication.ActivateManagedWorkbook();

            // Rows are captured before any save, as worksheet row numbers of visible selected
            // rows, excluding the header row.
            List<int> rowsToDelete = GetSelectedRows();

            if (CurrentManagedSheet.ChangeTracker.DataChanged())
            {
                var msgResult = MessageBox.Show(DialogMessages.SaveDialogDeleteWarning, "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
                if (msgResult == DialogResult.Yes)
                {
                    // The save reloads the sheet, which can move records to other rows: the selected records
                    // are found again by their internal keys, and nothing is deleted when the save fails.
                    var keysToDelete = rowsToDelete.Select(row => CurrentManagedSheet.Sheet.GetRange(row, ApplicationState.InternalKeyColumnNumber).Value2?.ToString()).ToList();
                    btnSave_Click(sender, e);
                    if (CurrentManagedSheet.ChangeTracker.DataChanged()) return;
                    // The re-scan covers rows 2 up to the used range's row count. For example,
                    // with 10 used rows it checks rows 2 through 10 and keeps those whose internal
                    // key matches one collected earlier.
                    rowsToDelete = Enumerable.Range(2, CurrentManagedSheet.Sheet.UsedRange.Rows.Count - 1)
                        .Where(row => keysToDelete.Contains(CurrentManagedSheet.Sheet.GetRange(row, ApplicationState.InternalKeyColumnNumber).Value2?.ToString())).ToList();
                }
                else
                    return;
            }

            // For example, three rows gives "Are you sure you want to delete the 3 selected
            // rows?"; one row uses the singular text.
            var msg = (rowsToDelete.Count > 1 ? $"Are you sure you want to delete the {rowsToDelete.Count.ToString()} selected rows?" : "Are you sure you want to delete the selected row?") + Environment.NewLine + "This operation cannot be undone.";

            DialogResult dialogResult = MessageBox.Show(msg, "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
            if (dialogResult == DialogResult.No) return;

            // The delete runs inside the progress form, and NrOfAffectedRows reports how many rows
            // the controller says were removed.
            var pf = new ProgressForm(() => { return _dataController.DeleteData(CurrentManagedSheet, rowsToDelete); }, "Deleting...");
            pf.ShowDialog();

            var nrOfAffectedRows = pf.NrOfAffectedRows;

            var keepSelectedFiltersAndSortings = ApplicationConfig.KeepSelectedFiltersAndSortingOnSave;
            // The caption is only set when the counts differ. For example, 3 selected and 2
            // deleted shows "Deleted 2 row(s)."; when they match it stays null.
            var progressPostCaption = (rowsToDelete.Count != nrOfAffectedRows ? $"Deleted {nrOfAffectedRows} row(s)." : null);

            RefreshData(CurrentManagedSheet, keepSelectedFiltersAndSortings: keepSelectedFiltersAndSortings, progressPostCaption: progressPostCaption);

            // enable select table button
            btnSelectTable.Enabled = true;

            // re-activate main ribbon
            this.Tabs[0].RibbonUI.ActivateTab(this.tabAddIn.Name);

            XlApplication.SetApplicationState(true, CurrentManagedSheet);
            this.ToggleRibbon(true);
        }

        /// <summary>
        /// Handles the dropdown-helper toggle. Office has already flipped Checked when Click fires,
        /// so the new label shows the action the next click will perform, and the shared option
        /// follows the new state.
        /// </summary>
        private void tglDropdownHelper_Click(object sender, RibbonControlEventArgs e)
        {
            // set toggle text
            tglDropdownHelper.Label = tglDropdownHelper.Checked ? "Disable Dropdowns" : "Enable Dropdowns";

            // set toggle state
            ApplicationState.Options.EnableDropdownHelper = tglDropdownHelper.Checked;

            // determine validation state and hide dropdown when disabled
            try
            {
                // DO NOT show the Dropdown Helper in the Edit Mode or when the focused cell is not a validated list
                if (ApplicationState.Options.EnableDropdownHelper && !XlApplication.IsEditing() && CurrentManagedSheet != null && !CurrentManagedSheet.IsDummy)
                {
                    // The pane is shown only when the current selection has a validation list on
                    // the managed sheet, and only then is its content rebuilt from that selection.
                    var selection = (Microsoft.Office.Interop.Excel.Range)XlApplication.Selection;
                    ApplicationState.TaskPanes.TaskPaneDropdownHelper.Visible = selection.HasValidation(CurrentManagedSheet);
                    if (selection.HasValidation(CurrentManagedSheet))
                    {
                        var dropdownControl = (Forms.DropdownHelper)ApplicationState.TaskPanes.TaskPaneDropdownHelper.Control;
                        dropdownControl.RefreshDropdownHelper();
                    }
                }
                else
                {
                    ApplicationState.TaskPanes.TaskPaneDropdownHelper.Visible = false;
                }
            }
            catch(Exception)
            {
                ApplicationState.TaskPanes.TaskPaneDropdownHelper.Visible = false;
            }
        }
        
        /// <summary>
        /// Public way for other code to force the dropdown helper on. It sets the toggle, its label
        /// and the shared option, but it does not show or hide the task pane itself.
        /// </summary>
        public void EnableDropdownHelper()
        {
            // set toggle button
            tglDropdownHelper.Checked = true;

            // set toggle text
            tglDropdownHelper.Label = tglDropdownHelper.Checked ? "Disable DD Helper" : "Enable DD Helper";

            // set toggle state
            ApplicationState.Options.EnableDropdownHelper = tglDropdownHelper.Checked;
        }

        /// <summary>
        /// Starts a process with the Info button's SuperTip text as the target. Nothing happens
        /// when that text is empty.
        /// </summary>
        private void btnInfo_Click(object sender, RibbonControlEventArgs e)
        {
            if (btnInfo.SuperTip != string.Empty)
            {
                ProcessStartInfo sInfo = new ProcessStartInfo(btnInfo.SuperTip);
                Process.Start(sInfo);
            }
        }

        /// <summary>
        /// Each settings checkbox handler follows the same pattern: it saves the new value to the
        /// stored configuration, then updates the in-memory ApplicationConfig flag.
        /// </summary>
        private void cbSaveEmptyValueAsNull_Click(object sender, RibbonControlEventArgs e)
        {
            try
            {
                // Convert.ToInt32 on a bool gives 1 for true and 0 for false, so the setting is
                // stored as "1" or "0". If SetSetting throws, the in-memory flag is not updated
                // while the checkbox stays toggled, and only the error box appears.
                ApplicationConfig.SetSetting("SaveEmptyValueAsNullWhenPossible", Convert.ToInt32(cbSaveEmptyValueAsNull.Checked).ToString());
                ApplicationConfig.SaveEmptyValueAsNullWhenPossible = cbSaveEmptyValueAsNull.Checked;
            }
            catch (Exception)
            {
                MessageBox.Show(DialogMessages.SaveDialogConfigError, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Stores the hide-auto-increment flag as "1"/"0", then updates the in-memory copy.
        /// </summary>
        private void cbHideAutoIncrementColumns_Click(object sender, RibbonControlEventArgs e)
        {
            try
            {
                ApplicationConfig.SetSetting("HideAutoIncrementColumns", Convert.ToInt32(cbHideAutoIncrementColumns.Checked).ToString());
                ApplicationConfig.HideAutoIncrementColumns = cbHideAutoIncrementColumns.Checked;
            }
            catch (Exception)
            {
                MessageBox.Show(DialogMessages.SaveDialogConfigError, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// The in-memory flag set here is what the save and delete handlers read to decide whether
        /// Excel filters and sorting survive the reload.
        /// </summary>
        private void cbKeepSelectedFiltersAndSortingOnSave_Click(object sender, RibbonControlEventArgs e)
        {
            try
            {
                ApplicationConfig.SetSetting("KeepSelectedFiltersAndSortingOnSave", Convert.ToInt32(cbKeepSelectedFiltersAndSortingOnSave.Checked).ToString());
                ApplicationConfig.KeepSelectedFiltersAndSortingOnSave = cbKeepSelectedFiltersAndSortingOnSave.Checked;
            }
            catch (Exception)
            {
                MessageBox.Show(DialogMessages.SaveDialogConfigError, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Opens a new mail in Outlook, addressed to support, with the application name and version
        /// in the subject. When Outlook is missing, or has no profile, it shows the support
        /// information box instead.
        /// </summary>
        private void btnContactSupport_Click(object sender, RibbonControlEventArgs e)
        {
            try
            {
                // GetTypeFromProgID returns null when the ProgID is not registered, which is
                // treated as Outlook not being installed.
                Type outlookType = Type.GetTypeFromProgID("Outlook.Application");
                if (outlookType == null)
                {
                    MessageBox.Show(DialogMessages.ContactSupportInformation, "Contact Support", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                var outlookApp = (Microsoft.Office.Interop.Outlook.Application)Activator.CreateInstance(System.Runtime.InteropServices.Marshal.GetTypeFromCLSID(new Guid("0006F03A-0000-0000-C000-000000000046")));
                // An empty current profile name is treated as no usable Outlook, and the same
                // information box is shown as when Outlook is not installed.
                if (string.IsNullOrEmpty(outlookApp.Session.CurrentProfileName))
                { // (no outlook available)
                    MessageBox.Show(DialogMessages.ContactSupportInformation, "Contact Support", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                var mailItem = (Microsoft.Office.Interop.Outlook.MailItem)outlookApp.CreateItem(Microsoft.Office.Interop.Outlook.OlItemType.olMailItem);
                mailItem.To = "support@vendor.example";
                mailItem.Subject = ApplicationState.ApplicationName + " - Version: " + ApplicationState.GetPublishVersion();
                // Display(true) opens the mail window modally, so Excel waits until it closes. Any
                // COM failure along the way lands in the catch.
                mailItem.Display(true);
            }
            catch (Exception)
            {
                MessageBox.Show(DialogMessages.ContactSupportError, "Contact Support", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Shows the license dialog pre-filled with the stored key. It saves and applies a new key
        /// only when the user confirms a value that differs from the stored one.
        /// </summary>
        private void btnLicenseKey_Click(object sender, RibbonControlEventArgs e)
        {
            string existingLicenseKey = ApplicationConfig.GetLicenseKey();

            var form = new LicenseKeyForm(existingLicenseKey);

            var dialogResult = form.ShowDialog();

            // Confirming the same key as before skips saving, the success message, the settings
            // import and the ribbon re-initialization.
            if (dialogResult == DialogResult.OK && existingLicenseKey != form.LicenseKey)
            {
                ApplicationConfig.SetLicenseKey(form.LicenseKey);

                MessageBox.Show(DialogMessages.NewLicenseKeySuccessfullyApplied, "New License Key", MessageBoxButtons.OK, MessageBoxIcon.Information);

                // A license can carry user settings; when present they are imported into the
                // configuration before InitializeRibbon copies them onto the checkboxes.
                if(form.UserLicense != null && form.UserLicense.UserSettings != null)
                {
                    ApplicationConfig.ImportMdmUserSettings(form.UserLicense.UserSettings);
                }

                // toggle and show the connection buttons
                Globals.Ribbons.CustomRibbon.InitializeRibbon(true);
            }
        }

        /// <summary>
        /// Applies Excel filters built from the current selection. It gets the entry straight from
        /// the manager, so it can check for null, and it does not check for edit mode.
        /// </summary>
        private void btnFilterBySelection_Click(object sender, RibbonControlEventArgs e)
        {
            var se = ManagedSheetManager.GetSettings();
            if (se == null || se.IsDummy) return;

            // Filtering by selection needs an AutoFilter range on the sheet; without one the click
            // is ignored.
            if (se.Sheet == null || se.Sheet.AutoFilter == null) return;

            se.ApplyFiltersBySelection();
        }

        /// <summary>
        /// Removes all active Excel filters on the managed sheet without reloading from the
        /// database.
        /// </summary>
        private void btnClearAllFilters_Click(object sender, RibbonControlEventArgs e)
        {
            if (XlApplication.IsEditing())
            {
                MessageBox.Show(DialogMessages.IsEditingInformation, "Action cancelled", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            if (CurrentManagedSheet.IsDummy) return;

            XlApplication.ActivateManagedWorkbook();

            // remove the filters if available
            if (CurrentManagedSheet.Sheet.AutoFilter != null && CurrentManagedSheet.Sheet.AutoFilter.FilterMode)
            {
                // ShowAllData is only called when AutoFilter exists and FilterMode is true,
                // meaning some filter is currently hiding rows.
                CurrentManagedSheet.Sheet.ShowAllData();
            }

            // re-activate main ribbon
            this.Tabs[0].RibbonUI.ActivateTab(this.tabAddIn.Name);

            XlApplication.SetApplicationState(true, CurrentManagedSheet);
        }

        /// <summary>
        /// Stores the trim-on-save flag as "1"/"0", then updates the in-memory copy.
        /// </summary>
        private void cbTrimOnSave_Click(object sender, RibbonControlEventArgs e)
        {
            try
            {
                ApplicationConfig.SetSetting("TrimOnSave", Convert.ToInt32(cbTrimOnSave.Checked).ToString());
                ApplicationConfig.TrimOnSave = cbTrimOnSave.Checked;
            }
            catch (Exception)
            {
                MessageBox.Show(DialogMessages.SaveDialogConfigError, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Reloads the validation lists from the server when the user asks for it. If the dropdown
        /// helper is on and the selected cell has a list, the helper is also rebuilt.
        /// </summary>
        private void btnRefreshValidationLists_Click(object sender, RibbonControlEventArgs e)
        {
            if (XlApplication.IsEditing())
            {
                MessageBox.Show(DialogMessages.IsEditingInformation, "Action cancelled", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            if (CurrentManagedSheet.IsDummy) return;

            XlApplication.ActivateManagedWorkbook();

            // reload validation lists in file, only on buttonclick
            _dataController.ReloadValidationLists();

            // forceRefreshFromServer makes the open helper fetch its values again instead of
            // reusing what it already holds.
            if (ApplicationState.Options.EnableDropdownHelper)
            {
                var selection = (Microsoft.Office.Interop.Excel.Range)XlApplication.Selection;
                if (selection.HasValidation(CurrentManagedSheet))
                {
                    var dropdownControl = (Forms.DropdownHelper)ApplicationState.TaskPanes.TaskPaneDropdownHelper.Control;
                    dropdownControl.RefreshDropdownHelper(forceRefreshFromServer: true);
                }
            }

            // re-activate main ribbon
            this.Tabs[0].RibbonUI.ActivateTab(this.tabAddIn.Name);

            XlApplication.SetApplicationState(true, CurrentManagedSheet);
            this.ToggleRibbon(true);
        }

        /// <summary>
        /// Stores the show-hidden-tables flag as "1"/"0", then updates the in-memory copy.
        /// </summary>
        private void cbShowHiddenTables_Click(object sender, RibbonControlEventArgs e)
        {
            try
            {
                ApplicationConfig.SetSetting("ShowHiddenTables", Convert.ToInt32(cbShowHiddenTables.Checked).ToString());
                ApplicationConfig.ShowHiddenTables = cbShowHiddenTables.Checked;
            }
            catch (Exception)
            {
                MessageBox.Show(DialogMessages.SaveDialogConfigError, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Stores the show-hidden-columns flag as "1"/"0", then updates the in-memory copy.
        /// </summary>
        private void cbShowHiddenColumns_Click(object sender, RibbonControlEventArgs e)
        {
            try
            {
                ApplicationConfig.SetSetting("ShowHiddenColumns", Convert.ToInt32(cbShowHiddenColumns.Checked).ToString());
                ApplicationConfig.ShowHiddenColumns = cbShowHiddenColumns.Checked;
            }
            catch (Exception)
            {
                MessageBox.Show(DialogMessages.SaveDialogConfigError, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Stores the display-NULL-as-blank flag as "1"/"0", then updates the in-memory copy.
        /// </summary>
        private void cbDisplayNullAsBlank_Click(object sender, RibbonControlEventArgs e)
        {
            try
            {
                ApplicationConfig.SetSetting("DisplayNullAsBlank", Convert.ToInt32(cbDisplayNullAsBlank.Checked).ToString());
                ApplicationConfig.DisplayNullAsBlank = cbDisplayNullAsBlank.Checked;
            }
            catch (Exception)
            {
                MessageBox.Show(DialogMessages.SaveDialogConfigError, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Opens the threshold dialog with the current value and saves the value the form returns
        /// when it differs. The dialog result is not checked, so the form's returned value decides
        /// whether anything changes.
        /// </summary>
        private void btnPreloadFilterRowCountThreshold_Click(object sender, RibbonControlEventArgs e)
        {
            var form = new PreloadFilterThresholdForm(ApplicationConfig.PreloadFilterRowCountThreshold);
            form.ShowDialog();

            // An unchanged value writes nothing, which also avoids rewriting the stored setting
            // and relabeling the button.
            if (form.PreloadFilterRowCountThreshold != ApplicationConfig.PreloadFilterRowCountThreshold)
            {
                ApplicationConfig.SetSetting("PreloadFilterRowCountThreshold", form.PreloadFilterRowCountThreshold.ToString());
                ApplicationConfig.PreloadFilterRowCountThreshold = form.PreloadFilterRowCountThreshold;
                SetPreloadFilterRowCountThresholdLabel(form.PreloadFilterRowCountThreshold);
            }
        }

        /// <summary>
        /// For example, a threshold of 5000 gives the label "Preload Filter RowCount Threshold:
        /// 5000...".
        /// </summary>
        private void SetPreloadFilterRowCountThresholdLabel(int preloadFilterRowCountThreshold)
        {
            btnPreloadFilterRowCountThreshold.Label = $"Preload Filter RowCount Threshold: {preloadFilterRowCountThreshold}...";
        }

        /// <summary>
        /// Click handler for the dynamic buttons that RefreshReferencingForeignKeys builds. The
        /// clicked button's label is the lookup key into the referencing foreign-key dictionary,
        /// and the referencing table is opened in a new sheet, filtered to rows that point at the
        /// selected records.
        /// </summary>
        private void btnReferencingForeignKey_Click(object sender, RibbonControlEventArgs e)
        {
            var btn = (RibbonButton)sender;
            var displayName = btn.Label;

            // A label missing from the dictionary means the menu no longer matches the loaded
            // schema; the user is warned instead of the lookup throwing.
            if (!CurrentManagedSheet.SchemaInfo.ReferencingForeignKeyConstraintInfoByDisplayName.ContainsKey(displayName))
            {
                MessageBox.Show($"Not able to navigate to reference {displayName}.", "Navigation issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            var selectedRows = GetSelectedRows();
            if (selectedRows.Count == 0)
            {
                MessageBox.Show("Make a visible selection before navigating to a reference.", "Navigation issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            var info = CurrentManagedSheet.SchemaInfo.ReferencingForeignKeyConstraintInfoByDisplayName[displayName];
            var whereClause = CurrentManagedSheet.GetReferencingWhereClause(selectedRows, displayName, out var parameters);

            // A where clause of exactly " WHERE " means no condition could be built from the
            // selected rows, so navigation stops rather than sending an empty filter.
            if (whereClause == " WHERE ")
            {
                MessageBox.Show("Not able to define the current selection to navigate to a reference.", "Navigation issue", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            XlApplication.ActivateManagedWorkbook();

            var conn = CurrentManagedSheet.Connection;
            var database = CurrentManagedSheet.DatabaseName;
            var tableName = info.ReferencingTableName;
            var tableDisplayName = info.ReferencingDisplayName;
            var objectType = GetTableObjectType(conn.GetServerKey(), database, tableName);

            // newSheet: true loads the referencing table into a new sheet. Afterwards
            // CurrentManagedSheet refers to whichever entry GetSettings returns at that point.
            ProcessTableDropdownChange(conn, database, tableName, tableDisplayName, objectType, whereClause, parameters, newSheet: true);

            // update the pending change tracker information
            CurrentManagedSheet?.ChangeTracker.Reset();

            // re-activate main ribbon
            this.Tabs[0].RibbonUI.ActivateTab(this.tabAddIn.Name);

            // make sure the ribbon is enabled
            XlApplication.SetApplicationState(true);
        }

        /// <summary>
        /// Saves the current table, with its where clause, parameters and select clause, as a named
        /// favorite. It opens the selector on the favorites tab so the new entry can be seen.
        /// </summary>
        private void btnAddToFavorites_Click(object sender, RibbonControlEventArgs e)
        {
            var serverKey = CurrentManagedSheet.Connection.GetServerKey();
            var dataSource = CurrentManagedSheet.Connection.DataSource;
            var databaseName = CurrentManagedSheet.DatabaseName;
            var tableName = CurrentManagedSheet.TableName;
            var tableDisplayName = CurrentManagedSheet.TableDisplayName;

            // validation
            if (CurrentManagedSheet.IsTop1000)
            {
                // Top-1000 views and history or as-of views cannot be favorites; both checks
                // return before any dialog opens.
                MessageBox.Show(DialogMessages.MyFavoriteTableTop1000NotSupported, "Not allowed", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            if (CurrentManagedSheet.ShowHistory || CurrentManagedSheet.IsAsOf)
            {
                MessageBox.Show(DialogMessages.MyFavoriteHistoryTableNotSupported, "Not allowed", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            var form = new AddToFavoritesForm(dataSource, databaseName, tableName, tableDisplayName);

            var taskPaneDatabaseTableSelector = ApplicationState.TaskPanes.TaskPaneDatabaseTableSelector;
            // The pane switch is wrapped like the show/hide button: any exception hides the pane
            // instead of stopping the flow. The dialog still opens afterwards.
            var dts = (DatabaseTableSelector)taskPaneDatabaseTableSelector.Control; // ensure the myFavorites tab is visible
            try
            {
                dts.SwitchToMyFavoritesTabIfNeeded();
                taskPaneDatabaseTableSelector.Visible = true;
            }
            catch (Exception)
            {
                taskPaneDatabaseTableSelector.Visible = false;
            }

            var dr = form.ShowDialog();

            if (dr == DialogResult.OK)
            {
                var displayName = form.ConfirmedDisplayName;

                // The favorite keeps the current where clause, its parameters and the select
                // clause, so opening it later reproduces the same filtered column set under the
                // name the user confirmed.
                var myFavorite = new MyFavoriteTableInfo(dataSource, databaseName, tableName, displayName, CurrentManagedSheet.WhereClause, CurrentManagedSheet.WhereClauseParameters, CurrentManagedSheet.SelectClause);
                ApplicationConfig.AddFavoriteTable(myFavorite);
                dts.AddTableToMyFavoritesTreeItems(serverKey, myFavorite);
            }
        }

        /// <summary>
        /// Stores the show-favorites-by-default flag as "1"/"0", then updates the in-memory copy.
        /// </summary>
        private void cbShowMyFavoritesByDefault_Click(object sender, RibbonControlEventArgs e)
        {
            try
            {
                ApplicationConfig.SetSetting("ShowMyFavoritesByDefault", Convert.ToInt32(cbShowMyFavoritesByDefault.Checked).ToString());
                ApplicationConfig.ShowMyFavoritesByDefault = cbShowMyFavoritesByDefault.Checked;
            }
            catch (Exception)
            {
                MessageBox.Show(DialogMessages.SaveDialogConfigError, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Opens the current table's history for the selected records in a new sheet. The where
        /// clause is built from those rows, and showHistory is set to true.
        /// </summary>
        private void btnViewHistory_Click(object sender, RibbonControlEventArgs e)
        {
            var selectedRows = GetSelectedRows();
            if (selectedRows.Count == 0)
            {
                MessageBox.Show("Make a visible selection before navigating to a reference.", "Show history issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Same " WHERE " rule as for references: when no condition can be built from the rows,
            // the user is told and nothing loads.
            var whereClause = CurrentManagedSheet.GetCurrentTableWhereClause(selectedRows, out var parameters);

            if (whereClause == " WHERE ")
            {
                MessageBox.Show("Not able to define the current selection to show history.", "Show history issue", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            XlApplication.ActivateManagedWorkbook();

            var conn = CurrentManagedSheet.Connection;
            var database = CurrentManagedSheet.DatabaseName;
            var tableName = CurrentManagedSheet.TableName;
            var tableDisplayName = CurrentManagedSheet.TableDisplayName;
            var objectType = GetTableObjectType(conn.GetServerKey(), database, tableName);

            // Unlike reference navigation, this reopens the same table with showHistory, so the
            // new sheet lists past versions of the selected records.
            ProcessTableDropdownChange(conn, database, tableName, tableDisplayName, objectType, whereClause, parameters, newSheet: true, showHistory: true);

            // update the pending change tracker information
            CurrentManagedSheet?.ChangeTracker.Reset();

            // re-activate main ribbon
            this.Tabs[0].RibbonUI.ActivateTab(this.tabAddIn.Name);

            // make sure the ribbon is enabled
            XlApplication.SetApplicationState(true);
        }

        /// <summary>
        /// Restores records to the versions selected on a history sheet. The user must confirm, the
        /// restore runs in a progress form, and the sheet is reloaded afterwards.
        /// </summary>
        private void btnRestoreToSelection_Click(object sender, RibbonControlEventArgs e)
        {
            var selectedRows = GetSelectedRows();
            if (selectedRows.Count == 0)
            {
                MessageBox.Show("Make a visible selection before restoring to a reference.", "Show history issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            var temporalTableRestoreInfo = CurrentManagedSheet.GetCurrentTableRestoreInfo(selectedRows);

            // Grouping by where clause finds two selected history rows that point at the same
            // record. For example, selecting two versions of one record gives a group of count 2,
            // and the warning stops the restore.
            if (temporalTableRestoreInfo.GroupBy(x => x.WhereClause).Where(x => x.Count() > 1).Any())
            {
                MessageBox.Show(DialogMessages.IncorrectRestorePointSelection, "Incorrect selection", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Check if the user is sure about the restore action
            var result = MessageBox.Show(DialogMessages.RestoreConfirmation, "Are you sure you want to proceed?", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (result == DialogResult.No) return;

            try
            {
                var rtc = new RestoreTableController(CurrentManagedSheet);

                // The restore runs in the progress form's callback; exceptions thrown there or
                // while building the controller land in the catch, which shows the message and
                // stack trace and skips the reload.
                var pf = new ProgressForm(() => { rtc.RestoreTable(temporalTableRestoreInfo); });
                pf.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show("An error occurred:" + Environment.NewLine + ex.Message + Environment.NewLine + Environment.NewLine + ex.StackTrace, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // The reload passes newTableLoaded as true so the sheet shows the restored values.
            XlApplication.ActivateManagedWorkbook();
            RefreshData(CurrentManagedSheet, true);

            // re-activate main ribbon
            this.Tabs[0].RibbonUI.ActivateTab(this.tabAddIn.Name);

            // make sure the ribbon is enabled
            XlApplication.SetApplicationState(true, CurrentManagedSheet);
        }

        /// <summary>
        /// The split button's main part and its first menu item both open the same sync setup.
        /// </summary>
        private void btnSyncConnect_Click(object sender, RibbonControlEventArgs e)
        {
            SyncConnect();
        }

        private void btnSyncConnectMenuItem_Click(object sender, RibbonControlEventArgs e)
        {
            SyncConnect();
        }

        /// <summary>
        /// Opens the sync dialog and, on OK, loads a sync sheet comparing the source and target
        /// connections. The table, where clause and parameters are null, so the whole database is
        /// compared, limited by the form's system-versioned-only option and schema filter.
        /// </summary>
        private void SyncConnect()
        {
            var syncDataForm = new SyncDataForm();
            var dr = syncDataForm.ShowDialog();
            if (dr == DialogResult.OK)
            {
                // The edit-mode check comes after the dialog, so a cell edit started while the
                // dialog was open still cancels the load.
                if (XlApplication.IsEditing())
                {
                    MessageBox.Show(DialogMessages.IsEditingInformation, "Action cancelled", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return;
                }

                XlApplication.ActivateManagedWorkbook();

                var sourceConnection = syncDataForm.SourceConnection;
                var targetConnection = syncDataForm.TargetConnection;
                var systemVersionedTablesOnly = syncDataForm.SystemVersionedTablesOnly;
                var schemaFilter = syncDataForm.OptionalSchemaNameFilter;

                if (_dataController == null) _dataController = new MainDataController();

                // The positional nulls are the table name, where clause and parameters; null table
                // and clause mean no restriction to a single table or row set.
                _dataController.LoadSyncSheet(sourceConnection, targetConnection, null, null, null, systemVersionedTablesOnly, schemaFilter);

                // update the pending change tracker information
                CurrentManagedSheet?.ChangeTracker.Reset();

                // re-activate main ribbon
                this.Tabs[0].RibbonUI.ActivateTab(this.tabAddIn.Name);

                // make sure the ribbon is enabled
                XlApplication.SetApplicationState(true);
                this.ToggleRibbon(true);
            }
        }

        /// <summary>
        /// Loads sync statistics for the current sheet in a progress form. SaveSuccess doubles as
        /// the "changes found" signal here.
        /// </summary>
        private void btnSyncLoadStatistics_Click(object sender, RibbonControlEventArgs e)
        {
            if (_dataController == null) _dataController = new MainDataController();
            var pf = new ProgressForm(() => { return _dataController.LoadStatistics(CurrentManagedSheet); }, "Loading...", "Statistics loaded.");
            pf.ShowDialog();

            // The no-changes box is only shown on a sync sheet; on other sheet kinds a false
            // result passes silently.
            if (!pf.SaveSuccess && CurrentManagedSheet.IsSyncSheet)
                MessageBox.Show("No changes were detected.", "Sync Statistics", MessageBoxButtons.OK, MessageBoxIcon.Information);

            this.ToggleRibbon(true);
        }

        /// <summary>
        /// Loads sync details for the selected visible rows. The controller's affected-row count is
        /// compared with the selection size to detect rows that got no detail.
        /// </summary>
        private void btnSyncDetailBySelection_Click(object sender, RibbonControlEventArgs e)
        {
            var selectedRows = GetSelectedRows();
            if (selectedRows.Count == 0)
            {
                MessageBox.Show("Make a visible selection in order to show sync details.", "Sync Detail issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if (_dataController == null) _dataController = new MainDataController();
            var pf = new ProgressForm(() => { return _dataController.LoadSyncDetails(CurrentManagedSheet, selectedRows); }, "Loading...");
            pf.ShowDialog();

            var affectedRowCount = pf.NrOfAffectedRows;
            // For example, selecting 4 rows with only 3 affected shows the warning and leaves the
            // ribbon untoggled; the ribbon is only toggled on when every row was handled and at
            // least one was.
            if (selectedRows.Count != affectedRowCount)
            {
                MessageBox.Show("Some sync details are not shown because of Action state 'None' on Sync Sheet or outdated Sync Statistics.", "Sync Detail issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            else if (affectedRowCount > 0)
                this.ToggleRibbon(true);
        }

        /// <summary>
        /// Runs the synchronization or export that the current sheet describes, after a Yes/No
        /// confirmation whose text depends on whether it is a sync sheet.
        /// </summary>
        private void btnSyncData_Click(object sender, RibbonControlEventArgs e)
        {
            var dialogMessage = CurrentManagedSheet.IsSyncSheet ? DialogMessages.SyncConfirmation : DialogMessages.ExportConfirmation;
            var dialogCaption = CurrentManagedSheet.IsSyncSheet ? "Are you sure you want to proceed?" : "Do you want to proceed?";

            DialogResult dialogResult = MessageBox.Show(dialogMessage, dialogCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (dialogResult == DialogResult.No) return;

            if (_dataController == null) _dataController = new MainDataController();

            // synchronize event emitter
            var preCaption = CurrentManagedSheet.IsSyncSheet ? "Syncing..." : (CurrentManagedSheet.IsExportSheet ? "Exporting..." : String.Empty);
            var postCaption = CurrentManagedSheet.IsSyncSheet ? "Synchronization done." : (CurrentManagedSheet.IsExportSheet ? "Export done." : String.Empty); 
            // Captions come from the sheet kind: sync sheets show "Syncing..." and
            // "Synchronization done.", export sheets show the export texts, and any other sheet
            // gets empty captions.
            var pf = new ProgressForm(() => { _dataController.Synchronize(CurrentManagedSheet); }, preCaption, postCaption);
            pf.ShowDialog();

            this.ToggleRibbon(true);
        }

        /// <summary>
        /// Builds a sync sheet limited to the selected rows of the current table. The where clause
        /// and parameters from the selection are passed with the table name into LoadSyncSheet.
        /// </summary>
        private void btnSyncTableSelection_Click(object sender, RibbonControlEventArgs e)
        {
            var selectedRows = GetSelectedRows();
            if (selectedRows.Count == 0)
            {
                MessageBox.Show("Make a visible selection before syncing data.", "Sync by Selection issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // The where clause is built before the target dialog opens, so it reflects the
            // selection at click time.
            var whereClause = CurrentManagedSheet.GetCurrentTableWhereClause(selectedRows, out var parameters);
            if (whereClause == " WHERE ")
            {
                MessageBox.Show("Not able to define the current selection to sync data.", "Sync by Selection issue", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            XlApplication.ActivateManagedWorkbook();

            var sourceConnection = CurrentManagedSheet.Connection;
            var tableName = CurrentManagedSheet.TableName;
            // The form starts from the sheet's connection as source; after OK the source is read
            // back from the form, so the user may have changed it.
            var syncSelectionForm = new SyncSelectionForm(sourceConnection);

            var dr = syncSelectionForm.ShowDialog();
            if (dr == DialogResult.OK)
            {
                if (XlApplication.IsEditing())
                {
                    MessageBox.Show(DialogMessages.IsEditingInformation, "Action cancelled", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return;
                }

                XlApplication.ActivateManagedWorkbook();

                sourceConnection = syncSelectionForm.SourceConnection;
                var targetConnection = syncSelectionForm.TargetConnection;
                
                if (_dataController == null) _dataController = new MainDataController();

                // Here systemVersionedTablesOnly is false and there is no schema filter, because
                // the table is already named.
                _dataController.LoadSyncSheet(sourceConnection, targetConnection, tableName, whereClause, parameters, false, null);

                // update the pending change tracker information
                CurrentManagedSheet?.ChangeTracker.Reset();

                // re-activate main ribbon
                this.Tabs[0].RibbonUI.ActivateTab(this.tabAddIn.Name);

                // make sure the ribbon is enabled
                XlApplication.SetApplicationState(true);
                this.ToggleRibbon(true);
            }
        }

        /// <summary>
        /// Loads a sync sheet that compares the target database with itself as it was at a point in
        /// time the user picks.
        /// </summary>
        private void btnSyncRestore_Click(object sender, RibbonControlEventArgs e)
        {
            var syncRestoreForm = new SyncRestoreForm();
            DialogResult dr = syncRestoreForm.ShowDialog();
            if (dr == DialogResult.OK)
            {
                if (XlApplication.IsEditing())
                {
                    MessageBox.Show(DialogMessages.IsEditingInformation, "Action cancelled", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return;
                }

                XlApplication.ActivateManagedWorkbook();

                var targetConnection = syncRestoreForm.TargetConnection;
                var selectedDateTime = syncRestoreForm.SelectedDateTime;
                // The clause uses the system-time AS OF form of temporal queries, with the chosen
                // date passed as a parameter instead of being put into the text.
                string whereClause = "FOR SYSTEM_TIME AS OF @paramAsOf";
                var parameters = new Dictionary<string, object> { { "@paramAsOf", selectedDateTime } };

                if (_dataController == null) _dataController = new MainDataController();

                // The same connection is passed as both source and target, and
                // systemVersionedTablesOnly is true, since only system-versioned tables have
                // history to query.
                _dataController.LoadSyncSheet(targetConnection, targetConnection, null, whereClause, parameters, true, null);

                // update the pending change tracker information
                CurrentManagedSheet?.ChangeTracker.Reset();

                // re-activate main ribbon
                this.Tabs[0].RibbonUI.ActivateTab(this.tabAddIn.Name);

                // make sure the ribbon is enabled
                XlApplication.SetApplicationState(true);
                this.ToggleRibbon(true);
            }
        }

        /// <summary>
        /// Loads an import sheet built from a file the user picks, to be written to a target table.
        /// </summary>
        private void btnImportFromFile_Click(object sender, RibbonControlEventArgs e)
        {
            var importFileForm = new ImportFileForm();
            var dr = importFileForm.ShowDialog();
            if (dr == DialogResult.OK)
            {
                if (XlApplication.IsEditing())
                {
                    MessageBox.Show(DialogMessages.IsEditingInformation, "Action cancelled", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return;
                }

                XlApplication.ActivateManagedWorkbook();

                // The file path, header-row flag, CSV delimiter and an empty table shaped like the
                // target are bundled for the controller before the sheet is loaded.
                var importFileInfo = new ImportFileInfo(importFileForm.SourceFilePath, importFileForm.ColumnNamesOnFirstRow, importFileForm.CsvColumnDelimiter, importFileForm.GetEmptyTargetDataTable());
                var targetConnection = importFileForm.TargetConnection;
                var targetTable = importFileForm.TargetTable;

                if (_dataController == null) _dataController = new MainDataController();

                _dataController.LoadImportSheet(importFileInfo, targetConnection, targetTable);

                // update the pending change tracker information
                CurrentManagedSheet?.ChangeTracker.Reset();

                // re-activate main ribbon
                this.Tabs[0].RibbonUI.ActivateTab(this.tabAddIn.Name);

                // make sure the ribbon is enabled
                XlApplication.SetApplicationState(true);
                this.ToggleRibbon(true);
            }
        }

        /// <summary>
        /// Loads an export sheet listing the source connection's tables to be written into the
        /// chosen folder; the export itself runs later from the Sync button.
        /// </summary>
        private void btnExportConnect_Click(object sender, RibbonControlEventArgs e)
        {
            var exportDataForm = new ExportDataForm();
            var dr = exportDataForm.ShowDialog();
            if (dr == DialogResult.OK)
            {
                if (XlApplication.IsEditing())
                {
                    MessageBox.Show(DialogMessages.IsEditingInformation, "Action cancelled", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return;
                }

                XlApplication.ActivateManagedWorkbook();

                var sourceConnection = exportDataForm.SourceConnection;
                var exportFolder = exportDataForm.ExportFolder;
                var systemVersionedTablesOnly = exportDataForm.SystemVersionedTablesOnly;
                var schemaFilter = exportDataForm.OptionalSchemaNameFilter;

                if (_dataController == null) _dataController = new MainDataController();

                // Sheet kinds are told apart by the entry's flags; btnSyncData later reads
                // IsExportSheet to choose the export captions.
                _dataController.LoadExportSheet(sourceConnection, exportFolder, systemVersionedTablesOnly, schemaFilter);

                // update the pending change tracker information
                CurrentManagedSheet?.ChangeTracker.Reset();

                // re-activate main ribbon
                this.Tabs[0].RibbonUI.ActivateTab(this.tabAddIn.Name);

                // make sure the ribbon is enabled
                XlApplication.SetApplicationState(true);
                this.ToggleRibbon(true);
            }
        }

        /// <summary>
        /// Saves the current user settings as indented JSON to a file the user chooses.
        /// </summary>
        private void btnExportSettings_Click(object sender, RibbonControlEventArgs e)
        {
            try
            {
                var userProfileFolder = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                var downloadsFolder = Path.Combine(userProfileFolder, "Downloads");
                // The dialog starts in the user's Downloads folder when it exists, otherwise in
                // the profile folder itself.
                var initialDir = Directory.Exists(downloadsFolder) ? downloadsFolder : userProfileFolder;

                var saveFileDialog = new SaveFileDialog();
                saveFileDialog.InitialDirectory = initialDir;
                saveFileDialog.Filter = "json files (*.json)|*.json";
                saveFileDialog.FileName = "MdmUserSettings.json";

                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    var file = saveFileDialog.FileName;
                    var settings = ApplicationConfig.GetMdmUserSettings();
                    string jsonExport = JsonConvert.SerializeObject(settings, Newtonsoft.Json.Formatting.Indented);

                    // Create file as UTF8 (w/o BOM)
                    UTF8Encoding encoding = new UTF8Encoding(false);
                    // UTF8Encoding(false) writes UTF-8 without a byte-order mark. Any failure,
                    // including serialization, lands in the bare catch and shows the export-failed
                    // message.
                    File.WriteAllText(file, jsonExport, encoding);

                    MessageBox.Show(DialogMessages.ExportUserSettingsDone, "Export User Settings", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch
            {
                MessageBox.Show(DialogMessages.ExportUserSettingsFailed, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Reads a JSON settings file, imports it into the configuration and refreshes the ribbon
        /// controls from the new values.
        /// </summary>
        private void btnImportSettings_Click(object sender, RibbonControlEventArgs e)
        {
            try
            {
                var userProfileFolder = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                var downloadsFolder = Path.Combine(userProfileFolder, "Downloads");
                var initialDir = Directory.Exists(downloadsFolder) ? downloadsFolder : userProfileFolder;

                var openFileDialog = new OpenFileDialog();
                openFileDialog.InitialDirectory = initialDir;
                openFileDialog.Filter = "json files (*.json)|*.json";
                openFileDialog.FileName = "MdmUserSettings.json";

                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    var file = openFileDialog.FileName;

                    var importedFile = File.ReadAllText(file);
                    // A malformed file makes DeserializeObject throw, which lands in the bare
                    // catch before anything is imported.
                    var settings = JsonConvert.DeserializeObject<MdmUserSettings>(importedFile);

                    ApplicationConfig.ImportMdmUserSettings(settings);
                    // Passing the button's current Enabled state resyncs every checkbox and label
                    // without changing whether connecting is allowed.
                    InitializeRibbon(btnConnect.Enabled);

                    MessageBox.Show(DialogMessages.ImportUserSettingsDone, "Import User Settings", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch
            {
                MessageBox.Show(DialogMessages.ImportUserSettingsFailed, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Opens the login form in its alternate mode, selected by the second argument; nothing
        /// else happens after it closes.
        /// </summary>
        private void btnRemoveConnections_Click(object sender, RibbonControlEventArgs e)
        {
            LoginForm loginForm = new LoginForm(LoginForm.LoginType.Connect, true);
            loginForm.ShowDialog();
        }

        /// <summary>
        /// Each table-properties handler follows the same pattern: block edit mode and dummy
        /// sheets, warn that pending edits will be lost, open the property form for the current
        /// table and, on OK, reload the sheet and re-enable the ribbon. This one edits the table's
        /// filters.
        /// </summary>
        private void btnTablePropertiesFilters_Click(object sender, RibbonControlEventArgs e)
        {
            if (XlApplication.IsEditing())
            {
                MessageBox.Show(DialogMessages.IsEditingInformation, "Action cancelled", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            if (CurrentManagedSheet.IsDummy) return;

            XlApplication.ActivateManagedWorkbook();

            // Answering No keeps the pending edits and skips the form entirely.
            if (CurrentManagedSheet.ChangeTracker.DataChanged())
            {
                var msgResult = MessageBox.Show(DialogMessages.PendingChangeLostWarning, "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
                if (msgResult == DialogResult.No) return;
            }

            var frm = new TableFilterForm(CurrentManagedSheet.Connection, CurrentManagedSheet.DatabaseName, CurrentManagedSheet.TableName, CurrentManagedSheet.SchemaInfo);
            var dr = frm.ShowDialog();

            // Cancel leaves the sheet untouched; OK reloads it with newTableLoaded true so the new
            // definition is applied.
            if (dr == DialogResult.OK)
            {
                if (RefreshData(CurrentManagedSheet, true))
                {
                    // re-activate main ribbon
                    this.Tabs[0].RibbonUI.ActivateTab(this.tabAddIn.Name);

                    // enable ribbon
                    XlApplication.SetApplicationState(true, CurrentManagedSheet);
                    this.ToggleRibbon(true);

                    // enable select table button
                    btnSelectTable.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Same pattern as the filters handler, using the sorting form.
        /// </summary>
        private void btnTablePropertiesSorting_Click(object sender, RibbonControlEventArgs e)
        {
            if (XlApplication.IsEditing())
            {
                MessageBox.Show(DialogMessages.IsEditingInformation, "Action cancelled", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            if (CurrentManagedSheet.IsDummy) return;

            XlApplication.ActivateManagedWorkbook();

            if (CurrentManagedSheet.ChangeTracker.DataChanged())
            {
                var msgResult = MessageBox.Show(DialogMessages.PendingChangeLostWarning, "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
                if (msgResult == DialogResult.No) return;
            }

            var frm = new TableSortingForm(CurrentManagedSheet.Connection, CurrentManagedSheet.DatabaseName, CurrentManagedSheet.TableName, CurrentManagedSheet.SchemaInfo);
            var dr = frm.ShowDialog();

            if (dr == DialogResult.OK)
            {
                if (RefreshData(CurrentManagedSheet, true))
                {
                    // re-activate main ribbon
                    this.Tabs[0].RibbonUI.ActivateTab(this.tabAddIn.Name);

                    // enable ribbon
                    XlApplication.SetApplicationState(true, CurrentManagedSheet);
                    this.ToggleRibbon(true);

                    // enable select table button
                    btnSelectTable.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Same pattern as the filters handler, using the display-settings form.
        /// </summary>
        private void btnTablePropertiesDisplaySettings_Click(object sender, RibbonControlEventArgs e)
        {
            if (XlApplication.IsEditing())
            {
                MessageBox.Show(DialogMessages.IsEditingInformation, "Action cancelled", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            if (CurrentManagedSheet.IsDummy) return;

            XlApplication.ActivateManagedWorkbook();

            if (CurrentManagedSheet.ChangeTracker.DataChanged())
            {
                var msgResult = MessageBox.Show(DialogMessages.PendingChangeLostWarning, "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
                if (msgResult == DialogResult.No) return;
            }

            var frm = new TableDisplaySettingsForm(CurrentManagedSheet.Connection, CurrentManagedSheet.DatabaseName, CurrentManagedSheet.TableName, CurrentManagedSheet.SchemaInfo);
            var dr = frm.ShowDialog();

            if (dr == DialogResult.OK)
            {
                if (RefreshData(CurrentManagedSheet, true))
                {
                    // re-activate main ribbon
                    this.Tabs[0].RibbonUI.ActivateTab(this.tabAddIn.Name);

                    // enable ribbon
                    XlApplication.SetApplicationState(true, CurrentManagedSheet);
                    this.ToggleRibbon(true);

                    // enable select table button
                    btnSelectTable.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Click handler for the dynamic freeze-column checkboxes. It maps the clicked label back
        /// to a column name, saves it as the freeze column, reloads the sheet and rebuilds the
        /// checkbox menu so only the new choice is checked.
        /// </summary>
        private void cbTablePropertiesFreezeColumn_Click(object sender, RibbonControlEventArgs e)
        {
            if (XlApplication.IsEditing())
            {
                MessageBox.Show(DialogMessages.IsEditingInformation, "Action cancelled", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            if (CurrentManagedSheet.IsDummy) return;

            XlApplication.ActivateManagedWorkbook();

            if (CurrentManagedSheet.ChangeTracker.DataChanged())
            {
                var msgResult = MessageBox.Show(DialogMessages.PendingChangeLostWarning, "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
                if (msgResult == DialogResult.No) return;
            }

            // The sender is one of the checkboxes that RefreshTablePropertiesFreezeColumns
            // created, so its label is either a display name or a raw header.
            var btn = (RibbonCheckBox)sender;
            var freezePaneColumnDisplayName = btn.Label;

            // A label that is neither a known display name nor a header means the menu no longer
            // matches the schema; the user is warned and nothing is saved.
            if (!CurrentManagedSheet.SchemaInfo.ColumnDisplayNames.ContainsValue(freezePaneColumnDisplayName) && !CurrentManagedSheet.SchemaInfo.Headers.Contains(freezePaneColumnDisplayName))
            {
                MessageBox.Show($"Unable to set the Freeze Column to {freezePaneColumnDisplayName}.", "Freeze column issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Display names map back to their column key; a label that only matches a header is
            // used as is. For example, a label "Customer" whose display-name entry has key
            // "cust_id" saves "cust_id". If several keys share a display name, First takes the
            // first match.
            var freezePaneColumnName = CurrentManagedSheet.SchemaInfo.ColumnDisplayNames.ContainsValue(freezePaneColumnDisplayName) ? CurrentManagedSheet.SchemaInfo.ColumnDisplayNames.First(x => x.Value == freezePaneColumnDisplayName).Key : freezePaneColumnDisplayName;

            try
            {
                // save the definition
                CurrentManagedSheet.SchemaInfo.SetFreezeColumn(freezePaneColumnName);

                if (RefreshData(CurrentManagedSheet, true))
                {
                    // re-activate main ribbon
                    this.Tabs[0].RibbonUI.ActivateTab(this.tabAddIn.Name);

                    // enable ribbon
                    XlApplication.SetApplicationState(true, CurrentManagedSheet);
                    this.ToggleRibbon(true);

                    // enable select table button
                    btnSelectTable.Enabled = true;
                }

                // refresh the dropdown to update the state
                var schemaInfo = CurrentManagedSheet.SchemaInfo;
                // The menu is rebuilt from the first five headers even if the reload returned
                // false; the checkboxes are enabled only with the extended-properties permission.
                RefreshTablePropertiesFreezeColumns(schemaInfo.Headers.Take(5).ToList(), schemaInfo.ColumnDisplayNames, schemaInfo.FreezePaneColumn, schemaInfo.HasTablePermission(Model.Permissions.Internal.CanCrudExtendedProperties));
            }
            catch (Exception)
            {
                MessageBox.Show($"Something went wrong while saving the freeze column changes.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Same pattern as the filters handler, using the table-reference list settings form.
        /// </summary>
        private void btnTablePropertiesTableReferenceSettings_Click(object sender, RibbonControlEventArgs e)
        {
            if (XlApplication.IsEditing())
            {
                MessageBox.Show(DialogMessages.IsEditingInformation, "Action cancelled", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            if (CurrentManagedSheet.IsDummy) return;

            XlApplication.ActivateManagedWorkbook();

            if (CurrentManagedSheet.ChangeTracker.DataChanged())
            {
                var msgResult = MessageBox.Show(DialogMessages.PendingChangeLostWarning, "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
                if (msgResult == DialogResult.No) return;
            }

            var frm = new TableReferenceSettingsForm(CurrentManagedSheet.Connection, CurrentManagedSheet.DatabaseName, CurrentManagedSheet.TableName, CurrentManagedSheet.SchemaInfo);
            var dr = frm.ShowDialog();

            if (dr == DialogResult.OK)
            {
                if (RefreshData(CurrentManagedSheet, true))
                {
                    // re-activate main ribbon
                    this.Tabs[0].RibbonUI.ActivateTab(this.tabAddIn.Name);

                    // enable ribbon
                    XlApplication.SetApplicationState(true, CurrentManagedSheet);
                    this.ToggleRibbon(true);

                    // enable select table button
                    btnSelectTable.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Same pattern as the filters handler, using the simple-list settings form.
        /// </summary>
        private void btnTablePropertiesSimpleListSettings_Click(object sender, RibbonControlEventArgs e)
        {
            if (XlApplication.IsEditing())
            {
                MessageBox.Show(DialogMessages.IsEditingInformation, "Action cancelled", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            if (CurrentManagedSheet.IsDummy) return;

            XlApplication.ActivateManagedWorkbook();

            if (CurrentManagedSheet.ChangeTracker.DataChanged())
            {
                var msgResult = MessageBox.Show(DialogMessages.PendingChangeLostWarning, "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
                if (msgResult == DialogResult.No) return;
            }

            var frm = new TableSimpleListSettingsForm(CurrentManagedSheet.Connection, CurrentManagedSheet.DatabaseName, CurrentManagedSheet.TableName, CurrentManagedSheet.SchemaInfo);
            var dr = frm.ShowDialog();

            if (dr == DialogResult.OK)
            {
                if (RefreshData(CurrentManagedSheet, true))
                {
                    // re-activate main ribbon
                    this.Tabs[0].RibbonUI.ActivateTab(this.tabAddIn.Name);

                    // enable ribbon
                    XlApplication.SetApplicationState(true, CurrentManagedSheet);
                    this.ToggleRibbon(true);

                    // enable select table button
                    btnSelectTable.Enabled = true;
                }
            }
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Shows the login dialog and, on valid credentials, switches the ribbon to its connected
        /// state. It creates the data controller if needed, records the workbook name, and creates
        /// both task panes: the dropdown helper hidden and the table selector visible at 400 wide.
        /// </summary>
        private void Connect()
        {
            LoginForm loginForm = new LoginForm(LoginForm.LoginType.Connect);
            loginForm.ShowDialog();

            // Invalid or cancelled credentials leave every button as it was and only record
            // Connected as false.
            if (!ConnectionSettings.ValidServerCredentials)
            {
                ConnectionSettings.Connected = false;
                return;
            }
            else
            {
                ConnectionSettings.Connected = true;

                if (_dataController == null) _dataController = new MainDataController();

                btnConnect.Label = "Disconnect";
                btnConnect.OfficeImageId = "FileDropSqlDatabase";
                btnSelectTable.Label = "Click to select table";
                btnSelectTable.Enabled = true;
                btnAddConnection.Visible = true;

                // The workbook name is captured at connect time, when the current workbook is the
                // one being connected.
                ApplicationState.WorkbookName = XlApplication.GetCurrentWorkbookName();

                // initialize the dropdown helper task pane
                var taskPaneDropdownHelper = new Forms.DropdownHelper();
                // New panes are created on every successful connect and replace the references in
                // ApplicationState; Disconnect disposes them, which is why Connect must run before
                // handlers that use them.
                ApplicationState.TaskPanes.TaskPaneDropdownHelper = Globals.ThisAddIn.CustomTaskPanes.Add(taskPaneDropdownHelper, "Dropdown Helper");
                ApplicationState.TaskPanes.TaskPaneDropdownHelper.Visible = false;

                var taskPaneDatabaseTableSelector = new DatabaseTableSelector();
                ApplicationState.TaskPanes.TaskPaneDatabaseTableSelector = Globals.ThisAddIn.CustomTaskPanes.Add(taskPaneDatabaseTableSelector, "Select table");
                ApplicationState.TaskPanes.TaskPaneDatabaseTableSelector.Width = 400;
                ApplicationState.TaskPanes.TaskPaneDatabaseTableSelector.Visible = true;
            }
        }

        /// <summary>
        /// Returns the ribbon to its disconnected state. Unless the user cancels at the
        /// unsaved-changes prompt, it resets the connect buttons, disposes the controller, clears
        /// connection and table caches, disables the ribbon and disposes both task panes.
        /// </summary>
        public void Disconnect()
        {
            // inform user about changes
            if (ManagedSheetManager.UnsavedChangesPresent())
            {
                DialogResult result = MessageBox.Show(DialogMessages.SaveDialogDisconnectWarning, "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
                if (result == DialogResult.No) return;
            }

            // From here on nothing can cancel the disconnect; the earlier prompt is the only exit.
            ConnectionSettings.Connected = false;

            btnConnect.Label = "Connect";
            btnConnect.OfficeImageId = "ConnectToServer";

            btnSelectTable.Label = "Click to select table";
            btnSelectTable.Enabled = false;

            btnAddConnection.Visible = false;

            // Dispose is called without a null check, so this requires Connect to have created the
            // controller; it is then nulled so the next Connect or sync action builds a new one.
            _dataController.Dispose();
            _dataController = null;

            // Both caches are cleared, so GetTableObjectType and connection lookups start empty on
            // the next connect.
            ApplicationState.OpenConnections.Clear();
            ApplicationState.TableCache.Clear();

            this.ToggleRibbon(false);

            // Each pane is hidden before it is disposed; after this, accessing their Visible
            // property is only guarded in the handlers that catch exceptions.
            ApplicationState.TaskPanes.TaskPaneDropdownHelper.Visible = false;
            ApplicationState.TaskPanes.TaskPaneDropdownHelper.Dispose();

            ApplicationState.TaskPanes.TaskPaneDatabaseTableSelector.Visible = false;
            ApplicationState.TaskPanes.TaskPaneDatabaseTableSelector.Dispose();
        }

        /// <summary>
        /// Reloads an existing entry using its stored connection, table, filters, top-1000 flag,
        /// history flag and select clause. It always uses the progress form and never opens a new
        /// sheet or forces the preload filter.
        /// </summary>
        public bool RefreshData(ManagedSheetEntry se, bool newTableLoaded = false, bool keepSelectedFiltersAndSortings = false, string progressPostCaption = null)
        {
            return RefreshData(se.Connection, se.DatabaseName, se.TableName, se.TableDisplayName, se.ObjectType, se.WhereClause, se.WhereClauseParameters, newTableLoaded, false, keepSelectedFiltersAndSortings, false, se.IsTop1000, se.ShowHistory, se.SelectClause, true, progressPostCaption);
        }

        /// <summary>
        /// Loads a table through the controller and turns the result into a yes/no answer. It
        /// returns true only for a data-table result; for read-rights or too-much-data errors the
        /// user is told and it returns false. When a preload filter is required, it asks for one
        /// and calls itself again with the filter.
        /// </summary>
        public bool RefreshData(MdmConnection connection, string databaseName, string tableName, string tableDisplayName, string objectType, string whereClause = null, IDictionary<string, object> whereClauseParameters = null, bool newTableLoaded = true, bool newSheet = false, bool keepSelectedFiltersAndSortings = false, bool forcePreloadFilter = false, bool isTop1000 = false, bool showHistory = false, string selectClause = null, bool useProgressForm = true, string progressPostCaption = null)
        {
            DataLoadResultType dataLoadResultType;

            // 1. load data (same code as next step, but now with progress form)
            if (useProgressForm)
            {
                // The reload runs in the progress form's callback; the form exposes the
                // controller's result as DataLoadResultType after ShowDialog returns.
                var progressForm = new ProgressForm(() => _dataController.Reload(connection, databaseName, tableName, tableDisplayName, objectType, newTableLoaded, newSheet, keepSelectedFiltersAndSortings, whereClause, whereClauseParameters, forcePreloadFilter, isTop1000, showHistory, selectClause), postCaption: progressPostCaption);
                progressForm.ShowDialog();

                dataLoadResultType = progressForm.DataLoadResultType;
            }
            else
            {
                dataLoadResultType = _dataController.Reload(connection, databaseName, tableName, tableDisplayName, objectType, newTableLoaded, newSheet, keepSelectedFiltersAndSortings, whereClause, whereClauseParameters, forcePreloadFilter, isTop1000, showHistory, selectClause);
            }

            // 2. show message to the user if load data contains critical error
            switch (dataLoadResultType)
            {
                // Read-rights and too-much-data failures show their own message; an unhandled
                // error returns false silently.
                case DataLoadResultType.InsufficientReadRights:
                    MessageBox.Show(DialogMessages.InsufficientReadRights, "Insufficient read right", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                case DataLoadResultType.TooMuchData:
                    MessageBox.Show(DialogMessages.TooMuchData, "Too much data", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                case DataLoadResultType.UnhandledError:
                    return false;
                case DataLoadResultType.PreloadFilterRequired:
                    // Too many rows for a full load makes the controller ask for a filter,
                    // collected here with the preload filter form.
                    var frm = new PreloadFilterForm(connection, databaseName, tableName, objectType);
                    frm.ShowDialog();
                    if (frm.IsOk)
                    {
                        // The retry uses the form's where clause, parameters and select clause but
                        // drops useProgressForm and progressPostCaption, so it falls back to the
                        // progress form with no post caption. If the filtered load again needs a
                        // preload filter, the form opens again.
                        return RefreshData(connection, databaseName, tableName, tableDisplayName, objectType, frm.WhereClause, frm.WhereClauseParameters, newTableLoaded, newSheet, keepSelectedFiltersAndSortings, forcePreloadFilter, isTop1000, showHistory, frm.SelectClause);
                    }
                    return false;
                case DataLoadResultType.DataTableResult:
                    return true;
            }

            // Any result value not handled above counts as a failed load.
            return false;
        }

        /// <summary>
        /// Public entry for loading a table chosen by name, used by the navigation and history
        /// handlers. It always loads as a new table with Excel filters reset. On success it enables
        /// the ribbon, hides the selector and rebuilds the two dynamic menus.
        /// </summary>
        public void ProcessTableDropdownChange(MdmConnection conn, string database, string tableName, string tableDisplayName, string objectType, string whereClause = null, IDictionary<string, object> whereClauseParameters = null, bool newSheet = false, bool forcePreloadFilter = false, bool isTop1000 = false, bool showHistory = false, string selectClause = null, bool useProgressForm = true)
        {
            // Load the data
            if (RefreshData(conn, database, tableName, tableDisplayName, objectType, whereClause, whereClauseParameters, true, newSheet, false, forcePreloadFilter, isTop1000, showHistory, selectClause, useProgressForm))
            {
                // re-activate main ribbon and enable ribbon
                this.ToggleRibbon(true);

                // hide the dropdown
                if (CurrentManagedSheet.SchemaInfo != null)
                    ApplicationState.TaskPanes.TaskPaneDatabaseTableSelector.Visible = false;

                // The references menu is only rebuilt when the new schema has referencing foreign
                // keys; otherwise it keeps whatever buttons it had.
                if (CurrentManagedSheet?.SchemaInfo != null && CurrentManagedSheet.SchemaInfo.HasReferencingForeignKeys)
                {
                    var list = CurrentManagedSheet.SchemaInfo.ReferencingForeignKeyConstraintInfoByDisplayName.Keys.ToList();
                    RefreshReferencingForeignKeys(list);
                }

                if (CurrentManagedSheet?.SchemaInfo != null)
                {
                    var si = CurrentManagedSheet.SchemaInfo;
                    // Only the first five headers are offered as freeze columns; the checkboxes
                    // are enabled only with the extended-properties permission.
                    RefreshTablePropertiesFreezeColumns(si.Headers.Take(5).ToList(), si.ColumnDisplayNames, si.FreezePaneColumn, si.HasTablePermission(Model.Permissions.Internal.CanCrudExtendedProperties));
                }
            }
        }

        /// <summary>
        /// Rebuilds the Navigate to Reference menu with one button per display name.
        /// </summary>
        public void RefreshReferencingForeignKeys(List<string> referencingFkDisplayNames)
        {
            menuReferencingForeignKeys.Items.Clear();

            foreach (var item in referencingFkDisplayNames)
            {
                var button = this.Factory.CreateRibbonButton();
                button.Label = item;
                // Each button's label is the key btnReferencingForeignKey_Click looks up, so
                // labels must match the dictionary keys exactly.
                button.Click += btnReferencingForeignKey_Click;
                menuReferencingForeignKeys.Items.Add(button);
            }
        }

        /// <summary>
        /// Rebuilds the Freeze Column menu from the given column names, checking the one that
        /// matches the current freeze column.
        /// </summary>
        public void RefreshTablePropertiesFreezeColumns(List<string> top5ColumnNames, Dictionary<string, string> columnDisplayNames, string freezePaneColumn, bool isEnabled)
        {
            menuTablePropertiesFreezePane.Items.Clear();

            foreach (var top5ColumnName in top5ColumnNames)
            {
                var checkbox = this.Factory.CreateRibbonCheckBox();
                // A column with a display name shows that name, otherwise its raw name. The click
                // handler maps the label back the same way.
                checkbox.Label = columnDisplayNames.ContainsKey(top5ColumnName) ? columnDisplayNames[top5ColumnName] : top5ColumnName;
                checkbox.Checked = top5ColumnName == freezePaneColumn;
                checkbox.Enabled = isEnabled;
                checkbox.Click += cbTablePropertiesFreezeColumn_Click;
                menuTablePropertiesFreezePane.Items.Add(checkbox);
            }
        }

        #endregion

        #region STATIC

        /// <summary>
        /// Returns worksheet row numbers of visible rows touched by the selection, skipping the
        /// header row and duplicates. For example, selecting A2:B4 and C3 gives rows 2, 3 and 4
        /// once each. Order follows the selection's areas, not row number.
        /// </summary>
        private static List<int> GetSelectedRows()
        {
            var selection = (Microsoft.Office.Interop.Excel.Range)XlApplication.Selection;
            // The visible-cell range is computed once; each row is then tested against it so rows
            // hidden by a filter are left out.
            var visibleRows = selection.SpecialCells(XlCellType.xlCellTypeVisible);
            var selectedRows = new List<int>();
            foreach (Microsoft.Office.Interop.Excel.Range area in selection.Areas)
            {
                foreach (Microsoft.Office.Interop.Excel.Range row in area.Rows)
                {
                    // Intersect returns null when the row has no visible cell, so that row is
                    // skipped.
                    if (XlApplication.Intersect(visibleRows, row) == null) continue;
                    var rowIndex = row.Row;
                    // Row 1 is the header row, which never holds a record.
                    if (rowIndex == 1) continue;
                    if (selectedRows.Contains(rowIndex)) continue;
                    selectedRows.Add(rowIndex);
                }
            }
            return selectedRows;
        }

        /// <summary>
        /// Looks up the object type of a table in the cached server and database data. When the
        /// database or table is not in the cache, it returns InternalObjectTypes.Table.
        /// </summary>
        private static string GetTableObjectType(string serverKey, string databaseName, string tableName)
        {
            var databaseCache = ApplicationState.TableCache[serverKey];
            // A database missing from the cache gets an empty dictionary, so the lookup below
            // falls through to the Table default instead of throwing.
            var objectType = databaseCache.ObjectTypeDictionary.ContainsKey(databaseName) ? databaseCache.ObjectTypeDictionary[databaseName] : new Dictionary<string, string>();
            if (objectType.ContainsKey(tableName))
                return objectType[tableName];
            else
                return InternalObjectTypes.Table;
        }

        #endregion

    }


}
