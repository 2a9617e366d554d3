using System.Collections.Generic;
using System.Data;
using SyreRo.Model;

namespace SyreRo.DataAccess.Databricks
{
    /// <summary>
    /// The databases of a Databricks workspace are the Unity Catalog catalogs.
    /// </summary>
    internal class DatabricksDatabaseProvider : DatabricksProviderBase, IDatabaseProvider
    {
        /// <summary>
        /// One row per catalog the user may see, in the "catalog" column, sorted by name.
        /// </summary>
        public static string GetAllDatabasesQuery => "SHOW CATALOGS";

        /// <summary>
        /// The Apache Spark version of the SQL warehouse or cluster, with its build hash.
        /// </summary>
        public static string GetProductVersionQuery => "SELECT version()";

        #region C'tor & D'tor
        /// <summary>
        /// Queries run with a fixed timeout of 5, like the other server kinds' database providers.
        /// </summary>
        public DatabricksDatabaseProvider(MdmConnection connection, string database, bool throwExceptionOnError = false)
            : base(connection, database, 5, throwExceptionOnError)
        {
        }
        #endregion

        #region Implemented Interfaces

        #region IDatabaseProvider

        public List<DatabaseVersion> GetDatabases()
        {
            DataTable result = RunSqlQuery(GetAllDatabasesQuery);

            List<DatabaseVersion> databases = new List<DatabaseVersion>();

            // When the query yields no table, an empty list is returned rather than null.
            if (result != null)
            {
                for (int i = 0; i < result.Rows.Count; i++)
                {
                    databases.Add(new DatabaseVersion(result.Rows[i][0].ToString(), true, false));
                }
            }

            return databases;
        }

        public bool IsCloudServer()
        {
            return true;
        }

        public string GetServerProductVersion()
        {
            return RunScalarSqlQuery<string>(GetProductVersionQuery);
        }

        #endregion

        #endregion
    }
}
