/*
 * Turns fixed hex color strings into the integer OLE color codes used by Excel interop. It parses
 * each hex with one shared ColorConverter into a Color, then passes that to ColorTranslator.ToOle.
 * Each Ole property converts again on every read, and IsValidColorHex checks a string's shape with
 * a regular expression.
 */
using System.Drawing;
using System.Text.RegularExpressions;

namespace SyreRo.Model
{
    public static class ExcelColors
    {
        // Source: https://stackoverflow.com/questions/4366180/color-the-background-of-a-cell-in-excel-using-c-sharp
        private static readonly ColorConverter ColorConverter = new ColorConverter();

        private const string ColorError = "#ff6666";
        private const string ColorChange = "#ffa64d";
        private const string ColorSyncSuccess = "#3cb043";
        private const string ColorSyncNoChanges = "#b0a9ac";
        private const string ColorSyncWarning = "#fdd017";

        public static int ColorErrorOle
        {
            get { return ConvertHexToExcelColorCode(ColorError); }
        }

        public static int ColorChangeOle
        {
            get { return ConvertHexToExcelColorCode(ColorChange); }
        }

        public static int ColorSyncSuccessOle
        {
            get { return ConvertHexToExcelColorCode(ColorSyncSuccess); }
        }

        public static int ColorSyncNoChangesOle
        {
            get { return ConvertHexToExcelColorCode(ColorSyncNoChanges); }
        }

        public static int ColorSyncWarningOle
        {
            get { return ConvertHexToExcelColorCode(ColorSyncWarning); }
        }

        public static int ColorIndexInit
        {
            get { return 0; }
        }

        public static int ConvertHexToExcelColorCode(string hex)
        {
            // ToOle puts red in the low byte, then green, then blue. So "#0000ff" gives blue 255
            // shifted left 16 bits, which is 16711680.
            return System.Drawing.ColorTranslator.ToOle(ConvertHexToColor(hex));
        }

        public static Color ConvertHexToColor(string hex)
        {
            // The converter reads the leading '#' form and throws on a string it cannot parse. The
            // cast assumes the result is a Color.
            return (Color)ColorConverter.ConvertFromString(hex);
        }

        private const string ColorHexRegEx = "^#?([A-Fa-f0-9]{6})$";

        public static bool IsValidColorHex(string hex)
        {
            if (string.IsNullOrEmpty(hex))
                return false;

            // The '#' is optional and exactly six hex digits are needed. "ff6666" and "#FF6666"
            // pass, while "#fff" or "#ff6666aa" fail; null or empty returns false before the regex
            // runs.
            return Regex.IsMatch(hex, ColorHexRegEx);
        }
    }
}
