/*
 * Keeps named extended properties for tables and columns by storing them as a JSON array of
 * key/value pairs inside the database comment of each object, read from the SYS.TABLES and
 * SYS.TABLE_COLUMNS catalog views. Reads go through GetExtendedPropertiesForByQuery, which fills a
 * query template, runs it and turns each comment row into ExtendedProperty entries. Writes read
 * the current list first, change one entry, serialize the whole list again and replace the comment
 * with COMMENT ON. Display names, foreign key display columns and the hidden flag are stored as
 * ordinary entries under the InternalExtendedProperties names.
 */
using SyreRo.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace SyreRo.DataAccess.Sap
{
    internal class SapExtendedPropertyProvider : SapProviderBase, IExtendedPropertyProvider
    {
        /// <summary>
        /// Placeholders are {0} schema and {1} table; the second branch returns the table's own
        /// comment with a NULL column name, so table and column entries come back in one result.
        /// </summary>
        public static string GetAllCommentsForTableQuery => "SELECT COLUMN_NAME, COMMENTS FROM SYS.TABLE_COLUMNS WHERE SCHEMA_NAME = '{0}' " +
                                                            "AND TABLE_NAME = '{1}' " +
                                                            "AND COMMENTS IS NOT NULL " +
                                                            "UNION ALL " +
                                                            "SELECT NULL AS COLUMN_NAME, COMMENTS FROM SYS.TABLES WHERE SCHEMA_NAME = '{0}' " +
                                                            "AND TABLE_NAME = '{1}' " +
                                                            "AND COMMENTS IS NOT NULL";

        /// <summary>
        /// Adds {2} for the column name, so it yields at most the one comment of that column.
        /// </summary>
        public static string GetColumnCommentsForTableQuery => "SELECT COLUMN_NAME, COMMENTS FROM SYS.TABLE_COLUMNS WHERE SCHEMA_NAME = '{0}' " +
                                                               "AND TABLE_NAME = '{1}' " +
                                                               "AND COLUMN_NAME = '{2}' " +
                                                               "AND COMMENTS IS NOT NULL";

        public static string GetAllColumnCommentsForTableQuery => "SELECT COLUMN_NAME, COMMENTS FROM SYS.TABLE_COLUMNS WHERE SCHEMA_NAME = '{0}' " +
                                                            "AND TABLE_NAME = '{1}' " +
                                                            "AND COMMENTS IS NOT NULL";

        public static string GetTableCommentQuery => "SELECT NULL AS COLUMN_NAME, COMMENTS FROM SYS.TABLES WHERE SCHEMA_NAME = '{0}' " +
                                                        "AND TABLE_NAME = '{1}' " +
                                                        "AND COMMENTS IS NOT NULL";

        /// <summary>
        /// {2} receives the whole serialized property list, so each write replaces every property
        /// stored on that object.
        /// </summary>
        public static string SetColumnCommentQuery => "COMMENT ON COLUMN {0}.{1} IS '{2}'";

        public static string SetTableCommentQuery => "COMMENT ON TABLE {0} IS '{1}'";

        /// <summary>
        /// The LIKE only preselects comments containing the key name anywhere; callers still parse
        /// the comment to get the actual value.
        /// </summary>
        public static string GetTableDisplayNamesQuery => $"SELECT COMMENTS, SCHEMA_NAME || '.' || TABLE_NAME AS SchemaTable FROM SYS.TABLES " +
                                                $"WHERE COMMENTS IS NOT NULL AND COMMENTS LIKE '%{InternalExtendedProperties.DisplayName.Name}%'";

        public static string GetHiddenTableQuery => $"SELECT COMMENTS, SCHEMA_NAME || '.' || TABLE_NAME AS SchemaTable FROM SYS.TABLES " +
                                                $"WHERE COMMENTS IS NOT NULL AND COMMENTS LIKE '%{InternalExtendedProperties.IsHiddenFlag.Name}%'";

        internal SapExtendedPropertyProvider(MdmConnection conn, string database, bool throwExceptionOnError = false) : base(conn, database, throwExceptionOnError)
        {
        }

        /// <summary>
        /// Doubles each apostrophe, so "it's" becomes "it''s" inside a '...' literal; null stays
        /// null.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value?.Replace("'", "''");
        }

        private DataTable RunSqlQueryEP(string query)
        {
            return RunSqlQuery(query);
        }

        /// <summary>
        /// Updates one column-level property: an empty value with exists set deletes the entry, a
        /// non-empty value replaces it, and with exists unset the entry is appended.
        /// </summary>
        public void CrudExtendedProperty(string schemaName, string tableName, string objectType, string columnHeader, string extendedPropertyName, string value, bool exists)
        {
            // Nothing is stored yet and there is no value to store, so the comment is left as it
            // is.
            if (!exists && value == string.Empty) return;

            var schemaTable = ParseSchemaTableName(schemaName, tableName);

            // A plain-text comment comes back here as one MS_Description entry, so the rewrite
            // below turns it into a JSON entry under that key.
            var existingExtendedProperties = GetColumnExtendedPropertiesFor(schemaTable, columnHeader);

            if (!exists)
            {
                // No check for an entry with the same name is made here, so a second one can be
                // appended and both are written.
                existingExtendedProperties.Add(new ExtendedProperty(columnHeader, extendedPropertyName, value));
            }
            else
            {
                // Names are matched with case-sensitive ordinal equality; when no entry matches,
                // the unchanged list is still written back.
                var property = existingExtendedProperties.FirstOrDefault(x => x.PropertyName == extendedPropertyName);

                if (property != null)
                {
                    if (!string.IsNullOrEmpty(value))
                        property.PropertyValue = value;
                    else
                        existingExtendedProperties.Remove(property);
                }
            }

            // Newtonsoft writes each pair as an object, e.g. [{"Key":"Unit","Value":"kg"}], which
            // is the shape the reader deserializes.
            var comments = existingExtendedProperties.Select(x => new KeyValuePair<string, string>(x.PropertyName, x.PropertyValue));

            // The JSON is escaped because it is embedded in a single-quoted SQL literal; a value
            // containing an apostrophe would otherwise end the literal early. Schema, table and
            // column names are quoted, so their case and special characters are kept.
            var query = string.Format(SetColumnCommentQuery, ParseTable(schemaTable), ParseColumn(columnHeader), EscapeSqlLiteral(JsonConvert.SerializeObject(comments)));

            RunSqlQueryWithoutResult(query);
        }

        /// <summary>
        /// Same steps as the column overload, but on the table comment, with entries keyed by an
        /// empty column name.
        /// </summary>
        public void CrudExtendedProperty(string schemaName, string tableName, string objectType, string extendedPropertyName, string value, bool exists)
        {
            if (!exists && value == string.Empty) return;

            var schemaTable = ParseSchemaTableName(schemaName, tableName);

            var existingExtendedProperties = GetObjectExtendedPropertiesFor(schemaTable);

            if (!exists)
            {
                // An empty column name matches what table-level rows read back as, because DBNull
                // converts to an empty string.
                existingExtendedProperties.Add(new ExtendedProperty(string.Empty, extendedPropertyName, value));
            }
            else
            {
                var property = existingExtendedProperties.FirstOrDefault(x => x.PropertyName == extendedPropertyName);

                if (property != null)
                {
                    if (!string.IsNullOrEmpty(value))
                        property.PropertyValue = value;
                    else
                        existingExtendedProperties.Remove(property);
                }
            }

            var comments = existingExtendedProperties.Select(x => new KeyValuePair<string, string>(x.PropertyName, x.PropertyValue));

            var query = string.Format(SetTableCommentQuery, ParseTable(schemaTable), EscapeSqlLiteral(JsonConvert.SerializeObject(comments)));

            RunSqlQueryWithoutResult(query);
        }

        /// <summary>
        /// Only columns whose comment holds the display-name key are returned; ToDictionary throws
        /// if one column yields that key twice.
        /// </summary>
        public Dictionary<string, string> GetColumnDisplayNames(string table)
        {
            var extendedProperties = GetExtendedPropertiesForByQuery(GetAllColumnCommentsForTableQuery, table, key: InternalExtendedProperties.DisplayName.Name);

            return extendedProperties.ToDictionary(x => x.ColumnName, x => x.PropertyValue);
        }

        /// <summary>
        /// No connection color is stored for this database, so callers always get null.
        /// </summary>
        public string GetConnectionColor()
        {
            return null;
        }

        private List<ExtendedProperty> GetObjectExtendedPropertiesFor(string table)
        {
            return GetExtendedPropertiesForByQuery(GetTableCommentQuery, table);
        }

        private List<ExtendedProperty> GetColumnExtendedPropertiesFor(string table, string column)
        {
            return GetExtendedPropertiesForByQuery(GetColumnCommentsForTableQuery, table, column);
        }

        /// <summary>
        /// Returns table-level and column-level entries together; table entries have an empty
        /// ColumnName.
        /// </summary>
        public List<ExtendedProperty> GetExtendedPropertiesFor(string table)
        {          
            return GetExtendedPropertiesForByQuery(GetAllCommentsForTableQuery, table);
        }

        public List<ExtendedProperty> GetExtendedColumnPropertiesFor(string table, string extendedPropertyName)
        {
           
            return GetExtendedPropertiesForByQuery(GetAllColumnCommentsForTableQuery, table, key: extendedPropertyName);
        }

        /// <summary>
        /// Shared reader for all the comment templates: fills the placeholders, optionally narrows
        /// by key, then parses each row's comment.
        /// </summary>
        private List<ExtendedProperty> GetExtendedPropertiesForByQuery(string query, string table, string column = null, string key = null)
        {
            // A table name that cannot be split into schema and table yields an empty list without
            // querying.
            var success = SplitTable(table, out var schema, out var tableName);

            if (!success)
                return new List<ExtendedProperty>();

            var extendedProperties = new List<ExtendedProperty>();

            // Only templates with a {2} placeholder are passed a column; the others are formatted
            // with schema and table alone.
            query = column == null ? string.Format(query, EscapeSqlLiteral(schema), EscapeSqlLiteral(tableName)) : string.Format(query, EscapeSqlLiteral(schema), EscapeSqlLiteral(tableName), EscapeSqlLiteral(column));

            // The condition is appended to the end of the text, so it extends the final WHERE
            // clause; callers passing a key use single-SELECT templates.
            if (key != null)
                query += $" AND COMMENTS LIKE '%{EscapeSqlLiteral(key)}%'";

            var dt = RunSqlQuery(query);

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Column 0 is COLUMN_NAME; for the table-comment branch it is NULL and becomes an
                // empty string.
                var columnName = dt.Rows[i][0].ToString();
                
                try
                {
                    // Comments that are not a JSON array of pairs throw here, and the catch below
                    // handles them.
                    var json = JsonConvert.DeserializeObject<List<KeyValuePair<string,string>>>(dt.Rows[i][1].ToString());
                    // The LIKE filter can match the key inside a value or another key, so the
                    // exact key is checked again after parsing.
                    if (key != null)
                        extendedProperties.AddRange(json.Where(x => x.Key == key).Select(x => new ExtendedProperty(columnName, x.Key, x.Value)));
                    else
                        extendedProperties.AddRange(json.Select(x => new ExtendedProperty(columnName, x.Key, x.Value)));
                }
                catch
                {
                    // Non-JSON comments are kept as a single description entry so hand-written
                    // comments still show up instead of being lost; a lookup of another key skips them.
                    if (key == null || key == "MS_Description")
                        extendedProperties.Add(new ExtendedProperty(columnName, "MS_Description", dt.Rows[i][1].ToString()));
                }
            }

            return extendedProperties;
        }

        /// <summary>
        /// Returns the value of the first matching entry on that column, or null when the column
        /// has none.
        /// </summary>
        public string GetForeignKeyNameColumnsFor(string schema, string table, string column)
        {
            var schemaTable = ParseSchemaTableName(schema, table);

            var extendedProperties = GetExtendedPropertiesForByQuery(GetColumnCommentsForTableQuery, schemaTable, column, InternalExtendedProperties.DisplayNameForeignKey.Name);

            if (extendedProperties.Count == 0)
                return null;
            else
                return extendedProperties.First().PropertyValue;
        }

        /// <summary>
        /// Collects "SCHEMA.TABLE" names whose table comment carries the hidden flag with its
        /// expected value.
        /// </summary>
        public List<string> GetHiddenTables()
        {
            var outputTables = new List<string>();
            var dt = RunSqlQueryEP(GetHiddenTableQuery);
            
            for(int i =0;i<dt.Rows.Count; i++)
            {
                var schemaTable = dt.Rows[i][1].ToString();
                var property = dt.Rows[i][0].ToString();
                // The comment is parsed again because the LIKE also matches comments where the
                // flag key is present with another value.
                var pair = SyreRo.Model.InternalExtendedProperties.GetPropertyFromComment(property, SyreRo.Model.InternalExtendedProperties.IsHiddenFlag.Name);
                if (pair != null && pair.Value.Value == SyreRo.Model.InternalExtendedProperties.IsHiddenFlag.Value)
                    outputTables.Add(schemaTable);                             
            }
            return outputTables;
        }

        /// <summary>
        /// Reads only the table's own comment and extracts the display-name entry from it.
        /// </summary>
        public string GetTableDisplayName(string schema, string table)
        {
            // Narrows the display-name query to one table, so the scalar result is that table's
            // comment.
            string query = GetTableDisplayNamesQuery + $" AND SCHEMA_NAME = '{EscapeSqlLiteral(schema)}' AND TABLE_NAME = '{EscapeSqlLiteral(table)}'";

            string result = RunScalarSqlQuery<string>(query);
            var displayName = SyreRo.Model.InternalExtendedProperties.GetPropertyFromComment(result, SyreRo.Model.InternalExtendedProperties.DisplayName.Name);

            return displayName != null ? displayName.Value.Value : null; // No metadata or custom display name
        }

        /// <summary>
        /// Maps "SCHEMA.TABLE" to display name for every table whose comment contains a
        /// display-name entry.
        /// </summary>
        public Dictionary<string, string> GetTableDisplayNames()
        {
            var outputTables = new Dictionary<string, string>();
            var dt = RunSqlQueryEP(GetTableDisplayNamesQuery);

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                var schemaTable = dt.Rows[i][1].ToString();
                var property = dt.Rows[i][0].ToString();
                var pair = SyreRo.Model.InternalExtendedProperties.GetPropertyFromComment(property, SyreRo.Model.InternalExtendedProperties.DisplayName.Name);
                // Dictionary.Add throws if the same schema-table string appears twice in the
                // result.
                if (pair != null)
                    outputTables.Add(schemaTable, pair.Value.Value);
            }

            return outputTables;
        }

        /// <summary>
        /// Tables are never reported as read-only here, whatever their name.
        /// </summary>
        public bool IsReadOnly(string table)
        {
            return false;
        }
    }
}
