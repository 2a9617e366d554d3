/*
 * Checks a Databricks connection: validation reports whether the base class opened it, and the
 * server's current timestamp is read with a scalar query.
 */
using System;
using System.Data.Odbc;
using SyreRo.Model;

namespace SyreRo.DataAccess.Databricks
{
    internal class DatabricksTestConnectionProvider : DatabricksProviderBase, ITestConnectionProvider
    {
        internal DatabricksTestConnectionProvider(MdmConnection conn, string database, int sqlCommandTimeOut)
            : base(conn, database, sqlCommandTimeOut)
        {
        }

        public bool ValidateConnection()
        {
            return DatabaseConnectionOpen && Connection != null;
        }

        public DateTime GetUtcDateFromDb()
        {
            // No FROM clause is needed; Databricks SQL returns a single row with one value.
            return RunScalarSqlQuery<DateTime>("SELECT current_timestamp");
        }
    }
}
