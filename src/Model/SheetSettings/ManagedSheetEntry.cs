/*
 * Links a managed Excel worksheet, plus a companion sheet for foreign-key validation lists, to a
 * database table, a sync or import target, or an export source. The constructor chosen fixes the
 * kind of sheet, picks unique sheet names and builds the sheets. Callers then fill SchemaInfo and
 * ValidationLists. Internal keys are read back from a hidden key column to find deleted rows. The
 * same keys become parameterized WHERE clauses for the selected rows. They also yield restore
 * filters for history sheets. Dropdown validation is added to foreign-key columns, and
 * multi-column foreign keys get lists narrowed by the other cells in the row.
 */
using SyreRo.Controller;
using SyreRo.DataAccess;
using SyreRo.Model.SyncData;
using Microsoft.Office.Interop.Excel;
using Excel = Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using DataTable = System.Data.DataTable;
using System.Text;
using System.IO;

namespace SyreRo.Model.SheetSettings
{
    public class ManagedSheetEntry : IDisposable
    {
        #region Fields
        /// <summary>
        /// Prefix put in front of the validation-list sheet name by both SetSheetNames overloads.
        /// </summary>
        private static string PrefixValidationListSheet { get { return "MDM_FK_"; } }

        /// <summary>
        /// Each read returns a new SheetController, so no state is kept between calls through this
        /// property.
        /// </summary>
        private static SheetController SheetController { get { return new SheetController(); } }

        /// <summary>
        /// Every Excel call in this class goes through the host application of the running add-in.
        /// </summary>
        private static Excel.Application XlApplication { get { return Globals.ThisAddIn.Application; } }
        #endregion

        public string Name { get { return NameInputSheet; } }

        public Excel.Worksheet Sheet { get; set; }

        public SchemaInformation SchemaInfo { get; set; }

        public Dictionary<string, string> ValidationLists { get; set; }

        public ChangeTracker ChangeTracker { get; set; }

        public bool IsDummy { get; set; }

        public string NameInputSheet { get; set; }

        public string NameValidationListSheet { get; set; }

        public MdmConnection Connection { get; set; }

        public string DatabaseName { get; set; }

        public string TableName { get; set; }

        public string TableDisplayName { get; set; }

        public string ObjectType { get; set; }

        public string WhereClause { get; set; }

        public IDictionary<string, object> WhereClauseParameters { get; set; }
        public bool IsTop1000 { get; set; }

        public bool ShowHistory { get; set; }

        /// <summary>
        /// True only when a WhereClause is set and starts with the temporal FOR SYSTEM_TIME AS OF
        /// clause; SetSheetNames then adds the "_AsOf" suffix unless ShowHistory wins.
        /// </summary>
        public bool IsAsOf { get { return !string.IsNullOrEmpty(WhereClause) && WhereClause.StartsWith("FOR SYSTEM_TIME AS OF"); } }

        public string SelectClause { get; set; }

        public List<string> SyncSchemaTableNames { get; set; }

        public MdmConnection SyncSourceConnection { get; set; }

        public MdmConnection SyncTargetConnection { get; set; }

        public bool IsSyncSheet { get; set; }

        public Dictionary<string, string> ExportTableData { get; set; }

        public List<string> TargetTablesWithDeletes { get; set; }

        public bool IsSyncTableDiffSheet { get; set; }

        public ImportFileInfo ImportSourceFileInfo { get; set; }

        public DirectoryInfo ExportFolder { get; set; }

        public bool IsExportSheet { get; set; }
        /// <summary>
        /// Internal keys present when the sheet was loaded, set through SetInitialInternalKeys;
        /// DetectDeletedRecords compares the current sheet against them.
        /// </summary>
        public List<string> InitialInternalKeys { get; set; } = new List<string>();
        public Dictionary<int, string> RowIdToInternalKeyMapping { get; set; } = new Dictionary<int, string>();
        /// <summary>
        /// Maps each internal key found on the sheet to its sheet row number; ParseInternalKeys
        /// rebuilds it.
        /// </summary>
        public Dictionary<string, int> InternalKeyToRowIdMapping { get; set; } = new Dictionary<string, int>();
        /// <summary>
        /// Initial internal keys no longer on the sheet; ParseInternalKeys recreates this list on
        /// every call.
        /// </summary>
        public List<string> RowsToDelete { get; set; } = new List<string>();

        /// <summary>
        /// Builds an entry for a table or view sheet. WhereClause, ShowHistory and TableDisplayName
        /// are assigned before SetSheetNames, because the sheet suffix and base name are taken from
        /// them.
        /// </summary>
        public ManagedSheetEntry(MdmConnection conn, string databaseName, string tableName, string tableDisplayName, string objectType, bool isDummy = false,
            string whereClause = null, IDictionary<string, object> whereClauseParameters = null, bool isTop1000 = false, bool showHistory = false, string selectClause = null)
        {
            IsDummy = isDummy;
            Connection = conn;
            DatabaseName = databaseName;
            TableName = tableName;
            TableDisplayName = tableDisplayName;
            ObjectType = objectType;
            WhereClause = whereClause;
            WhereClauseParameters = whereClauseParameters;
            SelectClause = selectClause;
            IsTop1000 = isTop1000;
            ShowHistory = showHistory;
            IsSyncSheet = false;

            SetSheetNames();

            // A dummy entry gets names but no sheets, so Sheet stays null and change tracking
            // falls back to true below.
            if (!isDummy)
                RebuildSheets();

            // Change tracking follows Excel's EnableEvents at creation time. When no sheet exists,
            // tracking is on.
            ChangeTracker = new ChangeTracker { TrackChanges = Sheet?.Application.EnableEvents ?? true };
        }

        /// <summary>
        /// Builds a sync sheet. The sheet names come from the target connection's database with
        /// "_Sync", not from a table name. DatabaseName and Connection stay unset.
        /// </summary>
        public ManagedSheetEntry(MdmConnection syncSourceConnection, MdmConnection syncTargetConnection, string sourceTableName = null,
            string sourceTableWhereClause = null, IDictionary<string, object> sourceTableWhereClauseParameters = null)
        {
            SyncSourceConnection = syncSourceConnection;
            SyncTargetConnection = syncTargetConnection;
            TableName = sourceTableName;
            WhereClause = sourceTableWhereClause;
            WhereClauseParameters = sourceTableWhereClauseParameters;
            IsSyncSheet = true;

            SetSheetNames(SyncTargetConnection, "_Sync");
            RebuildSheets();

            ChangeTracker = new ChangeTracker { TrackChanges = Sheet?.Application.EnableEvents ?? true };
        }

