// Stand-in for the Excel object model (Microsoft.Office.Interop.Excel) on this machine, where Excel
// does not exist: fills, font colours, notes (comments), conditional formats and data validation.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>The fill of a range (or of a conditional format).</summary>
    public class Interior
    {
        private const int White = 16777215;
        private readonly Range _range;

        internal Interior(Range range)
        {
            _range = range;
        }

        internal Interior()
        {
        }

        /// <summary>Colour of a conditional format's fill (null = none).</summary>
        internal int? ColorValue { get; private set; }

        /// <summary>The fill as an OLE colour (white when there is none); null when the cells differ.</summary>
        public dynamic Color
        {
            get
            {
                if (_range == null)
                    return ColorValue ?? White;
                return _range.Uniform((r, c) => (object)(_range.Sheet.InteriorColorAt(r, c) ?? White));
            }
            set
            {
                int? color = value == null ? (int?)null : Convert.ToInt32(value);
                if (_range == null)
                {
                    ColorValue = color;
                    return;
                }

                _range.SetStyle(s => s.InteriorColor = color ?? CellStyle.NoFill, s => s.InteriorColor = null);
            }
        }
    }

    /// <summary>
    /// Only Color is offered here; Excel's Font also has name, size, bold, italic and the like.
    /// </summary>
    public class Font
    {
        private readonly Range _range;

        internal Font(Range range)
        {
            _range = range;
        }

        /// <summary>The font colour as an OLE colour (0 = black); null when the cells differ.</summary>
        public dynamic Color
        {
            get { return _range.Uniform((r, c) => (object)(_range.Sheet.FontColorAt(r, c) ?? 0)); }
            set
            {
                int color = Convert.ToInt32(value);
                _range.SetStyle(s => s.FontColor = color, s => s.FontColor = null);
            }
        }
    }

    /// <summary>A note attached to a cell.</summary>
    public class Comment
    {
        private readonly Worksheet _sheet;
        private readonly int _row;
        private readonly int _column;
        private string _text;

        internal Comment(Worksheet sheet, int row, int column, string text)
        {
            _sheet = sheet;
            _row = row;
            _column = column;
            _text = text;
            Shape = new Shape();
        }

        public Shape Shape { get; }

        /// <summary>Reads the note's text; with Text given, replaces (or inserts at Start) it.</summary>
        public string Text(object Text = null, object Start = null, object Overwrite = null)
        {
            if (!CellValues.IsMissing(Text))
            {
                string text = Text.ToString();
                if (CellValues.IsMissing(Start))
                {
                    _text = text;
                }
                else
                {
                    int start = Math.Max(0, Math.Min(_text.Length, Convert.ToInt32(Start) - 1));
                    bool overwrite = !CellValues.IsMissing(Overwrite) && Convert.ToBoolean(Overwrite);
                    _text = overwrite ? _text.Substring(0, start) + text : _text.Insert(start, text);
                }

                _sheet.Application.OnChanged();
            }

            return _text;
        }

        public void Delete()
        {
            Cell cell = _sheet.GetCell(_row, _column);
            if (cell != null && cell.Comment == this)
            {
                cell.Comment = null;
                _sheet.RemoveIfEmpty(_row, _column);
                _sheet.Application.OnChanged();
            }
        }
    }

    /// <summary>
    /// Only a TextFrame is offered here, while the Shape behind an Excel note also has a size, a
    /// position and visibility.
    /// </summary>
    public class Shape
    {
        internal Shape()
        {
            TextFrame = new TextFrame();
        }

        public TextFrame TextFrame { get; }
    }

    public class TextFrame
    {
        /// <summary>
        /// AutoSize is only stored in this stub; in Excel, setting it to true resizes the note's
        /// box to fit its text.
        /// </summary>
        public bool AutoSize { get; set; }
    }

    // ---------------------------------------------------------------------- conditional formats

    /// <summary>The conditional formats that apply to (part of) a range.</summary>
    public class FormatConditions : IEnumerable
    {
        private readonly Range _range;

        internal FormatConditions(Range range)
        {
            _range = range;
        }

        private List<FormatCondition> Matching =>
            _range.Sheet.FormatConditionList.Where(x => x.Areas.Any(a => _range.Areas0.Any(b => a.Intersect(b) != null))).ToList();

        /// <summary>Adds a rule for the range: xlCellValue compares the cell with Formula1; xlExpression is true when Formula1 is.</summary>
        public dynamic Add(XlFormatConditionType Type, object Operator = null, object Formula1 = null, object Formula2 = null,
            object String = null, object TextOperator = null, object DateOperator = null, object ScopeType = null)
        {
            // Only Type, Operator and Formula1 are kept; Formula2 and the other arguments are
            // ignored here, whereas Excel takes Formula2 as the upper bound of an xlBetween rule.
            var condition = new FormatCondition(_range.Sheet, _range.Areas0, Type,
                CellValues.IsMissing(Operator) ? XlFormatConditionOperator.xlBetween : (XlFormatConditionOperator)Convert.ToInt32(Operator),
                FormatCondition.ToFormula(Formula1));
            lock (_range.Sheet.StateLock)
                _range.Sheet.FormatConditionList.Add(condition);
            _range.Application.OnChanged();
            return condition;
        }

        public IEnumerator GetEnumerator() => Matching.GetEnumerator();
    }

    public class FormatCondition
    {
        private readonly Worksheet _sheet;
        private string _numberFormat;

        internal FormatCondition(Worksheet sheet, IEnumerable<Area> areas, XlFormatConditionType type, XlFormatConditionOperator op, string formula1)
        {
            _sheet = sheet;
            Areas = areas.ToList();
            Type = (int)type;
            Operator = (int)op;
            Formula1 = formula1;
            Interior = new Interior();
        }

        internal List<Area> Areas { get; }

        internal string NumberFormatValue => _numberFormat;

        internal int Type { get; }

        internal int Operator { get; }

        public string Formula1 { get; }

        public Interior Interior { get; }

        public dynamic NumberFormat
        {
            get { return _numberFormat; }
            set
            {
                _numberFormat = value?.ToString();
                _sheet.Application.OnChanged();
            }
        }

        public void Delete()
        {
            lock (_sheet.StateLock)
                _sheet.FormatConditionList.Remove(this);
            _sheet.Application.OnChanged();
        }

        /// <summary>A constant given for Formula1/2 becomes a formula as Excel stores it: 0 → "=0", NULL → "=\"NULL\"".</summary>
        internal static string ToFormula(object value)
        {
            if (CellValues.IsMissing(value))
                return null;
            if (value is string s)
            {
                if (s.StartsWith("="))
                    return s;
                object typed = CellValues.ParseTyped(s, out _);
                if (typed is double d)
                    return "=" + d.ToString("R", CultureInfo.InvariantCulture);
                return "=\"" + s.Replace("\"", "\"\"") + "\"";
            }

            if (value is bool b)
                return b ? "=TRUE" : "=FALSE";
            return "=" + Convert.ToDouble(value, CultureInfo.InvariantCulture).ToString("R", CultureInfo.InvariantCulture);
        }

        internal bool Covers(int row, int col) => Areas.Any(a => a.Contains(row, col));

        /// <summary>Whether the rule holds for the cell.</summary>
        internal bool IsMet(int row, int col, object value)
        {
            if (Type == (int)XlFormatConditionType.xlExpression)
                return Formulas.IsTrue(Formulas.Evaluate(_sheet, Formula1, 0));

            // The add-in's cell-value rules all use xlEqual.
            object first = Formula1 == null ? null : Formulas.Evaluate(_sheet, Formula1, 0);
            // Any operator but xlEqual makes a cell-value rule never hold here, while Excel also
            // tests xlBetween, xlGreater and its other operators.
            return Operator == (int)XlFormatConditionOperator.xlEqual && Formulas.Compare(value ?? (first is string ? (object)"" : 0d), first) == 0;
        }

        /// <summary>Takes the cleared area out of the rule's areas; the rule goes when nothing is left.</summary>
        internal void RemoveArea(Area cleared)
        {
            var remaining = new List<Area>();
            foreach (Area a in Areas)
            {
                Area? overlap = a.Intersect(cleared);
                if (overlap == null)
                {
                    remaining.Add(a);
                    continue;
                }

                Area o = overlap.Value;
                if (o.Row1 > a.Row1) remaining.Add(new Area(a.Row1, a.Col1, o.Row1 - 1, a.Col2));
                if (o.Row2 < a.Row2) remaining.Add(new Area(o.Row2 + 1, a.Col1, a.Row2, a.Col2));
                if (o.Col1 > a.Col1) remaining.Add(new Area(o.Row1, a.Col1, o.Row2, o.Col1 - 1));
                if (o.Col2 < a.Col2) remaining.Add(new Area(o.Row1, o.Col2 + 1, o.Row2, a.Col2));
            }

            Areas.Clear();
            Areas.AddRange(remaining);
            if (Areas.Count == 0)
                _sheet.FormatConditionList.Remove(this);
        }
    }

    // ---------------------------------------------------------------------- data validation

    internal sealed class ValidationRule
    {
        public int Type;
        public int AlertStyle;
        public string Formula1;
        public bool IgnoreBlank = true;
        public bool InCellDropdown = true;

        public ValidationRule Clone() => (ValidationRule)MemberwiseClone();
    }

    /// <summary>
    /// Data validation of a range. Reading a property fails, as in Excel, when a cell of the range
    /// has no validation or the cells disagree.
    /// </summary>
    public class Validation
    {
        private readonly Range _range;

        internal Validation(Range range)
        {
            _range = range;
        }

        public int Type => (int)Read(x => x.Type);

        public string Formula1 => (string)Read(x => x.Formula1);

        public bool IgnoreBlank
        {
            get { return (bool)Read(x => x.IgnoreBlank); }
            set { Change(x => x.IgnoreBlank = value); }
        }

        public bool InCellDropdown
        {
            get { return (bool)Read(x => x.InCellDropdown); }
            set { Change(x => x.InCellDropdown = value); }
        }

        /// <summary>Adds validation to every cell; fails when a cell already has some (call Delete first).</summary>
        public void Add(XlDVType Type, object AlertStyle = null, object Operator = null, object Formula1 = null, object Formula2 = null)
        {
            // Operator and Formula2 are not kept here, whereas Excel uses them to bound
            // whole-number, decimal, date and text-length rules; only Type, AlertStyle and
            // Formula1 reach the stored rule.
            Worksheet sheet = _range.Sheet;
            foreach (Area a in _range.Areas0)
            {
                if (sheet.ExistingCells(a).Any(x => x.Value.Validation != null))
                    throw new COMException("Application-defined or object-defined error", unchecked((int)0x800A03EC));
            }

            if (Type == XlDVType.xlValidateList && (CellValues.IsMissing(Formula1) || (!Formula1.ToString().StartsWith("=") && Formula1.ToString().Length > 255)))
                throw new COMException("Application-defined or object-defined error", unchecked((int)0x800A03EC));

            var rule = new ValidationRule
            {
                Type = (int)Type,
                AlertStyle = CellValues.IsMissing(AlertStyle) ? (int)XlDVAlertStyle.xlValidAlertStop : Convert.ToInt32(AlertStyle),
                Formula1 = CellValues.IsMissing(Formula1) ? null : Convert.ToString(Formula1, CultureInfo.CurrentCulture)
            };

            foreach (Area a in _range.Areas0)
            {
                for (int r = a.Row1; r <= a.Row2; r++)
                {
                    for (int c = a.Col1; c <= a.Col2; c++)
                        sheet.GetOrCreateCell(r, c).Validation = rule.Clone();
                }
            }

            sheet.Application.OnChanged();
        }

        public void Delete()
        {
            Worksheet sheet = _range.Sheet;
            foreach (Area a in _range.Areas0)
            {
                foreach (var pair in sheet.ExistingCells(a).Where(x => x.Value.Validation != null).ToList())
                {
                    pair.Value.Validation = null;
                    sheet.RemoveIfEmpty(pair.Key.Row, pair.Key.Col);
                }
            }

            sheet.Application.OnChanged();
        }

        private object Read(Func<ValidationRule, object> property)
        {
            object result = null;
            bool first = true;
            foreach ((int r, int c) in _range.SampleCells())
            {
                ValidationRule rule = _range.Sheet.GetCell(r, c)?.Validation;
                if (rule == null)
                    throw new COMException("Application-defined or object-defined error", unchecked((int)0x800A03EC));
                object value = property(rule);
                if (first)
                {
                    result = value;
                    first = false;
                }
                else if (!Equals(result, value))
                {
                    throw new COMException("Application-defined or object-defined error", unchecked((int)0x800A03EC));
                }
            }

            return result;
        }

        private void Change(Action<ValidationRule> change)
        {
            bool any = false;
            foreach ((int r, int c) in _range.SampleCells())
            {
                ValidationRule rule = _range.Sheet.GetCell(r, c)?.Validation;
                if (rule == null)
                    continue;
                change(rule);
                any = true;
            }

            if (!any)
                throw new COMException("Application-defined or object-defined error", unchecked((int)0x800A03EC));
        }

        /// <summary>The entries of a list rule: the cells Formula1 refers to, or its list-separated constants.</summary>
        internal static List<string> ListItems(Worksheet sheet, ValidationRule rule)
        {
            string formula = rule.Formula1 ?? "";
            if (formula.StartsWith("="))
            {
                Range source = Range.Parse(sheet.Parent, formula.Substring(1), sheet);
                if (source == null)
                    return new List<string>();
                Area a = source.Areas0[0];
                var items = new List<string>();
                for (int r = a.Row1; r <= a.Row2; r++)
                {
                    for (int c = a.Col1; c <= a.Col2; c++)
                        items.Add(source.Sheet.TextAt(r, c));
                }

                return items;
            }

            string separator = CultureInfo.CurrentCulture.TextInfo.ListSeparator;
            return formula.Split(new[] { separator }, StringSplitOptions.None).Select(x => x.Trim()).ToList();
        }
    }
}
