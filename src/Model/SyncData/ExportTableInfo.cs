using SyreRo.DataAccess;

namespace SyreRo.Model.SyncData
{
    /// <summary>
    /// A table that can be exported. Providers list them with no action, row or count (null, -1,
    /// -1); read back from the export sheet it carries the chosen action, its sheet row and the
    /// number of rows loaded by the statistics.
    /// </summary>
    public class ExportTableInfo
    {
        public ExportTableInfo(string schemaName, string tableName, string action, int rowId, int nrOfRows)
        {
            SchemaName = schemaName;
            TableName = tableName;
            Action = action;
            RowId = rowId;
            NrOfRows = nrOfRows;
        }

        public string SchemaName { get; }

        public string TableName { get; }

        /// <summary>
        /// The schema.table key used by the sheet mapping and the cached export data.
        /// </summary>
        public string SchemaTableName => MdmProviderBase.ParseSchemaTableName(SchemaName, TableName);

        private string Action { get; }

        /// <summary>
        /// An empty action counts as None.
        /// </summary>
        public bool IsActionNone => string.IsNullOrEmpty(Action) || Action == "None";

        public int RowId { get; }

        public int NrOfRows { get; }
    }
}
