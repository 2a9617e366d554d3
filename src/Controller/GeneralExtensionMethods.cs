/*
 * Extension methods for an Excel add-in. They switch Excel's events, screen updating and
 * interactivity around bulk work, address cells by 1-based row and column, and convert between
 * DataTables, Ranges, sequences and the 2-D object arrays Excel reads and writes. They also set
 * the ribbon's group visibility and button enablement from the managed sheet's settings and the
 * active window's selection. ToggleRibbon makes one full pass and calls the Refresh* helpers for
 * the selection-dependent buttons. Those helpers reach the sheet's Application only after their
 * null checks have passed, because the && chains short-circuit.
 */
using SyreRo.Model;
using SyreRo.Model.SheetSettings;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using DataTable = System.Data.DataTable;

namespace SyreRo.Controller
{
    public static class GeneralExtensionMethods
    {
        /// <summary>
        /// Nothing is cached: each read calls ManagedSheetManager.GetSettings again, so
        /// ToggleRibbon fetches the settings once for every use of this property.
        /// </summary>
        private static ManagedSheetEntry CurrentManagedSheet
        {
            get
            {
                return ManagedSheetManager.GetSettings();
            }
        }


        // ######################### APPLICATION EXTENSIONS #########################

        public static ManagedSheetEntry SetApplicationState(this Microsoft.Office.Interop.Excel.Application xlApplication, bool state, ManagedSheetEntry sheetEntry = null)
        {
            // With no entry passed in, the current settings are used. The entry is returned either
            // way, so callers can keep working with the same object after switching state.
            ManagedSheetEntry workingSheetEntry = sheetEntry ?? ManagedSheetManager.GetSettings();

            try
            {
                // Change tracking is set before the early return below, so it follows the
                // requested state even when Excel's flags already match.
                workingSheetEntry.ChangeTracker.TrackChanges = state;

                // EnableEvents stands in for all five flags. If it already equals the requested
                // state, the rest are assumed to match and nothing is touched, so a repeated call
                // with the same state changes nothing in Excel.
                if (xlApplication.EnableEvents == state)
                {
                    return workingSheetEntry;
                }

                // Disabling shows the wait cursor; enabling restores the default one.
                xlApplication.Cursor = state ? XlMousePointer.xlDefault : XlMousePointer.xlWait;
                xlApplication.EnableEvents = state;
                xlApplication.ScreenUpdating = state;
                xlApplication.Interactive = state;
                xlApplication.DisplayAlerts = state;
            }
            catch (Exception)
            {
                // Any failure here only produces a warning box. The method still returns the
                // entry, and any flags set before the failure stay as they are.
                MessageBox.Show("A non-critical error occurred. Please restart the application. " +
                    "If you keep getting this error, please contact Alex Example (Support).", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            return workingSheetEntry;
        }

        /// <summary>
        /// Excel does not report edit mode directly. The method flips Interactive off and back on,
        /// and an exception during that flip is taken to mean a cell is being edited.
        /// </summary>
        public static bool IsEditing(this Microsoft.Office.Interop.Excel.Application xlApplication)
        {
            // quick fix
            // https://stackoverflow.com/q/25479769/2499179

            if (!xlApplication.Interactive)
            {
                // When Interactive is already false there is no probe, so the method never turns
                // interactivity back on by accident and reports no editing.
                return false;
            }

            try
            {
                // Both assignments run in this order, so a successful probe leaves Interactive
                // true, as it was before.
                xlApplication.Interactive = false;
                xlApplication.Interactive = true;
            }
            catch (Exception)
            {
                return true;
            }

            return false;
        }

        public static void ActivateManagedWorkbook(this Microsoft.Office.Interop.Excel.Application xlApplication)
        {
            try
            {
                // Any failure, such as no open workbook with that name, is swallowed, and the
                // previously active workbook stays active.
                xlApplication.Workbooks[ApplicationState.WorkbookName].Activate();
            }
            catch (Exception)
            {
            }
        }

        public static Worksheet GetSheet(this Microsoft.Office.Interop.Excel.Application xlApplication, string sheetName)
        {
            // Application.Worksheets refers to the active workbook, so the lookup only works after
            // the right workbook is active. An unknown name throws.
            return (Worksheet)xlApplication.Worksheets[sheetName];
        }

        // ######################### WORKSHEET EXTENSIONS ###########################

        public static Range GetRange(this Worksheet sheet, int startRowNumber, int startColumnNumber, int height = 1, int width = 1)
        {
            // Coordinates are 1-based. A 1x1 request returns the single cell; otherwise the corner
            // is start + size - 1. For example, (2, 3, height 4, width 2) gives rows 2 to 5 and
            // columns 3 to 4.
            return height == 1 && width == 1 ? sheet.Cells[startRowNumber, startColumnNumber] : sheet.Range[sheet.Cells[startRowNumber, startColumnNumber], sheet.Cells[startRowNumber + height - 1, startColumnNumber + width - 1]];
        }
        public static List<Range> GetRanges(this Worksheet sheet, int startRowNumber, List<int> columnNumbers, int height)
        {
            // Results come back in the order of columnNumbers, so they can be paired index for
            // index with criteria for CountIfs.
            List<Range> results = new List<Range>();

            foreach (int columnNumber in columnNumbers)
            {
                // Each entry is a one-column strip over the same rows.
                results.Add(sheet.GetRange(startRowNumber, columnNumber, height, 1));
            }

            return results;
        }

        // ################### WORKSHEETFUNCTION EXTENSIONS #########################

        public static double CountIfs(this WorksheetFunction worksheetFunction, List<Range> ranges, List<object> args)
        {
            // Every range needs exactly one criterion. A mismatch returns -1, a value no real
            // count can take.
            if (ranges.Count != args.Count)
            {
                return -1;
            }

            // capped at seven range/criteria pairs
            switch (ranges.Count)
            {
                // A single pair goes to CountIf, because CountIfs is only called with two or more
                // pairs here.
                case 1:
                    return worksheetFunction.CountIf(ranges[0], args[0]);
                case 2:
                    return worksheetFunction.CountIfs(ranges[0], args[0], ranges[1], args[1]);
                case 3:
                    return worksheetFunction.CountIfs(ranges[0], args[0], ranges[1], args[1], ranges[2], args[2]);
                case 4:
                    return worksheetFunction.CountIfs(ranges[0], args[0], ranges[1], args[1], ranges[2], args[2], ranges[3], args[3]);
                case 5:
                    return worksheetFunction.CountIfs(ranges[0], args[0], ranges[1], args[1], ranges[2], args[2], ranges[3], args[3], ranges[4], args[4]);
                case 6:
                    return worksheetFunction.CountIfs(ranges[0], args[0], ranges[1], args[1], ranges[2], args[2], ranges[3], args[3], ranges[4], args[4], ranges[5], args[5]);
                case 7:
                    return worksheetFunction.CountIfs(ranges[0], args[0], ranges[1], args[1], ranges[2], args[2], ranges[3], args[3], ranges[4], args[4], ranges[5], args[5], ranges[6], args[6]);
            }

            // Reached for zero pairs or more than seven; the caller gets the same -1 sentinel.
            return -1;
        }

        // ################## RANGE EXTENSIONS ##############################

        public static bool HasValidation(this Range rng, ManagedSheetEntry currentManagedSheet)     // validationrange is sometimes leading to an exception
        {
            // Reading IgnoreBlank serves only as a probe of rng.Validation. Whether it succeeds or
            // throws decides which branch answers.
            try
            {
                Validation validation = rng.Validation;
                bool ignoreBlank = validation.IgnoreBlank;
                // Converts a 1-based sheet column to a schema header index by skipping the
                // internal columns. With an offset of 2, sheet column 5 maps to header 2.
                int columnIdx = rng.Column - ApplicationState.ColumnOffsetForInternalColumns - 1;

                // If the probe succeeded, any schema column that is not boolean counts as
                // validated. Columns outside the header list return false.
                return columnIdx >= 0 && columnIdx < currentManagedSheet.SchemaInfo.Headers.Count ?
                    !currentManagedSheet.SchemaInfo.IsBoolean(currentManagedSheet.SchemaInfo.Headers[columnIdx])
                    : false;
            }
            catch (Exception)
            {
                // Same column-to-header mapping as above, repeated because the try block's
                // variable is out of scope here.
                int columnIdx = rng.Column - ApplicationState.ColumnOffsetForInternalColumns - 1;

                // If the probe threw, the answer is true only when the column has a validation
                // list whose count exceeds ExcelLimitations.ValidationListLimit.
                return columnIdx >= 0
                    && columnIdx < currentManagedSheet.SchemaInfo.Headers.Count
                    && currentManagedSheet.ValidationLists.ContainsKey(currentManagedSheet.SchemaInfo.Headers[columnIdx])
                    ? currentManagedSheet.GetValidationListCount(currentManagedSheet.ValidationLists[currentManagedSheet.SchemaInfo.Headers[columnIdx]]) > ExcelLimitations.ValidationListLimit
                    : false;
            }
        }

        public static object GetCellValue(this Worksheet sheet, int rowNumber, int columnNumber)
        {

            try
            {
                // The value goes through ToObjectArray, so an empty cell comes back as "" rather
                // than null.
                Range rng = sheet.GetRange(rowNumber, columnNumber, 1, 1);
                object[,] values = rng.ToObjectArray();

                return values[0, 0];
            }
            catch
            {
                // Null is returned only when reading the cell fails, not when the cell is empty.
                return null;
            }
        }



        public static bool IsCellInListObject(this Worksheet sheet, int rowNumber)
        {
            // Only sheet column 1 is inspected.
            string cellValue = sheet.GetCellValue(rowNumber, 1)?.ToString();
            // A row counts as inside the table when column 1 holds a value other than
            // ApplicationState.InternalKeyColumn. Empty cells arrive as "", so IsNullOrEmpty
            // covers them.
            return !(string.IsNullOrEmpty(cellValue) || cellValue == ApplicationState.InternalKeyColumn);
        }

        public static string GetCurrentWorkbookName(this Microsoft.Office.Interop.Excel.Application xlApplication)
        {
            // Throws when no workbook is active, because ActiveWorkbook is null then.
            return xlApplication.ActiveWorkbook.Name;
        }

        public static void ToggleRibbon(this CustomRibbon cr, bool enableInterface = true)
        {
            // A dummy sheet never reports changes, even if its tracker says otherwise.
            bool hasChanges = !CurrentManagedSheet.IsDummy && CurrentManagedSheet.ChangeTracker.DataChanged();
            bool hasTableDeletePermission = CurrentManagedSheet.SchemaInfo != null && CurrentManagedSheet.SchemaInfo.HasTablePermission(Permissions.Delete);
            bool hasTableInsertPermission = CurrentManagedSheet.SchemaInfo != null && CurrentManagedSheet.SchemaInfo.HasTablePermission(Permissions.Insert);
            bool hasTableUpdatePermission = CurrentManagedSheet.SchemaInfo != null && CurrentManagedSheet.SchemaInfo.HasTablePermission(Permissions.Update);                       
            // Data changes need a crudable schema and a live view. The history and as-of views are
            // read-only here.
            bool allowedToChangeData = CurrentManagedSheet.SchemaInfo != null && CurrentManagedSheet.SchemaInfo.IsCrudable && !CurrentManagedSheet.ShowHistory && !CurrentManagedSheet.IsAsOf;

            //GROUP SYNC
            cr.btnSyncLoadStatistics.Visible = CurrentManagedSheet.IsSyncSheet || CurrentManagedSheet.IsExportSheet;
            // Detail-by-selection exists only on sync sheets, while Load Statistics and
            // Sync/Export are shared with export sheets.
            cr.btnSyncDetailBySelection.Visible = CurrentManagedSheet.IsSyncSheet;
            cr.btnSyncData.Visible = CurrentManagedSheet.IsSyncSheet || CurrentManagedSheet.IsExportSheet;
            cr.RefreshSyncDetailBySelectionEnabledState(CurrentManagedSheet, enableInterface);
            // This enablement does not depend on enableInterface; it needs at least one
            // ExportTableData entry.
            cr.btnSyncData.Enabled = CurrentManagedSheet.ExportTableData != null && CurrentManagedSheet.ExportTableData.Count > 0;
            // The same button serves both sheet kinds, so its label and icon are switched here.
            cr.btnSyncData.Label = CurrentManagedSheet.IsExportSheet ? "Export" : "Sync";
            cr.btnSyncData.OfficeImageId = CurrentManagedSheet.IsExportSheet ? "FileBackUpSqlDatabase" : "DataAutomaticallyLink";
            cr.RefreshSyncByTableSelectionEnabledState(CurrentManagedSheet, enableInterface);
            // The data group is hidden on sync, table-diff and export sheets, the same three kinds
            // as the options group below.
            cr.grpData.Visible = !CurrentManagedSheet.IsSyncSheet && !CurrentManagedSheet.IsSyncTableDiffSheet && !CurrentManagedSheet.IsExportSheet;

            //GROUP DATA
            cr.grpOptions.Visible = !CurrentManagedSheet.IsSyncSheet && !CurrentManagedSheet.IsSyncTableDiffSheet && !CurrentManagedSheet.IsExportSheet;
            // Unlike most groups, the filter group stays visible on table-diff sheets.
            cr.grpFilter.Visible = !CurrentManagedSheet.IsSyncSheet && !CurrentManagedSheet.IsExportSheet;

            // Never show the connection group for a table diff
            cr.grpConnect.Visible = !CurrentManagedSheet.IsSyncSheet && !CurrentManagedSheet.IsSyncTableDiffSheet && !CurrentManagedSheet.IsExportSheet;

            // Never show the data group for a table diff
            cr.grpSyncData.Visible = !CurrentManagedSheet.IsSyncTableDiffSheet;

            cr.btnRefresh.Enabled = enableInterface;
            // Save ignores enableInterface. It needs unsaved changes, insert or update permission,
            // and a sheet that allows data changes.
            cr.btnSave.Enabled = (hasChanges && (hasTableInsertPermission || hasTableUpdatePermission)) && allowedToChangeData;
            cr.btnDataForm.Enabled = enableInterface;
            // Delete needs table delete permission on top of the editable-sheet rule.
            cr.btnDelete.Enabled = enableInterface && hasTableDeletePermission && allowedToChangeData;

            // The dropdown helper is both checked and enabled from enableInterface, so disabling
            // the interface also unchecks it.
            cr.tglDropdownHelper.Checked = enableInterface;
            cr.tglDropdownHelper.Enabled = enableInterface;

            // A missing schema yields an empty URL, which hides the info group on the next line.
            string infoUrl = CurrentManagedSheet.SchemaInfo != null ? CurrentManagedSheet.SchemaInfo.InfoUrl : string.Empty;
            cr.grpInfo.Visible = !string.IsNullOrEmpty(infoUrl) && !CurrentManagedSheet.IsSyncTableDiffSheet;
            cr.btnInfo.SuperTip = infoUrl;

            if(!CurrentManagedSheet.IsSyncSheet && !CurrentManagedSheet.IsExportSheet)
                cr.RefreshFilterButtonEnabledState(CurrentManagedSheet, enableInterface);

            bool hasForeignKeys = CurrentManagedSheet.SchemaInfo != null ? CurrentManagedSheet.SchemaInfo.HasForeignKeys : false;
            // The refresh group needs a schema with foreign keys.
            cr.grpRefresh.Visible = enableInterface && hasForeignKeys && !CurrentManagedSheet.IsSyncTableDiffSheet;

            bool hasReferencingForeignKeys = CurrentManagedSheet.SchemaInfo != null ? CurrentManagedSheet.SchemaInfo.HasReferencingForeignKeys : false;
            cr.grpNavigation.Visible = enableInterface && hasReferencingForeignKeys && !CurrentManagedSheet.ShowHistory && !CurrentManagedSheet.IsSyncTableDiffSheet;
            // Runs on every sheet kind, regardless of whether the navigation group is visible.
            cr.RefreshReferencingForeignKeysEnabledState(CurrentManagedSheet, enableInterface);

            // Favorites and table properties are off in history and as-of views.
            cr.btnAddToFavorites.Enabled = enableInterface && !CurrentManagedSheet.ShowHistory && !CurrentManagedSheet.IsAsOf;

            cr.menuTableProperties.Enabled = enableInterface && !CurrentManagedSheet.ShowHistory && !CurrentManagedSheet.IsAsOf;
            cr.btnTablePropertiesFilters.Enabled = enableInterface;
            cr.btnTablePropertiesSorting.Enabled = enableInterface;
            cr.btnTablePropertiesDisplaySettings.Enabled = enableInterface;
            cr.menuTablePropertiesFreezePane.Enabled = enableInterface;
            cr.menuTablePropertiesDropdownListSettings.Enabled = enableInterface;
            // Table reference settings only make sense when the schema has foreign keys.
            cr.btnTablePropertiesTableReferenceSettings.Enabled = enableInterface && hasForeignKeys;

            // History enablement
            bool isTemporalTable = CurrentManagedSheet.ObjectType == InternalObjectTypes.TemporalTable;
            // The history group is shown only for temporal tables.
            cr.grpHistory.Visible = enableInterface && isTemporalTable;
            cr.RefreshHistoryButtonsEnabledState(CurrentManagedSheet, enableInterface);
        }

        // Sub Routine for enable/disable Filter-Button
        public static void RefreshFilterButtonEnabledState(this CustomRibbon cr, ManagedSheetEntry currentManagedSheet, bool enableInterface = true)
        {
            // A sheet with an AutoFilter is the basic requirement. If Sheet is null, this is false
            // and the && chain below never touches Sheet.Application.
            bool filterButtonEnabled = currentManagedSheet.Sheet != null && currentManagedSheet.Sheet.AutoFilter != null;
            bool filterModeOn = currentManagedSheet.Sheet != null && currentManagedSheet.Sheet.AutoFilter != null && currentManagedSheet.Sheet.AutoFilter.FilterMode;
            // The selection must also avoid whole rows or columns, stay off row 1, lie in a single
            // row or column, and contain no DateTime column. The whole-row or whole-column check
            // comes first, so huge selections are never walked cell by cell.
            cr.btnFilterBySelection.Enabled =  enableInterface && filterButtonEnabled
                && !currentManagedSheet.Sheet.Application.ActiveWindow.RangeSelection.IsEntireRowOrColumnSelection()
                && !currentManagedSheet.Sheet.Application.ActiveWindow.RangeSelection.IsHeaderRowInSelection()
                && currentManagedSheet.Sheet.Application.ActiveWindow.RangeSelection.IsSingleRowOrColumnSelection()
                && currentManagedSheet.Sheet.Application.ActiveWindow.RangeSelection.CanFilterOnDataTypeInSelection(currentManagedSheet.SchemaInfo);

            // Clear All is enabled only while a filter is actually applied, not merely when an
            // AutoFilter exists.
            cr.btnClearAllFilters.Enabled = enableInterface && filterModeOn;
        }

        // Sub Routine for enable/disable Reference-Button
        public static void RefreshReferencingForeignKeysEnabledState(this CustomRibbon cr, ManagedSheetEntry currentManagedSheet, bool enableInterface = true)
        {
            bool filterButtonEnabled = currentManagedSheet.Sheet != null && currentManagedSheet.Sheet.AutoFilter != null;
            // Navigation uses the same sheet and selection guards as filtering, minus the
            // single-line and data-type rules.
            cr.menuReferencingForeignKeys.Enabled = enableInterface && filterButtonEnabled
                && !currentManagedSheet.Sheet.Application.ActiveWindow.RangeSelection.IsEntireRowOrColumnSelection()
                && !currentManagedSheet.Sheet.Application.ActiveWindow.RangeSelection.IsHeaderRowInSelection();
        }

        public static void RefreshHistoryButtonsEnabledState(this CustomRibbon cr, ManagedSheetEntry currentManagedSheet, bool enableInterface = true)
        {
            bool historyButtonEnabled = currentManagedSheet.Sheet != null && currentManagedSheet.Sheet.AutoFilter != null;
            // ShowHistory is read from the current settings property, not from the
            // currentManagedSheet parameter.
            bool isHistoryMode = currentManagedSheet.Sheet != null && CurrentManagedSheet.ShowHistory;
            // View History and Restore are mutually exclusive: viewing is offered only outside
            // history mode, restoring only inside it.
            cr.btnViewHistory.Enabled = enableInterface && historyButtonEnabled
                && !isHistoryMode
                && !currentManagedSheet.Sheet.Application.ActiveWindow.RangeSelection.IsEntireRowOrColumnSelection()
                && !currentManagedSheet.Sheet.Application.ActiveWindow.RangeSelection.IsHeaderRowInSelection();

            cr.btnRestoreToSelection.Enabled = enableInterface && historyButtonEnabled
                && isHistoryMode
                && !currentManagedSheet.Sheet.Application.ActiveWindow.RangeSelection.IsEntireRowOrColumnSelection()
                && !currentManagedSheet.Sheet.Application.ActiveWindow.RangeSelection.IsHeaderRowInSelection();
        }

        public static void RefreshSyncDetailBySelectionEnabledState(this CustomRibbon cr, ManagedSheetEntry currentManagedSheet, bool enableInterface = true)
        {
            bool syncDetailButtonEnabled = currentManagedSheet.Sheet != null && currentManagedSheet.Sheet.AutoFilter != null;
            // Besides the usual selection guards, detail sync needs at least one ExportTableData
            // entry, read from the current settings.
            cr.btnSyncDetailBySelection.Enabled = enableInterface && syncDetailButtonEnabled
                && CurrentManagedSheet.ExportTableData != null && CurrentManagedSheet.ExportTableData.Count > 0
                && !currentManagedSheet.Sheet.Application.ActiveWindow.RangeSelection.IsEntireRowOrColumnSelection()
                && !currentManagedSheet.Sheet.Application.ActiveWindow.RangeSelection.IsHeaderRowInSelection();
        }

        public static void RefreshSyncByTableSelectionEnabledState(this CustomRibbon cr, ManagedSheetEntry currentManagedSheet, bool enableInterface = true)

        {
            // An ordinary table sheet is one that is not a dummy, sync, table-diff, history, as-of
            // or export sheet.
            bool isSheetInUse = !currentManagedSheet.IsDummy && !currentManagedSheet.IsSyncSheet && !currentManagedSheet.IsSyncTableDiffSheet && !currentManagedSheet.ShowHistory && !currentManagedSheet.IsAsOf && !currentManagedSheet.IsExportSheet;    // Is in use?
            bool filterButtonEnabled = currentManagedSheet.Sheet != null && currentManagedSheet.Sheet.AutoFilter != null;
            // The table must also have a primary key.
            cr.btnSyncTableSelection.Enabled = enableInterface && filterButtonEnabled && isSheetInUse && currentManagedSheet.SchemaInfo.HasPrimaryKey()
                && !currentManagedSheet.Sheet.Application.ActiveWindow.RangeSelection.IsEntireRowOrColumnSelection()
                && !currentManagedSheet.Sheet.Application.ActiveWindow.RangeSelection.IsHeaderRowInSelection();
        }

        public static void Lock(this Worksheet sheet)
        {
            // Contents is false, so cell values stay editable. Formatting and inserting rows are
            // allowed, while inserting or deleting columns, deleting rows and sorting are blocked.
            sheet.Protect(Contents: false, Scenarios: false, AllowFormattingCells: true, AllowFormattingColumns: true, AllowFormattingRows: true, AllowInsertingColumns: false, AllowInsertingRows: true, AllowDeletingColumns: false, AllowDeletingRows: false, AllowSorting: false);
        }

        public static void Unlock(this Worksheet sheet)
        {
            // No password is used, matching Lock, which sets none.
            sheet.Unprotect();
        }

        public static string GetValue(this CustomProperties properties, string key)
        {
            // An empty collection returns null. A missing key in a non-empty collection throws
            // instead, so callers must handle both outcomes.
            if (properties.Count == 0)
            {
                return null;
            }

            foreach (CustomProperty property in properties)
            {
                // Names are matched exactly, with an ordinal, case-sensitive comparison.
                if (property.Name.Equals(key))
                {
                    return property.Value;
                }
            }

            throw new IndexOutOfRangeException();
        }

        public static void SetValue(this CustomProperties properties, string key, object value)
        {
            CustomProperty foundProperty = null;

            // Searching first and adding only when absent keeps at most one property per name.
            foreach (CustomProperty property in properties)
            {
                if (property.Name.Equals(key))
                {
                    foundProperty = property;
                    break;
                }
            }

            if (foundProperty == null)
            {
                properties.Add(key, value);
            }
            else
            {
                foundProperty.Value = value;
            }
        }

        // ########### COLOR EXTENSIONS ################

        public static string ToHex(this Color c) => string.Format("#{0:X2}{1:X2}{2:X2}", c.R, c.G, c.B);

        // ################ STRING EXTENSIONS ######################

        public static string RemoveSpecialCharacters(this string str)
        {
            // Keeps only ASCII digits, letters and underscores, so "Order Date-2" becomes
            // "OrderDate2". Accented letters are dropped too.
            StringBuilder sb = new StringBuilder();

            foreach (char c in str)
            {
                // Comparisons use char ranges, so only these 63 ASCII characters survive.
                if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || c == '_')
                {
                    sb.Append(c);
                }
            }

            return sb.ToString();
        }


        // ################### DATATABLE EXTENSIONS #####################

        public static object[,] ToObjectArray(this DataTable dataTable)
        {
            // Returns null rather than an empty array when there are no rows or no columns, so
            // callers must check for null.
            int rows = dataTable.Rows.Count;
            int columns = dataTable.Columns.Count;

            // Guard
            if (rows == 0 || columns == 0)
            {
                return null;
            }

            // Convert to object[,], parse Guid and DateTimeOffset
            int colCount = 0;
            string[] datatypePerColumn = new string[columns];

            foreach (DataColumn col in dataTable.Columns)
            {
                // This changes the caller's DataTable: every column becomes an attribute mapping
                // with a DBNull default.
                col.ColumnMapping = MappingType.Attribute;
                col.DefaultValue = DBNull.Value;
                // The CLR type names, such as "Guid" or "DateTimeOffset", are kept per column for
                // ParseSpecialTypes.
                datatypePerColumn[colCount] = col.DataType.Name;
                colCount++;
            }

            object[,] internalArray = new object[rows, columns];

            for (int rowCount = 0; rowCount < rows; rowCount++)
            {
                for (int columnCount = 0; columnCount < columns; columnCount++)
                {
                    // Database nulls become the literal string "NULL"; other values go through
                    // ParseSpecialTypes by column type.
                    internalArray[rowCount, columnCount] = dataTable.Rows[rowCount][columnCount] == DBNull.Value ? "NULL" : ParseSpecialTypes(dataTable.Rows[rowCount][columnCount], datatypePerColumn[columnCount]);
                }
            }

            return internalArray;
        }

        public static IList<string> ToStringList(this DataTable dataTable, string columnName, bool includeNullValues = false, bool prependEmpty = true, bool sorted = true, string displayColumnName = null)
        {
            List<string> results = new List<string>();

            // The leading empty entry sorts first anyway, because "" orders before any other
            // string.
            if (prependEmpty)
            {
                results.Add(string.Empty);
            }

            // A null table yields only the optional empty entry.
            if (dataTable != null)
            {
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    var tableValue = dataTable.Rows[i][columnName];
                    if (displayColumnName == null)
                    {
                        if (includeNullValues || tableValue != DBNull.Value)
                        {   // DBNull.value means null in the database
                            // With includeNullValues, a database null is listed as "", since
                            // DBNull's ToString is empty.
                            results.Add(tableValue?.ToString());
                        }
                    }
                    else
                    {
                        var displayValue = dataTable.Rows[i][displayColumnName]?.ToString();
                        if (includeNullValues || tableValue != DBNull.Value)
                        {   // DBNull.value means null in the database
                            // Foreign-key entries are built as Prefix + key + Postfix + space +
                            // display value, so a key of 7 with display "Oslo" gives Prefix, "7",
                            // Postfix, then " Oslo".
                            results.Add(InternalExtendedProperties.DisplayNameForeignKey.Prefix + tableValue?.ToString() + InternalExtendedProperties.DisplayNameForeignKey.Postfix + " " + displayValue);
                        }
                    }
                }
            }

            // Sorting uses the default string comparer; with sorted false, rows keep table order.
            return sorted ? results.OrderBy(x => x).ToList() : results;
        }


