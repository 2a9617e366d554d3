namespace SyreRo.Model
{
    public static class ExcelNumberFormats
    {
        /// <summary>
        /// Format codes assigned to cells when writing values of each type.
        /// </summary>
        public static string TimeSpan // 12:45:23
        {
            get { return "HH:mm:ss"; }
        }

        /// <summary>
        /// yyyy-MM-dd keeps dates sortable and independent of the user locale.
        /// </summary>
        public static string DateTime // Excel saves it as a serial date with a 1900 value based system by default on Windows. The serial date starts at 1.0 on January 1 00:00:00, 1900
        {
            get { return "yyyy-MM-dd HH:mm:ss"; }
        }

        public static string Date
        {
            get { return "yyyy-MM-dd"; }
        }

        public static string Text
        {
            // "@" makes Excel keep the cell content as text instead of converting it to a number
            // or date.
            get { return "@"; }
        }

        public static string Null
        {
            // Three empty sections hide positive, negative and zero values, so the cell shows
            // blank while still holding a value.
            get { return ";;;"; }
        }
    }
}
