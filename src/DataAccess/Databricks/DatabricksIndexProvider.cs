using System.Collections.Generic;
using SyreRo.Model;

namespace SyreRo.DataAccess.Databricks
{
    /// <summary>
    /// Databricks tables have no unique constraints or unique indexes besides their primary key,
    /// so there is nothing to report here.
    /// </summary>
    internal class DatabricksIndexProvider : DatabricksProviderBase, IIndexProvider
    {
        internal DatabricksIndexProvider(MdmConnection conn, string database) : base(conn, database, false)
        {
        }

        /// <returns>always empty</returns>
        public Dictionary<string, List<string>> GetUniqueConstraints(string table)
        {
            return new Dictionary<string, List<string>>();
        }

        /// <returns>always empty</returns>
        public List<string> GetUniqueIndexColumnNames(string table)
        {
            return new List<string>();
        }
    }
}
