using System.Collections.Generic;

namespace SyreRo.Model
{
    /// <summary>
    /// What the table selector read from one connection. Every dictionary is keyed by database
    /// name and starts empty, so it can be cleared and filled at once.
    /// </summary>
    public class TableCacheEntry
    {
        /// <summary>
        /// The connection key ("server#authentication type").
        /// </summary>
        public string Key { get; set; }

        public MdmConnection Connection { get; set; }

        public Dictionary<string, List<string>> TableDictionary { get; set; } = new Dictionary<string, List<string>>();

        public Dictionary<string, string> DatabaseConnectionColor { get; set; } = new Dictionary<string, string>();

        public Dictionary<string, DatabaseVersion> DatabaseVersionDictionary { get; set; } = new Dictionary<string, DatabaseVersion>();

        /// <summary>
        /// Per database: display name by table name.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> TableDisplayNameDictionary { get; set; } = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// Per database: object type by table name.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> ObjectTypeDictionary { get; set; } = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// Per database: the tables flagged as hidden.
        /// </summary>
        public Dictionary<string, List<string>> IsHiddenTableDictionary { get; set; } = new Dictionary<string, List<string>>();
    }
}
