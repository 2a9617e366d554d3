/*
 * Exposes a Databricks connection through the sync provider interface, but only export table
 * listing works: every build, execute and metadata method throws NotSupportedException. The
 * listing reads information_schema.tables for managed tables outside the system schema, can be
 * narrowed to one schema, and returns only schema and table names.
 */
using System.Collections.Generic;
using System.Data;
using SyreRo.Model;
using SyreRo.Model.SyncData;
using Newtonsoft.Json;

namespace SyreRo.DataAccess.Databricks
{
    internal class DatabricksSyncDataProvider : DatabricksProviderBase, ISyncDataProvider
    {
        /// <summary>
        /// {0} takes the optional schema filter and {1} a temporal select; with both empty, the
        /// query ends at the system-schema condition.
        /// </summary>
        public static string GetExportTableInformationQuery => "SELECT table_schema AS SchemaName, table_name AS TableName FROM information_schema.tables " +
                                                                "WHERE table_type = 'MANAGED' AND table_schema <> 'system' {0}{1}";
        
        /// <summary>
        /// The database comes from the connection itself, unlike the test-connection provider,
        /// which is given it separately.
        /// </summary>
        internal DatabricksSyncDataProvider(MdmConnection connection, bool throwExceptionOnError = false) : base(connection, connection.Database, throwExceptionOnError)
        {
        }

        /// <summary>
        /// The statement builders and executors below all throw, so import, delete and delta sync
        /// can't run against a Databricks connection.
        /// </summary>
        public string BuildDeleteStatement(string table, List<SyncColumnInfo> columnInfo, List<string> uniqueKeyColumnNames)
        {
            throw new System.NotSupportedException();
        }

        public string BuildDeltaStatement(string table, List<SyncColumnInfo> columnInfo, List<string> uniqueKeyColumnNames, bool upsertOnly)
        {
            throw new System.NotSupportedException();
        }


        public string BuildImportStatement(string table, List<SyncColumnInfo> columnInfo, List<string> uniqueKeyColumnNames, bool upsertOnly)
        {
            throw new System.NotSupportedException();
        }

        public string BuildRowCountStatement(string table, List<SyncColumnInfo> columnInfo, List<string> uniqueKeyColumnNames, bool upsertOnly)
        {
            throw new System.NotSupportedException();
        }

        public MergeResult ExecuteDeleteTableQuery(string query, string json)
        {
            throw new System.NotSupportedException();
        }

        public DataTable ExecuteDeltaTableQuery(string query, string json)
        {
            throw new System.NotSupportedException();
        }

        public MergeResult ExecuteImportTableQuery(string query, string json)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Key, index and foreign-key lookups throw as well; GetExportTableInfo is the only member
        /// that returns data.
        /// </summary>
        public List<string> GetUniqueKeyColumnNames(string indexName)
        {
            throw new System.NotSupportedException();
        }
        
        public List<SyncColumnInfo> GetSyncColumnInfo(string table)
        {
            throw new System.NotSupportedException();
        }

        public List<SyncTableIndexInfo> GetSyncTableIndexInfo(bool temporalTablesOnly, string optionalTableName, string optionalSchemaName = null)
        {
            throw new System.NotSupportedException();
        }

        public List<KeyValuePair<string, string>> GetForeignKeyTableReferenceMapping()
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// The schema name is bound as a parameter.
        /// </summary>
        public List<ExportTableInfo> GetExportTableInfo(bool temporalTablesOnly, string optionalSchemaName = null)
        {
            // The trailing space keeps the clause apart from the temporal select that follows it.
            var optionalSchemaClause = string.IsNullOrEmpty(optionalSchemaName) ? string.Empty : "AND table_schema = @schemaName ";

            // temporalTablesOnly has no effect: this part stays empty, so the same managed-table
            // list comes back either way.
            var temporalSelect = string.Empty;
            // The schema clause and the (always empty) temporal select go into the {0} and {1}
            // placeholders at the end of the query.
            var query = string.Format(GetExportTableInformationQuery, optionalSchemaClause, temporalSelect);

            // The @schemaName entry is passed even when the clause is left out and its value is
            // null or empty; the query text then contains no such name.
            var dt = RunSqlQuery(query, false, new Dictionary<string, object> { { "@schemaName", optionalSchemaName } });

            var tableInfo = new List<ExportTableInfo>();
            foreach (DataRow row in dt.Rows)
            {
                var schema = row["SchemaName"].ToString();
                var tableName = row["TableName"].ToString();
                // Only names are read, so the other constructor arguments are null, -1 and -1.
                tableInfo.Add(new ExportTableInfo(schema, tableName, null, -1, -1));
            }

            return tableInfo;
        }
    }
}
