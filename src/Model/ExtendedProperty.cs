namespace SyreRo.Model
{
    /// <summary>
    /// One stored setting of a table or column (an extended property on SQL Server, a comment
    /// entry on the other servers). Table-level properties have an empty column name.
    /// </summary>
    public class ExtendedProperty
    {
        public ExtendedProperty(string columnName, string propertyName, string propertyValue)
        {
            ColumnName = columnName;
            PropertyName = propertyName;
            PropertyValue = propertyValue;
        }

        public string ColumnName { get; set; }

        public string PropertyName { get; set; }

        public string PropertyValue { get; set; }

        public bool IsColumnProperty
        {
            get { return !string.IsNullOrEmpty(ColumnName); }
        }
    }
}