        /// <summary>
        /// Builds a diff sheet for one table on the sync target. IsSyncTableDiffSheet is set before
        /// SetSheetNames so the "_Diff" suffix is chosen, and Connection and DatabaseName are taken
        /// from the target connection.
        /// </summary>
        public ManagedSheetEntry(MdmConnection syncTargetConnection, string tableName)
        {
            SyncTargetConnection = syncTargetConnection;
            IsSyncTableDiffSheet = true;
            Connection = syncTargetConnection;
            DatabaseName = syncTargetConnection.Database;
            TableName = tableName;
            TableDisplayName = tableName;
            ObjectType = InternalObjectTypes.Table;

            SetSheetNames();
            RebuildSheets();

            ChangeTracker = new ChangeTracker { TrackChanges = Sheet?.Application.EnableEvents ?? true };

            // The validation list map starts empty here, so FillValidationDropdowns finds no
            // foreign-key columns until entries are added.
            ValidationLists = new Dictionary<string, string>();
        }

        /// <summary>
        /// Builds a sheet for importing a file into a target table. It is flagged as a sync sheet
        /// and named after the target database with "_Import".
        /// </summary>
        public ManagedSheetEntry(ImportFileInfo importSourceFileInfo, MdmConnection syncTargetConnection, string tableName)
        {
            ImportSourceFileInfo = importSourceFileInfo;

            SyncTargetConnection = syncTargetConnection;
            TableName = tableName;
            TableDisplayName = tableName;
            IsSyncSheet = true;

            SetSheetNames(SyncTargetConnection, "_Import");
            RebuildSheets();

            ChangeTracker = new ChangeTracker { TrackChanges = Sheet?.Application.EnableEvents ?? true };

            ValidationLists = new Dictionary<string, string>();
        }

        /// <summary>
        /// Builds an export sheet named after the source database with "_Export", holding the
        /// folder that export output goes to.
        /// </summary>
        public ManagedSheetEntry(MdmConnection syncSourceConnection, DirectoryInfo exportFolder)
        {
            SyncSourceConnection = syncSourceConnection;
            ExportFolder = exportFolder;
            IsExportSheet = true;

            SetSheetNames(SyncSourceConnection, "_Export");
            RebuildSheets();

            ChangeTracker = new ChangeTracker { TrackChanges = Sheet?.Application.EnableEvents ?? true };
        }

        #region methods

        /// <summary>
        /// Sets the names of the sheets
        /// </summary>
        public void SetSheetNames()
        {
            // Only one suffix is applied, in this precedence: history, then as-of, then diff, else
            // none. For example, ShowHistory with an as-of WhereClause still yields "_Hist".
            var sheetSuffix = ShowHistory ? "_Hist" : IsAsOf ? "_AsOf" : IsSyncTableDiffSheet ? "_Diff" : string.Empty;
            var sheetBaseName = TableDisplayName;

            // Remove the database portion in the table name
            if (!string.IsNullOrEmpty(sheetBaseName))
            {
                string schemaName, tableName;

                // When SplitTable succeeds on the display name, only the table part it returns
                // becomes the sheet base name.
                if (MdmProviderBase.SplitTable(TableDisplayName, out schemaName, out tableName))
                    sheetBaseName = tableName;
            }

            // Requests a unique name for the base plus suffix, so a second sheet for the same
            // table does not clash with an existing one.
            NameInputSheet = SheetController.GetUniqueSheetName(sheetBaseName, sheetSuffix);
            // The validation sheet name is derived from the input sheet name just chosen, so the
            // two sheets stay paired. The order of these two lines matters.
            NameValidationListSheet = SheetController.GetUniqueSheetName(PrefixValidationListSheet + DatabaseName + "." + NameInputSheet, "_FK");
        }



        /// <summary>
        /// Sets the names of the sheets
        /// </summary>
        public void SetSheetNames(MdmConnection connection, string sheetSuffix = "_Sync")
        {
            // Overload for sync, import and export sheets. The input sheet is named after the
            // connection's database, and the validation sheet after its data source.
            NameInputSheet = SheetController.GetUniqueSheetName(connection.Database, sheetSuffix);
            NameValidationListSheet = SheetController.GetUniqueSheetName(PrefixValidationListSheet + connection.DataSource + "." + NameInputSheet, "_FK");
        }

        public void ResetSheetNames()
        {
            // The old sheets are deleted while the old names are still stored. Renaming first
            // would leave them behind in the workbook.
            DeleteAllSheetsIfExist();
            SetSheetNames();
            RebuildSheets();
        }

        /// <summary>
        /// Rebuilds the Excel sheets
        /// </summary>
        public void RebuildSheets()
        {
            // Holds the state returned when screen and events are switched off, so the finally
            // block can restore it.
            ManagedSheetEntry ctx = null;

            try
            {
                ctx = XlApplication.SetApplicationState(state: false);

                // Any sheets under the current names are removed first, so creating them again
                // does not collide.
                DeleteAllSheetsIfExist();

                Sheet = SheetController.CreateInputSheet(NameInputSheet);

                // Validation-list sheet creation is skipped when no validation sheet name is set.
                if (NameValidationListSheet != null)
                    SheetController.CreateValidationListSheet(NameValidationListSheet);
            }
            finally
            {
                // Reactivate the application state
                XlApplication.SetApplicationState(state: true, sheetEntry: ctx);

                // Forces a garbage collection after the interop calls, letting runtime wrappers
                // for released Excel objects be finalized.
                GC.Collect();
            }
        }

        /// <summary>
        /// Removes the input and validation sheets from the worksheet if they exist
        /// </summary>
        public void DeleteAllSheetsIfExist()
        {
            // Deletes by the stored names, so the sheets belonging to this entry are the ones
            // removed.
            SheetController.DeleteIfExists(NameInputSheet);
            SheetController.DeleteIfExists(NameValidationListSheet);
        }

