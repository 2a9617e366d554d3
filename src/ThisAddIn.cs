/*
 * Connects the add-in to Excel's lifecycle and events. On startup it restores and loads
 * configuration, keeps a snapshot of the user settings, sets up the ribbon from the license check
 * and subscribes the handlers below to workbook and sheet events. On shutdown it writes the
 * connection settings back and pushes the user settings only when they differ from that snapshot.
 * The sheet handlers look up the ManagedSheetEntry for the sheet through ManagedSheetManager and
 * refresh ribbon state from it. Edits to a managed input sheet go from Application_SheetChange to
 * SheetChangeHelper, which records changed cells in the entry's ChangeTracker and calls
 * CopyValidation for rows that have no internal key yet.
 */
using Microsoft.Office.Tools.Excel;
using System;
using System.Linq;
using System.Windows.Forms;
using Office = Microsoft.Office.Core;
using Excel = Microsoft.Office.Interop.Excel;
using System.Collections.Generic;
using SyreRo.Model;
using SyreRo.Model.SheetSettings;
using SyreRo.Controller;
using SyreRo.Forms;
using Sap.Data.Hana;
#nullable enable

namespace SyreRo
{
    public sealed partial class ThisAddIn
    {
        /// <summary>
        /// Snapshot taken in ThisAddIn_Startup. ThisAddIn_Shutdown compares the current settings
        /// with it, so UpdateUserConfig runs only when Equals reports a difference.
        /// </summary>
        private MdmUserSettings UserSettingsAtStartup { get; set; }

        /// <summary>
        /// Attached to Startup by InternalStartup. Configuration is loaded before the ribbon and
        /// event handlers are set up, so they read loaded settings.
        /// </summary>
        private void ThisAddIn_Startup(object sender, System.EventArgs e)
        {
            // Runs before LoadConfiguration so that any recovered settings and connection string
            // are the ones that get loaded.
            ApplicationConfig.RecoverAppSettingsAndConnectionStringFromPreviousVersionIfNeeded();
            ApplicationConfig.LoadConfiguration();
            UserSettingsAtStartup = ApplicationConfig.GetMdmUserSettings();

            // Connect stays disabled until a valid license key is confirmed.
            var isLicenseKeyValid = ApplicationConfig.CheckLicenseKey() == ApplicationConfig.CheckLicenseKeyResult.ValidLicenseKey;
            Globals.Ribbons.CustomRibbon.InitializeRibbon(isLicenseKeyValid);

            // The upgrade check runs only for a network-deployed install.
            if (ApplicationState.IsNetworkDeployed())
                ApplicationConfig.CheckForUpgrade();

            // Handlers are subscribed last, after configuration and ribbon setup are finished.
            Application.WorkbookBeforeClose += ApplicationOnWorkbookBeforeClose;
            Application.SheetChange += Application_SheetChange;
            Application.SheetActivate += ApplicationOnSheetActivate;
            Application.SheetSelectionChange += ApplicationOnSheetSelectionChange;
            Application.AfterCalculate += Application_AfterCalculate;
            Application.SheetBeforeDelete += Application_SheetBeforeDelete;
        }
        
