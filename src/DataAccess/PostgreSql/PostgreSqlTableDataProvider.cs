/*
 * Reads PostgreSQL table metadata and data for the model layer. Table names come from the listing
 * query as schema-qualified text, and metadata methods split them with SplitTable, returning an
 * empty result when that fails. The split parts are quoted with EscapeLiteral and placed into the
 * static query templates, which run through the base class's RunSqlQuery and RunScalarSqlQuery.
 * Column lists come from GetAllowedColumnsFor, which filters by a privilege bound as @permission.
 * GetTableSelectClause joins that list, and GetTableKeyAndColumnInfo and GetEmptyDataTable build
 * on that clause.
 */
using SyreRo.Model;
using System.Collections.Generic;
using System;
using System.Data;
using System.Linq;

namespace SyreRo.DataAccess.PostgreSql
{
    class PostgreSqlTableDataProvider : PostgreSqlProviderBase, ITableDataProvider
    {
        internal PostgreSqlTableDataProvider(MdmConnection conn, string database, bool throwExceptionOnError = false) : base(conn, database, throwExceptionOnError)
        {
        }

        /// <summary>
        /// Lists base tables only, so views are left out, outside the schemas in ExcludedSchemas,
        /// where a SELECT grant row names current_user as grantee. Each name is returned as schema
        /// || '.' || table and the list is sorted by that combined text.
        /// </summary>
        public static string GetTableListQuery => "SELECT t.table_schema || '.' || t.table_name AS SchemaTable " +
            "FROM information_schema.tables t " +
            "INNER JOIN information_schema.table_privileges tp " +
            "ON t.table_schema = tp.table_schema AND t.table_name  = tp.table_name " +
            "AND tp.privilege_type = 'SELECT' AND tp.grantee = current_user " +
            "WHERE t.table_type = 'BASE TABLE' AND t.table_schema NOT IN (" + ExcludedSchemas + ") " +
            "ORDER BY SchemaTable";

        /// <summary>
        /// The {0} and {1} placeholders are filled with values passed through EscapeLiteral, so a
        /// quote in a name is doubled rather than ending the literal. Only the columns on which the
        /// current user holds @permission (e.g. SELECT, UPDATE), on the table or the column, come back.
        /// </summary>
        public static string GetAllowedColumnsForQuery => "SELECT column_name " +
            "FROM information_schema.columns " +
            "WHERE table_schema = '{0}' AND table_name = '{1}' " +
            "AND has_column_privilege(quote_ident(table_schema) || '.' || quote_ident(table_name), column_name, @permission) " +
            "ORDER BY ordinal_position";

        /// <summary>
        /// Returns each privilege type granted on the table whose grantee row is current_user;
        /// LoadTablePermissions formats it with the escaped schema and table.
        /// </summary>
        public static string GetTablePermissionsQuery => "SELECT privilege_type " +
            "FROM information_schema.table_privileges " +
            "WHERE table_schema = '{0}' AND table_name = '{1}' AND grantee = current_user";

        /// <summary>
        /// Yields the schema name only when current_user owns that schema, and no row otherwise.
        /// </summary>
        public static string GetTableOwnerQuery => "SELECT schema_name " +
            "FROM information_schema.schemata " +
            "WHERE schema_name = '{0}' AND schema_owner = current_user";

        /// <summary>
        /// This query will be used for import purpose. It will check the number of columns
        /// for which there is no default value and is not null and is not an identity.
        /// </summary>
        public static string GetNotNullColumnNamesWithoutDefaultQuery => "SELECT column_name AS ColumnName " +
            "FROM information_schema.columns " +
            "WHERE table_schema = '{0}' AND table_name = '{1}' " +
            "AND is_nullable = 'NO' AND column_default IS NULL AND is_identity = 'NO'";