        /// <summary>
        /// Dispose the managed Excel worksheets
        /// </summary>
        public void Dispose()
        {
            // Drops the references and removes both sheets from the workbook. The other
            // properties, including ChangeTracker and the key mappings, are left as they are.
            Sheet = null;
            SchemaInfo = null;
            SheetController.DeleteIfExists(NameInputSheet);
            SheetController.DeleteIfExists(NameValidationListSheet);
        }

        /// <summary>
        /// Rebuilds InternalKeyToRowIdMapping and RowsToDelete from the hidden key column. Both are
        /// reset first, so when the check below is skipped they come back empty.
        /// </summary>
        public void ParseInternalKeys()
        {
            // Includes the header row. The used-range row count minus one is the number of data
            // rows.
            int rowCount = Sheet.UsedRange.Rows.Count;

            RowsToDelete = new List<string>();
            InternalKeyToRowIdMapping = new Dictionary<string, int>();

            // Do not check if there are modifications to the primary keys if we know at least one new row has been added
            if (rowCount - 1 - ChangeTracker.NewRowsAdded.Count != InitialInternalKeys.Count)
            {
                // Reads the whole internal-key column from row 1 down in one call, instead of one
                // cell at a time.
                var internalKeyCells = Sheet.GetRange(1, ApplicationState.InternalKeyColumnNumber, rowCount, 1);
                object[,] internalKeyRange = internalKeyCells.ToObjectArray();

                for (int i = 0; i < rowCount; i++)
                {
                    // Array index i is zero-based while sheet rows start at 1, so the key of index
                    // i is stored with row i + 1.
                    var internalKey = internalKeyRange[i, 0].ToString().Trim();

                    // trim internal key and if the trimmed internal key is NOT_YET_ASSIGNED or empty don't add to list
                    if (!(internalKey == InternalFlags.NewRowAdded || internalKey == string.Empty))
                    {
                        // When a key appears twice, its first row is kept and later duplicates are
                        // ignored.
                        if (!InternalKeyToRowIdMapping.ContainsKey(internalKey))
                            InternalKeyToRowIdMapping.Add(internalKey, i + 1);
                    }
                }

                // detect deleted records
                DetectDeletedRecords();
            }
        }

        public void SetInitialInternalKeys(List<string> internalKeys)
        {
            // Stores the caller's list itself. Later changes the caller makes to that list show up
            // in the deletion check.
            InitialInternalKeys = internalKeys;
        }

        /// <summary>
        /// Any initial key missing from the rebuilt mapping is taken to be a deleted row. Each such
        /// key is added once, in the order of InitialInternalKeys.
        /// </summary>
        private void DetectDeletedRecords()
        {
            foreach (var initialInternalKey in InitialInternalKeys)
            {
                if (!InternalKeyToRowIdMapping.ContainsKey(initialInternalKey))
                {
                    if (!RowsToDelete.Contains(initialInternalKey))
                        RowsToDelete.Add(initialInternalKey);
                }
            }
        }

        /// <summary>
        /// Builds a WHERE clause that selects, in the table named by referencingTableDisplayName,
        /// the rows referencing the selected rows of this sheet. It joins one parenthesized AND
        /// group per row with OR, and puts the values in whereClauseParameters.
        /// </summary>
        public string GetReferencingWhereClause(List<int> rowIds, string referencingTableDisplayName, out IDictionary<string, object> whereClauseParameters)
        {
            // Construct WHERE clause
            StringBuilder sb = new StringBuilder();

            // Construct WHERE clause, e.g.
            // WHERE (PartyID = @param0) OR (PartyID = @param1), the key values in whereClauseParameters
            List<string> rowWhereClauses = new List<string>();
            // Parameters are numbered across all rows. Two rows with a two-column key use @param0
            // and @param1, then @param2 and @param3.
            whereClauseParameters = new Dictionary<string, object>();

            // Check whether the selected columns match the NK without any aliased column
            var fkInfo = SchemaInfo.ReferencingForeignKeyConstraintInfoByDisplayName[referencingTableDisplayName];
            var fkInfoReferencingForeignKeyColumnInfoList = fkInfo.ReferencingForeignKeyColumnInfo;
            // True when the foreign key's source columns equal the primary keys in order, or are
            // all among the primary keys. The values can then be taken from the stored internal
            // key, which keeps the loaded values even if the cells were edited.
            bool isPrimaryKeySelectIntoQuery = SchemaInfo.PrimaryKeys.SequenceEqual(fkInfoReferencingForeignKeyColumnInfoList.Select(x => x.SourceColumn))
                || !fkInfoReferencingForeignKeyColumnInfoList.Select(x => x.SourceColumn).Except(SchemaInfo.PrimaryKeys).Any();

            foreach (var rowId in rowIds)
            {
                // Reads the whole row, internal columns included, in one call. Data column j is
                // then found at array index j + ColumnOffsetForInternalColumns.
                object[,] values = Sheet
                    .GetRange(rowId, 1, 1, SchemaInfo.Headers.Count + ApplicationState.ColumnOffsetForInternalColumns)
                    .ToObjectArray();

                string internalKey = values[0, ApplicationState.InternalKeyColumnNumber - 1].ToString();
                // The internal key holds the primary key values joined by InternalKeySeparator, in
                // SchemaInfo.PrimaryKeys order, which allows the position lookup below.
                string[] originalPrimaryKeyValues = internalKey.Split(new[] { ApplicationState.InternalKeySeparator }, StringSplitOptions.None);

                // if the selected row is a new entry, skip the row
                if (internalKey == InternalFlags.NewRowAdded)
                    continue;
                else if (internalKey == string.Empty)
                    continue;


                // The builder is reused for every row, so it is cleared before each group.
                sb.Clear();

                for (int index = 0; index < fkInfoReferencingForeignKeyColumnInfoList.Count; ++index)
                {
                    if (index > 0)
                        sb.Append(" AND ");

                    var sourceHeaderName = fkInfoReferencingForeignKeyColumnInfoList[index].SourceColumn;
                    var sourceReferencingColumn = fkInfoReferencingForeignKeyColumnInfoList[index].ReferencingColumn;
                    int headerIndexForSourceColumn = SchemaInfo.Headers.IndexOf(sourceHeaderName);
                    // DataTypesName is indexed by header position, the same index as Headers.
                    var sourceColumnDataTypeName = SchemaInfo.DataTypesName[headerIndexForSourceColumn];

                    // In the key case the value is found by the source column's position in
                    // PrimaryKeys. Otherwise it is read from the visible cell and can be a display
                    // string.
                    string keyValue = isPrimaryKeySelectIntoQuery ? originalPrimaryKeyValues[SchemaInfo.PrimaryKeys.IndexOf(sourceHeaderName)] :
                                  values[0, headerIndexForSourceColumn + ApplicationState.ColumnOffsetForInternalColumns].ToString();

                    if (!isPrimaryKeySelectIntoQuery)
                    {
                        // Display strings of foreign-key columns are mapped back to key values
                        // through DisplayMapping before they are sent as parameters.
                        if (SchemaInfo.ForeignKeyMetaData.ContainsKey(sourceHeaderName) && SchemaInfo.ForeignKeyMetaData[sourceHeaderName].DisplayMapping != null)
                        {
                            var displayMapping = SchemaInfo.ForeignKeyMetaData[sourceHeaderName].DisplayMapping;

                            // A value that is not a display string is taken as the key itself, as Save does.
                            keyValue = displayMapping.FirstOrDefault(x => x.Key == keyValue).Value ?? keyValue;
                        }
                    }

                    string parameterName = "@param" + whereClauseParameters.Count;
                    // The column named is the referencing table's column, while the value came
                    // from this sheet's source column.
                    sb.Append(MdmProviderBase.ParseColumn(Connection, sourceReferencingColumn) + " = ");

                    if (TypeInformation.HandleAsFloatingPoint(sourceColumnDataTypeName) || TypeInformation.HandleAsInteger(sourceColumnDataTypeName))
                    {
                        // Excel's localized separators are normalized to invariant form. For
                        // example, "1.234,5" with "." for thousands and "," for decimals becomes
                        // "1234.5".
                        string number = keyValue.Replace(ExcelLocalizedProperties.ThousandsSeparator, "")
                            .Replace(ExcelLocalizedProperties.DecimalSeparator, ".");
                        sb.Append(parameterName);
                        // Sends a decimal when the normalized text parses, else the text itself.
                        whereClauseParameters.Add(parameterName, decimal.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal numberValue) ? (object)numberValue : number);
                    }
                    else if (sourceColumnDataTypeName.StartsWith("DateTime"))
                    {
                        // The value is sent as text and converted to datetime2 inside the
                        // statement.
                        sb.Append("CONVERT(datetime2, " + parameterName + ")");
                        whereClauseParameters.Add(parameterName, keyValue);
                    }
                    else
                    {
                        // a key of type Guid is passed as one, since PostgreSQL does not compare uuid with text
                        sb.Append(parameterName);
                        // The value is sent as a Guid only for the Guid type and only when it
                        // parses. Otherwise the text is sent.
                        whereClauseParameters.Add(parameterName, sourceColumnDataTypeName == TypeInformation.GuidType && Guid.TryParse(keyValue, out Guid guidValue) ? (object)guidValue : keyValue);
                    }
                }

                rowWhereClauses.Add(string.Format("({0})", sb));
            }

