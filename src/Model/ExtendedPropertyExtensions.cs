using System.Collections.Generic;
using System.Linq;

namespace SyreRo.Model
{
    /// <summary>
    /// Lookups in the list of extended properties read for one table.
    /// </summary>
    public static class ExtendedPropertyExtensions
    {
        /// <summary>
        /// Columns that carry the property with exactly this value, e.g. every column flagged
        /// mandatory.
        /// </summary>
        public static List<string> GetExtendedPropertyColumnNames(List<ExtendedProperty> extendedProperties, string name, string value)
        {
            return extendedProperties
                .Where(x => x.IsColumnProperty && x.PropertyName == name && x.PropertyValue == value)
                .Select(x => x.ColumnName)
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// The first column that carries the property with this value, or null.
        /// </summary>
        public static string GetExtendedPropertyColumnName(List<ExtendedProperty> extendedProperties, string name, string value)
        {
            return GetExtendedPropertyColumnNames(extendedProperties, name, value).FirstOrDefault();
        }

        /// <summary>
        /// The property's value by column name; a column listed twice keeps its last value.
        /// </summary>
        public static Dictionary<string, string> GetExtendedPropertyValueByColumnName(List<ExtendedProperty> extendedProperties, string name)
        {
            var result = new Dictionary<string, string>();
            foreach (var extendedProperty in extendedProperties.Where(x => x.IsColumnProperty && x.PropertyName == name))
                result[extendedProperty.ColumnName] = extendedProperty.PropertyValue;
            return result;
        }

        /// <summary>
        /// True when a table-level (isColumnProperty false) or column-level property with this
        /// name and value exists.
        /// </summary>
        public static bool HasExtendedProperty(List<ExtendedProperty> extendedProperties, bool isColumnProperty, string name, string value)
        {
            return extendedProperties.Any(x => x.IsColumnProperty == isColumnProperty && x.PropertyName == name && x.PropertyValue == value);
        }

        /// <summary>
        /// The value of the first table-level (isColumnProperty false) or column-level property
        /// with this name, or null.
        /// </summary>
        public static string GetExtendedPropertyValue(List<ExtendedProperty> extendedProperties, bool isColumnProperty, string name)
        {
            return extendedProperties.FirstOrDefault(x => x.IsColumnProperty == isColumnProperty && x.PropertyName == name)?.PropertyValue;
        }

        /// <summary>
        /// Builds "ORDER BY ..." from the export sort properties of the columns. Each value has the
        /// form of a sort setting ("asc" or "desc", optionally the separator and a 1-based index);
        /// without any such property the result is null and no order is added.
        /// </summary>
        public static string GetTableOrderByClause(List<ExtendedProperty> extendedProperties)
        {
            var sortInfo = extendedProperties
                .Where(x => x.IsColumnProperty && x.PropertyName == InternalExtendedProperties.ExportOrderBy.Name)
                .Select(x => new InternalSortInfo(x.ColumnName, x.PropertyValue))
                .OrderBy(x => x.SortIndex)
                .ToList();

            return sortInfo.Count == 0 ? null : "ORDER BY " + string.Join(", ", sortInfo);
        }
    }
}
