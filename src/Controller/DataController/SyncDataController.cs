/*
 * Builds Excel mapping sheets that pair database tables for a sync or an export, and then runs the
 * action chosen for each row. The Fill methods read table and index information from the
 * providers. They write a validation-list sheet of named ranges first: comparison keys per table
 * and the Action list. The main sheet is then written as a list object with dropdowns and
 * conditional formatting. Both steps store their results on CurrentManagedSheet (ValidationLists,
 * SyncSchemaTableNames), which FillSheet and LoadSyncDetails read later. Synchronize and Export
 * read the rows back, take the cached JSON in ExportTableData, run deletes in reverse dependency
 * order before imports in forward order, write counts and status colours into each row, and clear
 * the cache.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using SyreRo.DataAccess;
using SyreRo.Model;
using SyreRo.Model.SheetSettings;
using SyreRo.Model.SyncData;
using Excel = Microsoft.Office.Interop.Excel;
using Microsoft.Office.Tools.Excel;
using Newtonsoft.Json;

namespace SyreRo.Controller.DataController
{
    internal partial class SyncDataController

    {

        /// <summary>
        /// Creates or replaces the workbook named ranges that the validation-list formulas on the
        /// mapping sheet point to.
        /// </summary>
        private readonly ExcelNameManager _nameManager;
        /// <summary>
        /// The add-in's running Excel instance, shared by every controller because it is static.
        /// </summary>
        private static Excel.Application XlApplication => Globals.ThisAddIn.Application;
        /// <summary>
        /// Supplies the connections, cached export JSON, target tables with deletes,
        /// validation-list map and table-name list that the methods below read and write.
        /// </summary>
        private ManagedSheetEntry CurrentManagedSheet { get; }

        private Excel.Worksheet Sheet => CurrentManagedSheet.Sheet;
        private const string ActionValidationListName = "Action";
        /// <summary>
        /// The sync sheet has eight 1-based columns in the order FillHeaders writes them: Schema
        /// Name, Table Name, Comparison Key, Action, NrOfInserts, NrOfUpdates, NrOfDeletes, Status.
        /// NrOfUpdates (6) and Status (8) have no constant and are reached as widths counted from
        /// SyncNrOfNewColumnId.
        /// </summary>
        private const int TotalNrOfSyncColumns = 8;
        private const int SyncSchemaNameColumnId = 1;
        private const int SyncTableNameColumnId = 2;
        private const int SyncComparisonKeyColumnId = 3;
        private const int SyncActionColumnId = 4;
        private const int SyncNrOfNewColumnId = 5;
        private const int SyncNrOfDeletesColumnId = 7;

        /// <summary>
        /// The export sheet has five 1-based columns: Schema Name, Table Name, Action, NrOfRows,
        /// Status. Status (5) is reached as the second column of a range starting at
        /// ExportNrOfRowsColumnId.
        /// </summary>
        private const int TotalNrOfExportColumns = 5;
        private const int ExportSchemaNameColumnId = 1;
        private const int ExportTableNameColumnId = 2;
        private const int ExportActionColumnId = 3;
        private const int ExportNrOfRowsColumnId = 4;

        public SyncDataController(ManagedSheetEntry currentManagedSheet, ExcelNameManager nameManager)
        {
            CurrentManagedSheet = currentManagedSheet;
            _nameManager = nameManager;
        }

        /// <summary>
        /// Lists only the tables present on both source and target and rebuilds the validation
        /// lists and the mapping sheet from them. Errors raised while filling are shown in a
        /// message box and not rethrown. The two provider queries run before the try block, so
        /// their failures reach the caller directly.
        /// </summary>
        public void FillSheetSyncMapping(bool systemVersionedTablesOnly, string optionalSchemaName)
        {
            var sourceConnection = CurrentManagedSheet.SyncSourceConnection;
            var targetConnection = CurrentManagedSheet.SyncTargetConnection;
            var tableName = CurrentManagedSheet.TableName;

            // hasTableName is passed on as allowUpsertOnly. With a single named table, the Action
            // list offers only None and Upsert, and a keyed table defaults to Upsert.
            var hasTableName = !string.IsNullOrEmpty(tableName);
            // The table is named "schema.table", while the providers filter on the schema and the
            // table name apart.
            if (hasTableName)
                MdmProviderBase.SplitTable(tableName, out optionalSchemaName, out tableName);
            // The connections are compared by their string form. When they match, keyed tables
            // default to the Sync action (passed as isSyncRestore), provided no single table was
            // named.
            var sameConnectionSourceTarget = sourceConnection.ToString() == targetConnection.ToString();

            // Get source table indexes
            var sourceTableProvider = ProviderInstanceCreator.CreateSyncDataProvider(sourceConnection);
            // Source and target are queried with the same filters, so FillSheet can intersect the
            // two lists by schema and table.
            var sourceTableIndexInfo = sourceTableProvider.GetSyncTableIndexInfo(systemVersionedTablesOnly, tableName, optionalSchemaName);

            // Get target table indexes
            var targetTableProvider = ProviderInstanceCreator.CreateSyncDataProvider(targetConnection);
            var targetTableIndexInfo = targetTableProvider.GetSyncTableIndexInfo(systemVersionedTablesOnly, tableName, optionalSchemaName);

            // Stays null if the first SetApplicationState call throws, and that null is what the
            // finally block passes back.
            ManagedSheetEntry previousManagedSheet = null;
            try
            {
                // Disable screen updating, events and calculations while we're busy with our datatable magic
                previousManagedSheet = XlApplication.SetApplicationState(false, CurrentManagedSheet);

                // Fill validation list sheet
                FillValidationListSheet(hasTableName, targetTableIndexInfo, sourceTableIndexInfo);

                // Fill main mapping sheet;
                FillSheet(Sheet, hasTableName, sameConnectionSourceTarget, targetTableIndexInfo, sourceTableIndexInfo);

                // Runs after FillSheet has cleared the Locked flag on the table's columns.
                Sheet.Lock();

                // Reset after every write above, so the tracker starts from the freshly filled
                // sheet rather than from the fill itself.
                this.CurrentManagedSheet.ChangeTracker.Reset();

                // Select first data cell
                var cell = Sheet.GetRange(2, 1, 1, 1);
                cell.Select();
            }

                catch (Exception ex)
            {
                // Shows the message and the stack trace. The exception ends here, and the finally
                // block still restores the application state.
                MessageBox.Show("An error occurred:" + Environment.NewLine + ex.Message + Environment.NewLine + Environment.NewLine + ex.StackTrace, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Restore application state
                XlApplication.SetApplicationState(true, previousManagedSheet);
            }
        }

        /// <summary>
        /// Each selected row becomes a new managed sheet on the target connection, holding the
        /// delta rows computed from that table's cached export JSON. The method returns how many
        /// sheets were created. A row is skipped when its table was not written by the last
        /// FillSheet, is missing from the sheet info, or has no cached export.
        /// </summary>
        public int LoadSyncDetails(List<int> selectedRows)
        {
            int nrOfSheetsToExecute = 0;

            // Fetch schema table names from grid
            var schemaTableNames = new List<string>();
            // selectedRows holds 1-based worksheet row numbers, and schema and table are read from
            // columns 1 and 2 of each.
            foreach (int i in selectedRows)
            {
                var schemaName = Sheet.GetCellValue(i, SyncSchemaNameColumnId)?.ToString();
                var tableName = Sheet.GetCellValue(i, SyncTableNameColumnId)?.ToString();
                // Built with the same ParseSchemaTableName call that produced the
                // SyncSchemaTableNames entries, so the Contains check below compares like with
                // like.
                var key = MdmProviderBase.ParseSchemaTableName(schemaName, tableName);
                schemaTableNames.Add(key);
            }

            var targetConnection = CurrentManagedSheet.SyncTargetConnection;
            var schemaTableNameSources = CurrentManagedSheet.SyncSchemaTableNames;
            var syncTableInfo = GetSyncTableInfo(Sheet);

            foreach (string schemaTableName in schemaTableNames)
            {
                // Tables typed into the sheet after the last fill are not in SyncSchemaTableNames
                // and are ignored.
                if (!schemaTableNameSources.Contains(schemaTableName))
                    continue;
                if (!syncTableInfo.ContainsKey(schemaTableName))
                    continue;
                var tableInfo = syncTableInfo[schemaTableName];

                // Try to get the corresponding export, continue if there is none in the sheet
                var exportDict = CurrentManagedSheet.ExportTableData;
                if (!exportDict.ContainsKey(schemaTableName))
                    continue;

                // Create schema info
                ManagedSheetEntry managedSheet = new ManagedSheetEntry(targetConnection, tableInfo.SchemaTableName);
                // The new entry is registered before its sheet is filled.
                ManagedSheetManager.AddSettings(managedSheet);

                string databaseName = managedSheet.DatabaseName;

                // Convert data to datatable with columns with correct datatypes
                var dataTable = GetDeltaData(targetConnection, tableInfo.SchemaTableName, tableInfo.ComparisonKey, exportDict[tableInfo.SchemaTableName], tableInfo.UpsertOnly);

                // Get primary key information
                var tableDataProvider = ProviderInstanceCreator.CreateTableDataProvider(managedSheet.Connection, databaseName);
                // Primary keys come from the history-table query, which receives the new sheet's
                // IsAsOf flag.
                var primaryKeys = tableDataProvider.GetHistoryTablePrimaryKeys(managedSheet.TableName, managedSheet.IsAsOf);

                managedSheet.SchemaInfo = new SchemaInformation(managedSheet.Connection, managedSheet.DatabaseName);
                // The schema is loaded from the delta DataTable itself, so the sheet's column
                // types follow the columns the delta query returned.
                managedSheet.SchemaInfo.LoadSchemaFromDataTable(databaseName, managedSheet.TableName, dataTable, primaryKeys);

                // Fill managed sheets
                ReloadDataController
                    reloadDataController = new ReloadDataController(managedSheet, null, null, null);
                reloadDataController.FillSheet(dataTable, 1, 1, true, false);

                // Count nr of managed sheets
                nrOfSheetsToExecute++;
            }

            return nrOfSheetsToExecute;
        }

        /// <summary>
        /// Runs the chosen Action for every row: deletes first for the tables that need them, then
        /// imports. The counts and a status colour are written back into each row. The cached
        /// export data must already be on CurrentManagedSheet, and it is cleared at the end.
        /// </summary>
        public void Synchronize()
        {
            // Remove autofilter
            RemoveFilters(Sheet);

            // Check if there is is actually something to synchronize
            var targetConnection = CurrentManagedSheet.SyncTargetConnection;
            var syncTableInfo = GetSyncTableInfo(Sheet);
            // All returns true on an empty collection, so a sheet without rows also gets this
            // message.
            if (syncTableInfo.Values.All(x => x.IsActionNone))
            {
                MessageBox.Show("No sync action will take place." + Environment.NewLine + "Please modify column Action.", "Sync", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // Build dependency
            var foreignKeyTableReferenceMapping = GetForeignKeyTableReferenceMapping(targetConnection);
            // Inserts and updates follow this order. Deletes use the reverse of the same sort, so
            // the two passes touch related tables in opposite orders.
            var orderedKeys = GetForeignKeyDependencyOrderedTableNames(syncTableInfo.Keys.ToList(), foreignKeyTableReferenceMapping);

            // Get export data objects
            var exportDict = CurrentManagedSheet.ExportTableData;

            // Get target tables with deletes
            var targetTableWithDeletes = CurrentManagedSheet.TargetTablesWithDeletes;

            // Do deletes first
            List<string> orderedTargetTablesWithDeletes = targetTableWithDeletes.Intersect(syncTableInfo.Values
                .Where(x => x.UpsertOnly == false && !x.IsActionNone)
                .Select(x => x.SchemaTableName)).ToList();

            // Collects the delete result per table. The import pass later adds or merges into the
            // same entry, so it ends up as the table's combined result.
            var deleteResults = new Dictionary<string, MergeResult>();
            if (orderedTargetTablesWithDeletes.Count > 0)
            {
                // reverseOrder is true, so deletes run in the opposite direction to the import
                // pass.
                var orderedDeleteKeys =
                    GetForeignKeyDependencyOrderedTableNames(orderedTargetTablesWithDeletes, foreignKeyTableReferenceMapping, true);
                foreach (var schemaTable in orderedDeleteKeys)
                {
                    // A table without cached export JSON has nothing to compare against and gets
                    // no delete.
                    if (!exportDict.ContainsKey(schemaTable))
                        continue;

                    var tableInfo = syncTableInfo[schemaTable];

                    // Remove existing conditional formatting keyed to previous action
                    DeleteConditionalFormattingAction(tableInfo.RowId, true);

                    // Perform action
                    MergeResult mergeResult = DeleteData(targetConnection, tableInfo.SchemaTableName, tableInfo.ComparisonKey, exportDict[schemaTable]);

                    // Update state cell
                    var stateCell = Sheet.GetRange(tableInfo.RowId, SyncNrOfDeletesColumnId, 1, 1);
                    stateCell.Interior.Color = mergeResult.GetStatusColor();

                    // Add results
                    deleteResults.Add(schemaTable, mergeResult);
                }
            }

            // Do Inserts/Updates
            foreach (var schemaTable in orderedKeys)
            {
                var tableInfo = syncTableInfo[schemaTable];

                // Skip tables without comparison key
                if (string.IsNullOrEmpty(tableInfo.ComparisonKey))
                    continue;

                // Skip when no action needed
                if (tableInfo.IsActionNone)
                    continue;

                MergeResult mergeResult;
                // A failed delete is carried forward as the table's result, and no import is
                // attempted for it. The row then shows the delete error.
                if (deleteResults.ContainsKey(schemaTable) && !deleteResults[schemaTable].IsSuccessful)
                {
                    mergeResult = deleteResults[schemaTable];
                }
                else
                {
                    if (!exportDict.ContainsKey(schemaTable))
                        continue;

                    // allowUpsert option when an upsert only table is associated with an export file
                    var allowUpsert = deleteResults.ContainsKey(schemaTable) || tableInfo.UpsertOnly;

                    // Remove existing conditional formatting keyed to previous action
                    DeleteConditionalFormattingAction(tableInfo.RowId, true);

                    MergeResult importResult = ImportData(targetConnection, tableInfo.SchemaTableName,
                        tableInfo.ComparisonKey, exportDict[schemaTable], allowUpsert);

                    // If deletes ran, the import counts are merged into the delete result, so one
                    // MergeResult covers all three counts.
                    if (!deleteResults.ContainsKey(schemaTable))
                        deleteResults.Add(schemaTable, importResult);
                    else
                        deleteResults[schemaTable].CombineMergeResult(importResult);
                }

                // Add result to sheet
                mergeResult = deleteResults.ContainsKey(schemaTable) ? deleteResults[schemaTable] : new MergeResult();

                // Update state cell
                var stateCell = Sheet.GetRange(tableInfo.RowId, SyncNrOfNewColumnId, 1, 4);
                stateCell.Formula = mergeResult.ToSyncObjectArray();
                stateCell.Interior.Color = mergeResult.GetStatusColor();
            }

            // Clear cached export data
            CurrentManagedSheet.ExportTableData = null;
            CurrentManagedSheet.TargetTablesWithDeletes = null;
        }

        /// <summary>
        /// Writes each row's cached export JSON to a file in ExportFolder, unless its Action is
        /// None. The row count and status colour are shown in the row, and the cache is cleared
        /// afterwards.
        /// </summary>
        public void Export()
        {
            // Remove autofilter
            RemoveFilters(Sheet);

            var exportFolder = CurrentManagedSheet.ExportFolder;
            var exportTableInfo = GetExportTableInfo(Sheet);
            // All is also true for an empty sheet, which then shows this message.
            if (exportTableInfo.Values.All(x => x.IsActionNone))
            {
                MessageBox.Show("No export action will take place." + Environment.NewLine + "Please modify column Action.", "Export", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // Get export data objects
            var exportDict = CurrentManagedSheet.ExportTableData;

            var results = new Dictionary<string, MergeResult>();

            foreach (var schemaTable in exportTableInfo.Keys)
            {
                var tableInfo = exportTableInfo[schemaTable];

                // Skip when no action needed
                if (tableInfo.IsActionNone)
                    continue;

                // Rows with no cached JSON are skipped and keep their previous state cells.
                if (!exportDict.ContainsKey(schemaTable))
                    continue;

                // Remove existing conditional formatting keyed to previous action
                DeleteConditionalFormattingAction(tableInfo.RowId, false);

                // tableInfo.NrOfRows is only reported back as the row count. It does not limit
                // what is written.
                MergeResult exportResult = ExportDataToDisk(exportFolder, tableInfo.SchemaTableName,
                        exportDict[schemaTable], tableInfo.NrOfRows);

                // Add results
                results.Add(schemaTable, exportResult);

                // Update state cell
                var stateCell = Sheet.GetRange(tableInfo.RowId, ExportNrOfRowsColumnId, 1, TotalNrOfExportColumns - 3);
                stateCell.Formula = exportResult.ToExportObjectArray();
                stateCell.Interior.Color = exportResult.GetStatusColor();
            }

            // Clear cached export data
            CurrentManagedSheet.ExportTableData = null;
            CurrentManagedSheet.TargetTablesWithDeletes = null;
        }

        /// <summary>
        /// Lists target tables only, with no source to intersect. The fixed flags below give every
        /// keyed table the default Action None, and the Action list includes Sync.
        /// </summary>
        public void FillSheetImportFileMapping()
        {
            var targetConnection = CurrentManagedSheet.SyncTargetConnection;
            var tableName = CurrentManagedSheet.TableName;

            // Both flags false make FillSheet's decision fall through to "None" for every table.
            // allowUpsertOnly false also puts Sync into the Action list.
            var systemVersionedTablesOnly = false;
            var hasTableName = false;
            var sameConnectionSourceTarget = false;

            // The table is named "schema.table", while the provider filters on the schema and the
            // table name apart.
            MdmProviderBase.SplitTable(tableName, out var schemaName, out tableName);

            // Get target table indexes
            var targetTableProvider = ProviderInstanceCreator.CreateSyncDataProvider(targetConnection);
            // No source list is passed, so FillSheet and FillValidationListSheet use the target
            // tables as they are.
            var targetTableIndexInfo = targetTableProvider.GetSyncTableIndexInfo(systemVersionedTablesOnly, tableName, schemaName);

            ManagedSheetEntry previousManagedSheet = null;
            try
            {
                // Disable screen updating, events and calculations while we're busy with our datatable magic
                previousManagedSheet = XlApplication.SetApplicationState(false, CurrentManagedSheet);

                // Fill validation list sheet
                FillValidationListSheet(hasTableName, targetTableIndexInfo);

                // Fill main mapping sheet;
                FillSheet(Sheet, hasTableName, sameConnectionSourceTarget, targetTableIndexInfo);

                // Runs after FillSheet has cleared the Locked flag on the table's columns.
                Sheet.Lock();

                // Reset after every write above, so the tracker starts from the freshly filled
                // sheet.
                this.CurrentManagedSheet.ChangeTracker.Reset();

                // Select first data cell
                var cell = Sheet.GetRange(2, 1, 1, 1);
                cell.Select();
            }

            catch (Exception ex)
            {
                // Shows the message and the stack trace. The exception ends here, and the finally
                // block still restores the application state.
                MessageBox.Show("An error occurred:" + Environment.NewLine + ex.Message + Environment.NewLine + Environment.NewLine + ex.StackTrace, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Restore application state
                XlApplication.SetApplicationState(true, previousManagedSheet);
            }
        }

        /// <summary>
        /// Lists the exportable tables from the source connection and builds the export sheet, in
        /// which every row defaults to the Export action. Provider errors occur before the try
        /// block and reach the caller.
        /// </summary>
        public void FillExportSheetMapping(bool systemVersionedTablesOnly, string optionalSchemaName)
        {
            var exportConnection = CurrentManagedSheet.SyncSourceConnection;

            // Get export table info
            var exportTableProvider = ProviderInstanceCreator.CreateSyncDataProvider(exportConnection);
            var exportTableInfo = exportTableProvider.GetExportTableInfo(systemVersionedTablesOnly, optionalSchemaName);

            ManagedSheetEntry previousManagedSheet = null;
            try
            {
                // Disable screen updating, events and calculations while we're busy with our datatable magic
                previousManagedSheet = XlApplication.SetApplicationState(false, CurrentManagedSheet);

                // Fill validation list sheet
                FillValidationListExportSheet();

                // Fill main mapping sheet;
                FillExportSheet(Sheet, exportTableInfo);

                Sheet.Lock();

                // Reset change tracking
                this.CurrentManagedSheet.ChangeTracker.Reset();
                // Select first data cell
                var cell = Sheet.GetRange(2, 1, 1, 1);
                cell.Select();
            }

            catch (Exception ex)
            {
                // Shows the message and the stack trace. The exception ends here, and the finally
                // block still restores the application state.
                MessageBox.Show("An error occurred:" + Environment.NewLine + ex.Message + Environment.NewLine + Environment.NewLine + ex.StackTrace, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Restore application state
                XlApplication.SetApplicationState(true, previousManagedSheet);
            }
        }

        /// <summary>
        /// Serializes the table's rows, optionally filtered by a parameterised where clause, as
        /// compact JSON with Json.NET. The method returns null when the provider returns no
        /// DataTable.
        /// </summary>
        public string ExportData(MdmConnection connection, string tableName, string whereClause = null, IDictionary<string, object> whereClauseParameters = null)
        {
            var tableDataProvider = ProviderInstanceCreator.CreateTableDataProvider(connection, connection.Database);

            var selectClause = tableDataProvider.GetTableSelectClause(tableName, false, true, false);
            var data = tableDataProvider.GetDataFromTable(tableName, false, selectClause, whereClause, whereClauseParameters, false, false);

            return data == null ? null : JsonConvert.SerializeObject(data);
        }

        /// <summary>
        /// Reads the rows sorted by the columns' ExportOrderBy extended properties and serializes
        /// them as indented JSON. nrOfRows is the DataTable row count, or -1 when the provider
        /// returned null, which lets a caller tell "no table" apart from an empty table (0).
        /// </summary>
        public string ExportData(MdmConnection connection, string tableName, out int nrOfRows)
        {
            var tableDataProvider = ProviderInstanceCreator.CreateTableDataProvider(connection, connection.Database);
            var extendedPropertyProvider = ProviderInstanceCreator.CreateExtendedPropertyProvider(connection, connection.Database);

            var selectClause = tableDataProvider.GetTableSelectClause(tableName, false, false, true);

            // Get sort criteria
            var extendedProperties = extendedPropertyProvider.GetExtendedColumnPropertiesFor(tableName, InternalExtendedProperties.ExportOrderBy.Name);
            var orderByClause = ExtendedPropertyExtensions.GetTableOrderByClause(extendedProperties);

            // Get data in order
            var data = tableDataProvider.GetDataFromTable(tableName, false, selectClause, null, null, false, false, orderByClause);

            if (data == null)
            {
                nrOfRows = -1;
                return null;
            }

            nrOfRows = data.Rows.Count;
            return JsonConvert.SerializeObject(data, Formatting.Indented);
        }

        /// <summary>
        /// The rows come from the import file alone. targetConnection and tableName play no part in
        /// the result.
        /// </summary>
        public string ExportData(ImportFileInfo importSourceFileInfo, MdmConnection targetConnection, string tableName)
        {
            var data = importSourceFileInfo.GetDataTable();
            return data == null ? null : JsonConvert.SerializeObject(data);
        }

        /// <summary>
        /// Resolves the unique-key columns of the named index, reads the table's column info,
        /// builds the import statement and runs it with the JSON as input. Any exception becomes a
        /// MergeResult that only carries ErrorMessage, so callers check the result instead of
        /// catching.
        /// </summary>
        public MergeResult ImportData(MdmConnection connection, string tableName, string uniqueKeyIndexName, string json, bool upsertOnly)
        {
            try
            {
                var syncDataProvider = ProviderInstanceCreator.CreateSyncDataProvider(connection, true);
                var uniqueKeyColumnNames = syncDataProvider.GetUniqueKeyColumnNames(uniqueKeyIndexName);
                var columnInfo = syncDataProvider.GetSyncColumnInfo(tableName);
                var importStatement = syncDataProvider.BuildImportStatement(tableName, columnInfo, uniqueKeyColumnNames, upsertOnly);
                return syncDataProvider.ExecuteImportTableQuery(importStatement, json);
            }
            catch (Exception e)
            {
                return new MergeResult { ErrorMessage = e.Message };
            }
        }

        /// <summary>
        /// Writes the JSON to "&lt;tableName&gt;.json" in the export folder as UTF-8 without a
        /// byte-order mark, replacing any existing file. For example, "Orders" with 120 rows gives
        /// Orders.json and a result with NrOfNew = 120. Errors, such as a missing folder, are
        /// returned in ErrorMessage.
        /// </summary>
        public MergeResult ExportDataToDisk(DirectoryInfo exportFolder, string tableName, string json, int nrOfRows)
        {
            try
            {
                string fileName = tableName + ".json";
                string fullPath = Path.Combine(exportFolder.FullName, fileName);
                File.WriteAllText(fullPath, json, new UTF8Encoding(false));

                return new MergeResult { NrOfNew = nrOfRows };
            }
            catch (Exception e)
            {
                return new MergeResult { ErrorMessage = e.Message };
            }
        }

        /// <summary>
        /// Follows the same steps as ImportData but builds the delete statement, which takes no
        /// upsert flag. Failures are returned as a MergeResult with ErrorMessage.
        /// </summary>
        public MergeResult DeleteData(MdmConnection connection, string tableName, string uniqueKeyIndexName, string json)
        {
            try
            {
                var syncDataProvider = ProviderInstanceCreator.CreateSyncDataProvider(connection, true);
                var uniqueKeyColumnNames = syncDataProvider.GetUniqueKeyColumnNames(uniqueKeyIndexName);
                var columnInfo = syncDataProvider.GetSyncColumnInfo(tableName);
                var deleteStatement = syncDataProvider.BuildDeleteStatement(tableName, columnInfo, uniqueKeyColumnNames);
                return syncDataProvider.ExecuteDeleteTableQuery(deleteStatement, json);
            }
            catch (Exception e)
            {
                return new MergeResult { ErrorMessage = e.Message };
            }
        }

        /// <summary>
        /// Builds a row-count statement from the same key and column info and runs it through
        /// ExecuteImportTableQuery, so the counts come back in a MergeResult. Exceptions become
        /// ErrorMessage.
        /// </summary>
        public MergeResult GetRowCountData(MdmConnection connection, string tableName, string uniqueKeyIndexName, string json, bool upsertOnly)
        {
            try
            {
                var syncDataProvider = ProviderInstanceCreator.CreateSyncDataProvider(connection, true);
                var uniqueKeyColumnNames = syncDataProvider.GetUniqueKeyColumnNames(uniqueKeyIndexName);
                var columnInfo = syncDataProvider.GetSyncColumnInfo(tableName);
                var rowCountStatement = syncDataProvider.BuildRowCountStatement(tableName, columnInfo, uniqueKeyColumnNames, upsertOnly);
                return syncDataProvider.ExecuteImportTableQuery(rowCountStatement, json);
            }
            catch (Exception e)
            {
                return new MergeResult { ErrorMessage = e.Message };
            }
        }

        /// <summary>
        /// Returns the rows the delta statement yields for the JSON, as a typed DataTable. Unlike
        /// the other statement helpers, its exceptions are thrown on to the caller, which is
        /// LoadSyncDetails.
        /// </summary>
        public DataTable GetDeltaData(MdmConnection connection, string tableName, string uniqueKeyIndexName, string json, bool upsertOnly)
        {
            try
            {
                var syncDataProvider = ProviderInstanceCreator.CreateSyncDataProvider(connection, true);
                var uniqueKeyColumnNames = syncDataProvider.GetUniqueKeyColumnNames(uniqueKeyIndexName);
                var columnInfo = syncDataProvider.GetSyncColumnInfo(tableName);
                var deltaStatement = syncDataProvider.BuildDeltaStatement(tableName, columnInfo, uniqueKeyColumnNames, upsertOnly);
                return syncDataProvider.ExecuteDeltaTableQuery(deltaStatement, json);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Returns the target database's foreign-key references as key/value pairs of table names.
        /// The ordering method below groups them by key.
        /// </summary>
        private List<KeyValuePair<string, string>> GetForeignKeyTableReferenceMapping(MdmConnection targetConnection)
        {
            var syncDataProvider = ProviderInstanceCreator.CreateSyncDataProvider(targetConnection);
            return syncDataProvider.GetForeignKeyTableReferenceMapping();
        }

        /// <summary>
        /// Groups the pairs into key → list of values, and TSort orders the keys along those lists.
        /// Only the requested tables are kept, in that order and reversed if asked. Requested
        /// tables absent from the sort are appended as given. For example, requested [A, B, C] with
        /// sort [B, X, A] gives [B, A, C], and reversed gives [A, B, C]. Unsorted tables always
        /// come last.
        /// </summary>
        private List<string> GetForeignKeyDependencyOrderedTableNames(List<string> schemaTables,
            List<KeyValuePair<string, string>> fkTableReferenceMapping, bool reverseOrder = false)
        {
            // Translate to dictionary
            Dictionary<string, List<string>> dependencyHierarchy = fkTableReferenceMapping
                .GroupBy(x => x.Key)
                .ToDictionary(x => x.Key, y => y.Select(x => x.Value).ToList());

            // The ContainsKey fallback gives an empty dependency list for any table that is not
            // itself a key.
            var sortedList = dependencyHierarchy.Keys.TSort(x => dependencyHierarchy.ContainsKey(x) ? dependencyHierarchy[x] : new List<string>());

            List<string> sortedSchemaTables;
            if (reverseOrder)
                sortedSchemaTables = sortedList.Intersect(schemaTables).Reverse().ToList();
            else
                sortedSchemaTables = sortedList.Intersect(schemaTables).ToList();

            // Append tables without foreign key dependencies
            var otherTables = schemaTables.Except(sortedList);

            return sortedSchemaTables.Concat(otherTables).ToList();
        }

        private void FillHeaders(Excel.Worksheet sheet)
        {
            var headerRow = new List<string>() { "Schema Name", "Table Name", "Comparison Key", ActionValidationListName,
                    "NrOfInserts", "NrOfUpdates", "NrOfDeletes", "Status" };
            // Row 1, eight columns, written in one call from a single-row array.
            var headerCells = sheet.GetRange(1, 1, 1, TotalNrOfSyncColumns);
            headerCells.Formula = headerRow.ToColumnArray();
            // Text format keeps header names such as "NrOfInserts" from being read as values.
            headerCells.NumberFormat = ExcelNumberFormats.Text;
        }

        /// <summary>
        /// Writes one row per table with schema, table, chosen comparison key and default Action,
        /// and turns the block into a list object. allowUpsertOnly and isSyncRestore pick the
        /// default action. With a source list, only tables in both lists are kept.
        /// </summary>
        private void FillSheet(Excel.Worksheet sheet, bool allowUpsertOnly, bool isSyncRestore, List<SyncTableIndexInfo> targetTableIndexInfo, List<SyncTableIndexInfo> sourceTableIndexInfo = null)
        {
            var schemaTableNames = new List<string>();

            FillHeaders(sheet);

            // Merge sourceTableIndexInfo  with targetTableIndexInfo
            var sourceSchemaTables = sourceTableIndexInfo?.Select(x =>
                new { x.SchemaName, x.TableName, HasComparisonKey = !string.IsNullOrEmpty(x.IndexName) }).Distinct();
            var targetSchemaTables = targetTableIndexInfo.Select(x =>
                new { x.SchemaName, x.TableName, HasComparisonKey = !string.IsNullOrEmpty(x.IndexName) }).Distinct();
            // The intersection compares schema, table and whether an index exists, so a table with
            // a key on one side only is not listed.
            var schemaTables = sourceTableIndexInfo != null ? sourceSchemaTables.Intersect(targetSchemaTables).ToList() : targetSchemaTables.ToList();

            var schemaTable = new object[schemaTables.Count, 4];
            int rowId = 0;
            // Keyed tables come first, then tables are sorted by schema and table. rowId counts
            // from 0 and maps to sheet row rowId + 2.
            foreach (var entry in schemaTables.OrderByDescending(x => x.HasComparisonKey).ThenBy(x => x.SchemaName).ThenBy(x => x.TableName))
            {
                var tables = targetTableIndexInfo.Where(x => x.SchemaName == entry.SchemaName && x.TableName == entry.TableName).ToList();
                var indexNames = tables.Select(x => x.IndexName).ToList();
                // Prefers an index whose name starts with "PK" in any case. Otherwise the first
                // index is used, which may be null when the table has none.
                var pkIndexName = indexNames.FirstOrDefault(x => x != null && x.ToUpper().StartsWith("PK"));
                var indexName = !string.IsNullOrEmpty(pkIndexName) ? pkIndexName : indexNames.First();

                schemaTable[rowId, 0] = entry.SchemaName;
                schemaTable[rowId, 1] = entry.TableName;
                schemaTable[rowId, 2] = indexName;
                // For example, index "PK_Orders" with allowUpsertOnly false and isSyncRestore true
                // gives "Sync". A null or empty index always gives "None", whatever the flags are.
                schemaTable[rowId, 3] = string.IsNullOrEmpty(indexName)
                    ? "None"
                    : allowUpsertOnly
                        ? "Upsert"
                        : isSyncRestore
                            ? "Sync"
                            : "None";

                // Add dropdown for each value
                var schemaTableName = MdmProviderBase.ParseSchemaTableName(entry.SchemaName, entry.TableName);
                // Adds a per-row Comparison Key dropdown when FillValidationListSheet created a
                // list for this table.
                if (CurrentManagedSheet.ValidationLists.ContainsKey(schemaTableName))
                {
                    var formula1 = "=" + CurrentManagedSheet.ValidationLists[schemaTableName];
                    // +2 skips the header row, because rowId starts at 0.
                    GenerateDropdown(sheet, SyncComparisonKeyColumnId, formula1, rowId + 2  );
                }

                // Add to return in-variable
                schemaTableNames.Add(schemaTableName);

                rowId++;
            }

            // Add schema, table array to sheet
            var schemaTableCells = sheet.GetRange(2, 1, schemaTables.Count, 4);
            schemaTableCells.Formula = schemaTable;

            // Turn into table
            var tableRange = sheet.GetRange(1, 1, schemaTables.Count + 1, TotalNrOfSyncColumns);
            // Conditional formatting is only added when the list object is created. On later fills
            // the existing object is kept, and only comments and formats on the range are cleared.
            if (sheet.ListObjects.Count == 0)
            {
                var table = sheet.ListObjects.Add(Excel.XlListObjectSourceType.xlSrcRange, tableRange, Type.Missing, Excel.XlYesNoGuess.xlYes, Type.Missing);

                //Fix headers as text
                var headerLine = sheet.GetRange(1, 1, 1, TotalNrOfSyncColumns);
                headerLine.NumberFormat = ExcelNumberFormats.Text;

                // Add conditional formatting for newInserts col with zero
                var emptyNrSync = sheet.GetRange(2, SyncNrOfNewColumnId, schemaTables.Count, 3);
                AddConditionalFormatting0AsBlank(emptyNrSync);

                // Add conditional formatting to new column based on value in Action column
                for (int i = 0; i < schemaTables.Count; i++)
                {
                    // Upsert Inserts and Updates
                    var actionRangeUpsert = sheet.GetRange(i + 2, SyncNrOfNewColumnId, 1, 2);
                    var actionFormulaUpsert = GetConditionalFormattingActionFormula(i + 2, SyncActionColumnId, "Upsert");
                    var rangeFilterUpsert = actionRangeUpsert.FormatConditions.Add(Excel.XlFormatConditionType.xlExpression, Excel.XlFormatConditionOperator.xlEqual,
                        actionFormulaUpsert);
                    rangeFilterUpsert.Interior.Color = ExcelColors.ColorSyncWarningOle;

                    // Sync Deletes
                    var actionRangeSync = sheet.GetRange(i + 2, SyncNrOfNewColumnId, 1, 3);
                    var actionFormulaSync = GetConditionalFormattingActionFormula(i + 2, SyncActionColumnId, "Sync");
                    var rangeFilterSync = actionRangeSync.FormatConditions.Add(Excel.XlFormatConditionType.xlExpression, Excel.XlFormatConditionOperator.xlEqual,
                        actionFormulaSync);
                    rangeFilterSync.Interior.Color = ExcelColors.ColorSyncWarningOle;
                }
            }
            else
            {
                // Clear comments and conditional formatting rules, because we've updated the values
                tableRange.ClearComments();
                tableRange.ClearFormats();
            }


            // Clears Locked on every column the table spans, before Sheet.Lock is called by the
            // fill methods.
            tableRange.EntireColumn.Locked = false;

            // Fix table width
            FormatViewForColumns(schemaTables.Count, TotalNrOfSyncColumns);

            // Autofit rows, columns
            sheet.Rows.EntireRow.AutoFit();

            // Applies the Action dropdown from row 2 down through the used rows.
            if (CurrentManagedSheet.ValidationLists.ContainsKey(ActionValidationListName))
            {
                var formula1 = "=" + CurrentManagedSheet.ValidationLists[ActionValidationListName];
                GenerateDropdown(sheet, SyncActionColumnId, formula1);
            }

            // LoadSyncDetails accepts only the tables listed here.
            CurrentManagedSheet.SyncSchemaTableNames = schemaTableNames;
        }

        private void FillExportHeaders(Excel.Worksheet sheet)
        {
            var headerRow = new List<string>() { "Schema Name", "Table Name", ActionValidationListName,
                    "NrOfRows", "Status" };
            var headerCells = sheet.GetRange(1, 1, 1, TotalNrOfExportColumns);
            headerCells.Formula = headerRow.ToColumnArray();
            headerCells.NumberFormat = ExcelNumberFormats.Text;
        }

        /// <summary>
        /// Writes the schema and table of each export table with the default Action "Export" into
        /// three columns, and turns the block into a list object. On first creation it adds the
        /// zero-as-blank and Export highlight rules on NrOfRows.
        /// </summary>
        private void FillExportSheet(Excel.Worksheet sheet, List<ExportTableInfo> exportTableInfo)
        {
            var schemaTableNames = new List<string>();
            FillExportHeaders(sheet);

            // TotalNrOfExportColumns - 2 = 3 columns: Schema Name, Table Name, Action. NrOfRows
            // and Status stay empty.
            var schemaTable = new object[exportTableInfo.Count, TotalNrOfExportColumns - 2];
            int rowId = 0;

            foreach (var entry in exportTableInfo
                .OrderBy(x => x.SchemaName).ThenBy(x => x.TableName))
            {
                schemaTable[rowId, 0] = entry.SchemaName;
                schemaTable[rowId, 1] = entry.TableName;
                schemaTable[rowId, 2] = "Export";

                var schemaTableName = MdmProviderBase.ParseSchemaTableName(entry.SchemaName, entry.TableName);
                schemaTableNames.Add(schemaTableName);

                rowId++;
            }

            // Add schema, table array to sheet
            var schemaTableCells = sheet.GetRange(2, 1, exportTableInfo.Count, TotalNrOfExportColumns - 2);
            schemaTableCells.Formula = schemaTable;

            // Turn into table
            var tableRange = sheet.GetRange(1, 1, exportTableInfo.Count + 1, TotalNrOfExportColumns);
            if (sheet.ListObjects.Count == 0)
            {
                var table = sheet.ListObjects.Add(Excel.XlListObjectSourceType.xlSrcRange, tableRange, Type.Missing, Excel.XlYesNoGuess.xlYes, Type.Missing);

                //Fix headers as text
                var headerLine = sheet.GetRange(1, 1, 1, TotalNrOfExportColumns);
                headerLine.NumberFormat = ExcelNumberFormats.Text;

                // Add conditional formatting to new column based on value in Action column
                var emptyNrOfRows = sheet.GetRange(2, ExportNrOfRowsColumnId, exportTableInfo.Count, 1);
                AddConditionalFormatting0AsBlank(emptyNrOfRows);

                for (int i = 0; i < exportTableInfo.Count; i++)
                {
                    // Export rows
                    var actionRangeSync = sheet.GetRange(i + 2, ExportNrOfRowsColumnId, 1, 1);
                    // For row 2 this is =$C$2="Export", because the export Action is column C.
                    var actionFormulaSync = GetConditionalFormattingActionFormula(i + 2, ExportActionColumnId, "Export");
                    var rangeFilterSync = actionRangeSync.FormatConditions.Add(Excel.XlFormatConditionType.xlExpression, Excel.XlFormatConditionOperator.xlEqual,
                        actionFormulaSync);
                    rangeFilterSync.Interior.Color = ExcelColors.ColorSyncWarningOle;
                }
            }
            else
            {
                // Clear comments and conditional formatting rules, because we've updated the values
                tableRange.ClearComments();
                tableRange.ClearFormats();
            }


            tableRange.EntireColumn.Locked = false;

            // Fix table width
            FormatViewForColumns(exportTableInfo.Count, TotalNrOfExportColumns);

            // Autofit rows, columns
            sheet.Rows.EntireRow.AutoFit();

            // Found only when FillValidationListExportSheet ran first and added the Action list.
            if (CurrentManagedSheet.ValidationLists.ContainsKey(ActionValidationListName))
            {
                var formula1 = "=" + CurrentManagedSheet.ValidationLists[ActionValidationListName];
                GenerateDropdown(sheet, ExportActionColumnId, formula1);
            }

            // Stored under the same property that the sync sheet uses.
            CurrentManagedSheet.SyncSchemaTableNames = schemaTableNames;
        }

        /// <summary>
        /// Autofits each column from the data rows (starting at row 2), so header width does not
        /// decide the width. A row count of 0 is raised to 1 so the range stays valid.
        /// </summary>
        private void FormatViewForColumns(int totalNrOfRows, int totalNrOfColumns)
        {
            // Fix table width
            totalNrOfRows = totalNrOfRows == 0 ? 1 : totalNrOfRows;
            for (int i = 0; i < totalNrOfColumns; i++)
            {
                var rng = Sheet.GetRange(2, i + 1, totalNrOfRows, 1);
                AutoFitColumn(rng);
            }
        }

        /// <summary>
        /// Autofits the whole column and caps it at maximumWidth, 50 by default, so long index
        /// names do not widen the sheet without limit.
        /// </summary>
        private static void AutoFitColumn(Excel.Range rng, int maximumWidth = 50)
        {
            rng.EntireColumn.AutoFit();
            if (rng.EntireColumn.ColumnWidth > maximumWidth)
            {
                rng.EntireColumn.ColumnWidth = maximumWidth;
            }
        }

        /// <summary>
        /// Without rowNumber, the list covers UsedRange.Rows.Count rows starting at row 2. With
        /// rowNumber, it covers that single row. For example, a used range of 11 rows gives rows 2
        /// to 12.
        /// </summary>
        private void GenerateDropdown(Excel.Worksheet sheet, int columnId, string formula1, int? rowNumber = null)
        {
            var nrRows = rowNumber == null ? sheet.UsedRange.Rows.Count : 1;
            var row = rowNumber ?? 2;
            var actionColumn = sheet.GetRange(row, columnId, nrRows, 1);
            // Existing validation is removed first, so Add starts from a clean range.
            actionColumn.Validation.Delete();
            actionColumn.Validation.Add(Excel.XlDVType.xlValidateList, Excel.XlDVAlertStyle.xlValidAlertStop,
                Excel.XlFormatConditionOperator.xlEqual,
                formula1);
            actionColumn.Validation.IgnoreBlank = false;
            actionColumn.Validation.InCellDropdown = true;
        }

        /// <summary>
        /// Adds a cell-value rule equal to 0 whose number format is ExcelNumberFormats.Null,
        /// applied to the counts cells.
        /// </summary>
        private void AddConditionalFormatting0AsBlank(Excel.Range range)
        {
            var formatCondition = range.FormatConditions.Add(Excel.XlFormatConditionType.xlCellValue,
                Excel.XlFormatConditionOperator.xlEqual, 0);
            formatCondition.NumberFormat = ExcelNumberFormats.Null;
        }

        /// <summary>
        /// Shows every filtered-out row. ShowAllData is called only when an AutoFilter exists and
        /// has a filter applied. When no AutoFilter exists, A1 is selected instead.
        /// </summary>
        private void RemoveFilters(Excel.Worksheet sheet)
        {
            // Remove autofilter
            if (sheet.AutoFilter == null)
            {
                var cell = sheet.GetRange(1, 1, 1, 1);
                cell.Select();
            }

            if (sheet.AutoFilter != null && sheet.AutoFilter.FilterMode)
                sheet.ShowAllData();
        }


        /// <summary>
        /// Maps the 1-based column to a letter by adding it to 'A' (65). Column 4 with row 5 and
        /// "Upsert" gives =$D$5="Upsert". This works only for columns 1 to 26.
        /// </summary>
        private string GetConditionalFormattingActionFormula(int rowId, int actionColumnId, string action)
        {
            var syncActionColumn = (char)(65 + (actionColumnId - 1));
            return $"=${syncActionColumn}${rowId}=\"{action}\"";
        }

        /// <summary>
        /// Finds the highlight rules by regenerating their formula text and comparing it with
        /// Formula1. It only matches rules created by GetConditionalFormattingActionFormula for the
        /// same row.
        /// </summary>
        private void DeleteConditionalFormattingAction(int rowId, bool isSync = true)
        {
            // Remove existing conditional formatting keyed to previous action
            if (isSync)
            {
                var rangeUpsert = Sheet.GetRange(rowId, SyncNrOfNewColumnId, 1, 2);
                foreach (Excel.FormatCondition formatCondition in rangeUpsert.FormatConditions)
                {
                    if (formatCondition.Formula1 == GetConditionalFormattingActionFormula(rowId, SyncActionColumnId, "Upsert"))
                        formatCondition.Delete();
                }

                var rangeSync = Sheet.GetRange(rowId, SyncNrOfNewColumnId, 1, 3);
                foreach (Excel.FormatCondition formatCondition in rangeSync.FormatConditions)
                {

                    if (formatCondition.Formula1 == GetConditionalFormattingActionFormula(rowId, SyncActionColumnId, "Sync"))
                        formatCondition.Delete();
                }
            }
            else
            {
                var rangeSync = Sheet.GetRange(rowId, ExportNrOfRowsColumnId, 1, 1);
                foreach (Excel.FormatCondition formatCondition in rangeSync.FormatConditions)
                {

                    if (formatCondition.Formula1 == GetConditionalFormattingActionFormula(rowId, ExportActionColumnId, "Export"))
                        formatCondition.Delete();
                }
            }
        }

        /// <summary>
        /// Writes one column per table on the validation-list sheet: the schema.table name in row 1
        /// and its index names below. Each list gets a named range, and an Action list goes in the
        /// next free column. The name → named-range map is stored in ValidationLists for
        /// FillSheet's dropdowns. With a source list, only tables in both lists are included.
        /// </summary>
        public void FillValidationListSheet(bool allowUpsertOnly, List<SyncTableIndexInfo> targetTableIndexInfo, List<SyncTableIndexInfo> sourceTableIndexInfo = null)
        {

            // Init named range sheet and map of columns
            var map = new Dictionary<string, string>();
            var nameValidationListSheet = CurrentManagedSheet.NameValidationListSheet;
            var worksheet = XlApplication.GetSheet(nameValidationListSheet);
            // Merge target and source table index info
            var sourceSchemaTables = sourceTableIndexInfo?.Select(x =>
                new { x.SchemaName, x.TableName }).Distinct();
            var targetSchemaTables = targetTableIndexInfo.Select(x =>
                new { x.SchemaName, x.TableName }).Distinct();
            // Unlike FillSheet, this intersection ignores whether an index exists, so a table
            // keyed on one side still gets a list.
            var schemaTables = sourceTableIndexInfo != null ? sourceSchemaTables.Intersect(targetSchemaTables).ToList() : targetSchemaTables.ToList();

            int column = 1;
            foreach (var schemaTable in schemaTables.OrderBy(x => x.SchemaName).ThenBy(x => x.TableName))
            {
                var indexNames = targetTableIndexInfo.Where(x => x.SchemaName == schemaTable.SchemaName && x.TableName == schemaTable.TableName).Select(x => x.IndexName).ToArray();
                // The named range is built from the list sheet, schema and table names with
                // RemoveSpecialCharacters applied, joined by underscores.
                var nameRange = $"{nameValidationListSheet.RemoveSpecialCharacters()}_{schemaTable.SchemaName.RemoveSpecialCharacters()}_{schemaTable.TableName.RemoveSpecialCharacters()}";
                var schemaTableName = MdmProviderBase.ParseSchemaTableName(schemaTable.SchemaName, schemaTable.TableName);
                // Two tables whose names reduce to the same named range share the first table's
                // column. The second one is only mapped to it below.
                if (!map.ContainsValue(nameRange))
                {
                    // Add topic
                    var topicRange = worksheet.GetRange(1, column, 1, 1);
                    topicRange.Value2 = schemaTableName;

                    // Add list
                    var indexNameRange = indexNames.ToObjectArray(false);
                    var range = worksheet.GetRange(2, column, indexNameRange.GetLength(0), 1);
                    range.Value2 = indexNameRange;
                    // A single entry is left unsorted.
                    if (indexNameRange.GetLength(0) > 1)
                        range.Sort(range, Excel.XlSortOrder.xlAscending, Type.Missing, Type.Missing,
                            Excel.XlSortOrder.xlAscending, Type.Missing, Excel.XlSortOrder.xlAscending,
                            Excel.XlYesNoGuess.xlNo, Type.Missing, Type.Missing, Excel.XlSortOrientation.xlSortRows,
                            Excel.XlSortMethod.xlPinYin, Excel.XlSortDataOption.xlSortNormal, Excel.XlSortDataOption.xlSortNormal, Excel.XlSortDataOption.xlSortNormal);

                    // Try to remove existing name
                    var formula = $"={nameValidationListSheet}!{range.Address[Type.Missing, Type.Missing, Excel.XlReferenceStyle.xlA1, Type.Missing, Type.Missing]}";
                    _nameManager.AddOrReplaceNamedRange(nameRange, formula, nameValidationListSheet);

                    // Increment column
                    column++;
                }
                if (!map.ContainsKey(schemaTableName))
                    map.Add(schemaTableName, nameRange);
            }

            // allowUpsertOnly limits the list to None and Upsert. Otherwise it is None, Sync and
            // Upsert.
            var actions = allowUpsertOnly ? new List<string> { "None", "Upsert" }.ToObjectArray(false) : new List<string> { "None", "Sync", "Upsert" }.ToObjectArray(false);
            var actionNameRange = $"{nameValidationListSheet.RemoveSpecialCharacters()}_{ActionValidationListName}";
            {
                // Add topic
                var topicRange = worksheet.GetRange(1, column, 1, 1);
                topicRange.Value2 = ActionValidationListName;

                // Add list
                var range = worksheet.GetRange(2, column, actions.GetLength(0), 1);
                range.Value2 = actions;
                var formula = $"={nameValidationListSheet}!{range.Address[Type.Missing, Type.Missing, Excel.XlReferenceStyle.xlA1, Type.Missing, Type.Missing]}";

                // Create named range
                _nameManager.AddOrReplaceNamedRange(actionNameRange, formula, nameValidationListSheet);
                map.Add(ActionValidationListName, actionNameRange);
            }

            // Replaces the whole map, so lists from an earlier fill are no longer reachable
            // through ValidationLists.
            CurrentManagedSheet.ValidationLists = map;
        }

        /// <summary>
        /// Writes only the export Action list (None, Export) into column 1 of the validation-list
        /// sheet and stores its named range as the only ValidationLists entry.
        /// </summary>
        public void FillValidationListExportSheet()
        {

            // Init named range sheet and map of columns
            var map = new Dictionary<string, string>();
            var nameValidationListSheet = CurrentManagedSheet.NameValidationListSheet;
            var worksheet = XlApplication.GetSheet(nameValidationListSheet);

            var column = 1;
            var actions = new List<string> { "None", "Export" }.ToObjectArray(false);
            {
                var actionNameRange = $"{nameValidationListSheet.RemoveSpecialCharacters()}_{ActionValidationListName}";

                // Add topic
                var topicRange = worksheet.GetRange(1, column, 1, 1);
                topicRange.Value2 = ActionValidationListName;

                // Add list
                var range = worksheet.GetRange(2, column, actions.GetLength(0), 1);
                range.Value2 = actions;
                var formula = $"={nameValidationListSheet}!{range.Address[Type.Missing, Type.Missing, Excel.XlReferenceStyle.xlA1, Type.Missing, Type.Missing]}";

                // Create named range
                _nameManager.AddOrReplaceNamedRange(actionNameRange, formula, nameValidationListSheet);
                map.Add(ActionValidationListName, actionNameRange);
            }

            CurrentManagedSheet.ValidationLists = map;
        }
    }
}