        /// <summary>
        /// IsTemporalTableColumn is always the text 'false', and IsComputed is 'true' only for
        /// generated-always columns, so both values can be read back with bool.Parse.
        /// </summary>
        public static string GetAllColumns => "SELECT column_name AS ColumnName, 'false' AS IsTemporalTableColumn, " +
            "CASE WHEN is_generated = 'ALWAYS' THEN 'true' else 'false' END AS IsComputed " +
            "FROM information_schema.columns " +
            "WHERE table_schema = '{0}' AND table_name = '{1}'";

        #region Public methods

        public List<string> GetTableList(out Dictionary<string, string> objectTypes)
        {
            DataTable tables = RunSqlQuery(GetTableListQuery, false, null);

            List<string> objects = new List<string>();

            objectTypes = new Dictionary<string, string>();

            // Schema
            for (int i = 0; i < tables.Rows.Count; i++)
            {
                string tableName = tables.Rows[i][0].ToString();

                objects.Add(tableName);
                // Every entry is tagged as a table, as the query returns base tables only.
                objectTypes.Add(tableName, InternalObjectTypes.Table);
            }

            return objects;
        }


        public List<ColumnInfo> GetColumnInformation(string table)
        {
            bool tableValid = SplitTable(table, out string schemaName, out string tableName);
            if (!tableValid)
                return new List<ColumnInfo>();

            // The schema and table parts fill {0} and {1}; quotes are doubled first so a name
            // cannot end the literal.
            string query = string.Format(GetAllColumns, EscapeLiteral(schemaName), EscapeLiteral(tableName));
            DataTable columns = RunSqlQuery(query, false, null);

            var columnInfos = new List<ColumnInfo>();
            foreach (DataRow row in columns.Rows)
            {
                var columnName = row["ColumnName"].ToString();
                // Always false here, since the query hard-codes that column.
                var isHistoryColumn = bool.Parse(row["IsTemporalTableColumn"].ToString());
                var isComputed = bool.Parse(row["IsComputed"].ToString());

                columnInfos.Add(new ColumnInfo(columnName, isHistoryColumn, isComputed));
            }

            return columnInfos;
        }



        public DataTable GetDataFromTable(string table, bool includePrimaryKeyInfo, string selectClause, string whereClause,
            IDictionary<string, object> whereClauseParameters, bool isTop1000, bool showHistory, string orderByClause = null)
        {
            string query = "SELECT " + selectClause + " FROM " + ParseTable(table) + whereClause;

            // The ORDER BY text goes after the WHERE text and before LIMIT, the order SQL
            // requires.
            if (!string.IsNullOrEmpty(orderByClause))
                query += " " + orderByClause;

            if (isTop1000)
                query += " LIMIT 1000";

            return RunSqlQuery(query, includePrimaryKeyInfo, whereClauseParameters);
        }


        /// <summary>
        /// Wraps both columns in double quotes, so they are matched case-sensitively, and GROUP BY
        /// makes each value or pair appear once. A null where clause simply adds nothing.
        /// </summary>
        public DataTable GetDistinctColumnValues(string table, string columnName, string whereClause = null,
            IDictionary<string, object> whereClauseParameters = null, string displayColumnName = null, bool isTop10 = false)
        {
            string limit10 = isTop10 ? "LIMIT 10" : string.Empty;

            string query = displayColumnName == null ?
                "SELECT \"" + columnName + "\" FROM " + ParseTable(table) + " " + whereClause + " GROUP BY \"" + columnName + "\" " + limit10 :
                "SELECT \"" + columnName + "\",\"" + displayColumnName + "\" FROM " + ParseTable(table) + " " + whereClause + " GROUP BY \"" + columnName + "\",\"" + displayColumnName + "\" " + limit10;

            return RunSqlQuery(query, false, whereClauseParameters);
        }


        /// <summary>
        /// All three hidden-column lookups return empty lists, so GetAllowedColumnsFor hides
        /// nothing through them here.
        /// </summary>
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


        /// <summary>
        /// History primary keys have no PostgreSQL support and always throw.
        /// </summary>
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
            bool tableValid = SplitTable(table, out string schemaName, out string tableName);
            if (!tableValid)
                return new List<string>();

