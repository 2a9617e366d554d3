/*
 * Lets the user pick which columns and which rows of one table to load, then hands the choice back
 * through public properties. The constructor gathers keys, data types, display names, unique index
 * columns and NOT NULL columns from providers, then fills the column tree and the filter grid.
 * Each grid edit runs GetWhereClauseInfoFromGrid, which calls IsValidFilterCondition and
 * IsValidFilterCriteria per row to build a parameterized WHERE fragment; UpdateRowCount adds an
 * optional AS OF prefix and refreshes the row count. Load Data checks the count limits and the
 * column choice, stores WhereClause, WhereClauseParameters and SelectClause, sets IsOk and closes.
 * IgnoreColumnsAfterCheckEvent mutes per-node handling while nodes are checked in bulk.
 */
using SyreRo.Controller;
using SyreRo.DataAccess;
using SyreRo.Model;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace SyreRo.Forms
{
    public partial class PreloadFilterForm : Form
    {
        /// <summary>
        /// Maps each raw column name to a data type name; IsValidFilterCriteria switches on these
        /// values. The key order sets the order of the column tree and of the column dropdown, and
        /// the Load Data check compares against it.
        /// </summary>
        public Dictionary<string, string> DataTypeNamesByColumnName = null;
        /// <summary>
        /// Tooltip for an unchecked column that is NOT NULL and has no default.
        /// </summary>
        private const string InsertNotPossibleWarningMessage = "It will not be possible to insert new records.";

        /// <summary>
        /// Builds only the controls; the data constructor chains here so every control exists
        /// before it is filled.
        /// </summary>
        public PreloadFilterForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A totalNumberOfRows of -1 or a null tableKeyAndColumnInfo makes the constructor query
        /// that value itself. Each provider is created, used for one call and disposed straight
        /// away.
        /// </summary>
        public PreloadFilterForm(
            MdmConnection connection,
            string database,
            string table,
            string tableObjectType,
            int totalNumberOfRows = -1,
            TableKeyAndColumnInfo tableKeyAndColumnInfo = null
        )
            : this()
        {
            Connection = connection;
            Database = database;
            Table = table;

            if (tableKeyAndColumnInfo is null)
            {
                var tableProvider = ProviderInstanceCreator.CreateTableDataProvider(connection, database);
                tableKeyAndColumnInfo = tableProvider.GetTableKeyAndColumnInfo(table);
                tableProvider.Dispose();
            }

            PrimaryKeys = tableKeyAndColumnInfo.PrimaryKeys;
            DataTypeNamesByColumnName = tableKeyAndColumnInfo.DataTypeNamesByColumnName;

            if (totalNumberOfRows == -1)
            {
                var tableProvider = ProviderInstanceCreator.CreateTableDataProvider(connection, database);
                totalNumberOfRows = tableProvider.GetTableRowCount(table);
                tableProvider.Dispose();
            }

            var extendedPropertyProvider = ProviderInstanceCreator.CreateExtendedPropertyProvider(connection, database);
            ColumnDisplayNameByColumnName = extendedPropertyProvider.GetColumnDisplayNames(table);
            extendedPropertyProvider.Dispose();

            var indexProvider = ProviderInstanceCreator.CreateIndexProvider(connection, database);
            UniqueIndexColumnNames = indexProvider.GetUniqueIndexColumnNames(table);
            indexProvider.Dispose();

            var tableDataProvider = ProviderInstanceCreator.CreateTableDataProvider(connection, database);
            var notNullColumnNamesWithoutDefault = tableDataProvider.GetNotNullColumnNamesWithoutDefault(table);
            tableDataProvider.Dispose();

            // Key and unique columns stay checked and locked in the tree, so they are dropped
            // here; the remaining columns are the only ones that can get the Warning icon.
            NotNullColumnNamesWithoutDefault = notNullColumnNamesWithoutDefault
                .Except(PrimaryKeys)
                .Except(UniqueIndexColumnNames)
                .ToList();

            // The dropdown shows the display name where one exists, else the raw name. The leading
            // empty entry lets a row be cleared, and rows with an empty column are skipped by
            // every grid reader. Later code maps a display name back with a reverse lookup that
            // takes the first matching key.
            ColumnName.DataSource = DataTypeNamesByColumnName.Keys
                .Select(x => ColumnDisplayNameByColumnName.ContainsKey(x) ? ColumnDisplayNameByColumnName[x] : x)
                .Prepend(string.Empty)
                .ToList();

            FilterAction.DataSource = WhereClauseOperator.OperatorNames;

            // Setting node.Checked in the loop raises AfterCheck, and this flag keeps that handler
            // from recounting and re-iconing each node during setup.
            IgnoreColumnsAfterCheckEvent = true;

            // With no primary key, column choice is switched off: the checkboxes are hidden,
            // select-all is disabled and every node gets the DisabledCheckbox icon.
            cbSelectAllColumns.Enabled = PrimaryKeys.Count > 0;
            tvColumns.CheckBoxes = PrimaryKeys.Count > 0;

            foreach (var column in DataTypeNamesByColumnName.Keys)
            {
                var node = tvColumns.Nodes.Add(column, ColumnDisplayNameByColumnName.ContainsKey(column)
                    ? ColumnDisplayNameByColumnName[column]
                    : column);

                if (PrimaryKeys.Count > 0)
                {
                    // Checked is set before ImageKey; once a node carries PK or UQ,
                    // tvColumns_BeforeCheck cancels any change to it, so reversing these steps
                    // would leave key columns unchecked.
                    node.Checked = true;

                    if (PrimaryKeys.Contains(column))
                    {
                        node.ImageKey = "PK";
                        node.SelectedImageKey = "PK";
                    }
                    else if (UniqueIndexColumnNames.Contains(column))
                    {
                        node.ImageKey = "UQ";
                        node.SelectedImageKey = "UQ";
                    }
                    else
                    {
                        node.ImageKey = "NoPK";
                        node.SelectedImageKey = "NoPK";
                    }
                }
                else
                {
                    node.ImageKey = "DisabledCheckbox";
                    node.SelectedImageKey = "DisabledCheckbox";
                }
            }

            // Shows the total column count; UpdateColumnCount later replaces it with the checked
            // count.
            gbColumns.Text = $"Columns: {DataTypeNamesByColumnName.Count}";
            IgnoreColumnsAfterCheckEvent = false;
            
            gbRows.Text = $"Rows: {totalNumberOfRows}";
            // Stays false unless Load Data succeeds, so closing the window by any other route
            // reads as cancelled.
            IsOk = false;

            // The AS OF row is shown only for temporal tables; the date starts at today and both
            // pickers stay disabled until the checkbox is ticked.
            splitContainer1.Panel1Collapsed = tableObjectType != InternalObjectTypes.TemporalTable;
            dtpAsOfDate.Value = DateTime.Today;
            dtpAsOfDate.Enabled = cbAsOf.Checked;
            dtpAsOfTime.Enabled = cbAsOf.Checked;
        }

        public MdmConnection Connection { get; set; }
        public string Database { get; set; }
        public string Table { get; set; }
        public List<string> PrimaryKeys { get; set; }
        public Dictionary<string, string> ColumnDisplayNameByColumnName { get; set; }
        public List<string> UniqueIndexColumnNames { get; set; }
        public List<string> NotNullColumnNamesWithoutDefault { get; set; }

        public string WhereClause { get; set; }
        public IDictionary<string, object> WhereClauseParameters { get; set; }
        public string SelectClause { get; set; }
        /// <summary>
        /// Read live from the checkbox, so it stays valid after the form closes.
        /// </summary>
        public bool IsAsOf { get => cbAsOf.Checked; }
        public bool IsOk { get; set; }
        /// <summary>
        /// Index of the row last right-clicked in the grid; cmRemoveRow_ItemClicked removes that
        /// row.
        /// </summary>
        public int RowIndex { get; set; }
        /// <summary>
        /// True while nodes are being checked in bulk, so tvColumns_AfterCheck does nothing.
        /// </summary>
        private bool IgnoreColumnsAfterCheckEvent { get; set; }

        /// <summary>
        /// Builds the filter from the grid, stores it and asks the provider for the matching row
        /// count, which goes into the Rows caption. It returns -1 for an invalid filter or a failed
        /// query. Only the Load Data click passes true and gets message boxes; the silent callers
        /// just blank the caption.
        /// </summary>
        private int UpdateRowCount(bool showMessageOnError = true)
        {
            GetWhereClauseInfoFromGrid(out var whereClause, out var whereClauseParameters, out var errorMessage);

            if (!string.IsNullOrEmpty(errorMessage))
            {
                if (showMessageOnError)
                    MessageBox.Show(errorMessage,
                        "Invalid Filter",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error
                    );
                else
                    ResetRowCount();

                return -1;
            }

            if (cbAsOf.Checked)
            {
                // Takes the date from one picker and the time of day from the other, e.g. a date
                // of 28 April with 14:30:00 gives 28 April 14:30:00.
                var asOf = dtpAsOfDate.Value + dtpAsOfTime.Value.TimeOfDay;
                // With one filter, " WHERE (<column> <op> @param0)" becomes "FOR SYSTEM_TIME AS OF
                // @paramAsOf WHERE (<column> <op> @param0)"; the leading space the grid builder
                // puts before WHERE keeps the two parts apart.
                whereClause = $"FOR SYSTEM_TIME AS OF @paramAsOf{whereClause}";
                whereClauseParameters.Add("@paramAsOf", asOf);
            }

            // Stored before the count query runs, so the properties hold the last built filter
            // even when the query fails.
            WhereClause = whereClause;
            WhereClauseParameters = whereClauseParameters;

            try
            {
                using (var dataProvider = ProviderInstanceCreator.CreateTableDataProvider(Connection, Database))
                {
                    var rowCount = dataProvider.GetTableRowCount(Table, WhereClause, whereClauseParameters);
                    gbRows.Text = $"Rows: {rowCount}";

                    return rowCount;
                }
            }
            catch
            {
                if (showMessageOnError)
                    MessageBox.Show("Something went wrong getting the row count.",
                        "Error Get Row Count",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error
                    );
                else
                    ResetRowCount();

                return -1;
            }
        }

        /// <summary>
        /// Blanks the count while the filter can't be counted.
        /// </summary>
        private void ResetRowCount()
        {
            gbRows.Text = "Rows: ";
        }

        /// <summary>
        /// Checks only that every row with a column can be parsed, without building SQL; rows
        /// without a column are ignored and an empty grid is valid.
        /// </summary>
        private bool IsValidFilterGrid()
        {
            for (int i = 0; i < gridRowFilter.Rows.Count; i++)
            {
                string columnDisplayName = gridRowFilter.Rows[i].Cells["ColumnName"].Value?.ToString();
                string filterAction = gridRowFilter.Rows[i].Cells["FilterAction"].Value?.ToString();
                string filterCriteria = gridRowFilter.Rows[i].Cells["FilterCriteria"].Value?.ToString();

                if (string.IsNullOrEmpty(columnDisplayName))
                    continue;

                string columnName = ColumnDisplayNameByColumnName.FirstOrDefault(x => x.Value == columnDisplayName).Key ?? columnDisplayName;

                if (!IsValidFilterCriteria(columnName, filterAction, filterCriteria, out _))
                    return false;
            }

            return true;
        }

        private void GetWhereClauseInfoFromGrid(out string whereClause, out IDictionary<string, object> whereClauseParameters, out string errorMessage, int? ignoreRowIndex = null)
        {
            var whereClausesParts = new List<string>();
            whereClauseParameters = new Dictionary<string, object>();

            var errorMessages = new List<string>();

            for (int i = 0; i < gridRowFilter.Rows.Count; i++)
            {
                if (ignoreRowIndex.HasValue && ignoreRowIndex.Value == i)
                    continue;

                string columnDisplayName = gridRowFilter.Rows[i].Cells["ColumnName"].Value?.ToString();
                string filterAction = gridRowFilter.Rows[i].Cells["FilterAction"].Value?.ToString();
                string filterCriteria = gridRowFilter.Rows[i].Cells["FilterCriteria"].Value?.ToString();

                if (string.IsNullOrEmpty(columnDisplayName))
                    continue;

                if (IsValidFilterCondition(columnDisplayName, filterAction, filterCriteria, i, out string result, out var kvp))
                {
                    whereClausesParts.Add($"({result})");

                    // IS NULL and IS NOT NULL yield a default pair with a null key, so they add no
                    // parameter.
                    if (!string.IsNullOrEmpty(kvp.Key))
                        whereClauseParameters.Add(kvp);
                }
                else
                {
                    // A missing action gets its own message; every other failure is reported as
                    // invalid criteria.
                    errorMessages.Add(filterAction is null
                        ? $"Missing filter action for column {columnDisplayName}."
                        : $"Invalid filter ({filterCriteria}) for column {columnDisplayName}.");
                }
            }

            // Empty when no row applies, so callers can append it to a table reference unchanged.
            whereClause = whereClausesParts.Count > 0 ? " WHERE " + string.Join(" AND ", whereClausesParts) : string.Empty;
            errorMessage = errorMessages.Count > 0 ? string.Join(Environment.NewLine, errorMessages) : string.Empty;
        }

        private bool IsValidFilterCondition(string columnDisplayName, string filterAction, string filterCriteria, int filterOrder, out string whereClause, out KeyValuePair<string, object> whereClauseParameter)
        {
            // Display name back to raw name; if no display name matches, the text is already the
            // raw name.
            string columnName = ColumnDisplayNameByColumnName.FirstOrDefault(x => x.Value == columnDisplayName).Key ?? columnDisplayName;

            if (!IsValidFilterCriteria(columnName, filterAction, filterCriteria, out var whereClauseParameterValue))
            {
                whereClause = string.Empty;
                whereClauseParameter = default;
                return false;
            }

            // Null checks need no value placeholder; every other operator binds one parameter
            // named after the row.
            switch (filterAction)
            {
                case WhereClauseOperator.IsNull:
                case WhereClauseOperator.IsNotNull:
                    whereClause = $"{MdmProviderBase.ParseColumn(Connection, columnName)} {WhereClauseOperator.GetOperator(filterAction)}";
                    break;
                default:
                    whereClause = $"{MdmProviderBase.ParseColumn(Connection, columnName)} {WhereClauseOperator.GetOperator(filterAction)} @param{filterOrder}";
                    break;
            }

            // A null value yields the default pair, which the caller recognizes by its empty key
            // and skips.
            whereClauseParameter = whereClauseParameterValue == null
                ? default(KeyValuePair<string, object>)
                : new KeyValuePair<string, object>($"@param{filterOrder}", whereClauseParameterValue);

            return true;
        }

        /// <summary>
        /// Turns the criteria text into a typed value chosen by the column's data type name. It
        /// returns false for a missing action or a type name it does not handle. On a failed
        /// numeric parse the out value is that type's default and the caller ignores it.
        /// </summary>
        private bool IsValidFilterCriteria(string columnName, string filterAction, string filterCriteria, out object whereClauseParameterValue)
        {
            switch (filterAction)
            {
                case null:
                    whereClauseParameterValue = null;
                    return false;
                case WhereClauseOperator.IsNull:
                case WhereClauseOperator.IsNotNull:
                    whereClauseParameterValue = null;
                    return true;
            }

            // A column missing from the type map gets an empty type name, which matches no case
            // and ends in false.
            var dataTypeName = DataTypeNamesByColumnName.ContainsKey(columnName) ? DataTypeNamesByColumnName[columnName] : string.Empty;

            switch (dataTypeName)
            {
                // Accepts "true"/"false" or the integers 0 and 1, e.g. "1" gives int 1 while "2"
                // is rejected.
                case nameof(Boolean):
                    if (bool.TryParse(filterCriteria, out bool filterCriteriaBool))
                    {
                        whereClauseParameterValue = filterCriteriaBool;
                        return true;
                    }
                    else if (int.TryParse(filterCriteria, out int filterCriteriaInt) && (filterCriteriaInt == 0 || filterCriteriaInt == 1))
                    {
                        whereClauseParameterValue = filterCriteriaInt;
                        return true;
                    }
                    else
                    {
                        whereClauseParameterValue = null;
                        return false;
                    }
                // TryParse without a format provider uses the current culture; out-of-range text
                // fails, e.g. "300" for Byte.
                case nameof(Byte):
                    bool filterCriteriaByte = byte.TryParse(filterCriteria, out byte filterCriteriaByteValue);
                    whereClauseParameterValue = filterCriteriaByteValue;
                    return filterCriteriaByte;
                case nameof(Int32):
                    bool filterCriteriaInt32 = int.TryParse(filterCriteria, out int filterCriteriaInt32Value);
                    whereClauseParameterValue = filterCriteriaInt32Value;
                    return filterCriteriaInt32;
                case nameof(Int64):
                    bool filterCriteriaInt64 = long.TryParse(filterCriteria, out long filterCriteriaInt64Value);
                    whereClauseParameterValue = filterCriteriaInt64Value;
                    return filterCriteriaInt64;
                case nameof(Single):
                    bool filterCriteriaSingle = float.TryParse(filterCriteria, out float filterCriteriaSingleValue);
                    whereClauseParameterValue = filterCriteriaSingleValue;
                    return filterCriteriaSingle;
                case nameof(Double):
                    bool filterCriteriaDouble = double.TryParse(filterCriteria, out double filterCriteriaDoubleValue);
                    whereClauseParameterValue = filterCriteriaDoubleValue;
                    return filterCriteriaDouble;
                case nameof(Decimal):
                    bool filterCriteriaDecimal = decimal.TryParse(filterCriteria, out decimal filterCriteriaDecimalValue);
                    whereClauseParameterValue = filterCriteriaDecimalValue;
                    return filterCriteriaDecimal;
                case nameof(DateTime):
                    switch (filterCriteria)
                    {
                        // These tokens are kept as the literal string rather than parsed here.
                        case "@Today":
                        case "@UtcNow":
                        case "@Now":
                        case "@Yesterday":
                            whereClauseParameterValue = filterCriteria;
                            return true;
                    }

                    // Tries the configured exact pattern first when one is set, then falls back to
                    // a general parse, so text that misses the pattern can still pass.
                    bool filterCriteriaDateTime = string.IsNullOrEmpty(ExcelLocalizedProperties.DatePattern)
                        ? DateTime.TryParse(filterCriteria, out var filterCriteriaDateTimeValue)
                        : DateTime.TryParseExact(filterCriteria, ExcelLocalizedProperties.DatePattern, null, DateTimeStyles.None, out filterCriteriaDateTimeValue);

                    if (!filterCriteriaDateTime)
                        filterCriteriaDateTime = DateTime.TryParse(filterCriteria, out filterCriteriaDateTimeValue);

                    whereClauseParameterValue = filterCriteriaDateTimeValue;
                    return filterCriteriaDateTime;
                case nameof(DateTimeOffset):
                    switch (filterCriteria)
                    {
                        case "@Today":
                        case "@UtcNow":
                        case "@Now":
                        case "@Yesterday":
                            whereClauseParameterValue = filterCriteria;
                            return true;
                    }

                    bool filterCriteriaDateTimeOffset = string.IsNullOrEmpty(ExcelLocalizedProperties.DatePattern)
                        ? DateTimeOffset.TryParse(filterCriteria, out var filterCriteriaDateTimeOffsetValue)
                        : DateTimeOffset.TryParseExact(filterCriteria, ExcelLocalizedProperties.DatePattern, null, DateTimeStyles.None, out filterCriteriaDateTimeOffsetValue);

                    if (!filterCriteriaDateTimeOffset)
                        filterCriteriaDateTimeOffset = DateTimeOffset.TryParse(filterCriteria, out filterCriteriaDateTimeOffsetValue);

                    whereClauseParameterValue = filterCriteriaDateTimeOffsetValue;
                    return filterCriteriaDateTimeOffset;
                case nameof(String):
                    bool filterCriteriaString = true;

                    switch (filterAction)
                    {
                        case WhereClauseOperator.IsLike:
                        case WhereClauseOperator.IsNotLike:
                            filterCriteriaString = !string.IsNullOrEmpty(filterCriteria);
                            // Wraps the text in % and turns [ and ] into the single-character
                            // wildcard _, e.g. "a[1]" becomes "%a_1_%". Empty text is rejected for
                            // the LIKE operators.
                            whereClauseParameterValue = filterCriteriaString ? $"%{filterCriteria.Replace("[", "_").Replace("]", "_")}%" : null;
                            break;
                        case WhereClauseOperator.StartsWith:
                            filterCriteriaString = !string.IsNullOrEmpty(filterCriteria);
                            // Same escaping with a trailing % only, e.g. "a[1]" becomes "a_1_%".
                            whereClauseParameterValue = filterCriteriaString ? $"{filterCriteria.Replace("[", "_").Replace("]", "_")}%" : null;
                            break;
                        default:
                            // Other operators accept empty text as an empty string, so a column
                            // can be compared with "".
                            whereClauseParameterValue = filterCriteria ?? string.Empty;
                            break;
                    }
                    return filterCriteriaString;
            }

            whereClauseParameterValue = null;
            return false;
        }

        /// <summary>
        /// The checks run in order: zero rows, over the Excel row limit, no columns, over the
        /// configured threshold. Only when none applies and the count is not -1 are the results
        /// kept and the form closed. UpdateRowCount has already shown its own message for a -1.
        /// </summary>
        private void btnLoadData_Click(object sender, EventArgs e)
        {
            int rowCount = UpdateRowCount();

            if (rowCount == 0)
                MessageBox.Show(DialogMessages.PreloadFilterNoResult,
                    "No result",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning
                );
            else if (rowCount > ExcelLimitations.MaximumNumberOfRows)
                MessageBox.Show(DialogMessages.PreloadFilterRowCountExceeded,
                    "Excel limitation",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning
                );
            else if (cbSelectAllColumns.CheckState == CheckState.Unchecked)
                MessageBox.Show(DialogMessages.PreloadFilterNoColumns,
                    "No column selection",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning
                );
            else if (rowCount > ApplicationConfig.PreloadFilterRowCountThreshold)
                MessageBox.Show(DialogMessages.PreloadFilterRowCountThresholdExceeded,
                    "Row count threshold",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning
                );
            else if (rowCount != -1)
            {
                // SequenceEqual compares order, so a drag reorder with every column checked still
                // produces an explicit list in tree order; all columns in their original order
                // leave SelectClause unassigned.
                if (cbSelectAllColumns.CheckState != CheckState.Checked || !DataTypeNamesByColumnName.Keys.SequenceEqual(GetCheckedColumnNames()))
                    SelectClause = string.Join(", ", GetCheckedColumnNames().Select(x => MdmProviderBase.ParseColumn(Connection, x) ?? ""));

                IsOk = true;
                Close();
            }
        }

        /// <summary>
        /// Closes with IsOk false; the filter properties may still hold values from earlier edits.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            IsOk = false;
            Close();
        }

        /// <summary>
        /// A right-click on a data row selects it, stores its index for removal and moves the
        /// current cell to the action column before the menu opens.
        /// </summary>
        private void gridRowFilter_CellMouseUp(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right && e.RowIndex >= 0)
            {
                gridRowFilter.Rows[e.RowIndex].Selected = true;
                RowIndex = e.RowIndex;
                gridRowFilter.CurrentCell = gridRowFilter.Rows[e.RowIndex].Cells[1];
                cmRemoveRow.Show(gridRowFilter, e.Location);
                cmRemoveRow.Show(Cursor.Position);
            }
        }

        private void cmRemoveRow_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // The grid's new-row placeholder cannot be removed, so a right-click on it only
            // refreshes the count.
            if (!gridRowFilter.Rows[RowIndex].IsNewRow)
                gridRowFilter.Rows.RemoveAt(RowIndex);

            if (IsValidFilterGrid())
                UpdateRowCount(false);
            else
                ResetRowCount();
        }

        /// <summary>
        /// A committed change in a combo cell triggers a silent recount when the grid is valid;
        /// text edits blank the count instead. A change to the column or action of an existing row
        /// then swaps the criteria cell between a dropdown of distinct values and a text box.
        /// </summary>
        private void gridRowFilter_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (gridRowFilter.CurrentCell != null)
            {
                if (gridRowFilter.CurrentCell.GetType() == typeof(DataGridViewComboBoxCell) && IsValidFilterGrid())
                    UpdateRowCount(false);
                else
                    ResetRowCount();

                // Columns 0 and 1 are the column and action combos; the last row is the new-row
                // placeholder and is skipped.
                if (e.ColumnIndex <= 1 && e.RowIndex < gridRowFilter.Rows.Count - 1)
                {
                    string columnDisplayName = gridRowFilter.Rows[e.RowIndex].Cells["ColumnName"].Value?.ToString();
                    string filterAction = gridRowFilter.Rows[e.RowIndex].Cells["FilterAction"].Value?.ToString();
                    DataGridViewCell filterCriteriaCell = gridRowFilter.Rows[e.RowIndex].Cells["FilterCriteria"];

                    string columnName = ColumnDisplayNameByColumnName.FirstOrDefault(x => x.Value == columnDisplayName).Key ?? columnDisplayName;
                    string dataType = columnName != null
                        && DataTypeNamesByColumnName.ContainsKey(columnName)
                        ? DataTypeNamesByColumnName[columnName] : string.Empty;

                    // A dropdown is offered only when a column is chosen, the action supports
                    // distinct values and the type is neither DateTime nor DateTimeOffset, both of
                    // which start with "DateTime".
                    if (!string.IsNullOrEmpty(columnDisplayName) && WhereClauseOperator.OperatorNamesWithDistinctValueSupport.Contains(filterAction) && !dataType.StartsWith("DateTime"))
                    {
                        try
                        {
                            // Leaves this row out, so the distinct values are narrowed only by the
                            // other rows' filters.
                            GetWhereClauseInfoFromGrid(out string whereClause, out var whereClauseParameters, out string errorMessage, e.RowIndex);

                            if (!string.IsNullOrEmpty(errorMessage))
                            {
                                MessageBox.Show(errorMessage,
                                    "Invalid Filter",
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Error
                                );

                                return;
                            }

                            WhereClause = whereClause;
                            WhereClauseParameters = whereClauseParameters;

                            IList<string> distinctColumnValues;
                            using (ITableDataProvider tableProvider = ProviderInstanceCreator.CreateTableDataProvider(Connection, Database))
                            {
                                distinctColumnValues = tableProvider.GetDistinctColumnValues(Table, columnName, whereClause, whereClauseParameters)
                                    .ToStringList(columnName);
                            }

                            // The new cell starts with no value, so any earlier criteria text on
                            // this row is dropped.
                            var comboboxCell = new DataGridViewComboBoxCell();
                            comboboxCell.DataSource = distinctColumnValues;

                            gridRowFilter["FilterCriteria", e.RowIndex] = comboboxCell;
                        }
                        catch
                        {
                            MessageBox.Show("Something went wrong getting the dropdown values.",
                                "Error",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error
                            );
                        }

                    }
                    else if (filterCriteriaCell.GetType() == typeof(DataGridViewComboBoxCell))
                    {
                        var textboxCell = new DataGridViewTextBoxCell();
                        // Moving back to a text cell keeps the old value as text, unless the new
                        // action is a null check that takes no value.
                        textboxCell.Value = WhereClauseOperator.NullableOperatorNames.Contains(filterAction)
                            ? null
                            : filterCriteriaCell.Value?.ToString();

                        gridRowFilter["FilterCriteria", e.RowIndex] = textboxCell;
                    }
                    else if (WhereClauseOperator.NullableOperatorNames.Contains(filterAction))
                    {
                        // Clears the text left over from a null-check action.
                        filterCriteriaCell.Value = null;
                    }
                }
            }
        }

        /// <summary>
        /// Commits combo picks at once, so CellValueChanged fires on selection instead of when the
        /// cell loses focus.
        /// </summary>
        private void gridRowFilter_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            if (gridRowFilter.IsCurrentCellDirty)
            {
                gridRowFilter.CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
        }

        /// <summary>
        /// The recount is silent so an invalid grid only blanks the caption.
        /// </summary>
        private void cbAsOf_CheckedChanged(object sender, EventArgs e)
        {
            dtpAsOfDate.Enabled = cbAsOf.Checked;
            dtpAsOfTime.Enabled = cbAsOf.Checked;
            UpdateRowCount(false);
        }

        /// <summary>
        /// When the box turns Unchecked while exactly the locked key and unique columns are
        /// checked, it is forced back to Checked, so the click selects all. Setting CheckState here
        /// raises this handler again once. In the loop, locked nodes refuse changes through
        /// BeforeCheck. UpdateColumnCount may then move the box to Indeterminate, which the nested
        /// call skips.
        /// </summary>
        private void cbSelectAllColumns_CheckedChanged(object sender, EventArgs e)
        {
            if (cbSelectAllColumns.CheckState == CheckState.Unchecked && PrimaryKeys.Union(UniqueIndexColumnNames).OrderBy(x => x).SequenceEqual(GetCheckedColumnNames().OrderBy(x => x)))
                cbSelectAllColumns.CheckState = CheckState.Checked;

            if (cbSelectAllColumns.CheckState != CheckState.Indeterminate)
            {
                IgnoreColumnsAfterCheckEvent = true;

                for (int i = 0; i < tvColumns.Nodes.Count; i++)
                {
                    tvColumns.Nodes[i].Checked = cbSelectAllColumns.Checked;
                    UpdateTreeNodeIcon(tvColumns.Nodes[i]);
                }

                UpdateColumnCount();
                IgnoreColumnsAfterCheckEvent = false;
            }
        }

        /// <summary>
        /// Returns node Names, the raw column names given to Nodes.Add, in current tree order after
        /// any drag reordering.
        /// </summary>
        private List<string> GetCheckedColumnNames()
        {
            List<string> checkedColumnNames = new List<string>();

            for (int i = 0; i < tvColumns.Nodes.Count; i++)
            {
                if (tvColumns.Nodes[i].Checked)
                    checkedColumnNames.Add(tvColumns.Nodes[i].Name);
            }

            return checkedColumnNames;
        }

        /// <summary>
        /// Nodes marked PK or UQ can never change their check state.
        /// </summary>
        private void tvColumns_BeforeCheck(object sender, TreeViewCancelEventArgs e)
        {
            e.Cancel = e.Node.ImageKey == "PK" || e.Node.ImageKey == "UQ";
        }

        private void tvColumns_AfterCheck(object sender, TreeViewEventArgs e)
        {
            if (!IgnoreColumnsAfterCheckEvent)
            {
                UpdateColumnCount();
                UpdateTreeNodeIcon(e.Node);
            }
        }

        /// <summary>
        /// PK and UQ icons are never replaced. Any other node shows Warning and the tooltip when
        /// unchecked and listed as NOT NULL without default; otherwise it shows NoPK with an empty
        /// tooltip.
        /// </summary>
        private void UpdateTreeNodeIcon(TreeNode treeNode)
        {
            if (treeNode.ImageKey == "PK" || treeNode.ImageKey == "UQ")
                return;

            var isWarning = NotNullColumnNamesWithoutDefault.Contains(treeNode.Name);

            treeNode.ImageKey = !treeNode.Checked & isWarning ? "Warning" : "NoPK";
            treeNode.SelectedImageKey = !treeNode.Checked & isWarning ? "Warning" : "NoPK";
            treeNode.ToolTipText = !treeNode.Checked & isWarning ? InsertNotPossibleWarningMessage : string.Empty;
        }

        /// <summary>
        /// Counts checked nodes and sets the tri-state box: all checked gives Checked, none gives
        /// Unchecked, anything else gives Indeterminate. The caption shows the checked count.
        /// </summary>
        private void UpdateColumnCount()
        {
            var checkedColumnCount = 0;

            for (int i = 0; i < tvColumns.Nodes.Count; i++)
            {
                if (tvColumns.Nodes[i].Checked)
                    checkedColumnCount++;
            }

            if (checkedColumnCount == DataTypeNamesByColumnName.Count && cbSelectAllColumns.CheckState != CheckState.Checked)
                cbSelectAllColumns.CheckState = CheckState.Checked;
            else if (checkedColumnCount == 0 && cbSelectAllColumns.CheckState != CheckState.Unchecked)
                cbSelectAllColumns.CheckState = CheckState.Unchecked;
            else if (cbSelectAllColumns.CheckState != CheckState.Indeterminate && checkedColumnCount != 0 && checkedColumnCount != DataTypeNamesByColumnName.Count)
                cbSelectAllColumns.CheckState = CheckState.Indeterminate;

            gbColumns.Text = $"Columns: {checkedColumnCount}";
        }

        private void tvColumns_DragDrop(object sender, DragEventArgs e)
        {
            // Drag event coordinates are screen positions; they are converted before the node
            // lookup.
            Point point = tvColumns.PointToClient(new Point(e.X, e.Y));
            TreeNode destinationNode = tvColumns.GetNodeAt(point);
            TreeNode nodeToMove = (TreeNode)e.Data.GetData(typeof(TreeNode));
            if (!nodeToMove.Equals(destinationNode))
            {
                // The index is taken before removal. With A,B,C,D, dropping A on C (index 2) gives
                // B,C,A,D, after the target, while dropping D on B (index 1) gives A,D,B,C, before
                // it. Dropping on empty space uses Count-1, which is the end once the node is
                // removed.
                int destinationIndex = destinationNode != null ? destinationNode.Index : tvColumns.Nodes.Count - 1;
                nodeToMove.Remove();
                tvColumns.Nodes.Insert(destinationIndex, nodeToMove);
            }
        }

        private void tvColumns_DragEnter(object sender, DragEventArgs e)
        {
            Point point = tvColumns.PointToClient(new Point(e.X, e.Y));

            // A drag that enters over a PK node gets no drop effect; over empty space it may drop
            // at the end.
            if (tvColumns.GetNodeAt(point)?.ImageKey != "PK")
                e.Effect = e.AllowedEffect;
        }

        private void tvColumns_DragOver(object sender, DragEventArgs e)
        {
            Point point = tvColumns.PointToClient(new Point(e.X, e.Y));
            // Highlights the node under the cursor as drop-target feedback.
            tvColumns.SelectedNode = tvColumns.GetNodeAt(point);
        }

        private void tvColumns_ItemDrag(object sender, ItemDragEventArgs e)
        {
            // Only left-button drags start a move; the dragged TreeNode is what tvColumns_DragDrop
            // reads back by type.
            if (e.Button == MouseButtons.Left)
                DoDragDrop(e.Item, DragDropEffects.Move);
        }
    }
}
