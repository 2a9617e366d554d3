/*
 * Confirms that an SQL Server connection is open and reads the server's UTC clock, warning the
 * user with a message box when the server predates SQL Server 2008.
 */
using System;
using SyreRo.Model;

namespace SyreRo.DataAccess.SqlServer
{
    internal class SqlServerTestConnectionProvider : SqlServerProviderBase, ITestConnectionProvider
    {
        #region C'tor & D'tor
        internal SqlServerTestConnectionProvider(MdmConnection conn, string database, int sqlCommandTimeOut)
            : base(conn, database, sqlCommandTimeOut, false)
        {
        }
        #endregion

        #region Public Methods 
        public bool ValidateConnection()
        {
            if (DatabaseConnectionOpen && Connection != null)
            {
                // The version warning is informational only: the modal box blocks until dismissed,
                // and the method still returns true.
                if (ServerVersion < SqlServerVersion.SQL2008)
                {
                    System.Windows.Forms.MessageBox.Show(DialogMessages.SqlServerVersionWarning,
                        "Warning",
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Exclamation);
                }
                return true;
            }
            else
                return false;
        }
        #endregion
        /// <summary>
        /// GETUTCDATE is evaluated on the server, so the result reflects the database server's
        /// clock, not the local machine's.
        /// </summary>
        public DateTime GetUtcDateFromDb()
        {
            return this.RunScalarSqlQuery<DateTime>("SELECT GETUTCDATE()");
        }
    }
}
