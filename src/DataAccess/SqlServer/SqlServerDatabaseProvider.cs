using System.Collections.Generic;
using System.Data;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Windows.Forms;
using SyreRo.Model;

namespace SyreRo.DataAccess.SqlServer
{
    /// <summary>
    /// Provides access to a SQL server functions
    /// </summary>
    class SqlServerDatabaseProvider : SqlServerProviderBase, IDatabaseProvider
    {
        /// <summary>
        /// Used for servers older than SQL 2008 and for Fabric; it lists every non-excluded
        /// database without checking whether the user can open it.
        /// </summary>
        public static string GetAllDatabasesQueryLegacy => "SELECT name FROM master.dbo.sysdatabases WHERE name NOT IN (" + ApplicationState.ExcludedDatabases + ") ORDER BY name;";
        /// <summary>
        /// HAS_DBACCESS(name) = 1 keeps only the databases the current login can open.
        /// </summary>
        public static string GetAllDatabasesQuery => "SELECT name FROM master.dbo.sysdatabases WHERE name NOT IN (" + ApplicationState.ExcludedDatabases + ") AND HAS_DBACCESS(name) = 1 ORDER BY name;";
        /// <summary>
        /// Azure can return NULL from HAS_DBACCESS, so NULL rows are kept as well to avoid dropping
        /// databases the user may reach.
        /// </summary>
        public static string GetAllDatabasesAzureQuery => "SELECT D.name FROM sys.databases D WHERE D.name NOT IN (" + ApplicationState.ExcludedDatabases + ") AND (HAS_DBACCESS(D.name) = 1 OR HAS_DBACCESS(D.name) IS NULL) ORDER BY D.name";
        public static string GetProductVersionQuery { get; } = "SELECT SERVERPROPERTY ('ProductVersion') ";

        /// <summary>
        /// The 5 is passed to the base constructor together with the connection and database.
        /// </summary>
        public SqlServerDatabaseProvider(MdmConnection connection, string database, bool throwExceptionOnError = false)
            : base(connection, database, 5, throwExceptionOnError)
        {
        }

        /// <summary>
        /// Gets a list of all databases along with an indication of whether each database uses MDM or not.
        /// </summary>
        /// <remarks>
        /// Assumes an instance exists and has its connection and connection attribuets properly set.
        /// </remarks>
        /// <returns>A list of database names and states as DatabaseVersion objects</returns>
        public List<DatabaseVersion> GetDatabases()
        {
            DataTable table;
            bool isAzureServer = false;
            // Old servers and Fabric both take the legacy query, and isAzureServer stays false for
            // them, so their entries are never marked as cloud.
            if (ServerVersion < SqlServerVersion.SQL2008 || IsMicrosoftFabric(Server))
            {
                table = RunSqlQuery(GetAllDatabasesQueryLegacy);
            }
            else
            {
                isAzureServer = IsAzureServer();
                table = RunSqlQuery(isAzureServer ? GetAllDatabasesAzureQuery : GetAllDatabasesQuery);
            }

            var result = new List<DatabaseVersion>();
            if (table != null)
            {
                for (int idx = 0; idx < table.Rows.Count; idx++)
                {
                    // Only Azure rows carry the cloud flags; IsAzureSynapse is checked again for
                    // every row.
                    DatabaseVersion databaseVersion = !isAzureServer
                                                                    ? new DatabaseVersion(table.Rows[idx][0].ToString(), false, false)
                                                                    : new DatabaseVersion(
                                                                          table.Rows[idx][0].ToString(),
                                                                          isAzureServer,
                                                                          IsAzureSynapse(Server));
                    result.Add(databaseVersion);
                }
            }

            return result;
        }

        public bool IsCloudServer()
        {
            // Servers older than SQL 2008 are treated as on-premises without asking the server.
            if (ServerVersion < SqlServerVersion.SQL2008)
                return false;

            return IsAzureServer();
        }

        /// <summary>
        /// Gets the product version of the selected database server.
        /// </summary>
        /// <returns> Product version of the selected database server.</returns>
        public string GetServerProductVersion()
        {
            // Old servers skip SERVERPROPERTY and report the version string from the client
            // connection.
            if (ServerVersion < SqlServerVersion.SQL2008)
                return Connection.ServerVersion;

            return RunScalarSqlQuery<string>(GetProductVersionQuery);
        }
    }
}
