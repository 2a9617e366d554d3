/*
 * Fills the restore-provider contract for PostgreSQL without doing any work: the constructor only
 * hands its arguments to the base, and each member throws before reading its own, so no query is
 * ever built or run.
 */
using System;
using System.Collections.Generic;
using SyreRo.Model;

namespace SyreRo.DataAccess.PostgreSql
{
    /// <summary>
    /// PostgreSQL has no system-versioned (temporal) tables, so there is no history to restore
    /// from; every member throws NotSupportedException.
    /// </summary>
    internal class PostgreSqlRestoreTableDataProvider : PostgreSqlProviderBase, IRestoreTableDataProvider
    {
        /// <summary>
        /// Unlike the sync provider, the database name comes from the caller rather than the
        /// connection, and the third base argument is fixed at false.
        /// </summary>
        internal PostgreSqlRestoreTableDataProvider(MdmConnection conn, string database) : base(conn, database, false)
        {
        }

        public List<TemporalTableColumnInfo> GetColumnInfoForHistoryRestore(string table)
        {
            throw new NotSupportedException();
        }

        public bool GetTableHasIdentity(string table)
        {
            throw new NotSupportedException();
        }

        public string BuildMergeStatement(string tableName, string whereClause, DateTime restoreDateTime, List<TemporalTableColumnInfo> columnInfo, bool tableHasIdentity)
        {
            throw new NotSupportedException();
        }

        public void ExecuteRestoreTableQuery(string query)
        {
            throw new NotSupportedException();
        }
    }
}
