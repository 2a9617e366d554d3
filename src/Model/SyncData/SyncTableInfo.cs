using SyreRo.DataAccess;

namespace SyreRo.Model.SyncData
{
    /// <summary>
    /// One row of the sync sheet: the table, the comparison key (unique index) chosen for it, its
    /// action (None, Sync or Upsert) and the sheet row it sits on.
    /// </summary>
    public class SyncTableInfo
    {
        public SyncTableInfo(string schemaName, string tableName, string comparisonKey, string action, int rowId)
        {
            SchemaTableName = MdmProviderBase.ParseSchemaTableName(schemaName, tableName);
            ComparisonKey = comparisonKey;
            Action = action;
            RowId = rowId;
        }

        /// <summary>
        /// The schema.table key used by the sheet mapping and the cached export data.
        /// </summary>
        public string SchemaTableName { get; }

        public string ComparisonKey { get; }

        private string Action { get; }

        public int RowId { get; }

        /// <summary>
        /// An empty action counts as None.
        /// </summary>
        public bool IsActionNone => string.IsNullOrEmpty(Action) || Action == "None";

        /// <summary>
        /// Upsert inserts and updates rows but deletes none; Sync also deletes the target rows that
        /// the source lacks.
        /// </summary>
        public bool UpsertOnly => Action == "Upsert";
    }
}
