using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using SyreRo.DataAccess.Databricks;
using SyreRo.DataAccess.PostgreSql;
using SyreRo.DataAccess.Sap;
using SyreRo.DataAccess.SqlServer;
using SyreRo.Model;
using Microsoft.Data.SqlClient;

namespace SyreRo.DataAccess
{
    /// <summary>
    /// Base class to be inherited by all DataBase providers.
    /// </summary>
    internal abstract class MdmProviderBase

    {
        #region Fields

        protected int SqlCommandTimeOut { get; set; }
        protected string Server { get; set; }
        protected string Database { get; set; }
        protected string UserName { get; set; }
        protected string Password { get; set; }
        protected AuthenticationType.AuthenticationTypeEnum SelectedAuthenticationType { get; set; }
        protected bool ThrowExceptionOnError { get; set; }

        /// <summary>
        /// True only while a connection exists and is open; broken or connecting states count as
        /// closed.
        /// </summary>
        public bool DatabaseConnectionOpen
        {
            get { return Connection != null && Connection.State == ConnectionState.Open; }
        }

        public int ServerVersion { get; set; }
        public bool IsEncrypt { get; set; }

        /// <summary>
        /// Sets a server system specific separator value. It is used when combining multiple value into single value separated by the separator.
        /// </summary>
        public static string InteractiveSeparator => "###";

        #endregion Fields

        /// <summary>
        /// Open the database connection.
        /// </summary>
        /// <param name="connectionString">Connection string for the master connection. No target database specified.</param>
        /// <param name="sqlCommandTimeOut"></param>
        protected abstract void Connect(string connectionString, int sqlCommandTimeOut);

        /// <summary>
        /// Runs the query that does not return a result.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <param name="whereClauseParameters">The parameters.</param>
        /// <returns></returns>
        protected abstract int RunSqlQueryWithoutResult(string query, IDictionary<string, object> whereClauseParameters = null);

        /// <summary>
        /// Runs the sql query and returns the first column of the first row in the result set returned by the query.
        /// </summary>
        /// <typeparam name="T">The type of the value to return.</typeparam>
        /// <param name="query">The SQL query.</param>
        /// <param name="whereClauseParameters">The parameters.</param>
        /// <returns></returns>
        protected abstract T RunScalarSqlQuery<T>(string query, IDictionary<string, object> whereClauseParameters = null);

        /// <summary>
        /// Runs the SQL query and returns the DataTable with the result.
        /// </summary>
        /// <param name="query">The SQL query.</param>
        /// <param name="includePrimaryKeyInfo">If set to true, includes a schema and  primary key info for the table.</param>
        /// <param name="whereClauseParameters">The parameters.</param>
        /// <returns></returns>
        protected abstract DataTable RunSqlQuery(string query, bool includePrimaryKeyInfo = false, IDictionary<string, object> whereClauseParameters = null);

        /// <summary>
        /// Gets a DataTable schema with no data. TableName will be set to "Table" if 
        /// it's not specified in the query.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <returns></returns>
        /// <exception cref="System.ApplicationException"></exception>
        protected abstract DataTable GetDataTableSchemaOnly(string query);

        /// <param name="conn">The MDM connection</param>
        /// <param name="database">The Database name.</param>
        /// <param name="sqlCommandTimeOut"></param>
        /// <param name="throwExceptionOnError"></param>
        protected MdmProviderBase(MdmConnection conn, string database, int sqlCommandTimeOut, bool throwExceptionOnError = false)
        {
            Server = conn.DataSource;
            Database = database;
            UserName = conn.UserID;
            Password = conn.Password;
            SelectedAuthenticationType = conn.SelectedAuthenticationType;
            SqlCommandTimeOut = sqlCommandTimeOut;
            ThrowExceptionOnError = throwExceptionOnError;
            IsEncrypt = conn.IsEncrypt;
            Connection = conn.DbConnection;
        }

        /// <summary>
        /// Gets the database connection.
        /// </summary>
        /// <value>The database connection.</value>
        public DbConnection Connection { get; set; }

        /// <summary>
        /// Close the connection.
        /// </summary>
        public void Dispose()
        {
            // A connection that is not open is neither closed nor disposed here.
            if (!DatabaseConnectionOpen) return;
            // Close and dispose errors are swallowed so cleanup never throws.
            try
            {
                Connection.Close();
                Connection.Dispose();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Shows the message of an error that is not thrown on to the caller.
        /// </summary>
        protected static void ShowError(Exception ex)
        {
            System.Windows.Forms.MessageBox.Show(ex.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
        }

        /// <summary>
        /// Parses the column name for a SQL query.
        /// </summary>
        /// <param name="connection">The MDM Connection.</param>
        /// <param name="column">The column name to analyze.</param>
        /// <returns></returns>
        public static string ParseColumn(MdmConnection connection, string column)
        {
            // Any authentication type not listed here is quoted the SQL Server way.
            switch (connection.SelectedAuthenticationType)
            {
                case AuthenticationType.AuthenticationTypeEnum.SapServerAuthentication:
                    return SapProviderBase.ParseColumn(column);
                case AuthenticationType.AuthenticationTypeEnum.PostgresServerAuthentication:
                    return PostgreSqlProviderBase.ParseColumn(column);
                case AuthenticationType.AuthenticationTypeEnum.DatabricksPatAuthentication:
                    return DatabricksProviderBase.ParseColumn(column);
                default:
                    return SqlServerProviderBase.ParseColumn(column);
            }
        }

        /// <summary>
        /// The server type must match these display names exactly, case included; anything else is
        /// quoted the SQL Server way.
        /// </summary>
        public static string ParseColumn(string serverType, string column)
        {
            switch (serverType)
            {
                case ServerType.SAP:
                    return SapProviderBase.ParseColumn(column);
                case ServerType.PostgreSQL:
                    return PostgreSqlProviderBase.ParseColumn(column);
                case ServerType.Databricks:
                    return DatabricksProviderBase.ParseColumn(column);
                default:
                    return SqlServerProviderBase.ParseColumn(column);
            }
        }

        /// <summary>
        /// Parts are joined as given, with no quoting added.
        /// </summary>
        public static string ParseSchemaTableName(string schemaName, string tableName)
        {
            return schemaName + "." + tableName;
        }

        public static bool SplitTable(string table, out string schemaName, out string tableName)
        {
            // Bracket, double-quote and backtick quoting is removed before splitting, so a dot
            // inside a quoted name also counts as a separator.
            var trimmedTable = table.Replace("[", "").Replace("]", "").Replace("\"", "").Replace("`", "");
            // Only the first dot divides schema from table: "dbo.a.b" gives schema "dbo" and table
            // "a.b".
            var split = trimmedTable.Split(new char[] { '.' }); // default schema is "dbo.", so this should always have at least two parts.

            var splitValid = split.Length >= 2;

            if (splitValid)
            {
                schemaName = split[0];

                if (split.Length == 2)
                    tableName = split[1];
                else
                    tableName = string.Join(".", split.Skip(1));
            }
            else
            {
                // A name with no dot gives empty schema and table and a false result, so callers
                // must check the return value.
                schemaName = string.Empty;
                tableName = string.Empty;
            }

            return splitValid;
        }

        public abstract int RunQueries(List<string> queries);
    }
}
