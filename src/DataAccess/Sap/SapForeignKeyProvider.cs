using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SyreRo.Model;

namespace SyreRo.DataAccess.Sap
{
    /// <summary>
    /// Foreign keys of SAP HANA tables and the value lists of the tables they reference.
    /// </summary>
    internal class SapForeignKeyProvider : SapProviderBase, IForeignKeyProvider
    {
        /// <summary>
        /// One row per column pair of every foreign key; KeyOrdinalPosition is the position of
        /// the pair inside its key. The WHERE condition on the foreign key table or the referenced
        /// table is appended.
        /// </summary>
        public static string GetForeignKeysQuery => "SELECT CONSTRAINT_NAME AS \"Constraint_Name\", " +
                                                    "SCHEMA_NAME AS \"FK_Schema\", TABLE_NAME AS \"FK_Table\", COLUMN_NAME AS \"FK_Column\", " +
                                                    "REFERENCED_SCHEMA_NAME AS \"PK_Schema\", REFERENCED_TABLE_NAME AS \"PK_Table\", REFERENCED_COLUMN_NAME AS \"PK_Column\", " +
                                                    "POSITION AS \"KeyOrdinalPosition\" " +
                                                    "FROM SYS.REFERENTIAL_CONSTRAINTS ";

        public static string ForeignKeyTableCondition => "WHERE SCHEMA_NAME = @schemaName AND TABLE_NAME = @tableName ORDER BY CONSTRAINT_NAME, POSITION";

        public static string ReferencedTableCondition => "WHERE REFERENCED_SCHEMA_NAME = @schemaName AND REFERENCED_TABLE_NAME = @tableName ORDER BY CONSTRAINT_NAME, POSITION";

        #region C'tor & D'tor
        internal SapForeignKeyProvider(MdmConnection conn, string database) : base(conn, database, false)
        {
        }
        #endregion

        #region Implemented Interfaces

        #region IForeignKeyProvider

        /// <summary>
        /// Foreign keys held by the table.
        /// </summary>
        /// <returns>null if the table name has no schema</returns>
        public DataTable GetForeignKeys(string table)
        {
            return GetForeignKeysFor(table, ForeignKeyTableCondition);
        }

        /// <summary>
        /// Foreign keys of other tables that reference the table.
        /// </summary>
        public DataTable GetReferencingForeignKeys(string table)
        {
            return GetForeignKeysFor(table, ReferencedTableCondition);
        }

        /// <summary>
        /// Distinct non-NULL values of the column, ordered, with the display column's value in a
        /// second column when one is given.
        /// </summary>
        public object[,] GetListForDataValidation(string schema, string table, string column, string displayColumn = null)
        {
            DataTable dataTable = RunSqlQuery(BuildListForDataValidationQuery(schema, table, column, displayColumn));
            if (dataTable == null)
                return null;

            object[,] list = new object[dataTable.Rows.Count, dataTable.Columns.Count];
            for (int i = 0; i < dataTable.Rows.Count; i++)
                for (int j = 0; j < dataTable.Columns.Count; j++)
                    list[i, j] = dataTable.Rows[i][j] == DBNull.Value ? null : dataTable.Rows[i][j];

            return list;
        }

        /// <summary>
        /// The key columns and display columns of the referenced table, for rows whose key columns
        /// are all set.
        /// </summary>
        public DataTable GetListForDataValidation(string schema, string table, IEnumerable<string> columns, IEnumerable<string> displayColumns, bool returnDistinctResults = true)
        {
            return RunSqlQuery(BuildListForDataValidationQuery(schema, table, columns, displayColumns, returnDistinctResults));
        }

        #endregion

        #endregion

        internal static string BuildListForDataValidationQuery(string schema, string table, string column, string displayColumn)
        {
            string selectList = displayColumn == null ? ParseColumn(column) : ParseColumn(column) + ", " + ParseColumn(displayColumn);
            return "SELECT DISTINCT " + selectList + " FROM " + ParseColumn(schema) + "." + ParseColumn(table) +
                   " WHERE " + ParseColumn(column) + " IS NOT NULL ORDER BY " + selectList;
        }

        internal static string BuildListForDataValidationQuery(string schema, string table, IEnumerable<string> columns, IEnumerable<string> displayColumns, bool returnDistinctResults)
        {
            var selectColumns = columns.Concat(displayColumns).Distinct().Select(ParseColumn);
            return "SELECT " + (returnDistinctResults ? "DISTINCT " : string.Empty) + string.Join(", ", selectColumns) +
                   " FROM " + ParseColumn(schema) + "." + ParseColumn(table) +
                   " WHERE " + string.Join(" AND ", columns.Select(x => ParseColumn(x) + " IS NOT NULL"));
        }

        private DataTable GetForeignKeysFor(string table, string condition)
        {
            if (!SplitTable(table, out string schemaName, out string tableName))
                return null;

            var parameters = new Dictionary<string, object> { { "@schemaName", schemaName }, { "@tableName", tableName } };
            return RunSqlQuery(GetForeignKeysQuery + condition, false, parameters);
        }
    }
}
