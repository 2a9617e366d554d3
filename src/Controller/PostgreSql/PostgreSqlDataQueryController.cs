/*
 * Builds PostgreSQL INSERT, UPDATE and DELETE text for the managed sheet's table from sheet
 * values, using the schema info and column offset inherited from DataQueryController. Rows are
 * identified by an internal key string read from the sheet's internal key column.
 * CreateWhereBasedOnInternalKey splits that key into per-column conditions on the primary keys, or
 * on every header when the table has none. DataOrNull formats each value as a SQL literal, mapping
 * foreign key display text back to stored values and substituting column defaults.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using SyreRo.DataAccess.PostgreSql;
using SyreRo.Model;
using SyreRo.Model.SheetSettings;

namespace SyreRo.Controller.PostgreSql
{
    /// <summary>
    /// Table and column names are always wrapped through PostgreSqlProviderBase.ParseTable and
    /// ParseColumn.
    /// </summary>
    internal class PostgreSqlDataQueryController : DataQueryController
    {
        #region Construct
        public PostgreSqlDataQueryController(ManagedSheetEntry se) : base(se)
        {
        }
        #endregion

        /// <summary>
        /// Expects a one-row array in which the _columnOffset leading columns come before the
        /// schema columns, so schema column i is read at data[0, i + _columnOffset]. Converted
        /// values are written back into the same array. Returns null when every column is skipped.
        /// </summary>
        public override string GenerateInsertStatement(object[,] data)
        {
            // Get target table name
            string tableName = CurrentManagedSheet.TableName;

            // Column names and values are appended in the same loop pass, so their order always
            // matches.
            StringBuilder buffer = new StringBuilder();
            StringBuilder bufferData = new StringBuilder();

            for (int i = 0; i < SchemaInfo.Headers.Count; i++)
            {
                // Get the name of the header
                string header = SchemaInfo.Headers[i];
                // Get the type of the header
                string type = SchemaInfo.DataTypesName[i];


                // Skip readonly and computed entries
                if (SchemaInfo.IsReadOnly(header) || SchemaInfo.IsComputed(header))
                    continue;

                // Check if we should skip the auto inc primary key value (or if database doesn't support the type of the column when using custom connection
                if (SchemaInfo.IsAutoIncrement(header) || TypeInformation.IsUnsupportedType(type))
                    continue;

                // Only convert the value when there is no default value for the column or the value differs from the default
                var defaultValue = SchemaInfo.GetDefaultValue(i);
                // A value whose text equals the column default is left unconverted, so the
                // comparison with the default in DataOrNull can still match it. Other values are
                // converted using the save-empty-as-null and trim settings.
                if (defaultValue == null || !data[0, i + _columnOffset].ToString().Equals(defaultValue))
                    data[0, i + _columnOffset] = TypeInformation.ConvertIfNeeded(data[0, i + _columnOffset], type, ApplicationConfig.SaveEmptyValueAsNullWhenPossible, ApplicationConfig.TrimOnSave);


                // Add the header (column name) to buffer
                buffer.Append($"{PostgreSqlProviderBase.ParseColumn(SchemaInfo.Headers[i])}, ");
                // Add the data to buffer
                bufferData.Append($"{InsertDataOrNull(data[0, i + _columnOffset], type, header)}, ");
            }

            // No columns to insert (some basic error management)
            if (buffer.Length == 0) return null;

            // Remove ending 'comma seperator'
            string dataColumns = buffer.ToString();
            // Every entry ends with ", ", so the last two characters are dropped; for example "a,
            // b, " becomes "a, b".
            dataColumns = dataColumns.Substring(0, dataColumns.Length - 2);

            // Remove ending 'comma seperator'
            string bufferDataString = bufferData.ToString();
            bufferDataString = bufferDataString.Substring(0, bufferDataString.Length - 2);
            
            // BUILD AND RETURN THE QUERY
            return $@"INSERT INTO {PostgreSqlProviderBase.ParseTable(tableName)} ({dataColumns}) VALUES ({bufferDataString})";
        }

        public override string GenerateUpdateStatement(int rowId, object[,] data)
        {
            // Get target table name
            string tableName = CurrentManagedSheet.TableName;

            string dataSetPart = GenerateSetForUpdate(rowId, data);
            // InternalKeyColumnNumber is 1-based, hence the - 1 into the 0-based array.
            string dataWherePart = CreateWhereBasedOnInternalKey(data[0, ApplicationState.InternalKeyColumnNumber - 1].ToString());


            // A null SET part means no column needs writing, and then no statement is returned.
            return dataSetPart == null ? null : $@"UPDATE {PostgreSqlProviderBase.ParseTable(tableName)} SET {dataSetPart} WHERE {dataWherePart}";
        }

        public override string GenerateDeleteStatement(int rowId)
        {
            // Get target table name
            string tableName = CurrentManagedSheet.TableName;

            // The key is read from the sheet at rowId, so that row must still hold its key when
            // this runs.
            string dataWherePart = CreateWhereBasedOnExcelRowId(rowId);

            return $@"DELETE FROM {PostgreSqlProviderBase.ParseTable(tableName)} WHERE {dataWherePart}";
        }

        public override string GenerateDeleteStatement(string internalKey)
        {
            // Get target table name
            string tableName = CurrentManagedSheet.TableName;

            // The string overload skips the sheet read and uses the key as given.
            string dataWherePart = CreateWhereBasedOnInternalKey(internalKey);

            return $@"DELETE FROM {PostgreSqlProviderBase.ParseTable(tableName)} WHERE {dataWherePart}";
        }

        #region HELPER METHODS

        /// <summary>
        /// Writes only the columns the change tracker lists for rowId, then adds persisted defaults
        /// for columns not already handled.
        /// </summary>
        private string GenerateSetForUpdate(int rowId, object[,] data)
        {
            // Buffer for the SET part of the query
            StringBuilder buffer = new StringBuilder();
            // Tracker ids are 1-based sheet columns that include the offset columns. For example,
            // with _columnOffset 2, tracked column 5 maps to schema index 5 - 2 - 1 = 2, while its
            // value is read at data[0, 4].
            List<int> changedColumns = CurrentManagedSheet.ChangeTracker.GetChangedColumnsFor(rowId);

            // We need to keep track of which columns already was added to update query. We need this to handle hidden columns that might has default value but the user has changed but cleared the row. If that isn't handled the column actually get the default value instead of the empty line.
            List<string> alreadyAdded = new List<string>();

            // Iterate and check the actual new data and create string
            foreach (int nonOffsetedColId in changedColumns)
            {
                // Get controller to value in Excel sheet (value array isn't offseted so we must remove the offset but at the same time add one since we didn't substract 1 previously)
                int dataColumnNumber = nonOffsetedColId - _columnOffset - 1;

                // Get the header name of the column
                string header = SchemaInfo.Headers[dataColumnNumber];

                // Get the column datatype
                string type = SchemaInfo.DataTypesName[dataColumnNumber];
                
                // Add the changed row to already added
                alreadyAdded.Add(header);


                // Invalid user editable entry (should not happen but just in case)
                if (SchemaInfo.IsReadOnly(header) || SchemaInfo.IsComputed(header))
                    continue;

                // Check if we should skip the auto inc primary key value (or if database doesn't support the type of the column when using custom connection
                if (SchemaInfo.IsAutoIncrement(header) || TypeInformation.IsUnsupportedType(type))
                {
                    // For update we don't care if it is a custom type made by this tool. We just skip since it's nessecary to update the database structure information if something changed.
                    continue;
                }


                // Get Data (Modify the value so nulls are formated)
                object currentValue = TypeInformation.ConvertIfNeeded(data[0, nonOffsetedColId - 1], type, ApplicationConfig.SaveEmptyValueAsNullWhenPossible, ApplicationConfig.TrimOnSave);
                // A header goes into alreadyAdded before the skip checks, so skipped read-only or
                // auto-increment columns are also kept out of the default loop below.
                buffer.Append($"{PostgreSqlProviderBase.ParseColumn(SchemaInfo.Headers[dataColumnNumber])} = {InsertDataOrNull(currentValue, type, header)}, ");
            }

            // Iterate and check default values
            foreach (KeyValuePair<string, string> entry in SchemaInfo.DefaultValuesRaw)
            {
                string columnName = entry.Key;
                string columnDefaultValue = entry.Value;

                // Persisted-default columns that the user did not change are reset to their raw
                // default on every update; read-only columns are left out.
                if (!alreadyAdded.Contains(columnName) && !SchemaInfo.IsReadOnly(columnName) && SchemaInfo.IsPersistedDefault(columnName))
                {
                    // The raw default text is inserted verbatim, with no quoting or conversion.
                    buffer.Append($"{PostgreSqlProviderBase.ParseColumn(columnName)} = {columnDefaultValue}, ");
                }
            }


            // Nothing to update
            if (buffer.Length == 0) return null;


            // Build last part of query
            string dataSetPart = buffer.ToString();
            // Drops the trailing ", " left by the last assignment.
            return dataSetPart.Substring(0, dataSetPart.Length - 2);
        }

        private string CreateWhereBasedOnExcelRowId(int rowId)
        {
            // Reads one sheet row spanning the offset columns plus all schema columns, enough to
            // reach the internal key column.
            object[,] tmpData = CurrentManagedSheet.Sheet.GetRange(rowId, 1, 1, SchemaInfo.Headers.Count + _columnOffset).ToObjectArray();

            string internalKey = tmpData[0, ApplicationState.InternalKeyColumnNumber - 1].ToString();
            return CreateWhereBasedOnInternalKey(internalKey);
        }

        private string CreateWhereBasedOnInternalKey(string internalKey)
        {
            StringBuilder buffer = new StringBuilder();
            // Without a primary key every column takes part, so the key must hold one value per
            // header, in header order.
            string[] columnNames = SchemaInfo.HasPrimaryKey() ? SchemaInfo.PrimaryKeys.ToArray() : SchemaInfo.Headers.ToArray();
            // StringSplitOptions.None keeps empty parts, so part i always lines up with key column
            // i even when a value is empty.
            string[] columnData = internalKey.Split(new[] { ApplicationState.InternalKeySeparator }, StringSplitOptions.None);

            // SPECIAL HANDLING OF NEW ADDED ROWS
            if (internalKey == InternalFlags.NewRowAdded) return "1 = 2"; // This will return false for new rows since that column is empty

            // Iterate and add information to the where query
            for (int i = 0; i < columnNames.Length; i++)
            {
                // Get the type of the key column
                string type = SchemaInfo.DataTypesName[SchemaInfo.Headers.IndexOf(columnNames[i])];

                // Check usupported types (in database level, like data set containing XML in a SQLite database)
                if (TypeInformation.IsUnsupportedType(type))
                {
                    // This column exist in the internal key but the server doesn't support it so just ignore it since it is a new ignored type
                    continue;
                }
                
                // Append the query
                buffer.Append($"{PostgreSqlProviderBase.ParseColumn(columnNames[i])} {WhereDataOrNull(columnData[i], type, columnNames[i])} AND ");
            }

            // Remove the last AND condition
            string where = buffer.ToString();
            // Removes the trailing " AND ", which is five characters long.
            return where.Substring(0, where.Length - 5);
        }

        #region Data Converters

        /// <summary>
        /// isWhere switches the output form. For WHERE it carries its own operator ("= x" or "IS
        /// NULL"); for SET and VALUES it is the bare literal.
        /// </summary>
        public override string DataOrNull(object input, string type, string columnHeader, bool isWhere)
        {
            string output;
            string defaultValue = SchemaInfo.GetDefaultValue(columnHeader);
            // The plain default is compared with the input, while the full form is what gets
            // emitted.
            string defaultValueFull = SchemaInfo.GetDefaultValue(columnHeader, true);

            // Empty values may become NULL only when writing; a WHERE still compares an empty
            // value.
            bool emptyValueNull = !isWhere && ApplicationConfig.SaveEmptyValueAsNullWhenPossible;
            var strInput = ObjectValueToString(input, defaultValue, emptyValueNull);

            // Foreign key columns can show display text in the sheet. When writing, DisplayMapping
            // translates that text back to the stored value.
            var dbKeyMap = isWhere || !SchemaInfo.ForeignKeyMetaData.ContainsKey(columnHeader)
                ? null
                : SchemaInfo.ForeignKeyMetaData[columnHeader].DisplayMapping;
            if (strInput.ToLowerInvariant() != InternalFlags.Null && dbKeyMap != null)
            {
                // Single quotes arrive doubled, so they are undoubled for the lookup and the found
                // value is re-escaped. Text with no match is kept as is.
                strInput = dbKeyMap.FirstOrDefault(x => x.Key == strInput.Replace("''", "'")).Value?.Replace("'", "''") ??
                           strInput;
            }

            if (strInput.ToLowerInvariant() == InternalFlags.Null)
            {
                output = (isWhere ? "IS " : "") + "NULL";
            } else if (SchemaInfo.IsPersistedDefault(columnHeader) || strInput.Equals(defaultValue))
            {
                // A default whose full text contains "null" is written as NULL, or IS NULL in a
                // WHERE. Otherwise the full default expression is emitted.
                if(defaultValueFull.ToLowerInvariant().Contains("null")) output = (isWhere ? "IS " : "") + "NULL";
                else output = (isWhere ? "= " : "") + defaultValueFull;
            }
            // If value type is (short, int, long, bool) or (float, double, decimal)
            else if (TypeInformation.HandleAsFloatingPoint(type) || TypeInformation.HandleAsInteger(type))
            {
                // A comma separator becomes a point, so "3,5" is written as 3.5. If the result
                // still is not numeric, the original text is quoted instead.
                string numberInput = strInput.Replace(",", ".");
                output = (isWhere ? "= " : "") + (IsNumericLiteral(numberInput) ? numberInput : "'" + strInput + "'");
            }
            else if (type == TypeInformation.DateTimeOffsetType)
            {
                // DateTimeOffset values are cast to timestamptz.
                output = (isWhere ? "= " : "") + "CAST('" + strInput + "' AS timestamptz)";
            }
            // Datetime values are cast to timestamp, everything else is quoted as text
            else
            {
                // Any other type name starting with "DateTime" is cast to timestamp; everything
                // else becomes a quoted string.
                output = type.StartsWith("DateTime")
                        ? (isWhere ? "= " : "") + "CAST('" + strInput + "' AS timestamp)"
                        : (isWhere ? "= " : "") + "'" + strInput + "'";
            }

            return output;
        }

        private static bool IsNumericLiteral(string value)
        {
            // Invariant culture with NumberStyles.Float accepts a sign, a decimal point and an
            // exponent such as 1e3, but not thousands separators.
            return decimal.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out _);
        }

        #endregion


        #endregion
    }
}
