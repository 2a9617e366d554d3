using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using SyreRo.Model;
using SyreRo.Model.SheetSettings;
using SyreRo.DataAccess.Databricks;

namespace SyreRo.Controller.Databricks
{
    /// <summary>
    /// Provides methods to generate insert, update and delete statements for Databricks.
    /// These statements are used when the data on the excel worksheet is writeable
    /// and the update queries as well as the submission of updates are active.
    /// This controller heavily depends on <see cref="SchemaInformation.cs"/> when creating the statements.
    /// So whenever a development case arises, where certain conditions/constraints should be abided or
    /// a custom scenario should be included, the class <see cref="SchemaInformation.cs"/> should be
    /// extended, adjusted or checked.
    /// 
    /// This is especially important when there needs to be a check for datatypes or other important information,
    /// e.g. creating statements and various data "conversions" or restriction handling.
    /// It's also important to know, how the framework handles keys, sternal or otherwise, primary, foreign or compound.
    /// <seealso cref="SchemaInformation.cs"/>
    /// </summary>
    internal class DatabricksDataQueryController : DataQueryController
    {
        #region CONSTRUCTOR

        public DatabricksDataQueryController(ManagedSheetEntry se) : base(se)
        {
        }

        #endregion

        #region STATEMENT GENERATORS
        /// <summary>
        /// Generate a insert statement for a specific data array with for a specific sheet entry.
        /// The insert statement will be build respecting the rules stated in <see cref="SchemaInformation.cs"/>
        /// </summary>
        /// <param name="data"></param>
        /// <exception cref="InvalidOperationException"></exception>
        public override string GenerateInsertStatement(object[,] data)
        {
            // Insert builds one INSERT from the first row of data only; columns come from
            // SchemaInfo.Headers, offset by _columnOffset into the data array.
            string table = CurrentManagedSheet.TableName;
            var columnInformation = new StringBuilder();
            var values = new StringBuilder();

            // Columns that are read-only, computed, auto-increment or of an unsupported type are
            // left out of both the column list and the value list, so the two lists stay aligned.
            for (int i = 0; i < SchemaInfo.Headers.Count; i++)
            {

                string columnName = SchemaInfo.Headers[i];
                string columnType = SchemaInfo.DataTypesName[i];

                if (SchemaInfo.IsReadOnly(columnName))
                    continue;

                if (SchemaInfo.IsComputed(columnName))
                    continue;

                if (SchemaInfo.IsAutoIncrement(columnName) || TypeInformation.IsUnsupportedType(columnType))
                    continue;

                string? rawDefaultValue = SchemaInfo.GetDefaultValue(i, false);

                // A cell still holding the raw default text is passed on unconverted, so
                // DataOrNull can recognise it as the default; any other value is converted and
                // written back into data.
                if (rawDefaultValue == null || !data[0, i + _columnOffset].ToString().Equals(rawDefaultValue))
                {
                    data[0, i + _columnOffset] = TypeInformation.ConvertIfNeeded(data[0, i + _columnOffset], columnType, ApplicationConfig.SaveEmptyValueAsNullWhenPossible, ApplicationConfig.TrimOnSave);
                }

                columnInformation.Append($"{DatabricksProviderBase.ParseColumn(SchemaInfo.Headers[i])}, ");

                values.Append($"{InsertDataOrNull(data[0, i + _columnOffset], columnType, columnName)}, ");
            }

            // If every column was skipped there is nothing to insert, and null is returned instead
            // of a statement.
            if (columnInformation.Length == 0)
                return null!;

            string insertColumns = columnInformation.ToString();
            // Drops the trailing ", " left by the loop; for example "a, b, " becomes "a, b".
            insertColumns = insertColumns.Substring(0, insertColumns.Length - 2);

            string insertValues = values.ToString();
            insertValues = insertValues.Substring(0, insertValues.Length - 2);

            return $"INSERT INTO {DatabricksProviderBase.ParseTable(table)} ({insertColumns}) VALUES ({insertValues})";
        }

