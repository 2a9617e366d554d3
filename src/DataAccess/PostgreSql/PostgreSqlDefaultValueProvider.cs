/*
 * Reads the column defaults of one table from information_schema.columns and turns each one into a
 * raw value and a cleaned value. The query text is the shared base query plus a schema and table
 * filter built per call, and each row is reduced by first cutting off any cast and then stripping
 * surrounding quotes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using SyreRo.Model;

namespace SyreRo.DataAccess.PostgreSql
{
    internal class PostgreSqlDefaultValueProvider : PostgreSqlProviderBase, IDefaultValueProvider
    {
        /// <summary>
        /// Matches every column with a default in all schemas; GetDefaultValues narrows it by
        /// appending its own filter.
        /// </summary>
        public static string GetAllDefaultValuesQuery { get { return "SELECT column_name, column_default FROM information_schema.columns WHERE column_default IS NOT NULL"; } }

        public PostgreSqlDefaultValueProvider(MdmConnection connection, string database) : base(connection, database, false)
        { }

        /// <returns>list of Default Values in the table </returns>
        public List<DefaultValueColumnInfo> GetDefaultValues(string table)
        {
            string schemaName, tableName;
            bool ok = SplitTable(table, out schemaName, out tableName);
            // A name that cannot be split returns null, not an empty list.
            if (!ok) return null;

            List<DefaultValueColumnInfo> retVal = new List<DefaultValueColumnInfo>();
            // Single quotes in the names are doubled so each name stays inside its SQL string
            // literal.
            string where = string.Format(" AND table_schema = '{0}' AND table_name = '{1}'",
                schemaName == null ? null : schemaName.Replace("'", "''"),
                tableName == null ? null : tableName.Replace("'", "''"));
            var sql = GetAllDefaultValuesQuery + where;
            var tbl = RunSqlQuery(sql);
            foreach (DataRow row in tbl.Rows)
            {
                var colName = row["column_name"].ToString();
                var colVal = row["column_default"].ToString();

                // remove casting 
                if (colVal.Contains("::")) colVal = colVal.Substring(0, colVal.IndexOf("::"));

                var defVal = colVal;

                // remove string things
                if (defVal.StartsWith("'") && defVal.EndsWith("'"))
                {
                    // defVal still equals colVal here, so using colVal's length is the same; 'abc'
                    // becomes abc.
                    defVal = defVal.Substring(1, colVal.Length - 2);
                }

                // The cast-free text and the unquoted value are both kept.
                retVal.Add(new DefaultValueColumnInfo(colName, colVal, defVal));
            }
            return retVal;
        }
    }
}
