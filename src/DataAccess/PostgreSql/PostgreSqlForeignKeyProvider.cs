using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SyreRo.Model;

namespace SyreRo.DataAccess.PostgreSql
{
    /// <summary>
    /// Foreign keys of PostgreSQL tables and the value lists of the tables they reference.
    /// </summary>
    internal class PostgreSqlForeignKeyProvider : PostgreSqlProviderBase, IForeignKeyProvider
    {
        /// <summary>
        /// One row per column pair of every foreign key; KeyOrdinalPosition is the position of
        /// the pair inside its key. The WHERE condition on the foreign key table or the referenced
        /// table is appended by the caller.
        /// </summary>
        public static string GetForeignKeysQuery =>
            "SELECT con.conname AS \"Constraint_Name\", " +
            "fns.nspname AS \"FK_Schema\", fcl.relname AS \"FK_Table\", fatt.attname AS \"FK_Column\", " +
            "pns.nspname AS \"PK_Schema\", pcl.relname AS \"PK_Table\", patt.attname AS \"PK_Column\", " +
            "k.ord AS \"KeyOrdinalPosition\" " +
            "FROM pg_catalog.pg_constraint con " +
            "CROSS JOIN LATERAL unnest(con.conkey, con.confkey) WITH ORDINALITY AS k(fk_attnum, pk_attnum, ord) " +
            "INNER JOIN pg_catalog.pg_class fcl ON fcl.oid = con.conrelid " +
            "INNER JOIN pg_catalog.pg_namespace fns ON fns.oid = fcl.relnamespace " +
            "INNER JOIN pg_catalog.pg_attribute fatt ON fatt.attrelid = con.conrelid AND fatt.attnum = k.fk_attnum " +
            "INNER JOIN pg_catalog.pg_class pcl ON pcl.oid = con.confrelid " +
            "INNER JOIN pg_catalog.pg_namespace pns ON pns.oid = pcl.relnamespace " +
            "INNER JOIN pg_catalog.pg_attribute patt ON patt.attrelid = con.confrelid AND patt.attnum = k.pk_attnum " +
            "WHERE con.contype = 'f' ";

        public static string ForeignKeyTableCondition => "AND fns.nspname = @schemaName AND fcl.relname = @tableName ORDER BY con.conname, k.ord";

        public static string ReferencedTableCondition => "AND pns.nspname = @schemaName AND pcl.relname = @tableName ORDER BY con.conname, k.ord";

        internal PostgreSqlForeignKeyProvider(MdmConnection conn, string database) : base(conn, database, false)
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
            string selectList = displayColumn == null ? ParseColumn(column) : ParseColumn(column) + ", " + ParseColumn(displayColumn);
            string query = "SELECT DISTINCT " + selectList + " FROM " + ParseColumn(schema) + "." + ParseColumn(table) +
                           " WHERE " + ParseColumn(column) + " IS NOT NULL ORDER BY " + selectList;
            DataTable dataTable = RunSqlQuery(query);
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
            var selectColumns = columns.Concat(displayColumns).Distinct().Select(ParseColumn);
            string query = "SELECT " + (returnDistinctResults ? "DISTINCT " : string.Empty) + string.Join(", ", selectColumns) +
                           " FROM " + ParseColumn(schema) + "." + ParseColumn(table) +
                           " WHERE " + string.Join(" AND ", columns.Select(x => ParseColumn(x) + " IS NOT NULL"));
            return RunSqlQuery(query);
        }

        private DataTable GetForeignKeysFor(string table, string condition)
        {
            if (!SplitTable(table, out string schemaName, out string tableName))
                return null;

            var parameters = new Dictionary<string, object> { { "@schemaName", schemaName }, { "@tableName", tableName } };
            return RunSqlQuery(GetForeignKeysQuery + condition, false, parameters);
        }
    }
}
