/*
 * Stores named extended properties for PostgreSQL tables, views and columns inside their database
 * comments, each comment holding a JSON array of key/value pairs. Reads go through
 * GetExtendedPropertiesForByQuery, which fills one of the catalog query templates with escaped
 * schema, table and column literals, runs it, and turns every comment row into ExtendedProperty
 * objects. Writes in the two CrudExtendedProperty overloads first read the current list, then add,
 * change or drop one entry, and rewrite the whole comment with COMMENT ON. Table display names and
 * hidden flags are found by a LIKE match on the comment text and then parsed with
 * InternalExtendedProperties.
 */
using Microsoft.Data.SqlClient;
using Newtonsoft.Json.Linq;
using SyreRo.Model;
using Npgsql;
using NpgsqlTypes;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace SyreRo.DataAccess.PostgreSql
{
    internal class PostgreSqlExtendedPropertyProvider : PostgreSqlProviderBase, IExtendedPropertyProvider
    
    {

        /// <summary>
        /// Column comments and the table or view comment in one result; the table row has a NULL
        /// column_name, which becomes an empty ColumnName when read. Rows without a comment are
        /// dropped by the IS NOT NULL filters. {0} is the schema and {1} the table, both already
        /// escaped as literals.
        /// </summary>
        public static string GetAllCommentsForTableQuery
        {
            get
            {
                return
                    "SELECT col.column_name, pg_catalog.col_description(c.oid, col.ordinal_position) AS comment " +
                     "FROM pg_catalog.pg_class c " +
                     "INNER JOIN pg_catalog.pg_namespace ns ON ns.oid = c.relnamespace " +
                     "INNER JOIN information_schema.columns col ON ns.nspname = col.table_schema AND c.relname = col.table_name " +
                     "WHERE col.table_schema = '{0}' AND col.table_name = '{1}' AND pg_catalog.col_description(c.oid, col.ordinal_position) IS NOT NULL " +
                     "UNION ALL " +
                     "SELECT NULL AS column_name, obj_description(c.oid) AS comment " +
                     "FROM pg_catalog.pg_class c " +
                     "INNER JOIN pg_catalog.pg_namespace ns ON ns.oid = c.relnamespace " +
                     "WHERE ns.nspname = '{0}' AND c.relname = '{1}' AND c.relkind in ('r','v') AND obj_description(c.oid) IS NOT NULL";
            }
        }

        /// <summary>
        /// Same as the all-columns query but narrowed to one column by {2}, so at most one row
        /// comes back.
        /// </summary>
        public static string GetColumnCommentsForTableQuery
        {
            get
            {
                return
                    "SELECT col.column_name, pg_catalog.col_description(c.oid, col.ordinal_position) AS comment " +
                     "FROM pg_catalog.pg_class c " +
                     "INNER JOIN pg_catalog.pg_namespace ns ON ns.oid = c.relnamespace " +
                     "INNER JOIN information_schema.columns col ON ns.nspname = col.table_schema AND c.relname = col.table_name " +
                     "WHERE col.table_schema = '{0}' AND col.table_name = '{1}' AND col.column_name = '{2}' AND pg_catalog.col_description(c.oid, col.ordinal_position) IS NOT NULL";
            }
        }

        /// <summary>
        /// Ends with its WHERE clause so that GetExtendedPropertiesForByQuery can append an extra
        /// AND condition on col_description when a key is given.
        /// </summary>
        public static string GetAllColumnCommentsForTableQuery
        {
            get
            {
                return
                    "SELECT col.column_name, pg_catalog.col_description(c.oid, col.ordinal_position) AS comment " +
                     "FROM pg_catalog.pg_class c " +
                     "INNER JOIN pg_catalog.pg_namespace ns ON ns.oid = c.relnamespace " +
                     "INNER JOIN information_schema.columns col ON ns.nspname = col.table_schema AND c.relname = col.table_name " +
                     "WHERE col.table_schema = '{0}' AND col.table_name = '{1}' AND pg_catalog.col_description(c.oid, col.ordinal_position) IS NOT NULL";
            }
        }

        /// <summary>
        /// Only ordinary tables ('r') and views ('v') are matched, so comments on other relation
        /// kinds are not read here.
        /// </summary>
        public static string GetTableCommentQuery
        {
            get
            {
                return
                    "SELECT NULL AS column_name, pg_catalog.obj_description(c.oid) AS comment " +
                     "FROM pg_catalog.pg_class c " +
                     "INNER JOIN pg_catalog.pg_namespace ns ON ns.oid = c.relnamespace " +
                     "WHERE ns.nspname = '{0}' AND c.relname = '{1}' AND c.relkind in ('r','v') AND pg_catalog.obj_description(c.oid) IS NOT NULL";
            }
        }


        /// <summary>
        /// {0} is the quoted "schema"."table" and {1} the quoted column, giving for example COMMENT
        /// ON COLUMN "s"."t"."c" IS '...'; {2} must already have its single quotes doubled.
        /// </summary>
        public static string SetColumnCommentQuery
        {
            get
            {
                return
                    "COMMENT ON COLUMN {0}.{1} IS '{2}'";
            }
        }

        /// <summary>
        /// {0} is TABLE or VIEW (see GetObjectKindQuery), as a view refuses COMMENT ON TABLE.
        /// </summary>
        public static string SetTableCommentQuery
        {
            get
            {
                return
                    "COMMENT ON {0} {1} IS '{2}'";
            }
        }

        /// <summary>
        /// VIEW for a view, else TABLE; @table is the quoted "schema"."table" name.
        /// </summary>
        public static string GetObjectKindQuery
        {
            get
            {
                // If to_regclass finds no relation, the subquery yields NULL, the CASE falls to
                // ELSE and TABLE is returned.
                return
                    "SELECT CASE (SELECT c.relkind FROM pg_catalog.pg_class c WHERE c.oid = to_regclass(@table)) WHEN 'v' THEN 'VIEW' ELSE 'TABLE' END";
            }
        }

        /// <summary>
        /// Selects comment first and the unquoted schema.relname second; readers rely on that
        /// order, and GetTableDisplayName appends further AND filters to this text.
        /// </summary>
        public static string GetTableDisplayNamesQuery
        {
            get
            {
                return
                    "SELECT obj_description(c.oid) AS comment, ns.nspname || '.' || c.relname AS SchemaTable " +
                    "FROM pg_catalog.pg_class c " +
                    "INNER JOIN pg_catalog.pg_namespace ns ON ns.oid = c.relnamespace " +
                    "WHERE obj_description(c.oid) IS NOT NULL AND c.relkind in ('r','v') AND obj_description(c.oid) LIKE '%" + InternalExtendedProperties.DisplayName.Name + "%'";
                   
            }
        }

        /// <summary>
        /// The LIKE only preselects comments that mention the hidden flag name; GetHiddenTables
        /// still checks the parsed value.
        /// </summary>
        public static string GetHiddenTableQuery
        {
            get
            {
                return
                    "SELECT obj_description(c.oid) AS comment, ns.nspname || '.' || c.relname AS SchemaTable " +
                    "FROM pg_catalog.pg_class c " +
                    "INNER JOIN pg_catalog.pg_namespace ns ON ns.oid = c.relnamespace " +
                    "WHERE obj_description(c.oid) IS NOT NULL AND c.relkind in ('r','v') AND obj_description(c.oid) LIKE '%" + InternalExtendedProperties.IsHiddenFlag.Name + "%'";
            }
        }
        internal PostgreSqlExtendedPropertyProvider(MdmConnection conn, string database, bool throwExceptionOnError = false)
            : base(conn, database, throwExceptionOnError)
        {
        }

        /// <summary>
        /// Doubles single quotes for use inside a '...' literal, so O'Brien becomes O''Brien; null
        /// stays null.
        /// </summary>
        private static string EscapeLiteral(string value)
        {
            return value?.Replace("'", "''");
        }

        private static string QuoteIdentifier(string value)
        {
            // Wraps in double quotes and doubles any inner quote, so my"tab becomes "my""tab";
            // null becomes "".
            return "\"" + (value ?? string.Empty).Replace("\"", "\"\"") + "\"";
        }

        private static string QuoteTable(string table)
        {
            string schema;
            string tableName;
            // A name that splits gives "schema"."table"; one that does not is quoted as a single
            // identifier.
            if (MdmProviderBase.SplitTable(table, out schema, out tableName))
                return QuoteIdentifier(schema) + "." + QuoteIdentifier(tableName);
            return QuoteIdentifier(table);
        }

        private DataTable RunSqlQueryEP(string query)
        {
            return base.RunSqlQuery(query);
        }

        /// <summary>
        /// Rewrites one column's comment: entries for other property names on that column are read
        /// back and kept.
        /// </summary>
        public void CrudExtendedProperty(string schemaName, string tableName, string objectType, string columnHeader, string extendedPropertyName, string value, bool exists)
        {
            // Only an empty string with no existing entry skips the write; any other value, null
            // included, goes on.
            if (!exists && value == string.Empty) return;
            var dbTable = MdmProviderBase.ParseSchemaTableName(schemaName, tableName);
            var commentsList = GetColumnExtendedPropertiesFor(dbTable, columnHeader);
            // A new entry is appended to the list without searching for an existing entry of the
            // same name.
            if (!exists)
                commentsList.Add(new ExtendedProperty(columnHeader, extendedPropertyName, value));
            else
            {
                // With exists set but no matching entry, the list stays as read and is still
                // written back unchanged.
                var comment = commentsList.FirstOrDefault(x => x.PropertyName == extendedPropertyName);
                if (comment != null)
                {
                    if (!string.IsNullOrEmpty(value))
                        comment.PropertyValue = value;
                    else
                        commentsList.Remove(comment);
                }
            }
            // Newtonsoft writes each pair as an object with Key and Value members, the same shape
            // that GetExtendedPropertiesForByQuery deserializes; an empty list is written as [].
            var comments = commentsList.Select(x => new KeyValuePair<string, string>(x.PropertyName, x.PropertyValue));
            var query = string.Format(SetColumnCommentQuery, QuoteTable(dbTable), QuoteIdentifier(columnHeader), EscapeLiteral(Newtonsoft.Json.JsonConvert.SerializeObject(comments)));
            RunSqlQueryWithoutResult(query);
        }



        /// <summary>
        /// Same read, change and rewrite cycle as the column overload, applied to the table or view
        /// comment; table-level entries carry an empty column name.
        /// </summary>
        public void CrudExtendedProperty(string schemaName, string tableName, string objectType, string extendedPropertyName, string value, bool exists)
        {
            if (!exists && value == string.Empty) return;
            var dbTable = MdmProviderBase.ParseSchemaTableName(schemaName, tableName);
            var commentsList = GetObjectExtendedPropertiesFor(dbTable);
            if (!exists)
                commentsList.Add(new ExtendedProperty(string.Empty, extendedPropertyName, value));
            else
            {
                var comment = commentsList.FirstOrDefault(x => x.PropertyName == extendedPropertyName);
                if (comment != null)
                {
                    if (!string.IsNullOrEmpty(value))
                        comment.PropertyValue = value;
                    else
                        commentsList.Remove(comment);
                }
            }
            var comments = commentsList.Select(x => new KeyValuePair<string, string>(x.PropertyName, x.PropertyValue));
            // COMMENT ON TABLE is refused for a view, so the object kind is looked up first and
            // put into the statement.
            var objectKind = RunScalarSqlQuery<string>(GetObjectKindQuery, new Dictionary<string, object> { { "@table", QuoteTable(dbTable) } });
            var query = string.Format(SetTableCommentQuery, objectKind, QuoteTable(dbTable), EscapeLiteral(Newtonsoft.Json.JsonConvert.SerializeObject(comments)));
            RunSqlQueryWithoutResult(query);
        }

        /// <summary>
        /// ToDictionary throws if one column yields the DisplayName key twice, since its key is the
        /// column name.
        /// </summary>
        public Dictionary<string, string> GetColumnDisplayNames(string table)
        {
            var res = GetExtendedPropertiesForByQuery(GetAllColumnCommentsForTableQuery, table, null, InternalExtendedProperties.DisplayName.Name);
            return res.ToDictionary(x => x.ColumnName, x => x.PropertyValue);
        }


        /// <summary>
        /// Returns null; no connection colour is read from PostgreSQL.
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

        public List<ExtendedProperty> GetExtendedPropertiesFor(string table)
        {
            return GetExtendedPropertiesForByQuery(GetAllCommentsForTableQuery, table);
        }

        public List<ExtendedProperty> GetExtendedColumnPropertiesFor(string table, string extendedPropertyName)
        {
            return GetExtendedPropertiesForByQuery(GetAllColumnCommentsForTableQuery, table, null, extendedPropertyName);
        }

        /// <summary>
        /// Every caller that passes a key uses a column query, because the appended filter refers
        /// to the col alias. A table name that cannot be split yields an empty list without
        /// querying.
        /// </summary>
        private List<ExtendedProperty> GetExtendedPropertiesForByQuery(string query, string table, string column = null, string key = null)
        {
            string schema;
            string tableName;
            bool success = MdmProviderBase.SplitTable(table, out schema, out tableName);
            if (!success)
                return new List<ExtendedProperty>();

           var propertiesList = new List<ExtendedProperty>();

            // The template is filled with two or three literals; a template with {2} needs a
            // column, or string.Format throws.
            if (column == null)
                query = string.Format(query, EscapeLiteral(schema), EscapeLiteral(tableName));
            else
                query = string.Format(query, EscapeLiteral(schema), EscapeLiteral(tableName), EscapeLiteral(column));
            // The LIKE is a coarse text filter on the raw comment; the exact key match is made
            // below after parsing.
            if(key != null)
                query += " AND pg_catalog.col_description(c.oid, col.ordinal_position) LIKE '%"+EscapeLiteral(key)+"%'";

            var dt = RunSqlQuery(query);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // For the table-level row, column_name is DBNull, whose ToString gives an empty
                // string.
                var columnName = dt.Rows[i][0].ToString();
                try
                {
                    // Each row's comment is parsed on its own, so one unreadable comment does not
                    // stop the other rows.
                    var list = Newtonsoft.Json.JsonConvert.DeserializeObject<List<KeyValuePair<string, string>>>(dt.Rows[i][1].ToString());
                    if(key != null)
                        propertiesList.AddRange(list.Where(x => x.Key == key).Select(x => new ExtendedProperty(columnName, x.Key, x.Value)));
                    else
                        propertiesList.AddRange(list.Select(x => new ExtendedProperty(columnName, x.Key, x.Value)));
                }
                catch
                {
                    // A comment that is not such JSON, such as plain text written by other tools,
                    // is treated as a single description property so it is still shown, unless
                    // another property is asked for.
                    if (key == null || key == "MS_Description")
                        propertiesList.Add(new ExtendedProperty(columnName, "MS_Description", dt.Rows[i][1].ToString()));
                }
            }
            return propertiesList;
        }

        /// <summary>
        /// Returns the first foreign-key display-name value stored on the column, or null when none
        /// is stored.
        /// </summary>
        public string GetForeignKeyNameColumnsFor(string schema, string table, string column)
        {
            var dbTable = MdmProviderBase.ParseSchemaTableName(schema, table);
            var res = GetExtendedPropertiesForByQuery(GetColumnCommentsForTableQuery, dbTable, column, InternalExtendedProperties.DisplayNameForeignKey.Name);
            if (res.Count == 0)
                return null;
            return res.First().PropertyValue;
        }

        public List<string> GetHiddenTables()
        {
            var res = new List<string>();
            var dt = RunSqlQueryEP(GetHiddenTableQuery);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                var table = dt.Rows[i][1].ToString();
                var comment = dt.Rows[i][0].ToString();
                // A comment that names the flag but holds another value is skipped, so only exact
                // matches count as hidden.
                var prop = InternalExtendedProperties.GetPropertyFromComment(comment, InternalExtendedProperties.IsHiddenFlag.Name);
                if (prop != null && prop.Value.Value == InternalExtendedProperties.IsHiddenFlag.Value)
                    res.Add(table);
            }
            return res;
        }

        public string GetTableDisplayName(string schema, string table)
        {
            // Schema and table are escaped and appended as AND filters to the display-names
            // query's WHERE clause; the scalar read takes the comment from the first column of the
            // first row.
            var query = GetTableDisplayNamesQuery + " AND ns.nspname = '" + EscapeLiteral(schema) + "' AND c.relname = '" + EscapeLiteral(table) + "'";
            var res = RunScalarSqlQuery<string>(query);
            var prop = InternalExtendedProperties.GetPropertyFromComment(res, InternalExtendedProperties.DisplayName.Name);
            return prop?.Value;
        }

        /// <summary>
        /// Keys are the unquoted schema.relname strings from the query, and values are parsed
        /// DisplayName values; comments without that property are left out.
        /// </summary>
        public Dictionary<string, string> GetTableDisplayNames()
        {
            var res = new Dictionary<string, string>();
            var dt = RunSqlQueryEP(GetTableDisplayNamesQuery);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                var table = dt.Rows[i][1].ToString();
                var comment = dt.Rows[i][0].ToString();
                var prop = InternalExtendedProperties.GetPropertyFromComment(comment, InternalExtendedProperties.DisplayName.Name);
                if (prop != null)
                    res.Add(table, prop.Value.Value);
            }
            return res;
        }

        /// <summary>
        /// Reports false for any table name.
        /// </summary>
        public bool IsReadOnly(string table)
        {
            return false;
        }
    }
}
