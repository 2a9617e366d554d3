using System;
using System.Collections.Generic;
using SyreRo.Model.SyncData;
using Excel = Microsoft.Office.Interop.Excel;

namespace SyreRo.Controller.DataController
{
    internal partial class SyncDataController
    {
        /// <summary>
        /// For every sync sheet row with an action and a comparison key, reads the source data (the
        /// source table, with the sheet's where clause, or the import file) and counts the inserts,
        /// updates and deletes that the action would make in the target. The counts go into the
        /// row; the data of tables with changes is kept in ExportTableData for Detail by Selection
        /// and Sync. Rows with action None are cleared. Returns true when any table has changes.
        /// </summary>
        public bool LoadSyncStatistics()
        {
            // Remove autofilter
            RemoveFilters(Sheet);

            var sourceConnection = CurrentManagedSheet.SyncSourceConnection;
            var targetConnection = CurrentManagedSheet.SyncTargetConnection;
            var importSourceFileInfo = CurrentManagedSheet.ImportSourceFileInfo;
            var syncTableInfo = GetSyncTableInfo(Sheet);

            var exportDict = new Dictionary<string, string>();
            var targetTablesWithDeletes = new List<string>();

            foreach (var tableInfo in syncTableInfo.Values)
            {
                var stateCell = Sheet.GetRange(tableInfo.RowId, SyncNrOfNewColumnId, 1, 4);

                // Skip when no action is possible or needed
                if (tableInfo.IsActionNone || string.IsNullOrEmpty(tableInfo.ComparisonKey))
                {
                    stateCell.Formula = new object[,] { { null, null, null, null } };
                    continue;
                }

                MergeResult mergeResult;
                string json = null;
                try
                {
                    // An import sheet reads its rows from the file, a sync sheet from the source table.
                    json = importSourceFileInfo != null
                        ? ExportData(importSourceFileInfo, targetConnection, tableInfo.SchemaTableName)
                        : ExportData(sourceConnection, tableInfo.SchemaTableName, CurrentManagedSheet.WhereClause, CurrentManagedSheet.WhereClauseParameters);

                    mergeResult = json == null
                        ? new MergeResult { ErrorMessage = "No data could be read from the source." }
                        : GetRowCountData(targetConnection, tableInfo.SchemaTableName, tableInfo.ComparisonKey, json, tableInfo.UpsertOnly)
                          ?? new MergeResult { ErrorMessage = "No row counts were returned." };
                }
                catch (Exception e)
                {
                    mergeResult = new MergeResult { ErrorMessage = e.Message };
                }

                // Update state cells
                stateCell.Formula = mergeResult.ToSyncObjectArray();

                // Keep the data of tables that will change
                if (mergeResult.IsSuccessful && (mergeResult.NrOfNew > 0 || mergeResult.NrOfChangingUpdates > 0 || mergeResult.NrOfDeletions > 0))
                {
                    exportDict.Add(tableInfo.SchemaTableName, json);
                    if (mergeResult.NrOfDeletions > 0)
                        targetTablesWithDeletes.Add(tableInfo.SchemaTableName);
                }
            }

            CurrentManagedSheet.ExportTableData = exportDict;
            CurrentManagedSheet.TargetTablesWithDeletes = targetTablesWithDeletes;

            return exportDict.Count > 0;
        }

