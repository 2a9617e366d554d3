/*
 * Builds SQL Server statements from rows of the managed sheet, using the same shape as the SAP
 * controller. Insert covers every writable schema column. Update sets only the tracked changed
 * columns plus persisted defaults. Delete and update locate the row through the internal key,
 * split across primary-key columns or all headers. DataOrNull picks NULL, the default expression,
 * a bare number, CONVERT to datetimeoffset or datetime2, or a quoted string. There is no separate
 * boolean branch here. Identifiers go through SqlServerProviderBase.
 */
using SyreRo.DataAccess.SqlServer;
using SyreRo.Model;
using SyreRo.Model.SheetSettings;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SyreRo.Controller.SqlServer
{
    internal class SqlServerDataQueryController : DataQueryController
    {
        /// <summary>
        /// Matches optionally signed decimals with an optional exponent, allowing surrounding
        /// spaces; for example "12", "-0.5" and "1e-3". Only matches are written unquoted.
        /// </summary>
        private static readonly Regex NumericLiteralPattern =
            new Regex(@"^\s*[+-]?([0-9]+(\.[0-9]*)?|\.[0-9]+)([eE][+-]?[0-9]+)?\s*$", RegexOptions.CultureInvariant);

        public SqlServerDataQueryController(ManagedSheetEntry se) : base(se)
        {

        }

        private static bool IsNumericLiteral(string value)
        {
            return value != null && NumericLiteralPattern.IsMatch(value);
        }

        /// <summary>
        /// Reads row 0 and replaces converted cells in the caller's array. Returns null when every
        /// column was skipped.
        /// </summary>
        public override string GenerateInsertStatement(object[,] data)
        {
            var tableName = CurrentManagedSheet.TableName;

            var columnsBuilder = new StringBuilder();
            var valuesBuilder = new StringBuilder();

            for (var i = 0; i < SchemaInfo.Headers.Count; i++)
            {
                var header = SchemaInfo.Headers[i];
                var dataType = SchemaInfo.DataTypesName[i];

                if (SchemaInfo.IsReadOnly(header) || SchemaInfo.IsComputed(header))
                    continue;

                if (SchemaInfo.IsAutoIncrement(header) || TypeInformation.IsUnsupportedType(dataType))
                    continue;

                var defaultValue = SchemaInfo.GetDefaultValue(i, false);

                // A cell equal to the raw default skips conversion so DataOrNull can still match
                // it against that default. Each cell must be non-null.
                if (defaultValue == null || !data[0, i + _columnOffset].ToString().Equals(defaultValue))
                {
                    data[0, i + _columnOffset] = TypeInformation.ConvertIfNeeded(data[0, i + _columnOffset], dataType,
                        ApplicationConfig.SaveEmptyValueAsNullWhenPossible, ApplicationConfig.TrimOnSave, false);
                }

                columnsBuilder.Append(SqlServerProviderBase.ParseColumn(SchemaInfo.Headers[i]) + ", ");
                valuesBuilder.Append(InsertDataOrNull(data[0, i + _columnOffset], dataType, header) + ", ");
            }

            if (columnsBuilder.Length == 0)
                return null;

            var columns = columnsBuilder.ToString();
            // Trims the final ", "; the emptiness check above makes this safe.
            columns = columns.Substring(0, columns.Length - 2);

            var values = valuesBuilder.ToString();
            values = values.Substring(0, values.Length - 2);
            return $"INSERT INTO {SqlServerProviderBase.ParseTable(tableName)} ({columns}) VALUES ({values})";
        }


        /// <summary>
        /// The internal key is taken from the passed row at the 1-based key column. A null SET list
        /// yields null, while the WHERE clause has still been built.
        /// </summary>
        public override string GenerateUpdateStatement(int rowId, object[,] data)
        {
            var tableName = CurrentManagedSheet.TableName;
            var set = GenerateSetForUpdate(rowId, data);
            var internalKey = data[0, ApplicationState.InternalKeyColumnNumber - 1].ToString();
            var where = CreateWhereBasedOnInternalKey(internalKey);
            return set == null ? null : $"UPDATE {SqlServerProviderBase.ParseTable(tableName)} SET {set} WHERE {where}";
        }

        /// <summary>
        /// Resolves the key by reading the row back from the worksheet.
        /// </summary>
        public override string GenerateDeleteStatement(int rowId)
        {
            var tableName = CurrentManagedSheet.TableName;
            var where = CreateWhereBasedOnExcelRowId(rowId);
            return $"DELETE FROM {SqlServerProviderBase.ParseTable(tableName)} WHERE {where}";
        }

        public override string GenerateDeleteStatement(string internalKey)
        {
            var tableName = CurrentManagedSheet.TableName;
            var where = CreateWhereBasedOnInternalKey(internalKey);
            return $"DELETE FROM {SqlServerProviderBase.ParseTable(tableName)} WHERE {where}";
        }

        private string GenerateSetForUpdate(int rowId, object[,] data)
        {
            var stringBuilder = new StringBuilder();
            var changeColumns = CurrentManagedSheet.ChangeTracker.GetChangedColumnsFor(rowId);
            var handledHeader = new List<string>();

            foreach (var changedColumn in changeColumns)
            {
                // Converts a 1-based sheet column to a schema index. With an offset of 3, column 6
                // gives index 2, while the value sits at data index 5.
                var dataColumnNumber = changedColumn - _columnOffset - 1;
                var header = SchemaInfo.Headers[dataColumnNumber];
                var dataType = SchemaInfo.DataTypesName[dataColumnNumber];
                // Recorded before skipping, so skipped columns are not set from their defaults
                // either.
                handledHeader.Add(header);

                if (SchemaInfo.IsReadOnly(header) || SchemaInfo.IsComputed(header))
                    continue;

                if (SchemaInfo.IsAutoIncrement(header) || TypeInformation.IsUnsupportedType(dataType))
                    continue;


                var currentValue = TypeInformation.ConvertIfNeeded(data[0, changedColumn - 1], dataType,
                    ApplicationConfig.SaveEmptyValueAsNullWhenPossible, ApplicationConfig.TrimOnSave, false);

                stringBuilder.Append(SqlServerProviderBase.ParseColumn(SchemaInfo.Headers[dataColumnNumber]) +
                                     " = " + InsertDataOrNull(currentValue, dataType, header) + ", ");
            }

            // Update columns with default values
            foreach (var defaultEntry in SchemaInfo.DefaultValuesRaw)
            {
                var column = defaultEntry.Key;
                var defaultValueSql = defaultEntry.Value;

                // Only writable columns with a persisted default, and not already changed, receive
                // the raw default expression.
                if (handledHeader.Contains(column) || SchemaInfo.IsReadOnly(column) ||
                    !SchemaInfo.IsPersistedDefault(column))
                    continue;

                stringBuilder.Append(SqlServerProviderBase.ParseColumn(column) + " = " + defaultValueSql + ", ");
            }

            if (stringBuilder.Length == 0)
                return null;

            var set = stringBuilder.ToString();

            return set.Substring(0, set.Length - 2);
        }

        private string CreateWhereBasedOnExcelRowId(int rowId)
        {
            // Reads from column 1 across the internal columns plus all headers, so the key column
            // is included.
            var currentRow = CurrentManagedSheet.Sheet.GetRange(rowId, 1, 1, SchemaInfo.Headers.Count + _columnOffset)
                .ToObjectArray();

            var internalKey = currentRow[0, ApplicationState.InternalKeyColumnNumber - 1].ToString();

            return CreateWhereBasedOnInternalKey(internalKey);
        }

        private string CreateWhereBasedOnInternalKey(string internalKey)
        {
            var stringBuilder = new StringBuilder();
            // Without a primary key every header acts as a key column, and the key is expected to
            // hold one part per header.
            var columns = SchemaInfo.HasPrimaryKey() ? SchemaInfo.PrimaryKeys.ToArray() : SchemaInfo.Headers.ToArray();
            var values = internalKey.Split(new[] { ApplicationState.InternalKeySeparator },
                System.StringSplitOptions.None);

            // A newly added row has no stored key, so "1 = 2" is returned and the statement
            // matches nothing.
            if (internalKey == InternalFlags.NewRowAdded)
                return "1 = 2";

            for (var j = 0; j < columns.Length; j++)
            {
                var dataType = SchemaInfo.DataTypesName[SchemaInfo.Headers.IndexOf(columns[j])];

                if (TypeInformation.IsUnsupportedType(dataType))
                    continue;

                // values[j] pairs with columns[j] by position, even when a column is skipped for
                // an unsupported type.
                stringBuilder.Append(SqlServerProviderBase.ParseColumn(columns[j]) + // Don't overwrite [j] columns because it holds all Headers!
                                     " " + WhereDataOrNull(
                                         values[j],
                                         dataType,
                                         columns[j]) + " AND ");
            }

            var whereBase = stringBuilder.ToString();
            // Cuts the final " AND ", which is 5 characters.
            whereBase = whereBase.Substring(0, whereBase.Length - 5);
            return whereBase;
        }

        /// <summary>
        /// isWhere adds the comparison operator and turns off empty-to-null replacement and
        /// foreign-key mapping, so key values are compared exactly as stored.
        /// </summary>
        public override string DataOrNull(object input, string type, string columnHeader, bool isWhere)
        {
            var dataString = string.Empty;
            var defaultValueSql = SchemaInfo.GetDefaultValue(columnHeader, false);
            var defaultValueDisplay = SchemaInfo.GetDefaultValue(columnHeader, true);
            var replaceEmptyValueByNull = !isWhere && ApplicationConfig.SaveEmptyValueAsNullWhenPossible;
            var strInput = ObjectValueToString(input, defaultValueSql, replaceEmptyValueByNull);

            var mapping = !isWhere && SchemaInfo.ForeignKeyMetaData.ContainsKey(columnHeader)
                ? SchemaInfo.ForeignKeyMetaData[columnHeader].DisplayMapping
                : null;

            // The mapped key is found by un-doubling quotes for the comparison and re-escaped
            // afterwards. Unmatched text is left as entered.
            if (strInput.ToLowerInvariant() != InternalFlags.Null && mapping != null)
            {
                strInput = mapping.FirstOrDefault(x => x.Key == strInput.Replace("''", "'")).Value
                               ?.Replace("'", "''") ??
                           strInput;
            }

            // Only columns without a default reach this branch with the null flag, because
            // ObjectValueToString swaps in the default otherwise.
            if (strInput.ToLowerInvariant() == InternalFlags.Null)
            {
                dataString = (isWhere ? "IS " : "") + "NULL";
            }
            // Check if we need to insert the default value, because it matches the persited default string OR the aktual input equals the expected default
            else if (SchemaInfo.IsPersistedDefault(columnHeader) || strInput.Equals(defaultValueSql))
            {
                // A display default mentioning "null" is written as NULL, or IS NULL in WHERE
                // form. Otherwise the display default is written verbatim.
                if (defaultValueDisplay.ToLowerInvariant().Contains("null"))
                {
                    dataString = (isWhere ? "IS " : "") + "NULL";
                }
                else
                {
                    dataString = (isWhere ? "= " : "") + defaultValueDisplay;
                }
            }
            else if (TypeInformation.HandleAsFloatingPoint(type) || TypeInformation.HandleAsInteger(type))
            {
                // "2,5" becomes 2.5 and is written bare. Non-numeric text is quoted.
                var numericValue = strInput.Replace(",", ".");
                dataString = (isWhere ? "= " : "") +
                             (IsNumericLiteral(numericValue) ? numericValue : "'" + numericValue + "'");
            }
            else if (type == TypeInformation.DateTimeOffsetType)
            {
                // Detected DateTimeOffset, we need to add an convert
                dataString = (isWhere ? "= " : "") + "CONVERT(datetimeoffset, '" + strInput + "')";
            }
            else
            {
                // Other "DateTime" types go through CONVERT(datetime2, ...). Any remaining type is
                // a quoted string, with quotes already doubled.
                dataString = type.StartsWith("DateTime") ? (isWhere ? "= " : "") + "CONVERT(datetime2, '" + strInput + "')" :
                    (isWhere ? "= " : "") + "'" + strInput + "'";
            }

            return dataString;
        }
    }
}
