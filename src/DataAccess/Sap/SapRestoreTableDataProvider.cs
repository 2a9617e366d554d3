using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using SyreRo.Model;

namespace SyreRo.DataAccess.Sap
{
    /// <summary>
    /// SAP HANA provider for restoring a master data table content back in time, from the
    /// history of a system-versioned table.
    /// </summary>
    /// <seealso cref="SapProviderBase"/>
    /// <seealso cref="IRestoreTableDataProvider"/>
    internal class SapRestoreTableDataProvider : SapProviderBase, IRestoreTableDataProvider
    {
        /// <summary>
        /// Query to get column information for restore query. Row start, row end and calculated
        /// columns are filled by the database; so is an identity column generated always, which
        /// is kept only when it is part of the primary key (to match the rows on).
        /// </summary>
        public static string GetColumnInfoForHistoryRestoreQuery => "SELECT C.COLUMN_NAME AS \"ColumnName\", " +
                                                                    "CASE WHEN PK.COLUMN_NAME IS NOT NULL THEN 'TRUE' ELSE 'FALSE' END AS \"IsPrimaryKey\", " +
                                                                    "C.COMMENTS AS \"Comments\", C.DEFAULT_VALUE AS \"DefaultValue\", C.DATA_TYPE_NAME AS \"DataType\" " +
                                                                    "FROM SYS.TABLE_COLUMNS C " +
                                                                    "LEFT JOIN SYS.INDEX_COLUMNS PK ON PK.SCHEMA_NAME = C.SCHEMA_NAME AND PK.TABLE_NAME = C.TABLE_NAME " +
                                                                    "AND PK.COLUMN_NAME = C.COLUMN_NAME AND PK.CONSTRAINT = 'PRIMARY KEY' " +
                                                                    "WHERE C.SCHEMA_NAME = @schemaName AND C.TABLE_NAME = @tableName " +
                                                                    "AND (C.GENERATION_TYPE IS NULL OR C.GENERATION_TYPE NOT IN ('ALWAYS AS ROW START', 'ALWAYS AS ROW END', 'ALWAYS CALCULATED AS')) " +
                                                                    "AND NOT (C.GENERATION_TYPE = 'ALWAYS AS IDENTITY' AND PK.COLUMN_NAME IS NULL) " +
                                                                    "ORDER BY C.POSITION";

        /// <summary>
        /// Query to get whether a key column of the table is an identity generated always, whose
        /// values cannot be written.
        /// </summary>
        public static string TableHasIdentityQuery => "SELECT COUNT(1) FROM SYS.TABLE_COLUMNS C " +
                                                      "INNER JOIN SYS.INDEX_COLUMNS PK ON PK.SCHEMA_NAME = C.SCHEMA_NAME AND PK.TABLE_NAME = C.TABLE_NAME " +
                                                      "AND PK.COLUMN_NAME = C.COLUMN_NAME AND PK.CONSTRAINT = 'PRIMARY KEY' " +
                                                      "WHERE C.SCHEMA_NAME = @schemaName AND C.TABLE_NAME = @tableName AND C.GENERATION_TYPE = 'ALWAYS AS IDENTITY'";

        /// <summary>
        /// Initializes a new instance of the <see cref="SapRestoreTableDataProvider"/> class.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="database">The database.</param>
        public SapRestoreTableDataProvider(MdmConnection connection, string database) : base(connection, database, false)
        {
        }

        /// <summary>
        /// Executes restore table query
        /// </summary>
        /// <param name="query">Query that should run</param>
        public void ExecuteRestoreTableQuery(string query)
        {
            RunSqlQueryWithoutResult(query, null);
        }

        /// <summary>
        /// Gets column information that is required to generate merge query for restore history.
        /// A column keeps its default when its comment holds the persist-default property; the
        /// default is then written as SQL (text defaults quoted, as SapDefaultValueProvider does).
        /// </summary>
        /// <param name="table">Table for which column information should be loaded</param>
        public List<TemporalTableColumnInfo> GetColumnInfoForHistoryRestore(string table)
        {
            var columnInfo = new List<TemporalTableColumnInfo>();
            if (!SplitTable(table, out string schemaName, out string tableName))
                return columnInfo;

            var parameters = new Dictionary<string, object> { { "@schemaName", schemaName }, { "@tableName", tableName } };
            DataTable dataTable = RunSqlQuery(GetColumnInfoForHistoryRestoreQuery, false, parameters);
            for (var rowIndex = 0; rowIndex < dataTable.Rows.Count; rowIndex++)
            {
                var comment = dataTable.Rows[rowIndex]["Comments"].ToString();
                var persistDefault = InternalExtendedProperties.GetPropertyFromComment(comment, InternalExtendedProperties.PersistDefault.Name);
                var defaultValue = dataTable.Rows[rowIndex]["DefaultValue"];

                columnInfo.Add(new TemporalTableColumnInfo()
                {
                    ColumnName = dataTable.Rows[rowIndex]["ColumnName"].ToString(),
                    IsPrimaryKey = bool.Parse(dataTable.Rows[rowIndex]["IsPrimaryKey"].ToString()),
                    PersistDefault = persistDefault != null && persistDefault.Value.Value == InternalExtendedProperties.PersistDefault.Value,
                    DefaultDefinition = defaultValue == DBNull.Value ? null : GetDefaultDefinition(defaultValue.ToString(), dataTable.Rows[rowIndex]["DataType"].ToString())
                });
            }

            return columnInfo;
        }

        /// <summary>
        /// Gets if a key column of the table is an identity generated always
        /// </summary>
        public bool GetTableHasIdentity(string table)
        {
            if (!SplitTable(table, out string schemaName, out string tableName))
                return false;

            var parameters = new Dictionary<string, object> { { "@schemaName", schemaName }, { "@tableName", tableName } };
            return RunScalarSqlQuery<int>(TableHasIdentityQuery, parameters) > 0;
        }