            string query = string.Format(GetNotNullColumnNamesWithoutDefaultQuery, EscapeLiteral(schemaName), EscapeLiteral(tableName));
            var result = RunSqlQuery(query, false, null);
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
            // With showHistory the count is 0 and no query runs.
            if (showHistory)
                return 0;
            return RunScalarSqlQuery<int>("SELECT COUNT(1) FROM " + ParseTable(table) + " " + whereClause, whereClauseParameters);
        }


        /// <summary>
        /// Yields an empty string when the name does not split or no column is allowed;
        /// GetTableKeyAndColumnInfo and GetEmptyDataTable test for that.
        /// </summary>
        public string GetTableSelectClause(string table, bool showHistory, bool isSync = false, bool isExport = false)
        {
            List<string> columns = GetAllowedColumnsFor(Permissions.Select, table, showHistory, isSync, isExport);
            return string.Join(", ", columns);
        }

        /// <summary>
        /// parseColumn is false here, so names come back as stored, not passed through ParseColumn
        /// as the select clause's names are.
        /// </summary>
        public List<string> GetColumnNames(string table)
        {
            return GetAllowedColumnsFor(Permissions.Select, table, false, false, false, false);
        }

        /// <summary>
        /// Same lookup with the Update privilege, giving the columns the user may change.
        /// </summary>
        public List<string> GetWritableColumnsFor(string table)
        {
            return GetAllowedColumnsFor(Permissions.Update, table, false, false, false, false);
        }


        public TableKeyAndColumnInfo GetTableKeyAndColumnInfo(string table)
        {
            string selectClause = GetTableSelectClause(table, false);
            if (string.IsNullOrEmpty(selectClause))
                return null;

            // A single row is enough, because includePrimaryKeyInfo lets dt.PrimaryKey report the
            // key columns and each DataColumn carries its type.
            var dt = RunSqlQuery("SELECT " + selectClause + " FROM " + ParseTable(table) + " limit 1", true, null);
            var keys = new List<string>();
            foreach (DataColumn key in dt.PrimaryKey)
                keys.Add(key.ColumnName);

            var columnDataTypes = new Dictionary<string, string>();
            // The type is the .NET type name, for example Int32 for an integer column.
            foreach (DataColumn column in dt.Columns)
                columnDataTypes.Add(column.ColumnName, column.DataType.Name);

            return new TableKeyAndColumnInfo(keys, columnDataTypes);
        }


        public bool IsPreloadFilterRequired(string table, string selectClause, string whereClause,
            IDictionary<string, object> whereClauseParameters, bool isTop1000, bool showHistory)
        {
            // The count honours the where clause and its parameters, but the one-row query below
            // uses neither.
            int rowCount = GetTableRowCount(table, whereClause, whereClauseParameters, showHistory);
            // A filtered result that already fits within the Excel row limit needs no preload
            // filter.
            if (!string.IsNullOrEmpty(whereClause) && rowCount < ExcelLimitations.MaximumNumberOfRows)
                return false;

            var dt = RunSqlQuery("SELECT " + selectClause + " FROM " + ParseTable(table) + " limit 1", true, null);
            int columnCount = dt.Columns.Count;

            // True when one more than the column count exceeds the Excel column limit, even for a
            // top-1000 view.
            if (columnCount + 1 > ExcelLimitations.MaximumNumberOfColumns)
                return true;

            if (isTop1000)
                return false;

            // True once the count reaches the threshold: with a threshold of 5000, 4999 rows give
            // false and 5000 give true.
            return rowCount + 1 > ApplicationConfig.PreloadFilterRowCountThreshold;
        }


