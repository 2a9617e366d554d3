/*
 * Coordinates the Excel sheets the add-in manages: table data, and sync, import and export mapping
 * sheets. The constructor caches Excel's locale separators and a date pattern in
 * ExcelLocalizedProperties. Each operation builds or looks up a ManagedSheetEntry and hands it to
 * a task controller (reload, save, delete or sync) that shares this instance's ExcelNameManager.
 * Loads that succeed register the entry with ManagedSheetManager and make it CurrentManagedSheet.
 * A reload reads the sheet's active AutoFilter criteria and sort fields before the old entry is
 * removed and disposed, so they can be passed to the rebuilt sheet.
 */
using SyreRo.Controller.DataController;
using SyreRo.Model;
using SyreRo.Model.SheetSettings;
using SyreRo.Model.SyncData;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;

namespace SyreRo.Controller
{
    internal class MainDataController : IDisposable
    {
        /// <summary>
        /// Each controller has its own manager; Dispose clears the named ranges it created.
        /// </summary>
        private readonly ExcelNameManager _nameManager;

        /// <summary>
        /// Null until a load succeeds or ManagedSheetManager.GetSettings(null) supplies an entry;
        /// DeleteAllSheetsIfExist tolerates null, while DataFormSupported assumes it is set.
        /// </summary>
        private ManagedSheetEntry CurrentManagedSheet { get; set; }
        /// <summary>
        /// Read fresh on every access rather than cached, so it always reflects the running
        /// add-in's Application object.
        /// </summary>
        private static Microsoft.Office.Interop.Excel.Application XlApplication => Globals.ThisAddIn.Application;

        public MainDataController()
        {
            _nameManager = new ExcelNameManager();

            //Pre calculate locale separator
            ExcelLocalizedProperties.ListSeparator = XlApplication.International[XlApplicationInternational.xlListSeparator] + "";
            // Appending "" turns the object returned by International into a string before it is
            // stored.
            ExcelLocalizedProperties.ThousandsSeparator = XlApplication.International[XlApplicationInternational.xlThousandsSeparator] + "";
            ExcelLocalizedProperties.DecimalSeparator = XlApplication.International[XlApplicationInternational.xlDecimalSeparator] + "";

            // Any exception while reading or converting the date settings leaves an empty pattern,
            // the same as an unrecognised date order.
            try
            {
                dynamic dateSeparator = "" + XlApplication.International[XlApplicationInternational.xlDateSeparator];
                int dateOrder = Convert.ToInt32(XlApplication.International[XlApplicationInternational.xlDateOrder]);
                // Example: order 1 with separator "." yields "dd.MM.yyyy"; order 2 with "-" yields
                // "yyyy-MM-dd".
                switch (dateOrder)
                {
                    case 0: //xlMonthDayYear
                        ExcelLocalizedProperties.DatePattern = $"MM{dateSeparator}dd{dateSeparator}yyyy";
                        break;
                    case 1: //xlDayMonthYear
                        ExcelLocalizedProperties.DatePattern = $"dd{dateSeparator}MM{dateSeparator}yyyy";
                        break;
                    case 2: //xlYearMonthDay
                        ExcelLocalizedProperties.DatePattern = $"yyyy{dateSeparator}MM{dateSeparator}dd";
                        break;
                    default:
                        ExcelLocalizedProperties.DatePattern = string.Empty;
                        break;
                }
            }
            catch
            {
                ExcelLocalizedProperties.DatePattern = string.Empty;
            }
        }
        /// <summary>
        /// Named ranges are cleared while the manager still exists, then the manager itself is
        /// disposed, and the static ManagedSheetManager is reset last.
        /// </summary>
        public void Dispose()
        {
            _nameManager.ClearNamedRanges();
            _nameManager.Dispose();

            ManagedSheetManager.Reset();
        }

        public void DeleteAllSheetsIfExist()
        {
            CurrentManagedSheet?.DeleteAllSheetsIfExist();
        }

