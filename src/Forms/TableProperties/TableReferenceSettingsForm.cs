/*
 * Lists each foreign key column of the selected table in a grid, lets the user choose an extra
 * display column from the referenced table, and stores those choices as extended properties. The
 * constructor builds one row per foreign key column, using a table data provider for the
 * referenced table's column names and for the Example dropdown values. Picking a display column is
 * committed at once, which reloads that row's Example list and copies the choice to other rows
 * with the same target. Save first validates the grid into a map keyed by target schema, table and
 * column, then compares it with the loaded metadata and removes, updates or adds properties,
 * setting DialogResult to OK only when every write succeeds.
 */
using SyreRo.Controller;
using SyreRo.DataAccess;
using SyreRo.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace SyreRo.Forms.TableProperties
{
    public partial class TableReferenceSettingsForm : Form
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public TableReferenceSettingsForm()
        {
            // Only builds the controls; the other constructor chains here before it fills the
            // grid.
            InitializeComponent();
        }

        /// <summary>
        /// Constructor used when creating a new instance of the form. Fetches the
        /// Table Reference Settings and takes care of setting the form up.
        /// </summary>
        /// <param name="connection">The connection to use</param>
        /// <param name="database">The selected database</param>
        /// <param name="table">The selected table name</param>
        /// <param name="schemaInfo">The schema information of the selected table</param>
        public TableReferenceSettingsForm(MdmConnection connection, string database, string table, SchemaInformation schemaInfo)
            : this()
        {
            Connection = connection;
            Database = database;
            Table = table;
            SchemaInfo = schemaInfo;
            ColumnDisplayNameByColumnName = SchemaInfo.ColumnDisplayNames;
            // Headers and DataTypesName are read as parallel lists, so a header's type is the
            // entry at the same index; a repeated header would make ToDictionary throw.
            DataTypeNamesByColumnName = SchemaInfo.Headers.ToDictionary(x => x, x => SchemaInfo.DataTypesName[SchemaInfo.Headers.IndexOf(x)]);

            // Check permissions
            bool canCrudExtendedProperties = SchemaInfo.HasTablePermission(Permissions.Internal.CanCrudExtendedProperties);
            // Without permission the grid is still filled below, only disabled, so the settings
            // remain visible but cannot be edited or saved.
            gridViewReferenceDisplaySettings.Enabled = canCrudExtendedProperties;
            btnSave.Enabled = canCrudExtendedProperties;

            ITableDataProvider tableDataProvider = null;
            try
            {
                // This provider serves only the column-name lookups in the loop;
                // FillExampleComboBox opens and disposes its own.
                tableDataProvider = ProviderInstanceCreator.CreateTableDataProvider(connection, database, false);
                // Grid row index kept apart from the header loop because non-foreign-key columns
                // are skipped; with headers Id, Name, CustomerId, CustomerId lands in row 0.
                int row = 0;
                foreach (string columnName in SchemaInfo.Headers)
                {
                    // Filter the foreign key columns
                    if (!SchemaInfo.IsForeignKeyColumn(columnName))
                        continue;

                    // Get the column display name
                    string columnDisplayName = ColumnDisplayNameByColumnName.ContainsKey(columnName) ? ColumnDisplayNameByColumnName[columnName] : columnName;
                    // Dit contains the column value and the display value selected.
                    ForeignKeyInformation foreignKeyInformation = SchemaInfo.ForeignKeyMetaData[columnName];
                    // The combined schema and table name is split back with SplitTable on save, so
                    // these two helpers must stay inverse to each other.
                    string referenceTable = MdmProviderBase.ParseSchemaTableName(foreignKeyInformation.TargetSchema, foreignKeyInformation.TargetTable);
                    // The empty first entry lets the user choose no display column; such rows are
                    // skipped on save, which removes any stored property for that target.
                    List<string> additionalDisplayColumnNameForeignKeyList = tableDataProvider.GetColumnNames(referenceTable).Prepend(string.Empty).ToList();
                    // The target column itself is not offered as its own display column.
                    additionalDisplayColumnNameForeignKeyList.Remove(foreignKeyInformation.TargetColumn); // Remove the current reference column

                    // AllowUserToAddRows is off, so there is no placeholder row and the new row's
                    // index equals row.
                    gridViewReferenceDisplaySettings.Rows.Add();

                    // Add additional column to grid
                    gridViewReferenceDisplaySettings["ColumnName", row].Value = columnDisplayName;
                    gridViewReferenceDisplaySettings["ReferenceTableName", row].Value = referenceTable;
                    gridViewReferenceDisplaySettings["ReferenceColumnName", row].Value = foreignKeyInformation.TargetColumn;

                    // Add the combobox for display settings options and set this sql column as the current value
                    DataGridViewComboBoxCell additionalDisplayColumnNameCell = new DataGridViewComboBoxCell();
                    additionalDisplayColumnNameCell.DataSource = additionalDisplayColumnNameForeignKeyList;
                    // A missing display column becomes the empty string so the value matches the
                    // empty entry prepended to the list.
                    additionalDisplayColumnNameCell.Value = foreignKeyInformation.TargetDisplayColumn ?? string.Empty;
                    // Each row gets its own combo cell because each referenced table has a
                    // different column list.
                    gridViewReferenceDisplaySettings["AdditionalDisplayColumnName", row] = additionalDisplayColumnNameCell;

                    //Add the combobox with table reference list (dropdown options)
                    if (foreignKeyInformation.DisplayMapping != null)
                    {
                        // When a display mapping is already loaded, its keys fill the Example list
                        // without querying the database.
                        DataGridViewComboBoxCell foreignKeyColumnNameCell = new DataGridViewComboBoxCell();
                        foreignKeyColumnNameCell.DataSource = foreignKeyInformation.DisplayMapping.Keys.Prepend(string.Empty).ToList();
                        gridViewReferenceDisplaySettings["Example", row] = foreignKeyColumnNameCell;
                    }
                    else
                    {
                        // Fill the dropdown list with distinct values
                        FillExampleComboBox(row, referenceTable, foreignKeyInformation.TargetColumn, null);
                    }

                    row++;
                }
            }
            catch (Exception)
            {
                // Rows filled before the failure stay visible, but Save is disabled so a partial
                // grid cannot be written.
                MessageBox.Show("Something went wrong while loading table reference list settings.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                btnSave.Enabled = false;
            }
            finally
            {
                tableDataProvider?.Dispose();
            }
        }

        /// <summary>
        /// Gets or sets the connection
        /// </summary>
        public MdmConnection Connection { get; set; }

        /// <summary>
        /// Gets or sets the current database name
        /// </summary>
        public string Database { get; set; }

        /// <summary>
        /// Gets or sets the current table name
        /// </summary>
        public string Table { get; set; }

        /// <summary>
        /// Gets or sets display name of the table
        /// </summary>
        public string TableDisplayName { get; set; }

        /// <summary>
        /// Gets or sets the schema information
        /// </summary>
        public SchemaInformation SchemaInfo { get; set; }

        /// <summary>
        /// Gets or sets the visible columns and their display names
        /// </summary>
        public Dictionary<string, string> ColumnDisplayNameByColumnName { get; set; }

        /// <summary>
        /// Gets or sets the column names as key and the data type name as value.
        /// </summary>
        public Dictionary<string, string> DataTypeNamesByColumnName { get; set; }

        /// <summary>
        /// Table Reference Settings save save button click handler.
        /// Checks the state and saves the data to the metadata schema (extendedproperties).
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            // Validation also builds the desired state: one display column per target schema,
            // table and column.
            if (!IsValidTableReferenceGrid(out string errorMessage, out var fkDisplayInfo))
            {
                MessageBox.Show(errorMessage, "Invalid Table Reference List Settings", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                IExtendedPropertyProvider extendedPropertiesProvider = null;
                try
                {
                    // Current state from the loaded metadata, keeping only targets that have a
                    // display column; Distinct collapses several foreign key columns pointing at
                    // the same target with the same display column. The anonymous key has the same
                    // property names, order and types as the one built in
                    // IsValidTableReferenceGrid, so keys from both maps compare equal by value.
                    var currentFkDisplayInfo = SchemaInfo.ForeignKeyMetaData.Values
                        .Where(x => !string.IsNullOrEmpty(x.TargetDisplayColumn))
                        .Select(x => new
                        {
                            x.TargetSchema,
                            x.TargetTable,
                            x.TargetColumn,
                            x.TargetDisplayColumn
                        })
                        .Distinct()
                        .ToDictionary(
                            x => new
                            {
                                x.TargetSchema,
                                x.TargetTable,
                                x.TargetColumn
                            },
                            x => x.TargetDisplayColumn);

                    extendedPropertiesProvider = ProviderInstanceCreator.CreateExtendedPropertyProvider(Connection, Database);

                    // Removed FKs
                    foreach (var removedItem in currentFkDisplayInfo.Keys.Except(fkDisplayInfo.Keys))
                    {
                        extendedPropertiesProvider.CrudExtendedProperty(removedItem.TargetSchema, removedItem.TargetTable,
                            SchemaInfo.ObjectType, removedItem.TargetColumn,
                            InternalExtendedProperties.DisplayNameForeignKey.Name, string.Empty, true);
                    }
                    // Add or update FKs
                    foreach (var addedItem in fkDisplayInfo.Keys)
                    {
                        // Targets whose display column is unchanged are not written at all.
                        if (currentFkDisplayInfo.ContainsKey(addedItem))
                        {
                            if (currentFkDisplayInfo[addedItem] != fkDisplayInfo[addedItem])
                            {
                                extendedPropertiesProvider.CrudExtendedProperty(addedItem.TargetSchema, addedItem.TargetTable,
                                    SchemaInfo.ObjectType, addedItem.TargetColumn,
                                    InternalExtendedProperties.DisplayNameForeignKey.Name, fkDisplayInfo[addedItem], true);
                            }
                        }
                        else
                        {
                            extendedPropertiesProvider.CrudExtendedProperty(addedItem.TargetSchema, addedItem.TargetTable,
                                SchemaInfo.ObjectType, addedItem.TargetColumn,
                                InternalExtendedProperties.DisplayNameForeignKey.Name, fkDisplayInfo[addedItem], false);
                        }
                    }
                }
                catch (Exception)
                {
                    MessageBox.Show("Something went wrong while saving the simple list changes.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // The dialog stays open with the edits, so the caller does not reload as if they were saved.
                    return;
                }
                finally
                {
                    // Disposed on success and failure alike, before DialogResult is set.
                    extendedPropertiesProvider?.Dispose();
                }

                // Return ok so the caller can detect this and update UI accordingly.
                DialogResult = DialogResult.OK;
            }
        }

        /// <summary>
        /// Walks every grid row, skipping rows with no display column, and gathers one entry per
        /// target; rows CustomerId and AltCustomerId both pointing at dbo.Customer.Id with display
        /// column Name give one entry, but if the second chose Code an error is recorded instead. A
        /// reference table name that SplitTable cannot separate also records an error. Messages are
        /// joined by newlines, and the method returns true only when none were recorded.
        /// </summary>
        private bool IsValidTableReferenceGrid(out string errorMessage, out IDictionary<dynamic, string> fkDisplayInfo)
        {
            fkDisplayInfo = new Dictionary<dynamic, string>();
            List<string> errorMessages = new List<string>();

            for (int row = 0; row < gridViewReferenceDisplaySettings.Rows.Count; row++)
            {
                string displayColumnName = gridViewReferenceDisplaySettings["AdditionalDisplayColumnName", row].Value?.ToString();
                if (string.IsNullOrEmpty(displayColumnName))
                    continue;

                var columnName = gridViewReferenceDisplaySettings["ColumnName", row]?.Value.ToString();
                string referenceTableName = gridViewReferenceDisplaySettings["ReferenceTableName", row].Value?.ToString();
                string referenceColumnName = gridViewReferenceDisplaySettings["ReferenceColumnName", row].Value?.ToString();
                // Reverses ParseSchemaTableName from the constructor to recover schema and table.
                if (MdmProviderBase.SplitTable(referenceTableName, out string schemaName, out string tableName))
                {
                    // Must keep the same property names and order as the key in btnSave_Click, or
                    // the two maps would never match.
                    var fkColumn = new { TargetSchema = schemaName, TargetTable = tableName, TargetColumn = referenceColumnName };
                    if (!fkDisplayInfo.ContainsKey(fkColumn))
                        fkDisplayInfo.Add(fkColumn, displayColumnName);
                    else if (fkDisplayInfo[fkColumn] != displayColumnName)
                        errorMessages.Add("Reference Table/Column Name with different Display Column Name detected.");
                }
                else
                {
                    errorMessages.Add("Not possible to process Table Reference for column " + columnName);
                }

            }

            errorMessage = errorMessages.Count > 0 ? string.Join(Environment.NewLine, errorMessages) : string.Empty;
            return errorMessages.Count == 0;
        }

        /// <summary>
        /// Reacts to display-column changes by refreshing the Example list and keeping rows with
        /// the same target consistent; the CurrentCell check skips changes raised while no cell is
        /// current.
        /// </summary>
        private void gridViewReferenceDisplaySettings_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (gridViewReferenceDisplaySettings.CurrentCell != null)
            {
                // Display column changed: reload the example dropdown
                if (e.ColumnIndex == 3)
                {
                    string referenceTableName = gridViewReferenceDisplaySettings["ReferenceTableName", e.RowIndex].Value?.ToString();
                    string referenceColumnName = gridViewReferenceDisplaySettings["ReferenceColumnName", e.RowIndex].Value?.ToString();
                    string displayColumnName = gridViewReferenceDisplaySettings["AdditionalDisplayColumnName", e.RowIndex].Value?.ToString();

                    // An empty choice is passed as null so the Example query uses only the target
                    // column.
                    string additionalDisplayColumnName = !string.IsNullOrEmpty(displayColumnName) ? displayColumnName : null;
                    if (!FillExampleComboBox(e.RowIndex, referenceTableName, referenceColumnName, additionalDisplayColumnName))
                    {
                        MessageBox.Show("Something went wrong reloading the Example dropdown list.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }

                    // Sync with other duplicate rows
                    for (int i = 0; i < gridViewReferenceDisplaySettings.Rows.Count; i++)
                    {
                        if (i == e.RowIndex)
                            continue;

                        if (gridViewReferenceDisplaySettings["ReferenceTableName", i].Value?.ToString() == referenceTableName
                            && gridViewReferenceDisplaySettings["ReferenceColumnName", i].Value?.ToString() == referenceColumnName
                            && gridViewReferenceDisplaySettings["AdditionalDisplayColumnName", i].Value?.ToString() != displayColumnName)
                        {
                            gridViewReferenceDisplaySettings["AdditionalDisplayColumnName", i].Value = displayColumnName;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the Example cell of the given row with distinct values of the target column,
        /// looked up together with the display column when one is given. Null values are left out,
        /// an empty entry comes first, and the order is kept as returned. Returns false on any
        /// exception, leaving the previous cell in place.
        /// </summary>
        private bool FillExampleComboBox(int rowIndex, string referenceTableName, string referenceColumnName, string displayColumnName)
        {
            ITableDataProvider tableDataProvider = null;
            try
            {
                tableDataProvider = ProviderInstanceCreator.CreateTableDataProvider(Connection, Database, false);
                var dt = tableDataProvider.GetDistinctColumnValues(referenceTableName, referenceColumnName, null, null, displayColumnName, true);
                var example = dt.ToStringList(referenceColumnName, includeNullValues: false, prependEmpty: true, sorted: false, displayColumnName: displayColumnName);
                var foreignKeyColumnNameCell = new DataGridViewComboBoxCell
                {
                    DataSource = example
                };
                gridViewReferenceDisplaySettings["Example", rowIndex] = foreignKeyColumnNameCell;
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                tableDataProvider?.Dispose();
            }
        }

        /// <summary>
        /// Commits a combo selection as soon as it is made, so CellValueChanged fires on selection
        /// instead of only when the user leaves the cell.
        /// </summary>
        private void gridViewReferenceDisplaySettings_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            if (gridViewReferenceDisplaySettings.IsCurrentCellDirty)
            {
                gridViewReferenceDisplaySettings.CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
        }
    }
}
