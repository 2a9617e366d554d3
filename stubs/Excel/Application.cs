// Stand-in for the Excel object model (Microsoft.Office.Interop.Excel) on this machine, where Excel
// does not exist: the Excel application with its workbooks, state flags, locale separators and
// application events. Create it with `new Application()`, then `Workbooks.Add()`.
using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    public delegate void AppEvents_WorkbookBeforeCloseEventHandler(Workbook Wb, ref bool Cancel);
    public delegate void AppEvents_SheetChangeEventHandler(object Sh, Range Target);
    public delegate void AppEvents_SheetSelectionChangeEventHandler(object Sh, Range Target);
    public delegate void AppEvents_SheetActivateEventHandler(object Sh);
    public delegate void AppEvents_SheetBeforeDeleteEventHandler(object Sh);
    public delegate void AppEvents_AfterCalculateEventHandler();

    public class Application
    {
        private bool _interactive = true;
        private bool _screenUpdating = true;
        private bool _changePending;

        public Application()
        {
            Workbooks = new Workbooks(this);
            WorksheetFunction = new WorksheetFunction(this);
            International = new International();
        }

        public event AppEvents_WorkbookBeforeCloseEventHandler WorkbookBeforeClose;
        public event AppEvents_SheetChangeEventHandler SheetChange;
        public event AppEvents_SheetSelectionChangeEventHandler SheetSelectionChange;
        public event AppEvents_SheetActivateEventHandler SheetActivate;
        public event AppEvents_SheetBeforeDeleteEventHandler SheetBeforeDelete;
        public event AppEvents_AfterCalculateEventHandler AfterCalculate;

        /// <summary>
        /// Raised (not an Excel event) whenever the workbook model changes, so a view such as
        /// SheetGridControl can redraw. Held back while ScreenUpdating is false.
        /// </summary>
        public event Action Changed;

        public Workbooks Workbooks { get; }

        public Workbook ActiveWorkbook { get; internal set; }

        public dynamic ActiveSheet => ActiveWorkbook?.ActiveSheet;

        public Sheets Worksheets => ActiveWorkbook?.Worksheets;

        public Window ActiveWindow => ActiveWorkbook?.Window;

        /// <summary>The selected range of the active sheet.</summary>
        public dynamic Selection => ActiveWorkbook?.ActiveSheet?.Selection;

        public Range ActiveCell => ActiveWorkbook?.ActiveSheet?.ActiveCell;

        public WorksheetFunction WorksheetFunction { get; }

        /// <summary>Locale settings, read as International[XlApplicationInternational.x].</summary>
        public International International { get; }

        public XlMousePointer Cursor { get; set; } = XlMousePointer.xlDefault;

        public bool DisplayAlerts { get; set; } = true;

        public bool EnableEvents { get; set; } = true;

        /// <summary>
        /// Like Excel, setting Interactive fails while a cell is being edited (see IsCellEditing).
        /// </summary>
        public bool Interactive
        {
            get { return _interactive; }
            set
            {
                if (IsCellEditing)
                    throw new COMException("Exception from HRESULT: 0x800AC472", unchecked((int)0x800AC472));
                _interactive = value;
            }
        }

        public bool ScreenUpdating
        {
            get { return _screenUpdating; }
            set
            {
                _screenUpdating = value;
                if (value && _changePending)
                    OnChanged();
            }
        }

        /// <summary>
        /// Fixed at 16.0 in this stub, while Excel reports the version that is installed.
        /// </summary>
        public string Version => "16.0";

        /// <summary>True while the user edits a cell in the grid (Excel's edit mode).</summary>
        internal bool IsCellEditing { get; set; }

        public Range Intersect(Range Arg1, Range Arg2, object Arg3 = null, object Arg4 = null)
        {
            Range result = Range.IntersectRanges(Arg1, Arg2);
            foreach (object arg in new[] { Arg3, Arg4 })
            {
                if (result == null)
                    return null;
                if (arg is Range other)
                    result = Range.IntersectRanges(result, other);
            }

            return result;
        }

        // ------------------------------------------------------------------ event raising

        internal void OnChanged()
        {
            if (!_screenUpdating)
            {
                _changePending = true;
                return;
            }

            _changePending = false;
            Changed?.Invoke();
        }

        internal void RaiseSheetChange(Worksheet sheet, Range target)
        {
            OnChanged();
            if (!EnableEvents)
                return;
            SheetChange?.Invoke(sheet, target);
            if (EnableEvents)
                AfterCalculate?.Invoke();
        }

        internal void RaiseAfterCalculate()
        {
            if (EnableEvents)
                AfterCalculate?.Invoke();
        }

        internal void RaiseSheetSelectionChange(Worksheet sheet, Range target)
        {
            OnChanged();
            if (EnableEvents)
                SheetSelectionChange?.Invoke(sheet, target);
        }

        internal void RaiseSheetActivate(Worksheet sheet)
        {
            OnChanged();
            if (EnableEvents)
                SheetActivate?.Invoke(sheet);
        }

        internal void RaiseSheetBeforeDelete(Worksheet sheet)
        {
            if (EnableEvents)
                SheetBeforeDelete?.Invoke(sheet);
        }

        internal bool RaiseWorkbookBeforeClose(Workbook workbook)
        {
            bool cancel = false;
            if (EnableEvents)
                WorkbookBeforeClose?.Invoke(workbook, ref cancel);
            return cancel;
        }
    }

    /// <summary>
    /// Application.International: Excel takes these from the system's regional settings, so this
    /// stand-in takes them from the current culture.
    /// </summary>
    public class International
    {
        public dynamic this[object Index]
        {
            get
            {
                CultureInfo culture = CultureInfo.CurrentCulture;
                switch ((XlApplicationInternational)Convert.ToInt32(Index))
                {
                    case XlApplicationInternational.xlDecimalSeparator:
                        return culture.NumberFormat.NumberDecimalSeparator;
                    case XlApplicationInternational.xlThousandsSeparator:
                        return culture.NumberFormat.NumberGroupSeparator;
                    case XlApplicationInternational.xlListSeparator:
                        return culture.TextInfo.ListSeparator;
                    case XlApplicationInternational.xlDateSeparator:
                        return culture.DateTimeFormat.DateSeparator;
                    case XlApplicationInternational.xlDateOrder:
                        return DateOrder(culture.DateTimeFormat.ShortDatePattern);
                    // Indices other than the five above give null in this stub, while Excel
                    // returns a value for each XlApplicationInternational setting, such as the
                    // country code.
                    default:
                        return null;
                }
            }
        }

        /// <summary>0 = month-day-year, 1 = day-month-year, 2 = year-month-day.</summary>
        private static int DateOrder(string pattern)
        {
            int d = pattern.IndexOf('d');
            int m = pattern.IndexOf('M');
            int y = pattern.IndexOf('y');
            if (y >= 0 && y < m && y < d)
                return 2;
            return d >= 0 && d < m ? 1 : 0;
        }
    }
}
