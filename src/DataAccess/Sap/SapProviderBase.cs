using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Sap.Data.Hana;
using SyreRo.Model;

namespace SyreRo.DataAccess.Sap
{
    /// <summary>
    /// Base class of all SAP HANA providers: opens the connection held by the
    /// MdmConnection and runs the queries of its subclasses through the SAP HANA client.
    /// </summary>
    internal abstract class SapProviderBase : MdmProviderBase
    {
        #region Fields

        /// <summary>
        /// A parameter name as the callers write it in their SQL, e.g. "@param0" or "@paramAsOf".
        /// </summary>
        private static readonly Regex ParameterNameRegex = new Regex(@"@\w+", RegexOptions.Compiled);

        private readonly MdmConnection _mdmConnection;

        #endregion Fields

        #region C'tor

        /// <param name="conn">The MDM connection.</param>
        /// <param name="database">The tenant database; empty means the default database of the system.</param>
        /// <param name="throwExceptionOnError">true to throw exceptions instead of showing them and returning null.</param>
        protected SapProviderBase(MdmConnection conn, string database, bool throwExceptionOnError = false)
            : this(conn, database, ConnectionSettings.SqlCommandTimeOut, throwExceptionOnError)
        {
        }

        /// <param name="conn">The MDM connection.</param>
        /// <param name="database">The tenant database; empty means the default database of the system.</param>
        /// <param name="sqlCommandTimeOut">Command timeout in seconds.</param>
        /// <param name="throwExceptionOnError">true to throw exceptions instead of showing them and returning null.</param>
        protected SapProviderBase(MdmConnection conn, string database, int sqlCommandTimeOut, bool throwExceptionOnError = false)
            : base(conn, database, sqlCommandTimeOut, throwExceptionOnError)
        {
            _mdmConnection = conn;

            Connect(BuildConnectionString(conn, Database, IsEncrypt), sqlCommandTimeOut);
        }

        #endregion C'tor

        #region Connection

        /// <summary>
        /// Builds the SAP HANA connection string. The server is given as "host:port"; an empty
        /// database connects to the default database of the system.
        /// </summary>
        /// <param name="conn">The MDM connection.</param>
        /// <param name="database">The tenant database.</param>
        /// <param name="encrypt">true to connect over TLS.</param>
        internal static string BuildConnectionString(MdmConnection conn, string database, bool encrypt)
        {
            var builder = new HanaConnectionStringBuilder
            {
                Server = conn.DataSource,
                UserName = conn.UserID,
                Password = conn.Password,
                Encrypt = encrypt
            };

            if (!string.IsNullOrEmpty(database))
                builder.DatabaseName = database;

            return builder.ConnectionString;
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
                HanaConnection connection;
                try
                {
                    connection = OpenConnection(connectionString);
                }
                catch (HanaException) when (IsEncrypt)
                {
                    connection = OpenConnection(BuildConnectionString(_mdmConnection, Database, false));
                    IsEncrypt = false;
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

        private static HanaConnection OpenConnection(string connectionString)
        {
            var connection = new HanaConnection(connectionString);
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
                using (var command = CreateCommand((HanaConnection)Connection, query, whereClauseParameters, SqlCommandTimeOut))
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
                using (var command = CreateCommand((HanaConnection)Connection, query, whereClauseParameters, SqlCommandTimeOut))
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
                using (var command = CreateCommand((HanaConnection)Connection, query, whereClauseParameters, SqlCommandTimeOut))
                using (var adapter = new HanaDataAdapter(command))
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

        /// <summary>
        /// Runs a query over all versions of a system-versioned table. Its rows repeat the table's
        /// own key, so the table gets the history key (e.g. key plus row start column) as its
        /// primary key instead. Errors are handled as in RunSqlQuery.
        /// </summary>
        /// <param name="query">The SQL query.</param>
        /// <param name="historyTablePrimaryKeys">The columns that identify one version of a row.</param>
        /// <param name="whereClauseParameters">The parameters.</param>
        protected DataTable RunSqlHistoryQuery(string query, List<string> historyTablePrimaryKeys, IDictionary<string, object> whereClauseParameters)
        {
            try
            {
                using (var command = CreateCommand((HanaConnection)Connection, query, whereClauseParameters, SqlCommandTimeOut))
                using (var adapter = new HanaDataAdapter(command))
                {
                    var dataTable = new DataTable();
                    adapter.FillSchema(dataTable, SchemaType.Source);

                    // The table's primary key and unique constraints do not hold across versions.
                    dataTable.PrimaryKey = null;
                    dataTable.Constraints.Clear();
                    dataTable.PrimaryKey = historyTablePrimaryKeys
                        .Select(x => dataTable.Columns[x])
                        .Where(x => x != null)
                        .ToArray();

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
                using (var command = CreateCommand((HanaConnection)Connection, query, null, SqlCommandTimeOut))
                using (var adapter = new HanaDataAdapter(command))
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

            var connection = (HanaConnection)Connection;
            using (var transaction = (HanaTransaction)connection.BeginTransaction())
            {
                try
                {
                    foreach (var query in queries)
                    {
                        using (var command = new HanaCommand(query, connection, transaction))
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
        /// Creates the command for a query. SAP HANA binds values to the positional marker "?", so
        /// every "@name" of the parameters in the query becomes "?" and its value is bound in the
        /// order the markers appear; a name used twice is bound twice. Other "@" words stay as
        /// they are.
        /// </summary>
        /// <param name="connection">The connection the command runs on.</param>
        /// <param name="query">The SQL query with "@name" parameters.</param>
        /// <param name="whereClauseParameters">The values by parameter name.</param>
        /// <param name="sqlCommandTimeOut">Command timeout in seconds.</param>
        internal static HanaCommand CreateCommand(HanaConnection connection, string query, IDictionary<string, object> whereClauseParameters, int sqlCommandTimeOut)
        {
            var command = new HanaCommand(query, connection)
            {
                CommandTimeout = sqlCommandTimeOut
            };

            if (whereClauseParameters != null && whereClauseParameters.Count > 0)
            {
                command.CommandText = ParameterNameRegex.Replace(query, match =>
                {
                    if (!whereClauseParameters.TryGetValue(match.Value, out var value))
                        return match.Value;

                    // The relative date tokens of the preload filter are evaluated now.
                    switch (value)
                    {
                        case "@Today":
                            command.Parameters.AddWithValue(match.Value, DateTime.Today);
                            break;
                        case "@Now":
                            command.Parameters.AddWithValue(match.Value, DateTime.Now);
                            break;
                        case "@UtcNow":
                            command.Parameters.AddWithValue(match.Value, DateTime.UtcNow);
                            break;
                        case "@Yesterday":
                            command.Parameters.AddWithValue(match.Value, DateTime.Today.AddDays(-1));
                            break;
                        default:
                            command.Parameters.AddWithValue(match.Value, value ?? DBNull.Value);
                            break;
                    }

                    return "?";
                });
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