        private void ThisAddIn_Shutdown(object sender, System.EventArgs e)
        {
            // Any exception while saving settings is caught and shown as one error dialog instead
            // of leaving the shutdown handler.
            try
            {
                // The enum is stored as the text of its integer value, converted back the same
                // way.
                var selectedAuthenticationType = (int) ConnectionSettings.SelectedAuthenticationType;
                
                ApplicationConfig.SetSetting("ServerHost", ConnectionSettings.ServerHost);
                ApplicationConfig.SetSetting("SelectedAuthenticationType", selectedAuthenticationType.ToString());
                ApplicationConfig.SetSetting("ServerUser", ConnectionSettings.ServerUser);
                ApplicationConfig.SetSetting("Database", ConnectionSettings.Database);
                // The flag is stored as "1" for true and "0" for false.
                ApplicationConfig.SetSetting("IsEncrypt", Convert.ToInt32(ConnectionSettings.IsEncrypt).ToString());
               if (ApplicationState.IsNetworkDeployed())
                {
                    var currentUserSettings = ApplicationConfig.GetMdmUserSettings();
                    if (!currentUserSettings.Equals(UserSettingsAtStartup))
                        ApplicationConfig.UpdateUserConfig(currentUserSettings);
                }
            }
            catch (Exception)
            {
                MessageBox.Show(DialogMessages.SaveDialogConfigError, "Error", MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        private void ApplicationOnWorkbookBeforeClose(Excel.Workbook wb, ref bool cancel)
        {
            // Only the workbook whose name matches ApplicationState.WorkbookName prompts, and only
            // when unsaved changes exist. Answering No sets cancel, which keeps Excel from closing
            // the workbook.
            if (wb.Name == ApplicationState.WorkbookName && ManagedSheetManager.UnsavedChangesPresent())
            {
                var result = MessageBox.Show(DialogMessages.SaveDialogDisconnectWarning, 
                    "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

                if (result == DialogResult.No)
                    cancel = true;
            }
        }
        
        private void Application_SheetChange(object sender, Excel.Range target)
        {
            ManagedSheetEntry? currentSheetSettings = ManagedSheetManager.GetSettings(target.Worksheet);

            // A Connect button labelled "Connect" is treated as the disconnected state, so edits
            // then go unrecorded, as do edits on unmanaged or dummy sheets.
            if (Globals.Ribbons.CustomRibbon.btnConnect.Label == "Connect" || currentSheetSettings == null ||
                currentSheetSettings.IsDummy) return;
            // History, as-of, sync and export sheets are never change-tracked here.
            if (currentSheetSettings.ShowHistory) return;
            
            if (currentSheetSettings.IsAsOf) return;

            if (currentSheetSettings.IsSyncSheet) return;

            if (currentSheetSettings.IsExportSheet) return;
            
            // With tracking off, the user decides. No leaves this edit unrecorded. Yes continues,
            // and tracking is switched on for the helper call below.
            if (!currentSheetSettings.ChangeTracker.TrackChanges)
            {
                if (MessageBox.Show("Changes are currently not tracked. Do you want to activate it again?",
                        "Track Changes", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
                    return;
                
            }

            Excel.Worksheet sheet = target.Worksheet;

            if (sheet.Name != currentSheetSettings.NameInputSheet) return;  // Prevent changes in output, resulting in 4.5s+ of processing time

            // The finally block restores the application state even when SheetChangeHelper throws.
            try
            {
                target.Application.SetApplicationState( false, currentSheetSettings);
                sheet.Unlock();

                // The selection is kept so it can be selected again after the helper writes to key
                // and default-value cells.
                var selectedCell = target.Application.Selection as Excel.Range;

                // Activate changes check if it was unset somehow
                currentSheetSettings.ChangeTracker.TrackChanges = true;

                SheetChangeHelper(currentSheetSettings, target);
                
                // Disable changes check
                currentSheetSettings.ChangeTracker.TrackChanges = false;
                
                selectedCell?.Select();

                sheet.Lock();
            }
            finally
            {
                target.Application.SetApplicationState(true, currentSheetSettings);
            }
            
            // Runs after the finally block, so the ribbon reflects the changes just recorded.
            Globals.Ribbons.CustomRibbon.ToggleRibbon();
        }

        private void ApplicationOnSheetActivate(object sh)
        {
            ManagedSheetEntry? currentSheetSettings = ManagedSheetManager.GetSettings();

            if (ConnectionSettings.Connected)
            {
                // When connected but the sheet is unmanaged or a dummy, the ribbon is disabled
                // except for Select Table.
                if (currentSheetSettings == null || currentSheetSettings.IsDummy)
                {
                    Globals.Ribbons.CustomRibbon.ToggleRibbon(false);
                    Globals.Ribbons.CustomRibbon.btnSelectTable.Enabled = true;
                    return;
                }

                if (currentSheetSettings.SchemaInfo != null)
                {
                    if (currentSheetSettings.SchemaInfo.HasReferencingForeignKeys)
                    {
                        var referencingForeignKeys = currentSheetSettings.SchemaInfo.ReferencingForeignKeyConstraintInfoByDisplayName.Keys.ToList();
                        Globals.Ribbons.CustomRibbon.RefreshReferencingForeignKeys(referencingForeignKeys);
                    }

                    if (currentSheetSettings.SchemaInfo != null)
                    {
                        var schemaInfo = currentSheetSettings.SchemaInfo;
                        // Passes at most the first five headers, the display names, the current
                        // freeze column and whether extended properties may be edited.
                        Globals.Ribbons.CustomRibbon.RefreshTablePropertiesFreezeColumns(schemaInfo.Headers.Take(5).ToList(), schemaInfo.ColumnDisplayNames, schemaInfo.FreezePaneColumn, schemaInfo.HasTablePermission(Model.Permissions.Internal.CanCrudExtendedProperties));
                    }
                }
            }

            // Example: when disconnected on an export sheet this is true; when disconnected on an
            // ordinary managed sheet it is false.
            var enableRibbon = ConnectionSettings.Connected
                               || currentSheetSettings?.IsSyncSheet == true
                               || currentSheetSettings?.IsSyncTableDiffSheet == true
                               || currentSheetSettings?.IsExportSheet == true;
            
            Globals.Ribbons.CustomRibbon.ToggleRibbon(enableRibbon);
            // The dereference of currentSheetSettings is only reached when connected, and that
            // path already returned for a missing entry. Select Table is enabled only while the
            // tracker reports no changed data.
            Globals.Ribbons.CustomRibbon.btnSelectTable.Enabled = ConnectionSettings.Connected &&
                                                                      !currentSheetSettings.ChangeTracker.DataChanged();
        }
        
        private void ApplicationOnSheetSelectionChange(object sh, Excel.Range target)
        {
            ManagedSheetEntry? currentSheetSettings = ManagedSheetManager.GetSettings();
            
            if (currentSheetSettings == null || currentSheetSettings.IsDummy) return;
	
            // Sync and export sheets only refresh the sync-detail button. Filter, foreign-key,
            // history and validation handling are skipped.
            if (currentSheetSettings.IsSyncSheet || currentSheetSettings.IsExportSheet)
            {
                Globals.Ribbons.CustomRibbon.RefreshSyncDetailBySelectionEnabledState(currentSheetSettings);
                return;
            }
            
            // Refresh ValidationList based on selected FK Rows
            var isValidationListUpdated = currentSheetSettings.UpdateFilteredValidationListFromMultiColumnFKIfNeeded(target);

            // These refreshes run on every selection in an ordinary managed sheet, before the
            // dropdown helper is considered.
            Globals.Ribbons.CustomRibbon.RefreshFilterButtonEnabledState(currentSheetSettings);
            Globals.Ribbons.CustomRibbon.RefreshReferencingForeignKeysEnabledState(currentSheetSettings);
            Globals.Ribbons.CustomRibbon.RefreshHistoryButtonsEnabledState(currentSheetSettings);
            Globals.Ribbons.CustomRibbon.RefreshSyncByTableSelectionEnabledState(currentSheetSettings);
            
            // With the option off, the pane's visibility is left unchanged.
            if (!ApplicationState.Options.EnableDropdownHelper) return;

            var taskPane = ApplicationState.TaskPanes.TaskPaneDropdownHelper;
            
            if (taskPane == null) return;

            try
            {
                // Because && binds tighter than ||, the pane is shown when the target has
                // validation or when the update call returned false. Example: a target without
                // validation whose list was just updated hides the pane.
                if (ApplicationState.Options.EnableDropdownHelper && target.HasValidation(currentSheetSettings) || !isValidationListUpdated)
                {
                    taskPane.Visible = true;
                    var dropdownHelper = (DropdownHelper) taskPane.Control;
                    dropdownHelper.RefreshDropdownHelper();
                }
                else
                {
                    taskPane.Visible = false;
                }
            }
            catch (Exception)
            {
                taskPane.Visible = false;
                // Ignore CustomTaskPane throws if there's no TaskPanel available
            }
        }
        
        private void Application_AfterCalculate()
        {
            ManagedSheetEntry? currentSheetSettings = ManagedSheetManager.GetSettings();
            // The property pattern rejects both a null entry and a dummy one. Sync and export
            // sheets are excluded as well.
            if (currentSheetSettings is not {IsDummy: false} || currentSheetSettings.IsSyncSheet || currentSheetSettings.IsExportSheet)
                return;

            Globals.Ribbons.CustomRibbon.RefreshFilterButtonEnabledState(currentSheetSettings);
        }
        
        /// <summary>
        /// Walks the active sheet's AutoFilter filters and reads the operator and criteria of each
        /// filter that is on.
        /// </summary>
        private void DebugFilters()
        {
            dynamic sheet = Application.ActiveSheet;
            dynamic autoFilter = sheet.AutoFilter;
            if (autoFilter != null)
            {
                dynamic filterObj = autoFilter.Filters;
                foreach (Excel.Filter filterValue in (System.Collections.IEnumerable)filterObj)
                {
                    if (filterValue.On)
                    {
                        var op = filterValue.Operator;
                        var criteria1 = filterValue.Criteria1;
                        // Criteria2 is read only for xlAnd and xlOr, the operators that combine
                        // two criteria.
                        if (op is Excel.XlAutoFilterOperator.xlAnd or Excel.XlAutoFilterOperator.xlOr)
                        {
                            var criteria2 = filterValue.Criteria2;
                        }
                    }
                }
            }
        }

        private void Application_SheetBeforeDelete(object Sh)
        {
            // The deleted sheet's entry is removed so ManagedSheetManager does not keep settings
            // for it.
            ManagedSheetEntry? currentSheetSettings = ManagedSheetManager.GetSettings(Sh as Excel.Worksheet);
            if (currentSheetSettings == null || currentSheetSettings.IsDummy) return;
            ManagedSheetManager.RemoveSettings(currentSheetSettings);
        }

        /// <summary>
        /// FinishInitialization calls this before OnStartup, so both handlers are attached before
        /// Startup is raised.
        /// </summary>
        private void InternalStartup()
        {
            Startup += ThisAddIn_Startup;
            Shutdown += ThisAddIn_Shutdown;
        }

        /// <summary>
        /// Records the edited cells of the input sheet in the entry's ChangeTracker. A row below the
        /// table, with no internal key yet, is marked as a new row and gets its default values and
        /// dropdowns. Header row and internal columns are not tracked.
        /// </summary>
        private void SheetChangeHelper(ManagedSheetEntry se, Excel.Range target)
        {
            var sheet = se.Sheet;
            // Example: with 5 headers and an offset of 2, tableWidth is 7 and only columns 3 to 7
            // are tracked.
            var tableWidth = se.SchemaInfo.Headers.Count + ApplicationState.ColumnOffsetForInternalColumns;

            foreach (Excel.Range cell in target)
            {
                // Row 1 and every column outside offset+1 to tableWidth are skipped, so a
                // multi-cell paste only records cells inside the table.
                if (cell.Row <= 1 || cell.Column <= ApplicationState.ColumnOffsetForInternalColumns || cell.Column > tableWidth) continue;

                // A row keeps its new-row flag after a refused save, and is still new.
                var internalKeyCell = sheet.GetRange(cell.Row, ApplicationState.InternalKeyColumnNumber);
                var internalKey = internalKeyCell.Value2?.ToString();
                // A row is added to NewRowsAdded at most once, whether its key is empty or already
                // carries the new-row flag.
                if ((string.IsNullOrEmpty(internalKey) || internalKey == InternalFlags.NewRowAdded) && !se.ChangeTracker.NewRowsAdded.Contains(cell.Row))
                    se.ChangeTracker.NewRowsAdded.Add(cell.Row);

                // Only a truly empty key gets the flag, dropdowns and default values. Later edits
                // to a flagged row skip this block.
                if (string.IsNullOrEmpty(internalKey))
                {
                    internalKeyCell.Value2 = InternalFlags.NewRowAdded;
                    CopyValidation(se, cell, sheet.GetRange(cell.Row, 1, 1, tableWidth), tableWidth);
                }

                // RowsWithChanges maps a row to its changed columns without duplicates. Editing
                // row 5, column 3 twice leaves one entry, 5 mapped to [3].
                if (!se.ChangeTracker.RowsWithChanges.ContainsKey(cell.Row))
                    se.ChangeTracker.RowsWithChanges.Add(cell.Row, new List<int>());
                if (!se.ChangeTracker.RowsWithChanges[cell.Row].Contains(cell.Column))
                    se.ChangeTracker.RowsWithChanges[cell.Row].Add(cell.Column);
            }
        }

        private static void CopyValidation(ManagedSheetEntry se, Excel.Range targetRng, Excel.Range newRowRng, int tableWidth)
        {
            var worksheet = se.Sheet;
            var headerRng = worksheet.GetRange(2, 1, 1, tableWidth);

            // Dropdowns are filled for the edited row before default values are written to it.
            se.FillValidationDropdowns(targetRng.Row);

            // fill default values 
            var dataValues = se.SchemaInfo.DefaultValuesDisplay;
            if (dataValues.Count > 0)
            {
                foreach (var dv in dataValues)
                {
                    // Header position is mapped to a sheet column by adding 2. Example: the header
                    // at index 0 lands in column 2.
                    var columnIndex = se.SchemaInfo.Headers.IndexOf(dv.Key) + 2;
                    var cell = worksheet.GetRange(targetRng.Row, columnIndex);
 
                    var currentValue = cell.Value2;

                    // only set value if cell is empty
                    if (currentValue == null || currentValue.ToString() == "")
                    {
                        cell.Value2 = dv.Value;
                    }
                }
            }

            // fill validation formulas for next row. Needed because not all formulas are available in the template
            if (targetRng.Row == worksheet.UsedRange.Rows.Count)
            {
                // Example: editing row 12 while the used range has 12 rows also prepares dropdowns
                // for row 13.
                se.FillValidationDropdowns(targetRng.Row + 1);
            }
        }
    }
}
