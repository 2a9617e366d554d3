/*
 * Lists PostgreSQL databases and reads the server version, running its SQL through the base class
 * helpers RunSqlQuery and RunScalarSqlQuery.
 */
using SyreRo.Model;
using System.Collections.Generic;
using System.Data;

namespace SyreRo.DataAccess.PostgreSql {
    internal class PostgreSqlDatabaseProvider : PostgreSqlProviderBase, IDatabaseProvider {
        /// <summary>
        /// Keeps only databases whose owner differs from the owner of the postgres database, so any
        /// database owned by that same role is left out; names come sorted.
        /// </summary>
        public static string GetAllDatabasesQuery { get { return "SELECT datname FROM pg_database WHERE datdba <> (SELECT datdba FROM pg_database WHERE datname = 'postgres') ORDER BY datname"; } }
        public static string GetProductVersionQuery { get { return "SELECT VERSION FROM SYS.M_DATABASE"; } }

        public PostgreSqlDatabaseProvider(MdmConnection connection, string database, bool throwExceptionOnError = false) : base(connection, database, 5, throwExceptionOnError) { }

        public List<DatabaseVersion> GetDatabases() {
            DataTable dt = RunSqlQuery(GetAllDatabasesQuery);
            List<DatabaseVersion> retVal = new List<DatabaseVersion>();
            // A null result table yields an empty list rather than null.
            if (dt != null) {
                for (int i = 0; i < dt.Rows.Count; i++) {
                    // Only the first column, the database name, is read from each row.
                    retVal.Add(new DatabaseVersion(dt.Rows[i][0].ToString(), true, false));
                }
            }
            return retVal;
        }

        public bool IsCloudServer() {
            // Returns true unconditionally for this provider.
            return true;
        }

        public string GetServerProductVersion() {
            // SHOW server_version returns the version as text, read as one scalar.
            return RunScalarSqlQuery<string>("SHOW server_version");
        }
    }
}
