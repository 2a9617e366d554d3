/*
 * Serves PostgreSQL only as a source of table names for export. GetExportTableInfo fills the query
 * template with an optional schema condition, runs it through the base RunSqlQuery and turns each
 * result row into an ExportTableInfo. No other member reads its arguments or the connection, so
 * callers get NotSupportedException before any SQL is built or sent.
 */
using System;
using System.Collections.Generic;
using System.Data;
using SyreRo.Model;
using SyreRo.Model.SyncData;

namespace SyreRo.DataAccess.PostgreSql
{
    /// <summary>
    /// PostgreSQL is an export source only: GetExportTableInfo lists its tables, every sync
    /// (build, execute and metadata) member throws NotSupportedException.
    /// </summary>
    internal class PostgreSqlSyncDataProvider : PostgreSqlProviderBase, ISyncDataProvider
    {
        /// <summary>
        /// The {0} slot sits between a space and ORDER BY, so any condition put into it must end
        /// with a space; with an empty string the text reads ") ORDER BY". The quoted aliases keep
        /// the mixed-case names that the row lookups use, since PostgreSQL folds unquoted names to
        /// lower case. Being expression-bodied, the property rebuilds the string on every read.
        /// </summary>
        public static string GetExportTableInformationQuery => "SELECT table_schema AS \"SchemaName\", table_name AS \"TableName\" FROM information_schema.tables " +
                                                                "WHERE table_type = 'BASE TABLE' AND table_schema NOT IN (" + ExcludedSchemas + ") {0}" +
                                                                "ORDER BY table_schema, table_name";

        /// <summary>
        /// The database name always comes from the connection itself, and throwing on errors stays
        /// off unless the caller asks for it.
        /// </summary>
        internal PostgreSqlSyncDataProvider(MdmConnection connection, bool throwExceptionOnError = false) : base(connection, connection.Database, throwExceptionOnError)
        {
        }

        public string BuildDeleteStatement(string table, List<SyncColumnInfo> columnInfo, List<string> uniqueKeyColumnNames)
        {
            throw new NotSupportedException();
        }

        public string BuildDeltaStatement(string table, List<SyncColumnInfo> columnInfo, List<string> uniqueKeyColumnNames, bool upsertOnly)
        {
            throw new NotSupportedException();
        }

        public string BuildImportStatement(string table, List<SyncColumnInfo> columnInfo, List<string> uniqueKeyColumnNames, bool upsertOnly)
        {
            throw new NotSupportedException();
        }

        public string BuildRowCountStatement(string table, List<SyncColumnInfo> columnInfo, List<string> uniqueKeyColumnNames, bool upsertOnly)
        {
            throw new NotSupportedException();
        }

        public MergeResult ExecuteDeleteTableQuery(string query, string json)
        {
            throw new NotSupportedException();
        }

        public DataTable ExecuteDeltaTableQuery(string query, string json)
        {
            throw new NotSupportedException();
        }

        public MergeResult ExecuteImportTableQuery(string query, string json)
        {
            throw new NotSupportedException();
        }

        public List<string> GetUniqueKeyColumnNames(string indexName)
        {
            throw new NotSupportedException();
        }

        public List<SyncColumnInfo> GetSyncColumnInfo(string table)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// This throws even when temporalTablesOnly is false, so index metadata is never available
        /// from this provider.
        /// </summary>
        public List<SyncTableIndexInfo> GetSyncTableIndexInfo(bool temporalTablesOnly, string optionalTableName, string optionalSchemaName = null)
        {
            throw new NotSupportedException();
        }

        public List<KeyValuePair<string, string>> GetForeignKeyTableReferenceMapping()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The base tables outside the system schemas, optionally of one schema only. PostgreSQL
        /// has no system-versioned tables, so temporalTablesOnly is ignored (as for Databricks).
        /// </summary>
        public List<ExportTableInfo> GetExportTableInfo(bool temporalTablesOnly, string optionalSchemaName = null)
        {
            // Null and empty both mean every schema outside the excluded list.
            var hasSchemaFilter = !string.IsNullOrEmpty(optionalSchemaName);
            // For schema "sales" the query becomes "... NOT IN (...) AND table_schema =
            // @schemaName ORDER BY table_schema, table_name".
            var query = string.Format(GetExportTableInformationQuery, hasSchemaFilter ? "AND table_schema = @schemaName " : string.Empty);
            // The schema name is sent as a query parameter, not spliced into the text; with no
            // filter, null is passed instead of a dictionary.
            var parameters = hasSchemaFilter ? new Dictionary<string, object> { { "@schemaName", optionalSchemaName } } : null;

            var dt = RunSqlQuery(query, false, parameters);

            // A query that returns no rows yields an empty list, never null.
            var tableInfo = new List<ExportTableInfo>();
            foreach (DataRow row in dt.Rows)
            {
                // No action, row or count is known when listing, hence null and -1.
                tableInfo.Add(new ExportTableInfo(row["SchemaName"].ToString(), row["TableName"].ToString(), null, -1, -1));
            }

            return tableInfo;
        }
    }
}
