using System.Collections.Generic;
using System.Data;
using System.Linq;
using SyreRo.Model;

namespace SyreRo.DataAccess.Sap
{
    /// <summary>
    /// Unique constraints and unique indexes of an SAP HANA table, apart from its primary key.
    /// </summary>
    internal class SapIndexProvider : SapProviderBase, IIndexProvider
    {
        /// <summary>
        /// One row per column of every unique index, in key order. SYS.INDEX_COLUMNS marks the
        /// columns of unique indexes with the constraint 'UNIQUE' or 'NOT NULL UNIQUE' and those of
        /// the primary key with 'PRIMARY KEY'.
        /// </summary>
        public static string GetUniqueIndexColumnsQuery => "SELECT INDEX_NAME AS \"IndexName\", COLUMN_NAME AS \"ColumnName\" " +
                                                           "FROM SYS.INDEX_COLUMNS " +
                                                           "WHERE SCHEMA_NAME = @schemaName AND TABLE_NAME = @tableName " +
                                                           "AND CONSTRAINT IN ('UNIQUE', 'NOT NULL UNIQUE') " +
                                                           "ORDER BY INDEX_NAME, POSITION";

        #region C'tor & D'tor
        internal SapIndexProvider(MdmConnection conn, string database) : base(conn, database, false)
        {
        }
        #endregion

        #region Implemented Interfaces

        #region IIndexProvider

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

        #endregion

        #endregion

        private DataTable GetUniqueIndexColumns(string table)
        {
            if (!SplitTable(table, out string schemaName, out string tableName))
                return null;

            var parameters = new Dictionary<string, object> { { "@schemaName", schemaName }, { "@tableName", tableName } };
            return RunSqlQuery(GetUniqueIndexColumnsQuery, false, parameters);
        }
    }
}