        // ################### RANGE EXTENSIONS #####################

        public static object[,] ToObjectArray(this Range rng)
        {
            // Reads one cell at a time with 1-based Cells indexes into a 0-based array.
            int rowCount = rng.Rows.Count;
            int columnCount = rng.Columns.Count;

            object[,] result = new object[rowCount, columnCount];

            for (int i = 0; i < rowCount; i++)
            {
                for (int j = 0; j < columnCount; j++)
                {
                    // Value2 gives raw values (dates come back as numbers), and empty cells become
                    // "" instead of null.
                    object rngValue = rng.Cells[i + 1, j + 1].Value2 ?? "";
                    result[i, j] = rngValue;
                }
            }

            return result;
        }

        public static IList<string> ToStringList(this Range rng, string filter = null)
        {
            List<string> results = new List<string>();

            for (int i = 0; i < rng.Rows.Count; i++)
            {
                // Only the first column of the range is read.
                var rngValue = rng.Cells[i + 1, 1].Value2 ?? "";
                var rngValueString = rngValue.ToString();

                // The filter is a case-insensitive substring match; a null filter keeps every row,
                // empty cells included.
                if (filter == null || rngValueString.ToLowerInvariant().Contains(filter.ToLowerInvariant()))
                {
                    results.Add(rngValueString);
                }
            }

            return results;
        }

