namespace SyreRo.Model
{
    /// <summary>
    /// Column facts from the server that make a column read only: system-versioning (temporal)
    /// columns and computed columns.
    /// </summary>
    public class ColumnInfo
    {
        public ColumnInfo(string columnName, bool isTemporalTableColumn, bool isComputedColumn)
        {
            ColumnName = columnName;
            IsTemporalTableColumn = isTemporalTableColumn;
            IsComputedColumn = isComputedColumn;
        }

        public string ColumnName { get; set; }

        public bool IsTemporalTableColumn { get; set; }

        public bool IsComputedColumn { get; set; }
    }
}