        /// <summary>
        /// Generates a update statement for a specific data array.
        /// it relies on the data provided in <paramref name="rowId"/>
        /// to update the current entry that lines up with the <see cref="ManagedSheetEntry"/> <see cref="DataQueryController.CurrentManagedSheet"/>.
        /// </summary>
        /// <param name="rowId"></param>
        /// <param name="data"></param>
        /// <exception cref="InvalidOperationException"></exception>
        public override string GenerateUpdateStatement(int rowId, object[,] data)
        {
            string table = CurrentManagedSheet.TableName;

            string set = GenerateSetForUpdate(rowId, data);
            // The internal key sits in the worksheet column InternalKeyColumnNumber, which is
            // 1-based, hence the -1 into the 0-based array.
            string where = data[0, ApplicationState.InternalKeyColumnNumber - 1].ToString();

            where = CreateWhereBasedOnInternalKey(where);

            // A null SET means no writable column changed and no persisted default applies, so no
            // update is emitted.
            return set == null ? null! : $"UPDATE {DatabricksProviderBase.ParseTable(table)} SET {set} WHERE {where}";
        }

        /// <summary>
        /// Generate a delete statement for a specific excel row inside Databricks.
        /// </summary>
        /// <param name="rowId"></param>
        public override string GenerateDeleteStatement(int rowId)
        {
            string table = CurrentManagedSheet.TableName;
            string where = CreateWhereBasedOnExcelRowId(rowId);

            return $"DELETE FROM {DatabricksProviderBase.ParseTable(table)} WHERE {where}";
        }

        /// <summary>
        /// Generate a delete statement for a specific <see cref="ApplicationState.InternalKeyWorksheetFormatValue"/> ordered set.
        /// Here columns, where the value of the cell to the left or right of the row matches,
        /// will be build form the <paramref name="internalKey"/>.
        /// Given that the <paramref name="internalKey"/>corresponds to the actual row that should be deleted.
        /// </summary>
        /// <param name="internalKey"></param>
        public override string GenerateDeleteStatement(string internalKey)
        {
            string table = CurrentManagedSheet.TableName;
            string where = CreateWhereBasedOnInternalKey(internalKey);

            return $"DELETE FROM {DatabricksProviderBase.ParseTable(table)} WHERE {where}";
        }
        #endregion

        #region PRIVATE STATEMENT GENERATORS
        // This method generates the set for a specific update statement.
        // Retrieves all changed columns from the ChangeTracker (from the current managed sheet).
        //  : the changed columns sets are retrieved by changing a cell (e.g. by editing the cell or pasting new values into it)
        //      whereby the excel workbook, will invoke an event (e.g. WorksheetBeforeChange)

        // After this, the method determines and handles all changed columns and decides how and which values should
        // be used for the update. Persisted default values of unchanged, writable columns are added as well.
        /// <summary>
        /// Generates the SET for a update SQL statement.
        /// </summary>
        /// <param name="rowId"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        private string GenerateSetForUpdate(int rowId, object[,] data)
        {
            StringBuilder setString = new StringBuilder();
            List<int> changedColumns = CurrentManagedSheet.ChangeTracker.GetChangedColumnsFor(rowId);
            List<string> changedColumnsHeaders = new List<string>();

            foreach (int column in changedColumns)
            {
                // Changed columns are 1-based worksheet columns; subtracting the offset and 1
                // gives the schema index, while data is read at column - 1.
                int i = column - _columnOffset - 1;
                string columnName = SchemaInfo.Headers[i];
                string columnType = SchemaInfo.DataTypesName[i];

                // The header is recorded before the skip checks so a changed but unwritable column
                // is also kept out of the default-value pass below.
                changedColumnsHeaders.Add(columnName);

                if (SchemaInfo.IsReadOnly(columnName))
                    continue;

                if (SchemaInfo.IsComputed(columnName))
                    continue;

                if (SchemaInfo.IsAutoIncrement(columnName) || TypeInformation.IsUnsupportedType(columnType))
                {
                    continue;
                }

                object? safeData = TypeInformation.ConvertIfNeeded(data[0, column - 1], columnType, ApplicationConfig.SaveEmptyValueAsNullWhenPossible, ApplicationConfig.TrimOnSave)!;

                setString.Append($"{DatabricksProviderBase.ParseColumn(SchemaInfo.Headers[i])} = {InsertDataOrNull(safeData, columnType, columnName)}, ");
            }

            // Persisted defaults of columns the user did not change are written with their raw SQL
            // default, so the update reapplies them.
            foreach (var defaultValue in SchemaInfo.DefaultValuesRaw)
            {
                string columnName = defaultValue.Key;
                string columnDefault = defaultValue.Value;
                if (changedColumnsHeaders.Contains(columnName) || SchemaInfo.IsReadOnly(columnName))
                    continue;

                if (!SchemaInfo.IsPersistedDefault(columnName))
                    continue;

                setString.Append($"{DatabricksProviderBase.ParseColumn(columnName)} = {columnDefault}, ");
            }

            if (setString.Length == 0)
                return null!;

            string set = setString.ToString();
            return set.Substring(0, set.Length - 2);
        }

