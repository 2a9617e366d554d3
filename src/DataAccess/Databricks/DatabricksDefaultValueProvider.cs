using System.Collections.Generic;
using System.Data;
using SyreRo.Model;

namespace SyreRo.DataAccess.Databricks
{
    /// <summary>
    /// Column defaults of Databricks (Delta) tables.
    /// </summary>
    internal class DatabricksDefaultValueProvider : DatabricksProviderBase, IDefaultValueProvider
    {
        /// <summary>
        /// column_default holds the default as SQL, e.g. 'EUR' or current_timestamp().
        /// </summary>
        public static string GetAllDefaultValuesQuery => "SELECT column_name, column_default FROM information_schema.columns " +
                                                         "WHERE table_schema = @schemaName AND table_name = @tableName AND column_default IS NOT NULL";

        public DatabricksDefaultValueProvider(MdmConnection connection, string database) : base(connection, database, false)
        {
        }

        /// <returns>list of Default Values in the table; null if the table name has no schema</returns>
        public List<DefaultValueColumnInfo> GetDefaultValues(string table)
        {
            if (!SplitTable(table, out string schemaName, out string tableName))
                return null;

            var result = new List<DefaultValueColumnInfo>();
            var parameters = new Dictionary<string, object> { { "@schemaName", schemaName }, { "@tableName", tableName } };
            DataTable dataTable = RunSqlQuery(GetAllDefaultValuesQuery, false, parameters);
            foreach (DataRow row in dataTable.Rows)
            {
                var columnName = row["column_name"].ToString();
                var defaultValue = row["column_default"].ToString();

                // A text default is shown without its quotes, e.g. 'EUR' becomes EUR.
                var defaultValueDisplay = defaultValue.Length >= 2 && defaultValue.StartsWith("'") && defaultValue.EndsWith("'")
                    ? defaultValue.Substring(1, defaultValue.Length - 2)
                    : defaultValue;

                result.Add(new DefaultValueColumnInfo(columnName, defaultValue, defaultValueDisplay));
            }

            return result;
        }
    }
}
