using System;
using System.Collections.Generic;
using System.Linq;
using SyreRo.Model;
using SyreRo.Model.SheetSettings;
using Microsoft.Office.Interop.Excel;

namespace SyreRo.Controller
{
    /// <summary>
    /// Performs checks on the values in Excel cells:
    /// - Determine if the cell content has a dropdown function
    /// - Determine if the input value is a valid datatype
    /// - Determine if the input value is not null when there is a not null constraint
    /// - Determine if the input value is within the defined lenght in the schema  
    /// </summary>
    public class DataValidationController
    {
        /// <summary>
        /// Gets the Excel application.
        /// </summary>
        /// <value>
        /// The XL application.
        /// </value>
        private static Application XlApplication => Globals.ThisAddIn.Application;

        /// <summary>
        /// Gets the current managed sheet.
        /// </summary>
        /// <value>
        /// The current managed sheet.
        /// </value>
        private ManagedSheetEntry CurrentManagedSheet { get; }

        /// <summary>
        /// Gets the sheet.
        /// </summary>
        /// <value>
        /// The sheet.
        /// </value>
        private Worksheet Sheet => CurrentManagedSheet.Sheet;

        /// <summary>
        /// Gets the schema information.
        /// </summary>
        /// <value>
        /// The schema information.
        /// </value>
        private SchemaInformation SchemaInfo => CurrentManagedSheet.SchemaInfo;

        /// <summary>
        /// Holds the errors that been detected after validation.
        /// </summary>
        private readonly Dictionary<string, string> _errorsDetected =
            new Dictionary<string, string>();

        /// <summary>
        /// Column offset to skip the additional fields generated within the sheet.
        /// </summary>
        private readonly int _columnOffset = ApplicationState.ColumnOffsetForInternalColumns;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataValidationController"/> class.
        /// </summary>
        /// <param name="se">The se.</param>
        public DataValidationController(ManagedSheetEntry se)
        {
            // A null entry falls back to the settings returned by ManagedSheetManager.
            CurrentManagedSheet = se ?? ManagedSheetManager.GetSettings();
        }

        /// <summary>
        /// Checks the column based constraints.
        /// </summary>
        /// <param name="rowId">The row identifier.</param>
        /// <param name="data">The data.</param>
        /// <returns>Whether the validation was successful or not.</returns>
        public bool CheckColumnBasedConstraints(int rowId, object[,] data)
        {
            // The loop runs to one less than the column count of data, while reads are shifted by
            // _columnOffset, so field i reads data column i + _columnOffset; data must hold at
            // least that many columns past the offset.
            for (var i = 0; i < data.GetLength(1) - 1; i++)
            {
                var dataObject = data[0, (i + _columnOffset)];
                var columnInSheet = i + 1 + _columnOffset;

                if (TypeInformation.IsUnsupportedType(SchemaInfo.DataTypesName[i])
                    || SchemaInfo.IsReadOnly(i))
                    continue;

                // Order matters: each check returns false after recording an error, so later
                // checks for the same cell are skipped and at most one error key per cell is added
                // by this loop, which keeps Dictionary.Add from throwing on a duplicate key.
                if (!ValidateNull(i, rowId, columnInSheet, dataObject)) continue;
                if (!ValidateDataType(i, rowId, columnInSheet, dataObject)) continue;
                if (!ValidateLength(i, rowId, columnInSheet, dataObject)) continue;
                if (!ValidateSimpleValidationList(i, rowId, columnInSheet, dataObject)) continue;
                if (!ValidateForeignKey(i, rowId, columnInSheet, dataObject)) continue;
                if (!ValidateColumnUniqueness(i, rowId, columnInSheet, dataObject)) continue;
            }

            return _errorsDetected.Count == 0;
        }

        /// <summary>
        /// Checks the database table or view constraint from schema information
        /// </summary>
        /// <returns>True if validation succeeds</returns>
        public bool CheckPrimaryKey()
        {
            // No primary key defined, skip
            if (!SchemaInfo.HasPrimaryKey())
                return true;

            return ValidateColumnUniqueness(
                SchemaInfo.PrimaryKeys.AsEnumerable(),
                "Primary key constraint violated.");
        }

        /// <summary>
        /// Checks the unique constraints.
        /// </summary>
        /// <returns>True if validation succeeds</returns>
        public bool CheckUniqueConstraints()
        {
            // No unique constraint defined, skip
            if (!SchemaInfo.HasColumnUniqueConstraint())
                return true;

            var validation = true;
            foreach (var item in SchemaInfo.ColumnUniqueConstraints.Values)
            {
                // Short-circuiting stops later unique constraints from being checked once one
                // fails, so their errors are not recorded in that call.
                validation = validation && ValidateColumnUniqueness(
                                 item,
                                 "Unique index constraint violated.");
            }

            return validation;
        }

