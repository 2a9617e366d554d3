/*
 * Maps the readable names of filter operators to short comparison prefixes, and builds fresh lists
 * of operator names and date criteria on every property read, so a caller can change a returned
 * list without affecting later reads.
 */
using System.Collections.Generic;

namespace SyreRo.Forms.TableProperties
{
    internal class FilterOperator
    {
        internal const string IsEqualTo = "is equal to";
        internal const string IsNotEqualTo = "is not equal to";
        internal const string BeginsWith = "begins with";
        internal const string EndsWith = "ends with";
        internal const string Contains = "contains";
        internal const string IsGreaterThan = "is greater than";
        internal const string IsGreaterThanOrEqualTo = "is greater than or equal to";
        internal const string IsLessThan = "is less than";
        internal const string IsLessThanOrEqualTo = "is less than or equal to";
        internal const string IsNull = "is blank";
        internal const string IsNotNull = "is not blank";

        /// <summary>
        /// Names with no symbol (equal to, begins with, ends with, contains), unknown names and
        /// null all fall through to string.Empty, so this result alone cannot tell those cases
        /// apart. For example, "is not equal to" gives "&lt;&gt;", while "contains" gives "".
        /// </summary>
        internal static string GetOperator(string operatorName)
        {
            switch (operatorName)
            {
                case IsEqualTo: return string.Empty;
                case IsNotEqualTo: return "<>";
                case IsGreaterThan: return ">";
                case IsGreaterThanOrEqualTo: return ">=";
                case IsLessThan: return "<";
                case IsLessThanOrEqualTo: return "<=";
                // Blank tests return a whole prefix, "NULL" or "<>NULL", instead of only a
                // comparison symbol.
                case IsNull: return "NULL";
                case IsNotNull: return "<>NULL";
                default: return string.Empty;
            }
        }

        /// <summary>
        /// Twelve entries: an empty string first, then every operator constant in declaration
        /// order.
        /// </summary>
        internal static List<string> OperatorNames
        {
            get { return new List<string>() { string.Empty, IsEqualTo, IsNotEqualTo, BeginsWith, EndsWith, Contains, IsGreaterThan, IsGreaterThanOrEqualTo, IsLessThan, IsLessThanOrEqualTo, IsNull, IsNotNull }; }
        }

        /// <summary>
        /// Only the equality pair is listed here, which is a subset of OperatorNames.
        /// </summary>
        internal static List<string> OperatorNamesWithDistinctValueSupport
        {
            get { return new List<string>() { IsEqualTo, IsNotEqualTo }; }
        }

        /// <summary>
        /// Thirty-two criteria: twelve relative periods plus YearToDate, four quarters and twelve
        /// months.
        /// </summary>
        internal static List<string> DateFilterCriteriaList
        {
            get
            {
                return new List<string>()
                {
                    "Today", "Yesterday", "Tomorrow", 
                    "ThisWeek", "LastWeek", "NextWeek",
                    "ThisMonth", "LastMonth", "NextMonth",
                    "ThisQuarter", "LastQuarter", "NextQuarter",
                    "ThisYear", "LastYear", "NextYear", "YearToDate",
                    "AllDatesInPeriodQuarter1", "AllDatesInPeriodQuarter2", "AllDatesInPeriodQuarter3", "AllDatesInPeriodQuarter4",
                    "AllDatesInPeriodJanuary", "AllDatesInPeriodFebruary", "AllDatesInPeriodMarch", "AllDatesInPeriodApril",
                    "AllDatesInPeriodMay", "AllDatesInPeriodJune", "AllDatesInPeriodJuly", "AllDatesInPeriodAugust",
                    "AllDatesInPeriodSeptember", "AllDatesInPeriodOctober", "AllDatesInPeriodNovember", "AllDatesInPeriodDecember"
                };
            }
        }

        /// <summary>
        /// Holds the two blank-test names, the only ones that GetOperator maps to a prefix
        /// containing NULL.
        /// </summary>
        internal static List<string> NullableOperatorNames
        {
            get { return new List<string>() { IsNull, IsNotNull }; }
        }
    }
}
