/*
 * Stores and reads extended metadata for Databricks tables as JSON held in table properties.
 * Table-level entries sit under one fixed key, and each column's entries sit under a key built
 * from the column name. Each value is a JSON array of name/value pairs. Writes load the current
 * array through GetExtendedPropertiesForByQuery, change it in memory, then overwrite the whole key
 * with ALTER TABLE ... SET TBLPROPERTIES. Reads run SHOW TBLPROPERTIES and turn each stored pair
 * into an ExtendedProperty, with an empty column name for table-level entries, while several
 * lookup members return fixed null, false or empty results without querying.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SyreRo.Model;
using Newtonsoft.Json;

namespace SyreRo.DataAccess.Databricks
{
    class DatabricksExtendedPropertyProvider : DatabricksProviderBase, IExtendedPropertyProvider
    {
        static string TablePropertyKey = "mdmaddin.tableproperties";
        /// <summary>
        /// The placeholder takes the column name, so column Price maps to the key
        /// mdmaddin.Price.columnproperties.
        /// </summary>
        static string ColumnPropertyKey = "mdmaddin.{0}.columnproperties";

        public static string GetAllPropertiesQuery { get => "SHOW TBLPROPERTIES {0}.{1}"; }
        /// <summary>
        /// The third placeholder limits the result to a single property key;
        /// GetExtendedPropertiesForByQuery fills it with an escaped key.
        /// </summary>
        public static string GetMdmPropertiesQuery { get => "SHOW TBLPROPERTIES {0}.{1} ('{2}')"; }
        public static string SetMdmPropertiesQuery { get => "ALTER TABLE {0}.{1} SET TBLPROPERTIES ('{2}'='{3}')"; }

        internal DatabricksExtendedPropertyProvider(MdmConnection conn, string database,
            bool throwExceptionOnError = false) : base(conn, database, throwExceptionOnError)
        {
        }

        public void CrudExtendedProperty(string schemaName, string tableName, string objectType, string columnHeader,
            string extendedPropertyName, string value, bool exists)
        {
            // A new property with an empty value is never written; a null value does not return
            // here and is added as a pair.
            if (!exists && value == string.Empty)
                return;
            var table = ParseSchemaTableName(schemaName, tableName);
            // Only the pairs under this column's key are loaded, so the SET below rewrites just
            // that key and keeps its other pairs.
            var extendedProperties = GetExtendedPropertiesForByQuery(GetMdmPropertiesQuery, table, columnHeader);
            if (!exists)
                extendedProperties.Add(new ExtendedProperty(columnHeader, extendedPropertyName, value));
            else
            {
                var extendedProperty = extendedProperties
                    .FirstOrDefault(x => x.ColumnName == columnHeader && x.PropertyName == extendedPropertyName);
                if (extendedProperty != null)
                {
                    // An existing property given a null or empty value is removed instead of
                    // stored blank; if no match is found, the array is written back unchanged.
                    if (!string.IsNullOrEmpty(value))
                        extendedProperty.PropertyValue = value;
                    else
                        extendedProperties.Remove(extendedProperty);
                }
            }

            // Json.NET writes each pair as an object with Key and Value fields, the same shape the
            // reader deserializes into List<KeyValuePair<string, string>>.
            var pairs = extendedProperties.Select(x => new KeyValuePair<string, string>(x.PropertyName, x.PropertyValue));
            // The key and the JSON both sit inside single-quoted literals, so both are escaped; a
            // column name containing a quote would otherwise end the literal.
            var query = string.Format(SetMdmPropertiesQuery, ParseColumn(Database), ParseTable(table),
                EscapeSqlLiteral(string.Format(ColumnPropertyKey, columnHeader)),
                EscapeSqlLiteral(JsonConvert.SerializeObject(pairs)));
            RunSqlQueryWithoutResult(query);
        }

        public void CrudExtendedProperty(string schemaName, string tableName, string objectType,
            string extendedPropertyName, string value, bool exists)
        {
            if (!exists && value == string.Empty)
                return;
            var table = ParseSchemaTableName(schemaName, tableName);
            // No column is passed, so the read targets the table-level key.
            var extendedProperties = GetExtendedPropertiesForByQuery(GetMdmPropertiesQuery, table);
            if (!exists)
                extendedProperties.Add(new ExtendedProperty(string.Empty, extendedPropertyName, value));
            else
            {
                var extendedProperty = extendedProperties.FirstOrDefault(x => x.PropertyName == extendedPropertyName);
                if (extendedProperty != null)
                {
                    if (!string.IsNullOrEmpty(value))
                        extendedProperty.PropertyValue = value;
                    else
                        extendedProperties.Remove(extendedProperty);
                }
            }

            var pairs = extendedProperties.Select(x => new KeyValuePair<string, string>(x.PropertyName, x.PropertyValue));
            // The table key is a fixed constant with no quote or backslash, so it is not escaped
            // here.
            var query = string.Format(SetMdmPropertiesQuery, ParseColumn(Database), ParseTable(table), TablePropertyKey,
                EscapeSqlLiteral(JsonConvert.SerializeObject(pairs)));
            RunSqlQueryWithoutResult(query);
        }

        public Dictionary<string, string> GetColumnDisplayNames(string table)
        {
            var extendedProperties = GetExtendedPropertiesForByQuery(GetAllPropertiesQuery, table, null,
                InternalExtendedProperties.DisplayName.Name);
            // ToDictionary throws if two entries share a column name.
            return extendedProperties
                .Where(x => x.IsColumnProperty)
                .ToDictionary(x => x.ColumnName, x => x.PropertyValue);
        }

        public string GetConnectionColor()
        {
            return null;
        }

        public List<ExtendedProperty> GetExtendedPropertiesFor(string table)
        {
            return GetExtendedPropertiesForByQuery(GetAllPropertiesQuery, table);
        }

        public List<ExtendedProperty> GetExtendedColumnPropertiesFor(string table, string extendedPropertyName)
        {
            var extendedProperties = GetExtendedPropertiesForByQuery(GetAllPropertiesQuery, table, null,
                extendedPropertyName);
            return extendedProperties.Where(x => x.IsColumnProperty).ToList();
        }

        public string GetForeignKeyNameColumnsFor(string schema, string table, string column)
        {
            var schemaTable = ParseSchemaTableName(schema, table);
            var res = GetExtendedPropertiesForByQuery(GetMdmPropertiesQuery, schemaTable, column,
                InternalExtendedProperties.DisplayNameForeignKey.Name);
            // A column with no stored foreign-key display name yields null.
            if (res.Count == 0)
                return null;
            return res.First().PropertyValue;
        }

        public List<string> GetHiddenTables()
        {
            return new List<string>();
        }

        public string GetTableDisplayName(string schema, string table)
        {
            return null;
        }

        public Dictionary<string, string> GetTableDisplayNames()
        {
            return new Dictionary<string, string>();
        }

        public bool IsReadOnly(string table)
        {
            return false;
        }

        private static string EscapeSqlLiteral(string value)
        {
            // Backslashes are doubled before quotes are escaped, so the backslash added before
            // each quote is not doubled again: a'b\ becomes a\'b\\. Null input returns null.
            return value?.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        private List<ExtendedProperty> GetExtendedPropertiesForByQuery(string query, string table, string column = null,
            string key = null)
        {
            var res = new List<ExtendedProperty>();
            // A null column selects the table key; otherwise the column key is built.
            var columnOrTableKey = column == null ? TablePropertyKey : string.Format(ColumnPropertyKey, column);
            // Only the all-properties query has two placeholders; the single-key query also needs
            // the escaped key.
            query = query == GetAllPropertiesQuery
                ? string.Format(query, ParseColumn(Database), ParseTable(table))
                : string.Format(query, ParseColumn(Database), ParseTable(table), EscapeSqlLiteral(columnOrTableKey));
            // A null result from RunSqlQuery gives an empty list.
            var properties = RunSqlQuery(query);
            if (properties != null)
                for (var i = 0; i < properties.Rows.Count; i++)
                    try
                    {
                        // Any failing row, such as a value that is not valid JSON, is skipped by
                        // the empty catch, so one bad property does not stop the read.
                        var propertyKey = properties.Rows[i][0].ToString();
                        // SHOW TBLPROPERTIES also returns properties unrelated to this code; only
                        // keys with this prefix are kept.
                        if (!propertyKey.StartsWith("mdmaddin"))
                            continue;
                        var propertyValue = properties.Rows[i][1].ToString();
                        // When a single requested key is absent, the value column holds a message
                        // ending with this text instead of JSON, so the row is skipped.
                        if (propertyValue.EndsWith("does not have property: " + columnOrTableKey))
                            continue;
                        var keyVals = !string.IsNullOrEmpty(propertyValue)
                            ? JsonConvert.DeserializeObject<List<KeyValuePair<string, string>>>(propertyValue)
                            : new List<KeyValuePair<string, string>>();
                        // The column name is recovered by stripping the prefix and suffix:
                        // mdmaddin.Price.columnproperties gives Price.
                        var columnName = propertyKey == TablePropertyKey
                            ? string.Empty
                            : propertyKey.Replace("mdmaddin.", "").Replace(".columnproperties", "");
                        // With a key given, only pairs whose name matches it become properties.
                        if (key != null)
                            res.AddRange(keyVals.Where(x => x.Key == key)
                                .Select(x => new ExtendedProperty(columnName, x.Key, x.Value)));
                        else
                            res.AddRange(keyVals.Select(x => new ExtendedProperty(columnName, x.Key, x.Value)));
                    }
                    catch
                    {
                    }

            return res;
        }
    }
}
