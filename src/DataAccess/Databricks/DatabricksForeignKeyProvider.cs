using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SyreRo.Model;

namespace SyreRo.DataAccess.Databricks
{
    /// <summary>
    /// Foreign keys of Unity Catalog tables (informational constraints, which Databricks does not
    /// enforce) and the value lists of the tables they reference.
    /// </summary>
    internal class DatabricksForeignKeyProvider : DatabricksProviderBase, IForeignKeyProvider
    {
        /// <summary>
        /// One row per column pair of every foreign key of the current catalog; KeyOrdinalPosition
        /// is the position of the pair inside its key. The WHERE condition on the foreign key
        /// table or the referenced table is appended.
        /// </summary>
        public static string GetForeignKeysQuery => "SELECT rc.constraint_name AS Constraint_Name, " +
                                                    "fk.table_schema AS FK_Schema, fk.table_name AS FK_Table, fk.column_name AS FK_Column, " +
                                                    "pk.table_schema AS PK_Schema, pk.table_name AS PK_Table, pk.column_name AS PK_Column, " +
                                                    "fk.ordinal_position AS KeyOrdinalPosition " +
                                                    "FROM information_schema.referential_constraints rc " +
                                                    "INNER JOIN information_schema.key_column_usage fk ON fk.constraint_catalog = rc.constraint_catalog " +
                                                    "AND fk.constraint_schema = rc.constraint_schema AND fk.constraint_name = rc.constraint_name " +
                                                    "INNER JOIN information_schema.key_column_usage pk ON pk.constraint_catalog = rc.unique_constraint_catalog " +
                                                    "AND pk.constraint_schema = rc.unique_constraint_schema AND pk.constraint_name = rc.unique_constraint_name " +
                                                    "AND pk.ordinal_position = fk.position_in_unique_constraint ";

        public static string ForeignKeyTableCondition => "WHERE fk.table_schema = @schemaName AND fk.table_name = @tableName ORDER BY rc.constraint_name, fk.ordinal_position";

        public static string ReferencedTableCondition => "WHERE pk.table_schema = @schemaName AND pk.table_name = @tableName ORDER BY rc.constraint_name, fk.ordinal_position";

        internal DatabricksForeignKeyProvider(MdmConnection conn, string database) : base(conn, database, false)
        {
        }

        /// <summary>
        /// Foreign keys held by the table.
        /// </summary>
        /// <returns>null if the table name has no schema</returns>
        public DataTable GetForeignKeys(string table)
        {
            return GetForeignKeysFor(table, ForeignKeyTableCondition);
        }

        /// <summary>
        /// Foreign keys of other tables that reference the table.
        /// </summary>
        public DataTable GetReferencingForeignKeys(string table)
        {
            return GetForeignKeysFor(table, ReferencedTableCondition);
        }

        /// <summary>
        /// Distinct non-NULL values of the column, ordered, with the display column's value in a
        /// second column when one is given.
        /// </summary>
        public object[,] GetListForDataValidation(string schema, string table, string column, string displayColumn = null)
        {
            DataTable dataTable = RunSqlQuery(BuildListForDataValidationQuery(schema, table, column, displayColumn));
            if (dataTable == null)
                return null;

            object[,] list = new object[dataTable.Rows.Count, dataTable.Columns.Count];
            for (int i = 0; i < dataTable.Rows.Count; i++)
                for (int j = 0; j < dataTable.Columns.Count; j++)
                    list[i, j] = dataTable.Rows[i][j] == DBNull.Value ? null : dataTable.Rows[i][j];

            return list;
        }

        /// <summary>
        /// The key columns and display columns of the referenced table, for rows whose key columns
        /// are all set.
        /// </summary>
        public DataTable GetListForDataValidation(string schema, string table, IEnumerable<string> columns, IEnumerable<string> displayColumns, bool returnDistinctResults = true)
        {
            return RunSqlQuery(BuildListForDataValidationQuery(schema, table, columns, displayColumns, returnDistinctResults));
        }

        internal static string BuildListForDataValidationQuery(string schema, string table, string column, string displayColumn)
        {
            string selectList = displayColumn == null ? ParseColumn(column) : ParseColumn(column) + ", " + ParseColumn(displayColumn);
            return "SELECT DISTINCT " + selectList + " FROM " + ParseColumn(schema) + "." + ParseColumn(table) +
                   " WHERE " + ParseColumn(column) + " IS NOT NULL ORDER BY " + selectList;
        }

        internal static string BuildListForDataValidationQuery(string schema, string table, IEnumerable<string> columns, IEnumerable<string> displayColumns, bool returnDistinctResults)
        {
            var selectColumns = columns.Concat(displayColumns).Distinct().Select(ParseColumn);
            return "SELECT " + (returnDistinctResults ? "DISTINCT " : string.Empty) + string.Join(", ", selectColumns) +
                   " FROM " + ParseColumn(schema) + "." + ParseColumn(table) +
                   " WHERE " + string.Join(" AND ", columns.Select(x => ParseColumn(x) + " IS NOT NULL"));
        }

        private DataTable GetForeignKeysFor(string table, string condition)
        {
            if (!SplitTable(table, out string schemaName, out string tableName))
                return null;

            // ODBC binds each marker in the order the names appear in the query.
            var parameters = new Dictionary<string, object> { { "@schemaName", schemaName }, { "@tableName", tableName } };
            return RunSqlQuery(GetForeignKeysQuery + condition, false, parameters);
        }
    }
}
