// Stand-in for the Excel object model (Microsoft.Office.Interop.Excel) on this machine, where Excel
// does not exist: the enumerations the add-in uses, with Excel's numeric values.
namespace Microsoft.Office.Interop.Excel
{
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
        xlTop10Items = 3,
        xlBottom10Items = 4,
        xlTop10Percent = 5,
        xlBottom10Percent = 6,
        xlFilterValues = 7,
        xlFilterCellColor = 8,
        xlFilterFontColor = 9,
        xlFilterIcon = 10,
        xlFilterDynamic = 11,
        xlFilterNoFill = 12,
        xlFilterAutomaticFontColor = 13,
        xlFilterNoIcon = 14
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
        xlFilterAllDatesInPeriodDecember = 32,
        xlFilterAboveAverage = 33,
        xlFilterBelowAverage = 34
    }

    public enum XlCellType
    {
        xlCellTypeVisible = 12
    }

    public enum XlDVAlertStyle
    {
        xlValidAlertStop = 1,
        xlValidAlertWarning = 2,
        xlValidAlertInformation = 3
    }

    public enum XlDVType
    {
        xlValidateInputOnly = 0,
        xlValidateWholeNumber = 1,
        xlValidateDecimal = 2,
        xlValidateList = 3,
        xlValidateDate = 4,
        xlValidateTime = 5,
        xlValidateTextLength = 6,
        xlValidateCustom = 7
    }

    public enum XlFormatConditionOperator
    {
        xlBetween = 1,
        xlNotBetween = 2,
        xlEqual = 3,
        xlNotEqual = 4,
        xlGreater = 5,
        xlLess = 6,
        xlGreaterEqual = 7,
        xlLessEqual = 8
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
        xlR1C1 = -4150,
        xlA1 = 1
    }

    public enum XlSheetVisibility
    {
        xlSheetVisible = -1,
        xlSheetHidden = 0,
        xlSheetVeryHidden = 2
    }

    public enum XlSortDataOption
    {
        xlSortNormal = 0,
        xlSortTextAsNumbers = 1
    }

    public enum XlSortMethod
    {
        xlPinYin = 1,
        xlStroke = 2
    }

    public enum XlSortOn
    {
        xlSortOnValues = 0,
        xlSortOnCellColor = 1,
        xlSortOnFontColor = 2,
        xlSortOnIcon = 3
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
