// Stand-in for the Excel object model (Microsoft.Office.Interop.Excel) on this machine, where Excel
// does not exist: the stored state of one cell, rectangular areas and A1 references, and Excel's
// rules for turning written values into cell contents and cell contents into text.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>Formatting set on a whole row, a whole column or a cell (null = not set here).</summary>
    internal class CellStyle
    {
        /// <summary>Explicit "no fill" (Excel's xlNone), distinct from "not set here".</summary>
        public const int NoFill = -1;

        public string NumberFormat;
        public int? InteriorColor;
        public int? FontColor;
        public bool? Locked;

        public bool HasStyle => NumberFormat != null || InteriorColor != null || FontColor != null || Locked != null;
    }

    /// <summary>One stored cell: a constant (double, string or bool) or a formula, plus its formats.</summary>
    internal sealed class Cell : CellStyle
    {
        public object Value;
        public string Formula;
        public Comment Comment;
        public ValidationRule Validation;

        public bool HasContent => Value != null || Formula != null;

        public bool IsEmpty => !HasContent && !HasStyle && Comment == null && Validation == null;
    }

    /// <summary>A rectangle of cells, 1-based and inclusive.</summary>
    internal struct Area
    {
        public const int MaxRows = 1048576;
        public const int MaxColumns = 16384;

        public readonly int Row1;
        public readonly int Col1;
        public readonly int Row2;
        public readonly int Col2;

        public Area(int row1, int col1, int row2, int col2)
        {
            Row1 = Math.Min(row1, row2);
            Row2 = Math.Max(row1, row2);
            Col1 = Math.Min(col1, col2);
            Col2 = Math.Max(col1, col2);
            if (Row1 < 1 || Col1 < 1 || Row2 > MaxRows || Col2 > MaxColumns)
                throw new System.Runtime.InteropServices.COMException("Exception from HRESULT: 0x800A03EC", unchecked((int)0x800A03EC));
        }

        public int RowCount => Row2 - Row1 + 1;

        public int ColumnCount => Col2 - Col1 + 1;

        public long CellCount => (long)RowCount * ColumnCount;

        /// <summary>Spans every row (whole columns).</summary>
        public bool IsEntireColumns => Row1 == 1 && Row2 == MaxRows;

        /// <summary>Spans every column (whole rows).</summary>
        public bool IsEntireRows => Col1 == 1 && Col2 == MaxColumns;

        public bool Contains(int row, int col) => row >= Row1 && row <= Row2 && col >= Col1 && col <= Col2;

        public Area? Intersect(Area other)
        {
            int r1 = Math.Max(Row1, other.Row1), r2 = Math.Min(Row2, other.Row2);
            int c1 = Math.Max(Col1, other.Col1), c2 = Math.Min(Col2, other.Col2);
            if (r1 > r2 || c1 > c2)
                return null;
            return new Area(r1, c1, r2, c2);
        }
    }

    /// <summary>A1 references: column letters, parsing and formatting.</summary>
    internal static class A1
    {
        private static readonly Regex CellPattern = new Regex(@"^\$?([A-Za-z]{1,3})\$?(\d+)$");
        private static readonly Regex ColumnPattern = new Regex(@"^\$?([A-Za-z]{1,3})$");
        private static readonly Regex RowPattern = new Regex(@"^\$?(\d+)$");

        public static string ColumnLetters(int column)
        {
            var sb = new StringBuilder();
            while (column > 0)
            {
                int rest = (column - 1) % 26;
                sb.Insert(0, (char)('A' + rest));
                column = (column - 1) / 26;
            }

            return sb.ToString();
        }

        public static int ColumnNumber(string letters)
        {
            int result = 0;
            foreach (char ch in letters.ToUpperInvariant())
                result = result * 26 + (ch - 'A' + 1);
            return result;
        }

        /// <summary>Splits "Sheet!A1:B2" or "'My sheet'!A1" into sheet name (or null) and address.</summary>
        public static string SplitSheet(string reference, out string address)
        {
            reference = reference.Trim();
            if (reference.StartsWith("="))
                reference = reference.Substring(1).Trim();
            int bang = reference.LastIndexOf('!');
            if (bang < 0)
            {
                address = reference;
                return null;
            }

            address = reference.Substring(bang + 1);
            string sheet = reference.Substring(0, bang);
            if (sheet.Length >= 2 && sheet.StartsWith("'") && sheet.EndsWith("'"))
                sheet = sheet.Substring(1, sheet.Length - 2).Replace("''", "'");
            return sheet;
        }

        /// <summary>Parses one area such as A1, $A$1:$B$9, A:C or 2:5; null if it is not one.</summary>
        public static Area? ParseArea(string text)
        {
            string[] parts = text.Trim().Split(':');
            if (parts.Length == 1)
            {
                Match m = CellPattern.Match(parts[0]);
                if (!m.Success)
                    return null;
                return new Area(int.Parse(m.Groups[2].Value), ColumnNumber(m.Groups[1].Value), int.Parse(m.Groups[2].Value), ColumnNumber(m.Groups[1].Value));
            }

            if (parts.Length != 2)
                return null;

            Match a = CellPattern.Match(parts[0]), b = CellPattern.Match(parts[1]);
            if (a.Success && b.Success)
                return new Area(int.Parse(a.Groups[2].Value), ColumnNumber(a.Groups[1].Value), int.Parse(b.Groups[2].Value), ColumnNumber(b.Groups[1].Value));

            Match ca = ColumnPattern.Match(parts[0]), cb = ColumnPattern.Match(parts[1]);
            if (ca.Success && cb.Success)
                return new Area(1, ColumnNumber(ca.Groups[1].Value), Area.MaxRows, ColumnNumber(cb.Groups[1].Value));

            Match ra = RowPattern.Match(parts[0]), rb = RowPattern.Match(parts[1]);
            if (ra.Success && rb.Success)
                return new Area(int.Parse(ra.Groups[1].Value), 1, int.Parse(rb.Groups[1].Value), Area.MaxColumns);

            return null;
        }

        public static string Format(Area area, bool rowAbsolute, bool columnAbsolute)
        {
            string r = rowAbsolute ? "$" : "";
            string c = columnAbsolute ? "$" : "";
            if (area.IsEntireColumns && !area.IsEntireRows)
                return c + ColumnLetters(area.Col1) + ":" + c + ColumnLetters(area.Col2);
            if (area.IsEntireRows && !area.IsEntireColumns)
                return r + area.Row1 + ":" + r + area.Row2;
            string first = c + ColumnLetters(area.Col1) + r + area.Row1;
            if (area.Row1 == area.Row2 && area.Col1 == area.Col2)
                return first;
            return first + ":" + c + ColumnLetters(area.Col2) + r + area.Row2;
        }

        public static string QuoteSheet(string name)
        {
            return Regex.IsMatch(name, @"^[A-Za-z_][A-Za-z0-9_]*$") ? name : "'" + name.Replace("'", "''") + "'";
        }
    }

    /// <summary>Excel's rules for cell contents.</summary>
    internal static class CellValues
    {
        private static readonly Regex DatePattern = new Regex(@"^\d{1,4}[-/.]\d{1,2}[-/.]\d{1,4}([ T]\d{1,2}:\d{2}(:\d{2}(\.\d+)?)?)?$");
        private static readonly Regex TimePattern = new Regex(@"^\d{1,2}:\d{2}(:\d{2}(\.\d+)?)?$");

        public static bool IsMissing(object value) => value == null || value is System.Reflection.Missing || value is DBNull;

        /// <summary>
        /// Stores a written value into the cell as Excel does: numbers, dates and booleans become
        /// doubles and booleans, "=..." text becomes a formula and other text is parsed like typed
        /// input, unless the cell is formatted as text ("@").
        /// </summary>
        public static void Assign(Cell cell, object value, string numberFormat)
        {
            cell.Formula = null;
            cell.Value = null;
            if (IsMissing(value))
                return;

            switch (value)
            {
                case string s:
                    AssignText(cell, s, numberFormat);
                    return;
                case bool b:
                    cell.Value = b;
                    return;
                case DateTime dt:
                    cell.Value = dt.ToOADate();
                    // Excel gives a DateTime written to a General cell the short date format of
                    // the system locale. This stub always sets a fixed ISO-style format instead:
                    // yyyy-mm-dd, or yyyy-mm-dd hh:mm:ss when there is a time of day.
                    if (numberFormat == "General")
                        cell.NumberFormat = dt.TimeOfDay == TimeSpan.Zero ? "yyyy-mm-dd" : "yyyy-mm-dd hh:mm:ss";
                    return;
                case DateTimeOffset dto:
                    cell.Value = dto.DateTime.ToOADate();
                    return;
                case TimeSpan ts:
                    cell.Value = ts.TotalDays;
                    return;
                case char ch:
                    AssignText(cell, ch.ToString(), numberFormat);
                    return;
                case Enum e:
                    cell.Value = Convert.ToDouble(e);
                    return;
                case IConvertible conv when IsNumeric(value):
                    cell.Value = conv.ToDouble(CultureInfo.InvariantCulture);
                    return;
                default:
                    AssignText(cell, value.ToString(), numberFormat);
                    return;
            }
        }

        public static bool IsNumeric(object value)
        {
            return value is double || value is float || value is decimal || value is int || value is long || value is short
                || value is byte || value is sbyte || value is uint || value is ulong || value is ushort;
        }

        private static void AssignText(Cell cell, string s, string numberFormat)
        {
            if (s.Length == 0)
                return;
            if (numberFormat == "@")
            {
                cell.Value = s;
                return;
            }

            if (s.Length > 1 && s[0] == '=')
            {
                cell.Formula = s;
                return;
            }

            // This stub drops the leading apostrophe and keeps it nowhere. Excel strips it from
            // the value too, but keeps it as the cell's PrefixCharacter.
            if (s[0] == '\'')
            {
                cell.Value = s.Substring(1);
                return;
            }

            object parsed = ParseTyped(s, out string impliedFormat);
            cell.Value = parsed ?? s;
            if (parsed != null && impliedFormat != null && numberFormat == "General")
                cell.NumberFormat = impliedFormat;
        }

        /// <summary>Reads text as Excel reads typed input; null when it stays text.</summary>
        public static object ParseTyped(string s, out string impliedFormat)
        {
            impliedFormat = null;
            string t = s.Trim();
            if (t.Length == 0)
                return null;
            if (string.Equals(t, "TRUE", StringComparison.OrdinalIgnoreCase))
                return true;
            if (string.Equals(t, "FALSE", StringComparison.OrdinalIgnoreCase))
                return false;

            CultureInfo culture = CultureInfo.CurrentCulture;
            // Only plain numbers parse here, so text with a currency sign or in parentheses stays
            // text in this stub. Excel reads typed $5 as 5 in a currency format and (5) as -5.
            if (double.TryParse(t, NumberStyles.Float | NumberStyles.AllowThousands, culture, out double number))
                return number;
            if (t.EndsWith("%") && double.TryParse(t.TrimEnd('%'), NumberStyles.Float | NumberStyles.AllowThousands, culture, out number))
            {
                impliedFormat = "0%";
                return number / 100;
            }

            if (DatePattern.IsMatch(t))
            {
                string[] isoFormats = { "yyyy-M-d", "yyyy-M-d H:mm", "yyyy-M-d H:mm:ss", "yyyy-M-d H:mm:ss.FFFFFFF", "yyyy-M-d'T'H:mm:ss", "yyyy-M-d'T'H:mm:ss.FFFFFFF", "yyyy/M/d", "yyyy/M/d H:mm:ss" };
                if (DateTime.TryParseExact(t, isoFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime iso)
                    || DateTime.TryParse(t, culture, DateTimeStyles.None, out iso))
                {
                    impliedFormat = iso.TimeOfDay == TimeSpan.Zero ? "yyyy-mm-dd" : "yyyy-mm-dd hh:mm:ss";
                    return iso.ToOADate();
                }
            }

            if (TimePattern.IsMatch(t) && TimeSpan.TryParse(t, CultureInfo.InvariantCulture, out TimeSpan time) && time.TotalDays < 1)
            {
                impliedFormat = "hh:mm:ss";
                return time.TotalDays;
            }

            return null;
        }

        /// <summary>The constant as Range.Formula shows it.</summary>
        public static string FormulaText(Cell cell)
        {
            if (cell == null)
                return "";
            if (cell.Formula != null)
                return cell.Formula;
            switch (cell.Value)
            {
                case null:
                    return "";
                case bool b:
                    return b ? "TRUE" : "FALSE";
                case double d:
                    // Round-trip "R" text can show 17 significant digits, so 0.1+0.2 comes out as
                    // 0.30000000000000004. Excel's Range.Formula shows at most 15 significant
                    // digits and gives 0.3.
                    return d.ToString("R", CultureInfo.InvariantCulture);
                default:
                    return cell.Value.ToString();
            }
        }

        public static bool IsDateFormat(string format)
        {
            if (string.IsNullOrEmpty(format) || format == "General" || format == "@")
                return false;
            string stripped = Regex.Replace(format, "\"[^\"]*\"|\\[[^\\]]*\\]|\\\\.", "");
            return Regex.IsMatch(stripped, "[yYdDhHsS]") || (Regex.IsMatch(stripped, "[mM]") && !Regex.IsMatch(stripped, "[0#?]"));
        }

        /// <summary>The text Excel shows for a value in the given number format.</summary>
        public static string Display(object value, string format)
        {
            if (value == null)
                return "";
            if (format != null && format.Contains(";"))
            {
                string[] sections = format.Split(';');
                if (value is string)
                    return sections.Length >= 4 ? sections[3].Replace("@", (string)value) : (string)value;
                if (value is double dv)
                {
                    string section = dv > 0 || sections.Length == 1 ? sections[0] : dv < 0 ? sections[1] : sections.Length > 2 ? sections[2] : sections[0];
                    if (section.Length == 0)
                        return "";
                    return Display(dv < 0 && sections.Length > 1 ? -dv : dv, section);
                }
            }

            switch (value)
            {
                case bool b:
                    return b ? "TRUE" : "FALSE";
                case string s:
                    return s;
                case double d:
                    return DisplayNumber(d, format);
                default:
                    return value.ToString();
            }
        }

        private static string DisplayNumber(double d, string format)
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            if (string.IsNullOrEmpty(format) || format == "General" || format == "@")
                return General(d, culture);

            try
            {
                if (IsDateFormat(format))
                {
                    // Excel in the 1900 date system fills the cell with # signs for a negative
                    // serial. This stub instead formats negatives as dates back to year 100 and
                    // always gives exactly ten # signs. It also uses the .NET OLE Automation
                    // calendar, so serials below 61 show one day earlier than in Excel, which
                    // counts a 29 February 1900: serial 1 gives 31 December 1899 here but 1
                    // January 1900 in Excel.
                    if (d < -657434 || d > 2958465)
                        return new string('#', 10);
                    return DateTime.FromOADate(d).ToString(ToNetDateFormat(format), culture);
                }

                // The Excel code goes to .NET custom numeric formatting unchanged, so parts Excel
                // reads as instructions are not applied. A [Red] colour, _ spacing or * fill comes
                // out as literal characters here, where Excel would colour, pad or fill instead.
                return d.ToString(format, culture);
            }
            catch (FormatException)
            {
                return General(d, culture);
            }
        }

        private static string General(double d, CultureInfo culture)
        {
            double abs = Math.Abs(d);
            if (abs != 0 && (abs >= 1e11 || abs < 1e-9))
                return d.ToString("0.#####E+00", culture);
            return Math.Round(d, 10).ToString("0.##########", culture);
        }

        /// <summary>Turns an Excel date/time format code into a .NET custom format string.</summary>
        public static string ToNetDateFormat(string format)
        {
            var tokens = new System.Collections.Generic.List<string>();
            int i = 0;
            while (i < format.Length)
            {
                char ch = format[i];
                if (ch == '"')
                {
                    int end = format.IndexOf('"', i + 1);
                    if (end < 0) end = format.Length - 1;
                    tokens.Add("'" + format.Substring(i + 1, end - i - 1) + "'");
                    i = end + 1;
                    continue;
                }

                if (ch == '\\' && i + 1 < format.Length)
                {
                    tokens.Add("\\" + format[i + 1]);
                    i += 2;
                    continue;
                }

                if (format.Substring(i).StartsWith("AM/PM", StringComparison.OrdinalIgnoreCase))
                {
                    tokens.Add("tt");
                    i += 5;
                    continue;
                }

                char lower = char.ToLowerInvariant(ch);
                if ("ymdhs".IndexOf(lower) >= 0)
                {
                    int j = i;
                    while (j < format.Length && char.ToLowerInvariant(format[j]) == lower)
                        j++;
                    tokens.Add(new string(lower, j - i));
                    i = j;
                    continue;
                }

                tokens.Add(char.IsLetter(ch) ? "'" + ch + "'" : (ch == '/' || ch == ':' ? "\\" + ch : ch.ToString()));
                i++;
            }

            bool twelveHour = tokens.Contains("tt");
            var sb = new StringBuilder();
            for (int k = 0; k < tokens.Count; k++)
            {
                string token = tokens[k];
                switch (token[0])
                {
                    case 'y':
                        sb.Append(token.Length <= 2 ? "yy" : "yyyy");
                        break;
                    case 'd':
                        sb.Append(token.Length > 4 ? "dddd" : token);
                        break;
                    case 'h':
                        sb.Append(twelveHour ? (token.Length > 1 ? "hh" : "h") : (token.Length > 1 ? "HH" : "H"));
                        break;
                    case 's':
                        sb.Append(token.Length > 1 ? "ss" : "s");
                        break;
                    case 'm':
                        bool minutes = token.Length <= 2 && (PreviousLetterToken(tokens, k) == 'h' || NextLetterToken(tokens, k) == 's');
                        sb.Append(minutes ? (token.Length > 1 ? "mm" : "m") : (token.Length > 4 ? "MMMM" : new string('M', token.Length)));
                        break;
                    default:
                        sb.Append(token);
                        break;
                }
            }

            string result = sb.ToString();
            return result.Length == 1 ? "%" + result : result;
        }

        private static char PreviousLetterToken(System.Collections.Generic.List<string> tokens, int index)
        {
            for (int k = index - 1; k >= 0; k--)
                if ("ymdhs".IndexOf(tokens[k][0]) >= 0)
                    return tokens[k][0];
            return ' ';
        }

        private static char NextLetterToken(System.Collections.Generic.List<string> tokens, int index)
        {
            for (int k = index + 1; k < tokens.Count; k++)
                if ("ymdhs".IndexOf(tokens[k][0]) >= 0)
                    return tokens[k][0];
            return ' ';
        }

        /// <summary>Compares values the way Excel sorts: numbers, then text, then booleans; blanks last.</summary>
        public static int CompareForSort(object a, object b, bool descending, bool matchCase)
        {
            bool aBlank = a == null || (a is string sa && sa.Length == 0);
            bool bBlank = b == null || (b is string sb && sb.Length == 0);
            if (aBlank || bBlank)
                return aBlank == bBlank ? 0 : (aBlank ? 1 : -1);

            int rankA = Rank(a), rankB = Rank(b);
            int result;
            if (rankA != rankB)
                result = rankA.CompareTo(rankB);
            else if (a is double da)
                result = da.CompareTo((double)b);
            else if (a is bool ba)
                result = ba.CompareTo((bool)b);
            else
                result = string.Compare(a.ToString(), b.ToString(), CultureInfo.CurrentCulture, matchCase ? CompareOptions.None : CompareOptions.IgnoreCase);

            return descending ? -result : result;
        }

        private static int Rank(object value)
        {
            if (value is double) return 0;
            if (value is bool) return 2;
            // Any text starting with # ranks as an error value here, after booleans. Excel sorts
            // such text among other text and ranks only real error values after booleans.
            if (value is string s && s.StartsWith("#")) return 3;
            return 1;
        }

        // ------------------------------------------------------------------ criteria (COUNTIF, AutoFilter)

        internal static bool EqualsNumber(object cellValue, double number)
        {
            double? cellNumber = AsNumber(cellValue);
            return cellNumber != null && Math.Abs(cellNumber.Value - number) < 1e-9;
        }

        /// <summary>The numeric value of a cell; text that reads as a number counts, as COUNTIF does.</summary>
        public static double? AsNumber(object cellValue)
        {
            if (cellValue is double d)
                return d;
            if (cellValue is string s && ParseTyped(s, out _) is double parsed)
                return parsed;
            return null;
        }

        /// <summary>Case-insensitive match with Excel wildcards: * any run, ? one character, ~ escapes.</summary>
        public static bool WildcardMatch(string input, string pattern)
        {
            return WildcardRegex(pattern).IsMatch(input);
        }

        public static Regex WildcardRegex(string pattern)
        {
            var regex = new StringBuilder("^");
            for (int i = 0; i < pattern.Length; i++)
            {
                char ch = pattern[i];
                if (ch == '~' && i + 1 < pattern.Length)
                {
                    regex.Append(Regex.Escape(pattern[++i].ToString()));
                }
                else if (ch == '*')
                {
                    regex.Append(".*");
                }
                else if (ch == '?')
                {
                    regex.Append('.');
                }
                else
                {
                    regex.Append(Regex.Escape(ch.ToString()));
                }
            }

            regex.Append('$');
            return new Regex(regex.ToString(), RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);
        }
    }
    /// <summary>A COUNTIF / AutoFilter criterion, read once and matched against many cells.</summary>
    internal sealed class Criterion
    {
        private readonly int _kind;
        private readonly string _op = "=";
        private readonly string _text;
        private readonly double _number;
        private readonly bool _flag;
        private readonly Regex _pattern;

        public Criterion(object criterion)
        {
            if (CellValues.IsMissing(criterion))
                criterion = "";

            if (CellValues.IsNumeric(criterion))
            {
                _kind = 1;
                _number = Convert.ToDouble(criterion, CultureInfo.InvariantCulture);
                return;
            }

            if (criterion is bool b)
            {
                _kind = 2;
                _flag = b;
                return;
            }

            if (criterion is DateTime date)
            {
                _kind = 1;
                _number = date.ToOADate();
                return;
            }

            string text = criterion.ToString();
            foreach (string candidate in new[] { "<>", ">=", "<=", "=", ">", "<" })
            {
                if (text.StartsWith(candidate))
                {
                    _op = candidate;
                    text = text.Substring(candidate.Length);
                    break;
                }
            }

            _text = text;
            object operand = CellValues.ParseTyped(text, out _);
            if (operand is double d)
            {
                _kind = 3;
                _number = d;
            }
            else if (operand is bool flag)
            {
                _kind = 4;
                _flag = flag;
            }
            else
            {
                _kind = 5;
                if (_op == "=" || _op == "<>")
                    _pattern = CellValues.WildcardRegex(text);
            }
        }

        public bool Matches(object cellValue)
        {
            switch (_kind)
            {
                case 1:
                    return CellValues.EqualsNumber(cellValue, _number);
                case 2:
                    return cellValue is bool vb && vb == _flag;
            }

            bool isBlank = cellValue == null || (cellValue is string s0 && s0.Length == 0);
            if (_op == "=" || _op == "<>")
            {
                bool equal;
                if (_text.Length == 0)
                    equal = isBlank;
                else if (_kind == 3)
                    equal = CellValues.EqualsNumber(cellValue, _number);
                else if (_kind == 4)
                    equal = cellValue is bool bv && bv == _flag;
                else
                    equal = cellValue is string cs && _pattern.IsMatch(cs);
                return _op == "=" ? equal : !equal;
            }

            if (isBlank)
                return false;

            int cmp;
            if (_kind == 3)
            {
                double? cellNumber = CellValues.AsNumber(cellValue);
                if (cellNumber == null)
                    return false;
                cmp = cellNumber.Value.CompareTo(_number);
            }
            else
            {
                if (!(cellValue is string cellText))
                    return false;
                cmp = string.Compare(cellText, _text, StringComparison.CurrentCultureIgnoreCase);
            }

            switch (_op)
            {
                case ">": return cmp > 0;
                case "<": return cmp < 0;
                case ">=": return cmp >= 0;
                default: return cmp <= 0;
            }
        }
    }
}
