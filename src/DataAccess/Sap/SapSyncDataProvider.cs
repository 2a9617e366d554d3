/*
 * Reads table, column, index and foreign-key metadata from the SAP HANA catalog views and builds
 * SQL that compares a JSON payload with a target table, then runs that SQL through the base class.
 * The metadata methods feed the Build methods: GetSyncColumnInfo supplies the column list and
 * GetUniqueKeyColumnNames the key that joins payload rows (S) to target rows (T). Every built
 * statement expands the payload with JSON_TABLE and still contains the literal @Json placeholder.
 * A caller hands that text to the matching Execute method, which swaps the placeholder for the
 * escaped payload string before running it. Build must therefore run before Execute, and the
 * payload passes as text spliced into the statement, not as a bound parameter.
 */
namespace SyreRo.DataAccess.Sap
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using SyreRo.Model;
    using SyreRo.Model.SyncData;
    using System;
    using System.Data;

    /// <summary>
    /// Declares no fields of its own, so each call depends only on its arguments and on whatever
    /// the base class holds for the connection.
    /// </summary>
    internal class SapSyncDataProvider : SapProviderBase, ISyncDataProvider
    {
        /// <summary>
        /// The {0} slot takes an index name already quote-escaped by GetUniqueKeyColumnNames; the
        /// query matches on that name alone and returns one row per index column, with no ORDER BY.
        /// </summary>
        public static string GetUniqueKeyColumnNamesQuery
        {
            get
            {
                return @"SELECT COLUMN_NAME FROM sys.INDEX_COLUMNS WHERE INDEX_NAME = '{0}'";
            }
        }

        /// <summary>
        /// DataTypeInfo collapses SYS.DATA_TYPES to one row per type id and parameter pattern. The
        /// column's LENGTH then counts as character length for 'length' types and as precision for
        /// 'precision,scale' types. Row-start, row-end and calculated columns are left out, as are
        /// columns defaulting to CURRENT_USER. IsIdentity is produced as the text 'TRUE' or 'FALSE'
        /// so it can be parsed like IS_NULLABLE.
        /// </summary>
        public static string GetSyncColumnInformationQuery
        {
            get
            {
                return @"WITH DataTypeInfo AS ( SELECT TYPE_ID, CREATE_PARAMS FROM SYS.DATA_TYPES GROUP BY TYPE_ID, CREATE_PARAMS ) SELECT tc.COLUMN_NAME AS ColumnName, tc.POSITION AS OrdinalPosition, tc.DATA_TYPE_NAME AS DataType, CASE WHEN dt.CREATE_PARAMS = 'length' THEN tc.""LENGTH"" ELSE NULL END AS CharacterMaximumLength, CASE WHEN dt.CREATE_PARAMS = 'precision,scale' THEN tc.""LENGTH"" ELSE NULL END AS NumericPrecision, CASE WHEN dt.CREATE_PARAMS = 'precision,scale' THEN tc.SCALE ELSE NULL END AS NumericScale, CASE WHEN tc.GENERATION_TYPE = 'ALWAYS AS IDENTITY' THEN 'TRUE' ELSE 'FALSE' END AS IsIdentity, tc.IS_NULLABLE AS IsNullable FROM sys.TABLE_COLUMNS tc INNER JOIN DataTypeInfo dt ON tc.DATA_TYPE_ID = dt.TYPE_ID WHERE (tc.GENERATION_TYPE IS NULL OR tc.GENERATION_TYPE NOT IN ('ALWAYS AS ROW START','ALWAYS AS ROW END','ALWAYS CALCULATED AS')) AND (tc.DEFAULT_VALUE IS NULL OR tc.DEFAULT_VALUE <> 'CURRENT_USER') AND tc.SCHEMA_NAME = '{0}' AND tc.TABLE_NAME = '{1}'";
            }
        }

        /// <summary>
        /// The first CTE collects tables that have a foreign key pointing at an identity column;
        /// the left join with it keeps those tables from receiving any index. The outer LEFT JOIN
        /// still lists every public, non-system, non-history table, with a NULL index name when
        /// none qualifies. Slots {0}{1}{2} take optional "AND ..." filters, each ending in a space.
        /// </summary>
        public static string GetSyncTableIndexInformationQuery
        {
            get
            {
                return @"WITH ObjectWithIdentityColumnReference AS ( SELECT T.TABLE_OID AS ParentObjectId FROM SYS.REFERENTIAL_CONSTRAINTS FK INNER JOIN sys.TABLE_COLUMNS C ON FK.REFERENCED_SCHEMA_NAME = C.SCHEMA_NAME AND FK.REFERENCED_TABLE_NAME = C.TABLE_NAME AND FK.REFERENCED_COLUMN_NAME = C.COLUMN_NAME INNER JOIN sys.TABLES T ON FK.SCHEMA_NAME = T.SCHEMA_NAME AND FK.TABLE_NAME = T.TABLE_NAME WHERE C.GENERATION_TYPE = 'ALWAYS AS IDENTITY' GROUP BY T.TABLE_OID ), TablesWithValidComparisonKey AS ( SELECT T.TABLE_OID AS TableObjectId, IC.INDEX_NAME AS IndexName FROM sys.INDEX_COLUMNS IC INNER JOIN sys.TABLES T  ON IC.TABLE_OID = T.TABLE_OID  INNER JOIN sys.TABLE_COLUMNS C  ON C.TABLE_OID = IC.TABLE_OID AND C.COLUMN_NAME = IC.COLUMN_NAME  LEFT JOIN ObjectWithIdentityColumnReference OCR ON OCR.ParentObjectId = T.TABLE_OID  WHERE C.GENERATION_TYPE IS NULL  AND OCR.ParentObjectId IS NULL  GROUP BY T.TABLE_OID, IC.INDEX_NAME  )  SELECT T.SCHEMA_NAME AS SchemaName, T.TABLE_NAME AS TableName, TCK.IndexName FROM sys.TABLES T LEFT JOIN TablesWithValidComparisonKey TCK  ON T.TABLE_OID = TCK.TableObjectId WHERE (T.TEMPORAL_TYPE IS NULL OR T.TEMPORAL_TYPE <> 'HISTORY') AND T.IS_SYSTEM_TABLE = 'FALSE' AND T.IS_PUBLIC = 'TRUE' {0}{1}{2}";
            }
        }
        /// <summary>
        /// Grouping by the four name columns yields one row per distinct child-table/parent-table
        /// pair, however many constraints or key columns link them.
        /// </summary>
        public static string GetForeignKeyTableReferenceMappingQuery
        {
            get
            {
                return @"SELECT SCHEMA_NAME || '.' || TABLE_NAME AS FK_SchemaTable, REFERENCED_SCHEMA_NAME || '.' || REFERENCED_TABLE_NAME AS PK_SchemaTable FROM SYS.REFERENTIAL_CONSTRAINTS GROUP BY SCHEMA_NAME, TABLE_NAME, REFERENCED_SCHEMA_NAME, REFERENCED_TABLE_NAME ";
            }
        }

        /// <summary>
        /// Same filtering as the index query, but the index name is not selected and the result is
        /// grouped by schema and table, so each table appears once. Slots {0}{1} take the optional
        /// schema and temporal filters.
        /// </summary>
        public static string GetExportTableInformationQuery
        {
            get
            {
                return @"WITH ObjectWithIdentityColumnReference AS ( SELECT T.TABLE_OID AS ParentObjectId FROM SYS.REFERENTIAL_CONSTRAINTS FK INNER JOIN sys.TABLE_COLUMNS C ON FK.REFERENCED_SCHEMA_NAME = C.SCHEMA_NAME AND FK.REFERENCED_TABLE_NAME = C.TABLE_NAME AND FK.REFERENCED_COLUMN_NAME = C.COLUMN_NAME INNER JOIN sys.TABLES T ON FK.SCHEMA_NAME = T.SCHEMA_NAME AND FK.TABLE_NAME = T.TABLE_NAME WHERE C.GENERATION_TYPE = 'ALWAYS AS IDENTITY' GROUP BY T.TABLE_OID ), TablesWithValidComparisonKey AS ( SELECT T.TABLE_OID AS TableObjectId, IC.INDEX_NAME AS IndexName FROM sys.INDEX_COLUMNS IC INNER JOIN sys.TABLES T  ON IC.TABLE_OID = T.TABLE_OID  INNER JOIN sys.TABLE_COLUMNS C  ON C.TABLE_OID = IC.TABLE_OID AND C.COLUMN_NAME = IC.COLUMN_NAME  LEFT JOIN ObjectWithIdentityColumnReference OCR ON OCR.ParentObjectId = T.TABLE_OID  WHERE C.GENERATION_TYPE IS NULL  AND OCR.ParentObjectId IS NULL  GROUP BY T.TABLE_OID, IC.INDEX_NAME  )  SELECT T.SCHEMA_NAME AS SchemaName, T.TABLE_NAME AS TableName FROM sys.TABLES T LEFT JOIN TablesWithValidComparisonKey TCK  ON T.TABLE_OID = TCK.TableObjectId WHERE (T.TEMPORAL_TYPE IS NULL OR T.TEMPORAL_TYPE <> 'HISTORY') AND T.IS_SYSTEM_TABLE = 'FALSE' AND T.IS_PUBLIC = 'TRUE' {0}{1}GROUP BY T.SCHEMA_NAME, T.TABLE_NAME";
            }
        }

        /// <summary>
        /// Passes the connection's database name to the base constructor alongside the connection
        /// itself.
        /// </summary>
        internal SapSyncDataProvider(MdmConnection connection, bool throwExceptionOnError = false) : base(connection, connection.Database, throwExceptionOnError)
        {
        }

        /// <summary>
        /// Runs a statement from BuildDeleteStatement and reports only the affected-row count as
        /// deletions.
        /// </summary>
        public MergeResult? ExecuteDeleteTableQuery(string query, string json)
        {
            // String.Replace swaps every @Json occurrence; with payload [{"a":"x'y"}] the
            // statement receives '[{"a":"x''y"}]' as a single SQL literal.
            query = query.Replace("@Json", "'" + EscapeLiteral(json) + "'");
            int nrOfDeletions = RunSqlQueryWithoutResult(query);
            return new MergeResult() { NrOfDeletions = nrOfDeletions };
        }

        /// <summary>
        /// Runs a statement from BuildDeltaStatement and returns its rows unchanged: one row per
        /// change, tagged by the MergeAction column.
        /// </summary>
        public DataTable? ExecuteDeltaTableQuery(string query, string json)
        {
            query = query.Replace("@Json", "'" + EscapeLiteral(json) + "'");
            return RunSqlQuery(query);
        }

        /// <summary>
        /// Used with both BuildImportStatement and BuildRowCountStatement, since both finish with a
        /// single row holding NrOfNew, NrOfChangingUpdates and NrOfDeletions.
        /// </summary>
        public MergeResult? ExecuteImportTableQuery(string query, string json)
        {
            query = query.Replace("@Json", "'" + EscapeLiteral(json) + "'");
            DataTable result = RunSqlQuery(query);
            // Any row count other than exactly one yields null rather than a partial result.
            if (result.Rows.Count == 1)
            {
                return new MergeResult()
                {
                    NrOfNew = Convert.ToInt32(result.Rows[0]["NrOfNew"]),
                    NrOfChangingUpdates = Convert.ToInt32(result.Rows[0]["NrOfChangingUpdates"]),
                    NrOfDeletions = Convert.ToInt32(result.Rows[0]["NrOfDeletions"])
                };
            }
            else
                return null;
        }

        /// <summary>
        /// Returns "schema.table" pairs, child first and referenced parent second, built from the
        /// grouped constraint query.
        /// </summary>
        public List<KeyValuePair<string, string>>? GetForeignKeyTableReferenceMapping()
        {
            DataTable dataTable = RunSqlQuery(GetForeignKeyTableReferenceMappingQuery);
            var list = new List<KeyValuePair<string, string>>();

            foreach (DataRow row in dataTable.Rows)
            {
                var fkReferenceSchemaTable = row["FK_SchemaTable"].ToString();
                var pkReferenceSchemaTable = row["PK_SchemaTable"].ToString();
                list.Add(new KeyValuePair<string, string>(fkReferenceSchemaTable, pkReferenceSchemaTable));
            }
            return list;
        }

        /// <summary>
        /// Returns one entry per synchronisable column, in the order the catalog yields them;
        /// helpers re-sort by OrdinalPosition where order matters.
        /// </summary>
        public List<SyncColumnInfo> GetSyncColumnInfo(string table)
        {
            // A name that SplitTable cannot divide into schema and table yields an empty list
            // without querying the database.
            if (!SplitTable(table, out var schemaName, out var tableName))
                return new List<SyncColumnInfo>();

            string query = string.Format(GetSyncColumnInformationQuery, EscapeLiteral(schemaName), EscapeLiteral(tableName));
            DataTable dataTable = RunSqlQuery(query);

            List<SyncColumnInfo> syncColumnInfoList = new List<SyncColumnInfo>();

            foreach (DataRow row in dataTable.Rows)
            {
                var columnName = row["ColumnName"].ToString();
                var ordinalPosition = Convert.ToInt32(row["OrdinalPosition"]);
                var dataType = row["DataType"].ToString();
                // The three size columns are NULL unless the type's parameters apply; a
                // DECIMAL(10,2) column, for example, gives length null, precision 10 and scale 2.
                int? characterMaximumLength = row["CharacterMaximumLength"] != DBNull.Value ? Convert.ToInt32(row["CharacterMaximumLength"]) : null;
                int? numericPrecision = row["NumericPrecision"] != DBNull.Value ? Convert.ToInt32(row["NumericPrecision"]) : null;
                int? numericScale = row["NumericScale"] != DBNull.Value ? Convert.ToInt32(row["NumericScale"]) : null;
                // bool.Parse ignores case and accepts the 'TRUE'/'FALSE' text produced by the
                // query; any other text throws a FormatException.
                bool isIdentity = bool.Parse(row["IsIdentity"].ToString());
                bool isNullable = bool.Parse(row["IsNullable"].ToString());

                syncColumnInfoList.Add(new SyncColumnInfo(ServerType.SAP, columnName, ordinalPosition, dataType, characterMaximumLength, numericPrecision, numericScale, isIdentity, isNullable));
            }

            return syncColumnInfoList;
        }

        /// <summary>
        /// Returns one entry per table and qualifying index. A table with no qualifying index
        /// appears once, with an empty index name.
        /// </summary>
        public List<SyncTableIndexInfo> GetSyncTableIndexInfo(bool temporalTablesOnly, string? optionalTableName, string? optionalSchemaName = null)
        {
            // Each filter is empty or a complete "AND ... " clause ending in a space, so the slots
            // can be concatenated directly after the fixed WHERE conditions.
            string schemaNameFilter = string.IsNullOrEmpty(optionalSchemaName) ? string.Empty : @"AND T.SCHEMA_NAME = '" + EscapeLiteral(optionalSchemaName) + "' ";
            string tableNameFilter = string.IsNullOrEmpty(optionalTableName) ? string.Empty : @"AND T.TABLE_NAME = '" + EscapeLiteral(optionalTableName) + "' ";
            string temporalTableFilter = !temporalTablesOnly ? string.Empty : @"AND T.TEMPORAL_TYPE = 'TEMPORAL' ";
            string query = string.Format(GetSyncTableIndexInformationQuery, schemaNameFilter, tableNameFilter, temporalTableFilter);
            DataTable dataTable = RunSqlQuery(query);

            List<SyncTableIndexInfo> syncTableIndexInfoList = new List<SyncTableIndexInfo>();

            foreach (DataRow row in dataTable.Rows)
            {
                var schemaName = row["SchemaName"].ToString();
                var tableName = row["TableName"].ToString();
                // For the NULL index name from the outer left join, DBNull.ToString gives an empty
                // string.
                var indexName = row["IndexName"].ToString();
                syncTableIndexInfoList.Add(new SyncTableIndexInfo(schemaName, tableName, indexName));
            }

            return syncTableIndexInfoList;
        }

        /// <summary>
        /// Like GetSyncTableIndexInfo without the table filter, returning each matching table once;
        /// the trailing arguments to ExportTableInfo are fixed values.
        /// </summary>
        public List<ExportTableInfo> GetExportTableInfo(bool temporalTablesOnly, string? optionalSchemaName = null)
        {
            string schemaNameFilter = string.IsNullOrEmpty(optionalSchemaName) ? string.Empty : @"AND T.SCHEMA_NAME = '" + EscapeLiteral(optionalSchemaName) + "' ";
            string temporalTableFilter = !temporalTablesOnly ? string.Empty : @"AND T.TEMPORAL_TYPE = 'TEMPORAL' ";
            string query = string.Format(GetExportTableInformationQuery, schemaNameFilter, temporalTableFilter);
            DataTable dataTable = RunSqlQuery(query);

            List<ExportTableInfo> exportTableInfoList = new List<ExportTableInfo>();

            foreach (DataRow row in dataTable.Rows)
            {
                var schemaName = row["SchemaName"].ToString();
                var tableName = row["TableName"].ToString();
                exportTableInfoList.Add(new ExportTableInfo(schemaName, tableName, null, -1, -1));
            }

            return exportTableInfoList;
        }

        /// <summary>
        /// Returns the column names of the named index, in the order the query returns them.
        /// </summary>
        public List<string> GetUniqueKeyColumnNames(string indexName)
        {
            string query = string.Format(GetUniqueKeyColumnNamesQuery, EscapeLiteral(indexName));
            DataTable dataTable = RunSqlQuery(query);
            List<string> uniqueKeyColumns = new List<string>();

            for (int i = 0; i < dataTable.Rows.Count; i++)
            {
                // Reads by position, since the query selects a single column.
                uniqueKeyColumns.Add(dataTable.Rows[i][0].ToString());
            }

            return uniqueKeyColumns;
        }

        /// <summary>
        /// Builds a DELETE that removes target rows whose key appears nowhere in the payload. The
        /// payload is projected to key columns only, but JSON_TABLE still declares every column.
        /// Target rows are picked by "$rowid$", so the statement does not need to repeat the key
        /// match in the outer WHERE.
        /// </summary>
        public string BuildDeleteStatement(string table, List<SyncColumnInfo> columnInfo, List<string> uniqueKeyColumnNames)
        {
            string columnNamesWithDataType = GetColumnNamesWithDataType(columnInfo);
            string uniqueKeyJoinClause = GetUniqueKeyJoinClause(uniqueKeyColumnNames, columnInfo);

            var sb = new StringBuilder();
            // The LEFT JOIN keeps all target rows; NULL in all of the payload's key columns means
            // no payload row matched, so that target row is deleted.
            sb.Append(@"DELETE FROM ").Append(ParseTable(table)).AppendLine()
                .Append(@"WHERE ""$rowid$"" IN (").AppendLine()
                .Append(@"SELECT ""$rowid$"" FROM ").Append(ParseTable(table)).Append(" T").AppendLine()
                .Append(@"LEFT JOIN (").AppendLine()
                .Append(@"SELECT").AppendLine()
                .Append(GetColumnNames(uniqueKeyColumnNames)).AppendLine()
                .Append(@"FROM JSON_TABLE(@Json, '$'").AppendLine()
                .Append(@"COLUMNS").AppendLine()
                .Append(@"(").AppendLine()
                .Append(columnNamesWithDataType).AppendLine()
                .Append(@")").AppendLine()
                .Append(@")").AppendLine()
                .Append(@") S").AppendLine()
                .Append(@"ON ").Append(uniqueKeyJoinClause).AppendLine()
                .Append(@"WHERE ").Append(GetWhereClauseNullCheck(uniqueKeyColumnNames, isOnTarget: false)).AppendLine()
                .Append(@")");
            return sb.ToString();
        }

        /// <summary>
        /// Builds a read-only SELECT listing what a sync would change. DELETE rows carry target
        /// values; each changed row appears twice, as BEFORE with target values and AFTER with
        /// payload values; INSERT rows carry payload values. With upsertOnly the DELETE part is
        /// left out.
        /// </summary>
        public string BuildDeltaStatement(string table, List<SyncColumnInfo> columnInfo, List<string> uniqueKeyColumnNames, bool upsertOnly)
        {
            string columnNamesWithDataType = GetColumnNamesWithDataType(columnInfo);
            string uniqueKeyJoinClause = GetUniqueKeyJoinClause(uniqueKeyColumnNames, columnInfo);

            var sb = new StringBuilder();
            // The CTE S expands the payload once so each following branch can join to it by name.
            sb.Append(@"WITH S AS").AppendLine()
                .Append(@"(").AppendLine()
                .Append(@"SELECT").AppendLine()
                .Append(GetColumnNames(columnInfo, "")).AppendLine()
                .Append(@"FROM JSON_TABLE(@Json, '$'").AppendLine()
                .Append(@"COLUMNS").AppendLine()
                .Append(@"(").AppendLine()
                .Append(columnNamesWithDataType).AppendLine()
                .Append(@")").AppendLine()
                .Append(@")").AppendLine()
                .Append(@")").AppendLine();

            // A target row whose key finds no payload row comes back with every S key column NULL,
            // which the null check turns into a DELETE row.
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

            /* OPTIMIZATION: When all columns are linked to the INDEX, then the table does not have an IDENTITY as PK (the only exception), soa 'BEFORE UPDATE' is not needed */
            if (uniqueKeyColumnNames.Count < columnInfo.Where(x => !x.IsIdentity).Count())
            {
                // The cross join doubles each matched row that differs in a non-key column.
                // GetUpdateColumnNamesForDelta then picks T values for BEFORE and S values for
                // AFTER. With columns Id (identity), Code and Name keyed on Code, 1 < 2 emits this
                // branch. Keyed on Code and Name, 2 < 2 skips it, since no non-key column is left
                // to compare and the WHERE would be empty.
                sb.Append(@"SELECT MA.MergeAction,").AppendLine()
                    .Append(GetUpdateColumnNamesForDelta(columnInfo)).AppendLine()
                    .Append(@"FROM S").AppendLine()
                    .Append(@"INNER JOIN ").Append(ParseTable(table)).Append(" AS T").AppendLine()
                    .Append(@"ON ").Append(uniqueKeyJoinClause).AppendLine()
                    .Append(@"CROSS JOIN (SELECT 'BEFORE' AS MergeAction FROM DUMMY UNION ALL SELECT 'AFTER' FROM DUMMY AS MergeAction) MA").AppendLine()
                    .Append(@"WHERE (").AppendLine()
                    .Append(GetUpdateWhereClauseColumnNamesWithoutPK(columnInfo, uniqueKeyColumnNames)).AppendLine()
                    .Append(@")").AppendLine()
                    .Append(@"UNION ALL").AppendLine();
            }

            // Payload rows whose key finds no target row are reported as inserts.
            sb.Append(@"SELECT 'INSERT' AS MergeAction,").AppendLine()
                    .Append(GetColumnNames(columnInfo, "S.")).AppendLine()
                    .Append(@"FROM S").AppendLine()
                    .Append(@"LEFT JOIN ").Append(ParseTable(table)).Append(" AS T").AppendLine()
                    .Append(@"ON ").Append(uniqueKeyJoinClause).AppendLine()
                    .Append(@"WHERE ").Append(GetWhereClauseNullCheck(uniqueKeyColumnNames, isOnTarget: true)).Append(";");
            return sb.ToString();
        }

        /// <summary>
        /// Builds an anonymous DO block that merges the payload into the target and then returns
        /// one row of counts. Deletions are reported as 0 because the MERGE only updates and
        /// inserts.
        /// </summary>
        public string BuildImportStatement(string table, List<SyncColumnInfo> columnInfo, List<string> uniqueKeyColumnNames, bool upsertOnly)
        {
            string columnNamesWithDataType = GetColumnNamesWithDataType(columnInfo);
            string uniqueKeyJoinClause = GetUniqueKeyJoinClause(uniqueKeyColumnNames, columnInfo);

            var sb = new StringBuilder();
            // The target row count is captured before the MERGE so that inserts can later be
            // worked out as the growth in row count.
            sb.Append(@"DO").AppendLine()
                .Append(@"BEGIN").AppendLine()
                .Append(@"DECLARE CurrentTableCount INT;").AppendLine()
                .Append(@"DECLARE InsertCount INT;").AppendLine()
                .Append(@"DECLARE MergeCount INT;").AppendLine()
                .Append(@"SELECT Count(1) INTO CurrentTableCount FROM ").Append(ParseTable(table)).Append(";").AppendLine()
                .Append(@"MERGE INTO ").Append(ParseTable(table)).Append(" AS T").AppendLine()
                .Append(@"USING").AppendLine()
                .Append(@"(").AppendLine()
                .Append(@"SELECT").AppendLine()
                .Append(GetColumnNames(columnInfo, "")).AppendLine()
                .Append(@"FROM JSON_TABLE(@Json, '$'").AppendLine()
                .Append(@"COLUMNS").AppendLine()
                .Append(@"(").AppendLine()
                .Append(columnNamesWithDataType).AppendLine()
                .Append(@")").AppendLine()
                .Append(@")").AppendLine()
                .Append(@") AS S").AppendLine()
                .Append(@"ON ").Append(uniqueKeyJoinClause).AppendLine();

            /* OPTIMIZATION: When all columns are linked to the INDEX, then the table does not have an IDENTITY as PK (the only exception), soa 'BEFORE UPDATE' is not needed */
            if (uniqueKeyColumnNames.Count < columnInfo.Where(x => !x.IsIdentity).Count())
            {
                // Only rows that differ in some non-key, non-identity column are updated; identity
                // and key columns are never assigned.
                sb.Append(@"WHEN MATCHED AND (").AppendLine()
                    .Append(GetUpdateWhereClauseColumnNamesWithoutPK(columnInfo, uniqueKeyColumnNames)).AppendLine()
                    .Append(@")").AppendLine()
                    .Append(@"THEN UPDATE SET").AppendLine()
                    .Append(GetUpdateColumnNamesWithoutPK(columnInfo, uniqueKeyColumnNames)).AppendLine();
            }

            // Identity columns are left out of both lists so the database generates their values;
            // both lists share the same order, so names and values line up.
            sb.Append(@"WHEN NOT MATCHED THEN INSERT (").AppendLine()
                .Append(GetNonIdentityColumnNames(columnInfo)).AppendLine()
                .Append(@")").AppendLine()
                .Append(@"VALUES").AppendLine()
                .Append(@"(").AppendLine()
                .Append(GetNonIdentityColumnNames(columnInfo, "S.")).AppendLine()
                .Append(@");").AppendLine();

            // ::rowcount holds the rows touched by the MERGE, inserts and updates together. With
            // 10 rows before, 3 inserts and 2 updates: MergeCount is 5, the new total is 13,
            // InsertCount is 13 - 10 = 3, and updates are 5 - 3 = 2.
            sb.Append(@"SELECT ::rowcount INTO MergeCount FROM DUMMY;").AppendLine()
                .Append(@"SELECT Count(1) - :CurrentTableCount INTO InsertCount FROM ").Append(ParseTable(table)).Append(";").AppendLine()
                .Append(@"SELECT :InsertCount AS NrOfNew, :MergeCount - :InsertCount AS NrOfChangingUpdates, 0 AS NrOfDeletions FROM DUMMY;").AppendLine()
                .Append(@"END").AppendLine();

            return sb.ToString();
        }

        /// <summary>
        /// Builds a DO block that only counts what a sync would do, modifying nothing. It returns
        /// the same three columns as the import block, so ExecuteImportTableQuery can read either
        /// one.
        /// </summary>
        public string BuildRowCountStatement(string table, List<SyncColumnInfo> columnInfo, List<string> uniqueKeyColumnNames, bool upsertOnly)
        {
            string columnNamesWithDataType = GetColumnNamesWithDataType(columnInfo);
            string uniqueKeyJoinClause = GetUniqueKeyJoinClause(uniqueKeyColumnNames, columnInfo);

            var sb = new StringBuilder();
            // Every path inserts exactly three rows into the table variable: DELETE, UPDATE and
            // INSERT, each with a count or a literal 0. The closing SUMs therefore always find all
            // three actions.
            sb.Append(@"DO").AppendLine()
                .Append(@"BEGIN").AppendLine()
                .Append(@"DECLARE rowcounts TABLE (mergeAction nvarchar(10), rowCounter INT);").AppendLine()
                .Append(@"INSERT INTO :rowcounts (mergeAction, rowCounter)").AppendLine()
                .Append(@"WITH S AS").AppendLine()
                .Append(@"(").AppendLine()
                .Append(@"SELECT").AppendLine()
                .Append(GetColumnNames(columnInfo, "")).AppendLine()
                .Append(@"FROM JSON_TABLE(@Json, '$'").AppendLine()
                .Append(@"COLUMNS").AppendLine()
                .Append(@"(").AppendLine()
                .Append(columnNamesWithDataType).AppendLine()
                .Append(@")").AppendLine()
                .Append(@")").AppendLine()
                .Append(@")").AppendLine();

            // With upsertOnly, the DELETE count is a constant 0 taken from DUMMY, so the UNION ALL
            // keeps its shape.
            if (!upsertOnly)
            {
                sb.Append(@"SELECT 'DELETE' AS mergeAction, COUNT(1) AS rowCounter").AppendLine()
                    .Append(@"FROM ").Append(ParseTable(table)).Append(" AS T").AppendLine()
                    .Append(@"LEFT JOIN S").AppendLine()
                    .Append(@"ON ").Append(uniqueKeyJoinClause).AppendLine()
                    .Append(@"WHERE ").Append(GetWhereClauseNullCheck(uniqueKeyColumnNames, isOnTarget: false)).AppendLine()
                    .Append(@"UNION ALL").AppendLine();
            }
            else
                sb.Append(@"SELECT 'DELETE' AS mergeAction, 0 AS rowCounter FROM DUMMY").AppendLine().Append(@"UNION ALL").AppendLine();

            /* OPTIMIZATION: When all columns are linked to the INDEX, then the table does not have an IDENTITY as PK (the only exception), soa 'BEFORE UPDATE' is not needed */
            if (uniqueKeyColumnNames.Count < columnInfo.Where(x => !x.IsIdentity).Count())
            {
                // Counts each changed matched row once, unlike the delta statement, which emits
                // two rows per change.
                sb.Append(@"SELECT 'UPDATE' AS mergeAction, COUNT(1) AS rowCounter").AppendLine()
                    .Append(@"FROM S").AppendLine()
                    .Append(@"INNER JOIN ").Append(ParseTable(table)).Append(" AS T").AppendLine()
                    .Append(@"ON ").Append(uniqueKeyJoinClause).AppendLine()
                    .Append(@"WHERE ").AppendLine().Append(GetUpdateWhereClauseColumnNamesWithoutPK(columnInfo, uniqueKeyColumnNames)).AppendLine()
                    .Append(@"UNION ALL").AppendLine();
            }
            else
                sb.Append(@"SELECT 'UPDATE' AS mergeAction, 0 AS rowCounter FROM DUMMY").AppendLine().Append(@"UNION ALL").AppendLine();

            // Counts payload rows with no target match, then folds the three rows into a single
            // result row of named totals.
            sb.Append(@"SELECT 'INSERT' AS mergeAction, COUNT(1) AS rowCounter").AppendLine()
                .Append(@"FROM S").AppendLine()
                .Append(@"LEFT JOIN ").Append(ParseTable(table)).Append(" AS T").AppendLine()
                .Append(@"ON ").Append(uniqueKeyJoinClause).AppendLine()
                .Append(@"WHERE ").Append(GetWhereClauseNullCheck(uniqueKeyColumnNames, isOnTarget: true)).Append(";").AppendLine()
                .Append(@"SELECT").AppendLine()
                .Append(@"SUM(CASE WHEN mergeAction = 'INSERT' THEN rowCounter ELSE 0 END) AS NrOfNew,").AppendLine()
                .Append(@"SUM(CASE WHEN mergeAction = 'UPDATE' THEN rowCounter ELSE 0 END) AS NrOfChangingUpdates,").AppendLine()
                .Append(@"SUM(CASE WHEN mergeAction = 'DELETE' THEN rowCounter ELSE 0 END) AS NrOfDeletions").AppendLine()
                .Append(@"FROM :rowcounts;").AppendLine()
                .Append(@"END").AppendLine();

            return sb.ToString();
        }

        #region Private Helper Methods

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' literal: a'b becomes a''b.
        /// Null passes through as null.
        /// </summary>
        private static string? EscapeLiteral(string? value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Sorts by OrdinalPosition and puts one column per line, each prefixed (for example "T."
        /// or "S.") and formatted by ParseColumn.
        /// </summary>
        private string GetColumnNames(List<SyncColumnInfo> columnInfo, string prefix = "")
        {
            return string.Join("," + Environment.NewLine, columnInfo.OrderBy(x => x.OrdinalPosition).Select(x => prefix + ParseColumn(x.ColumnName)));
        }

        /// <summary>
        /// Keeps the given order, with no prefix; used for the key-only projection in the delete
        /// statement.
        /// </summary>
        private string GetColumnNames(List<string> columnNames)
        {
            return string.Join("," + Environment.NewLine, columnNames.Select(ParseColumn));
        }

        /// <summary>
        /// Joins the string form of each SyncColumnInfo, in ordinal order, to fill the JSON_TABLE
        /// COLUMNS list; that formatting is the type's own.
        /// </summary>
        private string GetColumnNamesWithDataType(List<SyncColumnInfo> columnInfo)
        {
            return string.Join("," + Environment.NewLine, columnInfo.OrderBy(x => x.OrdinalPosition));
        }

        /// <summary>
        /// Only key names found in columnInfo take part, in columnInfo's order. A nullable key
        /// compares COALESCE(T.c, default) = COALESCE(S.c, default), so two NULL keys match each
        /// other, which a plain = would reject.
        /// </summary>
        private string GetUniqueKeyJoinClause(List<string> uniqueKeyColumnNames, List<SyncColumnInfo> columnInfo)
        {
            /* Create join, coalesce nullable columns */
            var joinColumnList = columnInfo.Where(x => uniqueKeyColumnNames.Contains(x.ColumnName));
            return string.Join(@" AND ", joinColumnList.Select(x => !x.IsNullable ? "T." + ParseColumn(x.ColumnName) + " = S." + ParseColumn(x.ColumnName) : "COALESCE(T." + ParseColumn(x.ColumnName) + "," + x.SmartDefault + ") = COALESCE(S." + ParseColumn(x.ColumnName) + "," + x.SmartDefault + ")"));
        }

        private string GetWhereClauseNullCheck(List<string> uniqueKeyColumnNames, bool isOnTarget)
        {
            // After an outer join every key column of the missing side is NULL. All of them are
            // tested, because a nullable key column also holds NULL in a row matched through
            // COALESCE.
            return string.Join(" AND ", uniqueKeyColumnNames.Select(x => (isOnTarget ? "T." : "S.") + ParseColumn(x) + " IS NULL"));
        }

        /// <summary>
        /// Spells out a NULL-aware "differs" test for each non-key, non-identity column, since S.c
        /// &lt;&gt; T.c alone is unknown whenever either side is NULL. The tests are joined by OR,
        /// so one changed column is enough.
        /// </summary>
        private string GetUpdateWhereClauseColumnNamesWithoutPK(List<SyncColumnInfo> columnInfo, List<string> uniqueKeyColumnNames)
        {
            return string.Join(" OR" + Environment.NewLine, columnInfo.Where(x => !x.IsIdentity).OrderBy(x => x.OrdinalPosition).Select(x => x.ColumnName).Except(uniqueKeyColumnNames).Select(x => @"(S." + ParseColumn(x) + @" IS NULL AND T." + ParseColumn(x) + @" IS NOT NULL OR S." + ParseColumn(x) + @" IS NOT NULL AND T." + ParseColumn(x) + @" IS NULL OR S." + ParseColumn(x) + @" <> T." + ParseColumn(x) + ")"));
        }

        /// <summary>
        /// Builds the SET list from the same columns and in the same order as the change test, as
        /// T.c = S.c pairs.
        /// </summary>
        private string GetUpdateColumnNamesWithoutPK(List<SyncColumnInfo> columnInfo, List<string> uniqueKeyColumnNames)
        {
            return string.Join("," + Environment.NewLine, columnInfo.Where(x => !x.IsIdentity).OrderBy(x => x.OrdinalPosition).Select(x => x.ColumnName).Except(uniqueKeyColumnNames).Select(x => "T." + ParseColumn(x) + " = S." + ParseColumn(x)));
        }

        /// <summary>
        /// Ordered by OrdinalPosition, so the INSERT column list and the VALUES list built with the
        /// "S." prefix line up.
        /// </summary>
        private string GetNonIdentityColumnNames(List<SyncColumnInfo> columnInfo, string prefix = "")
        {
            return string.Join("," + Environment.NewLine, columnInfo.Where(x => !x.IsIdentity).OrderBy(x => x.OrdinalPosition).Select(x => prefix + ParseColumn(x.ColumnName)));
        }

        /// <summary>
        /// Every column, identity and key included, so both BEFORE and AFTER rows carry the full
        /// row under the original column names.
        /// </summary>
        private string GetUpdateColumnNamesForDelta(List<SyncColumnInfo> columnInfo)
        {
            return string.Join("," + Environment.NewLine, columnInfo.OrderBy(x => x.OrdinalPosition).Select(x => @"CASE WHEN MA.MergeAction = 'BEFORE' THEN T." + ParseColumn(x.ColumnName) + " ELSE S." + ParseColumn(x.ColumnName) + " END AS " + ParseColumn(x.ColumnName)));
        }

        #endregion
    }
}
