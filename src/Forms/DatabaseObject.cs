namespace SyreRo.Forms
{
    /// <summary>
    /// A table or view shown as a node of the table selector tree (kept in the node's Tag).
    /// </summary>
    public class DatabaseObject
    {
        public DatabaseObject(string objectName, string objectType, string displayObjectName)
        {
            ObjectName = objectName;
            ObjectType = objectType;
            DisplayObjectName = displayObjectName;
        }

        public string ObjectName { get; set; }

        public string ObjectType { get; set; }

        public string DisplayObjectName { get; set; }
    }
}
