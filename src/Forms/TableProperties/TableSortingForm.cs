/*
 * Shows a table's stored column sort order in an editable grid, lets the user reorder rows by drag
 * and drop or remove them from a context menu, and writes the result back as per-column extended
 * properties. The constructor fills both combo columns and loads the stored sorting in SortIndex
 * order. On save, IsValidSortingGrid turns the rows into a column-name-to-value map, and
 * btnSave_Click compares that map with SchemaInfo.ColumnSorting to decide which properties to add,
 * change or clear. The drag handlers share the drag-box and row-index fields, and the context menu
 * relies on RowIndex being set by the right-click handler.
 */
using SyreRo.DataAccess;
using SyreRo.Model;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace SyreRo.Forms.TableProperties
{
    public partial class TableSortingForm : Form
    {
        /// <summary>
        /// Drag state: MouseDown sets the box and source row, and DragOver and DragDrop set the
        /// target row.
        /// </summary>
        private Rectangle dragBoxFromMouseDown;
        private int rowIndexFromMouseDown;
        private int rowIndexOfItemUnderMouseToDrop;

        public TableSortingForm()
        {
            InitializeComponent();
        }

        public TableSortingForm
        (
            MdmConnection connection,
            string database,
            string table,
            SchemaInformation schemaInfo
        )
        : this()
        {
            Connection = connection;
            Database = database;
            Table = table;
            SchemaInfo = schemaInfo;

            // The leading empty entry lets a row be blanked, and blank rows are skipped on save;
            // columns without a display name appear under their raw header.
            ColumnName.DataSource = SchemaInfo.Headers.Select(x => SchemaInfo.ColumnDisplayNames.ContainsKey(x) ? SchemaInfo.ColumnDisplayNames[x] : x).Prepend(string.Empty).ToList();
            SortDirection.DataSource = SortingDirection.Names;
            ColumnDisplayNameByColumnName = SchemaInfo.ColumnDisplayNames;


            // Without the permission, both the grid and Save are disabled, so the form is
            // read-only.
            var permissionsGiven = SchemaInfo.HasTablePermission(Permissions.Internal.CanCrudExtendedProperties);

            gridViewSorting.Enabled = permissionsGiven;
            btnSave.Enabled = permissionsGiven;

            // Rows are added in SortIndex order, so grid position matches stored priority; saving
            // writes the 1-based row position back.
            foreach (InternalSortInfo sortingInfo in SchemaInfo.GetColumnSorting().OrderBy(x => x.SortIndex))
            {
                string columnName = sortingInfo.ColumnName;
                string columnDisplayName = ColumnDisplayNameByColumnName.ContainsKey(columnName) ? ColumnDisplayNameByColumnName[columnName] : columnName;

                gridViewSorting.Rows.Add(columnDisplayName, sortingInfo.SortOrderDisplayName);
            }
        }

        public MdmConnection Connection { get; set; }

        public string Database { get; set; }

        public string Table { get; set; }

        public SchemaInformation SchemaInfo { get; set; }

        public Dictionary<string, string> ColumnDisplayNameByColumnName { get; set; }

        /// <summary>
        /// Row chosen by the last right-click; the context menu removes this row.
        /// </summary>
        public int RowIndex { get; set; }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // On invalid rows, all collected errors are shown and the dialog stays open.
            if (!IsValidSortingGrid(out string errorMessageString, out IDictionary<string, string> sortingInfo))
            {
                MessageBox.Show(errorMessageString, "Invalid Sorting", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            IExtendedPropertyProvider providerForExtendedProperties = null;
            try
            {
                providerForExtendedProperties = ProviderInstanceCreator.CreateExtendedPropertyProvider(Connection, Database);

                // Columns that had sorting stored but no longer appear in the grid get an empty
                // value with the flag set to true.
                foreach (string columnName in SchemaInfo.ColumnSorting.Keys.Except(sortingInfo.Keys))
                {
                    providerForExtendedProperties.CrudExtendedProperty
                    (
                        SchemaInfo.SchemaName,
                        SchemaInfo.TableName,
                        SchemaInfo.ObjectType,
                        columnName,
                        InternalExtendedProperties.Sorting.Name,
                        string.Empty,
                        true
                    );

                }

                // New columns are written with the flag false and changed values with the flag
                // true; columns whose value is unchanged get no call.
                foreach (string columnName in sortingInfo.Keys)
                {
                    if (!SchemaInfo.ColumnSorting.ContainsKey(columnName))
                    {
                        providerForExtendedProperties.CrudExtendedProperty
                        (
                            SchemaInfo.SchemaName,
                            SchemaInfo.TableName,
                            SchemaInfo.ObjectType,
                            columnName,
                            InternalExtendedProperties.Sorting.Name,
                            sortingInfo[columnName],
                            false
                        );

                    }
                    else if (sortingInfo[columnName] != SchemaInfo.ColumnSorting[columnName])
                    {
                        providerForExtendedProperties.CrudExtendedProperty
                        (
                            SchemaInfo.SchemaName,
                            SchemaInfo.TableName,
                            SchemaInfo.ObjectType,
                            columnName,
                            InternalExtendedProperties.Sorting.Name,
                            sortingInfo[columnName],
                            true
                        );
                    }
                }
            }
            catch (Exception)
            {
                MessageBox.Show("Something went wrong while saving the filter changes.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // The dialog stays open with the edits, so the caller does not reload as if they were saved.
                return;
            }
            finally
            {
                // Runs on success and failure alike, and is skipped if provider creation threw.
                providerForExtendedProperties?.Dispose();
            }

            // Reached only after every write succeeded; setting it closes the modal dialog with
            // OK.
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Builds the map from column name to stored value and returns false with a newline-joined
        /// message if any row is invalid; every row is checked, so all problems are reported at
        /// once.
        /// </summary>
        private bool IsValidSortingGrid(out string errorMessage, out IDictionary<string, string> sortingInfo)
        {
            sortingInfo = new Dictionary<string, string>();
            var errorMessageStrings = new List<string>();

            for (int i = 0; i < gridViewSorting.Rows.Count; i++)
            {
                string columnDisplayName = gridViewSorting.Rows[i].Cells["ColumnName"].Value?.ToString();
                string sortOrder = gridViewSorting.Rows[i].Cells["SortDirection"].Value?.ToString();

                // Unnamed rows, including the new-row placeholder, are ignored even when a
                // direction is set.
                if (string.IsNullOrEmpty(columnDisplayName))
                {
                    continue;
                }

                // Maps the display name back to the column name by first value match; with no
                // match, the key is null and the display name itself is used.
                string columnName = ColumnDisplayNameByColumnName.FirstOrDefault(x => x.Value == columnDisplayName).Key ?? columnDisplayName;

                // Duplicates are caught after mapping, so two rows naming the same column are
                // rejected.
                if (sortingInfo.ContainsKey(columnName))
                {
                    errorMessageStrings.Add("Sorting on column " + columnDisplayName + " more than once not allowed.");
                }
                else if (string.IsNullOrEmpty(sortOrder))
                {
                    errorMessageStrings.Add("Sort Direction on column " + columnDisplayName + " not specified.");
                }
                else
                {
                    // With exactly one grid row, only the direction is stored; otherwise the
                    // separator and 1-based row position are appended, so a direction d in row
                    // index 2 becomes d, separator, 3.
                    sortingInfo.Add(columnName, gridViewSorting.Rows.Count == 1 ? sortOrder : $"{sortOrder}{InternalExtendedProperties.Sorting.Separator}{i + 1}");
                }

            }

            errorMessage = errorMessageStrings.Count > 0 ? string.Join(Environment.NewLine, errorMessageStrings) : string.Empty;

            return errorMessageStrings.Count == 0;
        }

        private void gridViewSorting_CellMouseUp(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right && e.RowIndex >= 0)
            {
                gridViewSorting.Rows[e.RowIndex].Selected = true;
                RowIndex = e.RowIndex;
                // Moves the current cell to the Sort Direction column of the clicked row.
                gridViewSorting.CurrentCell = gridViewSorting.Rows[e.RowIndex].Cells[1];
                cmRemoveRow.Show(gridViewSorting, e.Location);
                cmRemoveRow.Show(Cursor.Position);
            }
        }

        private void cmRemoveRow_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // The new-row placeholder cannot be removed, so it is left alone.
            if (!gridViewSorting.Rows[RowIndex].IsNewRow)
                gridViewSorting.Rows.RemoveAt(RowIndex);
        }

        private void gridViewSorting_MouseMove(object sender, MouseEventArgs e)
        {
            if ((e.Button & MouseButtons.Left) == MouseButtons.Left)
            {
                // A drag starts only once the pointer leaves the small box around the press point;
                // an empty box means the press was not on a draggable row.
                if (dragBoxFromMouseDown != Rectangle.Empty && !dragBoxFromMouseDown.Contains(e.X, e.Y))
                {
                    DragDropEffects dropEffect = gridViewSorting.DoDragDrop(gridViewSorting.Rows[rowIndexFromMouseDown], DragDropEffects.Move);
                }
            }
        }

        private void gridViewSorting_MouseDown(object sender, MouseEventArgs e)
        {
            // Get the index of the item the mouse is below.
            rowIndexFromMouseDown = gridViewSorting.HitTest(e.X, e.Y).RowIndex;

            // -1 means the press hit no row, and RowCount - 1 is the new-row placeholder, which
            // cannot be dragged.
            if (rowIndexFromMouseDown != -1 && rowIndexFromMouseDown != gridViewSorting.RowCount - 1)
            {
                // Remember the point where the mouse down occurred.
                // The DragSize indicates the size that the mouse can move
                // before a drag event should be started.
                Size dragSize = SystemInformation.DragSize;

                // Create a rectangle using the DragSize, with the mouse position being
                // at the center of the rectangle.
                dragBoxFromMouseDown = new Rectangle
                (
                    new Point(e.X - (dragSize.Width / 2), e.Y - (dragSize.Height / 2)),
                    dragSize
                );
            }
            else
                // Reset the rectangle if the mouse is not over a row of the grid.
                dragBoxFromMouseDown = Rectangle.Empty;
        }

        /// <summary>
        /// With rows A, B, C and the placeholder, dragging A over C allows Move; hovering over A
        /// itself, the placeholder or outside any row gives None.
        /// </summary>
        private void gridViewSorting_DragOver(object sender, DragEventArgs e)
        {
            // Compute the location of the mouse pointer.
            Point clientPoint = gridViewSorting.PointToClient(new Point(e.X, e.Y));

            // Get the row index of the item the mouse is below.
            rowIndexOfItemUnderMouseToDrop = gridViewSorting.HitTest(clientPoint.X, clientPoint.Y).RowIndex;

            // Allow a move only over another existing row.
            e.Effect = rowIndexOfItemUnderMouseToDrop != -1 && rowIndexFromMouseDown != rowIndexOfItemUnderMouseToDrop && !(rowIndexOfItemUnderMouseToDrop >= gridViewSorting.RowCount - 1) ? DragDropEffects.Move : DragDropEffects.None;
        }

        private void gridViewSorting_DragDrop(object sender, DragEventArgs e)
        {
            // Compute the location of the mouse pointer.
            Point clientPoint = gridViewSorting.PointToClient(new Point(e.X, e.Y));

            // Get the row index of the item the mouse is below. 
            rowIndexOfItemUnderMouseToDrop = gridViewSorting.HitTest(clientPoint.X, clientPoint.Y).RowIndex;

            // If the drag operation was a move then initiate the drop.
            if (e.Effect == DragDropEffects.Move)
            {
                // Removing first shifts later rows up, so the target index then marks the final
                // position: dragging A (0) onto C (2) gives B, C, A, and C (2) onto A (0) gives C,
                // A, B.
                var droppedRow = e.Data.GetData(typeof(DataGridViewRow)) as DataGridViewRow;
                gridViewSorting.Rows.RemoveAt(rowIndexFromMouseDown);
                gridViewSorting.Rows.Insert(rowIndexOfItemUnderMouseToDrop, droppedRow);
            }
        }
    }
}
