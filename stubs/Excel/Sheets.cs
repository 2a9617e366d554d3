// Stand-in for the Excel object model (Microsoft.Office.Interop.Excel) on this machine, where Excel
// does not exist: the sheets collection of a workbook.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    public class Sheets : IEnumerable
    {
        private readonly Workbook _workbook;

        internal Sheets(Workbook workbook)
        {
            _workbook = workbook;
            Item = new SheetsItem(this);
        }

        internal List<Worksheet> Items { get; } = new List<Worksheet>();

        /// <summary>A sheet by its name or 1-based position (Excel's Item indexed property).</summary>
        public SheetsItem Item { get; }

        [System.Runtime.CompilerServices.IndexerName("_Default")]
        public dynamic this[object Index] => Get(Index);

        private Application Application => _workbook.Application;

        /// <summary>
        /// Adds a new sheet before Before, after After, or else before the active sheet. The new
        /// sheet becomes the active sheet.
        /// </summary>
        public dynamic Add(object Before = null, object After = null, object Count = null, object Type = null)
        {
            int count = Count == null || Count == System.Type.Missing ? 1 : Convert.ToInt32(Count);
            Worksheet added = null;
            for (int i = 0; i < count; i++)
            {
                int position;
                if (Before is Worksheet before)
                    position = Items.IndexOf(before);
                else if (After is Worksheet after)
                    position = Items.IndexOf(after) + 1;
                else
                    position = Math.Max(0, Items.IndexOf(_workbook.ActiveSheet));

                added = new Worksheet(_workbook, _workbook.NextSheetName());
                Items.Insert(position, added);
            }

            _workbook.ActiveSheet = added;
            Application.RaiseSheetActivate(added);
            return added;
        }

        internal Worksheet Find(string name)
        {
            return Items.FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        internal Worksheet Get(object index)
        {
            if (index is string name)
            {
                Worksheet found = Find(name);
                if (found == null)
                    throw new COMException("Invalid index. (Exception from HRESULT: 0x8002000B (DISP_E_BADINDEX))", unchecked((int)0x8002000B));
                return found;
            }

            int position = Convert.ToInt32(index);
            if (position < 1 || position > Items.Count)
                throw new COMException("Invalid index. (Exception from HRESULT: 0x8002000B (DISP_E_BADINDEX))", unchecked((int)0x8002000B));
            return Items[position - 1];
        }

        public IEnumerator GetEnumerator() => Items.ToList().GetEnumerator();
    }

    /// <summary>Sheets.Item[index] (a COM indexed property).</summary>
    public class SheetsItem
    {
        private readonly Sheets _sheets;

        internal SheetsItem(Sheets sheets)
        {
            _sheets = sheets;
        }

        public dynamic this[object Index] => _sheets.Get(Index);
    }
}
