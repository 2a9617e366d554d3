// Stand-in for the Excel object model (Microsoft.Office.Interop.Excel) on this machine, where Excel
// does not exist: the open workbooks, a workbook with its sheets, names and window.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    public class Workbooks : IEnumerable
    {
        private readonly Application _application;
        private readonly List<Workbook> _items = new List<Workbook>();
        private int _bookCounter;

        internal Workbooks(Application application)
        {
            _application = application;
        }

        /// <summary>A workbook by its name or 1-based position.</summary>
        public Workbook this[object Index]
        {
            get
            {
                if (Index is string name)
                {
                    Workbook found = _items.FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
                    if (found == null)
                        throw new COMException("Subscript out of range", unchecked((int)0x8002000B));
                    return found;
                }

                int position = Convert.ToInt32(Index);
                if (position < 1 || position > _items.Count)
                    throw new COMException("Subscript out of range", unchecked((int)0x8002000B));
                return _items[position - 1];
            }
        }

        /// <summary>Adds a new workbook "BookN" holding one sheet "Sheet1"; it becomes active.</summary>
        public Workbook Add(object Template = null)
        {
            _bookCounter++;
            var workbook = new Workbook(_application, "Book" + _bookCounter);
            _items.Add(workbook);
            _application.ActiveWorkbook = workbook;
            _application.OnChanged();
            return workbook;
        }

        internal void Remove(Workbook workbook)
        {
            _items.Remove(workbook);
            if (_application.ActiveWorkbook == workbook)
                _application.ActiveWorkbook = _items.LastOrDefault();
            _application.OnChanged();
        }

        public IEnumerator GetEnumerator() => _items.ToList().GetEnumerator();
    }

    public class Workbook
    {
        private int _sheetCounter;
        private int _tableCounter;

        /// <summary>
        /// Serialises access to the sheets' stores, as Excel runs every call on its own thread: the add-in
        /// works on them off the UI thread while the window paints them. Held for store accesses only, never
        /// across an event or a UI call.
        /// </summary>
        internal object StateLock { get; } = new object();

        internal Workbook(Application application, string name)
        {
            Application = application;
            Name = name;
            Worksheets = new Sheets(this);
            Names = new Names(this);
            Window = new Window(this);

            var first = new Worksheet(this, NextSheetName());
            Worksheets.Items.Add(first);
            ActiveSheet = first;
        }

        public Application Application { get; }

        public string Name { get; }

        public Sheets Worksheets { get; }

        public Names Names { get; }

        internal Worksheet ActiveSheet { get; set; }

        internal Window Window { get; }

        internal bool IsClosed { get; private set; }

        public void Activate()
        {
            if (IsClosed)
                throw new COMException("The workbook is closed.", unchecked((int)0x800A03EC));
            if (Application.ActiveWorkbook == this)
                return;
            Application.ActiveWorkbook = this;
            if (ActiveSheet != null)
                Application.RaiseSheetActivate(ActiveSheet);
        }

        /// <summary>
        /// Closes the workbook as Excel does: raises WorkbookBeforeClose first; a handler that sets
        /// Cancel keeps it open. Use TryClose to learn whether it was closed.
        /// </summary>
        public void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null)
        {
            TryClose();
        }

        /// <summary>Closes the workbook; returns false when a WorkbookBeforeClose handler cancelled.</summary>
        public bool TryClose()
        {
            if (IsClosed)
                return true;
            if (Application.RaiseWorkbookBeforeClose(this))
                return false;
            IsClosed = true;
            Application.Workbooks.Remove(this);
            return true;
        }

        internal string NextSheetName()
        {
            string name;
            do
            {
                _sheetCounter++;
                name = "Sheet" + _sheetCounter;
            }
            while (Worksheets.Find(name) != null);

            return name;
        }

        internal string NextTableName()
        {
            _tableCounter++;
            return "Table" + _tableCounter;
        }
    }

    /// <summary>The workbook's window: selection and frozen panes of the active sheet.</summary>
    public class Window
    {
        private readonly Workbook _workbook;

        internal Window(Workbook workbook)
        {
            _workbook = workbook;
        }

        public Range RangeSelection => _workbook.ActiveSheet?.Selection;

        /// <summary>
        /// Setting true freezes at the split (SplitRow/SplitColumn), or above and left of the active
        /// cell when there is no split; setting false unfreezes and removes the split.
        /// </summary>
        public bool FreezePanes
        {
            get { return _workbook.ActiveSheet.FrozenPanes; }
            set
            {
                Worksheet sheet = _workbook.ActiveSheet;
                if (value)
                {
                    if (sheet.SplitRow == 0 && sheet.SplitColumn == 0)
                    {
                        Range cell = sheet.ActiveCell;
                        sheet.SplitRow = cell.Row - 1;
                        sheet.SplitColumn = cell.Column - 1;
                    }

                    sheet.FrozenPanes = true;
                }
                else
                {
                    sheet.FrozenPanes = false;
                    sheet.SplitRow = 0;
                    sheet.SplitColumn = 0;
                }

                _workbook.Application.OnChanged();
            }
        }

        public int SplitColumn
        {
            get { return _workbook.ActiveSheet.SplitColumn; }
            set
            {
                _workbook.ActiveSheet.SplitColumn = Math.Max(0, value);
                _workbook.Application.OnChanged();
            }
        }
    }
}
