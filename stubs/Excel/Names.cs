// Stand-in for the Excel object model (Microsoft.Office.Interop.Excel) on this machine, where Excel
// does not exist: workbook names (named ranges).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    public class Names : IEnumerable
    {
        private readonly Workbook _workbook;
        private readonly List<ExcelName> _items = new List<ExcelName>();

        internal Names(Workbook workbook)
        {
            _workbook = workbook;
        }

        /// <summary>Adds a name (an existing name of the same text is redefined).</summary>
        public Name Add(object Name = null, object RefersTo = null, object Visible = null, object MacroType = null, object ShortcutKey = null,
            object Category = null, object NameLocal = null, object RefersToLocal = null, object CategoryLocal = null,
            object RefersToR1C1 = null, object RefersToR1C1Local = null)
        {
            string text = !CellValues.IsMissing(Name) ? Name.ToString() : NameLocal?.ToString();
            // Fewer names are refused here than in Excel, which also rejects R and C alone and
            // most punctuation in a name.
            if (string.IsNullOrEmpty(text) || text.IndexOfAny(new[] { ' ', '!', ':', ',' }) >= 0 || char.IsDigit(text[0]) || A1.ParseArea(text) != null)
                throw new COMException("The name that you entered is not valid.", unchecked((int)0x800A03EC));
            // RefersToR1C1 and RefersToR1C1Local are ignored here, so a name given only in R1C1
            // style fails, while Excel accepts it.
            object reference = !CellValues.IsMissing(RefersTo) ? RefersTo : !CellValues.IsMissing(RefersToLocal) ? RefersToLocal : null;
            if (reference == null)
                throw new COMException("Exception from HRESULT: 0x800A03EC", unchecked((int)0x800A03EC));

            ExcelName name = Find(text);
            if (name == null)
            {
                name = new ExcelName(_workbook, text);
                _items.Add(name);
            }

            name.RefersTo = reference.ToString();
            name.Visible = CellValues.IsMissing(Visible) || Convert.ToBoolean(Visible);
            return name;
        }

        /// <summary>A name by its text; fails when there is none.</summary>
        public Name Item(object Index = null, object IndexLocal = null, object RefersTo = null)
        {
            // Only a text index is looked up; Excel also accepts a number, the name's position in
            // the collection, which fails here.
            ExcelName found = Index is string text ? Find(text) : null;
            if (found == null)
                throw new COMException("Exception from HRESULT: 0x800A03EC", unchecked((int)0x800A03EC));
            return found;
        }

        internal ExcelName Find(string text) => _items.FirstOrDefault(x => string.Equals(x.Name, text, StringComparison.OrdinalIgnoreCase));

        internal void Remove(ExcelName name) => _items.Remove(name);

        /// <summary>Names that pointed at a deleted sheet now refer to #REF!, as in Excel.</summary>
        internal void SheetDeleted(Worksheet sheet)
        {
            foreach (ExcelName name in _items)
                name.SheetDeleted(sheet);
        }

        public IEnumerator GetEnumerator() => _items.ToList().GetEnumerator();
    }

    /// <summary>A workbook name (an interface, as in the interop assembly, because it has a member Name).</summary>
    public interface Name
    {
        string Name { get; set; }

        bool Visible { get; set; }

        string RefersToLocal { get; set; }

        Range RefersToRange { get; }

        void Delete();
    }

    public class ExcelName : Name
    {
        private readonly Workbook _workbook;
        private string _refersTo;
        private Worksheet _sheet;
        private string _address;

        internal ExcelName(Workbook workbook, string name)
        {
            _workbook = workbook;
            Name = name;
        }

        public string Name { get; set; }

        public bool Visible { get; set; } = true;

        /// <summary>The formula the name stands for, e.g. "=Sheet1!$A$2:$A$9".</summary>
        internal string RefersTo
        {
            get { return _sheet != null ? "=" + A1.QuoteSheet(_sheet.Name) + "!" + _address : _refersTo; }
            set
            {
                _refersTo = value;
                _sheet = null;
                _address = null;
                string sheetName = A1.SplitSheet(value ?? "", out string address);
                Worksheet sheet = sheetName == null ? null : _workbook.Worksheets.Find(sheetName);
                if (sheet != null && address.Split(',').All(x => A1.ParseArea(x) != null))
                {
                    _sheet = sheet;
                    _address = address.Trim();
                }
            }
        }

        /// <summary>
        /// RefersToLocal returns the same formula as RefersTo, with no translation to the user's
        /// language and list separator as Excel makes.
        /// </summary>
        public string RefersToLocal
        {
            get { return RefersTo; }
            set { RefersTo = value; }
        }

        /// <summary>The range the name refers to; fails when it refers to no range (for example #REF!).</summary>
        public Range RefersToRange
        {
            get
            {
                Range range = TryGetRange();
                if (range == null)
                    throw new COMException("Exception from HRESULT: 0x800A03EC", unchecked((int)0x800A03EC));
                return range;
            }
        }

        public void Delete()
        {
            _workbook.Names.Remove(this);
        }

        internal Range TryGetRange()
        {
            if (_sheet == null || _sheet.IsDeleted)
                return null;
            return Range.Parse(_workbook, _address, _sheet);
        }

        internal void SheetDeleted(Worksheet sheet)
        {
            if (_sheet != sheet)
                return;
            _refersTo = "=#REF!" + _address;
            _sheet = null;
            _address = null;
        }
    }
}