        // ############### ENUMERABLE EXTENSIONS ##################

        public static object[,] ToObjectArray(this IEnumerable<object> enumerable, bool isNullable = false)
        {
            // The sequence is enumerated twice, once here and once in the loop, and the result is
            // one column. With isNullable, ["a","b"] becomes NULL, a, b in three rows.
            int rows = enumerable.Count() + (isNullable ? 1 : 0);
            int columns = 1;

            object[,] result = new object[rows, columns];

            if (isNullable)
            {
                // The extra first row holds the literal "NULL", matching what the DataTable
                // conversion writes for database nulls.
                result[0, 0] = "NULL";
            }

            int count = isNullable ? 1 : 0;
            foreach (object item in enumerable)
            {
                result[count, 0] = item;
                count++;
            }

            return result;
        }

        public static object[,] ToColumnArray(this IEnumerable<object> enumerable)
        {
            int rows = 1;
            // Items are laid out across one row with one column per item; the sequence is
            // enumerated twice.
            int columns = enumerable.Count();

            object[,] result = new object[rows, columns];

            int count = 0;
            foreach (object item in enumerable)
            {
                result[0, count] = item;
                count++;
            }

            return result;
        }

        /// <summary>
        /// Topological sort: every item comes after the items it depends on, dependencies that are
        /// not in the source included. A cycle (e.g. a table referencing itself) does not stop the
        /// sort; an item already visited is not visited again.
        /// </summary>
        public static IEnumerable<T> TSort<T>(this IEnumerable<T> source, Func<T, IEnumerable<T>> dependencies)
        {
            // Items are appended after their dependencies, and visited is shared by all source
            // items, so each item appears once. If A depends on B and B on C, source [A] yields C,
            // B, A.
            var sorted = new List<T>();
            var visited = new HashSet<T>();

            foreach (T item in source)
                Visit(item, dependencies, visited, sorted);

            return sorted;
        }

