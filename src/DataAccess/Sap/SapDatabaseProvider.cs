/*
 * Lists SAP databases and looks up the server version by running fixed queries against
 * SYS.M_DATABASE through the inherited RunSqlQuery and RunScalarSqlQuery helpers.
 */
using System.Collections.Generic;
using System.Data;
using SyreRo.Model;

namespace SyreRo.DataAccess.Sap
{
    internal class SapDatabaseProvider : SapProviderBase, IDatabaseProvider
    {
        public static string GetAllDatabasesQuery { get { return "SELECT DATABASE_NAME, VERSION FROM SYS.M_DATABASE ORDER BY DATABASE_NAME"; } }
        public static string GetProductVersionQuery { get { return "SELECT VERSION FROM SYS.M_DATABASE"; } }

        #region C'tor & D'tor
        public SapDatabaseProvider(MdmConnection connection, string database, bool throwExceptionOnError = false)
            : base(connection, database, 5, throwExceptionOnError)
        {
        }
        #endregion

        #region Implemented Interfaces

        #region IDatabaseProvider

        public List<DatabaseVersion> GetDatabases()
        {
            DataTable result = RunSqlQuery(GetAllDatabasesQuery);

            List<DatabaseVersion> databases = new List<DatabaseVersion>();

            // A null query result yields an empty list, so callers never receive null from this
            // method.
            if (result != null)
            {
                for (int i = 0; i < result.Rows.Count; i++)
                {
                    // Only the DATABASE_NAME column is read, and each name gets the fixed flags
                    // true and false.
                    databases.Add(new DatabaseVersion(result.Rows[i][0].ToString(), true, false));
                }
            }

            return databases;
        }

        /// <summary>
        /// Every SAP connection is reported as a cloud server, without asking the server.
        /// </summary>
        public bool IsCloudServer()
        {
            return true;
        }

        public string GetServerProductVersion()
        {
            return RunScalarSqlQuery<string>(GetProductVersionQuery);
        }

        #endregion

        #endregion
    }
}
