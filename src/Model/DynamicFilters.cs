using SyreRo.Forms.TableProperties;

namespace SyreRo.Model
{
    /// <summary>
    /// Relative date filters ("Today", "LastMonth", ...) stored as a column filter are applied as
    /// Excel dynamic AutoFilters.
    /// </summary>
    public static class DynamicFilters
    {
        /// <summary>
        /// Returns the XlDynamicFilterCriteria member name for a stored relative date filter, e.g.
        /// "ThisWeek" gives "xlFilterThisWeek"; any other filter gives null.
        /// </summary>
        public static string GetDynamicFilterName(string columnFilter)
        {
            return FilterOperator.DateFilterCriteriaList.Contains(columnFilter) ? "xlFilter" + columnFilter : null;
        }
    }
}
