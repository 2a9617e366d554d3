/*
 * Reads the column defaults of one table from INFORMATION_SCHEMA.COLUMNS and pairs each raw
 * default expression with a stripped form meant for comparison. GetDefaultValues appends a table
 * filter to the shared base query, runs it through the base class and unwraps the parentheses and
 * quotes SQL Server stores around default expressions, returning an empty list when the table has
 * no defaults.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using SyreRo.Model;

namespace SyreRo.DataAccess.SqlServer
{
    /// <summary>
    /// Provides access to default values for a SQL server
    /// </summary>
    class SqlServerDefaultValueProvider : SqlServerProviderBase, IDefaultValueProvider
    {
        /// <summary>
        /// Returns only columns that have a default; it ends in a WHERE clause so callers can
        /// append further AND conditions.
        /// </summary>
        public static string GetAllDefaultValuesQuery { get; } = "SELECT     COLUMN_NAME        AS ColumnName     ,COLUMN_DEFAULT    AS DefaultValue FROM    INFORMATION_SCHEMA.COLUMNS WHERE     COLUMN_DEFAULT IS NOT NULL";

        public SqlServerDefaultValueProvider(MdmConnection connection, string database)
            : base(connection, database, false)
        {
        }

        /// <summary>
        /// Get a collection of all existing default values
        /// </summary>
        /// <param name="table">name of the table</param>
        /// <returns>collection of default value column info</returns>
        public List<DefaultValueColumnInfo> GetDefaultValues(string table)
        {
            List<DefaultValueColumnInfo> result = new List<DefaultValueColumnInfo>();
            // The server builds '[schema].[table]' from each row and compares it with ParseTable's
            // result, so a column matches only when ParseTable yields exactly that bracketed form.
            string tableCondition = " AND '[' + TABLE_SCHEMA + '].[' + TABLE_NAME + ']' = '" + ParseTable(table) + "'";
            DataTable dataTable = RunSqlQuery(GetAllDefaultValuesQuery + tableCondition);
            foreach (DataRow row in dataTable.Rows)
            {
                string column = row["ColumnName"].ToString();
                string defaultValue = row["DefaultValue"].ToString();

                string defaultValueCompare;
                // Every parenthesis is removed, not just the outer ones: "((0))" becomes "0".
                if (defaultValue.StartsWith("((")) 
                {
                    defaultValueCompare = defaultValue.Replace("(", "").Replace(")", "");
                }
                else if (defaultValue.StartsWith("(N'"))
                {
                    // Drops "(N'" at the front and two characters at the end: "(N'abc')" has
                    // length 8, Substring(3, 3) gives "abc".
                    defaultValueCompare = defaultValue.Substring(3, defaultValue.Length - 5);
                }
                else if (defaultValue.StartsWith("(\'") && defaultValue.EndsWith("')"))
                {
                    // Drops "('" and "')": "('abc')" has length 7, Substring(2, 3) gives "abc".
                    defaultValueCompare = defaultValue.Substring(2, defaultValue.Length - 4);
                }
                else
                {
                    // Any other form loses only its outer pair: "(getdate())" has length 11,
                    // Substring(1, 9) gives "getdate()".
                    defaultValueCompare = defaultValue.Substring(1, defaultValue.Length - 2);
                }

                // Both forms are kept, the raw one for display or scripting and the stripped one
                // for comparison.
                result.Add(new DefaultValueColumnInfo(column, defaultValue, defaultValueCompare));
            }

            return result;
        }
    }
}
