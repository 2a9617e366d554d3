/*
 * Picks the backend-specific implementation of each data-access interface from the connection's
 * selected authentication type, so callers hold only interface references and never branch on the
 * backend themselves. Every factory switches on the same value: SapServerAuthentication and
 * PostgresServerAuthentication map to their own classes, DatabricksPatAuthentication does too in
 * every factory except the restore one, and any other value falls through to the SQL Server class.
 * Each call constructs a new provider around the passed connection and database name, and nothing
 * is cached or shared between calls. A new backend needs a case in each method here, or it
 * silently gets the SQL Server implementation.
 */
using SyreRo.DataAccess.Databricks;
using SyreRo.DataAccess.PostgreSql;
using SyreRo.DataAccess.Sap;
using SyreRo.DataAccess.SqlServer;
using SyreRo.Model;

namespace SyreRo.DataAccess
{
    /// <summary>
    /// Holds only static factory methods and no instance state, so it is used without ever creating
    /// an object.
    /// </summary>
    class ProviderInstanceCreator
    {
        /// <summary>
        /// Builds the provider for reading table data. The throwExceptionOnError flag is forwarded
        /// unchanged to whichever constructor is chosen, so the caller decides how failures
        /// surface, and the default is false. Example: a connection whose type is
        /// PostgresServerAuthentication yields a PostgreSqlTableDataProvider bound to the given
        /// database.
        /// </summary>
        internal static ITableDataProvider CreateTableDataProvider(MdmConnection connection, string database, bool throwExceptionOnError = false)
        {
            // The authentication type is read at call time, so changing it on the connection
            // changes what later calls return, while providers already built keep their type.
            switch (connection.SelectedAuthenticationType)
            {
                case AuthenticationType.AuthenticationTypeEnum.SapServerAuthentication:
                    return new SapTableDataProvider(connection, database, throwExceptionOnError);
                case AuthenticationType.AuthenticationTypeEnum.PostgresServerAuthentication:
                    return new PostgreSqlTableDataProvider(connection, database, throwExceptionOnError);
                case AuthenticationType.AuthenticationTypeEnum.DatabricksPatAuthentication:
                    return new DatabricksTableDataProvider(connection, database, throwExceptionOnError);
                default:
                    // Reached for any authentication type other than the three listed above.
                    return new SqlServerTableDataProvider(connection, database, throwExceptionOnError);
            }
        }

        /// <summary>
        /// Test-connection providers take a command timeout instead of an error flag;
        /// sqlCommandTimeOut is passed through unchanged to every backend's constructor.
        /// </summary>
        internal static ITestConnectionProvider CreateTestConnectionProvider(MdmConnection connection, string database, int sqlCommandTimeOut)
        {
            switch (connection.SelectedAuthenticationType)
            {
                case AuthenticationType.AuthenticationTypeEnum.SapServerAuthentication:
                    return new SapTestConnectionProvider(connection, database, sqlCommandTimeOut);
                case AuthenticationType.AuthenticationTypeEnum.PostgresServerAuthentication:
                    return new PostgreSqlTestConnectionProvider(connection, database, sqlCommandTimeOut);
                case AuthenticationType.AuthenticationTypeEnum.DatabricksPatAuthentication:
                    return new DatabricksTestConnectionProvider(connection, database, sqlCommandTimeOut);
                default:
                    return new SqlServerTestConnectionProvider(connection, database, sqlCommandTimeOut);
            }
        }

        /// <summary>
        /// Routes the same way as CreateTableDataProvider and forwards the error flag the same way;
        /// for SQL Server the result lists databases and reports the server version.
        /// </summary>
        internal static IDatabaseProvider CreateDatabaseProvider(MdmConnection connection, string database, bool throwExceptionOnError = false)
        {
            switch (connection.SelectedAuthenticationType)
            {
                case AuthenticationType.AuthenticationTypeEnum.SapServerAuthentication:
                    return new SapDatabaseProvider(connection, database, throwExceptionOnError);
                case AuthenticationType.AuthenticationTypeEnum.PostgresServerAuthentication:
                    return new PostgreSqlDatabaseProvider(connection, database, throwExceptionOnError);
                case AuthenticationType.AuthenticationTypeEnum.DatabricksPatAuthentication:
                    return new DatabricksDatabaseProvider(connection, database, throwExceptionOnError);
                default:
                    return new SqlServerDatabaseProvider(connection, database, throwExceptionOnError);
            }
        }