        // This method creates a where clause for a specific row within the active sheet,
        // the where clause will hold the information of all columns together,
        // that make up the primary keys of the corresponding table inside the sql database.
        //  ... Since the primary key may be a combined key (see SchemaInformation.cs)
        //      the columns combine to become a unique identifier for a row in the corresponding table.
        /// <summary>
        /// Creates a where clause for a SQL statement, based on a specific row inside an excel worksheet.
        /// </summary>
        /// <param name="rowId"></param>
        /// <returns></returns>
        private string CreateWhereBasedOnExcelRowId(int rowId)
        {
            // Reads the whole row from the sheet, including the offset columns, because the
            // internal key is one of them.
            object?[,] rowData = CurrentManagedSheet.Sheet.GetRange(rowId, 1, 1, SchemaInfo.Headers.Count + _columnOffset).ToObjectArray();

            string internalKey = rowData[0, ApplicationState.InternalKeyColumnNumber - 1]!.ToString()!;

            return CreateWhereBasedOnInternalKey(internalKey);
        }

        // This method is an inversion of `CreateWhereBasedOnExcelRowId`, where here, based on a internal key,
        // that represents one or more values of a row inside the excel worksheet,
        // the where statement might be recreated.
        // This is necessary to e.g. update a modified client data entry.
        // Or also to delete a row, from a ordered data set - see OrderedDataSet.cs
        //  ... Since the primary key may be a combined key (see SchemaInformation.cs)
        //      the columns combine to become a unique identifier for a row in the corresponding table.
        /// <summary>
        /// Creates a where clause for a SQL statement, based on a internal key value.
        /// </summary>
        /// <param name="internalKey"></param>
        /// <returns></returns>
        private string CreateWhereBasedOnInternalKey(string internalKey)
        {
            var whereStatement = new StringBuilder();
            // Without a primary key every column forms the key, so the WHERE matches on all
            // values.
            string[] pks = SchemaInfo.HasPrimaryKey() ? SchemaInfo.PrimaryKeys.ToArray() : SchemaInfo.Headers.ToArray();
            // Values split from the key are matched to pks by position; the key must hold at least
            // as many parts as pks, or values[i] is out of range.
            string[] values = internalKey.Split(new[] { ApplicationState.InternalKeySeparator }, StringSplitOptions.None);

            // A freshly added row has no stored counterpart; "1 = 2" matches nothing, so the
            // statement affects no row.
            if (internalKey == InternalFlags.NewRowAdded)
                return "1 = 2";

            for (int i = 0; i < pks.Length; i++)
            {
                // The type is looked up by the key column's header, wherever it stands.
                string columnType = SchemaInfo.DataTypesName[SchemaInfo.Headers.IndexOf(pks[i])];
                if (TypeInformation.IsUnsupportedType(columnType))
                    continue;

                // using "IS" here, if the value is `NULL` and not `='NULL'`
                whereStatement.Append($"{DatabricksProviderBase.ParseColumn(pks[i])} {WhereDataOrNull(values[i], columnType, pks[i])} AND ");
            }

            string where = whereStatement.ToString();
            where = where.Substring(0, where.Length - 5);

            return where;
        }

