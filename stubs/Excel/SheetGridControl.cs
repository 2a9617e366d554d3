// Stand-in for the grid of Excel's window on this machine, where Excel does not exist: shows the
// active sheet of the active workbook of the Excel stand-in (Microsoft.Office.Interop.Excel) in a
// DataGridView - shown texts, fills, font colours, notes (as tool tips), hidden rows and columns,
// column widths, frozen panes - with the sheet tabs below. Editing a cell writes its value through
// the model (raising SheetChange), moving the selection selects the range (SheetSelectionChange),
// clicking a tab activates the sheet (SheetActivate). It redraws when the model changes.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Microsoft.Office.Interop.Excel
{
    public class SheetGridControl : UserControl
    {
        private const int ExtraRows = 100;
        private const int MinimumColumns = 26;

        private readonly Application _application;
        private readonly DataGridView _grid;
        private readonly FlowLayoutPanel _tabs;
        private readonly HashSet<int> _hiddenRowsShown = new HashSet<int>();
        private Worksheet _shown;
        private bool _refreshQueued;
        private bool _syncing;
        private string _tabsKey;
        private int _frozenRow;

        public SheetGridControl(Application app)
        {
            _application = app;

            _grid = new DataGridView
            {
                Dock = DockStyle.Fill,
                VirtualMode = true,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                AllowUserToResizeRows = false,
                AllowUserToOrderColumns = false,
                SelectionMode = DataGridViewSelectionMode.CellSelect,
                EditMode = DataGridViewEditMode.EditOnKeystrokeOrF2,
                RowHeadersWidth = 64,
                ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing,
                ShowCellToolTips = true,
                BackgroundColor = SystemColors.Window,
                GridColor = Color.FromArgb(218, 220, 224)
            };
            _grid.RowTemplate.Height = 20;
            _grid.CellValueNeeded += Grid_CellValueNeeded;
            _grid.CellValuePushed += Grid_CellValuePushed;
            _grid.CellFormatting += Grid_CellFormatting;
            _grid.CellToolTipTextNeeded += Grid_CellToolTipTextNeeded;
            _grid.CellPainting += Grid_CellPainting;
            _grid.CellBeginEdit += Grid_CellBeginEdit;
            _grid.CellEndEdit += (s, e) => _application.IsCellEditing = false;
            _grid.EditingControlShowing += Grid_EditingControlShowing;
            _grid.SelectionChanged += Grid_SelectionChanged;
            _grid.RowPostPaint += Grid_RowPostPaint;
            _grid.ColumnWidthChanged += Grid_ColumnWidthChanged;
            _grid.DataError += (s, e) => e.ThrowException = false;
            _grid.CellMouseClick += Grid_CellMouseClick;

            _tabs = new FlowLayoutPanel
            {
                Dock = DockStyle.Bottom,
                Height = 30,
                WrapContents = false,
                AutoScroll = true,
                BackColor = SystemColors.Control
            };

            Controls.Add(_grid);
            Controls.Add(_tabs);

            _application.Changed += Application_Changed;
            HandleCreated += (s, e) => RefreshView();
            Disposed += (s, e) => _application.Changed -= Application_Changed;
            RefreshView();
        }

        /// <summary>The sheet shown (the active sheet of the active workbook).</summary>
        private Worksheet Sheet => _application.ActiveWorkbook?.ActiveSheet;

        private void Application_Changed()
        {
            if (!IsHandleCreated || IsDisposed)
                return;
            if (_refreshQueued)
                return;
            _refreshQueued = true;
            BeginInvoke((Action)(() =>
            {
                _refreshQueued = false;
                if (!IsDisposed)
                    RefreshView();
            }));
        }

        /// <summary>Redraws the grid and the tabs from the model.</summary>
        public void RefreshView()
        {
            Worksheet sheet = Sheet;
            RefreshTabs();
            _syncing = true;
            try
            {
                if (sheet == null)
                {
                    _grid.RowCount = 0;
                    _grid.ColumnCount = 0;
                    _shown = null;
                    return;
                }

                if (sheet != _shown)
                {
                    _hiddenRowsShown.Clear();
                    _grid.RowCount = 0;
                    _frozenRow = 0;
                    _shown = sheet;
                }

                var used = sheet.UsedBounds;
                int columns, rows;
                List<int> hiddenRows;
                lock (sheet.StateLock)
                {
                    // Only the used rectangle plus a margin is shown: at least 26 columns, five
                    // past the last used or hidden column, and 100 rows past the last used or
                    // hidden row. Excel's grid, by contrast, always runs to its full 16,384
                    // columns and 1,048,576 rows.
                    columns = Math.Max(MinimumColumns, Math.Max(used.Col2, sheet.HiddenColumns.DefaultIfEmpty(0).Max()) + 5);
                    rows = Math.Max(used.Row2, sheet.HiddenRows.DefaultIfEmpty(0).Max()) + ExtraRows;
                    hiddenRows = sheet.HiddenRows.ToList();
                }

                if (_grid.ColumnCount != columns)
                    _grid.ColumnCount = columns;
                if (_grid.RowCount != rows)
                    _grid.RowCount = rows;

                for (int c = 0; c < columns; c++)
                {
                    DataGridViewColumn column = _grid.Columns[c];
                    column.HeaderText = A1.ColumnLetters(c + 1);
                    column.SortMode = DataGridViewColumnSortMode.NotSortable;
                    column.Width = Math.Max(2, (int)Math.Round(sheet.ColumnWidthAt(c + 1) * 7 + 5));
                    column.Visible = !sheet.IsColumnHidden(c + 1);
                }

                foreach (int row in _hiddenRowsShown.Where(r => !sheet.IsRowHidden(r) && r <= rows).ToList())
                {
                    SetRowVisible(row, true);
                    _hiddenRowsShown.Remove(row);
                }

                foreach (int row in hiddenRows.Where(r => r <= rows && !_hiddenRowsShown.Contains(r)).ToList())
                {
                    SetRowVisible(row, false);
                    _hiddenRowsShown.Add(row);
                }

                ApplyFrozenPanes(sheet);
                ShowSelection(sheet);
                _grid.Invalidate();
            }
            finally
            {
                _syncing = false;
            }
        }

        private void SetRowVisible(int row, bool visible)
        {
            try
            {
                _grid.Rows[row - 1].Visible = visible;
            }
            catch (InvalidOperationException)
            {
                // The current row cannot always be hidden; it is hidden on the next redraw.
            }
        }

        private void ApplyFrozenPanes(Worksheet sheet)
        {
            int frozenColumns = sheet.FrozenPanes ? sheet.SplitColumn : 0;
            int frozenRows = sheet.FrozenPanes ? sheet.SplitRow : 0;
            foreach (DataGridViewColumn column in _grid.Columns)
                column.Frozen = false;
            if (frozenColumns > 0 && frozenColumns <= _grid.ColumnCount)
                _grid.Columns[frozenColumns - 1].Frozen = true;
            if (_frozenRow != frozenRows && _frozenRow > 0 && _frozenRow <= _grid.RowCount)
                _grid.Rows[_frozenRow - 1].Frozen = false;
            if (frozenRows > 0 && frozenRows <= _grid.RowCount)
                _grid.Rows[frozenRows - 1].Frozen = true;
            _frozenRow = frozenRows;
        }

        private void ShowSelection(Worksheet sheet)
        {
            Range selection = sheet.Selection;
            Area first = selection.Areas0[0];
            if (first.Row1 > _grid.RowCount || first.Col1 > _grid.ColumnCount)
                return;
            if (_grid.IsCurrentCellInEditMode || GridSelection().SequenceEqual(selection.Areas0))
                return;

            try
            {
                DataGridViewCell current = _grid[first.Col1 - 1, first.Row1 - 1];
                if (current.Visible && _grid.CurrentCell != current)
                    _grid.CurrentCell = current;
                _grid.ClearSelection();
                foreach (Area a in selection.Areas0)
                {
                    // An area of more than 20,000 cells is not highlighted here. Only the first
                    // cell of the first area is selected for it, unlike Excel, which highlights
                    // the whole range.
                    if (a.CellCount > 20000)
                    {
                        if (current.Visible)
                            current.Selected = true;
                        continue;
                    }

                    for (int r = a.Row1; r <= Math.Min(a.Row2, _grid.RowCount); r++)
                    {
                        for (int c = a.Col1; c <= Math.Min(a.Col2, _grid.ColumnCount); c++)
                        {
                            DataGridViewCell cell = _grid[c - 1, r - 1];
                            if (cell.Visible)
                                cell.Selected = true;
                        }
                    }
                }
            }
            catch (InvalidOperationException)
            {
                // The grid refuses to move while it is busy; the next redraw shows the selection.
            }
        }

        private void RefreshTabs()
        {
            Workbook workbook = _application.ActiveWorkbook;
            List<Worksheet> sheets = workbook == null ? new List<Worksheet>() : workbook.Worksheets.Items.Where(x => x.IsVisible).ToList();
            string key = string.Join("\u0001", sheets.Select(x => x.Name + "\u0002" + (x == workbook.ActiveSheet) + "\u0002" + x.TabColor));
            if (key == _tabsKey)
                return;
            _tabsKey = key;

            _tabs.SuspendLayout();
            foreach (Control control in _tabs.Controls.Cast<Control>().ToList())
                control.Dispose();
            _tabs.Controls.Clear();
            foreach (Worksheet sheet in sheets)
            {
                bool active = sheet == workbook.ActiveSheet;
                var tab = new Button
                {
                    Text = sheet.Name,
                    AutoSize = true,
                    FlatStyle = FlatStyle.Flat,
                    Height = 24,
                    Margin = new Padding(1, 2, 1, 2),
                    BackColor = active ? SystemColors.Window : SystemColors.Control,
                    Font = new System.Drawing.Font(base.Font, active ? FontStyle.Bold : FontStyle.Regular),
                    Tag = sheet
                };
                if (sheet.TabColor.HasValue)
                {
                    tab.FlatAppearance.BorderColor = ColorTranslator.FromOle(sheet.TabColor.Value);
                    tab.FlatAppearance.BorderSize = 2;
                }

                tab.Click += Tab_Click;
                tab.MouseUp += Tab_MouseUp;
                _tabs.Controls.Add(tab);
            }

            _tabs.ResumeLayout();
        }

        private void Tab_Click(object sender, EventArgs e)
        {
            var sheet = (Worksheet)((Control)sender).Tag;
            if (_grid.IsCurrentCellInEditMode)
                _grid.EndEdit();
            try
            {
                sheet.Activate();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "Microsoft Excel", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>Right-click on a tab activates the sheet and offers to delete it, as in Excel.</summary>
        private void Tab_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right)
                return;
            var tab = (Control)sender;
            var sheet = (Worksheet)tab.Tag;
            Tab_Click(sender, EventArgs.Empty);
            var menu = new ContextMenuStrip();
            // The tab menu offers only Delete, unlike the sheet-tab menu in Excel, which also
            // offers inserting, renaming, moving, copying and hiding sheets.
            menu.Items.Add("Delete", null, (s, args) =>
            {
                if (_application.DisplayAlerts && MessageBox.Show(this, "Microsoft Excel will permanently delete this sheet. Do you want to continue?",
                        "Microsoft Excel", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) != DialogResult.OK)
                    return;
                try
                {
                    sheet.Delete();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, ex.Message, "Microsoft Excel", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            });
            menu.Closed += (s, args) => BeginInvoke((Action)menu.Dispose);
            menu.Show(tab, e.Location);
        }

        private void Grid_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            Worksheet sheet = Sheet;
            if (sheet != null)
                e.Value = sheet.TextAt(e.RowIndex + 1, e.ColumnIndex + 1);
        }

        private void Grid_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            Worksheet sheet = Sheet;
            if (sheet == null || e.RowIndex < 0 || e.ColumnIndex < 0)
                return;
            int? fill = sheet.DisplayInteriorColorAt(e.RowIndex + 1, e.ColumnIndex + 1);
            if (fill.HasValue)
                e.CellStyle.BackColor = ColorTranslator.FromOle(fill.Value);
            int? font = sheet.FontColorAt(e.RowIndex + 1, e.ColumnIndex + 1);
            if (font.HasValue)
                e.CellStyle.ForeColor = ColorTranslator.FromOle(font.Value);
            if (sheet.ValueAt(e.RowIndex + 1, e.ColumnIndex + 1) is double)
                e.CellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
        }

        private void Grid_CellToolTipTextNeeded(object sender, DataGridViewCellToolTipTextNeededEventArgs e)
        {
            Worksheet sheet = Sheet;
            if (sheet == null || e.RowIndex < 0 || e.ColumnIndex < 0)
                return;
            Comment comment = sheet.GetCell(e.RowIndex + 1, e.ColumnIndex + 1)?.Comment;
            if (comment != null)
                e.ToolTipText = comment.Text();
        }

        private void Grid_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            Worksheet sheet = Sheet;
            if (sheet == null || e.RowIndex < 0 || e.ColumnIndex < 0 || sheet.GetCell(e.RowIndex + 1, e.ColumnIndex + 1)?.Comment == null)
                return;
            e.Paint(e.CellBounds, DataGridViewPaintParts.All);
            Rectangle b = e.CellBounds;
            e.Graphics.FillPolygon(Brushes.Red, new[] { new Point(b.Right - 7, b.Top + 1), new Point(b.Right - 1, b.Top + 1), new Point(b.Right - 1, b.Top + 7) });
            e.Handled = true;
        }

        private void Grid_RowPostPaint(object sender, DataGridViewRowPostPaintEventArgs e)
        {
            string number = (e.RowIndex + 1).ToString();
            var bounds = new Rectangle(e.RowBounds.Left, e.RowBounds.Top, _grid.RowHeadersWidth - 4, e.RowBounds.Height);
            TextRenderer.DrawText(e.Graphics, number, _grid.RowHeadersDefaultCellStyle.Font ?? _grid.Font, bounds, SystemColors.ControlText,
                TextFormatFlags.VerticalCenter | TextFormatFlags.Right);
        }

        private void Grid_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            Worksheet sheet = Sheet;
            if (sheet == null)
            {
                e.Cancel = true;
                return;
            }

            if (sheet.ProtectContents && sheet.LockedAt(e.RowIndex + 1, e.ColumnIndex + 1))
            {
                e.Cancel = true;
                MessageBox.Show(this, "The cell or chart you're trying to change is on a protected sheet. To make a change, unprotect the sheet.",
                    "Microsoft Excel", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            _application.IsCellEditing = true;
        }

        private void Grid_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            Worksheet sheet = Sheet;
            DataGridViewCell cell = _grid.CurrentCell;
            if (sheet == null || cell == null || !(e.Control is TextBox box))
                return;
            Cell stored = sheet.GetCell(cell.RowIndex + 1, cell.ColumnIndex + 1);
            if (stored?.Formula != null)
                box.Text = stored.Formula;
        }

        /// <summary>The user's input is written to the cell as typed input; SheetChange follows.</summary>
        private void Grid_CellValuePushed(object sender, DataGridViewCellValueEventArgs e)
        {
            _application.IsCellEditing = false;
            Worksheet sheet = Sheet;
            if (sheet == null)
                return;
            string text = e.Value?.ToString() ?? "";
            if (text == sheet.TextAt(e.RowIndex + 1, e.ColumnIndex + 1) && sheet.GetCell(e.RowIndex + 1, e.ColumnIndex + 1)?.Formula == null)
                return;

            WriteAsUser(sheet, e.RowIndex + 1, e.ColumnIndex + 1, text);
        }

        /// <summary>
        /// Writes typed input to a cell. As in Excel, a value that is not in the cell's validation
        /// list is refused when the list's alert style is Stop.
        /// </summary>
        private void WriteAsUser(Worksheet sheet, int row, int col, string text)
        {
            ValidationRule rule = sheet.GetCell(row, col)?.Validation;
            // This stub refuses typed input only under list rules with the Stop style. Excel also
            // refuses input that breaks whole-number, decimal, date, time, text-length and custom
            // rules with that style.
            if (rule != null && text.Length > 0 && rule.Type == (int)XlDVType.xlValidateList && rule.AlertStyle == (int)XlDVAlertStyle.xlValidAlertStop
                && !Validation.ListItems(sheet, rule).Any(x => string.Equals(x, text, StringComparison.CurrentCultureIgnoreCase)))
            {
                MessageBox.Show(this, "This value doesn't match the data validation restrictions defined for this cell.", "Microsoft Excel",
                    MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return;
            }

            try
            {
                var cell = new Range(sheet, new Area(row, col, row, col), RangeKind.Cells);
                cell.Value2 = text.Length == 0 ? null : text;
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "Microsoft Excel", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>Right-click on a cell with an in-cell dropdown list offers the list's entries.</summary>
        private void Grid_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            Worksheet sheet = Sheet;
            if (e.Button != MouseButtons.Right || sheet == null || e.RowIndex < 0 || e.ColumnIndex < 0)
                return;
            ValidationRule rule = sheet.GetCell(e.RowIndex + 1, e.ColumnIndex + 1)?.Validation;
            if (rule == null || rule.Type != (int)XlDVType.xlValidateList || !rule.InCellDropdown)
                return;
            if (sheet.ProtectContents && sheet.LockedAt(e.RowIndex + 1, e.ColumnIndex + 1))
                return;

            _grid.CurrentCell = _grid[e.ColumnIndex, e.RowIndex];
            // Excel opens an in-cell list from a dropdown arrow beside the selected cell. Here a
            // right-click menu stands in for it, and it lists no more than the first 1000 entries.
            var menu = new ContextMenuStrip();
            foreach (string item in Validation.ListItems(sheet, rule).Take(1000))
            {
                string value = item;
                menu.Items.Add(value.Length == 0 ? "(empty)" : value, null, (s, args) => WriteAsUser(sheet, e.RowIndex + 1, e.ColumnIndex + 1, value));
            }

            menu.Closed += (s, args) => BeginInvoke((Action)menu.Dispose);
            Rectangle bounds = _grid.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, false);
            menu.Show(_grid, new Point(bounds.Left, bounds.Bottom));
        }

        /// <summary>Moving the selection selects the cells in the model; SheetSelectionChange follows.</summary>
        private void Grid_SelectionChanged(object sender, EventArgs e)
        {
            Worksheet sheet = Sheet;
            if (_syncing || sheet == null || sheet != _shown || _grid.SelectedCells.Count == 0)
                return;
            if (!_grid.ContainsFocus)
            {
                // The grid moved its selection by itself (e.g. when first shown): show the model's again.
                Application_Changed();
                return;
            }

            List<Area> areas = GridSelection();
            Range selection = sheet.Selection;
            if (selection.Areas0.SequenceEqual(areas))
                return;
            try
            {
                new Range(sheet, areas, RangeKind.Cells).Select();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "Microsoft Excel", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>The grid's selected cells as areas, the one holding the current cell first.</summary>
        private List<Area> GridSelection()
        {
            var cells = _grid.SelectedCells.Cast<DataGridViewCell>().Select(x => (Row: x.RowIndex + 1, Col: x.ColumnIndex + 1)).ToList();
            var areas = new List<Area>();
            if (cells.Count == 0)
                return areas;
            int r1 = cells.Min(x => x.Row), r2 = cells.Max(x => x.Row), c1 = cells.Min(x => x.Col), c2 = cells.Max(x => x.Col);
            if ((long)(r2 - r1 + 1) * (c2 - c1 + 1) == cells.Count)
            {
                areas.Add(new Area(r1, c1, r2, c2));
            }
            else
            {
                foreach (var row in cells.GroupBy(x => x.Row).OrderBy(x => x.Key))
                {
                    List<int> cols = row.Select(x => x.Col).OrderBy(x => x).ToList();
                    int start = cols[0], previous = cols[0];
                    foreach (int col in cols.Skip(1).Concat(new[] { int.MaxValue }))
                    {
                        if (col == previous + 1)
                        {
                            previous = col;
                            continue;
                        }

                        areas.Add(new Area(row.Key, start, row.Key, previous));
                        start = previous = col;
                    }
                }
            }

            DataGridViewCell current = _grid.CurrentCell;
            if (current != null)
            {
                int index = areas.FindIndex(a => a.Contains(current.RowIndex + 1, current.ColumnIndex + 1));
                if (index > 0)
                {
                    Area active = areas[index];
                    areas.RemoveAt(index);
                    areas.Insert(0, active);
                }
            }

            return areas;
        }

        private void Grid_ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
        {
            Worksheet sheet = Sheet;
            if (_syncing || sheet == null)
                return;
            lock (sheet.StateLock)
                sheet.ColumnWidths[e.Column.Index + 1] = Math.Max(0, (e.Column.Width - 5) / 7.0);
        }
    }
}
