using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;
using SyreRo.Model;

namespace SyreRo.DataAccess.SqlServer
{
    /// <summary>
    /// Base class of all SQL Server providers: opens the connection held by the
    /// MdmConnection and runs the queries of its subclasses through Microsoft.Data.SqlClient.
    /// </summary>
    internal abstract class SqlServerProviderBase : MdmProviderBase
    {
        #region Fields

        /// <summary>
        /// "The statement conflicted with the ... constraint" (check and foreign key constraints).
        /// </summary>
        private const int ConstraintConflictErrorNumber = 547;

        /// <summary>
        /// "The attempted operation failed because the target object has a block predicate that
        /// conflicts with this operation" (row-level security).
        /// </summary>
        private const int BlockPredicateErrorNumber = 33504;

        private static readonly object AuthenticationProviderLock = new object();
        private static bool _authenticationProviderRegistered;

        private readonly MdmConnection _mdmConnection;

        #endregion Fields

        #region C'tor

        /// <param name="conn">The MDM connection.</param>
        /// <param name="database">The database; empty means the default database of the connection.</param>
        /// <param name="throwExceptionOnError">true to throw exceptions instead of showing them and returning null.</param>
        protected SqlServerProviderBase(MdmConnection conn, string database, bool throwExceptionOnError = false)
            : this(conn, database, ConnectionSettings.SqlCommandTimeOut, throwExceptionOnError)
        {
        }

        /// <param name="conn">The MDM connection.</param>
        /// <param name="database">The database; empty means the default database of the connection.</param>
        /// <param name="sqlCommandTimeOut">Command timeout in seconds.</param>
        /// <param name="throwExceptionOnError">true to throw exceptions instead of showing them and returning null.</param>
        protected SqlServerProviderBase(MdmConnection conn, string database, int sqlCommandTimeOut, bool throwExceptionOnError = false)
            : base(conn, database, sqlCommandTimeOut, throwExceptionOnError)
        {
            _mdmConnection = conn;
            if (string.IsNullOrEmpty(database))
                Database = conn.ConnectionDatabase;

            Connect(BuildConnectionString(conn, Database, sqlCommandTimeOut, IsEncrypt), sqlCommandTimeOut);
        }

        #endregion C'tor

        #region Connection

        /// <summary>
        /// Builds the SqlClient connection string for the connection's authentication type. For
        /// Active Directory Interactive the user id carries the optional client id (kept in the
        /// password field) after InteractiveSeparator, as ActiveDirectoryAuthProvider expects.
        /// </summary>
        /// <param name="conn">The MDM connection.</param>
        /// <param name="database">The initial database.</param>
        /// <param name="sqlCommandTimeOut">Command timeout in seconds.</param>
        /// <param name="encrypt">true to require encryption.</param>
        internal static string BuildConnectionString(MdmConnection conn, string database, int sqlCommandTimeOut, bool encrypt)
        {
            var builder = new SqlConnectionStringBuilder
            {
                DataSource = conn.DataSource,
                InitialCatalog = database,
                Encrypt = encrypt ? SqlConnectionEncryptOption.Mandatory : SqlConnectionEncryptOption.Optional,
                CommandTimeout = sqlCommandTimeOut
            };

            switch (conn.SelectedAuthenticationType)
            {
                case AuthenticationType.AuthenticationTypeEnum.WindowsAuthentication:
                    builder.IntegratedSecurity = true;
                    break;
                case AuthenticationType.AuthenticationTypeEnum.ActiveDirectoryIntegrated:
                    builder.Authentication = SqlAuthenticationMethod.ActiveDirectoryIntegrated;
                    break;
                case AuthenticationType.AuthenticationTypeEnum.ActiveDirectoryPassword:
                    builder.Authentication = SqlAuthenticationMethod.ActiveDirectoryPassword;
                    builder.UserID = conn.UserID;
                    builder.Password = conn.Password;
                    break;
                case AuthenticationType.AuthenticationTypeEnum.ActiveDirectoryInteractive:
                    RegisterActiveDirectoryAuthProvider();
                    builder.Authentication = SqlAuthenticationMethod.ActiveDirectoryInteractive;
                    builder.UserID = conn.UserID + InteractiveSeparator + conn.Password;
                    break;
                default:
                    builder.UserID = conn.UserID;
                    builder.Password = conn.Password;
                    break;
            }

            return builder.ConnectionString;
        }

