using System.Collections.Generic;
using System.Data;
using System.Linq;
using SyreRo.Model;

namespace SyreRo.DataAccess.PostgreSql
{
    /// <summary>
    /// Unique indexes (and unique constraints, which PostgreSQL backs by unique indexes) of a
    /// table, apart from its primary key.
    /// </summary>
    internal class PostgreSqlIndexProvider : PostgreSqlProviderBase, IIndexProvider
    {
        /// <summary>
        /// One row per key column of every unique index, in key order. Partial indexes and
        /// indexes on expressions are left out, as they do not make the columns themselves unique.
        /// </summary>
        public static string GetUniqueIndexColumnsQuery =>
            "SELECT ic.relname AS \"IndexName\", att.attname AS \"ColumnName\" " +
            "FROM pg_catalog.pg_index i " +
            "INNER JOIN pg_catalog.pg_class tc ON tc.oid = i.indrelid " +
            "INNER JOIN pg_catalog.pg_namespace ns ON ns.oid = tc.relnamespace " +
            "INNER JOIN pg_catalog.pg_class ic ON ic.oid = i.indexrelid " +
            "CROSS JOIN LATERAL unnest(i.indkey::smallint[]) WITH ORDINALITY AS k(attnum, ord) " +
            "INNER JOIN pg_catalog.pg_attribute att ON att.attrelid = i.indrelid AND att.attnum = k.attnum " +
            "WHERE i.indisunique AND NOT i.indisprimary AND i.indpred IS NULL AND i.indexprs IS NULL " +
            "AND k.ord <= i.indnkeyatts AND ns.nspname = @schemaName AND tc.relname = @tableName " +
            "ORDER BY ic.relname, k.ord";

        internal PostgreSqlIndexProvider(MdmConnection conn, string database) : base(conn, database, false)
        {
        }

        /// <returns>index name to its columns; empty if the table name has no schema</returns>
        public Dictionary<string, List<string>> GetUniqueConstraints(string table)
        {
            var uniqueConstraints = new Dictionary<string, List<string>>();
            DataTable dataTable = GetUniqueIndexColumns(table);
            if (dataTable == null)
                return uniqueConstraints;

            foreach (DataRow row in dataTable.Rows)
            {
                string indexName = row["IndexName"].ToString();
                if (!uniqueConstraints.ContainsKey(indexName))
                    uniqueConstraints.Add(indexName, new List<string>());
                uniqueConstraints[indexName].Add(row["ColumnName"].ToString());
            }

            return uniqueConstraints;
        }

        /// <returns>every column that is part of a unique index, once</returns>
        public List<string> GetUniqueIndexColumnNames(string table)
        {
            DataTable dataTable = GetUniqueIndexColumns(table);
            if (dataTable == null)
                return new List<string>();

            return dataTable.Rows.Cast<DataRow>().Select(x => x["ColumnName"].ToString()).Distinct().ToList();
        }

        private DataTable GetUniqueIndexColumns(string table)
        {
            if (!SplitTable(table, out string schemaName, out string tableName))
                return null;

            var parameters = new Dictionary<string, object> { { "@schemaName", schemaName }, { "@tableName", tableName } };
            return RunSqlQuery(GetUniqueIndexColumnsQuery, false, parameters);
        }
    }
}
