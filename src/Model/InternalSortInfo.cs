/*
 * Describes one column's sort direction and its position among several sort columns, built either
 * from a stored text form or from Excel values.
 */
namespace SyreRo.Model
{
    using Microsoft.Office.Interop.Excel;
    using System;

    public class InternalSortInfo
    {
        /// <summary>
        /// The text is split on the sorting separator. A first part equal to "asc" in any case
        /// sorts ascending, and any other text sorts descending. Exactly two parts supply the
        /// index; otherwise the index is 1, and a non-numeric index throws.
        /// </summary>
        public InternalSortInfo(string columnName, string columnSorting)
        {
            string[] sortInfo = columnSorting.Split(InternalExtendedProperties.Sorting.Separator);

            ColumnName = columnName;
            SortOrder = sortInfo[0].ToLowerInvariant() == "asc" ? XlSortOrder.xlAscending : XlSortOrder.xlDescending;
            SortIndex = sortInfo.Length == 2 ? Convert.ToInt32(sortInfo[1]) : 1;
        }

        public InternalSortInfo(string columnName, XlSortOrder sortOrder, int sortIndex)
        {
            ColumnName = columnName;
            SortOrder = sortOrder;
            SortIndex = sortIndex;
        }

        public string ColumnName { get; set; }

        public XlSortOrder SortOrder { get; set; }

        /// <summary>
        /// This is used for display purposes only
        /// </summary>
        public string SortOrderDisplayName
        {
            get
            {
                return this.SortOrder == XlSortOrder.xlAscending ? "ASC" : "DESC";
            }
        }

        public int SortIndex { get; set; }

        /// <summary>
        /// Gives the column name, followed by " DESC" only when the order is descending.
        /// </summary>
        public override string ToString()
        {
            return SortOrder == XlSortOrder.xlAscending ? ColumnName : ColumnName + " DESC";
        }
    }
}