        /// <summary>
        /// For an existing sheet the current entry is refetched from ManagedSheetManager. For a new
        /// sheet a placeholder entry is passed instead, so the private overload has nothing
        /// registered to remove.
        /// </summary>
        public DataLoadResultType Reload(MdmConnection conn, string databaseName, string tableName, string tableDisplayName, string objectType, bool newTableLoaded, bool newSheet, 
            bool keepSelectedFiltersAndSortings, string whereClause, IDictionary<string, object> whereClauseParameters, bool forcePreloadFilter, bool isTop1000,
            bool showHistory = false, string selectClause = null)
        {
            //Preload settings
            if (!newSheet)
                CurrentManagedSheet = ManagedSheetManager.GetSettings(null);

            ManagedSheetEntry currentSettings = newSheet ? new ManagedSheetEntry(null, "", "", "", "", true, null, null, false, false, null) : CurrentManagedSheet; //Create dummy entry

            // The private overload takes isTop1000 before forcePreloadFilter, and the arguments
            // are passed in that order.
            return Reload(currentSettings, conn, databaseName, tableName, tableDisplayName, objectType, newTableLoaded, keepSelectedFiltersAndSortings, whereClause, whereClauseParameters, isTop1000, forcePreloadFilter, showHistory, selectClause);
        }

        /// <summary>
        /// Filters and sorting must be read here, before the old entry is disposed, because they
        /// come from its live sheet. The target cell is A1 for a newly loaded table and otherwise
        /// the top-left cell of the current selection.
        /// </summary>
        private DataLoadResultType Reload(ManagedSheetEntry se, MdmConnection conn, string databaseName, string tableName, 
            string tableDisplayName, string objectType, bool newTableLoaded, bool keepSelectedFiltersAndSortings, string whereClause, IDictionary<string, object> whereClauseParameters, 
            bool isTop1000 = false, bool forcePreloadFilter = false, bool showHistory = false, string selectClause = null)
        {
            List<InternalFilterInfo> filters = GetSelectedFilters(se, keepSelectedFiltersAndSortings);
            List<InternalSortInfo> sorting = GetSelectedSorting(se, keepSelectedFiltersAndSortings);

            // Read after GetSelectedFilters, which may have selected A1 on a sheet without
            // AutoFilter, so that selection can decide where the data is written.
            Range selection = XlApplication.Selection;
            int row = newTableLoaded ? 1 : selection.Row;
            int col = newTableLoaded ? 1 : selection.Column;

            //Remove this settings entry
            if (se != null && !se.IsDummy)
            {
                // Unregistered before disposal so the manager never holds a disposed entry.
                ManagedSheetManager.RemoveSettings(se.Name);

                se.Dispose();
                // The disposed entry is no longer current, even when the reload below fails.
                if (CurrentManagedSheet == se) CurrentManagedSheet = null;
            }

            ManagedSheetEntry newSettings = new ManagedSheetEntry(conn, databaseName, tableName, tableDisplayName, objectType, false, whereClause, whereClauseParameters, isTop1000, showHistory, selectClause);

            ReloadDataController reloadController = new ReloadDataController(newSettings, _nameManager, filters, sorting);
            // forcePreloadFilter and isTop1000 go to the query, while filters and sorting were
            // given to the constructor.
            DataLoadResult result = reloadController.RefreshDataTable(forcePreloadFilter, isTop1000, showHistory);
            // Settings are stored and the sheet filled only for a data-table result; any other
            // result leaves no entry registered, since the old one is already gone, and disposes
            // the new one.
            if (result.ResultType == DataLoadResultType.DataTableResult)
            {
                //Store settings stack
                CurrentManagedSheet = newSettings;
                ManagedSheetManager.AddSettings(newSettings);

                reloadController.FillSheet(result.DataResult, row, col, showHistory, !showHistory, true); //ignore any filters/sorts if show history is activated
            }
            else
                newSettings.Dispose();

            return result.ResultType;
        }

        /// <summary>
        /// Always keeps the sheet's current filters and sorting; with no current entry both helpers
        /// return null.
        /// </summary>
        public void ReloadValidationLists()
        {
            //Preload settings
            CurrentManagedSheet = ManagedSheetManager.GetSettings(null);

            List<InternalFilterInfo> filters = GetSelectedFilters(CurrentManagedSheet, true);
            List<InternalSortInfo> sorting = GetSelectedSorting(CurrentManagedSheet, true);

            ReloadDataController reloadController = new ReloadDataController(CurrentManagedSheet, _nameManager, filters, sorting);
            reloadController.ReloadValidationLists();
        }