            // Duplicate row groups are removed before joining. If every row was skipped, only "
            // WHERE " is returned.
            return " WHERE " + string.Join(" OR ", rowWhereClauses.Distinct());
        }

        /// <summary>
        /// WHERE (CompanyID = @param0 AND PartyID = @param1) OR (CompanyID = @param2 AND PartyID = @param3)
        /// </summary>
        /// <param name="rowIds"></param>
        /// <returns></returns>
        public string GetCurrentTableWhereClause(List<int> rowIds, out IDictionary<string, object> whereClauseParameters)
        {
            // Construct WHERE clause
            StringBuilder sb = new StringBuilder();

            // Construct WHERE clause, e.g.
            // WHERE (CompanyID = @param0 AND PartyID = @param1) OR (CompanyID = @param2 AND PartyID = @param3),
            // the key values in whereClauseParameters
            List<string> rowWhereClauses = new List<string>();
            // Parameters are numbered across all rows, so every name in the clause is unique.
            whereClauseParameters = new Dictionary<string, object>();

            foreach (var rowId in rowIds)
            {
                object[,] values = Sheet
                    .GetRange(rowId, 1, 1, SchemaInfo.Headers.Count + ApplicationState.ColumnOffsetForInternalColumns)
                    .ToObjectArray();

                string internalKey = values[0, ApplicationState.InternalKeyColumnNumber - 1].ToString();
                string[] primaryKeyValues = internalKey.Split(new[] { ApplicationState.InternalKeySeparator }, StringSplitOptions.None);

                // if the selected row is a new entry, skip the row
                if (internalKey == InternalFlags.NewRowAdded)
                    continue;
                else if (internalKey == string.Empty)
                    continue;

                sb.Clear();

                // Pairs the key values with SchemaInfo.PrimaryKeys by position. The loop runs over
                // the split internal key, so its part count sets how many columns are compared.
                for (int index = 0; index < primaryKeyValues.Length; ++index)
                {
                    if (index > 0)
                        sb.Append(" AND ");

                    var primaryKeyColumn = SchemaInfo.PrimaryKeys[index];
                    int indexForPrimaryKeyColumn = SchemaInfo.Headers.IndexOf(primaryKeyColumn);
                    var primaryKeyDataTypeName = SchemaInfo.DataTypesName[indexForPrimaryKeyColumn];

                    string primaryKeyValue = primaryKeyValues[index];

                    string parameterName = "@param" + whereClauseParameters.Count;
                    sb.Append(MdmProviderBase.ParseColumn(Connection, primaryKeyColumn) + " = ");

                    if (TypeInformation.HandleAsFloatingPoint(primaryKeyDataTypeName) || TypeInformation.HandleAsInteger(primaryKeyDataTypeName))
                    {
                        string number = primaryKeyValue.Replace(ExcelLocalizedProperties.ThousandsSeparator, "")
                            .Replace(ExcelLocalizedProperties.DecimalSeparator, ".");
                        sb.Append(parameterName);
                        whereClauseParameters.Add(parameterName, decimal.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal numberValue) ? (object)numberValue : number);
                    }
                    // SAP HANA has no CONVERT(datetime2, ...): there the key value is compared as a timestamp.
                    else if (primaryKeyDataTypeName.StartsWith("DateTime") && Connection.SelectedAuthenticationType != AuthenticationType.AuthenticationTypeEnum.SapServerAuthentication)
                    {
                        sb.Append("CONVERT(datetime2, " + parameterName + ")");
                        whereClauseParameters.Add(parameterName, primaryKeyValue);
                    }
                    else
                    {
                        sb.Append(parameterName);
                        // Sends the value as text with no conversion. This covers strings and, on
                        // SAP connections, date-time keys.
                        whereClauseParameters.Add(parameterName, primaryKeyValue);
                    }
                }

                rowWhereClauses.Add(string.Format("({0})", sb));
            }

