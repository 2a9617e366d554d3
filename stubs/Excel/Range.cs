// Stand-in for the Excel object model (Microsoft.Office.Interop.Excel) on this machine, where Excel
// does not exist: a range of cells on a worksheet (one or more rectangular areas), reading and
// writing values, formulas and formats, and the range operations the add-in calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>How a range counts, indexes and enumerates: by cell, by row or by column.</summary>
    internal enum RangeKind
    {
        Cells,
        Rows,
        Columns
    }

    public class Range : IEnumerable
    {
        internal Range(Worksheet sheet, Area area, RangeKind kind)
            : this(sheet, new[] { area }, kind)
        {
        }

        internal Range(Worksheet sheet, IEnumerable<Area> areas, RangeKind kind)
        {
            Sheet = sheet;
            Areas0 = areas.ToArray();
            Kind = kind;
        }

        internal Worksheet Sheet { get; }

        internal Area[] Areas0 { get; }

        internal RangeKind Kind { get; }

        // ------------------------------------------------------------------ navigation

        public Application Application => Sheet.Application;

        public Worksheet Worksheet => Sheet;

        public int Row => Areas0[0].Row1;

        public int Column => Areas0[0].Col1;

        /// <summary>Cells: all cells of all areas; Rows/Columns: the rows or columns of the first area.</summary>
        public int Count
        {
            get
            {
                switch (Kind)
                {
                    case RangeKind.Rows:
                        return Areas0[0].RowCount;
                    case RangeKind.Columns:
                        return Areas0[0].ColumnCount;
                    default:
                        return checked((int)Areas0.Sum(x => x.CellCount));
                }
            }
        }

        public Range Cells => new Range(Sheet, Areas0, RangeKind.Cells);

        public Range Rows => new Range(Sheet, Areas0, RangeKind.Rows);

        public Range Columns => new Range(Sheet, Areas0, RangeKind.Columns);

        public Range EntireRow => new Range(Sheet, Areas0.Select(x => new Area(x.Row1, 1, x.Row2, Area.MaxColumns)), RangeKind.Rows);

        public Range EntireColumn => new Range(Sheet, Areas0.Select(x => new Area(1, x.Col1, Area.MaxRows, x.Col2)), RangeKind.Columns);

        public Areas Areas => new Areas(this);

        /// <summary>
        /// Cells[row, column] relative to the top-left cell; with one index, the n-th cell, row or
        /// column depending on whether this is a Cells, Rows or Columns range.
        /// </summary>
        public dynamic this[object RowIndex, object ColumnIndex = null]
        {
            get
            {
                Area a = Areas0[0];
                if (CellValues.IsMissing(ColumnIndex))
                {
                    if (Kind == RangeKind.Rows)
                    {
                        int row = a.Row1 + ToIndex(RowIndex) - 1;
                        return new Range(Sheet, new Area(row, a.Col1, row, a.Col2), RangeKind.Rows);
                    }

                    if (Kind == RangeKind.Columns)
                    {
                        int col = a.Col1 + ToColumnIndex(RowIndex) - 1;
                        return new Range(Sheet, new Area(a.Row1, col, a.Row2, col), RangeKind.Columns);
                    }

                    int n = ToIndex(RowIndex) - 1;
                    int r = a.Row1 + n / a.ColumnCount, c = a.Col1 + n % a.ColumnCount;
                    return new Range(Sheet, new Area(r, c, r, c), RangeKind.Cells);
                }

                int cellRow = a.Row1 + ToIndex(RowIndex) - 1;
                int cellCol = a.Col1 + ToColumnIndex(ColumnIndex) - 1;
                return new Range(Sheet, new Area(cellRow, cellCol, cellRow, cellCol), RangeKind.Cells);
            }
        }

        /// <summary>Address[RowAbsolute, ColumnAbsolute, ReferenceStyle, External, RelativeTo].</summary>
        public AddressIndexer Address => new AddressIndexer(this);

        /// <summary>
        /// ReferenceStyle, External and RelativeTo are taken but never used, so the result is
        /// always an A1 address without a workbook or sheet prefix. Unlike Excel, xlR1C1 does not
        /// produce an R1C1 address, External true adds no workbook and sheet name, and RelativeTo
        /// has no effect.
        /// </summary>
        public string get_Address(object RowAbsolute = null, object ColumnAbsolute = null, XlReferenceStyle ReferenceStyle = XlReferenceStyle.xlA1, object External = null, object RelativeTo = null)
        {
            bool rowAbs = CellValues.IsMissing(RowAbsolute) || Convert.ToBoolean(RowAbsolute);
            bool colAbs = CellValues.IsMissing(ColumnAbsolute) || Convert.ToBoolean(ColumnAbsolute);
            return string.Join(",", Areas0.Select(x => A1.Format(x, rowAbs, colAbs)));
        }

        // ------------------------------------------------------------------ values

        /// <summary>The value (dates as DateTime); a 1-based object[,] for a multi-cell range.</summary>
        public dynamic Value
        {
            get
            {
                return Read((r, c) =>
                {
                    object value = Sheet.ValueAt(r, c);
                    if (value is double d && CellValues.IsDateFormat(Sheet.NumberFormatAt(r, c)) && d >= -657434 && d <= 2958465)
                        return DateTime.FromOADate(d);
                    return value;
                });
            }
            set { Write(value); }
        }

        /// <summary>The value (dates as serial numbers); a 1-based object[,] for a multi-cell range.</summary>
        public dynamic Value2
        {
            get { return Read(Sheet.ValueAt); }
            set { Write(value); }
        }

        /// <summary>Formulas as text, constants as typed; a 1-based object[,] for a multi-cell range.</summary>
        public dynamic Formula
        {
            get { return Read((r, c) => CellValues.FormulaText(Sheet.GetCell(r, c))); }
            set { Write(value); }
        }

        private object Read(Func<int, int, object> reader)
        {
            Area a = Areas0[0];
            if (a.RowCount == 1 && a.ColumnCount == 1)
                return reader(a.Row1, a.Col1);

            var result = (object[,])Array.CreateInstance(typeof(object), new[] { a.RowCount, a.ColumnCount }, new[] { 1, 1 });
            for (int i = 0; i < a.RowCount; i++)
            {
                for (int j = 0; j < a.ColumnCount; j++)
                    result[i + 1, j + 1] = reader(a.Row1 + i, a.Col1 + j);
            }

            return result;
        }

        /// <summary>
        /// Writes a scalar to every cell, or a 2-D (or 1-D, as one row) array from the top-left cell
        /// of each area; cells beyond the array get #N/A, a one-row or one-column array repeats.
        /// Raises SheetChange.
        /// </summary>
        private void Write(object value)
        {
            Sheet.CheckWritable(Areas0);
            foreach (Area a in Areas0)
            {
                if (value is Array array && (array.Rank == 2 || array.Rank == 1))
                {
                    bool twoDimensional = array.Rank == 2;
                    int rows = twoDimensional ? array.GetLength(0) : 1;
                    int cols = twoDimensional ? array.GetLength(1) : array.GetLength(0);
                    int lb0 = array.GetLowerBound(0), lb1 = twoDimensional ? array.GetLowerBound(1) : 0;
                    for (int i = 0; i < a.RowCount; i++)
                    {
                        int ai = rows == 1 ? 0 : i;
                        for (int j = 0; j < a.ColumnCount; j++)
                        {
                            int aj = cols == 1 ? 0 : j;
                            object item;
                            if (ai >= rows || aj >= cols)
                                item = "#N/A";
                            else
                                item = twoDimensional ? array.GetValue(lb0 + ai, lb1 + aj) : array.GetValue(lb0 + aj);
                            SetCell(a.Row1 + i, a.Col1 + j, item);
                        }
                    }
                }
                else
                {
                    for (int r = a.Row1; r <= a.Row2; r++)
                    {
                        for (int c = a.Col1; c <= a.Col2; c++)
                            SetCell(r, c, value);
                    }
                }
            }

            Sheet.ExpandTablesFor(Areas0[0]);
            Application.RaiseSheetChange(Sheet, new Range(Sheet, Areas0, RangeKind.Cells));
        }

        private void SetCell(int row, int col, object value)
        {
            Cell existing = Sheet.GetCell(row, col);
            if (existing == null && CellValues.IsMissing(value))
                return;
            string format = Sheet.NumberFormatAt(row, col);
            Cell cell = existing ?? Sheet.GetOrCreateCell(row, col);
            CellValues.Assign(cell, value, format);
            Sheet.RemoveIfEmpty(row, col);
        }

        // ------------------------------------------------------------------ formats

        public dynamic NumberFormat
        {
            get { return Uniform(Sheet.NumberFormatAt); }
            set
            {
                string format = value?.ToString() ?? "General";
                SetStyle(s => s.NumberFormat = format, s => s.NumberFormat = null);
            }
        }

        public dynamic Locked
        {
            get { return Uniform((r, c) => (object)Sheet.LockedAt(r, c)); }
            set
            {
                bool locked = Convert.ToBoolean(value);
                SetStyle(s => s.Locked = locked, s => s.Locked = null);
            }
        }

        public Interior Interior => new Interior(this);

        public Font Font => new Font(this);

        public FormatConditions FormatConditions => new FormatConditions(this);

        public Validation Validation => new Validation(this);

        /// <summary>Removes the cells' own formats (and conditional formats) so they show as unformatted.</summary>
        public dynamic ClearFormats()
        {
            lock (Sheet.StateLock)
            {
                foreach (Area a in Areas0)
                {
                    if (a.IsEntireColumns || a.IsEntireRows)
                    {
                        if (a.IsEntireColumns && a.IsEntireRows)
                        {
                            Sheet.RowStyles.Clear();
                            Sheet.ColumnStyles.Clear();
                            ClearStyle(Sheet.SheetStyle);
                        }
                        else if (a.IsEntireColumns)
                        {
                            for (int c = a.Col1; c <= a.Col2; c++)
                                Sheet.ColumnStyles.Remove(c);
                        }
                        else
                        {
                            for (int r = a.Row1; r <= a.Row2; r++)
                                Sheet.RowStyles.Remove(r);
                        }

                        foreach (var pair in Sheet.ExistingCells(a).ToList())
                        {
                            ClearStyle(pair.Value);
                            Sheet.RemoveIfEmpty(pair.Key.Row, pair.Key.Col);
                        }
                    }
                    else
                    {
                        for (int r = a.Row1; r <= a.Row2; r++)
                        {
                            for (int c = a.Col1; c <= a.Col2; c++)
                            {
                                bool styledAround = Sheet.RowStyles.ContainsKey(r) || Sheet.ColumnStyles.ContainsKey(c) || Sheet.SheetStyle.HasStyle;
                                Cell cell = styledAround ? Sheet.GetOrCreateCell(r, c) : Sheet.GetCell(r, c);
                                if (cell == null)
                                    continue;
                                if (styledAround)
                                {
                                    cell.NumberFormat = "General";
                                    cell.InteriorColor = CellStyle.NoFill;
                                    cell.FontColor = 0;
                                    cell.Locked = true;
                                }
                                else
                                {
                                    ClearStyle(cell);
                                }

                                Sheet.RemoveIfEmpty(r, c);
                            }
                        }
                    }

                    foreach (FormatCondition condition in Sheet.FormatConditionList.ToList())
                        condition.RemoveArea(a);
                }
            }

            Application.OnChanged();
            return true;
        }

        private static void ClearStyle(CellStyle style)
        {
            style.NumberFormat = null;
            style.InteriorColor = null;
            style.FontColor = null;
            style.Locked = null;
        }

        /// <summary>
        /// Applies a format: whole columns and whole rows get a column/row format (existing cells
        /// there lose their own), other areas get it cell by cell.
        /// </summary>
        internal void SetStyle(Action<CellStyle> set, Action<CellStyle> clear)
        {
            lock (Sheet.StateLock)
            {
                foreach (Area a in Areas0)
                {
                    if (a.IsEntireColumns && a.IsEntireRows)
                    {
                        set(Sheet.SheetStyle);
                        foreach (CellStyle style in Sheet.RowStyles.Values.Concat(Sheet.ColumnStyles.Values))
                            clear(style);
                        foreach (var pair in Sheet.AllCells.ToList())
                            clear(pair.Value);
                    }
                    else if (a.IsEntireColumns)
                    {
                        for (int c = a.Col1; c <= a.Col2; c++)
                        {
                            if (!Sheet.ColumnStyles.TryGetValue(c, out CellStyle style))
                                Sheet.ColumnStyles[c] = style = new CellStyle();
                            set(style);
                        }

                        foreach (var pair in Sheet.ExistingCells(a).ToList())
                            clear(pair.Value);

                        // Rows with their own format keep it only outside these columns.
                        foreach (int r in Sheet.RowStyles.Where(x => x.Value.HasStyle).Select(x => x.Key).ToList())
                        {
                            for (int c = a.Col1; c <= a.Col2; c++)
                                set(Sheet.GetOrCreateCell(r, c));
                        }
                    }
                    else if (a.IsEntireRows)
                    {
                        for (int r = a.Row1; r <= a.Row2; r++)
                        {
                            if (!Sheet.RowStyles.TryGetValue(r, out CellStyle style))
                                Sheet.RowStyles[r] = style = new CellStyle();
                            set(style);
                        }

                        foreach (var pair in Sheet.ExistingCells(a).ToList())
                            clear(pair.Value);
                    }
                    else
                    {
                        for (int r = a.Row1; r <= a.Row2; r++)
                        {
                            for (int c = a.Col1; c <= a.Col2; c++)
                                set(Sheet.GetOrCreateCell(r, c));
                        }
                    }
                }
            }

            foreach (Area a in Areas0)
            {
                foreach (var pair in Sheet.ExistingCells(a).Where(x => x.Value.IsEmpty).ToList())
                    Sheet.RemoveIfEmpty(pair.Key.Row, pair.Key.Col);
            }

            Application.OnChanged();
        }

        /// <summary>The value shared by all cells (whole rows/columns looked at within the used area), else null.</summary>
        internal object Uniform(Func<int, int, object> reader)
        {
            object first = null;
            bool seen = false;
            foreach ((int r, int c) in SampleCells())
            {
                object value = reader(r, c);
                if (!seen)
                {
                    first = value;
                    seen = true;
                }
                else if (!Equals(first, value))
                {
                    return null;
                }
            }

            return first;
        }

        /// <summary>The cells of the areas, whole rows and columns cut down to the used area (at least one cell).</summary>
        internal IEnumerable<(int Row, int Col)> SampleCells()
        {
            var used = Sheet.UsedBounds;
            foreach (Area a in Areas0)
            {
                int r1 = a.Row1, r2 = a.Row2, c1 = a.Col1, c2 = a.Col2;
                if (a.IsEntireColumns)
                {
                    r1 = Math.Max(1, used.Row1);
                    r2 = Math.Max(r1, used.Row2);
                }

                if (a.IsEntireRows)
                {
                    c1 = Math.Max(1, used.Col1);
                    c2 = Math.Max(c1, used.Col2);
                }

                for (int r = r1; r <= r2; r++)
                {
                    for (int c = c1; c <= c2; c++)
                        yield return (r, c);
                }
            }
        }

        /// <summary>Rows (whole rows or a Rows range) hide rows, columns hide columns; other ranges fail as in Excel.</summary>
        public dynamic Hidden
        {
            get
            {
                if (AffectsColumns())
                    return Areas0.All(a => Enumerable.Range(a.Col1, a.ColumnCount).All(Sheet.IsColumnHidden));
                return Areas0.All(a => Enumerable.Range(a.Row1, a.RowCount).All(Sheet.IsRowHidden));
            }
            set
            {
                bool hidden = Convert.ToBoolean(value);
                bool columns = AffectsColumns();
                if (!columns && Kind != RangeKind.Rows && !Areas0.All(x => x.IsEntireRows))
                    throw new COMException("Unable to set the Hidden property of the Range class", unchecked((int)0x800A03EC));
                lock (Sheet.StateLock)
                {
                    foreach (Area a in Areas0)
                    {
                        HashSet<int> set = columns ? Sheet.HiddenColumns : Sheet.HiddenRows;
                        int from = columns ? a.Col1 : a.Row1, to = columns ? a.Col2 : a.Row2;
                        for (int i = from; i <= to; i++)
                        {
                            if (hidden)
                                set.Add(i);
                            else
                                set.Remove(i);
                        }
                    }
                }

                Application.OnChanged();
            }
        }

        private bool AffectsColumns()
        {
            Area a = Areas0[0];
            if (a.IsEntireColumns && a.IsEntireRows)
                return Kind == RangeKind.Columns;
            if (a.IsEntireColumns)
                return true;
            if (a.IsEntireRows)
                return false;
            return Kind == RangeKind.Columns;
        }

        /// <summary>Width in characters of the range's columns; null when they differ.</summary>
        public dynamic ColumnWidth
        {
            get
            {
                double? width = null;
                foreach (Area a in Areas0)
                {
                    for (int c = a.Col1; c <= a.Col2; c++)
                    {
                        double w = Sheet.ColumnWidthAt(c);
                        if (width == null)
                            width = w;
                        else if (width.Value != w)
                            return null;
                    }
                }

                return width;
            }
            set
            {
                double width = Math.Min(255, Math.Max(0, Convert.ToDouble(value)));
                lock (Sheet.StateLock)
                {
                    foreach (Area a in Areas0)
                    {
                        for (int c = a.Col1; c <= a.Col2; c++)
                            Sheet.ColumnWidths[c] = width;
                    }
                }

                Application.OnChanged();
            }
        }

        /// <summary>Columns get the width of their longest shown text; rows keep their height.</summary>
        public dynamic AutoFit()
        {
            Area first = Areas0[0];
            bool rows = Kind == RangeKind.Rows || (first.IsEntireRows && !first.IsEntireColumns);
            bool columns = !rows && (Kind == RangeKind.Columns || first.IsEntireColumns);
            if (!rows && !columns)
                throw new COMException("AutoFit method of Range class failed", unchecked((int)0x800A03EC));
            // Rows are left unchanged and true is returned, so a row AutoFit never changes row
            // heights in this stub, unlike Excel, which resizes the rows to fit their contents.
            if (rows)
                return true;

            var used = Sheet.UsedBounds;
            foreach (Area a in Areas0)
            {
                int r1 = a.IsEntireColumns ? Math.Max(1, used.Row1) : a.Row1;
                int r2 = a.IsEntireColumns ? used.Row2 : a.Row2;
                for (int c = a.Col1; c <= a.Col2; c++)
                {
                    int longest = 0;
                    foreach (var pair in Sheet.ExistingCells(new Area(Math.Min(r1, Math.Max(r2, 1)), c, Math.Max(r2, 1), c)))
                    {
                        if (Sheet.IsRowHidden(pair.Key.Row))
                            continue;
                        string text = Sheet.TextAt(pair.Key.Row, c);
                        longest = Math.Max(longest, text.Split('\n').Max(x => x.Length));
                    }

                    lock (Sheet.StateLock)
                        Sheet.ColumnWidths[c] = longest == 0 ? Worksheet.DefaultColumnWidth : Math.Min(255, longest + 1.29);
                }
            }

            Application.OnChanged();
            return true;
        }

        // ------------------------------------------------------------------ comments

        public Comment Comment => Sheet.GetCell(Row, Column)?.Comment;

        /// <summary>Adds a note to the top-left cell; fails when it already has one, as in Excel.</summary>
        public Comment AddComment(object Text = null)
        {
            if (Sheet.GetCell(Row, Column)?.Comment != null)
                throw new COMException("Exception from HRESULT: 0x800A03EC", unchecked((int)0x800A03EC));
            var comment = new Comment(Sheet, Row, Column, CellValues.IsMissing(Text) ? "" : Text.ToString());
            Sheet.GetOrCreateCell(Row, Column).Comment = comment;
            Application.OnChanged();
            return comment;
        }

        public void ClearComments()
        {
            foreach (Area a in Areas0)
            {
                foreach (var pair in Sheet.ExistingCells(a).Where(x => x.Value.Comment != null).ToList())
                {
                    pair.Value.Comment = null;
                    Sheet.RemoveIfEmpty(pair.Key.Row, pair.Key.Col);
                }
            }

            Application.OnChanged();
        }

        // ------------------------------------------------------------------ selection

        /// <summary>Selects the range on the active sheet and raises SheetSelectionChange.</summary>
        public dynamic Select()
        {
            if (Sheet.IsDeleted || Application.ActiveWorkbook != Sheet.Parent || Sheet.Parent.ActiveSheet != Sheet)
                throw new COMException("Select method of Range class failed", unchecked((int)0x800A03EC));
            var selection = new Range(Sheet, Areas0, RangeKind.Cells);
            Sheet.Selection = selection;
            Application.RaiseSheetSelectionChange(Sheet, selection);
            return true;
        }

        /// <summary>Only xlCellTypeVisible: the cells (within the used area) in rows and columns that are not hidden.</summary>
        public Range SpecialCells(XlCellType Type, object Value = null)
        {
            // Only xlCellTypeVisible is handled; any other XlCellType always throws "No cells were
            // found." even where Excel would return blanks, constants, formulas and so on. The
            // Value argument is never read, so Excel's filtering of constants and formulas by
            // value type does not happen here.
            if (Type != XlCellType.xlCellTypeVisible)
                throw new COMException("No cells were found.", unchecked((int)0x800A03EC));

            var used = Sheet.UsedBounds;
            if (used.Row2 == 0)
                throw new COMException("No cells were found.", unchecked((int)0x800A03EC));
            var usedArea = new Area(used.Row1, used.Col1, used.Row2, used.Col2);
            IEnumerable<Area> sources = Areas0.Length == 1 && Areas0[0].CellCount == 1 ? new[] { usedArea } : Areas0;

            var result = new List<Area>();
            foreach (Area source in sources)
            {
                Area? clipped = source.Intersect(usedArea);
                if (clipped == null)
                    continue;
                Area a = clipped.Value;
                List<(int, int)> rowRuns = Runs(a.Row1, a.Row2, Sheet.IsRowHidden);
                List<(int, int)> colRuns = Runs(a.Col1, a.Col2, Sheet.IsColumnHidden);
                foreach (var rr in rowRuns)
                {
                    foreach (var cr in colRuns)
                        result.Add(new Area(rr.Item1, cr.Item1, rr.Item2, cr.Item2));
                }
            }

            if (result.Count == 0)
                throw new COMException("No cells were found.", unchecked((int)0x800A03EC));
            return new Range(Sheet, result, RangeKind.Cells);
        }

        private static List<(int, int)> Runs(int from, int to, Func<int, bool> hidden)
        {
            var runs = new List<(int, int)>();
            int start = -1;
            for (int i = from; i <= to + 1; i++)
            {
                bool visible = i <= to && !hidden(i);
                if (visible && start < 0)
                    start = i;
                else if (!visible && start >= 0)
                {
                    runs.Add((start, i - 1));
                    start = -1;
                }
            }

            return runs;
        }

        // ------------------------------------------------------------------ filter and sort

        /// <summary>
        /// Filters the list holding this range (a table, or else the sheet's AutoFilter, created on
        /// this range when missing) on column Field; with no arguments removes the sheet's AutoFilter.
        /// </summary>
        public dynamic AutoFilter(object Field = null, object Criteria1 = null, XlAutoFilterOperator Operator = XlAutoFilterOperator.xlAnd, object Criteria2 = null, object VisibleDropDown = null)
        {
            // VisibleDropDown is not passed on, so it has no effect in this stub, unlike Excel,
            // where false hides the filter drop-down arrow.
            Microsoft.Office.Interop.Excel.AutoFilter.ApplyFromRange(this, Field, Criteria1, Operator, Criteria2);
            return true;
        }

        /// <summary>Sorts the range (top to bottom for xlSortRows, left to right for xlSortColumns) on up to three keys.</summary>
        public dynamic Sort(object Key1 = null, XlSortOrder Order1 = XlSortOrder.xlAscending, object Key2 = null, object Type = null,
            XlSortOrder Order2 = XlSortOrder.xlAscending, object Key3 = null, XlSortOrder Order3 = XlSortOrder.xlAscending,
            XlYesNoGuess Header = XlYesNoGuess.xlNo, object OrderCustom = null, object MatchCase = null,
            XlSortOrientation Orientation = XlSortOrientation.xlSortRows, XlSortMethod SortMethod = XlSortMethod.xlPinYin,
            XlSortDataOption DataOption1 = XlSortDataOption.xlSortNormal, XlSortDataOption DataOption2 = XlSortDataOption.xlSortNormal,
            XlSortDataOption DataOption3 = XlSortDataOption.xlSortNormal)
        {
            bool topToBottom = Orientation == XlSortOrientation.xlSortRows;
            var keys = new List<(int, bool)>();
            foreach (var key in new[] { (Key1, Order1), (Key2, Order2), (Key3, Order3) })
            {
                if (CellValues.IsMissing(key.Item1))
                    continue;
                Range keyRange = key.Item1 as Range ?? Parse(Sheet.Parent, key.Item1.ToString(), Sheet);
                keys.Add((topToBottom ? keyRange.Column : keyRange.Row, key.Item2 == XlSortOrder.xlDescending));
            }

            bool matchCase = !CellValues.IsMissing(MatchCase) && Convert.ToBoolean(MatchCase);
            // Only Header == xlYes treats the first row as a header; xlGuess counts as no header,
            // unlike Excel, which decides from the data whether a header is present. Type,
            // OrderCustom, SortMethod and the DataOption arguments are never read, so custom sort
            // orders and text-as-number options have no effect.
            Sorter.Sort(Sheet, Areas0[0], keys, Header == XlYesNoGuess.xlYes, topToBottom, matchCase);
            return true;
        }

        // ------------------------------------------------------------------ enumeration and helpers

        public IEnumerator GetEnumerator()
        {
            foreach (Area a in Areas0)
            {
                switch (Kind)
                {
                    case RangeKind.Rows:
                        for (int r = a.Row1; r <= a.Row2; r++)
                            yield return new Range(Sheet, new Area(r, a.Col1, r, a.Col2), RangeKind.Rows);
                        break;
                    case RangeKind.Columns:
                        for (int c = a.Col1; c <= a.Col2; c++)
                            yield return new Range(Sheet, new Area(a.Row1, c, a.Row2, c), RangeKind.Columns);
                        break;
                    default:
                        for (int r = a.Row1; r <= a.Row2; r++)
                        {
                            for (int c = a.Col1; c <= a.Col2; c++)
                                yield return new Range(Sheet, new Area(r, c, r, c), RangeKind.Cells);
                        }

                        break;
                }
            }
        }

        private static int ToIndex(object index)
        {
            if (index is Range)
                throw new COMException("Type mismatch.", unchecked((int)0x80020005));
            return Convert.ToInt32(index);
        }

        private static int ToColumnIndex(object index)
        {
            if (index is string letters && letters.Length > 0 && char.IsLetter(letters[0]))
                return A1.ColumnNumber(letters);
            return ToIndex(index);
        }

        internal static Range IntersectRanges(Range a, Range b)
        {
            if (a == null || b == null)
                return null;
            if (a.Sheet != b.Sheet)
                throw new COMException("Method 'Intersect' of object '_Application' failed", unchecked((int)0x800A03EC));
            var result = new List<Area>();
            foreach (Area x in a.Areas0)
            {
                foreach (Area y in b.Areas0)
                {
                    Area? overlap = x.Intersect(y);
                    if (overlap != null)
                        result.Add(overlap.Value);
                }
            }

            return result.Count == 0 ? null : new Range(a.Sheet, result, RangeKind.Cells);
        }

        /// <summary>
        /// Resolves "A1", "Sheet!$A$1:$B$9", "'My sheet'!A:A", "A1,C3" or a workbook name to a
        /// range; null when the text is not a reference.
        /// </summary>
        internal static Range Parse(Workbook workbook, string text, Worksheet defaultSheet)
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;
            string sheetName = A1.SplitSheet(text, out string address);
            Worksheet sheet = defaultSheet;
            if (sheetName != null)
            {
                sheet = workbook.Worksheets.Find(sheetName);
                if (sheet == null)
                    return null;
            }
            else
            {
                ExcelName name = workbook.Names.Find(address.Trim());
                if (name != null)
                    return name.TryGetRange();
            }

            if (sheet == null)
                return null;
            var areas = new List<Area>();
            foreach (string part in address.Split(','))
            {
                Area? area = A1.ParseArea(part);
                if (area == null)
                    return null;
                areas.Add(area.Value);
            }

            return new Range(sheet, areas, RangeKind.Cells);
        }
    }

    public class Areas : IEnumerable
    {
        private readonly Range _range;

        internal Areas(Range range)
        {
            _range = range;
        }

        public IEnumerator GetEnumerator()
        {
            return _range.Areas0.Select(x => new Range(_range.Sheet, x, RangeKind.Cells)).ToList().GetEnumerator();
        }
    }

    /// <summary>Range.Address[...] (a COM indexed property).</summary>
    public class AddressIndexer
    {
        private readonly Range _range;

        internal AddressIndexer(Range range)
        {
            _range = range;
        }

        public string this[object RowAbsolute = null, object ColumnAbsolute = null, XlReferenceStyle ReferenceStyle = XlReferenceStyle.xlA1, object External = null, object RelativeTo = null]
            => _range.get_Address(RowAbsolute, ColumnAbsolute, ReferenceStyle, External, RelativeTo);

        public override string ToString() => _range.get_Address();
    }
}