        /// <summary>
        /// Lets ActiveDirectoryAuthProvider acquire the tokens for Active Directory Interactive.
        /// </summary>
        private static void RegisterActiveDirectoryAuthProvider()
        {
            lock (AuthenticationProviderLock)
            {
                if (_authenticationProviderRegistered)
                    return;

                SqlAuthenticationProvider.SetProvider(SqlAuthenticationMethod.ActiveDirectoryInteractive, new ActiveDirectoryAuthProvider());
                _authenticationProviderRegistered = true;
            }
        }

        /// <summary>
        /// Opens a connection of its own, as another provider on the same MdmConnection may
        /// close its own meanwhile, and hands it to the MdmConnection. When an encrypted
        /// connection cannot be made, it is retried unencrypted and IsEncrypt then reports false.
        /// </summary>
        protected override void Connect(string connectionString, int sqlCommandTimeOut)
        {
            SqlCommandTimeOut = sqlCommandTimeOut;

            try
            {
                SqlConnection connection;
                try
                {
                    connection = OpenConnection(connectionString);
                }
                catch (SqlException) when (IsEncrypt)
                {
                    connection = OpenConnection(BuildConnectionString(_mdmConnection, Database, sqlCommandTimeOut, false));
                    IsEncrypt = false;
                }

                Connection = connection;
                ServerVersion = GetMajorVersion(connection.ServerVersion);
                _mdmConnection.DbConnection = connection;
            }
            catch (Exception ex)
            {
                Connection = null;
                if (ThrowExceptionOnError)
                    throw;
                ShowError(ex);
            }
        }

        private static SqlConnection OpenConnection(string connectionString)
        {
            var connection = new SqlConnection(connectionString);
            try
            {
                connection.Open();
                return connection;
            }
            catch
            {
                connection.Dispose();
                throw;
            }
        }

        /// <summary>
        /// The major version of a version string such as "15.00.4153"; 0 if there is none.
        /// </summary>
        private static int GetMajorVersion(string serverVersion)
        {
            int.TryParse(serverVersion?.Split('.')[0], out int majorVersion);
            return majorVersion;
        }

        #endregion Connection

        #region Server

        /// <summary>
        /// The full version text of the server (@@VERSION).
        /// </summary>
        public string GetServerVersion()
        {
            return RunScalarSqlQuery<string>("SELECT @@VERSION");
        }

        /// <summary>
        /// True for Azure SQL Database, Managed Instance and Synapse, which report themselves as
        /// "Microsoft SQL Azure".
        /// </summary>
        public bool IsAzureServer()
        {
            return IsAzureServer(GetServerVersion());
        }

