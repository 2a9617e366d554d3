namespace SyreRo.Model
{
    /// <summary>
    /// A column's default value in two forms: raw, as the server's SQL expression that is written
    /// into statements, and for display, the bare value filled into new rows of the sheet.
    /// </summary>
    public class DefaultValueColumnInfo
    {
        public DefaultValueColumnInfo(string columnName, string defaultValueRaw, string defaultValueDisplay)
        {
            ColumnName = columnName;
            DefaultValueRaw = defaultValueRaw;
            DefaultValueDisplay = defaultValueDisplay;
        }

        public string ColumnName { get; set; }

        public string DefaultValueRaw { get; set; }

        public string DefaultValueDisplay { get; set; }
    }
}
