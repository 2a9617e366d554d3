/*
 * Holds one column's autofilter settings and turns them into the operator and criteria Excel
 * expects, treating the default (zero) operator as unset.
 */
namespace SyreRo.Model
{
    using System;
    using System.Linq;

    using Microsoft.Office.Interop.Excel;

    public class InternalFilterInfo
    {
        public InternalFilterInfo(string columnName, XlAutoFilterOperator filterOperator, object criteria1, object criteria2)
        {
            ColumnName = columnName;
            Operator = filterOperator;
            Criteria1 = criteria1;
            Criteria2 = criteria2;
        }

        public string ColumnName { get; set; }

        public XlAutoFilterOperator Operator { get; set; }

        public object Criteria1 { get; set; }

        public object Criteria2 { get; set; }

        /// <summary>
        /// With no operator set, the criteria are wrapped in an array of one or two values; for
        /// example, "&gt;5" and "&lt;10" become {"&gt;5", "&lt;10"}.
        /// </summary>
        public object GetFilterCriteria1()
        {
            if (Operator == default(XlAutoFilterOperator))
            {
                return Criteria2 == null ? new object[] { Criteria1 } : new object[] { Criteria1, Criteria2 };
            }

            return Criteria1;
        }

        /// <summary>
        /// With no operator set, a first criterion containing &gt; or &lt; selects xlOr, as in the
        /// two-comparison example above, and anything else selects xlFilterValues. In that case a
        /// null Criteria1 throws.
        /// </summary>
        public XlAutoFilterOperator GetFilterOperator()
        {
            if (Operator == default(XlAutoFilterOperator))
            {
                string left = this.Criteria1.ToString();
                bool isLeftGreaterThan = left.Contains(">");
                bool isLeftComparison = isLeftGreaterThan || left.Contains("<");

                return isLeftComparison ? XlAutoFilterOperator.xlOr : XlAutoFilterOperator.xlFilterValues;
            }

            return Operator;
        }
    }
}