        // ############### ILIST EXTENSIONS ##################

        public static object[] ToArray(this IList list)
        {
            // Copies items in enumeration order into a new object array of the same length.
            object[] result = new object[list.Count];

            int count = 0;
            foreach (object item in list)
            {
                result[count] = item;
                count++;
            }

            return result;
        }

        // ############## BOOL EXTENSION METHODS ##

        public static object ConvertToExcelObject(this bool value, string twoLetterISOLanguageName = "en")
        {
            // Returns Excel's boolean words for a few two-letter language codes, for example "de"
            // gives WAHR or FALSCH.
            switch (twoLetterISOLanguageName)
            {
                case "en":
                    return value ? "TRUE" : "FALSE";
                case "fr":
                    return value ? "VRAI" : "FAUX";
                case "nl":
                    return value ? "WAAR" : "ONWAAR";
                case "de":
                    return value ? "WAHR" : "FALSCH";
                case "es":
                    return value ? "VERDADERO" : "FALSO";
                case "pt":
                    return value ? "VERDADEIRO" : "FALSO";
                case "it":
                    return value ? "VERO" : "FALSO";
            }
            // Any unknown or null code falls back to English TRUE or FALSE.
            return value ? "TRUE" : "FALSE";
        }

        // ######################## HELPER METHODS ##############################

