/*
 * Builds SQL text against the SYS catalog views and user tables of a SAP HANA database, runs it
 * through the inherited query helpers and turns the results into lists, dictionaries and
 * DataTables. The static properties are query templates with {0} for the schema and {1} for the
 * table; the methods split a "schema.table" name, quote both parts with EscapeLiteral and fill the
 * template with string.Format. Methods that split the name return an empty list when the split
 * fails. GetAllowedColumnsFor combines the column list with three hidden-column lookups and yields
 * the select clause that the data, key, preload and empty-table methods build on. History reads
 * add a FOR SYSTEM_TIME range covering all versions and use a separate runner that is given the
 * history key columns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SyreRo.Model;

namespace SyreRo.DataAccess.Sap
{
    class SapTableDataProvider : SapProviderBase, ITableDataProvider
    {
        /// <summary>
        /// Lists every non-system public table on which the current user holds SELECT or CREATE
        /// ANY, granted either on the table or on its schema, as "SCHEMA.TABLE" with
        /// 'temporaltable' or 'table', leaving out history tables. The CTE's GROUP BY folds several
        /// privileges on one object into one row, so each LEFT JOIN matches at most once and a
        /// table is not listed twice.
        /// </summary>
        public static string GetTableListQuery
        {
            get
            {
                return @"WITH USERPRIVILEDGE AS ( SELECT OBJECT_TYPE, SCHEMA_NAME, OBJECT_NAME FROM SYS.EFFECTIVE_PRIVILEGES WHERE USER_NAME IN (SELECT TOP 1 CURRENT_USER FROM DUMMY) AND OBJECT_TYPE IN ('TABLE','SCHEMA') AND IS_VALID = 'TRUE' AND PRIVILEGE IN ('SELECT','CREATE ANY') GROUP BY OBJECT_TYPE , SCHEMA_NAME , OBJECT_NAME ) SELECT T.SCHEMA_NAME || '.' || T.TABLE_NAME AS SchemaTable, CASE WHEN T.TEMPORAL_TYPE = 'TEMPORAL' THEN 'temporaltable' ELSE 'table' END AS ObjectType FROM SYS.TABLES T LEFT JOIN UserPriviledge UPS ON UPS.OBJECT_TYPE = 'SCHEMA' AND T.SCHEMA_NAME = UPS.SCHEMA_NAME LEFT JOIN UserPriviledge UPT ON UPT.OBJECT_TYPE = 'TABLE' AND T.SCHEMA_NAME = UPT.SCHEMA_NAME AND T.TABLE_NAME = UPT.OBJECT_NAME WHERE T.IS_SYSTEM_TABLE = 'FALSE' AND T.IS_PUBLIC = 'TRUE' AND (T.TEMPORAL_TYPE IS NULL OR T.TEMPORAL_TYPE <> 'HISTORY') AND (UPS.SCHEMA_NAME IS NOT NULL OR UPT.OBJECT_NAME IS NOT NULL) ORDER BY SchemaTable";
            }
        }

        /// <summary>
        /// Returns the flags as the text 'True' or 'False' so that GetColumnInformation can read
        /// them with bool.Parse; row start and row end columns count as temporal, calculated
        /// columns as computed.
        /// </summary>
        public static string GetAllColumns
        {
            get { return @"SELECT COLUMN_NAME AS ColumnName, CASE WHEN GENERATION_TYPE IN ('ALWAYS AS ROW START','ALWAYS AS ROW END') THEN 'True' ELSE 'False' END AS IsTemporalTableColumn, CASE WHEN GENERATION_TYPE = 'ALWAYS CALCULATED AS' THEN 'True' ELSE 'False' END AS IsComputed FROM SYS.TABLE_COLUMNS WHERE SCHEMA_NAME = '{0}' AND TABLE_NAME = '{1}'"; }
        }

        /// <summary>
        /// ORDER BY POSITION keeps the table's defined column order, which GetAllowedColumnsFor
        /// carries into every select clause it builds.
        /// </summary>
        public static string GetAllowedColumnsForQuery
        {
            get { return @"SELECT COLUMN_NAME FROM SYS.TABLE_COLUMNS WHERE SCHEMA_NAME = '{0}' AND TABLE_NAME = '{1}' ORDER BY POSITION"; }
        }

        /// <summary>
        /// OBJECT_NAME IS NULL matches the schema-level rows, so grants on the schema count along
        /// with grants on the table; GROUP BY returns each privilege once.
        /// </summary>
        public static string GetTablePermissionsQuery
        {
            get
            {
                return @"SELECT PRIVILEGE FROM SYS.EFFECTIVE_PRIVILEGES WHERE USER_NAME IN (SELECT TOP 1 CURRENT_USER FROM DUMMY) AND OBJECT_TYPE IN ('TABLE', 'SCHEMA') AND IS_VALID = 'TRUE' AND SCHEMA_NAME = '{0}' AND (OBJECT_NAME = '{1}' OR OBJECT_NAME IS NULL) GROUP BY PRIVILEGE";
            }
        }

        public static string GetTemporalColumnsForTableQuery
        {
            get
            {
                return @"SELECT COLUMN_NAME AS ColumnName FROM SYS.TABLE_COLUMNS WHERE SCHEMA_NAME = '{0}' AND TABLE_NAME = '{1}' AND GENERATION_TYPE IN ('ALWAYS AS ROW START','ALWAYS AS ROW END')";
            }
        }

        public static string GetHiddenPropertyColumnsForTableQuery
        {
            get { return @"SELECT COLUMN_NAME AS ColumnName FROM SYS.TABLE_COLUMNS t WHERE SCHEMA_NAME = '{0}' AND TABLE_NAME = '{1}' AND IS_HIDDEN = 'TRUE'"; }
        }

        /// <summary>
        /// The flag name is joined into the LIKE pattern, so this only narrows the rows to comments
        /// mentioning it; GetHiddenMdmColumnsFor then parses each comment to check the flag's
        /// value.
        /// </summary>
        public static string GetHiddenMDMFlagColumnsForTableQuery
        {
            get { return @"SELECT COLUMN_NAME, COMMENTS FROM SYS.TABLE_COLUMNS WHERE SCHEMA_NAME = '{0}' AND TABLE_NAME = '{1}' AND COMMENTS IS NOT NULL AND COMMENTS LIKE '%" + InternalExtendedProperties.IsHiddenFlag.Name + "%'"; }
        }

        public static string GetPrimaryKeysQuery
        {
            get
            {
                return @"SELECT COLUMN_NAME AS ColumnName FROM SYS.INDEX_COLUMNS WHERE SCHEMA_NAME = '{0}' AND TABLE_NAME = '{1}' AND CONSTRAINT = 'PRIMARY KEY'";
            }
        }

        /// <summary>
        /// For a read over all versions the primary key repeats once per version, so the row start
        /// column is returned together with the primary key columns.
        /// </summary>
        public static string GetHistoryTableSystemTimeAllPrimaryKeysQuery
        {
            get
            {
                return @"SELECT COLUMN_NAME AS ColumnName FROM SYS.TABLE_COLUMNS WHERE SCHEMA_NAME = '{0}' AND TABLE_NAME = '{1}' AND GENERATION_TYPE = 'ALWAYS AS ROW START' UNION ALL SELECT COLUMN_NAME AS ColumnName FROM SYS.INDEX_COLUMNS WHERE SCHEMA_NAME = '{0}' AND TABLE_NAME = '{1}' AND CONSTRAINT = 'PRIMARY KEY'";
            }
        }

        /// <summary>
        /// Finds the columns an insert must supply: not nullable, no default value and not
        /// generated.
        /// </summary>
        public static string GetNotNullColumnNamesWithoutDefaultQuery
        {
            get { return @"SELECT COLUMN_NAME AS ColumnName FROM SYS.TABLE_COLUMNS WHERE SCHEMA_NAME = '{0}' AND TABLE_NAME = '{1}' AND IS_NULLABLE = 'FALSE' AND DEFAULT_VALUE IS NULL AND GENERATION_TYPE IS NULL"; }
        }

        internal SapTableDataProvider(MdmConnection conn, string database, bool throwExceptionOnError = false) : base(conn, database, throwExceptionOnError)
        {
        }

        /// <summary>
        /// Doubles single quotes so a name can sit inside the '{0}' literal: O'Neil becomes
        /// O''Neil. A null stays null, and string.Format writes it as an empty string.
        /// </summary>
        private static string EscapeLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// The out dictionary maps each listed name to its object type. Dictionary.Add throws if
        /// the query ever returned the same name twice.
        /// </summary>
        public List<string> GetTableList(out Dictionary<string, string> objectTypes)
        {
            DataTable tableListDataTable = RunSqlQuery(GetTableListQuery);
            List<string> list = new List<string>();
            objectTypes = new Dictionary<string, string>();
            for (var i = 0; i < tableListDataTable.Rows.Count; i++)
            {
                var schemaTable = tableListDataTable.Rows[i][0].ToString();
                var objectType = tableListDataTable.Rows[i][1].ToString();

                list.Add(schemaTable);
                objectTypes.Add(schemaTable, objectType);
            }
            return list;
        }

        public List<ColumnInfo> GetColumnInformation(string table)
        {
            // A name that cannot be split yields an empty list without querying.
            var split = SplitTable(table, out var schema, out var tableName);
            if (!split)
                return new List<ColumnInfo>();

            var sql = string.Format(GetAllColumns, EscapeLiteral(schema), EscapeLiteral(tableName));
            var result = RunSqlQuery(sql);

            List<ColumnInfo> infoList = new List<ColumnInfo>();
            foreach (DataRow dataRow in result.Rows)
            {
                string columnName = dataRow["ColumnName"].ToString();
                bool isTemporalTableColumn = bool.Parse(dataRow["IsTemporalTableColumn"].ToString());
                bool isComputed = bool.Parse(dataRow["IsComputed"].ToString());

                infoList.Add(new ColumnInfo(columnName, isTemporalTableColumn, isComputed));
            }

            return infoList;
        }

        /// <summary>
        /// whereClause is appended straight after the table name in the top-1000 and current-data
        /// forms, so a non-empty clause must begin with a space. isTop1000 takes precedence in
        /// building the query text.
        /// </summary>
        public DataTable GetDataFromTable(string table, bool includePrimaryKeyInfo, string selectClause, string whereClause, IDictionary<string, object> whereClauseParameters, bool isTop1000, bool showHistory, string orderByClause = null)
        {
            string query;
            if (isTop1000)
                query = "SELECT TOP 1000 " + selectClause + " FROM " + ParseTable(table) + whereClause;
            else
                query = !showHistory ? "SELECT " + selectClause + " FROM " + ParseTable(table) + whereClause : "SELECT " + selectClause + " FROM " + ParseTable(table) + " FOR SYSTEM_TIME FROM '1900-01-01 00:00:00.000' TO '9999-12-31 23:59:59.999' " + whereClause;
            // The clause must carry its own ORDER BY keyword and comes after the where clause.
            if (!string.IsNullOrEmpty(orderByClause)) query = query + " " + orderByClause;
            if (!showHistory)
                return RunSqlQuery(query, includePrimaryKeyInfo, whereClauseParameters);
            else
            {
                // With isAsOf false the history key is the row start column plus the primary key,
                // which tells apart the versions of one row.
                var historyTablePrimaryKeys = GetHistoryTablePrimaryKeys(table, false);
                return RunSqlHistoryQuery(query, historyTablePrimaryKeys, whereClauseParameters);
            }
        }

        /// <summary>
        /// GROUP BY gives distinct values, or distinct pairs when displayColumnName is set; both
        /// names are quoted as identifiers. For "ID", "NAME" and isTop10 this builds SELECT TOP 10
        /// "ID","NAME" FROM &lt;table&gt; &lt;where&gt; GROUP BY "ID","NAME".
        /// </summary>
        public DataTable GetDistinctColumnValues(string table, string columnName, string whereClause = null, IDictionary<string, object> whereClauseParameters = null, string displayColumnName = null, bool isTop10 = false)
        {
            var isTop10Txt = isTop10 ? "TOP 10" : string.Empty;
            var query = displayColumnName == null ? "SELECT " + isTop10Txt + " \"" + columnName + "\" FROM " + ParseTable(table) + " " + whereClause + " GROUP BY \"" + columnName + "\"" : "SELECT " + isTop10Txt + " \"" + columnName + "\",\"" + displayColumnName + "\" FROM " + ParseTable(table) + " " + whereClause + " GROUP BY \"" + columnName + "\",\"" + displayColumnName + "\"";

            return RunSqlQuery(query, false, whereClauseParameters);
        }

        public List<string> GetHiddenMdmColumnsFor(string table)
        {
            var split = SplitTable(table, out var schema, out var tableName);
            if (!split)
                return new List<string>();

            List<string> hiddenColumns = new List<string>();
            var sql = string.Format(GetHiddenMDMFlagColumnsForTableQuery, EscapeLiteral(schema), EscapeLiteral(tableName));
            var result = RunSqlQuery(sql);
            for (int i = 0; i < result.Rows.Count; i++)
            {
                string columnName = result.Rows[i][0].ToString();
                string comment = result.Rows[i][1].ToString();

                var flagKeyValPair = InternalExtendedProperties.GetPropertyFromComment(comment, InternalExtendedProperties.IsHiddenFlag.Name);
                // A column counts as hidden only when the parsed flag exists and its value equals
                // the hidden flag's value; a comment that merely mentions the flag name is not
                // enough.
                if (flagKeyValPair != null && flagKeyValPair.Value.Value == InternalExtendedProperties.IsHiddenFlag.Value)
                    hiddenColumns.Add(columnName);
            }

            return hiddenColumns;
        }

        public List<string> GetHiddenSqlColumnsFor(string table)
        {
            var split = SplitTable(table, out var schema, out var tableName);
            if (!split)
                return new List<string>();

            List<string> hiddenColumns = new List<string>();
            var sql = string.Format(GetHiddenPropertyColumnsForTableQuery, EscapeLiteral(schema), EscapeLiteral(tableName));
            var result = RunSqlQuery(sql);
            for (int i = 0; i < result.Rows.Count; i++)
            {
                string columnName = result.Rows[i][0].ToString();
                // Contains keeps each name once even if the catalog returned it twice.
                if (!hiddenColumns.Contains(columnName)) hiddenColumns.Add(columnName);
            }

            return hiddenColumns;
        }

        public List<string> GetHiddenTemporalColumnsFor(string table)
        {
            var split = SplitTable(table, out var schema, out var tableName);
            if (!split)
                return new List<string>();

            List<string> temporalColumns = new List<string>();
            var sql = string.Format(GetTemporalColumnsForTableQuery, EscapeLiteral(schema), EscapeLiteral(tableName));
            var result = RunSqlQuery(sql);
            for (int i = 0; i < result.Rows.Count; i++)
            {
                string columnName = result.Rows[i][0].ToString();
                if (!temporalColumns.Contains(columnName)) temporalColumns.Add(columnName);
            }

            return temporalColumns;
        }

        public List<string> GetHistoryTablePrimaryKeys(string table, bool isAsOf)
        {
            var split = SplitTable(table, out var schema, out var tableName);
            if (!split)
                return new List<string>();

            // isAsOf true selects only the primary key columns; false adds the row start column
            // for all-versions reads.
            var sql = string.Format(isAsOf ? GetPrimaryKeysQuery : GetHistoryTableSystemTimeAllPrimaryKeysQuery, EscapeLiteral(schema), EscapeLiteral(tableName));
            var result = RunSqlQuery(sql);
            List<string> primaryKeys = new List<string>();
            for (int i = 0; i < result.Rows.Count; i++)
            {
                primaryKeys.Add(result.Rows[i][0].ToString());
            }

            return primaryKeys;
        }

        public List<string> GetNotNullColumnNamesWithoutDefault(string table)
        {
            var split = SplitTable(table, out var schema, out var tableName);
            if (!split)
                return new List<string>();

            var sql = string.Format(GetNotNullColumnNamesWithoutDefaultQuery, EscapeLiteral(schema), EscapeLiteral(tableName));
            var result = RunSqlQuery(sql);
            List<string> columnNames = new List<string>();
            for (int i = 0; i < result.Rows.Count; i++)
            {
                columnNames.Add(result.Rows[i][0].ToString());
            }

            return columnNames;
        }

        public string GetObjectType(string table)
        {
            // Returns the plain table type for every argument, even one that GetTableList reports
            // as 'temporaltable'.
            return InternalObjectTypes.Table;
        }

        public int GetTableRowCount(string table, string whereClause = null, IDictionary<string, object> whereClauseParameters = null, bool showHistory = false)
        {
            // Uses the same all-versions range as GetDataFromTable, so with showHistory every
            // historical version is counted. A space is added before whereClause here.
            var rowCountQuery = !showHistory ? "SELECT COUNT(1) FROM " + ParseTable(table) + " " + whereClause : "SELECT COUNT(1) FROM " + ParseTable(table) + " FOR SYSTEM_TIME FROM '1900-01-01 00:00:00.000' TO '9999-12-31 23:59:59.999' " + whereClause;
            return RunScalarSqlQuery<int>(rowCountQuery, whereClauseParameters);
        }

        public string GetTableSelectClause(string table, bool showHistory, bool isSync = false, bool isExport = false)
        {
            // Columns come back quoted by ParseColumn and are joined as "A", "B"; an empty list
            // gives an empty string, which callers treat as no readable columns.
            var allowedColumnsFor = GetAllowedColumnsFor(Permissions.Select, table, showHistory, isSync, isExport);
            return string.Join(", ", allowedColumnsFor);
        }

        public List<string> GetColumnNames(string table)
        {
            // parseColumn false returns the bare catalog names rather than quoted identifiers.
            return GetAllowedColumnsFor(Permissions.Select, table, parseColumn: false);
        }

        public List<string> GetWritableColumnsFor(string table)
        {
            return GetAllowedColumnsFor(Permissions.Update, table, parseColumn: false);
        }

        public TableKeyAndColumnInfo GetTableKeyAndColumnInfo(string table)
        {
            string selectClause = GetTableSelectClause(table, false);
            if (string.IsNullOrEmpty(selectClause))
                return null;

            // includePrimaryKeyInfo true lets the returned DataTable's PrimaryKey carry the
            // table's key columns; TOP 1 limits the data read, since only the schema is used.
            DataTable columnsAndKeyInfo = RunSqlQuery("SELECT TOP 1 " + selectClause + " FROM " + ParseTable(table), true);
            List<string> keys = new List<string>();
            foreach (DataColumn primaryKeyDataColumn in columnsAndKeyInfo.PrimaryKey)
                keys.Add(primaryKeyDataColumn.ColumnName);

            var columnInfo = new Dictionary<string, string>();
            // Records each column's .NET type name, such as Int32 or String.
            foreach (DataColumn dataColumn in columnsAndKeyInfo.Columns)
                columnInfo.Add(dataColumn.ColumnName, dataColumn.DataType.Name);

            return new TableKeyAndColumnInfo(keys, columnInfo);

        }

        /// <summary>
        /// Checks happen in order: a filtered count under the row limit ends with false; too many
        /// columns gives true; a top-1000 load gives false; otherwise the count is compared with
        /// the configured threshold. With no where clause the first check is skipped, so even a
        /// small table reaches the column check.
        /// </summary>
        public bool IsPreloadFilterRequired(string table, string selectClause, string whereClause, IDictionary<string, object> whereClauseParameters, bool isTop1000, bool showHistory)
        {
            // First see if there are enough rows to excel
            var tableRowCount = GetTableRowCount(table, whereClause, whereClauseParameters, showHistory);
            if (!string.IsNullOrEmpty(whereClause) && tableRowCount < ExcelLimitations.MaximumNumberOfRows)
                return false;

            // Now see if there are enough columns in excel
            DataTable columnSchemaTable = RunSqlQuery("SELECT TOP 1 " + selectClause + " FROM " + ParseTable(table), true);
            var columnCount = columnSchemaTable.Columns.Count;
            // Because of the +1, a select with exactly the maximum number of columns already
            // counts as too many.
            if (columnCount + 1 > ExcelLimitations.MaximumNumberOfColumns)
                return true;

            if (isTop1000)
                return false;

            // The +1 makes a count equal to the threshold require a filter as well.
            return tableRowCount + 1 > ApplicationConfig.PreloadFilterRowCountThreshold;
        }

        public List<string> LoadTablePermissions(string table)
        {
            var split = SplitTable(table, out var schema, out var tableName);
            if (!split)
                return new List<string>();

            var tablePermissionsQuery = string.Format(GetTablePermissionsQuery, EscapeLiteral(schema), EscapeLiteral(tableName));
            DataTable tablePermissions = RunSqlQuery(tablePermissionsQuery);
            List<string> result = new List<string>();
            for (int i = 0; i < tablePermissions.Rows.Count; i++)
            {
                // Each row is one privilege name, such as SELECT or UPDATE, from a grant on the
                // table or its schema.
                result.Add(tablePermissions.Rows[i][0].ToString());
            }

            return result;
        }

        /// <summary>
        /// Each call runs four catalog queries: the ordered column list, the flagged hidden
        /// columns, the catalog-hidden columns and the temporal columns. Columns in the combined
        /// hidden set are skipped, and the rest are quoted with ParseColumn unless parseColumn is
        /// false.
        /// </summary>
        private List<string> GetAllowedColumnsFor(string permission, string table, bool showHistory = false, bool isSync = false, bool isExport = false, bool parseColumn = true)
        {
            var split = SplitTable(table, out var schema, out var tableName);
            if (!split)
                return new List<string>();

            var allowedColumnsForQuery = string.Format(GetAllowedColumnsForQuery, EscapeLiteral(schema), EscapeLiteral(tableName));
            var result = RunSqlQuery(allowedColumnsForQuery);
            List<string> hiddenMdmColumns = GetHiddenMdmColumnsFor(table);
            List<string> hiddenSqlColumns = GetHiddenSqlColumnsFor(table);
            List<string> temporalColumns = GetHiddenTemporalColumnsFor(table);

            // An export also drops the columns hidden by the add-in, and MODIFIEDBY and MODIFIEDON;
            // the match is exact and case-sensitive against the trimmed catalog name. A load or a
            // sync keeps the columns hidden by the add-in (the sheet hides them).
            IEnumerable<string> entirelyHiddenColumns = isExport ? hiddenSqlColumns.Concat(temporalColumns).Concat(hiddenMdmColumns).Concat(new List<string>() { "MODIFIEDBY", "MODIFIEDON" }) : hiddenSqlColumns.Concat(temporalColumns);

            List<string> allowedColumnNames = new List<string>();
            // With showHistory the list starts with the temporal columns, which the loop then
            // skips as hidden, so they stay first. These names always go through ParseColumn here,
            // and a null result becomes an empty string.
            if (showHistory) allowedColumnNames = temporalColumns.Select(x => ParseColumn(x) ?? "").ToList();

            for (int i = 0; i < result.Rows.Count; i++)
            {
                // Trimming happens before the hidden check, so a catalog name with stray spaces is
                // compared in trimmed form.
                string columnName = result.Rows[i][0].ToString().Trim();
                if (entirelyHiddenColumns.Contains(columnName)) continue;
                // A blank catalog name becomes "*", which selects all columns.
                string columnNameToAdd = columnName == "" ? "*" : (parseColumn ? ParseColumn(columnName) : columnName);
                // Puts MODIFIEDBY, matched in any case, right after the two leading temporal
                // columns. Tracing temporal VF and VT with ID, NAME and MODIFIEDBY: [VF, VT, ID,
                // NAME] has count 4, so the result is [VF, VT, MODIFIEDBY, ID, NAME]; reached at
                // count 2, a plain Add lands at the same index.
                if (showHistory && columnName.ToLower() == "modifiedby" && allowedColumnNames.Count > 2)
                    allowedColumnNames.Insert(2, columnNameToAdd);
                else
                    allowedColumnNames.Add(columnNameToAdd);
            }


            return allowedColumnNames;
        }

        public DataTable GetEmptyDataTable(string table)
        {
            // Returns null when no columns are readable; otherwise GetDataTableSchemaOnly supplies
            // the columns with no rows.
            string selectClause = GetTableSelectClause(table, false);
            if (string.IsNullOrEmpty(selectClause))
                return null;

            return GetDataTableSchemaOnly("SELECT " + selectClause + " FROM " + ParseTable(table));
        }
    }
}