        /// <summary>
        /// Generates the statement that restores the rows of the where clause to their state at
        /// the restore time: rows of that time are merged into the table, and rows created since
        /// are deleted. SAP HANA's MERGE has no "not matched by source", so the delete is a
        /// statement of its own and both run in one anonymous block. An identity generated always
        /// cannot be written, so with tableHasIdentity deleted rows are not inserted again.
        /// </summary>
        /// <param name="tableName">The table name for which merge should be generated</param>
        /// <param name="whereClause">Where clause that is used to filter data of the table</param>
        /// <param name="restoreDateTime">Restore date time that is used for System_Time query</param>
        /// <param name="columnInfo">Column information that is used to generate merge</param>
        /// <param name="tableHasIdentity">Whether a key column is an identity generated always</param>
        public string BuildMergeStatement(string tableName, string whereClause, DateTime restoreDateTime, List<TemporalTableColumnInfo> columnInfo, bool tableHasIdentity)
        {
            var table = ParseTable(tableName);
            var asOf = "FOR SYSTEM_TIME AS OF '" + restoreDateTime.ToString(TypeInformation.SqlDateTime2Format, CultureInfo.InvariantCulture) + "'";
            var compareColumns = columnInfo.Where(x => !x.IsPrimaryKey && !x.PersistDefault).Select(x => ParseColumn(x.ColumnName)).ToList();
            var updateColumns = columnInfo.Where(x => !x.IsPrimaryKey).ToList();

            var mergeStatement = new System.Text.StringBuilder();

            mergeStatement.Append("DO").AppendLine()
            .Append("BEGIN").AppendLine()
            .AppendFormat("MERGE INTO {0} AS T", table).AppendLine()
            .Append("USING").AppendLine()
            .Append("(").AppendLine()
                .Append("SELECT").AppendLine()
                .Append(string.Join(",", columnInfo.Select(x => ParseColumn(x.ColumnName)))).AppendLine()
                .AppendFormat("FROM {0}", table).AppendLine()
                .Append(asOf).AppendLine()
                .Append(whereClause).AppendLine()
            .Append(") AS S").AppendLine()
            .Append("ON ")
                .Append(string.Join(" AND ", columnInfo.Where(x => x.IsPrimaryKey).Select(x => "T." + ParseColumn(x.ColumnName) + "=S." + ParseColumn(x.ColumnName)))).AppendLine();

            // A table of key columns only has nothing to update.
            if (updateColumns.Count > 0)
            {
                // Only rows that differ are updated, so unchanged rows get no new version.
                if (compareColumns.Count > 0)
                {
                    mergeStatement.Append("WHEN MATCHED AND (").AppendLine()
                        .Append(string.Join(" OR" + Environment.NewLine, compareColumns.Select(x => "(S." + x + " IS NULL AND T." + x + " IS NOT NULL OR S." + x + " IS NOT NULL AND T." + x + " IS NULL OR S." + x + " <> T." + x + ")"))).AppendLine()
                        .Append(")").AppendLine();
                }
                else
                    mergeStatement.Append("WHEN MATCHED").AppendLine();

                mergeStatement.Append("THEN UPDATE SET").AppendLine()
                    .Append(string.Join(",", updateColumns.Select(x => !x.PersistDefault ? "T." + ParseColumn(x.ColumnName) + "=S." + ParseColumn(x.ColumnName) : "T." + ParseColumn(x.ColumnName) + "=" + (x.DefaultDefinition ?? "NULL")))).AppendLine();
            }

            if (!tableHasIdentity)
            {
                mergeStatement.Append("WHEN NOT MATCHED").AppendLine()
                    .Append("THEN INSERT (").AppendLine()
                        .Append(string.Join(",", columnInfo.Select(x => ParseColumn(x.ColumnName)))).AppendLine()
                    .Append(")").AppendLine()
                    .Append("VALUES (").AppendLine()
                        .Append(string.Join(",", columnInfo.Select(x => x.PersistDefault ? x.DefaultDefinition ?? "NULL" : ("S." + ParseColumn(x.ColumnName))))).AppendLine()
                    .Append(")").AppendLine();
            }

            mergeStatement.Append(";").AppendLine()
            .AppendFormat("DELETE FROM {0}", table).AppendLine()
            .AppendFormat("WHERE \"$rowid$\" IN (SELECT \"$rowid$\" FROM {0}", table).AppendLine()
                .Append(whereClause).AppendLine()
            .Append(")").AppendLine()
            .AppendFormat("AND NOT EXISTS (SELECT 1 FROM {0}", table).AppendLine()
                .Append(asOf).AppendLine()
                .Append(whereClause).AppendLine()
            .Append(");").AppendLine()
            .Append("END");

            return mergeStatement.ToString();
        }

        /// <summary>
        /// SAP HANA keeps a default as its bare value: text defaults are quoted, while the
        /// CURRENT_* functions and other types are written as they are.
        /// </summary>
        private static string GetDefaultDefinition(string defaultValue, string dataType)
        {
            if (dataType.ToUpper().Contains("CHAR") && !SapFunctionExpressions.Contains(defaultValue))
                return "'" + defaultValue.Replace("'", "''") + "'";

            return defaultValue;
        }

        private static List<string> SapFunctionExpressions => new List<string> { "CURRENT_DATE", "CURRENT_TIME", "CURRENT_TIMESTAMP", "CURRENT_UTCDATE", "CURRENT_UTCTIME", "CURRENT_UTCTIMESTAMP", "CURRENT_USER" };
    }
}