        private static object ParseSpecialTypes(object input, string type)
        {
            // Columns of unsupported types show the InternalFlags.UnsupportedType marker instead
            // of their values.
            if (TypeInformation.UnsupportedTypes.Contains(type))
            {
                return InternalFlags.UnsupportedType;
            }

            // A prefix match, so any type name starting with "TimeSpan" is written as its string
            // form.
            if (type.StartsWith("TimeSpan"))
            {
                return input?.ToString() ?? ""; // Convert to formatted timestamp
            }

            if (type == TypeInformation.DateTimeOffsetType)
            {
                // DBNull is filtered out before this call, so the input is non-null here. The
                // value is parsed from its string form and rewritten in SqlDateTime2Format.
                return DateTimeOffset.Parse(input.ToString()).ToString(TypeInformation.SqlDateTime2Format);
            }

            if (type == TypeInformation.GuidType)
            {
                // Guids are written as strings.
                return input?.ToString();
            }

            // All other types pass through unchanged.
            return input;
        }

        private static void Visit<T>(T item, Func<T, IEnumerable<T>> dependencies, HashSet<T> visited, List<T> sorted)
        {
            // Add returns false for an item already seen, whether finished or still on the current
            // path. That stops cycles: with A and B depending on each other, source [A] yields B,
            // then A.
            if (!visited.Add(item))
                return;

            foreach (T dependency in dependencies(item))
                Visit(dependency, dependencies, visited, sorted);

            // Added only after all its dependencies, giving post-order. Recursion depth grows with
            // the length of the dependency chain.
            sorted.Add(item);
        }

