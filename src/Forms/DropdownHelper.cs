using SyreRo.Controller;
using SyreRo.Model;
using SyreRo.Model.SheetSettings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;

namespace SyreRo.Forms
{
    /// <summary>
    /// Task pane that shows the validation list of the active cell with a text filter. Picking a
    /// value writes it into that cell, as the in-cell dropdown does. It also serves lists too long
    /// for an in-cell dropdown.
    /// </summary>
    public partial class DropdownHelper : UserControl
    {
        private static Excel.Application XlApplication => Globals.ThisAddIn.Application;
        private static ManagedSheetEntry CurrentManagedSheet => ManagedSheetManager.GetSettings(null);

        /// <summary>
        /// The cell the shown list belongs to; the picked value is written here.
        /// </summary>
        private Excel.Range _targetCell;

        /// <summary>
        /// Set for a column of a multi-column foreign key, whose list depends on the other key
        /// columns of the row and is therefore read anew for every filter.
        /// </summary>
        private ManagedSheetEntry _multiColumnForeignKeySheet;

        /// <summary>
        /// The values of the named validation list last read from the list sheet. They are read
        /// again for another list, after the lists were filled anew (a fill sets a new
        /// ValidationLists map) or on a forced refresh.
        /// </summary>
        private Dictionary<string, string> _validationLists;
        private string _validationListName;
        private List<object> _validationListValues = new List<object>();

        private bool _ignoreFilterChange;

        public DropdownHelper()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the list of the active cell of the managed sheet, with an empty filter. With
        /// forceRefreshFromServer the list is read again even when it is the one already shown,
        /// because its values on the list sheet have just been reloaded from the server.
        /// </summary>
        public void RefreshDropdownHelper(bool forceRefreshFromServer = false)
        {
            _targetCell = null;
            _multiColumnForeignKeySheet = null;
            lblColumn.Text = string.Empty;

            if (forceRefreshFromServer)
                _validationListName = null;

            var se = CurrentManagedSheet;
            var cell = XlApplication.ActiveCell;

            if (!se.IsDummy && se.SchemaInfo != null && cell != null)
            {
                // Sheet column to header index: the internal columns come first.
                int columnId = cell.Column - ApplicationState.ColumnOffsetForInternalColumns - 1;

                if (columnId >= 0 && columnId < se.SchemaInfo.Headers.Count)
                {
                    var header = se.SchemaInfo.Headers[columnId];

                    if (se.SchemaInfo.MultiColumnForeignKeyMetaDataByHeader.ContainsKey(header))
                    {
                        _targetCell = cell;
                        _multiColumnForeignKeySheet = se;
                    }
                    else if (se.ValidationLists != null && se.ValidationLists.ContainsKey(header))
                    {
                        _targetCell = cell;
                        ReadValidationList(se.ValidationLists, se.ValidationLists[header]);
                    }

                    if (_targetCell != null)
                        lblColumn.Text = se.SchemaInfo.GetColumnDisplayNameString(header) ?? header;
                }
            }

            // Clearing the filter must not fill the list a second time.
            _ignoreFilterChange = true;
            tbFilter.Text = string.Empty;
            _ignoreFilterChange = false;

            FillValueList();
        }

        private void ReadValidationList(Dictionary<string, string> validationLists, string validationListName)
        {
            if (validationLists == _validationLists && validationListName == _validationListName)
                return;

            _validationListValues = new List<object>();
            _validationLists = validationLists;
            _validationListName = validationListName;

            // The list is the named range on the validation list sheet that the in-cell dropdown
            // refers to.
            ExcelNameManager nameManager = new ExcelNameManager();
            Excel.Range range = nameManager.GetNameIfExists(validationListName)?.RefersToRange;
            if (range == null)
                return;

            object[,] values = range.ToObjectArray();
            for (int i = 0; i < values.GetLength(0); i++)
                _validationListValues.Add(values[i, 0]);
        }

        /// <summary>
        /// Fills the list box with the values that contain the filter text, ignoring case.
        /// </summary>
        private void FillValueList()
        {
            var filter = tbFilter.Text;
            IEnumerable<object> values;

            if (_targetCell == null)
            {
                values = Enumerable.Empty<object>();
            }
            else if (_multiColumnForeignKeySheet != null)
            {
                values = _multiColumnForeignKeySheet.GetFilteredValidationListFromMultiColumnFK(_targetCell.Row, _targetCell.Column, filter == string.Empty ? null : filter)
                    ?? Enumerable.Empty<object>();
            }
            else
            {
                values = _validationListValues.Where(x => filter == string.Empty || (x?.ToString() ?? string.Empty).ToLowerInvariant().Contains(filter.ToLowerInvariant()));
            }

            lbValues.BeginUpdate();
            lbValues.Items.Clear();
            lbValues.Items.AddRange(values.ToArray());
            lbValues.EndUpdate();
        }

        /// <summary>
        /// Writes the selected value into the cell the list belongs to. Excel then raises its change
        /// event, so the edit is tracked like one made in the cell.
        /// </summary>
        private void WriteSelectedValue()
        {
            if (_targetCell == null || lbValues.SelectedItem == null)
                return;

            _targetCell.Value2 = lbValues.SelectedItem;
        }

        private void tbFilter_TextChanged(object sender, EventArgs e)
        {
            if (_ignoreFilterChange)
                return;

            FillValueList();
        }

        private void lbValues_MouseClick(object sender, MouseEventArgs e)
        {
            // Only a click on an item picks it, not one on the empty area below the items.
            if (lbValues.IndexFromPoint(e.Location) != ListBox.NoMatches)
                WriteSelectedValue();
        }

        private void lbValues_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                WriteSelectedValue();
                e.Handled = true;
            }
        }
    }
}