        /// <summary>
        /// Colors cells that have errors.
        /// </summary>
        /// <param name="sheet">The Excel sheet.</param>
        public void ColorRowsWithErrors(Worksheet sheet)
        {
            foreach (var item in _errorsDetected)
            {
                // Keys are built as row, an underscore, then column, so the first part is the row
                // and the second the column.
                var key = item.Key.Split('_');
                var rng = sheet.GetRange(int.Parse(key[0]), int.Parse(key[1]), 1, 1);
                rng.Interior.Color = ExcelColors.ColorErrorOle;
                // Any earlier comment is removed first because AddComment fails on a cell that
                // already has one.
                rng.Comment?.Delete();
                rng.AddComment(item.Value);
                rng.Comment.Shape.TextFrame.AutoSize = true;
            }

            // Clearing here means the errors are consumed once shown; later checks start with an
            // empty set.
            _errorsDetected.Clear();
        }

        /// <summary>
        /// Validates for null value.
        /// </summary>
        /// <param name="fieldNumber">The field number.</param>
        /// <param name="rowId">The row identifier.</param>
        /// <param name="columnInSheet">The column in excel sheet.</param>
        /// <param name="dataObject">The data object.</param>
        /// <returns>True if the value is not null</returns>
        private bool ValidateNull(int fieldNumber, int rowId, int columnInSheet, object dataObject)
        {
            // Lower-cased and trimmed so that the null flag matches regardless of case or
            // surrounding spaces; a null dataObject would throw here.
            var dataString = dataObject.ToString().Trim().ToLowerInvariant();

            // A cell holding the null flag stops all further checks, even when no error is
            // recorded, because a null is stored instead of the text.
            if (dataString == InternalFlags.Null)
            {
                if (!SchemaInfo.IsNullable(fieldNumber) && !SchemaInfo.HasDefaultValue(fieldNumber))
                {
                    _errorsDetected.Add(rowId + "_" + columnInSheet, "Value cannot be NULL.");
                }

                // Ignore processing others column since null value is stored
                return false;
            }

            if (SchemaInfo.IsMandatory(fieldNumber) && dataString == string.Empty)
            {
                _errorsDetected.Add(rowId + "_" + columnInSheet, "Value is mandatory.");
                return false;
            }

            // An empty cell is only rejected here when empty values are saved as null and the
            // column can take neither a null, an auto increment nor a default.
            if (ApplicationConfig.SaveEmptyValueAsNullWhenPossible
                && dataString == string.Empty
                && !SchemaInfo.IsNullable(fieldNumber)
                && !SchemaInfo.IsAutoIncrement(fieldNumber)
                && !SchemaInfo.HasDefaultValue(fieldNumber))
            {
                _errorsDetected.Add(rowId + "_" + columnInSheet, "Value cannot be empty.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Validates the data type.
        /// </summary>
        /// <param name="fieldNumber">The field number.</param>
        /// <param name="rowId">The row identifier.</param>
        /// <param name="columnInSheet">The column in sheet.</param>
        /// <param name="dataObject">The data object.</param>
        /// <returns>Whether the input was successful or not.</returns>
        private bool ValidateDataType(int fieldNumber, int rowId, int columnInSheet, object dataObject)
        {
            // Ignore data type validation when value is equal to its default value
            // and allow user to be able commit empty row
            var defaultValue = SchemaInfo.GetDefaultValue(fieldNumber, false);
            // The default value is compared with the raw text, without trimming or case folding,
            // so the match must be exact.
            if (defaultValue != null && dataObject.ToString().Equals(defaultValue))
            {
                return true;
            }

            if (TryConversion(dataObject, SchemaInfo.DataTypesFullName[fieldNumber])) return true;

            _errorsDetected.Add(
                rowId + "_" + columnInSheet,
                "Cell should contain a value with data type: " + SchemaInfo.DataTypesName[fieldNumber]);
            return false;
        }

        /// <summary>
        /// Validates against the maximum length.
        /// </summary>
        /// <param name="fieldNumber">The field number.</param>
        /// <param name="rowId">The row identifier.</param>
        /// <param name="columnInSheet">The column in sheet.</param>
        /// <param name="dataObject">The data object.</param>
        /// <returns>True if the validation is successful</returns>
        private bool ValidateLength(int fieldNumber, int rowId, int columnInSheet, object dataObject)
        {
            // Skip the check for foreign keys
            if (SchemaInfo.ForeignKeyMetaData.ContainsKey(SchemaInfo.Headers[fieldNumber]))
                return true;

            var maxLength = SchemaInfo.GetMaxLength(fieldNumber);
            if (maxLength > 0)
            {
                var s = dataObject.ToString();
                // Length counts UTF-16 characters of the cell text as Excel returned it, so a
                // number is measured by its ToString form.
                if (s.Length > maxLength)
                {
                    _errorsDetected.Add(rowId + "_" + columnInSheet, "Maximum length is " + maxLength + ".");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Validates against simple validation lists.
        /// </summary>
        /// <param name="fieldNumber">The field number.</param>
        /// <param name="rowId">The row identifier.</param>
        /// <param name="columnInSheet">The column in sheet.</param>
        /// <param name="dataObject">The data object.</param>
        /// <returns>True if the validation is successful</returns>
        private bool ValidateSimpleValidationList(
            int fieldNumber,
            int rowId,
            int columnInSheet,
            object dataObject)
        {
            // Don't validate against no simple validation list restriction
            if (!SchemaInfo.HasSimpleValidationList(fieldNumber))
                return true;

            var list = SchemaInfo.GetSimpleValidationListString(fieldNumber);
            var input = dataObject.ToString();
            // The value must equal one of the listed entries; an empty cell is not checked here.
            if (input != string.Empty && !list.Split(InternalExtendedProperties.SimpleValidationList.ListSeparator.ToCharArray()).Contains(input))
            {
                _errorsDetected.Add(rowId + "_" + columnInSheet, "Entered value is not found in dropdown.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Validates against foreign keys.
        /// </summary>
        /// <param name="fieldNumber">The field number.</param>
        /// <param name="rowId">The row identifier.</param>
        /// <param name="columnInSheet">The column in sheet.</param>
        /// <param name="dataObject">The data object.</param>
        /// <returns>True if the validation is successful</returns>
        private bool ValidateForeignKey(
            int fieldNumber,
            int rowId,
            int columnInSheet,
            object dataObject)
        {
            var header = SchemaInfo.Headers[fieldNumber];

            // Only validate foreign key
            if (!CurrentManagedSheet.ValidationLists.ContainsKey(header))
                return true;

            // Skip boolean values
            if (CurrentManagedSheet.SchemaInfo.IsBoolean(header))
                return true;

            // Skip simple validation list
            if (SchemaInfo.HasSimpleValidationList(header))
                return true;

            var validationListName = CurrentManagedSheet.ValidationLists[header];
            var nameManager = new ExcelNameManager();
            var list = nameManager.GetNameIfExists(validationListName);

            // No validation list is detected in cache or workbook.
            if (list == null)
            {
                return true;
            }

            // An empty value in a nullable column is looked up as the text NULL, so the dropdown
            // list has to contain that entry for an empty cell to pass.
            var input = SchemaInfo.IsNullable(fieldNumber) && string.IsNullOrEmpty(dataObject?.ToString())
                ? "NULL"
                : dataObject;

            // Bypass enum strings
            if (SchemaInfo.IsForeignKeyWithNameColumn(header)
                && (!input.ToString().Contains(InternalExtendedProperties.DisplayNameForeignKey.Prefix)
                    || !input.ToString().Contains(InternalExtendedProperties.DisplayNameForeignKey.Postfix)))
            {
                // When the cell holds a plain key rather than the prefixed and postfixed display
                // form, it is turned into the display key so it matches the entries in the named
                // range; if no conversion is found the raw value is used.
                var convertedValue = SchemaInfo.GetForeignKeyDisplayKey(header, input.ToString());
                if (convertedValue != null)
                    input = convertedValue;
            }

            // CountIf applies Excel matching rules: case-insensitive, and wildcard characters in
            // the input widen the match.
            var count = (int) XlApplication.WorksheetFunction.CountIf(
                list.RefersToRange,
                input);
            if (count == 0)
            {
                _errorsDetected.Add(rowId + "_" + columnInSheet, "Entered value is not found in dropdown.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Validates the column uniqueness in the sheet.
        /// </summary>
        /// <param name="fieldNumber">The field number.</param>
        /// <param name="rowId">The row identifier.</param>
        /// <param name="columnInSheet">The column in sheet.</param>
        /// <param name="dataObject">The data object.</param>
        /// <returns>True if the validation is successful</returns>
        private bool ValidateColumnUniqueness(
            int fieldNumber,
            int rowId,
            int columnInSheet,
            object dataObject)
        {
            if (!SchemaInfo.HasColumnUniqueConstraint(fieldNumber))
            {
                return true;
            }

            // The range starts at row 1 and spans UsedRange.Rows.Count rows, which covers the
            // whole column only when the used range starts at row 1.
            var rng = Sheet.GetRange(
                1,
                columnInSheet,
                Sheet.UsedRange.Rows.Count,
                1
            );
            var count = XlApplication.WorksheetFunction.CountIf(
                rng,
                dataObject.ToString());

            // The edited cell is counted too, so a count of 2 or more means another row holds the
            // same value.
            if (count > 1)
            {
                _errorsDetected.Add(rowId + "_" + columnInSheet, "Value should be unique.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Validate column uniqueness against defined column combination.
        /// </summary>
        /// <param name="columnNames">The column combination in sheet.</param>
        /// <param name="validationErrorMessage">The validation error message.</param>
        /// <returns>True if the validation is successful</returns>
        private bool ValidateColumnUniqueness(IEnumerable<string> columnNames, string validationErrorMessage)
        {
            // Ignore if column combination has any auto increment or identity column
            if (columnNames.Any(columnName => SchemaInfo.IsAutoIncrement(columnName)))
            {
                return true;
            }

            // Get all enlisted index in sheet
            var columnsInSheet = columnNames.Select(s => SchemaInfo.Headers.IndexOf(s) + _columnOffset + 1).ToList();

            // Get values in their own ranges in sheet
            var values = Sheet.GetRanges(1, columnsInSheet, Sheet.UsedRange.Rows.Count);

            foreach (var rowId in CurrentManagedSheet.ChangeTracker.RowsWithChanges.Keys)
            {
                // Skip check if no changes found
                if (!CurrentManagedSheet.ChangeTracker.RowsWithChanges[rowId].Any())
                    continue;

                // Rows whose changed columns do not touch this column combination are skipped, so
                // unchanged duplicates already in the sheet are not reported.
                if (!columnsInSheet
                    .Intersect(CurrentManagedSheet.ChangeTracker.RowsWithChanges[rowId])
                    .Any()) continue;

                var maxColumnInSheet = columnsInSheet.Max();
                // maxColumnInSheet is the highest sheet column of the combination, used here as the
                // column count, so the read spans from InternalKeyColumnNumber through that
                // column; data[0, x - 1] lines up with sheet column x only when
                // InternalKeyColumnNumber is 1.
                var rng = Sheet.GetRange(
                    rowId,
                    ApplicationState.InternalKeyColumnNumber,
                    1,
                    maxColumnInSheet);
                var data = rng.ToObjectArray();

                var dataObjects = columnsInSheet.Select(x => data[0, x - 1]).ToList();

                // CountIfs counts rows where every column of the combination matches at the same
                // time; the current row matches itself, so more than 1 means a duplicate.
                var count = XlApplication.WorksheetFunction.CountIfs(values, dataObjects);
                if (count > 1)
                {
                    foreach (var columnId in columnsInSheet)
                    {
                        var key = rowId + "_" + columnId;
                        // The key check avoids throwing when a cell already carries an error from
                        // the column checks or another constraint; the first message kept for a
                        // cell wins.
                        if (!_errorsDetected.ContainsKey(key))
                            _errorsDetected.Add(key, validationErrorMessage);
                    }
                }
            }

            // The result looks at every recorded error with this message, including ones from
            // earlier calls not yet cleared by ColorRowsWithErrors.
            return !_errorsDetected.ContainsValue(validationErrorMessage);
        }

        /// <summary>
        /// Determines whether the specified input can be converted.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <param name="typeFullName">Full name of the type.</param>
        /// <returns>
        ///   <c>true</c> if the specified input is converted; otherwise, <c>false</c>.
        /// </returns>
        private static bool TryConversion(object input, string typeFullName)
        {
            // Empty input always passes the type check; emptiness is judged by ValidateNull alone.
            if (input.ToString().Length == 0)
                return true;

            try
            {
                if (TypeInformation.IsDateOrTime(typeFullName))
                {
                    // Check that the value is a valid OLE Automation date
                    DateTime.FromOADate((double) input);
                }
                else if (typeFullName == TypeInformation.GuidFullType)
                {
                    return Guid.TryParse(input?.ToString(), out _);
                }
                else
                {
                    // Type.GetType with a bare full name only resolves types from mscorlib or the
                    // calling assembly; an unresolved type counts as not convertible.
                    var sysType = Type.GetType(typeFullName);
                    if (sysType == null) return false;

                    Convert.ChangeType(input, sysType);
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
    }
}
