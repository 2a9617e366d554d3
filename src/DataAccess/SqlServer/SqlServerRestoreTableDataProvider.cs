/*
 * Reads a temporal table's column metadata and identity flag from SQL Server's catalog views, then
 * turns that metadata into one MERGE statement that brings the current rows back to their state at
 * a past moment. GetColumnInfoForHistoryRestore and GetTableHasIdentity supply the inputs for
 * BuildMergeStatement, and its text is run through ExecuteRestoreTableQuery. Both metadata queries
 * are format strings with the table name spliced in after its single quotes are doubled. The
 * provider keeps no state of its own between calls.
 */
using SyreRo.DataAccess;
using SyreRo.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace SyreRo.DataAccess.SqlServer
{
    /// <summary>
    /// SQL Server provider for restoring a master data table content back in time.
    /// </summary>
    /// <seealso cref="SqlServerProviderBase"/>
    /// <seealso cref="IRestoreTableDataProvider"/>
    class SqlServerRestoreTableDataProvider : SqlServerProviderBase, IRestoreTableDataProvider
    {
        /// <summary>
        /// Query to get column information for restore query
        /// </summary>
        public static string GetColumnInfoForHistoryRestoreQuery
        {
            get
            {
                // The {0} placeholder takes the table name inside OBJECT_ID('...'). Computed
                // columns and generated-always period columns are left out because the later
                // UPDATE and INSERT cannot write them. A column without the MDM_PersistDefault
                // extended property falls to ISNULL(..., 0), so PersistDefault is false.
                // DefaultDefinition is NULL when the column has no default constraint.
                return @"SELECT C.name AS ColumnName, 
CAST(CASE WHEN PKC.column_id IS NOT NULL THEN 1 ELSE 0 END AS BIT) AS IsPrimaryKey, 
CAST(ISNULL(DP.value, 0) AS BIT) AS PersistDefault,
D.definition AS DefaultDefinition
FROM sys.columns C
INNER JOIN sys.tables T ON C.object_id = T.object_id
LEFT JOIN sys.indexes PK ON T.object_id = PK.object_id AND PK.is_primary_key = 1
LEFT JOIN sys.index_columns PKC ON T.object_id = PKC.object_id AND C.column_id = PKC.column_id AND PK.index_id = PKC.index_id
LEFT JOIN sys.extended_properties DP ON C.column_id = DP.minor_id AND C.object_id = DP.major_id AND DP.name = 'MDM_PersistDefault'
LEFT JOIN sys.default_constraints D ON C.default_object_id = D.object_id
WHERE C.object_id = OBJECT_ID('{0}') AND NOT C.is_computed = 1 AND C.generated_always_type = 0";
            }
        }

        /// <summary>
        /// Query to get table has identity
        /// </summary>
        public static string TableHasIdentityQuery
        {
            get
            {
                // OBJECTPROPERTY with 'TableHasIdentity' gives 1 when the table has an identity
                // column, and the cast to BIT lets the scalar map to bool.
                return @"SELECT CAST(OBJECTPROPERTY(OBJECT_ID('{0}'), 'TableHasIdentity') AS BIT) AS TableHasIdentity";
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SqlServerRestoreTableDataProvider"/> class.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="database">The database.</param>
        public SqlServerRestoreTableDataProvider(MdmConnection connection, string database) : base(connection, database, false)
        {
        }

        /// <summary>
        /// Executes restore table query
        /// </summary>
        /// <param name="query">Query that should run</param>
        public void ExecuteRestoreTableQuery(string query)
        {
            // Runs the SQL without reading any result. The string from BuildMergeStatement,
            // including any SET IDENTITY_INSERT lines around it, is passed here as a single batch.
            RunSqlQueryWithoutResult(query, null);
        }

        /// <summary>
        /// Gets column information that is required to generate merge query for restore history
        /// </summary>
        /// <param name="table">Table for which column information should be loaded</param>
        public List<TemporalTableColumnInfo> GetColumnInfoForHistoryRestore(string table)
        {
            var columnInfo = new List<TemporalTableColumnInfo>();

            // Single quotes are doubled so the name stays inside the SQL string literal. For
            // example, dbo.O'Hare becomes dbo.O''Hare. If the name matches no table, OBJECT_ID
            // gives NULL, no row passes the WHERE, and the list comes back empty.
            DataTable dataTable = RunSqlQuery(string.Format(GetColumnInfoForHistoryRestoreQuery, table?.Replace("'", "''")), false, null);
            for (var rowIndex = 0; rowIndex < dataTable.Rows.Count; rowIndex++)
            {
                columnInfo.Add(new TemporalTableColumnInfo()
                {
                    ColumnName = dataTable.Rows[rowIndex]["ColumnName"].ToString(),
                    IsPrimaryKey = Convert.ToBoolean(dataTable.Rows[rowIndex]["IsPrimaryKey"]),
                    PersistDefault = Convert.ToBoolean(dataTable.Rows[rowIndex]["PersistDefault"]),
                    DefaultDefinition = dataTable.Rows[rowIndex]["DefaultDefinition"]?.ToString()
                });
            }

            return columnInfo;
        }

        /// <summary>
        /// Gets if table has identity
        /// </summary>
        public bool GetTableHasIdentity(string table)
        {
            // Uses the same quote doubling as the column query before the name goes into
            // OBJECT_ID('{0}').
            return RunScalarSqlQuery<bool>(string.Format(TableHasIdentityQuery, table?.Replace("'", "''")), null);
        }

        /// <summary>
        /// Generates merge statement to restore table history.
        /// </summary>
        /// <param name="tableName">The table name for which merge should be generated</param>
        /// <param name="whereClause">Where clause that is used to filter data of the table</param>
        /// <param name="restoreDateTime">Restore date time that is used for System_Time query</param>
        /// <param name="columnInfo">Column information that is used to generate merge</param>
        /// <param name="tableHasIdentity">Should generated merge be build with identity insert</param>
        public string BuildMergeStatement(string tableName, string whereClause, DateTime restoreDateTime, List<TemporalTableColumnInfo> columnInfo, bool tableHasIdentity)
        {
            // The leading semicolon ends any earlier statement, which a WITH clause needs. The
            // INSERT column list and VALUES list are both sorted by ColumnName, so each value
            // lines up with its column. A PersistDefault column inserts its default expression
            // instead of the historic value.
            var mergeStatement = new System.Text.StringBuilder();

            // Both CTEs read the same columns under the same whereClause. The target is today's
            // rows, and the source is those rows AS OF restoreDateTime. Merging into the
            // TargetTable CTE, not the base table, keeps WHEN NOT MATCHED BY SOURCE from deleting
            // rows outside the filter. Rows pair on all primary key columns joined with AND. NOT
            // EXISTS over INTERSECT updates only when a non-key, non-PersistDefault column
            // differs, and INTERSECT treats two NULLs as equal. For example, with key Id, plain
            // Name and PersistDefault Stamp, a matched row updates only if Name changed, then
            // takes S.Name and Stamp's default.
            mergeStatement.Append(";WITH TargetTable AS").AppendLine()
            .Append("(").AppendLine()
                .Append("SELECT").AppendLine()
                .Append(string.Join(",", columnInfo.Select(x => ParseColumn(x.ColumnName)))).AppendLine()
                .AppendFormat("FROM {0}", tableName).AppendLine()
                .Append(whereClause).AppendLine()
            .Append("),").AppendLine()
            .Append("SourceTable AS").AppendLine()
            .Append("(").AppendLine()
                .Append("SELECT").AppendLine()
                .Append(string.Join(",", columnInfo.Select(x => ParseColumn(x.ColumnName)))).AppendLine()
                .AppendFormat("FROM {0}", tableName).AppendLine()
                .AppendFormat("FOR SYSTEM_TIME AS OF '{0}'", restoreDateTime.ToString(TypeInformation.SqlDateTime2Format)).AppendLine()
                .Append(whereClause).AppendLine()
            .Append(")").AppendLine()
            .Append("MERGE INTO TargetTable AS T").AppendLine()
            .Append("USING SourceTable AS S").AppendLine()
            .Append("ON ")
                .Append(string.Join(" AND ", columnInfo.Where(x => x.IsPrimaryKey).Select(x => "T." + ParseColumn(x.ColumnName) + "=S." + ParseColumn(x.ColumnName)))).AppendLine()
            .Append("WHEN MATCHED AND (").AppendLine()
                .Append("NOT EXISTS (").AppendLine()
                    .Append("SELECT").AppendLine()
                        .Append(string.Join(",", columnInfo.Where(x => !x.IsPrimaryKey && !x.PersistDefault).Select(x => "S." + ParseColumn(x.ColumnName)))).AppendLine()
                    .Append("INTERSECT").AppendLine()
                    .Append("SELECT").AppendLine()
                        .Append(string.Join(",", columnInfo.Where(x => !x.IsPrimaryKey && !x.PersistDefault).Select(x => "T." + ParseColumn(x.ColumnName)))).AppendLine()
                .Append(")").AppendLine()
            .Append(")").AppendLine()
            .Append("THEN UPDATE SET").AppendLine()
                .Append(string.Join(",", columnInfo.Where(x => !x.IsPrimaryKey).Select(x => !x.PersistDefault ? "T." + ParseColumn(x.ColumnName) + "=S." + ParseColumn(x.ColumnName) : "T." + ParseColumn(x.ColumnName) + "=" + x.DefaultDefinition))).AppendLine()
            .Append("WHEN NOT MATCHED BY TARGET ").AppendLine()
                .Append("THEN INSERT (").AppendLine()
                    .Append(string.Join(",", columnInfo.OrderBy(x => x.ColumnName).Select(x => ParseColumn(x.ColumnName)))).AppendLine()
                .Append(")").AppendLine()
                .Append("VALUES (").AppendLine()
                    .Append(string.Join(",", columnInfo.OrderBy(x => x.ColumnName).Select(x => x.PersistDefault ? x.DefaultDefinition ?? "" : ("S." + ParseColumn(x.ColumnName))))).AppendLine()
                .Append(")").AppendLine()
            .Append("WHEN NOT MATCHED BY SOURCE").AppendLine()
                .Append("THEN DELETE;");

            // Explicit identity values copied from history can be inserted only while
            // IDENTITY_INSERT is ON for the table. The MERGE is therefore wrapped in ON and OFF
            // when tableHasIdentity is true, and other tables get the bare MERGE.
            return tableHasIdentity ?
                $"SET IDENTITY_INSERT {tableName} ON;{Environment.NewLine}{mergeStatement.ToString()}{Environment.NewLine}SET IDENTITY_INSERT {tableName} OFF;"
                : mergeStatement.ToString();
        }
    }
}
