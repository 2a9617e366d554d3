/*
 * Reads an Excel filter's first criterion. If its runtime type is named Object[*], it is converted
 * with ToArray; other values are returned as they are, and any exception yields null.
 */
namespace SyreRo.Model
{
    using System;
    using System.Collections;

    using SyreRo.Controller;

    using Microsoft.Office.Interop.Excel;

    public static class FilterExtensions
    {
        public static object GetCriteria1(this Filter filter)
        {
            try
            {
                return filter.Criteria1.GetType().Name == "Object[*]" ? ((IList)filter.Criteria1).ToArray() : filter.Criteria1;
            }
            catch
            {
                return null;
            }
        }
    }
}
