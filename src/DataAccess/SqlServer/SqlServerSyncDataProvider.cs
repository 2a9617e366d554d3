/*
 * Generates and runs the T-SQL that syncs one SQL Server table from a JSON array of rows, and
 * reads the catalog data those statements need. GetSyncTableIndexInfo lists tables with a usable
 * unique index. GetUniqueKeyColumnNames and GetSyncColumnInfo turn an index and a table into the
 * key names and column list that every Build method takes. The Build methods return SQL text in
 * which the target is aliased T and the payload S. The Execute methods run that text with the JSON
 * bound to @Json. No state is kept between calls apart from the connection held by the base class.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using SyreRo.Model;
using SyreRo.Model.SyncData;

namespace SyreRo.DataAccess.SqlServer
{
    /// <summary>
    /// Sync of SQL Server tables: the rows arrive as a JSON array (parameter @Json) and are read
    /// with OPENJSON, then compared with the target table on a unique key.
    /// </summary>
    internal class SqlServerSyncDataProvider : SqlServerProviderBase, ISyncDataProvider
    {
        /// <summary>
        /// Key columns of a unique index, in key order. Index names are unique per table only, so
        /// the columns of the first table having such an index are taken.
        /// </summary>
        public static string GetUniqueKeyColumnNamesQuery =>
            "SELECT C.name AS ColumnName " +
            "FROM sys.indexes I " +
            "INNER JOIN sys.index_columns IC ON I.object_id = IC.object_id AND I.index_id = IC.index_id " +
            "INNER JOIN sys.columns C ON IC.object_id = C.object_id AND IC.column_id = C.column_id " +
            "WHERE I.name = @indexName AND I.is_unique = 1 AND IC.is_included_column = 0 " +
            "AND I.object_id = (SELECT MIN(UI.object_id) FROM sys.indexes UI WHERE UI.name = @indexName AND UI.is_unique = 1) " +
            "ORDER BY IC.key_ordinal";

        /// <summary>
        /// Computed columns, period (generated always) columns, rowversion columns and columns
        /// defaulting to the current user are left out because the database fills them.
        /// </summary>
        public static string GetSyncColumnInformationQuery =>
            "SELECT C.name AS ColumnName, C.column_id AS OrdinalPosition, " +
            "COALESCE(TYPE_NAME(C.system_type_id), TYPE_NAME(C.user_type_id)) AS DataType, " +
            "CASE WHEN TYPE_NAME(C.system_type_id) IN ('char', 'varchar', 'binary', 'varbinary') THEN C.max_length " +
            "WHEN TYPE_NAME(C.system_type_id) IN ('nchar', 'nvarchar') THEN CASE WHEN C.max_length = -1 THEN -1 ELSE C.max_length / 2 END " +
            "ELSE NULL END AS CharacterMaximumLength, " +
            "CASE WHEN TYPE_NAME(C.system_type_id) IN ('decimal', 'numeric') THEN CAST(C.precision AS int) ELSE NULL END AS NumericPrecision, " +
            "CASE WHEN TYPE_NAME(C.system_type_id) IN ('decimal', 'numeric') THEN CAST(C.scale AS int) ELSE NULL END AS NumericScale, " +
            "C.is_identity AS IsIdentity, C.is_nullable AS IsNullable " +
            "FROM sys.columns C " +
            "LEFT JOIN sys.default_constraints D ON C.default_object_id = D.object_id " +
            "WHERE C.object_id = OBJECT_ID(@table) AND C.is_computed = 0 AND C.system_type_id <> 189 {0}" +
            "AND (D.definition IS NULL OR D.definition NOT IN ('(suser_sname())', '(suser_name())', '(user_name())', '(original_login())', '(current_user)')) " +
            "ORDER BY C.column_id";

        /// <summary>
        /// A candidate key may contain only ordinary (not identity, not computed) columns, and
        /// tables with a foreign key that references an identity column get no key. The outer
        /// LEFT JOIN still lists tables without a valid key, with a NULL IndexName. {0} to {3}
        /// take the optional filters, each of which ends in a space.
        /// </summary>
        public static string GetSyncTableIndexInformationQuery =>
            "WITH ObjectWithIdentityColumnReference AS ( " +
            "SELECT FKC.parent_object_id AS ParentObjectId FROM sys.foreign_key_columns FKC " +
            "INNER JOIN sys.columns C ON FKC.referenced_object_id = C.object_id AND FKC.referenced_column_id = C.column_id " +
            "WHERE C.is_identity = 1 GROUP BY FKC.parent_object_id ), " +
            "TablesWithValidComparisonKey AS ( " +
            "SELECT I.object_id AS TableObjectId, I.name AS IndexName FROM sys.indexes I " +
            "INNER JOIN sys.index_columns IC ON I.object_id = IC.object_id AND I.index_id = IC.index_id " +
            "INNER JOIN sys.columns C ON IC.object_id = C.object_id AND IC.column_id = C.column_id " +
            "LEFT JOIN ObjectWithIdentityColumnReference OCR ON OCR.ParentObjectId = I.object_id " +
            "WHERE I.is_unique = 1 AND I.has_filter = 0 AND IC.is_included_column = 0 AND OCR.ParentObjectId IS NULL " +
            "GROUP BY I.object_id, I.name " +
            "HAVING MAX(CASE WHEN C.is_identity = 1 OR C.is_computed = 1 THEN 1 ELSE 0 END) = 0 ) " +
            "SELECT S.name AS SchemaName, T.name AS TableName, TCK.IndexName " +
            "FROM sys.tables T INNER JOIN sys.schemas S ON T.schema_id = S.schema_id " +
            "LEFT JOIN TablesWithValidComparisonKey TCK ON T.object_id = TCK.TableObjectId " +
            "WHERE T.is_ms_shipped = 0 {0}{1}{2}{3}" +
            "ORDER BY S.name, T.name, TCK.IndexName";

        /// <summary>
        /// Gives one row per distinct pair of referencing table and referenced table, each as
        /// "schema.table". The GROUP BY folds several foreign keys between the same two tables into
        /// one row. A self-referencing table gives a pair with the same name on both sides.
        /// </summary>
        public static string GetForeignKeyTableReferenceMappingQuery =>
            "SELECT SCHEMA_NAME(FT.schema_id) + '.' + FT.name AS FK_SchemaTable, SCHEMA_NAME(PT.schema_id) + '.' + PT.name AS PK_SchemaTable " +
            "FROM sys.foreign_keys FK " +
            "INNER JOIN sys.tables FT ON FK.parent_object_id = FT.object_id " +
            "INNER JOIN sys.tables PT ON FK.referenced_object_id = PT.object_id " +
            "GROUP BY FT.schema_id, FT.name, PT.schema_id, PT.name";

        /// <summary>
        /// Lists user tables by schema and name without index data. {0} to {2} take the history,
        /// schema and temporal filters, each empty or ending in a space, like the index query.
        /// </summary>
        public static string GetExportTableInformationQuery =>
            "SELECT S.name AS SchemaName, T.name AS TableName " +
            "FROM sys.tables T INNER JOIN sys.schemas S ON T.schema_id = S.schema_id " +
            "WHERE T.is_ms_shipped = 0 {0}{1}{2}" +
            "ORDER BY S.name, T.name";

        /// <summary>
        /// The database name handed to the base class is taken from the connection itself;
        /// throwExceptionOnError is only passed on.
        /// </summary>
        internal SqlServerSyncDataProvider(MdmConnection connection, bool throwExceptionOnError = false) : base(connection, connection.Database, throwExceptionOnError)
        {
        }

        public MergeResult ExecuteDeleteTableQuery(string query, string json)
        {
            int nrOfDeletions = RunSqlQueryWithoutResult(query, GetJsonParameter(json));
            return new MergeResult() { NrOfDeletions = nrOfDeletions };
        }

        public DataTable ExecuteDeltaTableQuery(string query, string json)
        {
            // The table has a MergeAction column followed by the table's columns in ordinal order,
            // as produced by BuildDeltaStatement.
            return RunSqlQuery(query, false, GetJsonParameter(json));
        }

        public MergeResult ExecuteImportTableQuery(string query, string json)
        {
            // The column names read below match the final SELECT of BuildImportStatement and also
            // the single row of BuildRowCountStatement, so either statement's result can be read
            // here.
            DataTable result = RunSqlQuery(query, false, GetJsonParameter(json));
            // Only a single result row is read as counts; anything else gives null.
            if (result != null && result.Rows.Count == 1)
            {
                return new MergeResult()
                {
                    NrOfNew = Convert.ToInt32(result.Rows[0]["NrOfNew"]),
                    NrOfChangingUpdates = Convert.ToInt32(result.Rows[0]["NrOfChangingUpdates"]),
                    NrOfDeletions = Convert.ToInt32(result.Rows[0]["NrOfDeletions"])
                };
            }

            return null;
        }

        /// <summary>
        /// A list of pairs is returned instead of a dictionary because one table can reference
        /// several others, so the same key can occur more than once.
        /// </summary>
        public List<KeyValuePair<string, string>> GetForeignKeyTableReferenceMapping()
        {
            // This query has no parameters, so the overload without a parameter dictionary is
            // used.
            DataTable dataTable = RunSqlQuery(GetForeignKeyTableReferenceMappingQuery);
            var list = new List<KeyValuePair<string, string>>();

            foreach (DataRow row in dataTable.Rows)
            {
                list.Add(new KeyValuePair<string, string>(row["FK_SchemaTable"].ToString(), row["PK_SchemaTable"].ToString()));
            }

            return list;
        }

        /// <summary>
        /// Returns the columns the sync writes, ordered by column_id; columns the database fills
        /// itself are already removed by the query.
        /// </summary>
        public List<SyncColumnInfo> GetSyncColumnInfo(string table)
        {
            // generated_always_type (period columns) exists from SQL Server 2016 on.
            string query = string.Format(GetSyncColumnInformationQuery, SupportsSystemVersioning() ? "AND C.generated_always_type = 0 " : string.Empty);
            // The parsed table name is sent as a parameter and resolved by OBJECT_ID. A name that
            // does not resolve gives NULL, matches no column and so yields an empty list.
            DataTable dataTable = RunSqlQuery(query, false, new Dictionary<string, object> { { "@table", ParseTable(table) } });

            var syncColumnInfoList = new List<SyncColumnInfo>();

            foreach (DataRow row in dataTable.Rows)
            {
                var columnName = row["ColumnName"].ToString();
                var ordinalPosition = Convert.ToInt32(row["OrdinalPosition"]);
                var dataType = row["DataType"].ToString();
                // The query already converts nchar and nvarchar byte lengths to characters
                // (max_length 100 becomes 50) and keeps -1 for max; other types give NULL, which
                // stays null here.
                int? characterMaximumLength = row["CharacterMaximumLength"] != DBNull.Value ? Convert.ToInt32(row["CharacterMaximumLength"]) : null;
                int? numericPrecision = row["NumericPrecision"] != DBNull.Value ? Convert.ToInt32(row["NumericPrecision"]) : null;
                int? numericScale = row["NumericScale"] != DBNull.Value ? Convert.ToInt32(row["NumericScale"]) : null;
                // is_identity and is_nullable are bit columns, so Convert.ToBoolean maps 1 and 0
                // to true and false.
                bool isIdentity = Convert.ToBoolean(row["IsIdentity"]);
                bool isNullable = Convert.ToBoolean(row["IsNullable"]);

                // Each entry is tagged as SQL Server, and its SmartDefault and its own OPENJSON
                // column definition are later used by GetUniqueKeyJoinClause and
                // GetColumnNamesWithDataType.
                syncColumnInfoList.Add(new SyncColumnInfo(ServerType.SQLServer, columnName, ordinalPosition, dataType, characterMaximumLength, numericPrecision, numericScale, isIdentity, isNullable));
            }

            return syncColumnInfoList;
        }

        /// <summary>
        /// A table with several valid unique indexes gives one entry per index. A table with none
        /// gives a single entry from the outer LEFT JOIN.
        /// </summary>
        public List<SyncTableIndexInfo> GetSyncTableIndexInfo(bool temporalTablesOnly, string optionalTableName, string optionalSchemaName = null)
        {
            // Empty or null filters add nothing; history tables of system-versioned tables are never listed.
            var parameters = new Dictionary<string, object>();
            bool supportsSystemVersioning = SupportsSystemVersioning();
            string historyTableFilter = supportsSystemVersioning ? "AND T.temporal_type <> 1 " : string.Empty;
            // AddFilter registers a parameter only when its filter is used, so the dictionary
            // never holds a parameter that the query text lacks.
            string schemaNameFilter = AddFilter(parameters, "AND S.name = @schemaName ", "@schemaName", optionalSchemaName);
            string tableNameFilter = AddFilter(parameters, "AND T.name = @tableName ", "@tableName", optionalTableName);
            // On servers without system versioning temporalTablesOnly has no effect and all user
            // tables are listed.
            string temporalTableFilter = temporalTablesOnly && supportsSystemVersioning ? "AND T.temporal_type = 2 " : string.Empty;
            // The arguments must keep the order of the placeholders {0} to {3}. With only schema
            // "dbo" given on a newer server, the WHERE becomes "T.is_ms_shipped = 0 AND
            // T.temporal_type <> 1 AND S.name = @schemaName ORDER BY ...".
            string query = string.Format(GetSyncTableIndexInformationQuery, historyTableFilter, schemaNameFilter, tableNameFilter, temporalTableFilter);
            DataTable dataTable = RunSqlQuery(query, false, parameters);

            var syncTableIndexInfoList = new List<SyncTableIndexInfo>();

            foreach (DataRow row in dataTable.Rows)
            {
                // A table without a valid key has a NULL IndexName, which arrives as DBNull; its
                // ToString gives an empty string.
                syncTableIndexInfoList.Add(new SyncTableIndexInfo(row["SchemaName"].ToString(), row["TableName"].ToString(), row["IndexName"].ToString()));
            }

            return syncTableIndexInfoList;
        }

        /// <summary>
        /// Same filtering as GetSyncTableIndexInfo without the table-name filter and without the
        /// index lookup.
        /// </summary>
        public List<ExportTableInfo> GetExportTableInfo(bool temporalTablesOnly, string optionalSchemaName = null)
        {
            var parameters = new Dictionary<string, object>();
            bool supportsSystemVersioning = SupportsSystemVersioning();
            string historyTableFilter = supportsSystemVersioning ? "AND T.temporal_type <> 1 " : string.Empty;
            string schemaNameFilter = AddFilter(parameters, "AND S.name = @schemaName ", "@schemaName", optionalSchemaName);
            string temporalTableFilter = temporalTablesOnly && supportsSystemVersioning ? "AND T.temporal_type = 2 " : string.Empty;
            // Only three placeholders exist in this query, so the arguments must keep the order
            // history, schema, temporal.
            string query = string.Format(GetExportTableInformationQuery, historyTableFilter, schemaNameFilter, temporalTableFilter);
            DataTable dataTable = RunSqlQuery(query, false, parameters);

            var exportTableInfoList = new List<ExportTableInfo>();

            foreach (DataRow row in dataTable.Rows)
            {
                // The three remaining constructor arguments are fixed at null, -1 and -1 for every
                // table listed here.
                exportTableInfoList.Add(new ExportTableInfo(row["SchemaName"].ToString(), row["TableName"].ToString(), null, -1, -1));
            }

            return exportTableInfoList;
        }

        /// <summary>
        /// Returns the key columns in key_ordinal order. A name that matches no unique index gives
        /// an empty list. When several tables have a unique index of that name, the one with the
        /// lowest object_id is used.
        /// </summary>
        public List<string> GetUniqueKeyColumnNames(string indexName)
        {
            DataTable dataTable = RunSqlQuery(GetUniqueKeyColumnNamesQuery, false, new Dictionary<string, object> { { "@indexName", indexName } });
            var uniqueKeyColumns = new List<string>();

            for (int i = 0; i < dataTable.Rows.Count; i++)
            {
                // The query returns a single column, so it is read by position.
                uniqueKeyColumns.Add(dataTable.Rows[i][0].ToString());
            }

            return uniqueKeyColumns;
        }

        /// <summary>
        /// Builds a DELETE of every target row whose key has no match in the JSON payload.
        /// </summary>
        public string BuildDeleteStatement(string table, List<SyncColumnInfo> columnInfo, List<string> uniqueKeyColumnNames)
        {
            // The join clause names the target T and the payload S, so both aliases must be used
            // as written below.
            string uniqueKeyJoinClause = GetUniqueKeyJoinClause(uniqueKeyColumnNames, columnInfo);

            var sb = new StringBuilder();
            // The payload side selects only the key columns but still parses every column in its
            // WITH clause. Example: target keys 1, 2 and 3 with payload keys 2 and 3 leave S NULL
            // only for key 1, so only that row is deleted.
            sb.Append(@"DELETE T").AppendLine()
                .Append(@"FROM ").Append(ParseTable(table)).Append(" AS T").AppendLine()
                .Append(@"LEFT JOIN (").AppendLine()
                .Append(GetJsonSource(columnInfo.Where(x => uniqueKeyColumnNames.Contains(x.ColumnName)).ToList(), columnInfo)).AppendLine()
                .Append(@") AS S").AppendLine()
                .Append(@"ON ").Append(uniqueKeyJoinClause).AppendLine()
                .Append(@"WHERE ").Append(GetWhereClauseNullCheck(uniqueKeyColumnNames, isOnTarget: false)).Append(";");
            return sb.ToString();
        }

        /// <summary>
        /// Lists the rows a sync would change: DELETE rows (target values), BEFORE and AFTER rows
        /// for each changed record, and INSERT rows (payload values).
        /// </summary>
        public string BuildDeltaStatement(string table, List<SyncColumnInfo> columnInfo, List<string> uniqueKeyColumnNames, bool upsertOnly)
        {
            // The CTE S is parsed once and used by up to three SELECTs. Each optional block ends
            // with UNION ALL, so the INSERT block always closes the chain. All blocks list the
            // full columnInfo in ordinal order, so the UNION columns line up.
            string uniqueKeyJoinClause = GetUniqueKeyJoinClause(uniqueKeyColumnNames, columnInfo);

            var sb = new StringBuilder();
            sb.Append(@"WITH S AS").AppendLine()
                .Append(@"(").AppendLine()
                .Append(GetJsonSource(columnInfo, columnInfo)).AppendLine()
                .Append(@")").AppendLine();

            // With upsertOnly the DELETE block is left out, so payload rows never cause removals
            // in the delta.
            if (!upsertOnly)
            {
                sb.Append(@"SELECT 'DELETE' AS MergeAction,").AppendLine()
                    .Append(GetColumnNames(columnInfo, "T.")).AppendLine()
                    .Append(@"FROM ").Append(ParseTable(table)).Append(" AS T").AppendLine()
                    .Append(@"LEFT JOIN S").AppendLine()
                    .Append(@"ON ").Append(uniqueKeyJoinClause).AppendLine()
                    .Append(@"WHERE ").Append(GetWhereClauseNullCheck(uniqueKeyColumnNames, isOnTarget: false)).AppendLine()
                    .Append(@"UNION ALL").AppendLine();
            }

            // When all columns belong to the key, no record can change, only be added or removed.
            if (HasColumnsOutsideKey(columnInfo, uniqueKeyColumnNames))
            {
                // The two-row CROSS JOIN doubles every matched record that differs outside the
                // key. Example: key 5 with a changed Name gives a BEFORE row carrying the target's
                // Name and an AFTER row carrying the payload's Name.
                sb.Append(@"SELECT MA.MergeAction,").AppendLine()
                    .Append(GetUpdateColumnNamesForDelta(columnInfo)).AppendLine()
                    .Append(@"FROM S").AppendLine()
                    .Append(@"INNER JOIN ").Append(ParseTable(table)).Append(" AS T").AppendLine()
                    .Append(@"ON ").Append(uniqueKeyJoinClause).AppendLine()
                    .Append(@"CROSS JOIN (SELECT 'BEFORE' AS MergeAction UNION ALL SELECT 'AFTER') AS MA").AppendLine()
                    .Append(@"WHERE (").AppendLine()
                    .Append(GetUpdateWhereClauseColumnNamesWithoutPK(columnInfo, uniqueKeyColumnNames)).AppendLine()
                    .Append(@")").AppendLine()
                    .Append(@"UNION ALL").AppendLine();
            }

            // Payload rows whose key has no target match become INSERT rows showing the payload
            // values, identity columns included.
            sb.Append(@"SELECT 'INSERT' AS MergeAction,").AppendLine()
                .Append(GetColumnNames(columnInfo, "S.")).AppendLine()
                .Append(@"FROM S").AppendLine()
                .Append(@"LEFT JOIN ").Append(ParseTable(table)).Append(" AS T").AppendLine()
                .Append(@"ON ").Append(uniqueKeyJoinClause).AppendLine()
                .Append(@"WHERE ").Append(GetWhereClauseNullCheck(uniqueKeyColumnNames, isOnTarget: true)).Append(";");
            return sb.ToString();
        }

        /// <summary>
        /// Builds a MERGE that updates changed records and inserts new ones (deletions run
        /// separately, see BuildDeleteStatement), then returns one row with the counts.
        /// </summary>
        public string BuildImportStatement(string table, List<SyncColumnInfo> columnInfo, List<string> uniqueKeyColumnNames, bool upsertOnly)
        {
            // OUTPUT $action writes one row per inserted or updated record into the table
            // variable, and the final SELECT counts them by action. NrOfDeletions is always 0 here
            // because the MERGE has no WHEN NOT MATCHED BY SOURCE branch.
            string uniqueKeyJoinClause = GetUniqueKeyJoinClause(uniqueKeyColumnNames, columnInfo);

            var sb = new StringBuilder();
            sb.Append(@"DECLARE @MergeActions TABLE (MergeAction nvarchar(10));").AppendLine()
                .Append(@"MERGE INTO ").Append(ParseTable(table)).Append(" AS T").AppendLine()
                .Append(@"USING").AppendLine()
                .Append(@"(").AppendLine()
                .Append(GetJsonSource(columnInfo, columnInfo)).AppendLine()
                .Append(@") AS S").AppendLine()
                .Append(@"ON ").Append(uniqueKeyJoinClause).AppendLine();

            // Without columns outside the key there is no WHEN MATCHED branch, so matched rows are
            // left untouched and produce no action.
            if (HasColumnsOutsideKey(columnInfo, uniqueKeyColumnNames))
            {
                // The update runs only when at least one non-key column differs, so unchanged
                // records create no UPDATE action and are not counted as changing updates.
                sb.Append(@"WHEN MATCHED AND (").AppendLine()
                    .Append(GetUpdateWhereClauseColumnNamesWithoutPK(columnInfo, uniqueKeyColumnNames)).AppendLine()
                    .Append(@")").AppendLine()
                    .Append(@"THEN UPDATE SET").AppendLine()
                    .Append(GetUpdateColumnNamesWithoutPK(columnInfo, uniqueKeyColumnNames)).AppendLine();
            }

            // Identity columns are left out of both lists so the database assigns them; payload
            // values for them are not used for new rows. Both lists come from the same helper in
            // the same ordinal order, so columns and values line up.
            sb.Append(@"WHEN NOT MATCHED BY TARGET THEN INSERT (").AppendLine()
                .Append(GetNonIdentityColumnNames(columnInfo)).AppendLine()
                .Append(@")").AppendLine()
                .Append(@"VALUES").AppendLine()
                .Append(@"(").AppendLine()
                .Append(GetNonIdentityColumnNames(columnInfo, "S.")).AppendLine()
                .Append(@")").AppendLine()
                .Append(@"OUTPUT $action INTO @MergeActions;").AppendLine()
                .Append(@"SELECT").AppendLine()
                .Append(@"COUNT(CASE WHEN MergeAction = 'INSERT' THEN 1 END) AS NrOfNew,").AppendLine()
                .Append(@"COUNT(CASE WHEN MergeAction = 'UPDATE' THEN 1 END) AS NrOfChangingUpdates,").AppendLine()
                .Append(@"0 AS NrOfDeletions").AppendLine()
                .Append(@"FROM @MergeActions;");

            // The MERGE is ended with the semicolon after OUTPUT, which SQL Server requires before
            // the following SELECT.
            return sb.ToString();
        }

        /// <summary>
        /// Counts what a sync would insert, update and (unless upsertOnly) delete, as one row.
        /// </summary>
        public string BuildRowCountStatement(string table, List<SyncColumnInfo> columnInfo, List<string> uniqueKeyColumnNames, bool upsertOnly)
        {
            // Produces a single row whose column names match the import result. It uses the same
            // join, NULL checks and change test as the delta and delete statements, so the counts
            // agree with them.
            string uniqueKeyJoinClause = GetUniqueKeyJoinClause(uniqueKeyColumnNames, columnInfo);

            var sb = new StringBuilder();
            sb.Append(@"WITH S AS").AppendLine()
                .Append(@"(").AppendLine()
                .Append(GetJsonSource(columnInfo, columnInfo)).AppendLine()
                .Append(@")").AppendLine()
                .Append(@"SELECT").AppendLine()
                .Append(@"(SELECT COUNT(1) FROM S LEFT JOIN ").Append(ParseTable(table)).Append(" AS T ON ").Append(uniqueKeyJoinClause)
                .Append(" WHERE ").Append(GetWhereClauseNullCheck(uniqueKeyColumnNames, isOnTarget: true)).Append(@") AS NrOfNew,").AppendLine();

            // Counts each changed record once, unlike the delta, which lists it twice.
            if (HasColumnsOutsideKey(columnInfo, uniqueKeyColumnNames))
            {
                // This branch and the constant 0 both end in a comma because NrOfDeletions always
                // follows as the last column.
                sb.Append(@"(SELECT COUNT(1) FROM S INNER JOIN ").Append(ParseTable(table)).Append(" AS T ON ").Append(uniqueKeyJoinClause).AppendLine()
                    .Append(@"WHERE (").AppendLine()
                    .Append(GetUpdateWhereClauseColumnNamesWithoutPK(columnInfo, uniqueKeyColumnNames)).AppendLine()
                    .Append(@")) AS NrOfChangingUpdates,").AppendLine();
            }
            else
                sb.Append(@"0 AS NrOfChangingUpdates,").AppendLine();

            if (!upsertOnly)
            {
                // Counts target rows without a payload match, the same rows BuildDeleteStatement
                // would remove; with upsertOnly the count is fixed at 0.
                sb.Append(@"(SELECT COUNT(1) FROM ").Append(ParseTable(table)).Append(" AS T LEFT JOIN S ON ").Append(uniqueKeyJoinClause)
                    .Append(" WHERE ").Append(GetWhereClauseNullCheck(uniqueKeyColumnNames, isOnTarget: false)).Append(@") AS NrOfDeletions;");
            }
            else
                sb.Append(@"0 AS NrOfDeletions;");

            return sb.ToString();
        }

        #region Private Helper Methods

        /// <summary>
        /// System-versioned tables (and their columns in the catalog) exist from SQL Server 2016
        /// on and in Azure.
        /// </summary>
        private bool SupportsSystemVersioning()
        {
            // Checked on each call that needs it; both list methods call it once and reuse the
            // result for all filters.
            return ServerVersion >= SqlServerVersion.SQL2016 || IsAzureServer();
        }

        /// <summary>
        /// Returns the filter text and registers its parameter, or returns an empty string and adds
        /// nothing when the value is null or empty. Dictionary.Add throws on a repeated name, so
        /// each filter must use its own parameter name.
        /// </summary>
        private static string AddFilter(Dictionary<string, object> parameters, string filter, string parameterName, string value)
        {
            if (string.IsNullOrEmpty(value))
                return string.Empty;

            parameters.Add(parameterName, value);
            return filter;
        }

        private static Dictionary<string, object> GetJsonParameter(string json)
        {
            // Every statement built here reads the payload from @Json, so all three Execute
            // methods bind it under this name.
            return new Dictionary<string, object> { { "@Json", json } };
        }

        /// <summary>
        /// SELECT of the given columns from the JSON payload, which is read with the types of all
        /// columns.
        /// </summary>
        private string GetJsonSource(List<SyncColumnInfo> selectedColumns, List<SyncColumnInfo> columnInfo)
        {
            // OPENJSON with a WITH clause returns one row per array element. The WITH list always
            // covers all columns, even when selectedColumns is only the key, as in the delete
            // statement.
            return new StringBuilder()
                .Append(@"SELECT").AppendLine()
                .Append(GetColumnNames(selectedColumns)).AppendLine()
                .Append(@"FROM OPENJSON(@Json)").AppendLine()
                .Append(@"WITH").AppendLine()
                .Append(@"(").AppendLine()
                .Append(GetColumnNamesWithDataType(columnInfo)).AppendLine()
                .Append(@")").ToString();
        }

        private static bool HasColumnsOutsideKey(List<SyncColumnInfo> columnInfo, List<string> uniqueKeyColumnNames)
        {
            // Example: columns Id (identity), Code and Name with key [Code] give 1 < 2, so true;
            // key [Code, Name] gives 2 < 2, so false. This holds because valid keys from the index
            // query contain no identity columns.
            return uniqueKeyColumnNames.Count < columnInfo.Count(x => !x.IsIdentity);
        }

        private string GetColumnNames(List<SyncColumnInfo> columnInfo, string prefix = "")
        {
            // The prefix is put before every name, for example "T." or "S.", and the names are
            // joined with a comma and a line break in ordinal order.
            return string.Join("," + Environment.NewLine, columnInfo.OrderBy(x => x.OrdinalPosition).Select(x => prefix + ParseColumn(x.ColumnName)));
        }

        private string GetColumnNamesWithDataType(List<SyncColumnInfo> columnInfo)
        {
            // Each SyncColumnInfo writes its own OPENJSON column definition.
            return string.Join("," + Environment.NewLine, columnInfo.OrderBy(x => x.OrdinalPosition));
        }

        /// <summary>
        /// The conditions follow the order of columnInfo, not the key order. Key names that are
        /// missing from columnInfo add no condition.
        /// </summary>
        private string GetUniqueKeyJoinClause(List<string> uniqueKeyColumnNames, List<SyncColumnInfo> columnInfo)
        {
            // Nullable key columns are compared through COALESCE with the column's SmartDefault,
            // because NULL = NULL is not true.
            var joinColumnList = columnInfo.Where(x => uniqueKeyColumnNames.Contains(x.ColumnName));
            // Example: a non-nullable key Code gives "T.<Code> = S.<Code>", while a nullable key
            // Region compares COALESCE of each side with Region's SmartDefault; conditions are
            // joined with AND.
            return string.Join(@" AND ", joinColumnList.Select(x => !x.IsNullable
                ? "T." + ParseColumn(x.ColumnName) + " = S." + ParseColumn(x.ColumnName)
                : "COALESCE(T." + ParseColumn(x.ColumnName) + "," + x.SmartDefault + ") = COALESCE(S." + ParseColumn(x.ColumnName) + "," + x.SmartDefault + ")"));
        }

        /// <summary>
        /// isOnTarget selects the side being tested. True tests T and finds payload rows missing
        /// from the target, which are inserts; false tests S and finds target rows missing from the
        /// payload, which are deletions.
        /// </summary>
        private string GetWhereClauseNullCheck(List<string> uniqueKeyColumnNames, bool isOnTarget)
        {
            // After an outer join every key column of the missing side is NULL. All of them are
            // tested, because a nullable key column also holds NULL in a row matched through
            // COALESCE.
            return string.Join(" AND ", uniqueKeyColumnNames.Select(x => (isOnTarget ? "T." : "S.") + ParseColumn(x) + " IS NULL"));
        }

        /// <summary>
        /// Clauses are joined with OR, so one differing column marks the record as changed. Inside
        /// each clause AND binds before OR. Example: S.Name NULL with T.Name 'x' makes the first
        /// part true, although S.Name &lt;&gt; T.Name alone would not be true.
        /// </summary>
        private string GetUpdateWhereClauseColumnNamesWithoutPK(List<SyncColumnInfo> columnInfo, List<string> uniqueKeyColumnNames)
        {
            // NULL-aware comparison of every non-key, non-identity column.
            return string.Join(" OR" + Environment.NewLine, columnInfo.Where(x => !x.IsIdentity).OrderBy(x => x.OrdinalPosition).Select(x => x.ColumnName).Except(uniqueKeyColumnNames)
                .Select(x => @"(S." + ParseColumn(x) + @" IS NULL AND T." + ParseColumn(x) + @" IS NOT NULL OR S." + ParseColumn(x) + @" IS NOT NULL AND T." + ParseColumn(x) + @" IS NULL OR S." + ParseColumn(x) + @" <> T." + ParseColumn(x) + ")"));
        }

        /// <summary>
        /// Builds the SET list. Key columns are not set because they already matched, and identity
        /// columns are not set at all; Except also drops any repeated name.
        /// </summary>
        private string GetUpdateColumnNamesWithoutPK(List<SyncColumnInfo> columnInfo, List<string> uniqueKeyColumnNames)
        {
            return string.Join("," + Environment.NewLine, columnInfo.Where(x => !x.IsIdentity).OrderBy(x => x.OrdinalPosition).Select(x => x.ColumnName).Except(uniqueKeyColumnNames)
                .Select(x => "T." + ParseColumn(x) + " = S." + ParseColumn(x)));
        }

        private string GetNonIdentityColumnNames(List<SyncColumnInfo> columnInfo, string prefix = "")
        {
            // Used with and without the "S." prefix on the same list, so the INSERT column list
            // and its VALUES stay in the same order.
            return string.Join("," + Environment.NewLine, columnInfo.Where(x => !x.IsIdentity).OrderBy(x => x.OrdinalPosition).Select(x => prefix + ParseColumn(x.ColumnName)));
        }

        /// <summary>
        /// Every column is listed, identity and key columns included, so this block has the same
        /// column count and order as the DELETE and INSERT blocks it is joined to with UNION ALL.
        /// </summary>
        private string GetUpdateColumnNamesForDelta(List<SyncColumnInfo> columnInfo)
        {
            // BEFORE rows show the target value, AFTER rows the payload value, under the same name.
            return string.Join("," + Environment.NewLine, columnInfo.OrderBy(x => x.OrdinalPosition)
                .Select(x => @"CASE WHEN MA.MergeAction = 'BEFORE' THEN T." + ParseColumn(x.ColumnName) + " ELSE S." + ParseColumn(x.ColumnName) + " END AS " + ParseColumn(x.ColumnName)));
        }

        #endregion
    }
}