        /// <summary>
        /// The caller cannot choose the error flag here: the three non-SQL Server classes are
        /// constructed with false explicitly, and the SQL Server class has a two-argument
        /// constructor that passes false to its base itself, so every branch ends up with the flag
        /// false.
        /// </summary>
        internal static IExtendedPropertyProvider CreateExtendedPropertyProvider(MdmConnection connection, string database)
        {
            switch (connection.SelectedAuthenticationType)
            {
                case AuthenticationType.AuthenticationTypeEnum.SapServerAuthentication:
                    return new SapExtendedPropertyProvider(connection, database, false);
                case AuthenticationType.AuthenticationTypeEnum.PostgresServerAuthentication:
                    return new PostgreSqlExtendedPropertyProvider(connection, database, false);
                case AuthenticationType.AuthenticationTypeEnum.DatabricksPatAuthentication:
                    return new DatabricksExtendedPropertyProvider(connection, database, false);
                default:
                    return new SqlServerExtendedPropertyProvider(connection, database);
            }
        }

        /// <summary>
        /// Default-value providers take only the connection and database; no error flag or timeout
        /// is involved.
        /// </summary>
        internal static IDefaultValueProvider CreateDefaultValueProvider(MdmConnection connection, string database)
        {
            switch (connection.SelectedAuthenticationType)
            {
                case AuthenticationType.AuthenticationTypeEnum.SapServerAuthentication:
                    return new SapDefaultValueProvider(connection, database);
                case AuthenticationType.AuthenticationTypeEnum.PostgresServerAuthentication:
                    return new PostgreSqlDefaultValueProvider(connection, database);
                case AuthenticationType.AuthenticationTypeEnum.DatabricksPatAuthentication:
                    return new DatabricksDefaultValueProvider(connection, database);
                default:
                    return new SqlServerDefaultValueProvider(connection, database);
            }
        }

        /// <summary>
        /// Same routing as the other factories, with only the connection and database passed on.
        /// </summary>
        internal static IIndexProvider CreateIndexProvider(MdmConnection connection, string database)
        {
            switch (connection.SelectedAuthenticationType)
            {
                case AuthenticationType.AuthenticationTypeEnum.SapServerAuthentication:
                    return new SapIndexProvider(connection, database);
                case AuthenticationType.AuthenticationTypeEnum.PostgresServerAuthentication:
                    return new PostgreSqlIndexProvider(connection, database);
                case AuthenticationType.AuthenticationTypeEnum.DatabricksPatAuthentication:
                    return new DatabricksIndexProvider(connection, database);
                default:
                    return new SqlServerIndexProvider(connection, database);
            }
        }

        /// <summary>
        /// Same routing again; a new backend must be added here as well as in the sibling
        /// factories.
        /// </summary>
        internal static IForeignKeyProvider CreateForeignKeyProvider(MdmConnection connection, string database)
        {
            switch (connection.SelectedAuthenticationType)
            {
                case AuthenticationType.AuthenticationTypeEnum.SapServerAuthentication:
                    return new SapForeignKeyProvider(connection, database);
                case AuthenticationType.AuthenticationTypeEnum.PostgresServerAuthentication:
                    return new PostgreSqlForeignKeyProvider(connection, database);
                case AuthenticationType.AuthenticationTypeEnum.DatabricksPatAuthentication:
                    return new DatabricksForeignKeyProvider(connection, database);
                default:
                    return new SqlServerForeignKeyProvider(connection, database);
            }
        }

        /// <summary>
        /// Only SAP and Postgres have their own cases here.
        /// </summary>
        internal static IRestoreTableDataProvider CreateRestoreTableDataProvider(MdmConnection connection, string database)
        {
            switch (connection.SelectedAuthenticationType)
            {
                case AuthenticationType.AuthenticationTypeEnum.SapServerAuthentication:
                    return new SapRestoreTableDataProvider(connection, database);
                case AuthenticationType.AuthenticationTypeEnum.PostgresServerAuthentication:
                    return new PostgreSqlRestoreTableDataProvider(connection, database);
                // A connection with DatabricksPatAuthentication also reaches this branch and
                // receives the SQL Server restore provider.
                default:
                    return new SqlServerRestoreTableDataProvider(connection, database);
            }
        }

        /// <summary>
        /// Unlike the other factories, no database name is passed: the sync provider is built from
        /// the connection and the forwarded error flag alone.
        /// </summary>
        internal static ISyncDataProvider CreateSyncDataProvider(MdmConnection connection, bool throwExceptionOnError = false)
        {
            switch (connection.SelectedAuthenticationType)
            {
                case AuthenticationType.AuthenticationTypeEnum.SapServerAuthentication:
                    return new SapSyncDataProvider(connection, throwExceptionOnError);
                case AuthenticationType.AuthenticationTypeEnum.PostgresServerAuthentication:
                    return new PostgreSqlSyncDataProvider(connection, throwExceptionOnError);
                case AuthenticationType.AuthenticationTypeEnum.DatabricksPatAuthentication:
                    return new DatabricksSyncDataProvider(connection, throwExceptionOnError);
                default:
                    return new SqlServerSyncDataProvider(connection, throwExceptionOnError);
            }
        }
    }
}
