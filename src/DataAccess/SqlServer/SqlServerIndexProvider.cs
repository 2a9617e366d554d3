using System.Collections.Generic;
using System.Data;
using System.Linq;
using SyreRo.Model;

namespace SyreRo.DataAccess.SqlServer
{
    /// <summary>
    /// Unique indexes and unique constraints of a SQL Server table, apart from its primary key.
    /// </summary>
    internal class SqlServerIndexProvider : SqlServerProviderBase, IIndexProvider
    {
        /// <summary>
        /// One row per key column of every unique index, in key order. Filtered indexes are left
        /// out, as they make the columns unique for part of the rows only.
        /// </summary>
        public static string GetUniqueIndexColumnsQuery =>
            "SELECT I.name AS IndexName, C.name AS ColumnName " +
            "FROM sys.indexes I " +
            "INNER JOIN sys.index_columns IC ON I.object_id = IC.object_id AND I.index_id = IC.index_id " +
            "INNER JOIN sys.columns C ON IC.object_id = C.object_id AND IC.column_id = C.column_id " +
            "WHERE I.object_id = OBJECT_ID(@table) AND I.is_unique = 1 AND I.is_primary_key = 0 " +
            "AND I.has_filter = 0 AND IC.is_included_column = 0 " +
            "ORDER BY I.name, IC.key_ordinal";

        public SqlServerIndexProvider(MdmConnection connection, string database)
            : base(connection, database, false)
        {
        }

        /// <returns>index name to its columns</returns>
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
            return RunSqlQuery(GetUniqueIndexColumnsQuery, false, new Dictionary<string, object> { { "@table", ParseTable(table) } });
        }
    }
}