        /// <summary>
        /// Returns null when filters are not kept, when there is no entry or sheet, or when the
        /// sheet still has no AutoFilter after A1 is selected. Otherwise it returns one entry per
        /// active filter that has a first criterion, possibly an empty list.
        /// </summary>
        private List<InternalFilterInfo> GetSelectedFilters(ManagedSheetEntry se, bool keepSelectedFilters)
        {
            if (!keepSelectedFilters)
                return null;
            if (se == null)
                return null;
            if (se.Sheet == null)
                return null;

            //Check if AutoFilter is activated, retrieve it if so
            if (se.Sheet.AutoFilter == null)
            {
                //Update and restore start cell if no filter exists since it will be empty
                Range startingCell = se.Sheet.GetRange(1, 1, 1, 1);
                startingCell.Select(); //If AutoFilter is null -> select the complete column (!)
            }

            // Checked again because the selection above may have changed what AutoFilter returns.
            if (se.Sheet.AutoFilter == null)
                return null;

            List<InternalFilterInfo> internalFilters = new List<InternalFilterInfo>();

            Filters excelFilters = se.Sheet.AutoFilter.Filters;
            // The Excel Filters collection is 1-based, with one filter per column of the
            // AutoFilter range.
            for (int i = 1; i <= excelFilters.Count; i++)
            {
                Filter excelFilter = excelFilters[i];
                if (!excelFilter.On)
                    continue; //Only check actifve filters

                XlAutoFilterOperator filterOperator = excelFilter.Operator;

                // Maps the filter's position to a zero-based header index. For example, with an
                // offset of 2, filter 5 maps to Headers[2].
                string filterField = se.SchemaInfo.Headers[i - ApplicationState.ColumnOffsetForInternalColumns - 1]; //Last header is internal columns header

                dynamic filterCriteria1 = excelFilter.GetCriteria1();
                if (filterCriteria1 == null)
                    continue;  //Not exactly sure why but visible dropdown filters can still have no values within...?

                dynamic filterCriteria2 = null;
                // Only the two-condition operators carry a second criterion; for every other
                // operator filterCriteria2 stays null.
                switch (filterOperator)
                {
                    case XlAutoFilterOperator.xlAnd:
                    case XlAutoFilterOperator.xlOr:
                        filterCriteria2 = excelFilter.Criteria2;
                        break;
                }

                internalFilters.Add(new InternalFilterInfo(filterField, filterOperator, filterCriteria1, filterCriteria2));
            }

            return internalFilters;
        }

        /// <summary>
        /// Unlike GetSelectedFilters, this never changes the selection; it returns null as soon as
        /// there is no AutoFilter.
        /// </summary>
        private List<InternalSortInfo> GetSelectedSorting(ManagedSheetEntry se, bool keepSelectedSorting)
        {
            if (!keepSelectedSorting)
                return null;
            if (se == null)
                return null;
            if (se.Sheet == null)
                return null;
            if (se.Sheet.AutoFilter == null)
                return null;


            List<InternalSortInfo> internalSortInfo = new List<InternalSortInfo>();

            //Use sorting fields
            SortFields excelSortFields = se.Sheet.AutoFilter.Sort.SortFields;
            // SortFields is 1-based like Filters; the list keeps Excel's order, and each item also
            // records its own priority.
            for (int i = 1; i <= excelSortFields.Count; i++)
            {
                SortField sortField = excelSortFields[i];
                // Uses the sort key's worksheet column number with the same offset mapping as the
                // filters.
                string sortColumnHeader = se.SchemaInfo.Headers[sortField.Key.Column - ApplicationState.ColumnOffsetForInternalColumns - 1]; //Last header is internal columns header

                internalSortInfo.Add(new InternalSortInfo(sortColumnHeader, sortField.Order, sortField.Priority));
            }
            return internalSortInfo;
        }

        /// <summary>
        /// Compares only visible columns of the used range, so hidden columns do not count towards
        /// the data form's field limit. CurrentManagedSheet must be set.
        /// </summary>
        public bool DataFormSupported()
        {
            Range usedRange = CurrentManagedSheet.Sheet.UsedRange;
            Range usedVisibleRange = usedRange.SpecialCells(XlCellType.xlCellTypeVisible);// Strg + Shift + @ (not all cells, if someone has hidden columns)
            return usedVisibleRange.Columns.Count <= ExcelLimitations.MaximumFieldsDataForm;
        }

