namespace SyreRo.Model.SyncData
{
    /// <summary>
    /// One usable comparison key (unique index) of a table; IndexName is empty when the table has
    /// none.
    /// </summary>
    public class SyncTableIndexInfo
    {
        public SyncTableIndexInfo(string schemaName, string tableName, string indexName)
        {
            SchemaName = schemaName;
            TableName = tableName;
            IndexName = indexName;
        }

        public string SchemaName { get; }

        public string TableName { get; }

        public string IndexName { get; }
    }
}
