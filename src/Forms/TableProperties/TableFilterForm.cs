/*
 * A dialog for viewing and editing the filter expressions stored for each column of one table. The
 * constructor splits each column's stored filter into expressions and parses each one back into a
 * grid row of column, action and criteria. While the user edits, grid handlers switch the criteria
 * cell between a text box and a combo box of allowed values. Save runs IsValidFilterGrid to
 * rebuild one expression string per column, then compares it with the loaded filters to clear, add
 * or rewrite each column's extended property. IsChangingCriteriaComboBoxToTextBox stops the
 * validating handler from acting while it swaps a cell.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using SyreRo.Controller;
using SyreRo.DataAccess;
using SyreRo.Model;

namespace SyreRo.Forms.TableProperties {

    public class TableFilterForm : Form {

        /// <summary>
        /// Builds the controls only. The schema-based properties stay unset, so the grid is filled
        /// only by the constructor below.
        /// </summary>
        public TableFilterForm() {
            InitializeComponent();
        }

        public TableFilterForm(MdmConnection connection, string database, string table, SchemaInformation schemaInfo) : this() {
            Connection = connection;
            Database = database;
            Table = table;
            SchemaInfo = schemaInfo;
            // The first list entry is empty so a row can start with no column chosen. A header
            // that has a display name is listed by that name, and by its raw name otherwise. Later
            // handlers look the display name back up to get the raw name.
            ColumnName.DataSource = SchemaInfo.Headers.Select(x => SchemaInfo.ColumnDisplayNames.ContainsKey(x) ? SchemaInfo.ColumnDisplayNames[x] : x).Prepend(string.Empty).ToList();
            FilterAction.DataSource = FilterOperator.OperatorNames;
            ColumnDisplayNameByColumnName = SchemaInfo.ColumnDisplayNames;
            // Pairs each header with the type name at the same position in DataTypesName.
            // ToDictionary throws if two headers share a name.
            DataTypeNamesByColumnName = SchemaInfo.Headers.ToDictionary(x => x, x => SchemaInfo.DataTypesName[SchemaInfo.Headers.IndexOf(x)]);
            // Without this permission the grid and Save are disabled, so loaded filters can be
            // seen but not changed.
            var canCrudExtendedProperty = SchemaInfo.HasTablePermission(Permissions.Internal.CanCrudExtendedProperties);
            gridViewFilters.Enabled = canCrudExtendedProperty;
            btnSave.Enabled = canCrudExtendedProperty;
            List<string> errors = new List<string>();
            foreach (var columnName in SchemaInfo.ColumnFilters.Keys) {
                // One column's stored filter may hold several expressions joined by ListSeparator.
                // Each one becomes its own grid row.
                foreach (var filterValue in SchemaInfo.ColumnFilters[columnName].Split(InternalExtendedProperties.Filter.ListSeparator)) {
                    string columnDisplayName = ColumnDisplayNameByColumnName.ContainsKey(columnName) ? ColumnDisplayNameByColumnName[columnName] : columnName;
                    if (GetFilterActionCriteria(filterValue, out string filterAction, out string filterCriteria))
                        gridViewFilters.Rows.Add(columnDisplayName, filterAction, filterCriteria);
                    else
                        errors.Add($"Filter ({filterValue}) for column {columnDisplayName} could not initialized.");
                }
            }
            // Rows that could not be parsed are reported together in one warning after the whole
            // grid is loaded.
            if (errors.Any()) MessageBox.Show(string.Join(Environment.NewLine, errors), "Unable to load", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            // The flag is cleared only after loading, so the validating handler skips any cells
            // added while the grid is filled.
            IsChangingCriteriaComboBoxToTextBox = false;
        }

        public MdmConnection Connection { get; set; }
        public string Database { get; set; }
        public string Table { get; set; }
        public SchemaInformation SchemaInfo { get; set; }
        public Dictionary<string, string> ColumnDisplayNameByColumnName { get; set; }
        public Dictionary<string, string> DataTypeNamesByColumnName { get; set; }
        /// <summary>
        /// The row last right-clicked. CellMouseUp sets it and the context menu's click handler
        /// reads it.
        /// </summary>
        public int RowIndex { get; set; }

        /// <summary>
        /// Set only while CellValidating replaces a combo cell with a text cell, so that handler
        /// ignores validation raised by the swap itself.
        /// </summary>
        private bool IsChangingCriteriaComboBoxToTextBox { get; set; }

        #region Events

        /// <summary>
        /// Validates every row first. If any row is invalid, nothing is written and the dialog
        /// stays open.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e) {
            if (! IsValidFilterGrid(out string errorMessage, out var filterInfo)) {
                MessageBox.Show(errorMessage, "Invalid Filter", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            IExtendedPropertyProvider epProvider = null;
            try {
                epProvider = ProviderInstanceCreator.CreateExtendedPropertyProvider(Connection, Database);
                // Columns that had a stored filter but no longer have a valid row get their
                // property written with an empty value.
                var deletedColumnFilters = SchemaInfo.ColumnFilters.Keys.Except(filterInfo.Keys);
                foreach (var columnName in deletedColumnFilters) {
                    epProvider.CrudExtendedProperty(
                        SchemaInfo.SchemaName, SchemaInfo.TableName, SchemaInfo.ObjectType, columnName,
                        InternalExtendedProperties.Filter.Name, string.Empty, true);
                }
                // A column with no stored filter is written with a final argument of false; a
                // changed one is written with true.
                foreach (var columnName in filterInfo.Keys) {
                    if (! SchemaInfo.ColumnFilters.ContainsKey(columnName)) {
                        epProvider.CrudExtendedProperty(
                            SchemaInfo.SchemaName, SchemaInfo.TableName, SchemaInfo.ObjectType, columnName,
                            InternalExtendedProperties.Filter.Name, filterInfo[columnName], false);
                    }
                    else if (filterInfo[columnName] != SchemaInfo.ColumnFilters[columnName]) {
                        epProvider.CrudExtendedProperty(
                            SchemaInfo.SchemaName, SchemaInfo.TableName, SchemaInfo.ObjectType, columnName,
                            InternalExtendedProperties.Filter.Name, filterInfo[columnName], true);
                    }
                }
            }
            catch (Exception) {
                MessageBox.Show("Something went wrong while saving the filter changes.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // The dialog stays open with the edits, so the caller does not reload as if they were saved.
                return;
            }
            finally {
                // The provider is disposed whether the writes succeed or fail.
                epProvider?.Dispose();
            }
            // Setting DialogResult closes the modal dialog. It is reached only after every write
            // has succeeded.
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Turns each completed row into operator text plus value and groups the results by raw
        /// column name into filterInfo. All row errors are collected rather than stopping at the
        /// first. ignoreRowIndex leaves one row out, so the row being edited can be skipped while
        /// the others are checked.
        /// </summary>
        private bool IsValidFilterGrid(out string errorMessage, out IDictionary<string, string> filterInfo, int? ignoreRowIndex = null) {
            filterInfo = new Dictionary<string, string>();
            List<string> errors = new List<string>();
            for (int rowIndex = 0; rowIndex < gridViewFilters.Rows.Count; rowIndex++) {
                if (ignoreRowIndex != null && ignoreRowIndex == rowIndex) continue;
                string columnDisplayName = gridViewFilters.Rows[rowIndex].Cells["ColumnName"].Value?.ToString(); // can be null if new row
                string filterAction = gridViewFilters.Rows[rowIndex].Cells["FilterAction"].Value?.ToString();
                string filterCriteria = gridViewFilters.Rows[rowIndex].Cells["FilterCriteria"].Value?.ToString();
                if (string.IsNullOrEmpty(columnDisplayName)) continue; // new row
                // Reverse lookup from display name to raw name, taking the first match. A column
                // with no display name was listed under its raw name, so the text is used as is.
                string columnName = ColumnDisplayNameByColumnName.FirstOrDefault(x => x.Value == columnDisplayName).Key ?? columnDisplayName;
                if (IsValidFilterCriteria(columnName, filterAction, filterCriteria, out object filterValue)) {
                    // Runs after type parsing. For the String type with an equality action, an
                    // empty criteria passes IsValidFilterCriteria as an empty string and is
                    // rejected here instead.
                    if (! FilterOperator.NullableOperatorNames.Contains(filterAction)) {
                        if (string.IsNullOrEmpty(filterCriteria)) {
                            errors.Add($"Missing filter action for column {columnDisplayName}.");
                            continue;
                        }
                        // Quotes are refused for every action that takes a criteria, whatever the
                        // column type.
                        if (filterCriteria.Contains("'")) {
                            errors.Add($"Filter ({filterCriteria}) should not contain a quote (') for column {columnDisplayName}.");
                            continue;
                        }
                    }
                    // A null filterValue interpolates as empty, so IsNull or IsNotNull stores just
                    // the operator text. GetFilterActionCriteria matches that exact text when the
                    // filter is loaded again. For BeginsWith with "ab", filterValue is already
                    // "ab%", so the stored text ends with "%".
                    var filterExpression = $"{FilterOperator.GetOperator(filterAction)}{filterValue}";
                    // Several rows for one column are joined with ListSeparator, in grid order.
                    if (! filterInfo.ContainsKey(columnName))
                        filterInfo.Add(columnName, filterExpression);
                    else
                        filterInfo[columnName] = $"{filterInfo[columnName]}{InternalExtendedProperties.Filter.ListSeparator}{filterExpression}";
                }
                else {
                    errors.Add(filterAction == null ? $"Missing filter action for column {columnDisplayName}." : $"Invalid filter ({filterCriteria}) for column {columnDisplayName}.");
                }
            }
            errorMessage = errors.Count > 0 ? string.Join(Environment.NewLine, errors) : string.Empty;
            return errors.Count == 0;
        }

        /// <summary>
        /// Checks the criteria against the column's .NET type name and returns the value to write.
        /// IsNull and IsNotNull need no criteria. A missing action, or a type not listed here, is
        /// invalid. For number types, TryParse uses the current culture.
        /// </summary>
        private bool IsValidFilterCriteria(string columnName, string filterAction, string filterCriteria, out object filterValue) {
            switch (filterAction) {
                case FilterOperator.IsNull:
                case FilterOperator.IsNotNull:
                    filterValue = null;
                    return true;
                case null:
                    filterValue = null;
                    return false;
            }
            // A column missing from the type map gets the empty type and falls to the default
            // case, so it is invalid.
            string dataType = DataTypeNamesByColumnName.ContainsKey(columnName) ? DataTypeNamesByColumnName[columnName] : string.Empty;
            bool isValid;
            switch (dataType) {
                case "Boolean":
                    bool isBoolValue = bool.TryParse(filterCriteria, out bool boolValue);
                    // Also accepts 0 and 1 as bit values. "True" gives the bool True, which is
                    // written as "True". "1" gives the int 1, and "2" fails both checks.
                    bool isBitValue = int.TryParse(filterCriteria, out int intValue) && (intValue == 0 || intValue == 1);
                    isValid = isBoolValue || isBitValue;
                    filterValue = isBoolValue ? (object) boolValue : isBitValue ? (object) intValue : null;
                    return isValid;
                case "Byte":
                    isValid = byte.TryParse(filterCriteria, out byte byteValue);
                    // On a failed parse, TryParse leaves the numeric default here, but the false
                    // result makes the caller discard it.
                    filterValue = byteValue;
                    return isValid;
                case "DateTime":
                case "DateTimeOffset":
                    // Dates are not parsed. Only exact entries of DateFilterCriteriaList are
                    // accepted and passed through as text.
                    isValid = FilterOperator.DateFilterCriteriaList.Contains(filterCriteria);
                    filterValue = filterCriteria;
                    return isValid;
                case "Decimal":
                    isValid = decimal.TryParse(filterCriteria, out decimal decimalValue);
                    filterValue = decimalValue;
                    return isValid;
                case "Int32":
                    isValid = int.TryParse(filterCriteria, out int int32Value);
                    filterValue = int32Value;
                    return isValid;
                case "Int64":
                    isValid = long.TryParse(filterCriteria, out long int64Value);
                    filterValue = int64Value;
                    return isValid;
                case "Single":
                    isValid = float.TryParse(filterCriteria, out float singleValue);
                    filterValue = singleValue;
                    return isValid;
                case "Double":
                    isValid = double.TryParse(filterCriteria, out double doubleValue);
                    filterValue = doubleValue;
                    return isValid;
                case "String":
                    isValid = true;
                    // The pattern actions add % wildcards: Contains with "ab" gives "%ab%",
                    // EndsWith gives "%ab". Each of them needs non-empty text. Any other action
                    // keeps the text as it is, with null becoming empty.
                    switch (filterAction) {
                        case FilterOperator.BeginsWith:
                            isValid = ! string.IsNullOrEmpty(filterCriteria);
                            filterValue = isValid ? $"{filterCriteria}%" : null;
                            break;
                        case FilterOperator.EndsWith:
                            isValid = ! string.IsNullOrEmpty(filterCriteria);
                            filterValue = isValid ? $"%{filterCriteria}" : null;
                            break;
                        case FilterOperator.Contains:
                            isValid = ! string.IsNullOrEmpty(filterCriteria);
                            filterValue = isValid ? $"%{filterCriteria}%" : null;
                            break;
                        default:
                            filterValue = filterCriteria ?? string.Empty;
                            break;
                    }
                    break;
                default:
                    filterValue = null;
                    return false;
            }
            return isValid;
        }

        /// <summary>
        /// A right-click on a data row selects it, records it for the menu and moves the current
        /// cell to the action column before the menu opens. The second Show places the menu at the
        /// screen position of the cursor.
        /// </summary>
        private void gridViewFilters_CellMouseUp(object sender, DataGridViewCellMouseEventArgs e) {
            if (e.Button == MouseButtons.Right && e.RowIndex >= 0) {
                gridViewFilters.Rows[e.RowIndex].Selected = true;
                RowIndex = e.RowIndex;
                gridViewFilters.CurrentCell = gridViewFilters.Rows[e.RowIndex].Cells[1];
                cmRemoveRow.Show(gridViewFilters, e.Location);
                cmRemoveRow.Show(Cursor.Position);
            }
        }

        private void cmRemoveRow_ItemClicked(object sender, ToolStripItemClickedEventArgs e) {
            // The placeholder new row at the bottom is never removed, since it holds no committed
            // filter. The menu has one item, so any item click removes the row.
            if (! gridViewFilters.Rows[RowIndex].IsNewRow) gridViewFilters.Rows.RemoveAt(RowIndex);
        }

        /// <summary>
        /// Reacts to changes in the column or action cell and decides what kind of criteria cell
        /// the row needs. Changes in the last row, the uncommitted new row, are ignored.
        /// </summary>
        private void gridViewFilters_CellValueChanged(object sender, DataGridViewCellEventArgs e) {
            if (gridViewFilters.CurrentCell != null) { // null values in CurrentCell after filterAction is changed to is blank or not blank in cell editor
                if (e.RowIndex < gridViewFilters.Rows.Count - 1) { // last row is not complete
                    // Index 2 is the criteria column. Its edits do not change the cell type.
                    if (e.ColumnIndex > 1) return; // filter criteria changed, no update required by this method
                    string columnDisplayName = gridViewFilters.Rows[e.RowIndex].Cells["ColumnName"].Value?.ToString();
                    string filterAction = gridViewFilters.Rows[e.RowIndex].Cells["FilterAction"].Value?.ToString();
                    var filterCriteriaCell = gridViewFilters.Rows[e.RowIndex].Cells["FilterCriteria"];
                    string columnName = ColumnDisplayNameByColumnName.FirstOrDefault(x => x.Value == columnDisplayName).Key ?? columnDisplayName;
                    string dataType = columnName != null && DataTypeNamesByColumnName.ContainsKey(columnName) ? DataTypeNamesByColumnName[columnName] : string.Empty;

                    if (! string.IsNullOrEmpty(columnDisplayName) && FilterOperator.OperatorNamesWithDistinctValueSupport.Contains(filterAction)) { // should show a combo box of distinct values to pick from
                        // The other rows are validated first, leaving out this row because its
                        // criteria is not chosen yet. If any of them is invalid, the cell is not
                        // changed.
                        if (! IsValidFilterGrid(out string errorMessage, out _, e.RowIndex)) {
                            MessageBox.Show(errorMessage, "Invalid Filter", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }
                        if (! dataType.StartsWith("DateTime")) {
                            try {
                                // Loads the column's distinct values from the table into a combo
                                // cell. If this fails, a message is shown and the existing
                                // criteria cell stays.
                                ITableDataProvider tableDataProvider = ProviderInstanceCreator.CreateTableDataProvider(Connection, Database, false);
                                var dataSource = tableDataProvider.GetDistinctColumnValues(Table, columnName).ToStringList(columnName, false);
                                DataGridViewComboBoxCell cell = new DataGridViewComboBoxCell {
                                    DataSource = dataSource
                                };
                                gridViewFilters["FilterCriteria", e.RowIndex] = cell;
                            }
                            catch {
                                MessageBox.Show("Something went wrong getting the dropdown values.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                        }
                        else {
                            // DateTime and DateTimeOffset columns get the fixed keyword list, with
                            // an empty first entry, rather than values from the table.
                            var dataSource = FilterOperator.DateFilterCriteriaList.Prepend(string.Empty).ToList();
                            DataGridViewComboBoxCell cell = new DataGridViewComboBoxCell {
                                DataSource = dataSource
                            };
                            gridViewFilters["FilterCriteria", e.RowIndex] = cell;
                        }
                    }
                    else if (filterCriteriaCell.GetType() == typeof(DataGridViewComboBoxCell)) {
                        // Switching back to a text cell keeps the chosen value, except for IsNull
                        // and IsNotNull, which take no criteria.
                        DataGridViewTextBoxCell cell = new DataGridViewTextBoxCell() {
                            Value = FilterOperator.NullableOperatorNames.Contains(filterAction) ? null : filterCriteriaCell.Value?.ToString()
                        };
                        gridViewFilters["FilterCriteria", e.RowIndex] = cell;
                    }
                    else if (FilterOperator.NullableOperatorNames.Contains(filterAction))
                        filterCriteriaCell.Value = null;
                }
            }
        }

        private void gridViewFilters_CurrentCellDirtyStateChanged(object sender, EventArgs e) {
            if (gridViewFilters.IsCurrentCellDirty) {
                // Committing on every dirty change makes a combo pick raise CellValueChanged at
                // once, rather than only when the cell loses focus.
                gridViewFilters.CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
        }

        private void gridViewFilters_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e) {
            // ColumnCount - 1 is the criteria column, the last column added in
            // InitializeComponent.
            if (gridViewFilters.CurrentCellAddress.X == gridViewFilters.ColumnCount - 1) {
                // A DropDown style lets the user type a value that is not in the list. Date
                // columns keep list-only picking, so only the listed keywords can be entered.
                if (e.Control is ComboBox comboBox && comboBox.DropDownStyle != ComboBoxStyle.DropDown && ! IsColumnDateTimeDataType(gridViewFilters.CurrentCellAddress.Y)) {
                    // update style to AutoComplete mode
                    comboBox.DropDownStyle = ComboBoxStyle.DropDown;
                }
            }
        }

        /// <summary>
        /// When the user has typed text into a criteria combo cell that differs from its value, the
        /// cell is replaced by a text cell holding the typed text. This way a value outside the
        /// combo's list is kept.
        /// </summary>
        private void gridViewFilters_CellValidating(object sender, DataGridViewCellValidatingEventArgs e) {
            if (IsChangingCriteriaComboBoxToTextBox) return;
            if (gridViewFilters.CurrentCellAddress.X == gridViewFilters.ColumnCount - 1 && gridViewFilters[e.ColumnIndex, e.RowIndex] is DataGridViewComboBoxCell) {
                string newValue = gridViewFilters[e.ColumnIndex, e.RowIndex].EditedFormattedValue?.ToString();
                string currentValue = gridViewFilters[e.ColumnIndex, e.RowIndex].Value?.ToString();
                if (newValue != currentValue) {
                    IsChangingCriteriaComboBoxToTextBox = true;
                    DataGridViewTextBoxCell cell = new DataGridViewTextBoxCell {
                        Value = gridViewFilters[e.ColumnIndex, e.RowIndex].EditedFormattedValue
                    };
                    gridViewFilters[e.ColumnIndex, e.RowIndex] = cell;
                    IsChangingCriteriaComboBoxToTextBox = false;
                }
            }
        }

        private bool IsColumnDateTimeDataType(int rowIndex) {
            string columnDisplayName = gridViewFilters.Rows[rowIndex].Cells["ColumnName"].Value?.ToString();
            if (string.IsNullOrEmpty(columnDisplayName)) return false;
            // Same reverse lookup as elsewhere. Both DateTime and DateTimeOffset type names start
            // with "DateTime".
            string columnName = ColumnDisplayNameByColumnName.FirstOrDefault(x => x.Value == columnDisplayName).Key ?? columnDisplayName;
            string dataType = DataTypeNamesByColumnName.ContainsKey(columnName) ? DataTypeNamesByColumnName[columnName] : string.Empty;
            return dataType.StartsWith("DateTime");
        }

        /// <summary>
        /// Reads a stored expression back into an action and criteria. The null operators are
        /// matched by exact equality with GetOperator's text. The order of checks matters:
        /// "&lt;&gt;" is tested before "&lt;", "&gt;=" before "&gt;", and "%…%" before a single
        /// "%". For example, "&gt;=5" gives IsGreaterThanOrEqualTo with "5", and "%ab%" gives
        /// Contains with "ab".
        /// </summary>
        private bool GetFilterActionCriteria(string filterValue, out string filterAction, out string filterCriteria) {
            filterAction = filterValue == FilterOperator.GetOperator(FilterOperator.IsNull) ? FilterOperator.IsNull : filterValue == FilterOperator.GetOperator(FilterOperator.IsNotNull) ? FilterOperator.IsNotNull
                : filterValue.StartsWith("<>") ? FilterOperator.IsNotEqualTo : filterValue.StartsWith("%") && filterValue.EndsWith("%") ? FilterOperator.Contains
                : filterValue.StartsWith("%") ? FilterOperator.EndsWith : filterValue.EndsWith("%") ? FilterOperator.BeginsWith : filterValue.StartsWith(">=") ? FilterOperator.IsGreaterThanOrEqualTo
                : filterValue.StartsWith("<=") ? FilterOperator.IsLessThanOrEqualTo : filterValue.StartsWith(">") ? FilterOperator.IsGreaterThan : filterValue.StartsWith("<") ? FilterOperator.IsLessThan
                : FilterOperator.IsEqualTo;
            // Every occurrence of the operator and wildcard substrings is removed, not only the
            // leading one. For null actions the criteria is empty.
            filterCriteria = ! FilterOperator.NullableOperatorNames.Contains(filterAction) ? filterValue.Replace("<>", string.Empty).Replace("%", string.Empty)
                .Replace(">=", string.Empty).Replace("<=", string.Empty).Replace(">", string.Empty).Replace("<", string.Empty) : string.Empty;
            return true;
        }

        #endregion

        #region GUI
        /// <summary>
        /// Disposes the designer-created components before the base form is disposed.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer container. It owns the context menu so the menu is disposed with the form.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.GroupBox gbFilters;
        private System.Windows.Forms.DataGridView gridViewFilters;
        private System.Windows.Forms.ContextMenuStrip cmRemoveRow;
        private System.Windows.Forms.ToolStripMenuItem miRemoveRow;
        /// <summary>
        /// Column names must match the strings used in the Cells["…"] lookups above. The columns
        /// are added in the order ColumnName, FilterAction, FilterCriteria, which index 1 and
        /// ColumnCount - 1 rely on.
        /// </summary>
        private System.Windows.Forms.DataGridViewComboBoxColumn ColumnName;
        private System.Windows.Forms.DataGridViewComboBoxColumn FilterAction;
        private System.Windows.Forms.DataGridViewTextBoxColumn FilterCriteria;

        /// <summary>
        /// Designer layout. Cancel closes the dialog through its DialogResult without saving.
        /// EditOnEnter opens a cell's editor as soon as the cell is entered, so the combo and text
        /// cells are edited directly.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TableFilterForm));
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
            this.gbFilters = new System.Windows.Forms.GroupBox();
            this.gridViewFilters = new System.Windows.Forms.DataGridView();
            this.ColumnName = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.FilterAction = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.FilterCriteria = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.cmRemoveRow = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miRemoveRow = new System.Windows.Forms.ToolStripMenuItem();
            this.gbFilters.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewFilters)).BeginInit();
            this.cmRemoveRow.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(362, 334);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(108, 32);
            this.btnCancel.TabIndex = 17;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnSave
            // 
            this.btnSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSave.Location = new System.Drawing.Point(248, 334);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(108, 32);
            this.btnSave.TabIndex = 16;
            this.btnSave.Text = "Save";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // gbFilters
            // 
            this.gbFilters.Controls.Add(this.gridViewFilters);
            this.gbFilters.Location = new System.Drawing.Point(12, 12);
            this.gbFilters.Name = "gbFilters";
            this.gbFilters.Size = new System.Drawing.Size(695, 316);
            this.gbFilters.TabIndex = 18;
            this.gbFilters.TabStop = false;
            this.gbFilters.Text = "Filters";
            // 
            // gridViewFilters
            // 
            this.gridViewFilters.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gridViewFilters.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ColumnName,
            this.FilterAction,
            this.FilterCriteria});
            this.gridViewFilters.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridViewFilters.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
            this.gridViewFilters.Location = new System.Drawing.Point(3, 18);
            this.gridViewFilters.Name = "gridViewFilters";
            this.gridViewFilters.RowHeadersWidth = 51;
            this.gridViewFilters.RowTemplate.Height = 24;
            this.gridViewFilters.Size = new System.Drawing.Size(689, 295);
            this.gridViewFilters.TabIndex = 0;
            this.gridViewFilters.CellMouseUp += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.gridViewFilters_CellMouseUp);
            this.gridViewFilters.CellValidating += new System.Windows.Forms.DataGridViewCellValidatingEventHandler(this.gridViewFilters_CellValidating);
            this.gridViewFilters.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.gridViewFilters_CellValueChanged);
            this.gridViewFilters.CurrentCellDirtyStateChanged += new System.EventHandler(this.gridViewFilters_CurrentCellDirtyStateChanged);
            this.gridViewFilters.EditingControlShowing += new System.Windows.Forms.DataGridViewEditingControlShowingEventHandler(this.gridViewFilters_EditingControlShowing);
            // 
            // ColumnName
            // 
            this.ColumnName.HeaderText = "Column Name";
            this.ColumnName.MinimumWidth = 6;
            this.ColumnName.Name = "ColumnName";
            this.ColumnName.Width = 200;
            // 
            // FilterAction
            // 
            this.FilterAction.HeaderText = "Filter Action";
            this.FilterAction.MinimumWidth = 6;
            this.FilterAction.Name = "FilterAction";
            this.FilterAction.Width = 150;
            // 
            // FilterCriteria
            // 
            this.FilterCriteria.HeaderText = "Filter Criteria";
            this.FilterCriteria.MinimumWidth = 6;
            this.FilterCriteria.Name = "FilterCriteria";
            this.FilterCriteria.Width = 250;
            // 
            // cmRemoveRow
            // 
            this.cmRemoveRow.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.cmRemoveRow.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miRemoveRow});
            this.cmRemoveRow.Name = "cmRemoveRow";
            this.cmRemoveRow.Size = new System.Drawing.Size(166, 28);
            this.cmRemoveRow.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.cmRemoveRow_ItemClicked);
            // 
            // miRemoveRow
            // 
            this.miRemoveRow.Name = "miRemoveRow";
            this.miRemoveRow.Size = new System.Drawing.Size(165, 24);
            this.miRemoveRow.Text = "Remove Row";
            // 
            // TableFilterForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(719, 378);
            this.Controls.Add(this.gbFilters);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnSave);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(737, 425);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(737, 425);
            this.Name = "TableFilterForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Table Filters";
            this.gbFilters.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridViewFilters)).EndInit();
            this.cmRemoveRow.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion

    }

}
