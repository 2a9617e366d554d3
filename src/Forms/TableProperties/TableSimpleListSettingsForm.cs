/*
 * Builds a grid of the table's non-foreign-key string or integer columns, each row showing a
 * display name, the column's current simple validation list and an Example dropdown built from
 * that list. Save turns the grid into a map from column name to list text. It then compares that
 * map with the lists the schema already holds and makes one provider call per header that was
 * dropped, added or changed. Editing a list cell rebuilds that row's dropdown. Only the
 * constructor that takes a schema fills the grid; the parameterless one just creates the controls.
 */
namespace SyreRo.Forms.TableProperties
{

    using SyreRo.DataAccess;
    using SyreRo.Model;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;

    public partial class TableSimpleListSettingsForm : Form
    {
        public TableSimpleListSettingsForm()
        {
            InitializeComponent();
        }

        public TableSimpleListSettingsForm(MdmConnection connection, string database, string table, SchemaInformation schemaInfo) : this()
        {
            Connection = connection;
            Database = database;
            Table = table;
            SchemaInfo = schemaInfo;
            ColumnDisplayNameByColumnName = SchemaInfo.ColumnDisplayNames;
            // Pairs each header with the type name at the same position in DataTypesName, so both
            // lists must stay aligned; ToDictionary throws if a header appears twice.
            DataTypeNamesByColumnName = SchemaInfo.Headers
                                    .ToDictionary(x => x, x => SchemaInfo.DataTypesName[SchemaInfo.Headers.IndexOf(x)]);

            // Without this permission the grid and Save are disabled and the form is view-only,
            // while Cancel still closes it.
            var hasCrudPermission = SchemaInfo.HasTablePermission(Permissions.Internal.CanCrudExtendedProperties);
            gridViewSimpleListSettings.Enabled = hasCrudPermission;
            btnSave.Enabled = hasCrudPermission;

            // Counts added rows, not headers, because skipped headers add no row; using the
            // header's position would write into the wrong row.
            var rowIndex = 0;
            foreach (var header in SchemaInfo.Headers)
            {
                if (SchemaInfo.IsForeignKeyColumn(header))
                    continue;

                if (!(SchemaInfo.IsDataTypeString(header) || SchemaInfo.IsIntegerType(header)))
                    continue;

                // Columns without a display name are shown under their raw name, which
                // IsValidSimpleListGrid relies on when mapping back.
                var columnDisplayName = ColumnDisplayNameByColumnName.ContainsKey(header)
                    ? ColumnDisplayNameByColumnName[header]
                    : header;

                var listValues = SchemaInfo.HasSimpleValidationList(header)
                                    ? SchemaInfo.GetSimpleValidationListString(header) 
                                    : string.Empty;

                //Adding rows in the grid 
                gridViewSimpleListSettings.Rows.Add();
                gridViewSimpleListSettings["ColumnName", rowIndex].Value = columnDisplayName;
                gridViewSimpleListSettings["ListValues", rowIndex].Value = listValues;
                if (!string.IsNullOrEmpty(listValues))
                {
                    var cell = new DataGridViewComboBoxCell();
                    // The leading separator makes Split yield an empty first item, giving the
                    // dropdown a blank choice. With a one-character separator and the list A, B,
                    // the items are an empty string, A and B.
                    listValues = InternalExtendedProperties.SimpleValidationList.ListSeparator + listValues;
                    cell.DataSource = listValues.Split((InternalExtendedProperties.SimpleValidationList.ListSeparator).ToCharArray());
                    gridViewSimpleListSettings["Example", rowIndex] = cell;
                }

                rowIndex++;
            }
        }
        #region Properties
        public MdmConnection Connection { get; set; }

        public string Database { get; set; }

        public string Table { get; set; }

        public string TableDisplayName { get; set; }

        public SchemaInformation SchemaInfo { get; set; }

        public Dictionary<string, string> ColumnDisplayNameByColumnName { get; set; }

        public Dictionary<string, string> DataTypeNamesByColumnName { get; set; }

        #endregion

