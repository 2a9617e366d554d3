// Stand-in for the Excel object model (Microsoft.Office.Interop.Excel) on this machine, where Excel
// does not exist: a worksheet and its in-memory cell store (a dictionary keyed by row and column),
// row/column formats, hidden rows and columns, widths, protection, selection and frozen panes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    public class Worksheet
    {
        internal const double DefaultColumnWidth = 8.43;

        private readonly Dictionary<(int Row, int Col), Cell> _cells = new Dictionary<(int Row, int Col), Cell>();
        private string _name;
        private XlSheetVisibility _visible = XlSheetVisibility.xlSheetVisible;
        private bool _boundsDirty;
        private int _minRow, _minCol, _maxRow, _maxCol;
        private Range _selection;

        internal Worksheet(Workbook workbook, string name)
        {
            Parent = workbook;
            _name = name;
            Tab = new Tab(this);
            CustomProperties = new CustomProperties();
            ListObjects = new ListObjects(this);
            Range = new RangeIndexer(this);
        }

        // ------------------------------------------------------------------ public object model

        public Application Application => Parent.Application;

        internal Workbook Parent { get; }

        public string Name
        {
            get { return _name; }
            set
            {
                if (string.IsNullOrEmpty(value) || value.Length > 31 || value.IndexOfAny(new[] { ':', '\\', '/', '?', '*', '[', ']' }) >= 0
                    || value.StartsWith("'") || value.EndsWith("'"))
                    throw new COMException("You typed an invalid name for a sheet or chart.", unchecked((int)0x800A03EC));
                Worksheet other = Parent.Worksheets.Find(value);
                if (other != null && other != this)
                    throw new COMException("That name is already taken. Try a different one.", unchecked((int)0x800A03EC));
                _name = value;
                Application.OnChanged();
            }
        }

        /// <summary>Hiding the active sheet activates the next visible one; the last visible sheet cannot be hidden.</summary>
        public XlSheetVisibility Visible
        {
            get { return _visible; }
            set
            {
                if (value == _visible)
                    return;
                if (value != XlSheetVisibility.xlSheetVisible && !Parent.Worksheets.Items.Any(x => x != this && x.IsVisible))
                    throw new COMException("Unable to set the Visible property of the Worksheet class", unchecked((int)0x800A03EC));
                _visible = value;
                if (!IsVisible && Parent.ActiveSheet == this)
                    ActivateNeighbour();
                Application.OnChanged();
            }
        }

        public Tab Tab { get; }

        public CustomProperties CustomProperties { get; }

        public ListObjects ListObjects { get; }

        /// <summary>All cells of the sheet; Cells[row, column] gives one cell.</summary>
        public Range Cells => new Range(this, new Area(1, 1, Area.MaxRows, Area.MaxColumns), RangeKind.Cells);

        public Range Rows => new Range(this, new Area(1, 1, Area.MaxRows, Area.MaxColumns), RangeKind.Rows);

        /// <summary>Range["A1"], Range["A1:B2"] or Range[cell1, cell2].</summary>
        public RangeIndexer Range { get; }

        /// <summary>The rectangle from the first to the last cell holding a value, format, comment or validation.</summary>
        public Range UsedRange
        {
            get
            {
                RecomputeBounds();
                if (_maxRow == 0)
                    return new Range(this, new Area(1, 1, 1, 1), RangeKind.Cells);
                return new Range(this, new Area(_minRow, _minCol, _maxRow, _maxCol), RangeKind.Cells);
            }
        }

        /// <summary>
        /// The sheet's AutoFilter; when the sheet has none, the filter of the table (ListObject)
        /// holding the active cell, as in Excel; null when neither applies.
        /// </summary>
        public AutoFilter AutoFilter
        {
            get
            {
                if (SheetAutoFilter != null)
                    return SheetAutoFilter;
                Range active = ActiveCell;
                ListObject table = ListObjects.Items.FirstOrDefault(x => x.ShowAutoFilter && x.Area.Contains(active.Row, active.Column));
                return table?.AutoFilter;
            }
        }

        /// <summary>Whether locked cells are protected (Protect with Contents true or missing).</summary>
        internal bool ProtectContents { get; private set; }

        public void Protect(object Password = null, object DrawingObjects = null, object Contents = null, object Scenarios = null,
            object UserInterfaceOnly = null, object AllowFormattingCells = null, object AllowFormattingColumns = null,
            object AllowFormattingRows = null, object AllowInsertingColumns = null, object AllowInsertingRows = null,
            object AllowInsertingHyperlinks = null, object AllowDeletingColumns = null, object AllowDeletingRows = null,
            object AllowSorting = null, object AllowFiltering = null, object AllowUsingPivotTables = null)
        {
            // Only Contents is used here. The password and every other option are ignored in this
            // stub, unlike Excel, which keeps the password for Unprotect and honours
            // UserInterfaceOnly and the Allow options.
            ProtectContents = CellValues.IsMissing(Contents) || Convert.ToBoolean(Contents);
        }

        public void Unprotect(object Password = null)
        {
            // The password is ignored, so any password or none removes protection here. Excel, by
            // contrast, refuses a wrong password for a sheet that was protected with one.
            ProtectContents = false;
        }

        /// <summary>Makes this the active sheet of its workbook (and the workbook active); raises SheetActivate.</summary>
        public void Activate()
        {
            if (!IsVisible)
                throw new COMException("Activate method of Worksheet class failed", unchecked((int)0x800A03EC));
            bool changed = Application.ActiveWorkbook != Parent || Parent.ActiveSheet != this;
            Application.ActiveWorkbook = Parent;
            Parent.ActiveSheet = this;
            if (changed)
                Application.RaiseSheetActivate(this);
        }

        /// <summary>Raises SheetBeforeDelete, then removes the sheet; names pointing at it turn into #REF!.</summary>
        public void Delete()
        {
            // This stub never asks for confirmation, even when DisplayAlerts is true, unlike
            // Excel, which then prompts before deleting; the grid control's tab menu asks instead.
            if (!Parent.Worksheets.Items.Contains(this))
                throw new COMException("Object has been deleted.", unchecked((int)0x800A01A8));
            if (!Parent.Worksheets.Items.Any(x => x != this && x.IsVisible))
                throw new COMException("Delete method of Worksheet class failed", unchecked((int)0x800A03EC));

            Application.RaiseSheetBeforeDelete(this);
            bool wasActive = Parent.ActiveSheet == this;
            Worksheet next = wasActive ? Neighbour() : null;
            Parent.Worksheets.Items.Remove(this);
            Parent.Names.SheetDeleted(this);
            IsDeleted = true;
            if (wasActive)
            {
                Parent.ActiveSheet = next;
                Application.RaiseSheetActivate(next);
            }
            else
            {
                Application.OnChanged();
            }
        }

        /// <summary>Removes every AutoFilter criterion and shows all rows; fails when no filter is active.</summary>
        public void ShowAllData()
        {
            var filters = new List<AutoFilter>();
            if (SheetAutoFilter != null && SheetAutoFilter.FilterMode)
                filters.Add(SheetAutoFilter);
            filters.AddRange(ListObjects.Items.Where(x => x.ShowAutoFilter && x.AutoFilter.FilterMode).Select(x => x.AutoFilter));
            if (filters.Count == 0)
                throw new COMException("ShowAllData method of Worksheet class failed", unchecked((int)0x800A03EC));
            foreach (AutoFilter filter in filters)
                filter.ClearCriteria();
        }

        /// <summary>Shows a modal form with the fields of the list row of the active cell.</summary>
        public dynamic ShowDataForm()
        {
            DataForm.ShowFor(this);
            return null;
        }

        // ------------------------------------------------------------------ model state

        internal bool IsDeleted { get; private set; }

        internal bool IsVisible => _visible == XlSheetVisibility.xlSheetVisible;

        internal Dictionary<int, CellStyle> RowStyles { get; } = new Dictionary<int, CellStyle>();

        internal Dictionary<int, CellStyle> ColumnStyles { get; } = new Dictionary<int, CellStyle>();

        internal CellStyle SheetStyle { get; } = new CellStyle();

        internal HashSet<int> HiddenRows { get; } = new HashSet<int>();

        internal HashSet<int> HiddenColumns { get; } = new HashSet<int>();

        internal Dictionary<int, double> ColumnWidths { get; } = new Dictionary<int, double>();

        internal AutoFilter SheetAutoFilter { get; set; }

        internal List<FormatCondition> FormatConditionList { get; } = new List<FormatCondition>();

        internal bool FrozenPanes { get; set; }

        internal int SplitRow { get; set; }

        internal int SplitColumn { get; set; }

        internal int? TabColor { get; set; }

        internal IEnumerable<KeyValuePair<(int Row, int Col), Cell>> AllCells => _cells;

        internal int CellCount => _cells.Count;

        internal object StateLock => Parent.StateLock;

        internal Range Selection
        {
            get { return _selection ?? (_selection = new Range(this, new Area(1, 1, 1, 1), RangeKind.Cells)); }
            set { _selection = value; }
        }

        internal Range ActiveCell
        {
            get
            {
                Area first = Selection.Areas0[0];
                return new Range(this, new Area(first.Row1, first.Col1, first.Row1, first.Col1), RangeKind.Cells);
            }
        }

        internal Cell GetCell(int row, int col)
        {
            lock (StateLock)
            {
                _cells.TryGetValue((row, col), out Cell cell);
                return cell;
            }
        }

        internal Cell GetOrCreateCell(int row, int col)
        {
            lock (StateLock)
            {
                if (!_cells.TryGetValue((row, col), out Cell cell))
                {
                    cell = new Cell();
                    _cells[(row, col)] = cell;
                    if (!_boundsDirty)
                    {
                        if (_maxRow == 0)
                        {
                            _minRow = _maxRow = row;
                            _minCol = _maxCol = col;
                        }
                        else
                        {
                            _minRow = Math.Min(_minRow, row);
                            _maxRow = Math.Max(_maxRow, row);
                            _minCol = Math.Min(_minCol, col);
                            _maxCol = Math.Max(_maxCol, col);
                        }
                    }
                }

                return cell;
            }
        }

        internal void RemoveIfEmpty(int row, int col)
        {
            lock (StateLock)
            {
                if (_cells.TryGetValue((row, col), out Cell cell) && cell.IsEmpty)
                {
                    _cells.Remove((row, col));
                    _boundsDirty = true;
                }
            }
        }

        internal void ReplaceCells(IEnumerable<(int Row, int Col)> removed, IEnumerable<KeyValuePair<(int Row, int Col), Cell>> added)
        {
            lock (StateLock)
            {
                foreach (var key in removed)
                    _cells.Remove(key);
                foreach (var pair in added)
                    _cells[pair.Key] = pair.Value;
                _boundsDirty = true;
            }
        }

        /// <summary>The used rectangle (Row1 = 0 when the sheet is empty).</summary>
        internal (int Row1, int Col1, int Row2, int Col2) UsedBounds
        {
            get
            {
                RecomputeBounds();
                return (_minRow, _minCol, _maxRow, _maxCol);
            }
        }

        private void RecomputeBounds()
        {
            lock (StateLock)
            {
                if (!_boundsDirty)
                    return;
                _minRow = _minCol = int.MaxValue;
                _maxRow = _maxCol = 0;
                foreach (var key in _cells.Keys)
                {
                    _minRow = Math.Min(_minRow, key.Row);
                    _maxRow = Math.Max(_maxRow, key.Row);
                    _minCol = Math.Min(_minCol, key.Col);
                    _maxCol = Math.Max(_maxCol, key.Col);
                }

                if (_maxRow == 0)
                    _minRow = _minCol = 0;
                _boundsDirty = false;
            }
        }

        /// <summary>The stored cells inside the area, found the cheaper way (by coordinates or by scanning the store).</summary>
        internal IEnumerable<KeyValuePair<(int Row, int Col), Cell>> ExistingCells(Area area)
        {
            if (area.CellCount <= _cells.Count)
            {
                for (int r = area.Row1; r <= area.Row2; r++)
                {
                    for (int c = area.Col1; c <= area.Col2; c++)
                    {
                        if (_cells.TryGetValue((r, c), out Cell cell))
                            yield return new KeyValuePair<(int Row, int Col), Cell>((r, c), cell);
                    }
                }
            }
            else
            {
                foreach (var pair in _cells.Where(x => area.Contains(x.Key.Row, x.Key.Col)).OrderBy(x => x.Key.Row).ThenBy(x => x.Key.Col).ToList())
                    yield return pair;
            }
        }

        // ------------------------------------------------------------------ formats

        internal string NumberFormatAt(int row, int col)
        {
            return GetCell(row, col)?.NumberFormat ?? Style(RowStyles, row)?.NumberFormat ?? Style(ColumnStyles, col)?.NumberFormat ?? SheetStyle.NumberFormat ?? "General";
        }

        internal int? InteriorColorAt(int row, int col)
        {
            int? color = GetCell(row, col)?.InteriorColor ?? Style(RowStyles, row)?.InteriorColor ?? Style(ColumnStyles, col)?.InteriorColor ?? SheetStyle.InteriorColor;
            return color == CellStyle.NoFill ? null : color;
        }

        internal int? FontColorAt(int row, int col)
        {
            return GetCell(row, col)?.FontColor ?? Style(RowStyles, row)?.FontColor ?? Style(ColumnStyles, col)?.FontColor ?? SheetStyle.FontColor;
        }

        internal bool LockedAt(int row, int col)
        {
            return GetCell(row, col)?.Locked ?? Style(RowStyles, row)?.Locked ?? Style(ColumnStyles, col)?.Locked ?? SheetStyle.Locked ?? true;
        }

        private CellStyle Style(Dictionary<int, CellStyle> styles, int key)
        {
            lock (StateLock)
            {
                styles.TryGetValue(key, out CellStyle style);
                return style;
            }
        }

        internal double ColumnWidthAt(int col)
        {
            lock (StateLock)
                return ColumnWidths.TryGetValue(col, out double width) ? width : DefaultColumnWidth;
        }

        internal bool IsRowHidden(int row)
        {
            lock (StateLock)
                return HiddenRows.Contains(row);
        }

        internal bool IsColumnHidden(int col)
        {
            lock (StateLock)
                return HiddenColumns.Contains(col);
        }

        // ------------------------------------------------------------------ values

        /// <summary>The value a cell shows (formulas evaluated): double, string, bool or null.</summary>
        internal object ValueAt(int row, int col)
        {
            Cell cell = GetCell(row, col);
            if (cell == null)
                return null;
            if (cell.Formula != null)
                return Formulas.Evaluate(this, cell.Formula, 0);
            return cell.Value;
        }

        internal string TextAt(int row, int col)
        {
            object value = ValueAt(row, col);
            string format = FormatConditionNumberFormat(row, col, value) ?? NumberFormatAt(row, col);
            return CellValues.Display(value, format);
        }

        private string FormatConditionNumberFormat(int row, int col, object value)
        {
            lock (StateLock)
            {
                foreach (FormatCondition condition in FormatConditionList)
                {
                    if (condition.NumberFormatValue != null && condition.Covers(row, col) && condition.IsMet(row, col, value))
                        return condition.NumberFormatValue;
                }
            }

            return null;
        }

        /// <summary>The fill shown in a cell: a met conditional format wins over the cell's own fill.</summary>
        internal int? DisplayInteriorColorAt(int row, int col)
        {
            lock (StateLock)
            {
                foreach (FormatCondition condition in FormatConditionList)
                {
                    if (condition.Interior.ColorValue != null && condition.Covers(row, col) && condition.IsMet(row, col, ValueAt(row, col)))
                        return condition.Interior.ColorValue;
                }
            }

            return InteriorColorAt(row, col);
        }

        /// <summary>Fails as Excel does when a locked cell of a content-protected sheet would change.</summary>
        internal void CheckWritable(IEnumerable<Area> areas)
        {
            if (!ProtectContents)
                return;
            foreach (Area area in areas)
            {
                for (int r = area.Row1; r <= area.Row2; r++)
                {
                    for (int c = area.Col1; c <= area.Col2; c++)
                    {
                        if (LockedAt(r, c))
                            throw new COMException("The cell or chart you're trying to change is on a protected sheet. To make a change, unprotect the sheet.", unchecked((int)0x800A03EC));
                    }
                }
            }
        }

        /// <summary>Writing a single row right below a table makes the table grow by that row, as typing there does in Excel.</summary>
        internal void ExpandTablesFor(Area written)
        {
            // Only a single row written right below a table extends it here. Excel also widens a
            // table when a value is typed in the column just to its right.
            if (written.RowCount != 1)
                return;
            foreach (ListObject table in ListObjects.Items)
            {
                Area area = table.Area;
                if (written.Row1 == area.Row2 + 1 && written.Col1 >= area.Col1 && written.Col1 <= area.Col2)
                    table.Area = new Area(area.Row1, area.Col1, area.Row2 + 1, area.Col2);
            }
        }

        private Worksheet Neighbour()
        {
            List<Worksheet> items = Parent.Worksheets.Items;
            int index = items.IndexOf(this);
            return items.Skip(index + 1).FirstOrDefault(x => x.IsVisible) ?? items.Take(index).LastOrDefault(x => x.IsVisible);
        }

        private void ActivateNeighbour()
        {
            Worksheet next = Neighbour();
            if (next == null)
                return;
            Parent.ActiveSheet = next;
            Application.RaiseSheetActivate(next);
        }
    }

    /// <summary>Worksheet.Range["A1"] / Range[cell1, cell2] (a COM indexed property).</summary>
    public class RangeIndexer
    {
        private readonly Worksheet _sheet;

        internal RangeIndexer(Worksheet sheet)
        {
            _sheet = sheet;
        }

        public Range this[object Cell1, object Cell2 = null]
        {
            get
            {
                Range first = ToRange(Cell1);
                if (CellValues.IsMissing(Cell2))
                    return first;
                Range second = ToRange(Cell2);
                Area a = first.Areas0[0], b = second.Areas0[0];
                return new Range(_sheet, new Area(Math.Min(a.Row1, b.Row1), Math.Min(a.Col1, b.Col1), Math.Max(a.Row2, b.Row2), Math.Max(a.Col2, b.Col2)), RangeKind.Cells);
            }
        }

        private Range ToRange(object reference)
        {
            if (reference is Range range)
                return range;
            Range parsed = Microsoft.Office.Interop.Excel.Range.Parse(_sheet.Parent, reference?.ToString() ?? "", _sheet);
            if (parsed == null)
                throw new COMException("Exception from HRESULT: 0x800A03EC", unchecked((int)0x800A03EC));
            return parsed;
        }
    }

    public class Tab
    {
        private readonly Worksheet _sheet;

        internal Tab(Worksheet sheet)
        {
            _sheet = sheet;
        }

        /// <summary>The tab colour as an OLE colour; false when the tab has none.</summary>
        public dynamic Color
        {
            get { return _sheet.TabColor.HasValue ? (object)_sheet.TabColor.Value : false; }
            set
            {
                _sheet.TabColor = value is bool ? (int?)null : Convert.ToInt32(value);
                _sheet.Application.OnChanged();
            }
        }
    }

    public class CustomProperties : IEnumerable
    {
        internal List<CustomProperty> Items { get; } = new List<CustomProperty>();

        public int Count => Items.Count;

        public CustomProperty Add(string Name, object Value)
        {
            var property = new CustomProperty(Name, Value);
            Items.Add(property);
            return property;
        }

        public IEnumerator GetEnumerator() => Items.ToList().GetEnumerator();
    }

    public class CustomProperty
    {
        internal CustomProperty(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }

        public dynamic Value { get; set; }
    }
}
