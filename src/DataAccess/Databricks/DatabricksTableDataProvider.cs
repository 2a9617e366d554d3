using SyreRo.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace SyreRo.DataAccess.Databricks
{
    /// <summary>
    /// Table access for Databricks. Object names are "schema.table" strings inside the catalog of
    /// the connection, and every object listed here is reported as a plain table. Databricks has
    /// no system-versioned tables, so there is no history to show.
    /// </summary>
    class DatabricksTableDataProvider : DatabricksProviderBase, ITableDataProvider
    {
        internal DatabricksTableDataProvider(MdmConnection conn, string database, bool throwExceptionOnError = false) : base(conn, database, throwExceptionOnError)
        {
        }

        /// <summary>
        /// Lists the managed and external tables of the catalog. Unity Catalog's information
        /// schema only shows the tables the user has privileges on. Each row is one
        /// "schema.table" string, sorted by that string.
        /// </summary>
        public static string GetTableListQuery => "SELECT table_schema || '.' || table_name AS SchemaTable " +
            "FROM information_schema.tables " +
            "WHERE table_type IN ('MANAGED', 'EXTERNAL') AND table_schema <> 'information_schema' " +
            "ORDER BY SchemaTable";

        public static string GetAllowedColumnsForQuery => "SELECT column_name " +
            "FROM information_schema.columns " +
            "WHERE table_schema = @schemaName AND table_name = @tableName " +
            "ORDER BY ordinal_position";

        /// <summary>
        /// The privileges of the current user on the table, granted to the user or to one of the
        /// user's groups, directly or inherited from the schema or catalog.
        /// </summary>
        public static string GetTablePermissionsQuery => "SELECT privilege_type " +
            "FROM information_schema.table_privileges " +
            "WHERE table_schema = @schemaName AND table_name = @tableName " +
            "AND (grantee = current_user() OR is_account_group_member(grantee))";

        /// <summary>
        /// 1 when the current user owns the table, otherwise 0.
        /// </summary>
        public static string GetTableOwnerQuery => "SELECT COUNT(1) " +
            "FROM information_schema.tables " +
            "WHERE table_schema = @schemaName AND table_name = @tableName AND table_owner = current_user()";

        /// <summary>
        /// This query will be used for import purpose. It will check the number of columns
        /// for which there is no default value and is not null and is not an identity.
        /// </summary>
        public static string GetNotNullColumnNamesWithoutDefaultQuery => "SELECT column_name AS ColumnName " +
            "FROM information_schema.columns " +
            "WHERE table_schema = @schemaName AND table_name = @tableName " +
            "AND is_nullable = 'NO' AND column_default IS NULL AND is_identity = 'NO'";

        /// <summary>
        /// Databricks has no temporal table columns, so the query always returns 'false' for
        /// IsTemporalTableColumn; generated columns count as computed.
        /// </summary>
        public static string GetAllColumns => "SELECT column_name AS ColumnName, 'false' AS IsTemporalTableColumn, " +
            "CASE WHEN is_generated = 'ALWAYS' THEN 'true' ELSE 'false' END AS IsComputed " +
            "FROM information_schema.columns " +
            "WHERE table_schema = @schemaName AND table_name = @tableName";

        #region Public methods

        public List<string> GetTableList(out Dictionary<string, string> objectTypes)
        {
            DataTable tables = RunSqlQuery(GetTableListQuery, false, null);

            List<string> objects = new List<string>();

            objectTypes = new Dictionary<string, string>();

            for (int i = 0; i < tables.Rows.Count; i++)
            {
                string tableName = tables.Rows[i][0].ToString();

                objects.Add(tableName);
                objectTypes.Add(tableName, InternalObjectTypes.Table);
            }

            return objects;
        }

        public List<ColumnInfo> GetColumnInformation(string table)
        {
            if (!SplitTable(table, out string schemaName, out string tableName))
                return new List<ColumnInfo>();

            DataTable columns = RunSqlQuery(GetAllColumns, false, GetTableParameters(schemaName, tableName));

            var columnInfos = new List<ColumnInfo>();
            foreach (DataRow row in columns.Rows)
            {
                var columnName = row["ColumnName"].ToString();
                var isHistoryColumn = bool.Parse(row["IsTemporalTableColumn"].ToString());
                var isComputed = bool.Parse(row["IsComputed"].ToString());

                columnInfos.Add(new ColumnInfo(columnName, isHistoryColumn, isComputed));
            }

            return columnInfos;
        }

        public DataTable GetDataFromTable(string table, bool includePrimaryKeyInfo, string selectClause, string whereClause,
            IDictionary<string, object> whereClauseParameters, bool isTop1000, bool showHistory, string orderByClause = null)
        {
            // The where clause is appended with no space before it, so callers must pass it with
            // its own leading space, or pass null or an empty string.
            string query = "SELECT " + selectClause + " FROM " + ParseTable(table) + whereClause;

            if (!string.IsNullOrEmpty(orderByClause))
                query += " " + orderByClause;

            // LIMIT has to come after any ORDER BY.
            if (isTop1000)
                query += " LIMIT 1000";

            return RunSqlQuery(query, includePrimaryKeyInfo, whereClauseParameters);
        }

        public DataTable GetDistinctColumnValues(string table, string columnName, string whereClause = null,
            IDictionary<string, object> whereClauseParameters = null, string displayColumnName = null, bool isTop10 = false)
        {
            string limit10 = isTop10 ? "LIMIT 10" : string.Empty;

            // GROUP BY over the selected columns yields the distinct values, or the distinct pairs
            // when a display column is given.
            string columns = displayColumnName == null ? ParseColumn(columnName) : ParseColumn(columnName) + "," + ParseColumn(displayColumnName);
            string query = "SELECT " + columns + " FROM " + ParseTable(table) + " " + whereClause + " GROUP BY " + columns + " " + limit10;

            return RunSqlQuery(query, false, whereClauseParameters);
        }

        public List<string> GetHiddenMdmColumnsFor(string table)
        {
            return new List<string>();
        }

        public List<string> GetHiddenSqlColumnsFor(string table)
        {
            return new List<string>();
        }

        public List<string> GetHiddenTemporalColumnsFor(string table)
        {
            return new List<string>();
        }

        public List<string> GetHistoryTablePrimaryKeys(string table, bool isAsOf)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// This query will be used for import purpose. It will check the number of columns
        /// for which there is no default value.
        /// </summary>
        /// <returns>List of column names</returns>
        public List<string> GetNotNullColumnNamesWithoutDefault(string table)
        {
            if (!SplitTable(table, out string schemaName, out string tableName))
                return new List<string>();

            var result = RunSqlQuery(GetNotNullColumnNamesWithoutDefaultQuery, false, GetTableParameters(schemaName, tableName));
            var notNullColumnsWithoutDefault = new List<string>();
            for (int i = 0; i < result.Rows.Count; i++)
            {
                notNullColumnsWithoutDefault.Add(result.Rows[i][0].ToString());
            }
            return notNullColumnsWithoutDefault;
        }

        public string GetObjectType(string table)
        {
            return InternalObjectTypes.Table;
        }

        public int GetTableRowCount(string table, string whereClause = null, IDictionary<string, object> whereClauseParameters = null,
            bool showHistory = false)
        {
            // There is no history on Databricks, so showHistory reports 0 rows.
            if (showHistory)
                return 0;
            return RunScalarSqlQuery<int>("SELECT COUNT(1) FROM " + ParseTable(table) + " " + whereClause, whereClauseParameters);
        }

        public string GetTableSelectClause(string table, bool showHistory, bool isSync = false, bool isExport = false)
        {
            List<string> columns = GetAllowedColumnsFor(Permissions.Select, table, showHistory, isSync, isExport);
            return string.Join(", ", columns);
        }

        public List<string> GetColumnNames(string table)
        {
            return GetAllowedColumnsFor(Permissions.Select, table, false, false, false, false);
        }

        public List<string> GetWritableColumnsFor(string table)
        {
            return GetAllowedColumnsFor(Permissions.Update, table, false, false, false, false);
        }

        public TableKeyAndColumnInfo GetTableKeyAndColumnInfo(string table)
        {
            string selectClause = GetTableSelectClause(table, false);
            if (string.IsNullOrEmpty(selectClause))
                return null;

            // "LIMIT 1" fetches the column schema and key info while reading at most one row.
            var dt = RunSqlQuery("SELECT " + selectClause + " FROM " + ParseTable(table) + " LIMIT 1", true, null);
            var keys = new List<string>();
            foreach (DataColumn key in dt.PrimaryKey)
                keys.Add(key.ColumnName);

            var columnDataTypes = new Dictionary<string, string>();
            foreach (DataColumn column in dt.Columns)
                columnDataTypes.Add(column.ColumnName, column.DataType.Name);

            return new TableKeyAndColumnInfo(keys, columnDataTypes);
        }

        /// <summary>
        /// Returns true when loading should first ask the user for a filter.
        /// </summary>
        public bool IsPreloadFilterRequired(string table, string selectClause, string whereClause,
            IDictionary<string, object> whereClauseParameters, bool isTop1000, bool showHistory)
        {
            int rowCount = GetTableRowCount(table, whereClause, whereClauseParameters, showHistory);
            // A where clause that already keeps the row count under Excel's row limit needs no
            // further filter, and the column check is skipped.
            if (!string.IsNullOrEmpty(whereClause) && rowCount < ExcelLimitations.MaximumNumberOfRows)
                return false;

            var dt = RunSqlQuery("SELECT " + selectClause + " FROM " + ParseTable(table) + " LIMIT 1", true, null);
            int columnCount = dt.Columns.Count;

            // The +1 leaves room for one extra sheet column.
            if (columnCount + 1 > ExcelLimitations.MaximumNumberOfColumns)
                return true;

            if (isTop1000)
                return false;

            // The +1 leaves room for a header row.
            return rowCount + 1 > ApplicationConfig.PreloadFilterRowCountThreshold;
        }

        /// <summary>
        /// Unity Catalog privileges in the names the add-in checks: MODIFY allows update, insert
        /// and delete, ALL PRIVILEGES everything; the owner of the table may also change its
        /// settings (CREATE ANY).
        /// </summary>
        public List<string> LoadTablePermissions(string table)
        {
            if (!SplitTable(table, out string schemaName, out string tableName))
                return new List<string>();

            var result = RunSqlQuery(GetTablePermissionsQuery, false, GetTableParameters(schemaName, tableName));
            var permissions = new List<string>();
            for (int i = 0; i < result.Rows.Count; i++)
            {
                switch (result.Rows[i][0].ToString())
                {
                    case "SELECT":
                        permissions.Add(Permissions.Select);
                        break;
                    case "MODIFY":
                        permissions.AddRange(new[] { Permissions.Update, Permissions.Insert, Permissions.Delete });
                        break;
                    case "ALL PRIVILEGES":
                        permissions.AddRange(new[] { Permissions.Select, Permissions.Update, Permissions.Insert, Permissions.Delete });
                        break;
                }
            }

            if (RunScalarSqlQuery<int>(GetTableOwnerQuery, GetTableParameters(schemaName, tableName)) > 0)
                permissions.Add(Permissions.CreateAny);

            return permissions.Distinct().ToList();
        }

        public DataTable GetEmptyDataTable(string table)
        {
            // Returns null when no columns can be read, which matches GetTableKeyAndColumnInfo.
            string selectClause = GetTableSelectClause(table, false);
            if (string.IsNullOrEmpty(selectClause))
                return null;

            return GetDataTableSchemaOnly("SELECT " + selectClause + " FROM " + ParseTable(table));
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Returns all columns of the table, in table order; export leaves out ModifiedBy and
        /// ModifiedOn.
        /// </summary>
        /// <returns>empty list if the table name is invalid</returns>
        private List<string> GetAllowedColumnsFor(string permission, string table,
            bool showHistory = false, bool isSync = false, bool isExport = false, bool parseColumn = true)
        {
            if (!SplitTable(table, out string schemaName, out string tableName))
                return new List<string>();

            DataTable columns = RunSqlQuery(GetAllowedColumnsForQuery, false, GetTableParameters(schemaName, tableName));

            IEnumerable<string> hiddenColumns = isExport
                ? new List<string> { "ModifiedBy", "ModifiedOn" }
                : new List<string>();

            var allowedColumns = new List<string>();
            for (int i = 0; i < columns.Rows.Count; i++)
            {
                string columnName = columns.Rows[i][0].ToString().Trim();

                if (!hiddenColumns.Contains(columnName))
                    allowedColumns.Add(columnName == "" ? "*" : (parseColumn ? ParseColumn(columnName) : columnName));
            }

            return allowedColumns;
        }

        /// <summary>
        /// The schema and table parameters of the table queries.
        /// </summary>
        private static Dictionary<string, object> GetTableParameters(string schemaName, string tableName)
        {
            return new Dictionary<string, object> { { "@schemaName", schemaName }, { "@tableName", tableName } };
        }

        #endregion
    }
}
