// Stand-in for the Excel object model (Microsoft.Office.Interop.Excel) on this machine, where Excel
// does not exist: a small formula evaluator (text and number constants, cell references, names,
// comparisons) for the add-in's conditional formats (e.g. =$E$2="Upsert") and for formulas in
// cells. Anything else (arithmetic, functions, ...) gives #NAME?.
using System;
using System.Globalization;
using System.Text;

namespace Microsoft.Office.Interop.Excel
{
    internal static class Formulas
    {
        private const int MaxDepth = 64;

        public static object Evaluate(Worksheet sheet, string formula, int depth)
        {
            if (formula == null)
                return null;
            if (depth > MaxDepth)
                return 0d;
            try
            {
                var parser = new Parser(sheet, formula.StartsWith("=") ? formula.Substring(1) : formula, depth);
                object result = parser.ParseComparison();
                parser.SkipSpaces();
                return parser.AtEnd ? result : "#NAME?";
            }
            catch (FormatException)
            {
                return "#NAME?";
            }
        }

        public static bool IsTrue(object value)
        {
            if (value is bool b)
                return b;
            if (value is double d)
                return d != 0;
            return false;
        }

        /// <summary>Excel's comparison: numbers before text before booleans; text ignores case; blank counts as 0 or "".</summary>
        public static int Compare(object a, object b)
        {
            if (a == null) a = b is string ? (object)"" : b is bool ? (object)false : 0d;
            if (b == null) b = a is string ? (object)"" : a is bool ? (object)false : 0d;
            int rankA = Rank(a), rankB = Rank(b);
            if (rankA != rankB)
                return rankA.CompareTo(rankB);
            if (a is double da)
                return da.CompareTo((double)b);
            if (a is bool ba)
                return ba.CompareTo((bool)b);
            return string.Compare(a.ToString(), b.ToString(), StringComparison.CurrentCultureIgnoreCase);
        }

        private static int Rank(object value) => value is double ? 0 : value is bool ? 2 : 1;

        /// <summary>
        /// Errors are plain strings in this stub, so a cell holding the text "#REF!" is treated as
        /// an error, while Excel keeps error values apart from text.
        /// </summary>
        private static bool IsError(object value) => value is string s && s.StartsWith("#") && (s.EndsWith("!") || s.EndsWith("?") || s == "#N/A");

        private sealed class Parser
        {
            private readonly Worksheet _sheet;
            private readonly string _text;
            private readonly int _depth;
            private int _pos;

            public Parser(Worksheet sheet, string text, int depth)
            {
                _sheet = sheet;
                _text = text;
                _depth = depth;
            }

            public bool AtEnd => _pos >= _text.Length;

            public void SkipSpaces()
            {
                while (_pos < _text.Length && _text[_pos] == ' ')
                    _pos++;
            }

            private bool Take(string token)
            {
                SkipSpaces();
                if (string.CompareOrdinal(_text, _pos, token, 0, token.Length) == 0)
                {
                    _pos += token.Length;
                    return true;
                }

                return false;
            }

            public object ParseComparison()
            {
                object left = ParsePrimary();
                while (true)
                {
                    string op = Take("<>") ? "<>" : Take("<=") ? "<=" : Take(">=") ? ">=" : Take("=") ? "=" : Take("<") ? "<" : Take(">") ? ">" : null;
                    if (op == null)
                        return left;
                    object right = ParsePrimary();
                    if (IsError(left)) return left;
                    if (IsError(right)) return right;
                    int c = Compare(left, right);
                    switch (op)
                    {
                        case "=": left = c == 0; break;
                        case "<>": left = c != 0; break;
                        case "<": left = c < 0; break;
                        case ">": left = c > 0; break;
                        case "<=": left = c <= 0; break;
                        default: left = c >= 0; break;
                    }
                }
            }

            private object ParsePrimary()
            {
                SkipSpaces();
                if (AtEnd)
                    throw new FormatException();
                char ch = _text[_pos];
                if (ch == '"')
                {
                    var sb = new StringBuilder();
                    _pos++;
                    while (true)
                    {
                        if (AtEnd)
                            throw new FormatException();
                        if (_text[_pos] == '"')
                        {
                            if (_pos + 1 < _text.Length && _text[_pos + 1] == '"')
                            {
                                sb.Append('"');
                                _pos += 2;
                                continue;
                            }

                            _pos++;
                            return sb.ToString();
                        }

                        sb.Append(_text[_pos++]);
                    }
                }

                // A leading minus sign does not start a number here; it leaves the reference token
                // empty and gives #NAME?, whereas Excel reads =-5 as minus five.
                if (char.IsDigit(ch) || ch == '.')
                {
                    int start = _pos;
                    while (!AtEnd && (char.IsDigit(_text[_pos]) || _text[_pos] == '.' || _text[_pos] == 'E' || _text[_pos] == 'e'
                        || ((_text[_pos] == '+' || _text[_pos] == '-') && (_text[_pos - 1] == 'E' || _text[_pos - 1] == 'e'))))
                        _pos++;
                    return double.Parse(_text.Substring(start, _pos - start), CultureInfo.InvariantCulture);
                }

                // A reference (optionally with a sheet) or a name.
                int begin = _pos;
                if (ch == '\'')
                {
                    _pos++;
                    while (!AtEnd && !(_text[_pos] == '\'' && (_pos + 1 >= _text.Length || _text[_pos + 1] != '\'')))
                        _pos += _text[_pos] == '\'' ? 2 : 1;
                    _pos++;
                }

                while (!AtEnd && (char.IsLetterOrDigit(_text[_pos]) || "_.$!:".IndexOf(_text[_pos]) >= 0 || (_text[_pos] == '\'' && _pos > begin)))
                    _pos++;
                string token = _text.Substring(begin, _pos - begin);
                if (token.Length == 0)
                    throw new FormatException();

                Range range = Range.Parse(_sheet.Parent, token, _sheet);
                if (range == null)
                    return "#NAME?";
                // Only the top-left cell of a multi-cell reference is read, unlike Excel, which
                // does not reduce a range to its first cell this way.
                Area a = range.Areas0[0];
                Cell cell = range.Sheet.GetCell(a.Row1, a.Col1);
                if (cell?.Formula != null)
                    return Evaluate(range.Sheet, cell.Formula, _depth + 1);
                return cell?.Value;
            }
        }
    }
}
