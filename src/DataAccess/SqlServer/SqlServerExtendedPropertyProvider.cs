/*
 * Reads and writes SQL Server extended properties: table and column properties, display names,
 * read-only and hidden flags, foreign-key name columns and a database-level connection color.
 * Queries are static strings; most end with an equality on a bracketed '[schema].[object]' name so
 * the reading methods append a quoted name, while the add, update and drop statements are format
 * templates filled with escaped arguments. Every read runs only when ServerVersion is SQL2008 or
 * later and otherwise returns an empty collection, null or false; the two write methods have no
 * such check. All execution goes through the base class, partly via thin EP-suffixed wrappers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using SyreRo.Model;

namespace SyreRo.DataAccess.SqlServer
{
    /// <summary>
    /// Provides access to extended properties for a SQL server
    /// </summary>
    class SqlServerExtendedPropertyProvider : SqlServerProviderBase, IExtendedPropertyProvider
    {
        /// <summary>
        /// Properties on the table itself have minor_id 0 and match no column, so the LEFT JOIN
        /// keeps them with a DBNull ColumnName, which the readers turn into "" via ToString. class
        /// = 1 limits results to object and column properties.
        /// </summary>
        public static string GetAllExtendedPropertiesForTableQuery { get; } =
            "SELECT c.name AS ColumnName, "
            + "p.name AS PropertyName, "
            + "CONVERT(nvarchar(max), p.value) AS PropertyValue "
            + "FROM sys.objects AS o "
            + "INNER JOIN sys.schemas AS s "
                + "ON o.schema_id = s.schema_id "
            + "INNER JOIN sys.extended_properties AS p "
                + "ON p.major_id = o.object_id "
                + "AND p.class = 1 "
            + "LEFT JOIN sys.all_columns AS c "
                + "ON c.object_id = p.major_id "
                + "AND c.column_id = p.minor_id "
            + "WHERE '[' + s.name + '].[' + o.name + ']' = ";

        /// <summary>
        /// Returns the DisplayNameForeignKey property value attached to one column; it ends with
        /// "=" and expects a quoted '[schema].[table].[column]' literal appended.
        /// </summary>
        public static string GetForeignKeyDisplayMDMFlagColumnsForTableQuery =>
            "SELECT " +
                "CONVERT(nvarchar(max), p.value) AS ReferencedColumn " 
                + "FROM sys.tables AS t "
                + "INNER JOIN sys.schemas AS s"
                    + "\tON\tt.schema_id = s.schema_id "
                + "INNER JOIN sys.all_columns AS c "
                + "ON c.object_id = t.object_id "
                + "INNER JOIN sys.extended_properties AS p "
                + "ON p.major_id = t.object_id "
                + "AND p.minor_id = c.column_id "
                + "AND p.class = 1 "
            + "WHERE p.name='" + InternalExtendedProperties.DisplayNameForeignKey.Name + "' " +
                "AND '[' + s.name + '].[' + t.name + '].[' + c.name + ']' = ";

        /// <summary>
        /// class = 0 selects properties on the database itself; only a ConnectionColor value
        /// starting with '#' qualifies, and TOP 1 yields at most one value.
        /// </summary>
        public static string GetConnectionColorQuery =>
            "SELECT TOP 1 [value] "
            + "FROM sys.extended_properties "
            + "WHERE"
                + "[class] = 0 "
                + "AND[name] = '" + InternalExtendedProperties.ConnectionColor.Name + "' "
                + "AND CONVERT(nvarchar(50), [value]) LIKE '#%'";

        /// <summary>
        /// Placeholders: {0} schema, {1} object name, {2} level-1 object type, {3} column, {4}
        /// property name, {5} value; this order matches the argument order in CrudExtendedProperty.
        /// </summary>
        public static string AddExtendedPropertyForColumnQuery { get; } =
            "EXEC sys.sp_addextendedproperty "
            + "@level0type = N'Schema', @level0name = '{0}', "
            + "@level1type = N'{2}',  @level1name = '{1}', "
            + "@level2type = N'Column', @level2name = '{3}', "
            + "@name = N'{4}', @value = '{5}';";

        /// <summary>
        /// Same placeholders as the add template; the stored procedure changes the value of a
        /// property that already exists.
        /// </summary>
        public static string UpdateExtendedPropertyForColumnQuery { get; } =
            "EXEC sys.sp_updateextendedproperty "
            + "@level0type = N'Schema', @level0name = '{0}', "
            + "@level1type = N'{2}',  @level1name = '{1}', "
            + "@level2type = N'Column', @level2name = '{3}', "
            + "@name = N'{4}', @value = '{5}';";

        /// <summary>
        /// Same placeholders minus the value, since dropping needs only the property's location and
        /// name.
        /// </summary>
        public static string DeleteExtendedPropertyForColumnQuery { get; } =
            "EXEC sys.sp_dropextendedproperty "
            + "@level0type = N'Schema', @level0name = '{0}', "
            + "@level1type = N'{2}',  @level1name = '{1}', "
            + "@level2type = N'Column', @level2name = '{3}', "
            + "@name = N'{4}'";

        /// <summary>
        /// Object-level form without the column level: {3} is the property name and {4} the value.
        /// </summary>
        public static string AddExtendedPropertyForObjectQuery { get; } =
            "EXEC sys.sp_addextendedproperty "
            + "@level0type = N'Schema', @level0name = '{0}', "
            + "@level1type = N'{2}',  @level1name = '{1}', "
            + "@name = N'{3}', @value = '{4}';";

        /// <summary>
        /// Object-level update with the same placeholders as the object-level add.
        /// </summary>
        public static string UpdateExtendedPropertyForObjectQuery { get; } =
            "EXEC sys.sp_updateextendedproperty "
            + "@level0type = N'Schema', @level0name = '{0}', "
            + "@level1type = N'{2}',  @level1name = '{1}', "
            + "@name = N'{3}', @value = '{4}';";

        /// <summary>
        /// Object-level drop; {3} is the property name and there is no value.
        /// </summary>
        public static string DeleteExtendedPropertyForObjectQuery { get; } =
            "EXEC sys.sp_dropextendedproperty "
            + "@level0type = N'Schema', @level0name = '{0}', "
            + "@level1type = N'{2}',  @level1name = '{1}', "
            + "@name = N'{3}'";

        /// <summary>
        /// minor_id = 0 keeps only properties on the object, not its columns; names come back as
        /// "schema.name" without brackets. GetTableDisplayName appends an AND filter after the
        /// WHERE clause.
        /// </summary>
        public static string GetTableDisplayNamesQuery =>
            "SELECT CONVERT(nvarchar(max), p.value) AS DisplayName , s.name + '.' + o.name AS TableName "
            + "FROM sys.objects AS o "
            + "INNER JOIN sys.schemas AS s"
                + "\tON\to.schema_id = s.schema_id "
            + "INNER JOIN sys.extended_properties AS p ON p.major_id = o.object_id AND p.class = 1 "
            + "WHERE p.name='" + InternalExtendedProperties.DisplayName.Name + "' AND p.minor_id = 0";

        /// <summary>
        /// A row appears only when the property value equals IsReadOnly.Value, so any other stored
        /// value counts as not read-only.
        /// </summary>
        public static string GetObjectIsReadOnlyQuery =>
            "SELECT s.name + '.' + o.name AS ObjectName , CONVERT(nvarchar(max), p.value) AS IsReadOnly "
            + "FROM sys.objects AS o "
            + "INNER JOIN sys.schemas AS s"
                + "\tON\to.schema_id = s.schema_id "
            + "INNER JOIN sys.extended_properties AS p ON p.major_id = o.object_id AND p.class = 1 "
            + "WHERE p.name='" + InternalExtendedProperties.IsReadOnly.Name + "' "
                + "AND p.minor_id = 0 "
                + "AND CONVERT(nvarchar(max), p.value) = '" + InternalExtendedProperties.IsReadOnly.Value + "' " +
                "AND '[' + s.name + '].[' + o.name + ']' = ";

        /// <summary>
        /// Has no trailing name filter: it lists every hidden object in the current database.
        /// </summary>
        public static string GetHiddenTableQuery =>
            "SELECT s.name + '.' + o.name AS ObjectName , CONVERT(nvarchar(max), p.value) AS IsHidden "
            + "FROM sys.objects AS o "
            + "INNER JOIN sys.schemas AS s"
                + "\tON\to.schema_id = s.schema_id "
            + "INNER JOIN sys.extended_properties AS p ON p.major_id = o.object_id AND p.class = 1 "
            + "WHERE p.name='" + InternalExtendedProperties.IsHiddenFlag.Name + "' "
                + "AND p.minor_id = 0 "
                + "AND CONVERT(nvarchar(max), p.value) = '" + InternalExtendedProperties.IsHiddenFlag.Value + "' ";

        /// <summary>
        /// Joining on c.column_id = p.minor_id keeps only column-level DisplayName properties, one
        /// row per named column of the table appended after "=".
        /// </summary>
        public static string GetColumnDisplayNamesQuery =>
            "SELECT CONVERT(nvarchar(max), p.value) AS DisplayName , c.name AS ColumnName "
            + "FROM sys.objects AS o "
            + "INNER JOIN sys.schemas AS s ON o.schema_id = s.schema_id "
            + "INNER JOIN sys.columns AS c ON o.object_id = c.object_id "
            + "INNER JOIN sys.extended_properties AS p ON p.major_id = o.object_id AND p.class = 1 AND c.column_id = p.minor_id "
            + "WHERE p.name='" + InternalExtendedProperties.DisplayName.Name + "' AND '[' + s.name + '].[' + o.name + ']' = ";

        public SqlServerExtendedPropertyProvider(MdmConnection connection, string database)
            : base(connection, database, false)
        {
        }

        /// <summary>
        /// Doubles single quotes so a value fits inside a T-SQL string literal: "it's" becomes
        /// "it''s"; null stays null.
        /// </summary>
        private static string EscapeLiteral(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// These EP wrappers delegate unchanged to the base-class runners.
        /// </summary>
        private DataTable RunSqlQueryEP(string query)
        {
            return RunSqlQuery(query);
        }

        private T RunScalarSqlQueryEP<T>(string query)
        {
            return RunScalarSqlQuery<T>(query);
        }

        private void RunSqlQueryWithoutResultEP(string query)
        {
            RunSqlQueryWithoutResult(query);
        }

        /// <summary>
        /// Gets all extended properties for a given table
        /// </summary>
        /// <param name="table">name of the table</param>
        /// <returns>a list of extended properties</returns>
        public List<ExtendedProperty> GetExtendedPropertiesFor(string table)
        {
            List<ExtendedProperty> result = new List<ExtendedProperty>();

            if (ServerVersion >= SqlServerVersion.SQL2008)
            {
                // Servers older than SQL2008 skip the query, so the list stays empty.
                string sql = GetAllExtendedPropertiesForTableQuery + "'" + ParseTable(table) + "'";
                DataTable dataTable = RunSqlQuery(sql);

                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    // Columns 0 to 2 are ColumnName, PropertyName and PropertyValue; a table-level
                    // property has an empty column name.
                    result.Add(new ExtendedProperty(dataTable.Rows[i][0].ToString(), dataTable.Rows[i][1].ToString(), dataTable.Rows[i][2].ToString()));
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the extended properties of the columns of an MDM table
        /// </summary>
        /// <param name="table">name of the table</param>
        /// <param name="extendedPropertyName">name of the extended property to filter on, or empty for all</param>
        /// <returns>a collection of extended properties</returns>
        public List<ExtendedProperty> GetExtendedColumnPropertiesFor(string table, string extendedPropertyName)
        {
            List<ExtendedProperty> result = new List<ExtendedProperty>();

            if (ServerVersion >= SqlServerVersion.SQL2008)
            {
                string sql = GetAllExtendedPropertiesForTableQuery + "'" + ParseTable(table) + "'";
                // Null or empty means no name filter, so every property of the table and its
                // columns is returned.
                if (!String.IsNullOrEmpty(extendedPropertyName))
                    sql += " AND p.name = '" + EscapeLiteral(extendedPropertyName) + "'";

                DataTable dataTable = RunSqlQuery(sql);

                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    result.Add(new ExtendedProperty(dataTable.Rows[i][0].ToString(), dataTable.Rows[i][1].ToString(), dataTable.Rows[i][2].ToString()));
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the name-columns for a given column.
        /// </summary>
        /// <param name="schema">name of the schema in which the table is contained</param>
        /// <param name="table">name of the table in which the column is contained</param>
        /// <param name="column">name of the column to determine which are the name-columns for</param>
        /// <returns>String containing the name-columns separated with a comma or null if no name-columns exist for the column</returns>
        public string GetForeignKeyNameColumnsFor(string schema, string table, string column)
        {
            string nameColumns = null;
            // Built before the version check and escaped as a whole, brackets included, before
            // being appended as a literal.
            string qualifiedColumn = "[" + schema + "].[" + table + "].[" + column + "]";
            if (ServerVersion >= SqlServerVersion.SQL2008)
            {
                DataTable dataTable = RunSqlQueryEP(GetForeignKeyDisplayMDMFlagColumnsForTableQuery + "'" + EscapeLiteral(qualifiedColumn) + "'");

                // No matching row gives null; when several match, only the first row's value is
                // used.
                if (dataTable == null || dataTable.Columns.Count == 0 || dataTable.Rows.Count == 0)
                    return null;
                nameColumns = dataTable.Rows[0][0].ToString();
            }

            return nameColumns;
        }

        /// <summary>
        /// Get the connection color stored in a extended property of the database
        /// </summary>
        /// <returns>color or null</returns>
        public string GetConnectionColor()
        {
            string result = null;
            if (ServerVersion >= SqlServerVersion.SQL2008)
            {
                // Null on servers older than SQL2008 or when no matching color exists.
                result = RunScalarSqlQueryEP<String>(GetConnectionColorQuery);
            }

            return result;
        }

        public void CrudExtendedProperty(string schemaName, string tableName, string objectType, string columnHeader, string extendedPropertyName, string value, bool exists)
        {
            // Decision: not existing with an empty value does nothing; not existing with a value
            // adds; existing with a value updates; existing with an empty value drops.
            if (!exists && value == String.Empty)
                return;

            // Every argument goes through EscapeLiteral before formatting, so quotes in names or
            // values stay inside their literals.
            string query = !exists 
                ? string.Format(AddExtendedPropertyForColumnQuery, EscapeLiteral(schemaName), EscapeLiteral(tableName), EscapeLiteral(objectType), EscapeLiteral(columnHeader), EscapeLiteral(extendedPropertyName), EscapeLiteral(value)) 
                : value != String.Empty
                    ? string.Format(UpdateExtendedPropertyForColumnQuery, EscapeLiteral(schemaName), EscapeLiteral(tableName), EscapeLiteral(objectType), EscapeLiteral(columnHeader), EscapeLiteral(extendedPropertyName), EscapeLiteral(value))
                    : string.Format(DeleteExtendedPropertyForColumnQuery, EscapeLiteral(schemaName), EscapeLiteral(tableName), EscapeLiteral(objectType), EscapeLiteral(columnHeader), EscapeLiteral(extendedPropertyName));
            RunSqlQueryWithoutResultEP(query);
        }

        /// <summary>
        /// Object-level overload with the same decision rules, minus the column argument.
        /// </summary>
        public void CrudExtendedProperty(string schemaName, string tableName, string objectType, string extendedPropertyName, string value, bool exists)
        {
            if (!exists && value == String.Empty)
                return;

            string query = !exists
                ? string.Format(AddExtendedPropertyForObjectQuery, EscapeLiteral(schemaName), EscapeLiteral(tableName), EscapeLiteral(objectType), EscapeLiteral(extendedPropertyName), EscapeLiteral(value))
                : value != String.Empty
                    ? string.Format(UpdateExtendedPropertyForObjectQuery, EscapeLiteral(schemaName), EscapeLiteral(tableName), EscapeLiteral(objectType), EscapeLiteral(extendedPropertyName), EscapeLiteral(value))
                    : string.Format(DeleteExtendedPropertyForObjectQuery, EscapeLiteral(schemaName), EscapeLiteral(tableName), EscapeLiteral(objectType), EscapeLiteral(extendedPropertyName));
            RunSqlQueryWithoutResultEP(query);
        }

        /// <summary>
        /// Get a collection of all table names who has an defined display-name
        /// </summary>
        /// <returns>collection of table names with display-names</returns>
        public Dictionary<string, string> GetTableDisplayNames()
        {
            Dictionary<string, string> result = new Dictionary<string, string>();

            if (ServerVersion >= SqlServerVersion.SQL2008)
            {
                DataTable dataTable = RunSqlQueryEP(GetTableDisplayNamesQuery);

                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    string displayName = dataTable.Rows[i][0].ToString();
                    string tableName = dataTable.Rows[i][1].ToString();
                    // Keyed by "schema.name"; Dictionary.Add throws ArgumentException if the same
                    // table name appears twice.
                    result.Add(tableName, displayName);
                }
            }

            return result;
        }

        public string GetTableDisplayName(string schema, string table)
        {
            if (ServerVersion >= SqlServerVersion.SQL2008)
            {
                // OBJECT_ID resolves the bracketed name to the object's id, narrowing the shared
                // query to one table; the scalar runner returns the display name, and older
                // servers give null.
                string qualifiedTable = " AND p.major_id = OBJECT_ID('" + EscapeLiteral("[" + schema + "].[" + table + "]") + "')";
                return RunScalarSqlQuery<String>(GetTableDisplayNamesQuery + qualifiedTable);
            }

            return null;
        }

        /// <summary>
        /// Get a collection of all column names who has an defined display-name
        /// </summary>
        /// <returns>collection of column names with display-names</returns>
        public Dictionary<string, string> GetColumnDisplayNames(string table)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();

            if (ServerVersion >= SqlServerVersion.SQL2008)
            {
                DataTable dataTable = RunSqlQueryEP(GetColumnDisplayNamesQuery + "'" + ParseTable(table) + "'");

                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    string displayName = dataTable.Rows[i][0].ToString();
                    string columnName = dataTable.Rows[i][1].ToString();
                    // Keyed by column name, so each entry maps a column to its display name.
                    result.Add(columnName, displayName);
                }
            }

            return result;
        }

        /// <summary>
        /// Determines if an object is read only
        /// </summary>
        /// <param name="table">name of the object</param>
        /// <returns>Indicator which shows if an object is read-only</returns>
        public bool IsReadOnly(string table)
        {
            if (ServerVersion >= SqlServerVersion.SQL2008)
            {
                DataTable dataTable = RunSqlQueryEP(GetObjectIsReadOnlyQuery + "'" + ParseTable(table) + "'");
                // True only for exactly one matching row; on older servers the method returns
                // false without querying.
                return dataTable.Rows.Count == 1;
            }

            return false;
        }

        /// <summary>
        /// Gets the names of all tables flagged as hidden
        /// </summary>
        /// <returns>list of hidden table names</returns>
        public List<string> GetHiddenTables()
        {
            List<string> result = new List<string>();

            if (ServerVersion >= SqlServerVersion.SQL2008)
            {
                DataTable dataTable = RunSqlQueryEP(GetHiddenTableQuery);

                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    // Each entry is "schema.name" without brackets, as built by the query.
                    string tableName = dataTable.Rows[i][0].ToString();
                    result.Add(tableName);
                }
            }

            return result;
        }
    }
}