        public bool IsAzureServer(string serverVersion)
        {
            return serverVersion != null && serverVersion.IndexOf("Microsoft SQL Azure", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// True for the dedicated and serverless SQL endpoints of an Azure Synapse workspace.
        /// </summary>
        public static bool IsAzureSynapse(string server)
        {
            return server != null && server.IndexOf(".sql.azuresynapse.net", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// True for the SQL endpoint of a Microsoft Fabric warehouse or lakehouse.
        /// </summary>
        public static bool IsMicrosoftFabric(string server)
        {
            return server != null && (server.IndexOf(".datawarehouse.fabric.microsoft.com", StringComparison.OrdinalIgnoreCase) >= 0
                                      || server.IndexOf(".datawarehouse.pbidedicated.windows.net", StringComparison.OrdinalIgnoreCase) >= 0);
        }

        #endregion Server

        #region Queries

        protected override int RunSqlQueryWithoutResult(string query, IDictionary<string, object> whereClauseParameters = null)
        {
            try
            {
                using (var command = CreateCommand(query, whereClauseParameters))
                {
                    return command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                if (ThrowExceptionOnError)
                    throw;
                ShowError(ex);
                return -1;
            }
        }

        protected override T RunScalarSqlQuery<T>(string query, IDictionary<string, object> whereClauseParameters = null)
        {
            try
            {
                using (var command = CreateCommand(query, whereClauseParameters))
                {
                    var result = command.ExecuteScalar();
                    // No row and NULL both give the default of T.
                    if (result == null || result == DBNull.Value)
                        return default(T);
                    return result is T value ? value : result.To<T>();
                }
            }
            catch (Exception ex)
            {
                if (ThrowExceptionOnError)
                    throw;
                ShowError(ex);
                return default(T);
            }
        }

        /// <summary>
        /// Returns null after an error, and an empty table (no columns, no rows) when the result
        /// does not fit into memory.
        /// </summary>
        protected override DataTable RunSqlQuery(string query, bool includePrimaryKeyInfo = false, IDictionary<string, object> whereClauseParameters = null)
        {
            try
            {
                using (var command = CreateCommand(query, whereClauseParameters))
                using (var adapter = new SqlDataAdapter(command))
                {
                    // AddWithKey also fills PrimaryKey, AllowDBNull, MaxLength, AutoIncrement and
                    // Unique of the columns.
                    if (includePrimaryKeyInfo)
                        adapter.MissingSchemaAction = MissingSchemaAction.AddWithKey;

                    var dataTable = new DataTable();
                    adapter.Fill(dataTable);
                    return dataTable;
                }
            }
            catch (OutOfMemoryException)
            {
                return new DataTable();
            }
            catch (Exception ex)
            {
                if (ThrowExceptionOnError)
                    throw;
                ShowError(ex);
                return null;
            }
        }

        protected override DataTable GetDataTableSchemaOnly(string query)
        {
            try
            {
                using (var command = CreateCommand(query, null))
                using (var adapter = new SqlDataAdapter(command))
                {
                    var dataSet = new DataSet();
                    adapter.FillSchema(dataSet, SchemaType.Source);
                    return dataSet.Tables[0];
                }
            }
            catch (Exception ex)
            {
                if (ThrowExceptionOnError)
                    throw;
                ShowError(ex);
                return null;
            }
        }

        /// <summary>
        /// Runs all queries in one transaction; the first failure rolls everything back.
        /// </summary>
        /// <returns>A value of InternalQueryExecutionState.</returns>
        public override int RunQueries(List<string> queries)
        {
            if (queries == null || queries.Count == 0)
                return InternalQueryExecutionState.NoQueriesToExecute;
            if (!DatabaseConnectionOpen)
                return InternalQueryExecutionState.ClosedDatabaseConnection;

            var connection = (SqlConnection)Connection;
            using (var transaction = connection.BeginTransaction())
            {
                try
                {
                    foreach (var query in queries)
                    {
                        using (var command = new SqlCommand(query, connection, transaction))
                        {
                            command.CommandTimeout = SqlCommandTimeOut;
                            command.ExecuteNonQuery();
                        }
                    }

                    transaction.Commit();
                    return InternalQueryExecutionState.Success;
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    if (ThrowExceptionOnError)
                        throw;
                    ShowError(ex);
                    return GetQueryExecutionState(ex);
                }
            }
        }

        /// <summary>
        /// The execution state for a failed statement: constraint conflicts and block predicates
        /// get their own state, everything else is unhandled.
        /// </summary>
        private static int GetQueryExecutionState(Exception ex)
        {
            if (ex is SqlException sqlException)
            {
                if (sqlException.Number == ConstraintConflictErrorNumber)
                    return InternalQueryExecutionState.CheckConstraintFailed;
                if (sqlException.Number == BlockPredicateErrorNumber)
                    return InternalQueryExecutionState.BlockPredicate;
            }

            return InternalQueryExecutionState.Unhandled;
        }

        private SqlCommand CreateCommand(string query, IDictionary<string, object> whereClauseParameters)
        {
            var command = new SqlCommand(query, (SqlConnection)Connection)
            {
                CommandTimeout = SqlCommandTimeOut
            };

            if (whereClauseParameters != null)
            {
                foreach (var parameter in whereClauseParameters)
                {
                    // The relative date tokens of the preload filter are evaluated now.
                    switch (parameter.Value)
                    {
                        case "@Today":
                            command.Parameters.AddWithValue(parameter.Key, DateTime.Today);
                            break;
                        case "@Now":
                            command.Parameters.AddWithValue(parameter.Key, DateTime.Now);
                            break;
                        case "@UtcNow":
                            command.Parameters.AddWithValue(parameter.Key, DateTime.UtcNow);
                            break;
                        case "@Yesterday":
                            command.Parameters.AddWithValue(parameter.Key, DateTime.Today.AddDays(-1));
                            break;
                        default:
                            command.Parameters.AddWithValue(parameter.Key, parameter.Value ?? DBNull.Value);
                            break;
                    }
                }
            }

            return command;
        }

        #endregion Queries

        #region Names

        /// <summary>
        /// Quotes a column name as [name], with inner "]" doubled.
        /// </summary>
        public static string ParseColumn(string column)
        {
            if (column == null)
                return null;

            return "[" + column.Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Quotes a "schema.table" name as [schema].[table]; a name without schema is quoted whole.
        /// </summary>
        public static string ParseTable(string table)
        {
            if (table == null)
                return null;

            return SplitTable(table, out string schemaName, out string tableName)
                ? ParseColumn(schemaName) + "." + ParseColumn(tableName)
                : ParseColumn(table);
        }

        #endregion Names
    }
}
