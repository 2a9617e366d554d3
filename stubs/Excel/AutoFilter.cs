// Stand-in for the Excel object model (Microsoft.Office.Interop.Excel) on this machine, where Excel
// does not exist: AutoFilter (criteria per column, rows hidden by the filter) and sorting.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>The AutoFilter of a sheet or of a table: the header row plus the rows below it.</summary>
    public class AutoFilter
    {
        private readonly Worksheet _sheet;
        private readonly ListObject _table;
        private readonly Area _area;
        private readonly Dictionary<int, Filter> _filters = new Dictionary<int, Filter>();

        internal AutoFilter(Worksheet sheet, ListObject table)
        {
            _sheet = sheet;
            _table = table;
            Sort = new Sort(sheet, () => Area);
        }

        internal AutoFilter(Worksheet sheet, Area area)
        {
            _sheet = sheet;
            _area = area;
            Sort = new Sort(sheet, () => Area);
        }

        internal Area Area => _table?.Area ?? _area;

        public Filters Filters => new Filters(this);

        public Sort Sort { get; }

        /// <summary>True while any column has criteria.</summary>
        public bool FilterMode => _filters.Values.Any(x => x.On);

        /// <summary>Applies the sort fields, then the criteria again.</summary>
        public void ApplyFilter()
        {
            if (Sort.SortFields.Count > 0)
                Sort.Apply();
            Apply();
        }

        internal Filter GetFilter(int field)
        {
            if (!_filters.TryGetValue(field, out Filter filter))
                _filters[field] = filter = new Filter(this, field);
            return filter;
        }

        internal void ClearCriteria()
        {
            foreach (Filter filter in _filters.Values)
                filter.Clear();
            Apply();
        }

        /// <summary>Shows the data rows that meet every column's criteria and hides the others.</summary>
        internal void Apply()
        {
            Area area = Area;
            List<Filter> active = _filters.Values.Where(x => x.On && x.Field <= area.ColumnCount).ToList();
            foreach (Filter filter in active)
                filter.Prepare();
            for (int row = area.Row1 + 1; row <= area.Row2; row++)
            {
                bool visible = active.All(f => f.Matches(row, area.Col1 + f.Field - 1));
                lock (_sheet.StateLock)
                {
                    if (visible)
                        _sheet.HiddenRows.Remove(row);
                    else
                        _sheet.HiddenRows.Add(row);
                }
            }

            _sheet.Application.OnChanged();
            _sheet.Application.RaiseAfterCalculate();
        }

        internal Worksheet Sheet => _sheet;

        /// <summary>Range.AutoFilter: finds or makes the AutoFilter for the range and sets one column's criteria.</summary>
        internal static void ApplyFromRange(Range range, object field, object criteria1, XlAutoFilterOperator op, object criteria2)
        {
            Worksheet sheet = range.Sheet;
            Area area = range.Areas0[0];
            if (area.CellCount == 1)
            {
                Range used = sheet.UsedRange;
                area = used.Areas0[0];
            }

            ListObject table = sheet.ListObjects.Items.FirstOrDefault(x => x.Area.Intersect(range.Areas0[0]) != null);
            AutoFilter filter;
            if (CellValues.IsMissing(field))
            {
                if (table != null)
                {
                    table.ShowAutoFilter = !table.ShowAutoFilter;
                    if (!table.ShowAutoFilter)
                        table.AutoFilter.ClearCriteria();
                }
                else if (sheet.SheetAutoFilter != null)
                {
                    sheet.SheetAutoFilter.ClearCriteria();
                    sheet.SheetAutoFilter = null;
                }
                else
                {
                    sheet.SheetAutoFilter = new AutoFilter(sheet, area);
                }

                sheet.Application.OnChanged();
                return;
            }

            if (table != null)
            {
                table.ShowAutoFilter = true;
                filter = table.AutoFilter;
            }
            else
            {
                if (sheet.SheetAutoFilter == null || sheet.SheetAutoFilter.Area.Intersect(area) == null)
                {
                    sheet.SheetAutoFilter?.ClearCriteria();
                    sheet.SheetAutoFilter = new AutoFilter(sheet, area);
                }

                filter = sheet.SheetAutoFilter;
            }

            int index = Convert.ToInt32(field);
            if (index < 1 || index > filter.Area.ColumnCount)
                throw new COMException("AutoFilter method of Range class failed", unchecked((int)0x800A03EC));

            Filter column = filter.GetFilter(index);
            if (CellValues.IsMissing(criteria1) && op != XlAutoFilterOperator.xlFilterDynamic)
                column.Clear();
            else
                column.Set(criteria1, op, criteria2);
            filter.Apply();
        }
    }

    public class Filters : IEnumerable
    {
        private readonly AutoFilter _autoFilter;

        internal Filters(AutoFilter autoFilter)
        {
            _autoFilter = autoFilter;
        }

        /// <summary>One filter per column of the AutoFilter range.</summary>
        public int Count => _autoFilter.Area.ColumnCount;

        public Filter this[int Index]
        {
            get
            {
                if (Index < 1 || Index > Count)
                    throw new COMException("Invalid index.", unchecked((int)0x8002000B));
                return _autoFilter.GetFilter(Index);
            }
        }

        public IEnumerator GetEnumerator()
        {
            for (int i = 1; i <= Count; i++)
                yield return _autoFilter.GetFilter(i);
        }
    }

    /// <summary>The criteria of one AutoFilter column.</summary>
    public class Filter
    {
        private readonly AutoFilter _owner;
        private object _criteria1;
        private object _criteria2;
        private XlAutoFilterOperator _operator;
        private Criterion _first;
        private Criterion _second;

        internal Filter(AutoFilter owner, int field)
        {
            _owner = owner;
            Field = field;
        }

        internal int Field { get; }

        public bool On => _criteria1 != null || _operator == XlAutoFilterOperator.xlFilterDynamic;

        /// <summary>The operator; 0 for a single criterion.</summary>
        public XlAutoFilterOperator Operator => _operator;

        /// <summary>The first criterion; a value list comes back as a 1-based array. Fails when the filter is off.</summary>
        public dynamic Criteria1
        {
            get
            {
                if (!On)
                    throw new COMException("Application-defined or object-defined error", unchecked((int)0x800A03EC));
                if (_criteria1 is object[] values)
                {
                    Array result = Array.CreateInstance(typeof(object), new[] { values.Length }, new[] { 1 });
                    for (int i = 0; i < values.Length; i++)
                        result.SetValue(values[i], i + 1);
                    return result;
                }

                return _criteria1;
            }
        }

        /// <summary>The second criterion; fails when there is none.</summary>
        public dynamic Criteria2
        {
            get
            {
                if (_criteria2 == null)
                    throw new COMException("Application-defined or object-defined error", unchecked((int)0x800A03EC));
                return _criteria2;
            }
        }

        internal void Clear()
        {
            _criteria1 = null;
            _criteria2 = null;
            _operator = 0;
        }

        internal void Set(object criteria1, XlAutoFilterOperator op, object criteria2)
        {
            bool hasSecond = !CellValues.IsMissing(criteria2);
            _criteria2 = hasSecond ? criteria2 : null;
            if (op == XlAutoFilterOperator.xlFilterValues)
            {
                _criteria1 = criteria1 is Array array && !(criteria1 is string) ? array.Cast<object>().ToArray() : new[] { criteria1 };
            }
            else if (op == XlAutoFilterOperator.xlFilterDynamic)
            {
                // Excel gives a dynamic criterion back as its number.
                _criteria1 = Convert.ToInt32(criteria1);
            }
            else
            {
                _criteria1 = CellValues.IsMissing(criteria1) ? null : criteria1;
            }

            if ((op == XlAutoFilterOperator.xlAnd || op == XlAutoFilterOperator.xlOr) && !hasSecond)
                _operator = 0;
            else
                _operator = op;
        }

        /// <summary>Reads the criteria once before rows are matched.</summary>
        internal void Prepare()
        {
            _first = new Criterion(First(_criteria1));
            _second = _criteria2 == null ? null : new Criterion(First(_criteria2));
        }

        internal bool Matches(int row, int col)
        {
            Worksheet sheet = _owner.Sheet;
            object value = sheet.ValueAt(row, col);
            switch (_operator)
            {
                case XlAutoFilterOperator.xlFilterValues:
                    string text = sheet.TextAt(row, col);
                    return ((object[])_criteria1).Any(x => ValueListMatch(text, value, x));
                case XlAutoFilterOperator.xlFilterDynamic:
                    return DynamicMatch(value, (XlDynamicFilterCriteria)Convert.ToInt32(_criteria1));
                case XlAutoFilterOperator.xlOr:
                    return CriterionMatch(sheet, row, col, _first, First(_criteria1)) || (_second != null && CriterionMatch(sheet, row, col, _second, First(_criteria2)));
                case 0:
                case XlAutoFilterOperator.xlAnd:
                    return CriterionMatch(sheet, row, col, _first, First(_criteria1)) && (_second == null || CriterionMatch(sheet, row, col, _second, First(_criteria2)));
                // Other operators, such as xlTop10Items or xlFilterCellColor, keep every row
                // visible in this stub, whereas Excel filters by them.
                default:
                    return true;
            }
        }

        private static object First(object criteria)
        {
            if (criteria is Array array && !(criteria is string))
                return array.Length == 0 ? null : array.Cast<object>().First();
            return criteria;
        }

        /// <summary>
        /// A value-list entry matches the shown text (case-insensitive) or, for a number, the value;
        /// "=" before it is ignored, * and ? work.
        /// </summary>
        private static bool ValueListMatch(string text, object value, object entry)
        {
            if (entry is bool flag)
                entry = flag ? "TRUE" : "FALSE";
            string wanted = entry is double number ? number.ToString(CultureInfo.CurrentCulture) : entry?.ToString() ?? "";
            if (wanted.StartsWith("="))
                wanted = wanted.Substring(1);
            if (value is double cellNumber && CellValues.ParseTyped(wanted, out _) is double wantedNumber && Math.Abs(cellNumber - wantedNumber) < 1e-9)
                return true;
            if (wanted.IndexOfAny(new[] { '*', '?' }) >= 0)
                return CellValues.WildcardMatch(text, wanted);
            return string.Equals(text, wanted, StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>A single criterion such as "abc", "=a*", "&gt;5", "&lt;&gt;x"; text is compared with the shown text.</summary>
        private static bool CriterionMatch(Worksheet sheet, int row, int col, Criterion compiled, object criterion)
        {
            object value = sheet.ValueAt(row, col);
            if (value is string || value == null)
                return compiled.Matches(value);
            if (compiled.Matches(value))
                return true;
            string text = criterion?.ToString() ?? "";
            bool plainEquals = !text.StartsWith("<") && !text.StartsWith(">");
            return plainEquals && compiled.Matches(sheet.TextAt(row, col));
        }

        /// <summary>The relative date periods of the add-in's date filters (FilterOperator.DateFilterCriteriaList).</summary>
        private static bool DynamicMatch(object value, XlDynamicFilterCriteria criteria)
        {
            if (!(value is double number))
                return false;
            if (number < -657434 || number > 2958465)
                return false;

            DateTime date = DateTime.FromOADate(number).Date;
            DateTime today = DateTime.Today;
            DateTime weekStart = today.AddDays(-(int)today.DayOfWeek);
            DateTime monthStart = new DateTime(today.Year, today.Month, 1);
            DateTime quarterStart = new DateTime(today.Year, (today.Month - 1) / 3 * 3 + 1, 1);
            switch (criteria)
            {
                case XlDynamicFilterCriteria.xlFilterToday: return date == today;
                case XlDynamicFilterCriteria.xlFilterYesterday: return date == today.AddDays(-1);
                case XlDynamicFilterCriteria.xlFilterTomorrow: return date == today.AddDays(1);
                case XlDynamicFilterCriteria.xlFilterThisWeek: return InPeriod(date, weekStart, weekStart.AddDays(7));
                case XlDynamicFilterCriteria.xlFilterLastWeek: return InPeriod(date, weekStart.AddDays(-7), weekStart);
                case XlDynamicFilterCriteria.xlFilterNextWeek: return InPeriod(date, weekStart.AddDays(7), weekStart.AddDays(14));
                case XlDynamicFilterCriteria.xlFilterThisMonth: return InPeriod(date, monthStart, monthStart.AddMonths(1));
                case XlDynamicFilterCriteria.xlFilterLastMonth: return InPeriod(date, monthStart.AddMonths(-1), monthStart);
                case XlDynamicFilterCriteria.xlFilterNextMonth: return InPeriod(date, monthStart.AddMonths(1), monthStart.AddMonths(2));
                case XlDynamicFilterCriteria.xlFilterThisQuarter: return InPeriod(date, quarterStart, quarterStart.AddMonths(3));
                case XlDynamicFilterCriteria.xlFilterLastQuarter: return InPeriod(date, quarterStart.AddMonths(-3), quarterStart);
                case XlDynamicFilterCriteria.xlFilterNextQuarter: return InPeriod(date, quarterStart.AddMonths(3), quarterStart.AddMonths(6));
                case XlDynamicFilterCriteria.xlFilterThisYear: return date.Year == today.Year;
                case XlDynamicFilterCriteria.xlFilterLastYear: return date.Year == today.Year - 1;
                case XlDynamicFilterCriteria.xlFilterNextYear: return date.Year == today.Year + 1;
                case XlDynamicFilterCriteria.xlFilterYearToDate: return date.Year == today.Year && date <= today;
                default:
                    if (criteria >= XlDynamicFilterCriteria.xlFilterAllDatesInPeriodQuarter1 && criteria <= XlDynamicFilterCriteria.xlFilterAllDatesInPeriodQuarter4)
                        return (date.Month - 1) / 3 + 1 == criteria - XlDynamicFilterCriteria.xlFilterAllDatesInPeriodQuarter1 + 1;
                    if (criteria >= XlDynamicFilterCriteria.xlFilterAllDatesInPeriodJanuary && criteria <= XlDynamicFilterCriteria.xlFilterAllDatesInPeriodDecember)
                        return date.Month == criteria - XlDynamicFilterCriteria.xlFilterAllDatesInPeriodJanuary + 1;
                    // Other dynamic criteria, such as xlFilterAboveAverage, count every row as a
                    // match in this stub, whereas Excel filters by them.
                    return true;
            }
        }

        private static bool InPeriod(DateTime date, DateTime from, DateTime until) => date >= from && date < until;
    }

    // ---------------------------------------------------------------------- sorting

    public class Sort
    {
        private readonly Worksheet _sheet;
        private readonly Func<Area> _area;

        internal Sort(Worksheet sheet, Func<Area> area)
        {
            _sheet = sheet;
            _area = area;
            SortFields = new SortFields(sheet);
        }

        public SortFields SortFields { get; }

        public XlYesNoGuess Header { get; set; } = XlYesNoGuess.xlGuess;

        public bool MatchCase { get; set; }

        /// <summary>xlSortColumns (= xlTopToBottom) sorts rows top to bottom; xlSortRows (= xlLeftToRight) sorts columns.</summary>
        public XlSortOrientation Orientation { get; set; } = XlSortOrientation.xlSortColumns;

        public XlSortMethod SortMethod { get; set; } = XlSortMethod.xlPinYin;

        /// <summary>Sorts the AutoFilter's rows by the sort fields in order of priority.</summary>
        internal void Apply()
        {
            Area area = _area();
            bool topToBottom = Orientation == XlSortOrientation.xlSortColumns;
            // xlGuess counts as a header row here, while Excel guesses from the data whether the
            // first row is a header.
            bool header = Header != XlYesNoGuess.xlNo;
            // Only each key's column or row and its order reach Sorter, so SortOn and SortMethod
            // are ignored; sorting by cell color, font color or icon, which Excel supports,
            // compares values here instead.
            var keys = SortFields.Items.OrderBy(x => x.Priority)
                .Select(x => (topToBottom ? x.Key.Column : x.Key.Row, x.Order == XlSortOrder.xlDescending)).ToList();
            Sorter.Sort(_sheet, area, keys, header, topToBottom, MatchCase);
        }
    }

    public class SortFields
    {
        private readonly Worksheet _sheet;

        internal SortFields(Worksheet sheet)
        {
            _sheet = sheet;
        }

        internal List<SortField> Items { get; } = new List<SortField>();

        public int Count => Items.Count;

        public SortField this[object Index] => Items[Convert.ToInt32(Index) - 1];

        /// <summary>
        /// CustomOrder and DataOption are accepted but ignored in this stub, so Excel's custom sort
        /// lists and its option to sort text as numbers have no effect.
        /// </summary>
        public SortField Add(Range Key, object SortOn = null, object Order = null, object CustomOrder = null, object DataOption = null)
        {
            var field = new SortField(Key,
                CellValues.IsMissing(SortOn) ? XlSortOn.xlSortOnValues : (XlSortOn)Convert.ToInt32(SortOn),
                CellValues.IsMissing(Order) ? XlSortOrder.xlAscending : (XlSortOrder)Convert.ToInt32(Order))
            {
                Priority = Items.Count + 1
            };
            Items.Add(field);
            return field;
        }

    }

    public class SortField
    {
        internal SortField(Range key, XlSortOn sortOn, XlSortOrder order)
        {
            Key = key;
            SortOn = sortOn;
            Order = order;
        }

        public Range Key { get; }

        internal XlSortOn SortOn { get; }

        public XlSortOrder Order { get; set; }

        public int Priority { get; set; }
    }

    /// <summary>Moves whole cells (values, formats, notes, validation) into sorted order.</summary>
    internal static class Sorter
    {
        public static void Sort(Worksheet sheet, Area area, List<(int Index, bool Descending)> keys, bool header, bool topToBottom, bool matchCase)
        {
            if (keys.Count == 0)
                return;

            var used = sheet.UsedBounds;
            int first = (topToBottom ? area.Row1 : area.Col1) + (header ? 1 : 0);
            int last = topToBottom ? Math.Min(area.Row2, used.Row2) : Math.Min(area.Col2, used.Col2);
            if (last <= first)
                return;

            List<int> lines = Enumerable.Range(first, last - first + 1).ToList();
            Func<int, int, object> value = (line, key) => topToBottom ? sheet.ValueAt(line, key) : sheet.ValueAt(key, line);
            List<int> sorted = lines.OrderBy(x => x, Comparer<int>.Create((a, b) =>
            {
                foreach (var key in keys)
                {
                    int result = CellValues.CompareForSort(value(a, key.Index), value(b, key.Index), key.Descending, matchCase);
                    if (result != 0)
                        return result;
                }

                return 0;
            })).ToList();

            if (sorted.SequenceEqual(lines))
                return;

            int crossFrom = topToBottom ? area.Col1 : area.Row1;
            int crossTo = topToBottom ? Math.Min(area.Col2, Math.Max(used.Col2, area.Col1)) : Math.Min(area.Row2, Math.Max(used.Row2, area.Row1));
            var removed = new List<(int, int)>();
            var added = new List<KeyValuePair<(int Row, int Col), Cell>>();
            for (int i = 0; i < lines.Count; i++)
            {
                int target = lines[i], source = sorted[i];
                for (int cross = crossFrom; cross <= crossTo; cross++)
                {
                    (int, int) from = topToBottom ? (source, cross) : (cross, source);
                    (int, int) to = topToBottom ? (target, cross) : (cross, target);
                    Cell cell = sheet.GetCell(from.Item1, from.Item2);
                    if (sheet.GetCell(to.Item1, to.Item2) != null)
                        removed.Add(to);
                    if (cell != null)
                        added.Add(new KeyValuePair<(int Row, int Col), Cell>(to, cell));
                }
            }

            sheet.ReplaceCells(removed, added);
            Area sortedArea = topToBottom ? new Area(first, crossFrom, last, crossTo) : new Area(crossFrom, first, crossTo, last);
            sheet.Application.RaiseSheetChange(sheet, new Range(sheet, sortedArea, RangeKind.Cells));
        }
    }
}