            // Every row group is kept, with no duplicate removal. With no usable rows the result
            // is only " WHERE ".
            return " WHERE " + string.Join(" OR ", rowWhereClauses);
        }

        /// <summary>
        /// Builds one restore entry per saved selected row of a history sheet. Each entry holds the
        /// point in time to restore to and a literal WHERE clause over the remaining key columns.
        /// </summary>
        internal List<TemporalTableRestoreInfo> GetCurrentTableRestoreInfo(List<int> rowIds)
        {
            var restoreInfoList = new List<TemporalTableRestoreInfo>();

            foreach (var rowId in rowIds)
            {
                object[,] values = Sheet
                    .GetRange(rowId, 1, 1, SchemaInfo.Headers.Count + ApplicationState.ColumnOffsetForInternalColumns)
                    .ToObjectArray();

                string internalKey = values[0, ApplicationState.InternalKeyColumnNumber - 1].ToString();
                string[] primaryKeyValues = internalKey.Split(new[] { ApplicationState.InternalKeySeparator }, StringSplitOptions.None);

                // if the selected row is a new entry, skip the row
                if (internalKey == InternalFlags.NewRowAdded)
                    continue;
                else if (internalKey == string.Empty)
                    continue;

                // Construct the TemporalTableRestoreInfo object
                var sb = new StringBuilder();
                // This is only a starting value. It is replaced when the internal key has a first
                // part, so a key with at least one part never keeps it.
                var restoreDate = DateTime.UtcNow;

                for (int index = 0; index < primaryKeyValues.Length; ++index)
                {
                    var primaryKeyColumn = SchemaInfo.PrimaryKeys[index];
                    int indexForPrimaryKeyColumn = SchemaInfo.Headers.IndexOf(primaryKeyColumn);
                    var primaryKeyDataTypeName = SchemaInfo.DataTypesName[indexForPrimaryKeyColumn];

                    string primaryKeyValue = primaryKeyValues[index];

                    if (index == 0)
                    {
                        // The first key value holds the restore point in time
                        restoreDate = Convert.ToDateTime(primaryKeyValue);
                    }
                    else
                    {
                        // Part 0 is the timestamp, so the first filter column is part 1. " AND "
                        // goes only before parts 2 and later. A key "t|5|A" gives "Col1 = 5 AND
                        // Col2 = 'A'".
                        if (index > 1)
                            sb.Append(" AND ");

                        // Include a filter for the SchemaInformation.PrimaryKeys columns
                        sb.Append(MdmProviderBase.ParseColumn(Connection, primaryKeyColumn) + " = ");

                        if (TypeInformation.HandleAsFloatingPoint(primaryKeyDataTypeName) || TypeInformation.HandleAsInteger(primaryKeyDataTypeName))
                        {
                            // Numbers are written into the clause as literals after separator
                            // normalization, not sent as parameters.
                            sb.Append(primaryKeyValue.Replace(ExcelLocalizedProperties.ThousandsSeparator, "")
                                .Replace(ExcelLocalizedProperties.DecimalSeparator, "."));
                        }
                        // SAP HANA has no CONVERT(datetime2, ...): there the quoted key value is compared as a timestamp.
                        else if (primaryKeyDataTypeName.StartsWith("DateTime") && Connection.SelectedAuthenticationType != AuthenticationType.AuthenticationTypeEnum.SapServerAuthentication)
                        {
                            // Quotes in the value are doubled before it is put inside quotes. For
                            // example, O'Brien becomes 'O''Brien'.
                            sb.Append("CONVERT(datetime2, '" + primaryKeyValue.Replace("'", "''") + "')");
                        }
                        else
                        {
                            sb.Append("'" + primaryKeyValue.Replace("'", "''") + "'");
                        }
                    }
                }

                // Each entry carries its own restore time and filter, so rows taken from different
                // points in time are restored separately.
                restoreInfoList.Add(new TemporalTableRestoreInfo { RestoreDateTime = restoreDate, WhereClause = string.Format(" WHERE {0}", sb) });
            }

            return restoreInfoList;
        }

        public string GetDatabaseConnectionColor()
        {
            // A two-level lookup, first by server key and then by database name. Either missing
            // level returns null, meaning no color is set.
            string key = Connection.GetServerKey();

            if (!ApplicationState.TableCache.ContainsKey(key))
                return null;

            var databaseConnectionColor = ApplicationState.TableCache[key].DatabaseConnectionColor;

            if (!databaseConnectionColor.ContainsKey(DatabaseName))
                return null;

            return databaseConnectionColor[DatabaseName];
        }

        /// <summary>
        /// Returns the number of cells in the workbook name's range. It returns 0 when the name
        /// does not exist or has no range.
        /// </summary>
        public int GetValidationListCount(string validationListName)
        {
            ExcelNameManager nameManager = new ExcelNameManager();
            Excel.Name name = nameManager.GetNameIfExists(validationListName);

            if (name == null)
                return 0;

            /* RefersToRange may be null.
               Thus the test before retrieving the count.
            */
            else if (name.RefersToRange == null)
                return 0;

            return name.RefersToRange.Count;
        }

        /// <summary>
        /// Generates the dropdown menu for the foreign key columns
        /// </summary>
        public void FillValidationDropdowns(int? rowNumber = null)
        {
            // Once one dropdown fails, this turns false, so later calls for the other columns show
            // no second error message.
            bool showErrorMessage = true;

            // Loop over the columns with (FOREIGN KEY) constraints
            foreach (var header in SchemaInfo.Headers.Where(header => ValidationLists.ContainsKey(header)))
            {
                // A list above the Excel limit gets no dropdown at all, and no message is shown
                // here.
                if (GetValidationListCount(ValidationLists[header]) > ExcelLimitations.ValidationListLimit)
                    continue;

                // The non-short-circuit &= still calls GenerateDropdown for every remaining column
                // after a failure. Only its error message is suppressed.
                showErrorMessage &= GenerateDropdown(header, "=" + ValidationLists[header], rowNumber, showErrorMessage);
            }
        }

        /// <summary>
        /// Puts list validation with an in-cell dropdown on one header's column. Returns false when
        /// the list is too long or an Excel call fails, which tells the caller to stop showing
        /// messages.
        /// </summary>
        private bool GenerateDropdown(string header, string formula1, int? rowNumber, bool showErrorMessage)
        {
            try
            {
                Excel.Worksheet sheet = Sheet;
                // Turns a zero-based header index into a one-based sheet column past the internal
                // columns.
                int columnIndex = SchemaInfo.Headers.IndexOf(header) + 1 + ApplicationState.ColumnOffsetForInternalColumns;

                // Without a row number the range starts at row 2, below the header, and spans the
                // used-range row count. With a row number only that single cell is covered.
                int rows = rowNumber is null ? sheet.UsedRange.Rows.Count : 1;
                int rowsOffset = rowNumber ?? 2;

                // Create a cell range that should have the dropdown

                // offsetXcoordinates: The starting rows.
                // offsetYcoordinates: The starting offsetYcoordinates.
                // rowSpan : The height range.
                // columnSpan : The width range.

                var range = sheet.GetRange(rowsOffset, columnIndex, rows, 1);

                // Delete the previous validation
                range.Validation.Delete();

                // Add a drop-down lists
                range.Validation.Add(
                    Excel.XlDVType.xlValidateList,
                    Excel.XlDVAlertStyle.xlValidAlertStop,
                    Excel.XlFormatConditionOperator.xlEqual,
                    formula1,
                    Type.Missing);

                // IgnoreBlank is false, so validation treats blank entries as invalid rather than
                // skipping them.
                range.Validation.IgnoreBlank = false;
                range.Validation.InCellDropdown = true;

                // Determine if the header is part of a multi-column foreign key constraint
                bool isMultiColumnForeignKey = ManagedSheetManager.GetSettings(null).SchemaInfo.MultiColumnForeignKeyMetaDataByHeader.ContainsKey(header);
                string validationList = ManagedSheetManager.GetSettings(null).ValidationLists.ContainsKey(header) ? ManagedSheetManager.GetSettings(null).ValidationLists[header] : null;

                if (validationList != null)
                {
                    // Retrieve the range that is associated to the validation list
                    ExcelNameManager nameManager = new ExcelNameManager();
                    var name = nameManager.GetNameIfExists(validationList);
                    Excel.Range dataValidationExcelRange = name?.RefersToRange;

                    // A list name that does not resolve to a range counts as success. The
                    // validation added above stays in place.
                    if (dataValidationExcelRange == null)
                        return true;

                    // Test sizes
                    if (!isMultiColumnForeignKey)
                    {
                        object[,] array = dataValidationExcelRange.ToObjectArray();
                        if (array.GetLength(0) > ExcelLimitations.ValidationListLimit)
                        {
                            MessageBox.Show(DialogMessages.UnableToGenerateDropdownList, "Unable to generate the dropdown list(s)", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            Globals.Ribbons.CustomRibbon.EnableDropdownHelper();

                            // The validation rule stays on the column, but its dropdown arrow is
                            // hidden.
                            range.Validation.InCellDropdown = false;
                            return false;
                        }
                    }
                }

                return true;
            }
            catch
            {
                // The message is also suppressed when the call stack includes
                // CustomRibbon.GetRowsToDelete, so no dialog appears during that ribbon action.
                if (showErrorMessage && !Environment.StackTrace.Contains("SyreRo.CustomRibbon.GetRowsToDelete()"))
                {
                    MessageBox.Show(DialogMessages.UnableToGenerateDropdownList, "Unable to generate the dropdown list(s)", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    Globals.Ribbons.CustomRibbon.EnableDropdownHelper();
                }

                return false;
            }
        }

        /// <summary>
        /// Rebuilds the dropdown of one cell that belongs to a multi-column foreign key. An empty
        /// formula leaves the cell unchanged and still counts as success.
        /// </summary>
        private bool GenerateMultiColumnForeignKeyDropdown(int rowId, int columnId, bool showErrorMessage)
        {
            try
            {
                string formula1 = GetValidationFormulaFromMultiColumnFK(rowId, columnId);

                if (!string.IsNullOrEmpty(formula1))
                {
                    var cell = Sheet.GetRange(rowId, columnId, 1, 1);

                    // Delete the previous validation
                    cell.Validation.Delete();

                    // Add a drop-down lists
                    cell.Validation.Add(Excel.XlDVType.xlValidateList, Excel.XlDVAlertStyle.xlValidAlertStop,
                        Excel.XlFormatConditionOperator.xlEqual, formula1, Type.Missing);

                    cell.Validation.IgnoreBlank = false;
                    cell.Validation.InCellDropdown = true;
                }

                return true;
            }
            catch
            {
                if (showErrorMessage && !Environment.StackTrace.Contains("SyreRo.CustomRibbon.GetRowsToDelete()"))
                {
                    MessageBox.Show(DialogMessages.UnableToGenerateDropdownList, "Unable to generate the dropdown list(s)", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    Globals.Ribbons.CustomRibbon.EnableDropdownHelper();
                }

                return false;
            }
        }

        /// <summary>
        /// With no values in the key's other columns, the cell gets the full named list. Otherwise
        /// it gets a literal list of only the matching values, joined with Excel's localized list
        /// separator.
        /// </summary>
        private string GetValidationFormulaFromMultiColumnFK(int rowId, int columnId)
        {
            var columnFilterValues = GetMultiColumnFKFiltersOfOtherColumns(rowId, columnId);

            if (columnFilterValues.Count == 0)
            {
                // Converts a one-based sheet column back to a zero-based header index by removing
                // the internal columns.
                var header = SchemaInfo.Headers[columnId - ApplicationState.ColumnOffsetForInternalColumns - 1];

                if (!ValidationLists.ContainsKey(header)) // Safety check
                    return null;

                return "=" + ValidationLists[header];
            }
            else
            {
                var values = GetFilteredValidationListFromMultiColumnFK(rowId, columnId);
                return string.Join(ExcelLocalizedProperties.ListSeparator, values);
            }
        }

        /// <summary>
        /// Collects, for the current row, the values of the other columns in the same multi-column
        /// foreign key, keyed by their target column names. Returns null when no data table is
        /// loaded for the constraint.
        /// </summary>
        private Dictionary<string, string> GetMultiColumnFKFiltersOfOtherColumns(int rowId, int columnId)
        {
            // Determine if the column is part of a multi-column foreign key constraint
            var header = SchemaInfo.Headers[columnId - ApplicationState.ColumnOffsetForInternalColumns - 1];
            var foreignKeyMetaData = SchemaInfo.MultiColumnForeignKeyMetaDataByHeader[header];
            var constraintName = foreignKeyMetaData.ConstraintName;
            var multiFKTable = SchemaInfo.MultiColumnForeignKeyDataByConstraintName.ContainsKey(constraintName) ? SchemaInfo.MultiColumnForeignKeyDataByConstraintName[constraintName] : null;

            if (multiFKTable == null)
                return null;

            var filterValuesOfOtherColumns = new Dictionary<string, string>();
            var foreignKeyColumnInfoList = SchemaInfo.MultiColumnForeignKeyColumnInfoByConstraintName[constraintName];

            // The column being edited is skipped, so its own value never filters its list.
            foreach (var foreignKeyColumnInfo in foreignKeyColumnInfoList)
            {
                // If the column is in the same foreign key contrain then...
                if (foreignKeyColumnInfo.SourceHeader != header)
                {
                    // Retrieve the values of the columns order the current row in the Excel worksheet
                    int columnIdForCurrentFilter = SchemaInfo.Headers.IndexOf(foreignKeyColumnInfo.SourceHeader) + 1 + ApplicationState.ColumnOffsetForInternalColumns;
                    var targetDisplayColumn = SchemaInfo.ForeignKeyMetaData.ContainsKey(foreignKeyColumnInfo.SourceHeader) ? SchemaInfo.ForeignKeyMetaData[foreignKeyColumnInfo.SourceHeader].TargetDisplayColumn : null;
                    var cellValue = Sheet.GetCellValue(rowId, columnIdForCurrentFilter)?.ToString();
                    // When the column has a display column, the cell text is mapped through
                    // DisplayMapping. Text with no mapping then gives null, and that filter is
                    // dropped.
                    var displayValue = targetDisplayColumn == null ? cellValue : SchemaInfo.ForeignKeyMetaData[foreignKeyColumnInfo.SourceHeader].DisplayMapping.FirstOrDefault(x => x.Key == cellValue).Value;

                    // Empty values and the text "NULL" add no filter. An unfilled column therefore
                    // does not narrow the list.
                    if (!string.IsNullOrEmpty(displayValue) && displayValue != "NULL")
                        filterValuesOfOtherColumns.Add(foreignKeyColumnInfo.TargetColumn, displayValue);
                }
            }

            return filterValuesOfOtherColumns;
        }

        /// <summary>
        /// Lists the allowed values for one cell of a multi-column foreign key. Rows of the
        /// constraint's data table must match the current values of the other key columns, and
        /// filter is an optional case-insensitive substring.
        /// </summary>
        public IEnumerable<object> GetFilteredValidationListFromMultiColumnFK(int rowId, int columnId, string filter = null)
        {
            // Determine if the column is part of a multi-column foreign key constraint
            var header = SchemaInfo.Headers[columnId - ApplicationState.ColumnOffsetForInternalColumns - 1];
            var foreignKeyMetaData = SchemaInfo.MultiColumnForeignKeyMetaDataByHeader[header];
            var constraintName = foreignKeyMetaData.ConstraintName;
            var multiFKTable = SchemaInfo.MultiColumnForeignKeyDataByConstraintName.ContainsKey(constraintName) ? SchemaInfo.MultiColumnForeignKeyDataByConstraintName[constraintName] : null;

            if (multiFKTable == null)
                return null;

            var fkFilters = GetMultiColumnFKFiltersOfOtherColumns(rowId, columnId);

            // Get the column values from the DataTable
            var rows = multiFKTable.AsEnumerable();

            var targetColumn = foreignKeyMetaData.TargetColumn;

            // Each filter adds one more Where, so rows must match all other columns. Values are
            // compared as strings. The query runs lazily when the result is enumerated.
            foreach (string fkFilterColumn in fkFilters.Keys)
                rows = rows.Where(row => row.Field<object>(fkFilterColumn)?.ToString() == fkFilters[fkFilterColumn]);

            // SchemaInfo.ForeignKeyMetaData[header] == null, if the target table is a synonym for a table
            var targetDisplayColumn = SchemaInfo.ForeignKeyMetaData.ContainsKey(header) ? SchemaInfo.ForeignKeyMetaData[header].TargetDisplayColumn : null;

            if (targetDisplayColumn != null)
            {
                // Entries are sorted by key value and shaped as Prefix, key, Postfix, a space and
                // the display text, so the key can be read back from the chosen item.
                var values = rows
                    .Select(row => new { TargetColumnValue = row.Field<object>(targetColumn), DisplayColumnValue = row.Field<object>(targetDisplayColumn) })
                    .Distinct()
                    .OrderBy(x => x.TargetColumnValue)
                    .Select(x => InternalExtendedProperties.DisplayNameForeignKey.Prefix + x.TargetColumnValue?.ToString() + InternalExtendedProperties.DisplayNameForeignKey.Postfix + " " + x.DisplayColumnValue?.ToString())
                    .Where(x => filter == null || x.ToString().ToLowerInvariant().Contains(filter.ToLowerInvariant()));

                // Nullable columns get "NULL" first in the list, if the filter also matches that
                // word.
                if (SchemaInfo.IsNullable(header))
                    if (filter == null || "NULL".ToLowerInvariant().Contains(filter.ToLowerInvariant()))
                        return values.Prepend("NULL");

                return values;
            }
            else
            {
                // Without a display column the distinct raw key values are listed, sorted by key
                // value.
                var values = rows
                    .Select(row => row.Field<object>(targetColumn))
                    .Distinct()
                    .OrderBy(x => x)
                    .Where(x => filter == null || x.ToString().ToLowerInvariant().Contains(filter.ToLowerInvariant()));

                if (SchemaInfo.IsNullable(header))
                    if (filter == null || "NULL".ToLowerInvariant().Contains(filter.ToLowerInvariant()))
                        return values.Prepend("NULL");

                return values;
            }
        }

        /// <returns>True if no errors, else false</returns>
        public bool UpdateFilteredValidationListFromMultiColumnFKIfNeeded(Excel.Range target)
        {
            bool showErrorMessage = true;


            // Avoid 'System.OutOfMemoryException' when selecting a whole row
            if (SchemaInfo.MultiColumnForeignKeyMetaDataByHeader.Count > 0 && (target.Rows.Count > 1 || target.Columns.Count > 1)
                && target.Rows.Count != ExcelLimitations.MaximumNumberOfRows && target.Columns.Count < ExcelLimitations.MaximumNumberOfColumns - 1)
            {
                var xlCellsForRefresh = new List<object>();

                // Collects up to four corners: top-left, top-right, bottom-left, bottom-right. A 1
                // by 3 range gives two cells.
                xlCellsForRefresh.Add(target.Cells[1, 1]);

                if (target.Columns.Count > 1)
                    xlCellsForRefresh.Add(target.Cells[1, target.Columns.Count]);

                if (target.Rows.Count > 1)
                {
                    xlCellsForRefresh.Add(target.Cells[target.Rows.Count, 1]);

                    if (target.Columns.Count > 1)
                        xlCellsForRefresh.Add(target.Cells[target.Rows.Count, target.Columns.Count]);
                }

                foreach (Excel.Range xlCell in xlCellsForRefresh)
                {
                    // Target.Row and Target.Column give the top-left cell, so that corner is
                    // skipped here and handled with the target below.
                    if (xlCell.Row == target.Row && xlCell.Column == target.Column)
                        continue;

                    int columnId = xlCell.Column - ApplicationState.ColumnOffsetForInternalColumns - 1;

                    if (columnId >= 0 && columnId < SchemaInfo.Headers.Count && xlCell.HasValidation(this))
                    {
                        var header = SchemaInfo.Headers[columnId];

                        if (SchemaInfo.MultiColumnForeignKeyMetaDataByHeader.ContainsKey(header) && ValidationLists.ContainsKey(header))
                        {
                            int count = GetValidationListCount(ValidationLists[header]);

                            // The rebuild is skipped for lists near the limit, where one literal
                            // list per cell could exceed Excel's validation limits.
                            if (count < ExcelLimitations.ValidationListLimit - 1)
                            {
                                showErrorMessage &= GenerateMultiColumnForeignKeyDropdown(xlCell.Row, xlCell.Column, showErrorMessage);
                            }
                        }
                    }
                }
            }


            // Cells inside a list object are handled even without validation, so rows added to the
            // table get their dropdown.
            if (target.HasValidation(this) || Sheet.IsCellInListObject(target.Row))
            {
                int columnId = target.Column - ApplicationState.ColumnOffsetForInternalColumns - 1;

                if (columnId >= 0 && columnId < SchemaInfo.Headers.Count)
                {
                    var header = SchemaInfo.Headers[columnId];

                    if (SchemaInfo.MultiColumnForeignKeyMetaDataByHeader.ContainsKey(header) && ValidationLists.ContainsKey(header))
                    {
                        int count = GetValidationListCount(ValidationLists[header]);

                        if (count < ExcelLimitations.ValidationListLimit - 1)
                        {
                            showErrorMessage &= GenerateMultiColumnForeignKeyDropdown(target.Row, target.Column, showErrorMessage);
                        }
                    }
                }
            }

            return showErrorMessage;
        }

        /// <summary>
        /// "Filter by Selection": each column touched by the selection is filtered to the distinct
        /// values selected in it; filters on the other columns stay as they are.
        /// </summary>
        public void ApplyFiltersBySelection()
        {
            var selectedValuesByHeader = GetSelectedCellValuesByHeader();
            if (selectedValuesByHeader.Count == 0)
                return;

            ManagedSheetEntry ctx = null;

            try
            {
                // Screen updates and events are off while the filters change. The sheet is
                // unlocked because autofilter cannot change on a locked sheet, and locked again
                // afterwards.
                ctx = XlApplication.SetApplicationState(false, this);
                Sheet.Unlock();

                // The used range starts at column A, so the field number is the sheet column.
                foreach (var selectedValues in selectedValuesByHeader)
                {
                    int column = SchemaInfo.Headers.IndexOf(selectedValues.Key) + 1 + ApplicationState.ColumnOffsetForInternalColumns;
                    // Each column gets a value-list filter with only its selected values. A filter
                    // set earlier on another column stays in place.
                    Sheet.UsedRange.AutoFilter(column, selectedValues.Value.ToArray(), Excel.XlAutoFilterOperator.xlFilterValues);
                }

                Sheet.Lock();
            }
            finally
            {
                // Runs even if filtering throws, so the application state is always restored. The
                // sheet may then stay unlocked.
                XlApplication.SetApplicationState(true, ctx);
            }

            // Runs only after a successful pass, so the ribbon's filter buttons reflect the new
            // filter state.
            Globals.Ribbons.CustomRibbon.RefreshFilterButtonEnabledState(this);
        }

        private Dictionary<string, List<string>> GetSelectedCellValuesByHeader()
        {
            // RangeSelection is the selected range of the active window. It can hold several
            // areas, and its cells are all visited.
            Excel.Range selection = Sheet.Application.ActiveWindow.RangeSelection;
            var selectedValuesByHeader = new Dictionary<string, List<string>>();

            foreach (Excel.Range selectedCell in selection.Cells)
            {
                int columnId = selectedCell.Column - ApplicationState.ColumnOffsetForInternalColumns - 1;

                // Cells in the internal columns or right of the data columns are ignored.
                if (columnId >= 0 && columnId < SchemaInfo.Headers.Count)
                {
                    var header = SchemaInfo.Headers[columnId];
                    var cellValue = Sheet.GetCellValue(selectedCell.Row, selectedCell.Column)?.ToString();

                    // Empty cells add no value, so a header is only added when at least one of its
                    // selected cells has a value.
                    if (cellValue == null)
                        continue;

                    if (!selectedValuesByHeader.ContainsKey(header))
                        selectedValuesByHeader.Add(header, new List<string>());

                    // Each value is kept once per header, in the order first seen.
                    if (!selectedValuesByHeader[header].Contains(cellValue))
                        selectedValuesByHeader[header].Add(cellValue);
                }
            }

            return selectedValuesByHeader;
        }
        #endregion
    }
}
