/*
 * Holds the list, thousands and decimal separators and the date pattern as static settable
 * properties shared across the process. Each stays null until something assigns it.
 */
namespace SyreRo.Model
{
    public static class ExcelLocalizedProperties
    {
        public static string ListSeparator { get; set; }
        public static string ThousandsSeparator { get; set; }
        public static string DecimalSeparator { get; set; }
        public static string DatePattern { get; set; }
    }
}
