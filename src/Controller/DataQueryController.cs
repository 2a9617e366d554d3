/*
 * Base for controllers that turn one row of a managed sheet into SQL text. Subclasses build
 * INSERT, UPDATE and DELETE statements and send every cell value through DataOrNull, either in
 * value form or in WHERE form through the two helpers below. The sheet entry, and through it the
 * schema, is fixed once in the constructor. ObjectValueToString does the shared quoting and
 * null/default substitution before a subclass formats the value by type.
 */
using SyreRo.Model;
using SyreRo.Model.SheetSettings;
using System;

namespace SyreRo.Controller
{
    internal abstract class DataQueryController
    {
        /// <summary>
        /// Return the current managed excel sheet object.
        /// </summary>
        protected ManagedSheetEntry CurrentManagedSheet { get; }

        /// <summary>
        /// Return the schema information about the currently selected sheet.
        /// </summary>
        protected SchemaInformation SchemaInfo
        {
            get { return CurrentManagedSheet.SchemaInfo; }
        }

        /// <summary>
        /// Initialize the Provider to a specific sheet (must be one of the managed sheets)
        /// </summary>
        /// <param name="se">The managed sheet entry to be assign to this instance</param>
        public DataQueryController(ManagedSheetEntry se)
        {
            // A null entry falls back to ManagedSheetManager.GetSettings(null), so
            // CurrentManagedSheet is always taken from the settings manager.
            CurrentManagedSheet = se ?? ManagedSheetManager.GetSettings(null);
        }

        public abstract string GenerateInsertStatement(object[,] data);

        public abstract string GenerateUpdateStatement(int rowId, object[,] data);

        public abstract string GenerateDeleteStatement(int rowId);

        public abstract string GenerateDeleteStatement(string internalKey);


        /// <summary>
        /// Internal columns come before the data columns in a row array, so schema column i is
        /// found at array index i + _columnOffset.
        /// </summary>
        protected readonly int _columnOffset = ApplicationState.ColumnOffsetForInternalColumns;


        public abstract string DataOrNull(object input, string type, string columnHeader, bool isWhere);

        protected string InsertDataOrNull(object input, string type, string columnHeader)
        {
            return DataOrNull(input, type, columnHeader, false);
        }

        protected string WhereDataOrNull(object input, string type, string columnHeader)
        {
            return DataOrNull(input, type, columnHeader, true);
        }

        /// <summary>
        /// The input must be non-null because ToString is called on it directly. For example,
        /// "O'Neil" becomes "O''Neil", ready to sit inside a quoted SQL literal.
        /// </summary>
        protected static string ObjectValueToString(object input, string defaultValueDisplay, bool replaceEmptyValueByNull)
        {
            var value = input.ToString();
            // Whitespace-only text becomes the null flag only when the caller asks for it. WHERE
            // callers pass false, so empty keys stay empty strings.
            if (value.Trim() == "" & replaceEmptyValueByNull)
                value = InternalFlags.Null;
            value = value.Replace("'", "''");
            // When a default is supplied and the value, trimmed and lower-cased, equals the null
            // flag, the default text replaces it. This makes an explicit null flag arrive
            // downstream as the column default.
            value = defaultValueDisplay != null && value.Trim().ToLowerInvariant() == InternalFlags.Null ? defaultValueDisplay : value;
            return value;
        }
    }
}
