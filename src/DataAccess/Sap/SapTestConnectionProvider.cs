/*
 * Checks an SAP connection's state and reads the database's current UTC time.
 */
using System;
using SyreRo.Model;

namespace SyreRo.DataAccess.Sap {
	internal class SapTestConnectionProvider : SapProviderBase, ITestConnectionProvider {
		internal SapTestConnectionProvider(MdmConnection conn, string database, int sqlCommandTimeOut) : base(conn, database, sqlCommandTimeOut) {
		}

		public bool ValidateConnection() {
			// Only inspects the base class flag and connection reference; no query is sent.
			return (DatabaseConnectionOpen && (Connection != null));
		}

		public DateTime GetUtcDateFromDb() {
			// DUMMY has a single row, so this returns one timestamp.
			return RunScalarSqlQuery<DateTime>("SELECT CURRENT_UTCTIMESTAMP FROM DUMMY");
		}
	}
}
