/*
 * Names the supported database server types as display strings. It maps each type to its default
 * database name and to whether it supports system versioning.
 */
namespace SyreRo.Model
{
    public static class ServerType
    {
        public const string PostgreSQL = "PostgreSQL";

        public const string SAP = "SAP (Datasphere / HANA)";

        public const string SQLServer = "SQL Server";

        public const string Databricks = "Databricks";

        public static string[] GetServerTypes()
        {
            return new string[] { ServerType.Databricks, ServerType.PostgreSQL, ServerType.SAP, ServerType.SQLServer };
        }

        /// <summary>
        /// Offers only SAP and SQL Server, a subset of GetServerTypes.
        /// </summary>
        public static string[] GetSyncServerTypes()
        {
            return new string[] { ServerType.SAP, ServerType.SQLServer };
        }

        public static string DefaultServerType
        {
            get
            {
                return ServerType.SQLServer;
            }
        }

        /// <summary>
        /// SQL Server and any unrecognized string get "master", with matching done on exact text;
        /// SAP gets an empty name.
        /// </summary>
        public static string GetDefaultDatabaseName(string serverType)
        {
            return serverType switch
            {
                Databricks => "system",
                PostgreSQL => "postgres",
                SAP => string.Empty,
                _ => "master",
            };
        }

        public static bool HasSystemVersioningSupport(string serverType)
        {
            return serverType switch
            {
                SAP or SQLServer => true,
                _ => false,
            };
        }
    }
}