        /// <summary>
        /// For every export sheet row with action Export, reads the table from the source and keeps
        /// its JSON in ExportTableData for Export; the number of rows goes into the NrOfRows column.
        /// Rows with action None are cleared. Returns true when any table was read.
        /// </summary>
        public bool LoadExportStatistics()
        {
            // Remove autofilter
            RemoveFilters(Sheet);

            var exportConnection = CurrentManagedSheet.SyncSourceConnection;
            var exportTableInfo = GetExportTableInfo(Sheet);

            var exportDict = new Dictionary<string, string>();

            foreach (var tableInfo in exportTableInfo.Values)
            {
                var stateCell = Sheet.GetRange(tableInfo.RowId, ExportNrOfRowsColumnId, 1, TotalNrOfExportColumns - 3);

                // Skip when no action needed
                if (tableInfo.IsActionNone)
                {
                    stateCell.Formula = new object[,] { { null, null } };
                    continue;
                }

                MergeResult exportResult;
                try
                {
                    var json = ExportData(exportConnection, tableInfo.SchemaTableName, out int nrOfRows);
                    if (json == null)
                    {
                        exportResult = new MergeResult { ErrorMessage = "No data could be read from the source." };
                    }
                    else
                    {
                        exportDict.Add(tableInfo.SchemaTableName, json);
                        exportResult = new MergeResult { NrOfNew = nrOfRows };
                    }
                }
                catch (Exception e)
                {
                    exportResult = new MergeResult { ErrorMessage = e.Message };
                }

                // Update state cells
                stateCell.Formula = exportResult.ToExportObjectArray();
            }

            CurrentManagedSheet.ExportTableData = exportDict;

            return exportDict.Count > 0;
        }

        /// <summary>
        /// Reads the rows of the sync sheet (Schema Name, Table Name, Comparison Key, Action) that
        /// FillSheet wrote, keyed by schema.table.
        /// </summary>
        private Dictionary<string, SyncTableInfo> GetSyncTableInfo(Excel.Worksheet sheet)
        {
            var syncTableInfo = new Dictionary<string, SyncTableInfo>();
            var nrOfRows = sheet.UsedRange.Rows.Count;

            for (int rowId = 2; rowId <= nrOfRows; rowId++)
            {
                var schemaName = sheet.GetCellValue(rowId, SyncSchemaNameColumnId)?.ToString();
                var tableName = sheet.GetCellValue(rowId, SyncTableNameColumnId)?.ToString();
                if (string.IsNullOrEmpty(schemaName) || string.IsNullOrEmpty(tableName))
                    continue;

                var comparisonKey = sheet.GetCellValue(rowId, SyncComparisonKeyColumnId)?.ToString();
                var action = sheet.GetCellValue(rowId, SyncActionColumnId)?.ToString();

                var tableInfo = new SyncTableInfo(schemaName, tableName, comparisonKey, action, rowId);
                if (!syncTableInfo.ContainsKey(tableInfo.SchemaTableName))
                    syncTableInfo.Add(tableInfo.SchemaTableName, tableInfo);
            }

            return syncTableInfo;
        }

        /// <summary>
        /// Reads the rows of the export sheet (Schema Name, Table Name, Action, NrOfRows) that
        /// FillExportSheet and the statistics wrote, keyed by schema.table. NrOfRows is -1 when the
        /// cell holds no number.
        /// </summary>
        private Dictionary<string, ExportTableInfo> GetExportTableInfo(Excel.Worksheet sheet)
        {
            var exportTableInfo = new Dictionary<string, ExportTableInfo>();
            var nrOfRows = sheet.UsedRange.Rows.Count;

            for (int rowId = 2; rowId <= nrOfRows; rowId++)
            {
                var schemaName = sheet.GetCellValue(rowId, ExportSchemaNameColumnId)?.ToString();
                var tableName = sheet.GetCellValue(rowId, ExportTableNameColumnId)?.ToString();
                if (string.IsNullOrEmpty(schemaName) || string.IsNullOrEmpty(tableName))
                    continue;

                var action = sheet.GetCellValue(rowId, ExportActionColumnId)?.ToString();
                var nrOfRowsValue = sheet.GetCellValue(rowId, ExportNrOfRowsColumnId);
                var tableNrOfRows = int.TryParse(nrOfRowsValue?.ToString(), out int value) ? value : -1;

                var tableInfo = new ExportTableInfo(schemaName, tableName, action, rowId, tableNrOfRows);
                if (!exportTableInfo.ContainsKey(tableInfo.SchemaTableName))
                    exportTableInfo.Add(tableInfo.SchemaTableName, tableInfo);
            }

            return exportTableInfo;
        }
    }
}