        public List<string> LoadTablePermissions(string table)
        {
            bool tableValid = SplitTable(table, out string schemaName, out string tableName);
            if (!tableValid)
                return new List<string>();

            // Collects the privileges granted directly to current_user on the table.
            string query = string.Format(GetTablePermissionsQuery, EscapeLiteral(schemaName), EscapeLiteral(tableName));
            var result = RunSqlQuery(query, false, null);
            var permissions = new List<string>();
            for (int i = 0; i < result.Rows.Count; i++)
            {
                permissions.Add(result.Rows[i][0].ToString());
            }

            // Only the schema is checked; owning it adds CreateAny to the list.
            query = string.Format(GetTableOwnerQuery, EscapeLiteral(schemaName));
            var owner = RunScalarSqlQuery<string>(query);
            // Ordinal comparison, so the owner query must return the schema name with exactly the
            // same case.
            if (owner == schemaName)
                permissions.Add(Permissions.CreateAny);

            return permissions;
        }

        #endregion

        #region Private methods
        /// <summary>
        /// Returns all allowed MDM columns or SQL column (columns which we have permission to insert / update)
        /// for the given table
        /// </summary>
        /// <returns>empty list if the table name is invalid</returns>
        private List<string> GetAllowedColumnsFor(string permission, string table,
            bool showHistory = false, bool isSync = false, bool isExport = false, bool parseColumn = true)
        {
            bool tableValid = SplitTable(table, out string schemaName, out string tableName);
            if (!tableValid)
                return new List<string>();

            string query = string.Format(GetAllowedColumnsForQuery, EscapeLiteral(schemaName), EscapeLiteral(tableName));
            // The privilege is bound as a parameter rather than formatted into the text, and
            // has_column_privilege accepts a grant on the table or on the column.
            DataTable columns = RunSqlQuery(query, false, new Dictionary<string, object> { { "@permission", permission } });

            var hiddenMdmColumns = GetHiddenMdmColumnsFor(table);
            var hiddenTemporalColumns = GetHiddenTemporalColumnsFor(table);
            // Exporting also leaves out ModifiedBy and ModifiedOn, in any case, as a name created
            // unquoted is stored in lower case.
            IEnumerable<string> hiddenColumns = isExport
                ? hiddenTemporalColumns.Concat(new List<string> { "ModifiedBy", "ModifiedOn" })
                : hiddenTemporalColumns;

            var allowedColumns = new List<string>();
            // For history the list starts with the temporal columns, which are empty here, so it
            // starts empty.
            if (showHistory)
                allowedColumns = hiddenTemporalColumns.Select(x => ParseColumn(x) ?? "").ToList();

            for (int i = 0; i < columns.Rows.Count; i++)
            {
                // Trimmed so the hidden-name comparison is not thrown off by surrounding spaces.
                string columnName = columns.Rows[i][0].ToString().Trim();

                // if allowed and we do not wish to hide this column
                if (!hiddenColumns.Contains(columnName, StringComparer.OrdinalIgnoreCase))
                {
                    // An empty name becomes "*".
                    string columnToAdd = columnName == "" ? "*" : (parseColumn ? ParseColumn(columnName) : columnName);
                    // For history, modifiedby moves to index 2 once more than two columns are
                    // collected; with [a, b, c] it yields [a, b, modifiedby, c].
                    if (showHistory && columnName.ToLower() == "modifiedby" && allowedColumns.Count > 2)
                        allowedColumns.Insert(2, columnToAdd);
                    else
                        allowedColumns.Add(columnToAdd);
                }
            }

            return allowedColumns;
        }

        /// <summary>
        /// Doubles each single quote, so a'b becomes a''b; a null value stays null.
        /// </summary>
        private static string EscapeLiteral(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Returns null when no column can be selected; otherwise passes the full SELECT to
        /// GetDataTableSchemaOnly for the table's columns without reading rows.
        /// </summary>
        public DataTable GetEmptyDataTable(string table)
        {
            string selectClause = GetTableSelectClause(table, false);
            if (string.IsNullOrEmpty(selectClause))
                return null;

            return GetDataTableSchemaOnly("SELECT " + selectClause + " FROM " + ParseTable(table));
        }
        #endregion
    }
}
