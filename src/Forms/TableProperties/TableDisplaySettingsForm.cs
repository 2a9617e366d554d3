/*
 * Shows a modal dialog for editing a table's display name and, per column, a display name, hidden
 * flag, header tooltip and header color. The second constructor copies the current settings out of
 * SchemaInformation, adds one grid row per header, and enables controls by permission and server
 * type. Save runs IsValidDisplaySettingsGrid over every row, diffs the result against SchemaInfo,
 * and writes only the differences through an IExtendedPropertyProvider. The form closes with OK
 * only when every write succeeds. The grid event handlers keep the color and tooltip cell styling
 * in step with the cell values, and they commit edits as soon as a cell changes.
 */
using SyreRo.Controller;
using SyreRo.DataAccess;
using SyreRo.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace SyreRo.Forms.TableProperties
{
    public class TableDisplaySettingsForm : Form
    {
        /// <summary>
        /// These indexes address grid cells by position, so they must match the column order given
        /// to Columns.AddRange in InitializeComponent: name, display name, hidden, tooltip, color,
        /// edit button.
        /// </summary>
        private static int ColumnNameGridViewColumnIndex = 0;
        private static int DisplayNameGridViewColumnIndex = 1;
        private static int IsHiddenGridViewColumnIndex = 2;
        private static int HeaderTooltipGridViewColumnIndex = 3;
        private static int HeaderColorGridViewColumnIndex = 4;
        private static int EditButtonGridViewColumnIndex = 5;

        private Label lblTableDisplayName;
        private TextBox tbTableDisplayName;
        private GroupBox gbColumnDisplaySettings;
        private DataGridView gridViewColumnDisplaySettings;
        private Button btnCancel;
        private Button btnSave;
        /// <summary>
        /// One color dialog is reused for every row; its Color is preset before each ShowDialog
        /// call.
        /// </summary>
        private ColorDialog HeaderColourDialog;
        private DataGridViewTextBoxColumn ColumnName;
        private DataGridViewTextBoxColumn ColumnDisplayName;
        private DataGridViewCheckBoxColumn IsHidden;
        private DataGridViewTextBoxColumn HeaderTooltip;
        private DataGridViewTextBoxColumn HeaderColor;
        private DataGridViewButtonColumn EditHeaderColor;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Builds the controls only. The data properties stay unset until the other constructor
        /// fills them.
        /// </summary>
        public TableDisplaySettingsForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to this() so that the controls exist before their Enabled flags and rows are set
        /// below.
        /// </summary>
        public TableDisplaySettingsForm(MdmConnection connection, string database, string table, SchemaInformation schemaInfo) : this()
        {
            Connection = connection;
            Database = database;
            Table = table;
            SchemaInfo = schemaInfo;
            // These are the same dictionary and list instances as in SchemaInfo, so they hold the
            // values as they were when loaded. Save later compares the grid against SchemaInfo to
            // find what changed.
            ColumnDisplayNameByColumnName = SchemaInfo.ColumnDisplayNames;
            DescriptionsByColumnName = SchemaInfo.ColumnDescriptions;
            HeaderColorsByColumnName = SchemaInfo.HeaderColors;
            // Pairs each header with the type name at its position, e.g. Headers ["Id","Name"] and
            // DataTypesName ["int","nvarchar"] give {Id:int, Name:nvarchar}. ToDictionary throws
            // if Headers contains the same name twice.
            DataTypeNamesByColumnName = SchemaInfo.Headers.ToDictionary(x => x, x => SchemaInfo.DataTypesName[SchemaInfo.Headers.IndexOf(x)]);
            IsHiddenColumns = SchemaInfo.IsHiddenColumns;

            var hasCrudExtendedPropertiesPermission = SchemaInfo.HasTablePermission(Permissions.Internal.CanCrudExtendedProperties);
            var serverType = AuthenticationType.GetServerType(connection.SelectedAuthenticationType);

            // For ServerType.Databricks the table display name cannot be edited at all. The column
            // grid still follows the permission alone.
            lblTableDisplayName.Enabled = serverType != ServerType.Databricks;
            // The text box needs both the extended-property permission and a server type other
            // than ServerType.Databricks; the grid and Save need only the permission.
            tbTableDisplayName.Enabled = hasCrudExtendedPropertiesPermission && serverType != ServerType.Databricks;
            gridViewColumnDisplaySettings.Enabled = hasCrudExtendedPropertiesPermission;
            btnSave.Enabled = hasCrudExtendedPropertiesPermission;

            //Load all display settings data
            ITableDataProvider tableDataProvider = null;
            IExtendedPropertyProvider extendedPropertyProvider = null;
            try
            {
                tableDataProvider = ProviderInstanceCreator.CreateTableDataProvider(connection, database, false);
                // Columns in this list get a read-only hidden checkbox further down. The provider
                // is only needed for this query and is released straight away.
                List<string> notNullColumnsWithoutDefault = tableDataProvider.GetNotNullColumnNamesWithoutDefault(table);
                tableDataProvider.Dispose();
                extendedPropertyProvider = ProviderInstanceCreator.CreateExtendedPropertyProvider(connection, database);
                // A missing display name becomes the empty string. Save compares the text box
                // against this value, so an untouched empty box writes nothing.
                TableDisplayName = extendedPropertyProvider.GetTableDisplayName(SchemaInfo.SchemaName, SchemaInfo.TableName) ?? string.Empty;
                tbTableDisplayName.Text = TableDisplayName;
                foreach (string column in SchemaInfo.Headers)
                {
                    string columnDisplayName = ColumnDisplayNameByColumnName.ContainsKey(column) ? ColumnDisplayNameByColumnName[column] : string.Empty;
                    string description = DescriptionsByColumnName.ContainsKey(column) ? DescriptionsByColumnName[column] : string.Empty;
                    string headerColor = HeaderColorsByColumnName.ContainsKey(column) ? HeaderColorsByColumnName[column] : string.Empty;
                    bool isHidden = IsHiddenColumns.Contains(column);

                    // Rows.Add takes the values in grid column order and returns the new row's
                    // index. The edit button column needs no value because it shows its column
                    // text.
                    int rowIndex = gridViewColumnDisplaySettings.Rows.Add(column, columnDisplayName, isHidden, description, headerColor);

                    // With no stored color the cell keeps the grid's default background; only a
                    // stored hex value is painted.
                    if (headerColor != string.Empty)
                        gridViewColumnDisplaySettings[HeaderColorGridViewColumnIndex, rowIndex].Style.BackColor = ExcelColors.ConvertHexToColor(headerColor);
                    gridViewColumnDisplaySettings[HeaderColorGridViewColumnIndex, rowIndex].Style.ForeColor = Color.White;
                    // A column listed as not-null without a default cannot be marked hidden, so
                    // its checkbox is locked and a tooltip explains why.
                    gridViewColumnDisplaySettings[IsHiddenGridViewColumnIndex, rowIndex].ReadOnly = notNullColumnsWithoutDefault.Contains(column);
                    gridViewColumnDisplaySettings[IsHiddenGridViewColumnIndex, rowIndex].ToolTipText = notNullColumnsWithoutDefault.Contains(column) ? "Column cannot be set hidden." : string.Empty;
                }
            }
            catch (Exception)
            {
                // Any load failure disables Save, so a partly filled grid cannot be written back.
                // Rows added before the failure stay visible.
                MessageBox.Show("Something went wrong while loading table display settings.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                btnSave.Enabled = false;
            }
            finally
            {
                tableDataProvider?.Dispose();
                extendedPropertyProvider?.Dispose();
            }
        }

        public MdmConnection Connection { get; set; }
        public string Database { get; set; }
        public string Table { get; set; }
        public string TableDisplayName { get; set; }
        public SchemaInformation SchemaInfo { get; set; }
        public Dictionary<string, string> ColumnDisplayNameByColumnName { get; set; }
        public Dictionary<string, string> DataTypeNamesByColumnName { get; set; }
        public Dictionary<string, string> DescriptionsByColumnName { get; set; }
        public Dictionary<string, string> HeaderColorsByColumnName { get; set; }
        public List<string> IsHiddenColumns { get; set; }

        /// <summary>
        /// Validates first and stops on any error without touching the database. Otherwise it
        /// writes each category as a diff: keys that were dropped are written with an empty value
        /// and the flag true, new keys with the flag false, and changed values with the flag true.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            if(!IsValidDisplaySettingsGrid(out string errorMessage, out IDictionary<string, string> columnDisplayNames, out IList<string> isHiddenColumns, out IDictionary<string, string> descriptions, out IDictionary<string, string> headerColors, out IDictionary<string, string> columnFormattings))
            {
                MessageBox.Show(errorMessage, "Invalid Column Display Settings", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            IExtendedPropertyProvider extendedPropertyProvider = null;
            try
            {
                extendedPropertyProvider = ProviderInstanceCreator.CreateExtendedPropertyProvider(Connection, Database);

                //Save Table Display Name
                if (tbTableDisplayName.Text != TableDisplayName)
                {
                    // The last argument is true only when a table display name already existed. An
                    // empty original therefore means the name is created, not updated.
                    extendedPropertyProvider.CrudExtendedProperty(SchemaInfo.SchemaName, SchemaInfo.TableName, SchemaInfo.ObjectType, InternalExtendedProperties.DisplayName.Name, tbTableDisplayName.Text, !string.IsNullOrEmpty(TableDisplayName));
                }

                //Save Column Display Names
                foreach (var columnName in SchemaInfo.ColumnDisplayNames.Keys.Except(columnDisplayNames.Keys))
                {
                    // For column-level properties the column name comes before the property name.
                    // The value is empty and the flag is true for a setting that existed before
                    // but is now absent from the grid.
                    extendedPropertyProvider.CrudExtendedProperty(SchemaInfo.SchemaName, SchemaInfo.TableName, SchemaInfo.ObjectType, columnName, InternalExtendedProperties.DisplayName.Name, string.Empty, true);
                }

                // Example: original {A:"Alpha", B:"Beta"} and grid {B:"Bee", C:"Sea"} clear A
                // above, then here update B (flag true) and create C (flag false). An unchanged
                // value causes no call.
                foreach (var columnName in columnDisplayNames.Keys)
                {
                    if (!SchemaInfo.ColumnDisplayNames.ContainsKey(columnName))
                    {
                        extendedPropertyProvider.CrudExtendedProperty(SchemaInfo.SchemaName, SchemaInfo.TableName, SchemaInfo.ObjectType, columnName, InternalExtendedProperties.DisplayName.Name, columnDisplayNames[columnName], false);
                    }
                    else if (columnDisplayNames[columnName] != SchemaInfo.ColumnDisplayNames[columnName])
                    {
                        extendedPropertyProvider.CrudExtendedProperty(SchemaInfo.SchemaName, SchemaInfo.TableName, SchemaInfo.ObjectType, columnName, InternalExtendedProperties.DisplayName.Name, columnDisplayNames[columnName], true);
                    }
                }

                //Save Is Hidden Columns
                foreach (var columnName in SchemaInfo.IsHiddenColumns.Except(isHiddenColumns))
                {
                    extendedPropertyProvider.CrudExtendedProperty(SchemaInfo.SchemaName, SchemaInfo.TableName, SchemaInfo.ObjectType, columnName, InternalExtendedProperties.IsHiddenFlag.Name, string.Empty, true);
                }

                // The hidden flag has no changed value to update. A column is either newly flagged
                // here or cleared in the loop above.
                foreach (var columnName in isHiddenColumns)
                {
                    if (!SchemaInfo.IsHiddenColumns.Contains(columnName))
                    {
                        extendedPropertyProvider.CrudExtendedProperty(SchemaInfo.SchemaName, SchemaInfo.TableName, SchemaInfo.ObjectType, columnName, InternalExtendedProperties.IsHiddenFlag.Name, InternalExtendedProperties.IsHiddenFlag.Value, false);
                    }
                }

                //Save Descriptions
                foreach (var columnName in SchemaInfo.ColumnDescriptions.Keys.Except(descriptions.Keys))
                {
                    extendedPropertyProvider.CrudExtendedProperty(SchemaInfo.SchemaName, SchemaInfo.TableName, SchemaInfo.ObjectType, columnName, InternalExtendedProperties.Description.Name, string.Empty, true);
                }

                // Descriptions come from the Header Tooltip column and follow the same remove,
                // create and update pattern as display names.
                foreach (var columnName in descriptions.Keys)
                {
                    if (!SchemaInfo.ColumnDescriptions.ContainsKey(columnName))
                    {
                        extendedPropertyProvider.CrudExtendedProperty(SchemaInfo.SchemaName, SchemaInfo.TableName, SchemaInfo.ObjectType, columnName, InternalExtendedProperties.Description.Name, descriptions[columnName], false);
                    }
                    else if (descriptions[columnName] != SchemaInfo.ColumnDescriptions[columnName])
                    {
                        extendedPropertyProvider.CrudExtendedProperty(SchemaInfo.SchemaName, SchemaInfo.TableName, SchemaInfo.ObjectType, columnName, InternalExtendedProperties.Description.Name, descriptions[columnName], true);
                    }
                }

                //Save Header Colors
                foreach (var columnName in SchemaInfo.HeaderColors.Keys.Except(headerColors.Keys))
                {
                    extendedPropertyProvider.CrudExtendedProperty(SchemaInfo.SchemaName, SchemaInfo.TableName, SchemaInfo.ObjectType, columnName, InternalExtendedProperties.HeaderColor.Name, string.Empty, true);
                }

                // Colors that the validator dropped as white or empty are not in headerColors. If
                // they were stored before, the loop above removes them.
                foreach (var columnName in headerColors.Keys)
                {
                    if (!SchemaInfo.HeaderColors.ContainsKey(columnName))
                    {
                        extendedPropertyProvider.CrudExtendedProperty(SchemaInfo.SchemaName, SchemaInfo.TableName, SchemaInfo.ObjectType, columnName, InternalExtendedProperties.HeaderColor.Name, headerColors[columnName], false);
                    }
                    else if (headerColors[columnName] != SchemaInfo.HeaderColors[columnName])
                    {
                        extendedPropertyProvider.CrudExtendedProperty(SchemaInfo.SchemaName, SchemaInfo.TableName, SchemaInfo.ObjectType, columnName, InternalExtendedProperties.HeaderColor.Name, headerColors[columnName], true);
                    }
                }
            }
            catch (Exception)
            {
                // Writes done before the failure are not undone, and the message does not say
                // which property failed.
                MessageBox.Show("Something went wrong while saving the display setting changes.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // The dialog stays open with the edits, so the caller does not reload as if they were saved.
                return;
            }
            finally
            {
                extendedPropertyProvider?.Dispose();
            }
            // This is reached only when every write succeeded. Setting DialogResult closes the
            // modal form with OK.
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Method to check if the DisplaySettings that are inside the gridView are valid.
        /// </summary>
        /// <param name="errorMessage">Message that is passed if the method returns false.</param>
        /// <param name="columnDisplayNames">Dictionary containing all the valid ColumnDisplayNames</param>
        /// <param name="isHiddenColumns">List of all hidden columns</param>
        /// <param name="descriptions">List with all descriptions</param>
        /// <param name="headerColors">List with all HeaderColors</param>
        /// <param name="columnFormattings">List with all ColumnFormattings</param>
        private bool IsValidDisplaySettingsGrid(out string errorMessage, out IDictionary<string, string> columnDisplayNames,
            out IList<string> isHiddenColumns, out IDictionary<string, string> descriptions, out IDictionary<string, string> headerColors,
            out IDictionary<string, string> columnFormattings)
        {
            //Initialize output
            columnDisplayNames = new Dictionary<string, string>();
            // These collections are created before any check, so the caller gets non-null outputs
            // even when validation fails.
            isHiddenColumns = new List<string>();
            descriptions = new Dictionary<string, string>();
            headerColors = new Dictionary<string, string>();
            columnFormattings = new Dictionary<string, string>();

            var errorMessages = new List<string>();
            // Errors from all rows are collected instead of stopping at the first one, so the user
            // sees every problem at once.
            for (int rowIndex = 0; rowIndex < gridViewColumnDisplaySettings.Rows.Count; rowIndex++)
            {
                //Get values of row.
                var columnName = gridViewColumnDisplaySettings.Rows[rowIndex].Cells[ColumnNameGridViewColumnIndex].Value?.ToString();
                // Convert.ToBoolean turns a null cell value into false, so an unset checkbox
                // counts as not hidden.
                var isHidden = Convert.ToBoolean(gridViewColumnDisplaySettings.Rows[rowIndex].Cells[IsHiddenGridViewColumnIndex].Value);
                var displayName = gridViewColumnDisplaySettings.Rows[rowIndex].Cells[DisplayNameGridViewColumnIndex].Value?.ToString();
                var headerTooltip = gridViewColumnDisplaySettings.Rows[rowIndex].Cells[HeaderTooltipGridViewColumnIndex].Value?.ToString();
                var headerColor = gridViewColumnDisplaySettings.Rows[rowIndex].Cells[HeaderColorGridViewColumnIndex].Value?.ToString();

                //Skip column settings display validation if column name is empty.
                if (string.IsNullOrEmpty(columnName)) //should be an impossible state.
                    continue;

                //Check displayName
                if (columnName == displayName)
                    errorMessages.Add("Display Name \"" + displayName + "\" should be different than the Column Name.");
                else if (displayName.Contains("'"))
                    errorMessages.Add("Display Name \"" + displayName + "\" should not contain a quote (') for column " + columnName + ".");
                else if (!string.IsNullOrEmpty(displayName))
                    columnDisplayNames.Add(columnName, displayName);

                //Check IsHidden
                if(isHidden)
                    isHiddenColumns.Add(columnName);

                //Check header tooltip
                if (headerTooltip.Contains("'"))
                    errorMessages.Add("Header Tooltip \"" + headerTooltip + "\" should not contain a quote (') for column " + columnName + ".");
                else if (!IsValidHeaderTooltip(headerTooltip))
                    errorMessages.Add("Header Tooltip \"" + headerTooltip + "\" exceeds maximum of 175 chars for column " + columnName + ".");
                else if (!string.IsNullOrEmpty(headerTooltip))
                    descriptions.Add(columnName, headerTooltip);

                //Check HeaderColors if null, nonempty then check if valid, and default value.
                if (string.IsNullOrEmpty(headerColor)) { } //pass
                else if (!ExcelColors.IsValidColorHex(headerColor))
                    errorMessages.Add("Invalid Header Color \"" + headerColor + "\" for column " + columnName + ".");
                else if (headerColor == Color.White.ToHex()) { } //Default value, dont store.
                else
                    headerColors.Add(columnName, headerColor);
            }

            //Early check for duplicate display names to avoid errors.
            var duplicateColumnDisplayNames = columnDisplayNames.Values
                                                .GroupBy(x => x)
                                                .Where(g => g.Count() > 1)
                                                .Select(y => y.Key);
            // Example: columns A and B both given the display name "X" produce one error naming
            // "X".
            errorMessages.AddRange(duplicateColumnDisplayNames.Select(x => "Duplicate Display Name \"" + x + "\" detected."));

            //Same as early check, but against column names rather than display names.
            var columnNamesWithoutDisplayName = DataTypeNamesByColumnName.Keys.Except(columnDisplayNames.Keys);
            var duplicateColumnNamesAndDisplayNames = columnDisplayNames.Values.Where(x => columnNamesWithoutDisplayName.Contains(x));
            errorMessages.AddRange(duplicateColumnNamesAndDisplayNames.Select(x => "Duplicate Display Name \"" + x + "\" detected (compared with column names)."));

            // The messages are joined one per line into a single dialog text. The method returns
            // true only when the list is empty.
            errorMessage = errorMessages.Count > 0 ? string.Join(Environment.NewLine, errorMessages) : string.Empty;
            return errorMessages.Count == 0;
        }

        #region GridView Events
        /// <summary>
        /// Handles only the edit button column and skips the header row, which has index -1.
        /// </summary>
        private void gridViewColumnDisplaySettings_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            var gridView = (DataGridView)sender;

            //Set header color logic
            if (e.ColumnIndex == EditButtonGridViewColumnIndex && e.RowIndex >= 0)
            {
                if (gridView.Columns[e.ColumnIndex] is DataGridViewButtonColumn)
                {
                    //Default HeaderColorDialog selected color to what's currently inside headerColor GridView.
                    var currentHeaderColorString = gridView[HeaderColorGridViewColumnIndex, e.RowIndex].Value?.ToString();
                    // The dialog opens on the cell's current color, or black when the cell holds
                    // no valid hex value.
                    HeaderColourDialog.Color = ExcelColors.IsValidColorHex(currentHeaderColorString) ? ExcelColors.ConvertHexToColor(currentHeaderColorString) : Color.Black;

                    //Get color from the dialog, if OK then override value inside the grid cell.
                    if (HeaderColourDialog.ShowDialog() == DialogResult.OK)
                    {
                        Color headerColorSelected = HeaderColourDialog.Color;

                        // Choosing white stores an empty value, the same default that the
                        // validator skips. The background still shows the chosen color.
                        gridView[HeaderColorGridViewColumnIndex, e.RowIndex].Value = headerColorSelected == Color.White ? string.Empty : headerColorSelected.ToHex();
                        gridView[HeaderColorGridViewColumnIndex, e.RowIndex].Style.BackColor = headerColorSelected;
                        gridView[HeaderColorGridViewColumnIndex, e.RowIndex].Style.ForeColor = Color.White;
                    }
                }
            }
        }

        private void gridViewColumnDisplaySettings_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // Restyles a cell after its value changes. Tooltip cells turn red when too long, and
            // color cells show their color or turn red when the text is not valid hex.
            if (gridViewColumnDisplaySettings.CurrentCell != null)
            {
                if (e.RowIndex < gridViewColumnDisplaySettings.Rows.Count)
                {
                    if (e.ColumnIndex == HeaderTooltipGridViewColumnIndex)
                    {
                        var headerTooltip = gridViewColumnDisplaySettings[e.ColumnIndex, e.RowIndex].Value?.ToString();
                        gridViewColumnDisplaySettings[e.ColumnIndex, e.RowIndex].Style.ForeColor = IsValidHeaderTooltip(headerTooltip) ? Color.Black : Color.Red;
                    }
                    else if (e.ColumnIndex == HeaderColorGridViewColumnIndex)
                    {
                        var currentHeaderColorString = gridViewColumnDisplaySettings[e.ColumnIndex, e.RowIndex].Value?.ToString();
                        bool validColorHex = ExcelColors.IsValidColorHex(currentHeaderColorString);
                        // Invalid or empty text gives a white background. The red text on white
                        // then flags invalid input, while an empty cell shows nothing.
                        var color = validColorHex ? ExcelColors.ConvertHexToColor(currentHeaderColorString) : Color.White; //Default value is white.
                        gridViewColumnDisplaySettings[e.ColumnIndex, e.RowIndex].Style.BackColor = color;
                        gridViewColumnDisplaySettings[e.ColumnIndex, e.RowIndex].Style.ForeColor = validColorHex ? Color.White : Color.Red;
                    }
                }
            }
        }

        /// <summary>
        /// Commits as soon as the current cell becomes dirty, so CellValueChanged fires at once. A
        /// checkbox toggle or a typed color is restyled without waiting for the user to leave the
        /// cell.
        /// </summary>
        private void gridViewColumnDisplaySettings_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            if (gridViewColumnDisplaySettings.IsCurrentCellDirty)
            {
                gridViewColumnDisplaySettings.CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
        }
        #endregion

        /// <summary>
        /// Shared by live styling and save validation. Null is valid, and any length from 0 to 174
        /// passes; for example, a 175-character tooltip is rejected.
        /// </summary>
        private bool IsValidHeaderTooltip(string headerTooltip)
        {
            return headerTooltip == null || headerTooltip.Length < 175;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // The managed components are released only on an explicit dispose, not from a
            // finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TableDisplaySettingsForm));
            lblTableDisplayName = new System.Windows.Forms.Label();
            tbTableDisplayName = new System.Windows.Forms.TextBox();
            gbColumnDisplaySettings = new System.Windows.Forms.GroupBox();
            gridViewColumnDisplaySettings = new System.Windows.Forms.DataGridView();
            btnCancel = new System.Windows.Forms.Button();
            btnSave = new System.Windows.Forms.Button();
            HeaderColourDialog = new System.Windows.Forms.ColorDialog();
            ColumnName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ColumnDisplayName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            IsHidden = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            HeaderTooltip = new System.Windows.Forms.DataGridViewTextBoxColumn();
            HeaderColor = new System.Windows.Forms.DataGridViewTextBoxColumn();
            EditHeaderColor = new System.Windows.Forms.DataGridViewButtonColumn();
            gbColumnDisplaySettings.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)gridViewColumnDisplaySettings).BeginInit();
            SuspendLayout();
            // 
            // lblTableDisplayName
            // 
            lblTableDisplayName.AutoSize = true;
            lblTableDisplayName.Location = new System.Drawing.Point(12, 23);
            lblTableDisplayName.Name = "lblTableDisplayName";
            lblTableDisplayName.Size = new System.Drawing.Size(135, 16);
            lblTableDisplayName.TabIndex = 0;
            lblTableDisplayName.Text = "Table Display Name:";
            // 
            // tbTableDisplayName
            // 
            tbTableDisplayName.Location = new System.Drawing.Point(153, 20);
            tbTableDisplayName.Name = "tbTableDisplayName";
            tbTableDisplayName.Size = new System.Drawing.Size(373, 22);
            tbTableDisplayName.TabIndex = 1;
            // 
            // gbColumnDisplaySettings
            // 
            gbColumnDisplaySettings.Controls.Add(gridViewColumnDisplaySettings);
            gbColumnDisplaySettings.Location = new System.Drawing.Point(12, 59);
            gbColumnDisplaySettings.Name = "gbColumnDisplaySettings";
            gbColumnDisplaySettings.Size = new System.Drawing.Size(1127, 305);
            gbColumnDisplaySettings.TabIndex = 2;
            gbColumnDisplaySettings.TabStop = false;
            gbColumnDisplaySettings.Text = "Column Display Names";
            // 
            // gridViewColumnDisplaySettings
            // 
            gridViewColumnDisplaySettings.AllowUserToAddRows = false;
            gridViewColumnDisplaySettings.AllowUserToDeleteRows = false;
            gridViewColumnDisplaySettings.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            gridViewColumnDisplaySettings.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] { ColumnName, ColumnDisplayName, IsHidden, HeaderTooltip, HeaderColor, EditHeaderColor });
            gridViewColumnDisplaySettings.Dock = System.Windows.Forms.DockStyle.Fill;
            gridViewColumnDisplaySettings.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
            gridViewColumnDisplaySettings.Location = new System.Drawing.Point(3, 18);
            gridViewColumnDisplaySettings.Name = "gridViewColumnDisplaySettings";
            gridViewColumnDisplaySettings.RowHeadersWidth = 51;
            gridViewColumnDisplaySettings.RowTemplate.Height = 24;
            gridViewColumnDisplaySettings.Size = new System.Drawing.Size(1121, 284);
            gridViewColumnDisplaySettings.TabIndex = 0;
            gridViewColumnDisplaySettings.CellContentClick += gridViewColumnDisplaySettings_CellContentClick;
            gridViewColumnDisplaySettings.CellValueChanged += gridViewColumnDisplaySettings_CellValueChanged;
            gridViewColumnDisplaySettings.CurrentCellDirtyStateChanged += gridViewColumnDisplaySettings_CurrentCellDirtyStateChanged;
            // 
            // btnCancel
            // 
            btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            btnCancel.Location = new System.Drawing.Point(577, 371);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new System.Drawing.Size(108, 32);
            btnCancel.TabIndex = 19;
            btnCancel.Text = "Cancel";
            btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnSave
            // 
            btnSave.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            btnSave.Location = new System.Drawing.Point(463, 371);
            btnSave.Name = "btnSave";
            btnSave.Size = new System.Drawing.Size(108, 32);
            btnSave.TabIndex = 0;
            btnSave.Text = "Save";
            btnSave.UseVisualStyleBackColor = true;
            btnSave.Click += btnSave_Click;
            // 
            // HeaderColourDialog
            // 
            HeaderColourDialog.FullOpen = true;
            // 
            // ColumnName
            // 
            ColumnName.HeaderText = "Column Name";
            ColumnName.MinimumWidth = 6;
            ColumnName.Name = "ColumnName";
            ColumnName.ReadOnly = true;
            ColumnName.Width = 200;
            // 
            // ColumnDisplayName
            // 
            ColumnDisplayName.HeaderText = "Display Name";
            ColumnDisplayName.MinimumWidth = 6;
            ColumnDisplayName.Name = "ColumnDisplayName";
            ColumnDisplayName.Width = 200;
            // 
            // IsHidden
            // 
            IsHidden.HeaderText = "Is Hidden";
            IsHidden.MinimumWidth = 6;
            IsHidden.Name = "IsHidden";
            IsHidden.Width = 75;
            // 
            // HeaderTooltip
            // 
            HeaderTooltip.HeaderText = "Header Tooltip";
            HeaderTooltip.MinimumWidth = 6;
            HeaderTooltip.Name = "HeaderTooltip";
            HeaderTooltip.Width = 250;
            // 
            // HeaderColor
            // 
            HeaderColor.HeaderText = "Header Color";
            HeaderColor.MinimumWidth = 6;
            HeaderColor.Name = "HeaderColor";
            HeaderColor.Width = 150;
            // 
            // EditHeaderColor
            // 
            EditHeaderColor.HeaderText = "Edit Color";
            EditHeaderColor.MinimumWidth = 6;
            EditHeaderColor.Name = "EditHeaderColor";
            EditHeaderColor.Text = "...";
            EditHeaderColor.UseColumnTextForButtonValue = true;
            EditHeaderColor.Width = 75;
            // 
            // TableDisplaySettingsForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(1151, 415);
            Controls.Add(btnCancel);
            Controls.Add(btnSave);
            Controls.Add(gbColumnDisplaySettings);
            Controls.Add(tbTableDisplayName);
            Controls.Add(lblTableDisplayName);
            Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            MaximumSize = new System.Drawing.Size(1169, 462);
            MinimizeBox = false;
            MinimumSize = new System.Drawing.Size(1169, 462);
            Name = "TableDisplaySettingsForm";
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "Table Display Settings";
            gbColumnDisplaySettings.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)gridViewColumnDisplaySettings).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