        private void btnSave_Click(object sender, EventArgs e)
        {
            // When validation fails, the error is shown and the dialog stays open with no provider
            // created.
            if (!IsValidSimpleListGrid(out var errorMessage, out var simpleValidationListInfo))
                MessageBox.Show(errorMessage, "Invalid Simple List Settings", MessageBoxButtons.OK, MessageBoxIcon.Error);
            else
            {
                IExtendedPropertyProvider extendedPropertyProvider = null;
                try
                {
                    extendedPropertyProvider = ProviderInstanceCreator.CreateExtendedPropertyProvider(Connection, Database);

                    // Headers that had a stored list but have no list text in the grid are each
                    // sent an empty value.
                    var allSimpleValidationHeader = SchemaInfo.GetSimpleValidationListHeaders();
                    var toRemoveHeaders = allSimpleValidationHeader.Except(simpleValidationListInfo.Keys);
                    foreach (var header in toRemoveHeaders)
                    {
                        extendedPropertyProvider.CrudExtendedProperty(SchemaInfo.SchemaName, SchemaInfo.TableName, SchemaInfo.ObjectType, 
                            header, InternalExtendedProperties.SimpleValidationList.Name, string.Empty, true);
                    }

                    foreach (var header in simpleValidationListInfo.Keys)
                    {
                        //Adding new simple lists
                        if (!allSimpleValidationHeader.Contains(header))
                        {
                            // Headers with no stored list are written with the flag false and then
                            // skipped, so they are not compared again below.
                            extendedPropertyProvider.CrudExtendedProperty(SchemaInfo.SchemaName, SchemaInfo.TableName, SchemaInfo.ObjectType, 
                                header, InternalExtendedProperties.SimpleValidationList.Name, simpleValidationListInfo[header], false);
                            continue;
                        }
                        //Updating existing 
                        if (simpleValidationListInfo[header] != SchemaInfo.GetSimpleValidationListString(header))
                            extendedPropertyProvider.CrudExtendedProperty(SchemaInfo.SchemaName, SchemaInfo.TableName, SchemaInfo.ObjectType, 
                                header, InternalExtendedProperties.SimpleValidationList.Name, simpleValidationListInfo[header], true);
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
                    // Runs on the early return from the catch as well, so the provider is disposed
                    // after a failed save; it is still null if its creation threw.
                    extendedPropertyProvider?.Dispose();
                }
                // Setting DialogResult closes the modal dialog and reports success to the caller.
                DialogResult = DialogResult.OK;
            }

        }

        /// <summary>
        /// Maps each row's display name back to a column name by taking the first entry whose value
        /// matches, or the display name itself if none does. Rows with empty list text are left out
        /// of the map, and the save path treats them as lists to clear.
        /// </summary>
        private bool IsValidSimpleListGrid(out string errorMessage, out IDictionary<string, string> simpleValidationListInfo)
        {
            simpleValidationListInfo = new Dictionary<string, string>();
            var gridErrors = new List<string>();
            for (var i = 0; i < gridViewSimpleListSettings.Rows.Count; i++)
            {   
                var columnDisplayName = gridViewSimpleListSettings.Rows[i].Cells["ColumnName"].Value?.ToString();
                var listValues = gridViewSimpleListSettings.Rows[i].Cells["ListValues"].Value?.ToString();

                if (string.IsNullOrEmpty(columnDisplayName))
                    continue;

                var columnName = ColumnDisplayNameByColumnName
                                .FirstOrDefault(x => x.Value == columnDisplayName).Key ?? columnDisplayName;


                if (!string.IsNullOrEmpty(listValues))
                    simpleValidationListInfo.Add(columnName, listValues);

            }

            // Errors are joined one per line; with none, the message is empty and the method
            // returns true.
            errorMessage = gridErrors.Count > 0 ? string.Join(Environment.NewLine, gridErrors) : string.Empty;

            return gridErrors.Count == 0;
        }

        /// <summary>
        /// Keeps the Example dropdown in step with the list text the user types.
        /// </summary>
        private void gridViewSimpleListSettings_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (gridViewSimpleListSettings.CurrentCell != null)
            {
                //If cell has changed to Simple List values , create dropdown list for Example column
                if (e.ColumnIndex == 1)
                {
                    // Column index 1 is ListValues, the second column added to the grid.
                    var listValues = gridViewSimpleListSettings.Rows[e.RowIndex].Cells["ListValues"].Value?.ToString();

                    var cell = new DataGridViewComboBoxCell();

                    // Unlike the constructor, this rebuilds the dropdown even for a cleared cell:
                    // a null value leaves only the separator, so a one-character separator yields
                    // two empty items.
                    listValues = InternalExtendedProperties.SimpleValidationList.ListSeparator + listValues;
                    cell.DataSource = listValues.Split((InternalExtendedProperties.SimpleValidationList.ListSeparator).ToCharArray());

                    gridViewSimpleListSettings["Example", e.RowIndex] = cell;
                }
            }
        }
    }
}