        /// <summary>
        /// Thin wrapper: a new SaveDataController per call, and its result is returned unchanged.
        /// </summary>
        public bool SaveData(ManagedSheetEntry se)
        {
            SaveDataController saveController = new SaveDataController(se);
            return saveController.SaveData();
        }

        public int DeleteData(ManagedSheetEntry se, List<int> rowsToDelete)
        {
            // A new DeleteDataController per call; the count it reports is passed straight back.
            DeleteDataController deleteController = new DeleteDataController(se);
            return deleteController.DeleteData(rowsToDelete);
        }

        public void LoadSyncSheet(MdmConnection syncSourceConnection, MdmConnection syncTargetConnection, string tableName = null, string tableWhereClause = null, IDictionary<string, object> whereClauseParameters = null,
            bool systemVersionedTablesOnly = true, string optionalSchemaNameFilter = null)
        {
            // No table name is required; it is chosen later from a dropdown on the mapping sheet.
            ManagedSheetEntry se = new ManagedSheetEntry(syncSourceConnection, syncTargetConnection, tableName, tableWhereClause, whereClauseParameters);

            //Note missing table name here -> choose from dropdown
            SyncDataController syncController = new SyncDataController(se, _nameManager);
            // The entry is registered and made current only after the mapping sheet is filled, so
            // an exception here leaves nothing registered.
            syncController.FillSheetSyncMapping(systemVersionedTablesOnly, optionalSchemaNameFilter);

            CurrentManagedSheet = se;
            ManagedSheetManager.AddSettings(se);
        }

        /// <summary>
        /// Follows the same fill-then-register order as LoadSyncSheet, using an import file as the
        /// source.
        /// </summary>
        public void LoadImportSheet(ImportFileInfo importSourceFileInfo, MdmConnection syncTargetConnection, string tableName)
        {
            ManagedSheetEntry se = new ManagedSheetEntry(importSourceFileInfo, syncTargetConnection, tableName);

            //Note missing table name here -> choose from dropdown
            SyncDataController syncController = new SyncDataController(se, _nameManager);
            syncController.FillSheetImportFileMapping();

            CurrentManagedSheet = se;
            ManagedSheetManager.AddSettings(se);
        }

        /// <summary>
        /// Sync sheets are checked before export sheets; any other entry returns false without
        /// loading anything.
        /// </summary>
        public bool LoadStatistics(ManagedSheetEntry se)
        {
            SyncDataController syncController = new SyncDataController(se, _nameManager);
            if (se.IsSyncSheet)
            {
                return syncController.LoadSyncStatistics();
            }
            else if (se.IsExportSheet)
            {
                return syncController.LoadExportStatistics();
            }
            return false;
        }

        public int LoadSyncDetails(ManagedSheetEntry se, List<int> selectedRows)
        {
            SyncDataController syncController = new SyncDataController(se, _nameManager);
            return syncController.LoadSyncDetails(selectedRows);
        }

        /// <summary>
        /// Dispatches on the entry's kind; for an entry that is neither a sync nor an export sheet,
        /// nothing happens.
        /// </summary>
        public void Synchronize(ManagedSheetEntry se)
        {
            SyncDataController syncController = new SyncDataController(se, _nameManager);
            if (se.IsSyncSheet)
            {
                syncController.Synchronize();
            }
            else if (se.IsExportSheet)
            {
                syncController.Export();
            }
        }

        /// <summary>
        /// Builds an export entry from the source connection and target folder, fills its mapping
        /// sheet, then registers it as current.
        /// </summary>
        public void LoadExportSheet(MdmConnection syncSourceConnection, DirectoryInfo exportFolder, 
            bool systemVersionedTablesOnly = true, string optionalSchemaNameFilter = null)
        {
            ManagedSheetEntry se = new ManagedSheetEntry(syncSourceConnection, exportFolder);

            //Note missing table name here -> choose from dropdown
            SyncDataController syncController = new SyncDataController(se, _nameManager);
            syncController.FillExportSheetMapping(systemVersionedTablesOnly, optionalSchemaNameFilter);

            CurrentManagedSheet = se;
            ManagedSheetManager.AddSettings(se);
        }
    }
}