        private static bool IsEntireRowOrColumnSelection(this Range selectedRange)
        {
            // A row count equal to the sheet's maximum means whole columns are selected; the
            // column check below covers whole rows.
            if (selectedRange.Rows.Count == ExcelLimitations.MaximumNumberOfRows)
            {
                return true;
            }

            if (selectedRange.Columns.Count == ExcelLimitations.MaximumNumberOfColumns)
            {
                return true;
            }

            return false;
        }
        private static bool IsHeaderRowInSelection(this Range selectedRange)
        {
            // Any selected cell in sheet row 1 counts. Cells are walked until one is found, which
            // is why callers run the whole-row or whole-column check first.
            foreach (Range cellInSelection in selectedRange.Cells)
            {
                if (cellInSelection.Row == 1)
                {
                    return true;
                }
            }

            return false;
        }

        private static bool IsSingleRowOrColumnSelection(this Range selectedRange)
        {
            // Distinct rows and columns seen so far; a single cell gives one of each.
            List<int> rows = new List<int>();
            List<int> columns = new List<int>();

            foreach (Range cellInSelection in selectedRange.Cells)
            {
                if (!rows.Contains(cellInSelection.Row))
                {
                    rows.Add(cellInSelection.Row);
                }

                if (!columns.Contains(cellInSelection.Column))
                {
                    columns.Add(cellInSelection.Column);
                }

                // When two ore more rows and columns are in selection, whe can skip the rest of the cells
                if (rows.Count > 1 && columns.Count > 1)
                {
                    // Cells are visited row by row, so for B2:C3 the third cell, B3, already gives
                    // two rows and two columns and ends the walk.
                    return false;
                }
            }

            // A selection with one distinct row or one distinct column passes, such as B2:B10.
            return rows.Count <= 1 || columns.Count <= 1;
        }

        private static bool CanFilterOnDataTypeInSelection(this Range selectedRange, SchemaInformation schemaInfo)
        {
            foreach (Range cellInSelection in selectedRange.Cells)
            {
                // Uses the same column-to-schema mapping as HasValidation.
                int index = cellInSelection.Column - ApplicationState.ColumnOffsetForInternalColumns - 1;
                // Cells in internal columns or beyond the schema are ignored.
                if (index >= 0 && index < schemaInfo.DataTypesName.Count)
                {
                    var dataTypeNameInSelection = schemaInfo.DataTypesName[index];
                    // One DateTime column anywhere in the selection disables Filter by Selection.
                    if (dataTypeNameInSelection == "DateTime")
                    {
                        // Do not enable on date/time columns
                        return false;
                    }
                }
            }
            return true;
        }

    }
}
