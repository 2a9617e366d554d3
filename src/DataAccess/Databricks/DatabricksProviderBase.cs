using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using SyreRo.Model;

namespace SyreRo.DataAccess.Databricks
{
    /// <summary>
    /// Base class of all Databricks providers: opens the ODBC connection held by the
    /// MdmConnection, through the Simba Spark ODBC driver, and runs the queries of its subclasses.
    /// The database of a Databricks connection is a Unity Catalog catalog; it becomes the
    /// connection's current catalog, so "schema.table" names resolve inside it.
    /// </summary>
    internal abstract class DatabricksProviderBase : MdmProviderBase
    {
        #region Fields

        /// <summary>
        /// The name the Simba Spark ODBC driver is registered under.
        /// </summary>
        public const string OdbcDriverName = "Simba Spark ODBC Driver";

        private readonly MdmConnection _mdmConnection;

        #endregion Fields

        #region C'tor

        /// <param name="conn">The MDM connection.</param>
        /// <param name="database">The catalog; empty means the default catalog of the connection.</param>
        /// <param name="throwExceptionOnError">true to throw exceptions instead of showing them and returning null.</param>
        protected DatabricksProviderBase(MdmConnection conn, string database, bool throwExceptionOnError = false)
            : this(conn, database, ConnectionSettings.SqlCommandTimeOut, throwExceptionOnError)
        {
        }

        /// <param name="conn">The MDM connection.</param>
        /// <param name="database">The catalog; empty means the default catalog of the connection.</param>
        /// <param name="sqlCommandTimeOut">Command timeout in seconds.</param>
        /// <param name="throwExceptionOnError">true to throw exceptions instead of showing them and returning null.</param>
        protected DatabricksProviderBase(MdmConnection conn, string database, int sqlCommandTimeOut, bool throwExceptionOnError = false)
            : base(conn, database, sqlCommandTimeOut, throwExceptionOnError)
        {
            _mdmConnection = conn;
            if (string.IsNullOrEmpty(database))
                Database = conn.ConnectionDatabase;

            Connect(BuildConnectionString(conn, Database), sqlCommandTimeOut);
        }

        #endregion C'tor

        #region Connection

        /// <summary>
        /// Builds the ODBC connection string for the Simba Spark driver: the server is the
        /// workspace host, the user field holds the HTTP path of the SQL warehouse or cluster and
        /// the password field the personal access token. Databricks only accepts TLS (SSL=1) over
        /// HTTP transport (ThriftTransport=2) on port 443; AuthMech=3 with the user name "token"
        /// signs in with the token.
        /// </summary>
        /// <param name="conn">The MDM connection.</param>
        /// <param name="catalog">The catalog that becomes the current catalog.</param>
        internal static string BuildConnectionString(MdmConnection conn, string catalog)
        {
            var builder = new OdbcConnectionStringBuilder
            {
                Driver = OdbcDriverName
            };
            builder["Host"] = conn.DataSource;
            builder["Port"] = "443";
            builder["HTTPPath"] = conn.UserID;
            builder["SSL"] = "1";
            builder["ThriftTransport"] = "2";
            builder["AuthMech"] = "3";
            builder["UID"] = "token";
            builder["PWD"] = conn.Password;
            // Databricks has no multi-statement transactions; without this the driver fails
            // BeginTransaction (RunQueries) instead of running the statements one by one.
            builder["IgnoreTransactions"] = "1";

            if (!string.IsNullOrEmpty(catalog))
                builder["Catalog"] = catalog;

            return builder.ConnectionString;
        }

        /// <summary>
        /// Opens a connection of its own, as another provider on the same MdmConnection may
        /// close its own meanwhile, and hands it to the MdmConnection.
        /// </summary>
        protected override void Connect(string connectionString, int sqlCommandTimeOut)
        {
            SqlCommandTimeOut = sqlCommandTimeOut;

            try
            {
                var connection = new OdbcConnection(connectionString);
                try
                {
                    connection.Open();
                }
                catch
                {
                    connection.Dispose();
                    throw;
                }

                Connection = connection;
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
                using (var adapter = new OdbcDataAdapter(command))
                {
                    // AddWithKey also fills PrimaryKey, AllowDBNull, MaxLength, AutoIncrement and
                    // Unique of the columns, as far as the driver reports them.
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
                using (var adapter = new OdbcDataAdapter(command))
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
        /// Runs all queries in one transaction; the first failure stops the batch. The driver
        /// ignores the transaction (IgnoreTransactions), so statements before a failure stay.
        /// </summary>
        /// <returns>A value of InternalQueryExecutionState.</returns>
        public override int RunQueries(List<string> queries)
        {
            if (queries == null || queries.Count == 0)
                return InternalQueryExecutionState.NoQueriesToExecute;
            if (!DatabaseConnectionOpen)
                return InternalQueryExecutionState.ClosedDatabaseConnection;

            var connection = (OdbcConnection)Connection;
            using (var transaction = connection.BeginTransaction())
            {
                try
                {
                    foreach (var query in queries)
                    {
                        using (var command = new OdbcCommand(query, connection, transaction))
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
                    return InternalQueryExecutionState.Unhandled;
                }
            }
        }

        /// <summary>
        /// ODBC binds values to the positional marker "?": the "@name" parameters are replaced
        /// and bound in the order they appear in the query (see DatabricksProviderExtensionMethods).
        /// </summary>
        private OdbcCommand CreateCommand(string query, IDictionary<string, object> whereClauseParameters)
        {
            var command = new OdbcCommand(query.GetQuery(whereClauseParameters), (OdbcConnection)Connection)
            {
                CommandTimeout = SqlCommandTimeOut
            };
            command.AddWhereClauseParameters(query, whereClauseParameters);
            return command;
        }

        #endregion Queries

        #region Names

        /// <summary>
        /// Quotes a name as `name`, with inner backticks doubled.
        /// </summary>
        public static string ParseColumn(string column)
        {
            if (column == null)
                return null;

            return "`" + column.Replace("`", "``") + "`";
        }

        /// <summary>
        /// Quotes a "schema.table" name as `schema`.`table`; a name without schema is quoted whole.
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
