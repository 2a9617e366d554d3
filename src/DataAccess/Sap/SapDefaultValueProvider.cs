/*
 * Collects the columns of one SAP table that declare a default value, reading SYS.TABLE_COLUMNS
 * filtered to that table's schema and name. Character-typed defaults are wrapped in single quotes
 * so they read as string literals, except the keywords in SapFunctionExpressions. The unquoted
 * text is kept alongside.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SyreRo.Model;

namespace SyreRo.DataAccess.Sap
{
    internal class SapDefaultValueProvider : SapProviderBase, IDefaultValueProvider
    {
        public static string GetAllDefaultValuesQuery { get { return "SELECT COLUMN_NAME, DEFAULT_VALUE, DATA_TYPE_NAME FROM SYS.TABLE_COLUMNS WHERE DEFAULT_VALUE IS NOT NULL"; } }

        #region C'tor & D'tor
        public SapDefaultValueProvider(MdmConnection connection, string database)
            : base(connection, database)
        {
        }
        #endregion

        #region Implemented Interfaces

        #region IDefaultValueProvider
        public List<DefaultValueColumnInfo> GetDefaultValues(string table)
        {
            string schema, tableName;

            bool splitResult = SplitTable(table, out schema, out tableName);
            // If the name cannot be split into schema and table, the method returns null rather
            // than an empty list.
            if (!splitResult) return null;

            var result = new List<DefaultValueColumnInfo>();

            // Single quotes are doubled so the names fit inside the SQL literals, e.g. O'Neil
            // becomes 'O''Neil'; a null part becomes an empty string.
            string schemaExpression = string.Format(" AND SCHEMA_NAME = '{0}' AND TABLE_NAME = '{1}'",
                (schema ?? string.Empty).Replace("'", "''"),
                (tableName ?? string.Empty).Replace("'", "''"));
            DataTable colInfoResult = RunSqlQuery(GetAllDefaultValuesQuery + schemaExpression);

            foreach (DataRow dr in colInfoResult.Rows)
            {
                string colName = dr["COLUMN_NAME"].ToString();
                string defaultVal = dr["DEFAULT_VALUE"].ToString();
                string dataType = dr["DATA_TYPE_NAME"].ToString();

                string originalValue = defaultVal;

                // The type test is a case-insensitive substring match, so VARCHAR, NVARCHAR and
                // NCHAR all count, while the keyword test needs an exact case-sensitive match: abc
                // becomes 'abc' but CURRENT_USER stays bare.
                if (dataType.ToUpper().Contains("CHAR") && !SapFunctionExpressions.Contains(defaultVal))
                    defaultVal = "'" + defaultVal + "'";

                result.Add(new DefaultValueColumnInfo(colName, defaultVal, originalValue));
            }

            return result;
        }
        #endregion

        #endregion

        /// <summary>
        /// A new list is built on each access.
        /// </summary>
        private List<String> SapFunctionExpressions
        {
            get
            {
                return new List<string>(new string[] { "CURRENT_DATE", "CURRENT_TIME", "CURRENT_TIMESTAMP", "CURRENT_UTCDATE", "CURRENT_UTCTIME", "CURRENT_UTCTIMESTAMP", "CURRENT_USER" });
            }
        }
    }
}
