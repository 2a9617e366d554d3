// Stand-in for the Excel object model (Microsoft.Office.Interop.Excel) on this machine, where Excel
// does not exist: the enumerations the add-in uses, with Excel's numeric values.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Each enumeration holds only the members the add-in uses, whereas Excel's own have more:
    /// XlSheetVisibility, for example, also has xlSheetHidden = 0, and XlCellType has further kinds
    /// of cells besides visible ones.
    /// </summary>
    public enum XlApplicationInternational
    {
        xlDecimalSeparator = 3,
        xlThousandsSeparator = 4,
        xlListSeparator = 5,
        xlDateSeparator = 17,
        xlDateOrder = 32
    }

    public enum XlAutoFilterOperator
    {
        xlAnd = 1,
        xlOr = 2,
        xlFilterValues = 7,
        xlFilterDynamic = 11
    }

    public enum XlDynamicFilterCriteria
    {
        xlFilterToday = 1,
        xlFilterYesterday = 2,
        xlFilterTomorrow = 3,
        xlFilterThisWeek = 4,
        xlFilterLastWeek = 5,
        xlFilterNextWeek = 6,
        xlFilterThisMonth = 7,
        xlFilterLastMonth = 8,
        xlFilterNextMonth = 9,
        xlFilterThisQuarter = 10,
        xlFilterLastQuarter = 11,
        xlFilterNextQuarter = 12,
        xlFilterThisYear = 13,
        xlFilterLastYear = 14,
        xlFilterNextYear = 15,
        xlFilterYearToDate = 16,
        xlFilterAllDatesInPeriodQuarter1 = 17,
        xlFilterAllDatesInPeriodQuarter2 = 18,
        xlFilterAllDatesInPeriodQuarter3 = 19,
        xlFilterAllDatesInPeriodQuarter4 = 20,
        xlFilterAllDatesInPeriodJanuary = 21,
        xlFilterAllDatesInPeriodFebruray = 22,
        xlFilterAllDatesInPeriodMarch = 23,
        xlFilterAllDatesInPeriodApril = 24,
        xlFilterAllDatesInPeriodMay = 25,
        xlFilterAllDatesInPeriodJune = 26,
        xlFilterAllDatesInPeriodJuly = 27,
        xlFilterAllDatesInPeriodAugust = 28,
        xlFilterAllDatesInPeriodSeptember = 29,
        xlFilterAllDatesInPeriodOctober = 30,
        xlFilterAllDatesInPeriodNovember = 31,
        xlFilterAllDatesInPeriodDecember = 32
    }

    public enum XlCellType
    {
        xlCellTypeVisible = 12
    }

    public enum XlDVAlertStyle
    {
        xlValidAlertStop = 1
    }

    public enum XlDVType
    {
        xlValidateList = 3
    }

    public enum XlFormatConditionOperator
    {
        xlBetween = 1,
        xlEqual = 3
    }

    public enum XlFormatConditionType
    {
        xlCellValue = 1,
        xlExpression = 2
    }

    public enum XlListObjectSourceType
    {
        xlSrcRange = 1
    }

    public enum XlMousePointer
    {
        xlDefault = -4143,
        xlWait = 2
    }

    public enum XlReferenceStyle
    {
        xlA1 = 1
    }

    public enum XlSheetVisibility
    {
        xlSheetVisible = -1,
        xlSheetVeryHidden = 2
    }

    public enum XlSortDataOption
    {
        xlSortNormal = 0
    }

    public enum XlSortMethod
    {
        xlPinYin = 1
    }

    public enum XlSortOn
    {
        xlSortOnValues = 0
    }

    public enum XlSortOrder
    {
        xlAscending = 1,
        xlDescending = 2
    }

    public enum XlSortOrientation
    {
        xlSortColumns = 1,
        xlSortRows = 2
    }

    public enum XlYesNoGuess
    {
        xlGuess = 0,
        xlYes = 1,
        xlNo = 2
    }
}
