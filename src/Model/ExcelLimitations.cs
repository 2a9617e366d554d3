/*
 * Collects fixed Excel size limits as static getters that return constants, so checks and messages
 * share one value. For example, MaximumNumberOfRows supplies the figure in the preload filter
 * messages of DialogMessages.
 */
namespace SyreRo.Model
{
    internal class ExcelLimitations //https://support.microsoft.com/en-us/office/excel-specifications-and-limits-1672b34d-7043-467e-8e27-269d656771c3
    {
        public static int CharLimitDropdown
        {
            get { return 1861; }
        }

        public static int ValidationListLimit
        {
            get { return 32767; }
        } //Excel Limit

        public static int MaximumFieldsDataForm
        {
            get { return 32; }
        } //Excel Limit

        public static int MaximumLengthSheetName
        {
            get { return 31; }
        } // Excel Limit

        public static int MaximumNumberOfColumns
        {
            get { return 16384; }
        } // Excel Limit

        public static int MaximumNumberOfRows
        {
            get { return 1048576; }
        } // Excel Limit
    }
}
