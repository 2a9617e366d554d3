using System;
using SyreRo.Model;

namespace SyreRo.DataAccess.PostgreSql
{
    /// <summary>
    /// Checks that a PostgreSQL connection could be opened.
    /// </summary>
    internal class PostgreSqlTestConnectionProvider : PostgreSqlProviderBase, ITestConnectionProvider
    {
        internal PostgreSqlTestConnectionProvider(MdmConnection conn, string database, int sqlCommandTimeOut)
            : base(conn, database, sqlCommandTimeOut)
        {
        }

        public bool ValidateConnection()
        {
            return DatabaseConnectionOpen && Connection != null;
        }

        public DateTime GetUtcDateFromDb()
        {
            // The server clock, converted to UTC by the server.
            return RunScalarSqlQuery<DateTime>("SELECT CURRENT_TIMESTAMP AT TIME ZONE 'UTC'");
        }
    }
}
