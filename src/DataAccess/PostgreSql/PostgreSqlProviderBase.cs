using System;
using System.Collections.Generic;
using System.Data;
using Npgsql;
using SyreRo.Model;

namespace SyreRo.DataAccess.PostgreSql
{
    /// <summary>
    /// Base class of all PostgreSQL providers: opens the connection held by the
    /// MdmConnection and runs the queries of its subclasses through Npgsql.
    /// </summary>
    internal abstract class PostgreSqlProviderBase : MdmProviderBase
    {
        #region Fields

        /// <summary>
        /// PostgreSQL check_violation; reported as a failed check constraint.
        /// </summary>
        private const string CheckViolationSqlState = "23514";

        private readonly MdmConnection _mdmConnection;

        /// <summary>
        /// System schemas that hold no master data, for use inside "NOT IN (...)".
        /// </summary>
        public static string ExcludedSchemas => "'pg_catalog', 'information_schema', 'pg_toast'";

        #endregion Fields

        #region C'tor

        /// <param name="conn">The MDM connection.</param>
        /// <param name="database">The database; empty means the default database of the connection.</param>
        /// <param name="throwExceptionOnError">true to throw exceptions instead of showing them and returning null.</param>
        protected PostgreSqlProviderBase(MdmConnection conn, string database, bool throwExceptionOnError = false)
            : this(conn, database, ConnectionSettings.SqlCommandTimeOut, throwExceptionOnError)
        {
        }

        /// <param name="conn">The MDM connection.</param>
        /// <param name="database">The database; empty means the default database of the connection.</param>
        /// <param name="sqlCommandTimeOut">Command timeout in seconds.</param>
        /// <param name="throwExceptionOnError">true to throw exceptions instead of showing them and returning null.</param>
        protected PostgreSqlProviderBase(MdmConnection conn, string database, int sqlCommandTimeOut, bool throwExceptionOnError = false)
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
        /// Builds the Npgsql connection string. The server may carry its port as "host:port".
        /// </summary>
        /// <param name="conn">The MDM connection.</param>
        /// <param name="database">The database.</param>
        /// <param name="sqlCommandTimeOut">Command timeout in seconds.</param>
        /// <param name="encrypt">true to require SSL.</param>
        internal static string BuildConnectionString(MdmConnection conn, string database, int sqlCommandTimeOut, bool encrypt)
        {
            var builder = new NpgsqlConnectionStringBuilder
            {
                Host = conn.DataSource,
                Database = database,
                Username = conn.UserID,
                Password = conn.Password,
                SslMode = encrypt ? SslMode.Require : SslMode.Disable,
                CommandTimeout = sqlCommandTimeOut
            };
            return builder.ConnectionString;
        }

        /// <summary>
        /// Opens a connection of its own, as another provider on the same MdmConnection may
        /// close its own meanwhile, and hands it to the MdmConnection. A server without SSL is
        /// retried unencrypted, and IsEncrypt then reports false.
        /// </summary>
        protected override void Connect(string connectionString, int sqlCommandTimeOut)
        {
            SqlCommandTimeOut = sqlCommandTimeOut;

            try
            {
                NpgsqlConnection connection;
                try
                {
                    connection = OpenConnection(connectionString);
                }
                catch (NpgsqlException ex) when (IsEncrypt && !(ex is PostgresException))
                {
                    // The server refused SSL (or the handshake failed): connect without it.
                    connection = OpenConnection(BuildConnectionString(_mdmConnection, Database, sqlCommandTimeOut, false));
                    IsEncrypt = false;
                }

                Connection = connection;
                ServerVersion = connection.PostgreSqlVersion.Major;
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

        private static NpgsqlConnection OpenConnection(string connectionString)
        {
            var connection = new NpgsqlConnection(connectionString);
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

        #endregion Connection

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
                using (var adapter = new NpgsqlDataAdapter(command))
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
                using (var adapter = new NpgsqlDataAdapter(command))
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

            var connection = (NpgsqlConnection)Connection;
            using (var transaction = connection.BeginTransaction())
            {
                try
                {
                    foreach (var query in queries)
                    {
                        using (var command = new NpgsqlCommand(query, connection, transaction))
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
                    return ex is PostgresException postgresException && postgresException.SqlState == CheckViolationSqlState
                        ? InternalQueryExecutionState.CheckConstraintFailed
                        : InternalQueryExecutionState.Unhandled;
                }
            }
        }

        private NpgsqlCommand CreateCommand(string query, IDictionary<string, object> whereClauseParameters)
        {
            var command = new NpgsqlCommand(query, (NpgsqlConnection)Connection)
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
        /// Quotes a column name ("name", with inner quotes doubled) so its case is kept.
        /// </summary>
        public static string ParseColumn(string column)
        {
            if (column == null)
                return null;

            return "\"" + column.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Quotes a "schema.table" name as "schema"."table"; a name without schema is quoted whole.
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