        /// <summary>
        /// It returns a string representing valid Databricks syntax for the given value and type.
        /// </summary>
        /// <remarks>NULL and dates are handled spcially, since these are inline,
        /// every other datatype is determined by <see cref="SchemaInformation.IsTextOnlyType(string)"/>.</remarks>
        /// <param name="input">what to parse as sql syntax</param>
        /// <param name="type">type of the value</param>
        /// <param name="columnHeader"><see cref="SchemaInformation.DefaultValues"/></param>
        /// <param name="isWhere">whether or not the value is used in a where clause</param>
        public override string DataOrNull(object? input, string type, string columnHeader, bool isWhere)
        {
            string result;
            string defaultInput = SchemaInfo.GetDefaultValue(columnHeader, false)!;
            string defaultValueSql = SchemaInfo.GetDefaultValue(columnHeader, true)!;
            // Empty values become NULL only outside a WHERE clause, and only when the config
            // allows it.
            bool convertToDbNull = !isWhere && ApplicationConfig.SaveEmptyValueAsNullWhenPossible;

            string strInput = ObjectValueToString(input, defaultInput, convertToDbNull);

            Dictionary<string, string>? displayMapping = !isWhere && SchemaInfo.ForeignKeyMetaData.ContainsKey(columnHeader)
                ? SchemaInfo.ForeignKeyMetaData[columnHeader].DisplayMapping
                : null;

            if (strInput.ToLowerInvariant() != InternalFlags.Null && displayMapping != null)
            {
                // A foreign-key display text is mapped back to its stored key; quotes are
                // un-doubled for the lookup and doubled again on the result, and an unmatched
                // value is kept as it is.
                strInput = displayMapping.FirstOrDefault(x => x.Key == strInput.Replace("''", "'")).Value?.Replace("'", "''") ?? strInput;
            }

            if (strInput.ToLowerInvariant() == InternalFlags.Null)
            {
                // In a WHERE clause NULL needs "IS NULL", because "= NULL" never matches.
                result = (isWhere ? "IS " : "") + "NULL";
            }
            else if (SchemaInfo.IsPersistedDefault(columnHeader) || strInput.Equals(defaultInput))
            {
                // A default whose SQL contains "null" is treated as NULL, with the same IS
                // handling.
                if (defaultValueSql.ToLowerInvariant().Contains("null"))
                {
                    result = (isWhere ? "IS " : "") + "NULL";
                }
                else
                {
                    result = (isWhere ? "= " : "") + defaultValueSql;
                }
            }
            else if (TypeInformation.HandleAsFloatingPoint(type) || TypeInformation.HandleAsInteger(type))
            {
                // A decimal comma becomes a point, so "1,5" is written as 1.5; text that still
                // won't parse as a number is quoted as a literal instead of being sent bare.
                string number = strInput.Replace(",", ".");
                result = (isWhere ? "= " : "") + (double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out _) ? number.Trim() : QuoteLiteral(number));
            }
            else if (type == TypeInformation.DateTimeOffsetType)
            {
                result = (isWhere ? "= " : "") + "CAST(" + QuoteLiteral(strInput) + " AS timestamp)";
            }
            else if (type.StartsWith("DateTime"))
            {
                result = (isWhere ? "= " : "") + "CAST(" + QuoteLiteral(strInput) + " AS timestamp)";
            }
            else
            {
                result = (isWhere ? "= " : "") + QuoteLiteral(strInput);
            }

            return result;
        }

        // Wraps a value whose single quotes are already doubled into a Databricks string literal,
        // escaping backslashes since Databricks treats them as escape characters inside literals.
        private static string QuoteLiteral(string value)
        {
            // Backslashes are doubled; for example a\b becomes 'a\\b'.
            return "'" + value.Replace("\\", "\\\\") + "'";
        }
        #endregion
    }
}
