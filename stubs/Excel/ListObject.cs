// Stand-in for the Excel object model (Microsoft.Office.Interop.Excel) on this machine, where Excel
// does not exist: tables (list objects) with their header row and AutoFilter.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    public class ListObjects : IEnumerable
    {
        private readonly Worksheet _sheet;

        internal ListObjects(Worksheet sheet)
        {
            _sheet = sheet;
        }

        internal List<ListObject> Items { get; } = new List<ListObject>();

        public int Count => Items.Count;

        /// <summary>
        /// Turns the Source range into a table whose first row is the header row, with an AutoFilter;
        /// the sheet's own AutoFilter there is removed.
        /// </summary>
        public ListObject Add(XlListObjectSourceType SourceType = XlListObjectSourceType.xlSrcRange, object Source = null, object LinkSource = null,
            XlYesNoGuess XlListObjectHasHeaders = XlYesNoGuess.xlGuess, object Destination = null, object TableStyleName = null)
        {
            Range source = Source as Range ?? _sheet.UsedRange;
            Area area = source.Areas0[0];
            if (Items.Any(x => x.Area.Intersect(area) != null))
                throw new COMException("A table cannot overlap another table.", unchecked((int)0x800A03EC));
            if (area.RowCount == 1)
            {
                // A table always has at least one (possibly empty) data row below its header.
                area = new Area(area.Row1, area.Col1, area.Row1 + 1, area.Col2);
            }

            if (_sheet.SheetAutoFilter != null && _sheet.SheetAutoFilter.Area.Intersect(area) != null)
            {
                _sheet.SheetAutoFilter.ClearCriteria();
                _sheet.SheetAutoFilter = null;
            }

            var table = new ListObject(_sheet, _sheet.Parent.NextTableName(), area);
            Items.Add(table);
            _sheet.Application.OnChanged();
            return table;
        }

        public IEnumerator GetEnumerator() => Items.ToList().GetEnumerator();
    }

    public class ListObject
    {
        private readonly Worksheet _sheet;

        internal ListObject(Worksheet sheet, string name, Area area)
        {
            _sheet = sheet;
            Name = name;
            Area = area;
            AutoFilter = new AutoFilter(sheet, this);
        }

        /// <summary>The table's cells including the header row; grows when a row is written right below it.</summary>
        internal Area Area { get; set; }

        internal string Name { get; }

        internal AutoFilter AutoFilter { get; }

        internal bool ShowAutoFilter { get; set; } = true;
    }
}
